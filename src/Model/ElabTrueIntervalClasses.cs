/*
 * Holds true-interval results, one strike per ElabTIListItem, grouped by reference depth in
 * ElabTIMainListItem. Fill finds the processing whose Z equals ZRef and takes its selected
 * seismograms that have a positive DeltaT. From these it derives the mean velocity, its
 * coefficient of variation and a repeatability string. ZRef must be set before Fill is called. The
 * wave type passed to the constructor fixes the velocity range used for the repeatability string.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sdmt.Model {
    /// <summary>
    /// One recorded strike at a depth, with its acquisition settings, distances, notes and
    /// processing parameters.
    /// </summary>
    public class ElabTIListItem {
        public int ID { get; set; }
        public DateTime DateTime { get; set; }
        public double ZRef { get; set; }
        public double? Vs { get; set; }
        public string Selection { get; set; }
        public int? Gain { get; set; }
        public int? SampleTime { get; set; }
        public int? Samples { get; set; }
        public string FilterType { get; set; }
        public string TriggerType { get; set; }
        public double DistHammer { get; set; }
        public double SensorDist { get; set; }
        public string Notes { get; set; }
        public SismoElabParameters ElabParams { get; set; }
        public string SDMTTip { get; set; }
        public string TipName { get; set; }
    }

    /// <summary>
    /// Each setter below assigns its backing field only when the new value differs and does nothing
    /// else.
    /// </summary>
    public class ElabTIMainListItem {
        public List<string> Nfile {
            get { return nfile; }
            set {
                if(nfile != value) {
                    nfile = value;
                }
            }
        }
        public double ZRef {
            get { return zRef; }
            set {
                if(zRef != value) {
                    zRef = value;
                }
            }
        }
        public double Zabs {
            get { return zabs; }
            set {
                if(zabs != value) {
                    zabs = value;
                }
            }
        }
        public double? VsMedia {
            get { return vsMedia; }
            set {
                if(vsMedia != value) {
                    vsMedia = value;
                }
            }
        }

        public double? VxUpper {
            get { return vxUpper; }
            set {
                if(vxUpper != value) {
                    vxUpper = value;
                }
            }
        }
        public double? VxLower {
            get { return vxLower; }
            set {
                if(vxLower != value) {
                    vxLower = value;
                }
            }
        }
        public string Repeatibility {
            get { return repeatibility; }
            set {
                if(repeatibility != value) {
                    repeatibility = value;
                }
            }
        }
        public double? VariationCoeff {
            get { return variationCoeff; }
            set {
                if(variationCoeff != value) {
                    variationCoeff = value;
                }
            }
        }

        public double? G0 {
            get { return g0; }
            set {
                if(g0 != value) {
                    g0 = value;
                }
            }
        }
        public double? VpSuVs {
            get { return vpSuVs; }
            set {
                if(vpSuVs != value) {
                    vpSuVs = value;
                }
            }
        }
        public double? VsDMT {
            get { return vsDMT; }
            set {
                if(vsDMT != value) {
                    vsDMT = value;
                }
            }
        }
        public double? Csdmt {
            get { return csdmt; }
            set {
                if(csdmt != value) {
                    csdmt = value;
                }
            }
        }
        public double? Rho {
            get { return rho; }
            set {
                if(rho != value) {
                    rho = value;
                }
            }
        }
        public List<ElabTIListItem> Strikes { get; set; }


        private List<string> nfile;
        private double zRef;
        private double zabs;
        private double? vsMedia;
        private double? vxUpper;
        private double? vxLower;
        private string repeatibility;
        private double? variationCoeff;
        private double? g0;
        private double? vpSuVs;
        private double? vsDMT;
        private double? csdmt;
        private double? rho;

        /// <summary>
        /// The velocity range used only to filter the repeatability string; the default of 30 to
        /// 3000 applies to any wave other than P.
        /// </summary>
        private double Vmin = 30;
        private double Vmax = 3000;

        public ElabTIMainListItem() {
            Strikes = new List<ElabTIListItem>();
        }

        /// <summary>
        /// A case-insensitive match on "P" ("p" also matches) sets the range to 50 to 5000; any
        /// other string, null included, keeps 30 to 3000.
        /// </summary>
        public ElabTIMainListItem(string strWave) {

            if((String.Compare(strWave, "P", true) == 0)) {
                Vmin = 50;
                Vmax = 5000;
            }
            Strikes = new List<ElabTIListItem>();
        }

        public void Fill(ListaElaborazioniTrueInterval lista) {
            // A null list leaves every summary value as it was.
            if(lista != null) {
                // DeltaT > 0 is false when DeltaT is null, so every seismogram kept here has a
                // DeltaT value for the .Value reads below.
                var sis = lista.Processings.Where(x => x.Z == ZRef).FirstOrDefault().Sismogrammi.Where(x => (x.Selection.Contains('g') && x.DeltaT > 0)).OrderBy(x => x.FileNumber).ToList();
                if(sis.Count > 0) {
                    // Each strike's velocity is DeltaS * 1000 / DeltaT, and the mean is rounded
                    // half to even. For example, DeltaS 1 with DeltaT 5 gives 200.
                    VsMedia = Math.Round(sis.Average(x => x.DeltaS * 1000 / x.DeltaT.Value));
                    // With only one strike, VariationCoeff keeps whatever value it already had.
                    if(VsMedia != null && sis.Count > 1) {
                        // This is the population standard deviation, dividing by Count rather than
                        // Count - 1, of the rounded velocities. For example, 200 and 220 have a
                        // mean of 210 and a deviation of sqrt((100 + 100) / 2) = 10.
                        double standardDeviation =
                       Math.Sqrt((sis.Sum(x => Math.Pow(Math.Round(x.DeltaS * 1000 / x.DeltaT.Value) - VsMedia.Value, 2))) / sis.Count);
                        // Continuing the example, 10 / 210 gives about 0.048.
                        VariationCoeff = standardDeviation / Math.Abs(VsMedia.Value);
                    }

                    // These are the rounded per-strike velocities in FileNumber order.
                    var listVs = sis.Select(x => Math.Round(x.DeltaS * 1000 / x.DeltaT.Value)).ToList();
                    // Only velocities in [Vmin, Vmax] are joined, as whole numbers. For S, the
                    // values 25, 200 and 220 give "200, 220", while the mean and coefficient above
                    // still include 25.
                    Repeatibility = string.Join(", ", listVs.Where(x => x >= Vmin && x <= Vmax).Select(x => x.ToString("f0")).ToList());

                } else {
                    // With no usable seismogram the summary is cleared, not left at its earlier
                    // values.
                    VsMedia = null;
                    VariationCoeff = null;
                    Repeatibility = string.Empty;
                }
            }
        }
        /// <summary>
        /// This copies the item passed in, not this instance. It is a shallow copy, so the copy and
        /// the source share the Strikes and Nfile lists.
        /// </summary>
        public ElabTIMainListItem ShallowCopy(ElabTIMainListItem item) {
            return (ElabTIMainListItem)item.MemberwiseClone();

        }
    }
}
