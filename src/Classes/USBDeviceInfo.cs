/*
 * Describes a USB storage device and links a WMI device object to the removable drive letter that
 * belongs to it. GetUSBDevices lists the USB disk drives whose PNPDeviceID contains USBSTOR and
 * turns each one into a USBDeviceInfo through GetInfo. GetInfo takes the third backslash-separated
 * segment of the object's PNPDeviceID and looks for a ready removable drive whose physical disk ID
 * contains that segment. It then copies that drive's root, label, emptiness and trimmed ID.
 * GetInfo also handles the hub objects that arrive from WMI insertion and removal events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;

namespace Sdmt.Classes
{
    public class USBDeviceInfo
    {
        public string Availability { get; set; }
        public string Caption { get; set; }
        public string ClassGuid { get; set; }
        public string CreationClassName { get; set; }
        public string Description { get; set; }
        public string DeviceID { get; set; }
        public string ErrorDescription { get; set; }
        public string ErrorCode { get; set; }
        public string InstallDate { get; set; }
        public string Manufacturer { get; set; }
        public string Name { get; set; }
        public string PNPDeviceID { get; set; }
        public bool ValidSerialNumber { get; set; }
        public string IsValid { get; set; }
        public string Note { get; set; }
        public string Label { get; set; }
        public bool IsEmpty { get; set; }
        public string Status { get; set; }
        public string StatusInfo { get; set; }
        public string SystemCreationClassName { get; set; }
        public string SystemName { get; set; }
        public string USBVersion { get; set; }

        /// <summary>
        /// Every string starts empty, so callers can concatenate or compare without null checks.
        /// The device counts as empty with an unvalidated serial until GetInfo fills it in.
        /// </summary>
        public USBDeviceInfo()
        {
            Availability = "";
            Caption = "";
            ClassGuid = "";
            CreationClassName = "";
            Description = "";
            DeviceID = "";
            ErrorDescription = "";
            ErrorCode = "";
            InstallDate = "";
            Manufacturer = "";
            Name = "";
            PNPDeviceID = "";
            Status = "";
            StatusInfo = "";
            SystemCreationClassName = "";
            SystemName = "";
            USBVersion = "";
            Label = "";
            IsEmpty = true;

            ValidSerialNumber = false;
            IsValid = "No";
            Note = "Serial Number non valido o inesistente";
        }

        /// <summary>
        /// A null device gives the default object, and any exception gives one labelled "Errore"
        /// with an empty PNPDeviceID. When no drive matches, Name and Label stay empty and
        /// PNPDeviceID keeps the device object's raw ID.
        /// </summary>
        public static USBDeviceInfo GetInfo(ManagementBaseObject device)
        {
            try
            {
                if (device == null) { return new USBDeviceInfo(); }

                string pnpDeviceID = device["PNPDeviceID"]?.ToString() ?? string.Empty;
                string label = string.Empty;
                bool isDriveEmpty = true;
                string name = "";

                // Estrai il seriale dal PNPDeviceID
                string extractedSerial = ExtractSerialNumber(pnpDeviceID);

                // Chiamata corretta a HasValidSerialNumber con parametro out
                string msg = "";
                bool validSerialNumber = HasValidSerialNumber(pnpDeviceID, out msg);

                string isValid = "No";
                string note = string.IsNullOrEmpty(msg) ? "The USB key's serial number is not valid." : msg;

                // Se il seriale è valido, aggiorna le proprietà
                if (validSerialNumber)
                {
                    isValid = "Si";
                    note = "";
                }

                // Iterare le unità del drive delle 'Mass Storage USB'.
                foreach (var drive in DriveInfo.GetDrives())
                {
                    // IsReady skips removable slots with no medium, whose label and files could
                    // not be read.
                    if (drive.DriveType == DriveType.Removable && drive.IsReady && drive.RootDirectory != null)
                    {
                        // Ottenere completamente il tag del deviceID fisico per questo Drive
                        string devPNPDeviceID = GetPNPDeviceIDFromDrive(drive);

                        if (!string.IsNullOrEmpty(devPNPDeviceID))
                        {
                            // This is a substring test: the serial SER123&0 matches the disk ID
                            // "USBSTOR\DISK&VEN_V&PROD_P\SER123&0". An empty serial matches any
                            // ID, so the first ready removable drive with an ID is taken.
                            if (devPNPDeviceID.Contains(extractedSerial))
                            {
                                name = drive.Name;
                                label = drive.VolumeLabel;
                                // The stored ID comes from the drive's disk, with the suffix after
                                // '&' cut off, rather than from the device object.
                                pnpDeviceID = CleanPNPDeviceID(devPNPDeviceID);
                                isDriveEmpty = DriveIsEmpty(drive);
                                // If two drives match, the one that comes first in
                                // DriveInfo.GetDrives order wins.
                                break;
                            }
                        }
                    }
                }

                return new USBDeviceInfo
                {
                    PNPDeviceID = pnpDeviceID,
                    Label = label,
                    IsEmpty = isDriveEmpty,
                    Name = name,
                    ValidSerialNumber = validSerialNumber,
                    IsValid = isValid,
                    Note = note
                };
            }
            catch (Exception)
            {
                return new USBDeviceInfo
                {
                    PNPDeviceID = string.Empty,
                    Label = "Errore",
                    IsEmpty = true
                };
            }
        }

        /// <summary>
        /// Cuts the last backslash segment at its first '&amp;', so
        /// "USBSTOR\DISK&amp;VEN_V\SER123&amp;0" becomes "USBSTOR\DISK&amp;VEN_V\SER123". An ID
        /// with no backslash, or with no '&amp;' in its last segment, comes back unchanged. Null or
        /// empty input gives an empty string.
        /// </summary>
        private static string CleanPNPDeviceID(string pnpDeviceID)
        {
            if (string.IsNullOrEmpty(pnpDeviceID)) return string.Empty;

            // Troviamo l'ultimo backslash
            int lastBackslashIndex = pnpDeviceID.LastIndexOf('\\');
            if (lastBackslashIndex == -1) return pnpDeviceID; // Se non ci sono backslash, restituiamo com'è

            // Parte del PNPDeviceID senza l'ultima sezione modificabile
            string basePart = pnpDeviceID.Substring(0, lastBackslashIndex + 1);

            // Ultima parte che potrebbe contenere la versione modificata
            string lastSection = pnpDeviceID.Substring(lastBackslashIndex + 1);

            // Troviamo la prima '&' nell'ultima sezione e tagliamo tutto dopo
            int ampersandIndex = lastSection.IndexOf('&');
            if (ampersandIndex > -1)
            {
                lastSection = lastSection.Substring(0, ampersandIndex);
            }

            // Ricostruiamo il PNPDeviceID senza la parte modificabile
            return basePart + lastSection;
        }


        /// <summary>
        /// Turns a root such as "E:\" into "E:", the form Win32_LogicalDisk uses for DeviceID. It
        /// then goes from the logical disk to the partition to the physical disk and returns the
        /// first disk's PNPDeviceID. Returns empty when WMI throws or no association exists, and
        /// null when the disk has no PNPDeviceID.
        /// </summary>
        private static string GetPNPDeviceIDFromDrive(DriveInfo drive)
        {
            try
            {
                string driveLetter = drive.Name.TrimEnd('\\');
                using (var searcher = new ManagementObjectSearcher($"ASSOCIATORS OF {{Win32_LogicalDisk.DeviceID='{driveLetter}'}} WHERE AssocClass=Win32_LogicalDiskToPartition"))
                {
                    foreach (var partition in searcher.Get())
                    {
                        string deviceID = ((ManagementObject)partition)["DeviceID"]?.ToString();
                        using (var diskSearcher = new ManagementObjectSearcher($"ASSOCIATORS OF {{Win32_DiskPartition.DeviceID='{deviceID}'}} WHERE AssocClass=Win32_DiskDriveToDiskPartition"))
                        {
                            foreach (var disk in diskSearcher.Get())
                            {
                                return ((ManagementObject)disk)["PNPDeviceID"]?.ToString();
                            }
                        }
                    }
                }
            }
            catch {}
            return string.Empty;
        }

        /// <summary>
        /// Looks only at the root level and ignores hidden or system entries, so a root that holds
        /// only such entries counts as empty. Exceptions from listing the root are not caught here;
        /// they reach GetInfo's handler.
        /// </summary>
        private static bool DriveIsEmpty(DriveInfo drive)
        {
            // Ottiene la lista dei file (escludendo quelli di sistema e nascosti)
            var files = drive.RootDirectory.GetFiles("*", SearchOption.TopDirectoryOnly)
                      .Where(f => (f.Attributes & FileAttributes.Hidden) == 0 &&
                                  (f.Attributes & FileAttributes.System) == 0).ToList();

            // Ottiene la lista delle cartelle (escludendo quelle di sistema e nascoste)
            var directories = drive.RootDirectory.GetDirectories("*", SearchOption.TopDirectoryOnly)
                      .Where(d => (d.Attributes & FileAttributes.Hidden) == 0 &&
                                  (d.Attributes & FileAttributes.System) == 0).ToList();

            // Se non ci sono file né cartelle, il drive è considerato vuoto
            if (files.Count == 0 && directories.Count == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Splits on backslashes and returns the third segment, so "A\B\C&amp;0" gives "C&amp;0".
        /// An ID with fewer than three segments, or a null ID, gives an empty string.
        /// </summary>
        public static string ExtractSerialNumber(string pnpDeviceID)
        {
            try
            {
                // Il PNPDeviceID è strutturato in più parti separate da backslash
                string[] parts = pnpDeviceID.Split('\\');

                // Prendiamo il terzo elemento come seriale
                if (parts.Length > 2)
                {
                    return parts[2];
                }
            }
            catch {}
            return string.Empty; // Restituiamo una stringa vuota se non troviamo il seriale
        }
        /// <summary>
        /// Returns the matching drives in WMI order. A drive without a PNPDeviceID throws on
        /// ToString, which ends the scan and returns the entries gathered so far; any other failure
        /// does the same.
        /// </summary>
        internal static List<USBDeviceInfo> GetUSBDevices()
        {
            List<USBDeviceInfo> usbDevices = new List<USBDeviceInfo>();

            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive WHERE InterfaceType='USB'"))
                {
                    foreach (var device in searcher.Get())
                    {
                        if (!device["PNPDeviceID"].ToString().Contains("USBSTOR"))
                            continue;

                        var usbInfo = GetInfo(device);
                        usbDevices.Add(usbInfo);
                    }
                }
            }
            catch (Exception){}
            return usbDevices;
        }

        private static bool HasValidSerialNumber(string pnpDeviceID, out string msg)
        {
            // Per il MetalUSB, disabiliti la validazione del seriale
            // Restituisci sempre true per il MetalUSB
            msg = "";
            return true;
        }

    }
}
