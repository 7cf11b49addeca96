/*
 * Reads and writes the true-interval processings as XML through IXmlSerializable. The document is
 * a list of Processing elements, each with a Z attribute and Seismogram children; each
 * Seismogram's Filter, Window and Rephase children fill its SismoElabParameters. ReadXml builds
 * objects at start tags and commits them at end tags. A Seismogram joins its Processing only when
 * its end tag is read, and a Processing joins the list only at its own end tag. WriteXml emits the
 * layout ReadXml expects. It stores Window P1 and P2 divided by 1000 and rounds Z, and the Rephase
 * P1 for code 3, to three decimals.
 */
using System;
using System.Collections.Generic;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Windows.Controls;

namespace Sdmt.Model
{
    /// <summary>
    /// Root type: XmlSerializer writes the Processings element and calls WriteXml for its content.
    /// </summary>
    [XmlRoot(ElementName = "Processings")]
    public class ListaElaborazioniTrueInterval : IXmlSerializable
    {
        /// <summary>
        /// ReadXml appends here without clearing the list.
        /// </summary>
        public List<ElaborazioneTrueInterval> Processings { get; set; }

        public ListaElaborazioniTrueInterval()
        {
            Processings = new List<ElaborazioneTrueInterval>();
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Filter, Window and Rephase write into sismo, so they must appear inside a Seismogram,
        /// because sismo is null until the first Seismogram start tag. Likewise, a Seismogram end
        /// tag needs elab, which is set by the first Processing tag.
        /// </summary>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            string tmp;
            ElaborazioneTrueInterval elab = null;
            SismogrammaTrueInterval sismo = null;

            reader.MoveToContent();
            // An empty <Processings/> has no end tag for the loop to stop at, so it is consumed
            // here and the list stays as it was.
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }
            reader.ReadStartElement();
            while (!(reader.NodeType == System.Xml.XmlNodeType.EndElement && reader.Name == "Processings"))
            {
                if (reader.NodeType == System.Xml.XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        case "Processing":
                            // Z is parsed with Constants.CultureUS; an absent attribute leaves it
                            // at 0.
                            elab = new ElaborazioneTrueInterval();
                            tmp = reader.GetAttribute("Z");
                            if (!String.IsNullOrEmpty(tmp))
                                elab.Z = Double.Parse(tmp, Constants.CultureUS);
                            reader.Read();
                            break;
                        case "Seismogram":
                            sismo = new SismogrammaTrueInterval();
                            // Selection is taken as written and is null when the attribute is
                            // absent.
                            sismo.Selection = reader.GetAttribute("Selection");
                            tmp = reader.GetAttribute("FileNumber");
                            if (!String.IsNullOrEmpty(tmp))
                                sismo.FileNumber = Int32.Parse(tmp);
                            tmp = reader.GetAttribute("DeltaS");
                            if (!String.IsNullOrEmpty(tmp))
                                sismo.DeltaS = Double.Parse(tmp, Constants.CultureUS);
                            tmp = reader.GetAttribute("DeltaT");
                            if (!String.IsNullOrEmpty(tmp))
                                sismo.DeltaT = Double.Parse(tmp, Constants.CultureUS);
                            // Read steps into the children, so Filter, Window and Rephase are met
                            // by this same loop.
                            reader.Read();
                            break;
                        case "Filter":
                            tmp = reader.GetAttribute("Code");
                            if (!String.IsNullOrEmpty(tmp))
                                sismo.ElabParams.Filter.Code = Int32.Parse(tmp);
                            tmp = reader.GetAttribute("P1");
                            if (!String.IsNullOrEmpty(tmp))
                            {
                                int P1;
                                // If P1 is not an integer it is skipped, and Filter.P1 keeps its
                                // previous value instead of throwing. P2 is read the same way.
                                if (Int32.TryParse(tmp, out P1))
                                    sismo.ElabParams.Filter.P1 = P1;
                            }
                            tmp = reader.GetAttribute("P2");
                            if (!String.IsNullOrEmpty(tmp))
                            {
                                int P2;
                                if (Int32.TryParse(tmp, out P2))
                                    sismo.ElabParams.Filter.P2 = P2;
                            }
                            reader.Read();
                            break;
                        // Window P1 and P2 are kept in memory 1000 times larger than in the file,
                        // matching the 0.001 factor in WriteXml; P1="0.25" gives 250.
                        // NumberStyles.Number accepts a sign, a decimal point and group separators
                        // but no exponent. A value that fails to parse leaves the previous value
                        // in place.
                        case "Window":
                            tmp = reader.GetAttribute("Code");
                            if (!String.IsNullOrEmpty(tmp))
                                sismo.ElabParams.Window.Code = Int32.Parse(tmp);
                            tmp = reader.GetAttribute("P1");
                            if (!String.IsNullOrEmpty(tmp))
                            {
                                double P1;
                                if (Double.TryParse(tmp, System.Globalization.NumberStyles.Number, Constants.CultureUS, out P1))
                                    sismo.ElabParams.Window.P1 = P1 * 1000;
                            }
                            tmp = reader.GetAttribute("P2");
                            if (!String.IsNullOrEmpty(tmp))
                            {
                                double P2;
                                if (Double.TryParse(tmp, System.Globalization.NumberStyles.Number, Constants.CultureUS, out P2))
                                    sismo.ElabParams.Window.P2 = P2 * 1000;
                            }

                            reader.Read();
                            break;

                        // Rephase P1 is read unscaled. WriteXml writes the rounded value only when
                        // Code is 3 and "0" otherwise, so with any other code it reads back as 0.
                        case "Rephase":
                            tmp = reader.GetAttribute("Code");
                            if (!String.IsNullOrEmpty(tmp))
                                sismo.ElabParams.Rephase.Code = Int32.Parse(tmp);
                            tmp = reader.GetAttribute("P1");
                            if (!String.IsNullOrEmpty(tmp))
                            {
                                double P1;
                                if (Double.TryParse(tmp, System.Globalization.NumberStyles.Number, Constants.CultureUS, out P1))
                                    sismo.ElabParams.Rephase.P1 = P1;
                            }
                            reader.Read();
                            break;

                        default:
                            // Unknown elements are not skipped: Read steps into them, so known
                            // elements nested inside are still handled.
                            reader.Read();
                            break;
                    }
                }
                else
                {
                    // Reached for end tags and also for text and whitespace nodes, which match no
                    // case here.
                    switch (reader.Name)
                    {
                        case "Processing":
                            if (elab != null)
                            {
                                Processings.Add(elab);
                            }
                            // A placeholder that the next Processing start tag replaces.
                            elab = new ElaborazioneTrueInterval();
                            break;
                        case "Seismogram":
                            if (sismo != null)
                            {
                                elab.Sismogrammi.Add(sismo);
                            }
                            sismo = new SismogrammaTrueInterval();
                            break;
                        default:
                            break;
                    }
                    reader.Read();
                }
            }
        }

        /// <summary>
        /// Writes one Processing element per entry, each holding its Seismogram elements. Each
        /// Seismogram always gets Filter, Window and Rephase children, so it is never empty and
        /// ReadXml always sees its end tag. ElabParams is used without a null check.
        /// </summary>
        public void WriteXml(System.Xml.XmlWriter writer)
        {
            foreach (ElaborazioneTrueInterval elab in this.Processings)
            {
                writer.WriteStartElement("Processing");
                // Z is rounded to three decimals, so 12.34567 is written as 12.346 and a round
                // trip can change it slightly.
                writer.WriteAttributeString("Z", Math.Round(elab.Z, 3).ToString(Constants.CultureUS));

                foreach (SismogrammaTrueInterval sismo in elab.Sismogrammi)
                {
                    writer.WriteStartElement("Seismogram");
                    writer.WriteAttributeString("Selection", sismo.Selection);
                    writer.WriteAttributeString("FileNumber", sismo.FileNumber.ToString());
                    writer.WriteAttributeString("DeltaS", sismo.DeltaS.ToString(Constants.CultureUS));
                    // DeltaT is omitted when null, and ReadXml then leaves it null.
                    if (sismo.DeltaT.HasValue)
                        writer.WriteAttributeString("DeltaT", sismo.DeltaT.Value.ToString(Constants.CultureUS));

                    writer.WriteStartElement("Filter");
                    // Filter values are formatted with the current culture, and ReadXml parses
                    // them without a provider, so it also uses the current culture.
                    writer.WriteAttributeString("Code", sismo.ElabParams.Filter.Code.ToString());
                    if (sismo.ElabParams.Filter.P1.HasValue)
                        writer.WriteAttributeString("P1", sismo.ElabParams.Filter.P1.Value.ToString());
                    if (sismo.ElabParams.Filter.P2.HasValue)
                        writer.WriteAttributeString("P2", sismo.ElabParams.Filter.P2.Value.ToString());
                    writer.WriteEndElement();

                    writer.WriteStartElement("Window");
                    writer.WriteAttributeString("Code", sismo.ElabParams.Window.Code.ToString());
                    // Multiplying by 0.001 undoes the factor applied in ReadXml: 250 in memory is
                    // written as 0.25.
                    if (sismo.ElabParams.Window.P1.HasValue)
                        writer.WriteAttributeString("P1", (sismo.ElabParams.Window.P1.Value * 0.001).ToString(Constants.CultureUS));
                    if (sismo.ElabParams.Window.P2.HasValue)
                        writer.WriteAttributeString("P2", (sismo.ElabParams.Window.P2.Value * 0.001).ToString(Constants.CultureUS));
                    writer.WriteEndElement();

                    writer.WriteStartElement("Rephase");
                    writer.WriteAttributeString("Code", sismo.ElabParams.Rephase.Code.ToString());
                    // With Code 3 the value is rounded to three decimals, so 1.23456 becomes
                    // 1.235. With any other code "0" is written, even though P1 has a value.
                    if (sismo.ElabParams.Rephase.P1.HasValue)
                        writer.WriteAttributeString("P1", sismo.ElabParams.Rephase.Code == 3 ? Math.Round(sismo.ElabParams.Rephase.P1.Value, 3).ToString(Constants.CultureUS) : "0");
                    writer.WriteEndElement();

                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
        }
    }

    /// <summary>
    /// One processing: a Z value and the seismograms read within its element.
    /// </summary>
    public class ElaborazioneTrueInterval
    {
        public Double Z { get; set; }

        public List<SismogrammaTrueInterval> Sismogrammi { get; set; }

        public ElaborazioneTrueInterval()
        {
            Sismogrammi = new List<SismogrammaTrueInterval>();
        }
    }

    /// <summary>
    /// The attributes of one Seismogram element, plus the filter, window and rephase settings kept
    /// in ElabParams.
    /// </summary>
    public class SismogrammaTrueInterval
    {
        public String Selection { get; set; }

        public Int32 FileNumber { get; set; }

        public Double DeltaS { get; set; }

        /// <summary>
        /// Nullable so an absent DeltaT attribute stays distinct from 0.
        /// </summary>
        public Double? DeltaT { get; set; }

        public SismoElabParameters ElabParams { get; set; }

        /// <summary>
        /// ElabParams is created up front so the Filter, Window and Rephase cases of ReadXml have
        /// an object to write into.
        /// </summary>
        public SismogrammaTrueInterval()
        {
            ElabParams = new SismoElabParameters();
        }
    }
}
