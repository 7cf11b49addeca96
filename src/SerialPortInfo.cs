/*
 * Lists serial ports by name from SerialPort.GetPortNames and adds the description and status that
 * the WMI Win32_SerialPort query reports for the same device ID. Ports that WMI does not report
 * keep empty strings for both fields. The result follows the order of GetPortNames, and the port
 * count is logged.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Management;
using Sdmt.Classes;

namespace Sdmt
{
    public class SerialPortInfo
    {
        private static string ClassName = "SerialPortInfo";


        private const string fieldDeviceID = "DeviceID";
        private const string fieldCaption = "DeviceID";

        public string DeviceID { get; set; }
        public string Description { get; set; }
        public string Status { get; set; }

        /// <summary>
        /// Only names from GetPortNames become entries. WMI rows whose DeviceID matches no name are
        /// collected but never returned.
        /// </summary>
        public static List<SerialPortInfo> GetSerialPorts()
        {
            Log.WriteLog("27", ClassName, "GetSerialPorts()");
            List<SerialPortInfo> l = new List<SerialPortInfo>();
            List<SerialPortInfo> lWMI = new List<SerialPortInfo>();



            using (ManagementObjectSearcher win32Ports = new
                ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM WIN32_SerialPort"))

            {
                // Each WMI property is read with ToString; a null Description or Status
                // becomes an empty string.
                foreach (ManagementObject item in win32Ports.Get().Cast<ManagementObject>().ToList())

                {
                    lWMI.Add(new SerialPortInfo()
                    {
                        DeviceID = item[fieldDeviceID].ToString(),
                        Description = item["Description"]?.ToString() ?? "",
                        Status = item["Status"]?.ToString() ?? ""

                    });
                }

                // The names here drive the result, while lWMI serves only as a lookup by exact,
                // case-sensitive DeviceID.
                string[] portnames = SerialPort.GetPortNames();

                int nPorte = portnames.Length;
                Log.WriteLog("55", ClassName, $"Trovate {nPorte} porte");
                Log.W(666666, $"Porte trovate: {nPorte} porte", "SerialPortInfo.cs");

                for (int i = 0; i < portnames.Length; i++)
                {
                    l.Add(new SerialPortInfo()
                    {

                        DeviceID = portnames[i],
                        Description = lWMI.FirstOrDefault(x => x.DeviceID == portnames[i]) != null ? lWMI.FirstOrDefault(x => x.DeviceID == portnames[i]).Description : "",
                        Status = lWMI.FirstOrDefault(x => x.DeviceID == portnames[i]) != null ? lWMI.FirstOrDefault(x => x.DeviceID == portnames[i]).Status : ""
                    });
                }

                // The list is returned from inside the using block, and the searcher is disposed
                // as the method exits.
                return l;
            }
        }

        public static implicit operator SerialPortInfo(SerialPort v)
        {
            throw new NotImplementedException();
        }
    }
}
