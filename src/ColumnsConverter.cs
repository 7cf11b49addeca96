/*
 * Passes on a Telerik grid's bound columns, leaving out those whose binding path is one of three
 * listed names; it converts one way only.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Telerik.Windows.Controls;

namespace Sdmt
{
    public class ColumnsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string[] excluded = new string[] { "Zabs", "DisplayDeltaA", "DisplayDeltaB"};
            // Columns that are not GridViewBoundColumnBase are dropped. The result is a deferred
            // query, so it reflects the collection's contents each time it is enumerated.
            return  (value as GridViewColumnCollection)
                .OfType<GridViewBoundColumnBase>()
                .Where(c => !excluded.Contains(c.DataMemberBinding.Path.Path));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
