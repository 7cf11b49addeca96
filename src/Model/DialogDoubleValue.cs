/*
 * Plain carrier for a dialog that edits one number. It holds the number and a flag, strings for
 * title, labels, unit and visibility, a list selection and visibility, and a number with a depth.
 * Properties only store values; nothing validates them or raises notifications.
 */
namespace Sdmt.Model
{
    public class DialogDoubleValue
    {
        public double DoubleValue { get; set; }
        public bool BoolValue { get; set; }
        public string Title { get; set; }
        public string Label { get; set; }
        public string CheckLabel { get; set; }
        public string MeasureUnit { get; set; }
        public string ConverterVisibilitySwitchButton { get; set; }
        public string LabelVisibility { get; set; }

        public int ListBoxItemSel { get; set; }
        public bool ListVisibility { get; set; }

        /// <summary>The strike and its depth that the scope list names.</summary>
        public int Number { get; set; }
        public double Depth { get; set; }
    }
}
