/*
 * Holds one settable string, Content, and has no behavior.
 */
namespace Sdmt
{
    public class ChangePageMessage
    {
        public string Content { get; set; }
    }
}
