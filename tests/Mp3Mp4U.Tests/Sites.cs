using System;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Mp3Mp4U.Tests
{
    /// <summary>
    /// The site stand-in, started once for the tests that use it.
    /// </summary>
    public sealed class SiteFixture : IDisposable
    {
        readonly Process process;

        public SiteFixture()
        {
            var port = Device.FreePort();
            Url = "http://127.0.0.1:" + port + "/";
            process = Process.Start(new ProcessStartInfo("dotnet", Device.Build("Site", "Mp3Mp4U.Site.dll") + " " + port) { RedirectStandardOutput = true });
            using (var http = new HttpClient())
            {
                for (var tries = 0; ; tries++)
                {
                    try
                    {
                        http.GetAsync(Url + "search.php?q=x").Wait();
                        break;
                    }
                    catch (Exception) when (tries < 100)
                    {
                        Thread.Sleep(100);
                    }
                }
            }
        }

        public string Url { get; }

        public void Dispose()
        {
            process.Kill();
        }
    }

    /// <summary>
    /// A site of the test's own that answers each path with what the test gives.
    /// </summary>
    sealed class OwnSite : IDisposable
    {
        readonly HttpListener listener = new HttpListener();

        /// <param name="answer">The page for a path; null gives 404. A path starting with
        /// "slowhead" is answered the delay late; one starting with "slowbody" gets its first
        /// byte at once and the rest after the delay.</param>
        public OwnSite(Func<string, string> answer, int delaySeconds = 2)
        {
            Url = "http://127.0.0.1:" + Device.FreePort() + "/";
            listener.Prefixes.Add(Url);
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    var context = await listener.GetContextAsync();
                    _ = Task.Run(async () =>
                    {
                        var path = context.Request.Url.PathAndQuery.TrimStart('/');
                        if (path.StartsWith("slowhead"))
                        {
                            await Task.Delay(delaySeconds * 1000);
                        }
                        var page = answer(path);
                        context.Response.StatusCode = page == null ? 404 : 200;
                        var body = Encoding.UTF8.GetBytes(page ?? string.Empty);
                        context.Response.ContentLength64 = body.Length;
                        if (path.StartsWith("slowbody") && body.Length > 1)
                        {
                            await context.Response.OutputStream.WriteAsync(body, 0, 1);
                            await context.Response.OutputStream.FlushAsync();
                            await Task.Delay(delaySeconds * 1000);
                            body = body[1..];
                        }
                        await context.Response.OutputStream.WriteAsync(body, 0, body.Length);
                        context.Response.Close();
                    });
                }
            });
        }

        public string Url { get; }

        /// <summary>
        /// A search page in the site's markup, one result for each (id, title) pair.
        /// </summary>
        public static string SearchPage(string videoSite, params string[] idsAndTitles)
        {
            var page = new StringBuilder("<html><body>");
            for (var i = 0; i < idsAndTitles.Length; i += 2)
            {
                page.Append("<a class=\"d-inline-flex\" href=\"" + videoSite + idsAndTitles[i] + "\"><h5 class=\"gytTitle\">" + idsAndTitles[i + 1] + "</h5></a><span class=\"duration\">3:00</span>");
            }
            return page.Append("</body></html>").ToString();
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }
}
