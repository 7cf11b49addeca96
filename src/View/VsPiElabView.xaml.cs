/*
 * Shows S-wave pseudo-interval traces and a summary table for two sensors, upper ("u") and lower
 * (any other wave type), and lets the user edit, save, undo and re-filter each side on its own.
 * Status and marker-time messages arrive through the app-wide MvvmLight Messenger and change the
 * per-sensor in-memory lists, marking that side dirty and enabling its Save and Undo buttons.
 * AggiornaDati rebuilds one side from the view model's samples and those lists; it runs when a
 * grid's DataContext changes, after a status message, after Undo and after a filter is saved. The
 * dirty flags decide whether a rebuild reloads stored values or keeps unsaved edits.
 */
using GalaSoft.MvvmLight.Messaging;
using Sdmt.BusinessObjects;
using Sdmt.Classes;
using Sdmt.ViewModel;
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Serialization;
using Sdmt.Model;

namespace Sdmt.View
{
    /// <summary>
    /// Interaction logic for VsPiElabView.xaml
    /// </summary>
    public partial class VsPiElabView : UserControl
    {
        /// <summary>
        /// IsDirty is only a scratch copy, set inside AggiornaDati, of the flag for the side being
        /// rebuilt; IsDirtyUp and IsDirtyLow are set by the message handlers and cleared by Undo
        /// and by a saved filter.
        /// </summary>
        private bool IsDirty = false;
        private bool IsDirtyUp = false;
        private bool IsDirtyLow = false;
        /// <summary>
        /// Status entries per side, matched by Zref; handlers change entries in place, and these
        /// same lists go to the graphs, the table and SaveAllChanges, so unsaved edits live only
        /// here.
        /// </summary>
        private List<StatusSismo> statusListUpper = new List<StatusSismo>();
        private List<StatusSismo> statusListLower = new List<StatusSismo>();

        /// <summary>
        /// Marker times per side, matched by Zref; the handler stores the message's Tm divided by
        /// 1000.
        /// </summary>
        private List<MarkerTimeSismo> markerTimeListUpper = new List<MarkerTimeSismo>();
        private List<MarkerTimeSismo> markerTimeListLower = new List<MarkerTimeSismo>();
        /// <summary>
        /// Null whenever DataContext is not a VpPiElabViewModel, in which case AggiornaDati returns
        /// without drawing.
        /// </summary>
        private VpPiElabViewModel ViewModel => DataContext as VpPiElabViewModel;

        public VsPiElabView()
        {
            // The wait cursor is global and stays until the Loaded handler sets it back to null.
            Mouse.OverrideCursor = Cursors.Wait;
            InitializeComponent();
            // Registering here, with this view as recipient, means any StatusSismogrammi or
            // MarkerTime sent anywhere through Messenger.Default reaches these handlers.
            OnChangeData();
            Loaded += VsPiElabView_Loaded;
        }

        private void VsPiElabView_Loaded(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = null;
        }

        private void OnChangeData()
        {
            Messenger
              .Default
              .Register<StatusSismogrammi>(this, action =>
              {
                  AggiornaStatusList(action);
              });

            Messenger
              .Default
              .Register<MarkerTime>(this, MarkerTime =>
              {
                  AggiornaMarkerTimeList(MarkerTime);
              });
        }
        /// <summary>
        /// Changes the stored marker time only; unlike a status change it does not rebuild the
        /// traces. A message whose Zref matches no entry is dropped and nothing is marked dirty.
        /// </summary>
        private void AggiornaMarkerTimeList(MarkerTime item)
        {
            // Any WaveType other than "u" is treated as the lower sensor.
            if (item.WaveType == "u")
            {
                MarkerTimeSismo current = markerTimeListUpper.Find(x => x.Zref == item.Zref);

                if (current == null) return;

                current.MarkerTime = item.Tm / 1000;
                IsDirtyUp = true;
                Save.IsEnabled = true;
                Undo.IsEnabled = true;

            }
            else
            {
                MarkerTimeSismo current = markerTimeListLower.Find(x => x.Zref == item.Zref);

                if (current == null) return;

                current.MarkerTime = item.Tm / 1000;
                IsDirtyLow = true;
                SaveLow.IsEnabled = true;
                UndoLow.IsEnabled = true;
            }
        }
        /// <summary>
        /// The dirty flag is set before AggiornaDati runs, so the rebuild keeps this edited list
        /// instead of reloading the stored one; an unknown Zref returns before anything changes.
        /// </summary>
        private void AggiornaStatusList(StatusSismogrammi obj)
        {
            StatusSismo current;
            if (obj.waveType == "u")
            {

                current = statusListUpper.Find(x => x.Zref == obj.Zref);
                if (current == null) return;
                current.Status = obj.Status;
                IsDirtyUp = true;

                Save.IsEnabled = true;
                Undo.IsEnabled = true;

                AggiornaDati("u");
            }
            else
            {
                current = statusListLower.Find(x => x.Zref == obj.Zref);
                if (current == null) return;
                current.Status = obj.Status;
                IsDirtyLow = true;

                SaveLow.IsEnabled = true;
                UndoLow.IsEnabled = true;

                AggiornaDati("l");
            }

        }

        /// <summary>
        /// Each grid's DataContext change is what first draws that side.
        /// </summary>
        private void UpperGrid_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            AggiornaDati("u");
        }

        /// <summary>
        /// Rebuilds one sensor's traces and summary table. While that sensor has no unsaved edits,
        /// statuses and marker times are reloaded from storage for each sensor without unsaved
        /// edits. While it has unsaved edits, the in-memory lists are
        /// kept so a rebuild does not lose them.
        /// </summary>
        private void AggiornaDati(string waveType)
        {

            VpPiElabViewModel viewModel = ViewModel;

            if (viewModel == null) return;

            // Clearing first lets the loop below wait for LoadTest to fill ListaCampioni. A test
            // without PI.dat never fills it: as on the Vp PI page, the tries are bounded and such
            // a test shows nothing.
            viewModel.ListaCampioni = null;

            for (int i = 0; viewModel.ListaCampioni == null && i < 1000; i++)
                viewModel.LoadTest(waveType, null);
            if (viewModel.ListaCampioni == null)
                return;

            // Example: rebuilding "u" with IsDirtyUp false and IsDirtyLow true reloads only the
            // upper lists, so lower edits survive; rebuilding "u" with IsDirtyUp true skips every
            // reload, even a clean lower side.
            IsDirty = waveType == "u" ? IsDirtyUp : IsDirtyLow;

            if (!IsDirty)
            {
                if (!IsDirtyUp)
                {
                    statusListUpper = PseudoInterval.GetStatus(this.ViewModel.MainViewModel, "u", null, "S");
                    markerTimeListUpper = PseudoInterval.GetMarkerTime(this.ViewModel.MainViewModel, "u", null, "S");
                }
                if (!IsDirtyLow)
                {
                    statusListLower = PseudoInterval.GetStatus(this.ViewModel.MainViewModel, "l", null, "S");
                    markerTimeListLower = PseudoInterval.GetMarkerTime(this.ViewModel.MainViewModel, "l", null, "S");
                }
            }

            // Chosen after the possible reload, because a reload replaces the field references
            // rather than their contents.
            List<StatusSismo> statusList = waveType == "u" ? statusListUpper : statusListLower;
            List<MarkerTimeSismo> markerTimeList = waveType == "u" ? markerTimeListUpper : markerTimeListLower;

            // Traces are drawn in Zsensor order. OrderBy with ToList builds a new list of the same
            // StatusSismo objects, so the field list keeps its order while in-place edits still
            // reach it.
            List<Campioni> newCampioni = viewModel.ListaCampioni.listaCampioni.OrderBy(x => x.Zsensor).ToList();
            statusList = statusList.OrderBy(x => x.Zref).ToList();

            // The status-applied samples feed only the summary table; the graphs get the
            // unfiltered samples plus the status list.
            List<Campioni> nCampioni_F = PseudoInterval.ApplyStatus(newCampioni, statusList);

            // Numbers the traces from 1 in Zsensor order; the number is written onto each Campioni
            // and used as the graph's Tag.
            int id = 1;

            // The string cast picks the overload; SaveFilter calls the overload that takes true.
            List<PseudoIntervalProcessing> statusFilter = PseudoInterval.GetPIElabVs(ViewModel.MainViewModel, (string)null);
            // All traces of one sensor share the full-scale time of its longest recording, as on
            // the Vp PI page.
            double hmax = VpPiElabView.ScalaOrizzontale(statusFilter, waveType, statusList, ReportDataSource.LoadVxAcquire("S", false));

            // Clearing children, rows and the table first keeps repeated rebuilds from stacking
            // duplicate graphs.
            if(waveType == "u")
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

            foreach (Campioni cs in newCampioni)
            {

                cs.id = id;

                if (waveType == "u")
                {
                    // Each trace adds one row and goes into the last one: the third trace makes
                    // three rows and sits at row index 2.
                    VxPIGraphs graph = new VxPIGraphs(cs, waveType, statusList, markerTimeList, "S", 0, hmax);
                    graph.Tag = id;

                    UpperGrid.RowDefinitions.Add(new RowDefinition() { });
                    UpperGrid.Children.Add(graph);

                    Grid.SetRow(graph, UpperGrid.RowDefinitions.Count - 1);

                }
                else
                {
                    VxPIGraphs graph = new VxPIGraphs(cs, waveType, statusList, markerTimeList, "S", 0, hmax);
                    graph.Tag = id;

                    LowerGrid.RowDefinitions.Add(new RowDefinition() { });
                    LowerGrid.Children.Add(graph);

                    Grid.SetRow(graph, LowerGrid.RowDefinitions.Count - 1);
                }

                id++;
            }

            // One table per side, built from the status-applied samples and this side's marker
            // times.
            TabellaStackView tabella = new TabellaStackView(nCampioni_F, viewModel.MainViewModel, waveType, "S", markerTimeList);
            if (waveType == "u")
                tabellaUpper.Children.Add(tabella);
            else
                tabellaLower.Children.Add(tabella);
        }

        private void LowerGrid_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            AggiornaDati("l");
        }

        /// <summary>
        /// Writes only the upper lists. On failure the buttons stay enabled so the user can try
        /// again.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            bool result = PseudoInterval.SaveAllChanges(markerTimeListUpper, statusListUpper, "u", ViewModel.MainViewModel, "S");

            if (result)
            {
                MessageBox.Show("Saved Data!", "SDMT Pro", MessageBoxButton.OK, MessageBoxImage.None);
                Save.IsEnabled = false;
                Undo.IsEnabled = false;
            }

            else
                MessageBox.Show("There was an error. Please try again", "SDMT Pro", MessageBoxButton.OK, MessageBoxImage.None);
        }

        /// <summary>
        /// Undo clears the dirty flag before rebuilding, so AggiornaDati reloads the stored values.
        /// That reload also replaces the lower sensor's lists when they have no unsaved edits.
        /// </summary>
        private void Undo_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure? \n\nYou will lose all the changes", "SDMT Pro", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            { 
                IsDirtyUp = false;
                AggiornaDati("u");

                Save.IsEnabled = false;
                Undo.IsEnabled = false;
            }
        }

        /// <summary>
        /// Index 0 of the stored filter list is the upper sensor and index 1 the lower, so the list
        /// must hold at least two entries.
        /// </summary>
        private void Filter_Click(object sender, RoutedEventArgs e)
        {
            List<PseudoIntervalProcessing> statusFilter = PseudoInterval.GetPIElabVs(ViewModel.MainViewModel, (string)null);
            WinFilterFields wff = new WinFilterFields();
            ApplicationOptions opt = new ApplicationOptions();

            wff.WaveType = "s";
            wff.IntervalType = "pi";

            int filterUpper = statusFilter[0].PIFilter.FilterCode;
            int filterLower = statusFilter[1].PIFilter.FilterCode;
            // The cast truncates the cut frequency, so a stored 12.7 is shown as 12.
            int fcUpper = (int)statusFilter[0].PIFilter.CutFrequency;
            int fcLower = (int)statusFilter[1].PIFilter.CutFrequency;
            bool enableLower = statusFilter[1].PIFilter.Enabled;
            bool enableUpper = statusFilter[0].PIFilter.Enabled;

            wff.FilterUpperSelect = filterUpper;
            wff.FilterLowerSelect = filterLower;
            wff.FcUpperSensor = fcUpper;
            wff.FcLowerSensor = fcLower;
            wff.IsEnabledLowerSensorFilter = enableLower;
            wff.IsUpperEnabled = true;

            wff.Sensor = "u";

            // A filter code of 6 sets IsUpperEnabled to false; IsEnabledUpperSensorFilter is then
            // taken from the stored Enabled value on the next step.
            if (filterUpper == 6)
            {
                wff.IsEnabledUpperSensorFilter = false;
                wff.IsUpperEnabled = false;
            }

            wff.IsEnabledUpperSensorFilter = enableUpper;
            wff.IsLowerEnabled = true;
            // For the lower side, code 6 also overrides the Enabled value copied earlier, setting
            // both lower flags to false.
            if (filterLower == 6)
            {
                wff.IsEnabledLowerSensorFilter = false;
                wff.IsLowerEnabled = false;
            }

            SetWaveFilter swf = new SetWaveFilter(wff);
            // When the dialog returns true, the filter is written and the upper side rebuilt;
            // clearing IsDirtyUp first means unsaved upper edits are replaced by stored values.
            if (swf.ShowDialog().Value)
            {
                SaveFilter(wff);

                IsDirtyUp = false;
                AggiornaDati("u");
            }
        }

        /// <summary>
        /// Rereads the stored list through the bool overload, overwrites both sensors' filter
        /// fields from the dialog and serializes the whole list back to PI.dat under the test's VS
        /// folder.
        /// </summary>
        private void SaveFilter(WinFilterFields wff)
        {
            Log.WriteLog("FILTER SAVING ------", "VsPIElabView.SaveFilter", "Inizio scrittura PI.dat");

            Model.Test _test = ViewModel.MainViewModel.CurrentTest;

            List<PseudoIntervalProcessing> statusFilter = PseudoInterval.GetPIElabVs(ViewModel.MainViewModel, true);

            statusFilter[0].PIFilter.FilterCode = wff.FilterUpperSelect;
            statusFilter[0].PIFilter.CutFrequency = wff.FcUpperSensor;
            statusFilter[0].PIFilter.Enabled = wff.IsEnabledUpperSensorFilter;
            statusFilter[1].PIFilter.FilterCode = wff.FilterLowerSelect;
            statusFilter[1].PIFilter.CutFrequency = wff.FcLowerSensor;
            statusFilter[1].PIFilter.Enabled = wff.IsEnabledLowerSensorFilter;

            XmlSerializer serializer = new XmlSerializer(typeof(List<PseudoIntervalProcessing>));
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            // An empty prefix and namespace keep XmlSerializer from writing the xsi and xsd
            // namespace declarations.
            ns.Add("", "");

            // The format string has no placeholders, so the file name stays PI.dat.
            var path = Path.Combine(ReportDataSource.SiteFolder, _test.FolderName, "VS", string.Format(Constants.CultureIT, "PI.dat"));

            try
            {
                // Passing false overwrites the file instead of appending.
                using (StreamWriter file = new StreamWriter(path, false))
                {
                    serializer.Serialize(file, statusFilter, ns);
                }
            }
            catch (IOException io)
            {
                Log.WriteLog("FILTER SAVING ------", "VsPIElabView.SaveFilter", "(1) Errore nello scrivere le modifiche in PI.dat - " + io.ToString());
            }
            catch (InvalidOperationException ioe)
            {
                Log.WriteLog("FILTER SAVING ------", "VsPIElabView.SaveFilter", "(2) Errore nello scrivere le modifiche in PI.dat - " + ioe.ToString());
            }
            Log.WriteLog("FILTER SAVING ------", "VsPIElabView.SaveFilter", "Fine modifiche in PI.dat vuoto");
        }
        /// <summary>
        /// Mirrors Save_Click for the lower sensor's lists and buttons.
        /// </summary>
        private void SaveLow_Click(object sender, RoutedEventArgs e)
        {
            bool result = PseudoInterval.SaveAllChanges(markerTimeListLower, statusListLower, "l", ViewModel.MainViewModel, "S");

            if (result)
            {
                MessageBox.Show("Saved Data!", "SDMT Pro", MessageBoxButton.OK, MessageBoxImage.None);
                SaveLow.IsEnabled = false;
                UndoLow.IsEnabled = false;
            }
            else
                MessageBox.Show("There was an error. Please try again", "SDMT Pro", MessageBoxButton.OK, MessageBoxImage.None);

        }

        /// <summary>
        /// Mirrors Undo_Click for the lower sensor, and it reloads the upper lists as well when
        /// they have no unsaved edits.
        /// </summary>
        private void UndoLow_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure? \n\nYou will lose all the changes", "SDMT Pro", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                IsDirtyLow = false;
                AggiornaDati("l");

                SaveLow.IsEnabled = false;
                UndoLow.IsEnabled = false;
            }
        }

        /// <summary>
        /// Same as Filter_Click except for the Sensor value passed to the dialog and the side
        /// rebuilt afterwards.
        /// </summary>
        private void FilterLow_Click(object sender, RoutedEventArgs e)
        {
            List<PseudoIntervalProcessing> statusFilter = PseudoInterval.GetPIElabVs(ViewModel.MainViewModel, (string)null);

            WinFilterFields wff = new WinFilterFields();
            ApplicationOptions opt = new ApplicationOptions();

            wff.WaveType = "s";
            wff.IntervalType = "pi";

            int filterUpper = statusFilter[0].PIFilter.FilterCode;
            int filterLower = statusFilter[1].PIFilter.FilterCode;
            int fcUpper = (int)statusFilter[0].PIFilter.CutFrequency;
            int fcLower = (int)statusFilter[1].PIFilter.CutFrequency;
            bool enableLower = statusFilter[1].PIFilter.Enabled;
            bool enableUpper = statusFilter[0].PIFilter.Enabled;

            wff.FilterUpperSelect = filterUpper;
            wff.FilterLowerSelect = filterLower;
            wff.FcUpperSensor = fcUpper;
            wff.FcLowerSensor = fcLower;
            wff.IsEnabledLowerSensorFilter = enableLower;
            wff.IsUpperEnabled = true;

            // Apart from the rebuild below, this value is the only input that differs from
            // Filter_Click.
            wff.Sensor = "l";

            if (filterUpper == 6)
            {
                wff.IsEnabledUpperSensorFilter = false;
                wff.IsUpperEnabled = false;
            }

            wff.IsEnabledUpperSensorFilter = enableUpper;
            wff.IsLowerEnabled = true;
            if (filterLower == 6)
            {
                wff.IsEnabledLowerSensorFilter = false;
                wff.IsLowerEnabled = false;
            }

            SetWaveFilter swf = new SetWaveFilter(wff);
            if (swf.ShowDialog().Value)
            {
                SaveFilter(wff);

                // This clears the lower flag so the rebuild below reloads the stored lower lists.
                IsDirtyLow = false;
                AggiornaDati("l");
            }

        }
    }
}
