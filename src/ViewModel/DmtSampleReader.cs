using System;
using System.Linq;
using System.Threading;
using System.Windows;
using Sdmt.Model;

namespace Sdmt.ViewModel
{
    /// <summary>
    /// The instrument's pressure and contact samples for a page: finds the port where the surface
    /// unit answers, starts and stops the reading and hands each sample to the page on the UI
    /// thread.
    /// </summary>
    internal sealed class DmtSampleReader : IDisposable
    {
        private readonly SerialPortService service = new SerialPortService(new ThreadRunner());

        public DmtSampleReader(Action<DmtSample> sampleReceived)
        {
            service.SampleArrived += sample => Application.Current?.Dispatcher.BeginInvoke(new Action(() => sampleReceived(sample)));
        }

        /// <summary>
        /// The port where the surface unit answers. The port is closed after the probe, so that
        /// other windows (diagnostics) can use it until Start opens it again.
        /// </summary>
        public SerialPortInfo FindPort()
        {
            // Gives a port released just before time to become free.
            Thread.Sleep(100);
            SerialPortInfo found = SerialPortInfo.GetSerialPorts().FirstOrDefault(p => service.CheckSchedaUp(p.DeviceID));
            service.CloseSerialPort();
            return found;
        }

        public void Start(SerialPortInfo port)
        {
            service.Start(port.DeviceID);
        }

        public void Stop()
        {
            if (service.PortIsOpen)
            {
                service.Stop();
            }
        }

        public void Dispose()
        {
            Stop();
            service.Dispose();
        }
    }
}
