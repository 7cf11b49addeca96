/*
 * Builds a grid of depth-profile charts, one column per entry of GraphsList, either for a single
 * test or as an overlay of all enabled tests, and can size itself up front for report pages.
 * CreateCharts lays out each column and calls CreateSerie, which queues series in serieList
 * through AddParam, Overlay or Xwave and sets the x range with SetHorizontalAxis. SetVerticalAxis
 * then sets the depth range, and Titles labels the columns by position. Context-menu handlers
 * change styles, ranges, water icons, elevation mode or exports, and most end in PlotsRefresh,
 * which reloads the tab's stored plots and repeats that sequence. Axis range handlers sync
 * vertical zoom, save it and toggle pan/zoom bars.
 */
using GalaSoft.MvvmLight;
using Telerik.Charting;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ChartView;
using Telerik.Windows.Media.Imaging;
using Sdmt.BusinessObjects;
using Sdmt.Classes;
using Sdmt.Helpers;
using Sdmt.Model;
using Sdmt.Model.Chart;
using Sdmt.Properties;
using Sdmt.ViewModel;
using Sdmt.ViewModel.Chart;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Configuration = Sdmt.Model.Configuration;

namespace Sdmt.View.Charts
{
    public partial class CustomChart : UserControl
    {
        /// <summary>
        /// Casts DataContext to CustomChartViewModel, giving null when DataContext holds any other
        /// object. The scroll-bar bindings and range handlers dereference it, so both constructors
        /// set a new CustomChartViewModel as DataContext before any chart is built.
        /// </summary>
        private CustomChartViewModel ViewModel
        {
            get
            {
                return DataContext as CustomChartViewModel;
            }

            set
            {
            }
        }

        /// <summary>
        /// True when each chart combines all enabled tests from ReportDataSource.GetTests() instead
        /// of one test. Overlay branches look up stored axis, zoom, water and style settings under
        /// a new Test whose FolderName is "Overlay". They also pass "overlay" as the folder to the
        /// scale evaluator.
        /// </summary>
        private bool IsOverlay;
        /// <summary>
        /// Copied from MainViewModel.IsReport in the constructor. In report mode the constructor
        /// builds and sizes everything at once and PageTitle is shown. CreateCharts then skips zoom
        /// restore and the range-change subscriptions, so a report page never saves zoom through
        /// those handlers.
        /// </summary>
        private bool IsReport;
        /// <summary>
        /// Entry count taken at construction, with the legend entry included. Titles starts from it
        /// but then recounts GraphsList after removing the legend entry.
        /// </summary>
        private int ChartsNumber;
        /// <summary>
        /// Horizontal scale evaluator for the chart being built. CreateCharts resets it to null for
        /// every column and creates one only when no stored x default exists for the parameter.
        /// SetHorizontalAxis takes its evaluated path when this is set and its stored-settings path
        /// when it is null.
        /// </summary>
        private FScaleEvaluation FScale;
        public GraphsViewModel GraphsViewModel { get; set; }
        public GraphOption GraphOptions { get; private set; }
        /// <summary>
        /// Plot entries of the current tab, in column order. CreateCharts and the index-based
        /// lookups in Titles depend on this order. PlotsRefresh clears and refills this same list
        /// object, which is also shared through MainViewModel.GraphsList.
        /// </summary>
        private List<GraphList> GraphsList;
        public double Zabs { get; }
        public double MaxDepth { get; }
        public string Colore { get; }
        /// <summary>
        /// Read from GraphsViewModel.GraphTest.HasC after every chart is built. Titles uses it to
        /// pick the P2U label and its title code.
        /// </summary>
        bool HasC;
        /// <summary>
        /// Debounce timer of 100 ms, created in CustomChart_Loaded. Each size change stops and
        /// restarts it, and Timer_Tick stops it on its first tick, so titles are recalculated once
        /// after a burst of resize events.
        /// </summary>
        DispatcherTimer Timer;
        public bool? abs { get; set; }
        public bool ColoredPoints { get; private set; } = false;
        /// <summary>
        /// Keeps the Loaded continuation from subscribing CustomChart_SizeChanged more than once.
        /// </summary>
        bool isSizeChangedEventAttached = false;
        private string ConfigurationName;
        private bool HasVsDMT;
        /// <summary>
        /// Series items most recently fetched by Xwave for the single-series cases. The two fields
        /// below hold the "UP" and "LOW" item sets, used when a test's Vs or Vp flag is 2 and
        /// averaging is off.
        /// </summary>
        private ObservableCollection<ElabTIMainListItem> Items;
        private ObservableCollection<ElabTIMainListItem> ItemsPIUp;
        private ObservableCollection<ElabTIMainListItem> ItemsPILow;
        /// <summary>
        /// Series queued for the chart currently being built. CreateSerie replaces it with an empty
        /// list, AddParam and Xwave append to it, and CreateSerie passes it to Box.AddSerieToPlot
        /// at the end. This keeps series queued for one chart from reaching the next.
        /// </summary>
        private List<Sdmt.Classes.SerieList> serieList = new List<Classes.SerieList>();
        /// <summary>
        /// False only when the constructor's page name is "titleSize". CreateBox then returns at
        /// once, so the measuring page gets no boxes.
        /// </summary>
        private bool CreatingBox;
        private List<bool> WaterList;
        private bool HasWater;
        /// <summary>
        /// Plot parameter of the column being built. CreateCharts may switch it to GammaVs and back
        /// again. SetVerticalAxis reads this field for its YAxis lookup, while it saves defaults
        /// under its own argument.
        /// </summary>
        private string Par;
        /// <summary>
        /// Tab title of the last entry processed by CreateCharts. It keys the stored zoom
        /// (initZoom, SaveZoom), the per-tab plot styles and the tab-specific scroll-bar checks.
        /// </summary>
        private string TabTitle;
        /// <summary>
        /// Test fixed in the constructor: the combo selection if one exists, otherwise
        /// ReportDataSource.CurrentTest, which then also becomes the combo selection.
        /// SetVerticalAxis passes it to Box.GetMinMax to get depth extents.
        /// </summary>
        private Test currentTest;
        /// <summary>
        /// Names of the tests that received series, in plotting order, passed to Box.AddLegend2 for
        /// overlay legends. Xwave and Overlay append one name per test they plot on each chart, and
        /// nothing in this class removes names.
        /// </summary>
        private List<string> TestNameForLegend;
        private string PageName;
        /// <summary>
        /// Created in CustomChart_Loaded with a five-second interval. Every axis range change
        /// restarts it; when it fires, ScrollbarTimer_Tick hides all pan/zoom bars and stops it.
        /// </summary>
        private DispatcherTimer _scrollbarTimer = null;
        private Size NewSize;

        /// <summary>
        /// Parameterless form: it only loads the XAML and sets a fresh view model. GraphsList and
        /// the rest of the chart state stay unset.
        /// </summary>
        public CustomChart()
        {
            this.InitializeComponent();
            this.DataContext = new CustomChartViewModel();
        }

        /// <summary>
        /// Stores the plot list and shared settings, picks the current test and its configuration,
        /// and subscribes Loaded and Unloaded. Interactive charts are built later, in
        /// CustomChart_Loaded. Report pages and the "titleSize" measuring page are handled
        /// differently: the constructor forces the given width and eight values, measures and
        /// arranges itself so ActualWidth and ActualHeight are valid, and builds at once. An
        /// exception is logged and leaves the control partly initialised.
        /// </summary>
        public CustomChart(GraphsViewModel graphsViewModel, bool isOverlay = false, List<GraphList> graphsList = null, string pageName = null, double? width = null, double? eight = null, List<bool> waterList = null)
        {
            try
            {
                // The list is shared through MainViewModel.GraphsList as well as kept in the
                // GraphsList field. PlotsRefresh republishes it after refilling it.
                MainViewModel.GraphsList = graphsList;
                this.InitializeComponent();
                TestNameForLegend = new List<string>();

                PageName = pageName;

                DataContext = new CustomChartViewModel();

                IsReport = MainViewModel.IsReport;
                PageTitle.Visibility = IsReport ? Visibility.Visible : Visibility.Collapsed;
                // A null, empty or "titleSize" page name leaves the page title blank. Any other
                // name is shown at size 22 when PageTitle is visible.
                PageTitle.Text = string.IsNullOrEmpty(pageName) || pageName == "titleSize" ? "" : pageName;
                PageTitle.FontSize = 22;
                CreatingBox = (pageName == "titleSize" ? false : true);
                MainViewModel.IsReport = IsReport;
                WaterList = waterList;

                // Options are loaded first because CurrentOptions.VsOptions.ShowVsDMT is read
                // further down in this constructor.
                ReportDataSource.LoadGraphOptions();
                abs = MainViewModel.ShowAbs;

                GraphsList = graphsList;
                // Wait cursor for the build. CustomChart_Loaded and its continuation reset it to
                // null.
                Mouse.OverrideCursor = Cursors.Wait;
                GraphsViewModel = graphsViewModel;
                // graphsList must not be null here: Count() on null throws, and the catch below
                // logs it.
                ChartsNumber = graphsList.Count();
                IsOverlay = isOverlay;
                HasVsDMT = ReportDataSource.CurrentOptions.VsOptions.ShowVsDMT;
                this.currentTest = ReportDataSource.CurrentTest;
                // The first chart seeds the shared combo selection with CurrentTest. Later charts
                // adopt whatever test is already selected, so currentTest and the combo selection
                // end up as the same object.
                if (MainViewModel.CurrentComboSelectedTest == null)
                {
                    MainViewModel.CurrentComboSelectedTest = this.currentTest;
                }
                else
                {
                    this.currentTest = MainViewModel.CurrentComboSelectedTest;
                }

                // The configuration name is later compared with "VS" in CreateCharts to decide
                // whether Gamma is drawn as GammaVs, and PlotsRefresh tests it with Contains.
                Configuration configuration = CustomTabDefault.GetConfiguration(this.currentTest, "");
                ConfigurationName = configuration.ConfigurationName;

                Loaded += CustomChart_Loaded;
                Unloaded += CustomChart_Unloaded;

                // Report and titleSize pages get no Loaded-driven build, because
                // CustomChart_Loaded returns when ChartGrid already has children. A missing width
                // or eight becomes 0.
                if (IsReport || pageName == "titleSize")
                {
                    Width = width.GetValueOrDefault();
                    Height = eight.GetValueOrDefault();

                    // Measure, Arrange and UpdateLayout give the control a real ActualWidth and
                    // ActualHeight before SetFont2 and Box.SetGridSize read the grid's size.
                    Measure(new Size(Width, Height));
                    Arrange(new Rect(0, 0, Width, Height));
                    UpdateLayout();
                    Background = Brushes.White;
                    // A report page gets, in this order: charts with axes and series, a title font
                    // sized from the grid, grid sizing, titles and boxes. The titleSize page lays
                    // out bare charts and runs Titles(true), which only stores each column's title
                    // code in chart.Tag.
                    if (pageName != "titleSize")
                    {
                        CreateCharts(true);
                        MainViewModel.TitleFontSize = 0;
                        Titolo.SetFont2(ChartGrid.ActualWidth, ChartGrid.ActualHeight, null, false, IsOverlay);
                        Box.SetGridSize(ChartGrid, mBorder);
                        Titles();
                        CreateBox(true);
                    }
                    else
                    {
                        CreateCharts(false);
                        Titles(true);
                    }
                    ChartGrid.UpdateLayout();
                    UpdateLayout();
                }
            }
            catch (Exception ex)
            {
                Log.Wl("CustomChart", ex);
            }
        }

        private void DecimalTick()
        {
            List<RadCartesianChart> list = ChartGrid.Children.OfType<RadCartesianChart>().ToList();
            foreach (var chart in list)
            {
                var axis = (chart.VerticalAxis as NumericalAxis);
                if (axis.GetType() == typeof(LinearAxis))
                {
                    var linearAxis = axis as LinearAxis;
                    var stepParts = linearAxis.ActualMajorStep.ToString(CultureInfo.InvariantCulture).IndexOf('.');
                }
            }
        }

        /// <summary>
        /// Rebuilds ChartGrid's children from GraphsList. Each entry normally yields a title
        /// TextBlock in row 0, the chart in row 1 and a parameter TextBlock in row 2, all in its
        /// own column. With hasPlotParam false, charts get no axes, series, menu or zoom; the
        /// titleSize page builds this way. Only children are cleared here: PlotsRefresh clears
        /// ColumnDefinitions before calling this method, and new columns are appended after any
        /// that already exist.
        /// </summary>
        private void CreateCharts(bool hasPlotParam)
        {
            try
            {
                // PlotSeries is set while the build runs and reset after the loop.
                abs = MainViewModel.ShowAbs;
                MainViewModel.PlotSeries = true;
                RadCartesianChart chart = new RadCartesianChart();
                Grid grid = this.ChartGrid;
                grid.Children.Clear();

                int numero = GraphsList.Count;
                // Counts the legend entries already passed, so cont indexes charts only. For
                // entries P0, SBTProfile, SBTProfileLegend, Kd, the Kd chart gets cont = 3 - 1 =
                // 2.
                int contRemove = 0;
                HasWater = false;
                for (int i = 1; i <= numero; i++)
                {
                    // PlotNumber counts every entry, legend entries included, unlike cont.
                    MainViewModel.PlotNumber = (i - 1);
                    Par = GraphsList[i - 1].PlotParam;
                    TabTitle = GraphsList[i - 1].TabTitle;
                    MainViewModel.IsColoredPoint = GraphsList[i - 1].ColorPoints;
                    MainViewModel.SelectTabTitle = TabTitle;

                    // Only when plotting is the SBT legend entry turned into a horizontal legend
                    // panel from Box.AddLegend, placed in its own auto-width column in row 1 with
                    // no chart or TextBlocks. In a build without plotting it falls through and
                    // gets an ordinary column.
                    if (Par == "SBTProfileLegend" & hasPlotParam)
                    {
                        WrapPanel legendPanel = Box.AddLegend(false);
                        legendPanel.Orientation = Orientation.Horizontal;
                        legendPanel.HorizontalAlignment = HorizontalAlignment.Center;
                        this.ChartGrid.Children.Add(legendPanel);
                        grid.ColumnDefinitions.Add(
                            new ColumnDefinition()
                            {
                                Width = new GridLength(1, GridUnitType.Auto)
                            }
                        );
                        Grid.SetColumn(legendPanel, grid.ColumnDefinitions.Count - 1);
                        Grid.SetRow(legendPanel, 1);
                        contRemove++;
                    }
                    else
                    {
                        // Chart index used in the axis names HAxisChart_cont and VAxisChart_cont,
                        // as the index into the view model's scroll-bar lists, and in the
                        // provisional chart Tag. The range handlers parse it back out of the axis
                        // names.
                        int cont = i - 1 - contRemove;
                        // Placeholder that Titles fills later. Titles finds it by its Tag
                        // "tbTitle" and by its position among the grid's TextBlocks.
                        TextBlock txt = new TextBlock()
                        {
                            Name = "Titolo_" + Par,
                            Text = Par,
                            Tag = "tbTitle"
                        };

                        grid.Children.Add(txt);

                        // Marked "tbParam". Titles writes the unit label into it, and
                        // HorAxisItem_Click finds it by the name Parametro_ plus the parameter and
                        // reads the unit from its brackets.
                        TextBlock txt2 = new TextBlock()
                        {
                            Name = "Parametro_" + Par,
                            Text = Par,
                            Margin = new Thickness()
                            {
                                Bottom = 0,
                                Left = 0,
                                Right = 15,
                                Top = 0
                            },
                            FontWeight = FontWeights.Bold,
                            HorizontalAlignment = HorizontalAlignment.Center,
                            Tag = "tbParam"
                        };

                        grid.Children.Add(txt2);

                        chart = new RadCartesianChart();
                        // The name Chart_ plus the parameter is the key that every menu handler,
                        // zoom routine and Overlay uses to find the chart. It is assigned before
                        // Gamma may become GammaVs, so such a chart is still named Chart_Gamma.
                        chart.Name = "Chart_" + Par;
                        // Width caps: 400 for profiles, then 300 for Vp. SBTChart has no cap and
                        // spans three columns instead.
                        if (Par != "SBTChart")
                        {
                            chart.MaxWidth = 400;
                        }

                        if (Par == "Vp")
                        {
                            chart.MaxWidth = 300;
                        }

                        // Dragging zooms both axes and the wheel pans vertically. SBTChart gets no
                        // pan or zoom, which matches its exclusion from the vertical zoom sync.
                        if (Par != "SBTChart")
                        {
                            chart.Behaviors.Add(new ChartPanAndZoomBehavior()
                            {
                                PanMode = ChartPanZoomMode.Both,
                                ZoomMode = ChartPanZoomMode.Both,
                                MouseWheelMode = ChartMouseWheelMode.PanVertically,
                                DragToZoomThreshold = 1
                            });
                        }

                        // Axes exist only when plotting. The series, vertical range and range
                        // subscriptions further down are also guarded by hasPlotParam and rely on
                        // these axes.
                        if (hasPlotParam)
                        {
                            chart.HorizontalAxis = CreateHorizontalAxis(cont, Par);
                            chart.VerticalAxis = CreateVerticalAxis(cont, Par);
                            // Lets TabContextMenu_ContextMenuOpening hide the irrelevant half of
                            // each menu item pair just before the menu shows.
                            chart.ContextMenuOpening += TabContextMenu_ContextMenuOpening;

                            chart.Grid = new CartesianChartGrid
                            {
                                MajorLinesVisibility = GridLineVisibility.XY,
                                Visibility = Visibility.Visible
                            };
                        }

                        chart.Background = Brushes.White;
                        txt.Background = Brushes.White;
                        txt2.Background = Brushes.White;

                        string from = string.Empty;
                        // Provisional Tag. Titles overwrites it with the title result or code,
                        // which the axis dialogs receive through chart.Tag.ToString().
                        chart.Tag = "Titolo" + cont.ToString();

                        // Reset for every column so a scale from the previous column never carries
                        // over. Each branch below creates an evaluator only when no stored x
                        // default exists.
                        FScale = null;
                        // In a configuration named exactly VS, Gamma is handled as GammaVs for the
                        // scale and the series, then renamed back after CreateSerie.
                        if (Par == "Gamma" && ConfigurationName == "VS")
                        {
                            Par = "GammaVs";
                        }

                        if (hasPlotParam)
                        {
                            // DMT parameters use the "dmt" evaluator unless CustomTabDefault has a
                            // stored x default; then FScale stays null and SetHorizontalAxis uses
                            // stored ranges. The Contains("Sigma") test also covers SigmaV and any
                            // other name holding Sigma. The branches below repeat this pattern
                            // with their own keys, and from names the data family given to the
                            // overlay water marker.
                            if (Par == "P0" || Par == "P1" || Par == "P2" || Par == "P0P1" || Par == "P2U" || Par == "Kd" || Par == "Ed" || Par == "M" || Par == "Su" || Par == "OCR" || Par == "SigmaP" || Par == "K0" || Par == "SigmaH" || Par == "U0" || Par == "SigmaTotH" || Par == "SigmaTotV" || Par == "SigmaPrimoV" || Par.Contains("Sigma") || Par == "DeltaP")
                            {
                                if (CustomTabDefault.HasDefaultValue(Par, "x"))
                                {
                                    FScale = null;
                                }
                                else FScale = new FScaleEvaluation("dmt");

                                from = "DMT";
                            }
                            else if (Par == "VsDMT" || Par == "G0DMT" || Par == "RhoDMT")
                            {
                                if (CustomTabDefault.HasDefaultValue(Par, "x"))
                                {
                                    FScale = null;
                                }
                                else FScale = new FScaleEvaluation("dmtvs");

                                from = "DMTVs";
                            }
                            else if (Par == "VsAndVsDMT")
                            {
                                if (CustomTabDefault.HasDefaultValue(Par, "x"))
                                {
                                    FScale = null;
                                }
                                else FScale = new FScaleEvaluation("vsvsdmt");

                                from = "DMTVs";
                            }
                            else if (Par == "Vs" || Par == "G0")
                            {
                                if (CustomTabDefault.HasDefaultValue(Par, "x"))
                                {
                                    FScale = null;
                                }
                                else FScale = new FScaleEvaluation("Swave");

                                from = "Vs";
                            }

                            else if (Par == "G0AndG0DMT")
                            {
                                if (CustomTabDefault.HasDefaultValue(Par, "x"))
                                {
                                    FScale = null;
                                }
                                else FScale = new FScaleEvaluation("g0g0DMT");

                                from = "Vs";
                            }
                            else if (Par == "G0OrG0DMT")
                            {
                                // For one test the family follows that test: the S-wave scale when
                                // Vs is active, dmtvs when only DMT is active. With neither flag
                                // set, FScale stays null and from stays empty. Overlays use one
                                // combined key for all tests.
                                if (IsOverlay == false)
                                {
                                    Test test = GetTest();
                                    if (test.IsVsActive > 0)
                                    {
                                        if (CustomTabDefault.HasDefaultValue(Par, "x"))
                                        {
                                            FScale = null;
                                        }
                                        else FScale = new FScaleEvaluation("Swave");

                                        from = "Vs";
                                    }
                                    else if (test.IsDmtActive > 0)
                                    {
                                        if (CustomTabDefault.HasDefaultValue(Par, "x"))
                                        {
                                            FScale = null;
                                        }
                                        else FScale = new FScaleEvaluation("dmtvs");

                                        from = "DMTVs";
                                    }
                                }
                                else
                                {
                                    if (CustomTabDefault.HasDefaultValue(Par, "x"))
                                    {
                                        FScale = null;
                                    }
                                    else FScale = new FScaleEvaluation("g0org0dmt");

                                    from = "Vs";
                                }
                            }
                            else if (Par == "VsOrVsDMT")
                            {
                                if (IsOverlay == false)
                                {
                                    Test test = GetTest();
                                    if (test.IsVsActive > 0)
                                    {
                                        if (CustomTabDefault.HasDefaultValue(Par, "x"))
                                        {
                                            FScale = null;
                                        }
                                        else FScale = new FScaleEvaluation("Swave");

                                        from = "Vs";
                                    }
                                    else if (test.IsDmtActive > 0)
                                    {
                                        if (CustomTabDefault.HasDefaultValue(Par, "x"))
                                        {
                                            FScale = null;
                                        }
                                        else FScale = new FScaleEvaluation("dmtvs");

                                        from = "DMTVs";
                                    }
                                }
                                else
                                {
                                    if (CustomTabDefault.HasDefaultValue(Par, "x"))
                                    {
                                        FScale = null;
                                    }
                                    else FScale = new FScaleEvaluation("vsorvsdmt");

                                    from = "Vs";
                                }
                            }
                            else if (Par == "Vp")
                            {
                                if (CustomTabDefault.HasDefaultValue(Par, "x"))
                                {
                                    FScale = null;
                                }
                                else FScale = new FScaleEvaluation("Pwave");

                                from = "Vp";
                            }
                            else if (Par == "SBTChart")
                            {
                                from = "DMT";
                            }
                            else if (Par == "xGamma")
                            {
                                if (CustomTabDefault.HasDefaultValue(Par, "x"))
                                {
                                    FScale = null;
                                }
                                else FScale = new FScaleEvaluation("dmt");

                                from = "DMT";
                            }
                            else if (Par == "GammaVs")
                            {
                                // GammaVs looks for its stored default under Gamma, the name its
                                // settings are saved under once mapped back.
                                if (CustomTabDefault.HasDefaultValue("Gamma", "x"))
                                {
                                    FScale = null;
                                }
                                else FScale = new FScaleEvaluation("Swave");

                                from = "Vs";
                            }
                            else if (Par == "Gamma" || Par == "Id" || Par == "Ud")
                            {
                                from = "DMT";
                            }
                            else if (Par == "Rho")
                            {
                                from = "Vs";
                            }
                        }

                        // CreateSerie also sets the horizontal range. The context menu is skipped
                        // for SBTChart, recognised by its chart name.
                        if (hasPlotParam)
                        {
                            CreateSerie(chart, Par);
                            if (chart.Name != "Chart_SBTChart")
                            {
                                chart.ContextMenu = CreateContextMenu(chart, Par);
                            }
                            // Par returns to Gamma so that the layout, the overlay water marker
                            // and SetVerticalAxis use the plain name.
                            Par = Par == "GammaVs" ? "Gamma" : Par;
                        }

                        chart.Visibility = Visibility.Visible;
                        // An SBTProfile column is a fixed 420 px wide, with the border centred,
                        // when the tab has at most two entries (for example SBTProfile and its
                        // legend). With three or more entries it is a star column capped at 420
                        // px, and the border stretches.
                        if (Par == "SBTProfile" & hasPlotParam)
                        {
                            grid.Children.Add(chart);

                            if (numero <= 2)
                            {
                                grid.ColumnDefinitions.Add(
                                    new ColumnDefinition()
                                    {
                                        Width = new GridLength(420, GridUnitType.Pixel),
                                        MaxWidth = 420
                                    }
                                );
                                mBorder.HorizontalAlignment = HorizontalAlignment.Center;
                            }
                            else
                            {
                                mBorder.HorizontalAlignment = HorizontalAlignment.Stretch;
                                grid.ColumnDefinitions.Add(
                                    new ColumnDefinition()
                                    {
                                        Width = new GridLength(1, GridUnitType.Star),
                                        MaxWidth = 420
                                    }
                                );
                            }

                            Grid.SetColumn(chart, grid.ColumnDefinitions.Count - 1);
                            Grid.SetRow(chart, 1);

                            Grid.SetColumn(txt, grid.ColumnDefinitions.Count - 1);
                            Grid.SetRow(txt, 0);

                            Grid.SetColumn(txt2, grid.ColumnDefinitions.Count - 1);
                            Grid.SetRow(txt2, 2);
                        }
                        else if (Par != "SBTChart")
                        {
                            mBorder.HorizontalAlignment = HorizontalAlignment.Stretch;
                            grid.Children.Add(chart);

                            ColumnDefinition c = new ColumnDefinition();
                            c.Width = new GridLength(1, GridUnitType.Star);
                            grid.ColumnDefinitions.Add(c);

                            Grid.SetColumn(chart, grid.ColumnDefinitions.Count - 1);
                            Grid.SetRow(chart, 1);

                            Grid.SetColumn(txt, grid.ColumnDefinitions.Count - 1);
                            Grid.SetRow(txt, 0);

                            Grid.SetColumn(txt2, grid.ColumnDefinitions.Count - 1);
                            Grid.SetRow(txt2, 2);
                        }
                        else
                        {
                            // SBTChart adds three star columns, and its chart and TextBlocks span
                            // all three starting from the first. It therefore takes about three
                            // times a profile's share of the width. count is the index of the
                            // first of the three columns.
                            mBorder.HorizontalAlignment = HorizontalAlignment.Stretch;
                            grid.Children.Add(chart);

                            ColumnDefinition c = new ColumnDefinition();
                            c.Width = new GridLength(1, GridUnitType.Star);
                            grid.ColumnDefinitions.Add(c);

                            int count = grid.ColumnDefinitions.Count - 1;

                            Grid.SetColumn(chart, count);
                            Grid.SetRow(chart, 1);

                            grid.ColumnDefinitions.Add(new ColumnDefinition()
                            {
                                Width = new GridLength(1, GridUnitType.Star)
                            }
                            );
                            grid.ColumnDefinitions.Add(new ColumnDefinition()
                            {
                                Width = new GridLength(1, GridUnitType.Star)
                            }
                            );
                            Grid.SetColumnSpan(chart, 3);

                            Grid.SetColumn(txt, count);
                            Grid.SetColumnSpan(txt, 3);
                            Grid.SetRow(txt, 0);

                            Grid.SetColumn(txt2, count);
                            Grid.SetColumnSpan(txt2, 3);
                            Grid.SetRow(txt2, 2);
                        }

                        // The overlay legend and water marker are added per chart. (bool)abs
                        // relies on abs having been set from MainViewModel.ShowAbs at the top of
                        // this method.
                        if (IsOverlay & hasPlotParam)
                        {
                            Box.AddLegend2(ChartGrid, IsReport, TestNameForLegend);
                            Box.AddWaterMarkerForOverlay(chart, Par, from, (bool)abs);
                        }

                        if (hasPlotParam)
                        {
                            // The vertical range is set after the series and the horizontal setup.
                            SetVerticalAxis(Par, chart);
                        }

                        // For interactive charts, initZoom reapplies stored zoom to every chart
                        // already in the grid. A layout pass then gives the axes their ranges, and
                        // only after that are the range handlers subscribed.
                        if (!IsReport)
                        {
                            if (hasPlotParam)
                            {
                                initZoom();
                                NumericalAxis axH = chart.HorizontalAxis as NumericalAxis;
                                NumericalAxis axV = chart.VerticalAxis as NumericalAxis;
                                UpdateLayout();
                                chart.UpdateLayout();
                                axH.ActualVisibleRangeChanged += HAxis_ActualVisibleRangeChanged;
                                axV.ActualVisibleRangeChanged += VAxis_ActualVisibleRangeChanged;
                            }
                        }

                        HasC = GraphsViewModel.GraphTest.HasC;
                    }
                }
                // Report pages, once every column exists: a layout pass, then boxes for all
                // charts, then tick labelling.
                if (IsReport)
                {
                    grid.UpdateLayout();

                    CreateBox();

                    SetMajorStick();
                }

                MainViewModel.PlotSeries = false;
            }
            catch (Exception ex)
            {
                Log.Wl("CustomChart.CreateCharts", ex);
            }
        }

        /// <summary>
        /// Restores stored zoom for each chart in the grid. Settings are found by test folder (or
        /// "Overlay"), then the tab whose TabTitles equals TabTitle, then the plot whose PlotParam
        /// is the chart name without "Chart_". A missing tab or plot throws and is logged, leaving
        /// later charts unchanged. A stored 0 and 0 pair means nothing was saved, so that axis
        /// keeps its zoom; a vertical pair of 0.2 and 0.6 shows the band from 20% to 60% of the
        /// full range.
        /// </summary>
        internal void initZoom()
        {
            try
            {
                List<RadCartesianChart> gridChart = this.ChartGrid.Children.OfType<RadCartesianChart>().ToList();
                if (gridChart == null || gridChart.Count == 0) return;

                string param = "";
                Test test;
                if (IsOverlay == false)
                {
                    test = GetTest();
                }
                else
                {
                    test = new Test() { FolderName = "Overlay" };
                }

                var testZoom = CustomTabDefault.GetCustomPlot(CustomTabDefault.GetConfiguration(test, ""), test).Tests.FirstOrDefault(x => x.TestName == test.FolderName);
                if (testZoom != null && testZoom.Tabs.Count > 0)
                {
                    foreach (var chart in gridChart)
                    {
                        param = chart.Name.Replace("Chart_", "");
                        // Overlay tabs hold the SBT profile as an Id chart (see PlotsRefresh),
                        // while the stored plot keeps PlotParam SBTProfile.
                        if (IsOverlay == true && param == "Id")
                        {
                            param = "SBTProfile";
                        }

                        var zoom = testZoom.Tabs.FirstOrDefault(x => x.TabTitles == TabTitle).Plots.FirstOrDefault(x => x.PlotParam == param).Zoom;
                        if (zoom.VertZoomStart != 0 || zoom.VertZoomEnd != 0)
                        {
                            chart.VerticalZoomRangeStart = zoom.VertZoomStart;
                            chart.VerticalZoomRangeEnd = zoom.VertZoomEnd;
                        }
                        if (zoom.HorZoomStart != 0 || zoom.HorZoomEnd != 0)
                        {
                            chart.HorizontalZoomRangeStart = zoom.HorZoomStart;
                            chart.HorizontalZoomRangeEnd = zoom.HorZoomEnd;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Wl("CustomChart.InitZoom()", e);
            }
        }

        /// <summary>
        /// Returns the combo selection when its FolderName differs from
        /// ReportDataSource.CurrentTest's, and CurrentTest otherwise. For overlays it returns a new
        /// Test with FolderName "Overlay", which serves as the key for overlay settings.
        /// </summary>
        private Test GetTest()
        {
            Test test;
            string prefFolder = ReportDataSource.CurrentTest.FolderName;
            string currTestFolder = MainViewModel.CurrentComboSelectedTest != null ? MainViewModel.CurrentComboSelectedTest.FolderName : null;
            if (currTestFolder != null && prefFolder != currTestFolder)
            {
                test = MainViewModel.CurrentComboSelectedTest;
            }
            else
            {
                test = ReportDataSource.CurrentTest;
            }

            if (IsOverlay == true)
            {
                test = new Test { FolderName = "Overlay" };
            }

            return test;
        }

        /// <summary>
        /// Sets the depth range of a linear vertical axis; logarithmic axes return at once, and a
        /// missing YAxis leaves the axis untouched. Limits come from user values first. Next come
        /// stored defaults, used only when CustomTabDefault is not dirty. Otherwise the limits are
        /// computed extents, which are saved as new defaults. In elevation mode (ShowAbs) a depth d
        /// is shown as the reference value minus d, with the two ends swapped.
        /// </summary>
        private void SetVerticalAxis(string par, RadCartesianChart chart)
        {
            try
            {
                bool isDirty = CustomTabDefault.IsDirty();
                par = par == "GammaVs" ? "Gamma" : par;
                var axis = (chart.VerticalAxis as NumericalAxis);

                if (axis.GetType() != typeof(LinearAxis))
                    return;

                var linearAxis = (chart.VerticalAxis as LinearAxis);

                double minVal = 0;
                double maxVal = 0;

                Test test = null;
                if (IsOverlay == true)
                {
                    test = new Test() { FolderName = "Overlay" };
                }

                YAxis yAxis = CustomTabDefault.GetYAxis(Par, test);
                if (yAxis == null)
                    return;

                // b records that user limits were used. Only in that case does overlay elevation
                // mode use the deepest absolute value, Box.MaxAbs(), as the reference.
                bool b = false;

                if (yAxis.YMaxUser != null && yAxis.YMinUser != null)
                {
                    minVal = (double)yAxis.YMinUser;
                    maxVal = (double)yAxis.YMaxUser;
                    b = true;

                    // User limits exist but no defaults do. The computed extents are saved as
                    // defaults while the user limits still drive the axis. For overlays the saved
                    // minimum stays 0.
                    if (yAxis.YMinDefault == null || yAxis.YMaxDefault == null)
                    {
                        double f = 0;
                        double t = 0;
                        if (GraphsViewModel != null)
                            t = GraphsViewModel.MaxDepth;
                        if (IsOverlay == true)
                        {
                            Box.MaxDepthCalc(out t, abs);
                        }
                        else
                        {
                            Box.GetMinMax(out f, out t, (bool)abs, currentTest);
                        }
                        CustomTabDefault.SaveDefaultAxis(par, f, t, "y");
                    }

                }
                else if (!isDirty && yAxis.YMinDefault != null && yAxis.YMaxDefault != null)
                {
                    minVal = (double)yAxis.YMinDefault;
                    maxVal = (double)yAxis.YMaxDefault;
                }
                else
                {
                    minVal = 0;
                    if (IsOverlay == true)
                    {
                        Box.MaxDepthCalc(out maxVal);
                    }
                    else
                    {
                        Box.GetMinMax(out minVal, out maxVal, (bool)abs, currentTest);
                    }
                    CustomTabDefault.SaveDefaultAxis(par, minVal, maxVal, "y", test);
                }

                // Elevation example: Zabs 120 and depths 2 to 30 give Minimum 120 - 30 = 90 and
                // Maximum 120 - 2 = 118.
                if (MainViewModel.ShowAbs == false)
                {
                    linearAxis.Minimum = minVal;
                    linearAxis.Maximum = maxVal;
                }
                else
                {
                    if (IsOverlay == false)
                    {
                        var zabs = GetTest().Zabs;
                        linearAxis.Minimum = zabs - maxVal;
                        linearAxis.Maximum = zabs - minVal;
                    }
                    else
                    {
                        if (b == true)
                        {
                            MainViewModel.MaxAbsDepth = Box.MaxAbs();
                            var zabs = (double)MainViewModel.MaxAbsDepth;
                            linearAxis.Minimum = zabs - maxVal;
                            linearAxis.Maximum = zabs - minVal;
                        }
                        else
                        {
                            Box.GetMinMax(out maxVal, out minVal, true);
                            linearAxis.Minimum = minVal;
                            linearAxis.Maximum = maxVal;
                        }
                    }
                }
                // Spans of 10 or less get two-decimal labels. A range of 2.5 to 8.0 (span 5.5)
                // shows labels such as 2.50, while 0 to 30 keeps the default format.
                if (Math.Abs(linearAxis.Maximum - linearAxis.Minimum) <= 10)
                {
                    linearAxis.LabelFormat = "N2";
                }
            }
            catch (Exception ex)
            {
                Log.Wl("CustomChart.SetVerticalAxis", ex);
            }
        }

        /// <summary>
        /// With a chart, fixes the major steps. The vertical step is 0.3. The horizontal step is
        /// 0.5 when Maximum is below 5, 2 when it is 5 to 10, and 30 from 50 up to but not
        /// including 100; other maxima keep the automatic step. For Maximum 8 and minimum 0 this
        /// gives ticks 0, 2, 4, 6, 8. Without a chart, as in every call in this class, it only
        /// turns on smart step-and-range labelling for each linear horizontal axis.
        /// </summary>
        private void SetMajorStick(RadCartesianChart chart = null)
        {
            try
            {
                LinearAxis vertAx = null;
                LinearAxis horAx = null;
                Grid grid = ChartGrid;
                if (chart != null)
                {
                    vertAx = (chart.VerticalAxis as LinearAxis);
                    horAx = (chart.HorizontalAxis as LinearAxis);
                    if (vertAx != null)
                    {
                        vertAx.SmartLabelsMode = AxisSmartLabelsMode.SmartStepAndRange;
                        vertAx.MajorStep = 0.3;
                    }
                    if (horAx != null)
                    {
                        double max = horAx.Maximum;
                        if (max < 5)
                        {
                            horAx.SmartLabelsMode = AxisSmartLabelsMode.SmartStepAndRange;
                            horAx.MajorStep = 0.5;
                        }
                        else if (max <= 10)
                        {
                            horAx.SmartLabelsMode = AxisSmartLabelsMode.SmartStepAndRange;
                            horAx.MajorStep = 2;
                        }
                        else if (max >= 50 && max < 100)
                        {
                            horAx.SmartLabelsMode = AxisSmartLabelsMode.SmartStepAndRange;
                            horAx.MajorStep = 30;
                        }
                    }
                }
                else
                {
                    List<RadCartesianChart> list = ChartGrid.Children.OfType<RadCartesianChart>().ToList();
                    int cont = list.Count;
                    foreach (var c in list)
                    {
                        horAx = (c.HorizontalAxis as LinearAxis);
                        if (horAx != null)
                        {
                            horAx.SmartLabelsMode = AxisSmartLabelsMode.SmartStepAndRange;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Wl("CustomChart.SetMajorStick", ex);
            }
        }

        private DataTemplate CreateLabelTemplate2()
        {
            return (DataTemplate)XamlReader.Parse(
                 @"<DataTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'>
            <TextBlock Text='{Binding}' FontSize='12' Foreground='Black' />
        </DataTemplate>"
           );
        }

        private double RoundToNearestNiceNumber(double value)
        {
            double[] niceNumbers = { 1, 2, 5, 10, 20, 50, 100, 200, 500, 1000, 2000, 5000 };
            foreach (var niceNum in niceNumbers)
            {
                if (value <= niceNum)
                    return niceNum;
            }
            return niceNumbers[niceNumbers.Length - 1];
        }

        /// <summary>
        /// Fills one chart with the series for par and sets its horizontal range. The test is
        /// SelectTestForPlot when that is set, else the combo selection. Single-test plots take the
        /// cached GraphsViewModel from MainViewModel, loading the test only when none is cached,
        /// and publish it as ReportGraphsViewModel. Overlays load each test inside Overlay or
        /// Xwave. After the switch, the Box helpers finish both axes, the queued series are drawn,
        /// and single tests get the water mark. A par with no case adds no series and leaves minx
        /// and fs at 0.
        /// </summary>
        private void CreateSerie(RadCartesianChart chart, string par)
        {
            try
            {
                // Cleared here; the overlay loops set it for each test before that test's series
                // is created.
                MainViewModel.OverlayPlotStyle = null;

                Test test;
                if (MainViewModel.SelectTestForPlot != null)
                {
                    test = MainViewModel.SelectTestForPlot;
                }
                else
                {
                    test = MainViewModel.CurrentComboSelectedTest;
                }

                if (TestNameForLegend == null)
                {
                    TestNameForLegend = new List<String>();
                }

                serieList = new List<Classes.SerieList>();
                // Default instance. It is replaced for single tests and reused by the overlay
                // Or-cases to load each DMT-only test.
                GraphsViewModel graphsViewModel = new GraphsViewModel();
                if (IsOverlay == false)
                {
                    graphsViewModel = MainViewModel.GetGraphsViewModel(test);
                    if (graphsViewModel == null)
                    {
                        Log.Wl("Ricalcolo dai per " + test.FolderName, null, true);
                        graphsViewModel = new GraphsViewModel();
                        graphsViewModel.LoadTest(test, false, false);
                    }
                    MainViewModel.ReportGraphsViewModel = graphsViewModel;
                }
                // minx and fs are the horizontal minimum and full scale; SetHorizontalAxis
                // computes them and Box.SetHorAxis applies them.
                double fs = 0, minx = 0;
                // SetHorizontalAxis compares this folder with "Overlay" to pick the test that keys
                // the saved defaults.
                string folder = IsOverlay ? "Overlay" : test.FolderName;
                switch (par)
                {
                    case "P0":
                        if (IsOverlay == false)
                        {
                            AddParam(Series.PropertyType.P0, "lin", graphsViewModel, chart);
                        }
                        else
                        {
                            minx = 0; Overlay(chart, Series.PropertyType.P0, "lin", "dmt");
                        }
                        SetHorizontalAxis(out minx, out fs, par, folder);
                        break;
                    case "P1":
                        if (IsOverlay == false)
                        {
                            AddParam(Series.PropertyType.P1, "lin", graphsViewModel, chart);
                        }
                        else
                        {
                            minx = 0; Overlay(chart, Series.PropertyType.P1, "lin", "dmt");
                        }
                        SetHorizontalAxis(out minx, out fs, par, folder);
                        break;
                    case "DeltaP":
                        if (IsOverlay == false)
                        {
                            AddParam(Series.PropertyType.DeltaP, "lin", graphsViewModel, chart);
                        }
                        else
                        {
                            minx = 0; Overlay(chart, Series.PropertyType.DeltaP, "lin", "dmt");
                        }
                        SetHorizontalAxis(out minx, out fs, par, folder);
                        break;
                    case "P2":
                        if (IsOverlay == false)
                        {
                            AddParam(Series.PropertyType.P2, "lin", graphsViewModel, chart);
                        }
                        else
                        {
                            minx = 0; Overlay(chart, Series.PropertyType.P2, "lin", "dmt");
                        }
                        SetHorizontalAxis(out minx, out fs, par, folder);
                        break;
                    // Two series share the chart. SetHorizontalAxis receives P0P1 and, when an
                    // evaluator exists, reads a scale under that combined name.
                    case "P0P1":
                        if (IsOverlay == false)
                        {
                            AddParam(Series.PropertyType.P0, "lin", graphsViewModel, chart);
                            AddParam(Series.PropertyType.P1, "lin", graphsViewModel, chart);
                        }
                        else
                        {
                            minx = 0; Overlay(chart, Series.PropertyType.P0, "lin", "dmt");
                            Overlay(chart, Series.PropertyType.P1, "lin", "dmt");
                        }
                        SetHorizontalAxis(out minx, out fs, par, folder);
                        break;
                    case "U0":
                        if (IsOverlay == false)
                        {
                            AddParam(Series.PropertyType.U0, "lin", graphsViewModel, chart);
                        }
                        else
                        {
                            Overlay(chart, Series.PropertyType.U0, "lin", "dmt");
                        }
                        SetHorizontalAxis(out minx, out fs, par, folder);
                        break;
                    // P2 and U0 share the chart, and SetHorizontalAxis takes the larger of their
                    // two scales.
                    case "P2U":
                        if (IsOverlay == false)
                        {
                            AddParam(Series.PropertyType.P2, "lin", graphsViewModel, chart);
                            AddParam(Series.PropertyType.U0, "lin", graphsViewModel, chart);
                        }
                        else
                        {
                            Overlay(chart, Series.PropertyType.P2, "lin", "dmt");
                            Overlay(chart, Series.PropertyType.U0, "lin", "dmt");
                        }
                        SetHorizontalAxis(out minx, out fs, par, folder);
                        break;
                    case "GammaVs":
                        if (IsOverlay == false)
                        {
                            AddParam(Series.PropertyType.GammaVs, "lin", graphsViewModel, chart);
                        }
                        else
                        {
                            Overlay(chart, Series.PropertyType.GammaVs, "lin", "S-wave");
                        }
                        SetHorizontalAxis(out minx, out fs, par, folder);
                        break;
                    case "Gamma":
                        if (IsOverlay == false)
                        {
                            AddParam(Series.PropertyType.Gamma, "lin", graphsViewModel, chart);
                        }
                        else
                        {
                            Overlay(chart, Series.PropertyType.Gamma, "lin", "dmt");
                        }
                        SetHorizontalAxis(out minx, out fs, par, folder);
                        break;
                    case "Id":
                        if (IsOverlay == false)
                        {
                            AddParam(Series.PropertyType.Id, "lin", graphsViewModel, chart);
                        }
                        else
                        {
                            Overlay(chart, Series.PropertyType.Id, "lin", "dmt");
                        }
                        SetHorizontalAxis(out minx, out fs, par, folder);
                        // Id also gets the chart annotation and a vertical line call with 0.6 and
                        // 1.8, the same pair that is drawn on the SBT profile.
                        Box.AddAnnotation(chart, abs, IsReport);
                        Box.AddVerticalLine(chart, 0.6, 1.8, false);
                        break;
                    case "Ud":
                        if (IsOverlay == false)
                        {
                            AddParam(Series.PropertyType.Ud, "lin", graphsViewModel, chart);
                        }
                        else
                        {
                            Overlay(chart, Series.PropertyType.Ud, "lin", "dmt");
                        }
                        Box.AddVerticalLine(chart, 0, 1, false);
                        // abs_ treats a null abs as false for CompleteUd.
                        var abs_ = abs != null && (bool)abs ? true : false;
                        Box.CompleteUd(chart, abs_);

                        SetHorizontalAxis(out minx, out fs, par, folder);
                        break;
                    case "Kd":
                        if (IsOverlay == false)
                        {
                            AddParam(Series.PropertyType.Kd, "lin", graphsViewModel, chart);
                        }
                        else
                        {
                            Overlay(chart, Series.PropertyType.Kd, "lin", "dmt");
                        }
                        Box.AddVerticalLine(chart, 1.8, 2);
                        SetHorizontalAxis(out minx, out fs, par, folder);
                        break;
                    case "Ed":
                        if (IsOverlay == false)
                        {
                            AddParam(Series.PropertyType.Ed, "lin", graphsViewModel, chart);
                        }
                        else
                        {
                            Overlay(chart, Series.PropertyType.Ed, "lin", "dmt");
                        }
                        SetHorizontalAxis(out minx, out fs, par, folder);
                        break;
                    // SBTProfile has no overlay branch. It uses graphsViewModel for the IdR2
                    // series and the stripes whether or not IsOverlay is set, and the water mark
                    // gets a list holding just this test. abs__ treats a null abs as false.
                    case "SBTProfile":
                        var abs__ = abs != null && (bool)abs ? true : false;
                        AddParam(Series.PropertyType.IdR2, "lin", graphsViewModel, chart);
                        Box.AddAnnotation(chart, abs, IsReport);
                        Box.AddVerticalLine(chart, 0.6, 1.8, false);
                        Box.SoilBehaviourStripes(chart, abs__, graphsViewModel);
                        Box.AddWaterMark(chart, abs__, new List<Test>() { test });
                        SetHorizontalAxis(out minx, out fs, par, folder);
                        break;
                    case "M":
                        if (IsOverlay == false)
                        {
                            AddParam(Series.PropertyType.M, "lin", graphsViewModel, chart);
                        }
                        else
                        {
                            Overlay(chart, Series.PropertyType.M, "lin", "dmt");
                        }
                        SetHorizontalAxis(out minx, out fs, par, folder);
                        break;
                    case "Su":
                        if (IsOverlay == false)
                        {
                            AddParam(Series.PropertyType.Su, "lin", graphsViewModel, chart);
                        }
                        else
                        {
                            Overlay(chart, Series.PropertyType.Su, "lin", "dmt");
                        }
                        SetHorizontalAxis(out minx, out fs, par, folder);
                        break;
                    case "Phi":
                        if (IsOverlay == false)
                        {
                            AddParam(Series.PropertyType.Phi, "lin", graphsViewModel, chart);
                        }
                        else
                        {
                            Overlay(chart, Series.PropertyType.Phi, "lin", "dmt");
                        }
                        SetHorizontalAxis(out minx, out fs, par, folder);
                        break;
                    // G0DMT is drawn before G0 on the same chart. The range is read under the
                    // combined name G0G0DMT, so neither isDMT flag selects the scale.
                    case "G0AndG0DMT":
                        bool isDMT;
                        if (IsOverlay == false)
                        {
                            Xwave(chart, test, "G0DMT", out isDMT);
                            Xwave(chart, test, "G0", out isDMT);
                        }
                        else
                        {
                            Xwave(chart, null, "G0DMT", out isDMT);
                            Xwave(chart, null, "G0", out isDMT);
                        }
                        SetHorizontalAxis(out minx, out fs, "G0G0DMT", folder);
                        break;
                    // Xwave sets isDMT2 true for G0DMT, so SetHorizontalAxis reads the G0DMT
                    // scale.
                    case "G0DMT":
                        bool isDMT2 = true;
                        if (IsOverlay == false)
                        {
                            Xwave(chart, test, "G0DMT", out isDMT2);
                        }
                        else
                        {
                            Xwave(chart, null, "G0DMT", out isDMT2);
                        }
                        SetHorizontalAxis(out minx, out fs, par, folder, isDMT2);
                        break;
                    // isDMt3 comes back false for G0, so the G0 scale is read.
                    case "G0":
                        var isDMt3 = false;
                        if (IsOverlay == false)
                        {
                            Xwave(chart, test, "G0", out isDMt3);
                        }
                        else
                        {
                            Xwave(chart, null, "G0", out isDMt3);
                        }
                        SetHorizontalAxis(out minx, out fs, par, folder, isDMt3);
                        break;
                    case "RhoDMT":
                        bool isDMT4 = true;
                        if (IsOverlay == false)
                        {
                            Xwave(chart, test, "RhoDMT", out isDMT4);
                        }
                        else
                        {
                            Xwave(chart, null, "RhoDMT", out isDMT4);
                        }
                        SetHorizontalAxis(out minx, out fs, par, folder);
                        break;
                    // Rho passes the test even for overlays; in that case Xwave ignores it and
                    // walks all tests.
                    case "Rho":
                        var isDMt5 = false;
                        Xwave(chart, test, "Rho", out isDMt5);
                        SetHorizontalAxis(out minx, out fs, par, folder);
                        break;
                    // For one test: a Vs series when Vs is active, VsDMT when the DMT flag is 1,
                    // and no series otherwise. For an overlay, Xwave already walks every enabled
                    // test, so it is called once, at the first Vs-active test. Each test without
                    // Vs but with DMT flag 1 is loaded into graphsViewModel with its own plot
                    // style and adds a VsDMT series.
                    case "VsOrVsDMT":
                        if (IsOverlay == false)
                        {
                            if (test.IsVsActive > 0)
                            {
                                Xwave(chart, test, "Vs", out isDMT);
                            }
                            else if (test.IsDmtActive == 1)
                            {
                                AddParam(Series.PropertyType.VsDMT, "lin", graphsViewModel, chart);
                            }
                            SetHorizontalAxis(out minx, out fs, par, folder);
                        }
                        else
                        {
                            bool vsDrawn = false;
                            foreach (var t in ReportDataSource.GetTests())
                            {
                                if (t.IsVsActive > 0)
                                {
                                    if (!vsDrawn)
                                    {
                                        Xwave(chart, t, "Vs", out isDMT);
                                        vsDrawn = true;
                                    }
                                }
                                else if (t.IsDmtActive == 1)
                                {
                                    graphsViewModel.LoadTest(t, false, false);
                                    MainViewModel.OverlayPlotStyle = CustomTabDefault.GetJsonPlotStyle(t, par, TabTitle);
                                    AddParam(Series.PropertyType.VsDMT, "lin", graphsViewModel, chart);
                                }
                            }
                            SetHorizontalAxis(out minx, out fs, par, folder);
                        }
                        break;
                    // Same scheme as VsOrVsDMT, with G0 and G0DMT.
                    case "G0OrG0DMT":
                        if (IsOverlay == false)
                        {
                            if (test.IsVsActive > 0)
                            {
                                Xwave(chart, test, "G0", out isDMT);
                            }
                            else if (test.IsDmtActive == 1)
                            {
                                AddParam(Series.PropertyType.G0DMT, "lin", graphsViewModel, chart);
                            }
                            SetHorizontalAxis(out minx, out fs, par, folder);
                        }
                        else
                        {
                            bool g0Drawn = false;
                            foreach (var t in ReportDataSource.GetTests())
                            {
                                if (t.IsVsActive > 0)
                                {
                                    if (!g0Drawn)
                                    {
                                        Xwave(chart, t, "G0", out isDMT);
                                        g0Drawn = true;
                                    }
                                }
                                else if (t.IsDmtActive == 1)
                                {
                                    graphsViewModel.LoadTest(t, false, false);
                                    MainViewModel.OverlayPlotStyle = CustomTabDefault.GetJsonPlotStyle(t, par, TabTitle);
                                    AddParam(Series.PropertyType.G0DMT, "lin", graphsViewModel, chart);
                                }
                                SetHorizontalAxis(out minx, out fs, par, folder);
                            }
                        }
                        break;
                    case "Vs":
                        if (IsOverlay == false)
                        {
                            Xwave(chart, test, "Vs", out isDMT);
                        }
                        else
                        {
                            // Overlays pass lower-case "vs". Xwave's Vs flags do not depend on
                            // that spelling, and it draws a Vs-type series.
                            Xwave(chart, null, "vs", out isDMT);
                        }
                        SetHorizontalAxis(out minx, out fs, par, folder);
                        break;
                    case "Vp":
                        if (IsOverlay == false)
                        {
                            Xwave(chart, test, "Vp", out isDMT);
                        }
                        else
                        {
                            Xwave(chart, null, "Vp", out isDMT);
                        }
                        SetHorizontalAxis(out minx, out fs, par, folder);
                        break;
                    // Vs and VsDMT share the chart. Overlays add a VsDMT series for each
                    // DMT-active enabled test.
                    case "VsAndVsDMT":
                        if (IsOverlay == false)
                        {
                            Xwave(chart, test, "Vs", out isDMT);
                            AddParam(Series.PropertyType.VsDMT, "lin", graphsViewModel, chart);
                        }
                        else
                        {
                            Xwave(chart, null, "vs", out isDMT);
                            Overlay(chart, Series.PropertyType.VsDMT, "lin", "dmt");
                        }
                        SetHorizontalAxis(out minx, out fs, par, folder);
                        break;
                    case "VsDMT":
                        if (IsOverlay == false)
                        {
                            AddParam(Series.PropertyType.VsDMT, "lin", graphsViewModel, chart);
                        }
                        else
                        {
                            Overlay(chart, Series.PropertyType.VsDMT, "lin", "dmt");
                        }
                        SetHorizontalAxis(out minx, out fs, par, folder);
                        break;
                    case "OCR":
                        if (IsOverlay == false)
                        {
                            AddParam(Series.PropertyType.OCR, "lin", graphsViewModel, chart);
                        }
                        else
                        {
                            Overlay(chart, Series.PropertyType.OCR, "lin", "dmt");
                        }
                        Box.AddVerticalLine(chart, 1, null, true);
                        SetHorizontalAxis(out minx, out fs, par, folder);
                        break;
                    case "SigmaP":
                        if (IsOverlay == false)
                        {
                            AddParam(Series.PropertyType.SigmaP, "lin", graphsViewModel, chart);
                        }
                        else
                        {
                            Overlay(chart, Series.PropertyType.SigmaP, "lin", "dmt");
                        }
                        SetHorizontalAxis(out minx, out fs, par, folder);
                        break;
                    case "K0":
                        if (IsOverlay == false)
                        {
                            AddParam(Series.PropertyType.Ko, "lin", graphsViewModel, chart);
                        }
                        else
                        {
                            Overlay(chart, Series.PropertyType.Ko, "lin", "dmt");
                        }
                        SetHorizontalAxis(out minx, out fs, par, folder);
                        break;
                    case "SigmaTotH":
                        if (IsOverlay == false)
                        {
                            AddParam(Series.PropertyType.SigmaTotH, "lin", graphsViewModel, chart);
                        }
                        else
                        {
                            Overlay(chart, Series.PropertyType.SigmaTotH, "lin", "dmt");
                        }
                        SetHorizontalAxis(out minx, out fs, par, folder);
                        break;
                    case "SigmaH":
                        if (IsOverlay == false)
                        {
                            AddParam(Series.PropertyType.SigmaH, "lin", graphsViewModel, chart);
                        }
                        else
                        {
                            Overlay(chart, Series.PropertyType.SigmaH, "lin", "dmt");
                        }
                        SetHorizontalAxis(out minx, out fs, par, folder);
                        break;
                    case "SigmaV":
                        if (IsOverlay == false)
                        {
                            AddParam(Series.PropertyType.SigmaV, "lin", graphsViewModel, chart);
                        }
                        else
                        {
                            Overlay(chart, Series.PropertyType.SigmaV, "lin", "dmt");
                        }
                        SetHorizontalAxis(out minx, out fs, par, folder);
                        break;
                    case "SigmaPrimoV":
                        if (IsOverlay == false)
                        {
                            AddParam(Series.PropertyType.SigmaPrimoV, "lin", graphsViewModel, chart);
                        }
                        else
                        {
                            Overlay(chart, Series.PropertyType.SigmaPrimoV, "lin", "dmt");
                        }
                        SetHorizontalAxis(out minx, out fs, par, folder);
                        break;
                    // The "log" axis type matches the logarithmic vertical axis that
                    // CreateVerticalAxis builds for SBTChart.
                    case "SBTChart":
                        if (IsOverlay == false)
                        {
                            AddParam(Series.PropertyType.EdId, "log", graphsViewModel, chart);
                        }
                        else
                        {
                            Overlay(chart, Series.PropertyType.EdId, "log", "dmt");
                        }
                        SetHorizontalAxis(out minx, out fs, par, folder);
                        break;
                }
                // Box.SetHorAxis applies minx and fs. It reads the GraphsViewModel field, which
                // Xwave and Overlay replace with the last test they loaded.
                Box.SetHorAxis(IsOverlay, GraphsViewModel.GraphTest.Code, chart, minx, fs, null, IsReport);
                // SBTChart gets its own vertical axis setup and completion; other charts get the
                // common one.
                if (par != "SBTChart")
                {
                    Box.SetVertAxis(chart, null, IsReport);
                }
                else
                {
                    Box.SetVertAxisChartSBTChart(chart, IsReport);
                    Box.CompleteEdId(chart, IsReport);
                }

                // The queued series are drawn only here, after both axes are set up.
                Box.AddSerieToPlot(chart, serieList, false, false);
                // HasWater is read per parameter, and single tests pass it to the water mark.
                HasWater = CustomTabDefault.HasWater(par, null);
                if (IsOverlay == false)
                {
                    Box.AddWaterMark2(chart, (bool)abs, HasWater, test);
                }
            }
            catch (Exception ex)
            {
                Log.Wl("CustomChart.CreateSerie", ex);
            }
        }

        /// <summary>
        /// Computes the horizontal minimum (minx) and full scale (fs) for par and stores defaults.
        /// Names are normalised first: U to U0, G0OrG0DMT and single-test VsOrVsDMT to the test's
        /// active family, VsAndVsDMT to VsVsDMT, DeltaP to DELTAP. With FScale set, fs is evaluated
        /// per folder, and NoValue supplies a range when it comes out 0. With FScale null, stored
        /// user, default or no-value limits are used. fs is rounded to whole units at the end, so
        /// 37.6 becomes 38.
        /// </summary>
        private void SetHorizontalAxis(out double minx, out double fs, string par, string folderName, bool? isDMT = null)
        {
            minx = 0;
            fs = 0;
            par = par == "U" ? "U0" : par;
            if (par == "G0OrG0DMT")
            {
                Test test = GetTest();
                if (test.IsVsActive > 0)
                {
                    par = "G0";
                }
                else if (test.IsDmtActive > 0)
                {
                    par = "G0DMT";
                }
            }
            // Overlays keep VsOrVsDMT as the name.
            if (par == "VsOrVsDMT" && IsOverlay == false)
            {
                Test test = GetTest();
                if (test.IsVsActive > 0)
                {
                    par = "Vs";
                }
                else if (test.IsDmtActive > 0)
                {
                    par = "VsDMT";
                }
            }
            if (par == "VsAndVsDMT")
            {
                par = "VsVsDMT";
            }
            if (par == "DeltaP")
            {
                par = "DELTAP";
            }

            try
            {
                if (FScale != null)
                {
                    switch (par)
                    {
                        case "G0DMT":
                        case "G0":
                            // isDMT picks the G0DMT or the G0 scale, whichever of the two names
                            // par has.
                            if (isDMT == true)
                            {
                                fs = FScale.GetFsValue(IsOverlay ? "overlay" : folderName, "G0DMT");
                            }
                            else
                            {
                                fs = FScale.GetFsValue(IsOverlay ? "overlay" : folderName, "G0");
                            }

                            if (fs == 0)
                            {
                                NoValue(par, out minx, out fs);
                            }
                            break;
                        // Both series share the axis, so the larger scale wins: P2 at 600 and U0
                        // at 250 give fs 600, with minx 0.
                        case "P2U":
                            double fsP2 = FScale.GetFsValue(IsOverlay ? "overlay" : folderName, "P2");
                            double fsU0 = FScale.GetFsValue(IsOverlay ? "overlay" : folderName, "U0");
                            fs = Math.Max(fsP2, fsU0);
                            minx = 0;
                            if (fs == 0)
                            {
                                NoValue(par, out minx, out fs);
                            }
                            break;
                        // GammaVs takes its scale from the evaluator and its minimum from the
                        // GammaVs x-axis no-value setting.
                        case "GammaVs":
                            fs = FScale.GetFsValue(IsOverlay ? "overlay" : folderName, "GammaVs");
                            var x = CustomTabDefault.GetXAxis(par);
                            minx = (double)x.XMinNoValue;
                            break;
                        // If the scale is 0 or not above the minimum, the no-value maximum
                        // replaces it. For example, XMinNoValue 10 and a scale of 8 give fs equal
                        // to XMaxNoValue.
                        case "Gamma":
                            fs = FScale.GetFsValue(IsOverlay ? "overlay" : folderName, "Gamma");
                            var x1 = CustomTabDefault.GetXAxis(par);
                            minx = (double)x1.XMinNoValue;
                            if (fs == 0 || fs <= minx)
                                fs = (double)x1.XMaxNoValue;
                            break;
                        // Fixed range of 0.1 to 10 for the logarithmic axis that
                        // CreateHorizontalAxis builds for Id; a logarithmic axis needs a positive
                        // minimum.
                        case "Id":
                            fs = 10;
                            minx = 0.1;
                            break;
                        default:
                            fs = FScale.GetFsValue(IsOverlay ? "overlay" : folderName, par);
                            minx = 0;
                            if (fs == 0)
                            {
                                NoValue(par, out minx, out fs);
                            }
                            break;
                    }


                    Test test = null;
                    if (folderName == "Overlay")
                    {
                        test = new Test() { FolderName = "Overlay" };
                    }

                    XAxis xAxis = CustomTabDefault.GetXAxis(par, test);
                    // When user limits exist but defaults do not, the evaluated range is saved as
                    // the default and the user limits are shown. Otherwise the evaluated range is
                    // shown and saved as the default, with GammaVs and DELTAP mapped back to Gamma
                    // and DeltaP, under the Overlay test for overlays.
                    if (xAxis != null && xAxis.XMaxDefault == null && xAxis.XMinDefault == null && xAxis.XMaxUser != null && xAxis.XMinUser != null)
                    {
                        var xMin = (double)xAxis.XMinUser;
                        var xMax = (double)xAxis.XMaxUser;
                        CustomTabDefault.SaveDefaultAxis(par, minx, fs, "x");
                        minx = xMin;
                        fs = xMax;
                    }
                    else
                    {
                        par = par == "GammaVs" ? "Gamma" : par;
                        par = par == "DELTAP" ? "DeltaP" : par;
                        CustomTabDefault.SaveDefaultAxis(par, minx, fs, "x", test);
                    }
                }
                else
                {
                    // No evaluator: GammaVs is looked up as Gamma. The listed names use only their
                    // no-value range. Other names take user limits, then stored defaults, then
                    // no-value limits, with Gamma forced to 10 to 30 in that last step.
                    par = par == "GammaVs" ? "Gamma" : par;
                    var xAxis = CustomTabDefault.GetXAxis(par);
                    double min = 0; double max = 0;

                    if (par == "xId" || par == "xUd" || par == "xPhi" || par == "xSBTChart")
                    {
                        fs = (double)xAxis.XMaxNoValue;
                        minx = (double)xAxis.XMinNoValue;
                    }
                    else
                    {
                        if (xAxis.XMinUser != null && xAxis.XMaxUser != null)
                        {
                            fs = (double)xAxis.XMaxUser;
                            minx = (double)xAxis.XMinUser;
                        }
                        else
                        {
                            if (xAxis != null && xAxis.XMaxDefault != null && xAxis.XMinDefault != null)
                            {
                                fs = (double)xAxis.XMaxDefault;
                                minx = (double)xAxis.XMinDefault;
                            }
                            else
                            {
                                if (xAxis != null)
                                {
                                    if (par == "GammaVs")
                                    {
                                        fs = 30;
                                        minx = 0;
                                    }
                                    else
                                    {
                                        fs = (double)xAxis.XMaxNoValue;
                                        minx = (double)xAxis.XMinNoValue;

                                        if (par == "Gamma")
                                        {
                                            fs = 30;
                                            minx = 10;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // If no defaults are stored, or the stored minimum is not below the maximum
                    // (for example 50 and 20), the no-value range is saved as the new default. The
                    // range already chosen for this chart is not changed.
                    if (xAxis.XMinDefault == null && xAxis.XMaxDefault == null || (xAxis.XMinDefault >= xAxis.XMaxDefault))
                    {
                        min = (double)xAxis.XMinNoValue; max = (double)xAxis.XMaxNoValue;
                        Test test = null;
                        if (IsOverlay == true)
                        {
                            test = new Test() { FolderName = "Overlay" };
                        }
                        CustomTabDefault.SaveDefaultAxis(par, min, max, "x", test);
                    }
                }
                fs = Math.Round(fs, 0);
            }
            catch (Exception ex)
            {
                Log.Wl("CustomChart.SetHorizontalAxis", ex);
            }

        }

        /// <summary>
        /// Fallback range: no-value limits when both exist, otherwise the stored defaults. With no
        /// axis settings at all, minx and fs stay 0. U0 is looked up under U.
        /// </summary>
        private void NoValue(string par, out double minx, out double fs)
        {
            minx = 0;
            fs = 0;
            par = par == "U0" ? "U" : par;
            var xAxis = CustomTabDefault.GetXAxis(par);
            if (xAxis != null && xAxis.XMaxNoValue != null && xAxis.XMinNoValue != null)
            {
                fs = (double)xAxis.XMaxNoValue;
                minx = (double)xAxis.XMinNoValue;
            }
            else if (xAxis != null)
            {
                fs = (double)xAxis.XMaxDefault;
                minx = (double)xAxis.XMinDefault;
            }
        }

        private void Annotation(double value, SolidColorBrush brush, double? from, double? to, int lineType, double width, RadCartesianChart chart, int Orientation)
        {
            AnnotationLineDefinition line = new AnnotationLineDefinition()
            {
                Value = value,
                Brush = brush,
                From = from,
                To = to,
                LineType = lineType,
                Width = width
            };
            if (Orientation == 1)
                Box.AddHorizontalLine(chart, line);
            else
                Box.AddVerticalLine(chart, line);
        }

        /// <summary>
        /// Adds wave-based series (Vs, Vp, G0, Rho and their DMT variants) for one test, or for
        /// every enabled overlay test. Each test is loaded into its own GraphsViewModel, with the
        /// first flag true for Vp; that model also becomes the GraphsViewModel field and
        /// ReportGraphsViewModel. The test's flags select the data. Flag 1 gives one series from
        /// the TI items. Flag 2 gives averaged items when averaging is on, or separate UP and LOW
        /// series otherwise. DMT names draw the DMT series. Only tests that pass the flag check add
        /// a legend name.
        /// </summary>
        private void Xwave(RadCartesianChart chart, Test test, string par, out bool isDMT)
        {
            // isDMT is true only for the three DMT names; Vs, Vp, G0 and Rho start with it false.
            isDMT = par == "G0DMT" || par == "VsDMT" || par == "RhoDMT" ? true : false;
            List<Test> tests = new List<Test>();
            if (IsOverlay == true)
            {
                tests = ReportDataSource.GetTests();
            }
            else
            {
                tests = new List<Test>() { test };
            }

            foreach (var t in tests)
            {
                if (t.IsEnable)
                {
                    GraphsViewModel graphsViewModel = new GraphsViewModel();
                    if (par == "Vp")
                    {
                        graphsViewModel.LoadTest(t, true, false);
                    }
                    else
                    {
                        graphsViewModel.LoadTest(t, false, false);
                    }
                    GraphsViewModel = graphsViewModel;
                    MainViewModel.ReportGraphsViewModel = GraphsViewModel;
                    // Flag 1 means one Vs or Vp series, and flag 2 means upper and lower series.
                    // Vp flags count only for par Vp, and Vs flags only for the other names.
                    bool showVsDMT = t.IsVsActive == 1 && par != "Vp";
                    bool showVsDMT2 = t.IsVsActive == 2 && par != "Vp";
                    bool showVSDmt = t.IsVsActive == 0 && t.IsDmtActive == 1 && par != "Vp" && par != "vs" && par != "Vs" && par != "G0" && ReportDataSource.CurrentOptions.VsOptions.ShowVsDMT;
                    bool isVp1 = t.IsVpActive == 1 && par == "Vp";
                    bool isVp2 = t.IsVpActive == 2 && par == "Vp";
                    // The DMT flag computed above is replaced: it turns on only for VsDMT, G0DMT
                    // and RhoDMT. Those names also switch the Vs and Vp flags off, so only the DMT
                    // series is drawn.
                    showVSDmt = false;
                    if (par == "VsDMT" || par == "G0DMT" || par == "RhoDMT")
                    {
                        showVSDmt = true;
                        showVsDMT2 = false;
                        showVsDMT = false;
                        isVp2 = false;
                        isVp1 = false;
                    }
                    if (showVsDMT || showVsDMT2 || showVSDmt || isVp1 || isVp2)
                    {
                        // The averaging option comes from the Vp settings for Vp and from the Vs
                        // settings otherwise.
                        bool avg = par != "Vp" ? ReportDataSource.CurrentOptions.VsOptions.PseudoIntervalOptions.IsVsAVerage : ReportDataSource.CurrentOptions.VpOptions.PseudoIntervalOptions.IsVsAVerage;
                        var vertAx = (chart.VerticalAxis as LinearAxis);
                        // Overlays look up this test's plot style before its series are created.
                        if (IsOverlay == true)
                        {
                            MainViewModel.OverlayPlotStyle = CustomTabDefault.GetJsonPlotStyle(t, par, TabTitle);
                        }
                        // serie carries the single or UP series and serieUp the LOW one; both use
                        // the chart's linear vertical axis.
                        Series serie = new Series(graphsViewModel, vertAx, chart);
                        Series serieUp = new Series(graphsViewModel, vertAx, chart);
                        // isVp1 uses the P-wave TI items. isVp2 uses either the averaged Vp items
                        // or the UP and LOW sets. All of these are drawn as Vs-type series.
                        if (isVp1)
                        {
                            Items = Series.GetTiItems(graphsViewModel, "P");
                            serie.ElabParam(Series.PropertyType.Vs, abs, Items, false);
                            this.serieList.Add(new SerieList() { chart = chart, Serie = serie });
                        }
                        else if (isVp2 && avg)
                        {
                            Items = Series.GetVpPiAvgItems(graphsViewModel);
                            serie.ElabParam(Series.PropertyType.Vs, abs, Items, false);
                            this.serieList.Add(new SerieList() { chart = chart, Serie = serie });
                        }
                        else if (isVp2)
                        {
                            ItemsPIUp = Series.GetVpPiItems(graphsViewModel, "UP");
                            ItemsPILow = Series.GetVpPiItems(graphsViewModel, "LOW");
                            serie.ElabParam(Series.PropertyType.Vs, abs, ItemsPIUp, IsOverlay, "UP");
                            this.serieList.Add(new SerieList() { chart = chart, Serie = serie });
                            serieUp.ElabParam(Series.PropertyType.Vs, abs, ItemsPILow, IsOverlay, "LOW");
                            this.serieList.Add(new SerieList() { chart = chart, Serie = serieUp });
                        }
                        else if (showVSDmt)
                        {
                            // DMT names map to their own DMT series; VsDMT falls through to the
                            // last branch.
                            isDMT = true;
                            if (par == "RhoDMT")
                            {
                                serie.ElabParam(Series.PropertyType.RhoDMT, abs, null, false);
                                this.serieList.Add(new SerieList() { chart = chart, Serie = serie });
                            }
                            else if (par == "G0DMT")
                            {
                                serie.ElabParam(Series.PropertyType.G0DMT, abs, null, false);
                                this.serieList.Add(new SerieList() { chart = chart, Serie = serie });
                            }
                            else if (par == "Rho")
                            {
                                serie.ElabParam(Series.PropertyType.RhoDMT, abs, null, false);
                                this.serieList.Add(new SerieList() { chart = chart, Serie = serie });
                            }
                            else
                            {
                                serie.ElabParam(Series.PropertyType.VsDMT, abs, null, false);
                                this.serieList.Add(new SerieList() { chart = chart, Serie = serie });
                            }
                        }
                        else
                        {
                            // Vs flag 1: the S-wave TI items feed one series whose type follows
                            // par (G0, Rho or GammaVs, and Vs otherwise).
                            if (showVsDMT)
                            {
                                var types = Series.PropertyType.Vs;
                                if (par == "G0")
                                {
                                    types = Series.PropertyType.G0;
                                }
                                else if (par == "Rho")
                                {
                                    types = Series.PropertyType.Rho;
                                }
                                else if (par == "GammaVs")
                                {
                                    types = Series.PropertyType.GammaVs;
                                }
                                Items = Series.GetTiItems(graphsViewModel, "S");
                                serie.ElabParam(types, abs, Items, false);
                                this.serieList.Add(new SerieList() { chart = chart, Serie = serie });
                                // G0maxValue keeps the largest G0 item seen across tests. A null
                                // maximum compares false and leaves it unchanged.
                                if (par == "G0")
                                {
                                    var v = serie.GetDMTMaxItemValue("G0", Items);
                                    if (v > MainViewModel.G0maxValue)
                                        MainViewModel.G0maxValue = (double)v;
                                }
                            }
                            else if (avg && showVsDMT2)
                            {
                                // Flag 2 with averaging: one series built from the averaged items.
                                var types = Series.PropertyType.Vs;
                                if (par == "G0")
                                {
                                    types = Series.PropertyType.G0;
                                }
                                else if (par == "Rho")
                                {
                                    types = Series.PropertyType.Rho;
                                }
                                Items = Series.GetPiAvgItems(graphsViewModel);
                                serie.ElabParam(types, abs, Items, false);
                                this.serieList.Add(new SerieList() { chart = chart, Serie = serie });
                            }
                            else if (showVsDMT2)
                            {
                                // Flag 2 without averaging: UP and LOW series, except for Rho,
                                // which draws one series from the averaged items.
                                var types = Series.PropertyType.Vs;
                                if (par == "G0")
                                {
                                    types = Series.PropertyType.G0;
                                }
                                else if (par == "Rho")
                                {
                                    types = Series.PropertyType.Rho;
                                    var rhoItems = Series.GetPiAvgItems(graphsViewModel);
                                    serie.ElabParam(types, abs, rhoItems, IsOverlay);
                                    this.serieList.Add(new SerieList() { chart = chart, Serie = serie });
                                }
                                if (par != "Rho")
                                {
                                    ItemsPIUp = Series.GetVsPiItems(graphsViewModel, "UP");
                                    serie.ElabParam(types, abs, ItemsPIUp, IsOverlay, "UP");
                                    this.serieList.Add(new SerieList() { chart = chart, Serie = serie });
                                    ItemsPILow = Series.GetVsPiItems(graphsViewModel, "LOW");
                                    serieUp.ElabParam(types, abs, ItemsPILow, IsOverlay, "LOW");
                                    this.serieList.Add(new SerieList() { chart = chart, Serie = serieUp });
                                }
                                if (par == "G0")
                                {
                                    // G0maxValue becomes the largest of its previous value and the
                                    // UP and LOW maxima, with a missing maximum counted as 0. For
                                    // example, 80, 95 and null give 95.
                                    List<double> values = new List<double>();
                                    values.Add(MainViewModel.G0maxValue);
                                    var v = serie.GetDMTMaxItemValue("G0", ItemsPIUp);
                                    values.Add(v.GetValueOrDefault());
                                    v = serie.GetDMTMaxItemValue("G0", ItemsPILow);
                                    values.Add(v.GetValueOrDefault());
                                    MainViewModel.G0maxValue = values.Max();
                                }
                            }
                        }
                        TestNameForLegend.Add(t.Name);
                    }
                }
            }
        }

        /// <summary>
        /// Adds one param series per enabled test that has the family named by ParamType. "dmt"
        /// needs a non-zero DMT flag, "S-wave" a Vs flag and "P-wave" a Vp flag; other values
        /// accept every enabled test. Each accepted test is loaded into a new GraphsViewModel,
        /// which is kept in the field and in ReportGraphsViewModel. The test's plot style is then
        /// set and its name added to the legend list.
        /// </summary>
        private void Overlay(RadCartesianChart chart, Series.PropertyType param, string AxisType, string ParamType)
        {
            try
            {
                var l = ReportDataSource.GetTests();
                string param_ = param.ToString();
                // The style key is the chart name after "Chart_", so a Chart_Gamma chart finds
                // Gamma styles even when the series type is GammaVs. If the name does not split
                // into exactly two parts, the enum name is used.
                string[] names = chart.Name.Split('_');
                if (names.Length == 2)
                {
                    param_ = names[1];
                }

                foreach (var t in l)
                {
                    if (t.IsEnable)
                    {
                        if (ParamType == "dmt" && t.IsDmtActive == 0)
                        {
                            continue;
                        }
                        else if (ParamType == "S-wave" && t.IsVsActive == 0)
                        {
                            continue;
                        }
                        else if (ParamType == "P-wave" && t.IsVpActive == 0)
                        {
                            continue;
                        }

                        GraphsViewModel = new GraphsViewModel();
                        GraphsViewModel.LoadTest(t, false, false);
                        MainViewModel.ReportGraphsViewModel = GraphsViewModel;
                        MainViewModel.OverlayPlotStyle = CustomTabDefault.GetJsonPlotStyle(t, param_, TabTitle);
                        AddParam(param, "lin", GraphsViewModel, chart);
                        TestNameForLegend.Add(t.Name);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Wl("CustomChart.Overlay", ex);
            }

        }

        /// <summary>
        /// Creates a Series bound to the chart's linear axis, or to its logarithmic axis when
        /// tipoAsse is not "lin". It fills the series for par with the current abs flag and queues
        /// it in serieList. Nothing is drawn until CreateSerie calls Box.AddSerieToPlot.
        /// </summary>
        private void AddParam(Series.PropertyType par, string tipoAsse, GraphsViewModel graphsViewModel, RadCartesianChart chart)
        {
            LinearAxis vertAx = (chart.VerticalAxis as LinearAxis);
            LogarithmicAxis vertAx2 = (chart.VerticalAxis as LogarithmicAxis);
            Series serie;
            if (tipoAsse == "lin")
            {
                vertAx = (chart.VerticalAxis as LinearAxis);
                serie = new Series(graphsViewModel, vertAx, chart);
            }
            else
            {
                vertAx2 = (chart.VerticalAxis as LogarithmicAxis);
                serie = new Series(graphsViewModel, vertAx2, chart);
            }
            serie.ElabParam(par, abs, null, false);
            this.serieList.Add(new SerieList() { chart = chart, Serie = serie });
        }

        private void SetVisualRange(bool? abs)
        {
            List<RadCartesianChart> list = ChartGrid.ChildrenOfType<RadCartesianChart>().ToList();
            foreach (var chart in list)
            {
                Box.SetVisualRange(chart, ChartGrid, abs);
            }
        }

        /// <summary>
        /// Runs Box.CreateBox for every chart among the grid's visual descendants, skipping the
        /// titleSize page. Callers run it after a layout pass, and the range handlers run it again
        /// after each zoom change.
        /// </summary>
        internal void CreateBox(bool IsReport = false)
        {
            if (!CreatingBox)
            {
                return;
            }

            List<RadCartesianChart> list = ChartGrid.ChildrenOfType<RadCartesianChart>().ToList();
            foreach (var chart in list)
            {
                Box.CreateBox(chart, IsReport);
            }
        }

        private void Chart_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        /// <summary>
        /// Writes each column's title and unit text and sets chart.Tag, pairing GraphsList entries
        /// with charts and TextBlocks by position. The SBTProfileLegend entry is removed from the
        /// shared list first, because a plotting build of CreateCharts creates no chart or
        /// TextBlocks for it. mod is the integer code handed to Box.Titolo3, or stored directly in
        /// Tag when isGetDimension is true. unit is marked-up text for Box.SetParam. Names without
        /// a case keep code 0 and an empty unit.
        /// </summary>
        private void Titles(bool isGetDimension = false)
        {
            try
            {
                int cont = ChartsNumber;
                // With no legend entry, FirstOrDefault gives null, and Remove returns false
                // without changing the list.
                GraphsList.Remove(GraphsList.FirstOrDefault(x => x.PlotParam == "SBTProfileLegend"));

                cont = GraphsList.Count;
                for (int i = 0; i < cont; i++)
                {
                    // The lists are rebuilt on every pass. Index i works because CreateCharts adds
                    // each column's title, parameter text and chart in GraphsList order.
                    var l = ChartGrid.Children.OfType<TextBlock>().ToList();
                    List<TextBlock> tbTitles = l.Where(x => x.Tag.ToString() == "tbTitle").ToList();
                    List<TextBlock> param = l.Where(x => x.Tag.ToString() == "tbParam").ToList();
                    List<RadCartesianChart> charts = ChartGrid.ChildrenOfType<RadCartesianChart>().ToList();
                    if (l != null)
                    {
                        string name = GraphsList[i].PlotParam;
                        if (name != "SBTProfileLegend")
                        {
                            RadCartesianChart chart = charts[i];
                            TextBlock paramTb = tbTitles[i];
                            TextBlock max = param[i];
                            if (max != null)
                            {
                                int mod = 0;
                                string unit = "";
                                switch (name)
                                {
                                    case "U0":
                                        unit = "U";
                                        mod = 24;
                                        break;
                                    case "DeltaP":
                                        unit = "ΔP [kPa]";
                                        mod = 35;
                                        break;
                                    case "P0P1":
                                        unit = "P<sub>0</sub>,P<sub>1</sub> [kPa]";
                                        mod = 0;
                                        break;
                                    case "P0":
                                        unit = "P<sub>0</sub> [kPa]";
                                        mod = 32;
                                        break;
                                    case "P1":
                                        unit = "P<sub>1</sub> [kPa]";
                                        mod = 33;
                                        break;
                                    case "P2":
                                        unit = "P<sub>2</sub> [kPa]";
                                        mod = 34;
                                        break;
                                    case "P2U":
                                        // HasC picks between the two-quantity label with code 1
                                        // and the U-only label with code 24.
                                        unit = HasC ? "P<sub>2</sub> and U [kPa]" : "U [kPa]";
                                        mod = HasC ? 1 : 24;
                                        break;
                                    case "GammaVs":
                                    case "Gamma":
                                        unit = "ɣ [kN/m³]";
                                        mod = 2;
                                        break;
                                    case "Id":
                                        unit = "I<sub>D<sub>";
                                        mod = 3;
                                        break;
                                    case "Ud":
                                        unit = "U<sub>D</sub>";
                                        mod = 6;
                                        break;
                                    case "Kd":
                                        unit = "K<sub>D<sub>";
                                        mod = 4;
                                        break;
                                    case "Ed":
                                        unit = "E<sub>D</sub> [MPa]";
                                        mod = 5;
                                        break;
                                    case "SBTProfile":
                                        unit = "I<sub>D<sub>";
                                        mod = 8;
                                        break;
                                    case "M":
                                        unit = "M [MPa]";
                                        mod = 9;
                                        break;
                                    case "Su":
                                        unit = "Su [kPa]";
                                        mod = 10;
                                        break;
                                    case "Phi":
                                        unit = "φ [deg]";
                                        mod = 11;
                                        break;
                                    case "VsDMT":
                                        string subIndex = "<sub>DMT</sub>";
                                        unit = "Vs" + subIndex + "[m/s]";
                                        mod = 25;
                                        break;
                                    case "VsAndVsDMT":
                                        mod = 13;
                                        unit = "Vs, Vs<sub>DMT</sub> [m/s]";
                                        break;
                                    case "G0AndG0DMT":
                                        mod = 22;
                                        unit = "G0, G0<sub>DMT</sub> [MPa]";
                                        break;
                                    case "G0OrG0DMT":
                                        // For one test the label follows its active family, while
                                        // overlays name both. With neither flag set, the code
                                        // stays 0.
                                        if (IsOverlay == false)
                                        {
                                            Test test = GetTest();
                                            if (test.IsVsActive > 0)
                                            {
                                                unit = "G<sub>0</sub> [MPa]";
                                                mod = 22;
                                            }
                                            else if (test.IsDmtActive == 1)
                                            {
                                                unit = "G<sub>0DMT</sub> [MPa]";
                                                mod = 28;
                                            }
                                        }
                                        else
                                        {
                                            mod = 22;
                                            unit = "G<sub>0</sub> or G<sub>0DMT</sub> [MPa]";
                                        }
                                        break;
                                    case "VsOrVsDMT":
                                        if (IsOverlay == false)
                                        {
                                            Test test = GetTest();
                                            if (test.IsVsActive > 0)
                                            {
                                                unit = "Vs [m/s]";
                                                mod = 13;
                                            }
                                            else if (test.IsDmtActive == 1)
                                            {
                                                unit = "Vs<sub>DMT</sub> [m/s]";
                                                mod = 25;
                                            }
                                        }
                                        else
                                        {
                                            unit = "Vs or Vs<sub>DMT</sub> [m/s]";
                                            mod = 13;
                                        }
                                        break;
                                    case "Vs":
                                        unit = "Vs [m/s]";
                                        mod = 13;
                                        break;
                                    case "OCR":
                                        unit = "OCR";
                                        mod = 14;
                                        break;
                                    case "SigmaP":
                                        unit = "σ'<sub>p</sub> [kPa]";
                                        mod = 15;
                                        break;
                                    case "K0":
                                        unit = "K<sub>0</sub>";
                                        mod = 16;
                                        break;
                                    case "SigmaTotH":
                                        unit = "σ<sub>h</sub> [kPa]";
                                        mod = 29;
                                        break;
                                    case "SigmaH":
                                        unit = "σ'<sub>h</sub> [kPa]";
                                        mod = 17;
                                        break;
                                    case "SigmaV":
                                        unit = "σ<sub>v</sub> [kPa]";
                                        mod = 30;
                                        break;
                                    case "SigmaPrimoV":
                                        unit = "σ'<sub>v</sub> [kPa]";
                                        mod = 31;
                                        break;
                                    case "SBTChart":
                                        unit = "I<sub>D<sub>";
                                        mod = 19;
                                        break;
                                    case "RhoDMT":
                                        unit = "ρ<sub>DMT</sub> [kg/m³]";
                                        mod = 27;
                                        break;
                                    case "Rho":
                                        unit = "ρ [kg/m³]";
                                        mod = 21;
                                        break;
                                    case "G0DMT":
                                        unit = "G<sub>0DMT</sub> [MPa]";
                                        mod = 28;
                                        break;
                                    case "G0":
                                        unit = "G<sub>0</sub> [MPa]";
                                        mod = 22;
                                        break;
                                    case "Vp":
                                        unit = "Vp [m/s]";
                                        mod = 23;
                                        break;
                                }
                                // The titleSize page stores only the code in Tag and writes no
                                // text.
                                if (isGetDimension == false)
                                {
                                    chart.Tag = Box.Titolo3(1, mod, paramTb);
                                    Box.SetParam(unit, max, false);
                                }
                                else chart.Tag = mod;
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                Log.Wl("CustomChart.Titles", ex);
            }
        }

        /// <summary>
        /// Builds the right-click menu of one chart. Most items carry the chart name without Chart_
        /// in Tag, which the click handlers use to find the chart. The water items prefix that name
        /// with show|*| or hide|*|, and the elevation pair uses fixed tags;
        /// TabContextMenu_ContextMenuOpening reads these tags to show one item of each pair. Style
        /// editing is offered only outside overlays, and zoom reset, water and elevation items are
        /// left out for SBTChart. On failure it logs and returns null.
        /// </summary>
        private ContextMenu CreateContextMenu(RadCartesianChart chart, string par)
        {
            try
            {
                ContextMenu contextMenu = new ContextMenu();
                string name = chart.Name.Replace("Chart_", "");
                // Imposta l'orientamento del ContextMenu su LeftToRight
                contextMenu.FlowDirection = FlowDirection.LeftToRight;

                // Visualizza il menu nel punto del click con il tasto destro
                contextMenu.Placement = PlacementMode.MousePoint;

                // Aggiungi gli elementi del menu
                MenuItem editPlotItem = new MenuItem
                {
                    Header = "Edit Plot Page",
                    Tag = name
                };
                editPlotItem.Click += EditorPlot;
                contextMenu.Items.Add(editPlotItem);


                if (IsOverlay == false)
                {
                    MenuItem editPlotStyleItem = new MenuItem
                    {
                        Header = "Edit Plot Style",
                        Tag = name
                    };
                    editPlotStyleItem.Click += EditorPlotStyle;
                    contextMenu.Items.Add(editPlotStyleItem);
                }

                contextMenu.Items.Add(new Separator());

                MenuItem vertAxisItem = new MenuItem { Header = "Vertical Axis...", Tag = name };
                MenuItem horAxisItem = new MenuItem { Header = "Horizontal Axis...", Tag = name };
                vertAxisItem.Click += VertAxisItem_Click; ;
                horAxisItem.Click += HorAxisItem_Click;
                contextMenu.Items.Add(vertAxisItem);
                contextMenu.Items.Add(horAxisItem);

                if (par != "SBTChart")
                {
                    MenuItem resetZoomItem = new MenuItem { Header = "Reset Zoom", Tag = name };
                    resetZoomItem.Click += ResetZoom_Click;
                    contextMenu.Items.Add(resetZoomItem);
                }

                var sep0 = new Separator { Name = "sep0" };
                contextMenu.Items.Add(sep0);

                if (par != "SBTChart")
                {
                    // The prefix before |*| tells ShowWaterItem_Click which action to take; both
                    // items share that one handler.
                    MenuItem showWaterItem = new MenuItem { Header = "Show Water Icon", Tag = "show|*|" + name };
                    MenuItem hideWaterItem = new MenuItem { Header = "Hide Water Icon", Tag = "hide|*|" + name };
                    showWaterItem.Click += ShowWaterItem_Click; ;
                    hideWaterItem.Click += ShowWaterItem_Click;
                    contextMenu.Items.Add(showWaterItem);
                    contextMenu.Items.Add(hideWaterItem);
                    // Both items start visible, and the opening handler hides the one that matches
                    // the current mode.
                    MenuItem elevationItem = new MenuItem { Header = "Show Elevation", Tag = "elevation", Visibility = Visibility.Visible };
                    MenuItem absoluteItem = new MenuItem { Header = "Show Depth", Tag = "depth", Visibility = Visibility.Visible };
                    elevationItem.Click += ShowAbsItem_Click; ;
                    absoluteItem.Click += ShowAbsItem_Click;
                    contextMenu.Items.Add(elevationItem);
                    contextMenu.Items.Add(absoluteItem);
                }
                // Single exports act on the chart named in Tag; the all-graph exports do not read
                // Tag.
                MenuItem singleTo = new MenuItem { Header = "Export Single Graph" };
                MenuItem single = new MenuItem { Header = "Export to memory", Tag = name };
                MenuItem singleDisk = new MenuItem { Header = "Export to disk", Tag = name };
                singleTo.Items.Add(single); singleTo.Items.Add(singleDisk);
                single.Click += ExportSingleToMemory_Click;
                singleDisk.Click += ExportSingleToDisk_Click;
                contextMenu.Items.Add(new Separator { Name = "sep2" });
                contextMenu.Items.Add(singleTo);


                MenuItem allTo = new MenuItem { Header = "Export all Graphs" };
                MenuItem all = new MenuItem { Header = "Export to memory", Tag = name };
                MenuItem all0 = new MenuItem { Header = "Export to disk", Tag = name };
                allTo.Items.Add(all); allTo.Items.Add(all0);
                all.Click += ExportAllToMemory_Click;
                all0.Click += ExportAllToDisk_Click;
                contextMenu.Items.Add(allTo);

                return contextMenu;
            }
            catch (Exception ex)
            {
                Log.Wl("CustomChart.CreateContextMenu", ex);
                return null;
            }
        }

        /// <summary>
        /// Opens the colour dialog with one entry per test from ReportDataSource.GetTests(). Each
        /// entry merges the tab's plot style with the test's general style. A positive size,
        /// thickness or type, or a non-null colour, from the tab style wins; otherwise the test
        /// value is used, so tab DotSize 0 and test DotSize 4 give 4. The first test (for overlays)
        /// or the shown test is marked selected and moved to the front. On OK the list is saved for
        /// the tab and the charts are rebuilt.
        /// </summary>
        private void EditorPlotStyle(object sender, RoutedEventArgs e)
        {
            try
            {
                string param = ((MenuItem)sender).Tag.ToString();
                Test test = GetTest();
                List<Test> tests = ReportDataSource.GetTests();
                List<DialogColorValue> list = new List<DialogColorValue>();
                var firstPlot = true;

                string nameTab = TabTitle;
                foreach (Test t in tests)
                {
                    var plotStyle = CustomTabDefault.GetPlotStyle(t);

                    Classes.PlotStyle overlayPlot = CustomTabDefault.GetJsonPlotStyle(t, param, TabTitle);

                    int dotSize = overlayPlot.DotSize > 0 ? overlayPlot.DotSize : plotStyle.DotSize;
                    int lineThickness = overlayPlot.LineThickness > 0 ? overlayPlot.LineThickness : plotStyle.LineThickness;
                    string plotColor = overlayPlot.PlotColor != null ? overlayPlot.PlotColor : plotStyle.PlotColor;
                    int plotType = overlayPlot.PlotType > 0 ? overlayPlot.PlotType : plotStyle.PlotType;

                    // ColorConverter throws on a colour string it cannot parse; the catch then
                    // logs it and no dialog opens.
                    DialogColorValue legend = new DialogColorValue()
                    {
                        Title = Testi.Color,
                        ColorValue = (Color)ColorConverter.ConvertFromString(plotColor),
                        StringColor = plotColor,
                        DotSize = dotSize,
                        LineTickness = lineThickness,
                        PlotType = plotType,
                        TestName = t.Name,
                        TestCode = t.FolderName,
                        IsSinglePlot = !IsOverlay,
                        IsOverlayPlot = IsOverlay,
                        Param = param,
                    };
                    if (firstPlot && IsOverlay)
                    {
                        legend.IsSelect = true;
                        legend.Param = param;
                        firstPlot = false;
                    }
                    else if (t.FolderName == test.FolderName)
                    {
                        legend.IsSelect = true;
                        legend.Param = param;
                    }
                    else legend.IsSelect = false;
                    list.Add(legend);
                }
                // The selected entry is moved to index 0 of the list handed to the dialog.
                DialogColorValue select = list.Find(x => x.IsSelect);
                list.Remove(select);
                list.Insert(0, select);

                // The dialog is owned by this control's window, and only an OK result saves and
                // refreshes.
                SetColorView setting = new SetColorView(list)
                {
                    Owner = Window.GetWindow(this)
                };

                bool? res = setting.ShowDialog();
                if ((bool)res)
                {
                    CustomTabDefault.SaveSinglePlotStyle(list, TabTitle, IsOverlay);
                    PlotsRefresh();
                }
            }
            catch (Exception ex)
            {
                Log.Wl("CustomChart.EditorPlotStyle", ex);
            }
        }

        /// <summary>
        /// Opens the plot-page editor for the tab that contains this chart. The tab name is the
        /// first TextBlock of the tab header, or "New Tab" when the tab's Tag is "new tab"; the tag
        /// itself is passed on too. Nothing happens when the chart is not inside a RadTabControl.
        /// </summary>
        private void EditorPlot(object sender, RoutedEventArgs e)
        {
            try
            {
                Grid grid = this.ChartGrid;
                var b = VisualTreeHelperExtensions.FindAncestor<RadTabControl>(grid);
                if (b != null)
                {
                    RadTabItem selectedTabItem = (RadTabItem)b.SelectedItem;
                    string tag = selectedTabItem.Tag.ToString();
                    TextBlock textBlock = ((StackPanel)selectedTabItem.Header).Children.OfType<TextBlock>().FirstOrDefault();
                    string tabName = tag == "new tab" ? "New Tab" : textBlock.Text;

                    Test test = GetTest();
                    Configuration configuration = CustomTabDefault.GetConfiguration(test, "");
                    string configurationName = configuration.ConfigurationName;
                    EditorPlotsTab window = new EditorPlotsTab(tabName, configurationName, test, false, tag);
                    window.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                Log.Wl("CustomChart.EditorPlot", ex);
            }
        }


        private void ExportAllToDisk_Click(object sender, RoutedEventArgs e)
        {
            ExportAll(true);
        }

        private void ExportAllToMemory_Click(object sender, RoutedEventArgs e)
        {
            ExportAll(false);
        }

        private void ExportSingleToDisk_Click(object sender, RoutedEventArgs e)
        {
            // Tag holds the chart parameter name set by CreateContextMenu.
            var par = ((MenuItem)sender).Tag.ToString();
            ExportSingle(par, true);
        }

        private void ExportSingleToMemory_Click(object sender, RoutedEventArgs e)
        {
            var par = ((MenuItem)sender).Tag.ToString();
            ExportSingle(par, false);
        }

        /// <summary>
        /// Exports one column, its chart and both TextBlocks, as an image. The elements are
        /// detached from ChartGrid, given white backgrounds and passed to GenericGrid. Their grid
        /// positions are read first and set again before they return to ChartGrid. For disk, an
        /// image already on the clipboard is saved as PNG under a name built from the current test
        /// and the column title. For memory, a confirmation is shown.
        /// </summary>
        private void ExportSingle(string par, bool disk)
        {
            try
            {
                var chart = ChartGrid.ChildrenOfType<RadCartesianChart>().FirstOrDefault(x => x.Name == "Chart_" + par);
                int colNum = Grid.GetColumn(chart);
                TextBlock txt = null;
                TextBlock txt2 = null;
                // In the chart's column, the title is the TextBlock in row 0 and the parameter
                // text is the one in row 2.
                var l = ChartGrid.ChildrenOfType<TextBlock>().ToList().FindAll(x => x.Tag == "tbTitle" || x.Tag == "tbParam");
                foreach (var x in l)
                {
                    if (Grid.GetColumn(x) == colNum && Grid.GetRow(x) == 0)
                    {
                        txt = x;
                    }
                    if (Grid.GetColumn(x) == colNum && Grid.GetRow(x) == 2)
                    {
                        txt2 = x;
                    }
                }

                // Line breaks become spaces; the title text goes into the file name below.
                txt.Text = txt.Text.Replace("\n", " ");
                if (chart != null && txt != null && txt2 != null)
                {
                    int chartRow = Grid.GetRow(chart);
                    int chartCol = Grid.GetColumn(chart);
                    int chartColSpan = Grid.GetColumnSpan(chart);
                    int txtRow = Grid.GetRow(txt);
                    int txtCol = Grid.GetColumn(txt);
                    int txtColSpan = Grid.GetColumnSpan(txt);
                    int txt2Row = Grid.GetRow(txt2);
                    int txt2Col = Grid.GetColumn(txt2);
                    int txt2ColSpan = Grid.GetColumnSpan(txt2);
                    // A WPF element can belong to only one parent panel at a time, so the three
                    // elements are removed before GenericGrid receives them and added back
                    // afterwards.
                    ChartGrid.Children.Remove(chart);
                    ChartGrid.Children.Remove(txt);
                    ChartGrid.Children.Remove(txt2);
                    chart.Background = Brushes.White;
                    txt.Background = Brushes.White;
                    txt2.Background = Brushes.White;
                    GenericGrid item = new GenericGrid(chart, txt, txt2);
                    // The attached row, column and span values read above are applied again before
                    // the elements return to ChartGrid.
                    Grid.SetRow(chart, chartRow);
                    Grid.SetColumn(chart, chartCol);
                    Grid.SetColumnSpan(chart, chartColSpan);
                    Grid.SetRow(txt, txtRow);
                    Grid.SetColumn(txt, txtCol);
                    Grid.SetColumnSpan(txt, txtColSpan);
                    Grid.SetRow(txt2, txt2Row);
                    Grid.SetColumn(txt2, txt2Col);
                    Grid.SetColumnSpan(txt2, txt2ColSpan);
                    ChartGrid.Children.Add(chart);
                    ChartGrid.Children.Add(txt);
                    ChartGrid.Children.Add(txt2);
                    if (disk)
                    {
                        // Disk export saves only when the clipboard holds an image, and the dialog
                        // starts in the site folder.
                        if (System.Windows.Forms.Clipboard.ContainsImage())
                        {
                            SaveFileDialog dialog = new SaveFileDialog();
                            dialog.Filter = "File immagine PNG (*.png)|*.png";
                            dialog.InitialDirectory = ReportDataSource.SiteFolder;
                            string filename = string.Format(CultureInfo.CurrentCulture, "{0}-{1}.png", ReportDataSource.CurrentTest.Name, txt.Text);
                            dialog.FileName = filename;
                            if (dialog.ShowDialog() == true)
                            {
                                System.Drawing.Image image = System.Windows.Forms.Clipboard.GetImage();
                                image.Save(dialog.FileName, System.Drawing.Imaging.ImageFormat.Png);
                                MessageBox.Show(Testi.ImmagineSuDisco, Testi.Done, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                return;
                            }
                        }
                    }
                    else MessageBox.Show(Testi.ImmagineInMemoria, Testi.Done, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            catch (Exception ex)
            {
                Log.Wl("CustomChart.ExportSingle", ex);
            }
        }

        /// <summary>
        /// Exports the whole plot area. The resolution option is clamped to 96 to 600 DPI (1200
        /// gives 600, 72 gives 96) and used for the disk export. For memory, MainGrid's third
        /// child, a Border, is detached, passed to GenericGrid and added back. For disk, the file
        /// is named after the test (or Overlay Plots) and the selected tab's header, and ChartGrid
        /// is rendered to PNG.
        /// </summary>
        private void ExportAll(bool disk)
        {
            try
            {
                int num = ReportDataSource.CurrentOptions.GraphicOptions.ScreenResolution;
                if (num < 96)
                {
                    num = 96;
                }
                if (num > 600)
                {
                    num = 600;
                }
                // White backgrounds and full opacity are set before anything is rendered.
                MainGrid.Background = Brushes.White;
                ChartGrid.Background = Brushes.White;
                ChartGrid.Opacity = 1;

                using (new MemoryStream())
                {
                    if (!disk)
                    {
                        Border child = (Border)MainGrid.Children[2];
                        MainGrid.Children.Remove(child);
                        GenericGrid genericGrid = new GenericGrid(child);
                        MainGrid.Children.Add(child);
                        MessageBox.Show(Testi.ImmagineInMemoria, Testi.Done, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                    else
                    {
                        string selectTabTitle = "";
                        var r = VisualTreeHelperExtensions.FindAncestor<RadTabControl>(ChartGrid);
                        if (r != null)
                        {
                            RadTabItem selectedTabItem = (RadTabItem)r.SelectedItem;
                            var s = (StackPanel)selectedTabItem.Header;
                            selectTabTitle = ((TextBlock)s.Children.OfType<TextBlock>().FirstOrDefault()).Text;
                        }

                        // As in GetTest, a single test is the combo selection when its folder
                        // differs from CurrentTest's.
                        string plotType = "Overlay Plots";
                        if (IsOverlay == false)
                        {
                            var prefFolder = ReportDataSource.CurrentTest.FolderName;
                            var currTestFolder = MainViewModel.CurrentComboSelectedTest.FolderName;
                            Test currTest;
                            if (prefFolder != currTestFolder)
                            {
                                currTest = MainViewModel.CurrentComboSelectedTest;
                            }
                            else
                            {
                                currTest = ReportDataSource.CurrentTest;
                            }

                            plotType = currTest.Name;
                        }

                        Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
                        dialog.Filter = "File immagine PNG (*.png)|*.png";
                        dialog.InitialDirectory = ReportDataSource.SiteFolder;
                        string filename = string.Format(CultureInfo.CurrentCulture, "{0}-{1}.png", plotType, selectTabTitle);
                        dialog.FileName = filename;
                        if (dialog.ShowDialog() == true)
                        {
                            // FileMode.Create overwrites an existing file with the same name.
                            using (var stream_ = new FileStream(dialog.FileName, FileMode.Create))
                            {
                                ChartGrid.ExportToImage(stream_, num, num, new PngBitmapEncoder());
                            }

                            MessageBox.Show(Testi.ImmagineSuDisco, Testi.Done, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Wl("CustomChart.ExportAll", ex);
            }
        }

        /// <summary>
        /// Opens the horizontal range dialog for the clicked chart, after setting SelectTabTitle
        /// from the selected tab. The unit comes from the parameter TextBlock: the part in
        /// brackets, or, when the text has no ] past its first character, [MPa] for E and G and
        /// [kPa] for σ'. chart.Tag, as set by Titles, is passed as mod. An OK result rebuilds the
        /// charts.
        /// </summary>
        private void HorAxisItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                RadTabControl r = VisualTreeHelperExtensions.FindAncestor<RadTabControl>(this);
                int index = r.SelectedIndex;
                RadTabItem tabItem = (RadTabItem)r.Items[index];
                MainViewModel.SelectTabTitle = GetTabTitle(tabItem);
                Test test = ReportDataSource.CurrentTest;
                if (ReportDataSource.CurrentTest != MainViewModel.CurrentComboSelectedTest)
                {
                    test = MainViewModel.CurrentComboSelectedTest;
                }
                if (test == null)
                {
                    test = new Test() { FolderName = "Overlay" };
                }
                string um = "";
                MenuItem selectedMenuItem = (MenuItem)sender;
                string param = selectedMenuItem.Tag.ToString();
                var chart = ChartGrid.ChildrenOfType<RadCartesianChart>().FirstOrDefault(x => x.Name == "Chart_" + param);
                TextBlock textBlock = ChartGrid.ChildrenOfType<TextBlock>().ToList().FirstOrDefault(x => x.Name == "Parametro_" + param);
                try
                {
                    // Example: "Su [kPa]" has [ at index 3 and ] at index 7, so Substring(4, 3)
                    // gives kPa and um becomes [kPa].
                    if (textBlock.Text.IndexOf("]") > 0)
                    {
                        um = textBlock.Text.Substring(textBlock.Text.IndexOf("[") + 1, (textBlock.Text.IndexOf("]") - textBlock.Text.IndexOf("[") - 1));
                        um = "[" + um + "]";
                    }
                    else
                    {
                        switch (textBlock.Text)
                        {
                            case "E":
                                um = "[MPa]";
                                break;
                            case "σ'":
                                um = "[kPa]";
                                break;
                            case "G":
                                um = "[MPa]";
                                break;
                        }
                    }
                }
                catch (Exception)
                {
                    // Substring throws when ] comes before [, and the same symbol table is used
                    // instead.
                    switch (textBlock.Text)
                    {
                        case "E":
                            um = "[MPa]";
                            break;
                        case "σ'":
                            um = "[kPa]";
                            break;
                        case "G":
                            um = "[MPa]";
                            break;
                    }
                }

                string mod = chart.Tag.ToString();
                string nameChart = chart.Name.Replace("Chart_", "");
                ChangeXAxisWindow changeAxis = new ChangeXAxisWindow(chart, mod, IsOverlay, this.Name, um, nameChart);
                changeAxis.Owner = Application.Current.MainWindow;
                changeAxis.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                changeAxis.Title = "Changes parameter viewing range";
                changeAxis.ShowDialog();
                if (changeAxis.DialogResult == true)
                {
                    PlotsRefresh();
                }
            }
            catch (Exception ex)
            {
                Log.Wl("CustomChart.HorAxisItem_Click", ex);
            }
        }

        private string GetTabTitle(RadTabItem tabItem)
        {
            // Tab headers are StackPanels whose first TextBlock is the title; any other header
            // type makes the cast throw.
            return ((StackPanel)tabItem.Header).Children.OfType<TextBlock>().FirstOrDefault().Text;
        }

        /// <summary>
        /// Opens the depth interval dialog for the clicked chart. It passes the settings folder
        /// (the test's, or Overlay), chart.Tag as mod, every chart under this control and
        /// Box.MaxAbs(). Only an OK result rebuilds the charts.
        /// </summary>
        private void VertAxisItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                RadTabControl r = VisualTreeHelperExtensions.FindAncestor<RadTabControl>(this);
                int index = r.SelectedIndex;
                RadTabItem tabItem = (RadTabItem)r.Items[index];
                MainViewModel.SelectTabTitle = GetTabTitle(tabItem);

                Test test = ReportDataSource.CurrentTest;
                if (IsOverlay == true)
                {
                    test = new Test() { FolderName = "Overlay" };
                }
                else
                {
                    if (ReportDataSource.CurrentTest != MainViewModel.CurrentComboSelectedTest)
                    {
                        test = MainViewModel.CurrentComboSelectedTest;
                    }
                    if (test == null)
                    {
                        test = new Test() { FolderName = test.FolderName };
                    }
                }
                MenuItem selectedMenuItem = (MenuItem)sender;
                string param = selectedMenuItem.Tag.ToString();
                var chart = ChartGrid.ChildrenOfType<RadCartesianChart>().FirstOrDefault(x => x.Name == "Chart_" + param);
                var charts = this.ChildrenOfType<RadCartesianChart>();
                string mod = chart.Tag.ToString();
                ChangeAxisWindow changeAxis = new ChangeAxisWindow(chart, test.FolderName, mod, charts, Box.MaxAbs(), IsOverlay, this.Name);
                changeAxis.Owner = Application.Current.MainWindow;
                changeAxis.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                changeAxis.Title = "Select depth interval";
                changeAxis.ShowDialog();
                if (changeAxis.DialogResult != null)
                {
                    if (changeAxis.DialogResult == true)
                    {
                        PlotsRefresh();
                    }
                }

            }
            catch (Exception ex)
            {
                Log.Wl("CustomChart.VertAxisItem_Click", ex);
            }
        }

        /// <summary>
        /// Adjusts the menu just before it opens so that one item of each pair shows. Show Water
        /// Icon appears when the chart's first watermark annotation is hidden, and Hide when it is
        /// visible. Show Elevation appears when ShowAbs is off, and Show Depth when it is on. Items
        /// tagged with a plain chart name match no case and keep their visibility.
        /// </summary>
        private void TabContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            try
            {
                RadTabControl r = VisualTreeHelperExtensions.FindAncestor<RadTabControl>(this);
                int index = r.SelectedIndex;
                RadTabItem tabItem = (RadTabItem)r.Items[index];
                MainViewModel.SelectTabTitle = GetTabTitle(tabItem);

                RadCartesianChart chart = (RadCartesianChart)sender;
                var annotation = chart.Annotations.FirstOrDefault(x => x.Tag != null && x.Tag.ToString() == "watermark");

                ContextMenu menu = chart.ContextMenu;
                bool showAbs = MainViewModel.ShowAbs;
                if (menu != null)
                {
                    for (int i = 0; i < menu.Items.Count; i++)
                    {
                        var item = menu.Items[i];
                        if (item.GetType() == typeof(MenuItem))
                        {
                            var menuItem = (MenuItem)item;
                            if (menuItem.Tag != null)
                            {
                                // show|*|Vs splits into show and Vs, while a plain name stays a
                                // single element.
                                string[] temp = menuItem.Tag.ToString().Split(new string[] { "|*|" }, StringSplitOptions.None);
                                switch (temp[0])
                                {
                                    case "show":
                                        menuItem.Visibility = annotation.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
                                        break;
                                    case "hide":
                                        menuItem.Visibility = annotation.Visibility == Visibility.Visible ? Visibility.Visible : Visibility.Collapsed;
                                        break;
                                    case "elevation":
                                        menuItem.Visibility = showAbs ? Visibility.Collapsed : Visibility.Visible;
                                        break;
                                    case "depth":
                                        menuItem.Visibility = showAbs ? Visibility.Visible : Visibility.Collapsed;
                                        break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Wl("CustomChart.TabContextMenu_ContextMenuOpening", ex);
            }
        }

        private void ShowAbsItem_Click(object sender, RoutedEventArgs e)
        {
            // The elevation item turns ShowAbs on and the depth item turns it off. The choice is
            // saved and all charts are rebuilt, so SetVerticalAxis maps the depths again.
            int id = ((MenuItem)sender).Tag.ToString() == "elevation" ? 1 : 0;
            MainViewModel.ShowAbs = id == 1 ? true : false;
            CustomTabDefault.SaveAbs(id == 1);
            PlotsRefresh();
        }

        /// <summary>
        /// Rebuilds every chart of the selected tab from stored settings. It finds the stored tab
        /// whose TabTitles, stripped of non-alphanumeric characters, equals the selected tab's
        /// Name, and refills GraphsList from its plots. It then drops the other tabs' content,
        /// clears ChartGrid's children and columns, and runs CreateCharts, Titles, CreateBox and
        /// SetMajorStick in that order. Nothing happens outside a RadTabControl.
        /// </summary>
        private void PlotsRefresh()
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                RadTabControl tabControl = VisualTreeHelperExtensions.FindAncestor<RadTabControl>(this);
                if (tabControl != null && tabControl != null)
                {
                    RadTabItem selectedTab = tabControl.SelectedItem as RadTabItem;
                    GraphsList.Clear();
                    Test test = ReportDataSource.CurrentTest;
                    if (IsOverlay == true)
                    {
                        test = new Test() { FolderName = "Overlay" };
                    }
                    else
                    {
                        if (ReportDataSource.CurrentTest != MainViewModel.CurrentComboSelectedTest)
                        {
                            test = MainViewModel.CurrentComboSelectedTest;
                        }
                        if (test == null)
                        {
                            test = new Test() { FolderName = test.FolderName };
                        }
                    }
                    Configuration configuration = CustomTabDefault.GetConfiguration(test, "");
                    // Regex.Replace keeps letters and digits only, so "SBT DMT" becomes SBTDMT to
                    // match a tab named SBTDMT.
                    JsonTab tab = CustomTabDefault.GetCustomPlot(configuration, test).Tests.FirstOrDefault(x => x.ConfigurationName == configuration.ConfigurationName && x.TestName == test.FolderName)
                        .Tabs.FirstOrDefault(x => Regex.Replace(x.TabTitles, "[^a-zA-Z0-9]", "") == selectedTab.Name);
                    foreach (JsonPlot plot in tab.Plots)
                    {
                        string par = plot.PlotParam;
                        // Here Gamma becomes GammaVs when the configuration name contains VS but
                        // not DMT. This is a contains test, whereas CreateCharts compares the name
                        // with VS exactly.
                        if (par == "Gamma" && !ConfigurationName.Contains("DMT") && ConfigurationName.Contains("VS"))
                        {
                            par = "GammaVs";
                        }
                        // Overlays store SBTProfile as Id, with coloured points off. Single tests
                        // get the profile followed by an SBTProfileLegend entry, which
                        // CreateCharts turns into the legend column.
                        if (IsOverlay == true)
                        {
                            GraphList item = new GraphList()
                            {
                                PlotParam = par == "SBTProfile" ? "Id" : par,
                                TabTitle = tab.TabTitles,
                                ColorPoints = (par != "SBTProfile") && plot.ColorPoints,
                                PlotType = plot.PlotType,
                                DotSize = plot.DotSize,
                                LineThickness = plot.LineThickness
                            };
                            GraphsList.Add(item);
                        }
                        else
                        {
                            GraphsList.Add(new GraphList()
                            {
                                PlotParam = par,
                                TabTitle = tab.TabTitles,
                                PlotType = plot.PlotType,
                                DotSize = plot.DotSize,
                                LineThickness = plot.LineThickness
                            });

                            if (par == "SBTProfile")
                            {
                                GraphsList.Add(new GraphList()
                                {
                                    PlotParam = "SBTProfileLegend",
                                    TabTitle = tab.TabTitles,
                                    PlotType = plot.PlotType,
                                    DotSize = plot.DotSize,
                                    LineThickness = plot.LineThickness
                                });
                            }
                        }
                    }

                    MainViewModel.GraphsList = GraphsList;
                    // The content of every other tab is released.
                    foreach (RadTabItem tabItem in tabControl.Items)
                    {
                        if (tabItem != null && tabItem != selectedTab)
                        {
                            tabItem.Content = null;
                        }
                    }

                    // Children and columns are cleared together, because CreateCharts appends new
                    // columns.
                    ChartGrid.Children.Clear();
                    Telerik.Windows.Controls.Map.IListExtensions.RemoveAll(ChartGrid.Children);
                    ChartGrid.ColumnDefinitions.Clear();
                    UpdateLayout();
                    CreateCharts(true);
                    Titles();

                    // The cursor is reset before the final layout, boxes and tick labelling.
                    Mouse.OverrideCursor = null;
                    UpdateLayout();
                    CreateBox();

                    SetMajorStick();
                }
            }
            catch (Exception ex)
            {
                Log.Wl("CustomChart.PlotsRefresh", ex);
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Tag is show|*|name or hide|*|name. Every watermark-tagged annotation of that chart is
        /// shown or hidden. The choice is saved per parameter, for CurrentTest, or for the combo
        /// selection when it is a different object, or for an Overlay test when that selection is
        /// null.
        /// </summary>
        private void ShowWaterItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem selectedMenuItem = (MenuItem)sender;
                string[] temp = selectedMenuItem.Tag.ToString().Split(new string[] { "|*|" }, StringSplitOptions.None);
                string status = temp[0];
                string param = temp[1];
                var chartName = "Chart_" + param;
                var chart = ChartGrid.ChildrenOfType<RadCartesianChart>().FirstOrDefault(x => x.Name == chartName);
                var y = chart.Annotations.Where(x => x.Tag != null && x.Tag.ToString() == "watermark");
                if (y != null)
                {
                    foreach (var annotation in y.ToList())
                    {
                        if (status == "show")
                        {
                            annotation.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            annotation.Visibility = Visibility.Collapsed;
                        }
                    }
                }
                Test test = ReportDataSource.CurrentTest;
                if (ReportDataSource.CurrentTest != MainViewModel.CurrentComboSelectedTest)
                {
                    test = MainViewModel.CurrentComboSelectedTest;
                }
                if (test == null)
                {
                    test = new Test() { FolderName = "Overlay" };
                }
                CustomTabDefault.SaveWater(param, status, test);

            }
            catch (Exception ex)
            {
                Log.Wl("CustomChart.ShowWaterItem_Click", ex);
            }
        }

        /// <summary>
        /// Builds the vertical axis for column cont: logarithmic and titled E with a subscript D in
        /// MPa for SBTChart, linear and titled Depth[m] otherwise. Its name, VAxisChart_cont, is
        /// what VAxis_ActualVisibleRangeChanged parses. The visibility of its pan/zoom bar binds to
        /// element cont of a bool list on the view model. The bar style is applied to every axis
        /// except SBTChart's.
        /// </summary>
        private CartesianAxis CreateVerticalAxis(int cont, string par)
        {
            NumericalAxis verticalAxis = new LinearAxis() { Name = "VAxisChart_" + cont.ToString() };
            try
            {
                if (par == "SBTChart")
                {
                    verticalAxis = new LogarithmicAxis() { Name = "VAxisChart_" + cont.ToString() };
                }
                else verticalAxis = new LinearAxis() { Name = "VAxisChart_" + cont.ToString() };

                verticalAxis.BorderBrush = Brushes.Black;
                verticalAxis.BorderThickness = new Thickness(1);

                AxisTitle axis = new AxisTitle()
                {
                    FontFamily = new FontFamily("Segoe UI"),
                    FontSize = 13,
                    Foreground = Brushes.Black
                };
                TextBlock textBlock = new TextBlock();

                textBlock.FontFamily = new FontFamily("Segoe UI");
                textBlock.FontSize = 13;
                textBlock.Foreground = Brushes.Black;
                if (par != "SBTChart")
                {
                    textBlock.Text = "Depth[m]";
                }
                else
                {
                    Run text1 = new Run("E");
                    Run text2 = new Run("D") { BaselineAlignment = BaselineAlignment.Subscript, FontSize = 9 };
                    Run text3 = new Run(" [MPa]");
                    textBlock.Inlines.Add(text1);
                    textBlock.Inlines.Add(text2);
                    textBlock.Inlines.Add(text3);
                }
                axis.Content = textBlock;
                verticalAxis.Title = axis;

                Binding visBinding = new Binding();
                if ((par == "xSBTProfile" && TabTitle == "SBT DMT") || (par == "xId" && TabTitle == "SBT DMT" && IsOverlay == true))
                {
                    // A list shorter than cont + 1 gets one false element: with 3 elements, cont 3
                    // appends the fourth. This relies on columns being built with cont rising by
                    // one from 0.
                    if (ViewModel.ScrollVertBarVisibleSBTProfile.Count <= cont)
                    {
                        ViewModel.ScrollVertBarVisibleSBTProfile.Add(false);
                    }
                    // The indexer path binds element cont, and the converter turns the flag into a
                    // Visibility value.
                    visBinding = new Binding($"ScrollVertBarVisibleSBTProfile[{cont}]") { Source = ViewModel, Converter = new BoolToVisibilityConverter() };
                }
                else
                {
                    if (ViewModel.ScrollVertBarVisible.Count <= cont)
                    {
                        ViewModel.ScrollVertBarVisible.Add(false);
                    }
                    visBinding = new Binding($"ScrollVertBarVisible[{cont}]") { Source = ViewModel, Converter = new BoolToVisibilityConverter() };
                }
                // Based on the PanZoomBar style from resources, so only the Visibility setter is
                // added.
                Style vabStyle = new Style(typeof(PanZoomBar), (Style)FindResource(typeof(PanZoomBar)));
                vabStyle.Setters.Add(new Setter(VisibilityProperty, visBinding));
                if (par != "SBTChart")
                {
                    verticalAxis.PanZoomBarStyle = vabStyle;
                }
                return verticalAxis;
            }
            catch (Exception ex)
            {
                Log.Wl("CustomChart.CreateVerticalAxis", ex);
                return verticalAxis;
            }
        }


        /// <summary>
        /// Builds the horizontal axis for column cont: logarithmic for Id, SBTProfile and SBTChart,
        /// linear otherwise. It is named HAxisChart_cont for HAxis_ActualVisibleRangeChanged, and
        /// its bar is bound to ScrollHorBarVisible[cont].
        /// </summary>
        private CartesianAxis CreateHorizontalAxis(int cont, string par)
        {
            NumericalAxis horizontalAxis = new LinearAxis() { Name = "HAxisChart_" + cont.ToString() };

            try
            {
                Style style = new Style(typeof(TextBlock));
                style.Setters.Add(new Setter(TextBlock.FontSizeProperty, 5.0));
                horizontalAxis.LabelStyle = style;
                if (par == "Id" || par == "SBTProfile" || par == "SBTChart" || par == "xUd")
                {
                    horizontalAxis = new LogarithmicAxis() { Name = "HAxisChart_" + cont.ToString() };
                }
                else horizontalAxis = new LinearAxis() { Name = "HAxisChart_" + cont.ToString() };
                // Grows the list by one false element when it does not yet cover cont.
                if (ViewModel.ScrollHorBarVisible.Count <= cont)
                {
                    ViewModel.ScrollHorBarVisible.Add(false);
                }
                Binding horBinding = new Binding() { Source = ViewModel, Path = new PropertyPath($"ScrollHorBarVisible[{cont}]"), Converter = new BoolToVisibilityConverter() };
                Style habStyle = new Style(typeof(PanZoomBar), (Style)FindResource(typeof(PanZoomBar)));
                habStyle.Setters.Add(new Setter(VisibilityProperty, horBinding));
                horizontalAxis.PanZoomBarStyle = habStyle;
                return horizontalAxis;
            }
            catch (Exception ex)
            {
                Log.Wl("CustomChart.CreateHorizontalAxis", ex);
                return horizontalAxis;
            }
        }

        private DataTemplate CreateLabelTemplate()
        {
            DataTemplate dataTemplate = new DataTemplate();
            FrameworkElementFactory child = new FrameworkElementFactory(typeof(TextBlock));
            child.SetBinding(
              TextBlock.TextProperty,
              new Binding { Converter = new TickLabelConverter() });
            dataTemplate.VisualTree = child;
            return dataTemplate;
        }

        private void CustomChart_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Builds the interactive charts once; it returns when ChartGrid already has children, as
        /// after a report build or an earlier load. The grid stays hidden while CreateCharts runs.
        /// A continuation on the UI thread then adds boxes, sizes the titles, reveals the grid,
        /// attaches SizeChanged once, sizes the grid and sets tick labelling. Both timers are
        /// created here, and the range handlers need _scrollbarTimer.
        /// </summary>
        private void CustomChart_Loaded(object sender, RoutedEventArgs e)
        {

            try
            {
                if (ChartGrid.Children.Count > 0)
                {
                    return;
                }

                // 100 ms debounce for title recalculation after resizing, started by
                // CustomChart_SizeChanged.
                Timer = new DispatcherTimer();
                Timer.Interval = TimeSpan.FromMilliseconds(100);
                Timer.Tick += new EventHandler(Timer_Tick);

                ChartGrid.Visibility = Visibility.Hidden;
                Mouse.OverrideCursor = Cursors.Wait;
                MainViewModel.TitleFontSize = 0;

                CreateCharts(true);
                ChartGrid.UpdateLayout();

                // Use a delay to ensure the UI updates
                Task.Delay(50).ContinueWith(t =>
                {
                    CreateBox();
                    Titolo.SetFont2(ChartGrid.ActualWidth, ChartGrid.ActualHeight, null, false, IsOverlay);
                    Titles();

                    ChartGrid.Visibility = Visibility.Visible;
                    ChartGrid.UpdateLayout();
                    UpdateLayout();

                    // SizeChanged is attached only after the first build, so resizes during the
                    // initial layout do not call PlotsRefresh.
                    if (!isSizeChangedEventAttached)
                    {
                        SizeChanged += CustomChart_SizeChanged;
                        isSizeChangedEventAttached = true;
                        Mouse.OverrideCursor = null;
                    }

                    Box.SetGridSize(ChartGrid, mBorder);

                    SetMajorStick();

                    Mouse.OverrideCursor = null;
                }, TaskScheduler.FromCurrentSynchronizationContext());
                _scrollbarTimer = new System.Windows.Threading.DispatcherTimer();
                _scrollbarTimer.Interval = System.TimeSpan.FromSeconds(5);
                _scrollbarTimer.Tick += ScrollbarTimer_Tick;
                // The cursor is cleared now and again when the continuation finishes.
                Mouse.OverrideCursor = null;
            }
            catch (Exception ex)
            {
                Log.Wl("CustomChart.CustomChart_Loaded", ex);
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Zoom ranges are fractions of the full axis, so 0 to 1 on both axes shows the whole
        /// chart. A chart name with no match does nothing.
        /// </summary>
        private void ResetZoom_Click(object sender, RoutedEventArgs e)
        {
            MenuItem selectedMenuItem = (MenuItem)sender;
            string param = selectedMenuItem.Tag.ToString();
            var chart = this.ChartGrid.ChildrenOfType<RadCartesianChart>().FirstOrDefault(x => x.Name == "Chart_" + param);
            if (chart != null)
            {
                chart.HorizontalZoomRangeStart = 0;
                chart.HorizontalZoomRangeEnd = 1;
                chart.VerticalZoomRangeStart = 0;
                chart.VerticalZoomRangeEnd = 1;
            }
        }


        /// <summary>
        /// Every resize rebuilds all charts through PlotsRefresh with the grid hidden, then resizes
        /// the grid. It also restarts the 100 ms Timer so the title font is recalculated once
        /// resizing pauses. GraphTitleLineNumberForced and TitleFontSize are reset first so the
        /// titles are laid out anew.
        /// </summary>
        private void CustomChart_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            NewSize = e.NewSize;
            try
            {
                Timer.Stop();
                Timer.Start();
                MainViewModel.GraphTitleLineNumberForced = false;
                ChartGrid.UpdateLayout();
                MainViewModel.TitleFontSize = 0;
                ChartGrid.Visibility = Visibility.Hidden;
                PlotsRefresh();
                ChartGrid.Visibility = Visibility.Visible;
                Box.SetGridSize(ChartGrid, mBorder, IsOverlay);
                Mouse.OverrideCursor = null;
            }
            catch (Exception ex)
            {
                Log.Wl("CustomChart.CustomChart_SizeChanged", ex);
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Set Titles and Size
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Timer_Tick(object sender, EventArgs e)
        {
            // Stopped on the first tick, so each burst of resizes leads to one recalculation.
            Timer.Stop();

            Titolo.SetFont2(ChartGrid.ActualWidth, ChartGrid.ActualHeight, null, false, IsOverlay);
            Titles();

            Mouse.OverrideCursor = null;
        }

        private void ScrollbarTimer_Tick(object sender, EventArgs e)
        {
            // Runs five seconds after the last range change: all bars are hidden, and the timer
            // waits for the next change.
            ShowScrollBar(true);
            _scrollbarTimer.Stop();
        }

        /// <summary>
        /// Parses the column from the axis name (HAxisChart_2 gives 2) and shows that column's
        /// horizontal bar only while the chart is zoomed, that is, at any range other than 0 to 1.
        /// Outside reports the zoom is saved and the boxes redrawn, then the hide timer restarts. A
        /// name without an underscore or without a number stops the handler.
        /// </summary>
        private void HAxis_ActualVisibleRangeChanged(object sender, NumericalRangeChangedEventArgs e)
        {
            try
            {
                var horizontal = (Telerik.Windows.Controls.ChartView.NumericalAxis)sender;
                string name = horizontal.Name;
                if (string.IsNullOrEmpty(name))
                    return;

                string[] t = name.Split('_');
                if (t.Length < 2)
                    return;
                if (!int.TryParse(t[1], out int columnIndex))
                    return;

                var chart = (RadCartesianChart)horizontal.Chart;

                var zoom = chart.HorizontalZoomRangeStart == 0 && chart.HorizontalZoomRangeEnd == 1 ? false : true;
                if (ViewModel.ScrollHorBarVisible[columnIndex] != zoom)
                {
                    ViewModel.ScrollHorBarVisible[columnIndex] = zoom;
                    // The whole list property is announced as changed after the element is set.
                    ViewModel.RaisePropertyChanged(nameof(ViewModel.ScrollHorBarVisible));
                }

                if (IsReport == false)
                {
                    CustomTabDefault.SaveZoom(this, IsOverlay, TabTitle, chart.Name);
                    UpdateLayout();
                    CreateBox();
                }

                _scrollbarTimer.Stop();
                _scrollbarTimer.Start();
            }
            catch (Exception ex)
            {
                Log.Wl("CustomChart.HAxis_ActualVisibleRangeChanged", ex);
            }
        }

        /// <summary>
        /// Sets each chart's horizontal and vertical bar flags from its zoom, or to false when off
        /// is true, as ScrollbarTimer_Tick passes. The chart's position among the grid's
        /// descendants serves as the list index.
        /// </summary>
        private void ShowScrollBar(bool off)
        {
            try
            {
                var lstChart = this.ChartGrid.ChildrenOfType<RadCartesianChart>().ToList();
                for (int i = 0; i < lstChart.Count; i++)
                {
                    var chart = lstChart[i];

                    bool val = chart.HorizontalZoomRangeStart == 0 && chart.HorizontalZoomRangeEnd == 1 ? false : true;
                    if (off)
                    {
                        val = false;
                    }

                    if (ViewModel.ScrollHorBarVisible[i] != val)
                    {
                        ViewModel.ScrollHorBarVisible[i] = val;
                        ViewModel.RaisePropertyChanged(nameof(ViewModel.ScrollHorBarVisible));
                    }

                    val = chart.VerticalZoomRangeStart == 0 && chart.VerticalZoomRangeEnd == 1 ? false : true;
                    if (off)
                    {
                        val = false;
                    }

                    if (chart.Name == "Chart_SBTProfile" && TabTitle == "xSBT DMT"
                        || (chart.Name == "Chart_Id" && IsOverlay == true && TabTitle == "xSBT DMT"))
                    {
                        if (i < ViewModel.ScrollVertBarVisibleSBTProfile.Count && ViewModel.ScrollVertBarVisibleSBTProfile[i] != val)
                        {
                            ViewModel.ScrollVertBarVisibleSBTProfile[i] = val;
                            ViewModel.RaisePropertyChanged(nameof(ViewModel.ScrollVertBarVisibleSBTProfile));
                        }
                    }
                    else if (chart.Name != "Chart_SBTChart" && ViewModel.ScrollVertBarVisible[i] != val)
                    {
                        ViewModel.ScrollVertBarVisible[i] = val;
                        ViewModel.RaisePropertyChanged(nameof(ViewModel.ScrollVertBarVisible));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Wl("CustomChart.ShowScrollBar", ex);
            }
        }

        /// <summary>
        /// Only linear vertical axes take part; logarithmic ones return at once. Each position's
        /// vertical bar flag follows the moved chart's zoom. Outside reports and the titleSize
        /// page, the zoom is saved and the boxes redrawn, then the hide timer restarts.
        /// </summary>
        private void VAxis_ActualVisibleRangeChanged(object sender, NumericalRangeChangedEventArgs e)
        {
            try
            {
                var vertical = (Telerik.Windows.Controls.ChartView.NumericalAxis)sender;
                if (vertical.GetType() == typeof(LinearAxis))
                {
                    var acualMajorStep = ((Telerik.Windows.Controls.ChartView.LinearAxis)vertical).ActualMajorStep;
                }
                else return;

                string name = vertical.Name;
                if (string.IsNullOrEmpty(name))
                    return;

                string[] t = name.Split('_');
                if (t.Length < 2)
                    return;
                if (!int.TryParse(t[1], out int columnIndex))
                    return;

                var verticalChart = (RadCartesianChart)vertical.Chart;

                var lst = this.ChartGrid.ChildrenOfType<RadCartesianChart>().ToList();
                if (lst != null && lst.Count > 0)
                {
                    // Every chart in the grid is given the vertical zoom of the chart that moved,
                    // keeping all depth profiles aligned. The loop skips the SBT chart, which is
                    // not a depth profile.
                    for (int i = 0; i < lst.Count; i++)
                    {
                        if (lst[i].Name == "Chart_SBTChart")
                        {
                            continue;
                        }
                        var horizontal = lst[i];
                        horizontal.VerticalZoomRangeStart = verticalChart.VerticalZoomRangeStart;
                        horizontal.VerticalZoomRangeEnd = verticalChart.VerticalZoomRangeEnd;

                        // Zoomed means any range other than 0 to 1; for example, 0.2 to 0.6 shows
                        // the bar.
                        var zoom = verticalChart.VerticalZoomRangeStart == 0 && verticalChart.VerticalZoomRangeEnd == 1 ? false : true;
                        if (verticalChart.Name == "Chart_SBTProfile" && TabTitle == "xSBT DMT")
                        {
                            if (ViewModel.ScrollVertBarVisibleSBTProfile[i] != zoom)
                            {
                                ViewModel.ScrollVertBarVisibleSBTProfile[i] = zoom;
                                ViewModel.RaisePropertyChanged(nameof(ViewModel.ScrollVertBarVisibleSBTProfile));
                            }
                        }
                        else
                        {
                            if (ViewModel.ScrollVertBarVisible[i] != zoom)
                            {
                                ViewModel.ScrollVertBarVisible[i] = zoom;
                                ViewModel.RaisePropertyChanged(nameof(ViewModel.ScrollVertBarVisible));
                            }
                        }
                    }

                }

                if (IsReport == false && PageName != "titleSize")
                {
                    CustomTabDefault.SaveZoom(this, IsOverlay, TabTitle, verticalChart.Name);
                    UpdateLayout();
                    CreateBox();
                }

                _scrollbarTimer.Stop();
                _scrollbarTimer.Start();
            }
            catch (Exception ex)
            {
                Log.Wl("CustomChart.VAxis_ActualVisibleRangeChanged", ex);
            }
        }

        /// <summary>
        /// Renders MainGrid to PNG into the caller's stream at 150 DPI on both axes.
        /// </summary>
        public void ExportImage(MemoryStream ms)
        {
            MainGrid.ExportToImage(ms, 150, 150, new PngBitmapEncoder());
        }

        /// <summary>
        /// Opens the plot-page editor for the first entry's tab title, with the configuration name,
        /// the shown test and the overlay flag. It does nothing when GraphsList is empty.
        /// </summary>
        private void BtnEditor_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (GraphsList != null && GraphsList.Count > 0)
                {
                    EditorPlotsTab window = new EditorPlotsTab(GraphsList[0].TabTitle, ConfigurationName, GetTest(), IsOverlay, null);
                    window.ShowDialog();
                    var xx = window.IsModified;
                }
            }
            catch (Exception ex)
            {
                Log.Wl("CustomChart.BtnEditor_Click", ex);
            }
        }
    }

}
