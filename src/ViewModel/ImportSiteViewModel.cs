/*
 * Imports a site from a legacy index file and writes it to a new site file. Two file dialogs fill
 * ImportFullPath and SaveFullPath. SaveImportSiteCommand then parses the index with
 * LoadLegacySite, saves the site through ReportDataSource, and for each test saves it and copies
 * its legacy data into a folder named after the destination file. MainViewModel.IsLegacyImport is
 * true while the import runs and is cleared on the save-error, parse-failure and success paths. On
 * success the Window passed to the command gets DialogResult true, which closes it.
 */
using GalaSoft.MvvmLight.CommandWpf;
using Microsoft.Win32;
using Sdmt.BusinessObjects;
using Sdmt.Classes;
using Sdmt.Model;
using Sdmt.Properties;
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;

namespace Sdmt.ViewModel
{
    public class ImportSiteViewModel : MyViewModelBase
    {
        private string importFullPath;
        private string saveFullPath;

        /// <summary>
        /// Replaced by the result of LoadLegacySite during a save, so it can become null after a
        /// failed parse.
        /// </summary>
        public Site Site { get; set; }

        /// <summary>
        /// Both path setters raise PropertyChanged only when the value actually changes, so
        /// rebinding the same path does not notify the view.
        /// </summary>
        public string ImportFullPath
        {
            get => importFullPath;
            set
            {
                if (importFullPath != value)
                {
                    importFullPath = value;
                    RaisePropertyChanged("ImportFullPath");
                }
            }
        }

        public string SaveFullPath
        {
            get => saveFullPath;
            set
            {
                if (saveFullPath != value)
                {
                    saveFullPath = value;
                    RaisePropertyChanged("SaveFullPath");
                }
            }
        }

        public RelayCommand<Window> SaveImportSiteCommand { get; private set; }
        public RelayCommand<Window> SelectImportSiteCommand { get; private set; }
        public RelayCommand<Window> SelectSaveSiteCommand { get; private set; }

        /// <summary>
        /// Each command receives the dialog Window; only SaveImportSite uses it, to set
        /// DialogResult.
        /// </summary>
        public ImportSiteViewModel()
        {
            Site = new Site();
            SaveImportSiteCommand = new RelayCommand<Window>(SaveImportSite);
            SelectImportSiteCommand = new RelayCommand<Window>(SelectImportSite);
            SelectSaveSiteCommand = new RelayCommand<Window>(SelectSaveSite);
        }

        /// <summary>
        /// Accepts only an existing .dat file; cancelling the dialog leaves ImportFullPath as it
        /// was.
        /// </summary>
        private void SelectImportSite(Window dialog)
        {
            OpenFileDialog dlg = new OpenFileDialog
            {
                CheckFileExists = true,
                CheckPathExists = true
            };
            dlg.Filter = "Site files {*.dat}|*.dat";
            bool? result = dlg.ShowDialog();
            if (result == true)
            {
                ImportFullPath = dlg.FileName;
            }
        }

        /// <summary>
        /// An OpenFileDialog with CheckFileExists false lets the user type a new .sdmt name as well
        /// as pick an existing one, as long as the folder exists.
        /// </summary>
        private void SelectSaveSite(Window dialog)
        {
            OpenFileDialog dlg = new OpenFileDialog
            {
                CheckFileExists = false,
                CheckPathExists = true,
                Filter = "Site files {*.sdmt}|*.sdmt"
            };
            bool? result = dlg.ShowDialog();
            if (result == true)
            {
                SaveFullPath = dlg.FileName;
            }
        }

        private void SaveImportSite(Window dialog)
        {
            string exception = string.Empty;

            // Both paths are required before anything is read or written; otherwise an error box
            // is shown and nothing changes.
            if (string.IsNullOrEmpty(ImportFullPath) || string.IsNullOrEmpty(SaveFullPath))
            {
                MainViewModel.DialogBox(Testi.MissingSourceOrDest, Testi.Error, MessageBoxImage.Error);
                return;
            }

            MainViewModel.IsLegacyImport = true;
            // A null result means the index was empty or one of its test files could not be read
            // or parsed.
            Site = LoadLegacySite(ImportFullPath);

            if (Site != null)
            {
                // Wait cursor stays on through the site save and the per-test copy, and is cleared
                // on both exits below.
                Mouse.OverrideCursor = Cursors.Wait;

                // SaveNewSite reports failure as a non-empty message; an empty or null string is
                // treated as success.
                exception = ReportDataSource.SaveNewSite(Site, SaveFullPath);
                if (!string.IsNullOrEmpty(exception))
                {
                    Mouse.OverrideCursor = null;
                    MainViewModel.IsLegacyImport = false;
                    MainViewModel.DialogBox(exception, Testi.Error, MessageBoxImage.Error);
                    return;
                }

                Log.W($"---------- Caricamento dati per i {Site.Tests.Count} test presenti ----------");

                // Tests are saved in index order. Each test's legacy data is then copied between
                // folders built from the two paths.
                for (int i = 0; i < Site.Tests.Count; i++)
                {
                    Test test = Site.Tests[i];
                    Log.W($"---------- Test {i + 1}, Name: {test.Name}, Folder: {test.FolderName}");
                    ReportDataSource.SaveTest(test);
                    // Example: ImportFullPath C:\old\site.dat with FolderName TEST1 reads from
                    // C:\old\VERT1. SaveFullPath C:\new\job.sdmt writes to C:\new\job\TEST1.
                    // Replace turns every TEST back into VERT, undoing the mapping applied in
                    // LoadLegacySite.
                    LegacyMethods.LoadLegacyTestData(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(ImportFullPath), test.FolderName.Replace("TEST", "VERT")),
                        System.IO.Path.Combine(System.IO.Path.GetDirectoryName(SaveFullPath), System.IO.Path.GetFileNameWithoutExtension(SaveFullPath), test.FolderName), test);
                }

                MainViewModel.IsLegacyImport = false;
                Mouse.OverrideCursor = null;
                // Setting DialogResult closes the modal window and reports success to whoever
                // showed it.
                dialog.DialogResult = true;
            }
            else
            {
                MainViewModel.IsLegacyImport = false;
                // The window stays open, so the user can pick another source file and retry.
                MessageBox.Show(Testi.ImportError, Testi.TitleImportError, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The index format is as follows. Its first line is the site name, and every later line
        /// names a legacy test folder. Each folder holds a parameter file with the same name, read
        /// line by line at fixed positions. Any failure inside a test's processing abandons the
        /// whole site and returns null.
        /// </summary>
        private Site LoadLegacySite(string fullPath)
        {
            Site legacySite = null;
            string line;
            int lineCount = 0;
            // Order numbers tests from 1 in the sequence their folder lines appear in the index.
            int order = 1;

            Log.W("---------- Creazione sito da file legacy ----------");

            using (System.IO.StreamReader file = new System.IO.StreamReader(fullPath, System.Text.Encoding.Default))
            {
                while ((line = file.ReadLine()) != null)
                {
                    // The first index line becomes the site name; a Site exists only once this
                    // line has been read.
                    if (lineCount == 0)
                    {
                        legacySite = new Site();
                        legacySite.Name = line;
                    }
                    else
                    {
                        try
                        {
                            // Folder names are stored with VERT changed to TEST; for example,
                            // VERT3 is stored as TEST3.
                            Test test = new Test { FolderName = line.Replace("VERT", "TEST"), Order = order++ };

                            // Legge il file dei parametri e DEFINISCE IL SITO
                            string pathVert = System.IO.Path.GetDirectoryName(fullPath);
                            // The test file path is the index folder, then the folder name, then
                            // the folder name plus .dat. The variable line is reused by the inner
                            // reader below, so the folder name must be consumed before it.
                            pathVert = System.IO.Path.Combine(pathVert, line, line + ".dat");

                            Log.Wl($" Test L. path: {pathVert}");

                            int numRighe = 0;
                            int x;

                            using (System.IO.StreamReader testFile = new System.IO.StreamReader(pathVert, System.Text.Encoding.Default))
                            {
                                while ((line = testFile.ReadLine()) != null)
                                {
                                    switch (numRighe)
                                    {
                                        case 0:
                                            test.Name = line.Replace("VERT", "TEST");
                                            Log.Wl($" Test L. path: {test.Name}");
                                            break;
                                        case 1:
                                            // lineCount is 1 only for the first test, so firm,
                                            // customer, job and location come from the first test
                                            // file alone.
                                            if (lineCount == 1)
                                            {
                                                legacySite.Firm = line;
                                            }
                                            Log.Wl($" Test L. path: {legacySite.Firm}");
                                            break;
                                        case 2:
                                            if (lineCount == 1)
                                            {
                                                legacySite.Customer = line;
                                            }
                                            Log.Wl($" Test L. path: {legacySite.Customer}");
                                            break;
                                        case 3:
                                            if (lineCount == 1)
                                            {
                                                legacySite.Job = line;
                                            }
                                            Log.Wl($" Test L. path: {legacySite.Job}");
                                            break;
                                        case 4:
                                            if (lineCount == 1)
                                            {
                                                legacySite.Location = line;
                                            }
                                            Log.Wl($" Test L. path: {legacySite.Location}");
                                            break;
                                        case 5:
                                            test.Remark = line;
                                            Log.Wl($" Test L. path: {test.Remark}");
                                            break;
                                        case 6:
                                            // Dates are parsed with the Italian culture;
                                            // unparsable text falls back to today's date.
                                            if (DateTime.TryParse(line, Constants.CultureIT, System.Globalization.DateTimeStyles.AssumeLocal, out DateTime date))
                                            { test.Date = date; }
                                            else
                                            {
                                                test.Date = DateTime.Today;
                                            }
                                            Log.Wl($" Test L. path: {test.Date.ToString()}");
                                            break;
                                        case 7:
                                            double latitude = 0;
                                            double longitude = 0;
                                            // For example, "45.5 N - 9.2 E" splits on the dash
                                            // into "45.5 N" and "9.2 E". This gives latitude 45.5
                                            // and longitude 9.2. An S or W suffix negates the
                                            // value. With fewer than two parts, or an unparsable
                                            // number, the coordinate stays 0 because TryParse
                                            // writes 0 on failure.
                                            string[] coords = line.Split('-');
                                            if (coords.Length >= 2)
                                            {
                                                coords[0] = coords[0].Trim();
                                                coords[1] = coords[1].Trim();
                                                string[] valsplit = coords[0].Split(' ');
                                                if (valsplit.Length >= 1 && double.TryParse(valsplit[0], System.Globalization.NumberStyles.Number, Constants.CultureUS, out latitude))
                                                {
                                                    if (valsplit.Length > 1 && valsplit[1].ToUpper().Equals("S"))
                                                    {
                                                        latitude = -latitude;
                                                    }
                                                }

                                                valsplit = coords[1].Split(' ');
                                                if (valsplit.Length >= 1 && double.TryParse(valsplit[0], System.Globalization.NumberStyles.Number, Constants.CultureUS, out longitude))
                                                {
                                                    if (valsplit.Length > 1 && valsplit[1].ToUpper().Equals("W"))
                                                    {
                                                        longitude = -longitude;
                                                    }
                                                }
                                            }
                                            test.GPS.Latitude = latitude;
                                            test.GPS.Longitude = longitude;
                                            break;
                                        case 8:
                                            // Heights use US culture, so the decimal separator is
                                            // a dot; an unparsable line leaves Zabs or Zw
                                            // unchanged.
                                            if (double.TryParse(line, System.Globalization.NumberStyles.Number, Constants.CultureUS, out double zabs))
                                            {
                                                test.Zabs = zabs;
                                            }

                                            break;
                                        case 9:
                                            if (double.TryParse(line, System.Globalization.NumberStyles.Number, Constants.CultureUS, out double zw))
                                            {
                                                test.Zw = zw;
                                            }

                                            break;
                                        case 10:
                                            // The active flags keep the integer as written;
                                            // non-numeric lines leave the existing value.
                                            if (int.TryParse(line, out x)) test.IsDmtActive = x;
                                            break;
                                        case 11:
                                            if (int.TryParse(line, out x)) test.IsVsActive = x;
                                            break;
                                        case 12:
                                            if (int.TryParse(line, out x))
                                            {
                                                if (int.TryParse(line, out x))
                                                {
                                                    // Any integer text other than exactly "0" maps to 2;
                                                    // for example, "1" becomes 2, and "00" also becomes
                                                    // 2.
                                                    test.IsVpActive = line == "0" ? 0 : 2;
                                                }
                                            }
                                            break;
                                        case 13:
                                            if (int.TryParse(line, out x)) test.IsDissActive = x;
                                            break;
                                    }

                                    numRighe++;
                                }
                            }

                            // Gamma and U are loaded from the test's own folder, which is the
                            // directory of its parameter file.
                            test.Gamma = LegacyMethods.LoadLegacyGamma(System.IO.Path.GetDirectoryName(pathVert));
                            test.U = LegacyMethods.LoadLegacyU(System.IO.Path.GetDirectoryName(pathVert));

                            // Each test gets its default colour stored as a colour string.
                            System.Windows.Media.Color testColor = test.DefaultColor();
                            test.RGBColor = testColor.ToString();

                            legacySite.Tests.Add(test);
                        }
                        catch (IOException)
                        {
                            // Any error in a test's processing discards the partly built site; the
                            // caller then shows the import error.
                            return null;
                        }
                        catch (Exception)
                        {
                            return null;
                        }
                    }

                    lineCount++;
                }
            }

            // The result is null if the index file had no lines at all.
            return legacySite;
        }
    }
}
