/*
 * Popup page that collects free-text feedback, with its title, placeholder and button labels
 * filled from localized AppResource strings. Sending requires non-blank text of at least 8
 * characters, passes it to Utility.KirimSaran, then pops the popup with animation. The send, close
 * and background-tap paths all clear Utility.IsFeedbackPopupVisible.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using Mp3Mp4U.Helper;
using Mp3Mp4U.Resources;
using Rg.Plugins.Popup.Pages;

namespace Mp3Mp4U.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FeedbackPopup : PopupPage
    {
        public FeedbackPopup()
        {
            InitializeComponent();
            Utility.InitializeSettings();
            lblAdviceTitle.Text = AppResource.AdviceTitle;
            edtFeedback.Placeholder = AppResource.AdvicePlaceholder;
            btnSend.Text = AppResource.AdviceSendButton;
            btnCancel.Text = AppResource.AdviceCancelButton;
        }

        private async void OnSendFeedback(object sender, EventArgs eventArgs)
        {
            // Blank or whitespace-only input gets one message, and non-blank text under 8
            // characters, such as "thanks" (6), gets a second. Both cases return without sending,
            // so the popup stays open for editing.
            if (string.IsNullOrWhiteSpace(edtFeedback.Text))
            {
                await DisplayAlert(AppResource.ValidationTitleAlert, AppResource.AdviceValidationMessage, "Ok");
                return;
            }
            else if (edtFeedback.Text.Length < 8)
            {
                await DisplayAlert(AppResource.ValidationTitleAlert, AppResource.AdviceValidationMessage2, "Ok");
                return;
            }
            Utility.KirimSaran(edtFeedback.Text);
            Utility.IsFeedbackPopupVisible = false;
            await PopupNavigation.PopAsync(true);
        }

        protected override bool OnBackgroundClicked()
        {
            Utility.IsFeedbackPopupVisible = false;
            return base.OnBackgroundClicked();
        }

        private async void OnCloseFeedback(object sender, EventArgs eventArgs)
        {
            Utility.IsFeedbackPopupVisible = false;
            await PopupNavigation.PopAsync(true);
        }
    }
}
