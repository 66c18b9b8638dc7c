using Xamarin.Forms;

namespace RennoTo.Views
{
    /// <summary>
    /// One row of the side menu: icon and title. AppShell uses it for its flyout items, whose
    /// binding context has Title and FlyoutIcon, and for its menu items, which have Text and
    /// IconImageSource.
    /// </summary>
    public class FlyoutItemTemplate : Grid
    {
        readonly Image icon = new Image { HeightRequest = 22, WidthRequest = 22, Aspect = Aspect.AspectFit, VerticalOptions = LayoutOptions.Center };
        readonly Label title = new Label { FontSize = 14, VerticalOptions = LayoutOptions.Center };

        public FlyoutItemTemplate()
        {
            Padding = new Thickness(10, 12);
            ColumnSpacing = 10;
            ColumnDefinitions.Add(new ColumnDefinition { Width = 26 });
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            title.SetDynamicResource(Label.TextColorProperty, "BoldTextColor");
            Children.Add(icon, 0, 0);
            Children.Add(title, 1, 0);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            bool menu = BindingContext is MenuItem;
            title.SetBinding(Label.TextProperty, menu ? "Text" : "Title");
            icon.SetBinding(Image.SourceProperty, menu ? "IconImageSource" : "FlyoutIcon");
        }
    }
}
