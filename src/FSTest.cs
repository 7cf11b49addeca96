/*
 * Groups a name, a Value of lists and a map from strings to doubles.
 */
namespace Sdmt
{
    using System.Collections.Generic;

    internal class FSTest
    {
        internal string Name { get; set; }
        internal Value values { get; set; }
        internal Dictionary<string, double> FsValues { get; set; }
    }
}
