/*
 * Passes the fixed argument "S" to the base constructor and adds nothing else.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace Sdmt.ViewModel
{
    public class VsElabViewModel : VxElabViewModel
    {
        public VsElabViewModel() : base("S") { }
    }
}
