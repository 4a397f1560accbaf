using System.Globalization;
using System.Resources;

namespace Mp3Mp4U.Resources
{
    /// <summary>
    /// The app's texts: English in AppResource.resx, Indonesian in AppResource.id.resx.
    /// </summary>
    public static class AppResource
    {
        static readonly ResourceManager resourceManager = new ResourceManager("Mp3Mp4U.Resources.AppResource", typeof(AppResource).Assembly);

        /// <summary>
        /// The language the texts are read in; null follows the thread's UI culture.
        /// </summary>
        public static CultureInfo Culture { get; set; }

        public static string AboutMenu => resourceManager.GetString("AboutMenu", Culture);
        public static string AboutMessage => resourceManager.GetString("AboutMessage", Culture);
        public static string AdviceCancelButton => resourceManager.GetString("AdviceCancelButton", Culture);
        public static string AdviceMenu => resourceManager.GetString("AdviceMenu", Culture);
        public static string AdvicePlaceholder => resourceManager.GetString("AdvicePlaceholder", Culture);
        public static string AdviceSendButton => resourceManager.GetString("AdviceSendButton", Culture);
        public static string AdviceTitle => resourceManager.GetString("AdviceTitle", Culture);
        public static string AdviceValidationMessage => resourceManager.GetString("AdviceValidationMessage", Culture);
        public static string AdviceValidationMessage2 => resourceManager.GetString("AdviceValidationMessage2", Culture);
        public static string AlreadyDownloaded => resourceManager.GetString("AlreadyDownloaded", Culture);
        public static string AlreadyInQueue => resourceManager.GetString("AlreadyInQueue", Culture);
        public static string AudioPlayErrorMessage => resourceManager.GetString("AudioPlayErrorMessage", Culture);
        public static string Audio_quality_not_set => resourceManager.GetString("Audio_quality_not_set", Culture);
        public static string Cancelled_by_user => resourceManager.GetString("Cancelled_by_user", Culture);
        public static string CheckButtonCaption => resourceManager.GetString("CheckButtonCaption", Culture);
        public static string CheckPlaceholder => resourceManager.GetString("CheckPlaceholder", Culture);
        public static string Complete => resourceManager.GetString("Complete", Culture);
        public static string DownloadAnyway => resourceManager.GetString("DownloadAnyway", Culture);
        public static string ErrorTitleAlert => resourceManager.GetString("ErrorTitleAlert", Culture);
        public static string ExitButtonCaption => resourceManager.GetString("ExitButtonCaption", Culture);
        public static string Failed => resourceManager.GetString("Failed", Culture);
        public static string FileNotExists => resourceManager.GetString("FileNotExists", Culture);
        public static string LikeMeQuest => resourceManager.GetString("LikeMeQuest", Culture);
        public static string LikeMeYes => resourceManager.GetString("LikeMeYes", Culture);
        public static string MoreAppsMenu => resourceManager.GetString("MoreAppsMenu", Culture);
        public static string Need_Storage_Permission => resourceManager.GetString("Need_Storage_Permission", Culture);
        public static string NoWifiMessage => resourceManager.GetString("NoWifiMessage", Culture);
        public static string Permission => resourceManager.GetString("Permission", Culture);
        public static string RestartMessage => resourceManager.GetString("RestartMessage", Culture);
        public static string SearchTips => resourceManager.GetString("SearchTips", Culture);
        public static string SearchWhat => resourceManager.GetString("SearchWhat", Culture);
        public static string ServerIsPreparing => resourceManager.GetString("ServerIsPreparing", Culture);
        public static string StarMenu => resourceManager.GetString("StarMenu", Culture);
        public static string Storage_permission_denied => resourceManager.GetString("Storage_permission_denied", Culture);
        public static string SupportMeMessage => resourceManager.GetString("SupportMeMessage", Culture);
        public static string TapToPlay => resourceManager.GetString("TapToPlay", Culture);
        public static string TimeOutMessageAlert => resourceManager.GetString("TimeOutMessageAlert", Culture);
        public static string TryAgain => resourceManager.GetString("TryAgain", Culture);
        public static string ValidationTitleAlert => resourceManager.GetString("ValidationTitleAlert", Culture);
        public static string ValidationMessageAlert => resourceManager.GetString("ValidationMessageAlert", Culture);
        public static string WaitAnotherTask => resourceManager.GetString("WaitAnotherTask", Culture);
        public static string WatchAds => resourceManager.GetString("WatchAds", Culture);
    }
}
