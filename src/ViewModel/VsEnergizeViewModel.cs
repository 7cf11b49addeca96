/*
 * Declares a subclass with no members, so everything it offers comes from MyViewModelBase.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using Sdmt.Model;

namespace Sdmt.ViewModel
{
    public class VsEnergizeViewModel : MyViewModelBase
    {
    }
}
