/*
 * This dialog edits one number, an on/off value and a choice among three scopes from a
 * DialogDoubleValue. It is owned by the main window. The scope list's index goes to the view
 * model, and typing is limited to text that can still become a number.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using Sdmt.Classes;
using Sdmt.Helpers;
using Sdmt.Model;
using Sdmt.ViewModel;

namespace Sdmt
{
    public partial class SetDoubleCheckView : Window
    {
        /// <summary>
        /// Null when the DataContext is not a SetDoubleViewModel.
        /// </summary>
        private SetDoubleViewModel ViewModel
        {
            get { return this.DataContext as SetDoubleViewModel; }
        }

        #region Constructor
        public SetDoubleCheckView()
        {
            this.Owner = Application.Current.MainWindow;
            this.InitializeComponent();
        }
        public SetDoubleCheckView(DialogDoubleValue model)
        {

            this.Owner = Application.Current.MainWindow;
            this.InitializeComponent();
            // A new view model replaces any DataContext, and the model's fields are copied into
            // it.
            this.DataContext = new SetDoubleViewModel();
            SetDoubleViewModel vm = (SetDoubleViewModel)this.DataContext;
            vm.ModelView = model;
            vm.DoubleValue = model.DoubleValue;
            vm.BoolValue = model.BoolValue;
            vm.Title = model.Title;
            vm.Label = model.Label;
            vm.CheckLabel = model.CheckLabel;
            vm.MeasureUnit = model.MeasureUnit;
            vm.ConverterVisibilitySwitchButton = model.ConverterVisibilitySwitchButton;
            vm.LabelVisibility = model.LabelVisibility;
            vm.ListBoxIndexSelected = model.ListBoxItemSel;

            vm.ListVisibility = model.ListVisibility;
            // The scopes in the order the callers read them: this strike, its depth, all strikes.
            SelezionaSismo.Items.Add(string.Format(CultureInfo.CurrentCulture, Properties.Testi.ScopeThisSeism, model.Number));
            SelezionaSismo.Items.Add(string.Format(CultureInfo.CurrentCulture, Properties.Testi.ChangeHDAllSeism, model.Depth));
            SelezionaSismo.Items.Add(Properties.Testi.ScopeAllSeism);
            SelezionaSismo.SelectedIndex = model.ListBoxItemSel;
        }

        #endregion

        #region Methods
        /// <summary>
        /// Stores the index only while an item is selected, so clearing the selection keeps the
        /// previous index.
        /// </summary>
        private void SelezionaSismo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox typeList = (ListBox)sender;
            if (SelezionaSismo.SelectedItem != null)
            {
                ViewModel.ListBoxIndexSelected = SelezionaSismo.SelectedIndex;
            }
        }

        /// <summary>
        /// Builds the text as it would be after inserting the typed characters at the caret, and
        /// rejects the input if that text is not a valid number.
        /// </summary>
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                var textBox = (TextBox)sender;
                int caretIndex = textBox.CaretIndex;
                string fullText = textBox.Text.Insert(caretIndex, e.Text);

                if (!IsValidDouble(fullText))
                {
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                Log.Wl("SetDepthView.TextBox_PreviewTextInput", ex, true);
            }

        }

        /// <summary>
        /// Commas become dots first. A lone "-" or text ending in "." is accepted as an unfinished
        /// number, so "3," becomes "3." and is allowed. Anything else must parse with the invariant
        /// culture.
        /// </summary>
        private bool IsValidDouble(string text)
        {
            text = text.Trim().Replace(",", ".");
            if (text == "-" || text.EndsWith("."))
            {
                return true;
            }

            double result;
            return double.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out result);
        }

        /// <summary>
        /// On leaving a box, its text is trimmed and commas become dots.
        /// </summary>
        private void LostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            var txtBx = (System.Windows.Controls.TextBox)sender;
            txtBx.Text = txtBx.Text.Trim().Replace(",", ".");
        }
        #endregion
    }
}
