using System;
using System.Collections.Generic;
using Mp3Mp4U.Model;

namespace Mp3Mp4U.Helper
{
    /// <summary>
    /// The state the pages share, and the app's addresses.
    /// </summary>
    public static class Data
    {
        public static string AppName { get; } = "Mp3Mp4U";
        public static string ApkPureMoreAppsUrl { get; } = "https://apkpure.com/developer/DorvoTro%20Dev";
        public static string StoreUrl { get; } = "https://play.google.com/store/apps/details?id=com.dorvotro.mp3mp4u";

        /// <summary>
        /// The search site, from the MP3MP4U_SEARCH_SITE setting.
        /// </summary>
        public static string SearchSiteUrl { get; } = Setting("MP3MP4U_SEARCH_SITE", "https://www.genyt.net/");

        /// <summary>
        /// The video site, from the MP3MP4U_VIDEO_SITE setting; a video's page is this address
        /// followed by its id.
        /// </summary>
        public static string VideoSiteUrl { get; } = Setting("MP3MP4U_VIDEO_SITE", "https://video.genyt.net/");

        public static List<Downloading> Downloadings { get; set; }

        /// <summary>
        /// Picked bitrates by video id.
        /// </summary>
        public static Dictionary<string, string> Mp3DownloadSettings { get; set; }
        public static Dictionary<string, string> Mp4DownloadSettings { get; set; }

        public static bool IsFirstOnAppearing { get; set; } = true;

        /// <summary>
        /// Closed while a download is being handed to the download manager.
        /// </summary>
        public static bool IsTimeAllowedForDownload { get; set; } = true;

        public static int RewardedShowCount { get; set; }
        public static int MaxRewardedCount { get; } = 3;

        static string Setting(string name, string defaultValue)
        {
            return Environment.GetEnvironmentVariable(name) ?? defaultValue;
        }
    }
}
