/*
 * Holds one change-notifying flag, First, which starts as true and raises a notification for
 * "First" only when its value actually changes.
 */
using GalaSoft.MvvmLight; 
using System.Runtime.CompilerServices;
using GalaSoft.MvvmLight.Command; 
using Telerik.Windows.Documents.Flow.Model.Styles; 
using Telerik.Windows.Documents.Flow.Model; 
using System.Windows;
using Telerik.Windows.Controls; 
using System.Net.Http; 
using log4net;
using Telerik.Windows.Documents.Flow.Model.Editing;
using Telerik.Windows.Controls.ChartView;
using Telerik.Windows.Data;
using Newtonsoft.Json;

namespace Sdmt.ViewModel.Chart
{
    public class ChartOverlayViewModel : MyViewModelBase
    {
        private bool first = true;

        public bool First
        {
            get { return first; }
            set
            {
                // Equal assignments are skipped, so setting true on a new instance raises no
                // notification and leaves the stored value unchanged.
                if (this.first != value)
                {
                    this.first = value;
                    this.RaisePropertyChanged("First");
                }
            }
        }

        public ChartOverlayViewModel()
        {

        }
    }
}
