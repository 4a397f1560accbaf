// Stand-in for the video site: a small HTTP server on 127.0.0.1 over catalog.tsv (id, title,
// duration). Usage: Mp3Mp4U.Site PORT [CATALOG]. The search site is http://127.0.0.1:PORT/ and the
// video site http://127.0.0.1:PORT/video/.
//   /search.php?q=WORDS   every entry whose title holds each word, in the markup the app parses
//   /video/ID             the preview, MP3 (each bitrate) and MP4 addresses; 404 for an unknown id
//   /media/ID/KIND/RATE   media bytes made from the id and bitrate; a higher bitrate is larger
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace Mp3Mp4U.Site
{
    static class Program
    {
        static readonly int[] Bitrates = { 64, 128, 192, 256, 320 };

        static void Main(string[] args)
        {
            var port = int.Parse(args[0]);
            var catalogPath = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "catalog.tsv");
            var catalog = File.ReadAllLines(catalogPath).Skip(1).Where(l => l.Length > 0).Select(l => l.Split('\t')).ToArray();

            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("site: listening on http://127.0.0.1:" + port + "/");
            while (true)
            {
                var context = listener.GetContext();
                try
                {
                    Serve(context, catalog);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("site: " + ex.Message);
                }
                context.Response.Close();
            }
        }

        static void Serve(HttpListenerContext context, string[][] catalog)
        {
            var path = context.Request.Url.AbsolutePath.Trim('/').Split('/');
            var site = "http://" + context.Request.Url.Authority + "/";
            var entry = path.Length > 1 ? catalog.FirstOrDefault(c => c[0] == path[1]) : null;
            if (path[0] == "search.php")
            {
                var words = (context.Request.QueryString["q"] ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                var found = catalog.Where(c => words.All(w => c[1].IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0));
                var page = new StringBuilder("<html><body><div class=\"results\">");
                foreach (var c in found)
                {
                    page.Append("<div class=\"item\"><a class=\"d-inline-flex\" href=\"" + site + "video/" + c[0] + "\"><h5 class=\"gytTitle\">" + WebUtility.HtmlEncode(c[1]) + "</h5></a><span class=\"duration\">" + c[2] + "</span></div>");
                }
                Reply(context, "text/html", Encoding.UTF8.GetBytes(page.Append("</div></body></html>").ToString()));
            }
            else if (path[0] == "video" && entry != null)
            {
                var media = site + "media/" + entry[0] + "/";
                var page = new StringBuilder("<html><body><h1>" + WebUtility.HtmlEncode(entry[1]) + "</h1>");
                page.Append("<a class=\"preview\" href=\"" + media + "preview/32\">Preview</a>");
                foreach (var bitrate in Bitrates)
                {
                    page.Append("<a class=\"mp3\" data-bitrate=\"" + bitrate + "\" href=\"" + media + "mp3/" + bitrate + "\">MP3 " + bitrate + "kbps</a>");
                }
                page.Append("<a class=\"mp4\" href=\"" + media + "mp4/1000\">MP4</a></body></html>");
                Reply(context, "text/html", Encoding.UTF8.GetBytes(page.ToString()));
            }
            else if (path[0] == "media" && entry != null && path.Length == 4 && int.TryParse(path[3], out var rate))
            {
                // Eight seconds of media at the bitrate, filled from the id's characters.
                var bytes = new byte[rate * 1000];
                for (var i = 0; i < bytes.Length; i++)
                {
                    bytes[i] = (byte)(entry[0][i % entry[0].Length] + i / 7 + rate);
                }
                Reply(context, path[2] == "mp4" ? "video/mp4" : "audio/mpeg", bytes);
            }
            else
            {
                context.Response.StatusCode = 404;
            }
        }

        static void Reply(HttpListenerContext context, string type, byte[] body)
        {
            context.Response.ContentType = type;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
        }
    }
}
