/*
 * Runs a step-by-step hardware check over a serial port on a BackgroundWorker and builds a
 * readable text report of it in TestResult. LoadSerials fills SerialPorts and makes the first port
 * that answers CheckSchedaUp the DefaultSerialPort. Diagnostica appends a header and starts the
 * worker with a port name. The worker opens its own SerialPortService, reports each step as a
 * label followed by a value, logs the same text and closes the port however the run ends. The
 * progress handler joins those messages into lines of TestResult, which ClearDiagnostica empties.
 */
using GalaSoft.MvvmLight.CommandWpf;
using Sdmt.Classes;
using Sdmt.Properties;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;

namespace Sdmt.ViewModel
{
    public sealed class DiagnosticaViewModel : MyViewModelBase, IDisposable
    {
        #region Constants

        /// <summary>
        /// Passed as the class tag in every Log.WriteLog call here.
        /// </summary>
        private static string ClassName = "DiagnosticaViewModel";

        #endregion

        #region Command Yields
        private RelayCommand loadedCommand;

        /// <summary>
        /// Gets the LoadedCommand.
        /// </summary>
        public RelayCommand LoadedCommand
        {
            // The command is created on first access and then reused, so bindings always get the
            // same instance. Running it rebuilds the port list.
            get
            {
                return this.loadedCommand
                    ?? (this.loadedCommand = new RelayCommand(
                    () =>
                    {
                        LoadSerials();
                    }));
            }
        }

        private RelayCommand clearDiagnosticaCommand;

        /// <summary>
        /// Gets the ClearDiagnosticaCommand.
        /// </summary>
        public RelayCommand ClearDiagnosticaCommand
        {
            get
            {
                // Created lazily like LoadedCommand. Running it only empties the report text and
                // does not stop a run in progress.
                return this.clearDiagnosticaCommand
                    ?? (this.clearDiagnosticaCommand = new RelayCommand(
                    () =>
                    {
                        ClearDiagnostica();
                    }));
            }
        }
        #endregion

        #region local variables
        private SerialPortInfo defaultSerialPort;
        private ObservableCollection<SerialPortInfo> serialPorts;
        #endregion

        #region View item bindings
        /// <summary>
        /// Gets or sets the defaultSerialPort.
        /// </summary>
        public SerialPortInfo DefaultSerialPort
        {
            get
            {
                return defaultSerialPort;
            }
            set
            {
                if (this.defaultSerialPort != value)
                {
                    this.defaultSerialPort = value;
                    this.RaisePropertyChanged("DefaultSerialPort");
                }
            }
        }
        /// <summary>
        /// Gets or sets the serialPorts.
        /// </summary>
        public ObservableCollection<SerialPortInfo> SerialPorts
        {
            // The collection is created on first read and never replaced, so bindings keep the
            // same collection while LoadSerials changes its contents.
            get { return serialPorts ?? (serialPorts = new ObservableCollection<SerialPortInfo>()); }
        }

        private string testResult;
        /// <summary>
        /// Gets or sets the Test Result.
        /// </summary>
        public string TestResult
        {
            get
            {
                return testResult;
            }
            set
            {
                if (testResult != value)
                {
                    testResult = value;
                    RaisePropertyChanged("TestResult");
                }
            }
        }
        #endregion

        #region DIAGNOSTICA
        /// <summary>
        /// BackgroundWorker to show the progress on the viewmodel
        /// </summary>
        private BackgroundWorker bgWorker = new BackgroundWorker();

        /// <summary>
        /// Handlers are attached once per instance. WorkerReportsProgress must be true, otherwise
        /// every ReportProgress call in the work method throws InvalidOperationException. No
        /// completion handler is attached, so the end of a run shows only through its final report
        /// lines.
        /// </summary>
        public DiagnosticaViewModel()
        {
            bgWorker.DoWork += new DoWorkEventHandler(bgWorker_DoWork);
            bgWorker.ProgressChanged += new ProgressChangedEventHandler(bgWorker_ProgressChanged);
            bgWorker.WorkerReportsProgress = true;
        }

        /// <summary>
        /// BackgroundWorker progress changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bgWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Runs on the context captured when RunWorkerAsync was called, normally the UI thread,
            // so TestResult can be changed here. Progress 0 starts a new line and any other value
            // continues the current one. For example, (0, label) followed by (1, value) adds one
            // new line that reads the label and then the value. Exceptions while appending are
            // swallowed.
            try
            {
                string message = (string)e.UserState;
                if (e.ProgressPercentage == 0)
                    TestResult += Environment.NewLine + message;
                else
                    TestResult += message;
            }
            catch (Exception ex)
            {
                ex.Message.ToString();
            }
        }

        /// <summary>
        /// BackgroundWorker operations
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The argument is the port name that Diagnostica passed to RunWorkerAsync.
            string serialPort = (string)e.Argument;

            // Each run gets its own service. The using block disposes it after the finally below
            // has closed the port.
            using (SerialPortService _serialPortService = new SerialPortService(new ThreadRunner(), false))
            {
                try
                {
                    // Each step opens a line with progress 0 and finishes it with progress 1 once
                    // it has a result. The log gets the same text, and the sleeps pace the output.
                    bgWorker.ReportProgress(0, $"{Testi.PortNumber} = {serialPort}");
                    Thread.Sleep(500);
                    Log.Wl($"{Testi.PortNumber} = {serialPort}", null, false, false);
                    bgWorker.ReportProgress(0, Testi.OpenPort);
                    Log.Wl(Testi.OpenPort, null, false, false);
                    Thread.Sleep(500);

                    // A failure to set or open the port throws into the catch, which reports the
                    // error and the unsuccessful banner.
                    _serialPortService.SetPortNumber(serialPort);
                    _serialPortService.OpenSerialPort();

                    bgWorker.ReportProgress(1, Testi.OK);
                    Log.Wl(Testi.OK, null, false, false);
                    Thread.Sleep(500);

                    bgWorker.ReportProgress(0, Testi.TestUSBCommunication);
                    Log.Wl(Testi.TestUSBCommunication, null, false, false);
                    // If the board does not answer, the report ends with KO. The run then leaves
                    // the try without any final banner.
                    if (_serialPortService.CheckSchedaUp
                        (serialPort) == false)
                    {
                        bgWorker.ReportProgress(1, Testi.KO);
                        Log.Wl(Testi.KO, null, false, false);
                    }
                    else
                    {
                        int schedaUpTest;
                        bgWorker.ReportProgress(0, Testi.SerialNumberOfAcquisitionSystem);
                        Log.Wl(Testi.SerialNumberOfAcquisitionSystem, null, false, false);
                        schedaUpTest = _serialPortService.ReadVerHardUp();
                        bgWorker.ReportProgress(1, ((schedaUpTest).ToString()));
                        Log.Wl(schedaUpTest.ToString(), null, false, false);
                        // Hardware versions below 600 end the run after the abort messages, so 599
                        // aborts and 600 continues. The port is closed here and again by the
                        // finally.
                        if (schedaUpTest < 600)
                        {
                            bgWorker.ReportProgress(0, Testi.DiagAborted_1);
                            Log.Wl(Testi.DiagAborted_1, null, false, false);
                            bgWorker.ReportProgress(0, Testi.DiagAborted_2);
                            Log.Wl(Testi.DiagAborted_2, null, false, false);
                            bgWorker.ReportProgress(0, "----------------------------");
                            bgWorker.ReportProgress(0, Testi.TestAborted.ToUpper());
                            Log.Wl(Testi.TestAborted.ToUpper(), null, false, false);
                            _serialPortService.CloseSerialPort();
                            return;
                        }
                        else
                        {
                            Thread.Sleep(500);
                            bgWorker.ReportProgress(0, $"{Testi.DiagSoftwareVersion} = ");
                            Log.Wl($"{Testi.DiagSoftwareVersion} = ", null, false, false);
                            schedaUpTest = _serialPortService.ReadVerSoftUp();
                            bgWorker.ReportProgress(1, ((schedaUpTest).ToString()));
                            Log.Wl(schedaUpTest.ToString(), null, false, false);

                            Thread.Sleep(500);
                            bgWorker.ReportProgress(0, Testi.TurnLedON);
                            Log.Wl(Testi.TurnLedON, null, false, false);
                            // The LEDs and then the buzzer are each switched on for half a second
                            // and switched off again.
                            _serialPortService.SetLeds(true);
                            Thread.Sleep(500);
                            _serialPortService.SetLeds(false);
                            bgWorker.ReportProgress(1, Testi.AndOFF);
                            Log.Wl(Testi.AndOFF, null, false, false);

                            bgWorker.ReportProgress(0, Testi.TurnBuzzerON);
                            Log.Wl(Testi.TurnBuzzerON, null, false, false);
                            _serialPortService.SetBuzzer(true);
                            Thread.Sleep(500);
                            _serialPortService.SetBuzzer(false);
                            bgWorker.ReportProgress(1, Testi.AndOFF);
                            Log.Wl(Testi.AndOFF, null, false, false);

                            bgWorker.ReportProgress(0, Testi.CheckModeSwitch);
                            Log.Wl(Testi.CheckModeSwitch, null, false, false);
                            // True runs the full probe test. False reports manual-only and goes
                            // straight to the success banner.
                            if (_serialPortService.ReadSwitchPosition())
                            {
                                bgWorker.ReportProgress(1, Testi.OnAuto);
                                Log.Wl(Testi.OnAuto, null, false, false);
                                bgWorker.ReportProgress(0, Testi.AcquisitionSystemTestSuccessful.ToUpper());
                                Log.Wl(Testi.AcquisitionSystemTestSuccessful.ToUpper(), null, false, false);

                                bgWorker.ReportProgress(0, Testi.ResetSdmtProbe);
                                Log.Wl(Testi.ResetSdmtProbe, null, false, false);
                                _serialPortService.ResetSdmtProbe();
                                bgWorker.ReportProgress(1, Testi.OK);
                                Log.Wl(Testi.OK, null, false, false);

                                // The supply readings below follow a four-second pause after the
                                // probe reset.
                                Thread.Sleep(4000);

                                bgWorker.ReportProgress(0, Testi.VoltageSupplied);
                                Log.Wl(Testi.VoltageSupplied, null, false, false);
                                double tmpVoltage = _serialPortService.ReadVoltageSupplied();
                                // The raw voltage is divided by 1000 for display, so 24000 is
                                // shown as 24.0 V.
                                bgWorker.ReportProgress(1, $"{tmpVoltage / 1000:f1} V");
                                Log.Wl($"{tmpVoltage / 1000:f1} V", null, false, false);

                                bgWorker.ReportProgress(0, Testi.CurrentToProbe);
                                Log.Wl(Testi.CurrentToProbe, null, false, false);
                                double tmpCurrentToProbe = _serialPortService.ReadCurrentSupplied();
                                // The raw current is divided by 10 only for display, so 125 shows
                                // as 12.5. The checks below compare the raw value.
                                bgWorker.ReportProgress(1, $"{tmpCurrentToProbe / 10:f1}");
                                Log.Wl($"{tmpCurrentToProbe / 10:f1}", null, false, false);

                                // Current thresholds apply to the raw reading and voltage
                                // thresholds to the value in volts, e.g. raw current 8 or 12 V
                                // stops the run as having no probe connection.
                                if ((tmpCurrentToProbe < 10) || (tmpVoltage / 1000 < 15))
                                {
                                    bgWorker.ReportProgress(0, Testi.NoProbeConnection);
                                    Log.Wl(Testi.NoProbeConnection, null, false, false);
                                    bgWorker.ReportProgress(0, "----------------------------");
                                    bgWorker.ReportProgress(0, Testi.SdmtProbeTestUnsuccessful.ToUpper());
                                    Log.Wl(Testi.SdmtProbeTestUnsuccessful.ToUpper(), null, false, false);
                                    _serialPortService.CloseSerialPort();
                                    return;
                                }
                                else if (tmpCurrentToProbe > 10 && tmpCurrentToProbe < 16.5 && tmpVoltage / 1000 > 18)
                                {
                                    bgWorker.ReportProgress(0, Testi.VoltageToProbe);
                                    Log.Wl(Testi.VoltageToProbe, null, false, false);
                                    // The received reading is divided by 5 before it is shown in
                                    // volts.
                                    double tmpVoltageToProbe = _serialPortService.ReadVoltageReceived() / 5;
                                    bgWorker.ReportProgress(1, $"{tmpVoltageToProbe:f1} V");
                                    Log.Wl($"{tmpVoltageToProbe:f1} V", null, false, false);
                                }
                                bgWorker.ReportProgress(0, Testi.ReadingLineResistance);
                                Log.Wl(Testi.ReadingLineResistance, null, false, false);
                                // The raw line reading is multiplied by 10 for display, so 35
                                // gives "350 Ohm". The variable is then reused for the probe
                                // version numbers.
                                int schedaDownTest = _serialPortService.ReadResistanceLine() * 10;
                                bgWorker.ReportProgress(1, $"{schedaDownTest} Ohm");
                                Log.Wl($"{schedaDownTest} Ohm", null, false, false);

                                bgWorker.ReportProgress(0, Testi.CheckProbeConnection);
                                Log.Wl(Testi.CheckProbeConnection, null, false, false);
                                // A failed probe check closes the port and ends with the
                                // unsuccessful banner.
                                if (_serialPortService.CheckSchedaDown() == false)
                                {
                                    bgWorker.ReportProgress(1, Testi.KO);
                                    Log.Wl(Testi.KO, null, false, false);
                                    bgWorker.ReportProgress(0, "----------------------------");
                                    bgWorker.ReportProgress(0, Testi.SdmtProbeTestUnsuccessful.ToUpper());
                                    Log.Wl(Testi.SdmtProbeTestUnsuccessful.ToUpper(), null, false, false);
                                    _serialPortService.CloseSerialPort();
                                    return;
                                }
                                else
                                {
                                    bgWorker.ReportProgress(1, Testi.OK);
                                    Log.Wl(Testi.OK, null, false, false);

                                    bgWorker.ReportProgress(0, Testi.ProbeSerialNumber);
                                    Log.Wl(Testi.ProbeSerialNumber, null, false, false);
                                    schedaDownTest = _serialPortService.ReadVerHardDown();
                                    bgWorker.ReportProgress(1, ((schedaDownTest).ToString()));
                                    Log.Wl(schedaDownTest.ToString(), null, false, false);

                                    bgWorker.ReportProgress(0, Testi.ProbeSoftwareVersion);
                                    Log.Wl(Testi.ProbeSoftwareVersion, null, false, false);
                                    schedaDownTest = _serialPortService.ReadVerSoftDown();
                                    bgWorker.ReportProgress(1, ((schedaDownTest).ToString()));
                                    Log.Wl(schedaDownTest.ToString(), null, false, false);

                                    // The returned string selects which distances are read. "SP"
                                    // reads both, "S" only the primary and "P" only the secondary,
                                    // and any other value reads none. The secondary distance is
                                    // requested with the state string itself, and the primary one
                                    // always with "S".
                                    string sensorsState = _serialPortService.ReadSdmtProbeSensors();
                                    bgWorker.ReportProgress(0, Testi.ProbeSensors);
                                    Log.Wl(Testi.ProbeSensors, null, false, false);
                                    bgWorker.ReportProgress(1, sensorsState);
                                    Log.Wl(sensorsState, null, false, false);

                                    double? distanceFromSecondary = null;
                                    double? distanceFromPrimary = null;

                                    if (Object.Equals(sensorsState, "SP"))
                                    {
                                        distanceFromSecondary = _serialPortService.ReadSensorsDistance(sensorsState);
                                        distanceFromPrimary = _serialPortService.ReadSensorsDistance("S");
                                    }
                                    else if (Object.Equals(sensorsState, "S"))
                                    {
                                        distanceFromPrimary = _serialPortService.ReadSensorsDistance("S");
                                    }
                                    else if (Object.Equals(sensorsState, "P"))
                                    {
                                        distanceFromSecondary = _serialPortService.ReadSensorsDistance(sensorsState);
                                    }

                                    // A distance stays null when its sensor was not reported,
                                    // which skips its two lines.
                                    if (distanceFromPrimary != null)
                                    {
                                        bgWorker.ReportProgress(0, $"{Testi.DistanzaFraSensoriS} = ");
                                        Log.Wl($"{Testi.DistanzaFraSensoriS} = ", null, false, false);
                                        bgWorker.ReportProgress(1, $"{distanceFromPrimary} m");
                                        Log.Wl($"{distanceFromPrimary} m", null, false, false);
                                    }
                                    if (distanceFromSecondary != null)
                                    {
                                        bgWorker.ReportProgress(0, $"{Testi.DistanzaFraSensoriP} = ");
                                        Log.Wl($"{Testi.DistanzaFraSensoriP} = ", null, false, false);
                                        bgWorker.ReportProgress(1, $"{distanceFromSecondary} m");
                                        Log.Wl($"{distanceFromSecondary} m", null, false, false);
                                    }
                                    bgWorker.ReportProgress(0, Testi.ReadingInclinometerZero);
                                    Log.Wl(Testi.ReadingInclinometerZero, null, false, false);
                                    // Each bracketed list is read from the probe separately for
                                    // the progress line and for the log entry, and its values are
                                    // joined with spaces.
                                    bgWorker.ReportProgress(1, $"[{String.Join(" ", _serialPortService.ReadInclinometerZero())}]");
                                    Log.Wl($"[{String.Join(" ", _serialPortService.ReadInclinometerZero())}]", null, false, false);
                                    bgWorker.ReportProgress(0, Testi.CurrentInclinometerReadings);
                                    Log.Wl(Testi.CurrentInclinometerReadings, null, false, false);
                                    bgWorker.ReportProgress(1, $"[{String.Join(" ", _serialPortService.ReadInclinometers())}]");
                                    Log.Wl($"[{String.Join(" ", _serialPortService.ReadInclinometers())}]", null, false, false);
                                }
                            }
                            else
                            {
                                bgWorker.ReportProgress(1, Testi.OffManualOnly);
                                Log.Wl(Testi.OffManualOnly, null, false, false);
                            }
                            // Reached both after the full probe test and after the manual-only
                            // switch result.
                            bgWorker.ReportProgress(0, "----------------------------");
                            bgWorker.ReportProgress(0, Testi.TestSuccessfull.ToUpper());
                            Log.Wl(Testi.TestSuccessfull.ToUpper(), null, false, false);
                        }
                    }

                }
                catch (Exception ex)
                {
                    // The empty report with progress 0 closes any half-written line, so the error
                    // message starts on a line of its own.
                    bgWorker.ReportProgress(0, "");
                    bgWorker.ReportProgress(0, $"{Testi.Error}: {ex.Message}");
                    Log.Wl($"{Testi.Error}: {ex.Message}", null, false, false);
                    bgWorker.ReportProgress(0, "----------------------------");
                    bgWorker.ReportProgress(0, Testi.TestUnsuccessfull.ToUpper());
                    Log.Wl(Testi.TestUnsuccessfull.ToUpper(), null, false, false);
                }
                finally
                {
                    // Runs on every exit from the try, including the early returns that have
                    // already closed the port.
                    _serialPortService.CloseSerialPort();
                }
            }
        }

        #endregion

        #region PUBLIC METHODS

        public void LoadSerials()
        {
            // The SerialPorts getter creates the collection on demand, so this clears whatever the
            // previous load added.
            if (SerialPorts != null)
            {
                Log.WriteLog(Id: "333", ClassName: ClassName, Message: "Clear Serial Ports");
                SerialPorts.Clear();
            }
            // Resetting the default first lets the loop pick the first answering port. If no port
            // answers, DefaultSerialPort stays null.
            DefaultSerialPort = null;

            using (SerialPortService _serialPortService = new SerialPortService(new ThreadRunner(), false))
            {
                foreach (SerialPortInfo port in SerialPortInfo.GetSerialPorts())
                {
                    // Every port is listed whether or not it answers. Only the first port that
                    // answers becomes the default, so a silent COM3 followed by an answering COM5
                    // makes COM5 the default.
                    bool result = _serialPortService.CheckSchedaUp(port.DeviceID);
                    SerialPorts.Add(port);
                    if (DefaultSerialPort == null && result == true)
                    {
                        DefaultSerialPort = port;
                        Log.WriteLog(Id: "344", ClassName: ClassName, Message: $"Default serial port is {port.DeviceID}");
                    }
                }
                _serialPortService.CloseSerialPort();
            }
        }

        /// <summary>
        /// Esegue la diagnostica
        /// </summary>
        public void Diagnostica(string serialPort)
        {
            // The header starts TestResult when it is empty and otherwise follows the previous
            // report on a new line, so repeated runs accumulate until ClearDiagnostica.
            if (String.IsNullOrEmpty(TestResult))
                TestResult = Testi.DiagnosticTest + Environment.NewLine + "---------------------------";
            else
                TestResult += Environment.NewLine + Testi.DiagnosticTest + Environment.NewLine + "---------------------------";
            try
            {
                // RunWorkerAsync throws InvalidOperationException while a previous run is still
                // busy. That case is only logged, and the header appended above stays in the
                // report.
                bgWorker.RunWorkerAsync(serialPort);
            }
            catch (InvalidOperationException ex)
            {
                string Message = "Diagnostica() --- > " + ex.Message.ToString();
                Log.WriteLog(Id: "392", ClassName: ClassName, Message: Message);
            }
        }

        /// <summary>
        /// Clears the diagnosticaCommand results
        /// </summary>
        public void ClearDiagnostica()
        {
            // An empty string counts as empty for the header check in Diagnostica, so the next run
            // starts the report without a leading new line.
            TestResult = string.Empty;
        }
        #endregion

        #region DISPOSE
        public void Dispose()
        {
            // Only the worker is released here; each SerialPortService is disposed by its own
            // using block.
            if (bgWorker != null)
                bgWorker.Dispose();
        }
        #endregion
    }
}
