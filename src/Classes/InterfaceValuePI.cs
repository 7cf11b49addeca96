/*
 * Holds form values as nullable properties, so null marks a value not yet set, as opposed to zero
 * or false. Notes alone starts as an empty string.
 */
namespace Sdmt.Classes
{
    public class InterfaceValuePI
    {
        public string ComboZtip { get; set; }
        public double? Zref { get; set; }
        public int? OffsetTip { get; set; }
        public bool? IsAutoGain { get; set; }
        public int? ComboGainValue { get; set; }
        public int? ComboTsampleValue { get; set; }
        public int? ComboTriggerValue { get; set; }
        public int? Sensitivity { get; set; }
        public int? NumSamples { get; set; }
        public double? HammerDistance { get; set; }
        public int? TimeShift { get; set; }

        public string Notes { get; set; } = "";
    }

}
