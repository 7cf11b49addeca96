/*
 * Declares a public class with no fields, and its public constructor does nothing.
 */
namespace Torrozo.View.Charts
{
    public class ChartViewBackup
    {
        public ChartViewBackup()
        {
        }
    }
}
