/*
 * Drives a page that reads a probe's inclinometers over a serial port, shows live angles, records
 * one reading per depth and saves the readings through ReportDataSource. LoadedCommand runs
 * LoadSerialsAndData, which resets state, picks the first port where CheckSchedaUp succeeds, reads
 * the DeviceConfiguration for zero offsets and hardware version, and loads stored readings into
 * InclItems (stored order) and ChartInclItems (sorted by Z). StartAcquisition opens the port and
 * calls InclStart. Samples then come through the InclArrived event to InclSampleReceived, which
 * averages a rolling buffer, updates Angle1, Angle2 and the offsets, and keeps the result in
 * liveReading. RecordInclination stamps either that live reading or a single direct read with
 * Depth and sets IsDirty; SaveInclination or Reload ends the edit. The serial service sits in a
 * static field shared by every instance and is created on demand by InitViewModel or LoadSerials.
 */
using Sdmt.BusinessObjects;
using Sdmt.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Threading;
using Sdmt.Properties;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

namespace Sdmt.ViewModel
{
    public class InclinationViewModel : MyViewModelBase, IDisposable
    {
        /// <summary>
        /// Releases the shared static service and nulls the field, so the next InitViewModel or
        /// LoadSerials builds a new one and subscribes to its InclArrived event again.
        /// </summary>
        public void Dispose()
        {
            if (serialPortService != null)
            {
                serialPortService.Dispose();
                serialPortService = null;
            }
        }

        #region Cleanup

        /// <summary>
        /// Cleans up the viewmodels
        /// </summary>
        public override void Cleanup()
        {
            // StopAcquisition sends InclStop only while the port is open, so it has to run before
            // CloseSerialAndData stops the service and before Dispose releases it.
            StopAcquisition();
            CloseSerialAndData();
            Dispose();
            base.Cleanup();
        }

        /// <summary>
        /// Saves the viewmodel data
        /// </summary>
        /// <returns>The ErrorMessage</returns>
        public override string SaveData()
        {
            // Always returns null, so callers never get an error message from here;
            // SaveInclination does nothing when no list or collection is loaded.
            SaveInclination();
            return null;
        }


        #endregion

        #region Propriety

        #region ShowGrid
        /// <summary>
        /// The <see cref="ShowGrid" /> property's name.
        /// </summary>
        private const string ShowGridPropertyName = "ShowGrid";

        private bool showGrid = true;

        /// <summary>
        /// Sets and gets the ShowGrid property.
        /// Changes to that property's value raise the PropertyChanged event.
        /// </summary>
        public bool ShowGrid
        {
            get
            {
                return showGrid;
            }

            set
            {
                // An equal value returns early, so no PropertyChanged is raised when nothing
                // changes; the other hand-written properties in this region use the same guard.
                if (showGrid == value)
                {
                    return;
                }

                showGrid = value;
                RaisePropertyChanged(ShowGridPropertyName);
            }
        }
        #endregion

        #region GraphBackgroundColor
        /// <summary>
        /// The <see cref="GraphBackgroundColor" /> property's name.
        /// </summary>
        private const string GraphBackgroundColorPropertyName = "GraphBackgroundColor";

        private string graphBackgroundColor = "White";

        /// <summary>
        /// Sets and gets the GraphBackgroundColor property.
        /// Changes to that property's value raise the PropertyChanged event.
        /// </summary>
        public String GraphBackgroundColor
        {
            get
            {
                return graphBackgroundColor;
            }

            set
            {
                if (graphBackgroundColor == value)
                {
                    return;
                }

                graphBackgroundColor = value;
                RaisePropertyChanged(GraphBackgroundColorPropertyName);
            }
        }
        #endregion

        #region MinIncl
        /// <summary>
        /// The <see cref="MinIncl" /> property's name.
        /// </summary>
        private const string MinInclPropertyName = "MinIncl";

        /// <summary>
        /// Starts at -20, which is the narrowest lower bound InclinationScale ever sets.
        /// </summary>
        private double minIncl = -20;

        /// <summary>
        /// Sets and gets the MinIncl property.
        /// Changes to that property's value raise the PropertyChanged event.
        /// </summary>
        public double MinIncl
        {
            get
            {
                return minIncl;
            }

            set
            {
                if (minIncl == value)
                {
                    return;
                }

                minIncl = value;
                RaisePropertyChanged(MinInclPropertyName);
            }
        }
        #endregion

        #region MaxIncl
        /// <summary>
        /// The <see cref="MaxIncl" /> property's name.
        /// </summary>
        private const string MaxInclPropertyName = "MaxIncl";

        /// <summary>
        /// Starts at 20, which is the narrowest upper bound InclinationScale ever sets.
        /// </summary>
        private double maxIncl = 20;

        /// <summary>
        /// Sets and gets the MaxIncl property.
        /// Changes to that property's value raise the PropertyChanged event.
        /// </summary>
        public double MaxIncl
        {
            get
            {
                return maxIncl;
            }

            set
            {
                if (maxIncl == value)
                {
                    return;
                }

                maxIncl = value;
                RaisePropertyChanged(MaxInclPropertyName);
            }
        }
        #endregion

        #region BufferSize
        /// <summary>
        /// The <see cref="BufferSize" /> property's name.
        /// </summary>
        private const string BufferSizePropertyName = "BufferSize";

        /// <summary>
        /// Number of samples averaged by InclSampleReceived. StartAcquisition reads it when it
        /// allocates InclBuffer, so a new value only takes effect at the next start.
        /// </summary>
        private int bufferSize = 75;

        /// <summary>
        /// Sets and gets the BufferSize property.
        /// Changes to that property's value raise the PropertyChanged event.
        /// </summary>
        public int BufferSize
        {
            get
            {
                return bufferSize;
            }

            set
            {
                if (bufferSize == value)
                {
                    return;
                }
                bufferSize = value;
                RaisePropertyChanged(BufferSizePropertyName);
            }
        }

        #endregion

        /// <summary>
        /// Ring of the latest raw samples, allocated by StartAcquisition. Slots stay null until
        /// written, and the averages skip them.
        /// </summary>
        private Inclinazione[] InclBuffer { get; set; }

        #region AcquireEnabled
        /// <summary>
        /// The <see cref="AcquireEnabled" /> property's name.
        /// </summary>
        private const string AcquireEnabledPropertyName = "AcquireEnabled";

        /// <summary>
        /// True while idle; StartAcquisition clears it and StopAcquisition and InitViewModel set it
        /// again.
        /// </summary>
        private bool acquireEnabled = true;

        /// <summary>
        /// Sets and gets the AcquireEnabled property.
        /// Changes to that property's value raise the PropertyChanged event.
        /// </summary>
        public bool AcquireEnabled
        {
            get
            {
                return acquireEnabled;
            }

            set
            {
                if (acquireEnabled == value)
                {
                    return;
                }

                acquireEnabled = value;
                RaisePropertyChanged(AcquireEnabledPropertyName);
            }
        }
        #endregion

        #region AcquireStatus
        /// <summary>
        /// The <see cref="AcquireStatus" /> property's name.
        /// </summary>
        private const string AcquireStatusPropertyName = "AcquireStatus";

        /// <summary>
        /// True while the live reading runs. RecordInclination uses it to choose between copying
        /// the live average and doing a one-shot read.
        /// </summary>
        private bool acquireStatus = false;

        /// <summary>
        /// Sets and gets the AcquireStatus property.
        /// Changes to that property's value raise the PropertyChanged event.
        /// </summary>
        public bool AcquireStatus
        {
            get
            {
                return acquireStatus;
            }

            set
            {
                if (acquireStatus == value)
                {
                    return;
                }

                acquireStatus = value;
                RaisePropertyChanged(AcquireStatusPropertyName);
            }
        }
        #endregion

        #region ShowNeedle
        /// <summary>
        /// The <see cref="ShowNeedle" /> property's name.
        /// </summary>
        private const string ShowNeedlePropertyName = "ShowNeedle";

        private bool showNeedle = false;

        /// <summary>
        /// Sets and gets the ShowNeedle property.
        /// Changes to that property's value raise the PropertyChanged event.
        /// </summary>
        public bool ShowNeedle
        {
            get
            {
                return showNeedle;
            }

            set
            {
                if (showNeedle == value)
                {
                    return;
                }

                showNeedle = value;
                RaisePropertyChanged(ShowNeedlePropertyName);
            }
        }
        #endregion

        #region Angle1
        /// <summary>
        /// The <see cref="Angle1" /> property's name.
        /// </summary>
        private const string Angle1PropertyName = "Angle1";

        /// <summary>
        /// Null means no live angle is shown; InitViewModel and StopAcquisition clear it and
        /// InclSampleReceived fills it.
        /// </summary>
        private double? angle1;

        /// <summary>
        /// Sets and gets the Angle1 property.
        /// Changes to that property's value raise the PropertyChanged event.
        /// </summary>
        public double? Angle1
        {
            get
            {
                return angle1;
            }

            set
            {
                if (angle1 == value)
                {
                    return;
                }

                angle1 = value;
                RaisePropertyChanged(Angle1PropertyName);
            }
        }
        #endregion

        #region Angle2
        /// <summary>
        /// The <see cref="Angle2" /> property's name.
        /// </summary>
        private const string Angle2PropertyName = "Angle2";

        private double? angle2;

        /// <summary>
        /// Sets and gets the Angle2 property.
        /// Changes to that property's value raise the PropertyChanged event.
        /// </summary>
        public double? Angle2
        {
            get
            {
                return angle2;
            }

            set
            {
                if (angle2 == value)
                {
                    return;
                }

                angle2 = value;
                RaisePropertyChanged(Angle2PropertyName);
            }
        }
        #endregion

        #region ProbeVersion
        /// <summary>
        /// The <see cref="ProbeVersion" /> property's name.
        /// </summary>
        private const string ProbeVersionPropertyName = "ProbeVersion";

        /// <summary>
        /// Set from DeviceConfiguration.DownHwVersion, or from the SDMT value of each live sample.
        /// </summary>
        private int? probeVersion;

        /// <summary>
        /// Sets and gets the ProbeVersion property.
        /// Changes to that property's value raise the PropertyChanged event.
        /// </summary>
        public int? ProbeVersion
        {
            get
            {
                return probeVersion;
            }

            set
            {
                if (probeVersion == value)
                {
                    return;
                }

                probeVersion = value;
                RaisePropertyChanged(ProbeVersionPropertyName);
            }
        }
        #endregion

        #region OffsetX
        /// <summary>
        /// The <see cref="OffsetX" /> property's name.
        /// </summary>
        private const string OffsetXPropertyName = "OffsetX";

        /// <summary>
        /// Raw zero offsets come from the device configuration or from each live sample. When all
        /// three are -1, the probe is reported as not initialized.
        /// </summary>
        private int? offsetX;

        /// <summary>
        /// Sets and gets the OffsetX property.
        /// Changes to that property's value raise the PropertyChanged event.
        /// </summary>
        public int? OffsetX
        {
            get
            {
                return offsetX;
            }

            set
            {
                if (offsetX == value)
                {
                    return;
                }

                offsetX = value;
                RaisePropertyChanged(OffsetXPropertyName);
            }
        }
        #endregion

        #region OffsetY
        /// <summary>
        /// The <see cref="OffsetY" /> property's name.
        /// </summary>
        private const string OffsetYPropertyName = "OffsetY";

        private int? offsetY;

        /// <summary>
        /// Sets and gets the OffsetY property.
        /// Changes to that property's value raise the PropertyChanged event.
        /// </summary>
        public int? OffsetY
        {
            get
            {
                return offsetY;
            }

            set
            {
                if (offsetY == value)
                {
                    return;
                }

                offsetY = value;
                RaisePropertyChanged(OffsetYPropertyName);
            }
        }
        #endregion

        #region OffsetZ
        /// <summary>
        /// The <see cref="OffsetZ" /> property's name.
        /// </summary>
        private const string OffsetZPropertyName = "OffsetZ";

        private int? offsetZ;

        /// <summary>
        /// Sets and gets the OffsetZ property.
        /// Changes to that property's value raise the PropertyChanged event.
        /// </summary>
        public int? OffsetZ
        {
            get
            {
                return offsetZ;
            }

            set
            {
                if (offsetZ == value)
                {
                    return;
                }

                offsetZ = value;
                RaisePropertyChanged(OffsetZPropertyName);
            }
        }
        #endregion

        #region OffsetAngle1
        /// <summary>
        /// Gets the OffsetAngle1 property.
        /// </summary>
        public double OffsetAngle1
        {

            get
            {
                // Tilt in degrees, atan(X / |Z|). Example: OffsetX 100, OffsetZ -1000 gives
                // atan(0.1) ≈ 0.0997 rad ≈ 5.71°. The absolute value of Z keeps the sign of the
                // result that of X. It returns 0 when an offset is missing or Z is 0, so it never
                // divides by zero. The OffsetX, OffsetY and OffsetZ setters raise PropertyChanged
                // only for their own names, not for this value.
                if (!(OffsetX == null || OffsetZ == null || OffsetZ == 0))
                    return Utilities.RadToDeg(Math.Atan((double)OffsetX.Value / Math.Abs(OffsetZ.Value)));
                else
                    return 0;
            }
        }
        #endregion
        #region OffsetAngle2
        public double OffsetAngle2
        {

            get
            {
                // Same as OffsetAngle1 but on the Y axis: atan(Y / |Z|) in degrees, or 0 when Y or
                // Z is missing or Z is 0.
                if (!(OffsetY == null || OffsetZ == null || OffsetZ == 0))
                    return Utilities.RadToDeg(Math.Atan((double)OffsetY.Value / Math.Abs(OffsetZ.Value)));
                else
                    return 0;
            }
        }
        #endregion
        #region OffsetAngle
        public double OffsetAngle
        {

            get
            {
                // Total tilt from the horizontal magnitude: atan(√(X² + Y²) / |Z|). Example: X
                // 300, Y 400, Z 1000 gives 500 / 1000, so atan(0.5) ≈ 26.57°. The casts to double
                // before multiplying keep large integer offsets from overflowing int.
                if (!(OffsetX == null || OffsetY == null || OffsetZ == null || OffsetZ == 0))
                    return Utilities.RadToDeg(Math.Atan(Math.Sqrt((double)OffsetX.Value * OffsetX.Value + (double)OffsetY.Value * OffsetY.Value) / Math.Abs(OffsetZ.Value)));
                else
                    return 0;
            }
        }
        #endregion

        #region InclItems
        /// <summary>
        /// The <see cref="InclItems" /> property's name.
        /// </summary>
        private const string InclItemsPropertyName = "InclItems";

        /// <summary>
        /// The list that SaveInclination writes, in stored or recorded order. After
        /// LoadInclination, ChartInclItems holds separate copies. RecordInclination and SetZRef
        /// instead rebuild ChartInclItems from the same objects held here.
        /// </summary>
        private ObservableCollection<Inclinazione> inclItems;

        /// <summary>
        /// Sets and gets the InclItems property.
        /// Changes to that property's value raise the PropertyChanged event.
        /// </summary>
        public ObservableCollection<Inclinazione> InclItems
        {
            get
            {
                return inclItems;
            }

            set
            {
                if (inclItems == value)
                {
                    return;
                }
                inclItems = value;
                RaisePropertyChanged(InclItemsPropertyName);
            }
        }
        #endregion
        #region ChartInclItems
        /// <summary>
        /// The <see cref="ChartInclItems" /> property's name.
        /// </summary>
        private const string ChartInclItemsPropertyName = "ChartInclItems";

        /// <summary>
        /// Readings sorted by Z for the chart. Replacing the whole collection raises
        /// PropertyChanged, so bindings pick up the new instance.
        /// </summary>
        private ObservableCollection<Inclinazione> chartInclItems;

        /// <summary>
        /// Sets and gets the ChartInclItems property.
        /// Changes to that property's value raise the PropertyChanged event.
        /// </summary>
        public ObservableCollection<Inclinazione> ChartInclItems
        {
            get
            {
                return chartInclItems;
            }

            set
            {
                if (chartInclItems == value)
                {
                    return;
                }
                chartInclItems = value;
                RaisePropertyChanged(ChartInclItemsPropertyName);
            }
        }
        #endregion

        #region ShowLine
        /// <summary>
        /// The <see cref="ShowLine" /> property's name.
        /// </summary>
        private const string ShowLinePropertyName = "ShowLine";

        /// <summary>
        /// Set by UpdateOptions: true only when the graphic options' SeriesType is 1.
        /// </summary>
        private bool showLine;

        /// <summary>
        /// Sets and gets the ShowLine property.
        /// Changes to that property's value raise the PropertyChanged event.
        /// </summary>
        public bool ShowLine
        {
            get
            {
                return showLine;
            }
            set
            {
                if (showLine == value)
                {
                    return;
                }
                showLine = value;
                RaisePropertyChanged(ShowLinePropertyName);
            }
        }
        #endregion

        #region ListaInclinazioni
        /// <summary>
        /// The <see cref="ListaInclinazioni" /> property's name.
        /// </summary>
        private const string ListaInclinazioniPropertyName = "ListaInclinazioni";

        private ListaInclinazioni listaInclinazioni;

        /// <summary>
        /// Sets and gets the ListaInclinazioni property.
        /// Changes to that property's value raise the PropertyChanged event.
        /// </summary>
        public ListaInclinazioni ListaInclinazioni
        {
            get
            {
                return listaInclinazioni;
            }
            set
            {
                if (listaInclinazioni == value)
                {
                    return;
                }
                listaInclinazioni = value;
                RaisePropertyChanged(ListaInclinazioniPropertyName);
            }
        }
        #endregion

        /// <summary>
        /// Static, so every instance of this view model shares one service and one InclArrived
        /// subscription.
        /// </summary>
        private static SerialPortService serialPortService;
        #region SerialPort
        /// <summary>
        /// The <see cref="SerialPort" /> property's name.
        /// </summary>
        private const string SerialPortPropertyName = "SerialPort";

        /// <summary>
        /// The port picked by LoadSerials, or null when no port answered. Most serial steps in this
        /// class are skipped while it is null.
        /// </summary>
        private SerialPortInfo serialPort;

        /// <summary>
        /// Sets and gets the SerialPort property.
        /// Changes to that property's value raise the PropertyChanged event.
        /// </summary>
        public SerialPortInfo SerialPort
        {
            get
            {
                return serialPort;
            }

            set
            {
                if (serialPort == value)
                {
                    return;
                }
                serialPort = value;
                RaisePropertyChanged(SerialPortPropertyName);
            }
        }
        #endregion

        #region DeviceConfiguration
        /// <summary>
        /// The <see cref="DeviceConfiguration" /> property's name.
        /// </summary>
        private const string DeviceConfigurationPropertyName = "DeviceConfiguration";

        /// <summary>
        /// Gives the zero offsets and DownHwVersion that readings are stamped with. Live samples
        /// are ignored while it is null.
        /// </summary>
        private DeviceConfiguration deviceConfiguration;

        /// <summary>
        /// Sets and gets the DeviceConfiguration property.
        /// Changes to that property's value raise the PropertyChanged event.
        /// </summary>
        public DeviceConfiguration DeviceConfiguration
        {
            get
            {
                return deviceConfiguration;
            }

            set
            {
                if (deviceConfiguration == value)
                {
                    return;
                }
                deviceConfiguration = value;
                RaisePropertyChanged(DeviceConfigurationPropertyName);
            }
        }
        #endregion

        #endregion

        #region Commands

        #region LoadedCommand
        private RelayCommand loadedCommand;

        /// <summary>
        /// Gets the LoadedCommand.
        /// </summary>
        public RelayCommand LoadedCommand
        {
            get
            {
                // Each command is created once, on first access, and then reused.
                return loadedCommand
                    ?? (loadedCommand = new RelayCommand(LoadSerialsAndData));
            }
        }
        #endregion

        #region AcquireCommand
        private RelayCommand acquireCommand;

        /// <summary>
        /// Gets the AcquireCommand.
        /// </summary>
        public RelayCommand AcquireCommand
        {
            get
            {
                return acquireCommand
                    ?? (acquireCommand = new RelayCommand(StartAcquisition));
            }
        }
        #endregion

        #region RecordCommand
        private RelayCommand recordCommand;
        /// <summary>
        /// Backing field for Depth. While it is null, RecordInclination returns without doing
        /// anything.
        /// </summary>
        private double? depth;

        /// <summary>
        /// Gets the RecordCommand: records the probe's inclination at Depth.
        /// </summary>
        public RelayCommand RecordCommand
        {
            get
            {
                return recordCommand
                    ?? (recordCommand = new RelayCommand(RecordInclination));
            }
        }

        /// <summary>
        /// The depth of the probe, where the next reading is recorded.
        /// </summary>
        public double? Depth
        {
            get { return depth; }
            // Set updates the field and notifies only when the value changes.
            set { Set(ref depth, value); }
        }
        #endregion

        #region StopCommand
        private RelayCommand stopCommand;

        /// <summary>
        /// Gets the StopCommand.
        /// </summary>
        public RelayCommand StopCommand
        {
            get
            {
                return stopCommand
                    ?? (stopCommand = new RelayCommand(StopAcquisition));
            }
        }
        #endregion

        #region ChangeOffsetCommand
        private RelayCommand changeOffsetCommand;

        /// <summary>
        /// Gets the ChangeOffsetCommand.
        /// </summary>
        public RelayCommand ChangeOffsetCommand
        {
            get
            {
                return changeOffsetCommand
                    ?? (changeOffsetCommand = new RelayCommand(ChangeOffset));
            }
        }
        #endregion

        #region SaveCommand
        private RelayCommand saveCommand;

        /// <summary>
        /// Gets the SaveCommand.
        /// </summary>
        public RelayCommand SaveCommand
        {
            get
            {
                return saveCommand
                    ?? (saveCommand = new RelayCommand(SaveInclination));
            }
        }
        #endregion

        #region CancelCommand
        private RelayCommand cancelCommand;

        /// <summary>
        /// Gets the CancelCommand.
        /// </summary>
        public RelayCommand CancelCommand
        {
            get
            {
                // Cancel reloads the stored readings, which discards unsaved records, removals and
                // depth changes.
                return cancelCommand
                    ?? (cancelCommand = new RelayCommand(Reload));
            }
        }
        #endregion

        #endregion

        private void Reload()
        {
            // Reload repeats the loading steps of LoadSerialsAndData but leaves the port and
            // device state alone, then clears IsDirty.
            LoadInclination();
            InclinationScale();
            IsDirty = false;
        }

        private void OptionsChanged(OptionsChangedMessage msg)
        {
            // Only the "Changed" content refreshes the options; any other content is ignored.
            if (msg.Content == "Changed")
            {
                UpdateOptions();
            }
        }

        #region Constructors
        public InclinationViewModel()
        {
        }
        #endregion

        #region LoadingAndSaving

        /// <summary>
        /// Executes the ViewModel initialization and the serial port initialization
        /// </summary>
        public void LoadSerialsAndData()
        {
            // Clearing the old instances matters for ChartInclItems: when the test has no
            // readings, LoadInclination does not replace it, and this is what empties the chart.
            if (InclItems != null)
                InclItems.Clear();
            if (ChartInclItems != null)
                ChartInclItems.Clear();
            // InitViewModel runs first because it nulls DeviceConfiguration and ensures the
            // service exists; LoadSerials depends on both to read the configuration.
            InitViewModel();
            LoadSerials();
            LoadInclination();
            // The scale comes after loading so it is fitted to the loaded angles.
            InclinationScale();
            // Lets ShowLine follow later changes to the graphic options.
            Messenger.Default.Register<OptionsChangedMessage>(this, OptionsChanged);
            // Covers the case where LoadSerials found a port but left without a configuration; it
            // gives the configuration one more read.
            if ((DeviceConfiguration == null) && (SerialPort != null))
            {
                serialPortService.SetPortNumber(SerialPort.DeviceID);
                serialPortService.OpenSerialPort();
                DeviceConfiguration = serialPortService.GetConfiguration();
                serialPortService.CloseSerialPort();
            }
            if (DeviceConfiguration != null)
            {
                OffsetX = DeviceConfiguration.ZeroIX;
                OffsetY = DeviceConfiguration.ZeroIY;
                OffsetZ = DeviceConfiguration.ZeroIZ;
                ProbeVersion = DeviceConfiguration.DownHwVersion;
                // All three zeros at -1 mean the probe was never zeroed, so an error box is shown.
                if (OffsetX == -1 && OffsetY == -1 && OffsetZ == -1)
                {
                    Messenger.Default.Send(new ShowMessageBoxMessage {Header = Testi.Error, Content = Testi.InclMissingInitialization, Icon = MessageBoxImage.Hand });
                }
            }
        }

        /// <summary>
        /// Saves the data
        /// </summary>
        public void SaveInclination()
        {
            // Copies InclItems in its current order into the list before saving. It skips the save
            // entirely when nothing has been loaded.
            if (ListaInclinazioni != null && inclItems != null)
            {
                ListaInclinazioni.Inclinazioni = inclItems.ToList();
                ReportDataSource.SaveInclinazioni(ListaInclinazioni);
                // The test now has (or no longer has) readings to load next time.
                ReportDataSource.CurrentTest.HasInclination = ReportDataSource.CheckInclination();
                // Cleared only when a save actually happened.
                IsDirty = false;
            }
        }

        #endregion
        #region Serials
        /// <summary>
        /// Inizializza il viewmodel
        /// </summary>
        public void InitViewModel()
        {
            // Puts the page back to idle with no angles, offsets or configuration shown, ready for
            // LoadSerials to fill them again.
            AcquireEnabled = true;
            AcquireStatus = false;
            Angle1 = null;
            Angle2 = null;
            ProbeVersion = null;
            OffsetX = null;
            OffsetY = null;
            OffsetZ = null;
            DeviceConfiguration = null;
            UpdateOptions();

            // The service is built only once per static lifetime. Removing the handler before
            // adding it keeps InclSampleReceived attached exactly once.
            if (serialPortService == null)
            {
                serialPortService = new SerialPortService(new ThreadRunner(), true);
                serialPortService.InclArrived -= InclSampleReceived;
                serialPortService.InclArrived += InclSampleReceived;
            }
        }


        private void UpdateOptions()
        {
            // Reads the current options on each call, so it also serves as the OptionsChanged
            // response.
            ShowLine = ReportDataSource.CurrentOptions.GraphicOptions.SeriesType == 1;
        }

        /// <summary>
        /// Legge l'elenco delle porte seriali disponibili
        /// </summary>
        public void LoadSerials()
        {
            // Clears the previous pick and waits 100 ms before scanning the ports again.
            SerialPort = null;
            Thread.Sleep(100);

            // Same lazy creation as in InitViewModel, so LoadSerials also works when called on its
            // own.
            if (serialPortService == null)
            {
                serialPortService = new SerialPortService(new ThreadRunner(), true);
                serialPortService.InclArrived -= InclSampleReceived;
                serialPortService.InclArrived += InclSampleReceived;
            }
            // The first port where CheckSchedaUp succeeds is kept. Every branch after that point
            // leaves the loop, so later ports are never checked.
            foreach (var p in SerialPortInfo.GetSerialPorts())
            {
                if (serialPortService.CheckSchedaUp(p.DeviceID))
                {
                    SerialPort = p;
                    // A configuration that is already known is not read again.
                    if ((DeviceConfiguration != null) || (SerialPort == null))
                        break;
                    serialPortService.SetPortNumber(SerialPort.DeviceID);
                    serialPortService.OpenSerialPort();
                    DeviceConfiguration = serialPortService.GetConfiguration();
                    serialPortService.CloseSerialPort();
                    // If reading the configuration fails, the port stays selected but the offsets
                    // stay null.
                    if (DeviceConfiguration == null)
                        break;
                    OffsetX = DeviceConfiguration.ZeroIX;
                    OffsetY = DeviceConfiguration.ZeroIY;
                    OffsetZ = DeviceConfiguration.ZeroIZ;
                    ProbeVersion = DeviceConfiguration.DownHwVersion;
                    // Any zero other than -1 counts as initialized. Only all three at -1 shows the
                    // error and returns.
                    if (OffsetX != -1 || OffsetY != -1 || OffsetZ != -1)
                    {
                        break;
                    }
                    Messenger.Default.Send(new ShowMessageBoxMessage { Header = Testi.Error, Content = Testi.InclMissingInitialization, Icon = MessageBoxImage.Hand });
                    return;
                }
            }
        }

        public void CloseSerialAndData()
        {
            // Stop is called only while the port is open, so calling this when nothing is open
            // does nothing.
            if (serialPortService != null && serialPortService.PortIsOpen)
                serialPortService.Stop();
        }
        #endregion

        /// <summary>
        /// Starts from an empty list, so a test without readings leaves InclItems empty and unbound
        /// to any stored data.
        /// </summary>
        public void LoadInclination()
        {
            // A fresh empty list, so SaveInclination has a target even when nothing was loaded.
            ListaInclinazioni = new ListaInclinazioni();
            InclItems = new ObservableCollection<Inclinazione>();
            Test test = ReportDataSource.CurrentTest;
            if (test != null && test.HasInclination)
            {
                ListaInclinazioni = ReportDataSource.LoadInclinazioni();
                // Deep copies sorted by Z feed the chart. OrderBy is stable, so readings with
                // equal Z keep their stored order.
                ListaInclinazioni positiveLI = new ListaInclinazioni();
                foreach(var i in ListaInclinazioni.Inclinazioni)
                {
                    positiveLI.Inclinazioni.Add(i.DeepCopy());
                }
                positiveLI.Inclinazioni = positiveLI.Inclinazioni.OrderBy(x=>x.Z).ToList();

                InclItems = new ObservableCollection<Inclinazione>();
                ChartInclItems = new ObservableCollection<Inclinazione>();
                foreach (Inclinazione incl in ListaInclinazioni.Inclinazioni)
                {
                    // Each item is a shallow copy with its angles worked out by CalcolaAngoli. Z
                    // is set again from the stored reading afterwards, so the copy keeps the
                    // stored depth.
                    Inclinazione newIncl = incl.ShallowCopy();
                    newIncl.CalcolaAngoli();
                    newIncl.Z = incl.Z;
                    InclItems.Add(newIncl);
                }
                foreach (Inclinazione incl in positiveLI.Inclinazioni)
                {
                    Inclinazione newIncl = incl.ShallowCopy();
                    newIncl.CalcolaAngoli();
                    newIncl.Z = incl.Z;
                    ChartInclItems.Add(newIncl);
                }
            }
        }


        /// <summary>
        /// Makes the chart range symmetric around zero, at least ±20 and otherwise rounded up to
        /// the next multiple of 10.
        /// </summary>
        private void InclinationScale()
        {
            double maxInclination = 20.0;
            if (inclItems != null && inclItems.Count > 0)
            {
                // Takes the absolute value of the smallest and of the largest Angle, which gives
                // the biggest magnitude at either end. Example: angles -7 and 34 give 7 and 34, so
                // 34; Ceiling(3.4) × 10 = 40, and the range becomes -40 to 40. A maximum of 12
                // stays at 20.
                double iMinX = Math.Abs(inclItems.Min(x => x.Angle));
                double iMaxX = Math.Abs(inclItems.Max(x => x.Angle));
                maxInclination = Math.Max(iMinX, iMaxX);
                if (maxInclination < 20)
                    maxInclination = 20;
                else
                    maxInclination = Math.Ceiling(maxInclination / 10) * 10;
            }
            // With no items the range is ±20.
            MinIncl = -maxInclination;
            MaxIncl = maxInclination;
        }
        #region Inclinometro
        /// <summary>
        /// Prepara la scheda per la lettura degli inclinometri
        /// </summary>
        public void StartAcquisition()
        {
            // Resets the averaging: a new buffer of BufferSize empty slots and index 0, so no
            // samples carry over from a previous run.
            AcquireEnabled = false;
            bufferIndex = 0;
            InclBuffer = new Inclinazione[BufferSize];
            // Cleared so RecordInclination cannot copy an average from an earlier run.
            liveReading = null;

            if (SerialPort != null)
            {
                serialPortService.SetPortNumber(SerialPort.DeviceID);
                serialPortService.OpenSerialPort();
                // The configuration is read before InclStart, because InclSampleReceived drops
                // samples until it is set.
                DeviceConfiguration = serialPortService.GetConfiguration();
                AcquireStatus = true;
                // Samples arrive through the InclArrived event at InclSampleReceived.
                serialPortService.InclStart(SerialPort.DeviceID);
            }
        }
        /// <summary>
        /// Ferma la lettura degli inclinometri
        /// </summary>
        public void StopAcquisition()
        {
            // InclStop is sent only while the port is open. The UI state below is reset either
            // way.
            if (serialPortService != null && serialPortService.PortIsOpen)
                serialPortService.InclStop();
            Angle1 = null;
            Angle2 = null;
            AcquireStatus = false;
            AcquireEnabled = true;
        }

        /// <summary>
        /// Esegue la calibrazione del inclinometro
        /// </summary>
        public void ChangeOffset()
        {
            // Does nothing without a configuration. The user must confirm the recalibration and
            // then confirm that the probe is vertical.
            if (DeviceConfiguration != null)
            {
                MessageBoxResult confirm = MessageBox.Show(Testi.ConfirmInclinometerRecalibration, Testi.InclinometerRecalibration, MessageBoxButton.YesNo);
                if (confirm == MessageBoxResult.Yes)
                {
                    confirm = MessageBox.Show(Testi.WhenVerticalPressOk, Testi.InclinometerRecalibration, MessageBoxButton.OKCancel);
                    if (confirm == MessageBoxResult.OK)
                    {
                        if (SerialPort != null)
                        {
                            // Reuses an already open port and opens it only when needed.
                            if (!serialPortService.PortIsOpen)
                            {
                                serialPortService.SetPortNumber(SerialPort.DeviceID);
                                serialPortService.OpenSerialPort();
                            }
                            if (serialPortService.PortIsOpen)
                            {
                                // Checks the raw reading before zeroing. It is rejected when all
                                // three zero angles are exactly 0, or when Angle1 or Angle2
                                // exceeds 5 in absolute value.
                                int[] res = serialPortService.ReadInclinometers();
                                if (res != null && res.Length >= 3)
                                {
                                    Inclinazione newIncl = new Inclinazione { ZeroIX = res[0], ZeroIY = res[1], ZeroIZ = res[2] };
                                    newIncl.CalcolaAngoliZero();
                                    if (newIncl.Angle1 == 0 && newIncl.Angle2 == 0 && newIncl.Angle == 0 ||
                                        Math.Abs(newIncl.Angle1) > 5 || Math.Abs(newIncl.Angle2) > 5)
                                        Messenger.Default.Send(new ShowMessageBoxMessage { Header = Testi.Error, Content = Testi.InvalidInclOffset, Icon = MessageBoxImage.Hand });
                                    else if (serialPortService.SetInclinometerZero())
                                    {
                                        // Waits 500 ms after SetInclinometerZero before reading
                                        // the configuration again, so the displayed offsets come
                                        // from the device.
                                        Thread.Sleep(500);
                                        DeviceConfiguration = serialPortService.GetConfiguration();
                                        if (DeviceConfiguration != null)
                                        {
                                            OffsetX = DeviceConfiguration.ZeroIX;
                                            OffsetY = DeviceConfiguration.ZeroIY;
                                            OffsetZ = DeviceConfiguration.ZeroIZ;
                                            ProbeVersion = DeviceConfiguration.DownHwVersion;
                                        }
                                    }
                                }
                                // Closes the port whether it was opened here or was already open.
                                serialPortService.CloseSerialPort();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Slot the next sample goes into. It wraps back to 0 once it reaches InclBuffer.Length.
        /// </summary>
        int bufferIndex = 0;

        /// <summary>The last averaged live reading, the one the page shows.</summary>
        private Inclinazione liveReading;
        /// <summary>
        /// Handler for InclArrived. It needs at least three values, taken as IX, IY and IZ; any
        /// extra values are ignored.
        /// </summary>
        private void InclSampleReceived(int[] inclReading)
        {
            Inclinazione newIncl = null;
            if (inclReading != null && inclReading.Length >= 3 && DeviceConfiguration != null)
            {
                InclBuffer[bufferIndex++] =new Inclinazione { IX = inclReading[0], IY = inclReading[1], IZ = inclReading[2] };
                // Example with BufferSize 75 after three samples with IX of 10, 11 and 13: the
                // null slots are skipped, the average is 11.33 and IX becomes 11.
                // Samples are skipped while DeviceConfiguration is null, because its zeros and
                // version are needed here.
                newIncl = new Inclinazione()
                {
                    IX = (int)Math.Round(InclBuffer.Where(x => x != null).Average(x => x.IX)),
                    IY = (int)Math.Round(InclBuffer.Where(x => x != null).Average(x => x.IY)),
                    IZ = (int)Math.Round(InclBuffer.Where(x => x != null).Average(x => x.IZ)),
                    DataOra = DateTime.Now,
                    SDMT = DeviceConfiguration.DownHwVersion,
                    ZeroIX = DeviceConfiguration.ZeroIX,
                    ZeroIY = DeviceConfiguration.ZeroIY,
                    ZeroIZ = DeviceConfiguration.ZeroIZ
                };
                // liveReading is what RecordInclination copies while the live reading runs.
                newIncl.CalcolaAngoli();
                liveReading = newIncl;
                // Version and offsets are refreshed from each sample, so they follow the
                // configuration read at StartAcquisition.
                ProbeVersion = newIncl.SDMT;
                Angle1 = newIncl.Angle1;
                Angle2 = newIncl.Angle2;
                OffsetX = newIncl.ZeroIX;
                OffsetY = newIncl.ZeroIY;
                OffsetZ = newIncl.ZeroIZ;
                // After the buffer fills, the index wraps and the oldest slot is overwritten.
                // Example with 75 slots: the 76th sample replaces slot 0, so the average always
                // covers the latest 75 samples.
                if (bufferIndex >= InclBuffer.Length)
                    bufferIndex = 0;
            }
        }
        /// <summary>
        /// Records one reading of the probe at Depth, one per depth: while the live reading runs,
        /// the averaged reading it shows, and otherwise one read from the probe.
        /// </summary>
        public void RecordInclination()
        {
            // Without a port or a depth, nothing is recorded and no message is shown.
            if (SerialPort == null || Depth == null)
            {
                return;
            }
            // Only one reading per depth is allowed, checked by exact equality of Z.
            if (InclItems.Any(x => x.Z == Depth.Value))
            {
                MessageBox.Show(Testi.OnePerDepth, Testi.Profondita, MessageBoxButton.OK);
                return;
            }
            Inclinazione reading;
            // The copy lets CalcolaAngoli and Z be applied to the recorded item without touching
            // liveReading. A null liveReading, with no sample yet, ends in the error below.
            if (AcquireStatus)
            {
                // The live reading polls the same port, so it goes on and its last average is kept.
                reading = liveReading?.ShallowCopy();
            }
            else
            {
                // One-shot read: open the port, read the configuration, read the inclinometers,
                // then close the port again.
                serialPortService.SetPortNumber(SerialPort.DeviceID);
                serialPortService.OpenSerialPort();
                DeviceConfiguration = serialPortService.GetConfiguration();
                reading = DeviceConfiguration == null ? null : AcquireInclinazione();
                serialPortService.CloseSerialPort();
            }
            if (reading == null)
            {
                Messenger.Default.Send(new ShowMessageBoxMessage { Header = Testi.Error, Content = Testi.NoComunicazioneCentralinaSdmt, Icon = MessageBoxImage.Hand });
                return;
            }
            // Angles are worked out again on the recorded item before its depth is set.
            reading.CalcolaAngoli();
            reading.Z = Depth.Value;
            InclItems.Add(reading);
            // The chart list is rebuilt sorted by Z from the same objects as InclItems, and the
            // scale may widen to fit the new angle.
            ChartInclItems = new ObservableCollection<Inclinazione>(InclItems.OrderBy(x => x.Z));
            InclinationScale();
            IsDirty = true;
        }

        /// <summary>
        /// Only called after DeviceConfiguration has been checked for null. It returns null when
        /// the probe gives fewer than three values, which the caller reports as a communication
        /// error.
        /// </summary>
        private Inclinazione AcquireInclinazione()
        {
            Inclinazione result = null;
            int[] res = serialPortService.ReadInclinometers();
            if (res != null && res.Length >= 3)
            {
                result = new Inclinazione {
                    IX = res[0],
                    IY = res[1],
                    IZ = res[2],
                    DataOra = DateTime.Now,
                    SDMT = DeviceConfiguration.DownHwVersion,
                    ZeroIX = DeviceConfiguration.ZeroIX,
                    ZeroIY = DeviceConfiguration.ZeroIY,
                    ZeroIZ = DeviceConfiguration.ZeroIZ };
            }
            return result;
        }

        #endregion

        #region Data modification

        public void RemoveItem(Inclinazione item)
        {
            // Asks for confirmation first. Both removals go by reference, and IsDirty keeps the
            // change pending until saved or cancelled.
            MessageBoxResult confirm = System.Windows.MessageBox.Show(Testi.ConfirmInclinationCancel, Testi.ConfermaCancellazione, MessageBoxButton.YesNo);
            if (confirm == MessageBoxResult.Yes)
            {
                InclItems.Remove(item);
                ChartInclItems.Remove(item);
                IsDirty = true;
            }
        }

        public void SetZRef(Inclinazione item)
        {
            // Null items are ignored; otherwise the new depth is asked for in a dialog.
            if (item == null)
                return;
            var vm = new DialogDoubleValue
            {
                DoubleValue = item.Z,
                Label = Testi.Profondita,
                Title = Testi.ChangeDepth,
                MeasureUnit = "[m]"
            };
            var dlg = new SetDoubleView(vm);
            // The edit is applied only when the dialog returns true and the depth actually
            // changed.
            if (dlg.ShowDialog().Value && vm.DoubleValue != item.Z)
            {
                bool present = false;
                int index = InclItems.IndexOf(item);
                // Checks every other item for the new depth, skipping the edited one, so the
                // one-reading-per-depth rule still holds.
                for (int i = 0; i < InclItems.Count; i++)
                {
                    if (i == index)
                        continue;
                    if (InclItems[i].Z == vm.DoubleValue)
                    {
                        present = true;
                        break;

                    }
                }
                if (present)
                {
                    MessageBox.Show(Testi.OnePerDepth, Testi.ChangeDepth, MessageBoxButton.OK);
                    return;
                }
                // After the new depth is set, both collections are rebuilt sorted by Z from the
                // same objects. Example: depths 1.0, 2.0 and 3.0, with 1.0 changed to 2.5, give
                // the order 2.0, 2.5, 3.0. New instances are assigned, so both properties raise
                // PropertyChanged.
                item.Z = vm.DoubleValue;
                IsDirty = true;
                List<Inclinazione> list = InclItems.OrderBy(x => x.Z).ToList();
                InclItems = new ObservableCollection<Inclinazione>();
                foreach(var incl in list)
                {
                    InclItems.Add(incl);
                }
                ChartInclItems = new ObservableCollection<Inclinazione>();
                foreach(var incl in list)
                {
                    ChartInclItems.Add(incl);
                }
            }
        }
        #endregion
    }
}
