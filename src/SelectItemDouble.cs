/*
 * A selectable list entry that pairs a double value with display text and a selection flag.
 */
namespace Sdmt
{
    public class SelectItemDouble
    {
        public double Value { get; set; }

        public string Text { get; set; }

        public bool IsSelected { get; set; }
    }
}
