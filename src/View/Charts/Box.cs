using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Sdmt.BusinessObjects;
using Sdmt.Classes;
using Sdmt.Model;
using Sdmt.Model.Chart;
using Sdmt.Properties;
using Sdmt.ViewModel;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ChartView;

namespace Sdmt.View.Charts
{
    /// <summary>
    /// What the chart windows share: the depth and elevation extents of the tests, the axes and
    /// their steps, the class lines, soil bands and labels, the water table marks, the legends,
    /// the titles and the size of a chart box.
    /// </summary>
    public static class Box
    {
        private const double SoilOpacity = 0.5;
        private static readonly Dictionary<string, GraphsViewModel> depths = new Dictionary<string, GraphsViewModel>();
        private static readonly List<MajorStep> majorSteps = new List<MajorStep>();

        #region Depth extents

        /// <summary>
        /// Forgets the extents read from the tests; with all, also the overlay extents.
        /// </summary>
        public static void ResetChartCache(bool all = false)
        {
            depths.Clear();
            majorSteps.Clear();
            if (all)
            {
                MainViewModel.MaxOverlayDepth = 0;
                MainViewModel.MaxOverlayZabs = 0;
                MainViewModel.Zmax = 0;
            }
        }

        private static GraphsViewModel Extent(Test test)
        {
            if (!depths.TryGetValue(test.FolderName, out GraphsViewModel vm))
            {
                vm = MainViewModel.GetGraphsViewModel(test);
                if (vm == null)
                {
                    vm = new GraphsViewModel();
                    vm.LoadTest(test, true, true);
                }
                depths[test.FolderName] = vm;
            }
            return vm;
        }

        private static List<Test> EnabledTests() => ReportDataSource.GetTests().Where(x => x.IsEnable).ToList();

        /// <summary>
        /// The highest ground elevation among the site's enabled tests.
        /// </summary>
        public static double MaxAbs()
        {
            return EnabledTests().Select(x => x.Zabs).DefaultIfEmpty(0).Max();
        }

        /// <summary>
        /// The deepest point of the tests and their highest ground elevation, kept as the overlay
        /// extents; for a single test also as its own depth for the ticks.
        /// </summary>
        public static void AsyncMaxZabs(List<Test> tests, bool single)
        {
            foreach (Test test in tests.Where(x => x.IsEnable))
            {
                MainViewModel.Zmax = Math.Max(MainViewModel.Zmax, Extent(test).MaxDepth);
                MainViewModel.MaxOverlayZabs = Math.Max(MainViewModel.MaxOverlayZabs, test.Zabs);
            }
            MainViewModel.MaxOverlayDepth = Math.Max(MainViewModel.MaxOverlayDepth, MainViewModel.Zmax);
            if (single)
            {
                MainViewModel.MaxOverlayDepthForTick = MainViewModel.Zmax;
            }
        }

        /// <summary>
        /// The overlay's depth range: the deepest test, or with abs the deepest point below the
        /// highest ground elevation.
        /// </summary>
        public static void MaxDepthCalc(out double maxDepth, bool? abs = null)
        {
            List<Test> tests = EnabledTests();
            double top = MaxAbs();
            maxDepth = abs == true
                ? tests.Select(x => top - (x.Zabs - Extent(x).MaxDepth)).DefaultIfEmpty(0).Max()
                : tests.Select(x => Extent(x).MaxDepth).DefaultIfEmpty(0).Max();
        }

        /// <summary>
        /// Top and bottom of the log: depths 0 and the deepest, or with abs the highest and the
        /// lowest elevation, of one test or of all the enabled tests.
        /// </summary>
        public static void GetMinMax(out double top, out double bottom, bool abs, Test test = null)
        {
            List<Test> tests = test != null ? new List<Test> { test } : EnabledTests();
            if (abs)
            {
                top = tests.Select(x => x.Zabs).DefaultIfEmpty(0).Max();
                bottom = tests.Select(x => x.Zabs - Extent(x).MaxDepth).DefaultIfEmpty(0).Min();
            }
            else
            {
                top = 0;
                bottom = tests.Select(x => Extent(x).MaxDepth).DefaultIfEmpty(0).Max();
            }
        }

        #endregion

        #region Axes

        /// <summary>
        /// A step of 1, 2 or 5 times a power of ten that divides the range in about ten parts.
        /// </summary>
        internal static double NiceStep(double range)
        {
            if (range <= 0)
            {
                return 1;
            }
            double magnitude = Math.Pow(10, Math.Floor(Math.Log10(range / 10)));
            double residual = range / 10 / magnitude;
            return (residual > 5 ? 10 : residual > 2 ? 5 : residual > 1 ? 2 : 1) * magnitude;
        }

        public static void SetHorAxis(bool isOverlay, string testCode, RadCartesianChart chart, double min, double max, bool? decimals = null, bool isReport = false)
        {
            if (chart?.HorizontalAxis is NumericalAxis axis)
            {
                if (max > min)
                {
                    axis.Minimum = min;
                    axis.Maximum = max;
                }
                bool showDecimals = decimals ?? Math.Abs(max - min) <= 10;
                axis.LabelFormat = showDecimals ? "N1" : "N0";
                axis.FontSize = isReport ? 10 : 12;
            }
        }

        /// <summary>
        /// The depth axis of a chart: downwards from 0 to the deepest point, or in elevation from
        /// the lowest to the highest point, for the test being plotted or for the overlay.
        /// </summary>
        public static void SetVertAxis(RadCartesianChart chart, bool? abs = null, bool isReport = false)
        {
            if (!(chart?.VerticalAxis is LinearAxis axis))
            {
                return;
            }
            bool elevation = abs ?? (chart.Tag as ChartTag)?.AbsAxis ?? MainViewModel.ReportIsAbs == true;
            double depth = MainViewModel.PlotIsOverlay || MainViewModel.ReportGraphsViewModel == null
                ? Math.Max(MainViewModel.MaxOverlayDepth, MainViewModel.Zmax)
                : MainViewModel.ReportGraphsViewModel.MaxDepth;
            double top = MainViewModel.PlotIsOverlay ? MainViewModel.MaxOverlayZabs : MainViewModel.ReportAbsChart;
            if (depth <= 0)
            {
                depth = 1;
            }
            if (elevation)
            {
                axis.IsInverse = false;
                axis.Minimum = top - depth;
                axis.Maximum = top;
            }
            else
            {
                axis.IsInverse = true;
                axis.Minimum = 0;
                axis.Maximum = depth;
            }
            axis.MajorStep = MainViewModel.MajorStep > 0 ? MainViewModel.MajorStep : NiceStep(depth);
            axis.FontSize = isReport ? 10 : 12;
        }

        /// <summary>
        /// The vertical axis of the Ed - Id chart: logarithmic Ed from 0.1 to 1000 MPa.
        /// </summary>
        public static void SetVertAxisChartSBTChart(RadCartesianChart chart, bool isReport = false)
        {
            if (chart?.VerticalAxis is NumericalAxis axis)
            {
                axis.IsInverse = false;
                axis.Minimum = 0.1;
                axis.Maximum = 1000;
                axis.FontSize = isReport ? 10 : 12;
            }
        }

        /// <summary>
        /// The vertical axes of the charts in the grid back to their full depth range.
        /// </summary>
        public static void ResetVerticalAxis(Grid grid)
        {
            foreach (RadCartesianChart chart in grid.ChildrenOfType<RadCartesianChart>())
            {
                chart.VerticalZoomRangeStart = 0;
                chart.VerticalZoomRangeEnd = 1;
                chart.Zoom = new Size(chart.Zoom.Width, 1);
            }
        }

        /// <summary>
        /// Labels with one decimal while zoomed in, whole numbers otherwise.
        /// </summary>
        public static void SetDecimal(LinearAxis axis, bool decimals)
        {
            axis.LabelFormat = decimals ? "N1" : "N0";
        }

        /// <summary>
        /// Shows on the chart the part of the depth range that its grid's charts share.
        /// </summary>
        public static void SetVisualRange(RadCartesianChart chart, Grid grid, bool? abs)
        {
            RadCartesianChart zoomed = grid.ChildrenOfType<RadCartesianChart>().FirstOrDefault(x => x != chart && (x.VerticalZoomRangeStart > 0 || x.VerticalZoomRangeEnd < 1));
            if (zoomed != null)
            {
                chart.VerticalZoomRangeStart = zoomed.VerticalZoomRangeStart;
                chart.VerticalZoomRangeEnd = zoomed.VerticalZoomRangeEnd;
            }
        }

        #endregion

        #region Major step

        /// <summary>
        /// The depth step of the page for the test, from its depth range, kept for the page.
        /// </summary>
        public static void MajorStep(int tab, Test test, GraphsViewModel graphsViewModel)
        {
            var step = majorSteps.FirstOrDefault(x => x.TestName == test.FolderName);
            if (step == null)
            {
                majorSteps.Add(step = new MajorStep { TestName = test.FolderName });
            }
            double value = NiceStep((graphsViewModel ?? Extent(test)).MaxDepth);
            switch (tab)
            {
                case 1: step.MTReading = value; break;
                case 2: step.MTIntermediate = value; break;
                case 3: step.MTSDMTMain = value; break;
                case 4: step.MTStress = value; break;
                case 5: step.MTSBT = value; break;
                case 6: step.MTSWave = value; break;
                default: step.MTPWave = value; break;
            }
        }

        /// <summary>
        /// The step kept for the test's page becomes the step of the charts drawn next.
        /// </summary>
        public static void GetMajorStep(Test test, int tab)
        {
            MainViewModel.MajorStep = StepOf(test.FolderName, tab) ?? MainViewModel.MajorStepGeneric;
        }

        private static double? StepOf(string key, int tab)
        {
            var step = majorSteps.FirstOrDefault(x => x.TestName == key);
            if (step == null)
            {
                return null;
            }
            double value = tab switch
            {
                1 => step.MTReading,
                2 => step.MTIntermediate,
                3 => step.MTSDMTMain,
                4 => step.MTStress,
                5 => step.MTSBT,
                6 => step.MTSWave,
                _ => step.MTPWave,
            };
            return value > 0 ? value : (double?)null;
        }

        /// <summary>
        /// The step kept for the test (or "overlay") and page on the axis; the overlay's is worked
        /// out from its depth first.
        /// </summary>
        public static void SetMajorStep(string key, LinearAxis axis, int tab)
        {
            double? step = StepOf(key, tab);
            if (step == null && key == "overlay")
            {
                MaxDepthCalc(out double depth);
                step = NiceStep(depth);
            }
            if (step != null)
            {
                axis.MajorStep = step.Value;
            }
        }

        /// <summary>
        /// The step used when a page keeps its default axis: from the overlay's depth, or from the
        /// test's.
        /// </summary>
        public static void SetMajorStep2(GraphsViewModel graphsViewModel, bool overlay)
        {
            double depth = overlay || graphsViewModel == null ? MainViewModel.Zmax : graphsViewModel.MaxDepth;
            MainViewModel.MajorStepGeneric = NiceStep(depth);
        }

        #endregion

        #region Series and lines

        /// <summary>
        /// Puts on the chart the series built for it; clear first empties the chart, onlyMain
        /// leaves out the point series.
        /// </summary>
        public static void AddSerieToPlot(RadCartesianChart chart, List<SerieList> serieList, bool clear = false, bool onlyMain = false)
        {
            if (clear)
            {
                chart.Series.Clear();
            }
            foreach (SerieList item in serieList.Where(x => x.chart == chart && x.Serie != null))
            {
                foreach (ScatterLineSeries series in item.Serie.MainSeries ?? new List<ScatterLineSeries>())
                {
                    chart.Series.Add(series);
                }
                if (!onlyMain)
                {
                    if (item.Serie.MainPointSeries != null) chart.Series.Add(item.Serie.MainPointSeries);
                    if (item.Serie.SinglePointsSerie != null) chart.Series.Add(item.Serie.SinglePointsSerie);
                }
            }
        }

        /// <summary>
        /// Vertical lines at the two values (or the first alone), dashed unless solid is asked for.
        /// </summary>
        public static void AddVerticalLine(RadCartesianChart chart, double first, double? second, bool? dashed = true)
        {
            foreach (double value in new[] { first, second ?? first }.Distinct())
            {
                AddVerticalLine(chart, new AnnotationLineDefinition { Value = value, Width = 1, LineType = dashed == false ? 0 : 1, Brush = Brushes.Black });
            }
        }

        public static void AddVerticalLine(RadCartesianChart chart, AnnotationLineDefinition line)
        {
            AddLine(chart, chart.HorizontalAxis, line);
        }

        public static void AddHorizontalLine(RadCartesianChart chart, AnnotationLineDefinition line)
        {
            AddLine(chart, chart.VerticalAxis, line);
        }

        private static void AddLine(RadCartesianChart chart, CartesianAxis axis, AnnotationLineDefinition line)
        {
            chart.Annotations.Add(new CartesianGridLineAnnotation
            {
                Axis = axis,
                Value = line.Value,
                Stroke = line.Brush ?? Brushes.Black,
                StrokeThickness = line.Width > 0 ? line.Width : 1,
                DashArray = line.LineType == 1 ? new DoubleCollection { 4, 2 } : null,
                ZIndex = 2000,
            });
        }

        /// <summary>
        /// The pore pressure index chart spans the index's range.
        /// </summary>
        public static void CompleteUd(RadCartesianChart chart, bool abs)
        {
            if (chart.HorizontalAxis is NumericalAxis axis)
            {
                axis.Minimum = Constants.MinUd;
                axis.Maximum = Constants.MaxUd;
            }
        }

        /// <summary>
        /// The class lines of the Ed - Id chart: Id 0.6 and 1.8 above Ed 1.2.
        /// </summary>
        public static void CompleteEdId(RadCartesianChart chart, bool isReport = false)
        {
            foreach (double id in new[] { 0.6, 1.8 })
            {
                chart.Annotations.Add(new CartesianCustomLineAnnotation
                {
                    HorizontalFrom = id,
                    HorizontalTo = id,
                    VerticalFrom = 1.2,
                    VerticalTo = 1000d,
                    Stroke = Brushes.Black,
                    StrokeThickness = 1,
                    ZIndex = 2000,
                });
            }
            AddHorizontalLine(chart, new AnnotationLineDefinition { Value = 1.2, Width = 1, Brush = Brushes.Black });
        }

        #endregion

        #region Soil classes

        private static double Top(RadCartesianChart chart, bool? abs)
        {
            var axis = chart.VerticalAxis as NumericalAxis;
            bool elevation = abs ?? (chart.Tag as ChartTag)?.AbsAxis ?? false;
            return axis == null ? 0 : elevation ? axis.Maximum : axis.Minimum;
        }

        /// <summary>
        /// The CLAY, SILT and SAND labels over the material index classes, at the top of the log.
        /// </summary>
        public static void AddAnnotation(RadCartesianChart chart, bool? abs, bool isReport = false)
        {
            var classes = new[]
            {
                (isReport ? Testi.CLAY_Short : Testi.CLAY, Utilities.LogMidPoint(.1, .6)),
                (isReport ? Testi.SILT_Short : Testi.SILT, Utilities.LogMidPoint(.6, 1.8)),
                (isReport ? Testi.SAND_Short : Testi.SAND, Utilities.LogMidPoint(1.8, 10)),
            };
            foreach (var (text, x) in classes)
            {
                chart.Annotations.Add(new CartesianCustomAnnotation
                {
                    Content = new TextBlock
                    {
                        Text = text,
                        Foreground = Brushes.Black,
                        FontSize = isReport ? 10 : 12,
                        FontWeight = FontWeights.Bold,
                        TextAlignment = TextAlignment.Center,
                    },
                    HorizontalValue = x,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalValue = Top(chart, abs),
                    VerticalAlignment = VerticalAlignment.Bottom,
                    ZIndex = 3000,
                });
            }
        }

        /// <summary>
        /// Coloured bands, one for each run of DMT readings of the same soil class.
        /// </summary>
        public static void SoilBehaviourStripes(RadCartesianChart chart, bool abs, GraphsViewModel graphsViewModel)
        {
            var items = (graphsViewModel ?? MainViewModel.ReportGraphsViewModel)?.GraphTest?.DmtItems;
            if (items == null)
            {
                return;
            }
            double step = ReportDataSource.CurrentOptions.DmtOptions.Step;
            Brush color = null;
            double from = 0, to = 0;
            foreach (DmtElabItem item in items.Where(x => x.A.HasValue && x.B.HasValue))
            {
                Brush itemColor = SoilBrush(item.Soil);
                double depth = abs ? item.Zabs : item.Depth;
                if (itemColor != color)
                {
                    AddBand(chart, color, from, to);
                    color = itemColor;
                    from = depth;
                }
                to = abs ? depth - step : depth + step;
            }
            AddBand(chart, color, from, to);
        }

        private static void AddBand(RadCartesianChart chart, Brush color, double from, double to)
        {
            if (color != null && from != to)
            {
                chart.Annotations.Add(new CartesianPlotBandAnnotation { Axis = chart.VerticalAxis, Fill = color, Opacity = SoilOpacity, From = from, To = to, ZIndex = 1 });
            }
        }

        /// <summary>
        /// The band colour of a soil code, in groups of five from clay to sand; codes 36 and 37
        /// are peat and mud.
        /// </summary>
        internal static Brush SoilBrush(int soil)
        {
            Brush[] colors = { SoilColor.Argilla, SoilColor.ArgLim, SoilColor.LimoArg, SoilColor.Limo, SoilColor.LimoSab, SoilColor.SabbiaLim, SoilColor.Sabbia };
            if (soil > 0 && soil <= 35) return colors[(soil - 1) / 5];
            if (soil == 36) return SoilColor.FangoTorba;
            if (soil == 37) return SoilColor.Fango;
            return Brushes.Transparent;
        }

        #endregion

        #region Water table

        /// <summary>
        /// A blue line at the water table of each test.
        /// </summary>
        public static void AddWaterMark(RadCartesianChart chart, bool abs, List<Test> tests)
        {
            foreach (Test test in tests ?? new List<Test>())
            {
                AddWater(chart, abs ? test.Zabs - test.Zw : test.Zw, test.GetColor());
            }
        }

        /// <summary>
        /// The water table of one test when its chart shows it.
        /// </summary>
        public static void AddWaterMark2(RadCartesianChart chart, bool abs, bool hasWater, Test test)
        {
            if (hasWater && test != null)
            {
                AddWaterMark(chart, abs, new List<Test> { test });
            }
        }

        /// <summary>
        /// The water tables of the overlay's tests on a DMT chart that shows water.
        /// </summary>
        public static void AddWaterMarkerForOverlay(RadCartesianChart chart, string par, string from, bool abs)
        {
            if (from == "DMT" && CustomTabDefault.HasWater(par, null))
            {
                AddWaterMark(chart, abs, EnabledTests());
            }
        }

        /// <summary>
        /// The water table mark of the test; in an overlay those of all the enabled tests.
        /// </summary>
        public static void setWaterMarker(int size, RadCartesianChart chart, bool abs, bool overlay, Test test)
        {
            AddWaterMark(chart, abs, overlay ? EnabledTests() : new List<Test> { test });
        }

        private static void AddWater(RadCartesianChart chart, double value, Color color)
        {
            AddHorizontalLine(chart, new AnnotationLineDefinition { Value = value, Width = 1.5, LineType = 1, Brush = new SolidColorBrush(Colors.Blue) });
            chart.Annotations.Add(new CartesianCustomAnnotation
            {
                Content = new Polygon { Points = new PointCollection { new Point(0, 0), new Point(10, 0), new Point(5, 8) }, Fill = new SolidColorBrush(color) },
                HorizontalValue = (chart.HorizontalAxis as NumericalAxis)?.Maximum,
                VerticalValue = value,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                ZIndex = 3000,
            });
        }

        #endregion

        #region Legends, titles and size

        /// <summary>
        /// The soil class legend of the soil behaviour charts.
        /// </summary>
        public static WrapPanel AddLegend(bool isReport = true)
        {
            var panel = new WrapPanel { HorizontalAlignment = HorizontalAlignment.Center };
            foreach (SoilItem item in Constants.SoilItems)
            {
                panel.Children.Add(LegendEntry(item.Description, item.Color, isReport));
            }
            return panel;
        }

        /// <summary>
        /// A legend of the tests of the overlay that have the measure (DMT, or DMT and VS), in
        /// their colours, at the top of the grid.
        /// </summary>
        public static void AddLegend(Grid grid, string measure, bool isReport = true, List<Test> tests = null)
        {
            tests ??= EnabledTests().Where(x => x.IsDmtActive == 1 || (measure.Contains("VS") && x.IsVsActive > 0)).ToList();
            AddLegend2(grid, isReport, tests.Select(x => x.Name).ToList());
        }

        /// <summary>
        /// A legend of the named tests in their colours, at the top of the grid.
        /// </summary>
        public static void AddLegend2(Grid grid, bool isReport, List<string> testNames)
        {
            foreach (var old in grid.Children.OfType<WrapPanel>().Where(x => (x.Tag as string) == "Legend").ToList())
            {
                grid.Children.Remove(old);
            }
            var panel = new WrapPanel { Tag = "Legend", HorizontalAlignment = HorizontalAlignment.Center };
            foreach (string name in testNames ?? new List<string>())
            {
                Test test = ReportDataSource.GetTest(name);
                panel.Children.Add(LegendEntry(name, new SolidColorBrush(test?.GetColor() ?? Colors.Black), isReport));
            }
            Grid.SetColumnSpan(panel, Math.Max(1, grid.ColumnDefinitions.Count));
            grid.Children.Add(panel);
        }

        private static StackPanel LegendEntry(string text, Brush color, bool isReport)
        {
            var entry = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(5, 0, 5, 0) };
            entry.Children.Add(new Line { X2 = 20, Stroke = color, StrokeThickness = 5, VerticalAlignment = VerticalAlignment.Center });
            entry.Children.Add(new TextBlock { Text = text, FontSize = isReport ? 10 : 12, Padding = new Thickness(5, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center });
            return entry;
        }

        /// <summary>
        /// The text of a chart's parameter label, with its sub- and superscripts.
        /// </summary>
        public static void SetParam(string text, TextBlock target, bool bold = false)
        {
            var built = (TextBlock)Utilities.TextBlockBuilder(text, bold ? FontWeights.Bold : FontWeights.Normal);
            target.Inlines.Clear();
            target.Inlines.AddRange(built.Inlines.ToList());
        }

        /// <summary>
        /// The title of a chart, by its index among the chart titles: on one line when lines is
        /// 1, else as the titles wrap. Returns the index, which the chart keeps as its Tag.
        /// </summary>
        public static int Titolo3(int lines, int index, TextBlock target)
        {
            var titles = new Titolo();
            List<string> list = lines == 1 ? titles.NoWrapTitleList : titles.TitleList;
            SetParam(list.ElementAtOrDefault(index)?.Replace("<break>", Environment.NewLine) ?? "", target, true);
            if (MainViewModel.TitleFontSize > 0)
            {
                target.FontSize = MainViewModel.TitleFontSize;
            }
            return index;
        }

        /// <summary>
        /// The chart drawn as a box: a thin black border around its plot area.
        /// </summary>
        public static void CreateBox(RadCartesianChart chart, bool isReport = false)
        {
            var style = new Style(typeof(Border));
            style.Setters.Add(new Setter(Border.BorderBrushProperty, Brushes.Black));
            style.Setters.Add(new Setter(Border.BorderThicknessProperty, new Thickness(isReport ? 1 : 0.5)));
            chart.PlotAreaStyle = style;
        }

        /// <summary>
        /// The grid takes the size of its border; its width only when asked.
        /// </summary>
        public static void SetGridSize(Grid element, Border border, bool setWidth = true)
        {
            element.Height = border.ActualHeight;
            if (setWidth)
            {
                element.Width = border.ActualWidth;
            }
        }

        #endregion
    }
}
