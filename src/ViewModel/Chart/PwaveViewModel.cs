/*
 * Keeps four boolean flags for a bound view, SbVVisible, SbHChart1Visible, ItemShowAbs and
 * ItemHideAbs. Each raises RaisePropertyChanged with its own name when its setter gets a different
 * value, and all start false.
 */
using Sdmt.Helpers;

namespace Sdmt.ViewModel.Chart
{
    class PwaveViewModel : MyViewModelBase
    {
        private bool sbVVisible;
        public bool SbVVisible
        {
            get { return sbVVisible; }
            set
            {
                // Equal values return early, so assigning false to a flag that is already false
                // sends nothing.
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
                    // The notification names SbHChart1Visible as text, which must follow any
                    // rename of the property.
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
        /// Kept apart from ItemShowAbs, so setting one leaves the other as it was.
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
