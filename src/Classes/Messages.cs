/*
 * Defines five small payload classes that hold only properties. Four are internal with internal
 * members, while MessageSeismogram is public but lets only this assembly set From.
 */
namespace Sdmt.Classes
{
    internal class Messages
    {
        internal string Type { get; set; }
        internal bool Visibility { get; set; }
        internal bool Enabled { get; set; }
        internal bool Close { get; set; }
    }

    internal class MessageValidation
    {
        internal bool isValid { get; set; }
    }

    internal class MessageTakeScreenShot
    {
        internal bool isValid { get; set; }
        internal string fileName { get; set; }
    }

    internal class MessageTestName
    {
        internal string TestName { get; set; }
    }

    public class MessageSeismogram
    {
        public Model.SeismicData Seismogram { get; set; }
        public string From { get; internal set; }
    }
}
