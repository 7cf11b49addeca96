using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ExtensionMethods;
using Telerik.Charting;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ChartView;
using Telerik.Windows.Controls.GridView;
using GalaSoft.MvvmLight.Messaging;
using Sdmt.ViewModel;
using Sdmt.Model;

namespace Sdmt
{
    /// <summary>
    /// Interaction logic for VpElabView.xaml
    /// </summary>
    public partial class VpElabView : UserControl
    {
        public VpElabView()
        {
            // Mette il cursore incampanella sui grafici mentre carica
            Mouse.OverrideCursor = Cursors.Wait;

            InitializeComponent();

            // Inizializza gli elementi del Menu contestuale delle righe
            InitializeRowContextMenuItems();
            
            // 27/09/2021: Devo fare in modo che la griglia si possa scrollare da vp_ElabMain dopo l'esecuzione della 
            // SearchStrikeCommand
            Messenger.Default.Register<RefreshGridMessage>(this, action => RefreshGrid(action));

            Loaded += VpElabView_Loaded;
        }

        /// <summary>
        /// Mostra il cursore normale quando i grafici sono visibili
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void VpElabView_Loaded(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// 27/09/2021: Devo fare in modo che si possa aggiornare e scrollare la griglia delle Elaborazioni 
        /// da vp_ElabMain dopo l'esecuzione della SearchStrikeCommand
        /// </summary>
        void RefreshGrid(RefreshGridMessage action)
        {
            ElabGrid.Rebind();

            // E' stata effettuata una SearchStrikeCommand o ToggleSelectionCommand
            if (action.Depth.HasValue)
            {
                // The depth from the message replaces the one stored when row details were loaded,
                // so the search below targets the found strike.
                this.MainGridCurrentDepth = action.Depth.Value;
            }
            
            // The main grid is scanned for the row whose depth equals the stored one, which comes
            // either from the message or from the last loaded row details. Only the first match is
            // used.
            foreach (ElabTIMainListItem item in ElabGrid.Items)
            {
                // 18/01/2024: sennò selezione poi spara 2 eventi di SelectionChanged
                if (item.ZRef == this.MainGridCurrentDepth)
                {
                    ElabGrid.ScrollIntoView(item);

                    // La SearchStrikeCommand ritorna la profondita' trovata: seleziona la riga
                    if (action.Depth.HasValue)
                    {
                        this.ElabGrid.SelectedItem = item;
                        
                        return;
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// When the checkbox is checked, change the graph background from White to Gray
        /// </summary>
        private void GraphBackground_Checked(object sender, RoutedEventArgs e)
        {
            this.ViewModel.GraphBackgroundColor = "Gray";
        }

        /// <summary>
        /// When the checkbox is unchecked, change the graph background from Gray to White
        /// </summary>
        private void GraphBackground_Unchecked(object sender, RoutedEventArgs e)
        {
            // The handler runs only while a ViewModel is set as DataContext, so the unchecked
            // colour is applied only then.
            if (this.ViewModel != null)
            {
                this.ViewModel.GraphBackgroundColor = "White";
            }
        }

        /// <summary>
        /// inizializza la collezione di elementi del ContextMenu della riga "Data in attesa di verifica"
        /// </summary>
        private void InitializeRowContextMenuItems()
        {
            ObservableCollection<RadMenuItem> _menuItems = new ObservableCollection<RadMenuItem>();

            _menuItems.Add(new RadMenuItem { Header = Sdmt.Properties.Testi.AdvancedProcessing, Tag = "Elaboration" });
            _menuItems.Add(new RadMenuItem { IsSeparator = true });
            _menuItems.Add(new RadMenuItem { Header = Sdmt.Properties.Testi.SetIgnore, Tag = "Ignore" });
            _menuItems.Add(new RadMenuItem { Header = Sdmt.Properties.Testi.SetBest, Tag = "Best" });
            _menuItems.Add(new RadMenuItem { Header = Sdmt.Properties.Testi.SetGood, Tag = "Good" });
            _menuItems.Add(new RadMenuItem { Header = Sdmt.Properties.Testi.SetNoise, Tag = "Noise" });
            _menuItems.Add(new RadMenuItem { IsSeparator = true });
            _menuItems.Add(new RadMenuItem { Header = Sdmt.Properties.Testi.ChangeDepth, Tag = "ZRef", IsEnabled = false });
            _menuItems.Add(new RadMenuItem { Header = Sdmt.Properties.Testi.SetHammerDistance, Tag = "HammerDist" });
            _menuItems.Add(new RadMenuItem { Header = Sdmt.Properties.Testi.SetSensorDistance, Tag = "SensorDist" });

            rowContextMenuItems = _menuItems;
        }

        #region data in attesa di verifica grid

        /// <summary>
        /// Recupera l'intestazione della griglia cliccata
        /// </summary>
        private GridViewHeaderCell ClickedHeader
        {
            get { return this.GridContextMenu.GetClickedElement<GridViewHeaderCell>(); }
        }

        /// <summary>
        /// Recupera la riga della griglia cliccata
        /// </summary>
        private GridViewRow ClickedRow
        {
            get { return this.GridContextMenu.GetClickedElement<GridViewRow>(); }
        }

        private ObservableCollection<RadMenuItem> rowContextMenuItems;
        private Object SelectedItem = null;

        double MainGridCurrentDepth = 0;

        /// <summary>
        /// Visualizza il menu contestuale solo sulle righe della griglia della "Data in attesa di verifica"
        /// </summary>
        private void GridContextMenu_Opening(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            // Se clicco sull'intestazione della griglia ne impedisco l'apertura
            if (this.ClickedHeader != null)
            {
                e.Handled = true;
                return;
            }

            // Se clicco su una riga della griglia
            if (this.ClickedRow != null)
            {
                // La riga e' di tipo ElabTIListItem, opero delle selezioni
                if (((Telerik.Windows.Controls.RadRowItem)ClickedRow).Item.GetType() == typeof(ElabTIListItem))
                {
                    // The clicked row's item is kept so that ItemClick acts on this row after the
                    // menu closes.
                    SelectedItem = (ClickedRow as FrameworkElement).DataContext;

                    string Selection = ((ElabTIListItem)SelectedItem).Selection;

                    ((Telerik.Windows.Controls.RadRowItem)ClickedRow).IsSelected = true;
                    ((Telerik.Windows.Controls.RadRowItem)ClickedRow).IsCurrent = true;

                    foreach (RadMenuItem _item in rowContextMenuItems)
                    {
                        if (_item.Tag != null)
                        {
                            // Advanced processing is disabled for strikes marked 'n' or 'i'. Every
                            // other item is enabled each time the menu opens, including ZRef,
                            // which starts out disabled.
                            _item.IsEnabled = _item.Tag.ToString() == "Elaboration" ? (Selection != "n" && Selection != "i") : true;
                        }
                        else
                        {
                            _item.IsEnabled = true;
                            // Se e' una riga e' un seperatore
                        }
                    }

                    GridContextMenu.ItemsSource = rowContextMenuItems;
                    return;
                }
                // La riga non e' di tipo ElabTIListItem, impedisce l'apertura
                else
                {
                    e.Handled = true;
                    return;
                }
            }

            // Se la riga e' null, impedisce l'apertura
            e.Handled = true;
            // Opening is cancelled here, yet the items stay assigned, so the menu keeps a source
            // for the next opening.
            this.GridContextMenu.ItemsSource = rowContextMenuItems;
        }

        /// <summary>
        /// Gestisce le azioni intraprese dall'utente, premendo sul ContextMenu
        /// </summary>
        private void GridContextMenu_ItemClick(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            RadMenuItem _item = e.OriginalSource as RadMenuItem;
            ElabTIListItem _selection = (ElabTIListItem)SelectedItem;

            switch (_item.Tag as string)
            {
                case "Best":
                    ViewModel.SetBest(((ElabTIListItem)SelectedItem).ID);
                    break;
                case "Good":
                    ViewModel.SetGood(((ElabTIListItem)SelectedItem).ID);
                    break;
                case "Ignore":
                    ViewModel.SetIgnore(((ElabTIListItem)SelectedItem).ID);
                    break;
                case "Noise":
                    ViewModel.SetNoise(((ElabTIListItem)SelectedItem).ID);
                    break;
                case "HammerDist":
                    ViewModel.SetHammerDist(((ElabTIListItem)SelectedItem).ID);
                    break;
                case "SensorDist":
                    // Sensor distance is set for all strikes at once and does not use the clicked
                    // row.
                    ViewModel.EditSensorsDistanceForAll();
                    break;
                case "ZRef":
                    ViewModel.SetZRef(((ElabTIListItem)SelectedItem).ID);
                    break;
                case "Elaboration":
                    ViewModel.SetModify(((ElabTIListItem)SelectedItem).ID);
                    break;
            }
        }
        # endregion

        #region handle keyboard events on RowDetails grids
        /// <summary>
        /// Forza la selezione di un'altra riga, sfruttando le frecce direzionali;
        /// con Invio apre la finestra "Effettua Elaborazione"
        /// </summary>
        private void StrikesGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (sender.GetType() == typeof(RadGridView))
            {
                RadGridView grid = (RadGridView)sender;

                switch (e.Key)
                {
                    case Key.Return:
                        // Non fa nulla se il colpo vale 'n' o 'i'
                        if (grid.SelectedItem != null && grid.SelectedItem.GetType() == typeof(ElabTIListItem))
                        {
                            string selection = ((ElabTIListItem)grid.SelectedItem).Selection;
                            // Enter follows the same 'n'/'i' rule. The key is always marked
                            // handled, so the grid's own Enter behaviour never runs.
                            if (selection != "n" && selection != "i")
                                this.ViewModel.SetModify(((ElabTIListItem)grid.SelectedItem).ID);
                        }
                        e.Handled = true;
                        break;
                    case Key.Up:
                        // Se siamo nella parte alta della griglia
                        if (grid.Items.CurrentPosition == 0)
                        {
                            // Se siamo in altre righe nella griglia principale
                            GridViewRow parent = grid.ParentRow;
                            GridViewDataControl parentGrid = parent.GridViewDataControl;

                            if (parentGrid.Items.CurrentPosition > 0)
                            {
                                // The flag must be set before the parent selection changes.
                                // Selecting another parent row loads its details, and that path
                                // reaches StrikesGrid_SelectRow, which reads and clears the flag.
                                up = true;
                                object item = parentGrid.Items[parentGrid.Items.CurrentPosition - 1];
                                parentGrid.SelectedItem = item;
                            }
                        }
                        break;
                    case Key.Down:
                        // Se siamo nella parte bassa della griglia
                        if (grid.Items.CurrentPosition == grid.Items.Count - 1)
                        {
                            // Se siamo nella parte bassa della griglia principale
                            GridViewRow parent = grid.ParentRow;
                            GridViewDataControl parentGrid = parent.GridViewDataControl;

                            if (parentGrid.Items.CurrentPosition < parentGrid.Items.Count - 1)
                            {
                                // Same ordering as for up: down must be true before the parent
                                // selection moves.
                                down = true;
                                object item = parentGrid.Items[parentGrid.Items.CurrentPosition + 1];
                                parentGrid.SelectedItem = item;
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// la doppia selezione apre la finestra "Effettua Elaborazione" 
        /// secondo queste regole:
        /// - non fa nulla se vale 'i' Ignora
        /// - non fa nulla se vale 'n' Eliminata
        /// - apre la finestra di elaborazione altrimenti
        /// </summary>
        private void StrikesGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // NB: devo trovare la TextBox che contiene il testo rappresentante il colpo nella griglia
            // perchè il DataContext propagato dal template non è il colpo selezionato nella griglia
            // ma bensì è l'item dell'ItemsSource
            if (e.OriginalSource.GetType() == typeof(System.Windows.Controls.TextBlock))
            {
                TextBlock txt = (TextBlock)e.OriginalSource;
                if (txt.DataContext.GetType() == typeof(ElabTIListItem))
                {
                    ElabTIListItem item = (ElabTIListItem)txt.DataContext;
                    string elabType = item.Selection;
                    // Strikes marked 'n' or 'i' are not opened for processing, matching the Enter
                    // key and the context menu.
                    if ((elabType != "n") && (elabType != "i"))
                        this.ViewModel.SetModify(item.ID);
                }
            }
        }

        /// <summary>
        /// Memorizza la profondita' della riga di cui si caricano i dettagli
        /// </summary>
        private void ElabGrid_LoadingRowDetails(object sender, GridViewRowDetailsEventArgs e)
        {
            // The depth stored here is what RefreshGrid later scrolls back to when the message
            // carries no depth.
            MainGridCurrentDepth = ((ElabTIMainListItem)((Telerik.Windows.Controls.RadRowItem)e.Row).Item).ZRef;
        }

        /// <summary>
        /// Quando i dettagli di una riga diventano visibili, seleziona la riga della sotto-griglia
        /// </summary>
        private void ElabGrid_RowDetailsVisibilityChanged(object sender, GridViewRowDetailsEventArgs e)
        {
            if (e.Visibility == Visibility.Visible)
            {
                // The details element is passed as a data control; any other element type becomes
                // null and is skipped by the null check.
                StrikesGrid_SelectRow(e.DetailsElement as GridViewDataControl);
            }
        }

        /// <summary>
        /// Seleziona la riga selezionata della sotto-griglia
        /// </summary>
        private void DetailsGrid_DataLoaded(object sender, EventArgs e)
        {
            RadGridView grid = sender as RadGridView;

            // With no current item, the grid takes the collection view's current item, so the
            // selection below has a row to start from.
            if (grid.CurrentItem == null)
                grid.CurrentItem = grid.Items.CurrentItem;

            StrikesGrid_SelectRow(grid);
        }

        /// <summary>
        /// Seleziona una riga della griglia, sfruttando il CurrentItem, per dare il focus alla griglia
        /// </summary>
        private void StrikesGrid_SelectRow(GridViewDataControl grid)
        {
            if (grid != null && grid.Items.Count > 0)
            {
                // The up and down flags are consumed once here and then reset. Without the reset,
                // every later detail load would repeat the keyboard move. The two command
                // sequences differ only by MoveTop, which down adds.
                if (up)
                {
                    grid.PendingCommands.Clear();
                    grid.PendingCommands.Add(RadGridViewCommands.MoveEnd);
                    grid.PendingCommands.Add(RadGridViewCommands.MoveFirst);
                    grid.PendingCommands.Add(RadGridViewCommands.SelectCurrentUnit);
                    grid.ExecutePendingCommand();

                    up = false;
                    return;
                }

                if (down)
                {
                    grid.PendingCommands.Clear();
                    grid.PendingCommands.Add(RadGridViewCommands.MoveEnd);
                    grid.PendingCommands.Add(RadGridViewCommands.MoveFirst);
                    grid.PendingCommands.Add(RadGridViewCommands.MoveTop);
                    grid.PendingCommands.Add(RadGridViewCommands.SelectCurrentUnit);
                    grid.ExecutePendingCommand();

                    down = false;
                    return;
                }

                // Al caricamento del DetailTable cerco di selezionare la riga del ViewModel.CurrentRow
                if (grid.SelectedItem == null && this.ViewModel.CurrentRow != null)
                {
                    foreach (var item in grid.Items)
                    {
                        if ((item as ElabTIListItem).ID == this.ViewModel.CurrentRow.ID)
                        {
                            grid.SelectedItem = item;
                            this.ViewModel.DisplayRow(item as ElabTIListItem);
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Azione da compiere su come viene formattato il testo del ToolTip del Trackball
        /// </summary>
        private void TrackInfoUpdated(object sender, TrackBallInfoEventArgs e)
        {
            int count = 0;

            // Formattato del tooltip della coordinata X
            double currentTime = 0;

            // Only the first data point sets the time used for the window and the tooltip text;
            // later points just advance the counter.
            foreach (var info in e.Context.DataPointInfos)
            {
                ScatterDataPoint point = (ScatterDataPoint)info.DataPoint;

                if (count == 0)
                {
                    currentTime = point.XValue;
                    info.DisplayContent = string.Format("{0}: {1:f2}", Sdmt.Properties.Testi.Tempo, point.XValue);
                }

                count++;
            }

            // Se ci sono altri dati sulla coordinata X, li elimina e si limita al primo.
            if (e.Context.DataPointInfos.Count > 1)
                e.Context.DataPointInfos.RemoveRange(1, e.Context.DataPointInfos.Count - 1);

            // A null reference anywhere in the block drops that tick's window update without an
            // error. This also covers a missing ViewModel.
            try
            {
                if (ViewModel.ShowWindowing)
                {
                    if (Mouse.RightButton == MouseButtonState.Pressed && ViewModel.IsEnable)
                    {
                        // These two values are written on every right-drag tick, before the bounds
                        // change, so the cut parameters are always read under this window type.
                        ViewModel.CutWindowType = 2;
                        ViewModel.RephaseType = 0;

                        // Se il CTRL e' premuto, modifica uno dei due estremi di zCut con dove cade il cursore
                        if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                        {
                            // Ctrl with the right button moves one end of the cut window to the
                            // cursor time. A time outside the window extends the nearer bound; a
                            // time inside moves whichever bound is closer. With min 10 and max 20,
                            // a cursor at 12 sets min to 12 and one at 18 sets max to 18. At 15
                            // the distances tie (5 and 5), so the strict "<" sends it to max.
                            if (!ViewModel.CutParamMin.HasValue || currentTime <= ViewModel.CutParamMin)
                                ViewModel.CutParamMin = currentTime;
                            else if (!ViewModel.CutParamMax.HasValue || currentTime >= ViewModel.CutParamMax)
                                ViewModel.CutParamMax = currentTime;
                            else if (Math.Abs(currentTime - ViewModel.CutParamMin.Value) < Math.Abs(ViewModel.CutParamMax.Value - currentTime))
                                ViewModel.CutParamMin = currentTime;
                            else
                                ViewModel.CutParamMax = currentTime;
                        }
                        // Se il CTRL non e' premuto, allarga in modo dinamico gli estremi di zCut seguendo il cursore
                        else
                        {
                            // The first tick of a plain right-button drag collapses the window to
                            // the cursor (min = max = time). Later ticks grow it toward the
                            // cursor: with min 10, a time of 14 sets max to 14 and a time of 8
                            // sets min to 8. DynamicRange stays true until a tick arrives with the
                            // button released.
                            if (!DynamicRange)
                            {
                                ViewModel.CutParamMin = currentTime;
                                ViewModel.CutParamMax = currentTime;
                                DynamicRange = true;
                            }
                            else
                            {
                                if (currentTime > ViewModel.CutParamMin)
                                    ViewModel.CutParamMax = currentTime;
                                else
                                    ViewModel.CutParamMin = currentTime;
                            }
                        }
                    }
                    else
                    {
                        // Releasing the right button ends the drag, so the next right-button press
                        // starts a fresh window.
                        DynamicRange = false;

                        // Left Shift moves only the lower bound and Right Shift only the upper
                        // bound. The strict comparisons keep min below max, so the window can
                        // never invert.
                        if (Keyboard.IsKeyDown(Key.LeftShift))
                        {
                            if (currentTime < ViewModel.CutParamMax)
                                ViewModel.CutParamMin = currentTime;
                        }

                        if (Keyboard.IsKeyDown(Key.RightShift))
                        {
                            if (currentTime > ViewModel.CutParamMin)
                                ViewModel.CutParamMax = currentTime;
                        }
                    }
                }
            }
            catch (NullReferenceException)
            {
            }
        }

        /// <summary>
        /// - Gestisce lo zoom della X solidale su entrambi i grafici
        /// - Con lo scroll aumenta/diminuisce SIA lo zoom della X
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ZoomChanged(object sender, ChartZoomChangedEventArgs e)
        {
            if (sender.GetType() == typeof(RadCartesianChart))
            {
                DependencyObject parentElement = VisualTreeHelper.GetParent((RadCartesianChart)sender);
                // The walk up the visual tree stops only at a Grid named "GraphGrid", so each
                // chart must sit inside one. Both linked charts are found under that Grid.
                while (parentElement.GetType() != typeof(Grid) || ((Grid)parentElement).Name != "GraphGrid")
                {
                    parentElement = VisualTreeHelper.GetParent(parentElement);
                }

                // Se e' cambiata la X mi sincronizzo su tutti e due i grafici
                if (e.NewZoom.Width != e.PreviousZoom.Width)
                {
                    foreach (var chart in parentElement.FindVisualChildren<RadCartesianChart>())
                    {
                        Size size = new Size(e.NewZoom.Width, chart.Zoom.Height);
                        chart.Zoom = size;
                    }
                }
            }
        }

        /// <summary>
        /// Gestisce il PanOffset
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PanOffsetChanged(object sender, ChartPanOffsetChangedEventArgs e)
        {
            if (sender.GetType() == typeof(RadCartesianChart))
            {
                DependencyObject parentElement = VisualTreeHelper.GetParent((RadCartesianChart)sender);
                while (parentElement.GetType() != typeof(Grid) || ((Grid)parentElement).Name != "GraphGrid")
                {
                    parentElement = VisualTreeHelper.GetParent(parentElement);
                }

                // Only the horizontal pan offset is shared, mirroring the zoom: each chart keeps
                // its own vertical offset.
                if (e.NewPanOffset.X != e.PreviousPanOffset.X)
                {
                    foreach (var chart in parentElement.FindVisualChildren<RadCartesianChart>())
                    {
                        Point offset = new Point(e.NewPanOffset.X, chart.PanOffset.Y);
                        chart.PanOffset = offset;
                    }
                }
            }
        }

        /// <summary>
        /// Al doppio click, ripristina lo zoom originale
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RadCartesianChart_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (sender.GetType() == typeof(RadCartesianChart))
            {
                RadCartesianChart chart = (RadCartesianChart)sender;
                if (chart != null)
                {
                    // A zoom range of 0 to 1 spans the whole horizontal axis, which undoes any
                    // zoom.
                    chart.HorizontalZoomRangeStart = 0;
                    chart.HorizontalZoomRangeEnd = 1;
                }
            }
        }
        #endregion

        #region other methods

        private Sdmt.ViewModel.VpElabViewModel ViewModel => this.DataContext as Sdmt.ViewModel.VpElabViewModel;

        bool DynamicRange = false;
        bool up = false;
        bool down = false;
        #endregion
    }
}
