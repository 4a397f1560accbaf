// Stand-ins for the Android plug-ins: Plugin.DownloadManager (a real HTTP download to the path
// the app names, its status raised on a background task) and Plugin.Toasts (the notification is
// printed; a clickable one stays open until the device's screen taps it).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Plugin.DownloadManager.Abstractions;

namespace Plugin.DownloadManager.Abstractions
{
    public enum DownloadFileStatus
    {
        INITIALIZED,
        PENDING,
        RUNNING,
        PAUSED,
        COMPLETED,
        CANCELED,
        FAILED
    }

    public interface IDownloadFile : INotifyPropertyChanged
    {
        string Url { get; }
        DownloadFileStatus Status { get; }
    }

    public interface IDownloadManager
    {
        Func<IDownloadFile, string> PathNameForDownloadedFile { get; set; }
        IDownloadFile CreateDownloadFile(string url);
        void Start(IDownloadFile file, bool mobileNetworkAllowed = true);
    }
}

namespace Plugin.DownloadManager
{
    public static class CrossDownloadManager
    {
        public static IDownloadManager Current { get; } = new DownloadManagerImplementation();

        class DownloadFile : IDownloadFile
        {
            DownloadFileStatus status;

            public DownloadFile(string url)
            {
                Url = url;
            }

            public event PropertyChangedEventHandler PropertyChanged;

            public string Url { get; }

            public DownloadFileStatus Status
            {
                get => status;
                set
                {
                    status = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Status)));
                }
            }
        }

        class DownloadManagerImplementation : IDownloadManager
        {
            static readonly HttpClient http = new HttpClient();

            public Func<IDownloadFile, string> PathNameForDownloadedFile { get; set; }

            public IDownloadFile CreateDownloadFile(string url)
            {
                return new DownloadFile(url);
            }

            /// <summary>
            /// The mobileNetworkAllowed argument is ignored, and the download runs over whatever
            /// network this machine has; the plug-in on Android allows only Wi-Fi when it is false.
            /// </summary>
            public void Start(IDownloadFile file, bool mobileNetworkAllowed = true)
            {
                var download = (DownloadFile)file;
                var path = PathNameForDownloadedFile(file);
                download.Status = DownloadFileStatus.PENDING;
                Task.Run(async () =>
                {
                    // The system's download service reports on its next poll, after Start returns.
                    await Task.Delay(100);
                    try
                    {
                        using (var response = await http.GetAsync(download.Url, HttpCompletionOption.ResponseHeadersRead))
                        {
                            download.Status = DownloadFileStatus.RUNNING;
                            response.EnsureSuccessStatusCode();
                            using (var output = File.Create(path))
                            {
                                await response.Content.CopyToAsync(output);
                            }
                        }
                        download.Status = DownloadFileStatus.COMPLETED;
                    }
                    catch (Exception)
                    {
                        download.Status = DownloadFileStatus.FAILED;
                    }
                });
            }
        }
    }
}

namespace Plugin.Toasts
{
    public enum NotificationAction
    {
        Timeout,
        Clicked,
        Dismissed
    }

    public class NotificationOptions
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public bool IsClickable { get; set; }
    }

    public class NotificationResult
    {
        public NotificationAction Action { get; set; }
    }

    public interface IToastNotificator
    {
        Task<NotificationResult> Notify(NotificationOptions options);
    }

    public class ToastNotification : IToastNotificator
    {
        /// <summary>
        /// The clickable notifications not yet answered, for the device's screen to list and tap.
        /// </summary>
        public static readonly List<(NotificationOptions Options, TaskCompletionSource<NotificationResult> Answer)> Open =
            new List<(NotificationOptions, TaskCompletionSource<NotificationResult>)>();

        public Task<NotificationResult> Notify(NotificationOptions options)
        {
            Console.WriteLine("notification: " + options.Title + ": " + options.Description);
            if (!options.IsClickable)
            {
                return Task.FromResult(new NotificationResult { Action = NotificationAction.Dismissed });
            }
            var answer = new TaskCompletionSource<NotificationResult>();
            lock (Open)
            {
                Open.Add((options, answer));
            }
            return answer.Task;
        }
    }
}
