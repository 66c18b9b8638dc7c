/*
 * AdMob listener that writes the error code and message to the app log when an ad fails to load.
 * Impression and loaded events just call the base class.
 */
using Android.Gms.Ads;
using Android.Widget;
using Java.Lang;
using RennoTo.Helpers;
using System;
using Xamarin.Forms;

namespace RennoTo
{
    public class MyAdListener : AdListener
    {
        public MyAdListener(Action value)
        {

        }

        public override void OnAdFailedToLoad(LoadAdError p0)
        {
            base.OnAdFailedToLoad(p0);

            HelperClass.Log($"AdMob Ad Fail: {p0.Code} - {p0.Message}");
        }

        public override void OnAdImpression()
        {
            base.OnAdImpression();
        }

        public override void OnAdLoaded()
        {
            base.OnAdLoaded();
        }
    }
}
