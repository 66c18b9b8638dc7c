// Stands in for Plugin.Badge (the count shown on a tab): each page's badge text is kept in Badges.
using System.Collections.Generic;
using Xamarin.Forms;

namespace Plugin.Badge.Abstractions
{
    public static class TabBadge
    {
        public static readonly Dictionary<Page, string> Badges = new Dictionary<Page, string>();

        public static void SetBadgeText(Page page, string text)
        {
            Badges[page] = text;
        }
    }
}
