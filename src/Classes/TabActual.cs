/*
 * Holds a JSON version number, a modified flag and a list of configurations.
 */
using System.Collections.Generic;

namespace Sdmt.Classes
{
    public class TabActual
    {
        public int JsonVersion { get; set; }
        public bool IsModified { get; set; }
        public List<Configuration> Configurations { get; set; }
    }
}
