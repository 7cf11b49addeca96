/*
 * View model whose only member, an empty constructor, adds nothing to its base class.
 */
using System.Windows;
using Microsoft.Win32;

namespace Sdmt.ViewModel
{
    public class VxPISismogrammiViewModel : MyViewModelBase
    {
        public VxPISismogrammiViewModel()
        {
        }
    }
}
