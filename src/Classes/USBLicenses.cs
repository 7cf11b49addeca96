/*
 * Writes a diagnostic report on every USB-attached disk drive to the log. For each drive it
 * records the caption, maker, serial, IDs, model and partition count, then each drive letter
 * reached through its partitions with that volume's serial number. GetUSBDevices drives the walk
 * and calls the two helpers. The helpers run their own WMI queries and return fallback text
 * instead of throwing.
 */
using System;
using System.Linq;
using System.Management;
using Sdmt;
namespace Sdmt.Classes
{
    internal class USBLicenses
    {
        internal USBLicenses()
        {

        }
        /// <summary>
        /// Returns nothing, since the results go only to the log. A failure anywhere, such as a
        /// drive without a DeviceID, stops the whole scan and logs the exception.
        /// </summary>
        internal static void GetUSBDevices()
        {
            Log.Wl("Ricerca dispositivi USB");
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive WHERE InterfaceType='USB'"))
                {
                    foreach (ManagementObject device in searcher.Get())
                    {
                        string deviceID = device["DeviceID"].ToString();

                        Log.Wl("Nome dispositivo: " + device["Caption"]?.ToString());
                        Log.Wl("Produttore: " + device["Manufacturer"]?.ToString());
                        Log.Wl("Numero Seriale: " + GetSerialNumberFromDeviceID(deviceID));
                        Log.Wl("Device ID: " + deviceID);
                        Log.Wl("PNPDevice ID: " + device["PNPDeviceID"]?.ToString());
                        Log.Wl("Modello: " + device["Model"]?.ToString());
                        Log.Wl("Partizioni: " + device["Partitions"]?.ToString());

                        // Chiedi le partizioni logiche associate a questo dispositivo fisico
                        using (ManagementObjectSearcher partitionSearcher = new ManagementObjectSearcher("ASSOCIATORS OF {Win32_DiskDrive.DeviceID='" + deviceID + "'} WHERE AssocClass = Win32_DiskDriveToDiskPartition"))
                        {
                            foreach (ManagementObject partition in partitionSearcher.Get())
                            {
                                using (ManagementObjectSearcher logicalDiskSearcher = new ManagementObjectSearcher($"ASSOCIATORS OF {{Win32_DiskPartition.DeviceID='{partition["DeviceID"]}'}} WHERE AssocClass = Win32_LogicalDiskToPartition"))
                                {
                                    foreach (ManagementObject logicalDisk in logicalDiskSearcher.Get())
                                    {
                                        string volumeLetter = logicalDisk["DeviceID"].ToString();
                                        Log.Wl("Unità logica: " + volumeLetter);

                                        // Ottiene il Volume Serial Number
                                        string volumeSerialNumber = GetVolumeSerialNumber(volumeLetter);
                                        Log.Wl("Volume Serial Number: " + volumeSerialNumber, null, false, true);
                                    }
                                }
                            }
                        }



                    }
                }
            }
            catch (Exception ex)
            {

                Log.Wl("Errore durante la ricerca dei dispositivi USB", ex, false, true);
            }
        }

        /// <summary>
        /// Reads VolumeSerialNumber for a letter such as "E:". A null property gives "Seriale non
        /// disponibile". Both no matching disk and a thrown query give "Errore nel recupero"; a
        /// thrown query is also printed to the console.
        /// </summary>
        private static string GetVolumeSerialNumber(string driveLetter)
        {
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher($"SELECT * FROM Win32_LogicalDisk WHERE DeviceID='{driveLetter}'"))
                {
                    foreach (ManagementObject disk in searcher.Get())
                    {
                        return disk["VolumeSerialNumber"]?.ToString() ?? "Seriale non disponibile";
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Errore durante il recupero del Volume Serial Number: " + ex.Message);
            }

            return "Errore nel recupero";
        }

        /// <summary>
        /// Returns the trimmed SerialNumber of the first Win32_PhysicalMedia entry whose Tag
        /// contains the disk DeviceID. A null serial gives "Seriale non disponibile". No match, or
        /// an exception such as one caused by a null Tag, gives "Seriale non trovato".
        /// </summary>
        private static string GetSerialNumberFromDeviceID(string deviceID)
        {
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PhysicalMedia"))
                {
                    foreach (ManagementObject disk in searcher.Get())
                    {
                        if (disk["Tag"].ToString().Contains(deviceID))
                        {
                            return disk["SerialNumber"]?.ToString().Trim() ?? "Seriale non disponibile";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Errore durante il recupero del seriale: " + ex.Message);
            }

            return "Seriale non trovato";
        }
    }
}
