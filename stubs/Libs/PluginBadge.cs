// Stands in for Plugin.Badge (the count shown on a tab): each page's badge text is kept in Badges;
// a tab whose page is not created yet has no badge to set.
using System.Collections.Generic;
using Xamarin.Forms;

namespace Plugin.Badge.Abstractions
{
    public static class TabBadge
    {
        public static readonly Dictionary<Page, string> Badges = new Dictionary<Page, string>();

        public static void SetBadgeText(Page page, string text)
        {
            if (page != null)
                Badges[page] = text;
        }
    }
}
