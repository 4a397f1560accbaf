/*
 * Makes a culture the app's language on Android by setting the defaults for new threads and also
 * the calling thread's own formatting and resource cultures.
 */
using System.Globalization;
using System.Threading;
using Mp3Mp4U.DependencyServices;

namespace Mp3Mp4U.Droid.DependencyServices
{
    public class Localize : ILocalize
    {
        public void SetLocale(CultureInfo ci)
        {
            CultureInfo.DefaultThreadCurrentCulture = ci;
            CultureInfo.DefaultThreadCurrentUICulture = ci;
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
        }
    }
}
