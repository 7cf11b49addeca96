using System.Windows;
using Sdmt.View;

namespace Sdmt
{
    /// <summary>
    /// Polozka zoznamu naposledy pouzitych suborov
    /// </summary>
    public class RecentlyUsedFile
    {
        /// <summary>
        /// DisplayPath is computed on every read from this value, so changing it later also changes
        /// what the list shows.
        /// </summary>
        public string FilePath{ get; set; }
        /// <summary>
        /// ak sa zavola bezparametricky konstruktor pouzije sa default hodnota MaxLength
        /// </summary>
        public string DisplayPath => RecentFileList.ShortenPathname(FilePath, MaxLength);

        /// <summary>
        /// obmedzenie dlzky names, default hodnota je 30, pokial je dlhsie ako 30 znakov tak je skrateny
        /// </summary>
        private int MaxLength = 30;

        /// <summary>
        /// Pri pouziti default contructora sa odvija od MaxLength hodnoty
        /// </summary>
        public RecentlyUsedFile(){}

        /// <summary>
        /// konstruktor s vlastnou maximalnou dlzkou zobrazenej cesty
        /// </summary>
        /// <param name="maxLength"></param>
        public RecentlyUsedFile(int maxLength)
        {
            // Only the display path uses this limit; FilePath is kept whole, so two entries with
            // the same path compare alike whatever their limits.
            MaxLength = maxLength;
        }
    }
}
