/*
 * Holds one acquisition row for data binding: the A, B and C readings with their times, and the
 * results that LoadCycle.CalcEd writes back (P0, P1, P2, Uo, Ud, Ed). Each setter raises
 * PropertyChanged only when the new value differs from the stored one. The Display properties
 * convert between the user's input pressure unit and the stored readings, and keep each reading
 * and its kPa copy in step. DisplayBA and TimeEd are computed on every read and have no backing
 * field.
 */
using GalaSoft.MvvmLight;
using static Sdmt.BusinessObjects.ReportDataSource;
using System;

namespace Sdmt.Model
{
  public class LoadCycleAcquisitionItem : ObservableObject
  {
    public LoadCycleAcquisitionItem()
    {
    }
    private bool invalidRow;

    public bool InvalidRow
    {
      get { return invalidRow; }
      set
      {
        if (invalidRow != value)
        {
          invalidRow = value;
          RaisePropertyChanged(() => InvalidRow);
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
          RaisePropertyChanged(() => ErrorMsg);
        }
      }
    }


    private int rowNumber;
    public int RowNumber
    {
      get { return rowNumber; }
      set
      {
        if (value != rowNumber)
        {
          rowNumber = value;
          RaisePropertyChanged(() => RowNumber);
        }
      }
    }

    /// <summary>
    /// Setting A or A_kPa directly leaves the other unchanged; only DisplayA updates both.
    /// </summary>
    private double? a;

    public double? A
    {
      get { return a; }
      set
      {
        if (a != value)
        {
          a = value;
          RaisePropertyChanged(() => A);
        }
      }
    }

    private double? a_kPa;

    public double? A_kPa
    {
      get { return a_kPa; }
      set
      {
        if (a_kPa != value)
        {
          a_kPa = value;
          RaisePropertyChanged(() => A_kPa);
        }
      }
    }

    /// <summary>
    /// The getter scales the stored value by PressureBarToInput. The setter converts to the stored
    /// unit, rounds to two decimals and stores A_kPa as that value times 100, rounded to a whole
    /// number. With both factors equal to 1, entering 2.347 stores A 2.35 and A_kPa 235.
    /// </summary>
    public double? DisplayA
    {
      get
      {
        return A * CurrentOptions.GeneralOptions.PressureBarToInput;
      }
      set
      {
        var val = value != null ? Math.Round(value.Value * CurrentOptions.GeneralOptions.PressureInputToBar, 2) : value;
        // The comparison is made against the rounded value, so entering 2.352 while A is 2.35
        // changes nothing and raises no notification.
        if (A != val)
        {
          // Writes the backing fields directly and then raises all three notifications itself.
          a = val;
          a_kPa = val != null ? Math.Round(val.Value * 100, 0) : val;
          RaisePropertyChanged(nameof(DisplayA));
          RaisePropertyChanged(nameof(A));
          RaisePropertyChanged(nameof(A_kPa));
        }
      }
    }

    private double? timeA;

    public double? TimeA
    {
      get { return timeA; }
      set
      {
        if (timeA != value)
        {
          timeA = value;
          RaisePropertyChanged(() => TimeA);
        }
      }
    }

    private double? b;

    public double? B
    {
      get { return b; }
      set
      {
        if (b != value)
        {
          b = value;
          RaisePropertyChanged(() => B);
        }
      }
    }
    private double? b_kPa;

    public double? B_kPa
    {
      get { return b_kPa; }
      set
      {
        if (b_kPa != value)
        {
          b_kPa = value;
          RaisePropertyChanged(() => B_kPa);
        }
      }
    }

    public double? DisplayB
    {
      get
      {
        return B * CurrentOptions.GeneralOptions.PressureBarToInput;
      }
      set
      {
        // Same conversion and rounding as DisplayA, applied to B and B_kPa.
        var val = value != null ? Math.Round(value.Value * CurrentOptions.GeneralOptions.PressureInputToBar, 2) : value;
        if (B != val)
        {
          b = val;
          b_kPa = val != null ? Math.Round(val.Value * 100, 0) : val;
          RaisePropertyChanged(nameof(DisplayB));
          RaisePropertyChanged(nameof(B));
          RaisePropertyChanged(nameof(B_kPa));

        }
      }
    }
    private double? timeB;

    public double? TimeB
    {
      get { return timeB; }
      set
      {
        if (timeB != value)
        {
          timeB = value;
          RaisePropertyChanged(() => TimeB);
        }
      }
    }
    private double? c;

    public double? C
    {
      get { return c; }
      set
      {
        if (c != value)
        {
          c = value;
          RaisePropertyChanged(() => C);
        }
      }
    }

    private double? c_kPa;

    public double? C_kPa
    {
      get { return c_kPa; }
      set
      {
        if (c_kPa != value)
        {
          c_kPa = value;
          RaisePropertyChanged(() => C_kPa);
        }
      }
    }

    public double? DisplayC
    {
      get
      {
        return C * CurrentOptions.GeneralOptions.PressureBarToInput;
      }
      set
      {
        // Same conversion and rounding as DisplayA, applied to C and C_kPa.
        var val = value != null ? Math.Round(value.Value * CurrentOptions.GeneralOptions.PressureInputToBar, 2) : value;
        if (C != val)
        {
          c = val;
          c_kPa = val != null ? Math.Round(val.Value * 100, 0) : val;
          RaisePropertyChanged(nameof(DisplayC));
          RaisePropertyChanged(nameof(C));
          RaisePropertyChanged(nameof(C_kPa));
        }
      }
    }

    private double? timeC;

    public double? TimeC
    {
      get { return timeC; }
      set
      {
        if (timeC != value)
        {
          timeC = value;
          RaisePropertyChanged(() => TimeC);
        }
      }
    }

    /// <summary>
    /// Difference in display units, e.g. DisplayB 5.0 and DisplayA 2.0 give 3.0. Null when either
    /// side is missing.
    /// </summary>
    public double? DisplayBA
    {
      get
      {
        if (DisplayB == null || DisplayA == null)
          return null;
        return DisplayB - DisplayA;
      }
    }

    private double? ed;

    /// <summary>
    /// After CalcEd this is null unless both A and B readings were used; otherwise it lies between
    /// 0 and 999.9.
    /// </summary>
    public double? Ed
    {
      get { return ed; }
      set
      {
        if (ed != value)
        {
          ed = value;
          RaisePropertyChanged(() => Ed);
        }
      }
    }


    /// <summary>
    /// Midpoint of the A and B times, e.g. 15 and 35 give 25. Null when either time is missing.
    /// </summary>
    public double? TimeEd
    {
      get
      {
        if (TimeA == null || TimeB == null)
          return null;
        return (TimeA.Value + TimeB.Value) / 2d;
      }
    }


    private double? p0;

    /// <summary>
    /// After CalcEd this is never below 0 when A_kPa had a value.
    /// </summary>
    public double? P0
    {
      get { return p0; }
      set
      {
        if (p0 != value)
        {
          p0 = value;
          RaisePropertyChanged(() => P0);
        }
      }
    }

    private double? p1;

    /// <summary>
    /// CalcEd leaves this null when only the A reading was used.
    /// </summary>
    public double? P1
    {
      get { return p1; }
      set
      {
        if (p1 != value)
        {
          p1 = value;
          RaisePropertyChanged(() => P1);
        }
      }
    }

    private double? p2;

    /// <summary>
    /// CalcEd sets this only when C is present and nonzero.
    /// </summary>
    public double? P2
    {
      get { return p2; }
      set
      {
        if (p2 != value)
        {
          p2 = value;
          RaisePropertyChanged(() => P2);
        }
      }
    }

    private double uo;

    /// <summary>
    /// Not nullable. CalcEd resets it to 0, then sets it either from ZLC and Zw or from
    /// Hydro.GetUz.
    /// </summary>
    public double Uo
    {
      get { return uo; }
      set
      {
        if (uo != value)
        {
          uo = value;
          RaisePropertyChanged(() => Uo);
        }
      }
    }

    private double ud;

    /// <summary>
    /// Stays 0 when CalcEd cannot form the ratio, that is, when C is missing or zero, A is missing,
    /// or P0 equals Uo.
    /// </summary>
    public double Ud
    {
      get { return ud; }
      set
      {
        if (ud != value)
        {
          ud = value;
          RaisePropertyChanged(() => Ud);
        }
      }
    }
  }

}
