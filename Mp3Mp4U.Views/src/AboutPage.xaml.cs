/*
 * Shows localized about text and the version split into its parts, and lets the user open a
 * feedback popup, share, review or open a more-apps link. While the page is visible it listens to
 * rewarded-video events from the CrossMTAdmob singleton. OnAppearing attaches the handlers through
 * SetEvents, and OnDisappearing or the hardware back button detaches them through DisableEvents,
 * with the _shouldSetEvents flag tracking which state applies. The shared
 * Utility.IsFeedbackPopupVisible flag tells the back handler whether to close the popup instead of
 * leaving the page. Only the rewarded handler changes state, counting rewards in Data; the other
 * ad handlers just write their event name to the console.
 */
using System;
using Mp3Mp4U.Helper;
using MarcTron.Plugin;
using MarcTron.Plugin.Controls;
using Rg.Plugins.Popup.Services;
using Mp3Mp4U.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mp3Mp4U.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutPage : ContentPage
    {
        /// <summary>
        /// One popup instance is reused for every open, so the back handler removes the same object
        /// that OnFeedbackClicked pushed.
        /// </summary>
        readonly FeedbackPopup FeedbackPopup = new FeedbackPopup();

        /// <summary>
        /// True while the ad handlers are detached: SetEvents clears it when attaching and
        /// DisableEvents sets it again.
        /// </summary>
        bool _shouldSetEvents = true;

        public AboutPage()
        {
            InitializeComponent();
            // Runs before any Utility value below is read.
            Utility.InitializeSettings();
            lblAboutMessage.Text = AppResource.AboutMessage;
            tbiAdvice.Text = AppResource.AdviceMenu;
            tbiStar.Text = AppResource.StarMenu;
            tbiMoreApps.Text = AppResource.MoreAppsMenu;

            // Any exception while reading a version part is swallowed, so the labels from that
            // point on keep whatever text they already had.
            try
            {
                lblVersion.Text = "Version " + Utility.CurrentVersion;
                verMajor.Text = ": " + Utility.CurrentMajorVersion;
                verMinor.Text = ": " + Utility.CurrentMinorVersion;
                verBuild.Text = ": " + Utility.CurrentBuildNumber;
                verRevision.Text = ": " + Utility.CurrentRevisiondNumber;
            }
            catch (Exception)
            {
            }

        }
        async void OnFeedbackClicked(object sender, EventArgs e)
        {
            await PopupNavigation.PushAsync(FeedbackPopup);
            // The flag is set only after the push has completed.
            Utility.IsFeedbackPopupVisible = true;
        }

        void OnMoreAppsClicked(object sender, EventArgs e)
        {
            try
            {
                // An invalid URL or a failure to open it is ignored without telling the user.
                Device.OpenUri(new Uri(Data.ApkPureMoreAppsUrl));
            }
            catch (Exception)
            {
            }
        }

        void OnShareClicked(object sender, EventArgs e)
        {
            Utility.Share();
        }

        void OnReviewClicked(object sender, EventArgs e)
        {
            Utility.Review();
        }


        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the press, so the first back press closes the popup and a
            // second one leaves the page; the removal is not awaited.
            if (Utility.IsFeedbackPopupVisible)
            {
                PopupNavigation.RemovePageAsync(FeedbackPopup);
                Utility.IsFeedbackPopupVisible = false;
                return true;
            }

            // Detaching here and again in OnDisappearing is harmless, because DisableEvents just
            // sets the flag to true again.
            DisableEvents();
            return base.OnBackButtonPressed();
        }

        protected override void OnDisappearing()
        {
            // The navigation bar's back arrow does not reach OnBackButtonPressed, so the handlers
            // are detached whenever the page goes; OnAppearing attaches them again.
            DisableEvents();
            base.OnDisappearing();
        }
        protected override void OnAppearing()
        {
            SetEvents();
            base.OnAppearing();
        }
        private void SetEvents()
        {
            // Without this guard, a second OnAppearing before any disappearing would subscribe
            // each handler again and run it twice per event.
            if (_shouldSetEvents)
            {
                _shouldSetEvents = false;
                CrossMTAdmob.Current.OnRewardedVideoStarted += Current_OnRewardedVideoStarted;
                CrossMTAdmob.Current.OnRewarded += Current_OnRewarded;
                CrossMTAdmob.Current.OnRewardedVideoAdClosed += Current_OnRewardedVideoAdClosed;
                CrossMTAdmob.Current.OnRewardedVideoAdFailedToLoad += Current_OnRewardedVideoAdFailedToLoad;
                CrossMTAdmob.Current.OnRewardedVideoAdLeftApplication += Current_OnRewardedVideoAdLeftApplication;
                CrossMTAdmob.Current.OnRewardedVideoAdLoaded += Current_OnRewardedVideoAdLoaded;
                CrossMTAdmob.Current.OnRewardedVideoAdOpened += Current_OnRewardedVideoAdOpened;
            }
        }
        private void DisableEvents()
        {
            _shouldSetEvents = true;
            CrossMTAdmob.Current.OnRewardedVideoStarted -= Current_OnRewardedVideoStarted;
            CrossMTAdmob.Current.OnRewarded -= Current_OnRewarded;
            CrossMTAdmob.Current.OnRewardedVideoAdClosed -= Current_OnRewardedVideoAdClosed;
            CrossMTAdmob.Current.OnRewardedVideoAdFailedToLoad -= Current_OnRewardedVideoAdFailedToLoad;
            CrossMTAdmob.Current.OnRewardedVideoAdLeftApplication -= Current_OnRewardedVideoAdLeftApplication;
            CrossMTAdmob.Current.OnRewardedVideoAdLoaded -= Current_OnRewardedVideoAdLoaded;
            CrossMTAdmob.Current.OnRewardedVideoAdOpened -= Current_OnRewardedVideoAdOpened;
        }
        private void Current_OnRewardedVideoAdOpened(object sender, EventArgs e)
        {
            System.Console.WriteLine("OnRewardedVideoAdOpened");
        }

        private void Current_OnRewardedVideoAdLoaded(object sender, EventArgs e)
        {
            System.Console.WriteLine("OnRewardedVideoAdLoaded");
        }

        private void Current_OnRewardedVideoAdLeftApplication(object sender, EventArgs e)
        {
            System.Console.WriteLine("OnRewardedVideoAdLeftApplication");
        }

        private void Current_OnRewardedVideoAdFailedToLoad(object sender, MTEventArgs e)
        {
            System.Console.WriteLine("OnRewardedVideoAdFailedToLoad");
        }

        private void Current_OnRewardedVideoAdClosed(object sender, EventArgs e)
        {
            System.Console.WriteLine("OnRewardedVideoAdClosed");
        }

        private void Current_OnRewarded(object sender, MTEventArgs e)
        {
            // The count stops at MaxRewardedCount.
            if (Data.RewardedShowCount < Data.MaxRewardedCount)
            {

                // With a maximum of 3, rewards step the count 0, 1, 2, 3, and a later reward
                // leaves it at 3.
                Data.RewardedShowCount += 1;
            }
        }

        private void Current_OnRewardedVideoStarted(object sender, EventArgs e)
        {
            System.Console.WriteLine("OnRewardedVideoStarted");
        }
        /// <summary>
        /// Like the handlers below it, this only logs its event name; SetEvents does not attach
        /// these MyAds handlers.
        /// </summary>
        void MyAds_AdVOpened(object sender, EventArgs e)
        {
            System.Console.WriteLine("MyAds_AdVOpened");
        }

        void MyAds_AdVImpression(object sender, EventArgs e)
        {
            System.Console.WriteLine("MyAds_AdVImpression");

        }

        void MyAds_AdVClosed(object sender, EventArgs e)
        {
            System.Console.WriteLine("MyAds_AdVClosed");

        }
        void MyAdsAdsClicked(object sender, EventArgs e)
        {
            System.Console.WriteLine("MyAdsAdsClicked");
        }
    }
}
