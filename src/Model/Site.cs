using GalaSoft.MvvmLight;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Sdmt.Model
{
    /// <summary>
    /// Classe per la gestione del sito in esame
    /// </summary>
    public class Site
        : ObservableObject
    {
        /// <summary>
        /// Name of the site
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Firm, Customer, Job and Location are copied one by one to and from SiteXML; a new field
        /// must be added in both constructors.
        /// </summary>
        public string Firm { get; set; }
        public string Customer { get; set; }
        public string Job { get; set; }
        public string Location { get; set; }

        /// <summary>
        /// Indica la presenza di almeno una prova nel sito
        /// </summary>
        public bool HasTest
        {
            // Tests must be non-null; the constructor taking SiteXML stores the given collection
            // as is.
            get { return this.Tests.Count > 0; }
        }

        /// <summary>
        /// Indica la presenza di più prove nel sito
        /// </summary>
        public bool HasMultipleTests
        {
            get { return (this.Tests.Count > 1); }
        } 

        /// <summary>
        /// Calculate the next progressive test id, read from folder names in the format Prefix_N
        /// </summary>
        /// <returns>The next free id</returns>
        public int NextVertId()
        {
            // Starts at 1 so a site with no tests, or with no parsable folder names, gets id 1.
            int idTest = 1;
            int currentIdValue;

            // Ordering is by string, so it does not decide the result; the loop keeps the maximum.
            // Folders "T_2", "T_10" give 11. A null FolderName throws here.
            foreach (string s in this.Tests.Select(x => x.FolderName).OrderBy(x => x).ToList())
            {
                string[] folder = s.Split('_');
                if (folder.Length >= 2)
                {
                    // Only the second underscore-separated part is read; "T_3_b" counts as 3, "T"
                    // or "T_x" are ignored.
                    if (Int32.TryParse(folder[1], out currentIdValue))
                    {
                        if (currentIdValue >= idTest)
                        {
                            idTest = currentIdValue + 1;
                        }
                    }
                }
            }

            return idTest;
        }

        /// <summary>
        /// Lista di prove di un sito
        /// </summary>
        public ObservableCollection<Test> Tests { get; set; }

        /// <summary>
        /// Rebuilt on every read; changes to Tests are not announced for this property.
        /// </summary>
        public List<string> TestNames { get { return this.Tests.Select(x => x.Name).ToList(); } }       // Elenco dei nomi di tutte le prove del sito

        public Site()
        {
            this.Tests = new ObservableCollection<Test>();
        }

        /// <summary>
        /// The tests collection is built by the caller; SiteXML keeps only folder names, so the
        /// test details are not read from siteXML.
        /// </summary>
        public Site(SiteXML siteXML, ObservableCollection<Test> tests)
        {
            this.Name = siteXML.Name;
            this.Firm = siteXML.Firm;
            this.Customer = siteXML.Customer;
            this.Job = siteXML.Job;
            this.Location = siteXML.Location;
            this.Tests = tests;
        }   // End constructor Site
    }   // End class Site
}        // End namespace Sdmt.Model
