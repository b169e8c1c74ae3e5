// Stand-in for MarcTron.Plugin, an ad service (not served here): a banner view that shows no ad.
using Xamarin.Forms;

namespace MarcTron.Plugin.Controls
{
    public class MTAdView : View
    {
        public string AdsId { get; set; }

        public bool PersonalizedAds { get; set; }
    }
}
