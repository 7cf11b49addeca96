/*
 * Describes one seismogram for a selection list: its number, status text and whether it can be
 * selected, acquisition settings, hammer distance, date and time as text, a note, and optional
 * sensor depths.
 */
using Sdmt.Model;

namespace Sdmt.Model {
    public class PIZSeismSelected {

        public int SeismNumber { get; set; }
        public string status { get; set; }
        public bool selectable { get; set; }
        public int Gain { get; set; }
        public double Ts { get; set; }
        public int Ns { get; set; }
        public string Trigger { get; set; }
        public double HammerDist { get; set; }
        public string Time { get; set; }
        public string Date { get; set; }
        public string Note { get; set; }
        /// <summary>
        /// The depths are nullable, so each one can be absent rather than 0.
        /// </summary>
        public double? Zsensor { get; set; }
        public double? ZUpperSensor { get; set; }
        public double? ZLowerSensor { get; set; }
        public string SDMTTip { get; set; }
        public string TipName { get; set; }
    }
}
