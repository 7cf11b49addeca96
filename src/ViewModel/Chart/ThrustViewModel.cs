/*
 * Holds eleven boolean flags for a bound view: SbVVisible, five numbered flags SbHChart1Visible
 * through SbHChart5Visible, and show/hide pairs for Abs and Water. Each setter compares the new
 * value with its private field and, only when they differ, stores it and calls
 * RaisePropertyChanged with the property name. No flag reads another, and all start false because
 * bool fields default to false.
 */
using Sdmt.Helpers;

namespace Sdmt.ViewModel.Chart
{
    class ThrustViewModel : MyViewModelBase
    {
        private bool sbVVisible;
        public bool SbVVisible
        {
            get { return sbVVisible; }
            set
            {
                // For example, setting SbVVisible to false on a new instance changes nothing and
                // raises no notification, because the field already holds false.
                if (sbVVisible != value)
                {
                    sbVVisible = value;
                    // The compiler does not check this literal, so it must change with any rename
                    // of the property.
                    RaisePropertyChanged("SbVVisible");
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

        /// <summary>
        /// Each numbered flag is a separate field, so setting SbHChart4Visible announces only that
        /// name.
        /// </summary>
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

        /// <summary>
        /// ItemShowAbs does not update ItemHideAbs. A caller that wants them opposite must set both
        /// and will get two notifications.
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
        /// The Water pair follows the same rule as the Abs pair.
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
        /// Setting ItemHideWater to true leaves ItemShowWater unchanged, so both may read true at
        /// once.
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
