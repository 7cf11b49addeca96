/*
 * WPF value converter that shows a number with the decimal separator returned by
 * Options.DecimalSeparator and hands edited text back with a dot.
 */
using System.Globalization;
using System.Windows.Data;

namespace Sdmt.Helpers
{
    public class ConvertDoubleToText : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            var respText = string.Empty;
            if (value != null)
            {
                // Swaps the separator in the value's string form. For example, 3.5 becomes "3,5"
                // when the separator is "," and stays "3.5" otherwise. Null gives an empty string.
                respText = Options.DecimalSeparator() == "," ? value.ToString().Replace('.', ',') : value.ToString().Replace(',', '.');
            }
            return respText;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            // Always returns dot-separated text, whatever the display separator; null passes
            // through unchanged.
            if (value != null)
                return value.ToString().Replace(',', '.');
            return value;
        }
    }
}
