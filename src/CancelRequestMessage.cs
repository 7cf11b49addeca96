/*
 * Wraps one string Content value in a message class, with no other members.
 */
namespace Sdmt
{
    public class CancelRequestMessage
    {
        #region Properties
        public string Content { get; set; }
        #endregion
    }
}
