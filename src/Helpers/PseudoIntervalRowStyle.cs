/*
 * Picks the selected style for a PIZSeismSelected item whose status equals Testi.Selected, and the
 * discard style for any other status.
 */
using Sdmt.Model;
using Sdmt.Properties;
using System.Windows;
using System.Windows.Controls;

namespace Sdmt.Helpers
{
    public class PseudoIntervalRowStyle : StyleSelector
    {
        public Style DiscardStyle { get; set; }
        public Style SelectedStyle { get; set; }
        public override Style SelectStyle(object item, DependencyObject container)
        {
            // A null item gets the selected style, not the discard style.
            if (item == null) { return SelectedStyle; }
            string selected = Testi.Selected;
            if (((PIZSeismSelected)item).status == selected)
                return SelectedStyle;
            else
                return DiscardStyle;
        }
    }
}
