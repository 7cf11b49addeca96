/*
 * Reads and writes load-cycle data as XML, and computes results for one acquisition row from a
 * cycle. ListaLoadCycles implements IXmlSerializable by hand. ReadXml walks the reader node by
 * node, fills one current LoadCycle, and appends it to LoadCycles when it reaches that cycle's end
 * tag. WriteXml emits the same element and attribute names, and parses and formats numbers with
 * the en-US culture. LoadCycle.CalcEd takes a LoadCycleAcquisitionItem and overwrites its P0, P1,
 * P2, Uo, Ud and Ed from the item's kPa readings, the cycle's offsets, the calibration arguments,
 * and the current test and options.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;
using static Sdmt.BusinessObjects.ReportDataSource;

namespace Sdmt.Model
  {
  [XmlRoot]
  public class ListaLoadCycles : IXmlSerializable
    {
    [XmlElement(Type = typeof(LoadCycle), ElementName = "LoadCycle")]
    public List<LoadCycle> LoadCycles { get; set; }

    public ListaLoadCycles()
      {
      LoadCycles = new List<LoadCycle>();
      }

    public System.Xml.Schema.XmlSchema GetSchema()
      {
      return null;
      }

    /// <summary>
    /// Expects the reader on the ListaLoadCycles element, and adds to LoadCycles without clearing
    /// it. Field elements and DatoLoadCycle entries always go to the cycle opened by the most
    /// recent LoadCycle start tag.
    /// </summary>
    public void ReadXml(System.Xml.XmlReader reader)
      {
      LoadCycle loadCycle;
      String attr;

      // en-US makes '.' the decimal separator, so "12.5" parses the same on any machine culture.
      System.Globalization.CultureInfo cultureUS = System.Globalization.CultureInfo.GetCultureInfo("en-US");

      // Keeps the field cases from ever seeing null; the first LoadCycle start tag replaces it.
      loadCycle = new LoadCycle();

      reader.MoveToContent();
      // An empty <ListaLoadCycles/> has no end tag for the loop to stop at, so the element is
      // consumed and the method returns at once.
      if (reader.IsEmptyElement)
        {
        reader.Read();
        return;
        }
      reader.ReadStartElement();
      while (!(reader.NodeType == System.Xml.XmlNodeType.EndElement && reader.Name == "ListaLoadCycles"))
        {
        if (reader.NodeType == System.Xml.XmlNodeType.Element)
          {
          switch (reader.Name)
            {
            case "LoadCycle":
              // Read steps into the new cycle's children so the loop visits them next.
              loadCycle = new LoadCycle();
              reader.Read();
              break;

            case "ZmCAL":
              // ReadElementContentAsString consumes the whole element, end tag included, so the
              // reader already sits on the following node.
              loadCycle.ZmCAL = double.Parse(reader.ReadElementContentAsString(), cultureUS);
              break;

            case "ZmAB":
              loadCycle.ZmAB = double.Parse(reader.ReadElementContentAsString(), cultureUS);
              break;

            case "ZmC":
              loadCycle.ZmC = double.Parse(reader.ReadElementContentAsString(), cultureUS);
              break;

            case "ZLC":
              loadCycle.ZLC = double.Parse(reader.ReadElementContentAsString(), cultureUS);
              break;

            case "U0":
              loadCycle.U0 = double.Parse(reader.ReadElementContentAsString(), cultureUS);
              break;

            case "TimeStart":
              loadCycle.TimeStart = DateTime.Parse(reader.ReadElementContentAsString(), cultureUS);
              break;

            case "EndTime":
              loadCycle.EndTime = DateTime.Parse(reader.ReadElementContentAsString(), cultureUS);
              break;

            case "DeltaA":
              loadCycle.DeltaA = int.Parse(reader.ReadElementContentAsString(), cultureUS);
              break;

            case "DeltaB":
              loadCycle.DeltaB = int.Parse(reader.ReadElementContentAsString(), cultureUS);
              break;

            case "LoadCycleList":
              // Replaces the list the constructor created; the DatoLoadCycle entries that follow
              // are added to this new list.
              loadCycle.LoadCycleList = new List<LoadCycleItem>();
              reader.Read();
              break;

            case "DatoLoadCycle":
              // Every attribute is optional, and a missing or empty one leaves its property null.
              // A, B and C are parsed as integers, and TA, TB and TC as en-US doubles.
              var lc = new LoadCycleItem();

              attr = reader.GetAttribute("A");
              if (!string.IsNullOrEmpty(attr))
                {
                lc.A = int.Parse(attr);
                }

              attr = reader.GetAttribute("TA");
              if (!string.IsNullOrEmpty(attr))
                {
                lc.TA = double.Parse(attr, cultureUS);
                }

              attr = reader.GetAttribute("B");
              if (!string.IsNullOrEmpty(attr))
                {
                lc.B = int.Parse(attr);
                }

              attr = reader.GetAttribute("TB");
              if (!string.IsNullOrEmpty(attr))
                {
                lc.TB = double.Parse(attr, cultureUS);
                }

              attr = reader.GetAttribute("C");
              if (!string.IsNullOrEmpty(attr))
                {
                lc.C = int.Parse(attr);
                }

              attr = reader.GetAttribute("TC");
              if (!string.IsNullOrEmpty(attr))
                {
                lc.TC = double.Parse(attr, cultureUS);
                }


              loadCycle.LoadCycleList.Add(lc);
              reader.Read();
              break;

            default:
              // An unknown element is stepped into rather than skipped, so the loop still visits
              // its children.
              reader.Read();
              break;
              }
            // Skips the end-tag check below, which only applies to non-element nodes.
            continue;
            }

          // A LoadCycle end tag completes the current cycle; other end tags, text and whitespace
          // are just read past.
          if (reader.Name == "LoadCycle")
            {
            LoadCycles.Add(loadCycle);
            }
          reader.Read();
          }
      }

    /// <summary>
    /// Writes one LoadCycle element per entry, in list order. Nullable values appear only when they
    /// have a value, but ZLC and U0 are always written.
    /// </summary>
    public void WriteXml(System.Xml.XmlWriter writer)
      {
      System.Globalization.CultureInfo cultureUS = System.Globalization.CultureInfo.GetCultureInfo("en-US");
      foreach (var lc in LoadCycles)
        {
        writer.WriteStartElement("LoadCycle");

        if (lc.ZmCAL != null)
          {
          writer.WriteStartElement("ZmCAL");
          writer.WriteValue(lc.ZmCAL);
          writer.WriteEndElement();
          }
        if (lc.ZmAB != null)
          {
          writer.WriteStartElement("ZmAB");
          writer.WriteValue(lc.ZmAB);
          writer.WriteEndElement();
          }
        if (lc.ZmC != null)
          {
          writer.WriteStartElement("ZmC");
          writer.WriteValue(lc.ZmC);
          writer.WriteEndElement();
          }

        writer.WriteStartElement("ZLC");
        writer.WriteValue(lc.ZLC);
        writer.WriteEndElement();

        writer.WriteStartElement("U0");
        writer.WriteValue(lc.U0);
        writer.WriteEndElement();

        if (lc.TimeStart != null)
          {
          writer.WriteStartElement("TimeStart");
          writer.WriteValue(lc.TimeStart);
          writer.WriteEndElement();
          }

        if (lc.EndTime != null)
          {
          writer.WriteStartElement("EndTime");
          writer.WriteValue(lc.EndTime);
          writer.WriteEndElement();
          }

        if (lc.DeltaA != null)
          {
          writer.WriteStartElement("DeltaA");
          writer.WriteValue(lc.DeltaA.Value);
          writer.WriteEndElement();
          }

        if (lc.DeltaB != null)
          {
          writer.WriteStartElement("DeltaB");
          writer.WriteValue(lc.DeltaB.Value);
          writer.WriteEndElement();
          }

        // Needs LoadCycleList to be non-null, as the constructor leaves it. An empty list writes
        // no LoadCycleList element at all.
        if (lc.LoadCycleList.Count > 0)
          {
          writer.WriteStartElement("LoadCycleList");

          foreach (var item in lc.LoadCycleList)
            {
            writer.WriteStartElement("DatoLoadCycle");

            if (item.A != null)
              {
              writer.WriteAttributeString("A", item.A.Value.ToString("d", cultureUS));
              }
            if (item.TA != null)
              {
              // "f2" writes two decimals, e.g. 3.14159 becomes "3.14"; the integers use "d", with
              // no separators.
              writer.WriteAttributeString("TA", item.TA.Value.ToString("f2", cultureUS));
              }
            if (item.B != null)
              {
              writer.WriteAttributeString("B", item.B.Value.ToString("d", cultureUS));
              }
            if (item.TB != null)
              {
              writer.WriteAttributeString("TB", item.TB.Value.ToString("f2", cultureUS));
              }
            if (item.C != null)
              {
              writer.WriteAttributeString("C", item.C.Value.ToString("d", cultureUS));
              }
            if (item.TC != null)
              {
              writer.WriteAttributeString("TC", item.TC.Value.ToString("f2", cultureUS));
              }
            writer.WriteEndElement();
            }
          writer.WriteEndElement();
          }

        writer.WriteEndElement();
        }
      }
    }

  /// <summary>
  /// One load cycle. CalcEd subtracts or adds ZmAB, ZmC and ZmCAL as offsets, uses ZLC as the depth
  /// in the water calculation, and lets DeltaA and DeltaB override calibration values.
  /// </summary>
  public class LoadCycle
    {
    public double? ZmCAL { get; set; }
    /// <summary>
    /// Follows XmlSerializer's XxxSpecified pattern, which leaves the member out of default
    /// serialization while it is null; the same holds for the other Specified properties here.
    /// </summary>
    public bool ZmCALSpecified => ZmCAL != null;

    public double? ZmAB { get; set; }
    public bool ZmABSpecified => ZmAB != null;

    public double? ZmC { get; set; }
    public bool ZmCSpecified => ZmC != null;

    /// <summary>
    /// ZLC and U0 are not nullable, so WriteXml always writes them, and they stay 0 when the XML
    /// lacks them.
    /// </summary>
    public double ZLC { get; set; }

    public double U0 { get; set; }

    public DateTime? TimeStart { get; set; }
    public bool TimeStartSpecified => TimeStart != null;

    public DateTime? EndTime { get; set; }
    public bool EndTimeSpecified => EndTime != null;

    public int? DeltaA { get; set; }
    public bool DeltaASpecified => DeltaA != null;

    public int? DeltaB { get; set; }
    public bool DeltaBSpecified => DeltaB != null;

    public List<LoadCycleItem> LoadCycleList { get; set; }

    public LoadCycle()
      {
      LoadCycleList = new List<LoadCycleItem>();
      }

    /// <summary>
    /// Returns Ed, or null when the A and B readings are not both present and nonzero. A_kPa must
    /// have a value on every path, and C_kPa must have one when C is nonzero, because .Value is
    /// read on them. The item is changed in place, so its results are visible through its change
    /// notifications.
    /// </summary>
    public double? CalcEd(LoadCycleAcquisitionItem lcaItem, double calibDeltaA, double calibDeltaB, double coeffA, double coeffB, double factorEd)
      {

      // CurrentTest and CurrentOptions come from ReportDataSource through the static using.
      var test = CurrentTest;
      var currHydro = new Hydro(test.U, test.Zw);

      // Resets the outputs first so that results from an earlier call cannot survive on paths that
      // do not set them.
      lcaItem.Ed = null;
      lcaItem.P0 = null;
      lcaItem.P1 = null;
      lcaItem.P2 = null;
      lcaItem.Uo = 0d;
      lcaItem.Ud = 0d;

      int numCurves = 0;

      // A per-cycle DeltaA or DeltaB takes precedence over the calibration value passed in.
      double deltaA = this.DeltaA != null ? this.DeltaA.Value : calibDeltaA;
      double deltaB = this.DeltaB != null ? this.DeltaB.Value : calibDeltaB;


      // The two-reading path (100) needs both A_kPa and B_kPa present and nonzero; otherwise only
      // A is used (50).
      if (lcaItem.A_kPa != null && Math.Abs(lcaItem.A_kPa.Value) > 0 && lcaItem.B_kPa != null && Math.Abs(lcaItem.B_kPa.Value) > 0)
        numCurves = 100;
      else
        numCurves = 50;

      if (currHydro.Calculate)
        {
        // Example: ZLC 5, Zw 2, WaterDensity 1 gives (5 - 2) * 1 * 9.81 = 29.43. Above the water
        // level the result is negative and is clamped to 0.
        lcaItem.Uo = (ZLC - test.Zw) * CurrentOptions.DmtOptions.WaterDensity * 9.81;
        lcaItem.Uo = Math.Max(0, lcaItem.Uo);
        }
      else
        lcaItem.Uo = currHydro.GetUz(this.ZLC);

      if (numCurves == 100)
        {
        // Example: A_kPa 200, B_kPa 500, ZmAB 10, ZmCAL 5, deltaA 15, deltaB 40 give a corrected A
        // of 210 and a corrected B of 455. With coeffA 1.05 and coeffB 0.05, P0 = 220.5 - 22.75 =
        // 197.75. The next line sets a floor of 0.6 * 210 = 126.
        lcaItem.P0 = (coeffA * ((lcaItem.A_kPa.Value - ZmAB.GetValueOrDefault()) + (deltaA + ZmCAL.GetValueOrDefault()))) - (coeffB * ((lcaItem.B_kPa.Value - ZmAB.GetValueOrDefault()) - (deltaB - ZmCAL.GetValueOrDefault())));
        lcaItem.P0 = Math.Max(lcaItem.P0.Value, ((lcaItem.A_kPa.Value - ZmAB.GetValueOrDefault()) + (deltaA + ZmCAL.GetValueOrDefault())) * 0.6);
        // P0 below Uo is lifted to just above Uo, which also keeps the Ud denominator from being
        // zero.
        if (lcaItem.P0 < lcaItem.Uo)
          lcaItem.P0 = lcaItem.Uo + 0.11;
        }

      // With a single reading, or when Feeler is 0, P0 is the corrected A alone, replacing any
      // two-reading result.
      if (numCurves != 100 || CurrentOptions.DmtOptions.Feeler == 0)
        {
        lcaItem.P0 = (lcaItem.A_kPa.Value - ZmAB.GetValueOrDefault()) + (deltaA + ZmCAL.GetValueOrDefault());
        }


      // The comparison is false for a null P0; in every other case P0 ends up at 0 or above.
      if (lcaItem.P0 < 0)
        lcaItem.P0 = 0;

      if (numCurves == 100)
        {
        // In the example above, P1 = (500 - 10) - (40 - 5) = 455.
        lcaItem.P1 = (lcaItem.B_kPa.Value - ZmAB.GetValueOrDefault()) - (deltaB - ZmCAL.GetValueOrDefault());
        }

      if (lcaItem.C != null && lcaItem.C != 0)
        {
        // Only a present, nonzero C yields P2. C is the reading, but C_kPa supplies the value.
        lcaItem.P2 = (lcaItem.C_kPa.Value - ZmC.GetValueOrDefault()) + (deltaA + ZmCAL.GetValueOrDefault());

        if (lcaItem.A != null)
          {
          //controllo esplicitamente che Uo sia diverso da P0 (che potrebbe essere una rettifica di Uo)
          if (lcaItem.P0 != lcaItem.Uo)
            lcaItem.Ud = (lcaItem.P2.Value - lcaItem.Uo) / (lcaItem.P0.Value - lcaItem.Uo);

          }
        }

      if (numCurves == 100 && lcaItem.P0 != null)
        {
        // Example: factorEd 34.7 with P1 455 and P0 197.75 gives 34.7 * 257.25 / 1000 ≈ 8.93. The
        // result is then clamped to the range 0 to 999.9.
        lcaItem.Ed = factorEd * (lcaItem.P1 - lcaItem.P0) / 1000;
        lcaItem.Ed = Math.Max(0, lcaItem.Ed.Value);
        lcaItem.Ed = Math.Min(999.9, lcaItem.Ed.Value);
        }


      return lcaItem.Ed;
      }
    }


  /// <summary>
  /// One raw reading, stored as attributes of a DatoLoadCycle element. A, B and C are integers, TA,
  /// TB and TC are doubles, and each is null when its attribute is absent.
  /// </summary>
  public class LoadCycleItem
    {

    public int? A { get; set; }
    public bool ASpecified => A != null;

    public double? TA { get; set; }
    public bool TASpecified => TA != null;

    public int? B { get; set; }
    public bool BSpecified => B != null;

    public double? TB { get; set; }
    public bool TBSpecified => TB != null;

    public int? C { get; set; }
    public bool CSpecified => C != null;

    public double? TC { get; set; }
    public bool TCSpecified => TC != null;
    }

  [XmlRoot]
  public class ListaDissipazioni
    {
    [XmlElement(Type = typeof(Dissipazione), ElementName = "Dissipazione")]
    public List<Dissipazione> Dissipazioni { get; set; }

    public ListaDissipazioni()
      {
      Dissipazioni = new List<Dissipazione>();
      }

    }
  }
