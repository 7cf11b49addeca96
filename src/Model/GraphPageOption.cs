/*
 * Stores a chart page's view settings, keyed by PageId: vertical zoom ranges, vertical axis limits
 * and the defaults for those limits, each in a plain and an Abs variant, plus a list of per-box
 * options. It implements IXmlSerializable to control the XML by hand. WriteXml emits one
 * GraphPageOption element whose attributes appear only for values that are set, followed by an
 * optional BoxOptions element holding each GraphBoxOption. ReadXml walks the nodes back, parsing
 * those attributes and handing each GraphBoxOption element to a new GraphBoxOption. Numbers are
 * written and parsed with Constants.CultureUS, so the text does not depend on the machine's
 * culture.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Sdmt.Model
{
    public class GraphPageOption : IXmlSerializable
    {
        public string PageId { get; set; }

        public double? VerticalZoomRangeStart { get; set; }

        public double? VerticalZoomRangeEnd { get; set; }

        public double? VAxisMin { get; set; }

        public double? VAxisMax { get; set; }

        public double? VerticalZoomAbsRangeStart { get; set; }

        public double? VerticalZoomAbsRangeEnd { get; set; }

        public double? VAxisAbsMin { get; set; }

        public double? VAxisAbsMax { get; set; }

        /// <summary>
        /// The four Default limits have internal setters; in this class only ReadXml sets them.
        /// </summary>
        public double? VAxisMinDefault { get; internal set; }

        public double? VAxisMaxDefault { get; internal set; }

        public double? VAxisAbsMinDefault { get; internal set; }

        public double? VAxisAbsMaxDefault { get; internal set; }

        public List<GraphBoxOption> BoxOptions { get; set; }

        /// <summary>
        /// The parameterless constructor lets XmlSerializer create the object before calling
        /// ReadXml; both constructors create BoxOptions so ReadXml can add to it and WriteXml can
        /// read its Count.
        /// </summary>
        public GraphPageOption()
        {
            BoxOptions = new List<GraphBoxOption>();
        }

        public GraphPageOption(string id)
        {
            PageId = id;
            BoxOptions = new List<GraphBoxOption>();
        }

        /// <summary>
        /// No schema is supplied; the XML shape is set only by ReadXml and WriteXml.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads node by node until an end tag named BoxOptions or PageOptions, and leaves the
        /// reader on that end tag without consuming it; elements with other names are passed over.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            while (!(reader.NodeType == XmlNodeType.EndElement && (reader.Name == "BoxOptions" || reader.Name == "PageOptions")))
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        case "GraphPageOption":
                            // A missing PageId attribute leaves PageId null, since GetAttribute
                            // returns null for it.
                            PageId = reader.GetAttribute("PageId");
                            // Attributes are looked up by name, so their order in the element does
                            // not matter.
                            var verticalZoomRangeStart = reader.GetAttribute("VerticalZoomRangeStart");
                            // A missing or empty attribute leaves the property as it was, null for
                            // a new object; text that is not a number in the Constants.CultureUS
                            // format makes double.Parse throw.
                            if (!string.IsNullOrEmpty(verticalZoomRangeStart))
                            {
                                VerticalZoomRangeStart = double.Parse(verticalZoomRangeStart, Constants.CultureUS);
                            }
                            var verticalZoomRangeEnd = reader.GetAttribute("VerticalZoomRangeEnd");
                            if (!string.IsNullOrEmpty(verticalZoomRangeEnd))
                            {
                                VerticalZoomRangeEnd = double.Parse(verticalZoomRangeEnd, Constants.CultureUS);
                            }
                            var vAxisMin = reader.GetAttribute("VAxisMin");
                            if (!string.IsNullOrEmpty(vAxisMin))
                            {
                                VAxisMin = double.Parse(vAxisMin, Constants.CultureUS);
                            }
                            var vAxisMax = reader.GetAttribute("VAxisMax");
                            if (!string.IsNullOrEmpty(vAxisMax))
                            {
                                VAxisMax = double.Parse(vAxisMax, Constants.CultureUS);
                            }

                            var vAxisMinDefault = reader.GetAttribute("VAxisMinDefault");
                            if (!string.IsNullOrEmpty(vAxisMinDefault))
                            {
                                VAxisMinDefault = double.Parse(vAxisMinDefault, Constants.CultureUS);
                            }

                            var vAxisMaxDefault = reader.GetAttribute("VAxisMaxDefault");
                            if (!string.IsNullOrEmpty(vAxisMaxDefault))
                            {
                                VAxisMaxDefault = double.Parse(vAxisMaxDefault, Constants.CultureUS);
                            }

                            var vAxisAbsMaxDefault = reader.GetAttribute("VAxisAbsMaxDefault");
                            if (!string.IsNullOrEmpty(vAxisAbsMaxDefault))
                            {
                                VAxisAbsMaxDefault = double.Parse(vAxisAbsMaxDefault, Constants.CultureUS);
                            }

                            var vAxisAbsMinDefault = reader.GetAttribute("VAxisAbsMinDefault");
                            if (!string.IsNullOrEmpty(vAxisAbsMinDefault))
                            {
                                VAxisAbsMinDefault = double.Parse(vAxisAbsMinDefault, Constants.CultureUS);
                            }

                            var verticalZoomAbsRangeStart = reader.GetAttribute("VerticalZoomAbsRangeStart");
                            if (!string.IsNullOrEmpty(verticalZoomAbsRangeStart))
                            {
                                VerticalZoomAbsRangeStart = double.Parse(verticalZoomAbsRangeStart, Constants.CultureUS);
                            }
                            var verticalZoomAbsRangeEnd = reader.GetAttribute("VerticalZoomAbsRangeEnd");
                            if (!string.IsNullOrEmpty(verticalZoomAbsRangeEnd))
                            {
                                VerticalZoomAbsRangeEnd = double.Parse(verticalZoomAbsRangeEnd, Constants.CultureUS);
                            }
                            var vAxisAbsMin = reader.GetAttribute("VAxisAbsMin");
                            if (!string.IsNullOrEmpty(vAxisAbsMin))
                            {
                                VAxisAbsMin = double.Parse(vAxisAbsMin, Constants.CultureUS);
                            }
                            var vAxisAbsMax = reader.GetAttribute("VAxisAbsMax");
                            if (!string.IsNullOrEmpty(vAxisAbsMax))
                            {
                                VAxisAbsMax = double.Parse(vAxisAbsMax, Constants.CultureUS);
                            }
                            break;
                        // Each GraphBoxOption element becomes a new entry appended in document
                        // order; its own ReadXml starts from the current node, and the loop then
                        // moves the reader on by one more node.
                        case "GraphBoxOption":
                            var boxOption = new GraphBoxOption();
                            boxOption.ReadXml(reader);
                            BoxOptions.Add(boxOption);
                            break;
                    }
                }
                // Every node is stepped past, so whitespace and other end tags don't stop the read.
                reader.Read();
            }
        }

        /// <summary>
        /// Opens and closes its own GraphPageOption element, the element name ReadXml looks for.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("GraphPageOption");
            // PageId is always written; the nullable values below appear only when set, so a value
            // that is null on write stays null when read into a new object.
            writer.WriteAttributeString("PageId", PageId);
            if (VerticalZoomRangeStart.HasValue)
            {
                // The f5 format keeps five decimals, so 0.123456789 is stored as 0.12346 and read
                // back rounded.
                writer.WriteAttributeString("VerticalZoomRangeStart", string.Format(Constants.CultureUS, "{0:f5}", VerticalZoomRangeStart.Value));
            }
            if (VerticalZoomRangeEnd.HasValue)
            {
                writer.WriteAttributeString("VerticalZoomRangeEnd", string.Format(Constants.CultureUS, "{0:f5}", VerticalZoomRangeEnd.Value));
            }
            if (VAxisMin.HasValue)
            {
                writer.WriteAttributeString("VAxisMin", string.Format(Constants.CultureUS, "{0:f5}", VAxisMin.Value));
            }
            if (VAxisMax.HasValue)
            {
                writer.WriteAttributeString("VAxisMax", string.Format(Constants.CultureUS, "{0:f5}", VAxisMax.Value));
            }
            if (VAxisMinDefault.HasValue)
            {
                writer.WriteAttributeString("VAxisMinDefault", string.Format(Constants.CultureUS, "{0:f5}", VAxisMinDefault.Value));
            }
            if (VAxisMaxDefault.HasValue)
            {
                writer.WriteAttributeString("VAxisMaxDefault", string.Format(Constants.CultureUS, "{0:f5}", VAxisMaxDefault.Value));
            }

            if (VAxisAbsMaxDefault.HasValue)
            {
                writer.WriteAttributeString("VAxisAbsMaxDefault", string.Format(Constants.CultureUS, "{0:f5}", VAxisAbsMaxDefault.Value));
            }
            if (VAxisAbsMinDefault.HasValue)
            {
                writer.WriteAttributeString("VAxisAbsMinDefault", string.Format(Constants.CultureUS, "{0:f5}", VAxisAbsMinDefault.Value));
            }

            if (VerticalZoomAbsRangeStart.HasValue)
            {
                writer.WriteAttributeString("VerticalZoomAbsRangeStart", string.Format(Constants.CultureUS, "{0:f5}", VerticalZoomAbsRangeStart.Value));
            }
            if (VerticalZoomAbsRangeEnd.HasValue)
            {
                writer.WriteAttributeString("VerticalZoomAbsRangeEnd", string.Format(Constants.CultureUS, "{0:f5}", VerticalZoomAbsRangeEnd.Value));
            }
            if (VAxisAbsMin.HasValue)
            {
                writer.WriteAttributeString("VAxisAbsMin", string.Format(Constants.CultureUS, "{0:f5}", VAxisAbsMin.Value));
            }
            if (VAxisAbsMax.HasValue)
            {
                writer.WriteAttributeString("VAxisAbsMax", string.Format(Constants.CultureUS, "{0:f5}", VAxisAbsMax.Value));
            }

            // The BoxOptions wrapper is written only when at least one box option exists; ReadXml
            // stops at its end tag or, when it is absent, at an end tag named PageOptions.
            if (BoxOptions.Count > 0)
            {
                writer.WriteStartElement("BoxOptions");
                foreach (var item in BoxOptions)
                {
                    item.WriteXml(writer);
                }
                writer.WriteEndElement();
            }

            // Closes the GraphPageOption element opened at the start, after any BoxOptions child.
            writer.WriteEndElement();
        }
    }
}
