/*
 * Data classes for nested chart setups, plus a filtered catalog of chart boxes. UserConfigurations
 * groups named lists of Configuration. Each Configuration holds Tabs, and each Tab holds Plots,
 * with plot type, dot size and line thickness kept at both the configuration level and the tab
 * level. GraphList flattens one plot together with its tab's title, index and display settings.
 * EditorBoxModel fills a fixed catalog in its constructor, keeps the entries that suit a
 * configuration code, and returns them through GetBoxModels. JsonConfig, TipDefault and MarkerTime
 * are small holders of plain values.
 */
using Sdmt.Classes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Microsoft.Win32;
using Microsoft.Deployment.WindowsInstaller;

namespace Sdmt.Model
{
  public class UserConfigurations
  {
    public int Version { get; set; }

    /// <summary>
    /// Each entry pairs a ConfigurationsName with its own list of Configuration, so the same
    /// configuration layout can appear under several names.
    /// </summary>
    public List<ListConfigurations> ListConfigurations { get; set; }
  }

  public class ListConfigurations
  {
    public string ConfigurationsName { get; set; }

    public List<Configuration> Configurations { get; set; }
  }

  public class CustomTabModel
  {
    public int JsonVersion { get; set; }

    public List<Configuration> Configurations { get; set; }
  }
  
  public class Configuration
  {   
    public string ConfigurationName { get; set; }
    
    public int DotSize { get; set; }
    
    public int LineThickness { get; set; }
    
    public int PlotType { get; set; }
    
    /// <summary>
    /// Tabs carry their own PlotType, PlotColor, DotSize and LineThickness, separate from the ones
    /// on this class.
    /// </summary>
    public List<Tab> Tabs { get; set; }
  }

  public class Tab
  {
    public string TabTitle { get; set; }

    public bool ShowZabs { get; set; }

    /// <summary>
    /// Backing field for Plots; the getter hands out this same list instance, so adding to or
    /// removing from it through a Tab changes that Tab.
    /// </summary>
    private List<Plot> plots;
    public List<Plot> Plots
    {
      get { return plots; }
      set { plots = value;}
    }
    
    public int PlotType { get; set; }
    public string PlotColor { get; set; }
    public int DotSize { get; set; }
    public int LineThickness { get; set; }
  }

  public class Plot
  {
    public string PlotParam { get; set; }

    public bool IsWater { get; set; }

    public bool ColorPoints { get; set; }
  }
  
  /// <summary>
  /// One flat row per plot, joining plot data (PlotParam, ColorPoints) with tab data (TabTitle,
  /// TabIndex) and drawing settings.
  /// </summary>
  public class GraphList
  {
    public string PlotParam { get; set; }
    public string TabTitle { get; set; }
    public int TabIndex { get; set; }
    public bool ColorPoints { get; set; }
    public int PlotType { get; set; }
    public string PlotColor { get; set; }
    public int DotSize { get; set; }
    public int LineThickness { get; set; }
    /// <summary>
    /// The text leaves out TabIndex and PlotColor, so two rows that differ only in those fields
    /// print the same.
    /// </summary>
    public override string ToString()
    {
      return string.Format("GraphList: [PlotParam={0}, TabTitle={1}, ColorPoints={2}, PlotType={3}, DotSize={4}, LineThickness={5}]", PlotParam, TabTitle, ColorPoints, PlotType, DotSize, LineThickness);
    }
  }
  
  class EditorBoxModel
  {
    /// <summary>
    /// BoxModels is the full catalog built in the constructor, and BoxModelsFiltered is the subset
    /// chosen for the configuration code.
    /// </summary>
    List<BoxModel> BoxModels = new List<BoxModel>();
    List<BoxModel> BoxModelsFiltered = new List<BoxModel>();

    /// <summary>
    /// Returns the filtered list itself rather than a copy; it is empty when the constructor failed
    /// before or during filtering.
    /// </summary>
    internal List<BoxModel> GetBoxModels()
    {
      return BoxModelsFiltered;
    }

    /// <summary>
    /// Selection by code: the type loop, then the combined Vs/G0 boxes for DMT-VS codes, then
    /// Gamma, Rho and U0 unless the code is a VP-only or VS-only one.
    /// </summary>
    internal EditorBoxModel(string configurationCode)
    {
      try
      {
        // BoxType drives the substring match below, and BoxParam is the key the explicit lookups
        // search for; titles and Um hold inline sub tags for subscripts.
        BoxModels.Add(new BoxModel { BoxName = "ChartCorrectedReadings", BoxType = "DMT", BoxTitle = "Corrected Readings", BoxParam = "P0P1", BoxDescription = "Qui descrizione", Um = "P<sub>0</sub>,P<sub>1</sub> [kPa]" });
        BoxModels.Add(new BoxModel { BoxName = "ChartCorrectedAReadings", BoxType = "DMT", BoxTitle = "Corrected A Readings", BoxParam = "P0", BoxDescription = "Qui descrizione", Um = "P<sub>0</sub> [kPa]" });
        BoxModels.Add(new BoxModel { BoxName = "ChartCorrectedBReadings", BoxType = "DMT", BoxTitle = "Corrected B Readings", BoxParam = "P1", BoxDescription = "Qui descrizione", Um = "P<sub>1</sub> [kPa]" });
        BoxModels.Add(new BoxModel { BoxName = "ChartDeltaP", BoxType = "DMT", BoxTitle = "P1 - P0", BoxParam = "DeltaP", BoxDescription = "Qui descrizione", Um = "ΔP [kPa]" });
        BoxModels.Add(new BoxModel { BoxName = "ChartCorrectedCReadings", BoxType = "DMT", BoxTitle = "Corrected C Reading and U", BoxParam = "P2U", BoxDescription = "Qui descrizione", Um = "P<sub>2</sub> and U [kPa]" });
        BoxModels.Add(new BoxModel { BoxName = "ChartCorrectedC1Readings", BoxType = "DMT", BoxTitle = "Corrected C Readings", BoxParam = "P2", BoxDescription = "Qui descrizione", Um = "P<sub>2</sub> [kPa]" });
        BoxModels.Add(new BoxModel { BoxName = "ChartMaterialIndex", BoxType = "DMT", BoxTitle = "Material Index", BoxParam = "Id", BoxDescription = "Qui descrizione", Um = "I<sub>D<sub>" });
        BoxModels.Add(new BoxModel { BoxName = "ChartPorePressureIndex", BoxType = "DMT", BoxTitle = "Pore Pressure Index", BoxParam = "Ud", BoxDescription = "Qui descrizione", Um = "U<sub>D</sub>" });
        BoxModels.Add(new BoxModel { BoxName = "ChartHorizontalStressIndex", BoxType = "DMT", BoxTitle = "Horizontal Stress Index", BoxParam = "Kd", BoxDescription = "Qui descrizione", Um = "K<sub>D<sub>" });
        BoxModels.Add(new BoxModel { BoxName = "ChartDilatometerModulus", BoxType = "DMT", BoxTitle = "Dilatometer Modulus", BoxParam = "Ed", BoxDescription = "Qui descrizione", Um = "E<sub>D</sub> [MPa]" });
        BoxModels.Add(new BoxModel { BoxName = "ChartSBTProfile", BoxType = "DMT", BoxTitle = "SBT<sub>DMT</sub> Profile", BoxParam = "SBTProfile", BoxDescription = "Qui descrizione", Um = "I<sub>D<sub>" });
        BoxModels.Add(new BoxModel { BoxName = "ChartConstrainedModulus", BoxType = "DMT", BoxTitle = "Constrained Modulus", BoxParam = "M", BoxDescription = "Qui descrizione", Um = "M [MPa]" });
        BoxModels.Add(new BoxModel { BoxName = "ChartShearStrenght", BoxType = "DMT", BoxTitle = "Undrained Shear Strength", BoxParam = "Su", BoxDescription = "Qui descrizione", Um = "Su [kPa]" });
        BoxModels.Add(new BoxModel { BoxName = "ChartFrictionAngle", BoxType = "DMT", BoxTitle = "Friction Angle", BoxParam = "Phi", BoxDescription = "Qui descrizione", Um = "φ [deg]" });
        BoxModels.Add(new BoxModel { BoxName = "ChartOVERCONSOLIDATION", BoxType = "DMT", BoxTitle = "Overconsolidation Ratio", BoxParam = "OCR", BoxDescription = "Qui descrizione", Um = "OCR" });
        BoxModels.Add(new BoxModel { BoxName = "ChartPreconsolidationPressure", BoxType = "DMT", BoxTitle = "Preconsolidation Pressure", BoxParam = "SigmaP", BoxDescription = "Qui descrizione", Um = "σ'<sub>p</sub> [kPa]" });
        BoxModels.Add(new BoxModel { BoxName = "ChartEarthPressureCoefficient", BoxType = "DMT", BoxTitle = "Earth Pressure Coefficient", BoxParam = "K0", BoxDescription = "Qui descrizione", Um = "K<sub>0</sub>" });
        BoxModels.Add(new BoxModel { BoxName = "ChartHorizontalEffectiveStress", BoxType = "DMT", BoxTitle = "Horizontal Effective Stress", BoxParam = "SigmaH", BoxDescription = "Qui descrizione", Um = "σ'<sub>h</sub> [kPa]" });
        BoxModels.Add(new BoxModel { BoxName = "ChartHorizontalTotalStress", BoxType = "DMT", BoxTitle = "Horizontal Total Stress", BoxParam = "SigmaTotH", BoxDescription = "Qui descrizione", Um = "σ<sub>h</sub> [kPa]" });
        BoxModels.Add(new BoxModel { BoxName = "ChartVerticalEffectiveStress", BoxType = "DMT", BoxTitle = "Vertical Effective Stress", BoxParam = "SigmaPrimoV", BoxDescription = "Qui descrizione", Um = "σ'<sub>v</sub> [kPa]" });
        BoxModels.Add(new BoxModel { BoxName = "ChartVerticalTotalStress", BoxType = "DMT", BoxTitle = "Vertical Total Stress", BoxParam = "SigmaV", BoxDescription = "Qui descrizione", Um = "σ<sub>v</sub> [kPa]" });
        BoxModels.Add(new BoxModel { BoxName = "ChartSBTChart", BoxType = "DMT", BoxTitle = "SBT<sub>DMT</sub> Chart", BoxParam = "SBTChart", BoxDescription = "Qui descrizione", Um = "I<sub>D<sub>" });

        // VS-typed entries are picked whenever the code contains "VS", for example "VS", "VS-VP"
        // and "DMT-VS".
        BoxModels.Add(new BoxModel { BoxName = "ChartVs", BoxType = "VS", BoxTitle = "Shear Wave Velocity", BoxParam = "Vs", BoxDescription = "Qui descrizione", Um = "Vs [m/s]" });
        BoxModels.Add(new BoxModel { BoxName = "ChartMaxShearMod", BoxType = "VS", BoxTitle = "Maximum Shear Modulus", BoxParam = "G0", BoxDescription = "Qui descrizione", Um = "G<sub>0</sub> [MPa]" });

        // dmt-vs
        BoxModels.Add(new BoxModel { BoxName = "ChartVsDMT", BoxType = "DMT", BoxTitle = "Shear Wave Velocity (DMT)", BoxParam = "VsDMT", BoxDescription = "Qui descrizione", Um = "Vs<sub>DMT</sub> [m/s]" });
        // VsDMT and G0DMT are typed DMT, not VS, so they come with any code containing "DMT",
        // including plain "DMT".
        BoxModels.Add(new BoxModel { BoxName = "ChartMaxShearModDMT", BoxType = "DMT", BoxTitle = "Maximum Shear Modulus (DMT)", BoxParam = "G0DMT", BoxDescription = "Qui descrizione", Um = "G<sub>0</sub><sub>DMT</sub> [MPa]" });

        // dmt-vs-vp
        BoxModels.Add(new BoxModel { BoxName = "ChartVp", BoxType = "VP", BoxTitle = "Compression Wave Velocity", BoxParam = "Vp", BoxDescription = "Qui descrizione", Um = "Vp [m/s]" });

        // OTHER-typed entries are picked by the type loop only when the code itself contains
        // "OTHER"; otherwise they reach the filtered list through the explicit lookups further
        // down.
        BoxModels.Add(new BoxModel { BoxName = "ChartBulkUnitWeight", BoxType = "OTHER", BoxTitle = "Bulk Unit Weight", BoxParam = "Gamma", BoxDescription = "Qui descrizione", Um = "ɣ [kN/m³]" });
        BoxModels.Add(new BoxModel { BoxName = "ChartSoilDensity", BoxType = "OTHER", BoxTitle = "Soil Density", BoxParam = "Rho", BoxDescription = "Qui descrizione", Um = "ρ [kg/m³]" });

        // configurazioni dmt
        BoxModels.Add(new BoxModel { BoxName = "U", BoxType = "OTHER", BoxTitle = "U", BoxParam = "U0", BoxDescription = "Qui descrizione", Um = "U" });

        // generiche
        BoxModels.Add(new BoxModel { BoxName = "ChartVsAndVsDMT", BoxType = "OTHER", BoxTitle = "Shear Wave Velocity (Vs And VsDMT)", BoxParam = "VsAndVsDMT", BoxDescription = "Qui descrizione", Um = "Vs and Vs<sub>DMT</sub> [m/s]" });
        BoxModels.Add(new BoxModel { BoxName = "ChartVsOrVsDMT", BoxType = "OTHER", BoxTitle = "Shear Wave Velocity (Vs Or VsDMT)", BoxParam = "VsOrVsDMT", BoxDescription = "Qui descrizione", Um = "Vs or Vs<sub>DMT</sub> [m/s]" });
        BoxModels.Add(new BoxModel { BoxName = "ChartMaxShearModCalcAndDMT", BoxType = "OTHER", BoxTitle = "Maximum Shear Modulus (Calc. and DMT)", BoxParam = "G0AndG0DMT", BoxDescription = "Qui descrizione", Um = "G<sub>0</sub> and G<sub>0</sub><sub>DMT</sub> [MPa]" });
        BoxModels.Add(new BoxModel { BoxName = "ChartMaxShearModDMCalcOrDMT", BoxType = "OTHER", BoxTitle = "Maximum Shear Modulus (Calc. or DMT)", BoxParam = "G0OrG0DMT", BoxDescription = "Qui descrizione", Um = "G<sub>0</sub> or G<sub>0</sub><sub>DMT</sub> [MPa]" });

        // The list is reset before filtering starts, so an exception inside the loop leaves it
        // empty or partly filled.
        BoxModelsFiltered = new List<BoxModel>();
        foreach (BoxModel b in BoxModels)
        {
          // Matching is by case-insensitive substring, so "DMT-VS-VP" takes DMT, VS and VP boxes
          // in one pass, while any code containing "OTHERDMT" skips the loop entirely.
          if (configurationCode.ToUpper().Contains(b.BoxType.ToUpper()) && !configurationCode.ToUpper().Contains("OTHERDMT")) { BoxModelsFiltered.Add(b); }
        }
        // Unlike the loop, these comparisons are exact and case-sensitive, so "dmt-vs" gets the
        // typed boxes but not the four combined Vs/G0 boxes.
        if (configurationCode == "DMT-VS" || configurationCode == "DMT-VS-VP")
        {
          BoxModel bm = BoxModels.FirstOrDefault(x => x.BoxParam == "VsAndVsDMT");
          if (bm != null) { BoxModelsFiltered.Add(bm); }

          bm = BoxModels.FirstOrDefault(x => x.BoxParam == "VsOrVsDMT");
          if (bm != null) { BoxModelsFiltered.Add(bm); }

          bm = BoxModels.FirstOrDefault(x => x.BoxParam == "G0AndG0DMT");
          if (bm != null) { BoxModelsFiltered.Add(bm); }

          bm = BoxModels.FirstOrDefault(x => x.BoxParam == "G0OrG0DMT");
          if (bm != null) { BoxModelsFiltered.Add(bm); }
        }

        // Gamma and Rho are added for every code except plain "VP". Tracing "VP": the loop keeps
        // only the Vp box and this block is skipped, so one box remains.
        if (configurationCode.ToUpper() != "VP")
        {
          BoxModel bm = BoxModels.FirstOrDefault(x => x.BoxParam == "Gamma");
          if (bm != null) { BoxModelsFiltered.Add(bm); }

          bm = BoxModels.FirstOrDefault(x => x.BoxParam == "Rho");
          if (bm != null) { BoxModelsFiltered.Add(bm); }

          // U0 is left out for "VS" and "VS-VP". Tracing "DMT": the loop gives the DMT boxes, then
          // Gamma, Rho and U0 follow.
          if (configurationCode.ToUpper() != "VS" && configurationCode.ToUpper() != "VS-VP")
          {
            bm = BoxModels.FirstOrDefault(x => x.BoxParam == "U0");
            if (bm != null) { BoxModelsFiltered.Add(bm); }
          }
        }
      }
      catch (Exception ex)
      {
        // The failure is logged and the constructor still returns normally; a null
        // configurationCode throws at the first ToUpper in the loop, which leaves an empty
        // filtered list.
        Classes.Log.Wl("EditBoxModel()", ex, false, true);
      }
    }
  }

  class BoxModel
  {
    public string BoxName { get; set; }
    public string BoxType { get; set; }
    public string BoxTitle { get; set; }
    public string BoxParam { get; set; }
    public string Um { get; set; }
    public string BoxDescription { get; set; }
    public bool ShowWatermark { get; set; }
  }

  public class JsonConfig
  {
    public TipDefault TipDefault { get; set; }

    /// <summary>
    /// Creates TipDefault up front, so a new JsonConfig has a non-null TipDefault before any value
    /// is assigned.
    /// </summary>
    public JsonConfig()
    {
      TipDefault = new TipDefault();
    }
  }

  public class TipDefault
  {
    public string Name { get; set; }

    public int Code { get; set; }

    public double Z { get; set; }
  }

  public class MarkerTime
  {
    public double Tm { get; set; }
    public double Zref { get; set; }
    public string WaveType { get; set; }
  }
}
