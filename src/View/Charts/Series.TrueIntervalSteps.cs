/*
 * Turns test results held by GraphsViewModel into Telerik scatter-line series and axis limits for
 * depth charts. GetDMTMaxItemValue and GetVsMax round a data maximum up to a tidy axis bound.
 * GetTIFromDMT and GetTiItems expand each measurement into two points, at the top and bottom of
 * its depth interval, so that plotting value against depth draws steps. ScatterLine and
 * FootStepThrust turn point lists into styled series and read instance state such as abs, Zabs,
 * ZabsChart, Colore and graph. ScatterLineFake yields an invisible placeholder series.
 */
using Sdmt.BusinessObjects;
using Sdmt.Classes;
using Sdmt.Model;
using Sdmt.Model.Chart;
using Sdmt.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using Telerik.Charting;
using Telerik.Windows.Controls.ChartView;

namespace Sdmt.View.Charts
{
    public partial class Series
    {
        /// <summary>
        /// Returns an upper axis bound for the quantity named by tipo: it takes the largest value
        /// of that property, then rounds it up to a round number. Unknown keys, and U0 with no DMT
        /// items, leave max null, so the method returns 0.
        /// </summary>
        internal double? GetDMTMaxItemValue(string tipo, ObservableCollection<ElabTIMainListItem> items = null)
        {
            double? max = null;
            switch (tipo)
            {
                case "P0":
                    max = GraphsViewModel.GraphTest.DmtItems.Max(x => x.P0);
                    break;
                case "P1":
                    max = GraphsViewModel.GraphTest.DmtItems.Max(x => x.P1);
                    break;
                case "P2":
                    max = GraphsViewModel.GraphTest.DmtItems.Max(x => x.P2);
                    break;
                case "Kd":
                    max = GraphsViewModel.GraphTest.DmtItems.Max(x => x.Kd);
                    break;
                case "Ed":
                    max = GraphsViewModel.GraphTest.DmtItems.Max(x => x.Ed);
                    break;
                case "M":
                    max = GraphsViewModel.GraphTest.DmtItems.Max(x => x.M);
                    break;
                case "Su":
                    max = GraphsViewModel.GraphTest.DmtItems.Max(x => x.Su);
                    break;
                case "Phi":
                    max = GraphsViewModel.GraphTest.DmtItems.Max(x => x.PhiPk);
                    break;
                case "OCR":
                    max = GraphsViewModel.GraphTest.DmtItems.Max(x => x.Ocr);
                    break;
                case "K0":
                    max = GraphsViewModel.GraphTest.DmtItems.Max(x => x.Ko);
                    break;
                case "SIGMAH":
                    max = GraphsViewModel.GraphTest.DmtItems.Max(x => x.SigmaH);
                    break;
                case "Rho":
                    // Rho is read from the TI Vs list rather than the DMT items.
                    max = GraphsViewModel.GraphTest.TiElabMainListVs.Max(x => x.Rho);
                    break;
                case "G0":
                    // G0 is taken from the items argument, so callers asking for G0 must pass that
                    // collection.
                    max = items.Max(x => x.G0);
                    break;
                case "U0":
                    // The count check keeps an empty DMT list on the null path, so the method
                    // returns 0 instead of computing a maximum.
                    if (GraphsViewModel.GraphTest.DmtItems.Count > 0)
                    {
                        max = (double)GraphsViewModel.GraphTest.DmtItems.Max(x => x.Uo);
                        max = (double)GraphsViewModel.GraphTest.DmtItems.Max(x => x.Uo);
                    }
                    else
                    {
                        max = null;
                    }
                    break;

            }
            if (max != null)
            {
                double valoreAssex = 0;
                // The step grows with the magnitude: below 1000 round up to a multiple of 10,
                // below 2000 to a multiple of 100, otherwise to a multiple of 200. For example,
                // 37.2 gives 40, 1450 gives 1500 and 2500 gives 2600.
                if (max < 1000)
                {
                    valoreAssex = Math.Ceiling((double)max / 10) * 10;
                }
                else if (max < 2000)
                {
                    valoreAssex = Math.Ceiling((double)max / 100) * 100;
                }
                else
                {
                    valoreAssex = Math.Ceiling((double)max / 200) * 200;
                }
                // When the maximum already sits on a round value, 10% headroom is added and
                // rounded up to 10 again, so the largest point does not touch the axis edge. For
                // example, 40 becomes 44 and then 50.
                if (max == valoreAssex)
                {
                    valoreAssex = valoreAssex + valoreAssex * 0.1;
                    valoreAssex = Math.Ceiling((double)valoreAssex / 10) * 10;
                }
                return valoreAssex;
            }
            return 0;
        }

        /// <summary>
        /// Scans the points for the largest X value and rounds it up to a multiple of 10, so 253.4
        /// gives 260. Unlike GetDMTMaxItemValue, an exact multiple is kept as it is.
        /// </summary>
        internal double? GetVsMax(DataPointCollection<ScatterDataPoint> dataPoints)
        {
            double? max = 0;
            double maxVs = 0;
            foreach (ScatterDataPoint item in dataPoints)
            {
                if (item.XValue > maxVs)
                {
                    maxVs = item.XValue;
                }
            }
            // The running maximum starts at 0, so an empty collection, or one with no positive X,
            // returns 0.
            if (maxVs != 0)
            {
                max = Math.Ceiling(maxVs / 10) * 10;
            }
            return max;
        }

        /// <summary>
        /// Builds one series with two points at the origin and a transparent stroke, giving the
        /// chart a series that draws nothing visible.
        /// </summary>
        private List<ScatterLineSeries> ScatterLineFake()
        {

            List<ScatterLineSeries> lineSeriesList = new List<ScatterLineSeries>();
            ScatterLineSeries scatterLineSeries = new ScatterLineSeries();
            List<Dpoint> Ypoint = new List<Dpoint>()
                    {
                      new Dpoint { YValue = 0, XValue = 0 },
                       new Dpoint { YValue = 0, XValue = 0 }
                    };

            scatterLineSeries.ItemsSource = Ypoint;
            scatterLineSeries.XValueBinding = new Telerik.Windows.Controls.ChartView.PropertyNameDataPointBinding("XValue");
            scatterLineSeries.YValueBinding = new Telerik.Windows.Controls.ChartView.PropertyNameDataPointBinding("YValue");
            Style style = new Style(typeof(ScatterLineSeries));
            style.Setters.Add(new Setter { Property = Shape.StrokeProperty, Value = Brushes.Transparent });
            scatterLineSeries.Style = style;
            lineSeriesList.Add(scatterLineSeries);
            return lineSeriesList;
        }


        /// <summary>
        /// Turns pointList into a list of styled series. Runs of points with an X value fill the
        /// DataPoints of separate series. The full ordered point list, with null X entries where
        /// values are missing, is bound as ItemsSource of the last series added. Any exception is
        /// logged and the series built so far are returned.
        /// </summary>
        private List<ScatterLineSeries> ScatterLine(
            List<DataPointSerie> pointList, string tipo)
        {
            List<ScatterLineSeries> lineSeriesList = new List<ScatterLineSeries>();

            try
            {

                ScatterLineSeries scatterLineSeries = new ScatterLineSeries();
                int maxList = GraphsViewModel.GraphTest.DmtItems.Count;
                bool addNext = false;

                // Thickness precedence: 2 by default, replaced by graph.LineThickness when
                // non-zero, then by the overlay plot style when in overlay mode and that style
                // exists.
                double StrokeThickness_ = 2;

                if (graph.LineThickness != 0)
                {
                    StrokeThickness_ = graph.LineThickness;
                }

                if (MainViewModel.IsOverlay == true)
                {
                    if (MainViewModel.OverlayPlotStyle != null)
                    {
                        StrokeThickness_ = MainViewModel.OverlayPlotStyle.LineThickness;
                    }
                }

                Style style = new Style(typeof(ScatterLineSeries));
                style.Setters.Add(new Setter { Property = ScatterLineSeries.StrokeThicknessProperty, Value = StrokeThickness_ });

                BrushConverter bc = new BrushConverter();
                SolidColorBrush BrushColor = (SolidColorBrush)bc.ConvertFrom(Colore);


                // IdR draws in grey and IdR2 in white; every other key keeps the colour from
                // Colore.
                if (tipo == "IdR")
                {
                    BrushColor = (SolidColorBrush)bc.ConvertFrom("#808080");
                }
                if (tipo == "IdR2")
                {
                    BrushColor = (SolidColorBrush)bc.ConvertFrom("#FFFFFF");
                }

                // U0 and U0c get a style targeted at Path, with a 2-2 dash, thickness 1 and a
                // black stroke (grey for U0c). That style is later applied through
                // StrokeShapeStyle rather than the series Style.
                if (tipo == "U0" || tipo == "U0c")
                {
                    style = new Style(typeof(Path));
                    BrushColor = (SolidColorBrush)bc.ConvertFrom("#000000");
                    if (tipo == "IdR")
                    {
                        BrushColor = (SolidColorBrush)bc.ConvertFrom("#FF0000");
                    }
                    if (tipo == "U0c")
                    {
                        BrushColor = (SolidColorBrush)bc.ConvertFrom("#808080");
                    }
                    var collection = new DoubleCollection() { 2, 2 };

                    style.Setters.Add(new Setter { Property = Path.StrokeDashArrayProperty, Value = collection });

                    style.Setters.Add(new Setter { Property = Path.StrokeThicknessProperty, Value = 1.0 });

                    style.Setters.Add(new Setter { Property = Path.StrokeProperty, Value = BrushColor });
                }
                else
                {
                    style.Setters.Add(new Setter { Property = ScatterLineSeries.StrokeProperty, Value = BrushColor });
                }

                // This setter comes after the colour setters, so it adds a fixed thickness of 2
                // for IdR on top of the thickness chosen above.
                if (tipo == "IdR")
                {
                    style.Setters.Add(new Setter { Property = ScatterLineSeries.StrokeThicknessProperty, Value = 2.0 });
                }


                // A null or empty pointList skips the loop and returns an empty list.
                var max = pointList == null ? 0 : pointList.Count;

                List<Dpoint> Ypoint = new List<Dpoint>();

                if (max > 0)
                {

                    // The inner loop walks forward from i, collecting points until it meets a
                    // missing X. Because i is set to the last index that had an X, the outer loop
                    // resumes just after it.
                    for (int i = 0; i < max; i++)
                    {

                        scatterLineSeries = new ScatterLineSeries();
                        // A null Y value makes the cast to double throw; the catch then logs the
                        // error and returns the series collected so far.
                        for (int j = i; j < max; j++)
                        {

                            double? xValue = pointList[j].Xvalue;
                            double? yValue = pointList[j].Yvalue;
                            double yval_ = (double)yValue;
                            // With abs set, depth becomes elevation: the chart's reference Zabs
                            // minus the depth, using ZabsChart in overlay mode. For example, Zabs
                            // 100 and depth 3 give 97.
                            if (abs == true)
                            {
                                if (abs == true)
                                {
                                    yval_ = !MainViewModel.IsOverlay ? Zabs - (double)yValue : ZabsChart - (double)yValue;
                                }
                                else
                                {
                                    yval_ = (double)yValue;
                                }

                            }

                            if (xValue != null)
                            {
                                addNext = true;
                                if (xValue != null)
                                {
                                    // Coordinates are rounded to three decimals both in the bound
                                    // list and in the segment's own data points.
                                    Ypoint.Add(new Dpoint { YValue = Math.Round((double)yval_, 3), XValue = Math.Round((double)xValue, 3) });
                                    scatterLineSeries.DataPoints.Add(new ScatterDataPoint { YValue = Math.Round((double)yval_, 3), XValue = Math.Round((double)xValue, 3) });
                                }

                                i = j;

                            }
                            else
                            {
                                // A missing X closes the current run: a null X entry is stored as
                                // a separator, the segment series is styled and added, and the
                                // inner loop stops.
                                Ypoint.Add(new Dpoint { YValue = Math.Round((double)yval_, 3), XValue = null });
                                addNext = false;
                                if (tipo == "U0" || tipo == "U0c")
                                {
                                    scatterLineSeries.StrokeShapeStyle = style;
                                }
                                else
                                {
                                    scatterLineSeries.Style = style;
                                }


                                lineSeriesList.Add(scatterLineSeries);
                                break;
                            }
                        }

                    }
                    // addNext is true when the last point visited had an X. The open segment
                    // series then receives the style and the whole Ypoint list as its ItemsSource.
                    // Otherwise a fresh series bound to the same list is added.
                    if (addNext)
                    {
                        if (tipo == "U0" || tipo == "U0c")
                        {
                            scatterLineSeries.StrokeShapeStyle = style;
                        }
                        else
                        {
                            scatterLineSeries.Style = style;
                        }
                        scatterLineSeries.ItemsSource = Ypoint;
                        scatterLineSeries.XValueBinding = new Telerik.Windows.Controls.ChartView.PropertyNameDataPointBinding("XValue");
                        scatterLineSeries.YValueBinding = new Telerik.Windows.Controls.ChartView.PropertyNameDataPointBinding("YValue");

                        lineSeriesList.Add(scatterLineSeries);
                    }

                    else if (Ypoint.Count > 0)
                    {
                        scatterLineSeries = new ScatterLineSeries();
                        if (tipo == "U0" || tipo == "U0c")
                        {
                            scatterLineSeries.StrokeShapeStyle = style;
                        }
                        else
                        {
                            scatterLineSeries.Style = style;
                        }
                        scatterLineSeries.ItemsSource = Ypoint;
                        scatterLineSeries.XValueBinding = new Telerik.Windows.Controls.ChartView.PropertyNameDataPointBinding("XValue");
                        scatterLineSeries.YValueBinding = new Telerik.Windows.Controls.ChartView.PropertyNameDataPointBinding("YValue");

                        lineSeriesList.Add(scatterLineSeries);
                    }
                    return lineSeriesList;


                }
                return lineSeriesList;
            }
            catch (Exception ex)
            {
                // Logs the exception with this method's name and returns the series built before
                // the failure.
                Log.WriteLog("386", "Series.ScatterLine", ex.ToString());
                return lineSeriesList;
            }
        }


        /// <summary>
        /// Builds a stepped Vs profile from the DMT items. Each item becomes two copies at ZRef
        /// minus and plus half the distance to the next item. An empty item is inserted wherever
        /// consecutive intervals do not meet. Elevations are the current test's Zabs minus the
        /// shifted depth.
        /// </summary>
        internal static ObservableCollection<ElabTIMainListItem> GetTIFromDMT(GraphsViewModel graphsViewModel)
        {
            ObservableCollection<DmtElabItem> points = graphsViewModel.GraphTest.DmtItems;

            ObservableCollection<ElabTIMainListItem> result_ = new ObservableCollection<ElabTIMainListItem>();
            foreach (var item in points)
            {
                result_.Add(new ElabTIMainListItem { ZRef = item.Depth, Zabs = item.Zabs, VsDMT = item.DmtVs });
            }

            ObservableCollection<ElabTIMainListItem> result = new ObservableCollection<ElabTIMainListItem>();
            if (result_ == null)
            {
                return result;
            }

            bool inizio = true;
            ElabTIMainListItem pointOld = null;
            // Elevation comes from ReportDataSource.CurrentTest, not from the graph test, so the
            // two must refer to the same test for Zabs to match.
            Test test = ReportDataSource.CurrentTest;
            int countResult = result_ == null ? 0 : result_.Count;
            double Zabs = test.Zabs;
            // The last item has no successor, so it reuses the previous half spacing, or 0.2 when
            // there is only one item. For depths 1.0, 1.2 and 1.6 the intervals are 0.9 to 1.1,
            // 1.0 to 1.4 and 1.4 to 1.8.
            double halfSpasing = 0.2;
            for (int i = 0; i < countResult; i++)
            {
                if (i < countResult - 1)
                {
                    halfSpasing = (result_[i + 1].ZRef - result_[i].ZRef) / 2;
                }
                ElabTIMainListItem pointPre = result_[i].ShallowCopy(result_[i]);
                ElabTIMainListItem pointAftr = result_[i].ShallowCopy(result_[i]);
                pointPre.ZRef = result_[i].ZRef - halfSpasing;
                pointPre.Zabs = Zabs - (result_[i].ZRef - halfSpasing);
                pointAftr.ZRef = result_[i].ZRef + halfSpasing;
                pointAftr.Zabs = Zabs - (result_[i].ZRef + halfSpasing);
                // Comparing the previous interval's bottom with this one's top, rounded to three
                // decimals, finds breaks. In the example above, 1.1 against 1.0 differs, so an
                // empty item with only ZRef 1.0 and its Zabs is added before the second interval.
                if (inizio == false)
                {
                    if (Math.Round(pointOld.ZRef, 3) != Math.Round(pointPre.ZRef, 3))
                    {
                        inizio = false;
                        ElabTIMainListItem dpointSpace = new ElabTIMainListItem();
                        dpointSpace.ZRef = pointPre.ZRef;
                        dpointSpace.Zabs = pointPre.Zabs;
                        result.Add(dpointSpace);
                    }
                }
                inizio = false;
                // Stores a copy of this item's bottom edge for the gap check on the next item.
                pointOld = pointAftr.ShallowCopy(pointAftr);
                result.Add(pointPre);
                result.Add(pointAftr);

            }
            return result;
        }
        /// <summary>
        /// Expands the TI Vs list (wave "S") or the Vp list (any other wave) into a stepped
        /// profile. Each point's half-thickness comes from Options.GetDeltaZfromVsFile for the
        /// test's folder. An empty list returns an empty result.
        /// </summary>
        internal static ObservableCollection<ElabTIMainListItem> GetTiItems(GraphsViewModel graphsViewModel, string wave = "S")
        {
            ObservableCollection<ElabTIMainListItem> points = wave == "S" ? graphsViewModel.GraphTest.TiElabMainListVs : graphsViewModel.GraphTest.TiElabMainListVp;


            ObservableCollection<ElabTIMainListItem> result = new ObservableCollection<ElabTIMainListItem>();
            if (points == null || points.Count == 0)
            {
                return result;
            }
            double DeltaZ = 0.5;
            ElabTIMainListItem pointOld = null;
            // The test is looked up by the graph test's name. If no site test has that name, test
            // is null and reading Zabs throws, with nothing here to catch it.
            Test test = ReportDataSource.GetSite().Tests.FirstOrDefault(x => x.Name == graphsViewModel.GraphTest.Name);
            int count = points == null ? 0 : points.Count;
            double Zabs = test.Zabs;
            double MaxDistance = wave == "S" ? ReportDataSource.CurrentOptions.GraphicOptions.MaxDistanceVS : ReportDataSource.CurrentOptions.GraphicOptions.MaxDistanceVP;
            for (int i = 0; i < count; i++)
            {
                ElabTIMainListItem pointPre = points[i].ShallowCopy(points[i]);
                ElabTIMainListItem pointAftr = points[i].ShallowCopy(points[i]);
                // DeltaZ is recomputed per point as half of the value returned for that point. A
                // returned value of 1 at ZRef 5 gives an interval from 4.5 to 5.5.
                DeltaZ = Options.GetDeltaZfromVsFile(test.FolderName, points[i], wave) / 2;
                pointPre.ZRef = points[i].ZRef - DeltaZ;
                pointPre.Zabs = Zabs - (points[i].ZRef - DeltaZ);
                pointAftr.ZRef = points[i].ZRef + DeltaZ;
                pointAftr.Zabs = Zabs - (points[i].ZRef + DeltaZ);

                // For every point after the first, if the previous bottom edge differs from this
                // top edge at three decimals, an empty spacer item is placed a quarter of the
                // layer thickness above the top edge. For example, top 4.5 with DeltaZ 0.5 puts it
                // at 4.25.
                if (i > 0)
                {
                    if (Math.Round(pointOld.ZRef, 3) != Math.Round(pointPre.ZRef, 3))
                    {
                        ElabTIMainListItem dpointSpace = new ElabTIMainListItem();
                        dpointSpace.ZRef = pointPre.ZRef - DeltaZ / 2;
                        dpointSpace.Zabs = Zabs - (pointPre.ZRef - DeltaZ / 2);
                        result.Add(dpointSpace);
                    }
                }

                pointOld = pointAftr.ShallowCopy(pointAftr);
                result.Add(pointPre);
                result.Add(pointAftr);

            }



            double Max = result.Max(x => x.ZRef);
            double MaxAb = result.Max(x => x.Zabs);

            return result;
        }

        /// <summary>
        /// Draws thrust against depth as a single series coloured by Colore with thickness 2.
        /// Missing thrust values are kept as null X entries in the bound list. VAxisInit(newAbs)
        /// runs first, before abs is read in the loop.
        /// </summary>
        internal List<ScatterLineSeries> FootStepThrust(ObservableCollection<ElabThrustMainListItem> points, bool? newAbs, bool isOverlay = false)
        {
            VAxisInit(newAbs);
            List<ScatterLineSeries> lineSeriesList = new List<ScatterLineSeries>();
            var countPoint = points == null ? 0 : points.Count;
            ScatterLineSeries scatterLineSeries = new ScatterLineSeries();
            Style styleItemsSeries = new Style(typeof(ScatterLineSeries));
            BrushConverter bc = new BrushConverter();
            SolidColorBrush BrushColor = (SolidColorBrush)bc.ConvertFrom(Colore);

            List<Dpoint> Ypoint = new List<Dpoint>();
            for (int i = 0; i < countPoint; i++)
            {
                styleItemsSeries = new Style(typeof(ScatterLineSeries));
                scatterLineSeries = new ScatterLineSeries();

                double? xValue = null;
                // The inner loop runs from i to the end and leaves i at the last index, so the
                // outer loop makes only one pass over the points.
                for (int j = i; j < countPoint; j++)
                {
                    xValue = points[j].Thrust;
                    double yValue = points[j].ZRef;
                    // With abs set, each point's stored Zabs is used as the vertical value instead
                    // of ZRef.
                    if (abs == true)
                    {
                        yValue = points[j].Zabs;
                    }

                    if (xValue != null)
                    {
                        Ypoint.Add(new Dpoint { YValue = (double)yValue, XValue = (double)xValue });

                        i = j;
                    }
                    else
                    {
                        // A missing thrust does not end the series; it only adds a null X entry at
                        // that depth.
                        Ypoint.Add(new Dpoint { YValue = (double)yValue, XValue = null });
                        i = j;
                    }
                }
            }

            // The style is applied to whichever series instance the loop left last, which is the
            // one bound below.
            styleItemsSeries.Setters.Add(new Setter { Property = ScatterLineSeries.StrokeProperty, Value = BrushColor });
            styleItemsSeries.Setters.Add(new Setter { Property = ScatterLineSeries.StrokeThicknessProperty, Value = 2.0 });
            scatterLineSeries.Style = styleItemsSeries;


            if (Ypoint.Count > 0)
            {
                scatterLineSeries.ItemsSource = Ypoint;
                scatterLineSeries.XValueBinding = new Telerik.Windows.Controls.ChartView.PropertyNameDataPointBinding("XValue");
                scatterLineSeries.YValueBinding = new Telerik.Windows.Controls.ChartView.PropertyNameDataPointBinding("YValue");
                lineSeriesList.Add(scatterLineSeries);
            }


            // With no points, the same styled series is bound to two origin points, so the caller
            // still receives one series.
            if (lineSeriesList.Count == 0)
            {
                ScatterLineSeries scatterLineSeriesF = new ScatterLineSeries();
                Ypoint.Add(new Dpoint { YValue = 0, XValue = 0 });
                Ypoint.Add(new Dpoint { YValue = 0, XValue = 0 });
                scatterLineSeries.ItemsSource = Ypoint;
                scatterLineSeries.XValueBinding = new Telerik.Windows.Controls.ChartView.PropertyNameDataPointBinding("XValue");
                scatterLineSeries.YValueBinding = new Telerik.Windows.Controls.ChartView.PropertyNameDataPointBinding("YValue");
                lineSeriesList.Add(scatterLineSeries);

            }

            return lineSeriesList;
        }


    }
}
