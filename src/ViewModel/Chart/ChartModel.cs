/*
 * Holds three boolean flags for chart views. Each setter stores the new value and raises a
 * property-changed notification through the base class only when the value actually differs, so
 * assigning the current value again notifies nobody.
 */
namespace Sdmt.ViewModel.Chart
{
    class ChartModel : MyViewModelBase
    {
        private bool sbVVisible;
        public bool SbVVisible
        {
            get { return sbVVisible; }
            set
            {
                if (!sbVVisible.Equals(value))
                {
                    sbVVisible = value;
                    // The string passed must match the property name exactly, or bound views will
                    // not refresh.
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
                if (!sbHChart1Visible.Equals(value))
                {
                    sbHChart1Visible = value;
                    RaisePropertyChanged("SbHChart1Visible");
                }
            }
        }
        bool itemHideAbs;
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
