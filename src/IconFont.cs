/*
 * Defines a fixed catalogue of icons for the app's Xamarin.Forms UI: one image file name and a set
 * of FontImageSource objects, each drawing a single glyph from the font family named
 * "FontAwesome". Every icon is a static field built by an object initializer. All of them are
 * created together, once, before the class is first used. Every page or control that reads a field
 * gets that same instance. Most entries share one pattern, white at size 20, and the rest vary
 * only in Color or Size, or leave Color unset; no method, state or call order ties the fields
 * together.
 */
namespace RennoTo
{
    /// <summary>
    /// The fields are public and not readonly, so any caller can replace one with a different
    /// FontImageSource. Because each field holds a reference to one shared object, setting a
    /// property such as Color or Size through it changes that icon wherever the object is shown. To
    /// get a restyled variant without touching other users, construct a new FontImageSource with
    /// the same FontFamily and Glyph.
    /// </summary>
    public static class IconFont
    {
        /// <summary>
        /// A plain file name rather than a font glyph; as a const, its value is copied into each
        /// caller at compile time, so a change reaches only code compiled against the new value.
        /// </summary>
        public const string Logo = "logo_t.png";
        /// <summary>
        /// Glyph holds one character whose code point lies in the Unicode private use area, so it
        /// draws the intended symbol only when FontFamily resolves, on each platform, to the font
        /// that defines that code point. This entry sets the pattern most fields follow: White,
        /// size 20.
        /// </summary>
        public static Xamarin.Forms.FontImageSource PlaneArrival = new Xamarin.Forms.FontImageSource
        {
            FontFamily = "FontAwesome",
            Color = Xamarin.Forms.Color.White,
            Size = 20,
            Glyph = "\uf5af",
        };

        /// <summary>
        /// Differs from PlaneArrival only in Glyph; because they are separate instances, one can be
        /// recoloured without affecting the other.
        /// </summary>
        public static Xamarin.Forms.FontImageSource PlaneDeparture = new Xamarin.Forms.FontImageSource
        {
            FontFamily = "FontAwesome",
            Color = Xamarin.Forms.Color.White,
            Size = 20,
            Glyph = "\uf5b0",
        };

        /// <summary>
        /// GlobeAmericas, GlobeAsia and GlobeEurope use three separate code points with identical
        /// styling, and Globe further down uses yet another.
        /// </summary>
        public static Xamarin.Forms.FontImageSource GlobeAmericas = new Xamarin.Forms.FontImageSource
        {
            FontFamily = "FontAwesome",
            Color = Xamarin.Forms.Color.White,
            Size = 20,
            Glyph = "\uf57d",
        };

        public static Xamarin.Forms.FontImageSource GlobeAsia = new Xamarin.Forms.FontImageSource
        {
            FontFamily = "FontAwesome",
            Color = Xamarin.Forms.Color.White,
            Size = 20,
            Glyph = "\uf57e",
        };

        public static Xamarin.Forms.FontImageSource GlobeEurope = new Xamarin.Forms.FontImageSource
        {
            FontFamily = "FontAwesome",
            Color = Xamarin.Forms.Color.White,
            Size = 20,
            Glyph = "\uf7a2",
        };

        /// <summary>
        /// Cog and Cogs further down use different glyphs, so swapping one name for the other
        /// changes the symbol drawn, not just its styling.
        /// </summary>
        public static Xamarin.Forms.FontImageSource Cog = new Xamarin.Forms.FontImageSource
        {
            FontFamily = "FontAwesome",
            Color = Xamarin.Forms.Color.White,
            Size = 20,
            Glyph = "\uf013",
        };

        public static Xamarin.Forms.FontImageSource Clock = new Xamarin.Forms.FontImageSource
        {
            FontFamily = "FontAwesome",
            Color = Xamarin.Forms.Color.White,
            Size = 20,
            Glyph = "\uf017",
        };

        /// <summary>
        /// One of two entries drawn in DarkGray at size 22 instead of white at 20, the other being
        /// TruckMoving.
        /// </summary>
        public static Xamarin.Forms.FontImageSource Barcode = new Xamarin.Forms.FontImageSource
        {
            FontFamily = "FontAwesome",
            Color = Xamarin.Forms.Color.DarkGray,
            Size = 22,
            Glyph = "\uf02a",
        };

        /// <summary>
        /// Size 21 rather than 20; Plus uses the same size, while the other white entries range
        /// from 18 to 20.
        /// </summary>
        public static Xamarin.Forms.FontImageSource Bars = new Xamarin.Forms.FontImageSource
        {
            FontFamily = "FontAwesome",
            Color = Xamarin.Forms.Color.White,
            Size = 21,
            Glyph = "\uf0c9",
        };

        /// <summary>
        /// Drawn at 19; ArchiveTB at the end reuses this same Glyph at 24 with no Color, as a
        /// separate instance, so changing one leaves the other untouched.
        /// </summary>
        public static Xamarin.Forms.FontImageSource Archive = new Xamarin.Forms.FontImageSource
        {
            FontFamily = "FontAwesome",
            Color = Xamarin.Forms.Color.White,
            Size = 19,
            Glyph = "\uf187",
        };

        public static Xamarin.Forms.FontImageSource Bug = new Xamarin.Forms.FontImageSource
        {
            FontFamily = "FontAwesome",
            Color = Xamarin.Forms.Color.White,
            Size = 20,
            Glyph = "\uf188",
        };

        public static Xamarin.Forms.FontImageSource Cogs = new Xamarin.Forms.FontImageSource
        {
            FontFamily = "FontAwesome",
            Color = Xamarin.Forms.Color.White,
            Size = 20,
            Glyph = "\uf085",
        };

        /// <summary>
        /// Edit, Archive, Trash and TrashAlt are the four entries set to size 19.
        /// </summary>
        public static Xamarin.Forms.FontImageSource Edit = new Xamarin.Forms.FontImageSource
        {
            FontFamily = "FontAwesome",
            Color = Xamarin.Forms.Color.White,
            Size = 19,
            Glyph = "\uf044",
        };

        /// <summary>
        /// Same Glyph as GlobeTB; the two differ in Color, which GlobeTB does not set, and in Size,
        /// 20 here against 24.
        /// </summary>
        public static Xamarin.Forms.FontImageSource Globe = new Xamarin.Forms.FontImageSource
        {
            FontFamily = "FontAwesome",
            Color = Xamarin.Forms.Color.White,
            Size = 20,
            Glyph = "\uf0ac",
        };

        /// <summary>
        /// The only entry at size 18, the smallest in the class.
        /// </summary>
        public static Xamarin.Forms.FontImageSource Language = new Xamarin.Forms.FontImageSource
        {
            FontFamily = "FontAwesome",
            Color = Xamarin.Forms.Color.White,
            Size = 18,
            Glyph = "\uf1ab",
        };

        public static Xamarin.Forms.FontImageSource Plane = new Xamarin.Forms.FontImageSource
        {
            FontFamily = "FontAwesome",
            Color = Xamarin.Forms.Color.White,
            Size = 20,
            Glyph = "\uf072",
        };

        public static Xamarin.Forms.FontImageSource PlusSquare = new Xamarin.Forms.FontImageSource
        {
            FontFamily = "FontAwesome",
            Color = Xamarin.Forms.Color.White,
            Size = 20,
            Glyph = "\uf0fe",
        };

        /// <summary>
        /// Plus, PlusSquare, PlusCircle and PlusCircleTB use distinct glyphs except the last two,
        /// which share one code point.
        /// </summary>
        public static Xamarin.Forms.FontImageSource Plus = new Xamarin.Forms.FontImageSource
        {
            FontFamily = "FontAwesome",
            Color = Xamarin.Forms.Color.White,
            Size = 21,
            Glyph = "\uf067",
        };

        public static Xamarin.Forms.FontImageSource Search = new Xamarin.Forms.FontImageSource
        {
            FontFamily = "FontAwesome",
            Color = Xamarin.Forms.Color.White,
            Size = 20,
            Glyph = "\uf002",
        };

        /// <summary>
        /// SortAlphaDown through Sort are nine entries with identical styling and nine different
        /// glyphs; in each of the four Down and Up pairs the two code points are adjacent, so a
        /// code point that is off by one can draw the other member of its pair.
        /// </summary>
        public static Xamarin.Forms.FontImageSource SortAlphaDown = new Xamarin.Forms.FontImageSource
        {
            FontFamily = "FontAwesome",
            Color = Xamarin.Forms.Color.White,
            Size = 20,
            Glyph = "\uf15d",
        };

        public static Xamarin.Forms.FontImageSource SortAlphaUp = new Xamarin.Forms.FontImageSource
        {
            FontFamily = "FontAwesome",
            Color = Xamarin.Forms.Color.White,
            Size = 20,
            Glyph = "\uf15e",
        };

        public static Xamarin.Forms.FontImageSource SortAmountDown = new Xamarin.Forms.FontImageSource
        {
            FontFamily = "FontAwesome",
            Color = Xamarin.Forms.Color.White,
            Size = 20,
            Glyph = "\uf160",
        };

        public static Xamarin.Forms.FontImageSource SortAmountUp = new Xamarin.Forms.FontImageSource
        {
            FontFamily = "FontAwesome",
            Color = Xamarin.Forms.Color.White,
            Size = 20,
            Glyph = "\uf161",
        };

        public static Xamarin.Forms.FontImageSource SortDown = new Xamarin.Forms.FontImageSource
        {
            FontFamily = "FontAwesome",
            Color = Xamarin.Forms.Color.White,
            Size = 20,
            Glyph = "\uf0dd",
        };

        public static Xamarin.Forms.FontImageSource SortNumericDown = new Xamarin.Forms.FontImageSource
        {
            FontFamily = "FontAwesome",
            Color = Xamarin.Forms.Color.White,
            Size = 20,
            Glyph = "\uf162",
        };

        public static Xamarin.Forms.FontImageSource SortNumericUp = new Xamarin.Forms.FontImageSource
        {
            FontFamily = "FontAwesome",
            Color = Xamarin.Forms.Color.White,
            Size = 20,
            Glyph = "\uf163",
        };

        public static Xamarin.Forms.FontImageSource SortUp = new Xamarin.Forms.FontImageSource
        {
            FontFamily = "FontAwesome",
            Color = Xamarin.Forms.Color.White,
            Size = 20,
            Glyph = "\uf0de",
        };

        public static Xamarin.Forms.FontImageSource Sort = new Xamarin.Forms.FontImageSource
        {
            FontFamily = "FontAwesome",
            Color = Xamarin.Forms.Color.White,
            Size = 20,
            Glyph = "\uf0dc",
        };

        /// <summary>
        /// SyncAlt and Sync use different glyphs; only Sync's code point is reused, by SyncTB.
        /// </summary>
        public static Xamarin.Forms.FontImageSource SyncAlt = new Xamarin.Forms.FontImageSource
        {
            FontFamily = "FontAwesome",
            Color = Xamarin.Forms.Color.White,
            Size = 20,
            Glyph = "\uf2f1",
        };

        public static Xamarin.Forms.FontImageSource Sync = new Xamarin.Forms.FontImageSource
        {
            FontFamily = "FontAwesome",
            Color = Xamarin.Forms.Color.White,
            Size = 20,
            Glyph = "\uf021",
        };

        /// <summary>
        /// DarkGray at size 22, styled like Barcode rather than like Truck or TruckLoading, which
        /// are white at 20.
        /// </summary>
        public static Xamarin.Forms.FontImageSource TruckMoving = new Xamarin.Forms.FontImageSource
        {
            FontFamily = "FontAwesome",
            Color = Xamarin.Forms.Color.DarkGray,
            Size = 22,
            Glyph = "\uf4df",
        };

        /// <summary>
        /// The only entry in IndianRed; Trash just below uses a different glyph in white, also at
        /// size 19.
        /// </summary>
        public static Xamarin.Forms.FontImageSource TrashAlt = new Xamarin.Forms.FontImageSource
        {
            FontFamily = "FontAwesome",
            Color = Xamarin.Forms.Color.IndianRed,
            Size = 19,
            Glyph = "\uf2ed",
        };

        public static Xamarin.Forms.FontImageSource Trash = new Xamarin.Forms.FontImageSource
        {
            FontFamily = "FontAwesome",
            Color = Xamarin.Forms.Color.White,
            Size = 19,
            Glyph = "\uf1f8",
        };

        public static Xamarin.Forms.FontImageSource TruckLoading = new Xamarin.Forms.FontImageSource
        {
            FontFamily = "FontAwesome",
            Color = Xamarin.Forms.Color.White,
            Size = 20,
            Glyph = "\uf4de",
        };

        /// <summary>
        /// TruckTB reuses this Glyph at size 24 with no Color set.
        /// </summary>
        public static Xamarin.Forms.FontImageSource Truck = new Xamarin.Forms.FontImageSource
        {
            FontFamily = "FontAwesome",
            Color = Xamarin.Forms.Color.White,
            Size = 20,
            Glyph = "\uf0d1",
        };

        public static Xamarin.Forms.FontImageSource InfoCircle = new Xamarin.Forms.FontImageSource
        {
            FontFamily = "FontAwesome",
            Color = Xamarin.Forms.Color.White,
            Size = 20,
            Glyph = "\uf05a",
        };

        /// <summary>
        /// Check and CheckDouble are distinct glyphs with the same styling, not one glyph drawn
        /// twice.
        /// </summary>
        public static Xamarin.Forms.FontImageSource Check = new Xamarin.Forms.FontImageSource
        {
            FontFamily = "FontAwesome",
            Color = Xamarin.Forms.Color.White,
            Size = 20,
            Glyph = "\uf00c",
        };

        public static Xamarin.Forms.FontImageSource CheckDouble = new Xamarin.Forms.FontImageSource
        {
            FontFamily = "FontAwesome",
            Color = Xamarin.Forms.Color.White,
            Size = 20,
            Glyph = "\uf560",
        };

        public static Xamarin.Forms.FontImageSource At = new Xamarin.Forms.FontImageSource
        {
            FontFamily = "FontAwesome",
            Color = Xamarin.Forms.Color.White,
            Size = 20,
            Glyph = "\uf1fa",
        };

        public static Xamarin.Forms.FontImageSource Star = new Xamarin.Forms.FontImageSource
        {
            FontFamily = "FontAwesome",
            Color = Xamarin.Forms.Color.White,
            Size = 20,
            Glyph = "\uf005",
        };

        /// <summary>
        /// Red at size 22, the only entry in that color.
        /// </summary>
        public static Xamarin.Forms.FontImageSource Times = new Xamarin.Forms.FontImageSource
        {
            FontFamily = "FontAwesome",
            Color = Xamarin.Forms.Color.Red,
            Size = 22,
            Glyph = "\uf00d",
        };
        /// <summary>
        /// ShareAltSquare, ShareAlt, ShareSquare and Share are four white size-20 entries with
        /// distinct glyphs.
        /// </summary>
        public static Xamarin.Forms.FontImageSource ShareAltSquare = new Xamarin.Forms.FontImageSource
        {
            FontFamily = "FontAwesome",
            Color = Xamarin.Forms.Color.White,
            Size = 20,
            Glyph = "\uf1e1",
        };

        public static Xamarin.Forms.FontImageSource ShareAlt = new Xamarin.Forms.FontImageSource
        {
            FontFamily = "FontAwesome",
            Color = Xamarin.Forms.Color.White,
            Size = 20,
            Glyph = "\uf1e0",
        };

        public static Xamarin.Forms.FontImageSource ShareSquare = new Xamarin.Forms.FontImageSource
        {
            FontFamily = "FontAwesome",
            Color = Xamarin.Forms.Color.White,
            Size = 20,
            Glyph = "\uf14d",
        };

        public static Xamarin.Forms.FontImageSource Share = new Xamarin.Forms.FontImageSource
        {
            FontFamily = "FontAwesome",
            Color = Xamarin.Forms.Color.White,
            Size = 20,
            Glyph = "\uf064",
        };

        /// <summary>
        /// Much larger than the rest at 46, and the only SandyBrown entry; listing Size before
        /// Color changes nothing, since these initializer assignments are independent of one
        /// another.
        /// </summary>
        public static Xamarin.Forms.FontImageSource PlusCircle = new Xamarin.Forms.FontImageSource
        {
            FontFamily = "FontAwesome",
            Size = 46,
            Color = Xamarin.Forms.Color.SandyBrown,
            Glyph = "\uf055"
        };

        public static Xamarin.Forms.FontImageSource Box = new Xamarin.Forms.FontImageSource
        {
            FontFamily = "FontAwesome",
            Color = Xamarin.Forms.Color.White,
            Size = 20,
            Glyph = "\uf466",
        };

        public static Xamarin.Forms.FontImageSource DollarSign = new Xamarin.Forms.FontImageSource
        {
            FontFamily = "FontAwesome",
            Color = Xamarin.Forms.Color.White,
            Size = 20,
            Glyph = "\uf155",
        };

        /// <summary>
        /// ExclamationCircle, QuestionCircle and InfoCircle above share identical styling and
        /// differ only in Glyph.
        /// </summary>
        public static Xamarin.Forms.FontImageSource ExclamationCircle = new Xamarin.Forms.FontImageSource
        {
            FontFamily = "FontAwesome",
            Color = Xamarin.Forms.Color.White,
            Size = 20,
            Glyph = "\uf06a",
        };

        public static Xamarin.Forms.FontImageSource Inbox = new Xamarin.Forms.FontImageSource
        {
            FontFamily = "FontAwesome",
            Color = Xamarin.Forms.Color.White,
            Size = 20,
            Glyph = "\uf01c",
        };

        public static Xamarin.Forms.FontImageSource Mask = new Xamarin.Forms.FontImageSource
        {
            FontFamily = "FontAwesome",
            Color = Xamarin.Forms.Color.White,
            Size = 20,
            Glyph = "\uf6fa",
        };

        public static Xamarin.Forms.FontImageSource QuestionCircle = new Xamarin.Forms.FontImageSource
        {
            FontFamily = "FontAwesome",
            Color = Xamarin.Forms.Color.White,
            Size = 20,
            Glyph = "\uf059",
        };

        /// <summary>
        /// First of five entries that set no Color, so they keep FontImageSource's default color
        /// rather than white; each reuses the Glyph of a styled entry, here PlusCircle's, at a
        /// different Size, 28 against 46.
        /// </summary>
        public static Xamarin.Forms.FontImageSource PlusCircleTB = new Xamarin.Forms.FontImageSource
        {
            FontFamily = "FontAwesome",
            Size = 28,
            Glyph = "\uf055"
        };

        /// <summary>
        /// Same Glyph as Truck, drawn at 24 instead of 20.
        /// </summary>
        public static Xamarin.Forms.FontImageSource TruckTB = new Xamarin.Forms.FontImageSource
        {
            FontFamily = "FontAwesome",
            Size = 24,
            Glyph = "\uf0d1"
        };

        /// <summary>
        /// Same Glyph as Sync, drawn at 24 instead of 20.
        /// </summary>
        public static Xamarin.Forms.FontImageSource SyncTB = new Xamarin.Forms.FontImageSource
        {
            FontFamily = "FontAwesome",
            Size = 24,
            Glyph = "\uf021"
        };

        /// <summary>
        /// Same Glyph as Globe; sharing a code point does not share the object, so restyling Globe
        /// leaves this one as it is.
        /// </summary>
        public static Xamarin.Forms.FontImageSource GlobeTB = new Xamarin.Forms.FontImageSource
        {
            FontFamily = "FontAwesome",
            Size = 24,
            Glyph = "\uf0ac"
        };

        /// <summary>
        /// Last of the entries without a Color; it mirrors Archive's Glyph at 24 rather than 19.
        /// </summary>
        public static Xamarin.Forms.FontImageSource ArchiveTB = new Xamarin.Forms.FontImageSource
        {
            FontFamily = "FontAwesome",
            Size = 24,
            Glyph = "\uf187"
        };
    }
}
