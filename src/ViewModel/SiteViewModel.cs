/*
 * Keeps the current site's descriptive fields and test-grid column flags in bindable properties,
 * filled from ReportDataSource.CurrentSite by LoadSite and written back by SaveSite. LoadSite runs
 * on LoadSiteMessage or LoadedCommand. It refreshes the test list, creates a test when the site
 * has none, then updates columns, buttons and status line. Creating, editing, deleting, importing
 * and copying tests each change ReportDataSource or the site folder, then save or reload so the
 * grid matches. Imports read either TEST_ folders (XML test plus companion data) or legacy VERT_
 * folders (line-based text); copies reserve a new TEST_N entry in the project XML first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media;
using Sdmt.BusinessObjects;
using Sdmt.Classes;
using Sdmt.Model;
using Sdmt.Model.Chart;
using Sdmt.Properties;
using Sdmt.View;
using Sdmt.View.Charts;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using MessageBox = System.Windows.MessageBox;
using Path = System.IO.Path;
using ComboBox = System.Windows.Controls.ComboBox;

namespace Sdmt.ViewModel
{
    /// <summary>
    /// Site tab view model; besides the bindable fields it hosts the test management actions that
    /// the view calls directly (CreateNewTest, EditTest, DeleteTest, CopyTest, ImportTest).
    /// </summary>
    public class SiteViewModel : MyViewModelBase
    {
        /// <summary>
        /// Working copies of the current site's fields: edits through the properties stay here and
        /// reach ReportDataSource.CurrentSite only when SaveSite copies them across.
        /// </summary>
        private string siteName;
        private string tipoTest;
        private string firm;
        private string customer;
        private string job;
        private string location;

        /// <summary>
        /// Column visibility flags for the test grid, recomputed from the loaded tests by
        /// ShowHideColumns after loading, creating, editing or deleting tests.
        /// </summary>
        private bool isEndDateVisible;
        private bool isDmtColumnVisible;
        private bool isVsColumnVisible;
        private bool isVpColumnVisible;
        private bool isDissColumnVisible;
        private bool isLcColumnVisible;

        Thread thread;

        /// <summary>
        /// Commands are built on first access and cached in these fields, so every binding receives
        /// the same instance.
        /// </summary>
        RelayCommand loadedCommand;
        RelayCommand saveSiteCommand;
        RelayCommand<Object> selectTestCommand;
        RelayCommand importTestCommand;

        /// <summary>
        /// Set to true by CreateNewTest and to false by EditTest just before the TestGPSView dialog
        /// opens.
        /// </summary>
        bool IsNewTest;

        /// <summary>
        /// Returns the error text from SaveSite: null or empty means the save succeeded and the
        /// dirty flag was cleared; any other text leaves the view dirty.
        /// </summary>
        public override string SaveData()
        {
            return SaveSite();
        }

        /// <summary>
        /// Each setter stores the value and raises PropertyChanged only when it differs, so
        /// LoadSite re-assigning an unchanged value notifies no binding.
        /// </summary>
        public string SiteName
        {
            get { return this.siteName; }
            set
            {
                if (value != this.siteName)
                {
                    this.siteName = value;
                    this.RaisePropertyChanged("SiteName");
                }
            }
        }

        /// <summary>
        /// Import mode switch: the value "ImportElab" makes ImportTest accept only legacy VERT_
        /// folders and changes the folder prompt; any other value, null included, accepts only
        /// TEST_ folders.
        /// </summary>
        public string TipoTest
        {
            get { return this.tipoTest; }
            set
            {
                if (value != this.tipoTest)
                {
                    this.tipoTest = value;
                    this.RaisePropertyChanged("TipoTest");
                }
            }
        }

        public string Firm
        {
            get { return this.firm; }
            set
            {
                if (value != this.firm)
                {
                    this.firm = value;
                    this.RaisePropertyChanged("Firm");
                }
            }
        }

        public string Customer
        {
            get { return this.customer; }
            set
            {
                if (value != this.customer)
                {
                    this.customer = value;
                    this.RaisePropertyChanged("Customer");
                }
            }
        }

        public string Job
        {
            get { return this.job; }
            set
            {
                if (value != this.job)
                {
                    this.job = value;
                    this.RaisePropertyChanged("Job");
                }
            }
        }

        public string Location
        {
            get { return this.location; }
            set
            {
                if (value != this.location)
                {
                    this.location = value;
                    this.RaisePropertyChanged("Location");
                }
            }
        }

        /// <summary>
        /// ShowHideColumns sets this only when the site has tests, so with an empty test list it
        /// keeps whatever value it had before.
        /// </summary>
        public bool IsEndDateVisible
        {
            get
            {
                return this.isEndDateVisible;
            }
            set
            {
                if (value != this.isEndDateVisible)
                {
                    this.isEndDateVisible = value;
                    this.RaisePropertyChanged("IsEndDateVisible");
                }
            }
        }

        public bool IsDmtColumnVisible
        {
            get
            {
                return this.isDmtColumnVisible;
            }
            set
            {
                if (value != this.isDmtColumnVisible)
                {
                    this.isDmtColumnVisible = value;
                    this.RaisePropertyChanged("IsDmtColumnVisible");
                }
            }
        }

        public bool IsVsColumnVisible
        {
            get
            {
                return this.isVsColumnVisible;
            }
            set
            {
                if (value != this.isVsColumnVisible)
                {
                    this.isVsColumnVisible = value;
                    this.RaisePropertyChanged("IsVsColumnVisible");
                }
            }
        }

        public bool IsVpColumnVisible
        {
            get
            {
                return this.isVpColumnVisible;
            }
            set
            {
                if (value != this.isVpColumnVisible)
                {
                    this.isVpColumnVisible = value;
                    this.RaisePropertyChanged("IsVpColumnVisible");
                }
            }
        }

        public bool IsDissColumnVisible
        {
            get
            {
                return this.isDissColumnVisible;
            }
            set
            {
                if (value != this.isDissColumnVisible)
                {
                    this.isDissColumnVisible = value;
                    this.RaisePropertyChanged("IsDissColumnVisible");
                }
            }
        }

        public bool IsLcColumnVisible
        {
            get
            {
                return this.isLcColumnVisible;
            }
            set
            {
                if (value != this.isLcColumnVisible)
                {
                    this.isLcColumnVisible = value;
                    this.RaisePropertyChanged("IsLcColumnVisible");
                }
            }
        }

        /// <summary>
        /// Registers for LoadSiteMessage so any part of the application can make this view model
        /// reload from ReportDataSource.CurrentSite.
        /// </summary>
        public SiteViewModel()
        {
            Messenger.Default.Register<LoadSiteMessage>(this, message => LoadSite());
        }

        /// <summary>
        /// The tests of the current site.
        /// </summary>
        public ObservableCollection<Test> Tests
        {
            // Null while no site is open thanks to the null-conditional access; LoadSite raises
            // PropertyChanged for this name so the grid re-reads the collection.
            get { return ReportDataSource.CurrentSite?.Tests; }
        }

        public RelayCommand LoadedCommand
        {
            get
            {
                return this.loadedCommand ?? (this.loadedCommand = new RelayCommand(() =>
                {
                    this.LoadSite();
                }));
            }
        }

        /// <summary>
        /// Falls back to the firm stored in Options when the site has none, so a new site shows the
        /// last saved firm. It dereferences CurrentSite, which LoadSite checks for null before
        /// calling.
        /// </summary>
        private string getFirm()
        {
            return ReportDataSource.CurrentSite.Firm ?? Options.GetFirm();
        }

        /// <summary>
        /// Pulls everything from ReportDataSource into the view: site fields, per-test flags,
        /// selection, column visibility, button state and status line. The closing steps run even
        /// when no site is open.
        /// </summary>
        public void LoadSite()
        {
            // Raised first, before the null check, so the grid rebinds to the current site's tests
            // or to null when no site is open.
            RaisePropertyChanged("Tests");
            if (ReportDataSource.CurrentSite != null)
            {
                this.SiteName = ReportDataSource.CurrentSite.Name;
                this.Firm = this.getFirm();
                this.Customer = ReportDataSource.CurrentSite.Customer;
                this.Job = ReportDataSource.CurrentSite.Job;
                this.Location = ReportDataSource.CurrentSite.Location;
                // For a site with tests, each test's calibration, inclination and Vs flags are
                // recomputed through ReportDataSource before display.
                if (ReportDataSource.GetTests().Count > 0)
                {
                    List<Test> tests = ReportDataSource.GetTests();
                    foreach (Test test in ReportDataSource.GetTests())
                    {
                        test.HasCalibration = ReportDataSource.CheckCalibration(test);
                        test.HasInclination = ReportDataSource.CheckInclination(test);
                        test.HasVs = ReportDataSource.CheckVs(test);
                    }
                    // An existing selection is kept; the first test is selected only when nothing
                    // is selected yet.
                    if (ReportDataSource.CurrentTest == null)
                        ReportDataSource.SelectFirstTest();
                }
                else
                {
                    // Manage TabSite
                    ReportDataSource.NewTest();
                    // An empty site gets a new test immediately, and the site tab is told to
                    // refresh so it shows that test.
                    Messenger.Default.Send(new RefreshTabSiteMessage { Content = "refresh" });
                }
            }
            // These updates come after any test creation or selection above so columns, buttons
            // and status reflect the final state.
            ShowHideColumns();
            EnableButtonsMessage message = new EnableButtonsMessage { Content = "ChangeVertical" };
            Messenger.Default.Send(message);
            MainViewModel.SetStatusLine();
            // Cleared last because filling the properties during a load is not a user edit.
            this.IsDirty = false;
        }

        /// <summary>
        /// Starts loading the graph data on a thread-pool task only when it is not ready yet. The
        /// task is not awaited, so this returns before loading finishes.
        /// </summary>
        internal async void LoadGraphsViewModelList()
        {
            if (!MainViewModel.GraphsViewModelList.IsDataReady())
            {
                Task.Run(async () =>
                {
                    await MainViewModel.GraphsViewModelList.LoadDataAsync();
                });
            }
        }

        /// <summary>
        /// A feature column is shown when at least one test has a nonzero flag for it. For example,
        /// tests with IsVsActive 0 and 2 give IsVsColumnVisible true, and IsEndDateVisible follows
        /// EndDateSpecified the same way.
        /// </summary>
        private void ShowHideColumns()
        {
            var t = ReportDataSource.GetTests();
            bool showVsDMT = ReportDataSource.CurrentOptions.VsOptions.ShowVsDMT;
            if (t.Count > 0)
            {
                this.IsDmtColumnVisible = t.Any(x => x.IsDmtActive != 0);
                this.IsVsColumnVisible = t.Any(x => x.IsVsActive != 0);
                this.IsVpColumnVisible = t.Any(x => x.IsVpActive != 0);
                this.IsDissColumnVisible = t.Any(x => x.IsDissActive != 0);
                this.IsLcColumnVisible = t.Any(x => x.IsLoadCyclesActive != 0);
                this.IsEndDateVisible = t.Any(x => x.EndDateSpecified);
            }
            else
            {
                // With no tests every feature column is hidden; the end-date flag is not touched
                // here.
                this.IsDmtColumnVisible = false;
                this.IsVsColumnVisible = false;
                this.IsVpColumnVisible = false;
                this.IsDissColumnVisible = false;
                this.IsLcColumnVisible = false;
            }
        }

        public RelayCommand SaveSiteCommand
        {
            get
            {
                return this.saveSiteCommand ?? (this.saveSiteCommand = new RelayCommand(() =>
                {
                    this.SaveSite();
                }));
            }
        }

        /// <summary>
        /// Copies the edited fields into CurrentSite, then lets ReportDataSource.SaveSite write it.
        /// The firm is stored in Options whatever the save result, so getFirm can offer it to sites
        /// that have none.
        /// </summary>
        private string SaveSite()
        {
            ReportDataSource.CurrentSite.Name = this.SiteName;
            ReportDataSource.CurrentSite.Firm = this.Firm;
            ReportDataSource.CurrentSite.Customer = this.Customer;
            ReportDataSource.CurrentSite.Job = this.Job;
            ReportDataSource.CurrentSite.Location = this.Location;
            var error = ReportDataSource.SaveSite();
            Options.setFirm(this.Firm);
            // Manage tabsite
            if (string.IsNullOrEmpty(error))
                this.IsDirty = false;
            return error;
        }

        /// <summary>
        /// CanExecute is false for a null parameter, so SelectTest always receives an argument.
        /// </summary>
        public RelayCommand<object> SelectTestCommand
        {
            get
            {
                return this.selectTestCommand ?? (this.selectTestCommand = new RelayCommand<Object>((p) =>
                {
                    this.SelectTest(p);
                }, (p) =>
                {
                    return p != null;
                }));
            }
        }

        /// <summary>
        /// Expects the Telerik SelectionChangeEventArgs from the grid; any other argument type
        /// makes the cast throw. Only a SelectionChanged event with at least one added item changes
        /// the current test, and the first added item wins.
        /// </summary>
        private void SelectTest(Object e)
        {
            Telerik.Windows.Controls.SelectionChangeEventArgs ee = (Telerik.Windows.Controls.SelectionChangeEventArgs)e;
            if (ee.RoutedEvent.Name == "SelectionChanged" && ee.AddedItems.Count > 0)
            {
                ReportDataSource.SelectTest((Test)ee.AddedItems.First());
                // Any prepared pseudo-interval data belonged to the previous test, so it is
                // flagged as not ready before buttons and status are refreshed.
                MainViewModel.IsPsuedoIntervalReady = false;
                EnableButtonsMessage message = new EnableButtonsMessage { Content = "ChangeVertical" };
                Messenger.Default.Send(message);
                MainViewModel.SetStatusLine();
            }
        }

        /// <summary>
        /// Builds one pseudo-interval item for the current test from the P-wave pseudo-interval
        /// list, the upper and lower filtered seismograms and the shifted acquisition from ElabVp,
        /// which fills both ElabLowVp and ElabUpVp. The ready flag is set only after the item is
        /// added; any exception is logged and leaves the flag unchanged.
        /// </summary>
        private void SetPseudoIntervalElab()
        {
            try
            {
                MainViewModel.PseudoIntervalElab = new PseudoIntervalElab();
                MainViewModel.PseudoIntervalElab.Items = new List<PseudoIntervalItems>();
                Test test = ReportDataSource.CurrentTest;
                VpPiAcquireViewModel VpPiData = new VpPiAcquireViewModel("P");
                List<PseudoIntervalProcessing> pseudointerval = PseudoInterval.GetPI(null, test.FolderName, "P");
                List<SeismicData> filteredSismo1up = VpPiData.GetFilteredSismo("u", pseudointerval);
                List<SeismicData> filteredSismo1low = VpPiData.GetFilteredSismo("l", pseudointerval);
                List<SeismicData> elabVp = ElabVp();
                MainViewModel.PseudoIntervalElab.Items.Add(new PseudoIntervalItems()
                {
                    ElabLowVp = elabVp,
                    ElabUpVp = elabVp,
                    FilteredLowSeism = filteredSismo1low,
                    FilteredUpSeism = filteredSismo1up,
                    TestName = test.FolderName
                });
                MainViewModel.IsPsuedoIntervalReady = true;
            }
            catch (Exception e)
            {
                Log.WriteLog("315", "SiteView.SetPseudoIntervalElab",e.Message);
            }
            
        }

        /// <summary>
        /// Loads the P-wave acquisition and returns copies in which each sample's S1 and S2 are
        /// lowered by 127.5. For example, S1 = 200 becomes 72.5, while a null channel stays null
        /// through the nullable subtraction. Time is kept unchanged.
        /// </summary>
        public List<SeismicData> ElabVp()
        {
            List<SeismicData> apLow = ReportDataSource.LoadVxAcquire("P");
            List<SeismicData> vp = new List<SeismicData>();
            foreach (SeismicData ap in apLow)
            {
                SeismicData v = ap.Copy(true);
                List<SismoSample> samples = new List<SismoSample>();
                foreach (SismoSample s in ap.SismoSamples)
                {
                    SismoSample g = new SismoSample()
                    {
                        S1 = s.S1 - (double?)127.5,
                        S2 = s.S2 - (double?)127.5,
                        Time = s.Time,
                    };
                    samples.Add(g);
                }
                // Each copy gets a fresh sample list built from new SismoSample objects, and
                // Samples is reset to that list's count.
                v.SismoSamples = samples;
                v.Samples = samples.Count;
                vp.Add(v);
            }
            return vp;
        }

        /// <summary>
        /// Opens TestGPSView modally. Only a true dialog result recomputes the columns and saves
        /// the site; a cancelled or closed dialog saves nothing.
        /// </summary>
        public void CreateNewTest()
        {
            TestGPSView testview = new TestGPSView();
            this.IsNewTest = true;
            bool? ret = testview.ShowDialog();
            if (ret.HasValue && ret.Value)
            {
                this.ShowHideColumns();
                this.SaveSite();
                this.IsDirty = false;
            }
        }

        /// <summary>
        /// Looks the test up by folder name only; name is not used here. When no test has that
        /// folder, FirstOrDefault passes null to the dialog constructor.
        /// </summary>
        public void EditTest(string name, string folder)
        {
            this.IsNewTest = false;
            TestGPSView testview = new TestGPSView(ReportDataSource.GetTests().FirstOrDefault(x => x.FolderName == folder));
            bool? ret = testview.ShowDialog();
            if (ret.HasValue && ret.Value)
            {
                this.ShowHideColumns();
                this.SaveSite();
                this.IsDirty = false;
            }
        }

        /// <summary>
        /// Needs two Yes answers. The second question is asked only when the folder matches a test,
        /// and a No at either step leaves everything as it was.
        /// </summary>
        public void DeleteTest(string name, string folder)
        {
            if (MessageBox.Show(string.Format(Testi.ConfermaCancellazioneVerticale, name), Testi.ConfermaCancellazione, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                Test test = ReportDataSource.GetTests().FirstOrDefault(x => x.FolderName == folder);
                if (test != null)
                {
                    if (MessageBox.Show(string.Format(Testi.RiconfermaCancellazioneVerticale, name), Testi.ConfermaCancellazione, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        // Chart data for the folder is cleared and the test removed before saving
                        // the site. The view is reloaded next, and only then are the folder's
                        // stored tab JSON and the chart cache reset.
                        Sdmt.Model.Chart.DataChart.ClearTest(folder);
                        Sdmt.BusinessObjects.ReportDataSource.DeleteTest(test);
                        this.SaveSite();
                        this.ShowHideColumns();
                        this.LoadSite();
                        CustomTabDefault.DeleteJsonTest(folder);
                        CustomTabDefault.SetIsDirty(true);
                        Box.ResetChartCache(true);
                    }
                }
            }
        }

        public RelayCommand ImportTestCommand
        {
            get
            {
                return this.importTestCommand ?? (this.importTestCommand = new RelayCommand(() =>
                {
                    this.ImportTest();
                }));
            }
        }

        /// <summary>
        /// Internal entry point that runs the same import as ImportTestCommand.
        /// </summary>
        internal void ImportTestDialog()
        {
            ImportTest();
        }

        /// <summary>
        /// Elab test importation
        /// </summary>
        public void ImportTest()
        {
            var importFolder = SelectImportTest();
            if (!string.IsNullOrEmpty(importFolder))
            {
                // GetFileName on a folder path yields its last segment, e.g. ...\TEST_3 gives
                // TEST_3. A drive root such as C:\ yields an empty name and the "No valid test
                // selected" message.
                var folderName = Path.GetFileName(importFolder);
                if (!string.IsNullOrEmpty(folderName))
                {
                    if (folderName.StartsWith("TEST_", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Only the first file whose name begins with TEST, in any case, is
                        // considered; the .dat extension check below then decides whether anything
                        // is imported.
                        string filepath = Directory.GetFiles(importFolder).FirstOrDefault(x => Path.GetFileName(x).StartsWith("TEST", StringComparison.InvariantCultureIgnoreCase));
                        if (!string.IsNullOrEmpty(filepath))
                        {
                            if (".dat".Equals(Path.GetExtension(filepath), StringComparison.InvariantCultureIgnoreCase))
                            {
                                // TEST_ folders are imported only outside ImportElab mode; in that
                                // mode the user is told to pick a VERT_ folder instead.
                                if (this.TipoTest != "ImportElab")
                                {
                                    Test test = ImportNewTest(filepath);
                                    if (test == null)
                                    {
                                        MessageBox.Show("Error importing test", "Import Failed", MessageBoxButton.OK, MessageBoxImage.Error);
                                        return;
                                    }
                                }
                                else
                                {
                                    MessageBox.Show("No valid test selected from SDMT Elab", "Import Failed", MessageBoxButton.OK, MessageBoxImage.Error);
                                    return;
                                }
                            }
                        }
                    }
                    else if (folderName.StartsWith("VERT_", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Legacy folders need a file whose name begins with VERT_, and it must be
                        // .dat to be parsed.
                        string filepath = Directory.GetFiles(importFolder).FirstOrDefault(x => Path.GetFileName(x).StartsWith("VERT_", StringComparison.InvariantCultureIgnoreCase));
                        if (!string.IsNullOrEmpty(filepath))
                        {
                            if (".dat".Equals(Path.GetExtension(filepath), StringComparison.InvariantCultureIgnoreCase))
                            {
                                // The legacy format is parsed only in ImportElab mode; in any
                                // other mode an error is shown and the method returns before
                                // reloading.
                                switch (this.TipoTest)
                                {
                                    case "ImportElab":
                                        this.ImportOldTest(filepath);
                                        break;
                                    default:
                                        MessageBox.Show("No valid test selected from SDMT Pro", "Import Failed", MessageBoxButton.OK, MessageBoxImage.Error);
                                        return;
                                }
                            }
                        }
                    }
                    // Reached after a successful import and also when no usable .dat file was
                    // found, so the site is reloaded in both cases.
                    EnableButtonsMessage message = new EnableButtonsMessage { Content = "ChangeVertical" };
                    Messenger.Default.Send(message);
                    this.LoadSite();
                }
                else
                {
                    MessageBox.Show("No valid test selected", "Import Failed", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Deserializes the TEST .dat file as an XML Test and gives it the site's next TEST_N
        /// folder and an Order one past the current count, then saves it. Each kind of companion
        /// data is copied from the import folder only when the test's flags say it exists. Any
        /// exception is logged and null returned, so ImportTest shows an error; nothing saved
        /// earlier is undone here.
        /// </summary>
        private Test ImportNewTest(string importTest)
        {
            Test test = null;
            try
            {
                System.Xml.Serialization.XmlSerializer XTest = new System.Xml.Serialization.XmlSerializer(typeof(Test));
                int nextId = ReportDataSource.CurrentSite.NextVertId();
                string foldername = $"TEST_{nextId}";

                using (StreamReader reader = new StreamReader(importTest))
                {
                    test = (Test)XTest.Deserialize(reader);
                    
                    List<Test> tests = ReportDataSource.GetTests();

                    // Order is 1-based and appended: with three existing tests the imported one
                    // gets Order 4.
                    test.Order = tests.Count + 1;

                    test.FolderName = foldername;

                    ReportDataSource.SaveTest(test);

                    string importFolder = Path.GetDirectoryName(importTest);
                    // Target folder for all companion data below: the site folder plus the new
                    // TEST_N name, not the name of the imported folder.
                    string filefolder = Path.Combine(ReportDataSource.SiteFolder, foldername);

                    // Check for calibration and inclinations
                    test.HasCalibration = ReportDataSource.CheckCalibration(importFolder);
                    // Calibration and inclination are checked in the source folder, since the
                    // target folder has no data yet.
                    test.HasInclination = ReportDataSource.CheckInclination(importFolder);

                    // Load calibration
                    if (test.HasCalibration)
                    {
                        var calt = ReportDataSource.LoadDmtCalibration(importFolder);
                        if (calt != null)
                            ReportDataSource.SaveDmtCalibration(calt, filefolder);
                    }

                    // Load DMTs
                    if (test.IsDmtActive > 0)
                    {
                        var dmt = ReportDataSource.LoadDmt(importFolder);
                        if (dmt != null)
                            ReportDataSource.SaveElabDmt(dmt, filefolder);
                    }

                    // Load Dissipations
                    if (test.IsDissActive > 0)
                    {
                        List<Dissipazione> dissipazioniCurrentTest;
                        dissipazioniCurrentTest = ReportDataSource.LoadDissipazioni(importFolder);
                        foreach (Dissipazione dissipazione in dissipazioniCurrentTest)
                        {
                            ReportDataSource.SaveDissipazione(dissipazione, filefolder);
                        }
                    }

                    // Load LoadCycles 
                    if (test.IsLoadCyclesActive > 0)
                    {
                        List<LoadCycle> lc = new List<LoadCycle>();
                        lc = ReportDataSource.LoadLoadCycles(importFolder);
                        foreach (var l in lc)
                        {
                            ReportDataSource.SaveLoadCycle(l, filefolder);
                        }
                    }

                    // Load Seismic Tests
                    if (test.IsVsActive > 0)
                    {
                        // GetDatFiles lists which of PI.dat and TI.dat exist in the VS subfolder,
                        // as lower-case tokens compared in the loop below.
                        var importWaveDat = GetDatFiles(importFolder, "VS");
                        var wave = "S";
                        // The S-wave acquisition is resaved only when loading returned a list.
                        List<SeismicData> vsAcquire = ReportDataSource.LoadVxAcquire(importFolder, wave);
                        ListaElaborazioniTrueInterval tiVs = null;
                        if (vsAcquire != null)
                            ReportDataSource.SaveVxAcquire(vsAcquire, wave, filefolder);

                        if (importWaveDat.Count > 0)
                        {
                            foreach (var e in importWaveDat)
                            {
                                // TI data is loaded and resaved through ReportDataSource.
                                if (e == "ti.dat")
                                {
                                    tiVs = ReportDataSource.LoadElabTI(importFolder, wave);
                                    if (tiVs != null)
                                        ReportDataSource.SaveElabTI(tiVs, wave, filefolder);
                                }
                                // PI.dat is copied as a file instead, and then reprocessed for the
                                // new folder by a TestViewModel bound to this test. File.Copy does
                                // not overwrite, so an existing target PI.dat throws and the whole
                                // import returns null.
                                if (e == "pi.dat")
                                {
                                    TestViewModel vm = new TestViewModel();
                                    vm.Test = test;
                                    string fit = Path.Combine(importFolder, "VS", "PI.dat");
                                    string fot = Path.Combine(filefolder, "VS", "PI.dat");
                                    File.Copy(fit, fot);
                                    vm.ElabPINew(filefolder, wave, true);
                                }
                            }
                        }
                    }

                    // The P-wave branch mirrors the S-wave one but reads the VP subfolder, with
                    // the PI and TI checks in the opposite order.
                    if (test.IsVpActive > 0)
                    {
                        var wave = "P";
                        var vpAcquire = ReportDataSource.LoadVxAcquire(importFolder, wave);
                        if (vpAcquire != null)
                            ReportDataSource.SaveVxAcquire(vpAcquire, wave, filefolder);

                        var importWaveDat = GetDatFiles(importFolder, "VP");
                        if (importWaveDat.Count > 0)
                        {
                            foreach (var e in importWaveDat)
                            {
                                if (e == "pi.dat")
                                {
                                    TestViewModel vm = new TestViewModel();
                                    vm.Test = test;
                                    string fit = Path.Combine(importFolder, "VP", "PI.dat");
                                    string fot = Path.Combine(filefolder, "VP", "PI.dat");
                                    File.Copy(fit, fot);
                                    vm.ElabPINew(filefolder, wave, true);
                                }
                                if (e == "ti.dat")
                                {
                                    var tiVp = ReportDataSource.LoadElabTI(importFolder, wave);
                                    if (tiVp != null)
                                        ReportDataSource.SaveElabTI(tiVp, wave, filefolder);
                                }
                            }
                        }
                    }

                    // Load INC
                    if (test.HasInclination)
                    {
                        // Inclinations are copied only when HasInclination, computed above from
                        // the source folder, is true.
                        var inc = ReportDataSource.LoadInclinazioni(importFolder);
                        if (inc != null)
                            ReportDataSource.SaveInclinazioni(inc, filefolder);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Wl("ImportNewTest", e, true, true);
                test = null;
            }
            return test;
        }

        /// <summary>
        /// Checks importFolder\wave for PI.dat and TI.dat and returns "pi.dat" then "ti.dat" for
        /// the files present. For example, a folder holding only TI.dat gives the one-item list
        /// ["ti.dat"], and an empty result skips both branches in the callers.
        /// </summary>
        private List<string> GetDatFiles(string importFolder, string wave)
        {
            List<string> datFiles = new List<string>();
            if (File.Exists(Path.Combine(importFolder, wave, "PI.dat")))
                datFiles.Add("pi.dat");
            if (File.Exists(Path.Combine(importFolder, wave, "TI.dat")))
                datFiles.Add("ti.dat");
            return datFiles;
        }

        /// <summary>
        /// Parses a legacy VERT file with LoadOldTest, then assigns the next TEST_N folder, an
        /// appended Order and the test's default colour, and saves it. LegacyMethods then brings
        /// the remaining data from the source folder into the new site folder. A parse failure
        /// shows an error and returns null.
        /// </summary>
        private Test ImportOldTest(string importTest)
        {
            var test = this.LoadOldTest(importTest);
            if (test != null)
            {
                var nexId = ReportDataSource.CurrentSite.NextVertId();
                var folderName = $"TEST_{nexId}";

                List<Test> tests = ReportDataSource.GetTests();
                test.Order = tests.Count + 1;
                test.FolderName = folderName;
                Color newcolor = test.DefaultColor();
                // A WPF Color's ToString gives the #AARRGGBB form, which is what RGBColor stores
                // here.
                test.RGBColor = newcolor.ToString();
                ReportDataSource.SaveTest(test);
                LegacyMethods.LoadLegacyTestData(Path.GetDirectoryName(importTest), Path.Combine(ReportDataSource.SiteFolder, test.FolderName), test);
            }
            else
            {
                MessageBox.Show("Error importing test", "Import Failed", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return test;
        }

        private Test LoadOldTest(string importTest)
        {
            Test test = null;
            try
            {
                test = new Test();

                int i = 0;
                using (StreamReader reader = new StreamReader(importTest, Encoding.Default))
                {
                    string line;
                    double val;

                    while ((line = reader.ReadLine()) != null)
                    {
                        switch (i)
                        {
                            // Name
                            case 0:
                                // Every VERT in the first line is replaced by TEST, e.g. "VERT_2"
                                // becomes "TEST_2".
                                test.Name = line.Replace("VERT", "TEST");
                                break;
                            // Remark
                            case 5:
                                test.Remark = line;
                                break;
                            // Date and time
                            case 6:
                                DateTime date;
                                // Dates are parsed with Constants.CultureIT and treated as local
                                // time.
                                if (DateTime.TryParse(line, Constants.CultureIT, DateTimeStyles.AssumeLocal, out date))
                                {
                                    test.Date = date;
                                }
                                else
                                {
                                    test.Date = DateTime.Today;
                                }
                                break;
                            // Coordinates
                            case 7:
                                // Expects the form "lat [hemisphere] - lon [hemisphere]" split on
                                // '-'. For example, "45.1 N - 9.2 W" gives 45.1 and -9.2: only S
                                // and W negate, and any other letter keeps the value positive.
                                // With fewer than two parts both coordinates stay 0.
                                double lat = 0.0d, lon = 0.0d;
                                var coords = line.Split(new char[] { '-' });
                                if (coords.Length >= 2)
                                {
                                    coords[0] = coords[0].Trim();
                                    coords[1] = coords[1].Trim();
                                    var lelem = coords[0].Split(new char[] { ' ' });
                                    if (lelem.Length >= 1 &&
                                        double.TryParse(lelem[0], System.Globalization.NumberStyles.Number, Constants.CultureUS, out lat))
                                    {
                                        if (lelem.Length > 1 && lelem[1].ToUpper().Equals("S"))
                                            lat = -lat;
                                    }
                                    lelem = coords[1].Split(new char[] { ' ' });
                                    if (lelem.Length >= 1 &&
                                        double.TryParse(lelem[0], System.Globalization.NumberStyles.Number, Constants.CultureUS, out lon))
                                    {
                                        if (lelem.Length > 1 && lelem[1].ToUpper().Equals("W"))
                                            lon = -lon;
                                    }
                                }
                                test.GPS.Latitude = lat;
                                test.GPS.Longitude = lon;
                                break;
                            // Zabs
                            case 8:
                                // Numeric fields use Constants.CultureUS, so the legacy file is
                                // read with that culture's decimal separator.
                                if (double.TryParse(line, System.Globalization.NumberStyles.Number, Constants.CultureUS, out val))
                                {
                                    test.Zabs = val;
                                }
                                break;
                            // Zstrat
                            case 9:
                                if (double.TryParse(line, System.Globalization.NumberStyles.Number, Constants.CultureUS, out val))
                                {
                                    test.Zw = val;
                                }
                                break;
                            // IsDmtActive
                            case 10:
                                int intval;
                                if (int.TryParse(line, out intval))
                                {
                                    test.IsDmtActive = intval;
                                }
                                break;
                            // IsVsActive
                            case 11:
                                if (int.TryParse(line, out intval))
                                {
                                    test.IsVsActive = intval;
                                }
                                break;
                            // IsVpActive
                            case 12:
                                if (int.TryParse(line, out intval))
                                {
                                    // Any nonzero legacy Vp flag is stored as 2 and zero stays 0,
                                    // e.g. a 1 in the file becomes IsVpActive = 2.
                                    test.IsVpActive = intval != 0 ? 2 : 0;
                                }
                                break;
                            // IsDissActive
                            case 13:
                                if (int.TryParse(line, out intval))
                                {
                                    test.IsDissActive = intval;
                                }
                                break;
                        }
                        i++;
                    }
                }
                // Gamma and U come from separate legacy files in the same folder, read after the
                // main file has been closed.
                test.Gamma = LegacyMethods.LoadLegacyGamma(Path.GetDirectoryName(importTest));
                test.U = LegacyMethods.LoadLegacyU(Path.GetDirectoryName(importTest));
            }
            catch (Exception e)
            {
                Log.Wl("ImportOldTest", e, true, true);
                test = null;
            }
            return test;
        }

        /// <summary>
        /// Opens the picker at the last opened folder and records the new choice only when the user
        /// confirms. A cancel returns null, which ImportTest treats as nothing to do.
        /// </summary>
        private string SelectImportTest()
        {
            using (FolderBrowserDialog fbd = new FolderBrowserDialog())
            {
                fbd.ShowNewFolderButton = false;
                fbd.SelectedPath = MainViewModel.LastOpenedFolder;
                if (this.tipoTest == "ImportElab")
                    fbd.Description = "Import DMT Elab data selecting a folder named VERT_N, where N is a number";
                else
                    fbd.Description = "Import SDMT Pro data selecting a folder named TEST_N, where N is a number";
                if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    MainViewModel.LastOpenedFolder = fbd.SelectedPath;
                    return fbd.SelectedPath;
                }
            }
            return null;
        }

        /// <summary>
        /// Asks CopyWindow for a new name, then reserves a TEST_N entry in the project file and
        /// creates that folder. It writes a renamed, recoloured TEST.dat, copies every other
        /// top-level file and one level of subfolders, then reopens the site so the copy is loaded
        /// from disk. Exceptions are logged and reported with the same message as a failed
        /// reservation.
        /// </summary>
        internal void CopyTest(string name, string folderName)
        {
            try
            {
                System.Windows.Window win = System.Windows.Window.GetWindow(System.Windows.Application.Current.MainWindow);
                CopyWindow copyWindow = new CopyWindow(win, name, folderName);
                if (copyWindow.ShowDialog() == true)
                {
                    var newName = copyWindow.NewName;
                    string projectName = ReportDataSource.SiteFullPath;
                    // UpdateProjFile appends the new folder entry to the project file and returns
                    // its name, or null on failure, which stops the copy here.
                    var newFolder = UpdateProjFile(projectName);
                    if (newFolder == null)
                    {
                        MessageBox.Show("An error occurred while copying the test", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                    var pdestPath = Path.Combine(ReportDataSource.SiteFolder, newFolder);
                    if (!Directory.Exists(pdestPath))
                    { 
                        Directory.CreateDirectory(pdestPath);
                    }
                    string psourcePrath = Path.Combine(ReportDataSource.SiteFolder, folderName);
                    string souceTestDat = Path.Combine(psourcePrath, "TEST.dat");
                    // TEST.dat is written first and then excluded from the plain file copy by a
                    // substring match on the full path.
                    CreateNewTestFile(souceTestDat, newName, pdestPath);

                    // Copia tutti i file dalla sorgente alla destinazione
                    foreach (var file in Directory.GetFiles(psourcePrath).Where(x => !x.Contains("TEST.dat")).ToArray())
                    {
                        string nomeFile = Path.GetFileName(file);
                        string destPath = Path.Combine(pdestPath, nomeFile);
                        // File.Copy does not overwrite, so a name that already exists in the
                        // destination raises an exception, caught below.
                        File.Copy(file, destPath);
                    }

                    // Copia tutti i sottodirectory dalla sorgente alla destinazione
                    foreach (string directory in Directory.GetDirectories(psourcePrath))
                    {
                        string nomeDir = Path.GetFileName(directory);
                        string destPath = Path.Combine(pdestPath, nomeDir);

                        if (!Directory.Exists(destPath))
                        {
                            Directory.CreateDirectory(destPath);
                        }

                        foreach (string file in Directory.GetFiles(directory))
                        {

                            string nomeFile = Path.GetFileName(file);
                            string destPathFile = Path.Combine(destPath, nomeFile);
                            File.Copy(file, destPathFile);
                        }
                    }

                    // Reopening the site from its project file picks up both the new entry and the
                    // copied folder.
                    ReportDataSource.OpenSite(ReportDataSource.SiteFullPath);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("CopyTest",ex.Message,"");
                MessageBox.Show("An error occurred while copying the test","Error",MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Loads the source TEST.dat as XML, sets Name to the new name and replaces RGBColor with a
        /// variant from NewColor. The file is written only when both Name and RGBColor elements
        /// exist; otherwise no TEST.dat is created in the new folder.
        /// </summary>
        private void CreateNewTestFile(string testFile, string newName, string newFolder)
        {
            if (File.Exists(testFile))
            {
                var xDoc = System.Xml.Linq.XDocument.Load(testFile);
                var elemName = xDoc.Root.Element("Name");
                if (elemName != null)
                {
                    elemName.Value = newName;
                    var elemColor = xDoc.Root.Element("RGBColor");
                    if (elemColor != null)
                    {
                        var exColor = elemColor.Value;
                        var eColor = GetColor(exColor);
                        var eNewColor = NewColor(eColor);
                        // For a colour built by FromArgb, Name is its ARGB hex, so the result
                        // carries an opaque alpha. For example, #7F5034 scales to (76, 48, 31) and
                        // is stored as #FF4C301F.
                        elemColor.Value = "#" + eNewColor.Name.ToUpper();
                        var destfile = Path.Combine(newFolder, "TEST.dat");
                        xDoc.Save(destfile);
                    }
                }
            }
        }

        /// <summary>
        /// Chooses the output layout from the length of the original string; for example, a
        /// 7-character #RRGGBB original yields #RRGGBB built from R, G and B. Any length other than
        /// 4, 5, 7 or 9 throws FormatException.
        /// </summary>
        private string ColorToHtmlFormatted(System.Drawing.Color colore, string formatoOriginale)
        {
            // Rileva il formato in base alla lunghezza della stringa originale
            if (formatoOriginale.Length == 4) // #RGB
            {
                return string.Format("#{0:X1}{1:X1}{2:X1}", colore.R, colore.G, colore.B);
            }
            else if (formatoOriginale.Length == 5) // #RGBA
            {
                return string.Format("#{0:X1}{1:X1}{2:X1}{3:X1}", colore.R, colore.G, colore.B, colore.A);
            }
            else if (formatoOriginale.Length == 7) // #RRGGBB
            {
                return string.Format("#{0:X2}{1:X2}{2:X2}", colore.R, colore.G, colore.B);
            }
            else if (formatoOriginale.Length == 9) // #RRGGBBAA
            {
                return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", colore.R, colore.G, colore.B, colore.A);
            }
            else
            {
                throw new FormatException("Formato colore sconosciuto.");
            }
        }

        /// <summary>
        /// Darkens by scaling each channel to 60% with truncation, e.g. (200, 100, 50) becomes
        /// (120, 60, 30). If every channel then becomes 0, it brightens to 140% clamped at 255
        /// instead, e.g. (1, 1, 1) stays (1, 1, 1), and pure black stays black. The result is
        /// always opaque.
        /// </summary>
        private System.Drawing.Color NewColor(System.Drawing.Color color)
        {
            int newR = Clamp((int)(color.R * 0.6), 0, 255);
            int newG = Clamp((int)(color.G * 0.6), 0, 255);
            int newB = Clamp((int)(color.B * 0.6), 0, 255);

            if (newR == 0 && newG == 0 && newB == 0)
            {
                newR = Clamp((int)(color.R * 1.4), 0, 255);
                newG = Clamp((int)(color.G * 1.4), 0, 255);
                newB = Clamp((int)(color.B * 1.4), 0, 255);
            }
            return System.Drawing.Color.FromArgb(newR, newG, newB);
        }

        /// <summary>
        /// Bounds are inclusive; a value equal to min or max is returned unchanged.
        /// </summary>
        int Clamp(int value, int min, int max)
        {
            if (value < min) return min;
            if (value > max) return max;
            return value;
        }

        /// <summary>
        /// A string failing IsValidHexColor is replaced by the default #808080, which passes, so
        /// the loop body runs at most once before ColorTranslator parses the value.
        /// </summary>
        private System.Drawing.Color GetColor(string colorHex)
        {
            while (!IsValidHexColor(colorHex))
            {
                colorHex = "#808080"; // Colori di default se la stringa non è valida
            }
            return System.Drawing.ColorTranslator.FromHtml(colorHex);
        }

        /// <summary>
        /// Accepts '#' followed by 3, 4, 6 or 8 characters that int.TryParse reads as hexadecimal.
        /// For example, #1A2B3C passes, while #12G has a valid length but fails the parse; null,
        /// empty or no leading '#' fail at once.
        /// </summary>
        private bool IsValidHexColor(string hex)
        {
            if (string.IsNullOrEmpty(hex) || !hex.StartsWith("#"))
            {
                return false;
            }

            if (hex.Length != 4 && hex.Length != 5 && hex.Length != 7 && hex.Length != 9)
            {
                return false;
            }

            int temp;
            return int.TryParse(hex.Substring(1), System.Globalization.NumberStyles.HexNumber, null, out temp);
        }

        /// <summary>
        /// Reads the project XML and collects the numbers of Tests/Test Folder attributes that
        /// start with TEST_. It appends a Test element for the highest number plus one and saves
        /// the file in place; for example, TEST_1 and TEST_4 give TEST_5, and gaps are not reused.
        /// Any error, including a folder such as TEST_A that int.Parse rejects, is logged and
        /// returns null.
        /// </summary>
        private string UpdateProjFile(string projectName)
        {
            try
            {
                var xDoc = System.Xml.Linq.XDocument.Load(projectName);
                var testList = xDoc.Root
                    .Element("Tests")
                    .Elements("Test")
                    .Select(t => t.Attribute("Folder")?.Value)
                    .Where(v => v != null && v.StartsWith("TEST_"))
                    .Select(v => int.Parse(v.Replace("TEST_", "")))
                    .ToList();

                // Numbering starts at 1 when the project lists no TEST_ folders.
                int nextId = testList.Any() ? testList.Max() + 1 : 1;

                System.Xml.Linq.XElement elem2 = new System.Xml.Linq.XElement("Test", new System.Xml.Linq.XAttribute("Folder", $"TEST_{nextId}"));
                xDoc.Root.Element("Tests").Add(elem2);
                xDoc.Save(projectName);
                return $"TEST_{nextId}";
            }
            catch (Exception ex)
            {
                Log.WriteLog("UpdateProjFile",ex.Message,"");
                return null;
            }
        }
    }
}
