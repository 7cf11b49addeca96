/*
 * A single settable flag with no change notification.
 */
namespace Sdmt.Model
{
    public class DialogBoolValue
    {
        public bool BoolValue { get; set; }
    }
}
