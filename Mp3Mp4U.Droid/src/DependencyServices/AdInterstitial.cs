/*
 * Backs IAdInterstitial on Android by passing each call to the shared CrossMTAdmob instance of the
 * MarcTron plugin, so the loaded ad lives in the plugin between LoadAd, IsLoaded and ShowAd;
 * loading always uses the one fixed unit id.
 */
using MarcTron.Plugin;
using Mp3Mp4U.DependencyServices;

namespace Mp3Mp4U.Droid.DependencyServices
{
    public class AdInterstitial : IAdInterstitial
    {
        /// <summary>
        /// The ad network's sample interstitial unit.
        /// </summary>
        const string AdUnitId = "ca-app-pub-3940256099942544/1033173712";

        public void LoadAd()
        {
            CrossMTAdmob.Current.LoadInterstitial(AdUnitId);
        }

        public bool IsLoaded()
        {
            return CrossMTAdmob.Current.IsInterstitialLoaded();
        }

        public void ShowAd()
        {
            CrossMTAdmob.Current.ShowInterstitial();
        }
    }
}
