/*
 * Opens a local file in another app. It turns the path into a content URI through a FileProvider
 * with a fixed authority, labels it as MP4 video and starts a viewer activity, returning false on
 * any exception.
 */
using System;
using Android.Content;
using Android.Net;
using Android.Support.V4.Content;
using Mp3Mp4U.DependencyServices;
using Xamarin.Forms;
using Java.IO;

namespace Mp3Mp4U.Droid.DependencyServices
{
    public class FileOpen_Droid : IFileOpen
    {
        public bool OpenFile(string filePath)
        {
            try
            {
                File file = new File(filePath);
                file.SetReadable(true);

                var uri = FileProvider.GetUriForFile(Forms.Context.ApplicationContext, "com.dorvotro.mp3mp4u.fileprovider",file);
                Intent intent = new Intent(Intent.ActionView);
                intent.SetDataAndType(uri, "video/mp4");
                // NewTask is needed to start an activity from a non-activity context, and the
                // grant flag lets the viewer read the URI.
                intent.AddFlags(ActivityFlags.NewTask | ActivityFlags.GrantReadUriPermission);
                Forms.Context.StartActivity(intent);
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
    }
}
