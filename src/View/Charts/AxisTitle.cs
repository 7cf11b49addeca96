using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace Sdmt.View.Charts
{
    /// <summary>
    /// The title shown beside a chart axis.
    /// </summary>
    public class AxisTitle : ContentControl
    {
    }

    /// <summary>
    /// The text of an axis tick: the number without trailing zeros, at most two decimals.
    /// </summary>
    public class TickLabelConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is IConvertible number && !(value is string)
                ? System.Convert.ToDouble(number, culture).ToString("0.##", culture)
                : value?.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
