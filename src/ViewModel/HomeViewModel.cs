/*
 * Defines a view model that adds nothing to what MyViewModelBase provides.
 */
using System.Windows;
using System.Windows.Forms;
using GalaSoft.MvvmLight.Command;
using Panel = System.Windows.Forms.Panel;

namespace Sdmt.ViewModel
{
    public class HomeViewModel : MyViewModelBase
    {
        /// <summary>
        /// Only the base constructor's setup runs.
        /// </summary>
        public HomeViewModel()
        {
        }
    }
}
