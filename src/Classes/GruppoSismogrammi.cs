/*
 * Groups a list of SeismicData with the settings they share at one ZRef. SampleTime and Samples
 * may be null.
 */
using Sdmt.Model;
using System.Collections.Generic;

namespace Sdmt.Classes
{
    public class GruppoSismogrammi
    {
        public double ZRef { get; set; }
        public int? SampleTime { get; set; }
        public double? Samples { get; set; }
        public int Trigger { get; set; }
        public double TimeShift { get; set; }
        public double HammerDistance { get; set; }
        public List<SeismicData> Sismos { get; set; }
        public double SensorDistance { get; set; }
    }
}
