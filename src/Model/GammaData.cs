using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace Sdmt.Model
{
    /// <summary>
    /// GammaData
    /// </summary>
    public class GammaData
    {
        /// <summary>
        /// Lista di dati Gamma
        /// </summary>
        [XmlElement(ElementName = "Data")]
        public ObservableCollection<GammaItem> GammaList { get; set; }

        /// <summary>
        /// Unit label written as the Z attribute of the Gamma element.
        /// </summary>
        [XmlAttribute] public string Z = "m";

        /// <summary>
        /// Unit label for unit weight; a field, not a property, but XmlAttribute still applies.
        /// </summary>
        [XmlAttribute] public string Gamma = "kN/m3";

        public GammaData()
        {
            this.GammaList = new ObservableCollection<GammaItem>();
        }

        /// <summary>
        /// Items are copied one by one, so the destination holds its own GammaItem objects; a null
        /// on either side does nothing.
        /// </summary>
        public static void Copy(GammaData source, GammaData dest)
        {
            if (source != null && dest != null)
            {
                // The destination list is emptied first, so copying always replaces the profile.
                dest.GammaList.Clear();
                foreach (GammaItem gt in source.GammaList)
                {
                    dest.GammaList.Add(new GammaItem()
                    {
                        Depth = gt.Depth,
                        Gamma = gt.Gamma
                    });
                }
            } 
        }
    }   // End class GammaData

    /// <summary>
    /// Dati Gamma
    /// </summary>
    public class GammaItem
    {
        /// <summary>
        /// Profondità
        /// </summary>
        [XmlAttribute("Z")]
        public double Depth { get; set; }

        /// <summary>
        /// Gamma
        /// </summary>
        [XmlAttribute("Gamma")]
        public double Gamma { get; set; }
    }   // End class GammaItem
}        // End namespace Sdmt.Model
