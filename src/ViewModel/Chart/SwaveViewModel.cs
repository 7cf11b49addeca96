/*
 * Keeps six boolean flags for a bound view: SbVVisible, SbHChart1Visible through SbHChart3Visible,
 * and ItemShowAbs with ItemHideAbs. Each setter writes its field and calls RaisePropertyChanged
 * with the property name only when the value differs. All flags start false, and there are no
 * Water flags.
 */
using Sdmt.Helpers;

namespace Sdmt.ViewModel.Chart
{
    class SwaveViewModel : MyViewModelBase
    {
        private bool sbVVisible;
        public bool SbVVisible
        {
            get { return sbVVisible; }
            set
            {
                // A setter call with the value already held returns without notifying.
                if (sbVVisible != value)
                {
                    sbVVisible = value;
                    // The property name is given as text, which the compiler does not check, so
                    // rename the property and this string together.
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
        /// The numbered flags are independent, so changing SbHChart2Visible leaves 1 and 3 as they
        /// were.
        /// </summary>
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
        /// Not derived from ItemShowAbs, so both can hold the same value unless callers set them as
        /// a pair.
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
    }
}
