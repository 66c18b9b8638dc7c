using Xamarin.Forms;

namespace RennoTo.Views
{
    /// <summary>
    /// The older tabbed layout, which AppHelper.ChangePage and GetPage fall back to when there
    /// is no AppShell. Its tabs are in the order of their page numbers (0 to 4).
    /// </summary>
    public class MainPage : TabbedPage
    {
        public static MainPage mainPage;
    }
}
