/*
 * Holds the zero readings, top-layer unit weight, thrust settings and raw per-depth A, B and C
 * readings of one DMT sounding. It turns those readings into derived values on DmtElabItem rows
 * and round-trips the stored inputs through XML. Elab walks the rows in collection order and
 * shares state between them: a running vertical stress total, the previous row's gamma, and option
 * fields that AddThrust or RemoveThrust rewrite for each row before its branches run. EvalPhiDm,
 * CalculateKo, CalculateNgq and CalculateAngleGamma form a nested numeric search that only runs
 * for rows carrying a thrust value. ReadXml and WriteXml handle only input fields, never the
 * derived values.
 */
using GalaSoft.MvvmLight;
using log4net;
using Sdmt.BusinessObjects;
using Sdmt.Classes;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Sdmt.Model
{
    /// <summary>
    /// Dilatometro Meduim Test 
    /// </summary>
    public class Dmt : ObservableObject, IXmlSerializable
    {
        #region Property Serialize

        /// <summary>
        /// Zero before the test
        /// </summary>
        public double ZmCAL { get; set; }

        /// <summary>
        /// Zero before of the test after CAL
        /// </summary>
        public double ZmAB { get; set; }

        /// <summary>
        /// Zero after
        /// </summary>
        public double ZmC { get; set; }

        /// <summary>
        /// Initial Water Table Depth
        /// </summary>
        public double So { get; set; }

        /// <summary>
        /// Unit weight of soil on the top (Unità di peso terreno in superficie)
        /// </summary>
        private double gammaTop;

        /// <summary>
        /// [kN/m3];
        /// </summary>
        public double GammaTop
        {
            // Returns the backing field directly; no default other than the constructor's 17
            // applies.
            get
            {
                return gammaTop;
            }
            set
            {
                // Raises PropertyChanged only when the value actually differs, so assigning the
                // same value twice notifies once. None of the other serialized properties notify.
                if (gammaTop != value)
                {
                    gammaTop = value;
                    // The constructor assigns GammaTop through this setter, so construction also
                    // raises this notification.
                    RaisePropertyChanged("GammaTop");
                }
            }
        }

        /// <summary>
        /// Written to XML only when it is neither null nor empty. Reading XML without a Remark
        /// element therefore leaves it null.
        /// </summary>
        public string Remark { get; set; }

        /// <summary>
        /// Stored and serialized as an integer. Elab does not read this property: it takes its own
        /// double? DeltaA parameter, which shadows this name inside that method. Each row's own
        /// DeltaA still overrides that parameter.
        /// </summary>
        public int? DeltaA { get; set; }

        /// <summary>
        /// Same rules as DeltaA. When the XML text does not parse as an integer, ReadXml stores 0
        /// rather than leaving the property null.
        /// </summary>
        public int? DeltaB { get; set; }

        /// <summary>
        /// Controls only whether WriteXml emits the Thrust and ThrustData elements. Elab picks the
        /// thrust branches per row from DmtElabItem.Thrust, not from this flag.
        /// </summary>
        public bool HasThrust { get; set; }

        /// <summary>
        /// Supplies blade thickness and width, friction reducer diameter, rod weight and diameter,
        /// and DeltaToPhi to EvalPhiDm and CalculateNgq. ReadXml replaces it with a fresh instance
        /// whenever a ThrustData element is present.
        /// </summary>
        public ThrustData ThrustData { get; set; }

        /// <summary>
        /// Raw readings that are persisted. ReadXml swaps in its collected list only when it meets
        /// the closing DatiDMT element, so a document without that element keeps the constructor's
        /// empty list.
        /// </summary>
        public List<DmtItem> DmtList { get; set; }

        #endregion Property Serialize

        #region Property

        /// <summary>
        /// Dati rho calcolati per l'inserimento nel documento
        /// </summary>
        private List<GammaZ> ListRho { get; set; }

        #endregion Property

        #region Variabili

        /// <summary>
        /// These five fields are instance state rewritten for every row by AddThrust or
        /// RemoveThrust. A value seen inside Elab therefore always belongs to the current row's
        /// thrust status, never to the previous row's.
        /// </summary>
        private bool koInSands;
        private int methodPhi;
        private int methodOcr;
        private double idMin4Phi;
        private double idMin4Ko;

        /// <summary>
        /// Default factor paired with the coefficient defaults below. Changing it only through the
        /// FactorEd setter keeps coeffA and coeffB consistent with it.
        /// </summary>
        private double factorEd = 34.7D;
        /// <summary>
        /// coeffA and coeffB weight the A and B terms when P0 is corrected, both in Elab and in
        /// CalculateRealEdIdUd.
        /// </summary>
        private double coeffA = 1.05D;
        private double coeffB = 0.05D;

        #endregion Variabili

        #region Construct

        /// <summary>
        /// Dilatometro Medio Default
        /// </summary>
        public Dmt()
        {
            // Default So is 1.1 and default GammaTop is 17. GammaTop also serves as the first
            // row's unit weight and as the starting value of the running gamma in Elab.
            So = 1.1;
            GammaTop = 17D;
            // Seeds the thrust geometry from the current DMT options, so a new instance starts
            // with the configured blade and rod values until ReadXml replaces them.
            ThrustData = ReportDataSource.CurrentOptions.DmtOptions.ThrustData.ShallowCopy();
            // Starts empty so that WriteXml's Count check works on a freshly built instance.
            DmtList = new List<DmtItem>();
        }

        #endregion Construct

        /// <summary>
        /// Private, so outside code cannot change the factor. Its setter recomputes coeffA and
        /// coeffB, which Elab and CalculateRealEdIdUd read for every row.
        /// </summary>
        private double FactorEd
        {
            get
            {
                return factorEd;
            }
            set
            {
                factorEd = value;
                // The exact default keeps the rounded coefficients 1.05 and 0.05. The general
                // formula with 34.7 gives j = 120/(π·34.7) ≈ 1.1008, coeffA ≈ 1.0476 and coeffB ≈
                // 0.0476, slightly different from the defaults.
                if (factorEd == 34.7D) {
                    coeffA = 1.05D;
                    coeffB = 0.05D;
                } else {
                    // 4·atan(1) equals π, so j = 120/(π·factorEd). Both coefficients divide by j −
                    // 0.05, so a factor that makes j equal 0.05 would divide by zero.
                    double j = (120D / (4D * Math.Atan(1D) * factorEd));
                    coeffA = (1D + 0.05 / (j - 0.05D));
                    coeffB = (0.05 / (j - 0.05D));
                }
            }
        }

        #region Calculus

        /// <summary>
        /// Ritorna dati rho calcolati per l'inserimento nel documento
        /// </summary>
        /// <returns></returns>
        public List<GammaZ> GetListRho() => ListRho;

        /// <summary>
        /// Elabora le letture DMT e calcola i parametri derivati
        /// </summary>
        /// <param name="test"></param>
        /// <param name="DmtItems"></param>
        /// <param name="DeltaA"></param>
        /// <param name="DeltaB"></param>
        public void Elab(Test test, ObservableCollection<DmtElabItem> DmtItems,
            double? DeltaA, double? DeltaB)
        {
            // Running total that every row extends. Each row's SigmaEff is this total minus that
            // row's Uo.
            double sigEff = 0D;
            // Starts at GammaTop and is replaced by each row's Gamma at the end of its iteration.
            // It fills a zero Gamma on the next row and weights the next depth step in sigEff.
            double oldgamma = GammaTop;

            // Every input must be present, including non-empty rows. Otherwise the else branch
            // clears all derived values instead of computing them.
            if (test != null && DmtItems != null && DmtItems.Count > 0 && DeltaA.HasValue && DeltaB.HasValue)
            {
                if (test != null)
                {
                    var dataOptions = ReportDataSource.CurrentOptions;
                    // First row's depth, read before the loop rounds depths to two decimals. The
                    // first sigEff therefore uses the unrounded value.
                    var q = DmtItems.First().Depth;
                    Gamma gammaCalc = new Gamma(test.Gamma, GammaTop);
                    Hydro hydro = new Hydro(test.U, test.Zw);
                    // A fresh list for every full run. GetListRho hands out this same instance,
                    // and it stays null until Elab first reaches this point.
                    ListRho = new List<GammaZ>();
                    for (var i = 0; i < DmtItems.Count; i++)
                    {
                        GammaZ gammaZ = new GammaZ();
                        DmtElabItem DmtItem = DmtItems[i];
                        // Rounds in place, so the caller's rows are changed. Later depth
                        // differences use the rounded values.
                        DmtItem.Depth = Math.Round(DmtItem.Depth, 2);
                        gammaZ.z = DmtItem.Depth;
                        // Must run before anything else in the iteration, because every phi, Ko
                        // and OCR branch below reads the fields this sets.
                        if (CheckThrustData(DmtItem))
                        {
                            AddThrust();
                        } else
                        {
                            RemoveThrust();
                        }
                        double? A = DmtItem.A;
                        double? B = DmtItem.B;
                        double? C = DmtItem.C;
                        // A row's own zero offsets win over the run-wide ones passed in.
                        double deltaA = (DmtItem.DeltaA ?? DeltaA.Value);
                        double deltaB = (DmtItem.DeltaB ?? DeltaB.Value);
                        // B is discarded when it is below A or when A is exactly zero. For example
                        // A=200, B=150 gives B=0, so CodRead becomes 50 and P1 is not computed. A
                        // null B never triggers this check.
                        if (B < A || A == 0D) {
                            B = 0D;
                        }
                        // CodRead 100 means both A and B are non-zero, 50 means only A is, and 0
                        // means A is missing or zero. Most later branches depend on this code.
                        if (A.HasValue && Math.Abs(A.Value) > 0D &&
                            B.HasValue && Math.Abs(B.Value) > 0D)
                            DmtItem.CodRead = 100;
                        else if (A.HasValue && Math.Abs(A.Value) > 0D)
                            DmtItem.CodRead = 50;
                        else
                            DmtItem.CodRead = 0;
                        // When the Hydro object reports Calculate, Uo is the hydrostatic value
                        // (depth − Zw)·WaterDensity·9.81 clamped at zero, and UoCalc stays null.
                        // Otherwise Uo comes from the hydro profile and UoCalc keeps the
                        // hydrostatic value for comparison.
                        if (hydro.Calculate)
                        {
                            DmtItem.Uo = ((DmtItem.Depth - test.Zw) * dataOptions.DmtOptions.WaterDensity * 9.81);
                            DmtItem.Uo = System.Math.Max(0, DmtItem.Uo);
                            DmtItem.UoCalc = null;
                        }
                        else
                        {
                            DmtItem.Uo = hydro.GetUz(DmtItem.Depth);
                            DmtItem.UoCalc = (DmtItem.Depth - test.Zw) * dataOptions.DmtOptions.WaterDensity * 9.81;
                            DmtItem.UoCalc = Math.Max(0, DmtItem.UoCalc.Value);
                        }

                        if (DmtItem.CodRead == 100) {
                            // Corrected P0 = coeffA·(A − ZmAB + deltaA + ZmCAL) − coeffB·(B − ZmAB
                            // − deltaB + ZmCAL). With A=100, B=300, ZmAB=5, ZmCAL=0, deltaA=15 and
                            // deltaB=40 this gives 1.05·110 − 0.05·255 = 102.75.
                            DmtItem.P0 = this.coeffA * ((A.Value - this.ZmAB + (deltaA + this.ZmCAL)) -
                                this.coeffB * (B.Value - this.ZmAB - (deltaB - this.ZmCAL)));
                            // Floors P0 at 0.6 times the uncorrected A term. In the example that
                            // floor is 66, so 102.75 stands.
                            DmtItem.P0 = Math.Max(DmtItem.P0.Value, (A.Value - this.ZmAB + (deltaA + this.ZmCAL)) * 0.6D);
                            if (DmtItem.P0 < DmtItem.Uo) {
                                // Keeps P0 just above Uo, so P0 − Uo cannot be zero or negative
                                // for two-reading rows at this point.
                                DmtItem.P0 = DmtItem.Uo + 0.11D;
                            }
                        }
                        // For A-only rows, or when the Feeler option is 0, P0 becomes the
                        // uncorrected A term (110 in the example). This replaces the corrected
                        // value and the Uo floor set above.
                        if (A.HasValue) {
                            if (DmtItem.CodRead != 100 ||
                                dataOptions.DmtOptions.Feeler == 0) {
                                DmtItem.P0 = A.Value - this.ZmAB + (deltaA + this.ZmCAL);
                            }
                        }
                        // A negative P0 becomes null, which blocks Id, Kd and every value that
                        // depends on them for this row.
                        if (DmtItem.P0 < 0D) {
                            DmtItem.P0 = null;
                        }

                        if (DmtItem.P0.HasValue) {
                            DmtItem.P0 = Math.Round(DmtItem.P0.Value, 2);
                        }

                        // P1 is computed only for two-reading rows. In the example it is 300 − 5 −
                        // (40 − 0) = 255, rounded to two decimals.
                        if (DmtItem.CodRead == 100) {
                            DmtItem.P1 = Math.Round(B.Value - ZmAB - (deltaB - ZmCAL), 2);
                        }
                        // Preliminary DeltaP (152.25 in the example). It is recomputed at the end
                        // of the iteration, after filtering may have nulled P1.
                        if (DmtItem.P0.HasValue && DmtItem.P1.HasValue) {
                            DmtItem.DeltaP = Math.Round(DmtItem.P1.Value - DmtItem.P0.Value, 2);
                        } else {
                            DmtItem.DeltaP = null;
                        }
                        
                        // A C reading of zero counts as absent. P2 adds the A offsets (deltaA and
                        // ZmCAL) but subtracts ZmC instead of ZmAB.
                        if (C.HasValue && C.Value != 0D)
                        {
                            DmtItem.P2 = C.Value - ZmC + (deltaA + ZmCAL);
                            if (A.HasValue)
                            {
                                // Ud = (P2 − Uo)/(P0 − Uo) is computed only below the water table
                                // (Depth > Zw) and when P0 differs from Uo, which avoids a zero
                                // denominator.
                                if (DmtItem.P0 != DmtItem.Uo && DmtItem.Depth > test.Zw)
                                {
                                    DmtItem.Ud = ((DmtItem.P2.Value - DmtItem.Uo) / (DmtItem.P0.Value - DmtItem.Uo));
                                }
                            }
                        }
                        if (DmtItem.CodRead == 100)
                        {
                            if (DmtItem.P0.HasValue)
                            {
                                // A margin of 0.1 or less between P0 and Uo leaves Id null rather
                                // than dividing by a near-zero number.
                                if (DmtItem.P0 - DmtItem.Uo <= 0.1D)
                                {
                                    DmtItem.Id = null;
                                }
                                else
                                {
                                    // Id = (P1 − P0)/(P0 − Uo). With P0=102.75, P1=255 and Uo=20
                                    // this gives 152.25/82.75 ≈ 1.84. It is capped at 99.9 below,
                                    // and non-positive results become null.
                                    DmtItem.Id = ((DmtItem.P1 - DmtItem.P0) / (DmtItem.P0 - DmtItem.Uo));
                                }
                                if (DmtItem.Id <= 0D)
                                {
                                    DmtItem.Id = null;
                                }
                                if (DmtItem.Id.HasValue)
                                {
                                    DmtItem.Id = Math.Min(99.9D, DmtItem.Id.Value);
                                }
                                // Ed = FactorEd·(P1 − P0)/1000, so the example gives
                                // 34.7·152.25/1000 ≈ 5.28. It is clamped to the range 0 to 999.9,
                                // and values under 0.005, including every case where P1 ≤ P0,
                                // become null.
                                DmtItem.Ed = (FactorEd * (DmtItem.P1.Value - DmtItem.P0.Value) / 1000D);
                                DmtItem.Ed = Math.Max(0D, DmtItem.Ed.Value);
                                DmtItem.Ed = Math.Min(999.9D, DmtItem.Ed.Value);
                                if (DmtItem.Ed < 0.005D)
                                {
                                    DmtItem.Ed = null;
                                }
                            }
                        }

                        if (i == 0)
                        {
                            // The first row starts the total as GammaTop times its unrounded
                            // depth. For example 17·0.2 = 3.4.
                            sigEff = this.GammaTop * q;
                            // A negative Zw adds −Zw·WaterDensity·9.81 to the total. Zw = −0.5
                            // with density 1 raises 3.4 to 8.305.
                            if (test.Zw < 0) {
                                sigEff -= (test.Zw * dataOptions.DmtOptions.WaterDensity * 9.81D);
                            }
                            if (DmtItem.CodRead == 100)
                            {
                                if (DmtItem.P0 > 0.1)
                                {
                                    // Soil class and gamma are set only for two-reading rows whose
                                    // P0 exceeds 0.1. The gamma comes either from the soil class
                                    // times 9.81 or from the depth profile, depending on
                                    // gammaCalc.Calculate.
                                    DmtItem.Soil = ClassSoil(DmtItem.Id, DmtItem.Ed);
                                    if (gammaCalc.Calculate)
                                    {
                                        DmtItem.Gamma = gammaCalc.GetValue(DmtItem.Soil) * 9.81D;
                                    }
                                    else
                                    {
                                        DmtItem.Gamma = gammaCalc.GetYz(DmtItem.Depth);
                                    }
                                }
                            }
                            // A row left with Gamma 0 falls back to GammaTop. Gamma is never zero
                            // after this step as long as GammaTop is non-zero.
                            if (DmtItem.Gamma == 0)
                            {
                                DmtItem.Gamma = gammaTop;
                            }
                            // The value stored in ListRho is the row's final Gamma after the
                            // fallback.
                            gammaZ.gamma = DmtItem.Gamma;
                        }
                        else
                        {
                            if (DmtItem.CodRead == 100)
                            {
                                if (DmtItem.P0 > 0.1)
                                {
                                    // Same soil and gamma rules as the first row. Only the
                                    // fallback and the stress step differ.
                                    DmtItem.Soil = ClassSoil(DmtItem.Id, DmtItem.Ed);
                                    if (gammaCalc.Calculate)
                                    {
                                        DmtItem.Gamma = gammaCalc.GetValue(DmtItem.Soil) * 9.81D;
                                    }
                                    else
                                    {
                                        DmtItem.Gamma = gammaCalc.GetYz(DmtItem.Depth);
                                    }
                                }
                            }
                            if (DmtItem.Gamma == 0)
                            {
                                // Later rows with no gamma inherit the previous row's final Gamma
                                // rather than GammaTop.
                                DmtItem.Gamma = oldgamma;
                            }
                            gammaZ.gamma=DmtItem.Gamma;
                            // The total grows by the previous row's gamma times WaterDensity times
                            // the depth step. A row at the same depth as the one before therefore
                            // adds nothing.
                            sigEff += oldgamma * dataOptions.DmtOptions.WaterDensity * (DmtItem.Depth - DmtItems[i - 1].Depth);
                        }
                        ListRho.Add(gammaZ);
                        // Rho = Gamma/9.81·1000. A Gamma of 18 gives about 1834.9.
                        DmtItem.Rho = DmtItem.Gamma / 9.81 * 1000D;
                        // SigmaEff is the running total minus this row's Uo. SigmaV set further
                        // down adds Uo back, so SigmaV equals the running total.
                        DmtItem.SigmaEff = sigEff - DmtItem.Uo;
                        if (DmtItem.CodRead > 0)
                        {
                            // Kd and everything below it need a P0 and a SigmaEff above 0.01, so
                            // rows near the surface with a tiny stress get no Kd.
                            if (DmtItem.P0 != null && DmtItem.SigmaEff > 0.01)
                            {
                                // Kd = (P0 − Uo)/SigmaEff. A negative result is replaced by 0.01
                                // and the value is capped at 99.9. A row later found at 99.9 or
                                // more is reported as 100.
                                DmtItem.Kd = (DmtItem.P0.Value - DmtItem.Uo) / DmtItem.SigmaEff;
                                if (DmtItem.Kd < 0)
                                {
                                    DmtItem.Kd = 0.01D;
                                }
                                DmtItem.Kd = Math.Min(99.9, DmtItem.Kd.Value);
                                // Ko, SigmaH and SigmaTotalH are computed only where Id does not
                                // exceed IdUpperLimit. Rows above that limit go to the phi
                                // branches instead.
                                if (DmtItem.Id != null && DmtItem.Id <= dataOptions.DmtOptions.IdUpperLimit)
                                {
                                    // Ko = m·Kd^n + k with coefficients from the options, floored
                                    // at 0.3. A SigmaH or SigmaTotalH that works out to exactly
                                    // zero is stored as null.
                                    DmtItem.Ko = (dataOptions.DmtOptions.K0.m * Math.Pow(DmtItem.Kd.Value, dataOptions.DmtOptions.K0.n) + dataOptions.DmtOptions.K0.k);
                                    DmtItem.Ko = Math.Max(0.3D, DmtItem.Ko.Value);
                                    DmtItem.SigmaH = (DmtItem.Ko * DmtItem.SigmaEff);
                                    DmtItem.SigmaTotalH = (DmtItem.SigmaH + DmtItem.Uo);
                                    if (DmtItem.SigmaH == 0D)
                                    {
                                        DmtItem.SigmaH = null;
                                    }
                                    if (DmtItem.SigmaTotalH == 0D)
                                    {
                                        DmtItem.SigmaTotalH = null;
                                    }
                                }
                                if (DmtItem.CodRead == 100)
                                {
                                    if (DmtItem.Id != null && DmtItem.Id <= dataOptions.DmtOptions.IdUpperLimit)
                                    {
                                        // OCR follows the same m·Kd^n + k pattern. Results between
                                        // 0.01 and 0.8 are raised to 0.8, results at or below 0.01
                                        // are kept, and the value is capped at 99.9.
                                        DmtItem.Ocr = (dataOptions.DmtOptions.OCR.m * Math.Pow(DmtItem.Kd.Value, dataOptions.DmtOptions.OCR.n) + dataOptions.DmtOptions.OCR.k);
                                        if (DmtItem.Ocr < 0.8)
                                        {
                                            if (DmtItem.Ocr > 0.01)
                                            {
                                                DmtItem.Ocr = 0.8D;
                                            }
                                        }
                                        DmtItem.Ocr = Math.Min(99.9D, DmtItem.Ocr.Value);
                                        // Uses whatever SigmaV the row held on entry, because
                                        // SigmaV is assigned later in this iteration. SigmaP is
                                        // recomputed after that assignment.
                                        DmtItem.SigmaP = (DmtItem.Ocr * DmtItem.SigmaV);
                                    }

                                    // M needs Id, Kd and Ed. Any of them null leaves M at its
                                    // previous value, because M is not cleared here.
                                    if (DmtItem.Kd == null || DmtItem.Kd < 0)
                                    {
                                        DmtItem.M = null;
                                    }
                                    else if (DmtItem.Id != null && DmtItem.Kd != null && DmtItem.Ed != null)
                                    {
                                        double Cm = 0;
                                        if (DmtItem.Id <= 0.6)
                                        {
                                            // Math.Log is the natural logarithm and 0.4343·ln x
                                            // equals log10 x. This branch is therefore 0.14 +
                                            // 2.36·log10 Kd, and the one for Id ≥ 3 is 0.5 +
                                            // 2·log10 Kd.
                                            Cm = 0.14 + 1.024948 * Math.Log(DmtItem.Kd.Value);
                                        }

                                        if (DmtItem.Id >= 3D)
                                        {
                                            Cm = 0.5D + 0.8686D *
                                                Math.Log(DmtItem.Kd.Value);
                                        }

                                        if (DmtItem.Id > 0.6 && DmtItem.Id < 3D)
                                        {
                                            // For Id between 0.6 and 3 the intercept moves
                                            // linearly from 0.14 to 0.5 and the slope from 2.36 to
                                            // 2.0 (times log10 Kd), meeting both outer formulas at
                                            // their edges. With Id=1.84 and Kd=5: Ctr=0.326,
                                            // B1≈0.944, Cm≈0.326+0.944·1.609≈1.85.
                                            double Ctr = 0.14D + 0.15D * (DmtItem.Id.Value - 0.6D);
                                            double A1 = Ctr;
                                            double B1 = (2.5D - Ctr) * 0.4343D;
                                            Cm = A1 + B1 * Math.Log(DmtItem.Kd.Value);
                                        }

                                        // Checked after the Id bands, so any Kd above 10 overrides
                                        // them with 0.32 + 2.18·log10 Kd.
                                        if (DmtItem.Kd > 10D)
                                        {
                                            Cm = 0.32D + 0.9467740000000001 *
                                                Math.Log(DmtItem.Kd.Value);
                                        }
                                        // The 0.85 floor applies to the computed ratio only. A
                                        // manual ratio from the options replaces it afterwards
                                        // without any floor.
                                        Cm = Math.Max(0.85, Cm);
                                        if (dataOptions.DmtOptions.ManualRm())
                                        {
                                            Cm = dataOptions.DmtOptions.Rm.m * Math.Pow(DmtItem.Kd.Value, dataOptions.DmtOptions.Rm.n) + dataOptions.DmtOptions.Rm.k;
                                        }
                                        // M = Cm·Ed, capped at 999.9, and values under 0.01 become
                                        // null. The example gives 1.85·5.28 ≈ 9.8.
                                        DmtItem.M = (Cm * DmtItem.Ed);
                                        DmtItem.M = Math.Min(999.9D, DmtItem.M.Value);
                                        if (DmtItem.M < 0.01D)
                                        {
                                            DmtItem.M = null;
                                        }
                                    }
                                    if (DmtItem.Id != null)
                                    {
                                        if (DmtItem.Id <= dataOptions.DmtOptions.IdUpperLimit)
                                        {
                                            // Su = SigmaEff·m·Kd^n + k, with k added outside the
                                            // product. A negative result becomes 0.01 and the
                                            // value is capped at 9990.
                                            DmtItem.Su = (DmtItem.SigmaEff * dataOptions.DmtOptions.Su.m * Math.Pow(DmtItem.Kd.Value, dataOptions.DmtOptions.Su.n) + dataOptions.DmtOptions.Su.k);
                                            if (DmtItem.Su < 0)
                                            {
                                                DmtItem.Su = 0.01D;
                                            }
                                            DmtItem.Su = Math.Min(9990D, DmtItem.Su.Value);
                                        }
                                        else if (DmtItem.Id >= idMin4Phi)
                                        {
                                            if (DmtItem.Kd != null)
                                            {
                                                // Rows without thrust use a closed form in log10 Kd,
                                                // valid only for Kd strictly between 0.5 and 99. Kd
                                                // = 10 gives 28 + 14.6 − 2.1 = 40.5.
                                                if (methodPhi == 0)
                                                {
                                                    if (DmtItem.Kd > 0.5D && DmtItem.Kd < 99D)
                                                    {
                                                        double d2 = 0.4343 * Math.Log(DmtItem.Kd.Value);
                                                        DmtItem.PhiPk = 28D + 14.6D * d2 - 2.1D * d2 * d2;
                                                    }
                                                }
                                                else if (methodPhi == 1)
                                                {
                                                    // methodPhi 1 is set only by AddThrust, which runs
                                                    // only for rows with a thrust value. Stresses and P0
                                                    // are passed divided by 100.
                                                    if (DmtItem.Thrust != null)
                                                    {
                                                        // EvalPhiDm returns 0 when it cannot bracket a root
                                                        // or when the final Ko is negative. PhiPs then holds
                                                        // 0 rather than null.
                                                        DmtItem.PhiPs = EvalPhiDm(
                                                            DmtItem.Depth,
                                                            DmtItem.Thrust ?? 0,
                                                            DmtItem.SigmaEff / 100D,
                                                            DmtItem.Kd.Value,
                                                            DmtItem.Id.Value,
                                                            DmtItem.Uo / 100D,
                                                            DmtItem.P0.Value / 100D
                                                            );
                                                        // CalculatePhiBaligh returns degrees, and returns 0
                                                        // when PhiPs is not positive.
                                                        DmtItem.PhiAx = CalculatePhiBaligh(DmtItem.SigmaEff / 100D, DmtItem.PhiPs.Value);
                                                        // CalculateKo returns 0 for Id below 1.2 or for a
                                                        // non-positive phi. Because the method returns a
                                                        // plain double, KoQD always holds a number here and
                                                        // the null check below always passes.
                                                        DmtItem.KoQD = CalculateKo(DmtItem.Id.Value, DmtItem.Kd.Value, DmtItem.PhiPs.Value);
                                                        if (DmtItem.KoQD != null)
                                                        {
                                                            // OcrQD = (KoQD/(1 − sin PhiAx))^(1.25/sin PhiAx),
                                                            // with PhiAx passed to Math.Sin as it was returned
                                                            // above.
                                                            DmtItem.OcrQD = (Math.Pow(DmtItem.KoQD.Value / (1D - Math.Sin(DmtItem.PhiAx.Value)), 1.25D / Math.Sin(DmtItem.PhiAx.Value)));
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        // Set true only by AddThrust. It recomputes KoQD from
                                        // PhiPs for rows whose Id reaches idMin4Ko.
                                        if (koInSands)
                                        {
                                            try
                                            {
                                                if (DmtItem.Id != null)
                                                {
                                                    if (DmtItem.Id >= idMin4Ko)
                                                    {
                                                        if (DmtItem.Kd != null)
                                                        {
                                                            // With a thrust value methodPhi is 1, so PhiPs keeps
                                                            // the value from the branch above and is not
                                                            // evaluated a second time.
                                                            if (methodPhi != 1)
                                                            {
                                                                DmtItem.PhiPs = EvalPhiDm(
                                                                    DmtItem.Depth,
                                                                    DmtItem.Thrust ?? 0,
                                                                    DmtItem.SigmaEff / 100D,
                                                                    DmtItem.Kd.Value,
                                                                    DmtItem.Id.Value,
                                                                    DmtItem.Uo / 100D,
                                                                    DmtItem.P0.Value / 100D
                                                                    );
                                                            }
                                                            if (DmtItem.PhiPs != null)
                                                            {
                                                                // KoQD is computed from the current PhiPs even when
                                                                // that value is 0 from a failed search. CalculateKo
                                                                // then returns 0.
                                                                DmtItem.KoQD = CalculateKo(DmtItem.Id.Value, DmtItem.Kd.Value, DmtItem.PhiPs.Value);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                string message = ex.Message;
                                            }
                                        } /* if(koInSands)*/
                                    } /* if (DmtItem.Id != null) */
                                } /* if (DmtItem.CodRead == 100)*/
                            } /* if (DmtItem.P0 != null && DmtItem.SigmaEff > 0.01) */
                        } /* if (DmtItem.CodRead > 0)*/
                        #region SabbiaOCR
                        // Both flags are 1 only after AddThrust. This block therefore runs only
                        // for rows with a thrust value and lets KoQD-based OCR replace the
                        // curve-based Ocr and SigmaP.
                        if (methodOcr == 1 && methodPhi == 1)
                        {
                            if (DmtItem.Id != null)
                            {
                                if (DmtItem.PhiPs != null)
                                {
                                    // PhiPs must be above 5 and at most 65 degrees, and Ko must be
                                    // positive. That excludes the 0 returned by a failed
                                    // EvalPhiDm.
                                    if (DmtItem.PhiPs > 5 && DmtItem.PhiPs <= 65)
                                    {
                                        if (DmtItem.Ko != null)
                                        {
                                            if (DmtItem.Ko > 0)
                                            {
                                                // PhiAx is stored here in radians. Above 32 degrees
                                                // one third of the excess is removed, so PhiPs 38
                                                // becomes 36° ≈ 0.628 rad. At 32 or below PhiPs is
                                                // used unchanged.
                                                DmtItem.PhiAx = ((DmtItem.PhiPs.Value - ((DmtItem.PhiPs.Value - 32D) / 3D)) * Math.PI / 180D);
                                                if (DmtItem.PhiPs <= 32)
                                                {
                                                    DmtItem.PhiAx = (DmtItem.PhiPs.Value * Math.PI / 180D);
                                                }

                                                if (DmtItem.KoQD != null)
                                                {
                                                    // With PhiAx = 36° and KoQD = 0.6: 0.6/(1 − 0.588) ≈
                                                    // 1.456 raised to 1.25/0.588 ≈ 2.13 gives an OcrQD
                                                    // of about 2.22.
                                                    DmtItem.OcrQD = (Math.Pow(DmtItem.KoQD.Value / (1D - Math.Sin(DmtItem.PhiAx.Value)), 1.25D / Math.Sin(DmtItem.PhiAx.Value)));

                                                    if (DmtItem.OcrQD > 0)
                                                    {
                                                        // Only a positive OcrQD replaces Ocr and SigmaP.
                                                        // SigmaP is recomputed once SigmaV is set below.
                                                        DmtItem.SigmaPQD = (DmtItem.OcrQD * DmtItem.SigmaV);
                                                        DmtItem.Ocr = DmtItem.OcrQD;
                                                        DmtItem.SigmaP = DmtItem.SigmaPQD;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        #endregion SabbiaOCR
                        // Collects every reason to discard the interpreted values of this row. P0,
                        // Id, Ed and Kd themselves are kept.
                        bool filter = false;
                        if (DmtItem.P1.HasValue && DmtItem.P0.HasValue)
                        {
                            // A P1 not above P0 is nulled and flags the row. DeltaP then becomes
                            // null at the end of the iteration.
                            if (DmtItem.P1 <= DmtItem.P0)
                            {
                                DmtItem.P1 = null;
                                filter = true;
                            }
                        }

                        // Each threshold filter applies only when it is enabled, has a value and
                        // that value is positive. A row is flagged when its value is strictly
                        // below the threshold.
                        if (DmtItem.Id.HasValue && dataOptions.DmtOptions.IdFiltering && dataOptions.DmtOptions.IdFilterValue.HasValue)
                        {
                            if (dataOptions.DmtOptions.IdFilterValue.Value > 0 && DmtItem.Id.Value < dataOptions.DmtOptions.IdFilterValue.Value)
                            {
                                filter = true;
                            }
                        }

                        if (DmtItem.Ed.HasValue && dataOptions.DmtOptions.EdFiltering && dataOptions.DmtOptions.EdFilterValue.HasValue)
                        {
                            if (dataOptions.DmtOptions.EdFilterValue.Value > 0 && DmtItem.Ed.Value < dataOptions.DmtOptions.EdFilterValue.Value)
                            {
                                filter = true;
                            }
                        }

                        if (DmtItem.Kd.HasValue && dataOptions.DmtOptions.KdFiltering && dataOptions.DmtOptions.KdFilterValue.HasValue)
                        {
                            if (dataOptions.DmtOptions.KdFilterValue.Value > 0 && DmtItem.Kd.Value < dataOptions.DmtOptions.KdFilterValue.Value)
                            {
                                filter = true;
                            }
                        }

                        // Compares the OCR before the OCR.OCR scale factor is applied further
                        // down.
                        if (DmtItem.Ocr.HasValue && dataOptions.DmtOptions.OcrFiltering && dataOptions.DmtOptions.OcrFilterValue.HasValue)
                        {
                            if (dataOptions.DmtOptions.OcrFilterValue.Value > 0 && DmtItem.Ocr != null && DmtItem.Ocr.Value > 0 && DmtItem.Ocr.Value < dataOptions.DmtOptions.OcrFilterValue.Value)
                            {
                                filter = true;
                            }
                        }

                        // A flagged row loses every interpreted value and gets Soil −1. Gamma, Rho
                        // and the stresses computed earlier remain.
                        if (filter)
                        {
                            DmtItem.Ocr = null;
                            DmtItem.OcrQD = null;
                            DmtItem.Ko = null;
                            DmtItem.KoQD = null;
                            DmtItem.SigmaH = null;
                            DmtItem.SigmaTotalH = null;
                            DmtItem.M = null;
                            DmtItem.Su = null;
                            DmtItem.PhiPk = null;
                            DmtItem.PhiAx = null;
                            DmtItem.PhiPs = null;
                            DmtItem.Soil = -1;
                        }
                        if (DmtItem.Id != null)
                        {
                            if (DmtItem.Id > 0.1D)
                            {
                                if (DmtItem.Id < 99.9D)
                                {
                                    // LogId = 2.5 + 2.5·log10 Id, so Id 1 gives 2.5 and Id 10
                                    // gives 5.0. Id at or below 0.1, or at the 99.9 cap, gives
                                    // null.
                                    DmtItem.LogId = 2.5D + 1.08575 * Math.Log(DmtItem.Id.Value);
                                }
                                else
                                {
                                    DmtItem.LogId = null;
                                }
                            }
                            else
                            {
                                DmtItem.LogId = null;
                            }
                        }
                        else
                        {
                            DmtItem.LogId = null;
                        }

                        // Skipped when Uo is zero to avoid dividing by it. A P0 within 5% of Uo
                        // clears Id and LogId after the filters have already used Id.
                        if (DmtItem.Uo != 0)
                        {
                            if (DmtItem.P0 != null)
                            {
                                if (Math.Abs(DmtItem.P0.Value / DmtItem.Uo) < 1.05D)
                                {
                                    DmtItem.Id = null;
                                    DmtItem.LogId = null;
                                }
                            }
                        }
                        if (DmtItem.Kd != null)
                        {
                            // Kd was capped at 99.9 earlier, so a capped value is reported as 100.
                            if (DmtItem.Kd >= 99.9D)
                            {
                                DmtItem.Kd = 100D;
                            }
                        }
                        // SigmaV is the running total and SigmaPrimoV equals SigmaEff. Both are
                        // available only from this point in the iteration.
                        DmtItem.SigmaV = DmtItem.SigmaEff + DmtItem.Uo;
                        DmtItem.SigmaPrimoV = DmtItem.SigmaEff;
                        if (DmtItem.Ocr != null)
                        {
                            // Recomputes SigmaP from this row's SigmaV, replacing any product
                            // taken earlier in the iteration.
                            DmtItem.SigmaP = DmtItem.Ocr * DmtItem.SigmaV;
                        }
                        if (DmtItem.Ocr != null)
                        {
                            // The options' OCR factor scales the reported Ocr after SigmaP has
                            // been computed, so SigmaP uses the unscaled value.
                            DmtItem.Ocr *= dataOptions.DmtOptions.OCR.OCR;
                        }

                        // Negative values from the closed-form phi, which occur at small Kd,
                        // become null.
                        if (DmtItem.PhiPk != null)
                        {
                            if (DmtItem.PhiPk < 0)
                            {
                                DmtItem.PhiPk = null;
                            }
                        }
                        if (DmtItem.Id != null)
                        {
                            if (DmtItem.Kd != null)
                            {
                                if (DmtItem.M != null)
                                {
                                    // GetVsFromDmt bands by Id. Id 1.84 (third band), Kd 5, M 9.75
                                    // and Gamma 18 give gammac ≈ 1834.9 and Vs ≈
                                    // 1000·sqrt(9.75·4.5613·5^−0.7967/1834.9) ≈ 82.
                                    DmtItem.DmtVs = GetVsFromDmt((double)DmtItem.Id, (double)DmtItem.Kd, (double)DmtItem.M, DmtItem.Gamma);
                                }
                            }
                        }
                        if (DmtItem.Depth > 0D)
                        {
                            if (DmtItem.DmtVs != null)
                            {
                                // G0 = Gamma/9.81·Vs²·0.001, so the example gives about
                                // 1.835·6724·0.001 ≈ 12.3. A Vs of 0 from GetVsFromDmt gives G0 0,
                                // not null.
                                DmtItem.G0 = ((DmtItem.Gamma / 9.81) * System.Math.Pow(DmtItem.DmtVs.Value, 2D) * 0.001);
                            }
                            else
                            {
                                DmtItem.G0 = null;
                            }
                        }
                        else
                        {
                            DmtItem.G0 = null;
                        }
                        // Carries this row's final Gamma into the next iteration's fallback and
                        // stress step.
                        oldgamma = DmtItem.Gamma;
                        var soilonelij = Constants.SoilItems.FirstOrDefault(x => x.Description == DmtItem.SoilDescription);
                        // Cleared for every row on each run.
                        DmtItem.SoilColor = null;
                        if (DmtItem.P0 != null && DmtItem.P1 != null)
                        {
                            // Final DeltaP reflects any P1 nulled by the filter step. A negative
                            // difference is stored as null.
                            DmtItem.DeltaP = Math.Round(DmtItem.P1.Value - DmtItem.P0.Value, 2);
                            if (DmtItem.DeltaP.Value < 0)
                            {
                                DmtItem.DeltaP = null;
                            }
                        }
                        else
                        {
                            DmtItem.DeltaP = null;
                        }
                    }
                    // Runs after the whole loop, once Uo is known for every row.
                    CalculateRealEdIdUd(DmtItems, DeltaA.Value, DeltaB.Value);
                    return;
                }
            }
            else if (DmtItems != null)
            {
                // Reached when test, DeltaA or DeltaB is missing. It resets every derived value,
                // setting nullable results to null and stresses, Gamma and UdReal to 0, with Soil
                // −1. ListRho is left as it was.
                foreach (DmtElabItem DmtItem in DmtItems)
                {
                    DmtItem.PhiPk = null;
                    DmtItem.Ocr = null;
                    DmtItem.Ko = null;
                    DmtItem.Su = null;
                    DmtItem.P2 = null;
                    DmtItem.P1 = null;
                    DmtItem.P0 = null;
                    DmtItem.M = null;
                    DmtItem.LogId = null;
                    DmtItem.Kd = null;
                    DmtItem.IdReal = null;
                    DmtItem.Id = null;
                    DmtItem.EdReal = null;
                    DmtItem.Ed = null;
                    DmtItem.Gamma = 0D;
                    DmtItem.Ud = null;
                    DmtItem.SigmaH = null;
                    DmtItem.SigmaTotalH = null;
                    DmtItem.UdReal = 0D;
                    DmtItem.Uo = 0D;
                    DmtItem.SigmaV = 0D;
                    DmtItem.SigmaEff = 0D;
                    DmtItem.SigmaPrimoV = 0D;
                    DmtItem.Soil = -1;
                }
            }
        }

        /// <summary>
        /// Get the value of gamma in the point z.
        /// </summary>
        /// <param name="DmtItems"></param>
        /// <param name="z"></param>
        /// <returns></returns>
        public double GetGamma(ObservableCollection<DmtElabItem> DmtItems, double z)
        {
            double result = 0D;
            try
            {
                // Finds the smallest depth distance first, then the first row at exactly that
                // distance. Ties resolve to the earlier row in collection order.
                double minDelta = DmtItems.Min(x => Math.Abs(z - x.Depth));
                var som = DmtItems.FirstOrDefault(x => Math.Abs(z - x.Depth) == minDelta);
                if (som != null)
                {
                    result = som.Gamma;
                }
            }
            catch (Exception)
            {
                // An empty collection makes Min throw, and a null one throws as well. Both cases
                // return 0, the same value as a row whose Gamma is 0.
                return 0D;
            }
            return result;
        }

        /// <summary>
        /// Calculate the real value of IdReal, EdReal, Ud for reference of the zero settings
        /// </summary>
        /// <param name="DmtItems"></param>
        /// <param name="DeltaA"></param>
        /// <param name="DeltaB"></param>
        private void CalculateRealEdIdUd(ObservableCollection<DmtElabItem> DmtItems, double DeltaA, double DeltaB)
        {
            // Elab only calls this with a non-empty list, but the guard also covers direct calls.
            if (DmtItems.Count == 0)
            {
                return;
            }
            double Ed0 = 0D;
            double Id0 = 0D;
            for (int i = 0; i < DmtItems.Count; i++)
            {
                if (DmtItems[i].Ed != null)
                {
                    Ed0 = DmtItems[i].Ed.Value;
                    break;
                }
            }
            for (int j = 0; j < DmtItems.Count; j++)
            {
                if (DmtItems[j].Id != null)
                {
                    Id0 = DmtItems[j].Id.Value;
                    break;
                }
            }
            for (int i = 0; i < DmtItems.Count; i++)
            {
                DmtElabItem DmtItem = DmtItems[i];
                // Repeats Elab's offset rules without rounding, clamping, the Uo floor or the
                // Feeler override, so IdReal and EdReal can be negative or exceed the caps Elab
                // applies.
                double deltaA = (DmtItem.DeltaA ?? DeltaA);
                double deltaB = (DmtItem.DeltaB ?? DeltaB);
                bool flag = false;
                double Uo = 0.0;
                double p05 = 0.0;
                double? P0 = null;
                double? P1 = null;
                double? P2 = null;
                double? Id = null;
                double? Ed = null;
                // A missing or zero A leaves IdReal and EdReal null and UdReal 0 for the row.
                if (DmtItem.A != null && DmtItem.A.Value != 0.0)
                {
                    Uo = DmtItem.Uo;
                    P0 = (DmtItem.A - ZmAB + (deltaA + ZmCAL));
                    if (DmtItem.B != null && DmtItem.B.Value > 0.0)
                    {
                        // Same correction and 0.6 floor as in Elab, applied in the opposite
                        // argument order. Here a B of zero or less counts as absent, and B is not
                        // compared with A.
                        P0 = Math.Max(P0.Value * 0.6, coeffA * (DmtItem.A.Value - ZmAB + (deltaA + ZmCAL)) - coeffB * (DmtItem.B.Value - ZmAB - (deltaB - ZmCAL)));
                        P1 = (DmtItem.B - ZmAB - (deltaB - ZmCAL));
                        Ed = ((FactorEd * (P1 - P0) / 1000));
                        // Id is skipped when P0 equals Uo, to avoid a zero denominator.
                        if (P0 != Uo)
                        {
                            Id = ((P1 - P0) / (P0 - Uo));
                        }
                    }
                    else
                    {
                        // Marks an A-only row so that it cannot lower Ed0 or Id0.
                        flag = true;
                    }
                    if (DmtItem.C != null && DmtItem.C.Value != 0.0 && DmtItem.A != null)
                    {
                        // UdReal uses the same formula as Ud but without the water table
                        // condition. It stays 0 when C is absent or P0 equals Uo.
                        P2 = (DmtItem.C - ZmC + (deltaA + ZmCAL));
                        if (P0 != Uo)
                        {
                            p05 = (P2.Value - Uo) / (P0.Value - Uo);
                        }
                    }
                    if (!flag)
                    {
                        if (Ed != null && Ed < Ed0)
                        {
                            Ed0 = Ed.Value;
                        }
                        if (Id != null && Id < Id0)
                        {
                            Id0 = Id.Value;
                        }
                    }
                }
                // Overwrites all three values on every row, including rows where nothing was
                // computed.
                DmtItems[i].IdReal = Id;
                DmtItems[i].EdReal = Ed;
                DmtItems[i].UdReal = p05;
            }
        }

        #region UtilityMethods

        /// <summary>
        /// Controlla se ci sono dati Thrust
        /// </summary>
        /// <param name="DmtItems"></param>
        private bool CheckThrustData(ObservableCollection<DmtElabItem> DmtItems)
        {
            // True as soon as any row carries a thrust value. An empty collection gives false.
            return DmtItems.Any(x => x.Thrust != null);
        }

        private bool CheckThrustData(DmtElabItem DmtItem)
        {
            // Elab calls this per row to choose between AddThrust and RemoveThrust.
            return DmtItem.Thrust != null;
        }

        private void AddThrust()
        {
            // Thrust rows use the numeric phi search, lower the Id threshold for phi and Ko to
            // 1.2, and enable KoQD and the OCR override.
            methodPhi = 1;
            idMin4Phi = 1.2D;
            koInSands = true;
            idMin4Ko = idMin4Phi;
            methodOcr = 1;
        }

        private void RemoveThrust()
        {
            // Rows without thrust use the closed-form phi above Id 1.8 and disable the KoQD and
            // OCR override blocks.
            methodPhi = 0;
            idMin4Phi = 1.8D;
            koInSands = false;
            idMin4Ko = 0;
            methodOcr = 0;
        }

        /// <summary>
        /// Controlla se il valore di C è editabile
        /// </summary>
        /// <param name="DmtItems"></param>
        /// <returns></returns>
        private bool CheckCEditable(ObservableCollection<DmtElabItem> DmtItems)
        {
            // True as soon as any row has a non-zero C. A zero C counts as no reading.
            foreach (DmtElabItem DmtItem in DmtItems)
            {
                if (DmtItem.C != null && DmtItem.C.Value != 0D)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Calcola la percentuale dei dati di C presenti
        /// </summary>
        /// <param name="DmtItems"></param>
        /// <returns></returns>
        private double CReadingPercentage(ObservableCollection<DmtElabItem> DmtItems)
        {
            // Counts non-zero C readings over all rows. Three of four rows gives 0.75, and an
            // empty collection gives 0 instead of dividing by zero.
            int letture = 0;
            foreach (DmtElabItem DmtItem in DmtItems)
            {
                if (DmtItem.C != null && DmtItem.C.Value != 0D)
                {
                    letture++;
                }
            }
            if (DmtItems.Count != 0)
            {
                return (double)letture / (double)DmtItems.Count;
            }
            return 0D;
        }

        /// <summary>
        /// Classifica il terreno in base alla tabella 29.1 del Manuale Quinta Edizione.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="ed"></param>
        /// <returns></returns>
        private int ClassSoil(double? id, double? ed)
        {
            int index = 0;
            if (id != null && ed != null)
            {
                // Ed is multiplied by 10 before the comparison. Id is floored at 0.1 only for the
                // threshold curves; the 36/37 overrides below test the original id.
                double EDkpa = ed.Value * 10.0D;
                double IDC = id.Value;
                if (IDC < 0.1D)
                {
                    IDC = 0.1D;
                }
                int INDICEK;
                // Each boundary is 10^(a·ln Id + b), so the Ed limits rise with Id. At Id 1.84, ln
                // Id ≈ 0.61 and k1 ≈ 10^1.892 ≈ 78.
                double k1 = Math.Pow(10.0D, 0.2540655 * Math.Log(IDC) + 1.737D);
                double k2 = Math.Pow(10.0D, 0.2697003 * Math.Log(IDC) + 2.013D);
                double k3 = Math.Pow(10.0D, 0.2853351 * Math.Log(IDC) + 2.289D);
                double k4 = Math.Pow(10.0D, 0.3014042 * Math.Log(IDC) + 2.564D);

                // INDICEK counts how many of the four boundaries Ed reaches, giving 1 to 5.
                if (EDkpa < k1)
                {
                    INDICEK = 1;
                }
                else if (EDkpa < k2)
                {
                    INDICEK = 2;
                }
                else if (EDkpa < k3)
                {
                    INDICEK = 3;
                }
                else if (EDkpa < k4)
                {
                    INDICEK = 4;
                }
                else
                {
                    INDICEK = 5;
                }

                int XY;
                // Seven Id bands, with lower bounds 0.33, 0.6, 0.8, 1.2, 1.8 and 3.3, give XY from
                // 1 to 7.
                if (IDC < 0.33D)
                {
                    XY = 1;
                }
                else if (IDC < 0.6)
                {
                    XY = 2;
                }
                else if (IDC < 0.8)
                {
                    XY = 3;
                }
                else if (IDC < 1.2)
                {
                    XY = 4;
                }
                else if (IDC < 1.8)
                {
                    XY = 5;
                }
                else if (IDC < 3.3D)
                {
                    XY = 6;
                }
                else
                {
                    XY = 7;
                }
                // Codes 1 to 35 combine the bands. Id 1.84 and Ed 5.28 give 52.8 < 78, so INDICEK
                // 1, XY 6 and index 5·5 + 1 = 26.
                index = 5 * (XY - 1) + INDICEK;
                // A scaled Ed under 12 overrides the table: code 36 when id is below 0.1 and code
                // 37 otherwise.
                if (id < 0.1D && EDkpa < 12.0D)
                {
                    index = 36;
                }
                if (id >= 0.1D && EDkpa < 12.0D)
                {
                    index = 37;
                }
            }
            else
            {
                // Any missing Id or Ed gives −1, the same code the filter step uses for discarded
                // rows.
                index = -1;
            }
            return index;
        }

        /// <summary>
        /// Calcolo PhiPS.
        /// </summary>
        /// <param name="depth"></param>
        /// <param name="thrust"></param>
        /// <param name="sigmaEff"></param>
        /// <param name="kd"></param>
        /// <param name="id"></param>
        /// <param name="uo"></param>
        /// <param name="p0"></param>
        /// <returns></returns>
        private double EvalPhiDm(double depth, double thrust, double sigmaEff, double kd, double id, double uo, double p0)
        {
            double result = 0D;
            // BladeThickness is scaled by 1/10 for the areas and by 1/1000 for D. The depth ratio
            // QINN = depth/D therefore uses the second scale.
            double thickness = ThrustData.BladeThickness / 10D;
            double D = ThrustData.BladeThickness / 1000D;
            double width = ThrustData.BladeWidth / 10D;
            double bladeArea = thickness * width;
            double QINN = depth / D;
            double Q = sigmaEff / depth * 10.19D;
            // 0.785398… equals π/4, so this is a circle's area on DiamFrictionReducer minus a
            // strip of that diameter times the scaled blade thickness.
            double reducerArea = 0.7853981633974483 * System.Math.Pow(ThrustData.DiamFrictionReducer, 2D) - ThrustData.DiamFrictionReducer * thickness;
            double rodArea = 0.7853981633974483 * System.Math.Pow(ThrustData.RodDiameter, 2D);
            double phiLow = 1D;
            double Phil = phiLow;
            // Evaluates the residual at 1 degree as the fixed lower end of the search. Residual
            // means the angle from 2·atan(ratio), converted to degrees, minus the trial angle.
            double Ko = CalculateKo(id, kd, Phil);
            double Ngq = CalculateNgq(phiLow, QINN, Ko, ThrustData.DeltaToPhi);
            double P = Q * D * Ngq / 10D;
            // Every trial angle changes P through Ngq, and therefore changes the ratio. The
            // denominator 355·(p0 − uo) is zero when p0 equals uo.
            double ratio = (thrust + ThrustData.RodWeight * (depth + 2D)
                - rodArea * uo * 1.019D - bladeArea * P - reducerArea * P)
                / (355D * (p0 - uo));
            double diffLow = RadianToDegree(2D * Math.Atan(ratio)) - phiLow;
            double phiHigh = 51.5D;
            double diffHigh = 0D;
            bool bracketed = false;
            // Looks for an upper angle whose residual is not positive, starting at 51.5 and
            // stepping down. The search gives up and returns 0 if none is found.
            while (!bracketed)
            {
                Phil = phiHigh;
                Ko = CalculateKo(id, kd, Phil);
                // A non-positive Ko moves the upper angle down by 0.5. Reaching 42 or below ends
                // the search with 0.
                if (Ko > 0D)
                {
                    Ngq = CalculateNgq(phiHigh, QINN, Ko, ThrustData.DeltaToPhi);
                    P = Q * D * Ngq / 10D;
                    ratio = (thrust + ThrustData.RodWeight * (depth + 2D)
                        - rodArea * uo * 1.019D - bladeArea * P - reducerArea * P) / (355D * (p0 - uo));
                    diffHigh = RadianToDegree(2D * Math.Atan(ratio)) - phiHigh;
                    if (diffHigh <= 0D)
                    {
                        bracketed = true;
                    }
                    else
                    {
                        // A positive residual moves the upper angle down by 5. From 51.5 the tries
                        // are 46.5, 41.5, 36.5, 31.5 and 26.5; the next step, 21.5, returns 0.
                        phiHigh -= 5D;
                        if (phiHigh < 25D)
                        {
                            return result;
                        }
                    }
                }
                else
                {
                    phiHigh -= 0.5D;
                    if (phiHigh <= 42D)
                    {
                        return result;
                    }
                }
            }
            double phiMid = 0D;
            // Up to 15 halvings. Each new trial angle averages phiHigh with the previous trial,
            // not with phiLow, and the first trial is phiHigh/2.
            for (int i = 1; i <= 15; i++)
            {
                phiMid = (phiHigh + phiMid) / 2D;
                Phil = phiMid;
                Ko = CalculateKo(id, kd, Phil);
                Ngq = CalculateNgq(phiMid, QINN, Ko, ThrustData.DeltaToPhi);
                P = Q * D * Ngq / 10D;
                ratio = (thrust + ThrustData.RodWeight * (depth + 2D)
                    - rodArea * uo * 1.019D - bladeArea * P - reducerArea * P) / (355D * (p0 - uo));
                double diffMid = RadianToDegree(2D * Math.Atan(ratio)) - phiMid;
                // A residual within 0.05 degrees is accepted, but only if Ko is not negative;
                // otherwise the method returns 0.
                if (Math.Abs(diffMid) <= 0.05D)
                {
                    return Ko >= 0D ? phiMid : result;
                }
                // Keeps the bracket on the side where the residual changes sign, using diffLow's
                // sign to decide which end moves.
                if (diffLow < 0D)
                {
                    if (diffMid < 0D)
                    {
                        phiLow = phiMid;
                        diffLow = diffMid;
                    }
                    else if (diffMid == 0D)
                    {
                        return Ko >= 0D ? phiMid : result;
                    }
                    else if (diffMid > 0D)
                    {
                        phiHigh = phiMid;
                        diffHigh = diffMid;
                    }
                }
                else
                {
                    if (diffLow == 0D)
                    {
                        return Ko >= 0D ? phiLow : result;
                    }
                    if (diffLow > 0D)
                    {
                        if (diffMid < 0D)
                        {
                            phiHigh = phiMid;
                            diffHigh = diffMid;
                        }
                        else if (diffMid == 0D)
                        {
                            return Ko >= 0D ? phiMid : result;
                        }
                        else if (diffMid > 0D)
                        {
                            phiLow = phiMid;
                            diffLow = diffMid;
                        }
                    }
                }
            }
            // After 15 passes without convergence, the last trial is returned only if the bracket
            // ends still differ in sign.
            if (diffLow > 0D && diffHigh < 0D)
            {
                return Ko >= 0D ? phiMid : result;
            }
            return result;
        }

        private double RadianToDegree(double angle)
        {
            return angle * (180.0 / System.Math.PI);
        }

        private double DegreeToRadian(double angle)
        {
            return System.Math.PI * angle / 180.0;
        }

        /// <summary>
        /// Calcolo Phi Baligh
        /// </summary>
        /// <param name="sigmaEff"></param>
        /// <param name="phi"></param>
        /// <returns></returns>
        private double CalculatePhiBaligh(double sigmaEff, double phi)
        {
            double PhiAx = 0;
            if (phi > 0)
            {
                // phi is in degrees. The result is atan(tan phi + 0.105·log10(sigmaEff·(1 + sin
                // phi)) − 0.046) in degrees. With phi 36 and sigmaEff 1 this gives atan(0.7016) ≈
                // 35.1.
                double X = sigmaEff * (1.0D + Math.Sin(DegreeToRadian(phi)));
                double Y = Math.Tan(DegreeToRadian(phi));
                PhiAx = RadianToDegree(Math.Atan(Y + 0.105 * Math.Log10(X) - 0.046));
            }

            return PhiAx;
        }

        /// <summary>
        /// Calcolo K0
        /// </summary>
        /// <param name="id"></param>
        /// <param name="kd"></param>
        /// <param name="phi"></param>
        /// <returns></returns>
        private double CalculateKo(double id, double kd, double phi)
        {
            double Ko = 0;
            // Id below 1.2 or a non-positive phi gives 0, which EvalPhiDm's upper-angle search
            // treats as failure.
            if (id >= 1.2D && phi > 0)
            {
                double phi1 = phi;
                if (phi > 32D)
                {
                    // Angles above 32 degrees lose a third of their excess, so 36 becomes about
                    // 34.67. sin 34.67 ≈ 0.569 gives SS ≈ 0.431.
                    phi1 = phi - ((phi - 32D) / 3D);
                }
                double SS = 1.0D - Math.Sin(DegreeToRadian(phi1));
                Ko = 717D * Math.Pow(SS, 2D);
                Ko += (86D * kd - 152D) * SS;
                Ko -= (23D * kd + 40D);
                // Ko = (717·SS² + (86·kd − 152)·SS − (23·kd + 40))/(717·SS − 192). With SS 0.431
                // and kd 5: (133.3 + 119.9 − 155)/117.2 ≈ 0.84. The denominator approaches zero as
                // the reduced angle nears about 47 degrees.
                Ko /= 717D * SS - 192D;
            }
            return Ko;
        }

        /// <summary>
        /// Calcolo capacità portante dinamica metodo di Mayerhof.
        /// </summary>
        /// <param name="phil"></param>
        /// <param name="db"></param>
        /// <param name="ko"></param>
        /// <param name="deltaPhi"></param>
        /// <returns></returns>
        private double CalculateNgq(double phil, double db, double ko, double deltaPhi)
        {
            double Alfa = DegreeToRadian(phil);
            // The 82 degree angle is fixed. Fi scales the trial angle by deltaPhi, and the failure
            // angle from CalculateAngleGamma feeds Omega and the cosine terms.
            double Beta = DegreeToRadian(82D);
            double Fi = deltaPhi * Alfa;
            double Teta = Alfa;
            double num = CalculateAngleGamma(Fi, deltaPhi, Alfa);
            double Omega = DegreeToRadian(180.0) - Beta - num + Teta;
            double CosBeta = Math.Cos(Beta);
            double CosAlfa = Math.Cos(Alfa);
            double SinAlfa = Math.Sin(Alfa);
            double CosTeta = Math.Cos(Teta);
            double SinTeta = Math.Sin(Teta);
            double CosAlfaMenoGamma = Math.Cos(num - Alfa);
            double TanAlfa = SinAlfa / CosAlfa;
            double MolT = CosAlfaMenoGamma / (CosAlfa * CosBeta);
            double ExpDecre = 0.5D * SinTeta * MolT * Math.Exp(Omega * TanAlfa);
            double Ald1 = Math.Cos(Beta - Fi) / Math.Cos(Fi) * (1.0D + SinAlfa * Math.Sin(2.0D * num - Alfa)) / (CosAlfa * CosAlfaMenoGamma);
            double MolT2 = 0.25D * Math.Pow(MolT, 2D);
            double Ctr = 1.0D / (1.0D + 9.0D * Math.Pow(TanAlfa, 2D));
            double FF1 = 3 * TanAlfa * (Math.Exp(3.0D * Omega * TanAlfa) * CosTeta - Math.Cos(Omega - Teta));
            double FF2 = Math.Exp(3.0D * Omega * TanAlfa) * SinTeta + Math.Sin(Omega - Teta);
            double Ald2 = 0.75D * MolT * Math.Pow(CosTeta, 2D) * Math.Exp(2.0D * Omega * TanAlfa) * (db - 0.6667D * ExpDecre);
            double Ald3 = Math.Pow(db - ExpDecre, 2D) * (db + 2.0D * ExpDecre) / MolT;
            double Ald4 = Math.Pow(db, 3D) / MolT;
            double FF = Ctr * (FF1 + FF2);
            // None of the terms depend on ko, which enters only through Ald3 and Ald4, so the
            // result is linear in ko for a given angle. db is the depth ratio that EvalPhiDm
            // passes in.
            return Ald1 * ((MolT2 * FF) + Ald2 - (ko * Ald3) + (ko * Ald4)) - Math.Sin(Beta) / (CosBeta * 4.0D);
        }

        /// <summary>
        /// Angolo di rottura Gamma
        /// </summary>
        /// <param name="d"></param>
        /// <param name="dp"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        private double CalculateAngleGamma(double d, double dp, double p)
        {
            // A deltaPhi of exactly 0.5 uses a closed form and skips the other special cases and
            // the bisection.
            if (dp == 0.5)
            {
                return System.Math.Atan((System.Math.Sin(p) + System.Math.Sqrt(1.0D + 2.0D * System.Math.Cos(p))) / (2.0D + System.Math.Cos(p)));
            }
            if (d == 0D)
            {
                // 0.7854 ≈ π/4, so a zero Fi gives π/4 + p/2 radians.
                return 0.7854D + p / 2D;
            }
            if (d == p)
            {
                return 0.0D;
            }
            // Bisects CalculateF over 0 to 1.57 radians, keeping c as the residual at the lower
            // end.
            double a = 0D;
            double b = 1.57D;
            double c = CalculateF(a, p, d);
            CalculateF(b, p, d);
            double mid;
            for (int i = 1; i <= 15; i++)
            {
                mid = (a + b) / 2D;
                // With finite values the interval halves each pass, so the width falls below
                // 0.0017 by the eleventh pass (1.57/2^10 ≈ 0.00153). The fallback below is reached
                // only if halving stops.
                if (Math.Abs(a - b) < 0.0017D)
                {
                    return mid;
                }
                double fMid = CalculateF(mid, p, d);
                if (c < 0D)
                {
                    if (fMid < 0D)
                    {
                        a = mid;
                        c = fMid;
                    }
                    else
                    {
                        if (fMid == 0D)
                        {
                            return mid;
                        }
                        if (fMid > 0D)
                        {
                            b = mid;
                        }
                    }
                }
                else
                {
                    if (c == 0D)
                    {
                        return a;
                    }
                    if (c <= 0D) continue;
                    if (fMid < 0D)
                    {
                        b = mid;
                    }
                    else
                    {
                        if (fMid == 0D)
                        {
                            return mid;
                        }
                        if (fMid > 0D)
                        {
                            a = mid;
                            c = fMid;
                        }
                    }
                }
            }
            // An empirical fallback in radians, linear in p.
            return p / 5D + 0.54105D;
        }

        private double CalculateF(double g, double p, double d)
        {
            // tan d·(1 + sin p·sin(2g − p)) − sin p·cos(2g − p). The bisection above looks for the
            // g where this becomes zero.
            return System.Math.Sin(d) / System.Math.Cos(d) * (1.0D + System.Math.Sin(p) * System.Math.Sin(2.0D * g - p)) - System.Math.Sin(p) * System.Math.Cos(
                2.0D * g - p);
        }

        /// <summary>
        /// Calcola la velocità delle onde di taglio (Vs) da DMT.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="kd"></param>
        /// <param name="m"></param>
        /// <param name="gamma"></param>
        /// <returns></returns>
        private double GetVsFromDmt(double id, double kd, double m, double gamma)
        {
            double result = 0;
            // A zero Id, Kd or M gives 0.
            if (id * kd * m != 0)
            {
                // Converts gamma with the same 1000/9.81 factor that Elab uses for Rho.
                double gammac = 1000D * gamma / 9.81D;
                // Id bands at 0.6 and 1.8 choose the coefficient and Kd exponent. Vs =
                // 1000·sqrt(m·c·kd^e/gammac).
                if (id < 0.6D)
                {
                    result = (1000.0D * Math.Pow(m * 26.177D * Math.Pow(kd, -1.0066D) / gammac, 0.5D));
                }
                else if (id < 1.8D)
                {
                    result = (1000.0D * Math.Pow(m * 15.686D * Math.Pow(kd, -0.921D) / gammac, 0.5D));
                }
                else
                {
                    result = (1000.0D * Math.Pow(m * 4.5613D * Math.Pow(kd, -0.7967D) / gammac, 0.5D));
                }
            }
            return result;
        }

        #endregion UtilityMethods

        #endregion Calculus

        #region XmlSerializer

        public XmlSchema GetSchema()
        {
            // Returns null, as IXmlSerializable implementations conventionally do.
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            List<DmtItem> tempDmtList = new List<DmtItem>();
            // Consumes the enclosing start tag, so the loop below starts at the first child.
            reader.MoveToContent();
            reader.ReadStartElement();
            // Stops only at an end element named Dmt, so the enclosing element must have that
            // name.
            while (!(reader.NodeType == XmlNodeType.EndElement && reader.Name == "Dmt"))
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        case "ZmCAL":
                            // Doubles are parsed with the US culture. Text that fails to parse
                            // leaves the current value, such as the constructor default, in place.
                            if (double.TryParse(reader.ReadElementContentAsString(), NumberStyles.Number,
                                Constants.CultureUS, out double ZmCAL))
                                this.ZmCAL = ZmCAL;
                            break;
                        case "ZmAB":
                            if (double.TryParse(reader.ReadElementContentAsString(), NumberStyles.Number,
                                Constants.CultureUS, out double ZmAB))
                                this.ZmAB = ZmAB;
                            break;
                        case "ZmC":
                            if (double.TryParse(reader.ReadElementContentAsString(), NumberStyles.Number,
                                Constants.CultureUS, out double ZmC))
                                this.ZmC = ZmC;
                            break;
                        case "So":
                        // Accepts either spelling of the tag.
                        case "S0":
                            if (double.TryParse(reader.ReadElementContentAsString(), NumberStyles.Number,
                                Constants.CultureUS, out double S0))
                                this.So = S0;
                            break;
                        case "GammaTop":
                            if (double.TryParse(reader.ReadElementContentAsString(), NumberStyles.Number,
                                Constants.CultureUS, out double GammaTop))
                                this.GammaTop = GammaTop;
                            break;
                        case "Remark":
                            this.Remark = reader.ReadElementContentAsString();
                            break;
                        case "DeltaA":
                            // Only integer text is accepted. Anything else, such as 12.5, stores 0
                            // instead of leaving the value null.
                            if (int.TryParse(reader.ReadElementContentAsString(), NumberStyles.Integer,
                                Constants.CultureUS, out int vala))
                                DeltaA = vala;
                            else
                                DeltaA = 0;
                            break;
                        case "DeltaB":
                            if (int.TryParse(reader.ReadElementContentAsString(), NumberStyles.Integer,
                                Constants.CultureUS, out int valb))
                                DeltaB = valb;
                            else
                                DeltaB = 0;
                            break;
                        case "Thrust":
                            this.HasThrust = reader.ReadElementContentAsBoolean();
                            break;
                        case "ThrustData":
                            // Replaces the option-seeded geometry with a fresh default ThrustData,
                            // then overwrites each value whose attribute parses. Missing
                            // attributes keep ThrustData's own defaults.
                            this.ThrustData = new ThrustData();
                            string att = reader.GetAttribute("BladeThickness");
                            if (!string.IsNullOrEmpty(att) && double.TryParse(att, NumberStyles.Number, Constants.CultureUS, out double BladeThickness))
                                this.ThrustData.BladeThickness = BladeThickness;
                            att = reader.GetAttribute("BladeWidth");
                            if (!string.IsNullOrEmpty(att) && double.TryParse(att, NumberStyles.Number, Constants.CultureUS, out double BladeWidth))
                                this.ThrustData.BladeWidth = BladeWidth;
                            att = reader.GetAttribute("DiamFrictionReducer");
                            if (!string.IsNullOrEmpty(att) && double.TryParse(att, NumberStyles.Number, Constants.CultureUS, out double DiamFrictionReducer))
                                this.ThrustData.DiamFrictionReducer = DiamFrictionReducer;
                            att = reader.GetAttribute("DeltaToPhi");
                            if (!string.IsNullOrEmpty(att) && double.TryParse(att, NumberStyles.Number, Constants.CultureUS, out double DeltaToPhi))
                                this.ThrustData.DeltaToPhi = DeltaToPhi;
                            att = reader.GetAttribute("RodWeight");
                            if (!string.IsNullOrEmpty(att) && double.TryParse(att, NumberStyles.Number, Constants.CultureUS, out double RodWeight))
                                this.ThrustData.RodWeight = RodWeight;
                            att = reader.GetAttribute("RodDiameter");
                            if (!string.IsNullOrEmpty(att) && double.TryParse(att, NumberStyles.Number, Constants.CultureUS, out double RodDiameter))
                                this.ThrustData.RodDiameter = RodDiameter;
                            // Attributes are read without moving the reader, so this moves past
                            // the start tag. Its children, if any, are visited by the loop.
                            reader.Read();
                            break;
                        case "DatiDMT":
                            // Starts collecting readings. The list is assigned to DmtList only on
                            // this element's closing tag.
                            tempDmtList = new List<DmtItem>();
                            reader.Read();
                            break;
                        case "DatoDMT":
                            DmtItem itemDmt = new DmtItem();
                            // Z is mandatory. A missing or malformed depth makes double.Parse
                            // throw, and the exception leaves ReadXml.
                            itemDmt.Depth = double.Parse(reader.GetAttribute("Z"), Constants.CultureUS);
                            string azs = reader.GetAttribute("A");
                            if (!string.IsNullOrEmpty(azs))
                            {
                                // A, B, C and the row offsets are parsed as integers in the
                                // current culture. Fractional text throws, while empty or missing
                                // attributes leave the value null.
                                itemDmt.A = int.Parse(azs);
                            }
                            string timeA = reader.GetAttribute("TIME_A");
                            if (!string.IsNullOrEmpty(timeA))
                            {
                                itemDmt.TimeA = double.Parse(timeA, Constants.CultureUS);
                            }
                            string bzs = reader.GetAttribute("B");
                            if (!string.IsNullOrEmpty(bzs))
                            {
                                itemDmt.B = int.Parse(bzs);
                            }
                            string timeB = reader.GetAttribute("TIME_B");
                            if (!string.IsNullOrEmpty(timeB))
                            {
                                itemDmt.TimeB = double.Parse(timeB, Constants.CultureUS);
                            }
                            string czs = reader.GetAttribute("C");
                            if (!string.IsNullOrEmpty(czs))
                            {
                                itemDmt.C = int.Parse(czs);
                            }
                            string timeStart = reader.GetAttribute("TIME_START");
                            if (!string.IsNullOrEmpty(timeStart))
                            {
                                // Paired with WriteXml's sortable "s" format.
                                itemDmt.TimeStart = DateTime.Parse(timeStart, Constants.CultureUS);
                            }
                            string thrust = reader.GetAttribute("THRUST");
                            if (!string.IsNullOrEmpty(thrust))
                            {
                                itemDmt.Thrust = double.Parse(thrust, Constants.CultureUS);
                            }
                            string aDelta = reader.GetAttribute("DeltaA");
                            if (!string.IsNullOrEmpty(aDelta))
                            {
                                itemDmt.DeltaA = int.Parse(aDelta);
                            }
                            string bDelta = reader.GetAttribute("DeltaB");
                            if (!string.IsNullOrEmpty(bDelta))
                            {
                                itemDmt.DeltaB = int.Parse(bDelta);
                            }
                            tempDmtList.Add(itemDmt);
                            reader.Read();
                            break;
                        default:
                            // Unknown elements are entered rather than skipped, so their children
                            // are still matched by name.
                            reader.Read();
                            break;
                    } /* switch (reader.Name) */
                } /* if (reader.NodeType == XmlNodeType.Element)*/
                else
                {
                    // A closing DatiDMT tag commits the collected readings. Any other end tag or
                    // non-element node is just stepped over.
                    if (reader.Name == "DatiDMT")
                    {
                        DmtList = tempDmtList;
                        tempDmtList = new List<DmtItem>();
                    }
                    reader.Read();
                }
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            // Writes the zeros, So and GammaTop unconditionally, in a fixed order. ReadXml matches
            // by name, so the order is not required when reading.
            writer.WriteStartElement("ZmCAL");
            writer.WriteValue(this.ZmCAL);
            writer.WriteEndElement();
            writer.WriteStartElement("ZmAB");
            writer.WriteValue(this.ZmAB);
            writer.WriteEndElement();
            writer.WriteStartElement("ZmC");
            writer.WriteValue(this.ZmC);
            writer.WriteEndElement();
            writer.WriteStartElement("So");
            writer.WriteValue(this.So);
            writer.WriteEndElement();
            writer.WriteStartElement("GammaTop");
            writer.WriteValue(this.GammaTop);
            writer.WriteEndElement();
            // Optional elements are written only when they have a value, and ReadXml leaves the
            // matching properties untouched when they are absent.
            if (!string.IsNullOrEmpty(Remark))
            {
                writer.WriteStartElement("Remark");
                writer.WriteValue(Remark);
                writer.WriteEndElement();
            }
            if (DeltaA != null && DeltaA != null)
            {
                writer.WriteStartElement("DeltaA");
                writer.WriteValue(DeltaA.Value);
                writer.WriteEndElement();
            }
            if (DeltaB != null && DeltaB != null)
            {
                writer.WriteStartElement("DeltaB");
                writer.WriteValue(DeltaB.Value);
                writer.WriteEndElement();
            }
            // Thrust and ThrustData are written only when HasThrust is set. Reading such a file
            // back keeps the option-seeded ThrustData.
            if (HasThrust)
            {
                writer.WriteStartElement("Thrust");
                writer.WriteValue(HasThrust);
                writer.WriteEndElement();
                if (HasThrust && ThrustData != null)
                {
                    writer.WriteStartElement("ThrustData");
                    // The "f2" format keeps two decimals, so geometry values with more precision
                    // are rounded on a save and reload.
                    writer.WriteAttributeString("BladeThickness", this.ThrustData.BladeThickness.ToString("f2", Constants.CultureUS));
                    writer.WriteAttributeString("BladeWidth", ThrustData.BladeWidth.ToString("f2", Constants.CultureUS));
                    writer.WriteAttributeString("DiamFrictionReducer", ThrustData.DiamFrictionReducer.ToString("f2", Constants.CultureUS));
                    writer.WriteAttributeString("DeltaToPhi", ThrustData.DeltaToPhi.ToString("f2", Constants.CultureUS));
                    writer.WriteAttributeString("RodWeight", ThrustData.RodWeight.ToString("f2", Constants.CultureUS));
                    writer.WriteAttributeString("RodDiameter", ThrustData.RodDiameter.ToString("f2", Constants.CultureUS));
                    writer.WriteEndElement();
                }
            }
            // An empty list writes no DatiDMT element, and ReadXml then keeps its own empty list.
            if (DmtList.Count > 0)
            {
                writer.WriteStartElement("DatiDMT");
                foreach (var item in DmtList)
                {
                    writer.WriteStartElement("DatoDMT");
                    // Depth is rounded to two decimals, matching the rounding Elab applies.
                    writer.WriteAttributeString("Z", item.Depth.ToString("f2", Constants.CultureUS));
                    if (item.A != null)
                    {
                        // Integer readings and offsets use ToString without a culture, matching
                        // ReadXml's int.Parse calls.
                        writer.WriteAttributeString("A", item.A.ToString());
                    }
                    if (item.TimeA != null)
                    {
                        writer.WriteAttributeString("TIME_A", item.TimeA.Value.ToString("f2", Constants.CultureUS));
                    }
                    if (item.B != null)
                    {
                        writer.WriteAttributeString("B", item.B.Value.ToString());
                    }
                    if (item.TimeB != null)
                    {
                        writer.WriteAttributeString("TIME_B", item.TimeB.Value.ToString("f2", Constants.CultureUS));
                    }
                    if (item.C != null)
                    {
                        writer.WriteAttributeString("C", item.C.Value.ToString());
                    }
                    if (item.TimeStart != null)
                    {
                        // The sortable "s" format has no fraction or time zone, so sub-second
                        // parts are lost on reload.
                        writer.WriteAttributeString("TIME_START", item.TimeStart.Value.ToString("s"));
                    }
                    if (item.Thrust != null)
                    {
                        writer.WriteAttributeString("THRUST", item.Thrust.Value.ToString("f2", Constants.CultureUS));
                    }
                    if (item.DeltaA != null)
                    {
                        writer.WriteAttributeString("DeltaA", item.DeltaA.Value.ToString());
                    }
                    if (item.DeltaB != null)
                    {
                        writer.WriteAttributeString("DeltaB", item.DeltaB.Value.ToString());
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
        }

        #endregion XmlSerializer
    }
}
