using System.Windows;
using FontAwesome.WPF;

namespace Sdmt
{
    /// <summary>
    /// Logica di interazione per ProgressBarView.xaml
    /// </summary>
    public partial class ProgressBarView : Window
    {
        public ProgressBarView()
        {
            // Owned by the main window, so it stays in front of it.
            Owner = Application.Current.MainWindow;
            InitializeComponent();
        }
    }
}
