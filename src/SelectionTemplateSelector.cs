/*
 * Chooses one of four data templates for an ElabTIListItem from its Selection code. Any other item
 * type, or an unmatched code, falls back to the base selector.
 */
using System.Windows;
using System.Windows.Controls;
using Sdmt.Model;

namespace Sdmt
{
    public class SelectionTemplateSelector : DataTemplateSelector
    {
        public DataTemplate best { get; set; }
        public DataTemplate good { get; set; }
        public DataTemplate ignore { get; set; }
        public DataTemplate noise { get; set; }
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is ElabTIListItem)
            {
                // Matching is exact and case-sensitive: "g*" gives best, "g" good, "i" ignore and
                // "n" noise. A null Selection matches no case and reaches the base call.
                switch (((ElabTIListItem)item).Selection)
                {
                    case "g*":
                        return best;
                    case "g":
                        return good;
                    case "i":
                        return ignore; ;
                    case "n":
                        return noise;
                }

            }
            return base.SelectTemplate(item, container);
        }
    }
}
