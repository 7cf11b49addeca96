/*
 * Shows inclinations in a grid whose row context menu offers delete and depth-change actions,
 * which it forwards to the view model. The constructor sets a wait cursor that Loaded clears.
 * Loaded also runs the license check and sets MainViewModel.StopUsbEvent to true, and Unloaded
 * sets it back to false. The Opening handler stores the clicked row's data in SelectedItem, and
 * ItemClick later reads it, so a menu click relies on a preceding Opening for an Inclinazione row.
 */
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Sdmt.Properties;
using Sdmt.Model;
using Sdmt.ViewModel;
using System.Windows.Input;

namespace Sdmt
{
    /// <summary>
    /// Logica di interazione per InclinationView.xaml
    /// </summary>
    public partial class InclinationView : UserControl
    {
        // InclinationView's ViewModel
        private InclinationViewModel ViewModel => DataContext as InclinationViewModel;

        /// <summary>
        /// Built once and reused; the same items are handed back to the menu on every opening.
        /// </summary>
        private ObservableCollection<RadMenuItem> rowContextMenuItems;
        /// <summary>
        /// Written only by the Opening handler and cast to Inclinazione by ItemClick.
        /// </summary>
        private object SelectedItem;

        public InclinationView()
        {
            // Stays a wait cursor until the Loaded handler resets it.
            Mouse.OverrideCursor = Cursors.Wait;
            this.InitializeComponent();
            InitializeRowContextMenuItems();
            this.Loaded += InclinationView_Loaded;
            this.Unloaded += InclinationView_Unloaded;
        }

        private void InclinationView_Unloaded(object sender, RoutedEventArgs e)
        {
            // The flag is true only while this view is loaded.
            MainViewModel.StopUsbEvent = false;
        }

        private void InclinationView_Loaded(object sender, RoutedEventArgs e)
        {

            Mouse.OverrideCursor = null;
            MainViewModel.LicenseVerify();
            MainViewModel.StopUsbEvent = true;
        }
       

        private void InitializeRowContextMenuItems()
        {
          
            ObservableCollection<RadMenuItem> tmpList = new ObservableCollection<RadMenuItem>();

            tmpList.Add(new RadMenuItem() { Header = Testi.Delete, Tag = "Delete" });
            // Created disabled, but Opening enables every item before showing the menu for an
            // Inclinazione row.
            tmpList.Add(new RadMenuItem() { Header = Testi.ChangeDepth, Tag = "ZRef", IsEnabled = false });
            rowContextMenuItems = tmpList;
        }




        private GridViewHeaderCell ClickedHeader
        {
            get { return GridContextMenu.GetClickedElement<GridViewHeaderCell>(); }
        }

        private GridViewRow ClickedRow
        {
            get { return GridContextMenu.GetClickedElement<GridViewRow>(); }
        }




        private void GridContextMenu_Opening(object sender, RadRoutedEventArgs e)
        {
            // Header clicks mark the event handled and set no selection.
            if (ClickedHeader != null)
            {
                e.Handled = true;
                return;
            }

            if (ClickedRow != null)
            {
                // An exact type match, so subclasses of Inclinazione are treated like any other
                // row and the event is marked handled.
                if (ClickedRow.Item.GetType() == typeof(Inclinazione))
                {
                    SelectedItem = ClickedRow.DataContext;
                    // Selecting and focusing the row shows which row the chosen action will apply
                    // to.
                    ClickedRow.IsSelected = true;
                    ClickedRow.IsCurrent = true;

                    foreach (RadMenuItem item in rowContextMenuItems)
                    {
                        item.IsEnabled = true;
                    }

                    GridContextMenu.ItemsSource = rowContextMenuItems;
                    return;
                }
                else
                {
                    e.Handled = true;
                    return;
                }
            }

            e.Handled = true;
            GridContextMenu.ItemsSource = rowContextMenuItems;
        }

        private void GridContextMenu_ItemClick(object sender, RadRoutedEventArgs e)
        {

            var item = e.OriginalSource as RadMenuItem;
            var model = (Inclinazione)SelectedItem;

            // The cases must match the Tag strings set in InitializeRowContextMenuItems; any other
            // tag does nothing.
            switch (item.Tag as string)
            {
                case "ZRef":
                    ViewModel.SetZRef((Inclinazione)SelectedItem);
                    break;

                case "Delete":
                    ViewModel.RemoveItem((Inclinazione)SelectedItem);
                    break;

                default:
                    break;
            }
        }
    }
}
