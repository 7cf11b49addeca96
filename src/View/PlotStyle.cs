/*
 * Plain data holders for plot appearance. PlotStyle carries a plot type, dot size and line
 * thickness, and DroppedText carries the same three plus text, a column, a color string and
 * display flags.
 */
using System.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Documents.Spreadsheet.FormatProviders.OpenXml.Xlsx;
using Telerik.Windows.Documents.Spreadsheet.Model;

namespace Sdmt.View
{
    public class PlotStyle
    {
        public int PlotType { get; set; }
        public int DotSize { get; set; }
        public int LineThickness { get; set; }
    }

    /// <summary>
    /// Repeats the three PlotStyle values as its own properties rather than holding a PlotStyle, so
    /// the two objects are set separately.
    /// </summary>
    public class DroppedText
    {
        public string PlotText { get; set; }
        public int col { get; set; }
        public bool isSelected { get; set; }

        public bool ShowWaterMark { get;set; }
        public bool InReport { get; set; }
        public bool ColorPoints { get; set; }

        public int PlotType { get; set; }
        public int DotSize { get; set; }
        public int LineThickness { get; set; }
        public string PlotColor { get; set; }
    }
}
