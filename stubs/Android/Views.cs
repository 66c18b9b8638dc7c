// Stands in for the Android binding's Android.Views, Android.Util, Android.Widget, Android.Graphics
// and Android.Webkit: views that keep their properties, a 6-inch 1080x2340 screen at density 2.75,
// and the WebView cookie store.
using System.Net;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Android.Views
{
    /// <summary>
    /// Views and display types that only store what they are given, with fixed screen metrics and
    /// one process-wide cookie store.
    /// </summary>
    public class View
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public Resources Resources => Context.Resources;

        public Drawable Background { get; set; }

        public ColorStateList BackgroundTintList { get; set; }

        public int MinimumWidth { get; private set; }

        public int MinimumHeight { get; private set; }

        public void SetMinimumWidth(int minWidth)
        {
            MinimumWidth = minWidth;
        }

        public void SetMinimumHeight(int minHeight)
        {
            MinimumHeight = minHeight;
        }
    }

    public interface IWindowManager
    {
        Display DefaultDisplay { get; }
    }

    class WindowManager : IWindowManager
    {
        public Display DefaultDisplay { get; } = new Display();
    }

    public class Display
    {
        public void GetMetrics(Util.DisplayMetrics outMetrics)
        {
            outMetrics.WidthPixels = 1080;
            outMetrics.HeightPixels = 2340;
            outMetrics.Density = 2.75f;
            outMetrics.DensityDpi = 440;
        }
    }
}

namespace Android.Util
{
    public class DisplayMetrics
    {
        public int WidthPixels { get; set; }

        public int HeightPixels { get; set; }

        public float Density { get; set; }

        public int DensityDpi { get; set; }
    }
}

namespace Android.Widget
{
    public class EditText : Views.View
    {
        public EditText(Context context) : base(context)
        {
            Background = new Drawable();
        }
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int r, int g, int b, int a)
        {
            R = (byte)r;
            G = (byte)g;
            B = (byte)b;
            A = (byte)a;
        }

        public byte R { get; }

        public byte G { get; }

        public byte B { get; }

        public byte A { get; }

        public static Color Blue => new Color(0, 0, 255, 255);
    }

    public class PorterDuff
    {
        public enum Mode
        {
            SrcAtop = 9
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable
    {
        /// <summary>
        /// Empty in this stub, so no tint reaches the drawable, unlike Android, which applies the
        /// filter when the drawable is drawn.
        /// </summary>
        public void SetColorFilter(Color color, PorterDuff.Mode mode)
        {
        }
    }
}

namespace Android.Webkit
{
    public class CookieManager
    {
        public static CookieManager Instance { get; } = new CookieManager();

        /// <summary>The cookies the web views send and keep.</summary>
        public CookieContainer Cookies { get; private set; } = new CookieContainer();

        public void RemoveAllCookie()
        {
            Cookies = new CookieContainer();
        }

        public void RemoveSessionCookie()
        {
            foreach (Cookie cookie in Cookies.GetAllCookies())
            {
                if (cookie.Expires == default)
                {
                    cookie.Expired = true;
                }
            }
        }
    }
}
