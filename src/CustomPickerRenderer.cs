/*
 * Tints the background of every Xamarin.Forms Picker on Android with the theme's LightTextColor.
 * The tint is applied once a new element is attached and the native control exists. API 21 and
 * later get a background tint list; older versions get a color filter applied directly to the
 * background drawable.
 */
using Android.Content;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.Picker), typeof(RennoTo.CustomPickerRenderer))]
namespace RennoTo
{
	public class CustomPickerRenderer : PickerRenderer
	{
        Context context;

        public CustomPickerRenderer(Context context) : base(context)
        {
            this.context = context;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Picker> e)
        {
            base.OnElementChanged(e);

            if (Control != null && e.NewElement != null)
            {
                if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Lollipop)
                {
                    Control.BackgroundTintList =
                        Android.Content.Res.ColorStateList.ValueOf(AppTheme.LookupColor("LightTextColor").ToAndroid());
                }
                else
                {
                    Control.Background.SetColorFilter(
                        AppTheme.LookupColor("LightTextColor").ToAndroid(), Android.Graphics.PorterDuff.Mode.SrcAtop);
                }
            }
        }
    }
}
