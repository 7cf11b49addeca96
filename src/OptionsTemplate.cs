/*
 * Manages the cover, portrait and landscape templates. The bundled files named by Constants are
 * copied into the Sdmt folder under roaming application data, and GetTemplatePage points at those
 * copies. IsDefault and TemplateModified hash a bundled template and its copy with
 * Utilities.GetFileHash to tell whether the copy was changed, and isDefaultPage turns
 * TemplateModified's text back into a bool. Page keys are the exact lowercase strings "cover",
 * "portrait" and "landscape"; any other key does nothing, or yields the empty or default result.
 */
using Sdmt.Classes;

using System;
using System.IO;
using System.Linq;

namespace Sdmt
{
    /// <summary>
    /// Metodi per la gestione dei documenti template
    /// </summary>
    public class OptionsTemplate
    {
        /// <summary>
        /// Settable template paths; the static methods below build their paths from Constants, not
        /// from these.
        /// </summary>
        public string PathCoverPage { get; set; }
        public string PathLandscape { get; set; }
        public string PathPortrait { get; set; }

        /// <summary>
        /// Indica se il template della pagina differisce dall'originale
        /// </summary>
        /// <param name="page"></param>
        /// <returns></returns>
        public static bool IsDefault(string page)
        {
            // Returns true when the copy in the Sdmt folder differs by hash from the bundled
            // template. It returns false when the hashes match, when ApplicationData doesn't
            // exist, or for an unknown page key.
            bool isDefault = false;
            string TemplatePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            if (!Directory.Exists(TemplatePath)) return isDefault;

            TemplatePath = Path.Combine(TemplatePath, "Sdmt");
            if (page == "cover")
            {
                string source = Path.Combine(TemplatePath, Path.GetFileName(Constants.DmtFrontPage));
                byte[] sourceHash = Utilities.GetFileHash(Constants.DmtFrontPage);
                byte[] destinationHash = Utilities.GetFileHash(source);

                // SequenceEqual compares the two hash arrays byte by byte; an edit to the copy
                // changes its hash and so makes the result true.
                if (sourceHash.SequenceEqual(destinationHash) == false)
                    isDefault = true;
            }
            else if (page == "portrait")
            {
                string destination = Path.Combine(TemplatePath, Path.GetFileName(Constants.PortraitTemplate));
                
                byte[] sourceHash = Utilities.GetFileHash(Constants.PortraitTemplate);
                byte[] destinationHash = Utilities.GetFileHash(destination);

                if (sourceHash.SequenceEqual(destinationHash) == false)
                    isDefault = true;
            }
            else if (page == "landscape")
            {
                string destination = Path.Combine(TemplatePath, Path.GetFileName(Constants.LandscapeTemplate));
                
                byte[] sourceHash = Utilities.GetFileHash(Constants.LandscapeTemplate);
                byte[] destinationHash = Utilities.GetFileHash(destination);

                if (sourceHash.SequenceEqual(destinationHash) == false)
                    isDefault = true;
            }

            return isDefault;
        }

        /// <summary>
        /// Ritorna <see cref="Properties.Testi.TemplateDefault"></see> oppure <see cref="Properties.Testi.TemplateModified"></see> se il template è diverso dall'originale
        /// </summary>
        /// <param name="templateName"></param>
        /// <returns></returns>
        internal static string TemplateModified(string templateName)
        {
            // Uses the same hash comparison as IsDefault but answers with localized text:
            // TemplateDefault when the copy matches, when ApplicationData is missing or for an
            // unknown name, and TemplateModified when the copy differs.
            string isDefault = Properties.Testi.TemplateDefault;

            string TemplatePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            if (!Directory.Exists(TemplatePath)) return isDefault;

            TemplatePath = Path.Combine(TemplatePath, "Sdmt");
            if (templateName == "cover")
            {
                string source = Path.Combine(TemplatePath, Path.GetFileName(Constants.DmtFrontPage));
                byte[] sourceHash = Utilities.GetFileHash(Constants.DmtFrontPage);
                byte[] destinationHash = Utilities.GetFileHash(source);

                if (sourceHash.SequenceEqual(destinationHash) == false)
                    isDefault = Properties.Testi.TemplateModified;
            }
            else if (templateName == "portrait")
            {
                string destination = Path.Combine(TemplatePath, Path.GetFileName(Constants.PortraitTemplate));

                byte[] sourceHash = Utilities.GetFileHash(Constants.PortraitTemplate);
                byte[] destinationHash = Utilities.GetFileHash(destination);

                if (sourceHash.SequenceEqual(destinationHash) == false)
                    isDefault = Properties.Testi.TemplateModified;
            }
            else if (templateName == "landscape")
            {
                string destination = Path.Combine(TemplatePath, Path.GetFileName(Constants.LandscapeTemplate));
               
                byte[] sourceHash = Utilities.GetFileHash(Constants.LandscapeTemplate);
                byte[] destinationHash = Utilities.GetFileHash(destination);

                if (sourceHash.SequenceEqual(destinationHash) == false)
                    isDefault = Properties.Testi.TemplateModified;
            }

            return isDefault;
        }

        /// <summary>
        /// Copia un template nella cartella dati dell'applicazione
        /// </summary>
        /// <param name="page"></param>
        internal static void CopyDefaultTemplate(string page)
        {
            // Overwrites the chosen copy with the bundled template, which discards any edits made
            // to it. It first creates the Sdmt folder if needed, logging and returning if that
            // fails. Errors from File.Copy are not caught here.
            string TemplatePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            if (!Directory.Exists(TemplatePath)) return;

            TemplatePath = Path.Combine(TemplatePath, "Sdmt");
            if (!Directory.Exists(TemplatePath))
            {
                try
                {
                    Directory.CreateDirectory(TemplatePath);
                }
                catch (IOException ex)
                {
                    Log.WriteLog("297", "Options.cs", "Errore di scrittura directory " + TemplatePath + " - " + ex.Message);
                    return;
                }
                
            }

            string destPath = string.Empty;
            if (page == "cover")
            {
                destPath = Path.Combine(TemplatePath, Path.GetFileName(Constants.DmtFrontPage));
                System.IO.File.Copy(Constants.DmtFrontPage, destPath, true);
            }
            else if (page == "portrait")
            {
                destPath = Path.Combine(TemplatePath, Path.GetFileName(Constants.PortraitTemplate));
                System.IO.File.Copy(Constants.PortraitTemplate, destPath, true);
            }
            else if (page == "landscape")
            {
                destPath = Path.Combine(TemplatePath, Path.GetFileName(Constants.LandscapeTemplate));
                System.IO.File.Copy(Constants.LandscapeTemplate, destPath, true);
            }
        }

        /// <summary>
        /// Copia nella cartella dati dell'applicazione i templates mancanti
        /// </summary>
        internal static void CopyDefaultTemplate()
        {
            // Copies only the templates whose copy is missing, so edited copies are kept. All
            // three copies share one try block: an IOException on the cover copy is logged, and
            // the portrait and landscape copies are then skipped until the next call.
            string TemplatePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            if (!Directory.Exists(TemplatePath)) return;

            TemplatePath = Path.Combine(TemplatePath, "Sdmt");
            if (!Directory.Exists(TemplatePath))
            {
                try
                {
                    Directory.CreateDirectory(TemplatePath);
                }
                catch (IOException ex)
                {
                    Log.WriteLog("297", "Options.cs", "Errore di scrittura directory " + TemplatePath + " - " + ex.Message);
                    return;
                }

            }

            var dstCover = Path.Combine(TemplatePath, Path.GetFileName(Constants.DmtFrontPage));
            var dstPort = Path.Combine(TemplatePath, Path.GetFileName(Constants.PortraitTemplate));
            var dstLand = Path.Combine(TemplatePath, Path.GetFileName(Constants.LandscapeTemplate));

            try
            {
                if (!System.IO.File.Exists(dstCover))
                    System.IO.File.Copy(Constants.DmtFrontPage, dstCover, true);

                if (!System.IO.File.Exists(dstPort))
                    System.IO.File.Copy(Constants.PortraitTemplate, dstPort, true);

                if (!System.IO.File.Exists(dstLand))
                    System.IO.File.Copy(Constants.LandscapeTemplate, dstLand, true);
            }
            catch (IOException ex)
            {
                Log.WriteLog("383", "Options", "Errore di scritture dei docx " + ex.Message);
            }
        }

        /// <summary>
        /// Ritorna il path del template
        /// </summary>
        /// <param name="page"></param>
        /// <returns></returns>
        internal static string GetTemplatePage(string page)
        {
            // Returns the path of a page's copy without checking that the file exists. Only the
            // Sdmt folder is checked; a missing folder or an unknown page gives an empty string.
            // When the copies succeed, running CopyDefaultTemplate() first makes the returned path
            // point at an existing file.
            string dstPath = String.Empty;
            string TemplatePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            TemplatePath = Path.Combine(TemplatePath, "Sdmt");
            if (!Directory.Exists(TemplatePath)) return dstPath;

            if (page == "cover")
            {
                return Path.Combine(TemplatePath, Path.GetFileName(Constants.DmtFrontPage));
            }
            else if (page == "landscape")
            {
                return Path.Combine(TemplatePath, Path.GetFileName(Constants.LandscapeTemplate));
            }
            else if (page == "portrait")
            {
                return Path.Combine(TemplatePath, Path.GetFileName(Constants.PortraitTemplate));
            }

            return dstPath;
        }

        /// <summary>
        /// Takes TemplateModified's text, not a page key. It returns false only for the exact
        /// TemplateDefault string, and true for anything else, including null or an empty string.
        /// </summary>
        internal static bool isDefaultPage(string page)
        {
            if (page == Properties.Testi.TemplateDefault)
                return false;

            return true;
        }
    }
}
