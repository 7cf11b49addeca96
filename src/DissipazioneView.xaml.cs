/*
 * Code-behind for a WPF view holding a Telerik chart, a gauge and an editable acquisition grid,
 * with its view model taken from DataContext. The constructor shows a wait cursor, builds the
 * grid's context-menu entries and adds the chart's logarithmic minor grid lines; Loaded clears the
 * cursor and sets MainViewModel.StopUsbEvent, and Unloaded resets it and calls
 * MainViewModel.LicenseVerify. Grid rows are added through the context menu, the grid's own
 * add-row path or Return/Tab on the last row, and each new row gets RowNumber equal to the highest
 * existing number plus one. Return and Tab also stamp the session start time and queue grid
 * commands that move editing to the next cell.
 */
using ExtensionMethods;
using Sdmt.Model;
using Sdmt.Properties;
using Sdmt.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ChartView;
using Telerik.Windows.Controls.GridView;
using GridViewColumn = Telerik.Windows.Controls.GridViewColumn;

namespace Sdmt
{
    public partial class DissipazioneView : UserControl
    {
        /// <summary>
        /// Built once and reused on every menu opening; GridContextMenu_Opening changes the
        /// IsEnabled flags in place, so those flags carry over from one opening to the next.
        /// </summary>
        private ObservableCollection<SdmtMenuItem> rowContextMenuItems;

        /// <summary>
        /// Last gauge side applied by ResizeGauge, starting at 0, so repeated layout passes with an
        /// unchanged panel size do nothing.
        /// </summary>
        private int LastGaugeSize;

        /// <summary>
        /// Null when DataContext is missing or of another type; AcquisitionTab_PreviewKeyDown
        /// checks for that case.
        /// </summary>
        private Sdmt.ViewModel.DissipazioneViewModel ViewModel => DataContext as DissipazioneViewModel;

        public DissipazioneView()
        {
            // Cleared in DissipazioneView_Loaded, so the wait cursor covers the time from
            // construction to the first load.
            Mouse.OverrideCursor = Cursors.Wait;
            InitializeComponent();
            InitializeRowContextMenuItems();
            // Runs after InitializeComponent because it reads DissChart's horizontal axis and
            // annotation collection.
            LogMinorGrid();
            Loaded += DissipazioneView_Loaded;
            Unloaded += DissipazioneView_Unloaded;
        }

        private void DissipazioneView_Unloaded(object sender, RoutedEventArgs e)
        {
            // Resets the flag set in DissipazioneView_Loaded, so it stays true only while the view
            // is loaded; the license check runs after the reset.
            MainViewModel.StopUsbEvent = false;

            MainViewModel.LicenseVerify();
        }

        private void DissipazioneView_Loaded(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = null;
            MainViewModel.StopUsbEvent = true;
        }

        private void InitializeRowContextMenuItems()
        {
            // The Value strings "Add", "Delete" and "Clear" are matched literally in
            // GridContextMenu_Opening and GridContextMenu_ItemClick, while Text holds the label
            // from the Testi resources.
            var itemList = new ObservableCollection<SdmtMenuItem>();
            var item = new SdmtMenuItem()
            {
                Text = Testi.Add,
                Value = "Add"
            };

            itemList.Add(item);

            item = new SdmtMenuItem()
            {
                Text = Testi.Delete,
                Value = "Delete"
            };
            itemList.Add(item);

            item = new SdmtMenuItem()
            {
                Text = Testi.ClearGrid,
                Value = "Clear"
            };
            itemList.Add(item);

            rowContextMenuItems = itemList;
        }

        /// <summary>
        /// Static and shared by every annotation, which binds its Visibility to
        /// DissipationOptions.DrawTimeGrid through the DataContext, so that one option shows or
        /// hides the whole minor grid.
        /// </summary>
        static Binding gridVisibilityBind = new Binding("DissipationOptions.DrawTimeGrid") { Converter = new BoolToVisibilityConverter() };
        /// <summary>
        /// Each factor is multiplied by 2 through 9 to place the minor lines, e.g. factor 10 gives
        /// 20, 30, … 90.
        /// </summary>
        static double[] factors = new double[] { 0.001, 0.1, 1, 10, 100, 1000 };
        static DoubleCollection dash = new DoubleCollection() { 4, 2 };

        private void LogMinorGrid()
        {
            // Six factors times eight multipliers add 48 dashed annotations per view instance,
            // with values from 0.002 (2 × 0.001) up to 9000 (9 × 1000).
            for (int i = 0; i < factors.Length; i++)
            {
                for (int j = 2; j <= 9; j++)
                {
                    var lineHorizontal = new CartesianGridLineAnnotation()
                    {
                        Axis = DissChart.HorizontalAxis,
                        Value = j * factors[i],
                        Stroke = Brushes.LightGray,
                        DashArray = dash,
                    };
                    lineHorizontal.SetBinding(UIElement.VisibilityProperty, gridVisibilityBind);
                    DissChart.Annotations.Add(lineHorizontal);
                }
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ResizeGrids(ActualHeight, ActualWidth);
            // Applies the same rule as ComboBox_SelectionChanged to the selection present at load;
            // the cast needs SelectedValue to hold a boxed int.
            NextTime.Visibility = NextTimeCombo.SelectedValue != null && (int)NextTimeCombo.SelectedValue == 1 ? Visibility.Visible : Visibility.Hidden;
        }

        private void UserControl_SizeChanged(object sender, EventArgs e)
        {
            // The arguments are not used: ResizeGrids reads ActualHeight itself.
            ResizeGrids(ActualHeight, ActualWidth);
        }

        private void UserControl_LayoutUpdated(object sender, EventArgs e)
        {
            ResizeGauge();
        }

        private void ResizeGrids(double height, double width)
        {
            // Both panels get the control's height minus 50, e.g. 700 gives 650.
            AcqPanel.Height = ActualHeight - 50;
            DataPanel.Height = ActualHeight - 50;
        }

        private void ResizeGauge()
        {
            // Keeps the gauge square, sized by the panel's smaller side and 2 pixels under it,
            // e.g. a 301.6 × 250 panel gives 250 and a 248 gauge.
            int gaugeSize = (int)Math.Round(Math.Min(GaugePanel.ActualWidth, GaugePanel.ActualHeight));
            // Zero before the first layout is skipped, and the equality check stops each
            // LayoutUpdated from resetting the size and starting another layout pass.
            if (gaugeSize > 0 && gaugeSize != LastGaugeSize)
            {
                Gauge.Height = gaugeSize - 2;
                Gauge.Width = gaugeSize - 2;
                LastGaugeSize = gaugeSize;
            }
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var combo = (ComboBox)e.Source;
            // Only the value 1 shows NextTime; Hidden keeps its layout space.
            if (combo.SelectedValue != null && (int)combo.SelectedValue == 1)
            {
                NextTime.Visibility = Visibility.Visible;
            }
            else
            {
                NextTime.Visibility = Visibility.Hidden;
            }
        }

        private void AcquisitionTab_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Escape on the acquisition tab moves to DataTab only when the view model exists and
            // allows key presses.
            if (ViewModel != null && ViewModel.EnableKeyPress && e.Key == Key.Escape)
            {
                DataTab.IsSelected = true;
            }
        }

        /// <summary>
        /// Gets the header cell or row under the right-click, or null when the click was elsewhere.
        /// </summary>
        GridViewHeaderCell ClickedHeader =>
          GridContextMenu.GetClickedElement<GridViewHeaderCell>();

        GridViewRow ClickedRow =>
          GridContextMenu.GetClickedElement<GridViewRow>();
        /// <summary>
        /// Three cases: the menu is suppressed when acquisition is disabled or a header was
        /// clicked; a row click enables every entry; a click on empty grid area disables only
        /// Delete and leaves the other flags as they were.
        /// </summary>
        private void GridContextMenu_Opening(object sender, RadRoutedEventArgs e)
        {
            if (!ViewModel.IsAcquisitionEnabled || ClickedHeader != null)
            {
                e.Handled = true;
                return;
            }
            else if (ClickedRow != null)
            {
                // Selecting the clicked row makes Delete act on it, since ItemClick removes
                // DissGrid.SelectedItems.
                DissGrid.SelectedItem = ClickedRow.DataContext;
                foreach (var contextItem in rowContextMenuItems)
                {
                    contextItem.IsEnabled = true;
                }
                GridContextMenu.ItemsSource = rowContextMenuItems;
            }
            else
            {
                foreach (var contextItem in rowContextMenuItems)
                {
                    if (contextItem.Value.Equals("Delete"))
                    {
                        contextItem.IsEnabled = false;
                    }
                }
                GridContextMenu.ItemsSource = rowContextMenuItems;
            }
        }

        private void GridContextMenu_ItemClick(object sender, RadRoutedEventArgs e)
        {
            var m = (e.OriginalSource as RadMenuItem).DataContext as SdmtMenuItem;

            switch (m.Value)
            {
                case "Add":
                    // Commits any open cell edit before the new row is inserted.
                    DissGrid.CommitEdit();
                    // Maximum plus one, not count plus one, so numbers freed by deletions are not
                    // reused, e.g. rows 1, 2, 5 give 6, and an empty list gives 1.
                    var rowNumber = ViewModel.DissItems.Count > 0 ? ViewModel.DissItems.Max(x => x.RowNumber) + 1 : 1;
                    var newItem = new DissAcquisitionItem() { RowNumber = rowNumber };
                    DissGrid.Items.AddNewItem(newItem);
                    DissGrid.ScrollIntoView(newItem);
                    // Editing starts in the grid's second column.
                    DissGrid.CurrentColumn = DissGrid.Columns.OfType<GridViewColumn>().ElementAt(1);
                    DissGrid.BeginEdit();
                    ViewModel.IsDirty = true;
                    break;
                case "Delete":
                    // Copies the selection first because removing items from ItemsSource changes
                    // SelectedItems while it would be enumerated.
                    var toremove = new ObservableCollection<DissAcquisitionItem>();
                    foreach (var item in DissGrid.SelectedItems)
                    {
                        toremove.Add((DissAcquisitionItem)item);
                    }
                    foreach (var item in toremove)
                    {
                        (DissGrid.ItemsSource as ObservableCollection<DissAcquisitionItem>).Remove(item);
                    }
                    ViewModel.IsDirty = true;
                    break;
                case "Clear":
                    ViewModel.ClearDissipation();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The grid's own add-row path, using the same numbering and start column as the menu's
        /// Add.
        /// </summary>
        private void DissGrid_AddingNewDataItem(object sender, GridViewAddingNewEventArgs e)
        {
            var newItem = new DissAcquisitionItem();
            newItem.RowNumber = ViewModel.DissItems.Count > 0 ? ViewModel.DissItems.Max(x => x.RowNumber) + 1 : 1;
            e.NewObject = newItem;
            DissGrid.CurrentColumn = DissGrid.Columns.OfType<GridViewColumn>().ElementAt(1);
            DissGrid.ScrollIntoView(newItem);
            ViewModel.IsDirty = true;
        }

        private void DissGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only Return and Tab are handled; other keys pass through unchanged.
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                if (!ViewModel.Dissipazione.TimeStart.HasValue)
                {
                    ViewModel.Dissipazione.TimeStart = DateTime.Now;
                    // Stamped only when no start time exists yet, then reassigned through Truncate
                    // with a one-second span.
                    ViewModel.Dissipazione.TimeStart = ViewModel.Dissipazione.TimeStart.Value.Truncate(TimeSpan.FromSeconds(1));
                }
                ViewModel.IsDirty = true;
                DissGrid.CommitEdit();
                var dissItem = (DissAcquisitionItem)DissGrid.CurrentCell.ParentRow.Item;
                // Drops any queued commands so only the ones added below run.
                DissGrid.PendingCommands.Clear();
                // DisplayA ends a row: on the last row a new row is appended and edited in its
                // second column; on other rows the queued commands move down, to the first column,
                // then one column right, so both cases land in the second column.
                if (DissGrid.CurrentColumn.Name == "DisplayA")
                {
                    if (DissGrid.CurrentCell.ParentRow.Item == DissGrid.Items[DissGrid.Items.Count - 1])
                    {
                        var rowNumber = ViewModel.DissItems.Count > 0 ? ViewModel.DissItems.Max(x => x.RowNumber) + 1 : 1;
                        var newDissItem = (DissAcquisitionItem)DissGrid.Items.AddNew();
                        newDissItem.RowNumber = rowNumber;
                        ViewModel.IsDirty = true;
                        DissGrid.ScrollIntoView(newDissItem);
                        DissGrid.CurrentColumn = DissGrid.Columns.OfType<GridViewColumn>().ElementAt(1);
                        DissGrid.BeginEdit();
                        // Marking the key handled stops the grid from also moving the current cell
                        // with its own Return/Tab handling.
                        e.Handled = true;
                    }
                    else
                    {
                        DissGrid.PendingCommands.Add(RadGridViewCommands.MoveDown);
                        DissGrid.PendingCommands.Add(RadGridViewCommands.MoveFirst);
                        DissGrid.PendingCommands.Add(RadGridViewCommands.MoveNext);
                        DissGrid.PendingCommands.Add(RadGridViewCommands.SelectCurrentUnit);
                        DissGrid.PendingCommands.Add(RadGridViewCommands.BeginEdit);
                        DissGrid.ExecutePendingCommand();
                        e.Handled = true;
                    }
                }
                else if (DissGrid.CurrentColumn.Name == "TimeColumn")
                {
                    // In TimeColumn the next cell is selected and put in edit mode; in other
                    // columns the key is left to the grid's default handling after the commit.
                    DissGrid.PendingCommands.Add(RadGridViewCommands.MoveNext);
                    DissGrid.PendingCommands.Add(RadGridViewCommands.SelectCurrentUnit);
                    DissGrid.PendingCommands.Add(RadGridViewCommands.BeginEdit);
                    DissGrid.ExecutePendingCommand();
                    e.Handled = true;
                }
            }
        }

        private void ToggleInclination(object sender, EventArgs e)
        {
            ViewModel.OpenInclination = !ViewModel.OpenInclination;
            // The new state is passed to Utilities.SaveRegistryKey under the name
            // DissOpenInclination.
            Utilities.SaveRegistryKey("DissOpenInclination", ViewModel.OpenInclination);
        }

    }
}
