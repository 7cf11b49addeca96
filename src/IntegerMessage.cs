/*
 * Pairs an integer with a text message; the constructor sets both, and both stay settable
 * afterwards.
 */
namespace Sdmt
{
    internal class IntegerMessage
    {
        public IntegerMessage(int value, string message)
        {
            Value = value;
            Message = message;
        }

        public int Value { get; set; }
        public string Message { get; set; }
    }
}
