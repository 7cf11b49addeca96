using System.Collections.Generic;

public class Campioni
{
    public int? Cod { get; set; }
    /// <summary>
    /// Znext and sZnext give the next sensor's depth, 0 when absent; check for 0 before using it as
    /// an interval bottom.
    /// </summary>
    public double Zsensor { get; set; }
    /// <summary>
    /// Contiene lo Z del prossimo sensore nella stringa passata dalla macchina di acquisizione. 0 se non presente.
    /// </summary>
    public string sZnext { get; set; }
    /// <summary>
    /// Contiene lo Z del prossimo sensore convertito in double. 0 se non presente.
    /// </summary>
    public double Znext { get; set; }
    public int id { get; set; }
    public double DelaySample { get; set; }
    public double DelaySampleMax { get; set; }
    public double SampleTime { get; set; }
    public double nSamples { get; set; }
    public double Tmarker { get; set; }
    /// <summary>
    /// list holds the raw samples and listFiltered the filtered copy; both stay null until
    /// assigned.
    /// </summary>
    public List<double> list { get; set; }
    public List<double> listFiltered { get; set; }
}
