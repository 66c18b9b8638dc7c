// Stands in for MarcTron.Admob (interstitial ads): no ad network is reached, so no ad ever loads
// and OnInterstitialLoaded is never raised.
using System;
using Plugin.MtAdmob;

namespace Plugin.MtAdmob
{
    public class MTAdmob
    {
        public event EventHandler OnInterstitialLoaded;

        public void LoadInterstitial(string adUnitId)
        {
        }

        public void ShowInterstitial()
        {
        }
    }
}

namespace MarcTron.Plugin
{
    public static class CrossMTAdmob
    {
        public static MTAdmob Current { get; } = new MTAdmob();
    }
}
