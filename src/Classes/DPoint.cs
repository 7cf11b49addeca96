/*
 * Pairs a Y value with an X value that may be null.
 */
namespace Sdmt.Classes
{
    public class Dpoint
    {
        public double YValue { get; set; }
        public double? XValue { get; set; }
    }
}
