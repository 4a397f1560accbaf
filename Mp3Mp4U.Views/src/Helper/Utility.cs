using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AppCenter.Analytics;
using Mp3Mp4U.DependencyServices;
using Mp3Mp4U.Resources;
using Plugin.Share;
using Plugin.Share.Abstractions;
using Xamarin.Forms;

namespace Mp3Mp4U.Helper
{
    public static class Utility
    {
        /// <summary>
        /// True while the search's loading popup shows; back is swallowed then.
        /// </summary>
        public static bool IsLoadingVisible { get; set; }

        /// <summary>
        /// True while a page's feedback popup shows; back closes it then.
        /// </summary>
        public static bool IsFeedbackPopupVisible { get; set; }

        static Version AppVersion => typeof(Utility).Assembly.GetName().Version;

        public static string CurrentVersion => AppVersion.ToString();
        public static int CurrentMajorVersion => AppVersion.Major;
        public static int CurrentMinorVersion => AppVersion.Minor;
        public static int CurrentBuildNumber => AppVersion.Build;
        public static int CurrentRevisiondNumber => AppVersion.Revision;

        /// <summary>
        /// Applies the language saved by the main page's boxes: Indonesian when "id" holds
        /// "True", else English.
        /// </summary>
        public static void InitializeSettings()
        {
            var properties = Application.Current.Properties;
            var indonesian = properties.TryGetValue("id", out var id) && id != null && bool.Parse(id.ToString());
            AppResource.Culture = indonesian ? new CultureInfo("id") : CultureInfo.InvariantCulture;
        }

        public static string GetDefaultUserAgent()
        {
            return DependencyService.Get<INativeDroid>().GetDefaultUserAgent();
        }

        public static void Share()
        {
            CrossShare.Current.Share(new ShareMessage { Title = Data.AppName, Text = AppResource.AboutMessage, Url = Data.StoreUrl });
        }

        public static void Review()
        {
            Device.OpenUri(new Uri(Data.StoreUrl));
        }

        /// <summary>
        /// Sends the user's feedback as an analytics event.
        /// </summary>
        public static void KirimSaran(string message)
        {
            Analytics.TrackEvent("Feedback", new Dictionary<string, string> { { "Message", message } });
        }

        /// <summary>
        /// The preview address on the video's page; empty when there is none.
        /// </summary>
        public static async Task<string> GetAudioPreviewUrlAsync(string id)
        {
            return Link(await GetVideoPageAsync(id), "//a[@class='preview']");
        }

        /// <summary>
        /// The MP3 address at the bitrate (in kbps), or the MP4 address; empty when there is none.
        /// </summary>
        public static async Task<string> GetDownloadUrlAsync(string id, bool isAudio, string bitrate)
        {
            var xpath = isAudio ? "//a[@class='mp3'][@data-bitrate='" + bitrate + "']" : "//a[@class='mp4']";
            return Link(await GetVideoPageAsync(id), xpath);
        }

        static async Task<string> GetVideoPageAsync(string id)
        {
            var result = await HTTPFunc.HttpGetSimple(Data.VideoSiteUrl + id, "text/html", Data.SearchSiteUrl, 20, GetDefaultUserAgent());
            return result.ResponseBody;
        }

        static string Link(string page, string xpath)
        {
            if (page == null)
            {
                return string.Empty;
            }
            return StringUtil.HtmlParseToArray(page, xpath).FirstOrDefault()?.GetAttributeValue("href", string.Empty) ?? string.Empty;
        }
    }
}
