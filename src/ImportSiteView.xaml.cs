using System.Windows;

namespace Sdmt
{
    /// <summary>
    /// Logica di interazione per ImportSiteView.xaml
    /// </summary>
    public partial class ImportSiteView
    {
        /// <summary>
        /// The owner is set before InitializeComponent so the dialog belongs to the main window
        /// from the start.
        /// </summary>
        public ImportSiteView()
        {
            Owner = Application.Current.MainWindow;
            InitializeComponent();
        }
    }
}
