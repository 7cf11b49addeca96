/*
 * A selectable list entry that pairs an integer value with display text and a selection flag.
 */
using System;

namespace Sdmt
{
    public class SelectItem
    {
        public Int32 Value { get; set; }

        public string Text { get; set; }

        public bool IsSelected { get; set; }
    }
}
