/*
 * Runs the launcher as a child process, optionally inside unshare. Commands are written one per
 * line to its standard input, while an event handler collects every output line into a locked
 * buffer. Each command records the buffer length in mark. WaitFor then polls from there until the
 * awaited text appears, and if the text lies inside a screen, until that screen is finished.
 * Screen cuts the last screen out of all output. Tap, Type and Pick turn a control's text into the
 * number printed before it, so they act on the screen printed last.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Mp3Mp4U.Tests
{
    /// <summary>
    /// The app started by the launcher in its own process, driven through standard input.
    /// </summary>
    sealed class Device : IDisposable
    {
        /// <summary>
        /// Every printed screen ends with this line. Screen and WaitFor use it to tell where a
        /// screen stops.
        /// </summary>
        const string EndOfScreen = "-- end of screen --";
        readonly Process process;
        readonly StringBuilder output = new StringBuilder();
        /// <summary>
        /// The output length when the last command was sent. WaitFor searches only after it, so an
        /// earlier screen holding the same text does not count. It starts at 0, so the constructor
        /// accepts the first screen.
        /// </summary>
        int mark;

        public Device(string storage, string site = null, string videoSite = null, bool noNetwork = false)
        {
            var launcher = Build("Launcher", "Mp3Mp4U.Launcher.dll");
            // With noNetwork the command becomes "unshare -rn dotnet LAUNCHER", which gives the
            // app a new network namespace of its own.
            var start = new ProcessStartInfo(noNetwork ? "unshare" : "dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            if (noNetwork)
            {
                start.ArgumentList.Add("-rn");
                start.ArgumentList.Add("dotnet");
            }
            start.ArgumentList.Add(launcher);
            start.Environment["EXTERNAL_STORAGE"] = storage;
            start.Environment["MP3MP4U_SEARCH_SITE"] = site ?? "http://127.0.0.1:9/";
            start.Environment["MP3MP4U_VIDEO_SITE"] = videoSite ?? site + "video/";
            process = Process.Start(start);
            // The handler runs on another thread, hence the lock shared with Output. The null Data
            // sent at end of stream appends an empty line.
            process.OutputDataReceived += (s, e) =>
            {
                lock (output)
                {
                    output.AppendLine(e.Data);
                }
            };
            process.BeginOutputReadLine();
            // The constructor returns once the first screen is complete, or once the process has
            // ended.
            WaitFor(EndOfScreen);
        }

        /// <summary>
        /// A built program of the solution, in the configuration these tests were built in.
        /// </summary>
        public static string Build(string stub, string file)
        {
            var bin = new DirectoryInfo(AppContext.BaseDirectory);
            var root = bin;
            // Walks up from the test output folder to the folder holding the solution file.
            while (!File.Exists(Path.Combine(root.FullName, "Mp3Mp4U.sln")))
            {
                root = root.Parent;
            }
            // Reuses the names of the test output folder and its parent. For example, a test
            // folder ending in bin/Release/X gives stubs/STUB/bin/Release/X/FILE.
            return Path.Combine(root.FullName, "stubs", stub, "bin", bin.Parent.Name, bin.Name, file);
        }

        public string Output
        {
            get
            {
                lock (output)
                {
                    return output.ToString();
                }
            }
        }

        /// <summary>
        /// The last screen printed.
        /// </summary>
        public string Screen
        {
            get
            {
                var all = Output;
                var end = all.LastIndexOf(EndOfScreen);
                // Starts after the newline of the last line beginning "==" before the end marker,
                // or at 0 if there is none. The result runs up to, but not including, the end
                // marker.
                var start = all.LastIndexOf("\n==", end) + 1;
                return all.Substring(start, end - start);
            }
        }

        /// <summary>
        /// Sends a command and returns the screen printed after it.
        /// </summary>
        public string Send(string command)
        {
            // Set before writing so that a reply arriving at once still lies after the mark.
            mark = Output.Length;
            process.StandardInput.WriteLine(command);
            return WaitFor(EndOfScreen);
        }

        public string Tap(string control, int occurrence = 0)
        {
            return Send("tap " + Number(control, occurrence));
        }

        public string Type(string control, string text)
        {
            return Send("type " + Number(control, 0) + " " + text);
        }

        public string Pick(string control, int index, int occurrence = 0)
        {
            return Send("pick " + Number(control, occurrence) + " " + index);
        }

        /// <summary>
        /// The number shown before the control whose line holds the text.
        /// </summary>
        public int Number(string control, int occurrence)
        {
            // Control lines start with "[N]" and match by substring, so "button MP3" also finds
            // every line containing that text. occurrence picks the nth match in screen order, and
            // a missing match fails the test with the screen shown.
            var lines = Screen.Split('\n').Where(l => l.StartsWith("[") && l.Contains(control)).ToList();
            Assert.True(lines.Count > occurrence, "no control '" + control + "' on\n" + Screen);
            return int.Parse(Regex.Match(lines[occurrence], @"^\[(\d+)\]").Groups[1].Value);
        }

        /// <summary>
        /// Waits until the output since the last command holds the text, and for the end of the
        /// screen it stands in; returns the last screen.
        /// </summary>
        public string WaitFor(string text, int seconds = 20)
        {
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            while (true)
            {
                var all = Output;
                var at = all.IndexOf(text, Math.Min(mark, all.Length));
                // The text is inside a screen when the last "\n==" before it comes after the last
                // end marker before it. In that case the wait goes on until an end marker follows.
                // Text outside a screen, such as a notification line, returns as soon as it is
                // found.
                var inScreen = at >= 0 && all.LastIndexOf("\n==", at) > all.LastIndexOf(EndOfScreen, at);
                // An ended process also stops the wait, so exit tests need not run into the
                // deadline.
                if (at >= 0 && (!inScreen || all.IndexOf(EndOfScreen, at) >= 0) || process.HasExited)
                {
                    return Screen;
                }
                // After the deadline the test fails and shows everything printed since the mark.
                Assert.True(DateTime.UtcNow < deadline, "no '" + text + "' in\n" + all.Substring(Math.Min(mark, all.Length)));
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Waits for the app to end; false when it is still running after the wait.
        /// </summary>
        public bool Exited(int seconds = 10)
        {
            return process.WaitForExit(seconds * 1000);
        }

        public void Dispose()
        {
            if (!process.HasExited)
            {
                // Asks the app to quit and kills it if it has not ended within ten seconds. The
                // storage folder is left on disk.
                process.StandardInput.WriteLine("quit");
                if (!process.WaitForExit(10000))
                {
                    process.Kill();
                }
            }
        }

        public static string NewStorage()
        {
            // A GUID in the name gives each call its own folder, so tests do not share state
            // unless they pass the same path.
            var path = Path.Combine(Path.GetTempPath(), "mp3mp4u-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        public static int FreePort()
        {
            // Port 0 lets the system choose a free loopback port. It is released at once, so
            // callers either bind it themselves or use it as an address with nothing listening.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
