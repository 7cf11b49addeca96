namespace Sdmt.ViewModel
{
    /// <summary>
    /// The licence manager's actions on the protection key: this machine's signature for a licence
    /// request, and the installation of the licence that comes back.
    /// </summary>
    public class LicensesManagerViewModel : MyViewModelBase
    {
        public void SignatureMachineCommand()
        {
            MainViewModel.CreateC2V();
        }

        public void InstallLicense()
        {
            MainViewModel.InstallV2C();
        }
    }
}
