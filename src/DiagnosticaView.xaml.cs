/*
 * Code-behind for the diagnostics view, reaching its DiagnosticaViewModel through the DataContext.
 * After the grid loads its data, it moves to the row of the view model's default serial port. The
 * button passes the selected port's DeviceID to the view model, or sends a message box request
 * through the MvvmLight messenger when no row is selected.
 */
using System.Windows;
using Sdmt.Properties;
using Sdmt.ViewModel;
using GalaSoft.MvvmLight.Messaging;

namespace Sdmt
{
    /// <summary>
    /// Logica di interazione per DiagnosticaView.xaml
    /// </summary>
    public partial class DiagnosticaView
    {
        private DiagnosticaViewModel ViewModel => DataContext as DiagnosticaViewModel;

        public DiagnosticaView()
        {
            InitializeComponent();
        }

        private void DiagnosticaButton_Click(object sender, RoutedEventArgs e)
        {
            if(ComGrid.SelectedItem!=null)
                ViewModel.Diagnostica(((SerialPortInfo) ComGrid.SelectedItem).DeviceID);
            else
                Messenger.Default.Send(new ShowMessageBoxMessage
                {
                    Header  = Testi.Diagnostica,
                    Content = Testi.SelectSerialPort,
                    Icon    = MessageBoxImage.Hand
                });
        }

        /// <summary>
        /// Stops at the first row whose DeviceID matches; if no row matches, or the view model or
        /// its default port is null, the current item is left unchanged.
        /// </summary>
        private void ComGrid_DataLoaded(object sender, System.EventArgs e)
        {
            if (ViewModel != null && ViewModel.DefaultSerialPort != null)
            {
                foreach (var item in ComGrid.Items)
                {
                    if (((SerialPortInfo) item).DeviceID == ViewModel.DefaultSerialPort.DeviceID)
                    {
                        ComGrid.CurrentItem = item;
                        return;
                    }
                }
            }
        }
    }
}
