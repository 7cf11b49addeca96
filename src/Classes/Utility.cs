namespace Sdmt.Classes
{
    public static class Utility
    {
        /// <summary>
        /// Where a test's shear wave velocity comes from: true interval, pseudo interval, or the
        /// DMT estimate.
        /// </summary>
        public enum ElabType
        {
            TI,
            PI,
            VsDMT,
        }
    }
}
