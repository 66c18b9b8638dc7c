/*
 * Shows a Google Mobile Ads banner inside the Xamarin.Forms AdControlView on Android.
 * OnElementChanged stores the element's ad unit ID, then CreateNativeAdControl builds one AdView,
 * sizes it and loads a first request. The renderer hands itself to the element, and LoadAd later
 * fetches a fresh ad into the same view. Destroy releases the native view, and most failures are
 * logged or swallowed instead of thrown.
 */
using System;
using Android.Content;
using Android.Gms.Ads;
using RennoTo.Helpers;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(RennoTo.AdControlView), typeof(RennoTo.AdViewRenderer))]
namespace RennoTo
{
    public class AdViewRenderer : ViewRenderer<AdControlView, AdView>
    {
        private AdView adView;
        /// <summary>
        /// Must be set before CreateNativeAdControl runs, because that method reads it for the size
        /// overrides and for the view's unit ID.
        /// </summary>
        private string adUnitId = string.Empty;
        private Context context;

        public AdViewRenderer(Context context) : base(context)
        {
            this.context = context;
        }

        ~AdViewRenderer()
        {
            Destroy();
            GC.Collect();
        }

        /// <summary>
        /// Acts only while a view exists. It detaches the listener before AdView.Destroy, drops the
        /// references and discards any exception, so repeat calls do nothing.
        /// </summary>
        public void Destroy()
        {
            try
            {
                if (adView != null)
                {
                    adView.AdListener = null;
                    adUnitId = null;
                    adView.Destroy();
                    adView = null;
                    context = null;
                }
            }
            catch { }
        }

        /// <summary>
        /// Returns the cached view if there is one. If anything throws, the error is logged and
        /// adView is returned as it stands, which may be null.
        /// </summary>
        private AdView CreateNativeAdControl()
        {
            if (this.adView != null)
                return this.adView;

            try
            {
                var size = GetAdSize();

                if (Xamarin.Forms.Device.Idiom == Xamarin.Forms.TargetIdiom.Phone)
                {
                    // Values 0 to 4 pick fixed sizes. A value of 5, any other value, or an unset
                    // setting keeps the adaptive size.
                    switch (AppSettings.get("AdSize", 5))
                    {
                        case 0: size = AdSize.Banner; break;
                        case 1: size = AdSize.LargeBanner; break;
                        case 2: size = AdSize.FullBanner; break;
                        case 3: size = AdSize.MediumRectangle; break;
                        case 4: size = AdSize.Leaderboard; break;
                        case 5: size = GetAdSize(); break;
                        default: size = GetAdSize(); break;
                    }
                }

                // This check runs after the phone setting, so these units get Banner or
                // MediumRectangle on every idiom.
                if (this.adUnitId.EndsWith("4988950682") || this.adUnitId.EndsWith("8607442123"))
                {
                    size = AdSize.Banner;
                }
                else if (this.adUnitId.EndsWith("9339259239") || this.adUnitId.EndsWith("3818149870") || this.adUnitId.EndsWith("8574624865") ||
                    this.adUnitId.EndsWith("1823723227") || this.adUnitId.EndsWith("1690474905") || this.adUnitId.EndsWith("2945233206"))
                {
                    size = AdSize.MediumRectangle;
                }

                this.adView = new AdView(this.context)
                {
                    AdSize = size,
                    AdUnitId = this.adUnitId
                };
                this.adView.SetMinimumWidth(size.GetWidthInPixels(this.context));
                this.adView.SetMinimumHeight(size.GetHeightInPixels(this.context));

                var listener = new MyAdListener(new Action(() =>
                {
                }));
                this.adView.AdListener = listener;

                var request = GetRequest();
                // A null request means building it failed; the view is still returned, just
                // without an ad.
                if (request != null)
                {
                    this.adView.LoadAd(request);
                }

                this.UpdateLayout();
            }
            catch (Exception ex)
            {
                HelperClass.Log($"CreateNativeAdControl Exception: {ex.Message}");
            }

            return this.adView;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<AdControlView> e)
        {
            base.OnElementChanged(e);

            // Only the first element creates a control; later changes while Control is already set
            // do nothing here.
            if (e.NewElement != null && this.Control == null)
            {
                try
                {
                    var element = e.NewElement;
                    if (element != null && !string.IsNullOrEmpty(element.adUnit))
                    {
                        this.adUnitId = element.adUnit;

                        var nativeControl = CreateNativeAdControl();

                        this.SetNativeControl(nativeControl);

                        element._renderer = this;
                    }
                }
                catch (Exception ex)
                {
                    HelperClass.Log($"AdViewRenderer.OnElementChanged Exception: {ex.Message}");
                }
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // Copies the unit ID that was stored at creation, not a value read from the element.
            if (e.PropertyName == "AdUnitId")
            {
                Control.AdUnitId = this.adUnitId;
            }
        }

        AdRequest GetRequest()
        {
            try
            {
                return new AdRequest.Builder().Build();
            }
            catch { return null; }
        }

        /// <summary>
        /// Converts the screen width from pixels to dp and divides it by div. For example, 1080 px
        /// at density 2.625 with div 1 gives 411 dp. The anchored adaptive size for that width is
        /// returned, or LargeBanner if the lookup throws.
        /// </summary>
        AdSize GetAdSize(double div = 1d)
        {
            try
            {
                var metrics = this.Resources.DisplayMetrics;
                float width = metrics.WidthPixels;
                float density = metrics.Density;
                int adWidth = (int)((width / density) / div);

                return AdSize.GetCurrentOrientationAnchoredAdaptiveBannerAdSize(this.context, adWidth);
            }
            catch { return AdSize.LargeBanner; }
        }

        /// <summary>
        /// Loads a new ad into the existing view. It does nothing before the view is created or
        /// after Destroy, and any errors are ignored.
        /// </summary>
        internal void LoadAd()
        {
            try
            {
                if (adView != null && adView.AdUnitId != null)
                {
                    var request = GetRequest();
                    if (request != null)
                    {
                        adView.LoadAd(request);
                    }
                }
            }
            catch { }
        }
    }
}
