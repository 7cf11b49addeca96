using System;

namespace Sdmt.Model
{
    /// <summary>
    /// One reading of a DMT record at a given depth; properties are plain auto-properties, so
    /// unlike Test setters they raise no change notification even though the class derives from
    /// ObservableObject.
    /// </summary>
    public class DmtItem : GalaSoft.MvvmLight.ObservableObject
    {
        /// <summary> Profondità [m] </summary>
        public double Depth { get; set; }
        /// <summary> Colpi A </summary>
        public int? A { get; set; }
        /// <summary> Tempo A [s]</summary>
        public double? TimeA { get; set; }
        /// <summary> Colpi B </summary>
        public int? B { get; set; }
        /// <summary> Tempo B [s]</summary>
        public double? TimeB { get; set; }
        /// <summary> Colpi C </summary>
        public int? C { get; set; }
        /// <summary> Ora inizio </summary>
        public DateTime? TimeStart { get; set; }
        /// <summary> Spinta [N] </summary>
        public double? Thrust { get; set; }
        /// <summary> DeltaA </summary>
        public int? DeltaA { get; set; }
        /// <summary> DeltaB </summary>
        public int? DeltaB { get; set; }

        // Costruttore
        public DmtItem() { }

    }   // End class DmtItem
}        // End namespace Sdmt.Model
