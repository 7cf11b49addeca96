/*
 * Code-behind for a view with a master grid of depth rows whose row details hold grids of strike
 * rows, plus scatter charts. A context menu, Enter and double-click on strike rows call view-model
 * actions for the clicked or selected row. Up and Down at the edge of a strike grid move the
 * selection in the master grid and leave a flag that StrikesGrid_SelectRow uses when the next
 * details grid loads. Chart trackball moves set the cut window bounds in the view model. Zoom and
 * pan changes are copied to every chart under the same GraphGrid. A RefreshGridMessage rebinds the
 * master grid and scrolls back to the remembered depth.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ChartView;
using Telerik.Windows.Controls.GridView;

namespace Sdmt
{
    /// <summary>
    /// Logica di interazione per VsElabView.xaml
    /// </summary>
    public partial class VsElabView : UserControl
    {
        /// <summary>
        /// Built once in the constructor and reused; GridContextMenu_Opening resets each item's
        /// IsEnabled every time the menu opens on a strike row.
        /// </summary>
        ObservableCollection<RadMenuItem> rowContextMenuItems;
        /// <summary>
        /// Cast with "as", so this is null while DataContext is unset or of another type.
        /// </summary>
        Sdmt.ViewModel.VsElabViewModel ViewModel => DataContext as Sdmt.ViewModel.VsElabViewModel;
        /// <summary>
        /// Data of the strike row under the pointer when the menu opened; GridContextMenu_ItemClick
        /// reads it to get the ID it passes to the view model.
        /// </summary>
        Object SelectedItem;
        /// <summary>
        /// ZRef of the master row whose details loaded last, or the depth from the latest refresh
        /// message; RefreshGrid scrolls back to the row with this depth.
        /// </summary>
        double MainGridCurrentDepth;
        /// <summary>
        /// True once a right-button drag has set both cut bounds to one time; reset by any
        /// trackball update made while the right button is up.
        /// </summary>
        bool DynamicRange;
        /// <summary>
        /// Set by StrikesGrid_PreviewKeyDown when Up leaves the top of a strike grid; consumed and
        /// cleared by StrikesGrid_SelectRow.
        /// </summary>
        bool up;
        /// <summary>
        /// Same as up, for Down leaving the last strike row.
        /// </summary>
        bool down;

        public VsElabView()
        {
            // The wait cursor stays until VsElabView_Loaded clears it.
            Mouse.OverrideCursor = Cursors.Wait;

            InitializeComponent();
            InitializeRowContextMenuItems();
            // register for refresh messages
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<RefreshGridMessage>(this, (action) => RefreshGrid(action));

            Loaded += VsElabView_Loaded;
        }
        private void VsElabView_Loaded(object sender, RoutedEventArgs e)
        {
            // Clears the wait cursor set in the constructor.
            System.Windows.Input.Mouse.OverrideCursor = null;
            Sdmt.ViewModel.MainViewModel.LicenseVerify();
        }
        private void RefreshGrid(RefreshGridMessage action)
        {
            // Rebind first so the search below runs over the refreshed items.
            ElabGrid.Rebind();
            // A message without a depth keeps the last remembered depth. Example: Depth 12.5 makes
            // 12.5 the new target, while a null Depth scrolls back to the previous one.
            if (action.Depth.HasValue)
                MainGridCurrentDepth = action.Depth.Value;

            // Each item is cast to ElabTIMainListItem and its ZRef compared by exact double
            // equality; only the first match is used.
            foreach (object item in ElabGrid.Items)
                if (((Sdmt.Model.ElabTIMainListItem)item).ZRef == MainGridCurrentDepth)
                {
                    ElabGrid.ScrollIntoView(item);
                    // The row is selected only when the message carries a depth; otherwise it is
                    // just scrolled into view.
                    if (action.Depth.HasValue)
                    {
                        ElabGrid.SelectedItem = item;
                    }
                    break;
                }
        }
        private void GraphBackground_Checked(object sender, RoutedEventArgs e)
        {
            this.ViewModel.GraphBackgroundColor = "Gray";
        }

        private void GraphBackground_Unchecked(object sender, RoutedEventArgs e)
        {
            // A null view model leaves the color unchanged.
            if (this.ViewModel != null)
                this.ViewModel.GraphBackgroundColor = "White";
        }
        private void InitializeRowContextMenuItems()
        {
            ObservableCollection<RadMenuItem> items = new ObservableCollection<RadMenuItem>();
            // Each Tag is the key GridContextMenu_ItemClick switches on.
            items.Add(new RadMenuItem() { Header = Sdmt.Properties.Testi.AdvancedProcessing, Tag = "Elaboration" });
            items.Add(new RadMenuItem() { IsSeparator = true });
            items.Add(new RadMenuItem() { Header = Sdmt.Properties.Testi.SetIgnore, Tag = "Ignore" });
            items.Add(new RadMenuItem() { Header = Sdmt.Properties.Testi.SetBest, Tag = "Best" });
            items.Add(new RadMenuItem() { Header = Sdmt.Properties.Testi.SetGood, Tag = "Good" });
            items.Add(new RadMenuItem() { Header = Sdmt.Properties.Testi.SetNoise, Tag = "Noise" });
            items.Add(new RadMenuItem() { IsSeparator = true });
            // Created disabled, but GridContextMenu_Opening sets every item other than
            // "Elaboration" to enabled, this one included.
            items.Add(new RadMenuItem() { Header = Sdmt.Properties.Testi.ChangeDepth, Tag = "ZRef", IsEnabled = false });
            items.Add(new RadMenuItem() { Header = Sdmt.Properties.Testi.SetHammerDistance, Tag = "HammerDist" });
            items.Add(new RadMenuItem() { Header = Sdmt.Properties.Testi.SetSensorDistance, Tag = "SensorDist" });
            rowContextMenuItems = items;
        }
        private GridViewHeaderCell ClickedHeader
        {
            get
            {
                return GridContextMenu.GetClickedElement<GridViewHeaderCell>();
            }
        }
        private GridViewRow ClickedRow
        {
            get
            {
                return (GridViewRow)GridContextMenu.GetClickedElement<GridViewRow>();
            }
        }
        /// <summary>
        /// Marking the event handled keeps the menu closed, so it opens only on strike rows. It
        /// stays closed on headers, on rows of other types such as master rows, and where no row
        /// was clicked.
        /// </summary>
        private void GridContextMenu_Opening(object sender, RadRoutedEventArgs e)
        {
            if (ClickedHeader != null)
            {
                e.Handled = true;
                return;
            }

            if (ClickedRow != null)
            {
                // Exact type match: only ElabTIListItem rows open the menu.
                if (ClickedRow.Item.GetType() == typeof(Sdmt.Model.ElabTIListItem))
                {
                    SelectedItem = ClickedRow.DataContext;
                    string selection = ((Sdmt.Model.ElabTIListItem)SelectedItem).Selection;
                    // Making the clicked row selected and current shows which row the chosen
                    // action applies to.
                    ClickedRow.IsSelected = true;
                    ClickedRow.IsCurrent = true;

                    foreach (RadMenuItem item in rowContextMenuItems)
                    {
                        // Advanced processing is offered only for rows whose Selection is neither
                        // "i" nor "n", the same rule Enter and double-click apply.
                        if (item.Tag != null && item.Tag.ToString() == "Elaboration")
                            item.IsEnabled = (selection != "i" && selection != "n");
                        else
                            item.IsEnabled = true;
                    }

                    GridContextMenu.ItemsSource = rowContextMenuItems;
                }
                else
                {
                    e.Handled = true;
                }
            }
            else
            {
                e.Handled = true;
                // The item source is still assigned here, though the menu does not open.
                GridContextMenu.ItemsSource = rowContextMenuItems;
            }

        }

        private void GridContextMenu_ItemClick(object sender, RadRoutedEventArgs e)
        {
            RadMenuItem menuItem = e.OriginalSource as RadMenuItem;
            Sdmt.Model.ElabTIListItem selectedRow = (Sdmt.Model.ElabTIListItem)SelectedItem;

            // Separators carry no Tag and match no case, so clicking them does nothing.
            switch (menuItem.Tag as string)
            {
                case "Best": ViewModel.SetBest(((Sdmt.Model.ElabTIListItem)SelectedItem).ID); break;
                case "Good": ViewModel.SetGood(((Sdmt.Model.ElabTIListItem)SelectedItem).ID); break;
                case "Ignore": ViewModel.SetIgnore(((Sdmt.Model.ElabTIListItem)SelectedItem).ID); break;
                case "Noise": ViewModel.SetNoise(((Sdmt.Model.ElabTIListItem)SelectedItem).ID); break;
                case "HammerDist":
                    ViewModel.SetHammerDist(((Sdmt.Model.ElabTIListItem)SelectedItem).ID);
                    break;
                case "SensorDist":
                    // Runs for all rows; the remembered row's ID is not used.
                    ViewModel.EditSensorsDistanceForAll();
                    break;
                case "ZRef":
                    ViewModel.SetZRef(((Sdmt.Model.ElabTIListItem)SelectedItem).ID);
                    break;
                case "Elaboration":
                    ViewModel.SetModify(((Sdmt.Model.ElabTIListItem)SelectedItem).ID);
                    break;
            }
        }

        /// <summary>
        /// Handles keys in a strike grid.
        /// </summary>
        private void StrikesGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (sender.GetType() == typeof(RadGridView))
            {
                RadGridView gridView = (RadGridView)sender;
                switch (e.Key)
                {
                    case Key.Enter:
                        // Only a selected ElabTIListItem whose Selection is neither "n" nor "i"
                        // starts advanced processing.
                        if (gridView.SelectedItem != null && gridView.SelectedItem.GetType() == typeof(Sdmt.Model.ElabTIListItem))
                        {
                            string selection = ((Sdmt.Model.ElabTIListItem)gridView.SelectedItem).Selection;
                            if (selection != "n" && selection != "i")
                                ViewModel.SetModify(((Sdmt.Model.ElabTIListItem)gridView.SelectedItem).ID);
                        }
                        // Enter is always marked handled, even when no action runs, so the grid's
                        // own Enter handling does not run.
                        e.Handled = true;
                        break;
                    case Key.Up:
                        // Up on the first strike row moves to the master row before the parent
                        // one. Example: parent at position 3 selects the item at 2.
                        if (gridView.Items.CurrentPosition == 0)
                        {
                            GridViewRow Parent = gridView.ParentRow;
                            // On the first master row nothing happens.
                            if (Parent.GridViewDataControl.Items.CurrentPosition > 0)
                            {
                                // Tells StrikesGrid_SelectRow how to place the cursor when the
                                // newly selected master row's details grid loads.
                                up = true;
                                Object qq = Parent.GridViewDataControl.Items[Parent.GridViewDataControl.Items.CurrentPosition - 1];
                                Parent.GridViewDataControl.SelectedItem = qq;
                            }
                        }
                        break;
                    case Key.Down:
                        // Down on the last strike row selects the next master row, unless the
                        // parent is already on its last row.
                        if (gridView.Items.CurrentPosition == gridView.Items.Count - 1)
                        {
                            GridViewRow Parent = gridView.ParentRow;
                            if (Parent.GridViewDataControl.Items.CurrentPosition < Parent.GridViewDataControl.Items.Count - 1)
                            {
                                down = true;
                                Object qq = Parent.GridViewDataControl.Items[Parent.GridViewDataControl.Items.CurrentPosition + 1];
                                Parent.GridViewDataControl.SelectedItem = qq;
                            }
                        }
                        break;
                }
            }
        }

        private void StrikesGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only double-clicks that land on a TextBlock are handled; clicks on other parts of
            // the row are ignored.
            if (e.OriginalSource.GetType() == typeof(TextBlock))
            {
                TextBlock textBlock = (TextBlock)e.OriginalSource;
                if (textBlock.DataContext.GetType() == typeof(Sdmt.Model.ElabTIListItem))
                {
                    Sdmt.Model.ElabTIListItem currItem = (Sdmt.Model.ElabTIListItem)textBlock.DataContext;
                    string selection = currItem.Selection;
                    // Same Selection rule as the Enter key.
                    if (selection != "n" && selection != "i")
                        ViewModel.SetModify(currItem.ID);
                }
            }
        }

        private void ElabGrid_LoadingRowDetails(object sender, GridViewRowDetailsEventArgs e)
        {
            // Remembers the expanded row's depth so a refresh without a depth returns to it.
            MainGridCurrentDepth = ((Sdmt.Model.ElabTIMainListItem)e.Row.Item).ZRef;
            GridViewDataControl Grid = e.DetailsElement as GridViewDataControl;
            Binding B = new Binding();
            B.Source = ViewModel;
            B.Path = new PropertyPath("ShowHammerDist");
        }

        private void ElabGrid_RowDetailsVisibilityChanged(object sender, GridViewRowDetailsEventArgs e)
        {
            // Restores the selection each time details are shown, not when they are hidden.
            if (e.Visibility == Visibility.Visible)
            {
                GridViewDataControl dataControl = e.DetailsElement as GridViewDataControl;
                StrikesGrid_SelectRow(dataControl);
            }
        }
        private void DetailsGrid_DataLoaded(object sender, EventArgs e)
        {
            GridViewDataControl grid = sender as GridViewDataControl;
            // If no current item is set, the grid's collection-view current item is used.
            if (grid.CurrentItem == null)
                grid.CurrentItem = grid.Items.CurrentItem;

            StrikesGrid_SelectRow(grid);
        }

        private void StrikesGrid_SelectRow(GridViewDataControl grid)
        {
            // Null or empty grids are left as they are.
            if (grid != null && grid.Items.Count > 0)
            {
                // A pending Up or Down takes precedence over restoring the view model's row. The
                // flag is cleared and the method returns, so if both flags were set only up is
                // handled and down stays set.
                if (up)
                {
                    // Clearing first keeps commands left from an earlier load from running along
                    // with these.
                    grid.PendingCommands.Clear();
                    grid.PendingCommands.Add(Telerik.Windows.Controls.RadGridViewCommands.MoveEnd);
                    grid.PendingCommands.Add(Telerik.Windows.Controls.RadGridViewCommands.MoveFirst);
                    grid.PendingCommands.Add(Telerik.Windows.Controls.RadGridViewCommands.SelectCurrentUnit);
                    grid.ExecutePendingCommand();
                    up = false;
                    return;
                }
                if (down)
                {
                    grid.PendingCommands.Clear();
                    grid.PendingCommands.Add(Telerik.Windows.Controls.RadGridViewCommands.MoveEnd);
                    grid.PendingCommands.Add(Telerik.Windows.Controls.RadGridViewCommands.MoveFirst);
                    // The Down sequence differs from Up only by this MoveTop step.
                    grid.PendingCommands.Add(Telerik.Windows.Controls.RadGridViewCommands.MoveTop);
                    grid.PendingCommands.Add(Telerik.Windows.Controls.RadGridViewCommands.SelectCurrentUnit);
                    grid.ExecutePendingCommand();
                    down = false;
                    return;
                }
                // Only when the grid has no selection: the first item whose ID equals
                // ViewModel.CurrentRow.ID is selected and shown through DisplayRow.
                if (grid.SelectedItem == null && ViewModel.CurrentRow != null)
                    foreach (var item in grid.Items)
                        if ((item as Sdmt.Model.ElabTIListItem).ID == ViewModel.CurrentRow.ID)
                        {
                            grid.SelectedItem = item;
                            ViewModel.DisplayRow(item as Sdmt.Model.ElabTIListItem);
                            break;
                        }
            }
        }
        /// <summary>
        /// Labels the trackball with the X value of the first data point as a time with two
        /// decimals, then edits the cut window from that time.
        /// </summary>
        private void TrackInfoUpdated(object sender, TrackBallInfoEventArgs e)
        {
            int i = 0;
            double time = 0;
            foreach (DataPointInfo dataPointInfo in e.Context.DataPointInfos)
            {
                // Every data point is cast to ScatterDataPoint; only the first one gives the time.
                Telerik.Charting.ScatterDataPoint info = (Telerik.Charting.ScatterDataPoint)dataPointInfo.DataPoint;
                if (i == 0)
                {
                    time = info.XValue;
                    dataPointInfo.DisplayContent = String.Format("{0}: {1:f2}", Sdmt.Properties.Testi.Tempo, info.XValue);
                }
                i++;
            }
            if (e.Context.DataPointInfos.Count > 1)
            {
                // Removes every entry after the first, so the trackball shows the time line alone.
                e.Context.DataPointInfos.RemoveRange(1, e.Context.DataPointInfos.Count - 1);
            }

            try
            {
                if (ViewModel != null && ViewModel.ShowWindowing)
                {

                    // With the right button held and IsEnable true, the cut window type is set to
                    // 2 and the rephase type to 0 before the bounds are changed.
                    if (Mouse.RightButton == MouseButtonState.Pressed && ViewModel.IsEnable)
                    {
                        ViewModel.CutWindowType = 2;
                        ViewModel.RephaseType = 0;

                        // With Ctrl, a time outside the range extends it, and one inside moves the
                        // nearer bound. Example: range 1.0–3.0 and time 1.5 gives distances 0.5
                        // and 1.5, so the minimum becomes 1.5; time 3.5 sets the maximum.
                        if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                        {
                            if (time <= ViewModel.CutParamMin)
                                ViewModel.CutParamMin = time;
                            else if (time >= ViewModel.CutParamMax)
                                ViewModel.CutParamMax = time;
                            else if (Math.Abs(time - ViewModel.CutParamMin.Value) < Math.Abs(ViewModel.CutParamMax.Value - time))
                                ViewModel.CutParamMin = time;
                            else
                                ViewModel.CutParamMax = time;
                        }
                        else if (DynamicRange == false)
                        {
                            // First update of a drag collapses the range to a single time.
                            ViewModel.CutParamMin = ViewModel.CutParamMax = time;
                            DynamicRange = true;
                        }
                        else
                        {
                            // Later updates of the drag set the maximum when the time is above the
                            // minimum, otherwise the minimum. Example: start at 2.0 and move to
                            // 2.4 to get 2.0–2.4.
                            if (time > ViewModel.CutParamMin)
                                ViewModel.CutParamMax = time;
                            else
                                ViewModel.CutParamMin = time;
                        }

                    }
                    else
                    {
                        // Releasing the right button ends the drag, so the next press starts a new
                        // range.
                        DynamicRange = false;
                        // Left Shift moves only the minimum and Right Shift only the maximum, and
                        // only if the bounds stay in order.
                        if (Keyboard.IsKeyDown(Key.LeftShift) && time < ViewModel.CutParamMax)
                            ViewModel.CutParamMin = time;
                        if (Keyboard.IsKeyDown(Key.RightShift) && time > ViewModel.CutParamMin)
                            ViewModel.CutParamMax = time;
                    }
                }
            }
            catch (NullReferenceException)
            { }
        }

        /// <summary>
        /// Horizontal zoom changes are copied to every chart under the same GraphGrid, so the time
        /// axes stay aligned.
        /// </summary>
        private void ZoomChanged(object sender, ChartZoomChangedEventArgs e)
        {
            if (sender.GetType() == typeof(RadCartesianChart))
            {
                DependencyObject element = VisualTreeHelper.GetParent((RadCartesianChart)sender);
                // Walks up the visual tree to the nearest Grid named "GraphGrid". The chart must
                // have such an ancestor, or the walk reaches null and throws.
                while (!(element.GetType() == typeof(Grid) && ((Grid)element).Name == "GraphGrid"))
                    element = VisualTreeHelper.GetParent(element);

                // Height-only zoom changes are not copied.
                if (e.NewZoom.Width != e.PreviousZoom.Width)
                {
                    var childs = ExtensionMethods.MyExtensions.FindVisualChildren<RadCartesianChart>(element);
                    foreach (var item in childs)
                    {
                        // Each chart, the sender included, gets the new width and keeps its own
                        // height.
                        Size s = new Size(e.NewZoom.Width, item.Zoom.Height);
                        item.Zoom = s;
                    }
                }
            }
        }

        /// <summary>
        /// Copies horizontal pan to every chart under the same GraphGrid, keeping each chart's own
        /// vertical offset.
        /// </summary>
        private void PanOffsetChanged(object sender, ChartPanOffsetChangedEventArgs e)
        {
            if (sender.GetType() == typeof(RadCartesianChart))
            {
                DependencyObject element = VisualTreeHelper.GetParent((RadCartesianChart)sender);
                while (!(element.GetType() == typeof(Grid) && ((Grid)element).Name == "GraphGrid"))
                    element = VisualTreeHelper.GetParent(element);

                // Changes of Y alone are not copied.
                if (e.NewPanOffset.X != e.PreviousPanOffset.X)
                {
                    var childs = ExtensionMethods.MyExtensions.FindVisualChildren<RadCartesianChart>(element);
                    foreach (var item in childs)
                    {
                        Point p = new Point(e.NewPanOffset.X, item.PanOffset.Y);
                        item.PanOffset = p;
                    }
                }
            }
        }

        private void RadCartesianChart_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (sender.GetType() == typeof(RadCartesianChart))
            {
                var chart = (RadCartesianChart)sender;
                if (chart != null)
                {
                    // Double-click resets the horizontal zoom to the full range, 0 to 1, on this
                    // chart only.
                    chart.HorizontalZoomRangeStart = 0.0;
                    chart.HorizontalZoomRangeEnd = 1.0;
                }
            }
        }
    }
}
