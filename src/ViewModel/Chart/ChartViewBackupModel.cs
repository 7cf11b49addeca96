/*
 * Empty view model; creating it runs the base constructor, which sets up the dispatcher, logger,
 * data repository and web clients.
 */
using System.Windows;
using System.Windows.Threading;
using GalaSoft.MvvmLight;
using log4net;
using Sdmt.Model;
using Sdmt.ViewModel;

namespace Sdmt.ViewModel.Chart
{
    internal class ChartViewBackupModel : MyViewModelBase
    {
        public ChartViewBackupModel()
        {
        }
    }
}
