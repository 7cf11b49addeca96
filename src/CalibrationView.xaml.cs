using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Sdmt.Helpers;
using Sdmt.BusinessObjects;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Sdmt.Model;
using Sdmt.ViewModel;
using Telerik.Windows.Controls.ChartView;

namespace Sdmt
{
    /// <summary>
    /// Interaction logic for CalibrationView.xaml
    /// </summary>
    public partial class CalibrationView : UserControl
    {

        private ViewModel.CalibrationViewModel ViewModel => DataContext as CalibrationViewModel;

        ObservableCollection<SdmtMenuItem> rowContextMenuItems;


        // Have to save this because there's an issue with ActualHeight/ActualWidth in the gauge resize sometimes return 0
        // previously calculated size.
        int LastGaugeSize;

        public CalibrationView()
        {
            // The wait cursor set here stays until CalibrationView_Loaded clears it, so a view
            // that is built but never loaded leaves it showing.
            Mouse.OverrideCursor = Cursors.Wait;

            InitializeComponent();

            InitializeRowContextMenuItems();

            Loaded += CalibrationView_Loaded;
            Unloaded += CalibrationView_Unloaded;
        }

        private void CalibrationView_Unloaded(object sender, RoutedEventArgs e)
        {
             // Undoes the flag set in Loaded before running the license check, so the USB license
             // event is suspended only while this view is loaded.
             MainViewModel.StopUsbEvent = false;
            // Check Licence
            MainViewModel.LicenseVerify();
        }

        private void CalibrationView_Loaded(object sender, RoutedEventArgs e)
        {
            // The cursor set in the constructor is cleared here, once the view is actually on
            // screen.
            Mouse.OverrideCursor = null;
            // Disable Licence Check Event START
            MainViewModel.StopUsbEvent = true;
        }

        void InitializeRowContextMenuItems()
        {
            ObservableCollection<SdmtMenuItem> tmp = new ObservableCollection<SdmtMenuItem>();

            // Value is the key matched in GridContextMenu_ItemClick; Text is only the localized
            // label and can change freely.
            SdmtMenuItem delete = new SdmtMenuItem { Text = Properties.Testi.Delete, Value = "Delete" };


            tmp.Add(delete);

            rowContextMenuItems = tmp;
        }

        #region Resize methods
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ResizeGrids(ActualHeight, ActualWidth);
        }

        private void UserControl_SizeChanged(object sender, System.EventArgs e)
        {
            ResizeGrids(ActualHeight, ActualWidth);
        }

        // Check to see if the gauge size changed. 
        // We do this because the gauge size changes when the the parent panel is resized by the user
        // and there isn't an event to indicate when the size changed like the SizeChanged events
        // for the changes caused by the window showing up or getting resized. (The border events won't fire
        // because the user wasn't touching the border
        private void UserControl_LayoutUpdated(object sender, System.EventArgs e)
        {
            ResizeGauge();
        }

        private void ResizeGrids(double height, double width)
        {
        }

        private void ResizeGauge()
        {
            // The gauge stays square and fits the smaller panel side, rounded to whole pixels; a
            // 450.6 x 320.2 panel gives 320.
            int graphSize = (int)Math.Round(Math.Min(GaugePanel.ActualWidth, GaugePanel.ActualHeight));
            // A zero size is skipped because the panel can report 0 during layout. The equality
            // check matters because LayoutUpdated fires on every layout pass and setting
            // Height/Width starts another pass; without it resizing would keep looping.
            if (graphSize > 0 && graphSize != LastGaugeSize)
            {
                // Fit to half the graph panel width
                Gauge.Height = graphSize;
                Gauge.Width = graphSize;
                LastGaugeSize = graphSize;
                // Exactly 300 still gets 12; only 301 and up get 16.
                ViewModel.GaugeFontSize =  graphSize > 300 ? 16 : 12;
            }
        }
        #endregion Resize methods


        #region Telerik Context Menu
        // There is a bug in Telerik's Context Menu in regards to ContextMenu.PlacementTarget
        // We use the solution outlined on this Telerik forum thread to detect what item was
        // right-clicked
        // https://www.telerik.com/forums/contextmenu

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
            if (ClickedHeader != null)
            {
                // Get out and show the default menu
                e.Handled = true;
                return;
            }

            if (ClickedRow != null)
            {
                // Selecting the right-clicked row is what makes Delete act on it, because the
                // click handler removes SelectedItem rather than the clicked row.
                CalibrationGrid.SelectedItem = ClickedRow.DataContext;

                foreach (SdmtMenuItem m in rowContextMenuItems)
                {
                    // Every item is enabled again each time the menu opens, so no disabled state
                    // carries over from an earlier opening.
                    m.IsEnabled = true;
                }

                GridContextMenu.ItemsSource = rowContextMenuItems;
            }
            else
            {
                // Get out and don't show the menu at all
                e.Handled = true;
            }
        }

        private void GridContextMenu_Opened(object sender, RoutedEventArgs e)
        {
        }

        private void GridContextMenu_ItemClick(object sender, RadRoutedEventArgs e)
        {

            RadMenuItem clickedItem = e.OriginalSource as RadMenuItem;
            SdmtMenuItem ClickedSdmtItem = clickedItem.DataContext as SdmtMenuItem;
            if (ClickedSdmtItem.Value == "Delete")
            {
                // Remove the selected item
                CalibrationGrid.Items.Remove(CalibrationGrid.SelectedItem);
                // Removing from the grid alone does not flag unsaved changes; IsDirty must be set
                // here.
                ViewModel.IsDirty = true;
            }
        }




        private void CalibrationGrid_SelectionChanged(object sender, SelectionChangeEventArgs e)
        {
            RadGridView source = sender as RadGridView;
            if (source != null && source.SelectedItem != null)
            {
                source.ScrollIntoView(source.SelectedItem);
            }
        }
        #endregion Context Menu
        #region OnlyNumericKeyboard

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox element = (TextBox)sender;
            string strNum = element.Text;

            // The current text is checked in dot form, so a value typed with a comma is judged the
            // same as one typed with a dot.
            strNum = strNum.Trim().Replace(",", ".");
            // Handled set to true rejects the typed character; false lets it through.
            e.Handled = Tools.OnlyNumber(e.Text, strNum);
            if (element.Tag != null)
            {
                if (element.Tag.ToString().Equals("press"))
                {
                    // For fields tagged "press", an InputPressureUM of 1 also rejects a typed "."
                    // or ",", on top of the numeric check above.
                    if(ReportDataSource.CurrentOptions.GeneralOptions.InputPressureUM == 1)
                    {
                        if (e.Text == "." || e.Text == ",")
                        {
                            e.Handled = true;
                        }
                    }
                }
            }
        }

        private void TextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            TextBox element = (TextBox)sender;
            // Stores the value with dots so it matches the form the input check works on.
            element.Text = element.Text.Trim().Replace(",", ".");
        }
        #endregion OnlyNumericKeyboard


    }
}
