/*
 * Stateless static helpers. They cover the installed program version from the Windows Installer
 * registry and the assembly version, settings stored under a per-user registry key, angle and
 * log-scale math, and packing integers into little-endian byte pairs and back. They also map
 * numeric settings to fixed two-byte codes, split and render text with simple inline tags as WPF
 * runs, and hash a file. SaveRegistryKey and ReadRegistryKey use the same key path, so a value
 * saved by one is read back by the other.
 */
using log4net;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using log = log4net.ILog;

namespace Sdmt
{
    public class Utilities
    {
        /// <summary>
        /// Searches the current user's installer product list first, then the one under
        /// ClassesRoot, for a subkey whose ProductName equals the name being looked for. It returns
        /// "" if none is found, and it returns error text instead of throwing on failure.
        /// </summary>
        public static string ProgramVersion(out bool allUsers)
        {
            allUsers = false;
            string version = "";

            try
            {
                var regKey = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Installer\\Products", false);
                if (regKey != null)
                {
                    foreach (string subKeyName in regKey.GetSubKeyNames())
                    {
                        var subKey = regKey.OpenSubKey(subKeyName);
                        if (subKey != null)
                        {
                            string productName = (string)subKey.GetValue("ProductName");

                            if (productName == "SDMT Pro")
                            {
                                object value = subKey.GetValue("Version");
                                // A missing Version value stops the search with version still
                                // empty, so the ClassesRoot search below still runs; a Version
                                // that is not a DWORD fails the int cast and ends in the catch.
                                if (value == null) break;
                                version = DecodeVersion((int)value);
                                break;
                            }
                        }
                    }
                }

                // Only an empty result from the per-user search leads to the ClassesRoot search.
                if (String.IsNullOrEmpty(version))
                {
                    regKey = Registry.ClassesRoot.OpenSubKey("Installer\\Products", false);

                    if (regKey != null)
                    {
                        foreach (string subKeyName in regKey.GetSubKeyNames())
                        {
                            var subKey = regKey.OpenSubKey(subKeyName);

                            if (subKey != null)
                            {
                                string productName = (string)subKey.GetValue("ProductName");

                                if (productName == "SDMT Pro")
                                {
                                    object value = subKey.GetValue("Version");
                                    if (value == null) break;
                                    version = DecodeVersion((int)value);
                                    // Set only when the match comes from ClassesRoot; when the
                                    // match is per-user or no match is found, it stays false.
                                    allUsers = true;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Callers receive this message in place of a version string, so they cannot tell
                // the two apart by type.
                version = "An Error occured while fetching Version (" + e.Message + ")";
            }

            return version;
        }

        /// <summary>
        /// Builds the path AppData\Sdmt\fileName under the roaming application data folder; it
        /// neither checks nor creates the folder or the file.
        /// </summary>
        internal static string setPath(string fileName)
        {
            var appDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            var path = Path.Combine(Path.Combine(appDir, "Sdmt"), fileName);

            return path;
        }

        /// <summary>
        /// Splits a Windows Installer packed version into its parts: the top 8 bits are the major
        /// number, the next 8 bits the minor number and the low 16 bits the build number. For
        /// example, 16908291 (0x01020003) gives 1, then a remainder of 131075 gives 2, and 16908291
        /// % 65536 gives 3, so the result is "1.2.3".
        /// </summary>
        static string DecodeVersion(int versionNo)
        {
            int major = versionNo / 16777216;
            int minor = (versionNo % 16777216) / 65536;
            int build = versionNo % 65536;
            return $"{major}.{minor}.{build}";
        }

        public static string AssemblyVersion()
        {
            var assembly = Assembly.GetExecutingAssembly();
            var version = assembly.GetName().Version.ToString();
            return version;
        }

        /// <summary>
        /// Writes a setting under the current user's Software\Ellevik\SDMT Pro key, creating the
        /// subkeys if absent.
        /// </summary>
        public static void SaveRegistryKey(string name, bool value)
        {
            // CreateSubKey opens the key if it already exists, so repeated saves overwrite the
            // same value. SetValue stores a bool through its text form, "True" or "False", not as
            // a number.
            RegistryKey softRegKey = Registry.CurrentUser.OpenSubKey("Software", true);
            RegistryKey companyRegKey = softRegKey.CreateSubKey("Ellevik");
            RegistryKey sdmtProRegKey = companyRegKey.CreateSubKey("SDMT Pro");
            sdmtProRegKey.SetValue(name, value);
        }

        /// <summary>
        /// Writes a double under the same key path as the bool overload.
        /// </summary>
        public static void SaveRegistryKey(string name, double value)
        {
            RegistryKey softRegKey = Registry.CurrentUser.OpenSubKey("Software", true);
            RegistryKey companyRegKey = softRegKey.CreateSubKey("Ellevik");
            RegistryKey sdmtProRegKey = companyRegKey.CreateSubKey("SDMT Pro");
            // Stored as text with three decimals and group separators in the format of
            // Constants.CultureUS, so ReadRegistryKey returns a string for it, not a double.
            sdmtProRegKey.SetValue(name, string.Format(Constants.CultureUS, "{0:n3}", value));
        }

        /// <summary>
        /// Returns null when either subkey or the named value is missing; otherwise it returns the
        /// raw registry object, which callers must convert themselves.
        /// </summary>
        public static object ReadRegistryKey(string name)
        {
            object result = null;
            RegistryKey softRegKey = Registry.CurrentUser.OpenSubKey("Software", true);
            softRegKey = softRegKey.OpenSubKey("Ellevik", false);
            if (softRegKey != null)
            {
                softRegKey = softRegKey.OpenSubKey("SDMT Pro", false);
                if (softRegKey != null)
                    result = softRegKey.GetValue(name);
            }
            return result;
        }

        /// <summary>
        /// The geometric mean, which is the midpoint on a logarithmic axis: min 10 and max 1000
        /// give 100. A product below zero gives NaN.
        /// </summary>
        public static double LogMidPoint(double min, double max)
        {
            return Math.Sqrt(min * max);
        }

        public static double RadToDeg(double ang)
        {
            return ang * 180 / Math.PI;
        }

        public static double DegToRad(double ang)
        {
            return ang * Math.PI / 180;
        }

        /// <summary>
        /// Packs a value from 0 to 65535 into [low byte, high byte]. For example, 1000 gives 1000 %
        /// 256 = 232, then (1000 - 232) / 256 = 3, so the result is [232, 3]. A fractional part is
        /// dropped by the byte casts, and a null argument throws when the null result is cast to
        /// byte.
        /// </summary>
        public static byte[] DoubleToBytes(double? number)
        {
            byte lsb = (byte)(number % 256);
            byte msb = (byte)((number - lsb) / 256);
            return new[] { lsb, msb };
        }

        /// <summary>
        /// The inverse of DoubleToBytes: 232 + 256 * 3 = 1000. The result always lies between 0 and
        /// 65535.
        /// </summary>
        public static int BytesToInt(byte lsb, byte msb)
        {
            return Convert.ToInt32(lsb) + 256 * Convert.ToInt32(msb);
        }

        /// <summary>
        /// Reads only the first two bytes and ignores any further ones; a null array or one shorter
        /// than two bytes gives 0.
        /// </summary>
        public static int BytesToInt(byte[] bytes)
        {
            if (bytes != null && bytes.Length >= 2)
                return Convert.ToInt32(bytes[0]) + 256 * Convert.ToInt32(bytes[1]);
            else
                return 0;
        }

        /// <summary>
        /// Reads the two bytes as a 16-bit two's-complement number. With the top bit of msb clear,
        /// the result is lsb + 256 * (msb &amp; 127); for example, 0x00, 0x01 gives 256.
        /// </summary>
        public static int BytesToIntSigned(byte lsb, byte msb)
        {
            int result;
            byte positivemask = 127;
            result = Convert.ToInt32(lsb) + (msb & positivemask) * 256;
            byte negativemask = 128;
            // With the sign bit set, the unsigned value is subtracted from 65536 and negated. For
            // example, lsb 254 and msb 255 give 65534, then 65536 - 65534 = 2, so the result is
            // -2.
            if ((msb & negativemask) == 128)
            {
                long temp_value = lsb + msb * 256;
                temp_value = (long)(Math.Pow(2, 16) - temp_value);
                result = (int)(-temp_value);
            }
            return result;
        }

        /// <summary>
        /// Maps each listed ts value to a fixed two-byte code; any value not listed returns [0, 0].
        /// </summary>
        public static byte[] TranslateTS(int ts)
        {
            byte[] bTs = new byte[2];

            switch (ts)
            {
                case 50:
                    bTs[0] = 0b00000001;
                    bTs[1] = 0b00000000;
                    break;
                case 100:
                    bTs[0] = 0b00000101;
                    bTs[1] = 0b00000011;
                    break;
                case 150:
                    bTs[0] = 0b00000000;
                    bTs[1] = 0b00001000;
                    break;
                case 200:
                    bTs[0] = 0b00000100;
                    bTs[1] = 0b00001011;
                    break;
                case 250:
                    bTs[0] = 0b00000000;
                    bTs[1] = 0b00010000;
                    break;
                case 300:
                    bTs[0] = 0b00000011;
                    bTs[1] = 0b00010011;
                    break;
                case 400:
                    bTs[0] = 0b00000000;
                    bTs[1] = 0b00011011;
                    break;
                case 500:
                    bTs[0] = 0b00000000;
                    bTs[1] = 0b00100011;
                    break;
                case 600:
                    bTs[0] = 0b00000011;
                    bTs[1] = 0b00101010;
                    break;
                case 800:
                    bTs[0] = 0b00000011;
                    bTs[1] = 0b00111010;
                    break;
                case 1000:
                    bTs[0] = 0b00000000;
                    bTs[1] = 0b01001001;
                    break;
            }
            return bTs;
        }

        /// <summary>
        /// Maps each listed gain to a fixed two-byte code. Any value not listed also returns [0,
        /// 0], the same code as gain 20, so the result alone cannot tell the two apart.
        /// </summary>
        public static byte[] TranslateGain(int gain)
        {
            byte[] bTs = new byte[2];

            switch (gain)
            {
                case 20:
                    bTs[0] = 0b00000000;
                    bTs[1] = 0b00000000;
                    break;
                case 40:
                    bTs[0] = 0b00000000;
                    bTs[1] = 0b00000001;
                    break;
                case 80:
                    bTs[0] = 0b00000001;
                    bTs[1] = 0b00000001;
                    break;
                case 100:
                    bTs[0] = 0b00000000;
                    bTs[1] = 0b00000011;
                    break;
                case 160:
                    bTs[0] = 0b00000001;
                    bTs[1] = 0b00000010;
                    break;
                case 200:
                    bTs[0] = 0b00000001;
                    bTs[1] = 0b00000011;
                    break;
                case 320:
                    bTs[0] = 0b00000010;
                    bTs[1] = 0b00000010;
                    break;
                case 400:
                    bTs[0] = 0b00000010;
                    bTs[1] = 0b00000011;
                    break;
                case 500:
                    bTs[0] = 0b00000011;
                    bTs[1] = 0b00000011;
                    break;
                case 640:
                    bTs[0] = 0b00000010;
                    bTs[1] = 0b00000100;
                    break;
                case 800:
                    bTs[0] = 0b00000011;
                    bTs[1] = 0b00000100;
                    break;
                case 1000:
                    bTs[0] = 0b00000011;
                    bTs[1] = 0b00000101;
                    break;
                case 1280:
                    bTs[0] = 0b00000100;
                    bTs[1] = 0b00000100;
                    break;
                case 1600:
                    bTs[0] = 0b00000100;
                    bTs[1] = 0b00000101;
                    break;
                case 2000:
                    bTs[0] = 0b00000101;
                    bTs[1] = 0b00000101;
                    break;
                case 2560:
                    bTs[0] = 0b00000100;
                    bTs[1] = 0b00000110;
                    break;
                case 3200:
                    bTs[0] = 0b00000101;
                    bTs[1] = 0b00000110;
                    break;
                case 5120:
                    bTs[0] = 0b00000110;
                    bTs[1] = 0b00000110;
                    break;
                case 6400:
                    bTs[0] = 0b00000101;
                    bTs[1] = 0b00000111;
                    break;
                case 10240:
                    bTs[0] = 0b00000110;
                    bTs[1] = 0b00000111;
                    break;
                case 20480:
                    bTs[0] = 0b00000111;
                    bTs[1] = 0b00000111;
                    break;
            }
            return bTs;
        }

        /// <summary>
        /// Splits text into plain pieces and tagged pieces, in order, keeping the tags. For
        /// example, "H&lt;sub&gt;2&lt;/sub&gt;O" gives ["H", "&lt;sub&gt;2&lt;/sub&gt;", "O"]. Text
        /// with no match is returned as a single item, so "" gives [""].
        /// </summary>
        public static List<string> TagSplitter(string text)
        {
            List<string> resulted = new List<string>();
            // Matches an opening tag, a run of word characters only and a closing tag with the
            // same name (the \1 back-reference). Nested tags, or content with spaces or
            // punctuation, do not match and stay in the plain pieces.
            var regex_pattern = @"<(\w+?)\b[^>]*>\w*?<\/\1>";
            Regex rx = new Regex(regex_pattern);
            var result = rx.Matches(text);
            if (result.Count == 0)
            {
                resulted.Add(text);
            }
            else
            {
                int start_index = 0;
                foreach (Match match in result)
                {
                    // Adds the plain text before a match only when it is not empty, so adjacent
                    // matches produce no empty items.
                    if (match.Index > start_index)
                        resulted.Add(text.Substring(start_index, match.Index - start_index));
                    resulted.Add(text.Substring(match.Index, match.Length));
                    start_index = match.Index + match.Length;
                }
                // Adds the text after the last match, if any remains.
                if (start_index < text.Length)
                    resulted.Add(text.Substring(start_index, text.Length - start_index));
            }
            return resulted;
        }

        /// <summary>
        /// Uses a normal weight and the default TextBlock font size.
        /// </summary>
        public static object TextBlockBuilder(string text)
        {
            return TextBlockBuilder(text, FontWeights.Normal);
        }

        /// <summary>
        /// Renders text as a TextBlock, using the same tag pattern as TagSplitter: plain pieces
        /// become normal runs and each tagged piece becomes a small raised or lowered run. The font
        /// size stays at the TextBlock default when fontsize is null. The result is typed object
        /// but is always a TextBlock.
        /// </summary>
        public static object TextBlockBuilder(string text, FontWeight fontWeight, double? fontsize = null)
        {
            var regex_pattern = @"<(\w+?)\b[^>]*>\w*?<\/\1>";
            Regex rx = new Regex(regex_pattern);
            var result = rx.Matches(text);
            TextBlock tb = new TextBlock
            {
                FontWeight = fontWeight
            };
            if (fontsize != null)
                tb.FontSize = (double)fontsize;
            if (result.Count == 0)
            {
                tb.Inlines.Add(new Run() { Text = text });
            }
            else
            {
                int start_index = 0;

                // Captures the word characters between '>' and '<'. The match includes the angle
                // brackets, which Trim(chars) then removes.
                string rx_pattern1 = @">(\w*?)<";
                char[] chars = new char[] { '<', '>' };
                Regex rx_1 = new Regex(rx_pattern1);

                foreach (Match match in result)
                {
                    if (match.Index > start_index)
                        tb.Inlines.Add(new Run() { Text = text.Substring(start_index, match.Index - start_index) });
                    // Only the tag text is shown, at size 7. Any match whose lowercased text
                    // contains "sup" is superscript, and every other tag, such as <i>x</i>,
                    // becomes subscript. For example, "m<sup>2</sup>" gives a run "m" and then a
                    // superscript "2".
                    tb.Inlines.Add(new Run() { Text = rx_1.Match(match.Value).Value.Trim(chars), BaselineAlignment = match.Value.ToLower(Constants.CultureIT).Contains("sup") ? BaselineAlignment.Superscript : BaselineAlignment.Subscript, FontSize = 7 });
                    start_index = match.Index + match.Length;
                }
                if (start_index < text.Length)
                    tb.Inlines.Add(new Run() { Text = text.Substring(start_index, text.Length - start_index) });
            }

            return tb;
        }

        /// <summary>
        /// Hashes the file's contents with the default algorithm from HashAlgorithm.Create(). On an
        /// IOException, including a missing file or one locked by another process, it shows a
        /// notice and returns an empty array, so callers must check for a length of 0. Other
        /// exceptions pass to the caller.
        /// </summary>
        public static byte[] GetFileHash(string fileName)
        {
            HashAlgorithm sha256 = HashAlgorithm.Create();
            byte[] hash = Array.Empty<byte>();
            try
            {
                // Opened read-only; the using disposes of the stream after the hash is returned.
                using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                    return sha256.ComputeHash(stream);
            }
            catch (IOException)
            {
                MessageBox.Show(Properties.Testi.CloseWord, Properties.Testi.Notice, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.Yes);
                return hash;
            }
        }
    }
}
