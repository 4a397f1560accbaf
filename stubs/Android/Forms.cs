// Stand-in for the Xamarin.Forms Android platform (Forms.Init, Forms.Context,
// FormsAppCompatActivity): the renderer's part without drawing. It gives Forms its platform
// services and a main-thread queue, keeps alerts until they are answered, sends pages' Appearing,
// routes the back button, saves Application.Properties to a file and prints opened URIs.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        /// <summary>
        /// Holds the alert subscription; MessagingCenter keeps its subscribers only weakly.
        /// </summary>
        static readonly object alertSubscriber = new object();

        public static Context Context { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            Device.PlatformServices = new Platform.Android.PlatformServices();
            DependencyService.Register<Platform.Android.SystemResources>();
            DependencyService.Register<Platform.Android.PropertiesStore>();
            MessagingCenter.Subscribe<Page, AlertArguments>(alertSubscriber, Page.AlertSignalName, (page, alert) => Platform.Android.DeviceHost.Alerts.Add(alert));
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        protected void LoadApplication(Application application)
        {
            Application.Current = application;
            application.MainPage.IsPlatformEnabled = true;
            application.SendStart();
            DeviceHost.SendAppearing();
        }
    }

    /// <summary>
    /// The device's main thread: a queue of work run in order by the thread that calls Run.
    /// </summary>
    public static class DeviceHost
    {
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static int mainThreadId;

        /// <summary>
        /// Alerts shown and not yet answered, oldest first.
        /// </summary>
        public static List<AlertArguments> Alerts { get; } = new List<AlertArguments>();

        public static bool IsMainThread => Thread.CurrentThread.ManagedThreadId == mainThreadId;

        public static void Post(Action action)
        {
            queue.Add(action);
        }

        /// <summary>
        /// Makes the calling thread the main thread, so awaits in page code come back to it.
        /// </summary>
        public static void BecomeMainThread()
        {
            mainThreadId = Thread.CurrentThread.ManagedThreadId;
            SynchronizationContext.SetSynchronizationContext(new MainThreadContext());
        }

        /// <summary>
        /// Runs the next queued item; false when none came within the wait.
        /// </summary>
        public static bool RunNext(TimeSpan wait)
        {
            if (!queue.TryTake(out var action, wait))
            {
                return false;
            }
            action();
            return true;
        }

        /// <summary>
        /// The page in front: the current page of the navigation stack.
        /// </summary>
        public static Page CurrentPage
        {
            get
            {
                var page = Application.Current?.MainPage;
                return page is NavigationPage navigation ? navigation.CurrentPage : page;
            }
        }

        /// <summary>
        /// Sends Appearing to the page in front, and Disappearing to the one it covered.
        /// </summary>
        public static void SendAppearing()
        {
            var current = CurrentPage;
            if (current != shownPage)
            {
                shownPage?.SendDisappearing();
                shownPage = current;
                if (current != null)
                {
                    // A shown page is rendered, so its pending alerts are delivered.
                    current.IsPlatformEnabled = true;
                    current.SendAppearing();
                }
            }
        }

        static Page shownPage;

        /// <summary>
        /// Back goes to the top popup first, then to the page; at the root it leaves the app.
        /// </summary>
        public static void SendBackButton()
        {
            var popup = PopupNavigation.PopupStack.LastOrDefault();
            if (popup != null && popup.SendBackButtonPressed())
            {
                return;
            }
            if (!Application.Current.MainPage.SendBackButtonPressed())
            {
                Quit();
            }
        }

        /// <summary>
        /// The app goes to sleep and its properties are saved, then the process ends.
        /// </summary>
        public static void Quit()
        {
            // Forms saves on the main thread only, so the queue runs until the save is done.
            var saving = Application.Current?.SavePropertiesAsync() ?? Task.CompletedTask;
            while (!saving.IsCompleted)
            {
                RunNext(TimeSpan.FromMilliseconds(10));
            }
            System.Environment.Exit(0);
        }

        class MainThreadContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                queue.Add(() => d(state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsMainThread)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    queue.Add(() =>
                    {
                        d(state);
                        done.Set();
                    });
                    done.Wait();
                }
            }
        }
    }

    class PlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => !DeviceHost.IsMainThread;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action)
        {
            DeviceHost.Post(action);
        }

        public Ticker CreateTicker()
        {
            return new TimerTicker();
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string GetHash(string input)
        {
            return GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            }
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await new HttpClient().GetAsync(uri, cancellationToken);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStreamAsync();
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            throw new NotSupportedException("This device has no isolated storage.");
        }

        public void OpenUriAction(Uri uri)
        {
            Console.WriteLine("open: " + uri);
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => DeviceHost.Post(() =>
            {
                if (!callback())
                {
                    timer.Dispose();
                }
            }), null, interval, interval);
        }

        public void QuitApplication()
        {
            DeviceHost.Quit();
        }

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            return new SizeRequest(new Size(0, 0));
        }

        class TimerTicker : Ticker
        {
            Timer timer;

            protected override void EnableTimer()
            {
                timer = new Timer(_ => DeviceHost.Post(() => SendSignals()), null, 0, 16);
            }

            protected override void DisableTimer()
            {
                timer?.Dispose();
                timer = null;
            }
        }
    }

    class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            return new ResourceDictionary();
        }
    }

    /// <summary>
    /// Application.Properties in a file in the app's data folder under external storage. Values
    /// are kept as their text.
    /// </summary>
    class PropertiesStore : IDeserializer
    {
        static string FilePath => Path.Combine(global::Android.OS.Environment.ExternalStorageRoot, "Android", "data", Forms.Context.PackageName, "PropertyStore.json");

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            IDictionary<string, object> properties = new Dictionary<string, object>();
            if (File.Exists(FilePath))
            {
                foreach (var pair in JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)))
                {
                    properties[pair.Key] = pair.Value;
                }
            }
            return Task.FromResult(properties);
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonSerializer.Serialize(properties.ToDictionary(p => p.Key, p => p.Value?.ToString())));
            return Task.CompletedTask;
        }
    }
}
