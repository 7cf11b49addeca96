/*
 * Plain carriers of device version numbers, with no logic or notifications. The first class holds
 * four version numbers and three zero values as ordinary properties, which an XML serializer
 * writes as child elements. The second holds four version numbers marked as XML attributes, so
 * they are written on the element itself.
 */
namespace Sdmt.Model
{
    using System.Xml.Serialization;

    public class DeviceConfiguration
    {
        public int UpHwVersion { get; set; }
        public int UpSwVersion { get; set; }
        public int DownHwVersion { get; set; }
        public int DownSwVersion { get; set; }

        public int ZeroIX { get; set; }
        public int ZeroIY { get; set; }
        public int ZeroIZ { get; set; }
    }

    public class DeviceVersion
    {
        private int _controlunithw;
        private int _controlunitfw;
        private int _probehw;
        private int _probeFw;

        [XmlAttribute]
        public int ControlUnitHW
        {
            get { return _controlunithw; }
            set { _controlunithw = value; }
        }

        [XmlAttribute]
        public int ControlUnitFW
        {
            get { return _controlunitfw; }
            set { _controlunitfw = value; }
        }

        [XmlAttribute]
        public int ProbeHW
        {
            get { return _probehw; }
            set { _probehw = value; }
        }

        [XmlAttribute]
        public int ProbeFW
        {
            get { return _probeFw; }
            set { _probeFw = value; }
        }
    }
}
