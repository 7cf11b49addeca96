using System.Windows;
using System.Windows.Media;

namespace Sdmt.Helpers
{
    public static class VisualTreeHelperExtensions
    {
        /// <summary>
        /// The nearest visual ancestor of type T, or null.
        /// </summary>
        public static T FindAncestor<T>(DependencyObject element) where T : DependencyObject
        {
            for (element = element == null ? null : VisualTreeHelper.GetParent(element); element != null; element = VisualTreeHelper.GetParent(element))
            {
                if (element is T match)
                {
                    return match;
                }
            }
            return null;
        }

        /// <summary>
        /// The first visual descendant of type T, depth first, or null.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject element) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(element, i);
                T match = child as T ?? FindVisualChild<T>(child);
                if (match != null)
                {
                    return match;
                }
            }
            return null;
        }
    }
}
