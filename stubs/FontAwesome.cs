// Stand-in for FontAwesome.WPF: the icons the program asks for, drawn as a similar Unicode
// character instead of the FontAwesome glyph.
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace FontAwesome.WPF
{
    public enum FontAwesomeIcon
    {
        ArrowLeft,
        ArrowRight,
        ArrowsAlt,
        Plus,
        Times,
    }

    /// <summary>
    /// A static class here; in FontAwesome.WPF, ImageAwesome is an Image control that also offers
    /// this method.
    /// </summary>
    public static class ImageAwesome
    {
        public static ImageSource CreateImageSource(FontAwesomeIcon icon, Brush foregroundBrush, double emSize = 100)
        {
            string glyph = icon switch
            {
                FontAwesomeIcon.ArrowLeft => "\u2190",
                FontAwesomeIcon.ArrowRight => "\u2192",
                FontAwesomeIcon.ArrowsAlt => "\u2725",
                FontAwesomeIcon.Plus => "+",
                _ => "\u00D7",
            };
            var text = new FormattedText(glyph, CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
                new Typeface("Segoe UI Symbol"), emSize, foregroundBrush, 1.0);
            return new DrawingImage(new GeometryDrawing(foregroundBrush, null, text.BuildGeometry(new Point(0, 0))));
        }
    }
}
