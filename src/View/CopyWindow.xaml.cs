/*
 * Runs a modal dialog that proposes and validates the name for a copied test. The constructor
 * pre-fills the text box with "Copy of " plus the given name, cut to 25 characters. OK checks the
 * entered name in a fixed order and shows the first failure in lblName. If every check passes, OK
 * stores the name in NewName and closes with DialogResult true. Cancel closes with false.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Sdmt.BusinessObjects;
using Sdmt.Model;

namespace Sdmt.View
{
    public partial class CopyWindow : Window
    {
        private Window Window;
        private string FolderName;
        private string TestName;
        /// <summary>
        /// Any of these characters in the name makes OnOk reject it.
        /// </summary>
        private readonly char[] InvalidChars = Path.GetInvalidFileNameChars();

        public string NewName { get; set; }

        public CopyWindow()
		: base()
        {
            this.InitializeComponent();
        }

        public CopyWindow(Window window, string name, string folderName)
            : this()
        {
            this.Owner = window;
            this.TestName = name;
            this.FolderName = folderName;

            this.NewName = "Copy of " + this.TestName;
            // For example, a 20-character name gives 28 characters, which are cut to the first 25.
            if (this.NewName.Length > 25)
            {
                this.NewName = this.NewName.Substring(0, 25);
            }

            this.tbxTestName.Text = this.NewName;
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                // An empty box leaves the dialog open and shows no message.
                if (string.IsNullOrEmpty(this.tbxTestName.Text)) return;

                var testName = this.tbxTestName.Text;

                // Uses an exact, case-sensitive comparison, so "Test" and "test" count as
                // different names.
                var test = ReportDataSource.GetTests().FirstOrDefault(x => x.Name == testName);
                if (test != null)
                {
                    this.lblName.Content = "Test name already exists";
                    this.lblName.Visibility = Visibility.Visible;
                    return;
                }

                if (testName.Length > 25)
                {
                    this.lblName.Content = "Test name too long. Max 25 characters.";
                    this.lblName.Visibility = Visibility.Visible;
                    return;
                }

                if (testName.IndexOfAny(this.InvalidChars) != -1)
                {
                    this.lblName.Content = "Test name contains invalid characters";
                    this.lblName.Visibility = Visibility.Visible;
                    return;
                }

                this.lblName.Visibility = Visibility.Hidden;
                this.NewName = testName;

                this.DialogResult = true;
                this.Close();
            }
            catch
            {
                // Any exception from the checks, including from fetching the tests, keeps the
                // dialog open with a generic message.
                this.lblName.Content = "Error";
                this.lblName.Visibility = Visibility.Visible;
            }
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
