/*
 * Converts an int to Visibility for one-way bindings, using Hidden rather than Collapsed so the
 * element keeps its layout space. With no parameter, positive values are shown. A parameter n of
 * zero or more shows only values equal to n; a negative parameter -n shows every value except n.
 * For example, with parameter "-2", value 2 gives Hidden and value 3 gives Visible.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Sdmt
{
    public class IntToVisibilityHiddenConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var result = false;

            int max = 0;
            var val = 0;

            // The parameter must be a string or null, because the cast throws on any other type;
            // text that does not parse sets max to 0, so then only a value of 0 is shown.
            if (parameter != null && !int.TryParse((string)parameter, out max))
            {
                max = 0;
            }

            // A boxed int matches both tests and ends up in val; a null or non-int value leaves
            // val at 0.
            if (value is int?)
            {
                if (value == null) return false;
                val = ((int?)value).GetValueOrDefault();
            }

            if (value is int)
            {
                val = (int)value;
            }

            if (parameter == null)
            {
                result = val > 0;
            }
            else
            {
                if (max >= 0)
                {
                    result = val == max;
                }
                else
                {
                    result = val != Math.Abs(max);
                }
            }

            return result ? Visibility.Visible : Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Conversion back is not supported, so the binding must be one-way.
            throw new NotSupportedException();
        }
    }

}
