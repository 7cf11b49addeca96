using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using GalaSoft.MvvmLight.Command;
using Sdmt.BusinessObjects;
using Sdmt.Model;

namespace Sdmt.ViewModel
{
    /// <summary>
    /// Dissipation acquisition page: a new dissipation at a depth, or one of the test's, with its
    /// A readings typed in or read from the instrument. Each opening of the contact is an A
    /// reading, timed in minutes from the start of the acquisition.
    /// </summary>
    public class DissipazioneViewModel : DissElabViewModel
    {
        private DmtSampleReader reader;
        private SerialPortInfo serialPort;
        private bool openInclination;
        private bool isAcquiring;
        private double? pressure;
        private double? newDepth;
        private int nextTimeOption;
        private double nextTimeValue = 1;
        private bool? lastContact;

        public DissipazioneViewModel()
        {
            Name = "AcquisizioneDiss";
            LoadSerialsCommand = new RelayCommand(LoadSerialsAndOptions);
            NewCommand = new RelayCommand(NewDissipazione);
            StartCommand = new RelayCommand(StartAcquisition);
            StopCommand = new RelayCommand(StopAcquisition);
        }

        public RelayCommand LoadSerialsCommand { get; private set; }
        public RelayCommand NewCommand { get; private set; }
        public RelayCommand StartCommand { get; private set; }
        public RelayCommand StopCommand { get; private set; }

        public SerialPortInfo SerialPort
        {
            get { return serialPort; }
            set { Set(ref serialPort, value); }
        }

        public bool OpenInclination
        {
            get { return openInclination; }
            set { Set(ref openInclination, value); }
        }

        /// <summary>
        /// Readings can be taken and edited once a dissipation is chosen or started.
        /// </summary>
        public bool IsAcquisitionEnabled
        {
            get { return Dissipazione != null; }
        }

        /// <summary>
        /// Keys leave the acquisition tab only while nothing is being read.
        /// </summary>
        public bool EnableKeyPress
        {
            get { return !IsAcquiring; }
        }

        public bool IsAcquiring
        {
            get { return isAcquiring; }
            set
            {
                if (Set(ref isAcquiring, value))
                {
                    RaisePropertyChanged("EnableKeyPress");
                }
            }
        }

        public double? Pressure
        {
            get { return pressure; }
            set { Set(ref pressure, value); }
        }

        /// <summary>
        /// Depth of a dissipation to start.
        /// </summary>
        public double? NewDepth
        {
            get { return newDepth; }
            set { Set(ref newDepth, value); }
        }

        /// <summary>
        /// 0: the next reading at twice the time of the last one; 1: after NextTimeValue minutes.
        /// </summary>
        public int NextTimeOption
        {
            get { return nextTimeOption; }
            set
            {
                if (Set(ref nextTimeOption, value))
                {
                    Utilities.SaveRegistryKey(RegistryKeys.DissNextTimeOption, value);
                    RaisePropertyChanged("NextReadingTime");
                }
            }
        }

        public double NextTimeValue
        {
            get { return nextTimeValue; }
            set
            {
                if (Set(ref nextTimeValue, value))
                {
                    Utilities.SaveRegistryKey(RegistryKeys.DissNextTimeValue, value);
                    RaisePropertyChanged("NextReadingTime");
                }
            }
        }

        /// <summary>
        /// Minutes from the start at which the next reading is due.
        /// </summary>
        public double? NextReadingTime
        {
            get
            {
                if (DissItems == null || DissItems.Count == 0)
                {
                    return null;
                }
                double last = DissItems.Max(x => x.T);
                return NextTimeOption == 1 ? last + NextTimeValue : Math.Max(last * 2, 0.1);
            }
        }

        private DmtSampleReader Reader
        {
            get { return reader ?? (reader = new DmtSampleReader(sample => AddSample(sample, DateTime.Now))); }
        }

        public override void Cleanup()
        {
            StopAcquisition();
            reader?.Dispose();
            reader = null;
            base.Cleanup();
        }

        public override void LoadData()
        {
            base.LoadData();
            RaisePropertyChanged("IsAcquisitionEnabled");
            RaisePropertyChanged("NextReadingTime");
        }

        public void LoadSerialsAndOptions()
        {
            OpenInclination = Utilities.ReadRegistryKey(RegistryKeys.DissOpenInclination) as string == bool.TrueString;
            double value;
            if (double.TryParse(Utilities.ReadRegistryKey(RegistryKeys.DissNextTimeOption) as string, NumberStyles.Number, Constants.CultureUS, out value))
            {
                NextTimeOption = (int)value;
            }
            if (double.TryParse(Utilities.ReadRegistryKey(RegistryKeys.DissNextTimeValue) as string, NumberStyles.Number, Constants.CultureUS, out value))
            {
                NextTimeValue = value;
            }
            LoadSerials();
        }

        public void LoadSerials()
        {
            SerialPort = null;
            SerialPort = Reader.FindPort();
        }

        /// <summary>
        /// Starts a dissipation at NewDepth; a depth that already has one opens it.
        /// </summary>
        public void NewDissipazione()
        {
            if (NewDepth == null)
            {
                return;
            }
            Dissipazione existing = Dissipazioni.FirstOrDefault(x => x.ZD == NewDepth.Value);
            if (existing == null)
            {
                existing = new Dissipazione { ZD = NewDepth.Value };
                Dissipazioni = Dissipazioni.Concat(new[] { existing }).OrderBy(x => x.ZD).ToList();
                IsDirty = true;
            }
            Dissipazione = existing;
            RaisePropertyChanged("IsAcquisitionEnabled");
        }

        /// <summary>
        /// Empties the readings of the dissipation shown.
        /// </summary>
        public void ClearDissipation()
        {
            if (Dissipazione == null)
            {
                return;
            }
            DissItems = new ObservableCollection<DissAcquisitionItem>();
            Dissipazione.TimeStart = null;
            IsDirty = true;
            RaisePropertyChanged("NextReadingTime");
        }

        public void StartAcquisition()
        {
            if (SerialPort == null || Dissipazione == null || IsAcquiring)
            {
                return;
            }
            lastContact = null;
            IsAcquiring = true;
            Reader.Start(SerialPort);
        }

        public void StopAcquisition()
        {
            reader?.Stop();
            IsAcquiring = false;
            Pressure = null;
        }

        /// <summary>
        /// The clock starts with the acquisition, at its first sample; each opening of the contact
        /// adds a reading timed from then.
        /// </summary>
        public void AddSample(DmtSample sample, DateTime time)
        {
            Pressure = sample.Pressure;
            if (Dissipazione != null && !Dissipazione.TimeStart.HasValue)
            {
                Dissipazione.TimeStart = time;
            }
            bool opened = lastContact == true && !sample.DmtContact;
            lastContact = sample.DmtContact;
            if (!opened || Dissipazione == null)
            {
                return;
            }
            int row = DissItems.Count > 0 ? DissItems.Max(x => x.RowNumber) + 1 : 1;
            DissItems.Add(new DissAcquisitionItem
            {
                RowNumber = row,
                T = (time - Dissipazione.TimeStart.Value).TotalMinutes,
                A = sample.Pressure / 100d,
                A_kPa = sample.Pressure,
                DataOra = time
            });
            Elab();
            IsDirty = true;
            RaisePropertyChanged("NextReadingTime");
        }
    }
}
