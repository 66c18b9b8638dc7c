using System;
using Xamarin.Forms;

namespace RennoTo.ViewModels
{
    /// <summary>
    /// One entry of MenuPage: a link (Url) or an AppHelper.OpenPage id (PageId).
    /// </summary>
    public class MenuModel
    {
        public string Title { get; set; }
        public ImageSource IconSource { get; set; }
        public string PageId { get; set; }
        public Uri Url { get; set; }
    }
}
