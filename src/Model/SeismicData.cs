/*
 * Holds one seismic recording and runs the processing that turns it into a delay and a velocity.
 * The recording is a header (tip, reference depth, wave type, hammer distance, device, trigger
 * settings) plus per-step readings for up to three channels, and ReadXml/WriteXml move it to and
 * from XML by hand. The processing order matters: PrepareElabData splits SismoSamples into
 * per-sensor RegisteredSamples; CalcMeansAndVoltage fills RegisteredStats, which PrepareElabData
 * does not rebuild; a filter then fills FilteredSamples and FilteredStats; a cut window produces
 * CutSamples; and rephasing cross-correlates upsampled traces of the first two channels to set
 * DeltaT. V divides DeltaS, a path-length difference, by DeltaT, and Elab packs the traces and V
 * into a TIElabData for display.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Sdmt.BusinessObjects;
using Sdmt.Classes;
using Sdmt.ViewModel;

namespace Sdmt.Model
{
    /// <summary>
    /// Because the class implements IXmlSerializable, XmlSerializer hands all reading and writing
    /// to ReadXml and WriteXml. Only the elements those two methods handle round-trip through XML,
    /// whatever the member attributes below say.
    /// </summary>
    public class SeismicData: IXmlSerializable
    {
        /// <summary>
        /// Static, so it is shared by every instance. While it is true, ReadXml stops at the first
        /// sample element, so any load made at that time gets only the header.
        /// </summary>
        public static bool HeaderOnly = false;

        /// <summary>
        /// Count of interpolated points that EnhanceVecCC inserts between each pair of cut samples.
        /// RephaseVectors sets it, and one of its branches caps it at MaxEnhancement.
        /// </summary>
        public int nEnhancement = 0;
        const int MaxEnhancement = 120;
        /// <summary>
        /// Lag of the second channel in recorded (not interpolated) samples at the best
        /// correlation; RephaseVectors sets it to 0 when no delay is found.
        /// </summary>
        public int DelayIndex = 0;
        /// <summary>
        /// Backing store for DeltaT; null and zero are treated as the same "no delay" state.
        /// </summary>
        private double? deltaT = null;

        #region Metodi dell'Interfaccia IXmlSerializable

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Expects the reader on the wrapper element and accepts child elements in any order until
        /// the closing SeismicData tag. Numbers are parsed with Constants.CultureUS, matching what
        /// WriteXml emits; an absent required attribute makes Parse throw.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            // MoveToContent skips the declaration and whitespace, and ReadStartElement then
            // consumes the wrapper's start tag, so the loop begins on the first child.
            reader.MoveToContent();
            reader.ReadStartElement();
            // The loop does not track nesting: end tags of inner elements, such as
            // ExternalTriggerRegistration, fall through to the plain Read in the else branch. Only
            // the SeismicData end tag stops it.
            while(reader.NodeType != XmlNodeType.EndElement || reader.Name != "SeismicData")
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        // ZTip carries the tip name as element text, unlike Tip, which uses
                        // attributes. Either element replaces the default Tip set by the
                        // constructor; the ZTip property itself is not filled here.
                        case "ZTip":
                            Tip = new Model.Tip();
                            Tip.Name = reader.ReadElementContentAsString();
                            Tip.DeltaZ = (Tip.Name == "DMT") ? 0.5 : 0.5;
                            break;
                        case "Tip":
                            Tip = new Model.Tip();
                            Tip.Name = reader.GetAttribute("Name");
                            Tip.DeltaZ = double.Parse(reader.GetAttribute("DeltaZ"), Constants.CultureUS);
                            // Reading attributes does not move the reader, so this Read is what
                            // advances past the start tag; without it the loop would meet the same
                            // element again.
                            reader.Read();
                            break;
                        case "ZRef":
                            // ReadElementContentAsString consumes the whole element, so cases that
                            // use it need no extra Read.
                            ZRef = double.Parse(reader.ReadElementContentAsString(), Constants.CultureUS);
                            break;
                        case "WaveType":
                            WaveType = reader.ReadElementContentAsString();
                            break;
                        case "DistHammer":
                            DistHammer = double.Parse(reader.ReadElementContentAsString(), Constants.CultureUS);
                            break;
                        case "DateTime":
                            // System.DateTime is written out in full because the DateTime property
                            // hides the type name inside this class. WriteXml writes the value
                            // through XmlWriter.WriteValue, whose date-time form DateTime.Parse
                            // also accepts.
                            DateTime = System.DateTime.Parse(reader.ReadElementContentAsString(), Constants.CultureUS);
                            break;
                        case "Notes":
                            Notes = reader.ReadElementContentAsString();
                            break;
                        case "Device":
                            Device = new DeviceVersion();
                            Device.ControlUnitHW = int.Parse(reader.GetAttribute("ControlUnitHW"), Constants.CultureUS);
                            Device.ControlUnitFW = int.Parse(reader.GetAttribute("ControlUnitFW"), Constants.CultureUS);
                            Device.ProbeHW = int.Parse(reader.GetAttribute("ProbeHW"), Constants.CultureUS);
                            Device.ProbeFW = int.Parse(reader.GetAttribute("ProbeFW"), Constants.CultureUS);
                            reader.Read();
                            break;
                        // Stack may repeat, and each occurrence appends one value. The list is
                        // created only when the first Stack appears, so a file without one leaves
                        // StackedSeismograms null.
                        case "Stack":
                            if (StackedSeismograms == null)
                            {
                                StackedSeismograms = new List<int>();
                            }
                            StackedSeismograms.Add(reader.ReadElementContentAsInt());
                            break;
                        case "AutomaticTrigger":
                            AutomaticTrigger = new Model.AutomaticTrigger();
                            AutomaticTrigger.LoopSamples = int.Parse(reader.GetAttribute("LoopSamples"), Constants.CultureUS);
                            AutomaticTrigger.Sensibility = int.Parse(reader.GetAttribute("Sensibility"), Constants.CultureUS);
                            reader.Read();
                            break;
                        case "ExternalTrigger":
                            ExternalTrigger = new Model.ExternalTrigger();
                            ExternalTrigger.Delay = int.Parse(reader.GetAttribute("Delay"), Constants.CultureUS);
                            reader.Read();
                            break;
                        case "ImmediateTrigger":
                            ImmediateTrigger = new Model.ImmediateTrigger();
                            reader.Read();
                            break;
                        // The attributes are read here, and Read then steps inside the element.
                        // Its T children reach the switch as ordinary elements because the loop
                        // walks every node at any depth.
                        case "ExternalTriggerRegistration":
                            ExternalTriggerRegistration = new RecordedTrigger();
                            ExternalTriggerRegistration.Samples = int.Parse(reader.GetAttribute("Samples"), Constants.CultureUS);
                            ExternalTriggerRegistration.SampleTime = int.Parse(reader.GetAttribute("SampleTime"), Constants.CultureUS);
                            ExternalTriggerRegistration.LoopSamples = int.Parse(reader.GetAttribute("LoopSamples"), Constants.CultureUS);
                            ExternalTriggerRegistration.DeltaDelay = double.Parse(reader.GetAttribute("DeltaDelay"), Constants.CultureUS);
                            ExternalTriggerRegistration.UserDelay = double.Parse(reader.GetAttribute("UserDelay"), Constants.CultureUS);
                            reader.Read();
                            break;
                        case "T":
                            // A T value is kept only when a registration element has already been
                            // read; otherwise the element is stepped over.
                            if (ExternalTriggerRegistration != null)
                            {
                                ExternalTriggerRegistration.T.Add(int.Parse(reader.ReadElementContentAsString(), Constants.CultureUS));
                            }
                            else
                            {
                                reader.Read();
                            }
                            break;
                        case "Gain":
                            Gain = int.Parse(reader.ReadElementContentAsString(), Constants.CultureUS);
                            break;
                        case "SampleTime":
                            SampleTime = int.Parse(reader.ReadElementContentAsString(), Constants.CultureUS);
                            break;
                        case "Samples":
                            Samples = int.Parse(reader.ReadElementContentAsString(), Constants.CultureUS);
                            break;
                        // Sensors are appended in file order, with no check for duplicate IDs.
                        // That order decides which of S1, S2 and S3 each sensor gets in
                        // PrepareElabData.
                        case "Sensor":
                            Sensor s = new Sensor();
                            s.ID = int.Parse(reader.GetAttribute("ID"), Constants.CultureUS);
                            s.ZSensor = double.Parse(reader.GetAttribute("ZSensor"), Constants.CultureUS);
                            s.DelaySample = int.Parse(reader.GetAttribute("DelaySample"), Constants.CultureUS);
                            Sensors.Add(s);
                            reader.Read();
                            break;
                        // One S element is one time step, with up to three channel values as
                        // attributes; a missing attribute leaves that channel null. Counter is the
                        // position in SismoSamples, so counters follow file order starting at the
                        // list's current length.
                        case "S":
                            if (HeaderOnly)
                            {
                                // With HeaderOnly set, the reader is left on this S element rather
                                // than on the end of SeismicData.
                                return; // L'intestazione termina con il primo campione!
                            }
                            SismoSample sp = new SismoSample();
                            sp.Counter = SismoSamples.Count;
                            string a = reader.GetAttribute("S1");
                            if (a != null) sp.S1 = double.Parse(a, Constants.CultureUS);
                            a = reader.GetAttribute("S2");
                            if (a != null) sp.S2 = double.Parse(a, Constants.CultureUS);
                            a = reader.GetAttribute("S3");
                            if (a != null) sp.S3 = double.Parse(a, Constants.CultureUS);
                            SismoSamples.Add(sp);
                            reader.Read();
                            break;
                        default:
                            // Unknown elements advance only one node, so their children are then
                            // visited one by one; a child whose name matches a case above is
                            // handled as if it were top level.
                            reader.Read();
                            break;
                    }
                }
                else
                {
                    reader.Read();
                }
            }
        }

        /// <summary>
        /// Writes only the child elements; the XmlSerializer writes the SeismicData wrapper around
        /// them. ReadXml accepts these in any order, but Sensor and S elements are read back in
        /// list order, so their order here is significant.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            if (Tip != null)
            {
                writer.WriteStartElement("Tip");
                writer.WriteAttributeString("Name", Tip.Name);
                // DeltaZ is rounded to two decimals on save; for example 0.123 is written as
                // "0.12".
                writer.WriteAttributeString("DeltaZ", Tip.DeltaZ.ToString("f2", Constants.CultureUS));
                writer.WriteEndElement();
            }

            writer.WriteStartElement("ZRef");
            // XmlWriter.WriteValue uses invariant XML formatting, so the value reads back with the
            // US-culture parse in ReadXml.
            writer.WriteValue(ZRef);
            writer.WriteEndElement();

            writer.WriteStartElement("WaveType");
            writer.WriteValue(WaveType);
            writer.WriteEndElement();

            writer.WriteStartElement("DistHammer");
            writer.WriteValue(DistHammer);
            writer.WriteEndElement();

            writer.WriteStartElement("DateTime");
            writer.WriteValue(DateTime);
            writer.WriteEndElement();

            // Unlike the optional elements, Device is written unconditionally, so it must be
            // non-null here. The constructor does not create one, and ReadXml sets it only when
            // the file has a Device element.
            writer.WriteStartElement("Device");
            writer.WriteAttributeString("ControlUnitHW", Device.ControlUnitHW.ToString("d"));
            writer.WriteAttributeString("ControlUnitFW", Device.ControlUnitFW.ToString("d"));
            writer.WriteAttributeString("ProbeHW", Device.ProbeHW.ToString("d"));
            writer.WriteAttributeString("ProbeFW", Device.ProbeFW.ToString("d"));
            writer.WriteEndElement();

            // Both a null list and an empty list write nothing, and a file read back yields null
            // either way.
            if (StackedSeismograms != null)
            {
                foreach (int st in StackedSeismograms)
                {
                    writer.WriteStartElement("Stack");
                    writer.WriteValue(st);
                    writer.WriteEndElement();
                }
            }

            if (AutomaticTrigger != null)
            {
                writer.WriteStartElement("AutomaticTrigger");
                writer.WriteAttributeString("LoopSamples", AutomaticTrigger.LoopSamples.ToString("d"));
                writer.WriteAttributeString("Sensibility", AutomaticTrigger.Sensibility.ToString("d"));
                writer.WriteEndElement();
            }

            if (ExternalTrigger != null)
            {
                writer.WriteStartElement("ExternalTrigger");
                writer.WriteAttributeString("Delay", ExternalTrigger.Delay.ToString("d"));
                writer.WriteEndElement();
            }

            if (ImmediateTrigger != null)
            {
                writer.WriteStartElement("ImmediateTrigger");
                writer.WriteEndElement();
            }

            // The T values are nested inside the registration element, which is where ReadXml
            // finds them.
            if (ExternalTriggerRegistration != null)
            {
                writer.WriteStartElement("ExternalTriggerRegistration");
                writer.WriteAttributeString("Samples", ExternalTriggerRegistration.Samples.ToString("d"));
                writer.WriteAttributeString("SampleTime", ExternalTriggerRegistration.SampleTime.ToString("d"));
                writer.WriteAttributeString("LoopSamples", ExternalTriggerRegistration.LoopSamples.ToString("d"));
                writer.WriteAttributeString("DeltaDelay", ExternalTriggerRegistration.DeltaDelay.ToString("f2", Constants.CultureUS));
                writer.WriteAttributeString("UserDelay", ExternalTriggerRegistration.UserDelay.ToString("f2", Constants.CultureUS));
                foreach (int t in ExternalTriggerRegistration.T)
                {
                    writer.WriteStartElement("T");
                    writer.WriteValue(t);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }

            // Empty notes are omitted, so after a reload Notes is null rather than empty.
            if (!String.IsNullOrEmpty(this.Notes))
            {
                writer.WriteStartElement("Notes");
                writer.WriteValue(this.Notes);
                writer.WriteEndElement();
            }

            // Nullable header values are written only when set; ReadXml leaves them null when the
            // element is absent.
            if (Gain.HasValue)
            {
                writer.WriteStartElement("Gain");
                writer.WriteValue(Gain.Value);
                writer.WriteEndElement();
            }

            if (SampleTime.HasValue)
            {
                writer.WriteStartElement("SampleTime");
                writer.WriteValue(SampleTime.Value);
                writer.WriteEndElement();
            }

            if (Samples.HasValue)
            {
                writer.WriteStartElement("Samples");
                writer.WriteValue(Samples.Value);
                writer.WriteEndElement();
            }

            // Sensors are written in list order, and that order fixes the channel mapping on
            // reload.
            foreach (var sensor in Sensors)
            {
                writer.WriteStartElement("Sensor");
                writer.WriteAttributeString("ID", sensor.ID.ToString("d"));
                writer.WriteAttributeString("ZSensor", sensor.ZSensor.ToString("f3", Constants.CultureUS));
                writer.WriteAttributeString("DelaySample", sensor.DelaySample.ToString("d"));
                writer.WriteEndElement();
            }

            // For example, a sample of 127.46 is written as "127.46" when the recording has
            // stacked seismograms and as "127" otherwise.
            string numberFormat = (StackedSeismograms != null && StackedSeismograms.Count > 0) ? "f2" : "f0"; // Notare che i campioni sono double!

            foreach (var ss in SismoSamples)
            {
                writer.WriteStartElement("S");
                // Null channels are left out, and ReadXml turns a missing attribute back into
                // null.
                if(ss.S1 != null) writer.WriteAttributeString("S1", ss.S1.Value.ToString(numberFormat, Constants.CultureUS));
                if (ss.S2 != null) writer.WriteAttributeString("S2", ss.S2.Value.ToString(numberFormat, Constants.CultureUS));
                if (ss.S3 != null) writer.WriteAttributeString("S3", ss.S3.Value.ToString(numberFormat, Constants.CultureUS));
                writer.WriteEndElement();
            }
        }
        #endregion

        /// <summary>
        /// ID is neither written nor read by the XML methods.
        /// </summary>
        [XmlIgnore]
        public int ID { get; set; }

        /// <summary>
        /// Neither WriteXml nor ReadXml handles this value, nor ZTip, PiSensor, isPsuedoInterval,
        /// TriggerType, the delay-sample fields, SismoSamplesFiltered, Tag or ElabParams. Copy
        /// carries them because it goes through JSON instead.
        /// </summary>
        public double? TimeMarker { get; set; }

        /// <summary>
        /// Consulted only when Tip is null, as the key for the tip distance from
        /// ReportDataSource.CurrentOptions in Zs and DeltaS.
        /// </summary>
        public string ZTip { get; set; }

        public Tip Tip { get; set; }

        /// <summary>
        /// The channel that FilterOrderFour filters alone when isPsuedoInterval is true; EvalVPI
        /// sets it.
        /// </summary>
        public int PiSensor { get; set; }

        /// <summary>
        /// When true, FilterOrderFour filters only PiSensor. The other channels' filtered lists
        /// stay empty, and MaxmVf keeps its earlier value.
        /// </summary>
        public bool isPsuedoInterval { get; set; }

        /// <summary>
        /// ZRef minus the tip offset, rounded to two decimals; for example ZRef 10.0 with DeltaZ
        /// 0.5 gives 9.5. The constructor always sets a Tip, so the options fallback applies only
        /// after Tip has been set to null.
        /// </summary>
        public double Zs
        {
            get
            {
                if (Tip == null)
                {
                    return Math.Round(ZRef - ReportDataSource.CurrentOptions.TipDistance(ZTip), 2);
                }
                else
                {
                    return Math.Round(ZRef - Tip.DeltaZ, 2);
                }
            }
        }

        public double ZRef { get; set; }
        public string WaveType { get; set; }
        public double DistHammer { get; set; }
        public DateTime DateTime { get; set; }
        public string Notes { get; set; }
        public DeviceVersion Device { get; set; }
        /// <summary>
        /// Whether this is null or non-empty also decides how WriteXml formats the sample values.
        /// </summary>
        [XmlElement("Stack", typeof(int))] public List<int> StackedSeismograms { get; set; }
        /// <summary>
        /// A value of 2 makes SetDefaultElabParameters and most of Elab do nothing. A value of 1
        /// makes CutSamplesSpike return a time-based count.
        /// </summary>
        [XmlIgnore] public int TriggerType { get; set; }
        public AutomaticTrigger AutomaticTrigger { get; set; }
        public ExternalTrigger ExternalTrigger { get; set; }

        public ImmediateTrigger ImmediateTrigger { get; set; }

        public RecordedTrigger ExternalTriggerRegistration { get; set; }
        /// <summary>
        /// Feeds K4mV in CalcMeansAndVoltage; null or zero makes K4mV zero.
        /// </summary>
        public int? Gain { get; set; }
        [XmlIgnore] public double DelaySampleMax { get; set; }
        [XmlIgnore] public double DelaySample { get; set; }
        /// <summary>
        /// Treated as microseconds per sample: the filters multiply it by 1e-6 to get seconds, and
        /// plot times multiply it by 0.001 to get milliseconds. Most processing reads .Value, which
        /// throws when it is null.
        /// </summary>
        public int? SampleTime { get; set; }
        /// <summary>
        /// Declared sample count. It is not kept in step with SismoSamples.Count, yet it is the
        /// divisor for the raw means and the upper clamp for cut indices.
        /// </summary>
        public int? Samples { get; set; }
        /// <summary>
        /// Its count sets how many per-channel lists every processing stage builds. Only the first
        /// three are filled from S1 to S3, and DeltaS and rephasing read index 1.
        /// </summary>
        [XmlElement("Sensor", typeof(Sensor))]
        public List<Sensor> Sensors { get; set; }
        [XmlElement("S", typeof(SismoSample))]
        public List<SismoSample> SismoSamples { get; set; }
        public List<SismoSample> SismoSamplesFiltered { get; set; }
        public string Tag { get; set; }
        
        /// <summary>
        /// SetDefaultElabParameters and its Vs/Vp variants replace this object wholesale; the
        /// filter, window and rephase codes in it select the processing paths.
        /// </summary>
        public SismoElabParameters ElabParams { get; set; }

        #region Variabili

        /// <summary>
        /// Per-channel sum and mean of the raw samples, built only by CalcMeansAndVoltage. The
        /// filters use MediaS to seed their warm-up outputs.
        /// </summary>
        private List<SismoStatistic> RegisteredStats = null;
        /// <summary>
        /// Per-channel sum, mean, minimum and maximum of the filtered trace, with the first index
        /// of each extreme, rebuilt by each filter.
        /// </summary>
        private List<SismoStatistic> FilteredStats = null;
        /// <summary>
        /// Factor from sample counts to millivolts: 1000 * ADRef() / (256 * Gain). For example Gain
        /// 1 gives 12.890625 and Gain 2 gives about 6.445.
        /// </summary>
        private double K4mV = 0;
        /// <summary>
        /// The largest deviation from the mean, raw and filtered respectively, times K4mV times
        /// 1.3, rounded to two decimals.
        /// </summary>
        private double MaxmVr = 0;
        private double MaxmVf = 0;

        /// <summary>
        /// One list per sensor, rebuilt by PrepareElabData with one entry per SismoSample; S may be
        /// null where a channel value was missing.
        /// </summary>
        public List<List<SensorSample>> RegisteredSamples = null;
        public List<List<SensorSample>> FilteredSamples = null;

        /// <summary>
        /// Fourth-order coefficients set by SetBesselCoefficients or SetButterworthCoefficients.
        /// FilterOrderFour reads them, so they must be set first, which FilterSeismogramManager
        /// does.
        /// </summary>
        private FilterCoefficients FC = null;
        public List<List<SensorSample>> CutSamples = null;

        /// <summary>
        /// Sample index range [CutWindowMin, CutWindowMax) used by the last CreateCutVectors.
        /// </summary>
        public int CutWindowMin = 0;
        public int CutWindowMax = 0;

        /// <summary>
        /// Cut traces linearly upsampled by EnhanceVecCC; the cross-correlation works on these.
        /// </summary>
        public List<List<SensorSample>> EnhancedSamples = null;

        /// <summary>
        /// Step between enhanced samples in microseconds, SampleTime / (nEnhancement + 1); for
        /// example 200 / 5 gives 40.
        /// </summary>
        private double NTc = 0;

        /// <summary>
        /// Per channel, the half-waves found by ScanVector, later reduced by the selection steps.
        /// PrepareElabData resets it, because the cut methods append to it.
        /// </summary>
        public List<List<Semionda>> Semionde = null;

        /// <summary>
        /// Delay of the second channel in milliseconds. Setting 0 stores null, so zero and unset
        /// read the same.
        /// </summary>
        public double DeltaT
        {
            get { return (deltaT.HasValue) ? deltaT.Value :  0; }
            set { deltaT = (value == 0) ? (double?)null : value;  }
        }
        /// <summary>
        /// The difference between the straight-line distances from the point (depth 0, horizontal
        /// DistHammer) to the depths half a sensor spacing below and above ZRef minus the tip
        /// offset. For example ZRef 10, tip 0.5, spacing 0.5 and DistHammer 1 give sqrt(9.75²+1) -
        /// sqrt(9.25²+1) ≈ 0.497. With DistHammer 0 the result is exactly the spacing.
        /// </summary>
        public double DeltaS {
            get {
                double tipDistance = (Tip != null) ? Tip.DeltaZ : ReportDataSource.CurrentOptions.TipDistance(ZTip);
                // With two or more sensors the spacing comes from the first two ZSensor values, so
                // its sign follows their order. Otherwise it is the options' default spacing for S
                // waves, or for any other wave type.
                double sensorDistance = (this.Sensors.Count >= 2) ? this.Sensors[1].ZSensor - this.Sensors[0].ZSensor :
                    (WaveType == "S") ? ReportDataSource.CurrentOptions.GeneralOptions.VsDistance : ReportDataSource.CurrentOptions.GeneralOptions.VpDistance;
                return Math.Sqrt(Math.Pow(ZRef - tipDistance + (0.5 * sensorDistance), 2) + Math.Pow(DistHammer, 2)) -
                    Math.Sqrt(Math.Pow(ZRef - tipDistance - (0.5 * sensorDistance), 2) + Math.Pow(DistHammer, 2));
            }
        }

        public int V {
            get
            {
                // With DeltaS in metres and DeltaT in milliseconds this gives m/s; for example 0.5
                // m over 2 ms gives 250. A delay of zero or less yields 0.
                return (DeltaT <= 0) ? 0 : (int)Math.Round(DeltaS * 1000 / DeltaT);
            }
        }

        private double Vmax
        {
            get
            {
                // Any wave type other than "P", including "S", gets the lower bounds here and in
                // Vmin; together they limit the lag range that rephasing searches.
                return (WaveType == "P") ? 5000 : 3000;
            }
        }

        private double Vmin
        {
            get
            {
                return (WaveType == "P") ? 50 : 30;
            }
        }
        #endregion

        /// <summary>
        /// Starts with a default tip and empty sensor and sample lists. Device, Gain, SampleTime,
        /// Samples and StackedSeismograms stay null until loaded or set.
        /// </summary>
        public SeismicData()
        {
            this.Tip = new Tip()
            {
                Name = "DMT",
                DeltaZ = 0.5
            };
            this.Sensors = new List<Sensor>();
            this.SismoSamples = new List<SismoSample>();
            this.ElabParams = new SismoElabParameters();
        }

        #region Metodi Pubblici, Classe SeismicData
        /// <summary>
        /// Deep copy by a JSON round trip through Json.NET, which carries public properties and
        /// fields but not the private processing state (stats, FC, K4mV, NTc). On any exception it
        /// logs and returns null.
        /// </summary>
        public SeismicData Copy(bool headerOnly)
        {
            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    string serialized = JsonConvert.SerializeObject(this);
                    SeismicData sdmt = JsonConvert.DeserializeObject<SeismicData>(serialized);
                    // A header-only copy replaces every sample and processing list, and the two
                    // private stats lists, with empty ones, keeping only the header values.
                    if (headerOnly)
                    {
                        sdmt.CutSamples = new List<List<SensorSample>>();
                        sdmt.FilteredSamples = new List<List<SensorSample>>();
                        sdmt.FilteredStats = new List<SismoStatistic>();
                        sdmt.RegisteredSamples = new List<List<SensorSample>>();
                        sdmt.RegisteredStats = new List<SismoStatistic>();
                        sdmt.Semionde = new List<List<Semionda>>();
                        sdmt.SismoSamples = new List<SismoSample>();
                        sdmt.StackedSeismograms = new List<int>();
                    }
                    return sdmt;
                }
            }
            catch (Exception ex) { MainViewModel.log.Error(String.Format(Constants.CultureIT, "SeismicData.Copy() - {0}", ex.Message)); }
            return null;
        }

        /// <summary>
        /// Splits the sensor spacing evenly around Zs; for example Zs 9.5 and distance 0.5 give
        /// 9.25 and 9.75. On an exception both outputs are 0.
        /// </summary>
        public void SensorDepths(double distance, out double zs1, out double zs2)
        {
            try
            {
                Log.Wl("SeismicData.SensorDepths");
                zs1 = this.Zs - (0.5 * distance);
                zs2 = this.Zs + (0.5 * distance);
            }
            catch (Exception ex) { Log.Wl("SeismicData.SensorDepths", ex); zs1 = zs2 = 0; }
        }

        /// <summary>
        /// TriggerType 2 keeps the current parameters, and so does any wave type other than "S" or
        /// "P".
        /// </summary>
        public void SetDefaultElabParameters()
        {
            if(TriggerType == 2)
            {
                return;
            }
            switch (WaveType)
            {
                case "S":
                    SetDefaultElabParametersVs();
                    break;
                case "P":
                    SetDefaultElabParametersVp();
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// For S waves: fourth-order Butterworth with P1 = 180, which the filter code multiplies by
        /// 2π as a frequency per second; automatic window (CutSeismogramManagerMax); automatic
        /// rephasing (RephaseVectors). It differs from the Vp defaults only in the window code.
        /// </summary>
        public void SetDefaultElabParametersVs()
        {
            ElabParams = new SismoElabParameters
            {
                Filter = new FilterTI
                {
                    Code = (int)FilterTypes.ButterworthOrder4,
                    P1 = 180
                },
                Window = new WindowTI
                {
                    Code = (int)CutWindowTypes.Auto
                },
                Rephase = new RephaseTI
                {
                    Code = (int)RephaseTypes.Automatic,
                    P1 = null
                }
            };
        }
        /// <summary>
        /// For P waves the window code is VpDefault, which routes cutting to CutSeismogramFA.
        /// </summary>
        public void SetDefaultElabParametersVp()
        {
            ElabParams = new SismoElabParameters
            {
                Filter = new FilterTI
                {
                    Code = (int)FilterTypes.ButterworthOrder4,
                    P1 = 180
                },
                Window = new WindowTI
                {
                    Code = (int)CutWindowTypes.VpDefault
                },
                Rephase = new RephaseTI
                {
                    Code = (int)RephaseTypes.Automatic,
                    P1 = null
                }
            };
        }

        /// <summary>
        /// Returns the smallest distance, over all sensors, of the raw samples from 0 below and 255
        /// above; for example max 240 and min 20 give min(15, 20) = 15. A null sample or an empty
        /// channel throws inside; then it returns -1 when isSaturation is set, or else the value
        /// reached so far (0 if the first sensor failed).
        /// </summary>
        public int GetMargin(bool isSaturation = false)
        {
            int retVal = 0;

            try
            {
                PrepareElabData();
                for (int i = 0; i < Sensors.Count; i++)
                {
                    double Max = RegisteredSamples[i].Max(x => x.S.Value);
                    double Min = RegisteredSamples[i].Min(x => x.S.Value);
                    int SensorMargin = (int)Math.Round(Math.Min(255 - Max, Min));
                    if (i == 0) retVal = SensorMargin; else retVal = Math.Min(retVal, SensorMargin);
                }
                return retVal;
            }
            catch (Exception ex)
            {
                Log.Wl("Sismogramma.GetMargin", ex);
                if (isSaturation) return -1; else return retVal;
            }
        }

        /// <summary>
        /// For each sensor, divides the room between the trace midpoint and the nearer of 0 and 255
        /// by the half swing, and keeps the smallest ratio. For example max 140 and min 100 give
        /// mid 120 and 120 / 20 = 6. The Max(1, …) keeps a flat trace from dividing by zero, and
        /// any result of 1 or less becomes 0.5.
        /// </summary>
        public double BestGainCoefficient()
        {
            double retVal = 1;

            PrepareElabData();
            for (int i = 0; i < Sensors.Count; i++)
            {
                double Max = RegisteredSamples[i].Max(x => x.S.Value);
                double Min = RegisteredSamples[i].Min(x => x.S.Value);
                double mid = (Max + Min) / 2;
                double v = Math.Min(mid, 255 - mid) / Math.Max(1, Math.Max(Max - mid, mid - Min));
                if (i == 0) retVal = v; else retVal = Math.Min(retVal, v);
            }
            if (retVal <= 1) retVal = 0.5;
            return retVal;
        }
        
        /// <summary>
        /// Requires PrepareElabData to have filled RegisteredSamples, and at least two sensors,
        /// since channel 1's mean is read. The mean divides the sum of non-null values by Samples,
        /// not by the number of values; for example a sum of 128000 with Samples 1000 gives 128.
        /// </summary>
        public void CalcMeansAndVoltage()
        {
            RegisteredStats = new List<SismoStatistic>();
            for (int i = 0; i < Sensors.Count; i++)
            {
                SismoStatistic ss = new SismoStatistic(); // !!! attenzione
                ss.SommaS = RegisteredSamples[i].Where(x => x.S.HasValue).Sum(x => x.S.Value);
                ss.MediaS = !Samples.HasValue || Samples.Value <= 0 ? 0 : ss.SommaS / Samples.Value;
                RegisteredStats.Add(ss);
            }
            // Math.Max(1, Gain) makes a negative gain behave like 1.
            K4mV = (Gain.HasValue && Gain.Value != 0) ? 1000 * ADRef() / (256 * Math.Max(1, Gain.Value)) : 0;
            // MaxGr gives the largest raw deviation from each channel's mean over S1 and S2; the
            // result is scaled to millivolts with the 1.3 factor.
            MaxmVr = Math.Round(K4mV * 1.3 * MaxGr(RegisteredStats[0].MediaS, RegisteredStats[1].MediaS), 2);
        }

        /// <summary>
        /// Filters only: no cut or rephase step runs, so DeltaT keeps its earlier value. PiSensor
        /// matters only when isPsuedoInterval is true and a fourth-order filter is chosen.
        /// </summary>
        public void EvalVPI(int sensor)
        {
            PiSensor = sensor;
            PrepareElabData();
            FilterSeismogramManager();
        }

        /// <summary>
        /// The full chain. PrepareElabData clears the per-sensor lists but keeps RegisteredStats,
        /// so CalcMeansAndVoltage must already have run on the same samples.
        /// </summary>
        public void EvalV()
        {
            PrepareElabData();
            FilterSeismogramManager();
            CutSeismogramManager();
            RephaseSeismogramManager();
        }

        /// <summary>
        /// Does nothing without samples, and with TriggerType 2 it sets only MaxTime. Every sample
        /// needs S1 and S2 values, since their averages read .Value.
        /// </summary>
        public void Elab(TIElabData output)
        {
            if (SismoSamples.Count > 0)
            {
                if (output == null)
                    output = new TIElabData();
                // Milliseconds; for example 1000 samples at 200 µs give 200.2.
                output.MaxTime = (SismoSamples.Count + 1) * SampleTime.Value * 0.001;
                if (this.TriggerType != 2)
                {
                    double mediaS1 = SismoSamples.Average(x => x.S1.Value);
                    double mediaS2 = SismoSamples.Average(x => x.S2.Value);

                    output.PlotItems = InitSensorSamples();
                    for (int j = 0; j < SismoSamples.Count; j++)
                    {
                        // The raw plot subtracts each channel's mean, so traces centre on zero;
                        // time is j * SampleTime / 1000 in milliseconds.
                        output.PlotItems[0].Add(new SensorSample { Counter = j, Time = j * SampleTime.Value * 0.001, S = SismoSamples[j].S1.Value - mediaS1 });
                        output.PlotItems[1].Add(new SensorSample { Counter = j, Time = j * SampleTime.Value * 0.001, S = SismoSamples[j].S2.Value - mediaS2 });
                    }

                    output.PlotFilterItems = InitSensorSamples();
                    output.PlotRephaseItems = InitSensorSamples();

                    // EvalV ends with rephasing, which sets the DeltaT used below to shift the
                    // second channel.
                    EvalV(); // Chiama PrepareElabData(); FilterSeismogramManager(); CutSeismogramManager(); RephaseSeismogramManager();

                    output.RecordedMax = output.RephasedMax = 0;
                    if (FilteredSamples != null)
                    {
                        for (int j = 0; j < Sensors.Count; j++)
                        {
                            List<SensorSample> cparr = FilteredSamples[j];
                            List<SensorSample> cp = output.PlotFilterItems[j];
                            List<SensorSample> crr = output.PlotRephaseItems[j];
                            double mediaS = cparr.Average(x => x.S.Value);

                            for (int k = 0; k < cparr.Count; k++)
                            {
                                // Each channel's plot time is offset by its own DelaySample,
                                // converted with the same 0.001 factor as SampleTime.
                                double timeS = k * SampleTime.Value * 0.001 + Sensors[j].DelaySample * 0.001;
                                cp.Add(new SensorSample { Counter = k, Time = timeS, S = cparr[k].S.Value - mediaS });

                                // Channel 0 is the reference and is copied unshifted; every other
                                // channel is moved earlier by DeltaT.
                                if (j == 0)
                                {
                                    crr.Add(new SensorSample { Counter = k, Time = timeS, S = cparr[k].S.Value - mediaS });
                                }
                                else
                                {
                                    // Points that would fall before time zero keep their slot with
                                    // a null value, so the rephased list stays as long as the
                                    // filtered one. For example DeltaT 3 ms moves a 2 ms point to
                                    // -1 ms, which becomes null.
                                    timeS -= this.DeltaT;
                                    if (timeS >= 0)
                                    {
                                        crr.Add(new SensorSample { Counter = k, Time = timeS, S = cparr[k].S.Value - mediaS });
                                    }
                                    else
                                    {
                                        crr.Add(new SensorSample { Counter = k, Time = 0, S = null });
                                    }
                                }
                            }

                            double Max = 0;
                            // Only non-null values count, and amplitudes are taken as absolute
                            // values.
                            if (cp.Any(x => x.S.HasValue))
                            {
                                Max = cp.Where(x => x.S.HasValue).Max(x => Math.Abs(x.S.Value)); // L'ampiezza è sempre positiva.
                                output.RecordedMax = Math.Max(output.RecordedMax , (int)Math.Round(Max));
                            }
                            if (crr.Any(x => x.S.HasValue))
                            {
                                Max = crr.Where(x => x.S.HasValue).Max(x => Math.Abs(x.S.Value)); // L'ampiezza è sempre positiva.
                                output.RephasedMax = Math.Max(output.RephasedMax , (int)Math.Round(Max));
                            }
                        }
                    }
                    if (output.RecordedMax == 0)
                    {
                        output.RecordedMax = 130; // 100mV prima del 11/09/2017. 120mV ricevibili da Traditional, 130mV ricevibili da SeismicDownhole.
                    }
                    else
                    {
                        // Rounds up to the next 10, adds 10 and caps at 130. For example 47 gives
                        // 60, 125 gives 130, and any value from 1 to 10 gives 20.
                        output.RecordedMax = Math.Min(((int)Math.Ceiling(output.RecordedMax/10.0)*10) + 10, 130); // Al massimo 130mV, al minimo 10 mV.
                    }
                    if (output.RephasedMax == 0)
                    {
                        output.RephasedMax = 130; // 100mV prima del 11/09/2017.
                    }
                    else
                    {
                        output.RephasedMax = Math.Min(((int)Math.Ceiling(output.RephasedMax / 10.0) * 10) + 10, 130); // Al massimo 130mV, al minimo 10 mV.
                    }
                    // When no delay was found, V is 0, so this reports 0 rather than null.
                    if (Zs > 0 && V >= 0)
                    {
                        output.Vs = (double)V;
                    }
                    else
                    {
                        output.Vs = null;
                    }
                }
            }
        }

        public void PrepareElabData()
        {
            // Clearing the half-wave lists here is what keeps the cut methods, which append per
            // sensor, from piling onto results of an earlier run.
            Semionde = new List<List<Semionda>>(); // Lista ordinata di semionde per canale (Sensors.Count = RegisteredSamples.Count).
            
            // The filtered, cut and enhanced lists are left empty, one per sensor, for the later
            // stages to fill.
            RegisteredSamples = InitSensorSamples(); // Segnali registrati.
            FilteredSamples = InitSensorSamples();
            CutSamples = InitSensorSamples();
            EnhancedSamples = InitSensorSamples();

            RegisteredSamples[0].AddRange(SismoSamples.Select(s => new SensorSample()
                {
                    Counter = s.Counter,
                    S = s.S1
                }).ToList());
            // A fourth or later sensor gets no samples here and keeps an empty list.
            if (Sensors.Count > 1)
                RegisteredSamples[1].AddRange(SismoSamples.Select(s => new SensorSample()
                {
                    Counter = s.Counter,
                    S = s.S2
                }).ToList());
            if (Sensors.Count > 2)
                RegisteredSamples[2].AddRange(SismoSamples.Select(s => new SensorSample()
                {
                    Counter = s.Counter,
                    S = s.S3
                }).ToList());
       }

        /// <summary>
        /// One empty list per sensor, so index i always matches Sensors[i]; with no sensors the
        /// outer list is empty.
        /// </summary>
        private List<List<SensorSample>> InitSensorSamples()
        {
            List<List<SensorSample>> retVal = new List<List<SensorSample>>();
            for (int i = 0; i < Sensors.Count; i++)
            {
                retVal.Add(new List<SensorSample>());
            }
            return retVal;
        }

        #endregion

        #region Metodi privati, Classi SeismicData

        /// <summary>
        /// The Unused0 and Unused1 codes force P1 to 180 and use the first-order filter, and
        /// DefaultVs uses the first-order filter with the current P1. An unknown code only logs a
        /// trace, leaving FilteredSamples as PrepareElabData left them.
        /// </summary>
        private void FilterSeismogramManager()
        {
            switch (ElabParams.Filter.Code)
            {
                case (int)FilterTypes.Unused0:
                case (int)FilterTypes.Unused1:
                    ElabParams.Filter.P1 = 180;
                    FilterLowPassOrder1();
                    break;
                case (int)FilterTypes.DefaultVs:
                    FilterLowPassOrder1();
                    break;
                case (int)FilterTypes.LowPassOrder2:
                    FilterLowPassOrder2();
                    break;
                case (int)FilterTypes.BesselOrder4:
                    SetBesselCoefficients();
                    FilterOrderFour();
                    break;
                case (int)FilterTypes.ButterworthOrder4:
                    SetButterworthCoefficients();
                    FilterOrderFour();
                    break;
                case (int)FilterTypes.Unused6:
                    NoFilter();
                    break;
                default:
                    Trace.TraceError("FilterSeismogramManager - Unknown filter: {0}", ElabParams.Filter.Code);
                    break;
            }
        }

        /// <summary>
        /// Number of leading filtered samples set to the raw mean instead of computed; it matches
        /// the recursion depth, so the first computed output has all the history it reads. With
        /// TriggerType 1 it is 2500 / SampleTime rounded half to even, for example 200 µs gives
        /// 12.5, which rounds to 12.
        /// </summary>
        private int CutSamplesSpike()
        {
            int retVal = 0;
            if(TriggerType == 1)
            {
                retVal = (int)Math.Round(2500.0 / SampleTime.Value); // 2.5 ms.
                return retVal;
            }
            switch (ElabParams.Filter.Code)
            {
                case (int)FilterTypes.Unused0:
                case (int)FilterTypes.Unused1:
                case (int)FilterTypes.DefaultVs:
                    retVal = 1;
                    break;
                case (int)FilterTypes.LowPassOrder2:
                    retVal = 2;
                    break;
                case (int)FilterTypes.BesselOrder4:
                case (int)FilterTypes.ButterworthOrder4:
                    retVal = 4;
                    break;
                case (int)FilterTypes.Unused6:
                    retVal = 0;
                    break;
                default:
                    break;
            }
            return retVal;
        }

        /// <summary>
        /// Rebuilds the filtered lists and stats for every sensor, then MaxmVf, which reads
        /// channels 0 and 1.
        /// </summary>
        private void FilterLowPassOrder1()
        {
            FilteredSamples = InitSensorSamples();
            FilteredStats = new List<SismoStatistic>();
            for (int i = 0; i < Sensors.Count; i++)
            {
                FilteredStats.Add(new SismoStatistic());
                SensorFilterLowPassOrder1(i);
            }
            MaxmVf = Math.Round(K4mV * 1.3 * MaxGfAbs(), 2);
        }
        private void SensorFilterLowPassOrder1(int sensorId)
        {
            List<SensorSample> regSamples = RegisteredSamples[sensorId];
            List<SensorSample> filSamples = FilteredSamples[sensorId];
            SismoStatistic regStats = RegisteredStats[sensorId];
            SismoStatistic filteredStats = FilteredStats[sensorId];

            // Filtro passa basso d'ordine 1.
            double A = (2 - ((SampleTime.Value * Math.Pow(10, -6)) * 2 * Math.PI * ElabParams.Filter.P1.Value)) /
                (2 + ((SampleTime.Value * Math.Pow(10, -6)) * 2 * Math.PI * ElabParams.Filter.P1.Value));
            // Recursion y[i] = A·y[i-1] + B·(x[i] + x[i-1]), where x = SampleTime·1e-6·2π·P1, A =
            // (2 - x)/(2 + x) and B = x/(2 + x). Since A + 2B = 1, a constant input passes
            // unchanged. For example 200 µs and 180 give x ≈ 0.2262, A ≈ 0.7968 and B ≈ 0.1016.
            double B = ((SampleTime.Value * Math.Pow(10, -6)) * 2 * Math.PI * ElabParams.Filter.P1.Value) /
                (2 + ((SampleTime.Value * Math.Pow(10, -6)) * 2 * Math.PI * ElabParams.Filter.P1.Value));

            // Seeding the warm-up with the raw mean starts the recursion at the signal's level
            // instead of at zero, so the output begins without a jump.
            int NtSpk = CutSamplesSpike();
            for (int i = 0; i < NtSpk; i++)
            {
                filSamples.Add(new SensorSample { Counter = i, S = regStats.MediaS });
            }
            for (int i = NtSpk; i < regSamples.Count; i++)
            {
                // A null raw sample makes this output null, and the statistics below then throw on
                // .Value.
                filSamples.Add(new SensorSample { Counter = i, S = A * filSamples[i - 1].S + B * (regSamples[i].S + regSamples[i - 1].S) });
            }

            filteredStats.SommaS = filSamples.Sum(x => x.S.Value);
            // The filtered mean divides by the list length, while the raw mean in
            // CalcMeansAndVoltage divides by Samples.
            filteredStats.MediaS = filteredStats.SommaS / filSamples.Count;

            filteredStats.MinS = filSamples.Min(x => x.S.Value);
            // FindIndex gives the first index holding the extreme when it occurs more than once.
            filteredStats.idxMinS = filSamples.FindIndex(x => x.S.Value == filteredStats.MinS);

            filteredStats.MaxS = filSamples.Max(x => x.S.Value);
            filteredStats.idxMaxS = filSamples.FindIndex(x => x.S.Value == filteredStats.MaxS);
        }

        private void FilterLowPassOrder2()
        {
            FilteredSamples = InitSensorSamples();
            FilteredStats = new List<SismoStatistic>();
            for (int i = 0; i < Sensors.Count; i++)
            {
                FilteredStats.Add(new SismoStatistic());
                SensorFilterLowPassOrder2(i);
            }
            MaxmVf = Math.Round(K4mV * 1.3 * MaxGfAbs(), 2);
        }
        private void SensorFilterLowPassOrder2(int sensorId)
        {
            List<SensorSample> regSamples = RegisteredSamples[sensorId];
            List<SensorSample> filSamples = FilteredSamples[sensorId];
            SismoStatistic regStats = RegisteredStats[sensorId];
            SismoStatistic filteredStats = FilteredStats[sensorId];

            // Filtro low pass d'ordine 2.
            double omega = (2 * Math.PI) * ElabParams.Filter.P1.Value;
            double dT = SampleTime.Value * Math.Pow(10, -6);
            // With J = K = ω·dT the coefficients reduce to N = P = J², O = 2J², Q = 4 - 4J + J², R
            // = 2J² - 8 and S = 4 + 4J + J². P + O + N and S + R + Q both equal 4J², so a constant
            // input passes unchanged.
            double J = omega * dT;
            double K = omega * dT;
            double N = J * K;
            double O = 2 * J * K;
            double P = J * K;
            double Q = 4 - (2 * J) - (2 * K) + (J * K);
            double R = (-8 + (2 * J * K));
            double S = 4 + (2 * J) + (2 * K) + (J * K);

            // The recursion reads two earlier inputs and outputs, so NtSpk must be at least 2;
            // CutSamplesSpike returns 2 for this filter code unless TriggerType is 1.
            int NtSpk = CutSamplesSpike();
            for (int i = 0; i < NtSpk; i++)
            {
                filSamples.Add(new SensorSample { Counter = i, S = regStats.MediaS });
            }
            for (int i = NtSpk; i < regSamples.Count; i++)
            {
                double v = (-R * filSamples[i - 1].S.Value - Q * filSamples[i - 2].S.Value + P * regSamples[i].S.Value + O * regSamples[i - 1].S.Value + N * regSamples[i - 2].S.Value) / S;
                filSamples.Add(new SensorSample { Counter = i, S = v });
            }

            filteredStats.SommaS = filSamples.Sum(x => x.S.Value);
            filteredStats.MediaS = filteredStats.SommaS / filSamples.Count;

            filteredStats.MinS = filSamples.Min(x => x.S.Value);
            filteredStats.idxMinS = filSamples.FindIndex(x => x.S.Value == filteredStats.MinS);

            filteredStats.MaxS = filSamples.Max(x => x.S.Value);
            filteredStats.idxMaxS = filSamples.FindIndex(x => x.S.Value == filteredStats.MaxS);

            return;
        }

        /// <summary>
        /// Builds a fourth-order low pass as the product of two second-order sections in ω0·dt
        /// form: the first uses b1 and b2, the second b3 and b4. The numerator is (ω0·dt)^4 times
        /// 1, 4, 6, 4, 1. The Butterworth version differs only in the four section constants.
        /// </summary>
        private void SetBesselCoefficients()
        {
            double W = 2 * Math.PI;
            double w0;
            double dt;
            double w0dt;
            double w0dt2;
            double w0dt4;
            double b1;
            double b2;
            double b3;
            double b4;
            double d;
            double numFilterCoefficient1;
            double numFilterCoefficient2;
            double denFilterCoefficient1;
            double denFilterCoefficient2;
            w0 = W * ElabParams.Filter.P1.Value;
            dt = SampleTime.Value * Math.Pow(10, -6);
            b1 = 1.3397;
            b2 = 0.4889;
            b3 = 0.7743;
            b4 = 0.3890;
            w0dt = w0 * dt;
            w0dt2 = Math.Pow(w0dt, 2);
            w0dt4 = Math.Pow(w0dt, 4);
            numFilterCoefficient1 = w0dt2 + 2 * b1 * w0dt + 4 * b2;
            numFilterCoefficient2 = 2 * w0dt2 - 8 * b2;
            denFilterCoefficient1 = w0dt2 - 2 * b1 * w0dt + 4 * b2;
            denFilterCoefficient2 = w0dt2 + 2 * b3 * w0dt + 4 * b4;
            double denFilterCoefficient3 = 2 * w0dt2 - 8 * b4;
            double denFilterCoefficient4 = w0dt2 - 2 * b3 * w0dt + 4 * b4;
            // d through d4 are the product of the two section polynomials: the first has terms
            // numFilterCoefficient1, numFilterCoefficient2 and denFilterCoefficient1, the second
            // denFilterCoefficient2 to 4. The numerator and denominator coefficients sum to the
            // same 16(ω0·dt)^4, so the gain at a constant input is 1.
            d = numFilterCoefficient1 * denFilterCoefficient2;
            double d1 = numFilterCoefficient1 * denFilterCoefficient3 +
                        numFilterCoefficient2 * denFilterCoefficient2;
            double d2 = numFilterCoefficient1 * denFilterCoefficient4 +
                        numFilterCoefficient2 * denFilterCoefficient3 +
                        denFilterCoefficient1 * denFilterCoefficient2;
            double d3 = numFilterCoefficient2 * denFilterCoefficient4 +
                        denFilterCoefficient1 * denFilterCoefficient3;
            double d4 = denFilterCoefficient1 * denFilterCoefficient4;
            double n0 = w0dt4;
            double n1 = 4 * w0dt4;
            double n2 = 6 * w0dt4;
            FC = new FilterCoefficients();
            FC.d = new double[] { d, d1, d2, d3, d4 };
            FC.N = new double[] { n0, n1, n2, n1, n0 };
            return;
        }

        /// <summary>
        /// Same construction as SetBesselCoefficients with different section constants. On an
        /// exception it logs, and FC keeps whatever it held before.
        /// </summary>
        private void SetButterworthCoefficients()
        {
            try
            {
                double W;
                double w0;
                double dt;
                double w0dt;
                double w0dt2;
                double w0dt4;
                double b1;
                double b2;
                double b3;
                double b4;
                double d;
                double numFilterCoefficient1;
                double numFilterCoefficient2;
                double denFilterCoefficient1;
                double denFilterCoefficient2;
                W = 2 * Math.PI;
                w0 = W * ElabParams.Filter.P1.Value;
                dt = SampleTime.Value * Math.Pow(10, -6);
                b1 = 1.8478;
                b2 = 1;
                b3 = 0.7654;
                b4 = 1;
                w0dt = w0 * dt;
                w0dt2 = Math.Pow(w0dt, 2);
                w0dt4 = Math.Pow(w0dt, 4);
                numFilterCoefficient1 = w0dt2 + 2 * b1 * w0dt + 4 * b2;
                numFilterCoefficient2 = 2 * w0dt2 - 8 * b2;
                denFilterCoefficient1 = w0dt2 - 2 * b1 * w0dt + 4 * b2;
                denFilterCoefficient2 = w0dt2 + 2 * b3 * w0dt + 4 * b4;
                double denFilterCoefficient3 = 2 * w0dt2 - 8 * b4;
                double denFilterCoefficient4 = w0dt2 - 2 * b3 * w0dt + 4 * b4;
                d = numFilterCoefficient1 * denFilterCoefficient2;
                double d1 = numFilterCoefficient1 * denFilterCoefficient3 +
                            numFilterCoefficient2 * denFilterCoefficient2;
                double d2 = numFilterCoefficient1 * denFilterCoefficient4 +
                            numFilterCoefficient2 * denFilterCoefficient3 +
                            denFilterCoefficient1 * denFilterCoefficient2;
                double d3 = numFilterCoefficient2 * denFilterCoefficient4 +
                            denFilterCoefficient1 * denFilterCoefficient3;
                double d4 = denFilterCoefficient1 * denFilterCoefficient4;
                double n0 = w0dt4;
                double n1 = 4 * w0dt4;
                double n2 = 6 * w0dt4;
                FC = new FilterCoefficients();
                FC.d = new double[] {d, d1, d2, d3, d4};
                FC.N = new double[] {n0, n1, n2, n1, n0};
            }
            catch (Exception ex) { MainViewModel.log.Error(String.Format(Constants.CultureIT, "SeismicData.SetButterworthCoefficients() - {0}", ex.Message)); }
            return;
        }

        /// <summary>
        /// In pseudo-interval mode a stats entry is still added for every sensor, so
        /// FilteredStats[PiSensor] exists. Only that channel is filtered, and MaxmVf is not
        /// recomputed.
        /// </summary>
        private void FilterOrderFour()
        {
            FilteredSamples = InitSensorSamples();
            FilteredStats = new List<SismoStatistic>();
            if(isPsuedoInterval)
            {
                for (int i = 0; i < Sensors.Count; i++)
                {
                    FilteredStats.Add(new SismoStatistic());
                }
                SensorFilterOrderFour(PiSensor);
            }
            else
            {
                for (int i = 0; i < Sensors.Count; i++)
                {
                    FilteredStats.Add(new SismoStatistic());
                    SensorFilterOrderFour(i);
                }
                MaxmVf = Math.Round(K4mV * 1.3 * MaxGfAbs(), 2);
            }
        }
        private void SensorFilterOrderFour(int sensorId)
        {
            List<SensorSample> regSamples = RegisteredSamples[sensorId];
            List<SensorSample> filSamples = FilteredSamples[sensorId];
            SismoStatistic regStats = RegisteredStats[sensorId];
            SismoStatistic filteredStats = FilteredStats[sensorId];

            // The recursion reaches back four samples, so at least four warm-up samples are forced
            // whatever CutSamplesSpike returns.
            int NtSpk = Math.Max(CutSamplesSpike(), 4);
            for (int i = 0; i < NtSpk; i++)
            {
                filSamples.Add(new SensorSample { Counter = i, S = regStats.MediaS });
            }
            for (int i = NtSpk; i < regSamples.Count; i++)
            {
                // y[i] = (Σ N[k]·x[i-k] for k = 0..4 − Σ d[k]·y[i-k] for k = 1..4) / d[0].
                double y = (FC.N[0] * regSamples[i].S.Value + FC.N[1] * regSamples[i - 1].S.Value +
                           FC.N[2] * regSamples[i - 2].S.Value + FC.N[3] * regSamples[i - 3].S.Value +
                           FC.N[4] * regSamples[i - 4].S.Value -
                           (FC.d[1] * filSamples[i - 1].S.Value + FC.d[2] * filSamples[i - 2].S.Value +
                            FC.d[3] * filSamples[i - 3].S.Value + FC.d[4] * filSamples[i - 4].S.Value)) / FC.d[0];
                filSamples.Add(new SensorSample { Counter = i, S = y });
            }

            filteredStats.SommaS = filSamples.Sum(x => x.S.Value);
            filteredStats.MediaS = filteredStats.SommaS / filSamples.Count;

            filteredStats.MinS = filSamples.Min(x => x.S.Value);
            filteredStats.idxMinS = filSamples.FindIndex(x => x.S.Value == filteredStats.MinS);

            filteredStats.MaxS = filSamples.Max(x => x.S.Value);
            filteredStats.idxMaxS = filSamples.FindIndex(x => x.S.Value == filteredStats.MaxS);

            return;
        }
        
        private void NoFilter()
        {
            FilteredSamples = InitSensorSamples();
            FilteredStats = new List<SismoStatistic>();
            for (int i = 0; i < Sensors.Count; i++)
            {
                FilteredStats.Add(new SismoStatistic());
                SensorNoFilter(i);
            }
            MaxmVf = Math.Round(K4mV * 1.3 * MaxGfAbs(), 2);
        }

        private void SensorNoFilter(int sensorId)
        {
            // ToList gives a new list holding the same SensorSample objects, so later changes to
            // the items would show in both.
            FilteredSamples[sensorId] = RegisteredSamples[sensorId].ToList();
            List<SensorSample> filSamples = FilteredSamples[sensorId];
            SismoStatistic filteredStats = FilteredStats[sensorId];

            filteredStats.SommaS = filSamples.Sum(x => x.S.Value);
            filteredStats.MediaS = filteredStats.SommaS / filSamples.Count;

            filteredStats.MinS = filSamples.Min(x => x.S.Value);
            filteredStats.idxMinS = filSamples.FindIndex(x => x.S.Value == filteredStats.MinS);

            filteredStats.MaxS = filSamples.Max(x => x.S.Value);
            filteredStats.idxMaxS = filSamples.FindIndex(x => x.S.Value == filteredStats.MaxS);
        }
                
        /// <summary>
        /// Casting to the enum lets codes be matched by name; an unlisted code leaves CutSamples as
        /// the empty per-sensor lists from PrepareElabData.
        /// </summary>
        private void CutSeismogramManager()
        {
            switch ((CutWindowTypes)ElabParams.Window.Code)
            {
                case CutWindowTypes.Unused0:
                case CutWindowTypes.Unused1:
                    // These codes keep the whole filtered trace, only shifted to zero mean.
                    CopyFilterToCutVectors();
                    break;

                case CutWindowTypes.Manual:
                    // Manual uses the window bounds already in ElabParams.Window.P1 and P2, read
                    // as milliseconds by IEP1 and IEP2.
                    CutSeismogramExponential();
                    break;

                case CutWindowTypes.Unused3:
                    CutSeismogramSmart();
                    break;

                // I metodi seguenti, sequenziali tra loro, riproducono lo stesso algoritmo utilizzato nella prima versione
                // delle temporizzazioni automatiche.
                case CutWindowTypes.Auto:
                    CutSeismogramManagerMax();
                    break;
                case CutWindowTypes.VpDefault:
                    CutSeismogramFA();
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Subtracts each channel's filtered mean without cutting; null values stay null.
        /// </summary>
        private void CopyFilterToCutVectors()
        {
            CutSamples = InitSensorSamples();
            for (int j = 0; j < Sensors.Count; j++)
            {
                List<SensorSample> cparr = FilteredSamples[j];
                List<SensorSample> cp = CutSamples[j];
                SismoStatistic filteredStats = FilteredStats[j];
                cp.AddRange(cparr.Select(f => new SensorSample()
                    {
                        Counter = f.Counter,
                        S = f.S - filteredStats.MediaS
                    }));
            }
        }

        private void CutSeismogramExponential()
        {
            CreateCutVectors();
        }
        
        private void CutSeismogramSmart()
        {
            // SmartSelection fills one half-wave list per sensor; when any entry is null, the
            // uncut mean-removed trace is used instead.
            SmartSelection();
            bool blankVector = false;
            for (int j = 0; j < Sensors.Count; j++)
            {
                if (Semionde[j] == null)
                {
                    blankVector = true;
                }
            }
            if (blankVector)
            {
                CopyFilterToCutVectors();
                return;
            }
            SelectColIndex();
            CreateCutVectors();
        }

        #region Smart cut

        private void SmartSelection()
        {
            for (int j = 0; j < Sensors.Count; j++)
            {
                Semionde.Add(ScanVector(j));
            }
            RemoveMaxBelowPercent(0.75);
        }

        /// <summary>
        /// Splits a channel's filtered trace into runs of constant sign around its mean, with exact
        /// zeros as a sign of their own. The run before the first sign change and the run after the
        /// last one are not kept, and a run is kept only if iEnd - iStart &gt; 1, at least three
        /// samples. For example with deviations + + − − − − + at samples 0 to 6, only the run 2..5
        /// is kept. Counter is used as a list position, which holds for the filter outputs.
        /// </summary>
        private List<Semionda> ScanVector(int sensorId)
        {
            int curI = 0;
            int segno = 0;
            List<SensorSample> cparr = FilteredSamples[sensorId];
            SismoStatistic filteredStats = FilteredStats[sensorId];
            // The first sample off the mean sets the starting sign; if every sample sits on the
            // mean, no later sign change exists and the result is empty.
            SensorSample cp = cparr.FirstOrDefault(x => x.S.Value - filteredStats.MediaS != 0);
            if (cp != null)
            {
                curI = cp.Counter;
                segno = Sign(cp.S.Value - filteredStats.MediaS);
            }

            cp = cparr.FirstOrDefault(x => x.Counter > curI && Sign(x.S.Value - filteredStats.MediaS) != segno);
            if (cp != null)
            {
                curI = cp.Counter;
                segno = Sign(cp.S.Value - filteredStats.MediaS);
            }

            List<Semionda> semionde = new List<Semionda>();
            while (cp != null)
            {
                cp = cparr.FirstOrDefault(x => x.Counter > curI && Sign(x.S.Value - filteredStats.MediaS) != segno);
                if (cp != null)
                {
                    Semionda s = new Semionda()
                    {
                        Segno = segno,
                        iStart = curI,
                        iEnd = cp.Counter - 1
                    };

                    if (s.iEnd - s.iStart > 1)
                    {
                        // Max is the largest absolute deviation in the run, iMax the first sample
                        // reaching it, and Energy the signed sum of the deviations.
                        s.Max = cparr.Where(x => x.Counter >= s.iStart && x.Counter <= s.iEnd)
                            .Max(x => Math.Abs(x.S.Value - filteredStats.MediaS));
                        SensorSample ciMax = cparr.FirstOrDefault(x => x.Counter >= s.iStart && x.Counter <= s.iEnd && 
                            Math.Abs(x.S.Value - filteredStats.MediaS) == s.Max);
                        if (ciMax != null) s.iMax = ciMax.Counter;
                        s.Energy = cparr.Where(x => x.Counter >= s.iStart && x.Counter <= s.iEnd)
                            .Sum(x => x.S.Value - filteredStats.MediaS);
                        semionde.Add(s);
                    }

                    curI = cp.Counter;
                    segno = Sign(cp.S.Value - filteredStats.MediaS);
                }
            }
            return semionde;
        }

        /// <summary>
        /// Returns 0 for zero, so samples exactly on the mean form their own runs in ScanVector.
        /// </summary>
        private int Sign(double value)
        {
            int retVal = 0;
            if (value != 0)
            {
                retVal = (value > 0) ? 1 : -1;
            }
            return retVal;
        }

        private void RemoveMaxBelowPercent(double percent)
        {
            for (int j = 0; j < Sensors.Count; j++)
            {
                SismoStatistic cs = FilteredStats[j];
                List<Semionda> semionde = Semionde[j];
                double limit = percent * Math.Max(cs.MaxS - cs.MediaS, -(cs.MinS - cs.MediaS));
                List<Semionda> RemovableSegnali = semionde.Where(x => x.Max >= limit).ToList();
            }
        }

        /// <summary>
        /// Takes the earliest start and latest end over all remaining half-waves of all channels
        /// and stores them in milliseconds as window bounds; for example 100 and 160 at 200 µs give
        /// 20 and 32. Min and Max throw on an empty list, so callers check first.
        /// </summary>
        private void SelectColIndex()
        {
            int iMin = Semionde[0].Min(x => x.iStart);
            int iMax = Semionde[0].Max(x => x.iEnd);
            for (int j = 1; j < Sensors.Count; j++)
            {
                int iMin2 = Semionde[j].Min(x => x.iStart);
                int iMax2 = Semionde[j].Max(x => x.iEnd);
                iMin = Math.Min(iMin, iMin2);
                iMax = Math.Max(iMax, iMax2);
            }

            if (iMin < iMax)
            {
                ElabParams.Window.P1 = iMin * SampleTime.Value * 0.001;
                ElabParams.Window.P2 = iMax * SampleTime.Value * 0.001;
            }
            else
            {
                ElabParams.Window.P1 = 0;
                ElabParams.Window.P2 = FilteredSamples.Count * SampleTime.Value * 0.001;
            }
        }

        #endregion
        
        /// <summary>
        /// Keeps, on channels 0 and 1, the half-wave with the largest Max and the one before it,
        /// then cuts around their span. A third channel's half-waves are not trimmed and still
        /// widen the window.
        /// </summary>
        private void CutSeismogramManagerMax()
        {
            for (int j = 0; j < Sensors.Count; j++)
            {
                Semionde.Add(ScanVector(j));
            }

            bool blankVector = false;
            for (int j = 0; j < Sensors.Count; j++)
            {
                if (Semionde[j] == null || Semionde[j].Count == 0)
                {
                    blankVector = true;
                }
            }
            if (blankVector) {
                // When a channel has no half-wave, the cut traces are the filtered lists
                // themselves, with their mean still in them, unlike CopyFilterToCutVectors.
                CutSamples = FilteredSamples.ToList();
                return;
            }

            SelectColWithMax(0);
            SelectColWithMax(1);
            SelectColIndex();
            CreateCutVectors();return;
        }
        
        // Traduzione fedele del filtro dell'Acquisizione MAX
        private void CutSeismogramFA()
        {
            for (int j = 0; j < Sensors.Count; j++)
            {
                Semionde.Add(ScanVector(j));
            }

            bool blankVector = false;
            for (int j = 0; j < Sensors.Count; j++)
            {
                if (Semionde[j] == null || Semionde[j].Count == 0)
                {
                    blankVector = true;
                }
            }
            // Like the Auto path, this returns with the uncut filtered traces, since the selection
            // steps need non-empty lists.
            if (blankVector)
            {
                CutSamples = FilteredSamples.ToList();
                return;
            }

            // Channel 0 is reduced to at most one qualifying half-wave, then channel 1 to the one
            // that best matches it.
            SelectSemiondaCanale1();
            SelectSemiondaCanale2();
            // If either selection found nothing, the filtered traces are used uncut, as in the
            // branch above.
            if (Semionde.Any(x => x.Count == 0))
            {
                CutSamples = FilteredSamples.ToList();
                return;
            }
            SelectColIndex();
            CreateCutVectors();
            return;
        }

        private void SelectSemiondaCanale1()
        {
            // Parametri di filtraggio della semionda
            int devIStart = (int)Math.Round(5.0 / (SampleTime.Value * 0.001), 0);
            // The length bounds are 5 and 50 milliseconds expressed in samples; for example at 200
            // µs they are 25 and 250.
            int devIEnd = (int)Math.Round(50.0 / (SampleTime.Value * 0.001), 0);

            double MaxEnErg = Semionde[0].Max(x => Math.Abs(x.Energy));
            // Takes the first half-wave in time order that meets all three tests: DeltaI within
            // the bounds, |Energy| above 20% of the channel's largest, and Max above 20% of the
            // filtered peak above the mean.
            Semionda s = Semionde[0].FirstOrDefault(x =>
                    x.DeltaI >= devIStart && x.DeltaI <= devIEnd &&
                    Math.Abs(x.Energy) > 0.2 * MaxEnErg &&
                    x.Max > 0.2 * (FilteredStats[0].MaxS - FilteredStats[0].MediaS)
                    );

            // The channel's list becomes zero or one half-wave.
            Semionde[0] = new List<Semionda>();
            if (s != null)
            {
                Semionde[0].Add(s);
            }
        }

        // Gestione del segnale 2 (parametri di filtraggio )
        private void SelectSemiondaCanale2()
        {
            // Picks the first channel-1 half-wave that overlaps channel 0's chosen one, or else
            // the first that starts at or after its end. When the overlapping one's successor also
            // starts inside that span, the one with the larger overlap wins. For example against
            // [100,130], [90,110] overlaps by 10 and [111,140] by 19, so [111,140] is kept.
            if (Semionde[0].Count > 0 && Semionde[1].Count > 0)
            {
                int iMin = Semionde[0].First().iStart;
                int iMax = Semionde[0].First().iEnd;
                Semionda selectedSemionda = Semionde[1].FirstOrDefault(x => (x.iEnd > iMin && x.iStart < iMax));
                if (selectedSemionda == null)
                {
                    selectedSemionda = Semionde[1].FirstOrDefault(x => (x.iStart >= iMax));
                }
                else
                {
                    int idx = Semionde[1].IndexOf(selectedSemionda);
                    if (idx < Semionde[1].Count - 1)
                    {
                        Semionda nextS = Semionde[1][idx + 1];
                        if (nextS.iStart < iMax)
                        {
                            int OL = Math.Min(selectedSemionda.iEnd, iMax) - Math.Max(selectedSemionda.iStart, iMin);
                            int OLnext = Math.Min(nextS.iEnd, iMax) - Math.Max(nextS.iStart, iMin);
                            if (OLnext > OL)
                            {
                                selectedSemionda = nextS;
                            }
                        }
                    }
                }

                Semionde[1] = new List<Semionda>();
                if (selectedSemionda != null)
                {
                    Semionde[1].Add(selectedSemionda);
                }
            }
        }

        /// <summary>
        /// Trims the list in place to the half-wave with the largest Max and the one just before
        /// it; on ties the first match counts. For example with six entries and the maximum at
        /// index 3, indices 2 and 3 remain; a maximum at index 0 leaves only that entry.
        /// </summary>
        private void SelectColWithMax(int sensor)
        {
            List<Semionda> semionde = Semionde[sensor];
            if (semionde.Count > 0)
            {
                Semionda s = semionde.FirstOrDefault(x => x.Max == semionde.Max(m => m.Max));
                int maxIndex = semionde.IndexOf(s);
                semionde.RemoveRange(maxIndex + 1, semionde.Count - maxIndex - 1);
                if (maxIndex > 1)
                {
                    semionde.RemoveRange(0, maxIndex - 1);
                }
            }
        }

        // indici iMin, iMax, iEP1, iEP2 per ogni sensore
        private void CreateCutVectors()
        {
            // For each sensor, fills samples i1..i2-1. Before ias1 the value at ias1 is scaled by
            // a cosine ramp that rises from 0 at i1. Between ias1 and ias2 the mean-removed
            // samples are kept. After ias2 the value at ias2 fades by a cosine toward i2. Any
            // exception, such as an index beyond the filtered list, is swallowed and leaves
            // CutSamples partly built.
            try
            {
                CutSamples = InitSensorSamples();
                int i1 = IMin();
                int i2 = IMax();
                int ias1 = IEP1();
                int ias2 = IEP2();
                // The window bounds are stored for later use.
                CutWindowMin = i1;
                CutWindowMax = i2;
                for (int i = 0; i < Sensors.Count; i++)
                {
                    List<SensorSample> campioni = FilteredSamples[i];
                    SismoStatistic filteredStats = FilteredStats[i];
                    for (int j = i1; j < i2; j++)
                    {
                        if (j < ias1)
                        {
                            // The divisor ias1 - i1 is never zero here, because j < ias1 is
                            // reached only when i1 < ias1. For example i1 90 and ias1 100 give
                            // factor 0 at j = 90 and cos(π/4) ≈ 0.707 at j = 95.
                            CutSamples[i].Add(new SensorSample()
                            {
                                Counter = j,
                                S = (campioni[ias1].S.Value - filteredStats.MediaS) * Math.Cos((double)(ias1 - j) / (ias1 - i1) * (Math.PI / 2)) // Finestra cosenoidale con in mezzo Filter[ias1]
                            });
                        }
                        else
                        {
                            if (j <= ias2)
                            {
                                CutSamples[i].Add(new SensorSample()
                                {
                                    Counter = j,
                                    S = campioni[j].S.Value - filteredStats.MediaS  // Lascio il vettore originale fra ias1 e ias2
                                });
                            }
                            else
                            {
                                // j > ias2 with j < i2 implies i2 ≥ ias2 + 2, so i2 - ias2 - 1 is
                                // at least 1.
                                CutSamples[i].Add(new SensorSample()
                                {
                                    Counter = j,
                                    S = (campioni[ias2].S.Value - filteredStats.MediaS) * Math.Cos((double)(j - ias2) / (i2 - ias2 - 1) * (Math.PI / 2)) // Finestra cosenoidale con in mezzo Filter[ias2]
                                });
                            }
                        }
                    }
                }
                return;
            }
            catch (Exception ex) { return; }
        }
        
        private int IEP1()
        {
            // Window start in milliseconds converted to a sample index and clamped at 0; for
            // example 20 ms at 200 µs gives 100.
            int iEP1 = Math.Max(((int)Math.Round((ElabParams.Window.P1.Value * 1000) / SampleTime.Value)), 0);
            return iEP1;
        }

        private int IEP2()
        {
            // Window end converted the same way and clamped to Samples.
            int iEP2 = Math.Min(((int)Math.Round((ElabParams.Window.P2.Value * 1000) / SampleTime.Value)), Samples.Value);
            return iEP2;
        }

        private int TailSamples()
        {
            // Taper length: the smaller of 12500 µs in samples and a tenth of the window. For
            // example 200 µs gives 62.5 and a window 100..160 gives 6, so the result is 6.
            int nt = (int)Math.Round(Math.Min(12500.0 / SampleTime.Value, (IEP2() - IEP1()) / 10.0), 0);
            return nt;
        }
        private int IMin()
        {
            // For example 100 - 6 gives 94, never below 0.
            int iCutMin = Math.Max(0, IEP1() - TailSamples());
            return iCutMin;
        }
        private int IMax()
        {
            // For example 160 + 6 gives 166, never above Samples.
            int iCutMax = Math.Min(Samples.Value, IEP2() + TailSamples());
            return iCutMax;
        }

        // Riposiziona il sismogramma
        private void RephaseSeismogramManager()
        {
            // Manual takes P1 as the delay in milliseconds, and None sets it to zero; neither
            // branch touches DelayIndex. Every other code runs the automatic cross-correlation.
            if (ElabParams.Rephase.Code == (int)RephaseTypes.Manual)
            {
                DeltaT = ElabParams.Rephase.P1.Value;
                return;
            }
            if (ElabParams.Rephase.Code == (int)RephaseTypes.None)
            {
                DeltaT = 0;
                return;
            }
            RephaseVectors();
            return;
        }

        private void RephaseVectors()
        {
            this.DeltaT = 0;
            // Smallest delay in microseconds that a wave at Vmax would give; for example 0.5 m at
            // 3000 gives 166.67, rounded to 167.
            int i1 = (int)Math.Round((DeltaS * Math.Pow(10, 6)) / Vmax);
            int versioneFW = (WaveType == "S") ? 5 : 10;
            // Upsampling is used only when one sample is at least a fifth (S) or a tenth (other
            // waves) of that delay. For example 200 ≥ 167 / 5 gives nEnhancement 4, five steps per
            // sample and NTc 40. A null SampleTime makes the lifted comparison false.
            if (SampleTime >= (double)i1 / versioneFW)
            {
                nEnhancement = versioneFW - 1;
            }
            else
            {
                nEnhancement = 0;
            }
            // nEn0 keeps the factor that matches the index finally found, so DelayIndex can be
            // converted back to recorded samples.
            int nEn0 = nEnhancement;
            EnhanceVecCC();
            double ntc0 = NTc;
            int idxMaxCC = RephaseSeismogram();
            // Lag in seconds: index times NTc microseconds; for example 50 × 40 µs gives 0.002 s.
            double ndt0Local = idxMaxCC * NTc * Math.Pow(10, -6);
            // A lag shorter than the one Vmax allows is discarded. So is the -1 that
            // RephaseSeismogram returns for a best match at the search start, since it makes the
            // lag negative.
            if (ndt0Local < DeltaS / Vmax)
            {
                idxMaxCC = 0;
                ndt0Local = 0;
            }
            if (idxMaxCC > 0)
            {
                // Largest enhanced step this lag still tolerates; for example lag 0.002 and DeltaS
                // 0.5 give 1e6 × 4e-6 / 0.498 ≈ 8.03.
                double NTcMax = Math.Pow(10, 6) * (Math.Pow(ndt0Local, 2) / (DeltaS - ndt0Local));
                if (NTc > NTcMax)
                {
                    // A finer step is chosen to meet NTcMax, capped at MaxEnhancement; for example
                    // round(200 / 8.03) = 25, giving NTc = 200 / 26 ≈ 7.69.
                    nEnhancement = (int)Math.Min(Math.Round((double)(SampleTime ?? 0) / NTcMax), MaxEnhancement);
                    if (nEnhancement > 1)
                    {
                        nEn0 = nEnhancement;
                        EnhanceVecCC();
                        // Scales the neighbours of the first match onto the finer grid. With ratio
                        // 40 / 7.69 = 5.2 and index 50, the bounds are round(5.2·49 - 1) = 254 and
                        // round(5.2·51 + 1) = 266. The value named finalIndex is passed as the
                        // search start, so the refined search covers 254 to 265.
                        int finalIndex = (int)Math.Max(0, Math.Round((ntc0 / NTc) * (idxMaxCC - 1) - 1));
                        int initIndex = (int)Math.Round((ntc0 / NTc) * (idxMaxCC + 1) + 1);
                        ntc0 = NTc;
                        idxMaxCC = RephaseSeismogram(finalIndex, initIndex);
                        ndt0Local = idxMaxCC * NTc * Math.Pow(10, -6);
                    }
                }
            }
            if (ndt0Local > 0)
            {
                // Converts the lag to milliseconds and adds the second sensor's DelaySample with
                // the same 0.001 factor; this needs at least two sensors.
                DeltaT = ndt0Local * Math.Pow(10, 3) + this.Sensors[1].DelaySample * 0.001;
                // DelayIndex is expressed in recorded samples. For example, an enhanced index of
                // 50 with nEnhancement 4 (five steps per sample) gives 10.
                DelayIndex = (nEn0 > 0) ? (int)Math.Round((double)idxMaxCC / (nEn0 + 1)) : idxMaxCC;
            }
            else
            {
                DeltaT = 0;
                DelayIndex = 0;
            }
            return;
        }

        private void EnhanceVecCC()
        {
            EnhancedSamples = InitSensorSamples();
            // NTc must be updated before the loop, because the interpolation steps by NTc.
            NTc = ((double)SampleTime.Value) / (nEnhancement + 1);
            for (int j = 0; j < Sensors.Count; j++)
            {
                int i = 0;
                List<SensorSample> cutvec = this.CutSamples[j];
                List<SensorSample> ncutvec = this.EnhancedSamples[j];
                // For each pair k, k+1, emits sample k and then nEnhancement points along the
                // straight line between them; the last cut sample is not emitted, so the output
                // has (count - 1) × (nEnhancement + 1) entries. For example 10 to 20 over 200 µs
                // with NTc 40 gives 10, 12, 14, 16, 18. A null value throws on the cast.
                for (int k = 0; k < cutvec.Count - 1; k++)
                {
                    SensorSample ckItem = cutvec[k];
                    i = k * (nEnhancement + 1);
                    ncutvec.Add(new SensorSample { Counter = i, S = ckItem.S });
                    double spline = (double)(cutvec[k + 1].S - ckItem.S) / SampleTime.Value;
                    for (int p = 0; p < nEnhancement; p++)
                    {
                        i = i + 1;
                        double sple = (double)ncutvec[i - 1].S + spline * NTc;
                        ncutvec.Add(new SensorSample { Counter = i, S = sple });
                    }
                }
            }
            return;
        }

        // Ritorna l'indice corrispondente al valore massimo della cross correlazione.
        // Trova l'indice dell'elemento di y a cui compete il massimo della cross-correlazione.
        // I parametri iniziali e finali possono limitare il campo di ricerca
        private int RephaseSeismogram(int initIndex = 0, int finalIndex = 0)
        {
            int retVal = 0;
            // Without an explicit end, the search reaches the lag a wave at Vmin would give, in
            // enhanced steps; for example 0.5 m at 30 gives 16667 µs, and 16667 / 40 rounds to
            // 417.
            if (finalIndex == 0)
            {
                finalIndex = (int)Math.Round((Math.Round((DeltaS * Math.Pow(10, 6)) / Vmin) / NTc));
            }
            double crossCorrValue;
            double maxValue = 0;
            // The range excludes finalIndex, and maxValue starts at 0, so only a positive
            // correlation can be chosen.
            for (int i = initIndex; i < finalIndex; i++)
            {
                crossCorrValue = CrossCorr(i);
                if (maxValue < crossCorrValue)
                {
                    maxValue = crossCorrValue;
                    retVal = i;
                }
            }
            // A best lag equal to the start gives -1. That includes a full search where nothing
            // correlates above zero, since retVal then stays 0; a refined search with no positive
            // value returns 0 instead.
            if (retVal == initIndex || retVal == finalIndex)
            {
                retVal = -1;
            }
            return retVal;
        }

        /// <summary>
        /// Sum of products of channel 0 with channel 1 shifted later by index, over their overlap,
        /// without normalisation, so longer lags add fewer terms. A null value or any other
        /// exception gives 0.
        /// </summary>
        private double CrossCorr(int index)
        {
            try
            {
                double ret = 0;

                List<SensorSample> vec1 = EnhancedSamples[0];
                List<SensorSample> vec2 = EnhancedSamples[1];
                for (int i = 0; i < vec1.Count - index; i++)
                {
                    ret += vec1[i].S.Value * vec2[index + i].S.Value;
                }
                return ret;
            }
            catch (Exception ex)
            {
                return 0;
            }
        }

        private double ADRef()
        {
            // Fixed constant used only in the K4mV factor.
            return 3.3;
        }
        
        /// <summary>
        /// Largest distance of any non-null S1 or S2 raw value above or below the given means; for
        /// example S1 in [100,160] with mean 128 and S2 in [110,150] with mean 130 give 32. When a
        /// channel has no values, Max throws and the method logs and returns 0.
        /// </summary>
        private double MaxGr(double mediaS1, double mediaS2)
        {
            try
            {
                double maxSamples1 = this.SismoSamples.Where(x => x.S1.HasValue).Max(x => x.S1.Value);
                double minSamples1 = this.SismoSamples.Where(x => x.S1.HasValue).Min(x => x.S1.Value);
                double maxSamples2 = this.SismoSamples.Where(x => x.S2.HasValue).Max(x => x.S2.Value);
                double minSamples2 = this.SismoSamples.Where(x => x.S2.HasValue).Min(x => x.S2.Value);
                return Math.Max(Math.Max(maxSamples1 - mediaS1, maxSamples2 - mediaS2), -Math.Min(minSamples1 - mediaS1, minSamples2 - mediaS2));
            }
            catch (Exception ex)
            {
                MainViewModel.log.Error(String.Format(Constants.CultureIT, "SeismicData.MaxGr() - {0}", ex.Message), ex);
                return 0;
            }
        }
        
        // Per il sensore con Gf più alto (potrebbe non essere il sensore il cui Gr è più alto).
        private double MaxGfAbs()
        {
            // Largest absolute filtered deviation from the mean over channels 0 and 1; for example
            // +20 and -35 give 35.
            return Math.Max(Math.Abs(MaxGf()), Math.Abs(MinGf()));
        }

        // Per il sensore con Gf più alto (potrebbe non essere il sensore il cui Gr è più alto).
        private double MaxGf()
        {
            // Reads FilteredStats for channels 0 and 1, so both must have been filled by a filter
            // on at least two sensors.
            return Math.Max(FilteredStats[0].MaxS - FilteredStats[0].MediaS,
                                       FilteredStats[1].MaxS - FilteredStats[1].MediaS);
        }

        // Per il sensore con Gf più alto (potrebbe non essere il sensore il cui Gr è più alto).
        private double MinGf()
        {
            // The most negative filtered deviation from the mean over the same two channels.
            return Math.Min(FilteredStats[0].MinS - FilteredStats[0].MediaS,
                                       FilteredStats[1].MinS - FilteredStats[1].MediaS);
        }
        #endregion
    }
}
