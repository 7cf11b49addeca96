/*
 * Code-behind for the options dialog: it fills the view model from a copy of the caller's options,
 * keeps the default-graph combo, the four formula combos, the title-line switches and the decimal
 * separator in step with user choices, and saves some of them right away. The main constructor
 * gives the view model its options, sets the display strings and runs the formula-combo logic
 * once. Only then does the Loaded handler restore the stored graph choice and attach the combo
 * handler that writes later choices back. Decimal text boxes share the prec field, which the
 * preview-input handler fills before the text-changed handler may need it. Closing the window
 * always broadcasts a title refresh message.
 */
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Win32;
using Sdmt.Classes;
using Sdmt.Helpers;
using Sdmt.Model;
using Sdmt.Model.Chart;
using Sdmt.View;
using Sdmt.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace Sdmt
{
    /// <summary>
    /// Interaction logic for OptionView.xaml
    /// </summary>
    public partial class OptionView : Window
    {
        /// <summary>
        /// Yields null when DataContext is unset or is not an OptionViewModel; the constructor
        /// reads it right after InitializeComponent.
        /// </summary>
        OptionViewModel ViewModel
        {
            get
            {
                return DataContext as OptionViewModel;
            }

        }
        /// <summary>
        /// Options supplied by the caller; the view model receives the result of Options.Copy()
        /// rather than this reference.
        /// </summary>
        public ApplicationOptions Options
        {
            get;
            set;
        }

        /// <summary>
        /// Tab selector passed to the view model as SelectIndexTab; a null value is replaced by
        /// "0".
        /// </summary>
        public string IndexTab
        {
            get;
            set;
        }

        /// <summary>
        /// Sets neither Options, IndexTab nor the view model's options, so only the debug button
        /// state and the Loaded and Closed handlers are prepared.
        /// </summary>
        public OptionView()
        {
            Owner = Application.Current.MainWindow;
            InitializeComponent();
            // Must follow InitializeComponent, because DebugFile uses ButtonDebug, which exists
            // only after the XAML is loaded.
            DebugFile();

            Loaded += OptionView_Loaded;

            this.Closed += OptionView_Closed;

        }

        /// <summary>
        /// Sends true with the token "RefreshTitle" through the MVVM Light default messenger,
        /// reaching whatever recipients registered for that token.
        /// </summary>
        private void OptionView_Closed(object sender, EventArgs e)
        {
            //aggiorno il titolo se è stato cambiato il Serial Number
            Messenger.Default.Send<bool>(true, "RefreshTitle");
        }

        public OptionView(ApplicationOptions options, string indexTab = null)
        {
            // Any exception here is logged and swallowed, so the window may open with only part of
            // this setup done.
            try
            { 
                

                Options = options;
                Owner = Application.Current.MainWindow;
                InitializeComponent();

                IndexTab = indexTab;
                Loaded += OptionView_Loaded;
                this.Closed += OptionView_Closed;

                DataChart chart = new DataChart();
                // The view model's title line count is pushed to the static MainViewModel value;
                // the switch is on only for 2, so 1 or any other value leaves it off.
                int value = ViewModel.GraphTitleLineNumber;
                MainViewModel.GraphTitleLineNumber = value;
                TitleLineSwitch.IsChecked = value == 2 ? true : false;

                // A null stored report title count is treated as 1, which leaves the report switch
                // off.
                value = chart.Data.ChartReportTitleNumber.HasValue ? chart.Data.ChartReportTitleNumber.Value : 1;
                ReportTitleLineSwitch.IsChecked = value == 2 ? true : false;
                DebugFile();

                OptionViewModel ovm = (OptionViewModel)DataContext;

                if (IndexTab != null)
                {
                    ovm.SelectIndexTab = IndexTab;
                }
                else
                {
                    ovm.SelectIndexTab = "0";
                }

                // The dialog edits the copy, not Options itself; a null copy falls back to fresh
                // default options.
                ovm.ApplicationOptions = Options.Copy();

                if (ovm.ApplicationOptions == null)
                    ovm.ApplicationOptions = new ApplicationOptions();

                // Numbers are turned into text with the current culture, so under a comma culture
                // a value of 14.5 shows as "14,5".
                ovm.DisplayBladeThickness = ovm.ApplicationOptions.DmtOptions.ThrustData.BladeThickness.ToString(CultureInfo.CurrentCulture);
                ovm.DisplayBladeWidth = ovm.ApplicationOptions.DmtOptions.ThrustData.BladeWidth.ToString(CultureInfo.CurrentCulture);
                ovm.DisplayDeltaToPhi = ovm.ApplicationOptions.DmtOptions.ThrustData.DeltaToPhi.ToString(CultureInfo.CurrentCulture);
                ovm.DisplayDiamFrictionReducer = ovm.ApplicationOptions.DmtOptions.ThrustData.DiamFrictionReducer.ToString(CultureInfo.CurrentCulture);
                ovm.DisplayRodDiameter = ovm.ApplicationOptions.DmtOptions.ThrustData.RodDiameter.ToString(CultureInfo.CurrentCulture);
                ovm.DisplayRodWeight = ovm.ApplicationOptions.DmtOptions.ThrustData.RodWeight.ToString(CultureInfo.CurrentCulture);

                ovm.InitSelectedLanguage();

                // Runs the same logic as a user choice for each formula combo, so preset m, n, k
                // values and the enabled state of their boxes match the selection when the dialog
                // opens.
                InitDmtFormulaParameters(K0Combo);
                InitDmtFormulaParameters(RmCombo);
                InitDmtFormulaParameters(SuCombo);
                InitDmtFormulaParameters(OCRCombo);

                var bb = ovm.ApplicationOptions.DmtOptions.ThrustData.BladeThickness;
                // Called once after all fields above are set, so the view model sees the whole
                // initial state.
                ovm.OptionsChanged();
            }
            catch (Exception ex)
            {
                Log.Wl("OptionView.OptionView()", ex);
            }

        }

        private void OptionView_Loaded(object sender, RoutedEventArgs e)
        {
           
            JsonDefaultGraphs jsonDefaultGraphs = new JsonDefaultGraphs();

            // A null stored graph leaves the combo and the buttons as they are.
            string selectedGraph = jsonDefaultGraphs.GetSelectedGraph();
           
            if (selectedGraph != null)
            {
                // IndexOf gives -1 when the stored name is not among the items, which clears the
                // selection.
                int indx = ComboDefaultGraphs.Items.IndexOf(selectedGraph);
                ComboDefaultGraphs.SelectedIndex = indx;
                // The "Default" configuration can't be removed or restyled, so both buttons are
                // disabled and the label greyed.
                if (selectedGraph != "Default")
                {
                    btnRemoveConfiguration.IsEnabled = true;
                    btnPlotStyle.IsEnabled = true;
                    tbButtonPlot.Foreground = System.Windows.Media.Brushes.Black;
                }
                else
                {
                    btnRemoveConfiguration.IsEnabled = false;
                    btnPlotStyle.IsEnabled = false;
                    tbButtonPlot.Foreground = System.Windows.Media.Brushes.LightGray;
                }

            }
            
            // The handler is attached after the stored selection is set above, so that
            // programmatic selection is not saved again or copied into ComboBoxConfigurationName.
            ComboDefaultGraphs.SelectionChanged += (object s, SelectionChangedEventArgs ev) =>
            {
                try
                {

                    JsonDefaultGraphs jsonGraph = new JsonDefaultGraphs();

                    ComboBox cb = s as ComboBox;
                    // A cleared selection is treated as "Default" before it is saved.
                    if (cb.SelectedValue == null)
                    {
                        cb.SelectedValue = "Default";
                    }

                    string newSelectedGraph = cb.SelectedValue.ToString();

                    // Saves the choice through JsonDefaultGraphs first, then copies the name to
                    // the view model.
                    jsonGraph.SetSelectedGraph(newSelectedGraph);

                    ViewModel.ComboBoxConfigurationName = newSelectedGraph;


                    if (newSelectedGraph != "Default")
                    {
                        btnRemoveConfiguration.IsEnabled = true;
                        btnPlotStyle.IsEnabled = true;
                        tbButtonPlot.Foreground = System.Windows.Media.Brushes.Black;
                    }
                    else
                    {
                        btnRemoveConfiguration.IsEnabled = false;
                        btnPlotStyle.IsEnabled = false;
                        tbButtonPlot.Foreground = System.Windows.Media.Brushes.LightGray;
                    }
                }

                catch (Exception ex)
                {
                    Log.Wl("OptionView.ComboDefaultGraphs.SelectionChanged()", ex);
                }
            };
        }

        private void btnRemoveConfiguration_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // SelectedValue is turned into the configuration name passed to both removal calls
                // below.
                var elem = ComboDefaultGraphs.SelectedValue.ToString();
                if (elem != null)
                {

                    string message = "Are you sure?";

                    // Removal happens only when the confirmation dialog returns true; No or
                    // closing leaves everything unchanged.
                    MessageBoxCustom mb = new MessageBoxCustom(GetWindow(this), message, MessageBoxButton.YesNo, MessageBoxImage.Asterisk);
                    bool? resultBox = mb.ShowDialog();
                    if (resultBox == true)
                    {
                        // The configuration is removed from CustomTabDefault and then from the
                        // JSON store.
                        CustomTabDefault.RemoveConfiguration(elem);

                        JsonDefaultGraphs jsonGraph = new JsonDefaultGraphs();
                        jsonGraph.Remove(elem);

                        // The combo's list is rebuilt from the store so the removed name
                        // disappears from the choices.
                        JsonDefaultGraphs jsonDefaultGraphs = new JsonDefaultGraphs();
                        ((OptionViewModel)DataContext).GraphsDefault = new ObservableCollection<string>(jsonDefaultGraphs.GetGraphs());



                    }
                }
            }
            catch (Exception ex)
            {

                Log.Wl("OptionView.btnRemoveConfiguration_Click()", ex);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window and returns true to the ShowDialog caller.
            DialogResult = true;
        }

        /// <summary>
        /// occorre fare un cast di sender a (ComboBox)e.Source altrimenti
        /// se faccio sender as ComboBox non mi fa il binding con ApplicationOptions.Language
        /// perchè genera un'altra istanza
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Language_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = (ComboBox)e.Source;

            // IsActive is false while the window is still opening, so selection changes during
            // setup don't overwrite the stored decimal separator.
            if (IsActive && cb.SelectedValue != null)
            {
                if (DecimalSeparatorCombo != null)
                {

                    // The selected item's Tag is read as a culture name, and that culture's
                    // decimal separator, for example "," for a comma culture, replaces the
                    // options' separator.
                    CultureInfo culture = new CultureInfo((string)((ComboBoxItem)cb.SelectedValue).Tag);
                    string decimalSeparator = culture.NumberFormat.NumberDecimalSeparator;
                    OptionViewModel ovm = (OptionViewModel)DataContext;
                    ovm.ApplicationOptions.GeneralOptions.DecimalSeparator = decimalSeparator;

                    // FindIndex gives -1 when no separator option has a matching Tag, which leaves
                    // the separator combo with no selection.
                    int indxDescSep = ovm.DecimalSeparatorOptions.FindIndex(x => (string)x.Tag == decimalSeparator);
                    DecimalSeparatorCombo.SelectedIndex = indxDescSep;
                }
            }
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Every formula combo goes through one routine, which picks the table by the combo's
            // Name.
            ComboBox cb = (ComboBox)e.Source;
            InitDmtFormulaParameters(cb);
        }

        /// <summary>
        /// SelectedValue is used as an index into the preset table matching the combo; names other
        /// than the four listed do nothing, and a null selection does nothing.
        /// </summary>
        private void InitDmtFormulaParameters(ComboBox combo)
        {
            DmtFormulaParameter dmtParams = null;

            if (combo.SelectedValue != null)
            {
                var indx = (int)combo.SelectedValue;

                OptionViewModel ovm = (OptionViewModel)DataContext;
                switch (combo.Name)
                {
                    case "K0Combo":

                        dmtParams = Constants.K0_Values[indx];
                        // Every entry except the last copies its m, n, k; with a four-entry table,
                        // indexes 0 to 2 copy values while index 3 keeps the current ones and only
                        // changes which boxes are editable.
                        if (indx < Constants.K0_Values.Length - 1)
                        {
                            ovm.ApplicationOptions.DmtOptions.K0.m = dmtParams.m;
                            ovm.ApplicationOptions.DmtOptions.K0.n = dmtParams.n;
                            ovm.ApplicationOptions.DmtOptions.K0.k = dmtParams.k;


                        }
                        // The null check skips the enabling step while the parameter boxes are not
                        // yet created.
                        if (K0_m != null)
                        {
                            K0_m.IsEnabled = Constants.K0_Values[indx].mEditable;
                            K0_n.IsEnabled = Constants.K0_Values[indx].nEditable;
                            K0_k.IsEnabled = Constants.K0_Values[indx].kEditable;
                        }


                        // Each branch reports the change to the view model after updating the
                        // values.
                        ovm.OptionsChanged();

                        break;
                    case "RmCombo":
                        dmtParams = Constants.Rm_Values[indx];

                        if (indx < Constants.Rm_Values.Length - 1)
                        {
                            ovm.ApplicationOptions.DmtOptions.Rm.m = dmtParams.m;
                            ovm.ApplicationOptions.DmtOptions.Rm.n = dmtParams.n;
                            ovm.ApplicationOptions.DmtOptions.Rm.k = dmtParams.k;
                        }
                        if (Rm_m != null)
                        {
                            Rm_m.IsEnabled = Constants.Rm_Values[indx].mEditable;
                            Rm_n.IsEnabled = Constants.Rm_Values[indx].nEditable;
                            Rm_k.IsEnabled = Constants.Rm_Values[indx].kEditable;
                        }

                        ovm.OptionsChanged();
                        break;
                    case "SuCombo":

                        dmtParams = Constants.Su_Values[indx];
                        if (indx < Constants.Su_Values.Length - 1)
                        {
                            ovm.ApplicationOptions.DmtOptions.Su.m = dmtParams.m;
                            ovm.ApplicationOptions.DmtOptions.Su.n = dmtParams.n;
                            ovm.ApplicationOptions.DmtOptions.Su.k = dmtParams.k;


                        }
                        if (Su_m != null)
                        {
                            Su_m.IsEnabled = Constants.Su_Values[indx].mEditable;
                            Su_n.IsEnabled = Constants.Su_Values[indx].nEditable;
                            Su_k.IsEnabled = Constants.Su_Values[indx].kEditable;
                        }


                        ovm.OptionsChanged();

                        break;
                    case "OCRCombo":
                        dmtParams = Constants.OCR_Values[indx];

                        if (indx < Constants.OCR_Values.Length - 1)
                        {
                            ovm.ApplicationOptions.DmtOptions.OCR.m = dmtParams.m;
                            ovm.ApplicationOptions.DmtOptions.OCR.n = dmtParams.n;
                            ovm.ApplicationOptions.DmtOptions.OCR.k = dmtParams.k;
                        }
                        if (OCR_m != null)
                        {
                            OCR_m.IsEnabled = Constants.OCR_Values[indx].mEditable;
                            OCR_n.IsEnabled = Constants.OCR_Values[indx].nEditable;
                            OCR_k.IsEnabled = Constants.OCR_Values[indx].kEditable;
                        }

                        ovm.OptionsChanged();
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Enables the export button only when DiagnosticLog.txt exists in the Sdmt folder under
        /// the user's roaming application data; it is checked only when the window is constructed.
        /// </summary>
        private void DebugFile()
        {
            string appDataDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string appDir = System.IO.Path.Combine(appDataDir, "Sdmt");

            string filePath = System.IO.Path.Combine(appDir, "DiagnosticLog.txt");

            if (File.Exists(filePath))
            {
                ButtonDebug.IsEnabled = true;
            }
            else
            {
                ButtonDebug.IsEnabled = false;
            }
        }

        private void ButtonDebug_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SaveFileDialog SaveFileDialog = new SaveFileDialog
                {
                    FileName = "DiagnosticLog.zip",
                    Filter = "Zip archive (*.zip)|*.zip"
                };

                // Cancelling the save dialog ends the export with nothing written.
                if (SaveFileDialog.ShowDialog() != true)
                {
                    return;
                }
                string appDataDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                string appDir = System.IO.Path.Combine(appDataDir, "Sdmt");

                string sourceFilePath = System.IO.Path.Combine(appDir, "DiagnosticLog.txt");

                // If the log has disappeared since the button was enabled, the export stops
                // without creating the zip.
                if (!File.Exists(sourceFilePath))
                {
                    return;
                }

                // FileMode.Create replaces any existing file at the chosen path.
                using (var destinationStream = new FileStream(SaveFileDialog.FileName, FileMode.Create))
                {
                    // The nested using blocks close the entry, then the archive, then the file
                    // stream, so the archive is finished before its file is closed.
                    using (ZipArchive archive = new ZipArchive(destinationStream, ZipArchiveMode.Create))
                    {
                        using (var entryDestinationStream = archive.CreateEntry("DiagnosticLog.txt", CompressionLevel.Optimal).Open())
                        {
                            using (var sourceStream = new FileStream(sourceFilePath, FileMode.Open, FileAccess.Read))
                            {
                                sourceStream.CopyTo(entryDestinationStream);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Export failures are logged rather than shown, and the dialog stays open.
                Log.Wl("OptionView.ButtonDebug_Click", ex, true);
            }


        }

        /// <summary>
        /// rende visibile i files di debug
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DebugModeSwitch_Checked(object sender, RoutedEventArgs e)
        {

            // An indeterminate (null) switch state is treated as off for verbose logging.
            if (DebugModeSwitch.IsChecked != null)
            {
                MainViewModel.VerboseLog = (bool)DebugModeSwitch.IsChecked;
            }
            else
            {
                MainViewModel.VerboseLog = false;
            }




        }

        private void ColoredPointSwitch_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// The switch maps to 2 title lines when checked and 1 otherwise, stored in the view model
        /// and in the static MainViewModel value.
        /// </summary>
        private void TitleLineSwitch_Click(object sender, RoutedEventArgs e)
        {
            var radToggleSw = (RadToggleSwitchButton)sender;
            bool? checke = radToggleSw.IsChecked;
            ViewModel.GraphTitleLineNumber = checke == true ? 2 : 1;
            MainViewModel.GraphTitleLineNumber = ViewModel.GraphTitleLineNumber;
        }

        private void ReportTitleLineSwitch_Click(object sender, RoutedEventArgs e)
        {
            var radToggleSw = (RadToggleSwitchButton)sender;
            bool? ischecked = radToggleSw.IsChecked;

            // The report title count is written through DataChart and saved on every click, not
            // when the dialog is confirmed.
            DataChart chart = new DataChart();

            chart.Data.ChartReportTitleNumber = ischecked == true ? 2 : 1;

            // The saved count is also copied to the static MainViewModel value.
            MainViewModel.ReporTitleLineNumber = (int)chart.Data.ChartReportTitleNumber;


            chart.SaveData(chart.Data, true);
        }

        private void MarkerButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens the markers window modally, owned by and centred on the main window.
            new ReportMarkers()
            {

                Owner = Application.Current.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,

            }.ShowDialog();
        }

        /// <summary>
        /// Normalises decimal input: commas become dots, the text must be digits with at most one
        /// dot (no sign), and valid text is shown with the current culture's separator.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = sender as TextBox;

            string decimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"^\d*(\.?)\d*$");

            // Example under a comma culture: "1,2" becomes "1.2", matches, and is shown as "1,2";
            // "1.2.3" fails and is reverted.
            string nv = textBox.Text.Replace(",", ".");

            if (!regex.IsMatch(nv))
            {
                // Invalid text reverts to the text saved in prec before the last keystroke, or to
                // empty if nothing was saved.
                nv = prec ?? string.Empty;
            }

            textBox.Text = nv.Replace(".", decimalSeparator);

        }


        /// <summary>
        /// Text of the most recent box as it was before the last typed input; shared by all boxes
        /// using these handlers.
        /// </summary>
        string prec;


        private void TextBox_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            // Captures the text before the typed character is applied, giving TextChanged a value
            // to revert to.
            prec = textBox.Text;

        }

        private void OnPlotStyle(object sender, RoutedEventArgs e)
        {
            // The plot style window is opened with this dialog as its owner.
            ViewModel.WindowsPlotStyle(GetWindow(this));
        }

        private void TextBoxAll_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            try
            {
                string text = ((TextBox)sender).Text;
                // When Tools.OnlyNumber returns true the event is marked handled, so the typed
                // character is not inserted.
                e.Handled = Tools.OnlyNumber(e.Text, text);
            }
            catch (Exception ex)
            {
                Log.Wl("OptionView.TextBoxAll_PreviewTextInput", ex, true);
            }
        }
    }
}
