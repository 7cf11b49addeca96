/*
 * Holds a marker time, a Zref value and an integer status.
 */
namespace Sdmt.Classes
{
    public class MarkerTimeSismo
    {
        public double MarkerTime { get; set; }
        public double Zref { get; set; }
        public int Status { get; set; }
    }
}
