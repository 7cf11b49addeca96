/*
 * Copies MainViewModel into a settable public property at construction, which makes it available
 * to data binding.
 */
namespace Sdmt.ViewModel
{
    class DerivateWindowViewModel : MyViewModelBase
    {
        #region View Models
        public MainViewModel mainViewModel { get; set; }
        #endregion

        public DerivateWindowViewModel()
        {
            //
            // View models
            //
            mainViewModel = MainViewModel;
        }
    }
}
