/*
 * Loads a report's tests and builds the chart data for the selected one. LoadGraphData resets the
 * depth extents, fills Tests, and loads box definitions and graph pages. LoadTest builds a fresh
 * GraphTest from whichever DMT, Vs and Vp acquisitions the test has active. Along the way it
 * widens the shared extents MaxDepth, MinAbsZ and MaxAbsZ, computes combined parameters, rounds
 * values for display and announces the load through a LoadGraphMessage. Changing SelectedTestId
 * calls ChangeTest, which reloads through LoadTest, so the assignment inside LoadGraphData can
 * already trigger one load before the explicit one at its end.
 */
using Sdmt.BusinessObjects;
using Sdmt.Classes;
using Sdmt.Model;
using Sdmt.ViewModel.Chart;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using static Sdmt.Model.PseudoInterval;

namespace Sdmt.ViewModel
{
    /// <summary>
    /// Container for data to build elab pseudointerval chart
    /// </summary>
    internal class PseudoIntervalElab
    {
        /// <summary>
        /// Acquire and data elaboration list grouped by name
        /// </summary>
        internal List<PseudoIntervalItems> Items { get; set; }
    }

    /// <summary>
    /// Class containe data used for elab pseudointerval
    /// </summary>
    public class PseudoIntervalItems
    {
        /// <summary>
        /// Test name, an attribute value. Foreing key of acquire to data
        /// </summary>
        public string TestName { get; set; }
        /// <summary>
        /// List of filtered data from seismic velocities output, upper velocity of pseudointervals
        /// </summary>
        public List<SeismicData> FilteredUpSeism { get; set; }
        /// <summary>
        /// List of filtered data from seismic velocities output, lower velocity of pseudointervals
        /// </summary>
        public List<SeismicData> FilteredLowSeism { get; set; }
        /// <summary>
        /// Current elaboration output for upper pseudoterval
        /// </summary>
        internal List<SeismicData> ElabUpVp { get; set; }
        /// <summary>
        /// Current elaboration output for lower pseudointerval
        /// </summary>
        internal List<SeismicData> ElabLowVp { get; set; }
    }

    /// <summary>
    /// Each LoadTest call replaces GraphTest with a new instance, and the setter announces that
    /// change so bindings can follow the new object.
    /// </summary>
    public class GraphsViewModel : GraphsViewModelBase
    {
        /// <summary>
        /// Deepest points found for DMT, Vs and Vp by LoadTest. LoadTest resets MaxDepth but not
        /// these three, so a section that is inactive for the current test keeps the value from an
        /// earlier test.
        /// </summary>
        internal double MaxDepthDmt;
        internal double MaxDepthVs;
        internal double MaxDepthVp;

        bool scrollBarVisible;
        public bool ScrollBarVisible
        {
            get { return scrollBarVisible; }

            set
            {
                if (scrollBarVisible != value)
                {
                    scrollBarVisible = value;
                    RaisePropertyChanged("ScrollBarVisible");
                }
            }
        }

        string selectedTestId;
        public string SelectedTestId
        {
            get { return selectedTestId; }

            // ChangeTest runs before the change notification, so the test is already reloaded when
            // listeners see the new id. Assigning the same id again does nothing and does not
            // reload.
            set
            {
                if (selectedTestId != value)
                {
                    selectedTestId = value;
                    ChangeTest();
                    RaisePropertyChanged("SelectedTestId");
                }
            }
        }

        Test selectedTest;
        public Test SelectedTest
        {
            get { return selectedTest; }

            set
            {
                if (selectedTest != value)
                {
                    selectedTest = value;
                    RaisePropertyChanged("SelectedTest");
                }
            }
        }

        /// <summary>
        /// Position of the selected test in Tests, set by ChangeTest. IndexOf yields -1 when the
        /// test returned by ReportDataSource is not found in the collection.
        /// </summary>
        int selectedTestNum;
        public int SelectedTestNum
        {
            get { return selectedTestNum; }

            set
            {
                if (selectedTestNum != value)
                {
                    selectedTestNum = value;
                    RaisePropertyChanged("SelectedTestNum");
                }
            }
        }
        ObservableCollection<Test> tests;
        /// <summary>
        /// List of all tests for report
        /// </summary>
        public ObservableCollection<Test> Tests
        {
            get { return tests; }
            set
            {
                if (tests != value)
                {
                    tests = value;
                    RaisePropertyChanged("Tests");
                }
            }
        }

        FScaleEvaluation fScaleEvaluationList;
        public FScaleEvaluation FScaleEvaluationList
        {
            get { return fScaleEvaluationList; }

            set
            {
                if (fScaleEvaluationList != value)
                {
                    fScaleEvaluationList = value;
                    RaisePropertyChanged("FScaleEvaluationList");
                }
            }
        }

        GraphTest graphTest;
        public GraphTest GraphTest
        {
            get { return graphTest; }

            set
            {
                if (graphTest != value)
                {
                    graphTest = value;
                    RaisePropertyChanged("GraphTest");
                }
            }
        }

        RelayCommand loadedCommand;
        public RelayCommand LoadedCommand
        {
            get
            {
                // Created on first read and cached, so every binding gets the same command
                // instance.
                if (loadedCommand == null)
                {
                    loadedCommand = new RelayCommand(() => LoadGraphData());
                }
                return loadedCommand;
            }
        }

        RelayCommand testChangedCommand;
        public RelayCommand TestChangedCommand
        {
            get
            {
                if (testChangedCommand == null)
                {
                    testChangedCommand = new RelayCommand(() => ChangeTest());
                }
                return testChangedCommand;
            }
        }

        public double GammaTop { get; private set; }

        /// <summary>
        /// Passes null for the last two arguments of PseudoInterval.GetMarkerTime and uses
        /// MainViewModel.
        /// </summary>
        public List<MarkerTimeSismo> GetMarkerTime(string waveType)
        {
            return PseudoInterval.GetMarkerTime(MainViewModel, waveType, null, null);
        }

        public List<PseudoIntervalProcessing> GetPIElab(string testName, string onda)
        {
            List<PseudoIntervalProcessing> result;
            // Only the exact string "P" selects the Vp elaboration. Any other value, including
            // null or a lowercase "p", falls through to the Vs variant.
            if (onda == "P")
            {
                result = PseudoInterval.GetPIElab(MainViewModel, testName);
            }
            else
            {
                result = PseudoInterval.GetPIElabVs(MainViewModel, testName);
            }
            return result;
        }

        public object GetVp(string v)
        {
            PseudoInterval.GetMarkerTime(MainViewModel, "u", null, null);
            return null;
        }

        /// <summary>
        /// Load and elaboration data
        /// </summary>
        public void LoadGraphData()
        {
            // MaxAbsZ starts at -1000 so the first Math.Max against a test elevation takes that
            // elevation. MinAbsZ starts at 0, so later Math.Min calls can lower it but never raise
            // it above 0.
            MinAbsZ = 0;
            MaxAbsZ = -1000;
            MaxDepth = 0;
            CanShowWater = true;

            LoadGraphOptions();

            // A new collection is assigned rather than cleared, so bindings receive the Tests
            // change notification.
            Tests = new ObservableCollection<Test>();
            foreach (Test t in ReportDataSource.GetTests())
            {
                Tests.Add(t);
            }
            if (Tests.Count > 0)
            {
                // Assigning the current test's folder name reloads it through ChangeTest when the
                // id differs from the previous one. The LoadTest call at the end loads it again in
                // either case.
                SelectedTestId = ReportDataSource.CurrentTest.FolderName;
            }

            BoxDefinitions = ReportDataSource.LoadBoxDefinitions();
            FScaleEvaluationList = new FScaleEvaluation("");
            GraphPages = ReportDataSource.LoadGraphPages();

            LoadTest(ReportDataSource.CurrentTest, true, false);
        }

        public void ChangeTest()
        {
            // A null result, for an id that is not found, leaves the current GraphTest and
            // SelectedTestNum untouched.
            Test t = ReportDataSource.GetTestById(SelectedTestId);
            if (t != null)
            {
                SelectedTestNum = Tests.IndexOf(t);
                LoadTest(t, true, false);
            }
        }

        /// <summary>
        /// getPI only controls whether the Vp acquisition is reloaded before pseudo-interval depths
        /// are read in Vp mode 2. onlyDepth skips the G0M, Csdmt and G0Rho calculations while still
        /// loading data and depths. A null test skips all loading but still sends the message. Any
        /// exception is logged and swallowed, leaving whatever state was set before it.
        /// </summary>
        public void LoadTest(Test test, bool getPI = true, bool onlyDepth = false)
        {
            try
            {
                if (test != null)
                {
                    //Init
                    MainViewModel.MaxAbsDepth = 0;
                    // Only MaxDepth and MainViewModel.MaxAbsDepth are reset here. MinAbsZ and
                    // MaxAbsZ keep accumulating across calls until LoadGraphData resets them.
                    MaxDepth = 0;
                    GraphTestCode = test.FolderName;
                    GraphTest = new GraphTest
                    {
                        Code = test.FolderName,
                        Name = test.Name,
                        Date = test.Date,
                        EndDate = test.EndDate,
                        Zabs = test.Zabs,
                        Zw = test.Zw
                    };

                    GraphTest.InitColor(test);

                    // This reads GammaTop from the ElabDmt that the new GraphTest starts with,
                    // before LoadDmt replaces it. When DMT is active it is read again from the
                    // loaded DMT data.
                    GammaTop = GraphTest.ElabDmt.GammaTop;

                    // Controllo se la prova dmt è attiva
                    if (test.IsDmtActive > 0)
                    {
                        //Carico la prova DMT: Dati + parametri elaborati
                        GraphTest.ElabDmt = ReportDataSource.LoadDmt(test);
                        GammaTop = GraphTest.ElabDmt.GammaTop;
                        // An empty DMT list leaves HasDmt unset and adds nothing to the depth
                        // extents.
                        if (GraphTest.ElabDmt.DmtList.Any())
                        {
                            //Max dmt depth
                            MaxDepth = GraphTest.ElabDmt.DmtList.Max(x => x.Depth);
                            MaxDepthDmt = MaxDepth;

                            GraphTest.DeltaA = GraphTest.ElabDmt.DeltaA;
                            GraphTest.DeltaB = GraphTest.ElabDmt.DeltaB;
                            // If either stored delta is missing, both are recomputed by CalcDelta,
                            // so a single stored value is replaced as well.
                            if (!(GraphTest.DeltaA.HasValue && GraphTest.DeltaB.HasValue))
                            {
                                CalcDelta(test, out double deltaA, out double deltaB);
                                GraphTest.DeltaA = deltaA;
                                GraphTest.DeltaB = deltaB;
                            }
                            // Each copied item gets an absolute elevation of test elevation minus
                            // depth; for example, Zabs 100 and depth 3.2 give 96.8. HasC becomes
                            // true if any reading has a C value.
                            ObservableCollection<DmtElabItem> dmtElab = new ObservableCollection<DmtElabItem>();
                            foreach (DmtItem item in GraphTest.ElabDmt.DmtList)
                            {
                                dmtElab.Add(new DmtElabItem
                                {
                                    Depth = item.Depth,
                                    Zabs = test.Zabs - item.Depth,
                                    A = item.A,
                                    B = item.B,
                                    C = item.C != null ? item.C : null,
                                    TimeA = item.TimeA,
                                    TimeB = item.TimeB,
                                    TimeStart = item.TimeStart,
                                    Thrust = item.Thrust,
                                    DeltaA = item.DeltaA,
                                    DeltaB = item.DeltaB,
                                });
                                if (item.C != null)
                                    GraphTest.HasC = true;
                            }

                            // Elab runs on the full-precision copies before they are added to
                            // DmtItems and rounded. This keeps the derived DMT parameters from
                            // being computed from display-rounded inputs.
                            GraphTest.ElabDmt.Elab(test, dmtElab, GraphTest.DeltaA, GraphTest.DeltaB);

                            GraphTest.HasDmt = true;

                            for (int i = 0; i < dmtElab.Count; i++)
                            {
                                GraphTest.DmtItems.Add(dmtElab[i]);
                            }

                            ArrotondamentoParametriDMT(GraphTest.DmtItems);

                            // Takes the lowest DMT elevation into MinAbsZ. Since MinAbsZ starts at
                            // 0, this only changes it when an elevation is below 0.
                            MinAbsZ = Math.Min(MinAbsZ, GraphTest.DmtItems.Min(x => x.Zabs));

                            RaisePropertyChanged("DmtItems");
                        }
                    }

                    if (test.IsVsActive > 0)
                    {
                        GraphTest.VsAcquire.Clear();
                        GraphTest.LoadVsAcquire(test);
                        // Gamma top comes from ElabDmt. That is the DMT result when DMT data
                        // loaded, and otherwise the value the new GraphTest starts with.
                        double gammaTop = GraphTest.ElabDmt.GammaTop;
                        GraphTest.GammaVs = new Gamma(GraphTest.TiElabMainListVs.ToList(), gammaTop);
                        Gamma.GammaType();

                        double lastSensDepth = 0;
                        // Mode 1 takes the deepest ZRef from the elaborated Vs list. Any other
                        // positive mode, or mode 1 with an empty list, asks GetLastSensDepth for
                        // the depth instead.
                        if (test.IsVsActive == 1 && GraphTest.TiElabMainListVs.Count > 0)
                        {
                            lastSensDepth = GraphTest.TiElabMainListVs.Max(x => x.ZRef);
                        }
                        else
                        {
                            lastSensDepth = GetLastSensDepth(test, GraphTest, "Vs");
                        }
                        // The depth extents only widen. For example, a DMT depth of 18 and a last
                        // Vs sensor at 24 give MaxDepth 24, and with Zabs 150 the sensor elevation
                        // 126 is offered to MinAbsZ.
                        MaxDepth = Math.Max(MaxDepth, lastSensDepth);
                        double lastSensAbs = GraphTest.Zabs - lastSensDepth;

                        MaxDepthVs = lastSensDepth;
                        MinAbsZ = Math.Min(MinAbsZ, lastSensAbs);
                        MaxAbsZ = Math.Max(this.MaxAbsZ, test.Zabs);
                    }

                    if (test.IsVpActive == 1)
                    {
                        GraphTest.VpAcquire.Clear();
                        GraphTest.LoadVpAcquire(test, true);

                        double lastSensDepth = 0;
                        if (test.IsVpActive == 1)
                        {
                            if (GraphTest.TiElabMainListVp.Count > 0)
                            {
                                // Deepest ZRef of the elaborated Vp list. With an empty list the
                                // depth stays 0, and the Math.Max call below leaves MaxDepth
                                // unchanged.
                                lastSensDepth = GraphTest.TiElabMainListVp.Max(x => x.ZRef);
                            }
                        }
                        else
                        {
                            lastSensDepth = GetLastSensDepth(test, GraphTest, "Vp");
                        }
                        MaxDepth = Math.Max(MaxDepth, lastSensDepth);
                        double lastSensAbs = GraphTest.Zabs - lastSensDepth;

                        MaxDepthVs = lastSensDepth;
                        MinAbsZ = Math.Min(MinAbsZ, lastSensAbs);
                        MaxAbsZ = Math.Max(this.MaxAbsZ, test.Zabs);
                    }

                    // Mode 2 reads the depth of the last sensor in the second pseudo-interval
                    // result (index 1) of the P-wave data. Any exception here, including one from
                    // a list with fewer than two results, is swallowed; MaxDepthVp, MaxDepth and
                    // MaxAbsZ keep whatever values they had when it was thrown.
                    if (test.IsVpActive == 2)
                    {
                        try
                        {
                            if (getPI)
                            {
                                GraphTest.LoadVpAcquire(test, true);
                            }
                            List<PseudoIntervalProcessing> picTempNewVp = Model.PseudoInterval.GetPI(null, test.FolderName, "P");
                            if (picTempNewVp != null)
                            {
                                if (picTempNewVp.Count > 0)
                                {
                                    if (picTempNewVp[1].ListZData.Count > 0)
                                    {
                                        Zdata last = picTempNewVp[1].ListZData.Last();
                                        if (last != null)
                                        {
                                            double depth = last.Zsensor;
                                            MaxDepthVp = depth;
                                            MaxDepth = Math.Max(MaxDepth, depth);
                                        }
                                    }
                                }
                            }
                            MaxAbsZ = Math.Max(this.MaxAbsZ, test.Zabs);
                        }
                        catch (Exception)
                        {
                        }
                    }

                    if (!onlyDepth)
                    {
                        // G0M and Csdmt combine DMT and Vs results, so they run only when both
                        // have loaded.
                        if (GraphTest.HasDmt && GraphTest.HasVs)
                        {
                            GraphTest.CalcG0M(test);
                            GraphTest.CalcCsdmt(test);
                        }
                    }

                    if (!onlyDepth)
                    {
                        // G0Rho uses the GammaTop read above and runs only when Vs or Vp is in
                        // mode 1.
                        if (GraphTest.HasVs || GraphTest.HasVp)
                        {
                            if (test.IsVsActive == 1 || test.IsVpActive == 1)
                            {
                                GraphTest.CalcG0Rho(test, GammaTop);
                            }
                        }
                    }

                    // When no section produced a depth, the default YMaxNoValue of a new YAxis
                    // gives the chart axis a range.
                    if (MaxDepth == 0)
                    {
                        YAxis ya = new YAxis();
                        MaxDepth = (double)ya.YMaxNoValue;
                    }

                    //Arrotondo i valori Vs e G0 per la visualizzazione
                    ArrotondamentoParametriSismici(GraphTest.TiElabMainListVs);
                }

                // Sent even when test is null, carrying the name of whichever GraphTest is
                // current. If GraphTest is null at this point, the access throws and the exception
                // ends up in the log below.
                LoadGraphMessage m = new LoadGraphMessage
                {
                    Content = GraphTest.Name
                };
                Messenger.Default.Send(m);
            }
            catch (Exception ex)
            {
                Log.W($"Eccezione in LoadTest() {ex.Message}\n{ex.StackTrace}");
            }
        }

        /// <summary>
        /// Arrotondo parametri sismici
        /// </summary>
        /// <param name="tiElabMainListVs"></param>
        public static void ArrotondamentoParametriSismici(ObservableCollection<ElabTIMainListItem> tiElabMainListVs)
        {
            // Rounds in place: ZRef and Zabs to 2 decimals, VsMedia and Rho to whole units, and G0
            // to 1 decimal, leaving null values null. Math.Round defaults to round-half-to-even,
            // so a VsMedia of 245.5 becomes 246 but 244.5 becomes 244. An exception stops the loop
            // part way, leaving earlier items rounded and later ones not, and is only logged.
            try
            {
                foreach (ElabTIMainListItem item in tiElabMainListVs)
                {
                    item.ZRef = Math.Round(item.ZRef, 2);
                    item.Zabs = Math.Round(item.Zabs, 2);
                    item.VsMedia = item.VsMedia != null ? Math.Round((double)item.VsMedia, 0) : item.VsMedia;
                    item.G0 = item.G0 != null ? Math.Round((double)item.G0, 1) : item.G0;
                    item.Rho = item.Rho != null ? Math.Round((double)item.Rho, 0) : item.Rho;
                }
            }
            catch (Exception ex)
            {
                Log.Wl("Errore arrotondamento Parametri sismici", ex, showMessage: false, showToast: true);
            }
        }

        /// <summary>
        /// Arrotondo parametri DMT
        /// </summary>
        /// <param name="dmtItems"></param>
        public static void ArrotondamentoParametriDMT(ObservableCollection<DmtElabItem> dmtItems)
        {
            // Rounds each DMT value in place for display, mostly to 1 or 2 decimals, and P0, P1,
            // P2, DeltaP, Su, DmtVs, Rho and G0 to whole units. Nullable values are rounded only
            // when present. As with the seismic rounding, an exception is logged and ends the loop
            // part way.
            try
            {
                foreach (DmtElabItem item in dmtItems)
                {
                    item.Depth = Math.Round(item.Depth, 2);
                    if (item.A.HasValue) item.A = Math.Round(item.A.Value, 2);
                    if (item.B.HasValue) item.B = Math.Round(item.B.Value, 2);
                    if (item.C.HasValue) item.C = Math.Round(item.C.Value, 2);
                    if (item.DeltaA.HasValue) item.DeltaA = Math.Round(item.DeltaA.Value, 2);
                    if (item.DeltaB.HasValue) item.DeltaB = Math.Round(item.DeltaB.Value, 2);
                    if (item.P0.HasValue) item.P0 = Math.Round(item.P0.Value, 0);
                    if (item.P1.HasValue) item.P1 = Math.Round(item.P1.Value, 0);
                    if (item.P2.HasValue) item.P2 = Math.Round(item.P2.Value, 0);
                    item.Uo = Math.Round(item.Uo, 2);
                    if (item.DeltaP.HasValue) item.DeltaP = Math.Round(item.DeltaP.Value, 0);
                    item.Gamma = Math.Round(item.Gamma, 1);
                    item.SigmaEff = Math.Round(item.SigmaEff, 1);
                    item.SigmaV = Math.Round(item.SigmaV, 1);
                    if (item.SigmaPrimoV.HasValue) item.SigmaPrimoV = Math.Round(item.SigmaPrimoV.Value, 1);
                    if (item.SigmaTotalH.HasValue) item.SigmaTotalH = Math.Round(item.SigmaTotalH.Value, 1);
                    if (item.SigmaH.HasValue) item.SigmaH = Math.Round(item.SigmaH.Value, 1);
                    if (item.SigmaTotalH.HasValue) item.SigmaTotalH = Math.Round(item.SigmaTotalH.Value, 1);
                    if (item.SigmaP.HasValue) item.SigmaP = Math.Round(item.SigmaP.Value, 1);
                    if (item.SigmaPQD.HasValue) item.SigmaPQD = Math.Round(item.SigmaPQD.Value, 1);
                    if (item.Ocr.HasValue) item.Ocr = Math.Round(item.Ocr.Value, 1);
                    if (item.OcrQD.HasValue) item.OcrQD = Math.Round(item.OcrQD.Value, 1);
                    if (item.Id.HasValue) item.Id = Math.Round(item.Id.Value, 2);
                    if (item.Ed.HasValue) item.Ed = Math.Round(item.Ed.Value, 1);
                    if (item.Kd.HasValue) item.Kd = Math.Round(item.Kd.Value, 1);
                    if (item.Ko.HasValue) item.Ko = Math.Round(item.Ko.Value, 2);
                    if (item.KoQD.HasValue) item.KoQD = Math.Round(item.KoQD.Value, 2);
                    if (item.Ud.HasValue) item.Ud = Math.Round(item.Ud.Value, 2);
                    item.UdReal = Math.Round(item.UdReal, 2);
                    if (item.M.HasValue) item.M = Math.Round(item.M.Value, 1);
                    if (item.Su.HasValue) item.Su = Math.Round(item.Su.Value, 0);
                    if (item.PhiAx.HasValue) item.PhiAx = Math.Round(item.PhiAx.Value, 1);
                    if (item.PhiPk.HasValue) item.PhiPk = Math.Round(item.PhiPk.Value, 1);
                    if (item.PhiPs.HasValue) item.PhiPs = Math.Round(item.PhiPs.Value, 1);
                    if (item.DmtVs.HasValue) item.DmtVs = Math.Round(item.DmtVs.Value, 0);
                    if (item.Rho.HasValue) item.Rho = Math.Round(item.Rho.Value, 0);
                    if (item.G0.HasValue) item.G0 = Math.Round(item.G0.Value, 0);
                }
            }
            catch (Exception ex)
            {
                Log.Wl("Errore arrotondamento", ex, showMessage: false, showToast: true);
            }
        }

        private double GetLastSensDepth(Test test, GraphTest graphTest, string v)
        {
            double lastSensDepth = 0;
            // Returns 0 when no depth is found or when an exception is logged. With the averaging
            // option on, it uses the last average depth from GetZavg: from PiElabNewVp for Vp when
            // that has values, otherwise from PiElabVs. With the option off, Vp takes the last
            // sensor depth among the second pseudo-interval result's entries with Status 0, and Vs
            // takes the last Z of PiElabVs.LowElabParam.
            try
            {
                // The averaging option is read from the Vs or Vp pseudo-interval options, matching
                // v.
                bool isVsAverage = v == "Vs" ? ReportDataSource.CurrentOptions.VsOptions.PseudoIntervalOptions.IsVsAVerage : ReportDataSource.CurrentOptions.VpOptions.PseudoIntervalOptions.IsVsAVerage;
                List<PseudoIntervalProcessing> picTempNew = v == "Vp" ? PseudoInterval.GetPIElab(null, test.FolderName) : PseudoInterval.GetPIElab(null, test.FolderName);

                //Sono usate le profondità delle velocità medie in base al parametro IsVsAverage
                if (isVsAverage)
                {
                    //Usiamo i risultati PiElab
                    if (v == "Vp" && graphTest.PiElabNewVp != null && graphTest.PiElabNewVp.GetZavg() != null && graphTest.PiElabNewVp.GetZavg().Count > 0)
                    {
                        lastSensDepth = graphTest.PiElabNewVp.GetZavg().Last();
                    }
                    else
                    {
                        if (graphTest.PiElabVs != null)
                        {
                            var lowSensDepths = graphTest.PiElabVs.GetZavg();
                            if (lowSensDepths.Count > 0)
                            {
                                lastSensDepth = lowSensDepths.Last();
                            }
                        }
                    }
                }
                else
                {
                    if (v == "Vp")
                    {
                        var zData = picTempNew.Count > 0 ? picTempNew[1].ListZData.FindAll(x => x.Status == 0) : new List<Zdata>();
                        if (zData.Count > 0)
                        {
                            lastSensDepth = zData.Last().Zsensor;
                        }
                    }
                    else
                    {
                        List<ElabParam> lowElabParam = graphTest.PiElabVs != null ? graphTest.PiElabVs.LowElabParam : null;
                        if (lowElabParam != null && lowElabParam.Count > 0)
                        {
                            lastSensDepth = lowElabParam.Count > 0 ? lowElabParam.Last().Z : 0;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.W($"Eccezione in GetLastSensDepth() {ex.Message}\n{ex.StackTrace}");
            }
            return lastSensDepth;
        }

        private double CalcolaUo(double depth1, double depth2, double uo1, double uo2)
        {
            // Linear interpolation of Uo at the midpoint of two depths. For depths 2 and 4 with Uo
            // 10 and 30, the depth is 3, slope m is 10, intercept q is -10, and the result is 20.
            // Equal depths divide by zero, which gives an infinite or NaN result in double
            // arithmetic.
            double depth = (depth2 + depth1) / 2;
            double m = (uo2 - uo1) / (depth2 - depth1);
            double q = uo1 - m * depth1;
            return m * depth + q;
        }

        [Obsolete("Utilizzare GetLastSensDepth()")]
        double xxGetLastSensDepth(ObservableCollection<ElabTIMainListItem> tiElabMainListVs, string folderWave = "Vs")
        {
            try
            {
                // Looks for seismogram file names on the last item, then on the one before it. It
                // loads the first listed .sdm file from the site folder under the test code and
                // wave folder, and returns the depth of the sensor at index 1. It returns 0 after
                // logging when no files are listed or anything throws, including on a list with
                // fewer than two items.
                var analyzedDepth = tiElabMainListVs.Last();
                List<string> sismo = new List<string>();
                if (analyzedDepth.Nfile != null)
                {
                    sismo = analyzedDepth.Nfile;
                }
                else
                {
                    analyzedDepth = tiElabMainListVs[GraphTest.TiElabMainListVs.Count - 2];
                    if (analyzedDepth.Nfile != null)
                    {
                        sismo = analyzedDepth.Nfile;
                    }
                }

                if (sismo.Count == 0)
                {
                    Log.W(1, "Errore lettura sismogramma: Non risultano file a quella profondita", "GetLastSensDepth");
                    return 0;
                }

                DataServiceXML ds = new DataServiceXML();
                string fileName = System.IO.Path.Combine(ReportDataSource.SiteFolder, GraphTest.Code, folderWave, $"{sismo[0]}.sdm");
                SeismicData s = ds.LoadSismogramma(fileName, true);
                return s.Sensors[1].ZSensor;
            }
            catch (Exception ex)
            {
                Log.W(0, $"Errore lettura sismogramma: {ex.Message}", "GetLastSensDepth");
                return 0;
            }
        }
    }
}
