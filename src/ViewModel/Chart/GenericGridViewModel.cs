/*
 * Holds ten boolean flags for a bound view: SbVVisible and nine numbered flags, SbHChart1Visible
 * through SbHChart9Visible. Each setter writes its private field and calls RaisePropertyChanged
 * with its own name only when the incoming value differs, so each flag notifies independently of
 * the others. There are no show/hide item flags here, and all flags start false by default.
 */
using Sdmt.Helpers;

namespace Sdmt.ViewModel.Chart
{
    class GenericGridViewModel : MyViewModelBase
    {
        private bool sbVVisible;
        public bool SbVVisible
        {
            get { return sbVVisible; }
            set
            {
                // Because of this guard, a setter call with the current value leaves the field
                // unchanged and sends no notification.
                if (sbVVisible != value)
                {
                    sbVVisible = value;
                    // The property name is a plain string. If the property is renamed, this text
                    // must change with it, or the notification will name a property that no longer
                    // exists.
                    RaisePropertyChanged("SbVVisible");
                }
            }
        }

        /// <summary>
        /// The nine numbered flags are separate fields, not an array. Adding a tenth means a new
        /// field, property and name string in the same pattern.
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

        /// <summary>
        /// Changing several flags in turn, for example 1 through 4, raises one notification for
        /// each flag whose value actually changed.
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

        /// <summary>
        /// Setting SbHChart5Visible does not touch any other numbered flag, and the change is
        /// announced on its own.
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

        private bool sbHChart7Visible;
        public bool SbHChart7Visible
        {
            get { return sbHChart7Visible; }
            set
            {
                if (sbHChart7Visible != value)
                {
                    sbHChart7Visible = value;
                    RaisePropertyChanged("SbHChart7Visible");
                }
            }
        }

        private bool sbHChart8Visible;
        public bool SbHChart8Visible
        {
            get { return sbHChart8Visible; }
            set
            {
                if (sbHChart8Visible != value)
                {
                    sbHChart8Visible = value;
                    RaisePropertyChanged("SbHChart8Visible");
                }
            }
        }

        private bool sbHChart9Visible;
        public bool SbHChart9Visible
        {
            get { return sbHChart9Visible; }
            set
            {
                if (sbHChart9Visible != value)
                {
                    sbHChart9Visible = value;
                    RaisePropertyChanged("SbHChart9Visible");
                }
            }
        }
    }
}
