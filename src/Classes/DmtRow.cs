/*
 * Holds Zeta, A and B as doubles, plus a Thrust value that may be null.
 */
using Sdmt.BusinessObjects;
using Sdmt.Model;

namespace Sdmt.Classes
{
    internal class DmtRow
    {
        public double Zeta { get; set; }
        public double? Thrust { get; set; }
        public double A { get; set; }
        public double B { get; set; }
    }
}
