/*
 * Shows the search results as a list and handles each row's actions: previewing audio, starting
 * mp3 and mp4 downloads, and choosing the mp3 bit rate. Both download handlers follow one
 * sequence. They check the shared download gate, validate the row, get storage permission and
 * build a file name. Then they look for an entry with that name in Data.Downloadings, confirm
 * before replacing a file already on disk, record or reset the entry, fetch a URL and pass it to
 * the native downloader. The bit rate chosen in a picker is stored in Data.Mp3DownloadSettings
 * under the picker's ClassId, and the mp3 handler reads it back by the button's CommandParameter,
 * so both must carry the same video id. The rewarded-ad handlers are attached in OnAppearing and
 * detached on back or disappearing, with _shouldSetEvents stopping duplicate attachment.
 */
using Mp3Mp4U.CustomLayout;
using Mp3Mp4U.DependencyServices;
using Mp3Mp4U.Helper;
using Mp3Mp4U.Model;
using Mp3Mp4U.Resources;
using MarcTron.Plugin;
using MarcTron.Plugin.Controls;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mp3Mp4U.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResultPage : ContentPage
    {
        /// <summary>
        /// The list bound to listView, built once in the constructor from the search result; it
        /// stays null if that build throws.
        /// </summary>
        private readonly ObservableCollection<Item> SearchResult;
        /// <summary>
        /// The button whose preview was last started; OnPlayClicked puts it back to Play when
        /// another preview starts, and the Stop branch resets its text.
        /// </summary>
        private Button oldPlayButton;
        /// <summary>
        /// Platform file-system service, used here only for the base download path.
        /// </summary>
        private IFileSystem fs = DependencyService.Get<IFileSystem>();
        /// <summary>
        /// One popup instance is reused for every feedback open, so OnBackButtonPressed can remove
        /// that same instance.
        /// </summary>
        readonly FeedbackPopup FeedbackPopup = new FeedbackPopup();
        /// <summary>
        /// True while the ad handlers are detached; SetEvents attaches them only when this is true,
        /// so repeated OnAppearing calls do not attach each handler more than once.
        /// </summary>
        private bool _shouldSetEvents = true;
  
        public ResultPage(SearchResultModel result)
        {
            InitializeComponent();
            // Toolbar item texts come from the localized resources.
            this.tbiAdvice.Text = AppResource.AdviceMenu;
            this.tbiStar.Text = AppResource.StarMenu;
            this.tbiAbout.Text = AppResource.AboutMenu;
            this.tbiMoreApps.Text = AppResource.MoreAppsMenu;

            // The bit-rate choices are cleared each time a result page is built, so a quality
            // picked on an earlier search does not carry over; the mp3 handler will not start
            // until a picker has stored a value for that row.
            Helper.Data.Mp3DownloadSettings = new Dictionary<string, string>();
            Helper.Data.Mp4DownloadSettings = new Dictionary<string, string>();

            // Any failure here, such as a null result or Items, is swallowed, which leaves the
            // page with no title and an empty list.
            try
            {
                Title = result.Search;

                // The fourth item (index 3) becomes a visible ad slot 360 units tall; with 10
                // results Items[3] is changed, with 3 or fewer results nothing is.
                if (result.Items.Count > 3)
                {
                    result.Items[3].AdHeight = 360;
                    result.Items[3].AdVisible = true;
                }

                // Copying into an ObservableCollection lets the ListView follow later adds and
                // removes on that collection.
                SearchResult = new ObservableCollection<Item>(result.Items);
                listView.ItemsSource = SearchResult;
            }
            catch (Exception)
            {
            }
        }

        void OnAboutClicked(object sender, EventArgs e)
        {
            // The push is not awaited, so the handler returns at once.
            Navigation.PushAsync(new AboutPage());
        }

        async void OnFeedbackClicked(object sender, EventArgs e)
        {
            // The flag is set only after the push completes; OnBackButtonPressed reads it to close
            // the popup instead of leaving the page.
            await PopupNavigation.PushAsync(FeedbackPopup);
            Utility.IsFeedbackPopupVisible = true;
        }

        protected override bool OnBackButtonPressed()
        {
            // Back first closes an open feedback popup, and returning true keeps this page on
            // screen.
            if (Utility.IsFeedbackPopupVisible)
            {
                PopupNavigation.RemovePageAsync(FeedbackPopup);
                Utility.IsFeedbackPopupVisible = false;
                return true;
            }

            // The ad handlers are detached before the page is left, so the ad plugin no longer
            // calls into this page.
            DisableEvents();

            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// The navigation bar's back arrow does not reach OnBackButtonPressed, so the ad events are
        /// also unhooked whenever the page goes; OnAppearing hooks them again.
        /// </summary>
        protected override void OnDisappearing()
        {
            DisableEvents();
            base.OnDisappearing();
        }

        protected override void OnAppearing()
        {
            // Settings are initialized on every appearance, before the ad handlers are attached.
            Utility.InitializeSettings();

            SetEvents();

            base.OnAppearing();
        }

        void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var listView = (ListView)sender;
            // Clearing the selection removes the row highlight and lets the same row be tapped
            // again.
            listView.SelectedItem = null;
        }

        /// <summary>
        /// The button's Text holds its state: a tap on Stop halts that preview, and a tap on Play
        /// starts a preview for the video id in CommandParameter after resetting the previously
        /// playing button.
        /// </summary>
        async void OnPlayClicked(object sender, EventArgs e)
        {
            try
            {
                // Here sender is the same button as oldPlayButton, since only the playing button
                // shows Stop, so resetting oldPlayButton resets this button's text.
                if (((Button)sender).Text == "Stop")
                {
                    DependencyService.Get<IAudio>().StopAudioStream();
                    oldPlayButton.Text = "Play";
                    ((Button)sender).BackgroundColor = Color.FromHex("#f39c12");
                    return;
                }

                if (oldPlayButton != null)
                {
                    oldPlayButton.Text = "Play";
                    oldPlayButton.BackgroundColor = Color.FromHex("#f39c12");
                }
               
                // The button is switched to Stop before the URL is fetched, so it shows Stop while
                // the preview address is awaited.
                oldPlayButton = (Button)sender;

                ((Button)sender).Text = "Stop";
                ((Button)sender).BackgroundColor = Color.FromHex("#e74c3c");

                var playableUrl = await Utility.GetAudioPreviewUrlAsync(((Button)sender).CommandParameter.ToString());

                // With no URL the user is told to restart and the button goes back to Play;
                // oldPlayButton still refers to it.
                if (string.IsNullOrEmpty(playableUrl))
                {
                    Device.BeginInvokeOnMainThread(async () =>{
                        await DisplayAlert(AppResource.ErrorTitleAlert, AppResource.AudioPlayErrorMessage + " \r\n" + AppResource.RestartMessage, "OK");
                    });

                    ((Button)sender).Text = "Play";
                    ((Button)sender).BackgroundColor = Color.FromHex("#f39c12");
                    return;
                }

                // Any stream already playing is stopped first, so the new preview is the only one
                // heard.
                DependencyService.Get<IAudio>().StopAudioStream();
                 
                var result = DependencyService.Get<IAudio>().PlayAudioStream(playableUrl);

                // A failed start shows the audio service's own message, and the button stays on
                // Stop.
                if (!result.Success)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await DisplayAlert(AppResource.ErrorTitleAlert, result.Message, "OK");
                    });
                }
            }
            catch (Exception)
            {
                // Any exception, for example from a missing CommandParameter, shows the generic
                // error and returns the tapped button to Play.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlert(AppResource.ErrorTitleAlert, AppResource.AudioPlayErrorMessage + " \r\n" + AppResource.RestartMessage, "OK");
                });

                ((Button)sender).Text = "Play";
                ((Button)sender).BackgroundColor = Color.FromHex("#f39c12");
            }
        }

        /// <summary>
        /// Starts an mp3 download for one row: CommandParameter carries the video id and ClassId
        /// the title, and the bit rate comes from the picker for that row. Every early return shows
        /// an alert, except the empty id or title case, which returns without a message.
        /// </summary>
        async void OnDlMp3Clicked(object sender, EventArgs e)
        {
            var localFilename = string.Empty;

            // Data.IsTimeAllowedForDownload is a shared gate: both download handlers set it false
            // just before handing a file to the native service, and this page never sets it back
            // to true.
            if (!Data.IsTimeAllowedForDownload)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlert(string.Empty, AppResource.WaitAnotherTask, "OK");
                });

                return;
            }

            try
            {
                var videoId = ((Button)sender).CommandParameter.ToString();
                var videoTitle = ((Button)sender).ClassId;

                string dlUrl = string.Empty;

                // A bit rate must already be picked; Picker_SelectedIndexChanged stores it under
                // the same video id, for example "128k".
                if (!Data.Mp3DownloadSettings.TryGetValue(videoId, out string bitRate))
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await DisplayAlert(AppResource.ErrorTitleAlert, AppResource.Audio_quality_not_set, "OK");
                    });

                    return;
                }

                if (string.IsNullOrEmpty(videoId) || string.IsNullOrEmpty(videoTitle))
                {
                    return;
                }

                // Storage permission is checked, a rationale is shown if the platform asks for
                // one, permission is requested, and the returned status replaces the first one.
                var permissionStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
                if (permissionStatus != PermissionStatus.Granted)
                {
                    if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Storage))
                    {
                        await DisplayAlert(AppResource.Permission, AppResource.Need_Storage_Permission, "OK");
                    }

                    var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage);
                    // The request result replaces the status, so a grant given now lets this same
                    // tap carry on.
                    permissionStatus = results[Permission.Storage];
                }

                if (permissionStatus != PermissionStatus.Granted)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await DisplayAlert(AppResource.ErrorTitleAlert, AppResource.Storage_permission_denied, "OK");
                    });

                    return;
                }

                // The sanitized title plus the bit rate, so title "A/B" at "128k" becomes
                // "A_B_128kbps.mp3"; each bit rate of one video gets its own file and entry.
                localFilename = ToFileName(videoTitle) + "_" + bitRate + "bps" + ".mp3";

                // An entry with the same file name that succeeded, is in the literal "Downloading"
                // status, or is still preparing blocks a new start; a failed entry or any other
                // status falls through and is reused below.
                var download = Data.Downloadings.FirstOrDefault(d => d.FileName == localFilename);
                if (download != null)
                {
                    if (download.IsSuccess)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await DisplayAlert(string.Empty, $"'{videoTitle}' {AppResource.AlreadyDownloaded}", "OK");
                        });

                        return;
                    }
                    else if (download.Status == "Downloading")
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await DisplayAlert(string.Empty, $"'{videoTitle}' {AppResource.AlreadyInQueue}", "OK");
                        });

                        return;
                    }
                    else if (download.Status == AppResource.ServerIsPreparing)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await DisplayAlert(string.Empty, $"'{videoTitle}' {AppResource.ServerIsPreparing}", "OK");
                        });

                        return;
                    }
                }

                // Files go into a folder named Data.AppName under the platform download path;
                // Directory.CreateDirectory does nothing if the folder already exists.
                var pathToNewFolder = Path.Combine(fs.SdCardDownloadPath(), Data.AppName);
                Directory.CreateDirectory(pathToNewFolder);

                var downloadPath = Path.Combine(pathToNewFolder, localFilename);

                var isUserAgree = false;
                var exists = false;

                // A file already on disk makes the user choose; "No" ends the tap with nothing
                // changed.
                if (File.Exists(downloadPath))
                {
                    exists = true;
                    isUserAgree = await Application.Current.MainPage.DisplayAlert(string.Empty, $"'{videoTitle}' {AppResource.AlreadyDownloaded}" + "\r\n" + AppResource.DownloadAnyway, "Yes", "No");
                }

                // Reached when the file is new or the user agreed to download it again.
                if (isUserAgree || !exists)
                {
                    // A new entry is added in the preparing status, so a second tap on the same
                    // row is blocked while the URL is fetched.
                    if (download == null)
                    {
                        var item = new Model.Downloading
                        {
                            Id = videoId,
                            Title = videoTitle,
                            FileType = "Mp3",
                            Destination = downloadPath,
                            Path = pathToNewFolder,
                            Size = string.Empty,
                            FileName = localFilename,
                            Quality = bitRate + "bps",
                            IsDone = false,
                            ImgSource = "stop.png",
                            Status = AppResource.ServerIsPreparing
                        };

                        Data.Downloadings.Add(item);
                        download = item;
                    }
                    else
                    {
                        // An earlier entry with this file name is reset in place, so the list
                        // never gains a second entry with the same name from this path.
                        download.Title = videoTitle;
                        download.FileType = "Mp3";
                        download.Destination = downloadPath;
                        download.Path = pathToNewFolder;
                        download.Size = string.Empty;
                        download.FileName = localFilename;
                        download.Quality = bitRate + "bps";
                        download.IsDone = false;
                        download.ImgSource = "stop.png";
                        download.Status = AppResource.ServerIsPreparing;
                    }

                    // The "k" is removed before the request, so "128k" is sent as "128"; true asks
                    // for audio.
                    dlUrl = await Utility.GetDownloadUrlAsync(videoId, true, bitRate.Replace("k", string.Empty));
                    // With no URL the entry is marked failed, and because failed entries are not
                    // blocked above, a later tap can try again.
                    if (string.IsNullOrEmpty(dlUrl))
                    {
                        download.IsDone = true;
                        download.ImgSource = "fail.png";
                        download.IsSuccess = false;
                        download.Status = AppResource.Failed;

                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await DisplayAlert(AppResource.ErrorTitleAlert, AppResource.RestartMessage, "OK");
                        });

                        return;
                    }

                    // The gate is closed before the native download starts; the native service
                    // gets the URL, full destination path, file name, title and mime type.
                    Data.IsTimeAllowedForDownload = false;
                    DependencyService.Get<INativeDroid>().DownloadFile(dlUrl, downloadPath, localFilename, videoTitle, "audio/mpeg3");
                }
            }
            catch (Exception ex)
            {
                // Any entry for this file name is marked failed; an exception thrown before
                // localFilename was set makes the lookup use the empty name.
                var download = Data.Downloadings.FirstOrDefault(x => x.FileName == localFilename);
                if (download != null)
                {
                    download.IsDone = true;
                    download.IsSuccess = false;
                    download.ImgSource = "fail.png";
                    download.Status = AppResource.Failed;
                }

                // Null-reference messages are left out of the alert, so only the restart hint
                // shows; other messages are shown as they are.
                var msg = ex.Message.ToLower().Contains("object reference not set") ? string.Empty : ex.Message;

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlert(AppResource.ErrorTitleAlert, msg + " \r\n" + AppResource.RestartMessage, "OK");
                });
            }
        }

        /// <summary>
        /// Follows the same steps as the mp3 handler, but needs no picked bit rate: the file is the
        /// sanitized title plus ".mp4", the quality is recorded as "Best Quality", and the URL is
        /// requested with false and a null bit rate.
        /// </summary>
        async void OnDlMp4Clicked(object sender, EventArgs e)
        {
            var localFilename = string.Empty;

            if (!Data.IsTimeAllowedForDownload)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlert(string.Empty, AppResource.WaitAnotherTask, "OK");
                });

                return;
            }

            try
            {
                var videoId = ((Button)sender).CommandParameter.ToString();
                var videoTitle = ((Button)sender).ClassId;

                string dlUrl = string.Empty;

                // An empty id or title ends the tap without a message.
                if (string.IsNullOrEmpty(videoId) || string.IsNullOrEmpty(videoTitle))
                {
                    return;
                }

                var permissionStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
                if (permissionStatus != PermissionStatus.Granted)
                {
                    if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Storage))
                    {
                        await DisplayAlert(AppResource.Permission, AppResource.Need_Storage_Permission, "OK");
                    }

                    var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage);
                    permissionStatus = results[Permission.Storage];
                }

                if (permissionStatus != PermissionStatus.Granted)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await DisplayAlert(AppResource.ErrorTitleAlert, AppResource.Storage_permission_denied, "OK");
                    });

                    return;
                }

                // One mp4 per title, so "A/B" becomes "A_B.mp4" whatever is chosen in the picker.
                localFilename = ToFileName(videoTitle) + ".mp4";

                // The same duplicate rules as the mp3 path: an entry that succeeded, is
                // downloading or is preparing blocks a new start.
                var download = Data.Downloadings.FirstOrDefault(d => d.FileName == localFilename);
                if (download != null)
                {
                    if (download.IsSuccess)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await DisplayAlert(string.Empty, $"'{videoTitle}' {AppResource.AlreadyDownloaded}", "OK");
                        });

                        return;
                    }
                    else if (download.Status == "Downloading")
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await DisplayAlert(string.Empty, $"'{videoTitle}' {AppResource.AlreadyInQueue}", "OK");
                        });

                        return;
                    }
                    else if (download.Status == AppResource.ServerIsPreparing)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await DisplayAlert(string.Empty, $"'{videoTitle}' {AppResource.ServerIsPreparing}", "OK");
                        });

                        return;
                    }
                }

                var pathToNewFolder = Path.Combine(fs.SdCardDownloadPath(), Data.AppName);
                Directory.CreateDirectory(pathToNewFolder);

                var downloadPath = Path.Combine(pathToNewFolder, localFilename);

                var isUserAgree = false;
                var exists = false;

                // An existing file needs the user's consent before it is downloaded again.
                if (File.Exists(downloadPath))
                {
                    exists = true;
                    isUserAgree = await Application.Current.MainPage.DisplayAlert(string.Empty, $"'{videoTitle}' {AppResource.AlreadyDownloaded}" + "\r\n" + AppResource.DownloadAnyway, "Yes", "No");
                }

                if (isUserAgree || !exists)
                {
                    // A new entry starts in the preparing status, which blocks repeat taps while
                    // the URL is fetched.
                    if (download == null)
                    {
                        var item = new Model.Downloading
                        {
                            Id = videoId,
                            Title = videoTitle,
                            FileType = "Mp4",
                            Size = string.Empty,
                            Destination = downloadPath,
                            Path = pathToNewFolder,
                            FileName = localFilename,
                            Quality = "Best Quality",
                            IsDone = false,
                            ImgSource = "stop.png",
                            Status = AppResource.ServerIsPreparing
                        };

                        Data.Downloadings.Add(item);
                        download = item;
                    }
                    else
                    {
                        download.Title = videoTitle;
                        download.FileType = "Mp4";
                        download.Destination = downloadPath;
                        download.Path = pathToNewFolder;
                        download.Size = string.Empty;
                        download.FileName = localFilename;
                        download.Quality = "Best Quality";
                        download.IsDone = false;
                        download.ImgSource = "stop.png";
                        download.Status = AppResource.ServerIsPreparing;
                    }

                    // false asks for video, and no bit rate is passed.
                    dlUrl = await Utility.GetDownloadUrlAsync(videoId, false, null);
                    // With no URL the entry is marked failed so it can be retried later.
                    if (string.IsNullOrEmpty(dlUrl))
                    {
                        download.IsDone = true;
                        download.IsSuccess = false;
                        download.ImgSource = "fail.png";
                        download.Status = AppResource.Failed;

                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await DisplayAlert(AppResource.ErrorTitleAlert, AppResource.RestartMessage, "OK");
                        });

                        return;
                    }

                    // The shared gate is closed before the native download is started.
                    Data.IsTimeAllowedForDownload = false;
                    DependencyService.Get<INativeDroid>().DownloadFile(dlUrl, downloadPath, localFilename, videoTitle, "video/mp4");
                }
            }
            catch (Exception ex)
            {
                // Any entry for this file name is marked failed before the error is shown.
                var download = Data.Downloadings.FirstOrDefault(x => x.FileName == localFilename);
                if (download != null)
                {
                    download.IsDone = true;
                    download.IsSuccess = false;
                    download.ImgSource = "fail.png";
                    download.Status = AppResource.Failed;
                }

                // As in the mp3 path, null-reference messages are left out of the alert.
                var msg = ex.Message.ToLower().Contains("object reference not set") ? string.Empty : ex.Message;

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlert(AppResource.ErrorTitleAlert, msg + " \r\n" + AppResource.RestartMessage, "OK");
                });
            }
        }

        /// <summary>
        /// Stores the picked bit rate under the picker's ClassId, which must equal the video id on
        /// that row's download button. "128kbps" is saved as "128k"; the mp3 handler later sends
        /// "128" in the request and uses "128kbps" in the file name.
        /// </summary>
        void Picker_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            var picker = (Picker)sender;
            int selectedIndex = picker.SelectedIndex;
            var key = picker.ClassId;
            // -1 means nothing is selected; the stored value is then kept.
            if (selectedIndex != -1)
            {
                var value = picker.ItemsSource[selectedIndex].ToString().Replace("kbps", "k");

                // Adds or overwrites, so picking again replaces the earlier choice.
                if (Data.Mp3DownloadSettings.ContainsKey(key))
                {
                    Data.Mp3DownloadSettings[key] = value;
                }
                else
                {
                    Data.Mp3DownloadSettings.Add(key, value);
                }
            }
        }

        /// <summary>
        /// Every character invalid in file names, and both directory separators, is replaced by
        /// '_', so the length stays the same; "a/b" becomes "a_b". A null name throws, and both
        /// callers reject empty titles before calling this.
        /// </summary>
        private static string ToFileName(string name)
        {
            var invalid = Path.GetInvalidFileNameChars();
            var chars = name.Select(c => invalid.Contains(c) || c == Path.DirectorySeparatorChar || c == Path.AltDirectorySeparatorChar ? '_' : c).ToArray();
            return new string(chars);
        }

        private async void Dl_Clicked(object sender, EventArgs e)
        {
            // The download page is opened with Data.Downloadings, the same list that the download
            // handlers update.
            await Navigation.PushAsync(new DownloadPage(Data.Downloadings));
        }

        void OnMoreAppsClicked(object sender, EventArgs e)
        {
            try
            {
                // Failures while opening the link are swallowed.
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

        /// <summary>
        /// Attaches the seven rewarded-video handlers only when _shouldSetEvents is true, then
        /// clears it, so repeated appearances do not attach them twice.
        /// </summary>
        void SetEvents()
        {
            if (_shouldSetEvents)
            {
                MarcTron.Plugin.CrossMTAdmob.Current.OnRewardedVideoStarted += Current_OnRewardedVideoStarted;
                MarcTron.Plugin.CrossMTAdmob.Current.OnRewarded += Current_OnRewarded;
                MarcTron.Plugin.CrossMTAdmob.Current.OnRewardedVideoAdClosed += Current_OnRewardedVideoAdClosed;
                MarcTron.Plugin.CrossMTAdmob.Current.OnRewardedVideoAdFailedToLoad += Current_OnRewardedVideoAdFailedToLoad;
                MarcTron.Plugin.CrossMTAdmob.Current.OnRewardedVideoAdLeftApplication += Current_OnRewardedVideoAdLeftApplication;
                MarcTron.Plugin.CrossMTAdmob.Current.OnRewardedVideoAdLoaded += Current_OnRewardedVideoAdLoaded;
                MarcTron.Plugin.CrossMTAdmob.Current.OnRewardedVideoAdOpened += Current_OnRewardedVideoAdOpened;
                _shouldSetEvents = false;
            }
        }

        /// <summary>
        /// Detaching a handler that is not attached has no effect on a C# event, so running this on
        /// both back and disappearing changes nothing more.
        /// </summary>
        void DisableEvents()
        {
            // The flag is reset first, so the next OnAppearing attaches the handlers again.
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
        /// Like most of the ad handlers below, this only writes the event name to the console.
        /// </summary>
        void Current_OnRewardedVideoAdOpened(object sender, EventArgs e)
        {
            System.Console.WriteLine("OnRewardedVideoAdOpened");
        }

        void Current_OnRewardedVideoAdLoaded(object sender, EventArgs e)
        {
            System.Console.WriteLine("OnRewardedVideoAdLoaded");
        }

        void Current_OnRewardedVideoAdLeftApplication(object sender, EventArgs e)
        {
            System.Console.WriteLine("OnRewardedVideoAdLeftApplication");
        }

        void Current_OnRewardedVideoAdFailedToLoad(object sender, MTEventArgs e)
        {
            System.Console.WriteLine("OnRewardedVideoAdFailedToLoad");
        }

        void Current_OnRewardedVideoAdClosed(object sender, EventArgs e)
        {
            System.Console.WriteLine("OnRewardedVideoAdClosed");
        }

        /// <summary>
        /// Each reward received while this page's handlers are attached adds one to the shared
        /// Data.RewardedShowCount; with a maximum of 3, counts 0, 1 and 2 go up and 3 stays at 3.
        /// </summary>
        void Current_OnRewarded(object sender, MTEventArgs e)
        {
            // The count grows only while it is below MaxRewardedCount, so it stops at that value.
            if (Data.RewardedShowCount < Data.MaxRewardedCount)
            {
                Data.RewardedShowCount++;
            }
        }

        void Current_OnRewardedVideoStarted(object sender, EventArgs e)
        {
            System.Console.WriteLine("OnRewardedVideoStarted");
        }

        /// <summary>
        /// These handlers, like the ones above, only write their name to the console.
        /// </summary>
        void MyAds_AdVOpened(object sender, EventArgs e)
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
    }
}
