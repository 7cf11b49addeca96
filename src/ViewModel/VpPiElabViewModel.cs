/*
 * Builds per-depth sample lists (ListaCampioni) for pseudo-interval processing of P or S waves,
 * for the upper ("u") or lower ("l") sensor of a test. LoadTest picks the test and its two
 * pseudo-interval filters. It then either reads already filtered traces through CreoListaCampioni
 * or averages the selected traces at each depth through SismoAverage. When no stored processing
 * exists for the test, traces come from VpPiAcquireViewModel.GetFilteredSismo, or from
 * ReportDataSource.LoadVxAcquire followed by ElabVp, which removes each trace's mean. Both
 * builders replace ListaCampioni, which raises a change notification, and SismoAverage finally
 * gives every entry the largest delay of the set.
 */
using GalaSoft.MvvmLight.Command;
using Sdmt.BusinessObjects;
using Sdmt.Classes;
using Sdmt.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Sdmt.ViewModel
{
    /// <summary>
    /// Pairs two optional values, Xup and Xlow, where null means the value is not set.
    /// </summary>
    public class MarginClass
    {
        public double? Xup { get; set; }
        public double? Xlow { get; set; }
    }

    /// <summary>
    /// WaveType is fixed by the constructor, and every P/S choice in this class tests WaveType ==
    /// "P", so any other string is handled as S (Vs options, GetPIElabVs, S-wave title).
    /// </summary>
    public class VpPiElabViewModel : MyViewModelBase
    {
        /// <summary>
        /// SismoAverage assigns this field directly with a copy of the traces it averages, which
        /// bypasses the setter, so no VpElabSum change notification is raised at that point.
        /// </summary>
        List<SeismicData> vpElabSum;

        public List<SeismicData> VpElabSum
        {
            get { return vpElabSum; }
            set
            {
                if (value != vpElabSum)
                {
                    vpElabSum = value;
                    RaisePropertyChanged("VpElabSum");
                }
            }
        }
        /// <summary>
        /// Passed on to VpPiAcquireViewModel, LoadVxAcquire, GetPI and the page-change message, so
        /// all of them work on the same wave type as this view model.
        /// </summary>
        internal string WaveType;


        ListaCampioni listaCampioni;

        public ListaCampioni ListaCampioni
        {
            get { return listaCampioni; }
            set
            {
                if (value != listaCampioni)
                {
                    listaCampioni = value;
                    RaisePropertyChanged("ListaCampioni");
                }
            }
        }

        /// <summary>
        /// Only the exact string "P" gives the P-wave title; any other value, including null, gives
        /// the S-wave title.
        /// </summary>
        public VpPiElabViewModel(string waveType)
        {
            WaveType = waveType;
            if (waveType == "P")
                this.PageTitle = "P-wave Processing Pseudo Interval ";
            else
                this.PageTitle = "S-wave Processing Pseudo Interval ";
        }
        #region Commands
        RelayCommand loadedCommand;
        /// <summary>
        /// Created on first read and then reused, so bindings always get the same command instance;
        /// executing it runs InitData.
        /// </summary>
        public RelayCommand LoadedCommand
        {
            get
            {
                if (loadedCommand == null)
                {
                    loadedCommand = new RelayCommand(InitData);
                }
                return loadedCommand;
            }
        }


        string pageTitle { get; set; }
        public string PageTitle
        {
            get { return pageTitle; }
            set
            {
                if (value != pageTitle)
                {
                    pageTitle = value;
                    RaisePropertyChanged("PageTitle");
                }
            }
        }

        List<SeismicData> vpAcquire;
        public List<SeismicData> VpAcquire
        {
            get { return vpAcquire; }

            set
            {
                if (vpAcquire != value)
                {
                    vpAcquire = value;
                    RaisePropertyChanged("VpAcquire");
                }
            }
        }

        ObservableCollection<SensorZSeism> sensorUSeismList;
        public ObservableCollection<SensorZSeism> SensorUSeismList
        {
            get { return sensorUSeismList; }

            set
            {
                if (sensorUSeismList != value)
                {
                    sensorUSeismList = value;
                    RaisePropertyChanged("SensorUSeismList");
                }
            }
        }
        ObservableCollection<SensorZSeism> sensorLSeismList;
        public ObservableCollection<SensorZSeism> SensorLSeismList
        {
            get { return sensorLSeismList; }

            set
            {
                if (sensorLSeismList != value)
                {
                    sensorLSeismList = value;
                    RaisePropertyChanged("SensorLSeismList");
                }
            }
        }
        #endregion
        #region Methods
        internal void SetProgressBarVisibility(bool toggle)
        {
            MainViewModel.IsProgressBarVisible = toggle;
        }

        /// <summary>
        /// Loads the upper sensor ("u") of the report's current test, because no folder is passed
        /// to LoadTest.
        /// </summary>
        internal void InitData()
        {
            LoadTest("u");
        }
        internal void ReInitDataAgain()
        {
            // Sends a ChangePageMessage carrying WaveType through the default messenger; what
            // reloads the page depends on whoever is registered for that message.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<ChangePageMessage>(new ChangePageMessage { Content = WaveType });
        }
        #endregion

        static Site _currentSite;
        public static Site CurrentSite
        {
            get => _currentSite;
        }

        /// <summary>
        /// Carica il test
        /// </summary>
        /// <param name="sensorType">"u" o "l"</param>
        /// <param name="folderTest">Cartella del Test</param>
        public  void LoadTest(string sensorType, string folderTest = null)
        {
            // An exception thrown before either builder runs, such as a filter list with a single
            // entry, is caught below and logged, and ListaCampioni keeps its previous value.
            try
            {
                Test currentTest;
                // With no folder the report's current test is used; with a folder, the test with
                // that FolderName is looked up in the current site, and an unknown name ends the
                // method with nothing loaded.
                if (folderTest == null)
                {
                    currentTest = ReportDataSource.CurrentTest;
                }
                else
                {
                    var site = ReportDataSource.CurrentSite;
                    currentTest = site.Tests.FirstOrDefault(x => x.FolderName == folderTest);
                }
                if (currentTest != null)
                {
                    if (folderTest == null)
                    {
                        // From here on folderTest holds the test's folder, so the filters are read
                        // by folder name rather than from MainViewModel.
                        folderTest = currentTest.FolderName;
                    }


                    List<PseudoIntervalProcessing> piFilterList;


                    if (folderTest != null)
                    {
                        if (WaveType == "P")
                            piFilterList = PseudoInterval.GetPIElab(null, folderTest);
                        else
                            piFilterList = PseudoInterval.GetPIElabVs(null, folderTest);
                    }
                    else
                    {
                        if (WaveType == "P")
                            piFilterList = PseudoInterval.GetPIElab(this.MainViewModel, true);
                        else
                            piFilterList = PseudoInterval.GetPIElabVs(this.MainViewModel, true);
                    }
                    // An empty filter list ends the method with ListaCampioni unchanged; otherwise
                    // entry 0 is read as the upper-sensor filter and entry 1 as the lower one.
                    if (piFilterList.Count == 0)
                        return;
                    var upFilterCode = piFilterList[0].PIFilter.FilterCode;
                    var lowFilterCode = piFilterList[1].PIFilter.FilterCode;
                    var upSxCutFreq = piFilterList[0].PIFilter.CutFrequency;
                    var lowSxCutFreq = piFilterList[1].PIFilter.CutFrequency;
                    var upSxEnabled = piFilterList[0].PIFilter.Enabled;
                    var lowSxEnabled = piFilterList[1].PIFilter.Enabled;



                    bool piProcessing = false;
                    var PseudoIntervalElab = new PseudoIntervalItems();
                    // piProcessing becomes true only when MainViewModel already holds
                    // pseudo-interval items with a TestName equal to this test's folder; the
                    // stored lists are then reused instead of being loaded and processed again.
                    if (MainViewModel.PseudoIntervalElab != null)
                    {
                        if (MainViewModel.PseudoIntervalElab.Items.Count > 0)
                        {
                            PseudoIntervalElab = MainViewModel.PseudoIntervalElab.Items.FirstOrDefault(x => x.TestName == currentTest.FolderName);

                            if (PseudoIntervalElab != null)
                                piProcessing = true;
                        }
                    }



                    // For each sensor, an enabled filter means filtered traces are listed as they
                    // are, while a disabled filter means raw traces are averaged per depth.
                    if (sensorType == "u" && upSxEnabled)
                    {


                        if (piProcessing)
                        {
                            var list = PseudoIntervalElab.FilteredUpSeism;

                            CreoListaCampioni(list, sensorType);
                        }
                        else
                        {
                            VpPiAcquireViewModel vm = new VpPiAcquireViewModel(WaveType);
                            List<SeismicData> sismoFiltrati = vm.GetFilteredSismo(sensorType, piFilterList, currentTest.FolderName);

                            CreoListaCampioni(sismoFiltrati, sensorType);
                        }


                    }
                    else if (sensorType == "u")
                    {

                        if (piProcessing)
                        {
                            var list = PseudoIntervalElab.ElabUpVp;

                            // For the upper sensor only traces with TriggerType 1 go into the
                            // average; the lower-sensor branches keep every trace.
                            list = list.FindAll(x => x.TriggerType == 1);

                            SismoAverage(list, sensorType);
                        }
                        else
                        {
                            // VpAcquire must be set before ElabVp runs, because ElabVp reads and
                            // re-sorts it.
                            VpAcquire =
                            ReportDataSource.LoadVxAcquire(WaveType,false,currentTest);



                            var elabVp = ElabVp();

                            elabVp = elabVp.FindAll(x => x.TriggerType == 1);

                            // Passing currentTest while leaving pi null makes SismoAverage read
                            // the filters with GetPI for this test's folder.
                            SismoAverage(elabVp, sensorType, null, currentTest);

                        }

                    }
                    else if (sensorType == "l" && lowSxEnabled)
                    {

                        if (piProcessing)
                        {


                            var list = PseudoIntervalElab.FilteredLowSeism;
                            CreoListaCampioni(list, sensorType);

                        }
                        else
                        {
                            VpPiAcquireViewModel vm = new VpPiAcquireViewModel(WaveType);
                            List<SeismicData> sismoFiltrati = vm.GetFilteredSismo(sensorType, piFilterList, currentTest.FolderName);
                            CreoListaCampioni(sismoFiltrati, sensorType);
                        }
                    }
                    else if (sensorType == "l")
                    {
                        if (piProcessing)
                        {
                            var list = PseudoIntervalElab.ElabLowVp;
                            // Called without filters or test, so SismoAverage reads the filters
                            // from MainViewModel.
                            SismoAverage(list, sensorType);

                        }
                        else
                        {
                            VpAcquire =
                            ReportDataSource.LoadVxAcquire(WaveType, false, currentTest);


                            var elabVp = ElabVp();

                            SismoAverage(elabVp, sensorType, null, currentTest);

                        }
                    }



                }
            }
            catch (Exception ex)
            {
                Log.W(135, "Exception in LoadTest " + ex.Message, "VpElabViewModel.cs");
            }
        }
        /// <summary>
        /// The parameter waveType here receives the sensor type from LoadTest: "u" takes channel S1
        /// of each sample and any other value takes S2.
        /// </summary>
        public ListaCampioni CreoListaCampioni(List<SeismicData> sismoFiltrati, string waveType)
        {
            this.ListaCampioni = new ListaCampioni();
            this.ListaCampioni.listaCampioni = new List<Campioni>();



            try
            {

                // The 0.75 is replaced in both branches by the step from the current Vp or Vs
                // options, so the option value is the one used.
                double StepD = 0.75;
                if (WaveType == "P")
                    StepD = ReportDataSource.CurrentOptions.VpOptions.Step;
                else StepD = ReportDataSource.CurrentOptions.VsOptions.Step;
                // After sorting by depth, each entry's Znext is the next trace's ZRef and the last
                // one gets ZRef plus the step; for depths 2, 3, 5 with step 1 this gives Znext 3,
                // 5, 6.
                sismoFiltrati = sismoFiltrati.OrderBy(z => z.ZRef).ToList();

                int count = sismoFiltrati.Count;
                for (int i = 0; i < count; i++)
                {
                    SeismicData elem = sismoFiltrati[i];
                    double ZNext = sismoFiltrati[i].ZRef + StepD;
                    int next = i + 1;
                    if (next < count)
                        ZNext = sismoFiltrati[i + 1].ZRef;

                    // Missing values fall back to a time marker of 0, a sample time of 50 and 1700
                    // samples.
                    double Tmarker = 0;
                    if (elem.TimeMarker.HasValue)
                        Tmarker = elem.TimeMarker.Value;


                    int sampleTime = 50;
                    if (elem.SampleTime.HasValue)
                        sampleTime = elem.SampleTime.Value;

                    int nsamples = 1700;
                    if (elem.Samples.HasValue)
                        nsamples = elem.Samples.Value;

                    Campioni campioni = new Campioni
                    {
                        id = elem.ID,
                        Tmarker = Tmarker,
                        Zsensor = elem.ZRef,
                        Znext = ZNext,
                        SampleTime = sampleTime,
                        nSamples = nsamples,
                        DelaySample = elem.DelaySample,
                        DelaySampleMax = elem.DelaySampleMax
                    };

                    campioni.list = new List<double>();
                    // Reads SismoSamplesFiltered, not SismoSamples, and copies DelaySample and
                    // DelaySampleMax from the trace rather than recomputing the maximum as
                    // SismoAverage does.
                    foreach (SismoSample sample in elem.SismoSamplesFiltered)
                    {
                        if (waveType == "u")
                        {
                            campioni.list.Add((double)sample.S1);
                        }
                        else
                        {
                            campioni.list.Add((double)sample.S2);
                        }
                    }

                    this.ListaCampioni.listaCampioni.Add(campioni);
                }

                return ListaCampioni;

            }
            catch (Exception ex)
            {
                Log.W("VpElabViewModel.cs" + ex.StackTrace);
                return ListaCampioni;
            }
        }

        /// <summary>
        /// Averages, depth by depth, the traces selected in the pseudo-interval filter and returns
        /// one Campioni per depth whose traces all have the same length. waveType is the sensor
        /// type ("u" uses S1 and filter 0, anything else S2 and filter 1).
        /// </summary>
        public ListaCampioni SismoAverage(List<SeismicData> elabVp, string waveType, List<PseudoIntervalProcessing> pi = null, Test currentTest = null)
        {
            this.ListaCampioni = new ListaCampioni();
            this.ListaCampioni.listaCampioni = new List<Campioni>();
            try
            {
                vpElabSum = new List<SeismicData>(elabVp);
                List<PseudoIntervalProcessing> piFilterList = null;
                // Filter source: an explicit pi list wins; with only currentTest they come from
                // GetPI for its folder; with neither they come from MainViewModel.
                if (pi == null && currentTest == null)
                {
                    if (WaveType == "P")
                    {
                        piFilterList = PseudoInterval.GetPIElab(this.MainViewModel, (string)null);
                    }
                    else
                    {

                        piFilterList = PseudoInterval.GetPIElabVs(this.MainViewModel, (string)null);
                    }
                }
                else if (pi == null && currentTest != null)
                {
                    piFilterList = PseudoInterval.GetPI(null,
     currentTest.FolderName, WaveType);
                }
                else
                {
                    piFilterList = pi;
                }



                // Throws for a list shorter than two when the lower sensor is asked for, or for an
                // empty list; the catch below then returns the entries built so far, which is
                // none.
                PseudoIntervalProcessing filter = waveType == "u" ? piFilterList[0] : piFilterList[1];


                var listElabUpVp = new List<List<double>>();


                double passo = WaveType == "P" ? ReportDataSource.CurrentOptions.VpOptions.Step : ReportDataSource.CurrentOptions.VsOptions.Step;
                // Depths are sorted by Zsensor, and Znext comes from this full list, so a depth
                // skipped below can still be the Znext of the depth before it.
                var listGroupped = filter.ListZData.OrderBy(z => z.Zsensor).ToList();

                int count = listGroupped.Count;
                for (int i = 0; i < count; i++)
                {
                    Zdata elem = listGroupped[i];
                    // The last depth has no following depth, so its Znext is its own Zsensor plus
                    // the step.
                    double ZNext = elem.Zsensor + passo;
                    int next = i + 1;
                    if (next < count)
                        ZNext = listGroupped[i + 1].Zsensor;


                    Campioni campioni = new Campioni();

                    campioni.Zsensor = elem.Zsensor;
                    campioni.Znext = ZNext;
                    campioni.Tmarker = elem.TimeMarker;
                    campioni.list = new List<double>();


                    var delaySample = 0.0;
                    var sampleTime = (int)50;
                    var nSamples = 1700;
                    var listSism = new List<List<double>>();
                    // Only files with Select set are read, and each is matched to a trace in
                    // elabVp by IdFile; delay, sample time and sample count end up taken from the
                    // last matched trace.
                    foreach (SeismFile item in elem.SeismList)
                    {
                        if (item.Select == false)
                            continue;
                        int id = item.IdFile;
                        var sismo = elabVp.Find(x => x.ID == id);
                        // A selected file with no matching trace in elabVp is skipped, and the
                        // remaining files of the depth are still read.
                        if (sismo == null)
                            continue;


                        delaySample = sismo.ExternalTrigger.Delay;
                        sampleTime = sismo.SampleTime.HasValue ? sismo.SampleTime.Value : sampleTime;
                        nSamples = sismo.Samples.HasValue ? sismo.Samples.Value : nSamples;



                        var listCamioni = new List<double>();
                        foreach (SismoSample sample in sismo.SismoSamples)
                        {
                            if (waveType == "u")
                            {
                                listCamioni.Add((double)sample.S1);
                            }
                            else
                            {
                                listCamioni.Add((double)sample.S2);
                            }
                        }

                        listSism.Add(listCamioni);

                    }



                    //Check se quelli presi per fare la media hanno tutti le stesse campioni.


                    var lenght = listSism.Select(x => x.Count());
                    // A depth with no matched trace also fails this check, because
                    // Distinct().Count() is then 0, so it is logged and skipped like a depth whose
                    // traces differ in length.
                    if (lenght.Distinct().Count() != 1)
                    {
                        Log.WriteLog("***", "VpPIElabViewModel.SismoAverage", "Le liste di campioni hanno lunghezze differenti");
                        continue;
                    }
                    else
                    {
                        int len = lenght.First();
                        var listacampioni = new List<double>();
                        for (int i1 = 0; i1 < len; i1++)
                        {
                            // Averages index by index across traces: traces [2, 4] and [4, 8] give
                            // [3, 6].
                            var avg = listSism.Average(x => x[i1]);
                            listacampioni.Add(avg);
                            campioni.list.Add(avg);
                        }
                        campioni.SampleTime = sampleTime;
                        campioni.nSamples = nSamples;
                        campioni.DelaySample = delaySample;

                        listElabUpVp.Add(listacampioni);
                        this.ListaCampioni.listaCampioni.Add(campioni);
                    }



                }



                // Runs once after all depths, so every entry receives the largest DelaySample of
                // the whole list.
                this.ListaCampioni.listaCampioni = SetMaxSampleDelay(this.ListaCampioni.listaCampioni);
                return ListaCampioni;

            }
            catch (Exception ex)
            {
                Log.W("SismoAverage.cs" + ex.StackTrace);
                return ListaCampioni;
            }
        }

        /// <summary>
        /// Finds the largest DelaySample and writes it into DelaySampleMax of every entry; delays
        /// 3, 7 and 5 give 7 for all three. On an empty list Max throws, the exception is logged
        /// and the list is returned unchanged.
        /// </summary>
        public List<Campioni> SetMaxSampleDelay(List<Campioni> listaCampioni)
        {
            try
            {
                List<double> list = new List<double>();
                foreach (var item in listaCampioni)
                {
                    list.Add(item.DelaySample);
                }

                var max = list.Max();

                foreach (var item in listaCampioni)
                {
                    item.DelaySampleMax = max;
                }



            }
            catch (Exception ex)
            {
                Log.W("SetMaxSampleDelay.cs" + ex.StackTrace);

            }
            return listaCampioni;
        }

        public List<SeismicData> ElabVp()
        {
            var serieVxElabViewModel = new SerieVxElab();
            var elabVp = new List<SeismicData>();

            try
            {

                // Sorts by depth and then by ID, and stores the sorted list back through the
                // property, which raises a VpAcquire change.
                this.VpAcquire = this.VpAcquire.OrderBy(x => x.ZRef).ThenBy(x => x.ID).ToList();


                foreach (var seism1 in VpAcquire)
                {
                    var newseism = seism1.Copy(true);

                    // Removes each channel's mean from its trace: S1 values 1, 2 and 6 have mean 3
                    // and become -2, -1 and 3.
                    var avg_y1 = seism1.SismoSamples.Average(x => x.S1).Value;
                    var avg_y2 = seism1.SismoSamples.Average(x => x.S2).Value;

                    var samples = new List<SismoSample>();
                    foreach (var sample in seism1.SismoSamples)
                    {
                        var san = new SismoSample();
                        var tempval1 = sample.S1 - avg_y1;
                        var tempval2 = sample.S2 - avg_y2;
                        san.S1 = tempval1;
                        san.S2 = tempval2;
                        san.Time = sample.Time;

                        var x = san;
                        samples.Add(x);
                    }

                    // The copy gets the new zero-mean samples with their original Time values, and
                    // Samples is reset to their count.
                    newseism.SismoSamples = samples;
                    newseism.Samples = samples.Count;
                    elabVp.Add(newseism);
                }


            }
            catch (Exception ex)
            {
                Log.W("ElabVp.cs" + ex.StackTrace);
            }
            // After an exception the traces processed before it are still returned, so the list
            // can be shorter than VpAcquire.
            return elabVp;

        }

    }


}
