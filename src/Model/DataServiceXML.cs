/*
 * Stores and restores the program's data as XML files on disk through XmlSerializer, with one load
 * and save pair for each kind of data: sites with their tests, application options, DMT
 * processings, calibrations, dissipations, inclinations, seismograms, True Interval and Pseudo
 * Interval processings, load cycles, graph definitions, graph pages and graph options. Each kind
 * lives under a fixed file name or subfolder of a folder the caller passes in, so a save and its
 * matching load must receive the same folder. Dissipation, load cycle and seismogram files take
 * their names from a depth or an ID, so that value decides which file is written and read back.
 * Apart from LoadSite, which returns null, loaders log failures and return a freshly constructed
 * default object, while savers return an empty string on success or an error message. Graph
 * definitions and graph pages are built in code, and pages refer to definitions by their Id
 * strings.
 */
using log4net;
using Sdmt.Classes;
using Sdmt.Properties;
using Sdmt.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Xml;
using System.Xml.Serialization;

namespace Sdmt.Model
{
    /// <summary>
    /// Classe che gestisce la serializzazione dei dati in formato XML
    /// </summary>
    public class DataServiceXML : IDataService
    {
        #region Test

        /// <summary>
        /// Carica i dati di un sito da un disco fisso
        /// </summary>
        /// <param name="siteName">Percorso del file XML da caricare</param>
        /// <returns>Restituisce un oggetto sito ripristinato</returns>
        public Site LoadSite(string siteName)
        {
            // Starts as null and stays null when the file is missing or any step below throws, so
            // this loader alone can hand back null rather than a default object, and callers must
            // check for it.
            Site site = null;
            // This serializer reads only the site index file; the variable is replaced with a Test
            // serializer before the per-test files are read.
            XmlSerializer serial = new XmlSerializer(typeof(SiteXML));
            try
            {
                if ( File.Exists ( siteName ))
                {
                    using ( StreamReader sr = new StreamReader ( siteName ))
                    {
                        // The site file only lists the tests; each test's data sits in its own
                        // subfolder beside the site file, which is the layout SaveSite writes.
                        SiteXML siteXML = ( SiteXML )serial.Deserialize ( sr );
                        ObservableCollection<Test> tests = new ObservableCollection<Test>();
                        serial = new XmlSerializer(typeof(Test));
                        // Test files are found relative to the site file's folder: baseFolder,
                        // then the entry's FolderName, then Constants.TestFileName. Moving the
                        // site file without its test subfolders makes the load fail.
                        string baseFolder = Path.GetDirectoryName(siteName);
                        // Orders are renumbered from 1 in the sequence the site file lists the
                        // tests, so three entries become Order 1, 2 and 3 whatever Order each test
                        // file stored.
                        int idx = 1;
                        foreach (TestXML t in siteXML.Tests)
                        {
                            // If one test file is missing or unreadable, the exception leaves the
                            // loop and is caught below, so site stays null and the whole site
                            // fails to load, not just that test.
                            using (StreamReader sr2 = new StreamReader(Path.Combine(baseFolder, t.FolderName, Constants.TestFileName)))
                            {
                                Test test = (Test)serial.Deserialize(sr2);
                                // FolderName comes from the site entry and overrides any value
                                // stored in the test file, keeping it equal to the folder the data
                                // was actually read from.
                                test.FolderName = t.FolderName;
                                test.Order = idx++;
                                // A -1 in any of the three display values resets all three to 0
                                // together. For example, DotSize 3, PlotType -1 and LineTickness 2
                                // all become 0.
                                if (test.DotSize == -1 || test.PlotType == -1 || test.LineTickness == -1)
                                {
                                    test.DotSize = 0;
                                    test.PlotType = 0;
                                    test.LineTickness = 0;
                                }
                                tests.Add(test);
                            }
                        }
                        // Built only after every listed test has loaded, so a partial site is
                        // never returned.
                        site = new Site(siteXML, tests);
                    }
                }
            }
            catch ( Exception ex )
            {
                // The format puts the site path in slot {2} after the exception message and the
                // inner exception message, which is empty when there is no inner exception.
                MainViewModel.log.Error(string.Format(Constants.CultureIT , "DataService.LoadSite({2}) - {0} / {1}" , ex.Message , (ex.InnerException != null ? ex.InnerException.Message : "") , siteName));
            }
            return site;
        }

        /// <summary>
        /// Salva i dati di un sito ed i suoi test in formato XML
        /// </summary>
        /// <param name="site">Dati del sito</param>
        /// <param name="siteName">Percorso del file del sito</param>
        /// <returns>Restituisce una stringa vuota se non ci sono stati errori, altrimenti il messaggio d'errore</returns>
        public string SaveSite(Site site , string siteName)
        {
            // Stays empty on full success; the return paths below fill it with an error text.
            string msg = string.Empty;
            // The directory of the site file is also the parent of every test subfolder written
            // below.
            string path = Path.GetDirectoryName ( siteName );
            SiteXML theSite = new SiteXML ( site );
            // A missing site folder is created first; if that fails, the method returns with a
            // prefixed message before writing anything.
            if ( !Directory.Exists ( path ))
            {
                try
                {
                    Directory.CreateDirectory ( path );
                }
                catch ( Exception ex )
                {
                    MainViewModel.log.Error(string.Format(Constants.CultureIT , "SaveSite() - {0}" , ex.Message ));
                    msg = string.Format ( Constants.CultureIT , "SaveSite - Errore: {0}" , ex.Message );
                    return msg;
                }
            }
            XmlSerializer serial = new XmlSerializer(typeof(SiteXML));
            try
            {
                // The false argument overwrites any existing file instead of appending to it.
                using ( StreamWriter sw = new StreamWriter ( siteName , false ))
                {
                    serial.Serialize ( sw , theSite );
                }
            }
            catch ( Exception ex )
            {
                // When the site file cannot be written, no test is saved, and the bare exception
                // message is returned without the prefix used for folder errors above.
                MainViewModel.log.Error(string.Format(Constants.CultureIT , "SaveSite() - {0}" , ex.Message ));
                msg = ex.Message;
                return msg;
            }
            // The same variable now holds a serializer for Test, reused for every test in the
            // loop.
            serial = new XmlSerializer(typeof(Test));
            // Tests are written in ascending Order; OrderBy yields a sorted sequence without
            // reordering site.Tests.
            foreach ( Test test in site.Tests.OrderBy(x => x.Order) )
            {
                string testFolder = Path.Combine ( path , test.FolderName );
                // Each test gets its own subfolder named by FolderName, the name LoadSite later
                // combines with the site folder.
                if ( !Directory.Exists ( testFolder ))
                {
                    try
                    {
                        Directory.CreateDirectory ( testFolder );
                    }
                    catch ( Exception ex )
                    {
                        // A test whose folder cannot be created is logged and skipped with
                        // continue, and the remaining tests are still attempted.
                        MainViewModel.log.Error(string.Format(Constants.CultureIT , "SaveSite() - {0}" , ex.Message ));
                        msg = ex.Message;
                        continue;
                    }
                }
                string fname = Path.Combine ( testFolder , Constants.TestFileName );
                // Only IOException is caught here, so any other exception thrown while writing a
                // test leaves the method and reaches the caller.
                try
                {
                    using ( StreamWriter sw = new StreamWriter ( fname , false ))
                    {
                        serial.Serialize ( sw , test );
                    }
                }
                catch (System.IO.IOException ex)
                {
                    // Written through Log.WriteLog rather than MainViewModel.log, so these
                    // failures appear in that log only.
                    Log.WriteLog("135", "DataServixeXML", "Errore importazione test - " + ex.Message);
                    // Overwrites any earlier message, so when several tests fail the caller
                    // receives only the last error text.
                    msg = ex.Message;
                }
            }
            // Empty unless a test folder could not be created or a test file could not be
            // written.
            return msg;
        }
        #endregion

        #region Application options

        /// <summary>
        /// Carica le opzioni relative all'applicazione
        /// </summary>
        /// <param name="path">Percorso opzioni applicazione</param>
        /// <returns>Restituisce le opzioni caricate</returns>
        public ApplicationOptions LoadOptions(string path)
        {
            // Returned unchanged when the options file is missing or cannot be read, so first runs
            // get default options.
            ApplicationOptions options = new ApplicationOptions();
            XmlSerializer serial = new XmlSerializer(typeof(ApplicationOptions));
            try
            {
                // The file sits in an Sdmt subfolder of the given folder, the same place
                // SaveOptions writes; path is reassigned here, so the log line below shows the
                // Sdmt folder.
                path = Path.Combine ( path , "Sdmt" );
                string fname = Path.Combine(path, "ApplicationOptions.xml");
                if ( File.Exists ( fname ))
                {
                    using ( StreamReader sr = new StreamReader ( fname ))
                    {
                        options = ( ApplicationOptions )serial.Deserialize ( sr );
                    }
                }
            }
            catch ( Exception ex )
            {
                MainViewModel.log.Error(string.Format(Constants.CultureIT , "DataService.LoadOptions({2}) - {0} / {1}" , ex.Message , (ex.InnerException != null ? ex.InnerException.Message : "") , path ));
            }
            return options;
        }

        /// <summary>
        /// Salva le opzioni relative all'applicazione
        /// </summary>
        /// <param name="dati">Opzioni da salvare</param>
        /// <param name="path">Percorso dati applicazione</param>
        /// <returns>Restituisce una stringa vuota se non ci sono errori altrimenti il messaggio di errore</returns>
        public string SaveOptions(ApplicationOptions dati , string path)
        {
            string msg = string.Empty;
            // The base folder must already exist; only the Sdmt subfolder beneath it is created by
            // this method.
            if ( !Directory.Exists ( path ))
            {
                msg = string.Format ( Constants.CultureIT , "SaveOptions - {0}" , string.Format ( Constants.CultureIT , Testi.fmt_CartellaInesistente , path ));
                return msg;
            }
            path = Path.Combine ( path , "Sdmt" );
            if ( !Directory.Exists ( path ) )
            {
                // This creation is outside the try block, so an exception from it reaches the
                // caller instead of becoming a returned message.
                Directory.CreateDirectory ( path );
            }
            string fname = Path.Combine(path, "ApplicationOptions.xml");
            XmlSerializer serial = new XmlSerializer(typeof(ApplicationOptions));
            try
            {
                using ( StreamWriter sw = new StreamWriter ( fname , false ))
                {
                    serial.Serialize ( sw , dati );
                }
            }
            catch ( Exception ex )
            {
                MainViewModel.log.Error(string.Format(Constants.CultureIT , "SaveOptions() - {0}" , ex.Message ));
                // The returned text combines the method tag, the localized Testi.Error word and
                // the exception message, while the log gets only the exception message.
                msg = string.Format ( Constants.CultureIT , "SaveOptions - {0}: {1}" , Testi.Error , ex.Message );
                return msg;
            }
            return msg;
        }

        #endregion


        #region Elaborazioni

        /// <summary>
        /// Verifica se un file è una elaborazione DMT
        /// </summary>
        /// <param name="filename">Path del file da controllare</param>
        /// <returns>Restitusice true se il file è una elaborazione DMT</returns>
        public bool IsDmt ( string filename )
        {
            bool ret = false;
            // A missing file returns false without trying to parse anything.
            if ( File.Exists ( filename ))
            {
                try
                {
                    // Only the root element is checked: the document is parsed as XML but not
                    // deserialized into Dmt, so any file whose root is named Dmt passes even if
                    // its content would not load.
                    System.Xml.Linq.XElement f = System.Xml.Linq.XElement.Load ( filename );
                    // The comparison uses the local name, ignoring any namespace, and ignores
                    // case, so Dmt, DMT and dmt roots all return true while a Site root returns
                    // false.
                    return f != null && f.Name != null && String.Compare ( f.Name.LocalName , "Dmt" , StringComparison.InvariantCultureIgnoreCase ) == 0;
                }
                catch ( Exception ex )
                {
                    string s = ex.Message;
                }
            }
            // Reached when the file is missing or when loading threw, for instance on malformed
            // XML, so both cases give false.
            return ret;
        }

        /// <summary>
        /// Carica i dati di una elaborazione da un disco fisso
        /// </summary>
        /// <param name="folder">Cartella dell'elaborazione</param>
        /// <returns>Restituisce un oggetto Dmt ripristinato</returns>
        public Dmt LoadDmt(string folder)
        {
            // The folder form always reads DMT.dat, the name SaveDmt writes into the same folder.
            return LoadDmtFile(Path.Combine(folder, "DMT.dat"));
        }

        /// <summary>
        /// Carica i dati di una elaborazione da un disco fisso
        /// </summary>
        /// <param name="filename">Percorso del file XML da caricare</param>
        /// <returns>Restituisce un oggetto Dmt ripristinato</returns>
        public Dmt LoadDmtFile(string filename)
        {
            // A missing or unreadable file yields this default instance, so callers cannot tell a
            // failed load from an empty processing except through the log.
            Dmt dmt = new Dmt();
            XmlSerializer serial = new XmlSerializer(typeof(Dmt));
            try
            {
                if ( File.Exists ( filename ))
                {
                    using ( StreamReader sr = new StreamReader ( filename ))
                    {
                        dmt = (Dmt)serial.Deserialize(sr);
                    }
                }
            }
            catch ( Exception ex )
            {
                MainViewModel.log.Error(string.Format(Constants.CultureIT , "DataService.LoadDmtFile({2}) - {0} / {1}" , ex.Message , (ex.InnerException != null ? ex.InnerException.Message : "") , filename ));
            }
            return dmt;
        }

        /// <summary>
        /// Salva i dati di un DMT in formato XML
        /// </summary>
        /// <param name="dati">Parametri dell' elaborazione DMT</param>
        /// <param name="path">Percorso di salvataggio</param>
        /// <returns>Restituisce una stringa vuota se non ci sono stati errori, altrimenti il messaggio d'errore</returns>
        public string SaveDmt(Dmt dati, string path)
        {
            string msg = string.Empty;
            // Unlike SaveSite, this saver does not create the folder; the caller must make it
            // beforehand or receive the folder message.
            if ( !Directory.Exists ( path ))
            {
                msg = string.Format ( Constants.CultureIT , "SaveElabDMT - {0}" , string.Format ( Constants.CultureIT , Testi.fmt_CartellaInesistente , path ));
                return msg;
            }
            // Fixed file name shared with LoadDmt; a second save into the same folder replaces the
            // previous processing.
            string fname = Path.Combine(path, "DMT.dat");
            XmlSerializer serial = new XmlSerializer(typeof(Dmt));
            try
            {
                using ( StreamWriter sw = new StreamWriter ( fname , false ))
                {
                    serial.Serialize ( sw , dati );
                }
            }
            catch ( Exception ex )
            {
                // Log lines and the returned message use the tag SaveElabDMT, which is the text to
                // search for in the log.
                MainViewModel.log.Error(string.Format(Constants.CultureIT , "SaveElabDMT() - {0}" , ex.Message ));
                msg = string.Format ( Constants.CultureIT , "SaveElabDMT - {0}: {1}" , Testi.Error , ex.Message );
                return msg;
            }
            return msg;
        }
        #endregion

        #region Calibrazioni

        /// <summary>
        /// Carica le calibrazioni per la processazione dati DMT
        /// </summary>
        /// <param name="path">Percorso delle correzioni</param>
        /// <returns>Restituisce un oggetto CalibrazioneDmt ripristinato</returns>
        public CalibrazioneDmt LoadCalibrationDmt(string path)
        {
            // Default calibration returned when Calibrazione.dat is missing or fails to
            // deserialize.
            CalibrazioneDmt c = new CalibrazioneDmt();
            XmlSerializer serial = new XmlSerializer(typeof(CalibrazioneDmt));
            try
            {
                // Calibrazione.dat is read from the folder itself, matching the name
                // SaveCalibrationDmt writes.
                string fname = Path.Combine(path, "Calibrazione.dat");
                if ( File.Exists ( fname ))
                {
                    using ( StreamReader sr = new StreamReader ( fname ))
                    {
                        c = ( CalibrazioneDmt )serial.Deserialize ( sr );
                    }
                }
            }
            catch ( Exception ex )
            {
                MainViewModel.log.Error(string.Format(Constants.CultureIT , "DataService.LoadCalibrationDmt({2}) - {0} / {1}" , ex.Message , (ex.InnerException != null ? ex.InnerException.Message : "") , path ));
            }
            return c;
        }

        /// <summary>
        /// Salva un set di correzioni in formato XML
        /// </summary>
        /// <param name="dati">Parametri delle correzioni</param>
        /// <param name="path">Percorso di salvataggio</param>
        /// <returns>Restituisce una stringa vuota se non ci sono stati errori, altrimenti il messaggio d'errore</returns>
        public string SaveCalibrationDmt(CalibrazioneDmt dati, string path)
        {
            string msg = string.Empty;
            // The folder is not created here; a missing folder returns the formatted message
            // before any file is touched.
            if ( !Directory.Exists ( path ))
            {
                msg = string.Format ( Constants.CultureIT , "SaveCalibrationDMT - {0}" , string.Format ( Constants.CultureIT , Testi.fmt_CartellaInesistente , path ));
                return msg;
            }
            string fname = Path.Combine(path, "Calibrazione.dat");
            // Written with the serializer's default namespace declarations, since no
            // XmlSerializerNamespaces is passed as in the dissipation and seismogram savers.
            XmlSerializer serial = new XmlSerializer(typeof(CalibrazioneDmt));
            try
            {
                using ( StreamWriter sw = new StreamWriter ( fname , false ))
                {
                    serial.Serialize ( sw , dati );
                }
            }
            catch ( Exception ex )
            {
                MainViewModel.log.Error(string.Format(Constants.CultureIT , "SaveCalibrationDMT() - {0}" , ex.Message ));
                msg = string.Format ( Constants.CultureIT , "SaveCalibrationDMT - {0}: {1}" , Testi.Error , ex.Message );
                return msg;
            }
            return msg;
        }
        #endregion

        #region Dissipazioni

        /// <summary>
        /// Carica la lista delle dissipazioni
        /// </summary>
        /// <param name="path">Percorso del file DISS.dat</param>
        public ListaDissipazioni LoadDissipazioni(string path)
        {
            // The dissipation list file DISS.dat lives directly in the given folder, not in the
            // DISS subfolder that holds the individual .dis files.
            ListaDissipazioni dati = new ListaDissipazioni();
            XmlSerializer serial = new XmlSerializer(typeof(ListaDissipazioni));
            try
            {
                string fname = Path.Combine(path, "DISS.dat");
                if ( File.Exists ( fname ))
                {
                    using ( StreamReader sr = new StreamReader ( fname ))
                    {
                        // A present but invalid file is logged below and the empty default list is
                        // returned.
                        dati = ( ListaDissipazioni )serial.Deserialize ( sr );
                    }
                }
            }
            catch ( Exception ex )
            {
                MainViewModel.log.Error(string.Format(Constants.CultureIT , "DataService.LoadDissipazioni({2}) - {0} / {1}" , ex.Message , (ex.InnerException != null ? ex.InnerException.Message : "") , path ));
            }
            return dati;
        }

        /// <summary>
        /// Carica una dissipazione
        /// </summary>
        /// <param name="path">Cartella della dissipazione</param>
        /// <param name="zd">Profondità</param>
        /// <returns></returns>
        public Dissipazione LoadDissipazione(string path, double zd)
        {
            Dissipazione dissipazione = new Dissipazione();
            // With create false, loading never creates the DISS subfolder; an empty result means
            // the base folder or its DISS subfolder is missing.
            string fld = DissipazionePathExists(path, false);
            if (String.IsNullOrEmpty(fld))
            {
                string s1 = string.Format(Constants.CultureIT, "LoadDissipazione({0:F2}) - {1}", zd,
                                   string.Format(Constants.CultureIT, Testi.fmt_CartellaInesistente, path));
                MainViewModel.log.Warn(s1);
                return dissipazione;
            }
            // The file name is the depth times 100, rounded to an integer and padded to five
            // digits: zd 3.2 gives 320 and 00320.dis, zd 12.5 gives 1250 and 01250.dis. Depths
            // that round to the same hundredth share one file.
            string fname = Path.Combine(fld, string.Format("{0:D5}.dis", (int)Math.Round(zd * 100)));
            // Delegates to the filename overload, which adds its own missing-file warning and
            // deserialization error handling.
            dissipazione = LoadDissipazione(fname);
            return dissipazione;
        }

        /// <summary>
        /// Carica una dissipazione
        /// </summary>
        /// <param name="dataPath">Cartella della dissipazione</param>
        /// <param name="zd">Profondità</param>
        /// <returns></returns>
        public Dissipazione LoadDissipazioneInFolder(string dataPath, double zd)
        {
            Dissipazione dissipazione = new Dissipazione();
            // Here dataPath is the folder that holds the .dis files directly: no DISS subfolder is
            // appended and nothing is created.
            if (String.IsNullOrEmpty(dataPath) || !Directory.Exists(dataPath))
            {
                string s1 = string.Format(Constants.CultureIT, "LoadDissipazioneInFolder({0:F2}) - {1}", zd, string.Format(Constants.CultureIT, Testi.fmt_CartellaInesistente, dataPath));
                MainViewModel.log.Warn(s1);
                return dissipazione;
            }
            // Same naming rule as LoadDissipazione(path, zd), so both overloads find the file
            // SaveDissipazione writes for the same depth.
            string fname = Path.Combine(dataPath, string.Format("{0:D5}.dis", (int)Math.Round(zd * 100)));
            dissipazione = LoadDissipazione(fname);
            return dissipazione;
        }

        /// <summary>
        /// Carica una dissipazione
        /// </summary>
        /// <param name="filename">Percorso del file dissipazione</param>
        /// <returns></returns>
        public Dissipazione LoadDissipazione(string filename)
        {
            Dissipazione dissipazione = new Dissipazione();
            // A missing file is logged as a warning, not an error, and the empty default
            // dissipation is returned.
            if ( !File.Exists ( filename ))
            {
                string s1 = string.Format(Constants.CultureIT, "LoadDissipazione({0}) - File inesistente", filename );
                MainViewModel.log.Warn(s1);
                return dissipazione;
            }
            XmlSerializer serial = new XmlSerializer(typeof(Dissipazione));
            try
            {
                using ( StreamReader sr = new StreamReader ( filename ))
                {
                    dissipazione = ( Dissipazione )serial.Deserialize ( sr );
                }
            }
            catch ( Exception ex )
            {
                // Deserialization failures are logged as errors; the default instance created
                // above is still returned.
                MainViewModel.log.Error(string.Format(Constants.CultureIT , "LoadDissipazione({2}) - {0} / {1}" , ex.Message , (ex.InnerException != null ? ex.InnerException.Message : "") , filename ));
            }
            return dissipazione;
        }

        /// <summary>
        /// Salva una dissipazione in formato XML
        /// </summary>
        /// <param name="dissipazione">Parametri della dissipazione</param>
        /// <param name="path">Percorso di salvataggio</param>
        /// <returns>Restituisce una stringa vuota se non ci sono stati errori, altrimenti il messaggio d'errore</returns>
        public string SaveDissipazione(Dissipazione dissipazione, string path)
        {
            string msg = string.Empty;
            // A null dissipation returns a message without touching the disk, which also keeps ZD
            // from being read below.
            if ( dissipazione == null )
            {
                msg = "SaveDissipazione() - dati mancanti";
                MainViewModel.log.Warn(msg);
                return msg;
            }
            // With create true the DISS subfolder is made when the base folder exists; a missing
            // base folder or a failed creation gives an empty result and the message below.
            string fld = DissipazionePathExists(path, true );
            if (string.IsNullOrEmpty(fld))
            {
                msg = string.Format(Constants.CultureIT, "SaveDissipazione - {0}", string.Format(Constants.CultureIT, Testi.fmt_CartellaInesistente, path));
                MainViewModel.log.Warn(msg);
                return msg;
            }
            // The name comes from dissipazione.ZD with the rounding the loaders use, so saving ZD
            // 3.2 writes 00320.dis, which LoadDissipazione(path, 3.2) reads back; another
            // dissipation at the same depth overwrites it.
            string fname = Path.Combine ( fld , string.Format("{0:D5}.dis", (int)Math.Round ( dissipazione.ZD * 100 )));
            XmlSerializer serial = new XmlSerializer(typeof(Dissipazione));
            // Mapping the empty prefix to the empty namespace stops XmlSerializer from adding the
            // xmlns:xsi and xmlns:xsd declarations to the root element.
            XmlSerializerNamespaces xmlnsEmpty = new XmlSerializerNamespaces();
            xmlnsEmpty.Add("", "");
            try
            {
                using ( StreamWriter sw = new StreamWriter ( fname , false ))
                {
                    serial.Serialize ( sw , dissipazione, xmlnsEmpty);
                }
            }
            catch ( Exception ex )
            {
                MainViewModel.log.Error(string.Format(Constants.CultureIT, "SaveDissipazione({0:F2}) - {1}", dissipazione.ZD, ex.Message));
                msg = string.Format ( Constants.CultureIT , "SaveDissipazione({0:F2}) - {1}: {2}" , dissipazione.ZD , Testi.Error , ex.Message );
                return msg;
            }
            return msg;
        }

        /// <summary>
        /// Verifica se il percorso per i dati delle dissipazioni esiste
        /// </summary>
        /// <param name="path">Cartella della dissipazione</param>
        /// <param name="create">Flag di creazione se la cartella non esiste</param>
        /// <returns>Restituisce la cartella di lavoro</returns>
        private string DissipazionePathExists(string path, bool create )
        {
            // Returns the DISS subfolder path or null; null comes back when the base folder is
            // missing, when DISS is missing and create is false, or when creating it threw, since
            // that exception is swallowed.
            string folder = null;
            if ( Directory.Exists ( path ))
            {
                // The subfolder name DISS is fixed; the load and save paths both resolve through
                // this helper or reuse the same folder.
                string p = Path.Combine ( path , "DISS" );
                if ( Directory.Exists ( p ))
                {
                    folder = p;
                }
                else if (create)
                {
                    try
                    {
                        Directory.CreateDirectory(p);
                        folder = p;
                    }
                    catch
                    { }
                }
            }
            return folder;
        }
        #endregion

        #region Inclinazioni

        /// <summary>
        /// Carica la lista delle inclinazioni
        /// </summary>
        /// <param name="path">Percorso del file INCL.dat</param>
        public ListaInclinazioni LoadInclinazioni(string path)
        {
            // Default list returned when INCL.dat is missing or unreadable.
            ListaInclinazioni dati = new ListaInclinazioni();
            XmlSerializer serial = new XmlSerializer(typeof(ListaInclinazioni));
            try
            {
                // INCL.dat is read directly from the given folder, the same name SaveInclinazioni
                // writes.
                string fname = Path.Combine ( path , "INCL.dat" );
                if ( File.Exists ( fname ))
                {
                    using ( StreamReader sr = new StreamReader ( fname ))
                    {
                        dati = ( ListaInclinazioni )serial.Deserialize ( sr );
                    }
                }
            }
            catch ( Exception ex )
            {
                MainViewModel.log.Error(string.Format(Constants.CultureIT , "DataService.LoadInclinazioni({2}) - {0} / {1}" , ex.Message , (ex.InnerException != null ? ex.InnerException.Message : "") , path ));
            }
            return dati;
        }


        /// <summary>
        /// Salva una inclinazione in formato XML
        /// </summary>
        /// <param name="dati">Parametri della inclinazione</param>
        /// <param name="path">Percorso di salvataggio</param>
        /// <returns>Restituisce una stringa vuota se non ci sono stati errori, altrimenti il messaggio d'errore</returns>
        public string SaveInclinazioni(ListaInclinazioni dati, string path)
        {
            string msg = string.Empty;
            // Requires an existing folder and does not create one.
            if ( !Directory.Exists ( path ))
            {
                msg = string.Format ( Constants.CultureIT , "SaveInclinazioni - {0}" , string.Format ( Constants.CultureIT , Testi.fmt_CartellaInesistente , path ));
                return msg;
            }
            string fname = Path.Combine ( path , "INCL.dat" );
            XmlSerializer serial = new XmlSerializer(typeof(ListaInclinazioni));
            // Suppresses the xsi and xsd namespace declarations, as the other list savers in this
            // file do.
            XmlSerializerNamespaces xmlnsEmpty = new XmlSerializerNamespaces();
            xmlnsEmpty.Add("", "");
            try
            {
                using ( StreamWriter sw = new StreamWriter ( fname , false ))
                {
                    serial.Serialize ( sw , dati, xmlnsEmpty);
                }
            }
            catch ( Exception ex )
            {
                MainViewModel.log.Error(string.Format(Constants.CultureIT , "SaveInclinazioni() - {0}" , ex.Message ));
                msg = string.Format ( Constants.CultureIT , "SaveInclinazioni - {0}: {1}" , Testi.Error , ex.Message );
                return msg;
            }
            return msg;
        }

        #endregion

        #region Sismic (DST,DHT,CH,CHM,CU)

        /// <summary>
        /// Carica i sismogrammi presenti in una cartella
        /// </summary>
        /// <param name="dataFolder">Cartella dei sismogrammi</param>
        /// <param name="headerOnly">Flag che indica di caricare solo l'intestazione</param>
        /// <returns>Restituisce la lista dei sismogrammi ripristinati</returns>
        public List<SeismicData> LoadSismogrammi(string dataFolder, bool headerOnly)
        {
            // Flat-folder variant: every .sdm file at the top level of dataFolder is loaded, and
            // subfolders are not searched.
            List<SeismicData> sismogrammi = new List<SeismicData>();
            if ( Directory.Exists ( dataFolder ))
            {
                try
                {
                    // EnumerateFiles gives no guaranteed order, so the list follows the file
                    // system's order; callers needing ID order must sort.
                    foreach ( string file in Directory.EnumerateFiles ( dataFolder , "*.sdm" , SearchOption.TopDirectoryOnly ))
                    {
                        SeismicData sismogramma = LoadSismogramma ( file , headerOnly );
                        // Guards against a null result before adding it to the list.
                        if ( sismogramma != null )
                        {
                            sismogrammi.Add ( sismogramma );
                        }
                    }
                }
                catch ( Exception ex )
                {
                    // When an exception escapes the loop, it is logged and the seismograms added
                    // before the failure are still returned, giving a partial list.
                    MainViewModel.log.Error(string.Format(Constants.CultureIT , "DataService.LoadSismogrammi({2}, {3}) - {0} / {1}" , ex.Message , (ex.InnerException != null ? ex.InnerException.Message : "") , dataFolder , headerOnly ));
                }
            }
            return sismogrammi;
        }

        /// <summary>
        /// Carica i sismogrammi di un tipo di onda
        /// </summary>
        /// <param name="path">Cartella di base del processo</param>
        /// <param name="waveType">Tipo di onda (H o V)</param>
        /// <param name="headerOnly">Flag che indica di caricare solo l'intestazione</param>
        /// <returns>Restituisce la lista dei sismogrammi ripristinati</returns>
        public List<SeismicData> LoadSismogrammi(string path, string waveType, bool headerOnly )
        {
            List<SeismicData> sismogrammi = new List<SeismicData>();
            // The data folder is the base folder plus V and the wave type, so waveType H gives
            // path\VH, the folder SismogrammaPathExists creates when saving.
            string dataPath = Path.Combine ( path , string.Format(Constants.CultureIT , "V{0}" , waveType ));
            if ( Directory.Exists ( dataPath ))
            {
                try
                {
                    bool redo = true;
                    int count = 0;
                    while ( redo )
                    {
                        count++;
                        redo = false;
                        foreach ( string file in Directory.EnumerateFiles ( dataPath , "*.sdm" , SearchOption.TopDirectoryOnly ))
                        {
                            // Each file goes through LoadSismogramma's retry loop, so one file
                            // that keeps failing adds about ten seconds of waiting to the whole
                            // load.
                            SeismicData sismogramma = LoadSismogramma ( file , headerOnly );
                            if ( sismogramma != null )
                            {
                                sismogrammi.Add ( sismogramma );
                            }
                        }
                    }
                }
                catch ( Exception ex )
                {
                    MainViewModel.log.Error(string.Format(Constants.CultureIT , "DataService.LoadSismogrammi({2}, {3}, {4}) - {0} / {1}" , ex.Message , (ex.InnerException != null ? ex.InnerException.Message : "") , path , waveType , headerOnly ));
                    // The same text is written both to MainViewModel.log and through
                    // Classes.Log.W.
                    Classes.Log.W(string.Format(Constants.CultureIT, "DataService.LoadSismogrammi({2}, {3}, {4}) - {0} / {1}", ex.Message, (ex.InnerException != null ? ex.InnerException.Message : ""), path, waveType, headerOnly));
                }
            }
            return sismogrammi;
        }

        /// <summary>
        /// Carica i dati di un sismogramma da un disco fisso
        /// </summary>
        /// <param name="dataPath">Percorso del file XML da caricare</param>
        /// <param name="headerOnly">Flag che indica di caricare solo l'intestazione</param>
        /// <returns>Restituisce un oggetto SeismicData ripristinato</returns>
        public SeismicData LoadSismogramma(string dataPath, bool headerOnly)
        {
            // HeaderOnly is set on the type, not on this call, so the setting is process-wide and
            // stays in force for any later deserialization until someone changes it.
            SeismicData.HeaderOnly = headerOnly;
            // Returned as is when every attempt fails, so callers receive an empty seismogram
            // rather than null.
            SeismicData dati = new SeismicData();
            XmlSerializer serial = new XmlSerializer(typeof(SeismicData));
            // eseguo al massimo maxTries tentativi di caricamento del file sismogramma
            int maxTries = 10;
            // ogni tentativo viene effettuato dopo una attesa di sleepBeforeRetry millisecondi
            int sleepBeforeRetry = 1000;
            // Counts failed attempts only for the retry message; the loop bound comes from i.
            int nTries = 1;
            string[] fileNameArr = dataPath.Split(Path.DirectorySeparatorChar);
            // The last path segment is used only to name the file in the retry message.
            string fileName = fileNameArr[fileNameArr.Length - 1];
            // Tries up to maxTries times: the break after the try ends the loop on the first
            // success, while a failure sleeps and continues, so after the tenth failure the loop
            // ends and the default dati is returned.
            for ( int i = 1; i <= maxTries; i++ )
            {
                try
                {
                    // A new reader is opened on each attempt, and the using block disposes it
                    // before the next retry.
                    using ( StreamReader sr = new StreamReader ( dataPath ))
                    {
                        dati = ( SeismicData )serial.Deserialize ( sr );
                        // The trigger type follows which trigger element is present, checked in
                        // order: automatic gives 0, external 1, immediate 2. If automatic and
                        // external are both present the result is 0; if none is present
                        // TriggerType keeps its deserialized value.
                        if ( dati.AutomaticTrigger != null )
                        {
                            dati.TriggerType = 0;
                        }
                        else if ( dati.ExternalTrigger != null )
                        {
                            dati.TriggerType = 1;
                        }
                        else if ( dati.ImmediateTrigger != null )
                        {
                            dati.TriggerType = 2;
                        }
                        int id;
                        // The ID is taken from the file name when it is a whole number, so 42.sdm
                        // gives ID 42, matching the {ID}.sdm name SaveSismogramma writes; a
                        // non-numeric name keeps the stored ID.
                        if ( Int32.TryParse ( Path.GetFileNameWithoutExtension ( dataPath ) , out id  ))
                        {
                            dati.ID = id;
                        }
                    }
                }
                catch (Exception ex) when (i <= maxTries)
                {
                    // Switches the application cursor to the wait cursor while a retry is pending.
                    Mouse.OverrideCursor = Cursors.Wait;
                    // Logs the exception with its stack trace, then a second line giving the
                    // attempt number and file name.
                    MainViewModel.log.Error(string.Format(Constants.CultureIT, "LoadSismogramma() - {0}", ex.Message), ex);
                    string msg = string.Format(Constants.CultureIT, "Tentativo fallito n. {0}. Errore di I/O durante il caricamento del file {1}. Riprovo...", nTries, fileName);
                    MainViewModel.log.Error(msg);
                    nTries++;
                    // Thread.Sleep blocks the calling thread for one second before the next
                    // attempt, so ten failures block it for about ten seconds.
                    Thread.Sleep(sleepBeforeRetry);
                    continue;
                }
                // Reached only when the try block completed, which ends the retries.
                break;
            }
            return dati;
        }

        /// <summary>
        /// Salva i dati di un sismogramma in formato XML
        /// </summary>
        /// <param name="dati">Parametri del sismogramma</param>
        /// <param name="path">Percorso di salvataggio</param>
        /// <returns>Restituisce una stringa vuota se non ci sono stati errori, altrimenti il messaggio d'errore</returns>
        public string SaveSismogrammi(List<SeismicData> dati, string path, string waveType ) 
        {
            string msg = string.Empty;
            // Resolves or creates path\V{waveType} once for the whole batch before any file is
            // written.
            string fld = SismogrammaPathExists(path, waveType, true );
            if (string.IsNullOrEmpty(fld))
            {
                // The message names the base path passed in, not the V subfolder that could not be
                // found or created.
                msg = string.Format(Constants.CultureIT, "SaveSismogramma - {0}", string.Format(Constants.CultureIT, Testi.fmt_CartellaInesistente, path));
            }
            else
            {
                // Files are written in list order and the loop stops at the first failure, leaving
                // earlier files in place; an empty list returns an empty string.
                foreach ( SeismicData data in dati )
                {
                    msg = SaveSismogramma(data, fld);
                    if ( !string.IsNullOrEmpty ( msg ))
                    {
                        return msg;
                    }
                }
            }
            return msg;
        }

        /// <summary>
        /// Salva i dati di un sismogramma in formato XML
        /// </summary>
        /// <param name="dati">Parametri del sismogramma</param>
        /// <param name="path">Percorso di salvataggio</param>
        /// <returns>Restituisce una stringa vuota se non ci sono stati errori, altrimenti il messaggio d'errore</returns>
        public string SaveSismogramma(SeismicData dati, string path, string waveType)
        {
            string msg = string.Empty;
            // Single-seismogram form: resolves the wave-type folder with creation enabled, then
            // delegates to the private overload.
            string fld = SismogrammaPathExists(path, waveType, true );
            if (string.IsNullOrEmpty(fld))
            {
                msg = string.Format(Constants.CultureIT, "SaveSismogramma - {0}", string.Format(Constants.CultureIT, Testi.fmt_CartellaInesistente, path ));
            }
            else
            {
                msg = SaveSismogramma(dati, fld);
            }
            return msg;
        }

        /// <summary>
        /// Salva i dati di un sismogramma in formato XML
        /// </summary>
        /// <param name="dati">Parametri del sismogramma</param>
        /// <param name="dataPath">Percorso di salvataggio</param>
        /// <returns>Restituisce una stringa vuota se non ci sono stati errori, altrimenti il messaggio d'errore</returns>
        private string SaveSismogramma(SeismicData dati, string dataPath)
        {
            string msg = string.Empty;
            // The file name is the ID followed by .sdm, for instance 42.sdm, so two seismograms
            // with the same ID overwrite each other in the same folder.
            string fname = Path.Combine ( dataPath , string.Format ( Constants.CultureIT , "{0}.sdm" , dati.ID ));
            XmlSerializer serial = new XmlSerializer(typeof(SeismicData));
            XmlSerializerNamespaces xmlnsEmpty = new XmlSerializerNamespaces();
            // Suppresses the xsi and xsd namespace declarations on the seismogram root element.
            xmlnsEmpty.Add("", "");
            try
            {
                using ( StreamWriter sw = new StreamWriter ( fname , false ))
                {
                    serial.Serialize ( sw , dati, xmlnsEmpty);
                }
            }
            catch ( Exception ex )
            {
                MainViewModel.log.Error(string.Format(Constants.CultureIT , "SaveSismogramma() - {0}" , ex.Message ));
                msg = string.Format ( Constants.CultureIT , "SaveSismogramma - {0}: {1}" , Testi.Error , ex.Message );
                return msg;
            }
            return msg;
        }

        /// <summary>
        /// Verifica se il percorso per i dati sismici esiste
        /// </summary>
        /// <param name="path">Cartella di basse del processo</param>
        /// <param name="waveType">Wave Type (H/V)</param>
        /// <param name="create">Flag di creazione se la cartella non esiste</param>
        /// <returns>Restituisce la cartella di lavoro</returns>
        private string SismogrammaPathExists(string path, string waveType, bool create)
        {
            // Same null rules as DissipazionePathExists: a missing base folder, a missing
            // subfolder with create false, or a swallowed creation error all return null.
            string folder = null;
            if ( Directory.Exists ( path ))
            {
                // The subfolder is V followed by the wave type, for instance VH or VV, the same
                // name the loaders build.
                string p = Path.Combine ( path , string.Format ( Constants.CultureIT , "V{0}" , waveType ));
                if ( Directory.Exists ( p ))
                {
                    folder = p;
                }
                else if (create)
                {
                    try
                    {
                        Directory.CreateDirectory(p);
                        folder = p;
                    }
                    catch
                    { }
                }
            }
            return folder;
        }

        #endregion

        #region Elaborazioni True Interval

        /// <summary>
        /// Carica dalla file system la lista delle elaborazioni TI
        /// </summary>
        /// <param name="path">Percorso di caricamento</param>
        /// <param name="waveType">Tipo di onda (H o V)</param>
        /// <returns>Lista delle elaborazioni TI</returns>
        public ListaElaborazioniTrueInterval LoadElaborazioniTrueInterval(string path, string waveType)
        {
            // Default list returned when the wave-type folder or TI.dat is missing, or when
            // reading fails.
            ListaElaborazioniTrueInterval dati = new ListaElaborazioniTrueInterval();
            XmlSerializer serial = new XmlSerializer(typeof(ListaElaborazioniTrueInterval));
            // TI.dat sits inside the V{waveType} folder, alongside that wave type's .sdm files.
            string p = Path.Combine ( path , string.Format ( Constants.CultureIT , "V{0}" , waveType ));
            if ( Directory.Exists ( p ))
            {
                try
                {
                    string fname = Path.Combine ( p , "TI.dat" );
                    if ( File.Exists ( fname ))
                    {
                        using ( StreamReader sr = new StreamReader ( fname ))
                        {
                            dati = ( ListaElaborazioniTrueInterval )serial.Deserialize ( sr );
                            // Processings are sorted by ascending Z after loading; OrderBy is
                            // stable, so entries with equal Z keep their file order.
                            dati.Processings = dati.Processings.OrderBy ( x => x.Z ).ToList ();
                        }
                    }
                }
                catch ( Exception ex )
                {
                    MainViewModel.log.Error(string.Format(Constants.CultureIT , "DataService.LoadElaborazioniTrueInterval({2}, {3}) - {0} / {1}",
                                            ex.Message , (ex.InnerException != null ? ex.InnerException.Message : "") , path, waveType ));
                    // Besides MainViewModel.log, a banner line and the error details go to
                    // Classes.Log.W.
                    Classes.Log.W(" *** Errore caricamento elaborazione TI ***");
                    Classes.Log.W(string.Format(Constants.CultureIT , "DataService.LoadElaborazioniTrueInterval({2}, {3}) - {0} / {1}",
                                            ex.Message, (ex.InnerException != null ? ex.InnerException.Message : ""), path, waveType));
                }
            }
            return dati;
        }


        /// <summary>
        /// Salva dalla file system gli elaborazioni TI
        /// </summary>
        /// <param name="dati">Lista delle elaborazioni TI</param>
        /// <param name="waveType">Tipo di onda (H o V)</param>
        /// <param name="path">Percorso di salvataggio</param>
        /// <returns></returns>
        public string SaveElaborazioniTrueInterval(ListaElaborazioniTrueInterval dati, string waveType, string path)
        {
            string msg = string.Empty;
            string p = Path.Combine ( path , string.Format ( Constants.CultureIT , "V{0}" , waveType ));
            // The V{waveType} folder must already exist; this saver does not create it, whereas
            // SaveSismogramma does.
            if ( !Directory.Exists ( p ))
            {
                msg = string.Format ( Constants.CultureIT , "SaveElabTI - {0}" , string.Format ( Constants.CultureIT , Testi.fmt_CartellaInesistente , path ));
                return msg;
            }
            string fname = Path.Combine ( p , "TI.dat" );
            XmlSerializer serial = new XmlSerializer(typeof(ListaElaborazioniTrueInterval));
            XmlSerializerNamespaces xmlnsEmpty = new XmlSerializerNamespaces();
            xmlnsEmpty.Add("", "");
            try
            {
                // The sort replaces dati.Processings with a new sorted list, so the caller's
                // object is reordered by Z even if writing the file then fails.
                dati.Processings = dati.Processings.OrderBy ( x => x.Z ).ToList ();
                using ( StreamWriter sw = new StreamWriter ( fname , false ))
                {
                    serial.Serialize ( sw , dati, xmlnsEmpty);
                }
            }
            catch ( Exception ex )
            {
                MainViewModel.log.Error(string.Format(Constants.CultureIT , "SaveElabTI() - {0}" , ex.Message ));
                msg = string.Format ( Constants.CultureIT , "SaveElabTI - {0}: {1}" , Testi.Error , ex.Message );
                return msg;
            }
            return msg;
        }

        #endregion

        #region Elaborazioni Pseudo Interval

        /// <summary>
        /// Carica dalla file system la lista delle elaborazioni Pseudo Interval
        /// </summary>
        /// <param name="path">Percorso di caricamento</param>
        /// <param name="waveType">Tipo di onda (H o V)</param>
        /// <returns>Lista delle elaborazioni Pseudo Interval</returns>
        public ElaborazioniPseudoInterval LoadElaborazioniPseudoInterval(string path, string waveType)
        {
            ElaborazioniPseudoInterval dati = new ElaborazioniPseudoInterval();
            XmlSerializer serial = new XmlSerializer(typeof(ElaborazioniPseudoInterval));
            // PI.dat shares the V{waveType} folder with TI.dat and the seismograms.
            string p = Path.Combine ( path , string.Format ( Constants.CultureIT , "V{0}" , waveType ));
            if ( Directory.Exists ( p ))
            {
                try
                {
                    string fname = Path.Combine ( p , "PI.dat" );
                    if ( File.Exists ( fname ))
                    {
                        using ( StreamReader sr = new StreamReader ( fname ))
                        {
                            // Unlike the True Interval loader, the deserialized data is returned
                            // without any reordering.
                            dati = ( ElaborazioniPseudoInterval )serial.Deserialize ( sr );
                        }
                    }
                }
                catch ( Exception ex )
                {
                    MainViewModel.log.Error(string.Format(Constants.CultureIT , "DataService.LoadElaborazioniPseudoInterval({2}, {3}) - {0} / {1}",
                                            ex.Message , (ex.InnerException != null ? ex.InnerException.Message : "") , path, waveType ));
                }
            }
            return dati;
        }


        /// <summary>
        /// Salva dalla file system gli elaborazioni Pseudo Interval
        /// </summary>
        /// <param name="dati">Lista delle elaborazioni Pseudo Interval</param>
        /// <param name="waveType">Tipo di onda (H o V)</param>
        /// <param name="path">Percorso di salvataggio</param>
        /// <returns></returns>
        public string SaveElaborazioniPseudoInterval(ElaborazioniPseudoInterval dati, string waveType, string path)
        {
            string msg = string.Empty;
            string p = Path.Combine ( path , string.Format ( Constants.CultureIT , "V{0}" , waveType ));
            // Requires the wave-type folder to exist and does not create it.
            if ( !Directory.Exists ( p ))
            {
                msg = string.Format ( Constants.CultureIT , "SaveElabPI - {0}" , string.Format ( Constants.CultureIT , Testi.fmt_CartellaInesistente , path ));
                return msg;
            }
            string fname = Path.Combine ( p , "PI.dat" );
            XmlSerializer serial = new XmlSerializer(typeof(ElaborazioniPseudoInterval));
            XmlSerializerNamespaces xmlnsEmpty = new XmlSerializerNamespaces();
            xmlnsEmpty.Add("", "");
            try
            {
                // Written unsorted, in whatever order the caller's object holds.
                using ( StreamWriter sw = new StreamWriter ( fname , false ))
                {
                    serial.Serialize ( sw , dati, xmlnsEmpty);
                }
            }
            catch ( Exception ex )
            {
                MainViewModel.log.Error(string.Format(Constants.CultureIT , "SaveElabPI() - {0}" , ex.Message ));
                msg = string.Format ( Constants.CultureIT , "SaveElabPI - {0}: {1}" , Testi.Error , ex.Message );
                return msg;
            }
            return msg;
        }

        #endregion

        #region Elaborazioni Load cycle

        /// <summary>
        /// Carica la lista delle elaborazioni Load Cycle
        /// </summary>
        /// <param name="path">Percorso di caricamento</param>
        public ListaLoadCycles LoadLoadCycles(string path)
        {
            // Default list returned when LOADCYCLES.dat is missing or unreadable.
            ListaLoadCycles dati = new ListaLoadCycles ();
            XmlSerializer serial = new XmlSerializer(typeof(ListaLoadCycles));
            try
            {
                // LOADCYCLES.dat lives directly in the given folder, while individual cycles live
                // in the LOADCYCLES subfolder.
                string fname = Path.Combine ( path , "LOADCYCLES.dat" );
                if ( File.Exists ( fname ))
                {
                    using ( StreamReader sr = new StreamReader ( fname ))
                    {
                        dati = ( ListaLoadCycles )serial.Deserialize ( sr );
                    }
                }
            }
            catch ( Exception ex )
            {
                MainViewModel.log.Error(string.Format(Constants.CultureIT , "DataService.LoadLoadCycles({2}) - {0} / {1}" , ex.Message , (ex.InnerException != null ? ex.InnerException.Message : "") , path ));
            }
            return dati;
        }

        /// <summary>
        /// Carica un LoadCycle
        /// </summary>
        /// <param name="path">Cartella del LoadCycle</param>
        /// <param name="zlc">Profondità</param>
        /// <returns></returns>
        public LoadCycle LoadLoadCycle(string path, double zlc)
        {
            LoadCycle loadCycle = new LoadCycle();
            // Loading never creates the LOADCYCLES subfolder; an empty result means the base
            // folder or the subfolder is missing.
            string fld = LoadCyclePathExists(path, false);
            if (String.IsNullOrEmpty(fld))
            {
                string s1 = string.Format(Constants.CultureIT, "LoadLoadCycle({0:F2}) - {1}", zlc,
                                   string.Format(Constants.CultureIT, Testi.fmt_CartellaInesistente, path));
                MainViewModel.log.Warn(s1);
                return loadCycle;
            }
            // Same naming rule as dissipations with the .lc extension: zlc times 100, rounded and
            // padded to five digits, so zlc 4.5 gives 00450.lc.
            string fname = Path.Combine(fld, string.Format("{0:D5}.lc", (int)Math.Round(zlc * 100)));
            loadCycle = LoadLoadCycle(fname);
            return loadCycle;
        }

        /// <summary>
        /// Carica un LoadCycle
        /// </summary>
        /// <param name="dataPath">Cartella in cui si trova il file LoadCycle</param>
        /// <param name="zlc">Profondità</param>
        /// <returns></returns>
        public LoadCycle LoadLoadCycleInFolder(string dataPath, double zlc)
        {
            LoadCycle loadCys = new LoadCycle();
            // dataPath must be the folder holding the .lc files; no subfolder is appended and
            // nothing is created.
            if (String.IsNullOrEmpty(dataPath) || !Directory.Exists(dataPath))
            {
                string s1 = string.Format(Constants.CultureIT, "LoadLoadCycleInFolder({0:F2}) - {1}", zlc, string.Format(Constants.CultureIT, Testi.fmt_CartellaInesistente, dataPath));
                MainViewModel.log.Warn(s1);
                return loadCys;
            }
            string fname = Path.Combine(dataPath, string.Format("{0:D5}.lc", (int)Math.Round(zlc * 100)));
            loadCys = LoadLoadCycle(fname);
            return loadCys;
        }

        /// <summary>
        /// Carica una LoadCycle
        /// </summary>
        /// <param name="filename">Percorso del file LoadCycle</param>
        /// <returns></returns>
        public LoadCycle LoadLoadCycle(string filename)
        {
            LoadCycle loadCycle = new LoadCycle();
            // A missing file is a warning and yields the empty default load cycle.
            if (!File.Exists(filename))
            {
                string s1 = string.Format(Constants.CultureIT, "LoadLoadCycle({0}) - File inesistente", filename);
                MainViewModel.log.Warn(s1);
                return loadCycle;
            }
            XmlSerializer serial = new XmlSerializer(typeof(LoadCycle));
            try
            {
                using (StreamReader sr = new StreamReader(filename))
                {
                    loadCycle = (LoadCycle)serial.Deserialize(sr);
                }
            }
            catch (Exception ex)
            {
                // Deserialization errors are logged with the inner exception message; the default
                // instance is returned.
                MainViewModel.log.Error(string.Format(Constants.CultureIT, "LoadLoadCycle({2}) - {0} / {1}", ex.Message, (ex.InnerException != null ? ex.InnerException.Message : ""), filename));
            }
            return loadCycle;
        }

        /// <summary>
        /// Salva un LoadCycle in formato XML
        /// </summary>
        /// <param name="loadCycle">Parametri del LoadCycles</param>
        /// <param name="path">Percorso di salvataggio</param>
        /// <returns>Restituisce una stringa vuota se non ci sono stati errori, altrimenti il messaggio d'errore</returns>
        public string SaveLoadCycle(LoadCycle loadCycle, string path)
        {
            string msg = string.Empty;
            // A null load cycle returns a message before ZLC would be read for the file name.
            if (loadCycle == null)
            {
                msg = "SaveLoadCycle() - dati mancanti";
                MainViewModel.log.Warn(msg);
                return msg;
            }
            // Creates the LOADCYCLES subfolder when the base folder exists; otherwise the folder
            // message below is returned.
            string fld = LoadCyclePathExists(path, true);
            if (string.IsNullOrEmpty(fld))
            {
                msg = string.Format(Constants.CultureIT, "SaveLoadCycle - {0}", string.Format(Constants.CultureIT, Testi.fmt_CartellaInesistente, path));
                MainViewModel.log.Warn(msg);
                return msg;
            }
            // The name comes from loadCycle.ZLC, so ZLC 4.5 writes 00450.lc, which
            // LoadLoadCycle(path, 4.5) reads back; cycles at the same rounded depth overwrite each
            // other.
            string fname = Path.Combine(fld, string.Format("{0:D5}.lc", (int)Math.Round(loadCycle.ZLC * 100)));
            XmlSerializer serial = new XmlSerializer(typeof(LoadCycle));
            XmlSerializerNamespaces xmlnsEmpty = new XmlSerializerNamespaces();
            xmlnsEmpty.Add("", "");
            try
            {
                using (StreamWriter sw = new StreamWriter(fname, false))
                {
                    serial.Serialize(sw, loadCycle, xmlnsEmpty);
                }
            }
            catch (Exception ex)
            {
                MainViewModel.log.Error(string.Format(Constants.CultureIT, "SaveLoadCycle({0:F2}) - {1}", loadCycle.ZLC, ex.Message));
                msg = string.Format(Constants.CultureIT, "SaveLoadCycle({0:F2}) - {1}: {2}", loadCycle.ZLC, Testi.Error, ex.Message);
                return msg;
            }
            return msg;
        }

        /// <summary>
        /// Verifica se il percorso per i dati delle LoadCyles esiste
        /// </summary>
        /// <param name="path">Cartella delle LoadCyles</param>
        /// <param name="create">Flag di creazione se la cartella non esiste</param>
        /// <returns>Restituisce la cartella di lavoro</returns>
        private string LoadCyclePathExists(string path, bool create)
        {
            // Returns the LOADCYCLES subfolder or null, with the same three null cases as the
            // dissipation and seismogram helpers.
            string folder = null;
            if (Directory.Exists(path))
            {
                string p = Path.Combine(path, "LOADCYCLES");
                if (Directory.Exists(p))
                {
                    folder = p;
                }
                else if (create)
                {
                    try
                    {
                        Directory.CreateDirectory(p);
                        folder = p;
                    }
                    catch
                    { }
                }
            }
            return folder;
        }
        #endregion

        #region Grafici

        /// <summary>
        /// Carica le definizioni dei grafici
        /// </summary>
        /// <param name="path">Percorso delle definizioni dei grafici</param>
        /// <returns>Restituisce un oggetto ListaGrafici ripristinato</returns>
        public ListaGrafici LoadGraphDefinitions(string path)
        {
            // The definitions are constructed here in memory; list order is the order of the Add
            // calls, and pages in LoadGraphPages pick graphs by the Id strings set below.
            ListaGrafici ret = new ListaGrafici();
            // Depth axis assigned as VAxis to every profile graph below; the two GraphType 2
            // charts, EdId and G0MKd, set their own vertical axis instead.
            AxisDefinition vaxis = new AxisDefinition
            {
                AxisType = 1,
                Title = string.Format ( "{0} [m]" , Testi.Profondita ),
                MinVal = 0,
                IsInverse = true
            };
            // Plots two fields, A and B, against depth on one linear horizontal axis.
            ret.GraphDefinitions.Add(new GraphDefinition
            {
                Id = "AB",
                Title = Testi.FieldReadingsAB,
                PlotFields = { "A", "B" },
                Unit = "[kPa]",
                VAxis = vaxis,
                HAxis = new AxisDefinition()
                {
                    AxisType = 1,
                    Title = "A,B [kPa]",
                }
            });
            // Only the C field; it carries Conditions 1 and the watermark flag, as P2 and Ud also
            // do.
            ret.GraphDefinitions.Add(new GraphDefinition
            {
                Id = "C",
                Title = Testi.CReading,
                Conditions = { 1 },
                PlotFields = { "C" },
                Unit = "[kPa]",
                ShowWaterMark = true,
                VAxis = vaxis,
                HAxis = new AxisDefinition()
                {
                    AxisType = 1,
                    Title = "C [kPa]",
                }
            });
            // Listed first on both Pagina1a and Pagina1b; UnicodeTitle carries subscript
            // characters, while the axis title marks subscripts with sub tags.
            ret.GraphDefinitions.Add(new GraphDefinition
            {
                Id = "P0P1",
                Title = Testi.CorrectedReadings,
                UnicodeTitle = "Corrected Readings (P₀, P₁)",
                PlotFields = { "P0", "P1" },
                Unit = "[kPa]",
                NumberDecimal = "0",
                VAxis = vaxis,
                HAxis = new AxisDefinition()
                {
                    AxisType = 1,
                    Title = "P<sub>0</sub>,P<sub>1</sub> [kPa]",
                    UnitOfMeasurement = "[kPa]",
                }
            });
            // Plots the Uo field alongside P2, which is the single field of the U graph; P2
            // appears on Pagina1a and U on Pagina1b in the same middle position.
            ret.GraphDefinitions.Add(new GraphDefinition
            {
                Id = "P2",
                Title = Testi.CorrectedCReading,
                UnicodeTitle = "Corrected Readings (P₂)",
                Conditions = { 1 },
                PlotFields = { "P2", "Uo" },
                Unit = "[kPa]",
                NumberDecimal = "0",
                LineType = 2,
                ShowWaterMark = true,
                VAxis = vaxis,
                HAxis = new AxisDefinition()
                {
                    AxisType = 1,
                    Title = "P<sub>2</sub> [kPa]",
                    MinVal = 0,
                }
            });
            // Uo alone, under Conditions 2; used as the middle graph of Pagina1b.
            ret.GraphDefinitions.Add(new GraphDefinition
            {
                Id = "U",
                Title = "U",
                Conditions = { 2 },
                PlotFields = { "Uo" },
                Unit = "[kPa]",
                ShowWaterMark = true,
                VAxis = vaxis,
                HAxis = new AxisDefinition()
                {
                    AxisType = 1,
                    Title = "U [kPa]",
                }
            });
            // Id uses AxisType 2 with LogBase 10 from 0.1 to 10, with reference lines at 0.6 and
            // 1.8; the Soil profile and the EdId chart repeat these two values.
            ret.GraphDefinitions.Add(new GraphDefinition
            {
                Id = "Id",
                Title = Testi.MaterialIndex,
                UnicodeTitle = Testi.MaterialIndex,
                PlotFields = { "Id" },
                Unit = "",
                NumberDecimal = "log,0.01,10",
                ShowWaterMark = true,
                VAxis = vaxis,
                HAxis = new AxisDefinition()
                {
                    AxisType = 2,
                    Title = "I<sub>D</sub>",
                    LogBase = 10,
                    MinVal = 0.1,
                    MaxVal = 10,
                },
                VerticalLines = new List<AnnotationLineDefinition>
                {
                    new AnnotationLineDefinition()
                    {
                        // Same 0.6 and 1.8 values as the Soil graph's lines, which differ only in
                        // adding a white brush.
                        Value = 0.6,
                        Width = 0.5,
                        LineType = 1,
                    },
                    new AnnotationLineDefinition()
                    {
                        Value = 1.8,
                        Width = 0.5,
                        LineType = 1,
                    }
                }
            });
            // GraphType 1 profile listing Soil and Id as fields on the same log axis as the Id
            // graph; it leads Pagina3a to Pagina3c and Pagina6.
            ret.GraphDefinitions.Add(new GraphDefinition
            {
                GraphType = 1,
                Id = "Soil",
                Title = Testi.SoilBehaviourTypeDMT,
                UnicodeTitle = "SBT DMT Profile",
                PlotFields = { "Soil", "Id" },
                Unit = "",
                NumberDecimal = "log,0.01,10",
                ShowWaterMark = true,
                VAxis = vaxis,
                HAxis = new AxisDefinition()
                {
                    AxisType = 2,
                    LogBase = 10,
                    MinVal = 0.1,
                    MaxVal = 10,
                    Title = "I<sub>D</sub>",
                },
                VerticalLines = new List<AnnotationLineDefinition>
                {
                    new AnnotationLineDefinition()
                    {
                        // White brush set on both Soil lines; the Id graph's lines leave Brush
                        // unset.
                        Value = 0.6,
                        Width = 0.5,
                        LineType = 1,
                        Brush = System.Windows.Media.Brushes.White,
                    },
                    new AnnotationLineDefinition()
                    {
                        Value = 1.8,
                        Width = 0.5,
                        LineType = 1,
                        Brush = System.Windows.Media.Brushes.White,
                    }
                }
            });
            // Kd appears on Pagina2 and on every Pagina3 variant; no Unit is set, unlike most
            // graphs.
            ret.GraphDefinitions.Add(new GraphDefinition
            {
                Id = "Kd",
                Title = Testi.HorizontalStressIndex,
                UnicodeTitle = Testi.HorizontalStressIndex,
                PlotFields = { "Kd" },
                VAxis = vaxis,
                NumberDecimal = "0",
                HAxis = new AxisDefinition()
                {
                    AxisType = 1,
                    Title = "K<sub>D</sub>",
                },
                VerticalLines = new List<AnnotationLineDefinition>
                {
                    new AnnotationLineDefinition()
                    {
                        // Kd reference lines at 1.8 and 2.
                        Value = 1.8,
                        Width = 0.5,
                        LineType = 1,
                    },
                    new AnnotationLineDefinition()
                    {
                        Value = 2,
                        Width = 0.5,
                        LineType = 1,
                    }
                }
            });
            // Ed is the horizontal profile here and the vertical field of the EdId chart.
            ret.GraphDefinitions.Add(new GraphDefinition
            {
                Id = "Ed",
                Title = Testi.DilatometerModulus,
                UnicodeTitle = Testi.DilatometerModulus,
                PlotFields = { "Ed" },
                Unit = "[MPa]",
                NumberDecimal = "0",
                VAxis = vaxis,
                HAxis = new AxisDefinition()
                {
                    AxisType = 1,
                    Title = "E<sub>D</sub> [MPa]",
                }
            });
            // The horizontal axis is fixed from -0.5 to 1.5, the same bounds written in the
            // NumberDecimal text.
            ret.GraphDefinitions.Add(new GraphDefinition
            {
                Id = "Ud",
                Title = Testi.PorePressureIndex,
                UnicodeTitle = Testi.PorePressureIndex,
                Conditions = { 1 },
                LineType = 2,
                PlotFields = { "Ud" },
                Unit = "",
                NumberDecimal = "-0.5-1.5",
                ShowWaterMark = true,
                VAxis = vaxis,
                HAxis = new AxisDefinition()
                {
                    AxisType = 1,
                    Title = "U<sub>D</sub>",
                    MinVal = -0.5,
                    MaxVal = 1.5,
                },
                VerticalLines = new List<AnnotationLineDefinition>
                {
                    new AnnotationLineDefinition()
                    {
                        // Reference lines at 0 and 1 inside the fixed -0.5 to 1.5 range.
                        Value = 0,
                        Width = 0.5,
                        LineType = 1,
                    },
                    new AnnotationLineDefinition()
                    {
                        Value = 1,
                        Width = 0.5,
                        LineType = 1,
                    }
                }
            });
            // M axis starts at 0; M is on every Pagina3 variant.
            ret.GraphDefinitions.Add(new GraphDefinition
            {
                Id = "M",
                Title = Testi.ConstrainedModulus,
                UnicodeTitle = Testi.ConstrainedModulus,
                PlotFields = { "M" },
                Unit = "[MPa]",
                NumberDecimal = "0",
                VAxis = vaxis,
                HAxis = new AxisDefinition()
                {
                    AxisType = 1,
                    Title = "M [MPa]",
                    MinVal = 0
                },
            });
            // Su is on Pagina3a, Pagina3b and Pagina3d but not on Pagina3c.
            ret.GraphDefinitions.Add(new GraphDefinition
            {
                Id = "Su",
                Title = Testi.UndrainedShearStrength,
                UnicodeTitle = Testi.UndrainedShearStrength,
                PlotFields = { "Su" },
                Unit = "[kPa]",
                NumberDecimal = "0",
                VAxis = vaxis,
                HAxis = new AxisDefinition()
                {
                    AxisType = 1,
                    Title = "Su [kPa]",
                }
            });
            // The Id is PhiPK while the plotted field is PhiPk; pages must use the Id spelling
            // PhiPK, and only PlotFields names the data field.
            ret.GraphDefinitions.Add(new GraphDefinition
            {
                Id = "PhiPK",
                Title = Testi.PeakStrengthFrictionAngle,
                Conditions = { 8 },
                PlotFields = { "PhiPk" },
                Unit = "[deg]",
                NumberDecimal = "0",
                VAxis = vaxis,
                HAxis = new AxisDefinition()
                {
                    AxisType = 1,
                    Title = "φ [deg]",
                    MinVal = 20,
                }
            });
            // Listed on Pagina5 with PhiAx; both friction angle axes start at 20.
            ret.GraphDefinitions.Add(new GraphDefinition
            {
                Id = "PhiPs",
                Title = Testi.PlainStrainFrictionAngle,
                Conditions = { 6 },
                PlotFields = { "PhiPs" },
                Unit = "[deg]",
                VAxis = vaxis,
                HAxis = new AxisDefinition()
                {
                    AxisType = 1,
                    Title = "φ<sub>PS</sub> [deg]",
                    MinVal = 20,
                }
            });
            // Conditions 7 here versus 6 for PhiPs; otherwise the two definitions have the same
            // shape.
            ret.GraphDefinitions.Add(new GraphDefinition
            {
                Id = "PhiAx",
                Title = Testi.AxialStrainFrictionAngle,
                Conditions = { 7 },
                PlotFields = { "PhiAx" },
                Unit = "[deg]",
                VAxis = vaxis,
                HAxis = new AxisDefinition()
                {
                    AxisType = 1,
                    Title = "φ<sub>AX</sub> [deg]",
                    MinVal = 20,
                }
            });
            // Id K0 plots the field Ko, so renaming either side means checking the other; the page
            // Pagina4 refers to K0.
            ret.GraphDefinitions.Add(new GraphDefinition
            {
                Id = "K0",
                Title = Testi.EarthPressureCoefficient,
                UnicodeTitle = Testi.EarthPressureCoefficient,
                PlotFields = { "Ko" },
                Unit = "",
                NumberDecimal = "0#",
                VAxis = vaxis,
                HAxis = new AxisDefinition()
                {
                    AxisType = 1,
                    Title = "K<sub>0</sub>",
                },
            });
            // Id K0QD plots the field KoQD and is listed on Pagina5.
            ret.GraphDefinitions.Add(new GraphDefinition
            {
                Id = "K0QD",
                Title = Testi.EarthPressureCoefficientSchmertmann,
                PlotFields = { "KoQD" },
                Unit = "",
                NumberDecimal = "0#",
                VAxis = vaxis,
                HAxis = new AxisDefinition()
                {
                    AxisType = 1,
                    Title = "K<sub>0</sub> <sub>QD</sub>",
                },
            });
            // OCR draws one reference line at 1; OCRQD below does the same.
            ret.GraphDefinitions.Add(new GraphDefinition
            {
                Id = "OCR",
                Title = Testi.OverconsolidationRatio,
                UnicodeTitle = Testi.OverconsolidationRatio,
                PlotFields = { "Ocr" },
                VAxis = vaxis,
                NumberDecimal = "0",
                HAxis = new AxisDefinition()
                {
                    AxisType = 1,
                    Title = "OCR",
                },
                VerticalLines = new List<AnnotationLineDefinition>
                {
                    new AnnotationLineDefinition()
                    {
                        // Single vertical line at 1.
                        Value = 1,
                        Width = 0.5,
                        LineType = 1,
                    }
                }
            });
            // Field OcrQD; listed first on Pagina5.
            ret.GraphDefinitions.Add(new GraphDefinition
            {
                Id = "OCRQD",
                Title = Testi.OverconsolidationRatioSchmertmann,
                PlotFields = { "OcrQD" },
                NumberDecimal = "0",
                Unit = "",
                VAxis = vaxis,
                HAxis = new AxisDefinition()
                {
                    AxisType = 1,
                    Title = "OCR<sub>QD</sub>",
                },
                VerticalLines = new List<AnnotationLineDefinition>
                {
                    new AnnotationLineDefinition()
                    {
                        // Same single line at 1 as the OCR graph.
                        Value = 1,
                        Width = 0.5,
                        LineType = 1,
                    }
                }
            });
            // The Id is SigmaV while the plotted field is SigmaEff.
            ret.GraphDefinitions.Add(new GraphDefinition
            {
                Id = "SigmaV",
                Title = Testi.TotalVerticalStress,
                PlotFields = { "SigmaEff" },
                Unit = "[kPa]",
                VAxis = vaxis,
                HAxis = new AxisDefinition()
                {
                    AxisType = 1,
                    Title = "σ<sub>V</sub> [kPa]",
                }
            });
            // Gamma axis fixed from 10 to 30; it closes both Pagina1 variants.
            ret.GraphDefinitions.Add(new GraphDefinition
            {
                Id = "Gamma",
                Title = Testi.BulkUnitWeight,
                UnicodeTitle = Testi.BulkUnitWeight,
                PlotFields = { "Gamma" },
                Unit = "[kN/m³]",
                NumberDecimal = "0",
                VAxis = vaxis,
                LineType = 1,
                HAxis = new AxisDefinition()
                {
                    AxisType = 1,
                    Title = "ɣ [kN/m<sup>3</sup>]",
                    MinVal = 10,
                    MaxVal = 30,
                }
            });
            // SigmaH is the last graph on Pagina4.
            ret.GraphDefinitions.Add(new GraphDefinition
            {
                Id = "SigmaH",
                Title = Testi.HorizontalEffectiveStress,
                UnicodeTitle = Testi.HorizontalEffectiveStress,
                PlotFields = { "SigmaH" },
                Unit = "[kPa]",
                NumberDecimal = "0",
                VAxis = vaxis,
                HAxis = new AxisDefinition()
                {
                    AxisType = 1,
                    Title = "σ'<sub>h</sub> [kPa]",
                }
            });
            // Conditions 11 on the graph, while Pagina4, which lists it, carries Conditions 10.
            ret.GraphDefinitions.Add(new GraphDefinition
            {
                Id = "SigmaP",
                Title = Testi.PreconsolidationPressure,
                Conditions = { 11 },
                PlotFields = { "SigmaP" },
                Unit = "[kPa]",
                VAxis = vaxis,
                HAxis = new AxisDefinition()
                {
                    AxisType = 1,
                    Title = "σ'<sub>P</sub> [kPa]",
                }
            });
            // Field SigmaPQD, same axis shape as SigmaP without Conditions.
            ret.GraphDefinitions.Add(new GraphDefinition
            {
                Id = "SigmaPQD",
                Title = Testi.PreconsolidatedPressureStress,
                PlotFields = { "SigmaPQD" },
                Unit = "[kPa]",
                VAxis = vaxis,
                HAxis = new AxisDefinition()
                {
                    AxisType = 1,
                    Title = "σ'<sub>P,QD</sub> [kPa]",
                }
            });
            // The Id is Qd while the plotted field is Thrust.
            ret.GraphDefinitions.Add(new GraphDefinition
            {
                Id = "Qd",
                Title = Testi.Thrust,
                Conditions = { 9 },
                PlotFields = { "Thrust" },
                Unit = "",
                VAxis = vaxis,
                HAxis = new AxisDefinition()
                {
                    AxisType = 1,
                    Title = "Q<sub>D</sub>",
                }
            });
            // Vs plots the field VsMedia with DataSource 1; it closes every Pagina3 variant and
            // opens Pagina7b.
            ret.GraphDefinitions.Add(new GraphDefinition
            {
                Id = "Vs",
                Title = Testi.ShearWaveVelocity,
                UnicodeTitle = Testi.ShearWaveVelocity,
                Conditions = { 4 },
                DataSource = 1,
                PlotFields = { "VsMedia" },
                Unit = "[m/s]",
                NumberDecimal = "0",
                VAxis = vaxis,
                HAxis = new AxisDefinition()
                {
                    AxisType = 1,
                    Title = "Vs [m/s]",
                }
            });
            // VsDMT plots DmtVs with no DataSource set and opens Pagina7a.
            ret.GraphDefinitions.Add(new GraphDefinition
            {
                Id = "VsDMT",
                Title = Testi.ShearWaveVelocityEstimated,
                PlotFields = { "DmtVs" },
                Unit = "[m/s]",
                VAxis = vaxis,
                HAxis = new AxisDefinition()
                {
                    AxisType = 1,
                    Title = "Vs<sub>DMT</sub> [m/s]",
                }
            });
            // Combines the measured VsMedia and the DmtVs fields on one axis, with the same
            // Conditions and DataSource as Vs.
            ret.GraphDefinitions.Add(new GraphDefinition
            {
                Id = "VsVsDMT",
                Title = Testi.VsMeasuredPredicted,
                Conditions = { 4 },
                DataSource = 1,
                PlotFields = { "VsMedia", "DmtVs" },
                Unit = "[m/s]",
                VAxis = vaxis,
                HAxis = new AxisDefinition()
                {
                    AxisType = 1,
                    Title = "Vs & Vs<sub>DMT</sub> [m/s]",
                }
            });
            // Three Conditions entries, 0, 4 and 5, the longest Conditions list among the graph
            // definitions.
            ret.GraphDefinitions.Add(new GraphDefinition
            {
                Id = "Csdmt",
                Title = Testi.SDMTCementationIndex,
                Conditions = { 0, 4, 5 },
                DataSource = 1,
                PlotFields = { "Csdmt" },
                Unit = "",
                VAxis = vaxis,
                HAxis = new AxisDefinition()
                {
                    AxisType = 1,
                    Title = "NDEV<sub>Vs</sub>",
                }
            });
            // G0 and G0DMT both plot the field G0; this one sets DataSource 1 and sits on
            // Pagina7b, the other leaves DataSource unset and sits on Pagina7a.
            ret.GraphDefinitions.Add(new GraphDefinition
            {
                Id = "G0",
                Title = Testi.MaximumShearModulus,
                UnicodeTitle = Testi.MaximumShearModulus,
                PlotFields = { "G0" },
                Unit = "[MPa]",
                NumberDecimal = "0",
                DataSource = 1,
                VAxis = vaxis,
                HAxis = new AxisDefinition()
                {
                    AxisType = 1,
                    Title = "G<sub>0</sub> [MPa]",
                }
            });
            // Shares Title and field G0 with the G0 graph; only Id, DataSource and the axis title
            // differ.
            ret.GraphDefinitions.Add(new GraphDefinition
            {
                Id = "G0DMT",
                Title = Testi.MaximumShearModulus,
                PlotFields = { "G0" },
                Unit = "[MPa]",
                VAxis = vaxis,
                HAxis = new AxisDefinition()
                {
                    AxisType = 1,
                    Title = "G<sub>0</sub> <sub>DMT</sub> [MPa]",
                }
            });
            // Three density graphs plot the same Rho field and differ by DataSource: RhoVp uses 2,
            // Rho uses 1 and RhoDMT leaves it unset. All use a 1000 to 3000 axis.
            ret.GraphDefinitions.Add(new GraphDefinition
            {
                Id = "RhoVp",
                Title = Testi.SoilDensity,
                UnicodeTitle = Testi.SoilDensity,
                PlotFields = { "Rho" },
                Unit = "[kg/m³]",
                NumberDecimal = "0#",
                DataSource = 2,
                VAxis = vaxis,
                HAxis = new AxisDefinition()
                {
                    AxisType = 1,
                    Title = "ρ [kg/m<sup>3</sup>]",
                    MinVal = 1000,
                    MaxVal = 3000,
                }
            });
            // Rho with DataSource 1 is the one listed on Pagina7b.
            ret.GraphDefinitions.Add(new GraphDefinition
            {
                Id = "Rho",
                Title = Testi.SoilDensity,
                UnicodeTitle = Testi.SoilDensity,
                PlotFields = { "Rho" },
                Unit = "[kg/m³]",
                NumberDecimal = "0#",
                DataSource = 1,
                VAxis = vaxis,
                HAxis = new AxisDefinition()
                {
                    AxisType = 1,
                    Title = "ρ [kg/m<sup>3</sup>]",
                    MinVal = 1000,
                    MaxVal = 3000,
                }
            });
            // RhoDMT, without DataSource, is the one listed on Pagina7a.
            ret.GraphDefinitions.Add(new GraphDefinition
            {
                Id = "RhoDMT",
                Title = Testi.SoilDensity,
                PlotFields = { "Rho" },
                Unit = "[kg/m³]",
                VAxis = vaxis,
                HAxis = new AxisDefinition()
                {
                    AxisType = 1,
                    Title = "ρ [kg/m<sup>3</sup>]",
                    MinVal = 1000,
                    MaxVal = 3000,
                }
            });
            // VsPi and Vp plot the same VxUpper and VxLower fields; VsPi uses DataSource 1 and
            // Conditions 12 and is the only graph on Pagina10.
            ret.GraphDefinitions.Add(new GraphDefinition
            {
                Id = "VsPi",
                Title = Testi.CompressionWaveVelocity,
                Conditions = { 12 },
                DataSource = 1,
                PlotFields = { "VxUpper", "VxLower" },
                Unit = "[m/s]",
                VAxis = vaxis,
                HAxis = new AxisDefinition()
                {
                    AxisType = 1,
                    Title = "Vs [m/s]",
                }
            });
            // Vp uses DataSource 2 and Conditions 13 and is the only graph on Pagina9.
            ret.GraphDefinitions.Add(new GraphDefinition
            {
                Id = "Vp",
                Title = Testi.CompressionWaveVelocity,
                Conditions = { 13 },
                DataSource = 2,
                PlotFields = { "VxUpper", "VxLower" },
                Unit = "[m/s]",
                VAxis = vaxis,
                HAxis = new AxisDefinition()
                {
                    AxisType = 1,
                    Title = "Vp [m/s]",
                }
            });
            // Plots the VpSuVs field under Conditions 4 and 5.
            ret.GraphDefinitions.Add(new GraphDefinition
            {
                Id = "VpVs",
                Title = "Vp / Vs",
                Conditions = { 4, 5 },
                DataSource = 1,
                PlotFields = { "VpSuVs" },
                Unit = "",
                VAxis = vaxis,
                HAxis = new AxisDefinition()
                {
                    AxisType = 1,
                    Title = "Vp/Vs",
                }
            });
            // GraphType 2 chart: PlotFields gives the horizontal Id values and VertFields the
            // vertical Ed values, both on log axes, so it uses its own VAxis instead of the depth
            // axis.
            ret.GraphDefinitions.Add(new GraphDefinition
            {
                Id = "EdId",
                GraphType = 2,
                Title = Testi.ChartEdId,
                UnicodeTitle = "SBT DMT Chart",
                LineType = 2,
                PlotFields = { "Id" },
                VertFields = { "Ed" },
                Unit = "[MPa]",
                VAxis = new AxisDefinition()
                {
                    AxisType = 2,
                    LogBase = 10,
                    MinVal = 0.5,
                    MaxVal = 200,
                    Title = "E<sub>D</sub> [MPa]",
                },
                HorizontalLines = new List<AnnotationLineDefinition>
                {
                    new AnnotationLineDefinition()
                    {
                        // Horizontal line at Ed 1.2; the 0.6 and 1.8 vertical lines below start
                        // from this same value.
                        Value = 1.2,
                        Width = 1,
                        LineType = 0,
                        Brush = System.Windows.Media.Brushes.White,
                    }
                },
                HAxis = new AxisDefinition()
                {
                    AxisType = 2,
                    Title = "I<sub>D</sub>",
                    LogBase = 10,
                    MinVal = 0.05,
                    MaxVal = 10,
                },
                VerticalLines = new List<AnnotationLineDefinition>
                {
                    new AnnotationLineDefinition()
                    {
                        // The 0.1 line has no From or To; the 0.6 and 1.8 lines run From 1.2, the
                        // horizontal line's value, To 200, the vertical axis maximum.
                        Value = 0.1,
                        Width = 1,
                        LineType = 0,
                        Brush = System.Windows.Media.Brushes.White,
                    },
                    new AnnotationLineDefinition()
                    {
                        Value = 0.6,
                        Width = 0.5,
                        From = 1.2,
                        To = 200,
                        LineType = 1,
                        Brush = System.Windows.Media.Brushes.White,
                    },
                    new AnnotationLineDefinition()
                    {
                        Value = 1.8,
                        Width = 0.5,
                        From = 1.2,
                        To = 200,
                        LineType = 1,
                        Brush = System.Windows.Media.Brushes.White,
                    }
                }
            });
            // GraphType 2 chart with one horizontal field, Kd, against three vertical fields, uses
            // DataSource 6, and has linear axes both capped at 30.
            ret.GraphDefinitions.Add(new GraphDefinition
            {
                Id = "G0MKd",
                GraphType = 2,
                Title = Testi.ChartG0M,
                LineType = 2,
                Conditions = { 0, 4 },
                DataSource = 6,
                PlotFields = { "Kd" },
                VertFields = { "Argilla", "Limo", "Sabbia" },
                VAxis = new AxisDefinition()
                {
                    AxisType = 1,
                    Title = "G<sub>0</sub>/M",
                    MaxVal = 30,
                },
                HAxis = new AxisDefinition()
                {
                    AxisType = 1,
                    Title = "K<sub>D</sub>",
                    MaxVal = 30,
                }
            });
            // The caller gets a new list on every call, so changes made to it do not affect later
            // calls.
            return ret;
        }

        /// <summary>
        /// Salva le definizioni dei grafici in formato XML
        /// </summary>
        /// <param name="dati">Parametri delle definizioni dei grafici</param>
        /// <param name="path">Percorso di salvataggio</param>
        /// <returns>Restituisce una stringa vuota se non ci sono stati errori, altrimenti il messaggio d'errore</returns>
        public string SaveGraphDefinitions(ListaGrafici dati, string path)
        {
            string msg = string.Empty;
            // The folder must exist; it is not created here.
            if ( !Directory.Exists ( path ))
            {
                msg = string.Format ( Constants.CultureIT , "SaveGraphDefinitions - {0}" , string.Format ( Constants.CultureIT , Testi.fmt_CartellaInesistente , path ));
                return msg;
            }
            // Definitions are written to GRAPHS.dat in the given folder, replacing any earlier
            // file.
            string fname = Path.Combine ( path , "GRAPHS.dat" );
            XmlSerializer serial = new XmlSerializer(typeof(ListaGrafici));
            XmlSerializerNamespaces xmlnsEmpty = new XmlSerializerNamespaces();
            xmlnsEmpty.Add("", "");
            try
            {
                using ( StreamWriter sw = new StreamWriter ( fname , false ))
                {
                    serial.Serialize ( sw , dati, xmlnsEmpty);
                }
            }
            catch ( Exception ex )
            {
                MainViewModel.log.Error(string.Format(Constants.CultureIT , "SaveGraphDefinitions() - {0}" , ex.Message ));
                msg = string.Format ( Constants.CultureIT , "SaveGraphDefinitions - {0}: {1}" , Testi.Error , ex.Message );
                return msg;
            }
            return msg;
        }

        /// <summary>
        /// Restituisce le definizioni delle pagine dei grafici
        /// </summary>
        /// <param name="path">Percorso delle definizioni dei grafici</param>
        /// <returns>Restituisce le definizioni delle pagine dei grafici</returns>
        public ListaPagineGrafici LoadGraphPages(string path)
        {
            // Pages refer to graphs by Id: every name in a Graphs list must match a
            // GraphDefinition Id from LoadGraphDefinitions exactly, for instance PhiPK rather than
            // the field name PhiPk, so renaming an Id there means editing these lists too.
            ListaPagineGrafici ret = new ListaPagineGrafici()
            {
                GraphPages =
                {
                    new GraphPageDefinition()
                    {
                        // Several pages come in variants: Pagina1a and Pagina1b differ in
                        // Conditions (2 or 3) and in the middle graph, P2 or U; Pagina3a to
                        // Pagina3c share Conditions 18 with 12, 13 or 14 and drop Su or PhiPK;
                        // Pagina3d uses 19 and 17 and starts with Id instead of Soil; Pagina7a
                        // lists the DMT-estimated graphs and Pagina7b the measured ones.
                        Id = "Pagina1a",
                        Conditions = { 2 },
                        Title = Testi.MisureDMT,
                        Graphs = { "P0P1", "P2", "Gamma" }
                    },
                    new GraphPageDefinition()
                    {
                        Id = "Pagina1b",
                        Conditions = { 3 },
                        Title = Testi.MisureDMT,
                        Graphs = { "P0P1", "U", "Gamma" }
                    },
                    new GraphPageDefinition()
                    {
                        Id = "Pagina2",
                        Title = Testi.ParametriDMT,
                        Graphs = { "Id", "Kd", "Ed", "Ud" }
                    },
                    new GraphPageDefinition()
                    {
                        Id = "Pagina3a",
                        Conditions = { 18, 12 },
                        Title = Testi.SDMTMainResults,
                        Graphs = { "Soil" , "M" , "Su" , "PhiPK" , "Kd" , "Vs" }
                    },
                    new GraphPageDefinition()
                    {
                        Id = "Pagina3b",
                        Title = Testi.SDMTMainResults,
                        Conditions = { 18, 13 },
                        Graphs = { "Soil" , "M" , "Su" , "Kd" , "Vs" }
                    },
                    new GraphPageDefinition()
                    {
                        Id = "Pagina3c",
                        Title = Testi.SDMTMainResults,
                        Conditions = { 18, 14 },
                        Graphs = { "Soil" , "M" , "PhiPK" , "Kd" , "Vs" }
                    },
                    new GraphPageDefinition()
                    {
                        Id = "Pagina3d",
                        Title = Testi.SDMTMainResults,
                        Conditions = { 19, 17 },
                        Graphs = { "Id" , "M" , "Su" , "PhiPK" , "Kd" , "Vs" }
                    },
                    new GraphPageDefinition()
                    {
                        Id = "Pagina4",
                        Title = Testi.StressHistory,
                        Conditions = { 10 },
                        Graphs = { "OCR", "SigmaP", "K0", "SigmaH" }
                    },
                    new GraphPageDefinition()
                    {
                        Id = "Pagina5",
                        Title = Testi.StressHistory,
                        Conditions = { 4, 11 },
                        Graphs = { "OCRQD", "PhiPs", "PhiAx", "K0QD" }
                    },
                    new GraphPageDefinition()
                    {
                        Id = "Pagina6",
                        Title = Testi.SBTChartPage,
                        Graphs = { "Soil", "EdId" }
                    },
                    new GraphPageDefinition()
                    {
                        Id = "Pagina7a",
                        Title = Testi.SWave,
                        Conditions = { 0 , 7 , 9 },
                        Graphs = { "VsDMT", "RhoDMT", "G0DMT" }
                    },
                    new GraphPageDefinition()
                    {
                        Id = "Pagina7b",
                        Title = Testi.SWave,
                        Conditions = { 6 },
                        Graphs = { "Vs", "Rho", "G0" }
                    },
                    new GraphPageDefinition()
                    {
                        Id = "Pagina9",
                        Title = "P-wave",
                        Conditions = { 21 },
                        Graphs = { "Vp" }
                    },
                    new GraphPageDefinition()
                    {
                        Id = "Pagina10",
                        Title = "S-wave",
                        Conditions = { 20 },
                        Graphs = { "VsPi" }
                    }
                }
            };
            // A new list is built on each call, so callers may modify it freely.
            return ret;
        }

        /// <summary>
        /// Salva le definizioni delle pagine dei grafici in formato XML
        /// </summary>
        /// <param name="dati">Parametri delle definizioni delle pagine dei grafici</param>
        /// <param name="path">Percorso di salvataggio</param>
        /// <returns>Restituisce una stringa vuota se non ci sono stati errori, altrimenti il messaggio d'errore</returns>
        public string SaveGraphPages(ListaPagineGrafici dati, string path)
        {
            string msg = string.Empty;
            // Requires an existing folder, as SaveGraphDefinitions does.
            if ( !Directory.Exists ( path ))
            {
                msg = string.Format ( Constants.CultureIT , "SaveGraphPages - {0}" , string.Format ( Constants.CultureIT , Testi.fmt_CartellaInesistente , path ));
                return msg;
            }
            // Pages are written to GRAPHPAGES.dat in the given folder, replacing any earlier file.
            string fname = Path.Combine ( path , "GRAPHPAGES.dat" );
            XmlSerializer serial = new XmlSerializer(typeof(ListaPagineGrafici));
            XmlSerializerNamespaces xmlnsEmpty = new XmlSerializerNamespaces();
            xmlnsEmpty.Add("", "");
            try
            {
                using ( StreamWriter sw = new StreamWriter ( fname , false ))
                {
                    serial.Serialize ( sw , dati, xmlnsEmpty);
                }
            }
            catch ( Exception ex )
            {
                MainViewModel.log.Error(string.Format(Constants.CultureIT , "SaveGraphPages() - {0}" , ex.Message ));
                msg = string.Format ( Constants.CultureIT , "SaveGraphPages - {0}: {1}" , Testi.Error , ex.Message );
                return msg;
            }
            return msg;
        }

        #endregion

        #region Graph Option

        /// <summary>
        /// Carica dalla file system le opzioni del grafico
        /// </summary>
        /// <param name="path">Cartella del file Graph.dat</param>
        /// <returns>Ritorna la definizione di <see cref="GraphOption"/> </returns>
        public GraphOption LoadGraphOptions(string path)
        {
            // Default options returned when Graph.dat is missing or fails to load.
            GraphOption data = new GraphOption();
            XmlSerializer serial = new XmlSerializer(typeof(GraphOption));
            try
            {
                // Graph.dat is the same file name SaveGraphOptions writes in the given folder.
                string fname = Path.Combine ( path , "Graph.dat" );
                if ( File.Exists ( fname ))
                {
                    using ( StreamReader sr = new StreamReader ( fname ))
                    {
                        data = ( GraphOption )serial.Deserialize ( sr );
                    }
                }
            }
            catch
            {
                // Read failures are not logged; the default instance created above is returned.
                return data;
            }
            return data;
        }

        /// <summary>
        /// Salva sulla file system le definizioni delle opzioni del grafico
        /// </summary>
        /// <param name="dati">Dati da salvare</param>
        /// <param name="path">Cartella del file Graph.dat</param>
        /// <returns></returns>
        public string SaveGraphOptions(GraphOption dati, string path)
        {
            string msg = string.Empty;
            // The folder must exist; a missing folder returns the formatted message without
            // writing.
            if ( !Directory.Exists ( path ))
            {
                msg = string.Format ( Constants.CultureIT , "SaveGraphOption - {0}" , string.Format ( Constants.CultureIT , Testi.fmt_CartellaInesistente , path ));
                return msg;
            }
            string fname = Path.Combine ( path , "Graph.dat" );
            // Written with the serializer's default namespace declarations, since no
            // XmlSerializerNamespaces is passed.
            XmlSerializer serial = new XmlSerializer(typeof(GraphOption));
            try
            {
                using ( StreamWriter sw = new StreamWriter ( fname , false ))
                {
                    serial.Serialize ( sw , dati );
                }
            }
            catch ( Exception ex )
            {
                // The log and the returned message use the tag SaveGraphOption, singular, unlike
                // the method name.
                MainViewModel.log.Error(string.Format(Constants.CultureIT , "SaveGraphOption() - {0}" , ex.Message ));
                msg = string.Format ( Constants.CultureIT , "SaveGraphOption - {0}: {1}" , Testi.Error , ex.Message );
                return msg;
            }
            return msg;
        }
        #endregion
    }
}
