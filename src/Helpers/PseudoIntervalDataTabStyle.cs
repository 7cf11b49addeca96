/*
 * Chooses a row style for GridData items: grey when the trigger is invalid or both the upper and
 * lower statuses are "discarded", black otherwise.
 */
using Sdmt.Classes;
using System.Windows;
using System.Windows.Controls;

namespace Sdmt.Helpers
{
    public class PseudoIntervalDataTabStyle : StyleSelector
    {
        public Style RowGreyStyle { get; set; }
        public Style RowBlackStyle { get; set; }
        public Style RowBlueStyle { get; set; }
        public Style RowRedStyle { get; set; }

        public override Style SelectStyle(object item, DependencyObject container)
        {
            GridData testItem = (GridData)item;
            // Casting null yields null, so a null item reaches this check and gets the black
            // style.
            if (testItem == null) { return RowBlackStyle; }
            if (testItem.TriggerValid == false) { return RowGreyStyle; }
            // Both halves must be discarded; a single discarded half keeps the row black.
            if (testItem.StatusUpper == "discarded" && testItem.StatusLower == "discarded") { return RowGreyStyle; }
            return RowBlackStyle;
        }
    }
}
