/*
 * Holds the values the rest of the program reads by name: resource document paths, cultures, soil
 * legend entries and unit weights, chart brushes, numeric defaults and limits, serial and sampling
 * settings, preset coefficient tables for the DMT correlations, and option lists with code-to-text
 * helpers for the UI. Members declared const are fixed at compile time and copied into the code
 * that reads them, so changing one means rebuilding that code. The static fields are read at run
 * time and can be reassigned by any caller. Some lists are expression-bodied properties that build
 * fresh objects on every read, while others are fields created once and shared by all readers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Media;
using Sdmt.Model;
using Sdmt.Properties;
using Color = System.Windows.Media.Color;
using ColorConverter = System.Windows.Media.ColorConverter;

namespace Sdmt
{
    /// <summary>
    /// Static only, so members are reached as Constants.Name; the static field initializers run in
    /// textual order before the class is first used.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// GetEntryAssembly can return null, for example when the code is hosted from unmanaged
        /// code, and the ?. then turns the whole chain into null instead of throwing, so readers of
        /// version must accept a null string.
        /// </summary>
        public static string version = Assembly.GetEntryAssembly()?.GetName().Version.ToString();

        /// <summary>
        /// A plain static field rather than const, so it can be switched at run time; it starts as
        /// false.
        /// </summary>
        public static bool debug = false;

        /// <summary>
        /// Each document path is the application base directory plus a Resources subfolder, so the
        /// .docx files must sit next to the executable; the path is fixed once at class
        /// initialization and its existence is not checked here.
        /// </summary>
        public static string LandscapeTemplate = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "Template SDMT.docx");
        public static string PortraitTemplate = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "Template SDMT Verticale.docx");
        public static string DmtFrontPage = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "Cover Page Report.docx");
        public static string DmtTestDescription = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "DMT Test Description.docx");
        public static string SdmtTestDescription = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "SDMT Test Description.docx");
        public static string SPdmtTestDescription = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "SPDMT Test Description.docx");
        public static string DmtDataReductionFormulae = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "DMT Data Reduction Formulae.docx");

        /// <summary>
        /// GetCultureInfo returns cached read-only cultures, handy for formatting numbers with a
        /// fixed decimal separator: en-US writes 1.5 with a dot, it-IT writes 1,5 with a comma.
        /// </summary>
        public static CultureInfo CultureUS = CultureInfo.GetCultureInfo("en-US");
        public static CultureInfo CultureIT = CultureInfo.GetCultureInfo("it-IT");
        public static string[] LanguageList = new[] { "fr-FR", "it-IT", "en-US", "es-ES", "de-DE" };

        /// <summary>
        /// Expression-bodied, so every read allocates a new array of ten new SoilItem values;
        /// editing one item only changes that caller's copy, and each description is read from
        /// SoilDescription at the moment of the read.
        /// </summary>
        public static SoilItem[] SoilItems => new [] {
            new SoilItem {
                // Nine entries pair each SoilDescription member with the SoilColor member of the
                // same name; the tenth has an empty description and a white brush.
                Description = SoilDescription.Argilla,
                Color       = SoilColor.Argilla
            },
            new SoilItem {
                Description = SoilDescription.ArgLim,
                Color       = SoilColor.ArgLim
            },
            new SoilItem {
                Description = SoilDescription.LimoArg,
                Color       = SoilColor.LimoArg
            },
            new SoilItem {
                Description = SoilDescription.Limo,
                Color       = SoilColor.Limo
            },
            new SoilItem {
                Description = SoilDescription.LimoSab,
                Color       = SoilColor.LimoSab
            },
            new SoilItem {
                Description = SoilDescription.SabbiaLim,
                Color       = SoilColor.SabbiaLim
            },
            new SoilItem {
                Description = SoilDescription.Sabbia,
                Color       = SoilColor.Sabbia
            },
            new SoilItem {
                Description = SoilDescription.FangoTorba,
                Color       = SoilColor.FangoTorba
            },
            new SoilItem {
                Description = SoilDescription.Fango,
                Color       = SoilColor.Fango
            },
            new SoilItem {
                Description = string.Empty,
                Color       = Brushes.White
            }
        };

        /// <summary>
        /// Holds 38 values: 0 at index 0, then seven rows of five values, then a final pair.
        /// Lookups go by position, so inserting or removing a value shifts every later entry.
        /// </summary>
        public static double[] SoilGamma = {
            0,
            1.6, 1.7, 1.8, 1.9, 2.05,
            1.6, 1.7, 1.8, 1.9, 2.05,
            1.6, 1.7, 1.8, 1.95, 2.1,
            1.6, 1.7, 1.8, 1.95, 2.1,
            1.6, 1.7, 1.8, 1.95, 2.1,
            1.7, 1.8, 1.9, 2.0, 2.15,
            1.7, 1.8, 1.9, 2.0, 2.15,
            1.4, 1.5
        };

        /// <summary>
        /// Built once and shared by every reader; a WPF brush that is not frozen can only be used
        /// on the thread that created it, which here is the thread that first touched Constants.
        /// </summary>
        public static SolidColorBrush bluTelerik        = new SolidColorBrush((Color) ColorConverter.ConvertFromString("#FF2357A2"));
        /// <summary>
        /// FromRgb sets alpha to 255, so this gray is fully opaque, as is the six-digit hex color
        /// below.
        /// </summary>
        public static SolidColorBrush grayTelerik       = new SolidColorBrush(Color.FromRgb(205, 205, 205));
        public static SolidColorBrush lightBluTelerik   = new SolidColorBrush((Color) ColorConverter.ConvertFromString("#678DC5"));

        /// <summary>
        /// Each marker kind has a background and a border brush with the same RGB. Backgrounds use
        /// alpha 50 of 255, about 20% opacity, and borders use 255, so the fill is translucent
        /// while the outline is solid.
        /// </summary>
        public static SolidColorBrush ColoreSfondoPallinoSegnale = new SolidColorBrush(Color.FromArgb(50, 111, 174, 219));
        public static SolidColorBrush ColoreBordoPallinoSegnale = new SolidColorBrush(Color.FromArgb(255, 111, 174, 219));
        public static SolidColorBrush ColoreSfondoPallinoMaxDerivata1 = new SolidColorBrush(Color.FromArgb(50, 139, 215, 112));
        public static SolidColorBrush ColoreBordoPallinoMaxDerivata1 = new SolidColorBrush(Color.FromArgb(255, 139, 215, 112));
        public static SolidColorBrush ColoreSfondoPallinoMinDerivata1 = new SolidColorBrush(Color.FromArgb(50, 229, 126, 174));
        public static SolidColorBrush ColoreBordoPallinoMinDerivata1 = new SolidColorBrush(Color.FromArgb(255, 229, 126, 174));
        public static SolidColorBrush ColoreSfondoPallinoMaxDerivata2 = new SolidColorBrush(Color.FromArgb(50, 255, 182, 87));
        public static SolidColorBrush ColoreBordoPallinoMaxDerivata2 = new SolidColorBrush(Color.FromArgb(255, 255, 182, 87));
        public static SolidColorBrush ColoreSfondoPallinoMinDerivata2 = new SolidColorBrush(Color.FromArgb(50, 198, 184, 214));
        public static SolidColorBrush ColoreBordoPallinoMinDerivata2 = new SolidColorBrush(Color.FromArgb(255, 198, 184, 214));

        public const string LicKey2 = "LICENSE_KEY_PLACEHOLDER";

        public const string LicKey = "LICENSE_KEY_PLACEHOLDER";
        
        /// <summary>
        /// Const, so the 30 is copied into callers at build time; OptionsVersion just below is a
        /// static field and is read at run time instead.
        /// </summary>
        public const int JsonVersion = 30;

        public static int OptionsVersion = 2;

        public const int DotSize = 4;

        public const int LineTickness = 2;
        
        public const int PlotType = 1;

        public const string InstallationPackage = "SDMT Pro.msi";

        public const string UpdateUrl = "http://updates.example/software/SDMT%20Pro/SDMT%20Pro.msi";

        public const string ApplicationName = "Sdmt";

        public const string CurrentPageViewModel = "CurrentPageViewModel";

        public const string WaveP = "P";

        public const string WaveS = "S";

        public const string PiFileName = "PI.dat";

        public const double DefaultZw = 3.0;

        public const double DefaultGammaTop = 17.0;

        public const double DefaultSo = 1.1;

        /// <summary>
        /// Standard gravity in m/s².
        /// </summary>
        public const double Gravity = 9.81;

        /// <summary>
        /// MinUd and MaxUd bound the range from -0.3 to 1.2, so zero and small negative values lie
        /// inside it.
        /// </summary>
        public const double MinUd = -0.3;

        public const double MaxUd = 1.2;

        /// <summary>
        /// The two factors are reciprocals, since 1 bar = 100 kPa: 2.5 bar × bar2kPa = 250 kPa, and
        /// 250 kPa × kPa2bar = 2.5 bar.
        /// </summary>
        public const double bar2kPa = 100.0;

        public const double kPa2bar = 0.01;

        public const double AcquisitionFilter = 0.3;

        public const double DefaultZeroOffset = 0.89666;

        /// <summary>
        /// Text codes for the three probe kinds; each has a distance constant below (DmtDistance
        /// 0.5, ConeDistance 0.5, CptDistance 0.7).
        /// </summary>
        public const string DmtBlade = "DMT";

        public const string Cone = "Cone";
        
        public const string CPT = "CPT";

        /// <summary>
        /// MinSensDistance and MaxSensDistance bound a range from 0.1 to 10.0; the three defaults
        /// that follow (0.5, 0.604, 0.62) all fall inside it.
        /// </summary>
        public const double MinSensDistance = 0.1;

        public const double MaxSensDistance = 10.0;

        public const double DefaultSSensDistance = 0.5;

        public const double DefaultPSensDistance = 0.604;

        public const double DefaultPSpecialSensDistance = 0.62;

        public const double DmtDistance = 0.5;

        public const double ConeDistance = 0.5;

        public const double CptDistance = 0.7;

        /// <summary>
        /// Two ranges: DeltaA from 5 to 50 and DeltaB from 5 to 120, so both share the same lower
        /// bound and DeltaB reaches more than twice as high.
        /// </summary>
        public const double MinDeltaA = 5.0;

        public const double MaxDeltaA = 50.0;

        public const double MinDeltaB = 5.0;

        public const double MaxDeltaB = 120.0;
        /// <summary>
        /// Maps a flag to the Si or No text of Testi; the wording is read at each call, not cached.
        /// </summary>
        public static string SiNo(bool status)
        {
            return status ? Testi.Si : Testi.No;
        }

        /// <summary>
        /// Integer overload: only values greater than zero give Si, while 0 and negatives such as
        /// -1 give No.
        /// </summary>
        public static string SiNo(int status)
        {
            return status > 0 ? Testi.Si : Testi.No;
        }

        /// <summary>
        /// Serial line speed in bits per second.
        /// </summary>
        public const int BaudRate = 115200;

        /// <summary>
        /// The 50 and 200 here, like PITSample, are also entries of TSampleOptions below.
        /// </summary>
        public const int VpTSample = 50;

        public const int VsTSample = 200;

        public const int PINSample = 1700;

        public const int PITSample = 50;

        /// <summary>
        /// Six gain thresholds in a Min group (20, 20, 40) and a Max group (60, 70, 80); every Max
        /// value is above every Min value.
        /// </summary>
        public const int gainMinIncrease = 20;

        public const int gainMinSame = 20;

        public const int gainMinDecrease = 40;

        public const int gainMaxIncrease = 60;

        public const int gainMaxSame = 70;

        public const int gainMaxDecrease = 80;

        public const double TimeBafterA = 1.2;

        /// <summary>
        /// Compile-time switches: because they are const, any branch on them is settled at build
        /// time, and the compiler drops the branch that cannot run.
        /// </summary>
        public const bool VsFromDmt = true;

        public const bool ProgramSchedaValdelor = false;

        public const bool TaraturaValdelor = false;

        public const bool FlagTaratura = false;

        public const bool FlagSinusoide = false;

        public const double PointSize = 7.0;

        /// <summary>
        /// Equals 96 device-independent pixels per inch divided by 2.54 cm per inch; for example, 2
        /// cm × 37.795 ≈ 75.6 pixels.
        /// </summary>
        public const double CmToPixel = 37.7952755906;

        /// <summary>
        /// Equal to 4/3.
        /// </summary>
        public const double ProportionalRatio = 1.3333333333333333;

        public const int TimeTick = 100;

        public const int ReportTabFontSize = 25;

        /// <summary>
        /// Preset coefficients for K0. Each entry's Id equals its position in the array, so keep
        /// the two in step when adding or reordering entries. Entries 1 and 2 carry the same m, n
        /// and k.
        /// </summary>
        public static DmtFormulaParameter[] K0_Values = new[]
        {
            new DmtFormulaParameter
                {
                    // Personal starts at zero with m, n and k all editable, Lacasse 1988 unlocks
                    // only n, and the rest lock all three.
                    Id = 0,
                    Name = "Ellevik 1980",
                    m = 0.826,
                    n = 0.47,
                    k = -0.6
                },
            new DmtFormulaParameter
                {
                    Id   = 1,
                    Name = "Lacasse 1988",
                    m = 0.34,
                    n = 0.54,
                    nEditable = true,
                    k = 0
                },
            new DmtFormulaParameter
                {
                    Id = 2,
                    Name = "Lunne 1989 (young clay)",
                    m = 0.34,
                    n = 0.54,
                    k = 0
                },
            new DmtFormulaParameter
                {
                    Id = 3,
                    Name = "Lunne 1989 (old clay)",
                    m = 0.68,
                    n = 0.54,
                    k = 0
                },
            new DmtFormulaParameter
                {
                    Id = 4,
                    Name = "Personal",
                    m = 0,
                    mEditable = true,
                    n = 0,
                    nEditable = true,
                    k = 0,
                    kEditable = true
                }
        };
        
        /// <summary>
        /// Same layout as K0_Values, with Id matching position; the first preset has m, n and k all
        /// zero, and Personal is last.
        /// </summary>
        public static DmtFormulaParameter[] Rm_Values = new[]
        {
            new DmtFormulaParameter
            {
                Id   = 0,
                Name = "Ellevik 1980",
                m    = 0,
                n    = 0,
                k    = 0
            },
            new DmtFormulaParameter
            {
                Id   = 1,
                Name = "Chang 1991",
                m    = 0.02,
                n    = 3.5,
                k    = 0
            },
            new DmtFormulaParameter
            {
                Id        = 2,
                Name      = "Personal",
                m         = 0,
                mEditable = true,
                n         = 0,
                nEditable = true,
                k         = 0,
                kEditable = true
            }
        };

        /// <summary>
        /// The three named presets share n = 1.25 and k = 0 and differ only in m (0.0925, 0.084,
        /// 0.074); Personal, at Id 3, starts at zero with all three editable.
        /// </summary>
        public static DmtFormulaParameter[] Su_Values = new[]
        {
            new DmtFormulaParameter
            {
                Id   = 0,
                Name = "Ellevik 1980",
                m    = 0.0925,
                n    = 1.25,
                k    = 0
            },
            new DmtFormulaParameter
            {
                Id   = 1,
                Name = "Lunne 1988",
                m    = 0.084,
                n    = 1.25,
                k    = 0
            },
            new DmtFormulaParameter
            {
                Id   = 2,
                Name = "Chang 1991",
                m    = 0.074,
                n    = 1.25,
                k    = 0
            },
            new DmtFormulaParameter
            {
                Id        = 3,
                Name      = "Personal",
                m         = 0,
                mEditable = true,
                n         = 0,
                nEditable = true,
                k         = 0,
                kEditable = true
            }
        };

        /// <summary>
        /// Unlike the other tables, every entry also sets OCR to 1 and OcrVisible to true; Lacasse
        /// 1988 again unlocks only n, and Personal unlocks all three.
        /// </summary>
        public static DmtFormulaParameter[] OCR_Values = new[]
        {
            new DmtFormulaParameter
            {
                Id         = 0,
                Name       = "Ellevik 1980",
                m          = 0.34,
                n          = 1.56,
                k          = 0,
                OCR        = 1,
                OcrVisible = true
            },
            new DmtFormulaParameter
            {
                Id         = 1,
                Name       = "Lacasse 1988",
                m          = 0.225,
                n          = 1.51,
                nEditable  = true,
                k          = 0,
                OCR        = 1,
                OcrVisible = true
            },
            new DmtFormulaParameter
            {
                Id         = 2,
                Name       = "Lunne 1989 (young clay)",
                m          = 0.3,
                n          = 1.17,
                k          = 0,
                OCR        = 1,
                OcrVisible = true
            },
            new DmtFormulaParameter
            {
                Id         = 3,
                Name       = "Lunne 1989 (old clay)",
                m          = 2.7,
                n          = 1.17,
                k          = 0,
                OCR        = 1,
                OcrVisible = true
            },
            new DmtFormulaParameter
            {
                Id         = 4,
                Name       = "Chang 1991",
                m          = 0.56,
                n          = 0.84,
                k          = 0,
                OCR        = 1,
                OcrVisible = true
            },
            new DmtFormulaParameter
            {
                Id         = 5,
                Name       = "Personal",
                m          = 0,
                mEditable  = true,
                n          = 0,
                nEditable  = true,
                k          = 0,
                kEditable  = true,
                OCR        = 1,
                OcrVisible = true
            }
        };

        /// <summary>
        /// Static fields rather than const, so any caller could reassign these markers at run time.
        /// </summary>
        public static string Overlay = "OVERLAY";

        public static string TestFileName = "TEST.dat";

        /// <summary>
        /// VsBest is VsGood plus a trailing asterisk, so a StartsWith or Contains test on "g"
        /// matches both; compare whole strings to tell them apart.
        /// </summary>
        public static string VsBest = "g*";

        public static string VsGood = "g";

        public static string VsNoise = "n";

        public static string VsIgnore = "i";
        
        #region Lista option item
        /// <summary>
        /// The readonly field holds one list shared by every reader. Readonly only stops the field
        /// from being reassigned, so adding items, or changing IsSelected on an item, is seen
        /// everywhere.
        /// </summary>
        public static readonly List<SelectItem> TSampleOptions = new List<SelectItem>
        {
            new SelectItem
            {
                // Values run from 50 to 1000, each Text being the same number, and only this first
                // entry starts selected.
                Value      = 50,
                Text       = "50",
                IsSelected = true
            },
            new SelectItem
            {
                Value = 100,
                Text  = "100"
            },
            new SelectItem
            {
                Value = 150,
                Text  = "150"
            },
            new SelectItem
            {
                Value = 200,
                Text  = "200"
            },
            new SelectItem
            {
                Value = 250,
                Text  = "250"
            },
            new SelectItem
            {
                Value = 300,
                Text  = "300"
            },
            new SelectItem
            {
                Value = 400,
                Text  = "400"
            },
            new SelectItem
            {
                Value = 500,
                Text  = "500"
            },
            new SelectItem
            {
                Value = 600,
                Text  = "600"
            },
            new SelectItem
            {
                Value = 800,
                Text  = "800"
            },
            new SelectItem
            {
                Value = 1000,
                Text  = "1000"
            }
        };
        #endregion

        #region Lista option Gain
        /// <summary>
        /// A shared list like TSampleOptions, but no item starts selected; it holds 21 values from
        /// 20 to 20480.
        /// </summary>
        public static readonly List<SelectItem> GainOptions = new List<SelectItem>
        {
            new SelectItem
            {
                Value = 20,
                Text  = "20"
            },
            new SelectItem
            {
                Value = 40,
                Text  = "40"
            },
            new SelectItem
            {
                Value = 80,
                Text  = "80"
            },
            new SelectItem
            {
                Value = 100,
                Text  = "100"
            },
            new SelectItem
            {
                Value = 160,
                Text  = "160"
            },
            new SelectItem
            {
                Value = 200,
                Text  = "200"
            },
            new SelectItem
            {
                Value = 320,
                Text  = "320"
            },
            new SelectItem
            {
                Value = 400,
                Text  = "400"
            },
            new SelectItem
            {
                Value = 500,
                Text  = "500"
            },
            new SelectItem
            {
                Value = 640,
                Text  = "640"
            },
            new SelectItem
            {
                Value = 800,
                Text  = "800"
            },
            new SelectItem
            {
                Value = 1000,
                Text  = "1000"
            },
            new SelectItem
            {
                Value = 1280,
                Text  = "1280"
            },
            new SelectItem
            {
                Value = 1600,
                Text  = "1600"
            },
            new SelectItem
            {
                Value = 2000,
                Text  = "2000"
            },
            new SelectItem
            {
                Value = 2560,
                Text  = "2560"
            },
            new SelectItem
            {
                Value = 3200,
                Text  = "3200"
            },
            new SelectItem
            {
                Value = 5120,
                Text  = "5120"
            },
            new SelectItem
            {
                Value = 6400,
                Text  = "6400"
            },
            new SelectItem
            {
                Value = 10240,
                Text  = "10240"
            },
            new SelectItem
            {
                Value = 20480,
                Text  = "20480"
            }
        };
        #endregion

        /// <summary>
        /// Expression-bodied, so each read returns a new list with new items and reads the Testi
        /// texts again; a selection made on one copy does not carry over to the next read.
        /// </summary>
        public static List<SelectItem> TriggerOptions => new List<SelectItem>
        {
            new SelectItem
            {
                Value = 0,
                Text  = Testi.Automatic
            },
            new SelectItem
            {
                Value = 1,
                Text  = Testi.External
            },
            new SelectItem
            {
                Value = 2,
                Text  = Testi.Immediate
            }
        };
        
        /// <summary>
        /// Also rebuilt on every read. Values start at 2, so the position differs from Value by two
        /// (position 0 holds Value 2), and code must use Value, not the index.
        /// </summary>
        public static List<SelectItem> FilterTypeOptions => new List<SelectItem>
        {
            new SelectItem
            {
                Value = 2,
                Text  = Testi.LowPass1
            },
            new SelectItem
            {
                Value = 3,
                Text  = Testi.LowPass2
            },
            new SelectItem
            {
                Value = 4,
                Text  = Testi.Bessel4
            },
            new SelectItem
            {
                Value = 5,
                Text  = Testi.Butterworth4
            },
            new SelectItem
            {
                Value = 6,
                Text  = Testi.NoFilter
            }
        };

        /// <summary>
        /// Turns a mode code into its long text: 1 and 2 have their own texts, while 0, 3 and any
        /// other number, negatives included, all give No.
        /// </summary>
        public static string VMode(int mode)
        {
            switch (mode)
            {
                case 0:
                    return Testi.No;
                case 1:
                    return Testi.TrueInterval;
                case 2:
                    return Testi.PseudoInterval;
                case 3:
                default:
                    return Testi.No;
            }
        }

        /// <summary>
        /// Short form of VMode. Code 3 instead maps to the fixed text "by DMT", which is not taken
        /// from Testi and so is the same in every language.
        /// </summary>
        public static string VModeShort(int mode)
        {
            switch (mode)
            {
                case 0:
                    return Testi.No;
                case 1:
                    return Testi.TrueInt;
                case 2:
                    return Testi.PseudoInt;
                case 3:
                    return "by DMT";
                default:
                    return Testi.No;
            }
        }

        /// <summary>
        /// Built once and shared through this field; readonly keeps the field from being reassigned
        /// but does not by itself stop the instance's values from being changed.
        /// </summary>
        public static readonly ThrustData DefaultThrustData = new ThrustData
        {
            BladeThickness = 13.7,
            BladeWidth     = 96,
            DeltaToPhi     = 0.5,
            DiamFrictionReducer     = 48,
            RodDiameter             = 37,
            RodWeight               = 6.5
        };
    }
}
