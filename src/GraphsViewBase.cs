using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Sdmt.Model;
using Sdmt.View.Charts;
using Telerik.Charting;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ChartView;

namespace Sdmt
{
    /// <summary>
    /// What the test graphs and the site graphs share: the rows of a page, the styles of the
    /// points and lines, the lookups from a chart to its page, and the point lists, lines and
    /// marks drawn from a graph definition.
    /// </summary>
    public class GraphsViewBase : UserControl
    {
        protected const int titleRow = 0;
        protected const int chartRow = 1;
        protected const int legendRow = 2;
        protected const double titleOffset = 40;
        protected const double SoilOpacity = 0.5;

        protected Style PlotAreaStyle;
        protected Style DottedLineStyle;
        protected Style ClayPoints;
        protected Style LimePoints;
        protected Style SandPoints;
        protected Style ScrollBarStyle;

        /// <summary>
        /// The grid of the page the element is on: the content of its tab.
        /// </summary>
        protected Grid GetPageGrid(FrameworkElement element)
        {
            for (; element != null; element = element.Parent as FrameworkElement)
            {
                if (element is Grid grid && grid.Parent is TabItem)
                {
                    return grid;
                }
            }
            return null;
        }

        /// <summary>
        /// The name of the page: of the tab the element is on, or of the tab control's selected tab.
        /// </summary>
        protected string GetTabName(FrameworkElement element)
        {
            if (element is TabControl tabControl)
            {
                return (tabControl.SelectedItem as FrameworkElement)?.Name;
            }
            return (GetPageGrid(element)?.Parent as FrameworkElement)?.Name;
        }

        protected void ClearGrid(Grid grid)
        {
            grid.Children.Clear();
        }

        /// <summary>
        /// A page shown again lays its charts out anew.
        /// </summary>
        protected void PageLoaded(object sender, RoutedEventArgs e)
        {
            foreach (RadCartesianChart chart in ((Grid)sender).ChildrenOfType<RadCartesianChart>())
            {
                chart.InvalidateVisual();
                chart.UpdateLayout();
            }
        }

        /// <summary>
        /// The readings that have a value of the field, so markers sit on measured points only.
        /// </summary>
        protected ObservableCollection<DmtElabItem> CreateDmtPointSeries(ObservableCollection<DmtElabItem> items, string field)
        {
            return new ObservableCollection<DmtElabItem>(items.Where(x => HasValue(x, field)));
        }

        /// <summary>
        /// The depths that have a value of the field; the midpoints added across gaps have none.
        /// </summary>
        protected ObservableCollection<ElabTIMainListItem> CreateVxPointSeries(ObservableCollection<ElabTIMainListItem> items, string field)
        {
            return new ObservableCollection<ElabTIMainListItem>(items.Where(x => HasValue(x, field)));
        }

        private static bool HasValue(object item, string field)
        {
            return item.GetType().GetProperty(field)?.GetValue(item) != null;
        }

        /// <summary>
        /// The hydrostatic pore pressure: zero from the ground to the water table, then the
        /// readings' Uo.
        /// </summary>
        protected ObservableCollection<DmtElabItem> CreateUPointSeries(GraphTest test)
        {
            var points = new ObservableCollection<DmtElabItem>
            {
                new DmtElabItem { Depth = 0, Zabs = test.Zabs, Uo = 0 },
            };
            if (test.Zw > 0)
            {
                points.Add(new DmtElabItem { Depth = test.Zw, Zabs = test.Zabs - test.Zw, Uo = 0 });
            }
            foreach (DmtElabItem item in test.DmtItems.Where(x => x.Depth > test.Zw).OrderBy(x => x.Depth))
            {
                points.Add(item);
            }
            return points;
        }

        /// <summary>
        /// The unit weight profile, starting at the ground with the weight of the top layer.
        /// </summary>
        protected ObservableCollection<DmtElabItem> CreateGammaPointSeries(ObservableCollection<DmtElabItem> items, double gammaTop, string gammaType)
        {
            var points = new ObservableCollection<DmtElabItem>();
            DmtElabItem first = items.OrderBy(x => x.Depth).FirstOrDefault();
            if (first != null && first.Depth > 0)
            {
                points.Add(new DmtElabItem { Depth = 0, Zabs = first.Zabs + first.Depth, Gamma = gammaTop });
            }
            foreach (DmtElabItem item in items.Where(x => x.Gamma > 0).OrderBy(x => x.Depth))
            {
                points.Add(item);
            }
            return points;
        }

        /// <summary>
        /// The true interval Vs as steps: each velocity holds from the depth above down to its
        /// own, so the line runs vertically within an interval and jumps between them.
        /// </summary>
        internal IEnumerable createSwaveFootStepSeries(ObservableCollection<ElabTIMainListItem> items, string testName)
        {
            var steps = new ObservableCollection<ElabTIMainListItem>();
            double? top = null;
            foreach (ElabTIMainListItem item in items.OrderBy(x => x.ZRef))
            {
                if (item.VsMedia == null)
                {
                    steps.Add(item);
                    top = null;
                    continue;
                }
                double from = top ?? item.ZRef - Constants.DefaultSSensDistance;
                var start = item.ShallowCopy(item);
                start.ZRef = from;
                start.Zabs = item.Zabs + (item.ZRef - from);
                steps.Add(start);
                steps.Add(item);
                top = item.ZRef;
            }
            return steps;
        }

        /// <summary>
        /// The lines of the graph definition, and its water table mark.
        /// </summary>
        protected void AddAnnotations(RadCartesianChart chart, GraphDefinition box, GraphTest test)
        {
            foreach (AnnotationLineDefinition line in box.HorizontalLines)
            {
                AddLine(chart, line, true);
            }
            foreach (AnnotationLineDefinition line in box.VerticalLines)
            {
                AddLine(chart, line, false);
            }
            if (box.ShowWaterMark && test != null && test.Zw > 0)
            {
                bool abs = (chart.Tag as ChartTag)?.AbsAxis ?? false;
                Box.AddHorizontalLine(chart, new AnnotationLineDefinition { Value = abs ? test.Zabs - test.Zw : test.Zw, Width = 1.5, LineType = 1, Brush = Brushes.Blue });
            }
        }

        private static void AddLine(RadCartesianChart chart, AnnotationLineDefinition line, bool horizontal)
        {
            if (line.From == null && line.To == null)
            {
                if (horizontal) Box.AddHorizontalLine(chart, line); else Box.AddVerticalLine(chart, line);
                return;
            }
            chart.Annotations.Add(new CartesianCustomLineAnnotation
            {
                HorizontalFrom = horizontal ? line.From : line.Value,
                HorizontalTo = horizontal ? line.To : line.Value,
                VerticalFrom = horizontal ? line.Value : line.From,
                VerticalTo = horizontal ? line.Value : line.To,
                Stroke = line.Brush ?? Brushes.Black,
                StrokeThickness = line.Width,
                ZIndex = 2000,
            });
        }

        /// <summary>
        /// What a few graphs add to their definition: the soil class labels of the material index
        /// and the range of the pore pressure index.
        /// </summary>
        protected void AddSpecialFeatures(RadCartesianChart chart, GraphDefinition box)
        {
            switch (box.Id)
            {
                case "Id":
                    Box.AddAnnotation(chart, (chart.Tag as ChartTag)?.AbsAxis);
                    break;
                case "Ud":
                    Box.CompleteUd(chart, (chart.Tag as ChartTag)?.AbsAxis ?? false);
                    break;
            }
        }

        /// <summary>
        /// Keeps the chart's watermark in the middle of its horizontal range.
        /// </summary>
        protected void CenterWatermark(object sender, NumericalRangeChangedEventArgs e)
        {
            if ((sender as Axis)?.Chart is RadCartesianChart chart)
            {
                foreach (CartesianCustomAnnotation mark in chart.Annotations.OfType<CartesianCustomAnnotation>().Where(x => (x.Tag as string) == "Watermark"))
                {
                    mark.HorizontalValue = (e.NewRange.Minimum + e.NewRange.Maximum) / 2;
                }
            }
        }
    }
}
