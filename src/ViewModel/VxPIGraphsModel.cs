/*
 * Holds one text value for binding, LabelProva, and calls RaisePropertyChanged with that
 * property's name when it is set; the constructor does nothing.
 */
using System.Windows;
using Microsoft.Win32;
using Telerik.Windows.Controls.ChartView;
using System.Security.Cryptography.X509Certificates;
using Microsoft.SqlServer.Server;
using Telerik.Charting;
using System.Xml.Schema;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace Sdmt.ViewModel
{
    public class VxPIGraphsModel : MyViewModelBase
    {
        private string labelProva;
        public string LabelProva
        {
            get
            {
                return labelProva;
            }
            set
            {
                // Assigning an equal string skips both the store and the notification, so repeated
                // identical sets notify only once.
                if (labelProva != value)
                {
                    labelProva = value;
                    RaisePropertyChanged("LabelProva");
                }
            }
        }

        public VxPIGraphsModel()
        {

        }
    }
}
