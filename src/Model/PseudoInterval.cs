/*
 * Keeps the pseudo-interval file (Constants.PiFileName) for each test under the Vp or Vs subfolder
 * of ReportDataSource.SiteFolder, stored with XmlSerializer as a list of PseudoIntervalProcessing
 * in which index 0 is the upper sensor and index 1 the lower one. Every editing method follows the
 * same cycle: load the list through GetPIElab or GetPIElabVs, find Zdata levels by exact Zsensor
 * depth and SeismFile entries by IdFile, change flags, markers, hammer distances or depths, then
 * serialize the whole list back over the file. When depth or hammer distance changes, the
 * seismogram files are rewritten through SaveSismo so they match the PI levels. ChangeZeta and
 * MoveSeismograms are instance methods that share the ZUpperNew and ZLowerNew fields. All other
 * members are static.
 */
using GalaSoft.MvvmLight.Messaging;
using Sdmt.BusinessObjects;
using Sdmt.Classes;
using Sdmt.Properties;
using Sdmt.View;
using Sdmt.View.Charts;
using Sdmt.ViewModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;
using Log = Sdmt.Classes.Log;

namespace Sdmt.Model
{
    /// <summary>
    /// Classse per la gestione della pseudointervallo
    /// </summary>
    public class PseudoInterval
    {
        #region [Proprietà]

        #region [Proprietà private]
        /// <summary>
        /// Upper-sensor depth of the destination level. MoveSeismograms sets it, and ChangeZeta
        /// then reads it to relabel the moved seismograms and find the target Zdata, so it only
        /// means something right after a MoveSeismograms call on the same instance.
        /// </summary>
        private double ZUpperNew;
        /// <summary>
        /// Lower-sensor counterpart of ZUpperNew. It is filled by MoveSeismograms, either from a
        /// seismogram already at the new depth or from the old sensor offset applied to the new tip
        /// depth, and it is consumed by ChangeZeta.
        /// </summary>
        private double ZLowerNew;
        #endregion
        #endregion
        #region [Metodi]

        /// <summary>
        /// Metodo che viene richiamato nel momento in cui si preme sul pulsante "Pseudointervallo" widget "Sismogramma" con mainView.CurrentWave uguale a "S" 
        /// e controlla se àè presente il file "PI.dat" in caso affermativo lo legge e si ritorna la lista dei dati di pseudointervallo, 
        /// nel caso in cui il file non esista tenta di crearne uno nuovo
        /// </summary>
        /// <param name="mainViewModel">MainViewModel in cui sono riportati i parametri della campagna</param>
        /// <returns></returns>
        internal static List<PseudoIntervalProcessing> GetPIElabVs(MainViewModel mainViewModel, bool flag)
        {
            // Every exception, including an XML file that XmlSerializer cannot parse or a missing
            // CurrentTest, ends in the catch below and becomes an empty list, so a caller cannot
            // tell an unreadable file from a test with no data.
            try
            {
                // A null view model yields null rather than the empty list returned on the other
                // failure paths, so callers have two different "nothing" results to handle.
                if (mainViewModel == null)
                {
                    Log.W(9, "PseudoInterval.GetPIElab()", "MainViewModel was null");
                    return null;
                }

                string fileName = string.Empty;
                string directory;
                // The S-wave data lives in SiteFolder/<CurrentTest.FolderName>/Vs, and the file
                // name inside it comes from Constants.PiFileName.
                directory = System.IO.Path.Combine(ReportDataSource.SiteFolder, mainViewModel.CurrentTest.FolderName, "Vs");

                string resource = System.IO.Path.Combine(directory, Constants.PiFileName);
                if (File.Exists(resource))
                {
                    // The XML is read back into the same List<PseudoIntervalProcessing> shape that
                    // setPiDat, AddSismoToPidat and UpdatePI write, so the element at index 0 is
                    // again the upper sensor.
                    var reader = new XmlSerializer(typeof(List<PseudoIntervalProcessing>));

                    var file = new StreamReader(resource);
                    var piElab = (List<PseudoIntervalProcessing>)reader.Deserialize(file);
                    file.Close();

                    return piElab;
                }
                else
                {
                    // With flag set, a missing file is created on the spot by setPiDat with two
                    // default sensor entries and that fresh list is returned. It can also be null
                    // if the write fails. Without flag, an empty list comes back and nothing is
                    // written to disk.
                    if (flag)
                    {
                        return setPiDat(mainViewModel.CurrentTest.FolderName, Constants.WaveS);
                    }
                    else
                    {
                        return new List<PseudoIntervalProcessing>();
                    }
                }
            }
            catch (Exception e)
            {
                var err = e.ToString();
                Log.W(8, "PseudoInterval.GetPIElabVs()", "Errore lettura file PI.dat - " + err);
                return new List<PseudoIntervalProcessing>();
            }
        }

        /// <summary>
        /// P-wave twin of the bool overload above, reading from the Vp subfolder. AddSismoToPidat
        /// calls it with true, so that appending a seismogram to a test that has no file yet first
        /// produces a default two-sensor file.
        /// </summary>
        internal static List<PseudoIntervalProcessing> GetPIElab(MainViewModel mainViewModel, bool flag)
        {
            try
            {
                if (mainViewModel == null)
                {
                    Log.WriteLog("***", "PseudoInterval.GetPIElab()", "MainViewModel was null");
                    return null;
                }

                string fileName = string.Empty;
                string directory;
                directory = System.IO.Path.Combine(ReportDataSource.SiteFolder, mainViewModel.CurrentTest.FolderName, "Vp");

                string resource = System.IO.Path.Combine(directory, Constants.PiFileName);
                if (File.Exists(resource))
                {
                    var reader = new XmlSerializer(typeof(List<PseudoIntervalProcessing>));

                    var file = new StreamReader(resource);
                    var piElab = (List<PseudoIntervalProcessing>)reader.Deserialize(file);
                    file.Close();

                    return piElab;
                }
                else
                {
                    if (flag)
                    {
                        // Creates the default P-wave file for the current test's folder, the same
                        // way the Vs overload does with WaveS.
                        return setPiDat(mainViewModel.CurrentTest.FolderName, Constants.WaveP);
                    }
                    else
                    {
                        return new List<PseudoIntervalProcessing>();
                    }
                }
            }
            catch (Exception e)
            {
                var err = e.ToString();
                Log.W(1, "PseudoInterval.GetPIElab()", "Errore lettura file PI.dat - " + err);
                return new List<PseudoIntervalProcessing>();
            }
        }

        /// <summary>
        /// Metodo che viene richiamato nel momento in cui si preme sul pulsante "Pseudointervallo" widget "Sismogramma" 
        /// e controlla se àè presente il file "PI.dat" in caso affermativo lo legge e si ritorna la lista dei dati di pseudointervallo, 
        /// nel caso in cui il file non esista tenta di crearne uno nuovo
        /// </summary>
        /// <param name="mainViewModel">MainViewModel in cui sono riportati i parametri della campagna</param>
        /// <returns></returns>
        public static List<PseudoIntervalProcessing> GetPI(MainViewModel mainViewModel = null, string testName = null, string wave = Constants.WaveP)
        {
            // The wave is upper-cased before the comparison, so "p" and "P" both read the Vp file,
            // and every other value, such as "s" or "S", reads the Vs file.
            if (wave.ToUpper() != Constants.WaveP)
            {
                // testName is a string here, so overload resolution picks the (MainViewModel,
                // string) readers. Those readers never create a missing file; they return an empty
                // list for it.
                return GetPIElabVs(mainViewModel, testName);
            }
            else
            {
                return GetPIElab(mainViewModel, testName);
            }
        }

        /// <summary>
        /// Metodo per la lettura del file PI.dat
        /// viene richiamato nel momento in cui si preme sul pulsante "Pseudointervallo" widget "Sismogramma" 
        /// Legge il file "PI.dat" e si ritorna la lista dei dati di pseudointervallo
        /// </summary>
        /// <param name="mainViewModel">MainViewModel in cui sono riportati i parametri della campagna</param>
        /// <returns></returns>
        public static List<PseudoIntervalProcessing> GetPIElab(MainViewModel mainViewModel = null, string testName = null)
        {
            try
            {
                // At least one source for the folder name is required. When both are null the
                // method returns null, while a missing file returns an empty list.
                if (mainViewModel == null && testName == null)
                {
                    Log.W(2, "PseudoInterval.GetPIElab()", "MainViewModel was null");
                    return null;
                }

                string fileName = string.Empty;
                string directory = string.Empty;
                // An explicit testName takes priority over the view model's current test, which
                // lets callers read any test folder under SiteFolder without a MainViewModel.
                if (testName != null)
                {
                    directory = System.IO.Path.Combine(ReportDataSource.SiteFolder, testName, "Vp");
                }
                else if (mainViewModel != null)
                {
                    directory = System.IO.Path.Combine(ReportDataSource.SiteFolder, mainViewModel.CurrentTest.FolderName, "Vp");
                }
                else
                {
                    Log.WriteLog("***", "PseudoInterval.GetPIElab()", "MainViewModel was null");
                    Log.W("PseudoInterval.GetPIElab() - MainViewModel was null");
                    return null;
                }

                string resource = System.IO.Path.Combine(directory, Constants.PiFileName);
                // The resolved path is logged before the existence check, so the log shows exactly
                // which file was looked for even when it is absent.
                Log.W("PseudoInterval.GetPIElab() - Path: " + resource);
                if (File.Exists(resource))
                {
                    Log.W("PseudoInterval.GetPIElab() - File esiste");
                    var reader = new XmlSerializer(typeof(List<PseudoIntervalProcessing>));

                    var file = new StreamReader(resource);
                    var piElab = (List<PseudoIntervalProcessing>)reader.Deserialize(file);
                    // The logged count is the number of PseudoIntervalProcessing entries, one per
                    // sensor line, and not the number of depths or seismograms.
                    Log.W($"PseudoInterval.GetPIElab() - letti {piElab.Count} sensori");
                    file.Close();

                    return piElab;
                }
                else
                {
                    // A missing file is reported but not created, so callers that go on to index
                    // [0] and [1] need the file to have been created earlier, for example by
                    // setPiDat through the bool overloads.
                    Log.W("PseudoInterval.GetPIElab() - File NON esiste");
                    return new List<PseudoIntervalProcessing>();
                }
            }
            catch (Exception e)
            {
                var err = e.ToString();
                // Both the short message with its code and the full exception text and stack trace
                // are logged, then an empty list is returned, the same result as a missing file.
                Log.W(688, "PseudoInterval.GetPIElab()", "Errore lettura file PI.dat - " + e.Message);
                Log.W(e.ToString());
                Log.W(e.StackTrace);
                return new List<PseudoIntervalProcessing>();
            }
        }
        /// <summary>
        /// Legge il file "PI.dat" delle onde S e ritorna la lista dei dati di pseudointervallo
        /// </summary>
        /// <param name="mainViewModel">MainViewModel in cui sono riportati i parametri della campagna</param>
        /// <returns></returns>
        public static List<PseudoIntervalProcessing> GetPIElabVs(MainViewModel mainViewModel = null, string testName = null)
        {
            try
            {
                // Same contract as GetPIElab(MainViewModel, string), but for the Vs subfolder:
                // null when no folder source is given, empty list when the file is missing or
                // unreadable.
                if (mainViewModel == null && testName == null)
                {
                    Log.W(7, "PseudoInterval.GetPIElabVs()", "MainViewModel was null");
                    return null;
                }

                string directory = string.Empty;
                if (testName != null)
                {
                    // As in the P-wave reader, testName wins over mainViewModel when both are
                    // supplied.
                    directory = System.IO.Path.Combine(ReportDataSource.SiteFolder, testName, "Vs");
                }
                else if (mainViewModel != null)
                {
                    directory = System.IO.Path.Combine(ReportDataSource.SiteFolder, mainViewModel.CurrentTest.FolderName, "Vs");
                }
                else
                {
                    Log.WriteLog("***", "PseudoInterval.GetPIElabVs()", "MainViewModel was null");
                    Log.W("PseudoInterval.GetPIElabVs()" + " - MainViewModel was null");
                    return null;
                }

                string resource = System.IO.Path.Combine(directory, Constants.PiFileName);
                Log.W("PseudoInterval.GetPIElabVs()" + " - Path: " + resource);
                if (File.Exists(resource))
                {
                    var reader = new XmlSerializer(typeof(List<PseudoIntervalProcessing>));

                    var file = new StreamReader(resource);
                    var piElab = (List<PseudoIntervalProcessing>)reader.Deserialize(file);
                    Log.W($"PseudoInterval.GetPIElabVs() - letti {piElab.Count} sensori");
                    file.Close();

                    return piElab;
                }
                else
                {
                    // No "file missing" log line is written on this path, unlike the P-wave
                    // reader; the caller just gets an empty list.
                    return new List<PseudoIntervalProcessing>();
                }
            }
            catch (Exception e)
            {
                var err = e.ToString();
                Log.W(688, "PseudoInterval.GetPIElabVs()", "Errore lettura file PI.dat - " + e.Message);
                Log.W(e.ToString());
                Log.W(e.StackTrace);
                return new List<PseudoIntervalProcessing>();
            }
        }

        /// <summary>
        /// Restituisce la profondità massima dei sensori con status valido
        /// </summary>
        /// <param name="testName">nome della prova</param>
        /// <param name="wave">onda di riferimento</param>
        /// <param name="sensor">"UP" per il sensore superiore, altrimenti quello inferiore</param>
        /// <returns></returns>
        internal static double GetMaxDepth(string testName, string wave, string sensor)
        {
            // The comparison is on the upper-cased wave, so any wave other than P reads the Vs
            // data. The file must hold both sensor entries for the indexing below.
            var pilist = wave.ToUpper() == Constants.WaveP ? GetPIElab(null, testName) : GetPIElabVs(null, testName);
            // "UP" (exact, case-sensitive) selects the upper sensor at index 0. Any other string,
            // including "up", selects the lower sensor at index 1.
            var sens = sensor == "UP" ? pilist[0] : pilist[1];
            double maxDepth = 0;
            var validData = new List<Zdata>();
            // Only levels with Status 0 count toward the maximum. Levels with any other status are
            // ignored even if they are deeper.
            foreach (var item in sens.ListZData)
            {
                if (item.Status == 0)
                {
                    validData.Add(item);
                }
            }
            // With no valid level the result is 0. Example: levels at 3 (status 0), 6 (status 1)
            // and 9 (status 0) give 9; if only the level at 6 existed, the result would be 0.
            if (validData.Count > 0)
            {
                maxDepth = validData.Max(x => x.Zsensor);
            }
            return maxDepth;
        }

        /// <summary>
        /// Metodo per la creazione del file "PI.dat"
        /// viene eseguito nel caso non sia stato trovato 
        /// imposta i valoridi default
        /// successivamente lo salva in "PI.dat"
        /// </summary>
        /// <param name="folderName">nome della cartella della prova</param>
        /// <param name="wave">onda di riferimento</param>
        private static List<PseudoIntervalProcessing> setPiDat(string folderName, string wave)
        {
            // The wave must equal Constants.WaveP exactly, because no upper-casing happens here.
            // The callers pass the constants themselves, and any other value builds the S-wave
            // file.
            if (wave == Constants.WaveP)
            {
                String directory;
                directory = System.IO.Path.Combine(ReportDataSource.SiteFolder, folderName, "VP");

                // The folder is created first because StreamWriter cannot open a file in a
                // directory that does not exist.
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                var resource = System.IO.Path.Combine(directory, Constants.PiFileName);

                List<PseudoIntervalProcessing> listaPI = new List<PseudoIntervalProcessing>();
                // The first entry is sensor 1, the upper line, with scale 1, Tmin 0, Tmax 60000
                // and no depth levels yet. Its position at index 0 is the convention every other
                // method relies on.
                PseudoIntervalProcessing pi = new PseudoIntervalProcessing()
                {
                    Sensor = 1,
                    ScaleSensor = 1,
                    Tmin = 0,
                    Tmax = 60000,
                };

                // Filter settings come from a freshly built ApplicationOptions. The filter code,
                // and the cut frequency when P1 is set, are copied only if a pseudo-interval
                // filter is configured for Vp; otherwise PIFilter keeps its own defaults.
                var options = new ApplicationOptions();
                pi.PIFilter = new PIFilter();
                if (options.VpOptions.PseudoIntervalOptions.Filter != null)
                {
                    var f = options.VpOptions.PseudoIntervalOptions.Filter;
                    pi.PIFilter.FilterCode = f.Code;
                    if (f.P1 != null)
                        pi.PIFilter.CutFrequency = (int)f.P1;
                }

                // The filter is switched on whether or not options supplied a filter code.
                pi.PIFilter.Enabled = true;
                pi.ListZData = new List<Zdata>();
                listaPI.Add(pi);

                // The second entry is sensor 2, the lower line, with the same defaults. The list
                // therefore always has exactly two entries, in the order upper then lower.
                pi = new PseudoIntervalProcessing()
                {
                    Sensor = 2,
                    ScaleSensor = 1,
                    Tmin = 0,
                    Tmax = 60000
                };

                pi.PIFilter = new PIFilter();
                if (options.VpOptions.PseudoIntervalOptions.Filter != null)
                {
                    var f = options.VpOptions.PseudoIntervalOptions.Filter;
                    pi.PIFilter.FilterCode = f.Code;
                    if (f.P1 != null)
                        pi.PIFilter.CutFrequency = (int)f.P1;
                }
                pi.PIFilter.Enabled = true;
                pi.ListZData = new List<Zdata>();
                listaPI.Add(pi);

                var writer = new XmlSerializer(typeof(List<PseudoIntervalProcessing>));
                var ns = new XmlSerializerNamespaces();
                // Registering an empty prefix with an empty namespace stops XmlSerializer from
                // writing the xsi and xsd namespace declarations on the root element.
                ns.Add("", "");
                try
                {
                    // The false argument makes StreamWriter overwrite any existing file rather
                    // than append to it.
                    using (var file = new StreamWriter(resource, false))
                    {
                        writer.Serialize(file, listaPI, ns);
                    }
                    // The in-memory list is returned, so the caller does not need to read back the
                    // file it just caused to be written.
                    return listaPI;
                }
                catch (IOException ioe)
                {
                    // Only IO and serializer (InvalidOperationException) failures are caught. They
                    // are logged and turned into a null result, and any other exception type
                    // propagates to the calling reader's catch block.
                    Log.WriteLog("***", "setPiDat", "Errore di scrittura PI.dat - " + ioe.ToString());
                    return null;
                }
                catch (InvalidOperationException ioe)
                {
                    Log.WriteLog("***", "setPiDat", "Errore di scrittura PI.dat - " + ioe.ToString());
                    return null;
                }
            }
            else
            {
                // The S-wave branch repeats the P-wave construction in the VS folder, reading the
                // filter from VsOptions instead of VpOptions.
                String directory = System.IO.Path.Combine(ReportDataSource.SiteFolder, folderName, "VS");

                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                var resource = System.IO.Path.Combine(directory, Constants.PiFileName);

                List<PseudoIntervalProcessing> listaPI = new List<PseudoIntervalProcessing>();
                PseudoIntervalProcessing pi = new PseudoIntervalProcessing()
                {
                    Sensor = 1,
                    ScaleSensor = 1,
                    Tmin = 0,
                    Tmax = 60000,
                };

                var options = new ApplicationOptions();
                pi.PIFilter = new PIFilter();
                // The S-wave filter configuration is independent of the P-wave one, so each wave's
                // default file can start with a different filter code and cut frequency.
                if (options.VsOptions.PseudoIntervalOptions.Filter != null)
                {
                    var f = options.VsOptions.PseudoIntervalOptions.Filter;
                    pi.PIFilter.FilterCode = f.Code;
                    if (f.P1 != null)
                        pi.PIFilter.CutFrequency = (int)f.P1;
                }
                pi.PIFilter.Enabled = true;
                pi.ListZData = new List<Zdata>();
                listaPI.Add(pi);

                pi = new PseudoIntervalProcessing()
                {
                    Sensor = 2,
                    ScaleSensor = 1,
                    Tmin = 0,
                    Tmax = 60000
                };

                pi.PIFilter = new PIFilter();
                if (options.VsOptions.PseudoIntervalOptions.Filter != null)
                {
                    var f = options.VsOptions.PseudoIntervalOptions.Filter;
                    pi.PIFilter.FilterCode = f.Code;
                    if (f.P1 != null)
                        pi.PIFilter.CutFrequency = (int)f.P1;
                }
                pi.PIFilter.Enabled = true;
                pi.ListZData = new List<Zdata>();
                // As in the P branch, the list ends up as [sensor 1, sensor 2], and it is written
                // out in full before being returned.
                listaPI.Add(pi);

                var writer = new XmlSerializer(typeof(List<PseudoIntervalProcessing>));
                var ns = new XmlSerializerNamespaces();
                ns.Add("", "");
                try
                {
                    using (var file = new StreamWriter(resource, false))
                    {
                        writer.Serialize(file, listaPI, ns);
                    }
                    return listaPI;
                }
                catch (IOException ioe)
                {
                    Log.WriteLog("***", "setPiDat Vs", "Errore di scrittura PI.dat - " + ioe.ToString());
                    return null;
                }
                catch (InvalidOperationException ioe)
                {
                    Log.WriteLog("***", "setPiDat Vs", "Errore di scrittura PI.dat - " + ioe.ToString());
                    return null;
                }
            }
        }
        /// <summary>
        /// Metodo di salvataggio del sismogramma 
        /// viene richiamato nel momento in cui si preme sul pulsante "applica" oppure sul pulsante "Remove" 
        /// viene eseguito nel caso in cui sia stata effettuata una modifica al sismogramma 
        /// se non è stato eseguito gli viene impostato il pedice "OK" e successivamente 
        /// viene richiamato il metodo "SaveVXSismogramma" di "ReportDataSource" 
        /// </summary>
        /// <param name="sismogramma">oggetto dove conservo l'attuale sismogramma</param>
        /// <param name="folderName">nome della cartella dove si trova il sismogramma da elaborare</param>
        /// <param name="wave">onda con cui </param>
        /// <returns>restituisce la stringa dell'errore qualora ci fosse</returns>
        internal static string SaveSismo(SeismicData sismogramma, string folderName, string wave = null)
        {
            Box.ResetChartCache(false);
            string fwave = string.Empty;

            // The wave is normalized to upper case, and a null wave defaults to P.
            if (wave != null)
            {
                wave = wave.ToUpper();
            }
            else
            {
                wave = Constants.WaveP;
            }

            // Only an exact S after upper-casing is saved as S-wave; every other value is saved as
            // P. For example, "s" is saved as S and "x" as P.
            fwave = (wave == Constants.WaveS) ? Constants.WaveS : Constants.WaveP;

            // The string returned by ReportDataSource.SaveVxSismogramma is passed through
            // unchanged, so callers get its error text or its success value.
            return ReportDataSource.SaveVxSismogramma(sismogramma, folderName, fwave);
        }

        internal static void AddSismoToPidat(SeismicData sismogramma, string folderName, string wave)
        {
        }

        /// <summary>
        /// Metodo di salvataggio del sismogramma, nel caso si stia operando su un sismogramma non salvato e si richiami lo stesso
        /// si effettua un aggiornamento del file PI.dat aggiungendo gli id del sismogramma alla lista dell'oggetto
        /// </summary>
        /// <param name="sismogramma">oggetto dove conservo l'attuale sismogramma</param>
        /// <param name="mainViewModel">MainViewModel in cui sono riportati i parametri della campagna</param>
        /// <param name="vxAcquired">raccolta degli oggetti sismografici</param>
        /// <param name="wave">onda di riferimento del sismogramma</param>
        /// <param name="tipo">tipo del sismogramma 
        /// (normale se sto operando su una sismogramma normale, 
        /// valido se sto operando su un sismogramma che è stato scartato, 
        /// oppure, 
        /// discard se sto operando su un sismogramma da scartare)
        /// </param>
        /// <returns>restituisce la stringa dell'errore qualora ci fosse</returns>
        internal static string AddSismoToPidat(SeismicData sismogramma, MainViewModel mainViewModel, string wave, string tipo, List<SeismicData> VxAcquired)
        {
            // Whatever list the caller passes in is overwritten by a fresh load of the wave's
            // seismograms, sorted by ZRef. The "valid" branch below looks up earlier seismograms
            // in this reloaded list.
            VxAcquired = ReportDataSource.LoadVxAcquire(wave, true, (Test)null);
            VxAcquired = VxAcquired.OrderBy(x => x.ZRef).ToList();

            string directory;
            // The wave is compared exactly to WaveP, without upper-casing, so any other value
            // writes to the VS folder.
            directory = (wave == Constants.WaveP) ? System.IO.Path.Combine(ReportDataSource.SiteFolder, mainViewModel.CurrentTest.FolderName, "VP") : System.IO.Path.Combine(ReportDataSource.SiteFolder, mainViewModel.CurrentTest.FolderName, "VS");

            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            var resource = System.IO.Path.Combine(directory, Constants.PiFileName);

            List<PseudoIntervalProcessing> listaPI = new List<PseudoIntervalProcessing>();
            // The bool overloads are used with true, so a test without a PI file gets a default
            // two-sensor file before the new seismogram is added.
            listaPI = (wave == Constants.WaveP) ? GetPIElab(mainViewModel, true) : GetPIElabVs(mainViewModel, true);

            // Cerco il sensore nel quale aggiungere i dati
            var zsensor = Math.Round(sismogramma.Sensors[0].ZSensor, 3);
            // The upper-sensor depth is rounded to 3 decimals (for example 2.50049 becomes 2.5)
            // and then matched by exact equality against stored Zsensor values, so stored depths
            // must use the same rounding to be found.
            var nsensor = listaPI[0].ListZData.Count;
            var nselectsisM = false;
            var nselectsisS = false;
            // A seismogram recorded with an external trigger enters as both selected and
            // selectable. Without one, both flags start false.
            if (sismogramma.ExternalTrigger != null)
            {
                nselectsisM = true;
                nselectsisS = true;
            }
            var trovato = false;
            // The loop stops at the first level with a matching depth, so each depth is expected
            // to appear at most once per sensor line.
            for (int k = 0; k < nsensor; k++)
            {
                if (listaPI[0].ListZData[k].Zsensor == zsensor)
                {
                    // tipo is compared case-sensitively against "normale", "discarded" and
                    // "valid". Any other value still counts as a match for the depth, so no new
                    // level is created and nothing is added.
                    if (tipo == "normale")
                    {
                        listaPI[0].ListZData[k].SeismList.Add(new SeismFile() { IdFile = sismogramma.ID, Select = nselectsisM, Selectable = nselectsisS });
                    }
                    else if (tipo == "discarded")
                    {
                        listaPI[0].ListZData[k].SeismList.Add(new SeismFile() { IdFile = sismogramma.ID, Select = false, Selectable = false });
                    }
                    else if (tipo == "valid")
                    {
                        // Verifica dei sismogrammi precedenti
                        var zlist = listaPI[0].ListZData[k].SeismList;
                        // In "valid" mode every seismogram already at this depth is checked again.
                        // It stays selected only if it has an external trigger and its trigger
                        // delay, hammer distance, sample count and sample time all equal the new
                        // seismogram's. Example: delay 10, hammer 2.0 and 1024 samples against
                        // delay 10, hammer 2.5 and 1024 samples gets deselected.
                        for (int i = 0; i < zlist.Count; i++)
                        {
                            var datazlist = VxAcquired.Find(x => x.ID == zlist[i].IdFile);
                            if (datazlist.ExternalTrigger != null)
                            {
                                var hd = datazlist.DistHammer;
                                var td = datazlist.ExternalTrigger.Delay;
                                var tsd = datazlist.Samples;
                                var tssd = datazlist.SampleTime;

                                var hs = sismogramma.DistHammer;
                                // The new seismogram's delay is read through ?., so a new
                                // seismogram without an external trigger gives null. No earlier
                                // seismogram then compares equal, and all of them are deselected.
                                var ts = sismogramma.ExternalTrigger?.Delay;
                                var tss = sismogramma.Samples;
                                var tsss = sismogramma.SampleTime;

                                if (td == ts && hd == hs && tsd == tss && tssd == tsss)
                                {
                                    zlist[i].Select = true;
                                    zlist[i].Selectable = true;
                                }
                                else
                                {
                                    zlist[i].Select = false;
                                    zlist[i].Selectable = false;
                                }
                            }
                            else
                            {
                                zlist[i].Select = false;
                                zlist[i].Selectable = false;
                            }
                        }
                        // After the check, the new seismogram joins as selected, and the level's
                        // hammer distance is set to the new seismogram's value.
                        listaPI[0].ListZData[k].SeismList.Add(new SeismFile() { IdFile = sismogramma.ID, Select = true, Selectable = true });
                        listaPI[0].ListZData[k].HammerDistance = sismogramma.DistHammer;
                    }
                    trovato = true;
                    break;
                }
            }
            // When no level has this depth, a new one is created with TimeMarker 0, the
            // seismogram's hammer distance and a single entry. That entry's flags come from the
            // external-trigger check, whatever tipo says.
            if (!trovato)
            {
                var nSens = new Zdata()
                {
                    Zsensor = zsensor,
                    HammerDistance = sismogramma.DistHammer,
                    TimeMarker = 0,
                    SeismList = new List<SeismFile>()
                };
                nSens.SeismList.Add(new SeismFile()
                {
                    IdFile = sismogramma.ID,
                    Select = nselectsisM,
                    Selectable = nselectsisS
                });
                // The new level is appended at the end without re-sorting, so ListZData order here
                // reflects insertion order, not depth.
                listaPI[0].ListZData.Add(nSens);
            }
            // Cerco il sensore nel quale aggiungere i dati
            zsensor = Math.Round(sismogramma.Sensors[1].ZSensor, 3);
            // The same steps are repeated for the lower sensor, using Sensors[1] and listaPI[1].
            // The two halves are independent, so a seismogram can join an existing upper level
            // while creating a new lower one.
            nsensor = listaPI[1].ListZData.Count;
            nselectsisM = false;
            nselectsisS = false;
            if (sismogramma.ExternalTrigger != null)
            {
                nselectsisM = true;
                nselectsisS = true;
            }
            trovato = false;
            for (int k = 0; k < nsensor; k++)
            {
                if (listaPI[1].ListZData[k].Zsensor == zsensor)
                {
                    if (tipo == "normale")
                    {
                        listaPI[1].ListZData[k].SeismList.Add(new SeismFile() { IdFile = sismogramma.ID, Select = nselectsisM, Selectable = nselectsisS });
                    }
                    else if (tipo == "discarded")
                    {
                        listaPI[1].ListZData[k].SeismList.Add(new SeismFile() { IdFile = sismogramma.ID, Select = false, Selectable = false });
                    }
                    else if (tipo == "valid")
                    {
                        // Verifica dei sismogrammi precedenti
                        var zlist = listaPI[1].ListZData[k].SeismList;
                        for (int i = 0; i < zlist.Count; i++)
                        {
                            var datazlist = VxAcquired.Find(x => x.ID == zlist[i].IdFile);
                            if (datazlist.ExternalTrigger != null)
                            {
                                var hd = datazlist.DistHammer;
                                var td = datazlist.ExternalTrigger.Delay;
                                var tsd = datazlist.Samples;
                                var tssd = datazlist.SampleTime;

                                var hs = sismogramma.DistHammer;
                                var ts = sismogramma.ExternalTrigger?.Delay;
                                var tss = sismogramma.Samples;
                                var tsss = sismogramma.SampleTime;

                                // The comparison matches the upper-sensor pass, so the same
                                // earlier seismograms normally get the same flags on both lines.
                                if (td == ts && hd == hs && tsd == tss && tssd == tsss)
                                {
                                    zlist[i].Select = true;
                                    zlist[i].Selectable = true;
                                }
                                else
                                {
                                    zlist[i].Select = false;
                                    zlist[i].Selectable = false;
                                }
                            }
                            else
                            {
                                zlist[i].Select = false;
                                zlist[i].Selectable = false;
                            }
                        }
                        listaPI[1].ListZData[k].SeismList.Add(new SeismFile() { IdFile = sismogramma.ID, Select = true, Selectable = true });
                        listaPI[1].ListZData[k].HammerDistance = sismogramma.DistHammer;
                    }
                    trovato = true;
                    break;
                }
            }
            if (!trovato)
            {
                var nSens = new Zdata()
                {
                    Zsensor = zsensor,
                    HammerDistance = sismogramma.DistHammer,
                    TimeMarker = 0,
                    SeismList = new List<SeismFile>()
                };
                nSens.SeismList.Add(new SeismFile()
                {
                    IdFile = sismogramma.ID,
                    Select = nselectsisM,
                    Selectable = nselectsisS
                });
                listaPI[1].ListZData.Add(nSens);
            }
            // Salvataggio del PI.dat
            var writer = new XmlSerializer(typeof(List<PseudoIntervalProcessing>));
            // The whole list, both sensor lines, is rewritten in one go after both halves have
            // been updated in memory.
            var ns = new XmlSerializerNamespaces();
            ns.Add("", "");
            try
            {
                using (var file = new StreamWriter(resource, false))
                {
                    writer.Serialize(file, listaPI, ns);
                }
            }
            catch (IOException ioe)
            {
                Log.WriteLog("***", "setPiDat", "Errore di scrittura PI.dat - " + ioe.ToString());
                // On failure the exception message is returned. Success returns an empty string,
                // which callers use to tell the two apart.
                return ioe.Message;
            }
            catch (InvalidOperationException ioe)
            {
                Log.WriteLog("***", "setPiDat", "Errore di scrittura PI.dat - " + ioe.ToString());
                return ioe.Message;
            }
            return "";
        }

        /// <summary>
        /// Metodo che applica tutte le modifiche apportate ai sismogrammi in seguito alla modifica del time marker e dello status position
        /// </summary>
        /// <param name="markerTimeListUpper">lista dell’oggetto con i valori del time marker</param>
        /// <param name="statusListUpper">lista dell’oggetto con i valori degli status position</param>
        /// <param name="sensType">qualora si stia operando sulla linea superiore utilizzo il valore “u”, altrimenti un valore diverso</param>
        /// <param name="mainViewModel">MainViewModel in cui sono riportati i parametri della campagna</param>
        /// <param name="wave">onda con cui sto lavorando</param>
        /// <returns></returns>
        internal static bool SaveAllChanges(List<MarkerTimeSismo> markerTimeListUpper, List<StatusSismo> statusListUpper, string sensType, MainViewModel mainViewModel, string wave = null)
        {
            string fwave = string.Empty;

            // A null wave is treated as P, and the other values are upper-cased so "s" selects the
            // Vs file.
            if (wave != null)
            {
                wave = wave.ToUpper();
            }
            else
            {
                wave = Constants.WaveP;
            }

            List<PseudoIntervalProcessing> listaPI;
            // These readers never create a missing file, so the PI file must already hold both
            // sensor entries before changes can be applied.
            listaPI = (wave == Constants.WaveS) ? GetPIElabVs(mainViewModel) : GetPIElab(mainViewModel);

            PseudoIntervalProcessing sens;
            // verifico se è stata modificata la linea superiore o inferiore
            if (sensType == "u")
            {
                // "u" selects the upper line. Every other value, including "U", selects the lower
                // one.
                sens = listaPI[0];
            }
            else
            {
                sens = listaPI[1];
            }

            // eseguo un ciclo su tutti i markertimelistupper
            foreach (var item in markerTimeListUpper)
            {
                // cerco il Zdata a cui applicare i valori del markertime
                var search = sens.ListZData.Find(x => x.Zsensor == item.Zref);
                // Levels are matched by exact equality between Zsensor and the row's Zref. A
                // marker whose depth has no level is skipped silently.
                if (search != null)
                {
                    // The marker is stored multiplied by 1000, and GetMarkerTime divides by 1000
                    // on the way back. For example, 0.0125 is stored as 12.5.
                    search.TimeMarker = item.MarkerTime * 1000;
                }
            }
            // eseguo un ciclo su tutti gli statuseslist
            foreach (var item in statusListUpper)
            {
                // cerco il Zdata a cui applicare i valori dello status
                var search = sens.ListZData.Find(x => x.Zsensor == item.Zref);
                if (search != null)
                {
                    // The status is copied as-is. Status 0 is what GetMaxDepth, RemoveInvalidSeism
                    // and ApplyStatus treat as a valid level.
                    search.Status = item.Status;
                }
            }
            // The write goes to the upper-case VS or VP folder, which matches the folder used by
            // setPiDat and UpdatePI.
            fwave = (wave == Constants.WaveS) ? "VS" : "VP";
            var directory = System.IO.Path.Combine(ReportDataSource.SiteFolder, mainViewModel.CurrentTest.FolderName, fwave);

            // creo il file di resource
            if (Directory.Exists(directory))
            {
                // The file is written only if the folder already exists. Unlike setPiDat and
                // UpdatePI, this method does not create the folder; it returns false instead.
                var resource = System.IO.Path.Combine(directory, Constants.PiFileName);
                // salvo le modifiche all’interno del PI.dat
                var writer = new XmlSerializer(typeof(List<PseudoIntervalProcessing>));
                var ns = new XmlSerializerNamespaces();
                ns.Add("", "");

                try
                {
                    using (var file = new StreamWriter(resource, false))
                    {
                        // salvo i dati in "PI.dat"
                        writer.Serialize(file, listaPI, ns);
                    }
                }
                catch (IOException ioe)
                {
                    Log.WriteLog("***", "SetTimeMarker", "Errore di scrittura PI.dat - " + ioe.ToString());
                    return false;
                }
                catch (InvalidOperationException ioe)
                {
                    Log.WriteLog("***", "SetTimeMarker", "Errore di scrittura PI.dat - " + ioe.ToString());
                    return false;
                }
                // true means the whole list was serialized back. The changes exist only in memory
                // until this write succeeds.
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Metodo per la memorizzazione del nuovo timemarker
        /// viene richiamto nel momento in cui si preme sul pulsante "Apply" e sia stato modificato uno dei valori 
        /// time marker oppure status position
        /// </summary>
        /// <param name="tmarkerValue">valore del nuovo marker</param>
        /// <param name="zsensor">valore della profondità zeta per determinare il sensore a cui assegnare il valore</param>
        /// <param name="sensor">se si opera nella riga superiore sarà uguale a "u"</param>
        /// <param name="mainViewModel">riferimento al mainViewModel per recuperare la posizione dei file nel disco</param>
        /// <returns>restituisce false se non è stato possibile salvare l'informazione</returns>
        internal static bool SetTimeMarker(double tmarkerValue, double zsensor, string sensor, MainViewModel mainViewModel, string wave = null)
        {
            string fwave = string.Empty;

            if (wave != null)
            {
                // The wave is normalized the same way as in SaveAllChanges: null becomes P and
                // other values are upper-cased.
                wave = wave.ToUpper();
            }
            else
            {
                wave = Constants.WaveP;
            }

            List<PseudoIntervalProcessing> listaPI;
            listaPI = (wave == Constants.WaveS) ? GetPIElabVs(mainViewModel) : GetPIElab(mainViewModel);

            Zdata sens;
            if (sensor == "u")
            {
                // The level must exist at exactly zsensor on the chosen line, because the result
                // of Find is used directly below.
                sens = listaPI[0].ListZData.Find(z => z.Zsensor == zsensor);
            }
            else
            {
                sens = listaPI[1].ListZData.Find(z => z.Zsensor == zsensor);
            }

            // The marker is scaled by 1000 before storing. For example, 0.02 is stored as 20, and
            // GetMarkerTime returns 0.02.
            sens.TimeMarker = (tmarkerValue*1000);
            fwave = (wave == Constants.WaveS) ? "VS" : "VP";
            string directory = System.IO.Path.Combine(ReportDataSource.SiteFolder, mainViewModel.CurrentTest.FolderName, fwave);

            // As in SaveAllChanges, a missing folder returns false and nothing is written.
            if (Directory.Exists(directory))
            {
                var resource = System.IO.Path.Combine(directory, Constants.PiFileName);

                var writer = new XmlSerializer(typeof(List<PseudoIntervalProcessing>));
                var ns = new XmlSerializerNamespaces();
                ns.Add("", "");
                try
                {
                    using (var file = new StreamWriter(resource, false))
                    {
                        writer.Serialize(file, listaPI, ns);
                    }
                }
                catch (IOException ioe)
                {
                    Log.WriteLog("***", "SetTimeMarker", "Errore di scrittura PI.dat - " + ioe.ToString());
                    return false;
                }
                catch (InvalidOperationException ioe)
                {
                    Log.WriteLog("***", "SetTimeMarker", "Errore di scrittura PI.dat - " + ioe.ToString());
                    return false;
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        #region ChangeZeta;
        /// <summary>
        /// Controllo se ci sono dei sismogrammi con Ztip uguale alla nuova profondità
        /// </summary>
        /// <param name="detailsRows">Lista dei sismogrammi visibili a grid</param>
        /// <param name="newZtip">Ztip della nuova profondità di ricerca</param>
        /// <param name="waveType">Topo onda</param>
        /// <returns></returns>
        internal static bool MeasurementExistsinZtip(List<GridData> detailsRows, double newZtip, string waveType)
        {
            List<SeismicData> ListaSismogrammi = new List<SeismicData>();
            GraphTest newTest = new GraphTest();
            // The result is true when any seismogram of the wave in the current test has a ZRef
            // exactly equal to newZtip. The decision rests only on this reload from
            // ReportDataSource.
            ListaSismogrammi = ReportDataSource.LoadVxAcquire(waveType, true, ReportDataSource.CurrentTest.FolderName).FindAll(x => x.ZRef == newZtip);
            if (ListaSismogrammi.Count() > 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Eseguo un backup dei file prima di eseguire il cambio di profondità
        /// </summary>
        /// <param name="detailsRows">Lista dei sismogrammi visibili a grid</param>
        /// <param name="wave">ND</param>
        /// <returns></returns>
        internal static bool Backup(List<GridData> detailsRows, string wave)
        {
            try
            {
                Test test = ReportDataSource.CurrentTest;
                // The wave is upper-cased before the comparison, so P maps to the VP folder and
                // every other value to VS.
                string fwave = wave.ToUpper() == Constants.WaveP ? "VP" : "VS";
                // Copies go to a Backup subfolder inside the wave folder, which is created on
                // first use.
                string directory = System.IO.Path.Combine(ReportDataSource.SiteFolder, test.FolderName, fwave, "Backup");
                string directorylive = System.IO.Path.Combine(ReportDataSource.SiteFolder, test.FolderName, fwave);
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                // The PI file is copied first, overwriting any earlier backup. If the PI file is
                // missing, the copy throws and no seismograms are backed up.
                File.Copy(System.IO.Path.Combine(directorylive, Constants.PiFileName), System.IO.Path.Combine(directory, Constants.PiFileName), true);
                foreach (GridData singleRow in detailsRows)
                {
                    // Each grid row's seismogram file is named from its Number. For example, row
                    // 17 is copied as 17.sdm.
                    string fileSismo = singleRow.Number.ToString() + ".sdm";
                    File.Copy(System.IO.Path.Combine(directorylive, fileSismo), System.IO.Path.Combine(directory, fileSismo), true);
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.W(942, "Eccezione in Backup(): " + ex.Message, "PseudoInterval.Backup()");
                // Any failure is logged, the user sees the localized backup error message, and the
                // method returns false.
                MessageBox.Show(Testi.BackupError, "", MessageBoxButton.OK, MessageBoxImage.Error);

                return false;
            }
        }
        /// <summary>
        /// Eseguo un recover dei file mnel caso in cui alcuni parametri non siano stati accettati
        /// </summary>
        /// <param name="detailsRows"></param>
        /// <param name="wave"></param>
        /// <returns></returns>
        internal static bool Recover(List<GridData> detailsRows, string wave)
        {
            try
            {
                return false;
            }
            catch (Exception ex)
            {
                Log.W(984, "Eccezione in Recover(): " + ex.Message, "PseudoInterval.Backup()");
                return false;
            }
        }
        /// <summary>
        /// Cotrollo se ci sono tutti i parametri possibili al cambio di profondità
        /// </summary>
        /// <param name="detailsRows"></param>
        /// <param name="newZtip"></param>
        /// <param name="wave"></param>
        /// <param name="sameTS"></param>
        /// <param name="sameHD"></param>
        /// <param name="sameSD"></param>
        /// <param name="sameNS"></param>
        /// <param name="sameTSample"></param>
        /// <returns></returns>
        internal static bool CheckParameters(List<GridData> detailsRows, double newZtip, string wave, ref string sameTS, ref string sameHD, ref string sameSD, ref string sameNS, ref string sameTSample)
        {
            try
            {
                // All five outputs are reset first. When no valid seismogram exists at the new
                // depth they stay empty, which reports no differences.
                sameTS = string.Empty;
                sameHD = string.Empty;
                sameSD = string.Empty;
                sameNS = string.Empty;
                sameTSample = string.Empty;
                Test test = ReportDataSource.CurrentTest;
                string fwave = wave.ToUpper() == Constants.WaveP ? "VP" : "VS";
                string directory = System.IO.Path.Combine(ReportDataSource.SiteFolder, test.FolderName, fwave);
                List<SeismicData> ListaSismogrammi = new List<SeismicData>();
                GraphTest newTest = new GraphTest();
                // Only seismograms already at exactly newZtip with TriggerType 1 are considered as
                // the reference for the comparison.
                ListaSismogrammi = ReportDataSource.LoadVxAcquire(wave.ToUpper(), true, ReportDataSource.CurrentTest.FolderName).FindAll(x => x.ZRef == newZtip && x.TriggerType == 1);
                // ValidSism narrows the list to those whose upper-sensor PI entry is Selectable,
                // so the first valid one becomes the reference.
                var validSismos = ValidSism(ListaSismogrammi, wave.ToUpper());
                // Only grid rows still marked Selectable take part, and the first of them supplies
                // the values compared against the reference.
                var groupRows = detailsRows.FindAll(x => x.Selectable);
                if (validSismos.Count > 0)
                {
                    // The sensor spacing is the lower depth minus the upper depth, rounded to 3
                    // decimals. For example, 3.5 - 2.5 gives 1.0, compared against the grid row's
                    // ZLower - ZUpper.
                    var zdist = Math.Round(validSismos[0].Sensors[1].ZSensor - validSismos[0].Sensors[0].ZSensor, 3);
                    var hd = validSismos[0].DistHammer;
                    var td = validSismos[0].ExternalTrigger.Delay;
                    var zd = validSismos[0].Sensors[0].ZSensor;
                    var tsd = validSismos[0].SampleTime;
                    var nsd = validSismos[0].Samples;
                    // The time shift is taken from the trigger label by stripping either the
                    // Italian or the English wrapper. For example, "Esterno (Tₛₕ 12 ms)" leaves
                    // "12", which is parsed as 12.
                    var tl = groupRows[0].Trigger.Contains("Esterno") ? groupRows[0].Trigger.Replace("Esterno (Tₛₕ ", "").Replace(" ms)", "") : groupRows[0].Trigger.Replace("External (Tₛₕ ", "").Replace(" ms)", "");
                    var ets = Convert.ToInt32(tl);
                    var hs = groupRows[0].HammerDist;
                    var tss = groupRows[0].Ts;
                    var nss = groupRows[0].Nsample;
                    var zdists = Math.Round(groupRows[0].ZLower - groupRows[0].ZUpper, 3);

                    // Each output is an empty string when the values match, or a label naming the
                    // differing parameter. Hammer distance and sensor distance use localized
                    // labels.
                    sameTS = td == ets ? "" : "Time Shift";
                    sameHD = hd == hs ? "" : Testi.CZHammerDistance;
                    sameSD = zdist == zdists ? "" : Testi.CZSensorDistance;
                    sameNS = nsd == nss ? "" : "N sample";
                    sameTSample = tss == tsd ? "" : "T sample";
                }
                // The method returns true whether or not differences were found. false means only
                // that an exception occurred.
                return true;
            }
            catch (Exception ex)
            {
                Log.W(1011, "Eccezione in CheckParameters(): " + ex.Message, "PseudoInterval.CheckParameters()");
                Recover(detailsRows, "P");
                return false;
            }

        }
        private static List<SeismicData> ValidSism(List<SeismicData> sismos, string wave)
        {
            var validSism = new List<SeismicData>();
            // The PI data of the current test is read. A missing or empty file is turned into an
            // exception that CheckParameters' catch handles.
            var pi = wave == Constants.WaveP ? GetPIElab(null, ReportDataSource.CurrentTest.FolderName) : GetPIElabVs(null, ReportDataSource.CurrentTest.FolderName);
            if (pi == null || pi.Count == 0)
                throw new NullReferenceException("PI.dat not found");
            var upperList = pi[0];
            // All input seismograms share one ZRef, so the upper level is found once from the
            // first seismogram's upper depth and used for all of them.
            var zup =sismos[0].Sensors[0].ZSensor;
            var zdata = upperList.ListZData.Find(x => x.Zsensor == zup);
            foreach (var sismo in sismos)
            {
                // A seismogram is kept when its entry on the upper line is Selectable; the lower
                // line is not consulted.
                if (zdata.SeismList.Find(x => x.IdFile == sismo.ID).Selectable)
                    validSism.Add(sismo);
            }
            return validSism;
        }
        /// <summary>
        /// Metodo per il cambio di profondità
        /// </summary>
        /// <param name="detailsRows"></param>
        /// <param name="newZtip"></param>
        /// <param name="wave"></param>
        /// <param name="opt"></param>
        /// <param name="unico"></param>
        /// <returns></returns>
        internal static bool NewZSismos(List<GridData> detailsRows, double newZtip, string zAttuale, string wave, string opt, bool unico = false)
        {
            try
            {
                // With unico set, only the seismogram in the first detail row is moved. Otherwise
                // every seismogram at the current depth moves.
                var sismoId = unico ? detailsRows[0].Number : 0;
                var pi = wave.ToUpper() == Constants.WaveP ? GetPIElab(null, ReportDataSource.CurrentTest.FolderName) : GetPIElabVs(null, ReportDataSource.CurrentTest.FolderName);
                if (pi.Count == 0)
                    throw new NullReferenceException("PI.dat not found");
                var list = ReportDataSource.LoadVxAcquire(wave.ToUpper(), false, ReportDataSource.CurrentTest.FolderName);
                var unic = unico ? list.FindAll(x => x.ZRef == Convert.ToDouble(zAttuale) && x.ID == sismoId) : list.FindAll(x => x.ZRef == Convert.ToDouble(zAttuale));
                var oldUpper = pi[0];
                var oldLower = pi[1];
                var zz = Convert.ToDouble(zAttuale);
                double upperZSens = unic[0].Sensors[0].ZSensor;
                double lowerZSens = unic[0].Sensors[1].ZSensor;
                // The sensor offsets from the tip are kept across the move. Example: tip 10 with
                // sensors at 8.5 and 9.5 gives offsets 1.5 and 0.5, so a new tip of 12 puts the
                // sensors at 10.5 and 11.5.
                var ud = Math.Round(zz - upperZSens, 3);
                var qd = Math.Round(zz - lowerZSens, 3);
                var newUpdistance = Math.Round(newZtip - ud, 3);
                var newQdistance = Math.Round(newZtip - qd, 3);
                // A move that would put either sensor above depth 0 is rejected. The exception
                // ends in the catch, which logs it, shows a message and returns false.
                if (newUpdistance < 0 || newQdistance < 0)
                    throw new ArgumentException("Wrong Depth");
                var ooUpper = oldUpper.ListZData.Find(z => z.Zsensor == upperZSens);
                var indexU = oldUpper.ListZData.FindIndex(z => z.Zsensor == upperZSens);
                // The new level takes the old level's hammer distance and status, but its
                // TimeMarker starts at 0, so the marker has to be set again at the new depth.
                var nUpper = new Zdata() { HammerDistance = ooUpper.HammerDistance, Status = ooUpper.Status, Zsensor = newUpdistance, TimeMarker = 0, SeismList = new List<SeismFile>() };
                // In single mode the same SeismFile object is moved, and the old level is deleted
                // once its last seismogram has left.
                if (unico)
                {
                    var seism = ooUpper.SeismList.Find(x => x.IdFile == sismoId);
                    nUpper.SeismList.Add(seism);
                    oldUpper.ListZData[indexU].SeismList.Remove(seism);
                    if (oldUpper.ListZData[indexU].SeismList.Count == 0)
                    {
                        oldUpper.ListZData.RemoveAt(indexU);
                    }
                }
                else
                {
                    // In whole-level mode each entry is copied with its flags, and then the old
                    // level is removed outright.
                    foreach (var seism in ooUpper.SeismList)
                    {
                        var newseism = new SeismFile()
                        {
                            IdFile = seism.IdFile,
                            Select = seism.Select,
                            Selectable = seism.Selectable
                        };
                        nUpper.SeismList.Add(newseism);
                    }
                    oldUpper.ListZData.RemoveAt(indexU);
                }
                oldUpper.ListZData.Add(nUpper);
                // After the new level is appended, the list is re-sorted by depth so ListZData
                // stays in ascending Zsensor order.
                oldUpper.ListZData = oldUpper.ListZData.OrderBy(z => z.Zsensor).ToList();

                var ooLower = oldLower.ListZData.Find(z => z.Zsensor == lowerZSens);
                var indexL = oldLower.ListZData.FindIndex(z => z.Zsensor == lowerZSens);
                // The lower line gets the same treatment with its own offset, so both sensor lines
                // move by the same tip shift.
                var nLower = new Zdata() { HammerDistance = ooLower.HammerDistance, Status = ooLower.Status, Zsensor = newQdistance, TimeMarker = 0, SeismList = new List<SeismFile>() };
                if (unico)
                {
                    var seism = ooLower.SeismList.Find(x => x.IdFile == sismoId);
                    nLower.SeismList.Add(seism);
                    oldLower.ListZData[indexL].SeismList.Remove(seism);
                    if (oldLower.ListZData[indexL].SeismList.Count == 0)
                    {
                        oldLower.ListZData.RemoveAt(indexL);
                    }
                }
                else
                {
                    foreach (var seism in ooLower.SeismList)
                    {
                        var newseism = new SeismFile()
                        {
                            IdFile = seism.IdFile,
                            Select = seism.Select,
                            Selectable = seism.Selectable
                        };
                        nLower.SeismList.Add(newseism);
                    }
                    oldLower.ListZData.RemoveAt(indexL);
                }
                oldLower.ListZData.Add(nLower);
                oldLower.ListZData = oldLower.ListZData.OrderBy(z => z.Zsensor).ToList();

                // The PI file is rewritten before the seismogram files, and UpdatePI does not
                // catch write errors, so a failure here stops the loop below and lands in the
                // catch.
                UpdatePI(pi, wave);
                var folder = Path.Combine(ReportDataSource.SiteFolder, ReportDataSource.CurrentTest.FolderName);
                foreach (var sismo in unic)
                {
                    // Each moved seismogram gets the new tip depth and the shifted sensor depths,
                    // then is saved through SaveSismo in the test folder.
                    sismo.ZRef = newZtip;
                    sismo.Sensors[0].ZSensor = newUpdistance;
                    sismo.Sensors[1].ZSensor = newQdistance;
                    SaveSismo(sismo, folder, wave);
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.W(942, "Eccezione in NewZSismo(): " + ex.Message, "PseudoInterval.NewZSismo()");
                MessageBox.Show(Testi.BackupError, "", MessageBoxButton.OK, MessageBoxImage.Error);

                return false;
            }
        }
        /// <summary>
        /// Aggiorna il sismogramma con i parametri dello pseudointervallo
        /// </summary>
        /// <param name="sismos1"></param>
        /// <param name="wave"></param>
        private static void UpdateSismo(List<SeismicData> sismos1, string wave)
        {
            //FUNZIONE INUTILIZZATA
            string folder = Path.Combine(ReportDataSource.SiteFolder, ReportDataSource.CurrentTest.FolderName);
        }
        /// <summary>
        /// Salva lo pseudointervallo in un file
        /// </summary>
        /// <param name="pi"></param>
        /// <param name="wave"></param>
        internal static void UpdatePI(List<PseudoIntervalProcessing> pi, string wave)
        {
            // UpdatePI resets the chart cache with true, while SaveSismo passes false.
            Box.ResetChartCache(true);
            string directory;
            // The wave is upper-cased before the comparison, so P maps to the VP folder and every
            // other value to VS.
            if (wave.ToUpper() == Constants.WaveP)
            {
                directory = Path.Combine(ReportDataSource.SiteFolder, ReportDataSource.CurrentTest.FolderName, "VP");
            }
            else
            {
                directory = Path.Combine(ReportDataSource.SiteFolder, ReportDataSource.CurrentTest.FolderName, "VS");
            }

            // The folder is created if it is missing, so this write works even for a test that
            // never had a PI file.
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            var resource = System.IO.Path.Combine(directory, Constants.PiFileName);

            var writer = new XmlSerializer(typeof(List<PseudoIntervalProcessing>));
            var ns = new XmlSerializerNamespaces();
            ns.Add("", "");
            // The file is overwritten in full. Unlike the other writers in this class, exceptions
            // are not caught here and go to the caller.
            using (var file = new StreamWriter(resource, false))
            {
                writer.Serialize(file, pi, ns);
            }
        }
        /// <summary>
        /// Cambio di zeta a scomparsa
        /// </summary>
        /// <param name="selectedGroup"></param>
        /// <param name="unSelectedGroup"></param>
        /// <param name="oldZ"></param>
        /// <param name="newZ"></param>
        /// <param name="wave"></param>
        /// <param name="group"></param>
        /// <param name="newZGroup"></param>
        internal void ChangeZeta(List<GridData> selectedGroup, List<GridData> unSelectedGroup, double oldZ, double newZ, string wave, int group, List<GridData> newZGroup)
        {
            try
            {
                // The data comes from the current test's file, and an empty result is turned into
                // an exception handled by the catch below.
                var pi = wave.ToUpper() == Constants.WaveP ? GetPIElab(null, ReportDataSource.CurrentTest.FolderName) : GetPIElabVs(null, ReportDataSource.CurrentTest.FolderName);
                if (pi.Count == 0)
                    throw new NullReferenceException("PI.dat not found");
                var oldUpper = pi[0];
                var oldLower = pi[1];
                var list = ReportDataSource.LoadVxAcquire(wave.ToUpper(), false, ReportDataSource.CurrentTest.FolderName);
                // The existing seismograms at newZ decide the path. None means a new level is
                // built from the sensor offsets; some means the selected rows are merged into that
                // existing level.
                var upperlist = list.FindAll(x => x.ZRef == newZ);
                var zdelete = list.FindAll(x => x.ZRef == oldZ);
                if (upperlist.Count == 0)
                {
                    // primo
                    MoveSeismograms(list, oldZ, newZ, oldUpper, oldLower, selectedGroup, unSelectedGroup, false);
                    // MoveSeismograms has just set ZUpperNew and ZLowerNew. Each selected row
                    // whose seismogram is found at the old depth is relabeled to the new tip and
                    // sensor depths and saved.
                    var folder = Path.Combine((ReportDataSource.SiteFolder), ReportDataSource.CurrentTest.FolderName);
                    foreach (var row in selectedGroup)
                    {
                        var id = row.Number;
                        var seismodelete = zdelete.FirstOrDefault(x => x.ID == id);
                        if (seismodelete != null)
                        {
                            seismodelete.ZRef = newZ;
                            seismodelete.Sensors[0].ZSensor = ZUpperNew;
                            seismodelete.Sensors[1].ZSensor = ZLowerNew;
                            SaveSismo(seismodelete, folder, wave);
                        }                        
                    }
                }
                else
                {
                    // In the merge path, MoveSeismograms takes the target sensor depths from the
                    // first seismogram already at newZ instead of computing them.
                    MoveSeismograms(list, oldZ, newZ, oldUpper, oldLower, selectedGroup, unSelectedGroup, true);
                    var folder = Path.Combine((ReportDataSource.SiteFolder), ReportDataSource.CurrentTest.FolderName);

                    // The target levels are looked up by the depths MoveSeismograms stored in the
                    // shared fields.
                    var oldUpperData = oldUpper.ListZData.FirstOrDefault(x => x.Zsensor == ZUpperNew);
                    var oldLowerData = oldLower.ListZData.FirstOrDefault(x => x.Zsensor == ZLowerNew);

                    foreach (var row in selectedGroup)
                    {
                        // The selected rows are appended to the caller's newZGroup list, so the
                        // caller sees the merged group after this method returns.
                        newZGroup.Add(row);
                    }

                    // Rows without a valid trigger are dropped from a copy, and ActiveGroup then
                    // picks the largest set of rows that agree on hammer distance, trigger
                    // validity, time shift, sample time and sample count.
                    var actGroup = new List<GridData>(newZGroup);
                    actGroup.RemoveAll(x => !x.TriggerValid);
                    if (actGroup.Count > 0)
                        actGroup = ActiveGroup(actGroup);

                    // Both target levels take the hammer distance of the chosen group's first row.
                    oldUpperData.HammerDistance = actGroup[0].HammerDist;
                    oldLowerData.HammerDistance = actGroup[0].HammerDist;

                    // Every entry on both target levels is re-flagged. It becomes selected and
                    // selectable only when its IdFile belongs to the chosen group; all others are
                    // cleared.
                    foreach (var itemp in oldUpperData.SeismList)
                    {
                        var select = actGroup.FirstOrDefault(x => x.Number == itemp.IdFile);
                        if (select != null)
                        {
                            itemp.Select = true;
                            itemp.Selectable = true;
                        }
                        else
                        {
                            itemp.Select = false;
                            itemp.Selectable = false;
                        }
                    }
                    foreach (var itemp in oldLowerData.SeismList)
                    {
                        var select = actGroup.FirstOrDefault(x => x.Number == itemp.IdFile);
                        if (select != null)
                        {
                            itemp.Select = true;
                            itemp.Selectable = true;
                        }
                        else
                        {
                            itemp.Select = false;
                            itemp.Selectable = false;
                        }
                    }
                    foreach (var row in selectedGroup)
                    {
                        var id = row.Number;
                        var seismodelete = zdelete.FirstOrDefault(x => x.ID == id);
                        if (seismodelete != null)
                        {
                            seismodelete.ZRef = newZ;
                            seismodelete.Sensors[0].ZSensor = ZUpperNew;
                            seismodelete.Sensors[1].ZSensor = ZLowerNew;
                            SaveSismo(seismodelete, folder, wave);
                        }
                    }
                }
                // Both paths end with a single write of the PI list. The seismogram files were
                // already saved in the loops above.
                UpdatePI(pi, wave);
            }
            catch (Exception ex)
            {
                // Errors are logged and shown to the user. The method returns nothing, so callers
                // cannot see whether the change was applied.
                Log.W(942, "Eccezione in ChangeZSismo(): " + ex.Message, "PseudoInterval.ChangeZSismo()");
                MessageBox.Show(Testi.BackupError, Testi.Error, MessageBoxButton.OK, MessageBoxImage.Error);

            }
        }

        /// <summary>
        /// Sposta pi e sismogrammi a scomparsa
        /// </summary>
        /// <param name="seismicDatas"></param>
        /// <param name="oldZ"></param>
        /// <param name="newZ"></param>
        /// <param name="p0"></param>
        /// <param name="p1"></param>
        /// <param name="selectedGroup"></param>
        /// <param name="unSelectedGroup"></param>
        /// <param name="hasSeismo"></param>
        private void MoveSeismograms(List<SeismicData> seismicDatas, double oldZ, double newZ, PseudoIntervalProcessing p0, PseudoIntervalProcessing p1, List<GridData> selectedGroup, List<GridData> unSelectedGroup, bool hasSeismo)
        {
            // The move needs seismograms at the old depth. Without any, the localized backup error
            // is thrown to the caller's catch.
            var currentLevelSeismogrammi = seismicDatas.FindAll(x => x.ZRef == oldZ);
            if (currentLevelSeismogrammi.Count == 0)
                throw new NullReferenceException(Testi.BackupError);
            // The current level's sensor depths are taken from the first seismogram at oldZ and
            // used to locate the existing Zdata on each line.
            var upperZSens = currentLevelSeismogrammi[0].Sensors[0].ZSensor;
            double lowerZSens = currentLevelSeismogrammi[0].Sensors[1].ZSensor;
            List<SeismicData> seismogrammiNextLevel;
            if (hasSeismo)
            {
                seismogrammiNextLevel = seismicDatas.FindAll(x => x.ZRef == newZ);
                ZUpperNew = seismogrammiNextLevel[0].Sensors[0].ZSensor;
                ZLowerNew = seismogrammiNextLevel[0].Sensors[1].ZSensor;
            }
            else
            {
                // Without seismograms at the target, the new depths keep the old offsets. Example:
                // oldZ 10 with sensors at 8.5 and 9.5 gives offsets 1.5 and 0.5, so newZ 14 yields
                // 12.5 and 13.5.
                var uDistance = Math.Round(oldZ - currentLevelSeismogrammi[0].Sensors[0].ZSensor, 3);
                var lDistance = Math.Round(oldZ - currentLevelSeismogrammi[0].Sensors[1].ZSensor, 3);
                ZUpperNew = Math.Round(newZ - uDistance, 3);
                ZLowerNew = Math.Round(newZ - lDistance, 3);
            }

            // A negative depth for either sensor aborts the move before any list is changed.
            if (ZUpperNew < 0 || ZLowerNew < 0)
                throw new ArgumentException("Wrong Depth");

            var currentUpper = p0.ListZData.Find(z => z.Zsensor == upperZSens);
            var currentLower = p1.ListZData.Find(z => z.Zsensor == lowerZSens);
            var indexU = p0.ListZData.FindIndex(z => z.Zsensor == upperZSens);
            var indexL = p1.ListZData.FindIndex(z => z.Zsensor == lowerZSens);
            var upperDataCurrentLevel = p0.ListZData[indexU];
            var lowerDataCurrentLevel = p1.ListZData[indexL];
            Zdata nextUpperLevel;
            Zdata nextLowerLevel;
            // In the merge path the existing target levels are reused. Otherwise new levels copy
            // the current hammer distance, status and TimeMarker, unlike NewZSismos, which resets
            // the marker.
            if (hasSeismo)
            {
                nextUpperLevel = p0.ListZData.FirstOrDefault(x => x.Zsensor == ZUpperNew);
                nextLowerLevel = p1.ListZData.FirstOrDefault(x => x.Zsensor == ZLowerNew);
            }
            else
            {
                nextUpperLevel = new Zdata() { HammerDistance = currentUpper.HammerDistance, Status = currentUpper.Status, Zsensor = ZUpperNew, TimeMarker = currentUpper.TimeMarker, SeismList = new List<SeismFile>() };
                nextLowerLevel = new Zdata() { HammerDistance = currentLower.HammerDistance, Status = currentLower.Status, Zsensor = ZLowerNew, TimeMarker = currentLower.TimeMarker, SeismList = new List<SeismFile>() };
            }
            // For each selected row, the SeismFile objects themselves move from the current level
            // to the target on both lines. Rows missing from a line are skipped on that line only.
            foreach (var row in selectedGroup)
            {
                var seismUp = p0.ListZData[indexU].SeismList.FirstOrDefault(x => x.IdFile == row.Number);
                if (seismUp != null)
                {
                    nextUpperLevel.SeismList.Add(seismUp);
                    p0.ListZData[indexU].SeismList.Remove(seismUp);
                }

                var seismLw = p1.ListZData[indexL].SeismList.FirstOrDefault(x => x.IdFile == row.Number);
                if (seismLw != null)
                {
                    nextLowerLevel.SeismList.Add(seismLw);
                    p1.ListZData[indexL].SeismList.Remove(seismLw);
                }
            }
            if (!hasSeismo)
            {
                // The new levels are added only when no target level existed; merged entries
                // already sit inside existing levels.
                p0.ListZData.Add(nextUpperLevel);
                p1.ListZData.Add(nextLowerLevel);
            }
            // Both lines are re-sorted by depth, and the current-level indices are then looked up
            // again because sorting can shift positions.
            p0.ListZData = p0.ListZData.OrderBy(x => x.Zsensor).ToList();
            p1.ListZData = p1.ListZData.OrderBy(x => x.Zsensor).ToList();
            indexU = p0.ListZData.FindIndex(z => z.Zsensor == upperZSens);
            indexL = p1.ListZData.FindIndex(z => z.Zsensor == lowerZSens);
            // When both current levels have been emptied they are deleted, and nothing is left to
            // re-select.
            if (p0.ListZData[indexU].SeismList.Count == 0 && p1.ListZData[indexL].SeismList.Count == 0)
            {
                p0.ListZData.RemoveAt(indexU);
                p1.ListZData.RemoveAt(indexL);
                return;
            }
            // Otherwise the remaining rows are checked. If some have a valid trigger but none is
            // still Selectable, the largest consistent group among them is promoted to selected.
            var actGroup = new List<GridData>(unSelectedGroup);
            actGroup.RemoveAll(x => !x.TriggerValid);
            if (actGroup.Count > 0)
            {
                var selectGroup = unSelectedGroup.FindAll(x => x.Selectable);
                if (selectGroup.Count == 0)
                {
                    selectGroup = ActiveGroup(actGroup);
                    if (selectGroup.Count > 0)
                    {
                        // The grid rows of the promoted group are replaced by the same rows
                        // flagged as selected, so unSelectedGroup keeps each row once.
                        unSelectedGroup.RemoveAll(x => x.Group == selectGroup[0].Group);
                        foreach (var elem in selectGroup)
                        {
                            elem.Selectable = true;
                            elem.StatusLower = "selected";
                            elem.StatusUpper = "selected";
                        }
                        unSelectedGroup.AddRange(selectGroup);

                        // The current levels take the promoted group's hammer distance, and only
                        // the matching SeismFile entries are switched on; the other entries keep
                        // their flags.
                        upperDataCurrentLevel.HammerDistance = selectGroup[0].HammerDist;
                        lowerDataCurrentLevel.HammerDistance = selectGroup[0].HammerDist;
                        foreach (var itemp in upperDataCurrentLevel.SeismList)
                        {
                            if (selectGroup.FirstOrDefault(x => x.Number == itemp.IdFile) != null)
                            {
                                itemp.Selectable = true;
                                itemp.Select = true;
                            }
                        }
                        foreach (var itemp in lowerDataCurrentLevel.SeismList)
                        {
                            if (selectGroup.FirstOrDefault(x => x.Number == itemp.IdFile) != null)
                            {
                                itemp.Selectable = true;
                                itemp.Select = true;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Seleziona il gruppo di dati che ha all'interno il maggior numero di elementi
        /// tendenzialmente quello con il maggior numero di dati sarà quello da visualizzare in grid
        /// </summary>
        /// <param name="unSelectGroup"></param>
        /// <returns></returns>
        private static List<GridData> ActiveGroup(List<GridData> unSelectGroup)
        {
            var selectGroup = new List<GridData>();
            // Rows are grouped on hammer distance, trigger validity, time shift, sample time and
            // sample count, the same keys GroupBy uses for S-waves.
            var dataGr = unSelectGroup.GroupBy(c => new { hd = c.HammerDist, isActive = c.TriggerValid, ts = c.TimeShift, tsample = c.Ts, ns = c.Nsample }).Select(x => new GridDataGroup() { data = x.ToList() }).ToList();
            var selectedGroup = new GridDataGroup();
            // The largest group wins, and ties go to the group formed first, because
            // OrderByDescending is stable. Example: three rows at hammer 2 and two at hammer 3
            // give the three. The callers check that the input is not empty before calling.
            selectedGroup = dataGr.OrderByDescending(x => x.data.Count).First();
            if (selectedGroup.data.Count > 0)
                selectGroup = selectedGroup.data;
            return selectGroup;
        }
        #endregion

        #region una sola;
        /// <summary>
        /// Cambio zeta su una sola misura
        /// </summary>
        /// <param name="detailsRows"></param>
        /// <param name="newZtip"></param>
        /// <param name="zAttuale"></param>
        /// <param name="wave"></param>
        /// <param name="opt"></param>
        /// <param name="unico"></param>
        /// <returns></returns>
        internal static bool ChangeZSismos(List<GridData> detailsRows, double newZtip, string zAttuale, string wave, string opt, bool unico = false)
        {
            try
            {
                // Unlike NewZSismos, this variant moves seismograms onto a depth that already has
                // seismograms, taking the sensor depths from there.
                var pi = wave.ToUpper() == Constants.WaveP ? GetPIElab(null, ReportDataSource.CurrentTest.FolderName) : GetPIElabVs(null, ReportDataSource.CurrentTest.FolderName);
                var sismoId = unico ? detailsRows[0].Number : 0;
                if (pi.Count == 0)
                    throw new NullReferenceException("PI.dat not found");
                List<SeismicData> list = ReportDataSource.LoadVxAcquire(wave.ToUpper(), false, ReportDataSource.CurrentTest.FolderName);
                // The seismograms already at newZtip provide the target sensor depths, so at least
                // one must exist.
                var widenSign = list.FindAll(x => x.ZRef == newZtip);
                var sismos1 = unico ? list.FindAll(x => x.ZRef == Convert.ToDouble(zAttuale) && x.ID == sismoId) : list.FindAll(x => x.ZRef == Convert.ToDouble(zAttuale));
                var uppper = pi[0];
                var lower = pi[1];
                double upperZSens = widenSign[0].Sensors[0].ZSensor;
                double lowerZSens = widenSign[0].Sensors[1].ZSensor;
                var upperList = uppper.ListZData.FindAll(z => z.Zsensor.Equals(upperZSens));
                // opt controls the flags. "attiva" clears every entry already at the target and
                // keeps the incoming flags; "uguali" keeps both sets of flags; any other value
                // adds the incoming entries unselected.
                if (opt == "attiva")
                {
                    foreach (var seism in upperList[0].SeismList)
                    {
                        seism.Select = false;
                        seism.Selectable = false;
                    }
                }

                // The source level is found from the first moved seismogram's upper depth,
                // compared with Equals, which matches the exact depth used elsewhere.
                var oldupperdata = uppper.ListZData.FindAll(z => z.Zsensor.Equals(sismos1[0].Sensors[0].ZSensor));
                var indexU = uppper.ListZData.FindIndex(z => z.Zsensor.Equals(sismos1[0].Sensors[0].ZSensor));
                // In single mode one copied entry is added, the original is removed, and the
                // source level is deleted once it is empty.
                if (unico)
                {
                    var useism = oldupperdata[0].SeismList.Find(x => x.IdFile == sismoId);
                    if (opt == "attiva")
                    {
                        upperList[0].SeismList.Add(new SeismFile { IdFile = useism.IdFile, Select = useism.Select, Selectable = useism.Selectable });
                    }
                    else if (opt == "uguali")
                    {
                        upperList[0].SeismList.Add(new SeismFile { IdFile = useism.IdFile, Select = useism.Select, Selectable = useism.Selectable });
                    }
                    else
                    {
                        upperList[0].SeismList.Add(new SeismFile { IdFile = useism.IdFile, Select = false, Selectable = false });
                    }
                    uppper.ListZData[indexU].SeismList.Remove(useism);

                    if (uppper.ListZData[indexU].SeismList.Count == 0)
                    {
                        uppper.ListZData.RemoveAt(indexU);
                    }
                }
                else
                {
                    // In whole-level mode every entry is copied with flags chosen by opt, and then
                    // the source level is removed.
                    foreach (var seism in oldupperdata[0].SeismList)
                    {
                        if (opt == "attiva")
                        {
                            upperList[0].SeismList.Add(new SeismFile { IdFile = seism.IdFile, Select = seism.Select, Selectable = seism.Selectable });
                        }
                        else if (opt == "uguali")
                        {
                            upperList[0].SeismList.Add(new SeismFile { IdFile = seism.IdFile, Select = seism.Select, Selectable = seism.Selectable });
                        }
                        else
                        {
                            upperList[0].SeismList.Add(new SeismFile { IdFile = seism.IdFile, Select = false, Selectable = false });
                        }
                    }
                    uppper.ListZData.RemoveAt(indexU);
                }
                // The target entries are ordered by IdFile after the merge.
                upperList[0].SeismList = upperList[0].SeismList.OrderBy(x => x.IdFile).ToList();

                // The lower line is handled the same way, using the lower sensor depth of the
                // target and of the first moved seismogram.
                var lowerList = lower.ListZData.FindAll(z => z.Zsensor.Equals(lowerZSens));
                if (opt == "attiva")
                {
                    foreach (var seism in lowerList[0].SeismList)
                    {
                        seism.Select = false;
                        seism.Selectable = false;
                    }
                }
                var oldlowerdata = lower.ListZData.FindAll(z => z.Zsensor.Equals(sismos1[0].Sensors[1].ZSensor));
                var indexL = lower.ListZData.FindIndex(z => z.Zsensor.Equals(sismos1[0].Sensors[1].ZSensor));
                if (unico)
                {
                    var lseism = oldlowerdata[0].SeismList.Find(x => x.IdFile == sismoId);
                    if (opt == "attiva")
                    {
                        lowerList[0].SeismList.Add(new SeismFile { IdFile = lseism.IdFile, Select = lseism.Select, Selectable = lseism.Selectable });
                    }
                    else if (opt == "uguali")
                    {
                        lowerList[0].SeismList.Add(new SeismFile { IdFile = lseism.IdFile, Select = lseism.Select, Selectable = lseism.Selectable });
                    }
                    else
                    {
                        lowerList[0].SeismList.Add(new SeismFile { IdFile = lseism.IdFile, Select = false, Selectable = false });
                    }
                    lower.ListZData[indexL].SeismList.Remove(lseism);
                    if (lower.ListZData[indexL].SeismList.Count == 0)
                    {
                        lower.ListZData.RemoveAt(indexL);
                    }
                }
                else
                {
                    foreach (var seism in oldlowerdata[0].SeismList)
                    {
                        if (opt == "attiva")
                        {
                            lowerList[0].SeismList.Add(new SeismFile { IdFile = seism.IdFile, Select = seism.Select, Selectable = seism.Selectable });
                        }
                        else if (opt == "uguali")
                        {
                            lowerList[0].SeismList.Add(new SeismFile { IdFile = seism.IdFile, Select = seism.Select, Selectable = seism.Selectable });
                        }
                        else
                        {
                            lowerList[0].SeismList.Add(new SeismFile { IdFile = seism.IdFile, Select = false, Selectable = false });
                        }
                    }
                    lower.ListZData.RemoveAt(indexL);
                }
                lowerList[0].SeismList = lowerList[0].SeismList.OrderBy(x => x.IdFile).ToList();

                // The PI file is written first, then each moved seismogram is relabeled to the
                // target tip and to the sensor depths of the existing level, and saved.
                UpdatePI(pi, wave);
                var folder = Path.Combine(ReportDataSource.SiteFolder, ReportDataSource.CurrentTest.FolderName);
                foreach (var sismo in sismos1)
                {
                    sismo.ZRef = newZtip;
                    sismo.Sensors[0].ZSensor = upperZSens;
                    sismo.Sensors[1].ZSensor = lowerZSens;
                    SaveSismo(sismo, folder, wave);
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.W(942, "Eccezione in ChangeZSismo(): " + ex.Message, "PseudoInterval.ChangeZSismo()");
                MessageBox.Show(Testi.BackupError, "", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }
        /// <summary>
        /// Cambio della distanza della mazza sulle misure di un gruppo
        /// </summary>
        /// <param name="groupRows"></param>
        /// <param name="DetailsRows"></param>
        /// <param name="newHD"></param>
        /// <param name="wave"></param>
        /// <param name="group"></param>
        internal static void ChangeHammerDistance(List<GridData> groupRows, List<GridData> DetailsRows, double newHD, string wave, int group)
        {
            try
            {
                // An empty group is a no-op, which also protects the groupRows[0] access below.
                if (groupRows.Count == 0)
                    return;
                wave = wave.ToUpper();
                var folder = Path.Combine(ReportDataSource.SiteFolder, ReportDataSource.CurrentTest.FolderName);
                // The reference depth comes from the first row, parsed with the current culture,
                // and selects the seismograms to update.
                var zRef = Convert.ToDouble(groupRows[0].Zref);
                var seismicDatas = ReportDataSource.LoadVxAcquire(wave, false, ReportDataSource.CurrentTest.FolderName).FindAll(x => x.ZRef == zRef);
                var pilist = wave.ToUpper() == Constants.WaveP ? GetPIElab(null, ReportDataSource.CurrentTest.FolderName) : GetPIElabVs(null, ReportDataSource.CurrentTest.FolderName);
                var upperList = pilist[0];
                var lowerList = pilist[1];
                int sismoNumber = 0;
                // For each row, the levels at that row's upper and lower depths get the new
                // distance, its seismogram is updated and saved, and the matching grid row is
                // changed, so rows at the same depth update the same levels.
                foreach (var row in groupRows)
                {
                    var upZData = upperList.ListZData.Find(x => x.Zsensor == row.ZUpper);
                    var loZData = lowerList.ListZData.Find(x => x.Zsensor == row.ZLower);
                    upZData.HammerDistance = newHD;
                    loZData.HammerDistance = newHD;

                    var sismo = seismicDatas.FirstOrDefault(x => x.ID == row.Number);
                    if (sismo != null)
                    {
                        sismo.DistHammer = newHD;
                        SaveSismo(sismo, folder, wave);
                    }

                    var gridSismo = DetailsRows.Find(x => x.Number == row.Number);
                    if (gridSismo != null)
                    {
                        gridSismo.HammerDist = newHD;
                    }
                    // The last row belonging to the requested group is remembered, so that group
                    // can be found again after regrouping.
                    if (row.Group == group)
                    {
                        sismoNumber = row.Number;
                    }
                }

                // The rows are regrouped with the new hammer distances. The Group numbers are
                // written onto the shared GridData objects, so the caller's rows see the new
                // values.
                DetailsRows = GroupBy(DetailsRows, wave);
                var _sismo = DetailsRows.FirstOrDefault(x => x.Number == sismoNumber);
                if (_sismo != null)
                {
                    var selectedGroup = DetailsRows.FindAll(x => x.Group == _sismo.Group);
                    var invalidRows = DetailsRows.FindAll(x => x.Group != _sismo.Group);

                    // The remembered row's group becomes the valid one and all other groups
                    // invalid. ValidGroup reloads the PI file, applies the flags and writes it.
                    ValidGroup(selectedGroup, invalidRows, wave);
                }
            }
            catch (Exception ex)
            {
                Log.W(1390, "Eccezione in ChangeHammerDistance(): " + ex.Message, "PseudoInterval.ChangeHammerDistance()");
                MessageBox.Show(Testi.CZErrore, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Controllo se ci sono sismogrammi in specifico profodità
        /// </summary>
        /// <param name="Zupper"></param>
        /// <param name="v"></param>
        /// <returns></returns>
        internal static bool AreThereSismo(double Zupper, string v)
        {
            // The upper line of the current test is checked for a level at exactly Zupper. The
            // result is true only when that level holds more than one seismogram, so a single
            // seismogram gives false.
            var listpi = GetPI(null, ReportDataSource.CurrentTest.FolderName, Constants.WaveP);
            var listup = listpi[0].ListZData.FindAll(x => x.Zsensor == Zupper);

            if (listup.Count > 0 && listup[0].SeismList.Count > 1)
                return true;
            return false;
        }
        /// <summary>
        /// Metodo per evidenziare i gruppi delle misure
        /// </summary>
        /// <param name="detailsRows"></param>
        /// <param name="waveType"></param>
        /// <returns></returns>
        internal static List<GridData> GroupBy(List<GridData> detailsRows, string waveType = "P")
        {
            
            List<GridData> groupData = new List<GridData>();
            List<GridDataGroup> dataGr;
            // "P" is compared exactly. P-waves group on hammer distance, trigger validity and time
            // shift; any other value also adds sample count and sample time.
            if (waveType == "P")
            {
                dataGr = detailsRows.GroupBy(c => new { hd = c.HammerDist, isActive = c.TriggerValid, ts = c.TimeShift }).Select(x => new GridDataGroup() { data = x.ToList() }).ToList();
            }
            else
            {
                dataGr = detailsRows.GroupBy(c => new { hd = c.HammerDist, isActive = c.TriggerValid, ts = c.TimeShift, ns = c.Nsample, tsample = c.Ts }).Select(x => new GridDataGroup() { data = x.ToList() }).ToList();
            }
            // Groups are numbered from 1 in the order their first row appears, and the output
            // lists each group's rows together. Example: rows A (hammer 2), B (hammer 3) and C
            // (hammer 2) come out as A and C in group 1, then B in group 2.
            for (int i = 0; i < dataGr.Count; i++)
            {
                GridDataGroup recodSets = dataGr[i];
                int gruop = i + 1;
                foreach (GridData gridRow in recodSets.data)
                {
                    gridRow.Group = gruop;
                    groupData.Add(gridRow);
                }
            }
            return groupData;
        }
        /// <summary>
        /// Rimuove i dati agli sotto i valori validi dal file pi.dat
        /// </summary>
        /// <param name="groupRows"></param>
        /// <param name="invalidRows"></param>
        /// <param name="wave"></param>
        internal static void ValidGroup(List<GridData> groupRows, List<GridData> invalidRows, string wave)
        {
            // The levels are located from the first group row's depths, so all rows are expected
            // to share the same upper and lower depth.
            var pilist = wave.ToUpper() == Constants.WaveP ? GetPIElab(null, ReportDataSource.CurrentTest.FolderName) : GetPIElabVs(null, ReportDataSource.CurrentTest.FolderName);
            var upperList = pilist[0];
            var lowerList = pilist[1];
            var upZData = upperList.ListZData.Find(x => x.Zsensor == groupRows[0].ZUpper);
            var loZData = lowerList.ListZData.Find(x => x.Zsensor == groupRows[0].ZLower);

            upZData.HammerDistance = groupRows[0].HammerDist;
            loZData.HammerDistance = groupRows[0].HammerDist;

            // A seismogram is switched on only when its entry exists on both lines. Rows found on
            // a single line keep their flags.
            foreach (var row in groupRows)
            {
                var upSeism = upZData.SeismList.FirstOrDefault(x => x.IdFile == row.Number);
                var loSeism = loZData.SeismList.FirstOrDefault(x => x.IdFile == row.Number);
                if (upSeism != null && loSeism != null)
                {
                    upSeism.Select = true;
                    upSeism.Selectable = true;
                    loSeism.Select = true;
                    loSeism.Selectable = true;
                }
            }
            // The invalid rows are cleared on both lines under the same both-lines condition, and
            // the file is then rewritten.
            foreach (var row in invalidRows)
            {
                var upSeism = upZData.SeismList.FirstOrDefault(x => x.IdFile == row.Number);
                var loSeism = loZData.SeismList.FirstOrDefault(x => x.IdFile == row.Number);
                if (upSeism != null && loSeism != null)
                {
                    upSeism.Select = false;
                    upSeism.Selectable = false;
                    loSeism.Select = false;
                    loSeism.Selectable = false;
                }
            }
            UpdatePI(pilist, wave);
        }
        #endregion
        #endregion
        internal static void RemoveFileDat(string wave)
        {
            try
            {
                // The file for the wave is deleted if present, using VP for P and VS for every
                // other value. Errors are logged and not rethrown.
                var path = Path.Combine(ReportDataSource.SiteFolder, ReportDataSource.CurrentTest.FolderName, wave.ToUpper() == Constants.WaveP ? "VP" : "VS", Constants.PiFileName);
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (Exception ex)
            {
                Log.Wl($"Eccezione in {nameof(RemoveFileDat)}(): ", ex, true, true);
            }
        }

        internal static void CopyMarkerTime(List<PseudoIntervalProcessing> oldpi, string waveType)
        {
            try
            {
                // The current file is reloaded, and the markers from the oldpi snapshot are copied
                // onto levels with exactly the same depth. Depths that no longer exist are
                // ignored.
                var pilist = waveType.ToUpper() == Constants.WaveP ? GetPIElab(null, ReportDataSource.CurrentTest.FolderName) : GetPIElabVs(null, ReportDataSource.CurrentTest.FolderName);
                PseudoIntervalProcessing upperList = pilist[0];
                PseudoIntervalProcessing lowerList = pilist[1];

                PseudoIntervalProcessing oldUpperPi = oldpi[0];
                PseudoIntervalProcessing oldLowerPi = oldpi[1];
                foreach (var valori in oldUpperPi.ListZData)
                {
                    var search = upperList.ListZData.Find(x => x.Zsensor == valori.Zsensor);
                    if (search != null)
                    {
                        search.TimeMarker = valori.TimeMarker;
                    }
                }
                foreach (var valori in oldLowerPi.ListZData)
                {
                    var search = lowerList.ListZData.Find(x => x.Zsensor == valori.Zsensor);
                    if (search != null)
                    {
                        search.TimeMarker = valori.TimeMarker;
                    }
                }
                // Only TimeMarker values are carried over; status, hammer distance and seismogram
                // lists come from the reloaded file.
                UpdatePI(pilist, waveType);
            }
            catch (Exception ex)
            {
                Log.Wl($"Eccezione in {nameof(CopyMarkerTime)}(): ", ex, true, true);
            }
        }

        internal static bool IsPlotable(int id, string waveType, double zref, string sensor)
        {
            // The default is true. It is returned when the seismogram is missing from the lower
            // line, and also when any exception is logged, for example when no upper level holds
            // the id.
            bool isplot = true;
            try
            {
                var pilist = GetPI(null, ReportDataSource.CurrentTest.FolderName, waveType);
                var upperList = pilist[0];
                var lowerList = pilist[1];

                // The level is located by the seismogram id and not by depth, so the check works
                // even if the caller's depth is stale.
                var upZdata = upperList.ListZData.Find(x => x.SeismList.Any(y => y.IdFile == id));
                var loZdata = lowerList.ListZData.Find(x => x.SeismList.Any(y => y.IdFile == id));
                if (loZdata == null)
                {
                    return true;
                }
                var upperSeism = upZdata.SeismList.Find(x => x.IdFile == id);
                var lowerSeism = loZdata.SeismList.Find(x => x.IdFile == id);
                // "u" reads the upper entry's Select flag; every other value reads the lower one.
                if (sensor == "u")
                {
                    isplot = upperSeism.Select;
                }
                else
                {
                    isplot = lowerSeism.Select;
                }
            }
            catch (Exception ex)
            {
                Log.Wl($"Eccezione in {nameof(IsPlotable)}(): ", ex, true, true);
            }
            return isplot;
        }


        internal static List<Campioni> RemoveInvalidSeism(List<Campioni> listaCampioni, List<StatusSismo> statusList)
        {
            List<Campioni> newlistCampioni = new List<Campioni>();
            // Eseguo un ciclo su tutti i campioni della superiore
            foreach (var Campione in listaCampioni)
            {
                // Each sample's depth must appear in statusList. Only samples whose status there
                // is 0 are kept, in their original order.
                var find = statusList.Find(z => z.Zref == Campione.Zsensor);
                if (find.Status == 0)
                {
                    newlistCampioni.Add(Campione);
                }
            }
            return newlistCampioni;
        }


        internal static List<Campioni> ApplyStatus(List<Campioni> listaCampioni, List<StatusSismo> statusList)
        {
            List<Campioni> listaElaborata = new List<Campioni>();
            List<Campioni> listToReturn = new List<Campioni>();
            try
            {
                // Each sample except the last gets its index as Cod and a next-depth label that
                // depends on the next sample's status. The last sample always shows "--".
                var n = listaCampioni.Count;
                for (int i = 0; i < n; i++)
                {
                    var Campione = listaCampioni[i];
                    if (i < n - 1)
                    {
                        Campione.Cod = (i);
                        Campioni proxCampione = listaCampioni[i + 1];

                        if (statusList.Find(z => z.Zref == proxCampione.Zsensor) != null)
                        {
                            int estatus = statusList.Find(z => z.Zref == proxCampione.Zsensor).Status;
                            // When the next sample has status 2, the chain stops: Znext becomes -1
                            // and its label "--".
                            if (estatus == 2)
                            {
                                GetFirstStatusOk(Campione.Zsensor, statusList);
                                Campione.Znext = -1;
                                Campione.sZnext = "--";
                            }
                            else if (estatus == 1)
                            {
                                // When the next sample has status 1, it is skipped and the label
                                // points to the next deeper status-0 depth. Example: depths 2 (0),
                                // 4 (1) and 6 (0) give the sample at 2 a Znext of 6.
                                double zok = GetFirstStatusOk(Campione.Zsensor, statusList);
                                if (zok != -1)
                                {
                                    Campione.Znext = zok;
                                    Campione.sZnext = zok.ToString();
                                }
                                else
                                {
                                    Campione.Znext = -1;
                                    Campione.sZnext = "--";
                                }
                            }
                            else
                            {
                                // Otherwise the sample keeps the Znext value it already had and
                                // only its label is set. If the next sample's depth is not in
                                // statusList, nothing is changed.
                                Campione.sZnext = Campione.Znext.ToString();
                            }
                        }
                    }
                    else
                    {
                        Campione.sZnext = "--";
                        Campione.Cod = (i);
                    }

                    // aggiungo le misure secondo
                    listaElaborata.Add(Campione);
                }

                // Aggiungo solo le misure che hanno status = 0, ovvero che il risultato è "buono"
                foreach (var campione in listaElaborata)
                {
                    // Only samples whose depth has status 0 survive the final pass, so in the
                    // example above the sample at 4 is dropped after its neighbour has been
                    // relinked.
                    var ssismo = statusList.Find(x => x.Zref == campione.Zsensor);
                    if (ssismo != null)
                        if (ssismo.Status == 0)
                            listToReturn.Add(campione);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged with their stack trace, and whatever was collected so far
                // is returned.
                Log.W($"PseudoInterval.ApplyStatus() - {ex.Message}\n{ex.StackTrace}");
            }
            return listToReturn;
        }
        internal static List<MarkerTimeSismo> GetMarkerTime(MainViewModel mainViewModel = null, string sensType = null, string testName = null, string wave = null)
        {
            List<MarkerTimeSismo> ListMarkerTimeSismo = new List<MarkerTimeSismo>();
            // A null wave stays null and fails the WaveS test below, so it reads the P-wave file.
            if (wave != null)
            {
                wave = wave.ToUpper();
            }
            List<PseudoIntervalProcessing> listaPI;
            if (wave == Constants.WaveS)
            {
                listaPI = GetPIElabVs(mainViewModel, testName);
            }
            else
            {
                listaPI = GetPIElab(mainViewModel, testName);
            }

            PseudoIntervalProcessing sens;
            // "u" selects the upper line. Every other value, including null, selects the lower
            // line, which is the opposite default from GetStatus.
            if (sensType == "u" && listaPI != null)
            {
                sens = listaPI[0];
            }
            else
            {
                sens = listaPI[1];
            }
            // Eseguo un ciclo su lutti i dati secondo il verso della sonda
            foreach (var item in sens.ListZData)
            {
                // The stored marker is divided by 1000, the inverse of SaveAllChanges and
                // SetTimeMarker. For example, 12.5 comes back as 0.0125.
                ListMarkerTimeSismo.Add(new MarkerTimeSismo() { MarkerTime = item.TimeMarker / 1000, Zref = item.Zsensor, Status = item.Status });
            }
            return ListMarkerTimeSismo;
        }
        // Vado alla prima profondità con status = 0
        private static double GetFirstStatusOk(double zsensor, List<StatusSismo> statusList)
        {
            // -1 means no usable deeper depth. The list is searched in its own order, so
            // statusList is expected to run by ascending depth.
            double Znext = -1;
            // The search stops at the first deeper level with status 0 or 2. A status-2 level
            // blocks the chain. Example: 2 (0), 4 (1), 6 (2), 8 (0) searched from 2 stops at 6 and
            // returns -1.
            StatusSismo statusOk = statusList.Find(x => x.Zref > zsensor && (x.Status == 0 || x.Status == 2));

            if (statusOk != null && statusOk.Status == 0)
            {
                Znext = statusOk.Zref;
            }
            return Znext;
        }
        internal static List<StatusSismo> GetStatus(MainViewModel mainViewModel = null, string sensType = null, string testName = null, string wave = null)
        {
            List<StatusSismo> ListStatus = new List<StatusSismo>();
            if (wave != null)
            {
                wave = wave.ToUpper();
            }
            List<PseudoIntervalProcessing> listaPI;
            if (wave == Constants.WaveS)
            {
                listaPI = GetPIElabVs(mainViewModel, testName);
            }
            else
            {
                listaPI = GetPIElab(mainViewModel, testName);
            }

            // The upper line is the default. Only an exact "l" selects the lower line, so a null
            // sensType reads the upper line here.
            PseudoIntervalProcessing sens = listaPI[0];
            if (sensType == "l")
            {
                sens = listaPI[1];
            }
            foreach (var item in sens.ListZData)
            {
                // The status of every level is returned, valid or not, in the stored order of
                // ListZData.
                ListStatus.Add(new StatusSismo() { Status = item.Status, Zref = item.Zsensor });
            }
            return ListStatus;
        }
    }
}
