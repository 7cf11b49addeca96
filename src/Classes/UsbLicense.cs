/*
 * Reads, checks and creates license files bound to a USB stick. GetLicense and GetAllLicenses look
 * on each USB storage device for a file named data4 with any extension. They try to decrypt it
 * with a key made from that device's PNPDeviceID plus a secret, and a file that decrypts and
 * parses as LicenseData counts as a license. GetLicense then picks one license according to the
 * automatic setting and the selected consumer ID. CreateLicense does the reverse and encrypts
 * LicenseData for a given device, using the same AES scheme as the USB class but without logging.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using Newtonsoft.Json;
using Sdmt.ViewModel;

namespace Sdmt.Classes
{
    internal class UsbLicense
    {
        /// <summary>
        /// GetLicense catches its own errors, so the fallback here only covers failures outside it
        /// and returns a result with no USB license.
        /// </summary>
        internal static LicInfo CheckLicense()
        {
            LicInfo licInfo = new LicInfo { HasUsbLicense = false, Hasp = null };
            try
            {
                Log.Wl("Cerco di validare la licenza usb ");

                licInfo = GetLicense();

                return licInfo;
            }
            catch (Exception ex)
            {
                Log.Wl("Error in CheckLicense: ", ex, true, true);
                return licInfo;
            }

        }



        /// <summary>
        /// Returns one LicInfo per stick with a readable license, each marked HasUsbLicense,
        /// without choosing among them. An exception ends the loop and returns the licenses found
        /// so far.
        /// </summary>
        internal static List<LicInfo> GetAllLicenses()
        {
            List<LicInfo> licenses = new List<LicInfo>();

            try
            {
                Log.Wl("Cerco di validare la licenza usb ");

                // Ottenere la licenza e il dispositivo selezionato

                var devices = USBDeviceInfo.GetUSBDevices();

                // Cerca su tutte le chiavette quelle compatibili con le licenze
                foreach (var device in devices)
                {
                    // Name is the drive root found by GetInfo. For a stick with no matching drive
                    // it is empty, so the directory search throws and ends the loop.
                    string content = UsbLicense.ReadFile(device.Name);

                    if (!String.IsNullOrEmpty(content))
                    {
                        string salt = Constants.version != "2.5.0.0" ? "LICENSE_SALT_PLACEHOLDER" : "LICENSE_SALT_PLACEHOLDER";
                        // ReadLicense appends this salt to the device's PNPDeviceID to rebuild the
                        // key the file was created with.
                        var licenseData = UsbLicense.ReadLicense(content, device, salt);


                        if (licenseData != null)
                        {
                            licenses.Add(new LicInfo { HasUsbLicense = true, UsbLicense = licenseData });
                        }
                    }
                }
                return licenses;
            }
            catch (Exception ex)
            {
                Log.Wl("Error in GetAllLicenses: ", ex, true, true);
                return licenses;
            }

        }


        /// <summary>
        /// Returns the text of the first data4 file under path, or an empty string when no such
        /// file is found or reading fails.
        /// </summary>
        private static string ReadFile(string path)
        {
            string content = string.Empty;
            string desiredName = "data4";

            string foundFile = FindFile(path, desiredName);

            if (!string.IsNullOrEmpty(foundFile))
            {
                try
                {
                    using (StreamReader reader = new StreamReader(foundFile))
                    {
                        content = reader.ReadToEnd();
                    }
                }
                catch (Exception ex)
                {
                    Log.Wl("Error in ReadLicense: ", ex, true, true);
                }
            }
            return content;
        }
        /// <summary>
        /// Searches path and every subfolder, matching the name without its extension and ignoring
        /// case, so DATA4.txt or sub\data4.bin both qualify. Returns the first match in enumeration
        /// order. An inaccessible folder ends the search with null; other errors, such as an empty
        /// path, reach the caller.
        /// </summary>
        private static string FindFile(string path, string fileName)
        {
            try
            {
                // Ottiene tutti i file nella cartella corrente e nelle sottocartelle
                var files = Directory.EnumerateFiles(path, "*", SearchOption.AllDirectories);

                foreach (var file in files)
                {
                    // Estrae il nome del file senza estensione
                    string nameWithoutExtension = Path.GetFileNameWithoutExtension(file);

                    if (nameWithoutExtension.Equals(fileName, StringComparison.OrdinalIgnoreCase))
                    {
                        return file;  // Esiste
                    }
                }
            }
            catch (UnauthorizedAccessException)
            {
                // Gestisce il caso in cui una cartella non sia accessibile
            }

            return null; // Non trovato
        }


        /// <summary>
        /// Collects every readable license from every stick, then chooses one. With
        /// AutomaticLicense on, or with it off and no consumer ID containing "USB", the latest
        /// ExpirationDate wins. Otherwise the license whose LicenseCode equals the consumer ID
        /// wins, and the latest expiration is used when none equals it. For example, if the code
        /// matches the sooner-expiring of two licenses, automatic mode returns the later one and
        /// manual mode the sooner one. No sticks, no licenses or an exception leave HasUsbLicense
        /// false.
        /// </summary>
        internal static LicInfo GetLicense()
        {
            LicInfo licInfo = new LicInfo { HasUsbLicense = false, Hasp = null };

            try
            {
                bool defaultLicense = MainViewModel.AutomaticLicense;
                Log.Wl("Licenza Hardware", null, true, false);

                // Ottenere tutti i dispositivi USB connessi
                var devices = USBDeviceInfo.GetUSBDevices();
                Log.Wl($"Trovate {devices.Count} chiavette", null);

                // Lista per raccogliere tutte le licenze trovate
                var licenses = new List<LicenseData>();

                // id licenza selezionata
                string SelectedLicenseId = Options.getIdConsumer();

                if (devices.Count > 0)
                {
                    // Cerca su tutte le chiavette quelle compatibili con le licenze
                    foreach (var device in devices)
                    {
                        Log.Wl("Device: " + device.Description + " - " + device.PNPDeviceID);

                        string content = UsbLicense.ReadFile(device.Name);

                        if (!String.IsNullOrEmpty(content))
                        {
                            string salt = Constants.version != "2.5.0.0" ? "LICENSE_SALT_PLACEHOLDER" : "LICENSE_SALT_PLACEHOLDER";
                            var licenseData = UsbLicense.ReadLicense(content, device, salt);

                            if (licenseData != null)
                            {
                                // A license whose JSON sets UserData to null throws here, and the
                                // catch returns a result without a license.
                                Log.Wl("Licenza trovata per " + licenseData.UserData.Name + " " + licenseData.UserData.SurName);
                                licenses.Add(licenseData);
                            }
                        }
                    }

                    // Se è selezionata la licenza predefinita, prendi quella con la scadenza più lontana
                    if (defaultLicense && licenses.Count > 0)
                    {
                        // OrderByDescending is stable, so among equal expiration dates the license
                        // found first, on the earlier device, is kept.
                        licInfo.UsbLicense = licenses
                            .OrderByDescending(x => x.ExpirationDate)
                            .FirstOrDefault();
                        licInfo.HasUsbLicense = true;

                    }
                    else if (!defaultLicense && SelectedLicenseId != null && SelectedLicenseId.Contains("USB"))
                    {
                        // Prendi la licenza specifica selezionata dall'utente
                        var selectedLicense = licenses.FirstOrDefault(x => x.LicenseCode == SelectedLicenseId);

                        // Recupera l'ID della licenza selezionata, se presente
                        string selectedId = Options.getIdConsumer() != null ? Options.getIdConsumer() : "";

                        // Se la licenza selezionata corrisponde, imposta le informazioni della licenza
                        if (selectedLicense != null && selectedId != "")
                        {
                            licInfo.UsbLicense = selectedLicense;
                            licInfo.HasUsbLicense = true;

                        }
                        else if (licenses.Count > 0)
                        {
                            // Se nessuna licenza viene selezionata ma ce ne sono altre disponibili, seleziona quella con la data di scadenza più lontana
                            licInfo.UsbLicense = licenses
                                .OrderByDescending(x => x.ExpirationDate)
                                .FirstOrDefault();
                            licInfo.HasUsbLicense = true;

                        }
                    }
                    else if (licenses.Count > 0)
                    {
                        // Altrimenti seleziona quella con la data di scadenza più lontana
                        licInfo.UsbLicense = licenses
                            .OrderByDescending(x => x.ExpirationDate)
                            .FirstOrDefault();
                        licInfo.HasUsbLicense = true;

                    }
                }
            }
            catch (Exception ex)
            {
                Log.Wl("Error in GetLicense: ", ex, true, true);
            }

            return licInfo;
        }


        /// <summary>
        /// Decrypts with the device's PNPDeviceID plus the secret, then parses the JSON. A
        /// different ID or secret makes decryption fail and return an empty string, which
        /// deserializes to null, or makes the parsing throw. Either way, null means no valid
        /// license for this device.
        /// </summary>
        internal static LicenseData ReadLicense(String licenzaGenerata, USBDeviceInfo selectedDevice, string chiaveSegretissima)
        {
            LicenseData licenseData = null;

            try
            {
                string combinedKey = selectedDevice.PNPDeviceID + chiaveSegretissima;
                licenseData = JsonConvert.DeserializeObject<LicenseData>(UsbLicense.DecryptLicense(licenzaGenerata, combinedKey));

            }
            catch (Exception)
            {
            }

            return licenseData;
        }


        /// <summary>
        /// Clears the LicenseKey list on the caller's object before serializing, so the encrypted
        /// JSON never carries keys. Returns "error" only when an exception escapes; a failure
        /// inside EncryptLicense comes back as an empty string instead.
        /// </summary>
        internal static string CreateLicense(LicenseData licenseData, USBDeviceInfo selectedDevice, string chiaveSegretissima)
        {
            string licenzaGenerata = "error";

            try
            {
                string combinedKey = selectedDevice.PNPDeviceID + chiaveSegretissima;
                licenseData.LicenseKey = new List<LicenseKey>();
                licenzaGenerata = UsbLicense.EncryptLicense(JsonConvert.SerializeObject(licenseData), combinedKey);

            }
            catch (Exception)
            {
            }

            return licenzaGenerata;
        }

        #region



        /// <summary>
        /// Builds the key and IV with DeriveKey over combinedKey and returns Base64, like
        /// USB.EncryptLicense. Failures are swallowed and give an empty string.
        /// </summary>
        private static string EncryptLicense(string licenseData, string combinedKey)
        {
            string licenzaGenerata = string.Empty;

            try
            {
                using (var aes = Aes.Create())
                {
                    aes.Key = DeriveKey(combinedKey, 32);
                    aes.IV = DeriveKey(combinedKey, 16);

                    using (var msEncrypt = new MemoryStream())
                    {
                        using (var encryptor = aes.CreateEncryptor(aes.Key, aes.IV))
                        using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                        using (var swEncrypt = new StreamWriter(csEncrypt))
                        {
                            swEncrypt.Write(licenseData);
                            swEncrypt.Flush();
                        }
                        return Convert.ToBase64String(msEncrypt.ToArray());
                    }
                }
            }
            catch (Exception)
            {
            }


            return licenzaGenerata;
        }

        /// <summary>
        /// Reads output from either EncryptLicense when the combined string is the same. Any
        /// failure gives an empty string.
        /// </summary>
        private static string DecryptLicense(string encryptedData, string combinedKey)
        {
            string decrypt = string.Empty;

            try
            {


                using (var aes = Aes.Create())
                {
                    aes.Key = DeriveKey(combinedKey, 32);
                    aes.IV = DeriveKey(combinedKey, 16);

                    using (var decryptor = aes.CreateDecryptor(aes.Key, aes.IV))
                    using (var msDecrypt = new MemoryStream(Convert.FromBase64String(encryptedData)))
                    using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    using (var srDecrypt = new StreamReader(csDecrypt))
                    {
                        return srDecrypt.ReadToEnd();
                    }
                }
            }
            catch (Exception)
            {
            }

            return decrypt;
        }

        /// <summary>
        /// Returns the first length bytes of the SHA-256 hash of the UTF-8 key: 32 bytes for the
        /// AES key, 16 for the IV.
        /// </summary>
        private static byte[] DeriveKey(string combinedKey, int length)
        {
            byte[] derivedKey = null;

            try
            {
                using (var sha256 = SHA256.Create())
                {
                    byte[] hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(combinedKey));
                    derivedKey = new byte[length];
                    Array.Copy(hash, derivedKey, length);
                    return derivedKey;
                }
            }
            catch (Exception)
            {
            }


            return derivedKey;
        }



        #endregion
    }
}
