/*
 * Carries a title's text, its wrapped form and the widths of the title and its box.
 */
namespace Sdmt.Classes
{
    internal class TitleBoxDim
    {
        internal string Text { get; set; }
        internal string TextWrap { get; set; }
        internal double TitleWidth { get; set; }
        internal double BoxWidth { get; set; }
    }
}
