/*
 * Holds six boolean flags for a bound view: SbVVisible, a single SbHChart1Visible, and show/hide
 * pairs for Abs and Water. Each setter stores its value and calls RaisePropertyChanged with the
 * property name only when the value changes, and all flags start false.
 */
using Sdmt.Helpers;

namespace Sdmt.ViewModel.Chart
{
    class GenericChartWindowViewModel : MyViewModelBase
    {
        private bool sbVVisible;
        public bool SbVVisible
        {
            get { return sbVVisible; }
            set
            {
                // Skipping equal values keeps a repeated assignment from raising a notification.
                if (sbVVisible != value)
                {
                    sbVVisible = value;
                    RaisePropertyChanged("SbVVisible");
                }
            }
        }

        /// <summary>
        /// Only SbHChart1Visible is defined in this class, and there are no further numbered flags.
        /// </summary>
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
        /// Stored apart from ItemShowAbs, so the two flags can agree or disagree. Nothing here
        /// makes one the inverse of the other.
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
        /// The same independence applies to the Water pair: setting one leaves the other unchanged.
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
