using System.Xml.Serialization;

namespace Sdmt.Model
{
    /// <summary>
    /// Classe per la memorizzazione delle coordinate GPS
    /// </summary>
    public class Gps
    {
        /// <summary>
        /// Latitudine
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public double? Latitude { get; set; }

        /// <summary>
        /// Longitudine
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public double? Longitude { get; set; }

        // Costruttore vuoto
        public Gps() { }

        // Costruttore con variabili
        public Gps(double? latitude, double? longitude)
        {
            // Either coordinate may stay null; the XML writer emits only the attributes that have
            // a value.
            this.Latitude = latitude;
            this.Longitude = longitude;
        }

        public override string ToString()
        {
            // A null coordinate formats as an empty string, so a position with no latitude prints
            // as ", 12.5".
            return string.Format("{0}, {1}", Latitude, Longitude);
        }
    }   // End class Gps
}        // End namespace Sdmt.Model
