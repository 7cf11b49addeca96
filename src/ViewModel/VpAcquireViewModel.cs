/*
 * Passes the fixed argument "P" to the base constructor and adds no members of its own.
 */
using System.Security.Principal;
using System.Windows;
using GalaSoft.MvvmLight;
using Sdmt.View;
using TModel = Sdmt.Model;

namespace Sdmt.ViewModel
{
    public class VpAcquireViewModel : VxAcquireViewModel
    {
        public VpAcquireViewModel() : base("P") { }
    }
}
