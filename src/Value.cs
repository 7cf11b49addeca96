/*
 * Holds thirty lists of doubles as settable properties and has no logic of its own. Nothing here
 * creates the lists, so each one is null until the code that fills this object sets it, and
 * readers must expect null for any list left unset. Nothing here ties the list lengths together
 * either.
 */
using System.Collections.Generic;

namespace Sdmt
{
    internal class Value
    {
        internal List<double> P0 { get; set; }
        internal List<double> P1 { get; set; }
        internal List<double> P2 { get; set; }
        internal List<double> DeltaP { get; set; }
        internal List<double> Kd { get; set; }
        internal List<double> Ed { get; set; }
        internal List<double> M { get; set; }
        internal List<double> Su { get; set; }
        internal List<double> U0 { get; set; }
        internal List<double> K0 { get; set; }
        internal List<double> OCR { get; set; }
        internal List<double> SigmaTotH { get; set; }
        internal List<double> SigmaH { get; set; }
        internal List<double> SigmaV { get; set; }
        internal List<double> SigmaPrimoV { get; set; }
        internal List<double> SigmaP { get; set; }
        internal List<double> Vs { get; set; }
        internal List<double> VsDMT { get; set; }
        internal List<double> RhoDMT { get; set; }
        internal List<double> G0DMT { get; set; }
        internal List<double> Vp { get; set; }
        internal List<double> Ud { get; set; }
        internal List<double> G0 { get; set; }
        internal List<double> Thrust { get; set; }
        internal List<double> Gamma { get; set; }
        internal List<double> GammaVs { get; set; }
        internal List<double> VsVsDMT { get; set; }
        internal List<double> G0G0DMT { get; set; }
        /// <summary>
        /// These two are plain lists like the rest; nothing here picks one source over another when
        /// filling them.
        /// </summary>
        internal List<double> VsOrVsDMT { get; set; }
        internal List<double> G0OrG0DMT { get; set; }
    }
}
