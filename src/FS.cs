/*
 * Pairs a string, codeGraph, with a double, fsVal; both are settable.
 */
namespace Sdmt
{
    class FS
    {
        internal string codeGraph { get; set; }
        internal double fsVal { get; set; }
    }
}
