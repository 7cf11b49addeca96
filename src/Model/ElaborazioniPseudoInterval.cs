/*
 * Reads and writes the pseudo-interval processings as XML through IXmlSerializable, with element
 * and attribute names set in ReadXml and WriteXml. ReadXml walks the reader node by node. It fills
 * one ElaborazionePseudoInterval per Sensor element and one SismogramaPI per Seismogram element,
 * and adds each object to its parent only when the matching end tag arrives. The four integer
 * lists of a seismogram are gathered in local lists while its children stream past, then attached
 * at its end tag. WriteXml emits the same nesting and names that ReadXml expects, and most numbers
 * are parsed and formatted with Constants.CultureUS.
 */
using System;
using System.Collections.Generic;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Windows.Controls;

namespace Sdmt.Model
{
    /// <summary>
    /// Root type: XmlSerializer writes the Processings element itself and calls WriteXml for its
    /// content, and calls ReadXml with the reader positioned at that element.
    /// </summary>
    [XmlRoot(ElementName = "Processings")]
    public class ElaborazioniPseudoInterval : IXmlSerializable
    {
        /// <summary>
        /// Sensors in document order; ReadXml appends here without clearing, so reading into an
        /// instance that already holds sensors keeps them.
        /// </summary>
        public List<ElaborazionePseudoInterval> Sensori { get; set; }

        /// <summary>
        /// Starts empty, so WriteXml on a new instance writes no Sensor elements and ReadXml can
        /// add sensors right away.
        /// </summary>
        public ElaborazioniPseudoInterval()
        {
            Sensori = new List<ElaborazionePseudoInterval>();
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Start tags create objects and end tags commit them: a Sensor end tag adds the current
        /// sensor to Sensori, and a Seismogram end tag adds the current seismogram to that sensor.
        /// TimeScale, Filter, ScaleSensor, Seismogram and the list elements must sit inside a
        /// Sensor, because elabSens is null until the first Sensor start tag.
        /// </summary>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            string tmp;
            ElaborazionePseudoInterval elabSens = null;
            SismogrammaPI sismo = null;

            // Values of the Selected, Discarded, Immediate and Stacked elements of the seismogram
            // being read. They are handed to it at its end tag and then replaced with new lists,
            // so each seismogram owns its own four lists.
            List<int> sel = new List<int>();
            List<int> disc = new List<int>();
            List<int> imm = new List<int>();
            List<int> stack = new List<int>();

            reader.MoveToContent();
            // Checked before ReadStartElement moves past the root. An empty <Processings/> has no
            // content and no end tag, so the method returns and Sensori is left unchanged.
            bool isEmptyRoot = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmptyRoot)
                return;
            // The loop stops at the closing Processings tag, or at end of file if the document
            // is truncated.
            while (!reader.EOF && !(reader.NodeType == System.Xml.XmlNodeType.EndElement && reader.Name == "Processings"))
            {
                if (reader.NodeType == System.Xml.XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        case "Sensor":
                            // A new object for each Sensor start tag; the placeholder made at the
                            // previous Sensor end tag is dropped here.
                            elabSens = new ElaborazionePseudoInterval();
                            // An absent or empty attribute leaves the property at its default
                            // value, here 0.
                            tmp = reader.GetAttribute("Sensor");
                            if (!String.IsNullOrEmpty(tmp))
                                elabSens.Sensor = Int32.Parse(tmp, Constants.CultureUS);
                            // Read steps into the children instead of skipping them, so TimeScale,
                            // Filter and the seismograms are met by this same loop.
                            reader.Read();
                            break;
                        case "TimeScale":
                            // Replaces the TimeScalePI made by the constructor, so a missing Tmin
                            // or Tmax reads as 0 and not as an earlier value.
                            elabSens.TimeScale = new TimeScalePI();
                            tmp = reader.GetAttribute("Tmin");
                            if (!String.IsNullOrEmpty(tmp))
                                elabSens.TimeScale.Tmin = Int32.Parse(tmp, Constants.CultureUS);
                            tmp = reader.GetAttribute("Tmax");
                            if (!String.IsNullOrEmpty(tmp))
                                elabSens.TimeScale.Tmax = Int32.Parse(tmp, Constants.CultureUS);
                            reader.Read();
                            break;
                        case "Filter":
                            // P1 and P2 are set only when present. WriteXml omits them when they
                            // have no value, so an absent attribute reads back as whatever a new
                            // FilterTI holds.
                            elabSens.Filter = new FilterTI();
                            tmp = reader.GetAttribute("Code");
                            if (!String.IsNullOrEmpty(tmp))
                                elabSens.Filter.Code = Int32.Parse(tmp, Constants.CultureUS);
                            tmp = reader.GetAttribute("P1");
                            if (!String.IsNullOrEmpty(tmp))
                                elabSens.Filter.P1 = Int32.Parse(tmp, Constants.CultureUS);
                            tmp = reader.GetAttribute("P2");
                            if (!String.IsNullOrEmpty(tmp))
                                elabSens.Filter.P2 = Int32.Parse(tmp, Constants.CultureUS);
                            reader.Read();

                            break;
                        case "ScaleSensor":
                            // ReadElementContentAsInt reads the text and moves past the end tag,
                            // so no Read follows. Text that is not an integer makes it throw.
                            elabSens.ScaleSensor = reader.ReadElementContentAsInt();
                            break;
                        case "Seismogram":
                            sismo = new SismogrammaPI();
                            tmp = reader.GetAttribute("Depth");
                            if (!String.IsNullOrEmpty(tmp))
                                sismo.Depth = Double.Parse(tmp, Constants.CultureUS);
                            tmp = reader.GetAttribute("HammerDistance");
                            if (!String.IsNullOrEmpty(tmp))
                                sismo.HammerDistance = Double.Parse(tmp, Constants.CultureUS);
                            tmp = reader.GetAttribute("MarkerTime");
                            if (!String.IsNullOrEmpty(tmp))
                                sismo.MarkerTime = Double.Parse(tmp, Constants.CultureUS);
                            // XmlWriter closes an element that has no content in short form, so
                            // WriteXml produces <Seismogram .../> when all four lists are empty.
                            // Such an element has no end tag, so it is added here with its empty
                            // lists, and sismo is replaced with a fresh object.
                            if (reader.IsEmptyElement)
                            {
                                elabSens.Sismogrammi.Add(sismo);
                                sismo = new SismogrammaPI();
                            }
                            reader.Read();
                            break;

                        case "Selected":
                            // Each list element is read whole and its value appended in document
                            // order. For example, <Selected>3</Selected><Stacked>5</Stacked>
                            // inside one Seismogram gives Selected [3] and Stacked [5] at its end
                            // tag.
                            sel.Add(reader.ReadElementContentAsInt());
                            break;
                        case "Discarded":
                            disc.Add(reader.ReadElementContentAsInt());
                            break;
                        case "Immediate":
                            imm.Add(reader.ReadElementContentAsInt());
                            break;
                        case "Stacked":
                            stack.Add(reader.ReadElementContentAsInt());
                            break;

                        default:
                            // Skip moves past an unknown element together with its whole subtree.
                            reader.Skip();
                            break;
                    }
                }
                else
                {
                    // Reached for end tags and also for text and whitespace nodes, whose empty
                    // Name falls to the default case.
                    switch (reader.Name)
                    {
                        case "Sensor":
                            if (elabSens != null)
                            {
                                Sensori.Add(elabSens);
                                sismo = null;
                            }
                            // A placeholder that keeps elabSens non-null until the next Sensor
                            // start tag replaces it.
                            elabSens = new ElaborazionePseudoInterval();
                            break;
                        case "Seismogram":
                            if (sismo != null)
                            {
                                // The collected lists are handed over, not copied; the fresh lists
                                // created below keep the next seismogram's values apart.
                                sismo.Selected = sel;
                                sismo.Discarded = disc;
                                sismo.Immediate = imm;
                                sismo.Stacked = stack;
                                elabSens.Sismogrammi.Add(sismo);
                                sel = new List<int>();
                                disc = new List<int>();
                                imm = new List<int>();
                                stack = new List<int>();
                            }
                            // A fresh object after each Seismogram end tag; the next Seismogram
                            // start tag replaces it in turn.
                            sismo = new SismogrammaPI();
                            break;
                        default:
                            break;
                    }
                    // Advances past end tags, text and whitespace. Elements in the default branch
                    // above are skipped whole there.
                    reader.Read();
                }
            }
        }

        /// <summary>
        /// Writes only the root's content, in the order ReadXml reads it. Each entry of Sensori
        /// becomes a Sensor element holding TimeScale, Filter, ScaleSensor and then its Seismogram
        /// elements. TimeScale and Filter are dereferenced without a null check; the
        /// ElaborazionePseudoInterval constructor supplies both.
        /// </summary>
        public void WriteXml(System.Xml.XmlWriter writer)
        {
            foreach (ElaborazionePseudoInterval elabSens in this.Sensori)
            {
                // TimeScale, Filter and ScaleSensor are always written inside it, so a Sensor is
                // never empty and always has the end tag at which ReadXml adds it.
                writer.WriteStartElement("Sensor");
                writer.WriteAttributeString("Sensor", elabSens.Sensor.ToString());

                writer.WriteStartElement("TimeScale");
                writer.WriteAttributeString("Tmin", elabSens.TimeScale.Tmin.ToString(Constants.CultureUS));
                writer.WriteAttributeString("Tmax", elabSens.TimeScale.Tmax.ToString(Constants.CultureUS));
                writer.WriteEndElement();

                writer.WriteStartElement("Filter");
                writer.WriteAttributeString("Code", elabSens.Filter.Code.ToString(Constants.CultureUS));
                // P1 and P2 are omitted when null; ReadXml then leaves them at the FilterTI
                // default.
                if (elabSens.Filter.P1.HasValue)
                    writer.WriteAttributeString("P1", elabSens.Filter.P1.Value.ToString(Constants.CultureUS));
                if (elabSens.Filter.P2.HasValue)
                    writer.WriteAttributeString("P2", elabSens.Filter.P2.Value.ToString(Constants.CultureUS));
                writer.WriteEndElement();
                writer.WriteElementString("ScaleSensor", elabSens.ScaleSensor.ToString(Constants.CultureUS));




                foreach (SismogrammaPI sismo in elabSens.Sismogrammi)
                {
                    writer.WriteStartElement("Seismogram");
                    writer.WriteAttributeString("Depth", sismo.Depth.ToString(Constants.CultureUS));
                    writer.WriteAttributeString("HammerDistance", sismo.HammerDistance.ToString(Constants.CultureUS));
                    writer.WriteAttributeString("MarkerTime", sismo.MarkerTime.ToString(Constants.CultureUS));

                    // The lists are written as repeated elements in the fixed order Selected,
                    // Discarded, Immediate, Stacked, and ReadXml keeps each list in document
                    // order. For example, Selected [4, 7] becomes two Selected elements and reads
                    // back as [4, 7]. With all four lists empty the element ends in short form,
                    // which ReadXml handles separately.
                    foreach (int sel in sismo.Selected)
                        writer.WriteElementString("Selected", sel.ToString(Constants.CultureUS));
                    foreach (int disc in sismo.Discarded)
                        writer.WriteElementString("Discarded", disc.ToString(Constants.CultureUS));
                    foreach (int imm in sismo.Immediate)
                        writer.WriteElementString("Immediate", imm.ToString(Constants.CultureUS));
                    foreach (int stack in sismo.Stacked)
                        writer.WriteElementString("Stacked", stack.ToString(Constants.CultureUS));

                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }

        }
    }

    /// <summary>
    /// One sensor's processing settings and its seismograms. The XmlAttribute and XmlElement names
    /// here apply only when XmlSerializer handles this type on its own; inside
    /// ElaborazioniPseudoInterval the names come from ReadXml and WriteXml.
    /// </summary>
    public class ElaborazionePseudoInterval
    {
        [XmlAttribute]
        public Int32 Sensor { get; set; }

        [XmlElement("Timescale")]
        public TimeScalePI TimeScale { get; set; }

        public FilterTI Filter { get; set; }

        public Int32 ScaleSensor { get; set; }

        [XmlElement(typeof(SismogrammaPI), ElementName = "Seismogram")]
        public List<SismogrammaPI> Sismogrammi { get; set; }

        /// <summary>
        /// Creates TimeScale, Filter and the list up front, so WriteXml can dereference them and
        /// ReadXml can add seismograms without null checks.
        /// </summary>
        public ElaborazionePseudoInterval()
        {
            this.TimeScale = new TimeScalePI();
            this.Filter = new FilterTI();
            Sismogrammi = new List<SismogrammaPI>();
        }
    }

    /// <summary>
    /// Tmin and Tmax are read and written as integer attributes of the TimeScale element.
    /// </summary>
    public class TimeScalePI
    {
        [XmlAttribute]
        public Int32 Tmin { get; set; }
        [XmlAttribute]
        public Int32 Tmax { get; set; }
    }

    /// <summary>
    /// One seismogram: three double attributes plus four integer lists that ReadXml fills from the
    /// Selected, Discarded, Immediate and Stacked elements.
    /// </summary>
    public class SismogrammaPI
    {
        [XmlAttribute]
        public double Depth { get; set; }
        [XmlAttribute]
        public double HammerDistance { get; set; }
        [XmlAttribute]
        public double MarkerTime { get; set; }

        [XmlElement(typeof(int), ElementName = "Selected")]
        public List<int> Selected { get; set; }

        [XmlElement(typeof(int), ElementName = "Discarded")]
        public List<int> Discarded { get; set; }

        /// <summary>
        /// The name Noise applies only to plain XmlSerializer; ReadXml and WriteXml read and write
        /// this list as Immediate.
        /// </summary>
        [XmlElement(typeof(int), ElementName = "Noise")]
        public List<int> Immediate { get; set; }
        [XmlElement(typeof(int), ElementName = "Stacked")]
        public List<int> Stacked { get; set; }

        /// <summary>
        /// Non-null lists let WriteXml iterate over a seismogram that was never read from XML.
        /// </summary>
        public SismogrammaPI()
        {
            Selected = new List<int>();
            Discarded = new List<int>();
            Immediate = new List<int>();
            Stacked = new List<int>();
        }
    }
}
