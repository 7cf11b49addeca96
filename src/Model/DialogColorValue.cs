/*
 * Plain data describing how one test is plotted: its name and code, colour, dot size, line
 * thickness, plot type, and the selection, single-plot and overlay flags.
 */
using System.Windows.Media;

namespace Sdmt.Model {
    public class DialogColorValue {

        public string TestName { get; set; }
        public string TestCode { get; set; }
        /// <summary>
        /// This is a WPF colour; StringColor is a separate value and nothing here keeps the two in
        /// step.
        /// </summary>
        public Color ColorValue { get; set; }
        public string StringColor { get; set; }
        public string Title { get; set; }
        public int DotSize { get; set; }
        public int LineTickness { get; set; }
        public int PlotType { get; set; }
        public bool IsSelect { get; set; }
        public bool IsSinglePlot { get; set; }
        public bool IsOverlayPlot { get; set; }
        public string Param { get; set; }
    }
}
