/*
 * Builds the chart series for one measured or derived parameter, chosen by the PropertyType passed
 * to ElabParam. For most parameters it finds the matching entry in the view model's chart settings
 * list and reads its PlotType, or the shared overlay style when overlay mode is on. From that
 * value it decides whether to build the line series into MainSeries, the point series into
 * MainPointSeries, or both. Line series that hold a single data point are gathered into
 * SinglePointsSerie, which is raised above the others. A few parameters skip the settings and
 * always build a fixed kind of series, and the footstep and thrust plots take their data from the
 * item lists passed in. Results stay in fields of the class, and a field that the chosen case does
 * not assign keeps the value from an earlier call.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;

using System.Windows.Controls;
using System.Windows;
using Telerik.Windows.Controls.ChartView;
using Sdmt.Classes;
using Sdmt.ViewModel;
using Sdmt.Model;
using Sdmt.ElabMIT;
using System.Windows.Documents;
using Sdmt.Model.Chart;
using Telerik.Windows.Controls;
using WPFCustomMessageBox;

namespace Sdmt.View.Charts
{
    public partial class Series
    {
        #region  "private sub"

        /// <summary>
        /// Elaborazione dei parametri MIT
        /// </summary>
        /// <param name="par"></param>
        /// <param name="newAbs"></param>
        /// <param name="items"></param>
        /// <param name="overlay"></param>
        /// <param name="sensor"></param>
        /// <param name="itemsThrust"></param>
        internal void ElabParam(PropertyType par, bool? newAbs,
            ObservableCollection<ElabTIMainListItem> items = null,
            bool overlay = false,
            string sensor = null,
            ObservableCollection<ElabThrustMainListItem> itemsThrust = null
            )
        {
            // Any exception below is logged and swallowed, so the caller gets no signal.
            // Properties assigned before the failure keep their new values, and the rest keep
            // whatever they held before.
            try
            {
                // Holds the line series that have exactly one data point. Each case that calls
                // SinglePoints first refills it with FindAll on the MainSeries it has just built.
                // The empty starting list is therefore always replaced before use, and one
                // parameter's list is never passed on to another.
                List<ScatterLineSeries> listToPoint = new List<ScatterLineSeries>();

                // The chart settings are read from the view model on every call, so a change to
                // the settings list takes effect at the next call.
                GraphsList = MainViewModel.GraphsList;
                // The fresh instance is replaced by the FirstOrDefault lookup in most cases, which
                // can leave it null. Cases with no lookup, such as U0 and IdR, leave this fresh
                // instance in place.
                graph = new GraphList();
                // Each case handles one parameter. The cases with a settings lookup follow the
                // same steps: find the entry, derive the flags from PlotType, then call the
                // builders. There is no default case, so a PropertyType value without a case
                // changes only GraphsList and graph, and every series field keeps its earlier
                // value.
                switch (par)
                {
                    #region  "Insitu Test"

                    //Delta p plot
                    case PropertyType.DeltaP:
                        // FirstOrDefault returns the first entry whose PlotParam text equals the
                        // enum name, or null when none matches. If GraphsList itself is null, the
                        // LINQ call throws, and the catch at the end logs the error.
                        graph = GraphsList.FirstOrDefault(x => x.PlotParam == ElabMIT.PlotParameter.DeltaP.ToString());

                        // With no DeltaP entry in the settings, nothing is built. MainSeries,
                        // MainPointSeries and SinglePointsSerie then keep whatever they held from
                        // an earlier call.
                        if (graph != null)
                        {
                            // PlotType decides what is built. A value of 0 or 1 builds only the
                            // line series, 2 builds only the point series, and 3 builds both. Any
                            // other value builds nothing for this parameter.
                            var boolLeftGraph = graph.PlotType <= 1;
                            // Example: PlotType 3 gives boolLeftGraph false and boolPointGraph
                            // true, so the line branch still runs through the second operand, and
                            // the point branch runs as well. A negative PlotType also passes the
                            // "<= 1" test above and is treated as line only.
                            var boolPointGraph = graph.PlotType == 3;
                            // The raw value is kept because the point-only style (2) is not
                            // expressed by either flag. It is tested only in the point-series
                            // branch.
                            var valueMainPlot = graph.PlotType;

                            // In overlay mode, a shared overlay style takes precedence over the
                            // parameter's own PlotType, so every overlaid chart is drawn the same
                            // way. If the overlay style is null, the parameter's own settings are
                            // used.
                            if (MainViewModel.IsOverlay && MainViewModel.OverlayPlotStyle != null)
                            {
                                // The three locals are replaced together, so no mix of the entry's
                                // style and the overlay style can arise. Example: an entry with
                                // PlotType 0 and an overlay style of 2 give boolLeftGraph false,
                                // boolPointGraph false and valueMainPlot 2, so only the point
                                // series is built.
                                boolLeftGraph = MainViewModel.OverlayPlotStyle.PlotType <= 1;
                                boolPointGraph = MainViewModel.OverlayPlotStyle.PlotType == 3;
                                valueMainPlot = MainViewModel.OverlayPlotStyle.PlotType;

                            }

                            // The non-short-circuit '|' is used on two plain booleans, so the
                            // result is the same as with '||'. The line series is needed for
                            // line-only plots (PlotType 0 or 1) and for combined plots (PlotType
                            // 3).
                            if (boolLeftGraph | boolPointGraph)
                            {
                                // DeltaP returns the list of line series for this parameter.
                                // FindAll is called on it directly, so a null result would throw,
                                // and the catch below would log it with SinglePointsSerie left
                                // unchanged.
                                MainSeries = DeltaP(newAbs);
                                // A series with exactly one data point cannot draw a line segment.
                                // Such series are collected here so SinglePoints can show them as
                                // a separate marker series, which keeps those values visible.
                                listToPoint = MainSeries.FindAll(x => x.DataPoints.Count == 1);
                                // SinglePoints is called even when no series qualifies, because
                                // List.FindAll returns an empty list, not null, when nothing
                                // matches.
                                SinglePointsSerie = SinglePoints(listToPoint);
                            }

                            // The point series is built for point-only plots (PlotType 2) and also
                            // for combined plots (PlotType 3). With PlotType 3, both branches run,
                            // and MainSeries and MainPointSeries are both filled.
                            if ((valueMainPlot == 2) | (boolPointGraph))
                            {

                                // The point series is looked up by the PlotParameter name text and
                                // receives the same newAbs value as the line series above.
                                MainPointSeries = PointSeries(PlotParameter.DeltaP.ToString(), newAbs);
                            }


                            // The high ZIndex keeps the single-value markers drawn above the line
                            // and point series of the same chart. SinglePoints may return null,
                            // for example when no series qualifies, so the check is needed.
                            if (SinglePointsSerie != null) SinglePointsSerie.ZIndex = 2999;
                        }
                        // Ending the case here skips every other lookup. graph is left holding the
                        // DeltaP entry, or null, when the method returns.
                        break;

                    //P0 plot
                    case PropertyType.P0:

                        // The same P0 data feeds two charts. When the chart combines P0 and P1,
                        // its settings come from the P0P1 entry; otherwise they come from the P0
                        // entry. If the chart name matches neither, graph keeps the fresh instance
                        // from above, and the block below still runs.
                        if (ChartName == "Chart_P0P1")
                        {
                            // On the combined chart, a missing P0P1 entry sets graph to null, so
                            // nothing is built even if a standalone P0 entry exists.
                            graph = GraphsList.FirstOrDefault(x => x.PlotParam == ElabMIT.PlotParameter.P0P1.ToString());
                        }
                        else if (ChartName == "Chart_P0")
                        {
                            // Example: ChartName "Chart_P0" with no P0 entry gives graph null.
                            // ChartName "Chart_P1" matches neither test, so graph stays the fresh
                            // GraphList, and that instance's PlotType, whatever its constructor
                            // leaves there, decides what is built.
                            graph = GraphsList.FirstOrDefault(x => x.PlotParam == ElabMIT.PlotParameter.P0.ToString());
                        }

                        if (graph != null)
                        {

                            var boolLeftGraph = graph.PlotType <= 1;
                            var boolPointGraph = graph.PlotType == 3;
                            var valueMainPlot = graph.PlotType;

                            if (MainViewModel.IsOverlay && MainViewModel.OverlayPlotStyle != null)
                            {
                                boolLeftGraph = MainViewModel.OverlayPlotStyle.PlotType <= 1;
                                boolPointGraph = MainViewModel.OverlayPlotStyle.PlotType == 3;
                                valueMainPlot = MainViewModel.OverlayPlotStyle.PlotType;
                            }

                            // Example for P0 with PlotType 1: boolLeftGraph is true, so P0 builds
                            // the lines. The point test below fails, and MainPointSeries keeps its
                            // earlier value.
                            if (boolLeftGraph | boolPointGraph)
                            {
                                // Each P0 or P1 call replaces MainSeries as a whole. A chart that
                                // shows both therefore has to take each result before the next
                                // call overwrites it.
                                MainSeries = P0(newAbs);
                                listToPoint = MainSeries.FindAll(x => x.DataPoints.Count == 1);
                                SinglePointsSerie = SinglePoints(listToPoint);
                            }

                            // Example with PlotType 2: the line branch above was skipped, so
                            // MainSeries and SinglePointsSerie keep their earlier values, and only
                            // the point series changes.
                            if ((valueMainPlot == 2) | (boolPointGraph))
                            {

                                // Even on the P0P1 chart, the point series is requested under the
                                // P0 name. Only the settings lookup uses the combined key.
                                MainPointSeries = PointSeries(PlotParameter.P0.ToString(), newAbs);
                            }

                            // When the line branch was skipped, SinglePointsSerie here may be a
                            // series from an earlier call, and that series is the one raised.
                            if (SinglePointsSerie != null) SinglePointsSerie.ZIndex = 2999;
                        }
                        // At this point graph holds the P0P1 entry, the P0 entry, the fresh
                        // instance or null, depending on ChartName and on the lookup result.
                        break;

                    //P1 plot
                    case PropertyType.P1:

                        // P1 shares the combined P0P1 settings with P0 when both are drawn on one
                        // chart. This keeps their plot style the same.
                        if (ChartName == "Chart_P0P1")
                        {
                            // If ChartName is "Chart_P0", neither test matches for P1. graph then
                            // stays the fresh instance, and the P1 series is still built under
                            // that instance's PlotType.
                            graph = GraphsList.FirstOrDefault(x => x.PlotParam == ElabMIT.PlotParameter.P0P1.ToString());
                        }
                        else if (ChartName == "Chart_P1")
                        {
                            graph = GraphsList.FirstOrDefault(x => x.PlotParam == ElabMIT.PlotParameter.P1.ToString());
                        }

                        if (graph != null)
                        {

                            var boolLeftGraph = graph.PlotType <= 1;
                            var boolPointGraph = graph.PlotType == 3;
                            var valueMainPlot = graph.PlotType;

                            if (MainViewModel.IsOverlay && MainViewModel.OverlayPlotStyle != null)
                            {
                                boolLeftGraph = MainViewModel.OverlayPlotStyle.PlotType <= 1;
                                boolPointGraph = MainViewModel.OverlayPlotStyle.PlotType == 3;
                                valueMainPlot = MainViewModel.OverlayPlotStyle.PlotType;

                            }

                            if (boolLeftGraph | boolPointGraph)
                            {
                                // P1 builds its line series and replaces MainSeries. The
                                // single-point detection that follows runs only on this new list.
                                MainSeries = P1(newAbs);
                                listToPoint = MainSeries.FindAll(x => x.DataPoints.Count == 1);
                                SinglePointsSerie = SinglePoints(listToPoint);
                            }

                            if ((valueMainPlot == 2) | (boolPointGraph))
                            {

                                // As with P0, the point-series key is P1 even on the combined
                                // chart.
                                MainPointSeries = PointSeries(PlotParameter.P1.ToString(), newAbs);
                            }

                            if (SinglePointsSerie != null) SinglePointsSerie.ZIndex = 2999;
                        }
                        break;

                    //P2a plot
                    case PropertyType.P2:

                        // P2 follows the same chart-name selection. It uses the P2U entry on the
                        // combined chart and the P2 entry on its own chart.
                        if (ChartName == "Chart_P2U")
                        {
                            // A missing P2U entry on the combined chart leaves graph null, which
                            // skips both builders.
                            graph = GraphsList.FirstOrDefault(x => x.PlotParam == ElabMIT.PlotParameter.P2U.ToString());
                        }
                        else if (ChartName == "Chart_P2")
                        {
                            graph = GraphsList.FirstOrDefault(x => x.PlotParam == ElabMIT.PlotParameter.P2.ToString());
                        }

                        if (graph != null)
                        {

                            var boolLeftGraph = graph.PlotType <= 1;
                            var boolPointGraph = graph.PlotType == 3;
                            var valueMainPlot = graph.PlotType;

                            // The overlay style overrides the P2U or P2 setting only once one of
                            // them is found. When graph is null, this check is never reached.
                            if (MainViewModel.IsOverlay && MainViewModel.OverlayPlotStyle != null)
                            {
                                boolLeftGraph = MainViewModel.OverlayPlotStyle.PlotType <= 1;
                                boolPointGraph = MainViewModel.OverlayPlotStyle.PlotType == 3;
                                valueMainPlot = MainViewModel.OverlayPlotStyle.PlotType;
                            }

                            if (boolLeftGraph | boolPointGraph)
                            {
                                // The line builder here is P2a, while the point series below uses
                                // the P2 key and the settings come from P2 or P2U.
                                MainSeries = P2a(newAbs);
                                listToPoint = MainSeries.FindAll(x => x.DataPoints.Count == 1);
                                SinglePointsSerie = SinglePoints(listToPoint);
                            }

                            if ((valueMainPlot == 2) | (boolPointGraph))
                            {
                                MainPointSeries = PointSeries(PlotParameter.P2.ToString(), newAbs);
                            }

                            if (SinglePointsSerie != null) SinglePointsSerie.ZIndex = 2999;
                        }
                        break;

                    //Ud2 plot
                    case PropertyType.Ud:
                        // One Ud entry governs both the Ud2 line series and the Ud point series
                        // built below. Both builders receive the same newAbs value.
                        graph = GraphsList.FirstOrDefault(x => x.PlotParam == ElabMIT.PlotParameter.Ud.ToString());

                        if (graph != null)
                        {

                            var boolLeftGraph = graph.PlotType <= 1;
                            var boolPointGraph = graph.PlotType == 3;
                            var valueMainPlot = graph.PlotType;

                            if (MainViewModel.IsOverlay && MainViewModel.OverlayPlotStyle != null)
                            {
                                boolLeftGraph = MainViewModel.OverlayPlotStyle.PlotType <= 1;
                                boolPointGraph = MainViewModel.OverlayPlotStyle.PlotType == 3;
                                valueMainPlot = MainViewModel.OverlayPlotStyle.PlotType;

                            }

                            if (boolLeftGraph | boolPointGraph)
                            {
                                // Ud2 builds the line series for this parameter. PlotType 2 skips
                                // it and leaves MainSeries from an earlier call.
                                MainSeries = Ud2(newAbs);
                                listToPoint = MainSeries.FindAll(x => x.DataPoints.Count == 1);
                                SinglePointsSerie = SinglePoints(listToPoint);
                            }

                            // For Ud, the point series comes from the dedicated Ud builder instead
                            // of the generic PointSeries. The line series comes from Ud2.
                            if ((valueMainPlot == 2) | (boolPointGraph))
                            {
                                MainPointSeries = Ud(newAbs);
                            }

                            if (SinglePointsSerie != null) SinglePointsSerie.ZIndex = 2999;
                        }
                        break;

                    //U0 plot
                    case PropertyType.U0:
                        // U0 reads no chart settings and always builds only the line series, so
                        // plot type and overlay style have no effect here.
                        MainSeries = U0(newAbs);
                        // graph stays the fresh GraphList set at the top. MainPointSeries and
                        // SinglePointsSerie are not assigned, so their earlier values remain.
                        break;

                    //Uo plot cor
                    case PropertyType.U0c:
                        // Corrected U0 accepts any of three settings entries: "U0c", U0, or U. The
                        // first match in list order wins. The series itself is the same U0 series
                        // as the uncorrected case.
                        graph = GraphsList.FirstOrDefault(x => x.PlotParam == "U0c" || x.PlotParam == ElabMIT.PlotParameter.U0.ToString() || x.PlotParam == ElabMIT.PlotParameter.U.ToString());
                        // The looked-up entry only ends up in the graph field, because the build
                        // step does not read it. No single-value marker series is made for this
                        // parameter.
                        MainSeries = U0(newAbs);
                        break;

                    //Id/R2 plot
                    case PropertyType.IdR2:
                        // The Id/R2 profile takes its plot style from the SBTProfile settings
                        // entry rather than an entry named after IdR2.
                        graph = GraphsList.FirstOrDefault(x => x.PlotParam == ElabMIT.PlotParameter.SBTProfile.ToString());

                        // When no SBTProfile entry exists, the Id/R2 plot builds nothing, whatever
                        // entries exist under other names.
                        if (graph != null)
                        {

                            var boolLeftGraph = graph.PlotType <= 1;
                            var boolPointGraph = graph.PlotType == 3;
                            var valueMainPlot = graph.PlotType;

                            if (MainViewModel.IsOverlay && MainViewModel.OverlayPlotStyle != null)
                            {
                                boolLeftGraph = MainViewModel.OverlayPlotStyle.PlotType <= 1;
                                boolPointGraph = MainViewModel.OverlayPlotStyle.PlotType == 3;
                                valueMainPlot = MainViewModel.OverlayPlotStyle.PlotType;

                            }

                            if (boolLeftGraph | boolPointGraph)
                            {
                                // IdR2 builds the line series, while the point series below is
                                // keyed by the IdR2 name rather than by SBTProfile.
                                MainSeries = IdR2(newAbs);
                                listToPoint = MainSeries.FindAll(x => x.DataPoints.Count == 1);
                                SinglePointsSerie = SinglePoints(listToPoint);
                            }

                            if ((valueMainPlot == 2) | (boolPointGraph))
                            {

                                MainPointSeries = PointSeries(PlotParameter.IdR2.ToString(), newAbs);
                            }

                            if (SinglePointsSerie != null) SinglePointsSerie.ZIndex = 2999;
                        }
                        break;
                    //Id/R plot
                    case PropertyType.IdR:
                        // IdR has no settings lookup. It always builds the line series, and it
                        // passes "IdR" so SinglePoints can handle this parameter in its own way.
                        MainSeries = IdR(newAbs);
                        // IdR has no flag test, so its single-point list is computed on every
                        // call. The call to SinglePoints passes null as its second argument.
                        listToPoint = MainSeries.FindAll(x => x.DataPoints.Count == 1);
                        SinglePointsSerie = SinglePoints(listToPoint, null, "IdR");

                        // Unlike the QD and Phi selector cases, IdR still raises its marker series
                        // above the line series.
                        if (SinglePointsSerie != null) SinglePointsSerie.ZIndex = 2999;
                        break;
                    //Id plot
                    case PropertyType.Id:
                        // The Id entry, the Id builder and the Id point-series key all use the
                        // same name in this case.
                        graph = GraphsList.FirstOrDefault(x => x.PlotParam == PlotParameter.Id.ToString());

                        if (graph != null)
                        {

                            var boolLeftGraph = graph.PlotType <= 1;
                            var boolPointGraph = graph.PlotType == 3;
                            var valueMainPlot = graph.PlotType;

                            if (MainViewModel.IsOverlay && MainViewModel.OverlayPlotStyle != null)
                            {
                                boolLeftGraph = MainViewModel.OverlayPlotStyle.PlotType <= 1;
                                boolPointGraph = MainViewModel.OverlayPlotStyle.PlotType == 3;
                                valueMainPlot = MainViewModel.OverlayPlotStyle.PlotType;

                            }

                            if (boolLeftGraph | boolPointGraph)
                            {
                                // Builds the Id line series; any series in it with one data point
                                // is collected next.
                                MainSeries = Id(newAbs);
                                listToPoint = MainSeries.FindAll(x => x.DataPoints.Count == 1);
                                SinglePointsSerie = SinglePoints(listToPoint);
                            }

                            if ((valueMainPlot == 2) | (boolPointGraph))
                            {

                                MainPointSeries = PointSeries(PlotParameter.Id.ToString(), newAbs);
                            }

                            if (SinglePointsSerie != null) SinglePointsSerie.ZIndex = 2999;
                        }
                        break;

                    //M plot
                    case PropertyType.M:
                        // When the M entry is missing, neither M series is built on this call, and
                        // the earlier series stay in place.
                        graph = GraphsList.FirstOrDefault(x => x.PlotParam == PlotParameter.M.ToString());

                        if (graph != null)
                        {
                            var boolLeftGraph = graph.PlotType <= 1;
                            var boolPointGraph = graph.PlotType == 3;
                            var valueMainPlot = graph.PlotType;

                            if (MainViewModel.IsOverlay && MainViewModel.OverlayPlotStyle != null)
                            {
                                boolLeftGraph = MainViewModel.OverlayPlotStyle.PlotType <= 1;
                                boolPointGraph = MainViewModel.OverlayPlotStyle.PlotType == 3;
                                valueMainPlot = MainViewModel.OverlayPlotStyle.PlotType;
                            }

                            if (boolLeftGraph | boolPointGraph)
                            {
                                MainSeries = M(newAbs);
                                listToPoint = MainSeries.FindAll(x => x.DataPoints.Count == 1);
                                SinglePointsSerie = SinglePoints(listToPoint);
                            }

                            if ((valueMainPlot == 2) | (boolPointGraph))
                            {
                                MainPointSeries = PointSeries(PlotParameter.M.ToString(), newAbs);
                            }

                            if (SinglePointsSerie != null) SinglePointsSerie.ZIndex = 2999;

                        }
                        break;

                    //OCR plot
                    case PropertyType.OCR:
                        // The OCR entry governs only this case. The OCRQD case below uses the same
                        // OCR builder without reading any setting.
                        graph = GraphsList.FirstOrDefault(x => x.PlotParam == PlotParameter.OCR.ToString());

                        if (graph != null)
                        {

                            var boolLeftGraph = graph.PlotType <= 1;
                            var boolPointGraph = graph.PlotType == 3;
                            var valueMainPlot = graph.PlotType;

                            if (MainViewModel.IsOverlay && MainViewModel.OverlayPlotStyle != null)
                            {
                                boolLeftGraph = MainViewModel.OverlayPlotStyle.PlotType <= 1;
                                boolPointGraph = MainViewModel.OverlayPlotStyle.PlotType == 3;
                                valueMainPlot = MainViewModel.OverlayPlotStyle.PlotType;
                            }

                            if (boolLeftGraph | boolPointGraph)
                            {
                                // OCR is called here with newAbs alone, while OCRQD passes "OCRQD"
                                // as a second argument.
                                MainSeries = OCR(newAbs);
                                listToPoint = MainSeries.FindAll(x => x.DataPoints.Count == 1);
                                SinglePointsSerie = SinglePoints(listToPoint);
                            }

                            if ((valueMainPlot == 2) | (boolPointGraph))
                            {

                                MainPointSeries = PointSeries(PlotParameter.OCR.ToString(), newAbs);
                            }

                            if (SinglePointsSerie != null) SinglePointsSerie.ZIndex = 2999;
                        }
                        break;

                    //OCR from QD plot
                    case PropertyType.OCRQD:
                        // The QD variant reuses the OCR builder with the "OCRQD" selector. It has
                        // no settings lookup, so it is always a line series, and its single-value
                        // marker series keeps its default ZIndex.
                        MainSeries = OCR(newAbs, "OCRQD");
                        // OCRQD runs FindAll and SinglePoints unconditionally, so its single-value
                        // markers appear whatever any OCR setting says.
                        listToPoint = MainSeries.FindAll(x => x.DataPoints.Count == 1);
                        SinglePointsSerie = SinglePoints(listToPoint);
                        break;

                    //Ko plot
                    case PropertyType.Ko:
                        // This parameter is PropertyType.Ko, but its settings key and point-series
                        // key are the PlotParameter value K0, which is spelled differently.
                        graph = GraphsList.FirstOrDefault(x => x.PlotParam == PlotParameter.K0.ToString());

                        if (graph != null)
                        {

                            var boolLeftGraph = graph.PlotType <= 1;
                            var boolPointGraph = graph.PlotType == 3;
                            var valueMainPlot = graph.PlotType;

                            if (MainViewModel.IsOverlay && MainViewModel.OverlayPlotStyle != null)
                            {
                                boolLeftGraph = MainViewModel.OverlayPlotStyle.PlotType <= 1;
                                boolPointGraph = MainViewModel.OverlayPlotStyle.PlotType == 3;
                                valueMainPlot = MainViewModel.OverlayPlotStyle.PlotType;

                            }

                            if (boolLeftGraph | boolPointGraph)
                            {
                                // Ko is called with newAbs alone here, while the KoQD case also
                                // passes a selector.
                                MainSeries = Ko(newAbs);
                                listToPoint = MainSeries.FindAll(x => x.DataPoints.Count == 1);
                                SinglePointsSerie = SinglePoints(listToPoint);
                            }

                            if ((valueMainPlot == 2) | (boolPointGraph))
                            {

                                MainPointSeries = PointSeries(PlotParameter.K0.ToString(), newAbs);
                            }

                            if (SinglePointsSerie != null) SinglePointsSerie.ZIndex = 2999;
                        }
                        break;

                    //Ko plot from QD
                    case PropertyType.KoQD:
                        // The K0 variant from QD uses the same pattern as OCRQD: a fixed line plot
                        // built with the "KoQD" selector and no settings lookup.
                        MainSeries = Ko(newAbs, "KoQD");
                        // Like OCRQD, this case runs without a settings check, so neither PlotType
                        // nor the overlay style ever affects it.
                        listToPoint = MainSeries.FindAll(x => x.DataPoints.Count == 1);
                        SinglePointsSerie = SinglePoints(listToPoint);
                        break;

                    //SigmaTot,h plot
                    case PropertyType.SigmaTotH:
                        // The SigmaTotH entry steers the same flag logic, with the SigmaTotH
                        // builder and point-series key.
                        graph = GraphsList.FirstOrDefault(x => x.PlotParam == PlotParameter.SigmaTotH.ToString());

                        if (graph != null)
                        {

                            var boolLeftGraph = graph.PlotType <= 1;
                            var boolPointGraph = graph.PlotType == 3;
                            var valueMainPlot = graph.PlotType;

                            if (MainViewModel.IsOverlay && MainViewModel.OverlayPlotStyle != null)
                            {
                                boolLeftGraph = MainViewModel.OverlayPlotStyle.PlotType <= 1;
                                boolPointGraph = MainViewModel.OverlayPlotStyle.PlotType == 3;
                                valueMainPlot = MainViewModel.OverlayPlotStyle.PlotType;

                            }

                            if (boolLeftGraph | boolPointGraph)
                            {
                                MainSeries = SigmaTotH(newAbs);
                                listToPoint = MainSeries.FindAll(x => x.DataPoints.Count == 1);
                                SinglePointsSerie = SinglePoints(listToPoint);
                            }

                            if ((valueMainPlot == 2) | (boolPointGraph))
                            {

                                MainPointSeries = PointSeries(PlotParameter.SigmaTotH.ToString(), newAbs);
                            }

                            if (SinglePointsSerie != null) SinglePointsSerie.ZIndex = 2999;
                        }
                        break;

                    //SigmaH plot
                    case PropertyType.SigmaH:
                        // SigmaH is looked up separately from SigmaTotH, so the two can be drawn
                        // in different styles.
                        graph = GraphsList.FirstOrDefault(x => x.PlotParam == PlotParameter.SigmaH.ToString());

                        if (graph != null)
                        {

                            var boolLeftGraph = graph.PlotType <= 1;
                            var boolPointGraph = graph.PlotType == 3;
                            var valueMainPlot = graph.PlotType;

                            if (MainViewModel.IsOverlay && MainViewModel.OverlayPlotStyle != null)
                            {
                                boolLeftGraph = MainViewModel.OverlayPlotStyle.PlotType <= 1;
                                boolPointGraph = MainViewModel.OverlayPlotStyle.PlotType == 3;
                                valueMainPlot = MainViewModel.OverlayPlotStyle.PlotType;

                            }

                            if (boolLeftGraph | boolPointGraph)
                            {
                                MainSeries = SigmaH(newAbs);
                                listToPoint = MainSeries.FindAll(x => x.DataPoints.Count == 1);
                                SinglePointsSerie = SinglePoints(listToPoint);
                            }

                            if ((valueMainPlot == 2) | (boolPointGraph))
                            {

                                MainPointSeries = PointSeries(PlotParameter.SigmaH.ToString(), newAbs);
                            }

                            if (SinglePointsSerie != null) SinglePointsSerie.ZIndex = 2999;
                        }
                        break;

                    //SigmaV plot
                    case PropertyType.SigmaV:
                        // The match uses exact PlotParam text, and C# string equality is ordinal
                        // and case-sensitive, so a stored name that differs only in case gives
                        // null.
                        graph = GraphsList.FirstOrDefault(x => x.PlotParam == PlotParameter.SigmaV.ToString());

                        if (graph != null)
                        {

                            var boolLeftGraph = graph.PlotType <= 1;
                            var boolPointGraph = graph.PlotType == 3;
                            var valueMainPlot = graph.PlotType;


                            if (MainViewModel.IsOverlay && MainViewModel.OverlayPlotStyle != null)
                            {
                                boolLeftGraph = MainViewModel.OverlayPlotStyle.PlotType <= 1;
                                boolPointGraph = MainViewModel.OverlayPlotStyle.PlotType == 3;
                                valueMainPlot = MainViewModel.OverlayPlotStyle.PlotType;

                            }

                            if (boolLeftGraph | boolPointGraph)
                            {
                                MainSeries = SigmaV(newAbs);
                                listToPoint = MainSeries.FindAll(x => x.DataPoints.Count == 1);
                                SinglePointsSerie = SinglePoints(listToPoint);
                            }

                            if ((valueMainPlot == 2) | (boolPointGraph))
                            {

                                MainPointSeries = PointSeries(PlotParameter.SigmaV.ToString(), newAbs);
                            }

                            if (SinglePointsSerie != null) SinglePointsSerie.ZIndex = 2999;
                        }
                        break;

                    //SigmaPrimoV plot
                    case PropertyType.SigmaPrimoV:
                        // This lookup and the point-series key both use the literal "SigmaPrimoV"
                        // instead of a PlotParameter value, so they must match the stored
                        // PlotParam text exactly.
                        graph = GraphsList.FirstOrDefault(x => x.PlotParam == "SigmaPrimoV");

                        if (graph != null)
                        {

                            var boolLeftGraph = graph.PlotType <= 1;
                            var boolPointGraph = graph.PlotType == 3;
                            var valueMainPlot = graph.PlotType;

                            if (MainViewModel.IsOverlay && MainViewModel.OverlayPlotStyle != null)
                            {
                                boolLeftGraph = MainViewModel.OverlayPlotStyle.PlotType <= 1;
                                boolPointGraph = MainViewModel.OverlayPlotStyle.PlotType == 3;
                                valueMainPlot = MainViewModel.OverlayPlotStyle.PlotType;

                            }

                            if (boolLeftGraph | boolPointGraph)
                            {
                                // Builds the SigmaPrimoV line series. Its name appears as a
                                // literal only in the lookup and in the point-series key.
                                MainSeries = SigmaPrimoV(newAbs);
                                listToPoint = MainSeries.FindAll(x => x.DataPoints.Count == 1);
                                SinglePointsSerie = SinglePoints(listToPoint);
                            }

                            if ((valueMainPlot == 2) | (boolPointGraph))
                            {

                                MainPointSeries = PointSeries("SigmaPrimoV", newAbs);
                            }

                            if (SinglePointsSerie != null) SinglePointsSerie.ZIndex = 2999;
                        }
                        break;

                    //SigmaP plot
                    case PropertyType.SigmaP:
                        // A missing SigmaP entry skips this parameter. An entry with PlotType 4 or
                        // more is found but also builds nothing, since it passes neither flag test
                        // nor the test for the value 2.
                        graph = GraphsList.FirstOrDefault(x => x.PlotParam == PlotParameter.SigmaP.ToString());

                        if (graph != null)
                        {

                            var boolLeftGraph = graph.PlotType <= 1;
                            var boolPointGraph = graph.PlotType == 3;
                            var valueMainPlot = graph.PlotType;

                            if (MainViewModel.IsOverlay && MainViewModel.OverlayPlotStyle != null)
                            {
                                boolLeftGraph = MainViewModel.OverlayPlotStyle.PlotType <= 1;
                                boolPointGraph = MainViewModel.OverlayPlotStyle.PlotType == 3;
                                valueMainPlot = MainViewModel.OverlayPlotStyle.PlotType;

                            }

                            if (boolLeftGraph | boolPointGraph)
                            {
                                MainSeries = SigmaP(newAbs);
                                listToPoint = MainSeries.FindAll(x => x.DataPoints.Count == 1);
                                SinglePointsSerie = SinglePoints(listToPoint);
                            }

                            if ((valueMainPlot == 2) | (boolPointGraph))
                            {

                                MainPointSeries = PointSeries(PlotParameter.SigmaP.ToString(), newAbs);
                            }

                            if (SinglePointsSerie != null) SinglePointsSerie.ZIndex = 2999;
                        }
                        break;

                    //Su plot Q
                    case PropertyType.Su:
                        // Once the Su entry is found, overlay mode with an overlay style set makes
                        // the entry's own PlotType irrelevant. Without the entry, the overlay
                        // style is never consulted.
                        graph = GraphsList.FirstOrDefault(x => x.PlotParam == PlotParameter.Su.ToString());

                        if (graph != null)
                        {

                            var boolLeftGraph = graph.PlotType <= 1;
                            var boolPointGraph = graph.PlotType == 3;
                            var valueMainPlot = graph.PlotType;

                            if (MainViewModel.IsOverlay && MainViewModel.OverlayPlotStyle != null)
                            {
                                boolLeftGraph = MainViewModel.OverlayPlotStyle.PlotType <= 1;
                                boolPointGraph = MainViewModel.OverlayPlotStyle.PlotType == 3;
                                valueMainPlot = MainViewModel.OverlayPlotStyle.PlotType;
                            }

                            if (boolLeftGraph | boolPointGraph)
                            {
                                MainSeries = Su(newAbs);
                                listToPoint = MainSeries.FindAll(x => x.DataPoints.Count == 1);
                                SinglePointsSerie = SinglePoints(listToPoint);
                            }

                            if ((valueMainPlot == 2) | (boolPointGraph))
                            {

                                MainPointSeries = PointSeries(PlotParameter.Su.ToString(), newAbs);
                            }

                            if (SinglePointsSerie != null) SinglePointsSerie.ZIndex = 2999;
                        }
                        break;

                    //Phi' plot
                    case PropertyType.PhiAx:
                        // Both Phi variants build the series with the given PlotParameter name as
                        // the selector, and they ignore chart settings.
                        MainSeries = Phi(newAbs, PlotParameter.phiax.ToString());
                        // Single-point detection still runs for the Phi selector variants, but
                        // their marker series keeps its default ZIndex.
                        listToPoint = MainSeries.FindAll(x => x.DataPoints.Count == 1);
                        SinglePointsSerie = SinglePoints(listToPoint);
                        break;

                    //Phi Point Selection plot
                    case PropertyType.PhiPs:
                        // PhiPs differs from PhiAx only in the selector passed to Phi.
                        MainSeries = Phi(newAbs, PlotParameter.phips.ToString());
                        listToPoint = MainSeries.FindAll(x => x.DataPoints.Count == 1);
                        SinglePointsSerie = SinglePoints(listToPoint);
                        break;

                    //Phi (ampl) plot
                    case PropertyType.Phi:
                        // The amplitude Phi case is the only Phi variant that has a settings
                        // lookup and a point series.
                        graph = GraphsList.FirstOrDefault(x => x.PlotParam == PlotParameter.Phi.ToString());

                        if (graph != null)
                        {

                            var boolLeftGraph = graph.PlotType <= 1;
                            var boolPointGraph = graph.PlotType == 3;
                            var valueMainPlot = graph.PlotType;

                            if (MainViewModel.IsOverlay && MainViewModel.OverlayPlotStyle != null)
                            {
                                boolLeftGraph = MainViewModel.OverlayPlotStyle.PlotType <= 1;
                                boolPointGraph = MainViewModel.OverlayPlotStyle.PlotType == 3;
                                valueMainPlot = MainViewModel.OverlayPlotStyle.PlotType;
                            }

                            if (boolLeftGraph | boolPointGraph)
                            {
                                // Here Phi is called with newAbs alone, unlike in the PhiAx and
                                // PhiPs cases.
                                MainSeries = Phi(newAbs);
                                listToPoint = MainSeries.FindAll(x => x.DataPoints.Count == 1);
                                SinglePointsSerie = SinglePoints(listToPoint);
                            }

                            if ((valueMainPlot == 2) | (boolPointGraph))
                            {

                                MainPointSeries = PointSeries(PlotParameter.Phi.ToString(), newAbs);
                            }

                            if (SinglePointsSerie != null) SinglePointsSerie.ZIndex = 2999;
                        }
                        break;

                    //Kd plot
                    case PropertyType.Kd:
                        // The Kd entry follows the common pattern, with the Kd builder and the Kd
                        // point-series key.
                        graph = GraphsList.FirstOrDefault(x => x.PlotParam == PlotParameter.Kd.ToString());

                        if (graph != null)
                        {

                            var boolLeftGraph = graph.PlotType <= 1;
                            var boolPointGraph = graph.PlotType == 3;
                            var valueMainPlot = graph.PlotType;

                            if (MainViewModel.IsOverlay && MainViewModel.OverlayPlotStyle != null)
                            {
                                boolLeftGraph = MainViewModel.OverlayPlotStyle.PlotType <= 1;
                                boolPointGraph = MainViewModel.OverlayPlotStyle.PlotType == 3;
                                valueMainPlot = MainViewModel.OverlayPlotStyle.PlotType;

                            }

                            if (boolLeftGraph | boolPointGraph)
                            {
                                MainSeries = Kd(newAbs);
                                listToPoint = MainSeries.FindAll(x => x.DataPoints.Count == 1);
                                SinglePointsSerie = SinglePoints(listToPoint);
                            }

                            if ((valueMainPlot == 2) | (boolPointGraph))
                            {

                                MainPointSeries = PointSeries(PlotParameter.Kd.ToString(), newAbs);
                            }

                            if (SinglePointsSerie != null) SinglePointsSerie.ZIndex = 2999;
                        }
                        break;

                    //Ed/Id plot
                    case PropertyType.EdId:
                        // Ed/Id is always drawn as points only. Neither MainSeries nor the
                        // single-value markers are touched here.
                        MainPointSeries = EdId(newAbs);
                        // graph remains the fresh GraphList set at the top, as in the U0 case.
                        break;

                    //Ed plot
                    case PropertyType.Ed:
                        graph = GraphsList.FirstOrDefault(x => x.PlotParam == PlotParameter.Ed.ToString());

                        if (graph != null)
                        {

                            var boolLeftGraph = graph.PlotType <= 1;
                            var boolPointGraph = graph.PlotType == 3;
                            var valueMainPlot = graph.PlotType;

                            if (MainViewModel.IsOverlay && MainViewModel.OverlayPlotStyle != null)
                            {
                                boolLeftGraph = MainViewModel.OverlayPlotStyle.PlotType <= 1;
                                boolPointGraph = MainViewModel.OverlayPlotStyle.PlotType == 3;
                                valueMainPlot = MainViewModel.OverlayPlotStyle.PlotType;

                            }

                            if (boolLeftGraph | boolPointGraph)
                            {
                                // Ed builds the line series with the flag logic. EdId above uses a
                                // separate builder and always gives points only.
                                MainSeries = Ed(newAbs);
                                listToPoint = MainSeries.FindAll(x => x.DataPoints.Count == 1);
                                SinglePointsSerie = SinglePoints(listToPoint);
                            }

                            if ((valueMainPlot == 2) | (boolPointGraph))
                            {

                                MainPointSeries = PointSeries(PlotParameter.Ed.ToString(), newAbs);
                            }

                            if (SinglePointsSerie != null) SinglePointsSerie.ZIndex = 2999;
                        }
                        break;


                    //Thrust plot
                    case PropertyType.Thrust:
                        // Thrust data comes from the thrust item list rather than the MIT results.
                        // If itemsThrust is not supplied, the list is null.
                        MainSeries = FootStepThrust(itemsThrust, newAbs, overlay);
                        // graph stays the fresh instance, and only MainSeries is replaced. The
                        // overlay argument is passed through as received.
                        break;
                #endregion
                #region  "Laboratory Test"


                    //Vs2 plot (footstep)
                    case PropertyType.Vs:

                        graph = GraphsList.FirstOrDefault(x => x.PlotParam == PlotParameter.Vs.ToString());
                        // The footstep plots take their data from the items list and the optional
                        // sensor filter. The settings entry is looked up, but it does not choose
                        // the plot type here.
                        MainSeries = FootStep(items, "vs", newAbs, sensor, overlay);
                        // Only MainSeries is replaced. The footstep result is kept as built, with
                        // no single-value marker series and no point series.
                        break;

                    //Vs DMT plot
                    case PropertyType.VsDMT:

                    // VsDMT accepts the settings of the standalone entry or of either combined Vs
                    // entry. The first entry in list order decides the plot style.
                    graph = GraphsList.FirstOrDefault(x => x.PlotParam == PlotParameter.VsDMT.ToString() || x.PlotParam == PlotParameter.VsAndVsDMT.ToString() || x.PlotParam == PlotParameter.VsOrVsDMT.ToString());

                    // If none of the three entries exists, VsDMT builds nothing, whether or not a
                    // plain Vs entry exists.
                    if (graph != null)
                    {
                        var boolLeftGraph = graph.PlotType <= 1;
                        var boolPointGraph = graph.PlotType == 3;
                        var valueMainPlot = graph.PlotType;

                        // In overlay mode, the shared style overrides whichever of the three VsDMT
                        // entries matched.
                        if (MainViewModel.IsOverlay && MainViewModel.OverlayPlotStyle != null)
                        {
                            boolLeftGraph = MainViewModel.OverlayPlotStyle.PlotType <= 1;
                            boolPointGraph = MainViewModel.OverlayPlotStyle.PlotType == 3;
                            valueMainPlot = MainViewModel.OverlayPlotStyle.PlotType;

                        }

                        if (boolLeftGraph | boolPointGraph)
                        {
                            // VsDMT builds from its own builder, not from the footstep items used
                            // by the Vs case.
                            MainSeries = VsDMT(newAbs);
                            listToPoint = MainSeries.FindAll(x => x.DataPoints.Count == 1);
                            SinglePointsSerie = SinglePoints(listToPoint);
                        }

                        if ((valueMainPlot == 2) | (boolPointGraph))
                        {

                            // The point-series key is VsDMT even when the matched entry was one of
                            // the combined Vs entries.
                            MainPointSeries = PointSeries(PlotParameter.VsDMT.ToString(), newAbs);
                        }

                            if (SinglePointsSerie != null) SinglePointsSerie.ZIndex = 2999;

                        }
                    break;

                // Like VsDMT and G0DMT, RhoDMT is built from its own builder with the common flag
                // logic, not from the footstep items.
                case PropertyType.RhoDMT:

                    // RhoDMT takes its style from the R0DMT settings entry.
                    graph = GraphsList.FirstOrDefault(x => x.PlotParam == PlotParameter.R0DMT.ToString());

                    if (graph != null)
                    {
                        var boolLeftGraph = graph.PlotType <= 1;
                        var boolPointGraph = graph.PlotType == 3;
                        var valueMainPlot = graph.PlotType;

                        if (MainViewModel.IsOverlay && MainViewModel.OverlayPlotStyle != null)
                        {
                            boolLeftGraph = MainViewModel.OverlayPlotStyle.PlotType <= 1;
                            boolPointGraph = MainViewModel.OverlayPlotStyle.PlotType == 3;
                            valueMainPlot = MainViewModel.OverlayPlotStyle.PlotType;

                        }

                        if (boolLeftGraph | boolPointGraph)
                        {
                            MainSeries = RhoDMT(newAbs);
                            listToPoint = MainSeries.FindAll(x => x.DataPoints.Count == 1);
                            SinglePointsSerie = SinglePoints(listToPoint);
                        }

                        if ((valueMainPlot == 2) | (boolPointGraph))
                        {

                            // This key comes from PropertyType, which gives the text RhoDMT, while
                            // the settings lookup above used R0DMT.
                            MainPointSeries = PointSeries(PropertyType.RhoDMT.ToString(), newAbs);
                        }

                        if (SinglePointsSerie != null) SinglePointsSerie.ZIndex = 2999;
                    }
                    break;

                case PropertyType.G0DMT:

                    // G0DMT accepts its own settings entry or either combined G0 entry, whichever
                    // comes first in the list.
                    graph = GraphsList.FirstOrDefault(x => x.PlotParam == PlotParameter.G0DMT.ToString() || x.PlotParam == PlotParameter.G0OrG0DMT.ToString() || x.PlotParam == PlotParameter.G0AndG0DMT.ToString());

                    // If none of the three G0 entries exists, nothing is built for G0DMT.
                    if (graph != null)
                    {
                        var boolLeftGraph = graph.PlotType <= 1;
                        var boolPointGraph = graph.PlotType == 3;
                        var valueMainPlot = graph.PlotType;

                        if (MainViewModel.IsOverlay && MainViewModel.OverlayPlotStyle != null)
                        {
                            boolLeftGraph = MainViewModel.OverlayPlotStyle.PlotType <= 1;
                            boolPointGraph = MainViewModel.OverlayPlotStyle.PlotType == 3;
                            valueMainPlot = MainViewModel.OverlayPlotStyle.PlotType;

                        }

                        if (boolLeftGraph | boolPointGraph)
                        {
                            MainSeries = G0DMT(newAbs);
                            listToPoint = MainSeries.FindAll(x => x.DataPoints.Count == 1);
                            SinglePointsSerie = SinglePoints(listToPoint);
                        }

                        if ((valueMainPlot == 2) | (boolPointGraph))
                        {

                            // The point-series key is G0DMT, whichever of the three entries
                            // matched.
                            MainPointSeries = PointSeries(PlotParameter.G0DMT.ToString(), newAbs);
                        }

                        if (SinglePointsSerie != null) SinglePointsSerie.ZIndex = 2999;
                    }
                    break;

                //Rho plot (footstep)
                case PropertyType.Rho:
                    // The Rho entry ends up only in graph, because the footstep build below does
                    // not read it.
                    graph = GraphsList.FirstOrDefault(x => x.PlotParam == PlotParameter.Rho.ToString());
                    // Rho always passes false for the overlay flag to FootStep, whatever value was
                    // passed in.
                    MainSeries = FootStep(items, "rho", newAbs, sensor, false);
                    // Only MainSeries is replaced, as with the other footstep plots.
                    break;

                //Go plot (footstep)
                case PropertyType.G0:
                    // As with Vs, the G0 entry is stored in graph but does not steer the build. G0
                    // passes the overlay flag through, which Rho does not.
                    graph = GraphsList.FirstOrDefault(x => x.PlotParam == PlotParameter.G0.ToString());
                    MainSeries = FootStep(items, "G0", newAbs, sensor, overlay);
                    break;

                //Gamma Vs plot
                case PropertyType.GammaVs:
                    // GammaVs reads its entry into graph but builds a single series, whatever its
                    // PlotType.
                    graph = GraphsList.FirstOrDefault(x => x.PlotParam == PlotParameter.GammaVs.ToString());
                    // GammaVs and Gamma each build one series, which is wrapped in a list so
                    // MainSeries keeps its list shape for all parameters.
                    ScatterLineSeries plot2 = this.GammaVs(newAbs);
                    // The list initializer adds whatever GammaVs returns, so a null result becomes
                    // a list with one null element rather than an empty list.
                    MainSeries = new List<ScatterLineSeries>() { plot2 };
                    break;

                //Gamma plot
                case PropertyType.Gamma:
                    graph = GraphsList.FirstOrDefault(x => x.PlotParam == PlotParameter.Gamma.ToString());
                    ScatterLineSeries plot3 = this.Gamma(newAbs);
                    // Gamma follows the same single-series pattern. Neither Gamma case assigns
                    // MainPointSeries or SinglePointsSerie.
                    MainSeries = new List<ScatterLineSeries>() { plot3 };
                    break;

                    #endregion
                }
            }
            catch (Exception ex)
            {
                // The log entry records the message and the stack trace under the fixed code
                // "2539" together with the method name.
                Sdmt.Classes.Log.WriteLog("2539", "Series.ElabParam", ex.Message + " " + ex.StackTrace);
            }
        }

        #endregion
    }

}
