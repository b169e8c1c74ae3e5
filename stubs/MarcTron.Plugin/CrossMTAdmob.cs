// Stand-in for MarcTron.Plugin, an ad service (not served here): interstitials are "loaded" and
// "shown" by keeping what was asked, so the app's choice of an ad or none can be seen.
using System.Collections.Generic;

namespace MarcTron.Plugin
{
    public static class CrossMTAdmob
    {
        public static MTAdmob Current { get; } = new MTAdmob();
    }

    public class MTAdmob
    {
        private bool loaded;

        public List<string> LoadedInterstitials { get; } = new List<string>();

        public int ShownInterstitials { get; private set; }

        public void LoadInterstitial(string adUnitId)
        {
            LoadedInterstitials.Add(adUnitId);
            loaded = true;
        }

        public bool IsInterstitialLoaded() => loaded;

        public void ShowInterstitial()
        {
            ShownInterstitials++;
            loaded = false;
        }
    }
}
