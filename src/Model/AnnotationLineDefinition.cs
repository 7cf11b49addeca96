/*
 * Plain settings for one chart annotation line: its kind, value, width, optional From and To span,
 * and brush.
 */
using System.Windows.Media;

namespace Sdmt.Model
{
    public class AnnotationLineDefinition
    {
        public int LineType { get; set; }

        public double Value { get; set; }

        public double Width { get; set; }

        public double? From { get; set; }

        public double? To { get; set; }

        public Brush Brush { get; set; }
    }
}
