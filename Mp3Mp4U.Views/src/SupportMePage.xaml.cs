/*
 * A Xamarin.Forms page offering ways to support the app: an interstitial ad behind the support
 * button, a feedback popup, the about page, a more-apps link, sharing and reviewing. Each time the
 * page appears, it refreshes its localized texts and subscribes to the rewarded-video events of
 * the shared CrossMTAdmob instance. It unsubscribes on disappearing or on the back button. The
 * _shouldSetEvents flag makes SetEvents and DisableEvents alternate, so each handler is attached
 * at most once. The only handler that changes state is OnRewarded, which raises the shared counter
 * in Helper.Data.
 */
using System;
using MarcTron.Plugin;
using Mp3Mp4U.DependencyServices;
using Mp3Mp4U.Helper;
using Mp3Mp4U.Resources;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mp3Mp4U.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SupportMePage : ContentPage
    {
        /// <summary>
        /// One popup instance is created with the page and reused for every feedback click, so each
        /// push shows the same object.
        /// </summary>
        private readonly FeedbackPopup FeedbackPopup = new FeedbackPopup();
        /// <summary>
        /// True means the ad handlers are not attached. SetEvents clears it and DisableEvents sets
        /// it, so a second OnAppearing without a disappearance in between does not attach them
        /// again. Attaching twice would make OnRewarded count one reward twice.
        /// </summary>
        bool _shouldSetEvents = true;

        public SupportMePage()
        {
            InitializeComponent();
            // The first interstitial starts loading when the page is built, so it may be ready
            // when the support button is first pressed.
            DependencyService.Get<IAdInterstitial>().LoadAd();
        }

        /// <summary>
        /// Runs on every OnAppearing. Utility.InitializeSettings is called before the texts are
        /// read from AppResource.
        /// </summary>
        private void InitializeSettings()
        {
            Utility.InitializeSettings();
            edtMessage.Text = AppResource.SupportMeMessage;
            btnSupport.Text = AppResource.WatchAds;
            tbiAbout.Text = AppResource.AboutMenu;
            tbiAdvice.Text = AppResource.AdviceMenu;
            tbiStar.Text = AppResource.StarMenu;
            tbiMoreApps.Text = AppResource.MoreAppsMenu;
        }

        private void OnAboutClicked(object sender, EventArgs e)
        {
            this.Navigation.PushAsync(new AboutPage());
        }

        private async void OnFeedbackClicked(object sender, EventArgs e)
        {
            // The visibility flag is set only after the push has completed.
            await PopupNavigation.PushAsync(FeedbackPopup, true);
            Utility.IsFeedbackPopupVisible = true;
        }

        private void OnMoreAppsClicked(object sender, EventArgs e)
        {
            try
            {
                // Any exception from building the Uri or opening it is swallowed, so the tap then
                // does nothing.
                Device.OpenUri(new Uri(Data.ApkPureMoreAppsUrl));
            }
            catch (Exception)
            {
                // ignored
            }
        }

        private void OnShareClicked(object sender, EventArgs e)
        {
            Utility.Share();
        }

        private void OnReviewClicked(object sender, EventArgs e)
        {
            Utility.Review();
        }

        protected override bool OnBackButtonPressed()
        {
            // Resetting the flag lets a later OnAppearing subscribe again.
            DisableEvents();
            return base.OnBackButtonPressed();
        }

        protected override void OnDisappearing()
        {
            // The navigation bar's back arrow does not reach OnBackButtonPressed, so the handlers
            // are removed whenever the page goes; OnAppearing adds them again.
            DisableEvents();
            base.OnDisappearing();
        }

        protected override void OnAppearing()
        {
            InitializeSettings();
            base.OnAppearing();
            SetEvents();
        }

        private void SetEvents()
        {
            // Example: appear, then appear again without disappearing. The first call clears the
            // flag and subscribes; the second sees false and skips.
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
            // This can run twice in a row, from the back button and then from OnDisappearing. The
            // flag is reset to true unconditionally either way.
            CrossMTAdmob.Current.OnRewardedVideoStarted -= Current_OnRewardedVideoStarted;
            CrossMTAdmob.Current.OnRewarded -= Current_OnRewarded;
            CrossMTAdmob.Current.OnRewardedVideoAdClosed -= Current_OnRewardedVideoAdClosed;
            CrossMTAdmob.Current.OnRewardedVideoAdFailedToLoad -= Current_OnRewardedVideoAdFailedToLoad;
            CrossMTAdmob.Current.OnRewardedVideoAdLeftApplication -= Current_OnRewardedVideoAdLeftApplication;
            CrossMTAdmob.Current.OnRewardedVideoAdLoaded -= Current_OnRewardedVideoAdLoaded;
            CrossMTAdmob.Current.OnRewardedVideoAdOpened -= Current_OnRewardedVideoAdOpened;
        }

        /// <summary>
        /// This and the other ad handlers below only write their own name to the console.
        /// </summary>
        void Current_OnRewardedVideoAdOpened(object sender, EventArgs e)
        {
            Console.WriteLine("OnRewardedVideoAdOpened");
        }

        void Current_OnRewardedVideoAdLoaded(object sender, EventArgs e)
        {
            Console.WriteLine("OnRewardedVideoAdLoaded");
        }

        void Current_OnRewardedVideoAdLeftApplication(object sender, EventArgs e)
        {
            Console.WriteLine("OnRewardedVideoAdLeftApplication");
        }

        void Current_OnRewardedVideoAdFailedToLoad(object sender, MTEventArgs e)
        {
            Console.WriteLine("OnRewardedVideoAdFailedToLoad");
        }

        void Current_OnRewardedVideoAdClosed(object sender, EventArgs e)
        {
            Console.WriteLine("OnRewardedVideoAdClosed");
        }

        void Current_OnRewarded(object sender, MTEventArgs e)
        {
            // The count rises only while it is below MaxRewardedCount, so it stops at the limit.
            if (Helper.Data.RewardedShowCount < Helper.Data.MaxRewardedCount)
                Helper.Data.RewardedShowCount++;
        }

        void Current_OnRewardedVideoStarted(object sender, EventArgs e)
        {
            Console.WriteLine("OnRewardedVideoStarted");
        }

        void MyAds_AdVOpened(object sender, EventArgs e)
        {
            Console.WriteLine("MyAds_AdVOpened");
        }

        void MyAds_AdVImpression(object sender, EventArgs e)
        {
            Console.WriteLine("MyAds_AdVImpression");
        }
        void MyAds_AdVClosed(object sender, EventArgs e)
        {
            Console.WriteLine("MyAds_AdVClosed");
        }
        void MyAdsAdsClicked(object sender, EventArgs e)
        {
            Console.WriteLine("MyAdsAdsClicked");
        }

        private void OnSupportClicked(object sender, EventArgs e)
        {
            // If an interstitial is loaded it is shown; otherwise the user gets a TryAgain alert.
            // In both cases a new load is started afterwards.
            if (DependencyService.Get<IAdInterstitial>().IsLoaded())
            {
                DependencyService.Get<IAdInterstitial>().ShowAd();
            }
            else
            {
                // The alert is posted to the main thread and not awaited, so the handler goes
                // straight on to LoadAd.
                Device.BeginInvokeOnMainThread(async () =>
                    {
                        await DisplayAlert(string.Empty, AppResource.TryAgain, "OK");
                    }
                );
            }
            // Runs after ShowAd as well, so the next press can find a fresh ad. After a failed
            // check, it retries the load that was not ready.
            DependencyService.Get<IAdInterstitial>().LoadAd();
        }

        private void OnHowToClicked(object sender, EventArgs e)
        {
        }
    }
}
