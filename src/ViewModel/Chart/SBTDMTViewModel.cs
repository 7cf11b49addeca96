/*
 * Holds seven boolean flags for a bound view: SbVVisible, SbHChart1Visible and SbHChart2Visible,
 * and show/hide pairs for Abs and Water. Each setter updates its field and calls
 * RaisePropertyChanged with the property name only on an actual change, and all flags start false.
 */
using Sdmt.Helpers;

namespace Sdmt.ViewModel.Chart
{
    class SBTDMTViewModel : MyViewModelBase
    {
        private bool sbVVisible;
        public bool SbVVisible
        {
            get { return sbVVisible; }
            set
            {
                // Comparing before assigning means only a real change, from false to true or back,
                // produces a notification.
                if (sbVVisible != value)
                {
                    sbVVisible = value;
                    // The compiler does not check this literal, so it must be updated if the
                    // property is renamed.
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
        /// Separate from SbHChart1Visible, so the two numbered flags can be set independently.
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
        /// Not kept as the inverse of ItemShowAbs. Setting ItemShowAbs to true leaves ItemHideAbs
        /// unchanged, so callers that want them opposite must set both.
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
        /// The Water pair is likewise two independent fields, each with its own notification.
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
