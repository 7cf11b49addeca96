/*
 * Draws DMT readings for one test, or several tests overlaid, on three Telerik cartesian charts:
 * P0 and P1 on ChartCorrectedReadings, P2 and U0 on ChartCorrectedCReadings, and gamma on
 * ChartBulkUnitWeight. The constructor sets the view model, reads graph options in Init, and then,
 * when overlaying or when given a graph view model, creates the shared FScaleEvaluation and calls
 * Plot. Plot picks the tests, clears the charts, builds five Series per test and records them in
 * serieList through SetParameters. It then sizes the horizontal axes from saved scales or data
 * maxima, restores saved zoom with InitZoom and draws the boxes. Settings and results are
 * exchanged with other code through MainViewModel and ReportDataSource.
 */
using ExtensionMethods;
using Sdmt.ViewModel;
using Sdmt.BusinessObjects;
using Sdmt.ViewModel.Chart;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Telerik.Charting;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ChartView;
using Telerik.Windows.Media.Imaging;
using Sdmt.Classes;

namespace Sdmt.View.Charts
{
    //https://docs.telerik.com/devtools/wpf/controls/radcartesianchart/populatingdata-and-binding/default-dataseries-settings

    /// <summary>
    /// Logica di interazione per DMTReadingInputWindow.xaml
    /// </summary>
    public partial class DMTReadingInputWindow : Window
    {
        /// <summary>
        /// The five Series fields are replaced on each pass of the test loop in Plot, so after the
        /// loop they hold the last test's series; SetParameters reads them right after they are
        /// assigned.
        /// </summary>
        private Series Chart1Series;
        private Series Chart1ASeries;
        private Series Chart2Series;
        private Series Chart2ASeries;
        private Series Chart3Series;
        /// <summary>
        /// Assigned in the constructor before Plot, which calls GetFsValue on it, so Plot must not
        /// run before this is set.
        /// </summary>
        private FScaleEvaluation FScale;
        private bool IsOverlay;
        private bool first = false;
        /// <summary>
        /// Set in Plot and read by Titles on Loaded to choose the title and label of the second
        /// chart; the constructor's Plot call runs before Loaded, so Titles sees the plotted value.
        /// </summary>
        private bool HasC;
        /// <summary>
        /// Casts DataContext, so it yields null until the constructor has assigned a
        /// DMTReadingInputWindowViewModel; the setter ignores any value.
        /// </summary>
        private DMTReadingInputWindowViewModel ViewModel
        {
            get
            {
                return this.DataContext as DMTReadingInputWindowViewModel;
            }
            set
            {
            }
        }
        public GraphsViewModel GraphsViewModel { get; set; }
        public Model.GraphOption GraphOptions { get; private set; }
        public double Zabs { get; }
        public double MaxDepth { get; } 
        public string Colore { get; }
        /// <summary>
        /// Filled by Init from the graph options' ShowZabs; Plot reads abs.Value for the watermark,
        /// so it must hold a value by then.
        /// </summary>
        public bool? abs { get; set; }

        /// <summary>
        /// Chart and series pairs handed to Box.AddSerieToPlot; Plot replaces it on every run and
        /// each test adds five entries.
        /// </summary>
        private List<SerieList> serieList = new List<SerieList>();

        /// <summary>
        /// Visualizza il grafico
        /// </summary>
        /// <param name="graphsViewModel">GraphsViewModel</param>
        public DMTReadingInputWindow(GraphsViewModel graphsViewModel, bool IsOverlay = false)
        {
            try
            {
                InitializeComponent();
                DataContext = new DMTReadingInputWindowViewModel();

                // Must run before the abs copy below, because it is what loads abs from the
                // options.
                Init();

                // With neither overlay mode nor a graph view model, the window is built but
                // nothing is plotted.
                if (IsOverlay || graphsViewModel is not null)
                {
                    this.IsOverlay = IsOverlay;
                    // InitZoom looks up the saved overlay page by this name.
                    Name = "DMTReadingInput";
                    first = true; //per creare le serie
                    // Only single-test mode publishes the test code and the abs settings to
                    // MainViewModel; in overlay mode GraphsViewModel is left for Plot to set.
                    if (!IsOverlay)
                    {
                        GraphsViewModel = graphsViewModel;
                        MainViewModel.PlotIsOverlay = IsOverlay;
                        MainViewModel.PlotTestName = graphsViewModel.GraphTest.Code;
                        MainViewModel.IsReport = true;
                        MainViewModel.ReportIsAbs = abs;
                        MainViewModel.ReportAbs = MainViewModel.MaxOverlayDepth;
                        MainViewModel.ReportAbsChart = graphsViewModel.GraphTest.Zabs;
                    }
                    //FoH
                    ReportDataSource.FScale = new FScaleEvaluation("dmt");
                    // The same instance is kept on ReportDataSource and in the field, so both see
                    // the same scale values.
                    FScale = ReportDataSource.FScale;
                    Plot();
                }

            }
            catch (Exception ex)
            {
                // Any failure during construction is logged, and the window is kept with whatever
                // was built before the exception.
                Log.W(68, "DMTReadingInput.DMTReadingInput", ex.Message);
            }

        }
        /// <summary>
        /// Applies saved zoom ranges to each chart whose Name matches a saved chart; in single-test
        /// mode the saved test is found by the current test code, and in overlay mode the saved
        /// page is found by this window's Name.
        /// </summary>
        private void InitZoom()
        {
            try
            {
                var data = new Model.Chart.DataChart();
                if (data is not null)
                {
                    var DataChart = data.Data;
                    // Searches only the charts inside ChartGrid.
                    IEnumerable<RadCartesianChart> charts = ChartGrid.FindVisualChildren<RadCartesianChart>();
                    Model.Chart.DataTest DataSetTest;
                    if (!IsOverlay)
                    {
                        DataSetTest = data.GetTest(GraphsViewModel.GraphTest.Code);
                        if (DataSetTest != null)
                        {
                            foreach (RadCartesianChart chart in charts)
                            {
                                var DataChart1 = DataSetTest.Charts.FirstOrDefault(x => x.Name == chart.Name);
                                if (DataChart1 != null)
                                {
                                    chart.HorizontalZoomRangeStart = DataChart1.Zoom.HorZoomStart;
                                    chart.HorizontalZoomRangeEnd = DataChart1.Zoom.HorZoomEnd;
                                    chart.VerticalZoomRangeStart = DataChart1.Zoom.VertZoomStart;
                                    chart.VerticalZoomRangeEnd = DataChart1.Zoom.VertZoomEnd;
                                }
                            }
                        }
                    }
                    else
                    {
                        var pages = DataChart.PagesOverlay;
                        // With no saved overlay pages, the charts keep their current zoom.
                        if (pages is not null && pages.Count > 0)
                        {
                            var page = pages.FirstOrDefault(x => x.Name == this.Name);

                            foreach (RadCartesianChart chart in charts)
                            {
                                var DataChart1 = page.Charts.FirstOrDefault(x => x.Name == chart.Name);
                                if (DataChart1 != null)
                                {
                                    chart.VerticalZoomRangeStart = DataChart1.Zoom.VertZoomStart;
                                    chart.VerticalZoomRangeEnd = DataChart1.Zoom.VertZoomEnd;
                                    chart.HorizontalZoomRangeStart = DataChart1.Zoom.HorZoomStart;
                                    chart.HorizontalZoomRangeEnd = DataChart1.Zoom.HorZoomEnd;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and the zoom is left as it was.
                Log.WriteLog("207", "Report.InitZoom", ex.Message);
            }
        }
        /// <summary>
        /// Subscribes to Loaded so that titles and boxes are drawn once the visual tree exists.
        /// </summary>
        private void Init()
        {
            var options = ReportDataSource.LoadGraphOptions();
            abs = options.ShowZabs;

            Loaded += DMTReadingInputWindow_Loaded;
        }
        /// <summary>
        /// Titles must come after Plot has set HasC; CreateBox is also called at the end of Plot,
        /// so boxes are drawn again here.
        /// </summary>
        private void DMTReadingInputWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Titles();

            CreateBox();
        }
        private void Titles()
        {
            //titoli
            Box.Titolo3(1, 0, Titolo1);
            // When HasC is false, the second chart gets title index 24 instead of 1, and its label
            // below drops P2.
            if (HasC) Box.Titolo3(1, 1, Titolo2); else Box.Titolo3(1, 24, Titolo2);
            Box.Titolo3(1, 2, Titolo3);

            Box.SetParam("P<sub>0</sub>,P<sub>1</sub> [kPa]", Par1, true);
            if (HasC) Box.SetParam("P<sub>2</sub> and U [kPa]", Par2, false); else Box.SetParam("U [kPa]", Par2, false);
            Box.SetParam("ɣ [kN/m³]", Par3, true);

        }
        /// <summary>
        /// Resets all scroll bar flags; the horizontal ones stay false, and SbVVisible ends up
        /// reflecting ChartBulkUnitWeight, because each SetVerticalScrollBar call overwrites it.
        /// </summary>
        private void ShowScrollBar()
        {
            ViewModel.SbHChart1Visible = false;
            ViewModel.SbHChart2Visible = false;
            ViewModel.SbHChart3Visible = false;
            ViewModel.SbVVisible = false;

            SetVerticalScrollBar(ChartCorrectedReadings);
            SetVerticalScrollBar(ChartCorrectedCReadings);
            SetVerticalScrollBar(ChartBulkUnitWeight);
        }
        private void SetVerticalScrollBar(RadCartesianChart chart)
        {
            var VAxis = (NumericalAxis)chart.VerticalAxis;

            // Zoom ranges are fractions of the axis, so 0 to 1 means fully zoomed out: for
            // example, 0 to 1 hides the bar and turns decimals off, while 0.2 to 0.6 shows it and
            // turns them on.
            if (chart.VerticalZoomRangeStart == 0 && chart.VerticalZoomRangeEnd == 1)
            {
                ViewModel.SbVVisible = false;
                Box.SetDecimal((LinearAxis)chart.VerticalAxis, false);
            }
            else
            {
                ViewModel.SbVVisible = true;
                Box.SetDecimal((LinearAxis)chart.VerticalAxis, true);
            }
        }

        /// <summary>
        /// Copies the vertical zoom of the chart whose axis raised the event to all three charts,
        /// so the depth ranges stay aligned, then refreshes the scroll bar state.
        /// </summary>
        private void VAxis_ActualVisibleRangeChanged(object sender, NumericalRangeChangedEventArgs e)
        {
            var chart = (RadCartesianChart)((LinearAxis)sender).Chart;
            ChartCorrectedCReadings.VerticalZoomRangeStart = chart.VerticalZoomRangeStart;
            ChartCorrectedCReadings.VerticalZoomRangeEnd = chart.VerticalZoomRangeEnd;
            ChartCorrectedReadings.VerticalZoomRangeStart = chart.VerticalZoomRangeStart;
            ChartCorrectedReadings.VerticalZoomRangeEnd = chart.VerticalZoomRangeEnd;
            ChartBulkUnitWeight.VerticalZoomRangeEnd = chart.VerticalZoomRangeEnd;
            ChartBulkUnitWeight.VerticalZoomRangeStart = chart.VerticalZoomRangeStart;
            ShowScrollBar();
        }
        private void HAxis_ActualVisibleRangeChanged(object sender, NumericalRangeChangedEventArgs e)
        {
            ShowScrollBar();
        }
        /// <summary>
        /// Renders MainGrid as PNG into the caller's stream.
        /// </summary>
        public void ExportImage(MemoryStream ms)
        {
            MainGrid.ExportToImage(ms, 150, 150, new PngBitmapEncoder());
        }
        private void Plot(bool? newAbs = null)
        {
            try
            {
                List<Model.Test>? tests;
                // Overlay mode plots every test from ReportDataSource with a legend; otherwise
                // only the selected test, or the current test when none is selected.
                if (IsOverlay)
                {
                    Box.AddLegend(ChartGrid, "DMT", false);
                    tests = ReportDataSource.GetTests();
                }
                else
                if (MainViewModel.SelectTestForPlot is not null)
                    tests = new List<Model.Test>() { MainViewModel.SelectTestForPlot };
                else
                    tests = new List<Model.Test>() { ReportDataSource.CurrentTest };

                ChartCorrectedReadings.Series.Clear();
                ChartCorrectedReadings.Annotations.Clear();

                ChartCorrectedCReadings.Series.Clear();
                ChartCorrectedCReadings.Annotations.Clear();

                ChartBulkUnitWeight.Series.Clear();
                ChartBulkUnitWeight.Annotations.Clear();

                serieList = new List<SerieList>();
                
                Box.ResetVerticalAxis(ChartGrid);

                // When overlaying without series plotting, only tests whose Zabs equals
                // MaxOverlayZabs are kept, and of those only the first: for Zabs 5, 8, 8 with a
                // maximum of 8, the first of the two 8s stays.
                if (!MainViewModel.PlotSeries && IsOverlay)
                {
                    tests = tests.FindAll(x => x.Zabs == MainViewModel.MaxOverlayZabs);
                    if (tests.Count > 1)
                        tests = new List<Model.Test> { tests[0] };
                }
                // Ends as the last test's folder and is used as the scale key only in single-test
                // mode; overlay mode uses the key "overlay".
                var FolderName = "";
                var found = false;
                MainViewModel.HasC = false;
                // Each test gets a fresh GraphsViewModel, so after the loop the field and
                // MainViewModel.ReportGraphsViewModel refer to the last test, and the axis calls
                // below use that test's code.
                foreach (Model.Test item in tests)
                {
                    FolderName = item.FolderName;
                    GraphsViewModel graph = new GraphsViewModel();
                    graph.LoadTest(item);
                    GraphsViewModel = graph;
                    MainViewModel.ReportGraphsViewModel = graph;

                    // HasC follows each test until one has HasC true, then stays true: for tests
                    // false, true, false the result is true.
                    if (!found)
                    {
                        HasC = GraphsViewModel.GraphTest.HasC;
                        MainViewModel.HasC = HasC;
                        found = HasC;
                    }
                    // Series built with the same chart and vertical axis share that chart: P0 and
                    // P1 on the first, P2 and U0 on the second, gamma on the third.
                    Chart1Series = new Series(GraphsViewModel, VAxisCorrectedReadings, ChartCorrectedReadings);
                    Chart1ASeries = new Series(GraphsViewModel, VAxisCorrectedReadings, ChartCorrectedReadings);

                    Chart2Series = new Series(GraphsViewModel, VAxisCorrectedCReadings, ChartCorrectedCReadings);
                    Chart2ASeries = new Series(GraphsViewModel, VAxisCorrectedCReadings, ChartCorrectedCReadings);

                    Chart3Series = new Series(GraphsViewModel, VAxisBulkUnitWeight, ChartBulkUnitWeight);
                    SetParameters(newAbs, item, GraphsViewModel.GraphTest);
                }
                // HoF

                var HoF = FScale.GetFsValue(!IsOverlay ? FolderName : "overlay", "P0P1");
                // A positive saved P0P1 scale fixes the axis at 0 to that value; otherwise the
                // "P1" maximum reported by Chart2Series is used, and with no maximum the axis
                // keeps its reset range.
                if (HoF > 0)
                {
                    Box.SetHorAxis(IsOverlay, GraphsViewModel.GraphTest.Code, ChartCorrectedReadings, 0, HoF);
                }
                else
                {
                    var max = Chart2Series.GetDMTMaxItemValue("P1");
                    if (max.HasValue)
                        Box.SetHorAxis(IsOverlay, GraphsViewModel.GraphTest.Code, ChartCorrectedReadings, 0, max.Value);

                }
                Box.SetVertAxis(ChartCorrectedReadings);
                Box.AddSerieToPlot(ChartCorrectedReadings, serieList);

                HoF = FScale.GetFsValue(!IsOverlay ? FolderName : "overlay", "P2");
                var HoU = FScale.GetFsValue(!IsOverlay ? FolderName : "overlay", "U0");

                // The larger of the saved P2 and U0 scales is used: P2 600 and U0 400 give an axis
                // of 0 to 600; if neither is positive, the "P2" data maximum is used instead.
                double max1 = Math.Max(HoF, HoU);
                if (max1 > 0)
                {
                    Box.SetHorAxis(IsOverlay, GraphsViewModel.GraphTest.Code, ChartCorrectedCReadings, 0, max1);
                }
                else
                {
                    //initial scale
                    var max = Chart2Series.GetDMTMaxItemValue("P2");
                    if (max.HasValue)
                    {
                        Box.SetHorAxis(IsOverlay, GraphsViewModel.GraphTest.Code, ChartCorrectedCReadings, 0, max.Value);
                        max1 = max.Value;
                    }
                }
                Box.SetVertAxis(ChartCorrectedCReadings);

                Box.AddWaterMark(ChartCorrectedCReadings, abs.Value, tests);
                Box.AddSerieToPlot(ChartCorrectedCReadings, serieList, true);

                // Gamma
                if (MainViewModel.MaxGamma > 0)
                    Box.SetHorAxis(IsOverlay, GraphsViewModel.GraphTest.Code, ChartBulkUnitWeight, 10, MainViewModel.MaxGamma);
                // The gamma axis is set from 10 up to MaxGamma only when MaxGamma is positive;
                // otherwise only the vertical axis is set.
                Box.SetVertAxis(ChartBulkUnitWeight);
                Box.AddSerieToPlot(ChartBulkUnitWeight, serieList, false);

                // Zoom is restored after all axes are sized, so the saved fractions apply to the
                // final ranges.
                InitZoom();
                CreateBox();
            }
            catch (Exception ex)
            {
                Log.WriteLog("383", "DMTReadingInput.Plot", ex.ToString());
            }
        }
       
        /// <summary>
        /// Processes the five current series in the fixed order P0, P1, P2, U0, gamma, passing
        /// newAbs to each, and pairs each one with the chart it belongs to in serieList.
        /// </summary>
        private void SetParameters(bool? newAbs, Model.Test test, Model.GraphTest graphTest)
        {
            Chart1Series.
                ElabParam(Series.PropertyType.P0, newAbs);

            serieList.Add(new SerieList { chart = ChartCorrectedReadings, Serie = Chart1Series });

            Chart1ASeries.
                ElabParam(Series.PropertyType.P1, newAbs);

            serieList.Add(new SerieList { chart = ChartCorrectedReadings, Serie = Chart1ASeries });

            Chart2Series.
                ElabParam(Series.PropertyType.P2, newAbs);

            serieList.Add(new SerieList { chart = ChartCorrectedCReadings, Serie = Chart2Series });

            Chart2ASeries.
                ElabParam(Series.PropertyType.U0, newAbs);

            serieList.Add(new SerieList { chart = ChartCorrectedCReadings, Serie = Chart2ASeries });

            Chart3Series.
                ElabParam(Series.PropertyType.Gamma, newAbs);
            serieList.Add(new SerieList { chart = ChartBulkUnitWeight, Serie = Chart3Series });

        }
        /// <summary>
        /// Walks every RadCartesianChart in the window; when MajorStepCheck is on, it sets a
        /// vertical major step of 1 keyed by "overlay" or by the test Name, then draws the chart
        /// box.
        /// </summary>
        private void CreateBox()
        {
            foreach (RadCartesianChart chart in this.ChildrenOfType<RadCartesianChart>().ToList())
            {
                if (MainViewModel.MajorStepCheck)
                    Box.SetMajorStep(IsOverlay? "overlay" : GraphsViewModel.GraphTest.Name, (LinearAxis)chart.VerticalAxis, 1);
                Box.CreateBox(chart, false);
            }
        }
    }

}
