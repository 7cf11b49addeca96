/*
 * A splash window, owned by the app's main window, sets a shared static flag on MainViewModel
 * while it is alive and clears it when closed. Once loaded, it listens on the default MVVM Light
 * messenger and hides, shows or reruns its view model's load command when a message arrives.
 */
using GalaSoft.MvvmLight.Messaging;
using Sdmt.Classes;
using Sdmt.Properties;
using System.Windows;

namespace Sdmt
{
    /// <summary>
    /// Interaction logic for SplashScreenView.xaml
    /// </summary>
    public partial class SplashScreenView : Window
    {
        public SplashScreenView()
        {
            Owner = Application.Current.MainWindow;

            InitializeComponent();

            // Reset to false only in SplashScreen_Closed.
            Sdmt.ViewModel.MainViewModel.SplashScreenOpen = true;
            OkButton.Focus();

            Closed += SplashScreen_Closed;

        }

        /// <summary>
        /// Yields null if DataContext is not a SplashScreenViewModel.
        /// </summary>
        private ViewModel.SplashScreenViewModel ViewModel => DataContext as ViewModel.SplashScreenViewModel;


        private void SplashScreen_Closed(object sender, System.EventArgs e)
        {
            Sdmt.ViewModel.MainViewModel.SplashScreenOpen = false;
        }

        private void SplashScreen_Loaded(object sender, RoutedEventArgs e)
        {
            // Messages sent before Loaded fires are not received.
            Messenger.Default.Register<Messages>(this, action => Action(action));
        }

        private void Action(Messages action)
        {
            Sdmt.ViewModel.MainViewModel.log.Info(" Message Action " + action.Type);
            if (action is null)
            {
                return;
            }

            if (action.Type == "Button")
            {
                bool _ = action.Enabled;
            }
            // Hide does not raise Closed, so SplashScreenOpen stays true while hidden and a later
            // visible message can Show it again.
            if (action.Type == "SplashScreen" && !action.Visibility)
            {
                Hide();
                return;
            }

            if (action.Type == "SplashScreen" && action.Visibility)
            {
                Show();
                return;
            }
            if (action.Type == "SplashScreenRefresh")
            {
                ViewModel.SplashScreenLoadedCommand.Execute(this);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            View.LicensesManager LicensesManager = new View.LicensesManager();
            // ShowDialog blocks until the licenses window closes.
            LicensesManager.ShowDialog();
        }

    }
}
