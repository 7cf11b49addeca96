/*
 * Builds Telerik scatter-line series that draw the test's gamma values against depth as a stepped
 * profile. The profile runs from the surface down through each change in value. GammaVs first
 * rebuilds GraphTest.DmtItems from the GammaVs list and then runs the same profile building as
 * Gamma, which reads DmtItems as it stands. Both methods set the shared abs field, widen
 * MainViewModel's MinGamma and MaxGamma axis bounds to fit the data, and style the series with the
 * Colore colour. When no points exist, they fall back to an invisible placeholder series instead.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Sdmt.BusinessObjects;
using Sdmt.Model;
using Sdmt.ViewModel;
using Telerik.Windows.Controls.ChartView;

namespace Sdmt.View.Charts
{
    public partial class Series
    {
        /// <summary>
        /// Replaces GraphTest.DmtItems with depth and gamma pairs from GammaVs.GammaList, so any
        /// earlier contents are dropped before the profile is built. Unlike Gamma, it adds no
        /// stroke thickness setter to the style.
        /// </summary>
        internal ScatterLineSeries GammaVs(bool? newAbs)
        {
            // A non-positive or missing graph setting gives 0 here, whereas Gamma falls back to 2.
            int linethickness = graph != null && graph.LineThickness > 0 ? graph.LineThickness : 0;
            int dotsize = graph != null && graph.DotSize > 0 ? graph.DotSize : 0;
            // In overlay mode, the shared overlay style overrides the per-graph thickness and dot
            // size.
            if (MainViewModel.IsOverlay && MainViewModel.OverlayPlotStyle != null)
            {
                linethickness = MainViewModel.OverlayPlotStyle.LineThickness;
                dotsize = MainViewModel.OverlayPlotStyle.DotSize;
            }

            var CasingData = new ObservableCollection<DmtElabItem>();
            var sxGraphOptions = ReportDataSource.LoadGraphOptions();
            // A null argument means use the saved ShowZabs option, so the caller can either force
            // or defer the choice between absolute elevation and depth.
            abs = (newAbs == null) ? sxGraphOptions.ShowZabs : newAbs;
            VAxisInit(newAbs);

            GraphsViewModel.GraphTest.DmtItems = new ObservableCollection<DmtElabItem>();
            foreach (var item in GraphsViewModel.GraphTest.GammaVs.GammaList)
            {
                var iter = new DmtElabItem() { Depth = item.Depth, Gamma = item.Gamma };
                GraphsViewModel.GraphTest.DmtItems.Add(iter);
            }

            double? oldGam = null;
            double? oldbelowGam = null;
            var gammaSeries = new Telerik.Windows.Controls.ChartView.ScatterLineSeries();

            var isSimOrBg = ReportDataSource.CurrentTest.StrGamma;

            // Picks the first item with positive gamma. Zero or negative leading items do not
            // count as the start of the log.
            var first = GraphsViewModel.GraphTest.DmtItems.FirstOrDefault(x => x.Gamma > 0);
            if (first != null && first.Depth > 0)
            {
                var i_top = first.ShallowCopy(first);
                // Extends the profile up to the surface at depth 0. Zabs is raised by the same
                // depth, so an item at depth 2.5 with Zabs 97.5 gives a top point at depth 0 with
                // Zabs 100.
                i_top.Zabs = first.Zabs + first.Depth;
                i_top.Depth = 0;
                // Unless StrGamma is "Custom", both top points take GammaTop, so the interval
                // above the first reading shows that value instead of the reading itself.
                if (isSimOrBg != "Custom") { i_top.Gamma = GraphsViewModel.GraphTest.ElabDmt.GammaTop; }
                CasingData.Add(i_top);

                var curr = first.ShallowCopy(first);
                if (isSimOrBg != "Custom") { curr.Gamma = GraphsViewModel.GraphTest.ElabDmt.GammaTop; }
                CasingData.Add(curr);
                // Seeding oldbelowGam lets the loop compare its first item against the top value.
                oldbelowGam = curr.Gamma;
            }

            int count = GraphsViewModel.GraphTest.DmtItems.Count;

            for (int i = 0; i < count; i++)
            {
                // A zero gamma keeps the previous value, so gaps of zeros neither create a step
                // nor drop the line to 0.
                if (GraphsViewModel.GraphTest.DmtItems[i].Gamma != 0) { oldbelowGam = GraphsViewModel.GraphTest.DmtItems[i].Gamma; }
                // A point is emitted only where the carried value changes, plus always the final
                // item so the line reaches the bottom. For example, gammas 50, 50, 80 at depths 1,
                // 2, 3 emit the items at depths 1 and 3, and skip depth 2.
                if ((oldbelowGam.HasValue && oldbelowGam != oldGam) || i == GraphsViewModel.GraphTest.DmtItems.Count - 1)
                {
                    // No bridge point is added before the very first emitted item, because there
                    // is no earlier step to close.
                    if (oldGam != null)
                    {
                        first = GraphsViewModel.GraphTest.DmtItems[i].ShallowCopy(CasingData[CasingData.Count - 1]);
                        // The bridge point sits 0.001 above the new item, with Zabs moved 0.001
                        // the other way, so the change in value is drawn as a near-level jump at
                        // that depth rather than a slanted line.
                        first.Depth = GraphsViewModel.GraphTest.DmtItems[i].Depth - 0.001;
                        first.Zabs = GraphsViewModel.GraphTest.DmtItems[i].Zabs + 0.001;
                        CasingData.Add(first);
                    }
                    CasingData.Add(GraphsViewModel.GraphTest.DmtItems[i].ShallowCopy(GraphsViewModel.GraphTest.DmtItems[i]));
                    oldGam = oldbelowGam;
                }
            }

            double? max = null, min = null;

            if (CasingData.Count > 0)
            {
                max = CasingData.Max(x => x.Gamma);
                min = CasingData.Min(x => x.Gamma);
            }

            // Rounds the maximum up to the next multiple of 10. 43 becomes 50, and an exact
            // multiple is pushed one more step, so 50 becomes 55 and then 60, leaving headroom.
            if (max != null && max > MainViewModel.MaxGamma)
            {
                double calc = (Math.Ceiling((double)max / 10) * 10);
                if (calc == max) { calc = calc + (calc * (double)0.1); calc = (Math.Ceiling(calc / 10) * 10); }
                MainViewModel.MaxGamma = calc;
            }

            if (min != null && min < MainViewModel.MinGamma)
            {
                // Rounds the minimum down to a multiple of 10, so 17 becomes 10 and -3 becomes
                // -10.
                MainViewModel.MinGamma = Math.Floor((double)min / 10) * 10;
            }

            foreach (var item in CasingData)
            {
                double plotZ = item.Depth;
                // The vertical value follows the abs setting chosen above: Zabs when it is true,
                // depth otherwise.
                if (abs == true) { plotZ = item.Zabs; }
                gammaSeries.DataPoints.Add(new Telerik.Charting.ScatterDataPoint { XValue = item.Gamma, YValue = plotZ });
            }

            Style myStyle = new Style(typeof(ScatterLineSeries));

            // An empty series still gets two zero points with a transparent stroke, so the chart
            // keeps a series object while drawing nothing visible.
            if (gammaSeries.DataPoints.Count == 0)
            {
                gammaSeries.DataPoints.Add(new Telerik.Charting.ScatterDataPoint { XValue = 0, YValue = 0 });
                gammaSeries.DataPoints.Add(new Telerik.Charting.ScatterDataPoint { XValue = 0, YValue = 0 });
                myStyle.Setters.Add(new Setter { Property = ScatterLineSeries.StrokeProperty, Value = System.Windows.Media.Brushes.Transparent });
                var xAxisConfig = CustomTabDefault.GetXAxis("Gamma", null);
                // Configured no-value bounds are used only when both are present. Otherwise the
                // range starts at 0 and is at least 5 wide.
                if (xAxisConfig != null && xAxisConfig.XMaxNoValue != null && xAxisConfig.XMinNoValue != null)
                {
                    MainViewModel.MinGamma = xAxisConfig.XMinNoValue.Value;
                    MainViewModel.MaxGamma = xAxisConfig.XMaxNoValue.Value;
                }
                else
                {
                    MainViewModel.MinGamma = 0;
                    MainViewModel.MaxGamma = MainViewModel.MaxGamma < 5 ? 5 : MainViewModel.MaxGamma;
                }
            }
            else
            {
                // Colore is parsed as a colour string and cast to a solid brush. This path is used
                // only when real points exist.
                SolidColorBrush solidColorBrush = (SolidColorBrush)new BrushConverter().ConvertFrom(Colore);
                myStyle.Setters.Add(new Setter { Property = ScatterLineSeries.StrokeProperty, Value = solidColorBrush });
            }

            gammaSeries.Style = myStyle;
            return gammaSeries;
        }

        /// <summary>
        /// Builds the same stepped profile as GammaVs directly from the current DmtItems, which it
        /// leaves unchanged, and additionally applies a stroke thickness.
        /// </summary>
        internal ScatterLineSeries Gamma(bool? newAbs)
        {
            var CasingData = new ObservableCollection<DmtElabItem>();
            var sxGraphOptions = ReportDataSource.LoadGraphOptions();
            abs = (newAbs == null) ? sxGraphOptions.ShowZabs : newAbs;
            VAxisInit(newAbs);
            double? oldGam = null;
            double? oldbelowGam = null;
            var gammaSeries = new Telerik.Windows.Controls.ChartView.ScatterLineSeries();

            var isSimOrBg = ReportDataSource.CurrentTest.StrGamma;
            var first = GraphsViewModel.GraphTest.DmtItems.FirstOrDefault(x => x.Gamma > 0);
            // Defaults to a thickness of 2 when no positive graph thickness is set. The overlay
            // style below can still override it.
            int linethickness = 2;
            if (graph != null && graph.LineThickness > 0) linethickness = graph.LineThickness;

            int dotsize = graph != null && graph.DotSize > 0 ? graph.DotSize : 0;

            if (MainViewModel.IsOverlay && MainViewModel.OverlayPlotStyle != null)
            {
                linethickness = MainViewModel.OverlayPlotStyle.LineThickness;
                dotsize = MainViewModel.OverlayPlotStyle.DotSize;
            }

            // Same surface extension as in GammaVs: a depth 0 point and a point at the first
            // reading, both set to GammaTop unless StrGamma is "Custom".
            if (first != null && first.Depth > 0)
            {
                var i_top = first.ShallowCopy(first);
                i_top.Zabs = first.Zabs + first.Depth;
                i_top.Depth = 0;
                if (isSimOrBg != "Custom") { i_top.Gamma = GraphsViewModel.GraphTest.ElabDmt.GammaTop; }
                CasingData.Add(i_top);

                var curr = first.ShallowCopy(first);
                if (isSimOrBg != "Custom") { curr.Gamma = GraphsViewModel.GraphTest.ElabDmt.GammaTop; }
                CasingData.Add(curr);
                oldbelowGam = curr.Gamma;
            }

            int count = GraphsViewModel.GraphTest.DmtItems.Count;
            for (int i = 0; i < count; i++)
            {
                // Zero readings carry the last non-zero value forward, so only real changes create
                // steps.
                if (GraphsViewModel.GraphTest.DmtItems[i].Gamma != 0) { oldbelowGam = GraphsViewModel.GraphTest.DmtItems[i].Gamma; }
                if ((oldbelowGam.HasValue && oldbelowGam != oldGam) || i == GraphsViewModel.GraphTest.DmtItems.Count - 1)
                {
                    // Bridge point 0.001 above the changed item, skipped before the first emitted
                    // point.
                    if (oldGam != null)
                    {
                        first = GraphsViewModel.GraphTest.DmtItems[i].ShallowCopy(CasingData[CasingData.Count - 1]);

                        first.Depth = GraphsViewModel.GraphTest.DmtItems[i].Depth - 0.001;
                        first.Zabs = GraphsViewModel.GraphTest.DmtItems[i].Zabs + 0.001;

                        CasingData.Add(first);
                    }
                    CasingData.Add(GraphsViewModel.GraphTest.DmtItems[i].ShallowCopy(GraphsViewModel.GraphTest.DmtItems[i]));
                    oldGam = oldbelowGam;
                }
            }
            double? max = null, min = null;
            // With no casing points, max and min stay null and neither axis bound is touched by
            // the widening below.
            if (CasingData.Count > 0)
            {
                max = CasingData.Max(x => x.Gamma);
                min = CasingData.Min(x => x.Gamma);
            }

            // The axis range only ever widens. MaxGamma goes up and MinGamma goes down to a floored
            // multiple of 10, so values left by earlier series stay in place unless this data
            // exceeds them.
            if (max != null && max > MainViewModel.MaxGamma)
            {
                double calc = (Math.Ceiling((double)max / 10) * 10);
                if (calc == max) { calc = calc + (calc * (double)0.1); calc = (Math.Ceiling(calc / 10) * 10); }
                MainViewModel.MaxGamma = calc;
            }
            if (min != null && min < MainViewModel.MinGamma)
            {
                MainViewModel.MinGamma = Math.Floor((double)min / 10) * 10;
            }

            // Each casing point becomes one chart point, with gamma on X and depth or Zabs on Y.
            foreach (var item in CasingData)
            {
                double plotZ = item.Depth;
                if (abs == true) { plotZ = item.Zabs; }
                gammaSeries.DataPoints.Add(new Telerik.Charting.ScatterDataPoint { XValue = item.Gamma, YValue = plotZ });
            }

            Style myStyle = new Style(typeof(ScatterLineSeries));

            // Placeholder for empty data: two zero points drawn transparent, with axis bounds
            // taken from the configured no-value limits or from 0 up to at least 5.
            if (gammaSeries.DataPoints.Count == 0)
            {
                gammaSeries.DataPoints.Add(new Telerik.Charting.ScatterDataPoint { XValue = 0, YValue = 0 });
                gammaSeries.DataPoints.Add(new Telerik.Charting.ScatterDataPoint { XValue = 0, YValue = 0 });
                myStyle.Setters.Add(new Setter { Property = ScatterLineSeries.StrokeProperty, Value = System.Windows.Media.Brushes.Transparent });

                var xAxisConfig = CustomTabDefault.GetXAxis("Gamma", null);
                if (xAxisConfig != null && xAxisConfig.XMaxNoValue != null && xAxisConfig.XMinNoValue != null)
                {
                    MainViewModel.MinGamma = xAxisConfig.XMinNoValue.Value;
                    MainViewModel.MaxGamma = xAxisConfig.XMaxNoValue.Value;
                }
                else
                {
                    MainViewModel.MinGamma = 0;
                    MainViewModel.MaxGamma = MainViewModel.MaxGamma < 5 ? 5 : MainViewModel.MaxGamma;
                }

            }
            else
            {
                SolidColorBrush solidColorBrush = (SolidColorBrush)new BrushConverter().ConvertFrom(Colore);
                myStyle.Setters.Add(new Setter { Property = ScatterLineSeries.StrokeProperty, Value = solidColorBrush });

            }
            // Thickness is applied in both the empty and the drawn case, and it comes after the
            // stroke setter chosen above.
            myStyle.Setters.Add(new Setter { Property = ScatterLineSeries.StrokeThicknessProperty, Value = (double)linethickness });

            gammaSeries.Style = myStyle;

            return gammaSeries;
        }
    }
}
