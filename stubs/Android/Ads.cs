// Stands in for Google Mobile Ads (Android.Gms.Ads): banner views keep their unit and size, and
// no ad is ever served, so each load ends in the listener's "no fill" failure.
using System;
using Android.Content;

namespace Android.Gms.Ads
{
    public class AdSize
    {
        public AdSize(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }

        public int Height { get; }

        public static AdSize Banner => new AdSize(320, 50);

        public static AdSize LargeBanner => new AdSize(320, 100);

        public static AdSize FullBanner => new AdSize(468, 60);

        public static AdSize MediumRectangle => new AdSize(300, 250);

        public static AdSize Leaderboard => new AdSize(728, 90);

        /// <summary>Full width; height 15% of it, from 50 to 90 dp.</summary>
        public static AdSize GetCurrentOrientationAnchoredAdaptiveBannerAdSize(Context context, int width)
        {
            return new AdSize(width, Math.Clamp(width * 15 / 100, 50, 90));
        }

        public int GetWidthInPixels(Context context)
        {
            return (int)(Width * context.Resources.DisplayMetrics.Density);
        }

        public int GetHeightInPixels(Context context)
        {
            return (int)(Height * context.Resources.DisplayMetrics.Density);
        }
    }

    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build()
            {
                return new AdRequest();
            }
        }
    }

    public class LoadAdError
    {
        public LoadAdError(int code, string message)
        {
            Code = code;
            Message = message;
        }

        public int Code { get; }

        public string Message { get; }
    }

    public abstract class AdListener : Java.Lang.Object
    {
        public virtual void OnAdFailedToLoad(LoadAdError p0)
        {
        }

        public virtual void OnAdImpression()
        {
        }

        public virtual void OnAdLoaded()
        {
        }
    }

    public class AdView : Views.View
    {
        public AdView(Context context) : base(context)
        {
        }

        public AdSize AdSize { get; set; }

        public string AdUnitId { get; set; }

        public AdListener AdListener { get; set; }

        public void LoadAd(AdRequest request)
        {
            // Fails at once, inside the LoadAd call, whereas the Google Mobile Ads SDK loads in
            // the background and reports its result to the listener later.
            AdListener?.OnAdFailedToLoad(new LoadAdError(3, "No ad to show."));
        }

        public void Destroy()
        {
            // Only drops the listener; the library's Destroy also frees the view's ad resources.
            AdListener = null;
        }
    }
}
