/*
 * Represents one row of per-recording data: depths, hammer distance, status strings, trigger
 * settings and tip names. Gain, Ts and Nsample are nullable, so a missing value stays distinct
 * from zero.
 */
using Sdmt.ViewModel;
using System;

namespace Sdmt.Classes
{
    public class GridData
    {
        public int Number { get; set; }
        public double ZUpper { get; set; }
        public double ZLower { get; set; }
        public double HammerDist { get; set; }
        public double? Gain { get; set; }
        public string StatusUpper { get; set; }
        public string StatusLower { get; set; }
        public string Status { get; set; }
        public bool Selectable { get; set; }
        public DateTime RecordTime { get; set; }
        public string Trigger { get; set; }
        /// <summary>
        /// PseudoIntervalDataTabStyle greys the row when this is false, whatever the status strings
        /// say.
        /// </summary>
        public bool TriggerValid { get; set; }
        public double TimeShift { get; set; }
        public int? Ts { get; set; }
        public int? Nsample { get; set; }
        public double Zref { get; set; }
        public string Remark { get; set; }
        public int Group { get; set; }


        public string SDMTTip { get; set; }
        public string TipName { get; set; }
    }
}
