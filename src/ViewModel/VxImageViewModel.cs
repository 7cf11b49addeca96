/*
 * View model that adds no members to MyViewModelBase.
 */
namespace Sdmt.ViewModel
{
    using Sdmt.Model;

    public class VxImageViewModel : MyViewModelBase
    {
        public VxImageViewModel()
        {

        }
    }
}
