/*
 * Chooses a row style: BlackStyle when the item is null, RedStyle for any other item; both styles
 * are set from outside.
 */
using System.Windows;
using System.Windows.Controls;

namespace Sdmt.Helpers
{
    public class LicenseManagerStyle : StyleSelector
    {
        public Style BlackStyle { get; set; }
        public Style RedStyle { get; set; }

        public override Style SelectStyle(object item, DependencyObject container)
        {
            if (item == null)
            {
                return BlackStyle;
            }

            return RedStyle;
        }
    }
}
