/*
 * The main page of a Xamarin.Forms app. It takes a search term, fetches an HTML results page from
 * a configured site, scrapes item ids, titles and durations out of it, and opens a ResultPage with
 * them. Each time it appears it reloads the language settings and captions and asks for storage
 * permission. On the first appearance it also writes an install marker file and logs an analytics
 * event, then subscribes to rewarded-ad events. The back button works with shared Utility flags
 * for the feedback and loading popups, and it unsubscribes the ad events so a later OnAppearing
 * can subscribe them again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using Mp3Mp4U.Model;
using Mp3Mp4U.Resources;
using Newtonsoft.Json;
using System.Net.Http;
using Mp3Mp4U.Helper;
using Device = Xamarin.Forms.Device;
using MarcTron.Plugin;
using Mp3Mp4U.DependencyServices;
using HtmlAgilityPack;
using Newtonsoft.Json.Linq;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace Mp3Mp4U.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// One instance is kept so that OnBackButtonPressed removes the same popup that
        /// OnFeedbackClicked pushed.
        /// </summary>
        readonly FeedbackPopup FeedbackPopup = new FeedbackPopup();
        /// <summary>
        /// Guards SetEvents so handlers are added once per subscription cycle; DisableEvents sets
        /// it back to true. Without it, every OnAppearing would add the handlers again and each ad
        /// event would be handled several times.
        /// </summary>
        bool _shouldSetEvents = true;
        IFileSystem fs = DependencyService.Get<IFileSystem>();
        public MainPage()
        {
            InitializeComponent();
            // The interstitial ad starts loading as soon as the page is constructed.
            DependencyService.Get<IAdInterstitial>().LoadAd();

            // Shared static state: each new MainPage replaces the download list with an empty one.
            Data.Downloadings = new List<Downloading>();

            // The like button opens the support page through a tap gesture.
            var tgrSupport = new TapGestureRecognizer();
            tgrSupport.Tapped += (s, e) =>
            {
                OnSupportMeClicked();
            };
            btnLike.GestureRecognizers.Add(tgrSupport);
        }
        /// <summary>
        /// Validates the term, then shows the loading popup. While Utility.IsLoadingVisible is set,
        /// the back button is swallowed. Parse failures are handled in the inner catch; request
        /// failures and a null body are handled in the outer one.
        /// </summary>
        async void OnSearchClicked(object sender, EventArgs e)
        {
            LoadingPopup LoadingPopup = new LoadingPopup();
            // Created up front so both catch blocks can read ResponseBody and Message even if the
            // request throws before assigning a result.
            HttpResult result = new HttpResult();
            try
            {
                string searchParam = searchEntry.Text;
                if (string.IsNullOrWhiteSpace(searchParam))
                {
                    await DisplayAlert(AppResource.ValidationTitleAlert, AppResource.ValidationMessageAlert, "Ok");
                    return;
                }

                await PopupNavigation.PushAsync(LoadingPopup);
                Utility.IsLoadingVisible = true;
                var myData = new SearchResultModel();
                myData.Items = new List<Item>();

                string referer = Data.SearchSiteUrl;
                // For example, the term "cats" gives SearchSiteUrl + "search.php?q=cats"; the
                // referer is the bare site URL.
                string url = Data.SearchSiteUrl + "search.php?q=" + searchParam;
                var accept = "text/html,application/xhtml+xml,application/xml;q=0.9,image/webp,image/apng,*/*;q=0.8,application/signed-exchange;v=b3";
                var userAgent = Utility.GetDefaultUserAgent();
                result = await HTTPFunc.HttpGetSimple(url, accept, referer, 20, userAgent);
                // The page is scraped only when the "gytTitle" marker is present. Otherwise Items
                // stays empty and an empty ResultPage is shown. A null body makes Contains throw,
                // and the outer catch then reports result.Message.
                if (result.ResponseBody.Contains("gytTitle"))
                {
                    try
                    {
                        // The three node lists are matched by position: the i-th link, title and
                        // duration are taken as one item. If there are fewer titles or durations
                        // than links, indexing throws and the inner catch reports it.
                        var nodeIDItems = StringUtil.HtmlParseToArray(result.ResponseBody, "//a[@class='d-inline-flex']");
                        var nodeTitleItems = StringUtil.HtmlParseToArray(result.ResponseBody, "//h5[@class='gytTitle']");
                        var nodeDurationItems = StringUtil.HtmlParseToArray(result.ResponseBody, "//span[@class='duration']");
                        int index = 0;
                        foreach (HtmlNode itemID in nodeIDItems)
                        {
                            // The id is the href with the video site prefix removed, so
                            // VideoSiteUrl + "abc" becomes "abc".
                            var id = itemID.Attributes["href"].Value.Replace(Data.VideoSiteUrl, string.Empty);
                            // The title is the text of the heading's first child node, not of the
                            // whole heading.
                            var title = nodeTitleItems[index].FirstChild.InnerText;
                            var duration = nodeDurationItems[index].InnerText;
                            myData.Items.Add(new Item()
                            {
                                Id = id,
                                Title = title,
                                Duration = duration
                            });
                            index = index + 1;
                        }
                    }
                    catch (Exception ex)
                    {
                        // When no body arrived, the helper's message explains the failure;
                        // otherwise the exception text is shown.
                        string msg = result.ResponseBody == null ? result.Message : ex.Message;
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await DisplayAlert(AppResource.ErrorTitleAlert, msg + " \r\n" + AppResource.RestartMessage, "OK");
                        });
                        await PopupNavigation.RemovePageAsync(LoadingPopup);
                        Utility.IsLoadingVisible = false;
                        return;
                    }
                }

                if (myData == null)
                {
                    await PopupNavigation.RemovePageAsync(LoadingPopup);
                    await DisplayAlert(AppResource.ErrorTitleAlert, AppResource.TimeOutMessageAlert, "OK");
                    return;
                }

                myData.Search = searchEntry.Text;

                // Every result gets an ad height of zero before the list page is built.
                foreach (var item in myData.Items)
                {
                    item.AdHeight = 0;
                }


                // The result page is pushed before the loading popup is removed, and the flag is
                // cleared last.
                await Navigation.PushAsync(new ResultPage(myData));
                await PopupNavigation.RemovePageAsync(LoadingPopup);
                Utility.IsLoadingVisible = false;
            }
            catch (Exception ex)
            {
                // Chooses the same way as the inner catch: the HTTP helper's message when there is
                // no body, otherwise the exception text.
                string msg = result.ResponseBody == null ? result.Message : ex.Message;
                // For a null-reference error on a page that did arrive the text is blanked, and
                // the alert shows only the restart message.
                msg = ex.Message.ToLower().Contains("object reference not set") && result.ResponseBody != null ? string.Empty : msg;
                    
                // The alert is posted to the main thread and not awaited here, so the popup is
                // removed and the flag cleared without waiting for the user.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlert(AppResource.ErrorTitleAlert, msg + " \r\n" + AppResource.RestartMessage, "OK");
                });
                await PopupNavigation.RemovePageAsync(LoadingPopup);
                Utility.IsLoadingVisible = false;
            }
        }

        /// <summary>
        /// Loads the two language boxes from Application.Current.Properties. The values are stored
        /// as "True"/"False" strings, which bool.Parse accepts. A missing key makes the indexer
        /// throw, and the catch then checks English; Utility.InitializeSettings is skipped in that
        /// case. The captions are always reapplied from AppResource, so they follow whatever locale
        /// was last set.
        /// </summary>
        void InitializeSettings()
        {
            try
            {
                chkEn.IsChecked = Application.Current.Properties["en"] != null ? bool.Parse(Application.Current.Properties["en"].ToString()) : false;
                chkId.IsChecked = Application.Current.Properties["id"] != null ? bool.Parse(Application.Current.Properties["id"].ToString()) : false;

                Utility.InitializeSettings();
            }
            catch (Exception)
            {
                chkEn.IsChecked = true;
            }

            lblQuest.Text = AppResource.SearchWhat;
            lblTips.Text = AppResource.SearchTips;
            searchEntry.Placeholder = AppResource.CheckPlaceholder;
            btnSearch.Text = AppResource.CheckButtonCaption;
            lblLike.Text = AppResource.LikeMeQuest;
            btnLike.Text = AppResource.LikeMeYes;

            tbiAbout.Text = AppResource.AboutMenu;
            tbiAdvice.Text = AppResource.AdviceMenu;
            tbiStar.Text = AppResource.StarMenu;
            tbiMoreApps.Text = AppResource.MoreAppsMenu;
        }

        /// <summary>
        /// The boxes act as a pair of exclusive options. For example, ticking English stores en =
        /// "True" and unchecks Indonesian. That box's own change then stores id = "False" and sets
        /// the invariant locale. Any exception is swallowed, and the captions are refreshed
        /// afterwards in either case.
        /// </summary>
        public void OnCheckboxChecked(object sender, CheckedChangedEventArgs e)
        {
            CheckBox senderCheckbox = (CheckBox)sender;
            try
            {
                var id = senderCheckbox.ClassId;

                switch (id)
                {
                    case "chkEn":
                        Application.Current.Properties["en"] = chkEn.IsChecked.ToString();
                        chkId.IsChecked = !chkEn.IsChecked;
                        // The locale follows the box's new state, as the nested call for the other
                        // box does. An empty name gives the invariant culture, so the neutral
                        // resources are used.
                        DependencyService.Get<ILocalize>().SetLocale(new CultureInfo(chkEn.IsChecked ? String.Empty : "id-ID"));
                        break;
                    case "chkId":
                        Application.Current.Properties["id"] = chkId.IsChecked.ToString();
                        chkEn.IsChecked = !chkId.IsChecked;
                        DependencyService.Get<ILocalize>().SetLocale(new CultureInfo(chkId.IsChecked ? "id-ID" : String.Empty));
                        break;
                    default:
                        break;
                }
            }
            catch (Exception)
            {

            }

            InitializeSettings();
        }

        /// <summary>
        /// The navigation is started without being awaited.
        /// </summary>
        private void OnAboutClicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new AboutPage());
        }

        private async void OnFeedbackClicked(object sender, EventArgs e)
        {
            // The flag is raised after the push; OnBackButtonPressed reads it to close this popup.
            await PopupNavigation.PushAsync(this.FeedbackPopup);
            Utility.IsFeedbackPopupVisible = true;
        }
        private void OnMoreAppsClicked(object sender, EventArgs e)
        {
            try
            {
                // A failure to open the link is ignored.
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

        /// <summary>
        /// An open feedback popup is closed and the back press consumed. While a search is loading
        /// the press is also consumed, so the page cannot be left mid-request. Otherwise the ad
        /// handlers are removed before the default back behaviour runs.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (Utility.IsFeedbackPopupVisible)
            {
                PopupNavigation.RemovePageAsync(this.FeedbackPopup);
                Utility.IsFeedbackPopupVisible = false;
                return true;
            }

            if (Utility.IsLoadingVisible)
            {
                return true;
            }
           
            DisableEvents();
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Runs in order: settings and captions, then storage permission, then the first-run work,
        /// then ad events. A denied permission returns early, so base.OnAppearing and SetEvents are
        /// skipped on that appearance.
        /// </summary>
        protected override async void OnAppearing()
        {
            InitializeSettings();

            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
            if (status != PermissionStatus.Granted)
            {
                // The explanation is shown before the request only when the platform says a
                // rationale should be given.
                if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Storage))
                {
                    await DisplayAlert(AppResource.Permission, AppResource.Need_Storage_Permission, "OK");
                }
                var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Storage });               
                // The status is replaced by the outcome of the request, so the check below sees
                // what the user chose.
                status = results[Permission.Storage];
            }
            if (status != PermissionStatus.Granted)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlert(AppResource.ErrorTitleAlert, AppResource.Storage_permission_denied, "OK");
                });
                return;
            }

            // Runs once per app run through the shared flag. The flag is cleared even when there
            // is no network, so the install check is not retried on later appearances.
            if (Data.IsFirstOnAppearing)
            {
                if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
                {
                    // For example, an AppName of "My App" gives "My_App.ins" in the SD card
                    // documents folder.
                    string fileName = Data.AppName.Replace(" ", "_") + ".ins";
                    string deviceFile = Path.Combine(fs.SdCardDocumentsPath(), fileName);
                    try
                    {
                        // The marker file is written before the event is sent, so "Installed" is
                        // tracked only while no marker exists. Any file or analytics error is
                        // ignored.
                        if (!File.Exists(deviceFile))
                        {
                            string deviceDetail = Xamarin.Essentials.DeviceInfo.Manufacturer + " " + Xamarin.Essentials.DeviceInfo.Model + ", " + Xamarin.Essentials.DeviceInfo.Platform + " " + Xamarin.Essentials.DeviceInfo.VersionString + "(" + fs.DeviceID() + ")";
                            fs.WriteTextToFileSimple(deviceFile, "ok");
                            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Installed", new Dictionary<string, string> { { "Details", deviceDetail } });
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    // The no-network popup is pushed without being awaited.
                    PopupNavigation.PushAsync(new NoNetworkPopup());
                }
                Data.IsFirstOnAppearing = false;
            }

            base.OnAppearing();

            SetEvents();
        }

        /// <summary>
        /// Adds all seven rewarded-ad handlers and clears the guard; DisableEvents must run before
        /// they can be added again.
        /// </summary>
        private void SetEvents()
        {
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

        /// <summary>
        /// Removes the same seven handlers and re-arms the guard for the next OnAppearing.
        /// </summary>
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
        /// <summary>
        /// This handler and the other log-only ad handlers below just write the event name to the
        /// console.
        /// </summary>
        private void Current_OnRewardedVideoAdOpened(object sender, EventArgs e)
        {
            Console.WriteLine("OnRewardedVideoAdOpened");
        }

        private void Current_OnRewardedVideoAdLoaded(object sender, EventArgs e)
        {
            Console.WriteLine("OnRewardedVideoAdLoaded");
        }

        private void Current_OnRewardedVideoAdLeftApplication(object sender, EventArgs e)
        {
            Console.WriteLine("OnRewardedVideoAdLeftApplication");
        }

        private void Current_OnRewardedVideoAdFailedToLoad(object sender, MTEventArgs e)
        {
            Console.WriteLine("OnRewardedVideoAdFailedToLoad");
        }

        private void Current_OnRewardedVideoAdClosed(object sender, EventArgs e)
        {
            Console.WriteLine("OnRewardedVideoAdClosed");
        }

        /// <summary>
        /// Each reward adds one to the shared Data.RewardedShowCount. For example, with a maximum
        /// of 3, counts go 1, 2, 3 and then stay at 3.
        /// </summary>
        private void Current_OnRewarded(object sender, MTEventArgs e)
        {
            // The count stops at MaxRewardedCount.
            if (Data.RewardedShowCount < Data.MaxRewardedCount)
            {
                Data.RewardedShowCount += 1;
            }
        }

        private void Current_OnRewardedVideoStarted(object sender, EventArgs e)
        {
            Console.WriteLine("OnRewardedVideoStarted");
        }

        /// <summary>
        /// The MyAds handlers only log the event name.
        /// </summary>
        private void MyAds_AdVOpened(object sender, EventArgs e)
        {
            Console.WriteLine("MyAds_AdVOpened");
        }

        private void MyAds_AdVImpression(object sender, EventArgs e)
        {
            Console.WriteLine("MyAds_AdVImpression");
        }

        private void MyAds_AdVClosed(object sender, EventArgs e)
        {
            Console.WriteLine("MyAds_AdVClosed");
        }

        private void MyAdsAdsClicked(object sender, EventArgs e)
        {
            Console.WriteLine("MyAdsAdsClicked");
        }

        /// <summary>
        /// The navigation to the support page is not awaited.
        /// </summary>
        private void OnSupportMeClicked()
        {
            Navigation.PushAsync(new SupportMePage());
        }
    }
}
