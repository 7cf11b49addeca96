/*
 * Modal Retry/Cancel dialog that shows a caller's message; the caller reads DialogResult, true for
 * Retry and false for Cancel.
 */
using System.Windows;

namespace Sdmt.View
{
    /// <summary>
    /// Interaction logic for MessageBoxRetryCancel.xaml
    /// </summary>
    public partial class MessageBoxRetryCancel : Window
    {
        public MessageBoxRetryCancel(string message)
        {
            // The owner is the application's main window, so the dialog stays above it.
            this.Owner = Application.Current.MainWindow;
            InitializeComponent();
            this.Message.Text = message;
        }

        private void RetryButton_Click(object sender, RoutedEventArgs e)
        {
            // In WPF, DialogResult becomes the return value of ShowDialog.
            DialogResult = true;
            this.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
