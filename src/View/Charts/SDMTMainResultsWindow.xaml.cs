/*
 * Builds a row of depth-profile charts for one test or, in overlay mode, for all tests: a material
 * index or SBT profile chart, then M, Su, φ, K_D and Vs charts. The constructor reads the options,
 * creates the full-scale evaluator, runs Init and then Plot. Plot picks the tests and builds one
 * Series per chart for each test. SetParameters computes each Series and appends it to serieList,
 * and Plot then sets each chart's axes and adds that chart's series. Titles and boxes are drawn on
 * Loaded, which runs after the constructor's Plot, so ElabType and IsVsDMTAllTests already hold
 * the values Plot left. The Zabs menu items save the option and call Plot again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Sdmt.Classes;
using ExtensionMethods;
using Sdmt.Model;
using Sdmt.Model.Chart;
using Sdmt.ViewModel;
using Sdmt.ViewModel.Chart;
using Telerik.Charting;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ChartView;
using Telerik.Windows.Media.Imaging;

namespace Sdmt.View.Charts
{
    /// <summary>
    ///     Logica di interazione per SDMTMainResultsWindow.xaml
    /// </summary>
    public partial class SDMTMainResultsWindow : Window
    {
        /// <summary>
        /// Passed with SecondLine to Box.AddVerticalLine on the first chart (ChartMaterialIndex2 in
        /// overlay mode, ChartSBTProfile otherwise).
        /// </summary>
        private readonly double FirstLine = 0.6;

        private readonly double SecondLine = 1.8;
        /// <summary>
        /// One Series per chart, rebuilt for every test in Plot, so after the loop each field holds
        /// only the last test's series; serieList keeps all of them.
        /// </summary>
        private Series Chart0Series;

        private Series Chart1Series;
        private Series Chart2Series;
        private Series Chart3Series;
        private Series Chart4Series;
        private Series Chart5Series;
        /// <summary>
        /// Chart6Series, Chart6ASeries and Chart7Series all draw on the Vs chart: 6 is used for TI,
        /// PI average and PI "UP"; 6A is used for PI "LOW"; 7 is used for Vs computed from DMT.
        /// </summary>
        private Series Chart6Series;
        private Series Chart6ASeries;
        private Series Chart7Series;
        /// <summary>
        /// Set only from the PI pseudo-interval option in the constructor; it chooses between one
        /// averaged PI series and separate UP/LOW series.
        /// </summary>
        private bool IsAverageType;
        /// <summary>
        /// Starts as the constructor argument and is overwritten by SetParameters for each test, so
        /// Titles and the Vs branch of Plot see the last test's type.
        /// </summary>
        private string ElabType;
        private FScaleEvaluation FScale;
        private List<RadCartesianChart> charts;
        /// <summary>
        /// In overlay mode all tests are plotted on ChartMaterialIndex2 instead of one test on
        /// ChartSBTProfile.
        /// </summary>
        private bool IsOverlay;
        /// <summary>
        /// Only ever set to true (in Plot), so once any plotted test has Vs it stays true for later
        /// replots of this window.
        /// </summary>
        private bool HasVs;
        /// <summary>
        /// True only when every overlay test gets its Vs from DMT; this switches the Vs title and
        /// label.
        /// </summary>
        private bool IsVsDMTAllTests;

        /// <summary>
        /// Pairs of target chart and Series, rebuilt on each Plot; every test appends one entry per
        /// chart, and Box.AddSerieToPlot reads from this list.
        /// </summary>
        private List<SerieList> serieList = new List<SerieList>();

        /// <summary>
        /// elabType defaults to "TI" and is later overwritten per test by SetParameters.
        /// </summary>
        public SDMTMainResultsWindow(GraphsViewModel graphsViewModel, bool IsOverlay = false,
            string elabType = "TI")
        {
            InitializeComponent();
            ElabType = elabType;
            // IsAverageType stays false unless this option is set.
            if (BusinessObjects.ReportDataSource.CurrentOptions.VsOptions.PseudoIntervalOptions.IsVsAVerage)
                IsAverageType = true;

            // The DataContext is set before the early return, so the ViewModel property works even
            // when nothing is plotted.
            DataContext = new SDMTMainResultsViewModel();
            // Without a GraphsViewModel the non-overlay window stops here: Init and Plot are
            // skipped and the charts stay empty.
            if (!IsOverlay && graphsViewModel == null)
                return;

            this.IsOverlay = IsOverlay;
            Name = "SDMTMainResults";

            Init();
            // Replaces the FScale stored on the shared ReportDataSource with a new "dmtvs"
            // evaluator; Plot reads full-scale values from it.
            BusinessObjects.ReportDataSource.FScale = new FScaleEvaluation("dmtvs");
            FScale = BusinessObjects.ReportDataSource.FScale;
            if (!IsOverlay)
            {
                // Report settings are pushed to MainViewModel only for a single test. abs was
                // already filled by Init, so Init must run before this block.
                GraphsViewModel = graphsViewModel;
                MainViewModel.PlotIsOverlay = IsOverlay;
                MainViewModel.PlotTestName = graphsViewModel.GraphTest.Code;
                MainViewModel.IsReport = true;
                MainViewModel.ReportIsAbs = abs;
                MainViewModel.ReportAbs = MainViewModel.MaxOverlayDepth;
                MainViewModel.ReportAbsChart = graphsViewModel.GraphTest.Zabs;
            }

            Plot();
        }

        /// <summary>
        /// The setter ignores its value; the view model comes only from DataContext.
        /// </summary>
        private SDMTMainResultsViewModel ViewModel
        {
            get => DataContext as SDMTMainResultsViewModel;
            set { }

        }
        public GraphsViewModel GraphsViewModel { get; set; }

        public GraphOption GraphOptions { get; private set; }

        public double Zabs { get; }

        public double MaxDepth { get; }

        public string Colore { get; }

        public bool? abs { get; set; }

        /// <summary>
        /// Renders MainGrid into the caller's stream as PNG with the two 150 arguments; the stream
        /// is neither created nor disposed here.
        /// </summary>
        public void ExportImage(MemoryStream ms)
        {
            MainGrid.ExportToImage(ms, 150, 150, new PngBitmapEncoder());
        }

        /// <summary>
        /// Closes the window as soon as its content has been rendered.
        /// </summary>
        private void SiteGraphImage_ContentRendered(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Sets the K_D axis step, loads the ShowZabs option into abs, and defers titles and boxes
        /// until Loaded, when the named elements are in the visual tree.
        /// </summary>
        private void Init()
        {
            HAxisHorizontalStressIndex.MajorStep = 2;
            var graphOption = BusinessObjects.ReportDataSource.LoadGraphOptions();
            abs = graphOption.ShowZabs;
            Loaded += SDMTMainResultsWindow_Loaded;
        }

        private void SDMTMainResultsWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Titles();
            CreateBox();
        }

        /// <summary>
        /// Applies Box.CreateBox to every RadCartesianChart under the window; it runs on Loaded and
        /// again at the end of each Plot.
        /// </summary>
        private void CreateBox()
        {
            var items = this.ChildrenOfType<RadCartesianChart>().ToList();
            foreach (var chart in items) Box.CreateBox(chart);
        }

        /// <summary>
        /// Titles and parameter labels are set through Box; the numeric pairs go unchanged to
        /// Box.Titolo3.
        /// </summary>
        private void Titles()
        {
            Box.Titolo3(3, 7, Titolo0);
            Box.Titolo3(3, 8, Titolo1);
            Box.Titolo3(3, 9, Titolo2);
            Box.Titolo3(3, 10, Titolo3);
            Box.Titolo3(3, 11, Titolo4);
            Box.Titolo3(3, 12, Titolo5);

            // Same condition as the Vs label below: in overlay mode it depends on all tests using
            // DMT-derived Vs; otherwise it depends on ElabType.
            if ((IsOverlay && IsVsDMTAllTests) || (!IsOverlay && ElabType == Utility.ElabType.VsDMT.ToString()))
                Box.Titolo3(3, 25, ShearVelocityTitle);
            else
                Box.Titolo3(3, 13, ShearVelocityTitle);


            Box.SetParam("I<sub>D</sub>", Par1, true);
            Box.SetParam("M [MPa]", Par2);
            Box.SetParam("Su [kPa]", Par3);
            Box.SetParam("φ [deg]", Par4);
            Box.SetParam("K<sub>D</sub>", Par5);


            // subscriptTi always stays empty and subscriptPi is only filled in the VsDMT case. So
            // VsDMT shows "Vs<sub>DMT</sub> [m/s]" with false passed, and the other two branches
            // show "Vs [m/s]" with the default argument.
            var subscriptPi = "";
            var subscriptTi = "";
            if ((IsOverlay && IsVsDMTAllTests) || (!IsOverlay && ElabType == Utility.ElabType.VsDMT.ToString()))
            {
                subscriptPi = "<sub>DMT</sub>";
                Box.SetParam("Vs" + subscriptPi + " [m/s]", ShearVelocityUnity, false);
            }
            else if (ElabType == Utility.ElabType.TI.ToString())
                Box.SetParam("Vs" + subscriptPi + " [m/s]", ShearVelocityUnity);
            else
                Box.SetParam("Vs" + subscriptTi + " [m/s]", ShearVelocityUnity);

            // In overlay mode the Id title and parameter (Titolo0/Par0) replace Titolo1/Par1,
            // matching the chart swap in Plot.
            if (IsOverlay)
            {
                Titolo1.Visibility = Visibility.Collapsed;
                Par1.Visibility = Visibility.Collapsed;
                Titolo0.Visibility = Visibility.Visible;
                Par0.Visibility = Visibility.Visible;
            }
        }


        /// <summary>
        /// Restores saved zoom ranges from a new DataChart, matching saved charts to live charts by
        /// Name. For a single test it looks up the test by its code; in overlay mode it uses the
        /// overlay page whose Name equals this window's Name.
        /// </summary>
        private void InitZoom()
        {
            try
            {
                var project = new DataChart();
                if (project != null)
                {
                    var data = project.Data;
                    var items = ChartGrid.FindVisualChildren<RadCartesianChart>();
                    // Charts with no saved entry keep their current zoom.
                    if (!IsOverlay)
                    {
                        var test = project.GetTest(GraphsViewModel.GraphTest.Code);
                        if (test != null)
                            foreach (var chart in items)
                            {
                                var c = test.Charts.FirstOrDefault(x => x.Name == chart.Name);
                                if (c != null)
                                {
                                    chart.HorizontalZoomRangeStart = c.Zoom.HorZoomStart;
                                    chart.HorizontalZoomRangeEnd = c.Zoom.HorZoomEnd;
                                    chart.VerticalZoomRangeStart = c.Zoom.VertZoomStart;
                                    chart.VerticalZoomRangeEnd = c.Zoom.VertZoomEnd;
                                }
                            }
                    }
                    else
                    {
                        var pages = data.PagesOverlay;
                        if (pages != null && pages.Count > 0)
                        {
                            var page = pages.FirstOrDefault(x => x.Name == Name);
                            foreach (var chart in items)
                            {
                                var c = page.Charts.FirstOrDefault(x => x.Name == chart.Name);
                                if (c != null)
                                {
                                    chart.VerticalZoomRangeStart = c.Zoom.VertZoomStart;
                                    chart.VerticalZoomRangeEnd = c.Zoom.VertZoomEnd;
                                    chart.HorizontalZoomRangeStart = c.Zoom.HorZoomStart;
                                    chart.HorizontalZoomRangeEnd = c.Zoom.HorZoomEnd;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Any failure while restoring zoom is only logged, and the charts keep the ranges
                // they already had.
                Log.WriteLog("466", "Report InitZoom", exc.Message);
            }
        }

        /// <summary>
        /// Sets the two menu item flags from the stored ShowZabs: true turns on ItemShowAbs; false
        /// and null both turn on ItemHideAbs.
        /// </summary>
        private void TabContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            var graphOption = BusinessObjects.ReportDataSource.LoadGraphOptions();
            if (graphOption.ShowZabs != null)
            {
                if (graphOption.ShowZabs == true)
                {
                    ViewModel.ItemShowAbs = true;
                    ViewModel.ItemHideAbs = false;
                    return;
                }

                ViewModel.ItemShowAbs = false;
                ViewModel.ItemHideAbs = true;
                return;
            }

            ViewModel.ItemShowAbs = false;
            ViewModel.ItemHideAbs = true;
        }

        /// <summary>
        /// Copies the vertical (depth) zoom of the chart whose axis moved to the six profile
        /// charts, so all of them show the same depth window.
        /// </summary>
        private void VAxis_ActualVisibleRangeChanged(object sender, NumericalRangeChangedEventArgs e)
        {
            var chart = (RadCartesianChart)((LinearAxis)sender).Chart;
            ChartSBTProfile.VerticalZoomRangeStart = chart.VerticalZoomRangeStart;
            ChartSBTProfile.VerticalZoomRangeEnd = chart.VerticalZoomRangeEnd;
            ChartHorizontalStressIndex2.VerticalZoomRangeStart = chart.VerticalZoomRangeStart;
            ChartHorizontalStressIndex2.VerticalZoomRangeEnd = chart.VerticalZoomRangeEnd;
            ChartShearStrenght.VerticalZoomRangeEnd = chart.VerticalZoomRangeEnd;
            ChartShearStrenght.VerticalZoomRangeStart = chart.VerticalZoomRangeStart;
            ChartFrictionAngle.VerticalZoomRangeEnd = chart.VerticalZoomRangeEnd;
            ChartFrictionAngle.VerticalZoomRangeStart = chart.VerticalZoomRangeStart;
            ChartShearWaveVelocity.VerticalZoomRangeEnd = chart.VerticalZoomRangeEnd;
            ChartShearWaveVelocity.VerticalZoomRangeStart = chart.VerticalZoomRangeStart;
            ChartConstrainedModulus.VerticalZoomRangeEnd = chart.VerticalZoomRangeEnd;
            ChartConstrainedModulus.VerticalZoomRangeStart = chart.VerticalZoomRangeStart;
            ShowScrollBar();
        }

        private void HAxis_ActualVisibleRangeChanged(object sender, NumericalRangeChangedEventArgs e)
        {
            ShowScrollBar();
        }

        /// <summary>
        /// SbVVisible is one shared flag rewritten by each call, so its final value comes from the
        /// last chart checked, ChartShearWaveVelocity.
        /// </summary>
        private void ShowScrollBar()
        {
            SetVerticalScrollBar(ChartSBTProfile);
            SetVerticalScrollBar(ChartConstrainedModulus);
            SetVerticalScrollBar(ChartHorizontalStressIndex2);
            SetVerticalScrollBar(ChartShearStrenght);
            SetVerticalScrollBar(ChartFrictionAngle);
            SetVerticalScrollBar(ChartShearWaveVelocity);
        }

        /// <summary>
        /// A zoom range of exactly 0 to 1 means the full range is shown: the scroll bar is hidden
        /// and Box.SetDecimal gets false. Any other range, e.g. 0.2 to 0.6, shows the scroll bar
        /// and passes true.
        /// </summary>
        private void SetVerticalScrollBar(RadCartesianChart chart)
        {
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
        /// Saves ShowZabs = true and replots with abs forced to true.
        /// </summary>
        private void ItemHideZabs_Click(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            var graphOption = BusinessObjects.ReportDataSource.LoadGraphOptions();
            graphOption.ShowZabs = true;
            BusinessObjects.ReportDataSource.SaveGraphOptions(graphOption);
            Plot(true);
        }

        /// <summary>
        /// Saves ShowZabs = false; Plot then reads that saved false back as abs.
        /// </summary>
        private void ItemShowZabs_Click(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            var graphOption = BusinessObjects.ReportDataSource.LoadGraphOptions();
            graphOption.ShowZabs = false;
            BusinessObjects.ReportDataSource.SaveGraphOptions(graphOption);
            Plot();
        }

        private void ResetVZoom(object sender, RadRoutedEventArgs e)
        {
        }

        private void ResetHoZoom(object sender, RadRoutedEventArgs e)
        {
        }

        /// <summary>
        /// Clears and rebuilds every chart. The steps are: choose tests, build series per test, set
        /// axes per chart, then restore zoom and visual ranges and redraw boxes. Any exception is
        /// logged and the charts are left as far as they got.
        /// </summary>
        private void Plot(bool? newAbs = null)
        {
            try
            {
                // An explicit newAbs wins; otherwise the stored ShowZabs is used, which may be
                // null.
                abs = newAbs ?? BusinessObjects.ReportDataSource.LoadGraphOptions().ShowZabs;
                List<Test> tests;
                var vsDMT = BusinessObjects.ReportDataSource.CurrentOptions.VsOptions.ShowVsDMT;
                string overLayeredType;
                if (IsOverlay)
                {
                    // Overlay mode drops the SBT depth axis from the grid and plots every test on
                    // ChartMaterialIndex2.
                    ChartGrid.Children.Remove(VAxisSBTProfile);
                    ChartSBTProfile.Visibility = Visibility.Collapsed;
                    ChartMaterialIndex2.Visibility = Visibility.Visible;

                    ChartMaterialIndex2.Series.Clear();
                    ChartMaterialIndex2.Annotations.Clear();

                    Box.AddLegend(ChartGrid, "DMTVS");

                    tests = BusinessObjects.ReportDataSource.GetTests();
                    // With an empty test list, All returns true. With three tests where one has
                    // IsVsActive 1, one entry is false and the flag stays false.
                    IsVsDMTAllTests = false;
                    var tmpVss = new List<bool>();
                    foreach (var test in tests)
                    {
                        if (test.IsDmtActive == 1 && test.IsVsActive == 0 && BusinessObjects.ReportDataSource.CurrentOptions.VsOptions.ShowVsDMT)
                        {
                            tmpVss.Add(true);
                        }
                        else
                        {
                            tmpVss.Add(false);
                        }
                    }
                    if (tmpVss.All(x => x))
                        IsVsDMTAllTests = true;
                }
                else
                {
                    ChartSBTProfile.Visibility = Visibility.Visible;
                    ChartMaterialIndex2.Visibility = Visibility.Collapsed;

                    ChartSBTProfile.Series.Clear();
                    ChartSBTProfile.Annotations.Clear();

                    // A single-test window plots the test selected for plotting, or the current
                    // test when none is selected.
                    if (MainViewModel.SelectTestForPlot != null)
                    {
                        tests = new List<Test> { MainViewModel.SelectTestForPlot };
                    }
                    else
                    {
                        tests = new List<Test> { BusinessObjects.ReportDataSource.CurrentTest };
                    }
                }

                ChartConstrainedModulus.Series.Clear();
                ChartShearStrenght.Series.Clear();
                ChartFrictionAngle.Series.Clear();
                ChartHorizontalStressIndex2.Series.Clear();
                ChartShearWaveVelocity.Series.Clear();

                serieList = new List<SerieList>();

                Box.ResetVerticalAxis(ChartGrid);

                // Without series plotting, the overlay keeps only tests at the deepest overlay
                // Zabs, and only the first of those; the list can end up empty.
                if (!MainViewModel.PlotSeries && IsOverlay)
                {
                    tests = tests.FindAll(x => x.Zabs == MainViewModel.MaxOverlayZabs);
                    if (tests.Count > 1) tests = new List<Test> { tests[0] };
                }

                overLayeredType = "";
                // GraphsViewModel, MainViewModel.ReportGraphsViewModel and overLayeredType end up
                // holding the last test. The axis and full-scale code below therefore uses that
                // last test's code and folder.
                foreach (var test in tests)
                {
                    overLayeredType = test.FolderName;
                    var g = new GraphsViewModel();
                    g.LoadTest(test, false, false);
                    GraphsViewModel = g;

                    MainViewModel.ReportGraphsViewModel = g;

                    if (IsOverlay)
                        Chart0Series = new Series(GraphsViewModel, VAxisMaterialIndex, ChartMaterialIndex2);
                    else
                        Chart1Series = new Series(GraphsViewModel, VAxisSBTProfile, ChartSBTProfile);
                    Chart2Series = new Series(GraphsViewModel, VAxisConstrainedModulus, ChartConstrainedModulus);
                    Chart3Series = new Series(GraphsViewModel, VAxisShearStrenght, ChartShearStrenght);
                    Chart4Series = new Series(GraphsViewModel, VAxisFrictionAngle, ChartFrictionAngle);
                    Chart5Series = new Series(GraphsViewModel, VAxisHorizontalStressIndex, ChartHorizontalStressIndex2);
                    Chart6Series = new Series(GraphsViewModel, VAxisShearWaveVelocity, ChartShearWaveVelocity);
                    Chart6ASeries = new Series(GraphsViewModel, VAxisShearWaveVelocity, ChartShearWaveVelocity);
                    Chart7Series = new Series(GraphsViewModel, VAxisShearWaveVelocity, ChartShearWaveVelocity);

                    if (IsOverlay)
                        Box.setWaterMarker(10, ChartMaterialIndex2, abs == true, true, test);

                    // Set before SetParameters because SetParameters reads HasVs to decide whether
                    // to build Vs series.
                    if (test.IsVsActive > 0 || vsDMT)
                        HasVs = true;

                    SetParameters(abs, test);
                }

                // The overlay chart's annotations are cleared after the per-test watermark loop
                // and then rebuilt once.
                if (IsOverlay)
                {
                    ChartMaterialIndex2.Annotations.Clear();
                    Box.AddAnnotation(ChartMaterialIndex2, abs);

                    Box.AddVerticalLine(ChartMaterialIndex2, FirstLine, SecondLine);
                    Box.SetHorAxis(IsOverlay, GraphsViewModel.GraphTest.Code, ChartMaterialIndex2, 0.1, 10);
                    Box.SetVertAxis(ChartMaterialIndex2);
                    Box.AddSerieToPlot(ChartMaterialIndex2, serieList);
                }
                else
                {
                    // A null stored ShowZabs counts as false for the SBT stripes, annotation and
                    // watermark.
                    var g = BusinessObjects.ReportDataSource.LoadGraphOptions();
                    var myShowZabs = false;
                    if (g.ShowZabs != null) myShowZabs = g.ShowZabs.Value;
                    Box.SoilBehaviourStripes(ChartSBTProfile, myShowZabs, GraphsViewModel);
                    Box.AddAnnotation(ChartSBTProfile, myShowZabs);

                    Box.AddVerticalLine(ChartSBTProfile, FirstLine, SecondLine, true);

                    Box.AddWaterMark(ChartSBTProfile, myShowZabs, tests);

                    // The legend and the SBT profile axes are set only when no WrapPanel exists in
                    // the grid yet, so replots reuse the first legend.
                    if (ChartGrid.ChildrenOfType<WrapPanel>().FirstOrDefault() == null)
                    {
                        // aggiungo la legenda
                        var wl = Box.AddLegend();
                        wl.Height = 60;
                        ChartGrid.Children.Add(wl);
                        Grid.SetRow(wl, 1);
                        Grid.SetColumn(wl, 1);
                        Box.SetHorAxis(IsOverlay, GraphsViewModel.GraphTest.Code, ChartSBTProfile, 0.1, 10);
                        Box.SetVertAxis(ChartSBTProfile);
                    }

                    Box.AddSerieToPlot(ChartSBTProfile, serieList);
                }

                // M
                double fsValue;
                // The full-scale lookup key is the last test's folder name, or "overlay" in
                // overlay mode. A positive value fixes the axis at 0..value. Otherwise the axis
                // runs from 0 to the M maximum of the last test's series, e.g. 0..35 when that
                // maximum is 35. When the maximum is null the axis is left unchanged.
                fsValue = FScale.GetFsValue(!IsOverlay ? overLayeredType : "overlay", "M");
                if (fsValue > 0)
                    Box.SetHorAxis(IsOverlay, GraphsViewModel.GraphTest.Code, ChartConstrainedModulus, 0, fsValue);
                else
                {
                    var maxDMT = Chart2Series.GetDMTMaxItemValue("M");
                    if (maxDMT != null)
                        Box.SetHorAxis(IsOverlay, GraphsViewModel.GraphTest.Code, ChartConstrainedModulus, 0,
                            maxDMT.Value);
                }

                Box.SetVertAxis(ChartConstrainedModulus);
                Box.AddSerieToPlot(ChartConstrainedModulus, serieList);

                //Su
                fsValue = FScale.GetFsValue(!IsOverlay ? overLayeredType : "overlay", "Su");
                if (fsValue > 0)
                    Box.SetHorAxis(IsOverlay, GraphsViewModel.GraphTest.Code, ChartShearStrenght, 0, fsValue);
                else
                {
                    var maxDMT = Chart3Series.GetDMTMaxItemValue("Su");
                    if (maxDMT != null)
                        Box.SetHorAxis(IsOverlay, GraphsViewModel.GraphTest.Code, ChartShearStrenght, 0, maxDMT.Value);
                }

                Box.SetVertAxis(ChartShearStrenght);
                Box.AddSerieToPlot(ChartShearStrenght, serieList);

                // fai
                Box.SetHorAxis(IsOverlay, GraphsViewModel.GraphTest.Code, ChartFrictionAngle, 20, 50);
                Box.SetVertAxis(ChartFrictionAngle);
                Box.AddSerieToPlot(ChartFrictionAngle, serieList);
                //kd

                Box.AddVerticalLine(ChartHorizontalStressIndex2, 1.8, 2);
                fsValue = FScale.GetFsValue(!IsOverlay ? overLayeredType : "overlay", "Kd");
                if (fsValue > 0)
                    Box.SetHorAxis(IsOverlay, GraphsViewModel.GraphTest.Code, ChartHorizontalStressIndex2, 0, fsValue);
                else
                {
                    var maxDMT = Chart5Series.GetDMTMaxItemValue("Kd");
                    if (maxDMT != null)
                        Box.SetHorAxis(IsOverlay, GraphsViewModel.GraphTest.Code, ChartHorizontalStressIndex2, 0,
                            maxDMT.Value);
                }

                Box.SetVertAxis(ChartHorizontalStressIndex2);
                Box.AddSerieToPlot(ChartHorizontalStressIndex2, serieList);

                //Vs
                if (ElabType == Utility.ElabType.VsDMT.ToString())
                {
                    var fsValue2 = FScale.GetFsValue(!IsOverlay ? overLayeredType : "overlay", "Vs");
                    Box.SetHorAxis(IsOverlay, GraphsViewModel.GraphTest.Code, ChartShearWaveVelocity, 0, fsValue2, false);
                    Box.SetVertAxis(ChartShearWaveVelocity, null, false);
                    Box.AddSerieToPlot(ChartShearWaveVelocity, serieList);
                }
                else if (HasVs)
                {
                    // For measured Vs, only the last element of each Vs entry's MainSeries is
                    // added to the chart directly, instead of going through Box.AddSerieToPlot.
                    // fsValue2 is passed as is, even when it is not positive.
                    var fsValue2 = FScale.GetFsValue(!IsOverlay ? overLayeredType : "overlay", "Vs");
                    Box.SetHorAxis(IsOverlay, GraphsViewModel.GraphTest.Code, ChartShearWaveVelocity, 0, fsValue2,
                        false);
                    var tmpSeries = serieList.Where(x => x.chart.Name == "ChartShearWaveVelocity").ToList();

                    var fsMax = new List<double>();
                    Box.SetVertAxis(ChartShearWaveVelocity);
                    if (tmpSeries.Count > 0)
                    {
                        foreach (var sl in tmpSeries)
                        {
                            var mySerie = sl.Serie.MainSeries;
                            var mySer = mySerie[mySerie.Count - 1];
                            sl.chart.Series.Add(mySer);
                            var maxXvalue = (mySer.ItemsSource as IEnumerable<Dpoint>)
                                .Max(x => x.XValue);
                            if (maxXvalue != null)
                                fsMax.Add(maxXvalue.Value);
                        }
                    }
                }
                else
                {
                    // No Vs at all: the Vs title, label and chart are collapsed, and grid column 6
                    // is set to Auto so it takes no width; that index must stay the Vs column.
                    ShearVelocityTitle.Visibility = Visibility.Collapsed;
                    ShearVelocityUnity.Visibility = Visibility.Collapsed;
                    ChartShearWaveVelocity.Visibility = Visibility.Collapsed;
                    ChartGrid.ColumnDefinitions[6].Width = GridLength.Auto;
                }

                // Zoom is restored only after all series and axes exist, then each chart's visible
                // range is set from abs, and the boxes are redrawn over the new content.
                InitZoom();
                SetVisualRange(abs);
                CreateBox();
            }
            catch (Exception exc)
            {
                Log.WriteLog("383", "SDMTMainResults.Plot", exc.ToString());
            }
        }

        /// <summary>
        /// Loads each test on a thread-pool thread and keeps only the last test's M series. Being
        /// async void, it gives callers nothing to await, and ConfigureAwait(true) resumes on the
        /// captured context.
        /// </summary>
        private async void AsyncTest(List<Test> tests)
        {
            await Task.Run(() =>
            {
                foreach (var test in tests)
                {
                    var g = new GraphsViewModel();
                    g.LoadTest(test, false, false);
                    GraphsViewModel = g;
                    Chart2Series = new Series(GraphsViewModel, VAxisConstrainedModulus, ChartConstrainedModulus);
                }
            }).ConfigureAwait(true);
        }

        /// <summary>
        /// Computes each parameter series for one test and appends a chart/series pair to serieList
        /// for every chart, so serieList grows by one entry per chart per test.
        /// </summary>
        private void SetParameters(bool? newAbs, Test test)
        {
            if (IsOverlay)
            {
                Chart0Series.ElabParam(Series.PropertyType.Id, newAbs);
                serieList.Add(new SerieList { chart = ChartMaterialIndex2, Serie = Chart0Series });
            }
            else
            {
                Chart1Series.ElabParam(Series.PropertyType.IdR2, newAbs);
                serieList.Add(new SerieList { chart = ChartSBTProfile, Serie = Chart1Series });
            }

            Chart2Series.ElabParam(Series.PropertyType.M, newAbs);
            serieList.Add(new SerieList { chart = ChartConstrainedModulus, Serie = Chart2Series });

            Chart3Series.ElabParam(Series.PropertyType.Su, newAbs);
            serieList.Add(new SerieList { chart = ChartShearStrenght, Serie = Chart3Series });

            Chart4Series.ElabParam(Series.PropertyType.Phi, newAbs);
            serieList.Add(new SerieList { chart = ChartFrictionAngle, Serie = Chart4Series });

            Chart5Series.ElabParam(Series.PropertyType.Kd, newAbs);
            serieList.Add(new SerieList { chart = ChartHorizontalStressIndex2, Serie = Chart5Series });


            ObservableCollection<ElabTIMainListItem> itemsTi = null;
            ObservableCollection<ElabTIMainListItem> itemsPi = null;
            ObservableCollection<ElabTIMainListItem> itemsPiLow = null;
            var isTI = test.IsVsActive == 1 ? true : false;
            var isPi = test.IsVsActive == 2 ? true : false;


            // The Vs source is chosen per test. No Vs, DMT active and ShowVsDMT set gives VsDMT;
            // IsVsActive 2 gives PI; IsVsActive 1 gives TI. Any other case keeps the previous
            // ElabType, e.g. the constructor's "TI" or the previous test's type.
            if (test.IsVsActive == 0 && test.IsDmtActive == 1 && BusinessObjects.ReportDataSource.CurrentOptions.VsOptions.ShowVsDMT)
            {   // creo i vs dalla DMT
                ElabType = Utility.ElabType.VsDMT.ToString();
            }
            else
            {
                if (isPi)
                    ElabType = Utility.ElabType.PI.ToString();
                else if (isTI)
                    ElabType = Utility.ElabType.TI.ToString();

            }

            // HasVs is true when this test or an earlier one had Vs or ShowVsDMT is set.
            if (HasVs)
            {
                if (ElabType == Utility.ElabType.VsDMT.ToString())
                {
                    // itemsTi is still null at this point.
                    Chart7Series.ElabParam(Series.PropertyType.VsDMT, newAbs, itemsTi);
                    serieList.Add(new SerieList { chart = ChartShearWaveVelocity, Serie = Chart7Series });

                }
                else if (ElabType == Utility.ElabType.TI.ToString())
                {
                    itemsTi = Series.GetTiItems(GraphsViewModel);
                    Chart6Series.ElabParam(Series.PropertyType.Vs, newAbs, itemsTi);
                    serieList.Add(new SerieList { chart = ChartShearWaveVelocity, Serie = Chart6Series });
                }
                else
                {
                    // For PI, the average option gives one averaged series on Chart6Series.
                    // Otherwise two series are built, "UP" on Chart6Series and "LOW" on
                    // Chart6ASeries, both on the Vs chart.
                    if (IsAverageType)
                    {
                        itemsTi = Series.GetPiAvgItems(GraphsViewModel);
                        Chart6Series.ElabParam(Series.PropertyType.Vs, newAbs, itemsTi);
                        serieList.Add(new SerieList { chart = ChartShearWaveVelocity, Serie = Chart6Series });
                    }
                    else
                    {
                        itemsPi = Series.GetVsPiItems(GraphsViewModel, "UP");
                        Chart6Series.ElabParam(Series.PropertyType.Vs, newAbs, itemsPi, IsOverlay, "UP");
                        serieList.Add(new SerieList { chart = ChartShearWaveVelocity, Serie = Chart6Series });

                        itemsPiLow = Series.GetVsPiItems(GraphsViewModel, "LOW");
                        Chart6ASeries.ElabParam(Series.PropertyType.Vs, newAbs, itemsPiLow, IsOverlay, "LOW");
                        serieList.Add(new SerieList { chart = ChartShearWaveVelocity, Serie = Chart6ASeries });
                    }
                }
            }
        }

        /// <summary>
        /// Applies Box.SetVisualRange with the same abs to every RadCartesianChart found under
        /// ChartGrid.
        /// </summary>
        private void SetVisualRange(bool? abs)
        {
            var items = ChartGrid.ChildrenOfType<RadCartesianChart>().ToList();
            for (var i = 0; i < items.Count; i++)
            {
                var chart = items[i];
                Box.SetVisualRange(chart, ChartGrid, abs);
            }
        }
    }
}
