using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Sdmt.BusinessObjects;
using Sdmt.Model;
using Sdmt.Properties;

namespace Sdmt.ViewModel
{
    /// <summary>
    /// Pseudo interval acquisition of one wave ("S" or "P"): recordings as for the true interval,
    /// saved in the wave's folder and listed in PI.dat under the depth of each sensor, where they
    /// can be selected or discarded. GetFilteredSismo gives the processing one stacked, filtered
    /// trace per depth.
    /// </summary>
    public class VpPiAcquireViewModel : VxAcquireViewModel
    {
        private const string Discarded = "Discarded";

        private ObservableCollection<PIZSeismSelected> zSensorUpGroup = new ObservableCollection<PIZSeismSelected>();
        private ObservableCollection<PIZSeismSelected> zSensorLowGroup = new ObservableCollection<PIZSeismSelected>();
        private object zSensorUpGroupSel;
        private object zSensorLowGroupSel;
        private ObservableCollection<Serie> upperSeries = new ObservableCollection<Serie>();
        private ObservableCollection<Serie> lowerSeries = new ObservableCollection<Serie>();
        private ObservableCollection<ObservableCollection<SensorSample>> plotItems;
        private string showDiscardButton;

        public VpPiAcquireViewModel(string wave) : base(wave)
        {
        }

        /// <summary>
        /// The recordings of the test for this wave.
        /// </summary>
        public List<SeismicData> VpAcquire
        {
            get { return VxAcquire; }
        }

        public ObservableCollection<PIZSeismSelected> ZSensorUpGroup
        {
            get { return zSensorUpGroup; }
            set { Set(ref zSensorUpGroup, value); }
        }

        public ObservableCollection<PIZSeismSelected> ZSensorLowGroup
        {
            get { return zSensorLowGroup; }
            set { Set(ref zSensorLowGroup, value); }
        }

        /// <summary>
        /// The row chosen in the upper grid; choosing one plots its depth. A grid emptied by a
        /// reload gives no row: the choice is kept.
        /// </summary>
        public object ZSensorUpGroupSel
        {
            get { return zSensorUpGroupSel; }
            set
            {
                if (value != null && Set(ref zSensorUpGroupSel, value))
                {
                    SelectRowChanged("u");
                }
            }
        }

        public object ZSensorLowGroupSel
        {
            get { return zSensorLowGroupSel; }
            set
            {
                if (value != null && Set(ref zSensorLowGroupSel, value))
                {
                    SelectRowChanged("l");
                }
            }
        }

        /// <summary>
        /// The row whose status the context menu changes.
        /// </summary>
        public PIZSeismSelected RowSelected { get; set; }

        public string TabSelected { get; set; }

        public string ShowDiscardButton
        {
            get { return showDiscardButton; }
            set { Set(ref showDiscardButton, value); }
        }

        /// <summary>
        /// Traces of the upper sensor at the depth of the row chosen.
        /// </summary>
        public ObservableCollection<Serie> UpperSeries
        {
            get { return upperSeries; }
            set { Set(ref upperSeries, value); }
        }

        public ObservableCollection<Serie> LowerSeries
        {
            get { return lowerSeries; }
            set { Set(ref lowerSeries, value); }
        }

        /// <summary>
        /// Traces of the last recording, one list per sensor, and the ones shown before.
        /// </summary>
        public ObservableCollection<ObservableCollection<SensorSample>> PlotItems
        {
            get { return plotItems; }
            set { Set(ref plotItems, value); }
        }

        public ObservableCollection<ObservableCollection<SensorSample>> LastPlotItems { get; set; }

        /// <summary>
        /// Each chart is rebuilt once after these are set.
        /// </summary>
        public bool firstUpper { get; set; } = true;
        public bool firstLower { get; set; } = true;

        /// <summary>
        /// The charts of the depth drop the traces shown before.
        /// </summary>
        public bool ResetChart { get; set; }

        public override void LoadSerialsAndData()
        {
            base.LoadSerialsAndData();
            LoadGroups();
        }

        private List<PseudoIntervalProcessing> LoadPI()
        {
            return WaveType == Constants.WaveP ? PseudoInterval.GetPIElab(MainViewModel, true) : PseudoInterval.GetPIElabVs(MainViewModel, true);
        }

        /// <summary>
        /// One row per recording listed in PI.dat, for each sensor.
        /// </summary>
        public void LoadGroups()
        {
            List<PseudoIntervalProcessing> pi = ReportDataSource.CurrentTest == null ? null : LoadPI();
            ZSensorUpGroup = new ObservableCollection<PIZSeismSelected>(pi != null && pi.Count > 1 ? Rows(pi[0]) : new List<PIZSeismSelected>());
            ZSensorLowGroup = new ObservableCollection<PIZSeismSelected>(pi != null && pi.Count > 1 ? Rows(pi[1]) : new List<PIZSeismSelected>());
            // The rows chosen before stay chosen in the new lists.
            ZSensorUpGroupSel = SameRow(ZSensorUpGroup, ZSensorUpGroupSel);
            ZSensorLowGroupSel = SameRow(ZSensorLowGroup, ZSensorLowGroupSel);
        }

        private static PIZSeismSelected SameRow(IEnumerable<PIZSeismSelected> rows, object chosen)
        {
            var row = chosen as PIZSeismSelected;
            return row == null ? null : rows.FirstOrDefault(x => x.SeismNumber == row.SeismNumber && x.Zsensor == row.Zsensor);
        }

        private IEnumerable<PIZSeismSelected> Rows(PseudoIntervalProcessing sensor)
        {
            foreach (Zdata z in sensor.ListZData.OrderBy(x => x.Zsensor))
            {
                foreach (SeismFile file in z.SeismList)
                {
                    SeismicData s = VxAcquire.FirstOrDefault(x => x.ID == file.IdFile);
                    if (s == null)
                    {
                        continue;
                    }
                    yield return new PIZSeismSelected
                    {
                        SeismNumber = s.ID,
                        status = file.Select ? Testi.Selected : Discarded,
                        selectable = file.Selectable,
                        Gain = s.Gain ?? 0,
                        Ts = s.SampleTime ?? 0,
                        Ns = s.Samples ?? 0,
                        Trigger = s.ExternalTrigger != null ? TriggerOption.External.ToString() : s.AutomaticTrigger != null ? TriggerOption.Automatic.ToString() : TriggerOption.Immediate.ToString(),
                        HammerDist = s.DistHammer,
                        Time = s.DateTime.ToString("T", Constants.CultureIT),
                        Date = s.DateTime.ToString("d", Constants.CultureIT),
                        Note = s.Notes,
                        Zsensor = z.Zsensor,
                        ZUpperSensor = s.Sensors.Count > 0 ? s.Sensors[0].ZSensor : (double?)null,
                        ZLowerSensor = s.Sensors.Count > 1 ? s.Sensors[1].ZSensor : (double?)null,
                        SDMTTip = s.ZTip,
                        TipName = s.Tip?.Name,
                    };
                }
            }
        }

        /// <summary>
        /// The row chosen in a sensor's grid shows the traces at its depth.
        /// </summary>
        public void SelectRowChanged(string sensor)
        {
            RowSelected = (sensor == "u" ? ZSensorUpGroupSel : ZSensorLowGroupSel) as PIZSeismSelected;
            PlotZref(sensor);
        }

        /// <summary>
        /// All the traces of the sensor ("u" upper, else lower) at the depth of its chosen row.
        /// </summary>
        public void PlotZref(string sensor)
        {
            PIZSeismSelected row = (sensor == "u" ? ZSensorUpGroupSel : ZSensorLowGroupSel) as PIZSeismSelected;
            ObservableCollection<Serie> series = new ObservableCollection<Serie>();
            if (row != null)
            {
                ObservableCollection<PIZSeismSelected> group = sensor == "u" ? ZSensorUpGroup : ZSensorLowGroup;
                foreach (PIZSeismSelected item in group.Where(x => x.Zsensor == row.Zsensor))
                {
                    SeismicData s = ReportDataSource.LoadSismogramma(item.SeismNumber, WaveType, false);
                    if (s.SismoSamples.Count == 0)
                    {
                        continue;
                    }
                    double mean = s.SismoSamples.Average(x => (sensor == "u" ? x.S1 : x.S2) ?? 0);
                    Serie serie = new Serie { Id = item.SeismNumber, SeriesType = sensor };
                    for (int i = 0; i < s.SismoSamples.Count; i++)
                    {
                        double? value = sensor == "u" ? s.SismoSamples[i].S1 : s.SismoSamples[i].S2;
                        serie.Items.Add(new SensorSample1 { Counter = i, Time = i * (s.SampleTime ?? 0) * 0.001, S = value - mean });
                    }
                    series.Add(serie);
                }
            }
            if (sensor == "u")
            {
                UpperSeries = series;
            }
            else
            {
                LowerSeries = series;
            }
        }

        /// <summary>
        /// Selects a discarded recording of the row's sensor, or discards a selected one, in PI.dat.
        /// </summary>
        public void ToggleStatusSeism()
        {
            if (RowSelected == null)
            {
                return;
            }
            List<PseudoIntervalProcessing> pi = LoadPI();
            PseudoIntervalProcessing sensor = pi[TabSelected == "lower" ? 1 : 0];
            SeismFile file = sensor.ListZData.Where(x => x.Zsensor == RowSelected.Zsensor).SelectMany(x => x.SeismList).FirstOrDefault(x => x.IdFile == RowSelected.SeismNumber);
            if (file == null || (!file.Select && !file.Selectable))
            {
                return;
            }
            file.Select = !file.Select;
            PseudoInterval.UpdatePI(pi, WaveType);
            RowSelected.status = file.Select ? Testi.Selected : Discarded;
            LoadGroups();
        }

        /// <summary>
        /// Writes the new recordings and lists each in PI.dat under both sensors' depths.
        /// </summary>
        public override void SaveVsAcquire()
        {
            if (Unsaved.Count == 0 || ReportDataSource.CurrentTest == null)
            {
                return;
            }
            string testPath = Path.Combine(ReportDataSource.SiteFolder, ReportDataSource.CurrentTest.FolderName);
            foreach (SeismicData sismogramma in Unsaved)
            {
                PseudoInterval.SaveSismo(sismogramma, testPath, WaveType);
                PseudoInterval.AddSismoToPidat(sismogramma, MainViewModel, WaveType, "normale", VxAcquire);
            }
            LastPlotItems = PlotItems;
            AfterSave();
            LoadGroups();
        }

        /// <summary>
        /// For each depth of the sensor ("u" upper, else lower) in the processing list, the
        /// selected recordings averaged sample by sample and filtered with the sensor's filter:
        /// the trace, centred on zero, is in SismoSamplesFiltered (S1 upper, S2 lower), at ZRef the
        /// sensor's depth, with the recordings' trigger delay as the unfiltered path keeps it.
        /// Depths whose recordings differ in length are left out.
        /// </summary>
        public List<SeismicData> GetFilteredSismo(string sensorType, List<PseudoIntervalProcessing> processings, string folderTest = null)
        {
            List<SeismicData> result = new List<SeismicData>();
            int sensor = sensorType == "u" ? 0 : 1;
            Test test = folderTest == null ? ReportDataSource.CurrentTest : ReportDataSource.CurrentSite.Tests.FirstOrDefault(x => x.FolderName == folderTest);
            List<SeismicData> acquired = ReportDataSource.LoadVxAcquire(WaveType, false, test);
            PseudoIntervalProcessing processing = processings[sensor];
            foreach (Zdata z in processing.ListZData.OrderBy(x => x.Zsensor))
            {
                List<SeismicData> selected = z.SeismList.Where(x => x.Select)
                    .Select(x => acquired.FirstOrDefault(a => a.ID == x.IdFile)).Where(x => x != null).ToList();
                if (selected.Count == 0 || selected.Select(x => x.SismoSamples.Count).Distinct().Count() != 1)
                {
                    continue;
                }
                SeismicData stack = selected[0].Copy(true);
                stack.ID = selected[0].ID;
                stack.ZRef = z.Zsensor;
                stack.TimeMarker = z.TimeMarker;
                stack.TriggerType = selected[0].TriggerType;
                stack.DelaySample = selected[selected.Count - 1].ExternalTrigger.Delay;
                for (int i = 0; i < selected[0].SismoSamples.Count; i++)
                {
                    stack.SismoSamples.Add(new SismoSample
                    {
                        Counter = i,
                        Time = selected[0].SismoSamples[i].Time,
                        S1 = selected.Average(x => x.SismoSamples[i].S1),
                        S2 = selected.Average(x => x.SismoSamples[i].S2),
                    });
                }
                stack.ElabParams.Filter.Code = processing.PIFilter.FilterCode;
                stack.ElabParams.Filter.P1 = (int)processing.PIFilter.CutFrequency;
                stack.PrepareElabData();
                stack.CalcMeansAndVoltage();
                stack.EvalVPI(sensor);
                double mean = stack.FilteredSamples[sensor].Average(x => x.S ?? 0);
                stack.SismoSamplesFiltered = stack.FilteredSamples[sensor]
                    .Select(x => sensor == 0 ? new SismoSample { Counter = x.Counter, S1 = x.S - mean } : new SismoSample { Counter = x.Counter, S2 = x.S - mean }).ToList();
                result.Add(stack);
            }
            double delayMax = result.Count > 0 ? result.Max(x => x.DelaySample) : 0;
            result.ForEach(x => x.DelaySampleMax = delayMax);
            return result;
        }
    }
}
