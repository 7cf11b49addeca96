/*
 * Maps an XML Coordinate element. Type and map are read as attributes, and Lat and Long as child
 * elements, all kept as strings.
 */
using System.Xml.Serialization;

namespace Sdmt.Classes
{
    [XmlRoot("Coordinate")]
    public class Coordinate
    {
        [XmlAttribute("Type")]
        public string Type { get; set; }

        [XmlAttribute("map")]
        public string Map { get; set; }

        [XmlElement("Lat")]
        public string Latitude { get; set; }

        [XmlElement("Long")]
        public string Longitude { get; set; }
    }
}
