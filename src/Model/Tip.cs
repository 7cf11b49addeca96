/*
 * A tip name and its DeltaZ, both serialized as XML attributes.
 */
using System.Xml.Serialization;

namespace Sdmt.Model {
    public class Tip {
        [XmlAttribute]
        public string Name { get; set; }
        [XmlAttribute]
        public double DeltaZ { get; set; }
    }
}
