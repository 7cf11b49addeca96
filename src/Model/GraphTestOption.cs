/*
 * Saves and restores one test's report choices and page settings through XmlReader and XmlWriter.
 * ReadXml expects the reader on the start tag and leaves it on the matching end tag. The nullable
 * flags survive the round trip: an unset flag writes no attribute, and a missing attribute reads
 * back as null.
 */
using System.Collections.Generic;
using System.Xml;

namespace Sdmt.Model
{
    /// <summary>
    /// One test's report choices (null when never chosen) and the axis and zoom state of its graph pages. Written as a
    /// GraphTestOption element, the choices as attributes and each page in a PageOptions element
    /// of its own, where GraphPageOption.ReadXml stops.
    /// </summary>
    public class GraphTestOption
    {
        public string TestId { get; set; }
        public bool? SinglePlots { get; set; }
        public bool? Dissipation { get; set; }
        public bool? VsBest { get; set; }
        public bool? VsAll { get; set; }
        public bool? VpBest { get; set; }
        public bool? VpAll { get; set; }
        public bool? VsPi { get; set; }
        public bool? VpPi { get; set; }

        public List<GraphPageOption> PageOptions { get; set; } = new List<GraphPageOption>();

        /// <summary>
        /// Reads from the GraphTestOption start tag and stops on its end tag.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            TestId = reader.GetAttribute(nameof(TestId));
            SinglePlots = Flag(reader.GetAttribute(nameof(SinglePlots)));
            Dissipation = Flag(reader.GetAttribute(nameof(Dissipation)));
            VsBest = Flag(reader.GetAttribute(nameof(VsBest)));
            VsAll = Flag(reader.GetAttribute(nameof(VsAll)));
            VpBest = Flag(reader.GetAttribute(nameof(VpBest)));
            VpAll = Flag(reader.GetAttribute(nameof(VpAll)));
            VsPi = Flag(reader.GetAttribute(nameof(VsPi)));
            VpPi = Flag(reader.GetAttribute(nameof(VpPi)));
            // A self-closing element has no end tag, so reading on would walk into the next
            // sibling; only its attributes are read.
            if (reader.IsEmptyElement)
            {
                return;
            }
            // Steps past the start tag, so the loop begins on the first child node.
            reader.Read();
            // The reader is left on this element's end tag, for the caller to move past.
            while (!(reader.NodeType == XmlNodeType.EndElement && reader.Name == nameof(GraphTestOption)))
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name == nameof(GraphPageOption))
                {
                    var page = new GraphPageOption();
                    page.ReadXml(reader);
                    PageOptions.Add(page);
                }
                // Text, whitespace and any other element are stepped over one node at a time.
                reader.Read();
            }
        }

        /// <summary>
        /// Only the exact lowercase "true" reads as true: "True" or "1" read as false, and a
        /// missing attribute reads as null.
        /// </summary>
        private static bool? Flag(string value) => value == null ? (bool?)null : value == "true";

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(nameof(GraphTestOption));
            writer.WriteAttributeString(nameof(TestId), TestId);
            foreach (var (name, value) in new (string, bool?)[]
            {
                (nameof(SinglePlots), SinglePlots), (nameof(Dissipation), Dissipation), (nameof(VsBest), VsBest), (nameof(VsAll), VsAll),
                (nameof(VpBest), VpBest), (nameof(VpAll), VpAll), (nameof(VsPi), VsPi), (nameof(VpPi), VpPi),
            })
            {
                if (value.HasValue)
                {
                    // Lowercase literals match what Flag parses; bool.ToString would give "True",
                    // which Flag would read back as false.
                    writer.WriteAttributeString(name, value.Value ? "true" : "false");
                }
            }
            foreach (GraphPageOption page in PageOptions)
            {
                // Each page is written inside its own PageOptions element, and the page writes its
                // content within it.
                writer.WriteStartElement(nameof(PageOptions));
                page.WriteXml(writer);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
    }
}
