/*
 * Edits how one seismic recording is processed: its filter, its cut window and the rephasing of
 * the second sensor trace, with charts of the raw, filtered and rephased signals. VxModifyLoaded
 * builds the raw series from SeismicData. It then copies the stored elaboration parameters into
 * the bound properties while isLoading is set, so their setters do not reprocess, and ends with
 * one ElabSeismogram call. ElabSeismogram writes the current properties into
 * SeismicData.ElabParams, calls EvalV, reads the window limits and time shift back, and rebuilds
 * the filtered and rephased series, their axis ranges and Vs. Later edits reach ElabSeismogram
 * through property setters or commands and set IsDirty, and SaveVxModify closes the dialog with a
 * positive result.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Telerik.Windows.Controls;
using Sdmt.Model;
using Sdmt.View.Charts;
using GalaSoft.MvvmLight.CommandWpf;

namespace Sdmt.ViewModel
{
    public class VxModifyViewModel : MyViewModelBase
    {
        #region variables
        /// <summary>
        /// Chart time span used until VxModifyLoaded replaces it with the recording length computed
        /// from the sample count.
        /// </summary>
        private double maxTime = 140.0;
        /// <summary>
        /// Half-range of the raw-signal axis; 130 is both the default and the upper cap that the
        /// load step applies after adding headroom.
        /// </summary>
        private int recordedMax = 130;
        private int filteredMax = 130;
        private int rephasedMax = 130;
        private int filterType = 5;
        private int cutFrequency = 180;
        private double vs;
        private double deltaT;
        private bool showGrid = true;
        private bool shiftRephaseLabel = false;
        private int cutWindowType;
        private double? cutParamMin;
        private double? cutParamMax;
        private int rephaseType;
        private string graphBackgroundColor = "White";
        /// <summary>
        /// Each collection holds two series, index 0 for the first sensor trace and index 1 for the
        /// second, as InitSensorSamples creates them.
        /// </summary>
        private ObservableCollection<ObservableCollection<SensorSample>> plotItems;
        private ObservableCollection<ObservableCollection<SensorSample>> plotFilterItems;
        private ObservableCollection<ObservableCollection<SensorSample>> plotRephaseItems;
        /// <summary>
        /// While true, the parameter setters only store values and do not call ElabSeismogram or
        /// set IsDirty.
        /// </summary>
        private bool isLoading = false;
        private bool graphBackground = false;
        #endregion


        #region properties
        public double Vs
        {
            get { return vs; }
            set
            {
                if (vs != value)
                {
                    vs = value;
                    RaisePropertyChanged("Vs");
                }
            }
        }
        public double DeltaT
        {
            get { return deltaT; }
            set
            {
                if (deltaT != value)
                {
                    deltaT = value;
                    RaisePropertyChanged("DeltaT");
                }
            }
        }
        public bool ShiftRephaseLabel
        {
            get { return shiftRephaseLabel; }
            set
            {
                if (shiftRephaseLabel != value)
                {
                    shiftRephaseLabel = value;
                    RaisePropertyChanged("ShiftRephaseLabel");
                }
            }
        }

        /// <summary>
        /// Static, so every instance of this view model reads and writes the same SeismicData;
        /// assigning it through one instance changes it for all.
        /// </summary>
        private static SeismicData seismicData;

        public SeismicData SeismicData
        {
            get
            {
                return seismicData;
            }
            set
            {
                if (seismicData == value) return;
                seismicData = value;
                RaisePropertyChanged("SeismicData");
            }
        }
        /// <summary>
        /// Window code 2 is the manual mode that WindowMode sets; every other code, including 4
        /// from the Auto button, counts as automatic.
        /// </summary>
        public bool IsAutomatic
        {
            get { return cutWindowType != 2; }
        }
        public bool IsManual
        {
            get { return cutWindowType == 2; }
        }
        public int CutWindowType
        {
            get { return cutWindowType; }
            set
            {
                if (cutWindowType != value)
                {
                    cutWindowType = value;
                    RaisePropertyChanged("CutWindowType");
                    // The two derived flags depend only on cutWindowType, so they are raised here
                    // because they have no setters of their own.
                    RaisePropertyChanged("IsAutomatic");
                    RaisePropertyChanged("IsManual");
                    // During loading the value is only stored, so VxModifyLoaded can set every
                    // parameter before one final elaboration; afterwards each change reprocesses
                    // and marks the dialog dirty.
                    if (!isLoading)
                    {
                        ElabSeismogram(false);
                        IsDirty = true;
                    }
                }
            }
        }
        public double? CutParamMin
        {
            get { return cutParamMin; }
            set
            {
                if (cutParamMin != value)
                {
                    cutParamMin = value;
                    RaisePropertyChanged("CutParamMin");
                    if (!isLoading)
                    {
                        // Passes true so ElabSeismogram copies the non-null limits into the window
                        // parameters before reprocessing.
                        ElabSeismogram(true);
                        IsDirty = true;
                    }
                }
            }
        }
        /// <summary>
        /// The cut window's limits as the charts show them, raised once the window is applied.
        /// </summary>
        public double? PlotWindowMin => CutParamMin;
        public double? PlotWindowMax => CutParamMax;

        public double? CutParamMax
        {
            get { return cutParamMax; }
            set
            {
                if (cutParamMax != value)
                {
                    cutParamMax = value;
                    RaisePropertyChanged("CutParamMax");
                    if (!isLoading)
                    {
                        ElabSeismogram(true);
                        IsDirty = true;
                    }
                }
            }
        }
        public double MaxTime
        {
            get { return maxTime; }
            set
            {
                if (maxTime != value)
                {
                    maxTime = value;
                    RaisePropertyChanged("MaxTime");
                }
            }
        }
        public int RephaseType
        {
            get { return rephaseType; }
            set
            {
                if (rephaseType != value)
                {
                    rephaseType = value;
                    RaisePropertyChanged("RephaseType");
                    RaisePropertyChanged("IsAutomaticRephase");
                    RaisePropertyChanged("IsManualRephase");
                    if (!isLoading)
                    {
                        ElabSeismogram(false);
                        IsDirty = true;
                    }
                }
            }
        }
        /// <summary>
        /// Code 0 matches the CrossCorrelation button and code 3 matches the ManualRephase button
        /// in RephaseMode; other codes make both flags false.
        /// </summary>
        public bool IsAutomaticRephase
        {
            get { return rephaseType == 0; }
        }
        public bool IsManualRephase
        {
            get { return rephaseType == 3; }
        }
        public int RecordedMax
        {
            get { return recordedMax; }
            set
            {
                if (recordedMax != value)
                {
                    recordedMax = value;
                    RaisePropertyChanged("RecordedMax");
                    RaisePropertyChanged("RecordedMin");
                }
            }
        }
        /// <summary>
        /// Negative of RecordedMax keeps the axis symmetric around zero; the RecordedMax setter
        /// raises this name as well.
        /// </summary>
        public int RecordedMin
        {
            get { return -recordedMax; }
        }
        public int FilteredMax
        {
            get { return filteredMax; }
            set
            {
                if (filteredMax != value)
                {
                    filteredMax = value;
                    RaisePropertyChanged("FilteredMax");
                    RaisePropertyChanged("FilteredMin");
                }
            }
        }
        public int FilteredMin
        {
            get { return -filteredMax; }
        }
        public int RephasedMax
        {
            get { return rephasedMax; }
            set
            {
                if (rephasedMax != value)
                {
                    rephasedMax = value;
                    RaisePropertyChanged("RephasedMax");
                    RaisePropertyChanged("RephasedMin");
                }
            }
        }
        public int RephasedMin
        {
            get { return -rephasedMax; }
        }
        public ObservableCollection<ObservableCollection<SensorSample>> PlotItems
        {
            get { return plotItems; }
            set
            {
                if (plotItems != value)
                {
                    plotItems = value;
                    RaisePropertyChanged("PlotItems");
                }
            }
        }
        public ObservableCollection<ObservableCollection<SensorSample>> PlotFilterItems
        {
            get { return plotFilterItems; }
            set
            {
                if (plotFilterItems != value)
                {
                    plotFilterItems = value;
                    RaisePropertyChanged("PlotFilterItems");
                }
            }
        }
        public ObservableCollection<ObservableCollection<SensorSample>> PlotRephaseItems
        {
            get { return plotRephaseItems; }
            set
            {
                if (plotRephaseItems != value)
                {
                    plotRephaseItems = value;
                    RaisePropertyChanged("PlotRephaseItems");
                }
            }
        }
        /// <summary>
        /// Changing the filter code outside loading reprocesses the signals right away.
        /// </summary>
        public int FilterType
        {
            get { return filterType; }
            set
            {
                if (filterType != value)
                {
                    filterType = value;
                    RaisePropertyChanged("FilterType");
                    if (!isLoading)
                    {
                        ElabSeismogram(false);
                        IsDirty = true;
                    }
                }
            }
        }
        public List<SelectItem> FilterTypeOptions
        {
            get { return Constants.FilterTypeOptions; }
        }
        /// <summary>
        /// Stored into ElabParams.Filter.P1 on the next elaboration.
        /// </summary>
        public int CutFrequency
        {
            get { return cutFrequency; }
            set
            {
                if (cutFrequency != value)
                {
                    cutFrequency = value;
                    RaisePropertyChanged("CutFrequency");
                    if (!isLoading)
                    {
                        ElabSeismogram(false);
                        IsDirty = true;
                    }
                }
            }
        }
        public bool ShowGrid
        {
            get { return showGrid; }
            set
            {
                if (showGrid != value)
                {
                    showGrid = value;
                    RaisePropertyChanged("ShowGrid");
                }
            }
        }
        public bool GraphBackground
        {
            get { return graphBackground; }
            set
            {
                if (graphBackground != value)
                {
                    graphBackground = value;
                    RaisePropertyChanged("GraphBackground");
                }
            }
        }
        public string GraphBackgroundColor
        {
            get { return graphBackgroundColor; }
            set
            {
                if (graphBackgroundColor != value)
                {
                    graphBackgroundColor = value;
                    RaisePropertyChanged("GraphBackgroundColor");
                }
            }
        }
        #endregion

        #region command
        /// <summary>
        /// Loaded Command
        /// </summary>
        private RelayCommand loadedCommand;
        public RelayCommand LoadedCommand
        {
            get
            {
                // The command is created on first access and reused after that.
                return loadedCommand ?? (loadedCommand = new RelayCommand(VxModifyLoaded));
            }
        }
        /// <summary>
        /// LoadedCommand runs this. Any exception, such as Average over an empty sample list or a
        /// null S1 or S2 value, ends in the catch block, which resets isLoading and keeps whatever
        /// series and properties were set before the failure.
        /// </summary>
        public void VxModifyLoaded()
        {
            try
            {
                isLoading = true;
                // One extra sample is counted: 999 samples with SampleTime 2 give MaxTime = 1000 *
                // 2 * 0.001 = 2.0.
                double total = SeismicData.SismoSamples.Count + 1;
                MaxTime = total * (double)SeismicData.SampleTime * 0.001;
                // The channel means are subtracted below, so each raw trace is centred on zero
                // before clamping.
                double avgS1 = SeismicData.SismoSamples.Average(x => x.S1.Value);
                double avgS2 = SeismicData.SismoSamples.Average(x => x.S2.Value);

                PlotItems = InitSensorSamples();
                RecordedMax = 0;
                for (int i = 0; i < SeismicData.SismoSamples.Count; i++)
                {
                    var si = new SensorSample { Counter = i, Time = i * (double)SeismicData.SampleTime * 0.001 };
                    si.S = SeismicData.SismoSamples[i].S1.Value - avgS1;
                    SensorSample s = si;
                    // Clamping to ±128 means a centred value of 150 plots as 128, so the peak
                    // search below never exceeds 128.
                    if (s.S > 128) s.S = 128;
                    if (s.S < -128) s.S = -128;
                    PlotItems[0].Add(s);

                    var s2i = new SensorSample { Counter = i, Time = i * (double)SeismicData.SampleTime * 0.001 };
                    s2i.S = SeismicData.SismoSamples[i].S2.Value - avgS2;
                    SensorSample s2 = s2i;
                    if (s2.S > 128) s2.S = 128;
                    if (s2.S < -128) s2.S = -128;
                    PlotItems[1].Add(s2);
                }
                // RecordedMax was zeroed above, so it ends as the larger rounded absolute peak of
                // the two traces.
                double max = 0;
                if (PlotItems[0].Any(x => (x.S != null)))
                {
                    max = PlotItems[0].Where(x => (x.S != null)).Max(x => Math.Abs(x.S.Value));
                    RecordedMax = Math.Max(RecordedMax, (int)Math.Round(max));
                }
                if (PlotItems[1].Any(x => (x.S != null)))
                {
                    max = PlotItems[1].Where(x => (x.S != null)).Max(x => Math.Abs(x.S.Value));
                    RecordedMax = Math.Max(RecordedMax, (int)Math.Round(max));
                }
                // A zero peak falls back to 130. Otherwise the peak gets 10% headroom capped at
                // 130: a peak of 100 gives 110, and a peak of 125 gives 137.5, which rounds to 138
                // and is capped to 130.
                if (RecordedMax == 0) RecordedMax = 130;
                else RecordedMax = Math.Min((int)Math.Round(RecordedMax * 1.1), 130);
                // Both calls run before the stored ElabParams values are read below and before the
                // elaboration.
                SeismicData.PrepareElabData();
                SeismicData.CalcMeansAndVoltage();
                // isLoading is still true, so these setters store values and raise notifications
                // but do not reprocess after each one.
                FilterType = SeismicData.ElabParams.Filter.Code;
                CutFrequency = SeismicData.ElabParams.Filter.P1.Value;
                CutWindowType = SeismicData.ElabParams.Window.Code;
                CutParamMin = SeismicData.ElabParams.Window.P1;
                CutParamMax = SeismicData.ElabParams.Window.P2;
                RephaseType = SeismicData.ElabParams.Rephase.Code;
                // A missing stored shift becomes 0.
                DeltaT = SeismicData.ElabParams.Rephase.P1.GetValueOrDefault();
                // The single elaboration of the load; it fills the filtered and rephased series,
                // their axis ranges and Vs.
                ElabSeismogram();
                isLoading = false;
            }
            catch (Exception)
            {
                isLoading = false;
            }
        }
        private RelayCommand<object> windowModeCommand;
        public RelayCommand<object> WindowModeCommand
        {
            get
            {
                // CanExecute rejects null. WindowMode still needs RoutedEventArgs whose
                // OriginalSource is a RadRadioButton, because its casts throw InvalidCastException
                // for anything else.
                return windowModeCommand
                    ?? (windowModeCommand = new RelayCommand<object>(
                    p =>
                    {
                        WindowMode(p);
                    },
                    p => p != null));
            }
        }
        /// <summary>
        /// Maps the button name to a window code, Auto to 4 and Manual to 2, and the CutWindowType
        /// setter reprocesses outside loading. Any other name leaves the code unchanged but still
        /// sets IsDirty when not loading.
        /// </summary>
        private void WindowMode(object e)
        {
            var radioButton = (RadRadioButton)((System.Windows.RoutedEventArgs)e).OriginalSource;
            if (radioButton.Name == "Auto")
            {
                CutWindowType = 4;
            }
            else if (radioButton.Name == "Manual")
            {
                CutWindowType = 2;
            }
            if (!isLoading)
            {
                IsDirty = true;
            }
        }
        private RelayCommand<object> windowChangedCommand;
        public RelayCommand<object> WindowChangedCommand
        {
            get
            {
                return windowChangedCommand
                    ?? (windowChangedCommand = new RelayCommand<object>(
                    p =>
                    {
                        WindowChanged(p);
                    },
                    p => p != null));
            }
        }
        /// <summary>
        /// Reprocesses with the current values; the argument only has to be non-null to pass
        /// CanExecute and is not read.
        /// </summary>
        private void WindowChanged(object e)
        {
            ElabSeismogram(false);
            if (!isLoading)
            {
                IsDirty = true;
            }
        }
        private RelayCommand<object> rephaseModeCommand;
        public RelayCommand<object> RephaseModeCommand
        {
            get
            {
                return rephaseModeCommand
                    ?? (rephaseModeCommand = new RelayCommand<object>(
                    p =>
                    {
                        RephaseMode(p);
                    },
                    p => p != null));
            }
        }
        /// <summary>
        /// Same cast rules as WindowMode. ShiftRephaseLabel is true only in manual mode, and the
        /// RephaseType setter reprocesses when the code actually changes.
        /// </summary>
        private void RephaseMode(object e)
        {
            var radioButton = (RadRadioButton)((System.Windows.RoutedEventArgs)e).OriginalSource;
            if (radioButton.Name == "CrossCorrelation")
            {
                RephaseType = 0;
                ShiftRephaseLabel = false;
            }
            else if (radioButton.Name == "ManualRephase")
            {
                RephaseType = 3;
                ShiftRephaseLabel = true;
            }
            if (!isLoading)
            {
                IsDirty = true;
            }
        }
        private RelayCommand<object> rephaseEnterCommand;
        public RelayCommand<object> RephaseEnterCommand
        {
            get
            {
                return rephaseEnterCommand
                    ?? (rephaseEnterCommand = new RelayCommand<object>(
                    p =>
                    {
                        RephaseEnter(p);
                    },
                    p => p != null));
            }
        }
        private void RephaseEnter(object e)
        {
            // GetType equality matches KeyEventArgs exactly, so a derived event-args type is
            // ignored. Only the Return key reprocesses; other keys change nothing.
            if (e.GetType() == typeof(KeyEventArgs) && ((KeyEventArgs)e).Key == Key.Return)
            {
                ElabSeismogram(false);
                if (!isLoading)
                {
                    IsDirty = true;
                }
            }
        }
        private RelayCommand<object> rephaseChangedCommand;
        public RelayCommand<object> RephaseChangedCommand
        {
            get
            {
                return rephaseChangedCommand
                    ?? (rephaseChangedCommand = new RelayCommand<object>(
                    p =>
                    {
                        RephaseChanged(p);
                    },
                    p => p != null));
            }
        }
        private void RephaseChanged(object e)
        {
            ElabSeismogram(false);
            if (!isLoading)
            {
                IsDirty = true;
            }
        }
        private RelayCommand shiftLeftCommand;
        public RelayCommand ShiftLeftCommand
        {
            get
            {
                return shiftLeftCommand ?? (shiftLeftCommand = new RelayCommand(ShiftLeft));
            }
        }
        /// <summary>
        /// A larger DeltaT moves the rephased traces earlier, because ElabSeismogram plots them at
        /// t minus SeismicData.DeltaT. DeltaT is then reloaded from SeismicData.DeltaT, so the 0.01
        /// step lasts only as far as that value keeps it.
        /// </summary>
        private void ShiftLeft()
        {
            DeltaT += 0.01;
            ElabSeismogram(false);
            IsDirty = true;
        }
        private RelayCommand shiftRightCommand;

        public RelayCommand ShiftRightCommand
        {
            get
            {
                return shiftRightCommand ?? (shiftRightCommand = new RelayCommand(ShiftRight));
            }
        }
        /// <summary>
        /// Mirror of ShiftLeft: a smaller DeltaT moves the rephased traces later, again subject to
        /// the value read back after EvalV.
        /// </summary>
        private void ShiftRight()
        {
            DeltaT -= 0.01;
            ElabSeismogram(false);
            IsDirty = true;
        }
        private RelayCommand decreaseT1Command;
        public RelayCommand DecreaseT1Command
        {
            get
            {
                return decreaseT1Command ?? (decreaseT1Command = new RelayCommand(DecreaseT1));
            }
        }
        /// <summary>
        /// A null CutParamMin makes the lifted comparison false, so nothing moves, but IsDirty is
        /// still set. For example 0.5 stays and 3 becomes 2. The -= goes through the setter, which
        /// outside loading already runs ElabSeismogram(true), so the explicit call runs the
        /// elaboration a second time.
        /// </summary>
        private void DecreaseT1()
        {
            if (CutParamMin >= 1.0)
            {
                CutParamMin -= 1.0;
                ElabSeismogram();
            }
            IsDirty = true;
        }
        private RelayCommand increaseT1Command;
        public RelayCommand IncreaseT1Command
        {
            get
            {
                return increaseT1Command ?? (increaseT1Command = new RelayCommand(IncreaseT1));
            }
        }
        /// <summary>
        /// Keeps the window at least 1 wide: with min 10 and max 12, the test 10 &lt; 11 passes and
        /// min becomes 11, and the next press fails because 11 &lt; 11 is false. A null limit
        /// blocks the move.
        /// </summary>
        private void IncreaseT1()
        {
            if (CutParamMin < CutParamMax - 1.0)
            {
                CutParamMin += 1.0 ;
                ElabSeismogram();
            }
            IsDirty = true;
        }
        private RelayCommand decreaseT2Command;
        public RelayCommand DecreaseT2Command
        {
            get
            {
                return decreaseT2Command ?? (decreaseT2Command = new RelayCommand(DecreaseT2));
            }
        }
        /// <summary>
        /// Mirror of IncreaseT1: with max 12 and min 10, max becomes 11, and then 11 &gt; 11 fails.
        /// </summary>
        private void DecreaseT2()
        {
            if (CutParamMax > CutParamMin + 1.0)
            {
                CutParamMax -= 1.0;
                ElabSeismogram();
            }
            IsDirty = true;
        }
        private RelayCommand increaseT2Command;
        public RelayCommand IncreaseT2Command
        {
            get
            {
                return increaseT2Command ?? (increaseT2Command = new RelayCommand(IncreaseT2));
            }
        }
        /// <summary>
        /// Lets the upper limit reach MaxTime but not pass it. With MaxTime 2.0, a max of 1.0
        /// passes and becomes 2.0, and the next press fails because 2.0 &lt;= 1.0 is false.
        /// </summary>
        private void IncreaseT2()
        {
            if (CutParamMax <= (MaxTime - 1.0))
            {
                CutParamMax += 1.0;
                ElabSeismogram();
            }
            IsDirty = true;
        }
        #endregion

        #region public method
        /// <summary>
        /// Raises a change notification under the name VxModifyChanged for any listener keyed to
        /// that name; no property here has that name.
        /// </summary>
        public void VxModifyChanged()
        {
            RaisePropertyChanged("VxModifyChanged");
        }
        #endregion
        #region private method
        /// <summary>
        /// Returns two empty series that callers index directly as 0 and 1.
        /// </summary>
        private ObservableCollection<ObservableCollection<SensorSample>> InitSensorSamples()
        {
            return new ObservableCollection<ObservableCollection<SensorSample>>()
            {
                new ObservableCollection<SensorSample>(),
                new ObservableCollection<SensorSample>(),
            };
        }

        /// <summary>
        /// Does nothing when SeismicData is null or its TriggerType is 2, so the earlier series,
        /// axis ranges and Vs stay as they were.
        /// </summary>
        private void ElabSeismogram(bool updateWindow = false)
        {
            if (SeismicData != null && SeismicData.TriggerType != 2)
            {
                // Only the non-null limits are copied in this step.
                if (updateWindow)
                {
                    //update floating cut window as it's scrolled
                    if (cutParamMin != null)
                        SeismicData.ElabParams.Window.P1 = CutParamMin;
                    if (cutParamMax != null)
                        SeismicData.ElabParams.Window.P2 = CutParamMax;
                }
                // New collections replace the bound series instead of being cleared, so the charts
                // receive new PlotFilterItems and PlotRephaseItems references.
                PlotFilterItems = InitSensorSamples();
                PlotRephaseItems = InitSensorSamples();
                // The view model's current values overwrite ElabParams before EvalV.
                // FilteredSamples, DeltaT, V, Zs and the window limits are then read from
                // SeismicData as the result.
                SeismicData.ElabParams.Filter.Code = FilterType;
                SeismicData.ElabParams.Filter.P1 = CutFrequency;
                SeismicData.ElabParams.Window.Code = CutWindowType;
                SeismicData.ElabParams.Window.P1 = CutParamMin;
                SeismicData.ElabParams.Window.P2 = CutParamMax;
                SeismicData.ElabParams.Rephase.Code = RephaseType;
                SeismicData.ElabParams.Rephase.P1= DeltaT;
                SeismicData.EvalV();

                //update values
                var prevValue = isLoading;
                // Forcing isLoading true keeps the limit setters from calling ElabSeismogram
                // again. The previous value is restored, so a call made during loading stays in
                // loading mode.
                isLoading = true;
                CutParamMin = SeismicData.ElabParams.Window.P1;
                CutParamMax = SeismicData.ElabParams.Window.P2;
                isLoading = prevValue;
                // The DeltaT setter never reprocesses, so it can be assigned outside the guard.
                DeltaT = SeismicData.DeltaT;
                // PlotWindowMin and PlotWindowMax are derived from the limits, so they are raised
                // here after the limits are read back.
                RaisePropertyChanged("PlotWindowMin");
                RaisePropertyChanged("PlotWindowMax");
                // Both maxima restart at zero and grow with each sensor's peak below.
                FilteredMax = RephasedMax = 0;
                if (SeismicData.FilteredSamples != null)
                {
                    // The same index i is used for Sensors, FilteredSamples and the plot
                    // collections, and the plot collections hold only two series, so a third
                    // sensor would exceed PlotFilterItems.
                    for (int i = 0; i < SeismicData.Sensors.Count; i++)
                    {
                        //update filtered plots
                        var samples = SeismicData.FilteredSamples[i];
                        var filters = PlotFilterItems[i];
                        var rephases = PlotRephaseItems[i];
                        // Each filtered trace is centred on its own mean; Average throws on an
                        // empty trace.
                        double avgS = samples.Average(x => x.S.Value);

                        for (int j = 0; j < samples.Count; j++)
                        {
                            // Adds the sensor's DelaySample offset: SampleTime 2 and DelaySample
                            // 10 put sample j = 5 at 0.010 + 0.010 = 0.020.
                            double t = j * (double)SeismicData.SampleTime * 0.001 + SeismicData.Sensors[i].DelaySample * 0.001;
                            var filteri = new SensorSample { Counter = j, Time = t };
                            filteri.S = samples[j].S.Value - avgS;
                            var filter = filteri;
                            if (filter.S > 128) filter.S = 128;
                            if (filter.S < -128) filter.S = -128;
                            filters.Add(filter);

                            // The first sensor is the reference, so its rephased series reuses the
                            // same filtered sample objects without any shift.
                            if (i == 0)
                            {
                                rephases.Add(filter);
                            }
                            else
                            {
                                // Other sensors are shifted back by DeltaT and clamped at 0. With
                                // DeltaT 0.03, a sample at 0.02 lands on 0, so the earliest
                                // samples stack at the start of the chart.
                                t -= SeismicData.DeltaT;
                                if (t < 0.0) t = 0.0;
                                var rephasei = new SensorSample { Counter = j, Time = t };
                                rephasei.S = samples[j].S.Value - avgS;
                                var rephase = rephasei;
                                if (rephase.S > 128) rephase.S = 128;
                                if (rephase.S < -128) rephase.S = -128;
                                rephases.Add(rephase);
                            }
                        }
                        // Both maxima take the peak over all sensors, because each sensor can only
                        // raise them.
                        double max = 0;
                        if (filters.Any(x => x.S.HasValue))
                        {
                            max = filters.Where(x => x.S.HasValue).Max(x => Math.Abs(x.S.Value));
                            FilteredMax = Math.Max(FilteredMax, (int)Math.Round(max));
                        }
                        if (rephases.Any(x => x.S.HasValue))
                        {
                            max = rephases.Where(x => x.S.HasValue).Max(x => Math.Abs(x.S.Value));
                            RephasedMax = Math.Max(RephasedMax, (int)Math.Round(max));
                        }
                    }
                }
                // Same rule as the raw axis: a zero peak falls back to 130, otherwise the peak
                // gets 10% headroom capped at 130.
                if (FilteredMax == 0)
                    FilteredMax = 130;
                else
                    FilteredMax = Math.Min((int)Math.Round(FilteredMax * 1.1), 130);
                if (RephasedMax == 0)
                    RephasedMax = 130;
                else
                    RephasedMax = Math.Min((int)Math.Round(RephasedMax * 1.1), 130);
                // Vs shows V only when Zs is positive and V lies between 30 and 2500 inclusive; V
                // = 25 or Zs = 0 gives 0.
                if (SeismicData.Zs > 0.0 && SeismicData.V >= 30.0 && SeismicData.V <= 2500.0)
                    Vs = SeismicData.V;
                else
                    Vs = 0.0;
            }
        }

        private RelayCommand<Window> saveVxModifyCommand;

        /// <summary>
        /// Gets the SaveVxModifyCommand.
        /// </summary>
        public RelayCommand<Window> SaveVxModifyCommand
        {
            get
            {
                return saveVxModifyCommand
                    ?? (saveVxModifyCommand = new RelayCommand<Window>(SaveVxModify));
            }
        }

        /// <summary>
        /// Saves the modified elaboration and closes the dialog.
        /// </summary>
        public void SaveVxModify(Window dialog)
        {
            var error = string.Empty;

            if (String.IsNullOrEmpty(error))
            {
                // Clears this dialog's dirty flag first. Setting DialogResult closes a window
                // shown with ShowDialog, and WPF throws InvalidOperationException for a window not
                // shown as a dialog. The main view model is then flagged dirty and the chart cache
                // is reset with false.
                IsDirty = false;
                dialog.DialogResult = true;
                MainViewModel.SetDirtyBit(true);
                Box.ResetChartCache(false);
            }
        }
        #endregion
    }
}
