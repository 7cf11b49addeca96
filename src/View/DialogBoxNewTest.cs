/*
 * Dialog asking for a test name, owned by the main window, which selects and focuses the name box
 * once its content has rendered.
 */
using System;
using System.Windows;
using System.Windows.Controls;


namespace Sdmt.View
{
    /// <summary>
    /// Interaction logic for DialogBoxNewTest.xaml
    /// </summary>
    public partial class DialogBoxNewTest : Window
    {
        public DialogBoxNewTest()
        {
            InitializeComponent();
            this.Owner = Application.Current.MainWindow;
        }

        /// <summary>
        /// Waiting for ContentRendered lets focus and selection land on a box that is already
        /// shown.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            tbTestName.SelectAll();
            tbTestName.Focus();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var newTestName = tbTestName.Text;

            var currentTest = BusinessObjects.ReportDataSource.CurrentTest;
        }
    }
}
