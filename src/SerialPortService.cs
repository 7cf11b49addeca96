/*
 * Talks to a device over one shared SerialPort: short command frames of ASCII-coded bytes go out,
 * and fixed-length replies come back, usually led by a letter that confirms the answer. Most
 * commands go through SendReceiveSerialData, which clears the buffers, writes the frame and polls
 * BytesToRead, while the async path reads BaseStream in ReadAsync. Start and InclStart open the
 * port and give a polling loop to a ThreadRunner that raises SampleArrived or InclArrived for each
 * reading. A cancelRequest flag links Cancel and InclStop to the readers and loops, and WMI
 * watchers make the current page reload or drop its port as devices come and go.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Management;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using Sdmt.Classes;
using Sdmt.Model;
using Sdmt.Properties;
using Sdmt.ViewModel;
using Log = Sdmt.Classes.Log;

namespace Sdmt
{
    /// <summary>
    /// Holds one SerialPort that most operations reuse. The overloads taking a comPort name
    /// retarget and reopen that same object, so every caller sharing an instance also shares its
    /// port, its open state and its cancel flag.
    /// </summary>
    public sealed class SerialPortService : IDisposable
    {
        // MainViewModel property
        private MainViewModel _mainViewModel;

        public MainViewModel MainViewModel
        {
            get
            {
                // Resolved from the ServiceLocator on first access and cached afterwards. The
                // constructor never touches it, so building the service does not need the locator;
                // the first error dialog or device event does.
                return _mainViewModel ??
                       (_mainViewModel = ServiceLocator.Current.GetInstance<MainViewModel>());
            }
        }

        // Events
        public event EventHandler PortSelectedEventHadler;
        public event EventHandler PluggedCable;
        /// <summary>
        /// Raised from inside the loop that Start hands to threadRunner, once for every two-byte
        /// read. Handlers therefore run on that runner's thread, not on the caller of Start.
        /// </summary>
        public event Action<DmtSample> SampleArrived;
        /// <summary>
        /// Raised from the InclStart loop with the three signed inclinometer values, and only when
        /// a reply had the X, Y and Z markers and a non-zero third value.
        /// </summary>
        public event Action<int[]> InclArrived;

        // Serial port object
        private SerialPort port = new SerialPort();

        /// <summary>
        /// Only one of the two runners is set, chosen by the constructor's incl flag, and the other
        /// stays null. Start needs an instance built with incl false, and InclStart needs one built
        /// with incl true.
        /// </summary>
        private readonly ThreadRunner threadRunner;
        private readonly ThreadRunner inclThreadRunner;
        private readonly string ClassName = "SerialPortService";
        /// <summary>
        /// Set by Cancel and InclStop. It is polled by ReadSerialData, SendReceiveSerialData and
        /// the InclStart loop, and it is checked in ReadAsync's IOException handler. Whoever acts
        /// on it resets it to false, so the next command is not aborted as well.
        /// </summary>
        private bool cancelRequest;
        private bool first = true;
        /// <summary>
        /// Replaced by each ReadAsync(byte[], ...) call and disposed when that call ends. Cancel
        /// therefore reaches only the read in progress, and a Cancel after the read can meet a
        /// disposed source, which Cancel catches.
        /// </summary>
        private CancellationTokenSource tokenSource;

        /// <summary>
        /// Each constant holds the ASCII code of the capital letter in its name. Command frames are
        /// assembled from them, so { bT, bU } puts the bytes 0x54 0x55 on the wire, and replies are
        /// compared against them.
        /// </summary>
        private const int bA = 0x41;
        private const int bB = 0x42;
        private const int bC = 0x43;
        private const int bD = 0x44;
        private const int bE = 0x45;
        private const int bF = 0x46;
        private const int bG = 0x47;
        private const int bH = 0x48;
        private const int bI = 0x49;
        private const int bK = 0x4b;
        private const int bL = 0x4c;
        private const int bM = 0x4d;
        private const int bN = 0x4e;
        private const int bP = 0x50;
        private const int bR = 0x52;
        private const int bS = 0x53;
        private const int bT = 0x54;
        private const int bU = 0x55;
        private const int bV = 0x56;
        private const int bW = 0x57;
        private const int bX = 0x58;
        private const int bY = 0x59;
        private const int bZ = 0x5a;

        /// <summary>
        /// Raw byte values 0 and 1, not the ASCII digits; EvalErrorSensors and TaraturaTrimmerTA
        /// compare against the digit characters '1' to '4' instead.
        /// </summary>
        private const int b0 = 0x0;
        private const int b1 = 0x1;

        /// <summary>
        /// Plain decimal 10 and 20. They are used as frame bytes, as retry counts in the trimmer
        /// routines and, once, as an array index.
        /// </summary>
        private const int b10 = 10;
        private const int b20 = 20;

        // Port Open State
        public bool PortIsOpen => port != null && port.IsOpen;

        /// <summary>
        /// Costructor of Serial Port Service
        /// </summary>

        public SerialPortService(ThreadRunner threadRunner, bool incl = false)
        {
            try
            {
                // The same ThreadRunner goes to exactly one field, depending on incl.
                if (incl)
                {
                    inclThreadRunner = threadRunner;
                }
                else
                {
                    this.threadRunner = threadRunner;
                }
            }
            catch (Exception ex)
            {
                Log.Wl("SerialPortService", ex, false, true);
            }
        }

        /// <summary>
        /// Set selected port number to SerialPort Object
        /// </summary>
        /// <param name="comPort"></param>
        public void SetPortNumber(string comPort)
        {
            // The port is closed before renaming because SerialPort does not accept a new PortName
            // while open. It is not reopened here, so OpenSerialPort or a method that opens the
            // port must follow.
            try
            {
                if (port != null)
                {
                    CloseSerialPort();
                    port.PortName = comPort;
                }
            }
            catch (Exception ex)
            {
                Log.Wl("SerialPortService.SetPortNumber", ex, false, true);
            }
        }

        /// <summary>
        /// Does nothing when the port is already open. A failure to open is shown in a dialog and
        /// logged but not rethrown, so callers have to test PortIsOpen afterwards.
        /// </summary>
        public void OpenSerialPort()
        {
            if (port != null)
            {
                try
                {
                    if (!port.IsOpen)
                    {
                        port.Open();
                    }
                }
                catch (Exception ex)
                {
                    MainViewModel.DialogBox($"OpenSerialPort - {ex.Message}", Testi.ErrorePortaSeriale, MessageBoxImage.Error);
                    Log.Wl("Apertura porte: eccezione: messaggio ---> SerialPortService.cs", ex, false, true);
                }
            }
            else
            {
                Log.Wl("2 Apertura porte: null", null, true, true);
            }
        }

        /// <summary>
        /// Closes only an open port. Errors are logged and shown, not thrown, so callers such as
        /// Stop continue after a failed close.
        /// </summary>
        public void CloseSerialPort()
        {
            if (port != null)
            {
                try
                {
                    if (port.IsOpen)
                    {
                        port.Close();
                    }
                }
                catch (Exception ex)
                {
                    Log.Wl("Apertura porte: eccezione: messaggio ---> SerialPortService.cs", ex, false, true);
                    MainViewModel.DialogBox($"CloseSerialPort - {ex.Message}", Testi.ErrorePortaSeriale, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        ///  Asynchronous function that read data
        /// </summary>

        public async Task ReadAsync(byte[] buffer, int count, int timeout = 0)
        {
            // Fills buffer[0..count) from BaseStream in as many partial reads as it takes. A read
            // error, a timeout or the -1 deadline ends the method normally with the rest of the
            // buffer untouched. Only a cancellation through Cancel leaves as an exception.
            int ReadTimeout = 8000;
            int bytesToRead = count;
            // Each read asks for at most bytesToRead bytes, so temp never overflows. The data is
            // copied to offset count - bytesToRead. For example, count 9 and a first read of 4
            // bytes fill buffer[0..4) and leave 5 bytes to go. A second read of 5 bytes then lands
            // at offset 4.
            byte[] temp = new byte[count];

            // The source is stored in the field so that Cancel, called from another thread, can
            // reach it. The using disposes it when the read finishes.
            using (tokenSource = new CancellationTokenSource())
            {
                // Registra una callback per la cancellazione per chiudere la porta seriale
                using (var registration = tokenSource.Token.Register(() =>
                {
                    // Closing the stream stops a pending read from waiting any longer. If that
                    // surfaces as an IOException, the handler below sees cancelRequest, because
                    // Cancel sets it before cancelling, and reopens the port.
                    port.BaseStream.Close();
                    return;
                }))
                {
                    Stopwatch stopwatch = Stopwatch.StartNew();
                    // The timeout chooses the mode. With 0 there is no overall limit. With -1 each
                    // partial read gets ReadTimeout. A positive value is compared with the
                    // Stopwatch only between reads, so it cannot cut a read already waiting. Any
                    // other negative value fails the test at once, and the buffer is left as
                    // passed in.
                    while (bytesToRead > 0 && (timeout == 0 || timeout == -1 || stopwatch.ElapsedMilliseconds < timeout))
                    {
                        try
                        {
                            // Attendere sia la lettura asincrona che il timeout complessivo
                            if (timeout == -1)
                            {
                                var readTask = port.BaseStream.ReadAsync(temp, 0, bytesToRead);
                                // The delay starts again for every partial read, so -1 limits the
                                // gap between chunks, not the whole reply. For example, a 9-byte
                                // reply arriving in three chunks 7 s apart still completes within
                                // the 8000 ms per chunk.
                                var delayTask = Task.Delay(ReadTimeout);
                                var completedTask = await Task.WhenAny(readTask, delayTask);
                                // Only the read task is awaited for data. If the delay wins, the
                                // port is reopened so the pending read ends with the old stream.
                                if (completedTask == readTask)
                                {
                                    int bytesRead = await readTask;

                                    Array.Copy(temp, 0, buffer, count - bytesToRead, bytesRead);
                                    // Subtracting what was read is what ends the loop once the
                                    // last chunk arrives.
                                    bytesToRead -= bytesRead;
                                }
                                else
                                {
                                    // Timeout raggiunto, uscire dal ciclo di lettura
                                    port.Close();
                                    port.Open();
                                    // The method returns normally, so the caller receives whatever
                                    // arrived, followed by the bytes the buffer already held.
                                    return;
                                }
                            }
                            else
                            {
                                // In modes 0 and positive, each read is simply awaited without a
                                // per-read limit.
                                int bytesReadAsync = await port.BaseStream.ReadAsync(temp, 0, bytesToRead);
                                Array.Copy(temp, 0, buffer, count - bytesToRead, bytesReadAsync);
                                bytesToRead -= bytesReadAsync;
                            }
                        }
                        catch (TimeoutException tex)
                        {
                            Log.Wl("Timeout ReadAsync", tex, false, true);
                            // Returning here also leaves the buffer partly filled, with no
                            // exception for the caller.
                            return;
                        }
                        catch (IOException ioe)
                        {
                            Log.Wl("Errore ReadAsyncs: --> SerialPortService.cs", ioe, false, true);
                            // The flag tells a user cancel apart from a lost device. On cancel,
                            // the port closed through the token callback is reopened and both
                            // buffers cleared before the caller sees OperationCanceledException,
                            // so the port is ready for the next command.
                            if (cancelRequest)
                            {
                                if (port != null)
                                {
                                    port.Open();
                                    port.DiscardInBuffer();
                                    port.DiscardOutBuffer();
                                }
                                cancelRequest = false;
                                throw new OperationCanceledException(Testi.AcquisizioneAnnullata);
                            }
                            else
                            {
                                Log.Wl(" ** Errore ReadAsyncs: --> SerialPortService.cs", ioe, false, true);
                                // Without a cancel request, an IO error is logged and the read
                                // ends quietly.
                                return;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any other failure is logged, shown in a dialog, and also ends the
                            // read without rethrowing.
                            Log.Wl(" *** Errore ReadAsyncs: ---> SerialPortService.cs", ex, false, true);
                            MainViewModel.DialogBox($"ReadAsync - {ex.Message}", Testi.ErrorePortaSeriale, MessageBoxImage.Error);
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Allocates the result and fills it through ReadAsync(byte[], ...). The returned array is
        /// never null: on errors or timeouts it holds the bytes that arrived followed by zeros.
        /// Cancellation passes through to the caller, which SendReceiveSerialDataAsync relies on.
        /// </summary>
        public async Task<byte[]> ReadAsync(int count, int timeout = 0)
        {
            byte[] datos = new byte[count];
            try
            {
                await ReadAsync(datos, count, timeout);
            }
            catch (OperationCanceledException oce)
            {
                throw oce;
            }
            catch (Exception ex)
            {
                Log.Wl(" Errore ReadAsyncs: ---> SerialPortService.cs", ex, false, true);
                MainViewModel.log.Error(string.Format(Constants.CultureIT, "ReadAsync() - {0}", ex.Message));
                MainViewModel.DialogBox($"ReadAsync - {ex.Message}", Testi.ErrorePortaSeriale, MessageBoxImage.Error);
            }
            return datos;
        }

        /// <summary>
        /// Releases the port only. The runner loops keep using port, so Stop or InclStop belong
        /// before this call.
        /// </summary>
        public void Dispose()
        {
            if (port != null)
                port.Dispose();
        }

        /// <summary>
        /// The flag is set before the token is cancelled, so ReadAsync's IOException handler,
        /// reached after the stream closes, already sees it. Synchronous readers have no token and
        /// react to the flag alone.
        /// </summary>
        public void Cancel()
        {
            try
            {
                cancelRequest = true;
                if (tokenSource != null)
                    tokenSource.Cancel();
            }
            catch (ObjectDisposedException ode)
            {
                Log.Wl(" Errore Cancel(): ---> SerialPortService.cs", ode, false, true);
            }
        }

        /// <summary>
        /// Input is discarded first so that a reply read afterwards cannot start with stale bytes.
        /// The call does nothing when the port is closed or sendBytes is null, and it does not wait
        /// for any answer.
        /// </summary>
        public async Task WriteSerialDataAsync(byte[] sendBytes)
        {
            if (port != null && port.IsOpen && sendBytes != null)
            {
                try
                {
                    port.DiscardInBuffer();
                    await port.BaseStream.WriteAsync(sendBytes, 0, sendBytes.Length);
                }
                catch (Exception ex)
                {
                    Log.Wl("SerialPortService.WriteSerialDataAsync", ex, false, true);
                    MainViewModel.DialogBox($"WriteSerialDataAsync - {ex.Message}", Testi.ErrorePortaSeriale, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// This is the synchronous twin of WriteSerialDataAsync. SetSensorsDistance uses it for
        /// frames that get no acknowledgement read.
        /// </summary>
        public void WriteSerialData(byte[] sendBytes)
        {
            if (port != null && port.IsOpen && sendBytes != null)
            {
                try
                {
                    port.DiscardInBuffer();
                    port.Write(sendBytes, 0, sendBytes.Length);
                }
                catch (Exception ex)
                {
                    Log.Wl("SerialPortService.WriteSerialData", ex, false, true);
                    MainViewModel.DialogBox($"WriteSerialData - {ex.Message}", Testi.ErrorePortaSeriale, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Unlike ReadAsync(int, ...), this turns a cancellation into a logged null instead of an
        /// exception. A null result can mean either cancel or failure, while a timeout still yields
        /// an array.
        /// </summary>
        public async Task<byte[]> ReadSerialDataAsync(int answerLength, int timeout = 0)
        {
            try
            {
                byte[] bytesRead = new byte[answerLength];

                await ReadAsync(bytesRead, answerLength, timeout);
                return bytesRead;
            }
            catch (OperationCanceledException oce)
            {
                Log.Wl("SerialPortService.ReadSerialDataAsync", oce, false, true);
                return null;
            }
            catch (Exception ex)
            {
                Log.Wl("SerialPortService.ReadSerialDataAsync", ex, false, true);
                MainViewModel.DialogBox($"ReadSerialDataAsync - {ex.Message}", Testi.ErrorePortaSeriale, MessageBoxImage.Error);
                return null;
            }
        }

        /// <summary>
        /// Spins with Thread.Yield until at least answerLength bytes are buffered, then reads
        /// exactly that many. A timeout of 0 waits until the data arrives or a cancel is requested.
        /// It returns null when the port is closed or when nothing at all arrived.
        /// </summary>
        public byte[] ReadSerialData(int answerLength, int timeout = 0)
        {
            if (port != null && port.IsOpen)
            {
                try
                {
                    DateTime start = DateTime.UtcNow;
                    byte[] bytesRead;
                    while ((timeout == 0 || (DateTime.UtcNow - start).TotalMilliseconds < timeout) && !cancelRequest)
                    {
                        try
                        {
                            // Waiting until the full count is buffered means the single Read call
                            // can return all requested bytes at once.
                            if (port.BytesToRead >= answerLength)
                            {
                                bytesRead = new byte[answerLength];
                                if (port.Read(bytesRead, 0, answerLength) == answerLength)
                                    return bytesRead;
                            }

                            Thread.Yield();
                        }
                        catch (Exception ex)
                        {
                            Log.Wl("SerialPortService.ReadSerialData (1)", ex, false, true);
                            MainViewModel.DialogBox($"ReadSerialData - {ex.Message}", Testi.ErrorePortaSeriale, MessageBoxImage.Error);
                            return null;
                        }
                    }

                    if (cancelRequest)
                    {
                        // On cancel, pending input is dropped and the flag is cleared, so the next
                        // command starts clean.
                        port.DiscardInBuffer();
                        cancelRequest = false;
                        Log.Wl("SerialPortService.WriteSerialData Cancel Request", null, false, true);
                        throw new OperationCanceledException(Testi.AcquisizioneAnnullata);
                    }
                    else
                    {
                        // Once the time is up, a partial reply is returned as a shorter array. For
                        // example, with answerLength 11 and timeout 500, if only 7 bytes arrive
                        // the caller receives a 7-byte array after about 500 ms.
                        if (port.BytesToRead > 0)
                        {
                            bytesRead = new byte[port.BytesToRead];
                            if (port.Read(bytesRead, 0, port.BytesToRead) == port.BytesToRead)
                                return bytesRead;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Wl("SerialPortService.WriteSerialData (3)", ex, false, true);
                    MainViewModel.DialogBox($"ReadSerialData - {ex.Message}", Testi.ErrorePortaSeriale, MessageBoxImage.Error);
                }
            }
            return null;
        }

        /// <summary>
        /// Both buffers are cleared before writing so the reply cannot mix with earlier traffic.
        /// The read then goes through ReadAsync(int, ...). A cancellation propagates, and otherwise
        /// the result is non-null whenever the port was open and writeData was given. The default
        /// timeout 0 waits with no overall limit.
        /// </summary>
        public async Task<byte[]> SendReceiveSerialDataAsync(byte[] writeData, int answerLength, int timeout = 0)
        {
            try
            {
                if (port != null && port.IsOpen && writeData != null)
                {
                    port.DiscardInBuffer();
                    port.DiscardOutBuffer();

                    await WriteSerialDataAsync(writeData);
                    byte[] data = await ReadAsync(answerLength, timeout);
                    return data;
                }
            }
            catch (OperationCanceledException oce)
            {
                throw oce;
            }
            catch (Exception ex)
            {
                Log.Wl("SerialPortService.SendReceiveSerialDataAsync", ex, false, true);
                MainViewModel.DialogBox($"SendReceiveSerialDataAsync - {ex.Message}", Testi.ErrorePortaSeriale, MessageBoxImage.Error);
            }
            return null;
        }

        /// <summary>
        /// This is the synchronous exchange behind most commands. It clears both buffers, writes
        /// the frame and spins until answerLength bytes are buffered, the timeout passes or
        /// cancelRequest is set. With the default 6000 ms, a one-byte acknowledgement that never
        /// comes blocks the caller for 6 s and then yields null. A timeout of 0 waits with no
        /// limit.
        /// </summary>
        public byte[] SendReceiveSerialData(byte[] writeData, int answerLength, int timeout = 6000)
        {
            try
            {
                if (port != null && port.IsOpen && writeData != null)
                {
                    port.DiscardInBuffer();
                    port.DiscardOutBuffer();
                    port.Write(writeData, 0, writeData.Length);

                    Stopwatch stopwatch = Stopwatch.StartNew();
                    while ((timeout == 0 || stopwatch.ElapsedMilliseconds < timeout) && !cancelRequest)
                    {
                        try
                        {
                            if (port.BytesToRead >= answerLength)
                            {
                                byte[] bytesRead = new byte[answerLength];
                                if (port.Read(bytesRead, 0, answerLength) == answerLength)
                                {
                                    return bytesRead;
                                }
                            }

                            Thread.Yield();
                        }
                        catch (Exception ex)
                        {
                            MainViewModel.DialogBox($"SendReceiveSerialData - {ex.Message}", Testi.ErrorePortaSeriale, MessageBoxImage.Error);
                            Log.Wl("SerialPortService.SendReceiveSerialData", ex, false, true);
                            return null;
                        }
                    }

                    // On cancel the flag is reset, as in ReadSerialData, so later commands are
                    // not cancelled as well.
                    if (cancelRequest)
                    {
                        cancelRequest = false;
                        if (port.IsOpen)
                        {
                            port.DiscardInBuffer();
                        }

                        Log.Wl("SerialPortService.SendReceiveSerialData CancelRequest", null, false, true);
                        return null;
                    }
                    else
                    {
                        // After the time runs out, any partial reply is returned as a shorter
                        // array, as in ReadSerialData, so callers that index fixed positions can
                        // fail on it.
                        if (port.BytesToRead > 0)
                        {
                            var byteRead = new byte[port.BytesToRead];
                            if (port.Read(byteRead, 0, port.BytesToRead) == port.BytesToRead)
                            {
                                Log.Wl($"SerialPortService.SendReceiveSerialData Buffer {byteRead}", null, false, true);
                                return byteRead;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Wl("SerialPortService.SendReceiveSerialData", ex, false, true);
                // Errors from the write or the final read land here and are shown with MessageBox
                // directly, not through MainViewModel.DialogBox.
                MessageBox.Show("Communication error with the port. Try disconnecting and reconnecting the device", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return null;
        }

        /// <summary>
        /// Records whether the port was open, opens it if needed, then queries the upper board and
        /// the lower board. Fields whose board did not answer keep the DeviceConfiguration
        /// defaults, and any exception also returns the partly filled object.
        /// </summary>
        public DeviceConfiguration GetConfiguration()
        {
            DeviceConfiguration currentConfig = new DeviceConfiguration();
            bool portIsOpen = PortIsOpen;
            try
            {
                if (PortIsOpen == false)
                {
                    port.Open();
                }

                if (PortIsOpen)
                {
                    if (CheckSchedaUp())
                    {
                        currentConfig.UpHwVersion = ReadVerHardUp();
                        currentConfig.UpSwVersion = ReadVerSoftUp();
                    }
                    if (CheckSchedaDown())
                    {
                        currentConfig.DownHwVersion = ReadVerHardDown();
                        currentConfig.DownSwVersion = ReadVerSoftDown();

                        int[] inclinometerZeroArray = ReadInclinometerZero();
                        // ReadInclinometerZero returns null on a malformed reply or a zero third
                        // value, so the zero fields are set only from a complete, usable reading.
                        if (inclinometerZeroArray != null && inclinometerZeroArray.Length >= 3)
                        {
                            currentConfig.ZeroIX = inclinometerZeroArray[0];
                            currentConfig.ZeroIY = inclinometerZeroArray[1];
                            currentConfig.ZeroIZ = inclinometerZeroArray[2];
                        }
                    }

                    // The port is closed only if this method opened it, so a caller that had it
                    // open keeps it open.
                    if (!portIsOpen)
                    {
                        CloseSerialPort();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Wl("SerialPortService.GetConfiguration", ex, false, true);
            }
            return currentConfig;
        }


        /// <summary>
        /// The staged bytes set by SetAcquisitionSettings. They start at 0, and
        /// SendAcquisitionSettings sends them in the order they are declared here.
        /// </summary>
        private byte w11, w12, w2, w31, w32, w41, w42, w5, w6, w7, w81, w82;
        /// <summary>
        /// Only stores the values and does no I/O; SendAcquisitionSettings must follow for the
        /// device to receive them.
        /// </summary>
        public void SetAcquisitionSettings(byte a1, byte a2, byte SensTRIG, byte DelTRIG1, byte DelTRIG2, byte Samp1, byte Samp2, byte LoopTRIG, byte TypeTRIG, byte SelCHAN, byte ChSAMP1, byte ChSAMP2)
        {
            w11 = a1;
            w12 = a2;
            w2 = SensTRIG;
            w31 = DelTRIG1;
            w32 = DelTRIG2;
            w41 = Samp1;
            w42 = Samp2;
            w5 = LoopTRIG;    // Numero cicli
            w6 = TypeTRIG;    // Tipo trigger
            w7 = SelCHAN;     // Memorizzazione dei canali attivi
            w81 = ChSAMP1;
            w82 = ChSAMP2;    // Scelta del numero dei campioni per canale per Loop
        }
        /// <summary>
        /// Returns 0 when the device answers 'Y'. After 'N', it waits up to 500 ms for one more
        /// byte and returns that byte as a code, or 1 if none came. Any other answer or no answer
        /// gives -1. For example, the reply 'N' followed by 0x03 returns 3.
        /// </summary>
        public int SendAcquisitionSettings()
        {
            int res = -1;
            try
            {
                // The frame is 14 bytes: 'W', a zero byte, then the twelve staged settings.
                byte[] data = { bW, b0, w11, w12, w2, w31, w32, w41, w42, w5, w6, w7, w81, w82 };
                byte[] byteRead = SendReceiveSerialData(data, 1);
                if (byteRead != null)
                {
                    if (byteRead[0] == bY)
                    {
                        res = 0;
                    }
                    else if (byteRead[0] == bN)
                    {
                        byte[] byte1Read = ReadSerialData(1, 500);
                        res = byte1Read == null ? 1 : byte1Read[0];
                    }
                    else
                    {
                        res = -1;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Wl("SerialPortService.SendAcquisitionSettings", ex, false, true);
            }
            return res;
        }

        /// <summary>
        /// Sends the two gains and n, cast to a byte, so values above 255 wrap: n = 300 goes out as
        /// 44. The 6-byte reply holds '1', two bytes, '2', two bytes. Each pair becomes (BytesToInt
        /// - 512) / 4.0, so a pair worth 520 gives an error of 2.0. A shorter reply throws on
        /// indexing and returns false with both errors left at 0.
        /// </summary>
        public bool EvalErrorSensors(byte gain1, byte gain2, int n, out double error1, out double error2)
        {
            error1 = error2 = 0;
            bool res = false;
            try
            {
                byte[] data = { bT, bT, gain1, gain2, (byte)n };
                byte[] byteRead = SendReceiveSerialData(data, 6);
                if (byteRead != null && byteRead[0] == '1' && byteRead[3] == '2')
                {
                    error1 = (Utilities.BytesToInt(byteRead[1], byteRead[2]) - 512) / 4.0;
                    error2 = (Utilities.BytesToInt(byteRead[4], byteRead[5]) - 512) / 4.0;
                    res = true;
                }
            }
            catch (Exception ex)
            {
                Log.Wl("SerialPortService.EvalErrorSensors", ex, false, true);
            }

            return res;
        }

        /// <summary>
        /// Runs in three stages. First it repeats the 'T','A' request until the answer is not 'N'.
        /// Then it reads the four current trimmer values. Finally it calls
        /// BestValTrimmerAmplification until two results in a row agree, and stores the agreed
        /// value. Each stage gives up silently after 10 attempts, and nothing is saved in that
        /// case.
        /// </summary>
        public void PerformTaraturaTrimmer(byte g1, byte g2)
        {
            try
            {
                int Trimming_Atmp = b10;
                //---------------------------------- Calibration -------------------------------
                int k = 0;
                byte[] data = { bT, bA, b10, b20 };
                byte[] bytesRead = new byte[12];
                for (; k < Trimming_Atmp; k++)
                {
                    // Each attempt allows 500 ms for the single-byte answer; a null answer also
                    // counts as a failed attempt.
                    bytesRead = SendReceiveSerialData(data, 1, 500);
                    if (bytesRead != null && bytesRead[0] != bN)
                        break;
                }
                if (k >= Trimming_Atmp)
                    return;
                // The acknowledgement byte has already been consumed, so the 11 bytes that follow
                // carry four two-byte values at offsets 0, 3, 6 and 9. The bytes at 2, 5 and 8 are
                // skipped.
                bytesRead = ReadSerialData(11, 500);
                int trimF1 = Utilities.BytesToInt(bytesRead[0], bytesRead[1]);
                int trimF2 = Utilities.BytesToInt(bytesRead[3], bytesRead[4]);
                int trimA1 = Utilities.BytesToInt(bytesRead[6], bytesRead[7]);
                // b10 serves here simply as index 10.
                int oldTrimA2 = Utilities.BytesToInt(bytesRead[9], bytesRead[b10]);
                int tmpTrimA2 = 0;
                int j = 0;
                // The loop starts from the value the device reported. For example, with a reported
                // 300, a first result of 310 differs, so 310 becomes the reference. A second
                // result of 310 matches, the loop breaks with j = 1, and 310 is saved.
                for (; j < Trimming_Atmp; j++)
                {
                    tmpTrimA2 = BestValTrimmerAmplification(2, g1, g2);
                    if (tmpTrimA2 == oldTrimA2)
                        break;
                    oldTrimA2 = tmpTrimA2;
                }
                if (j >= Trimming_Atmp)
                    return;
                SaveTrimmerInMemory(trimF1, trimF2, trimA1, tmpTrimA2);
            }
            catch (Exception ex)
            {
                Log.Wl("SerialPortService.PerformTaraturaTrimmer", ex, false, true);
            }
        }

        /// <summary>
        /// Repeats the 'T','G' frame up to 20 times, allowing 500 ms each, until a reply starts
        /// with 'R', then converts both bytes of that reply with Utilities.BytesToInt. If all
        /// attempts fail, or a null reply throws on indexing, it returns 0.
        /// </summary>
        private int BestValTrimmerAmplification(byte codAmp, byte g1, byte g2)
        {
            int Trimming_Atmp = b20;
            int trimA = 0;

            int j = 0;
            byte[] data = { bT, bG, codAmp, g1, g2, 200, b20 };
            byte[] byteRead = new byte[3];
            try
            {
                while (j < Trimming_Atmp)
                {
                    byteRead = SendReceiveSerialData(data, 2, 500);
                    if (byteRead[0] == bR)
                        break;
                    j++;
                }
                if (j < Trimming_Atmp)
                    trimA = Utilities.BytesToInt(byteRead[0], byteRead[1]);
            }
            catch (Exception ex)
            {
                Log.Wl("SerialPortService.BestValTrimmerAmplification", ex, false, true);
            }
            return trimA;
        }

        /// <summary>
        /// BitConverter.GetBytes follows the machine's byte order, which is little-endian on x86
        /// and x64, so index 0 is the low byte. Only the two lowest bytes of each int are sent:
        /// 1000 (0x03E8) goes out as 0xE8, 0x03, and bits above 16 are dropped. It returns true
        /// only on a 'Y' acknowledgement.
        /// </summary>
        private bool SaveTrimmerInMemory(int trimF1, int trimF2, int trimA1, int trimA2)
        {
            try
            {
                byte[] trf1 = BitConverter.GetBytes(trimF1);
                byte[] trf2 = BitConverter.GetBytes(trimF2);
                byte[] tra1 = BitConverter.GetBytes(trimA1);
                byte[] tra2 = BitConverter.GetBytes(trimA2);

                byte[] data = { bW, bT, trf1[0], trf1[1], trf2[0], trf2[1], tra1[0], tra1[1], tra2[0], tra2[1] };
                byte[] byteRead = SendReceiveSerialData(data, 1);
                return byteRead != null && byteRead[0] == bY;
            }
            catch (Exception ex)
            {
                Log.Wl("SerialPortService.SaveTrimmerInMemory", ex, false, true);
                return false;
            }
        }

        /// <summary>
        /// Builds a multi-line report from Testi texts. It checks the upper board, requires both
        /// its versions to be above 0, tests the line resistance through IsSDConnected, and only
        /// then asks the lower board. If the lower board answers but reports a version of 0, no
        /// line is added for it. An exception returns whatever text was built so far.
        /// </summary>
        public string TestSDMT()
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                if (CheckSchedaUp())
                {
                    int verSw = ReadVerSoftUp();
                    int verHw = ReadVerHardUp();

                    if (verSw > 0 && verHw > 0)
                    {
                        sb.AppendLine(Testi.CentralinaOK);
                        sb.AppendLine(string.Empty);
                        if (IsSDConnected(verSw, verHw))
                        {
                            if (CheckSchedaDown())
                            {
                                int verSwx = ReadVerSoftDown();
                                int verHwx = ReadVerHardDown();

                                if (verSwx > 0 && verHwx > 0)
                                {
                                    sb.AppendLine(Testi.SondaSDMTOK);
                                }

                            }
                            else
                            {
                                sb.AppendLine(Testi.NoComunicazioneSondaSdmt);
                                sb.AppendLine(Testi.ResettareCentralinaSdmt);
                            }
                        }
                        else
                        {
                            sb.AppendLine(Testi.SondaSdmtNonCollegata);
                        }

                    }
                    else
                    {
                        sb.AppendLine(Testi.NoComunicazioneCentralinaSdmt);
                        sb.AppendLine(Testi.SettareInterruttoreSuSdmt);
                    }

                }
                else
                {
                    sb.AppendLine(Testi.NoComunicazioneCentralinaSdmt);
                }
            }
            catch (Exception ex)
            {
                Log.Wl("SerialPortService.TestSDMT", ex, false, true);
            }

            return sb.ToString();
        }

        /// <summary>
        /// The allowed line resistance depends on the software version: 0x50 from version 30
        /// upwards, 0x8 from 10 to 29, and 0x90 below 10. For example, with verSw 12 the limit is
        /// 8, so a reading of 5 counts as connected and 9 does not.
        /// </summary>
        public bool IsSDConnected(int verSw, int verHw)
        {
            try
            {
                int maxLineTest = 0;
                if (IsGen5(verSw))
                    maxLineTest = 0x50;
                else if (verSw >= 0xa)
                    maxLineTest = 0x8;
                else
                    maxLineTest = 0x90;


                bool resistançaValida = ReadResistanceLine() <= maxLineTest;
                return resistançaValida;
            }
            catch (Exception ex)
            {
                Log.Wl("SerialPortService.IsSDConnected", ex, false, true);
                return false;
            }

        }

        /// <summary>
        /// Version 30 and above counts as generation five; it decides the threshold in
        /// IsSDConnected.
        /// </summary>
        public bool IsGen5(int verSw)
        {
            return verSw >= 30;
        }

        /// <summary>
        /// Opens a separate SerialPort for every listed device at 115200 baud with RTS on,
        /// subscribes DataReceivedHandler and sends the 'T','U' probe. It does not wait for
        /// answers: they arrive later through the handler, which closes each probe port.
        /// </summary>
        internal void VerifyPort(List<SerialPortInfo> ports)
        {
            try
            {
                foreach (var port in ports)
                {
                    try
                    {
                        SerialPort sp = new SerialPort();
                        if (sp != null)
                        {
                            if (sp.IsOpen)
                            {
                                sp.DiscardInBuffer();
                                sp.DiscardOutBuffer();
                                CloseSerialPort();
                            }
                            sp.PortName = port.DeviceID;
                            sp.BaudRate = 115200;
                            sp.DataReceived += DataReceivedHandler;
                            sp.RtsEnable = true;
                            sp.Open();
                            sp.DiscardInBuffer();
                            sp.DiscardOutBuffer();
                            byte[] data = { bT, bU };
                            sp.Write(data, 0, 2);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Wl("SerialPortService.VerifyPort", ex, false, true);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Wl("SerialPortService.VerifyPort", ex, false, true);
            }
        }

        /// <summary>
        /// The handler is removed before reading so that each probe port handles only its first
        /// data event. The single byte is read with a 500 ms limit. SerialPort raises DataReceived
        /// on a secondary thread, so this runs off the UI thread.
        /// </summary>
        private void DataReceivedHandler(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                SerialPort sp = (SerialPort)sender;
                sp.DataReceived -= DataReceivedHandler;
                sp.ReadTimeout = 500;
                if (sp.IsOpen && sp.ReadByte() == bY)
                {
                    sp.DiscardInBuffer();
                    sp.DiscardOutBuffer();
                    sp.Close();
                    // The probe port itself is passed as sender, so the subscriber learns from its
                    // PortName which device answered 'Y'.
                    PortSelectedEventHadler(sp, EventArgs.Empty);
                }
            }
            catch (TimeoutException te)
            {
                Log.Wl($"Timeout nella lettura seriale", te, false, true);
            }
            catch (Exception ex)
            {
                Log.Wl("SerialPortService.DataReceivedHandler", ex, false, true);
            }
            finally
            {
                // A port that replies anything else, or too slowly, is freed as well.
                ((SerialPort)sender).Close();
            }
        }

        /// <summary>
        /// Runs on a WMI thread when a serial port appears. Instances without a DeviceId are
        /// ignored. Otherwise an "Open" PortStatusMessage is broadcast through the MvvmLight
        /// Messenger, and the page view model currently shown is asked, by its Name, to reload its
        /// serial list. Pages not named here get only the message.
        /// </summary>
        private void DeviceInsertedEvent(object sender, EventArrivedEventArgs e)
        {
            try
            {
                ManagementBaseObject init = (ManagementBaseObject)e.NewEvent["TargetInstance"];
                if (init.GetPropertyValue("DeviceId") == null)
                    return;

                PortStatusMessage portStatus = new PortStatusMessage()
                {
                    Content = "Open"
                };
                Messenger.Default.Send(portStatus);
                string id = init.GetPropertyValue("DeviceId").ToString();
                switch (MainViewModel.GetCurrentPageViewModel().Name)
                {
                    case "CalibrazioneDMT":
                        ((CalibrationViewModel)MainViewModel.GetCurrentPageViewModel()).LoadSerials();
                        break;
                    case "AcquisizioneDMT":
                        ((DmtAcquireViewModel)MainViewModel.GetCurrentPageViewModel()).LoadSerials();
                        break;
                    case "AcquisizioneVsPi":
                        ((VsPiAcquireViewModel2)MainViewModel.GetCurrentPageViewModel()).LoadSerials();
                        break;
                    case "AcquisizioneVs":
                        ((VsAcquireViewModel)MainViewModel.GetCurrentPageViewModel()).LoadSerials();
                        break;
                    case "AcquisizioneVp":
                        ((VpAcquireViewModel)MainViewModel.GetCurrentPageViewModel()).LoadSerials();
                        break;
                    case "AcquisizioneVpPi":
                        ((VpPiAcquireViewModel)MainViewModel.GetCurrentPageViewModel()).LoadSerials();
                        break;
                    case "Inclinazione":
                        ((InclinationViewModel)MainViewModel.GetCurrentPageViewModel()).LoadSerials();
                        break;
                    case "AcquisizioneLoadCycles":
                        ((LoadCyclesViewModel)MainViewModel.GetCurrentPageViewModel()).LoadSerials();
                        break;
                    case "AcquisizioneDiss":
                        ((DissipazioneViewModel)MainViewModel.GetCurrentPageViewModel()).LoadSerials();
                        break;

                }
            }
            catch (Exception ex)
            {
                Log.Wl("Errore in DeviceInsertedEvent:", ex, false, true);
            }
        }

        /// <summary>
        /// Runs when a serial port disappears. It broadcasts "Close" and replaces the shared port
        /// with a fresh, unopened SerialPort, so name and baud rate must be set again, as the
        /// comPort overloads, Start and InclStart do. It then makes the current page clean up and
        /// drop its SerialPort.
        /// </summary>
        private void DeviceRemovedEvent(object sender, EventArrivedEventArgs e)
        {
            try
            {
                ManagementBaseObject init = (ManagementBaseObject)e.NewEvent["TargetInstance"];
                PortStatusMessage portStatus = new PortStatusMessage()
                {
                    Content = "Close"
                };
                Messenger.Default.Send(portStatus);
                string id = init.GetPropertyValue("DeviceId").ToString();
                string s = MainViewModel.GetCurrentPageViewModel().Name;
                port = new SerialPort();
                switch (s)
                {
                    case "CalibrazioneDMT":
                        CalibrationViewModel cvm = (CalibrationViewModel)MainViewModel.GetCurrentPageViewModel();
                        cvm.Cleanup();
                        cvm.SerialPort = null;
                        break;
                    case "AcquisizioneDMT":
                        DmtAcquireViewModel avm = (DmtAcquireViewModel)MainViewModel.GetCurrentPageViewModel();
                        avm.Cleanup();
                        avm.SerialPort = null;
                        break;
                    case "AcquisizioneVs":
                        VsAcquireViewModel avm2 = (VsAcquireViewModel)MainViewModel.GetCurrentPageViewModel();
                        // The Vs and Vp pages take Cleanup(true), while the other pages use the
                        // parameterless form.
                        avm2.Cleanup(true);
                        avm2.SerialPort = null;
                        break;
                    case "AcquisizioneVsPi":
                        VsPiAcquireViewModel2 avm22 = (VsPiAcquireViewModel2)MainViewModel.GetCurrentPageViewModel();
                        avm22.Cleanup(true);
                        avm22.SerialPort = null;
                        break;
                    case "AcquisizioneVp":
                        VpAcquireViewModel avm3 = (VpAcquireViewModel)MainViewModel.GetCurrentPageViewModel();
                        avm3.Cleanup(true);
                        avm3.SerialPort = null;
                        break;
                    case "AcquisizioneVpPi":
                        VpPiAcquireViewModel avm4 = (VpPiAcquireViewModel)MainViewModel.GetCurrentPageViewModel();
                        avm4.Cleanup(true);
                        avm4.SerialPort = null;
                        break;
                    case "Inclinazione":
                        InclinationViewModel ivm = (InclinationViewModel)MainViewModel.GetCurrentPageViewModel();
                        ivm.Cleanup();
                        ivm.SerialPort = null;
                        break;
                    case "AcquisizioneLoadCycles":
                        LoadCyclesViewModel lcvm = (LoadCyclesViewModel)MainViewModel.GetCurrentPageViewModel();
                        lcvm.Cleanup();
                        lcvm.SerialPort = null;
                        break;
                    case "AcquisizioneDiss":
                        DissipazioneViewModel dvm = (DissipazioneViewModel)MainViewModel.GetCurrentPageViewModel();
                        dvm.Cleanup();
                        dvm.SerialPort = null;
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Wl("Errore in DeviceRemovedEvent:", ex, false, true);
            }
        }

        /// <summary>
        /// Sets up two WMI watchers that check every 2 seconds for Win32_SerialPort instances being
        /// created or deleted. The events arrive on WMI threads. Calling this more than once
        /// registers further watchers, and each event is then handled once per watcher.
        /// </summary>
        public void SerialPortWatcher()
        {
            try
            {
                WqlEventQuery queryConnect = new WqlEventQuery("SELECT * FROM __InstanceCreationEvent WITHIN 2 WHERE TargetInstance ISA 'Win32_SerialPort'");

                ManagementEventWatcher watcherConnect = new ManagementEventWatcher(queryConnect);
                watcherConnect.EventArrived += new EventArrivedEventHandler(DeviceInsertedEvent);
                watcherConnect.Start();

                WqlEventQuery queryRemove = new WqlEventQuery("SELECT * FROM __InstanceDeletionEvent WITHIN 2 WHERE TargetInstance ISA 'Win32_SerialPort'");

                ManagementEventWatcher watcherRemove = new ManagementEventWatcher(queryRemove);
                watcherRemove.EventArrived += new EventArrivedEventHandler(DeviceRemovedEvent);
                watcherRemove.Start();
            }
            catch (Exception ex)
            {
                Log.Wl("SerialPortWatcher", ex, false, true);
            }
        }

        /// <summary>
        /// Asks the upper board for a 'T','U' acknowledgement with the default 6000 ms wait; a
        /// missing or different answer gives false.
        /// </summary>
        public bool CheckSchedaUp()
        {
            try
            {
                byte[] data = { bT, bU };
                byte[] bytesRead = SendReceiveSerialData(data, 1);
                return bytesRead != null && bytesRead[0] == bY;
            }
            catch (Exception ex)
            {
                Log.Wl("SerialPortService.CheckSchedaUp ERRORE ---> ", ex, false, true);
                return false;
            }
        }

        /// <summary>
        /// This is the lower-board counterpart of CheckSchedaUp, using the frame 'T','D'.
        /// </summary>
        public bool CheckSchedaDown()
        {
            try
            {
                byte[] data = { bT, bD };
                byte[] bytesRead = SendReceiveSerialData(data, 1);
                return bytesRead != null && bytesRead[0] == bY;
            }
            catch (Exception ex)
            {
                Log.Wl("SerialPortService.CheckSchedaDown ERRORE ---> ", ex, false, true);
                return false;
            }
        }

        /// <summary>
        /// Probes a named port. It closes the shared port, sets 1000 ms read and write timeouts,
        /// renames it, opens it at 115200 baud, sends 'T','U' and looks at the buffer after a fixed
        /// 500 ms. A board that answers later than that is missed. On success the port stays open
        /// for the commands that follow; otherwise it is closed.
        /// </summary>
        public bool CheckSchedaUp(string comPort)
        {
            try
            {
                bool res = false;
                if (port != null)
                {
                    try
                    {
                        if (port.IsOpen)
                        {
                            port.DiscardInBuffer();
                            port.DiscardOutBuffer();
                            CloseSerialPort();
                        }

                        port.ReadTimeout = 1000;
                        port.WriteTimeout = 1000;
                        port.PortName = comPort;
                        port.BaudRate = 115200;

                        port.Open();
                        port.DiscardInBuffer();
                        port.DiscardOutBuffer();
                        byte[] data = { bT, bU };
                        try
                        {
                            port.Write(data, 0, 2);
                            Thread.Sleep(500);
                            if (port.BytesToRead > 0)
                            {
                                res = port.ReadByte() == bY;

                                if (res == true)
                                {
                                    return true;
                                }
                            }
                        }
                        catch (TimeoutException txe)
                        {
                            Log.Wl("------------------>Errore Time Out porta " + port.PortName, null, false, true);
                            Log.Wl("SerialPortService.CheckSchedaUp", txe, false, true);
                            return false;
                        }
                        CloseSerialPort(); // deve chiudere la porta alla fine chè non ha individuato SDMT

                    }
                    catch (Exception ex)
                    {
                        Log.Wl("SerialPortService.CheckSchedaUp ERRORE ---> ", ex, false, true);
                    }
                }
                return res;
            }
            catch (Exception ex)
            {
                Log.Wl("SerialPortService.CheckSchedaUp ERRORE ---> ", ex, false, true);
                return false;
            }
        }

        /// <summary>
        /// Sends 'R','H','U' and expects three bytes: the letter 'H' and the two bytes of the
        /// version. The result is 0 when the reply is missing or malformed, which TestSDMT treats
        /// as no communication.
        /// </summary>
        public int ReadVerHardUp()
        {
            int res = 0;
            try
            {
                byte[] data = {bR, bH, bU};
                byte[] bytesRead = SendReceiveSerialData(data, 3);
                if(bytesRead !=null)
                    if (bytesRead.Length >= 3 && bytesRead[0] == bH)
                    {
                        res = Utilities.BytesToInt(bytesRead[1], bytesRead[2]);
                    }

                return res;
            }
            catch (Exception ex)
            {
                Log.Wl("SerialPortService.ReadVerHardUp ERRORE ---> ", ex, false, true);
                return res;
            }
        }

        /// <summary>
        /// Sends 'R','V','U' and expects 'V' followed by one byte, so the version ranges from 0 to
        /// 255, with 0 also meaning no valid reply.
        /// </summary>
        public int ReadVerSoftUp()
        {
            int res = 0;
            try
            {
                byte[] data = {bR, bV, bU};
                byte[] bytesRead = SendReceiveSerialData(data, 2);
                if (bytesRead !=null)
                    if (bytesRead.Length >= 2 && bytesRead[0] == bV)
                        res = Convert.ToInt32(bytesRead[1]);
            }
            catch (Exception ex)
            {
                Log.Wl("SerialPortService.ReadVerSoftUp ERRORE ---> ", ex, false, true);
            }
            return res;
        }

        /// <summary>
        /// The third byte is 1 for on and 0 for off. The method returns true only on a 'Y'
        /// acknowledgement.
        /// </summary>
        public bool SetLeds(bool onOff)
        {
            bool res = false;
            try
            {
                Log.Wl("SetLeds --> Inizio test porta", null, false, true);
                byte[] data = onOff ? new byte[] { bT, bC, 1 } : new byte[] { bT, bC, 0 };
                byte[] byteRead = SendReceiveSerialData(data, 1);
                if (byteRead != null && byteRead[0] == bY)
                {
                    res = true;
                }
            }
            catch (Exception ex)
            {
                Log.Wl("SerialPortService.SetLeds ERRORE ---> ", ex, false, true);
            }
            return res;
        }

        /// <summary>
        /// Uses the same letter bV that the version reads use, but in the second position after
        /// 'T'. The third byte is 1 or 0.
        /// </summary>
        public bool SetBuzzer(bool onOff)
        {
            bool res = false;
            try
            {
                byte[] data = onOff ? new byte[] { bT, bV, 1 } : new byte[] { bT, bV, 0 };

                byte[] byteRead = SendReceiveSerialData(data, 1);
                if (byteRead != null && byteRead[0] == bY)
                {
                    res = true;
                }
            }
            catch (Exception ex)
            {
                Log.Wl("SerialPortService.SetBuzzer ERRORE ---> ", ex, false, true);
            }
            return res;
        }

        /// <summary>
        /// Returns true only for a 'Y' answer, so no reply and any other byte look the same to the
        /// caller.
        /// </summary>
        public bool ReadSwitchPosition()
        {
            bool res = false;
            try
            {
                byte[] data = { bR, bS };
                byte[] bytesRead = SendReceiveSerialData(data, 1);
                if (bytesRead != null)
                    if (bytesRead[0] == bY)
                        res = true;
            }
            catch (Exception ex)
            {
                Log.Wl("SerialPortService.ReadSwitchPosition ERRORE ---> ", ex, false, true);
            }
            return res;
        }

        /// <summary>
        /// Opens the named port at 115200 baud, asks as in ReadSwitchPosition() and closes it
        /// again. The port is left closed even if it was open before the call.
        /// </summary>
        public bool ReadSwitchPosition(string comPort)
        {
            bool res = false;
            try
            {
                if (port != null)
                {
                    try
                    {
                        if (port.IsOpen)
                        {
                            port.DiscardInBuffer();
                            port.DiscardOutBuffer();
                            CloseSerialPort();
                        }

                        port.PortName = comPort;
                        port.BaudRate = 115200;

                        port.Open();
                        port.DiscardInBuffer();
                        port.DiscardOutBuffer();
                        byte[] data = { bR, bS };
                        byte[] bytesRead = SendReceiveSerialData(data, 1);
                        if (bytesRead != null && bytesRead[0] == bY)
                        {
                            res = true;
                        }
                        CloseSerialPort();
                    }
                    catch (Exception ex)
                    {
                        Log.Wl("SerialPortService.ReadSwitchPosition ERRORE ---> ", ex, false, true);
                        MainViewModel.DialogBox($"ReadSwitchPosition - {ex.Message}", Testi.ErrorePortaSeriale, MessageBoxImage.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Wl("SerialPortService.ReadSwitchPosition ERRORE ---> ", ex, false, true);
            }
            return res;
        }

        /// <summary>
        /// The 2-byte reply has no header byte. It is passed whole to Utilities.BytesToInt, and 0
        /// is returned on a missing reply.
        /// </summary>
        public int ReadVoltageSupplied()
        {
            int res = 0;
            try
            {
                byte[] data = { bR, 0x4f, bV };
                byte[] byteRead = SendReceiveSerialData(data, 2);
                if (byteRead != null)
                    res = Utilities.BytesToInt(byteRead);
            }
            catch (Exception ex)
            {
                Log.Wl("SerialPortService.ReadVoltageSupplied ERRORE ---> ", ex, false, true);
            }
            return res;
        }

        /// <summary>
        /// The reply is a single raw byte, so the value ranges from 0 to 255, with 0 also returned
        /// when nothing came back.
        /// </summary>
        public int ReadCurrentSupplied()
        {
            int res = 0;
            try
            {
                byte[] data = { bR, bI };
                byte[] byteRead = SendReceiveSerialData(data, 1);
                if (byteRead != null)
                    res = Convert.ToInt32(byteRead[0]);
            }
            catch (Exception ex)
            {
                Log.Wl("SerialPortService.ReadCurrentSupplied ERRORE ---> ", ex, false, true);
            }
            return res;
        }

        /// <summary>
        /// The frame is 'T','B', and the single reply byte is returned as is, or 0 without a reply.
        /// </summary>
        public int ReadVoltageReceived()
        {
            int res = 0;
            try
            {
                byte[] data = { bT, bB };
                byte[] byteRead = SendReceiveSerialData(data, 1);
                if (byteRead != null)
                    res = Convert.ToInt32(byteRead[0]);
            }
            catch (Exception ex)
            {
                Log.Wl("SerialPortService.ReadVoltageReceived ERRORE ---> ", ex, false, true);
            }
            return res;
        }

        /// <summary>
        /// Sends 'R','E','S',3 and waits the default 6000 ms. A missing reply fails on indexing and
        /// ends in the catch, so the result is false.
        /// </summary>
        public bool ResetSdmtProbe()
        {
            bool res = false;
            try
            {
                byte[] data = { bR, bE, bS, 0x3 };
                byte[] bytesRead = SendReceiveSerialData(data, 1);
                if (bytesRead[0] == bY)
                {
                    res = true;
                }
            }
            catch (Exception ex)
            {
                Log.Wl("SerialPortService.ResetSdmtProbe ERRORE ---> ", ex, false, true);
            }
            return res;
        }

        /// <summary>
        /// The single reply byte drives IsSDConnected, where it is compared with a
        /// version-dependent limit.
        /// </summary>
        public int ReadResistanceLine()
        {
            int res = 0;
            try
            {
                byte[] data = { bT, bL };
                byte[] byteRead = SendReceiveSerialData(data, 1);
                if (byteRead != null)
                    res = Convert.ToInt32(byteRead[0]);
            }
            catch (Exception ex)
            {
                Log.Wl("SerialPortService.ReadResistanceLine ERRORE ---> ", ex, false, true);
            }
            return res;
        }

        /// <summary>
        /// Sends the same frame as ResetSdmtProbe, but through the async path with timeout 0, so it
        /// waits until a reply arrives or Cancel is called. Either a cancellation or an empty,
        /// zero-filled reply gives false.
        /// </summary>
        public async Task<bool> ResetSchedaDown()
        {
            try
            {
                byte[] data = { bR, bE, bS, 3 };
                byte[] bytesRead = await SendReceiveSerialDataAsync(data, 1);
                return bytesRead != null && bytesRead[0] == bY;
            }
            catch (Exception ex)
            {
                Log.Wl("SerialPortService.ResetSchedaDown ERRORE ---> ", ex, false, true);
                return false;
            }
        }

        /// <summary>
        /// Sends 'R','H','D'; the reply layout and the 0 fallback are the same as in ReadVerHardUp.
        /// </summary>
        public int ReadVerHardDown()
        {

            int res = 0;
            try
            {
                byte[] data = { bR, bH, bD };
                byte[] bytesRead = SendReceiveSerialData(data, 3);
                if (bytesRead != null)
                    if (bytesRead.Length >= 3 && bytesRead[0] == bH)
                    {
                        res = Utilities.BytesToInt(bytesRead[1], bytesRead[2]);
                    }

            }
            catch (Exception ex)
            {
                Log.Wl("SerialPortService.ReadVerHardDown ERRORE ---> ", ex, false, true);
            }
            return res;
        }

        /// <summary>
        /// Sends 'R','V','D' and expects 'V' plus one version byte, as in ReadVerSoftUp.
        /// </summary>
        public int ReadVerSoftDown()
        {
            int res = 0;
            try
            {
                byte[] data = { bR, bV, bD };
                byte[] bytesRead = SendReceiveSerialData(data, 2);
                if (bytesRead != null)
                    if (bytesRead.Length >= 2 && bytesRead[0] == bV)
                        res = Convert.ToInt32(bytesRead[1]);
            }
            catch (Exception ex)
            {
                Log.Wl("SerialPortService.ReadVerSoftDown ERRORE ---> ", ex, false, true);
            }
            return res;
        }

        /// <summary>
        /// Reads two one-byte registers and joins them. For "S" these are registers 11 and 12, and
        /// for any other value, null included, registers 13 and 14. Each reply must start with 'M'.
        /// The combined value is divided by 1000, so a combined 1500 gives 1.5. A missing reply
        /// throws on indexing and returns null.
        /// </summary>
        internal double? ReadSensorsDistance(string strWave)
        {
            try
            {
                byte[] data;
                if (strWave == "S")
                {
                    data = new byte[] { bM, bR, 11 };
                }
                else
                {
                    data = new byte[] { bM, bR, 13 };
                }

                byte low;
                byte[] bytesRead = SendReceiveSerialData(data, 2);
                if (bytesRead[0] == bM)
                {
                    low = bytesRead[1];
                }
                else
                {
                    return null;
                }

                if (strWave == "S")
                {
                    data = new byte[] { bM, bR, 12 };
                }
                else
                {
                    data = new byte[] { bM, bR, 14 };
                }

                byte up;
                bytesRead = SendReceiveSerialData(data, 2);
                if (bytesRead[0] == bM)
                {
                    up = bytesRead[1];
                }
                else
                {
                    return null;
                }

                return Utilities.BytesToInt(low, up) / (float)1000;
            }
            catch (Exception ex)
            {
                Log.Wl("SerialPortService.ReadSensorsDistance ERRORE ---> ", ex, false, true);
                return null;
            }
        }

        /// <summary>
        /// This is the inverse of ReadSensorsDistance. The distance is multiplied by 1000, so 1.5
        /// becomes 1500, and the first two bytes from Utilities.DoubleToBytes go to registers 11
        /// and 12, or 13 and 14 when strWave is not "S". Both frames are written without reading
        /// any acknowledgement.
        /// </summary>
        internal void SetSensorsDistance(string strWave, double? newDistance)
        {
            try
            {
                byte[] dataNumberArray = Utilities.DoubleToBytes(newDistance * 1000);
                byte low = dataNumberArray[0];
                byte up = dataNumberArray[1];

                byte param = (byte)(strWave.Equals("S") ? 11 : 13);
                byte[] data = { bM, bW, param, low };
                WriteSerialData(data);

                param = (byte)(strWave.Equals("S") ? 12 : 14);
                data = new byte[] { bM, bW, param, up };
                WriteSerialData(data);
            }
            catch (Exception ex)
            {
                Log.Wl("SerialPortService.SetSensorsDistance ERRORE ---> ", ex, false, true);
            }
        }

        /// <summary>
        /// Reads register 10. It returns "tryunplug" when nothing answers, one of four codes for
        /// the values 1 to 4, and an empty string for other values or a reply not led by 'M'.
        /// </summary>
        public string ReadSdmtProbeSensors()
        {
            try
            {
                string res = string.Empty;
                byte[] data = { bM, bR, 10 };
                byte[] byteRead = SendReceiveSerialData(data, 2);
                if (byteRead == null)
                    return "tryunplug";
                if (byteRead[0] == bM)
                {
                    switch (Convert.ToInt32(byteRead[1]))
                    {
                        case 1:
                            res = "N";
                            break;
                        case 2:
                            res = "S";
                            break;
                        case 3:
                            res = "SP";
                            break;
                        case 4:
                            res = "P";
                            break;
                        default:
                            break;
                    }
                }
                return res;
            }
            catch (Exception ex)
            {
                Log.Wl("SerialPortService.ReadSdmtProbeSensors ERRORE ---> ", ex, false, true);
                return string.Empty;
            }
        }

        /// <summary>
        /// Both n and m are cast to byte. The 12-byte reply carries the markers '1' to '4' at
        /// offsets 0, 3, 6 and 9, each followed by a signed two-byte value. A missing or short
        /// reply throws on indexing and yields null.
        /// </summary>
        public int[] TaraturaTrimmerTA(int n, int m)
        {
            try
            {
                byte[] data = { bT, bA, (byte)n, (byte)m };
                byte[] bytesRead = SendReceiveSerialData(data, 12);
                if (bytesRead[0] != '1' || bytesRead[3] != '2' || bytesRead[6] != '3' || bytesRead[9] != '4')
                    return null;
                return new int[]
                        {
                        Utilities.BytesToIntSigned(bytesRead[1], bytesRead[2]),
                        Utilities.BytesToIntSigned(bytesRead[4], bytesRead[5]),
                        Utilities.BytesToIntSigned(bytesRead[7], bytesRead[8]),
                        Utilities.BytesToIntSigned(bytesRead[10], bytesRead[11])
                        };
            }
            catch (Exception ex)
            {
                Log.Wl("SerialPortService.TaraturaTrimmerTA ERRORE ---> ", ex, false, true);
                return null;
            }
        }

        /// <summary>
        /// Sends 'I','R','S' and expects 9 bytes, with 'X', 'Y' and 'Z' each followed by a signed
        /// two-byte value. The same decoding is repeated in the InclStart loop, so a change to the
        /// reply layout has to be made in both places.
        /// </summary>
        public int[] ReadInclinometers()
        {
            try
            {
                byte[] data = { bI, bR, bS };
                byte[] bytesRead = SendReceiveSerialData(data, 9);
                if (bytesRead == null || bytesRead[0] != bX || bytesRead[3] != bY || bytesRead[6] != bZ)
                    return null;

                int[] values = new int[3];
                values[0] = Utilities.BytesToIntSigned(bytesRead[1], bytesRead[2]);
                values[1] = Utilities.BytesToIntSigned(bytesRead[4], bytesRead[5]);
                values[2] = Utilities.BytesToIntSigned(bytesRead[7], bytesRead[8]);

                if (values[2] == 0)
                    return null;  // Gravity fuori range

                return values;
            }
            catch (Exception ex)
            {
                Log.Wl("SerialPortService.ReadInclinometers ERRORE ---> ", ex, false, true);
                return null;
            }
        }

        /// <summary>
        /// Sends 'I','R','Z' and uses the same 9-byte layout as ReadInclinometers; GetConfiguration
        /// uses it to fill the zero fields.
        /// </summary>
        public int[] ReadInclinometerZero()
        {
            try
            {
                byte[] data = { bI, bR, bZ };
                byte[] bytesRead = SendReceiveSerialData(data, 9);
                if (bytesRead[0] != bX || bytesRead[3] != bY || bytesRead[6] != bZ)
                    return null;

                int[] values = new int[3];
                values[0] = Utilities.BytesToIntSigned(bytesRead[1], bytesRead[2]);
                values[1] = Utilities.BytesToIntSigned(bytesRead[4], bytesRead[5]);
                values[2] = Utilities.BytesToIntSigned(bytesRead[7], bytesRead[8]);
                if (values[2] == 0)
                {
                    return null;  // Gravity fuori range
                }

                return values;
            }
            catch (Exception ex)
            {
                Log.Wl("SerialPortService.ReadInclinometerZero ERRORE ---> ", ex, false, true);
                return null;
            }
        }

        /// <summary>
        /// Sends 'I','W','Z',255. When the answer is not 'Y', both buffers are cleared so that
        /// leftover bytes cannot shift the next reply. A missing reply ends in the catch and
        /// returns false.
        /// </summary>
        public bool SetInclinometerZero()
        {
            try
            {
                bool res = false;
                byte[] data = { bI, bW, bZ, 255 };
                byte[] bytesRead = SendReceiveSerialData(data, 1);
                if (bytesRead[0] != bY)
                {
                    port.DiscardInBuffer();
                    port.DiscardOutBuffer();
                    return res;
                }
                else
                    res = true;
                return res;
            }
            catch (Exception ex)
            {
                Log.Wl("SerialPortService.SetInclinometerZero ERRORE ---> ", ex, false, true);
                return false;
            }
        }

        /// <summary>
        /// Sends 'P' with 1 or 0. The frame { bP, 1 } is the same one Start uses as its handshake
        /// before sampling.
        /// </summary>
        public bool PowerPressureTransducer(bool blnOffOn)
        {
            try
            {
                bool res = false;
                byte comm = blnOffOn ? (byte)1 : (byte)0;
                byte[] data = { bP, comm };
                byte[] bytesRead = SendReceiveSerialData(data, 1);
                if (bytesRead[0] == bY)
                    res = true;
                return res;
            }
            catch (Exception ex)
            {
                Log.Wl("SerialPortService.PowerPressureTransducer ERRORE ---> ", ex, false, true);
                return false;
            }
        }

        /// <summary>
        /// Opens the named port at 115200 baud, sends the command through
        /// PowerPressureTransducer(bool) and closes the port. Errors are logged, written to
        /// MainViewModel.log and shown in a dialog.
        /// </summary>
        public bool PowerPressureTransducer(string comPort, bool blnOffOn)
        {
            bool res = false;
            try
            {
                if (port != null)
                {
                    try
                    {
                        if (port.IsOpen)
                        {
                            port.DiscardInBuffer();
                            port.DiscardOutBuffer();
                            CloseSerialPort();
                        }

                        port.PortName = comPort;
                        port.BaudRate = 115200;

                        port.Open();
                        port.DiscardInBuffer();
                        port.DiscardOutBuffer();
                        res = PowerPressureTransducer(blnOffOn);
                        CloseSerialPort(); // chiude la porta dopo la rilevazione
                    }
                    catch (Exception ex)
                    {
                        Log.Wl(string.Format("PowerPressureTransducer({0}, {1}) - {2}", ex.Message, comPort, blnOffOn), ex, false, true);
                        MainViewModel.log.Error(string.Format(Constants.CultureIT,"PowerPressureTransducer({1}, {2}) - {0}", ex.Message, comPort, blnOffOn));
                        MainViewModel.DialogBox($"PowerPressureTransducer - {ex.Message}", Testi.ErrorePortaSeriale, MessageBoxImage.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Wl("SerialPortService.PowerPressureTransducer ERRORE ---> ", ex, false, true);
            }
            return res;
        }

        /// <summary>
        /// Tries up to five times to open the port and get 'Y' to the { 'P', 1 } request, closing
        /// the port after each exception. With the port open, it repeats the handshake, sends {
        /// 'B', 20 } and hands the read loop to threadRunner. That loop turns every two buffered
        /// bytes into a DmtSample.
        /// </summary>
        public void Start(string comPort)
        {
            try
            {
                // Cinque tentativi di apertura della porta
                for (int counter = 5; counter > 0; counter--)
                {
                    if (port != null)
                    {
                        try
                        {
                            if (!port.IsOpen)
                            {
                                port.PortName = comPort;
                                port.BaudRate = 115200;
                                // SerialPort's default ReadTimeout is infinite. Replacing only
                                // that default keeps the ReadByte calls below from blocking
                                // forever while leaving a timeout set earlier untouched.
                                if (port.ReadTimeout == SerialPort.InfiniteTimeout)
                                    port.ReadTimeout = 1000;
                                port.Open();
                            }
                            port.DiscardInBuffer();
                            port.DiscardOutBuffer();

                            byte[] dati = { bP, 1 }; // richiesta di avviare il campionamento
                            port.Write(dati, 0, 2);

                            // A reply other than 'Y' does not throw, so the loop sends the request
                            // again with the port still open.
                            if (port.ReadByte() == bY)
                                break;
                        }
                        catch (Exception ex)
                        {
                            Log.Wl("Errore partenza servizio", ex, false, true);
                            MainViewModel.DialogBox($"Start Init({comPort}) - {ex.Message}", Testi.ErrorePortaSeriale, MessageBoxImage.Error);
                            CloseSerialPort(); // tieni conto dell'apertura/chiusura
                        }
                    }
                }

                // Se la porta è STATA APERTA altrimenti neanche la prova
                if (port != null && port.IsOpen)
                {
                    port.DiscardInBuffer();
                    port.DiscardOutBuffer();

                    byte[] dati = { bP, 1 }; // richiesta di avviare il campionamento
                    port.Write(dati, 0, 2);

                    // The handshake is sent once more here. A board that stopped answering makes
                    // ReadByte throw after ReadTimeout, and the outer catch logs the error.
                    int b = port.ReadByte(); // legge la risposta della porta
                    if (b == bY)
                    {
                        dati = new byte[] { bB, b20 }; // richiesta di acquisizione
                        port.Write(dati, 0, 2);

                        // threadRunner is null on an instance built with incl true; the outer
                        // catch then logs the failure and no loop starts.
                        threadRunner.Start(() =>
                        {
                            while (threadRunner.ThreadIsRunning)
                            {
                                try
                                {
                                    if (first)
                                    {
                                        first = false;
                                    }

                                    if (port.BytesToRead >= 2)
                                    {
                                        byte[] bytesRead = new byte[2];
                                        int n = port.Read(bytesRead, 0, 2);
                                        // This placeholder is raised when Read returns fewer than
                                        // two bytes, so subscribers also receive samples marked
                                        // with -1.
                                        DmtSample sample = new DmtSample(0, 0, -1, false);
                                        if (n == 2)
                                        {
                                            // For a non-negative BytesToInt result, the third
                                            // argument has its lowest bit cleared by halving and
                                            // doubling: 565 becomes 282, then 564. The flag is the
                                            // lowest bit of the second byte.
                                            sample = new DmtSample(bytesRead[0], bytesRead[1], (int)(Utilities.BytesToInt(bytesRead[1], bytesRead[0]) / 2.0) * 2, ((int)bytesRead[1] % 2 == 1));
                                        }

                                        SampleArrived(sample);
                                    }
                                    Thread.Yield();
                                }
                                catch (Exception ex)
                                {
                                    first = true;
                                    Log.Wl("ERROR Start() ------>porta: " + comPort, ex, false, true);
                                    // After an error the loop stops its own runner and closes the
                                    // port, so sampling does not resume until Start is called
                                    // again.
                                    threadRunner.Stop();
                                    CloseSerialPort();
                                }
                            }
                        });
                    }
                    else
                    {
                        Log.Wl($"Invalid PowerPressure {b}", null, false, true);
                        MainViewModel.DialogBox($"Invalid PowerPressure {b}", Testi.ErrorePortaSeriale, MessageBoxImage.Error);
                    }
                }
                else
                {
                    Log.Wl($"Unable to open port {comPort}", null, false, true);
                    MainViewModel.DialogBox($"Unable to open port {comPort}", Testi.ErrorePortaSeriale, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                Log.Wl("SerialPortService.Start ERRORE ---> ", ex, false, true);
            }
        }

        /// <summary>
        /// The runner is stopped before the port is touched, so the loop no longer reads. Then a
        /// single 0x1b byte is written and the buffers are cleared before closing. All of this,
        /// including stopping the runner, happens only while the port is open.
        /// </summary>
        public void Stop()
        {
            try
            {
                if (port.IsOpen)
                {
                    try
                    {
                        if (threadRunner != null && threadRunner.ThreadIsRunning)
                        {
                            threadRunner.Stop();
                        }

                        byte[] dati = { 0x1b };
                        port.Write(dati, 0, 1);

                        port.DiscardInBuffer();
                        port.DiscardOutBuffer();
                        CloseSerialPort();
                    }
                    catch (Exception ex)
                    {
                        Log.Wl(string.Format("Stop() - {0}\n", ex.Message), ex, false, true);
                        MainViewModel.DialogBox($"Stop - {ex.Message}", Testi.ErrorePortaSeriale, MessageBoxImage.Error);
                        CloseSerialPort();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Wl("SerialPortService.Stop ERRORE ---> ", ex, false, true);
            }
        }

        public void InclStart(string comPort)
        {
            try
            {
                // A flag left over from an earlier stop is cleared here, otherwise the new loop
                // would stop on its first pass.
                cancelRequest = false;
                // Up to five attempts. Once the port opens, the next attempt finds it open and
                // breaks out. Each failure is shown in a dialog and the port closed before the
                // next try.
                for (int counter = 5; counter > 0; counter--)
                {
                    if (port != null)
                    {
                        try
                        {
                            Log.Wl("InclStart", null, false, true);
                            if (port.IsOpen)
                                break;

                            port.PortName = comPort;
                            port.BaudRate = 115200;
                            port.Open();

                            port.DiscardInBuffer();
                            port.DiscardOutBuffer();
                        }
                        catch (Exception ex)
                        {
                            Log.Wl(string.Format(Constants.CultureIT, "InclStart Init() - {0}\n", ex.Message), ex, false, true);
                            MainViewModel.DialogBox($"InclStart Init - {ex.Message}", Testi.ErrorePortaSeriale, MessageBoxImage.Error);
                            CloseSerialPort();
                        }
                    }
                }

                if (port != null && port.IsOpen)
                {
                    port.DiscardInBuffer();
                    port.DiscardOutBuffer();

                    inclThreadRunner.Start(() =>
                    {
                        while (inclThreadRunner.ThreadIsRunning)
                        {
                            try
                            {
                                // If the flag is set while SendReceiveSerialData is waiting, that
                                // method clears it and returns null, so this check only catches a
                                // flag set between exchanges. InclStop therefore also stops
                                // inclThreadRunner itself.
                                if (cancelRequest)
                                {
                                    inclThreadRunner.Stop();
                                    CloseSerialPort();
                                    break;
                                }

                                byte[] data = { bI, bR, bS };
                                // Each pass waits up to the default 6000 ms for the 9-byte reply.
                                // A null or malformed reply just starts the next pass.
                                byte[] bytesRead = SendReceiveSerialData(data, 9);
                                if (bytesRead != null && bytesRead[0] == bX && bytesRead[3] == bY && bytesRead[6] == bZ)
                                {
                                    int[] values = new int[3];
                                    values[0] = Utilities.BytesToIntSigned(bytesRead[1], bytesRead[2]);
                                    values[1] = Utilities.BytesToIntSigned(bytesRead[4], bytesRead[5]);
                                    values[2] = Utilities.BytesToIntSigned(bytesRead[7], bytesRead[8]);
                                    if (values[2] != 0)
                                    {
                                        InclArrived(values);
                                    }
                                }
                                Thread.Yield();
                            }
                            catch (IOException ex)
                            {
                                Trace.TraceError("Start - {0}", ex.Message);
                                Log.Wl("Start - ex.Message\n", ex, false, true);
                                MainViewModel.DialogBox($"Start - {ex.Message}", Testi.ErrorePortaSeriale, MessageBoxImage.Error);
                                if (inclThreadRunner != null)
                                {
                                    inclThreadRunner.Stop();
                                }
                                CloseSerialPort();
                            }
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                Log.Wl("SerialPortService.InclStart ERRORE ---> ", ex, false, true);
            }
        }

        /// <summary>
        /// Raises the flag and waits 100 ms so that the loop can see it between exchanges. It then
        /// clears the buffers, closes the port, stops the runner and clears the flag again, so a
        /// later InclStart or command is not cancelled. Nothing happens when the port is already
        /// closed.
        /// </summary>
        public void InclStop()
        {
            try
            {
                if (port.IsOpen)
                {
                    try
                    {
                        Log.Wl("InclStop", null, false, true);
                        cancelRequest = true;
                        Thread.Sleep(100);
                        port.DiscardInBuffer();
                        port.DiscardOutBuffer();
                        CloseSerialPort();
                        if (inclThreadRunner.ThreadIsRunning)
                        {
                            inclThreadRunner.Stop();
                        }
                        cancelRequest = false;
                    }
                    catch (Exception ex)
                    {
                        Log.Wl(string.Format(Constants.CultureIT, "InclStop() - {0}\n", ex.Message), ex, false, true);
                        MainViewModel.DialogBox($"InclStop - {ex.Message}", Testi.ErrorePortaSeriale, MessageBoxImage.Error);
                        CloseSerialPort();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Wl("SerialPortService.InclStop ERRORE ---> ", ex, false, true);
            }
        }
    }
}
