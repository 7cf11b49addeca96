/*
 * Code-behind for a view where DMT readings (depth, optional thrust, A, B) are typed into a
 * Telerik grid or imported from a spreadsheet, then processed through DmtAcquireViewModel. Rows
 * are added from the context menu, from the grid's own add-new path, or by pressing Enter/Tab on
 * the last reading column. Each new row's depth is the last item's depth plus DepthStep. An import
 * finds header cells by their text, reads the values below them, processes each sample and appends
 * it to DmtItems. The depth editors save their value on focus and restore it on a duplicate;
 * otherwise they re-sort DmtItems by depth.
 */
namespace Sdmt
{
	using Sdmt.BusinessObjects;
	using Sdmt.Classes;
	using Sdmt.Model;
	using Sdmt.ViewModel;
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Data;
	using System.IO;
	using System.Linq;
	using Telerik.Windows.Controls;
	using Telerik.Windows.Controls.GridView;
	using ExcelDataReader;
	using GalaSoft.MvvmLight.Messaging;
	using System.Windows.Controls;
    using Telerik.Windows;
    using System.Windows;
    using System.Windows.Input;
    using GridViewColumn = Telerik.Windows.Controls.GridViewColumn;

    /// <summary>
    /// Interaction logic for DmtAcquireView.xaml
    /// </summary>
    public partial class DmtAcquireView
	{
		/// <summary>
		/// Shared items for the grid context menu: Opening enables or disables them by click
		/// target, and ItemClick switches on their Value ("Add" or "Delete").
		/// </summary>
		private ObservableCollection<SdmtMenuItem> rowContextMenuItems;
		/// <summary>
		/// Data item of the row that was right-clicked when the menu last opened; the Delete action
		/// removes this object.
		/// </summary>
		private object SelectedItem;
		/// <summary>
		/// Side length last given to the gauge, in whole pixels; starting at 0 makes the first
		/// positive size always apply.
		/// </summary>
		private int LastGaugeSize = 0;
        /// <summary>
        /// Value held by the manual depth editor when it got focus, put back if the edited depth
        /// turns out to be a duplicate.
        /// </summary>
        private double? OriginalDepth = null;
        /// <summary>
        /// Same as OriginalDepth, for the acquisition depth editor.
        /// </summary>
        private double? OriginalAcquisitionDepth = null;
        /// <summary>
        /// Rows parsed by the latest import; replaced by each import.
        /// </summary>
        private List<DmtRow> dmtRows;
		/// <summary>
		/// Returns null when DataContext is not a DmtAcquireViewModel.
		/// </summary>
		DmtAcquireViewModel ViewModel { get { return this.DataContext as DmtAcquireViewModel; } }

		public DmtAcquireView()
		{
			// The wait cursor stays on until the Loaded handler resets it.
			Mouse.OverrideCursor = Cursors.Wait;
			this.InitializeComponent();

            InitializeRowContextMenuItems();
			// Any ChangeGridRowMessage sent through the default messenger scrolls the manual grid
			// to that message's content.
			Messenger.Default.Register<ChangeGridRowMessage>(this, ChangeGridRowFocus);

			this.Loaded += DmtAcquireView_Loaded;
			this.Unloaded += DmtAcquireView_Unloaded;
		}

		private void DmtAcquireView_Unloaded(object sender, RoutedEventArgs e) {
			// StopUsbEvent is true only between this view's Loaded and Unloaded.
			MainViewModel.StopUsbEvent = false;
		}

		private void DmtAcquireView_Loaded(object sender, RoutedEventArgs e) {
			Mouse.OverrideCursor = null; //Ripristino cursore se ero in stato di attesa
			MainViewModel.StopUsbEvent = true;
		}

		private void ChangeGridRowFocus(ChangeGridRowMessage msg) {
			ManualDmtGrid.ScrollIntoView(msg.Content);
		}

        private void InitializeRowContextMenuItems()
		{
			rowContextMenuItems = new ObservableCollection<SdmtMenuItem>
			{
				new SdmtMenuItem { Text = Sdmt.Properties.Testi.Add, Value = "Add"},
				new SdmtMenuItem { Text =Sdmt.Properties.Testi.Delete, Value = "Delete", }
			};
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e) {
			ResizeGrids(this.ActualHeight, this.ActualWidth);
		}

		private void UserControl_SizeChanged(object sender, EventArgs e)
		{
			ResizeGrids(this.ActualHeight, this.ActualWidth);
		}

		private void UserControl_LayoutUpdated(object sender, EventArgs e)
		{
			ResizeGauge();
		}
		private void ResizeGrids(double height, double width)
		{
		}
		
		private void ResizeGauge()
		{
			// Keeps the gauge square, sized to the panel's smaller side: a 301.6 x 240.2 panel
			// gives 240.
			var newSize = (int)System.Math.Round(System.Math.Min(GaugePanel.ActualWidth, GaugePanel.ActualHeight));
			// Skips a zero size and any size already applied, since LayoutUpdated fires on every
			// layout pass.
			if (newSize > 0 && newSize != LastGaugeSize)
			{
				Gauge.Height = newSize;
				Gauge.Width = newSize;
				LastGaugeSize = newSize;
			}
		}

		/// <summary>
		/// Header or row under the mouse when the menu opened, or null when the click hit neither.
		/// </summary>
		private GridViewHeaderCell ClickedHeader { get { return GridContextMenu.GetClickedElement<GridViewHeaderCell>(); } }
		private GridViewRow ClickedRow { get { return GridContextMenu.GetClickedElement<GridViewRow>(); } }

		private void GridContextMenu_Opening(object sender, RadRoutedEventArgs e)
		{
			// Header click: the menu is suppressed. Row click: both items are enabled. Empty area:
			// every item but Add is disabled; Add is never disabled here.
			if (this.ClickedHeader != null)
			{
				//Disable the menu for all headers
				e.Handled = true;
				return;
			}
			else if (this.ClickedRow != null)
			{
				SelectedItem = ClickedRow.DataContext;
				foreach (var x in rowContextMenuItems)
				{
					x.IsEnabled = true;
				}
				GridContextMenu.ItemsSource = rowContextMenuItems;
			}
			else
			{
				foreach (var x in rowContextMenuItems)
                {
					if (!x.Value.Equals("Add")) x.IsEnabled = false;
                }
				GridContextMenu.ItemsSource = rowContextMenuItems;
			}
		}
		private void GridContextMenu_ItemClick(object sender, RadRoutedEventArgs e)
		{
			// Reads the Value of the SdmtMenuItem behind the clicked menu entry.
			string param = ((e.OriginalSource as RadMenuItem).DataContext as SdmtMenuItem).Value;
			switch (param)
			{
				case "Add":
					// Depth follows the last item in the list: last depth 4.8 with step 0.2 gives
					// 5.0; an empty list gives DepthStep.
					double depth = (ViewModel.DmtItems.Count > 0 ? ViewModel.DmtItems.Last().Depth : 0) + ViewModel.DepthStep;
					DmtElabItem item = ManualDmtGrid.Items.AddNew() as DmtElabItem;
					item.Depth = depth;
					ManualDmtGrid.ScrollIntoView(item);
					// Editing starts on ThrustColumn when the test has thrust, else on DisplayA;
					// First throws if no column has that name.
					ManualDmtGrid.CurrentColumn = ManualDmtGrid.Columns.OfType<GridViewColumn>().First(x => x.Name == (ViewModel.HasThrust ? "ThrustColumn" : "DisplayA"));
					ManualDmtGrid.BeginEdit();
					ViewModel.IsDirty = true;
					break;
				case "Delete":
					// Removes the item remembered when the menu opened on a row.
					ManualDmtGrid.Items.Remove(SelectedItem);
					ViewModel.IsDirty = true;
					break;
				default:
					break;
			}
		}

		//Evento innescato alla fine del caricamento della griglia del file CSV
		private void DmtGrid_DataLoaded(object sender, EventArgs e)
		{
			RadGridView grid = sender as RadGridView;
			// The last item is selected only when the grid holds at least two items.
			if (grid.Items.Count > 1)
			{
				grid.SelectedItem = grid.Items[grid.Items.Count - 1];
				grid.ScrollIntoView(grid.SelectedItem);
			}
		}

		//Permette di fare lo scroll fino alla riga selezionata
		private void DmtGrid_SelectionChanged(object sender, SelectionChangeEventArgs e)
		{
			RadGridView grid = sender as RadGridView;
			if (grid != null && grid.SelectedItem != null)
			{
				grid.ScrollIntoView(grid.SelectedItem);
			}

		}

		private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (e.Changes.Count > 0 && ViewModel != null)
			{
				// Text changes before the view is initialized and loaded don't mark the view model
				// dirty.
				if(this.IsInitialized && this.IsLoaded) { ViewModel.IsDirty = true; }
			}
		}
		private void ManualDmtGrid_AddingNewDataItem(object sender, GridViewAddingNewEventArgs e)
		{
			DmtElabItem newItem = new DmtElabItem();
			// Same depth rule as the Add menu. Here the first edit column is picked by position:
			// index 1 with thrust, index 2 without.
			newItem.Depth = (ViewModel.DmtItems.Count > 0 ? ViewModel.DmtItems.Last().Depth : 0) + ViewModel.DepthStep;
			e.NewObject = newItem;
			ManualDmtGrid.CurrentColumn = ManualDmtGrid.Columns.OfType<GridViewColumn>().ElementAt(ViewModel.ElabDmt.HasThrust ? 1 : 2);
			ManualDmtGrid.ScrollIntoView(newItem);
			ViewModel.IsDirty = true;
		}

		/// <summary>
		/// Scans rows top to bottom and cells left to right, returning {row, column} of the first
		/// cell whose lower-cased text is exactly "z" or "zeta". A header at row 3, column 0 gives
		/// {3, 0}; no match or an exception gives {-1, -1}.
		/// </summary>
		private int[] GetIndexZ(DataTable tab)
		{
			int[] ret = new int[2];
			ret[0] = ret[1] = -1;

			try
			{
				var rows = tab.Rows;

				for (int i = 0; i < rows.Count; i++)
				{
					DataRow row = (DataRow)rows[i];
					Object[] items = row.ItemArray;

					//Ricerca della griglia o dell'intestazione;
					for (int j = 0; j < items.Length; j++)
					{
						object cell = items[j];
						string cellData = cell.ToString().ToLower();
						if (cellData.Equals("z") || cellData.Equals("zeta"))
						{
							ret[0] = i;
							ret[1] = j;
							return ret;
						}
					}
				}
				return ret;
			}
			catch (Exception e)
			{
				Log.WriteLog("255", "DmtAcquireView", "Error in GetIndexZeta: " + e.Message);
				return ret;
			}
		}

		/// <summary>
		/// Same scan as GetIndexZ, matching a cell that is exactly "thrust" in any case.
		/// </summary>
		private int[] GetIndexThrust(DataTable tab)
		{
			int[] ret = new int[2];
			ret[0] = ret[1] = -1;

			try
			{
				var rows = tab.Rows;

				for (int i = 0; i < rows.Count; i++)
				{
					DataRow row = (DataRow)rows[i];
					Object[] items = row.ItemArray;

					//Ricerca della griglia o dell'intestazione;
					for (int j = 0; j < items.Length; j++)
					{
						object cell = items[j];
						string cellData = cell.ToString().ToLower();
						if (cellData.Equals("thrust"))
						{
							ret[0] = i;
							ret[1] = j;
							return ret;
						}
					}
				}
				return ret;
			}
			catch (Exception e)
			{
				Log.WriteLog("284", "DmtAcquireView", "Error in GetIndexThrust: " + e.Message);
				return ret;
			}
		}

		/// <summary>
		/// Same scan, matching a cell that is exactly "a"; the first such cell in the sheet wins.
		/// </summary>
		private int[] GetIndexA(DataTable tab)
		{
			int[] ret = new int[2];
			ret[0] = ret[1] = -1;

			try
			{
				var rows = tab.Rows;

				for (int i = 0; i < rows.Count; i++)
				{
					DataRow row = (DataRow)rows[i];
					Object[] items = row.ItemArray;

					//Ricerca della griglia o dell'intestazione;
					for (int j = 0; j < items.Length; j++)
					{
						object cell = items[j];
						string cellData = cell.ToString().ToLower();
						if (cellData.Equals("a"))
						{
							ret[0] = i;
							ret[1] = j;
							return ret;
						}
					}
				}
				return ret;
			}
			catch (Exception e)
			{
				Log.WriteLog("313", "DmtAcquireView", "Error in GetIndexA: " + e.Message);
				return ret;
			}
		}

		/// <summary>
		/// Same scan, matching a cell that is exactly "b".
		/// </summary>
		private int[] GetIndexB(DataTable tab)
		{
			int[] ret = new int[2];
			ret[0] = ret[1] = -1;

			try
			{
				var rows = tab.Rows;

				for (int i = 0; i < rows.Count; i++)
				{
					DataRow row = (DataRow)rows[i];
					Object[] items = row.ItemArray;

					//Ricerca della griglia o dell'intestazione;
					for (int j = 0; j < items.Length; j++)
					{
						object cell = items[j];
						string cellData = cell.ToString().ToLower();
						if (cellData.Equals("b"))
						{
							ret[0] = i;
							ret[1] = j;
							return ret;
						}
					}
				}
				return ret;
			}
			catch (Exception e)
			{
				Log.WriteLog("342", "DmtAcquireView", "Error in GetIndexB: " + e.Message);
				return ret;
			}
		}

		private void ImportDataFromFile(object sender, RoutedEventArgs e)
		{
			RadOpenFileDialog dialog = new RadOpenFileDialog();
			
			dialog.Owner = this;
			dialog.ShowDialog();
			// Anything other than a confirmed choice leaves the grid unchanged.
			if (dialog.DialogResult == true)
			{
				string file = dialog.FileName;
				//Controllo se in ingresso ho un file di excel
				
				try
				{
					// Apri il file Excel e leggi le celle da specifichi righe in su

					using (var stream = File.Open(file, FileMode.Open, FileAccess.Read))
					{
						// A failure to create a reader (format not recognized) is reported
						// separately from a failure while reading data. IOException from opening
						// the file is caught by the outer handler.
						try
						{
							using (var reader = ExcelReaderFactory.CreateReader(stream))
							{
								try
								{
									// Only the first worksheet is read.
									var dataSet = reader.AsDataSet();
									var tab = dataSet.Tables[0];
									var col = tab.Columns[1];
									var rows = tab.Rows;
									this.dmtRows = new List<DmtRow>() { };

									int[] indexZ = GetIndexZ(tab);
									int[] indexThrust = GetIndexThrust(tab);
									int[] indexA = GetIndexA(tab);
									int[] indexB = GetIndexB(tab);

									// Data rows start just below the Z header. With no Z header,
									// indexZ is {-1, -1}, and ItemArray[-1] throws on the first
									// row, which the data-reading handler reports.
									for (int i = indexZ[0] + 1; i < rows.Count; i++)
									{
										DmtRow dRow = new DmtRow();
										DataRow row = (DataRow)rows[i];
										// The casts need numeric cells; a text or empty cell
										// throws InvalidCastException. Grid items are only created
										// after this loop, so a failed import adds nothing.
										dRow.Zeta = (double)row.ItemArray[indexZ[1]];
										dRow.Thrust = null;
										// Only the column of each header is used, on the same row
										// as the Z value. Without a Thrust header the value stays
										// null; without an A or B header it stays 0.
										if (indexThrust[0] != -1 && indexThrust[1] != -1) dRow.Thrust = (double)row.ItemArray[indexThrust[1]];
										dRow.A = 0;
										if (indexA[0] != -1 && indexA[1] != -1) dRow.A = (double)row.ItemArray[indexA[1]];
										dRow.B = 0;
										if (indexB[0] != -1 && indexB[1] != -1) dRow.B = (double)row.ItemArray[indexB[1]];
										dmtRows.Add(dRow);
									}

									if (this.dmtRows.Count > 0)
									{
										foreach (var row in this.dmtRows)
										{
											DmtElabItem item = new DmtElabItem();
											item.Depth = row.Zeta;
											item.Thrust = row.Thrust;
											item.A = row.A;
											item.B = row.B;
											// Each sample is processed with the current ElabDmt
											// and DeltaA/DeltaB, then appended after any existing
											// items without sorting.
											item.ElabSample(ViewModel.ElabDmt, ViewModel.DeltaA, ViewModel.DeltaB);
											ViewModel.DmtItems.Add(item);
										}
										// Scrolls to the last grid item, which is the last
										// imported row.
										ManualDmtGrid.ScrollIntoViewAsync(ManualDmtGrid.Items[ManualDmtGrid.Items.Count - 1], ManualDmtGrid.Columns[0],null);
										ViewModel.IsDirty = true;
									}
								}
								catch (Exception ext)
								{
									MessageBox.Show(Sdmt.Properties.Testi.ReadErrorFile + ": " + Sdmt.Properties.Testi.DataReadingError, Sdmt.Properties.Testi.Error, MessageBoxButton.OK, MessageBoxImage.Error);
									Log.WriteLog("416", "DmtAcquireView", ext.Message);
								}
							}
						}
						catch (Exception ex)
						{
							MessageBox.Show(Sdmt.Properties.Testi.ReadErrorFile + ": " + Sdmt.Properties.Testi.ExcelFileNotRecognized, Sdmt.Properties.Testi.Error, MessageBoxButton.OK, MessageBoxImage.Error);
							Log.WriteLog("423", "DmtAcquireView", "Read Error Excel File " + ex.Message);
						}
					}

				}
				catch (IOException ioe)
				{
					Log.WriteLog("428", "DmtAcquireView", "Read Error Excel File " + ioe.Message);
					MessageBox.Show(Sdmt.Properties.Testi.ReadErrorFile + ": " + ioe.Message, Sdmt.Properties.Testi.Error, MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
		}

		private void ManualDmtGrid_PreviewKeyDown(object sender, KeyEventArgs e) {
			if (e.Key == Key.Return || e.Key == Key.Tab) {
				// Clears queued commands so only the ones added below run.
				ManualDmtGrid.PendingCommands.Clear();
				// The last reading column is DisplayC when ReadC is set and DisplayB otherwise; &&
				// binds tighter than ||.
				if (ManualDmtGrid.CurrentColumn.Name == "DisplayC" && ViewModel.ReadC || ManualDmtGrid.CurrentColumn.Name == "DisplayB" && !ViewModel.ReadC) {
					// On the last row a new row is appended using the Add menu's depth rule. On
					// any other row the queued moves go down, to the first column, then one to the
					// right, and open the editor there.
					if (ManualDmtGrid.CurrentCell.ParentRow.Item == ManualDmtGrid.Items[ManualDmtGrid.Items.Count - 1]) {
						//Aggiunge una nuova riga
						var depth = (ViewModel.DmtItems.Count > 0 ? ViewModel.DmtItems.Last().Depth : 0) + ViewModel.DepthStep;
						var item = ManualDmtGrid.Items.AddNew() as DmtElabItem;

						item.Depth = depth;
						ViewModel.IsDirty = true;
						ManualDmtGrid.ScrollIntoView(item);
						ManualDmtGrid.CurrentColumn = ManualDmtGrid.Columns.OfType<GridViewColumn>().First(x => x.Name == (ViewModel.HasThrust ? "ThrustColumn" : "DisplayA"));
						ManualDmtGrid.BeginEdit();
						e.Handled = true;
					}
					else {
						ManualDmtGrid.PendingCommands.Add(RadGridViewCommands.MoveDown);
						ManualDmtGrid.PendingCommands.Add(RadGridViewCommands.MoveFirst);
						ManualDmtGrid.PendingCommands.Add(RadGridViewCommands.MoveNext);
						ManualDmtGrid.PendingCommands.Add(RadGridViewCommands.SelectCurrentUnit);
						ManualDmtGrid.PendingCommands.Add(RadGridViewCommands.BeginEdit);
						ManualDmtGrid.ExecutePendingCommand();
						e.Handled = true;
					}
				}
				else if (ManualDmtGrid.CurrentColumn.Name == "DepthColumn") {
					//Se ci si trova sulla colonna profondità l'edit cell si apre a destra
					ManualDmtGrid.PendingCommands.Add(RadGridViewCommands.MoveRight);
					ManualDmtGrid.PendingCommands.Add(RadGridViewCommands.SelectCurrentUnit);
					ManualDmtGrid.PendingCommands.Add(RadGridViewCommands.BeginEdit);
					ManualDmtGrid.ExecutePendingCommand();
				}
				else {
					ManualDmtGrid.PendingCommands.Add(RadGridViewCommands.MoveNext);
					ManualDmtGrid.PendingCommands.Add(RadGridViewCommands.SelectCurrentUnit);
					ManualDmtGrid.PendingCommands.Add(RadGridViewCommands.BeginEdit);
					ManualDmtGrid.ExecutePendingCommand();
				}
				// Marked handled in every branch, so the grid's default Enter/Tab navigation never
				// runs as well.
				e.Handled = true;
			}
		}

		private void GaugePanel_SizeChanged(object sender, SizeChangedEventArgs e)
		{
		}

		private void ToggleInclination(object sender, EventArgs e)
		{
			ViewModel.OpenInclination = !ViewModel.OpenInclination;
			// The toggled state is saved under the registry key DmtOpenInclination.
			Utilities.SaveRegistryKey("DmtOpenInclination", ViewModel.OpenInclination);
		}

        private void AcquisitionDepth_GotFocus(object sender, RoutedEventArgs e) {
            RadMaskedNumericInput ni = (RadMaskedNumericInput)e.Source;
            this.OriginalAcquisitionDepth = ni.Value;
        }

        private void AcquisitionDepth_LostFocus(object sender, RoutedEventArgs e) {
            try {
                RadMaskedNumericInput ni = (RadMaskedNumericInput)e.Source;
                double? newValue = ni.Value;
                if (newValue != this.OriginalAcquisitionDepth) {
                    // Rejects a depth that any item already has, restoring the value from focus
                    // time; otherwise DmtItems is re-sorted.
                    if (ViewModel.DmtItems.Any(x => x.Depth == newValue)) {
                        MessageBox.Show(Sdmt.Properties.Testi.ProfonditaDuplicata, Sdmt.Properties.Testi.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                        ni.Value = this.OriginalAcquisitionDepth;
                    } else {
                        // Assigns a new sorted collection rather than sorting in place, so
                        // bindings see a replaced list.
                        ViewModel.DmtItems = new ObservableCollection<DmtElabItem>(ViewModel.DmtItems.OrderBy(x => x.Depth));
                    }
                }
            } catch (Exception ex) {
                // Errors here are only logged, not shown.
                Log.W(String.Format("DmtAcquireView - Error in AcquisitionDepth_LostFocus: {0}\n{1}", ex.Message, ex.StackTrace));
            }
        }

        private void ManualDepth_GotFocus(object sender, RoutedEventArgs e) {
            RadMaskedNumericInput ni = (RadMaskedNumericInput)e.Source;
            this.OriginalDepth = ni.Value;
        }

        private void ManualDepth_LostFocus(object sender, RoutedEventArgs e) {
            RadMaskedNumericInput ni = (RadMaskedNumericInput)e.Source;
            double? newValue = ni.Value;
            if (newValue != this.OriginalDepth) {
                // One item may already hold the new depth; only a second match counts as a
                // duplicate, and the old value is restored.
                if (ViewModel.DmtItems.Count(x => x.Depth == newValue) > 1) {
                    MessageBox.Show(Sdmt.Properties.Testi.ProfonditaDuplicata, Sdmt.Properties.Testi.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                    ni.Value = this.OriginalDepth;
                    return;
                }
                ViewModel.DmtItems = new ObservableCollection<DmtElabItem>(ViewModel.DmtItems.OrderBy(x => x.Depth));
                // After re-sorting, the whole item list is processed again for the current test.
                ViewModel.ElabDmt.Elab(ReportDataSource.CurrentTest, ViewModel.DmtItems, ViewModel.DeltaA, ViewModel.DeltaB);
            }
        }

        private void ManualDmtGrid_CellEditEnded(object sender, GridViewCellEditEndedEventArgs e) {
            (ManualDmtGrid.CurrentCell.ParentRow.Item as DmtElabItem).ElabSample(ViewModel.ElabDmt, ViewModel.DeltaA, ViewModel.DeltaB);
            ViewModel.IsDirty = true;
        }

        private void ChangePressureMask(object sender, RadRoutedEventArgs e) {
            RadMaskedNumericInput ni = sender as RadMaskedNumericInput; ;
            int int1 = Options.PressUnity();
            string mask;
            // Two decimals when PressUnity returns 0, none for any other value.
            if (int1 == 0) mask = "#9.2";
            else mask = "#9.0";
            // The mask is set through the dispatcher, so it is applied after the current event
            // finishes.
            this.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                ni.Mask = mask;
            }));
        }
    }
}
