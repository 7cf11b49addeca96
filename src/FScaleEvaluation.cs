/*
 * Computes one full-scale value per graph code from the measurement series of the enabled tests.
 * The constructor's tipo string picks which sources are read, and FsListCreate does all the work
 * during construction. It first gathers values per test and pooled across all selected tests, then
 * reduces each series through EvalFS, which picks a ceiling, and RoundFS, which snaps it to a
 * 1-2-4-5-8-10 step. The results go to MainViewModel.FsList and FsTEstList, which GetFsValue later
 * reads, while getSF reads this instance's own list.
 */
using Sdmt.BusinessObjects;
using Sdmt.Classes;
using Sdmt.Model;
using Sdmt.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Sdmt
{
    public class FScaleEvaluation
    {
        /// <summary>
        /// Pooled full-scale values keyed by upper-case graph codes such as "KD" or "SIGMAH". This
        /// field is null until the empty-tipo constructor or a completed FsListCreate assigns it,
        /// and getSF dereferences it directly.
        /// </summary>
        private List<FS> fsList;

        internal List<FS> GetFsList()
        {
            return fsList;
        }

        internal void SetFsList(List<FS> value)
        {
            this.fsList = value;
        }

        /// <summary>
        /// Chooses which source blocks FsListCreate reads. The values it compares against are
        /// "dmt", "dmtvs", "vsvsdmt", "g0g0DMT", "g0org0dmt", "vsorvsdmt", "Swave", "Pwave" and
        /// "xdmtvs". The comparisons are case-sensitive.
        /// </summary>
        private string Tipo;

        /// <summary>
        /// Holds one entry per enabled test, matched by folder name. Its FsValues keys use mixed
        /// case such as "Kd" and "SigmaH", unlike the upper-case codes in fsList.
        /// </summary>
        internal List<FSTest> fsTestList;

        public ObservableCollection<GraphTest> GraphTestList { get; }

        /// <summary>
        /// With an empty tipo, nothing is computed and fsList stays empty: it gives no full scale
        /// of its own, and GetFsValue reads MainViewModel.
        /// </summary>
        public FScaleEvaluation(string tipo = "")
        {
            if (tipo == "")
            {
                SetFsList(new List<FS>());
                return;
            }

            // Tipo has to be set before FsListCreate runs, because every source branch and the
            // LoadTest flag are decided by it.
            this.Tipo = tipo;

            var testList = new ObservableCollection<GraphTest>();

            FsListCreate(testList);
        }

        /// <summary>
        /// Tipo stays null on this path, so none of the tipo branches in FsListCreate match. Each
        /// selected test then gets empty series, and every full-scale value comes out as 0.
        /// </summary>
        public FScaleEvaluation(ObservableCollection<GraphTest> testList)
        {
            FsListCreate(testList);
        }

        private void FsListCreate(ObservableCollection<GraphTest> testList)
        {
            try
            {
                // The flag is cleared before any work is done, so it stays cleared even when the
                // collection below throws and the catch only logs.
                ViewModel.MainViewModel.FsIsDirt = false;

                // These lists pool values from every selected test, while newTest.values holds the
                // same readings for one test at a time. The pooled lists feed fsList, and the
                // per-test lists feed each FSTest.FsValues.
                List<double> uoList = new List<double>(), vsDMT = new List<double>(), vs = new List<double>(), vp = new List<double>(), ocr = new List<double>(),
                             su = new List<double>(), sigmaH = new List<double>(), rhoDMT = new List<double>(), ko = new List<double>(),
                             g0 = new List<double>(), g0DMT = new List<double>(), p0 = new List<double>(), p1 = new List<double>(), p2 = new List<double>(),
                             thrust = new List<double>(), sigmaP = new List<double>(), deltaP = new List<double>(), sigmaTotH = new List<double>(),
                             sigmaV = new List<double>(), kd = new List<double>(), ed = new List<double>(), m = new List<double>(), ud = new List<double>(),
                             sigmaPrimoV = new List<double>(), gamma = new List<double>(), vsVsDMT = new List<double>(), g0G0DMT = new List<double>(),
                             gammaVs = new List<double>(), vsOrVsDMT = new List<double>(), g0OrG0DMT = new List<double>();

                List<Test> selectedTests = new List<Test>();
                var currentTest = ReportDataSource.CurrentTest;

                // In overlay mode every enabled test contributes, so the pooled values span all
                // curves drawn together.
                if (MainViewModel.IsOverlay)
                {
                    currentTest = new Test { FolderName = "Overlay" };

                    var allSelectedTests = ReportDataSource.GetTests().FindAll(x => x.IsEnable == true);
                    foreach (var test in allSelectedTests)
                    {
                        selectedTests.Add(test);
                    }
                }
                else
                {
                    // When the combo box selection differs from the report's current test, the
                    // combo selection is used instead.
                    if (ReportDataSource.CurrentTest != MainViewModel.CurrentComboSelectedTest)
                    {
                        currentTest = MainViewModel.CurrentComboSelectedTest;
                    }

                    // When no test is current, all tests are taken. The enabled filter below then
                    // removes the disabled ones.
                    if (currentTest != null)
                    {
                        selectedTests.Add(currentTest);
                    }
                    else
                    {
                        selectedTests = ReportDataSource.GetTests();
                    }
                }

                this.fsTestList = new List<FSTest>();

                // This filter also applies to a single current test. If that test is disabled the
                // selection becomes empty, every list stays empty, and every full-scale value
                // becomes 0.
                selectedTests = selectedTests.FindAll(x => x.IsEnable == true);
                foreach (var test in selectedTests)
                {
                    FSTest newTest = new FSTest
                    {
                        Name = test.FolderName,
                        FsValues = new Dictionary<string, double>()
                    };

                    // Every series list is created up front, so the second pass can call EvalFS on
                    // each of them without null checks.
                    newTest.values = new Value();
                    newTest.values.P0 = new List<double>();
                    newTest.values.P1 = new List<double>();
                    newTest.values.P2 = new List<double>();
                    newTest.values.DeltaP = new List<double>();
                    newTest.values.Kd = new List<double>();
                    newTest.values.Ed = new List<double>();
                    newTest.values.M = new List<double>();
                    newTest.values.Su = new List<double>();
                    newTest.values.K0 = new List<double>();
                    newTest.values.U0 = new List<double>();
                    newTest.values.Vs = new List<double>();
                    newTest.values.OCR = new List<double>();
                    newTest.values.SigmaH = new List<double>();
                    newTest.values.G0 = new List<double>();
                    newTest.values.Vp = new List<double>();
                    newTest.values.Ud = new List<double>();
                    newTest.values.VsDMT = new List<double>();
                    newTest.values.RhoDMT = new List<double>();
                    newTest.values.G0DMT = new List<double>();
                    newTest.values.SigmaP = new List<double>();
                    newTest.values.Thrust = new List<double>();
                    newTest.values.Gamma = new List<double>();
                    newTest.values.GammaVs = new List<double>();
                    newTest.values.SigmaPrimoV = new List<double>();
                    newTest.values.SigmaTotH = new List<double>();
                    newTest.values.SigmaV = new List<double>();
                    newTest.values.VsVsDMT = new List<double>();
                    newTest.values.G0G0DMT = new List<double>();
                    newTest.values.VsOrVsDMT = new List<double>();
                    newTest.values.G0OrG0DMT = new List<double>();

                    // An already loaded graph view model is reused. Only when none exists is a new
                    // one loaded, and the second LoadTest argument is true only when tipo is
                    // "Pwave".
                    var vm = MainViewModel.GetGraphsViewModel(test);
                    if (vm == null)
                    {
                        vm = new GraphsViewModel();
                        if (this.Tipo != "Pwave")
                            vm.LoadTest(test, false, false);
                        else
                            vm.LoadTest(test, true, false);
                    }
                    var dmtItems = vm.GraphTest.DmtItems;

                    // Each DMT item adds each non-null field to both the pooled list and the
                    // per-test list. DmtVs goes to the VsDMT and VsVsDMT lists and to the pooled
                    // vsOrVsDMT, but not to vs. G0 goes to the G0DMT, G0 and G0G0DMT lists and to
                    // the pooled g0OrG0DMT.
                    if (Tipo == "dmt" || Tipo == "dmtvs" || Tipo == "vsvsdmt" || Tipo == "g0g0DMT" || Tipo == "g0org0dmt" || Tipo == "vsorvsdmt")
                    {
                        foreach (var d in dmtItems)
                        {
                            if (d.DmtVs != null)
                            {
                                vsDMT.Add((double)d.DmtVs);
                                newTest.values.VsDMT.Add((double)d.DmtVs);

                                vsVsDMT.Add((double)d.DmtVs);
                                vsOrVsDMT.Add((double)d.DmtVs);
                                newTest.values.VsVsDMT.Add((double)d.DmtVs);
                            }
                            if (d.G0 != null)
                            {
                                g0DMT.Add((double)d.G0);
                                g0.Add((double)d.G0);
                                g0G0DMT.Add((double)d.G0);
                                g0OrG0DMT.Add((double)d.G0);

                                newTest.values.G0DMT.Add((double)d.G0);
                                newTest.values.G0.Add((double)d.G0);
                                newTest.values.G0G0DMT.Add((double)d.G0);
                            }
                            if (d.Rho != null)
                            {
                                rhoDMT.Add((double)d.Rho);

                                newTest.values.RhoDMT.Add((double)d.Rho);
                            }
                            if (d.P0 != null)
                            {
                                p0.Add((double)d.P0);

                                newTest.values.P0.Add((double)d.P0);
                            }
                            if (d.P1 != null)
                            {
                                p1.Add((double)d.P1);

                                newTest.values.P1.Add((double)d.P1);
                            }
                            if (d.DeltaP != null)
                            {
                                deltaP.Add((double)d.DeltaP);

                                newTest.values.DeltaP.Add((double)d.DeltaP);
                            }
                            if (d.P2 != null)
                            {
                                p2.Add((double)d.P2);

                                newTest.values.P2.Add((double)d.P2);
                            }
                            if (d.Kd != null)
                            {
                                kd.Add((double)d.Kd);

                                newTest.values.Kd.Add((double)d.Kd);
                            }
                            if (d.Ed != null)
                            {
                                ed.Add((double)d.Ed);

                                newTest.values.Ed.Add((double)d.Ed);
                            }
                            if (d.M != null)
                            {
                                m.Add((double)d.M);

                                newTest.values.M.Add((double)d.M);
                            }
                            if (d.Su != null)
                            {
                                su.Add((double)d.Su);

                                newTest.values.Su.Add((double)d.Su);
                            }
                            // Uo, SigmaV and Gamma are added without a null check, so their series
                            // get one entry for every DMT item.
                            uoList.Add(d.Uo);

                            newTest.values.U0.Add((double)d.Uo);
                            if (d.Ko != null)
                            {
                                ko.Add((double)d.Ko);

                                newTest.values.K0.Add((double)d.Ko);
                            }
                            if (d.Ocr != null)
                            {
                                ocr.Add((double)d.Ocr);

                                newTest.values.OCR.Add((double)d.Ocr);
                            }
                            if (d.SigmaP != null)
                            {
                                sigmaP.Add((double)d.SigmaP);

                                newTest.values.SigmaP.Add((double)d.SigmaP);
                            }
                            if (d.SigmaH != null)
                            {
                                sigmaH.Add((double)d.SigmaH);

                                newTest.values.SigmaH.Add((double)d.SigmaH);
                            }
                            if (d.SigmaTotalH != null)
                            {
                                sigmaTotH.Add((double)d.SigmaTotalH);

                                newTest.values.SigmaTotH.Add((double)d.SigmaTotalH);
                            }
                            sigmaV.Add((double)d.SigmaV);

                            newTest.values.SigmaV.Add((double)d.SigmaV);
                            if (d.SigmaPrimoV != null)
                            {
                                sigmaPrimoV.Add((double)d.SigmaPrimoV);

                                newTest.values.SigmaPrimoV.Add((double)d.SigmaPrimoV);
                            }
                            if (d.Ud != null)
                            {
                                ud.Add((double)d.Ud);

                                newTest.values.Ud.Add((double)d.Ud);
                            }
                            if (d.Thrust != null)
                            {
                                thrust.Add((double)d.Thrust);

                                newTest.values.Thrust.Add((double)d.Thrust);
                            }
                            gamma.Add((double)d.Gamma);

                            newTest.values.Gamma.Add((double)d.Gamma);
                        }
                    }

                    // IsVsActive selects the Vs source: 1 reads the main velocity list and the
                    // gamma list, and 2 reads the pseudo-interval results. Any other value adds
                    // nothing in this block.
                    if (Tipo == "Swave" || Tipo == "dmtvs" || Tipo == "vsvsdmt" || Tipo == "g0g0DMT" || Tipo == "g0org0dmt" || Tipo == "vsorvsdmt")
                    {
                        if (test.IsVsActive == 1)
                        {
                            foreach (var ptTi in vm.GraphTest.TiElabMainListVs)
                            {
                                if (ptTi.VsMedia != null)
                                {
                                    vs.Add((double)ptTi.VsMedia);
                                    vsVsDMT.Add((double)ptTi.VsMedia);
                                    vsOrVsDMT.Add((double)ptTi.VsMedia);

                                    newTest.values.Vs.Add((double)ptTi.VsMedia);
                                    newTest.values.VsVsDMT.Add((double)ptTi.VsMedia);
                                }
                                if (ptTi.G0 != null)
                                {
                                    g0.Add((double)ptTi.G0);
                                    g0G0DMT.Add((double)ptTi.G0);
                                    g0OrG0DMT.Add((double)ptTi.G0);

                                    newTest.values.G0.Add((double)ptTi.G0);
                                    newTest.values.G0G0DMT.Add((double)ptTi.G0);
                                }
                            }

                            // Gamma values are cast without a null check and go only into the
                            // GammaVs series.
                            foreach (var gammaValue in vm.GraphTest.GammaVs.GammaList)
                            {
                                gammaVs.Add((double)gammaValue.Gamma);

                                newTest.values.GammaVs.Add((double)gammaValue.Gamma);
                            }
                        }
                        else if (test.IsVsActive == 2)
                        {
                            var currentGraph = vm.GraphTest;
                            // This option comes from the shared report options, not from the test
                            // itself, so one setting applies to all selected tests.
                            if (ReportDataSource.CurrentOptions.VsOptions.PseudoIntervalOptions.IsVsAVerage)
                            {
                                if (currentGraph.PiElabVs != null && currentGraph.PiElabVs.VsAvg != null)
                                {
                                    var currentPi = currentGraph.PiElabVs;
                                    if (currentPi.GetZavg() != null && currentPi.GetZavg().Count > 0)
                                    {
                                        // The bound comes from Zavg, but VsAvg and G0Avg are the
                                        // lists indexed. With 5 Zavg depths, i runs from 0 to 3,
                                        // so both lists need at least 4 entries or the indexer
                                        // throws into the outer catch.
                                        for (int i = 0; i < currentPi.GetZavg().Count - 1; i++)
                                        {
                                            if (currentPi.VsAvg[i].Vs != null)
                                            {
                                                vs.Add((double)currentPi.VsAvg[i].Vs);
                                                vsVsDMT.Add((double)currentPi.VsAvg[i].Vs);
                                                vsOrVsDMT.Add((double)currentPi.VsAvg[i].Vs);

                                                newTest.values.Vs.Add((double)currentPi.VsAvg[i].Vs);
                                                newTest.values.VsVsDMT.Add((double)currentPi.VsAvg[i].Vs);
                                            }
                                            if (currentPi.G0Avg[i].G0 != null)
                                            {
                                                g0.Add((double)currentPi.G0Avg[i].G0);
                                                g0G0DMT.Add((double)currentPi.G0Avg[i].G0);
                                                g0OrG0DMT.Add((double)currentPi.G0Avg[i].G0);

                                                newTest.values.G0.Add((double)currentPi.G0Avg[i].G0);
                                                newTest.values.G0G0DMT.Add((double)currentPi.G0Avg[i].G0);
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Without averaging, the upper and then the lower parameter lists
                                // are read. The lower list is checked only inside the upper list's
                                // check, so it is skipped whenever the upper list is empty. These
                                // values go to vs, vsVsDMT, g0 and g0G0DMT.
                                if (currentGraph.PiElabVs != null && currentGraph.PiElabVs.UpElabParam != null
                                    && currentGraph.PiElabVs.UpElabParam.Count > 0)
                                {
                                    foreach (var mainItem in currentGraph.PiElabVs.UpElabParam)
                                    {
                                        if (mainItem.Vs != null)
                                        {
                                            vs.Add((double)mainItem.Vs);
                                            vsVsDMT.Add((double)mainItem.Vs);

                                            newTest.values.Vs.Add((double)mainItem.Vs);
                                            newTest.values.VsVsDMT.Add((double)mainItem.Vs);
                                        }
                                        if (mainItem.G0 != null)
                                        {
                                            g0.Add((double)mainItem.G0);
                                            g0G0DMT.Add((double)mainItem.G0);

                                            newTest.values.G0.Add((double)mainItem.G0);
                                            newTest.values.G0G0DMT.Add((double)mainItem.G0);
                                        }
                                    }

                                    if (currentGraph.PiElabVs.LowElabParam != null
                                        && currentGraph.PiElabVs.LowElabParam.Count > 0)
                                    {
                                        foreach (var mainItem in currentGraph.PiElabVs.LowElabParam)
                                        {
                                            if (mainItem.Vs != null)
                                            {
                                                vs.Add((double)mainItem.Vs);
                                                vsVsDMT.Add((double)mainItem.Vs);

                                                newTest.values.Vs.Add((double)mainItem.Vs);
                                                newTest.values.VsVsDMT.Add((double)mainItem.Vs);
                                            }
                                            if (mainItem.G0 != null)
                                            {
                                                g0.Add((double)mainItem.G0);
                                                g0G0DMT.Add((double)mainItem.G0);

                                                newTest.values.G0.Add((double)mainItem.G0);
                                                newTest.values.G0G0DMT.Add((double)mainItem.G0);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // DMT-derived Vs counts as Vs only when the test has DMT data, has no Vs
                    // measurement (IsVsActive == 0), and the ShowVsDMT option is on.
                    if (Tipo == "dmtvs" || Tipo == "Swave")
                    {
                        if (test.IsDmtActive == 1 && test.IsVsActive == 0
                            && ReportDataSource.CurrentOptions.VsOptions.ShowVsDMT)
                        {
                            foreach (var d in vm.GraphTest.DmtItems)
                            {
                                if (d.DmtVs != null)
                                {
                                    vs.Add((double)d.DmtVs);
                                    vsVsDMT.Add((double)d.DmtVs);
                                    vsOrVsDMT.Add((double)d.DmtVs);

                                    newTest.values.Vs.Add((double)d.DmtVs);
                                    newTest.values.VsVsDMT.Add((double)d.DmtVs);
                                }
                                if (d.G0 != null)
                                {
                                    g0.Add((double)d.G0);
                                    g0G0DMT.Add((double)d.G0);
                                    g0OrG0DMT.Add((double)d.G0);

                                    newTest.values.G0.Add((double)d.G0);
                                    newTest.values.G0G0DMT.Add((double)d.G0);
                                }
                            }
                        }
                    }

                    // For P waves the VsMedia field of the Vp list supplies the Vp values. The
                    // pseudo-interval results are used whenever IsVpActive is not 1 or that list
                    // is null or empty.
                    if (Tipo == "Pwave")
                    {
                        if (test.IsVpActive == 1 && vm.GraphTest.TiElabMainListVp != null && vm.GraphTest.TiElabMainListVp.Count > 0)
                        {
                            foreach (var ptTi in vm.GraphTest.TiElabMainListVp)
                            {
                                if (ptTi.VsMedia != null)
                                {
                                    vp.Add((double)ptTi.VsMedia);

                                    newTest.values.Vp.Add((double)ptTi.VsMedia);
                                }
                            }
                        }
                        else
                        {
                            // This uses the Vp options, so the choice between averaged and
                            // upper/lower results is made separately from the Vs choice above.
                            if (ReportDataSource.CurrentOptions.VpOptions.PseudoIntervalOptions.IsVsAVerage)
                            {
                                var currentGraph = vm.GraphTest.PiElabNewVp;
                                if (currentGraph != null)
                                {
                                    if (currentGraph != null && currentGraph.VsAvg != null && currentGraph.VsAvg.Count > 0)
                                    {
                                        foreach (var vsAvg in currentGraph.VsAvg)
                                        {
                                            if (vsAvg.Vs != null)
                                            {
                                                vp.Add((double)vsAvg.Vs);

                                                newTest.values.Vp.Add((double)vsAvg.Vs);
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                if (vm.GraphTest.PiElabNewVp != null)
                                {
                                    if (vm.GraphTest.PiElabNewVp.UpElabParam != null && vm.GraphTest.PiElabNewVp.UpElabParam.Count > 0)
                                    {
                                        foreach (var item in vm.GraphTest.PiElabNewVp.UpElabParam)
                                        {
                                            if (item.Vs != null)
                                            {
                                                vp.Add((double)item.Vs);

                                                newTest.values.Vp.Add((double)item.Vs);
                                            }
                                        }
                                    }
                                    if (vm.GraphTest.PiElabNewVp.LowElabParam != null && vm.GraphTest.PiElabNewVp.LowElabParam.Count > 0)
                                    {
                                        foreach (var item in vm.GraphTest.PiElabNewVp.LowElabParam)
                                        {
                                            if (item.Vs != null)
                                            {
                                                vp.Add((double)item.Vs);

                                                newTest.values.Vp.Add((double)item.Vs);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // The test is added even when all its series are empty, so the second pass
                    // finds an entry for every selected test.
                    this.fsTestList.Add(newTest);
                }

                // The rename happens after all collection, so an "xdmtvs" run matched none of the
                // source branches above; only the stored Tipo changes.
                if (this.Tipo == "xdmtvs")
                {
                    this.Tipo = "dmtvs";
                }
                
                foreach (var test in selectedTests)
                {
                    // The lookup is by folder name. If two selected tests share a name, the second
                    // one hits the same FSTest, the duplicate dictionary key throws, and the outer
                    // catch leaves MainViewModel's lists unchanged.
                    FSTest fsTest = fsTestList.FirstOrDefault(x => x.Name == test.FolderName);

                    fsTest.FsValues.Add("P0", EvalFS(fsTest.values.P0));
                    fsTest.FsValues.Add("P1", EvalFS(fsTest.values.P1));
                    // The "P0P1" key takes its value from the P1 series.
                    fsTest.FsValues.Add("P0P1", EvalFS(fsTest.values.P1));
                    fsTest.FsValues.Add("DELTAP", EvalFS(fsTest.values.DeltaP));
                    fsTest.FsValues.Add("P2", EvalFS(fsTest.values.P2));
                    fsTest.FsValues.Add("Kd", EvalFS(fsTest.values.Kd));
                    fsTest.FsValues.Add("Ed", EvalFS(fsTest.values.Ed));
                    fsTest.FsValues.Add("M", EvalFS(fsTest.values.M));
                    fsTest.FsValues.Add("Su", EvalFS(fsTest.values.Su));
                    fsTest.FsValues.Add("U0", EvalFS(fsTest.values.U0));
                    fsTest.FsValues.Add("K0", EvalFS(fsTest.values.K0));
                    fsTest.FsValues.Add("OCR", EvalFS(fsTest.values.OCR));
                    fsTest.FsValues.Add("SigmaH", EvalFS(fsTest.values.SigmaH));
                    fsTest.FsValues.Add("SigmaTotH", EvalFS(fsTest.values.SigmaTotH));
                    fsTest.FsValues.Add("SigmaV", EvalFS(fsTest.values.SigmaV));
                    fsTest.FsValues.Add("SigmaPrimoV", EvalFS(fsTest.values.SigmaPrimoV));
                    fsTest.FsValues.Add("SigmaP", EvalFS(fsTest.values.SigmaP));
                    fsTest.FsValues.Add("Vs", EvalFS(fsTest.values.Vs));
                    fsTest.FsValues.Add("VsDMT", EvalFS(fsTest.values.VsDMT));
                    fsTest.FsValues.Add("RhoDMT", EvalFS(fsTest.values.RhoDMT));
                    fsTest.FsValues.Add("G0DMT", EvalFS(fsTest.values.G0DMT));
                    fsTest.FsValues.Add("G0", EvalFS(fsTest.values.G0));
                    fsTest.FsValues.Add("Vp", EvalFS(fsTest.values.Vp));
                    fsTest.FsValues.Add("THRUST", EvalFS(fsTest.values.Thrust));
                    fsTest.FsValues.Add("Gamma", EvalFS(fsTest.values.Gamma));
                    fsTest.FsValues.Add("GammaVs", EvalFS(fsTest.values.GammaVs));
                    fsTest.FsValues.Add("VsVsDMT", EvalFS(fsTest.values.VsVsDMT));
                    fsTest.FsValues.Add("G0G0DMT", EvalFS(fsTest.values.G0G0DMT));
                    fsTest.FsValues.Add("VsOrVsDMT", EvalFS(fsTest.values.VsOrVsDMT));
                    fsTest.FsValues.Add("G0OrG0DMT", EvalFS(fsTest.values.G0OrG0DMT));
                }

                // A fresh list replaces any previous one, so these codes appear exactly once. They
                // are upper-case, which getSF matches exactly and GetFsValue's overlay path
                // matches ignoring case.
                SetFsList(new List<FS>());

                GetFsList().Add(new FS { codeGraph = "P0", fsVal = EvalFS(p0) });
                GetFsList().Add(new FS { codeGraph = "P1", fsVal = EvalFS(p1) });
                GetFsList().Add(new FS { codeGraph = "DELTAP", fsVal = EvalFS(deltaP) });
                // As in the per-test values, "P0P1" is computed from the p1 series.
                GetFsList().Add(new FS { codeGraph = "P0P1", fsVal = EvalFS(p1) });
                GetFsList().Add(new FS { codeGraph = "P2", fsVal = EvalFS(p2) });
                GetFsList().Add(new FS { codeGraph = "U0", fsVal = EvalFS(uoList) });
                GetFsList().Add(new FS { codeGraph = "KD", fsVal = EvalFS(kd) });
                GetFsList().Add(new FS { codeGraph = "ED", fsVal = EvalFS(ed) });
                GetFsList().Add(new FS { codeGraph = "M", fsVal = EvalFS(m) });
                GetFsList().Add(new FS { codeGraph = "SU", fsVal = EvalFS(su) });
                GetFsList().Add(new FS { codeGraph = "OCR", fsVal = EvalFS(ocr) });
                GetFsList().Add(new FS { codeGraph = "K0", fsVal = EvalFS(ko) });
                GetFsList().Add(new FS { codeGraph = "SIGMAH", fsVal = EvalFS(sigmaH) });
                GetFsList().Add(new FS { codeGraph = "SIGMATOTH", fsVal = EvalFS(sigmaTotH) });
                GetFsList().Add(new FS { codeGraph = "SIGMAV", fsVal = EvalFS(sigmaV) });
                GetFsList().Add(new FS { codeGraph = "SIGMAPRIMOV", fsVal = EvalFS(sigmaPrimoV) });
                GetFsList().Add(new FS { codeGraph = "SIGMAP", fsVal = EvalFS(sigmaP) });
                GetFsList().Add(new FS { codeGraph = "VS", fsVal = EvalFS(vs) });
                GetFsList().Add(new FS { codeGraph = "VSDMT", fsVal = EvalFS(vsDMT) });
                GetFsList().Add(new FS { codeGraph = "RHODMT", fsVal = EvalFS(rhoDMT) });
                GetFsList().Add(new FS { codeGraph = "G0DMT", fsVal = EvalFS(g0DMT) });
                GetFsList().Add(new FS { codeGraph = "G0", fsVal = EvalFS(g0) });
                GetFsList().Add(new FS { codeGraph = "VP", fsVal = EvalFS(vp) });
                GetFsList().Add(new FS { codeGraph = "THRUST", fsVal = EvalFS(thrust) });
                GetFsList().Add(new FS { codeGraph = "GAMMA", fsVal = EvalFS(gamma) });
                GetFsList().Add(new FS { codeGraph = "GAMMAVS", fsVal = EvalFS(gammaVs) });
                GetFsList().Add(new FS { codeGraph = "VSVSDMT", fsVal = EvalFS(vsVsDMT) });
                GetFsList().Add(new FS { codeGraph = "G0G0DMT", fsVal = EvalFS(g0G0DMT) });
                GetFsList().Add(new FS { codeGraph = "G0ORG0DMT", fsVal = EvalFS(g0OrG0DMT) });
                GetFsList().Add(new FS { codeGraph = "VSORVSDMT", fsVal = EvalFS(vsOrVsDMT) });

                // Publishing happens only after every value has been computed. GetFsValue reads
                // these shared copies, not this instance's fields.
                ViewModel.MainViewModel.FsList = fsList;
                ViewModel.MainViewModel.FsTEstList = fsTestList;
            }
            catch (Exception ex)
            {
                // Any exception skips the publishing above, and fsList is left as it was before
                // this call, which is null for a new instance.
                Log.W(String.Format("Errore in FScaleEvaluation.FsListCreate: {0} \n {1}", ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Matches the graph code exactly, so the code must be given in the upper-case form used in
        /// fsList. An unknown code returns 0.
        /// </summary>
        public double getSF(string IdGraph)
        {
            FS item = new FS();
            item = GetFsList().Where(x => x.codeGraph == IdGraph).FirstOrDefault();
            if (item == null)
            {
                return 0d;
            }
            return item.fsVal;
        }

        /// <summary>
        /// An empty series gives 0, and a single value is returned as is without rounding. For two
        /// or more values, the mean absolute deviation about the average is computed, a ceiling is
        /// chosen, and that ceiling is rounded by RoundFS.
        /// </summary>
        private double EvalFS(List<double> p)
        {
            double fs = 0;

            if (p.Count == 0)
            {
                return 0;
            }

            if (p.Count == 1)
            {
                return p[0];
            }

            int numberOfPoints = p.Count;
            double sMax = p.Max();

            // Average
            double sAvg = p.Average();
            // k1 sets how far the maximum may exceed the average before it counts as an outlier,
            // and k2 scales the deviation added to the average in that case.
            double k1 = 4;
            double k2 = 1;

            double sStdDev = 0;

            // This sums absolute deviations, so after the division below the value is the mean
            // absolute deviation, not a root-mean-square one.
            for (int i = 0; i < numberOfPoints; i++)
            {
                sStdDev += Math.Abs(p[i] - sAvg);
            }

            if ((numberOfPoints - 1) <= 0)
            {
                return fs;
            }

            // For example, [1, 1, 1, 1, 100] has average 20.8, each 1 deviates by 19.8 and 100 by
            // 79.2, the sum is 158.4, and the mean is 31.68.
            sStdDev = sStdDev / numberOfPoints;

            // Fs
            if (sMax < k1 * sAvg)
            {
                // The maximum is used while it stays below 4 times the average. For [2, 3, 5] the
                // average is 3.33, so 5 < 13.33 and fs is 5.
                fs = sMax;
            }
            else
            {
                // Here the maximum is treated as an outlier. For [1, 1, 1, 1, 100], 100 ≥ 83.2, so
                // fs = 20.8 + 31.68 = 52.48, which RoundFS turns into 80.
                fs = sAvg + k2 * sStdDev;
            }

            return RoundFS(fs);

        }

        /// <summary>
        /// Splits fs into a mantissa and a power of ten, snaps the mantissa up to the next value in
        /// the ladder 1, 2, 4, 5, 8, 10, and scales it back. An fs of 0 gives 0, because the power
        /// of ten becomes zero. A negative fs gives NaN, because Log10 of a negative number is NaN.
        /// </summary>
        private double RoundFS(double fs)
        {
            double ret;
            double ret2;
            double ret3;

            // Estremi in cui normo il
            if (fs >= 1 && fs <= 10)
            {
                // Values from 1 through 10 are already a mantissa, so the exponent is 0. For
                // example, 3 snaps to 4, 6.5 to 8, and 10 stays 10.
                ret3 = 0.0d;
                ret = fs;
            }
            else
            {
                // The division by Log10(10) divides by 1, so ret is just log10(fs). The exponent
                // is floored, so 0.37 gives exponent -1 and mantissa 3.7 → 4, and the result is
                // 0.4. 12 gives exponent 1 and mantissa 1.2 → 2, so the result is 20.
                ret = Math.Log10(fs) / Math.Log10(10);
                ret3 = Math.Floor(ret);
                ret2 = Math.Pow(10, -1 * ret3);
                ret = fs * ret2;
            }

            // arrotondamento
            if (ret <= 1)
            {
                // In the scaled branch the mantissa lies in [1, 10), so it reaches this case only
                // when it is exactly 1. Any other mantissa moves up to the next ladder step.
                ret = 1;
            }
            else if (ret <= 2)
            {
                ret = 2;
            }
            else if (ret <= 4)
            {
                ret = 4;
            }
            else if (ret <= 5)
            {
                ret = 5;
            }
            else if (ret <= 8)
            {
                ret = 8;
            }
            else
            {
                // Mantissas above 8, such as 9.1, become 10. In the scaled branch this lifts the
                // result to the next power of ten, so 91 gives 100.
                ret = 10;
            }

            // The chosen step is multiplied back by 10 to the exponent. For 52.48 the exponent is
            // 1 and the mantissa 5.248 snaps to 8, giving 80.
            return ret * Math.Pow(10, ret3);
        }

        /// <summary>
        /// Reads the full-scale values last published to MainViewModel, not this instance's fields,
        /// so it gives 0 until some FsListCreate has completed. Any exception is logged, and the
        /// method then returns 0.
        /// </summary>
        internal double GetFsValue(string testName, string par)
        {
            double value = 0;
            try
            {
                if (MainViewModel.FsList == null || MainViewModel.FsList.Count == 0)
                {
                    return value;
                }

                // Only the exact lower-case "overlay" selects the pooled values. The graph code is
                // then compared ignoring case, so "kd" finds "KD".
                if (testName == "overlay")
                {
                    var item = MainViewModel.FsList.FirstOrDefault(x => x.codeGraph.ToUpper() == par.ToUpper());
                    if (item != null)
                    {
                        value = item.fsVal;
                    }
                }
                else
                {
                    // The stored name is upper-cased before comparing, so testName must already be
                    // upper-case to match; an unmatched name gives 0. The per-test keys are read
                    // exactly, so a key like "KD" instead of "Kd" throws KeyNotFoundException,
                    // which the catch turns into 0.
                    value = MainViewModel.FsTEstList.FirstOrDefault(x => x.Name.ToUpper() == testName)?.FsValues[par] ?? 0; 
                }
            }
            catch (Exception ex)
            {
                // The exception is only logged, and value keeps whatever it held, which is 0
                // unless the overlay lookup had already set it.
                Log.Wl("Errore in FScaleEvaluation.GetFsValue: ", ex);
            }
            return value;
        }
    }
}
