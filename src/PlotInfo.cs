/// <summary>
/// Modello dei tempi di riferimento dei vari sismogrammmi
/// </summary>
public class PlotInfo
{
    #region Properties
    /// <summary>
    /// Tempo calcolato dal t0. Notare che il tempo dovuto al DelaySample è già sottratto a priori. Per ottenere il vero tempo iniziale occorre effettuare T + DelaySample o meglio T - delayStimato.
    /// </summary>
    public double T { get; set; }

    /// <summary>
    /// orizzontale nei sismografi a triggers
    /// </summary>
    public double S { get; set; }
    #endregion
}
