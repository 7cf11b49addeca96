/*
 * Builds the site-level graph data. When the view's loaded command fires, LoadGraphData walks the
 * site's tests by Order, turns each into a GraphTest with its DMT readings, Vs and Vp series and
 * derived values, and adds it to GraphTestList. While doing so it widens the depth and elevation
 * bounds MaxDepth, MinAbsZ and MaxAbsZ inherited from the base class, then adjusts them once every
 * test has been read. Scroll bar visibility follows ScrollBarMessage broadcasts, and a
 * LoadGraphMessage carrying the site name is sent when the data is ready. GetLastSensDepth reads a
 * seismogram file to supply a Vs depth when the elaborated list is not used for it.
 */
using log4net;
using log4net.Core;
using GalaSoft.MvvmLight.Command;
using Sdmt.BusinessObjects;
using Sdmt.Classes;
using Sdmt.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Telerik.Windows.Controls;
using GalaSoft.MvvmLight.Messaging;
using System.IO;

namespace Sdmt.ViewModel
{
    public class SiteGraphsViewModel : GraphsViewModelBase
    {
        public Boolean ScrollBarVisible
        {
            get { return scrollBarVisible; }
            set
            {
                if (scrollBarVisible != value)
                {
                    scrollBarVisible = value;
                    this.RaisePropertyChanged(() => this.ScrollBarVisible);
                }
            }
        }

        string siteName;
        public string SiteName
        {
            get
            {
                return siteName;
            }
            set
            {
                if (siteName != value)
                {
                    siteName = value;
                    this.RaisePropertyChanged(() => this.SiteName);
                }
            }
        }

        /// <summary>
        /// Starts false, so the scroll bar stays hidden until a ScrollBarMessage says otherwise.
        /// </summary>
        bool scrollBarVisible = false;
        FScaleEvaluation fScaleEvaluationList;
        ObservableCollection<GraphTest> graphTestList;
        RelayCommand loadedCommand;

        public FScaleEvaluation FScaleEvaluationList
        {
            get
            {
                return fScaleEvaluationList;
            }

            set
            {
                if (fScaleEvaluationList != value)
                {
                    fScaleEvaluationList = value;
                    this.RaisePropertyChanged(() => this.FScaleEvaluationList);
                }
            }
        }

        public ObservableCollection<GraphTest> GraphTestList
        {
            get
            {
                return graphTestList;
            }

            set
            {
                if (graphTestList != value)
                {
                    graphTestList = value;
                    this.RaisePropertyChanged(() => this.GraphTestList);
                }
            }
        }

        /// <summary>
        /// Created on first read and reused afterwards, so the view always binds the same command;
        /// executing it runs LoadGraphData.
        /// </summary>
        public RelayCommand LoadedCommand
        {
            get
            {
                if (loadedCommand == null)
                {
                    loadedCommand = new RelayCommand(new Action(LoadGraphData));
                }

                return loadedCommand;
            }
        }

        public SiteGraphsViewModel()
        {
        }

        /// <summary>
        /// Returns pseudo-interval results for the named test: wave "P" uses
        /// PseudoInterval.GetPIElab, and any other value, null included, uses GetPIElabVs.
        /// </summary>
        public List<PseudoIntervalProcessing> GetPIElab(string testName, string onda)
        {
            List<PseudoIntervalProcessing> pIElab;
            if (onda == "P")
                pIElab = PseudoInterval.GetPIElab(MainViewModel, testName);
            else
                pIElab = PseudoInterval.GetPIElabVs(MainViewModel, testName);

            return pIElab;

        }

        /// <summary>
        /// Handler for ScrollBarMessage; a null message is ignored, and an unchanged value raises
        /// no PropertyChanged.
        /// </summary>
        private void SetScrollBarVisibility(ScrollBarMessage action)
        {
            if (action != null)
                if (ScrollBarVisible != action.Value)
                {
                    ScrollBarVisible = action.Value;
                }
        }

        public void LoadGraphData()
        {
            MinAbsZ = double.MaxValue;
            // MaxAbsZ starts far below any expected elevation so the first Math.Max takes the
            // first DMT test's Zabs. MinAbsZ starts at the largest double so the first Math.Min
            // takes the lowest DMT Zabs; it goes back to 0 if no DMT reading is found.
            MaxAbsZ = -1000.0;
            MaxDepth = 0.0;

            // Registered here rather than in the constructor, so scroll messages are handled only
            // once graph loading has started.
            Messenger.Default.Register<ScrollBarMessage>(this, SetScrollBarVisibility);

            LoadGraphOptions();

            FScaleEvaluationList = new FScaleEvaluation("");

            GraphPages = ReportDataSource.LoadGraphPages();

            Site site = ReportDataSource.GetSite();
            SiteName = site.Name;


            GraphTestCode = Constants.Overlay;

            GraphTestList = new ObservableCollection<GraphTest>();

            // Tests are processed in ascending Order, which is also the order they take in
            // GraphTestList.
            foreach (Test test in site.Tests.OrderBy(x => x.Order))
            {
                var graphTest = new GraphTest()
                {
                    Code = test.FolderName,
                    Name = test.Name,
                    Date = null,
                    EndDate = test.EndDate,
                    Zabs = test.Zabs,
                    Zw = test.Zw
                };

                graphTest.InitColor(test);

                //DMT items
                if (test.IsDmtActive > 0)
                {
                    graphTest.ElabDmt = ReportDataSource.LoadDmt(test);

                    // A DMT test with no readings adds nothing to the bounds and is not marked
                    // HasDmt here.
                    if (graphTest.ElabDmt.DmtList.Count > 0)
                    {
                        MaxDepth = Math.Max(MaxDepth, graphTest.ElabDmt.DmtList.Max(x => x.Depth));

                        graphTest.DeltaA = graphTest.ElabDmt.DeltaA == null ? (double?)null : (double)graphTest.ElabDmt.DeltaA;
                        graphTest.DeltaB = graphTest.ElabDmt.DeltaB == null ? (double?)null : (double)graphTest.ElabDmt.DeltaB;

                        // If either stored delta is missing, both are replaced with the pair
                        // CalcDelta returns for this test, so a stored DeltaA is overwritten even
                        // when only DeltaB is missing.
                        if (graphTest.DeltaA == null || graphTest.DeltaB == null)
                        {
                            double previousDeltaA;
                            double previousDeltaB;
                            CalcDelta(test, out previousDeltaA, out previousDeltaB);
                            graphTest.DeltaA = previousDeltaA;
                            graphTest.DeltaB = previousDeltaB;
                        }

                        ObservableCollection<DmtElabItem> dmtElabItems = new ObservableCollection<DmtElabItem>();
                        foreach (DmtItem item in graphTest.ElabDmt.DmtList)
                        {
                            // Each reading's Zabs is the test elevation minus its depth: with test
                            // Zabs 100.0 and depth 3.2, the reading sits at 96.8.
                            dmtElabItems.Add(new DmtElabItem()
                            {
                                Depth = item.Depth,
                                Zabs = test.Zabs - item.Depth,
                                A = item.A == null ? (double?)null : (double)item.A,
                                B = item.B == null ? (double?)null : (double)item.B,
                                C = item.C == null ? (double?)null : item.C.Value,
                                TimeA = item.TimeA,
                                TimeB = item.TimeB,
                                TimeStart = item.TimeStart,
                                Thrust = item.Thrust,
                                DeltaA = item.DeltaA == null ? (double?)null : (double)item.DeltaA.Value,
                                DeltaB = item.DeltaB == null ? (double?)null : (double)item.DeltaB.Value
                            });
                            // HasC becomes true as soon as any one reading has a C value.
                            if (item.C != null)
                                graphTest.HasC = true;
                        }

                        // Elab works on the converted items using the deltas settled above; only
                        // after that are the items added to DmtItems.
                        graphTest.ElabDmt.Elab(test, dmtElabItems, graphTest.DeltaA, graphTest.DeltaB);

                        graphTest.HasDmt = true;
                        for (int i = 0; i < dmtElabItems.Count; i++)
                        {
                            graphTest.DmtItems.Add(dmtElabItems[i]);
                        }

                        // MinAbsZ takes the lowest reading elevation across tests, and MaxAbsZ the
                        // highest test top elevation.
                        MinAbsZ = Math.Min(MinAbsZ, graphTest.DmtItems.Min(x => x.Zabs));
                        MaxAbsZ = Math.Max(MaxAbsZ, test.Zabs);
                    }
                }

                // VS items
                if (test.IsVsActive > 0)
                {
                    // VsAcquire is emptied before LoadVsAcquire reads this test's Vs data.
                    graphTest.VsAcquire.Clear();

                    graphTest.LoadVsAcquire(test);
                    // The depth axis reaches the deepest Vs depth, as on the test page.
                    MaxDepth = Math.Max(MaxDepth, test.IsVsActive == 1 && graphTest.TiElabMainListVs.Count > 0
                        ? graphTest.TiElabMainListVs.Max(x => x.ZRef) : GetLastSensDepth(graphTest));
                    if (test.IsVsActive == 1)
                    {
                        if (graphTest.TiElabMainListVs.Count > 0)
                        {
                            ObservableCollection<ElabTIMainListItem> vsPrevious = new ObservableCollection<ElabTIMainListItem>();

                            // Walks the Vs points in list order. Where the ZRef step from the
                            // previous point exceeds GraphicOptions.MaxDistanceVS, it inserts a
                            // point halfway between the two that has only ZRef and Zabs set. With
                            // ZRef 2 and 6 and a limit of 3, a point at ZRef 4 is added; a step of
                            // exactly 3 adds none.
                            for (int i = 0; i < graphTest.TiElabMainListVs.Count; i++)
                            {
                                //Aggiungo un valore intermedio fittizio, se la distanza stimata è maggiore di una soglia
                                if (i > 0)
                                {
                                    double maxDistance = ReportDataSource.CurrentOptions.GraphicOptions.MaxDistanceVS;
                                    if (graphTest.TiElabMainListVs[i].ZRef - graphTest.TiElabMainListVs[i - 1].ZRef > maxDistance)
                                    {
                                        vsPrevious.Add(new ElabTIMainListItem()
                                        {
                                            ZRef = (graphTest.TiElabMainListVs[i].ZRef + graphTest.TiElabMainListVs[i - 1].ZRef) * 0.5,
                                            Zabs = (graphTest.TiElabMainListVs[i].Zabs + graphTest.TiElabMainListVs[i - 1].Zabs) * 0.5,
                                        });
                                    }
                                }

                                vsPrevious.Add(graphTest.TiElabMainListVs[i]);
                            }
                            graphTest.TiElabMainListVs = vsPrevious;
                        }
                    }
                }

                // VP items
                if (test.IsVpActive > 0)
                {
                    graphTest.VpAcquire.Clear();
                    // With IsVpActive 2 no acquisition is loaded; HasVpPi only records whether
                    // PseudoInterval returns any rows for the test folder.
                    if (test.IsVpActive == 2)
                    {
                        var list = PseudoInterval.GetPIElab(null, graphTest.Code);
                        if (list != null && list.Count > 0)
                            graphTest.HasVpPi = true;
                        else
                            graphTest.HasVpPi = false;
                    }
                    else
                    {
                        graphTest.LoadVpAcquire(test, true);

                        if (graphTest.TiElabListVp.Count > 0)
                        {
                            ObservableCollection<ElabTIMainListItem> vpPrevious = new ObservableCollection<ElabTIMainListItem>();

                            // Same midpoint insertion as for Vs, using the limit
                            // GraphicOptions.MaxDistanceVP.
                            for (int i = 0; i < graphTest.TiElabMainListVp.Count; i++)
                            {
                                //Aggiungo un valore intermedio fittizio, se la distanza stimata è maggiore di una soglia
                                if (i > 0)
                                {
                                    double maxDistance = ReportDataSource.CurrentOptions.GraphicOptions.MaxDistanceVP;
                                    if (graphTest.TiElabMainListVp[i].ZRef - graphTest.TiElabMainListVp[i - 1].ZRef > maxDistance)
                                    {
                                        vpPrevious.Add(new ElabTIMainListItem()
                                        {
                                            ZRef = (graphTest.TiElabMainListVp[i].ZRef + graphTest.TiElabMainListVp[i - 1].ZRef) * 0.5,
                                            Zabs = (graphTest.TiElabMainListVp[i].Zabs + graphTest.TiElabMainListVp[i - 1].Zabs) * 0.5,
                                        });
                                    }
                                }

                                vpPrevious.Add(graphTest.TiElabMainListVp[i]);
                            }
                            graphTest.TiElabMainListVp = vpPrevious;
                        }
                    }
                }

                // Derived series depend on which data exists: CalcVpSuVs needs Vs and Vp with
                // IsVpActive 1, CalcVpPI is used for IsVpActive 2, and CalcG0M and CalcCsdmt need
                // both DMT and Vs.
                if (graphTest.HasVs && graphTest.HasVp && test.IsVpActive == 1)
                {
                    graphTest.CalcVpSuVs();
                }
                else if (graphTest.HasVp && test.IsVpActive == 2)
                {
                    graphTest.CalcVpPI(test.Name);
                }

                if (graphTest.HasDmt && graphTest.HasVs)
                {
                    graphTest.CalcG0M(test);

                    graphTest.CalcCsdmt(test);
                }

                if (graphTest.HasVs)
                {
                    graphTest.CalcG0Rho(test, graphTest.ElabDmt.GammaTop);
                }

                // Runs for every test, with or without Vs, and replaces TiElabMainListVs with the
                // list that includes the footstep series.
                ObservableCollection<ElabTIMainListItem> vsWithSwaveFootstepPlots = CreateSwaveFootStepSeriesOverPlots(graphTest.TiElabMainListVs, test.FolderName);
                graphTest.TiElabMainListVs = vsWithSwaveFootstepPlots;

                GraphTestList.Add(graphTest);
            }

            BoxDefinitions = ReportDataSource.LoadBoxDefinitions();
            FScaleEvaluation fScaleEvaluation = new FScaleEvaluation(GraphTestList);
            foreach (FS item in fScaleEvaluation.GetFsList())
            {
                GraphDefinition graphDefinition = BoxDefinitions.GraphDefinitions.FirstOrDefault(x => x.Id == item.codeGraph);
            }

            // No DMT reading was found, so the starting value is replaced by 0.
            if (MinAbsZ == double.MaxValue)
                MinAbsZ = 0;

            // Keeps the elevation range at least 1 wide: 95.0 to 95.5 becomes 95.0 to 96.0, and
            // with no DMT data, 0 and -1000, it becomes 0 to 1.
            if (MaxAbsZ - MinAbsZ < 1)
                MaxAbsZ = MinAbsZ + 1;

            // Water level is shown only when every test has the same Zw; an empty list gives a
            // count of 0 and so false.
            CanShowWater = (from x in GraphTestList
                            select x.Zw)
                .Distinct()
                .Count() == 1;

            GraphTestCode = Constants.Overlay;

            // Sent last, after GraphTestList and the bounds are final.
            var loadGraphMessage = new LoadGraphMessage { Content = site.Name };
            Messenger.Default.Send(loadGraphMessage);
        }

        /// <summary>
        /// Returns ZSensor of the second sensor in the seismogram used by the last Vs point, or 0
        /// when no file is found or anything fails; since MaxDepth never drops below 0, a 0 result
        /// leaves it unchanged.
        /// </summary>
        private double GetLastSensDepth(GraphTest graphTest)
        {
            try
            {
                //ottengo l' ultimo item
                var tiLastElab = graphTest.TiElabMainListVs.Last();
                //ottengo i file utilizzati.
                var seismogrammi = new List<string>();
                // If the last point has no file list, the one before it is tried; with a single
                // point that index is -1, which throws and ends in the catch returning 0.
                if (tiLastElab.Nfile != null)
                {
                    seismogrammi = tiLastElab.Nfile;
                }
                else
                {
                    //caso in cui le misure non corrispondano.
                    tiLastElab = graphTest.TiElabMainListVs[graphTest.TiElabMainListVs.Count - 2];
                    if (tiLastElab.Nfile != null)
                    {
                        seismogrammi = tiLastElab.Nfile;
                    }
                }

                if (seismogrammi.Count == 0)
                {
                    Log.W(1, "Errore lettura sismogramma: Non risultano file a quella profondita", "GetLastSensDepth SiteGraphsViewModel");
                    return 0;
                }

                var dataServiceXML = new DataServiceXML();
                // The path is SiteFolder, then the test code, then Vs, then the first file name
                // with .sdm appended.
                var seismogrammaName = Path.Combine(ReportDataSource.SiteFolder, graphTest.Code, "Vs", seismogrammi[0] + ".sdm");
                var seismogramma = dataServiceXML.LoadSismogramma(seismogrammaName, true);
                return seismogramma.Sensors[1].ZSensor;
            }
            catch (Exception ex)
            {
                // Any failure, such as an empty list, a missing file or fewer than two sensors, is
                // logged at level 0 and yields 0.
                Log.W(0, $"Errore lettura sismogramma: {ex.Message}", "GetLastSensDepth SiteGraphsViewModel");
                return 0;
            }
        }

        /// <summary>
        /// Creates a GraphsViewBase only to call createSwaveFootStepSeries, then casts its result
        /// back to the item collection type; a result of any other type makes the cast throw.
        /// </summary>
        internal ObservableCollection<ElabTIMainListItem> CreateSwaveFootStepSeriesOverPlots(ObservableCollection<ElabTIMainListItem> items, string testName)
        {
            GraphsViewBase graphWithSwaveFootstepPlots = new GraphsViewBase();
            return (ObservableCollection<ElabTIMainListItem>)graphWithSwaveFootstepPlots.createSwaveFootStepSeries(items, testName);
        }
    }
}
