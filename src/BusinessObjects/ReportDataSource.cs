/*
 * Keeps the open site, the selected test and the application options in static state, and sends
 * every load and save of a site's files to the IDataService given to Init. The files covered are
 * DMT readings and calibrations, dissipations, inclinations, load cycles, seismograms, and true-
 * and pseudo-interval processings. Init must run first. Per-test paths are built by joining the
 * directory of SiteFullPath with a test's FolderName, so OpenSite or SaveNewSite must set
 * SiteFullPath before those calls. Changes are announced through the MVVM Light Messenger rather
 * than by direct calls to view models. Some loaders also rewrite the legacy single-file DISS.dat
 * and LOADCYCLES.dat data as one file per item.
 */
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using Sdmt.Classes;
using Sdmt.Model;
using Sdmt.Model.Chart;
using Sdmt.Properties;
using Sdmt.View.Charts;
using Sdmt.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;

namespace Sdmt.BusinessObjects
{
    /// <summary>
    /// The DataObject and DataObjectMethod(Select) attributes from System.ComponentModel make this
    /// class and its select methods visible to design-time data-binding tools; they have no effect
    /// at run time.
    /// </summary>
    [DataObject]
    public static class ReportDataSource
    {
        /// <summary>
        /// Assigned only by Init. Every method that reaches the data layer dereferences it, so
        /// calling any of them before Init throws NullReferenceException.
        /// </summary>
        private static IDataService _dataService;

        /// <summary>
        /// Null until OpenSite or SaveNewSite sets it. OpenSite also sets it back to null when
        /// loading fails. SaveTest and DeleteTest read its Tests collection directly, so a site
        /// must be open before they are called.
        /// </summary>
        private static Site _currentSite = null;
        /// <summary>
        /// Set by SelectFirstTest, SelectTest, NewTest, SaveTest and DeleteTest. The parameterless
        /// overloads, and the Save methods that take no path, build their folder from its
        /// FolderName.
        /// </summary>
        private static Test _currentTest = null;
        /// <summary>
        /// Filled lazily by CurrentOptions. After a successful SaveOptions it is replaced by a copy
        /// of the saved object.
        /// </summary>
        private static ApplicationOptions _currentOptions = null;
        /// <summary>
        /// Largest depth step allowed between consecutive DMT rows in GetDmt. A larger step causes
        /// an empty separator row to be inserted, in the same units as Depth.
        /// </summary>
        private static double MaxDeltaZ = 0.5;
        public static Site CurrentSite { get { return _currentSite; } }
        public static Test CurrentTest { get { return _currentTest; } }
        public static ApplicationOptions CurrentOptions
        {
            // The first read loads the options from disk through LoadOptions. Later reads return
            // the cached instance until SaveOptions replaces it.
            get
            {
                if (_currentOptions == null)
                {
                    _currentOptions = LoadOptions();
                }

                return _currentOptions;
            }
        }
        public static bool CloseApplication { get; set; }
        public static bool DmtLicense { get; set; }
        public static bool VsLicense { get; set; }
        public static bool VpLicense { get; set; }
        public static bool UpdateLicense { get; set; }
        /// <summary>
        /// SiteFullPath is the site file itself. Its directory is the base that each test
        /// FolderName is combined with. OpenSite sets SiteFolder to that same directory, and
        /// LoadSismogramma(string, ...) and the graph-options methods use it.
        /// </summary>
        public static string SiteFullPath { get; set; }
        public static string SiteFolder { get; set; }
        public static string SiteName { get; set; }
        public static FScaleEvaluation FScale { get; internal set; }

        /// <summary>
        /// Must be called before any load or save, because every data operation in this class goes
        /// through the service stored here.
        /// </summary>
        public static void Init(IDataService dataService)
        {
            _dataService = dataService;
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public static Site GetSite()
        {
            return _currentSite;
        }

        /// <summary>
        /// The three path properties are set before loading, so they hold the new path even when
        /// loading fails. Example: "Projects\Alpha.site" gives SiteFolder "Projects" and SiteName
        /// "Alpha". After a successful load the steps run in this order: chart cache reset,
        /// LoadSiteMessage, overlay depth reset, first-test selection (which sends its own
        /// LoadTestMessage), switch to the SitePage page, recent-file entry, site tab refresh.
        /// </summary>
        public static Site OpenSite(string path)
        {
            SiteFullPath = path;
            SiteFolder = System.IO.Path.GetDirectoryName(SiteFullPath);
            SiteName = System.IO.Path.GetFileNameWithoutExtension(SiteFullPath);

            _currentSite = _dataService.LoadSite(SiteFullPath);

            // _currentSite was already overwritten, so after a failed load CurrentSite is null,
            // not the site that was open before. The method shows an error box and returns null.
            if (_currentSite == null)
            {
                MessageBox.Show(Testi.ErrorOpenProject, Testi.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                return null;
            }

            Box.ResetChartCache(false);

            LoadSiteMessage loadSiteMessage = new LoadSiteMessage()
            {
                Content = "Loaded"
            };

            Messenger.Default.Send(loadSiteMessage);
            // This reset runs before SelectFirstTest, so it is done before the first
            // LoadTestMessage of the new site goes out.
            MainViewModel.MaxOverlayDepthForTick = 0D;
            //Selezione automatica del primo test
            SelectFirstTest();

            ChangePageMessage message = new ChangePageMessage()
            {
                Content = "SitePage"
            };

            Messenger.Default.Send(message);

            LruMessage messageLru = new LruMessage()
            {
                FilePath = SiteFullPath
            };

            Messenger.Default.Send(messageLru);

            Messenger.Default.Send(new Classes.RefreshTabSiteMessage() { Content = "refresh" });
            return _currentSite;
        }

        /// <summary>
        /// siteName is a full file path. The site is written into a new folder named after the file
        /// without its extension, next to that path. Example: "Projects\Alpha.site" gives the
        /// folder "Projects\Alpha" and the file "Projects\Alpha\Alpha.site". The method returns the
        /// service's message, which is empty on success, or an error text when the folder already
        /// exists. Unlike OpenSite, it selects no test and changes no page.
        /// </summary>
        public static string SaveNewSite(Site site, string siteName)
        {
            Log.Wl("----- Scrittura Nuovo sito da importazione Legacy -----");
            string msg = string.Empty;

            string path = System.IO.Path.GetDirectoryName(siteName);
            string name = System.IO.Path.GetFileName(siteName);
            string dir = System.IO.Path.Combine(path, System.IO.Path.GetFileNameWithoutExtension(siteName));

            // If the target folder already exists, the method returns before anything is written,
            // so nothing inside that folder is overwritten.
            if (System.IO.Directory.Exists(dir))
            {
                msg = string.Format(Constants.CultureIT, "La cartella {0} esiste già.", dir);
                Log.Wl(msg, null, true, true);
                return msg;
            }

            string filename = System.IO.Path.Combine(dir, name);


            Log.Wl($"Percorso di salvataggio: {filename}");
            msg = _dataService.SaveSite(site, filename);
            Log.Wl($"Eventuale Errore di scrittua: {msg}", null, true, true);
            // The current-site state switches only after a successful write; when the save fails,
            // the previous site stays current. Here SiteName comes from GetFileName and so keeps
            // its extension, while OpenSite strips the extension.
            if (string.IsNullOrEmpty(msg))
            {
                SiteFolder = dir;
                SiteFullPath = filename;
                SiteName = name;
                _currentSite = site;
                LoadSiteMessage loadSiteMessage = new LoadSiteMessage()
                {
                    Content = "Loaded"
                };

                Messenger.Default.Send(loadSiteMessage);

                LruMessage messageLru = new LruMessage()
                {
                    FilePath = SiteFullPath
                };

                Messenger.Default.Send(messageLru);
            }

            return msg;
        }

        /// <summary>
        /// Writes the in-memory current site back to the file it came from and returns the
        /// service's message, which is empty on success.
        /// </summary>
        public static string SaveSite()
        {
            return _dataService.SaveSite(_currentSite, SiteFullPath);
        }

        /// <summary>
        /// Makes the test with the lowest Order current, or null when the site has no tests, and
        /// sends LoadTestMessage "Changed" in both cases. Any exception is caught and dropped
        /// without a message.
        /// </summary>
        public static void SelectFirstTest()
        {
            try
            {
                if (CurrentSite == null)
                {
                    MessageBox.Show(Testi.ErrorOpenProject, Testi.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // OrderBy is a stable sort, so when several tests share an Order value the one
                // that comes first in the site's list wins.
                _currentTest = CurrentSite.Tests.OrderBy(x => x.Order).FirstOrDefault();
                LoadTestMessage message = new LoadTestMessage()
                {
                    Content = "Changed"
                };
                Messenger.Default.Send(message);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Matches by FolderName, ignoring case, so the site's stored instance becomes current
        /// rather than the argument. If nothing matches, the current test becomes null. A null
        /// argument or a missing site throws inside the try, and then no message is sent.
        /// </summary>
        public static void SelectTest(Test test)
        {
            try
            {
                _currentTest = CurrentSite.Tests.FirstOrDefault(x => x.FolderName.Equals(test.FolderName, StringComparison.InvariantCultureIgnoreCase));

                LoadTestMessage message = new LoadTestMessage()
                {
                    Content = "Changed"
                };

                Messenger.Default.Send(message);
            }
            catch (Exception ex)
            {
                Log.W(192, "Exception in Select Test " + ex.Message, "ReportDataSource.cs");
            }
        }

        /// <summary>
        /// Makes a fresh, unsaved Test current. The message Content is "New", not the "Changed"
        /// sent when a test is selected.
        /// </summary>
        public static void NewTest()
        {
            _currentTest = new Test();
            LoadTestMessage message = new LoadTestMessage()
            {
                Content = "New"
            };

            Messenger.Default.Send(message);
        }

        /// <summary>
        /// Adds or replaces a test, matching on FolderName with case-sensitive equality (SelectTest
        /// ignores case). A new test is added as the very instance passed in. An existing one is
        /// replaced by test.Copy(), and three display properties are then assigned from the
        /// argument. The whole site file is then rewritten. The two messages are sent whether or
        /// not the save succeeded.
        /// </summary>
        public static string SaveTest(Test test)
        {
            var tests = _currentSite.Tests;
            var t = tests.FirstOrDefault(x => x.FolderName == test.FolderName);
            if (t == null)
            {
                tests.Add(test);
            }
            else
            {
                int i = tests.IndexOf(t);
                // Replacing by index keeps the test at its position in the list, and so at its
                // position in the saved site file.
                tests[i] = test.Copy();
                tests[i].LineTickness = test.LineTickness;
                tests[i].DotSize = test.DotSize;
                tests[i].PlotType = test.PlotType;
            }
           

            string msg = _dataService.SaveSite(_currentSite, SiteFullPath);
            if (string.IsNullOrEmpty(msg))
            {
                // After a successful save the current test is fetched again from the list, and its
                // three flags are recomputed from the files in its folder. HasVs is computed from
                // the argument, which has the same FolderName and therefore the same folder.
                _currentTest = tests.FirstOrDefault(x => x.FolderName == test.FolderName);
                _currentTest.HasCalibration = CheckCalibration(_currentTest);
                Log.W("Ha calibrazione: " + _currentTest.HasCalibration);
                _currentTest.HasInclination = CheckInclination(_currentTest);
                Log.W("Ha inclinazione: " + _currentTest.HasInclination);
                _currentTest.HasVs = CheckVs(test);
                Log.W("Ha Vs: " + _currentTest.HasVs);
            }

            LoadTestMessage message = new LoadTestMessage()
            {
                Content = "Changed"
            };
            Messenger.Default.Send(message);
            EnableButtonsMessage messagev = new EnableButtonsMessage()
            {
                Content = "ChangedVertical"
            };
            Messenger.Default.Send(messagev);

            return msg;
        }

        /// <summary>
        /// Removes the test whose FolderName matches and recursively deletes that folder under the
        /// site directory, then saves the site. When nothing matches, the site is still saved. On
        /// success, the first remaining test in list order (not by Order) becomes current, or a
        /// blank Test when none remain, and its flags are recomputed.
        /// </summary>
        public static string DeleteTest(Test test)
        {
            var tests = _currentSite.Tests;
            var t = tests.FirstOrDefault(x => x.FolderName == test.FolderName);
            if (t != null)
            {
                // The matched instance is removed, so a different object with the same FolderName
                // also removes the stored entry before its folder is deleted.
                tests.Remove(t);

                // The folder is resolved against the directory of the site file. It is deleted
                // with all its contents before the save is attempted, so it stays deleted even
                // when the save fails.
                string folder = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(SiteFullPath), t.FolderName);
                if (System.IO.Directory.Exists(folder))
                {
                    System.IO.Directory.Delete(folder, true);
                }
            }

            string msg = _dataService.SaveSite(_currentSite, SiteFullPath);
            if (string.IsNullOrEmpty(msg))
            {
                if (tests.Count > 0)
                {
                    _currentTest = tests.FirstOrDefault();
                }
                else
                {
                    _currentTest = new Test();
                }

                if (_currentTest != null)
                {
                    _currentTest.HasCalibration = CheckCalibration(_currentTest);
                    _currentTest.HasInclination = CheckInclination(_currentTest);
                    _currentTest.HasVs = CheckVs(_currentTest);
                }
            }
            EnableButtonsMessage messagev = new EnableButtonsMessage()
            {
                Content = "ChangedVertical"
            };
            Messenger.Default.Send(messagev);
            return msg;
        }


        [DataObjectMethod(DataObjectMethodType.Select)]
        public static List<Test> GetTests()
        {
            // Returns a new list sorted by Order, so adding to or removing from it does not change
            // the site's collection. The Test objects themselves are shared with the site. The
            // list is empty when no site is open.
            List<Test> lista = new List<Test>();
            if (_currentSite != null)
            {
                lista = _currentSite.Tests.OrderBy(x => x.Order).ToList();
            }

            return lista;
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public static Test GetTest(string Name)
        {
            // Returns the first test whose Name matches, ignoring case. It returns null when no
            // site is open or no name matches.
            Test retVal = null;
            if (_currentSite != null)
            {
                retVal = _currentSite.Tests.FirstOrDefault(x => x.Name.Equals(Name, StringComparison.InvariantCultureIgnoreCase));
            }

            return retVal;
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public static Test GetTestById(string id)
        {
            // Despite the parameter name, the id is compared with FolderName, ignoring case.
            Test retVal = null;
            if (_currentSite != null)
            {
                retVal = _currentSite.Tests.FirstOrDefault(x => x.FolderName.Equals(id, StringComparison.InvariantCultureIgnoreCase));
            }
            return retVal;
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public static bool IsTestFolder(string folder)
        {
            // True only for an existing directory whose last path segment starts with "TEST_" in
            // any case. For example, "...\test_03" passes and "...\MyTest" fails. A path ending in
            // a separator has an empty file name and fails.
            return Directory.Exists(folder) && Path.GetFileName(folder).StartsWith("TEST_", StringComparison.InvariantCultureIgnoreCase);
        }


        [DataObjectMethod(DataObjectMethodType.Select)]
        public static List<DmtElabItem> GetDmt(string Name)
        {
            // Builds the processed DMT rows for the test with the given name. The result is empty
            // unless the test exists, has IsDmtActive above zero, and both the DMT data and its
            // calibration load as non-null.
            var retVal = new List<DmtElabItem>();
            var test = GetTest(Name);
            if (test != null)
            {
                var dmt = LoadDmt(test);
                var calDmt = LoadDmtCalibration(test);

                if (test != null && test.IsDmtActive > 0 && dmt != null && calDmt != null)
                {
                    var maxDepth = dmt.DmtList.Max(x => x.Depth);
                    double? deltaA = dmt.DeltaA;
                    double? deltaB = dmt.DeltaB;

                    // If either stored delta is missing, both are recomputed from the calibration
                    // average, and the computed values override the one that was present.
                    if (!deltaA.HasValue || !deltaB.HasValue)
                    {
                        CalcDelta(calDmt, out deltaA, out deltaB);
                    }

                    var dmtElabItems = new ObservableCollection<DmtElabItem>();

                    // Each raw reading is copied into a DmtElabItem, with Zabs measured from the
                    // test's Zabs. Example: Zabs 120 and Depth 2.4 give Zabs 117.6. dmt.Elab then
                    // works on this new collection, so the loaded Dmt list is not used as output.
                    foreach (var item in dmt.DmtList)
                    {
                        dmtElabItems.Add(new DmtElabItem
                        {
                            Depth = item.Depth,
                            Zabs = test.Zabs - item.Depth,
                            A = item.A,
                            B = item.B,
                            C = item.C,
                            TimeA = item.TimeA,
                            TimeB = item.TimeB,
                            TimeStart = item.TimeStart,
                            Thrust = item.Thrust,
                            DeltaA = item.DeltaA,
                            DeltaB = item.DeltaB
                        });
                    }

                    dmt.Elab(test, dmtElabItems, deltaA, deltaB);

                    // A gap strictly larger than MaxDeltaZ adds a row at the midpoint depth, with
                    // every other field left at its default. Example: depths 1.0, 1.2 and 2.0 give
                    // a gap of 0.8 between 1.2 and 2.0, so a row at depth 1.6 is inserted and four
                    // rows are returned. A gap of exactly 0.5 adds nothing.
                    for (int ind = 0; ind < dmtElabItems.Count; ind++)
                    {
                        if ((ind > 0) && (dmtElabItems[ind].Depth - dmtElabItems[ind - 1].Depth > MaxDeltaZ))
                        {
                            retVal.Add(new DmtElabItem() { Depth = (dmtElabItems[ind].Depth + dmtElabItems[ind - 1].Depth) * 0.5 });
                        }
                        retVal.Add(dmtElabItems[ind]);
                    } 
                }
            }
            return retVal;
        }


        public static bool DmtExists(string path)
        {
            // Checks only for a file named DMT.dat directly inside path; it does not look in
            // subfolders.
            return File.Exists(Path.Combine(path, "DMT.dat"));
        }

        public static bool IsDmt(string filename)
        {
            return _dataService.IsDmt(filename);
        }

        public static Dmt LoadDmt()
        {
            return LoadDmt(CurrentTest);
        }

        /// <summary>
        /// Returns a new, empty Dmt when the test or its FolderName is null. Otherwise it returns
        /// whatever the service loads from the test folder under the site directory, and GetDmt
        /// still checks that result for null.
        /// </summary>
        public static Dmt LoadDmt(Test test)
        {
            Dmt retVal = new Dmt();
            if (test != null && test.FolderName != null)
            {
                string path = Path.Combine(Path.GetDirectoryName(SiteFullPath), test.FolderName);
                retVal = _dataService.LoadDmt(path);
            }

            return retVal;
        }

        /// <summary>
        /// Same as the overload above, but resolves the test folder against an explicit site
        /// directory instead of the open site.
        /// </summary>
        public static Dmt LoadDmt(string sitePath, Test test)
        {
            Dmt retVal = new Dmt();
            if (test != null && test.FolderName != null)
            {
                string path = Path.Combine(sitePath, test.FolderName);
                retVal = _dataService.LoadDmt(path);
            }

            return retVal;
        }

        public static Dmt LoadDmt(string path)
        {
            return _dataService.LoadDmt(path);
        }

        public static Dmt LoadDmtFile(string filename)
        {
            return _dataService.LoadDmtFile(filename);
        }

        /// <summary>
        /// Needs a current test with a FolderName. The data is written into that test's folder
        /// under the site directory.
        /// </summary>
        public static string SaveDmt(Dmt elabDmt)
        {
            string path = Path.Combine(Path.GetDirectoryName(SiteFullPath), _currentTest.FolderName);
            return _dataService.SaveDmt(elabDmt, path);
        }

        public static string SaveElabDmt(Dmt elabDmt, string path)
        {
            return _dataService.SaveDmt(elabDmt, path);
        }

        /// <summary>
        /// Averages DeltaA and DeltaB over all calibration entries and rounds each to two decimals.
        /// Math.Round without a mode rounds halves to even. Example: DeltaA values 0.10, 0.20 and
        /// 0.25 average 0.1833, which gives 0.18. A null calibration or an empty list gives 0 for
        /// both, so the outputs are never null.
        /// </summary>
        internal static void CalcDelta(CalibrazioneDmt calibration, out double? deltaA, out double? deltaB)
        {
            if (calibration != null && calibration.Calibrazioni.Count > 0)
            {
                deltaA = Math.Round(calibration.Calibrazioni.Average(x => x.DeltaA), 2);
                deltaB = Math.Round(calibration.Calibrazioni.Average(x => x.DeltaB), 2);
            }
            else
            {
                deltaA = deltaB = 0;
            }
            return;
        }

        public static CalibrazioneDmt LoadDmtCalibration()
        {
            return LoadDmtCalibration(CurrentTest);
        }

        public static CalibrazioneDmt LoadDmtCalibration(Test test)
        {
            // Returns a new, empty calibration object when the test or its FolderName is null.
            // Otherwise the service loads it from the test folder under the site directory.
            CalibrazioneDmt retVal = new CalibrazioneDmt();
            if (test != null && test.FolderName != null)
            {
                string path = Path.Combine(Path.GetDirectoryName(SiteFullPath), test.FolderName);
                retVal = _dataService.LoadCalibrationDmt(path);
            }

            return retVal;
        }

        public static CalibrazioneDmt LoadDmtCalibration(string path)
        {
            return _dataService.LoadCalibrationDmt(path);
        }

        /// <summary>
        /// HasCalibration is set from the in-memory list, whatever the save returns. This message's
        /// Content is "ChangeVertical", while SaveTest and DeleteTest send "ChangedVertical"; a
        /// listener that compares Content sees two different values.
        /// </summary>
        public static string SaveDmtCalibration(CalibrazioneDmt calibrazioneDmt)
        {
            string path = Path.Combine(Path.GetDirectoryName(SiteFullPath), _currentTest.FolderName);
            string retVal = SaveDmtCalibration(calibrazioneDmt, path);
            _currentTest.HasCalibration = calibrazioneDmt.Calibrazioni.Count > 0;
            EnableButtonsMessage message = new EnableButtonsMessage()
            {
                Content = "ChangeVertical"
            };
            Messenger.Default.Send(message);
            return retVal;
        }

        public static string SaveDmtCalibration(CalibrazioneDmt calibrazioneDmt, string path)
        {
            return _dataService.SaveCalibrationDmt(calibrazioneDmt, path);
        }

        public static bool CheckCalibration()
        {
            return CheckCalibration(CurrentTest);
        }

        /// <summary>
        /// True only when a calibration loads and holds at least one entry.
        /// </summary>
        public static bool CheckCalibration(Test test)
        {
            CalibrazioneDmt calibrazioneDmt = LoadDmtCalibration(test);

            return calibrazioneDmt != null && calibrazioneDmt.Calibrazioni.Count > 0;
        }

        public static bool CheckCalibration(string path)
        {
            CalibrazioneDmt calibrazioneDmt = LoadDmtCalibration(path);

            return calibrazioneDmt != null && calibrazioneDmt.Calibrazioni.Count > 0;
        }

        public static bool IsDissFolder(string folder)
        {
            // True when the directory exists and has at least one .dis file directly inside it.
            return Directory.Exists(folder) && Directory.GetFiles(folder, "*.dis").Length > 0;
        }

        /// <summary>
        /// Recognises two layouts. The current one is a DISS subfolder holding any file. The legacy
        /// one is a single DISS.dat file. When only the legacy file exists and it has entries, each
        /// entry is written out through SaveDissipazione before true is returned, so this check
        /// also writes files. When path is rooted, Path.Combine inside LoadDissipazioni returns it
        /// unchanged.
        /// </summary>
        public static bool DissExists(string path)
        {

            string pathDiss = System.IO.Path.Combine(path, "DISS");

            if (Directory.Exists(pathDiss) && Directory.GetFiles(pathDiss).Length > 0)
            {
                return true;
            }

            if (File.Exists(Path.Combine(path, "DISS.dat")))
            {
                var dissList = LoadDissipazioni(path);
                if (dissList.Count > 0)
                {
                    foreach (var item in dissList)
                    {
                        SaveDissipazione(item, path);
                    }
                    return true;
                }
            }

            return false;
        }

        public static List<Dissipazione> ListaDissipazioni()
        {
            return ListaDissipazioni(CurrentTest);
        }

        public static List<Dissipazione> ListaDissipazioni(Test test)
        {
            List<Dissipazione> retval = new List<Dissipazione>();
            if (test != null && test.FolderName != null)
            {
                retval = ListaDissipazioni(test.FolderName);
            }

            return retval;
        }

        /// <summary>
        /// May write files through DissExists. It then reads every .dis file whose name, without
        /// extension and leading zeros, parses as an integer. The number is only a filter. Example:
        /// "00150.dis" passes, while "0000.dis" (empty after trimming) and "a1.dis" are skipped.
        /// These files are deserialized here with XmlSerializer rather than through the data
        /// service, and a malformed file throws.
        /// </summary>
        public static List<Dissipazione> ListaDissipazioni(string testFolder)
        {
            List<Dissipazione> retval = new List<Dissipazione>();
            string path = Path.Combine(Path.GetDirectoryName(SiteFullPath), testFolder);
            if (DissExists(path))
            {
                path = Path.Combine(path, "DISS");
                foreach (var item in Directory.GetFiles(path, "*.dis"))
                {
                    int zd;
                    if (int.TryParse(Path.GetFileNameWithoutExtension(item).TrimStart('0'), out zd))
                    {
                        using (TextReader reader = new StreamReader(item))
                        {
                            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(Dissipazione));
                            var diss = (Dissipazione)serializer.Deserialize(reader);
                            retval.Add(diss);
                        }
                    }
                }
            }
            return retval;
        }

        /// <summary>
        /// Looks up the dissipation at depth zd in the current test's folder; it needs a current
        /// test with a FolderName.
        /// </summary>
        public static Dissipazione LoadDissipazione(double zd)
        {
            return LoadDissipazione(Path.Combine(Path.GetDirectoryName(SiteFullPath), _currentTest.FolderName), zd);
        }

        public static Dissipazione LoadDissipazione(string path, double zd)
        {
            return _dataService.LoadDissipazione(path, zd);
        }

        public static Dissipazione LoadDissipazioneInFolder(string dataPath, double zd)
        {
            return _dataService.LoadDissipazioneInFolder(dataPath, zd);
        }

        public static string SaveDissipazione(Dissipazione dissipazione)
        {
            string path = Path.Combine(Path.GetDirectoryName(SiteFullPath), _currentTest.FolderName);
            return _dataService.SaveDissipazione(dissipazione, path);
        }

        public static string SaveDissipazione(Dissipazione dissipazione, string path)
        {
            return _dataService.SaveDissipazione(dissipazione, path);
        }



        public static List<Dissipazione> LoadDissipazioni()
        {
            return LoadDissipazioni(CurrentTest);
        }

        public static List<Dissipazione> LoadDissipazioni(Test test)
        {
            List<Dissipazione> retVal = new List<Dissipazione>();
            if (test != null && test.FolderName != null)
            {
                retVal = LoadDissipazioni(test.FolderName);
            }

            return retVal;
        }


        /// <summary>
        /// Prefers the DISS subfolder. Without it, the legacy list is loaded through the service,
        /// and each item is also written individually with SaveDissipazione into the test folder.
        /// </summary>
        public static List<Dissipazione> LoadDissipazioni(string testFolder)
        {
            List<Dissipazione> retVal = new List<Dissipazione>();
            string path = Path.Combine(Path.GetDirectoryName(SiteFullPath), testFolder);
            string fpath = Path.Combine(path, "DISS");

            if (Directory.Exists(fpath))
            {
                retVal = LoadFolderDissipazioni(fpath);
            }
            else
            {
                ListaDissipazioni lista = _dataService.LoadDissipazioni(path);
                if (lista != null)
                {
                    foreach (var diss in lista.Dissipazioni)
                    {
                        retVal.Add(diss);
                        SaveDissipazione(diss, path);
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Loads every .dis file through the service and skips files that load as null.
        /// Directory.GetFiles does not guarantee any order, so the result is unordered.
        /// </summary>
        public static List<Dissipazione> LoadFolderDissipazioni(string dissFolder)
        {
            List<Dissipazione> retVal = new List<Dissipazione>();
            if (Directory.Exists(dissFolder))
            {
                foreach (var file in Directory.GetFiles(dissFolder, "*.dis"))
                {
                    var disp = _dataService.LoadDissipazione(file);
                    if (disp != null)
                    {
                        retVal.Add(disp);
                    }
                }
            }
            return retVal;
        }

        public static bool IsLcFolder(string folder)
        {
            // True when the directory exists and has at least one .lc file directly inside it.
            return Directory.Exists(folder) && Directory.GetFiles(folder, "*.lc").Length > 0;
        }

        public static ListaInclinazioni LoadInclinazioni()
        {
            return LoadInclinazioni(CurrentTest);
        }

        public static ListaInclinazioni LoadInclinazioni(Test test)
        {
            // Returns a new, empty list when the test or its FolderName is null. Otherwise the
            // service loads it from the test folder.
            ListaInclinazioni retVal = new ListaInclinazioni();
            if (test != null && test.FolderName != null)
            {
                string path = Path.Combine(Path.GetDirectoryName(SiteFullPath), test.FolderName);
                retVal = _dataService.LoadInclinazioni(path);
            }

            return retVal;
        }

        public static ListaInclinazioni LoadInclinazioni(string path)
        {
            return _dataService.LoadInclinazioni(path);
        }

        public static string SaveInclinazioni(ListaInclinazioni inclinazioni)
        {
            string path = Path.Combine(Path.GetDirectoryName(SiteFullPath), _currentTest.FolderName);
            return _dataService.SaveInclinazioni(inclinazioni, path);
        }

        public static string SaveInclinazioni(ListaInclinazioni inclinazioni, string path)
        {
            return _dataService.SaveInclinazioni(inclinazioni, path);
        }

        public static bool CheckInclination()
        {
            return CheckInclination(CurrentTest);
        }

        /// <summary>
        /// True only when the inclinations load and hold at least one entry.
        /// </summary>
        public static bool CheckInclination(Test test)
        {
            ListaInclinazioni lista = LoadInclinazioni(test);
            return lista != null && lista.Inclinazioni.Count > 0;
        }

        public static bool CheckInclination(string path)
        {
            ListaInclinazioni lista = LoadInclinazioni(path);

            return lista != null && lista.Inclinazioni.Count > 0;
        }

        /// <summary>
        /// Same two-layout check as DissExists: a non-empty LOADCYCLES subfolder, or a legacy
        /// LOADCYCLES.dat whose entries are first written out as individual files.
        /// </summary>
        public static bool LoadCyclesExists(string path)
        {
            string pathLc = System.IO.Path.Combine(path, "LOADCYCLES");

            if (Directory.Exists(pathLc) && Directory.GetFiles(pathLc).Length > 0)
            {
                return true;
            }

            if (File.Exists(Path.Combine(path, "LOADCYCLES.dat")))
            {
                var lcList = LoadLoadCycles(path);
                if (lcList.Count > 0)
                {
                    foreach (var lc in lcList)
                    {
                        SaveLoadCycle(lc, path);
                    }
                    return true;
                }
            }

            return false;
        }

        public static List<LoadCycle> ListaLoadCycles()
        {
            return ListaLoadCycles(CurrentTest);
        }

        public static List<LoadCycle> ListaLoadCycles(Test test)
        {
            List<LoadCycle> retval = new List<LoadCycle>();
            if (test != null && test.FolderName != null)
            {
                retval = ListaLoadCycles(test.FolderName);
            }

            return retval;
        }

        /// <summary>
        /// Reads no file contents. Each entry holds only ZLC, which is the file number divided by
        /// 100.0. Example: "00250.lc" gives 250 and so ZLC 2.50, while "0000.lc" is skipped because
        /// trimming the zeros leaves an empty string. Dividing by 100.0 rather than 100 avoids
        /// integer division.
        /// </summary>
        public static List<LoadCycle> ListaLoadCycles(string testFolder)
        {
            List<LoadCycle> retval = new List<LoadCycle>();
            string path = Path.Combine(Path.GetDirectoryName(SiteFullPath), testFolder);
            if (LoadCyclesExists(path))
            {
                path = Path.Combine(path, "LOADCYCLES");
                foreach (var item in Directory.GetFiles(Path.Combine(path), "*.lc"))
                {
                    int zd;

                    if (int.TryParse(Path.GetFileNameWithoutExtension(item).TrimStart('0'), out zd))
                    {
                        retval.Add(new LoadCycle { ZLC = zd / 100.0 });
                    }
                }
            }

            return retval;
        }

        /// <summary>
        /// Loads the cycle at depth zlc from the current test's folder; it needs a current test
        /// with a FolderName.
        /// </summary>
        public static LoadCycle LoadLoadCycle(double zlc)
        {
            return LoadLoadCycle(Path.Combine(Path.GetDirectoryName(SiteFullPath), _currentTest.FolderName), zlc);
        }

        public static LoadCycle LoadLoadCycle(string path, double zlc)
        {
            return _dataService.LoadLoadCycle(path, zlc);
        }

        public static LoadCycle LoadLoadCycleInFolder(string path, double zlc)
        {
            return _dataService.LoadLoadCycleInFolder(path, zlc);
        }

        public static string SaveLoadCycle(LoadCycle loadCycle)
        {
            string path = Path.Combine(Path.GetDirectoryName(SiteFullPath), _currentTest.FolderName);
            return _dataService.SaveLoadCycle(loadCycle, path);
        }

        public static string SaveLoadCycle(LoadCycle loadCycle, string path)
        {
            return _dataService.SaveLoadCycle(loadCycle, path);
        }

        public static List<LoadCycle> LoadLoadCycles()
        {
            return LoadLoadCycles(CurrentTest);

        }

        public static List<LoadCycle> LoadLoadCycles(Test test)
        {
            List<LoadCycle> retVal = new List<LoadCycle>();
            if (test != null && test.FolderName != null)
            {
                retVal = LoadLoadCycles(test.FolderName);
            }

            return retVal;
        }

        /// <summary>
        /// Prefers the LOADCYCLES subfolder and loads each .lc file through the service, skipping
        /// nulls. Without the subfolder, the legacy list is loaded, and each cycle is also saved
        /// individually with SaveLoadCycle.
        /// </summary>
        public static List<LoadCycle> LoadLoadCycles(string testFolder)
        {
            List<LoadCycle> retVal = new List<LoadCycle>();


            string path = Path.Combine(Path.GetDirectoryName(SiteFullPath), testFolder);
            string fpath = Path.Combine(path, "LOADCYCLES");

            if (Directory.Exists(fpath))
            {
                foreach (var file in Directory.GetFiles(Path.Combine(fpath), "*.lc"))
                {
                    var loadC = _dataService.LoadLoadCycle(file);
                    if (loadC != null)
                    {
                        retVal.Add(loadC);
                    }
                }
            }
            else
            {
                ListaLoadCycles lista = _dataService.LoadLoadCycles(path);
                if (lista != null)
                {
                    foreach (var loadCycles in lista.LoadCycles)
                    {
                        retVal.Add(loadCycles);
                        SaveLoadCycle(loadCycles, path);
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Reads only .lc files directly inside lcFolder, with no site path resolution and no
        /// legacy fallback.
        /// </summary>
        public static List<LoadCycle> LoadLoadCyclesFolder(string lcFolder)
        {
            List<LoadCycle> retVal = new List<LoadCycle>();


            if (Directory.Exists(lcFolder))
            {
                foreach (var file in Directory.GetFiles(lcFolder, "*.lc", SearchOption.TopDirectoryOnly))
                {
                    var loadC = _dataService.LoadLoadCycle(file);
                    if (loadC != null)
                    {
                        retVal.Add(loadC);
                    }
                }
            }

            return retVal;
        }

        public static bool IsVxFolder(string folder)
        {
            // True when the directory exists and has at least one .sdm seismogram file directly
            // inside it.
            return Directory.Exists(folder) && Directory.GetFiles(folder, "*.sdm", SearchOption.TopDirectoryOnly).Length > 0;
        }

        public static bool VxExists(string path, string waveType)
        {
            // The wave folder name is "V" followed by waveType, so "S" checks the subfolder "VS"
            // and "P" checks "VP".
            return Directory.Exists(Path.Combine(path, string.Format("V{0}", waveType)));
        }

        public static bool CheckVs()
        {
            return CheckVs(CurrentTest);
        }

        /// <summary>
        /// Goes through LoadElabTI, so when the stored list has duplicate depths this check also
        /// rewrites it on disk through Sanificazione.
        /// </summary>
        public static bool CheckVs(Test test)
        {
            ListaElaborazioniTrueInterval lista = LoadElabTI(test, "S");

            return lista != null && lista.Processings.Count > 0;
        }

        public static List<SeismicData> LoadVxAcquireFolder(string vxFolder, bool headerOnly)
        {
            return _dataService.LoadSismogrammi(vxFolder, headerOnly);
        }

        /// <summary>
        /// Here test is a folder name, not a Test. A null name returns an empty list.
        /// </summary>
        internal static List<SeismicData> LoadVxAcquire(string strWave, bool headerOnly, string test)
        {
            List<SeismicData> retVal = new List<SeismicData>();
            if (test != null)
            {
                string path = Path.Combine(Path.GetDirectoryName(SiteFullPath), test);
                retVal = _dataService.LoadSismogrammi(path, strWave, headerOnly);
            }

            return retVal;
        }

        /// <summary>
        /// When currentTest is omitted, the selected CurrentTest is used.
        /// </summary>
        public static List<SeismicData> LoadVxAcquire(string strWave, bool headerOnly = false, Test currentTest = null)
        {
            if (currentTest == null)
            {
                return LoadVxAcquire(CurrentTest, strWave, headerOnly);
            }
            return LoadVxAcquire(currentTest, strWave, headerOnly);   
        }

        /// <summary>
        /// Any exception from the data service returns null, while a missing test or FolderName
        /// returns an empty list. Callers have to handle both.
        /// </summary>
        public static List<SeismicData> LoadVxAcquire(Test test, string strWave, bool headerOnly)
        {
            try
            {
                List<SeismicData> retVal = new List<SeismicData>();
                if (test != null && test.FolderName != null)
                {
                    string path = Path.Combine(Path.GetDirectoryName(SiteFullPath), test.FolderName);
                    retVal = _dataService.LoadSismogrammi(path, strWave, headerOnly);
                }

                return retVal;
            }
            catch (Exception ex)
            {
                Log.W(1180, "Exception in LoadVxAcquire: " + ex.Message, "ReportDataSource.cs");
                return null;
            }
        }

        public static List<SeismicData> LoadVxAcquire(string sitePath, Test test, string strWave, bool headerOnly)
        {
            List<SeismicData> retVal = new List<SeismicData>();
            if (test != null && test.FolderName != null)
            {
                string path = Path.Combine(sitePath, test.FolderName);
                retVal = _dataService.LoadSismogrammi(path, strWave, headerOnly);
            }

            return retVal;
        }

        public static List<SeismicData> LoadVxAcquire(string path, string strWave, bool headerOnly = false)
        {
            return _dataService.LoadSismogrammi(path, strWave, headerOnly);
        }

        /// <summary>
        /// Saves every seismogram and continues after a failure. Only the last non-empty message is
        /// returned, so it replaces any earlier error text. The result is empty when all saves
        /// succeed or the list is null.
        /// </summary>
        public static string SaveVxAcquire(List<SeismicData> vxAcquire, string waveType, string path)
        {
            string retVal = string.Empty;
            if (vxAcquire != null)
            {
                foreach (SeismicData item in vxAcquire)
                {
                    string msg = _dataService.SaveSismogramma(item, path, waveType);
                    if (!string.IsNullOrEmpty(msg))
                    {
                        retVal = msg;
                    }
                }
            }
            return retVal;
        }

        public static SeismicData LoadSismogramma(int filenumber, string wavetype, bool headerOnly)
        {
            return LoadSismogramma(CurrentTest, filenumber, wavetype, headerOnly);
        }

        /// <summary>
        /// Builds the path as site directory, test folder, "V" plus the wave, then the file number
        /// with ".sdm", without zero padding. Example: TEST_01, wave "P" and number 7 give
        /// TEST_01\VP\7.sdm. Returns a new, empty SeismicData when there is no test.
        /// </summary>
        public static SeismicData LoadSismogramma(Test test, int filenumber, string wavetype, bool headerOnly)
        {
            SeismicData retVal = new SeismicData();
            if (test != null && test.FolderName != null)
            {
                var path = Path.Combine(Path.GetDirectoryName(SiteFullPath), test.FolderName, string.Format("V{0}", wavetype), string.Format("{0}.sdm", filenumber));
                retVal = _dataService.LoadSismogramma(path, headerOnly);
            }

            return retVal;
        }

        /// <summary>
        /// Uses SiteFolder as the base instead of the directory of SiteFullPath; after OpenSite the
        /// two are the same.
        /// </summary>
        public static SeismicData LoadSismogramma(string testFolder, int filenumber, string wavetype, bool headerOnly = false)
        {
            var path = Path.Combine(SiteFolder, testFolder, string.Format("V{0}", wavetype), string.Format("{0}.sdm", filenumber));
            return _dataService.LoadSismogramma(path, headerOnly);
        }

        public static SeismicData LoadSismogramma(string dataPath, bool headerOnly)
        {
            return _dataService.LoadSismogramma(dataPath, headerOnly);
        }

        public static string SaveVxSismogramma(SeismicData vxSismogramma, string strWave)
        {
            string path = Path.Combine(Path.GetDirectoryName(SiteFullPath), _currentTest.FolderName);
            return SaveVxSismogramma(vxSismogramma, path, strWave);
        }

        public static string SaveVxSismogramma(SeismicData vxSismogramma, string path, string strWave)
        {
            return _dataService.SaveSismogramma(vxSismogramma, path, strWave);
        }

        /// <summary>
        /// Resolves the V-plus-wave folder under testPath, then clears it according to interval.
        /// </summary>
        public static void ClearVx(string testPath, string strWave, string interval = null)
        {
            ClearVx(Path.Combine(testPath, string.Format(Constants.CultureIT, "V{0}", strWave)), interval);
        }

        /// <summary>
        /// Interval "p" or "s", in any case, first moves into the VP or VS subfolder. Every .sdm
        /// file there is deleted, and then null or "ti" deletes TI.dat, "pi" or "p" deletes PI.dat,
        /// and "all" deletes both. "s" matches no .dat rule, so only the seismograms in VS are
        /// removed. File.Delete does not throw when the file is missing.
        /// </summary>
        public static void ClearVx(string vxFolder, string interval = null)
        {
            if (interval != null && interval.ToLower() == "p")
            {
                vxFolder = Path.Combine(vxFolder, "VP");
            }
            else if (interval != null && interval.ToLower() == "s")
            {
                vxFolder = Path.Combine(vxFolder, "VS");
            }

            if (Directory.Exists(vxFolder))
            {
                foreach (var item in Directory.GetFiles(vxFolder, "*.sdm", SearchOption.TopDirectoryOnly))
                {
                    File.Delete(item);
                }
                if (interval != null) interval = interval.ToLower();
                if (interval == null || interval == "ti")
                {
                    File.Delete(Path.Combine(vxFolder, "TI.dat"));
                }
                else if (interval == "pi" || interval == "p")
                {
                    File.Delete(Path.Combine(vxFolder, "PI.dat"));
                }
                else if ((interval == null || interval == "all"))
                {
                    File.Delete(Path.Combine(vxFolder, "TI.dat"));
                    File.Delete(Path.Combine(vxFolder, "PI.dat"));
                }
            }
        }
        /// <summary>
        /// Deletes every .sdm and every .dat file directly inside the V-plus-wave folder of the
        /// test, which removes the processing files too. A missing folder leaves everything as it
        /// is.
        /// </summary>
        public static void ClearVxSismogrammi(string testPath, string strWave)
        {
            string destDir = Path.Combine(testPath, string.Format(Constants.CultureIT, "V{0}", strWave));
            if (Directory.Exists(destDir))
            {
                Log.W( "La cartella di destinazione " + destDir + " contiene gia' dei sismogrammi che vanno cancellati");

                foreach (var item in Directory.GetFiles(destDir, "*.sdm", SearchOption.TopDirectoryOnly))
                {
                    File.Delete(item);
                }

                foreach (var item in Directory.GetFiles(destDir, "*.dat", SearchOption.TopDirectoryOnly))
                {
                    File.Delete(item);
                }
            }
            else
            {
                Log.W(  "La cartella di destinazione "+ destDir + " non esiste");
            }
        }
        public static ListaElaborazioniTrueInterval LoadElabTI(string waveType)
        {
            return LoadElabTI(CurrentTest, waveType);
        }

        /// <summary>
        /// Returns a new, empty list when the test or its FolderName is null. Otherwise the loaded
        /// list is passed through Sanificazione, which can rewrite the file in the test folder.
        /// </summary>
        public static ListaElaborazioniTrueInterval LoadElabTI(Test test, string waveType)
        {
            ListaElaborazioniTrueInterval retVal = new ListaElaborazioniTrueInterval();
            if (test != null && test.FolderName != null)
            {
                string path = Path.Combine(Path.GetDirectoryName(SiteFullPath), test.FolderName);
                retVal = _dataService.LoadElaborazioniTrueInterval(path, waveType);

                Sanificazione(retVal, waveType, path);
            }

            return retVal;
        }

        public static ListaElaborazioniTrueInterval LoadElabTI(string path, string waveType)
        {
            ListaElaborazioniTrueInterval retVal = _dataService.LoadElaborazioniTrueInterval(path, waveType);
            Sanificazione(retVal, waveType, path);

            return retVal;
        }

        /// <summary>
        /// Validazione changes the object it is given and returns that same object, so callers of
        /// LoadElabTI get the merged list even though the reassignment here changes only the local
        /// parameter. A null list throws inside Validazione and comes back unchanged with IsInvalid
        /// false, so nothing is saved.
        /// </summary>
        private static void Sanificazione(ListaElaborazioniTrueInterval elaborazioni, string waveType, string path)
        {
            IsInvalid = false;
            elaborazioni = Validazione(elaborazioni);

            // The corrected list is saved only when duplicates were merged, back to the folder
            // it was read from.
            if (IsInvalid)
            {
                _dataService.SaveElaborazioniTrueInterval(elaborazioni, waveType, path);
            }
        }

        /// <summary>
        /// Always merges duplicates before writing into the current test's folder, so saved lists
        /// never hold two processings at the same Z.
        /// </summary>
        public static string SaveElabTI(ListaElaborazioniTrueInterval elaborazioni, string waveType)
        {
            elaborazioni = Validazione(elaborazioni);

            string path = Path.Combine(Path.GetDirectoryName(SiteFullPath), _currentTest.FolderName);

            return _dataService.SaveElaborazioniTrueInterval(elaborazioni, waveType, path);
        }

        /// <summary>
        /// Static flag shared by every call to Validazione and Sanificazione. It is true only after
        /// the last Validazione merged at least one duplicate Z.
        /// </summary>
        private static bool IsInvalid;
        /// <summary>
        /// Groups processings by exact Z equality. For a repeated Z, seismograms whose FileNumber
        /// is not yet in the group are appended. Each group is sorted by FileNumber and the groups
        /// by Z. Example: Z 3.0 [2,1], Z 1.5 [4], Z 3.0 [1,5] become Z 1.5 [4] and Z 3.0 [1,2,5].
        /// Only Z and Sismogrammi are carried into the rebuilt entries, and repeated FileNumbers
        /// within a single processing are kept.
        /// </summary>
        private static ListaElaborazioniTrueInterval Validazione(ListaElaborazioniTrueInterval elaborazioni)
        {
            try
            {
                IsInvalid = false;

                var ele = elaborazioni.Processings;
                var eleTemp = new List<ElaborazioneTrueInterval>();
                foreach (var item in ele)
                {
                    var z = item.Z;
                    var ee = eleTemp.FirstOrDefault(x => x.Z == z);
                    if (ee != null)
                    {
                        IsInvalid = true;
                        foreach (var item2 in item.Sismogrammi)
                        {
                            if (ee.Sismogrammi.FirstOrDefault(x => x.FileNumber == item2.FileNumber) == null)
                                ee.Sismogrammi.Add(item2);
                        }
                        ee.Sismogrammi = ee.Sismogrammi.OrderBy(x => x.FileNumber).ToList();
                    }
                    else
                    {
                        ee = new ElaborazioneTrueInterval();
                        ee.Z = z;
                        ee.Sismogrammi = new List<SismogrammaTrueInterval>();
                        foreach (var item2 in item.Sismogrammi)
                            ee.Sismogrammi.Add(item2);
                        ee.Sismogrammi = ee.Sismogrammi.OrderBy(x => x.FileNumber).ToList();
                        eleTemp.Add(ee);
                    }
                    eleTemp = eleTemp.OrderBy(x => x.Z).ToList();
                }
                elaborazioni.Processings = eleTemp;
                return elaborazioni;
            }
            catch (Exception ex)
            {
                Log.Wl("ReportDataSource.Validazione", ex, false, true);
                IsInvalid = false;
                return elaborazioni;
            }
        }

        public static ElaborazioniPseudoInterval LoadElabPI(string waveType)
        {
            return LoadElabPI(CurrentTest, waveType);
        }

        /// <summary>
        /// Returns a new, empty object when the test or its FolderName is null. Unlike LoadElabTI,
        /// the loaded data is not checked for duplicates.
        /// </summary>
        public static ElaborazioniPseudoInterval LoadElabPI(Test test, string waveType)
        {
            ElaborazioniPseudoInterval retVal = new ElaborazioniPseudoInterval();
            if (test != null && test.FolderName != null)
            {
                string path = Path.Combine(Path.GetDirectoryName(SiteFullPath), test.FolderName);
                retVal = _dataService.LoadElaborazioniPseudoInterval(path, waveType);
            }

            return retVal;
        }

        /// <summary>
        /// Saves into the current test's folder, then calls Box.ResetChartCache(true) whatever the
        /// save returns.
        /// </summary>
        public static string SaveElabPI(ElaborazioniPseudoInterval elaborazioni, string waveType)
        {
            string path = Path.Combine(Path.GetDirectoryName(SiteFullPath), _currentTest.FolderName);
            var retVal = _dataService.SaveElaborazioniPseudoInterval(elaborazioni, waveType, path);

            Box.ResetChartCache(true);
            return retVal;
        }

        /// <summary>
        /// Writes to an explicit folder after merging duplicates and calls
        /// Box.ResetChartCache(true); the two-argument overload makes no such call.
        /// </summary>
        public static string SaveElabTI(ListaElaborazioniTrueInterval elaborazioni, string waveType, string path)
        {
            elaborazioni = Validazione(elaborazioni);

            var retVal = _dataService.SaveElaborazioniTrueInterval(elaborazioni, waveType, path);
            Box.ResetChartCache(true);
            return retVal;
        }



        /// <summary>
        /// Reads the options from the roaming application-data folder. If the stored Version
        /// differs from Constants.OptionsVersion, the file at Sdmt\ApplicationOptions.xml is
        /// deleted and the options are loaded again. When that file does not exist, the mismatched
        /// options are returned as loaded. The deleted path is built here, separately from the
        /// service, so it has to match the file the service reads.
        /// </summary>
        public static ApplicationOptions LoadOptions()
        {
            string dataPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            ApplicationOptions options = _dataService.LoadOptions(dataPath);
            if (options.Version != Constants.OptionsVersion)
            {
                string pathO = System.IO.Path.Combine(dataPath, "Sdmt");
                pathO = System.IO.Path.Combine(pathO, "ApplicationOptions.xml");
                if (System.IO.File.Exists(pathO))
                {
                    System.IO.File.Delete(pathO);
                    options = _dataService.LoadOptions(dataPath);
                }
            }
            return options;
        }

        public static void SaveTemplateOptions(ApplicationOptions options, OptionsTemplate ot)
        {
        }

        /// <summary>
        /// Box.ResetChartCache(true) runs whatever the save returns. The cached options are
        /// replaced only on success, and with a copy, so later edits to the object passed in do not
        /// reach CurrentOptions.
        /// </summary>
        public static string SaveOptions(ApplicationOptions options)
        {
            string dataPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            string retVal = _dataService.SaveOptions(options, dataPath);
            Box.ResetChartCache(true);

            if (string.IsNullOrEmpty(retVal) && options != null)
            {
                _currentOptions = options.Copy();
            }

            return retVal;
        }

        /// <summary>
        /// Loads the graph options through the service for SiteFolder. When report.json exists
        /// there, its contents replace that result entirely, and ShowZabs is then taken from
        /// DataChart.ShowAbs() rather than from the file.
        /// </summary>
        public static GraphOption LoadGraphOptions()
        {
            GraphOption retVal = _dataService.LoadGraphOptions(SiteFolder);
            string path = System.IO.Path.Combine(SiteFolder, "report.json");
            if (File.Exists(path))
            {
                using (TextReader reader = new StreamReader(path))
                {
                    retVal = JsonConvert.DeserializeObject<GraphOption>(reader.ReadToEnd());
                    retVal.ShowZabs = DataChart.ShowAbs();
                }
            }

            return retVal;
        }

        /// <summary>
        /// Overwrites report.json in SiteFolder with indented JSON and always returns an empty
        /// string; a write failure surfaces as an exception.
        /// </summary>
        public static string SaveGraphOptions(GraphOption options)
        {
            Log.W(0, "----Inizio Salva opzioni report", "ReportDataSource");
            string json = JsonConvert.SerializeObject(options, Newtonsoft.Json.Formatting.Indented);
            string jsonPath = System.IO.Path.Combine(SiteFolder, "report.json");
            string retVal = "";
            using (StreamWriter sw = new StreamWriter(jsonPath))
            {
                sw.Write(json);
            }
            Log.W(0, "----Fine Salva opzioni report", "ReportDataSource");
            return retVal;
        }

        /// <summary>
        /// Read from the application-data folder, not the site, so these definitions are the same
        /// for every site.
        /// </summary>
        public static ListaGrafici LoadBoxDefinitions()
        {
            string dataPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);

            return _dataService.LoadGraphDefinitions(dataPath);
        }

        public static string SaveBoxDefinitions(ListaGrafici boxes)
        {
            return null;
        }

        /// <summary>
        /// Also read from the application-data folder, so the pages do not depend on the open site.
        /// </summary>
        public static ListaPagineGrafici LoadGraphPages()
        {
            string dataPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);

            return _dataService.LoadGraphPages(dataPath);
        }

        public static string SaveGraphPages(ListaPagineGrafici pages)
        {
            return null;
        }

        /// <summary>
        /// Only constructs a PiElabVs from the folder name and wave; no path is resolved here.
        /// </summary>
        internal static PiElabVs LoadElabPIVx(string folderName, string wave)
        {
            return new PiElabVs(folderName, wave);

        }
    }
}
