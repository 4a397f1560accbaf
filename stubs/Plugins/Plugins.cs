// Stand-ins for the plug-ins the shared pages use that no registry here serves. Each namespace
// below says what it stands in for.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;
using Plugin.Share.Abstractions;
using Xamarin.Forms;

// MarcTron.Plugin (ads): no ad ever loads, so no ad event fires.
namespace MarcTron.Plugin
{
    public class MTEventArgs : EventArgs
    {
    }

    public class CrossMTAdmob
    {
        public static CrossMTAdmob Current { get; } = new CrossMTAdmob();

#pragma warning disable CS0067
        public event EventHandler OnRewardedVideoStarted;
        public event EventHandler<MTEventArgs> OnRewarded;
        public event EventHandler OnRewardedVideoAdClosed;
        public event EventHandler<MTEventArgs> OnRewardedVideoAdFailedToLoad;
        public event EventHandler OnRewardedVideoAdLeftApplication;
        public event EventHandler OnRewardedVideoAdLoaded;
        public event EventHandler OnRewardedVideoAdOpened;
#pragma warning restore CS0067

        public void LoadInterstitial(string adUnitId)
        {
            Console.WriteLine("ad: interstitial " + adUnitId + " requested; none loaded");
        }

        public bool IsInterstitialLoaded()
        {
            return false;
        }

        public void ShowInterstitial()
        {
            // No interstitial is ever loaded, so there is nothing to show.
        }
    }
}

namespace MarcTron.Plugin.Controls
{
    /// <summary>
    /// An ad slot; no ad loads into it.
    /// </summary>
    public class MTAdView : View
    {
    }
}

// Plugin.Permissions: this device grants every permission.
namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        Storage
    }

    public enum PermissionStatus
    {
        Denied,
        Granted
    }
}

namespace Plugin.Permissions
{
    public class CrossPermissions
    {
        public static CrossPermissions Current { get; } = new CrossPermissions();

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
        {
            return Task.FromResult(PermissionStatus.Granted);
        }

        public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission)
        {
            return Task.FromResult(false);
        }

        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            return Task.FromResult(permissions.ToDictionary(p => p, p => PermissionStatus.Granted));
        }
    }
}

// Microsoft.AppCenter Analytics and Crashes: each event is printed as a line.
namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            var details = properties == null ? string.Empty : " " + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value));
            Console.WriteLine("analytics: " + name + details);
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
    }
}

// Plugin.Share: the share request is printed.
namespace Plugin.Share.Abstractions
{
    public class ShareMessage
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public string Url { get; set; }
    }
}

namespace Plugin.Share
{
    public class CrossShare
    {
        public static CrossShare Current { get; } = new CrossShare();

        public Task<bool> Share(ShareMessage message)
        {
            Console.WriteLine("share: " + message.Title + " | " + message.Text + " | " + message.Url);
            return Task.FromResult(true);
        }
    }
}

// Xamarin.Essentials Connectivity and DeviceInfo: this machine's network state and facts.
namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet
    }

    public static class Connectivity
    {
        /// <summary>
        /// Internet while any interface other than loopback is up, else None.
        /// </summary>
        public static NetworkAccess NetworkAccess =>
            NetworkInterface.GetAllNetworkInterfaces().Any(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                ? NetworkAccess.Internet
                : NetworkAccess.None;
    }

    public static class DeviceInfo
    {
        public static string Manufacturer => RuntimeInformation.OSDescription;
        public static string Model => Environment.MachineName;
        public static string Platform => "Android";
        public static string VersionString => Environment.OSVersion.Version.ToString();
    }
}
