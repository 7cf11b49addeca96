using System.ComponentModel.DataAnnotations;

/// <summary>
/// Modello per l'elenco degli oggetti da visualizzare in tabella
/// </summary>
public class DatiTabella
{
    #region Properties
    /// <summary>
    /// Identificativo del sismogramma
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Profondità del sensore
    /// </summary>
    public double Ztop { get; set; }

    /// <summary>
    /// Profondità del sensore successivo
    /// </summary>
    public string Zbottom { get; set; }

    /// <summary>
    /// Velocità onde di volume. Format "# ##0.0"
    /// </summary>
    public string Vp { get; set; }
    #endregion
}
