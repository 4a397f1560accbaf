// Stand-in for the Android API the app calls (Android.*, Java.*, Android.Support.V4.Content): a
// device on this machine. Activities are created and their OnCreate called; external storage is
// the folder named by EXTERNAL_STORAGE; the media player fetches its source on Prepare; started
// intents are printed; KillProcess ends the process.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Xml.Linq;

namespace Android.OS
{
    public class Bundle
    {
    }

    public enum BuildVersionCodes
    {
        Lollipop = 21,
        Q = 29
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Fixed to Q in this stub; on Android it is the device's API level.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Q;
        }
    }

    public static class Environment
    {
        public const string DirectoryDownloads = "Download";
        public const string DirectoryDocuments = "Documents";

        /// <summary>
        /// The root of external storage: the folder in EXTERNAL_STORAGE, else ./sdcard.
        /// </summary>
        public static string ExternalStorageRoot =>
            Path.GetFullPath(System.Environment.GetEnvironmentVariable("EXTERNAL_STORAGE") ?? "sdcard");

        /// <summary>
        /// This stub creates the folder, whereas Android's method only returns its path.
        /// </summary>
        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            // A device's public folders always exist.
            var path = Path.Combine(ExternalStorageRoot, type);
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }
    }

    public static class Process
    {
        public static int MyPid()
        {
            return System.Environment.ProcessId;
        }

        /// <summary>
        /// Ignores pid and exits this process; Android kills the process with that id.
        /// </summary>
        public static void KillProcess(int pid)
        {
            Console.WriteLine("process " + pid + " killed");
            System.Environment.Exit(0);
        }
    }
}

namespace Android.Content
{
    using Android.App;

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        NewDocument = 0x80000,
        NewTask = 0x10000000
    }

    public class ContentResolver
    {
    }

    public class Context
    {
        static XDocument manifest;

        /// <summary>
        /// The app's AndroidManifest.xml, shipped beside its assembly.
        /// </summary>
        internal static XDocument Manifest => manifest ?? (manifest = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml")));

        public Context ApplicationContext => Application.Context;

        public string PackageName => (string)Manifest.Root.Attribute("package");

        public ContentResolver ContentResolver { get; } = new ContentResolver();

        public Res.AssetManager Assets { get; } = new Res.AssetManager();

        /// <summary>
        /// Only prints the intent; Android starts the matching activity.
        /// </summary>
        public void StartActivity(Intent intent)
        {
            Console.WriteLine("intent: " + intent);
        }
    }

    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionChooser = "android.intent.action.CHOOSER";

        readonly string action;
        Net.Uri data;
        string type;
        ActivityFlags flags;
        Intent target;
        string title;

        public Intent(string action)
        {
            this.action = action;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            this.flags |= flags;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            this.flags = flags;
            return this;
        }

        public Intent SetDataAndType(Net.Uri data, string type)
        {
            this.data = data;
            this.type = type;
            return this;
        }

        public static Intent CreateChooser(Intent target, string title)
        {
            return new Intent(ActionChooser) { target = target, title = title };
        }

        public override string ToString()
        {
            return target != null
                ? action + " \"" + title + "\" -> " + target
                : action + " data=" + data + " type=" + type + " flags=" + flags;
        }
    }
}

namespace Android.Content.Res
{
    public class AssetFileDescriptor
    {
        public Java.IO.FileDescriptor FileDescriptor { get; internal set; }
        public long StartOffset { get; internal set; }
        public long Length { get; internal set; }

        public void Close()
        {
        }
    }

    public class AssetManager
    {
        /// <summary>
        /// Always throws, whatever the name; Android opens the packaged asset of that name.
        /// </summary>
        public AssetFileDescriptor OpenFd(string fileName)
        {
            // The app ships no assets.
            throw new Java.IO.FileNotFoundException(fileName);
        }
    }
}

namespace Android.App
{
    using Android.Content;
    using Android.OS;

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
    }

    public class Application : Context
    {
        public static Context Context { get; } = new Application();
    }

    public class Activity : Context
    {
        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        /// <summary>
        /// Creates the activity and runs its OnCreate, as the system does when it is started.
        /// </summary>
        public static Activity Launch(Type activityType)
        {
            var activity = (Activity)Activator.CreateInstance(activityType);
            activity.OnCreate(null);
            return activity;
        }

        public void StartActivity(Type activityType)
        {
            Launch(activityType);
        }
    }

    public class DownloadManager
    {
        public const string ActionViewDownloads = "android.intent.action.VIEW_DOWNLOADS";
    }
}

namespace Android.Provider
{
    using Android.Content;

    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            /// <summary>
            /// Returns the machine name for android_id and null for any other name; Android reads
            /// the device's secure settings.
            /// </summary>
            public static string GetString(ContentResolver resolver, string name)
            {
                return name == AndroidId ? System.Environment.MachineName : null;
            }
        }
    }
}

namespace Android.Net
{
    public class Uri
    {
        readonly string text;

        Uri(string text)
        {
            this.text = text;
        }

        public static Uri Parse(string text)
        {
            return new Uri(text);
        }

        public static Uri FromFile(Java.IO.File file)
        {
            return new Uri("file://" + file.AbsolutePath);
        }

        public override string ToString()
        {
            return text;
        }
    }
}

namespace Android.Media
{
    public enum Stream
    {
        Music = 3
    }

    public class MediaPlayer
    {
        string source;

        public event EventHandler Prepared;

        public Stream AudioStreamType { get; private set; }

        public void SetAudioStreamType(Stream streamType)
        {
            AudioStreamType = streamType;
        }

        public void SetDataSource(string path)
        {
            source = path;
        }

        /// <summary>
        /// Ignores offset and length and keeps the descriptor's path; Android plays just that range
        /// of the file.
        /// </summary>
        public void SetDataSource(Java.IO.FileDescriptor fd, long offset, long length)
        {
            source = fd.Path;
        }

        /// <summary>
        /// Fetches the source; one that can't be had fails as the device's player does.
        /// </summary>
        public void Prepare()
        {
            try
            {
                using (var http = new HttpClient())
                {
                    http.GetByteArrayAsync(source).GetAwaiter().GetResult();
                }
            }
            catch (Exception)
            {
                throw new Java.IO.IOException("Prepare failed.: status=0x1");
            }
            Prepared?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Start, Stop and Release only print; Android plays, stops and frees the player.
        /// </summary>
        public void Start()
        {
            Console.WriteLine("audio: playing " + source);
        }

        public void Stop()
        {
            Console.WriteLine("audio: stopped " + source);
        }

        public void Release()
        {
            Console.WriteLine("audio: released " + source);
        }
    }
}

namespace Android.Webkit
{
    public class MimeTypeMap
    {
    }
}

namespace Android.Support.V4.Content
{
    using Android.Content;

    public static class FileProvider
    {
        /// <summary>
        /// A content URI for a file under external storage, for the provider the manifest declares.
        /// </summary>
        public static Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            XNamespace android = "http://schemas.android.com/apk/res/android";
            var declared = Context.Manifest.Descendants("provider").Any(p => (string)p.Attribute(android + "authorities") == authority);
            if (!declared)
            {
                throw new Java.Lang.IllegalArgumentException("Couldn't find meta-data for provider with authority " + authority);
            }
            var root = OS.Environment.ExternalStorageRoot + Path.DirectorySeparatorChar;
            if (!file.AbsolutePath.StartsWith(root))
            {
                throw new Java.Lang.IllegalArgumentException("Failed to find configured root that contains " + file.AbsolutePath);
            }
            // The path segment is always external_files and external storage is the only root; the
            // support library takes roots and names from the provider's paths resource.
            return Net.Uri.Parse("content://" + authority + "/external_files/" + file.AbsolutePath.Substring(root.Length));
        }
    }
}

namespace Java.Lang
{
    public class Exception : System.Exception
    {
        public Exception(string message) : base(message)
        {
        }
    }

    public class IllegalArgumentException : Exception
    {
        public IllegalArgumentException(string message) : base(message)
        {
        }
    }

    public static class JavaSystem
    {
        /// <summary>
        /// Only http.agent gives a value, a fixed Dalvik string; Android returns the VM's real
        /// properties.
        /// </summary>
        public static string GetProperty(string name)
        {
            return name == "http.agent" ? "Dalvik/2.1.0 (Linux; U; Android 10; " + System.Environment.MachineName + ")" : null;
        }
    }
}

namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException(string message) : base(message)
        {
        }
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException(string message) : base(message)
        {
        }
    }

    public class FileDescriptor
    {
        public string Path { get; internal set; }
    }

    public class File
    {
        public File(string path)
        {
            AbsolutePath = System.IO.Path.GetFullPath(path);
        }

        public string AbsolutePath { get; }

        /// <summary>
        /// Ignores its argument and only reports whether the file exists; Java changes the read
        /// permission.
        /// </summary>
        public bool SetReadable(bool readable)
        {
            return System.IO.File.Exists(AbsolutePath);
        }
    }
}
