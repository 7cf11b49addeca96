/*
 * Holds one probe test: its identity, dates, GPS point, groundwater depths, custom unit-weight and
 * pore-pressure profiles, processing mode flags and plot styling. It reads and writes all of this
 * as XML by hand through IXmlSerializable. WriteXml emits the child elements of the Test element
 * in a fixed order, and ReadXml matches them by name in any order, keeping the current values for
 * elements that are missing or cannot be parsed. Copy runs a serialize-then-deserialize round trip
 * through these two methods, then carries over the members the XML does not hold. GetColor turns
 * RGBColor into a plot color, falling back to a palette entry chosen from the number in
 * FolderName.
 */
using GalaSoft.MvvmLight;
using Sdmt.Classes;
using Sdmt.Properties;
using Sdmt.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Windows.Media;

namespace Sdmt.Model
{
    /// <summary>
    /// Classe per la gestione delle prove
    /// </summary>
    public class Test
        : ObservableObject, IXmlSerializable
    {
        /// <summary>
        /// Folder of the test
        /// </summary>
        public string FolderName { get; set; }

        /// <summary>
        /// Written as the first child element and read back by name; Site.TestNames collects this
        /// value from each test.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Date & time of the test
        /// </summary>
        public DateTime Date { get; set; }

        /// <summary>
        /// End date & time of the test
        /// </summary>
        public DateTime? EndDate { get; set; }

        /// <summary>
        /// Indica la disponibilità di dati dataora fine prova
        /// </summary>
        public bool EndDateSpecified
        {
            // This is the same condition WriteXml uses to decide whether to emit an EndDate
            // element, so a null EndDate leaves that element out of the file.
            get { return this.EndDate.HasValue; }
        }


        /// <summary>
        /// Operator and Remark are written only when non-empty, so after a Copy an empty string
        /// comes back as null.
        /// </summary>
        public string Operator { get; set; }
        public string Remark { get; set; }
        /// <summary>
        /// Informazioni lat/lon prova
        /// </summary>
        public Gps GPS { get; set; }

        /// <summary>
        /// Z absolute GWT
        /// </summary>
        public double Zabs { get; set; }

        /// <summary>
        /// Z GW from water U measure or zero
        /// </summary>
        public double Zw { get; set; }

        /// <summary>
        /// Dati profilo U
        /// </summary>
        public HydroData U { get; set; }

        /// <summary>
        /// Dati unità peso
        /// </summary>
        public GammaData Gamma { get; set; }

        /// <summary>
        /// Indica l'uso dei colpi DMT
        /// </summary>
        public int IsDmtActive
        {
            get { return this.isDmtActive; }
            set
            {
                // Assigns and raises PropertyChanged only when the value differs, so assigning the
                // same value, as ReadXml may do, sends no notification; the other flag properties
                // below follow the same pattern.
                if (this.isDmtActive != value)
                {
                    this.isDmtActive = value;
                    RaisePropertyChanged("IsDmtActive");
                }
            }
        } private int isDmtActive;

        /// <summary>
        /// Indica l'uso dei colpi disso
        /// </summary>
        public int IsDissActive
        {
            get { return this.isDissActive; }
            set
            {
                if (this.isDissActive != value)
                {
                    this.isDissActive = value;
                    RaisePropertyChanged("IsDissActive");
                }
            }
        } private int isDissActive;

        /// <summary>
        /// Indica l'uso dei cicli
        /// </summary>
        public int IsLoadCyclesActive
        {
            get { return this.isLoadCyclesActive; }
            set
            {
                if (this.isLoadCyclesActive != value)
                {
                    this.isLoadCyclesActive = value;
                    RaisePropertyChanged("IsLoadCyclesActive");
                }
            }
        } private int isLoadCyclesActive;

        /// <summary>
        /// Indica l'uso del modo di calcolo per Vs
        /// </summary>
        public int IsVsActive
        {
            get { return this.isVsActive; }
            set
            {
                if (this.isVsActive != value)
                {
                    this.isVsActive = value;
                    RaisePropertyChanged("IsVsActive");
                }
            }
        } private int isVsActive;

        /// <summary>
        /// Indica l'uso del modo di calcolo per Vp
        /// </summary>
        public int IsVpActive
        {
            get { return this.isVpActive; }
            set
            {
                if (this.isVpActive != value)
                {
                    this.isVpActive = value;
                    RaisePropertyChanged("IsVpActive");
                }
            }
        } private int isVpActive;

        /// <summary>
        /// Indica la presenza della calibrazione
        /// </summary>
        public bool HasCalibration
        {
            get { return this.hasCalibration; }
            set 
            {
                if (this.hasCalibration != value)
                {
                    this.hasCalibration = value;
                    RaisePropertyChanged("HasCalibration");
                }
            }
        } private bool hasCalibration;

        /// <summary>
        /// Utilizzata per abilitare l'inclusione dei risultati della prova all'interno dei grafici
        /// </summary>
        public bool IsEnable
        {
            get { return isEnable; }
            set 
            { 
                // IsEnable starts true from the constructor, so a test whose XML has no IsEnable
                // element stays enabled after loading.
                if (isEnable != value)
                {
                    isEnable = value;
                    RaisePropertyChanged("IsEnable");
                }
            }
        }   private bool isEnable;

        /// <summary>
        /// Indica la presenza dell'inclinazione
        /// </summary>
        public bool HasInclination
        {
            get { return this.hasInclination; }
            set
            {
                if (this.hasInclination != value)
                {
                    this.hasInclination = value;
                    RaisePropertyChanged("HasInclination");
                }
            }
        } private bool hasInclination;

        /// <summary>
        /// Indica la presenza di Vs
        /// </summary>
        public bool HasVs
        {
            get { return this.hasVs; }
            set
            {
                if (this.hasVs != value)
                {
                    this.hasVs = value;
                    RaisePropertyChanged("HasVs");
                }
            }
        } private bool hasVs;

        /// <summary>
        /// Uso del modello Gamma o no
        /// </summary>
        [XmlIgnore]
        public string StrGamma
        {
            get
            {
                // A non-empty GammaList selects the custom label and an empty one the automatic
                // DMT label; the constructor creates Gamma, so on a freshly built test this does
                // not read through a null.
                return (this.Gamma.GammaList.Count != 0)  ? Testi.Personalizzato : Testi.AutomaticDMT;
            }
        }

        /// <summary>
        /// Uso del modello U o no
        /// </summary>
        [XmlIgnore]
        public string StrU
        {
            get
            {
                // Makes the same choice for the pore-pressure profile: any HydroList entry selects
                // the custom label, and an empty list selects the hydrostatic one.
                return (this.U.HydroList.Count != 0) ? Testi.Personalizzato : Testi.Hydrostatic;
            }
        }

        /// <summary>
        /// Indica l'uso dei colpi DMT come formato "S/N"
        /// </summary>
        [XmlIgnore]
        public string StrDmtActive
        {
            get { return Constants.SiNo(this.IsDmtActive); }
        }

        /// <summary>
        /// Indica l'uso dei colpi disso come formato "S/N"
        /// </summary>
        [XmlIgnore]
        public string StrDissActive
        {
            get { return Constants.SiNo(this.IsDissActive); }
        }

        /// <summary>
        /// Indica l'uso dei cicli come formato formato "S/N"
        /// </summary>
        [XmlIgnore]
        public string StrLoadCyclesActive
        {
            get { return Constants.SiNo(this.IsLoadCyclesActive); }
        }

        /// <summary>
        /// Indica l'uso modo di calcolo per Vs come formato "A/M/L/G"
        /// </summary>
        [XmlIgnore]
        public string StrVsActive
        {
            // IsVsActive and IsVpActive hold a calculation-mode number that Constants.VModeShort
            // turns into one letter, unlike the yes/no flags above, which go through
            // Constants.SiNo.
            get { return Constants.VModeShort(this.IsVsActive); }
        }

        /// <summary>
        /// Indica l'uso modo di calcolo per Vp come formato "A/M/L/G"
        /// </summary>
        [XmlIgnore]
        public string StrVpActive
        {
            get { return Constants.VModeShort(this.IsVpActive); }
        }

        /// <summary>
        /// Posizione nell'elenco, dove sono presenti tutte le prove, in ambito sito
        /// </summary>
        [XmlIgnore]
        public int Order { get; set; }

        // Colore di rappresentazione nei grafici in formato esadecimale (#RRGGBB o #AARRGGBB)
        public string RGBColor {  get; set; }

        /// <summary>
        /// Size of dots used in the plots
        /// </summary>
        public int DotSize { get; set; }

        /// <summary>
        /// Size of lines in plots
        /// </summary>
        public int LineTickness { get; set; }

        /// <summary>
        /// Type of plot
        /// </summary>
        /// <remarks>
        /// 0: points
        /// 1: line
        /// </remarks>
        public int PlotType { get; set; }

        // Oggetto per usaggio delle coordinate
        public Coordinate Coordinate { get; set; }

        /// <summary>
        /// Creates every nested object up front. ReadXml writes straight into GPS, U and Gamma
        /// without creating them, and StrGamma, StrU and WriteXml read their lists and attributes.
        /// </summary>
        public Test()
        {
            this.GPS = new Gps();
            this.Gamma = new GammaData();
            this.U = new HydroData();
            this.Coordinate = new Coordinate();

            // These zeros are what remain when the XML omits DotSize, LineTickness or PlotType, or
            // holds values that cannot be parsed.
            this.DotSize = 0;
            this.LineTickness = 0;
            this.PlotType = 0;

            // Going through the property raises PropertyChanged once, because the field starts
            // false.
            this.IsEnable = true;
            
        }   // End constructor Test

        /// <summary>
        /// Copia la prova corrente
        /// </summary>
        /// <returns>copia della prova</returns>
        public Test Copy()
        {
            // Makes a deep copy by XML round trip. The serializer calls WriteXml on this test and
            // ReadXml on a new instance built by the parameterless constructor, so the copy gets
            // its own GPS, profile lists and Coordinate.
            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    // A serializer is built on every call; for a type implementing
                    // IXmlSerializable it hands the element content to WriteXml and ReadXml.
                    XmlSerializer serializer = new XmlSerializer(typeof(Test));
                    serializer.Serialize(ms, this);
                    // Rewinds the stream so deserialization reads the XML just written instead of
                    // starting at its end.
                    ms.Position = 0;
                    Test item = (Test)serializer.Deserialize(ms);

                    // WriteXml never writes FolderName or Order, so without these assignments the
                    // copy would have them null and zero. HasCalibration and HasInclination are
                    // also taken straight from the source.
                    item.FolderName = this.FolderName;
                    item.HasCalibration = this.HasCalibration;
                    item.HasInclination = this.HasInclination;
                    item.Order = this.Order;

                    return item;
                }
            }
            catch (Exception ex)
            {
                // Any exception in the round trip is logged with its message only, and the method
                // falls through to return null, so callers must handle a null copy.
                Sdmt.ViewModel.MainViewModel.log.Error(
                    string.Format(Constants.CultureIT, "Test.Copy() - {0}", ex.Message));
            }

            return null;

        }   // End method Copy

        ///<summary>
        /// Imposta il colore di dfferenziazione
        ///</summary>
        public Color GetColor()
        {
            // Tries the stored RGBColor first; if it is missing or not valid hex, the palette
            // color derived from FolderName is used instead.
            Color color = new Color();
            if (!RgbToColor(out color))
            {
                color = DefaultColor();
            }
            return color;
        }

        /// <summary>
        /// Convert rgb property in a System.Media.Color
        /// </summary>
        /// <param name="color">output Color</param>
        /// <returns>True/False if operation is successfull/not </returns>
        private bool RgbToColor(out Color color)
        {
            // Stays false for a null or empty RGBColor, or for one with fewer than six characters
            // once '#' is trimmed; the parse branches return their own result directly.
            bool res = false;
            color = new Color();
            // Trim removes '#' at both ends, so "#FF8000" becomes "FF8000" and passes the
            // six-character check.
            if (!string.IsNullOrEmpty(this.RGBColor) && this.RGBColor.Trim(new char[] { '#' }).Length >= 6)
            {
                string hexColor = this.RGBColor.Trim(new char[] { '#' });
                byte b;
                int i = 0;
                // Alpha defaults to fully opaque; only an eight-digit value overrides it.
                color.A = 255;
                // Eight digits are read as AARRGGBB: "80FF0000" gives A=128 and i=2, then R=255,
                // G=0, B=0. Any other length of six or more is read as RRGGBB from the start, so
                // characters after the first six are not examined.
                if (hexColor.Length == 8)
                {
                    // HexNumber parsing of each two-character slice fails on a pair such as "GG"
                    // and returns false at once, leaving color partly filled; GetColor then
                    // discards it and uses the palette.
                    if (!byte.TryParse(hexColor.Substring(0, 2), NumberStyles.HexNumber, Constants.CultureUS, out b))
                    {
                        return false;
                    }
                    color.A = b; 
                    i = 2;
                }
                if (!byte.TryParse(hexColor.Substring(i, 2), NumberStyles.HexNumber, Constants.CultureUS, out b))
                {
                    return false;
                }
                color.R = b;
                // i advances two digits per channel: with six digits R, G and B come from offsets
                // 0, 2 and 4, and with eight digits from 2, 4 and 6.
                i += 2;
                if (!byte.TryParse(hexColor.Substring(i, 2), NumberStyles.HexNumber, Constants.CultureUS, out b))
                {
                    return false;
                }
                color.G = b;
                i += 2;
                if (!byte.TryParse(hexColor.Substring(i, 2), NumberStyles.HexNumber, Constants.CultureUS, out b))
                {
                    return false;
                }
                color.B = b;

                // Example: "#FF8000" yields A=255, R=255, G=128, B=0.
                return true;
            }
            return res;
        }
        /// <summary>
        /// Default color depending on id
        /// </summary>
        /// <returns>
        /// Color of the palette for the test id
        /// </returns>
        public Color DefaultColor()
        {
            // The palette index comes from the number after the first underscore in FolderName:
            // "Test_3" gives idTest 3 and palette entry 2. Past the palette length the modulo
            // wraps, so with an eight-entry palette id 10 would use entry 1.
            int idTest = 1;
            // Only the second piece is parsed, so "A_2_x" still gives 2, and a name without an
            // underscore keeps the id at 1.
            string[] folder = FolderName.Split('_');
            if (folder.Length >= 2)
            {
                if (!Int32.TryParse(folder[1], out idTest))
                {
                    // TryParse sets its out value to 0 on failure, so the id is put back to 1;
                    // otherwise the index below would be -1.
                    idTest = 1;
                }
            }
            // Palette entries are cast to SolidColorBrush to take their Color; ids are one-based,
            // hence the minus one.
            return ((SolidColorBrush)TestColor.Palette[(idTest - 1) % TestColor.Palette.Length]).Color;
        }

        #region - Xml Serialization -

        /// <summary>
        /// Definition method of IXmlSerializable
        /// </summary>
        public XmlSchema GetSchema()
        {
            // Returning null is the customary answer for IXmlSerializable.GetSchema; the
            // serializer does not need a schema to call ReadXml and WriteXml.
            return null;
        }

        /// <summary>
        /// Read method of IXmlSerializable
        /// </summary>
        /// <param name="reader">xmlreader</param>
        public void ReadXml(XmlReader reader)
        {
            // Oggetti di appoggio
            string attr;
            // All cases share these parse targets, but each successful TryParse is copied out
            // immediately, so one element's value never carries into another.
            bool tmpB;
            double tmpD;
            int tmpI;
            DateTime tmpDateTime;

            // Profile points are gathered in these local lists and assigned to Gamma and U only
            // when the closing Gamma or U tag is met, so the loaded points replace any existing
            // entries instead of adding to them.
            ObservableCollection<GammaItem> GammaList = new ObservableCollection<GammaItem>();
            GammaItem GammaValue;

            List<HydroItem> HydroList = new List<HydroItem>();
            HydroItem HydroValue;

            // Names the profile that the following Data elements belong to. The U or Gamma start
            // tag sets it, and while it is null any Data element is stepped over without being
            // stored.
            string WriteToGroup = null;

            // Ricerco il primo nodo
            reader.MoveToContent();

            // Coerenza su tutti i nodi presenti:
            // se presenti vengono letti, se non presenti lasciati loro valori di default
            // se presenti e non corretti lasciati loro valori di default        

            // Spostamento al nodo successivo partendo da elemento
            reader.ReadStartElement();

            // Iterazione sugli elementi fino alla fine del nodo Test
            while (reader.NodeType != XmlNodeType.EndElement || reader.Name != "Test")
            {
                // Only detect start elements.
                if (reader.NodeType == XmlNodeType.Element)
                {
                    // Ricerco tutti i nodi presenti e coerenti
                    // se presenti imposto i valori
                    switch (reader.Name)
                    {
                        // Nome prova
                        case "Name":
                            // Each case that reads element text uses ReadElementContentAsString,
                            // which also moves the reader past the closing tag, so these cases do
                            // not call Read themselves; an empty element yields an empty string.
                            Name = reader.ReadElementContentAsString();
                            break;

                        // Data e ora prova
                        case "Date":
                            attr = reader.ReadElementContentAsString();
                            if (!string.IsNullOrEmpty(attr))
                            {
                                // Parsing uses the US culture with RoundtripKind. It accepts the
                                // sortable "s" text WriteXml produces and, when the text carries a
                                // time-zone suffix, reflects it in the resulting Kind. Text that
                                // does not parse leaves Date unchanged.
                                if (DateTime.TryParse(attr, Constants.CultureUS, DateTimeStyles.RoundtripKind, 
                                    out tmpDateTime))
                                {
                                    this.Date = tmpDateTime;
                                }
                            }

                            break;
                        case "EndDate":
                            // EndDate gets the same parsing, but only when the element exists;
                            // otherwise it keeps its previous value, which is null on a new test.
                            attr = reader.ReadElementContentAsString();
                            if (!string.IsNullOrEmpty(attr))
                            {
                                if (DateTime.TryParse(attr, Constants.CultureUS, DateTimeStyles.RoundtripKind, out tmpDateTime))
                                {
                                    this.EndDate = tmpDateTime;
                                }
                            }

                            break;

                        // Note
                        case "Remark":
                            Remark = reader.ReadElementContentAsString();
                            break;

                        // Operatore
                        case "Operator":
                            Operator = reader.ReadElementContentAsString();
                            break;

                        // GPS
                        case "GPS":
                            // The GPS values are attributes of an element that WriteXml writes
                            // empty, so each is read with GetAttribute; a missing or unparsable
                            // one leaves that coordinate as it was, null on a new test.
                            attr = reader.GetAttribute("Latitude");
                            if (!string.IsNullOrEmpty(attr))
                            {
                                // Number style with the US culture takes a dot as the decimal
                                // separator and allows a sign and thousands separators, which
                                // matches the six-decimal text WriteXml emits, such as
                                // "45.123457".
                                if (double.TryParse(attr, NumberStyles.Number, Constants.CultureUS, out tmpD))
                                {
                                    GPS.Latitude = tmpD;
                                }
                            }
                            attr = reader.GetAttribute("Longitude");
                            if (!string.IsNullOrEmpty(attr))
                            {
                                if (double.TryParse(attr, NumberStyles.Number, Constants.CultureUS, out tmpD))
                                {
                                    GPS.Longitude = tmpD;
                                }
                            }

                            // Passo oltre GPS
                            reader.Read();
                            break;

                        // Profondità falda misurata
                        case "Zabs":
                            // Zabs and Zw use the same US-culture number parsing as the GPS
                            // attributes; a missing or bad value keeps the previous value, zero on
                            // a new test.
                            attr = reader.ReadElementContentAsString();
                            if (!string.IsNullOrEmpty(attr))
                            {
                                if (double.TryParse(attr, NumberStyles.Number, Constants.CultureUS, out tmpD))
                                {
                                    Zabs = tmpD;
                                }
                            }

                            break;

                        // Profondità falda derivata
                        case "Zw":
                            attr = reader.ReadElementContentAsString();
                            if (!string.IsNullOrEmpty(attr))
                            {
                                if (double.TryParse(attr, NumberStyles.Number, Constants.CultureUS, out tmpD))
                                {
                                    Zw = tmpD;
                                }
                            }

                            break;

                        // Dati U
                        case "U":
                            // Starts a new U profile: the Data elements that follow go into a
                            // fresh HydroList, and the unit attributes replace the defaults,
                            // becoming null when an attribute is absent.
                            WriteToGroup = "U";
                            HydroList = new List<HydroItem>();

                            U.Z = reader.GetAttribute("Z");
                            U.U = reader.GetAttribute("U");
                            // Read enters the U element, so its Data children come through this
                            // loop next. A U with no points is written as an empty element, so no
                            // closing U tag arrives and U.HydroList keeps its current list.
                            reader.Read();

                            break;

                        // Dati Gamma
                        case "Gamma":
                            // Handles the Gamma profile and its unit attributes the same way.
                            WriteToGroup = "Gamma";
                            GammaList = new ObservableCollection<GammaItem>();

                            Gamma.Z = reader.GetAttribute("Z");
                            Gamma.Gamma = reader.GetAttribute("Gamma");
                            reader.Read();

                            break;

                        // All group data
                        case "Data":
                            // Each Data element is an empty element carrying Z and one value
                            // attribute; WriteToGroup decides which value attribute is read and
                            // which local list receives the point.
                            switch (WriteToGroup)
                            {
                                case "Gamma":
                                    // A point whose Z or value is missing or unparsable is still
                                    // added, with zero in that field.
                                    GammaValue = new GammaItem();

                                    // Profondità
                                    attr = reader.GetAttribute("Z");
                                    if (!string.IsNullOrEmpty(attr))
                                    {
                                        if (double.TryParse(attr, NumberStyles.Number, Constants.CultureUS, out tmpD))
                                        {
                                            GammaValue.Depth = tmpD;
                                        }
                                    }

                                    attr = reader.GetAttribute("Gamma");
                                    if (!string.IsNullOrEmpty(attr))
                                    {
                                        if (double.TryParse(attr, NumberStyles.Number, Constants.CultureUS, out tmpD))
                                        {
                                            GammaValue.Gamma = tmpD;
                                        }
                                    }

                                    // Aggiungo agli Item
                                    GammaList.Add(GammaValue);
                                    break;
                                // case Gamma
                                case "U":
                                    // U points take their pressure from the U attribute and go to
                                    // the local HydroList, with the same zero fallback for missing
                                    // values.
                                    HydroValue = new HydroItem();

                                    // Profondità
                                    attr = reader.GetAttribute("Z");
                                    if (!string.IsNullOrEmpty(attr))
                                    {
                                        if (double.TryParse(attr, NumberStyles.Number, Constants.CultureUS, out tmpD))
                                        {
                                            HydroValue.Depth = tmpD;
                                        }
                                    }

                                    attr = reader.GetAttribute("U");
                                    if (!string.IsNullOrEmpty(attr))
                                    {
                                        if (double.TryParse(attr, NumberStyles.Number, Constants.CultureUS, out tmpD))
                                        {
                                            HydroValue.Pressure = tmpD;
                                        }
                                    }

                                    // Aggiungo agli Item
                                    HydroList.Add(HydroValue);

                                    break;
                                // case U
                            } // End switch

                            // Passo oltre il Data
                            reader.Read();
                            break;

                        // Abilitazione inclusione nei grafici atttiva
                        case "IsEnable":
                            // IsEnable is written through bool.ToString as "True" or "False";
                            // bool.TryParse ignores case, so it also accepts lowercase text.
                            attr = reader.ReadElementContentAsString();
                            if (!string.IsNullOrEmpty(attr))
                            {
                                if (bool.TryParse(attr, out tmpB))
                                {
                                    this.IsEnable = tmpB;
                                }
                            }

                            break;

                        // Uso dei DMT per il processamento
                        case "IsDmtActive":
                            attr = reader.ReadElementContentAsString();
                            if (!string.IsNullOrEmpty(attr))
                            {
                                // The mode flags are parsed as plain integers with the current
                                // culture; a bad value keeps the previous flag, zero on a new
                                // test.
                                if (int.TryParse(attr, out tmpI))
                                {
                                    this.IsDmtActive = tmpI;
                                }
                            }

                            break;

                        // Uso degli DISSO per il processamento
                        case "IsDissActive":
                            attr = reader.ReadElementContentAsString();
                            if (!string.IsNullOrEmpty(attr))
                            {
                                if (int.TryParse(attr, out tmpI))
                                {
                                    this.IsDissActive = tmpI;
                                }
                            }

                            break;

                        // Uso dei CicliPc per il processamento
                        case "IsLoadCyclesActive":
                            attr = reader.ReadElementContentAsString();
                            if (!string.IsNullOrEmpty(attr))
                            {
                                if (int.TryParse(attr, out tmpI))
                                {
                                    this.IsLoadCyclesActive = tmpI;
                                }
                            }

                            break;

                        // IsVsActive
                        case "IsVsActive":
                            attr = reader.ReadElementContentAsString();
                            if (!string.IsNullOrEmpty(attr))
                            {
                                if (int.TryParse(attr, out tmpI))
                                {
                                    this.IsVsActive = tmpI;
                                }
                            }

                            break;

                        // IsVpActive
                        case "IsVpActive":
                            attr = reader.ReadElementContentAsString();
                            if (!string.IsNullOrEmpty(attr))
                            {
                                if (int.TryParse(attr, out tmpI))
                                {
                                    this.IsVpActive = tmpI;
                                }
                            }

                            break;

                        // HasCalibration
                        case "HasCalibration":
                            // HasCalibration is written with WriteValue(bool), giving lowercase
                            // "true" or "false", while HasInclination goes through ToString as
                            // "True" or "False"; the case-insensitive bool.TryParse accepts both
                            // forms.
                            attr = reader.ReadElementContentAsString();
                            if (!string.IsNullOrEmpty(attr))
                            {
                                if (bool.TryParse(attr, out tmpB))
                                {
                                    this.HasCalibration = tmpB;
                                }
                            }

                            break;

                        // HasInclination
                        case "HasInclination":
                            attr = reader.ReadElementContentAsString();
                            if (!string.IsNullOrEmpty(attr))
                            {
                                if (bool.TryParse(attr, out tmpB))
                                {
                                    this.HasInclination = tmpB;
                                }
                            }

                            break;
                        // Colore di rappresentazione nei grafici
                        case "RGBColor":
                            // RGBColor is stored exactly as read, even when empty or malformed; it
                            // is checked only when GetColor converts it, which then falls back to
                            // the palette.
                            attr = reader.ReadElementContentAsString();
                            RGBColor = attr;

                            break;

                        // Dimensione punti nei grafici
                        case "DotSize":
                            // The plot-style integers keep their constructor zeros when missing or
                            // unparsable.
                            attr = reader.ReadElementContentAsString();
                            if (!string.IsNullOrEmpty(attr))
                            {
                                if (int.TryParse(attr, out tmpI))
                                {
                                    this.DotSize = tmpI;
                                }
                            }

                            break;

                        // Dimensione linea nei grafici
                        case "LineTickness":
                            attr = reader.ReadElementContentAsString();
                            if (!string.IsNullOrEmpty(attr))
                            {
                                if (int.TryParse(attr, out tmpI))
                                {
                                    this.LineTickness = tmpI;
                                }
                            }

                            break;

                        // Tipo rappresentazione nei grafici
                        case "PlotType":
                            attr = reader.ReadElementContentAsString();
                            if (!string.IsNullOrEmpty(attr))
                            {
                                if (int.TryParse(attr, out tmpI))
                                {
                                    this.PlotType = tmpI;
                                }
                            }

                            break;
                        // Coordinate is rebuilt from scratch, replacing the one the constructor
                        // created, so any field the element does not carry is left at the new
                        // object's default.
                        case "Coordinate":
                            // Instanzio l'oggetto Coordinates
                            Coordinate = new Coordinate();

                            // Acquisisco dati attributi
                            if (reader.HasAttributes)
                            {
                                // Type and Map come from attributes, and an absent one becomes
                                // null.
                                Coordinate.Type = reader.GetAttribute("Type");
                                Coordinate.Map = reader.GetAttribute("Map");
                            }

                            // Passo al nodo successivo
                            if (!reader.IsEmptyElement)
                            {
                                // Read steps into the content. The inner loop then handles
                                // Latitude and Longitude in any order until it reaches the closing
                                // Coordinate tag, which ReadEndElement consumes after the loop.
                                reader.Read();

                                while ((reader.NodeType != XmlNodeType.EndElement) ||
                                        (reader.Name != "Coordinate"))
                                {
                                    // Only detect start elements.
                                    if (reader.NodeType == XmlNodeType.Element)
                                    {
                                        // Get element name and switch on it.
                                        switch (reader.Name)
                                        {
                                            
                                            // Get latitude
                                            case "Latitude":
                                                // Latitude and Longitude are kept as the element
                                                // text without numeric parsing; ToString on a string
                                                // returns the same text.
                                                var lat = reader.ReadElementContentAsString();
                                                Coordinate.Latitude = lat.ToString(System.Globalization.CultureInfo.InvariantCulture);
                                                break;

                                            // Get longitude
                                            case "Longitude":
                                                var lon = reader.ReadElementContentAsString();
                                                Coordinate.Longitude = lon.ToString(System.Globalization.CultureInfo.InvariantCulture);
                                                break;
                                            // Default case
                                            default:
                                                // Skip passes over an unexpected child together with
                                                // its whole subtree and lands on the next node, so
                                                // the loop never enters it.
                                                reader.Skip();
                                                break;
                                        }
                                    }
                                    else
                                    {
                                        // Whitespace and other non-element nodes are stepped over
                                        // one at a time.
                                        reader.Read();
                                    }
                                }
                                // End while reader.Name != "Coordinate"

                            }   // End if !reader.IsEmptyElement
                            // End if xml has element
                            reader.ReadEndElement();
                            break;
                        default:
                            // Unlike Skip, Read moves into an unknown element, so its children and
                            // closing tag pass through this loop as separate nodes; a child
                            // element whose name matches a case above is processed like a
                            // top-level one.
                            reader.Read();
                            break;
                    }
                }
                else
                {
                    // Non-element nodes land here, including the closing tags of U and Gamma.
                    // These tags hand the collected points to their profile and start a fresh
                    // local list, so a later profile with the same name does not reuse them.
                    switch (reader.Name)
                    {
                        case "Gamma":
                            // Gamma.GammaList now holds the very collection built while reading.
                            Gamma.GammaList = GammaList;
                            GammaList = new ObservableCollection<GammaItem>();
                            break;
                        case "U":
                            U.HydroList = HydroList;
                            HydroList = new List<HydroItem>();
                            break;
                    }
                    // Every non-element node, including those end tags, is consumed here, which
                    // keeps the outer loop moving toward the closing Test tag.
                    reader.Read();
                }
                // End if reader.NodeType == XmlNodeType.Element
            }
            // End while not EndElement

            // Passo oltre la chiusura di Test
            reader.ReadEndElement();
        }   // End method ReadXml

        /// <summary>
        /// Write method of IXmlSerializable
        /// </summary>
        /// <param name="writer">xmlwriter</param>
        public void WriteXml(XmlWriter writer)
        {
            // The serializer writes the enclosing Test element, and this method writes only its
            // children. ReadXml matches top-level elements by name, so reordering them here does
            // not change what it loads.
            writer.WriteStartElement("Name");
            writer.WriteValue(Name);
            writer.WriteEndElement();
            
            writer.WriteStartElement("Date");
            // The "s" format writes the sortable ISO 8601 pattern from year to seconds without a
            // time zone, which ReadXml parses back with RoundtripKind.
            writer.WriteValue( Date.ToString("s", Constants.CultureUS));
            writer.WriteEndElement();

            if (this.EndDate != null)
            {
                writer.WriteStartElement("EndDate");
                writer.WriteValue(EndDate);
                writer.WriteEndElement();
            }

            if (!string.IsNullOrEmpty(Remark))
            {
                writer.WriteStartElement("Remark");
                writer.WriteValue(Remark);
                writer.WriteEndElement();
            }

            if (!string.IsNullOrEmpty(Operator))
            {
                writer.WriteStartElement("Operator");
                writer.WriteValue(Operator);
                writer.WriteEndElement();
            }

            // GPS is written only when at least one coordinate is set, and only the set ones
            // become attributes, each with six decimals: 45.1234567 becomes "45.123457".
            if (this.GPS != null)
            {
                if (this.GPS.Latitude.HasValue || this.GPS.Longitude.HasValue)
                {
                    writer.WriteStartElement("GPS");
                    if (this.GPS.Latitude.HasValue)
                    {
                        writer.WriteAttributeString("Latitude", this.GPS.Latitude.Value.ToString("f6", Constants.CultureUS));
                    }
                    if (this.GPS.Longitude.HasValue)
                    {
                        writer.WriteAttributeString("Longitude", this.GPS.Longitude.Value.ToString("f6", Constants.CultureUS));
                    }
                    writer.WriteEndElement();
                }
            }

            // Zabs and Zw are formatted with Constants.CultureUS, the same culture ReadXml parses
            // them with, so the text reads back the same whatever the machine's culture.
            writer.WriteStartElement("Zabs");
            writer.WriteValue(Zabs.ToString(Constants.CultureUS));
            writer.WriteEndElement();

            writer.WriteStartElement("Zw");
            writer.WriteValue(Zw.ToString(Constants.CultureUS));
            writer.WriteEndElement();

            // U and Gamma are always written, each with its unit attributes and one empty Data
            // element per point; with no points each becomes an empty element, and ReadXml then
            // keeps the list it already has.
            writer.WriteStartElement("U");
            writer.WriteAttributeString("Z", U.Z);
            writer.WriteAttributeString("U", U.U);
            foreach(HydroItem h in U.HydroList)
            {
                writer.WriteStartElement("Data");
                writer.WriteAttributeString("Z", h.Depth.ToString(Constants.CultureUS));
                writer.WriteAttributeString("U", h.Pressure.ToString(Constants.CultureUS));
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            writer.WriteStartElement("Gamma");
            writer.WriteAttributeString("Z", Gamma.Z);
            writer.WriteAttributeString("Gamma", Gamma.Gamma);
            foreach (GammaItem h in Gamma.GammaList)
            {
                writer.WriteStartElement("Data");
                writer.WriteAttributeString("Z", h.Depth.ToString(Constants.CultureUS));
                writer.WriteAttributeString("Gamma", h.Gamma.ToString(Constants.CultureUS));
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            // Most booleans and integer flags are written as text through ToString; HasCalibration
            // and the plot-style integers go through WriteValue instead.
            writer.WriteStartElement("IsEnable");
            writer.WriteValue(IsEnable.ToString(Constants.CultureUS));
            writer.WriteEndElement();

            writer.WriteStartElement("IsDmtActive");
            writer.WriteValue(IsDmtActive.ToString(Constants.CultureUS));
            writer.WriteEndElement();

            writer.WriteStartElement("IsDissActive");
            writer.WriteValue(IsDissActive.ToString(Constants.CultureUS));
            writer.WriteEndElement();

            writer.WriteStartElement("IsLoadCyclesActive");
            writer.WriteValue(IsLoadCyclesActive.ToString(Constants.CultureUS));
            writer.WriteEndElement();

            writer.WriteStartElement("IsVsActive");
            writer.WriteValue(IsVsActive.ToString(Constants.CultureUS));
            writer.WriteEndElement();

            writer.WriteStartElement("IsVpActive");
            writer.WriteValue(IsVpActive.ToString(Constants.CultureUS));
            writer.WriteEndElement();

            writer.WriteStartElement("HasCalibration");
            writer.WriteValue(HasCalibration);
            writer.WriteEndElement();

            writer.WriteStartElement("HasInclination");
            writer.WriteValue(HasInclination.ToString(Constants.CultureUS));
            writer.WriteEndElement();

            // RGBColor is written as stored, and ReadXml restores it verbatim.
            writer.WriteStartElement("RGBColor");
            writer.WriteValue(RGBColor);
            writer.WriteEndElement();

            writer.WriteStartElement("DotSize");
            writer.WriteValue(DotSize);
            writer.WriteEndElement();

            writer.WriteStartElement("LineTickness");
            writer.WriteValue(LineTickness);
            writer.WriteEndElement();

            writer.WriteStartElement("PlotType");
            writer.WriteValue(PlotType);
            writer.WriteEndElement();


            // Coordinate is written only when present, as Type and Map attributes plus Latitude
            // and Longitude child elements, the shape that ReadXml's inner loop expects.
            if (Coordinate != null)
            {
                writer.WriteStartElement("Coordinate");
                writer.WriteAttributeString("Type", this.Coordinate.Type);
                writer.WriteAttributeString("Map", this.Coordinate.Map);
                writer.WriteStartElement("Latitude");
                writer.WriteValue(this.Coordinate.Latitude);
                writer.WriteEndElement();
                writer.WriteStartElement("Longitude");
                writer.WriteValue(this.Coordinate.Longitude);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }   // End method WriteXml
        #endregion - Xml Serialization -
        /// <summary>
        /// Read coordinate from detail
        /// </summary>
        /// <returns> Coordinate 
        /// </returns>
        internal Classes.Coordinate GetCoordinate()
        {
            // Returns the Coordinate property itself, the object that ReadXml fills and WriteXml
            // writes.
            return Coordinate;
        }
    }   // End class Test
}        // End namespace Sdmt.Model
