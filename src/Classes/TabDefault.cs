/*
 * Holds a JSON version number and a list of configurations.
 */
using System.Collections.Generic;

namespace Sdmt.Classes
{
    public class TabDefault
    {
        public int JsonVersion { get; set; }
        public List<Configuration> Configurations { get; set; }
    }
}
