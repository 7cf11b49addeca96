/*
 * Holds twelve boolean flags for a bound view: SbVVisible, seven numbered flags SbHChart0Visible
 * through SbHChart6Visible, and show/hide pairs for Abs and Water. Every setter compares the
 * incoming value with its private field, stores it, and only then calls RaisePropertyChanged with
 * the property name, so an unchanged value fires no notification. No member reads another's field,
 * so each flag is set and announced on its own. All flags start false.
 */
using Sdmt.Helpers;

namespace Sdmt.ViewModel.Chart
{
    class SDMTMainResultsViewModel : MyViewModelBase
    {
        private bool sbVVisible;
        public bool SbVVisible
        {
            get { return sbVVisible; }
            set
            {
                // For example, setting SbVVisible to true twice raises one notification on the
                // first call and none on the second.
                if (sbVVisible != value)
                {
                    sbVVisible = value;
                    // The compiler does not tie this name string to the property, so a rename must
                    // update it too.
                    RaisePropertyChanged("SbVVisible");
                }
            }
        }

        /// <summary>
        /// Numbering here starts at 0, unlike sibling view models whose numbered flags start at 1.
        /// SbHChart0Visible is a distinct seventh flag alongside 1 through 6.
        /// </summary>
        private bool sbHChart0Visible;
        public bool SbHChart0Visible
        {
            get { return sbHChart0Visible; }
            set
            {
                if (sbHChart0Visible != value)
                {
                    sbHChart0Visible = value;
                    RaisePropertyChanged("SbHChart0Visible");
                }
            }
        }

        private bool sbHChart1Visible;
        public bool SbHChart1Visible
        {
            get { return sbHChart1Visible; }
            set
            {
                if (sbHChart1Visible != value)
                {
                    sbHChart1Visible = value;
                    RaisePropertyChanged("SbHChart1Visible");
                }
            }
        }

        private bool sbHChart2Visible;
        public bool SbHChart2Visible
        {
            get { return sbHChart2Visible; }
            set
            {
                if (sbHChart2Visible != value)
                {
                    sbHChart2Visible = value;
                    RaisePropertyChanged("SbHChart2Visible");
                }
            }
        }

        private bool sbHChart3Visible;
        public bool SbHChart3Visible
        {
            get { return sbHChart3Visible; }
            set
            {
                if (sbHChart3Visible != value)
                {
                    sbHChart3Visible = value;
                    RaisePropertyChanged("SbHChart3Visible");
                }
            }
        }

        private bool sbHChart4Visible;
        public bool SbHChart4Visible
        {
            get { return sbHChart4Visible; }
            set
            {
                if (sbHChart4Visible != value)
                {
                    sbHChart4Visible = value;
                    RaisePropertyChanged("SbHChart4Visible");
                }
            }
        }

        /// <summary>
        /// Each numbered flag is its own field, so changing SbHChart5Visible raises a notification
        /// for that name only.
        /// </summary>
        private bool sbHChart5Visible;
        public bool SbHChart5Visible
        {
            get { return sbHChart5Visible; }
            set
            {
                if (sbHChart5Visible != value)
                {
                    sbHChart5Visible = value;
                    RaisePropertyChanged("SbHChart5Visible");
                }
            }
        }

        private bool sbHChart6Visible;
        public bool SbHChart6Visible
        {
            get { return sbHChart6Visible; }
            set
            {
                if (sbHChart6Visible != value)
                {
                    sbHChart6Visible = value;
                    RaisePropertyChanged("SbHChart6Visible");
                }
            }
        }

        /// <summary>
        /// ItemShowAbs and ItemHideAbs are separate fields, and nothing here keeps one the inverse
        /// of the other. Callers that want them opposite must set both and will get two
        /// notifications.
        /// </summary>
        private bool itemShowAbs;
        public bool ItemShowAbs
        {
            get { return itemShowAbs; }
            set
            {
                if (itemShowAbs != value)
                {
                    itemShowAbs = value;
                    RaisePropertyChanged("ItemShowAbs");
                }
            }
        }

        private bool itemHideAbs;
        public bool ItemHideAbs
        {
            get { return itemHideAbs; }
            set
            {
                if (itemHideAbs != value)
                {
                    itemHideAbs = value;
                    RaisePropertyChanged("ItemHideAbs");
                }
            }
        }

        /// <summary>
        /// The Water pair behaves the same way as the Abs pair.
        /// </summary>
        private bool itemShowWater;
        public bool ItemShowWater
        {
            get { return itemShowWater; }
            set
            {
                if (itemShowWater != value)
                {
                    itemShowWater = value;
                    RaisePropertyChanged("ItemShowWater");
                }
            }
        }

        /// <summary>
        /// Setting ItemHideWater alone leaves ItemShowWater as it was, so both can read true.
        /// </summary>
        private bool itemHideWater;
        public bool ItemHideWater
        {
            get { return itemHideWater; }
            set
            {
                if (itemHideWater != value)
                {
                    itemHideWater = value;
                    RaisePropertyChanged("ItemHideWater");
                }
            }
        }
    }
}
