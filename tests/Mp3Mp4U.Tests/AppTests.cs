/*
 * xUnit tests that start the app through Device on a fresh temporary storage folder and check the
 * screens it prints and the output lines it writes. Controls are tapped by their text, and each
 * action returns the screen printed after it. Some tests start a second Device on the same folder
 * to check what carries over between runs. No site is given, so Device points the search site at a
 * fixed loopback address.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Mp3Mp4U.Tests
{
    public class AppTests
    {
        [Fact]
        public void StartShowsTheEnglishMainPageAndRecordsTheInstallOnce()
        {
            // The folder is kept so the second run below sees what the first one wrote.
            var storage = Device.NewStorage();
            using (var app = new Device(storage))
            {
                var screen = app.Screen;
                Assert.Contains("== Music Search and Download ==", screen);
                Assert.Contains("checkbox [x] chkEn", screen);
                Assert.Contains("checkbox [ ] chkId", screen);
                Assert.Contains("Enter a song, album or artist", screen);
                foreach (var menu in new[] { "Give Feedback", "Rate/Review", "Share", "More Apps", "About" })
                {
                    Assert.Contains("menu " + menu, screen);
                }
                Assert.True(File.Exists(Path.Combine(storage, "Documents", "Mp3Mp4U.ins")));
                // The first run must write exactly one install event, together with the marker
                // file checked above.
                Assert.Single(Regex.Matches(app.Output, "analytics: Installed"));
            }
            // The same storage holds the marker, so this run must not report the install again.
            using (var again = new Device(storage))
            {
                Assert.DoesNotContain("Installed", again.Output);
            }
        }

        [Fact]
        public void LanguageBoxesRelabelEveryPageStayExclusiveAndSurviveARestart()
        {
            var storage = Device.NewStorage();
            using (var app = new Device(storage))
            {
                // Tap returns the screen printed after the tap, so the relabelled page is checked
                // directly, with exactly one box ticked.
                var indonesian = app.Tap("chkId");
                Assert.Contains("Masukan judul lagu/album/artis", indonesian);
                Assert.Contains("checkbox [ ] chkEn", indonesian);
                Assert.Contains("checkbox [x] chkId", indonesian);
            }
            // The Indonesian labels must come back after a restart. Tapping by the Indonesian
            // label "Tentang" only succeeds if they did, because Number finds controls by the text
            // on the screen.
            using (var app = new Device(storage))
            {
                Assert.Contains("button Cari", app.Screen);
                var about = app.Tap("menu Tentang");
                Assert.Contains("menu Beri Saran", about);
                Assert.Contains("Download Mp3/Video yang anda inginkan", about);
                // Back closes About so that chkEn is on the main page again.
                app.Send("back");
                var english = app.Tap("chkEn");
                Assert.Contains("button Search", english);
                Assert.Contains("checkbox [ ] chkId", english);
            }
        }

        [Fact]
        public void FeedbackIsCheckedSentAndClosedEveryWay()
        {
            using (var app = new Device(Device.NewStorage()))
            {
                // Each alert below is closed with Ok before the editor is used again.
                app.Tap("menu Give Feedback");
                Assert.Contains("Please write your feedback first.", app.Tap("button Send"));
                app.Tap("button Ok");
                // Six characters, with or without the spaces, so the length check fails rather
                // than the empty check.
                app.Type("editor", "  hi  ");
                Assert.Contains("at least 8 characters", app.Tap("button Send"));
                app.Tap("button Ok");
                app.Type("editor", "Please add playlists");
                var sent = app.Tap("button Send");
                // A valid message is logged with its text, and the popup closes on its own.
                Assert.Contains("analytics: Feedback Message=Please add playlists", app.Output);
                Assert.DoesNotContain("popup", sent);

                // The popup is opened three more times and closed by back, by tapping outside it
                // and by Cancel. None of these may leave it on screen.
                app.Tap("menu Give Feedback");
                var back = app.Send("back");
                Assert.DoesNotContain("popup", back);
                Assert.Contains("== Music Search and Download ==", back);
                app.Tap("menu Give Feedback");
                Assert.DoesNotContain("popup", app.Tap("outside the popup"));
                app.Tap("menu Give Feedback");
                Assert.DoesNotContain("popup", app.Tap("button Cancel"));

                // Every way of closing it leaves back to the page, which ends the app at the root.
                app.Send("back");
                Assert.True(app.Exited());
            }
        }

        [Fact]
        public void ShareReviewAndMoreAppsOpenTheirTargets()
        {
            using (var app = new Device(Device.NewStorage()))
            {
                app.Tap("menu Share");
                Assert.Contains("share: Mp3Mp4U | Download the MP3", app.Output);
                app.Tap("menu Rate/Review");
                Assert.Contains("open: https://play.google.com/store/apps/details?id=com.dorvotro.mp3mp4u", app.Output);
                app.Tap("menu More Apps");
                Assert.Contains("open: https://apkpure.com/developer/", app.Output);
            }
        }

        [Fact]
        public void AboutShowsTheRunningVersion()
        {
            using (var app = new Device(Device.NewStorage()))
            {
                var about = app.Tap("menu About");
                Assert.Contains("Version 1.0.0.0", about);
                // The lines are split on '\n' only, so each may keep a trailing '\r'. The pattern
                // allows that and counts only lines made of ": " and digits, which must be exactly
                // four.
                Assert.Equal(4, about.Split('\n').Count(l => Regex.IsMatch(l, @"^: \d+\r?$")));
            }
        }

        [Fact]
        public void SupportMeAsksToTryAgainWhenNoAdIsLoaded()
        {
            using (var app = new Device(Device.NewStorage()))
            {
                // Tapping "label Yes" switches to a page titled Mp3Mp4U that offers Watch Ads.
                var page = app.Tap("label Yes");
                Assert.Contains("== Mp3Mp4U ==", page);
                Assert.Contains("No ad is ready yet", app.Tap("button Watch Ads"));
            }
        }

        [Fact]
        public void WithoutNetworkThePopupClosesTheAppByExitOrBack()
        {
            // noNetwork makes Device start the app under unshare, and the popup must be shown at
            // start.
            using (var app = new Device(Device.NewStorage(), noNetwork: true))
            {
                Assert.Contains("popup NoNetworkPopup", app.Screen);
                app.Tap("button Exit");
                Assert.True(app.Exited());
            }
            // The second run closes the popup with back instead of Exit, and the output must
            // report the kill.
            using (var app = new Device(Device.NewStorage(), noNetwork: true))
            {
                app.Send("back");
                Assert.True(app.Exited());
                Assert.Contains("killed", app.Output);
            }
        }
    }
}
