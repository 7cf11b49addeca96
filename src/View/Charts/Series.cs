/*
 * Builds Telerik chart series that plot one quantity from each item in
 * GraphsViewModel.GraphTest.DmtItems against depth, or against another value for the EdId pair.
 * The constructors capture shared state: the depth reference values, the maximum depth and the
 * plot colour, taken from the overlay style or the per-tab default. Each public or internal
 * parameter method passes a key to PX, which builds line series, or to PointSeries, which builds
 * scatter points. Both call VAxisInit first to set the vertical axis for relative or absolute
 * depth. In overlay mode the constructors and VAxisInit read and update static MainViewModel
 * values, so each Series built can widen the shared depth range.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using Sdmt.BusinessObjects;
using Sdmt.Classes;
using Sdmt.Model;
using Sdmt.Model.Chart;
using Sdmt.Properties;
using Sdmt.ViewModel;
using Telerik.Windows.Controls.ChartView;
using Telerik.Windows.Controls;

// ReSharper disable once CheckNamespace
namespace Sdmt.View.Charts
{
    // ReSharper disable once ClassTooLarge
    public partial class Series
    {
        /// <summary>
        /// Source of every plotted point: each method walks GraphTest.DmtItems in stored order.
        /// </summary>
        private GraphsViewModel GraphsViewModel;
        private GraphOption graphOption;
        /// <summary>
        /// Reference depth for absolute mode; an absolute position is computed as Zabs minus the
        /// relative depth.
        /// </summary>
        private double Zabs;
        /// <summary>
        /// Assigned only in the overlay branch of the linear constructor, and used instead of Zabs
        /// when overlay absolute mode is active.
        /// </summary>
        private double ZabsChart;
        /// <summary>
        /// Bottom of the relative depth range; VAxisInit uses it as the axis maximum, or 10 when it
        /// is zero.
        /// </summary>
        private double MaxDepth;
        /// <summary>
        /// Colour text passed to BrushConverter.ConvertFrom, so it must be a form that converter
        /// accepts, such as a hex string.
        /// </summary>
        private string Colore;
        /// <summary>
        /// Set only by the linear constructor; VAxisInit writes to this axis, so the methods that
        /// call VAxisInit depend on the linear constructor.
        /// </summary>
        private LinearAxis vAxis;
        private LogarithmicAxis vLAxis;
        private string ChartName;
        public List<ScatterLineSeries> MainSeries;
        public ScatterPointSeries MainPointSeries;
        public ScatterPointSeries SinglePointsSerie;
        private List<GraphList> GraphsList;
        private GraphList graph;
        /// <summary>
        /// Current absolute-depth flag. Only true selects absolute mode; null and false both give
        /// relative depth.
        /// </summary>
        private bool? abs { get; set; }
        /// <summary>
        /// Initialises state for a chart with a linear vertical axis. The whole body is inside one
        /// try block, so a failure at any step leaves the later fields at their defaults and is
        /// only logged.
        /// </summary>
        public Series(GraphsViewModel graphsViewModel, LinearAxis vAxis, RadCartesianChart Chart)
        {
            try
            {
                #region Init


                GraphsViewModel = graphsViewModel;
                this.vAxis = vAxis;
                graphOption = ReportDataSource.LoadGraphOptions();
                // In overlay mode every overlaid test shares MaxOverlayZabs as its reference, so
                // their absolute depths line up.
                if (!MainViewModel.IsOverlay)
                {
                    Zabs = graphsViewModel.GraphTest.Zabs;
                }
                else
                {
                    Zabs = MainViewModel.MaxOverlayZabs;
                }
                
                if (!MainViewModel.IsOverlay)
                {
                    MaxDepth = GraphsViewModel.MaxDepth;
                }

                else
                {
                    //check highest depth
                    if (GraphsViewModel.MaxDepth >= MainViewModel.MaxOverlayDepth)
                    {
                        MaxDepth = GraphsViewModel.MaxDepth;
                        MainViewModel.MaxOverlayDepth = GraphsViewModel.MaxDepth;
                        ZabsChart = graphsViewModel.GraphTest.Zabs;
                    }
                    else
                    {
                        MaxDepth = MainViewModel.MaxOverlayDepth;
                        ZabsChart = graphsViewModel.GraphTest.Zabs;
                    }
                }

                // When overlay is on and PlotSeries is false, this value replaces whatever depth
                // the branches above chose.
                if (!MainViewModel.PlotSeries && MainViewModel.IsOverlay)
                {
                    MaxDepth = MainViewModel.MaxOverlayDepthForTick;
                }
                // Takes the text after the first underscore of the chart name, so "Chart_Kd" gives
                // "Kd". A name without an underscore throws here, and the catch below leaves
                // Colore and ChartName unset.
                var namedItem = Chart.Name.Split('_')[1];
                if (MainViewModel.IsOverlay && MainViewModel.OverlayPlotStyle.PlotColor != null)
                {
                    Colore = MainViewModel.OverlayPlotStyle.PlotColor;
                }
                else
                {
                    // The per-tab default colour depends on the test, the selected tab title and
                    // the chart-name suffix.
                    Colore = CustomTabDefault.GetPlotColor(
                        GraphsViewModel.GraphTest, MainViewModel.SelectTabTitle,
                        namedItem );
                }

                ChartName = Chart.Name;

                #endregion Init
            }
            catch (Exception eccezione)
            {
                // The exception is logged and not rethrown, so the caller still gets an instance
                // even when initialisation failed.
                Log.Wl($"series()", eccezione, false, true);
            }
        }

        /// <summary>
        /// Same as above, but for logaritmic VAxis type
        /// </summary>
        public Series(GraphsViewModel graphsViewModel, LogarithmicAxis vAxis, RadCartesianChart Chart)
        {
            // Logarithmic-axis variant. It takes MaxAbsZ and Zmax directly instead of the overlay
            // depth logic, and it sets vLAxis only.
            try
            {
                #region Init

                GraphsViewModel = graphsViewModel;
                vLAxis = vAxis;
                graphOption = ReportDataSource.LoadGraphOptions();

                Zabs = graphsViewModel.MaxAbsZ;
                MaxDepth = MainViewModel.Zmax;
                var namedItem = Chart.Name.Split('_')[1];
                // As in the linear constructor, the overlay colour is used only when one is set.
                if (MainViewModel.IsOverlay && MainViewModel.OverlayPlotStyle.PlotColor != null)
                {
                    Colore = MainViewModel.OverlayPlotStyle.PlotColor;
                }
                else
                {
                    Colore = CustomTabDefault.GetPlotColor(
                        GraphsViewModel.GraphTest, MainViewModel.SelectTabTitle,
                        namedItem );
                }

                ChartName = Chart.Name;

                #endregion Init
            }
            catch (Exception eccezione)
            {
                Log.Wl($"series(log)", eccezione, false, true);
            }
        }

        /// <summary>
        /// Sets the vertical axis range, title, direction and tick origin. A null newAbs falls back
        /// to the saved ShowZabs option. Every series builder calls this before adding points,
        /// except EdId, so the last call decides how the axis looks.
        /// </summary>
        internal void VAxisInit(bool? newAbs)
        {
            var graphOptions = ReportDataSource.LoadGraphOptions();

            abs = newAbs == null ? graphOptions.ShowZabs : newAbs;

            double min = 0;
            double max = MaxDepth;

            // With no depth data the axis would collapse to 0 to 0, so a 0 to 10 range is used
            // instead.
            if (max == 0 && min == 0)
            {
                max = 10;
            }

            if (abs != null && abs == true)
            {
                // Worked example: Zabs 100 and MaxDepth 20 give Minimum 80 and Maximum 100, so
                // deeper points sit lower on a non-inverted axis.
                if (!MainViewModel.IsOverlay)
                {
                    vAxis.Minimum = Math.Round(Zabs - max, 3);
                    vAxis.Maximum = Math.Round(Zabs - min, 3);
                }
                else
                {
                    // Overlay only widens the existing range and never shrinks it. An infinite
                    // bound counts as unset. For example, ZabsChart 50, max 30 and MaxOverlayZabs
                    // 60 give a candidate range of 20 to 60. An axis already at 10 to 55 becomes
                    // 10 to 60.
                    double newMin;
                    double newMax;


                    newMin = (ZabsChart - max);
                    newMax = (MainViewModel.MaxOverlayZabs - min);

                    if (vAxis.Minimum == double.NegativeInfinity || newMin < vAxis.Minimum)
                    {
                        vAxis.Minimum = newMin;
                    }

                    if (vAxis.Maximum == double.PositiveInfinity || newMax > vAxis.Maximum)
                    {
                        vAxis.Maximum = newMax;
                    }
                }

                vAxis.Title = Testi.ProfonditaAssoluta;
                vAxis.IsInverse = false;

                // Rounds the top up to a whole unit and starts ticks there, so ticks count down
                // from a round value. For example, a maximum of 100.4 becomes 101.
                double newMaximum = Math.Ceiling(vAxis.Maximum);
                vAxis.TickOrigin = (decimal)newMaximum;
                vAxis.Maximum = newMaximum;
            }
            else
            {
                // Relative mode: the range runs from 0 to MaxDepth, and the axis is inverted so
                // that depth grows downward.
                vAxis.Minimum = min;
                vAxis.Maximum = max;
                vAxis.Title = Testi.ProfonditaRelativa;
                vAxis.IsInverse = true;

                vAxis.TickOrigin = (decimal)vAxis.Minimum;
            }
        }

        /// <summary>
        /// Each wrapper below only forwards a key. Keys sent to PX must match a PropertyType name,
        /// otherwise every value is null and PX returns ScatterLineFake().
        /// </summary>
        public List<ScatterLineSeries> DeltaP(bool? newAbs)
        {
            return PX("DeltaP", newAbs);
        }

        public List<ScatterLineSeries> P0(bool? newAbs)
        {
            return PX("P0", newAbs);
        }
        public List<ScatterLineSeries> P1(bool? newAbs)
        {
            return PX("P1", newAbs);
        }

        /// <summary>
        /// P2 as scatter points; P2a below draws the same P2 value as lines.
        /// </summary>
        internal ScatterPointSeries P2(bool? newAbs)
        {
            return PointSeries("P2", newAbs);
        }

        internal List<ScatterLineSeries> P2a(bool? newAbs)
        {
            return PX("P2", newAbs);
        }
        /// <summary>
        /// Builds the EdId point series. A non-empty rGBColor overrides the fill colour chosen in
        /// PointSeries.
        /// </summary>
        internal ScatterPointSeries EdId(bool? newAbs, string rGBColor = ""){
            return PointSeries("EdId", newAbs, rGBColor);

        }
        internal List<ScatterLineSeries> U0(bool? newAbs)
        {
            return PX("U0", newAbs);

        }
        internal List<ScatterLineSeries> U0c(bool? newAbs)
        {
            return PX("U0c", newAbs);
        }
        internal List<ScatterLineSeries> Id(bool? newAbs)
        {
            return PX("Id", newAbs);

        }
        internal List<ScatterLineSeries> IdR(bool? newAbs)
        {

            return PX("IdR", newAbs);
        }
        internal List<ScatterLineSeries> IdR2(bool? newAbs)
        {

            return PX("IdR2", newAbs);
        }
        internal List<ScatterLineSeries> IdReal(bool? newAbs)
        {

            return PX("IdReal", newAbs);
        }
        internal List<ScatterLineSeries> Kd(bool? newAbs)
        {

            return PX("Kd", newAbs);
        }
        internal List<ScatterLineSeries> VsDMT(bool? newAbs)
        {
            return PX("VsDMT", newAbs);
        }
        internal List<ScatterLineSeries> RhoDMT(bool? newAbs)
        {
            return PX("RhoDMT", newAbs);
        }
        internal List<ScatterLineSeries> G0DMT(bool? newAbs)
        {
            return PX("G0DMT", newAbs);
        }
        internal List<ScatterLineSeries> Ed(bool? newAbs)
        {
            return PX("Ed", newAbs);
        }
        internal List<ScatterLineSeries> M(bool? newAbs)
        {
            return PX("M", newAbs);
        }
        internal List<ScatterLineSeries> Su(bool? newAbs)
        {
            return PX("Su", newAbs);
        }
        /// <summary>
        /// An empty tipo plots PhiPk, "phips" plots PhiPs, and any other non-empty text plots
        /// PhiAx.
        /// </summary>
        internal List<ScatterLineSeries> Phi(bool? newAbs, string tipo = "")
        {
            if (string.IsNullOrEmpty(tipo))
            {
                return PX("Phi", newAbs);
            }
            else if (tipo == "phips")
            {
                return PX("PhiPs", newAbs);
            }
            else
            {
                return PX("PhiAx", newAbs);
            }
        }
        /// <summary>
        /// Ud as points; Ud2 draws the same value as lines.
        /// </summary>
        internal ScatterPointSeries Ud(bool? newAbs)
        {
            return PointSeries("Ud", newAbs);
        }
        public List<ScatterLineSeries> Ud2(bool? newAbs)
        {

            return PX("Ud", newAbs);
        }
        /// <summary>
        /// Any non-empty tipo switches to the OCRQD value. Ko below follows the same rule.
        /// </summary>
        internal List<ScatterLineSeries> OCR(bool? newAbs, string tipo = "")
        {
            if (string.IsNullOrEmpty(tipo))
            {
                return PX("OCR", newAbs);
            }
            else
            {
                return PX("OCRQD", newAbs);
            }
        }
        internal List<ScatterLineSeries> Ko(bool? newAbs, string tipo = "")
        {
            if (string.IsNullOrEmpty(tipo))
            {
                return PX("Ko", newAbs);
            }
            else
            {
                return PX("KoQD", newAbs);
            }
        }
        internal List<ScatterLineSeries> SigmaH(bool? newAbs)
        {

            return PX("SigmaH", newAbs);
        }
        internal List<ScatterLineSeries> SigmaTotH(bool? newAbs)
        {

            return PX("SigmaTotH", newAbs);
        }
        internal List<ScatterLineSeries> SigmaV(bool? newAbs)
        {

            return PX("SigmaV", newAbs);
        }
        internal List<ScatterLineSeries> SigmaPrimoV(bool? newAbs)
        {

            return PX("SigmaPrimoV", newAbs);
        }
        internal List<ScatterLineSeries> SigmaP(bool? newAbs)
        {

            return PX("SigmaP", newAbs);
        }
        /// <summary>
        /// Builds a scatter-point series from the first data point of each series in ko. Each
        /// series in ko must hold at least one point, because DataPoints[0] is read. The graph
        /// field must be assigned before this is called, because its DotSize is read.
        /// </summary>
        internal ScatterPointSeries SinglePoints(List<ScatterLineSeries> ko, RadCartesianChart chart = null, string Par= "")
        {
            var newSeries = new ScatterPointSeries();
            // Double the value
            double dotSize = 7;
            // A non-zero graph.DotSize is doubled, so 4 gives 8; otherwise the size stays 7.
            if (graph.DotSize != 0)
            {
                dotSize = graph.DotSize * 2;
            }
            // Unlike in PointSeries, the overlay dot size is used as it is, without doubling, and
            // it replaces any size chosen above.
            if (MainViewModel.IsOverlay && MainViewModel.OverlayPlotStyle != null && MainViewModel.OverlayPlotStyle.DotSize != 0)
            {
                dotSize = MainViewModel.OverlayPlotStyle.DotSize;
            }
            Style plotStyle = new Style(typeof(System.Windows.Shapes.Path));
            var brushColor = (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFrom(Colore.ToString());
            // IdR2 points are always filled white, whatever the colour.
            if (Par == "IdR2")
            {
                brushColor = (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFrom("#FFFFFF");
            }

                plotStyle.Setters.Add(new System.Windows.Setter
                {
                    Property = Shape.FillProperty,
                    Value = brushColor,
                });

            plotStyle.Setters.Add(new Setter { Property = Control.WidthProperty, Value = dotSize });
            plotStyle.Setters.Add(new Setter { Property = Control.HeightProperty, Value = dotSize });
            newSeries.DefaultVisualStyle = plotStyle;

            foreach (var point in ko)
            {
                newSeries.DataPoints.Add(new Telerik.Charting.ScatterDataPoint
                {
                    XValue = point.DataPoints[0].XValue,
                    YValue = point.DataPoints[0].YValue
                });
            }

            // The high ZIndex puts these points above the line series.
            newSeries.ZIndex = 3000;

            return newSeries;
        }

        /// <summary>
        /// Returns an empty point series. Its only effect is to set the abs flag and run VAxisInit,
        /// so the axis is configured even though no data is plotted.
        /// </summary>
        internal CartesianSeries FakeSerie(bool? newAbs)
        {
            var newSeries = new ScatterPointSeries();
            var graphOptions = ReportDataSource.LoadGraphOptions();

            abs = newAbs == null ? graphOptions.ShowZabs : newAbs;
            VAxisInit(newAbs);

            return newSeries;
        }
        /// <summary>
        /// Builds one scatter point for each DmtItem whose selected value is present. The Y value
        /// is depth (relative or absolute), except for EdId. The graph field must be assigned
        /// before this is called, because its DotSize is read.
        /// </summary>
        ScatterPointSeries PointSeries(string value, bool? newAbs, string rGBColor = "")
        {
            var newSeries = new ScatterPointSeries();

            var graphOptions = ReportDataSource.LoadGraphOptions();

            abs = newAbs == null ? graphOptions.ShowZabs : newAbs;
            // EdId plots two measured values against each other instead of depth, so it leaves the
            // axis set up by other series untouched.
            if (value != "EdId")
            {
                VAxisInit(newAbs);
            }
            double finalAxis;
            
            double? valueX = new double?(0);
            // edx starts at 0 and changes only for EdId, so for every other key valueX alone
            // decides whether a point is added.
            double? edx = new double?(0);

            foreach (var dmtItem in GraphsViewModel.GraphTest.DmtItems)
            {
                if (value == "G0DMT")
                {
                    valueX = dmtItem.G0;
                }
                if (value == "VsDMT")
                {
                    valueX = dmtItem.DmtVs;
                }
                if (value == "RhoDMT")
                {
                    valueX = dmtItem.Rho;
                }
                if (value == "SigmaTotH")
                {
                    valueX = dmtItem.SigmaTotalH;
                }
                if (value == "SigmaPrimoV")
                {
                    valueX = dmtItem.SigmaPrimoV;
                }
                if (value == "SigmaV")
                {
                    valueX = dmtItem.SigmaV;
                }
                if (value == "SigmaH")
                {
                    valueX = dmtItem.SigmaH;
                }
                if (value == "K0")
                {
                    valueX = dmtItem.Ko;
                }
                if (value == "SigmaP")
                {
                    valueX = dmtItem.SigmaP;
                }
                if (value == "OCR")
                {
                    valueX = dmtItem.Ocr;
                }
                if (value == "Phi")
                {
                    valueX = dmtItem.PhiPk;
                }
                if (value == "Su")
                {
                    valueX = dmtItem.Su;
                }
                if (value == "M")
                {
                    valueX = dmtItem.M;
                }
                if (value == "Ed")
                {
                    valueX = dmtItem.Ed;
                }
                if (value == "Kd")
                {
                    valueX = dmtItem.Kd;
                }
                if (value == "Id" || value == "IdR2")
                {
                    valueX = dmtItem.Id;
                }
                if (value == "DeltaP")
                {
                    valueX = dmtItem.DeltaP;
                }
                if (value == "P0")
                {
                    valueX = dmtItem.P0;
                }
                if (value == "P1")
                {
                    valueX = dmtItem.P1;
                }
                if (value == "P2")
                {
                    valueX = dmtItem.P2;
                }
                if (value == "Ud")
                {
                    valueX = dmtItem.Ud;
                }
                
                if (value == "EdId")
                {
                    // EdId uses IdReal rounded to 2 decimals as X and EdReal rounded to 1 decimal
                    // as Y. A point is added only when both values are present.
                    valueX = dmtItem.IdReal != null ? Math.Round((double)dmtItem.IdReal, 2) : (double?)null;
                    edx = dmtItem.EdReal != null ? (double)dmtItem.EdReal : (double?) null;
                }
                if (valueX != null && edx != null)
                {
                    finalAxis = dmtItem.Depth;
                    // In absolute mode Y is the reference minus depth. For example, Zabs 100 and
                    // depth 3.5 give 96.5. Overlay uses ZabsChart instead.
                    if (abs != null && abs == true)
                    {
                        finalAxis = !MainViewModel.IsOverlay ? (Zabs - dmtItem.Depth) : (ZabsChart - dmtItem.Depth);
                    }

                    if (value == "EdId")
                    {
                        finalAxis = Math.Round((double)edx , 1);
                    }

                    newSeries.DataPoints.Add(new Telerik.Charting.ScatterDataPoint { XValue = (double)valueX, YValue = finalAxis });
                }
            }

                double dotSize = 7;
                if (graph.DotSize != 0)
                {
                    dotSize = graph.DotSize * 2;
                }

                // Unlike in SinglePoints, the overlay dot size is doubled here, and it replaces
                // the graph size.
                if (MainViewModel.IsOverlay && MainViewModel.OverlayPlotStyle != null && MainViewModel.OverlayPlotStyle.DotSize != 0)
                {
                    dotSize = MainViewModel.OverlayPlotStyle.DotSize * 2;
                }
                Style plotStyle = new Style(typeof(System.Windows.Shapes.Path));
                // Fill colours are applied in order, and later rules win. EdId starts white.
                // Overlay with coloured points gives EdId the series colour. A given rGBColor
                // overrides both, and IdR2 is forced white last.
                var brushColor = (System.Windows.Media.SolidColorBrush)
                    new System.Windows.Media.BrushConverter().ConvertFrom(value == "EdId" ? "#FFFFFF" : Colore);

                if (MainViewModel.IsOverlay && MainViewModel.IsColoredPoint && value == "EdId")
                {
                    brushColor = (System.Windows.Media.SolidColorBrush)
                        new System.Windows.Media.BrushConverter().ConvertFrom(Colore);
                }

                if (rGBColor != "")
                {
                    brushColor = (System.Windows.Media.SolidColorBrush)
                        new System.Windows.Media.BrushConverter().ConvertFrom(rGBColor);
                }

                if (value == "IdR2")
                {
                    brushColor = (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFrom("#FFFFFF");
                }
                // The series is never returned empty. When no item had a value, one transparent
                // point at 0,0 is added instead.
                if (newSeries.DataPoints.Count > 0)
                {
                    plotStyle.Setters.Add(new System.Windows.Setter
                    {
                        Property = Shape.FillProperty,
                        Value = brushColor,
                    });
                }
                else
                {
                    newSeries.DataPoints.Add(new Telerik.Charting.ScatterDataPoint { XValue = 0, YValue = 0 });
                    plotStyle.Setters.Add(new System.Windows.Setter
                    {
                        Property = Shape.FillProperty,
                        Value = System.Windows.Media.Brushes.Transparent,
                    });
                }

                plotStyle.Setters.Add(new Setter { Property = Control.WidthProperty, Value = dotSize });
                plotStyle.Setters.Add(new Setter { Property = Control.HeightProperty, Value = dotSize });
                newSeries.DefaultVisualStyle = plotStyle;

            // The high ZIndex draws these points above the line series.
            newSeries.ZIndex = 3000;
            return newSeries;
        }

        /// <summary>
        /// Collects one entry per DmtItem: the selected value rounded to 3 decimals, or null when
        /// missing; the depth; and the gap in depth from the previous item. It then inserts breaks
        /// where gaps are too large, and builds line series, or the fake series when no value
        /// exists. Y is the stored relative depth rounded to 3 decimals.
        /// </summary>
        internal List<ScatterLineSeries> PX(string P, bool? newAbs)
        {
            VAxisInit(newAbs);

            var diffYList = new List<double?>();
            var diffXList = new List<double>();

            var dataPointSeries = new List<DataPointSerie>();
            bool FirstTime = true;
            double BeforeDepth=0;

            foreach (var dmtItem in GraphsViewModel.GraphTest.DmtItems)
            {
                #region GetValue

                double? valueX;
                valueX = null;

                // The key is parsed again on every item. A key that is not a PropertyType name, or
                // one with no case below, leaves valueX null.
                if(Enum.TryParse(P, out PropertyType outputEnum))
                {
                    switch (outputEnum)
                    {
                        case PropertyType.DeltaP:
                            valueX = dmtItem.DeltaP;
                            break;
                        case PropertyType.P0:
                            valueX = dmtItem.P0;
                            break;
                        case PropertyType.P1:
                            valueX = dmtItem.P1;
                            break;
                        case PropertyType.P2:
                            valueX = dmtItem.P2;
                            break;
                        case PropertyType.U0:
                            valueX = dmtItem.Uo;
                            break;
                        case PropertyType.U0c:
                            valueX = dmtItem.UoCalc;
                            break;
                        // Id, IdR and IdR2 all plot the same Id value; they differ only in how the
                        // series is drawn.
                        case PropertyType.Id:
                        case PropertyType.IdR:
                        case PropertyType.IdR2:
                            valueX = dmtItem.Id;
                            break;
                        case PropertyType.IdReal:
                            valueX = dmtItem.IdReal;
                            break;
                        case PropertyType.Kd:
                            valueX = dmtItem.Kd;
                            break;
                        case PropertyType.Ed:
                            valueX = dmtItem.Ed;
                            break;
                        case PropertyType.M:
                            valueX = dmtItem.M;
                            break;
                        case PropertyType.Su:
                            valueX = dmtItem.Su;
                            break;
                        case PropertyType.PhiPs:
                            valueX = dmtItem.PhiPs;
                            break;
                        case PropertyType.PhiAx:
                            valueX = dmtItem.PhiAx;
                            break;
                        case PropertyType.Phi:
                            valueX = dmtItem.PhiPk;
                            break;
                        case PropertyType.OCR:
                            valueX = dmtItem.Ocr;
                            break;
                        case PropertyType.OCRQD:
                            valueX = dmtItem.OcrQD;
                            break;
                        case PropertyType.Ko:
                            valueX = dmtItem.Ko;
                            break;
                        case PropertyType.KoQD:
                            valueX = dmtItem.KoQD;
                            break;
                        case PropertyType.SigmaP:
                            valueX = dmtItem.SigmaP;
                            break;
                        case PropertyType.SigmaH:
                            valueX = dmtItem.SigmaH;
                            break;
                        case PropertyType.SigmaTotH:
                            valueX = dmtItem.SigmaTotalH;
                            break;
                        case PropertyType.SigmaV:
                            valueX = dmtItem.SigmaV;
                            break;
                        case PropertyType.SigmaPrimoV:
                            valueX = dmtItem.SigmaPrimoV;
                            break;
                        case PropertyType.VsDMT:
                            valueX = dmtItem.DmtVs;
                            break;
                        case PropertyType.RhoDMT:
                            valueX = dmtItem.Rho;
                            break;
                        case PropertyType.G0DMT:
                            valueX = dmtItem.G0;
                            break;
                        case PropertyType.Ud:
                            valueX = dmtItem.Ud;
                            break;

                    }
                }
                #endregion  GetValue

                diffYList.Add(valueX);
                diffXList.Add(dmtItem.Depth);

                // Distanza con punto precedente
                double Dist = 0;
                // The first item has distance 0. For example, depths 1.0, 1.2 and 2.0 give
                // distances 0, 0.2 and 0.8.
                if (FirstTime)
                {
                    FirstTime = false;
                    BeforeDepth = dmtItem.Depth;
                }
                else
                {
                    Dist = dmtItem.Depth - BeforeDepth;
                    BeforeDepth = dmtItem.Depth;
                }
                
                double? localValue;

                localValue = null;
                if (valueX.HasValue)
                {
                    localValue = Math.Round((double)valueX, 3);
                }

                // An item with a missing value is still kept, with a null X, so its depth and
                // distance still count for the next item.
                dataPointSeries.Add(new DataPointSerie
                {
                    Xvalue = localValue,
                    Yvalue = Math.Round(dmtItem.Depth, 3),
                    Distance = Math.Round((decimal)Dist,3)
                });
            }
           
            // With MaxDistanceDMT at 0.5, the distances 0, 0.2 and 0.8 above add a null-X entry
            // before the third item, giving four entries.
            var splittedDataPoints = SetDataPointSerie(dataPointSeries, P);
            bool allNull = AreAllNull(splittedDataPoints);

            List<ScatterLineSeries> SimpleScatterLineSerie;
            // ScatterLine is used only when at least one real value exists. An empty or all-null
            // list goes to ScatterLineFake.
            if (splittedDataPoints.Count > 0 && !allNull)
            {
                SimpleScatterLineSerie = ScatterLine(splittedDataPoints, P);
            }
            else
            {
                SimpleScatterLineSerie = ScatterLineFake();
            }
            return SimpleScatterLineSerie;
        }

        /// <summary>
        /// Se tutti i punti delle serie sono null permette di mostrara l'assialex
        /// Risolve il problema che mostra sempre l'ultima serie
        /// </summary>
        /// <returns></returns>
        private bool AreAllNull(List<DataPointSerie> dataPointSeries)
        {
            // An empty list returns true, so PX treats it like a list with no values.
            foreach (var item in dataPointSeries)
            {
                if (item.Xvalue != null)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Copies dp in order and puts a null-X entry at the same depth before each item whose
        /// distance exceeds MaxDistanceDMT. U0 and U0c never get these entries. A null dp gives an
        /// empty list. Decreasing depths give negative distances, which never trigger a break.
        /// </summary>
        internal List<DataPointSerie> SetDataPointSerie(List<DataPointSerie> dp, string p)
        {
            var newDataPointSerie = new List<DataPointSerie>();
            try
            {
                decimal MaxDistance = (decimal)ReportDataSource.CurrentOptions.GraphicOptions.MaxDistanceDMT;

                var count = dp != null ? dp.Count : 0;
                for (int i = 0; i < count; i++)
                {
                    var item = dp[i];

                    if (item.Distance > MaxDistance && p != "U0" && p != "U0c")
                    {
                        // The inserted entry keeps the item's depth but has no distance, so it
                        // does not affect the gap test of later items.
                        newDataPointSerie.Add(new DataPointSerie { Xvalue = null, Yvalue = item.Yvalue });
                    }
                    newDataPointSerie.Add(item);
                }

                return newDataPointSerie;
            }

            catch (Exception ex)
            {
                // Any failure, such as missing options, is logged and gives an empty list, which
                // makes PX fall back to ScatterLineFake.
                Log.WriteLog("314", "Serie.SetDataPointSerie", ex.ToString());
                return new List<DataPointSerie>();
            }
        }
    }
}
