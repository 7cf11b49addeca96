/*
 * Style selectors for grid rows and cells. The three row selectors return an error style for
 * invalid rows of their own item type. The two cell selectors grade DmtElabItem timings into
 * error, warning and ok bands. Returning null leaves the grid's default style in place.
 */
using System.Windows;
using System.Windows.Controls;
using Sdmt.Model;

namespace Sdmt
{
    /// <summary>
    /// Returns RowErrorStyle only for DmtElabItem rows whose InvalidRow flag is set. Any other row
    /// gets null.
    /// </summary>
    public class DmtRowStyle : StyleSelector
    {
        public Style RowErrorStyle { get; set; }

        public override Style SelectStyle(object item, DependencyObject container)
        {
            if (item is DmtElabItem)
            {
                DmtElabItem rowitem = item as DmtElabItem;
                if (rowitem != null && rowitem.InvalidRow)
                {
                    return RowErrorStyle;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Same rule as DmtRowStyle, applied to DissAcquisitionItem rows.
    /// </summary>
    public class DissRowStyle : StyleSelector
    {
        public Style RowErrorStyle { get; set; }

        public override Style SelectStyle(object item, DependencyObject container)
        {
            if (item is DissAcquisitionItem)
            {
                DissAcquisitionItem rowitem = item as DissAcquisitionItem;
                if (rowitem != null && rowitem.InvalidRow)
                {
                    return RowErrorStyle;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Same rule as DmtRowStyle, applied to LoadCycleAcquisitionItem rows.
    /// </summary>
    public class LoadCycleRowStyle : StyleSelector
    {
        public Style RowErrorStyle { get; set; }

        public override Style SelectStyle(object item, DependencyObject container)
        {
            if (item is LoadCycleAcquisitionItem)
            {
                LoadCycleAcquisitionItem rowitem = item as LoadCycleAcquisitionItem;
                if (rowitem != null && rowitem.InvalidRow)
                {
                    return RowErrorStyle;
                }
            }
            return null;
        }
    }



    /// <summary>
    /// Grades TimeA as an error outside 5..25, a warning outside 7..20 and ok otherwise. For
    /// example, 4 is an error, 6 is a warning and 15 is ok.
    /// </summary>
    public class TACellStyle : StyleSelector
    {
        public Style CellErrorStyle { get; set; }
        public Style CellWarningStyle { get; set; }
        public Style CellOkStyle { get; set; }

        public override Style SelectStyle(object item, DependencyObject container)
        {
            if (item is DmtElabItem)
            {
                DmtElabItem rowitem = item as DmtElabItem;
                if (rowitem != null)
                {
                    // The error band is tested first because it encloses the warning band. The
                    // comparisons are strict, so exactly 5 or 25 fall through to the warning test,
                    // where they count as warnings.
                    if (rowitem.TimeA < 5 || rowitem.TimeA > 25)
                    {
                        return CellErrorStyle;
                    }
                    if (rowitem.TimeA < 7 || rowitem.TimeA > 20)
                    {
                        return CellWarningStyle;
                    }
                    else return CellOkStyle;
                }
            }
            // Items of any other type get null, which keeps the default cell style.
            return null;
        }
    }

    /// <summary>
    /// Same scheme as TACellStyle, for TimeAB with wider bands: error outside 5..30, warning
    /// outside 8..25. For example, 31 is an error, 27 is a warning and 10 is ok.
    /// </summary>
    public class TBCellStyle : StyleSelector
    {
        public Style CellErrorStyle { get; set; }
        public Style CellWarningStyle { get; set; }
        public Style CellOkStyle { get; set; }

        public override Style SelectStyle(object item, DependencyObject container)
        {
            if (item is DmtElabItem)
            {
                DmtElabItem rowitem = item as DmtElabItem;
                if (rowitem != null)
                {
                    if (rowitem.TimeAB < 5 || rowitem.TimeAB > 30)
                    {
                        return CellErrorStyle;
                    }
                    if (rowitem.TimeAB < 8 || rowitem.TimeAB > 25)
                    {
                        return CellWarningStyle;
                    }
                    else return CellOkStyle;
                }
            }
            return null;
        }
    }
}
