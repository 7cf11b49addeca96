/*
 * Exposes a JSON version number and a configuration list publicly, while three path and JSON
 * strings are visible only inside the class.
 */
using System.Collections.Generic;

namespace Sdmt.Classes
{
    public class CustomTabs
    {
        public int JsonVersion { get; set; }
        public List<Configuration> Configurations { get; set; }
        private string ApplicationPath { get; set; }
        private string JsonDefault { get; set; }
        private string JsonActual { get; set; }
    }
}
