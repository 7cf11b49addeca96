/*
 * Defines three nested levels: a Configuration names a list of Tab entries, and each Tab has an
 * id, a title and a list of Plot entries, each holding one parameter string.
 */
using System.Collections.Generic;

namespace Sdmt.Classes
{
    public class Configuration
    {
        public string ConfName { get; set; }
        public List<Tab> TabList { get; set; }
    }

    public class Tab
    {
        public int TabId { get; set; }
        public string TabTitle { get; set; }
        public List<Plot> Plots { get; set; }
    }

    public class Plot
    {
        public string PlotParam { get; set; }
    }
}
