/*
 * Builds and drives a tabbed page of Telerik cartesian charts for the selected test. On each
 * LoadGraphMessage, every graph page gets a tab whose Grid is laid out empty, and the tab is
 * filled with charts only when it is first selected. Charts of types 0 and 1 are paired with a
 * mirror chart plotted against absolute elevation, and ShowZabs bindings decide which chart of the
 * pair is visible. Zoom, pan and axis-range changes are written to the view model's GraphOptions,
 * per page for the vertical axis and per box for the horizontal axis, copied to sibling charts,
 * and reapplied when a page's first chart loads. The view model's IsLoading flag is the shared
 * guard that stops programmatic zoom and pan updates from being stored as user changes, and two
 * one-shot timers clear it and hide the pan/zoom scroll bar.
 */
using Sdmt.BusinessObjects;
using Sdmt.Classes;
using Sdmt.Model;
using Sdmt.Properties;
using Sdmt.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Timers;
using Telerik.Charting;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ChartView;
using Telerik.Windows.Media.Imaging;
using System.Windows.Media.Imaging;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using ExtensionMethods;
using static ExtensionMethods.MyExtensions;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using Path = System.Windows.Shapes.Path;

namespace Sdmt
{
    /// <summary>
    /// Interaction logic for GraphsView.xaml
    /// </summary>
    public partial class GraphsView : GraphsViewBase
    {
        /// <summary>
        /// Null whenever DataContext is not a GraphsViewModel. Most handlers dereference it without
        /// a check, so they expect the view model to be set before any chart exists.
        /// </summary>
        private GraphsViewModel ViewModel => DataContext as GraphsViewModel;
        /// <summary>
        /// One-shot one-second timer. ChartLoaded restarts it, and its Elapsed handler clears
        /// ViewModel.IsLoading, so zoom and pan events raised while a freshly loaded page settles
        /// are ignored for about a second. With AutoReset false it fires once per Start.
        /// </summary>
        private System.Timers.Timer IsLoadingTimer = new System.Timers.Timer(1000) { AutoReset = false };
        /// <summary>
        /// One-shot ten-second timer that hides the pan/zoom scroll bar after the last zoom, pan or
        /// double-click; every such interaction restarts it through ResetScrollBarTimer.
        /// </summary>
        private System.Timers.Timer ScrollBarTimer = new System.Timers.Timer(10000) { AutoReset = false };
        /// <summary>
        /// Name of the tab holding the page whose first chart loaded most recently, set in
        /// ChartLoaded. The reset, context-menu and option lookups use it as the page key into
        /// GraphOptions.
        /// </summary>
        private string tabName = string.Empty;
        /// <summary>
        /// Title of the last selected page, set on tab selection and read only to build the default
        /// PNG file name when a whole page is exported.
        /// </summary>
        private string tabTitle = string.Empty;
        /// <summary>
        /// Binding from ViewModel.ScrollBarVisible through BoolToVisibilityConverter. It is rebuilt
        /// on every LoadGraphs and placed in ScrollBarStyle, so every chart's PanZoomBar follows
        /// the one flag.
        /// </summary>
        private Binding ScrollBarBinding;
        /// <summary>
        /// Marker styles built in InitGraphics. The Dots styles are 4 by 4 and mark measured values
        /// on top of line plots; the Points styles are 8 by 8 and are used for series drawn as
        /// points only.
        /// </summary>
        private Style BlackDots;
        private Style RedDots;
        private Style BlackPoints;
        private Style RedPoints;

        /// <summary>
        /// Sets the wait cursor until Loaded, builds the shared styles before InitializeComponent,
        /// then wires the messenger and both timers. The cursor is restored in GraphsView_Loaded.
        /// </summary>
        public GraphsView()
        {
            System.Windows.Input.Mouse.OverrideCursor = Cursors.Wait;
            // Grafiche

            this.InitGraphics();
            InitializeComponent();

            // The worker thread only tests ReportDataSource.FScale and then marshals the
            // construction to the UI thread with Dispatcher.Invoke. The constructor itself runs on
            // that UI thread, so the invoked code cannot run until the constructor has returned
            // and the dispatcher is free. FScale may therefore still be null right after
            // construction, and the worker stays blocked until then.
            Thread oThread = new Thread(() =>
            {
                if (ReportDataSource.FScale == null)
                    Application.Current.Dispatcher.Invoke(() => ReportDataSource.FScale = new FScaleEvaluation(""));
            });
            oThread.Start();

            // Every LoadGraphMessage sent through the default Messenger rebuilds all tabs through
            // LoadGraphs. This includes the messages this view sends itself after an axis change
            // or a zoom reset. The registration is keyed on this instance as recipient.
            Messenger.Default.Register<LoadGraphMessage>(this, (action) => LoadGraphs(action));

            // Removing the handler before adding it keeps exactly one subscription even if this
            // wiring ran twice; on a fresh timer the removal does nothing. System.Timers.Timer
            // raises Elapsed on a thread-pool thread, which is why both handlers marshal their
            // work to the dispatcher.
            ScrollBarTimer.Elapsed -= new ElapsedEventHandler(HideScrollBar);
            ScrollBarTimer.Elapsed += new ElapsedEventHandler(HideScrollBar);

            IsLoadingTimer.Elapsed -= new ElapsedEventHandler(IsLoadingOff);
            IsLoadingTimer.Elapsed += new ElapsedEventHandler(IsLoadingOff);

            // Loaded only restores the normal cursor once the control is in the visual tree.
            Loaded += GraphsView_Loaded;

        }

        private void GraphsView_Loaded(object sender, RoutedEventArgs e)
        {
            System.Windows.Input.Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Restarts the countdown from zero. Stopping an enabled timer first means repeated calls
        /// push the IsLoading reset further out instead of letting an earlier countdown finish.
        /// </summary>
        protected void ResetIsLoadingTimer()
        {
            if (IsLoadingTimer.Enabled) IsLoadingTimer.Stop();
            IsLoadingTimer.Start();
        }
        /// <summary>
        /// Countdown scaduto, viene disattivato lo stato di caricamento.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void IsLoadingOff(object sender, ElapsedEventArgs e)
        {
            // Runs on a thread-pool thread. The timer is stopped explicitly, then the flag is
            // cleared synchronously through Dispatcher.Invoke, so the view model property changes
            // on the UI thread that the chart handlers read it from.
            IsLoadingTimer.Stop();
            Application.Current.Dispatcher.Invoke(() => IsLoadingFalse());
        }

        private void IsLoadingFalse()
        {
            // Skips the write when IsLoading is already false, so an extra tick changes nothing.
            if (ViewModel != null && ViewModel.IsLoading) ViewModel.IsLoading = false;
        }

        /// <summary>
        /// Same restart pattern as ResetIsLoadingTimer: each zoom, pan or double-click gives the
        /// scroll bar a fresh ten seconds.
        /// </summary>
        protected void ResetScrollBarTimer()
        {
            if (ScrollBarTimer.Enabled) ScrollBarTimer.Stop();
            ScrollBarTimer.Start();
        }
        /// <summary>
        /// Countdown scaduto, la scrollbar viene nascosta.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void HideScrollBar(object sender, ElapsedEventArgs e)
        {
            // Elapsed comes from a pool thread, so the visibility flag is cleared on the UI
            // thread. ScrollBarBinding then collapses the PanZoomBar on every chart at once.
            ScrollBarTimer.Stop();
            Application.Current.Dispatcher.Invoke(() => ScrollBarVisibleFalse());
        }

        private void ScrollBarVisibleFalse()
        {
            if (ViewModel != null) ViewModel.ScrollBarVisible = false;
        }


        /// <summary>
        /// Double-click handler on type-0 charts. A hidden scroll bar is shown and its ten-second
        /// countdown restarted. When the bar is already visible, only a double-click whose original
        /// source is exactly a Canvas hides it at once and stops the timer; double-clicks that land
        /// on other chart parts leave it shown.
        /// </summary>
        private void ScrollbarToggle(object sender, MouseButtonEventArgs e)
        {
            if (!ViewModel.ScrollBarVisible)
            {
                ViewModel.ScrollBarVisible = true;
                ResetScrollBarTimer();
                return;
            }
            if (e.OriginalSource.GetType() == typeof(Canvas))
            {
                ScrollBarTimer.Stop();
                ViewModel.ScrollBarVisible = false;
            }
        }

        /// <summary>
        /// Records and propagates a user zoom. Events are ignored while IsLoading is true, which is
        /// how the propagation loops below, ApplyZoom and RedrawCharts keep their own zoom changes
        /// out of the stored options. A width change is stored per box and copied to the chart's
        /// mirror; a height change is stored per page and copied to every type 0 or 1 chart whose
        /// vertical axis has the same orientation.
        /// </summary>
        protected void ZoomChanged(object sender, ChartZoomChangedEventArgs e)
        {
            if (e != null)
            {
                if (!ViewModel.IsLoading)
                {
                    // Rounding to three decimals keeps floating-point noise, such as 1.0000001
                    // against 1.0, from showing the scroll bar. The width and height tests further
                    // down compare the unrounded values.
                    if (Math.Round(e.NewZoom.Height, 3) != Math.Round(e.PreviousZoom.Height, 3) || Math.Round(e.NewZoom.Width, 3) != Math.Round(e.PreviousZoom.Width, 3))
                    {
                        ViewModel.ScrollBarVisible = true;
                        ResetScrollBarTimer();
                    }

                    // Exact type test, so only a RadCartesianChart itself is handled and a derived
                    // chart type is not.
                    if (sender != null && sender.GetType() == typeof(RadCartesianChart))
                    {
                        RadCartesianChart chart = (RadCartesianChart)sender;
                        Grid graphGrid = GetPageGrid(chart);
                        string tabName = GetTabName(chart);

                        if (e.NewZoom.Width != e.PreviousZoom.Width)
                        {
                            NumericalAxis HorAxis = (NumericalAxis)chart.HorizontalAxis;
                            // Converts the zoom window from fractions of the axis into axis
                            // values. Example: an actual range of 0 to 20 with
                            // HorizontalZoomRangeStart 0.25 and HorizontalZoomRangeEnd 0.5 gives
                            // StartV 5 and EndV 10. These values are stored so the window can be
                            // rebuilt after a reload; ApplyZoom performs the reverse conversion.
                            double StartV = HorAxis.ActualRange.Minimum + (HorAxis.ActualRange.Maximum - HorAxis.ActualRange.Minimum) * chart.HorizontalZoomRangeStart;
                            double EndV = HorAxis.ActualRange.Minimum + (HorAxis.ActualRange.Maximum - HorAxis.ActualRange.Minimum) * chart.HorizontalZoomRangeEnd;
                            // The horizontal window is keyed by test code, tab name and the
                            // chart's Name exactly as it stands.
                            ViewModel.GraphOptions.SetBoxOptionsZoomRange(ViewModel.GraphTestCode, tabName, ((RadCartesianChart)sender).Name, StartV, EndV);
                            ViewModel.IsDirty = true;

                            // IsLoading is raised for the loop so that the Zoom assignments below,
                            // which raise ZoomChanged on the sibling charts, return early. The old
                            // value is restored afterwards rather than forced to false, so a page
                            // that is still loading stays guarded.
                            bool oldIsLoading = ViewModel.IsLoading;
                            ViewModel.IsLoading = true;

                            foreach (RadCartesianChart c in MyExtensions.FindVisualChildren<RadCartesianChart>(graphGrid))
                            {
                                if (c.Tag.GetType() == typeof(ChartTag))
                                {
                                    if (((ChartTag)c.Tag).GraphType == 0 || ((ChartTag)c.Tag).GraphType == 1)
                                    {
                                        // Trimming underscores makes a chart and its mirror, named
                                        // Id and Id followed by an underscore, compare equal.
                                        // Horizontal zoom is therefore shared only within that
                                        // pair, and each sibling keeps its own zoom height.
                                        if (c.Name.Trim(new char[] { '_' }) == chart.Name.Trim(new char[] { '_' }))
                                        {
                                            Size s = new(e.NewZoom.Width, c.Zoom.Height);
                                            c.Zoom = s;
                                        }
                                    }
                                }
                            }

                            ViewModel.IsLoading = oldIsLoading;
                        }
                        if (e.NewZoom.Height != e.PreviousZoom.Height)
                        {
                            NumericalAxis VertAxis = (NumericalAxis)chart.VerticalAxis;
                            double StartV = VertAxis.ActualRange.Minimum + (VertAxis.ActualRange.Maximum - VertAxis.ActualRange.Minimum) * chart.VerticalZoomRangeStart;
                            double EndV = VertAxis.ActualRange.Minimum + (VertAxis.ActualRange.Maximum - VertAxis.ActualRange.Minimum) * chart.VerticalZoomRangeEnd;
                            // The tag's AbsAxis decides which stored range is written: the
                            // absolute-elevation range for mirror charts and the relative depth
                            // range otherwise. Example: an actual range of 0 to 30 with
                            // VerticalZoomRangeStart 0.1 and VerticalZoomRangeEnd 0.4 gives StartV
                            // 3 and EndV 12.
                            if (((ChartTag)chart.Tag).AbsAxis)
                            {
                                ViewModel.GraphOptions.SetPageOptionsAbsZoomRange(ViewModel.GraphTestCode, tabName, StartV, EndV);
                            }
                            else
                            {
                                ViewModel.GraphOptions.SetPageOptionsZoomRange(ViewModel.GraphTestCode, tabName, StartV, EndV);
                            }
                            ViewModel.IsDirty = true;

                            bool oldIsLoading = ViewModel.IsLoading;
                            ViewModel.IsLoading = true;

                            foreach (RadCartesianChart c in MyExtensions.FindVisualChildren<RadCartesianChart>(graphGrid))
                            {
                                if (c.Tag.GetType() == typeof(ChartTag))
                                {
                                    if (((ChartTag)c.Tag).GraphType == 0 || ((ChartTag)c.Tag).GraphType == 1)
                                    {
                                        // Matching IsInverse groups the page's charts by vertical
                                        // orientation. CreateAxes never inverts an absolute-scale
                                        // axis, so when the relative axes are inverted this
                                        // separates relative charts from their mirrors and keeps
                                        // depth zoom apart from elevation zoom.
                                        if (((LineAxis)c.VerticalAxis).IsInverse == ((LineAxis)chart.VerticalAxis).IsInverse)
                                        {
                                            Size s = new(c.Zoom.Width, e.NewZoom.Height);
                                            c.Zoom = s;
                                        }
                                    }
                                }
                            }

                            ViewModel.IsLoading = oldIsLoading;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pan counterpart of ZoomChanged, with the same IsLoading guard and the same storage. A
        /// horizontal pan moves the stored horizontal window for the box and for the chart's
        /// mirror. A vertical pan moves the page's vertical window for all charts with the same
        /// vertical orientation. Panning restarts the scroll bar countdown but does not show a
        /// hidden bar.
        /// </summary>
        protected void PanOffsetChanged(object sender, ChartPanOffsetChangedEventArgs e)
        {
            if (e != null)
            {
                if (!ViewModel.IsLoading)
                {
                    if (Math.Round(e.NewPanOffset.X, 3) != Math.Round(e.PreviousPanOffset.X, 3) || Math.Round(e.NewPanOffset.Y, 3) != Math.Round(e.PreviousPanOffset.Y, 3))
                    {
                        ResetScrollBarTimer();
                    }

                    if (sender != null && sender.GetType() == typeof(RadCartesianChart))
                    {
                        RadCartesianChart chart = (RadCartesianChart)sender;
                        Grid graphGrid = GetPageGrid(chart);
                        string tabName = GetTabName(chart);

                        if (e.NewPanOffset.X != e.PreviousPanOffset.X)
                        {
                            NumericalAxis HorAxis = (NumericalAxis)chart.HorizontalAxis;
                            // Panning keeps the zoom size and moves the window, so the same
                            // fraction-to-value conversion yields the new bounds. With a range of
                            // 0 to 20 and a window moved from 0.25–0.5 to 0.5–0.75, the stored
                            // values change from 5–10 to 10–15.
                            double StartV = HorAxis.ActualRange.Minimum + (HorAxis.ActualRange.Maximum - HorAxis.ActualRange.Minimum) * chart.HorizontalZoomRangeStart;
                            double EndV = HorAxis.ActualRange.Minimum + (HorAxis.ActualRange.Maximum - HorAxis.ActualRange.Minimum) * chart.HorizontalZoomRangeEnd;
                            ViewModel.GraphOptions.SetBoxOptionsZoomRange(ViewModel.GraphTestCode, tabName, ((RadCartesianChart)sender).Name, StartV, EndV);
                            ViewModel.IsDirty = true;

                            bool oldIsLoading = ViewModel.IsLoading;
                            ViewModel.IsLoading = true;

                            foreach (RadCartesianChart c in MyExtensions.FindVisualChildren<RadCartesianChart>(graphGrid))
                            {
                                if (c.Tag.GetType() == typeof(ChartTag))
                                {
                                    if (((ChartTag)c.Tag).GraphType == 0 || ((ChartTag)c.Tag).GraphType == 1)
                                    {
                                        if (c.Name.Trim(new char[] { '_' }) == chart.Name.Trim(new char[] { '_' }))
                                        {
                                            // Only X is taken from the event; each sibling keeps
                                            // its own Y offset, and both are rounded to three
                                            // decimals.
                                            Point p = new(Math.Round(e.NewPanOffset.X, 3), Math.Round(c.PanOffset.Y, 3));
                                            c.PanOffset = p;
                                        }
                                    }
                                }
                            }

                            ViewModel.IsLoading = oldIsLoading;
                        }
                        // Unlike the horizontal test above, this one compares rounded offsets, so
                        // jitter below 0.001 does not rewrite the page range.
                        if (Math.Round(e.NewPanOffset.Y, 3) != Math.Round(e.PreviousPanOffset.Y, 3))
                        {
                            NumericalAxis VertAxis = (NumericalAxis)chart.VerticalAxis;
                            double StartV = VertAxis.ActualRange.Minimum + (VertAxis.ActualRange.Maximum - VertAxis.ActualRange.Minimum) * chart.VerticalZoomRangeStart;
                            double EndV = VertAxis.ActualRange.Minimum + (VertAxis.ActualRange.Maximum - VertAxis.ActualRange.Minimum) * chart.VerticalZoomRangeEnd;
                            // Here the choice between absolute and relative storage follows the
                            // view model's ShowZabs flag, whereas ZoomChanged uses the chart's
                            // tag.
                            if (ViewModel.ShowZabs)
                            {
                                ViewModel.GraphOptions.SetPageOptionsAbsZoomRange(ViewModel.GraphTestCode, tabName, StartV, EndV);
                            }
                            else
                            {
                                ViewModel.GraphOptions.SetPageOptionsZoomRange(ViewModel.GraphTestCode, tabName, StartV, EndV);
                            }
                            ViewModel.IsDirty = true;

                            bool oldIsLoading = ViewModel.IsLoading;
                            ViewModel.IsLoading = true;

                            foreach (RadCartesianChart c in MyExtensions.FindVisualChildren<RadCartesianChart>(graphGrid))
                            {
                                if (c.Tag.GetType() == typeof(ChartTag))
                                {
                                    if (((ChartTag)c.Tag).GraphType == 0 || ((ChartTag)c.Tag).GraphType == 1)
                                    {
                                        if (((LineAxis)c.VerticalAxis).IsInverse == ((LineAxis)chart.VerticalAxis).IsInverse)
                                        {
                                            Point p = new(Math.Round(c.PanOffset.X, 3), Math.Round(e.NewPanOffset.Y, 3));
                                            c.PanOffset = p;
                                        }
                                    }
                                }
                            }

                            ViewModel.IsLoading = oldIsLoading;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Right-click handler on a linear vertical axis. Marking the event handled stops it from
        /// bubbling up to the chart's own handlers.
        /// </summary>
        private void ChangeVerticalAxis(object sender, MouseButtonEventArgs e)
        {
            if (sender != null && e != null)
            {
                ChangeVerticalAxisContent(sender);
                e.Handled = true;
            }
        }


        /// <summary>
        /// Opens the vertical range dialog for the axis, fills it from the page options or from the
        /// axis's actual range, and on confirmation writes both the relative and the absolute range
        /// for the page. Relative depth and absolute elevation are linked by elevation = the
        /// current test's Zabs minus depth, so setting one side also derives the other. A confirmed
        /// change clears the vertical zoom and, when the flag is set, ends with a LoadGraphMessage.
        /// </summary>
        private void ChangeVerticalAxisContent(object sender)
        {
            NumericalAxis axis = (NumericalAxis)sender;
            RadCartesianChart chart = (RadCartesianChart)axis.Chart;
            string tabName = GetTabName(chart);

            // serve per il caso in cui sia stato chiamato dalla finestra
            ChartTag tag = chart.Tag.GetType() == typeof(ChartTag) ? (ChartTag)chart.Tag : new ChartTag(0, false);

            // These hold the values the dialog was opened with, so a confirmation that leaves them
            // unchanged can be recognised and skipped.
            double? absMinZ = null, absMaxZ = null;
            // Elevation of the test's origin. Relative depth d maps to elevation AssZ - d; for
            // example, AssZ 100 and depth 12 give 88.
            double AssZ = ReportDataSource.CurrentTest.Zabs;

            GraphPageOption pageOption = ViewModel.GraphOptions.GetPageOption(ViewModel.GraphTestCode, tabName);

            DialogAxisValues Dialog = new DialogAxisValues
            {
                Title = Testi.ChangeVerticalAxis,
            };

            // A chart and its mirror share one definition, so the trailing underscore is trimmed
            // before the lookup. A missing definition only leaves the dialog's graph title unset.
            GraphDefinition gDef = ViewModel.BoxDefinitions.GraphDefinitions.Find(x => x.Id == chart.Name.Trim(new char[] { '_' }));
            if (gDef != null && gDef.UnicodeTitle != null)
            {
                Dialog.TitleGraph = gDef.UnicodeTitle;
            }

            if (pageOption != null)
            {
                if (tag.AbsAxis)
                {
                    Dialog.AbsAxis = true;
                    Dialog.MinValue = absMinZ = pageOption.VAxisAbsMin.HasValue ? pageOption.VAxisAbsMax : axis.ActualRange.Maximum;
                    Dialog.MaxValue = absMaxZ = pageOption.VAxisAbsMax.HasValue ? pageOption.VAxisAbsMin : axis.ActualRange.Minimum;
                    // The defaults convert the stored relative defaults into elevations. Example:
                    // AssZ 100 with VAxisMinDefault 0 and VAxisMaxDefault 30 gives 100 and 70, so
                    // on an absolute axis the dialog's minimum default is the higher elevation.
                    Dialog.MinAbsValueDefault = Dialog.MinValueDefault = pageOption.VAxisMinDefault.HasValue ? AssZ - pageOption.VAxisMinDefault : axis.ActualRange.Maximum;
                    Dialog.MaxAbsValueDefault = Dialog.MaxValueDefault = pageOption.VAxisMaxDefault.HasValue ? AssZ - pageOption.VAxisMaxDefault : axis.ActualRange.Minimum;
                }
                else
                {
                    Dialog.AbsAxis = false;
                    // For a relative axis, stored bounds take priority, and missing ones fall back
                    // to the axis's current actual range.
                    Dialog.MinValue = absMinZ = pageOption.VAxisMin ?? axis.ActualRange.Minimum;
                    Dialog.MaxValue = absMaxZ = pageOption.VAxisMax ?? axis.ActualRange.Maximum;
                    Dialog.MinValueDefault = pageOption.VAxisMinDefault ?? axis.ActualRange.Minimum;
                    Dialog.MaxValueDefault = pageOption.VAxisMaxDefault ?? axis.ActualRange.Maximum;
                }
            }
            else
            {
                // Without page options the dialog starts from the actual range. On an absolute
                // axis the values are taken crosswise: Maximum goes into MinValue and Minimum into
                // MaxValue, the same order the absolute branch above uses.
                ValueRange<double> ranges = axis.ActualRange;
                if (tag.AbsAxis)
                {
                    Dialog.AbsAxis = true;
                    Dialog.MinValueDefault = Dialog.MinAbsValueDefault = axis.ActualRange.Maximum;
                    Dialog.MinValue = Dialog.MinAbsValueDefault;
                    Dialog.MaxValueDefault = Dialog.MaxAbsValueDefault = axis.ActualRange.Minimum;
                    Dialog.MaxValue = Dialog.MaxAbsValueDefault;
                }
                else
                {
                    Dialog.AbsAxis = false;
                    Dialog.MinAbsValueDefault = Dialog.MinValueDefault = axis.ActualRange.Minimum;
                    Dialog.MinValue = Dialog.MinValueDefault;
                    Dialog.MaxAbsValueDefault = Dialog.MaxValueDefault = axis.ActualRange.Maximum;
                    Dialog.MaxValue = Dialog.MaxValueDefault;
                }
            }
            ValueRange<double> ActualRange = axis.ActualRange;
            // ActualMin and ActualMax tell the dialog which range the axis currently shows,
            // whether or not options exist.
            Dialog.ActualMin = axis.ActualRange.Minimum;
            Dialog.ActualMax = axis.ActualRange.Maximum;
            ChangeVAxisView dialogView = new ChangeVAxisView(Dialog);
            // ShowDialog returns a nullable bool whose Value is read directly, so only a true
            // result applies changes.
            if (dialogView.ShowDialog().Value)
            {
                // Nothing is saved when there are no page options and the dialog returned neither
                // bound.
                if (pageOption != null || Dialog.MinValue != null || Dialog.MaxValue != null)
                {
                    // With existing options, only bounds that differ from the opened values are
                    // saved; when no options exist yet, the new ones are always saved.
                    if (pageOption == null || Dialog.MinValue != absMinZ || Dialog.MaxValue != absMaxZ)
                    {
                        bool NegRefImpossibile = false;
                        Grid graphGrid = GetPageGrid(chart);
                        // A new range makes the old zoom window meaningless, so the chart's
                        // vertical zoom goes back to the full span and the stored windows are
                        // cleared below.
                        chart.VerticalZoomRangeStart = 0d;
                        chart.VerticalZoomRangeEnd = 1d;
                        if (tag.AbsAxis)
                        {
                            // The absolute range is stored first, then converted into relative
                            // depths for the relative range. Example: AssZ 100, MinValue 90 and
                            // MaxValue 70 give NewMinRef 10 and NewMaxRef 30. Both stored zoom
                            // windows are cleared through the overloads that take no range.
                            ViewModel.GraphOptions.SetPageOptionsAbsAxis(ViewModel.GraphTestCode, tabName, Dialog.MaxValue, Dialog.MinValue, Dialog.MinAbsValueDefault, Dialog.MaxAbsValueDefault);
                            ViewModel.GraphOptions.SetPageOptionsAbsZoomRange(ViewModel.GraphTestCode, tabName);
                            double? NewMaxRef = AssZ - Dialog.MaxValue;
                            double? NewMinRef = AssZ - Dialog.MinValue;
                            double? NewMaxRefDefault = AssZ - Dialog.MaxValueDefault;
                            double? NewMinRefDefault = AssZ - Dialog.MinValueDefault;
                            ViewModel.GraphOptions.SetPageOptionsAxis(ViewModel.GraphTestCode, tabName, NewMinRef, NewMaxRef, NewMinRefDefault, NewMaxRefDefault);
                            ViewModel.GraphOptions.SetPageOptionsZoomRange(ViewModel.GraphTestCode, tabName);
                            // After storing, the dialog's MinValue and MaxValue are exchanged
                            // before they reach the axis Minimum and Maximum below. With 90 and
                            // 70, the axis gets Minimum 70 and Maximum 90.
                            double? wMaxRef = Dialog.MaxValue;
                            Dialog.MaxValue = Dialog.MinValue;
                            Dialog.MinValue = wMaxRef;
                            NegRefImpossibile = true;
                        }
                        else
                        {
                            // For a relative axis the depths are stored as given and mirrored into
                            // elevations. Example: AssZ 100 with MinValue 5 and MaxValue 25 gives
                            // an absolute range of 75 to 95.
                            ViewModel.GraphOptions.SetPageOptionsAxis(ViewModel.GraphTestCode, tabName, Dialog.MinValue, Dialog.MaxValue, Dialog.MinValueDefault, Dialog.MaxValueDefault);
                            ViewModel.GraphOptions.SetPageOptionsZoomRange(ViewModel.GraphTestCode, tabName);
                            double? NewMax = AssZ - Dialog.MinValue;
                            double? NewMin = AssZ - Dialog.MaxValue;
                            ViewModel.GraphOptions.SetPageOptionsAbsAxis(ViewModel.GraphTestCode, tabName, NewMin, NewMax, Dialog.MinAbsValueDefault, Dialog.MaxAbsValueDefault);
                            ViewModel.GraphOptions.SetPageOptionsAbsZoomRange(ViewModel.GraphTestCode, tabName);
                            NegRefImpossibile = true;
                        }

                        ViewModel.IsDirty = true;
                        if (Dialog.MinValue != null)
                        {
                            // TickOrigin is rounded up so that ticks start on a whole value at or
                            // above the new minimum; a minimum of 2.3, for example, gives a tick
                            // origin of 3.
                            axis.Minimum = (double)Dialog.MinValue;
                            if (axis.GetType() == typeof(LinearAxis))
                            {
                                ((LinearAxis)axis).TickOrigin = (decimal)Math.Ceiling(axis.Minimum);
                            }
                        }
                        else
                        {
                            // A cleared bound becomes negative infinity on the axis, and if the
                            // bound was finite the flag forces a rebuild of the page.
                            if (!Double.IsNegativeInfinity(axis.Minimum))
                            {
                                axis.Minimum = Double.NegativeInfinity;
                                NegRefImpossibile = true;
                            }
                        }
                        if (Dialog.MaxValue != null)
                        {
                            axis.Maximum = (double)Dialog.MaxValue;
                        }
                        else
                        {
                            if (!Double.IsPositiveInfinity(axis.Maximum))
                            {
                                axis.Maximum = Double.PositiveInfinity;
                                NegRefImpossibile = true;
                            }
                        }
                        // When the flag is set, a LoadGraphMessage carrying the test code makes
                        // LoadGraphs rebuild all tabs, so every chart is recreated from the
                        // options just stored.
                        if (NegRefImpossibile)
                        {
                            LoadGraphMessage graphMessage = new LoadGraphMessage();
                            graphMessage.Content = ViewModel.GraphTestCode;
                            Messenger.Default.Send(graphMessage);
                        }
                        else
                        { //Salvataggio Opzioni OK
                          //applico il cambiamento anche agli altri assi verticali che sono lo/stesso grafico e dello strso tipo di valore (abs/relativo)
                            bool oldIsLoading = ViewModel.IsLoading;
                            ViewModel.IsLoading = true;

                            // Resets the vertical zoom of every type 0 or 1 chart with the same
                            // AbsAxis and copies the new bounds onto it. The cast expects those
                            // vertical axes to be LinearAxis.
                            foreach (RadCartesianChart c in MyExtensions.FindVisualChildren<RadCartesianChart>(graphGrid))
                            {
                                if (c.Tag.GetType() == typeof(ChartTag) && ((ChartTag)c.Tag).AbsAxis == tag.AbsAxis)
                                {
                                    if (((ChartTag)c.Tag).GraphType == 0 || ((ChartTag)c.Tag).GraphType == 1)
                                    {
                                        c.VerticalZoomRangeStart = 0;
                                        c.VerticalZoomRangeEnd = 1;
                                        LinearAxis axis2 = (LinearAxis)c.VerticalAxis;
                                        axis2.Minimum = axis.Minimum;
                                        axis2.Maximum = axis.Maximum;
                                    }
                                }
                            }

                            ViewModel.IsLoading = oldIsLoading;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Public right-click handler on the horizontal axes of type 0 and 1 charts. It defers to
        /// ChangeHorizontalAxisContent and marks the event handled.
        /// </summary>
        public void ChangeHorizontalAxis(object sender, MouseButtonEventArgs e)
        {
            if (sender != null && e != null)
            {
                ChangeHorizontalAxisContent(sender);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Horizontal counterpart of the vertical dialog. Horizontal ranges are stored per box,
        /// keyed by the definition Id with underscores trimmed, so a chart and its mirror share one
        /// entry. The unit and number of decimals come from the graph definition for the dialog's
        /// display.
        /// </summary>
        private void ChangeHorizontalAxisContent(object sender)
        {
            NumericalAxis axis = (NumericalAxis)sender;
            RadCartesianChart chart = (RadCartesianChart)axis.Chart;
            string tabName = GetTabName(chart);
            GraphBoxOption boxOptions = ViewModel.GraphOptions.GetBoxOption(ViewModel.GraphTestCode, tabName, chart.Name.Trim(new char[] { '_' }));

            DialogAxisValues Dialog = new DialogAxisValues
            {
                Title = Testi.ChangeHorizontalAxis,
            };
            GraphDefinition gDef = ViewModel.BoxDefinitions.GraphDefinitions.Find(x => x.Id == chart.Name.Trim(new char[] { '_' }));
            if (gDef != null)
            {
                Dialog.Unit = gDef.Unit;
                Dialog.NumberDecimal = gDef.NumberDecimal;
                if (gDef.UnicodeTitle != null)
                {
                    Dialog.TitleGraph = gDef.UnicodeTitle;
                }
            }


            if (boxOptions != null)
            {
                // Stored bounds take priority, and missing ones fall back to the axis's actual
                // range; in this branch ActualMin and ActualMax are not filled in.
                Dialog.MinValue = boxOptions.HAxisMin?? axis.ActualRange.Minimum;
                Dialog.MaxValue = boxOptions.HAxisMax ?? axis.ActualRange.Maximum;
                Dialog.MinValueDefault = boxOptions.HAxisMinDefault ?? axis.ActualRange.Minimum;
                Dialog.MaxValueDefault = boxOptions.HAxisMaxDefault?? axis.ActualRange.Maximum;
            }
            else
            {
                ValueRange<double> ActualRange = axis.ActualRange;
                Dialog.ActualMin = axis.ActualRange.Minimum;
                Dialog.ActualMax = axis.ActualRange.Maximum;
                Dialog.MinValueDefault = axis.ActualRange.Minimum;
                Dialog.MaxValueDefault = axis.ActualRange.Maximum;
                Dialog.MinValue = axis.ActualRange.Minimum;
                Dialog.MaxValue = axis.ActualRange.Maximum;
            }
            ChangeAxisView dialogView = new ChangeAxisView(Dialog);
            if (dialogView.ShowDialog().Value)
            {
                if (boxOptions != null || Dialog.MinValue != null || Dialog.MaxValue != null)
                {
                    // The comparison is against the stored HAxisMin and HAxisMax, so a box whose
                    // stored bounds are null counts as changed once the dialog returns the actual
                    // range.
                    if (boxOptions == null || Dialog.MinValue != boxOptions.HAxisMin || Dialog.MaxValue != boxOptions.HAxisMax)
                    {
                        bool NegRefImpossibile = false;
                        Grid graphGrid = GetPageGrid((RadCartesianChart)axis.Chart);
                        // This chart's horizontal zoom is reset, and the stored horizontal window
                        // is cleared because it was expressed against the old range.
                        chart.HorizontalZoomRangeStart = 0d;
                        chart.HorizontalZoomRangeEnd = 1d;
                        ViewModel.GraphOptions.SetBoxOptionsAxis(ViewModel.GraphTestCode, tabName, chart.Name.Trim(new char[] { '_' }), Dialog.MinValue, Dialog.MaxValue, Dialog.MinValueDefault, Dialog.MaxValueDefault);
                        ViewModel.GraphOptions.SetBoxOptionsZoomRange(ViewModel.GraphTestCode, tabName, chart.Name.Trim(new char[] { '_' }));
                        ViewModel.IsDirty = true;
                        // Given bounds are applied to this axis. A cleared bound becomes infinite
                        // and, if it was finite, triggers a rebuild through LoadGraphMessage.
                        if (Dialog.MinValue != null)
                        {
                            axis.Minimum = (double)Dialog.MinValue;
                        }
                        else
                        {
                            if (!Double.IsNegativeInfinity(axis.Minimum))
                            {
                                axis.Minimum = Double.NegativeInfinity;
                                NegRefImpossibile = true;
                            }
                        }
                        if (Dialog.MaxValue != null)
                        {
                            axis.Maximum = (double)Dialog.MaxValue;
                        }
                        else
                        {
                            if (!Double.IsPositiveInfinity(axis.Maximum))
                            {
                                axis.Maximum = Double.PositiveInfinity;
                                NegRefImpossibile = true;
                            }
                        }
                        if (NegRefImpossibile)
                        {
                            LoadGraphMessage graphMessage = new LoadGraphMessage();
                            graphMessage.Content = ViewModel.GraphTestCode;
                            Messenger.Default.Send(graphMessage);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts with the pan/zoom scroll bar hidden whenever the control loads.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel.ScrollBarVisible = false;
        }

        /// <summary>
        /// Rebuilds the tab strip. All tabs are removed, and one empty tab is created for each page
        /// that is visible for the test and has at least one visible box. Charts are not built
        /// here; ComposeTab fills a tab on its first selection. ScrollBarStyle is rebuilt before
        /// any chart is composed, because CreateAxes puts it into each chart's resources.
        /// </summary>
        private void LoadGraphs(LoadGraphMessage action)
        { //Svuoto Tab
            GraphTabControl.Items.Clear();

            if (ViewModel != null)
            {
                if (ViewModel.GraphPages != null && ViewModel.BoxDefinitions != null)
                {
                    ViewModel.ScrollBarVisible = false;

                    ScrollBarBinding = new Binding();
                    ScrollBarBinding.Converter = new BoolToVisibilityConverter();
                    ScrollBarBinding.Source = ViewModel;
                    ScrollBarBinding.Path = new PropertyPath("ScrollBarVisible");
                    // The new style is based on the PanZoomBar style found in resources, so only
                    // the Visibility binding is added on top of the existing look.
                    ScrollBarStyle = new Style(typeof(PanZoomBar), this.FindResource(typeof(PanZoomBar)) as Style);
                    ScrollBarStyle.Setters.Add(new Setter(PanZoomBar.VisibilityProperty, ScrollBarBinding));

                    // Pages keep their configured order. The tab Name is the page Id, which
                    // SelectGraphTab and the SelectionChanged handler use to find the page again.
                    for (int a = 0; a < ViewModel.GraphPages.GraphPages.Count; a++)
                    {
                        GraphPageDefinition graphPage = ViewModel.GraphPages.GraphPages[a];
                        if (graphPage.IsVisible(ViewModel.GraphTest))
                        {
                            int BoxCount = CountBoxes(graphPage.Graphs);
                            if (BoxCount > 0)
                            {
                                CreateEmptyTab(graphPage, BoxCount);
                            }
                        }
                    }
                    // Setting IsSelected raises the tab control's SelectionChanged, which composes
                    // the charts of the chosen tab.
                    SelectGraphTab();
                }
            }
            // The countdown starts even when nothing was built; when it expires it only clears
            // ScrollBarVisible.
            ResetScrollBarTimer();
        }

        /// <summary>
        /// Restores the tab remembered in MainViewModel.CurrentGraphTab and falls back to the first
        /// tab. Before comparing, one trailing character at or above 'a' in code-unit order, which
        /// covers lower-case ASCII letters, is removed from each tab Name. Names such as Page1a and
        /// Page1 therefore both match a stored Page1, and the first match in tab order wins.
        /// </summary>
        private void SelectGraphTab()
        {
            if (!string.IsNullOrEmpty(MainViewModel.CurrentGraphTab))
            { //Tab già impostata
                if (GraphTabControl.Items.Count > 0)
                {
                    foreach (RadTabItem item in GraphTabControl.Items)
                    {
                        string tName = item.Name;
                        if (tName[tName.Length - 1] >= 'a')
                        {
                            tName = tName.Substring(0, tName.Length - 1);
                        }
                        if (tName.Equals(MainViewModel.CurrentGraphTab))
                        {
                            item.IsSelected = true;
                            return;
                        }
                    }
                    // se non è ancora returnato allora non la trovo, quindi imposto la prima tab
                    MainViewModel.CurrentGraphTab = ((RadTabItem)GraphTabControl.Items[0]).Name;
                    if (MainViewModel.CurrentGraphTab[MainViewModel.CurrentGraphTab.Length - 1] >= 'a')
                    {
                        MainViewModel.CurrentGraphTab = MainViewModel.CurrentGraphTab.Substring(0, MainViewModel.CurrentGraphTab.Length - 1);
                    }
                    ((RadTabItem)GraphTabControl.Items[0]).IsSelected = true;
                }
                else
                {
                    // With no tabs at all, the remembered name is cleared, so the next load starts
                    // from the first tab.
                    MainViewModel.CurrentGraphTab = null;
                }
            }
            else
            {

                // Nessuna tab precedentemente impostata
                if (GraphTabControl.Items.Count > 0)
                {
                    // Without a remembered tab, the first tab is selected and its full Name,
                    // suffix included, is remembered.
                    RadTabItem defaultSelected = (RadTabItem)GraphTabControl.Items[0];
                    defaultSelected.IsSelected = true;
                    MainViewModel.CurrentGraphTab = defaultSelected.Name;
                }
            }
        }
        /// <summary>
        /// Adds a tab for the page, holding an empty two-row Grid whose columns depend on the box
        /// count; ComposeTab adds the charts later. Columns tagged Filler are blank margins, and
        /// ComposeTab steps over them when placing charts. A type-2 box counts as two boxes and
        /// spans two columns.
        /// </summary>
        private RadTabItem CreateEmptyTab(GraphPageDefinition graphPage, int boxCount)
        {
            RadTabItem newTab = new RadTabItem
            {
                Header = graphPage.Title,
                Name = graphPage.Id,
            };
            GraphTabControl.Items.Add(newTab);
            Grid graphGrid = new Grid
            {
                Name = string.Format("Grid_{0}", graphPage.Id),
                Tag = "PageGrid",
                Background = System.Windows.Media.Brushes.White
            };
            // The first row sizes to its content and the second takes the remaining height;
            // titleRow and chartRow decide what goes in each.
            graphGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            graphGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            // Widths are in star units. Two boxes give Filler 1, chart 1, Filler 1, chart 1,
            // Filler 1, so each chart gets 1/5 of the width. Three boxes give each chart 3/13 and
            // four give each 5/25, that is 20%. A single box gets 1/5, centred between two Filler
            // columns of 2.
            switch (boxCount)
            {
                case 1:
                    graphGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star), Tag = "Filler" });
                    graphGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    graphGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star), Tag = "Filler" });
                    break;
                case 2:
                    graphGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), Tag = "Filler" });
                    graphGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    graphGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), Tag = "Filler" });
                    graphGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    graphGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), Tag = "Filler" });
                    break;
                case 3:
                    graphGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), Tag = "Filler" });
                    graphGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
                    graphGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), Tag = "Filler" });
                    graphGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
                    graphGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), Tag = "Filler" });
                    graphGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
                    graphGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), Tag = "Filler" });
                    break;
                case 4:
                    graphGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), Tag = "Filler" });
                    graphGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
                    graphGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), Tag = "Filler" });
                    graphGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
                    graphGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), Tag = "Filler" });
                    graphGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
                    graphGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), Tag = "Filler" });
                    graphGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
                    graphGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), Tag = "Filler" });
                    break;
                // Six boxes fill six equal columns with no margins.
                case 6:
                    graphGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    graphGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    graphGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    graphGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    graphGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    graphGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    break;
                // Any other count, five included, gets five equal columns without Filler margins.
                default:
                    graphGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    graphGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    graphGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    graphGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    graphGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    break;
            }
            newTab.Content = graphGrid;
            return newTab;
        }

        /// <summary>
        /// Builds all charts of one page into its Grid. For each page graph Id with a definition
        /// visible for the test, it creates the main chart and, for types 0 and 1, a mirror chart
        /// on absolute elevation. It then adds series, annotations and stored ranges, places the
        /// chart in column col, adds a title and advances col past Filler columns. IsLoading is
        /// raised here and later cleared by the timer that ChartLoaded starts, so zoom events
        /// during construction are ignored.
        /// </summary>
        private void ComposeTab(Grid graphGrid, List<string> pageGraphs, List<GraphDefinition> graphDefinitions, int col, int boxCount)
        {
            var testname = ViewModel.SelectedTestId;
            ClearGrid(graphGrid);
            // PageLoaded is detached before it is attached, so recomposing the same Grid does not
            // stack handlers.
            graphGrid.Loaded -= PageLoaded;
            graphGrid.Loaded += PageLoaded;

            int loadedCharts = 0;

            ViewModel.IsLoading = true;

            double offset = 0;
            for (int i = 0; i < pageGraphs.Count; i++)
            {
                // The page key is the tab name found from the tab control, and the stored page
                // options are looked up with it for every graph of the page.
                string pageTitle = GetTabName(GraphTabControl);
                GraphPageOption pageOption = ViewModel.GraphOptions.GetPageOption(ViewModel.GraphTestCode, pageTitle);

                // Page graph Ids without a definition, or whose definition is not visible for the
                // test, are skipped and take no column.
                if (ViewModel.BoxDefinitions.GraphDefinitions.Exists(x => x.Id == pageGraphs[i]))
                {
                    GraphDefinition boxDef = ViewModel.BoxDefinitions.GraphDefinitions.Find(x => x.Id == pageGraphs[i]);
                    if (boxDef.IsVisible(ViewModel.GraphTest))
                    {
                        // Creazione finestra Grafico
                        RadCartesianChart newChart = new RadCartesianChart
                        {
                            Tag = new ChartTag(boxDef.GraphType, false) { Title = boxDef.Title },
                            Name = boxDef.Id
                        };
                        newChart.PlotAreaStyle = PlotAreaStyle;

                        RadCartesianChart chartSpecular = null;


                        // Only the first chart created gets ChartLoaded. That single handler
                        // applies the stored zoom to every chart on the page, so attaching it once
                        // avoids repeating the work.
                        if (loadedCharts++ == 0)
                            newChart.Loaded += ChartLoaded;

                        // Type 0 is a pannable, zoomable chart paired with a mirror. Type 1 also
                        // gets a mirror, but neither of its charts receives the grid lines and
                        // pan/zoom behaviour from SetChartProperties. Other types have no mirror.
                        if (boxDef.GraphType == 0)
                        {
                            SetChartProperties(newChart);
                            // Aggiunta Finestra Speculare
                            chartSpecular = new RadCartesianChart
                            {
                                Tag = new ChartTag(boxDef.GraphType, true) { Title = boxDef.Title },
                                Name = boxDef.Id + "_"
                            };
                            chartSpecular.PlotAreaStyle = PlotAreaStyle;
                            SetChartProperties(chartSpecular);
                        }
                        else if (boxDef.GraphType == 1)
                        {
                            // Aggiunta Finestra Speculare
                            chartSpecular = new RadCartesianChart
                            {
                                Tag = new ChartTag(boxDef.GraphType, true) { Title = boxDef.Title },
                                Name = boxDef.Id + "_"
                            };
                            chartSpecular.PlotAreaStyle = PlotAreaStyle;
                        }

                        // The axes must exist before the series and option code below, which casts
                        // VerticalAxis and HorizontalAxis to NumericalAxis.
                        CreateAxes(newChart, boxDef);
                        if (chartSpecular != null)
                        {
                            CreateAxes(chartSpecular, boxDef);
                        }

                        // The box with Id G0MKd takes the else branch at the end, which plots one
                        // point series per vertical field against Kd. Every other box gets one
                        // line or point series per plot field.
                        if (boxDef.Id != "G0MKd")
                        {
                            for (int p = 0; p < boxDef.PlotFields.Count; p++)
                            {
                                // Series kind per field: spline by default, straight lines when
                                // the SeriesType option is 1, always straight lines for Uo, and
                                // the definition's LineType can force lines or points. A parallel
                                // point series, seriesDot, is prepared so that measured values can
                                // be marked on top of line plots.
                                ScatterSeries series = new ScatterSplineSeries();
                                ScatterSeries seriesSpecular = new ScatterSplineSeries();
                                if (ReportDataSource.CurrentOptions.GraphicOptions.SeriesType == 1)
                                {
                                    series = new ScatterLineSeries();
                                    seriesSpecular= new ScatterLineSeries();
                                }
                                ScatterSeries seriesDot = new ScatterPointSeries();
                                ScatterSeries seriesDotSpecular = new ScatterPointSeries();

                                if (boxDef.PlotFields[p] == "Uo")
                                {
                                    series = new ScatterLineSeries();
                                    seriesSpecular = new ScatterLineSeries();
                                }
                                else
                                {
                                    switch ((LineType)boxDef.LineType)
                                    {
                                        case Model.LineType.Line:
                                            series = new ScatterLineSeries();
                                            seriesSpecular = new ScatterLineSeries();
                                            break;
                                        case Model.LineType.Point:
                                            series = new ScatterPointSeries();
                                            seriesSpecular = new ScatterPointSeries();
                                            break;
                                    }
                                }

                                // The data source chooses the item type and the vertical binding;
                                // the horizontal binding is set after the switch from the plot
                                // field name. Main charts bind Y to relative depth and mirrors
                                // bind it to Zabs.
                                switch ((GraphDataSource)boxDef.DataSource)
                                {
                                    case GraphDataSource.Dmt:
                                        // With a named vertical field, both charts use that field,
                                        // so such a mirror is not plotted on Zabs.
                                        if (boxDef.VertFields.Count > 0)
                                        {
                                            series.YValueBinding = new PropertyNameDataPointBinding(boxDef.VertFields[0]);
                                            seriesSpecular.YValueBinding = new PropertyNameDataPointBinding(boxDef.VertFields[0]);
                                        }
                                        else
                                        {
                                            series.YValueBinding = new GenericDataPointBinding<DmtElabItem, double>() { ValueSelector = e => e.Depth };
                                            seriesSpecular.YValueBinding = new GenericDataPointBinding<DmtElabItem, double>() { ValueSelector = e => e.Zabs };
                                        }

                                        // CARICO ITEM GAMMA
                                        if (boxDef.PlotFields[p] == "Gamma")
                                        {
                                            // SelectedTestNum indexes ViewModel.Tests; an index
                                            // outside the list leaves the gamma string empty
                                            // instead of throwing.
                                            var tIndex = ViewModel.SelectedTestNum;
                                            //ravverdo stringa gamma in testGraph
                                            var gam = string.Empty;
                                            if (tIndex >= 0 && tIndex < ViewModel.Tests.Count)
                                                gam = ViewModel.Tests[tIndex].StrGamma;


                                            series.ItemsSource = CreateGammaPointSeries(ViewModel.GraphTest.DmtItems, ViewModel.GraphTest.ElabDmt.GammaTop, gam);
                                            seriesSpecular.ItemsSource = series.ItemsSource;
                                        }
                                        else if (boxDef.PlotFields[p] == "Uo")
                                        {
                                            series.ItemsSource = CreateUPointSeries(ViewModel.GraphTest);
                                            seriesSpecular.ItemsSource = series.ItemsSource;
                                        }

                                        else
                                        {
                                            series.ItemsSource = ViewModel.GraphTest.DmtItems;
                                            seriesSpecular.ItemsSource = ViewModel.GraphTest.DmtItems;
                                        }

                                        // Line and spline plots get a separate point series from
                                        // CreateDmtPointSeries so that measured points stay
                                        // visible; a series drawn as points needs none.
                                        if (series.GetType() != typeof(ScatterPointSeries))
                                        {
                                            if (boxDef.VertFields.Count > 0)
                                            {
                                                seriesDot.YValueBinding = new PropertyNameDataPointBinding(boxDef.VertFields[0]);
                                                seriesDotSpecular.YValueBinding = new PropertyNameDataPointBinding(boxDef.VertFields[0]);
                                            }
                                            else
                                            {
                                                seriesDot.YValueBinding = new GenericDataPointBinding<DmtElabItem, double>() { ValueSelector = e => e.Depth };
                                                seriesDotSpecular.YValueBinding = new GenericDataPointBinding<DmtElabItem, double>() { ValueSelector = e => e.Zabs };
                                            }
                                            seriesDot.ItemsSource = CreateDmtPointSeries(ViewModel.GraphTest.DmtItems, boxDef.PlotFields[p]);
                                            seriesDotSpecular.ItemsSource = seriesDot.ItemsSource;
                                        }



                                        break;
                                    case GraphDataSource.Vs:

                                        // VsPi takes the else branch. Other Vs boxes plot the step
                                        // series built from TiElabMainListVs, and each chart gets
                                        // its own collection from a separate call.
                                        if (boxDef.Id != "VsPi")
                                        {
                                            series.YValueBinding = new GenericDataPointBinding<ElabTIMainListItem, double>() { ValueSelector = e => e.ZRef };
                                            seriesSpecular.YValueBinding = new GenericDataPointBinding<ElabTIMainListItem, double>() { ValueSelector = e => e.Zabs };
                                            series.ItemsSource = createSwaveFootStepSeries(ViewModel.GraphTest.TiElabMainListVs, testname);
                                            seriesSpecular.ItemsSource = createSwaveFootStepSeries(ViewModel.GraphTest.TiElabMainListVs, testname);

                                            if (series.GetType() != typeof(ScatterPointSeries))
                                            {
                                                seriesDot.YValueBinding = new GenericDataPointBinding<ElabTIMainListItem, double>() { ValueSelector = e => e.ZRef };
                                                seriesDotSpecular.YValueBinding = new GenericDataPointBinding<ElabTIMainListItem, double>() { ValueSelector = e => e.Zabs };

                                                seriesDot.ItemsSource = CreateVxPointSeries(ViewModel.GraphTest.TiElabMainListVs, boxDef.PlotFields[p]);
                                                seriesDotSpecular.ItemsSource = seriesDot.ItemsSource;
                                            }
                                        }
                                        else
                                        {
                                            // For VsPi both charts share one collection, whose
                                            // last entry is removed before plotting. The vertical
                                            // ranges come from getScala: the main axis runs from 0
                                            // to the largest depth, and the mirror from the
                                            // smallest elevation up to the test's Zabs. This block
                                            // expects the box to be type 0 or 1, so that the
                                            // mirror exists.
                                            series.ItemsSource = null;
                                            //Aggiungere elementi speciali per Vs da PI
                                            ObservableCollection<PIGraphVx> l1 = CreateVxPiSeries(boxDef.PlotFields[p], testname, "S");
                                            if (l1 != null && l1.Count() > 0)
                                            {
                                                l1.Remove(l1[l1.Count - 1]);
                                                List<double> scalaAss = getScala(boxDef.PlotFields[p], testname, "S");
                                                List<double> scalaRel = getScala(boxDef.PlotFields[p], testname, "S", "abs");
                                                series.YValueBinding = new GenericDataPointBinding<PIGraphVx, double>() { ValueSelector = e => e.Z };
                                                seriesSpecular.YValueBinding = new GenericDataPointBinding<PIGraphVx, double>() { ValueSelector = e => e.Zabs };
                                                series.ItemsSource = l1;
                                                seriesSpecular.ItemsSource = l1;

                                                double ass = ReportDataSource.GetTestById(testname).Zabs;
                                                ((NumericalAxis)newChart.VerticalAxis).Minimum = 0;
                                                ((NumericalAxis)newChart.VerticalAxis).Maximum = scalaAss[1];
                                                ((NumericalAxis)chartSpecular.VerticalAxis).Maximum = ass;
                                                ((NumericalAxis)chartSpecular.VerticalAxis).Minimum = scalaRel[0];
                                            }
                                        }
                                        break;
                                    // Vp plots the P-wave pseudo-interval series, minus its last
                                    // entry, on both charts and leaves the axis ranges as they
                                    // are.
                                    case GraphDataSource.Vp:
                                        series.ItemsSource = null;
                                        ObservableCollection<PIGraphVx> l2 = CreateVxPiSeries(boxDef.PlotFields[p], testname, "P");
                                        if (l2 != null && l2.Count() > 0)
                                        {
                                            int maxdepth = (int)ViewModel.MaxDepth;
                                            l2.Remove(l2[l2.Count - 1]);
                                            series.YValueBinding = new GenericDataPointBinding<PIGraphVx, double>() { ValueSelector = e => e.Z };
                                            seriesSpecular.YValueBinding = new GenericDataPointBinding<PIGraphVx, double>() { ValueSelector = e => e.Zabs };
                                            series.ItemsSource = l2;
                                            double ass = ReportDataSource.GetTestById(testname).Zabs;
                                            seriesSpecular.ItemsSource = l2;
                                        }
                                        break;
                                }

                                // For VsVsDMT, the DmtVs field overrides whatever the switch
                                // chose: it plots the DMT items as a dotted line with its own
                                // point overlay. The casts expect that field's series to be a
                                // ScatterLineSeries.
                                if (boxDef.Id == "VsVsDMT" && boxDef.PlotFields[p] == "DmtVs")
                                {
                                    series.YValueBinding = new GenericDataPointBinding<DmtElabItem, double>() { ValueSelector = e => e.Depth };
                                    seriesSpecular.YValueBinding = new GenericDataPointBinding<DmtElabItem, double>() { ValueSelector = e => e.Zabs };
                                    series.ItemsSource = ViewModel.GraphTest.DmtItems;
                                    seriesSpecular.ItemsSource = ViewModel.GraphTest.DmtItems;
                                    ((ScatterLineSeries)series).StrokeShapeStyle = DottedLineStyle;
                                    ((ScatterLineSeries)seriesSpecular).StrokeShapeStyle = DottedLineStyle;

                                    seriesDot.YValueBinding = new GenericDataPointBinding<DmtElabItem, double>() { ValueSelector = e => e.Depth };
                                    seriesDotSpecular.YValueBinding = new GenericDataPointBinding<DmtElabItem, double>() { ValueSelector = e => e.Zabs };
                                    seriesDot.ItemsSource = CreateDmtPointSeries(ViewModel.GraphTest.DmtItems, boxDef.PlotFields[p]);
                                    seriesDotSpecular.ItemsSource = seriesDot.ItemsSource;
                                }

                                // The X binding is the plot field's property name, resolved on
                                // whatever item type the series was given.
                                series.XValueBinding = new PropertyNameDataPointBinding(boxDef.PlotFields[p]);
                                seriesSpecular.XValueBinding = new PropertyNameDataPointBinding(boxDef.PlotFields[p]);
                                // Point series get marker styles. Line series get a stroke, and
                                // their overlay points get a dot style: red for type-1 boxes,
                                // dotted black for Uo, blue for VxUpper, red for VxLower, and the
                                // test's LineBrush and DotStyle for everything else.
                                if (series.GetType() == typeof(ScatterPointSeries))
                                {
                                    if (boxDef.Id == "EdId")
                                    {
                                        series.DefaultVisualStyle = RedPoints;
                                        seriesSpecular.DefaultVisualStyle = RedPoints;
                                    }
                                    else
                                    {
                                        series.DefaultVisualStyle = ViewModel.GraphTest.PointStyle;
                                        seriesSpecular.DefaultVisualStyle = ViewModel.GraphTest.PointStyle;
                                    }

                                }
                                else
                                {
                                    seriesDot.XValueBinding = new PropertyNameDataPointBinding(boxDef.PlotFields[p]);
                                    seriesDotSpecular.XValueBinding = new PropertyNameDataPointBinding(boxDef.PlotFields[p]);
                                    if (boxDef.GraphType == 1)
                                    {
                                        ((ScatterLineSeries)series).Stroke = System.Windows.Media.Brushes.Red;
                                        seriesDot.DefaultVisualStyle = RedDots;
                                        ((ScatterLineSeries)seriesSpecular).Stroke = System.Windows.Media.Brushes.Red;
                                        seriesDotSpecular.DefaultVisualStyle = RedDots;
                                    }
                                    else if (boxDef.PlotFields[p] == "Uo")
                                    {
                                        ((ScatterLineSeries)series).Stroke = System.Windows.Media.Brushes.Black;
                                        ((ScatterLineSeries)series).StrokeShapeStyle = DottedLineStyle;
                                        series.ZIndex = 50;
                                        seriesDot.DefaultVisualStyle = BlackDots;
                                        ((ScatterLineSeries)seriesSpecular).Stroke = System.Windows.Media.Brushes.Black;
                                        ((ScatterLineSeries)seriesSpecular).StrokeShapeStyle = DottedLineStyle;
                                        seriesSpecular.ZIndex = 50;
                                        seriesDotSpecular.DefaultVisualStyle = BlackDots;
                                    }
                                    else if (boxDef.PlotFields[p] == "VxUpper")
                                    {
                                        ((ScatterLineSeries)series).Stroke = System.Windows.Media.Brushes.Blue;
                                        seriesDotSpecular.DefaultVisualStyle = ViewModel.GraphTest.DotStyle;
                                        ((ScatterLineSeries)seriesSpecular).Stroke = System.Windows.Media.Brushes.Blue;
                                        seriesDotSpecular.DefaultVisualStyle = ViewModel.GraphTest.DotStyle;
                                    }
                                    else if (boxDef.PlotFields[p] == "VxLower")
                                    {
                                        ((ScatterLineSeries)series).Stroke = System.Windows.Media.Brushes.Red;
                                        seriesDotSpecular.DefaultVisualStyle = ViewModel.GraphTest.DotStyle;
                                        ((ScatterLineSeries)seriesSpecular).Stroke = System.Windows.Media.Brushes.Red;
                                        seriesDotSpecular.DefaultVisualStyle = ViewModel.GraphTest.DotStyle;
                                    }
                                    else
                                    {
                                        ((ScatterLineSeries)series).Stroke = ViewModel.GraphTest.LineBrush;
                                        seriesDot.DefaultVisualStyle = ViewModel.GraphTest.DotStyle;
                                        ((ScatterLineSeries)seriesSpecular).Stroke = ViewModel.GraphTest.LineBrush;
                                        seriesDotSpecular.DefaultVisualStyle = ViewModel.GraphTest.DotStyle;
                                    }
                                }

                                // On type-1 boxes the Soil field is still added but collapsed;
                                // soil is shown instead by the coloured bands from
                                // SoilBehaviourStripes.
                                if (boxDef.GraphType == 1 && boxDef.PlotFields[p].Equals("Soil", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    series.Visibility = Visibility.Collapsed;
                                    seriesSpecular.Visibility = Visibility.Collapsed;
                                    seriesDot.Visibility = Visibility.Collapsed;
                                    seriesDotSpecular.Visibility = Visibility.Collapsed;
                                }

                                // Line series sit at ZIndex 1000 plus the field index and overlay
                                // points at 100 plus the index. Higher values draw on top, so
                                // lines cover dots and later fields cover earlier ones.
                                series.ZIndex = 1000 + p;

                                newChart.Series.Add(series);

                                // Boxes Vs, Rho, G0 and Vp get no overlay points on the main
                                // chart.
                                if (boxDef.Id != "Vs" && boxDef.Id != "Rho" && boxDef.Id != "G0" && boxDef.Id != "Vp")
                                {
                                    newChart.Series.Add(seriesDot);
                                }                                
                                //Pera il Gamma non si devono creara i puntini

                                if (offset != 0 && series.GetType() != typeof(ScatterPointSeries) && boxDef.PlotFields[p] != "Gamma" &&
                                    boxDef.Id != "Vs" && boxDef.Id != "Rho" && boxDef.Id != "G0" && boxDef.Id != "Vp")
                                {
                                    seriesDot.ZIndex = 100 + p;
                                    newChart.Series.Add(seriesDot);
                                }

                                // Only types 0 and 1 have a mirror. It gets the same series and,
                                // except for point series and Gamma, its overlay points as well.
                                if (boxDef.GraphType == 0 || boxDef.GraphType == 1)
                                {
                                    seriesSpecular.ZIndex = 1000 + p;
                                    chartSpecular.Series.Add(seriesSpecular);

                                    if (seriesSpecular.GetType() != typeof(ScatterPointSeries) && boxDef.PlotFields[p] != "Gamma")
                                    {
                                        seriesDotSpecular.ZIndex = 100 + p;
                                        chartSpecular.Series.Add(seriesDotSpecular);
                                    }
                                }
                            }
                        }
                        else // AGGIUNTA PER GRAFICO EDOMETRICO
                        {
                            // G0MKd layout: thin grid lines in both directions and one point
                            // series per vertical field, with the Argilla, Limo and Sabbia fields
                            // drawn in the soil marker styles.
                            Style seriesDotStyle = new Style();
                            seriesDotStyle.TargetType = typeof(Line);
                            seriesDotStyle.Setters.Add(new Setter(Line.StrokeProperty, System.Windows.Media.Brushes.Black));
                            seriesDotStyle.Setters.Add(new Setter(Line.StrokeThicknessProperty, 0.1d));

                            CartesianChartGrid grid = new CartesianChartGrid();
                            grid.MajorLinesVisibility = GridLineVisibility.XY;
                            grid.MajorYLineStyle = seriesDotStyle;
                            grid.MajorXLineStyle = seriesDotStyle;
                            newChart.Grid = grid;
                            for (int p = 0; p < boxDef.VertFields.Count; p++)
                            {
                                ScatterSeries seriesDot = new ScatterPointSeries();
                                // Kd goes on X and each vertical field on Y, with all items taken
                                // from G0MKdItems.
                                seriesDot.XValueBinding = new GenericDataPointBinding<G0MKdItem, double>() { ValueSelector = e => e.Kd };
                                seriesDot.YValueBinding = new PropertyNameDataPointBinding(boxDef.VertFields[p]);
                                seriesDot.ItemsSource = ViewModel.GraphTest.G0MKdItems;

                                switch (boxDef.VertFields[p])
                                {
                                    case "Argilla":
                                        seriesDot.DefaultVisualStyle = ClayPoints;
                                        break;
                                    case "Limo":
                                        seriesDot.DefaultVisualStyle = LimePoints;
                                        break;
                                    case "Sabbia":
                                        seriesDot.DefaultVisualStyle = SandPoints;
                                        break;
                                }

                                seriesDot.ZIndex = 1000 + p;
                                newChart.Series.Add(seriesDot);
                            }
                        }
                        // Annotations and special features are added to both charts of a pair, so
                        // the mirror shows the same overlays.
                        AddAnnotations(newChart, boxDef, ViewModel.GraphTest);     //Test è in ViewModel
                        AddSpecialFeatures(newChart, boxDef);

                        if (chartSpecular != null)
                        {
                            AddAnnotations(chartSpecular, boxDef, ViewModel.GraphTest);
                            AddSpecialFeatures(chartSpecular, boxDef);
                        }

                        // A positive scale value found for the box Id, matched case-insensitively,
                        // caps the horizontal axis; stored box options applied afterwards override
                        // this cap.
                        FS fScale = ViewModel.FScaleEvaluationList.GetFsList().FirstOrDefault(x => x.codeGraph.ToUpper() == boxDef.Id.ToUpper());
                        if (fScale != null && fScale.fsVal > 0)
                        {
                            ((NumericalAxis)newChart.HorizontalAxis).Maximum = fScale.fsVal;
                            if (chartSpecular != null)
                            {
                                ((NumericalAxis)chartSpecular.HorizontalAxis).Maximum = fScale.fsVal;
                            }
                        }

                        // Stored page and box options come last, so they override definition
                        // defaults and the scale cap. VAxisMin and VAxisMax apply to the main
                        // chart, the Abs pair to the mirror, and the horizontal bounds to both
                        // charts.
                        if (pageOption != null)
                        {
                            if (boxDef.GraphType == 0 || boxDef.GraphType == 1)
                            {
                                if (pageOption.VAxisMin.HasValue)
                                {
                                    ((NumericalAxis)newChart.VerticalAxis).Minimum = (double)pageOption.VAxisMin;
                                    if (newChart.VerticalAxis.GetType() == typeof(LinearAxis))
                                    {
                                        ((LinearAxis)newChart.VerticalAxis).TickOrigin = (decimal)Math.Ceiling((double)pageOption.VAxisMin);
                                    }
                                }

                                if (pageOption.VAxisMax.HasValue)
                                {
                                    ((NumericalAxis)newChart.VerticalAxis).Maximum = (double)pageOption.VAxisMax;
                                }

                                if (chartSpecular != null)
                                {
                                    if (pageOption.VAxisAbsMin.HasValue)
                                    {
                                        ((NumericalAxis)chartSpecular.VerticalAxis).Minimum = (double)pageOption.VAxisAbsMin;
                                        if (newChart.VerticalAxis.GetType() == typeof(LinearAxis))
                                        {
                                            ((LinearAxis)newChart.VerticalAxis).TickOrigin = (decimal)Math.Ceiling((double)pageOption.VAxisAbsMin);
                                        }
                                    }

                                    if (pageOption.VAxisAbsMax.HasValue)
                                    {
                                        ((NumericalAxis)chartSpecular.VerticalAxis).Maximum = (double)pageOption.VAxisAbsMax;
                                    }
                                }

                                GraphBoxOption boxOption = ViewModel.GraphOptions.GetBoxOption(pageOption, newChart.Name.Trim(new char[] { '_' }));
                                if (boxOption != null)
                                {
                                    if (boxOption.HAxisMin.HasValue)
                                    {
                                        ((NumericalAxis)newChart.HorizontalAxis).Minimum = (double)boxOption.HAxisMin;
                                    }
                                    if (boxOption.HAxisMax.HasValue)
                                    {
                                        ((NumericalAxis)newChart.HorizontalAxis).Maximum = (double)boxOption.HAxisMax;
                                    }

                                    if (chartSpecular != null)
                                    {
                                        if (boxOption.HAxisMin.HasValue)
                                        {
                                            ((NumericalAxis)chartSpecular.HorizontalAxis).Minimum = (double)boxOption.HAxisMin;
                                        }
                                        if (boxOption.HAxisMax.HasValue)
                                        {
                                            ((NumericalAxis)chartSpecular.HorizontalAxis).Maximum = (double)boxOption.HAxisMax;
                                        }
                                    }
                                }
                            }
                        }

                        // A type-2 box spans two grid columns; every other box spans one.
                        int h = boxDef.GraphType == 2 ? 2 : 1;

                        // A type-1 box goes into a soil-behaviour Grid that holds the legend, the
                        // soil bands and both charts in one cell; that Grid, not the charts, is
                        // placed in the page column. When ShowZabs is false the main chart starts
                        // visible and the mirror collapsed, and the reverse when it is true. Each
                        // chart is then bound to ShowZabs, the main one with converter parameter
                        // true.
                        if (boxDef.GraphType == 1)
                        {
                            Grid BehaviourGrid = CreateSoilBehaviour(boxDef);
                            SoilBehaviourStripes(newChart, ViewModel.GraphTest.DmtItems);
                            newChart.Visibility = ViewModel.ShowZabs ? Visibility.Collapsed : Visibility.Visible;
                            Binding binding = new Binding();
                            binding.Converter = new BoolToVisibilityConverter();
                            binding.Source = ViewModel;
                            binding.Path = new PropertyPath("ShowZabs");
                            binding.ConverterParameter = "true";
                            BindingOperations.SetBinding(newChart, FrameworkElement.VisibilityProperty, binding);
                            if (chartSpecular != null)
                            {
                                SoilBehaviourStripes(chartSpecular, ViewModel.GraphTest.DmtItems);
                                chartSpecular.Visibility = ViewModel.ShowZabs ? Visibility.Visible : Visibility.Collapsed;
                                binding = new Binding();
                                binding.Converter = new BoolToVisibilityConverter();
                                binding.Source = ViewModel;
                                binding.Path = new PropertyPath("ShowZabs");
                                BindingOperations.SetBinding(chartSpecular, FrameworkElement.VisibilityProperty, binding);
                            }
                            // Both charts land in column 0 of the same soil Grid, and their
                            // opposite visibilities keep only one of them shown.
                            CompleteSoilBehaviour(newChart, BehaviourGrid, boxCount);
                            if (chartSpecular != null) { CompleteSoilBehaviour(chartSpecular, BehaviourGrid, boxCount); }
                            BehaviourGrid.Margin = new Thickness { Bottom = 10d };
                            // chartRow and titleRow choose the rows of the page Grid for charts
                            // and titles.
                            Grid.SetRow(BehaviourGrid, chartRow);
                            Grid.SetColumn(BehaviourGrid, col);
                            Grid.SetColumnSpan(BehaviourGrid, h);
                            graphGrid.Children.Add(BehaviourGrid);
                        }
                        else if (boxDef.GraphType == 0)
                        {
                            // Type 0 places the main chart and its mirror in the same page cell,
                            // switched by ShowZabs in the same way as type 1.
                            newChart.Margin = new Thickness { Bottom = 10d };
                            newChart.Visibility = ViewModel.ShowZabs ? Visibility.Collapsed : Visibility.Visible;
                            Binding binding = new Binding();
                            binding.Converter = new BoolToVisibilityConverter();
                            binding.Source = ViewModel;
                            binding.Path = new PropertyPath("ShowZabs");
                            binding.ConverterParameter = "true";
                            BindingOperations.SetBinding(newChart, FrameworkElement.VisibilityProperty, binding);
                            Grid.SetRow(newChart, chartRow);
                            Grid.SetColumn(newChart, col);
                            Grid.SetColumnSpan(newChart, h);
                            graphGrid.Children.Add(newChart);
                            if (chartSpecular != null)
                            {
                                chartSpecular.Margin = new Thickness { Bottom = 10d };
                                chartSpecular.Visibility = ViewModel.ShowZabs ? Visibility.Visible : Visibility.Collapsed;
                                binding = new Binding();
                                binding.Converter = new BoolToVisibilityConverter();
                                binding.Source = ViewModel;
                                binding.Path = new PropertyPath("ShowZabs");
                                BindingOperations.SetBinding(chartSpecular, FrameworkElement.VisibilityProperty, binding);
                                Grid.SetRow(chartSpecular, chartRow);
                                Grid.SetColumn(chartSpecular, col);
                                Grid.SetColumnSpan(chartSpecular, h);
                                graphGrid.Children.Add(chartSpecular);
                            }
                        }
                        else
                        {
                            // Other types have no mirror and stay visible.
                            newChart.Margin = new Thickness { Bottom = 10d };
                            Grid.SetRow(newChart, chartRow);
                            Grid.SetColumn(newChart, col);
                            Grid.SetColumnSpan(newChart, h);
                            graphGrid.Children.Add(newChart);
                        }

                        // In layouts with Filler margins, that is fewer than five boxes, a title
                        // spans the chart plus the Filler columns on either side; otherwise it
                        // spans only the chart columns. With two boxes and col 3, for example, the
                        // title covers columns 2 to 4.
                        TextBlock TitleBlock = (TextBlock)Utilities.TextBlockBuilder(boxDef.Title, FontWeights.Bold);
                        TitleBlock.HorizontalAlignment = HorizontalAlignment.Center;
                        TitleBlock.VerticalAlignment = VerticalAlignment.Center;
                        TitleBlock.Margin = new Thickness { Left = titleOffset, Top = 10 };
                        if (boxCount < 5)
                        {
                            Grid.SetColumn(TitleBlock, col - 1);
                            Grid.SetColumnSpan(TitleBlock, h + 2);
                        }
                        else
                        {
                            Grid.SetColumn(TitleBlock, col);
                            Grid.SetColumnSpan(TitleBlock, h);
                        }
                        Grid.SetRow(TitleBlock, titleRow);
                        graphGrid.Children.Add(TitleBlock);

                        // Advances col to the next non-Filler column for the next box. With two
                        // boxes, col moves from 1 to 2, which is a Filler, then to 3, where it
                        // stops. In a layout without fillers, col simply moves on by one.
                        if (h == 1)
                        {
                            //Potrebbe essere necessario spostare lo spazio
                            while (col < graphGrid.ColumnDefinitions.Count - 1)
                            {
                                col++;
                                if ((string)graphGrid.ColumnDefinitions[col].Tag != "Filler")
                                {
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // A two-column box would cover the Filler at col + 1, so that Filler
                            // is bubbled to the end of the column list, and the last column, if it
                            // is a Filler, ends with width 0. Example, a type-2 box followed by
                            // one single box (count 3): F1 C3 F1 C3 F1 C3 F1 becomes F1 C3 C3 F1
                            // C3 F1 F0. The wide chart spans columns 1 and 2, and col then moves
                            // to 4.
                            if (col < graphGrid.ColumnDefinitions.Count - 1)
                            {
                                if ((string)graphGrid.ColumnDefinitions[col + 1].Tag == "Filler")
                                {
                                    string Tag = (string)graphGrid.ColumnDefinitions[col + 1].Tag;
                                    GridLength tWidth = graphGrid.ColumnDefinitions[col + 1].Width;
                                    for (int i1 = (col + 1); i1 < (graphGrid.ColumnDefinitions.Count - 1); i1++)
                                    {
                                        string tTag = (string)graphGrid.ColumnDefinitions[i1].Tag;
                                        GridLength twWidth = graphGrid.ColumnDefinitions[i1].Width;
                                        graphGrid.ColumnDefinitions[i1].Tag = graphGrid.ColumnDefinitions[i1 + 1].Tag;
                                        graphGrid.ColumnDefinitions[i1].Width = graphGrid.ColumnDefinitions[i1 + 1].Width;
                                        graphGrid.ColumnDefinitions[i1 + 1].Tag = tTag;
                                        graphGrid.ColumnDefinitions[i1 + 1].Width = twWidth;
                                    }
                                    graphGrid.ColumnDefinitions[graphGrid.ColumnDefinitions.Count - 1].Tag = Tag;
                                    graphGrid.ColumnDefinitions[graphGrid.ColumnDefinitions.Count - 1].Width = tWidth;
                                    foreach (ColumnDefinition col2 in graphGrid.ColumnDefinitions)
                                    {
                                        if ((string)graphGrid.ColumnDefinitions[graphGrid.ColumnDefinitions.Count - 1].Tag == "Filler")
                                        {
                                            graphGrid.ColumnDefinitions[graphGrid.ColumnDefinitions.Count - 1].Width = new GridLength(1.5, GridUnitType.Star);
                                        }
                                    }

                                    if ((string)graphGrid.ColumnDefinitions[graphGrid.ColumnDefinitions.Count - 1].Tag == "Filler")
                                    {
                                        graphGrid.ColumnDefinitions[graphGrid.ColumnDefinitions.Count - 1].Width = new GridLength(0);
                                    }
                                }
                            }
                            col++;
                            //Potrebbe essere necessario spostare lo spazio
                            while (col < graphGrid.ColumnDefinitions.Count - 1)
                            {
                                col++;
                                if ((string)graphGrid.ColumnDefinitions[col].Tag != "Filler")
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns a two-item list with the smallest and largest depth of the pseudo-interval
        /// series for the given field and wave, "P" or "S", using Zabs instead of Z when abs is any
        /// non-empty string. Only ViewModel.GraphTest is examined, and only when its Code equals
        /// testName. The P series loses its last entry before it is measured, while the S series is
        /// measured whole.
        /// </summary>
        private List<double> getScala(string plotField, string testName, string onda, string abs = "")
        {
            FScaleEvaluation ReportOptions = new FScaleEvaluation("");
            var test = ReportDataSource.GetTestById(testName);
            ObservableCollection<GraphTest> oc = new ObservableCollection<GraphTest>() { ViewModel.GraphTest };
            List<double> mins = new List<double>() ;
            List<double> maxs = new List<double>();
            List<double> retMinMax = new List<double>();
            foreach (GraphTest item in oc)
            {
                if (item.Code == testName)
                {
                    if (onda == "P")
                    {
                        if (item.VpAcquire.Count > 0)
                        {
                            ObservableCollection<Classes.PIGraphVx> l2 = CreateVxPiSeries(plotField, item.Code, "P");
                            if (l2 != null && l2.Count() > 0)
                            {
                                l2.Remove(l2[l2.Count - 1]);
                                if (l2 != null && l2.Count() > 0)
                                {
                                    if (abs == "")
                                    {
                                        mins.Add(l2.Min(x => x.Z));
                                        maxs.Add(l2.Max(x => x.Z));
                                    }
                                    else
                                    {
                                        double min = l2.Min(x => x.Zabs);
                                        mins.Add(min);
                                        min = l2.Max(x => x.Zabs);
                                        maxs.Add(min);
                                    }

                                }
                            }
                        }
                    }
                    if (onda == "S")
                    {
                        if (item.VsAcquire.Count > 0)
                        {
                            ObservableCollection<Classes.PIGraphVx> l1 = CreateVxPiSeries(plotField, item.Code, "S");
                            if (l1 != null && l1.Count() > 0)
                            {
                                if (abs == "")
                                {
                                    mins.Add(l1.Min(x => x.Z));
                                    maxs.Add(l1.Max(x => x.Z));
                                }
                                else
                                {
                                    double min = l1.Min(x => x.Zabs);
                                    mins.Add(min);
                                    min = l1.Max(x => x.Zabs);
                                    maxs.Add(min);
                                }

                            }
                        }
                    }
                }
            }
            // If no series contributed, mins and maxs are empty and Enumerable.Min throws
            // InvalidOperationException, so callers need a test that has acquisitions.
            retMinMax.Add(mins.Min());
            retMinMax.Add(maxs.Max());
            return retMinMax;
        }

        /// <summary>
        /// Builds the step points of a pseudo-interval velocity profile. Statuses are sorted by
        /// depth, and for each usable status-0 depth the velocity to the next usable depth is
        /// computed. It is the difference between the slant paths from the hammer offset divided by
        /// the difference between marker times, and it is added at both depths to draw a vertical
        /// step. Unusable depths still get a point with null velocity, and the method returns null
        /// when there is no processing data.
        /// </summary>
        private ObservableCollection<Classes.PIGraphVx> CreateVxPiSeries(string plotField, string testName, string onda)
        {
            ObservableCollection<Classes.PIGraphVx> items = new ObservableCollection<Classes.PIGraphVx>();
            List<PseudoIntervalProcessing> model = ViewModel.GetPIElab(testName, onda);
            if (model == null || model.Count == 0)
                return null;

            // VxLower selects acquisition l and the second processing entry; any other field uses
            // u and the first entry, so a lower series needs at least two entries.
            var acq = "u";
            if (plotField == "VxLower")
            { acq = "l"; };

            var j = model[0].ListZData;
            if (acq == "l")
            {
                j = model[1].ListZData;
            }
            // status and markter serve a poi prendere i dati sulla profondità corretta
            List<StatusSismo> status = PseudoInterval.GetStatus(ViewModel.MainViewModel, acq, testName, onda);
            // Statuses and markers are fetched for the same acquisition, wave and test; sorting by
            // Zref makes the next and previous entries the neighbouring depths.
            List<MarkerTimeSismo> marker = PseudoInterval.GetMarkerTime(ViewModel.MainViewModel, acq, testName, onda);
            status = status.OrderBy(z => z.Zref).ToList();
            int itemscount = status.Count();

            bool showAlert = true;

            // The test's Zabs turns each depth into an elevation; Zabs 100 and Zref 3, for
            // example, give 97.
            double ZAbs = ReportDataSource.GetTestById(testName).Zabs;


            for (int i = 0; i < itemscount; i++)
            {
                showAlert = true;

                Classes.StatusSismo item = status[i];
                Classes.StatusSismo itemNext = ((i < itemscount - 1) ? status[i + 1] : null);
                Classes.StatusSismo itemPrecedente = (i > 0) ? status[i - 1] : null;

                // A velocity is computed only when this status is 0 and a next depth exists whose
                // status is not 2; every other case falls through to the null point at the end.
                if (item.Status == 0 && itemNext != null && itemNext.Status != 2)
                {
                    // A next depth with status 1 is skipped: the code searches for the first
                    // deeper status that is 0 or 2. If that status is 0, it becomes the end of the
                    // pair, and i is set to one before its index so the loop continues from it. If
                    // it is 2, or none is found, only a null point is added.
                    if (itemNext.Status == 1) //la successiva è da scartare
                    {
                        Classes.StatusSismo statusOk = status.Find(x => x.Zref > item.Zref && (x.Status == 0 || x.Status == 2));
                        if (statusOk != null && statusOk.Status == 0)
                        {
                            itemNext = statusOk;
                            showAlert = true;
                            i = status.FindIndex(x => x.Zref == statusOk.Zref) - 1;
                        }
                        else
                        {
                            showAlert = false;
                            if (plotField == "VxUpper")
                            {
                                items.Add(new Classes.PIGraphVx() { VxUpper = null, Z = item.Zref, VxLower = null, Zabs = ZAbs - item.Zref });
                            }
                            else
                            {
                                items.Add(new Classes.PIGraphVx() { VxUpper = null, Z = item.Zref, VxLower = null, Zabs = ZAbs - item.Zref });
                            }
                        }
                    }
                    if (showAlert)
                    {
                        // Each depth used needs a ZData entry with that sensor depth and a marker
                        // at both depths; if one is missing, Find returns null and the property
                        // access throws.
                        double sensor = j.Find(x => x.Zsensor == item.Zref).HammerDistance; //Offset tra Battuta e geofono
                        double firstMarker = marker.Find(z => z.Zref == item.Zref).MarkerTime;
                        double secondMarker = marker.Find(z => z.Zref == itemNext.Zref).MarkerTime;

                        // Worked example with hammer offset 1, depths 3 and 4, and markers 10 and
                        // 14: firstPath = √(9+1) = 3.162, secondPath = √(16+1) − 3.162 = 0.961,
                        // timePath = 4, and v = 0.961 / 0.004 ≈ 240. The value 240 is stored at
                        // both depth 3 and depth 4.
                        double firstPath = Math.Sqrt(item.Zref * item.Zref + sensor * sensor);
                        double secondPath = Math.Sqrt(itemNext.Zref * itemNext.Zref + sensor * sensor) - firstPath;
                        double timePath = (secondMarker - firstMarker);
                        // A time difference that is not positive, or a velocity outside 50–5000,
                        // yields a single null point at the first depth.
                        if (timePath > 0)
                        {
                            double v = secondPath / (timePath / 1000);
                            if (v > 50d && v < 5000d)
                            {
                                if (plotField == "VxUpper")
                                {
                                    items.Add(new Classes.PIGraphVx() { VxUpper = Math.Round(v, 0), Z = item.Zref, VxLower = null, Zabs = ZAbs - item.Zref });
                                    items.Add(new Classes.PIGraphVx() { VxUpper = Math.Round(v, 0), Z = itemNext.Zref, VxLower = null, Zabs = ZAbs - itemNext.Zref });
                                }
                                else
                                {
                                    items.Add(new Classes.PIGraphVx() { VxUpper = null, Z = item.Zref, Zabs = ZAbs - item.Zref, VxLower = Math.Round(v, 0) });
                                    items.Add(new Classes.PIGraphVx() { VxUpper = null, Z = itemNext.Zref, Zabs = ZAbs - itemNext.Zref, VxLower = Math.Round(v, 0) });
                                }
                            }
                            else
                            {
                                if (plotField == "VxUpper")
                                    items.Add(new Classes.PIGraphVx() { VxUpper = null, Z = item.Zref, Zabs = ZAbs - item.Zref, VxLower = null });
                                else
                                    items.Add(new Classes.PIGraphVx() { VxUpper = null, Z = item.Zref, Zabs = ZAbs - item.Zref, VxLower = null });
                            }
                        }
                        else //Aggiungo comunque il Vx senza valore
                        {
                            if (plotField == "VxUpper")
                            {
                                items.Add(new Classes.PIGraphVx() { VxUpper = null, Z = item.Zref, Zabs = ZAbs - item.Zref, VxLower = null });
                            }
                            else
                            {
                                items.Add(new Classes.PIGraphVx() { VxUpper = null, Z = item.Zref, Zabs = ZAbs - item.Zref, VxLower = null });
                            }
                        }
                    }
                }
                else //quota non valida la skippo ed aggiungo un Vx senza valore
                {
                    if (plotField == "VxUpper")
                    {
                        items.Add(new Classes.PIGraphVx() { VxUpper = null, Z = item.Zref, Zabs = ZAbs - item.Zref, VxLower = null });
                    }
                    else
                    {
                        items.Add(new Classes.PIGraphVx() { VxUpper = null, Z = item.Zref, Zabs = ZAbs - item.Zref, VxLower = null });
                    }
                }

            }
            return items;
        }

        /// <summary>
        /// Gives a chart thin black major grid lines and pan/zoom on both axes, with the mouse
        /// wheel zooming horizontally. It also hooks the zoom, pan and double-click handlers that
        /// store and synchronise the view. Only type-0 charts pass through here.
        /// </summary>
        private void SetChartProperties(RadCartesianChart chart)
        {
            Style seriesDotStyle = new Style();
            seriesDotStyle.TargetType = typeof(Line);
            seriesDotStyle.Setters.Add(new Setter(Line.StrokeProperty, System.Windows.Media.Brushes.Black));
            seriesDotStyle.Setters.Add(new Setter(Line.StrokeThicknessProperty, 0.1d));
            CartesianChartGrid grid = new CartesianChartGrid();
            grid.MajorLinesVisibility = GridLineVisibility.XY;
            grid.MajorYLineStyle = seriesDotStyle;
            grid.MajorXLineStyle = seriesDotStyle;
            chart.Grid = grid;
            chart.Behaviors.Add(new ChartPanAndZoomBehavior
            {
                ZoomMode = ChartPanZoomMode.Both,
                PanMode = ChartPanZoomMode.Both,
                MouseWheelMode = ChartMouseWheelMode.ZoomHorizontally,
            });
            chart.ZoomChanged += ZoomChanged;
            chart.PanOffsetChanged += PanOffsetChanged;
            chart.MouseDoubleClick += ScrollbarToggle;
        }
        /// <summary>
        /// Creates both axes from the box definition. AbsAxis in the chart's tag switches the
        /// vertical axis to absolute elevation: never inverted, titled with the absolute-depth
        /// text, and ranged from the view model's MinAbsZ to MaxAbsZ.
        /// </summary>
        private void CreateAxes(RadCartesianChart chart, GraphDefinition box)
        {
            bool AbsScale = chart.Tag.GetType() == typeof(ChartTag) ? ((ChartTag)chart.Tag).AbsAxis : false;
            // Creazione asse Verticale
            if (box.VAxis.AxisType == 1)
            {
                // AxisType 1 means linear; any other value gives a logarithmic axis with base 10
                // unless LogBase is set. Only linear vertical axes open the range dialog on
                // right-click.
                LinearAxis vVerticalAxis = new LinearAxis
                {
                    MajorStep = 1d,
                    SmartLabelsMode = AxisSmartLabelsMode.SmartStep,
                    IsInverse = (!AbsScale && box.VAxis.IsInverse),
                    LineStroke = System.Windows.Media.Brushes.Black,
                    LineThickness = .5,
                };
                vVerticalAxis.MouseRightButtonUp += ChangeVerticalAxis;
                vVerticalAxis.Title = AbsScale ? Utilities.TextBlockBuilder(Testi.ProfonditaAssoluta, FontWeights.Bold) : Utilities.TextBlockBuilder(box.VAxis.Title, FontWeights.Bold);
                if (AbsScale)
                {
                    vVerticalAxis.Minimum = ViewModel.MinAbsZ;
                    vVerticalAxis.Maximum = ViewModel.MaxAbsZ;
                    vVerticalAxis.TickOrigin = (decimal)Math.Ceiling(ViewModel.MinAbsZ); // scalo la tick origin per non avere overlap di layout
                }
                else
                {
                    // For a relative axis without MaxVal, a type 0 or 1 box runs from 0 to the
                    // view model's MaxDepth, which replaces any MinVal set just before.
                    if (box.VAxis.MinVal.HasValue)
                        vVerticalAxis.Minimum = (double)box.VAxis.MinVal;
                    if (box.VAxis.MaxVal.HasValue)
                        vVerticalAxis.Maximum = (double)box.VAxis.MaxVal;
                    else if (box.GraphType == 0 || box.GraphType == 1)
                    {
                        vVerticalAxis.Minimum = 0;
                        vVerticalAxis.Maximum = ViewModel.MaxDepth;
                    }
                }
                chart.VerticalAxis = vVerticalAxis;
            }
            else
            {
                LogarithmicAxis vVerticalLogAxis = new LogarithmicAxis()
                {
                    SmartLabelsMode = AxisSmartLabelsMode.SmartStep,
                    LogarithmBase = (double)(box.VAxis.LogBase.HasValue == true ? box.VAxis.LogBase : 10),
                    LineStroke = System.Windows.Media.Brushes.Black,
                    LineThickness = .5,
                };
                vVerticalLogAxis.Title = Utilities.TextBlockBuilder(box.VAxis.Title, FontWeights.Bold);
                if (box.VAxis.MinVal.HasValue)
                    vVerticalLogAxis.Minimum = (double)box.VAxis.MinVal;
                if (box.VAxis.MaxVal.HasValue)
                    vVerticalLogAxis.Maximum = (double)box.VAxis.MaxVal;
                chart.VerticalAxis = vVerticalLogAxis;
            }

            // Creazione asse Orizzontale
            if (box.HAxis.AxisType == 1)
            {
                LinearAxis vHorizontalAxis = new LinearAxis
                {
                    MajorStep = 1d,
                    SmartLabelsMode = AxisSmartLabelsMode.SmartStepAndRange,
                    IsInverse = (box.HAxis.IsInverse),
                    LineStroke = System.Windows.Media.Brushes.Black,
                    LineThickness = .5,
                };
                vHorizontalAxis.Title = Utilities.TextBlockBuilder(box.HAxis.Title, FontWeights.Bold);
                // A linear horizontal axis starts at 0 unless MinVal is set. CenterWatermark is
                // hooked to both the linear and the log horizontal axes.
                if (box.HAxis.MinVal.HasValue)
                    vHorizontalAxis.Minimum = (double)box.HAxis.MinVal;
                else
                    vHorizontalAxis.Minimum = 0;
                if (box.HAxis.MaxVal.HasValue)
                    vHorizontalAxis.Maximum = (double)box.HAxis.MaxVal;
                vHorizontalAxis.ActualVisibleRangeChanged += CenterWatermark;
                chart.HorizontalAxis = vHorizontalAxis;
            }
            else
            {
                LogarithmicAxis vHorizontalLogAxis = new LogarithmicAxis()
                {
                    SmartLabelsMode = AxisSmartLabelsMode.SmartStep,
                    LogarithmBase = (double)(box.HAxis.LogBase.HasValue == true ? box.HAxis.LogBase : 10),
                    LineStroke = System.Windows.Media.Brushes.Black,
                    LineThickness = .5,
                };
                vHorizontalLogAxis.Title = Utilities.TextBlockBuilder(box.HAxis.Title, FontWeights.Bold);
                if (box.HAxis.MinVal.HasValue)
                    vHorizontalLogAxis.Minimum = (double)box.HAxis.MinVal;
                if (box.HAxis.MaxVal.HasValue)
                    vHorizontalLogAxis.Maximum = (double)box.HAxis.MaxVal;
                vHorizontalLogAxis.ActualVisibleRangeChanged += CenterWatermark;
                chart.HorizontalAxis = vHorizontalLogAxis;
                // Type-2 log axes get hand-made labels at 0.1 and 1, each a short tick line above
                // its text, drawn as annotations that may extend outside the plot area.
                if (box.GraphType == 2)
                {
                    chart.HorizontalAxis.ShowLabels = true;
                    chart.HorizontalAxis.MajorTickOffset = 1;

                    //Solo i primi due
                    double xx = 0.1;
                    StackPanel sp = new StackPanel
                    {
                        Orientation = Orientation.Vertical,
                        HorizontalAlignment = HorizontalAlignment.Center
                    };
                    sp.Children.Add(new Line { X1 = 0, Y1 = 0, X2 = 0, Y2 = 5, Stroke = System.Windows.Media.Brushes.Black, StrokeThickness = 1.5, HorizontalAlignment = HorizontalAlignment.Center });
                    sp.Children.Add(new TextBlock
                    {
                        Text = xx.ToString(),
                        Foreground = System.Windows.Media.Brushes.Black,
                        FontSize = 11,
                        Padding = new Thickness(0, 4, 0, 0),
                        HorizontalAlignment = HorizontalAlignment.Center
                    });
                    CartesianCustomAnnotation ann = new CartesianCustomAnnotation
                    {
                        Content = sp,
                        HorizontalValue = xx,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Bottom,
                        VerticalValue = 0.5,
                        VerticalOffset = 0
                    };
                    ann.ClipToPlotArea = false;
                    chart.Annotations.Add(ann);

                    xx = 1;
                    sp = new StackPanel
                    {
                        Orientation = Orientation.Vertical,
                        HorizontalAlignment = HorizontalAlignment.Center
                    };
                    sp.Children.Add(new Line { X1 = 0, Y1 = 0, X2 = 0, Y2 = 5, Stroke = System.Windows.Media.Brushes.Black, StrokeThickness = 1.5, HorizontalAlignment = HorizontalAlignment.Center });
                    sp.Children.Add(new TextBlock
                    {
                        Text = xx.ToString(),
                        Foreground = System.Windows.Media.Brushes.Black,
                        FontSize = 11,
                        Padding = new Thickness(0, 4, 0, 0),
                        HorizontalAlignment = HorizontalAlignment.Center
                    });
                    ann = new CartesianCustomAnnotation
                    {
                        Content = sp,
                        HorizontalValue = xx,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Bottom,
                        VerticalValue = 0.5,
                        VerticalOffset = 0
                    };
                    ann.ClipToPlotArea = false;
                    chart.Annotations.Add(ann);
                }
            }

            // Types 0 and 1 take ScrollBarStyle as the chart's implicit PanZoomBar style, so
            // LoadGraphs must already have built it. They also open the horizontal range dialog on
            // right-click.
            if (box.GraphType == 0 || box.GraphType == 1)
            {
                chart.Resources.Add(typeof(PanZoomBar), ScrollBarStyle);
                chart.HorizontalAxis.MouseRightButtonUp += ChangeHorizontalAxis;
            }
        }
        /// <summary>
        /// Builds the soil-behaviour container: a two-column Grid in a 2:1 ratio whose right column
        /// holds the legend rotated by −90 degrees, with one coloured bar and description per entry
        /// in Constants.SoilItems. CompleteSoilBehaviour later puts the chart in the left column.
        /// </summary>
        private Grid CreateSoilBehaviour(GraphDefinition box)
        {
            Grid boxGrid = new Grid { Name = "SoilGrid" };
            boxGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            boxGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            WrapPanel LegendWrapPanel = new WrapPanel { LayoutTransform = new RotateTransform(-90), Margin = new Thickness { Top = 10, Bottom = 40 } };
            foreach (SoilItem item in Constants.SoilItems)
            {
                StackPanel sp = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Margin = new Thickness(5, 0, 5, 0),
                    Width=100,
                };
                sp.Children.Add(new Line
                {
                    X1 = 0,
                    Y1 = 0,
                    X2 = 20,
                    Y2 = 0,
                    Stroke = item.Color,
                    StrokeThickness = 5,
                    Opacity = SoilOpacity,
                    Margin = new Thickness(0, 3, 0, 0),
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                });
                sp.Children.Add(new TextBlock
                {
                    Text = item.Description,
                    Foreground = System.Windows.Media.Brushes.Black,
                    FontSize = 12,
                    Padding = new Thickness(5, 0, 0, 0),
                    HorizontalAlignment = HorizontalAlignment.Left,
                    VerticalAlignment = VerticalAlignment.Center
                });
                LegendWrapPanel.Children.Add(sp);
            }
            Grid.SetRow(LegendWrapPanel, 0);
            Grid.SetColumn(LegendWrapPanel, 1);
            boxGrid.Children.Add(LegendWrapPanel);
            return boxGrid;
        }
        /// <summary>
        /// Adds the Clay, Silt and Sand labels and puts the chart in the left column of the soil
        /// Grid. The labels sit horizontally at Utilities.LogMidPoint of 0.1–0.6, 0.6–1.8 and
        /// 1.8–10. Vertically they sit at the axis Maximum on absolute charts and at the Minimum
        /// otherwise, and the vertical axis must be a LinearAxis. Five or more boxes switch to the
        /// short texts at font size 10.
        /// </summary>
        private void CompleteSoilBehaviour(RadCartesianChart chart, Grid boxGrid, int boxCount)
        {
            bool AbsScale = chart.Tag.GetType() == typeof(ChartTag) ? ((ChartTag)chart.Tag).AbsAxis : false;
            CartesianCustomAnnotation ClayAnnotation = new CartesianCustomAnnotation
            {
                Content = new TextBlock
                {
                    Text = boxCount >= 5 ? Testi.CLAY_Short : Testi.CLAY,
                    Foreground = System.Windows.Media.Brushes.Black,
                    FontSize = boxCount >= 5 ? 10 : 12,
                    FontWeight = FontWeights.Bold,
                    TextAlignment = TextAlignment.Center,
                },
                HorizontalValue = Utilities.LogMidPoint(.1, .6),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalValue = AbsScale ? ((LinearAxis)chart.VerticalAxis).Maximum : ((LinearAxis)chart.VerticalAxis).Minimum,
                VerticalAlignment = VerticalAlignment.Bottom
            };
            ClayAnnotation.ZIndex = 3000;
            chart.Annotations.Add(ClayAnnotation);
            CartesianCustomAnnotation SiltAnnotation = new CartesianCustomAnnotation
            {
                Content = new TextBlock
                {
                    Text = boxCount >= 5 ? Testi.SILT_Short : Testi.SILT,
                    Foreground = System.Windows.Media.Brushes.Black,
                    FontSize = boxCount >= 5 ? 10 : 12,
                    FontWeight = FontWeights.Bold,
                    TextAlignment = TextAlignment.Center
                },
                HorizontalValue = Utilities.LogMidPoint(.6, 1.8),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalValue = AbsScale ? ((LinearAxis)chart.VerticalAxis).Maximum : ((LinearAxis)chart.VerticalAxis).Minimum,
                VerticalAlignment = VerticalAlignment.Bottom
            };
            SiltAnnotation.ZIndex = 3000;
            chart.Annotations.Add(SiltAnnotation);
            CartesianCustomAnnotation SandAnnotation = new CartesianCustomAnnotation
            {
                Content = new TextBlock
                {
                    Text = ((boxCount >= 5) ? Testi.SAND_Short : Testi.SAND),
                    Foreground = System.Windows.Media.Brushes.Black,
                    FontSize = (boxCount >= 5) ? 10 : 12,
                    FontWeight = FontWeights.Bold,
                    TextAlignment = TextAlignment.Center,
                },
                HorizontalValue = Utilities.LogMidPoint(1.8, 10),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalValue = (AbsScale ? ((LinearAxis)chart.VerticalAxis).Maximum : ((LinearAxis)chart.VerticalAxis).Minimum),
                VerticalAlignment = VerticalAlignment.Bottom
            };
            SandAnnotation.ZIndex = 3000;
            chart.Annotations.Add(SandAnnotation);
            Grid.SetRow(chart, 0);
            Grid.SetColumn(chart, 0);
            boxGrid.Children.Add(chart);
        }
        /// <summary>
        /// Draws soil bands as plot-band annotations on the vertical axis. A first pass keeps items
        /// that have both A and B. When an item with A but no B lies between two kept items, the
        /// pass inserts a marker item at the mid-depth; the marker has no A, so it ends the current
        /// band. The second pass joins consecutive items of the same colour into one band.
        /// </summary>
        private void SoilBehaviourStripes(RadCartesianChart chart, ObservableCollection<DmtElabItem> dmtItems)
        {
            ObservableCollection<DmtElabItem> dmtItemsValid = new ObservableCollection<DmtElabItem> { };
            DmtElabItem lastA = null;
            for (int i = 0; i < dmtItems.Count; i++)
            {
                DmtElabItem item = dmtItems[i];
                if (item.A.HasValue)
                {
                    if (item.B.HasValue == false)
                    {
                        // Items with A but no B that come before the first kept item are ignored.
                        if (dmtItemsValid.Count > 0)
                        {
                            lastA = item;
                        }
                    }
                    else
                    {
                        if (lastA != null)
                        {
                            if (lastA.B.HasValue == false)
                            {
                                if (dmtItemsValid.Count > 0)
                                {
                                    // The marker takes the midpoint of both depth and elevation
                                    // between this item and the last kept one. A kept item at 5.0,
                                    // an A-only item at 5.2 and a full item at 5.6, for example,
                                    // give a marker at 5.3.
                                    dmtItemsValid.Add(new DmtElabItem { Depth = (item.Depth + dmtItemsValid.Last().Depth) / 2, Zabs = (item.Zabs + dmtItemsValid.Last().Zabs) / 2 });
                                    lastA = null;
                                }
                            }
                        }
                        dmtItemsValid.Add(item);
                    }
                }
            }
            bool AbsScale = chart.Tag.GetType() == typeof(ChartTag) ? ((ChartTag)chart.Tag).AbsAxis : false;
            System.Windows.Media.Brush oldColor = null;
            double? oldDepth = null;
            double? startDepth = null;
            DmtElabItem lDmtElabItem = null;
            for (int i = 0; i < dmtItemsValid.Count; i++)
            {
                DmtElabItem item = dmtItemsValid[i];
                lDmtElabItem = item;
                if (item.A.HasValue == false)
                {
                    if (oldDepth.HasValue == true)
                    {
                        // A marker item closes the open band one DMT step past the previous item,
                        // or one step below it in elevation on absolute charts. With step 0.2 and
                        // a previous depth of 5.0, the band ends at 5.2.
                        startDepth = AbsScale ? dmtItemsValid[i - 1].Zabs - ReportDataSource.CurrentOptions.DmtOptions.Step : dmtItemsValid[i - 1].Depth + ReportDataSource.CurrentOptions.DmtOptions.Step;
                        CartesianPlotBandAnnotation annotation = new CartesianPlotBandAnnotation()
                        {
                            Axis = chart.VerticalAxis,
                            Fill = oldColor,
                            Opacity = SoilOpacity,
                            From = oldDepth,
                            To = startDepth,
                        };
                        annotation.ZIndex = 1;
                        chart.Annotations.Add(annotation);
                        oldColor = null;
                        oldDepth = null;
                        startDepth = null;
                        continue;
                    }
                    continue;
                }
                else
                {
                    if (oldDepth.HasValue == false)
                    {
                        oldDepth = AbsScale ? item.Zabs : item.Depth;
                        oldColor = GetSoilColor(item.Soil);
                    }
                    else
                    {
                        System.Windows.Media.Brush color = GetSoilColor(item.Soil);
                        // Brushes are compared by reference, so switching to a different SoilColor
                        // brush starts a new band at this item's depth.
                        if (color != oldColor)
                        {
                            CartesianPlotBandAnnotation annotation = new CartesianPlotBandAnnotation()
                            {
                                Axis = chart.VerticalAxis,
                                Fill = oldColor,
                                Opacity = SoilOpacity,
                                From = oldDepth,
                                To = (AbsScale ? item.Zabs : item.Depth),
                            };
                            annotation.ZIndex = 1;
                            chart.Annotations.Add(annotation);
                            oldColor = color;
                            oldDepth = AbsScale ? item.Zabs : item.Depth;
                        }
                        else
                        {
                            startDepth = AbsScale ? item.Zabs : item.Depth;
                        }
                    }
                }
            }
            // The last band is added only when startDepth holds a value, which the same-colour
            // branch sets, and it extends one step past the last item.
            if (startDepth.HasValue == true && lDmtElabItem != null)
            {
                CartesianPlotBandAnnotation annotation = new CartesianPlotBandAnnotation()
                {
                    Axis = chart.VerticalAxis,
                    Fill = oldColor,
                    Opacity = SoilOpacity,
                    From = oldDepth,
                    To = (AbsScale ? lDmtElabItem.Zabs - ReportDataSource.CurrentOptions.DmtOptions.Step : lDmtElabItem.Depth + ReportDataSource.CurrentOptions.DmtOptions.Step),
                };
                chart.Annotations.Add(annotation);
            }
        }
        /// <summary>
        /// Maps a soil code to its band colour in steps of five: 1–5 Argilla, 6–10 ArgLim, 11–15
        /// LimoArg, 16–20 Limo, 21–25 LimoSab, 26–30 SabbiaLim, 31–35 Sabbia, 36 FangoTorba and 37
        /// Fango. Zero, negative and higher codes stay transparent; code 12, for example, gives
        /// LimoArg.
        /// </summary>
        private System.Windows.Media.Brush GetSoilColor(int soil)
        {
            System.Windows.Media.Brush color = System.Windows.Media.Brushes.Transparent;
            if (soil > 0)
            {
                if (soil <= 5)
                {
                    color = SoilColor.Argilla;
                }
                else if (soil <= 10)
                {
                    color = SoilColor.ArgLim;
                }
                else if (soil <= 15)
                {
                    color = SoilColor.LimoArg;
                }
                else if (soil <= 20)
                {
                    color = SoilColor.Limo;
                }
                else if (soil <= 25)
                {
                    color = SoilColor.LimoSab;
                }
                else if (soil <= 30)
                {
                    color = SoilColor.SabbiaLim;
                }
                else if (soil <= 35)
                {
                    color = SoilColor.Sabbia;
                }
                else if (soil == 36)
                {
                    color = SoilColor.FangoTorba;
                }
                else if (soil == 37)
                {
                    color = SoilColor.Fango;
                }
            }
            return color;
        }
        /// <summary>
        /// True when at least one Id in the list has a definition visible for the current test.
        /// </summary>
        private bool IsPageVisible(List<string> graphs)
        {
            foreach (string graph in graphs)
            {
                if (ViewModel.BoxDefinitions.GraphDefinitions.Exists(x => x.Id == graph))
                {
                    if (ViewModel.BoxDefinitions.GraphDefinitions.Find(x => x.Id == graph).IsVisible(ViewModel.GraphTest))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Counts visible boxes, with a type-2 box counting twice because it spans two columns. Ids
        /// without a definition count zero, and repeated Ids count each time. CreateEmptyTab
        /// chooses its column layout from this number.
        /// </summary>
        private int CountBoxes(List<string> graphs)
        {
            int count = 0;
            for (int i = 0; i < graphs.Count; i++)
            {
                if (ViewModel.BoxDefinitions.GraphDefinitions.Exists(x => x.Id == graphs[i]))
                {
                    GraphDefinition def = ViewModel.BoxDefinitions.GraphDefinitions.Find(x => x.Id == graphs[i]);
                    if (def.IsVisible(ViewModel.GraphTest))
                    {
                        count++;
                        if (def.GraphType == 2)
                        {
                            count++;
                        }
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Creates the shared styles once per view: the plot-area border, a two-on-two-off dash for
        /// dotted lines, 8-pixel soil and black or red point markers, and 4-pixel black or red
        /// dots.
        /// </summary>
        private void InitGraphics()
        {

            // Style Base grafici
            PlotAreaStyle = new Style(typeof(Border));
            PlotAreaStyle.Setters.Add(new Setter(Border.BorderBrushProperty, System.Windows.Media.Brushes.Black));
            PlotAreaStyle.Setters.Add(new Setter(Border.BorderThicknessProperty, new Thickness(0.5)));

            // Style per linea tratteggiata
            DottedLineStyle = new Style(typeof(System.Windows.Shapes.Path));
            DottedLineStyle.Setters.Add(new Setter(Path.StrokeDashArrayProperty, new DoubleCollection { 2, 2 }));


            ClayPoints = new Style(typeof(Path));
            ClayPoints.Setters.Add(new Setter(Path.FillProperty, SoilColor.Argilla));
            ClayPoints.Setters.Add(new Setter(Path.WidthProperty, 8d));
            ClayPoints.Setters.Add(new Setter(Path.HeightProperty, 8d));

            LimePoints = new Style(typeof(Path));
            LimePoints.Setters.Add(new Setter(Path.FillProperty, SoilColor.Limo));
            LimePoints.Setters.Add(new Setter(Path.WidthProperty, 8d));
            LimePoints.Setters.Add(new Setter(Path.HeightProperty, 8d));


            SandPoints = new Style(typeof(Path));
            SandPoints.Setters.Add(new Setter(Path.FillProperty, SoilColor.Sabbia));
            SandPoints.Setters.Add(new Setter(Path.WidthProperty, 8d));
            SandPoints.Setters.Add(new Setter(Path.HeightProperty, 8d));

            BlackPoints = new Style(typeof(Path));
            BlackPoints.Setters.Add(new Setter(Path.FillProperty, System.Windows.Media.Brushes.Black));
            BlackPoints.Setters.Add(new Setter(Path.WidthProperty, 8d));
            BlackPoints.Setters.Add(new Setter(Path.HeightProperty, 8d));

            RedPoints = new Style(typeof(Path));
            RedPoints.Setters.Add(new Setter(Path.FillProperty, System.Windows.Media.Brushes.Red));
            RedPoints.Setters.Add(new Setter(Path.WidthProperty, 8d));
            RedPoints.Setters.Add(new Setter(Path.HeightProperty, 8d));

            BlackDots = new Style(typeof(Path));
            BlackDots.Setters.Add(new Setter(Path.FillProperty, System.Windows.Media.Brushes.Black));
            BlackDots.Setters.Add(new Setter(Path.WidthProperty, 4));
            BlackDots.Setters.Add(new Setter(Path.HeightProperty, 4));

            RedDots = new Style(typeof(Path));
            RedDots.Setters.Add(new Setter(Path.FillProperty, System.Windows.Media.Brushes.Red));
            RedDots.Setters.Add(new Setter(Path.WidthProperty, 4));
            RedDots.Setters.Add(new Setter(Path.HeightProperty, 4));
        }

        private void GraphTabControl_SelectionChanged(object sender, RadSelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                RadTabItem tab = (RadTabItem)e.AddedItems[0];
                // The tab content is the Grid created by CreateEmptyTab.
                Grid tGrid = (Grid)tab.Content;
                // IL BLOCCO DI CODICE SOTTOSTANTE SERVE PER NON CARICARE PIU' VOLTE UN GRAFICO GIA' SELEZIONATO PRECEDENTEMENTE
                if (tGrid.Children.OfType<RadCartesianChart>().Any())
                {
                    return;
                }
                // IL BLOCCO DI CODICE SOPRASTANTE SERVE PER NON CARICARE PIU' VOLTE UN GRAFICO GIA' SELEZIONATO PRECEDENTEMENTE
                GraphPageDefinition graphPage = ViewModel.GraphPages.GraphPages.FirstOrDefault(x => x.Id == tab.Name);
                tabTitle = graphPage.Title;
                if (graphPage != null)
                {
                    int BoxCount = CountBoxes(graphPage.Graphs);
                    // Placement starts at column 1 when the layout opens with a Filler margin, and
                    // at column 0 otherwise.
                    int col = (string)tGrid.ColumnDefinitions[0].Tag == "Filler" ? 1 : 0;
                    ComposeTab(tGrid, graphPage.Graphs, ViewModel.BoxDefinitions.GraphDefinitions, col, BoxCount);
                    // The remembered tab name drops a trailing lower-case letter, as in
                    // SelectGraphTab.
                    MainViewModel.CurrentGraphTab = tab.Name;
                    if (MainViewModel.CurrentGraphTab[MainViewModel.CurrentGraphTab.Length - 1] >= 'a')
                    {
                        MainViewModel.CurrentGraphTab = MainViewModel.CurrentGraphTab.Substring(0, MainViewModel.CurrentGraphTab.Length - 1);
                    }
                }
            }
        }

        /// <summary>
        /// Hooked only to a page's first chart. It raises IsLoading, applies the stored zoom
        /// windows to every chart in the page Grid, hides the scroll bar and forces a layout pass;
        /// the timer then clears IsLoading a second later. It also sets the tabName field that the
        /// menu and reset handlers read.
        /// </summary>
        private void ChartLoaded(object sender, RoutedEventArgs e)
        {
            ViewModel.IsLoading = true;
            RadCartesianChart chart = (RadCartesianChart)sender;
            Grid graphGrid = GetPageGrid(chart);
            tabName = GetTabName(chart);
            GraphPageOption pageOption = ViewModel.GraphOptions.GetPageOption(ViewModel.GraphTestCode, tabName);
            ApplyZoom(graphGrid, pageOption);
            ViewModel.ScrollBarVisible = false;
            RedrawCharts(graphGrid);
            ResetIsLoadingTimer();
        }

        /// <summary>
        /// Turns stored axis values back into zoom fractions. Example: a stored window of 5 to 10
        /// on an axis whose actual range is 0 to 20 gives ZoomRangeStart 0.25 and ZoomRangeEnd 0.5.
        /// Charts whose tag has ZoomApplied set, or whose type is neither 0 nor 1, are skipped.
        /// </summary>
        private void ApplyZoom(Grid graphGrid, GraphPageOption pageOptions)
        {
            if (pageOptions != null)
            {
                bool oldIsLoading = ViewModel.IsLoading;
                ViewModel.IsLoading = true;

                foreach (RadCartesianChart c in MyExtensions.FindVisualChildren<RadCartesianChart>(graphGrid))
                {
                    if (c.Tag.GetType() == typeof(ChartTag) && !((ChartTag)c.Tag).ZoomApplied)
                    {
                        if (((ChartTag)c.Tag).GraphType == 0 || ((ChartTag)c.Tag).GraphType == 1)
                        {
                            bool absZoom = ((ChartTag)c.Tag).AbsAxis;
                            double? zoomStart = absZoom ? pageOptions.VerticalZoomAbsRangeStart : pageOptions.VerticalZoomRangeStart;
                            double? zoomEnd = absZoom ? pageOptions.VerticalZoomAbsRangeEnd : pageOptions.VerticalZoomRangeEnd;
                            if (zoomStart.HasValue)
                            {
                                if (zoomEnd.HasValue)
                                {
                                    NumericalAxis VertAxis = (NumericalAxis)c.VerticalAxis;
                                    // A zero-width range is skipped to avoid dividing by zero. A
                                    // stored bound that lies outside the current range gives a
                                    // fraction below 0 or above 1.
                                    if (VertAxis.ActualRange.Maximum - VertAxis.ActualRange.Minimum != 0)
                                    {
                                        // The relative range is applied to relative charts and
                                        // the absolute range to the mirrors.
                                        double start = (double)(((double)zoomStart - VertAxis.ActualRange.Minimum) / (VertAxis.ActualRange.Maximum - VertAxis.ActualRange.Minimum));
                                        double end = (double)(((double)zoomEnd - VertAxis.ActualRange.Minimum) / (VertAxis.ActualRange.Maximum - VertAxis.ActualRange.Minimum));
                                        c.VerticalZoomRangeStart = start;
                                        c.VerticalZoomRangeEnd = end;
                                    }
                                }
                            }

                            // Box options are looked up with the chart's Name as it stands, the
                            // same key that ZoomChanged writes under.
                            GraphBoxOption boxOption = ViewModel.GraphOptions.GetBoxOption(pageOptions, ((RadCartesianChart)c).Name);
                            if (boxOption != null)
                            {
                                if (boxOption.HorizontalZoomRangeStart.HasValue)
                                {
                                    if (boxOption.HorizontalZoomRangeEnd.HasValue)
                                    {
                                        NumericalAxis HorAxis = (NumericalAxis)c.HorizontalAxis;
                                        if (HorAxis.ActualRange.Maximum - HorAxis.ActualRange.Minimum != 0)
                                        {
                                            double start = (double)(((double)boxOption.HorizontalZoomRangeStart - HorAxis.ActualRange.Minimum) / (HorAxis.ActualRange.Maximum - HorAxis.ActualRange.Minimum));
                                            double end = (double)(((double)boxOption.HorizontalZoomRangeEnd - HorAxis.ActualRange.Minimum) / (HorAxis.ActualRange.Maximum - HorAxis.ActualRange.Minimum));
                                            c.HorizontalZoomRangeStart = start;
                                            c.HorizontalZoomRangeEnd = end;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                ViewModel.IsLoading = oldIsLoading;
            }
        }

        /// <summary>
        /// UpdateLayout runs the layout synchronously, so any zoom or pan event it triggers arrives
        /// while IsLoading is raised and is ignored.
        /// </summary>
        private void RedrawCharts(Grid graphGrid)
        {
            bool oldIsLoading = ViewModel.IsLoading;
            ViewModel.IsLoading = true;
            graphGrid.InvalidateVisual();
            graphGrid.UpdateLayout();
            ViewModel.IsLoading = oldIsLoading;
        }

        /// <summary>
        /// Returns the Grid of the selected tab, or null when no tab is selected or its content is
        /// not exactly a Grid.
        /// </summary>
        private Grid GetCurrentPageGrid()
        {
            Grid pageGrid = null;
            foreach (RadTabItem item in GraphTabControl.Items)
            {
                if (item.IsSelected)
                {
                    if (item.Content.GetType() == typeof(Grid))
                    {
                        pageGrid = (Grid)item.Content;
                    }
                }
            }
            return pageGrid;
        }

        /// <summary>
        /// Menu items carry the target chart's Name in Tag, set in TabContextMenu_Opening. When the
        /// box has a stored horizontal window, the window is cleared and all tabs are rebuilt;
        /// otherwise nothing happens. The lookup expects a chart with that Name to exist.
        /// </summary>
        private void ResetHoZoom(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            RadMenuItem item = (RadMenuItem)sender;
            string boxName = (string)item.Tag;
            RadCartesianChart chart = this.ChildrenOfType<RadCartesianChart>().FirstOrDefault(x => x.Name == (string)item.Tag);
            CartesianAxis axis = chart.HorizontalAxis;
            GraphBoxOption boxOptions = ViewModel.GraphOptions.GetBoxOption(ViewModel.GraphTestCode, tabName, chart.Name);
            if (boxOptions != null)
            {
                if (boxOptions.HorizontalZoomRangeStart.HasValue)
                {
                    if (boxOptions.HorizontalZoomRangeEnd.HasValue)
                    {
                        ViewModel.GraphOptions.SetBoxOptionsZoomRange(ViewModel.GraphTestCode, tabName, chart.Name);
                        LoadGraphMessage graphMessage = new LoadGraphMessage();
                        graphMessage.Content = ViewModel.GraphTestCode;
                        Messenger.Default.Send(graphMessage);
                    }
                }
            }
        }

        /// <summary>
        /// Clears the page's stored vertical windows, relative and absolute, for the tab in tabName
        /// and then rebuilds, even when no window was set. If the page has no options, the method
        /// returns early.
        /// </summary>
        private void ResetVZoom(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            GraphPageOption pageOption = ViewModel.GraphOptions.GetPageOption(ViewModel.GraphTestCode, tabName);
            if (pageOption == null)
            {
                return;
            }
            if (pageOption.VerticalZoomRangeEnd.HasValue == true)
            {
                if (pageOption.VerticalZoomRangeStart.HasValue == true)
                {
                    ViewModel.GraphOptions.SetPageOptionsZoomRange(ViewModel.GraphTestCode, tabName);
                }
            }
            if (pageOption.VerticalZoomAbsRangeStart.HasValue == true)
            {
                if (pageOption.VerticalZoomAbsRangeEnd.HasValue == true)
                {
                    ViewModel.GraphOptions.SetPageOptionsAbsZoomRange(ViewModel.GraphTestCode, tabName);
                }
            }
            ViewModel.IsDirty = true;
            LoadGraphMessage graphMessage = new LoadGraphMessage();
            graphMessage.Content = ViewModel.GraphTestCode;
            Messenger.Default.Send(graphMessage);
        }

        /// <summary>
        /// Menu route to the vertical range dialog for the chart named in the item's Tag. The Name
        /// must match exactly, so a mirror is found by its trailing underscore.
        /// </summary>
        private void ChangeVerticalAxisModalOpen(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            RadMenuItem item = (RadMenuItem)sender;
            string boxName = (string)item.Tag;
            CartesianAxis axis = this.ChildrenOfType<RadCartesianChart>().FirstOrDefault(x => x.Name == (string)item.Tag).VerticalAxis;
            ChangeVerticalAxisContent(axis);
        }

        private void ChangeHorizontalAxisModalOpen(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            RadMenuItem item = (RadMenuItem)sender;
            string boxName = (string)item.Tag;
            CartesianAxis axis = this.ChildrenOfType<RadCartesianChart>().FirstOrDefault(x => x.Name == (string)item.Tag).HorizontalAxis;
            ChangeHorizontalAxisContent(axis);
        }


        /// <summary>
        /// Exports a PNG: the whole selected page Grid when the item has no Tag, otherwise the
        /// chart named in Tag. The image is first copied to the clipboard and then offered in a
        /// save dialog, with the resolution option used for both axes.
        /// </summary>
        private void RadMenuItem_Click(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            RadMenuItem item = (RadMenuItem)sender;
            Grid currentGraphGrid = GetCurrentPageGrid();
            int Resolution = ReportDataSource.CurrentOptions.GraphicOptions.ScreenResolution;
            // Resolution is clamped to 96–600: 72 becomes 96 and 1200 becomes 600.
            Resolution = Resolution < 96 ? 96 : Resolution;
            Resolution = Resolution > 600 ? 600 : Resolution;

            string testName;
            RadSaveFileDialog dialog;
            string fileName;
            string fileFolder;
            if (item.Tag == null)
            {
                using (MemoryStream img = new MemoryStream())
                {
                    // The page Grid is rendered to PNG in memory, rewound, and handed to the
                    // clipboard as a System.Drawing image.
                    currentGraphGrid.ExportToImage(img, Resolution, Resolution, new PngBitmapEncoder());
                    img.Seek(0, SeekOrigin.Begin);
                    Clipboard.SetDataObject(System.Drawing.Image.FromStream(img));
                }

                testName = ReportDataSource.CurrentTest.Name;

                // The page file is named from the test and the tab title, for example T1-Page.png.
                fileName = string.Format(CultureInfo.CurrentCulture, (string)("{0}-{1}.png"), (object)testName, (object)tabTitle);
                fileFolder = ReportDataSource.SiteFolder;

                if (currentGraphGrid != null)
                {
                    dialog = new RadSaveFileDialog();
                    dialog.Owner = this;
                    dialog.InitialDirectory = fileFolder;
                    dialog.FileName = fileName;
                    dialog.Filter = "|Image Files|*.png;";
                    dialog.ShowDialog();
                    if (dialog.DialogResult == true)
                    {
                        using (System.IO.Stream stream = dialog.OpenFile())
                        {
                            currentGraphGrid.ExportToImage(stream, Resolution, Resolution, new PngBitmapEncoder());
                        }
                    }
                }
            }
            else
            {
                RadCartesianChart chart = this.ChildrenOfType<RadCartesianChart>().FirstOrDefault(x => x.Name == (string)item.Tag);
                if (chart != null)
                {
                    using (MemoryStream img = new MemoryStream())
                    {
                        chart.ExportToImage(img, Resolution, Resolution, new PngBitmapEncoder());
                        img.Seek(0, SeekOrigin.Begin);
                        Clipboard.SetDataObject(System.Drawing.Image.FromStream(img));
                    }
                    fileFolder = ReportDataSource.SiteFolder;
                    testName = ReportDataSource.CurrentTest.Name;
                    string boxName = ViewModel.BoxDefinitions.GraphDefinitions.Find(x => x.Id == chart.Name.Trim(new char[] { '_' })).UnicodeTitle;
                    // A chart file is named from the test and the box's UnicodeTitle, found with
                    // the trimmed Name, and carries no extension of its own; the dialog filter
                    // offers png.
                    fileName = string.Format(CultureInfo.CurrentCulture, (string)("{0}-{1}"), (object)testName, (object)boxName);
                    dialog = new RadSaveFileDialog();
                    dialog.Owner = this;
                    dialog.InitialDirectory = fileFolder;
                    dialog.FileName = fileName;
                    dialog.Filter = "|Image Files|*.png;";

                    dialog.ShowDialog();
                    if (dialog.DialogResult == true)
                    {
                        using (Stream stream = dialog.OpenFile())
                        {
                            chart.ExportToImage(stream, Resolution, Resolution, new PngBitmapEncoder());
                        }
                    }
                    // After the export, the chart background is set to white.
                    chart.Background = System.Windows.Media.Brushes.White;
                }
            }
        }

        /// <summary>
        /// Adapts the chart context menu to where the click landed. When the click hit a chart, the
        /// chart items (axis changes, export, reset zoom and separators) are shown and tagged with
        /// that chart's Name; otherwise they are hidden. The reset items and the second separator
        /// then depend on whether a horizontal window is stored for that box or a vertical window
        /// for the page.
        /// </summary>
        private void TabContextMenu_Opening(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            RadCartesianChart chart = (RadCartesianChart)((RadContextMenu)sender).GetClickedElement<RadCartesianChart>();
            bool hasZoomV = false;
            bool hasZoomH = false;
            if (chart != null)
            {
                string name = chart.Name;
                RadCartesianChart RealChart = this.ChildrenOfType<RadCartesianChart>().FirstOrDefault(x => x.Name == name);
                // The horizontal window is looked up under tabName, the page whose first chart
                // loaded most recently.
                GraphBoxOption boxOption = ViewModel.GraphOptions.GetBoxOption(ViewModel.GraphTestCode, tabName, name);
                if (boxOption != null)
                {
                    if (boxOption.HorizontalZoomRangeEnd.HasValue && boxOption.HorizontalZoomRangeStart.HasValue)
                    {
                        hasZoomH = true;
                    }
                }
            }
            // attivo elementi assi verticali e zoom
            GraphPageOption pageOptions = ViewModel.GraphOptions.GetPageOption(ViewModel.GraphTestCode, tabName);
            if (pageOptions != null)
            {
                if ((pageOptions.VerticalZoomRangeStart.HasValue && pageOptions.VerticalZoomRangeEnd.HasValue) ||
                    (pageOptions.VerticalZoomAbsRangeStart.HasValue && pageOptions.VerticalZoomAbsRangeEnd.HasValue))
                {
                    hasZoomV = true;
                }
            }
            RadContextMenu menu = (RadContextMenu)sender;

            foreach (RadMenuItem childitem in ((RadContextMenu)sender).Items)
            {
                if (childitem.Name == "ChangeHAxis" || childitem.Name == "ExportGraph" || childitem.Name == "ChangeVAxis" || childitem.Name == "Separatore_1" || childitem.Name == "Separatore_2" || childitem.Name == "ResetZoom" || childitem.Name == "ResetHZoom")
                {
                    if (chart != null)
                    {
                        childitem.Tag = chart.Name;
                        childitem.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        // When the click missed every chart, the first separator stays visible if
                        // any zoom is stored, while the other chart items are hidden.
                        if (childitem.Name == "Separatore_1" && (hasZoomV | hasZoomH))
                        {
                            childitem.Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            childitem.Visibility = System.Windows.Visibility.Collapsed;
                        }

                    }
                    // These checks run after the chart test, so the reset items and the second
                    // separator follow the stored zoom whether or not a chart was clicked.
                    if ((childitem.Name == "ResetZoom" && hasZoomV) || (childitem.Name == "ResetHZoom" && hasZoomH))
                    {
                        childitem.Visibility = System.Windows.Visibility.Visible;
                    }
                    else if (childitem.Name == "ResetZoom" || childitem.Name == "ResetHZoom")
                    {
                        childitem.Visibility = System.Windows.Visibility.Collapsed;
                    }

                    if (childitem.Name == "Separatore_2" && (hasZoomV | hasZoomH))
                    {
                        childitem.Visibility = System.Windows.Visibility.Visible;
                    }
                    else if (childitem.Name == "Separatore_2")
                    {
                        childitem.Visibility = System.Windows.Visibility.Collapsed;
                    }

                }

            }
        }

        private void ChangeVerticalAxis(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
        }
    }
}
