/*
 * Reads and writes per-user settings and derives sensor spacing values. Settings live in the Sdmt
 * folder under roaming application data: an XML options file that getOptions reads on every call,
 * user.json that the user getters and setters read and rewrite whole, and options.json, found
 * through Utilities.setPath, for the probe serial number. The sensor helpers parse .sdm XML files
 * in a site's test folder for the Z of sensors 1 and 2. SensorsDistance range-checks the distances
 * the serial-port service returns, writes defaults back to the service when a reading is out of
 * range, and saves the result in the options. Most read failures fall back to a default value
 * instead of throwing.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using System.Reflection;
using Newtonsoft.Json;
using Sdmt.Model;
using Sdmt.BusinessObjects;
using Sdmt.Classes;

namespace Sdmt
{
    /// <summary>
    /// Static helpers with no cached state: each call goes back to disk, so a value written by one
    /// method is seen by the next read.
    /// </summary>
    public static class Options
    {
        /// <summary>
        /// user.json sits directly in the Sdmt data folder, while options.json is resolved through
        /// Utilities.setPath.
        /// </summary>
        private const string user_json = "user.json";
        private const string jsonOptions = "options.json";
        private const string jsonConfig = "config.json";

        /// <summary>
        /// Deserializes ApplicationOptions.xml from the Sdmt data folder, or returns a newly
        /// constructed ApplicationOptions when the file is absent. Its callers test GeneralOptions
        /// or DmtOptions for null before use. Deserialization errors are not caught here and reach
        /// the caller.
        /// </summary>
        private static ApplicationOptions getOptions()
        {
            ApplicationOptions options = new ApplicationOptions();
            XmlSerializer serializer = new XmlSerializer(typeof(ApplicationOptions));
            string path = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Sdmt"), "ApplicationOptions.xml");
            
            if (File.Exists(path))
            {
                using (StreamReader reader = new StreamReader(path))
                {
                    // The using block closes the reader even when Deserialize throws, so the file
                    // is not left locked.
                    options = (ApplicationOptions)serializer.Deserialize(reader);
                }
            }

            return options;
        }

        /// <summary>
        /// Returns GeneralOptions.InputPressureUM from the saved options, or 0 when there is no
        /// GeneralOptions section.
        /// </summary>
        public static int PressUnity()
        {
            var appOptions = getOptions();
            if (appOptions.GeneralOptions != null)
                return appOptions.GeneralOptions.InputPressureUM;

            return 0;
        }

        /// <summary>
        /// Falls back to "." when GeneralOptions is missing, so numbers are then formatted with a
        /// dot.
        /// </summary>
        public static string DecimalSeparator()
        {
            var appOptions = getOptions();
            if (appOptions.GeneralOptions != null)
                return appOptions.GeneralOptions.DecimalSeparator;

            return ".";
        }

        /// <summary>
        /// Returns false when the options carry no DmtOptions section, and DmtOptions.HasThrust
        /// otherwise.
        /// </summary>
        public static bool HasThrust()
        {
            var appOptions = getOptions();
            if (appOptions != null && appOptions.DmtOptions != null)
                return appOptions.DmtOptions.HasThrust;

            return false;
        }

        /// <summary>
        /// Returns SnSDMTProbe from options.json, or 0 when the file is absent or the key is
        /// missing or null. Scheda's nullable int is what tells a missing key apart from a stored
        /// 0. A JSON parse error is not caught.
        /// </summary>
        internal static int GetSnDMTProbeFromFile()
        {


            string appFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Sdmt");
            string path = Utilities.setPath(Options.jsonOptions);     //"options.json"

            if (File.Exists(path))
            {
                Scheda scheda = JsonConvert.DeserializeObject<Scheda>(File.ReadAllText(path));
                if (scheda.SnSDMTProbe.HasValue)
                {
                    return scheda.SnSDMTProbe.Value;
                }
                else
                {
                    return 0;
                }
            }
            else
                return 0;
        }

        /// <summary>
        /// Loads the existing Scheda or starts a new one, sets the serial number and rewrites the
        /// file indented. Scheda carries only SnSDMTProbe, so the rewritten file holds that key
        /// alone. Only an IOException from the write is caught and logged; a parse error in an
        /// existing file propagates before anything is written.
        /// </summary>
        internal static void SetSnDMTProbeToFile(int value)
        {
            string path = Utilities.setPath(Options.jsonOptions);     //"options.json"

            Scheda scheda = new Scheda();
            if (File.Exists(path))
            {
                scheda = JsonConvert.DeserializeObject<Scheda>(File.ReadAllText(path));
            }

            scheda.SnSDMTProbe = value;
            string json = JsonConvert.SerializeObject(scheda, Formatting.Indented);
            try
            {
                System.IO.File.WriteAllText(path, json);
            }
            catch (System.IO.IOException ex)
            {
                Log.WriteLog("", "Options.css", "Impossibile scrivere il file options.json"); ;
            }
        }

        /// <summary>
        /// Returns the Firm stored in user.json, or null when the file doesn't exist.
        /// </summary>
        internal static string GetFirm()
        {
            string path = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Sdmt"), Options.user_json);

            if (File.Exists(path))
            {
                User user = JsonConvert.DeserializeObject<User>(File.ReadAllText(path));
                return user.Firm;
            }
            else
                return null;
        }

        /// <summary>
        /// Read-modify-write of user.json: it loads the existing User so its other fields survive,
        /// or starts from a new User when there is no file, then changes IdConsumer and rewrites
        /// the whole file indented. If the Sdmt folder doesn't exist, WriteAllText throws
        /// DirectoryNotFoundException, which is an IOException, so the failure goes to Log.W
        /// instead of the caller.
        /// </summary>
        internal static void setIdConsumer(string id)
        {
            string path = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Sdmt"), Options.user_json);
            User user = new User();
            if (File.Exists(path))
            {
                user = JsonConvert.DeserializeObject<User>(File.ReadAllText(path));
            }

            user.IdConsumer = id;
            string json = JsonConvert.SerializeObject(user, Formatting.Indented);
            try
            {
                System.IO.File.WriteAllText(path, json);
            }
            catch (System.IO.IOException ex)
            {
                Log.W(152, "Impossibile scrivere user.json", "Options.cs");
            }
        }

        /// <summary>
        /// Same read-modify-write of user.json as setIdConsumer, changing only Firm.
        /// </summary>
        internal static void setFirm(string firm)
        {
            string path = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Sdmt"), Options.user_json);
            User user = new User();
            if (File.Exists(path))
            {
                user = JsonConvert.DeserializeObject<User>(File.ReadAllText(path));
            }

            user.Firm = firm;
            string json = JsonConvert.SerializeObject(user, Formatting.Indented);
            try
            {
                System.IO.File.WriteAllText(path, json);
            }
            catch (System.IO.IOException ex)
            {
                Log.W(173, "Impossibile scrivere user.json", "Options.cs");
            }
        }

        /// <summary>
        /// Returns the AutomaticLicense flag from user.json, or false when the file doesn't exist.
        /// </summary>
        internal static bool GetAutomaticLicense()
        {
            string optionDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Sdmt");
            string path = Path.Combine(optionDir, Options.user_json);

            if (File.Exists(path))
            {
                User user = JsonConvert.DeserializeObject<User>(File.ReadAllText(path));
                return user.AutomaticLicense;
            }
            else
                return false;
        }

        /// <summary>
        /// Unlike the other user.json setters, this one writes only when the file already exists,
        /// so with no file the flag is not stored. Every exception, including a JSON parse error,
        /// is caught and handed to Log.Wl together with the exception.
        /// </summary>
        internal static void SetAutomaticLicense(bool automatic)
        {
            try
            {
                string optionDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Sdmt");
                string path = Path.Combine(optionDir, Options.user_json);
                User user = new User();
                if (File.Exists(path))
                {
                    user = JsonConvert.DeserializeObject<User>(File.ReadAllText(path));
                    user.AutomaticLicense = automatic;

                    string json = JsonConvert.SerializeObject(user, Formatting.Indented);
                    System.IO.File.WriteAllText(path, json);
                }
            }
            catch (Exception ex)
            {
                Log.Wl("Errore in setAutomaticLicense", ex, true, true);
            }
        }

        /// <summary>
        /// Same read-modify-write of user.json as setIdConsumer, changing only Operator.
        /// </summary>
        internal static void setOperator(string op)
        {
            string path = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Sdmt"), Options.user_json);
            User user = new User();
            if (File.Exists(path))
            {
                user = JsonConvert.DeserializeObject<User>(File.ReadAllText(path));
            }

            user.Operator = op;
            string json = JsonConvert.SerializeObject(user, Formatting.Indented);
            try
            {
                System.IO.File.WriteAllText(path, json);
            }
            catch (System.IO.IOException ex)
            {
                Log.W(195, "Impossibile scrivere user.json", "Options.cs");
            }
        }

        /// <summary>
        /// Returns IdConsumer from user.json, or null when the file doesn't exist.
        /// </summary>
        internal static string getIdConsumer()
        {
            string path = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Sdmt"), Options.user_json);

            if (File.Exists(path))
            {
                User user = JsonConvert.DeserializeObject<User>(File.ReadAllText(path));
                return user.IdConsumer;
            }
            else
                return null;
        }

        /// <summary>
        /// Returns Operator from user.json, or null when the file doesn't exist.
        /// </summary>
        internal static string GetOperator()
        {
            string path = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Sdmt"), Options.user_json);

            if (File.Exists(path))
            {
                User user = JsonConvert.DeserializeObject<User>(File.ReadAllText(path));
                return user.Operator;
            }
            else
                return null;
        }

        /// <summary>
        /// Legge la versione programma attualmente in uso [x.y.z]
        /// </summary>
        /// <returns></returns>
        internal static string GetVersion()
        {
            bool isNetworkDeployed = false;
            string version = Utilities.ProgramVersion(out isNetworkDeployed);

            string progVersion = Utilities.AssemblyVersion();
            if (string.IsNullOrEmpty(version))
            {
                //Utilizzo tecnica alternativa per numero di versione [x.y.z.*]
                string[] numbers = progVersion.Split('.');
                numbers = numbers.Take(numbers.Length - 1).ToArray();
                version = String.Join(".", numbers);
            }
            return version;        //i primi tre valori della AssemblyVersion [x.y.z]            
        }

        /// <summary>
        /// Returns 1 unless the first .sdm file in &lt;site&gt;/&lt;folderName&gt;/VS has both a
        /// sensor with ID 1 and a sensor with ID 2 that carry ZSensor. In that case it returns
        /// GraphicOptions.MaxDistanceVS from the current options. A missing folder, no .sdm file,
        /// an IOException or an XmlException all yield 1.
        /// </summary>
        internal static double GetDeltaZfromVsPIFile(string folderName, string waveType = "S")
        {
            double rtVal = 1;
            string siteFolder = ReportDataSource.SiteFolder;
            string dmtFolder = Path.Combine(siteFolder,folderName, "VS");
            if (!Directory.Exists(dmtFolder))
            {
                Log.WriteLog("***", "Options", "Impossibile trovare la cartella " + "VS");
                return rtVal;
            }

            // Directory.GetFiles gives no order guarantee, so when there are several .sdm files,
            // which one is read depends on the file system.
            string[] fls = Directory.GetFiles(dmtFolder, "*.sdm");
            if (fls.Length == 0)
            {
                return rtVal;
            }

            string file = fls[0];
            try
            {
                System.Xml.XmlDocument xml = new System.Xml.XmlDocument();
                xml.Load(file);

                string ZRef = xml.GetElementsByTagName("ZRef")[0].InnerText;
                System.Xml.XmlNodeList list = xml.GetElementsByTagName("Sensor");
                double? Z1 = null, Z2 = null;
                // For each Sensor element, an ID attribute of "1" or "2" decides whether Z1 or Z2
                // takes that element's ZSensor. The value is parsed with the invariant culture, so
                // a dot is the decimal mark whatever the user's locale. A later Sensor with the
                // same ID overwrites the earlier value.
                foreach (System.Xml.XmlNode node1 in list)
                {
                    foreach (System.Xml.XmlAttribute atr1 in node1.Attributes)
                    {
                        if (atr1.Name.Equals("ID") && atr1.Value.Equals("1"))
                        {
                            foreach (System.Xml.XmlAttribute atr2 in node1.Attributes)
                            {
                                if (atr2.Name.Equals("ZSensor"))
                                {
                                    Z1 = Double.Parse(atr2.Value, System.Globalization.CultureInfo.InvariantCulture);
                                }
                            }
                        }
                        else if (atr1.Name.Equals("ID") && atr1.Value.Equals("2"))
                        {
                            foreach (System.Xml.XmlAttribute atr2 in node1.Attributes)
                            {
                                if (atr2.Name.Equals("ZSensor"))
                                {
                                    Z2 = Double.Parse(atr2.Value, System.Globalization.CultureInfo.InvariantCulture);
                                }
                            }
                        }
                    }
                }
                // Both sensors must be found; if either one lacks ZSensor, the default of 1 stays.
                if (Z1.HasValue && Z2.HasValue)
                {
                    rtVal = ReportDataSource.CurrentOptions.GraphicOptions.MaxDistanceVS;
                }
            }
            catch (System.IO.IOException ex)
            {
                Log.WriteLog("***", "Options", "Impossibile leggere 1.sdm -" + ex.Message);
                return rtVal;
            }
            catch (System.Xml.XmlException xmlEx)
            {
                Log.WriteLog("***", "Options", "Xml malformato -" + xmlEx.Message);
                return rtVal;
            }

            return rtVal;
        }

        /// <summary>
        /// Calcola dal file le distanze fra le geofoni
        /// </summary>
        /// <returns>Delta</returns>
        /// <param name="item">Item.</param>  
        /// <param name="wave">Onda: (P o S)</param>
        /// <param name="testName">Nome Prova</param>  
        internal static double GetDeltaZfromVsFile(string testName, ElabTIMainListItem item, string wave = "S")
        {

            double refDepth = item.ZRef;

            double rtVal = 0;
            string siteFolder = ReportDataSource.SiteFolder;
            string folderName = wave == "S" ? Path.Combine(siteFolder, testName, "VS") :
                                              Path.Combine(siteFolder, testName, "VP");

            if (!Directory.Exists(folderName))
            {
                Log.WriteLog("***", "Options", "Impossibile trovare la cartella " + "VS");
                return rtVal;
            }

            string file = "";

            if (item.Nfile == null)
            {

                return 0.5;
            }
            // Names are tried in list order and the first existing file wins. Each name has ".sdm"
            // appended, so list entries must not already carry the extension.
            foreach (string n in item.Nfile)
            {
                string filePath = Path.Combine(folderName, n + ".sdm");
                if (File.Exists(filePath))
                {
                    file = filePath;
                    break;
                }
            }

            if (string.IsNullOrEmpty(file))
            {
                return rtVal;
            }

            try
            {


                System.Xml.XmlDocument xml = new System.Xml.XmlDocument();
                xml.Load(file);
                string ZRef = xml.GetElementsByTagName("ZRef")[0].InnerText;
                System.Xml.XmlNodeList list = xml.GetElementsByTagName("Sensor");
                double? Z1 = null, Z2 = null;
                // Same sensor matching as in GetDeltaZfromVsPIFile: the ID attribute picks Z1 or
                // Z2, a later duplicate overwrites an earlier one, and parsing uses the invariant
                // culture.
                foreach (System.Xml.XmlNode node1 in list)
                {
                    foreach (System.Xml.XmlAttribute atr1 in node1.Attributes)
                    {
                        if (atr1.Name.Equals("ID") && atr1.Value.Equals("1"))
                        {
                            foreach (System.Xml.XmlAttribute atr2 in node1.Attributes)
                            {
                                if (atr2.Name.Equals("ZSensor"))
                                {
                                    Z1 = Double.Parse(atr2.Value, System.Globalization.CultureInfo.InvariantCulture);
                                }
                            }
                        }
                        else if (atr1.Name.Equals("ID") && atr1.Value.Equals("2"))
                        {
                            foreach (System.Xml.XmlAttribute atr2 in node1.Attributes)
                            {
                                if (atr2.Name.Equals("ZSensor"))
                                {
                                    Z2 = Double.Parse(atr2.Value, System.Globalization.CultureInfo.InvariantCulture);
                                }
                            }
                        }
                    }
                }
                // Example: ZSensor 0.75 for ID 1 and 1.25 for ID 2 gives 0.5. If sensor 2 has the
                // lower Z, the result is negative, because no absolute value is taken.
                if (Z1.HasValue && Z2.HasValue)
                {
                    rtVal = Math.Round(Z2.Value - Z1.Value, 3); ;
                }
            }
            catch (System.IO.IOException ex)
            {
                Log.WriteLog("***", "Options", "Impossibile leggere 1.sdm -" + ex.Message);
                return rtVal;
            }
            catch (System.Xml.XmlException xmlEx)
            {
                Log.WriteLog("***", "Options", "Xml malformato -" + xmlEx.Message);
                return rtVal;
            }

            return rtVal;
        }

        /// <summary>
        /// Returns "Custom" when the first Gamma element in the test folder's TEST.dat has child
        /// nodes, and an empty string otherwise or when the folder is missing. Errors from loading
        /// TEST.dat, such as a missing file or bad XML, are not caught.
        /// </summary>
        internal static string GetGammaType(string testName)
        {
            string retVal = String.Empty;
            string siteFolder = ReportDataSource.SiteFolder;

            string folderName = Path.Combine(siteFolder, testName);

            if (!Directory.Exists(folderName))
            {
                Log.WriteLog("***", "Options", "Impossibile trovare la cartella " + "VS");
                return retVal;
            }
            string file = Path.Combine(folderName, "TEST.dat");

            System.Xml.XmlDocument xml = new System.Xml.XmlDocument();
            xml.Load(file);
            System.Xml.XmlNodeList lst = xml.GetElementsByTagName("Gamma");
            // An empty Gamma element counts as not custom; text inside it is a child node and does
            // count.
            if (lst != null && lst.Count > 0 && lst[0].HasChildNodes)
            {
                retVal = "Custom";
            }

            return retVal;
        }


    }

    /// <summary>
    /// Shape of options.json as read and written by the probe serial-number methods; the nullable
    /// int lets a missing key deserialize to null.
    /// </summary>
    class Scheda
    {
        public int? SnSDMTProbe { get; set; }
    }


    /// <summary>
    /// Classe utilizzata per eseguire i controlli sulle distanze dei sensori
    /// </summary>
    public class SensorsDistance
    {
        /// <summary>
        /// Holds the result of the last GetSnSDMTProbe call, which is 0 when the down check failed;
        /// CheckAndSetSensorsDistance uses it to pick the P default.
        /// </summary>
        int snScheda;

        int snFile;
        /// <summary>
        /// Last raw readings from the service, held so they can be range-checked before they reach
        /// the options.
        /// </summary>
        double? newVsDistance { get; set; }
        double? newVpDistance { get; set; }

        /// <summary>
        /// Distances taken from GeneralOptions at construction. SetOptionsSensorsDistance compares
        /// new readings against these and does not refresh them.
        /// </summary>
        public double curVsDistance { get; set; }
        public double curVpDistance { get; set; }

        int SnSDMTProbe { get; set; }
        int SnSDMTProbeFromModelView { get; set; }

        SerialPortService sps { get; set; }
        SerialPortInfo port { get; set; }
        ApplicationOptions applicationOptions { get; set; }

        /// <summary>
        /// ReportDataSource.CurrentOptions and its GeneralOptions must be non-null, because both
        /// distances are read from them here.
        /// </summary>
        public SensorsDistance(SerialPortInfo spi, SerialPortService sps)
        {
            this.sps = sps;
            this.port = spi;

            this.applicationOptions = ReportDataSource.CurrentOptions;
            curVsDistance = ReportDataSource.CurrentOptions.GeneralOptions.VsDistance;
            curVpDistance = ReportDataSource.CurrentOptions.GeneralOptions.VpDistance;
        }

        /// <summary>
        /// Saves a distance into GeneralOptions and calls SaveOptions only when it differs exactly
        /// from the value taken at construction; for example, 0.6040001 and 0.604 count as
        /// different. Wave "S" sets VsDistance, "P" sets VpDistance, and any other string does
        /// nothing. Callers must pass a non-null distance: a null one compares as different and
        /// .Value would then throw.
        /// </summary>
        void SetOptionsSensorsDistance(string strWave, double? distance)
        {
            if (strWave.Equals("S"))
            {
                if (curVsDistance != distance)
                {
                    applicationOptions.GeneralOptions.VsDistance = distance.Value;
                    ReportDataSource.SaveOptions(applicationOptions);
                }
            }
            if (strWave.Equals("P"))
            {
                if (curVpDistance != distance)
                {
                    applicationOptions.GeneralOptions.VpDistance = distance.Value;
                    ReportDataSource.SaveOptions(applicationOptions);
                }
            }
        }

        /// <summary>
        /// Writes a distance of 0 for both waves through the serial-port service.
        /// </summary>
        void ResetSensorsDistance()
        {
            sps.SetSensorsDistance("S", 0);
            sps.SetSensorsDistance("P", 0);
        }

        /// <summary>
        /// Opens the serial port if it is closed, then returns ReadVerHardDown's value only when
        /// CheckSchedaDown is true, and 0 otherwise.
        /// </summary>
        public int GetSnSDMTProbe()
        {
            int _snScheda = 0;

            if (!sps.PortIsOpen)
                sps.OpenSerialPort();
            if (sps.CheckSchedaDown())
            {
                _snScheda = sps.ReadVerHardDown();   //Viene restituita la versione della scheda visto che la versione supporta i soli geofoni S posizionati a 1 o 0.5 
            }

            return _snScheda;
        }

        /// <summary>
        /// Controlla e setta le distanze dei sensori presenti su scheda nelle opzioni
        /// </summary>
        internal int CheckAndSetSensorsDistance()
        {
            // GetSnSDMTProbe runs first so that the port is open before ReadSdmtProbeSensors is
            // called; the number it stores also picks the P default below.
            snScheda = GetSnSDMTProbe();

            // The sensor string selects the blocks: "S" runs only the S block, "P" only the P
            // block, "SP" both, and any other value neither, which leaves the options unchanged.
            // snScheda is returned in every case.
            string sensors = sps.ReadSdmtProbeSensors();

            #region Onda S

            if (sensors == "S" || sensors == "SP")
            {
                newVsDistance = sps.ReadSensorsDistance("S");
                // Accepted readings lie strictly between 0.1 and 10, so 0.5 is kept while null,
                // 0.1 or 10 fall back to the default. The default is written both to the service
                // and to the options so the two agree.
                if (newVsDistance != null && newVsDistance > 0.1 && newVsDistance < 10)
                {
                    SetOptionsSensorsDistance("S", newVsDistance);
                }
                else
                {
                    //Errore di lettura su scheda: distanza di default
                    sps.SetSensorsDistance("S", 0.5);
                    SetOptionsSensorsDistance("S", 0.5);
                }
            }

            #endregion Onda S

            #region Onda P

            if (sensors == "SP" || sensors == "P")
            {
                newVpDistance = sps.ReadSensorsDistance("P");
                if (newVpDistance != null && newVpDistance > 0.1 && newVpDistance < 10)
                {
                    SetOptionsSensorsDistance("P", newVpDistance);
                }
                else
                {
                    //Errore di lettura su scheda: distanza di default
                    if (snScheda == 820 || snScheda == 823 || snScheda == 829)
                    {
                        sps.SetSensorsDistance("P", 0.620);
                        SetOptionsSensorsDistance("P", 0.620);
                    }
                    else
                    {
                        sps.SetSensorsDistance("P", 0.604);
                        SetOptionsSensorsDistance("P", 0.604);
                    }
                }
            }

            #endregion Onda P
            return snScheda;

        }
    }




}
