/*
 * The contracts the shared views reach through DependencyService, each with an Android class
 * registered at start-up, plus an empty view type that marks a native ad slot in a result row.
 */
using System.Globalization;
using Mp3Mp4U.Model;
using Xamarin.Forms;

namespace Mp3Mp4U.DependencyServices
{
    public interface IFileSystem
    {
        string DeviceID();
        string SdCardDownloadPath();
        string SdCardDocumentsPath();
        bool WriteTextToFileSimple(string file, string text);
    }

    public interface IAudio
    {
        MediaPlayerResult PlayAudioStream(string fileName);
        void StopAudioStream();
    }

    public interface INativeDroid
    {
        void CloseApplication();
        void OpenDownloadManager();
        string GetDefaultUserAgent();
        void DownloadFile(string url, string destination, string localFilename, string videoTitle, string mimeType);
        void OpenFile(string filePath, string mimeType);
    }

    public interface IFileOpen
    {
        bool OpenFile(string filePath);
    }

    public interface ILocalize
    {
        void SetLocale(CultureInfo ci);
    }

    /// <summary>
    /// LoadAd fetches an ad, IsLoaded tells whether one is ready, and ShowAd displays it, so a
    /// caller loads first and shows only once IsLoaded is true.
    /// </summary>
    public interface IAdInterstitial
    {
        void LoadAd();
        bool IsLoaded();
        void ShowAd();
    }

    /// <summary>
    /// A native ad slot in a result row; the platform fills it.
    /// </summary>
    public class NativeAdView : View
    {
    }
}
