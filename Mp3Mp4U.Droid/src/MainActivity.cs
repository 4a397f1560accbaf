/*
 * Android start-up: the activity initializes Xamarin.Forms, registers the platform classes that
 * shared code fetches through DependencyService, and then loads the shared App.
 */
using Android.App;
using Android.OS;
using Mp3Mp4U.Droid.DependencyServices;
using Plugin.Toasts;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Mp3Mp4U.Droid
{
    [Activity(Label = "Mp3Mp4U", Icon = "@drawable/logonotext256", Theme = "@style/MainTheme")]
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Init runs before LoadApplication because App builds pages, and those pages need the
            // platform services that Init sets up.
            Forms.Init(this, savedInstanceState);

            // NativeDroid fetches the notificator for its download notifications.
            DependencyService.Register<ToastNotification>();
            // Register puts each class under the interfaces it implements, so
            // DependencyService.Get<IAdInterstitial>() returns an AdInterstitial.
            DependencyService.Register<AudioService>();
            DependencyService.Register<FileSystem>();
            DependencyService.Register<NativeDroid>();
            DependencyService.Register<FileOpen_Droid>();
            DependencyService.Register<Localize>();
            DependencyService.Register<AdInterstitial>();

            // This comes after every registration, so code that runs while App is built can
            // already fetch these services.
            LoadApplication(new App());
        }
    }
}
