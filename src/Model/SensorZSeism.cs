/*
 * Pairs a seismogram depth and a tip depth with the NSeism string.
 */
namespace Sdmt.Model {
    public class SensorZSeism {
        public double Zseism { get; set; }
        public double Ztip { get; set; }
        public string NSeism { get; set; }

    }
}
