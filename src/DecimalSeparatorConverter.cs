/*
 * A WPF value converter that shows a bound value as text and parses typed text back to a double
 * under the current culture. Convert returns value.ToString(), or null for a null value.
 * ConvertBack ignores its culture argument and uses CultureInfo.CurrentCulture for both the
 * separator and the parse.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Sdmt
{
    class DecimalSeparatorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string decimal_separator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            return value?.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string stringValue)
            {
                try
                {
                    string decimal_separator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
                    // Both '.' and ',' become the current decimal separator, so either key works;
                    // with a ',' culture, "3.5" becomes "3,5" and parses to 3.5. Group separators
                    // are turned into separators too, so "1,234.5" gives "1.234.5" under a '.'
                    // culture and fails to parse.
                    stringValue = stringValue.Replace(".", decimal_separator).Replace(",", decimal_separator);
                    return double.Parse(stringValue, CultureInfo.CurrentCulture);
                }
                catch (FormatException)
                {
                    // Text that does not parse goes back unchanged as the original string, not as
                    // a number; non-string values are also returned as they are.
                    return value;
                }
            }

            return value;
        }
    }
}
