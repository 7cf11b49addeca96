/*
 * Bindable options for building a report. They cover per-test choices of which plots and sections
 * to include, and page-wide sections held as three-state flags. Choice properties raise change
 * notifications only when their value changes. The page options own a collection of per-test
 * options, created empty in the constructor.
 */
namespace Sdmt.Model
{
    using GalaSoft.MvvmLight;
    using System.Collections.ObjectModel;


    /// <summary>
    /// One test's report choices. The selection flags raise notifications; the test's identifying
    /// texts are plain auto-properties and raise nothing.
    /// </summary>
    public class ReportTestOption : ObservableObject
    {
        public string TestId { get; set; }
        public string TestName { get; set; }

        private bool singlePlots;
        public bool SinglePlots
        {
            get => singlePlots;
            set
            {
                if (singlePlots != value)
                {
                    singlePlots = value;
                    RaisePropertyChanged(nameof(SinglePlots));
                }
            }
        }

        private bool dissipation;
        public bool Dissipation
        {
            get => dissipation;
            set
            {
                if (dissipation != value)
                {
                    dissipation = value;
                    RaisePropertyChanged(nameof(Dissipation));
                }
            }
        }

        private bool vsBest;
        public bool VsBest
        {
            get => vsBest;
            set
            {
                if (vsBest != value)
                {
                    vsBest = value;
                    RaisePropertyChanged(nameof(VsBest));
                }
            }
        }

        private bool vsAll;
        public bool VsAll
        {
            get => vsAll;
            set
            {
                if (vsAll != value)
                {
                    vsAll = value;
                    RaisePropertyChanged(nameof(VsAll));
                }
            }
        }

        private bool vpBest;
        public bool VpBest
        {
            get => vpBest;
            set
            {
                if (vpBest != value)
                {
                    vpBest = value;
                    RaisePropertyChanged(nameof(VpBest));
                }
            }
        }

        private bool vpAll;
        public bool VpAll
        {
            get => vpAll;
            set
            {
                if (vpAll != value)
                {
                    vpAll = value;
                    RaisePropertyChanged(nameof(VpAll));
                }
            }
        }

        private bool vpPi;
        public bool VpPi
        {
            get => vpPi;
            set
            {
                if (vpPi != value)
                {
                    vpPi = value;
                    RaisePropertyChanged(nameof(VpPi));
                }
            }
        }

        private bool vsPi;
        public bool VsPi
        {
            get => vsPi;
            set
            {
                if (vsPi != value)
                {
                    vsPi = value;
                    RaisePropertyChanged(nameof(VsPi));
                }
            }
        }

        /// <summary>
        /// These are auto-properties with no notification. A value set after a view has bound is
        /// not shown until the view reads the property again.
        /// </summary>
        public bool HasData { get; set; }
        public bool HasDmt { get; set; }
        public bool HasDissipation { get; set; }
        public bool HasVs { get; set; }
        public bool HasVsPi { get; set; }
        public bool HasVpTi { get; set; }
        public bool HasVp { get; set; }
        public bool HasVpPi { get; set; }
    }


    /// <summary>
    /// Page-wide report switches held as nullable flags, so each has a third, unset state besides
    /// true and false.
    /// </summary>
    public class ReportPageOptions : ObservableObject
    {
        private bool? dmtIntro;
        public bool? DmtIntro
        {
            get => dmtIntro;
            set
            {
                // The lifted comparison on bool? treats null and false as different, so moving
                // from unset to false raises a notification. Two nulls compare equal and raise
                // nothing.
                if (dmtIntro != value)
                {
                    dmtIntro = value;
                    RaisePropertyChanged(nameof(DmtIntro));
                }
            }
        }

        private bool? vsIntro;
        public bool? VsIntro
        {
            get => vsIntro;
            set
            {
                if (vsIntro != value)
                {
                    vsIntro = value;
                    RaisePropertyChanged(nameof(VsIntro));
                }
            }
        }

        private bool? vpIntro;
        public bool? VpIntro
        {
            get => vpIntro;
            set
            {
                if (vpIntro != value)
                {
                    vpIntro = value;
                    RaisePropertyChanged(nameof(VpIntro));
                }
            }
        }

        private bool? overlayPlots;
        public bool? OverlayPlots
        {
            get => overlayPlots;
            set
            {
                if (overlayPlots != value)
                {
                    overlayPlots = value;
                    RaisePropertyChanged(nameof(OverlayPlots));
                }
            }
        }

        private bool? overlayBefore;
        public bool? OverlayBefore
        {
            get => overlayBefore;
            set
            {
                if (overlayBefore != value)
                {
                    overlayBefore = value;
                    RaisePropertyChanged(nameof(OverlayBefore));
                }
            }
        }

        private bool? formule;
        public bool? Formule
        {
            get => formule;
            set
            {
                if (formule != value)
                {
                    formule = value;
                    RaisePropertyChanged(nameof(Formule));
                }
            }
        }

        private bool? gps;
        public bool? GPS
        {
            get => gps;
            set
            {
                if (gps != value)
                {
                    gps = value;
                    RaisePropertyChanged(nameof(GPS));
                }
            }
        }

        /// <summary>
        /// The public setter lets the whole collection be replaced, which raises no change
        /// notification. Adding or removing items raises the collection's own events.
        /// </summary>
        public ObservableCollection<ReportTestOption> TestOptions { get; set; }

        public ReportPageOptions()
        {
            // Created here so the list is empty, not null, right after construction.
            this.TestOptions = new ObservableCollection<ReportTestOption>();
        }
    }
}
