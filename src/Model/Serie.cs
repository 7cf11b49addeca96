/*
 * Holds sample series, each with a type string, an Id and its samples in an ObservableCollection,
 * which the constructor creates empty so Items starts non-null.
 */
using Sdmt.Classes;
using System.Collections.ObjectModel;
using System.Management;
using System.Windows;

namespace Sdmt.Model
{
  public class Serie
  {
    public Serie()
    {
      Items = new ObservableCollection<SensorSample1>();
    }

    public string SeriesType { get; set; }
    public int Id { get; set; }
    public ObservableCollection<SensorSample1> Items { get; set; }
  }

  public class SensorSample1
  {
    public double Time { get; set; }
    /// <summary>
    /// Nullable, so a sample can carry a time and counter without a reading.
    /// </summary>
    public double? S { get; set; }
    public int Counter { get; set; }
  }

  public class MessTabellaStack
  {
    public double Tm { get; set; }
    public double Zref { get; set; }
    public string WaveType { get; set; }
  }
}
