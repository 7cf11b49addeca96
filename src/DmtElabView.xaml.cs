/*
 * Code-behind for a user control that shows a DMT table, takes edits of the Delta A and Delta B
 * values and exports the table to an xlsx file. The constructor sets a wait cursor. Loaded clears
 * it, runs the license check and the view model's range check, and subscribes to notification
 * messages; Unloaded unsubscribes. Edits in the masked inputs or in a committed grid row mark the
 * view model dirty and push new Delta values into it. A committed Delta row edit and the "001
 * Refresh DMT Table" notification both re-run ElabDmt.Elab on the current test and raise a change
 * for DmtItems.
 */
using Microsoft.Win32;
using Sdmt.BusinessObjects;
using Sdmt.ViewModel;
using System.Windows;
using System.Windows.Controls;
using Sdmt.Properties;
using System;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Documents.Spreadsheet.FormatProviders.OpenXml.Xlsx;
using GalaSoft.MvvmLight.Messaging;

namespace Sdmt
{
    public partial class DmtElabView : UserControl
    {
        // ====================================================================
        public DmtElabView()
        {
            // The wait cursor is set before InitializeComponent and cleared only in the Loaded
            // handler, so it covers construction until the control is first shown.
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            InitializeComponent();
            Loaded += DmtElabView_Loaded;
            Unloaded += DmtElabView_Unloaded;
        }
        // --------------------------------------------------------------------
        // the view model of the view
        private DmtElabViewModel ViewModel => DataContext as DmtElabViewModel;
        // ====================================================================
        private void DmtElabView_Unloaded(object sender, RoutedEventArgs e)
        {
            // Removes this view's notification handler so refresh requests stop reaching it after
            // unload; a later Loaded registers it again.
            Messenger.Default.Unregister<GalaSoft.MvvmLight.Messaging.NotificationMessage>(this, NotificationMessageReceived);
        }
        // --------------------------------------------------------------------
        private void DmtElabView_Loaded(object sender, RoutedEventArgs e)
        {
            System.Windows.Input.Mouse.OverrideCursor = null;
            MainViewModel.LicenseVerify();
            ViewModel.CheckDeltaADeltaBRange(false);
            Messenger.Default.Register<GalaSoft.MvvmLight.Messaging.NotificationMessage>(this, NotificationMessageReceived);
        }

        private void NotificationMessageReceived(GalaSoft.MvvmLight.Messaging.NotificationMessage message)
        {
            // Only this exact notification text triggers a refresh; every other notification is
            // ignored.
            if (message.Notification == "001 Refresh DMT Table")
            {
                // Recomputes the items from the current test and the two Delta values, then raises
                // DmtItems so bindings re-read the table.
                ViewModel.ElabDmt.Elab(ReportDataSource.CurrentTest, ViewModel.DmtItems, ViewModel.DeltaA, ViewModel.DeltaB);
                ViewModel.RaisePropertyChanged("DmtItems");
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void UserControl_SizeChanged(object sender, EventArgs e)
        {
        }

        private void TextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // The IsInitialized and IsLoaded checks keep text set while the control is still being
            // built from marking the view model dirty.
            if (ViewModel != null && this.IsInitialized && this.IsLoaded)
            {
                ViewModel.IsDirty = true;
            }
        }
        
        private void MaskedInput_ValueChanged(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            double? v = (sender as RadMaskedNumericInput).Value;

            // Unlike the Delta update below, the dirty flag is set whenever a view model exists,
            // even before the control is loaded.
            if (ViewModel != null)
            {
                ViewModel.IsDirty = true;
            }

            if (ViewModel != null && this.IsInitialized && this.IsLoaded)
            {
                var t = sender as RadMaskedNumericInput;

                if (t.Tag == null)
                {
                    return;
                }
                string tag = t.Tag.ToString();

                // The input's Tag selects the target: "DeltaA" sets DeltaALocale, "DeltaB" sets
                // DeltaBLocale, and any other tag changes nothing.
                if (tag == "DeltaA")
                {
                    ViewModel.DeltaALocale = t.Value;
                }
                else
                {
                    if (tag == "DeltaB")
                    {
                        ViewModel.DeltaBLocale = t.Value;
                    }
                }
            }
        }

        private void ExportButton_Click(object sender, RoutedEventArgs e)
        {
            string defaultExt = "xlsx";
            // With these arguments the filter reads "Excel files (.xlsx)|.xlsx|All files (.)|.".
            // FilterIndex is 1-based, so the Excel entry is preselected.
            SaveFileDialog saveFileDialog = new SaveFileDialog()
            {
                DefaultExt = defaultExt,
                Filter = string.Format("{1} files (.{0})|.{0}|All files (.)|.", defaultExt, "Excel"),
                FilterIndex = 1
            };
            if (saveFileDialog.ShowDialog() == true)
            {
                // The using block closes the chosen file after the workbook is written and the
                // confirmation box is shown.
                using (var stream = saveFileDialog.OpenFile())
                {
                    var workbook = ViewModel.ExportDmtItems();
                    var excelFormatProvider = new XlsxFormatProvider();
                    excelFormatProvider.Export(workbook, stream);
                    CommonServiceLocator.ServiceLocator.Current.GetInstance<MainViewModel>().DialogBox(Sdmt.Properties.Testi.FileSalvato,
                                Sdmt.Properties.Testi.Export, MessageBoxImage.Asterisk);
                }
            }
        }

        private void GridViewDataColumn_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void DmtTable_RowEditEnded(object sender, GridViewRowEditEndedEventArgs e)
        {
            // Cancelled row edits change nothing; only committed edits update the Delta values.
            if (e.EditAction == GridViewEditAction.Commit)
            {
                // column where editing ended
                var col = DmtTable.CurrentColumn as GridViewDataColumn;
                if (col == null)
                {
                    return;
                }

                // Only columns tagged "Delta A" or "Delta B" start the update; edits in other
                // columns are left to the grid.
                if (col.Tag.ToString() == "Delta B" || col.Tag.ToString() == "Delta A")
                {
                    // DeltaA or DeltaB
                    ViewModel.IsDirty = true;
                    int colIndex = DmtTable.Columns.IndexOf(col);
                    GridViewRowItem row = (GridViewRowItem)e.Row;
                    var uniqueName = row.Cells[colIndex].Column.UniqueName;

                    string deltaA;
                    string deltaB;
                    if (uniqueName == "B" || uniqueName == "A")
                    {
                        // Delta A and delta B are cell indexes 1 and 2; otherwise the last two
                        // cells of the row are used. An empty cell gives an empty text.
                        deltaA = Convert.ToString(((GridViewCell)row.Cells[1]).Value);
                        deltaB = Convert.ToString(((GridViewCell)row.Cells[2]).Value);
                    }
                    else
                    {
                        deltaA = ((GridViewCell)row.Cells[row.Cells.Count - 2]).Value.ToString();
                        deltaB = ((GridViewCell)row.Cells[row.Cells.Count - 1]).Value.ToString();
                    }
                    ViewModel.DeltaALocale = deltaA == string.Empty ? (double?)null : Convert.ToDouble(deltaA);
                    ViewModel.DeltaBLocale = deltaB == string.Empty ? (double?)null : Convert.ToDouble(deltaB);
                    // Typing in the row's editor may have set these same values already, so the
                    // DMT is processed again here with the committed row.
                    ViewModel.ElabDmt.Elab(ReportDataSource.CurrentTest, ViewModel.DmtItems, ViewModel.DeltaA, ViewModel.DeltaB);
                    ViewModel.RaisePropertyChanged("DmtItems");
                }
            }
        }

        private void RadMaskedNumericInput_LostFocus(object sender, RoutedEventArgs e)
        {
            double? v = (sender as RadMaskedNumericInput).Value;
            string tag = (sender as RadMaskedNumericInput).Tag.ToString();

            // The usual ranges are 5 to 50 kPa for Delta A and 5 to 120 kPa for Delta B. For
            // example, 60 triggers the Delta A warning but not the Delta B one. An empty input
            // (null) compares false both ways, so it never warns.
            double limitLeftDeltaA = 5;
            double limitRightDeltaA = 50;
            string limitTextDeltaA = string.Format("({0} - {1}) kPa", limitLeftDeltaA, limitRightDeltaA);

            double limitLeftDeltaB = 5;
            double limitRightDeltaB = 120;
            string limitTextDeltaB = string.Format("({0} - {1}) kPa", limitLeftDeltaB, limitRightDeltaB); ;

            if (tag == "DeltaA" && (v < limitLeftDeltaA || v > limitRightDeltaA))
            {
                MessageBox.Show(string.Format("Delta A is out of usual range: {0}", limitTextDeltaA), "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            if (tag == "DeltaB" && (v < limitLeftDeltaB || v > limitRightDeltaB))
            {
                MessageBox.Show(string.Format("Delta B is out of usual range: {0}", limitTextDeltaB), "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
    }
}
