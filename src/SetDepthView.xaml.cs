/*
 * This dialog edits a depth, probe tip, Z tip offset and an apply-to-all flag from a
 * DialogChangeDepth. It is owned by the main window and restricts and normalises the numbers typed
 * into its text boxes.
 */
using System.Windows;
using System.Windows.Input;
using Sdmt.Classes;
using Sdmt.Helpers;
using Sdmt.Model;
using Sdmt.ViewModel;

namespace Sdmt
{
    public partial class SetDepthView : Window
    {
        public SetDepthView()
        {
            this.Owner = Application.Current.MainWindow;
            this.InitializeComponent();
        }
        /// <summary>
        /// Copies the model into the view model taken from the DataContext and keeps the model on
        /// it as ModelView.
        /// </summary>
        public SetDepthView(DialogChangeDepth model)
        {

            this.Owner = Application.Current.MainWindow;
            this.InitializeComponent();
            SetDepthViewModel vm = (SetDepthViewModel)this.DataContext;
            vm.ModelView = model;
            vm.Depth = model.Depth;
            vm.ProbeType = model.Tip;
            vm.ZTipOffset = model.ZtipOffset;
            vm.IsChecked = model.AllSeism;

        }

        /// <summary>
        /// Tools.OnlyNumber's result becomes Handled, so a true result drops the typed text. Errors
        /// are logged.
        /// </summary>
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
            var txtval = ((System.Windows.Controls.TextBox)sender).Text;
            e.Handled = Tools.OnlyNumber(e.Text, txtval);
            }
           catch (System.Exception ex)
            {
                Log.Wl("SetDepthView.TextBox_PreviewTextInput", ex, true);
            }
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// On leaving a box, its text is trimmed and commas become dots.
        /// </summary>
        private void LostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            var txtBx = (System.Windows.Controls.TextBox)sender;
            txtBx.Text = txtBx.Text.Trim().Replace(",", ".");
        }
    }
}
