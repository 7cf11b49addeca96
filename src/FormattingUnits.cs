/*
 * Shared, read-only lookups for drawing. TestColor gives twelve brushes, both by name and by index
 * through Palette. SoilDescription and SoilColor use matching property names, so a soil class's
 * label and brush can be looked up side by side, and SoilItem holds one such label and brush pair
 * for display. Most of the brushes are built from fixed ARGB values; the rest reuse the shared WPF
 * Brushes instances.
 */
using System.Windows.Media;

namespace Sdmt
{
    public sealed class TestColor
    {
        /// <summary>
        /// A public static array, so any code can replace an entry for every later reader; its
        /// indexes 0 to 11 follow the order set in the static constructor.
        /// </summary>
        public static Brush[] Palette = new Brush[12];
        public static SolidColorBrush Blu { get; } = Brushes.Blue;
        public static SolidColorBrush Nero { get; } = Brushes.Black;
        public static SolidColorBrush Rosso { get; } = Brushes.Red;
        public static SolidColorBrush Verde { get; } = new SolidColorBrush(Color.FromArgb(255, 0, 128, 0));
        public static SolidColorBrush Viola { get; } = new SolidColorBrush(Color.FromArgb(255, 112, 48, 160));
        public static SolidColorBrush Marrone { get; } = new SolidColorBrush(Color.FromArgb(255, 192, 0, 0));
        public static SolidColorBrush Fucsia { get; } = new SolidColorBrush(Color.FromArgb(255, 255, 0, 255));
        public static SolidColorBrush Grigio { get; } = new SolidColorBrush(Color.FromArgb(255, 128, 128, 128));
        public static SolidColorBrush Arancione { get; } = new SolidColorBrush(Color.FromArgb(255, 207, 108, 10));
        public static SolidColorBrush Petrolio { get; } = new SolidColorBrush(Color.FromArgb(255, 33, 88, 104));
        public static SolidColorBrush MarroneChiaro { get; } = new SolidColorBrush(Color.FromArgb(255, 148, 138, 84));
        public static SolidColorBrush Beige { get; } = new SolidColorBrush(Color.FromArgb(255, 204, 153, 0));
        /// <summary>
        /// Static property initializers run before this body, so each named brush already exists
        /// when it is copied into Palette and no slot is left null.
        /// </summary>
        static TestColor()
        {
            Palette[0] = Blu;
            Palette[1] = Nero;
            Palette[2] = Rosso;
            Palette[3] = Verde;
            Palette[4] = Viola;
            Palette[5] = Marrone;
            Palette[6] = Fucsia;
            Palette[7] = Grigio;
            Palette[8] = Arancione;
            Palette[9] = Petrolio;
            Palette[10] = MarroneChiaro;
            Palette[11] = Beige;
        }
    }

    public sealed class SoilDescription
    {
        /// <summary>
        /// Each label is read from the Properties.Testi resources on every access, so it follows
        /// the resource culture in effect at that moment.
        /// </summary>
        public static string Argilla { get { return Properties.Testi.Argilla; } }
        public static string ArgLim { get { return Properties.Testi.ArgLim; } }
        public static string LimoArg { get { return Properties.Testi.LimoArg; } }
        public static string Limo { get { return Properties.Testi.Limo; } }
        public static string LimoSab { get { return Properties.Testi.LimoSab; } }
        public static string SabbiaLim { get { return Properties.Testi.SabbiaLim; } }
        public static string Sabbia { get { return Properties.Testi.Sabbia; } }
        public static string FangoTorba { get { return Properties.Testi.FangoTorba; } }
        public static string Fango { get { return Properties.Testi.Fango; } }
        /// <summary>
        /// Unlike the others, this label is fixed to an empty string and does not come from the
        /// resources.
        /// </summary>
        public static string NicheSilts { get { return string.Empty; } }
    }

    /// <summary>
    /// One brush per soil class, with the same names as SoilDescription; a label and its color are
    /// paired by using the same property name in both classes.
    /// </summary>
    public sealed class SoilColor
    {
        public static SolidColorBrush Argilla { get; } = new SolidColorBrush(Color.FromArgb(255, 28, 55, 97));
        public static SolidColorBrush ArgLim { get; } = new SolidColorBrush(Color.FromArgb(255, 5, 129, 129));
        public static SolidColorBrush LimoArg { get; } = new SolidColorBrush(Color.FromArgb(255, 5, 103, 51));
        public static SolidColorBrush Limo { get; } = new SolidColorBrush(Color.FromArgb(255, 9, 140, 56));
        public static SolidColorBrush LimoSab { get; } = new SolidColorBrush(Color.FromArgb(255, 103, 154, 47));
        public static SolidColorBrush SabbiaLim { get; } = new SolidColorBrush(Color.FromArgb(255, 154, 154, 30));
        public static SolidColorBrush Sabbia { get; } = new SolidColorBrush(Color.FromArgb(255, 234, 201, 0));
        /// <summary>
        /// Has no label of the same name in SoilDescription, so a name-based pairing finds no
        /// description for it.
        /// </summary>
        public static SolidColorBrush SabbiaScura { get; } = new SolidColorBrush(Color.FromArgb(255, 234, 191, 0));
        public static SolidColorBrush FangoTorba { get; } = new SolidColorBrush(Color.FromArgb(255, 192, 23, 24));
        public static SolidColorBrush Fango { get; } = new SolidColorBrush(Color.FromArgb(255, 153, 25, 21));
        /// <summary>
        /// Reuses the shared Brushes.White instance instead of creating a new brush.
        /// </summary>
        public static SolidColorBrush NicheSilts { get; } = Brushes.White;
    }

    /// <summary>
    /// Holds one label and brush pair; both properties are settable and start as null.
    /// </summary>
    public class SoilItem
    {
        public string Description { get; set; }
        public Brush Color { get; set; }
    }
}
