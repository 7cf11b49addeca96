/*
 * Gathers string constants under RegistryKeys that name stored setting locations and values, such
 * as the per-test open-inclination flags, time display, zero offset and the next-time option and
 * value pairs, and declares ImportMode.
 */
using fn = System.IO.Path;

namespace Sdmt
{
    public static class RegistryKeys
    {
        public const string Software = "Software";
        public const string Ellevik = "Ellevik";
        public const string SdmtPro = "SDMT Pro";
        public const string Microsoft = "Microsoft";
        public const string Installer = "Installer";
        public const string Products = "Products";
        public const string DissOpenInclination = "DissOpenInclination";
        public const string DmtOpenInclination = "DmtOpenInclination";
        public const string LoadCyclesOpenInclination = "LoadCyclesOpenInclination";
        public const string VxOpenInclination = "VxOpenInclination";
        public const string ShowTimes = "ShowTimes";
        /// <summary>
        /// The stored name keeps its embedded space, unlike the other constants.
        /// </summary>
        public const string ZeroOffset = "Zero Offset";

        public const string DissNextTimeOption = "DissNextTimeOption";
        public const string DissNextTimeValue = "DissNextTimeValue";
        public const string LcNextTimeOption = "LcNextTimeOption";
        public const string LcNextTimeValue = "LcNextTimeValue";
    }

    /// <summary>
    /// None is 0, so an unset ImportMode reads as None.
    /// </summary>
    public enum ImportMode { None, NewTest, NewFile, OldTest, OldFile }
}
