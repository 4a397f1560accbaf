/*
 * Gives shared code device details and simple file access: the Android ID, the public Downloads
 * and Documents directories on external storage, and whole-file text reading and writing. Every
 * method catches all exceptions and returns an empty string or false instead of throwing.
 */
using System;
using System.IO;
using Android.App;
using Android.Provider;
using Mp3Mp4U.DependencyServices;
using Environment = Android.OS.Environment;

namespace Mp3Mp4U.Droid.DependencyServices
{
    class FileSystem : IFileSystem
    {
        public string DeviceID()
        {
            try
            {
                  // The Android ID is read from the secure settings through the application's
                  // content resolver.
                  return Settings.Secure.GetString(Application.Context.ContentResolver, Settings.Secure.AndroidId);
            }
            catch (System.Exception ex)
            {
                return string.Empty;
            }
        }
        public string SdCardDownloadPath()
        {
            try
            {
                return Environment.GetExternalStoragePublicDirectory(Environment.DirectoryDownloads).AbsolutePath;
            }
            catch (System.Exception ex)
            {
                return string.Empty;
            }
        }

        public string SdCardDocumentsPath()
        {
            try
            {
                return Environment.GetExternalStoragePublicDirectory(Environment.DirectoryDocuments).AbsolutePath;
            }
            catch (System.Exception ex)
            {
                return string.Empty;
            }
        }

        public string ReadTextFromFileSimple(string file)
        {
            try
            {
                // An empty return can mean an empty file or a failed read, and callers cannot tell
                // which.
                return File.ReadAllText(file);
            }
            catch (System.Exception ex)
            {
                return string.Empty;
            }
        }

        public bool WriteTextToFileSimple(string file, string text)
        {
            try
            {
                // WriteAllText creates the file or replaces all of its contents.
                File.WriteAllText(file,text);
                return true;
            }
            catch (System.Exception ex)
            {
                return false;
            }
        }
    }
}
