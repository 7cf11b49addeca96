/*
 * Holds the chart display state that graph views share: depth and Z ranges, box and page
 * definitions, and three display flags (water, absolute Z, legend). The flags are backed by a
 * GraphOption record that is loaded and saved through ReportDataSource. Changing a flag through
 * its setter, directly or through a toggle command, writes the flag into GraphOptions and saves it
 * at once unless IsLoading is true; the absolute-Z flag also broadcasts a redraw message.
 * LoadGraphOptions fills the record and the flags, and SaveGraphOptions folds the flags and
 * PageOptions, including per-test options, back into the record before saving it.
 */
namespace Sdmt.ViewModel
{
    using GalaSoft.MvvmLight.Command;
    using GalaSoft.MvvmLight.Messaging;
    using Sdmt.BusinessObjects;
    using Sdmt.Classes;
    using Sdmt.Model;
    using System;
    using System.Linq;
    using System.Windows;

    /// <summary>
    /// This class contains properties that a View can data bind to.
    /// <para>
    /// See http://www.galasoft.ch/mvvm
    /// </para>
    /// </summary>
    public class GraphsViewModelBase : MyViewModelBase
    {
        /// <summary>
        /// Stored only; its setter raises no change notification.
        /// </summary>
        private string graphTestCode;
        /// <summary>
        /// Saves GraphOptions exactly as it stands and returns the data source's result; unlike the
        /// protected SaveGraphOptions it does not first copy the flags or PageOptions into the
        /// record.
        /// </summary>
        public override string SaveData()
        {
            return ReportDataSource.SaveGraphOptions(GraphOptions);
        }
        public string GraphTestCode
        {
            get { return graphTestCode; }
            set
            {
                if (graphTestCode != value)
                {
                    graphTestCode = value;
                }
            }
        }

        /// <summary>
        /// These numeric setters notify bindings only when the new value differs by exact double
        /// comparison.
        /// </summary>
        private double maxDepth;
        public double MaxDepth
        {
            get { return maxDepth; }
            set
            {
                if (maxDepth != value)
                {
                    maxDepth = value;
                    RaisePropertyChanged("MaxDepth");
                }
            }
        }
        private double maxAbsZ;
        public double MaxAbsZ
        {
            get { return maxAbsZ; }
            set
            {
                if (maxAbsZ != value)
                {
                    maxAbsZ = value;
                    RaisePropertyChanged("MaxAbsZ");
                }
            }
        }
        private double minAbsZ;
        public double MinAbsZ
        {
            get { return minAbsZ; }
            set
            {
                if (minAbsZ != value)
                {
                    minAbsZ = value;
                    RaisePropertyChanged("MinAbsZ");
                }
            }
        }

        private ListaGrafici boxDefinitions;
        public ListaGrafici BoxDefinitions
        {
            get { return boxDefinitions; }
            set
            {
                if (boxDefinitions != value)
                {
                    boxDefinitions = value;
                    RaisePropertyChanged("BoxDefinitions");
                }
            }
        }
        private ListaPagineGrafici graphPages;

        public ListaPagineGrafici GraphPages
        {
            get { return graphPages; }
            set
            {
                if (graphPages != value)
                {
                    graphPages = value;
                    RaisePropertyChanged("GraphPages");
                }
            }
        }

        /// <summary>
        /// Gates the side effects of the ShowZabs, HideLegend and ShowWater setters: while it is
        /// true they only update their field and notify, without saving or redrawing. It raises no
        /// change notification itself.
        /// </summary>
        private bool isLoading;

        public bool IsLoading
        {
            get { return isLoading; }
            set
            {
                if (isLoading != value)
                {
                    isLoading = value;
                }
            }
        }

        private bool showZabs;
        public bool ShowZabs
        {
            get { return showZabs; }
            set
            {
                if (showZabs != value)
                {
                    showZabs = value;
                    RaisePropertyChanged("ShowZabs");
                    // Saving and redrawing happen only after the field has actually changed, so
                    // assigning the same value twice saves nothing.
                    if (!IsLoading)
                        SetShowZabs(value);
                }
            }
        }

        private bool hideLegend;
        public bool HideLegend
        {
            get { return hideLegend; }
            set
            {
                if (hideLegend != value)
                {
                    hideLegend = value;
                    RaisePropertyChanged("HideLegend");
                    if (!IsLoading)
                        SetHideLegend(value);
                }
            }
        }
        /// <summary>
        /// Starts true, matching the default LoadGraphOptions uses when the stored value is null,
        /// so in that case the setter does nothing.
        /// </summary>
        private bool showWater = true;
        public bool ShowWater
        {
            get { return showWater; }
            set
            {
                if (showWater != value)
                {
                    showWater = value;
                    RaisePropertyChanged("ShowWater");
                    if (!IsLoading)
                        SetShowWater(value);
                }
            }
        }
        /// <summary>
        /// Only notifies; unlike ShowWater it triggers no save.
        /// </summary>
        private bool canShowWater = true;
        public bool CanShowWater
        {
            get { return canShowWater; }
            set
            {
                if (canShowWater != value)
                {
                    canShowWater = value;
                    RaisePropertyChanged("CanShowWater");
                }
            }
        }

        /// <summary>
        /// Every Set helper and SaveGraphOptions write into this object, so it must be assigned,
        /// normally by LoadGraphOptions, before any flag changes while IsLoading is false.
        /// </summary>
        private GraphOption graphOptions;
        public GraphOption GraphOptions
        {
            get { return graphOptions; }
            set
            {
                if (graphOptions != value)
                {
                    graphOptions = value;
                }
            }
        }

        private ReportPageOptions pageOptions;
        public ReportPageOptions PageOptions
        {
            get { return pageOptions; }
            set
            {
                if (pageOptions != value)
                {
                    pageOptions = value;
                    RaisePropertyChanged("PageOptions");
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the GraphsViewModelBase class.
        /// </summary>
        public GraphsViewModelBase()
        {
            SaveAlways = true;
        }

        /// <summary>
        /// Created on first read, with the same instance returned afterwards; it toggles through
        /// the ShowZabs setter, so the usual save and redraw follow.
        /// </summary>
        private RelayCommand toggleZabsCommand;
        public RelayCommand ToggleZabsCommand
        {
            get
            {
                if (toggleZabsCommand == null)
                    toggleZabsCommand = new RelayCommand(ToggleShowZabs);

                return toggleZabsCommand;
            }
        }
        public void ToggleShowZabs()
        {
            ShowZabs = !ShowZabs;
        }

        /// <summary>
        /// Same lazy pattern; toggling HideLegend saves but sends no redraw message.
        /// </summary>
        private RelayCommand toggleLegendCommand;
        public RelayCommand ToggleLegendCommand
        {
            get
            {
                if (toggleLegendCommand == null)
                    toggleLegendCommand = new RelayCommand(ToggleHideLegend);

                return toggleLegendCommand;
            }
        }
        public void ToggleHideLegend()
        {
            HideLegend = !HideLegend;
        }

        private RelayCommand toggleWaterCommand;
        public RelayCommand ToggleWaterCommand
        {
            get
            {
                if (toggleWaterCommand == null)
                    toggleWaterCommand = new RelayCommand(ToggleShowWater);

                return toggleWaterCommand;
            }
        }
        public void ToggleShowWater()
        {
            ShowWater = !ShowWater;
        }


        /// <summary>
        /// The record is loaded first because the flag setters called next write into it. Null
        /// stored flags default to water shown, absolute Z off and legend not hidden. With
        /// IsLoading false, each flag that differs from its current value is saved straight back,
        /// and a ShowZabs change also sends the redraw message.
        /// </summary>
        protected void LoadGraphOptions()
        {
            //load general options
            GraphOptions = ReportDataSource.LoadGraphOptions();
            ShowWater = GraphOptions.ShowWater ?? true;

            ShowZabs = GraphOptions.ShowZabs ?? false;
            HideLegend = GraphOptions.HideLegend ?? false;
        }
        /// <summary>
        /// Copies the three flags and the DmtIntro through GPS settings of PageOptions into
        /// GraphOptions, then merges per-test options by TestId. A matching entry is updated, a
        /// missing one is appended, and entries for tests absent from PageOptions stay as they
        /// were. PageOptions must be set. Returns the data source's save result.
        /// </summary>
        protected string SaveGraphOptions()
        {
            GraphOptions.ShowWater = ShowWater;
            GraphOptions.ShowZabs = ShowZabs;
            GraphOptions.HideLegend = HideLegend;

            GraphOptions.DmtIntro = PageOptions.DmtIntro;
            GraphOptions.VsIntro = PageOptions.VsIntro;
            GraphOptions.VpIntro = PageOptions.VpIntro;
            GraphOptions.OverlayPlots = PageOptions.OverlayPlots;
            GraphOptions.OverlayBefore = PageOptions.OverlayBefore;
            GraphOptions.Formule = PageOptions.Formule;
            GraphOptions.GPS = PageOptions.GPS;
            foreach (var testOption in PageOptions.TestOptions)
            {
                GraphTestOption testDb = GraphOptions.TestOptions.FirstOrDefault(x => x.TestId == testOption.TestId);
                // Example: PageOptions has tests 1 and 2 and GraphOptions only test 1; test 1's
                // entry is overwritten field by field and a new entry for test 2 is added.
                if (testDb == null)
                {
                    testDb = new GraphTestOption() { TestId = testOption.TestId };
                    GraphOptions.TestOptions.Add(testDb);
                }
                testDb.SinglePlots = testOption.SinglePlots;
                testDb.Dissipation = testOption.Dissipation;
                testDb.VsBest = testOption.VsBest;
                testDb.VsAll = testOption.VsAll;
                testDb.VpBest = testOption.VpBest;
                testDb.VpAll = testOption.VpAll;
                testDb.VsPi = testOption.VsPi;
                testDb.VpPi = testOption.VpPi;
            }
            return ReportDataSource.SaveGraphOptions(GraphOptions);
        }

        /// <summary>
        /// Both outputs start at 0 and stay 0 when no calibration record or no entries are found.
        /// Otherwise each is the mean over all entries rounded to two decimals; DeltaA values 1.234
        /// and 1.25 average 1.242 and give 1.24.
        /// </summary>
        public void CalcDelta(Test test, out double deltaA, out double deltaB)
        {
            deltaA = deltaB = 0;
            var calibrations = ReportDataSource.LoadDmtCalibration(test);
            if (calibrations != null && calibrations.Calibrazioni.Count > 0)
            {
                deltaA = Math.Round(calibrations.Calibrazioni.Average(x => x.DeltaA), 2);
                deltaB = Math.Round(calibrations.Calibrazioni.Average(x => x.DeltaB), 2);
            }
        }

        /// <summary>
        /// Saves the whole record, not only this flag.
        /// </summary>
        protected void SetShowWater(bool value)
        {
            GraphOptions.ShowWater = value;
            ReportDataSource.SaveGraphOptions(GraphOptions);
        }

        /// <summary>
        /// Saves first, then sends a RedrawChartsMessage with content Reload through the MvvmLight
        /// default messenger, so registered listeners redraw with the stored setting.
        /// </summary>
        protected void SetShowZabs(bool value)
        {
            GraphOptions.ShowZabs = value;
            ReportDataSource.SaveGraphOptions(GraphOptions);

            RedrawChartsMessage message = new RedrawChartsMessage() { Content = "Reload" };
            Messenger.Default.Send(message);
        }

        protected void SetHideLegend(bool value)
        {
            GraphOptions.HideLegend = value;
            ReportDataSource.SaveGraphOptions(GraphOptions);
        }
    }
}
