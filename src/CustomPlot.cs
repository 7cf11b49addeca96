/*
 * A plot layout tree: CustomPlot holds JsonTest entries, each JsonTest holds JsonTab entries, and
 * each JsonTab holds JsonPlot entries. JsonPlot carries the styling for its main series and a
 * parallel overlay style, plus optional zoom, visible ranges and axis limit objects. The
 * constructors create the child lists empty, so a new tree can be filled with Add calls without
 * null checks. JsonPlot, PlotZoom and VisibleRange set nothing, so every nested object stays null
 * until assigned. XAxis chooses its fallback limits from a parameter name, while YAxis always
 * falls back to 0..10.
 */
using System.Collections.Generic;

/// <summary>
/// Root of the tree; IsDirty is the flag to set when the content has to be written to a file again.
/// </summary>
public class CustomPlot
{
    #region Properties
    public int JsonPlotVersion { get; set; }
    public int ConfigurationVersion { get; set; }
    /// <summary>
    /// Richiede di essere salvata su un file
    /// </summary>
    public bool IsDirty { get; set; }
    public bool IgnoreDisableTest { get; set; }
    public List<JsonTest> Tests { get; set; }
    #endregion

    #region Constructors
    /// <summary>
    /// A new instance starts clean and not ignoring disabled tests, with an empty Tests list; both
    /// version numbers stay 0 until assigned.
    /// </summary>
    public CustomPlot()
    {
        IsDirty = false;
        Tests = new List<JsonTest>();
        IgnoreDisableTest = false;
    }
    #endregion
}

public class JsonTest
{
    #region Properties
    public string TestName { get; set; }
    public string ConfigurationName { get; set; }
    public List<JsonTab> Tabs { get; set; }
    #endregion

    #region Constructors
    /// <summary>
    /// Only Tabs is created; TestName and ConfigurationName stay null.
    /// </summary>
    public JsonTest()
    {
        Tabs = new List<JsonTab>();
    }
    #endregion
}

public class JsonTab
{
    #region Properties
    public string TabTitles { get; set; }
    public bool ShowZabs { get; set; }
    public int DotSize { get; set; }
    public int LineThickness { get; set; }
    public string PlotColor { get; set; }
    public bool ColorPoints { get; set; }
    public int PlotType { get; set; }
    public List<JsonPlot> Plots { get; set; }
    #endregion

    #region Constructors
    /// <summary>
    /// The tab-level defaults are a dot size of 4, a line thickness of 2 and plot type 0. PlotColor
    /// is set to null on purpose, so no colour is chosen until one is assigned. ColorPoints stays
    /// false.
    /// </summary>
    public JsonTab()
    {
        ShowZabs = false;
        DotSize = 4;
        LineThickness = 2;
        PlotType = 0;
        Plots = new List<JsonPlot>();
        PlotColor = null;
    }
    #endregion
}

public class JsonPlot
{
    #region Properties
    public bool IsOnlyOverlay { get; set; }
    public string PlotParam { get; set; }
    public int PlotType { get; set; }
    public int DotSize { get; set; }
    public string PlotColor { get; set; }
    public int LineThickness { get; set; }
    /// <summary>
    /// The four Overlay values repeat the main PlotType, DotSize, PlotColor and LineThickness set,
    /// but for the overlay drawing.
    /// </summary>
    public int OverlayPlotType { get; set; }
    public int OverlayDotSize { get; set; }
    public string OverlayPlotColor { get; set; }
    public int OverlayLineThickness { get; set; }
    public bool ColorPoints { get; set; }
    public bool isWater { get; set; }
    public bool inReport { get; set; }
    public PlotZoom Zoom { get; set; }
    public VisibleRange VerticalVisibleRange { get; set; }
    public VisibleRange HorizontalVisibleRange { get; set; }
    public YAxis YAxis { get; set; }
    public XAxis XAxis { get; set; }
    #endregion

    #region Constructors
    /// <summary>
    /// Sets nothing, so ints are 0, bools are false, and PlotParam, the colours, Zoom, both
    /// VisibleRange values, YAxis and XAxis are all null; readers must check for null before use.
    /// </summary>
    public JsonPlot()
    {
    }
    #endregion
}

/// <summary>
/// Three pairs of nullable limits: the defaults, the values the user changed, and the fallback used
/// when the parameter has no data.
/// </summary>
public class YAxis
{
    #region Properties
    // Default
    public double? YMinDefault { get; set; }
    public double? YMaxDefault { get; set; }
    // Modificati dalla User
    public double? YMinUser { get; set; }
    public double? YMaxUser { get; set; }
    // Parametro senza dati
    public double? YMinNoValue { get; set; }
    public double? YMaxNoValue { get; set; }
    #endregion

    #region CTOR
    /// <summary>
    /// Only the no-data pair is filled, with 0..10; the Default and User pairs stay null until
    /// assigned.
    /// </summary>
    public YAxis()
    {
        YMinNoValue = 0;
        YMaxNoValue = 10;
    }
    #endregion
}

public class XAxis
{
    #region Properties
    // Default
    public double? XMinDefault { get; set; }
    public double? XMaxDefault { get; set; }
    // Modificati dalla User
    public double? XMinUser { get; set; }
    public double? XMaxUser { get; set; }
    // Parametro senza dati
    public double? XMinNoValue { get; set; }
    public double? XMaxNoValue { get; set; }
    #endregion

    #region CTOR
    /// <summary>
    /// Only XMinNoValue and XMaxNoValue are set, from the parameter name. A null or empty name, or
    /// any name not listed, leaves both null. The C# string switch is case-sensitive, so "gamma"
    /// falls to the default case, while "Gamma" gives 10..30.
    /// </summary>
    public XAxis(string par)
    {
        #region Set Min Max
        if (!string.IsNullOrEmpty(par))
        {
            switch (par)
            {
                // VELOCITA' caso PRINCIPALE
                case "P0":
                    XMinNoValue = 0;
                    XMaxNoValue = 100;
                    break;
                case "P1":
                    XMinNoValue = 0;
                    XMaxNoValue = 100;
                    break;
                case "P2":
                    XMinNoValue = 0;
                    XMaxNoValue = 100;
                    break;
                case "P0P1":
                    XMinNoValue = 0;
                    XMaxNoValue = 100;
                    break;
                case "P2U":
                    XMinNoValue = 0;
                    XMaxNoValue = 100;
                    break;
                // GammaVs shares the Gamma range, 10..30.
                case "GammaVs":
                case "Gamma":
                    XMinNoValue = 10;
                    XMaxNoValue = 30;
                    break;

                // VELOCITA' caso SECONDARIO
                case "DeltaP":
                    XMinNoValue = 0;
                    XMaxNoValue = 100;
                    break;
                // Id uses 0.1..10, so its lower bound stays above zero, like SBTProfile below.
                case "Id":
                    XMinNoValue = 0.1;
                    XMaxNoValue = 10;
                    break;
                // Ud is the only range here with a negative minimum: -0.5..1.5.
                case "Ud":
                    XMinNoValue = -0.5;
                    XMaxNoValue = 1.5;
                    break;
                case "Kd":
                    XMinNoValue = 0;
                    XMaxNoValue = 100;
                    break;
                case "Ed":
                    XMinNoValue = 0;
                    XMaxNoValue = 100;
                    break;
                case "SBTProfile":
                    XMinNoValue = 0.1;
                    XMaxNoValue = 10;
                    break;

                // VELOCITA' caso TERZIARIO
                case "M":
                    XMinNoValue = 0;
                    XMaxNoValue = 100;
                    break;
                case "Su":
                    XMinNoValue = 0;
                    XMaxNoValue = 100;
                    break;
                // Phi starts at 20 rather than 0, giving 20..50.
                case "Phi":
                    XMinNoValue = 20;
                    XMaxNoValue = 50;
                    break;
                case "VsDMT": //serie indipendente
                    XMinNoValue = 0;
                    XMaxNoValue = 100;
                    break;
                case "OCR":
                    XMinNoValue = 0;
                    XMaxNoValue = 10;
                    break;

                // SIGMA caso PRINCIPALE
                case "SigmaP":
                    XMinNoValue = 0;
                    XMaxNoValue = 10;
                    break;
                case "K0":
                    XMinNoValue = 0;
                    XMaxNoValue = 10;
                    break;
                case "U0":
                    XMinNoValue = 0;
                    XMaxNoValue = 10;
                    break;
                case "U":
                    XMinNoValue = 0;
                    XMaxNoValue = 10;
                    break;
                case "SigmaV":
                    XMinNoValue = 0;
                    XMaxNoValue = 100;
                    break;
                case "SigmaPrimoV":
                    XMinNoValue = 0;
                    XMaxNoValue = 100;
                    break;
                case "SigmaH":
                    XMinNoValue = 0;
                    XMaxNoValue = 200;
                    break;
                case "SigmaTotH":
                    XMinNoValue = 0;
                    XMaxNoValue = 200;
                    break;

                // SIGMA caso SECONDARIO
                case "SBTChart":
                    // SBTChart has the smallest minimum in the table, 0.05, with a maximum of 10.
                    XMinNoValue = 0.05;
                    XMaxNoValue = 10;
                    break;

                //SIGMA caso TERZazio
                case "Vs":
                    XMinNoValue = 0;
                    XMaxNoValue = 100;
                    break;
                case "Rho": //caso specifico vs densita
                    // Rho uses the largest scale here, 1000..3000.
                    XMinNoValue = 1000;
                    XMaxNoValue = 3000;
                    break;
                case "G0":
                    XMinNoValue = 0;
                    XMaxNoValue = 100;
                    break;
                case "Vp":
                    XMinNoValue = 0;
                    XMaxNoValue = 1000;
                    break;
                // Unlisted names leave both no-data limits null.
                default:
                    break;
            }
        }
        #endregion
    }
    #endregion
}

/// <summary>
/// All four zoom bounds default to 0, since no constructor sets them.
/// </summary>
public class PlotZoom
{
    #region Properties
    public double HorZoomStart { get; set; }
    public double HorZoomEnd { get; set; }
    public double VertZoomStart { get; set; }
    public double VertZoomEnd { get; set; }
    #endregion
}

/// <summary>
/// From and To are not checked against each other, so From may be greater than To.
/// </summary>
public class VisibleRange
{
    #region Properties
    public double From { get; set; }
    public double To { get; set; }
    #endregion
}
