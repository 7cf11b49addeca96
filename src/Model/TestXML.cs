using System.Xml.Serialization;

namespace Sdmt.Model
{
    /// <summary>
    /// Classe per la gestione della prova in formato XML
    /// </summary>
    public class TestXML
    {
        /// <summary>
        /// Stored as the Folder attribute of each Test entry in the site file.
        /// </summary>
        [XmlAttribute("Folder")]
        public string FolderName { get; set; }
    }   // End class TestXML
}        // End namespace Sdmt.Model
