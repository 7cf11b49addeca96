/*
 * Keeps a per-user list of chart tabs, and each tab holds chart boxes with a code, a title, a
 * parameter label and a visibility flag. The Tab constructor loads that list from tabs.json in an
 * Sdmt folder under the user's application data folder, or builds seven default tabs when the file
 * is absent. Callers then show or hide tabs and boxes by code, look up a box code by its title, or
 * fetch the codes of a tab's visible boxes as one dot-joined string. TabModel and BoxModel are the
 * plain shapes that Newtonsoft.Json reads the file into.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Sdmt.View.Charts
{
    /// <summary>
    /// The constructor and methods here never set Tab's own Title, Code and IsVisible; the Tabs
    /// list holds the data that every method reads.
    /// </summary>
    public class Tab
    {
        public string Title { get; set; }
        public string Code { get; set; }
        public bool IsVisible { get; set; }
        public List<BoxModel> Boxes { get; set; }

        /// <summary>
        /// The constructor fills this on both paths. Every lookup below takes the first entry whose
        /// Code matches, so each tab code should appear only once.
        /// </summary>
        public List<TabModel> Tabs { get; set; }

        /// <summary>
        /// This is the per-user application data folder, and the file sits in its Sdmt subfolder.
        /// </summary>
        private string Folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        private string FileName = "tabs.json";

        public Tab()
        {
            string jsonFilePath = System.IO.Path.Combine(Folder, "Sdmt", this.FileName);
            // A file that exists replaces the defaults entirely, so any tab or box missing from it
            // is not filled in from CreateDefault.
            if (File.Exists(jsonFilePath))
            {
                string jsonContent = File.ReadAllText(jsonFilePath);
                this.Tabs = JsonConvert.DeserializeObject<List<TabModel>>(jsonContent);
            }
            else
            {
                CreateDefault();
            }
        }

        /// <summary>
        /// Builds seven visible tabs, tab1 to tab7, and sets Boxes to an empty list. Box codes are
        /// numbered across all tabs, not per tab, so a box code alone names one box. Titles do
        /// repeat: Material&lt;break&gt;Index is box 3 in tab2 and box 7 in tab3.
        /// </summary>
        private void CreateDefault()
        {
            this.Tabs = new List<TabModel>();
            this.Boxes = new List<BoxModel>();

            var tab1 = new TabModel()
            {
                Title = "DMT Reading Input",
                Code = "tab1",
                IsVisible = true,
                Boxes = new List<BoxModel>()
                {
                    new BoxModel () { Title = "Corrected<break>Readings", Code = "0", Param = "P<sub>0</sub>P<sub>1</sub>[kPa]", IsVisible = true },
                    new BoxModel () { Title = "Corrected C<break>Reading", Code = "1", Param = "P<sub>2</sub>[kPa]", IsVisible = true },
                    new BoxModel () { Title = "Bulk<break>Unit Weight", Code = "2", Param = "ɣ [kN/m³]", IsVisible = true }
                }
            };
            this.Tabs.Add(tab1);

            var tab2 = new TabModel()
            {
                Title = "DMT Intermediate Parameters",
                Code = "tab2",
                IsVisible = true,
                Boxes = new List<BoxModel>()
                {
                    new BoxModel () { Title = "Material<break>Index", Code = "3", Param = "I<sub>D<sub>", IsVisible = true },
                    new BoxModel () { Title = "Horizontal<break>Stress Index", Code = "4", Param = "K<sub>D<sub>", IsVisible = true },
                    new BoxModel () { Title = "Dilatometer<break>Modulus", Code = "5", Param = "E<sub>D</sub>[MPa]", IsVisible = true },
                    new BoxModel () { Title = "Pore Pressure<break>Index", Code = "6", Param = "U<sub>D</sub>", IsVisible = true },
                }
            };
            this.Tabs.Add(tab2);

            var tab3 = new TabModel()
            {
                Title = "SDMT Main Results",
                Code = "tab3",
                IsVisible = true,
                Boxes = new List<BoxModel>()
                {
                    new BoxModel () { Title = "Material<break>Index", Code = "7", Param = "I<sub>D</sub>", IsVisible = true },
                    new BoxModel () { Title = "SBT<sub>DMT</sub><break>Profile", Code = "8", Param = "I<sub>D</sub>", IsVisible = true },
                    new BoxModel () { Title = "Constrained<break>Modulus", Code = "9", Param = "M [MPa]", IsVisible = true },
                    new BoxModel () { Title = "Undrained<break>Shear Strength", Code = "10", Param = "Su [kPa]", IsVisible = true },
                    new BoxModel () { Title = "Friction<break>Angle", Code = "11", Param = "φ [deg]", IsVisible = true },
                    new BoxModel () { Title = "Horizontal<break>Stress Index", Code = "12", Param = "K<sub>D</sub>", IsVisible = true },
                    new BoxModel () { Title = "Shear Wave<break>Velocity", Code = "13", Param = "Vs [m/s]", IsVisible = true },
                }
            };
            this.Tabs.Add(tab3);

            var tab4 = new TabModel()
            {
                Title = "Stress History",
                Code = "tab4",
                IsVisible = true,
                Boxes = new List<BoxModel>()
                {
                    new BoxModel () { Title = "Overconsolidation<break>Ratio", Code = "14", Param = "OCR", IsVisible = true },
                    new BoxModel () { Title = "Earth Pressure<break>Coefficient", Code = "15", Param = "K<sub>0</sub>", IsVisible = true },
                    new BoxModel () { Title = "Horizontal<break>Effective Stress", Code = "16", Param = "σ'<sub>h</sub> [kPa]", IsVisible = true }
                }
            };
            this.Tabs.Add(tab4);

            var tab5 = new TabModel()
            {
                Title = "SBT DMT",
                Code = "tab5",
                IsVisible = true,
                Boxes = new List<BoxModel>()
                {
                    new BoxModel () { Title = "SBT<sub>DMT</sub><break>Profile", Code = "17", Param = "I<sub>D</sub>", IsVisible = true },
                    new BoxModel () { Title = "SBT<sub>DMT</sub><break>Chart", Code = "18", Param = "I<sub>D</sub>", IsVisible = true },
                } 
            };
            this.Tabs.Add(tab5);

            var tab6 = new TabModel()
            {
                Title = "S-wave",
                Code = "tab6",
                IsVisible = true,
                Boxes = new List<BoxModel>()
                {
                   new BoxModel () { Title = "Shear Wave<break>Velocity", Code = "19", Param = "Vs [m/s]", IsVisible = true },
                   new BoxModel () { Title = "Soil<break>Density", Code = "20", Param = "ρ [kg/m³]", IsVisible = true },
                   new BoxModel () { Title = "Maximum<break>Shear Modulus", Code = "21", Param = "G<sub>0</sub> [MPa]", IsVisible = true},
                }
            };
            this.Tabs.Add(tab6);

            var tab7 = new TabModel()
            {
                Title = "P-wave",
                Code = "tab7",
                IsVisible = true,
                Boxes = new List<BoxModel>()
                {
                    new BoxModel () { Title = "Compression Wave<break>Velocity", Code = "23", Param = "Vp [m/s]", IsVisible = true }, 
                }
            };
            this.Tabs.Add(tab7);
            // Save runs once, after all seven tabs have been added.
            Save();
        }

        private void Save()
        {

        }

        /// <summary>
        /// Sets the flag on the first tab whose Code equals code. An unknown code changes nothing
        /// and skips Save.
        /// </summary>
        public void ChangeVisibility(string code, bool isVisible)
        {
            var tab = this.Tabs.Where(x => x.Code == code).FirstOrDefault();
            if (tab != null)
            {
                tab.IsVisible = isVisible;
                Save();
            }
        }

        /// <summary>
        /// Finds the tab first and then searches only that tab's boxes for boxCode. If either
        /// search fails, nothing changes and Save is not called. The found tab's Boxes must be
        /// non-null, or Where throws.
        /// </summary>
        public void ChangeVisibility(string tabCode, string boxCode, bool isVisible)
        {
            var tab = this.Tabs.Where(x => x.Code == tabCode).FirstOrDefault();
            if (tab != null)
            {
                var box = tab.Boxes.Where(x => x.Code == boxCode).FirstOrDefault();
                if(box != null)
                {
                    box.IsVisible = isVisible;
                    Save();
                }
            }
        }

        /// <summary>
        /// Compares against the full stored title, including its &lt;break&gt; marker, and searches
        /// one tab only. For example, ("tab3", "Material&lt;break&gt;Index") gives "7", while the
        /// same title under tab2 gives "3". An unknown tab or title gives an empty string.
        /// </summary>
        public string GetBoxCode(string tabCode, string boxTitle)
        {
            var result = string.Empty;

            var tab = this.Tabs.Where(x => x.Code == tabCode).FirstOrDefault();
            if (tab != null)
            {
                var box = tab.Boxes.Where(x => x.Title == boxTitle).FirstOrDefault();
                if (box != null)
                {
                   return box.Code;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the codes of the visible boxes in list order, joined with dots. With every tab3
        /// box visible the result is "7.8.9.10.11.12.13", and hiding box 9 gives "7.8.10.11.12.13".
        /// An unknown tab and a tab with no visible boxes both give an empty string, so a caller
        /// cannot tell them apart.
        /// </summary>
        public string GetVisibleBoxes(string tabCode)
        {
            var result = string.Empty;

            var tab = this.Tabs.Where(x => x.Code == tabCode).FirstOrDefault();
            if (tab != null)
            {
                List<string> codes = new List<string>();
                foreach(var box in tab.Boxes)
                {
                    if(box.IsVisible == true)
                    {
                        codes.Add(box.Code);
                    }
                }

                return string.Join(".", codes);
            }

            return result;
        }
    }

    /// <summary>
    /// Holds one tab entry from tabs.json. The parameterless constructor lets Newtonsoft.Json
    /// create the object and then set its properties.
    /// </summary>
    public class TabModel
    {
        public string Title { get; set; }
        public string Code { get; set; }
        public bool IsVisible { get; set; }
        public List<BoxModel> Boxes { get; set; }

        public TabModel()
        {

        }
    }

    /// <summary>
    /// Holds one chart box. Title and Param keep markup text such as &lt;break&gt; and &lt;sub&gt;
    /// exactly as given, and GetBoxCode must be passed that text.
    /// </summary>
    public class BoxModel
    {
        public string Title { get; set; }
        public string Code { get; set; }
        public string Param { get; set; }
        public bool IsVisible { get; set; }

        public BoxModel()
        {

        }
    }
}
