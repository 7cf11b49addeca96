/*
 * Holds one bindable flag, First, that starts true and raises a change notification named "First"
 * only when set to a different value.
 */
using Sdmt;
using Telerik.Windows.Controls;

namespace Torrozo.ViewModel.Chart
{
    /// <summary>
    ///  图形ViewModel
    /// </summary>
    public class ChartViewModel : MyViewModelBase
    {
        /// <summary>
        /// 是否首次
        /// </summary>
        public bool First
        {
            get
            {
                return first;
            }
            set
            {
                // Assigning the current value is skipped, so no notification fires then.
                if (first != value)
                {
                    first = value;
                    RaisePropertyChanged("First");
                }
            }
        }


        private bool first = true;



        public ChartViewModel()
        {

        }

    }
}
