/*
 * A WPF dialog for creating or editing a test, backed by the TestViewModel that the XAML supplies
 * as DataContext. The parameterless constructor starts a new test, and the other constructor seeds
 * the view model from a given test. Both set the static MainViewModel.IsNewTest flag to match. The
 * Vs and Vp combo-box handlers are attached on Loaded and detached on Unloaded. Each one marks the
 * style dirty, then looks for an existing T.I. or P.I. file in the test's folder and asks the user
 * whether to overwrite it. The answer becomes reset flags on the view model.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using PO = Sdmt.Properties;
using BO = Sdmt.BusinessObjects;
using Sdmt.Model;
using CMB = WPFCustomMessageBox;
using Sdmt.ViewModel;
using Sdmt.View;

namespace Sdmt
{
    /// <summary>
    /// Interaction logic for TestView.xaml
    /// </summary>
    public partial class TestView : Window
    {
        private int IsVsFirst;
        private int IsVpFirst;

        public TestView()
        {
            // Setting Owner makes the dialog stay above the main window and close with it.
            this.Owner = Application.Current.MainWindow;

            this.IsVsFirst = 0;
            this.IsVpFirst = 0;

            // This is set before InitializeComponent, so anything built while the XAML loads
            // already sees the new-test state; the editing constructor sets it to false instead.
            MainViewModel.IsNewTest = true;

            InitializeComponent();

            var vm = (TestViewModel)this.DataContext;

            this.Loaded += new RoutedEventHandler(TestDialog_Loaded);
            this.Unloaded += new RoutedEventHandler(TestDialog_Unloaded);
        }

        public TestView(Test test)
        {
            this.Owner = Application.Current.MainWindow;

            MainViewModel.IsNewTest = false;

            this.IsVsFirst = 0;
            this.IsVpFirst = 0;
            InitializeComponent();
            var vm = (TestViewModel)this.DataContext;
            // The view model gets test.Copy() rather than test itself; Name and Color are read
            // from that copy, and TestChanged runs only after Test, Name and Color are all set.
            vm.Test = test.Copy();
            vm.Name = vm.Test.Name;
            vm.Color = vm.Test.GetColor();
            vm.TestChanged();


            this.Loaded += new RoutedEventHandler(TestDialog_Loaded);
            this.Unloaded += new RoutedEventHandler(TestDialog_Unloaded);
        }

        void TestDialog_Unloaded(object sender, RoutedEventArgs e)
        {
            // This removes the Vs and Vp handlers that TestDialog_Loaded adds, so loading the
            // window again does not attach them twice.
            this.VsComboBox.SelectionChanged -= new SelectionChangedEventHandler(VsComboBox_SelectionChanged);
            this.VpComboBox.SelectionChanged -= new SelectionChangedEventHandler(VpComboBox_SelectionChanged);
        }
        void TestDialog_Loaded(object sender, RoutedEventArgs e)
        {

            this.NameField.Focus();
            // Attaching the handlers here rather than in the constructor means selection changes
            // made while bindings fill the combo boxes before Loaded raise no prompt and set no
            // dirty flag.
            this.VsComboBox.SelectionChanged += new SelectionChangedEventHandler(VsComboBox_SelectionChanged);
            this.VpComboBox.SelectionChanged += new SelectionChangedEventHandler(VpComboBox_SelectionChanged);
            this.DmtComboBox.SelectionChanged += new SelectionChangedEventHandler(DmtComboBox_SelectionChanged);
        }

        private void ConvertToVsBtn_Click(object sender, RoutedEventArgs e)
        {
            var vm = (TestViewModel)this.DataContext;
            // This is null when there is no test or FolderName is empty; otherwise, for example,
            // FolderName "T1" gives SiteFolder\T1. The same expression is repeated in the other
            // handlers.
            var testFolder = vm.Test != null && !String.IsNullOrEmpty(vm.Test.FolderName) ? Path.Combine(BO.ReportDataSource.SiteFolder, vm.Test.FolderName) : null;

            var msgOw = PO.Testi.Sovrascrivi;
            var msgNewTest = PO.Testi.NuovoTest;
            // The "S" argument selects the S-wave case; ConvertToVpBtn_Click passes "P".
            BO.ReportDataSource.VxExists(testFolder,"S");

            // The result is compared as text; "Yes" comes from the msgOw button and "No" from the
            // msgNewTest button, which opens DialogBoxNewTest modally.
            if (CMB.CustomMessageBox.ShowYesNo(PO.Testi.SceltaConversioneInVS, PO.Testi.Notice, msgOw, msgNewTest ,MessageBoxImage.Question).ToString() == "No")
            {
                DialogBoxNewTest dialbox = new DialogBoxNewTest();
                bool? ret = dialbox.ShowDialog();


            }
        }

        private void ConvertToVpBtn_Click(object sender, RoutedEventArgs e)
        {
            var vm = (TestViewModel)this.DataContext;
            var testFolder = vm.Test != null && !String.IsNullOrEmpty(vm.Test.FolderName) ? Path.Combine(BO.ReportDataSource.SiteFolder, vm.Test.FolderName) : null;
            BO.ReportDataSource.VxExists(testFolder, "P");
        }

        private void VsComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The dirty flag is set before any file check, so every selection change marks the
            // style dirty, even when no file exists or the user chooses Resume.
            this.IsDirty();

            // check existance
            var vm = (TestViewModel)this.DataContext;
            var testFolder = vm.Test != null && !String.IsNullOrEmpty(vm.Test.FolderName) ? Path.Combine(BO.ReportDataSource.SiteFolder, vm.Test.FolderName) : null;
            // SelectedValue is assumed to be a boxed int; 1 means T.I., 2 means P.I., and any
            // other value skips the file check.
            int id = (int)((ComboBox)sender).SelectedValue;

            var bMt = "";
            var bChk = false;
            var bTermType = "";
            if (testFolder != null)
            {
                if (id == 1) // TI
                {
                    // For example, with testFolder SiteFolder\T1 this gives
                    // SiteFolder\T1\VS\TI.dat.
                    var tipath = Path.Combine(testFolder, "VS", "TI.dat");
                    if(File.Exists(tipath))
                    {
                        bMt = "S-wave T.I. processing already exists.\nDo you want to overwrite it?";
                        bChk = true;
                        bTermType = "TI";
                    }
                }
                else if (id == 2) // PI
                {
                    var pipath = Path.Combine(testFolder, "VS", "PI.dat");
                    if (File.Exists(pipath))
                    {
                        bMt = "S-wave P.I. processing already exists.\nDo you want to overwrite it?";
                        bChk = true;
                        bTermType = "PI";
                    }
                }

                // bChk is true only when the file for the selected id exists; otherwise no prompt
                // is shown and the reset flags keep their previous values.
                if (bChk)
                {
                    var vres = CMB.CustomMessageBox.ShowYesNo(bMt, PO.Testi.Notice, "Overwrite", "Resume", MessageBoxImage.Question);
                    // "Yes" comes from the "Overwrite" button; "Resume" yields No and falls to the
                    // else branch.
                    if (vres.ToString() == "Yes")
                    {
                        if (bTermType == "TI")
                        {

                            // ResetTIVsProc is set true and ResetPIVsProc is cleared, mirroring
                            // the P.I. branch below.
                            vm.ResetTIVsProc = true;
                            vm.ResetPIVsProc = false;
                            return;


                        }
                        else if (bTermType == "PI")
                        {
                            vm.ResetTIVsProc = false;
                            vm.ResetPIVsProc = true;


                            return;
                        }

                    }
                    else
                    {
                        // Choosing Resume clears both S-wave reset flags, whichever one was set by
                        // an earlier selection.
                        vm.ResetTIVsProc = false;
                        vm.ResetPIVsProc = false;
                    }
                }
            }


        }



        /// <summary>
        /// The as-cast makes this a no-op when DataContext is not a TestViewModel, whereas the
        /// selection handlers cast directly.
        /// </summary>
        private void IsDirty()
        {
            TestViewModel vm = DataContext as TestViewModel;
            if (vm != null)
                vm.IsStyleDirty = true;

        }


        private void DmtComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Unlike the Vs and Vp handlers, this only marks the style dirty and does no file
            // check.
            this.IsDirty();
        }

        /// <summary>
        /// This follows the same steps as VsComboBox_SelectionChanged but checks the VP subfolder
        /// and sets the Vp reset flags.
        /// </summary>
        private void VpComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.IsDirty();

            // check existance
            var vm = (TestViewModel)this.DataContext;
            var testFolder = vm.Test != null && !String.IsNullOrEmpty(vm.Test.FolderName) ? Path.Combine(BO.ReportDataSource.SiteFolder, vm.Test.FolderName) : null;
            int id = (int)((ComboBox)sender).SelectedValue;

            var bMt = "";
            var bChk = false;
            var bTermType = "";
            if (testFolder != null)
            {
                if (id == 1) // TI
                {
                    // For example, with testFolder SiteFolder\T1 this gives
                    // SiteFolder\T1\VP\TI.dat.
                    var tipath = Path.Combine(testFolder, "VP", "TI.dat");
                    if (File.Exists(tipath))
                    {
                        bMt = "P-wave T.I. processing already exists.\nDo you want to overwrite it?";
                        bChk = true;
                        bTermType = "TI";
                    }
                }
                else if (id == 2) // PI
                {
                    var pipath = Path.Combine(testFolder, "VP", "PI.dat");
                    if (File.Exists(pipath))
                    {
                        bMt = "P-wave P.I. processing already exists.\nDo you want to overwrite it?";
                        bChk = true;
                        bTermType = "PI";
                    }
                }

                if (bChk)
                {
                    // The button labels match the S-wave prompt, so "Yes" again means Overwrite.
                    var vres = CMB.CustomMessageBox.ShowYesNo(bMt, PO.Testi.Notice, "Overwrite", "Resume", MessageBoxImage.Question);
                    if (vres.ToString() == "Yes")
                    {
                        if (bTermType == "TI")
                        {

                            // The same pair as in the S-wave handler; ResetTIVpProc is set and
                            // ResetPIVpProc is cleared.
                            vm.ResetTIVpProc = true;
                            vm.ResetPIVpProc = false;
                            return;


                        }
                        else if (bTermType == "PI")
                        {
                            vm.ResetTIVpProc = false;
                            vm.ResetPIVpProc = true;


                            return;
                        }

                    }
                    else
                    {
                        // Choosing Resume clears both P-wave reset flags; the S-wave flags are
                        // left untouched.
                        vm.ResetTIVpProc = false;
                        vm.ResetPIVpProc = false;
                    }
                }
            }
        }




    }
}
