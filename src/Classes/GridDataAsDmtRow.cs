/*
 * Loads a test's DMT readings through ReportDataSource and turns each one into a DmtElabItem with
 * rounded depth and absolute elevation. It then runs Dmt.Elab on them and keeps the list returned
 * by GetListRho for lookups by depth. Both constructors do all of this at once, so an instance can
 * be queried as soon as it exists, and the lookup methods only read that list. Passing a test
 * temporarily switches ReportDataSource's current test and then restores the previous one, so this
 * class shares that global selection with the rest of the program.
 */
using Sdmt.BusinessObjects;
using Sdmt.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sdmt.Classes
{
    internal class GammaDMT
    {
        /// <summary>
        /// Stays null until CalcGammaDMT reaches GetListRho. If an exception occurs before that
        /// point it remains null, and every lookup then returns null.
        /// </summary>
        private List<Classes.GammaZ> listGammaZ;
        private double? _deltaB;
        private double? _deltaA;
        /// <summary>
        /// These defaults equal the fixed coefficients that FactorEd sets for its 34.7 case.
        /// </summary>
        private double coeffA = 1.05;
        private double coeffB = 0.05;
        private double factorEd = 34.7;//default sDMT

        /// <summary>
        /// DeltaB, DeltaA, HasThrust, ElabDmt and DmtItems are plain holders; their setters skip
        /// equal values and raise nothing.
        /// </summary>
        public double? DeltaB
        {
            get => _deltaB;
            set
            {
                if (_deltaB != value)
                {
                    _deltaB = value;
                }
            }
        }

        public double? DeltaA
        {
            get => _deltaA;
            set
            {
                if (_deltaA != value)
                {
                    _deltaA = value;
                }
            }
        }

        private bool _hasThrust;
        public bool HasThrust
        {
            get => _hasThrust;
            set
            {
                if (_hasThrust != value)
                {
                    _hasThrust = value;
                }
            }
        }

        private Dmt _elabDmt;
        public Dmt ElabDmt
        {
            get => _elabDmt;
            set
            {
                if (_elabDmt != value)
                {
                    _elabDmt = value;
                }
            }
        }

        private System.Collections.ObjectModel.ObservableCollection<DmtElabItem> dmtItems;
        public System.Collections.ObjectModel.ObservableCollection<DmtElabItem> DmtItems
        {
            get => dmtItems;
            set
            {
                if (dmtItems != value)
                {
                    dmtItems = value;
                }
            }
        }

        private double FactorEd
        {
            get => factorEd;
            set
            {
                factorEd = value;
                // This is an exact double comparison, so only a value of exactly 34.7 takes the
                // fixed-coefficient branch.
                if (factorEd == 34.7)//default sDMT
                {
                    coeffA = 1.05;
                    coeffB = 0.05;
                }
                else
                {
                    // 4 * Math.Atan(1) is π, so ED = 120 / (π · factorEd). For example, factorEd
                    // 38.2 gives ED ≈ 1.0, which yields coeffB ≈ 0.05 / 0.95 ≈ 0.0526 and coeffA ≈
                    // 1.0526.
                    double ED = 120 / (4 * Math.Atan(1) * factorEd);
                    coeffA = 1 + (0.05 / (ED - 0.05));
                    coeffB = 0.05 / (ED - 0.05);
                }
            }
        }

        private void CalcGammaDMT(Test test = null)
        {
            // Saved before the try block so that both the normal path and the catch block can
            // restore the caller's selection.
            Test _test = ReportDataSource.CurrentTest;
            try
            {
                if (test != null)
                {
                    // With a null test, the calculation runs on whichever test is currently
                    // selected.
                    ReportDataSource.SelectTest(test);
                }
                Test _currTest = ReportDataSource.CurrentTest;

                // A fresh collection on each run keeps items from an earlier run from being
                // carried over.
                DmtItems = new System.Collections.ObjectModel.ObservableCollection<DmtElabItem>();
                if (_currTest != null)
                {
                    ElabDmt = ReportDataSource.LoadDmt(_currTest);

                    // True as soon as any one reading has a thrust value.
                    HasThrust = ElabDmt.DmtList.Exists(x => x.Thrust != null);

                    DeltaA = ElabDmt.DeltaA;
                    DeltaB = ElabDmt.DeltaB;
                    // Values stored in the Dmt take precedence. If either one is missing,
                    // CalcDelta overwrites both from the calibration data.
                    if (DeltaA == null || DeltaB == null)
                        CalcDelta();

                    foreach (DmtItem item in ElabDmt.DmtList)
                    {
                        DmtElabItem dmtElabItem = new DmtElabItem
                        {
                            Depth = Math.Round(item.Depth, 3),
                            Zabs = Math.Round(_currTest.Zabs - item.Depth, 3),
                            A = item.A,
                            B = item.B,
                            C = item.C,
                            TimeA = item.TimeA,
                            TimeB = item.TimeB,
                            TimeStart = item.TimeStart,
                            Thrust = item.Thrust,
                            DeltaA = item.DeltaA,
                            DeltaB = item.DeltaB
                        };
                        DmtItems.Add(dmtElabItem);
                    }
                }
                else
                    ElabDmt = new Dmt();


                // Also runs when no test is selected, in which case it receives a new Dmt and an
                // empty DmtItems collection.
                ElabDmt.Elab(_currTest, DmtItems, DeltaA, DeltaB);

                listGammaZ = ElabDmt.GetListRho();

                // Restores the selection that was current on entry, so the switch made above is
                // not left in place.
                ReportDataSource.SelectTest(_test);
            }
            catch (Exception ex)
            {
                // The selection is restored here too; listGammaZ keeps whatever value it had
                // before the failure.
                ReportDataSource.SelectTest(_test);
                Log.Wl("CalcGammaDMT", ex, true, true);
            }
        }

        public GammaDMT()
        {
            CalcGammaDMT();
        }

        public GammaDMT(Test test)
        {
            CalcGammaDMT(test);
        }

        public List<GammaZ> getListGammaZ()
        {
            return listGammaZ;
        }



        /// <summary>
        /// Rounds each average to 2 decimals. For example, calibrations with DeltaA 0.12 and 0.16
        /// give 0.14. With no calibration file or an empty list, both deltas become 0.
        /// </summary>
        private void CalcDelta()
        {
            CalibrazioneDmt calibrazioneDmt = ReportDataSource.LoadDmtCalibration();
            if (calibrazioneDmt != null && calibrazioneDmt.Calibrazioni.Count > 0)
            {
                DeltaA = Math.Round(calibrazioneDmt.Calibrazioni.Average(x => x.DeltaA), 2);
                DeltaB = Math.Round(calibrazioneDmt.Calibrazioni.Average(x => x.DeltaB), 2);
            }
            else
                DeltaB = DeltaA = 0;
        }

        /// <summary>
        /// Returns the gamma of the last entry in list order whose z is below depth. On a list
        /// ordered by z, such as {1, 2, 3}, depth 2.5 picks z 2. Entries with a null z never match.
        /// </summary>
        public double? getPrecGamma(double depth)
        {
            if (listGammaZ == null)
                return null;

            var rez = listGammaZ.LastOrDefault(x => x.z < depth);
            if (rez != null)
                return rez.gamma;
            return null;
        }

        /// <summary>
        /// Returns the z of the first entry in list order that lies deeper than depth. On a list
        /// {1, 2, 3}, depth 2.5 gives 3.
        /// </summary>
        public double? getNextDepth(double depth)
        {
            if (listGammaZ == null)
                return null;

            var rez = listGammaZ.FirstOrDefault(x => x.z > depth);
            if (rez != null)
                return rez.z;
            return null;
        }

        public double? Getgamma(double zRef)
        {
            if (listGammaZ == null)
                return null;

            // This is exact double equality, so zRef must equal the stored z bit for bit. A
            // matched entry whose gamma is null also returns null.
            var rez = listGammaZ.FirstOrDefault(x => x.z == zRef);
            if (rez != null)
                return rez.gamma;
            return null;
        }
    }

    /// <summary>
    /// All three values are nullable. An entry with a null z fails every comparison in GammaDMT's
    /// lookups.
    /// </summary>
    public class GammaZ
    {
        public double? z { get; set; }
        public double? gamma { get; set; }
        public double? rho { get; set; }
    }
}
