using Mp3Mp4U.Views;
using Xamarin.Forms;

namespace Mp3Mp4U
{
    public class App : Application
    {
        /// <summary>
        /// The pages push onto the navigation page and carry their menus on its toolbar.
        /// </summary>
        public App()
        {
            MainPage = new NavigationPage(new MainPage());
        }
    }
}
