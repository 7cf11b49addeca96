/*
 * A plain holder of four settable string properties, with no logic or checks of its own.
 */
namespace Sdmt.Model
{
    public class MiscData
    {
        public string measuredpower { get; set; }
        public string measurementuncertainty { get; set; }
        public string dttemp { get; set; }
        public string dt { get; set; }

    }
}
