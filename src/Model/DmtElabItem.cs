/*
 * Holds the readings and derived results for one sounding row as observable properties, and turns
 * the raw A, B and C readings into corrected pressures, indices and a soil code. Setters store a
 * value only when it differs and then raise change notifications so bound views refresh. Each
 * pressure also has a Display twin that converts to and from the input unit through the current
 * general options. ElabSample is the calculation path: it sets CodRead, Uo, P0, P1, DeltaP, P2,
 * Ud, Id and Ed in that order, each step using the earlier ones, and then calls ClassSoil, whose
 * code DescrGamma turns into SoilDescription.
 */
using GalaSoft.MvvmLight;
using static Sdmt.BusinessObjects.ReportDataSource;
using System;
using System.Linq;

namespace Sdmt.Model
{
    /// <summary>
    /// Data of one row
    /// </summary>
    public class DmtElabItem : ObservableObject
    {
        private bool invalidRow;
        /// <summary>
        /// Sample has no valid data
        /// </summary>
        public bool InvalidRow
        {
            get { return invalidRow; }
            set
            {
                // Comparing before assigning means that setting the same value again raises no
                // notification; most setters in this class follow this pattern, and for nullable
                // values a null to non-null change counts as a difference.
                if (invalidRow != value)
                {
                    invalidRow = value;
                    RaisePropertyChanged("InvalidRow");
                }
            }
        }

        private string errorMsg;
        public string ErrorMsg
        {
            get { return errorMsg; }
            set
            {
                if (errorMsg != value)
                {
                    errorMsg = value;
                    RaisePropertyChanged("ErrorMsg");
                }
            }
        }

        private double depth;
        /// <summary>
        /// Depth through the sounding
        /// </summary>
        public double Depth
        {
            get { return depth; }
            set
            {
                if (depth != value)
                {
                    depth = value;
                    RaisePropertyChanged("Depth");
                }
            }
        }
        private double zabs;
        /// <summary>
        /// Absolute depth of each test
        /// </summary>
        public double Zabs
        {
            get { return zabs; }
            set
            {
                if (zabs != value)
                {
                    zabs = value;
                    RaisePropertyChanged("Zabs");
                }
            }
        }

        private double? a;
        private double? timeA;
        /// <summary>
        /// Push pressure A
        /// </summary>
        public double? A
        {
            get { return a; }
            set
            {
                if (a != value)
                {
                    a = value;
                    RaisePropertyChanged("A");
                    // DisplayA is computed from the same field, so it is announced as well;
                    // without this, a view bound to DisplayA would keep showing the old converted
                    // value after A changes.
                    RaisePropertyChanged("DisplayA");
                }
            }
        }
        /// <summary>
        /// The getter multiplies the stored value by the current conversion factor, and the setter
        /// divides it back out through the inverse factor, so both read the options on every call;
        /// a null stays null both ways.
        /// </summary>
        public double? DisplayA
        {
            get
            {
                if (!a.HasValue) return a;
                return a.Value * CurrentOptions.GeneralOptions.PressurekPaToInput;
            }
            set
            {
                // Input is converted and then rounded to a whole number in the stored unit. For
                // example, with a factor of 10, typing 1.25 gives 12.5, which Math.Round's default
                // to-even rounding turns into 12, not 13.
                double? roundValue = value.HasValue ? Math.Round(value.Value * CurrentOptions.GeneralOptions.PressureInputTokPa) : value;

                if (a != roundValue)
                {
                    a = roundValue;
                    // Only this display setter clears the matching time when the pressure is
                    // emptied; setting A to null directly leaves TimeA as it was.
                    if (!a.HasValue) TimeA = null;
                    RaisePropertyChanged("DisplayA");
                    RaisePropertyChanged("A");
                }
            }
        }
        /// <summary>
        /// Push pressure A time
        /// </summary>
        public double? TimeA
        {
            get { return timeA; }
            set
            {
                if (timeA != value)
                {
                    timeA = value;
                    RaisePropertyChanged("TimeA");
                }
            }
        }


        private double? b;
        private double? timeB;
        /// <summary>
        /// Push pressure B
        /// </summary>
        public double? B
        {
            get { return b; }
            set
            {
                if (b != value)
                {
                    b = value;
                    RaisePropertyChanged("B");
                    RaisePropertyChanged("DisplayB");
                }
            }
        }
        public double? DisplayB
        {
            get
            {
                if (!b.HasValue) return b;
                return b.Value * CurrentOptions.GeneralOptions.PressurekPaToInput;
            }
            set
            {
                double? roundValue = value.HasValue ? Math.Round(value.Value * CurrentOptions.GeneralOptions.PressureInputTokPa) : value;

                if (b != roundValue)
                {
                    b = roundValue;
                    if (!b.HasValue) TimeB = null;
                    RaisePropertyChanged("DisplayB");
                    RaisePropertyChanged("B");
                }
            }
        }


        /// <summary>
        /// Push pressure B time
        /// </summary>
        public double? TimeB
        {
            get { return timeB; }
            set
            {
                if (timeB != value)
                {
                    timeB = value;
                    RaisePropertyChanged("TimeB");
                    // TimeAB is recomputed only when TimeB changes, as TimeB minus TimeA; if
                    // either is null the nullable subtraction yields null. For example, TimeA 15
                    // and TimeB 40 give TimeAB 25.
                    TimeAB = TimeB - TimeA;
                }
            }
        }

        private double? timeAB;
        /// <summary>
        /// Push pressure de delta time
        /// </summary>
        public double? TimeAB
        {
            get { return timeAB; }
            set
            {
                if (timeAB != value)
                {
                    timeAB = value;
                    RaisePropertyChanged("TimeAB");
                }
            }
        }

        private double? c;
        /// <summary>
        /// Pressure C
        /// </summary>
        public double? C
        {
            get { return c; }
            set
            {
                if (c != value)
                {
                    c = value;
                    RaisePropertyChanged("C");
                    RaisePropertyChanged("DisplayC");
                }
            }
        }
        public double? DisplayC
        {
            get
            {
                if (!c.HasValue) return c;
                return c.Value * CurrentOptions.GeneralOptions.PressurekPaToInput;
            }
            // Same conversion and whole-number rounding as DisplayA, but C has no linked time, so
            // clearing it clears nothing else.
            set
            {
                double? roundValue = value.HasValue ? Math.Round(value.Value * CurrentOptions.GeneralOptions.PressureInputTokPa) : value;

                if (c != roundValue)
                {
                    c = roundValue;
                    RaisePropertyChanged("DisplayC");
                    RaisePropertyChanged("C");
                }
            }
        }

        private DateTime? timeStart;
        /// <summary>
        /// Test Time
        /// </summary>
        public DateTime? TimeStart
        {
            get { return timeStart; }
            set
            {
                if (timeStart != value)
                {
                    timeStart = value;
                    RaisePropertyChanged("TimeStart");
                }
            }
        }

        private double? thrust;
        /// <summary>
        /// Vertical thrust
        /// </summary>
        public double? Thrust
        {
            get { return thrust; }
            set {
                if (thrust != value)
                {
                    thrust = value;
                    RaisePropertyChanged("Thrust");
                }
            }
        }

        private double? deltaA;
        /// <summary>
        /// Delta of point A
        /// </summary>
        public double? DeltaA
        {
            get { return deltaA; }
            set
            {
                if (deltaA != value)
                {
                    deltaA = value;

                    RaisePropertyChanged("DeltaA");
                    RaisePropertyChanged("DisplayDeltaA");
                }
            }
        }
        /// <summary>
        /// Stored deltas are converted for display like the pressures; when DeltaA holds a value,
        /// ElabSample uses it in place of the delta passed to it.
        /// </summary>
        public double? DisplayDeltaA
        {
            get
            {
                if (!deltaA.HasValue) return deltaA;
                return deltaA.Value * CurrentOptions.GeneralOptions.PressurekPaToInput;
            }
            set
            {
                double? roundValue = value.HasValue ? Math.Round(value.Value * CurrentOptions.GeneralOptions.PressureInputTokPa) : value;

                if (deltaA != roundValue)
                {
                    deltaA = roundValue;
                    RaisePropertyChanged("DisplayDeltaA");
                    RaisePropertyChanged("DeltaA");
                }
            }
        }
        private double? deltaB;
        /// <summary>
        /// Delta of point B
        /// </summary>
        public double? DeltaB
        {
            get { return deltaB; }
            set
            {
                if (deltaB != value)
                {
                    deltaB = value;
                    RaisePropertyChanged("DeltaB");
                    RaisePropertyChanged("DisplayDeltaB");
                }
            }
        }
        public double? DisplayDeltaB
        {
            get
            {
                if (!deltaB.HasValue) return deltaB;
                return deltaB.Value * CurrentOptions.GeneralOptions.PressurekPaToInput;
            }
            set
            {
                double? roundValue = value.HasValue ? Math.Round(value.Value * CurrentOptions.GeneralOptions.PressureInputTokPa) : value;

                if (deltaB != roundValue)
                {
                    deltaB = roundValue;
                    RaisePropertyChanged("DisplayDeltaB");
                    RaisePropertyChanged("DeltaB");
                }
            }
        }

        private double? ed;
        /// <summary>
        /// Medium pressure ED
        /// </summary>
        public double? Ed
        {
            get { return ed; }
            set
            {
                if (ed != value)
                {
                    ed = value;
                    RaisePropertyChanged("Ed");
                }
            }
        }
        
        private double? id;
        /// <summary>
        /// Liquefaction Index
        /// </summary>
        public double? Id
        {
            get { return id; }
            set
            {
                if (id != value)
                {
                    id = value;
                    RaisePropertyChanged("Id");
                }
            }
        }

        public string SoilColor;

        /// <summary>
        /// A description is given only for rows whose A and B readings were both usable (CodRead
        /// 100); any other row gets an empty string whatever Soil holds.
        /// </summary>
        public string SoilDescription
        {
            get
            {
                if (CodRead==100) return DescrGamma(Soil);
                else return string.Empty;
            }
        }


        private double? p0;
        /// <summary>
        /// Pressure inside the membrane starting to move
        /// </summary>
        public double? P0
        {
            get { return p0; }
            set
            {
                if (p0 != value)
                {
                    p0 = value;
                    RaisePropertyChanged("P0");
                }
            }
        }

        private double? p1;
        /// <summary>
        /// Pressure at 1.1 mm
        /// </summary>
        public double? P1
        {
            get { return p1; }
            set
            {
                if (p1 != value)
                {
                    p1 = value;
                    RaisePropertyChanged("P1");
                }
            }
        }


        private double? deltaP;
        /// <summary>
        /// Difference between P1 and P0
        /// </summary>
        public double? DeltaP
        {
            get { return deltaP; }
            set
            {
                if (deltaP != value)
                {
                    deltaP = value;
                    RaisePropertyChanged("DeltaP");
                }
            }
        }

        private double? p2;
        /// <summary>
        /// Final pressure in the membrane
        /// </summary>
        public double? P2
        {
            get { return p2; }
            set
            {
                if (p2 != value)
                {
                    p2 = value;
                    RaisePropertyChanged("P2");
                }
            }
        }

        private double gamma;
        /// <summary>
        /// Total volume weight
        /// </summary>
        public double Gamma
        {
            get { return gamma; }
            set
            {
                if (gamma != value)
                {
                    gamma = value;
                    RaisePropertyChanged("Gamma");
                }
            }
        }

        private double sigmaEff;
        /// <summary>
        /// Vertical tension
        /// </summary>
        public double SigmaEff
        {
            get { return sigmaEff; }
            set
            {
                if (sigmaEff != value)
                {
                    sigmaEff = value;
                    RaisePropertyChanged("SigmaEff");
                }
            }
        }
        /// <summary>
        /// Total horizontal tension
        /// </summary>
        private double? sigmaTotalH;
        public double? SigmaTotalH
        {
            get { return sigmaTotalH; }
            set
            {
                if (sigmaTotalH != value)
                {
                    sigmaTotalH = value;
                    RaisePropertyChanged("SigmaTotalH");
                }
            }
        }
        private double? sigmaH;
        /// <summary>
        /// Effective horizontal tension
        /// </summary>
        public double? SigmaH
        {
            get { return sigmaH; }
            set
            {
                if (sigmaH != value)
                {
                    sigmaH = value;
                    RaisePropertyChanged("SigmaH");
                }
            }
        }
        private double? sigmaPrimoV;
        public double? SigmaPrimoV
        {
            get { return sigmaPrimoV; }
            set
            {
                if (sigmaPrimoV != value)
                {
                    sigmaPrimoV = value;
                    RaisePropertyChanged("SigmaPrimoV");
                }
            }
        }

        private double sigmaV;
        public double SigmaV
        {
            get { return sigmaV; }
            set
            {
                if (sigmaV != value)
                {
                    sigmaV = value;
                    RaisePropertyChanged("SigmaV");
                }
            }
        }

        private double? sigmaP;
        /// <summary>
        /// Stress applied by D
        /// </summary>
        public double? SigmaP
        {
            get { return sigmaP; }
            set
            {
                if (sigmaP != value)
                {
                    sigmaP = value;
                    RaisePropertyChanged("SigmaP");
                }
            }
        }
        private double? sigmaPQD;
        /// <summary>
        /// QD Stress applied by D
        /// </summary>
        public double? SigmaPQD
        {
            get { return sigmaPQD; }
            set
            {
                if (sigmaPQD != value)
                {
                    sigmaPQD = value;
                    RaisePropertyChanged("SigmaPQD");
                }
            }
        }
        /// <summary>
        /// Total thickness load
        /// </summary>
        private double uo;
        public double Uo
        {
            get { return uo; }
            set
            {
                if (uo != value)
                {
                    uo = value;
                    RaisePropertyChanged("Uo");
                }
            }
        }

        private double? uoCalc;
        /// <summary>
        /// Calculated pore pressure in the middle of the DMT thickness
        /// </summary>
        public double? UoCalc
        {
            get { return uoCalc; }
            set
            {
                if (uoCalc != value)
                {
                    uoCalc = value;
                    RaisePropertyChanged("UoCalc");
                }
            }
        }

        private double? ud;
        public double? Ud
        {
            get { return ud; }
            set
            {
                if (ud != value)
                {
                    ud = value;
                    RaisePropertyChanged("Ud");
                }
            }
        }
        private double? logId;
        /// <summary>
        /// Liquefaction Index
        /// </summary>
        public double? LogId
        {
            get { return logId; }
            set
            {
                if (logId != value)
                {
                    logId = value;
                    RaisePropertyChanged("LogId");
                }
            }
        }

        private int soil;
        /// <summary>
        /// Izs soil code
        /// </summary>
        public int Soil
        {
            get { return soil; }
            set
            {
                if (soil != value)
                {
                    soil = value;
                    RaisePropertyChanged("Soil");
                }
            }
        }

        /// <summary>
        /// The two coefficients weight A and B when ElabSample computes P0, and FactorEd also
        /// multiplies P1 minus P0 to give Ed. The defaults keep coeffA equal to 1 plus coeffB, and
        /// the setter's computed branch keeps that same relation.
        /// </summary>
        private double factorEd = 34.7;
        private double coeffA = 1.050;
        private double coeffB = 0.050;
        private double FactorEd
        {
            get { return factorEd;}
            set { 
                factorEd = value;
                // The exact default uses fixed rounded coefficients. Any other value derives them:
                // 4 * Math.Atan(1) is pi, so the divisor is pi times the factor.
                if (factorEd == 34.7)
                {
                    coeffA = 1.05;
                    coeffB = 0.05;
                }
                else
                {
                    // Worked case: a factor of 34.7 through this branch would give 120 / 109.01 =
                    // 1.1008, then 0.05 / 1.0508 = 0.0476, so coeffB is about 0.0476 and coeffA
                    // about 1.0476. The equality test above replaces these values with the rounded
                    // 1.05 and 0.05.
                    double remainDispl = 120.0 / (4 * Math.Atan(1) * factorEd);
                    coeffA = 1.0 + 0.05 / (remainDispl - 0.05);
                    coeffB = 0.05 / (remainDispl - 0.05);
                }
            }
        }




        private double? kd;
        /// <summary>
        /// Stress history correction factor
        /// </summary>
        public double? Kd
        {
            get { return kd; }
            set
            {
                if (kd != value)
                {
                    kd = value;
                    RaisePropertyChanged("Kd");
                }
            }
        }

        private double? ko;
        /// <summary>
        /// Coefficient of pressure at rest
        /// </summary>
        public double? Ko
        {
            get { return ko; }
            set
            {
                if (ko != value)
                {
                    ko = value;
                    RaisePropertyChanged("Ko");
                }
            }
        }

        private double? koQD;
        /// <summary>
        /// QD Coefficient of pressure at rest
        /// </summary>
        public double? KoQD
        {
            get { return koQD; }
            set
            {
                if (koQD != value)
                {
                    koQD = value;
                    RaisePropertyChanged("KoQD");
                }
            }
        }

        private double? ocr;
        /// <summary>
        /// OCR
        /// </summary>
        public double? Ocr
        {
            get { return ocr; }
            set
            {
                if (ocr != value)
                {
                    ocr = value;
                    RaisePropertyChanged("Ocr");
                }
            }
        }

        private double? ocrQD;
        /// <summary>
        /// QD OCR
        /// </summary>
        public double? OcrQD
        {
            get { return ocrQD; }
            set
            {
                if (ocrQD != value)
                {
                    ocrQD = value;
                    RaisePropertyChanged("OcrQD");
                }
            }
        }

        private double? m;
        public double? M
        {
            get { return m; }
            set
            {
                if (m != value)
                {
                    m = value;
                    RaisePropertyChanged("M");
                }
            }
        }

        private double? su;
        public double? Su
        {
            get { return su; }
            set
            {
                if (su != value)
                {
                    su = value;
                    RaisePropertyChanged("Su");
                }
            }
        }

        private double? phiPk;
        public double? PhiPk
        {
            get { return phiPk; }
            set
            {
                if (phiPk != value)
                {
                    phiPk = value;
                    RaisePropertyChanged("PhiPk");
                }
            }
        }

        private double? phiPs;
        public double? PhiPs
        {
            get { return phiPs; }
            set
            {
                if (phiPs != value)
                {
                    phiPs = value;
                    RaisePropertyChanged("PhiPs");
                }
            }
        }

        private double? phiAx;
        public double? PhiAx
        {
            get { return phiAx; }
            set
            {
                if (phiAx != value)
                {
                    phiAx = value;
                    RaisePropertyChanged("PhiAx");
                }
            }
        }

        private int codRead;
        /// <summary>
        /// Sample readability code
        /// </summary>
        public int CodRead
        {
            get { return codRead; }
            set
            {
                if (codRead != value)
                {
                    codRead = value;
                    RaisePropertyChanged("CodRead");
                }
            }
        }

        private double? dmtVs;
        /// <summary>
        /// DMT calculated Vs
        /// </summary>
        public double? DmtVs
        {
            get { return dmtVs; }
            set
            {
                if (dmtVs != value)
                {
                    dmtVs = value;
                    RaisePropertyChanged("DmtVs");
                }
            }
        }

        private double? rho;
        public double? Rho
        {
            get { return rho; }
            set
            {
                if (rho != value)
                {
                    rho = value;
                }
            }
        }

        private double? g0;
        public double? G0
        {
            get { return g0; }
            set
            {
                if (g0 != value)
                {
                    g0 = value;
                }
            }
        }

        private double? idReal;
        /// <summary>
        /// Id corrected with real DMT thickness
        /// </summary>
        public double? IdReal
        {
            get { return idReal; }
            set
            {
                if (idReal != value)
                {
                    idReal = value;
                    RaisePropertyChanged("IdReal");
                }
            }
        }

        private double? edReal;
        /// <summary>
        /// Ed corrected with real DMT thickness
        /// </summary>
        public double? EdReal
        {
            get { return edReal; }
            set
            {
                if (edReal != value)
                {
                    edReal = value;
                    RaisePropertyChanged("EdReal");
                }
            }
        }

        private double udReal;
        /// <summary>
        /// Ud corrected with real DMT thickness
        /// </summary>
        public double UdReal
        {
            get { return udReal; }
            set
            {
                if (udReal != value)
                {
                    udReal = value;
                    RaisePropertyChanged("UdReal");
                }
            }
        }

        /// <summary>
        /// Maps a soil code to a text resource in bands of five codes: 0 to 5 (six codes) is
        /// Argilla, 6 to 10 ArgLim, and so on up to 31 to 35 Sabbia. Codes 36 and 37 each have
        /// their own resource. Any code outside 0 to 37, such as the -1 that ClassSoil returns for
        /// missing input, gives an empty string.
        /// </summary>
        private string DescrGamma(int soil)
        {
            string Description = string.Empty;

            if ((soil>=0)&&(soil<6))
                Description = Properties.Testi.Argilla;
            else if ((soil >= 6) && (soil < 11))
                Description = Properties.Testi.ArgLim;
            else if ((soil >= 11) && (soil < 16))
                Description = Properties.Testi.LimoArg;
            else if ((soil >= 16) && (soil< 21))
                Description = Properties.Testi.Limo;
            else if ((soil >= 21) && (soil < 26))
                Description = Properties.Testi.LimoSab;
            else if ((soil >= 26) && (soil < 31))
                Description = Properties.Testi.SabbiaLim;
            else if ((soil >= 31) && (soil < 36))
                Description = Properties.Testi.Sabbia;
            else if ((soil >= 36) && (soil < 37))
                Description = Properties.Testi.FangoTorba;
            else if ((soil >= 37) && (soil < 38))
                Description = Properties.Testi.Fango;

            return Description;
        }


        /// <summary>
        /// Generic shallow copy of current point
        /// </summary>
        /// <returns></returns>
        public DmtElabItem ShallowCopy(DmtElabItem item)
        {
            // The copy is made from the argument, not from the instance the method is called on.
            // MemberwiseClone copies every field, including the base class's fields, and reference
            // fields such as the strings point to the same objects as the source.
            return (DmtElabItem)item.MemberwiseClone();
        }


        #region Elaboration

        /// <summary>
        /// Computes all derived values of the row from A, B and C. elabDmt supplies the zero
        /// offsets ZmAB, ZmC and ZmCAL and GammaTop. The two deltas are used only when the row has
        /// no DeltaA or DeltaB of its own.
        /// </summary>
        public void ElabSample(Dmt elabDmt, double? dmtDeltaA, double? dmtDeltaB)
        {
            Test currenTest = CurrentTest;
            new Gamma(currenTest.Gamma, elabDmt.GammaTop);
            // The Hydro object decides below whether pore pressure Uo is computed linearly from
            // the water level or read from its own profile at this depth.
            Hydro h = new Hydro(currenTest.U, currenTest.Zw);

            double? dmtA = A;
            double? dmtB = B;
            double? dmtC = C;
            // Fallback order for each rod delta: the row's own value, then the argument, then 0.0.
            // For example, DeltaA null and dmtDeltaA 15 give deltaRodA 15.
            double deltaRodA = DeltaA.HasValue ? deltaA.Value : (dmtDeltaA.HasValue ? dmtDeltaA.Value : 0.0);
            double deltaRodB = DeltaB.HasValue ? deltaB.Value : (dmtDeltaB.HasValue ? dmtDeltaB.Value : 0.0);


            // A B reading below A, or an A of exactly zero, makes B unusable by setting it to
            // zero. Lifted comparisons with a null operand are false, so a null B stays null and a
            // null A leaves B unchanged.
            if ((dmtB < dmtA) || (dmtA == 0.0)) dmtB = 0.0;
            // CodRead is 100 when both A and B are non-zero, 50 when only A is, and 0 otherwise.
            // For example, A 120 and B 90 first zero B at the step above, which gives 50.
            if ((dmtA.HasValue) && (Math.Abs(dmtA.Value) > 0.0) && (dmtB.HasValue) && (Math.Abs(dmtB.Value) > 0.0))
                CodRead = 100;
            else if ((dmtA.HasValue) && (Math.Abs(dmtA.Value) > 0.0))
                CodRead = 50;
            else
                CodRead = 0;

            // Linear case example: depth 5, Zw 2 and WaterDensity 1 give (5 - 2) * 1 * 9.81 =
            // 29.43. Above the water level the product is negative, so the Max clamps it to zero.
            if (h.Calculate)
            {
                Uo = (depth - currenTest.Zw) * CurrentOptions.DmtOptions.WaterDensity * 9.81;
                Uo = Math.Max(0.0, Uo);
            }
            else
                Uo = h.GetUz(depth);


            if (CodRead==100)
            {
                // P0 combines the corrected A and corrected B readings. Worked case with the
                // default coefficients, corrected A 100 and corrected B 300: 1.05 * 100 - 0.05 *
                // 300 = 105 - 15 = 90.
                P0 = coeffA * (dmtA.Value - elabDmt.ZmAB + (deltaRodA + elabDmt.ZmCAL)) - coeffB * (dmtB.Value - elabDmt.ZmAB - (deltaRodB - elabDmt.ZmCAL));
                // The result is held at no less than 60 percent of corrected A (60 in the example,
                // so 90 stands). A P0 below Uo is then lifted to Uo plus 0.110.
                P0 = Math.Max(P0.Value, (dmtA.Value - elabDmt.ZmAB + (deltaRodA + elabDmt.ZmCAL)) * 0.6);
                if (P0 < Uo) P0 = Uo + 0.110;
            }

            // This runs after the block above and overwrites it. Rows without a usable B, and
            // every row when the Feeler option is 0, take corrected A directly as P0, discarding
            // the coefficient formula.
            if (dmtA.HasValue && ( (CodRead != 100)||(CurrentOptions.DmtOptions.Feeler == 0)))
                P0 = dmtA.Value - elabDmt.ZmAB + (deltaRodA + elabDmt.ZmCAL);

            // Negative P0 becomes null, and every later step that needs P0 is then skipped.
            // Otherwise P0 is rounded to two decimals before P1, DeltaP, Id and Ed use it.
            if (P0 < 0.0) P0 = null;

            if (P0.HasValue)
                P0 = Math.Round(P0.Value, 2);

            // B is corrected with the opposite sign on the rod delta than A (B minus deltaRodB, A
            // plus deltaRodA), and both add ZmCAL. Without a usable B, P1 is null.
            if (CodRead == 100)
                P1 = Math.Round(dmtB.Value - elabDmt.ZmAB - (deltaRodB- elabDmt.ZmCAL),2);
            else
                P1 = null;

            // DeltaP is null unless both pressures exist; in the example it is 300 - 90 = 210.
            if (P1.HasValue && P0.HasValue)
                DeltaP = Math.Round(P1.Value - P0.Value, 2);
            else
                DeltaP = null;

            // A zero or null C leaves P2 and Ud untouched. C is corrected with its own ZmC offset
            // but reuses deltaRodA.
            if ((dmtC.HasValue) && (dmtC.Value != 0.0))
            {
                P2 = dmtC.Value - elabDmt.ZmC + (deltaRodA + elabDmt.ZmCAL);

                // Ud is computed only below the water level and with a P0 different from Uo, which
                // keeps the denominator non-zero. For example, P2 60, Uo 29.43 and P0 90 give
                // 30.57 / 60.57 = 0.505.
                if ((dmtA.HasValue) && (P0.HasValue) && (P0 != Uo) && (depth > currenTest.Zw))
                    Ud = (P2.Value - Uo) / (P0.Value - Uo);
            }


            if (CodRead == 100)
            { 
                if (P0.HasValue)
                {
                    
                    // An excess of 0.100 or less over Uo gives no Id, which also avoids dividing
                    // by a value near zero. Example: (300 - 90) / (90 - 29.43) = 210 / 60.57 =
                    // 3.467.
                    if (P0 - Uo <= 0.100)
                        Id = null;
                    else
                    {
                        Id = (P1 - P0) / (P0 - Uo);
                    }

                    // A non-positive ratio is discarded, and a positive one is capped at 99.9.
                    if (Id <= 0.0)
                        Id = null;

                    if (Id != null)
                        Id = Math.Min(99.9, Id.Value);


                    // Ed scales P1 minus P0 by FactorEd: 34.7 * 210 / 1000 = 7.287. It is then
                    // clamped to 0 to 999.9, and anything below 0.005 is treated as no value.
                    Ed = ((FactorEd * (P1.Value - P0.Value)) / 1000);
                    Ed = Math.Max(0.0, Ed.Value);
                    Ed = Math.Min(999.9, Ed.Value);

                    if (Ed < 0.005) Ed = null;
                }
            }
            else
            {
                Id = null;
                Ed = null;
            }

            // The code is assigned only for rows with both readings and P0 above 0.10. If Id or Ed
            // is null here, ClassSoil returns -1.
            if ((CodRead == 100) && (P0 > 0.10))
                Soil = ClassSoil(Id, Ed);
        }

        /// <summary>
        /// Places the pair (Id, Ed) on a grid of 7 Id bands and 5 Ed bands. The Ed band boundaries
        /// rise with Id, and soft soils with a low Ed are overridden with codes 36 or 37. Worked
        /// case from the example: Id 3.467 and Ed 7.287 give edu 72.87 and classId 7. The first Ed
        /// limit is about 112.9, so classEd is 1 and the code is 5 * 6 + 1 = 31, which DescrGamma
        /// maps to Sabbia.
        /// </summary>
        private int ClassSoil(double? id, double? ed)
        {
            int soil = 0;

            if ((id != null) && (ed != null))
            {
            
                // Ed is multiplied by ten before it is compared with the limits. Id is floored at
                // 0.1 so that the logarithm below stays finite.
                double edu = ed.Value * 10;
                double idu = (id.Value < 0.1 ? 0.1 : id.Value);
                int classEd;
                int classId;

                // Math.Log is the natural logarithm. At idu 1.0 the logarithm is 0 and the four
                // limits are 10 raised to the constants: about 54.6, 103.0, 194.5 and 366.4. An
                // edu of 80 would then give classEd 2.
                double EdLim1 = Math.Pow(10.0, 0.2540655 * Math.Log(idu) + 1.7370);
                double EdLim2 = Math.Pow(10.0, 0.2697003 * Math.Log(idu) + 2.0130);
                double EdLim3 = Math.Pow(10.0, 0.2853351 * Math.Log(idu) + 2.2890);
                double EdLim4 = Math.Pow(10.0, 0.3014042 * Math.Log(idu) + 2.5640);

                if (edu < EdLim1) classEd = 1;
                else if (edu < EdLim2) classEd = 2;
                else if (edu < EdLim3) classEd = 3;
                else if (edu < EdLim4) classEd = 4;
                else classEd = 5;


                // Id bands have upper bounds 0.33, 0.6, 0.8, 1.2, 1.8 and 3.3, and anything at or
                // above 3.3 is band 7.
                if (idu < 0.33) classId = 1;
                else if (idu < 0.6) classId = 2;
                else if (idu < 0.8) classId = 3;
                else if (idu < 1.2) classId = 4;
                else if (idu < 1.8) classId = 5;
                else if (idu < 3.3) classId = 6;
                else classId = 7;



                // Codes from this formula run from 1 (band 1, Ed class 1) to 35 (band 7, Ed class
                // 5). With idu 1.0 and classEd 2, the code is 5 * 3 + 2 = 17.
                soil = 5 * (classId - 1) + classEd;

                // These overrides test the unfloored id and apply whenever edu is below 12,
                // replacing any code from the grid: 36 for an Id below 0.1 and 37 otherwise.
                if ((id < 0.1) && (edu < 12.0)) soil = 36;
                if ((id >= 0.1) && (edu < 12.0)) soil = 37;
       
            }
            else soil = -1;
            // The value is -1 when either input was null, which DescrGamma turns into an empty
            // description.
            return soil;
        }


        #endregion

    }


    
}
