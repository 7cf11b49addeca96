/*
 * Plain data holder grouping SeismicData traces with timing and distance values for the group; it
 * contains no logic.
 */
using System.Collections.Generic;
using Sdmt.Model;

namespace Sdmt.ViewModel
{
    public class GruppoSismogrammi
    {
        public double ZRef { get; set; }
        public int? SampleTime { get; set;}
        public double? Samples { get; set;}
        public int Trigger { get; set; }
        public double TimeShift { get; set; }
        public double HammerDistance { get; set; }
        /// <summary>
        /// Not initialized here, so it stays null until a caller assigns a list.
        /// </summary>
        public List<SeismicData> Sismos { get; set; }
        public double SensorDistance { get; set; }
    }
}
