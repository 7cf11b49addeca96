/*
 * Builds a tabbed set of Telerik cartesian charts for the tests held by SiteGraphsViewModel, and
 * keeps each chart's axis limits and zoom in the view model's GraphOptions so they survive a
 * rebuild. A LoadGraphMessage makes LoadGraphs create one empty tab per visible page. Selecting a
 * tab runs ComposeTab, which creates that page's charts, series, axes and titles, and the first
 * chart's Loaded event reapplies the stored zoom through ApplyZoom. Zoom and pan events on one
 * chart are written back to GraphOptions and copied to related charts on the page;
 * ViewModel.IsLoading is raised while the code changes zoom itself, so those handlers skip their
 * own echoes. Axis dialogs and reset menu items write GraphOptions and then send LoadGraphMessage
 * to rebuild every tab, while two one-shot timers later turn IsLoading and the scroll bar off from
 * a background thread through the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using GalaSoft.MvvmLight.Messaging;
using Sdmt.BusinessObjects;
using Sdmt.Classes;
using ExtensionMethods;
using Sdmt.Model;
using Sdmt.ViewModel;
using Telerik.Charting;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ChartView;
using Telerik.Windows.Media.Imaging;
using FontWeight = System.Windows.FontWeight;
using Path = System.Windows.Shapes.Path;

namespace Sdmt
{
    /// <summary>
    /// Interaction logic for SiteGraphsView.xaml
    /// </summary>
    public partial class SiteGraphsView : GraphsViewBase
    {
        /// <summary>
        /// Binding from ViewModel.ScrollBarVisible to the visibility of the pan/zoom bar.
        /// LoadGraphs rebuilds it each time and puts it inside ScrollBarStyle, which CreateAxes
        /// then adds to each GraphType 0 or 1 chart.
        /// </summary>
        Binding ScrollBarBinding;

        /// <summary>
        /// Returns null when DataContext is not a SiteGraphsViewModel. Several handlers below read
        /// it without a null check, so they rely on the DataContext being set before any chart
        /// event or message arrives.
        /// </summary>
        private SiteGraphsViewModel ViewModel
        {
            get
            {
                return DataContext as SiteGraphsViewModel;
            }
        }

        /// <summary>
        /// One-shot 1000 ms timer. With AutoReset false, Elapsed fires once per Start, so each
        /// ResetIsLoadingTimer call moves the moment IsLoading is cleared a full second later.
        /// Elapsed runs on a thread-pool thread, which is why IsLoadingOff goes through the
        /// dispatcher.
        /// </summary>
        private System.Timers.Timer IsLoadingTimer = new(1000) { AutoReset = false };
        /// <summary>
        /// One-shot 10000 ms timer that hides the pan/zoom scroll bar ten seconds after the last
        /// zoom, pan or double-click that showed it or restarted it.
        /// </summary>
        private System.Timers.Timer ScrollBarTimer = new(10000) { AutoReset = false };

        double Zpmax = 0;
        double Zpmin = 0;
        double ZpAbsMax = 0;
        double Zsmax = 0;
        double Zsmin = 0;
        double ZsAbsMax = 0;
        /// <summary>
        /// Name of the tab whose first chart most recently raised ChartLoaded. ResetHoZoom,
        /// ResetVZoom and TabContextMenu_Opening key GraphOptions by this field, so they act on
        /// that page. The local variable of the same name in ComposeTab does not change it.
        /// </summary>
        string tabName = string.Empty;
        /// <summary>
        /// Marker styles filled in by InitGraphics; BlackDots marks the dot series drawn over "Uo"
        /// lines in ComposeTab.
        /// </summary>
        Style BlackDots, RedDots;

        public SiteGraphsView()
        {
            // The wait cursor set here stays until SiteGraphsView_Loaded clears it, covering the
            // time taken by InitializeComponent.
            Mouse.OverrideCursor = Cursors.Wait;
            // Creates the shared styles (plot area border, dotted line, point markers) once;
            // ComposeTab and CreateAxes reuse them for every chart they build later.
            InitGraphics();

            InitializeComponent();

            // The worker thread only tests FScale and then blocks on Dispatcher.Invoke, so the
            // FScaleEvaluation is always constructed on the UI thread. The constructor itself does
            // not wait for that thread.
            Thread thread = new(() =>
            {
                if (ReportDataSource.FScale == null)
                    Application.Current.Dispatcher.Invoke(new Action(() => { ReportDataSource.FScale = new FScaleEvaluation(""); }));
            });
            thread.Start();

            // Registers this view as recipient. LoadGraphMessage starts the full tab rebuild, and
            // the axis dialogs and reset handlers in this class send that same message back to
            // themselves to trigger it.
            Messenger.Default.Register<LoadGraphMessage>(this, LoadGraphs);
            Messenger.Default.Register<RedrawChartsMessage>(this, RedrawCharts);
            // Removing each handler before adding it keeps exactly one subscription per timer even
            // if this wiring ran more than once for the same timer instance.
            ScrollBarTimer.Elapsed -= HideScrollBar;
            ScrollBarTimer.Elapsed += HideScrollBar;
            IsLoadingTimer.Elapsed -= IsLoadingOff;
            IsLoadingTimer.Elapsed += IsLoadingOff;
            Loaded += SiteGraphsView_Loaded;
        }

        /// <summary>
        /// Clears the wait cursor from the constructor once the view has been loaded into the
        /// visual tree.
        /// </summary>
        private void SiteGraphsView_Loaded(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Finds the content Grid of the first selected tab. Returns null when the tab control, its
        /// items, a selected tab or its content is absent. The hard cast means non-Grid content
        /// would throw here, whereas GetCurrentPageGrid skips it.
        /// </summary>
        private Grid CurrentGrid()
        {
            RadTabItem selectedTab = null;
            Grid graphGrid = null;
            if (SiteGraphTabControl != null && SiteGraphTabControl.Items != null)
            {
                // The loop stops at the first selected item, so with several selected tabs only
                // the earliest in Items order is used.
                foreach (RadTabItem item in SiteGraphTabControl.Items)
                {
                    if (item.IsSelected)
                    {
                        selectedTab = item;
                        break;
                    }
                }
                if (selectedTab != null && selectedTab.Content != null)
                {
                    graphGrid = (Grid)selectedTab.Content;
                }

            }
            return graphGrid;
        }

        #region Scrollbar and Isloading properties
        /// <summary>
        /// Stop followed by Start restarts the whole one-second wait. A burst of loads therefore
        /// keeps IsLoading true until one second after the last of them.
        /// </summary>
        protected void ResetIsLoadingTimer()
        {
            if (IsLoadingTimer.Enabled)
            {
                IsLoadingTimer.Stop();
            }
            IsLoadingTimer.Start();
        }

        /// <summary>
        /// Timer callback on a thread-pool thread. The view-model change goes through
        /// Application.Current.Dispatcher.Invoke, which blocks this thread until the UI thread has
        /// applied it.
        /// </summary>
        protected void IsLoadingOff(object sender, System.Timers.ElapsedEventArgs e)
        {
            IsLoadingTimer.Stop();
            Application.Current.Dispatcher.Invoke(new Action(() => { IsLoadingFalse(); }));
        }
        /// <summary>
        /// Writes IsLoading only when it is currently true, and does nothing when the DataContext
        /// is no longer a SiteGraphsViewModel.
        /// </summary>
        private void IsLoadingFalse()
        {
            if (ViewModel != null && ViewModel.IsLoading)
                ViewModel.IsLoading = false;
        }

        /// <summary>
        /// Same restart pattern as ResetIsLoadingTimer, giving a fresh ten-second window after each
        /// zoom, pan or show.
        /// </summary>
        protected void ResetScrollBarTimer()
        {
            if (ScrollBarTimer.Enabled)
            {
                ScrollBarTimer.Stop();
            }
            ScrollBarTimer.Start();
        }

        /// <summary>
        /// Runs off the UI thread, so hiding the bar is marshalled through the dispatcher like
        /// IsLoadingOff.
        /// </summary>
        protected void HideScrollBar(object sender, System.Timers.ElapsedEventArgs e)
        {
            ScrollBarTimer.Stop();
            Application.Current.Dispatcher.Invoke(new Action(() => { ScrollBarVisibleFalse(); }));
        }

        private void ScrollBarVisibleFalse()
        {
            if (ViewModel != null && ViewModel.ScrollBarVisible)
                ViewModel.ScrollBarVisible = false;
        }

        /// <summary>
        /// Double-click handler wired in SetChartProperties. A hidden bar is shown and its
        /// ten-second timer started. A visible bar is hidden at once only when the click's
        /// OriginalSource is exactly a Canvas; GetType equality means subclasses do not count. Any
        /// other click leaves it visible and the timer running.
        /// </summary>
        private void ScrollbarToggle(object sender, MouseButtonEventArgs e)
        {
            if (!ViewModel.ScrollBarVisible)
            {
                ViewModel.ScrollBarVisible = true;
                ResetScrollBarTimer();
            }
            else
            {
                // The Canvas test limits manual hiding to clicks on that element type; other parts
                // of the chart fall through and do nothing.
                if (e.OriginalSource.GetType() == typeof(Canvas))
                {
                    ScrollBarTimer.Stop();
                    ViewModel.ScrollBarVisible = false;
                }
            }
        }
        #endregion
        #region ChartPropertyHandlers
        /// <summary>
        /// Stores a user zoom and mirrors it across the page. Nothing happens while IsLoading is
        /// true, which is how the zoom changes made by the loops below, by ApplyZoom and by
        /// RedrawCharts avoid being stored again. The scroll bar appears only when a zoom dimension
        /// changes beyond three decimals; for example, 1.00004 to 1.00009 rounds to 1.000 both
        /// times.
        /// </summary>
        protected void ZoomChanged(object sender, ChartZoomChangedEventArgs e)
        {
            if (e is not null && !ViewModel.IsLoading)
            {
                if (Math.Round(e.NewZoom.Height, 3) != Math.Round(e.PreviousZoom.Height, 3) || Math.Round(e.NewZoom.Width, 3) != Math.Round(e.PreviousZoom.Width, 3))
                {
                    ViewModel.ScrollBarVisible = true;
                    ResetScrollBarTimer();
                }
                // Exact type comparison: only a RadCartesianChart itself is handled, not a
                // subclass.
                if (sender is not null && sender.GetType() == typeof(RadCartesianChart))
                {
                    RadCartesianChart chart = (RadCartesianChart)sender;
                    Grid graphGrid = GetPageGrid(chart);
                    string tabActive = GetTabName(chart);
                    // Horizontal zoom is kept per box. The visible part is turned from fractions
                    // into axis values; for example, ActualRange 0..20 with
                    // HorizontalZoomRangeStart 0.25 and HorizontalZoomRangeEnd 0.75 stores 5 and
                    // 15 under the chart name without underscores.
                    if (e.NewZoom.Width != e.PreviousZoom.Width)
                    {
                        NumericalAxis axis = (NumericalAxis)chart.HorizontalAxis;
                        double previousMinH = axis.ActualRange.Minimum + ((axis.ActualRange.Maximum - axis.ActualRange.Minimum) * chart.HorizontalZoomRangeStart);
                        double previousMaxH = axis.ActualRange.Minimum + ((axis.ActualRange.Maximum - axis.ActualRange.Minimum) * chart.HorizontalZoomRangeEnd);
                        // The underscore trim makes the depth chart and its AbsAxis companion
                        // share one stored box entry.
                        ViewModel.GraphOptions.SetBoxOptionsZoomRange(ViewModel.GraphTestCode, tabActive, ((RadCartesianChart)sender).Name.Trim('_'), previousMinH, previousMaxH);
                        ViewModel.IsDirty = true;
                        // IsLoading is raised around the loop so the ZoomChanged events fired by
                        // each c.Zoom assignment return at once instead of saving and propagating
                        // again. The previous value is restored rather than cleared, so an outer
                        // load already in progress stays in force.
                        bool prevLoading = ViewModel.IsLoading;
                        ViewModel.IsLoading = true;
                        foreach (RadCartesianChart c in graphGrid.FindVisualChildren<RadCartesianChart>())
                        {
                            // Charts whose Tag is not a ChartTag are passed over. Only GraphType 0
                            // or 1 charts take part in zoom sharing.
                            if (c.Tag.GetType() == typeof(ChartTag))
                            {
                                if (((ChartTag)c.Tag).GraphType == 0 || ((ChartTag)c.Tag).GraphType == 1)
                                {
                                    // Trim('_') matches the chart named Id with its companion
                                    // named Id_, so both keep the same horizontal zoom even though
                                    // only one of them is visible at a time.
                                    if (c.Name.Trim('_') == chart.Name.Trim('_'))
                                    {
                                        // Only the width comes from the event; each chart keeps
                                        // its own vertical zoom height.
                                        Size chartSize = new(e.NewZoom.Width, c.Zoom.Height);
                                        c.Zoom = chartSize;
                                    }
                                }
                            }
                        }
                        ViewModel.IsLoading = prevLoading;
                    }
                    // Vertical zoom is kept per page. AbsAxis charts store it in the abs zoom
                    // range and the others in the plain range, so the two vertical scales keep
                    // separate settings.
                    if (e.NewZoom.Height != e.PreviousZoom.Height)
                    {
                        NumericalAxis axis = (NumericalAxis)chart.VerticalAxis;
                        double previousMin = axis.ActualRange.Minimum + ((axis.ActualRange.Maximum - axis.ActualRange.Minimum) * chart.VerticalZoomRangeStart);
                        double previousMax = axis.ActualRange.Minimum + ((axis.ActualRange.Maximum - axis.ActualRange.Minimum) * chart.VerticalZoomRangeEnd);
                        // The cast assumes the sender's Tag is a ChartTag; every chart ComposeTab
                        // builds is tagged that way.
                        if (((ChartTag)chart.Tag).AbsAxis)
                        {
                            ViewModel.GraphOptions.SetPageOptionsAbsZoomRange(ViewModel.GraphTestCode, tabActive, previousMin, previousMax);
                        }
                        else
                        {
                            ViewModel.GraphOptions.SetPageOptionsZoomRange(ViewModel.GraphTestCode, tabActive, previousMin, previousMax);
                        }
                        ViewModel.IsDirty = true;
                        bool prevLoading = ViewModel.IsLoading;
                        ViewModel.IsLoading = true;
                        foreach (RadCartesianChart c in graphGrid.FindVisualChildren<RadCartesianChart>())
                        {
                            if (c.Tag.GetType() == typeof(ChartTag))
                            {
                                if (((ChartTag)c.Tag).GraphType == 0 || ((ChartTag)c.Tag).GraphType == 1)
                                {
                                    // Charts are grouped by the IsInverse flag of their vertical
                                    // axis. CreateAxes sets it to false on every AbsAxis chart and
                                    // to box.VAxis.IsInverse on the others, so when the box axis
                                    // is inverted, depth charts and AbsAxis charts fall into
                                    // separate groups.
                                    if (((LineAxis)c.VerticalAxis).IsInverse == ((LineAxis)chart.VerticalAxis).IsInverse)
                                    {
                                        Size chartSize = new(c.Zoom.Width, e.NewZoom.Height);
                                        c.Zoom = chartSize;
                                    }
                                }
                            }
                        }
                        // Restores the IsLoading state saved before this loop, as in the
                        // horizontal branch.
                        ViewModel.IsLoading = prevLoading;
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same store-and-mirror scheme as ZoomChanged, applied to pan offsets. A
        /// horizontal pan rewrites the chart's box zoom range and is copied to the same-named
        /// chart. A vertical pan rewrites the page zoom range and is copied to every GraphType 0 or
        /// 1 chart with the same IsInverse flag. Here the abs or plain page range is picked by
        /// ViewModel.ShowZabs rather than by the chart's own tag.
        /// </summary>
        protected void PanOffsetChanged(object sender, ChartPanOffsetChangedEventArgs e)
        {
            if (e is not null && !ViewModel.IsLoading)
            {
                // Any pan beyond three decimals restarts the hide timer. Unlike ZoomChanged, it
                // does not make a hidden scroll bar visible.
                if (Math.Round(e.NewPanOffset.X, 3) != Math.Round(e.PreviousPanOffset.X, 3) || Math.Round(e.NewPanOffset.Y, 3) != Math.Round(e.PreviousPanOffset.Y, 3))
                {
                    ResetScrollBarTimer();
                }
                if (sender is not null && sender.GetType() == typeof(RadCartesianChart))
                {
                    RadCartesianChart chart = (RadCartesianChart)sender;
                    Grid graphGrid = GetPageGrid(chart);
                    string tabActive = GetTabName(chart);
                    // The horizontal test compares raw offsets while the vertical test below
                    // compares rounded ones, so a tiny vertical move that rounds to the same
                    // thousandth is ignored.
                    if (e.NewPanOffset.X != e.PreviousPanOffset.X)
                    {
                        NumericalAxis axis = (NumericalAxis)chart.HorizontalAxis;
                        // Same conversion as in ZoomChanged: ActualRange.Minimum plus the range
                        // width times each zoom fraction gives the stored axis values.
                        double previousMinH = axis.ActualRange.Minimum + ((axis.ActualRange.Maximum - axis.ActualRange.Minimum) * chart.HorizontalZoomRangeStart);
                        double previousMaxH = axis.ActualRange.Minimum + ((axis.ActualRange.Maximum - axis.ActualRange.Minimum) * chart.HorizontalZoomRangeEnd);
                        ViewModel.GraphOptions.SetBoxOptionsZoomRange(ViewModel.GraphTestCode, tabActive, ((RadCartesianChart)sender).Name.Trim('_'), previousMinH, previousMaxH);
                        ViewModel.IsDirty = true;
                        bool prevLoading = ViewModel.IsLoading;
                        // Raised so that the PanOffset assignments below do not re-enter this
                        // handler and store again.
                        ViewModel.IsLoading = true;
                        foreach (RadCartesianChart c in graphGrid.FindVisualChildren<RadCartesianChart>())
                        {
                            if (c.Tag.GetType() == typeof(ChartTag))
                            {
                                if (((ChartTag)c.Tag).GraphType == 0 || ((ChartTag)c.Tag).GraphType == 1)
                                {
                                    if (c.Name.Trim('_') == chart.Name.Trim('_'))
                                    {
                                        // Offsets are written rounded to three decimals, and the
                                        // vertical part keeps the target chart's own offset.
                                        c.PanOffset = new Point(Math.Round(e.NewPanOffset.X, 3), Math.Round(c.PanOffset.Y, 3));
                                    }
                                }
                            }
                        }
                        ViewModel.IsLoading = prevLoading;
                    }
                    if (Math.Round(e.NewPanOffset.Y, 3) != Math.Round(e.PreviousPanOffset.Y, 3))
                    {
                        NumericalAxis axis = (NumericalAxis)chart.VerticalAxis;
                        double previousMin = axis.ActualRange.Minimum + ((axis.ActualRange.Maximum - axis.ActualRange.Minimum) * chart.VerticalZoomRangeStart);
                        double previousMax = axis.ActualRange.Minimum + ((axis.ActualRange.Maximum - axis.ActualRange.Minimum) * chart.VerticalZoomRangeEnd);
                        // ShowZabs reflects which chart of each pair is visible, and that decides
                        // which page range receives the new values.
                        if (ViewModel.ShowZabs)
                        {
                            ViewModel.GraphOptions.SetPageOptionsAbsZoomRange(ViewModel.GraphTestCode, tabActive, previousMin, previousMax);
                        }
                        else
                        {
                            ViewModel.GraphOptions.SetPageOptionsZoomRange(ViewModel.GraphTestCode, tabActive, previousMin, previousMax);
                        }
                        ViewModel.IsDirty = true;
                        bool prevLoading = ViewModel.IsLoading;
                        ViewModel.IsLoading = true;
                        foreach (RadCartesianChart c in graphGrid.FindVisualChildren<RadCartesianChart>())
                        {
                            if (c.Tag.GetType() == typeof(ChartTag))
                            {
                                if (((ChartTag)c.Tag).GraphType == 0 || ((ChartTag)c.Tag).GraphType == 1)
                                {
                                    if (((LineAxis)c.VerticalAxis).IsInverse == ((LineAxis)chart.VerticalAxis).IsInverse)
                                    {
                                        // Only the vertical offset is copied; each chart keeps its
                                        // own horizontal pan.
                                        c.PanOffset = new Point(Math.Round(c.PanOffset.X, 3), Math.Round(e.NewPanOffset.Y, 3));
                                    }
                                }
                            }
                        }
                        ViewModel.IsLoading = prevLoading;
                    }
                }
            }
        }

        #endregion

        #region Context Menu Handlers
        /// <summary>
        /// Context-menu entry. TabContextMenu_Opening stored the clicked chart's Name in this
        /// item's Tag; the name is used here to find the chart and open the dialog on its vertical
        /// axis.
        /// </summary>
        private void ChangeVerticalAxisModalOpen(object sender, RadRoutedEventArgs e)
        {
            RadMenuItem r = (RadMenuItem)sender;
            CartesianAxis vertAxis = this.ChildrenOfType<RadCartesianChart>().FirstOrDefault(x => x.Name == (string)r.Tag).VerticalAxis;
            ChangeVerticalAxisContent(vertAxis);
        }

        /// <summary>
        /// Right-click handler that CreateAxes attaches to linear vertical axes, so the sender is
        /// the axis itself. Setting Handled stops the routed MouseRightButtonUp from bubbling
        /// further.
        /// </summary>
        private void ChangeVerticalAxis(object sender, MouseButtonEventArgs? e)
        {
            if (sender != null && e != null)
            {
                ChangeVerticalAxisContent(sender);
                e.Handled = true;
            }
        }
        /// <summary>
        /// Opens ChangeVAxisView for one vertical axis, then stores the chosen range for both the
        /// depth axis and the AbsAxis axis of the page and rebuilds the charts. The dialog is
        /// filled from the page options when they exist and from the axis ActualRange otherwise.
        /// ActualMin and ActualMax always carry the range that is currently shown.
        /// </summary>
        private void ChangeVerticalAxisContent(object sender)
        {
            NumericalAxis axis = (NumericalAxis)sender;
            RadCartesianChart chart = (RadCartesianChart)axis.Chart;
            string tabActive = GetTabName(chart);

            // A chart whose Tag is not a ChartTag is treated as a non-abs GraphType 0 chart.
            ChartTag tag = chart.Tag.GetType() == typeof(ChartTag) ? (ChartTag)chart.Tag : new ChartTag(0, false);
            double? prevMin = null;
            double? prevMax = null;
            // The current test's Zabs is the reference used below to convert values between the
            // two vertical scales.
            double currentZabs = ReportDataSource.CurrentTest.Zabs;
            // Page options are keyed by the test code and by the tab name GetTabName returns for
            // this chart.
            GraphPageOption pageOptions = ViewModel.GraphOptions.GetPageOption(ViewModel.GraphTestCode, tabActive);

            DialogAxisValues frm = new()
            {
                Title = Sdmt.Properties.Testi.ChangeVerticalAxis
            };
            // The box is looked up by the chart name without underscores, so the companion chart
            // shows the same graph title in the dialog.
            GraphDefinition graphDefinition = ViewModel.BoxDefinitions.GraphDefinitions.Find(x => x.Id == chart.Name.Trim('_'));
            if (graphDefinition != null && graphDefinition.UnicodeTitle != null)
            {
                frm.TitleGraph = graphDefinition.UnicodeTitle;
            }
            if (pageOptions != null)
            {
                if (tag.AbsAxis)
                {
                    frm.AbsAxis = true;
                    frm.MinValue = prevMin = pageOptions.VAxisAbsMin != null ? pageOptions.VAxisAbsMax : axis.ActualRange.Maximum;
                    frm.MaxValue = prevMax = pageOptions.VAxisAbsMax != null ? pageOptions.VAxisAbsMin : axis.ActualRange.Minimum;
                    frm.MinValueDefault = pageOptions.VAxisMinDefault != null ? currentZabs - pageOptions.VAxisAbsMinDefault : axis.ActualRange.Maximum;
                    frm.MinAbsValueDefault = pageOptions.VAxisMinDefault != null ? currentZabs - pageOptions.VAxisAbsMinDefault : axis.ActualRange.Maximum;
                    frm.MaxValueDefault = pageOptions.VAxisMaxDefault != null ? currentZabs - pageOptions.VAxisAbsMaxDefault : axis.ActualRange.Minimum;
                    frm.MaxAbsValueDefault = pageOptions.VAxisMaxDefault != null ? currentZabs - pageOptions.VAxisAbsMaxDefault : axis.ActualRange.Minimum;
                }
                else
                {
                    // Plain axis: each stored value is used when present, and the visible range
                    // fills any gap.
                    frm.AbsAxis = false;
                    frm.MinValue = prevMin = pageOptions.VAxisMin != null ? pageOptions.VAxisMin : axis.ActualRange.Minimum;
                    frm.MaxValue = prevMax = pageOptions.VAxisMax != null ? pageOptions.VAxisMax : axis.ActualRange.Maximum;
                    frm.MinValueDefault = pageOptions.VAxisMinDefault != null ? pageOptions.VAxisMinDefault : axis.ActualRange.Minimum;
                    frm.MaxValueDefault = pageOptions.VAxisMaxDefault != null ? pageOptions.VAxisMaxDefault : axis.ActualRange.Maximum;
                }
            }
            else
            {
                // With no stored page options, the current values and the defaults all come from
                // the visible range. On an AbsAxis chart the dialog's Min is filled from
                // ActualRange.Maximum and its Max from ActualRange.Minimum.
                if (tag.AbsAxis)
                {
                    frm.AbsAxis = true;
                    frm.MinValue = frm.MinValueDefault = frm.MinAbsValueDefault = axis.ActualRange.Maximum;
                    frm.MaxValue = frm.MaxValueDefault = frm.MaxAbsValueDefault = axis.ActualRange.Minimum;
                }
                else
                {
                    frm.AbsAxis = false;
                    frm.MinValue = frm.MinValueDefault = frm.MinAbsValueDefault = axis.ActualRange.Minimum;
                    frm.MaxValue = frm.MaxValueDefault = frm.MaxAbsValueDefault = axis.ActualRange.Maximum;
                }
            }
            frm.ActualMin = axis.ActualRange.Minimum;
            frm.ActualMax = axis.ActualRange.Maximum;

            // ShowDialog returns a nullable bool; only an explicit true applies the dialog values,
            // so cancel or close does nothing.
            ChangeVAxisView f = new(frm);
            if (f.ShowDialog() == true)
            {
                // Continues only on a real change. Without page options any non-null bound counts.
                // With page options a bound must differ from the value shown when the dialog
                // opened, and null against a number counts as different.
                if (((pageOptions == null) && (frm.MinValue != null || frm.MaxValue != null)) || ((pageOptions != null) && (frm.MinValue != prevMin || frm.MaxValue != prevMax)))
                {
                    bool getZoom = false;
                    Grid graphGrid = GetPageGrid(chart);
                    // The chart zoom is reset to 0..1, and the stored zoom ranges are cleared
                    // below, so a zoom saved against the old limits is not reapplied to the new
                    // ones.
                    chart.VerticalZoomRangeStart = 0;
                    chart.VerticalZoomRangeEnd = 1;
                    // For an AbsAxis chart, the dialog values are stored as the abs axis with
                    // MaxValue in the first bound slot and MinValue in the second. They are then
                    // converted to depth values as currentZabs minus each value. For example,
                    // currentZabs 100, MinValue 90 and MaxValue 70 give minAssoluto 30 and
                    // maxAssoluto 10, and the depth axis is stored with 10 first and 30 second.
                    if (tag.AbsAxis)
                    {
                        ViewModel.GraphOptions.SetPageOptionsAbsAxis(ViewModel.GraphTestCode, tabActive, frm.MaxValue, frm.MinValue, frm.MinAbsValueDefault, frm.MaxAbsValueDefault);
                        ViewModel.GraphOptions.SetPageOptionsAbsZoomRange(ViewModel.GraphTestCode, tabActive, null, null);

                        double? minAssoluto = currentZabs - frm.MaxValue;
                        double? maxAssoluto = currentZabs - frm.MinValue;
                        // The defaults are converted the same way, so a later reset on the depth
                        // scale lands on the same span.
                        double? minAssolutoDefault = currentZabs - frm.MaxValueDefault;
                        double? maxAssolutoDefault = currentZabs - frm.MinValueDefault;
                        ViewModel.GraphOptions.SetPageOptionsAxis(ViewModel.GraphTestCode, tabActive, maxAssoluto, minAssoluto, maxAssolutoDefault, minAssolutoDefault);
                        ViewModel.GraphOptions.SetPageOptionsZoomRange(ViewModel.GraphTestCode, tabActive, null, null);

                        // Min and Max are swapped back, so the axis assignments below receive 70
                        // and 90 from the example, lower bound first.
                        double? max = frm.MaxValue;
                        frm.MaxValue = frm.MinValue;
                        frm.MinValue = max;

                        getZoom = true;
                    }
                    else
                    {
                        // Plain axis: the values are stored as entered, and the abs page axis is
                        // derived from them. For example, currentZabs 100, MinValue 10 and
                        // MaxValue 30 give abs bounds 70 and 90.
                        ViewModel.GraphOptions.SetPageOptionsAxis(ViewModel.GraphTestCode, tabActive, frm.MinValue, frm.MaxValue, frm.MinValueDefault, frm.MaxValueDefault);
                        ViewModel.GraphOptions.SetPageOptionsZoomRange(ViewModel.GraphTestCode, tabActive, null, null);

                        double? minAssoluto = currentZabs - frm.MaxValue;
                        double? maxAssoluto = currentZabs - frm.MinValue;
                        ViewModel.GraphOptions.SetPageOptionsAbsAxis(ViewModel.GraphTestCode, tabActive, minAssoluto, maxAssoluto, frm.MinAbsValueDefault, frm.MaxAbsValueDefault);
                        ViewModel.GraphOptions.SetPageOptionsAbsZoomRange(ViewModel.GraphTestCode, tabActive, null, null);

                        getZoom = true;
                    }

                    // Marks the options as changed so they are treated as unsaved.
                    ViewModel.IsDirty = true;
                    // A null bound returns the axis to an automatic range by setting the matching
                    // infinity. With a fixed minimum on a LinearAxis, TickOrigin becomes its
                    // ceiling; for example, 2.3 gives 3, so ticks start on a whole number.
                    if (frm.MinValue != null)
                    {
                        axis.Minimum = frm.MinValue.Value;
                        if (axis.GetType() == typeof(LinearAxis))
                            ((LinearAxis)axis).TickOrigin = (decimal)Math.Ceiling(axis.Minimum);
                    }
                    else if (!double.IsNegativeInfinity(axis.Minimum))
                    {
                        axis.Minimum = double.NegativeInfinity;
                        getZoom = true;
                    }

                    // The upper bound follows the same pattern: a fixed value is applied directly,
                    // and null turns the axis back to automatic.
                    if (frm.MaxValue != null)
                        axis.Maximum = frm.MaxValue.Value;
                    else if (!double.IsPositiveInfinity(axis.Maximum))
                    {
                        axis.Maximum = double.PositiveInfinity;
                        getZoom = true;
                    }

                    // Sending LoadGraphMessage runs LoadGraphs, which rebuilds every tab.
                    // ComposeTab then reads the limits just stored in GraphOptions when it creates
                    // the new charts.
                    if (getZoom)
                    {
                        LoadGraphMessage msg = new() { Content = ViewModel.GraphTestCode };
                        Messenger.Default.Send(msg);
                    }
                    else
                    {
                        bool prevLoading = ViewModel.IsLoading;
                        ViewModel.IsLoading = true;
                        foreach (RadCartesianChart c in graphGrid.FindVisualChildren<RadCartesianChart>())
                        {
                            if (c.Tag.GetType() == typeof(ChartTag) && ((ChartTag)c.Tag).AbsAxis == tag.AbsAxis)
                            {
                                if (((ChartTag)c.Tag).GraphType == 0 || ((ChartTag)c.Tag).GraphType == 1)
                                {
                                    c.VerticalZoomRangeStart = 0;
                                    c.VerticalZoomRangeEnd = 1;
                                    LinearAxis verticalAxis = (LinearAxis)c.VerticalAxis;
                                    verticalAxis.Minimum = axis.Minimum;
                                    verticalAxis.Maximum = axis.Maximum;
                                }
                            }
                        }
                        ViewModel.IsLoading = prevLoading;
                    }
                }
            }
        }

        /// <summary>
        /// Horizontal counterpart of ChangeVerticalAxisModalOpen; it uses the chart name stored in
        /// the menu item's Tag to reach the horizontal axis.
        /// </summary>
        private void ChangeHorizontalAxisModalOpen(object sender, RadRoutedEventArgs e)
        {
            RadMenuItem r = (RadMenuItem)sender;
            CartesianAxis horAxis = this.ChildrenOfType<RadCartesianChart>().FirstOrDefault(x => x.Name == (string)r.Tag).HorizontalAxis;
            ChangeHorizontalAxisContent(horAxis);
        }

        /// <summary>
        /// Right-click handler that CreateAxes attaches to the horizontal axis of GraphType 0 or 1
        /// charts. The event is marked handled after the dialog closes.
        /// </summary>
        private void ChangeHorizontalAxis(object sender, MouseButtonEventArgs? e)
        {
            if (sender != null && e != null)
            {
                ChangeHorizontalAxisContent(sender);
                e.Handled = true;
            }
        }
        /// <summary>
        /// Horizontal limits are stored per box (test code, tab, chart name without underscores),
        /// not per page like the vertical ones. When a GraphDefinition matches, the dialog also
        /// gets its unit and number of decimals.
        /// </summary>
        private void ChangeHorizontalAxisContent(object sender)
        {
            NumericalAxis axis = (NumericalAxis)sender;
            RadCartesianChart chart = (RadCartesianChart)axis.Chart;
            string tabActive = GetTabName(chart);

            GraphBoxOption boxOptions = ViewModel.GraphOptions.GetBoxOption(ViewModel.GraphTestCode, tabActive, chart.Name.Trim('_'));

            DialogAxisValues frm = new DialogAxisValues() { Title = Sdmt.Properties.Testi.ChangeHorizontalAxis };

            GraphDefinition graphDefinition = ViewModel.BoxDefinitions.GraphDefinitions.Find(x => x.Id == chart.Name.Trim('_'));
            if (graphDefinition != null)
            {
                frm.Unit = graphDefinition.Unit;
                frm.NumberDecimal = graphDefinition.NumberDecimal;
                if (graphDefinition.UnicodeTitle != null)
                {
                    frm.TitleGraph = graphDefinition.UnicodeTitle;
                }
            }
            // Stored box values are shown when present, and the visible range fills any gap.
            // ActualMin and ActualMax are set only in the branch below, when no box option exists.
            if (boxOptions != null)
            {
                frm.MinValue = boxOptions.HAxisMin != null ? boxOptions.HAxisMin : axis.ActualRange.Minimum;
                frm.MaxValue = boxOptions.HAxisMax != null ? boxOptions.HAxisMax : axis.ActualRange.Maximum;
                frm.MinValueDefault = boxOptions.HAxisMinDefault != null ? boxOptions.HAxisMinDefault : axis.ActualRange.Minimum;
                frm.MaxValueDefault = boxOptions.HAxisMaxDefault != null ? boxOptions.HAxisMaxDefault : axis.ActualRange.Maximum;
            }
            else
            {
                frm.ActualMin = axis.ActualRange.Minimum;
                frm.ActualMax = axis.ActualRange.Maximum;
                frm.MinValueDefault = axis.ActualRange.Minimum;
                frm.MaxValueDefault = axis.ActualRange.Maximum;
                frm.MinValue = axis.ActualRange.Minimum;
                frm.MaxValue = axis.ActualRange.Maximum;
            }

            // Only an explicit true result from the dialog applies its values.
            ChangeAxisView f = new(frm);
            if (f.ShowDialog() == true)
            {
                // The change test compares the dialog values with the stored HAxisMin and
                // HAxisMax, not with the values the dialog was filled with. With box options whose
                // bounds are null, any non-null dialog value therefore counts as a change.
                if (((boxOptions == null) && (frm.MinValue != null || frm.MaxValue != null)) || ((boxOptions != null) && (frm.MinValue != boxOptions.HAxisMin || frm.MaxValue != boxOptions.HAxisMax)))
                {
                    bool getZoom = false;
                    Grid graphGrid = GetPageGrid((RadCartesianChart)axis.Chart);
                    // Horizontal zoom is reset and the stored box zoom range is cleared, so a zoom
                    // saved against the old limits is not reapplied.
                    chart.HorizontalZoomRangeStart = 0;
                    chart.HorizontalZoomRangeEnd = 1;

                    // Limits and defaults go to the box entry of this chart name. A rebuild
                    // applies them to both charts of a pair in ComposeTab.
                    ViewModel.GraphOptions.SetBoxOptionsAxis(ViewModel.GraphTestCode, tabActive, chart.Name.Trim('_'), frm.MinValue, frm.MaxValue, frm.MinValueDefault, frm.MaxValueDefault);
                    ViewModel.GraphOptions.SetBoxOptionsZoomRange(ViewModel.GraphTestCode, tabActive, chart.Name.Trim('_'), null, null);
                    ViewModel.IsDirty = true;

                    // getZoom is set only when a bound turns from fixed to automatic, and in that
                    // case the page is rebuilt through LoadGraphMessage. Otherwise only this axis
                    // changes now, and the stored box options carry the limits into later
                    // rebuilds.
                    if (frm.MinValue != null)
                        axis.Minimum = frm.MinValue.Value;
                    else if (!double.IsNegativeInfinity(axis.Minimum))
                    {
                        axis.Minimum = double.NegativeInfinity;
                        getZoom = true;
                    }

                    if (frm.MaxValue != null)
                        axis.Maximum = frm.MaxValue.Value;
                    else if (!double.IsPositiveInfinity(axis.Maximum))
                    {
                        axis.Maximum = double.PositiveInfinity;
                        getZoom = true;
                    }

                    if (getZoom)
                    {
                        LoadGraphMessage msg = new() { Content = ViewModel.GraphTestCode };
                        Messenger.Default.Send(msg);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// XAML Loaded handler: the view starts with the scroll bar hidden.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.ViewModel.ScrollBarVisible = false;
        }

        /// <summary>
        /// Rebuilds the tab set from scratch; the message content is not read. Only empty tabs with
        /// their legend and column layout are made here. A page's charts are created when its tab
        /// becomes selected, in SiteGraphTabControl_SelectionChanged.
        /// </summary>
        private void LoadGraphs(LoadGraphMessage action)
        {
            // Clearing runs before the null checks, so a view model without pages or box
            // definitions leaves the control with no tabs at all.
            SiteGraphTabControl.Items.Clear();
            if (ViewModel != null && ViewModel.GraphPages != null && ViewModel.BoxDefinitions != null)
            {
                this.ViewModel.ScrollBarVisible = false;
                // ScrollBarStyle extends the PanZoomBar style found in resources with a Visibility
                // bound to ScrollBarVisible. It has to exist before ComposeTab calls CreateAxes,
                // which adds it to each chart's resources.
                ScrollBarBinding = new Binding();
                ScrollBarBinding.Converter = new BoolToVisibilityConverter();
                ScrollBarBinding.Source = this.ViewModel;
                ScrollBarBinding.Path = new PropertyPath("ScrollBarVisible");
                ScrollBarStyle = new Style(typeof(PanZoomBar), FindResource(typeof(PanZoomBar)) as Style);
                ScrollBarStyle.Setters.Add(new Setter(PanZoomBar.VisibilityProperty, ScrollBarBinding));

                // Pages are visited in GraphPages order, which is also the order of the tabs.
                for (int pageIndex = 0; pageIndex < ViewModel.GraphPages.GraphPages.Count; pageIndex++)
                {
                    GraphPageDefinition pageDefinition = ViewModel.GraphPages.GraphPages[pageIndex];
                    // A page gets no tab when it is not visible for this view model or when none
                    // of its boxes is visible (CountBoxes returns 0).
                    if (pageDefinition.IsVisible(ViewModel))
                    {
                        // The count decides the column layout of the empty tab, so it must be
                        // known before CreateEmptyTab runs.
                        int pageBoxCount = this.CountBoxes(pageDefinition.Graphs);
                        if (pageBoxCount > 0)
                        {
                            CreateEmptyTab(pageDefinition, pageBoxCount);
                        }
                    }
                }
                // Selecting a tab raises SelectionChanged, which composes that page's charts.
                SelectGraphTab();
            }
            // Starts the ten-second window after the rebuild; the bar itself was hidden above.
            ResetScrollBarTimer();
        }

        /// <summary>
        /// Restores the tab remembered in MainViewModel.CurrentSiteGraphTab. Tab names are compared
        /// after dropping one trailing character whose code is 'a' or later; for example, "Page3b"
        /// matches "Page3", while "Page3" and "Page3B" stay unchanged. Names are assumed to be
        /// non-empty. When the remembered tab no longer exists, the first tab is selected and
        /// remembered; when there are no tabs, the memory is cleared.
        /// </summary>
        private void SelectGraphTab()
        {
            if (!string.IsNullOrEmpty(MainViewModel.CurrentSiteGraphTab))
            {
                if (SiteGraphTabControl.Items.Count > 0)
                {
                    foreach (RadTabItem tab in SiteGraphTabControl.Items)
                    {
                        string tabName = tab.Name;
                        if (tabName[tabName.Length - 1] >= 'a')
                            tabName = tabName.Substring(0, tabName.Length - 1);
                        if (tabName.Equals(MainViewModel.CurrentSiteGraphTab))
                        {
                            tab.IsSelected = true;
                            // Returning here skips the fallback below, so the remembered name
                            // stays as it was.
                            return;
                        }
                    }
                    // The fallback stores the first tab's name with the same trailing-character
                    // trim used in the comparison.
                    MainViewModel.CurrentSiteGraphTab = ((RadTabItem)SiteGraphTabControl.Items[0]).Name;
                    if (MainViewModel.CurrentSiteGraphTab[MainViewModel.CurrentSiteGraphTab.Length - 1] >= 'a')
                        MainViewModel.CurrentSiteGraphTab = MainViewModel.CurrentSiteGraphTab.Substring(0, MainViewModel.CurrentSiteGraphTab.Length - 1);
                    ((RadTabItem)SiteGraphTabControl.Items[0]).IsSelected = true;
                }
                else
                {
                    MainViewModel.CurrentSiteGraphTab = null;
                }
            }
            else
            {
                // When nothing is remembered, the first tab is selected and its full Name is
                // stored without the trim used above.
                if (SiteGraphTabControl.Items.Count > 0)
                {
                    RadTabItem tab = (RadTabItem)SiteGraphTabControl.Items[0];
                    tab.IsSelected = true;
                    MainViewModel.CurrentSiteGraphTab = tab.Name;
                }
            }
        }


        /// <summary>
        /// Creates a tab whose Name is the page Id. Its content is a white three-row Grid (Auto,
        /// Star, Auto) tagged "PageGrid", with columns chosen from boxCount and the legend already
        /// filled in; ComposeTab adds the charts later. The grid becomes the tab content only at
        /// the end, and CurrentGrid and SelectionChanged look for it there.
        /// </summary>
        private RadTabItem CreateEmptyTab(GraphPageDefinition graphPage, int boxCount)
        {
            RadTabItem tab = new()
            {
                Header = graphPage.Title,
                Name = graphPage.Id
            };
            SiteGraphTabControl.Items.Add(tab);

            // The grid's Name embeds the page Id.
            Grid graphGrid = new()
            {
                Name = $"Grid_{graphPage.Id}",
                Tag = "PageGrid",
                Background = Brushes.White
            };

            // Three rows, with the star row taking the remaining height.
            graphGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            graphGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            graphGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });

            // For 1 to 4 boxes, columns alternate between "Filler" spacers and chart columns; for
            // example, 2 boxes give five 1* columns with charts in the second and fourth.
            // ComposeTab starts at column 1 and steps over Filler columns. Six boxes get six equal
            // columns and any other count gets five, neither with fillers.
            switch (boxCount)
            {
                case 1:
                    // With a single box the spacers are twice as wide as the chart, so the chart
                    // takes one fifth of the width in the middle.
                    graphGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star), Tag = "Filler" });
                    graphGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                    graphGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star), Tag = "Filler" });
                    break;
                case 2:
                    graphGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star), Tag = "Filler" });
                    graphGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                    graphGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star), Tag = "Filler" });
                    graphGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                    graphGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star), Tag = "Filler" });
                    break;
                case 3:
                    graphGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star), Tag = "Filler" });
                    graphGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(3, GridUnitType.Star) });
                    graphGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star), Tag = "Filler" });
                    graphGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(3, GridUnitType.Star) });
                    graphGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star), Tag = "Filler" });
                    graphGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(3, GridUnitType.Star) });
                    graphGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star), Tag = "Filler" });
                    break;
                case 4:
                    graphGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star), Tag = "Filler" });
                    graphGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(5, GridUnitType.Star) });
                    graphGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star), Tag = "Filler" });
                    graphGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(5, GridUnitType.Star) });
                    graphGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star), Tag = "Filler" });
                    graphGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(5, GridUnitType.Star) });
                    graphGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star), Tag = "Filler" });
                    graphGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(5, GridUnitType.Star) });
                    graphGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star), Tag = "Filler" });
                    break;
                case 6:
                    graphGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                    graphGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                    graphGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                    graphGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                    graphGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                    graphGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                    break;
                default:
                    graphGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                    graphGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                    graphGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                    graphGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                    graphGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                    break;
            }


            // LEGENDA
            if (ViewModel.GraphTestList.Count <= ReportDataSource.CurrentOptions.GraphicOptions.MaxTests)
            {
                // The legend is built only when the number of tests does not exceed
                // GraphicOptions.MaxTests; with more tests the legend row stays empty.
                WrapPanel legendPanel = new()
                {
                    Orientation = Orientation.Horizontal,
                    HorizontalAlignment = HorizontalAlignment.Center
                };

                // The initial visibility comes from HideLegend, and the binding below then takes
                // over, so later changes to HideLegend show or hide the panel.
                legendPanel.Visibility = ViewModel.HideLegend ? Visibility.Collapsed : Visibility.Visible;

                Binding legendPanelVisibility = new();
                legendPanelVisibility.Converter = new BoolToVisibilityConverter();
                legendPanelVisibility.Source = ViewModel;
                legendPanelVisibility.Path = new PropertyPath("HideLegend");
                legendPanelVisibility.ConverterParameter = "true";
                BindingOperations.SetBinding(legendPanel, UIElement.VisibilityProperty, legendPanelVisibility);

                // Placed in legendRow and spanning every column, whichever layout was chosen
                // above.
                Grid.SetRow(legendPanel, legendRow);
                Grid.SetColumn(legendPanel, 0);
                Grid.SetColumnSpan(legendPanel, graphGrid.ColumnDefinitions.Count);

                // Names are taken from ReportDataSource.GetTests() by index. This list must
                // therefore hold at least as many tests as GraphTestList, in the same order, for
                // each colour swatch to sit beside the right name.
                List<Test> CalcoList = ReportDataSource.GetTests();

                for (int testIndex = 0; testIndex < ViewModel.GraphTestList.Count; testIndex++)
                {
                    StackPanel testName = new()
                    {
                        Orientation = Orientation.Horizontal,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center,
                        Margin = new Thickness(10, 0, 10, 0)
                    };

                    // A 20-pixel line, 5 thick, in the test's LineBrush, which is the same brush
                    // ComposeTab uses for that test's plot lines.
                    testName.Children.Add(new Line()
                    {
                        X1 = 0,
                        Y1 = 0,
                        X2 = 20,
                        Y2 = 0,
                        Stroke = ViewModel.GraphTestList[testIndex].LineBrush,
                        StrokeThickness = 5,
                        VerticalAlignment = VerticalAlignment.Center,
                        Margin = new Thickness(0, 3, 0, 0),
                    });


                    testName.Children.Add(new TextBlock()
                    {
                        Text = CalcoList[testIndex].Name,
                        Foreground = Brushes.Black,
                        FontSize = 12,
                        Padding = new Thickness(5, 0, 5, 2),
                        HorizontalAlignment = HorizontalAlignment.Left,
                        VerticalAlignment = VerticalAlignment.Center,
                    });

                    legendPanel.Children.Add(testName);
                }

                graphGrid.Children.Add(legendPanel);
            }

            // Setting Content last means the grid, with its legend, is complete before the tab
            // shows it.
            tab.Content = graphGrid;
            return tab;
        }

        /// <summary>
        /// Fills a page grid with one chart per visible box, in pageGraphs order, starting at
        /// column col and moving right after each box. GraphType 0 boxes also get a chart named Id
        /// + "_" with an AbsAxis tag in the same cell, and ViewModel.ShowZabs decides which of the
        /// pair is visible. IsLoading is set to true for the whole build and stays true;
        /// ChartLoaded on the first chart starts the timer that later turns it off.
        /// </summary>
        private void ComposeTab(Grid graphGrid, List<string> pageGraphs, List<GraphDefinition> graphDefinitions, int col, int boxCount)
        {
            ClearGrid(graphGrid);
            // PageLoaded is unsubscribed before being subscribed, so a grid composed again keeps a
            // single handler.
            graphGrid.Loaded -= PageLoaded;
            graphGrid.Loaded += PageLoaded;
            int i = 0;
            ViewModel.IsLoading = true;
            for (int j = 0; j < pageGraphs.Count; j++)
            {
                string tabName = GetTabName(SiteGraphTabControl);
                GraphPageOption pageOptions = ViewModel.GraphOptions.GetPageOption(ViewModel.GraphTestCode, tabName);
                // Ids without a GraphDefinition are skipped, as in CountBoxes, so the column
                // stepping here matches the layout chosen from that count.
                if (this.ViewModel.BoxDefinitions.GraphDefinitions.Exists(x => x.Id == pageGraphs[j]))
                {
                    GraphDefinition box = this.ViewModel.BoxDefinitions.GraphDefinitions.Find(x => x.Id == pageGraphs[j]);
                    // Hidden boxes are skipped without moving col, consistent with CountBoxes,
                    // which does not count them.
                    if (box.IsVisible(this.ViewModel.GraphTestList))
                    {
                        RadCartesianChart chart = new()
                        {
                            Tag = new ChartTag(box.GraphType, false)
                            {
                                Title = box.Title
                            },
                            Name = box.Id,
                            PlotAreaStyle = this.PlotAreaStyle
                        };

                        RadCartesianChart absoluteChart = null;

                        // Only the first chart created gets ChartLoaded. One Loaded per page is
                        // enough to apply the stored zoom to every chart in the grid and to set
                        // the tabName field.
                        if (i++ == 0)
                        {
                            chart.Loaded += ChartLoaded;
                        }

                        // Only GraphType 0 charts get grid lines, pan and zoom, and the zoom, pan
                        // and double-click handlers from SetChartProperties, and only they get an
                        // AbsAxis companion chart.
                        if (box.GraphType == 0)
                        {
                            SetChartProperties(chart);
                            absoluteChart = new()
                            {
                                Tag = new ChartTag(box.GraphType, true)
                                {
                                    Title = box.Title
                                },
                                Name = box.Id + "_",
                                PlotAreaStyle = this.PlotAreaStyle
                            };

                            SetChartProperties(absoluteChart);
                        }

                        // Axes are created after the tags are set, because CreateAxes reads the
                        // ChartTag to tell the AbsAxis chart apart.
                        CreateAxes(chart, box);
                        if (absoluteChart != null)
                            CreateAxes(absoluteChart, box);

                        // An FS entry whose codeGraph equals the box Id, ignoring case, and whose
                        // fsVal is positive fixes the horizontal maximum of both charts; an fsVal
                        // of zero or less leaves the axis as CreateAxes set it. Box options
                        // applied later under SET AXES can replace this maximum.
                        FS fs = (from p in ViewModel.FScaleEvaluationList.GetFsList() where p.codeGraph.ToUpper() == box.Id.ToUpper() select p).FirstOrDefault();
                        if (fs != null)
                        {
                            if (fs.fsVal > 0)
                            {
                                ((NumericalAxis)chart.HorizontalAxis).Maximum = fs.fsVal;
                                if (absoluteChart != null)
                                    ((NumericalAxis)absoluteChart.HorizontalAxis).Maximum = fs.fsVal;
                            }
                        }

                        // Every box except G0MKd gets, for each test and each plot field, a plot
                        // series and a dot series, each with an abs copy for the companion chart.
                        if (box.Id != "G0MKd")
                        {
                            for (int t = 0; t < this.ViewModel.GraphTestList.Count; t++)
                            {
                                GraphTest test = ViewModel.GraphTestList[t];

                                for (int f = 0; f < box.PlotFields.Count; ++f)
                                {
                                    // Series type order of precedence: spline by default, line
                                    // when the global SeriesType option is Line, line always for
                                    // "Uo", and otherwise box.LineType can force line or point.
                                    // For example, a box with LineType Point and the global Line
                                    // option ends up with point series.
                                    ScatterSeries plotSeries = new ScatterSplineSeries();
                                    ScatterSeries plotSeriesAbs = new ScatterSplineSeries();

                                    if (ReportDataSource.CurrentOptions.GraphicOptions.SeriesType == (int)LineType.Line)
                                    {
                                        plotSeries = new ScatterLineSeries();
                                        plotSeriesAbs = new ScatterLineSeries();
                                    }

                                    // The dot series are always point series; they are added only
                                    // when the plot series draws lines.
                                    ScatterSeries dotSeries = new ScatterPointSeries();
                                    ScatterSeries dotSeriesAbs = new ScatterPointSeries();
                                    if (box.PlotFields[f] == "Uo")
                                    {
                                        plotSeries = new ScatterLineSeries();
                                        plotSeriesAbs = new ScatterLineSeries();
                                    }
                                    else
                                    {
                                        switch (box.LineType)
                                        {
                                            case (int)LineType.Line:
                                                plotSeries = new ScatterLineSeries();
                                                plotSeriesAbs = new ScatterLineSeries();
                                                break;
                                            case (int)LineType.Point:
                                                plotSeries = new ScatterPointSeries();
                                                plotSeriesAbs = new ScatterPointSeries();
                                                break;

                                        }
                                    }

                                    // The Y binding uses the property named in VertFields[0] when
                                    // the box lists one, otherwise Depth for the plain chart and
                                    // Zabs for the abs chart. The X binding is set later from the
                                    // plot field name, so each item source must expose a property
                                    // with that name.
                                    switch (box.DataSource)
                                    {
                                        case (int)GraphDataSource.Dmt:
                                            // DATI GRAFICO DMT
                                            if (box.VertFields.Count > 0)
                                            {
                                                plotSeries.YValueBinding = new PropertyNameDataPointBinding(box.VertFields[0]);
                                                plotSeriesAbs.YValueBinding = new PropertyNameDataPointBinding(box.VertFields[0]);
                                            }
                                            else
                                            {
                                                plotSeries.YValueBinding = new GenericDataPointBinding<DmtElabItem, double>()
                                                {
                                                    ValueSelector = dmtItem => dmtItem.Depth
                                                };
                                                plotSeriesAbs.YValueBinding = new GenericDataPointBinding<DmtElabItem, double>()
                                                {
                                                    ValueSelector = dmtItem => dmtItem.Zabs
                                                };
                                            }

                                            // PLOTFIELDS SPECIAL
                                            if (box.PlotFields[f] == "Gamma")
                                            {
                                                // The Gamma series is built by
                                                // CreateGammaPointSeries from the test's DMT items,
                                                // its ElabDmt.GammaTop and the current test's
                                                // StrGamma. Both charts share the resulting list.
                                                string test1 = ViewModel.MainViewModel.CurrentTest.StrGamma;
                                                plotSeries.ItemsSource = CreateGammaPointSeries(test.DmtItems, test.ElabDmt.GammaTop, test1);
                                                plotSeriesAbs.ItemsSource = plotSeries.ItemsSource;
                                            }
                                            else if (box.PlotFields[f] == "Uo")
                                            {
                                                // The "Uo" field is plotted from CreateUPointSeries
                                                // for the test, again shared by both charts.
                                                plotSeries.ItemsSource = CreateUPointSeries(test);
                                                plotSeriesAbs.ItemsSource = plotSeries.ItemsSource;
                                            }
                                            else
                                            {
                                                // PLOTFIELDS DMT
                                                plotSeries.ItemsSource = test.DmtItems;
                                                plotSeriesAbs.ItemsSource = test.DmtItems;
                                            }

                                            // ADD DOT SERIES
                                            if (plotSeries.GetType() != typeof(ScatterPointSeries))
                                            {
                                                if (box.VertFields.Count > 0)
                                                {
                                                    dotSeries.YValueBinding = new PropertyNameDataPointBinding(box.VertFields[0]);
                                                    dotSeriesAbs.YValueBinding = new PropertyNameDataPointBinding(box.VertFields[0]);
                                                }
                                                else
                                                {
                                                    dotSeries.YValueBinding = new GenericDataPointBinding<DmtElabItem, double>()
                                                    {
                                                        ValueSelector = dmtItem => dmtItem.Depth
                                                    };
                                                    dotSeriesAbs.YValueBinding = new GenericDataPointBinding<DmtElabItem, double>()
                                                    {
                                                        ValueSelector = dmtItem => dmtItem.Zabs
                                                    };
                                                }
                                                dotSeries.ItemsSource = CreateDmtPointSeries(test.DmtItems, box.PlotFields[f]);
                                                dotSeriesAbs.ItemsSource = dotSeries.ItemsSource;
                                            }

                                            break;
                                        case (int)GraphDataSource.Vs:
                                            // DATI GRAFICO VS
                                            if (box.Id != "VsPi" || (box.Id == "VsPi" && !test.HasVsPi))
                                            {
                                                plotSeries.YValueBinding = new GenericDataPointBinding<ElabTIMainListItem, double>()
                                                {
                                                    ValueSelector = ElabTIMainListItem => ElabTIMainListItem.ZRef
                                                };
                                                plotSeriesAbs.YValueBinding = new GenericDataPointBinding<ElabTIMainListItem, double>()
                                                {
                                                    ValueSelector = ElabTIMainListItem => ElabTIMainListItem.Zabs
                                                };
                                                plotSeries.ItemsSource = test.TiElabMainListVs;
                                                plotSeriesAbs.ItemsSource = test.TiElabMainListVs;

                                                if (plotSeries.GetType() != typeof(ScatterPointSeries))
                                                {
                                                    dotSeries.YValueBinding = new GenericDataPointBinding<ElabTIMainListItem, double>()
                                                    {
                                                        ValueSelector = ElabTIMainListItem => ElabTIMainListItem.ZRef
                                                    };
                                                    dotSeriesAbs.YValueBinding = new GenericDataPointBinding<ElabTIMainListItem, double>()
                                                    {
                                                        ValueSelector = ElabTIMainListItem => ElabTIMainListItem.Zabs
                                                    };
                                                    dotSeries.ItemsSource = CreateVxPointSeries(test.TiElabMainListVs, box.PlotFields[f]);
                                                    dotSeriesAbs.ItemsSource = dotSeries.ItemsSource;
                                                }
                                            }
                                            else
                                            {
                                                // ItemsSource starts as null, so an empty result
                                                // leaves the plain series out through the count
                                                // check further down.
                                                plotSeries.ItemsSource = null;
                                                ObservableCollection<PIGraphVp> piGraphic = CreateVpPiSeries(box.PlotFields[f], test.Code, "S");
                                                if (piGraphic.Count > 0)
                                                {
                                                    // The last point of a non-empty CreateVpPiSeries
                                                    // result is removed before plotting; an empty result
                                                    // is left as it is.
                                                    piGraphic.Remove(piGraphic[piGraphic.Count - 1]);
                                                    plotSeries.YValueBinding = new GenericDataPointBinding<PIGraphVp, double>()
                                                    {
                                                        ValueSelector = x => x.Z
                                                    };
                                                    plotSeriesAbs.YValueBinding = new GenericDataPointBinding<PIGraphVp, double>()
                                                    {
                                                        ValueSelector = x => x.Zabs
                                                    };
                                                    plotSeries.ItemsSource = piGraphic;
                                                    plotSeriesAbs.ItemsSource = piGraphic;
                                                }
                                            }
                                            break;
                                        case (int)GraphDataSource.Vp:
                                            // FIELDS PIGRAPHIC
                                            plotSeries.ItemsSource = null;
                                            // Vp boxes always plot CreateVpPiSeries with "P",
                                            // trimmed of its last point in the same way as the
                                            // VsPi case.
                                            ObservableCollection<PIGraphVp> piGraphicVp = CreateVpPiSeries(box.PlotFields[f], test.Code, "P");
                                            if (piGraphicVp.Count > 0)
                                            {
                                                piGraphicVp.Remove(piGraphicVp[piGraphicVp.Count - 1]);
                                                plotSeries.YValueBinding = new GenericDataPointBinding<PIGraphVp, double>()
                                                {
                                                    ValueSelector = x => x.Z
                                                };
                                                plotSeriesAbs.YValueBinding = new GenericDataPointBinding<PIGraphVp, double>()
                                                {
                                                    ValueSelector = x => x.Zabs
                                                };
                                                plotSeries.ItemsSource = piGraphicVp;
                                                plotSeriesAbs.ItemsSource = piGraphicVp;
                                            }
                                            break;
                                    }
                                    // SPECIAL FEATURES
                                    if (box.Id == "VsVsDMT" && box.PlotFields[f] == "DmtVs")
                                    {
                                        plotSeries.YValueBinding = new GenericDataPointBinding<DmtElabItem, double>()
                                        {
                                            ValueSelector = dmtItem => dmtItem.Depth
                                        };
                                        plotSeriesAbs.YValueBinding = new GenericDataPointBinding<DmtElabItem, double>()
                                        {
                                            ValueSelector = dmtItem => dmtItem.Zabs
                                        };
                                        plotSeries.ItemsSource = test.DmtItems;
                                        plotSeriesAbs.ItemsSource = test.DmtItems;
                                        if (plotSeries is ScatterLineSeries dmtVsLine)
                                            dmtVsLine.StrokeShapeStyle = DottedLineStyle;
                                        if (plotSeriesAbs is ScatterLineSeries dmtVsLineAbs)
                                            dmtVsLineAbs.StrokeShapeStyle = DottedLineStyle;

                                        // ADD DOT SERIES
                                        dotSeries.YValueBinding = new GenericDataPointBinding<DmtElabItem, double>()
                                        {
                                            ValueSelector = dmtItem => dmtItem.Depth
                                        };
                                        dotSeriesAbs.YValueBinding = new GenericDataPointBinding<DmtElabItem, double>()
                                        {
                                            ValueSelector = dmtItem => dmtItem.Zabs
                                        };
                                        dotSeries.ItemsSource = CreateDmtPointSeries(test.DmtItems, box.PlotFields[f]);
                                        dotSeriesAbs.ItemsSource = dotSeries.ItemsSource;
                                    }



                                    // ADD PERSONALIZATIONS TO SERIES
                                    plotSeries.XValueBinding = new PropertyNameDataPointBinding(box.PlotFields[f]);
                                    plotSeriesAbs.XValueBinding = new PropertyNameDataPointBinding(box.PlotFields[f]);

                                    // Point series take the test's PointStyle. Line and spline
                                    // series get their stroke here, together with the marker style
                                    // for their dot series.
                                    if (plotSeries.GetType() == typeof(ScatterPointSeries))
                                    {
                                        ((PointTemplateSeries)plotSeries).DefaultVisualStyle = this.ViewModel.GraphTestList[t].PointStyle;
                                        ((PointTemplateSeries)plotSeriesAbs).DefaultVisualStyle = this.ViewModel.GraphTestList[t].PointStyle;
                                    }
                                    else
                                    {
                                        dotSeries.XValueBinding = new PropertyNameDataPointBinding(box.PlotFields[f]);
                                        dotSeriesAbs.XValueBinding = new PropertyNameDataPointBinding(box.PlotFields[f]);
                                        // "Uo" lines are black, 1.5 thick and dotted, with
                                        // BlackDots markers. Other fields use the test's LineBrush
                                        // and DotStyle.
                                        if (box.PlotFields[f] == "Uo")
                                        {
                                            ((ScatterLineSeries)plotSeries).Stroke = TestColor.Nero;
                                            ((ScatterLineSeries)plotSeries).StrokeThickness = 1.5;
                                            ((ScatterLineSeries)plotSeries).StrokeShapeStyle = DottedLineStyle;
                                            plotSeries.ZIndex = 50;
                                            ((PointTemplateSeries)dotSeries).DefaultVisualStyle = BlackDots;

                                            ((ScatterLineSeries)plotSeriesAbs).Stroke = TestColor.Nero;
                                            ((ScatterLineSeries)plotSeriesAbs).StrokeThickness = 1.5;
                                            ((ScatterLineSeries)plotSeriesAbs).StrokeShapeStyle = DottedLineStyle;
                                            plotSeriesAbs.ZIndex = 50;
                                            ((PointTemplateSeries)dotSeriesAbs).DefaultVisualStyle = BlackDots;
                                        }
                                        else
                                        {
                                            ((ScatterLineSeries)plotSeries).Stroke = ViewModel.GraphTestList[t].LineBrush;
                                            ((ScatterLineSeries)plotSeries).StrokeThickness = 1.5;
                                            ((PointTemplateSeries)dotSeries).DefaultVisualStyle = ViewModel.GraphTestList[t].DotStyle;

                                            ((ScatterLineSeries)plotSeriesAbs).Stroke = ViewModel.GraphTestList[t].LineBrush;
                                            ((ScatterLineSeries)plotSeriesAbs).StrokeThickness = 1.5;
                                            ((PointTemplateSeries)dotSeriesAbs).DefaultVisualStyle = ViewModel.GraphTestList[t].DotStyle;
                                        }
                                    }

                                    // Plot series are drawn above dot series (1000 + f against 100
                                    // + f), and later fields above earlier ones.
                                    plotSeries.ZIndex = 1000 + f;
                                    // The plain series is added only when its ItemsSource yields
                                    // at least one item, counted by enumeration because
                                    // ItemsSource is only an IEnumerable. The abs series below is
                                    // added without this check.
                                    if(plotSeries.ItemsSource !=null)
                                    {
                                        int count = 0;
                                        foreach (var y in plotSeries.ItemsSource)
                                        {
                                            count++;
                                        }
                                        if (count > 0)
                                            chart.Series.Add(plotSeries);
                                    }                                     

                                    // Dot series are skipped for point series, for the Gamma field
                                    // and for the Vs, Rho, G0 and Vp boxes.
                                    if (plotSeries.GetType() != typeof(ScatterPointSeries) && box.PlotFields[f] != "Gamma" && box.Id != "Vs" && box.Id != "Rho" && box.Id != "G0" && box.Id != "Vp")
                                    {
                                        dotSeries.ZIndex = 100 + f;
                                        chart.Series.Add(dotSeries);
                                    }

                                    // absoluteChart is created only for GraphType 0, but this
                                    // branch also covers type 1. It runs only when an absolute
                                    // chart exists.
                                    if ((box.GraphType == 0 || box.GraphType == 1) && absoluteChart != null)
                                    {
                                        plotSeriesAbs.ZIndex = 1000 + f;
                                        absoluteChart.Series.Add(plotSeriesAbs);
                                        // On the abs chart, only point series and the Gamma field
                                        // go without dots; the per-box exclusions of the plain
                                        // chart do not apply there.
                                        if (plotSeriesAbs.GetType() != typeof(ScatterPointSeries) && box.PlotFields[f] != "Gamma")
                                        {
                                            dotSeriesAbs.ZIndex = 100 + f;
                                            absoluteChart.Series.Add(dotSeriesAbs);
                                        }
                                    }
                                }

                            }
                        }
                        else // PLOTFIELDS SENZA SERIE
                        {
                            // The G0MKd box has no line series. It gets thin black grid lines like
                            // those from SetChartProperties, but no pan or zoom.
                            Style lineStroke = new Style();
                            lineStroke.TargetType = typeof(System.Windows.Shapes.Line);
                            lineStroke.Setters.Add(new Setter(Line.StrokeProperty, System.Windows.Media.Brushes.Black));
                            lineStroke.Setters.Add(new Setter(Line.StrokeThicknessProperty, 0.1));

                            var grid = new CartesianChartGrid();
                            grid.MajorLinesVisibility = GridLineVisibility.XY;
                            grid.MajorYLineStyle = lineStroke;
                            grid.MajorXLineStyle = lineStroke;
                            chart.Grid = grid;

                            for (int p = 0; p < box.VertFields.Count; ++p)
                            {
                                // Each test gets its own point series for this vertical field, so
                                // the G0MKd items of every test are shown.
                                for (int t = 0; t < this.ViewModel.GraphTestList.Count; t++)
                                {
                                    var dotSeries = new ScatterPointSeries();
                                    GraphTest test = this.ViewModel.GraphTestList[t];
                                    // X comes from Kd and Y from the G0MKdItems property named by
                                    // the vertical field.
                                    dotSeries.XValueBinding = new GenericDataPointBinding<G0MKdItem, double>()
                                    {
                                        ValueSelector = item => item.Kd
                                    };
                                    dotSeries.YValueBinding = new PropertyNameDataPointBinding(box.VertFields[p]);
                                    dotSeries.ItemsSource = test.G0MKdItems;


                                    // The fields Argilla, Limo and Sabbia get the 8-pixel point
                                    // styles from InitGraphics; any other field keeps the default
                                    // point look.
                                    switch (box.VertFields[p])
                                    {
                                        case "Argilla":
                                            ((PointTemplateSeries)dotSeries).DefaultVisualStyle = ClayPoints;
                                            break;
                                        case "Limo":
                                            ((PointTemplateSeries)dotSeries).DefaultVisualStyle = LimePoints;
                                            break;
                                        case "Sabbia":
                                            ((PointTemplateSeries)dotSeries).DefaultVisualStyle = SandPoints;
                                            break;
                                    }
                                    // Z-order depends only on the field index, so the series of
                                    // different tests for the same field share one level.
                                    dotSeries.ZIndex = 1000 + p;
                                    chart.Series.Add(dotSeries);
                                }
                            }
                        }

                        // Annotations and special features use only the first test; with no tests,
                        // FirstOrDefault passes null.
                        AddAnnotations(chart, box, this.ViewModel.GraphTestList.FirstOrDefault());
                        AddSpecialFeatures(chart, box);
                        if (absoluteChart != null)
                        {
                            AddAnnotations(absoluteChart, box, this.ViewModel.GraphTestList.FirstOrDefault());
                            AddSpecialFeatures(absoluteChart, box);
                        }

                        // SET AXES
                        if (pageOptions != null)
                        {
                            // BOX ZOOM
                            if (box.GraphType == 0 || box.GraphType == 1)
                            {
                                // Stored limits override those set by CreateAxes and the FS scale,
                                // for GraphType 0 or 1 boxes only: the vertical limits come from
                                // the page and the horizontal ones from this box.
                                if (pageOptions.VAxisMin != null)
                                {
                                    ((NumericalAxis)chart.VerticalAxis).Minimum = pageOptions.VAxisMin.Value;
                                    // TickOrigin follows the stored minimum as in
                                    // ChangeVerticalAxisContent; for example, 4.2 gives 5.
                                    if (chart.VerticalAxis.GetType() == typeof(LinearAxis))
                                        ((LinearAxis)chart.VerticalAxis).TickOrigin = (decimal)Math.Ceiling(pageOptions.VAxisMin.Value);
                                }
                                if (pageOptions.VAxisMax != null)
                                    ((NumericalAxis)chart.VerticalAxis).Maximum = pageOptions.VAxisMax.Value;
                                // The AbsAxis chart takes its own stored abs bounds instead of the
                                // depth ones.
                                if (absoluteChart != null)
                                {
                                    if (pageOptions.VAxisAbsMin != null)
                                    {
                                        ((NumericalAxis)absoluteChart.VerticalAxis).Minimum = pageOptions.VAxisAbsMin.Value;
                                        if (absoluteChart.VerticalAxis.GetType() == typeof(LinearAxis))
                                            ((LinearAxis)absoluteChart.VerticalAxis).TickOrigin = (decimal)Math.Ceiling(pageOptions.VAxisAbsMin.Value);
                                    }
                                    if (pageOptions.VAxisAbsMax != null)
                                        ((NumericalAxis)absoluteChart.VerticalAxis).Maximum = pageOptions.VAxisAbsMax.Value;
                                }
                                // The box option is looked up inside the page option by chart name
                                // without underscores, and its horizontal limits are applied to
                                // both charts of a pair.
                                GraphBoxOption boxOptions = ViewModel.GraphOptions.GetBoxOption(pageOptions, chart.Name.Trim('_'));
                                if (boxOptions != null)
                                {
                                    if (boxOptions.HAxisMin != null)
                                        ((NumericalAxis)chart.HorizontalAxis).Minimum = boxOptions.HAxisMin.Value;
                                    if (boxOptions.HAxisMax != null)
                                        ((NumericalAxis)chart.HorizontalAxis).Maximum = boxOptions.HAxisMax.Value;
                                    if (absoluteChart != null)
                                    {
                                        if (boxOptions.HAxisMin != null)
                                            ((NumericalAxis)absoluteChart.HorizontalAxis).Minimum = boxOptions.HAxisMin.Value;
                                        if (boxOptions.HAxisMax != null)
                                            ((NumericalAxis)absoluteChart.HorizontalAxis).Maximum = boxOptions.HAxisMax.Value;
                                    }
                                }
                            }
                        }
                        // GraphType 2 boxes span two columns and every other type spans one.
                        int colSpan = box.GraphType == 2 ? 2 : 1;


                        // GRAPH BINDINGS

                        if (box.GraphType == 0)
                        {
                            // The depth chart and its AbsAxis companion share one cell, and
                            // ShowZabs decides which is visible. The initial Visibility is set
                            // before binding so the first layout already shows the right one;
                            // afterwards both bindings follow ShowZabs, the depth chart's with
                            // ConverterParameter "true".
                            chart.Margin = new Thickness(0, 0, 0, 10);
                            chart.Visibility = ViewModel.ShowZabs ? Visibility.Collapsed : Visibility.Visible;

                            Binding visConverter = new();
                            visConverter.Converter = new BoolToVisibilityConverter();
                            visConverter.Source = ViewModel;
                            visConverter.Path = new PropertyPath("ShowZabs");
                            visConverter.ConverterParameter = "true";
                            BindingOperations.SetBinding(chart, UIElement.VisibilityProperty, visConverter);

                            // chartRow is the star row, so charts take the height left over by the
                            // title and legend rows.
                            Grid.SetRow(chart, chartRow);
                            Grid.SetColumn(chart, col);
                            Grid.SetColumnSpan(chart, colSpan);

                            graphGrid.Children.Add(chart);
                            if (absoluteChart != null)
                            {
                                absoluteChart.Margin = new Thickness(0, 0, 0, 10);
                                absoluteChart.Visibility = ViewModel.ShowZabs ? Visibility.Visible : Visibility.Collapsed;

                                Binding absVisConverter = new();
                                absVisConverter.Converter = new BoolToVisibilityConverter();
                                absVisConverter.Source = ViewModel;
                                absVisConverter.Path = new PropertyPath("ShowZabs");
                                BindingOperations.SetBinding(absoluteChart, UIElement.VisibilityProperty, absVisConverter);

                                Grid.SetRow(absoluteChart, chartRow);
                                Grid.SetColumn(absoluteChart, col);
                                Grid.SetColumnSpan(absoluteChart, colSpan);

                                graphGrid.Children.Add(absoluteChart);
                            }
                        }
                        else
                        {
                            // Other graph types have no companion and no visibility binding; they
                            // stay visible regardless of ShowZabs.
                            chart.Margin = new Thickness(0, 0, 0, 10);
                            Grid.SetRow(chart, chartRow);
                            Grid.SetColumn(chart, col);
                            Grid.SetColumnSpan(chart, colSpan);

                            graphGrid.Children.Add(chart);
                        }


                        TextBlock title = (TextBlock)Utilities.TextBlockBuilder(box.Title, FontWeights.Bold);
                        title.HorizontalAlignment = HorizontalAlignment.Center;
                        title.VerticalAlignment = VerticalAlignment.Center;
                        title.Margin = new Thickness(titleOffset, 10, 0, 0);
                        // With fewer than five boxes, the title also covers the Filler columns on
                        // both sides; for example, a chart in column 3 gets a title over columns 2
                        // to 4. Layouts for five or more boxes have no fillers, so the title spans
                        // only the chart's own columns.
                        if (boxCount < 5)
                        {
                            Grid.SetColumn(title, col - 1);
                            Grid.SetColumnSpan(title, colSpan + 2);
                        }
                        else
                        {
                            Grid.SetColumn(title, col);
                            Grid.SetColumnSpan(title, colSpan);
                        }
                        Grid.SetRow(title, titleRow);
                        graphGrid.Children.Add(title);

                        // ADJUST DEFINITIONS GRID

                        if (colSpan == 1)
                        {
                            // Moves col to the next column not tagged Filler, or to the last
                            // column if none remains. For example, with two boxes (F,C,F,C,F), col
                            // goes from 1 past the filler at 2 and stops at 3.
                            while (col < graphGrid.ColumnDefinitions.Count - 1)
                            {
                                col++;
                                if ((string)graphGrid.ColumnDefinitions[col].Tag != "Filler")
                                    break;
                            }
                        }
                        else
                        {
                            // A two-column box that starts just before a Filler would straddle
                            // that spacer. So the Filler at col + 1 is moved to the end by
                            // swapping Tag and Width pair by pair, and a trailing Filler is then
                            // set to width 0. Example with a count of three (F,3C,F,3C,F,3C,F) and
                            // the wide box at col 3: the columns become F,3C,F,3C,3C,F,F with the
                            // last at width 0, so the box covers columns 3 and 4.
                            if (col < graphGrid.ColumnDefinitions.Count - 1 && (string)graphGrid.ColumnDefinitions[col + 1].Tag == "Filler")
                            {
                                // SPLIT ABORTED
                                // Switch to Filler from right
                                string tag = (string)graphGrid.ColumnDefinitions[col + 1].Tag;
                                GridLength width = graphGrid.ColumnDefinitions[col + 1].Width;

                                for (int f = col + 1; f < graphGrid.ColumnDefinitions.Count - 1; ++f)
                                {
                                    string tag1 = (string)graphGrid.ColumnDefinitions[f].Tag;
                                    GridLength width1 = graphGrid.ColumnDefinitions[f].Width;
                                    graphGrid.ColumnDefinitions[f].Tag = graphGrid.ColumnDefinitions[f + 1].Tag;
                                    graphGrid.ColumnDefinitions[f].Width = graphGrid.ColumnDefinitions[f + 1].Width;
                                    graphGrid.ColumnDefinitions[f + 1].Tag = tag1;
                                    graphGrid.ColumnDefinitions[f + 1].Width = width1;
                                }
                                // The last column takes the Tag and Width saved from col + 1
                                // before the swaps.
                                graphGrid.ColumnDefinitions[graphGrid.ColumnDefinitions.Count - 1].Tag = tag;
                                graphGrid.ColumnDefinitions[graphGrid.ColumnDefinitions.Count - 1].Width = width;


                                foreach (ColumnDefinition t in graphGrid.ColumnDefinitions)
                                {
                                    if ((string)graphGrid.ColumnDefinitions[graphGrid.ColumnDefinitions.Count - 1].Tag == "Filler")
                                        graphGrid.ColumnDefinitions[graphGrid.ColumnDefinitions.Count - 1].Width = new GridLength(1.5, GridUnitType.Star);
                                }
                                if ((string)graphGrid.ColumnDefinitions[graphGrid.ColumnDefinitions.Count - 1].Tag == "Filler")
                                    graphGrid.ColumnDefinitions[graphGrid.ColumnDefinitions.Count - 1].Width = new GridLength(0);
                            }

                            // After a wide box, col first skips the box's second column and then
                            // moves to the next non-Filler column, as in the single-column case.
                            col++;
                            while (col < graphGrid.ColumnDefinitions.Count - 1)
                            {
                                col++;
                                if ((string)graphGrid.ColumnDefinitions[col].Tag != "Filler")
                                    break;
                            }
                        }
                    }
                }
            }
        }

        private List<double> getScala(string plotField, string testName, string onda, string abs = "")
        {
            FScaleEvaluation Fscala = new FScaleEvaluation("");
            ObservableCollection<GraphTest> GraphTestList = new ObservableCollection<GraphTest>();
            List<double> zValsMin = new();
            List<double> zValsMax = new();
            List<double> zList = new();
            List<double> zListAbs = new();
            foreach (GraphTest test in GraphTestList)
            {
                zListAbs.Add(test.Zabs);
                // Dmt
                if (test.DmtItems.Count > 0)
                {
                    if (abs == "")
                    {
                        zValsMin.Add(test.DmtItems.Min(x => x.Depth));
                        zValsMax.Add(test.DmtItems.Max(x => x.Depth));
                    }
                    else
                    {
                        zValsMin.Add(test.DmtItems.Min(x => x.Zabs));
                        zValsMax.Add(test.DmtItems.Max(x => x.Zabs));
                    }
                }
                // Vp Acquisition
                if (test.VpAcquire.Count > 0)
                {
                    ObservableCollection<PIGraphVp> pIGraphicListVp = CreateVpPiSeries(plotField, test.Code, "P");
                    if (pIGraphicListVp != null && pIGraphicListVp.Count > 0)
                    {
                        pIGraphicListVp.Remove(pIGraphicListVp[pIGraphicListVp.Count - 1]);

                        if (abs == "")
                        {
                            zValsMin.Add(pIGraphicListVp.Min(x => x.Z));
                            zValsMax.Add(pIGraphicListVp.Max(x => x.Z));
                        }
                        else
                        {
                            double val = pIGraphicListVp.Min(x => x.Zabs);
                            zValsMin.Add(val);
                            val = pIGraphicListVp.Max(x => x.Zabs);
                            zValsMax.Add(val);
                        }
                    }
                }
                // Vs Acquisition
                if (test.VsAcquire.Count > 0)
                {
                    ObservableCollection<PIGraphVp> pIGraphicList = CreateVpPiSeries(plotField, test.Code, "S");
                    if (pIGraphicList != null && pIGraphicList.Count > 0)
                    {
                        pIGraphicList.Remove(pIGraphicList[pIGraphicList.Count - 1]);

                        if (abs == "")
                        {
                            zValsMin.Add(pIGraphicList.Min(x => x.Z));
                            zValsMax.Add(pIGraphicList.Max(x => x.Z));
                        }
                        else
                        {
                            double val = pIGraphicList.Min(x => x.Zabs);
                            zValsMin.Add(val);
                            val = pIGraphicList.Max(x => x.Zabs);
                            zValsMax.Add(val);
                        }
                    }
                }
            }
            zList.Add(zValsMin.Min());
            zList.Add(zValsMax.Max());
            zList.Add(zListAbs.Max());
            return zList;
        }

        /// <summary>
        /// Builds points of Vx from the pseudo-interval data of one test and one onda value.
        /// plotField "VxLower" selects the second ListZData with line argument "l"; anything else
        /// selects the first with "u". Status entries are walked in Zref order. Each accepted pair
        /// of depths gives two points carrying the same rounded Vx, and every other entry gives one
        /// point with both Vx values null.
        /// </summary>
        private ObservableCollection<PIGraphVp> CreateVpPiSeries(string plotField, string testName, string onda)
        {

            ObservableCollection<PIGraphVp> points = new ObservableCollection<PIGraphVp>();
            List<PseudoIntervalProcessing> piElab = new();
            piElab = this.ViewModel.GetPIElab(testName, onda);

            // When there is no elaboration for this test and onda value, an empty collection is
            // returned, which callers treat as nothing to plot.
            if (piElab.Count == 0)
                return new ObservableCollection<PIGraphVp>();

            string line = "u";
            if (plotField == "VxLower")
                line = "l";

            // Index 1 is read for "l", so the lower case needs at least two elaborations.
            List<Zdata> zdatalist = piElab[0].ListZData;
            if (line == "l")
                zdatalist = piElab[1].ListZData;

            List<StatusSismo> piStatus = PseudoInterval.GetStatus(this.ViewModel.MainViewModel, line, testName, onda);
            List<MarkerTimeSismo> markerList = PseudoInterval.GetMarkerTime(this.ViewModel.MainViewModel, line, testName, onda);
            // Sorting by Zref makes "next entry" mean the next deeper Zref, which the pairing
            // below depends on.
            piStatus = piStatus.OrderBy(z => z.Zref).ToList<StatusSismo>();
            int piStatusCount = piStatus.Count;
            bool isdiversi = true;
            // Each point's Zabs is this test's Zabs minus its Zref.
            double zabs = ReportDataSource.GetTestById(testName).Zabs;
            for (int i = 0; i < piStatusCount; i++)
            {
                isdiversi = true;
                StatusSismo item = piStatus[i];
                StatusSismo itemNext = null;

                if (i < piStatusCount - 1)
                    itemNext = piStatus[i + 1];

                // A pair starts only at a Status 0 entry whose next entry is not Status 2. The
                // last entry, and every entry that does not qualify, falls to the final else and
                // gives one null point.
                if (item.Status == 0 && itemNext != null && itemNext.Status != 2)
                {
                    if (itemNext.Status == 1)
                    {
                        // When the next entry has Status 1, it is skipped and the first entry with
                        // a larger Zref and Status 0 or 2 is searched for. If that entry is Status
                        // 0, it becomes the partner and i is set one before its index, so the for
                        // loop's increment resumes there and the skipped Status 1 entries add no
                        // points. If it is Status 2 or none is found, one null point is added.
                        StatusSismo statusOk = piStatus.Find(x => x.Zref > item.Zref && (x.Status == 0 || x.Status == 2));

                        if (statusOk != null && statusOk.Status == 0)
                        {
                            itemNext = statusOk;
                            isdiversi = true;
                            i = piStatus.FindIndex(x => x.Zref == statusOk.Zref) - 1;
                        }
                        else
                        {
                            isdiversi = false;
                            if (plotField == "VxUpper")
                            {
                                points.Add(new PIGraphVp
                                {
                                    VxUpper = null,
                                    Z = item.Zref,
                                    VxLower = null,
                                    Zabs = zabs - item.Zref
                                });
                            }
                            else
                            {
                                points.Add(new PIGraphVp
                                {
                                    VxUpper = null,
                                    Z = item.Zref,
                                    VxLower = null,
                                    Zabs = zabs - item.Zref
                                });
                            }
                        }
                    }

                    if (isdiversi)
                    {
                        // Both distances use the hammer distance at the first depth, and marker
                        // times are looked up by Zref. Find must return an entry for each Zref, so
                        // zdatalist and markerList are expected to cover every status depth.
                        double hmA = zdatalist.Find(x => x.Zsensor == item.Zref).HammerDistance;
                        double timeA = markerList.Find(z => z.Zref == item.Zref).MarkerTime;
                        double timeB = markerList.Find(z => z.Zref == itemNext.Zref).MarkerTime;

                        // Worked example: Zref 3 and 4 with hmA 2 give distances √13 ≈ 3.606 and
                        // √20 ≈ 4.472, so distanceAB ≈ 0.866. Marker times 10 and 12 give timeAB
                        // 2, and Vx = 0.866 / (2 / 1000) ≈ 433.
                        double distanceA = Math.Sqrt(item.Zref * item.Zref + hmA * hmA);
                        double distanceB = Math.Sqrt(itemNext.Zref * itemNext.Zref + hmA * hmA);

                        double distanceAB = distanceB - distanceA;
                        double timeAB = timeB - timeA;

                        // A zero or negative time difference gives a null point instead of a
                        // division.
                        if (timeAB > 0)
                        {
                            double Vx = distanceAB / (timeAB / 1000);

                            // Only Vx strictly between 50 and 5000 is plotted. The 433 above gives
                            // two points, at Z 3 and Z 4, each with Vx 433 after rounding to an
                            // integer. A value outside that range gives a single null point.
                            if (Vx > 50 && Vx < 5000)
                            {
                                if (plotField == "VxUpper")
                                {
                                    // Both points of the pair carry the same value, so the plotted
                                    // line holds it constant from the first depth to the second.
                                    points.Add(new PIGraphVp
                                    {
                                        VxUpper = Math.Round(Vx, 0),
                                        Z = item.Zref,
                                        VxLower = null,
                                        Zabs = zabs - item.Zref
                                    });

                                    points.Add(new PIGraphVp
                                    {
                                        VxUpper = Math.Round(Vx, 0),
                                        Z = itemNext.Zref,
                                        VxLower = null,
                                        Zabs = zabs - itemNext.Zref
                                    });
                                }
                                else
                                {
                                    points.Add(new PIGraphVp
                                    {
                                        VxUpper = null,
                                        Z = item.Zref,
                                        VxLower = Math.Round(Vx, 0),
                                        Zabs = zabs - item.Zref
                                    });

                                    points.Add(new PIGraphVp
                                    {
                                        VxUpper = null,
                                        Z = itemNext.Zref,
                                        VxLower = Math.Round(Vx, 0),
                                        Zabs = zabs - itemNext.Zref
                                    });
                                }
                            }
                            else
                            {
                                if (plotField == "VxUpper")
                                {
                                    points.Add(new PIGraphVp
                                    {
                                        VxUpper = null,
                                        Z = item.Zref,
                                        VxLower = null,
                                        Zabs = zabs - item.Zref
                                    });
                                }
                                else
                                {
                                    points.Add(new PIGraphVp
                                    {
                                        VxUpper = null,
                                        Z = item.Zref,
                                        VxLower = null,
                                        Zabs = zabs - item.Zref
                                    });
                                }
                            }
                        }
                        else
                        {
                            if (plotField == "VxUpper")
                            {
                                points.Add(new PIGraphVp
                                {
                                    VxUpper = null,
                                    Z = item.Zref,
                                    VxLower = null,
                                    Zabs = zabs - item.Zref
                                });
                            }
                            else
                            {
                                points.Add(new PIGraphVp
                                {
                                    VxUpper = null,
                                    Z = item.Zref,
                                    VxLower = null,
                                    Zabs = zabs - item.Zref
                                });
                            }
                        }
                    }
                }
                else
                {
                    if (plotField == "VxUpper")
                    {
                        points.Add(new PIGraphVp
                        {
                            VxUpper = null,
                            Z = item.Zref,
                            VxLower = null,
                            Zabs = zabs - item.Zref
                        });
                    }
                    else
                    {
                        points.Add(new PIGraphVp
                        {
                            VxUpper = null,
                            Z = item.Zref,
                            VxLower = null,
                            Zabs = zabs - item.Zref
                        });
                    }
                }
            }

            // Callers drop the last point of this list before plotting it.
            return points;
        }



        /// <summary>
        /// Gives a chart thin black major grid lines in both directions, pan and zoom on both axes
        /// with the mouse wheel panning horizontally, and the ZoomChanged, PanOffsetChanged and
        /// double-click scroll-bar handlers. ComposeTab calls it only for GraphType 0 charts and
        /// their AbsAxis companions.
        /// </summary>
        private void SetChartProperties(RadCartesianChart chart)
        {
            Style lineStroke = new Style();
            lineStroke.TargetType = typeof(System.Windows.Shapes.Line);
            lineStroke.Setters.Add(new Setter(System.Windows.Shapes.Line.StrokeProperty, System.Windows.Media.Brushes.Black));
            lineStroke.Setters.Add(new Setter(System.Windows.Shapes.Line.StrokeThicknessProperty, 0.1));

            var grid = new CartesianChartGrid();
            grid.MajorLinesVisibility = GridLineVisibility.XY;
            grid.MajorYLineStyle = lineStroke;
            grid.MajorXLineStyle = lineStroke;
            chart.Grid = grid;

            // Because zoom mode covers both axes, a single gesture can change width and height
            // together, and ZoomChanged handles each part separately.
            chart.Behaviors.Add(new ChartPanAndZoomBehavior() { ZoomMode = ChartPanZoomMode.Both, PanMode = ChartPanZoomMode.Both, MouseWheelMode = ChartMouseWheelMode.PanHorizontally });
            chart.ZoomChanged += ZoomChanged;
            chart.PanOffsetChanged += PanOffsetChanged;
            chart.MouseDoubleClick += ScrollbarToggle;
        }

        /// <summary>
        /// Creates the vertical and horizontal axes from box.VAxis and box.HAxis, linear or
        /// logarithmic according to AxisType. Only linear vertical axes get the right-click dialog
        /// and the AbsAxis handling. GraphType 0 or 1 charts also get the right-click horizontal
        /// dialog and the scroll-bar style.
        /// </summary>
        private void CreateAxes(RadCartesianChart chart, GraphDefinition box)
        {
            // VERTICAL
            if (box.VAxis.AxisType == (int)AxisType.Linear)
            {
                // A chart whose Tag is not a ChartTag is built as a plain depth chart.
                bool absChart = chart.Tag.GetType() == typeof(ChartTag) ? ((ChartTag)chart.Tag).AbsAxis : false;
                // MajorStep 1 with SmartStep labels lets the axis thin out crowded labels. AbsAxis
                // axes are never inverted, whatever the box says.
                LinearAxis verticalAxis = new()
                {
                    MajorStep = 1,
                    SmartLabelsMode = AxisSmartLabelsMode.SmartStep,
                    IsInverse = absChart ? false : box.VAxis.IsInverse,
                    LineStroke = System.Windows.Media.Brushes.Black,
                    LineThickness = 0.5,
                };

                verticalAxis.MouseRightButtonUp += ChangeVerticalAxis;

                // AbsAxis axes use the ProfonditaAssoluta resource text as their title instead of
                // the box title.
                verticalAxis.Title = !absChart ? (Utilities.TextBlockBuilder(box.VAxis.Title, FontWeights.Bold)) : (Utilities.TextBlockBuilder(Sdmt.Properties.Testi.ProfonditaAssoluta, FontWeights.Bold));
                // AbsAxis axes always span ViewModel.MinAbsZ to MaxAbsZ, with TickOrigin on the
                // ceiling of the minimum; for example, 12.4 gives 13.
                if (absChart)
                {
                    verticalAxis.Minimum = ViewModel.MinAbsZ;
                    verticalAxis.Maximum = ViewModel.MaxAbsZ;
                    verticalAxis.TickOrigin = (decimal)Math.Ceiling(verticalAxis.Minimum);
                }
                else
                {
                    if (box.VAxis.MinVal != null)
                    {
                        verticalAxis.Minimum = (double)box.VAxis.MinVal;
                    }

                    // Without a configured maximum, GraphZ and SoilBehaviour axes run from 0 to
                    // ViewModel.MaxDepth, which also replaces any configured MinVal set just
                    // above.
                    if (box.VAxis.MaxVal != null)
                    {
                        verticalAxis.Maximum = (double)box.VAxis.MaxVal;
                    }
                    else if (box.GraphType == (int)GraphType.GraphZ || box.GraphType == (int)GraphType.SoilBehaviour)
                    {
                        verticalAxis.Minimum = 0;
                        verticalAxis.Maximum = ViewModel.MaxDepth;
                    }
                }

                chart.VerticalAxis = verticalAxis;
            }
            else
            {
                // Logarithmic vertical axes use LogBase when it is set and base 10 otherwise. They
                // get neither a right-click handler nor an AbsAxis title.
                LogarithmicAxis verticalAxis = new()
                {
                    SmartLabelsMode = AxisSmartLabelsMode.SmartStep,
                    LogarithmBase = (box.VAxis.LogBase) != null ? (double)(box.VAxis.LogBase) : 10
                };

                verticalAxis.LineStroke = System.Windows.Media.Brushes.Black;
                verticalAxis.LineThickness = 0.5;
                verticalAxis.Title = (Utilities.TextBlockBuilder(box.VAxis.Title, FontWeights.Bold));

                if (box.VAxis.MinVal != null)
                {
                    verticalAxis.Minimum = (double)box.VAxis.MinVal;
                }

                if (box.VAxis.MaxVal != null)
                {
                    verticalAxis.Maximum = (double)box.VAxis.MaxVal;
                }

                chart.VerticalAxis = verticalAxis;
            }

            // HORIZONTAL
            if (box.HAxis.AxisType == (int)AxisType.Linear)
            {
                LinearAxis horAxis = new()
                {
                    MajorStep = 1,
                    SmartLabelsMode = AxisSmartLabelsMode.SmartStep,
                    IsInverse = box.HAxis.IsInverse,
                    LineStroke = System.Windows.Media.Brushes.Black,
                    LineThickness = 0.5,
                };

                horAxis.Title = (Utilities.TextBlockBuilder(box.HAxis.Title, FontWeights.Bold));

                if (box.HAxis.MinVal != null)
                {
                    horAxis.Minimum = (double)box.HAxis.MinVal;
                }

                if (box.HAxis.MaxVal != null)
                {
                    horAxis.Maximum = (double)box.HAxis.MaxVal;
                }

                // CenterWatermark runs whenever the axis ActualRange changes, including after the
                // limits set here and later in ComposeTab.
                horAxis.ActualRangeChanged += CenterWatermark;
                chart.HorizontalAxis = horAxis;
            }
            else
            {
                LogarithmicAxis horAxis = new()
                {
                    SmartLabelsMode = AxisSmartLabelsMode.SmartStep,
                    LogarithmBase = (box.HAxis.LogBase) != null ? (double)(box.HAxis.LogBase) : 10
                };

                horAxis.LineStroke = System.Windows.Media.Brushes.Black;
                horAxis.LineThickness = 0.5;
                horAxis.Title = (Utilities.TextBlockBuilder(box.HAxis.Title, FontWeights.Bold));

                if (box.HAxis.MinVal != null)
                {
                    horAxis.Minimum = (double)box.HAxis.MinVal;
                }

                if (box.HAxis.MaxVal != null)
                {
                    horAxis.Maximum = (double)box.HAxis.MaxVal;
                }

                horAxis.ActualRangeChanged += CenterWatermark;
                chart.HorizontalAxis = horAxis;
                // Logarithmic horizontal axes on GraphType.Chart boxes get two custom tick marks,
                // at 0.1 and at 1. Each is a 5-pixel black line over a label made by
                // double.ToString(), which follows the current culture's decimal separator.
                // ClipToPlotArea false lets them sit outside the plot area at the bottom.
                if (box.GraphType == (int)GraphType.Chart)
                {
                    chart.HorizontalAxis.ShowLabels = true;
                    chart.HorizontalAxis.MajorTickOffset = 1;
                    double vlineZpos = 0.1;
                    StackPanel line = new()
                    {
                        Orientation = Orientation.Vertical,
                        HorizontalAlignment = HorizontalAlignment.Center,
                    };
                    line.Children.Add(new Line()
                    {
                        X1 = 0,
                        Y1 = 0,
                        X2 = 0,
                        Y2 = 5,
                        Stroke = System.Windows.Media.Brushes.Black,
                        StrokeThickness = 1.5,
                        HorizontalAlignment = HorizontalAlignment.Center,
                    });
                    line.Children.Add(new TextBlock()
                    {
                        Text = vlineZpos.ToString(),
                        Foreground = System.Windows.Media.Brushes.Black,
                        FontSize = 11,
                        Padding = new Thickness(0, 4, 0, 0),
                        HorizontalAlignment = HorizontalAlignment.Center
                    });
                    CartesianCustomAnnotation vline1 = new()
                    {
                        Content = line,
                        HorizontalValue = vlineZpos,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Bottom,
                        VerticalValue = 0.5,
                        VerticalOffset = 0,
                        ClipToPlotArea = false
                    };
                    chart.Annotations.Add(vline1);

                    // The same StackPanel variable is reused for a new panel, so each annotation
                    // keeps its own content.
                    vlineZpos = 1;
                    line = new()
                    {
                        Orientation = Orientation.Vertical,
                        HorizontalAlignment = HorizontalAlignment.Center,
                    };
                    line.Children.Add(new Line()
                    {
                        X1 = 0,
                        Y1 = 0,
                        X2 = 0,
                        Y2 = 5,
                        Stroke = System.Windows.Media.Brushes.Black,
                        StrokeThickness = 1.5,
                        HorizontalAlignment = HorizontalAlignment.Center,
                    });
                    line.Children.Add(new TextBlock()
                    {
                        Text = vlineZpos.ToString(),
                        Foreground = System.Windows.Media.Brushes.Black,
                        FontSize = 11,
                        Padding = new Thickness(0, 4, 0, 0),
                        HorizontalAlignment = HorizontalAlignment.Center
                    });
                    CartesianCustomAnnotation vline2 = new()
                    {
                        Content = line,
                        HorizontalValue = vlineZpos,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Bottom,
                        VerticalValue = 0.5,
                        VerticalOffset = 0,
                        ClipToPlotArea = false
                    };
                    chart.Annotations.Add(vline2);
                }
            }

            // GraphType 0 or 1 charts get ScrollBarStyle as their PanZoomBar style, keyed by type,
            // so the pan/zoom bar follows ScrollBarVisible. LoadGraphs must have built
            // ScrollBarStyle before this runs.
            if (box.GraphType == 0 || box.GraphType == 1)
            {
                chart.Resources.Add(typeof(PanZoomBar), ScrollBarStyle);
                chart.HorizontalAxis.MouseRightButtonUp += ChangeHorizontalAxis;
            }
        }

        private bool IsPageVisible(List<string> graphs)
        {
            foreach (string graph in graphs)
            {
                if (this.ViewModel.BoxDefinitions.GraphDefinitions.Exists(x => x.Id == graph))
                {
                    if (this.ViewModel.BoxDefinitions.GraphDefinitions.Find(x => x.Id == graph).IsVisible(this.ViewModel.GraphTestList))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Counts the visible boxes among a page's graph ids; ids with no GraphDefinition are
        /// ignored. The result decides whether a tab is created at all and which column layout
        /// CreateEmptyTab uses.
        /// </summary>
        private int CountBoxes(List<string> graphs)
        {
            int boxCount = 0;

            for (int j = 0; j < graphs.Count; j++)
            {
                if (this.ViewModel.BoxDefinitions.GraphDefinitions.Exists(x => x.Id == graphs[j]))
                {
                    GraphDefinition box = this.ViewModel.BoxDefinitions.GraphDefinitions.Find(x => x.Id == graphs[j]);
                    if (box.IsVisible(this.ViewModel.GraphTestList))
                    {
                        boxCount++;
                        // A Chart box counts twice because it takes two columns.
                        if (box.GraphType == (int)GraphType.Chart)
                            boxCount++;
                    }
                }
            }
            return boxCount;
        }

        /// <summary>
        /// Builds the styles shared by every chart: a black 0.5 plot-area border, a 2-2 dash
        /// pattern for dotted lines, 8-pixel point markers filled with the SoilColor brushes, and
        /// 4-pixel black and red dots.
        /// </summary>
        private void InitGraphics()
        {
            PlotAreaStyle = new Style(typeof(System.Windows.Controls.Border));
            PlotAreaStyle.Setters.Add(new Setter(System.Windows.Controls.Border.BorderBrushProperty, System.Windows.Media.Brushes.Black));
            PlotAreaStyle.Setters.Add(new Setter(System.Windows.Controls.Border.BorderThicknessProperty, new Thickness(0.5)));

            DottedLineStyle = new Style(typeof(System.Windows.Shapes.Path));
            // A dash array of {2, 2} gives dashes and gaps each two stroke thicknesses long.
            DottedLineStyle.Setters.Add(new Setter(System.Windows.Shapes.Shape.StrokeDashArrayProperty, new DoubleCollection() { 2, 2 }));

            ClayPoints = new Style(typeof(System.Windows.Shapes.Path));
            ClayPoints.Setters.Add(new Setter(System.Windows.Shapes.Shape.FillProperty, SoilColor.Argilla));
            ClayPoints.Setters.Add(new Setter(Path.WidthProperty, 8.0));
            ClayPoints.Setters.Add(new Setter(Path.HeightProperty, 8.0));

            LimePoints = new Style(typeof(System.Windows.Shapes.Path));
            LimePoints.Setters.Add(new Setter(System.Windows.Shapes.Shape.FillProperty, SoilColor.Limo));
            LimePoints.Setters.Add(new Setter(Path.WidthProperty, 8.0));
            LimePoints.Setters.Add(new Setter(Path.HeightProperty, 8.0));

            SandPoints = new Style(typeof(System.Windows.Shapes.Path));
            SandPoints.Setters.Add(new Setter(System.Windows.Shapes.Shape.FillProperty, SoilColor.Sabbia));
            SandPoints.Setters.Add(new Setter(Path.WidthProperty, 8.0));
            SandPoints.Setters.Add(new Setter(Path.HeightProperty, 8.0));

            BlackDots = new Style(typeof(System.Windows.Shapes.Path));
            BlackDots.Setters.Add(new Setter(Path.FillProperty, Brushes.Black));
            BlackDots.Setters.Add(new Setter(Path.WidthProperty, 4.0));
            BlackDots.Setters.Add(new Setter(Path.HeightProperty, 4.0));

            RedDots = new Style(typeof(System.Windows.Shapes.Path));
            RedDots.Setters.Add(new Setter(Path.FillProperty, Brushes.Red));
            RedDots.Setters.Add(new Setter(Path.WidthProperty, 4.0));
            RedDots.Setters.Add(new Setter(Path.HeightProperty, 4.0));
        }

        /// <summary>
        /// Composes a page the first time its tab is selected. A grid that already has a chart as a
        /// direct child is left alone, so switching back keeps the existing charts and their zoom.
        /// </summary>
        private void SiteGraphTabControl_SelectionChanged(object sender, RadSelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                RadTabItem tab = (RadTabItem)e.AddedItems[0];
                Grid tabGrid = (Grid)tab.Content;
                if (tabGrid.Children.OfType<RadCartesianChart>().Any())
                    return;

                // The tab Name is matched exactly against the page Id, which CreateEmptyTab used
                // as the Name.
                GraphPageDefinition pageDefinition = ViewModel.GraphPages.GraphPages.FirstOrDefault(x => x.Id == tab.Name);
                if (pageDefinition != null)
                {
                    int boxCount = this.CountBoxes(pageDefinition.Graphs);
                    // cols is 0 when the box count equals the column count, as in the five- and
                    // six-column layouts without fillers (for example, five boxes on five
                    // columns). Otherwise it is 1, which skips the leading Filler; for example,
                    // two boxes on five columns.
                    int cols = (boxCount == tabGrid.ColumnDefinitions.Count) ? 0 : 1;

                    ComposeTab(tabGrid, pageDefinition.Graphs, ViewModel.BoxDefinitions.GraphDefinitions, cols, boxCount);

                    // The name is stored with the same trailing-character trim used by
                    // SelectGraphTab, so the two stay comparable.
                    MainViewModel.CurrentSiteGraphTab = tab.Name;
                    if (MainViewModel.CurrentSiteGraphTab[MainViewModel.CurrentSiteGraphTab.Length - 1] >= 'a')
                        MainViewModel.CurrentSiteGraphTab = MainViewModel.CurrentSiteGraphTab.Substring(0, MainViewModel.CurrentSiteGraphTab.Length - 1);
                }
            }
        }

        /// <summary>
        /// Applies the stored zoom to every chart of the sender grid, hides the scroll bar and
        /// forces a layout pass, then lets IsLoading run out through the timer. IsLoading is set
        /// first so zoom changes made in the meantime are not written back.
        /// </summary>
        private void GridLoaded(object sender, RoutedEventArgs e)
        {
            ViewModel.IsLoading = true;
            Grid pageGrid = (Grid)sender;
            string tabName = GetTabName(pageGrid);
            GraphPageOption pageOption = ViewModel.GraphOptions.GetPageOption(ViewModel.GraphTestCode, tabName);

            ApplyZoom(pageGrid, pageOption);
            ViewModel.ScrollBarVisible = false;
            RedrawCharts(pageGrid);

            ResetIsLoadingTimer();
        }

        /// <summary>
        /// Loaded handler of the first chart on a page. It does the same work as GridLoaded and
        /// also stores the page's tab name in the tabName field that the context-menu handlers
        /// read. IsLoading stays true until one second after the last such load, so zoom events
        /// from the initial layout are ignored.
        /// </summary>
        private void ChartLoaded(object sender, RoutedEventArgs e)
        {
            ViewModel.IsLoading = true;
            RadCartesianChart chart = (RadCartesianChart)sender;
            Grid pageGrid = GetPageGrid(chart);
            tabName = GetTabName(chart);
            GraphPageOption pageOption = ViewModel.GraphOptions.GetPageOption(ViewModel.GraphTestCode, tabName);

            ApplyZoom(pageGrid, pageOption);
            ViewModel.ScrollBarVisible = false;

            RedrawCharts(pageGrid);

            ResetIsLoadingTimer();
        }


        /// <summary>
        /// Turns stored zoom ranges in axis units back into the 0..1 fractions the chart uses, the
        /// inverse of ZoomChanged. For example, a stored 5..15 on an ActualRange of 0..20 gives
        /// start 0.25 and end 0.75. Nothing happens when there are no page options.
        /// </summary>
        private void ApplyZoom(Grid graphGrid, GraphPageOption? pageOptions)
        {
            if (pageOptions != null)
            {
                // Raised so the zoom assignments below do not trigger ZoomChanged to store them
                // again; the previous value is restored at the end.
                bool prevLoading = ViewModel.IsLoading;
                ViewModel.IsLoading = true;

                // BOX ZOOM
                foreach (RadCartesianChart c in graphGrid.FindVisualChildren<RadCartesianChart>())
                {
                    if (c.Tag.GetType() == typeof(ChartTag))
                    {
                        // ZoomApplied makes the saved zoom apply only once per chart, so later
                        // Loaded events do not undo a zoom the user has since changed. Only GraphZ
                        // and SoilBehaviour charts carry a stored zoom.
                        if (!((ChartTag)c.Tag).ZoomApplied && (((ChartTag)c.Tag).GraphType == (int)GraphType.GraphZ || ((ChartTag)c.Tag).GraphType == (int)GraphType.SoilBehaviour))
                        {
                            NumericalAxis axis = (NumericalAxis)c.VerticalAxis;
                            if (((ChartTag)c.Tag).AbsAxis)
                            {
                                if (pageOptions.VerticalZoomAbsRangeStart != null && pageOptions.VerticalZoomAbsRangeEnd != null)
                                {
                                    // A zero-width range would divide by zero, so the fractions
                                    // are skipped there, while the chart is still marked as done.
                                    if (axis.ActualRange.Maximum - axis.ActualRange.Minimum != 0)
                                    {
                                        double startRelative = (pageOptions.VerticalZoomAbsRangeStart.Value - axis.ActualRange.Minimum) / (axis.ActualRange.Maximum - axis.ActualRange.Minimum);
                                        double endRelative = (pageOptions.VerticalZoomAbsRangeEnd.Value - axis.ActualRange.Minimum) / (axis.ActualRange.Maximum - axis.ActualRange.Minimum);
                                        c.VerticalZoomRangeStart = startRelative;
                                        c.VerticalZoomRangeEnd = endRelative;
                                    }
                                    ((ChartTag)c.Tag).ZoomApplied = true;
                                }
                            }
                            else
                            {
                                if (pageOptions.VerticalZoomRangeStart != null && pageOptions.VerticalZoomRangeEnd != null)
                                {
                                    if (axis.ActualRange.Maximum - axis.ActualRange.Minimum != 0)
                                    {
                                        double startRelative = (pageOptions.VerticalZoomRangeStart.Value - axis.ActualRange.Minimum) / (axis.ActualRange.Maximum - axis.ActualRange.Minimum);
                                        double endRelative = (pageOptions.VerticalZoomRangeEnd.Value - axis.ActualRange.Minimum) / (axis.ActualRange.Maximum - axis.ActualRange.Minimum);
                                        c.VerticalZoomRangeStart = startRelative;
                                        c.VerticalZoomRangeEnd = endRelative;
                                    }
                                    ((ChartTag)c.Tag).ZoomApplied = true;
                                }
                            }

                            // Horizontal zoom comes from the box option of the chart name without
                            // underscores, so both charts of a pair get the same horizontal range.
                            GraphBoxOption boxOption = ViewModel.GraphOptions.GetBoxOption(pageOptions, c.Name.Trim('_'));
                            if (boxOption != null)
                            {
                                if (boxOption.HorizontalZoomRangeStart != null && boxOption.HorizontalZoomRangeEnd != null)
                                {
                                    NumericalAxis horAxis = (NumericalAxis)c.HorizontalAxis;
                                    if (horAxis.ActualRange.Maximum - horAxis.ActualRange.Minimum != 0)
                                    {
                                        double startRelative = (boxOption.HorizontalZoomRangeStart.Value - horAxis.ActualRange.Minimum) / (horAxis.ActualRange.Maximum - horAxis.ActualRange.Minimum);
                                        double endRelative = (boxOption.HorizontalZoomRangeEnd.Value - horAxis.ActualRange.Minimum) / (horAxis.ActualRange.Maximum - horAxis.ActualRange.Minimum);
                                        c.HorizontalZoomRangeStart = startRelative;
                                        c.HorizontalZoomRangeEnd = endRelative;
                                    }
                                    ((ChartTag)c.Tag).ZoomApplied = true;
                                }
                            }
                        }
                    }
                }
                ViewModel.IsLoading = prevLoading;
            }
        }

        private void RedrawCharts(RedrawChartsMessage msg)
        {
        }

        /// <summary>
        /// InvalidateVisual marks each matching chart for repainting, and UpdateLayout runs the
        /// pending layout pass at once instead of waiting for the dispatcher.
        /// </summary>
        private void RedrawCharts(object sender, System.Windows.RoutedEventArgs e)
        {
            foreach (RadCartesianChart c in CurrentGrid().FindVisualChildren<RadCartesianChart>())
            {
                // && binds tighter than ||, so a SoilBehaviour chart passes this test without its Tag
                // type being checked.
                if ((c.Tag.GetType() == typeof(ChartTag)) && ((ChartTag)c.Tag).GraphType == (int)GraphType.GraphZ || ((ChartTag)c.Tag).GraphType == (int)GraphType.SoilBehaviour)
                {
                    c.InvalidateVisual();
                    c.UpdateLayout();
                }
            }
        }

        /// <summary>
        /// Redraws the selected page, or does nothing when no tab with a Grid is selected.
        /// </summary>
        private void RedrawCharts()
        {
            Grid graphGrid = CurrentGrid();
            if (graphGrid != null)
            {
                RedrawCharts(graphGrid);
            }
        }

        /// <summary>
        /// IsLoading is raised during the forced layout so that zoom or pan events fired by it are
        /// not stored. The previous value is restored afterwards.
        /// </summary>
        private void RedrawCharts(Grid graphGrid)
        {
            bool prevLoadingState = ViewModel.IsLoading;
            ViewModel.IsLoading = true;
            graphGrid.InvalidateVisual();
            graphGrid.UpdateLayout();
            ViewModel.IsLoading = prevLoadingState;
        }

        /// <summary>
        /// Unlike CurrentGrid, this skips non-Grid content and does not stop at the first match, so
        /// the last selected tab with Grid content wins. Returns null when there is none.
        /// </summary>
        private Grid GetCurrentPageGrid()
        {
            Grid graphGrid = null;
            foreach (RadTabItem tab in SiteGraphTabControl.Items)
            {
                if (tab.IsSelected && tab.Content.GetType() == typeof(Grid))
                    graphGrid = (Grid)tab.Content;
            }
            return graphGrid;
        }

        /// <summary>
        /// Clears the stored horizontal zoom of the chart named in the menu item's Tag, under the
        /// tabName field set by ChartLoaded, and rebuilds the tabs. When no complete horizontal
        /// zoom is stored, nothing happens.
        /// </summary>
        private void ResetHoZoom(object sender, RadRoutedEventArgs e)
        {
            RadMenuItem r = (RadMenuItem)sender;
            RadCartesianChart chart = this.ChildrenOfType<RadCartesianChart>().FirstOrDefault(x => x.Name == (string)r.Tag);

            GraphBoxOption boxOptions = ViewModel.GraphOptions.GetBoxOption(ViewModel.GraphTestCode, tabName, chart.Name.Trim('_'));
            if (boxOptions != null)
            {
                if (boxOptions.HorizontalZoomRangeStart != null && boxOptions.HorizontalZoomRangeEnd != null)
                {
                    ViewModel.GraphOptions.SetBoxOptionsZoomRange(ViewModel.GraphTestCode, tabName, chart.Name.Trim('_'), null, null);
                    LoadGraphMessage msg = new() { Content = ViewModel.GraphTestCode };
                    Messenger.Default.Send(msg);
                }
            }
        }

        /// <summary>
        /// Clears both the plain and the AbsAxis vertical zoom of the page named by the tabName
        /// field, marks the options as changed and rebuilds. Without page options it returns before
        /// changing anything.
        /// </summary>
        private void ResetVZoom(object sender, RadRoutedEventArgs e)
        {
            GraphPageOption pageOptions = ViewModel.GraphOptions.GetPageOption(ViewModel.GraphTestCode, tabName);

            if (pageOptions == null)
                return;

            if (pageOptions.VerticalZoomRangeEnd != null && pageOptions.VerticalZoomRangeStart != null)
            {
                ViewModel.GraphOptions.SetPageOptionsZoomRange(ViewModel.GraphTestCode, tabName, null, null);
            }
            if (pageOptions.VerticalZoomAbsRangeStart != null && pageOptions.VerticalZoomAbsRangeEnd != null)
            {
                ViewModel.GraphOptions.SetPageOptionsAbsZoomRange(ViewModel.GraphTestCode, tabName, null, null);
            }

            ViewModel.IsDirty = true;
            LoadGraphMessage msg = new() { Content = ViewModel.GraphTestCode };
            Messenger.Default.Send(msg);
        }

        /// <summary>
        /// Copies a PNG image to the clipboard: the whole selected page when the item has no Tag,
        /// otherwise the chart whose Name equals the Tag. The resolution comes from
        /// GraphicOptions.ScreenResolution, clamped to 96..600; for example, 72 becomes 96 and 1200
        /// becomes 600.
        /// </summary>
        private void RadMenuItem_Click(object sender, RadRoutedEventArgs e)
        {
            RadMenuItem r = (RadMenuItem)sender;
            Grid graphGrid = GetCurrentPageGrid();
            int dpi = ReportDataSource.CurrentOptions.GraphicOptions.ScreenResolution;

            if (dpi < 96)
                dpi = 96;
            if (dpi > 600)
                dpi = 600;

            if (r.Tag == null)
            {
                using var memory = new MemoryStream();
                graphGrid.ExportToImage(memory, dpi, dpi, new PngBitmapEncoder());
                // The stream is rewound after the export so System.Drawing.Image reads the PNG
                // from its start.
                memory.Seek(0, SeekOrigin.Begin);
                Clipboard.SetDataObject(System.Drawing.Image.FromStream(memory));
            }
            else
            {
                // The Tag was set to the clicked chart's Name in TabContextMenu_Opening; when no
                // chart has that name, nothing is copied.
                RadCartesianChart chart = this.ChildrenOfType<RadCartesianChart>().FirstOrDefault(x => x.Name == (string)r.Tag);
                if (chart is not null)
                {
                    // The chart background is set to white only for the export and put back
                    // afterwards, so the image has a white background.
                    Brush previousBackground = chart.Background;
                    chart.Background = Brushes.White;
                    using var memory = new MemoryStream();
                    chart.ExportToImage(memory, dpi, dpi, new PngBitmapEncoder());
                    memory.Seek(0, SeekOrigin.Begin);
                    Clipboard.SetDataObject(System.Drawing.Image.FromStream(memory));
                    chart.Background = previousBackground;
                }
            }
        }

        /// <summary>
        /// Adjusts the context menu to where it was opened. Over a chart, each chart-related item
        /// gets the chart's Name in its Tag, which the export, axis and reset handlers read later,
        /// and is shown; away from a chart those items are hidden, except Separatore_1 when any
        /// zoom is stored. In both cases ResetZoom appears only with a stored vertical page zoom,
        /// ResetHZoom only with a stored horizontal zoom for the clicked chart, and Separatore_2
        /// with either one. Items with other names keep their visibility.
        /// </summary>
        private void TabContextMenu_Opening(object sender, RadRoutedEventArgs e)
        {
            RadContextMenu ctmenu = (RadContextMenu)sender;
            var chart = ctmenu.GetClickedElement<RadCartesianChart>();
            bool verticalPageZoom = false;
            bool horPageZoom = false;

            if (chart is not null)
            {
                string name = chart.Name;
                // The chart is looked up again by name among the view's descendants. Its box
                // options are read with the tabName field, not with a name taken from the clicked
                // chart's own tab.
                RadCartesianChart cartChart = this.ChildrenOfType<RadCartesianChart>().FirstOrDefault(x => x.Name == name);

                GraphBoxOption boxOptions = ViewModel.GraphOptions.GetBoxOption(ViewModel.GraphTestCode, tabName, cartChart.Name.Trim('_'));
                if (boxOptions != null)
                {
                    if (boxOptions.HorizontalZoomRangeEnd != null && boxOptions.HorizontalZoomRangeStart != null)
                    {
                        horPageZoom = true;
                    }
                }
            }

            GraphPageOption pageOptions = ViewModel.GraphOptions.GetPageOption(ViewModel.GraphTestCode, tabName);
            if (pageOptions != null)
            {
                // The vertical reset counts as available when either the plain or the AbsAxis page
                // zoom range is fully stored.
                if ((pageOptions.VerticalZoomRangeStart != null && pageOptions.VerticalZoomRangeEnd != null) || (pageOptions.VerticalZoomAbsRangeStart != null && pageOptions.VerticalZoomAbsRangeEnd != null))
                {
                    verticalPageZoom = true;
                }
            }

            // Every item is cast to RadMenuItem, so the menu is expected to contain only
            // RadMenuItem entries, separators included.
            foreach (RadMenuItem item in ctmenu.Items)
            {
                if (item.Name == "ExportGraph" || item.Name == "ChangeVAxis" || item.Name == "ChangeHAxis" || item.Name == "Separatore_1" || item.Name == "Separatore_2" || item.Name == "ResetZoom" || item.Name == "ResetHZoom")
                {
                    if (chart is not null)
                    {
                        item.Tag = chart.Name;
                        item.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        if (item.Name == "Separatore_1" && (verticalPageZoom || horPageZoom))
                        {
                            item.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            item.Visibility = Visibility.Collapsed;
                        }
                    }
                    // Runs after the show/hide step above, so the reset items stay hidden over a
                    // chart whenever no matching zoom is stored.
                    if ((item.Name == "ResetZoom" && verticalPageZoom) || (item.Name == "ResetHZoom" && horPageZoom))
                    {
                        item.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        if (item.Name == "ResetZoom" || item.Name == "ResetHZoom")
                        {
                            item.Visibility = Visibility.Collapsed;
                        }
                    }
                    if ((item.Name == "Separatore_2" && (verticalPageZoom || horPageZoom)))
                    {
                        item.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        if (item.Name == "Separatore_2")
                            item.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }
    }
}
