/*
 * Backs the dialog that creates or edits one Test: it holds the edited Test with its plot color
 * and style, the license flags, the GPS controller and one pending import per measure type (DMT,
 * dissipation, load cycles, VS, VP). The SetImport* commands only open an ImportView and record a
 * MeasureImport choice and a shortened source path; nothing is copied until SaveTestCommand runs
 * SaveTest. SaveTest gives a new test a folder, persists it, runs the pending imports in a fixed
 * order, builds any missing TI.dat or PI.dat and saves the Test again. The Test sits in a static
 * field, so every instance shares it.
 */
namespace Sdmt.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Globalization;
    using GalaSoft.MvvmLight.CommandWpf;
    using GalaSoft.MvvmLight.Messaging;
    using Sdmt.BusinessObjects;
    using Sdmt.Classes;
    using Sdmt.Model;
    using System.ComponentModel;
    using System.Xml.Serialization;
    using Newtonsoft.Json.Linq;
    using Sdmt.View;
    using Sdmt.View.Charts;
    using PlotStyle = Sdmt.Classes.PlotStyle;
    using Configuration = Sdmt.Model.Configuration;

    /// <summary>
    /// Only the Name column is validated through IDataErrorInfo; the checks are a required value
    /// and a name unique among the site's other tests, compared without regard to case.
    /// </summary>
    public class TestViewModel : MyViewModelBase, IDataErrorInfo
    {
        #region Fields

        #region Model Fields
        /// <summary>
        /// Static and built once, so every instance and the YesNoOptions getter hand out the same
        /// list and the same SelectItem objects; value 0 pairs with the No text and 1 with the Yes
        /// text.
        /// </summary>
        private static readonly List<SelectItem> yesNoOptions = new List<SelectItem>
        {
            new SelectItem { Value = 0, Text = Properties.Testi.No },
            new SelectItem { Value = 1, Text = Properties.Testi.Si },
        };
        #endregion

        /// <summary>
        /// GPS controller.
        /// </summary>
        private GPSControl gPSController;

        /// <summary>
        /// Backing store for IntervalType
        /// </summary>
        private int intervalType;

        /// <summary>
        /// Backing store for DmtLicense.
        /// </summary>
        private bool dmtLicense;

        /// <summary>
        /// Backing store for VsLicense.
        /// </summary>
        private bool vsLicense;

        /// <summary>
        /// Backing store for VpLicense.
        /// </summary>
        private bool vpLicense;

        /// <summary>
        /// Backing store for Color.
        /// </summary>
        private System.Windows.Media.Color color = System.Windows.Media.Colors.Blue;

        /// <summary>
        /// Backing store for DotSize.
        /// </summary>
        private int dotSize;

        /// <summary>
        /// Backing store for PlotType.
        /// </summary>
        private int plotType;

        /// <summary>
        /// Backing store for LineTickness.
        /// </summary>
        private int lineTickness;

        /// <summary>
        /// Is Plot Style dirty
        /// </summary>
        internal bool IsStyleDirty;

        /// <summary>
        /// Backing store for Name
        /// </summary>
        private string name;

        /// <summary>
        /// Backing store for Test.
        /// </summary>
        private static Test test;

        /// <summary>
        /// DMT import Flag.
        /// </summary>
        private bool importDmt;

        /// <summary>
        /// DMT import overwrite data.
        /// </summary>
        private bool importDmtOverwriteTestData;

        /// <summary>
        /// DMT import source path
        /// </summary>
        private string importDmtSource;

        /// <summary>
        /// DMT import options
        /// </summary>
        private MeasureImport ImportDmtOption = new MeasureImport();

        /// <summary>
        /// Dissipation import Flag.
        /// </summary>
        private bool importDiss;

        /// <summary>
        /// Dissipation import source path
        /// </summary>
        private string importDissSource;

        /// <summary>
        /// Dissipation import options
        /// </summary>
        private MeasureImport ImportDissOption = new MeasureImport();

        /// <summary>
        /// Load-Cycle import Flag.
        /// </summary>
        private bool importLc;

        /// <summary>
        /// Load-Cycle import source path
        /// </summary>
        private string importLcSource;

        /// <summary>
        /// Load-Cycle import options
        /// </summary>
        private MeasureImport ImportLoadCyclesOption = new MeasureImport();

        /// <summary>
        /// VS import Flag.
        /// </summary>
        private bool importVs;

        /// <summary>
        /// VS import source path
        /// </summary>
        private string importVsSource;

        /// <summary>
        /// VS import options
        /// </summary>
        private MeasureImport ImportVsOption = new MeasureImport();

        /// <summary>
        /// VP import Flag.
        /// </summary>
        private bool importVp;

        /// <summary>
        /// VP import source path
        /// </summary>
        private string importVpSource;

        /// <summary>
        /// VP import options
        /// </summary>
        private MeasureImport ImportVpOption = new MeasureImport();

        /// <summary>
        /// SaveTestCommand.
        /// </summary>
        private RelayCommand<Window> saveTestCommand;

        /// <summary>
        /// setGammaCommand.
        /// </summary>
        private RelayCommand<Window> setGammaCommand;

        /// <summary>
        /// setHydroCommand.
        /// </summary>
        private RelayCommand<Window> setHydroCommand;

        /// <summary>
        /// SetColorCommand.
        /// </summary>
        private RelayCommand<Window> setColorCommand;

        /// <summary>
        /// SetImportDmtCommand.
        /// </summary>
        private RelayCommand setImportDmtCommand;

        /// <summary>
        /// SetImportVsCommand.
        /// </summary>
        private RelayCommand setImportVsCommand;

        /// <summary>
        /// SetImportVpCommand.
        /// </summary>
        private RelayCommand setImportVpCommand;

        /// <summary>
        /// SetImportDissCommand.
        /// </summary>
        private RelayCommand setImportDissCommand;

        /// <summary>
        /// SetImportLoadCyclesCommand.
        /// </summary>
        private RelayCommand setImportLoadCyclesCommand;
        #endregion

        #region Properties for PI/TI reset
        /// <summary>
        /// These four flags each ask SaveTest to delete one processing file before saving: TI.dat
        /// or PI.dat under the test's VS folder (these first two) or under its VP folder (the next
        /// two). A flag left false keeps its file.
        /// </summary>
        internal bool ResetTIVsProc { get; set; }
        internal bool ResetPIVsProc { get; set; }
        internal bool ResetTIVpProc { get; set; }
        internal bool ResetPIVpProc { get; set; }
        #endregion

        #region Properties for PlotStyle
        /// <summary>
        /// SetColor overwrites this for each test it lists, so after the color dialog has been
        /// built it holds the style of the last test in the site's list, not necessarily the edited
        /// one.
        /// </summary>
        internal PlotStyle PlotStyle { get; set; }
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the TestViewModel class.
        /// </summary>
        public TestViewModel()
        {
            #region Initiliaze new properties for PI/TI reset
            // All reset flags start false, so a save deletes no TI.dat or PI.dat unless a binding
            // or caller sets one before SaveTest runs.
            this.ResetPIVpProc = false;
            this.ResetTIVpProc = false;
            this.ResetPIVsProc = false;
            this.ResetTIVsProc = false;
            #endregion

            // Copied here and forced to true below when there is no current test, so the style and
            // GPS branches treat a missing current test like a new one.
            bool newTest = MainViewModel.IsNewTest;

            // A fresh Test replaces the shared static one even when an existing test is being
            // edited; it starts with today's date, Zw 3 and DMT inactive. The branches below only
            // read ReportDataSource.CurrentTest for style and GPS.
            Test = new Test()
            {
                Date = DateTime.Today,
                Zw = 3,
                IsDmtActive = 0
            };

            // imposta operatore come quello di default
            Test.Operator = Options.GetOperator();

            // NextVertId picks the preset color at index (c - 1) modulo the palette length, so
            // with a 10-color palette c = 1 takes entry 0 and c = 12 wraps to entry 1. SaveTest
            // calls NextVertId again when it names the folder of a new test.
            int c = ReportDataSource.CurrentSite.NextVertId();

            // colori preselezionati
            Color = ((System.Windows.Media.SolidColorBrush) TestColor.Palette[(c - 1) % TestColor.Palette.Length]).Color;

            // License flags are copied once here; nothing else in this class refreshes them while
            // the dialog is open.
            DmtLicense = ReportDataSource.DmtLicense;
            VsLicense = ReportDataSource.VsLicense;
            VpLicense = ReportDataSource.VpLicense;

            if (ReportDataSource.CurrentTest == null)
            {
                newTest = true;
            }

            // Editing: the plot style comes straight from the current test, with no defaulting of
            // zero values.
            if (!newTest)
            {
                #region Stili grafico da CustomTabDefault per gestire la storia del colore
                this.DotSize = ReportDataSource.CurrentTest.DotSize;
                this.LineTickness = ReportDataSource.CurrentTest.LineTickness;
                this.PlotType = ReportDataSource.CurrentTest.PlotType;
                #endregion
            }
            else
            {
                #region Stili grafico da CustomTabDefault per gestire la storia del colore
                // New test: the default configuration supplies the style, and each zero value
                // falls back to a fixed default: DotSize 4, LineTickness 2, PlotType 1. A
                // configuration with no name is treated as absent and all three defaults apply.
                // Example: DotSize 0, LineThickness 3, PlotType 0 gives 4, 3 and 1.
                Configuration conf = CustomTabDefault.GetConfiguration(Test, "");
                if (conf.ConfigurationName != null)
                {
                    this.DotSize = conf.DotSize == 0 ? 4 : conf.DotSize;
                    this.LineTickness = conf.LineThickness == 0 ? 2 : conf.LineThickness;
                    this.PlotType = conf.PlotType == 0 ? 1 : conf.PlotType;
                }
                else
                {
                    this.DotSize = 4;
                    this.LineTickness = 2;
                    this.PlotType = 1;
                }
                #endregion
            }

            // The GPS controller gets an empty Test for a new test and the current test otherwise;
            // GPSDataSave later reads its raw coordinates back into the shared Test.
            if (newTest)
            {
                this.GPSController = new GPSControl(new Test());
            }
            else
            {
                this.GPSController = new GPSControl(ReportDataSource.CurrentTest);
            }
        }
        #endregion

        #region Properties

        #region Properties - Note comboBox (01)
        /// <summary>
        /// Returns the static list, so bindings of every dialog share one instance.
        /// </summary>
        public List<SelectItem> YesNoOptions
        {
            get { return yesNoOptions; }
        }
        #endregion

        /// <summary>
        /// Gets or sets the gPSController.
        /// </summary>        
        public GPSControl GPSController
        {
            get
            {
                return this.gPSController;
            }

            set
            {
                // Each hand-written setter in this class follows this pattern: it stores and
                // raises PropertyChanged only when the value really differs, so assigning the same
                // value again does not refresh bindings.
                if (this.gPSController != value)
                {
                    this.gPSController = value;
                    this.RaisePropertyChanged("GPSController");
                }
            }
        }

        /// <summary>
        /// Seismic options.
        /// </summary>
        public List<SelectItem> SeismicOptions
        {
            get
            {
                // A new list is built on every read. The values match the codes SaveTest tests on
                // IsVsActive and IsVpActive: 0 none, 1 true interval (SetVxTI builds TI.dat), 2
                // pseudo interval (SetVxPI builds PI.dat).
                return new List<SelectItem>
                {
                    new SelectItem { Value = 0, Text = Properties.Testi.No },
                    new SelectItem { Value = 1, Text = Properties.Testi.TrueInterval },
                    new SelectItem { Value = 2, Text = Properties.Testi.PseudoInterval },
                };
            }
        }

        /// <summary>
        /// Seismic options.
        /// </summary>
        public List<SelectItem> SeismicOptionsVs
        {
            get
            {
                // Same three entries as SeismicOptions but a separate list, so the VS and VP
                // selectors never share item objects.
                return new List<SelectItem> 
                {
                    new SelectItem { Value = 0, Text = Properties.Testi.No },
                    new SelectItem { Value = 1, Text = Properties.Testi.TrueInterval },
                    new SelectItem { Value = 2, Text = Properties.Testi.PseudoInterval },
                };
            }
        }

        /// <summary>
        /// Seismic options. It may be True Interval or Pseudo Interval.
        /// </summary>
        public int IntervalType
        {
            get
            {
                return this.intervalType;
            }

            set
            {
                // Set from Test.IsVpActive by SetImportVp and, in this class, read only by
                // ImportVp, where 1 saves the VP seismograms with a TI processing and 2 with a
                // PI.dat; with any other value the NewTest, NewFile and OldFile branches save no
                // VP seismograms.
                if (this.intervalType != value)
                {
                    this.intervalType = value;
                    this.RaisePropertyChanged("IntervalType");
                }
            }
        }

        /// <summary>
        /// Check if DMT module was purchased.
        /// </summary>
        public bool DmtLicense
        {
            get
            {
                return this.dmtLicense;
            }

            set
            {
                if (this.dmtLicense != value)
                {
                    this.dmtLicense = value;
                    this.RaisePropertyChanged("DmtLicense");
                }
            }
        }

        /// <summary>
        /// Check if VS module was purchased.
        /// </summary>
        public bool VsLicense
        {
            get
            {
                return this.vsLicense;
            }

            set
            {
                if (this.vsLicense != value)
                {
                    this.vsLicense = value;
                    this.RaisePropertyChanged("VsLicense");
                }
            }
        }

        /// <summary>
        /// Check if VP module was purchased.
        /// </summary>
        public bool VpLicense
        {
            get
            {
                return this.vpLicense;
            }

            set
            {
                if (this.vpLicense != value)
                {
                    this.vpLicense = value;
                    this.RaisePropertyChanged("VpLicense");
                }
            }
        }

        /// <summary>
        /// Test color.
        /// </summary>
        public System.Windows.Media.Color Color
        {
            get
            {
                return this.color;
            }

            set
            {
                // RGBColor and ColorBrush are computed from Color, so their change notices are
                // raised here too; without them a bound swatch or color text would keep showing
                // the old color.
                if (this.color != value)
                {
                    this.color = value;
                    this.RaisePropertyChanged("Color");
                    this.RaisePropertyChanged("RGBColor");
                    this.RaisePropertyChanged("ColorBrush");
                }
            }
        }

        /// <summary>
        /// Test chart color.
        /// </summary>
        public System.Windows.Media.SolidColorBrush ColorBrush
        {
            get
            {
                // A new brush is made on every read and never cached, so it always reflects the
                // current Color.
                return new System.Windows.Media.SolidColorBrush(this.Color);
            }
        }

        /// <summary>
        /// RGB color string in format FF0000FF.
        /// </summary>
        public string RGBColor
        {
            get
            {
                // WPF formats a Color as #AARRGGBB, e.g. Colors.Blue gives "#FF0000FF". SaveTest
                // stores the same string in Test.RGBColor and SetColor parses such strings back
                // with ColorConverter.
                return this.Color.ToString();
            }
        }

        /// <summary>
        /// Gets or sets the plot symbol Size.
        /// </summary>        
        public int DotSize
        {
            get
            {
                return this.dotSize;
            }

            set
            {
                if (this.dotSize != value)
                {
                    this.dotSize = value;
                    this.RaisePropertyChanged("DotSize");
                }
            }
        }

        /// <summary>
        /// Gets or sets the plot type.
        /// </summary>        
        public int PlotType
        {
            get
            {
                return this.plotType;
            }

            set
            {
                if (this.plotType != value)
                {
                    this.plotType = value;
                    this.RaisePropertyChanged("PlotType");
                }
            }
        }

        /// <summary>
        /// Gets or sets the plot linethickness.
        /// </summary>        
        public int LineTickness
        {
            get
            {
                return this.lineTickness;
            }

            set
            {
                if (this.lineTickness != value)
                {
                    this.lineTickness = value;
                    this.RaisePropertyChanged("LineTickness");
                }
            }
        }

        /// <summary>
        /// Filled only by SetColor, with the edited test's entry first; SaveTest passes it to
        /// CustomTabDefault.SaveTestPlotStyle when non-null, so plot styles are saved only if the
        /// color dialog was opened.
        /// </summary>
        public List<DialogColorValue> TestStyle { get; private set; }

        /// <summary>
        /// Test name.
        /// </summary>
        public string Name
        {
            get
            {
                return this.name;
            }

            set
            {
                // Besides the backing field, the name is written into the shared Test, because
                // SaveTest and CheckTestName read Test.Name rather than this property. If Test is
                // null the name stays only here.
                if (this.name != value)
                {
                    this.name = value;
                    if (Test != null)
                    {
                        Test.Name = Name;
                    }

                    this.RaisePropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// Gets or sets the test.
        /// </summary>        
        public Test Test
        {
            get
            {
                return test;
            }

            set
            {
                // Casting to object forces a reference comparison, so any equality operator Test
                // may define is bypassed and assigning a different object with equal content still
                // notifies. The field is static, so the new Test is visible to every instance.
                if ((object)test != (object)value)
                {
                    test = value;
                    this.RaisePropertyChanged("Test");
                }
            }
        }

        /// <summary>
        /// Gets or sets the importDmtSource.
        /// </summary>
        public string ImportDmtSource
        {
            get
            {
                return this.importDmtSource;
            }

            set
            {
                // A null or empty source clears the import flag. SaveTest decides the DMT import
                // from ImportDmtOption.Mode instead of this flag. The text stored here may be the
                // shortened display form made by SetImportDmt, while the full path stays in the
                // option.
                if (this.importDmtSource != value)
                {
                    this.importDmtSource = value;
                    this.importDmt = string.IsNullOrEmpty(this.importDmtSource) ? false : true;
                    this.RaisePropertyChanged("ImportDmtSource");
                }
            }
        }

        /// <summary>
        /// Gets or sets the importDissSource.
        /// </summary>
        public string ImportDissSource
        {
            get
            {
                return this.importDissSource;
            }

            set
            {
                if (this.importDissSource != value)
                {
                    this.importDissSource = value;
                    // importDiss is the flag SaveTest checks before calling ImportDiss; setting
                    // the source to null or empty cancels the pending dissipation import.
                    this.importDiss = string.IsNullOrEmpty(this.importDissSource) ? false : true;
                    this.RaisePropertyChanged("ImportDissSource");
                }
            }
        }

        /// <summary>
        /// Gets or sets the importLcSource.
        /// </summary>
        public string ImportLcSource
        {
            get
            {
                return this.importLcSource;
            }

            set
            {
                if (this.importLcSource != value)
                {
                    this.importLcSource = value;
                    // importLc is the flag SaveTest checks before calling ImportLoadCycles; a null
                    // or empty source cancels the pending load cycle import.
                    this.importLc = string.IsNullOrEmpty(this.importLcSource) ? false : true;
                    this.RaisePropertyChanged("ImportLcSource");
                }
            }
        }

        /// <summary>
        /// Gets or sets the importVsSource.
        /// </summary>
        public string ImportVsSource
        {
            get
            {
                return this.importVsSource;
            }

            set
            {
                if (this.importVsSource != value)
                {
                    this.importVsSource = value;
                    // importVs gates ImportVs in SaveTest; a null or empty source cancels the
                    // pending VS import.
                    this.importVs = string.IsNullOrEmpty(this.importVsSource) ? false : true;
                    this.RaisePropertyChanged("ImportVsSource");
                }
            }
        }

        /// <summary>
        /// Gets or sets the importVpSource.
        /// </summary>
        public string ImportVpSource
        {
            get
            {
                return this.importVpSource;
            }

            set
            {
                if (this.importVpSource != value)
                {
                    this.importVpSource = value;
                    // importVp gates ImportVp in SaveTest; a null or empty source cancels the
                    // pending VP import.
                    this.importVp = string.IsNullOrEmpty(this.importVpSource) ? false : true;
                    this.RaisePropertyChanged("ImportVpSource");
                }
            }
        }

        /// <summary>
        /// Gets the SaveTestCommand.
        /// </summary>
        public RelayCommand<Window> SaveTestCommand
        {
            get
            {
                // Created on first read and reused. The window parameter must be non-null because
                // SaveTest sets its DialogResult to close it on success; with no window the
                // command is disabled.
                return this.saveTestCommand
                    ?? (this.saveTestCommand = new RelayCommand<Window>(
                                          p => this.SaveTest(p),
                                          p => p != null));
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Notifies that the test has changed.
        /// </summary>
        public void TestChanged()
        {
            // Raises a change notice under the name "TestChanged", which no property in this class
            // carries, so only listeners that filter on that exact name react.
            this.RaisePropertyChanged("TestChanged");
        }

        #region SaveTest

        private void SaveTest(Window dialog)
        {
            // Saves only when Test.Name is non-empty, and closes the dialog only when the inner
            // SaveTest returns null or an empty string; any other result, such as an exception
            // message, leaves the dialog open. The dirty bit and the chart cache reset happen in
            // every case, even when nothing was saved.
            Log.Wl("TestViewModel.SaveTestInizio() --> salvataggio test");

            if (!string.IsNullOrEmpty(Test.Name))
            {
                if (string.IsNullOrEmpty(SaveTest()))
                {
                    dialog.DialogResult = true;
                }
            }

            // Abilita/Disabilita le tab di Output
            this.MainViewModel.SetDirtyBit(true);
            Box.ResetChartCache(false);

            Log.Wl("TestViewModel.SaveTestInizio() --> Fine salvataggio test");
        }

        /// <summary>
        /// Returns false when the name is empty or another test has the same name ignoring case;
        /// the edited test itself is skipped by comparing FolderName. Example: editing TEST_5 named
        /// "cpt1" while TEST_2 is named "CPT1" gives false, while renaming TEST_2 itself to "cpt1"
        /// is allowed.
        /// </summary>
        private bool CheckTestName()
        {
            bool nameOk = true;
            if (string.IsNullOrEmpty(Test.Name))
            {
                nameOk = false;
            }
            else
            {
                List<Test> tests = ReportDataSource.GetTests();
                foreach (Test tst in tests)
                {
                    if (tst.FolderName != Test.FolderName && Test.Name.Equals(tst.Name, StringComparison.InvariantCultureIgnoreCase))
                    {
                        nameOk = false;
                        break;
                    }
                }
            }

            return nameOk;
        }

        /// <summary>
        /// Runs in two guarded phases. The first sets folder and order for a new test, deletes
        /// flagged processing files and stores GPS data; if it throws, the error is shown but the
        /// Test is still saved. The second runs the pending imports, builds missing TI or PI files,
        /// saves again and selects the test; if it throws, the exception message becomes the return
        /// value, which SaveTest(Window) treats as failure.
        /// </summary>
        private string SaveTest()
        {
            string folderName;
            try
            {
                #region Set last operator in default options
                // Remembers the operator as the default for the next new test, which the
                // constructor reads back with Options.GetOperator; a null operator leaves the
                // previous default in place.
                if (Test.Operator != null)
                {
                    Options.setOperator(Test.Operator);
                }
                #endregion

                List<Test> tests = ReportDataSource.GetTests();
                // The color is written before either save, so the stored test carries the chosen
                // #AARRGGBB string.
                Test.RGBColor = this.Color.ToString();
                // An empty FolderName marks a test not yet stored. Its folder becomes "TEST_" plus
                // the next vertical id, and its Order is one above the highest existing Order.
                // Example: existing orders 1, 2 and 5 give 6; the first test of a site gets 1.
                if (string.IsNullOrEmpty(Test.FolderName))
                {
                    int max = ReportDataSource.CurrentSite.NextVertId();
                    Test.FolderName = string.Format("TEST_{0}", max);
                    if (tests.Count > 0)
                    {
                        Test.Order = ReportDataSource.GetTests().Max(x => x.Order) + 1;
                    }
                    else
                    {
                        Test.Order = 1;
                    }
                }
                else
                {
                    // For a stored test, the first entry of the fetched list with the same folder
                    // is replaced by a copy of the edited Test; any later entry with that folder
                    // is left alone.
                    for (int k = 0; k < tests.Count; k++)
                    {
                        if (tests[k].FolderName == Test.FolderName)
                        {
                            tests[k] = Test.Copy();
                            break;
                        }
                    }
                }

                // Deleting a flagged file lets SetVxTI or SetVxPI, which return early when their
                // file exists, rebuild it further down this method when no import runs and the
                // matching Is*Active value asks for it.
                folderName = Path.Combine(ReportDataSource.SiteFolder, Test.FolderName);
                if (this.ResetTIVsProc)
                {
                    string tiFile = Path.Combine(folderName, "VS", "TI.dat");
                    if (File.Exists(tiFile))
                        File.Delete(tiFile);
                }

                if (this.ResetPIVsProc)
                {
                    string piFile = Path.Combine(folderName, "VS", "PI.dat");
                    if (File.Exists(piFile))
                        File.Delete(piFile);
                }

                if (this.ResetTIVpProc)
                {
                    string tiFile = Path.Combine(folderName, "VP", "TI.dat");
                    if (File.Exists(tiFile))
                        File.Delete(tiFile);
                }

                if (this.ResetPIVpProc)
                {
                    string piFile = Path.Combine(folderName, "VP", "PI.dat");
                    if (File.Exists(piFile))
                        File.Delete(piFile);
                }

                // GPSDataSave catches its own errors, so a GPS failure does not stop this phase.
                this.GPSDataSave();
            }
            catch (Exception ex)
            {
                // Errors in this phase are logged and shown, then the method carries on and saves
                // the Test anyway.
                Log.Wl("TestViewModel.SaveTest() --> 1. Errore in salvataggio test", ex); /* Log and keep silent */
                MessageBox.Show(Properties.Testi.ErrorSaveTest, Properties.Testi.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // The Test is saved before any import, so its record exists when the import methods
            // combine SiteFolder with Test.FolderName. This result is replaced by the second save
            // below.
            string ret = ReportDataSource.SaveTest(Test);
            try
            {
                // Custom tab defaults are marked dirty and the chart cache reset before the
                // imports write new data.
                CustomTabDefault.SetIsDirty(true);
                Box.ResetChartCache(false);
                // Imports run in a fixed order: DMT, dissipation, load cycles, VS, VP. DMT is
                // chosen by its option's Mode, the others by the flags their source setters keep.
                // importIsDone records whether any of them ran.
                bool importIsDone = false;
                if (this.ImportDmtOption.Mode != ImportMode.None)
                {
                    this.ImportDmt(this.ImportDmtOption);
                    importIsDone = true;
                }

                if (this.importDiss)
                {
                    this.ImportDiss(this.ImportDissOption);
                    importIsDone = true;
                }

                if (this.importLc)
                {
                    this.ImportLoadCycles(this.ImportLoadCyclesOption);
                    importIsDone = true;
                }

                if (this.importVs)
                {
                    this.ImportVs(this.ImportVsOption);
                    importIsDone = true;
                }

                if (this.importVp)
                {
                    this.ImportVp(this.ImportVpOption);
                    importIsDone = true;
                }

                // When nothing was imported, processing files are made for the active seismic
                // modes: value 1 builds TI.dat and 2 builds PI.dat, separately for VS ("S") and VP
                // ("P"). Both methods skip a file that already exists. The lowercase test here is
                // the same static field as Test.
                if (!importIsDone)
                {
                    #region Create Empty File TI.dat and PI.dat for new test
                    if (test.IsVsActive == 1)
                    {
                        this.SetVxTI(Test, "S");
                    }
                    else if (test.IsVsActive == 2)
                    {
                        this.SetVxPI(Test, "S");
                    }

                    if (test.IsVpActive == 1)
                    {
                        this.SetVxTI(Test, "P");
                    }
                    else if (test.IsVpActive == 2)
                    {
                        this.SetVxPI(Test, "P");
                    }
                    #endregion
                }

                // Saved a second time so changes the imports made to the Test, such as
                // IsDmtActive, IsVsActive or HasCalibration, are stored; this result is what the
                // method returns.
                ret = ReportDataSource.SaveTest(Test);
                #region Store custom style for selected test
                // TestStyle is non-null only after SetColor ran, so without opening the color
                // dialog no plot styles are written.
                if (this.TestStyle != null)
                {
                    CustomTabDefault.SaveTestPlotStyle(this.TestStyle);
                }
                #endregion

                // Only after everything else succeeded does the saved test become the selected one
                // and an EnableButtonsMessage with content "ChangedVertical" go out through the
                // default Messenger.
                ReportDataSource.SelectTest(Test);
                EnableButtonsMessage msg = new EnableButtonsMessage
                {
                    Content = "ChangedVertical"
                };

                Messenger.Default.Send(msg);
            }
            catch (Exception ex)
            {
                // Import failures are logged and shown, and the dialog stays open.
                Log.Wl("TestViewModel.SaveTest() --> 2. Errore in salvataggio test - Importazioni", ex);
                MessageBox.Show(Properties.Testi.ErrorSaveTest, Properties.Testi.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                ret = ex.Message;
            }

            return ret;
        }

        /// <summary>
        /// When both raw latitude and longitude are present, the old Test.GPS value is cleared. The
        /// Coordinate is then replaced from the controller in every case, even with empty strings,
        /// and the controller saves its screenshot for the Test. Failures are logged and swallowed
        /// so saving continues.
        /// </summary>
        private void GPSDataSave()
        {
            try
            {
                if (!string.IsNullOrEmpty(GPSController.RawLat) && !string.IsNullOrEmpty(GPSController.RawLong))
                {
                    Test.GPS = null;
                }

                string format = GPSController.FormatInUse;
                string lat = GPSController.RawLat;
                string lon = GPSController.RawLong;
                string mapType = GPSController.MapType;
                Test.Coordinate = new Coordinate { Latitude = lat, Longitude = lon, Type = format, Map = mapType };
                GPSController.SaveScreenShot(Test);
            }
            catch (Exception ex)
            {
                Log.Wl("TestViewModel.GPSDataSave() --> Errore in salvataggio GPS", ex, true); /* Log and keep silent */
            }
        }
        #endregion

        #region SetVxTI
        /// <summary>
        /// Builds TI.dat for wave "S" or "P" from the acquired seismograms in the test's V{onda}
        /// folder, unless the file already exists. The file is written only when RebuildTIElab
        /// returns at least one processing; all errors are logged and swallowed.
        /// </summary>
        private void SetVxTI(Test test, string onda)
        {
            try
            {
                Log.Wl("TestViewModel.SetVsTI() --> Inizio SetVxTI"); /* Log and keep silent */
                string siteFolder = ReportDataSource.SiteFolder;
                string testFolder = test.FolderName;
                string strOnda = "V" + onda;
                // The path is joined with a literal backslash, e.g. SiteFolder\TEST_4\VS\TI.dat
                // for onda "S".
                if (File.Exists(Path.Combine(siteFolder, testFolder, strOnda) + "\\TI.dat"))
                {
                    Log.Wl("TestViewModel.SetVsTI() --> TI gia' esiste. Fine SetVxTI"); /* Log and keep silent */
                    return;
                }

                List<SeismicData> vxAcquire = ReportDataSource.LoadVxAcquire(Path.Combine(siteFolder, testFolder), onda, false);
                ListaElaborazioniTrueInterval tiList = RebuildTIElab(vxAcquire, onda);
                if (tiList != null && tiList.Processings.Count > 0)
                {
                    ReportDataSource.SaveElabTI(tiList, onda, Path.Combine(siteFolder, testFolder));
                }

                Log.Wl("TestViewModel.SetVsTI() --> Fine SetVxTI"); /* Log and keep silent */
            }
            catch (Exception ex)
            {
                Log.Wl("TestViewModel.SetVsTI()", ex); /* Log and keep silent */
            }
        }

        /// <summary>
        /// Builds a first PI.dat for wave "S" or "P" from the acquired seismograms, unless one
        /// exists. It creates the V{onda} folder, corrects sensor depths on disk, then makes one
        /// Zdata per distinct ZRef for each of the two sensors and serializes both processings as
        /// XML. Errors while building are logged and nothing is written; write errors are logged as
        /// well.
        /// </summary>
        private void SetVxPI(Test test, string onda)
        {
            string siteFolder = ReportDataSource.SiteFolder;
            string testFolder = test.FolderName;
            string strOnda = "V" + onda;
            string path = Path.Combine(siteFolder, testFolder, strOnda);
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            // PI.dat sits in the seismogram folder, e.g. SiteFolder\TEST_4\VP\PI.dat for onda "P".
            string saveFile = path + "\\PI.dat";
            // Filled with both sensor entries once building succeeds.
            List<PseudoIntervalProcessing> pilist = new List<PseudoIntervalProcessing>();
            XmlSerializer mySerializer;
            XmlSerializerNamespaces ns;
            try
            {
                // An existing PI.dat is kept as it is; the reset flags checked in SaveTest are how
                // a save forces a rebuild.
                if (File.Exists(saveFile))
                {
                    return;
                }

                // Depths are corrected and saved before the seismograms are loaded below, so the
                // grouping works on corrected sensor positions.
                FixIncorrectSeismogramDepth(siteFolder, testFolder, onda);
                // Filter code and cut frequency come from the VP pseudo interval options whatever
                // onda is; both sensors start with filtering disabled.
                int filtCode = ReportDataSource.CurrentOptions.VpOptions.PseudoIntervalOptions.Filter.Code;
                double filtFreq = (double) ReportDataSource.CurrentOptions.VpOptions.PseudoIntervalOptions.Filter.P1;
                PseudoIntervalProcessing pi1 = new PseudoIntervalProcessing
                {
                    Sensor = 1,
                    PIFilter = new PIFilter
                    {
                        FilterCode = filtCode,
                        CutFrequency = filtFreq,
                        Enabled = false
                    },
                    ListZData = new List<Zdata>()
                };

                PseudoIntervalProcessing pi2 = new PseudoIntervalProcessing
                {
                    Sensor = 2,
                    PIFilter = new PIFilter
                    {
                        FilterCode = filtCode,
                        CutFrequency = filtFreq,
                        Enabled = false
                    },
                    ListZData = new List<Zdata>()
                };

                List<SeismicData> sismos = ReportDataSource.LoadVxAcquire(Path.Combine(siteFolder, testFolder), onda, false);
                sismos = sismos.OrderBy(x => x.ZRef).ToList();
                // One group per distinct ZRef, in ascending order because sismos was sorted;
                // FindAll gathers the same members again as a list, which is never null.
                foreach (var item in sismos.GroupBy(x => x.ZRef).ToList())
                {
                    double zref = item.Key;
                    List<SeismicData> zSismos = sismos.FindAll(x => x.ZRef == zref);
                    if (zSismos != null)
                    {
                        List<SeismicData> selected = new List<SeismicData>(zSismos);
                        // Only seismograms with trigger type 1 take part in choosing the reference
                        // acquisition settings.
                        selected.RemoveAll(x => x.TriggerType != 1);
                        // Trigger-1 seismograms at this depth are grouped by identical acquisition
                        // settings (ZRef, sample time, sample count, trigger, delay, hammer
                        // distance). The largest group, the first one on a tie, sets the reference
                        // values. Example: three with delay 0 and two with delay 10 make delay 0
                        // the reference, so only those three become selected below.
                        List<GruppoSismogrammi> gruppiZSismogrammi = selected.GroupBy(c => new { c.ZRef, c.SampleTime, c.Samples, c.TriggerType, Delay = c.ExternalTrigger.Delay, c.DistHammer })
                            .Select(zss => new GruppoSismogrammi { ZRef = zss.Key.ZRef, Samples = zss.Key.Samples, SampleTime = zss.Key.SampleTime, Trigger = zss.Key.TriggerType, TimeShift = zss.Key.Delay, HammerDistance = zss.Key.DistHammer, Sismos = zss.ToList() }).ToList();

                        if (gruppiZSismogrammi.Count > 0)
                        {
                            int sampleCountMax = gruppiZSismogrammi.Max(x => x.Sismos.Count);
                            GruppoSismogrammi sismGruppo = gruppiZSismogrammi.FirstOrDefault(x => x.Sismos.Count == sampleCountMax);
                            int? refSampleTime = sismGruppo.SampleTime;
                            double? refSample = sismGruppo.Samples;
                            double refDist = sismGruppo.HammerDistance;
                            // Every member of selected has trigger type 1, so refCnt ends up as
                            // the reference group's external trigger delay.
                            int refCnt = 0;
                            if (sismGruppo.Sismos[0].TriggerType == 1)
                            {
                                refCnt = sismGruppo.Sismos[0].ExternalTrigger.Delay;
                            }

                            // Zsensor picks the sensor depths of the spacing shared by most
                            // seismograms at this depth; val is that spacing rounded to three
                            // decimals. Example: depths 4.8 and 5.3 give val 0.5.
                            double zsensorUp = 0.0;
                            double zsensorLow = 0.0;
                            this.Zsensor(zSismos, out zsensorUp, out zsensorLow);
                            double val = Math.Round(Math.Abs(zsensorLow - zsensorUp), 3);
                            // Both Zdata take their hammer distance from the first seismogram of
                            // the whole sorted list, not from this depth.
                            Zdata zd1 = new Zdata
                            {
                                Zsensor = zsensorUp,
                                Status = 0,
                                TimeMarker = 0,
                                HammerDistance = sismos[0].DistHammer,
                                SeismList = new List<SeismFile>()
                            };

                            Zdata zd2 = new Zdata
                            {
                                Zsensor = zsensorLow,
                                Status = 0,
                                TimeMarker = 0,
                                HammerDistance = sismos[0].DistHammer,
                                SeismList = new List<SeismFile>()
                            };

                            // Only seismograms whose own rounded spacing equals val are listed;
                            // others at this depth are left out of PI.dat. A trigger-1 seismogram
                            // matching every reference value is selected and selectable, any other
                            // listed one is neither. The same SeismFile object goes into both
                            // sensors' lists, so in memory a change through one list shows in the
                            // other.
                            foreach (SeismicData sis in zSismos)
                            {
                                double val2 = Math.Round(Math.Abs(sis.Sensors[1].ZSensor - sis.Sensors[0].ZSensor), 3);
                                if (val2 == val)
                                {
                                    SeismFile sfile;
                                    if (sis.TriggerType == 1)
                                    {
                                        if (val2 == val && sis.Samples == refSample && sis.SampleTime == refSampleTime && sis.TriggerType == 1 && sis.DistHammer == refDist && sis.ExternalTrigger.Delay == refCnt)
                                        {
                                            sfile = new SeismFile { IdFile = sis.ID, Select = true, Selectable = true };
                                        }
                                        else
                                        {
                                            sfile = new SeismFile { IdFile = sis.ID, Select = false, Selectable = false };
                                        }

                                        zd1.SeismList.Add(sfile);
                                        zd2.SeismList.Add(sfile);
                                    }
                                    else
                                    {
                                        sfile = new SeismFile { IdFile = sis.ID, Select = false, Selectable = false };
                                        zd1.SeismList.Add(sfile);
                                        zd2.SeismList.Add(sfile);
                                    }
                                }
                            }

                            pi1.ListZData.Add(zd1);
                            pi2.ListZData.Add(zd2);
                        }
                        else
                        {
                            // No trigger-1 seismogram at this depth: sensor depths come from the
                            // first one, and every seismogram is listed as unselected and
                            // unselectable.
                            Zdata zd1 = new Zdata
                            {
                                Zsensor = zSismos[0].Sensors[0].ZSensor,
                                Status = 0,
                                TimeMarker = 0,
                                HammerDistance = sismos[0].DistHammer,
                                SeismList = new List<SeismFile>()
                            };

                            Zdata zd2 = new Zdata
                            {
                                Zsensor = zSismos[0].Sensors[1].ZSensor,
                                Status = 0,
                                TimeMarker = 0,
                                HammerDistance = sismos[0].DistHammer,
                                SeismList = new List<SeismFile>()
                            };

                            foreach (SeismicData sis in zSismos)
                            {
                                SeismFile sfile = new SeismFile { IdFile = sis.ID, Select = false, Selectable = false };
                                zd1.SeismList.Add(sfile);
                                zd2.SeismList.Add(sfile);
                            }

                            pi1.ListZData.Add(zd1);
                            pi2.ListZData.Add(zd2);
                        }
                    }
                }

                // The two processings are added only after every depth was built, so an exception
                // leaves pilist empty and the catch returns before any writing.
                pilist.Add(pi1);
                pilist.Add(pi2);
            }
            catch (Exception ex)
            {
                // The error is logged and nothing is written, so the next save tries again.
                Log.Wl("TestViewModel.SetVsPI()", ex); /* Log and keep silent */
                return;
            }

            // Serialization runs only when building the lists succeeded.
            mySerializer = new XmlSerializer(typeof(List<PseudoIntervalProcessing>));
            // Created once building succeeded.
            ns = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace keeps XmlSerializer from adding the
            // xsi and xsd namespace declarations to the root element.
            ns.Add(string.Empty, string.Empty);
            try
            {
                // Opened with append false, so the file is written from scratch; the method only
                // gets here when no PI.dat existed at the start.
                using (StreamWriter file = new StreamWriter(saveFile, false))
                {
                    mySerializer.Serialize(file, pilist, ns);
                }
            }
            catch (IOException iex)
            {
                Log.Wl("TestViewModel.SetVsPI() --> Errore scrittura in Pi.dat", iex); /* Log and keep silent */
            }
            catch (InvalidOperationException iioex)
            {
                Log.Wl("TestViewModel.SetVsPI() --> Errore scrittura in Pi.dat - Invalid Operation", iioex); /* Log and keep silent */
            }
        }
        #endregion

        #region FixIncorrectSeismogramDepth
        /// <summary>
        /// Recomputes both sensor depths from the reference depth, the tip's DeltaZ and the
        /// measured spacing s: sensor 1 at ZRef - DeltaZ - s/2 and sensor 2 at ZRef - DeltaZ + s/2,
        /// each rounded to three decimals. Example: ZRef 10, DeltaZ 0.5, depths 9.0 and 9.5 give s
        /// 0.5 and expected 9.25 and 9.75, so both are rewritten. Only seismograms whose depths
        /// change are saved; errors propagate to the caller.
        /// </summary>
        private void FixIncorrectSeismogramDepth(string siteFolder, string testFolder, string onda)
        {
            List<SeismicData> sismos = ReportDataSource.LoadVxAcquire(Path.Combine(siteFolder, testFolder), onda, false);
            sismos = sismos.OrderBy(x => x.ZRef).ToList();
            Sdmt.Classes.Log.Wl("TestViewModel.FixIncorrectSeismogramDepth() --> Inizio FixIncorrectSeismogramDepth");
            foreach (SeismicData sis in sismos)
            {
                double delta = sis.Tip.DeltaZ;
                double sensor1 = sis.Sensors[0].ZSensor;
                double sensor2 = sis.Sensors[1].ZSensor;
                double testValue = Math.Round(Math.Abs(sensor1 - sensor2), 3);
                Sdmt.Classes.Log.Wl($"Dati sismogramma: ID: {sis.ID}, Zref: {sis.ZRef}m, Z1: {sensor1}m,  Z2: {sensor2}m, Distanza Sensori: {testValue}m");
                double sensor1Ok = Math.Round(sis.ZRef - delta - (testValue / 2), 3);
                double sensor2Ok = Math.Round(sis.ZRef - delta + (testValue / 2), 3);
                // The stored depths are compared unrounded against rounded targets, so a stored
                // 9.2500001 counts as different and is saved as 9.25.
                if (sensor1 != sensor1Ok || sensor2 != sensor2Ok)
                {
                    sis.Sensors[0].ZSensor = sensor1Ok;
                    sis.Sensors[1].ZSensor = sensor2Ok;
                    Sdmt.Classes.Log.Wl($"Aggiornamento sismogramma: ID: {sis.ID}, Zref: {sis.ZRef}m, Z1: {sensor1Ok}m,  Z2: {sensor2Ok}m\nAggiorno il sismogramma");
                    ReportDataSource.SaveVxSismogramma(sis, onda);
                }            
            }
        }
        #endregion

        #region Zsensor
        /// <summary>
        /// Returns the depths of the sensor pair with the most common spacing. A single seismogram
        /// returns its own depths. Otherwise seismograms are grouped by sensor 2 minus sensor 1
        /// rounded to three decimals, the largest group wins (the first on a tie) and its first
        /// member supplies both depths. Example: spacings 0.5, 0.5 and 1.0 pick the first 0.5
        /// seismogram. The callers shown pass non-empty depth groups.
        /// </summary>
        private void Zsensor(List<SeismicData> sismos, out double zup, out double zlow)
        {
            zup = 0.0;
            zlow = 0.0;
            if (sismos.Count == 1)
            {
                zup = sismos[0].Sensors[0].ZSensor;
                zlow = sismos[0].Sensors[1].ZSensor;
                return;
            }

            var grp = sismos.GroupBy(data => Math.Round((data.Sensors[1].ZSensor - data.Sensors[0].ZSensor), 3)).ToList();
            int max = grp.Max(x => x.Count());
            var grpr = grp.FirstOrDefault(x => x.Count() == max);
            zup = grpr.First().Sensors[0].ZSensor;
            zlow = grpr.First().Sensors[1].ZSensor;
        }
        #endregion

        #region SetGammaCommand
        /// <summary>
        /// Gets the setGammaCommand.
        /// </summary>
        public RelayCommand<Window> SetGammaCommand
        {
            get
            {
                return this.setGammaCommand
                    ?? (this.setGammaCommand = new RelayCommand<Window>(
                                          p => this.SetGamma(p),
                                          p => p != null));
            }
        }

        /// <summary>
        /// Set the data for a Gamma site model
        /// </summary>
        /// <param name="owner">Parent window.</param>
        private void SetGamma(Window owner)
        {
            // The Test's Gamma object is handed to the dialog; on OK the whole Test is announced
            // as changed so bindings read it again.
            SetGammaView view = new SetGammaView(Test.Gamma) { Owner = owner };
            bool? res = view.ShowDialog();
            if (res == (bool?)true)
            {
                this.RaisePropertyChanged("Test");
            }
        }
        #endregion

        #region SetHydroCommand
        /// <summary>
        /// Gets the setHydroCommand.
        /// </summary>
        public RelayCommand<Window> SetHydroCommand
        {
            get
            {
                return this.setHydroCommand
                    ?? (this.setHydroCommand = new RelayCommand<Window>(
                                          p => this.SetHydro(p),
                                          p => p != null));
            }
        }

        /// <summary>
        /// Set the data for a Hydro site model
        /// </summary>
        /// <param name="owner">Parent window.</param>
        private void SetHydro(Window owner)
        {
            // Same flow as SetGamma, for the Test's U data.
            SetHydroView view = new SetHydroView(Test.U) { Owner = owner };
            bool? res = view.ShowDialog();
            if (res == (bool?)true)
            {
                this.RaisePropertyChanged("Test");
            }
        }
        #endregion

        #region SetColor - Style Management

        /// <summary>
        /// Gets the SetColorCommand.
        /// </summary>
        public RelayCommand<Window> SetColorCommand
        {
            get
            {
                return this.setColorCommand
                    ?? (this.setColorCommand = new RelayCommand<Window>(
                                          p => this.SetColor(p),
                                          p => p != null));
            }
        }

        /// <summary>
        /// Builds the list the color dialog edits: for a new test an entry coded "00" with the
        /// dialog's current style, then one entry per stored test with its saved color and plot
        /// style. The entry of the edited test is marked selected, moved to index 0 and given the
        /// dialog's current Color. On OK the color at index 0 becomes this dialog's Color and the
        /// style is flagged dirty.
        /// </summary>
        private void SetColor(Window owner)
        {
            // A fresh list each time, so choices from an earlier opening are dropped; SaveTest
            // saves whatever list the last opening left behind.
            this.TestStyle = new List<DialogColorValue>();
            if (MainViewModel.IsNewTest)
            {
                // Stile corrente
                this.PlotStyle = CustomTabDefault.GetPlotStyle(Test);
                Configuration conf = CustomTabDefault.GetConfiguration(Test, "");
                // For a new test the style properties are overwritten from the current plot style
                // before the "00" entry copies them.
                this.DotSize = PlotStyle.DotSize;
                this.LineTickness = PlotStyle.LineThickness;
                this.PlotType = PlotStyle.PlotType;
                string testName = this.Name;
                // A name not typed yet is shown as the localized new-test text.
                if (testName == null || test.Name == string.Empty) testName = Properties.Testi.NewTest;
                string code = "00";
                this.TestStyle.Add(new DialogColorValue()
                {
                    Title = Sdmt.Properties.Testi.Color,
                    ColorValue = this.Color,
                    DotSize = this.DotSize,
                    LineTickness = this.LineTickness,
                    PlotType = this.PlotType,
                    TestName = testName,
                    TestCode = code,
                    IsSelect = true
                });
            }

            List<Test> tests = ReportDataSource.GetTests();
            foreach (var item in tests)
            {
                this.PlotStyle = CustomTabDefault.GetPlotStyle(item);
                DialogColorValue cv = new DialogColorValue() 
                {
                    Title = Sdmt.Properties.Testi.Color,
                    ColorValue = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(item.RGBColor),
                    StringColor = item.RGBColor,
                    DotSize = this.PlotStyle.DotSize,
                    LineTickness = this.PlotStyle.LineThickness,
                    PlotType = this.PlotStyle.PlotType,
                    TestName = item.Name,
                    TestCode = item.FolderName,
                    IsSinglePlot = false,
                    IsOverlayPlot = false,
                    Param = null
                };

                // For the edited test, the unsaved color in this dialog wins over the stored one.
                if (item.FolderName == this.Test.FolderName)
                {
                    cv.IsSelect = true;
                    cv.ColorValue = this.Color;
                }
                else
                {
                    cv.IsSelect = false;
                }
                     
                this.TestStyle.Add(cv);
            }

            // The first selected entry is moved to the front; the OK branch below reads the chosen
            // color from index 0.
            DialogColorValue dv = this.TestStyle.Find(x => x.IsSelect);
            this.TestStyle.Remove(dv);
            this.TestStyle.Insert(0, dv);
            SetColorView view = new SetColorView(TestStyle) { Owner = owner };
            bool? res = view.ShowDialog();
            if (res == (bool?)true)
            {
                DialogColorValue dialogColorValue = TestStyle[0];
                this.Color = dialogColorValue.ColorValue;
                this.IsStyleDirty = true;
                this.RaisePropertyChanged("Test");
            }
        }
        #endregion

        #region SetImportDmtCommand
        /// <summary>
        /// Gets the SetImportDmtCommand.
        /// </summary>
        public RelayCommand SetImportDmtCommand
        {
            get
            {
                return this.setImportDmtCommand
                    ?? (this.setImportDmtCommand = new RelayCommand(
                                          this.SetImportDmt));
            }
        }
        /// <summary>
        /// Asks before overwriting only when the test is already stored and its folder has DMT
        /// data; a new test, with no folder, goes straight to the import dialog. On OK it records
        /// source and mode for SaveTest, turns DMT on and, for the two legacy modes, may copy
        /// header data at once; on cancel it clears the pending import.
        /// </summary>
        private void SetImportDmt()
        {
            string sitePath = Test == null || string.IsNullOrEmpty(Test.FolderName) ? null : Path.Combine(ReportDataSource.SiteFolder, Test.FolderName);
            if (string.IsNullOrEmpty(sitePath) || !ReportDataSource.DmtExists(sitePath) || MessageBox.Show(Properties.Testi.OverwriteDmt, Properties.Testi.Import, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                ImportViewModel vm = new ImportViewModel
                {
                    Title = Properties.Testi.ImportDMT,
                    Import1 = new ImportOption { Desc = Properties.Testi.ImportDMT1, IsValidSelection = p => ReportDataSource.IsTestFolder(p) },
                    Import2 = new ImportOption { Desc = Properties.Testi.ImportDMT2, IsValidSelection = p => ReportDataSource.IsDmt(p), SelectFile = true },
                    Import3 = new ImportOption { Desc = Properties.Testi.ImportDMT3, IsValidSelection = p => LegacyMethods.IsVertFolder(p) },
                    Import4 = new ImportOption { Desc = Properties.Testi.ImportDMT4, IsValidSelection = p => LegacyMethods.IsLegacyDmt(p), SelectFile = true }
                };

                ImportView dialog = new ImportView(vm);
                bool? rs = dialog.ShowDialog();
                if (rs == true)
                {
                    this.ImportDmtOption.Source = vm.ImportFullPath;
                    this.ImportDmtOption.Mode = vm.Mode;
                    // Long paths are shortened for display: 50 characters or more become "..."
                    // plus the last 48, so a 70-character path shows as 51 characters. The full
                    // path stays in the option's Source.
                    this.ImportDmtSource = this.ImportDmtOption.Source.Length < 50 ? this.ImportDmtOption.Source : "..." + this.ImportDmtOption.Source.Substring(this.ImportDmtOption.Source.Length - 48);

                    // DMT is switched on at once, before any data is imported.
                    if (Test.IsDmtActive == 0)
                    {
                        Test.IsDmtActive = 1;
                        this.RaisePropertyChanged("Test");
                    }

                    // For legacy sources the user may take the name, date, Zabs and Zw from the
                    // legacy test right away; OldFile reads a single file, OldTest a test folder.
                    // EndDate is cleared and an empty legacy name keeps the current one. The
                    // measurements themselves are loaded later by ImportDmt.
                    if (this.ImportDmtOption.Mode == ImportMode.OldFile || this.ImportDmtOption.Mode == ImportMode.OldTest)
                    {
                        this.importDmtOverwriteTestData = MessageBox.Show(Properties.Testi.ImportDmtTestInfo, Properties.Testi.Import, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
                        if (this.importDmtOverwriteTestData)
                        {
                            Test legacyTest = new Test();
                            if (this.ImportDmtOption.Mode != ImportMode.OldFile)
                            {
                                LegacyMethods.LoadLegacyDmt(this.ImportDmtOption.Source, legacyTest);
                            }
                            else
                            {
                                LegacyMethods.LoadLegacyDmtFile(this.ImportDmtOption.Source, legacyTest);
                            }

                            if (!string.IsNullOrEmpty(legacyTest.Name))
                            {
                                this.Name = legacyTest.Name;
                            }

                            this.Test.Date = legacyTest.Date;
                            this.Test.EndDate = null;
                            this.Test.Zabs = legacyTest.Zabs;
                            this.Test.Zw = legacyTest.Zw;
                            this.RaisePropertyChanged("Test");
                        }
                    }
                }
                else
                {
                    // Cancelling resets Mode to None, which is how SaveTest knows to skip the DMT
                    // import, and clears the shown source.
                    this.ImportDmtOption.Source = null;
                    this.ImportDmtOption.Mode = ImportMode.None;
                    this.ImportDmtSource = this.ImportDmtOption.Source;
                }
            }
        }

        /// <summary>
        /// Save Dmt Data to file
        /// </summary>
        /// <param name="measureImport">Import options.</param>
        private void ImportDmt(MeasureImport measureImport)
        {
            // Loads the DMT data by mode and writes it to the test folder only when it has at
            // least one entry; otherwise nothing changes. It also turns DMT on and, if the test
            // has no calibration yet, stores one entry dated to the test date with the loaded
            // DeltaA and DeltaB, then saves the Test. Mode None matches no case and leaves dmt
            // null.
            string sitePath = Path.Combine(ReportDataSource.SiteFolder, Test.FolderName);
            Dmt dmt = null;
            switch (measureImport.Mode)
            {
                case ImportMode.NewTest:
                    dmt = ReportDataSource.LoadDmt(measureImport.Source);
                    break;

                case ImportMode.NewFile:
                    dmt = ReportDataSource.LoadDmtFile(measureImport.Source);
                    break;

                case ImportMode.OldTest:
                    // OldTest passes no Test, so only the measurements are read here, not the
                    // header.
                    dmt = LegacyMethods.LoadLegacyDmt(measureImport.Source, null);
                    break;

                case ImportMode.OldFile:
                    Test legacyTest = new Test();
                    dmt = LegacyMethods.LoadLegacyDmtFile(measureImport.Source, legacyTest);
                    break;
            }

            if (dmt != null && dmt.DmtList.Count > 0)
            {
                ReportDataSource.SaveElabDmt(dmt, sitePath);
                if (Test.IsDmtActive == 0)
                {
                    Test.IsDmtActive = 1;
                }

                if (!Test.HasCalibration)
                {
                    // A missing delta is stored as 0; e.g. DeltaA 0.15 with no DeltaB gives an
                    // entry with DeltaA 0.15 and DeltaB 0.
                    var cal = new CalibrazioneDmt
                    {
                        Calibrazioni = new List<CalibrazioneDmtItem>
                        {
                            new CalibrazioneDmtItem { Date = test.Date, DeltaA = dmt.DeltaA ?? 0, DeltaB = dmt.DeltaB ?? 0 }
                        }
                    };

                    ReportDataSource.SaveDmtCalibration(cal, sitePath);
                    Test.HasCalibration = true;
                    ReportDataSource.SaveTest(Test);
                }
            }
        }
        #endregion

        #region SetImportVsCommand
        /// <summary>
        /// Gets the SetImportVsCommand.
        /// </summary>
        public RelayCommand SetImportVsCommand
        {
            get
            {
                return this.setImportVsCommand
                    ?? (this.setImportVsCommand = new RelayCommand(
                                          this.SetImportVs));
            }
        }
        /// <summary>
        /// Same flow as SetImportDmt for S-wave data: confirm an overwrite only when the stored
        /// test already has VS data, record source and mode, and switch VS to value 1 when it was
        /// off.
        /// </summary>
        private void SetImportVs()
        {
            const string WAVE_TYPE = "S";
            string sitePath = Test == null || string.IsNullOrEmpty(Test.FolderName) ? null : Path.Combine(ReportDataSource.SiteFolder, Test.FolderName);
            if (string.IsNullOrEmpty(sitePath) || !ReportDataSource.VxExists(sitePath, WAVE_TYPE) || MessageBox.Show(Properties.Testi.OverwriteVs, Properties.Testi.Import, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                ImportViewModel vm = new ImportViewModel
                {
                    Title = Properties.Testi.ImportVs,
                    Import1 = new ImportOption { Desc = Properties.Testi.ImportVs1, IsValidSelection = p => ReportDataSource.IsTestFolder(p) },
                    Import2 = new ImportOption { Desc = Properties.Testi.ImportVs2, IsValidSelection = p => ReportDataSource.IsVxFolder(p) },
                    Import3 = new ImportOption { Desc = Properties.Testi.ImportVs3, IsValidSelection = p => LegacyMethods.IsVertFolder(p) },
                    Import4 = new ImportOption { Desc = Properties.Testi.ImportVs4, IsValidSelection = p => LegacyMethods.IsVxFolder(p) }
                };

                ImportView dialog = new ImportView(vm);
                bool? rs = dialog.ShowDialog();
                if (rs == true)
                {
                    this.ImportVsOption.Source = vm.ImportFullPath;
                    this.ImportVsOption.Mode = vm.Mode;
                    this.ImportVsSource = this.ImportVsOption.Source.Length < 50 ? this.ImportVsOption.Source : "..." + this.ImportVsOption.Source.Substring(this.ImportVsOption.Source.Length - 48);

                    if (Test.IsVsActive == 0)
                    {
                        Test.IsVsActive = 1;
                        this.RaisePropertyChanged("Test");
                    }
                }
                else
                {
                    this.ImportVsOption.Source = null;
                    this.ImportVsOption.Mode = ImportMode.None;
                    this.ImportVsSource = this.ImportVsOption.Source;
                }
            }
        }

        /// <summary>
        /// Save Vs Data to file
        /// </summary>
        /// <param name="measureImport">Import options.</param>
        private void ImportVs(MeasureImport measureImport)
        {
            const string WAVE_TYPE = "S";
            // Any source path containing "VP" (case-sensitive, anywhere in the path) is refused
            // with a warning before anything in the test folder is touched.
            if (measureImport.Source.Contains("VP"))
            {
                this.MainViewModel.DialogBox(Properties.Testi.InvalidData, Properties.Testi.Import, MessageBoxImage.Warning);
                return;
            }

            List<SeismicData> vxAcquire = new List<SeismicData>();
            ListaElaborazioniTrueInterval listTI = null;
            string sitePath = Path.Combine(ReportDataSource.SiteFolder, Test.FolderName);

            switch (measureImport.Mode)
            {
                case ImportMode.None:
                    break;

                // NewTest copies from another test folder. With IsVsActive 1 the VS data is
                // cleared and replaced and the source's TI processings are copied when any exist;
                // any other value clears with the "pi" option, saves the seismograms and copies
                // the source's VS\PI.dat or, without one, builds a fresh PI.dat. Nothing changes
                // when the source has no seismograms.
                case ImportMode.NewTest:
                    vxAcquire = ReportDataSource.LoadVxAcquire(measureImport.Source, WAVE_TYPE, false);
                    if (vxAcquire != null && vxAcquire.Count > 0)
                    {
                        if (test.IsVsActive == 1)
                        {
                            ReportDataSource.ClearVx(sitePath, WAVE_TYPE);
                            ReportDataSource.SaveVxAcquire(vxAcquire, WAVE_TYPE, sitePath);

                            listTI = ReportDataSource.LoadElabTI(measureImport.Source, WAVE_TYPE);
                            if (listTI != null && listTI.Processings.Count > 0)
                            {
                                ReportDataSource.SaveElabTI(listTI, WAVE_TYPE, sitePath);
                            }
                        }
                        else
                        {
                            ReportDataSource.ClearVx(sitePath, WAVE_TYPE, "pi");
                            ReportDataSource.SaveVxAcquire(vxAcquire, WAVE_TYPE, sitePath);
                            string source = Path.Combine(measureImport.Source, "VS", "PI.dat");
                            string dest = Path.Combine(sitePath, "VS", "PI.dat");
                            if (File.Exists(source))
                            {
                                // Overwrite is allowed, so a PI.dat already in the test is
                                // replaced by the source's.
                                File.Copy(source, dest, true);
                            }
                            else
                            {
                                SetVxPI(test, "S");
                            }
                        }
                    }

                    break;

                // A plain seismogram folder carries no processing, so TI processings are rebuilt
                // by RebuildTIElab for value 1 and PI.dat is built by SetVxPI for value 2; with
                // any other IsVsActive value nothing is saved.
                case ImportMode.NewFile:
                    vxAcquire = ReportDataSource.LoadVxAcquireFolder(measureImport.Source, false);
                    if (vxAcquire != null && vxAcquire.Count > 0)
                    {
                        if (test.IsVsActive == 1)
                        {
                            ReportDataSource.ClearVx(sitePath, WAVE_TYPE, "all");
                            ReportDataSource.SaveVxAcquire(vxAcquire, WAVE_TYPE, sitePath);

                            listTI = this.RebuildTIElab(vxAcquire, WAVE_TYPE);
                            if (listTI != null && listTI.Processings.Count > 0)
                            {
                                ReportDataSource.SaveElabTI(listTI, WAVE_TYPE, sitePath);
                            }
                        }
                        else if (test.IsVsActive == 2)
                        {
                            ReportDataSource.ClearVx(sitePath, WAVE_TYPE, "all");
                            ReportDataSource.SaveVxAcquire(vxAcquire, WAVE_TYPE, sitePath);
                            SetVxPI(test, "S");
                        }
                    }

                    break;

                // OldTest leaves the work to the legacy loader, first switching VS to true
                // interval (1) when it held any other value.
                case ImportMode.OldTest:
                    if (test.IsVsActive == 1)
                    {
                        LegacyMethods.LoadLegacyVsData(measureImport.Source, sitePath, -1);
                    }
                    else
                    {
                        test.IsVsActive = 1;
                        LegacyMethods.LoadLegacyVsData(measureImport.Source, sitePath, -1);
                    }

                    break;

                // OldFile reads a legacy seismogram folder; the site data is cleared and replaced
                // only when seismograms were found, then TI is rebuilt for value 1 or PI.dat built
                // for any other value.
                case ImportMode.OldFile:
                    vxAcquire = LegacyMethods.LoadLegacyVxFolder(measureImport.Source);
                    if (test.IsVsActive == 1)
                    {
                        if (vxAcquire != null && vxAcquire.Count > 0)
                        {
                            ReportDataSource.ClearVx(sitePath, WAVE_TYPE, "all");
                            ReportDataSource.SaveVxAcquire(vxAcquire, WAVE_TYPE, sitePath);
                            listTI = this.RebuildTIElab(vxAcquire, WAVE_TYPE);
                            if (listTI != null && listTI.Processings.Count > 0)
                            {
                                ReportDataSource.SaveElabTI(listTI, WAVE_TYPE, sitePath);
                            }
                        }
                    }
                    else
                    {
                        // For a legacy file folder in pseudo interval mode, the site data is
                        // cleared and saved only when the legacy folder produced seismograms.
                        if (vxAcquire != null && vxAcquire.Count > 0)
                        {
                            ReportDataSource.ClearVx(sitePath, WAVE_TYPE, "all");
                            ReportDataSource.SaveVxAcquire(vxAcquire, WAVE_TYPE, sitePath);
                            this.SetVxPI(test, "S");
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Builds true interval processings from seismograms: each one joins the processing whose Z
        /// equals ZRef minus the tip distance for its ZTip, creating it on first use, and is
        /// evaluated with the current filter, window and rephase options. Selection is "n" for
        /// trigger type 2, "g*" for the first entry of a depth and "g" otherwise; DeltaT is null
        /// for trigger type 2. Errors are logged and the list built so far is returned.
        /// </summary>
        private ListaElaborazioniTrueInterval RebuildTIElab(List<SeismicData> vxAcquire, string waveType)
        {
            ListaElaborazioniTrueInterval tilist = new ListaElaborazioniTrueInterval();
            try
            {
                Log.Wl("TestViewModel.RebuildTIElab() --> Inizio");
                // "S" selects the VS options; any other wave type uses the VP options.
                SismogrammaOptions vOptions = waveType == "S" ? ReportDataSource.CurrentOptions.VsOptions : ReportDataSource.CurrentOptions.VpOptions;
                FilterTI filter = new FilterTI { Code = vOptions.TrueIntervalOptions.Filter.Code, P1 = vOptions.TrueIntervalOptions.Filter.P1, P2 = vOptions.TrueIntervalOptions.Filter.P2 };
                WindowTI window = new WindowTI { Code = vOptions.TrueIntervalOptions.Window.Code, P1 = vOptions.TrueIntervalOptions.Window.P1, P2 = vOptions.TrueIntervalOptions.Window.P2 };
                RephaseTI rephase = new RephaseTI { Code = vOptions.TrueIntervalOptions.Rephase.Code, P1 = vOptions.TrueIntervalOptions.Rephase.P1 };
                foreach (SeismicData sismogramma in vxAcquire)
                {
                    double offset = ReportDataSource.CurrentOptions.TipDistance(sismogramma.ZTip);

                    // Depths are matched by exact double equality. Example: ZRef 3.0 with tip
                    // offset 0.2 gives Z 2.8; seismograms there with triggers 1, 1, 2 in that
                    // order get "g*", "g", "n", while the order 2, 1 gives "n", "g" because an
                    // entry was already added.
                    ElaborazioneTrueInterval tielab = tilist.Processings.FirstOrDefault(x => x.Z == sismogramma.ZRef - offset);
                    if (tielab == null)
                    {
                        tielab = new ElaborazioneTrueInterval { Z = sismogramma.ZRef - offset };
                        tilist.Processings.Add(tielab);
                    }

                    // The filter, window and rephase objects are shared by every seismogram, so
                    // each stored entry takes a Copy of ElabParams to keep its own values.
                    sismogramma.ElabParams.Filter = filter;
                    sismogramma.ElabParams.Window = window;
                    sismogramma.ElabParams.Rephase = rephase;
                    // Evaluation runs in this order: prepare the data, compute means and voltage,
                    // then EvalV, after which DeltaS and DeltaT are read.
                    sismogramma.PrepareElabData();
                    sismogramma.CalcMeansAndVoltage();
                    sismogramma.EvalV();
                    SismogrammaTrueInterval tisismo = new SismogrammaTrueInterval
                    {
                        FileNumber = sismogramma.ID,
                        Selection = sismogramma.TriggerType == 2 ? "n" : tielab.Sismogrammi.Count == 0 ? "g*" : "g",
                        DeltaS = sismogramma.DeltaS,
                        DeltaT = sismogramma.TriggerType == 2 ? (double?)null : sismogramma.DeltaT,
                        ElabParams = sismogramma.ElabParams.Copy()
                    };
                    tielab.Sismogrammi.Add(tisismo);
                }

                Log.Wl("TestViewModel.RebuildTIElab() --> Fine");
            }
            catch (Exception ex)
            {
                Log.Wl("TestViewModel.RebuildTIElab()", ex); /* Log and keep silent */
            }

            return tilist;
        }
        #endregion

        #region SetImportVpCommand
        /// <summary>
        /// Gets the SetImportVpCommand.
        /// </summary>
        public RelayCommand SetImportVpCommand
        {
            get
            {
                return this.setImportVpCommand
                    ?? (this.setImportVpCommand = new RelayCommand(
                                          this.SetImportVp));
            }
        }
        /// <summary>
        /// Like SetImportVs for P-wave data, but the legacy test-folder choice is hidden and
        /// IntervalType is set from Test.IsVpActive so ImportVp knows whether to build TI or PI
        /// data.
        /// </summary>
        private void SetImportVp()
        {
            const string WAVE_TYPE = "P";
            string sitePath = Test == null || string.IsNullOrEmpty(Test.FolderName) ? null : Path.Combine(ReportDataSource.SiteFolder, Test.FolderName);
            if (string.IsNullOrEmpty(sitePath) || !ReportDataSource.VxExists(sitePath, WAVE_TYPE) || MessageBox.Show(Properties.Testi.OverwriteVp, Properties.Testi.Import, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                ImportViewModel vm = new ImportViewModel
                {
                    Title = Properties.Testi.ImportVp,
                    Import1 = new ImportOption { Desc = Properties.Testi.ImportVp1, IsValidSelection = p => ReportDataSource.IsTestFolder(p) },
                    Import2 = new ImportOption { Desc = Properties.Testi.ImportVp2, IsValidSelection = p => ReportDataSource.IsVxFolder(p) },
                    Import3 = new ImportOption { Desc = Properties.Testi.ImportVp3, IsVisible = false },
                    Import4 = new ImportOption { Desc = Properties.Testi.ImportVp4, IsValidSelection = p => LegacyMethods.IsVxFolder(p) }
                };
                
                ImportView dialog = new ImportView(vm);
                // The interval type that drives ImportVp is taken from Test.IsVpActive before the
                // dialog opens, and again when a confirmed dialog switches VP on.
                this.IntervalType = this.Test.IsVpActive;
                bool? rs = dialog.ShowDialog();
                if (rs == true)
                {
                    this.ImportVpOption.Source = vm.ImportFullPath;
                    this.ImportVpOption.Mode = vm.Mode;
                    this.ImportVpSource = this.ImportVpOption.Source.Length < 50 ? this.ImportVpOption.Source : "..." + this.ImportVpOption.Source.Substring(this.ImportVpOption.Source.Length - 48);
                    if (Test.IsVpActive == 0)
                    {
                        Test.IsVpActive = 1;
                        // A confirmed import with VP off switches it to true interval and updates
                        // IntervalType to match, so ImportVp builds TI data.
                        this.IntervalType = this.Test.IsVpActive;
                        this.RaisePropertyChanged("Test");
                    }
                }
                else
                {
                    this.ImportVpOption.Source = null;
                    this.ImportVpOption.Mode = ImportMode.None;
                    this.ImportVpSource = this.ImportVpOption.Source;
                }
            }
        }

        /// <summary>
        /// Save Vp Data to file
        /// </summary>
        /// <param name="measureImport">Import options.</param>
        private void ImportVp(MeasureImport measureImport)
        {
            // Imports VP seismograms into the test folder by mode, then builds TI or PI data
            // according to IntervalType. Any exception is logged and swallowed, so SaveTest goes
            // on to its second save.
            try
            {
                const string WAVE_TYPE = "P";
                List<SeismicData> vxAcquire = new List<SeismicData>();
                ListaElaborazioniTrueInterval listTI = null;
                string sitePath = Path.Combine(ReportDataSource.SiteFolder, Test.FolderName);

                Log.Wl("TestViewModel.ImportVp() --> Inizio - importazione Vp", null, false, false);
                switch (measureImport.Mode)
                {
                    case ImportMode.None:
                        break;

                    // NewTest: the site's VP data is cleared first; with IntervalType 1 the
                    // seismograms and the source's TI processings are saved, with 2 the
                    // seismograms are saved and PI.dat is taken from the source or built.
                    case ImportMode.NewTest:
                        Log.Wl("TestViewModel.ImportVp() --> Import mode: NewTest", null, false, false);
                        vxAcquire = ReportDataSource.LoadVxAcquire(measureImport.Source, WAVE_TYPE, false);
                        if (vxAcquire != null && vxAcquire.Count > 0)
                        {
                            ReportDataSource.ClearVx(sitePath, WAVE_TYPE);
                            if (this.IntervalType == 1)
                            {
                                ReportDataSource.SaveVxAcquire(vxAcquire, WAVE_TYPE, sitePath);
                                listTI = ReportDataSource.LoadElabTI(measureImport.Source, WAVE_TYPE);
                                if (listTI != null && listTI.Processings.Count > 0)
                                {
                                    ReportDataSource.SaveVxAcquire(vxAcquire, WAVE_TYPE, sitePath);
                                    ReportDataSource.SaveElabTI(listTI, WAVE_TYPE, sitePath);
                                }
                            }
                            else if (this.IntervalType == 2)
                            {
                                ReportDataSource.SaveVxAcquire(vxAcquire, WAVE_TYPE, sitePath);
                                this.ElabPIFromNewTest(vxAcquire, WAVE_TYPE, measureImport.Source, sitePath);
                            }
                        }

                        Log.Wl("TestViewModel.ImportVp() --> FINE");
                        break;

                    // NewFile: seismograms are saved, then TI is rebuilt from them for
                    // IntervalType 1 or PI.dat built for 2.
                    case ImportMode.NewFile:
                        Log.Wl("TestViewModel.ImportVp() --> Import mode: New File", null, false, false);
                        vxAcquire = ReportDataSource.LoadVxAcquireFolder(measureImport.Source, false);
                        if (vxAcquire != null && vxAcquire.Count > 0)
                        {
                            ReportDataSource.ClearVx(sitePath, WAVE_TYPE);
                            ReportDataSource.SaveVxAcquire(vxAcquire, WAVE_TYPE, sitePath);
                            if (this.IntervalType == 1)
                            {
                                listTI = this.RebuildTIElab(vxAcquire, WAVE_TYPE);
                                if (listTI != null && listTI.Processings.Count > 0)
                                {
                                    ReportDataSource.SaveElabTI(listTI, WAVE_TYPE, sitePath);
                                }
                            }
                            else if (this.IntervalType == 2)
                            {
                                ReportDataSource.SaveVxAcquire(vxAcquire, WAVE_TYPE, sitePath);
                                this.ElabPIFromNewTest(vxAcquire, WAVE_TYPE, measureImport.Source, sitePath);
                            }
                        }

                        break;

                    // OldTest hands everything to the legacy loader; IntervalType plays no part.
                    case ImportMode.OldTest:
                        Log.Wl("TestViewModel.ImportVp() --> Import mode: Old Test", null, false, false);
                        LegacyMethods.LoadLegacyVpData(measureImport.Source, sitePath);
                        break;

                    // OldFile: for IntervalType 2 the legacy PISISM file beside the source folder
                    // is parsed by ElabPI, which checks selections against the imported
                    // seismograms.
                    case ImportMode.OldFile:
                        Log.Wl("TestViewModel.ImportVp() --> Import mode: Old File", null, false, false);
                        vxAcquire = LegacyMethods.LoadLegacyVxFolder(measureImport.Source);
                        if (vxAcquire != null && vxAcquire.Count > 0)
                        {
                            ReportDataSource.ClearVx(sitePath, WAVE_TYPE, "all");
                            if (this.IntervalType == 1)
                            {
                                ReportDataSource.SaveVxAcquire(vxAcquire, WAVE_TYPE, sitePath);
                                listTI = this.RebuildTIElab(vxAcquire, WAVE_TYPE);
                                if (listTI != null && listTI.Processings.Count > 0)
                                {
                                    ReportDataSource.SaveElabTI(listTI, WAVE_TYPE, sitePath);
                                }
                            }
                            else if (this.IntervalType == 2)
                            {
                                ReportDataSource.SaveVxAcquire(vxAcquire, WAVE_TYPE, sitePath);
                                this.ElabPI(WAVE_TYPE, measureImport.Source, sitePath, vxAcquire);
                            }
                        }

                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Wl("TestViewModel.ImportVp()", ex, true);
            }
        }
        #endregion

        #region ElabPIFromNewTest
        /// <summary>
        /// Gives the test a PI.dat after a VP import. If the source has PI.dat at its root or in
        /// its VP subfolder, the first found is copied in and rebuilt by ElabPINew with rewriting
        /// on, keeping time markers and filters where depths match. Otherwise a new file is built
        /// from the test's stored seismograms with filter code 6, cut frequency 0 and filtering
        /// off, one Zdata per ZRef and tip DeltaZ pair.
        /// </summary>
        private void ElabPIFromNewTest(List<SeismicData> vxAcquire, string waveType, string source, string saveFolder, List<SeismicData> esclusi = null)
        {
            // A PI.dat found in the source folder, or in its VP subfolder, is copied over and then
            // rebuilt with rewriting enabled, so the copy is merged and reordered rather than kept
            // verbatim.
            string piFile = Path.Combine(source, "PI.dat");
            if (!File.Exists(piFile))
            {
                piFile = Path.Combine(source, "VP", "PI.dat");
            }
            // dest and the later saveFile name the same file when saveFolder is SiteFolder
            // combined with the test folder, which is how ImportVp passes it.
            string dest = Path.Combine(saveFolder, "VP", "PI.dat");
            if (File.Exists(piFile))
            {
                File.Copy(piFile, dest, true);
                ElabPINew(dest, waveType, true);
                return;
            }
            
            string siteFolder = ReportDataSource.SiteFolder;
            string testFolder = test.FolderName;
            string strOnda = "VP";
            string waveOnda = "P";
            string saveFile = Path.Combine(siteFolder, testFolder, strOnda) + "\\PI.dat";
            
            List<PseudoIntervalProcessing> pilist1 = new List<PseudoIntervalProcessing>();
            PseudoIntervalProcessing pi11 = new PseudoIntervalProcessing
            {
                Sensor = 1,
                PIFilter = new PIFilter
                {
                    FilterCode = 6,
                    CutFrequency = 0,
                    Enabled = false
                },
                ListZData = new List<Zdata>()
            };

            PseudoIntervalProcessing pi12 = new PseudoIntervalProcessing
            {
                Sensor = 2,
                PIFilter = new PIFilter
                {
                    FilterCode = 6,
                    CutFrequency = 0,
                    Enabled = false
                },
                ListZData = new List<Zdata>()
            };

            List<SeismicData> sismos = ReportDataSource.LoadVxAcquire(Path.Combine(siteFolder, testFolder), waveOnda, false);
            // Sorting by ZRef, then ID, then spacing makes zSismos[0] the lowest-ID seismogram of
            // each group, whose sensor depths label both Zdata.
            sismos = sismos.OrderBy(x => x.ZRef).ThenBy(x => x.ID).ThenBy(x => x.Sensors[1].ZSensor - x.Sensors[0].ZSensor).ToList();
            // Grouping also by the tip's DeltaZ splits one ZRef measured with different tip
            // offsets into separate entries. Example: ZRef 4.0 with DeltaZ 0.5 and 0.7 gives two
            // Zdata per sensor at that ZRef.
            foreach (var item in sismos.GroupBy(x => new { ZRef = x.ZRef, DeltaZ = x.Tip.DeltaZ }).ToList())
            {
                double zref = item.Key.ZRef;
                double deltaZ = item.Key.DeltaZ;
                List<SeismicData> zSismos = sismos.FindAll(x => x.ZRef == zref && x.Tip.DeltaZ == deltaZ);
                if (zSismos != null)
                {
                    List<SeismicData> selected = new List<SeismicData>(zSismos);
                    selected.RemoveAll(x => x.TriggerType != 1);
                    // Reference settings come from the largest group of trigger-1 seismograms with
                    // identical settings, chosen as in SetVxPI.
                    List<GruppoSismogrammi> gruppiZSismogrammi = selected.GroupBy(c => new { c.ZRef, c.SampleTime, c.Samples, c.TriggerType, Delay = c.ExternalTrigger.Delay, c.DistHammer })
                        .Select(zss => new GruppoSismogrammi { ZRef = zss.Key.ZRef, Samples = zss.Key.Samples, SampleTime = zss.Key.SampleTime, Trigger = zss.Key.TriggerType, TimeShift = zss.Key.Delay, HammerDistance = zss.Key.DistHammer, Sismos = zss.ToList() }).ToList();

                    if (gruppiZSismogrammi.Count > 0)
                    {
                        int sampleCountMax = gruppiZSismogrammi.Max(x => x.Sismos.Count);
                        GruppoSismogrammi sismGruppo = gruppiZSismogrammi.FirstOrDefault(x => x.Sismos.Count == sampleCountMax);
                        int? refSampleTime = sismGruppo.SampleTime;
                        double? refSample = sismGruppo.Samples;
                        double refDist = sismGruppo.HammerDistance;
                        int refCnt = 0;
                        if (sismGruppo.Sismos[0].TriggerType == 1)
                        {
                            refCnt = sismGruppo.Sismos[0].ExternalTrigger.Delay;
                        }

                        Zdata zd1 = new Zdata
                        {
                            Zsensor = zSismos[0].Sensors[0].ZSensor,
                            Status = 0,
                            TimeMarker = 0,
                            HammerDistance = sismos[0].DistHammer,
                            SeismList = new List<SeismFile>()
                        };

                        Zdata zd2 = new Zdata
                        {
                            Zsensor = zSismos[0].Sensors[1].ZSensor,
                            Status = 0,
                            TimeMarker = 0,
                            HammerDistance = sismos[0].DistHammer,
                            SeismList = new List<SeismFile>()
                        };


                        // Unlike SetVxPI there is no spacing filter: every seismogram of the group
                        // is listed, selected only when it has trigger type 1 and matches the
                        // reference settings.
                        foreach (SeismicData sis in zSismos)
                        {
                            SeismFile sfile;
                            if (sis.TriggerType == 1)
                            {
                                if (sis.Samples == refSample && sis.SampleTime == refSampleTime && sis.TriggerType == 1 && sis.DistHammer == refDist && sis.ExternalTrigger.Delay == refCnt)
                                {
                                    sfile = new SeismFile { IdFile = sis.ID, Select = true, Selectable = true };
                                }
                                else
                                {
                                    sfile = new SeismFile { IdFile = sis.ID, Select = false, Selectable = false };
                                }

                                zd1.SeismList.Add(sfile);
                                zd2.SeismList.Add(sfile);
                            }
                            else
                            {
                                sfile = new SeismFile { IdFile = sis.ID, Select = false, Selectable = false };
                                zd1.SeismList.Add(sfile);
                                zd2.SeismList.Add(sfile);
                            }
                        }

                        pi11.ListZData.Add(zd1);
                        pi12.ListZData.Add(zd2);
                    }
                    else
                    {
                        Zdata zd1 = new Zdata
                        {
                            Zsensor = zSismos[0].Sensors[0].ZSensor,
                            Status = 0,
                            TimeMarker = 0,
                            HammerDistance = sismos[0].DistHammer,
                            SeismList = new List<SeismFile>()
                        };

                        Zdata zd2 = new Zdata
                        {
                            Zsensor = zSismos[0].Sensors[1].ZSensor,
                            Status = 0,
                            TimeMarker = 0,
                            HammerDistance = sismos[0].DistHammer,
                            SeismList = new List<SeismFile>()
                        };

                        foreach (SeismicData sis in zSismos)
                        {
                            SeismFile sfile = new SeismFile { IdFile = sis.ID, Select = false, Selectable = false };
                            zd1.SeismList.Add(sfile);
                            zd2.SeismList.Add(sfile);
                        }

                        pi11.ListZData.Add(zd1);
                        pi12.ListZData.Add(zd2);
                    }
                }
            }

            pilist1.Add(pi11);
            pilist1.Add(pi12);
            XmlSerializer mySerializer = new XmlSerializer(typeof(List<PseudoIntervalProcessing>));
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            ns.Add(string.Empty, string.Empty);
            try
            {
                // Any existing file is overwritten; IO and serialization errors are logged, others
                // propagate to ImportVp's handler.
                using (StreamWriter file = new StreamWriter(saveFile, false))
                {
                    mySerializer.Serialize(file, pilist1, ns);
                }
            }
            catch (IOException iex)
            {
                Log.WriteLog("***", "TestViewModel.SetVsPI()", "Errore in scrivere PI.dat - " + iex.ToString());
            }
            catch (InvalidOperationException iioex)
            {
                Log.WriteLog("***", "TestViewModel.SetVsPI()", "Errore in scrivere PI.dat - " + iioex.ToString());
            }
        }
        #endregion

        #region ElabPI
        public void ElabPI(string onda, string importFolder, string saveFolder, List<SeismicData> vxAcquire)
        {
            Log.WriteLog("***", "TestViewModel.ElabPI()", "------ INIZIO ELABORAZIONE FILE PI.DAT ------");
            Log.W("*** ------ INIZIO ELABORAZIONE FILE PI.DAT per i dati importati ------");
            DirectoryInfo dirInfo = Directory.GetParent(importFolder);
            try
            {
                // Example: importFolder C:\old\A_12\VP has parent A_12, so the file read is
                // C:\old\A_12\VP_PISISM_12.dat. A parent name without '_' makes folderName[1]
                // throw, which is not an IOException and so reaches ImportVp's handler.
                string[] folderName = dirInfo.Name.Split('_');
                string fileNameDati = "VP" + "_" + "PISISM" + "_" + folderName[1] + ".dat";
                string legacyVpDir = dirInfo.FullName;
                string legacyVpFile = Path.Combine(legacyVpDir, fileNameDati);
                Log.W("Path in lettura: " + legacyVpFile);
                // A missing or unreadable file raises an IOException, handled at the end by
                // building PI.dat from the stored seismograms instead.
                string[] lines = File.ReadAllLines(legacyVpFile).ToArray();
                Log.W("Numero di righe: " + lines.Length);
                List<PseudoIntervalProcessing> pilist = new List<PseudoIntervalProcessing>();
                PseudoIntervalProcessing pi1 = new PseudoIntervalProcessing();
                pi1.ListZData = new List<Zdata>();
                pi1.Sensor = 1;
                string[] split = lines[1].Split('=');
                Log.W("riga: " + lines[1]);
                pi1.Tmin = double.Parse(split[1].Trim(), CultureInfo.InvariantCulture);
                split = lines[2].Split('=');
                pi1.Tmax =  double.Parse(split[1].Trim(), CultureInfo.InvariantCulture);
                split = lines[3].Split('=');
                pi1.ScaleSensor =  double.Parse(split[1].Trim(), CultureInfo.InvariantCulture);
                PIFilter filter1 = new PIFilter();
                split = lines[4].Split('=');
                filter1.FilterCode = int.Parse(split[1].Trim(), CultureInfo.InvariantCulture);
                split = lines[5].Split('=');
                // The cut frequency is parsed as an integer, so the file must hold e.g. "25"
                // rather than "25.0"; filtering is then enabled for this sensor.
                filter1.CutFrequency = int.Parse(split[1].Trim(), CultureInfo.InvariantCulture);
                pi1.PIFilter = filter1;
                pi1.PIFilter.Enabled = true;
                // The JSON object is only formatted into the log; it is not stored anywhere.
                JObject o = new JObject();
                o.Add("Tmin", pi1.Tmin);
                o.Add("Tmax", pi1.Tmax);
                o.Add("ScaleSensor", pi1.ScaleSensor);
                o.Add("FilterCode", pi1.PIFilter.FilterCode);
                o.Add("FilterFreq", pi1.PIFilter.CutFrequency);
                string txt = o.ToString();
                Log.W("Parametrin Sens 1: " + txt);
                int num = 6;
                while (num < lines.Length && !string.IsNullOrEmpty(lines[num].Trim()))
                {
                    string[] split2 = lines[num].Split(':');
                    if (split2.Length != 0)
                    {
                        Zdata zd1 = new Zdata();
                        zd1.Zsensor = double.Parse(split2[0], CultureInfo.InvariantCulture);
                        zd1.HammerDistance = double.Parse(split2[2], CultureInfo.InvariantCulture);
                        zd1.TimeMarker = double.Parse(split2[1], CultureInfo.InvariantCulture);
                        zd1.SeismList = new List<SeismFile>();
                        string[] array = split2[3].Split(',');
                        for (int i = 0; i < array.Length; i++)
                        {
                            string item = array[i];
                            // Empty items, such as the one after a trailing comma, are skipped.
                            if (!string.IsNullOrEmpty(item))
                            {
                                SeismFile seismFile = new SeismFile
                                {
                                    Select = true,
                                    IdFile = int.Parse(item)
                                };
                                // A selected ID missing from the imported seismograms becomes
                                // unselectable. Otherwise the found record decides selectability:
                                // anything other than trigger type 1 becomes unselectable.
                                SeismicData data = vxAcquire.Find(x => x.ID == int.Parse(item));
                                if (data == null || data.TriggerType != 1)
                                {
                                    seismFile.Selectable = false;
                                }
                                zd1.SeismList.Add(seismFile);
                            }
                        }

                        // Unselected ids are added with Select false and are not checked against
                        // the imported seismograms.
                        string[] array2 = split2[4].Split(',');
                        foreach (string item2 in array2)
                        {
                            if (!string.IsNullOrEmpty(item2))
                            {
                                SeismFile seismFile2 = new SeismFile
                                {
                                    Select = false,
                                    IdFile = int.Parse(item2)
                                };
                                zd1.SeismList.Add(seismFile2);
                            }
                        }

                        // A depth line with no ids at all is left out of the processing.
                        if (zd1.SeismList.Count > 0)
                        {
                            pi1.ListZData.Add(zd1);
                        }

                        JObject o1 = new JObject();
                        o1.Add("Zsensor", zd1.Zsensor);
                        o1.Add("TimeMarker", zd1.TimeMarker);
                        o1.Add("HammerDistance" , zd1.HammerDistance);
                        var txt1 = o1.ToString();
                        Log.W("Zdata Sens 1: " + txt1);
                    }

                    num++;
                }

                pilist.Add(pi1);
                // After the blank line that ends sensor 1, num is advanced twice, so the line
                // right after the blank line is skipped and sensor 2's Tmin is read from the one
                // after it.
                num++;
                PseudoIntervalProcessing pi2 = new PseudoIntervalProcessing();
                pi2.ListZData = new List<Zdata>();
                pi2.Sensor = 2;
                num++;
                split = lines[num].Split('=');
                // Sensor 2 parameters are parsed in the same way as sensor 1, with the invariant
                // culture.
                pi2.Tmin = double.Parse(split[1].Trim(), CultureInfo.InvariantCulture);
                num++;
                split = lines[num].Split('=');
                pi2.Tmax = double.Parse(split[1].Trim(), CultureInfo.InvariantCulture);
                num++;
                split = lines[num].Split('=');
                pi2.ScaleSensor = double.Parse(split[1].Trim(), CultureInfo.InvariantCulture);
                PIFilter filter2 = new PIFilter();
                num++;
                split = lines[num].Split('=');
                filter2.FilterCode = int.Parse(split[1].Trim(), CultureInfo.InvariantCulture);
                num++;
                split = lines[num].Split('=');
                filter2.CutFrequency = int.Parse(split[1].Trim(), CultureInfo.InvariantCulture);
                pi2.PIFilter = filter2;
                pi2.PIFilter.Enabled = true;
                num++;
                JObject o2 = new JObject();
                o2.Add("Tmin", pi2.Tmin);
                o2.Add("Tmax", pi2.Tmax);
                o2.Add("ScaleSensor", pi2.ScaleSensor);
                o2.Add("FilterCode", pi2.PIFilter.FilterCode);
                o2.Add("FilterFreq", pi2.PIFilter.CutFrequency);
                txt = o2.ToString();
                Log.W("Parametrin Sens 2: " + txt);
                while (num < lines.Length && !string.IsNullOrEmpty(lines[num].Trim()))
                {
                    string[] split3 = lines[num].Split(':');
                    if (split3.Length != 0)
                    {
                        Zdata zd2 = new Zdata();
                        zd2.Zsensor = double.Parse(split3[0], CultureInfo.InvariantCulture);
                        zd2.HammerDistance = double.Parse(split3[2], CultureInfo.InvariantCulture);
                        zd2.TimeMarker = double.Parse(split3[1], CultureInfo.InvariantCulture);
                        zd2.SeismList = new List<SeismFile>();
                        // For sensor 2 the selected ids are not checked against vxAcquire, so
                        // Selectable is not set here, unlike for sensor 1.
                        string[] array3 = split3[3].Split(',');
                        foreach (string item3 in array3)
                        {
                            if (!string.IsNullOrEmpty(item3))
                            {
                                SeismFile seismFile3 = new SeismFile
                                {
                                    Select = true,
                                    IdFile = int.Parse(item3)
                                };
                                zd2.SeismList.Add(seismFile3);
                            }
                        }

                        string[] array4 = split3[4].Split(',');
                        foreach (string item4 in array4)
                        {
                            if (!string.IsNullOrEmpty(item4))
                            {
                                SeismFile seismFile4 = new SeismFile
                                {
                                    Select = false,
                                    IdFile = int.Parse(item4)
                                };
                                zd2.SeismList.Add(seismFile4);
                            }
                        }

                        if (zd2.SeismList.Count > 0)
                        {
                            pi2.ListZData.Add(zd2);
                        }

                        JObject o3 = new JObject();
                        o3.Add("Zsensor", zd2.Zsensor);
                        o3.Add("TimeMarker", zd2.TimeMarker);
                        o3.Add("HammerDistance", zd2.HammerDistance);
                        var txt3 = o3.ToString();
                        Log.W("Zdata Sens 2: " + txt3);
                    }

                    num++;
                }

                pilist.Add(pi2);
                XmlSerializer mySerializer = new XmlSerializer(typeof(List<PseudoIntervalProcessing>));
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                ns.Add(string.Empty, string.Empty);
                // Formatting the constant "PI.dat" yields the same text, so the target is
                // saveFolder\VP\PI.dat; write errors are logged and shown to the user.
                string savingFile = Path.Combine(saveFolder, "VP", string.Format(Constants.CultureIT, "PI.dat"));
                Log.W("Path in scrittura: " + savingFile);
                try
                {
                    using (StreamWriter file = new StreamWriter(savingFile, false))
                    {
                        mySerializer.Serialize(file, pilist, ns);
                    }
                }
                catch (IOException iex)
                {
                    Log.WriteLog("***", "TestViewModel.ElabPI()", "Errore in scrivere PI.dat - " + iex.ToString());
                    Log.W("*** TestViewModel.ElabPI() Errore IO di scrittura in PI.dat - " + iex.ToString());
                    MessageBox.Show("Failed to import P-wave data", "Import Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                catch (InvalidOperationException iioex)
                {
                    Log.WriteLog("***", "TestViewModel.ElabPI()", "Errore in scrivere PI.dat - " + iioex.ToString());
                    Log.W("*** TestViewModel.ElabPI() Errore di scrittura Invalid Operation  in PI.dat - " + iioex.ToString());
                    MessageBox.Show("Failed to import P-wave data", "Import Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (IOException ex)
            {
                // Reading the legacy file failed, so PI.dat is built from the stored seismograms
                // without replacing an existing one; parse errors of other kinds are not caught
                // here.
                Log.WriteLog("***", "TestViewModel.ElabPI()", "Errore di lettura file pseudo interval da importare - " + ex.Message);
                Log.W("Errore di lettura file PI importato da DMT Elab - " + ex.Message);
                this.ElabPINew(saveFolder, onda);
            }

            Log.WriteLog("***", "TestViewModel.ElabPI()", "------ FINE ELABORAZIONE FILE PI.DAT ------");
            Log.W("*** TestViewModel.ElabPI() FINE ELABORAZIONE FILE PI.DAT");
            // Runs after a successful parse and after the fallback alike, with rewriting on, so
            // the file is always rebuilt from the stored seismograms, keeping time markers and
            // filters from the data PseudoInterval.GetPIElab returns where sensor depths match.
            this.ElabPINew(saveFolder, onda, true);
        }

        /// <summary>
        /// Rebuilds PI.dat for wave onda from the test's stored seismograms, one Zdata per ZRef and
        /// tip DeltaZ pair, then carries over time markers and filter settings from
        /// PseudoInterval.GetPIElab at identical sensor depths. An existing file is kept unless
        /// riscrittura is true. Depths end up in ascending order in the written file, and errors
        /// while building are logged while whatever was built is still written.
        /// </summary>
        public void ElabPINew(string saveFolder, string onda, bool riscrittura = false)
        {
            Log.W(" --------------- Metodo ElabPINew() per controllo omogeneita' del PI.dat generato dai dati importati ------------------------------");
            Log.WriteLog("***", "TestViewModel.ElabPINew()", "Genero file PI.dat");
            string siteFolder = ReportDataSource.SiteFolder;
            Log.W("SiteFolder: " + siteFolder);
            string folder = "";
            string testFolder = "";
            if (this.MainViewModel == null) Log.W("MainViewModel e' null");
            List<PseudoIntervalProcessing> pi = PseudoInterval.GetPIElab(this.MainViewModel);
            if (pi.Count == 0) Log.W("pi e' null");
            // With a stored Test the folder comes from it; otherwise from saveFolder, whose last
            // segment becomes the test folder. Example: saveFolder D:\site\TEST_3\ trims to
            // D:\site\TEST_3, giving TEST_3 and folder D:\site\TEST_3\VP for onda "P".
            if (this.Test != null && this.Test.FolderName != null)
            {
                testFolder = this.Test.FolderName;
                string strOnda = "V" + onda;
                folder = Path.Combine(siteFolder, testFolder, strOnda);
                Log.W("-----> Test != null -->Folder: " + folder);
            }
            else
            {
                string strOnda = "V" + onda;
                folder = Path.Combine(saveFolder, strOnda);
                testFolder = Path.GetFileName(saveFolder.TrimEnd(Path.DirectorySeparatorChar));
                Log.W("-----> Test = null -->Folder: " + folder);
            }

            string saveFile = folder + "\\PI.dat";
            // Without rewriting, an existing PI.dat ends the method before any work is done.
            if (File.Exists(saveFile) && riscrittura == false)
            {
                Log.W(string.Format("File PI.dat esiste gia' in {0} e riscrittura disabilitata ", folder));
                return;
            }
            
            int filtCode = ReportDataSource.CurrentOptions.VpOptions.PseudoIntervalOptions.Filter.Code;
            // A missing P1 counts as cut frequency 0.
            double filtFreq = ReportDataSource.CurrentOptions.VpOptions.PseudoIntervalOptions.Filter.P1 ?? 0.0;
            PIFilter filt = new PIFilter { FilterCode = filtCode, CutFrequency = filtFreq, Enabled = false };
            List<PseudoIntervalProcessing> pilist = new List<PseudoIntervalProcessing>();
            PseudoIntervalProcessing pi1 = new PseudoIntervalProcessing { Sensor = 1, PIFilter = filt, ListZData = new List<Zdata>() };
            // pi2 gets its own PIFilter with the same starting values as `filt`, so each sensor
            // keeps its own filter settings below.
            PseudoIntervalProcessing pi2 = new PseudoIntervalProcessing { Sensor = 2, PIFilter = new PIFilter { FilterCode = filtCode, CutFrequency = filtFreq, Enabled = false }, ListZData = new List<Zdata>() };
            List<SeismicData> sismos = ReportDataSource.LoadVxAcquire(Path.Combine(siteFolder, testFolder), onda, false);
            Log.W("Numero di sismogrammi da elaborare: " + sismos.Count);
            // Same ordering as ElabPIFromNewTest, so zSismos[0] of each group is its lowest-ID
            // seismogram.
            sismos = sismos.OrderBy(x => x.ZRef).ThenBy(x => x.ID).ThenBy(x => x.Sensors[1].ZSensor - x.Sensors[0].ZSensor).ToList();
            // arr only feeds the logged count of distinct ZRef values; the loop below runs over
            // arr1, keyed by ZRef and DeltaZ.
            var arr = sismos.GroupBy(x => x.ZRef).ToList();
            var arr1 = sismos.GroupBy(x => new { ZRef = x.ZRef, DeltaZ = x.Tip.DeltaZ }).ToList();
            Log.W(" Numero di profondita' da elaborare: " + arr.Count);
            try
            {
                foreach (var item in arr1)
                {
                    double zref = item.Key.ZRef;
                    double deltaZ = item.Key.DeltaZ;
                    List<SeismicData> zSismos = sismos.FindAll(x => x.ZRef == zref && x.Tip.DeltaZ == deltaZ);
                    if (zSismos != null)
                    {
                        List<SeismicData> selected = new List<SeismicData>(zSismos);
                        selected.RemoveAll(x => x.TriggerType != 1);
                        List<GruppoSismogrammi> gruppiZSismogrammi = selected.GroupBy(c => new { c.ZRef, c.SampleTime, c.Samples, c.TriggerType, Delay = c.ExternalTrigger.Delay, c.DistHammer })
                            .Select(zss => new GruppoSismogrammi { ZRef = zss.Key.ZRef, Samples = zss.Key.Samples, SampleTime = zss.Key.SampleTime, Trigger = zss.Key.TriggerType, TimeShift = zss.Key.Delay, HammerDistance = zss.Key.DistHammer, Sismos = zss.ToList() }).ToList();

                        // Reference selection and listing follow ElabPIFromNewTest exactly, with
                        // no spacing filter.
                        if (gruppiZSismogrammi.Count > 0)
                        {
                            int sampleCountMax = gruppiZSismogrammi.Max(x => x.Sismos.Count);
                            GruppoSismogrammi sismGruppo = gruppiZSismogrammi.FirstOrDefault(x => x.Sismos.Count == sampleCountMax);
                            int? refSampleTime = sismGruppo.SampleTime;
                            double? refSample = sismGruppo.Samples;
                            double refDist = sismGruppo.HammerDistance;
                            int refCnt = 0;
                            if (sismGruppo.Sismos[0].TriggerType == 1)
                            {
                                refCnt = sismGruppo.Sismos[0].ExternalTrigger.Delay;
                            }

                            Zdata zd1 = new Zdata
                            {
                                Zsensor = zSismos[0].Sensors[0].ZSensor,
                                Status = 0,
                                TimeMarker = 0,
                                HammerDistance = sismos[0].DistHammer,
                                SeismList = new List<SeismFile>()
                            };

                            Zdata zd2 = new Zdata
                            {
                                Zsensor = zSismos[0].Sensors[1].ZSensor,
                                Status = 0,
                                TimeMarker = 0,
                                HammerDistance = sismos[0].DistHammer,
                                SeismList = new List<SeismFile>()
                            };


                            foreach (SeismicData sis in zSismos)
                            {
                                SeismFile sfile;
                                if (sis.TriggerType == 1)
                                {
                                    if (sis.Samples == refSample && sis.SampleTime == refSampleTime && sis.TriggerType == 1 && sis.DistHammer == refDist && sis.ExternalTrigger.Delay == refCnt)
                                    {
                                        sfile = new SeismFile { IdFile = sis.ID, Select = true, Selectable = true };
                                    }
                                    else
                                    {
                                        sfile = new SeismFile { IdFile = sis.ID, Select = false, Selectable = false };
                                    }

                                    zd1.SeismList.Add(sfile);
                                    zd2.SeismList.Add(sfile);
                                }
                                else
                                {
                                    sfile = new SeismFile { IdFile = sis.ID, Select = false, Selectable = false };
                                    zd1.SeismList.Add(sfile);
                                    zd2.SeismList.Add(sfile);
                                }
                            }

                            pi1.ListZData.Add(zd1);
                            pi2.ListZData.Add(zd2);
                        }
                        else
                        {
                            Zdata zd1 = new Zdata
                            {
                                Zsensor = zSismos[0].Sensors[0].ZSensor,
                                Status = 0,
                                TimeMarker = 0,
                                HammerDistance = sismos[0].DistHammer,
                                SeismList = new List<SeismFile>()
                            };

                            Zdata zd2 = new Zdata
                            {
                                Zsensor = zSismos[0].Sensors[1].ZSensor,
                                Status = 0,
                                TimeMarker = 0,
                                HammerDistance = sismos[0].DistHammer,
                                SeismList = new List<SeismFile>()
                            };

                            foreach (SeismicData sis in zSismos)
                            {
                                SeismFile sfile = new SeismFile { IdFile = sis.ID, Select = false, Selectable = false };
                                zd1.SeismList.Add(sfile);
                                zd2.SeismList.Add(sfile);
                            }

                            pi1.ListZData.Add(zd1);
                            pi2.ListZData.Add(zd2);
                        }
                    }
                }

                // Merging with the existing PI data: a depth found in pi[0] at exactly the same
                // Zsensor keeps its TimeMarker. The sensor's filter is overwritten at every depth,
                // so the last depth in list order decides: matched takes pi[0]'s code, frequency
                // and Enabled, unmatched takes the option values and keeps Enabled. Example: depth
                // 3.0 matched then 3.5 unmatched ends with the option filter but pi[0]'s Enabled.
                foreach (Zdata zdata in pi1.ListZData)
                {
                    Zdata zd = pi.Count > 0 ? pi[0].ListZData.FirstOrDefault(x => x.Zsensor == zdata.Zsensor) : null;
                    if (zd != null)
                    {
                        zdata.TimeMarker = zd.TimeMarker;
                        pi1.PIFilter.CutFrequency = pi[0].PIFilter.CutFrequency;
                        pi1.PIFilter.FilterCode = pi[0].PIFilter.FilterCode;
                        pi1.PIFilter.Enabled = pi[0].PIFilter.Enabled;                            
                    }
                    else
                    {
                        int filtCode1 = ReportDataSource.CurrentOptions.VpOptions.PseudoIntervalOptions.Filter.Code;
                        double filtFreq1 = ReportDataSource.CurrentOptions.VpOptions.PseudoIntervalOptions.Filter.P1 ?? 0.0;
                        pi1.PIFilter.CutFrequency = filtFreq1;
                        pi1.PIFilter.FilterCode = filtCode1;
                    }
                }

                // Sensor 2 merges against pi[1] in the same way.
                foreach (Zdata zdata in pi2.ListZData)
                {
                    Zdata zd = pi.Count > 0 ? pi[1].ListZData.FirstOrDefault(x => x.Zsensor == zdata.Zsensor) : null;
                    if (zd != null)
                    {
                        zdata.TimeMarker = zd.TimeMarker;
                        pi2.PIFilter.CutFrequency = pi[1].PIFilter.CutFrequency;
                        pi2.PIFilter.FilterCode = pi[1].PIFilter.FilterCode;
                        pi2.PIFilter.Enabled = pi[1].PIFilter.Enabled;
                    }
                    else
                    {
                        int filtCode1 = ReportDataSource.CurrentOptions.VpOptions.PseudoIntervalOptions.Filter.Code;
                        double filtFreq1 = ReportDataSource.CurrentOptions.VpOptions.PseudoIntervalOptions.Filter.P1 ?? 0.0;
                        pi2.PIFilter.CutFrequency = filtFreq1;
                        pi2.PIFilter.FilterCode = filtCode1;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.W("Errore in elaborazione nel metodo ElabPINew() - " + ex.Message);
                Log.W(ex.ToString());
                Log.W(ex.StackTrace);
            }

            // Sorting by Zsensor writes the depths in ascending order whatever order the grouping
            // produced.
            pi1.ListZData = pi1.ListZData.OrderBy(x => x.Zsensor).ToList();
            pi2.ListZData = pi2.ListZData.OrderBy(x => x.Zsensor).ToList();
            pilist.Add(pi1);
            pilist.Add(pi2);
            XmlSerializer mySerializer = new XmlSerializer(typeof(List<PseudoIntervalProcessing>));
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            ns.Add(string.Empty, string.Empty);
            try
            {
                // Any existing file is overwritten; errors are only logged, so callers are not
                // told that the write failed.
                using (StreamWriter file = new StreamWriter(saveFile, false))
                {
                    mySerializer.Serialize(file, pilist, ns);
                }
            }
            catch (IOException iex)
            {
                Log.WriteLog("***", "TestViewModel.ElabPINew()", "Errore nello scrivere il nuovo PI.dat - " + iex.ToString());
                Log.W("*** TestViewModel.ElabPINew() Errore IO di scrittura in PI.dat - " + iex.Message);
                Log.W(iex.ToString());
                Log.W(iex.StackTrace);
            }
            catch (InvalidOperationException iioex)
            {
                Log.WriteLog("**1", "TestViewModel.ElabPINew()", "Errore nello scrivere il nuovo PI.dat - " + iioex.ToString());
                Log.W("*** TestViewModel.ElabPINew() Errore di scrittura Invalid Operation  in PI.dat - " + iioex.Message);
                Log.W(iioex.ToString());
                Log.W(iioex.StackTrace);
            }

            Log.W("Fine metodo controllo omegenita' - salvato PI.dat");
        }
        #endregion

        #region SetImportDissCommand
        /// <summary>
        /// Gets the SetImportDissCommand.
        /// </summary>
        public RelayCommand SetImportDissCommand
        {
            get
            {
                return this.setImportDissCommand
                    ?? (this.setImportDissCommand = new RelayCommand(
                                          this.SetImportDiss));
            }
        }
        /// <summary>
        /// Same flow as the other import setters for dissipation data: confirm an overwrite when
        /// the stored test already has dissipations, record source and mode, and turn dissipation
        /// on when it was off.
        /// </summary>
        private void SetImportDiss()
        {
            string sitePath = Test == null || string.IsNullOrEmpty(Test.FolderName) ? null : Path.Combine(ReportDataSource.SiteFolder, Test.FolderName);
            if (string.IsNullOrEmpty(sitePath) || !ReportDataSource.DissExists(sitePath) || MessageBox.Show(Properties.Testi.OverwriteDiss, Properties.Testi.Import, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                ImportViewModel vm = new ImportViewModel
                {
                    Title = Properties.Testi.ImportDiss,
                    Import1 = new ImportOption { Desc = Properties.Testi.ImportDiss1, IsValidSelection = p => ReportDataSource.IsTestFolder(p) },
                    Import2 = new ImportOption { Desc = Properties.Testi.ImportDiss2, IsValidSelection = p => ReportDataSource.IsDissFolder(p) },
                    Import3 = new ImportOption { Desc = Properties.Testi.ImportDiss3, IsValidSelection = p => LegacyMethods.IsVertFolder(p) },
                    Import4 = new ImportOption { Desc = Properties.Testi.ImportDiss4, IsValidSelection = p => LegacyMethods.IsDissFolder(p) }
                };

                ImportView dialog = new ImportView(vm);
                bool? rs = dialog.ShowDialog();
                if (rs == true)
                {
                    this.ImportDissOption.Source = vm.ImportFullPath;
                    this.ImportDissOption.Mode = vm.Mode;
                    this.ImportDissSource = this.ImportDissOption.Source.Length < 50 ? this.ImportDissOption.Source : "..." + this.ImportDissOption.Source.Substring(this.ImportDissOption.Source.Length - 48);

                    if (Test.IsDissActive == 0)
                    {
                        Test.IsDissActive = 1;
                        this.RaisePropertyChanged("Test");
                    }
                }
                else
                {
                    this.ImportDissOption.Source = null;
                    this.ImportDissOption.Mode = ImportMode.None;
                    this.ImportDissSource = this.ImportDissOption.Source;
                }
            }
        }

        /// <summary>
        /// Save Diss Data to file
        /// </summary>
        /// <param name="measureImport">Import options.</param>
        private void ImportDiss(MeasureImport measureImport)
        {
            // Replaces the test's dissipations from the chosen source, then makes sure a
            // calibration exists. For new-format sources the list is read first, and only a
            // non-empty list deletes the DISS folder before each dissipation is reloaded by its ZD
            // and saved, so an empty source leaves existing data alone. Legacy sources go to the
            // legacy loaders.
            string sitePath = Path.Combine(ReportDataSource.SiteFolder, Test.FolderName);
            switch (measureImport.Mode)
            {
                case ImportMode.NewTest:
                case ImportMode.NewFile:

                    List<Dissipazione> dissList = new List<Dissipazione>();
                    if (measureImport.Mode == ImportMode.NewTest)
                    {
                        if (ReportDataSource.DissExists(measureImport.Source))
                        {
                            dissList = ReportDataSource.LoadDissipazioni(measureImport.Source);
                        }
                    }
                    else
                    {
                        if (ReportDataSource.IsDissFolder(measureImport.Source))
                        {
                            dissList = ReportDataSource.LoadFolderDissipazioni(measureImport.Source);
                        }
                    }

                    if (dissList.Count > 0)
                    {
                        string folder = Path.Combine(sitePath, "DISS");
                        if (Directory.Exists(folder))
                        {
                            Directory.Delete(folder, true);
                        }

                        foreach (Dissipazione dissipazione in dissList)
                        {
                            // Each entry is reloaded on its own by depth ZD; entries for which the
                            // loader returns null are skipped.
                            Dissipazione newDiss = measureImport.Mode == ImportMode.NewTest ? ReportDataSource.LoadDissipazione(measureImport.Source, dissipazione.ZD) : ReportDataSource.LoadDissipazioneInFolder(measureImport.Source, dissipazione.ZD);
                            if (newDiss != null)
                            {
                                ReportDataSource.SaveDissipazione(newDiss, sitePath);
                            }
                        }
                    }

                    break;

                case ImportMode.OldTest:
                case ImportMode.OldFile:

                    if (measureImport.Mode == ImportMode.OldTest)
                    {
                        LegacyMethods.LoadLegacyDiss(measureImport.Source, sitePath);
                    }
                    else
                    {
                        LegacyMethods.LoadLegacyDissFolder(measureImport.Source, sitePath);
                    }

                    break;
            }

            // Calibra
            CalibrationViewModel calViewModel = new CalibrationViewModel();
            // Runs for every mode, even when nothing was imported. Only when no calibration item
            // exists is one added, with DeltaA 0.2 and DeltaB 0.6 as the message states, dated now
            // without milliseconds, and saved.
            calViewModel.LoadCalibrationData();
            if (calViewModel.CalibrationItems.Count == 0)
            {
                DateTime today = DateTime.Now;
                today = today.AddMilliseconds(-today.Millisecond); // delete millisec to sync correctly to database

                calViewModel.CalibrationItems = new System.Collections.ObjectModel.ObservableCollection<CalibrazioneDmtAcquisitionItem>();
                calViewModel.CalibrationItems.Add(new CalibrazioneDmtAcquisitionItem { DeltaA = 0.2, DeltaB = 0.6, Date = today, Comment = "Calibration values introduced with the imported dissipations" });
                calViewModel.SaveCalibrationData();

                MessageBox.Show("Dissipation import completed successfully.\nCalibration values deltaA=0.2 bar and deltaB=0.6 bar have been added.", "Import", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
        #endregion

        #region SetImportLoadCyclesCommand
        /// <summary>
        /// Gets the SetImportLoadCyclesCommand.
        /// </summary>
        public RelayCommand SetImportLoadCyclesCommand
        {
            get
            {
                return this.setImportLoadCyclesCommand
                    ?? (this.setImportLoadCyclesCommand = new RelayCommand(
                                          this.SetImportLoadCycles));
            }
        }
        /// <summary>
        /// Same flow for load cycles; only the first two import choices are visible, so no legacy
        /// source can be picked.
        /// </summary>
        private void SetImportLoadCycles()
        {
            string sitePath = Test == null || string.IsNullOrEmpty(Test.FolderName) ? null : Path.Combine(ReportDataSource.SiteFolder, Test.FolderName);
            if (string.IsNullOrEmpty(sitePath) || !ReportDataSource.LoadCyclesExists(sitePath) || MessageBox.Show(Properties.Testi.OverwriteLoadCycles, Properties.Testi.Import, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                ImportViewModel vm = new ImportViewModel
                {
                    Title = Properties.Testi.ImportLC,
                    Import1 = new ImportOption { Desc = Properties.Testi.ImportLC1, IsValidSelection = p => ReportDataSource.IsTestFolder(p) },
                    Import2 = new ImportOption { Desc = Properties.Testi.ImportLC2, IsValidSelection = p => ReportDataSource.IsLcFolder(p) },
                    Import3 = new ImportOption { Desc = Properties.Testi.ImportLC3, IsVisible = false },
                    Import4 = new ImportOption { Desc = Properties.Testi.ImportLC4, IsVisible = false }
                };

                ImportView dialog = new ImportView(vm);
                bool? rs = dialog.ShowDialog();
                if (rs == true)
                {
                    this.ImportLoadCyclesOption.Source = vm.ImportFullPath;
                    this.ImportLoadCyclesOption.Mode = vm.Mode;
                    this.ImportLcSource = this.ImportLoadCyclesOption.Source.Length < 50 ? this.ImportLoadCyclesOption.Source : "..." + this.ImportLoadCyclesOption.Source.Substring(this.ImportLoadCyclesOption.Source.Length - 48);
                    if (Test.IsLoadCyclesActive == 0)
                    {
                        Test.IsLoadCyclesActive = 1;
                        this.RaisePropertyChanged("Test");
                    }
                }
                else
                {
                    this.ImportLoadCyclesOption.Source = null;
                    this.ImportLoadCyclesOption.Mode = ImportMode.None;
                    this.ImportLcSource = this.ImportLoadCyclesOption.Source;
                }
            }
        }

        /// <summary>
        /// Save Load Cycles Data to file
        /// </summary>
        /// <param name="measureImport">Import options.</param>
        private void ImportLoadCycles(MeasureImport measureImport)
        {
            // Replaces the load cycles from a new-format source: the list is read first, and only
            // a non-empty list deletes the LOADCYCLES folder before each cycle is reloaded by ZLC
            // and saved. The legacy modes do nothing.
            string sitePath = Path.Combine(ReportDataSource.SiteFolder, Test.FolderName);
            switch (measureImport.Mode)
            {
                case ImportMode.NewTest:
                case ImportMode.NewFile:

                    List<LoadCycle> loadCycleList = new List<LoadCycle>();
                    if (measureImport.Mode == ImportMode.NewTest)
                    {
                        if (ReportDataSource.LoadCyclesExists(measureImport.Source))
                        {
                            loadCycleList = ReportDataSource.LoadLoadCycles(measureImport.Source);
                        }
                    }
                    else
                    {
                        if (ReportDataSource.IsLcFolder(measureImport.Source))
                        {
                            loadCycleList = ReportDataSource.LoadLoadCyclesFolder(measureImport.Source);
                        }
                    }

                    if (loadCycleList.Count > 0)
                    {
                        string folder = Path.Combine(sitePath, "LOADCYCLES");
                        if (Directory.Exists(folder))
                        {
                            Directory.Delete(folder, true);
                        }

                        foreach (LoadCycle loadCycle in loadCycleList)
                        {
                            LoadCycle newLoadCycle = measureImport.Mode == ImportMode.NewTest ? ReportDataSource.LoadLoadCycle(measureImport.Source, loadCycle.ZLC) : ReportDataSource.LoadLoadCycleInFolder(measureImport.Source, loadCycle.ZLC);
                            if (newLoadCycle != null)
                            {
                                ReportDataSource.SaveLoadCycle(newLoadCycle, sitePath);
                            }
                        }
                    }

                    break;

                case ImportMode.OldTest:
                case ImportMode.OldFile:

                    break;
            }
        }

        /// <summary>
        /// Variant taking a bare path: it acts only when the folder name starts with TEST_ in any
        /// case and the folder has load cycles. The first cycle saved into a test with load cycles
        /// off turns them on and sends an EnableButtonsMessage with content "ChangeVertical".
        /// </summary>
        private void ImportLoadCycles(string source)
        {
            string sitePath = Path.Combine(ReportDataSource.SiteFolder, this.Test.FolderName);
            if (Path.GetFileName(source).StartsWith("TEST_", StringComparison.InvariantCultureIgnoreCase))
            {
                if (ReportDataSource.LoadCyclesExists(source))
                {
                    List<LoadCycle> loadCycleList = ReportDataSource.LoadLoadCycles(source);
                    if (loadCycleList.Count > 0)
                    {
                        string folder = Path.Combine(sitePath, "LOADCYCLES");
                        if (Directory.Exists(folder))
                        {
                            Directory.Delete(folder, true);
                        }

                        foreach (LoadCycle loadCycle in loadCycleList)
                        {
                            LoadCycle newLoadCycle = ReportDataSource.LoadLoadCycle(source, loadCycle.ZLC);
                            if (newLoadCycle != null)
                            {
                                ReportDataSource.SaveLoadCycle(newLoadCycle, sitePath);
                                if (this.Test.IsLoadCyclesActive == 0)
                                {
                                    this.Test.IsLoadCyclesActive = 1;
                                    EnableButtonsMessage msg = new EnableButtonsMessage
                                    {
                                        Content = "ChangeVertical"
                                    };

                                    Messenger.Default.Send(msg);
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region Errors Management - Note comboBox (02)
        /// <summary>
        /// Gets an error message indicating what is wrong with this object.
        /// </summary>        
        public string Error
        {
            // No object-level error is reported; validation is per property through the indexer.
            get { return null; }
        }

        /// <summary>
        /// Looks the property up by name with reflection, then validates only Name: first required,
        /// then unique. Example: "  " fails the required check, and "cpt1" while another folder
        /// holds "CPT1" fails the unique check; any other column returns null.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string result = null;
                object propertyValue = this.GetType().GetProperty(columnName).GetValue(this, null);

                if (columnName == "Name")
                {
                    result = this.CheckRequired(columnName, propertyValue);
                    if (string.IsNullOrEmpty(result))
                    {
                        result = this.CheckUniqueTestName(columnName, propertyValue);
                    }
                }

                return result;
            }
        }

        private string CheckRequired(string columnName, object propertyValue)
        {
            string error = null;
            // Whitespace-only values count as empty because the text is trimmed before the
            // comparison.
            if (propertyValue == null || propertyValue.ToString().Trim().Equals(string.Empty))
            {
                error = string.Format(Properties.Testi.RequiredField, columnName);
            }

            return error;
        }

        private string CheckUniqueTestName(string columnName, object propertyValue)
        {
            string error = null;
            string testName = propertyValue.ToString();
            // A stored test in the same folder as the edited one is excluded from the comparison.
            // For a new test with a null FolderName, Equals(null) is false for every stored test,
            // so all of them are compared.
            if (ReportDataSource.GetTests().Any(x => x.Name.Equals(testName, StringComparison.InvariantCultureIgnoreCase) && !x.FolderName.Equals(this.Test.FolderName)))
            {
                error = string.Format(Properties.Testi.UniqueField, columnName);
            }

            return error;
        }
        #endregion
        #endregion
    }
}
