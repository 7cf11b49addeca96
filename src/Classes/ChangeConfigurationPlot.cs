/*
 * Holds a single Conf string and has no behaviour of its own.
 */
namespace Sdmt.Classes
{
    internal class ChangeConfigurationPlot
    {
        internal string Conf { get; set; }
    }
}
