/*
 * Turns elaborated test results into stepped "footstep" chart data and draws it with Telerik
 * scatter-line series. The static builders read depth-ordered values from the test on the graphs
 * view model and emit two items per interval, one at its top depth and one at its bottom depth,
 * both carrying the same value. This makes the plotted line run vertically down each interval and
 * jump horizontally to the next one. Some builders also insert a value-less item to break the line
 * between intervals. FootStep then maps one value column of such a collection onto X and depth or
 * elevation onto Y, styled from graph, overlay or sensor settings.
 */
using log4net;
using log4net.Core;
using Sdmt.BusinessObjects;
using Sdmt.Classes;
using Sdmt.Model;
using Sdmt.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Telerik.Windows.Controls.ChartView;

namespace Sdmt.View.Charts
{
    public partial class Series
    {
        /// <summary>
        /// Footstep series
        /// </summary>
        /// <param name="points"></param>
        /// <param name="tipo"></param>
        /// <param name="newAbs"></param>
        /// <returns></returns>
        internal List<ScatterLineSeries> FootStep(ObservableCollection<ElabTIMainListItem> points, string tipo, bool? newAbs, string sensor = null, bool isOverlay = false)
        {
            try
            {
                // Axis setup runs first and receives the same nullable flag before any series is
                // built.
                VAxisInit(newAbs);
                #region Active DmtItems
                double depthmax = 0;
                // Max throws on an empty sequence, so depthmax stays 0 when the test has no DMT
                // items.
                if (GraphsViewModel.GraphTest.DmtItems.Count > 0)
                {
                    depthmax = GraphsViewModel.GraphTest.DmtItems.Max(x => x.Depth);
                }
                #endregion

                #region Graph init

                #region Value test
                // Defaults are a 2-unit stroke and no dots; graph preferences replace them only
                // when they are positive.
                double lineSize = 2;
                if (graph != null && graph.LineThickness > 0)
                {
                    lineSize = Convert.ToDouble(graph.LineThickness);
                }
                double dotSize = 0;
                if (graph != null && graph.DotSize > 0)
                {
                    dotSize = Convert.ToDouble(graph.DotSize);
                }
                #endregion

                #region Se in overlay applica sempre ambedue lo stile di linea e quello dei punti già impostato nelle preferenze per le linee in verde
                // This check comes after the graph settings, so in overlay mode the overlay plot
                // style takes precedence over both of them.
                if (MainViewModel.IsOverlay && MainViewModel.OverlayPlotStyle != null)
                {
                    lineSize = MainViewModel.OverlayPlotStyle.LineThickness;
                    dotSize = MainViewModel.OverlayPlotStyle.DotSize;
                }
                #endregion

                List<ScatterLineSeries> lista = new List<ScatterLineSeries>();
                int pointCount = 0;
                // A null collection is treated like an empty one, which leads to the placeholder
                // series built at the end.
                pointCount = points != null ? points.Count : 0;
                ScatterLineSeries mainSeries = new ScatterLineSeries();
                #endregion

                #region Series
                Style dataPointStyle = new Style(typeof(ScatterLineSeries));

                var converter = new System.Windows.Media.BrushConverter();
                // Colore is parsed by BrushConverter, so it must be a string that converter
                // accepts; a bad value throws and ends in the catch below. Outside overlay, sensor
                // "UP" forces blue and "LOW" forces red, and any other sensor keeps Colore.
                SolidColorBrush coloreFinale = (SolidColorBrush)converter.ConvertFrom(Colore);
                if (!isOverlay)
                {
                    if (sensor != null && sensor == "UP")
                    {
                        coloreFinale = Brushes.Blue;
                    }
                    else if (sensor != null && sensor == "LOW")
                    {
                        coloreFinale = Brushes.Red;
                    }

                }
                #endregion

                List<Dpoint> pointList = new List<Dpoint>();
                // Each inner step sets i = j, so the inner loop walks every point once and leaves
                // i at pointCount - 1; the outer increment then ends the loop. For 3 points, j
                // runs 0, 1, 2, i becomes 2, then 3, and the loop exits. All points therefore land
                // in one list and one series.
                for (int i = 0; i < pointCount; i++)
                {
                    // Style and series are recreated on the single outer pass; these instances are
                    // the ones configured and returned below.
                    dataPointStyle = new Style(typeof(ScatterLineSeries));
                    mainSeries = new ScatterLineSeries();

                    double? width = null;
                    // width is declared outside this loop, so with an unrecognised tipo it is
                    // never assigned and stays null for every point.
                    for (int j = i; j < pointCount; j++)
                    {
                        #region Point
                        // tipo picks which value column becomes X: "vs" maps to VsMedia, "vsDMT"
                        // to VsDMT, "rho" to Rho and "G0" to G0.
                        switch (tipo)
                        {
                            case "vs":
                                width = points[j].VsMedia;
                                break;
                            case "vsDMT":
                                width = points[j].VsDMT;
                                break;
                            case "rho":
                                width = points[j].Rho;
                                break;
                            case "G0":
                                width = points[j].G0;
                                break;
                            default:
                                break;
                        }

                        // Y is the reference depth unless abs is exactly true, in which case the
                        // absolute elevation is used; a null abs behaves like false.
                        double Zabs1 = points[j].ZRef;
                        if (abs != null)
                        {
                            if (abs == true)
                            {
                                Zabs1 = points[j].Zabs;
                            }
                        }
                        if (width != null)
                        {

                            #region Valid point

                            // A point with a value keeps both coordinates.
                            pointList.Add(new Dpoint { XValue = width, YValue = Zabs1 });
                            i = j;
                            #endregion
                        }
                        else
                        {
                            #region Empty point
                            double? nullValue = null;
                            // A point without a value keeps its depth but has a null X. The
                            // value-less break items produced by the builders below end up here
                            // and leave holes in the footstep line.
                            pointList.Add(new Dpoint { XValue = nullValue, YValue = Zabs1 });

                            i = j;
                            #endregion
                        }

                        #endregion
                    }
                }

                #region Footstep with many holes
                // Colour and thickness are applied through a style on the series rather than set
                // directly on it.
                dataPointStyle.Setters.Add(new Setter
                {
                    Property = ScatterLineSeries.StrokeProperty,
                    Value = coloreFinale
                });
                if (tipo == "vsDMT")
                {
                    dataPointStyle.Setters.Add(new Setter
                    {
                        Property = ScatterLineSeries.StrokeThicknessProperty,
                        Value = lineSize
                    });
                }
                else
                {
                    dataPointStyle.Setters.Add(new Setter
                    {
                        Property = ScatterLineSeries.StrokeThicknessProperty,
                        Value = lineSize
                    });

                }
                mainSeries.Style = dataPointStyle;
                // The series is added only when at least one point was produced, which with this
                // loop means whenever the input had any points.
                if (pointList.Count > 0)
                {
                    mainSeries.ItemsSource = pointList;
                    mainSeries.XValueBinding = new PropertyNameDataPointBinding("XValue");
                    mainSeries.YValueBinding = new PropertyNameDataPointBinding("YValue");
                    lista.Add(mainSeries);
                }
                #endregion

                #region If item's not available then exit
                // Reached only for null or empty input. Two (0,0) points are added so callers
                // still receive exactly one series instead of an empty list.
                if (lista.Count == 0)
                {
                    pointList.Add(new Dpoint { YValue = 0, XValue = 0 });
                    pointList.Add(new Dpoint { YValue = 0, XValue = 0 });
                    mainSeries.ItemsSource = pointList;
                    mainSeries.XValueBinding = new PropertyNameDataPointBinding("XValue");
                    mainSeries.YValueBinding = new PropertyNameDataPointBinding("YValue");
                    lista.Add(mainSeries);

                    return lista;
                }
                #endregion

                #region Graph final rendering

                return lista;
                #endregion
            }
            catch (Exception err)
            {
                // Any failure is logged with its stack trace, and an empty list is returned, so
                // callers must cope with receiving no series.
                Sdmt.Classes.Log.WriteLog("1235", "Series.FootStep", err.Message + " " + err.StackTrace);
                return new List<ScatterLineSeries>();
            }
        }

        /// <summary>
        /// Builds footstep items for averaged P-wave velocities. Each averaged depth Zavg[i]
        /// becomes a top item at that depth and a bottom item at the next averaged depth, or at the
        /// P-wave base depth for the last one, both carrying vsAvg[i]. Example: Zavg = [1, 2], base
        /// 3.5, test Zabs 100, Vs [150, 200] gives (1, 99, 150), (2, 98, 150), (2, 98, 200), (3.5,
        /// 96.5, 200).
        /// </summary>
        internal static ObservableCollection<ElabTIMainListItem> GetVpPiAvgItems(GraphsViewModel graphsViewModel)
        {
            ObservableCollection<ElabTIMainListItem> ret = new ObservableCollection<ElabTIMainListItem>();
            try
            {
                string code = graphsViewModel.GraphTest.Code;
                // Elevation of each item is the test's Zabs minus its depth, so a depth of 2 under
                // a Zabs of 100 gives 98.
                double Zabs = BusinessObjects.ReportDataSource.GetTestById(code).Zabs;
                var vsAvg = graphsViewModel.GraphTest.PiElabNewVp.VsAvg;
                var Zavg = graphsViewModel.GraphTest.PiElabNewVp.GetZavg();
                // A null depth list yields no items. vsAvg is indexed in step with Zavg, so it
                // needs at least as many entries.
                int num = Zavg != null ? Zavg.Count : 0;

                bool first = true;
                double metriPerTratto = ReportDataSource.CurrentOptions.GraphicOptions.MaxDistanceVP;
                // Bottom of the last interval, taken from the "P" pseudo-interval on the "LOW"
                // sensor.
                var baseDepth = PseudoInterval.GetMaxDepth(code, "P", "LOW");
                for (int i = 0; i < num; i++)
                {
                    double z = Zavg[i];
                    // For every interval except the last, the bottom depth equals the next
                    // interval's top, so consecutive steps join.
                    double nextZ = i == Zavg.Count - 1 ? baseDepth : Zavg[i + 1];
                    double distance = Math.Round(Math.Abs(nextZ - z), 3);

                    ElabTIMainListItem item = new ElabTIMainListItem
                    {
                        ZRef = z,
                        Zabs = Zabs - z,
                        VsMedia = vsAvg[i].Vs
                    };
                    ElabTIMainListItem item2 = new ElabTIMainListItem
                    {
                        ZRef = nextZ,
                        Zabs = Zabs - nextZ,
                        VsMedia = vsAvg[i].Vs
                    };

                    // For every interval but the first, a break item is inserted before the step
                    // when the interval is taller than MaxDistanceVP (after rounding to 3
                    // decimals). The break has the step's top depth but no VsMedia. Example: an
                    // interval from 2 to 3.5 is 1.5 tall, so with a limit of 1 a break is inserted
                    // at depth 2.
                    if (!first && distance > metriPerTratto)
                    {
                        first = false;
                        ElabTIMainListItem item3 = new ElabTIMainListItem
                        {
                            ZRef = item.ZRef,
                            Zabs = item.Zabs
                        };
                        ret.Add(item3);
                    }
                    first = false;
                    item2.ShallowCopy(item2);
                    // The order is the break item if any, then the top item, then the bottom item.
                    // FootStep relies on this order to draw the steps.
                    ret.Add(item);
                    ret.Add(item2);
                }
            }
            catch (Exception err)
            {
                // Errors are only logged, so the caller gets whatever items were added before the
                // failure.
                Log.W($"GetVpPiAvgItems error: {err.Message}\n{err.StackTrace}");
            }
            return ret;
        }

        /// <summary>
        /// Same footstep construction as the P-wave version, but for averaged S-wave results. Each
        /// item also carries G0 and Rho, indexed in step with Zavg, so FootStep can plot any of
        /// those columns.
        /// </summary>
        internal static ObservableCollection<ElabTIMainListItem> GetPiAvgItems(GraphsViewModel GraphsViewModel)
        {
            ObservableCollection<ElabTIMainListItem> ret = new ObservableCollection<ElabTIMainListItem>();
            try
            {
                string code = GraphsViewModel.GraphTest.Code;
                double Zabs = BusinessObjects.ReportDataSource.GetTestById(code).Zabs;
                var vsAvg = GraphsViewModel.GraphTest.PiElabVs.VsAvg;
                var rhoAvg = GraphsViewModel.GraphTest.PiElabVs.RhoAvg;
                var g0Avg = GraphsViewModel.GraphTest.PiElabVs.G0Avg;
                // A null depth list yields no items.
                var Zavg = GraphsViewModel.GraphTest.PiElabVs.GetZavg();
                int num = Zavg != null ? Zavg.Count : 0;

                bool first = true;
                ElabTIMainListItem itemFirst = null;
                double metriPerTratto = ReportDataSource.CurrentOptions.GraphicOptions.MaxDistanceVS;

                // Bottom of the last interval, taken from the "S" pseudo-interval on the "LOW"
                // sensor.
                var baseDepth = PseudoInterval.GetMaxDepth(code, "S", "LOW");
                for (int i = 0; i < num; i++)
                {
                    double z = Zavg[i];
                    double nextZ = i == (Zavg.Count - 1) ? baseDepth : Zavg[i + 1];
                    double distance = Math.Round(Math.Abs(nextZ - z), 3);

                    ElabTIMainListItem item = new ElabTIMainListItem
                    {
                        ZRef = Zavg[i],
                        Zabs = Zabs - Zavg[i],
                        VsMedia = vsAvg[i].Vs,
                        G0 = g0Avg[i].G0,
                        Rho = rhoAvg[i].Rho

                    };
                    ElabTIMainListItem item2 = new ElabTIMainListItem
                    {
                        ZRef = nextZ,
                        Zabs = Zabs - nextZ,
                        VsMedia = vsAvg[i].Vs,
                        G0 = g0Avg[i].G0,
                        Rho = rhoAvg[i].Rho
                    };

                    // Here the break criterion is continuity rather than interval height. A
                    // value-less item is inserted when the previous step's bottom depth and this
                    // step's top depth differ after rounding to 3 decimals.
                    if (!first && Math.Round(itemFirst.ZRef, 3) != Math.Round(item.ZRef, 3))
                    {
                        first = false;

                        ElabTIMainListItem item3 = new ElabTIMainListItem
                        {
                            ZRef = item.ZRef,
                            Zabs = item.Zabs
                        };
                        ret.Add(item3);
                    }
                    first = false;
                    // itemFirst holds the previous step's bottom item; it is read by the
                    // continuity check on the next pass.
                    itemFirst = item2.ShallowCopy(item2);
                    ret.Add(item);
                    ret.Add(item2);
                }
            }
            catch (Exception err)
            {
                // Errors are only logged; the items built so far are returned.
                Log.W($"GetPiAvgItems error: {err.Message}\n{err.StackTrace}");
            }
            return ret;
        }

        /// <summary>
        /// Builds footstep items for DMT thrust, one top/bottom pair per DMT item, with no break
        /// items. It returns an empty collection when there are no DMT items.
        /// </summary>
        internal static ObservableCollection<Sdmt.Model.Chart.ElabThrustMainListItem> ELabThrustItems(GraphsViewModel graphsViewModel)
        {
            ObservableCollection<Sdmt.Model.Chart.ElabThrustMainListItem> ret = new ObservableCollection<Sdmt.Model.Chart.ElabThrustMainListItem>();
            var items = graphsViewModel.GraphTest.DmtItems;
            if (items == null || items.Count == 0)
            {
                return ret;
            }

            double Zabs = BusinessObjects.ReportDataSource.GetTestById(graphsViewModel.GraphTest.Code).Zabs;
            int num = items != null ? items.Count : 0;
            // The last step closes at the deepest DMT depth. If the last item is already the
            // deepest, that step has zero height.
            double baseDepth = items.Max(x => x.Depth);
            for (int i = 0; i < num; i++)
            {
                double z = items[i].Depth;
                // Items are paired with their successor in list order, so they are expected to be
                // sorted by depth.
                double nextZ = i == num - 1 ? baseDepth : items[i + 1].Depth;
                Sdmt.Model.Chart.ElabThrustMainListItem item = new Sdmt.Model.Chart.ElabThrustMainListItem
                {
                    ZRef = items[i].Depth,
                    Zabs = Zabs - items[i].Depth,
                    Thrust = items[i].Thrust
                };
                Sdmt.Model.Chart.ElabThrustMainListItem item2 = new Sdmt.Model.Chart.ElabThrustMainListItem
                {
                    ZRef = nextZ,
                    Zabs = Zabs - nextZ,
                    Thrust = items[i].Thrust,
                };
                ret.Add(item);
                ret.Add(item2);
            }
            return ret;
        }

        /// <summary>
        /// Per-sensor P-wave footsteps. Each elaborated parameter row gives a top/bottom pair
        /// carrying Vs, G0 and Rho, and intervals taller than MaxDistanceVP get a preceding break
        /// item, as in the averaged P-wave builder.
        /// </summary>
        internal static ObservableCollection<ElabTIMainListItem> GetVpPiItems(GraphsViewModel graphsViewModel, string sensor)
        {
            ObservableCollection<ElabTIMainListItem> ret = new ObservableCollection<ElabTIMainListItem>();
            try
            {
                string code = graphsViewModel.GraphTest.Code;
                double Zabs = BusinessObjects.ReportDataSource.GetTestById(code).Zabs;
                // Only "UP" selects the upper sensor's rows; any other value, including null,
                // selects the lower sensor.
                var items = sensor == "UP" ? graphsViewModel.GraphTest.PiElabNewVp.UpElabParam : graphsViewModel.GraphTest.PiElabNewVp.LowElabParam;
                if (items == null)
                {
                    return ret;
                }

                int num = items != null ? items.Count : 0;

                bool first = true;
                double metriPerTratto = ReportDataSource.CurrentOptions.GraphicOptions.MaxDistanceVP;
                // The last interval closes at the P-wave base depth for the same sensor string.
                var baseDepth = PseudoInterval.GetMaxDepth(code, "P", sensor);
                for (int i = 0; i < num; i++)
                {
                    double z = items[i].Z;
                    double nextZ = i == num - 1 ? baseDepth : items[i + 1].Z;
                    double distance = Math.Round(Math.Abs(nextZ - z), 3);
                    ElabTIMainListItem item = new ElabTIMainListItem
                    {
                        ZRef = items[i].Z,
                        Zabs = Zabs - items[i].Z,
                        VsMedia = items[i].Vs,
                        G0 = items[i].G0,
                        Rho = items[i].Rho
                    };
                    ElabTIMainListItem item2 = new ElabTIMainListItem
                    {
                        ZRef = nextZ,
                        Zabs = Zabs - nextZ,
                        VsMedia = items[i].Vs,
                        G0 = items[i].G0,
                        Rho = items[i].Rho
                    };

                    // The first interval never gets a break, whatever its height.
                    if (!first && distance > metriPerTratto)
                    {
                        first = false;
                        ElabTIMainListItem item3 = new ElabTIMainListItem
                        {
                            ZRef = item.ZRef,
                            Zabs = item.Zabs
                        };
                        ret.Add(item3);
                    }
                    first = false;
                    item2.ShallowCopy(item2);
                    ret.Add(item);
                    ret.Add(item2);
                }
                // A failure part-way through is logged, and the partial collection is returned
                // from the catch.
                return ret;
            }
            catch (Exception err)
            {
                Log.W($"GetVpPiItems error: {err.Message}\n{err.StackTrace}");
                return ret;
            }
        }

        /// <summary>
        /// Per-sensor S-wave footsteps, built the same way as the averaged S-wave version with the
        /// continuity-based break check. There is no exception handling here, so failures reach the
        /// caller.
        /// </summary>
        internal static ObservableCollection<ElabTIMainListItem> GetVsPiItems(GraphsViewModel graphsViewModel, string sensor)
        {
            ObservableCollection<ElabTIMainListItem> ret = new ObservableCollection<ElabTIMainListItem>();
            string code = graphsViewModel.GraphTest.Code;
            double Zabs = BusinessObjects.ReportDataSource.GetTestById(code).Zabs;
            // Only "UP" selects the upper sensor's rows. A null row list gives zero iterations and
            // an empty result.
            var items = sensor == "UP" ? graphsViewModel.GraphTest.PiElabVs.UpElabParam : graphsViewModel.GraphTest.PiElabVs.LowElabParam;

            int num = items != null ? items.Count : 0;

            bool first = true;
            ElabTIMainListItem itemFirst = null;
            double metriPerTratto = ReportDataSource.CurrentOptions.GraphicOptions.MaxDistanceVS;
            // The last interval closes at the S-wave base depth for the same sensor string.
            var baseDepth = PseudoInterval.GetMaxDepth(code, "S", sensor);
            for (int i = 0; i < num; i++)
            {
                double z = items[i].Z;
                double nextZ = i == num - 1 ? baseDepth : items[i + 1].Z;
                double distance = Math.Round(Math.Abs(nextZ - z), 3);
                ElabTIMainListItem item = new ElabTIMainListItem
                {
                    ZRef = items[i].Z,
                    Zabs = Zabs - items[i].Z,
                    VsMedia = items[i].Vs,
                    G0 = items[i].G0,
                    Rho = items[i].Rho
                };
                ElabTIMainListItem item2 = new ElabTIMainListItem
                {
                    ZRef = nextZ,
                    Zabs = Zabs - nextZ,
                    VsMedia = items[i].Vs,
                    G0 = items[i].G0,
                    Rho = items[i].Rho
                };

                // A break item is inserted when the previous bottom and this top differ after
                // rounding to 3 decimals.
                if (!first && Math.Round(itemFirst.ZRef, 3) != Math.Round(item.ZRef, 3))
                {
                    first = false;
                    ElabTIMainListItem item3 = new ElabTIMainListItem
                    {
                        ZRef = item.ZRef,
                        Zabs = item.Zabs
                    };
                    ret.Add(item3);
                }
                first = false;
                // itemFirst keeps the previous bottom item for the next continuity check.
                itemFirst = item2.ShallowCopy(item2);
                ret.Add(item);
                ret.Add(item2);
            }
            return ret;
        }
    }
}
