/*
 * Watches WMI for Win32_USBHub instances appearing and disappearing, polling every 2 seconds. An
 * arrival raises USBInserted with a USBDeviceInfo built by GetInfo, and a removal raises
 * USBRemoved with that info's PNPDeviceID. The constructor only builds the watchers: events flow
 * only after StartMonitoring is called, and Dispose releases both watchers.
 */
using System;
using System.Management;

namespace Sdmt.Classes
{
    public class UsbDriver
    {
        private ManagementEventWatcher _insertWatcher;
        private ManagementEventWatcher _removeWatcher;

        public event Action<USBDeviceInfo> USBInserted;
        public event Action<string> USBRemoved;

        public UsbDriver()
        {
            InitializeWatchers();
        }

        private void InitializeWatchers()
        {
            // Watcher per rilevare l'inserimento di qualsiasi dispositivo USB
            _insertWatcher = new ManagementEventWatcher();
            _insertWatcher.Query = new WqlEventQuery("SELECT * FROM __InstanceCreationEvent WITHIN 2 WHERE TargetInstance ISA 'Win32_USBHub'");
            // An event without a TargetInstance or PNPDeviceID is dropped. Handlers run on the
            // watcher's thread, not on the thread that started it.
            _insertWatcher.EventArrived += (sender, e) =>
            {
                var targetInstance = e.NewEvent["TargetInstance"] as ManagementBaseObject;
                if (targetInstance != null && targetInstance["PNPDeviceID"] != null)
                {
                    string deviceId = targetInstance["PNPDeviceID"].ToString();
                    USBDeviceInfo deviceInfo = USBDeviceInfo.GetInfo(targetInstance);

                    USBInserted?.Invoke(deviceInfo);
                }
            };


            // Watcher per rilevare la rimozione di qualsiasi dispositivo USB
            _removeWatcher = new ManagementEventWatcher();
            _removeWatcher.Query = new WqlEventQuery("SELECT * FROM __InstanceDeletionEvent WITHIN 2 WHERE TargetInstance ISA 'Win32_USBHub'");

            _removeWatcher.EventArrived += (sender, e) =>
            {
                var targetInstance = e.NewEvent["TargetInstance"] as ManagementBaseObject;
                string bh = "";
                if (targetInstance != null && targetInstance["PNPDeviceID"] != null)
                {
                    USBDeviceInfo dev = USBDeviceInfo.GetInfo(targetInstance);
                    bh = dev.PNPDeviceID;
                }
                // A removal is always reported; the ID is an empty string when the deleted
                // instance carries no PNPDeviceID.
                USBRemoved?.Invoke(bh); 
            };
        }

        public void StartMonitoring()
        {
            _insertWatcher.Start();
            _removeWatcher.Start();
        }

        public void StopMonitoring()
        {
            _insertWatcher.Stop();
            _removeWatcher.Stop();
        }

        public void Dispose()
        {
            _insertWatcher?.Dispose();
            _removeWatcher?.Dispose();
        }
    }
}
