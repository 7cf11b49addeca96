/*
 * Gives the program one shared, thread-synchronized settings object, created once and reached
 * through Default.
 */
namespace Sdmt.Properties
{
    /// <summary>
    /// The application's user settings.
    /// </summary>
    internal sealed class Settings : System.Configuration.ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }
    }
}
