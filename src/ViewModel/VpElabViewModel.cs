/*
 * Derives from VxElabViewModel, only passing the fixed value "P" to its constructor.
 */
using Sdmt.Model;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;

namespace Sdmt.ViewModel
{
    public class VpElabViewModel : VxElabViewModel
    {
        public VpElabViewModel() : base("P")
        {
        }
    }
}
