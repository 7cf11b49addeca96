/*
 * Carries the state of a filter window for the upper and lower sensors: the filter selections, Fc
 * values, per-sensor filter flags and panel enable flags, along with the wave type, interval type
 * and sensor.
 */
using System.Reflection.Emit;

namespace Sdmt.Model {
    public class WinFilterFields {
        public int FilterUpperSelect { get; set; }
        public int FilterLowerSelect { get; set; }
        public string WaveType { get; set; }
        public string IntervalType { get; set; }

        public int FcUpperSensor { get; set; }
        public int FcLowerSensor { get; set; }
        public bool IsEnabledUpperSensorFilter { get; set; }
        public bool IsEnabledLowerSensorFilter { get; set; }

        public bool IsUpperEnabled { get; set; }
        public bool IsLowerEnabled { get; set; }

        public string Sensor { get; set; }
    }
}
