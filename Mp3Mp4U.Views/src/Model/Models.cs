/*
 * Data the pages bind to: a search's query and its result rows, a playback outcome, download queue
 * entries that raise change notifications, and a routing effect that names a platform shadow
 * effect.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Mp3Mp4U.Model
{
    public class SearchResultModel
    {
        public string Search { get; set; }
        public List<Item> Items { get; set; }
    }

    /// <summary>
    /// One search result row.
    /// </summary>
    public class Item
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Duration { get; set; }
        /// <summary>
        /// These are plain properties with no change notification, so changing the ad slot's height
        /// or visibility after binding does not reach the view.
        /// </summary>
        public int AdHeight { get; set; }
        public bool AdVisible { get; set; }
    }

    public class MediaPlayerResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// A download queue entry. It notifies its changes, so an open download page shows the entry
    /// move on.
    /// </summary>
    public class Downloading : INotifyPropertyChanged
    {
        string id, title, fileType, destination, path, size, fileName, quality, imgSource, status;
        bool isDone, isSuccess;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Id { get => id; set => Set(ref id, value); }
        public string Title { get => title; set => Set(ref title, value); }
        public string FileType { get => fileType; set => Set(ref fileType, value); }
        public string Destination { get => destination; set => Set(ref destination, value); }
        public string Path { get => path; set => Set(ref path, value); }
        public string Size { get => size; set => Set(ref size, value); }
        public string FileName { get => fileName; set => Set(ref fileName, value); }
        public string Quality { get => quality; set => Set(ref quality, value); }
        public string ImgSource { get => imgSource; set => Set(ref imgSource, value); }
        public string Status { get => status; set => Set(ref status, value); }
        public bool IsDone { get => isDone; set => Set(ref isDone, value); }
        public bool IsSuccess { get => isSuccess; set => Set(ref isSuccess, value); }

        /// <summary>
        /// Every property setter goes through Set, which stores the value and raises
        /// PropertyChanged with the property name that CallerMemberName fills in; for example,
        /// Status = "x" raises "Status". It raises even when the value is unchanged, and the ?.
        /// skips the call when nothing is subscribed.
        /// </summary>
        void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>
    /// A drop shadow under a view, drawn by the platform's effect of this name.
    /// </summary>
    public class ViewShadowEffect : RoutingEffect
    {
        /// <summary>
        /// Shadow settings for the platform effect to read; like Item's properties, they do not
        /// notify changes.
        /// </summary>
        public float Radius { get; set; }
        public float DistanceX { get; set; }
        public float DistanceY { get; set; }
        public Color Color { get; set; }

        /// <summary>
        /// Xamarin.Forms resolves the effect by this full name, the resolution group and effect id
        /// joined by a dot. If no platform effect is registered under that name, nothing is drawn.
        /// </summary>
        public ViewShadowEffect() : base("Mp3Mp4U.ViewShadowEffect")
        {
        }
    }
}
