/*
 * A modal dialog asks for a new hammer distance for one GridData row and opens over the main
 * window. Typed input is filtered by Tools.OnlyNumber, and commas become dots when the box loses
 * focus, so the OK handler can parse with invariant culture. On OK, a value that differs from the
 * old one is packed with a scope keyword into Response, and the dialog closes with DialogResult
 * true. The two checkboxes act as mutually exclusive options that pick that scope.
 */
using Sdmt.Classes;
using Sdmt.Helpers;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Sdmt.View
{
    /// <summary>
    /// Logica di interazione per DialogBoxChangeHammerDistance.xaml
    /// </summary>
    public partial class DialogBoxChangeHammerDistance : Window
    {
        /// <summary>
        /// OldHD is set only by the GridData constructor; with the parameterless constructor it
        /// stays 0.
        /// </summary>
        private double NewHD, OldHD;
        private string sResponse;

        public string Response
        {
            get { return sResponse; }
        }

        public DialogBoxChangeHammerDistance()
        {
            InitializeComponent();
        }

        internal DialogBoxChangeHammerDistance(GridData details)
        {
            InitializeComponent();

            lblTitolo.Content = string.Format(Properties.Testi.ChangeHammerDistanceLabel, details.Number);
            Owner = Application.Current.MainWindow;
            
            OldHD = details.HammerDist;

            cbHammerDistanceHomogeneous.Content = string.Format(CultureInfo.InvariantCulture, Properties.Testi.ChangeHDHomog, details.Number, details.Zref);
            cbHammerDistanceAll.Content = string.Format(CultureInfo.InvariantCulture, Properties.Testi.ChangeHDAllSeism, details.Zref);
        }

        #region handler
        private void tbHammerDistance_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            string s = ((TextBox)sender).Text;
            // Setting Handled to true blocks the typed character; Tools.OnlyNumber gets both the
            // new text and the current box content.
            e.Handled = Tools.OnlyNumber(e.Text, s);
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            double parsed;
            // Parsing is invariant, so "1,200.5" reads as 1200.5 through AllowThousands, while an
            // unparsable entry gives null and shows the error label.
            double? val = double.TryParse(tbHammerDistance.Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out parsed) ? parsed : (double?)null;

            if (val != null)
            {
                lblError.Visibility = Visibility.Hidden;
                // An unchanged value leaves the dialog open with no response set and no error
                // shown.
                if (val.Value != OldHD)
                {
                    NewHD = val.Value;
                    // valore per sapere cosa fare
                    if (cbHammerDistanceHomogeneous.IsChecked == true)
                        sResponse = NewHD.ToString(CultureInfo.InvariantCulture) + "|**|" + "homogeneous";
                    else if (cbHammerDistanceAll.IsChecked == true)
                        sResponse = NewHD.ToString(CultureInfo.InvariantCulture) + "|**|" + "all";
                    else
                        sResponse = NewHD.ToString(CultureInfo.InvariantCulture) + "|**|" + "no";

                    // Setting DialogResult closes the modal window, and ShowDialog then returns
                    // true.
                    DialogResult = true;

                    return;
                }
            }
            else
                lblError.Visibility = Visibility.Visible;
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            tbHammerDistance.SelectAll();
            tbHammerDistance.Focus();
        }

        private void tbHammerDistance_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var t = sender as TextBox;
            if (t != null)
                t.Text = t.Text.Replace(",", ".");
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Clicking either box clears the other one, so at most one scope stays checked.
            if (((CheckBox)sender).Name == "cbHammerDistanceHomogeneous")
                cbHammerDistanceAll.IsChecked = false;
            else
                cbHammerDistanceHomogeneous.IsChecked = false;
        }
        #endregion
    }
}
