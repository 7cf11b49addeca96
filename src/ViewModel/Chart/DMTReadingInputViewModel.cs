/*
 * Holds eight boolean flags for a bound view: SbVVisible, three numbered SbHChart flags, and
 * show/hide pairs for Abs and Water. Each setter updates its field and calls RaisePropertyChanged
 * only on a real change. All flags begin false, and no member reads one flag to derive another.
 */
using Sdmt.Helpers;

namespace Sdmt.ViewModel.Chart
{
    class DMTReadingInputViewModel : MyViewModelBase
    {
        private bool sbVVisible;
        public bool SbVVisible
        {
            get { return sbVVisible; }
            set
            {
                // Writing the value the field already holds returns without any notification. Only
                // a change from false to true, or back, reaches RaisePropertyChanged.
                if (sbVVisible != value)
                {
                    sbVVisible = value;
                    RaisePropertyChanged("SbVVisible");
                }
            }
        }

        /// <summary>
        /// The numbered flags run from 1 to 3 here, and each is an independent field with its own
        /// notification name.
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
        /// ItemHideAbs is not derived from ItemShowAbs. A caller that wants them to be opposites
        /// must set both, which raises two separate notifications.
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
        /// As with the Abs pair, ItemHideWater keeps its own value whatever ItemShowWater holds.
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
