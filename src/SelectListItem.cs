/*
 * A selectable list entry that pairs a string value with display text and a selection flag.
 */
namespace Sdmt
{
    public class SelectListItem
    {
        public string Value { get; set; }

        public string Text { get; set; }

        public bool IsSelected { get; set; }


    }
}
