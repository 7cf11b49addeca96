/*
 * Holds nine boolean flags for a bound view: SbVVisible, the numbered flags SbHChart1Visible,
 * SbHChart1aVisible, SbHChart2Visible and SbHChart3Visible, and show/hide pairs for Abs and Water.
 * Each setter stores its value and calls RaisePropertyChanged with the property name only when the
 * value changes, and all flags start false.
 */
using Sdmt.Helpers;

namespace Sdmt.ViewModel.Chart
{
    class StressHistoryViewModel : MyViewModelBase
    {
        private bool sbVVisible;
        public bool SbVVisible
        {
            get { return sbVVisible; }
            set
            {
                // Returning without a notification on an equal value keeps repeated writes silent.
                if (sbVVisible != value)
                {
                    sbVVisible = value;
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

        /// <summary>
        /// SbHChart1aVisible is a separate field from SbHChart1Visible, so setting one does not
        /// change or announce the other.
        /// </summary>
        private bool sbHChart1aVisible;
        public bool SbHChart1aVisible
        {
            get { return sbHChart1aVisible; }
            set
            {
                if (sbHChart1aVisible != value)
                {
                    sbHChart1aVisible = value;
                    // The string carries the 1a suffix, and renaming the property without changing
                    // it leaves the two out of step.
                    RaisePropertyChanged("SbHChart1aVisible");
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

        /// <summary>
        /// SbHChart3Visible is the last numbered flag here, and the sequence runs 1, 1a, 2, 3.
        /// </summary>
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

        /// <summary>
        /// Independent of ItemShowAbs, so both flags can be true unless callers set them together.
        /// </summary>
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
        /// Like the Abs pair, ItemHideWater is not derived from its Show counterpart. Each write
        /// raises its own notification when it changes the value.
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
