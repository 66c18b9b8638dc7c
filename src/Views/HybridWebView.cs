using Xamarin.Forms;

namespace RennoTo.Views
{
    /// <summary>
    /// The web view of the sign-in pages and ViewWebPage. Its callers use only what WebView has
    /// (Source, Navigating, Navigated, EvaluateJavaScriptAsync); the platform renderer does the
    /// loading.
    /// </summary>
    public class HybridWebView : WebView
    {
    }
}
