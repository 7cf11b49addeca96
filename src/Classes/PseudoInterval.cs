/*
 * Small data and message classes for the pseudo-interval charts: per-depth rows with upper and
 * lower sensor values and their averages, G0 and Rho points, a savable plot style, refresh and
 * tab-site messages, a chart paired with a series, and the per-depth status list that PiElabVs
 * loads for each sensor. PlotStyle is the only class with behaviour.
 */
using System.Collections.Generic;

namespace Sdmt.Classes
{
    public class PIGraphVp
    {
        public double Z { get; set; }
        public double Zlow { get; set; }
        public double Zabs { get; set; }
        public double? VxUpper { get; set; }
        public double? VxLower { get; set; }
        public double? VsMedia { get; set; }
        public double? Rho { get; set; }
    }
    public class PIGraphVx
    {
        public double Z { get; set; }
        public double Zlow { get; set; }
        public double Zabs { get; set; }
        public double? VxUpper { get; set; }
        public double? VxLower { get; set; }
        public double? VsAvg { get; set; }
        public double? RhoAvg { get; set; }
        public double? G0Avg { get; set; }
        /// <summary>
        /// Per-depth lists kept beside the single averaged G0Avg and RhoAvg values.
        /// </summary>
        public List<G0Item> G0s { get; set; }
        public List<RhoItem> Rhos { get; set; }
    }
    public class G0Item
    {
        public double Z { get; set; }
        public double Zabs { get; set; }
        public double? G0 { get; set; }
    }
    public class RhoItem
    {
        public double Z { get; set; }
        public double Zabs { get; set; }
        public double? Rho { get; set; }
    }
    public class PlotStyle
    {
        public string ConfigurationsName { get; set; }
        public int PlotType { get; set; }
        public int DotSize { get; set; }
        public int LineThickness { get; set; }
        public string PlotColor { get; set; }
        /// <summary>
        /// Saves only when plot type, dot size and line thickness are all non-zero; a zero in any
        /// of them skips the save. ConfigurationsName and PlotColor are not passed on.
        /// </summary>
        internal void SavePlotStyle()
        {
            if (PlotType == 0 || DotSize == 0 || LineThickness == 0)
                return;

            Model.CustomTabDefault.SavePlotStyle(PlotType, DotSize, LineThickness);
        }
    }
    public class RefreshPlots
    {
        public string PlotType { get; set; }
    }

    public class RefreshTabSiteMessage
    {
        public string Content { get; set; }
    }
    public class SerieList
    {
        public Telerik.Windows.Controls.RadCartesianChart chart { get; set; }
        public Sdmt.View.Charts.Series Serie { get; set; }
    }
    public class StatusSismo
    {
        public int Status { get; set; }
        public double Zref { get; set; }
    }
}
