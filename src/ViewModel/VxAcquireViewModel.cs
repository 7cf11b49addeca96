/*
 * Holds the acquisition settings of one wave, restored from the values last used on the page, and
 * turns them into recordings from the probe. LoadSerialsAndData, run by LoadedCommand, loads the
 * test's recordings and finds the probe's port; Acquire and TestProbe need that port and show an
 * error without it. Acquire sends the settings, reads the interleaved bytes on a background task,
 * builds a SeismicData, adds it to VxAcquire and to the unsaved list and processes it for the
 * chart. SaveVsAcquire then writes every unsaved recording and files it in TI.dat, and AfterSave
 * clears the list. Changing ZRef or ZTip recomputes both sensor depths.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Sdmt.BusinessObjects;
using Sdmt.Classes;
using Sdmt.Model;
using Sdmt.Properties;

namespace Sdmt.ViewModel
{
    /// <summary>
    /// True interval acquisition of one wave ("S" or "P"): the probe records both sensors after a
    /// trigger with the settings of the page; each recording is shown, and the save writes it as
    /// &lt;test&gt;/V&lt;wave&gt;/&lt;ID&gt;.sdm and adds it to the processings of TI.dat at its depth.
    /// </summary>
    public class VxAcquireViewModel : MyViewModelBase
    {
        /// <summary>
        /// Sorted ascending: SetBestGain takes the largest entry not above the wanted gain and
        /// falls back to the first one, 20, when none fits.
        /// </summary>
        public static readonly List<int> GainOptions = new List<int> { 20, 40, 80, 100, 160, 200, 320, 400, 500, 640, 800, 1000, 1280, 1600, 2000, 2560, 3200, 5120, 6400, 10240, 20480 };
        public static readonly List<int> TSampleOptions = new List<int> { 50, 100, 150, 200, 250, 300, 400, 500, 600, 800, 1000 };
        /// <summary>
        /// Value is the TriggerOption number that Trigger holds and that Acquire sends to the probe
        /// as one byte.
        /// </summary>
        public static readonly List<SelectItem> TriggerOptions = new List<SelectItem>
        {
            new SelectItem { Value = (int)TriggerOption.Automatic, Text = TriggerOption.Automatic.ToString() },
            new SelectItem { Value = (int)TriggerOption.External, Text = TriggerOption.External.ToString() },
            new SelectItem { Value = (int)TriggerOption.Immediate, Text = TriggerOption.Immediate.ToString() },
        };

        /// <summary>
        /// Static, so it is shared by every acquisition page, including the S, P and pseudo
        /// interval ones. LoadSerials creates it once, and Cleanup on any page cancels or closes
        /// the same port.
        /// </summary>
        protected static SerialPortService serialPortService;
        private SerialPortInfo serialPort;
        private double? zRef;
        private int? zTip;
        private double? zSensorUpper;
        private double? zSensorLower;
        private bool? autoGain;
        private int? gain;
        private int? tSample;
        private int? numSamples;
        private int? trigger;
        private int? sensitivity;
        private int? delay;
        private double? hammerDist;
        private string notes;
        private bool showGrid = true;
        private bool? graphBackground;
        private string graphBackgroundColor = "White";
        private bool showWindow = true;
        private bool openInclination;
        private bool manualWindow;
        private int windowing;
        private int rephaseType;
        private double? cutWindowMin;
        private double? cutWindowMax;
        private bool isAcquiring;
        private SeismicData lastSismogramma;
        private TIElabData plotData;
        /// <summary>
        /// Recordings acquired but not yet written. SaveCommand is enabled only while it has items,
        /// and AfterSave empties it.
        /// </summary>
        private List<SeismicData> unsaved = new List<SeismicData>();

        public VxAcquireViewModel(string wave)
        {
            // Set first, because SensorDistance and UpdateZSensors below read it.
            WaveType = wave;
            // The last values of this wave's page, or an empty set when none are stored, so each
            // setting below falls back to its default.
            InterfaceValuesTI last = (wave == Constants.WaveS ? MainViewModel.InterfaceValuesTI : MainViewModel.InterfaceValuesTIVp) ?? new InterfaceValuesTI();
            ZRef = last.Zref ?? 0;
            ZTip = last.OffsetTip ?? 1;
            AutoGain = last.IsAutoGain ?? false;
            Gain = last.ComboGainValue ?? 100;
            TSample = last.ComboTsampleValue ?? 50;
            NumSamples = last.NumSamples ?? 1700;
            Trigger = last.ComboTriggerValue ?? (int)TriggerOption.External;
            Sensitivity = last.Sensitivity ?? 10;
            Delay = last.TimeShift ?? 1;
            HammerDist = last.HammerDistance ?? 1;
            Notes = last.Notes;
            ShowGrid = last.ShowGrid ?? true;
            GraphBackground = last.GraphBackground ?? false;
            ShowWindow = last.ShowWindow ?? true;
            // Window and rephase come from the wave's true interval options, not from the last
            // values of the page.
            TrueIntervalOptions ti = (wave == Constants.WaveS ? ReportDataSource.CurrentOptions.VsOptions : ReportDataSource.CurrentOptions.VpOptions).TrueIntervalOptions;
            Windowing = ti.Window.Code;
            RephaseType = ti.Rephase.Code;
            // Run once more now that ZRef and ZTip both hold values, so the sensor depths match
            // them even if a setter saw no change.
            UpdateZSensors(false);

            LoadedCommand = new RelayCommand(LoadSerialsAndData);
            // Disabled while a recording is in progress; the IsAcquiring setter raises
            // CanExecuteChanged.
            AcquireCommand = new RelayCommand(Acquire, () => !IsAcquiring);
            // Cancels the port's read. Acquire catches OperationCanceledException and ends
            // quietly.
            StopCommand = new RelayCommand(() => serialPortService?.Cancel());
            StepCommand = new RelayCommand(Step);
            // The list raises no notification, so Acquire and AfterSave call
            // RaiseCanExecuteChanged themselves.
            SaveCommand = new RelayCommand(SaveVsAcquire, () => unsaved.Count > 0);
            TestCommand = new RelayCommand(TestProbe);
        }

        public string WaveType { get; private set; }

        public RelayCommand LoadedCommand { get; private set; }
        public RelayCommand AcquireCommand { get; private set; }
        public RelayCommand StopCommand { get; private set; }
        public RelayCommand StepCommand { get; private set; }
        public RelayCommand SaveCommand { get; private set; }
        public RelayCommand TestCommand { get; private set; }

        public SerialPortInfo SerialPort
        {
            get { return serialPort; }
            set { Set(ref serialPort, value); }
        }

        /// <summary>
        /// Depth of the reference (the rods' length) in m.
        /// </summary>
        public double? ZRef
        {
            get { return zRef; }
            set
            {
                // Set returns true only when the value changes, so setting the same depth does not
                // recompute the sensors.
                if (Set(ref zRef, value))
                {
                    UpdateZSensors(false);
                }
            }
        }

        /// <summary>
        /// The tip below the sensors: 0 cone, 1 DMT, 2 CPT (see ApplicationOptions.TipDistance).
        /// </summary>
        public int? ZTip
        {
            get { return zTip; }
            set
            {
                if (Set(ref zTip, value))
                {
                    UpdateZSensors(false);
                }
            }
        }

        public double? ZSensorUpper
        {
            get { return zSensorUpper; }
            set { Set(ref zSensorUpper, value); }
        }

        public double? ZSensorLower
        {
            get { return zSensorLower; }
            set { Set(ref zSensorLower, value); }
        }

        public bool? AutoGain
        {
            get { return autoGain; }
            set { Set(ref autoGain, value); }
        }

        public int? Gain
        {
            get { return gain; }
            set { Set(ref gain, value); }
        }

        /// <summary>
        /// Sample time in µs.
        /// </summary>
        public int? TSample
        {
            get { return tSample; }
            set { Set(ref tSample, value); }
        }

        public int? NumSamples
        {
            get { return numSamples; }
            set { Set(ref numSamples, value); }
        }

        /// <summary>
        /// A TriggerOption value.
        /// </summary>
        public int? Trigger
        {
            get { return trigger; }
            set { Set(ref trigger, value); }
        }

        public int? Sensitivity
        {
            get { return sensitivity; }
            set { Set(ref sensitivity, value); }
        }

        /// <summary>
        /// Delay of the external trigger, in samples.
        /// </summary>
        public int? Delay
        {
            get { return delay; }
            set { Set(ref delay, value); }
        }

        public double? HammerDist
        {
            get { return hammerDist; }
            set { Set(ref hammerDist, value); }
        }

        public string Notes
        {
            get { return notes; }
            set { Set(ref notes, value); }
        }

        public bool ShowGrid
        {
            get { return showGrid; }
            set { Set(ref showGrid, value); }
        }

        public bool? GraphBackground
        {
            get { return graphBackground; }
            set { Set(ref graphBackground, value); }
        }

        public string GraphBackgroundColor
        {
            get { return graphBackgroundColor; }
            set { Set(ref graphBackgroundColor, value); }
        }

        public bool ShowWindow
        {
            get { return showWindow; }
            set { Set(ref showWindow, value); }
        }

        public bool OpenInclination
        {
            get { return openInclination; }
            set { Set(ref openInclination, value); }
        }

        /// <summary>
        /// Set while the window is being moved on the chart: the window then isn't re-processed.
        /// </summary>
        public bool ManualWindow
        {
            get { return manualWindow; }
            set
            {
                // Only the release, true to false, processes again with the final window. Setting
                // it to true does nothing more.
                if (Set(ref manualWindow, value) && !value)
                {
                    ElabLast();
                }
            }
        }

        /// <summary>
        /// A CutWindowTypes value.
        /// </summary>
        public int Windowing
        {
            get { return windowing; }
            set { Set(ref windowing, value); }
        }

        /// <summary>
        /// A RephaseTypes value.
        /// </summary>
        public int RephaseType
        {
            get { return rephaseType; }
            set { Set(ref rephaseType, value); }
        }

        /// <summary>
        /// Limits of the manual window, in ms.
        /// </summary>
        public double? CutWindowMin
        {
            get { return cutWindowMin; }
            set { Set(ref cutWindowMin, value); }
        }

        public double? CutWindowMax
        {
            get { return cutWindowMax; }
            set { Set(ref cutWindowMax, value); }
        }

        public bool IsAcquiring
        {
            get { return isAcquiring; }
            set
            {
                if (Set(ref isAcquiring, value))
                {
                    // Keeps the acquire button's enabled state in step with the flag.
                    AcquireCommand.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// The seismograms of the current test for this wave.
        /// </summary>
        public List<SeismicData> VxAcquire { get; protected set; } = new List<SeismicData>();

        public SeismicData LastSismogramma
        {
            get { return lastSismogramma; }
            set { Set(ref lastSismogramma, value); }
        }

        /// <summary>
        /// Traces of the last recording: recorded, filtered and rephased, with the velocity.
        /// </summary>
        public TIElabData PlotData
        {
            get { return plotData; }
            set { Set(ref plotData, value); }
        }

        public override string SaveData()
        {
            // Always returns null after saving.
            SaveVsAcquire();
            return null;
        }

        public override void Cleanup()
        {
            Cleanup(false);
        }

        /// <summary>
        /// Leaves the page or the instrument: with portRemoved the port is already gone and only
        /// the recording in progress is dropped.
        /// </summary>
        public void Cleanup(bool portRemoved)
        {
            // A recording in progress is cancelled before the port is closed. With portRemoved the
            // close is skipped, since the port is already gone.
            if (serialPortService != null)
            {
                if (IsAcquiring)
                {
                    serialPortService.Cancel();
                }
                if (!portRemoved && serialPortService.PortIsOpen)
                {
                    serialPortService.CloseSerialPort();
                }
            }
            IsAcquiring = false;
            base.Cleanup();
        }

        public virtual void LoadSerialsAndData()
        {
            // The registry value counts as true only when it is the exact string "True"; a missing
            // key gives false.
            OpenInclination = Utilities.ReadRegistryKey(RegistryKeys.VxOpenInclination) as string == bool.TrueString;
            // Without a current test the list is empty, so NewSismogramma numbers the first
            // recording 1.
            VxAcquire = ReportDataSource.CurrentTest == null ? new List<SeismicData>() : ReportDataSource.LoadVxAcquire(WaveType, true);
            LoadSerials();
        }

        public void LoadSerials()
        {
            SerialPort = null;
            Thread.Sleep(100);
            if (serialPortService == null)
            {
                serialPortService = new SerialPortService(new ThreadRunner());
            }
            // The first port whose device answers CheckSchedaUp, or null when none does.
            SerialPort = SerialPortInfo.GetSerialPorts().FirstOrDefault(p => serialPortService.CheckSchedaUp(p.DeviceID));
            if (SerialPort != null)
            {
                // The probe tells the distance between its sensors; the options keep it.
                new SensorsDistance(SerialPort, serialPortService).CheckAndSetSensorsDistance();
                // Left closed. Acquire and TestProbe open it again each time they use it.
                serialPortService.CloseSerialPort();
            }
        }

        /// <summary>
        /// The sensors sit at the S or P distance of the options apart, half of it above and half
        /// below ZRef - tip distance, as SeismicData.SensorDepths places them.
        /// </summary>
        public void UpdateZSensors(bool fromLast)
        {
            if (fromLast && LastSismogramma != null)
            {
                // Setting ZRef here already recomputes the depths through its setter; the lines
                // below compute them again.
                ZRef = LastSismogramma.ZRef;
            }
            if (ZRef == null || ZTip == null)
            {
                // Without a reference or a tip, both sensor depths are cleared.
                ZSensorUpper = ZSensorLower = null;
                return;
            }
            // For example, ZRef 10, tip distance 0.3 and sensor distance 0.5 give middle 9.7,
            // upper 9.45 and lower 9.95, each rounded to 3 decimals.
            double middle = ZRef.Value - ReportDataSource.CurrentOptions.TipDistance(ZTip.Value);
            ZSensorUpper = Math.Round(middle - SensorDistance / 2, 3);
            ZSensorLower = Math.Round(middle + SensorDistance / 2, 3);
        }

        protected double SensorDistance
        {
            // The S or P sensor distance from the general options, chosen by WaveType.
            get { return WaveType == Constants.WaveS ? ReportDataSource.CurrentOptions.GeneralOptions.VsDistance : ReportDataSource.CurrentOptions.GeneralOptions.VpDistance; }
        }

        /// <summary>
        /// Moves the reference down by the step of the options.
        /// </summary>
        public void Step()
        {
            SismogrammaOptions options = WaveType == Constants.WaveS ? ReportDataSource.CurrentOptions.VsOptions : ReportDataSource.CurrentOptions.VpOptions;
            Step(options.StepTI);
        }

        public void Step(double step)
        {
            // A null reference counts as 0. Rounding to 3 decimals stops float drift over repeated
            // steps, so 0.1 + 0.2, which gives 0.30000000000000004, is stored as 0.3.
            ZRef = Math.Round((ZRef ?? 0) + step, 3);
            Messenger.Default.Send(new ChangeFocus { FocusElement = "acquisisci" });
        }

        private void TestProbe()
        {
            if (SerialPort == null)
            {
                MainViewModel.DialogBox(Testi.NoComunicazioneCentralinaSdmt, Testi.Error, MessageBoxImage.Error);
                return;
            }
            // The port is opened just for the test and closed before the result is shown.
            serialPortService.SetPortNumber(SerialPort.DeviceID);
            serialPortService.OpenSerialPort();
            string result = serialPortService.TestSDMT();
            serialPortService.CloseSerialPort();
            MainViewModel.DialogBox(result, Testi.Diagnostica, MessageBoxImage.Information);
        }

        /// <summary>
        /// Sends the settings, waits for the trigger and reads the recording: NumSamples samples of
        /// one byte per sensor, the two sensors interleaved. While the probe waits for the blow the
        /// energize window is shown; its cancel stops the wait.
        /// </summary>
        public async void Acquire()
        {
            if (SerialPort == null)
            {
                MainViewModel.DialogBox(Testi.NoComunicazioneCentralinaSdmt, Testi.Error, MessageBoxImage.Error);
                return;
            }
            // When a required setting is empty, the method returns without any message and nothing
            // is sent.
            if (ZRef == null || Gain == null || TSample == null || NumSamples == null || Trigger == null)
            {
                return;
            }
            // Set before the try, so the finally block always clears it again.
            IsAcquiring = true;
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                serialPortService.SetPortNumber(SerialPort.DeviceID);
                serialPortService.OpenSerialPort();
                DeviceConfiguration configuration = serialPortService.GetConfiguration();
                // Gain and sample time are turned into two bytes each by Utilities; delay and
                // sample count are split into two bytes each.
                byte[] gainBytes = Utilities.TranslateGain(Gain.Value);
                byte[] tsBytes = Utilities.TranslateTS(TSample.Value);
                byte[] delayBytes = Utilities.DoubleToBytes(Delay ?? 0);
                byte[] samplesBytes = Utilities.DoubleToBytes(NumSamples.Value);
                serialPortService.SetAcquisitionSettings(gainBytes[0], gainBytes[1], (byte)(Sensitivity ?? 0), delayBytes[0], delayBytes[1],
                    tsBytes[0], tsBytes[1], 1, (byte)Trigger.Value, 3, samplesBytes[0], samplesBytes[1]);
                // A non-zero answer is shown with its code. The return still runs the finally
                // block, so the port is closed and the cursor restored.
                int answer = serialPortService.SendAcquisitionSettings();
                if (answer != 0)
                {
                    MainViewModel.DialogBox(string.Format(Constants.CultureIT, "{0} ({1})", Testi.ErrorePortaSeriale, answer), Testi.Error, MessageBoxImage.Error);
                    return;
                }
                // Two bytes per sample, one per sensor, so 1700 samples mean 3400 bytes.
                int length = 2 * NumSamples.Value;
                var energize = new VsEnergizeView();
                energize.Display(1);
                // While the read runs, a cancel message from the energize window cancels the port.
                Messenger.Default.Register<CancelRequestMessage>(this, message => serialPortService.Cancel());
                // The read runs off the UI thread, so the energize window and its cancel stay
                // responsive.
                byte[] data = await System.Threading.Tasks.Task.Run(() => serialPortService.ReadSerialData(length));
                Messenger.Default.Unregister<CancelRequestMessage>(this);
                if (energize.IsVisible)
                {
                    energize.Close();
                }
                // A null or short read is dropped without a message and nothing is added.
                if (data == null || data.Length < length)
                {
                    return;
                }
                // The recording goes into both lists: VxAcquire numbers the next recording, and
                // unsaved holds it for the save.
                SeismicData sismogramma = NewSismogramma(data, configuration);
                VxAcquire.Add(sismogramma);
                unsaved.Add(sismogramma);
                LastSismogramma = sismogramma;
                ElabLast();
                if (AutoGain == true)
                {
                    // Runs after the chart is processed, so only the next recording uses the new
                    // gain.
                    SetBestGain(sismogramma.BestGainCoefficient());
                }
                IsDirty = true;
                SaveCommand.RaiseCanExecuteChanged();
                Messenger.Default.Send(new ChangeFocus { FocusElement = "salva" });
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                // Runs on every exit, including the early returns inside the try, so the port
                // never stays open after an acquisition.
                serialPortService.CloseSerialPort();
                Mouse.OverrideCursor = null;
                IsAcquiring = false;
            }
        }

        /// <summary>
        /// A recording with the page's settings, numbered after the test's last one.
        /// </summary>
        public SeismicData NewSismogramma(byte[] data, DeviceConfiguration configuration)
        {
            // The ID is one more than the largest so far, so IDs 1, 2 and 5 give 6, and an empty
            // list gives 1.
            SeismicData sismogramma = new SeismicData
            {
                ID = VxAcquire.Count > 0 ? VxAcquire.Max(x => x.ID) + 1 : 1,
                WaveType = WaveType,
                ZRef = ZRef.Value,
                ZTip = ZTip == 0 ? "Cone" : ZTip == 2 ? "CPT" : "DMT",
                Tip = new Tip { Name = ZTip == 0 ? "Cone" : ZTip == 2 ? "CPT" : "DMT", DeltaZ = ReportDataSource.CurrentOptions.TipDistance(ZTip.Value) },
                DistHammer = HammerDist ?? 0,
                DateTime = DateTime.Now,
                Notes = Notes,
                Gain = Gain,
                SampleTime = TSample,
                Samples = NumSamples,
                TriggerType = Trigger.Value,
                Device = new DeviceVersion { ControlUnitHW = configuration.UpHwVersion, ControlUnitFW = configuration.UpSwVersion, ProbeHW = configuration.DownHwVersion, ProbeFW = configuration.DownSwVersion },
            };
            // Only the object for the chosen trigger is created; the other two are left as the
            // constructor made them.
            switch ((TriggerOption)Trigger.Value)
            {
                case TriggerOption.Automatic:
                    sismogramma.AutomaticTrigger = new AutomaticTrigger { LoopSamples = 1, Sensibility = Sensitivity ?? 0 };
                    break;
                case TriggerOption.External:
                    sismogramma.ExternalTrigger = new ExternalTrigger { Delay = Delay ?? 0 };
                    break;
                default:
                    sismogramma.ImmediateTrigger = new ImmediateTrigger { InUse = true };
                    break;
            }
            // Sensor 1 is the upper and sensor 2 the lower, at the depths from UpdateZSensors,
            // with 0 when a depth is null.
            sismogramma.Sensors.Add(new Sensor { ID = 1, ZSensor = ZSensorUpper ?? 0 });
            sismogramma.Sensors.Add(new Sensor { ID = 2, ZSensor = ZSensorLower ?? 0 });
            for (int i = 0; i < NumSamples.Value; i++)
            {
                // Even bytes hold the upper sensor and odd bytes the lower, each from 0 to 255.
                // Time is in ms: sample 10 at 50 µs is 0.5 ms.
                sismogramma.SismoSamples.Add(new SismoSample { Counter = i, Time = i * TSample.Value * 0.001, S1 = data[2 * i], S2 = data[2 * i + 1] });
            }
            // Sets the default processing parameters; ElabLast then overwrites the window and
            // rephase with the page's values.
            sismogramma.SetDefaultElabParameters();
            return sismogramma;
        }

        /// <summary>
        /// Processes the last recording with the page's window and rephase, for the chart.
        /// </summary>
        private void ElabLast()
        {
            // While the window is being dragged nothing is processed; the ManualWindow setter
            // calls this again on release.
            if (LastSismogramma == null || ManualWindow)
            {
                return;
            }
            // The page's window and rephase are written into the recording's own parameters, so a
            // later save keeps them in ElabParams.
            LastSismogramma.ElabParams.Window.Code = Windowing;
            LastSismogramma.ElabParams.Window.P1 = CutWindowMin;
            LastSismogramma.ElabParams.Window.P2 = CutWindowMax;
            LastSismogramma.ElabParams.Rephase.Code = RephaseType;
            LastSismogramma.PrepareElabData();
            LastSismogramma.CalcMeansAndVoltage();
            TIElabData output = new TIElabData();
            LastSismogramma.Elab(output);
            PlotData = output;
        }

        /// <summary>
        /// With automatic gain the next recording uses the largest gain of the list that the
        /// swing of this one allows.
        /// </summary>
        private void SetBestGain(double coefficient)
        {
            // Gain 400 with coefficient 2.1 wants 840 and gets 800. Coefficient 0.04 wants 16; no
            // option fits, so it gets 20.
            double wanted = Gain.Value * coefficient;
            Gain = GainOptions.Where(x => x <= wanted).DefaultIfEmpty(GainOptions[0]).Max();
        }

        /// <summary>
        /// Writes the new recordings and adds each to TI.dat, at the depth of its sensors.
        /// </summary>
        public virtual void SaveVsAcquire()
        {
            if (unsaved.Count == 0 || ReportDataSource.CurrentTest == null)
            {
                return;
            }
            string testPath = Path.Combine(ReportDataSource.SiteFolder, ReportDataSource.CurrentTest.FolderName);
            // TI.dat is loaded once, changed for each recording and written once after the loop.
            ListaElaborazioniTrueInterval tiList = ReportDataSource.LoadElabTI(WaveType);
            foreach (SeismicData sismogramma in unsaved)
            {
                ReportDataSource.SaveVxSismogramma(sismogramma, testPath, WaveType);
                double z = sismogramma.Zs;
                // A depth is matched by exact equality of the double Z; any other value starts a
                // new processing.
                ElaborazioneTrueInterval tielab = tiList.Processings.FirstOrDefault(x => x.Z == z);
                if (tielab == null)
                {
                    tielab = new ElaborazioneTrueInterval { Z = z };
                    tiList.Processings.Add(tielab);
                }
                // The recording is processed again for TI.dat; EvalV gives DeltaS and DeltaT for
                // the entry.
                sismogramma.PrepareElabData();
                sismogramma.CalcMeansAndVoltage();
                sismogramma.EvalV();
                // Trigger type 2 is stored as "n" with no DeltaT. Otherwise the first recording at
                // a depth gets "g*" and later ones get "g".
                tielab.Sismogrammi.Add(new SismogrammaTrueInterval
                {
                    FileNumber = sismogramma.ID,
                    Selection = sismogramma.TriggerType == 2 ? "n" : tielab.Sismogrammi.Count == 0 ? "g*" : "g",
                    DeltaS = sismogramma.DeltaS,
                    DeltaT = sismogramma.TriggerType == 2 ? (double?)null : sismogramma.DeltaT,
                    ElabParams = sismogramma.ElabParams.Copy()
                });
            }
            // Processings are kept sorted by depth, so new depths fall into order before the
            // write.
            tiList.Processings = tiList.Processings.OrderBy(x => x.Z).ToList();
            ReportDataSource.SaveElabTI(tiList, WaveType);
            AfterSave();
        }

        /// <summary>
        /// Shared with the pseudo interval subclass. It empties the unsaved list, clears the dirty
        /// flags here and in the main view, resets the chart cache and moves focus to the acquire
        /// button.
        /// </summary>
        protected void AfterSave()
        {
            unsaved.Clear();
            IsDirty = false;
            SaveCommand.RaiseCanExecuteChanged();
            MainViewModel.SetDirtyBit(false);
            Sdmt.View.Charts.Box.ResetChartCache(false);
            Messenger.Default.Send(new ChangeFocus { FocusElement = "acquisisci" });
        }

        /// <summary>
        /// The live list, not a copy, so a subclass's save iterates exactly the recordings
        /// AfterSave will clear.
        /// </summary>
        protected List<SeismicData> Unsaved
        {
            get { return unsaved; }
        }
    }
}
