using System.Collections.ObjectModel;

/// <summary>
/// Modello del valore della Serie di un Travel Time (non elaborata)
/// </summary>
public class SerieVxElab
{
    #region Properties
    /// <summary>
    /// Items stays null until assigned.
    /// </summary>
    public string SeriesType { get; set; }
    public ObservableCollection<SampleVx> Items { get; set; }
    public int Id { get; set; }
    #endregion
}
