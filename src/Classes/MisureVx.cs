/*
 * Nests a measurement set: MisureVx holds Misura items, and each Misura holds its acquisition
 * settings and a list of Valore pairs with S1 and S2 values.
 */
using System.Collections.Generic;

namespace Sdmt.Classes
{
    public class MisureVx
    {
        public IList<Misura> ListaMisure { get; set; }
    }

    public class Misura
    {
        public double Z { get; set; }
        public string WaveType { get; set; }
        public double DistSens { get; set; }
        public double DistHammer { get; set; }
        public double SampleTime { get; set; }
        public double Gain { get; set; }
        public string Trigger { get; set; }
        public double TriggerDelay { get; set; }
        /// <summary>
        /// Kept as text; nothing here parses it into a date.
        /// </summary>
        public string Date { get; set; }
        public string Firmware { get; set; }
        public string Hardware { get; set; }
        /// <summary>
        /// The list starts as null, so code that reads it must handle a Misura with no values set.
        /// </summary>
        public IList<Valore> ListaValori { get; set; }
    }

    public class Valore
    {
        public double S1 { get; set; }
        public double S2 { get; set; }
    }
}
