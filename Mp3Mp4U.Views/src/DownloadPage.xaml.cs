/*
 * Shows a list of download entries, lets the user open a finished file in a native player, and
 * offers menu actions for clearing, feedback, sharing, reviewing and other apps. While the page is
 * on screen it subscribes to rewarded-video ad events from the shared CrossMTAdmob instance, and
 * it unsubscribes whenever the page leaves. The `_shouldSetEvents` flag pairs SetEvents with
 * DisableEvents so that repeated appearances never attach the handlers twice. The back button
 * closes the feedback popup first when `Utility.IsFeedbackPopupVisible` says it is showing.
 */
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Mp3Mp4U.DependencyServices;
using Mp3Mp4U.Helper;
using Mp3Mp4U.Model;
using Mp3Mp4U.Resources;
using Newtonsoft.Json;
using Plugin.Permissions;
using Plugin.Share;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mp3Mp4U.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DownloadPage : ContentPage
    {
        ObservableCollection<Downloading> DownloadingResult;

        IFileSystem fs = DependencyService.Get<IFileSystem>();
        /// <summary>
        /// A single popup instance is kept so that the popup pushed in OnFeedbackClicked is the
        /// same one that OnBackButtonPressed removes.
        /// </summary>
        private readonly FeedbackPopup FeedbackPopup = new FeedbackPopup();

        public DownloadPage(List<Downloading> result)
        {
            InitializeComponent();
            Title = AppResource.TapToPlay;
            Utility.InitializeSettings();
            tbiAdvice.Text = AppResource.AdviceMenu;
            tbiStar.Text = AppResource.StarMenu;
            tbiAbout.Text = AppResource.AboutMenu;
            tbiMoreApps.Text = AppResource.MoreAppsMenu;
            try
            {
                // The incoming list is copied into an ObservableCollection, and both ItemsSource
                // and BindingContext point at that one collection. If this setup throws, the
                // exception is swallowed and the list stays unbound.
                DownloadingResult = new ObservableCollection<Downloading>(result);
                listView.ItemsSource = DownloadingResult;
                BindingContext = DownloadingResult;
            }
            catch (Exception ex)
            {
            }
        }

        private void OnAboutClicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new AboutPage());
        }

        private async void OnFeedbackClicked(object sender, EventArgs e)
        {
            // The flag is set only after the push completes, and OnBackButtonPressed reads that
            // flag to decide whether a back press closes the popup or leaves the page.
            await PopupNavigation.PushAsync(FeedbackPopup);
            Utility.IsFeedbackPopupVisible = true;
        }

        /// <summary>
        /// Returning true consumes the back press so the page stays open while the popup is closed.
        /// Otherwise the ad handlers are detached and the default back navigation runs.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (Utility.IsFeedbackPopupVisible)
            {
                PopupNavigation.RemovePageAsync(FeedbackPopup);
                Utility.IsFeedbackPopupVisible = false;
                return true;
            }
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
            Utility.InitializeSettings();
            // This only attaches handlers when `_shouldSetEvents` is true, so calling OnAppearing
            // again without an OnDisappearing in between adds nothing.
            SetEvents();
            base.OnAppearing();
        }

        /// <summary>
        /// A null selection returns at once, and an entry whose IsSuccess is false does nothing. A
        /// successful entry whose file is gone shows an alert, and only an existing file is handed
        /// to the native opener.
        /// </summary>
        private void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                var item = e.SelectedItem as Downloading;
                // Destination is read with the null-conditional operator before the null check, so
                // a null selection cannot throw here.
                var destination = item?.Destination;
                if (item == null)
                    return;
                else if (item.IsSuccess)
                {
                    if (!System.IO.File.Exists(destination))
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await DisplayAlert(AppResource.ErrorTitleAlert, AppResource.FileNotExists, "OK");
                            // This return only ends the lambda; the return below is the one that
                            // stops the method before the file is opened.
                            return;
                        });
                        return;
                    }
                    // The match is exact and case-sensitive: only "Mp3" gets the audio MIME type,
                    // and any other FileType value, including null, is opened as video/mp4.
                    if (item.FileType == "Mp3")
                        DependencyService.Get<INativeDroid>().OpenFile(destination, "audio/mpeg3");
                    else
                        DependencyService.Get<INativeDroid>().OpenFile(destination, "video/mp4");
                }
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// True means the ad handlers are currently detached. SetEvents clears it and DisableEvents
        /// sets it again.
        /// </summary>
        bool _shouldSetEvents = true;

        private void SetEvents()
        {
            if (_shouldSetEvents)
            {
                _shouldSetEvents = false;
                MarcTron.Plugin.CrossMTAdmob.Current.OnRewardedVideoStarted += Current_OnRewardedVideoStarted;
                MarcTron.Plugin.CrossMTAdmob.Current.OnRewarded += Current_OnRewarded;
                MarcTron.Plugin.CrossMTAdmob.Current.OnRewardedVideoAdClosed += Current_OnRewardedVideoAdClosed;
                MarcTron.Plugin.CrossMTAdmob.Current.OnRewardedVideoAdFailedToLoad += Current_OnRewardedVideoAdFailedToLoad;
                MarcTron.Plugin.CrossMTAdmob.Current.OnRewardedVideoAdLeftApplication += Current_OnRewardedVideoAdLeftApplication;
                MarcTron.Plugin.CrossMTAdmob.Current.OnRewardedVideoAdLoaded += Current_OnRewardedVideoAdLoaded;
                MarcTron.Plugin.CrossMTAdmob.Current.OnRewardedVideoAdOpened += Current_OnRewardedVideoAdOpened;
            }
        }

        /// <summary>
        /// Removing a delegate that is not attached has no effect in C#, so running this twice in a
        /// row is harmless. That happens when a back press is followed by OnDisappearing.
        /// </summary>
        private void DisableEvents()
        {
            _shouldSetEvents = true;
            MarcTron.Plugin.CrossMTAdmob.Current.OnRewardedVideoStarted -= Current_OnRewardedVideoStarted;
            MarcTron.Plugin.CrossMTAdmob.Current.OnRewarded -= Current_OnRewarded;
            MarcTron.Plugin.CrossMTAdmob.Current.OnRewardedVideoAdClosed -= Current_OnRewardedVideoAdClosed;
            MarcTron.Plugin.CrossMTAdmob.Current.OnRewardedVideoAdFailedToLoad -= Current_OnRewardedVideoAdFailedToLoad;
            MarcTron.Plugin.CrossMTAdmob.Current.OnRewardedVideoAdLeftApplication -= Current_OnRewardedVideoAdLeftApplication;
            MarcTron.Plugin.CrossMTAdmob.Current.OnRewardedVideoAdLoaded -= Current_OnRewardedVideoAdLoaded;
            MarcTron.Plugin.CrossMTAdmob.Current.OnRewardedVideoAdOpened -= Current_OnRewardedVideoAdOpened;
        }

        /// <summary>
        /// This handler and the other rewarded-video handlers below, apart from OnRewarded, only
        /// log the event name to the console.
        /// </summary>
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

        private void Current_OnRewardedVideoAdFailedToLoad(object sender, MarcTron.Plugin.MTEventArgs e)
        {
            System.Console.WriteLine("OnRewardedVideoAdFailedToLoad");
        }

        private void Current_OnRewardedVideoAdClosed(object sender, EventArgs e)
        {
            System.Console.WriteLine("OnRewardedVideoAdClosed");
        }

        private void Current_OnRewarded(object sender, MarcTron.Plugin.MTEventArgs e)
        {
            // The count keeps growing while it is below the maximum. With a maximum of 3, the
            // count goes 0, 1, 2, 3 and then stops.
            if (Data.RewardedShowCount < Data.MaxRewardedCount)
                Data.RewardedShowCount++;
        }

        private void Current_OnRewardedVideoStarted(object sender, EventArgs e)
        {
            System.Console.WriteLine("OnRewardedVideoStarted");
        }

        /// <summary>
        /// Each of these four handlers only writes its own name to the console.
        /// </summary>
        private void MyAds_AdVOpened(object sender, EventArgs e)
        {
            System.Console.WriteLine("MyAds_AdVOpened");
        }

        private void MyAds_AdVImpression(object sender, EventArgs e)
        {
            System.Console.WriteLine("MyAds_AdVImpression");
        }

        private void MyAds_AdVClosed(object sender, EventArgs e)
        {
            System.Console.WriteLine("MyAds_AdVClosed");
        }

        private void MyAdsAdsClicked(object sender, EventArgs e)
        {
            System.Console.WriteLine("MyAdsAdsClicked");
        }

        private void OnClearClicked(object sender, EventArgs e)
        {
            try
            {
                // Entries are removed in place from the shared `Data.Downloadings` list. For
                // example, with five entries of which two are done, three remain.
                Data.Downloadings.RemoveAll(x => x.IsDone);
                // The view is rebuilt from `Data.Downloadings` rather than from the list passed to
                // the constructor, so after a clear the page shows the shared list.
                DownloadingResult = new ObservableCollection<Downloading>(Data.Downloadings);
                listView.ItemsSource = DownloadingResult;
            }
            catch (Exception ex)
            {
            }
        }

        private void OnMoreAppsClicked(object sender, EventArgs e)
        {
            try
            {
                // A malformed URL string makes the Uri constructor throw, and the catch below
                // absorbs that.
                Device.OpenUri(new Uri(Data.ApkPureMoreAppsUrl));
            }
            catch (Exception ex)
            {
            }
        }

        private void OnShareClicked(object sender, EventArgs e)
        {
            // Sharing and reviewing are delegated entirely to Utility.
            Utility.Share();
        }

        private void OnReviewClicked(object sender, EventArgs e)
        {
            Utility.Review();
        }
    }
}
