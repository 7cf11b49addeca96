/*
 * Carries axis settings between a chart and its axis dialog: the entered and default limits,
 * separate defaults for the absolute axis, the actual data range, and the unit, decimals and
 * titles.
 */
namespace Sdmt.Model {
    public class DialogAxisValues {

        /// <summary>
        /// The limits are nullable, so a missing limit is null rather than 0.
        /// </summary>
        public double? MinValue { get; set; }
        public double? MaxValue { get; set; }
        public double? MinValueDefault { get; set; }
        public double? MinAbsValueDefault { get; set; }
        public double? MaxValueDefault { get; set; }
        public double? MaxAbsValueDefault { get; set; }
        public bool AbsAxis { get; set; }
        public string Unit { get; set; }
        public string NumberDecimal { get; set; }
        public string Title { get; set; }
        public string TitleGraph { get; set; }
        public double? ActualMin { get; set; }
        public double? ActualMax { get; set; }
    }
}
