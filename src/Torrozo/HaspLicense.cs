/*
 * Holds a licence type with optional start time, total duration and expiry date.
 */
using System;

namespace Sdmt
{
    public class HaspLicense
    {
        public string LicenceType { get; set; }
        public DateTime? TimeStart { get; set; }
        public TimeSpan? TotalTime { get; set; }
        public DateTime? ExpDate { get; set; }
    }
}
