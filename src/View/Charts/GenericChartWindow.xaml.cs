/*
 * Draws one Telerik cartesian chart for a chosen measure. It plots either one test or, in overlay
 * mode, every test that ReportDataSource returns. The constructor loads graph options and, when
 * not in overlay mode, copies report settings into MainViewModel before calling Plot. For each
 * test, Plot loads a fresh GraphsViewModel, rebuilds two Series builders and lets SetParameters
 * append series to the shared serieList; after the loop it sets the axes and hands serieList to
 * Box.AddSerieToPlot. ListSize keeps up to ten font-size records, keyed by rounded width and the
 * current MesCode, in a JSON file under application data, and DSize is one such record.
 */
using log4net;
using Sdmt.BusinessObjects;
using Sdmt.Classes;
using ExtensionMethods;
using Sdmt.Model;
using Sdmt.Model.Chart;
using Sdmt.ViewModel;
using Sdmt.ViewModel.Chart;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Telerik.Charting;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ChartView;
using Telerik.Windows.Media.Imaging;

namespace Sdmt.View.Charts
{
    /// <summary>
    /// Interaction logic for GenericChartWindow.xaml
    /// </summary>
    public partial class GenericChartWindow : Window
    {
        /// <summary>
        /// Series builders rebuilt for each test in Plot: "vp" fills both with the upper and lower
        /// curves, "dmt" uses only this one and "vs" only Chart2Series.
        /// </summary>
        private Series Chart1Series { get; set; }
        private Series Chart2Series { get; set; }
        private FScaleEvaluation FScale { get; set; }
        /// <summary>
        /// When true, Plot takes every test from ReportDataSource and the constructor skips the
        /// MainViewModel report setup.
        /// </summary>
        private bool IsOverlay { get; set; }
        private bool first { get; set; }
        private List<RadCartesianChart> charts { get; set; }
        /// <summary>
        /// Picks what SetParameters builds: "dmt", "vs" or "vp"; any other value adds no series,
        /// leaving an empty plot.
        /// </summary>
        private string Misura { get; set; }
        /// <summary>
        /// Overwritten for each test Plot loads, so after Plot it holds the last test, whose code
        /// sets the horizontal axis.
        /// </summary>
        public GraphsViewModel GraphsViewModel { get; set; }
        public GraphOption GraphOptions { get; private set; }

        public double Zabs { get; }

        public double MaxDepth { get; }

        public string Colore { get; }

        /// <summary>
        /// Yields null when DataContext is not a GenericChartWindowViewModel, so the scroll-bar
        /// code that uses it depends on the constructor having set DataContext.
        /// </summary>
        private GenericChartWindowViewModel ViewModel
        {
            get { return DataContext as GenericChartWindowViewModel; }
            set { }
        }

        public GenericChartWindow()
        {
            InitializeComponent();
            DataContext = new GenericChartWindowViewModel();
        }

        /// <summary>
        /// InitializeComponent must come first because VAxis and GenericChart are created by it;
        /// Init must precede the MainViewModel writes because it sets abs. A null graphsViewModel
        /// outside overlay mode returns right after Init, leaving Misura unset and nothing plotted.
        /// Any exception is logged and swallowed, so the window can open partly built.
        /// </summary>
        public GenericChartWindow(GraphsViewModel graphsViewModel, string misura, bool IsOverlay = false)
        {
            try
            {
                InitializeComponent();
                DataContext = new GenericChartWindowViewModel();
                Init();
                if (!IsOverlay)
                {
                    if (graphsViewModel == null)
                    {
                        return;
                    }
                }
                this.Misura = misura;
                this.IsOverlay = IsOverlay;
                // InitZoom matches the overlay page whose Name equals this value.
                Name = nameof(GenericChart);
                first = true;
                if (!IsOverlay)
                {
                    GraphsViewModel = graphsViewModel;
                    MainViewModel.PlotIsOverlay = IsOverlay;
                    MainViewModel.PlotTestName = graphsViewModel.GraphTest.Code;
                    MainViewModel.IsReport = true;
                    // abs was set by Init just above; it stays null if DataChart.ShowAbs returns
                    // null.
                    MainViewModel.ReportIsAbs = abs;
                    MainViewModel.ReportAbs = MainViewModel.MaxOverlayDepth;
                    MainViewModel.ReportAbsChart = graphsViewModel.GraphTest.Zabs;
                    Chart1Series = new Series(GraphsViewModel, VAxis, GenericChart);
                    Chart2Series = new Series(GraphsViewModel, VAxis, GenericChart);
                }
                charts = new List<RadCartesianChart>();

                // null means no abs override is passed down to the series builders.
                Plot(null);
            }
            catch (Exception ex)
            {
                Log.W(68, nameof(GenericChartWindow) + "." + nameof(GenericChartWindow), ex.Message);
                return;
            }
        }

        /// <summary>
        /// Copies stored zoom ranges onto each RadCartesianChart under ChartGrid whose Name matches
        /// a stored chart. Outside overlay mode the stored charts come from the test with the
        /// current code; in overlay mode they come from the overlay page named like this window.
        /// Charts with no match keep their current zoom, and errors are only logged.
        /// </summary>
        private void InitZoom()
        {
            try
            {
                DataChart dataChart = new DataChart();
                if (dataChart != null)
                {
                    DataChartModel dataChartModel = dataChart.Data;
                    var charts = ChartGrid.FindVisualChildren<RadCartesianChart>();
                    if (!IsOverlay)
                    {
                        DataTest dataTest = dataChart.GetTest(GraphsViewModel.GraphTest.Code);
                        if (dataTest != null)
                        {
                            foreach (var chart in charts)
                            {
                                var ch = dataTest.Charts.FirstOrDefault(x => x.Name == chart.Name);
                                if (ch != null)
                                {
                                    chart.HorizontalZoomRangeStart = ch.Zoom.HorZoomStart;
                                    chart.HorizontalZoomRangeEnd = ch.Zoom.HorZoomEnd;
                                    chart.VerticalZoomRangeStart = ch.Zoom.VertZoomStart;
                                    chart.VerticalZoomRangeEnd = ch.Zoom.VertZoomEnd;
                                }
                            }
                        }
                    }
                    else
                    {
                        List<Page> pages = dataChartModel.PagesOverlay;
                        if (pages != null && pages.Count > 0)
                        {
                            Page page = pages.FirstOrDefault(x => x.Name == Name);
                            foreach (var chart in charts)
                            {
                                var ch = page.Charts.FirstOrDefault(x => x.Name == chart.Name);
                                if (ch != null)
                                {
                                    chart.VerticalZoomRangeStart = ch.Zoom.VertZoomStart;
                                    chart.VerticalZoomRangeEnd = ch.Zoom.VertZoomEnd;
                                    chart.HorizontalZoomRangeStart = ch.Zoom.HorZoomStart;
                                    chart.HorizontalZoomRangeEnd = ch.Zoom.HorZoomEnd;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("207", "Report" + "." + nameof(InitZoom), ex.Message);
            }
        }

        /// <summary>
        /// Null until Init fills it from DataChart.ShowAbs; it is later passed to the "vp" series
        /// builders and to MainViewModel.ReportIsAbs.
        /// </summary>
        public bool? abs { get; set; } = null;

        /// <summary>
        /// Graph options are loaded before Plot runs, and the Loaded handler is attached here
        /// rather than in the constructor body.
        /// </summary>
        private void Init()
        {
            ReportDataSource.LoadGraphOptions();
            abs = Model.Chart.DataChart.ShowAbs();
            Loaded += GenericChartWindow_Loaded;
        }

        private void GenericChartWindow_Loaded(object sender, RoutedEventArgs e)
        {
            CreateBox();
        }

        private void CreateBox()
        {
            foreach (var chart in this.ChildrenOfType<RadCartesianChart>().ToList())
            {
            }
        }

        /// <summary>
        /// Hides both scroll bars whatever the current visible range is.
        /// </summary>
        private void ShowScrollBar()
        {
            ViewModel.SbHChart1Visible = false;
            ViewModel.SbVVisible = false;
        }

        private void HAxis_ActualVisibleRangeChanged(object sender, NumericalRangeChangedEventArgs e)
        {
            ShowScrollBar();
        }

        /// <summary>
        /// A vertical zoom of exactly 0 to 1 means the whole range is visible, so the bar is hidden
        /// and false goes to Box.SetDecimal; a range such as 0.2 to 0.8 is zoomed, so the bar is
        /// shown and true is passed instead.
        /// </summary>
        private void SetVerticalScrollBar(RadCartesianChart chart)
        {
            var axis = (NumericalAxis)chart.VerticalAxis;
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

        private void VAxis_ActualVisibleRangeChanged(object sender, NumericalRangeChangedEventArgs e)
        {
            // The sender must be a LinearAxis, otherwise the casts throw; its owning chart's
            // vertical zoom start is copied onto GenericChart.
            var chart = (RadCartesianChart)((ChartElementPresenter)(LinearAxis)sender).Chart;
            GenericChart.VerticalZoomRangeStart = chart.VerticalZoomRangeStart;

            ShowScrollBar();
        }

        /// <summary>
        /// Renders MainGrid as a PNG at 150 by 150 DPI into the caller's stream; the stream is
        /// neither rewound nor closed here.
        /// </summary>
        public void ExportImage(System.IO.MemoryStream ms)
        {
            MainGrid.ExportToImage(ms, 150, 150, new System.Windows.Media.Imaging.PngBitmapEncoder());
        }

        private void Plot(bool? newAbs)
        {
            try
            {
                List<Test> tests;
                if (IsOverlay)
                {
                    // In overlay mode the "DMT" legend is added to ChartGrid before any tests are
                    // loaded.
                    Box.AddLegend(ChartGrid, "DMT", false, null);
                    tests = Sdmt.BusinessObjects.ReportDataSource.GetTests();
                }
                else
                {
                    // A test picked for plotting takes precedence; otherwise the report's current
                    // test is used.
                    if (MainViewModel.SelectTestForPlot != null)
                    {
                        tests = new List<Test>() { MainViewModel.SelectTestForPlot };
                    }
                    else
                    {
                        tests = new List<Test>() { Sdmt.BusinessObjects.ReportDataSource.CurrentTest };
                    }
                }

                // Clearing series, annotations and serieList first keeps repeated Plot calls from
                // stacking duplicates.
                GenericChart.Series.Clear();
                GenericChart.Annotations.Clear();
                serieList = new List<SerieList>();
                Box.ResetVerticalAxis(ChartGrid);
                foreach (var Test in tests)
                {
                    var gw = new GraphsViewModel();
                    gw.LoadTest(Test, false, false);
                    GraphsViewModel = gw;
                    MainViewModel.ReportGraphsViewModel = gw;

                    Chart1Series = new Series(GraphsViewModel, VAxis, GenericChart);
                    Chart2Series = new Series(GraphsViewModel, VAxis, GenericChart);

                    SetParameters(newAbs, Test, GraphsViewModel);
                }

                // Uses GraphsViewModel from the last loop pass, so in overlay mode the axis
                // follows the last test's code; the range 0 to 100 is passed as given.
                Box.SetHorAxis(IsOverlay, GraphsViewModel.GraphTest.Code, GenericChart, 0, 100, null, true);
                Box.SetVertAxis(GenericChart, null, true);
                Box.AddSerieToPlot(GenericChart, serieList, false, true);
            }
            catch (Exception e)
            {
                Log.WriteLog(nameof(GenericChartWindow), nameof(Plot), e.ToString());
            }
        }

        /// <summary>
        /// Shared accumulator filled by SetParameters across all tests; each entry pairs
        /// GenericChart with one Series.
        /// </summary>
        private List<SerieList> serieList = new List<SerieList>();

        /// <summary>
        /// Each branch builds series for one measure and appends them to serieList; "dmt" and "vs"
        /// return early, and "vp" adds two entries.
        /// </summary>
        private void SetParameters(bool? newAbs, Test test, GraphsViewModel graphsViewModel)
        {
            if (Misura == "dmt")
            {
                Chart1Series.ElabParam(Series.PropertyType.P0, newAbs);
                serieList.Add(new SerieList { chart = GenericChart, Serie = Chart1Series });
                return;
            }
            if (Misura == "vs")
            {
                // Reads the "S" items from the GraphsViewModel property, which Plot has just set
                // to the same object as graphsViewModel.
                ObservableCollection<ElabTIMainListItem> Si = Series.GetTiItems(GraphsViewModel, "S");
                Chart2Series.ElabParam(Series.PropertyType.Rho, newAbs, Si);
                serieList.Add(new SerieList { chart = GenericChart, Serie = Chart2Series });
                return;
            }
            if (Misura == "vp")
            {
                ObservableCollection<PIGraphVx> Pu = Series.GetPiItems(graphsViewModel, "P");
                // Upper and lower curves are built from the test's folder with the "P" key and the
                // window's abs flag, not newAbs.
                Chart1Series.MainSeries = Chart1Series.CreateVxPiSeries("VxUpper", test.FolderName, "P", abs, IsOverlay);
                serieList.Add(new SerieList { chart = GenericChart, Serie = Chart1Series });
                Chart2Series.MainSeries = Chart2Series.CreateVxPiSeries("VxLower", test.FolderName, "P", abs, IsOverlay);
                serieList.Add(new SerieList { chart = GenericChart, Serie = Chart2Series });
            }
        }
    }

    /// <summary>
    /// Every static call builds a new instance, which rereads fsize.json, so separate calls never
    /// share their in-memory lists.
    /// </summary>
    public class ListSize
    {
        private string folder { get; set; }
        private string fsize { get; set; }
        private List<DSize> dSize { get; set; }
        private string MesCode { get; set; }
        /// <summary>
        /// Cap on stored records: adding one when the list already has ten first removes the entry
        /// at index 0, the oldest.
        /// </summary>
        private int max { get; set; } = 10;

        /// <summary>
        /// A missing file gives an empty list; otherwise the file is deserialized.
        /// </summary>
        public ListSize()
        {
            folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            fsize = System.IO.Path.Combine(folder, "Sdmt", "fsize.json");
            MesCode = MainViewModel.MesCode;
            if (!System.IO.File.Exists(fsize))
            {
                dSize = new List<DSize>();
            }
            else
            {
                dSize = Load();
            }
        }

        private List<DSize> Load()
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<List<DSize>>(System.IO.File.ReadAllText(fsize));
        }

        /// <summary>
        /// Writes the whole list; unlike the overload below it catches nothing, so IO errors reach
        /// the caller.
        /// </summary>
        private void Save()
        {
            var output = Newtonsoft.Json.JsonConvert.SerializeObject(dSize, Newtonsoft.Json.Formatting.Indented);
            System.IO.File.WriteAllText(fsize, output);
        }

        /// <summary>
        /// Needed because the DSize passed in comes from a different ListSize instance made by
        /// GetDSize. Its font sizes are copied onto the first entry here with the same rounded
        /// width and code, and then the list is written. Math.Round rounds halves to even, so width
        /// 412.5 matches 412 while 413.5 matches 414.
        /// </summary>
        private void Save(DSize dSize)
        {
            try
            {
                foreach (var s in this.dSize)
                {
                    if (Math.Round(s.Width, 0) == Math.Round(dSize.Width, 0) && s.Code == MesCode)
                    {
                        s.FontSize = dSize.FontSize;
                        s.WrapFontSize = dSize.WrapFontSize;
                        break;
                    }
                }

                var output = Newtonsoft.Json.JsonConvert.SerializeObject(this.dSize, Newtonsoft.Json.Formatting.Indented);
                System.IO.File.WriteAllText(fsize, output);
            }
            catch (Exception ex)
            {
                Log.WriteLog(nameof(ListSize), nameof(Save), ex.ToString());
            }
        }

        /// <summary>
        /// After deletion the next ListSize starts with an empty list.
        /// </summary>
        public static void Delete()
        {
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string fsize = System.IO.Path.Combine(folder, "Sdmt", "fsize.json");
            if (System.IO.File.Exists(fsize))
            {
                System.IO.File.Delete(fsize);
            }
        }

        public static ListSize GetListFontSize()
        {
            return new ListSize();
        }

        /// <summary>
        /// A new record stores the rounded width and only the requested size, with the other set to
        /// 0. For example, width 799.7, fontSize 12 and wrap false store Width 800, FontSize 12 and
        /// WrapFontSize 0. An existing record has only the requested size changed before
        /// Save(DSize) copies it across.
        /// </summary>
        public static void SaveFontSize(double width, double fontSize, bool wrap)
        {
            var listFontSize = ListSize.GetListFontSize();
            var size = ListSize.GetDSize(width);
            if (size == null)
            {
                size = new DSize { Width = Math.Round(width, 0), Code = listFontSize.MesCode };
                if (wrap)
                {
                    size.WrapFontSize = fontSize;
                    size.FontSize = 0;
                }
                else
                {
                    size.WrapFontSize = 0;
                    size.FontSize = fontSize;
                }

                if (listFontSize.dSize.Count >= listFontSize.max)
                {
                    listFontSize.dSize.RemoveAt(0);
                }

                listFontSize.dSize.Add(size);
                listFontSize.Save();
                return;
            }

            if (wrap)
            {
                size.WrapFontSize = fontSize;
            }
            else
            {
                size.FontSize = fontSize;
            }

            listFontSize.Save(size);
        }

        /// <summary>
        /// Rereads the file and returns the first record with the same rounded width and current
        /// MesCode, or null if none matches.
        /// </summary>
        public static DSize GetDSize(double width)
        {
            var list = GetListFontSize();

            foreach (DSize s in list.dSize)
            {
                if (Math.Round(s.Width, 0) == Math.Round(width, 0) && s.Code == list.MesCode)
                {
                    return s;
                }
            }

            return null;
        }

        /// <summary>
        /// A result of 0 means either no record exists or the record stored only the other kind of
        /// size.
        /// </summary>
        public static double GetFontSize(double width, bool wrap)
        {
            var item = GetDSize(width);
            if (item != null)
            {
                if (!wrap)
                {
                    return item.FontSize;
                }
                else
                {
                    return item.WrapFontSize;
                }
            }
            return 0;
        }
    }

    /// <summary>
    /// One stored font-size record: Code is the measure code at save time, and Width is rounded to
    /// a whole number when the record is first created.
    /// </summary>
    public class DSize
    {
        public string Code { get; set; }
        public double Width { get; set; }
        public double FontSize { get; set; }
        public double WrapFontSize { get; set; }

        public DSize() { }
    }
}
