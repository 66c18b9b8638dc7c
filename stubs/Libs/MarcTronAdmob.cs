// Stands in for MarcTron.Admob (interstitial ads): no ad network is reached, so an interstitial
// asked for never loads (OnInterstitialLoaded is not raised) and nothing is shown; the ad units
// asked for are kept in a public list.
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
