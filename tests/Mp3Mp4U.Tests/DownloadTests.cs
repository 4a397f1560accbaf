using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Mp3Mp4U.Tests
{
    public class DownloadTests : IClassFixture<SiteFixture>
    {
        /// <summary>
        /// The title the tests expect for the first row of the "maroon" results. Saved file names
        /// are built from it.
        /// </summary>
        const string Title = "Maroon 5 - Girls Like You";
        readonly SiteFixture site;

        public DownloadTests(SiteFixture site)
        {
            this.site = site;
        }

        static string Saved(string storage, string file)
        {
            return Path.Combine(storage, "Download", "Mp3Mp4U", file);
        }

        /// <summary>
        /// A null videoSite lets Device derive the video site from the search site.
        /// </summary>
        Device Search(string storage, string words = "maroon", string siteUrl = null, string videoSite = null)
        {
            var app = new Device(storage, siteUrl ?? site.Url, videoSite);
            app.Type("entry", words);
            app.Tap("button Search");
            // Results arrive after the site answers, so the helper waits for the screen titled
            // with the words.
            app.WaitFor("== " + words + " ==");
            return app;
        }

        static string Mp3(Device app, int bitrateIndex, int row = 0)
        {
            // The same row number selects the nth picker and the nth MP3 button, so both act on
            // one result row.
            app.Pick("picker Mp3 Option", bitrateIndex, row);
            return app.Tap("button MP3", row);
        }

        [Fact]
        public void PlayPreviewsOneRowAtATimeAndStopStopsIt()
        {
            using (var app = Search(Device.NewStorage()))
            {
                // The first Play plays row one's preview, and that row's button, control 8, turns
                // into Stop. Afterwards the first "button Play" on the screen belongs to the
                // second row.
                var first = app.Tap("button Play");
                Assert.Contains("audio: playing " + site.Url + "media/m5girls01/preview", app.Output);
                Assert.StartsWith("[8]   button Stop", first.Split('\n').First(l => l.Contains("button Stop")));
                // Starting row two's preview releases row one's preview. Row one's button, control
                // 8, shows Play again, leaving a single Stop on the screen.
                var second = app.Tap("button Play");
                Assert.Contains("audio: playing " + site.Url + "media/m5sugar02/preview", app.Output);
                Assert.Contains("audio: released " + site.Url + "media/m5girls01/preview", app.Output);
                Assert.StartsWith("[8]   button Play", second.Split('\n').First(l => l.Contains("button Play")));
                Assert.Single(Regex.Matches(second, "button Stop"));
                Assert.DoesNotContain("button Stop", app.Tap("button Stop"));
                Assert.Contains("audio: stopped " + site.Url + "media/m5sugar02/preview", app.Output);
            }
        }

        [Fact]
        public void PlayOfAnUnknownIdGivesThePlayError()
        {
            using (var own = new OwnSite(path => OwnSite.SearchPage(site.Url + "video/", "nosuchid", "Lost Song")))
            using (var app = Search(Device.NewStorage(), "lost", own.Url, site.Url + "video/"))
            {
                Assert.Contains("The preview could not be played.", app.Tap("button Play"));
                Assert.Contains("button Play", app.Tap("button OK"));
            }
        }

        [Fact]
        public void Mp3IsSavedOnceAtEachPickedBitrate()
        {
            var storage = Device.NewStorage();
            using (var app = Search(storage))
            {
                // MP3 with no bitrate picked only raises the alert.
                Assert.Contains("Please choose the MP3 quality first.", app.Tap("button MP3"));
                app.Tap("button OK");
                Mp3(app, 1);
                app.WaitFor("notification: Download Complete: " + Title + " saved to " + Saved(storage, Title + "_128kbps.mp3"));
                // The same row at the same bitrate is refused once it has been downloaded.
                Assert.Contains("has already been downloaded.", app.Tap("button MP3"));
                app.Tap("button OK");
                // Tapping the notification removes it from the screen and sends the downloads view
                // intent.
                Assert.DoesNotContain("] notification", app.Tap("notification Download Complete"));
                app.WaitFor("intent: android.intent.action.VIEW_DOWNLOADS");
                Mp3(app, 4);
                app.WaitFor("_320kbps.mp3");
                Assert.True(new FileInfo(Saved(storage, Title + "_320kbps.mp3")).Length > new FileInfo(Saved(storage, Title + "_128kbps.mp3")).Length);
            }
        }

        [Fact]
        public void Mp4IsSavedUnderTheTitle()
        {
            var storage = Device.NewStorage();
            using (var app = Search(storage))
            {
                app.Tap("button MP4");
                app.WaitFor("notification: Download Complete");
                Assert.True(File.Exists(Saved(storage, Title + ".mp4")));
            }
        }

        [Fact]
        public void DownloadsPageOpensFinishedFilesAndClearsThem()
        {
            var storage = Device.NewStorage();
            using (var app = Search(storage))
            {
                Mp3(app, 1);
                app.WaitFor("notification: Download Complete");
                app.Tap("button MP4");
                app.WaitFor(".mp4");
                var page = app.Tap("menu dl.png");
                // Each finished entry prints a line that starts with two spaces and Complete.
                Assert.Equal(2, Regex.Matches(page, "(?m)^  Complete").Count);
                app.Tap("row 1");
                Assert.Contains("external_files/Download/Mp3Mp4U/" + Title + "_128kbps.mp3 type=audio/mpeg3", app.Output);
                app.Tap("row 2");
                Assert.Contains("external_files/Download/Mp3Mp4U/" + Title + ".mp4 type=video/mp4", app.Output);
                File.Delete(Saved(storage, Title + "_128kbps.mp3"));
                Assert.Contains("The file does not exist anymore.", app.Tap("row 1"));
                app.Tap("button OK");
                Assert.DoesNotContain("row", app.Tap("button Clear"));
            }
        }

        [Fact]
        public void AFileOnDiskAsksBeforeDownloadingAgain()
        {
            var storage = Device.NewStorage();
            var file = Saved(storage, Title + "_128kbps.mp3");
            // A file already at the target path makes the app ask first. No leaves its content as
            // "old".
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, "old");
            using (var app = Search(storage))
            {
                Assert.Contains("Download it anyway?", Mp3(app, 1));
                app.Tap("button No");
                Assert.Equal("old", File.ReadAllText(file));
                // The bitrate stays picked, so MP3 alone asks again. Yes replaces the file.
                Assert.Contains("Download it anyway?", app.Tap("button MP3"));
                app.Tap("button Yes");
                app.WaitFor("notification: Download Complete");
                Assert.NotEqual("old", File.ReadAllText(file));
            }
        }

        [Fact]
        public void AFailedDownloadMarksItsEntry()
        {
            var storage = Device.NewStorage();
            // A folder at the file's path makes the save fail.
            Directory.CreateDirectory(Saved(storage, Title + "_128kbps.mp3"));
            using (var app = Search(storage))
            {
                Mp3(app, 1);
                app.WaitFor("notification: Download Failed");
                var page = app.Tap("menu dl.png");
                Assert.Contains("image fail.png", page);
                Assert.Contains("Failed", page);
            }
        }

        [Fact]
        public void TheQueueHoldsBackRepeatsAndOverlapsAndClearKeepsWhatRuns()
        {
            var storage = Device.NewStorage();
            OwnSite own = null;
            // Searches give two rows. Each video page offers a 128 kbps MP3 at a slowbody path,
            // whose first byte comes at once and the rest 5 s later, and an MP4 at a slowhead
            // path, answered 5 s late. Media bodies are 1000 bytes of 'x'.
            own = new OwnSite(path => path.StartsWith("search")
                ? OwnSite.SearchPage(own.Url + "video/", "a1", "First Song", "a2", "Second/Song")
                : path.StartsWith("video/")
                    ? "<a class=\"mp3\" data-bitrate=\"128\" href=\"" + own.Url + "slowbody/a.mp3\">MP3</a><a class=\"mp4\" href=\"" + own.Url + "slowhead/a.mp4\">MP4</a>"
                    : new string('x', 1000), 5);
            using (own)
            using (var app = Search(storage, "song", own.Url, own.Url + "video/"))
            {
                Mp3(app, 1);
                Thread.Sleep(1000);
                // Row one's MP3 is still receiving its body, so a second request for it is
                // refused.
                Assert.Contains("'First Song' is already in the download queue.", app.Tap("button MP3"));
                app.Tap("button OK");
                // The MP4 starts well after the MP3, so it is still waiting when the MP3 ends.
                Thread.Sleep(1500);
                app.Tap("button MP4");
                Thread.Sleep(1000);
                // The MP4, still waiting for its answer, blocks row two's MP3 from starting.
                Assert.Contains("Please wait, another download is starting.", Mp3(app, 1, 1));
                app.Tap("button OK");
                app.WaitFor("notification: Download Complete: First Song");
                var page = app.Tap("menu dl.png");
                Assert.Contains("The server is preparing the file...", page);
                // Clear drops the finished MP3 entry but keeps the MP4 that is still running.
                var cleared = app.Tap("button Clear");
                Assert.DoesNotContain("  First Song_128kbps.mp3", cleared);
                Assert.Contains("First Song.mp4", cleared);
                app.Send("back");
                // The mark was moved by back, so only the MP4's completion, not the earlier MP3's,
                // ends this wait.
                app.WaitFor("notification: Download Complete: First Song");
                Mp3(app, 1, 1);
                // The slash in "Second/Song" appears as an underscore in the saved name.
                app.WaitFor("Second_Song_128kbps.mp3");
                Assert.True(File.Exists(Saved(storage, "Second_Song_128kbps.mp3")));
            }
        }

        [Fact]
        public void AFailureFreesTheQueueAndOverlappingDownloadsEachEndOnTheirOwn()
        {
            var storage = Device.NewStorage();
            // Nothing listens on this port, so the MP4 request fails on connect.
            var closed = "http://127.0.0.1:" + Device.FreePort() + "/a.mp4";
            OwnSite own = null;
            own = new OwnSite(path => path.StartsWith("search")
                ? OwnSite.SearchPage(own.Url + "video/", "a1", "First Song", "a2", "Second Song")
                : path.StartsWith("video/")
                    ? "<a class=\"mp3\" data-bitrate=\"128\" href=\"" + own.Url + "slowbody/a.mp3\">MP3</a><a class=\"mp4\" href=\"" + closed + "\">MP4</a>"
                    : new string('x', 1000), 3);
            using (own)
            using (var app = Search(storage, "song", own.Url, own.Url + "video/"))
            {
                app.Tap("button MP4");
                app.WaitFor("notification: Download Failed: First Song");
                // The failed MP4 has freed the queue, so row one's MP3 starts without the
                // "starting" alert.
                Assert.DoesNotContain("another download is starting", Mp3(app, 1));
                Thread.Sleep(1000);
                // One second later row two's MP3 starts while row one's MP3 still waits for its
                // body. Row one finishes first, so the page shows one Complete and one
                // Downloading.
                Mp3(app, 1, 1);
                app.WaitFor("notification: Download Complete: First Song");
                var page = app.Tap("menu dl.png");
                Assert.Single(Regex.Matches(page, "(?m)^  Complete"));
                Assert.Contains("  Downloading", page);
                app.WaitFor("notification: Download Complete: Second Song");
                // The whole 1000-byte body arrives, so the second download was not cut short by
                // the first.
                Assert.Equal(1000, new FileInfo(Saved(storage, "Second Song_128kbps.mp3")).Length);
            }
        }
    }
}
