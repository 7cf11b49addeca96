using System;
using System.Linq;
using GalaSoft.MvvmLight.Command;
using Sdmt.BusinessObjects;
using Sdmt.Model;

namespace Sdmt.ViewModel
{
    /// <summary>
    /// DMT acquisition page. It shows the test's readings like the processing page and adds the
    /// instrument: each pressure sample with its contact flag comes from SerialPortService, and
    /// the contact changes give the readings A (contact opens), B (contact closes) and, when read,
    /// C (contact closes again after leaving B, while the membrane deflates) at the acquisition
    /// depth.
    /// </summary>
    public class DmtAcquireViewModel : DmtElabViewModel
    {
        private DmtSampleReader reader;
        private SerialPortInfo serialPort;
        private double depthStep;
        private double? acquisitionDepth;
        private double? pressure;
        private bool readC;
        private bool openInclination;
        private bool isAcquiring;
        private bool? lastContact;
        private int readingStep;
        private DmtElabItem acquiredItem;

        public DmtAcquireViewModel()
        {
            Name = "AcquisizioneDMT";
            LoadSerialsCommand = new RelayCommand(LoadSerialsAndData);
            StartCommand = new RelayCommand(StartAcquisition);
            StopCommand = new RelayCommand(StopAcquisition);
        }

        public RelayCommand LoadSerialsCommand { get; private set; }
        public RelayCommand StartCommand { get; private set; }
        public RelayCommand StopCommand { get; private set; }

        public SerialPortInfo SerialPort
        {
            get { return serialPort; }
            set { Set(ref serialPort, value); }
        }

        public double DepthStep
        {
            get { return depthStep; }
            set { Set(ref depthStep, value); }
        }

        /// <summary>
        /// Depth of the next reading, not yet in the grid.
        /// </summary>
        public double? AcquisitionDepth
        {
            get { return acquisitionDepth; }
            set { Set(ref acquisitionDepth, value); }
        }

        /// <summary>
        /// Last pressure read from the instrument, in kPa.
        /// </summary>
        public double? Pressure
        {
            get { return pressure; }
            set { Set(ref pressure, value); }
        }

        public bool ReadC
        {
            get { return readC; }
            set { Set(ref readC, value); }
        }

        public bool OpenInclination
        {
            get { return openInclination; }
            set { Set(ref openInclination, value); }
        }

        public bool IsAcquiring
        {
            get { return isAcquiring; }
            set { Set(ref isAcquiring, value); }
        }

        public override string SaveData()
        {
            StopAcquisition();
            return base.SaveData();
        }

        private DmtSampleReader Reader
        {
            get { return reader ?? (reader = new DmtSampleReader(AddSample)); }
        }

        public override void Cleanup()
        {
            StopAcquisition();
            reader?.Dispose();
            reader = null;
            base.Cleanup();
        }

        /// <summary>
        /// Loads the test's readings, the options of the page and the instrument's port.
        /// </summary>
        public void LoadSerialsAndData()
        {
            DepthStep = ReportDataSource.CurrentOptions.DmtOptions.Step;
            ReadC = ShowC;
            OpenInclination = Utilities.ReadRegistryKey(RegistryKeys.DmtOpenInclination) as string == bool.TrueString;
            AcquisitionDepth = (DmtItems.Count > 0 ? DmtItems.Last().Depth : 0) + DepthStep;
            LoadSerials();
        }

        /// <summary>
        /// Keeps the first port where the surface unit answers.
        /// </summary>
        public void LoadSerials()
        {
            SerialPort = null;
            SerialPort = Reader.FindPort();
        }

        public void StartAcquisition()
        {
            if (SerialPort == null || IsAcquiring)
            {
                return;
            }
            lastContact = null;
            readingStep = 0;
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
        /// Only a change of the contact flag makes a reading. After B the blade vents: the contact
        /// opens and closes again, which gives C when C is read. Then the reading is complete: it
        /// is processed and the acquisition depth moves on by the depth step.
        /// </summary>
        public void AddSample(DmtSample sample)
        {
            Pressure = sample.Pressure;
            bool changed = lastContact.HasValue && lastContact.Value != sample.DmtContact;
            lastContact = sample.DmtContact;
            if (!changed || AcquisitionDepth == null)
            {
                return;
            }
            if (readingStep == 0 && !sample.DmtContact)
            {
                acquiredItem = DmtItems.FirstOrDefault(x => x.Depth == AcquisitionDepth.Value);
                if (acquiredItem == null)
                {
                    acquiredItem = new DmtElabItem { Depth = AcquisitionDepth.Value, Zabs = ReportDataSource.CurrentTest.Zabs - AcquisitionDepth.Value };
                    DmtItems.Add(acquiredItem);
                }
                acquiredItem.TimeStart = DateTime.Now;
                acquiredItem.A = sample.Pressure;
                acquiredItem.TimeA = 0;
                readingStep = 1;
            }
            else if (readingStep == 1 && sample.DmtContact)
            {
                acquiredItem.B = sample.Pressure;
                acquiredItem.TimeB = (DateTime.Now - acquiredItem.TimeStart.Value).TotalSeconds;
                readingStep = 2;
            }
            else if (readingStep == 2 && !sample.DmtContact)
            {
                readingStep = 4;
            }
            else if (readingStep == 4 && sample.DmtContact)
            {
                if (ReadC)
                {
                    acquiredItem.C = sample.Pressure;
                }
                readingStep = 3;
            }
            if (readingStep == 3)
            {
                acquiredItem.ElabSample(ElabDmt, DeltaA, DeltaB);
                AcquisitionDepth = acquiredItem.Depth + DepthStep;
                readingStep = 0;
                IsDirty = true;
            }
        }
    }
}
