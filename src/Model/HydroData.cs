using System.Collections.Generic;
using System.Xml.Serialization;

namespace Sdmt.Model
{
    /// <summary>
    /// HydroData
    /// </summary>
    public class HydroData
    {
        /// <summary>
        /// Lista di dati U
        /// </summary>
        [XmlElement(ElementName = "Data")]
        public List<HydroItem> HydroList { get; set; }

        /// <summary>
        /// Unit label for depth in the U element.
        /// </summary>
        [XmlAttribute]
        public string Z = "m";

        /// <summary>
        /// Unit label for pore pressure in the U element.
        /// </summary>
        [XmlAttribute]
        public string U = "kPa";

        public HydroData()
        {
            this.HydroList = new List<HydroItem>();
        }

        /// <summary>
        /// Same rules as GammaData.Copy: null on either side does nothing, and the destination is
        /// replaced with fresh items.
        /// </summary>
        public static void Copy(HydroData source, HydroData dest)
        {
            if (source != null && dest != null)
            {
                dest.HydroList.Clear();
                foreach (HydroItem ht in source.HydroList)
                {
                    dest.HydroList.Add(new HydroItem()
                    {
                        Depth = ht.Depth,
                        Pressure = ht.Pressure
                    });
                }
            }
        }
    }   // End class HydroData

    /// <summary>
    /// Dati U
    /// </summary>
    public class HydroItem
    {
        /// <summary>
        /// Profondità
        /// </summary>
        [XmlAttribute("Z")]
        public double Depth { get; set; }

        /// <summary>
        /// Pressione neutra
        /// </summary>
        [XmlAttribute("U")]
        public double Pressure { get; set; }
    }   // End class HydroItem
}        // End namespace Sdmt.Model
