/*
 * Shows a wait cursor while the control loads, clears it and runs the license check once loaded,
 * and mirrors background-worker messages from the default messenger into a progress panel. Each
 * message either shows the border and panel with its progress and status, or collapses both.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Sdmt.Model;
using Sdmt.ViewModel;
using GalaSoft.MvvmLight.Messaging;


namespace Sdmt
{
    /// <summary>
    /// Interaction logic for DocumentView.xaml
    /// </summary>
    public partial class DocumentView : UserControl
    {

        public DocumentView()
        {
            Mouse.OverrideCursor = Cursors.Wait;

            InitializeComponent();
            // Every BgWorkerMessage sent through the default messenger reaches BgWorkerProgress,
            // with this control as the recipient.
            Messenger.Default.Register<BgWorkerMessage>(this, (action) => BgWorkerProgress(action));

            Loaded += DocumentView_Loaded;
        }

        private void DocumentView_Loaded(object sender, RoutedEventArgs e)
        {
            // Clears the wait cursor set in the constructor, which stays until Loaded fires.
            Mouse.OverrideCursor = null;

            // Check Licence
            MainViewModel.LicenseVerify();
        }

        private void BgWorkerProgress(BgWorkerMessage msg)
        {
            if(msg.Show)
            {
                PbBorder.Visibility = Visibility.Visible;
                bgWorkerProgressPanel.Visibility = Visibility.Visible;
                bgWorkerProgressBar.Value = msg.Progress;
                bgWorkerStatus.Text = msg.Status;
            }
            else
            {
                // Hiding leaves the bar value and status text unchanged; the next shown message
                // overwrites them.
                PbBorder.Visibility = Visibility.Collapsed;
                bgWorkerProgressPanel.Visibility = Visibility.Collapsed;
            }
        }
    }
}
