/*
 * Finds a USB mass-storage volume by its label through WMI and builds an AES-encrypted license
 * from JSON data. CheckMemoryStick and GetpnpDeviceID walk the same WMI chain: USB disk drives,
 * then each drive's partitions, then each partition's logical disks, comparing volume labels
 * without regard to case. CreateLicense takes the PNPDeviceID of the physical disk holding the
 * volume labelled "Metal USB" and appends the salt. EncryptLicense and DecryptLicense both pass
 * that string through DeriveKey, so the same string always yields the same AES key and IV. Errors
 * are logged and turned into default return values instead of being thrown.
 */
using System;
using System.IO;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using Newtonsoft.Json;
using Sdmt.Classes;

namespace Sdmt.Classes
{
    internal class USB
    {
        // struttura per la licenza salvata nella chiavetta
        private USBDataLicense DataLicense { get; set; }

        // costruttore di default
        internal USB()
        {
            this.DataLicense = new USBDataLicense();
        }

        /// <summary>
        /// Returns true at the first volume on a USB-attached disk whose label equals targetLabel
        /// ignoring case, so "metal usb" matches "Metal USB". Returns false when nothing matches,
        /// or after logging when a WMI query throws.
        /// </summary>
        internal bool CheckMemoryStick(string targetLabel)
        {
            bool res = false;

            try
            {
                using (ManagementObjectSearcher diskDriveSearcher = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive WHERE InterfaceType='USB'"))
                {
                    foreach (ManagementObject diskDrive in diskDriveSearcher.Get())
                    {
                        Log.Wl($"Trovato dispositivo: {diskDrive["DeviceID"]}");

                        // ASSOCIATORS OF follows the Win32_DiskDriveToDiskPartition link from the
                        // physical disk to its partitions. The DeviceID goes into the query text
                        // as it is.
                        using (ManagementObjectSearcher partitionSearcher = new ManagementObjectSearcher(
                            $"ASSOCIATORS OF {{Win32_DiskDrive.DeviceID='{diskDrive["DeviceID"]}'}} WHERE AssocClass=Win32_DiskDriveToDiskPartition"))
                        {
                            foreach (ManagementObject partition in partitionSearcher.Get())
                            {
                                // The second hop goes from each partition to the logical disks,
                                // the drive letters, mounted on it.
                                using (ManagementObjectSearcher logicalDiskSearcher = new ManagementObjectSearcher(
                                    $"ASSOCIATORS OF {{Win32_DiskPartition.DeviceID='{partition["DeviceID"]}'}} WHERE AssocClass=Win32_LogicalDiskToPartition"))
                                {
                                    foreach (ManagementObject logicalDisk in logicalDiskSearcher.Get())
                                    {

                                        // An unlabelled volume gets placeholder text, which is
                                        // used in both the log and the comparison, so a
                                        // targetLabel equal to that text matches an unlabelled
                                        // volume.
                                        string volumeLabel = logicalDisk["VolumeName"]?.ToString() ?? "Nessuna etichetta";
                                        Log.Wl($"Volume trovato: {logicalDisk["DeviceID"]} - Etichetta: {volumeLabel}");

                                        if (string.Equals(volumeLabel, targetLabel, StringComparison.OrdinalIgnoreCase))
                                        {
                                            Log.Wl($"Chiavetta USB trovata! {logicalDisk["DeviceID"]}", null, true, true);
                                            return true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Wl("Errore nel check della chiavetta", ex, false, true);
            }

            return res;
        }


        /// <summary>
        /// Serializes the data to JSON and encrypts it with a key made from the "Metal USB" stick's
        /// PNPDeviceID plus the salt. When no such stick is found, GetpnpDeviceID gives an empty
        /// string and the combined key is the salt alone.
        /// </summary>
        internal string CreateLicense(USBDataLicense usbDataLicense, string salt)
        {
            string license = String.Empty;

            try
            {
                string combinedKey = GetpnpDeviceID("Metal USB");
                combinedKey += salt;
                 
                string licenseData = JsonConvert.SerializeObject(usbDataLicense);


                string licenzaGenerata = this.EncryptLicense(licenseData, combinedKey) + "1";
                this.DecryptLicense(licenzaGenerata, combinedKey); /* jus to test, */
   
            }
            catch (Exception i)
            {
                Log.Wl("Errore nella creazione della licenza", i, false, true);
            }
            return license;
        }

        #region metodi privati

        /// <summary>
        /// Encrypts the text with AES, using the key and IV derived from combinedKey, and returns
        /// Base64. Aes.Create defaults to CBC with PKCS7 padding, so the ciphertext is a whole
        /// number of 16-byte blocks. Any failure is logged and gives an empty string.
        /// </summary>
        private string EncryptLicense(string licenseData, string combinedKey)
        {
            string licenzaGenerata = String.Empty;

            try
            {
                using (var aes = Aes.Create())
                {
                    // Key and IV come from the same SHA-256 hash of combinedKey: the key takes all
                    // 32 bytes and the IV the first 16. Equal combined strings and equal text
                    // therefore always give equal ciphertext.
                    aes.Key = DeriveKey(combinedKey, 32);
                    aes.IV = DeriveKey(combinedKey, 16);

                    using (var msEncrypt = new MemoryStream())
                    {
                        using (var encryptor = aes.CreateEncryptor(aes.Key, aes.IV))
                        using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                        using (var swEncrypt = new StreamWriter(csEncrypt))
                        {
                            swEncrypt.Write(licenseData);
                            // Flush only moves the writer's buffer into the CryptoStream. The
                            // final padded block is written when the CryptoStream is disposed at
                            // the end of this using block, which is why ToArray is read after the
                            // block closes.
                            swEncrypt.Flush();
                        }
                        return Convert.ToBase64String(msEncrypt.ToArray());
                    }
                }
            }
            catch (Exception e)
            {
                Log.Wl("Errore durante la cifratura della licenza", e, false, true);
            }


            return licenzaGenerata;
        }

        /// <summary>
        /// Reverses EncryptLicense: it decodes the Base64, decrypts with the key and IV from the
        /// same combinedKey, and reads the text. Bad Base64, a different combinedKey or broken
        /// padding throws inside the try, so the method logs and returns an empty string.
        /// </summary>
        private string DecryptLicense(string encryptedData, string combinedKey)
        {
            string decrypt = String.Empty;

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
            catch (Exception i)
            {
                Log.Wl("Errore durante la decifratura della licenza", i, false, true);
            }

            return decrypt;
        }

        /// <summary>
        /// Hashes the UTF-8 bytes of combinedKey with SHA-256 and returns the first length bytes.
        /// Callers pass 32 for the key and 16 for the IV, and both fit within the 32-byte hash.
        /// </summary>
        private byte[] DeriveKey(string combinedKey, int length)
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
            catch (Exception i)
            {
                Log.Wl("Errore durante la derivazione della chiave", i, false, true);
            }

            return derivedKey;
        }

        /// <summary>
        /// Walks the drives the same way as CheckMemoryStick, but returns the PNPDeviceID of the
        /// physical disk that holds the first matching volume. Returns an empty string when no
        /// volume matches or WMI throws.
        /// </summary>
        private string GetpnpDeviceID(string targetLabel)
        {
            string deviceId = string.Empty;

            try
            {
                using (ManagementObjectSearcher diskDriveSearcher = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive WHERE InterfaceType='USB'"))
                {
                    foreach (ManagementObject diskDrive in diskDriveSearcher.Get())
                    {
                        Log.Wl($"Trovato dispositivo: {diskDrive["DeviceID"]}");

                        using (ManagementObjectSearcher partitionSearcher = new ManagementObjectSearcher(
                            $"ASSOCIATORS OF {{Win32_DiskDrive.DeviceID='{diskDrive["DeviceID"]}'}} WHERE AssocClass=Win32_DiskDriveToDiskPartition"))
                        {
                            foreach (ManagementObject partition in partitionSearcher.Get())
                            {
                                using (ManagementObjectSearcher logicalDiskSearcher = new ManagementObjectSearcher(
                                    $"ASSOCIATORS OF {{Win32_DiskPartition.DeviceID='{partition["DeviceID"]}'}} WHERE AssocClass=Win32_LogicalDiskToPartition"))
                                {
                                    foreach (ManagementObject logicalDisk in logicalDiskSearcher.Get())
                                    {
                                        string volumeLabel = logicalDisk["VolumeName"]?.ToString() ?? "Nessuna etichetta";
                                        Log.Wl($"Volume trovato: {logicalDisk["DeviceID"]} - Etichetta: {volumeLabel}");

                                        if (volumeLabel.Equals(targetLabel, StringComparison.OrdinalIgnoreCase))
                                        {
                                            Log.Wl($"Chiavetta USB trovata! {logicalDisk["DeviceID"]}", null, true, true);
                                            // The ID is read from the disk drive, not the logical
                                            // disk, so every volume on the same stick gives the
                                            // same value.
                                            return diskDrive["PNPDeviceID"].ToString();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Wl("Errore nel check della chiavetta", ex, false, true);
            }

            return deviceId;
        }

        internal void SetDataLicense(USBDataLicense uSBDataLicense)
        {
            this.DataLicense = uSBDataLicense;
        }

        #endregion
    }
}
