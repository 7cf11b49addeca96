/*
 * Negates a bool for bindings, the same way in both directions. A null value becomes false, and a
 * non-bool value throws InvalidCastException at the cast.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Sdmt
{
    class InvertBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool? v = (bool?)value;
            if (!v.HasValue) return false;
            return v.HasValue ? !v.Value : v;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool? v = (bool?)value;
            if (!v.HasValue) return false;
            return v.HasValue ? !v.Value : v;
        }
    }
}
