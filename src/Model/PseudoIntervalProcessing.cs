/*
 * Models pseudo-interval processing settings for XmlSerializer. Scalar settings are written as XML
 * attributes, while PIFilter and the list of Zdata are written as child elements. The processing
 * holds a sensor code, a time window, a sensor scale, one filter and a list of Zdata. Each Zdata
 * holds a sensor depth, hammer distance, time marker and status code, along with the SeismFile
 * entries recorded at that depth.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Sdmt.Model {
    public class PseudoIntervalProcessing {

        /// <summary>
        /// This field is private, so XmlSerializer neither writes nor reads it; it only keeps the
        /// source passed to the copy constructor.
        /// </summary>
        private PseudoIntervalProcessing pseudoIntervalProcessing;

        /// <summary>
        /// XmlSerializer needs this parameterless constructor to create instances.
        /// </summary>
        public PseudoIntervalProcessing() {}

        /// <summary>
        /// A null source leaves every property at its default value.
        /// </summary>
        public PseudoIntervalProcessing(PseudoIntervalProcessing pseudoIntervalProcessing) {

            this.pseudoIntervalProcessing = pseudoIntervalProcessing;
            if (pseudoIntervalProcessing != null) {
                Sensor = pseudoIntervalProcessing.Sensor;
                Tmin = pseudoIntervalProcessing.Tmin;
                Tmax = pseudoIntervalProcessing.Tmax;
                ScaleSensor = pseudoIntervalProcessing.ScaleSensor;
                // Only the reference is copied, so PIFilter and ListZData are shared with the
                // source, and edits through either object affect both.
                PIFilter = pseudoIntervalProcessing.PIFilter;
                ListZData = pseudoIntervalProcessing.ListZData;
            }

        }

        [XmlAttribute]
        public int Sensor { get; set; }
        [XmlAttribute]
        public double Tmin { get; set; }
        [XmlAttribute]
        public double Tmax { get; set; }
        [XmlAttribute]
        public double ScaleSensor { get; set; }
        // PIprocessing
        public PIFilter PIFilter { get; set; }
        public List<Zdata> ListZData { get; set; }
    }

    public class PIFilter {
        [XmlAttribute]
        public int FilterCode { get; set; }
        [XmlAttribute]
        public double CutFrequency { get; set; }
        [XmlAttribute]
        public bool Enabled { get; set; }
    }

    public class Zdata {
        [XmlAttribute]
        public double Zsensor { get; set; }
        [XmlAttribute]
        public double HammerDistance { get; set; }
        public List<SeismFile> SeismList { get; set; }
        [XmlAttribute]
        public double TimeMarker { get; set; }
        [XmlAttribute]
        public int Status { get; set; }

    }

    public class SeismFile {
        /// <summary>
        /// New entries can be selected by default but start unselected.
        /// </summary>
        public SeismFile() {
            Selectable = true;
        }

        [XmlAttribute]
        public int IdFile { get; set; }
        [XmlAttribute]
        public bool Select { get; set; } = false;
        [XmlAttribute]
        public bool Selectable { get; set; }
    }
}
