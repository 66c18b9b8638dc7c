/*
 * Keeps two colour sets under the same resource keys and copies one of them into the application
 * resources, so every element that took a colour through SetDynamicResource repaints when the
 * theme changes. SetTheme needs Application.Current to exist. App calls it once at start-up, and
 * CurrentTheme records the set that was last applied.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace RennoTo
{
    public enum Theme
    {
        LIGHT,
        DARK
    }

    /// <summary>
    /// Switches the colour resources of the app between its light and dark sets.
    /// </summary>
    public static class AppTheme
    {
        public static Theme CurrentTheme { get; private set; } = Theme.LIGHT;

        /// <summary>
        /// Light and Dark must hold the same keys, because SetTheme writes only the keys of the
        /// chosen set. A key found in one set alone would keep the other theme's colour after a
        /// switch.
        /// </summary>
        public static readonly Dictionary<string, Color> Light = new Dictionary<string, Color>
        {
            { "pageBackgroundColor", Color.FromHex("#FFF2F2F2") }, { "BGCircleColor", Color.FromHex("#FFE0E0E0") },
            { "BGInputColor", Color.White }, { "BoldTextColor", Color.FromHex("#FF222222") },
            { "LightTextColor", Color.FromHex("#FF555555") }, { "LightTextColor2", Color.FromHex("#FF777777") },
            { "BoldTextColorLight", Color.FromHex("#FF444444") }, { "LightTextColorLight", Color.FromHex("#FF888888") },
            { "Primary", Color.FromHex("#FF2196F3") }, { "soft_red", Color.FromHex("#FFE57373") }, { "soft_blue", Color.FromHex("#FF64B5F6") }
        };

        public static readonly Dictionary<string, Color> Dark = new Dictionary<string, Color>
        {
            { "pageBackgroundColor", Color.FromHex("#FF121212") }, { "BGCircleColor", Color.FromHex("#FF333333") },
            { "BGInputColor", Color.FromHex("#FF2A2A2A") }, { "BoldTextColor", Color.FromHex("#FFEEEEEE") },
            { "LightTextColor", Color.FromHex("#FFBBBBBB") }, { "LightTextColor2", Color.FromHex("#FF999999") },
            { "BoldTextColorLight", Color.FromHex("#FFDDDDDD") }, { "LightTextColorLight", Color.FromHex("#FFAAAAAA") },
            { "Primary", Color.FromHex("#FF1976D2") }, { "soft_red", Color.FromHex("#FFC62828") }, { "soft_blue", Color.FromHex("#FF1565C0") }
        };

        public static void SetTheme(Theme theme)
        {
            CurrentTheme = theme;
            // Overwrites the existing entries instead of clearing the resources first, so
            // non-colour resources such as GridSpace or TimeConversor survive a theme change.
            foreach (var color in theme == Theme.DARK ? Dark : Light)
                Application.Current.Resources[color.Key] = color.Value;
        }

        /// <summary>
        /// Returns Color.Default when the key is absent. The stored value is unboxed to Color, so
        /// the key must name a colour resource and not, for example, the GridSpace thickness.
        /// </summary>
        public static Color LookupColor(string key)
        {
            return Application.Current.Resources.TryGetValue(key, out var color) ? (Color)color : Color.Default;
        }
    }
}
