/*
 * Code-behind for a WPF view bound to a DissElabViewModel: it shows a wait cursor until the view
 * has loaded and adds dashed minor log-scale grid lines to the chart. Its handlers turn user edits
 * into view-model state. Edits to the DeltaA, DeltaB and Mh inputs set the matching Custom flag
 * and IsDirty, unless the view model is missing or loading. The text handlers filter typed
 * characters, then rewrite the text with the current culture's decimal separator.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using log4net;
using Sdmt.Helpers;
using Sdmt.ViewModel;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ChartView;
using Telerik.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Text.RegularExpressions;
using System.Globalization;

namespace Sdmt
{
    /// <summary>
    /// Interaction logic for DissElabView.xaml
    /// </summary>
    public partial class DissElabView
    {
        /// <summary>
        /// Every minor grid line reuses this binding, so its visibility follows
        /// DissipationOptions.DrawTimeGrid on the DataContext through BoolToVisibilityConverter.
        /// </summary>
        private static Binding gridVisibilityBind = new Binding("DissipationOptions.DrawTimeGrid") { Converter = new BoolToVisibilityConverter() };

        /// <summary>
        /// Null when the DataContext is unset or of another type.
        /// </summary>
        DissElabViewModel ViewModel => DataContext as DissElabViewModel;

        /// <summary>
        /// serve per il calcolo delle griglie sottogriglie dei log
        /// </summary>
        private static double[] factors = new[] { 1e-3, 1e-2, 1e-1, 1e0, 1e1, 1e2, 1e3 };
        /// <summary>
        /// Dash pattern of 4 units drawn and 2 units skipped, shared by all minor grid lines.
        /// </summary>
        private static DoubleCollection dash = new DoubleCollection { 4, 2 };

        /// <summary>
        /// Inizializza la view legata all'assetto di misura dissipazione
        /// </summary>
        public DissElabView()
        {
            // The wait cursor is cleared in DissElabView_Loaded.
            Mouse.OverrideCursor = Cursors.Wait;
            InitializeComponent();
            // Must follow InitializeComponent because it reads DissChart.
            LogMinorGrid();
            Loaded += DissElabView_Loaded;
        }

        private void DissElabView_Loaded(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = null;
            // Runs on every Loaded event, not only the first.
            MainViewModel.LicenseVerify();
        }

        private void MaskedInput_ValueChanged(object sender, RadRoutedEventArgs e)
        {
            // Changes raised while the view model is loading set neither a Custom flag nor
            // IsDirty.
            if (ViewModel == null || ViewModel.IsLoading)
                return;
            // The control's name picks the flag; any other input only sets IsDirty.
            switch (((RadMaskedNumericInput)e.Source).Name)
            {
                case "DeltaA":
                    ViewModel.CustomDeltaA = true;
                    break;
                case "DeltaB":
                    ViewModel.CustomDeltaB = true;
                    break;
                case "Mh":
                    ViewModel.CustomMh = true;
                    break;
                default:
                    break;
            }
            ViewModel.IsDirty = true;
        }

        private void LogMinorGrid()
        {
            for (var i = 0; i < factors.Length; i++)
            {
                // Multipliers 2 to 9 across each decade in factors: a factor of 1 gives lines at 2
                // through 9. Seven decades give 56 annotations, from 0.002 to 9000.
                for (var j = 2; j <= 9; j++)
                {

                    var gl = new CartesianGridLineAnnotation
                    {
                        Axis = DissChart.HorizontalAxis,
                        Value = j * factors[i],
                        Stroke = Brushes.LightGray,
                        DashArray = dash,
                    };
                    gl.SetBinding(VisibilityProperty, gridVisibilityBind);
                    DissChart.Annotations.Add(gl);
                }
            }
        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {

            var box = (TextBox)sender;

            var text = box.Text;
            // Commas become dots before Tools.OnlyNumber sees the current text and the new input.
            // A true result stops the typed text from reaching the box.
            text = text.Trim().Replace(",", ".");
            e.Handled = Tools.OnlyNumber(e.Text, text);

            // Boxes tagged "press" also reject dot and comma, so no decimal separator can be typed
            // into them.
            if (box.Tag != null && box.Tag.Equals("press"))
            {
                //ho inserito un carattere non valido
                if (e.Text == "." || e.Text == ",")
                {
                    e.Handled = true;
                }
            }



            if (ViewModel == null || ViewModel.IsLoading)
                return;
            switch (box.Name)
            {
                case "DeltaA":
                    ViewModel.CustomDeltaA = true;
                    break;
                case "DeltaB":
                    ViewModel.CustomDeltaB = true;
                    break;
                case "Mh":
                    break;
            }
            ViewModel.IsDirty = true;
        }

        private void TextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
        }

        private void Mh_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            string res = textBox.Text.Trim().Replace(",", ".");
            string[] numbers = res.Split('.');

            // A trailing separator, as in "12," giving parts "12" and "", leaves the text
            // untouched so the user can go on typing decimals.
            if (numbers.Length > 1)
            {
                if (numbers[1] == "")
                    return;
            }

            if (string.IsNullOrEmpty(res))
                return;

            // Accepts digits with at most one dot and fraction: "3.5" matches, "3.5.1" and "3." do
            // not.
            Regex check = new Regex(@"^[0-9]+(\.[0-9]+)?$");


            string ss = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

            int caret = textBox.CaretIndex;
            if (!check.IsMatch(res))
            {
                // Characters other than digits and dots are stripped, e.g. "1a2.5" becomes "12.5".
                // The caret is clamped to the new length, and IsDirty is not set on this path.
                string filteredString = Regex.Replace(res, @"[^0-9.]", "");
                textBox.Text = filteredString.Replace(".", ss);
                textBox.CaretIndex = Math.Min(caret, textBox.Text.Length);
                return;
            }
            // Valid text is written back with the culture's separator, so "3.5" shows as "3,5"
            // where the separator is a comma.
            textBox.Text = res.Replace(".", ss);
            textBox.CaretIndex = Math.Min(caret, textBox.Text.Length);
            ViewModel.IsDirty = true;
        }



        private void RadToggleSwitchButton_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.IsDirty = true;

            // Each click flips Excluded on the dissipation options.
            ViewModel.Dissipazione.DissOptions.Excluded = !ViewModel.Dissipazione.DissOptions.Excluded;
        }

        private void txtID_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            // Same normalisation and rules as Mh_TextChanged.
            string res = textBox.Text.Trim().Replace(",", ".");
            string[] numbers = res.Split('.');

            if (numbers.Length > 1)
            {
                if (numbers[1] == "")
                    return;
            }

            if (string.IsNullOrEmpty(res))
                return;

            Regex check = new Regex(@"^[0-9]+(\.[0-9]+)?$");

            string ss = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

            int caret = textBox.CaretIndex;
            if (!check.IsMatch(res))
            {
                string filteredString = Regex.Replace(res, @"[^0-9.]", "");
                textBox.Text = filteredString.Replace(".", ss);
                textBox.CaretIndex = Math.Min(caret, textBox.Text.Length);
                return;
            }
            textBox.Text = res.Replace(".", ss);
            textBox.CaretIndex = Math.Min(caret, textBox.Text.Length);
            ViewModel.IsDirty = true;
        }

    }
}
