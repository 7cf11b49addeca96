/*
 * Drives the report page: it turns the enabled tests and saved graph options into per-test report
 * choices, then builds a .docx report from the loaded test data. PageLoaded fills a fresh
 * PageOptions from GraphOptions and each test's active modes. It also sets which groups of choices
 * are visible and whether the Open Report button works. CreateReport asks for a path and resets
 * the site-wide bounds through LoadGraphData, then loads every enabled test with LoadTest. It
 * hands the results to ReportGenerator in a fixed page order and saves. The last saved path is
 * kept through CustomTabDefault, and generator progress arrives as ProgressMessage through the
 * MvvmLight messenger.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using Sdmt.BusinessObjects;
using Sdmt.Classes;
using Sdmt.Model;
using Sdmt.Properties;
using Sdmt.View;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Sdmt.ViewModel
{
    public class ReportViewModel : GraphsViewModelBase
    {
        #region variables

        /// <summary>
        /// Backing field of ProgressBarVisibility. MouseOn and MouseOff toggle it around report
        /// generation.
        /// </summary>
        private Visibility isComboBoxVisible;
        /// <summary>
        /// Starts Collapsed in the constructor. It turns Visible from the start of CreateReport's
        /// work until the pages are built, and goes back to Collapsed before the file is saved.
        /// </summary>
        public Visibility ProgressBarVisibility
        {
            get => isComboBoxVisible;
            set
            {
                if (isComboBoxVisible != value)
                {
                    isComboBoxVisible = value;
                    RaisePropertyChanged("ProgressBarVisibility");
                }
            }
        }

        private RelayCommand openOptionsDialogCommand;

        /// <summary>
        /// Created on first read and reused afterwards, so bindings always get the same command
        /// instance. The other lazy commands in this class follow the same pattern.
        /// </summary>
        public RelayCommand OpenOptionsDialogCommand => openOptionsDialogCommand ??= new RelayCommand(OpenOptionsDialog);

        private RelayCommand openReportCommand;

        public RelayCommand OpenReportCommand => openReportCommand ??= new RelayCommand(OpenReport);

        private bool _isBusy;
        /// <summary>
        /// Like most properties here, the setter raises PropertyChanged only when the value really
        /// changes.
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (_isBusy != value)
                {
                    _isBusy = value;
                    RaisePropertyChanged("IsBusy");
                }
            }
        }

        #region progress

        private int _progress;
        /// <summary>
        /// Unlike the guarded setters, this one raises PropertyChanged on every assignment, even
        /// with an equal value. UpdateProgress writes it as a whole percentage.
        /// </summary>
        public int Progress
        {
            get => _progress; set
            {
                _progress = value;
                RaisePropertyChanged("Progress");
            }
        }

        private string _status;

        /// <summary>
        /// Raises PropertyChanged on every assignment, without comparing to the old value.
        /// </summary>
        public string Status
        {
            get => _status;
            set
            {
                _status = value;
                RaisePropertyChanged("Status");
            }
        }
        private BackgroundWorker _backgroundWorker;
        #endregion

        bool isOverlayEnable;

        /// <summary>
        /// True only when PageLoaded finds more than one enabled test, since a site overlay needs
        /// at least two tests.
        /// </summary>
        public bool IsOverlayEnable
        {
            get => isOverlayEnable;
            set
            {
                if (isOverlayEnable != value)
                {
                    isOverlayEnable = value;
                    RaisePropertyChanged("IsOverlayEnable");
                }
            }
        }

        private bool isOverlayPositionEnable;

        public bool IsOverlayPositionEnable
        {
            get => isOverlayPositionEnable;
            set
            {
                if (isOverlayPositionEnable != value)
                {
                    isOverlayPositionEnable = value;
                    RaisePropertyChanged("IsOverlayPositionEnable");
                }
            }
        }

        /// <summary>
        /// Starts true, but PageLoaded recomputes it from whether the stored report file exists,
        /// before the user can click.
        /// </summary>
        private bool isButtonEnabled = true;
        private bool IsEnabled;


        /// <summary>
        /// Gates the Open Report command. Every path that sets it checks File.Exists on a report
        /// path: the stored one, or the one just saved.
        /// </summary>
        public bool IsButtonEnabled
        {
            get => isButtonEnabled;
            set
            {
                if (isButtonEnabled != value)
                {
                    isButtonEnabled = value;
                    RaisePropertyChanged("IsButtonEnabled");
                }
            }
        }

        /// <summary>
        /// All four Vs/Vp visibility flags start true, but PageLoaded resets them to false when a
        /// site is open. It sets one back to true only if some enabled test runs in that mode.
        /// </summary>
        private bool isVsTiVisible = true;

        public bool IsVsTiVisible
        {
            get => isVsTiVisible;
            set
            {
                if (isVsTiVisible != value)
                {
                    isVsTiVisible = value;
                    RaisePropertyChanged("IsVsTiVisible");
                }
            }
        }

        private bool isVsPiVisible = true;

        public bool IsVsPiVisible
        {
            get => isVsPiVisible;
            set
            {
                if (isVsPiVisible != value)
                {
                    isVsPiVisible = value;
                    RaisePropertyChanged("IsVsPiVisible");
                }
            }
        }

        private bool isVpTiVisible = true;
        public bool IsVpTiVisible
        {
            get => isVpTiVisible;
            set
            {
                if (isVpTiVisible != value)
                {
                    isVpTiVisible = value;
                    RaisePropertyChanged("IsVpTiVisible");
                }
            }
        }

        private bool isVpPiVisible = true;
        public bool IsVpPiVisible
        {
            get => isVpPiVisible;
            set
            {
                if (isVpPiVisible != value)
                {
                    isVpPiVisible = value;
                    RaisePropertyChanged("IsVpPiVisible");
                }
            }
        }
        #endregion

        /// <summary>
        /// Opens the report path stored by CustomTabDefault, which CreateReport writes after a
        /// successful save. If the file is gone, it shows an error and disables the button, so it
        /// can't be clicked again until a later check finds a file.
        /// </summary>
        private void OpenReport()
        {
            var dir = Path.GetDirectoryName(ReportDataSource.SiteFullPath);
            string doc = CustomTabDefault.GetReportData();
            //open in default aplication

            if (File.Exists(doc))
            {
                // UseShellExecute = true lets a document path be started through the shell, which
                // opens it in the application associated with its extension instead of treating it
                // as an executable.
                var process = new Process
                {
                    StartInfo =
                {
                    FileName = doc,
                    UseShellExecute = true,
                },
                };
                process.Start();
            }
            else
            {
                MessageBox.Show("Report not found", "Errore", MessageBoxButton.OK, MessageBoxImage.Error);
                IsButtonEnabled = false;
            }

        }
        /// <summary>
        /// Shows the options dialog modally over ReportDataSource.CurrentOptions. Nothing changes
        /// if the dialog is dismissed. On confirmation, it applies a new UI language if needed and
        /// then always broadcasts OptionsChangedMessage so other listeners can refresh.
        /// </summary>
        private void OpenOptionsDialog()
        {
            var curDir = AppDomain.CurrentDomain.BaseDirectory;
            OptionView dlg = new OptionView(ReportDataSource.CurrentOptions, "6");
            if (dlg.ShowDialog().Value)
            {
                // The CultureInfo constructor throws CultureNotFoundException when the stored
                // language name is not a valid culture.
                var culture = new System.Globalization.CultureInfo(ReportDataSource.CurrentOptions.GeneralOptions.Language);
                // Comparing names skips the culture switch and resource reload when the language
                // is unchanged.
                if (culture.Name != System.Globalization.CultureInfo.CurrentUICulture.Name)
                {
                    // DefaultThreadCurrentUICulture covers threads created later, while the
                    // current-thread assignment covers the UI thread already running.
                    // CultureResources then swaps the localized resources.
                    System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = culture;
                    System.Threading.Thread.CurrentThread.CurrentUICulture = culture;
                    System.Globalization.CultureInfo.CurrentUICulture = culture;
                    CultureResources.ChangeCulture(culture);
                }

                // Sent whether or not the culture changed. Language carries the resolved culture
                // name, not the raw option string.
                OptionsChangedMessage message = new OptionsChangedMessage
                {
                    Content = "Changed",
                    Language = culture.Name,
                };
                Messenger.Default.Send(message);
            }
        }
        #region properties
        /// <summary>
        /// Replaced by LoadGraphData with every test from the data source, including disabled ones.
        /// </summary>
        private ObservableCollection<Test> tests;

        public ObservableCollection<Test> Tests
        {
            get => tests; set
            {
                if (tests != value)
                {
                    tests = value;
                    RaisePropertyChanged("Tests");
                }
            }
        }

        /// <summary>
        /// The test currently being loaded or paged. CreateReport reassigns it inside each loop, so
        /// it always points at the test whose pages are being added.
        /// </summary>
        private GraphTest graphTest;

        public GraphTest GraphTest
        {
            get => graphTest; set
            {
                if (graphTest != value)
                {
                    graphTest = value;
                    RaisePropertyChanged("GraphTest");
                }
            }
        }

        /// <summary>
        /// Rebuilt for each report with one entry per enabled test. Each entry's TestNum equals its
        /// position in the list.
        /// </summary>
        private ObservableCollection<GraphTest> graphTestList;

        public ObservableCollection<GraphTest> GraphTestList
        {
            get => graphTestList; set
            {
                if (graphTestList != value)
                {
                    graphTestList = value;
                    RaisePropertyChanged("GraphTestList");
                }
            }
        }

        private bool dmtLicense;

        /// <summary>
        /// PageLoaded sets all three license flags to true before building options. The DMT, VS and
        /// VP branches there test these flags next to each test's active mode.
        /// </summary>
        public bool DmtLicense
        {
            get => dmtLicense; set
            {
                if (dmtLicense != value)
                {
                    dmtLicense = value;
                    RaisePropertyChanged("DmtLicense");
                }
            }
        }

        private bool vsLicense;

        public bool VsLicense
        {
            get => vsLicense; set
            {
                if (vsLicense != value)
                {
                    vsLicense = value;
                    RaisePropertyChanged("VsLicense");
                }
            }
        }

        private bool vpLicense;

        public bool VpLicense
        {
            get => vpLicense; set
            {
                if (vpLicense != value)
                {
                    vpLicense = value;
                    RaisePropertyChanged("VpLicense");
                }
            }
        }
        #endregion

        #region properties
        private bool debug;
        #endregion

        #region graphic variable
        private double maxAbsZ;
        /// <summary>
        /// Site-wide top elevation across loaded tests. LoadGraphData seeds it at -1000, so the
        /// first test's ground elevation replaces it.
        /// </summary>
        public double MaxAbsZ
        {
            get => maxAbsZ;
            set
            {
                if (maxAbsZ != value)
                {
                    maxAbsZ = value;
                    RaisePropertyChanged("MaxAbsZ");
                }
            }
        }
        private double minAbsZ;
        /// <summary>
        /// Site-wide bottom elevation. LoadGraphData seeds it at 0, and LoadTest only ever lowers
        /// it with Math.Min.
        /// </summary>
        public double MinAbsZ
        {
            get => minAbsZ;
            set
            {
                if (minAbsZ != value)
                {
                    minAbsZ = value;
                    RaisePropertyChanged("MinAbsZ");
                }
            }
        }

        private bool canShowWater = false;
        /// <summary>
        /// PageLoaded sets it from whatever GraphTestList holds at that moment. It is true only
        /// when every entry shares one Zw; an empty list gives a distinct count of 0, so false.
        /// </summary>
        public bool CanShowWater
        {
            get => canShowWater;
            set
            {
                if (canShowWater != value)
                {
                    canShowWater = value;
                    RaisePropertyChanged("CanShowWater");
                }
            }
        }

        private string progressHeader ;

        /// <summary>
        /// Set only by UpdateProgress when a message carries a header. PageLoaded clears it to an
        /// empty string.
        /// </summary>
        public string ProgressHeader
        {
            get => progressHeader; set
            {
                if (progressHeader != value)
                {
                    progressHeader = value;
                    RaisePropertyChanged("ProgressHeader");
                }
            }
        }

        private string progressStep;

        /// <summary>
        /// Set by UpdateProgress from each message's StepDescription. CreateReport's final
        /// ProgressMessage puts the report-created text here.
        /// </summary>
        public string ProgressStep
        {
            get => progressStep; set
            {
                if (progressStep != value)
                {
                    progressStep = value;
                    RaisePropertyChanged("ProgressStep");
                }
            }
        }

        private ObservableCollection<string> icons;

        /// <summary>
        /// Cleared together with Messages both at page load and at the start of each report.
        /// </summary>
        public ObservableCollection<string> Icons
        {
            get => icons; set
            {
                if (icons != value)
                {
                    icons = value;
                    RaisePropertyChanged("Icons");
                }
            }
        }
        #endregion

        private ObservableCollection<string> messages;

        public ObservableCollection<string> Messages
        {
            get => messages; set
            {
                if (messages != value)
                {
                    messages = value;
                    RaisePropertyChanged("Messages");
                }
            }
        }

        private string labelColor;

        public string LabelColor
        {
            get => labelColor;
            set
            {
                if (value != labelColor)
                {
                    labelColor = value;
                    RaisePropertyChanged("LabelColor");
                }
            }
        }

        /// <summary>
        /// Creates the bound collections and wires the background worker's handlers once, for the
        /// life of the view model.
        /// </summary>
        public ReportViewModel()
        {
            ProgressBarVisibility = Visibility.Collapsed;
            Tests = new ObservableCollection<Test>();
            GraphTestList = new ObservableCollection<GraphTest>();
            Messages = new ObservableCollection<string>();
            Icons = new ObservableCollection<string>();
            Messages.Clear();
            Icons.Clear();
            // Handlers are attached only here, so a second subscription would run each handler
            // twice per event.
            bgWorker.DoWork += bgWorker_DoWork;
            bgWorker.ProgressChanged += bgWorker_ProgressChanged;
            bgWorker.RunWorkerCompleted += bgWorker_Completed;
            // Must be true before ReportProgress is called, or BackgroundWorker throws
            // InvalidOperationException from bgWorker_DoWork.
            bgWorker.WorkerReportsProgress = true;
        }


        #region Commands

        private string bgWorkerStatus;

        public string BgWorkerStatus
        {
            get => bgWorkerStatus; set
            {
                if (bgWorkerStatus != value)
                {
                    bgWorkerStatus = value;
                    RaisePropertyChanged("BgWorkerStatus");
                }
            }
        }

        private int bgWorkerProgress;

        public int BgWorkerProgress
        {
            get => bgWorkerProgress; set
            {
                if (bgWorkerProgress != value)
                {
                    bgWorkerProgress = value;
                    RaisePropertyChanged("BgWorkerProgress");
                }
            }
        }

        private RelayCommand loadedCommand;

        /// <summary>
        /// Runs PageLoaded every time the view raises its loaded event, so the page state is
        /// rebuilt on each visit.
        /// </summary>
        public RelayCommand LoadedCommand => loadedCommand ??= new RelayCommand(PageLoaded);

        /// <summary>
        /// Rebuilds the whole options page: button state, licenses, a fresh PageOptions, and one
        /// ReportTestOption per enabled test. Per-test defaults come from saved GraphOptions where
        /// present. OptionsChanged runs at the end even when no site is open.
        /// </summary>
        public void PageLoaded()
        {
            Messages.Clear();
            Icons.Clear();

            var dir = Path.GetDirectoryName(ReportDataSource.SiteFullPath);
            // The button reflects only whether the stored report path still exists on disk.
            if (!File.Exists(CustomTabDefault.GetReportData()))
            { IsButtonEnabled = false; }
            else
            { IsButtonEnabled = true; }

            DmtLicense = true;
            VsLicense = true;
            VpLicense = true;

            ProgressHeader = ""; ProgressStep = "";

            // Each load creates a new PageOptions and subscribes OnOptionsChanged to it, so edits
            // made on the page are saved as they happen.
            PageOptions = new ReportPageOptions();
            PageOptions.PropertyChanged += OnOptionsChanged;

            // Routes generator progress messages to UpdateProgress.
            Messenger.Default.Register<ProgressMessage>(this, UpdateProgress);
            // With no current site, no test options are built and only the change notifications at
            // the end fire.
            if (ReportDataSource.CurrentSite != null)
            {
                // While IsLoading is true, OnOptionsChanged does not save, so the half-built
                // PageOptions is never written back over the stored options.
                IsLoading = true;
                LoadGraphOptions(); //Legge il file options

                List<Test> lTests = ReportDataSource.GetTests();
                // Only enabled tests get a ReportTestOption, in list order. CreateReport numbers
                // tests with the same IsEnable filter, so TestNum n indexes the nth entry of
                // PageOptions.TestOptions.
                lTests = lTests.FindAll(x => x.IsEnable);

                // Reset here so that each flag below turns on only when at least one enabled test
                // uses that mode.
                IsVsTiVisible = false; IsVsPiVisible = false; IsVpPiVisible = false; IsVpTiVisible = false;

                PageOptions.GPS = GraphOptions.GPS;
                foreach (Test test in lTests)
                {
                    // Saved per-test options are matched by folder name. A null result means
                    // nothing was saved, and every ternary below then falls back to its default.
                    GraphTestOption graphTestOption = GraphOptions.TestOptions.FirstOrDefault(x => x.TestId == test.FolderName);
                    ReportTestOption reportTestOption = new ReportTestOption() { TestId = test.FolderName, TestName = test.Name };

                    //Dissipazioni
                    if (ReportDataSource.ListaDissipazioni(test.FolderName).Count > 0)
                    { reportTestOption.HasDissipation = true; }
                    else
                    { reportTestOption.HasDissipation = false; }

                    // By default the dissipation choice is ticked whenever the data source lists
                    // dissipations for the test.
                    reportTestOption.Dissipation = reportTestOption.HasDissipation;

                    //Prove
                    if (test.IsDmtActive > 0 && DmtLicense)
                    {
                        reportTestOption.HasData = true;
                        reportTestOption.HasDmt = true;
                        // With DMT active, HasDissipation comes from IsDissActive instead of the
                        // list check. When that makes it false, Dissipation keeps the value set
                        // from the list.
                        reportTestOption.HasDissipation = test.IsDissActive == 0 ? false : true;
                        // Single plots default to true when no saved choice exists. The VS and VP
                        // branches repeat this same assignment.
                        reportTestOption.SinglePlots = graphTestOption != null && graphTestOption.SinglePlots.HasValue ? graphTestOption.SinglePlots.Value : true;
                        if (reportTestOption.HasDissipation)
                        { reportTestOption.Dissipation = graphTestOption != null && graphTestOption.Dissipation.HasValue ? graphTestOption.Dissipation.Value : reportTestOption.HasDissipation; }

                        // Page-level intro and formula choices default to true. Any test with DMT
                        // sets them, and each later DMT test writes the same values again.
                        PageOptions.DmtIntro = GraphOptions.DmtIntro.HasValue ? GraphOptions.DmtIntro.Value : true;
                        PageOptions.Formule = GraphOptions.Formule.HasValue ? GraphOptions.Formule.Value : true;
                    }


                    // Mode flags are cleared before the VS and VP branches. Only a matching branch
                    // turns each flag back on.
                    reportTestOption.HasVs = false; reportTestOption.HasVsPi = false;
                    reportTestOption.HasVp = false; reportTestOption.VsPi = false; reportTestOption.VpBest = false; reportTestOption.VpAll = false ; reportTestOption.VpPi = false;
                    //VS
                    if (test.IsVsActive > 0 && VsLicense)
                    {
                        reportTestOption.HasData = true;
                        // IsVsActive 1 selects the Ti mode with best/all choices, and 2 selects
                        // the pick mode. Any other positive value sets only HasData, SinglePlots
                        // and the intro.
                        if (test.IsVsActive == 1) //Vs da Ti
                        {
                            reportTestOption.HasVs = true;
                            reportTestOption.HasVsPi = false;
                            IsVsTiVisible = true;
                            // Best and all choices default to false, unlike SinglePlots, so these
                            // heavier pages are off until chosen.
                            reportTestOption.VsBest = graphTestOption != null && graphTestOption.VsBest.HasValue ? graphTestOption.VsBest.Value : false;
                            reportTestOption.VsAll = graphTestOption != null && graphTestOption.VsAll.HasValue ? graphTestOption.VsAll.Value : false;
                        }
                        else if (test.IsVsActive == 2) //da pick
                        {
                            reportTestOption.HasVs = false;
                            reportTestOption.HasVsPi = true;
                            reportTestOption.VsPi = graphTestOption != null && graphTestOption.VsPi.HasValue ? graphTestOption.VsPi.Value : false;
                            IsVsPiVisible = true;
                        }
                        reportTestOption.SinglePlots = graphTestOption != null && graphTestOption.SinglePlots.HasValue ? graphTestOption.SinglePlots.Value : true;

                        PageOptions.VsIntro = GraphOptions.VsIntro.HasValue ? GraphOptions.VsIntro.Value : true;
                    }

                    //VP
                    if (test.IsVpActive > 0 && VpLicense)
                    {
                        reportTestOption.HasData = true;
                        // Mirrors the VS branch: 1 sets HasVpTi with best/all choices. 2 sets
                        // HasVp and HasVpPi with the pick choice.
                        if (test.IsVpActive == 1)
                        {
                            reportTestOption.HasVp = false;
                            reportTestOption.HasVpTi = true;
                            reportTestOption.VpBest = graphTestOption != null && graphTestOption.VpBest.HasValue ? graphTestOption.VpBest.Value : false ;
                            reportTestOption.VpAll = graphTestOption != null && graphTestOption.VpAll.HasValue ? graphTestOption.VpAll.Value : false;
                            IsVpTiVisible = true;
                        }
                        else if (test.IsVpActive == 2)
                        {
                            reportTestOption.HasVp = true;
                            reportTestOption.HasVpTi = false;
                            IsVpPiVisible = true; 
                            reportTestOption.VpPi = graphTestOption != null && graphTestOption.VpPi.HasValue ? graphTestOption.VpPi.Value : false;
                            reportTestOption.HasVpPi = true;
                        }
                        reportTestOption.SinglePlots = graphTestOption != null && graphTestOption.SinglePlots.HasValue ? graphTestOption.SinglePlots.Value : true;

                        PageOptions.VpIntro = GraphOptions.VpIntro.HasValue ? GraphOptions.VpIntro.Value : true;
                    }

                    // Added even when no mode is active and HasData stays unset, which keeps list
                    // positions aligned with the enabled-test count.
                    PageOptions.TestOptions.Add(reportTestOption);
                }
                // Overlay plots and their placement are offered only with two or more enabled
                // tests. With one test, overlay is forced off.
                if (lTests.Count > 1)
                {
                    PageOptions.OverlayPlots = GraphOptions.OverlayPlots.HasValue ? GraphOptions.OverlayPlots.Value : true;
                    CanShowWater = GraphTestList.Select(x => x.Zw).Distinct().Count() == 1;
                    
                    IsOverlayEnable = true;
                    IsOverlayPositionEnable = true;
                    // Defaults to false, so site pages come after the per-test pages unless the
                    // saved options say otherwise.
                    PageOptions.OverlayBefore = GraphOptions.OverlayBefore.HasValue ? GraphOptions.OverlayBefore.Value : false;
                }
                else
                {
                    PageOptions.OverlayPlots = false;
                    IsOverlayEnable = false;
                    IsOverlayPositionEnable = false;
                }
                // From here on, any edit to PageOptions triggers SaveGraphOptions through
                // OnOptionsChanged.
                IsLoading = false;
            }
            OptionsChanged();
        }

        /// <summary>
        /// Must run before the LoadTest loop, because LoadTest only widens MinAbsZ, MaxAbsZ and
        /// MaxDepth. Without this reset, bounds from the previous report would carry over. It also
        /// reloads box definitions and page layouts for ReportGenerator.
        /// </summary>
        public void LoadGraphData()
        {
            MinAbsZ = 0;
            MaxAbsZ = -1000d;
            MaxDepth = 0;
            Tests = new ObservableCollection<Test>();

            var testList = ReportDataSource.GetTests();
            foreach (var test in testList)
            {
                Tests.Add(test);
            }

            BoxDefinitions = ReportDataSource.LoadBoxDefinitions();
            GraphPages = ReportDataSource.LoadGraphPages();
        }

        /// <summary>
        /// Builds a GraphTest from one test by loading DMT, VS and VP data as active. It runs the
        /// derived calculations whose inputs exist and widens the site-wide bounds on the view
        /// model. A null test returns null and leaves all state untouched.
        /// </summary>
        public GraphTest LoadTest(Test test)
        {
            GraphTest graphTest = null;
            if (test != null)
            {
                // Set before loading so the base class knows which test folder is current.
                GraphTestCode = test.FolderName;
                graphTest = new GraphTest
                {
                    Code = test.FolderName,
                    Name = test.Name,
                    Date = test.Date,
                    EndDate = test.EndDate,
                    Zabs = test.Zabs,
                    Operators = test.Operator,
                    Remarks = test.Remark,
                    Zw = test.Zw,
                    GammaType = test.StrGamma,
                    UType = test.StrU,
                };
                graphTest.InitColor(test);
                // Pick-mode VP starts as present. The VP block below clears it again if no VP data
                // or acquisitions turn up.
                if (test.IsVpActive == 2)
                {
                    graphTest.HasVpPi = true;
                }
                if (test.IsDmtActive > 0)
                {
                    graphTest.ElabDmt = ReportDataSource.LoadDmt(test);

                    // Guards Max and Min below, which throw on an empty sequence, so a test with
                    // no DMT rows keeps HasDmt false.
                    if (graphTest.ElabDmt.DmtList.Count > 0)
                    {
                        graphTest.MaxDepth = graphTest.ElabDmt.DmtList.Max(x => x.Depth);
                        graphTest.DeltaA = graphTest.ElabDmt.DeltaA != null ? graphTest.ElabDmt.DeltaA : (double?)null;
                        graphTest.DeltaB = graphTest.ElabDmt.DeltaB != null ? graphTest.ElabDmt.DeltaB : (double?)null;

                        // When either stored delta is missing, CalcDelta recomputes both,
                        // replacing the one that was present too.
                        if (graphTest.DeltaA == null || graphTest.DeltaB == null) { CalcDelta(test, out double dA, out double dB); graphTest.DeltaA = dA; graphTest.DeltaB = dB; }

                        ObservableCollection<DmtElabItem> DmtList = new ObservableCollection<DmtElabItem>();

                        foreach (var item in graphTest.ElabDmt.DmtList)
                        {
                            // Each row is copied with an absolute elevation of ground minus depth.
                            // For example, Zabs 120.0 and depth 4.5 give 115.5.
                            DmtList.Add(new DmtElabItem
                            {
                                Depth = item.Depth,
                                A = item.A != null ? (double?)item.A : (double?)null,
                                B = item.B != null ? (double?)item.B : (double?)null,
                                C = item.C != null ? (double?)item.C : (double?)null,
                                Zabs = test.Zabs - item.Depth,
                                TimeA = item.TimeA,
                                TimeB = item.TimeB,
                                TimeStart = item.TimeStart,
                                Thrust = item.Thrust,
                                DeltaA = item.DeltaA != null ? (double?)item.DeltaA : (double?)null,
                                DeltaB = item.DeltaB != null ? (double?)item.DeltaB : (double?)null,
                            }
                            );

                            // HasC turns true as soon as any row carries a C reading.
                            if (item.C != null)
                            {
                                graphTest.HasC = true;
                            }
                        }

                        // Processing runs on the copied list with the final deltas. Only
                        // afterwards are the rows appended to DmtItems.
                        graphTest.ElabDmt.Elab(test, DmtList, graphTest.DeltaA, graphTest.DeltaB);

                        graphTest.HasDmt = true;
                        for (int i = 0; i < DmtList.Count; i++)
                        {
                            graphTest.DmtItems.Add(DmtList[i]);
                        }

                        // The test spans from its lowest row elevation up to its ground elevation.
                        // Both values then widen the site-wide bounds.
                        graphTest.MinAbsZ = graphTest.DmtItems.Min(x => x.Zabs);
                        graphTest.MaxAbsZ = test.Zabs;

                        MinAbsZ = Math.Min(MinAbsZ, graphTest.MinAbsZ);
                        MaxAbsZ = Math.Max(MaxAbsZ, graphTest.MaxAbsZ);

                        // Raised on this view model, not on the GraphTest, so any binding to a
                        // DmtItems path here is refreshed.
                        this.RaisePropertyChanged("DmtItems");
                    }
                }
                //Eseguo gli elaborati
                if (test.IsVsActive > 0)
                {
                    // Acquisitions are cleared before reloading, so a repeated LoadTest on the
                    // same GraphTest does not duplicate them.
                    graphTest.VsAcquire.Clear();
                    graphTest.LoadVsAcquire(test);

                    // Inserts a midpoint wherever two consecutive ZRef values are further apart
                    // than MaxDistanceVS. With ZRef 2 and 8 and a limit of 5, a point at ZRef 5 is
                    // added, with Zabs averaged. Each gap gets at most one midpoint, so a gap of
                    // 20 still leaves two 10-unit segments.
                    if (graphTest.TiElabMainListVs.Any())
                    {
                        ObservableCollection<ElabTIMainListItem> Lista = new ObservableCollection<ElabTIMainListItem>();
                        for (int i = 0; i < graphTest.TiElabMainListVs.Count; i++)
                        {
                            if (i > 0)
                            {
                                if (graphTest.TiElabMainListVs[i].ZRef - graphTest.TiElabMainListVs[i - 1].ZRef > ReportDataSource.CurrentOptions.GraphicOptions.MaxDistanceVS)  //Aggiungo un punto a metà per non fare linee troppo lunghe
                                {
                                    Lista.Add(new ElabTIMainListItem() { ZRef = (graphTest.TiElabMainListVs[i].ZRef + graphTest.TiElabMainListVs[i - 1].ZRef) * 0.5d, Zabs = (graphTest.TiElabMainListVs[i].Zabs + graphTest.TiElabMainListVs[i - 1].Zabs) * 0.5d });
                                }
                            }
                            Lista.Add(graphTest.TiElabMainListVs[i]);
                        }
                        graphTest.TiElabMainListVs = Lista;

                        // The profile's bottom comes from the deepest sensor of the last
                        // seismogram, not from the elaborated list. A failed read gives 0.
                        double ult_prof = GetLastSensDepth(graphTest);
                        MaxDepth = Math.Max(MaxDepth, ult_prof);
                        double minElab = graphTest.Zabs - ult_prof;
                        MinAbsZ = Math.Min(MinAbsZ, minElab);
                        MaxAbsZ = Math.Max(MaxAbsZ, test.Zabs);
                        graphTest.MaxDepth = MaxDepth;
                        graphTest.MinAbsZ = MinAbsZ;

                        graphTest.MaxAbsZ = MaxAbsZ;
                    }
                }
                // Same midpoint insertion as the VS block, using the MaxDistanceVP limit.
                if (test.IsVpActive > 0)
                {
                    graphTest.VpAcquire.Clear();
                    graphTest.LoadVpAcquire(test, true);

                    if (graphTest.TiElabMainListVp.Any())
                    {
                        ObservableCollection<ElabTIMainListItem> Lista = new ObservableCollection<ElabTIMainListItem>();

                        for (int i = 0; i < graphTest.TiElabMainListVp.Count; i++)
                        {
                            if (i > 0)
                            {
                                if (graphTest.TiElabMainListVp[i].ZRef - graphTest.TiElabMainListVp[i - 1].ZRef > ReportDataSource.CurrentOptions.GraphicOptions.MaxDistanceVP)  //Aggiungo un punto a metà per non fare linee troppo lunghe
                                {
                                    Lista.Add(new ElabTIMainListItem() { ZRef = (graphTest.TiElabMainListVp[i].ZRef + graphTest.TiElabMainListVp[i - 1].ZRef) * 0.5d, Zabs = (graphTest.TiElabMainListVp[i].Zabs + graphTest.TiElabMainListVp[i - 1].Zabs) * 0.5d });
                                }
                            }
                            Lista.Add(graphTest.TiElabMainListVp[i]);
                        }

                        graphTest.TiElabMainListVp = Lista;

                        // VP data widens the test's bounds: depth by the largest ZRef and bottom
                        // by the lowest Zabs. The site bounds then take the result.
                        graphTest.MaxDepth = Math.Max(graphTest.MaxDepth, graphTest.TiElabMainListVp.Max(x => x.ZRef));
                        graphTest.MinAbsZ = Math.Min(graphTest.MinAbsZ, graphTest.TiElabMainListVp.Min(x => x.Zabs));
                        graphTest.MaxAbsZ = Math.Max(graphTest.MaxAbsZ, test.Zabs);

                        MaxDepth = Math.Max(MaxDepth, graphTest.MaxDepth);
                        MinAbsZ = Math.Min(MinAbsZ, graphTest.MinAbsZ);
                        MaxAbsZ = Math.Max(MaxAbsZ, graphTest.MaxAbsZ);
                    }
                    else
                    {
                        // With no elaborated VP list and no acquisitions, the pick-mode flag is
                        // cleared, so no pick pages are produced for this test.
                        if(graphTest.VpAcquire.Count ==0)
                        {
                            graphTest.HasVpPi = false;
                        }
                    }
                }
                // Each derived calculation runs only when every data set it combines is present.
                if (graphTest.HasVs && graphTest.HasVp)
                {
                    graphTest.CalcVpSuVs();
                }

                if (graphTest.HasDmt && graphTest.HasVs)
                {
                    graphTest.CalcG0M(test);
                    graphTest.CalcCsdmt(test);
                }

                if (graphTest.HasVs)
                {
                    // Uses GammaTop from ElabDmt whenever VS data exists.
                    graphTest.CalcG0Rho(test, graphTest.ElabDmt.GammaTop);
                }

                // Depth axes get at least 1 unit, both for this test and site-wide.
                if (graphTest.MaxDepth < 1) { graphTest.MaxDepth = 1; }
                if (MaxDepth < 1) { MaxDepth = 1; }

                // Each test's top is its own ground elevation. If its span is under 1, the bottom
                // drops to the floor of top minus 1. For example, top 100.4 and bottom 100.2 give
                // bottom Floor(99.4) = 99.
                graphTest.MaxAbsZ = graphTest.Zabs;
                if (graphTest.MaxAbsZ - graphTest.MinAbsZ < 1) { graphTest.MinAbsZ = Math.Floor(graphTest.MaxAbsZ - 1); }

                // The site top is the highest ground elevation of the tests loaded. At least 1 m
                // of span is kept above MinAbsZ.
                MaxAbsZ = Math.Max(MaxAbsZ, graphTest.Zabs);
                if (MaxAbsZ - MinAbsZ < 1) { MaxAbsZ = MinAbsZ + 1; }

            }
            return graphTest;
        }
        /// <summary>
        /// Takes the last elaborated VS item, or the one before it when the last has no file list
        /// (such as an inserted midpoint). It loads the first listed .sdm from the test's Vs folder
        /// and returns the second sensor's depth. Any exception is logged and yields 0.
        /// </summary>
        private double GetLastSensDepth(GraphTest graphTest)
        {
            try
            {
                ElabTIMainListItem lastItem = graphTest.TiElabMainListVs.Last();
                List<string> lastFileName = new List<string>();

                if (lastItem.Nfile != null)
                {
                    lastFileName = lastItem.Nfile;
                }
                else
                {
                    // With a single item in the list, index Count - 2 is -1 and throws. The catch
                    // below then returns 0.
                    lastItem = graphTest.TiElabMainListVs[graphTest.TiElabMainListVs.Count - 2];
                    if (lastItem.Nfile != null)
                    {
                        lastFileName = lastItem.Nfile;
                    }
                }

                // An empty file list is logged at a different log level and also returns 0.
                if (lastFileName.Count == 0)
                {
                    Log.W(1, "Errore lettura sismogramma: Non risultano file a quella profondita", "GetLastSensDepth ReportViewModel");
                    return 0d;
                }

                DataServiceXML dataSource = new DataServiceXML();
                string fileName = System.IO.Path.Combine(ReportDataSource.SiteFolder, graphTest.Code, "Vs", lastFileName[0] + ".sdm");
                var seis = dataSource.LoadSismogramma(fileName, true);
                return seis.Sensors[1].ZSensor;
            }
            catch (Exception ex)
            {
                Log.W(0, "Errore lettura sismogramma: " + ex.Message, "GetLastSensDepth ReportViewModel");
                return 0;
            }
        }
        private RelayCommand createReportCommand;

        public RelayCommand CreateReportCommand => createReportCommand ??= new RelayCommand(CreateReport);

        /// <summary>
        /// MouseOn and MouseOff only toggle the progress bar's visibility.
        /// </summary>
        void MouseOn() { ProgressBarVisibility = Visibility.Visible; }

        void MouseOff() { ProgressBarVisibility = Visibility.Collapsed; }

        /// <summary>
        /// Saves the current options first, so they persist even if the save dialog is cancelled.
        /// After a path is chosen, the whole build runs in one continuation on the UI thread.
        /// </summary>
        public void CreateReport()
        {
            SaveGraphOptions();
            Log.W(0, "Report - Apri finestra scelta salvataggio", "");
            Microsoft.Win32.SaveFileDialog openFileDialog = new Microsoft.Win32.SaveFileDialog()
            {
                AddExtension = true,
                CheckFileExists = false,
                CheckPathExists = true,
                DefaultExt = "*.docx",
                FileName = "SDMT Report",
                Title = Testi.SaveReport,
                InitialDirectory = ReportDataSource.SiteFolder,
                Filter = "Report files {*.docx}|*.docx",
            };
            // Nothing happens when the dialog is cancelled or closed, because ShowDialog then
            // returns false.
            if (openFileDialog.ShowDialog() == true)
            {
                try
                {
                    // The progress bar is shown first. The work is then deferred 100 ms and run
                    // through the UI synchronization context, which lets the dispatcher process
                    // the visibility change before the synchronous build blocks it.
                    MouseOn();
                    // This outer try catches only errors from MouseOn and from scheduling. An
                    // exception thrown inside the continuation ends up in the returned Task and
                    // never reaches the catch below.
                    Task.Delay(100).ContinueWith(t =>
                    {
                        // IsReport stays true for the whole build and is reset at the end of the
                        // continuation.
                        MainViewModel.IsReport = true;
                        MainViewModel.MajorStepCheck = false;
                        Log.W(0, "Report - Chiudi finestra scelta salvataggio", "");
                        IsButtonEnabled = false;
                        Messages.Clear();
                        Icons.Clear();
                        GraphTestList = new ObservableCollection<GraphTest>();

                        string fileName = openFileDialog.FileName;

                        // Resets the site-wide bounds before tests are loaded and loads the box
                        // and page definitions the generator uses.
                        LoadGraphData();  //carico i box e scelgo le pagine da stampaare

                        ReportGenerator reportGenerator = new ReportGenerator(this);
                        reportGenerator.CreateDocument();

                        // Counts enabled tests only, matching the filter PageLoaded used to build
                        // PageOptions.TestOptions.
                        int testNum = 0;
                        //carico i dati delle prove
                        foreach (Test test in ReportDataSource.GetTests())
                        {
                            if (test.IsEnable)
                            {
                                GraphTest = LoadTest(test);
                                GraphTest.TestNum = testNum++;
                                GraphTestList.Add(GraphTest);
                            }
                        }
                        // Maps go first. A null GPS option counts as off.
                        if (PageOptions.GPS != null && PageOptions.GPS == true)
                        {
                            reportGenerator.AddMaps(GraphTestList);
                        }
                        //grafici di sito
                        if (PageOptions.OverlayPlots == true && PageOptions.OverlayBefore == true)
                        {
                            reportGenerator.AddSiteGraphPages(GraphTestList);
                        }
                        foreach (GraphTest item in GraphTestList)
                        {
                            GraphTest = item;
                            // Graph pages are added when any of these choices is ticked. VpBest,
                            // VpPi and VsPi are not part of this test.
                            if (PageOptions.TestOptions[GraphTest.TestNum].SinglePlots || PageOptions.TestOptions[GraphTest.TestNum].Dissipation 
                                || PageOptions.TestOptions[GraphTest.TestNum].VsBest || PageOptions.TestOptions[GraphTest.TestNum].VsAll 
                                || PageOptions.TestOptions[GraphTest.TestNum].VpAll)
                            {
                                reportGenerator.AddGraphPages(GraphTest, item.HasVpPi, item.HasVsPi);
                            }
                        }
                        //grafici di sito
                        if (PageOptions.OverlayPlots == true && PageOptions.OverlayBefore != true)
                        {
                            reportGenerator.AddSiteGraphPages(GraphTestList);
                        }
                        //grafici di dettaglio
                        foreach (GraphTest item in GraphTestList)
                        {
                            GraphTest = item;
                            // The detail-page test also covers VpBest, VpPi and VsPi, so a test
                            // can get seismogram pages without graph pages.
                            if (PageOptions.TestOptions[GraphTest.TestNum].SinglePlots || PageOptions.TestOptions[GraphTest.TestNum].Dissipation
                            || PageOptions.TestOptions[GraphTest.TestNum].VsBest || PageOptions.TestOptions[GraphTest.TestNum].VsAll
                            || PageOptions.TestOptions[GraphTest.TestNum].VpBest || PageOptions.TestOptions[GraphTest.TestNum].VpAll || PageOptions.TestOptions[GraphTest.TestNum].VpPi || PageOptions.TestOptions[GraphTest.TestNum].VsPi)
                            {
                                reportGenerator.AddSeismos(GraphTest, item.HasVpPi, item.HasVsPi);
                            }
                        }

                        // Hidden before saving, so the progress bar is gone when any retry dialog
                        // appears.
                        MouseOff();

                        // On a failed save, the retry dialog repeats until a save succeeds or the
                        // user cancels. The button then follows the previously stored report path,
                        // because the new path is not stored on this branch.
                        if (!reportGenerator.SaveFile(fileName))
                        {
                            bool loop = true;
                            do
                            {
                                MessageBoxRetryCancel messageBox = new MessageBoxRetryCancel($"The report cannot be saved!\r\n Please close the previous report and try again");
                                if (messageBox.ShowDialog() == true)
                                {
                                    if (reportGenerator.SaveFile(fileName))
                                    {
                                        loop = false;
                                    }
                                }
                                else
                                {
                                    loop = false;
                                }
                            } while (loop);
                            if (!File.Exists(CustomTabDefault.GetReportData()))
                            { IsButtonEnabled = false; }
                            else
                            { IsButtonEnabled = true; }
                        }
                        else
                        {
                            // Sends the final step text to UpdateProgress. The new path is stored
                            // so that Open Report opens this file.
                            ProgressMessage progressMessage = new ProgressMessage();
                            progressMessage.StepDescription = Testi.ReportCreated;
                            Messenger.Default.Send(progressMessage);

                            MainViewModel.DialogBox(string.Format(Testi.ReportSaved, fileName), Testi.ReportCreation, MessageBoxImage.Information);
                            CustomTabDefault.SetReportData(fileName);
                            if (!File.Exists(fileName))
                            { IsButtonEnabled = false; }
                            else
                            { IsButtonEnabled = true; }
                        }

                        MainViewModel.IsReport = false;
                    }, TaskScheduler.FromCurrentSynchronizationContext());
                }
                catch (Exception ex)
                {
                    // Logs through both loggers, shows the error, resets the button from the
                    // stored path and clears IsReport.
                    string Result = string.Format(Constants.CultureIT, "CreateReport() - {0} / {1}", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
                    Log.W(13, Result, "");
                    MainViewModel.log.Error(string.Format(Constants.CultureIT, "CreateReport() - {0} / {1}", ex.Message, ex.InnerException != null ? ex.InnerException.Message : ""));
                    MainViewModel.DialogBox(Result, "CreateReport", MessageBoxImage.Error);
                    var dir = Path.GetDirectoryName(ReportDataSource.SiteFullPath);
                    if (!File.Exists(CustomTabDefault.GetReportData())) { IsButtonEnabled = false; } else { IsButtonEnabled = true; }
                    MainViewModel.IsReport = false;
                }
            }
        }

        /// <summary>
        /// One worker created with the view model. Its handlers are attached in the constructor.
        /// </summary>
        BackgroundWorker bgWorker = new BackgroundWorker();
        BackgroundWorker uniWorker = new BackgroundWorker();

        /// <summary>
        /// Expects a DocEventArgs argument and runs on a worker thread. It loads every test from
        /// GetTests, enabled or not, and numbers each one in order. It adds only the leading site
        /// pages and the per-test graph pages; it adds no maps, trailing site pages or seismograms,
        /// and it never saves a file.
        /// </summary>
        private void bgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = (BackgroundWorker)sender;
            DocEventArgs eventArgs = (DocEventArgs)e.Argument;
            BgWorkerProgress = 0;
            worker.ReportProgress(0, "Report Creation in Progress");
            string fileName = eventArgs.Filename;


            MainViewModel.MajorStepCheck = false;
            IsButtonEnabled = false;
            GraphTestList = new ObservableCollection<GraphTest>();

            LoadGraphData();  //carico i box e scelgo le pagine da stampaare

            ReportGenerator reportGenerator = new ReportGenerator(this);
            MainViewModel.IsReport = true;
            reportGenerator.CreateDocument();

            int testNum = 0;
            //carico i dati delle prove
            foreach (Test test in ReportDataSource.GetTests())
            {
                GraphTest = LoadTest(test);
                GraphTest.TestNum = testNum++;
                GraphTestList.Add(GraphTest);
            }

            //grafici di sito
            if (PageOptions.OverlayPlots == true && PageOptions.OverlayBefore == true)
            {
                reportGenerator.AddSiteGraphPages(GraphTestList);
            }
            //grafici di dettaglio
            int step = 0;
            // Progress counts only tests that produce pages. With 4 tests and pages for 2, it
            // reports 25 and then 50, so it can finish below 100.
            foreach (GraphTest item in GraphTestList)
            {
                GraphTest = item;
                if (PageOptions.TestOptions[GraphTest.TestNum].SinglePlots || PageOptions.TestOptions[GraphTest.TestNum].Dissipation 
                    || PageOptions.TestOptions[GraphTest.TestNum].VsBest || PageOptions.TestOptions[GraphTest.TestNum].VsAll || PageOptions.TestOptions[GraphTest.TestNum].VpAll)
                {
                    reportGenerator.AddGraphPages(GraphTest, item.HasVpPi, item.HasVsPi);
                    step++;
                    double progress = ((double)step / GraphTestList.Count()) * 100;
                    worker.ReportProgress((int)progress, "Report Creation in Progress");
                }

            }
        }

        /// <summary>
        /// Hides the progress display at 100 and then shows a success or error dialog. Reading
        /// e.Result rethrows the exception when DoWork threw.
        /// </summary>
        private void bgWorker_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            BgWorkerMessage message = new BgWorkerMessage();
            message.Show = false;
            message.Status = (string)e.UserState;
            message.Progress = 100;
            Messenger.Default.Send(message);

            if (e.Result != null)
            {
                MainViewModel.DialogBox(e.Result.ToString(), Testi.Export, MessageBoxImage.Error);
            }
            else
            {
                MainViewModel.DialogBox(Testi.ExportComplete, Testi.Export, MessageBoxImage.Information);
            }
            System.Threading.Thread.Yield();
        }

        /// <summary>
        /// Forwards each progress report to messenger listeners with Show set to true. Any
        /// exception from sending is caught and stored only in a local variable.
        /// </summary>
        private void bgWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            try
            {
                BgWorkerMessage message = new BgWorkerMessage();
                message.Show = true;
                message.Status = (string)e.UserState;
                message.Progress = e.ProgressPercentage;
                Messenger.Default.Send(message);
                System.Threading.Thread.Yield();
            }
            catch (Exception ex)
            {
                string error = ex.Message;
            }
        }

        #endregion
        /// <summary>
        /// Saves the graph options on every PageOptions property change, except while PageLoaded is
        /// filling them.
        /// </summary>
        public void OnOptionsChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!IsLoading)
            {
                SaveGraphOptions();
            }
        }

        /// <summary>
        /// Public entry point that saves the graph options.
        /// </summary>
        public void SaveOptions()
        {
            SaveGraphOptions();
        }

        /// <summary>
        /// Notifies bindings on both PageOptions and TestOptions, so views reread the new instance
        /// and its test list.
        /// </summary>
        public void OptionsChanged()
        {
            this.RaisePropertyChanged("PageOptions");
            this.RaisePropertyChanged("TestOptions");
        }

        /// <summary>
        /// The generator's progress: its header, the step it is at and, where given, how far.
        /// </summary>
        private void UpdateProgress(ProgressMessage message)
        {
            if (message.Header != null)
            {
                ProgressHeader = message.Header;
            }
            if (message.StepDescription != null)
            {
                ProgressStep = message.StepDescription;
            }
            // An explicit Percent takes priority. Otherwise Step over TotalSteps uses integer
            // math: step 3 of 8 gives 100*3/8 = 37. A null or zero TotalSteps fails the check and
            // leaves Progress unchanged.
            if (message.Percent.HasValue)
            {
                Progress = (int)message.Percent.Value;
            }
            else if (message.Step.HasValue && message.TotalSteps > 0)
            {
                Progress = 100 * message.Step.Value / message.TotalSteps.Value;
            }
        }
    }
}
