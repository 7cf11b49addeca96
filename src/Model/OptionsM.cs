/*
 * Defines the application's settings tree: ApplicationOptions holds general, DMT, two seismogram
 * (VsOptions, VpOptions), graphic and report groups, each given defaults by its constructor. The
 * tree is persisted with XmlSerializer, so members marked XmlIgnore, such as ApplicationConstants,
 * the UI selections and the editable flags, are not stored and come back with constructor values
 * on load. Copy uses the same XML round trip to produce an independent copy. ApplicationOptions,
 * GeneralOptions and ReportOptions derive from ObservableObject, and GraphicOptions validates two
 * ranges on every set.
 */
using Sdmt.ViewModel;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Xml.Serialization;

namespace Sdmt.Model
{
    #region Options

    // opzioni dell'applicazione
    [XmlRoot]
    public class ApplicationOptions : GalaSoft.MvvmLight.ObservableObject
    {
        /// <summary>
        /// Nullable, so a file that lacks it deserializes as null.
        /// </summary>
        public int? Version { get; set; }

        public GeneralOptions GeneralOptions { get; set; }
        public DmtOptions DmtOptions { get; set; }
        public SismogrammaOptions VsOptions { get; set; }
        public SismogrammaOptions VpOptions { get; set; }
        public GraphicOptions GraphicOptions { get; set; }
        public ReportOptions ReportOptions { get; set; }

        [XmlIgnore]
        public ApplicationConstants ApplicationConstants { get; set; }

        /// <summary>
        /// XmlSerializer calls this constructor before reading, so any group missing from a file
        /// keeps these defaults. Vs and Vp share a type, but Vp's Step is set to 1.0 while Vs keeps
        /// the type's 0.5.
        /// </summary>
        public ApplicationOptions()
        {
            GeneralOptions = new GeneralOptions();
            DmtOptions = new DmtOptions();
            VsOptions = new SismogrammaOptions()
            {
                StepPI = 1.0,
                StepTI = 1.0
            };
            VpOptions = new SismogrammaOptions()
            {
                Step = 1.0,
                StepPI = 1.0,
                StepTI = 1.0
            };
            GraphicOptions = new GraphicOptions();
            ReportOptions = new ReportOptions();
            ApplicationConstants = new ApplicationConstants();
        }

        /// <summary>
        /// Makes a deep copy by serializing to XML in memory and reading it back. XmlIgnore members
        /// are not carried over, so the copy gets fresh ApplicationConstants and unset UI-only
        /// fields. On any exception, including a range failure thrown by a GraphicOptions setter
        /// during reading, the error is logged and null is returned, so callers must check for it.
        /// </summary>
        public ApplicationOptions Copy()
        {
            try
            {
                using (var stream = new MemoryStream())
                {
                    var serializer = new XmlSerializer(typeof(ApplicationOptions));
                    serializer.Serialize(stream, this);
                    // Rewinds the stream so Deserialize reads from the start of what was just
                    // written.
                    stream.Position = 0;

                    return (ApplicationOptions)serializer.Deserialize(stream);
                }

            }
            catch (Exception e)
            {
                MainViewModel.log.Error(string.Format(Constants.CultureIT, "Test.Copy() - {0}", e.Message));
            }

            return null;
        }

        /// <summary>
        /// Maps tip index 0, 1 and 2 to the cone, DMT and CPT distances; any other index returns
        /// 0.5.
        /// </summary>
        public double TipDistance(int tip)
        {
            double distance = 0.5;
            switch (tip)
            {
                case 0: distance = GeneralOptions.ConeDistance; break;
                case 1: distance = GeneralOptions.DmtDistance; break;
                case 2: distance = GeneralOptions.CptDistance; break;
            }
            return distance;
        }

        /// <summary>
        /// Same mapping keyed by exact, case-sensitive names; for example "dmt" matches nothing and
        /// yields 0.5.
        /// </summary>
        public double TipDistance(string tip)
        {
            double distance = 0.5;
            switch (tip)
            {
                case "Cone": distance = GeneralOptions.ConeDistance; break;
                case "DMT": distance = GeneralOptions.DmtDistance; break;
                case "CPT": distance = GeneralOptions.CptDistance; break;
            }
            return distance;
        }


    }

    #region Generali

    public class GeneralOptions : GalaSoft.MvvmLight.ObservableObject
    {
        public int DepthUM { get; set; }
        public int InputPressureUM { get; set; }

        /// <summary>
        /// These four read-only factors treat input as kPa when InputPressureUM is nonzero and as
        /// bar when it is 0. For example, with 0 an input of 2.5 times PressureInputTokPa gives 250
        /// kPa, and 250 times PressurekPaToInput gives 2.5 back.
        /// </summary>
        [XmlIgnore]
        public double PressureInputTokPa
        {
            get { return this.InputPressureUM != 0 ? 1 : 100; }
        }

        [XmlIgnore]
        public double PressureInputToBar
        {
            get { return this.InputPressureUM != 0 ? 0.01 : 1; }
        }

        [XmlIgnore]
        public double PressurekPaToInput
        {
            get { return this.InputPressureUM != 0 ? 1 : 0.01; }
        }

        [XmlIgnore]
        public double PressureBarToInput
        {
            get { return this.InputPressureUM != 0 ? 100 : 1; }
        }

        public string Language { get; set; }
        public string DecimalSeparator { get; set; }
        public bool ShowInclinationData { get; set; }

        /// <summary>
        /// UI selections, not serialized; Language and DecimalSeparator are the persisted values.
        /// </summary>
        [XmlIgnore]
        public System.Windows.Controls.ComboBoxItem SelectedLanguage { get; set; }
        [XmlIgnore]
        public System.Windows.Controls.ComboBoxItem SelectedDecimalSeparator { get; set; }

        public double DmtDistance { get; set; }
        public double ConeDistance { get; set; }
        public double CptDistance { get; set; }
        public bool DebugMode { get; set; }

        /// <summary>
        /// Not set by the constructor, so they start at 0.
        /// </summary>
        public double VsDistance { get; set; }
        public double VpDistance { get; set; }

        /// <summary>
        /// These defaults apply to new settings and to any element missing from a loaded file.
        /// </summary>
        public GeneralOptions()
        {
            this.Language = "en-US";
            this.DecimalSeparator = ",";
            this.DmtDistance = 0.5;
            this.ConeDistance = 0.5;
            this.CptDistance = 0.7;
            this.DebugMode = false;
        }
    }
    #endregion

    #region DMT

    /// <summary>
    /// DMT settings; unlike ApplicationOptions, this class raises no change notifications.
    /// </summary>
    public class DmtOptions
    {
        public double Step { get; set; }
        public double P_TFS { get; set; }
        public double V_PMin { get; set; }
        public double V_PMax { get; set; }
        public bool ShowSigma { get; set; }
        public bool HasThrust { get; set; }
        public ThrustData ThrustData { get; set; }

        public int Formule { get; set; }
        public bool IdFiltering { get; set; }

        /// <summary>
        /// IsNullable makes XmlSerializer write a null value as an element marked xsi:nil instead
        /// of omitting it; each filter value pairs with the boolean just before it.
        /// </summary>
        [XmlElement(IsNullable = true)]
        public double? IdFilterValue { get; set; }

        public bool EdFiltering { get; set; }

        [XmlElement(IsNullable = true)]
        public double? EdFilterValue { get; set; }

        public bool KdFiltering { get; set; }

        [XmlElement(IsNullable = true)]
        public double? KdFilterValue { get; set; }

        public bool OcrFiltering { get; set; }

        [XmlElement(IsNullable = true)]
        public double? OcrFilterValue { get; set; }

        public double WaterDensity { get; set; }

        /// <summary>
        /// Shows WaterDensity multiplied by 1000 and stores entered values divided by 1000, so
        /// entering 1025 stores 1.025. The setter writes only on a change.
        /// </summary>
        [XmlIgnore]
        public double DisplayWaterDensity
        {
            get
            {
                return this.WaterDensity * 1000;
            }

            set
            {
                if (this.WaterDensity != value / 1000)
                    this.WaterDensity = value / 1000;
            }
        }
        public double IdUpperLimit { get; set; }
        public int Feeler { get; set; }
        public DmtFormulaParameter K0 { get; set; }
        public DmtFormulaParameter Rm { get; set; }
        public DmtFormulaParameter Su { get; set; }
        public DmtFormulaParameter OCR { get; set; }

        public DmtOptions()
        {
            this.Step = 0.2;
            this.P_TFS = 100;
            this.V_PMin = 0;
            this.V_PMax = 5;
            this.ShowSigma = true;
            this.HasThrust = false;
            this.ThrustData = Constants.DefaultThrustData.ShallowCopy();
            this.IdFiltering = false;
            this.EdFiltering = false;
            this.KdFiltering = false;
            this.OcrFiltering = false;
            this.WaterDensity = 1;
            this.IdUpperLimit = 1.2;
            this.Feeler = 1;

            // Each formula parameter starts as a member-wise clone of the first entry of its
            // table, so edits here leave the table entry unchanged.
            this.K0 = Constants.K0_Values[0].ShallowCopy();
            this.Rm = Constants.Rm_Values[0].ShallowCopy();
            this.Su = Constants.Su_Values[0].ShallowCopy();
            this.OCR = Constants.OCR_Values[0].ShallowCopy();
        }

        /// <summary>
        /// True when the selected Rm entry has an Id above 0.
        /// </summary>
        public bool ManualRm()
        {
            return this.Rm.Id > 0;
        }
    }

    /// <summary>
    /// Only Id, Name, m, n, k and OCR are saved. The editable and visible flags are not serialized
    /// and are false after loading or Copy, because the constructor sets nothing.
    /// </summary>
    public class DmtFormulaParameter
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public double m { get; set; }

        [XmlIgnore]
        public bool mEditable { get; set; }
        public double n { get; set; }

        [XmlIgnore]
        public bool nEditable { get; set; }
        public double k { get; set; }

        [XmlIgnore]
        public bool kEditable { get; set; }
        public double OCR { get; set; }

        [XmlIgnore]
        public bool OcrVisible { get; set; }

        /// <summary>
        /// MemberwiseClone copies every field; since all fields are value types or strings, the
        /// clone shares nothing that can be changed in place.
        /// </summary>
        public DmtFormulaParameter ShallowCopy()
        {
            return (DmtFormulaParameter)this.MemberwiseClone();
        }

        public DmtFormulaParameter()
        {

        }
    }

    #endregion

    #region Sismogramma

    /// <summary>
    /// Settings used by both seismogram groups; ApplicationOptions overrides some step values after
    /// construction.
    /// </summary>
    public class SismogrammaOptions
    {
        public double Step { get; set; }
        public double StepPI { get; set; }
        public double StepTI { get; set; }
        public bool PerformCalibration { get; set; }
        public bool ShowVsDMT { get; set; }

        public TrueIntervalOptions TrueIntervalOptions { get; set; }
        public PseudoIntervalOptions PseudoIntervalOptions { get; set; }

        public SismogrammaOptions()
        {
            this.Step = 0.5;
            this.StepPI = 1;
            this.StepTI = 1;
            this.PerformCalibration = true;
            this.ShowVsDMT = true;
            this.TrueIntervalOptions = new TrueIntervalOptions();
            this.PseudoIntervalOptions = new PseudoIntervalOptions();
        }
    }

    public class TrueIntervalOptions
    {
        public bool MeasureWindowing { get; set; }
        public bool ElaborationWindowing { get; set; }
        public bool AutomaticRephase { get; set; }

        public FilterTI Filter { get; set; }
        public WindowTI Window { get; set; }
        public RephaseTI Rephase { get; set; }

        public TrueIntervalOptions()
        {
            this.AutomaticRephase = true;
            this.MeasureWindowing = true;
            this.ElaborationWindowing = true;
            this.Filter = new FilterTI { Code = 5, P1 = 180 };
            this.Window = new WindowTI { Code = 4 };
            this.Rephase = new RephaseTI { Code = 0 };
        }
    }

    public class PseudoIntervalOptions
    {
        public int SeismogramsPerPage { get; set; } // seismograms per page

        // filtering options
        public FilterTI Filter { get; set; }

        // processing options
        public bool RealTimeProcessing { get; set; }
        public bool IsVsAVerage { get; set; }

        public PseudoIntervalOptions()
        {
            this.SeismogramsPerPage = 10;
            this.Filter = new FilterTI { Code = 6, P1 = 180 };
            this.RealTimeProcessing = false;
            this.IsVsAVerage = true;
        }
    }

    #endregion

    #region Grafico

    public class GraphicOptions
    {
        public double MaxDistanceDMT { get; set; }
        public double MaxDistanceVS { get; set; }
        public double MaxDistanceVP { get; set; }
        public List<string> GraphsDefault { get; set; }

        /// <summary>
        /// [Range] is not enforced on ordinary property sets, so the setter calls
        /// Validator.ValidateProperty. It throws a ValidationException for values outside 0 to 32
        /// before the field is assigned; for example, 40 throws and the old value stays.
        /// </summary>
        [Range(0, 32)]
        public int MaxTests
        {
            get
            {
                return maxTests;
            }
            set
            {
                Validator.ValidateProperty(value, new ValidationContext(this, null, null) { MemberName = "MaxTests" });
                maxTests = value;
            }
        }
        public string[] DefaultColors { get; set; }

        /// <summary>
        /// Same validation, for the range 96 to 400.
        /// </summary>
        [Range(96, 400)]
        public int ScreenResolution
        {
            get
            {
                return screenResolution;
            }
            set
            {
                Validator.ValidateProperty(value, new ValidationContext(this, null, null) { MemberName = "ScreenResolution" });
                screenResolution = value;
            }
        }
        public int PrintResolution { get; set; }
        public int SeriesType { get; set; }
        public int NumberOfLine { get; set; }

        /// <summary>
        /// Field initializers run before the constructor body, so these fields already hold valid
        /// values before the validated setters are called there.
        /// </summary>
        int maxTests = 12;
        int screenResolution = 192;
        public GraphicOptions()
        {
            this.MaxDistanceDMT = 0.5;
            this.MaxDistanceVS = 1.0;
            this.MaxDistanceVP = 1.0;
            this.MaxTests = 12;
            this.ScreenResolution = 192;
            this.PrintResolution = 100;
            SeriesType = 1;
            NumberOfLine = 1;
        }
    }

    #endregion

    #region Report

    /// <summary>
    /// Report settings; the three template paths notify bindings on change and start as null.
    /// </summary>
    public class ReportOptions : GalaSoft.MvvmLight.ObservableObject
    {
        public bool ShowTS { get; set; }
        public string PaperSize { get; set; }
        public int GraphsPerPage { get; set; }
        public int GraphsPIPerPage { get; set; }

        string coverPage;
        public string CoverPage
        {
            get { return this.coverPage; }
            set
            {
                if (this.coverPage != value)
                {
                    this.coverPage = value;
                    RaisePropertyChanged("CoverPage");
                }
            }
        }

        string portraitTemplate;
        public string PortraitTemplate
        {
            get { return this.portraitTemplate; }
            set
            {
                if (this.portraitTemplate != value)
                {
                    this.portraitTemplate = value;
                    RaisePropertyChanged("PortraitTemplate");
                }
            }
        }

        string landscapeTemplate;
        public string LandscapeTemplate
        {
            get { return this.landscapeTemplate; }
            set
            {
                if (this.landscapeTemplate != value)
                {
                    this.landscapeTemplate = value;
                    RaisePropertyChanged("LandscapeTemplate");
                }
            }
        }

        public ReportOptions()
        {
            this.ShowTS = false;
            this.PaperSize = "A4";
            this.GraphsPerPage = 10;
            this.GraphsPIPerPage = 22;
        }
    }

    #endregion

    #region Constants

    /// <summary>
    /// Thresholds and limits. ApplicationOptions marks this group XmlIgnore, so after loading or
    /// Copy these values come from this constructor rather than from a file.
    /// </summary>
    public class ApplicationConstants
    {
        // DMT
        public double DmtResetTime { get; set; }
        public double DmtResetPressure { get; set; }

        // SIS
        public double CalibrationFilter { get; set; }
        public double MinDeltaTimeC { get; set; }
        public double VsLowerLimit { get; set; }
        public double VsUpperLimit { get; set; }
        public double VpLowerLimit { get; set; }
        public double VpUpperLimit { get; set; }
        public double MinTime { get; set; }

        public double EminWarning { get; set; }
        public double EminError { get; set; }

        public double IminWarning { get; set; }
        public double IminError { get; set; }

        public double KminWarning { get; set; }
        public double KminError { get; set; }

        public double UminWarning { get; set; }
        public double UminError { get; set; }

        public ApplicationConstants()
        {
            DmtResetTime = 5.0;
            DmtResetPressure = 0.03;
            CalibrationFilter = 0.2;
            MinDeltaTimeC = 4;
            VsLowerLimit = 15;
            VsUpperLimit = 3000;
            VpLowerLimit = 150;
            VpUpperLimit = 5000;
            MinTime = 1.2;

            EminWarning = 0.5;
            EminError = 0.0;

            IminWarning = 0.1;
            IminError = 0.0;

            KminWarning = 0.1;
            KminError = 0.0;

            UminWarning = -0.3;
            UminError = 1.2;
        }
    }

    #endregion
    #endregion
}
