/*
 * Runs the main window's navigation and holds state shared across pages. ChangePage first leaves
 * the current page: SaveCurrentPage saves it or asks the user, then Cleanup runs. CreatePage then
 * maps the navigation name to a new page view model. ShowSitePage and ConfirmExit use the same
 * save path. The constructor gives ReportDataSource its data service and subscribes to site and
 * test messages. These messages invalidate the graphs loaded in the background and the cached
 * GammaDMT. Licence actions use the splash screen's checks and Ldk. Static properties hold
 * settings that outlive any page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Views;
using log4net;
using Microsoft.Win32;
using Sdmt.BusinessObjects;
using Sdmt.Classes;
using Sdmt.Model;
using Sdmt.Properties;
using Telerik.Windows.Controls;

namespace Sdmt.ViewModel
{
    /// <summary>
    /// The main window's view model: the page shown, the dialogs, and the state that the pages,
    /// the graphs and the report share while the program runs.
    /// </summary>
    public class MainViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        public static readonly ILog log = LogManager.GetLogger(typeof(MainViewModel));

        private readonly IDialogService dialogService;
        private MyViewModelBase currentPageViewModel;
        private string statusLine = Constants.ApplicationName;

        public MainViewModel(IDataService dataService, IDialogService dialogService)
        {
            this.dialogService = dialogService;
            // These are static, so each new MainViewModel replaces the data service,
            // AutomaticLicense and GraphsViewModelList set by any earlier one.
            ReportDataSource.Init(dataService);
            AutomaticLicense = Options.GetAutomaticLicense();
            // Bound to the dispatcher of the thread that builds this view model.
            GraphsViewModelList = new GraphsViewModelList(Dispatcher.CurrentDispatcher);
            // Opening another site makes the graphs prepared in the background out of date.
            Messenger.Default.Register<LoadSiteMessage>(this, message => GraphsViewModelList.Invalidate());
            Messenger.Default.Register<LoadTestMessage>(this, message =>
            {
                // Computing GammaDMT selects tests itself. The guard keeps the messages it sends
                // from discarding the value being built; any other test change drops it, so the
                // next read recomputes it.
                if (!computingGammaDMT)
                {
                    gammaDMT = null;
                }
            });
        }

        #region Shell

        public MyViewModelBase CurrentPageViewModel
        {
            get { return currentPageViewModel; }
            set
            {
                // Reference comparison: assigning the page already shown raises nothing.
                if (currentPageViewModel != value)
                {
                    currentPageViewModel = value;
                    RaisePropertyChanged(Constants.CurrentPageViewModel);
                }
            }
        }

        public string StatusLine
        {
            get { return statusLine; }
            set
            {
                if (statusLine != value)
                {
                    statusLine = value;
                    RaisePropertyChanged("StatusLine");
                }
            }
        }

        public MyViewModelBase GetCurrentPageViewModel()
        {
            return CurrentPageViewModel;
        }

        /// <summary>
        /// Leaves the current page (saving or asking to save its data) and shows the page named
        /// after the navigation item. Returns false when the user keeps the current page.
        /// </summary>
        public bool ChangePage(string name)
        {
            if (!LeavePage())
            {
                return false;
            }
            // An unknown name gives null, which is still shown as the current page; only a real
            // page gets its Name.
            MyViewModelBase page = CreatePage(name);
            if (page != null)
            {
                page.Name = name;
            }
            CurrentPageViewModel = page;
            return true;
        }

        /// <summary>
        /// Leaves the current page for the site page, with the navigation item following, before
        /// another site is opened. Returns false when the user keeps the current page.
        /// </summary>
        public bool ShowSitePage()
        {
            if (!ChangePage("SitePage"))
            {
                return false;
            }
            // Sent only after the page really changed, so the navigation item follows it; a kept
            // page sends nothing.
            Messenger.Default.Send(new ChangePageMessage { Content = "SitePage" });
            return true;
        }

        private static MyViewModelBase CreatePage(string name)
        {
            switch (name)
            {
                case "SitePage": return new SiteViewModel();
                case "CalibrazioneDMT": return new CalibrationViewModel();
                case "AcquisizioneDMT": return new DmtAcquireViewModel();
                case "AcquisizioneDiss": return new DissipazioneViewModel();
                case "AcquisizioneLoadCycles": return new LoadCyclesViewModel();
                case "AcquisizioneVs": return new VsAcquireViewModel();
                case "AcquisizioneVsPi": return new VsPiAcquireViewModel2();
                case "AcquisizioneVp": return new VpAcquireViewModel();
                case "AcquisizioneVpPi": return new VpPiAcquireViewModel("P");
                case "Inclinazione": return new InclinationViewModel();
                // Also stored statically, so the last DMT processing page created stays reachable
                // after the user leaves it.
                case "ElaborazioneDmt": return ElabDmtPage = new DmtElabViewModel();
                case "ElaborazioneDiss": return new DissElabViewModel();
                case "ElaborazioneLoadCycles": return new LoadCycleElabViewModel();
                case "ElaborazioneVs": return new VsElabViewModel();
                case "ElaborazioneVsPI": return new VsPiElabViewModel2();
                case "ElaborazioneVp": return new VpElabViewModel();
                case "ElaborazioneVpPI": return new VpPiElabViewModel("P");
                // Two names map to each graph page type.
                case "GraphPage2":
                case "GraphPage": return new GraphsViewModel();
                case "GraphPage3":
                case "SiteGraphPage": return new SiteGraphsViewModel();
                case "ReportPage": return new ReportViewModel();
                default: return null;
            }
        }

        /// <summary>
        /// A page that always saves is saved; a page with changes asks first. Cancel keeps it.
        /// </summary>
        private bool LeavePage()
        {
            MyViewModelBase page = CurrentPageViewModel;
            if (page == null)
            {
                return true;
            }
            // Only Cancel keeps the page; a save that returns an error is reported and the page is
            // still left.
            if (!SaveCurrentPage(page))
            {
                return false;
            }
            // Cleanup runs after saving, so a page such as the load-cycles acquisition stops its
            // reading and releases the port.
            page.Cleanup();
            return true;
        }

        private bool SaveCurrentPage(MyViewModelBase page)
        {
            string error = null;
            if (page.SaveAlways)
            {
                // These pages save on every leave, with or without changes, and no question is
                // asked.
                error = page.SaveData();
            }
            else if (page.IsDirty)
            {
                switch (MessageBox.Show(Testi.SalvaDatiNonSalvati, Testi.DatiNonSalvati, MessageBoxButton.YesNoCancel, MessageBoxImage.Question))
                {
                    // No saves nothing, and the page is still left with its dirty flag cleared.
                    case MessageBoxResult.Cancel:
                        return false;
                    case MessageBoxResult.Yes:
                        error = page.SaveData();
                        break;
                }
            }
            // A save error only shows a message; it never keeps the page.
            if (!string.IsNullOrEmpty(error))
            {
                DialogBox(error, Testi.Error, MessageBoxImage.Error);
            }
            // Cleared so a later call, for instance ConfirmExit after a cancelled change of page,
            // does not ask again for the same edits.
            page.IsDirty = false;
            return true;
        }

        /// <summary>
        /// True when the program may close: the current page's data are saved or let go.
        /// </summary>
        public bool ConfirmExit()
        {
            // Saves or asks as on a change of page, but does not call Cleanup on the page.
            return CurrentPageViewModel == null || SaveCurrentPage(CurrentPageViewModel);
        }

        /// <summary>Whether the site's data were changed by a page's save or rework.</summary>
        public bool IsDocumentDirty { get; private set; }

        /// <summary>
        /// Marks the document, not the page shown, as changed or not, and refreshes the output
        /// items for what it now holds. The page's own IsDirty is the page's.
        /// </summary>
        public void SetDirtyBit(bool value)
        {
            IsDocumentDirty = value;
            Messenger.Default.Send(new EnableButtonsMessage { Content = "Document" });
        }

        public void SetStatusLine()
        {
            Site site = ReportDataSource.CurrentSite;
            Test test = ReportDataSource.CurrentTest;
            // Empty parts are dropped: with a site and no test the line reads as the application
            // name and the site name.
            StatusLine = string.Join(" - ", new[] { Constants.ApplicationName, site?.Name, test?.Name }.Where(x => !string.IsNullOrEmpty(x)));
        }

        public void DialogBox(string message, string title, MessageBoxImage icon)
        {
            MessageBox.Show(message, title, MessageBoxButton.OK, icon);
        }

        public Task<bool> DialogBox(string message, string title, string confirmText, string cancelText)
        {
            // The dialog service shows the message and returns the user's choice as a task.
            return dialogService.ShowMessage(message, title, confirmText, cancelText, null);
        }

        #endregion

        #region Licence

        public static bool AutomaticLicense { get; set; }
        public static bool LicensesManagerOpen { get; set; }
        public static bool SplashScreenOpen { get; set; }
        public static bool StopUsbEvent { get; set; }

        /// <summary>
        /// Checks the licence again, the way the splash screen does at start, and updates the
        /// navigation items. Without any licence the program closes.
        /// </summary>
        public static void LicenseVerify()
        {
            // Used only for its licence checks; the splash window itself is not shown.
            var check = new SplashScreenViewModel();
            if (AutomaticLicense)
            {
                check.AutomaticSetLicense();
            }
            else if ((Options.getIdConsumer() ?? "").Contains("USB") || !check.CheckSoftwareLicense(false))
            {
                check.ManualSetLicense();
            }
            Messenger.Default.Send(new EnableButtonsMessage { Content = "License" });
            // Closes the program only when CloseApplication is set and none of the three licences
            // is held.
            if (ReportDataSource.CloseApplication && !(ReportDataSource.DmtLicense || ReportDataSource.VsLicense || ReportDataSource.VpLicense))
            {
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Writes this machine's signature (C2V) for a licence request.
        /// </summary>
        public void CreateC2V()
        {
            string c2v = null;
            // The signature comes back through the ref argument; on any status other than OK only
            // the status is shown.
            var status = Ldk.CreateC2V(ref c2v);
            if (status != Aladdin.HASP.HaspStatus.StatusOk)
            {
                DialogBox(status.ToString(), Testi.Error, MessageBoxImage.Error);
                return;
            }
            // The file name offered is the machine name with the .c2v extension.
            var dialog = new SaveFileDialog { Filter = "C2V|*.c2v", FileName = Environment.MachineName + ".c2v" };
            if (dialog.ShowDialog() == true)
            {
                // Cancelling the dialog writes nothing.
                File.WriteAllText(dialog.FileName, c2v);
            }
        }

        /// <summary>
        /// Installs a licence update (V2C) chosen by the user.
        /// </summary>
        public void InstallV2C()
        {
            var dialog = new OpenFileDialog { Filter = "V2C|*.v2c" };
            if (dialog.ShowDialog() != true)
            {
                return;
            }
            // The status is shown whether or not the install succeeds; only the icon changes.
            var status = Ldk.InstallV2C(File.ReadAllText(dialog.FileName));
            DialogBox(status.ToString(), Testi.LicenseCheck, status == Aladdin.HASP.HaspStatus.StatusOk ? MessageBoxImage.Information : MessageBoxImage.Error);
        }

        #endregion

        #region State shared by the pages

        public Test CurrentTest => ReportDataSource.CurrentTest;
        public bool IsDebug => Constants.debug;
        public bool IsProgressBarVisible { get; set; }
        public bool IsPsuedoIntervalReady { get; set; }
        public bool IsLegacyImport { get; set; }
        public string LastOpenedFolder { get; set; }
        internal PseudoIntervalElab PseudoIntervalElab { get; set; }

        /// <summary>
        /// These statics are one value for the whole process, so a page created again by ChangePage
        /// sees what the previous page left.
        /// </summary>
        public static bool VerboseLog { get; set; }
        public static bool IsNewTest { get; set; }
        public static Coordinate Coordinate { get; set; }
        public static DmtElabViewModel ElabDmtPage { get; private set; }
        public static string LastPage { get; set; }
        public static InterfaceValuesTI InterfaceValuesTI { get; set; }
        public static InterfaceValuesTI InterfaceValuesTIVp { get; set; }
        public static InterfaceValuePI InterfaceValuesPI { get; set; }
        public static InterfaceValuePI InterfaceValuesPIVs { get; set; }
        private static GammaDMT gammaDMT;
        private static bool computingGammaDMT;

        /// <summary>
        /// The unit weights the DMT of the current test gives, computed when first asked for and
        /// again after another test is chosen or the DMT is saved. While they are computed (which processes the DMT
        /// and selects tests) the property gives what it had.
        /// </summary>
        internal static GammaDMT GammaDMT
        {
            get
            {
                // A read made during the computation finds the flag set and the field still null,
                // so it returns null instead of starting the computation again.
                if (gammaDMT == null && !computingGammaDMT)
                {
                    computingGammaDMT = true;
                    try
                    {
                        gammaDMT = new GammaDMT();
                    }
                    finally
                    {
                        // The flag is reset even if the constructor throws; the exception goes to
                        // the caller and the next read tries again.
                        computingGammaDMT = false;
                    }
                }
                return gammaDMT;
            }
            // Bypasses the guard; assigning null makes the next read compute the value again.
            set { gammaDMT = value; }
        }
        internal static List<FS> FsList { get; set; }
        internal static List<FSTest> FsTEstList { get; set; }
        public static bool FsIsDirt { get; set; }

        #endregion

        #region Menu

        public GalaSoft.MvvmLight.Command.RelayCommand OptionsCommand => new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            new OptionView(ReportDataSource.CurrentOptions).ShowDialog());

        public GalaSoft.MvvmLight.Command.RelayCommand LicensesManagerCommand => new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            new View.LicensesManager().ShowDialog());

        /// <summary>
        /// The instrument's diagnostics in a window of their own.
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand DiagnosticsCommand => new GalaSoft.MvvmLight.Command.RelayCommand(() =>
        {
            // The view model is disposed as soon as ShowDialog returns, when the modal window is
            // closed.
            using (var diagnostics = new DiagnosticaViewModel())
            {
                new Window
                {
                    Title = Testi.Diagnostica,
                    Owner = Application.Current.MainWindow,
                    Width = 700,
                    Height = 500,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    Content = new DiagnosticaView { DataContext = diagnostics },
                }.ShowDialog();
            }
        });

        /// <summary>
        /// A site of the older program, imported into a new site that is then opened. The page
        /// shown is left first, since the import already makes the new site current.
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand ImportSiteCommand => new GalaSoft.MvvmLight.Command.RelayCommand(() =>
        {
            // If the user keeps the current page, nothing is imported. Only a dialog result of
            // true opens the site at ReportDataSource.SiteFullPath.
            if (ShowSitePage() && new ImportSiteView().ShowDialog() == true)
            {
                ReportDataSource.OpenSite(ReportDataSource.SiteFullPath);
            }
        });

        public GalaSoft.MvvmLight.Command.RelayCommand ExitCommand => new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            Application.Current.MainWindow.Close());

        #endregion

        #region Graphs and report

        internal static GraphsViewModelList GraphsViewModelList { get; private set; }

        /// <summary>
        /// The graphs of the test already loaded in the background, or null.
        /// </summary>
        public static GraphsViewModel GetGraphsViewModel(Test test)
        {
            // Null when the list is missing or not ready. Graphs are matched by their test's Code
            // against the test's FolderName.
            return GraphsViewModelList?.GetDataIfReady()?.FirstOrDefault(x => x.GraphTest?.Code == test?.FolderName);
        }

        /// <summary>
        /// The plot and report settings that follow are static and shared by every graph and report
        /// page created during the run.
        /// </summary>
        public static Test CurrentComboSelectedTest { get; set; }
        public static Test SelectTestForPlot { get; set; }
        public static bool IsOverlay { get; set; }
        public static bool IsReport { get; set; }
        public static bool IsColoredPoint { get; set; }
        public static bool PlotSeries { get; set; }
        public static bool PlotIsOverlay { get; set; }
        public static string PlotTestName { get; set; }
        public static int PlotNumber { get; set; }
        public static bool HasC { get; set; }
        public static bool ShowWater { get; set; }
        public static bool ShowAbs { get; set; }
        public static PlotStyle OverlayPlotStyle { get; set; }
        public static CustomPlot CustomPlot { get; set; }
        public static List<GraphList> GraphsList { get; set; }
        public static int GraphsJsonVersion { get; set; }
        public static RadTabControl ChartTabControl { get; set; }
        public static string CurrentGraphTab { get; set; }
        public static string CurrentSiteGraphTab { get; set; }
        public static string SelectTabTitle { get; set; }
        public static string MesCode { get; set; }
        public static GraphsViewModel ReportGraphsViewModel { get; set; }

        public static double TitleFontSize { get; set; }
        public static double FontMaxSizeReportTitle { get; set; }
        public static double FontMaxSizeReportTitlewrap { get; set; }
        public static double TitleOffset { get; set; }
        public static double ReportTitleOffset { get; set; }
        public static int GraphTitleLineNumber { get; set; }
        public static bool GraphTitleLineNumberForced { get; set; }
        public static int ReporTitleLineNumber { get; set; }

        /// <summary>
        /// Depth and scale limits of the plots, kept statically, so they keep the values set by the
        /// last code that wrote them.
        /// </summary>
        public static double Zmax { get; set; }
        public static double Zmin { get; set; }
        public static double MaxOverlayDepth { get; set; }
        public static double MaxOverlayDepthForTick { get; set; }
        public static double MaxOverlayZabs { get; set; }
        public static double? MaxAbsDepth { get; set; }
        public static double MajorStep { get; set; }
        public static double MajorStepGeneric { get; set; }
        public static bool MajorStepCheck { get; set; }
        public static double MaxGamma { get; set; }
        public static double MinGamma { get; set; }
        public static double G0maxValue { get; set; }
        public static bool? ReportIsAbs { get; set; }
        public static double ReportAbs { get; set; }
        public static double ReportAbsChart { get; set; }

        /// <summary>
        /// Static flags, one per kind of test, shared like the settings above.
        /// </summary>
        public static bool HasLastOneDMT { get; set; }
        public static bool HasLastOneVsTI { get; set; }
        public static bool HasLastOneVsPI { get; set; }
        public static bool HasLastOneVpTI { get; set; }
        public static bool HasLastOneVpPI { get; set; }

        #endregion
    }
}
