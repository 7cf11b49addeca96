/*
 * A dialog for editing the lower and upper sensor wave filters. The second constructor copies the
 * selections, cutoff values and enable flags from a WinFilterFields into the view model that the
 * XAML sets as DataContext, and keeps that object as ModelView. It then adjusts the layout based
 * on the Sensor field. With "u" or "l", only that sensor's group box is shown, widened across both
 * grid columns. With any other value, both groups are shown in a 500-wide window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Sdmt.ViewModel;

namespace Sdmt.View
{
    /// <summary>
    /// Interaction logic for SetWaveFilter.xaml
    /// </summary>
    public partial class SetWaveFilter : Window
    {
        /// <summary>
        /// This constructor leaves the view model's filter properties at their defaults.
        /// </summary>
        public SetWaveFilter()
        {
            this.Owner = Application.Current.MainWindow;
            InitializeComponent();
        }

        /// <summary>
        /// Costruttore
        /// </summary>
        public SetWaveFilter(Model.WinFilterFields wff)
        {
            this.Owner = Application.Current.MainWindow;
            this.InitializeComponent();

            // The cast assumes InitializeComponent has already set a SetWaveFilterViewModel as
            // DataContext, so it must come after that call.
            SetWaveFilterViewModel viewModel = (SetWaveFilterViewModel) this.DataContext;
            // ModelView is assigned even when wff is null. In that case the copying and layout
            // changes below are skipped.
            viewModel.ModelView = wff;
            if (wff != null)
            {
                viewModel.FilterLowerSelect = wff.FilterLowerSelect;
                viewModel.FilterUpperSelect = wff.FilterUpperSelect;

                viewModel.FcLowerSensor = wff.FcLowerSensor;
                viewModel.FcUpperSensor = wff.FcUpperSensor;

                viewModel.IsLowerFilterEnabled = wff.IsEnabledLowerSensorFilter;
                viewModel.IsUpperFilterEnabled = wff.IsEnabledUpperSensorFilter;

                viewModel.IsUpperEnabled = wff.IsUpperEnabled;
                viewModel.IsLowerEnabled = wff.IsLowerEnabled;

                // For the upper sensor, the lower side is disabled and hidden, and the upper box
                // spans both columns in a 250-wide window.
                if (wff.Sensor == "u")
                {
                    viewModel.IsLowerEnabled = false;
                    this.ComboBoxLower.IsEnabled = false;
                    this.GroupBoxLower.Visibility = Visibility.Hidden;
                    this.Titolo.Content = "Setting Upper Filter";
                    this.SetWaveFilterDialog.Width = 250;
                    this.GroupBoxUpper.Width = 200;
                    Grid.SetColumnSpan(this.GroupBoxUpper, 2);
                    Grid.SetColumnSpan(this.GroupBoxLower, 1);
                }
                else if (wff.Sensor == "l")
                {
                    viewModel.IsUpperEnabled = false;
                    this.ComboBoxUpper.IsEnabled = false;
                    this.GroupBoxUpper.Visibility = Visibility.Hidden;
                    this.Titolo.Content = "Setting Lower Filter";
                    this.SetWaveFilterDialog.Width = 250;
                    this.GroupBoxLower.Width = 200;
                    // The lower box is moved to column 0 so that it fills the left side once the
                    // upper box is hidden.
                    Grid.SetColumn(this.GroupBoxLower, 0);
                    Grid.SetColumnSpan(this.GroupBoxLower, 2);
                }
                else
                {
                    this.SetWaveFilterDialog.Width = 500;
                }
            }
        }

        private void Slider_MouseWheel(object sender, MouseWheelEventArgs e)
        {

        }
    }
}
