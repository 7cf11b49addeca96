/*
 * Keeps nine independent boolean flags for a bound view: SbVVisible, four numbered SbHChart flags,
 * and show/hide pairs for Abs and Water. Each setter writes its backing field and calls
 * RaisePropertyChanged with the property's name only when the value actually differs, so assigning
 * the current value again sends nothing. Every flag starts false, the default for a bool field,
 * since nothing in the class assigns one beforehand.
 */
using Sdmt.Helpers;

namespace Sdmt.ViewModel.Chart
{
    class DMTIntermediateParametersViewModel : MyViewModelBase
    {
        private bool sbVVisible;
        public bool SbVVisible
        {
            get { return sbVVisible; }
            set
            {
                // Guarding on inequality keeps a repeated write of the same value, for example
                // setting true twice, from raising a second notification.
                if (sbVVisible != value)
                {
                    sbVVisible = value;
                    // The name is passed as a string literal, which the compiler does not check
                    // against the property. Renaming SbVVisible without changing this text leaves
                    // the notification carrying the old name.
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
        /// ItemShowAbs and ItemHideAbs are separate fields. Setting one to true does not clear the
        /// other, so both can be true, or both false, at once unless callers keep them in step.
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
        /// The Water pair follows the same rule as the Abs pair: each flag is stored and announced
        /// on its own.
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
