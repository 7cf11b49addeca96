/*
 * Code-behind for a WPF control that shows load-cycle acquisitions in a Telerik grid and scatter
 * chart. It keeps the chart's horizontal axis in step with two switches. The time switch plots
 * either per-line time values or row numbers as X. The log switch, enabled only in time mode,
 * swaps the linear axis for a base-10 logarithmic one with dashed minor grid lines. On load it
 * replays the view model's TimeAxis and LogAxis flags through the same handlers, time first,
 * because the time handlers replace the axis the log handlers then rebuild. A grid context menu
 * forwards Delete and Clear to the view model, and size events keep the panels and a square gauge
 * fitted.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Telerik.Charting;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ChartView;
using Telerik.Windows.Controls.GridView;
using static Sdmt.Utilities;

namespace Sdmt
{
    public partial class LoadCyclesView : UserControl
    {
        private ObservableCollection<SdmtMenuItem> rowContextMenuItems;
        /// <summary>
        /// Decades for the log-axis minor grid lines: each factor times 2..9 gives 0.02..0.09,
        /// 0.2..0.9, up to 200..900, which is 40 lines in all.
        /// </summary>
        private static double[] factors = { 0.01, 0.1, 1, 10, 100 };
        /// <summary>
        /// Dash pattern of 4 units drawn and 2 units gap, shared by every minor grid-line
        /// annotation.
        /// </summary>
        private static DoubleCollection dash = new DoubleCollection { 4, 2 };
        public LoadCyclesView()
        {
            // The wait cursor is application-wide, so it stays until LoadCyclesView_Loaded resets
            // it to null.
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            InitializeComponent();
            InitializeRowContextMenuItems();

            this.Loaded += LoadCyclesView_Loaded;
        }
        private void LoadCyclesView_Loaded(object sender, RoutedEventArgs e)
        {
            System.Windows.Input.Mouse.OverrideCursor = null;
        }
        private void InitializeRowContextMenuItems()
        {
            // The two items are built once and reused on every menu opening, so their IsEnabled
            // flags carry over between openings until GridContextMenu_Opening sets them again.
            ObservableCollection<SdmtMenuItem> newList = new ObservableCollection<SdmtMenuItem>();
            SdmtMenuItem item1 = new SdmtMenuItem();
            item1.Text = Sdmt.Properties.Testi.Delete;
            item1.Value = "Delete";
            newList.Add(item1);
            SdmtMenuItem item2 = new SdmtMenuItem();
            item2.Text = Sdmt.Properties.Testi.ClearGrid;
            item2.Value = "Clear";
            newList.Add(item2);
            rowContextMenuItems = newList;
        }
        /// <summary>
        /// Null whenever DataContext is not a LoadCyclesViewModel.
        /// </summary>
        private Sdmt.ViewModel.LoadCyclesViewModel ViewModel { get { return this.DataContext as Sdmt.ViewModel.LoadCyclesViewModel; } }

        /// <summary>
        /// Last side length applied to the gauge, kept so ResizeGauge changes the gauge only when
        /// the rounded size actually moves.
        /// </summary>
        int LastGaugeSize = 0;
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ResizeGrids(this.ActualHeight, this.ActualWidth);
            // NextTime shows only when the combo's selected value is the int 1; Hidden keeps its
            // layout space. The same rule is applied in ComboBox_SelectionChanged.
            NextTime.Visibility = NextTimeCombo.SelectedValue != null && (int)NextTimeCombo.SelectedValue == 1 ? Visibility.Visible : Visibility.Hidden;
            if (this.ViewModel != null)
            {
                // Time handlers run before log handlers, since TimeSwitch_Unchecked clears
                // annotations, replaces the axis and resets LogAxis.
                if (this.ViewModel.TimeAxis)
                {
                    TimeSwitch_Checked(this, new RoutedEventArgs());
                }
                else
                {
                    TimeSwitch_Unchecked(this, new RoutedEventArgs());
                }
                if (this.ViewModel.LogAxis)
                {
                    LogSwitch_Checked(this, new RoutedEventArgs());
                }
                else
                {
                    LogSwitch_Unchecked(this, new RoutedEventArgs());
                }
            }
        }

        private void UserControl_SizeChanged(object sender, EventArgs e)
        {
            ResizeGrids(this.ActualHeight, this.ActualWidth);
        }

        private void UserControl_LayoutUpdated(object sender, EventArgs e)
        {
            // LayoutUpdated fires after every layout pass, so ResizeGauge must stay cheap and
            // avoid needless size changes.
            ResizeGauge();
        }

        private void ResizeGrids(double height, double width)
        {
            // Both panels take the control's full height less 50 pixels.
            AcqPanel.Height = this.ActualHeight - 50;
            DataPanel.Height = this.ActualHeight - 50;
        }

        private void ResizeGauge()
        {
            // Example: a panel of 301.6 by 420 gives min 301.6, rounded to 302, so the gauge
            // becomes 300 by 300, leaving a 2-pixel margin.
            int Size = (int)(Math.Round( Math.Min(GaugePanel.ActualWidth, GaugePanel.ActualHeight) ) );
            // Skipping zero and unchanged sizes keeps the gauge's own resize from triggering
            // endless layout work.
            if (Size > 0 && Size != LastGaugeSize)
            {
                Gauge.Height = Size - 2;
                Gauge.Width = Size - 2;
                LastGaugeSize = Size;
            }
        }

        #region Cycle Scatter Series
        private void TimeSwitch_Checked(object sender, RoutedEventArgs e)
        {
            // The existing axis object is kept and only retitled in minutes. The unchecked path
            // creates a fresh linear axis instead.
            LoadCycleChart.HorizontalAxis.LabelFormat = null;
            LoadCycleChart.HorizontalAxis.Title = Sdmt.Properties.Testi.Tempo + "[min]";
            // X comes from each line's own nullable time value, TimeA, TimeB and TimeC.
            LineA.XValueBinding = new GenericDataPointBinding<Model.LoadCycleAcquisitionItem, double?>() { ValueSelector = (Model.LoadCycleAcquisitionItem LoadCycleItem) => { return LoadCycleItem.TimeA; } };
            LineB.XValueBinding = new GenericDataPointBinding<Model.LoadCycleAcquisitionItem, double?>() { ValueSelector = (Model.LoadCycleAcquisitionItem LoadCycleItem) => { return LoadCycleItem.TimeB; } };
            LineC.XValueBinding = new GenericDataPointBinding<Model.LoadCycleAcquisitionItem, double?>() { ValueSelector = (Model.LoadCycleAcquisitionItem LoadCycleItem) => { return LoadCycleItem.TimeC; } };
            // The log axis is only offered when X is time.
            LogSwitch.IsEnabled = true;
        }

        private void TimeSwitch_Unchecked(object sender, RoutedEventArgs e)
        {
            if (this.ViewModel != null)
            {
                this.ViewModel.LogAxis = false;
            }
            // Annotations are tied to the old axis object, so they are removed before the axis is
            // replaced.
            LoadCycleChart.Annotations.Clear();
            LoadCycleChart.HorizontalAxis = new LinearAxis
            {
                LabelFormat = "n0",
                Title = Sdmt.Properties.Testi.NCycle,
                Name = "horizontalAxis"
            };
            // In cycle mode all three lines share the row number as X, so points are spaced by
            // cycle count.
            LineA.XValueBinding = new GenericDataPointBinding<Model.LoadCycleAcquisitionItem, double?>() { ValueSelector = (Model.LoadCycleAcquisitionItem LoadCycleItem) => { return (double)LoadCycleItem.RowNumber; } };
            LineB.XValueBinding = new GenericDataPointBinding<Model.LoadCycleAcquisitionItem, double?>() { ValueSelector = (Model.LoadCycleAcquisitionItem LoadCycleItem) => { return (double)LoadCycleItem.RowNumber; } };
            LineC.XValueBinding = new GenericDataPointBinding<Model.LoadCycleAcquisitionItem, double?>() { ValueSelector = (Model.LoadCycleAcquisitionItem LoadCycleItem) => { return (double)LoadCycleItem.RowNumber; } };
            LogSwitch.IsEnabled = false;
        }

        private void LogSwitch_Checked(object sender, RoutedEventArgs e)
        {
            // The current title is copied so the time or cycle title survives the axis swap.
            var title = LoadCycleChart.HorizontalAxis.Title;
            LoadCycleChart.HorizontalAxis = new LogarithmicAxis
            {
                LogarithmBase = 10,
                Minimum = 0,
                Maximum = 1000,
                SmartLabelsMode = AxisSmartLabelsMode.SmartStep,
                Title = title,
                Name = "horizontalAxis"
            };
            for (int i = 0; i < factors.Length; i++)
            {
                for (int j = 2; j <= 9; j++)
                {
                    // Each annotation references the new axis object. For example, i = 2 (factor
                    // 1) adds lines at 2, 3, ..., 9.
                    LoadCycleChart.Annotations.Add(new CartesianGridLineAnnotation
                    {
                        Axis = LoadCycleChart.HorizontalAxis,
                        Value = j * factors[i],
                        Stroke = System.Windows.Media.Brushes.LightGray,
                        DashArray = dash
                    });
                }
            }
        }

        private void LogSwitch_Unchecked(object sender, RoutedEventArgs e)
        {
            var title = LoadCycleChart.HorizontalAxis.Title;
            // Drops the 40 dashed minor lines, which only make sense on the log axis.
            LoadCycleChart.Annotations.Clear();
            LoadCycleChart.HorizontalAxis = new LinearAxis
            {
                Title = title,
                Name = "horizontalAxis"
            };
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var D = (ComboBox)e.Source;
            NextTime.Visibility = D.SelectedValue != null && (int)D.SelectedValue == 1 ? Visibility.Visible : Visibility.Hidden;
        }
        #endregion

        #region Context Menu
        private GridViewHeaderCell ClickedHeader
        {
            get
            {
                // Returns the header cell under the right-click, or null when the click was
                // elsewhere.
                return this.GridContextMenu.GetClickedElement<GridViewHeaderCell>();
            }
        }

        private GridViewRow ClickedRow
        {
            get
            {
                return this.GridContextMenu.GetClickedElement<GridViewRow>();
            }
        }
        private void GridContextMenu_Opening(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            // Marking the event handled stops the menu from opening on column headers.
            if (this.ClickedHeader != null)
                e.Handled = true;
            else if (this.ClickedRow != null)
            {
                // The clicked row becomes the selection, so Delete acts on that row.
                LoadCycleGrid.SelectedItem = this.ClickedRow.DataContext;
                foreach (var item in this.rowContextMenuItems)
                {
                    item.IsEnabled = true;
                }
                this.GridContextMenu.ItemsSource = this.rowContextMenuItems;
            }
            else
            {
                // A click outside any row leaves only Clear enabled.
                foreach (var item in this.rowContextMenuItems)
                {
                    if (item.Value.Equals("Delete"))
                        item.IsEnabled = false;
                }
                this.GridContextMenu.ItemsSource = this.rowContextMenuItems;
            }
        }

        private void GridContextMenu_ItemClick(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            // Each menu item's DataContext is one of the shared SdmtMenuItem objects, so Value
            // matches the strings set in InitializeRowContextMenuItems.
            var currentSelected = (e.OriginalSource as RadMenuItem).DataContext as SdmtMenuItem;

            switch (currentSelected.Value)
            {
                case "Delete":
                    // Passes all currently selected rows, which may be more than the one
                    // right-clicked.
                    this.ViewModel.DeleteLoadCycleItems(LoadCycleGrid.SelectedItems);
                    break;
                case "Clear":
                    this.ViewModel.ClearLoadCycle(false);
                    break;
            }

        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {

        }
        #endregion
        private void ToggleInclination(object sender, System.EventArgs e)
        {
            // The flipped flag is also saved under the LoadCyclesOpenInclination registry value.
            ViewModel.OpenInclination = !ViewModel.OpenInclination;
            SaveRegistryKey("LoadCyclesOpenInclination", ViewModel.OpenInclination);
        }
    }
}
