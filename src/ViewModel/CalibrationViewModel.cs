/*
 * Loading fills CalibrationItems from the saved calibration and then looks for the instrument's
 * port. StartAcquisition resets the contact state and starts the reader, which calls AddSample for
 * each sample. AddSample steps through the contact changes, setting DeltaA and then DeltaB, and
 * passes them to AddCalibration, the same path used when the values are typed in. AddCalibration
 * appends a dated item and clears the fields. SaveCalibrationData copies the items into a new
 * CalibrazioneDmt and writes it. IsDirty is set by adding and cleared by loading and saving.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight.Command;
using Sdmt.BusinessObjects;
using Sdmt.Model;

namespace Sdmt.ViewModel
{
    /// <summary>
    /// DMT calibration page: the membrane corrections ΔA and ΔB of the current test, typed in or
    /// read from the instrument, and saved as the test's calibration file. With the instrument,
    /// the first closing of the contact gives ΔA (vacuum) and the next closing, after it opened,
    /// gives ΔB.
    /// </summary>
    public class CalibrationViewModel : MyViewModelBase
    {
        private DmtSampleReader reader;
        private SerialPortInfo serialPort;
        private ObservableCollection<CalibrazioneDmtAcquisitionItem> calibrationItems = new ObservableCollection<CalibrazioneDmtAcquisitionItem>();
        private double gaugeFontSize = 12;
        private double? pressure;
        private double? deltaA;
        private double? deltaB;
        private string comment;
        private bool isAcquiring;
        /// <summary>
        /// Null means no sample has come in since the start. The first sample only records the
        /// contact, so a contact that is already closed at the start does not count as a closing.
        /// </summary>
        private bool? lastContact;
        /// <summary>
        /// Step 0 waits for a closing, which gives ΔA. Step 1 waits for the contact to open. Step 2
        /// waits for the next closing, which gives ΔB.
        /// </summary>
        private int readingStep;

        public CalibrationViewModel()
        {
            Name = "CalibrazioneDMT";
            LoadedCommand = new RelayCommand(LoadSerialsAndData);
            StartCommand = new RelayCommand(StartAcquisition);
            StopCommand = new RelayCommand(StopAcquisition);
            AddCommand = new RelayCommand(AddCalibration);
            SaveCommand = new RelayCommand(() => SaveCalibrationData());
        }

        public RelayCommand LoadedCommand { get; private set; }
        public RelayCommand StartCommand { get; private set; }
        public RelayCommand StopCommand { get; private set; }
        public RelayCommand AddCommand { get; private set; }
        public RelayCommand SaveCommand { get; private set; }

        public SerialPortInfo SerialPort
        {
            get { return serialPort; }
            set { Set(ref serialPort, value); }
        }

        public ObservableCollection<CalibrazioneDmtAcquisitionItem> CalibrationItems
        {
            get { return calibrationItems; }
            set { Set(ref calibrationItems, value); }
        }

        public double GaugeFontSize
        {
            get { return gaugeFontSize; }
            set { Set(ref gaugeFontSize, value); }
        }

        public double? Pressure
        {
            get { return pressure; }
            set { Set(ref pressure, value); }
        }

        public double? DeltaA
        {
            get { return deltaA; }
            set { Set(ref deltaA, value); }
        }

        public double? DeltaB
        {
            get { return deltaB; }
            set { Set(ref deltaB, value); }
        }

        public string Comment
        {
            get { return comment; }
            set { Set(ref comment, value); }
        }

        public bool IsAcquiring
        {
            get { return isAcquiring; }
            set { Set(ref isAcquiring, value); }
        }

        public override string SaveData()
        {
            return SaveCalibrationData();
        }

        private DmtSampleReader Reader
        {
            // The reader is created on first use with AddSample as its callback. Cleanup disposes
            // it and sets it to null, so a later use creates a new one.
            get { return reader ?? (reader = new DmtSampleReader(AddSample)); }
        }

        public override void Cleanup()
        {
            // Stopping first resets IsAcquiring and Pressure. The null checks cover a reader that
            // was never created.
            StopAcquisition();
            reader?.Dispose();
            reader = null;
            base.Cleanup();
        }

        public void LoadSerialsAndData()
        {
            LoadCalibrationData();
            LoadSerials();
        }

        public void LoadCalibrationData()
        {
            CalibrazioneDmt calibration = ReportDataSource.LoadDmtCalibration() ?? new CalibrazioneDmt();
            CalibrationItems = new ObservableCollection<CalibrazioneDmtAcquisitionItem>(calibration.Calibrazioni.Select(x =>
                new CalibrazioneDmtAcquisitionItem { Date = x.Date, DeltaA = x.DeltaA, DeltaB = x.DeltaB, Comment = x.Comment }));
            // Replacing the whole list is a load, not an edit, so nothing is left to save.
            IsDirty = false;
        }

        public string SaveCalibrationData()
        {
            CalibrazioneDmt calibration = new CalibrazioneDmt();
            calibration.Calibrazioni.AddRange(CalibrationItems.Select(x =>
                new CalibrazioneDmtItem { Date = x.Date, DeltaA = x.DeltaA, DeltaB = x.DeltaB, Comment = x.Comment }));
            string error = ReportDataSource.SaveDmtCalibration(calibration);
            IsDirty = false;
            return error;
        }

        /// <summary>
        /// Adds the ΔA and ΔB shown (typed or read) as a calibration of now.
        /// </summary>
        public void AddCalibration()
        {
            // With either delta missing, nothing is added and the fields are kept.
            if (DeltaA == null || DeltaB == null)
            {
                return;
            }
            DateTime now = DateTime.Now;
            // This subtracts the millisecond part of now: at 10:15:30.742 the date moves back by
            // 742 ms.
            CalibrationItems.Add(new CalibrazioneDmtAcquisitionItem { Date = now.AddMilliseconds(-now.Millisecond), DeltaA = DeltaA.Value, DeltaB = DeltaB.Value, Comment = Comment });
            // Clearing the fields means a second Add does nothing until new values are entered or
            // read.
            DeltaA = DeltaB = null;
            Comment = null;
            IsDirty = true;
        }

        public void LoadSerials()
        {
            // Setting null first makes Set raise a change even when FindPort returns the port
            // already held.
            SerialPort = null;
            SerialPort = Reader.FindPort();
        }

        public void StartAcquisition()
        {
            // With no port found, or a reading already running, this does nothing.
            if (SerialPort == null || IsAcquiring)
            {
                return;
            }
            // Resetting here keeps the contact state and step of an earlier run from carrying
            // over.
            lastContact = null;
            readingStep = 0;
            DeltaA = DeltaB = null;
            IsAcquiring = true;
            Reader.Start(SerialPort);
        }

        public void StopAcquisition()
        {
            reader?.Stop();
            IsAcquiring = false;
            Pressure = null;
        }

        public void AddSample(DmtSample sample)
        {
            Pressure = sample.Pressure;
            bool changed = lastContact.HasValue && lastContact.Value != sample.DmtContact;
            lastContact = sample.DmtContact;
            if (!changed)
            {
                return;
            }
            // Example: contact false then true sets ΔA to the pressure at that closing. The next
            // false moves to step 2, and the next true sets ΔB, returns to step 0 and adds the
            // calibration. A change that does not match the current step, such as an opening at
            // step 0, is ignored.
            if (readingStep == 0 && sample.DmtContact)
            {
                DeltaA = sample.Pressure;
                readingStep = 1;
            }
            else if (readingStep == 1 && !sample.DmtContact)
            {
                readingStep = 2;
            }
            else if (readingStep == 2 && sample.DmtContact)
            {
                DeltaB = sample.Pressure;
                readingStep = 0;
                // The acquisition keeps running after this. Because AddCalibration clears both
                // deltas, the next closing starts a new ΔA.
                AddCalibration();
            }
        }
    }
}
