/*
 * Shows a no-network popup with localized text; both the exit button and the hardware back button
 * ask the platform INativeDroid service to close the application.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using Mp3Mp4U.Helper;
using Mp3Mp4U.Resources;
using Mp3Mp4U.DependencyServices;

namespace Mp3Mp4U.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NoNetworkPopup : PopupPage
    {
        public NoNetworkPopup()
        {
            InitializeComponent();

            Utility.InitializeSettings();

            lblNoWifi.Text = AppResource.NoWifiMessage;
            btnExit.Text = AppResource.ExitButtonCaption;
        }

        void OnExitClicked(object sender, EventArgs e)
        {
            INativeDroid Droidservice = DependencyService.Get<INativeDroid>();
            // DependencyService.Get gives null when no implementation is registered, and then the
            // click does nothing.
            if (Droidservice != null)
            {
                Droidservice.CloseApplication();
            }
        }

        protected override bool OnBackButtonPressed()
        {
            INativeDroid Droidservice = DependencyService.Get<INativeDroid>();
            if (Droidservice != null)
            {
                Droidservice.CloseApplication();
            }

            // Returning true marks the back press handled, so the popup never closes through back
            // navigation.
            return true;
        }
    }
}
