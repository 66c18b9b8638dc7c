using Xamarin.Forms.Xaml;

namespace RennoTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AutoPage : BasePage
    {
        public AutoPage()
        {
            // BindingContext must itself be the shipment collection, since ItemsSource binds
            // "{Binding}".
            InitializeComponent();
        }
    }
}
