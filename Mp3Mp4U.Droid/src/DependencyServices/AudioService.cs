using Android.Content.Res;
using Android.Media;
using Mp3Mp4U.DependencyServices;
using Xamarin.Forms;
using Android.App;
using System;
using Mp3Mp4U.Model;

namespace Mp3Mp4U.Droid.DependencyServices
{
    public class AudioService : IAudio
    {
        MediaPlayer player;

        public AudioService()
        {
        }

        public void PlayAudioFile(string fileName)
        {
            // The field holds this player too, so StopAudioStream can stop audio started here.
            player?.Release();
            player = new MediaPlayer();
            AssetFileDescriptor fd = Android.App.Application.Context.Assets.OpenFd(fileName);

            // Start waits for Prepared; with the synchronous Prepare below, the handler runs once
            // preparation finishes.
            player.Prepared += (s, e) =>
            {
                player.Start();
            };
            player.SetDataSource(fd.FileDescriptor, fd.StartOffset, fd.Length);
            // The player keeps its own copy of the descriptor, so the asset's can be closed now.
            fd.Close();
            player.Prepare();
        }

        public MediaPlayerResult PlayAudioStream(string fileName)
        {
            var result=new MediaPlayerResult();
            try
            {
                // Each call replaces the field, so the previous player is released first.
                player?.Release();
                player = new MediaPlayer();
                player.SetAudioStreamType(Stream.Music);
                player.SetDataSource(fileName);
                // Prepare blocks the calling thread until the stream is ready to play.
                player.Prepare();
                player.Start();
                result.Success = true;
                result.Message = "No Error.";
                return result;
            }
            catch(Exception ex)
            {
                // Errors are returned as a result with the exception message rather than thrown.
                result.Success = false;
                result.Message = ex.Message;
                return result;
            }
        }

        public void StopAudioStream()
        {
            try
            {
                // Before any stream has played, player is null; the empty catch swallows that as
                // well as Stop failures.
                player.Stop();
            }
            catch (Exception ex)
            {
                
            }
        }
    }
}
