/*
 * Carries a message, an optional exception and two flags, one for warnings and one for a
 * separator.
 */
using System;

namespace Sdmt.Classes
{
    public class DebugNotification
    {
        public string Message { get; set; }
        public Exception Exception { get; set; }
        public bool IsWarning { get; set; }
        public bool HasSeparator { get; set; }
    }
}
