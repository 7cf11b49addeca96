/*
 * Imports measurement data from an older on-disk layout into the current model. Most loaders
 * derive a name suffix from the second underscore token of the test folder's last path segment, so
 * ...\VERT_0012 gives 0012 and leads to files or subfolders such as Gamma_0012.dat, DMT_0012.dat,
 * DISSIP_0012 and VS_0012. Each loader parses its text format line by line and either returns
 * model objects or hands them to ReportDataSource save methods aimed at saveTestFolder.
 * LoadLegacyTestData calls the DMT, dissipation, Vs and Vp importers in that order according to
 * the Test flags. Seismogram import runs in two passes: LoadOldSdm reads each .sdm file, and the
 * kept list, with its samples cleared after saving, is then matched by file number when
 * LoadOldElabTI and LoadLegacyParams, or TestViewModel.ElabPI, rebuild the processing results. The
 * class holds no fields, so every call works only from its arguments and the files it reads.
 */
namespace Sdmt
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Windows;
    using System.Windows.Input;

    public static class LegacyMethods
    {
        /// <summary>
        /// True only when the path exists as a directory and its last segment starts with VERT_ in
        /// any letter case. A path that ends in a separator has an empty last segment, so it
        /// returns false even when the directory exists.
        /// </summary>
        public static bool IsVertFolder(string folder)
        {
            bool retVal = Directory.Exists(folder) && Path.GetFileName(folder).StartsWith("VERT_", StringComparison.InvariantCultureIgnoreCase);

            return retVal;
        }

        /// <summary>
        /// Carica i dati del Gamma Log da
        /// file di tipo gamma_x.dat
        /// presenti nella cartella di lavoro
        /// </summary>
        /// <param name="testDir">Cartella da cui prendere i dati</param>
        public static Model.GammaData LoadLegacyGamma(string testDir)
        {
            var retVal = new Model.GammaData();
            var testFolders = testDir.Split(Path.DirectorySeparatorChar);
            if (testFolders.Length == 0) return retVal;

            // The suffix is the second underscore token of the last path segment: for
            // ...\VERT_0012 the segment is VERT_0012 and tf[1] is 0012. A path that ends in a
            // separator gives an empty segment, so tf has one element and an empty GammaData comes
            // back.
            var tf = testFolders[testFolders.Length - 1].Split('_');
            if (tf.Length < 2) return retVal;

            // Only the second token is used, so VERT_0012_extra still looks for Gamma_0012.dat. A
            // missing file gives the empty object instead of an exception.
            var datFile = Path.Combine(testDir, "Gamma_" + tf[1] + ".dat");
            if (!File.Exists(datFile)) return retVal;

            string line;
            int counter = 0;
            int datalines = 0;
            using (var file = new StreamReader(datFile, Encoding.Default))
            {
                while ((line = file.ReadLine()) != null)
                {
                    // The first line is the header, and its first space-separated token is parsed
                    // into datalines. If that token is not an integer, datalines stays 0 and no
                    // row below is accepted.
                    if (counter == 0)  // Header
                    {
                        tf = line.Trim().Split(' ');
                        int.TryParse(tf[0].Trim(), out datalines);
                    }
                    else  // Data lines
                    {
                        // Rows are accepted only when the header number is exactly 2. Any other
                        // value leaves GammaList empty, although every line is still read to the
                        // end.
                        if (datalines == 2)
                        {
                            // depth : gamma
                            tf = line.Split(':');
                            // Each row is depth:gamma parsed with Constants.CultureUS, so
                            // 1.20:45.3 gives Depth 1.2 and Gamma 45.3. Fields after the second
                            // are ignored. A row where either value fails to parse is dropped, and
                            // reading goes on with the next line.
                            if (tf.Length >= 2)
                            {
                                double depth;
                                double gamma;

                                if (double.TryParse(tf[0], NumberStyles.Number, Sdmt.Constants.CultureUS, out depth) &&
                                    double.TryParse(tf[1], NumberStyles.Number, Sdmt.Constants.CultureUS, out gamma))
                                {
                                    retVal.GammaList.Add(new Model.GammaItem() { Depth = depth, Gamma = gamma });
                                }
                            }
                        }
                    }

                    counter++;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Carica i valori di pressione U
        /// </summary>
        /// <param name="testDir">Cartella da cui leggere i dati</param>
        public static Model.HydroData LoadLegacyU(string testDir)
        {
            // This uses the same suffix rule as LoadLegacyGamma to read U_<suffix>.dat into a
            // HydroData. It returns an empty object when the suffix or the file is missing.
            var retVal = new Model.HydroData();
            var testFolders = testDir.Split(Path.DirectorySeparatorChar);
            if (testFolders.Length == 0) return retVal;

            var tf = testFolders[testFolders.Length - 1].Split('_');
            if (tf.Length < 2) return retVal;

            var datFile = Path.Combine(testDir, "U_" + tf[1] + ".dat");
            if (!File.Exists(datFile)) return retVal;

            string line;
            int counter = 0;
            int datalines = 0;
            using (var file = new StreamReader(datFile, Encoding.Default))
            {
                while ((line = file.ReadLine()) != null)
                {
                    if (counter == 0)  // Header
                    {
                        // Unlike the gamma header, the whole trimmed first line must be an
                        // integer. A header such as "1 x" fails, sets datalines to 0 and stops any
                        // row from being imported.
                        if (!int.TryParse(line.Trim(), out datalines)) datalines = 0;
                    }
                    else  // Data lines
                    {
                        // Rows are read only when the header value is exactly 1, and the second
                        // colon field goes into Pressure. For example, 3.50:12.7 gives Depth 3.5
                        // and Pressure 12.7, and unparsable rows are skipped.
                        if (datalines == 1)
                        {
                            tf = line.Split(':');
                            if (tf.Length >= 2)
                            {
                                double depth; double gamma;

                                if (double.TryParse(tf[0], NumberStyles.Number, Constants.CultureUS, out depth) &&
                                    double.TryParse(tf[1], NumberStyles.Number, Constants.CultureUS, out gamma))
                                {
                                    retVal.HydroList.Add(new Model.HydroItem() { Depth = depth, Pressure = gamma });
                                }
                            }
                        }
                    }
                    counter++;
                }

            }
            return retVal;
        }

        /// <summary>
        /// Carima tutti i dati derivanti dall'inclinometro
        /// </summary>
        /// <param name="testDir">Cartella di origine</param>
        /// <param name="saveTestFolder">Cartella di destinazione</param>
        public static void LoadLegacyIncl(string testDir, string saveTestFolder)
        {
            // The list is built locally and handed to SaveInclinazioni at the end. Nothing is
            // returned, so callers see the result only through what that save writes.
            var retVal = new Model.ListaInclinazioni();
            string[] testFolders = testDir.Split(Path.DirectorySeparatorChar);
            if (testFolders.Length == 0) return;

            var tf = testFolders[testFolders.Length - 1].Split('_');
            if (tf.Length < 2) return;

            var datFile = Path.Combine(testDir, "Inclination_" + tf[1] + ".dat");
            // If the suffix or Inclination_<suffix>.dat is missing, the method returns before the
            // save call, so SaveInclinazioni is not invoked at all.
            if (!File.Exists(datFile)) return;

            string line;
            int counter = 0;
            using (var file = new StreamReader(datFile, Encoding.Default))
            {
                while ((line = file.ReadLine()) != null)
                {
                    if (counter > 0)  // Salto line dell'Header
                    {
                        tf = line.Split(','); // separatore dei campi
                        // Each record needs at least nine comma fields, but only fields 0 to 7 are
                        // read: Z, IX, IY, time of day, date, SDMT, ZeroIX and ZeroIY. If any of
                        // those eight conversions fails, the whole record is dropped.
                        if (tf.Length >= 9)
                        {
                            double z;
                            int ix;
                            int iy;
                            TimeSpan time;
                            DateTime dtOra;
                            int sdmt = 0;
                            int zeroIx;
                            int zeroIy;

                            // Time and date are parsed with Constants.CultureIT and added together
                            // into DataOra, so a time field of 10:15:00 moves the parsed date
                            // forward by 10 hours and 15 minutes.
                            if (double.TryParse(tf[0], NumberStyles.Number, Constants.CultureUS, out z) &&
                                int.TryParse(tf[1], out ix) &&
                                int.TryParse(tf[2], out iy) &&
                                TimeSpan.TryParse(tf[3], Constants.CultureIT, out time) &&
                                DateTime.TryParse(tf[4], Constants.CultureIT, DateTimeStyles.AssumeLocal, out dtOra) &&
                                int.TryParse(tf[5], out sdmt) &&
                                int.TryParse(tf[6], out zeroIx) &&
                                int.TryParse(tf[7], out zeroIy))
                            {
                                var incl = new Model.Inclinazione()
                                {
                                    Z = z,
                                    IX = ix,
                                    IY = iy,
                                    DataOra = dtOra + time,
                                    SDMT = sdmt,
                                    ZeroIX = zeroIx,
                                    ZeroIY = zeroIy
                                };
                                retVal.Inclinazioni.Add(incl);
                            }
                        }
                    }
                    counter++;
                }
            }

            // This save runs whenever the file existed, even when no record survived parsing; in
            // that case an empty list is passed.
            BusinessObjects.ReportDataSource.SaveInclinazioni(retVal, saveTestFolder);
        }

        /// <summary>
        /// Carica dati elaborati di interesse per il test. 
        /// I dati da caricare sono tutti presenti nella cartella di lavoro indicata.
        /// I dati vengono salvati nella cartella di salvataggio indicata
        /// </summary>
        /// <param name="testDir">Cartella di lavoro da cui prendere i dati</param>
        /// <param name="saveTestFolder">Cartella di salvataggio dei dati elaborati</param>
        /// <param name="test">Test al quale associare i dati caricati</param>
        public static void LoadLegacyTestData(string testDir, string saveTestFolder, Model.Test test)
        {

            // Each importer runs only when its flag is greater than zero, in the fixed order DMT,
            // dissipation, Vs, Vp. Each importer finds its own source from testDir, and the gamma,
            // U and inclination loaders are not called from here.
            if (test.IsDmtActive > 0)
            {
                Classes.Log.W("Caricamento dati DMT");
                LoadLegacyDmt(testDir, saveTestFolder, test);
            }
            if (test.IsDissActive > 0)
            {
                Classes.Log.W("Caricamento dati Dissipazione");
                LoadLegacyDiss(testDir, saveTestFolder);
            }
            if (test.IsVsActive > 0)
            {
                Classes.Log.W("Caricamento dati Vs");
                // IsDmtActive is passed on so LoadOldSdm uses the DMT tip name and DmtDistance
                // when the value is 1. For any other value reaching this call it uses the CPT
                // ones.
                LoadLegacyVsData(testDir, saveTestFolder, test.IsDmtActive);
            }
            if (test.IsVpActive > 0)
            {
                Classes.Log.W("Caricamento dati Vp");
                LoadLegacyVpData(testDir, saveTestFolder);
            }
        }

        #region " ---------- VERT Import ---------- "
        /// <summary>
        /// Recognises a DMT file by content as well as by name. The path must exist and have a .dat
        /// extension in any case. Its first line must then split into exactly 11 comma fields;
        /// LoadLegacyDmtFile needs at least 11 before it parses its header. An empty file gives a
        /// null first line and returns false.
        /// </summary>
        public static bool IsLegacyDmt(string fullpath)
        {
            bool retVal = false;

            if (!string.IsNullOrEmpty(fullpath) & File.Exists(fullpath))
            {
                // Verifica della struttura del file .dat con i dati DMT in formato VERT

                string filename = Path.GetFileNameWithoutExtension(fullpath);
                filename = filename.ToUpper();

                string ext = Path.GetExtension(fullpath);
                if (string.Compare(ext, ".dat", true) == 0)  // .dat DMT legacy
                {
                    using (var file = new StreamReader(fullpath, Encoding.Default))
                    {
                        var line = file.ReadLine();
                        if (line != null && line.Split(',').Length == 11)
                        {
                            retVal = true;
                        }
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Carica i dati DMT salvati dal VERT
        /// </summary>
        /// <param name="testDir">Folder da cui prendere i dati</param>
        /// <param name="saveTestFolder">Folder di destinazione dei dati</param>
        public static void LoadLegacyDmt(string testDir, string saveTestFolder, Model.Test test)
        {
            // The one-argument overload fills a fresh Test with the file's Zw, Zabs, name and
            // date, so the test passed here is not changed by the parse. It is read below only for
            // the calibration date.
            Model.Dmt dmt = LoadLegacyDmt(testDir);
            if (dmt != null)
            {
                // SaveElabDmt reports success with a null or empty string. Any other text is an
                // error description: it is logged, an error dialog follows, and no calibration is
                // saved.
                var ret = BusinessObjects.ReportDataSource.SaveElabDmt(dmt, saveTestFolder);

                // Calibrazione iniziale con i valori DeltaA e DeltaB caricati dalla procedura legacy
                if (string.IsNullOrEmpty(ret))
                {
                    // On success a calibration with a single item is saved. Its date comes from
                    // test, or today when test is null, and its DeltaA and DeltaB come from the
                    // header, falling back to 0 when the header did not supply them.
                    var obj = new Model.CalibrazioneDmt()
                    {
                        Calibrazioni = new List<Model.CalibrazioneDmtItem>()
                        {
                            new Model.CalibrazioneDmtItem()
                            {
                                Date = test == null ? DateTime.Today : test.Date,
                                DeltaA = dmt.DeltaA ?? 0,
                                DeltaB = dmt.DeltaB ?? 0,
                            }
                        }
                    };

                    BusinessObjects.ReportDataSource.SaveDmtCalibration(obj, saveTestFolder);
                    return;
                }

                Classes.Log.W("Errore nel salvataggio dei dati DMT: " + ret);
                MessageBox.Show("Error during DMT import processing", "Import Issue", MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Finds DMT_&lt;suffix&gt;.dat inside testDir and parses it. An empty path, a last segment
        /// without an underscore, or an absent file each give an empty Dmt instead of null. When a
        /// test is supplied, the parse overwrites its Zw, Zabs, Name and Date.
        /// </summary>
        public static Model.Dmt LoadLegacyDmt(string testDir, Model.Test test = null)
        {
            Model.Dmt retVal = new Model.Dmt();

            if (!string.IsNullOrEmpty(testDir))
            {
                var testFolders = testDir.Split(Path.DirectorySeparatorChar);
                if (testFolders.Length > 0)  // effettua il test solo se ci sono dati validi
                {
                    var tf = testFolders[testFolders.Length - 1].Split('_');
                    if (tf.Length >= 2)
                    {
                        var dmtFile = Path.Combine(testDir, "DMT_" + tf[1] + ".dat");
                        if (File.Exists(dmtFile))
                        {
                            if (test == null)
                            {
                                test = new Model.Test();
                            }
                            retVal = LoadLegacyDmtFile(dmtFile, test);
                        }
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Parses the file by line position. Index 0 is the numeric header, 1 and 2 are passed
        /// over, 3 holds the quoted date and test name, and from 4 on each line is a result row.
        /// The row layout (AB, ABZ, ABC or ABCZ) is chosen by id, which the header sets. Header
        /// values also go into test, which is a fresh Test when none is given.
        /// </summary>
        public static Model.Dmt LoadLegacyDmtFile(string file, Model.Test test = null)
        {
            Model.Dmt retVal = new Model.Dmt();
            if (test == null)
            {
                test = new Model.Test();
            }

            if (File.Exists(file))
            {
                string id = string.Empty;
                double z0;
                // These locals carry header values into the row parsing below. startDepth and
                // deltaZ stay 0 when their fields do not parse.
                double startDepth = 0, zwt = 0, zabs = 0, zmAB = 0;
                double deltaZ = 0;

                using (var reader = new StreamReader(file, Encoding.Default))
                {
                    string line;
                    int index = 0;

                    while ((line = reader.ReadLine()) != null)
                    {
                        string[] elements;
                        int i, j, k, zm;
                        int nk = 0, nx;
                        DateTime dt;
                        // index counts loop passes, not file lines. When the header reads an extra
                        // line for the ABC layout, every later index points one physical line
                        // further down, so the first result row is then the sixth line of the
                        // file.
                        switch (index)
                        {
                            case 0:
                                #region ---- Parsing Test infos ----

                                elements = line.Split(',');

                                // A header with fewer than 11 fields leaves id empty, so every
                                // result row reaches the default branch and the returned Dmt has
                                // no items.
                                if (elements.Length < 11)  // Format in ABC or ABCZ
                                    break;

                                // Field 0 is the start depth used for position-based row depths in
                                // the AB and ABC layouts.
                                if (double.TryParse(elements[0], NumberStyles.Number, Constants.CultureUS, out z0))
                                    startDepth = z0;

                                double pippo;
                                double.TryParse(elements[1], NumberStyles.Number, Constants.CultureUS, out pippo);

                                if (int.TryParse(elements[2], out nx)) nk = nx;

                                // DeltaA and DeltaB are scaled by 100 and rounded, so 0.15 becomes
                                // 15 and 0.256 becomes 26.
                                if (double.TryParse(elements[3], NumberStyles.Number, Constants.CultureUS, out pippo))
                                    retVal.DeltaA = (int)Math.Round(pippo * 100);

                                if (double.TryParse(elements[4], NumberStyles.Number, Constants.CultureUS, out pippo))
                                    retVal.DeltaB = (int)Math.Round(pippo * 100);

                                double.TryParse(elements[5], NumberStyles.Number, Constants.CultureUS, out pippo);

                                // zmAB is scaled by 100 and rounded to a whole number, so 0.35
                                // gives 35. The ABC branch below stores its scaled values without
                                // rounding.
                                if (double.TryParse(elements[6], NumberStyles.Number, Constants.CultureUS, out pippo))
                                    zmAB = (int)Math.Round(pippo * 100);

                                // Fields 7 and 8 go both into locals and directly into test, so
                                // they reach a caller's Test only when one was passed in.
                                if (double.TryParse(elements[7], NumberStyles.Number, Constants.CultureUS, out pippo))
                                {
                                    zwt = pippo;
                                    test.Zw = zwt;
                                }
                                if (double.TryParse(elements[8], NumberStyles.Number, Constants.CultureUS, out pippo))
                                {
                                    zabs = pippo;
                                    test.Zabs = zabs;
                                }
                                // Field 9 is multiplied by 9.81 and rounded to two decimals, so
                                // 1.8 gives 17.66.
                                if (double.TryParse(elements[9], NumberStyles.Number, Constants.CultureUS, out pippo))
                                    retVal.GammaTop = Math.Round(pippo * 9.81, 2);

                                // deltaZ is the depth step between consecutive result rows. A
                                // value of zero or below selects the Z layouts, where each row
                                // carries its own depth.
                                if (double.TryParse(elements[10], NumberStyles.Number, Constants.CultureUS, out pippo))
                                    deltaZ = pippo;

                                // When field 2 is not negative, or fails to parse and leaves nk at
                                // 0, the AB layout is used with ZmAB from field 6. When it is
                                // negative, the next line supplies ZmCAL, ZmAB and ZmC, each times
                                // 100, and id becomes ABC. If that line is missing, id stays
                                // empty. If it has fewer than three fields, id is still ABC but
                                // none of the three values is assigned.
                                if (nk >= 0)
                                {
                                    retVal.ZmCAL = 0;
                                    retVal.ZmAB = zmAB;
                                    retVal.ZmC = 0;
                                    id = "AB";
                                }
                                else if (nk < 0) // Lettura con file .abc e .abz
                                {
                                    line = reader.ReadLine();
                                    if (line != null)
                                    {
                                        elements = line.Trim().Split(',');
                                        if (elements.Length >= 3)
                                        {
                                            if (double.TryParse(elements[0], NumberStyles.Number, Constants.CultureUS, out pippo))
                                                retVal.ZmCAL = pippo * 100;
                                            if (double.TryParse(elements[1], NumberStyles.Number, Constants.CultureUS, out pippo))
                                                retVal.ZmAB = pippo * 100;
                                            if (double.TryParse(elements[2], NumberStyles.Number, Constants.CultureUS, out pippo))
                                                retVal.ZmC = pippo * 100;
                                        }
                                        id = "ABC";
                                    }
                                }
                                // Appending Z turns AB into ABZ and ABC into ABCZ, including when
                                // field 10 fails to parse and deltaZ stays 0. An empty id becomes
                                // just Z, which matches no layout below, so no rows are added.
                                if (deltaZ <= 0)
                                {
                                    id += "Z";  // ABCZ
                                }
                                #endregion
                                break;
                            case 3:
                                #region ---- Parsing Test data ----

                                elements = line.Split(',');
                                if (elements.Length < 2)
                                    break;

                                test.Name = elements[1].Trim('\"');

                                if (DateTime.TryParse(elements[0].Trim('\"'), Constants.CultureIT, DateTimeStyles.AssumeLocal, out dt))
                                {
                                    test.Date = dt;
                                }
                                else
                                {
                                    test.Date = DateTime.Today;
                                }

                                #endregion
                                break;
                            case 1:  // Dati Tara in AB
                                break;
                            case 2:  // Dati tara in ABC
                                break;
                            default:
                                #region ---- Parsing Test results AB, ABZ, ABC, ABCZ ----
                                // Result rows are trimmed and split on commas. A row with too few
                                // fields for the layout, or a field that is not an integer, is
                                // skipped and does not affect later rows.
                                elements = line.Trim().Split(',');

                                switch (id)
                                {
                                    case "AB":
                                        if (elements.Length < 2)
                                            break;

                                        if (!int.TryParse(elements[0], out i))
                                            break;

                                        if (!int.TryParse(elements[1], out j))
                                            break;

                                        // Readings of 0 or of -100 and below become null; other
                                        // values are kept, so -99 stays -99 while 0 and -150
                                        // become missing. Depth comes from position: the row at
                                        // index 4 is at startDepth, and with startDepth 0.2 and
                                        // deltaZ 0.2 the row at index 6 is at 0.6. A skipped row
                                        // still advances the depth of the rows after it.
                                        retVal.DmtList.Add(new Model.DmtItem()
                                        {
                                            A = i == 0 ? ((int?)null) : (i <= -100 ? ((int?)null) : i),
                                            B = j == 0 ? ((int?)null) : (j <= -100 ? ((int?)null) : j),
                                            Depth = startDepth + (index - 4) * deltaZ
                                        });
                                        break;
                                    case "ABZ":
                                        if (elements.Length < 3)
                                            break;

                                        if (!int.TryParse(elements[0], out i))
                                            break;

                                        if (!int.TryParse(elements[1], out j))
                                            break;

                                        if (!int.TryParse(elements[2], out zm))
                                            break;

                                        // Z layouts take depth from the third field in hundredths,
                                        // so 250 gives 2.5 whatever the row's position.
                                        retVal.DmtList.Add(new Model.DmtItem()
                                        {
                                            A = i == 0 ? ((int?)null) : (i <= -100 ? ((int?)null) : i),
                                            B = j == 0 ? ((int?)null) : (j <= -100 ? ((int?)null) : j),
                                            Depth = zm / 100.0
                                        });
                                        break;
                                    case "ABC":
                                        if (elements.Length < 3)
                                            break;
                                        if (!int.TryParse(elements[0], out i))
                                            break;
                                        if (!int.TryParse(elements[1], out j))
                                            break;
                                        if (!int.TryParse(elements[2], out k))
                                            break;

                                        // ABC adds the C reading with the same null rule and uses
                                        // the same position-based depth as AB.
                                        retVal.DmtList.Add(new Model.DmtItem()
                                        {
                                            A = i == 0 ? ((int?)null) : (i <= -100 ? ((int?)null) : i),
                                            B = j == 0 ? ((int?)null) : (j <= -100 ? ((int?)null) : j),
                                            C = k == 0 ? ((int?)null) : (k <= -100 ? ((int?)null) : k),
                                            Depth = startDepth + (index - 4) * deltaZ
                                        });
                                        break;
                                    case "ABCZ":
                                        if (elements.Length < 4)
                                            break;
                                        if (!int.TryParse(elements[0], out i))
                                            break;
                                        if (!int.TryParse(elements[1], out j))
                                            break;
                                        if (!int.TryParse(elements[2], out k))
                                            break;
                                        if (!int.TryParse(elements[3], out zm))
                                            break;

                                        // ABCZ needs four integer fields: A, B, C and the depth in
                                        // hundredths.
                                        retVal.DmtList.Add(new Model.DmtItem()
                                        {
                                            A = i == 0 ? ((int?)null) : (i <= -100 ? ((int?)null) : i),
                                            B = j == 0 ? ((int?)null) : (j <= -100 ? ((int?)null) : j),
                                            C = k == 0 ? ((int?)null) : (k <= -100 ? ((int?)null) : k),
                                            Depth = zm / 100.0
                                        });
                                        break;
                                    default:
                                        break;
                                }

                                #endregion

                                break;
                        }

                        index++;
                    }
                }
            }

            // When the file does not exist, an empty Dmt is returned and test is left as it was.
            return retVal;
        }
        #endregion

        #region " ---------- DISSIPAZIONI - IMPORT ---------- "
        /// <summary>
        /// True when the directory holds at least one .dis file directly inside it; subfolders are
        /// not searched.
        /// </summary>
        public static bool IsDissFolder(string folder)
        {
            bool retVal = false;

            string runningDir = folder;
            if (Directory.Exists(runningDir))
            {
                string[] files = Directory.GetFiles(runningDir, "*.dis", SearchOption.TopDirectoryOnly);
                if (files.Length > 0)
                {
                    retVal = true;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Carica i dati di dissipazione a callote sferica
        /// </summary>
        /// <param name="testDir">Cartella da cui prendere i dati</param>
        /// <param name="saveTestFolder">Cartella nella quale salvare i dati</param>
        public static void LoadLegacyDiss(string testDir, string saveTestFolder)
        {

            // The dissipation files are expected in a DISSIP_<suffix> subfolder of testDir, named
            // with the same suffix rule as the other loaders.
            var testFolders = testDir.Split(Path.DirectorySeparatorChar);
            if (testFolders.Length > 0)
            {
                var tf = testFolders[testFolders.Length - 1].Split('_');
                if (tf.Length >= 2)
                {
                    var dissFolder = Path.Combine(testDir, "DISSIP_" + tf[1]);
                    if (Directory.Exists(dissFolder))
                    {
                        List<Model.Dissipazione> disses = LoadLegacyDissFolder(dissFolder);
                        // Only when at least one file was parsed is the DISS folder under
                        // saveTestFolder deleted with all its contents and each item saved again.
                        // If nothing was parsed, the earlier import is left on disk.
                        if (disses.Count > 0)
                        {
                            var dissPath = Path.Combine(saveTestFolder, "DISS");
                            if (Directory.Exists(dissPath))
                            {
                                Directory.Delete(dissPath, true);
                            }

                            // Items are saved in the ZD order produced by LoadLegacyDissFolder.
                            foreach (Model.Dissipazione d in disses)
                            {
                                BusinessObjects.ReportDataSource.SaveDissipazione(d, saveTestFolder);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This runs the same delete-then-save sequence as LoadLegacyDiss, but for an explicit
        /// source folder instead of one derived from a test folder name.
        /// </summary>
        public static void LoadLegacyDissFolder(string dissFolder, string saveTestFolder)
        {

            List<Model.Dissipazione> disses = LoadLegacyDissFolder(dissFolder);
            if (disses.Count > 0)
            {
                var dissPath = Path.Combine(saveTestFolder, "DISS");
                if (Directory.Exists(dissPath))
                {
                    Directory.Delete(dissPath, true);
                }

                foreach (Model.Dissipazione d in disses)
                {
                    BusinessObjects.ReportDataSource.SaveDissipazione(d, saveTestFolder);
                }

            }
        }

        /// <summary>
        /// Builds one Dissipazione for each .DIS file found directly in the folder by reading its
        /// key=value lines. The readings inside each item are then sorted by T, and the items are
        /// sorted by ZD. A missing folder or no matching files gives an empty list.
        /// </summary>
        public static List<Model.Dissipazione> LoadLegacyDissFolder(string dissFolder)
        {
            var dissipazioni = new List<Model.Dissipazione>();
            if (Directory.Exists(dissFolder))
            {
                string[] files = Directory.GetFiles(dissFolder, "*.DIS", SearchOption.TopDirectoryOnly);

                if (files.Any())
                {
                    foreach (string fileName in files)
                    {
                        // Every file yields an item even if none of its keys matched; in that case
                        // its fields keep the values the constructor gave them.
                        var dissipazione = new Model.Dissipazione();

                        using (var reader = new StreamReader(fileName, Encoding.Default))
                        {
                            string line;

                            while ((line = reader.ReadLine()) != null)
                            {
                                // Lines without '=' are skipped. The key is the text before the
                                // first '=', trimmed and uppercased, so "deltaA = 12" and
                                // "DELTAA=12" reach the same case. A repeated key overwrites the
                                // earlier value.
                                var tofind = line.Split('=');
                                if (tofind.Length < 2)
                                    continue;

                                int i;
                                double j;

                                // A continue inside this switch moves on to the next line, so a
                                // value that fails to parse leaves its field as it was.
                                switch (tofind[0].Trim().ToUpper())
                                {
                                    case "ZD":
                                        if (!double.TryParse(tofind[1].Trim(), NumberStyles.Number, Constants.CultureUS, out j))
                                            continue;
                                        dissipazione.ZD = j;
                                        break;
                                    case "DELTAA":
                                        // DeltaA and DeltaB are parsed as integers with
                                        // NumberStyles.Number, which accepts a decimal point only
                                        // with a zero fraction: 12.0 is accepted and 12.5 is
                                        // skipped.
                                        if (!int.TryParse(tofind[1].Trim(), NumberStyles.Number, Constants.CultureUS, out i))
                                            continue;
                                        dissipazione.DeltaA = i;
                                        break;
                                    case "DELTAB":
                                        if (!int.TryParse(tofind[1].Trim(), NumberStyles.Number, Constants.CultureUS, out i))
                                            continue;
                                        dissipazione.DeltaB = i;
                                        break;
                                    case "BFINAL":
                                        if (!double.TryParse(tofind[1].Trim(), NumberStyles.Number, Constants.CultureUS, out j))
                                            continue;
                                        dissipazione.BFinal = j;
                                        break;
                                    case "U0":
                                        if (!double.TryParse(tofind[1].Trim(), NumberStyles.Number, Constants.CultureUS, out j))
                                            continue;
                                        dissipazione.U0 = j;
                                        break;
                                    case "ID":
                                        if (!double.TryParse(tofind[1].Trim(), NumberStyles.Number, Constants.CultureUS, out j))
                                            continue;
                                        dissipazione.ID = j;
                                        break;
                                    case "OCR":
                                        if (!double.TryParse(tofind[1].Trim(), NumberStyles.Number, Constants.CultureUS, out j))
                                            continue;
                                        dissipazione.OCR = j;
                                        break;
                                    case "MH":
                                        if (!double.TryParse(tofind[1].Trim(), NumberStyles.Number, Constants.CultureUS, out j))
                                            continue;
                                        dissipazione.Mh = j;
                                        break;
                                    case "STARTDATE":
                                        DateTime dt;
                                        if (!DateTime.TryParse(tofind[1].Trim(), Constants.CultureIT, DateTimeStyles.AssumeLocal, out dt))
                                            continue;
                                        dissipazione.TimeStart = dt;
                                        break;
                                    // STARTTIME is added to the value set by STARTDATE, so it is
                                    // ignored when it comes before STARTDATE or when STARTDATE
                                    // failed to parse. A time of 10:15:00 moves the start forward
                                    // by 10 hours and 15 minutes.
                                    case "STARTTIME":
                                        if (dissipazione.TimeStart == null)
                                            continue;
                                        TimeSpan tx;
                                        if (!TimeSpan.TryParse(tofind[1].Trim(), Constants.CultureIT, out tx))
                                            continue;
                                        dissipazione.TimeStart = dissipazione.TimeStart.Value.Add(tx);
                                        break;
                                    // A reading line looks like T=12.5,A=340. The comma split
                                    // separates the time from the reading, and each value is the
                                    // text after its '='. Only the first two comma parts are used,
                                    // and the key in the second part is not checked.
                                    case "T":
                                        var tof2 = line.Split(',');
                                        if (tof2.Length < 2)
                                            continue;

                                        var tof3 = tof2[0].Split('=');
                                        if (tof3.Length < 2)
                                            continue;

                                        double time;
                                        if (!double.TryParse(tof3[1].Trim(), NumberStyles.Number, Constants.CultureUS, out time))
                                            continue;

                                        tof3 = tof2[1].Split('=');
                                        if (tof3.Length < 2)
                                            continue;
                                        if (!int.TryParse(tof3[1].Trim(), NumberStyles.Number, Constants.CultureUS, out i))
                                            continue;

                                        dissipazione.DissList.Add(new Model.DissItem()
                                        {
                                            T = time,
                                            A = i
                                        });
                                        break;
                                }
                            }
                        }

                        // Sorting by T puts readings in time order whatever order the file listed
                        // them. OrderBy is stable, so readings with equal times keep their file
                        // order.
                        dissipazione.DissList = dissipazione.DissList
                            .OrderBy(x => x.T).ToList();

                        dissipazioni.Add(dissipazione);
                    }

                    // Items with equal ZD keep the order returned by Directory.GetFiles, because
                    // OrderBy is stable.
                    dissipazioni = dissipazioni
                        .OrderBy(x => x.ZD).ToList();
                }
            }

            return dissipazioni;
        }
        #endregion

        #region " ---------- VX IMPORT ---------- "
        /// <summary>
        /// True when at least one .sdm file sits directly in the folder.
        /// </summary>
        public static bool IsVxFolder(string folder)
        {
            bool retVal = false;

            if (Directory.Exists(folder))
            {
                var files = Directory.GetFiles(folder, "*.sdm");
                if (files.Length > 0)
                {
                    retVal = true;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Carica gli elementi delle elaborazioni Vs dalla cartella di destinazione.
        /// </summary>
        /// <param name="testDir">Cartella da cui prendere i dati</param>
        /// <param name="saveTestFolder">Cartella di output dei dati</param>
        public static void LoadLegacyVsData(string testDir, string saveTestFolder, int isDmtActive)
        {
            // Holds the parsed seismograms so that LoadOldElabTI can look them up by file number
            // after their samples have been saved and cleared.
            var sismogrammi = new List<Model.SeismicData>();

            var testFolders = testDir.Split(Path.DirectorySeparatorChar);
            // The wait cursor is set before any work. It is cleared on the missing-folder path and
            // again at the end of the method.
            Mouse.OverrideCursor = Cursors.Wait;

            if (testFolders.Length > 0)
            {
                var tf = testFolders[testFolders.Length - 1].Split('_');
                if (tf.Length >= 2)
                {
                    var vsFolder = Path.Combine(testDir, "VS_" + tf[1]);
                    if (Directory.Exists(vsFolder))
                    {
                        Classes.Log.W("Folder di lavoro " + vsFolder);

                        // Only .sdm files directly in VS_<suffix> are read. With none found, an
                        // error dialog is shown, but the TI file below is still processed against
                        // an empty seismogram list.
                        var files = Directory.GetFiles(vsFolder, "*.sdm", SearchOption.TopDirectoryOnly);
                        if (files.Any())
                        {
                            Classes.Log.W("La cartella contiene " + files.Length + " file di sismogramma");

                            // Prima pulisco le cartelle delle dati precedentemente importati
                            BusinessObjects.ReportDataSource.ClearVxSismogrammi(saveTestFolder, "S");
                            // Files are sorted by full path, so a folder holding 001.sdm and
                            // 002.sdm is imported in that name order.
                            files = files.OrderBy(x => x).ToArray();

                            foreach (var fileName in files)
                            {
                                // isDmtActive selects the tip name and distance used for the
                                // sensor depths. A file that fails to load or holds no samples is
                                // neither saved nor kept.
                                var seisPoints = LoadOldSdm(fileName, isDmtActive);
                                if (seisPoints != null && seisPoints.SismoSamples.Count > 0)
                                {
                                    // An empty return string means the save succeeded. Any other
                                    // text is only logged, and the seismogram is still kept for TI
                                    // processing.
                                    var ret = BusinessObjects.ReportDataSource.SaveVxSismogramma(seisPoints, saveTestFolder, "S");
                                    if (ret == "")
                                    {
                                        Classes.Log.W("Sismogramma salvato correttamente");
                                    }
                                    else
                                    {
                                        Classes.Log.W("Errore nel salvataggio del sismogramma: " + ret);
                                    }
                                    // Samples are dropped once saved. The kept object still
                                    // carries the header values used later, such as ID, Sensors,
                                    // DistHammer and SampleTime.
                                    seisPoints.SismoSamples.Clear();
                                    sismogrammi.Add(seisPoints);
                                }
                            }
                        }
                        else
                        {
                            MessageBox.Show("Failed to import S-wave data", "Import Error", MessageBoxButton.OK, MessageBoxImage.Stop);
                        }

                        //
                        // Carica i dati TI elaborati
                        //
                        var datFile = Path.Combine(testDir, String.Format(Constants.CultureIT, "VS_{0}.dat", (object)tf[1]));
                        // VS_<suffix>.dat sits in testDir itself, not in the VS folder. If it is
                        // absent, the same S-wave error dialog is shown as for the other failures.
                        if (File.Exists(datFile))
                        {
                            Classes.Log.W(" --- Carico elaborazione TI da DTM Elab ---");
                            // Processings are matched by file number to the seismograms loaded
                            // above. A non-empty return from SaveElabTI brings up the error
                            // dialog.
                            var ti = LoadOldElabTI(datFile, sismogrammi);
                            if (ti != null)
                            {
                                Classes.Log.W("Salvo Elaborazione TI");
                                string ret = BusinessObjects.ReportDataSource.SaveElabTI(ti, "S", saveTestFolder);
                                if (ret != "")
                                {
                                    MessageBox.Show("Failed to import S-wave data", "Import Error", MessageBoxButton.OK, MessageBoxImage.Stop);
                                }
                            }
                        }
                        else
                        {
                            MessageBox.Show("Failed to import S-wave data", "Import Error", MessageBoxButton.OK, MessageBoxImage.Stop);
                        }

                    }
                    else
                    {
                        // When VS_<suffix> is missing, the cursor is reset before the dialog is
                        // shown; the final reset at the end of the method runs as well.
                        Mouse.OverrideCursor = null;
                        MessageBox.Show(Properties.Testi.InvalidData, Properties.Testi.Import, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }

            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Carica i dati dei sismogrammi derivati da
        /// File binari di sismogrammi VERT
        /// </summary>
        /// <param name="vxFolder">Cartella dai quale prendere i dati</param>
        public static List<Model.SeismicData> LoadLegacyVxFolder(string vxFolder)
        {
            // Loads every top-level .sdm file without sorting or saving. The argument -1 makes
            // LoadOldSdm use the DMT tip name and distance. Files without samples are left out of
            // the list.
            List<Model.SeismicData> sismogrammi = new List<Model.SeismicData>();
            if (Directory.Exists(vxFolder))
            {
                var files = Directory.GetFiles(vxFolder, "*.sdm", SearchOption.TopDirectoryOnly);
                if (files.Any())
                {
                    foreach (var fileName in files)
                    {
                        var seisPoints = new Model.SeismicData();
                        seisPoints = LoadOldSdm(fileName, -1);
                        if (seisPoints != null && seisPoints.SismoSamples.Count > 0)
                        {
                            sismogrammi.Add(seisPoints);
                        }
                    }
                }
            }
            return sismogrammi;
        }

        /// <summary>
        /// Carica i sismogrammi e le elaborazioni della VP derivate da DMT-Lab
        /// </summary>
        /// <param name="testDir">Cartella di sorgente</param>
        /// <param name="saveTestFolder">Cartella di destinazione</param>
        public static void LoadLegacyVpData(string testDir, string saveTestFolder)
        {
            // Follows the Vs import for P waves, but does not sort the files, ignores the save
            // result, and leaves the processing to TestViewModel.ElabPI.
            var sismogrammi = new List<Model.SeismicData>();

            var testFolders = testDir.Split(Path.DirectorySeparatorChar);
            if (testFolders.Length > 0)
            {
                Classes.Log.W("Importazione dell'elaborazione VP da DMT Elab");

                var tf = testFolders[testFolders.Length - 1].Split('_');
                if (tf.Length >= 2)
                {
                    var vpFolder = Path.Combine(testDir, "VP_" + tf[1]);
                    Classes.Log.W("Folder: " + vpFolder);

                    if (Directory.Exists(vpFolder))
                    {
                        var files = Directory.GetFiles(vpFolder, "*.sdm", SearchOption.TopDirectoryOnly);
                        Classes.Log.W("Numero di file: " + files.Length);

                        if (files.Any())
                        {
                            // Prima pulisco tutte le cartelle dei sismogrammi P da importare
                            BusinessObjects.ReportDataSource.ClearVxSismogrammi(saveTestFolder, "P");

                            foreach (var fileName in files)
                            {
                                // The argument -1 selects the DMT tip name and distance. WaveType
                                // comes from each file's WAVE TYPE line and is S when that line is
                                // missing.
                                var seisPoints = LoadOldSdm(fileName, -1);
                                if (seisPoints != null && seisPoints.SismoSamples.Count > 0)
                                {
                                    BusinessObjects.ReportDataSource.SaveVxSismogramma(seisPoints, saveTestFolder, "P");
                                    seisPoints.SismoSamples.Clear();
                                    sismogrammi.Add(seisPoints);
                                }
                            }
                            Classes.Log.W("FINE importazione sismogrammi");
                        }
                    }

                    // The PI file is looked for even when the VP folder is missing or empty; in
                    // that case ElabPI receives an empty list.
                    var pFile = Path.Combine(testDir, String.Format("VP_PISISM_{0}.dat", tf[1]));
                    Classes.Log.W("VP_PISISM file: " + pFile);
                    if (File.Exists(pFile))
                    {
                        // A new TestViewModel runs ElabPI with wave type P, the PI file, the save
                        // folder and the seismograms, whose samples are already cleared.
                        var vm = new ViewModel.TestViewModel();
                        Classes.Log.W("ElabPI() --> importazione dati PI da DMT Elab");
                        Classes.Log.W($"Verranno processati {sismogrammi.Count} sismogrammi");
                        
                        // Carico le elaborazioni P
                        vm.ElabPI("P", pFile, saveTestFolder, sismogrammi);
                    }
                    else
                    {
                        MessageBox.Show("Failed to import P-wave data", "Import Error", MessageBoxButton.OK, MessageBoxImage.Stop);
                        Classes.Log.W("VP_PISISM file non trovato");
                    }
                }
            }
            else
            {
                MessageBox.Show("Failed to import P-wave data", "Import Error", MessageBoxButton.OK, MessageBoxImage.Stop);
            }
        }

        /// <summary>
        /// Rebuilds true-interval processings from a colon-separated file. Each line with at least
        /// 11 fields gives one processing: Z comes from field 0, and seismogram entries come from
        /// three lists, good (fields 2, 5, 6), bad (7, 8) and noise (9, 10). Each entry is matched
        /// by file number to a loaded seismogram to compute DeltaS, plus DeltaT for good entries,
        /// and gets its parameters from LoadLegacyParams. Any exception is logged, and the
        /// processings read so far are returned.
        /// </summary>
        public static Model.ListaElaborazioniTrueInterval LoadOldElabTI(string filename, List<Model.SeismicData> sismogrammi)
        {
            var retVal = new Model.ListaElaborazioniTrueInterval();
            try
            {
                // better keeps the last value of field 4 that parsed, so a line whose field 4 does
                // not parse reuses the best file number from an earlier line.
                int better = 0;

                using (var reader = new StreamReader(filename))
                {
                    var classeFolder = filename.Split(Path.DirectorySeparatorChar);
                    if (classeFolder.Length >= 2)
                    {
                        Classes.Log.W(" **************************** Carico elaborazione TI da " + classeFolder[classeFolder.Length - 1] + " ****************************");
                    }

                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        Classes.Log.W("Line: " + line);

                        var lineData = line.Split(':');
                        // Lines with fewer than 11 colon fields are skipped. Every longer line
                        // adds a processing, even when all three of its lists are empty.
                        if (lineData.Length >= 11)
                        {
                            var elaborazione = new Model.ElaborazioneTrueInterval();
                            double z0;
                            if (double.TryParse(lineData[0], NumberStyles.Number, Constants.CultureUS, out z0))
                            {
                                elaborazione.Z = z0;
                                Classes.Log.W("Z:" + elaborazione.Z);
                            }

                            int b;
                            if (int.TryParse(lineData[4], out b))
                                better = b;

                            Classes.Log.W("best: " + better);

                            // In the good list, field 5 holds the file numbers, field 2 a parallel
                            // list of counts, and field 6 '#'-separated parameter groups. All
                            // three must have the same length, or the good list is skipped.
                            if (!string.IsNullOrEmpty(lineData[2]) && !string.IsNullOrEmpty(lineData[5]) && !string.IsNullOrEmpty(lineData[6]))
                            {
                                Classes.Log.W("======================= > Good List");

                                var files = lineData[2].Split(',');
                                var front = lineData[5].Split(',');
                                var gparams = lineData[6].Split('#');

                                if (front.Any() && front.Length == gparams.Length && front.Length == files.Length)
                                {
                                    for (int i = 0; i < front.Length; i++)
                                    {
                                        // An entry whose file number does not parse is skipped.
                                        // The one equal to the best number from field 4 is marked
                                        // g* and the others g.
                                        if (int.TryParse(front[i], out b))
                                        {
                                            var sismogramma = new Model.SismogrammaTrueInterval()
                                            {
                                                FileNumber = b,
                                                Selection = b == better ? "g*" : "g"
                                            };

                                            // Leggi i parametri di Elaborazione per il SismoFile presente nella Lista Files
                                            var vx = sismogrammi.FirstOrDefault(x => x.ID == sismogramma.FileNumber);
                                            // Without a matching seismogram, DeltaS and DeltaT
                                            // stay at their defaults, but the entry can still be
                                            // added below.
                                            if (vx != null)
                                            {
                                                int nsamples;
                                                if (int.TryParse(files[i], out nsamples))
                                                {
                                                    double zs1, zs2, ls1, ls2;
                                                    // delta is the distance between the two sensor
                                                    // depths. SensorDepths turns it into zs1 and zs2,
                                                    // and each ls is the square root of DistHammer
                                                    // squared plus that depth squared.
                                                    double delta = Math.Abs(vx.Sensors[1].ZSensor - vx.Sensors[0].ZSensor);
                                                    vx.SensorDepths(delta, out zs1, out zs2);
                                                    ls1 = Math.Sqrt(vx.DistHammer * vx.DistHammer + zs1 * zs1);
                                                    ls2 = Math.Sqrt(vx.DistHammer * vx.DistHammer + zs2 * zs2);

                                                    // With DistHammer 1.2, zs1 0.5 and zs2 1.6, ls1 is
                                                    // 1.3, ls2 is 2.0 and DeltaS is 0.7.
                                                    sismogramma.DeltaS = Math.Abs(ls1 - ls2);

                                                    // DeltaT is DeltaS times 1000 divided by the count
                                                    // from field 2, so 0.7 and 350 give 2. A count of 0
                                                    // leaves DeltaT unset.
                                                    if (nsamples != 0)
                                                    {
                                                        sismogramma.DeltaT = (double)(sismogramma.DeltaS * 1000) / nsamples;
                                                    }

                                                    Classes.Log.W("SeismicData: zs1: " + zs1.ToString() + " - zs2: " + zs2.ToString()
                                                        + " - DistHammer: " + vx.DistHammer.ToString());

                                                    Classes.Log.W("N. Sismogramma " + sismogramma.FileNumber.ToString()
                                                        + " - Speed: " + nsamples.ToString()
                                                        + " -  DeltaS: " + sismogramma.DeltaS.ToString()
                                                        + " - DeltaT: " + sismogramma.DeltaT.ToString());
                                                }
                                            }

                                            // The entry is added only when its parameter group
                                            // splits into exactly three ';' parts.
                                            if (LoadLegacyParams(sismogramma, gparams[i], vx))
                                            {
                                                elaborazione.Sismogrammi.Add(sismogramma);
                                                Classes.Log.W("Sismogramma aggiunto");
                                            }
                                        }
                                    }
                                }
                            }

                            // In the bad list, field 7 holds the file numbers and field 8 the
                            // parameter groups, and both must have the same length. DeltaS is
                            // computed as for good entries, but DeltaT is not, since this list has
                            // no counts.
                            if (!string.IsNullOrEmpty(lineData[7]) && !string.IsNullOrEmpty(lineData[8]))
                            {
                                Classes.Log.W("======================= > Bad List");

                                var files = lineData[7].Split(',');
                                var gparams = lineData[8].Split('#');
                                if (files.Any() && files.Length == gparams.Length)
                                {
                                    for (int i = 0; i < files.Length; i++)
                                    {
                                        if (int.TryParse(files[i], out b))
                                        {
                                            var sismogramma = new Model.SismogrammaTrueInterval()
                                            {
                                                FileNumber = b,
                                                Selection = "i"
                                            };

                                            // Leggi i parametri di Elaborazione per il SismoFile presente nella Lista Files
                                            var vx = sismogrammi.FirstOrDefault(x => x.ID == sismogramma.FileNumber);
                                            if (vx != null)
                                            {
                                                double zs1, zs2, ls1, ls2;
                                                double delta = Math.Abs(vx.Sensors[1].ZSensor - vx.Sensors[0].ZSensor);
                                                vx.SensorDepths(delta, out zs1, out zs2);
                                                ls1 = Math.Sqrt(vx.DistHammer * vx.DistHammer + zs1 * zs1);
                                                ls2 = Math.Sqrt(vx.DistHammer * vx.DistHammer + zs2 * zs2);

                                                sismogramma.DeltaS = Math.Abs(ls1 - ls2);

                                                Classes.Log.W("SeismicData: zs1: " + zs1.ToString() + " - zs2: " + zs2.ToString()
                                                    + " - DistHammer: " + vx.DistHammer.ToString());

                                                Classes.Log.W("N. Sismogramma " + sismogramma.FileNumber.ToString() + " -  DeltaS: " + sismogramma.DeltaS.ToString() + " - DeltaT: " + sismogramma.DeltaT.ToString());
                                            }

                                            if (LoadLegacyParams(sismogramma, gparams[i], sismogrammi.FirstOrDefault(x => x.ID == sismogramma.FileNumber)))
                                            {
                                                elaborazione.Sismogrammi.Add(sismogramma);
                                                Classes.Log.W("Sismogramma aggiunto");
                                            }
                                        }
                                    }
                                }
                            }

                            // The noise list in fields 9 and 10 is handled like the bad list, with
                            // selection n.
                            if (!string.IsNullOrEmpty(lineData[9]) && !string.IsNullOrEmpty(lineData[10]))
                            {
                                Classes.Log.W("======================= > Noise List");

                                var files = lineData[9].Split(',');
                                var gparams = lineData[10].Split('#');
                                if (files.Any() && files.Length == gparams.Length)
                                {
                                    for (int i = 0; i < files.Length; i++)
                                    {
                                        if (int.TryParse(files[i], out b))
                                        {
                                            var sismogramma = new Model.SismogrammaTrueInterval()
                                            {
                                                FileNumber = b,
                                                Selection = "n"
                                            };

                                            // Leggi i parametri di Elaborazione per il SismoFile presente nella Lista Files
                                            var vx = sismogrammi.FirstOrDefault(x => x.ID == sismogramma.FileNumber);
                                            if (vx != null)
                                            {
                                                double zs1, zs2, ls1, ls2;
                                                double delta = Math.Abs(vx.Sensors[1].ZSensor - vx.Sensors[0].ZSensor);
                                                vx.SensorDepths(delta, out zs1, out zs2);
                                                ls1 = Math.Sqrt(vx.DistHammer * vx.DistHammer + zs1 * zs1);
                                                ls2 = Math.Sqrt(vx.DistHammer * vx.DistHammer + zs2 * zs2);

                                                sismogramma.DeltaS = Math.Abs(ls1 - ls2);

                                                Classes.Log.W("SeismicData: zs1: " + zs1.ToString() + " - zs2: " + zs2.ToString()
                                                    + " - DistHammer: " + vx.DistHammer.ToString());

                                                Classes.Log.W("N. Sismogramma " + sismogramma.FileNumber.ToString()
                                                    + " -  DeltaS: " + sismogramma.DeltaS.ToString()
                                                    + " - DeltaT: " + sismogramma.DeltaT.ToString());
                                            }

                                            if (LoadLegacyParams(sismogramma, gparams[i], 
                                                sismogrammi.FirstOrDefault(x => x.ID == sismogramma.FileNumber)))
                                            {
                                                elaborazione.Sismogrammi.Add(sismogramma);
                                                Classes.Log.W("Sismogramma aggiunto");
                                            }
                                        }
                                    }
                                }
                            }

                            retVal.Processings.Add(elaborazione);
                        }
                    }
                }
                return retVal;
            }
            catch (Exception ex)
            {
                // Any exception, such as an unreadable file, ends parsing here. retVal still holds
                // the processings completed before the failure.
                Classes.Log.W("Errore nel caricamento dell'elaborazione TI: " + ex.Message);
                return retVal;
            }
        }

        /// <summary>
        /// Parses one parameter group of the form filter;window;rephase, where each part is a comma
        /// list starting with an integer code, into ElabParams. Unless there are exactly three ';'
        /// parts, it returns false and leaves the seismogram unchanged.
        /// </summary>
        public static bool LoadLegacyParams(Model.SismogrammaTrueInterval sismogramma, string parameters, Model.SeismicData seismicData)
        {
            var elementi = parameters.Split(';');

            int i;
            double d;

            // Window values are scaled by the seismogram's SampleTime times 0.001, or by 0.2 when
            // there is no seismogram or no SampleTime; SampleTime 500 gives 0.5.
            double sampleTime = (seismicData != null && seismicData.SampleTime.HasValue ?
                                (double)(seismicData.SampleTime.Value * .001) : 0.2);

            if (elementi.Length == 3)
            {
                var right = new Model.SismoElabParameters();

                // The filter part is a code followed by optional integer P1 and P2, as in 2,10,80.
                // If the code does not parse, the whole filter part is ignored.
                var param = elementi[0].Split(',');
                if (param.Any())
                {
                    if (int.TryParse(param[0], out i))
                    {
                        right.Filter.Code = i;
                        if (param.Length > 1)
                        {
                            if (int.TryParse(param[1], NumberStyles.Number, Constants.CultureUS, out i))
                            {
                                right.Filter.P1 = i;
                            }
                        }
                        if (param.Length > 2)
                        {
                            if (int.TryParse(param[2], NumberStyles.Number, Constants.CultureUS, out i))
                            {
                                right.Filter.P2 = i;
                            }
                        }
                    }
                }
                // The window part is a code followed by P1 and P2 multiplied by sampleTime, so
                // 1,100,400 with sampleTime 0.2 gives P1 20 and P2 80.
                param = elementi[1].Split(',');
                if (param.Any())
                {
                    if (int.TryParse(param[0], out i))
                    {
                        right.Window.Code = i;
                        if (param.Length > 1)
                        {
                            if (double.TryParse(param[1], NumberStyles.Number, Constants.CultureUS, out d))
                            {
                                right.Window.P1 = d * sampleTime;
                            }
                        }
                        if (param.Length > 2)
                        {
                            if (double.TryParse(param[2], NumberStyles.Number, Constants.CultureUS, out d))
                            {
                                right.Window.P2 = d * sampleTime;
                            }
                        }
                    }
                }
                // The rephase part is a code and an optional P1, stored as read without scaling.
                param = elementi[2].Split(',');
                if (param.Any())
                {
                    if (int.TryParse(param[0], out i))
                    {
                        right.Rephase.Code = i;
                        if (param.Length > 1)
                        {
                            if (double.TryParse(param[1], NumberStyles.Number, Constants.CultureUS, out d))
                            {
                                right.Rephase.P1 = d;
                            }
                        }
                    }
                }

                Classes.Log.W($"Filter: Code {right.Filter.Code} - P1 {right.Filter.P1} - P2 {right.Filter.P2}");
                Classes.Log.W($"Rephase: Code {right.Rephase.Code} - P1 {right.Rephase.P1}");
                Classes.Log.W($"Window: Code {right.Window.Code} - P1 {right.Window.P1} - P2 {right.Window.P2}");

                // ElabParams is replaced only here, after all three parts have been handled. A
                // part whose code did not parse keeps the values it had from the
                // SismoElabParameters constructor.
                sismogramma.ElabParams = right;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads a text .sdm file into a SeismicData in three steps. First come key=value header
        /// lines up to the first line without '='. Then come sample lines up to a blank line or the
        /// end of the file. Last, the tip and sensor depths are set from the header and the
        /// options. The ID comes from the file name, so 017.sdm gives 17 and a non-numeric name
        /// gives 0. An IOException is retried up to ten times with a one-second pause, while other
        /// exceptions leave the method.
        /// </summary>
        public static Model.SeismicData LoadOldSdm(string filename, int isDmtActive)
        {
            int fnum = 0;
            if (!int.TryParse(Path.GetFileNameWithoutExtension(filename), out fnum))
                fnum = 0;

            Classes.Log.W(" -- Creazione sismogramma " + fnum.ToString());

            // vx is created once, before the retry loop, with two sensors and WaveType S. After
            // the last failed attempt, this same object is returned.
            Model.SeismicData vx = new Model.SeismicData()
            {
                ID = fnum,
                WaveType = "S",
                Device = new Model.DeviceVersion(),
                Sensors = new List<Model.Sensor>() { new Model.Sensor() { ID = 1, DelaySample = 0 },
                new Model.Sensor() { ID = 2, DelaySample = 0 } }
            };

            var splitNames = filename.Split(Path.DirectorySeparatorChar);
            var onlyFilename = splitNames[splitNames.Length - 1];

            double dzsensor_tmp = 0.0;

            // Imposto il numero di tentativi 
            int max_Retries = 10;

            // imposto l'attesa per i tentativi
            int wait_timeout = 1000;

            int current_Retry = 1;

            for (int attempt = 1; attempt <= max_Retries; attempt++)
            {
                try
                {
                    using (var reader = new StreamReader(filename))
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            // The header ends at the first line without '='. That line is consumed
                            // and is not read as a sample.
                            if (line.Contains("="))
                            {
                                // Only the text between the first and second '=' is used as the
                                // value.
                                var parts = line.Split('=');

                                // rimuovo le unità di misura
                                if (parts[0].Contains("["))
                                    parts[0] = parts[0].Substring(0, parts[0].IndexOf('[')).Trim();

                                int i;
                                double d;
                                DateTime dt;
                                TimeSpan ts;

                                // Keys are matched uppercased and trimmed after any bracketed unit
                                // is cut off, so DistHammer [m] reaches the DISTHAMMER case.
                                switch (parts[0].ToUpper().Trim())
                                {
                                    case "Z":
                                        if (!double.TryParse(parts[1].Trim(), NumberStyles.Number, Constants.CultureUS, out d))
                                            break;
                                        // Z is shifted by 0.5, so Z=10 gives ZRef 10.5. ZRef then
                                        // anchors both sensor depths computed at the end.
                                        vx.ZRef = d + 0.5;  // correggo la quota Z
                                        break;
                                    case "WAVE TYPE":
                                        // Any WAVE TYPE other than Vs, compared without regard to
                                        // case, makes the seismogram P.
                                        vx.WaveType = parts[1].Trim().Equals("Vs", StringComparison.InvariantCultureIgnoreCase) ? "S" : "P";
                                        break;
                                    case "DISTG1G2":
                                        if (!double.TryParse(parts[1].Trim(), NumberStyles.Number, Constants.CultureUS, out d))
                                            break;
                                        // The sensor spacing is kept in a local and used only
                                        // after the header and samples, once ZRef and the tip
                                        // distance are known.
                                        dzsensor_tmp = d;
                                        break;
                                    case "DISTHAMMER":
                                        if (!double.TryParse(parts[1].Trim(), NumberStyles.Number, Constants.CultureUS, out d))
                                            break;
                                        vx.DistHammer = d;

                                        break;
                                    case "SAMPLE TIME":
                                        if (!int.TryParse(parts[1].Trim(), out i))
                                            break;
                                        vx.SampleTime = i;
                                        break;
                                    case "NSAMPLES":
                                        if (!int.TryParse(parts[1].Trim(), out i))
                                            break;
                                        vx.Samples = i;
                                        break;
                                    case "GAIN":
                                        if (!int.TryParse(parts[1].Trim(), out i))
                                            break;
                                        vx.Gain = i;
                                        break;
                                    case "TRIGGER TYPE":
                                        // Each recognised trigger type also creates its trigger
                                        // object, which later keys fill in. An unknown type leaves
                                        // TriggerType and the trigger objects as they were.
                                        switch (parts[1].Trim().ToUpper())
                                        {
                                            case "EXTERNAL":
                                                vx.TriggerType = 1;
                                                vx.ExternalTrigger = new Model.ExternalTrigger();
                                                break;
                                            case "AUTOTRIGGER":
                                                vx.TriggerType = 0;
                                                vx.AutomaticTrigger = new Model.AutomaticTrigger();
                                                break;
                                            case "IMMEDIATE":
                                                vx.TriggerType = 2;
                                                vx.ImmediateTrigger = new Model.ImmediateTrigger();
                                                break;
                                            default:
                                                break;
                                        }
                                        break;
                                    // LOOP SAMPLES and TRIGGER SENSIBILITY write into
                                    // AutomaticTrigger, which only an AUTOTRIGGER trigger type
                                    // line creates, so they expect that line to come earlier in
                                    // the header.
                                    case "LOOP SAMPLES":
                                        if (!int.TryParse(parts[1].Trim(), out i))
                                            break;
                                        vx.AutomaticTrigger.LoopSamples = i;
                                        break;
                                    case "TRIGGER SENSIBILITY":
                                        if (!int.TryParse(parts[1].Trim(), out i))
                                            break;
                                        vx.AutomaticTrigger.Sensibility = i;
                                        break;
                                    // TRIGGER DELAY creates ExternalTrigger when it is still null,
                                    // so it works wherever it appears in the header.
                                    case "TRIGGER DELAY":
                                        if (!int.TryParse(parts[1].Trim(), out i))
                                            break;
                                        if (vx.ExternalTrigger == null)
                                            vx.ExternalTrigger = new Model.ExternalTrigger();
                                        vx.ExternalTrigger.Delay = i;
                                        break;
                                    case "DATE":
                                        if (!DateTime.TryParse(parts[1].Trim(), Constants.CultureIT, DateTimeStyles.AssumeLocal, out dt))
                                            break;
                                        vx.DateTime = dt;
                                        break;
                                    // HOUR adds to the value set by DATE, so DATE must come first;
                                    // a DATE line after HOUR replaces the whole value and drops
                                    // the time.
                                    case "HOUR":
                                        if (!TimeSpan.TryParse(parts[1], Constants.CultureIT, out ts))
                                            break;
                                        vx.DateTime = vx.DateTime.Add(ts);
                                        break;
                                    // Version values are control-unit and probe numbers joined by
                                    // '-', so 12-34 sets ControlUnitFW 12 and ProbeFW 34. The
                                    // value must contain a '-' for the second part to exist.
                                    case "FIRMWARE":
                                        var vers = parts[1].Split('-');
                                        if (int.TryParse(vers[0].Trim(), out i))
                                        {
                                            vx.Device.ControlUnitFW = i;
                                        }
                                        if (int.TryParse(vers[1].Trim(), out i))
                                        {
                                            vx.Device.ProbeFW = i;
                                        }
                                        break;
                                    case "HARDWARE":
                                        vers = parts[1].Split('-');
                                        if (int.TryParse(vers[0].Trim(), out i))
                                        {
                                            vx.Device.ControlUnitHW = i;
                                        }
                                        if (int.TryParse(vers[1].Trim(), out i))
                                        {
                                            vx.Device.ProbeHW = i;
                                        }
                                        break;
                                    case "DELAY SAMPLE G1": // la G1 non c'è nei nuovi file
                                        break;
                                    // Only the second sensor's delay is read; the first sensor
                                    // keeps the DelaySample 0 it got at construction.
                                    case "DELAY SAMPLE G2":
                                        if (int.TryParse(parts[1], NumberStyles.Number, Constants.CultureUS, out i))
                                        {
                                            vx.Sensors[1].DelaySample = i;
                                        }
                                        break;
                                    case "NOTES":
                                        break;
                                    default:
                                        break;
                                }
                            }
                            else
                            {
                                break;
                            }
                        }

                        int time1, voltage;
                        string ltime;
                        string lvalue;
                        int counter = 0;

                        // Each sample line gives S1 from its first non-empty space-separated token
                        // and S2 from its last, so "  12   -340" gives S1 12 and S2 -340, with
                        // Counter numbered from 0. int.Parse throws on a bad token, and that
                        // exception is not an IOException, so it is not retried.
                        while (!string.IsNullOrEmpty(line = reader.ReadLine()))
                        {
                            var splitted = line.Split(' ');
                            ltime = splitted.First(x => x != " " && !string.IsNullOrEmpty(x));
                            lvalue = splitted.Last(x => x != " " && !string.IsNullOrEmpty(x));
                            time1 = int.Parse(ltime.Trim(), Constants.CultureIT);
                            voltage = int.Parse(lvalue.Trim(), Constants.CultureIT);

                            vx.SismoSamples.Add(new Model.SismoSample()
                            {
                                Counter = counter++,
                                S1 = time1,
                                S2 = voltage
                            });
                        }

                        // The tip distance is CptDistance from CurrentOptions unless isDmtActive
                        // is 1 or -1. In that case the name is DMT and the distance is DmtDistance
                        // from a newly constructed ApplicationOptions.
                        var defdzsensor = BusinessObjects.ReportDataSource.CurrentOptions.GeneralOptions.CptDistance;
                        string defaultSensorname = "CPT";
                        if (isDmtActive == 1 || isDmtActive == -1)
                        {
                            defaultSensorname = "DMT";
                            defdzsensor = new Model.ApplicationOptions().GeneralOptions.DmtDistance;
                        }
                        vx.Tip = new Model.Tip()
                        {
                            Name = defaultSensorname,
                            DeltaZ = defdzsensor
                        };

                        // The two sensors sit half the DISTG1G2 spacing either side of ZRef minus
                        // the tip distance: ZRef 10.5, tip distance 0.3 and spacing 0.5 give 9.95
                        // and 10.45. With no DISTG1G2 line, both sensors share one depth.
                        vx.Sensors[0].ZSensor = vx.ZRef - defdzsensor - .5 * dzsensor_tmp;
                        vx.Sensors[1].ZSensor = vx.ZRef - defdzsensor + .5 * dzsensor_tmp;
                    }

                    return vx;
                }
                catch (IOException) when (attempt <= max_Retries)
                {
                    // Each IOException is logged with the attempt number, and then the calling
                    // thread sleeps for wait_timeout milliseconds before the next attempt.
                    string msg = $"Tentativo fallito n. {current_Retry}. Errore di I/O durante il caricamento del file {onlyFilename}. Riprovo...";
                    Classes.Log.WriteLog("51253", "LoadOldsdm", msg);

                    Classes.Log.W(msg);

                    current_Retry++;

                    Thread.Sleep(wait_timeout); // Pausa tra i tentativi
                }
            }

            // Reached only after all ten attempts failed with IOException; vx holds whatever those
            // attempts set. The callers shown here check SismoSamples.Count before using the
            // result.
            return vx;
        }

        #endregion
    }
}
