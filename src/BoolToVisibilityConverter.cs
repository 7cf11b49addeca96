/*
 * Converts a bool to Visible or Collapsed for WPF bindings and back again, with ConvertBack
 * undoing Convert when both get the same parameter.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Sdmt
{
    /// <summary>
    /// True shows, false collapses; a "true" parameter inverts it, so true collapses.
    /// </summary>
    public class BoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-bool value counts as false, so it collapses unless the parameter
            // inverts it.
            bool visible = value is bool flag && flag;
            if (string.Equals(parameter as string, "true", StringComparison.OrdinalIgnoreCase))
            {
                visible = !visible;
            }
            return visible ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Hidden maps back like Collapsed, since only Visible reads as true before the
            // inversion.
            bool visible = value is Visibility visibility && visibility == Visibility.Visible;
            return string.Equals(parameter as string, "true", StringComparison.OrdinalIgnoreCase) ? !visible : visible;
        }
    }
}
