namespace Sdmt.View
{
    using System;
    using System.Windows;
    using global::Sdmt.BusinessObjects;
    using global::Sdmt.Classes;
    using global::Sdmt.ViewModel;
    using GalaSoft.MvvmLight.Messaging;
    using System.Windows.Controls;
    using WPFCustomMessageBox;
    using System.IO;

    /// <summary>
    /// Logica di interazione per TestGPSView.xaml
    /// </summary>
    public partial class TestGPSView : Window
    {
        private int IsVsFirst;

        private int IsVpFirst;

        public TestGPSView()
        {
            this.Owner = Application.Current.MainWindow;

            this.IsVsFirst = 0;
            this.IsVpFirst = 0;
            MainViewModel.IsNewTest = true;
            this.InitializeComponent();
            var viewModel = (TestViewModel)this.DataContext;

            this.Loaded += this.TestDialog_Loaded;
            this.Unloaded += this.TestDialog_Unloaded;
        }

        public TestGPSView(Model.Test test)
        {
            this.Owner = Application.Current.MainWindow;

            MainViewModel.IsNewTest = false;
            this.IsVsFirst = 0;
            this.IsVpFirst = 0;
            this.InitializeComponent();

            var viewModel = this.DataContext as TestViewModel;
            viewModel.Test = test.Copy();
            viewModel.Name = test.Name;

            MainViewModel.Coordinate = test.GetCoordinate();
            viewModel.Color = test.GetColor();
            
            viewModel.TestChanged();

            this.Loaded += this.TestDialog_Loaded;
            this.Unloaded += this.TestDialog_Unloaded;
            this.ContentRendered += TestDialog_ContentRendered;
        }

        private void TestDialog_ContentRendered(object sender, EventArgs e)
        {
            var testGps = ReportDataSource.CurrentTest.GPS;

            var latitude = testGps.Latitude;
            if (latitude != null)
            {
                var longitude = testGps.Longitude;
                if (longitude != null)
                {
                    MessageBox.Show(System.String.Format("These GPS coordinates were saved earlier:\r\n\r\n{0}\r\n{1}\r\n\r\nThey must be entered into the new GPS system.\r\nPlease note them and choose one of the three formats to insert them.", latitude, longitude), "GPS Coordinates Required", MessageBoxButton.OK, MessageBoxImage.Question);
                }
            }
        }
        private void TestDialog_Unloaded(object sender, RoutedEventArgs e)
        {
            this.VsComboBox.SelectionChanged -= this.VsComboBox_SelectionChanged;
            this.VpComboBox.SelectionChanged -= this.VpComboBox_SelectionChanged;
            this.NameField.LostFocus -= this.NameField_LostFocus;
        }

        private void TestDialog_Loaded(object sender, RoutedEventArgs e)
        {
            NameField.Focus();
            this.VsComboBox.SelectionChanged += this.VsComboBox_SelectionChanged;
            this.VpComboBox.SelectionChanged += this.VpComboBox_SelectionChanged;
            this.DmtComboBox.SelectionChanged += this.DmtComboBox_SelectionChanged;
            this.NameField.LostFocus += this.NameField_LostFocus;
            Messenger.Default.Register<MessageValidation>(this, this.GpsValidation);
        }

        private void NameField_LostFocus(object sender, RoutedEventArgs e)
        {
            var item = sender as TextBox;
            Messenger.Default.Send<MessageTestName>(new MessageTestName { TestName = item.Text });
        }

        private void GpsValidation(MessageValidation validation)
        {
            if (validation.isValid)
            {
                this.SaveTest.IsEnabled = true;
            }
            else
            {
                this.SaveTest.IsEnabled = false;
            }
        }

        private void ConvertToVsBtn_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = this.DataContext as TestViewModel;
            string testPath = viewModel.Test == null || string.IsNullOrEmpty(viewModel.Test.FolderName) ? null : Path.Combine(ReportDataSource.SiteFolder, viewModel.Test.FolderName);

            var okString = Sdmt.Properties.Testi.Sovrascrivi;
            var cancelString = Sdmt.Properties.Testi.NuovoTest;

            var hasVs = ReportDataSource.VxExists(testPath, "S");

            var result = CustomMessageBox.ShowYesNo(
                Sdmt.Properties.Testi.SceltaConversioneInVS,
                Sdmt.Properties.Testi.Notice, okString, cancelString, MessageBoxImage.Question).ToString();

            if (result == "No")
            {
                var dialog = new DialogBoxNewTest();
                var setres = dialog.ShowDialog().Value;
            }
        }

        private void ConvertToVpBtn_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = this.DataContext as TestViewModel;
            string testPath = viewModel.Test == null || string.IsNullOrEmpty(viewModel.Test.FolderName) ? null : Path.Combine(ReportDataSource.SiteFolder, viewModel.Test.FolderName);

            var hasVp = ReportDataSource.VxExists(testPath, "P");
        }

        private void VsComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            IsDirty();
            var viewModel = this.DataContext as TestViewModel;
            string testPath = viewModel.Test == null || string.IsNullOrEmpty(viewModel.Test.FolderName) ? null : Path.Combine(ReportDataSource.SiteFolder, viewModel.Test.FolderName);
            int index = (int)((System.Windows.Controls.ComboBox)sender).SelectedValue;
            string message = string.Empty;
            Boolean showMessage = false;
            string resetTIPI = string.Empty;
            if (testPath != null)
            {
                // For S-wave
                if (index == 1)
                {
                    if (File.Exists(Path.Combine(testPath, "VS", "TI.dat")))
                    {
                        message = "S-wave T.I. processing already exists.\nDo you want to overwrite it?";
                        showMessage = true;
                        resetTIPI = "TI";
                    }
                }
                else if (index == 2)
                {
                    if (File.Exists(Path.Combine(testPath, "VS", "PI.dat")))
                    {
                        message = "S-wave P.I. processing already exists.\nDo you want to overwrite it?";
                        showMessage = true;
                        resetTIPI = "PI";
                    }
                }

                if (showMessage)
                {
                    var result = CustomMessageBox.ShowYesNo(
                                                            message,
                                                            Sdmt.Properties.Testi.Notice, "Overwrite", "Resume", MessageBoxImage.Question).ToString();

                    if (result == "Yes")
                    {
                        if (resetTIPI == "TI")
                        {
                            viewModel.ResetTIVsProc = true;
                            viewModel.ResetPIVsProc = false;
                        }
                        else if (resetTIPI == "PI")
                        {
                            viewModel.ResetTIVsProc = false;
                            viewModel.ResetPIVsProc = true;
                        }
                    }
                    else
                    {
                        viewModel.ResetTIVsProc = false;
                        viewModel.ResetPIVsProc = false;
                    }
                }
            }
        }

        private void IsDirty()
        {
            var viewModel = this.DataContext as TestViewModel;
            if (viewModel != null)
            {
                viewModel.IsStyleDirty = true;
            }
        }
    
        private void DmtComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            IsDirty();
        }

        private void VpComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            IsDirty();
            var viewModel = this.DataContext as TestViewModel;
            string testPath = viewModel.Test == null || string.IsNullOrEmpty(viewModel.Test.FolderName) ? null : Path.Combine(ReportDataSource.SiteFolder, viewModel.Test.FolderName);
            int index = (int)((System.Windows.Controls.ComboBox)sender).SelectedValue;
            string message = string.Empty;
            Boolean showMessage = false;
            string resetTIPI = string.Empty;
            if (testPath != null)
            {
                // For P-wave
                if (index == 1)
                {
                    if (File.Exists(Path.Combine(testPath, "VP", "TI.dat")))
                    {
                        message = "P-wave T.I. processing already exists.\nDo you want to overwrite it?";
                        showMessage = true;
                        resetTIPI = "TI";
                    }
                }
                else if (index == 2)
                {
                    if (File.Exists(Path.Combine(testPath, "VP", "PI.dat")))
                    {
                        message = "P-wave P.I. processing already exists.\nDo you want to overwrite it?";
                        showMessage = true;
                        resetTIPI = "PI";
                    }
                }

                if (showMessage)
                {
                    var result = CustomMessageBox.ShowYesNo(
                                                            message,
                                                            Sdmt.Properties.Testi.Notice, "Overwrite", "Resume", MessageBoxImage.Question).ToString();

                    if (result == "Yes")
                    {
                        if (resetTIPI == "TI")
                        {
                            viewModel.ResetTIVpProc = true;
                            viewModel.ResetPIVpProc = false;
                        }
                        else if (resetTIPI == "PI")
                        {
                            viewModel.ResetTIVpProc = false;
                            viewModel.ResetPIVpProc = true;
                        }
                    }
                    else
                    {
                        viewModel.ResetTIVpProc = false;
                        viewModel.ResetPIVpProc = false;
                    }
                }
            }
        }
    }
}
