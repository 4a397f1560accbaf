/*
 * Launcher activity shown with the splash theme. It starts MainActivity at once, and NoHistory
 * keeps it off the back stack.
 */
using Android.App;
using Android.OS;

namespace Mp3Mp4U.Droid
{
    [Activity(Theme = "@style/Theme.Splash", MainLauncher = true, NoHistory = true)]
    public class SplashActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            StartActivity(typeof(MainActivity));
        }
    }
}
