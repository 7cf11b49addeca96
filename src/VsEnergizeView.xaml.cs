using GalaSoft.MvvmLight.Messaging;
using System.Windows;
using System.Windows.Input;
using Telerik.Windows.Controls;

namespace Sdmt
{
    /// <summary>
    /// Logica di interazione per VsEnergizeView.xaml
    /// </summary>
    public partial class VsEnergizeView : Window
    {
        /// <summary>
        /// Inizializza una nuova istanza della classe <see cref="VsEnergizeView"/>.
        /// </summary>
        public VsEnergizeView()
        {
            // Owner is set before InitializeComponent so the dialog stays above the main window
            // and centres on it when the XAML asks for owner-relative placement.
            Owner = Application.Current.MainWindow;
            InitializeComponent();
        }

        /// <summary>
        /// mette in display the string.
        /// </summary>
        /// <param name="triggerType">
        /// the trigger type.
        /// </param>
        public void Display(int triggerType)
        {
            // A trigger type of zero means no energization was detected; any other value clears
            // the text so an earlier warning does not persist when the dialog is reused.
            if (triggerType == 0)
            {
                Message.Content = Properties.Testi.EnergizationNotDetected;
            }
            else
            {
                Message.Content = string.Empty;
            }

            // Show is modeless, so the caller keeps running while the dialog waits for the source.
            Show();
        }

        /// <summary>
        /// Gestisce la richiesta di annullamento
        /// </summary>
        /// <param name="sender">
        /// origine dell'evento
        /// </param>
        /// <param name="e">
        /// Argomenti dell'evento
        /// </param>
        private void RadButton_Click(object sender, RoutedEventArgs e)
        {
            CancelRequestMessage cancelRequest = new CancelRequestMessage
            {
                Content = Properties.Testi.Cancel
            };
            // The cancel request is broadcast before closing so listeners can stop acquisition
            // even though this window has no reference to them.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(cancelRequest);
            Close();
        }

        /// <summary>
        /// Gestisce la pressione di un tasto 
        /// </summary>
        /// <param name="sender">
        /// origine dell'evento
        /// </param>
        /// <param name="e">
        /// Argomenti dell'evento
        /// </param>
        private void VsEnergize_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Marking Escape handled in the preview stage stops it from reaching child
                // controls, so it never triggers a second cancel.
                e.Handled = true;
                CancelRequestMessage cancelRequest = new CancelRequestMessage
                {
                    Content = Properties.Testi.Cancel
                };
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(cancelRequest);
                Close();
            }
        }
    }
}
