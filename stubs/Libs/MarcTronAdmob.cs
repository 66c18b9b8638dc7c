// Stands in for MarcTron.Admob (interstitial ads): no ad network is reached; an interstitial asked
// for loads at once, empty (OnInterstitialLoaded), shows nothing, and the ad units asked for are kept
// in a public list.
using System;
using System.Collections.Generic;
using Plugin.MtAdmob;

namespace Plugin.MtAdmob
{
    public class MTAdmob
    {
        public readonly List<string> Requested = new List<string>();

        public event EventHandler OnInterstitialLoaded;

        public void LoadInterstitial(string adUnitId)
        {
            Requested.Add(adUnitId);
            OnInterstitialLoaded?.Invoke(this, EventArgs.Empty);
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
