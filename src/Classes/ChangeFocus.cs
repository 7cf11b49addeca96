/*
 * Holds one FocusElement string and has no behaviour of its own.
 */
namespace Sdmt.Classes
{
    public class ChangeFocus
    {
        public string FocusElement { get; set; }
    }
}
