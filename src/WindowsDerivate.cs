/*
 * Pairs a Telerik ScatterLineSeries with a Sensor string; both start null.
 */
using Telerik.Windows.Controls.ChartView;

public class WindowsDerivate
{
    #region Properties

    // Temp i sensors intercettati
    public ScatterLineSeries scatterLineSeries { get; set; }
    public string Sensor { get; set; }

    #endregion
}
