/*
 * Builds per-depth lists of S-wave samples (ListaCampioni) for pseudo-interval processing of the
 * upper ("u") or lower ("l") sensor channel. LoadedCommand runs InitData, which calls LoadTest for
 * the upper channel. LoadTest finds the test and loads its PI processing list, whose first entry
 * drives the upper channel and whose second drives the lower, then checks that channel's filter.
 * When the filter is enabled, filtered traces from a VsPiAcquireViewModel2 go to
 * CreoListaCampioni. Otherwise raw S acquisitions are loaded into VsAcquire, recentred by ElabVs
 * and averaged per depth by SismoAverage. Both routes replace the ListaCampioni property.
 */
namespace Sdmt.ViewModel
{
    using GalaSoft.MvvmLight.Command;
    using GalaSoft.MvvmLight.Messaging;
    using Sdmt.BusinessObjects;
    using Sdmt.Classes;
    using Sdmt.Model;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    internal class VsPiElabViewModel2 : VpPiElabViewModel
    {
        public VsPiElabViewModel2()
            : base("S")
        {

        }
    }

    internal class VsPiAcquireViewModel2 : VpPiAcquireViewModel
    {
        public VsPiAcquireViewModel2()
            : base("S")
        {

        }
    }

    public class VsPiElabViewModel : MyViewModelBase
    {
        private List<SeismicData> vsElabSum;

        public List<SeismicData> VsElabSum
        {
            get { return vsElabSum; }
            set
            {
                if (value != vsElabSum)
                {
                    vsElabSum = value;
                    RaisePropertyChanged("VsElabSum");
                }
            }
        }

        private ListaCampioni listaCampioni;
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



        public VsPiElabViewModel()
        {

        }
        private RelayCommand loadedCommand;



        public RelayCommand LoadedCommand
        {
            get
            {
                if (loadedCommand == null)
                    loadedCommand = new RelayCommand(InitData);

                return loadedCommand;
            }
        }
        void InitData()
        {
            LoadTest("u");
        }

        /// <summary>
        /// Static, so every instance reads the same shared field.
        /// </summary>
        public static Site CurrentSite { get { return _currentSite; } }

        private List<SeismicData> vsAcquire;

        public List<SeismicData> VsAcquire
        {
            get { return vsAcquire; }
            set
            {
                if (vsAcquire != value)
                {
                    vsAcquire = value;
                    RaisePropertyChanged("VsAcquire");
                }
            }
        }

        private ObservableCollection<SensorZSeism> sensorUSeismList;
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

        private ObservableCollection<SensorZSeism> sensorLSeismList;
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


        private static Site _currentSite;

        /// <summary>
        /// With folderTest null the current test is used; otherwise the test with that FolderName
        /// in the current site is looked up and made current through SelectTest. Nothing happens
        /// when no test is found or when the PI list is empty. A non-empty list must hold at least
        /// two entries, since both are read below.
        /// </summary>
        public void LoadTest(string waveType, string folderTest = null)
        {
            Test test;
            if (folderTest == null)
                test = ReportDataSource.CurrentTest;
            else
            {
                test = ReportDataSource.CurrentSite.Tests.FirstOrDefault(x => x.FolderName == folderTest);
                ReportDataSource.SelectTest(test);
            }

            if (test == null) return;

            //load the PI elab for S wave
            List<PseudoIntervalProcessing> listPIElab;
            // A folder name routes the lookup through that folder with no MainViewModel.
            if (folderTest != null)
                listPIElab = PseudoInterval.GetPIElabVs((MainViewModel)null, folderTest);
            else
                listPIElab = PseudoInterval.GetPIElabVs(MainViewModel, true);

            if (listPIElab.Count == 0) return;

            var filterCodeU = listPIElab[0].PIFilter.FilterCode;
            var filterCodeL = listPIElab[1].PIFilter.FilterCode;
            var cutFrequencyU = listPIElab[0].PIFilter.CutFrequency;
            var cutFrequencyL = listPIElab[1].PIFilter.CutFrequency;
            var isEnabledU = listPIElab[0].PIFilter.Enabled;
            var isEnabledL = listPIElab[1].PIFilter.Enabled;

            //---> SEISM ANALYSIS
            if (waveType == "u" && isEnabledU)
            {
                // Upper channel with its filter enabled: the filtered traces become sample lists
                // directly, without averaging.
                VsPiAcquireViewModel2 vsPiAcquireViewModel = new VsPiAcquireViewModel2();
                List<SeismicData> sismoFiltrati = vsPiAcquireViewModel.GetFilteredSismo(waveType, listPIElab);

                var listaCampioni = CreoListaCampioni(sismoFiltrati, waveType);
            }
            else if (waveType == "u")
            {
                //load Vs sis
                VsAcquire = ReportDataSource.LoadVxAcquire("S", false);
                // ElabVs reads VsAcquire, so the load on the line above has to come first.
                List<SeismicData> elabVs = ElabVs();
                //filter the elabVs list
                elabVs = elabVs.FindAll(x => x.TriggerType == (int)TypeTrigger.DESTRO); //right triggers
                // Unlike the lower branch, the upper one averages only the kept trigger type.
                SismoAverage(elabVs, waveType);
            }

            //---> LOWER SEISM ANALYSIS

            if (waveType == "l" && isEnabledL)
            {
                // Same filtered route as the upper channel, driven by the second PI entry's
                // filter.
                VsPiAcquireViewModel2 vsPiAcquireViewModel = new VsPiAcquireViewModel2();
                List<SeismicData> sismoFiltrati = vsPiAcquireViewModel.GetFilteredSismo(waveType, listPIElab);

                var listaCampioni = CreoListaCampioni(sismoFiltrati, waveType);
            }
            else if (waveType == "l")
            {
                //load Vs sis
                VsAcquire = ReportDataSource.LoadVxAcquire("S", false);
                List<SeismicData> elabVs = ElabVs();
                // No trigger filter here, so every recentred trace is passed on.
                SismoAverage(elabVs, waveType);

            }

        }



        /// <summary>
        /// Sorts the traces by ZRef and turns each into a Campioni whose Znext is the next trace's
        /// ZRef, or ZRef plus the Vs step for the last one. For example, ZRef 2.0, 2.5 and 3.0 with
        /// step 1 give Znext 2.5, 3.0 and 4.0. A missing TimeMarker or SampleTime becomes 0.
        /// Samples come from SismoSamplesFiltered: S1 for "u" and S2 for any other wave type. Empty
        /// input yields an empty list.
        /// </summary>
        private ListaCampioni CreoListaCampioni(List<SeismicData> sismoFiltrati, string waveType)
        {
            ListaCampioni = new ListaCampioni();
            ListaCampioni.listaCampioni = new List<Campioni>();

            // The cast to int drops any fraction of the configured step.
            int step = (int)ReportDataSource.CurrentOptions.VsOptions.Step;

            sismoFiltrati = sismoFiltrati.OrderBy(z => z.ZRef).ToList();

            int cont = sismoFiltrati.Count;

            for (int i = 0; i < cont; i++)
            {
                var sisma = sismoFiltrati[i];
                double nextZ = sismoFiltrati[i].ZRef + step;
                int nextIndex = i + 1;
                if (nextIndex < cont) nextZ = sismoFiltrati[nextIndex].ZRef;

                double timeMarker = 0;
                if (sisma.TimeMarker.HasValue) timeMarker = sisma.TimeMarker.Value;

                int sampleTime = 0;
                if (sisma.SampleTime.HasValue) sampleTime = sisma.SampleTime.Value;

                Campioni campioni = new Campioni { id = sisma.ID, Tmarker = timeMarker, Zsensor = sisma.ZRef, Znext = nextZ, SampleTime = sampleTime };
                campioni.list = new List<double>();

                foreach (SismoSample item in sisma.SismoSamplesFiltered)
                {
                    if (waveType == "u")
                        campioni.list.Add((double)item.S1);
                    else
                        campioni.list.Add((double)item.S2);
                }
                ListaCampioni.listaCampioni.Add(campioni);
            }
            return ListaCampioni;
        }

        /// <summary>
        /// For each depth in the PI elab, averages sample by sample the selected traces of that
        /// depth. Selected IdFiles not found in elabVs are skipped.
        /// </summary>
        private ListaCampioni SismoAverage(List<SeismicData> elabVs, string waveType)
        {

            // Stores a new list holding the same trace references; the field is set directly, so
            // no VsElabSum notification is raised.
            vsElabSum = new List<SeismicData>(elabVs);

            // The PI list is loaded again here rather than taken from LoadTest; index 0 serves "u"
            // and index 1 every other wave type.
            List<PseudoIntervalProcessing> listPIElab = PseudoInterval.GetPIElabVs(MainViewModel, null);

            PseudoIntervalProcessing elab = waveType == "u" ? listPIElab[0] : listPIElab[1];

            ListaCampioni = new ListaCampioni();
            ListaCampioni.listaCampioni = new List<Campioni>();

            int step = (int)ReportDataSource.CurrentOptions.VsOptions.Step;

            // Depths are sorted by Zsensor so that Znext can be read from the next entry, with the
            // same step rule as CreoListaCampioni for the deepest one.
            List<Zdata> properData = elab.ListZData.OrderBy(z => z.Zsensor).ToList();

            int cont = properData.Count;



            for (int i = 0; i < cont; i++)
            {

                Zdata data = properData[i];

                double nextZ = properData[i].Zsensor + step;
                int nextIndex = i + 1;
                if (nextIndex < cont) nextZ = properData[nextIndex].Zsensor;

                Campioni campioni = new Campioni();

                campioni.Zsensor = data.Zsensor;
                campioni.Znext = nextZ;
                campioni.Tmarker = data.TimeMarker;
                campioni.list = new List<double>();

                double delay = 0;
                int sampleTime = 0;

                List<List<double>> listaSismoList = new List<List<double>>();

                // Only selected traces are used. When several match, delay and sampleTime end up
                // taken from the last one; the delay comes from sensor 0 for "u" and from sensor 1
                // otherwise.
                foreach (var sism in data.SeismList)
                {
                    if (sism.Select)
                    {
                        var idFile = sism.IdFile;
                        SeismicData dati = elabVs.Find(x => x.ID == idFile);
                        if (dati == null) continue;
                        delay = waveType == "u" ? dati.Sensors[0].DelaySample : dati.Sensors[1].DelaySample;
                        sampleTime = dati.SampleTime.HasValue ? dati.SampleTime.Value : 0;

                        List<double> listaSismo = new List<double>();

                        foreach (var item in dati.SismoSamples)
                        {
                            if (waveType == "u")
                                listaSismo.Add((double)item.S1);
                            else
                                listaSismo.Add((double)item.S2);
                        }

                        listaSismoList.Add(listaSismo);
                    }
                }

                var listaOutputLenghts = listaSismoList.Select(x => x.Count());

                // This also skips depths where no trace was selected or found, because an empty
                // list has zero distinct lengths. Skipped depths add no entry, so the result can
                // have fewer entries than properData.
                if (listaOutputLenghts.Distinct().Count() != 1)
                {
                    Log.WriteLog("***", "VsPIElabViewModel.SismoAverage", "Le liste di campioni hanno lunghezze differenti");
                    continue;
                }

                int maxCount = listaOutputLenghts.First();

                // Averages column by column: traces [2, 4] and [4, 8] give [3, 6].
                for (int j = 0; j < maxCount; j++)
                {
                    var sampleAverage = listaSismoList.Average(x => x[j]);
                    campioni.list.Add(sampleAverage);
                }

                campioni.SampleTime = sampleTime;
                campioni.DelaySample = delay;

                ListaCampioni.listaCampioni.Add(campioni);


            }

            return ListaCampioni;
        }




        /// <summary>
        /// Returns copies of every VsAcquire trace with S1 and S2 recentred and Samples set to the
        /// new count. For example, a raw S1 of 130 becomes 2.5 and a raw 127.5 becomes 0. Time is
        /// kept. VsAcquire must be loaded first.
        /// </summary>
        private List<SeismicData> ElabVs()
        {
            SerieVxElab serieVsElab = new SerieVxElab();

            List<SeismicData> list1 = new List<SeismicData>();


            foreach (var item0 in VsAcquire)
            {
                SeismicData data = item0.Copy(true);
                List<SismoSample> newList = new List<SismoSample>();

                foreach (var item in item0.SismoSamples)
                {
                    //shift the samples from the 127.5 center to 0
                    var r = new SismoSample { S1 = item.S1 - 127.5, S2 = item.S2 - 127.5, Time = item.Time };

                    newList.Add(r);
                }

                data.SismoSamples = newList;
                data.Samples = newList.Count;

                list1.Add(data);
            }
            return list1;
        }




    }
}
