using RennoTo.Helpers;
using Xamarin.Forms;

namespace RennoTo
{
    /// <summary>
    /// The top of the side menu: the app's logo and name on the primary colour.
    /// </summary>
    public class FlyoutHeaderTemplate : StackLayout
    {
        public FlyoutHeaderTemplate()
        {
            Padding = new Thickness(10, 30, 10, 10);
            SetDynamicResource(BackgroundColorProperty, "Primary");
            Children.Add(new Image { Source = IconFont.Logo, HeightRequest = 60, Aspect = Aspect.AspectFit });
            Children.Add(new Label { Text = HelperClass.AppName, TextColor = Color.White, FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center });
        }
    }
}
