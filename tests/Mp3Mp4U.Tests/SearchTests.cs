using Xunit;

namespace Mp3Mp4U.Tests
{
    public class SearchTests : IClassFixture<SiteFixture>
    {
        readonly SiteFixture site;

        public SearchTests(SiteFixture site)
        {
            this.site = site;
        }

        Device Search(string siteUrl, string words, string videoSite = null)
        {
            var app = new Device(Device.NewStorage(), siteUrl, videoSite);
            app.Type("entry", words);
            app.Tap("button Search");
            return app;
        }

        [Fact]
        public void SearchListsEveryTitleHoldingAllTheWords()
        {
            using (var app = Search(site.Url, "maroon"))
            {
                var result = app.WaitFor("== maroon ==");
                foreach (var song in new[] { "Maroon 5 - Girls Like You\n  4:31", "Maroon 5 - Sugar\n  5:01", "Maroon 5 - Memories", "Maroon 5 - Payphone" })
                {
                    // Each title is followed by its duration on the next line, indented by two
                    // spaces. Carriage returns are removed first so that the newline in the
                    // expected text matches.
                    Assert.Contains(song, result.Replace("\r", string.Empty));
                }
                Assert.DoesNotContain("Charlie Puth", result);
                app.Send("back");
                // Words match without regard to case and all of them must appear in a title, so
                // only the Sugar entry remains.
                app.Type("entry", "MAROON sugar");
                app.Tap("button Search");
                var both = app.WaitFor("== MAROON sugar ==");
                Assert.Contains("Maroon 5 - Sugar", both);
                Assert.DoesNotContain("Memories", both);
            }
        }

        [Fact]
        public void EmptyTextIsRejectedAndNoMatchGivesAnEmptyList()
        {
            using (var app = new Device(Device.NewStorage(), site.Url))
            {
                Assert.Contains("alert: Validation | Please enter a song", app.Tap("button Search"));
                app.Tap("button Ok");
                app.Type("entry", "zzzz");
                app.Tap("button Search");
                // A search with no match shows the results screen with no rows.
                Assert.DoesNotContain("row", app.WaitFor("== zzzz =="));
            }
        }

        [Fact]
        public void AnUnreachableSiteGivesTheErrorAndBackStillWorks()
        {
            // Nothing listens on the free port, so the search fails with the error alert. After
            // OK, back still works and ends the app.
            using (var app = Search("http://127.0.0.1:" + Device.FreePort() + "/", "maroon"))
            {
                Assert.Contains("Please try again", app.WaitFor("alert: Error"));
                app.Tap("button OK");
                app.Send("back");
                Assert.True(app.Exited());
            }
        }

        [Fact]
        public void AResultListWhosePartsDoNotLineUpGivesTheError()
        {
            // Removing the second title leaves two links but one title. The app treats this as an
            // error, closes the loading popup and stays on the main page.
            using (var own = new OwnSite(path => OwnSite.SearchPage("http://v/", "a1", "One", "a2", "Two").Replace("<h5 class=\"gytTitle\">Two</h5>", string.Empty)))
            using (var app = Search(own.Url, "one"))
            {
                var alert = app.WaitFor("alert: Error");
                Assert.DoesNotContain("LoadingPopup", alert);
                Assert.Contains("== Music Search and Download ==", alert);
            }
        }

        [Fact]
        public void BackIsSwallowedWhileLoading()
        {
            using (var own = new OwnSite(path => OwnSite.SearchPage("http://v/", "a1", "One")))
            using (var app = Search(own.Url + "slowhead/", "one"))
            {
                Assert.Contains("popup LoadingPopup", app.Screen);
                Assert.Contains("popup LoadingPopup", app.Send("back"));
                Assert.Contains("One", app.WaitFor("== one =="));
            }
        }
    }
}
