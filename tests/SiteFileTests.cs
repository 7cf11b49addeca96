/*
 * Checks DataServiceXML's site file and GraphPageOption's XML reading: a site header saved and
 * read back, a missing file, and a graph page parsed from indented XML.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using Sdmt.Model;
using Xunit;

namespace Sdmt.Tests
{
    public class SiteFileTests
    {
        [Fact]
        public void TheSiteHeader_IsSavedAndReadBack()
        {
            string folder = Path.Combine(Path.GetTempPath(), "sdmt-" + Guid.NewGuid());
            string file = Path.Combine(folder, "Cantiere", "Cantiere.sdmt");
            var site = new Site { Name = "Cantiere", Firm = "Ditta", Customer = "Comune", Job = "Lotto 2", Location = "Roma" };
            var data = new DataServiceXML();

            // The Cantiere subfolder is not created first, so an empty message here also means
            // SaveSite made the missing folders.
            Assert.Equal(string.Empty, data.SaveSite(site, file));
            Site read = data.LoadSite(file);

            Assert.Equal(new[] { "Cantiere", "Ditta", "Comune", "Lotto 2", "Roma" }, new[] { read.Name, read.Firm, read.Customer, read.Job, read.Location });
            Assert.Empty(read.Tests);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void AMissingSiteFile_GivesNoSite()
        {
            // A fresh Guid names a file that does not exist, for which LoadSite returns null.
            Assert.Null(new DataServiceXML().LoadSite(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".sdmt")));
        }

        [Fact]
        public void AGraphPage_IsReadFromIndentedXml()
        {
            string xml = "<PageOptions>\n  <GraphPageOption PageId=\"Tab 1\">\n    <BoxOptions>\n      <GraphBoxOption BoxId=\"Kd\" />\n    </BoxOptions>\n  </GraphPageOption>\n</PageOptions>";
            var reader = XmlReader.Create(new StringReader(xml));
            // ReadXml gets a reader already on the GraphPageOption element, with whitespace nodes
            // between its children.
            reader.ReadToDescendant("GraphPageOption");
            var page = new GraphPageOption();

            // Wait returns false if ReadXml has not returned within five seconds, so a read that
            // never ends fails instead of hanging the run.
            Assert.True(Task.Run(() => page.ReadXml(reader)).Wait(TimeSpan.FromSeconds(5)));
            Assert.Equal("Tab 1", page.PageId);
            Assert.Equal("Kd", page.BoxOptions.Single().BoxId);
        }
    }
}
