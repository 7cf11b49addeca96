/*
 * A bindable parameter object pairing a view model with an IsEnabled flag that notifies bindings
 * only when the value actually changes.
 */
using GalaSoft.MvvmLight;
using Sdmt.BusinessObjects;

namespace Sdmt
{
    public class MyCommandParameters : ObservableObject
    {
        public MyViewModelBase ViewModel { get; set; }
        private bool isEnabled;

        public bool IsEnabled
        {
            get
            {
                return isEnabled;
            }
            set
            {
                if (isEnabled != value)
                {
                    isEnabled = value;
                    RaisePropertyChanged("IsEnabled");
                }
            }
        }
    }
}
