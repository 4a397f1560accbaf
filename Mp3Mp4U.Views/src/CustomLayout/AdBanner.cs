using MarcTron.Plugin.Controls;

namespace Mp3Mp4U.CustomLayout
{
    /// <summary>
    /// A banner ad slot at the bottom of a page.
    /// </summary>
    public class AdBanner : MTAdView
    {
        public enum Sizes
        {
            Standardbanner
        }

        public Sizes Size { get; set; }
    }
}
