/*
 * Android side of several app services: ending the process, opening the system downloads screen,
 * reading the platform user agent, downloading a file and opening a local file in another app.
 * DownloadFile hands a URL to the shared CrossDownloadManager. On each status change of that file,
 * it updates the matching entry in Data.Downloadings and posts a toast notification. OpenFile
 * first asks GetURI_FileProvider for a content URI, uses GetUriSimple when that returns null, and
 * then launches a chooser.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Android.Content;
using Android.Media;
using Android.Net;
using Android.OS;
using Android.Support.V4.Content;
using Android.Webkit;
using Java.IO;
using Java.Lang;
using Mp3Mp4U.DependencyServices;
using Mp3Mp4U.Helper;
using Mp3Mp4U.Resources;
using Plugin.DownloadManager;
using Plugin.DownloadManager.Abstractions;
using Plugin.Toasts;
using Xamarin.Forms;
using Application = Android.App.Application;
using AppRes = Mp3Mp4U.Resources.AppResource;
using DM = Android.App.DownloadManager;

namespace Mp3Mp4U.Droid.DependencyServices
{
    public class NativeDroid : INativeDroid
    {
        public void CloseApplication()
        {
            // Ends this app's own process by its id, so nothing after this call runs.
            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
        }

        public void OpenDownloadManager()
        {
            var intent = new Intent(DM.ActionViewDownloads);
            // The context is the application, not an activity, so Android requires NewTask to
            // start an activity from it.
            intent.AddFlags(ActivityFlags.NewTask);
            Application.Context.StartActivity(intent);
        }

        public string GetDefaultUserAgent()
        {
            try
            {
                // Reads the Java system property that holds the runtime's default HTTP user agent;
                // on an exception a fixed browser string is returned instead.
                return JavaSystem.GetProperty("http.agent");
            }
            catch (System.Exception)
            {
                return
                    "Mozilla/5.0 (iPhone; CPU iPhone OS 10_3_1 like Mac OS X) AppleWebKit/603.1.30 (KHTML, like Gecko) Version/10.0 Mobile/14E304 Safari/602.1";
            }
        }

        public void DownloadFile(string url, string destination, string localFilename,string videoTitle, string mimeType)
        {
            var manager = CrossDownloadManager.Current;
            var file = manager.CreateDownloadFile(url);
            var notificator =
                DependencyService.Get<IToastNotificator>(DependencyFetchTarget.GlobalInstance);
            var options = new NotificationOptions();
            var message = string.Empty;
            // This delegate is stored on the shared manager, so each call replaces the one set by
            // the previous call, and any file whose path is requested afterwards gets this call's
            // destination.
            CrossDownloadManager.Current.PathNameForDownloadedFile = downloadFile =>
            {
                return destination;
            };
            // Runs on every property change of the file; it is async so that the completion toast
            // can be awaited inside the handler.
            Action<IDownloadFile, string> itemStatusChanged = async (downloadFile, methodName) =>
            {
                // Only changes of the Status property are handled; all other property names are
                // ignored.
                if (methodName != "Status")
                    return;

                switch (downloadFile.Status)
                {
                    case DownloadFileStatus.RUNNING:
                    {
                        // A running download reopens the gate and marks the entry "Downloading",
                        // which the COMPLETED and CANCELED cases check for.
                        Data.IsTimeAllowedForDownload = true;
                        // Entries are matched by file name, and only the first match is updated;
                        // with no match the list is left untouched.
                        var downloading = Data.Downloadings.FirstOrDefault(x => x.FileName == localFilename);
                        if (downloading != null) downloading.Status = "Downloading";
                        break;
                    }
                    case DownloadFileStatus.COMPLETED:
                    {
                        var downloading = Data.Downloadings.FirstOrDefault(x => x.FileName == localFilename);
                        // A completion counts only if the entry went through RUNNING and the file
                        // exists at the destination; otherwise the entry keeps its state and no
                        // toast is shown.
                        if (downloading != null && downloading.Status=="Downloading" &&
                            System.IO.File.Exists(destination))
                        {
                            downloading.Size = AppRes.TapToPlay;
                            downloading.IsDone = true;
                            downloading.IsSuccess = true;
                            downloading.ImgSource = "success.png";
                            downloading.Status = AppRes.Complete;

                            message = $"{videoTitle} saved to {destination}";
                            options = new NotificationOptions
                            {
                                Title = "Download Complete",
                                Description = message,
                                IsClickable = true
                            };
                            // The toast is clickable, and awaiting it lets a tap open the system
                            // downloads screen through the registered INativeDroid service.
                            var clicked = await notificator.Notify(options);
                            if (clicked.Action == NotificationAction.Clicked)
                                DependencyService.Get<INativeDroid>().OpenDownloadManager();
                        }

                        break;
                    }
                    case DownloadFileStatus.FAILED:
                    {
                        var downloading = Data.Downloadings.FirstOrDefault(x => x.FileName == localFilename);
                        if (downloading != null)
                        {
                            downloading.IsDone = true;
                            downloading.ImgSource = "fail.png";
                            downloading.IsSuccess = false;
                            downloading.Status = AppRes.Failed;
                        }

                        // A download that fails before RUNNING reopens the gate too.
                        Data.IsTimeAllowedForDownload = true;
                        message = $"{videoTitle} download failed.";
                        options = new NotificationOptions
                        {
                            Title = "Download Failed",
                            Description = message
                        };
                        // Here the entry is updated whenever it is found, and the toast is sent
                        // without being awaited, so its result is not read.
                        notificator.Notify(options);

                        break;
                    }
                    case DownloadFileStatus.CANCELED:
                    {
                        var downloading = Data.Downloadings.FirstOrDefault(x => x.FileName == localFilename);
                        // Only entries that are still downloading or waiting on the server are
                        // marked as cancelled; an entry that already finished keeps its result and
                        // gets no toast.
                        if (downloading != null && (downloading.Status == "Downloading" ||
                                                    downloading.Status == AppRes.ServerIsPreparing))
                        {
                            downloading.IsDone = true;
                            downloading.IsSuccess = false;
                            downloading.ImgSource = "fail.png";
                            downloading.Status = AppRes.Cancelled_by_user;

                            message = $"{videoTitle} download canceled.";
                            options = new NotificationOptions
                            {
                                Title = "Download Canceled",
                                Description = message
                            };
                            notificator.Notify(options);
                        }

                        break;
                    }
                }
            };

            // Only this call's file gets this call's handler, and it is attached before Start so
            // that no status change is missed.
            file.PropertyChanged += (sender, e) => itemStatusChanged((IDownloadFile)sender, e.PropertyName);
            manager.Start(file,true);
        }

        public void OpenFile(string filePath, string mimeType)
        {
            Android.Net.Uri uri = null;
            try
            {
                var intent = new Intent(Intent.ActionView);
                Java.IO.File file = new Java.IO.File(filePath);
                // A FileProvider content URI is tried first; when it comes back null, GetUriSimple
                // builds a file URI instead.
                uri=GetURI_FileProvider(file);

                if (uri != null)
                    intent.SetFlags(ActivityFlags.GrantReadUriPermission);
                else
                    uri = GetUriSimple(file);

                intent.SetDataAndType(uri, mimeType);
                // SetFlags replaces any flags set earlier, so this line alone decides the final
                // flags, and read permission on the URI is always granted.
                intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.NewDocument | ActivityFlags.GrantReadUriPermission);
                // The chooser lets the user pick which app handles the given MIME type, with "Open
                // File" as its title.
                Intent chooser = Intent.CreateChooser(intent, "Open File");
                Xamarin.Forms.Forms.Context.StartActivity(chooser);
            }
            catch (Java.Lang.Exception)
            { 
                // Only Java exceptions are caught here; the method then returns without opening
                // anything.
                uri = null;
            }
        }

        private Android.Net.Uri GetURI_FileProvider(File file)
        {
            Android.Net.Uri uri = null;
            // uri is still null at this point, so the branch is entered on every SDK level and the
            // provider lookup is always attempted.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop || uri == null)
            {
                try
                {
                    // The authority is the package name plus ".fileprovider". If the lookup
                    // throws, for example for a file outside the provider's configured paths, the
                    // exception is dropped and null is returned.
                    uri = FileProvider.GetUriForFile(Xamarin.Forms.Forms.Context.ApplicationContext, Xamarin.Forms.Forms.Context.ApplicationContext.PackageName + ".fileprovider", file);
                }
                catch (Java.Lang.Exception)
                { }
            }
            return uri;
        }
        private Android.Net.Uri GetUriSimple(File file)
        {
            Android.Net.Uri uri = null;
            // A plain file URI is built only below Lollipop; on Lollipop and later this returns
            // null, and OpenFile then sets null as the intent data.
            if (Build.VERSION.SdkInt < BuildVersionCodes.Lollipop)
            {
                try
                {
                    uri = Android.Net.Uri.FromFile(file);
                }
                catch (Java.Lang.Exception)
                { }
            }
            return uri;
        }
    }
}
