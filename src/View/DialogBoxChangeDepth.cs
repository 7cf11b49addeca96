/*
 * Dialog for changing a seismogram's reference depth and its tip type and distance. The
 * constructor loads the seismogram for the grid row and wave type to prefill the depth and tip
 * fields, and labels the two scope checkboxes with the old depth. On OK, Button_Click validates
 * both numbers and packs the new depth and chosen scope into Response. The caller then reads
 * Response, TipType and TipDistance. The tip combo's handler is attached only once the window has
 * loaded.
 */
using Sdmt.BusinessObjects;
using Sdmt.Classes;
using Sdmt.Helpers;
using Sdmt.Properties;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Sdmt.View
{
    /// <summary>
    /// Interaction logic for DialogBoxChangeDepth.xaml
    /// </summary>
    public partial class DialogBoxChangeDepth : Window
    {
        /// <summary>
        /// Parsed new depth from tbDepth, set only when OK succeeds.
        /// </summary>
        private double NewZ;
        private double OldZ;

        private string sResponse;

        #region Properties

        /// <summary>
        /// Built by Button_Click as the depth, the separator |**|, and a scope word: homogeneous,
        /// all or no. For a depth of 12.5 with the all box checked it is 12.5|**|all. It stays null
        /// until OK succeeds.
        /// </summary>
        public string Response => sResponse;

        public string TipType => cmbTip.Text;

        /// <summary>
        /// Parses with the current culture, like the check in Button_Click, so after a successful
        /// OK this does not throw.
        /// </summary>
        public double TipDistance => double.Parse(tbxZtip.Text);

        #endregion Properties

        #region Constructors

        public DialogBoxChangeDepth()
        {
            InitializeComponent();
            this.Owner = Application.Current.MainWindow;
        }

        internal DialogBoxChangeDepth(GridData details, string waveType)
        {
            this.InitializeComponent();

            lblTitolo.Text = string.Format(Testi.ChangeSismoNumDepth, details.Number);

            // When no seismogram is returned, the depth and tip fields keep their XAML defaults.
            var seismic = ReportDataSource.LoadSismogramma(details.Number, waveType, true);

            if (seismic != null)
            {
                tbDepth.Text = seismic.ZRef.ToString();
                // Matching ignores case, and an unknown tip name leaves the combo on its default
                // selection.
                switch (seismic.Tip.Name.ToLower())
                {
                    case "dmt":
                        cmbTip.SelectedIndex = 0;
                        break;

                    case "cone":
                        cmbTip.SelectedIndex = 1;
                        break;

                    case "cpt":
                        cmbTip.SelectedIndex = 2;
                        break;

                    default:
                        break;
                }
                tbxZtip.Text = seismic.Tip.DeltaZ.ToString();
            }

            this.Owner = Application.Current.MainWindow;
            // The old depth comes from the grid row rather than the loaded seismogram. Both
            // checkbox labels format it with the invariant culture, so they show a decimal point.
            OldZ = details.Zref;

            cbDepthHomogeneous.Content = string.Format(CultureInfo.InvariantCulture, Sdmt.Properties.Testi.ChangeDepthHomog, details.Number, OldZ);
            cbDepthAll.Content = string.Format(CultureInfo.InvariantCulture, Sdmt.Properties.Testi.ChangeDepthAllSeism, OldZ);
            this.Loaded += new RoutedEventHandler(DialogBoxChangeDepth_Loaded);
        }

        private void DialogBoxChangeDepth_Loaded(object sender, RoutedEventArgs e)
        {
            // Subscribing here rather than in the constructor keeps the SelectedIndex set from the
            // seismogram from firing the handler. Otherwise the loaded tip distance would be
            // overwritten by the option default.
            cmbTip.SelectionChanged += new SelectionChangedEventHandler(CmbTip_SelectionChanged);
        }

        /// <summary>
        /// Index 0 maps to the DMT distance and 1 to cone. Any other index, including -1 with
        /// nothing selected, maps to CPT.
        /// </summary>
        private void CmbTip_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selZip = cmbTip.SelectedIndex;
            if (selZip == 0)
            {
                tbxZtip.Text = ReportDataSource.CurrentOptions.GeneralOptions.DmtDistance.ToString();
            }
            else if (selZip == 1)
            {
                tbxZtip.Text = ReportDataSource.CurrentOptions.GeneralOptions.ConeDistance.ToString();
            }
            else
            {
                tbxZtip.Text = ReportDataSource.CurrentOptions.GeneralOptions.CptDistance.ToString();
            }
        }

        #endregion Constructors

        #region EventHandlers

        private void tbDepth_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            string value = ((TextBox)sender).Text;
            // A true result marks the input handled, so the typed character is dropped.
            e.Handled = Tools.OnlyNumber(e.Text, value);
        }

        private void tbDepth_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            TextBox tb = ((TextBox)sender);
            // Commas become dots, so the invariant-culture parse in Button_Click reads 3,5 as 3.5.
            tb.Text = tb.Text.Trim().Replace(",", ".");
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            tbDepth.SelectAll();
            tbDepth.Focus();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            double? sNewZ = null;
            if (double.TryParse(tbDepth.Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double parsedZ))
            {
                sNewZ = parsedZ;
            }
            // The tip distance is only checked here, with the current culture, and its value is
            // read later through TipDistance. On any failure the error label shows and the dialog
            // stays open.
            if (sNewZ != null && double.TryParse(tbxZtip.Text, out _))
            {
                lblError.Visibility = Visibility.Hidden;

                NewZ = sNewZ.Value;

                if (cbDepthHomogeneous.IsChecked == true)
                {
                    sResponse = string.Format(CultureInfo.InvariantCulture, "{0}|**|homogeneous", NewZ);
                }
                else if (cbDepthAll.IsChecked == true)
                {
                    sResponse = string.Format(CultureInfo.InvariantCulture, "{0}|**|all", NewZ);
                }
                else
                {
                    sResponse = string.Format(CultureInfo.InvariantCulture, "{0}|**|no", NewZ);
                }

                // Setting DialogResult closes the dialog and makes ShowDialog return true.
                this.DialogResult = true;
            }
            else
            {
                lblError.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Keeps the two scope checkboxes mutually exclusive. Both may be clear, which gives the
        /// scope word no.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox chk = (CheckBox)sender;
            if (chk.Name == "cbDepthHomogeneous")
            {
                cbDepthAll.IsChecked = false;
            }
            else
            {
                cbDepthHomogeneous.IsChecked = false;
            }
        }

        #endregion EventHandlers
    }

    /// <summary>
    /// Plain pair of doubles with no behaviour of its own.
    /// </summary>
    internal class DPoint
    {
        internal double XValue { get; set; }
        internal double YValue { get; set; }
    }
}
