using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace RennoTo
{
    /// <summary>
    /// Base of the app's own popups: a popup page that dims the page behind it.
    /// </summary>
    public class PopUpBase : PopupPage
    {
        public PopUpBase()
        {
            BackgroundColor = Color.FromHex("#80000000");
        }
    }
}
