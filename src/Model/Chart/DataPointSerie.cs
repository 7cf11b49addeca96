/*
 * One chart point: nullable X and Y, line flag, optional distance.
 */
namespace Sdmt.Model.Chart
{
    class DataPointSerie
    {
        internal double? Xvalue { get; set; }
        internal double? Yvalue { get; set; }
        internal bool IsLine { get; set; }
        internal decimal? Distance { get; set; }
    }
}
