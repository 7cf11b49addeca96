using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace Sdmt.Model
{
    /// <summary>
    /// Classe utilizzata per la memorizzazione della calibrazione del dilatometro.
    /// </summary>
    [XmlRoot]
    public class CalibrazioneDmt
    {
        /// <summary>
        /// Each calibration is written as an Item element inside a Calibrazioni element. Renaming
        /// either breaks reading files that were already saved.
        /// </summary>
        [XmlArray("Calibrazioni")]
        [XmlArrayItem("Item")]
        public List<CalibrazioneDmtItem> Calibrazioni { get; set; }

        /// <summary>
        /// The constructor creates the list, so it is never null, even when the XML has no
        /// Calibrazioni element. In that case loading leaves it empty.
        /// </summary>
        public CalibrazioneDmt()
        {
            Calibrazioni = new List<CalibrazioneDmtItem>();
        }
    }

    /// <summary>
    /// classe singolo elemento calibrazione dmt
    /// </summary>
    public class CalibrazioneDmtItem
    {
        /// <summary>
        /// Data dell'ultima modifica alla calibrazione
        /// </summary>
        [XmlAttribute]
        public DateTime Date { get; set; }

        /// <summary>
        /// Delta A
        /// </summary>
        [XmlIgnore]
        public double DeltaA { get; set; }

        /// <summary>
        /// Delta A (per il salvataggio su XML)
        /// </summary>
        [XmlAttribute("DeltaA")]
        public double XmlDeltaA
        {
            get
            {
                // Only the saved value is rounded, to three decimals with Math.Round's default
                // to-even mode; for example 0.12345 is written as 0.123. The in-memory DeltaA
                // keeps full precision until the file is loaded again.
                return Math.Round(DeltaA, 3);
            }
            set
            {
                // On load, the rounded value from the file becomes DeltaA.
                this.DeltaA = value;
            }
        }

        /// <summary>
        /// Delta B
        /// </summary>
        [XmlIgnore]
        public double DeltaB { get; set; }

        /// <summary>
        /// Delta B (per il salvataggio su XML)
        /// </summary>
        [XmlAttribute("DeltaB")]
        public double XmlDeltaB
        {
            get
            {
                // Same rule as DeltaA: for example 1.23456 is saved as 1.235, and the full value
                // is kept only in memory.
                return Math.Round(DeltaB, 3);
            }
            set
            {
                this.DeltaB = value;
            }
        }

        /// <summary>
        /// Commento della calibrazione
        /// </summary>
        [XmlAttribute]
        public string Comment { get; set; }
    }
}
