/*
 * Code-behind for a site view whose Telerik RadGridView lists the site's Test objects and lets the
 * user add, edit, copy, delete, reorder, rename, enable and disable them. Grid and context-menu
 * events are passed on to the SiteViewModel taken from DataContext, while ReportDataSource
 * supplies the current site, test and options that several handlers read and change. The context
 * menu works in steps: Opening shows or hides items by the clicked test's enable state and stores
 * that test in SelTestForEnabling, Opened stores the clicked row's item in SelectedRow, and
 * ItemClick then acts on those or on the grid's selection. Reordering and renaming only mark the
 * view model dirty, while enabling or disabling runs the view model's save-site command at once.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using Sdmt.BusinessObjects;
using Sdmt.Classes;
using Sdmt.Model;
using Sdmt.Properties;
using Sdmt.View.Charts;
using Sdmt.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;
using WPFCustomMessageBox;

namespace Sdmt
{
    /// <summary>
    /// Interaction logic for SiteView.xaml
    /// </summary>
    public partial class SiteView
    {
        /// <summary>
        /// Result of the last rename check in TestGrid_CellEditEnded: reset to true each time an
        /// edit ends and set to false when a new name is rejected.
        /// </summary>
        private bool IsValid;
        /// <summary>
        /// Item of the row under the pointer when the context menu last opened, set in
        /// GridContextMenu_Opened; EditTestName edits this item rather than the grid's selection,
        /// and it keeps its old value when the menu opens outside a row.
        /// </summary>
        private object SelectedRow;

        /// <summary>
        /// Test whose row was right-clicked, stored in GridContextMenu_Opening; EnablingTest uses
        /// it because a disabled row is not made the grid's selection on right-click.
        /// </summary>
        private Test SelTestForEnabling = null;

        /// <summary>
        /// Gets the SiteViewModel
        /// </summary>
        private SiteViewModel ViewModel
        {
            // Null until a SiteViewModel is the DataContext; most handlers call through it without
            // a null check, so they rely on that binding being in place.
            get { return DataContext as SiteViewModel; }
        }

        public SiteView()
        {
            InitializeComponent();
            TestGrid.Visibility = Visibility.Visible;
            AddTestBorder.Visibility = Visibility.Collapsed;


            // Snapshot of the tests made by a JSON round trip, so it holds new objects that later
            // edits to the live Test instances do not change.
            PrevTests = JsonConvert.DeserializeObject<List<Test>>(JsonConvert.SerializeObject(ReportDataSource.GetTests()));
            // The wait cursor stays until SiteView_Loaded clears it, so it covers construction and
            // the first data load.
            Mouse.OverrideCursor = Cursors.Wait;

            InitializeComponent();

            // DataLoaded runs after the Rebind below and after later rebinds; it re-selects the
            // current test and sets whether the Zabs column is shown.
            TestGrid.DataLoaded += TestGrid_DataLoaded;

            this.Loaded += SiteView_Loaded;

            this.Unloaded += SiteView_Unloaded;

            TestGrid.Rebind();
        }

        private void SiteView_Unloaded(object sender, RoutedEventArgs e)
        {
            // Pairs with the registration made in SiteView_Loaded, so each load and unload of the
            // view adds and removes the handler once.
            Messenger.Default.Unregister<RefreshTabSiteMessage>(this);
        }

        private void SiteView_Loaded(object sender, RoutedEventArgs e)
        {
            // Graph view models are built only once the view has loaded; after that, the wait
            // cursor set in the constructor is released.
            ViewModel.LoadGraphsViewModelList();
            Mouse.OverrideCursor = null;
            Messenger.Default.Register<RefreshTabSiteMessage>(this, msg =>
            {
                if (msg.Content == "refresh") return; else
                    return;
            });

            // Resets shared static values on MainViewModel each time the view loads, then runs its
            // license check.
            MainViewModel.ReporTitleLineNumber = 1;
            MainViewModel.G0maxValue = 0;
            MainViewModel.LicenseVerify();

        }

        private void ToggleSiteTab()
        {
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any text change in a bound TextBox marks the view model dirty; nothing is saved
            // here.
            if (ViewModel != null)
                ViewModel.IsDirty = true;
        }

        private GridViewHeaderCell ClickedHeader
        {
            // Header cell under the pointer where the menu was opened, or null when the click was
            // not on a header.
            get { return GridContextMenu.GetClickedElement<GridViewHeaderCell>(); }
        }

        private GridViewRow ClickedRow
        {
            get { return GridContextMenu.GetClickedElement<GridViewRow>(); }
        }

        /// <summary>
        /// Handles opening for the GridContextMenu.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The instance containing the event data.</param>
        private void GridContextMenu_Opening(object sender, RadRoutedEventArgs e)
        {
            // Three cases: a header click suppresses the menu, a row click fits the items to that
            // test's enable state, and a click on empty grid space leaves only the Add, Import and
            // separator items.
            if (ClickedHeader != null)
            {
                // Prevent the context menu from appearing when the user right-clicks on a header cell.
                e.Handled = true;
            }
            else if (ClickedRow != null)
            {
                var selectedRow = TestGrid.SelectedItem;

                // Each row's DataContext must be a Test for this cast and the IsEnable read.
                bool IsEnable = (ClickedRow.DataContext as Test).IsEnable;
                SelTestForEnabling = ClickedRow.DataContext as Test;

                // Only an enabled test becomes the grid selection; TestGrid_SelectionChanged also
                // returns early for disabled tests, so actions on a disabled row go through
                // SelTestForEnabling.
                if (IsEnable)
                {
                    TestGrid.SelectedItem = ClickedRow.DataContext;
                }
                // Every item is first made visible and enabled; then EnableTest shows only for a
                // disabled test, DisableTest only for an enabled one, and every other item is
                // enabled only for an enabled test. Example: right-clicking a disabled test leaves
                // EnableTest usable and greys out all other items.
                foreach (var item in GridContextMenu.Items)
                {
                    RadMenuItem menuItem = item as RadMenuItem;
                    menuItem.Visibility = Visibility.Visible;
                    menuItem.IsEnabled = true;
                    if (menuItem.Tag != null && menuItem.Tag.ToString() == "EnableTest")
                    {
                        menuItem.Visibility = IsEnable ? Visibility.Collapsed : Visibility.Visible;
                    }
                    else if (menuItem.Tag != null && menuItem.Tag.ToString() == "DisableTest")
                    {
                        menuItem.Visibility = IsEnable ? Visibility.Visible : Visibility.Collapsed;
                        menuItem.IsEnabled = IsEnable;
                    }
                    else
                    {
                        menuItem.IsEnabled = IsEnable;
                    }
                }
            }
            else
            {
                foreach (var item in GridContextMenu.Items)
                {
                    RadMenuItem menuItem = item as RadMenuItem;
                    menuItem.IsEnabled = true;
                    // Items tagged Add, Import or separator stay enabled; any other tagged item is
                    // disabled and collapsed, and any untagged item is collapsed as well.
                    if (menuItem.Tag != null && (!menuItem.Tag.Equals("Add") && !menuItem.Tag.Equals("Import") && !menuItem.Tag.Equals("separator")
                         ))
                    {
                        menuItem.IsEnabled = false;
                        menuItem.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        if (menuItem.Tag == null)
                        {
                            menuItem.Visibility = Visibility.Collapsed;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles the <see cref="ItemClick"/> event for the <see cref="GridContextMenu"/>.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The instance containing the event data.</param>
        private void GridContextMenu_ItemClick(object sender, RadRoutedEventArgs e)
        {
            try
            {
                var menuItem = (RadMenuItem)e.Source;
                // The item's Tag string picks the action, and an untagged item does nothing.
                var tag = menuItem.Tag as string;

                if (tag != null)
                {
                    switch (tag)
                    {
                        case "EditTestName":
                            // Moves the selection and current cell to the first column of the row
                            // stored when the menu opened, so that BeginEdit edits that cell;
                            // TestGrid_CellEditEnded then checks the new name.
                            if (SelectedRow != null && TestGrid.Columns.Count > 0)
                            {
                                var column = TestGrid.Columns[0];
                                TestGrid.SelectedItem = SelectedRow;
                                TestGrid.CurrentCellInfo = new GridViewCellInfo(SelectedRow, column);
                                TestGrid.BeginEdit();
                            }
                            break;

                        case "EnableTest":
                            // EnablingTest asks the user before changing anything, so Cancel
                            // leaves the test as it was.
                            EnablingTest(true);

                            break;

                        case "DisableTest":
                            EnablingTest(false);
                            break;

                        case "Add":
                            ViewModel.CreateNewTest();
                            break;

                        case "Edit":
                            {
                                var currentTest = TestGrid.SelectedItem as Test;
                                // Edit, Delete and Copy act on the grid's current selection and
                                // pass the test to the view model by name and folder name.
                                ViewModel.EditTest(((Test)TestGrid.SelectedItem).Name, ((Test)TestGrid.SelectedItem).FolderName);
                                break;
                            }
                        case "Delete":
                            ViewModel.DeleteTest(((Test)TestGrid.SelectedItem).Name, ((Test)TestGrid.SelectedItem).FolderName);

                            // Rebinding after the delete reloads the grid, which also fires
                            // TestGrid_DataLoaded to restore the selection.
                            TestGrid.Rebind();
                            TestGrid.UpdateLayout();
                            break;

                        case "Copy":
                            {
                                var currentTest = TestGrid.SelectedItem as Test;
                                ViewModel.CopyTest(((Test)TestGrid.SelectedItem).Name,
                                    ((Test)TestGrid.SelectedItem).FolderName);

                                break;
                            }
                        case "Up":
                            // Up and Down swap Order values with the neighbouring row and only
                            // mark the view model dirty.
                            MoveUp((Test)TestGrid.SelectedItem);
                            break;

                        case "Down":
                            MoveDown((Test)TestGrid.SelectedItem);
                            break;

                        case "ImportElab":
                            // Both import cases run the same dialog; the tag stored in TipoTest
                            // ("ImportElab" or "ImportPro") is the only difference between them.
                            ViewModel.TipoTest = menuItem.Tag.ToString();
                            ViewModel.ImportTestDialog();
                            break;

                        case "ImportPro":
                            ViewModel.TipoTest = menuItem.Tag.ToString();
                            ViewModel.ImportTestDialog();
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // A failing action is logged rather than shown to the user.
                Log.Wl("SiteView.GridContextMenu_ItemClick: ", ex);
            }
        }

        public List<Test> PrevTests { get; }

        private void EnablingTest(bool enable)
        {
            // Yes is the Recalculate button and No is Keep current; both apply the change, and any
            // other result leaves everything as it was.
            var result = WPFCustomMessageBox.CustomMessageBox.ShowYesNoCancel("Enabling or disabling a test will affect plot scaling.\nChoose whether to allow automatic rescaling or keep current data.", "Confirm Action", "Recalculate", "Keep current", "Cancel", MessageBoxImage.Exclamation);
            if (result == MessageBoxResult.Yes || result == MessageBoxResult.No)
            {
                if (enable)
                {
                    // Enabling matches by reference against SelTestForEnabling, the right-clicked
                    // row, because a disabled row is not selected when the menu opens.
                    foreach (var item in ReportDataSource.CurrentSite.Tests)
                    {
                        if (item == SelTestForEnabling)
                            item.IsEnable = true;
                    }
                    // The save command runs before the message is sent, so listeners get the
                    // message only after the change has been passed to the view model.
                    ViewModel.SaveSiteCommand.Execute(null);

                    EnableButtonsMessage enablebuttonMessage = new EnableButtonsMessage() { Content = "ChangedVertical" };
                    Messenger.Default.Send<EnableButtonsMessage>(enablebuttonMessage);
                }
                else
                {
                    // Disabling acts on ReportDataSource.CurrentTest rather than
                    // SelTestForEnabling, then moves the current test to the first one with
                    // SelectFirstTest before the save command runs.
                    ReportDataSource.CurrentTest.IsEnable = false;
                    ReportDataSource.SelectFirstTest();
                    ViewModel.SaveSiteCommand.Execute(null);

                    // The grid selection follows to the first row, so Items must not be empty at
                    // this point.
                    TestGrid.SelectedItem = TestGrid.Items[0];
                    TestGrid.ScrollIntoView(TestGrid.SelectedItem);

                    EnableButtonsMessage enablebuttonMessage = new EnableButtonsMessage() { Content = "ChangedVertical" };
                    Messenger.Default.Send<EnableButtonsMessage>(enablebuttonMessage);
                }

                // The enable change is saved with either choice; Recalculate then deletes the
                // stored graphs JSON, while Keep current turns on the setting that ignores
                // disabled tests.
                if (result == MessageBoxResult.Yes)
                {
                    CustomTabDefault.DeleteGraphsJson();
                }
                else if (result == MessageBoxResult.No)
                {
                    CustomTabDefault.SetIgnoreDisabledTest(true);
                }
            }
        }

        private void Grid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Only a double-click that lands on a TextBlock whose DataContext is exactly a
                // Test opens the editor; a click on blank cell space or on other elements is
                // ignored.
                if (e.OriginalSource.GetType() == typeof(TextBlock))
                {
                    TextBlock c = (TextBlock)e.OriginalSource;
                    if (c.DataContext.GetType() == typeof(Test))
                    {
                        var test = (Test)c.DataContext;
                        ViewModel.EditTest(test.Name, test.FolderName);
                    }
                }
            }
            catch (Exception ex)
            {
                // The extra true flag separates this log call from those of the other handlers.
                Log.Wl("SiteView.Grid_MouseDoubleClick: ", ex, true);
            }
        }

        /// <summary>
        /// Finds the test's row by matching Order in the grid's current item order and swaps Order
        /// with the row above; the first row is left alone. Example: Orders 1, 2, 3 with the test
        /// at index 2 give that test Order 2 and the row at index 1 Order 3.
        /// </summary>
        private void MoveUp(Test test)
        {
            for (int i = 0; i < TestGrid.Items.Count; i++)
            {
                // Order values are expected to be distinct, since the first row with an equal
                // Order is the one moved.
                if (((Test)TestGrid.Items[i]).Order == test.Order)
                {
                    if (i > 0)
                    {
                        int order = test.Order;
                        ((Test)TestGrid.Items[i]).Order = ((Test)TestGrid.Items[i - 1]).Order;
                        ((Test)TestGrid.Items[i - 1]).Order = order;
                        // The grid sort is reset to a single ascending sort on Order, so the
                        // swapped values show up as moved rows.
                        TestGrid.Rebind();
                        var sortDescriptor = new ColumnSortDescriptor();
                        TestGrid.SortDescriptors.Clear();
                        sortDescriptor.Column = TestGrid.Columns["Order"];
                        sortDescriptor.SortDirection = ListSortDirection.Ascending;
                        TestGrid.SortDescriptors.Add(sortDescriptor);

                        ViewModel.IsDirty = true;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Mirror of MoveUp that swaps with the row below; the last row is left alone.
        /// </summary>
        private void MoveDown(Test test)
        {
            for (int i = 0; i < TestGrid.Items.Count; i++)
            {
                if (((Test)TestGrid.Items[i]).Order == test.Order)
                {
                    if (i < (TestGrid.Items.Count - 1))
                    {
                        int order = test.Order;
                        ((Test)TestGrid.Items[i]).Order = ((Test)TestGrid.Items[i + 1]).Order;
                        ((Test)TestGrid.Items[i + 1]).Order = order;
                        TestGrid.Rebind();
                        var sortDescriptor = new ColumnSortDescriptor();
                        TestGrid.SortDescriptors.Clear();
                        sortDescriptor.Column = TestGrid.Columns["Order"];
                        sortDescriptor.SortDirection = ListSortDirection.Ascending;
                        TestGrid.SortDescriptors.Add(sortDescriptor);

                        ViewModel.IsDirty = true;
                    }
                    break;
                }
            }
        }

        private void TestGrid_DataLoaded(object sender, EventArgs e)
        {
            var currentTest = ReportDataSource.CurrentTest;

            if (currentTest != null)
            {
                if (TestGrid.Items.Count > 0)
                {
                    // Matches the current test by FolderName, not by reference, and selects the
                    // first match; ItemsSource must be an ObservableCollection<Test> for this
                    // cast.
                    var selectedItem = ((ObservableCollection<Test>)TestGrid.ItemsSource).FirstOrDefault(x => x.FolderName == currentTest.FolderName);
                    if (selectedItem != null)
                    {
                        TestGrid.SelectedItem = selectedItem;
                    }
                }
            }

            var order = ReportDataSource.CurrentOptions.VsOptions.ShowVsDMT == true ? 7 : 6;

            // The Zabs column starts hidden and is shown once any test in the current site has a
            // nonzero Zabs. Example: Zabs values 0, 0 and 1.5 show it, while all zeros keep it
            // hidden.
            TestGrid.Columns["Zabs"].IsVisible = false;
            try
            {
                foreach (var test in ReportDataSource.CurrentSite.Tests)
                {
                    if (test.Zabs != 0)
                    {
                        TestGrid.Columns["Zabs"].IsVisible = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike the other handlers, this one shows an error to the user under the error
                // title instead of logging it.
                MessageBox.Show(ex.Message ?? "", Sdmt.Properties.Testi.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void TestGrid_SelectionChanged(object sender, SelectionChangeEventArgs e)
        {
            var testGridVs20125 = sender as RadGridView;
            if (testGridVs20125 != null)
            {
                var newTest = testGridVs20125.SelectedItem as Test;

                // A disabled selection stops here, so the interface values, chart cache and combo
                // selection are left unchanged.
                if (newTest != null && newTest.IsEnable == false)
                    return;

                var oldTest = ReportDataSource.CurrentTest;

                // When the selection differs from ReportDataSource.CurrentTest, the four static
                // interface value sets on MainViewModel are replaced by new instances.
                if (newTest != oldTest)
                {
                    MainViewModel.InterfaceValuesPI = new InterfaceValuePI();
                    MainViewModel.InterfaceValuesTI = new InterfaceValuesTI();
                    MainViewModel.InterfaceValuesPIVs = new InterfaceValuePI();
                    MainViewModel.InterfaceValuesTIVp = new InterfaceValuesTI();
                }
            }

            string tipo = sender.GetType().Name;
            // Runs whenever the handler did not return early, including when the sender is not a
            // RadGridView or the selection equals the current test.
            Box.ResetChartCache(false);

            MainViewModel.CurrentComboSelectedTest = null;
        }

        /// <summary>
        /// Validates a renamed test when editing of a grid cell ends.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The instance containing the event data.</param>
        private void TestGrid_CellEditEnded(object sender, GridViewCellEditEndedEventArgs e)
        {
            try
            {
                var testList = ReportDataSource.GetTests();

                IsValid = true;
                // Only edits in the column whose header text is exactly "Name" are checked; edits
                // in other columns get no validation and no dirty mark.
                if (e.Cell.Column.Header.ToString() == "Name")
                {
                    dynamic selectedObject = e.Cell.DataContext;
                    var newTestName = selectedObject.Name;
                    // The value from before the edit is used as the previous name to compare
                    // against the Name now held by the bound Test.
                    var oldTestName = Convert.ToString(e.OldData);

                    // An unchanged name returns without marking the view model dirty.
                    if (newTestName == oldTestName)
                        return;

                    // Checks run in order: empty, invalid file-name characters, duplicate of
                    // another row, more than 25 characters. The first failure shows a message,
                    // puts the old name back and sets IsValid to false. Example: a valid, unique
                    // 30-character name fails only the length check.
                    if (string.IsNullOrEmpty(newTestName))
                    {
                        MessageBox.Show("Test name cannot be empty", Sdmt.Properties.Testi.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                        IsValid = false;
                        selectedObject.Name = oldTestName;
                        TestGrid.UpdateLayout();
                    }
                    else if (newTestName.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) != -1)
                    {
                        MessageBox.Show("Test name contains invalid characters", Sdmt.Properties.Testi.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                        IsValid = false;
                        selectedObject.Name = oldTestName;
                        TestGrid.UpdateLayout();
                    }
                    else if (TestGrid.Items.OfType<Test>().FirstOrDefault(x => x.Name == newTestName && !ReferenceEquals(x, (object)selectedObject)) != null)
                    {
                        MessageBox.Show("Test name already exists", Sdmt.Properties.Testi.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                        IsValid = false;
                        selectedObject.Name = oldTestName;
                        TestGrid.UpdateLayout();
                    }
                    else if (newTestName.Length > 25)
                    {
                        MessageBox.Show("Test name too long. Max 25 characters.", Sdmt.Properties.Testi.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                        IsValid = false;
                        selectedObject.Name = oldTestName;
                        TestGrid.UpdateLayout();
                    }
                    else
                    {
                        // Only an accepted rename marks the site dirty.
                        ViewModel.IsDirty = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Wl("SiteView.TestGrid_CellEditEnded: ", ex);
            }
        }

        private void TestGrid_Sorting(object sender, GridViewSortingEventArgs e)
        {
            var testGrid = sender as RadGridView;
            var column = e.Column;
            var sort = e.NewSortingState;
            // Sorting on other columns gets no extra handling here.
            if (column.Header.ToString() == "Name")
            {
                var items = (ObservableCollection<Test>)testGrid.ItemsSource;
                // The order is inverted on purpose: when the grid reports Ascending the list is
                // built descending, and the reverse for any other state. Order is then renumbered
                // from 1, so the new name order is saved as the test order. The site's own list
                // is reordered, so later adds, copies and deletes still show in the grid.
                var testTemp = sort == SortingState.Ascending ? items.OrderByDescending(x => x.Name).ToList() : items.OrderBy(x => x.Name).ToList();
                int order = 1;
                foreach (var iTest in testTemp)
                {
                    // Moving each test to index order - 1 leaves the collection in testTemp's
                    // order. Example: names C, A, B with Ascending reported end up as C, B, A with
                    // Order 1, 2, 3.
                    items.Move(items.IndexOf(iTest), order - 1);
                    iTest.Order = order;
                    order++;
                }

                var sortDescriptor = new ColumnSortDescriptor();
                // The grid's sort descriptors are replaced by a single one on the Name column,
                // with its direction picked from the reported state.
                TestGrid.SortDescriptors.Clear();
                sortDescriptor.Column = TestGrid.Columns["Name"];
                sortDescriptor.SortDirection = (sort == SortingState.None)
                    ? ListSortDirection.Ascending : ListSortDirection.Descending;
                TestGrid.SortDescriptors.Add(sortDescriptor);
                ViewModel.IsDirty = true;
            }
        }

        private void AddTest_Click(object sender, RoutedEventArgs e)
        {
            // Same action as the context menu's Add item.
            this.ViewModel.CreateNewTest();
        }

        private void GridContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            // Only a click on a row updates SelectedRow; a click elsewhere keeps the item stored
            // last time.
            var selectedRow = (sender as RadContextMenu).GetClickedElement<GridViewRow>();

            if (selectedRow != null)
            {
                SelectedRow = selectedRow.Item;
            }
        }
    }
}
