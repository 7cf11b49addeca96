/*
 * Turns the instrument's samples into load-cycle readings at one depth. The reader is created on
 * first use and passes each pressure and contact sample, on the UI thread, to AddSample. AddSample
 * ignores samples where the contact does not change, and moves a four-step state machine through
 * the A, B and C readings of one row. StartAcquisition needs a found port and a selected
 * LoadCycle. Cleanup stops the reading and disposes the reader. Each stored reading reruns the
 * inherited Elab and marks the page dirty. The next-cycle options are kept in the registry.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using GalaSoft.MvvmLight.Command;
using Sdmt.BusinessObjects;
using Sdmt.Model;

namespace Sdmt.ViewModel
{
    /// <summary>
    /// Load cycles acquisition page: cycles at a depth read from the instrument. In each cycle the
    /// contact opens at A, closes at B and, while the membrane deflates, opens and closes again at
    /// C; the times are minutes from the first reading.
    /// </summary>
    public class LoadCyclesViewModel : LoadCycleElabViewModel
    {
        /// <summary>
        /// Created by the Reader property when first needed; Cleanup disposes it and sets it back
        /// to null.
        /// </summary>
        private DmtSampleReader reader;
        private SerialPortInfo serialPort;
        private bool openInclination;
        private bool isAcquiring;
        private double? pressure;
        private double? newDepth;
        private int nextTimeOption;
        private double nextTimeValue = 1;
        /// <summary>
        /// Null until the first sample after StartAcquisition, so that sample only records the
        /// contact state and never counts as a change.
        /// </summary>
        private bool? lastContact;
        /// <summary>
        /// 0 waits for the contact to open (A), 1 for it to close (B), 2 for it to open again
        /// during deflation, 3 for the closing that gives C; after C it returns to 0.
        /// </summary>
        private int readingStep;
        /// <summary>
        /// The row being filled between its A and its C reading.
        /// </summary>
        private LoadCycleAcquisitionItem acquiredItem;

        public LoadCyclesViewModel()
        {
            Name = "AcquisizioneLoadCycles";
            LoadSerialsCommand = new RelayCommand(LoadSerialsAndOptions);
            NewCommand = new RelayCommand(NewLoadCycle);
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

        public bool IsAcquiring
        {
            get { return isAcquiring; }
            set { Set(ref isAcquiring, value); }
        }

        public double? Pressure
        {
            get { return pressure; }
            set { Set(ref pressure, value); }
        }

        /// <summary>
        /// Depth of load cycles to start.
        /// </summary>
        public double? NewDepth
        {
            get { return newDepth; }
            set { Set(ref newDepth, value); }
        }

        /// <summary>
        /// 0: the next cycle when the last one ends; 1: NextTimeValue minutes after the last start.
        /// </summary>
        public int NextTimeOption
        {
            get { return nextTimeOption; }
            set
            {
                // Set returns true only for a new value, so the registry is written, and
                // NextReadingTime refreshed, only on a real change.
                if (Set(ref nextTimeOption, value))
                {
                    Utilities.SaveRegistryKey(RegistryKeys.LcNextTimeOption, value);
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
                    Utilities.SaveRegistryKey(RegistryKeys.LcNextTimeValue, value);
                    RaisePropertyChanged("NextReadingTime");
                }
            }
        }

        /// <summary>
        /// Minutes from the start at which the next cycle is due.
        /// </summary>
        public double? NextReadingTime
        {
            get
            {
                LoadCycleAcquisitionItem last = LoadCycleItems?.LastOrDefault();
                if (last == null)
                {
                    return null;
                }
                // With option 1, NextTimeValue 1 and last TimeA 2.5, the result is 3.5. With any
                // other option it is TimeC, else TimeB, else TimeA; for TimeA 2.5, TimeB 3.1 and
                // no TimeC it is 3.1.
                return NextTimeOption == 1 ? last.TimeA + NextTimeValue : last.TimeC ?? last.TimeB ?? last.TimeA;
            }
        }

        private DmtSampleReader Reader
        {
            // DateTime.Now is read when the dispatched callback runs on the UI thread, so each
            // time stamp is taken when the sample is handled there.
            get { return reader ?? (reader = new DmtSampleReader(sample => AddSample(sample, DateTime.Now))); }
        }

        public override void Cleanup()
        {
            StopAcquisition();
            reader?.Dispose();
            // Cleared so that Reader builds a fresh reader if this page is used again.
            reader = null;
            base.Cleanup();
        }

        public void LoadSerialsAndOptions()
        {
            // Only the exact text of bool.TrueString gives true; a missing key or any other value
            // gives false.
            OpenInclination = Utilities.ReadRegistryKey(RegistryKeys.LoadCyclesOpenInclination) as string == bool.TrueString;
            double value;
            // Both values are parsed with the US culture. A missing or unparsable key keeps the
            // defaults of 0 and 1. Going through the properties writes the values back only if
            // they differ.
            if (double.TryParse(Utilities.ReadRegistryKey(RegistryKeys.LcNextTimeOption) as string, NumberStyles.Number, Constants.CultureUS, out value))
            {
                NextTimeOption = (int)value;
            }
            if (double.TryParse(Utilities.ReadRegistryKey(RegistryKeys.LcNextTimeValue) as string, NumberStyles.Number, Constants.CultureUS, out value))
            {
                NextTimeValue = value;
            }
            LoadSerials();
        }

        public void LoadSerials()
        {
            // Null first, so a probe that finds no port leaves none selected, and the view is
            // notified even when the same port is found again.
            SerialPort = null;
            SerialPort = Reader.FindPort();
        }

        /// <summary>
        /// Starts load cycles at NewDepth; a depth that already has them opens them.
        /// </summary>
        public void NewLoadCycle()
        {
            if (NewDepth == null)
            {
                return;
            }
            // Exact equality of doubles: 3.2 matches only a cycle whose ZLC is exactly 3.2.
            LoadCycle existing = LoadCycles.FirstOrDefault(x => x.ZLC == NewDepth.Value);
            if (existing == null)
            {
                existing = new LoadCycle { ZLC = NewDepth.Value };
                // A new list is assigned so that LoadCycles raises its change, kept in depth order
                // as LoadData leaves it.
                LoadCycles = LoadCycles.Concat(new[] { existing }).OrderBy(x => x.ZLC).ToList();
                IsDirty = true;
            }
            // The base setter loads the readings of this cycle if it differs from the current one.
            LoadCycle = existing;
        }

        public void DeleteLoadCycleItems(IList items)
        {
            // The list is copied first so that the loop does not enumerate a collection the
            // removals can change.
            foreach (LoadCycleAcquisitionItem item in items.Cast<LoadCycleAcquisitionItem>().ToList())
            {
                LoadCycleItems.Remove(item);
            }
            IsDirty = true;
        }

        /// <summary>
        /// Empties the cycles shown; without keepStart their clock starts again too.
        /// </summary>
        public void ClearLoadCycle(bool keepStart)
        {
            if (LoadCycle == null)
            {
                return;
            }
            LoadCycleItems = new ObservableCollection<LoadCycleAcquisitionItem>();
            if (!keepStart)
            {
                // Without a TimeStart, the next contact change in AddSample starts the clock again
                // from zero.
                LoadCycle.TimeStart = null;
            }
            IsDirty = true;
        }

        public void StartAcquisition()
        {
            // Does nothing without a port or a cycle, or while already acquiring.
            if (SerialPort == null || LoadCycle == null || IsAcquiring)
            {
                return;
            }
            // Resets the state so the first sample only records the contact state and the next row
            // starts at A.
            lastContact = null;
            readingStep = 0;
            IsAcquiring = true;
            Reader.Start(SerialPort);
        }

        public void StopAcquisition()
        {
            // Uses the field, not Reader, so that stopping never creates a reader.
            reader?.Stop();
            IsAcquiring = false;
            Pressure = null;
        }

        public void AddSample(DmtSample sample, DateTime time)
        {
            Pressure = sample.Pressure;
            // Only a transition counts. Open then open is ignored, and open then closed is a
            // change.
            bool changed = lastContact.HasValue && lastContact.Value != sample.DmtContact;
            lastContact = sample.DmtContact;
            if (!changed || LoadCycle == null)
            {
                return;
            }
            // The first transition sets the clock origin. With a start at 10:00:00, a reading at
            // 10:01:30 gives 1.5 minutes.
            if (!LoadCycle.TimeStart.HasValue)
            {
                LoadCycle.TimeStart = time;
            }
            double minutes = (time - LoadCycle.TimeStart.Value).TotalMinutes;
            // From kPa to bar: 250 kPa gives 2.5.
            double bar = sample.Pressure / 100d;
            if (readingStep == 0 && !sample.DmtContact)
            {
                // Numbering goes on after the highest row, so rows 1, 2 and 4 give 5 even after a
                // deletion.
                int row = LoadCycleItems.Count > 0 ? LoadCycleItems.Max(x => x.RowNumber) + 1 : 1;
                acquiredItem = new LoadCycleAcquisitionItem { RowNumber = row, A = bar, A_kPa = sample.Pressure, TimeA = minutes };
                LoadCycleItems.Add(acquiredItem);
                readingStep = 1;
            }
            else if (readingStep == 1 && sample.DmtContact)
            {
                acquiredItem.B = bar;
                acquiredItem.B_kPa = sample.Pressure;
                acquiredItem.TimeB = minutes;
                readingStep = 2;
            }
            else if (readingStep == 2 && !sample.DmtContact)
            {
                // The reopening is only a step: nothing is stored, so Elab and the dirty flag are
                // skipped.
                readingStep = 3;
                return;
            }
            else if (readingStep == 3 && sample.DmtContact)
            {
                acquiredItem.C = bar;
                acquiredItem.C_kPa = sample.Pressure;
                acquiredItem.TimeC = minutes;
                readingStep = 0;
            }
            else
            {
                // A transition that does not fit the current step, such as a closing while waiting
                // for A, is dropped.
                return;
            }
            Elab();
            IsDirty = true;
            RaisePropertyChanged("NextReadingTime");
        }
    }
}
