using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Sdmt.Model
{
    /// <summary>
    /// Classe per la gestione del sito in formato XML
    /// </summary>
    [XmlRoot(ElementName = "Site")]
    public class SiteXML
    {
        public string Name { get; set; }
        public string Firm { get; set; }
        public string Customer { get; set; }
        public string Job { get; set; }
        public string Location { get; set; }

        /// <summary>
        /// Lista di prove di un sito
        /// </summary>
        [XmlArrayItem(ElementName = "Test")]
        public List<TestXML> Tests { get; set; }

        public SiteXML()
        {
            this.Tests = new List<TestXML>();
        }

        /// <summary>
        /// Only the folder name of each test is kept; everything else is stored per test through
        /// Test.WriteXml.
        /// </summary>
        public SiteXML(Site site)
        {
            this.Name = site.Name;
            this.Firm = site.Firm;
            this.Customer = site.Customer;
            this.Job = site.Job;
            this.Location = site.Location;
            this.Tests = new List<TestXML>();

            // Tests are written in ascending Order, so the saved list keeps the on-screen
            // sequence, not the collection sequence.
            foreach (Test test in site.Tests.OrderBy(x => x.Order))
            {
                this.Tests.Add(
                    new TestXML()
                    {
                        FolderName = test.FolderName
                    }
                    );
            }
        }   // End constructor SiteXML
    }   // End class SiteXML
}        // End namespace Sdmt.Model
