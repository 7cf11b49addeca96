using System.Globalization;

namespace Sdmt
{
    /// <summary>
    /// The language of the program's texts.
    /// </summary>
    public static class CultureResources
    {
        public static void ChangeCulture(CultureInfo culture)
        {
            Properties.Testi.Culture = culture;
        }
    }
}
