using GalaSoft.MvvmLight.Messaging;
using Microsoft.Win32;
using Sdmt.BusinessObjects;
using Sdmt.Classes;
using Sdmt.Model;
using Sdmt.MessengerClass;
using Sdmt.View.Charts;
using Sdmt.ViewModel;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ChartView;
using Point = System.Windows.Point;

namespace Sdmt.View
{
    public partial class VpPiElabView : UserControl
    {
        /// <summary>
        /// Null whenever the DataContext is not a VpPiElabViewModel; AggiornaDati and
        /// CreoGraficoPilaSismo return early in that case, but the click handlers dereference it
        /// directly.
        /// </summary>
        private VpPiElabViewModel ViewModel => DataContext as VpPiElabViewModel;
        /// <summary>
        /// Working copies of each sensor's trace status; they are replaced when a clean sensor is
        /// reloaded, edited in place by status messages, and passed as they stand to
        /// SaveAllChanges.
        /// </summary>
        List<StatusSismo> statusListUpper = new List<StatusSismo>();
        List<StatusSismo> statusListLower = new List<StatusSismo>();
        /// <summary>
        /// Working copies of each sensor's marker times, kept and replaced under the same rules as
        /// the status lists.
        /// </summary>
        List<MarkerTimeSismo> markerTimeListUpper = new List<MarkerTimeSismo>();
        List<MarkerTimeSismo> markerTimeListLower = new List<MarkerTimeSismo>();
        /// <summary>
        /// IsDirtyUp and IsDirtyLow are set by any edit message for that sensor and cleared only by
        /// Undo or Filter; IsDirty is just the flag of the sensor being redrawn in AggiornaDati.
        /// </summary>
        bool IsDirty = false, IsDirtyUp = false, IsDirtyLow = false;
        double TimeShift = 1.000;
        double MaxHAxis=0.0;
        private static IDataService _dataService;
        readonly bool debug = false;
        private DispatcherPriority EmptyDelegate;
        /// <summary>
        /// Written only by CreoGraficoPilaSismo from ScalaOrizzontale, and read by both ruler
        /// SizeChanged handlers, so the rulers use the time span of the most recent waterfall build
        /// for either sensor.
        /// </summary>
        private double SeismLenght;

        public VpPiElabView()
        {
            InitializeComponent();

            // The wait cursor set here stays until the Loaded handler has finished its first
            // redraw of both sensors.
            Mouse.OverrideCursor = Cursors.Wait;
            // Status, marker and axis messages are registered here, before the control is loaded;
            // Unloaded removes only the page-change registration, so these stay registered across
            // unload in this class.
            OnChangeData();
            Log.W(0, "Inizializzo VpElabView", "VpElabView.cs");




            Loaded += VpPiElabView_Loaded;
            Unloaded += VpPiElabView_Unloaded;
            SizeChanged += VpPiElabView_SizeChanged;
            // Rulers are rebuilt when their own panels resize, not when the charts change.
            Scale.SizeChanged += Scala_SizeChanged;
            LowerScale.SizeChanged += LowerScale_SizeChanged;
        }

        /// <summary>
        /// Pairs with the registration in the Loaded handler, so page changes reach the view only
        /// while it is loaded; the chart cache reset uses false, as after a save.
        /// </summary>
        private void VpPiElabView_Unloaded(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Unregister<ChangePageMessage>(this);
            Box.ResetChartCache(false);

        }

        private void VpPiElabView_Loaded(object sender, RoutedEventArgs e)
        {
            // License verification runs before any data is read or drawn.
            MainViewModel.LicenseVerify();
            Mouse.OverrideCursor = Mouse.OverrideCursor;
            
            // Each call reloads the samples for its own sensor, so the two sensors are drawn by
            // independent passes.
            AggiornaDati("u");
            AggiornaDati("l");

           

            Mouse.OverrideCursor = null;
            // Registered after the first redraw, so page-change messages sent before this point
            // are not received by this view.
            Messenger.Default.Register<ChangePageMessage>(this, (action) =>
            {
                Riaggiorna(action);
            });
        }

        private void Riaggiorna(ChangePageMessage action)
        {
            // Only page-change content P or S triggers a redraw; any other content is ignored.
            if (action.Content == "P" || action.Content == "S")
            {
                // The half-second delay runs off the UI thread, and the continuation is scheduled
                // on the synchronization context current when the message is handled, so when the
                // message is sent from the UI thread the redraw touches controls on that thread.
                Task.Delay(500).ContinueWith(t =>
                {
                    Mouse.OverrideCursor = Mouse.OverrideCursor;
                    // WaveType is set before both redraws because AggiornaDati passes it to every
                    // storage read and to every graph it builds; switching to S makes the redraws
                    // read the Vs PI settings.
                    this.ViewModel.WaveType = action.Content;
                    AggiornaDati("u");
                    AggiornaDati("l");
                    Mouse.OverrideCursor = null;
               }, TaskScheduler.FromCurrentSynchronizationContext());
               
            }
        }

        private void OnChangeData()
        {
            // A status message changes one trace's status and redraws that sensor at once.
            Messenger.Default.Register<StatusSismogrammi>(this, (action) =>
            {
                AggiornaStatusList(action);
            });

            // A marker message only updates the stored marker time; no redraw follows.
            Messenger.Default.Register<MarkerTime>(this, (MarkerTime) =>
            {
                AggiornaMarkerTimeList(MarkerTime);

            });

            Messenger.Default.Register<HorizontalAxis>(this, (actionX) =>
            {
                AggiornaScalaX(actionX.Max);
            });
        }

        private void AggiornaScalaX(double max)
        {
            MaxHAxis = max;
            Log.W(0, "AggiornaScalaX - valore " + max, "AggiornaScalaX");
        }

        /// <summary>
        /// Finds the trace by Zref in the sensor's marker list; any wave type other than "u" goes
        /// to the lower list. An unknown Zref returns before the dirty flag or the buttons change.
        /// </summary>
        private void AggiornaMarkerTimeList(MarkerTime item)
        {
            try
            {
                // Seleziono la riga su cui ho messo il tag
              
                    if (item.WaveType == "u")
                    {
                        // Seleziono l sismogramma su cui ho messo il tag
                        MarkerTimeSismo itemSel = markerTimeListUpper.Find(x => x.Zref == item.Zref);
                        Log.W(0, "AggiornaMarkerTimeList Upper - valore " + itemSel?.MarkerTime, "AggiornaMarkerTimeList");
                        if (itemSel == null) { return; }
                        // Tm is divided by 1000 before storing, so a message with Tm 1250 stores
                        // 1.25. The found item is edited in place, inside the same list object
                        // that Save_Click later passes to SaveAllChanges.
                        itemSel.MarkerTime = item.Tm / 1000.0;
                        // While this flag is true, AggiornaDati keeps the in-memory lists for this
                        // sensor instead of rereading storage, so the edit survives later redraws
                        // until Save, Undo or Filter.
                        IsDirtyUp = true;
                        Save.IsEnabled = true;
                        Undo.IsEnabled = true;
                    }
                    else
                    {
                        // Seleziono l sismogramma su cui ho messo il tag
                        MarkerTimeSismo itemSel = markerTimeListLower.Find(x => x.Zref == item.Zref); ;
                        Log.W(0, "AggiornaMarkerTimeList Lower - valore " + itemSel?.MarkerTime, "AggiornaMarkerTimeList");
                        if (itemSel == null) { return; }
                        itemSel.MarkerTime = item.Tm / 1000.0;
                        IsDirtyLow = true;
                        SaveLow.IsEnabled = true;
                        UndoLow.IsEnabled = true;
                    }
               
            }
            catch (Exception err) { Log.W(112, "Exception in AggiornaMarkerTimeList: " + err.Message, "VpPiElabView.xaml.cs"); }
        }

        /// <summary>
        /// Same lookup as the marker handler but keyed on obj.waveType; unlike a marker edit, a
        /// status edit redraws the sensor.
        /// </summary>
        private void AggiornaStatusList(StatusSismogrammi obj)
        {
            try
            {
                // Seleziono la riga su cui ho messo il tag
                StatusSismo itemSel;
                if (obj.waveType == "u")
                {
                    // Seleziono l sismogramma su cui ho messo il tag
                    itemSel = statusListUpper.Find(x => x.Zref == obj.Zref);
                    Log.W(0, "Aggiorna Status List Upper - valore " + itemSel?.Status, "AggiornaStatusList");
                    if (itemSel == null) { return; }
                    itemSel.Status = obj.Status;
                    // The dirty flag is set before AggiornaDati runs, so the redraw keeps the
                    // in-memory lists and shows the new status; with the flag unset the redraw
                    // would reread storage and lose the edit.
                    IsDirtyUp = true;
                    Save.IsEnabled = true;
                    Undo.IsEnabled = true;
                    AggiornaDati("u");
                }
                else
                {
                    // Seleziono l sismogramma su cui ho messo il tag
                    itemSel = statusListLower.Find(x => x.Zref == obj.Zref);
                    Log.W(0, "Aggiorna Status List Lower - valore " + itemSel?.Status, "AggiornaStatusList");
                    if (itemSel == null) { return; }
                    itemSel.Status = obj.Status;
                    IsDirtyLow = true;
                    SaveLow.IsEnabled = true;
                    UndoLow.IsEnabled = true;
                    AggiornaDati("l");
                }
         
            }
            catch (Exception err) { Log.W(143, "Exception in AggiornaStatusList: " + err.Message, "AggiornaStatusList - VpElabView.xaml.cs"); }
        }

        private void UpperGrid_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            
        }

        /// <summary>
        /// Redraws one sensor ("u" upper, anything else lower) for the current wave type: samples,
        /// status and marker lists, per-depth graphs and results table. Any exception is logged and
        /// not rethrown.
        /// </summary>
        private void AggiornaDati(string sensorType)
        {
            try
            {
                var viewModel = this.ViewModel;
                if (viewModel == null) { return; }
                // Clearing ListaCampioni first lets the loop detect a fresh load: LoadTest is
                // called until it sets the list, up to 1000 times, so a list left from the other
                // sensor is never taken for this one.
                this.ViewModel.ListaCampioni = null;
                int i;
                for (i= 0; viewModel.ListaCampioni == null && i < 1000; i++)
                {   
                    viewModel.LoadTest(sensorType);
                }
                // A missing or empty sample list hides the processing label and leaves this
                // sensor's existing graphs and table as they were.
                if (this.ViewModel.ListaCampioni == null || this.ViewModel.ListaCampioni.listaCampioni.Count == 0)
                {
                    Log.W(0, "ListaCampioni vuota !!!", "AggiornaDati");
                    this.LabelProcessing.Visibility = Visibility.Collapsed;
                    return;
                } 
                Log.W(0, "Caricato Test", "AggiornaDati");

                // When this sensor has no unsaved edits, the lists of each sensor without unsaved
                // edits are reloaded from storage for the current wave type. When it does have
                // edits, the in-memory lists are kept so the redraw shows them.
                IsDirty = (sensorType == "u") ? IsDirtyUp : IsDirtyLow;
                if (IsDirty == false)
                {
                    Log.W(0, "Recupero status e marker time", "AggiornaDati");
                    if (!IsDirtyUp)
                    {
                        statusListUpper = PseudoInterval.GetStatus(this.ViewModel.MainViewModel, "u", null, this.ViewModel.WaveType);
                        markerTimeListUpper = PseudoInterval.GetMarkerTime(this.ViewModel.MainViewModel, "u", null, this.ViewModel.WaveType);
                    }
                    if (!IsDirtyLow)
                    {
                        statusListLower = PseudoInterval.GetStatus(this.ViewModel.MainViewModel, "l", null, this.ViewModel.WaveType);
                        markerTimeListLower = PseudoInterval.GetMarkerTime(this.ViewModel.MainViewModel, "l", null, this.ViewModel.WaveType);
                    }
                }
                // These alias the fields; OrderBy plus ToList below makes a new list holding the
                // same item objects, so later in-place edits through the fields still reach the
                // items the graphs were given.
                var statusList = (sensorType == "u") ? statusListUpper : statusListLower;
                var markerTime = (sensorType == "u") ? markerTimeListUpper : markerTimeListLower;
                // Graphs get the samples in Zsensor order, unfiltered; only the table gets
                // processedList, which ApplyStatus builds from these samples and the status list
                // sorted by Zref.
                var list = viewModel.ListaCampioni.listaCampioni.OrderBy(x => x.Zsensor).ToList();

                statusList = statusList.OrderBy(x => x.Zref).ToList();
                Log.W(0, "Applico status ai campioni", "AggiornaDati");
                List<Campioni> processedList = PseudoInterval.ApplyStatus(list, statusList);

                int final_id = 1;
                Log.W(1, "Caricato Pi.dat", "AggiornaDati");
                // PI settings come from the P file for wave type P and from the Vs variant for any
                // other wave type.
                List<PseudoIntervalProcessing> pi = (this.ViewModel.WaveType == "P") ? PseudoInterval.GetPIElab(this.ViewModel.MainViewModel) : PseudoInterval.GetPIElabVs(this.ViewModel.MainViewModel);

                // Only this sensor's grid and table are cleared, so the other sensor's view stays
                // as last drawn.
                if (sensorType == "u")
                {
                    UpperGrid.Children.Clear();
                    UpperGrid.RowDefinitions.Clear();
                    tabellaUpper.Children.Clear();
                }
                else
                {
                    LowerGrid.Children.Clear();
                    LowerGrid.RowDefinitions.Clear();
                    tabellaLower.Children.Clear();
                }
                int minHeight = 0;
                var sismogrammi = ReportDataSource.LoadVxAcquire(this.ViewModel.WaveType, false);
                // One time maximum is computed per redraw and shared by every graph of the sensor,
                // so their time axes match; it is 0 when no trace qualifies or the computation
                // fails.
                var hmax = ScalaOrizzontale(pi, sensorType, statusList, sismogrammi);
                foreach (var l in list)
                {
                    // Each sample's id is overwritten with its 1-based position in Zsensor order;
                    // samples at Zsensor 5, 2 and 9 get ids 2, 1 and 3.
                    l.id = final_id;                
                    if (sensorType == "u")
                    {  
                        Log.W(final_id, "Istanzio VxPIGraphs per Upper", "AggiornaDati");
                        VxPIGraphs sismogramma = new VxPIGraphs(l, sensorType, statusList, 
                            markerTime, this.ViewModel.WaveType, minHeight, hmax);
                        sismogramma.Tag = final_id;
                        // The row is added before the child, so RowDefinitions.Count - 1 is the
                        // index of the row just created.
                        UpperGrid.RowDefinitions.Add(new RowDefinition { });
                        UpperGrid.Children.Add(sismogramma);
                        Grid.SetRow(sismogramma,UpperGrid.RowDefinitions.Count - 1);
                    }
                    else
                    {
                        Log.W(final_id, "Istanzio VxPIGraphs per Lower", "AggiornaDati");
                        VxPIGraphs sismogramma = new VxPIGraphs(l, sensorType, statusList,
                            markerTime, this.ViewModel.WaveType, minHeight, hmax);
                        sismogramma.Tag = final_id;
                        LowerGrid.RowDefinitions.Add(new RowDefinition { });
                        LowerGrid.Children.Add(sismogramma);
                        Grid.SetRow(sismogramma, LowerGrid.RowDefinitions.Count - 1);
                    }
                    final_id++;
                }
                Log.W(0, "Istanzio TabellaStackView per Upper", "AggiornaDati");
                var tester = new TabellaStackView(processedList, viewModel.MainViewModel,
                    sensorType, ViewModel.WaveType, markerTime);

                if (sensorType == "u")          
                    tabellaUpper.Children.Add(tester);
                else    
                    tabellaLower.Children.Add(tester);
                // Reached only when the redraw completes; the empty-list path hides the label
                // without showing the tab control, and an exception leaves both unchanged.
                this.LabelProcessing.Visibility = Visibility.Collapsed;
                this.PiTabControl.Visibility = Visibility.Visible;
            } catch (Exception e) {
                Log.W(250, "Exception in Aggiorna dati " + e.Message, "VpElabView.xaml.cs");

            }
        }

        /// <summary>
        /// Returns the latest end time among a sensor's usable traces, for use as the time-axis
        /// maximum: pi[0] holds the upper sensor and pi[1] the lower. Only depths with Status 0 are
        /// scanned, and in them only traces both selected and selectable whose acquisition has
        /// TriggerType 1 and both Samples and SampleTime set.
        /// </summary>
        internal static double ScalaOrizzontale(List<PseudoIntervalProcessing> pi, string sensorType, List<StatusSismo> statusList, List<SeismicData> sismogrammi)
        {
            var listaDelay = new List<double>();
            double hmax = 0;
            // pi is indexed outside the try, so a list too short for the index throws to the
            // caller instead of returning 0.
            var s = sensorType == "u" ? pi[0] : pi[1];
            try
            {
                foreach (var l1 in s.ListZData)
                {
                    if (l1.Status == 0)
                        foreach (var l2 in l1.SeismList)
                        {
                            // Se c è il tg selected il campo sarà true
                            if (l2.Select && l2.Selectable)
                            {
                                // A trace whose IdFile matches no acquisition leaves z null and
                                // the next read throws; the catch then returns 0 for the whole
                                // sensor, not the maximum of the traces seen so far.
                                var z = sismogrammi.Where(x => x.ID == l2.IdFile).FirstOrDefault();
                                if (z.TriggerType == 1)
                                {
                                    var extTrig = z.ExternalTrigger.Delay;
                                    if (z.SampleTime != null && z.Samples != null)
                                    {
                                        //tempo nel file sempre in ms
                                        double hMax = extTrig + z.Samples.Value * z.SampleTime.Value / 1000.0;
                                        listaDelay.Add(hMax);
                                    }
                                }
                            }
                        }
                }
                // With no qualifying trace the list is empty, Max throws, and the catch leaves
                // hmax at 0.
                hmax = listaDelay.Max();
            } catch (Exception e) { Log.W(0, "Errore in ScalaOrizzontale: " + e.Message, "VpElabView.xaml.cs"); }
            return hmax;
        }

        private void LowerGrid_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Saves only the upper sensor's in-memory marker and status lists. IsDirtyUp is not
        /// cleared, so later redraws keep using these lists rather than rereading storage; the
        /// buttons stay disabled until the next edit.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (PseudoInterval.SaveAllChanges(markerTimeListUpper, statusListUpper, "u", this.ViewModel.MainViewModel, this.ViewModel.WaveType))
            {
                Log.W(0, "Salvati i dati Pseudo Interval Processing", "Save_Click");
               
                MessageBox.Show("Saved Data!", "SDMT Pro", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                Save.IsEnabled = false;
                Undo.IsEnabled = false;
                this.ViewModel.MainViewModel.SetDirtyBit(true);
                Box.ResetChartCache(false);
            }
            else
            {
                Log.W(0, "Errore salvataggio  dati Pseudo Interval Processing", "Save_Click");
                MessageBox.Show("There was an error. Please try again", "SDMT Pro", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The chart cache is reset with true before the question is asked, so the reset happens
        /// even when the user answers No.
        /// </summary>
        private void Undo_Click(object sender, RoutedEventArgs e)
        {
            Box.ResetChartCache(true);
            if (MessageBox.Show("Are you sure? \n\nYou will lose all the changes", "SDMT Pro", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // The flag is cleared before AggiornaDati so the redraw rereads the upper lists
                // from storage and drops the edits; with the flag still set the edited lists would
                // simply be drawn again.
                IsDirtyUp = false;
                AggiornaDati("u");
                Save.IsEnabled = false;
                Undo.IsEnabled = false;
                this.ViewModel.MainViewModel.SetDirtyBit(true);
                Box.ResetChartCache(false);
            }
        }

        /// <summary>
        /// Opens the filter dialog from the upper sensor's page, preloaded with both sensors'
        /// stored filter code, cut frequency and enabled flag; on OK both sensors' settings are
        /// written to PI.dat and the upper sensor is redrawn. The PI list here is read by the
        /// current test's folder name, while FilterLow_Click reads it through the main view model.
        /// </summary>
        private void Filter_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Test test = ReportDataSource.CurrentTest;
                List<PseudoIntervalProcessing> pi = (ViewModel.WaveType == "P") ? PseudoInterval.GetPIElab(null, test.FolderName) : PseudoInterval.GetPIElabVs(null, test.FolderName);

                WinFilterFields wff = new WinFilterFields();
                ApplicationOptions options = new ApplicationOptions();
                wff.WaveType = ViewModel.WaveType;
                wff.IntervalType = "pi";
                int filterUpperSelect = pi[0].PIFilter.FilterCode;
                int filterLowerSelect = pi[1].PIFilter.FilterCode;
                int fcUpper = (int)pi[0].PIFilter.CutFrequency;
                int fcLower = (int)pi[1].PIFilter.CutFrequency;
                bool isEnabledLowerFilter = pi[1].PIFilter.Enabled;
                bool isEnabledUpperFilter = pi[0].PIFilter.Enabled;

                wff.FilterUpperSelect = filterUpperSelect;
                wff.FilterLowerSelect = filterLowerSelect;
                wff.FcUpperSensor = fcUpper;
                wff.FcLowerSensor = fcLower;
                wff.IsEnabledLowerSensorFilter = isEnabledLowerFilter;
                wff.IsUpperEnabled = true;
                wff.Sensor = "u";
                // A stored filter code of 6 disables that sensor's section of the dialog.
                if (filterUpperSelect == 6)
                {
                    wff.IsEnabledUpperSensorFilter = false;
                    wff.IsUpperEnabled = false;
                }
                wff.IsEnabledUpperSensorFilter = isEnabledUpperFilter;
                wff.IsLowerEnabled = true;
                if (filterLowerSelect == 6)
                {
                    wff.IsEnabledLowerSensorFilter = false;
                    wff.IsLowerEnabled = false;
                }

                SetWaveFilter win = new SetWaveFilter(wff);
                // ShowDialog returns true only when the dialog is accepted; any other result
                // leaves the stored filters and the view untouched.
                if ((bool)win.ShowDialog())
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    filterUpperSelect = wff.FilterUpperSelect;
                    fcUpper = wff.FcUpperSensor;
                    isEnabledUpperFilter = wff.IsEnabledUpperSensorFilter;

                    filterLowerSelect = wff.FilterLowerSelect;
                    fcLower = wff.FcLowerSensor;
                    isEnabledLowerFilter = wff.IsEnabledLowerSensorFilter;

                    // SaveFilter writes the dialog's values for both sensors, not only the upper
                    // one.
                    SaveFilter(wff);

                    // Clearing IsDirtyUp before the redraw makes it reread the upper lists from
                    // storage, so unsaved upper edits are dropped when a filter is applied.
                    IsDirtyUp = false;
                    AggiornaDati("u");
                    Mouse.OverrideCursor = null;
                }
            }
            catch (Exception ex)
            {
                Log.W($"Errore in Filter_Click: {ex.Message}\n{ex.StackTrace}");
            }
        }


        /// <summary>
        /// Writes the dialog's filter settings for both sensors into the wave type's PI.dat,
        /// replacing the file. The PI list is reread first with the second argument true, and all
        /// other fields are written back as read.
        /// </summary>
        private void SaveFilter(WinFilterFields wff)
        {
            Log.WriteLog("FILTER SAVING ------", "VpPIElabView.SaveFilter", "Inizio scrittura PI.dat");
            Test test = ViewModel.MainViewModel.CurrentTest;
            List<PseudoIntervalProcessing> pi = (ViewModel.WaveType == "P") ? PseudoInterval.GetPIElab(ViewModel.MainViewModel, true) : PseudoInterval.GetPIElabVs(ViewModel.MainViewModel, true);
            pi[0].PIFilter.FilterCode = wff.FilterUpperSelect;
            pi[0].PIFilter.CutFrequency = wff.FcUpperSensor;
            pi[0].PIFilter.Enabled = wff.IsEnabledUpperSensorFilter;

            pi[1].PIFilter.FilterCode = wff.FilterLowerSelect;
            pi[1].PIFilter.CutFrequency = wff.FcLowerSensor;
            pi[1].PIFilter.Enabled = wff.IsEnabledLowerSensorFilter;
            System.Xml.Serialization.XmlSerializer xml = new System.Xml.Serialization.XmlSerializer(typeof(List<PseudoIntervalProcessing>));
            System.Xml.Serialization.XmlSerializerNamespaces ns = new System.Xml.Serialization.XmlSerializerNamespaces();
            // Mapping an empty prefix to an empty namespace stops XmlSerializer from writing its
            // default xsi and xsd namespace declarations on the root element.
            ns.Add("", "");
            string sitefolder = System.IO.Path.Combine(ReportDataSource.SiteFolder, test.FolderName);
            string wave = (ViewModel.WaveType == "P") ? "Vp" : "Vs";
            // For wave type P the file is PI.dat in the Vp folder under the site folder and the
            // test's folder; any other wave type uses the Vs folder.
            string path = System.IO.Path.Combine(sitefolder, wave, string.Format(Constants.CultureIT, "PI.dat"));
            // I/O and serialization errors are only logged, so the calling filter handler still
            // clears the dirty flag and redraws; other exception types reach the caller.
            try
            {
                // Passing false opens the file for overwrite, so the serialized list replaces the
                // previous contents entirely.
                using (var myFile = new System.IO.StreamWriter(path, false))
                {
                    xml.Serialize(myFile, pi, ns);
                }
            }
            catch (System.IO.IOException e)
            {
                Log.WriteLog("FILTER SAVING ------", "VpPIElabView.SaveFilter", "(1) Errore nello scrivere le modifiche in PI.dat - " + e.ToString());
            }
            catch (InvalidOperationException er)
            {
                Log.WriteLog("FILTER SAVING ------", "VpPIElabView.SaveFilter", "(2) Errore nello scrivere le modifiche in PI.dat - " + er.ToString());
            }
            Log.WriteLog("FILTER SAVING ------", "VpPIElabView.SaveFilter", "Fine modifiche in PI.dat vuoto");
        }

        /// <summary>
        /// Lower-sensor counterpart of Save_Click; IsDirtyLow likewise stays true after a
        /// successful save.
        /// </summary>
        private void SaveLow_Click(object sender, RoutedEventArgs e)
        {
            if (PseudoInterval.SaveAllChanges(markerTimeListLower, statusListLower, "l", this.ViewModel.MainViewModel, this.ViewModel.WaveType))
            {
                MessageBox.Show("Saved Data!", "SDMT Pro", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                SaveLow.IsEnabled = false;
                UndoLow.IsEnabled = false;
                this.ViewModel.MainViewModel.SetDirtyBit(true);
                Box.ResetChartCache(false);
            }
            else
            {
                MessageBox.Show("There was an error. Please try again", "SDMT Pro", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Unlike Undo_Click, this resets no chart cache and leaves the main view model's dirty bit
        /// alone.
        /// </summary>
        private void UndoLow_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure? \n\nYou will lose all the changes", "SDMT Pro", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // Cleared before the redraw so the lower lists are reread from storage, discarding
                // the edits.
                IsDirtyLow = false;
                AggiornaDati("l");
                SaveLow.IsEnabled = false;
                UndoLow.IsEnabled = false;
            }
        }

        /// <summary>
        /// Same flow as Filter_Click for the lower sensor, with Sensor set to "l" and the PI list
        /// read through the main view model. It has no try block, so an exception from the read,
        /// the dialog or SaveFilter propagates to the event's caller.
        /// </summary>
        private void FilterLow_Click(object sender, RoutedEventArgs e)
        {
            List<PseudoIntervalProcessing> pi = (ViewModel.WaveType == "P") ? PseudoInterval.GetPIElab(this.ViewModel.MainViewModel) : PseudoInterval.GetPIElabVs(this.ViewModel.MainViewModel);

            WinFilterFields wff = new WinFilterFields();
            ApplicationOptions options = new ApplicationOptions();
            wff.WaveType = ViewModel.WaveType;
            wff.IntervalType = "pi";
            int filterUpperSelect = pi[0].PIFilter.FilterCode;
            int filterLowerSelect = pi[1].PIFilter.FilterCode;
            int fcUpper = (int)pi[0].PIFilter.CutFrequency;
            int fcLower = (int)pi[1].PIFilter.CutFrequency;
            bool isEnabledLowerFilter = pi[1].PIFilter.Enabled;
            bool isEnabledUpperFilter = pi[0].PIFilter.Enabled;

            wff.FilterUpperSelect = filterUpperSelect;
            wff.FilterLowerSelect = filterLowerSelect;
            wff.FcUpperSensor = fcUpper;
            wff.FcLowerSensor = fcLower;
            wff.IsEnabledLowerSensorFilter = isEnabledLowerFilter;
            wff.IsUpperEnabled = true;
            wff.Sensor = "l";
            if (filterUpperSelect == 6)
            {
                wff.IsEnabledUpperSensorFilter = false;
                wff.IsUpperEnabled = false;
            }
            wff.IsEnabledUpperSensorFilter = isEnabledUpperFilter;
            wff.IsLowerEnabled = true;
            if (filterLowerSelect == 6)
            {
                wff.IsEnabledLowerSensorFilter = false;
                wff.IsLowerEnabled = false;
            }

            SetWaveFilter win = new SetWaveFilter(wff);
            if ((bool)win.ShowDialog())
            {
                Mouse.OverrideCursor = Cursors.Wait;
                filterUpperSelect = wff.FilterUpperSelect;
                fcUpper = wff.FcUpperSensor;
                isEnabledUpperFilter = wff.IsEnabledUpperSensorFilter;

                filterLowerSelect = wff.FilterLowerSelect;
                fcLower = wff.FcLowerSensor;
                isEnabledLowerFilter = wff.IsEnabledLowerSensorFilter;

                SaveFilter(wff);
                // Clearing IsDirtyLow makes the redraw drop any unsaved lower edits.
                IsDirtyLow = false;
                AggiornaDati("l");
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Builds a sensor's waterfall when its tab is selected; the two checks are independent, so
        /// both are rebuilt when both waterfall tabs are selected. SelectionChanged is a bubbling
        /// routed event, so selection changes in nested selectors also land here and rebuild while
        /// a waterfall tab is selected.
        /// </summary>
        private void TabControlUpperSensor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
            if (UpperWaterfall != null && UpperWaterfall.IsSelected)
            {
                CreoGraficoPilaSismo(ViewModel.WaveType, "u", 30);
            }
            if (LowerWaterfall != null && LowerWaterfall.IsSelected)
            {
                CreoGraficoPilaSismo(ViewModel.WaveType, "l", 30);
            }
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
          
        }

        /// <summary>
        /// Rebuilds the lower rulers from the first lower waterfall chart's horizontal axis; with
        /// no charts yet the panel is only emptied, sized and shown.
        /// </summary>
        private void LowerScale_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                LowerScale.Children.Clear();
                LowerScale.Height = 30;
                BottomLowerScale.Height = 20;
                LowerScale.Visibility = Visibility.Visible;

                UIElementCollection childControls = WavesGraphGridLower.Children;
                if (childControls != null && childControls.Count > 0)
                {
                    LowerScale.Children.Clear();
                    BottomLowerScale.Children.Clear();
                    // Only the first child is measured, and it is cast to VxPISismogrammi, so
                    // index 0 of the grid must hold such a chart.
                    RadCartesianChart test = ((VxPISismogrammi)childControls[0]).ChartSismogrammi;
                    LinearAxis myAxisUp = (LinearAxis)test.HorizontalAxis;
                    Point startRangeAxisUp = myAxisUp.TranslatePoint(new Point(myAxisUp.ActualVisibleRange.Minimum, 0), test);
                    Point stopRangeAxisUp = myAxisUp.TranslatePoint(new Point(myAxisUp.ActualVisibleRange.Maximum, 0), test);
                    // The visible range's ends are mapped from axis to chart coordinates and then
                    // through ConvertDataToPoint; the X distance between the results is the width
                    // handed to both rulers.
                    Point startDataAxis = test.ConvertDataToPoint(new Telerik.Charting.DataTuple(startRangeAxisUp.X, 0));
                    Point stopDataAxis = test.ConvertDataToPoint(new Telerik.Charting.DataTuple(stopRangeAxisUp.X, 0));
                    double a = stopDataAxis.X - startDataAxis.X;

                    // Both rulers get the same width and SeismLenght; the third argument is true
                    // for the ruler placed in LowerScale and false for the one in
                    // BottomLowerScale.
                    HorizontalScale hs = new HorizontalScale(a, SeismLenght, true, false);
                    HorizontalScale hs1 = new HorizontalScale(a, SeismLenght, false, false);
                    LowerScale.Children.Add(hs);
                    BottomLowerScale.Children.Add(hs1);
                }
            }
            catch (Exception ex){Log.W($"Errore in LowerScale_SizeChanged: {ex.Message} \n {ex.StackTrace} ");}
            return;
        }

        /// <summary>
        /// Upper counterpart of LowerScale_SizeChanged; it also collapses BottomScale each time,
        /// and only CreoGraficoPilaSismo and Slider_ValueChanged show it again, when the vertical
        /// scroll bar is visible.
        /// </summary>
        private void Scala_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                Scale.Children.Clear();
                Scale.Height = 30;
                BottomScale.Height = 20;
                Scale.Visibility = Visibility.Visible;
                BottomScale.Visibility = Visibility.Collapsed;
                UIElementCollection childControls = WavesGraphGridUpper.Children;

                if (childControls != null && childControls.Count > 0)
                {
                    Scale.Children.Clear();
                    BottomScale.Children.Clear();
                    RadCartesianChart test = ((VxPISismogrammi)childControls[0]).ChartSismogrammi;
                    LinearAxis myAxisUp = (LinearAxis)test.HorizontalAxis;
                          Point startRangeAxisUp = myAxisUp.TranslatePoint(new Point(myAxisUp.ActualVisibleRange.Minimum, 0), test);
                    Point stopRangeAxisUp = myAxisUp.TranslatePoint(new Point(myAxisUp.ActualVisibleRange.Maximum, 0), test);
                    Point startDataAxis = test.ConvertDataToPoint(new Telerik.Charting.DataTuple(startRangeAxisUp.X, 0));
                    Point stopDataAxis = test.ConvertDataToPoint(new Telerik.Charting.DataTuple(stopRangeAxisUp.X, 0));
                    double a = stopDataAxis.X - startDataAxis.X;

                    HorizontalScale hs = new HorizontalScale(a, SeismLenght, true, false);
                    HorizontalScale hs1 = new HorizontalScale(a, SeismLenght, false, false);
                    Scale.Children.Add(hs);
                    BottomScale.Children.Add(hs1);
                }
            }
            catch (Exception ex) { Log.W($"Errore in Scala_SizeChanged: {ex.Message} \n {ex.StackTrace} "); }
            return;
        }

        /// <summary>
        /// Rebuilds one sensor's waterfall from the traces left after invalid ones are removed. The
        /// status lists are reloaded from storage only for sensors without unsaved edits, and the
        /// marker lists are the ones already in memory.
        /// </summary>
        private void CreoGraficoPilaSismo(String wave, String sensor, double minHeight)
        {
            try
            {
                var viewModel = this.ViewModel;
                if (viewModel == null)
                {
                    return;
                }
                this.ViewModel.ListaCampioni = null;
                // Same load retry as AggiornaDati, but an empty list is not rejected; it just
                // produces no charts.
                for (int i = 0; viewModel.ListaCampioni == null && i < 1000; i++)
                {
                    viewModel.LoadTest(sensor);
                }
                if (viewModel.ListaCampioni == null)
                {
                    return;
                }
                Mouse.OverrideCursor = Cursors.Wait;
                if (!IsDirtyUp)
                    statusListUpper = PseudoInterval.GetStatus(this.ViewModel.MainViewModel, "u", null, wave);
                if (!IsDirtyLow)
                    statusListLower = PseudoInterval.GetStatus(this.ViewModel.MainViewModel, "l", null, wave);

                var statusList = (sensor == "u") ? statusListUpper : statusListLower;
                var markerTime = (sensor == "u") ? markerTimeListUpper : markerTimeListLower;
                List<Campioni> list = viewModel.ListaCampioni.listaCampioni.OrderBy(x => x.Zsensor).ToList();
                statusList = statusList.OrderBy(x => x.Zref).ToList();
                // The waterfall charts are built from the list RemoveInvalidSeism returns, whereas
                // AggiornaDati's per-depth graphs use the sorted samples directly.
                List<Campioni> processedList = PseudoInterval.RemoveInvalidSeism(list, statusList);

                int final_id = 1;
                List<PseudoIntervalProcessing> pi = (wave == "P") ? PseudoInterval.GetPIElab(this.ViewModel.MainViewModel) : PseudoInterval.GetPIElabVs(this.ViewModel.MainViewModel);
                if (sensor == "u")
                {
                    WavesGraphGridUpper.Children.Clear();
                    WavesGraphGridUpper.RowDefinitions.Clear();
                    // Children are cleared before the slider is reset to 30, so if the reset fires
                    // Slider_ValueChanged it finds an empty grid; the new charts take their height
                    // from minHeight instead.
                    UpperSlider.Value = 30;
                }
                else
                {
                    WavesGraphGridLower.Children.Clear();
                    WavesGraphGridLower.RowDefinitions.Clear();
                    LowerSlider.Value = 30;
                }
                bool scalesEnabled = false; ;
                bool first = true;
                List<SeismicData> seismogrammi = ReportDataSource.LoadVxAcquire(this.ViewModel.WaveType, false);
                // Stored in the field so the ruler SizeChanged handlers reuse this span whenever
                // they rebuild.
                SeismLenght = ScalaOrizzontale(pi, sensor, statusList, seismogrammi);

                foreach (var l in processedList)
                {
                    
                    l.id = final_id;
                    if (first)
                    {
                        first = false;
                    }
                   
                    VxPISismogrammi sismogramma = new VxPISismogrammi(l, sensor, statusList,
                        markerTime, this.ViewModel.WaveType, scalesEnabled, minHeight, first, SeismLenght);
                    sismogramma.Tag = final_id;
                    if (sensor == "u")
                    {
                        // Auto rows let each chart's MinHeight, changed later by the sliders,
                        // decide the row height.
                        WavesGraphGridUpper.RowDefinitions.Add(new RowDefinition
                        {
                            Height = GridLength.Auto
                        });
                        WavesGraphGridUpper.Children.Add(sismogramma);
                        Grid.SetRow(sismogramma, WavesGraphGridUpper.RowDefinitions.Count - 1);
                    }
                    else
                    {
                        WavesGraphGridLower.RowDefinitions.Add(new RowDefinition
                        {
                            Height = GridLength.Auto
                        });
                        WavesGraphGridLower.Children.Add(sismogramma);
                        Grid.SetRow(sismogramma, WavesGraphGridLower.RowDefinitions.Count - 1);
                    }
                    final_id++;
                }

                // Rulers keep a left margin of 104 and gain a right margin of 17 only while the
                // vertical scroll bar is shown; the bottom ruler is visible only in that case.
                if (ScrollViewerGraph.ComputedVerticalScrollBarVisibility == Visibility.Visible) {
                    Scale.Margin = new Thickness(104, 0, 17, 0);
                    if (BottomScale != null)
					{
                        BottomScale.Margin = new Thickness(104, 0, 17, 0);
                        BottomScale.Visibility = Visibility.Visible;
                    }
                }
               
                else {
                    Scale.Margin = new Thickness(104, 0, 0, 0);
                    if (BottomScale != null)
					{
                        BottomScale.Visibility = Visibility.Collapsed;
                    }
                }
                // Both sensors' rulers are adjusted here, even when only one waterfall was
                // rebuilt.
                if (ScrollViewerGraphLower.ComputedVerticalScrollBarVisibility == Visibility.Visible) {
                    LowerScale.Margin = new Thickness(104, 0, 17, 0);
                    if (BottomLowerScale != null)
                    {
                        BottomLowerScale.Margin = new Thickness(104, 0, 17, 0);
                        BottomLowerScale.Visibility = Visibility.Visible;
                    }
                   
                }
                     
                else {
                    LowerScale.Margin = new Thickness(104, 0, 0, 0);
                    if (BottomLowerScale != null)
                    {
                        BottomLowerScale.Visibility = Visibility.Collapsed;
                    }
                }
                Mouse.OverrideCursor = null;
            }
            catch (Exception e) { MainViewModel.log.Error("Exception in CreoGraficoPilaSismo: ", e);  }
        }

        /// <summary>
        /// Applies the upper slider value as minimum height to charts whose ChartSismogrammi.Tag is
        /// "0" or "-1", and shrinks every other chart to height 1 with its annotations hidden.
        /// Ruler margins follow the scroll bar as in CreoGraficoPilaSismo.
        /// </summary>
        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            var slider = (Slider)sender;
            var value = slider.Value;
            // Scroll-bar visibility is read once before the loop, so the border margins below use
            // the state from before the heights change.
            var visibilityScrollBar = ScrollViewerGraph.ComputedVerticalScrollBarVisibility;
            if (ScrollViewerGraph.ComputedVerticalScrollBarVisibility == Visibility.Visible) {

                Scale.Margin = new Thickness(104, 0, 17, 0);
				if (BottomScale != null)
				{
                    BottomScale.Margin = new Thickness(104, 0, 17, 0);
                    BottomScale.Visibility = Visibility.Visible;
                }
            }

            else {

                Scale.Margin = new Thickness(104, 0, 0, 0);
                BottomScale.Margin = new Thickness(104, 0, 0, 0);
                if (BottomScale != null)
				{
                    BottomScale.Visibility = Visibility.Collapsed;
                }
            }

            foreach (var control in WavesGraphGridUpper.Children) {
                // Only children whose type name is HorizontalScale are skipped; any other
                // non-chart child would fail the cast below.
                if (control.GetType().Name == "HorizontalScale") {
                    continue; 
                }
                VxPISismogrammi chart = (VxPISismogrammi)control;
                if (chart.ChartSismogrammi.Tag.ToString() == "0" || chart.ChartSismogrammi.Tag.ToString() == "-1") {

                    chart.ChartSismogrammi.MinHeight = value;

                    // A "-1" chart gets a bottom border margin of -23 only while no scroll bar is
                    // shown, and 0 otherwise.
                    if (chart.ChartSismogrammi.Tag.ToString() == "-1" && visibilityScrollBar == Visibility.Collapsed) {
                        chart.BorderSeism.Margin = new Thickness(0, 0, 0, -23);
                    }
                    else if (chart.ChartSismogrammi.Tag.ToString() == "-1" && visibilityScrollBar == Visibility.Visible) {
                        chart.BorderSeism.Margin = new Thickness(0, 0, 0, 0);
                    }
                }
                else {
                    chart.ChartSismogrammi.MinHeight = 1;
                    foreach (CartesianChartAnnotation item in chart.ChartSismogrammi.Annotations) {
                        item.Visibility = Visibility.Hidden;
                    }
                }

            }
        }

        private void VpPiElabView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
           
        }

        /// <summary>
        /// Lower counterpart of Slider_ValueChanged; the foreach casts every child, so the lower
        /// grid must contain only VxPISismogrammi, and the "-1" border margin is -22 instead of
        /// -23.
        /// </summary>
        private void SliderLower_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            var slider = (Slider)sender;
            var value = slider.Value;
            int leftValue = 104;
            var visibilityScrollBar = ScrollViewerGraphLower.ComputedVerticalScrollBarVisibility;
            if (ScrollViewerGraphLower.ComputedVerticalScrollBarVisibility == Visibility.Visible) {

                LowerScale.Margin = new Thickness(leftValue, 0, 17, 0);
                if (BottomLowerScale != null)
				{
                    BottomLowerScale.Margin = new Thickness(leftValue, 0, 17, 0);
                    BottomLowerScale.Visibility = Visibility.Visible;
                }
            }

            else {
                
                LowerScale.Margin = new Thickness(leftValue, 0, 0, 0);
                if (BottomLowerScale != null)
				{
                    BottomLowerScale.Visibility = Visibility.Collapsed;
                }
            }
            foreach (VxPISismogrammi chart1 in WavesGraphGridLower.Children) {
                if (chart1.ChartSismogrammi.Tag.ToString() == "0" || chart1.ChartSismogrammi.Tag.ToString() == "-1") {
                    chart1.ChartSismogrammi.MinHeight = value;
                    if (chart1.ChartSismogrammi.Tag.ToString() == "-1" && visibilityScrollBar == Visibility.Collapsed) {
                        chart1.BorderSeism.Margin = new Thickness(0, 0, 0, -22);
                    }
                    else if (chart1.ChartSismogrammi.Tag.ToString() == "-1" && visibilityScrollBar == Visibility.Visible) {
                        chart1.BorderSeism.Margin = new Thickness(0, 0, 0, 0);
                    }
                }
                else {
                    chart1.ChartSismogrammi.MinHeight = 1;
                    foreach (CartesianChartAnnotation item in chart1.ChartSismogrammi.Annotations) {
                        item.Visibility = Visibility.Hidden;
                    }
                }
            }

        }
    }
}
