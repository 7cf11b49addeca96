using Sdmt.Model;
using Sdmt.ViewModel;
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Sdmt
{
    /// <summary>
    /// Logica di interazione per SetThrustParametersView.xaml
    /// </summary>
    public partial class SetThrustParametersView : Window
    {
        private SetThrustParametersViewModel ViewModel => DataContext as SetThrustParametersViewModel;

        public ThrustData ThrustData => ViewModel.ThrustData;

        public SetThrustParametersView()
        {
            Owner = Application.Current.MainWindow;
            InitializeComponent();
        }

        public SetThrustParametersView(ThrustData thrustData)
        {
            Owner = Application.Current.MainWindow;
            InitializeComponent();

            // A null argument is replaced by a new ThrustData, so the dialog always has an object
            // to edit.
            if (thrustData == null)
            {
                thrustData = new ThrustData();
            }

            // ThrustSource keeps the caller's object while editing goes to ThrustData, a shallow
            // copy, so the source is not written through this binding.
            ViewModel.ThrustSource = thrustData;
            ViewModel.ThrustData = thrustData.ShallowCopy();
            // The display strings use the current culture, so on a comma-decimal culture a value
            // of 2.5 shows as "2,5"; TextChanged accepts both separators.
            ViewModel.DisplayBladeThickness = thrustData.BladeThickness.ToString(CultureInfo.CurrentCulture);
            ViewModel.DisplayBladeWidth = thrustData.BladeWidth.ToString(CultureInfo.CurrentCulture);
            ViewModel.DisplayDeltaToPhi = thrustData.DeltaToPhi.ToString(CultureInfo.CurrentCulture);
            ViewModel.DisplayDiamFrictionReducer = thrustData.DiamFrictionReducer.ToString(CultureInfo.CurrentCulture);
            ViewModel.DisplayRodDiameter = thrustData.RodDiameter.ToString(CultureInfo.CurrentCulture);
            ViewModel.DisplayRodWeight = thrustData.RodWeight.ToString(CultureInfo.CurrentCulture);

        }


        // Testo della TextBox prima dell'ultimo inserimento di carattere ----------------------------------------------------------
        private string prec;

        /// <summary>
        /// Metodo richiamato per catturare e memorizzare la stringa della TextBox precedente prima di ogni inserimento di carattere
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox aTextBox = sender as TextBox;

            // Aggiorno sempre il puntatore al valore precedente della casella di testo.
            // Se il carattere che devo aggiungere è valido la textchanged successiva non cambierà
            // il valore attuale, se invece non è valido la textchanged riporterà la stringa precedente
            prec = aTextBox.Text;
        }


        /// <summary>
        /// Con il focus perso sulla TextBox si andrà a "sistemare" la stringa:
        /// si tolgono gli spazi iniziali e finali e le virgole vengono sostituite con punti
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            TextBox aTextBox = (TextBox)sender;
            // Normalizes to a dot on focus loss; setting Text raises TextChanged, which converts
            // it back to the culture separator.
            aTextBox.Text = aTextBox.Text.Trim().Replace(",", ".");
        }

        /// <summary>
        /// Metodo che andrà ad agire sul testo appena digitato nella casella di testo:
        ///     - se il carattere è valido viene lasciato cosi
        ///     - se non è valido viene cambiato con il valore precedente alla digitazione
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox aTextBox = sender as TextBox;

            string decimalSep = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

            // Matches digits with at most one dot and accepts the empty string, so "", "." and
            // "12." all pass; a sign or exponent is rejected.
            Regex InputValidation = new Regex(@"^\d*\.?\d*$");

            // Commas become dots first, so "1,5" and "1.5" are checked alike, and "1,5." fails as
            // two separators.
            string new_input = aTextBox.Text.Replace(",", ".");

            if (!InputValidation.IsMatch(new_input))
            {
                // Non è valido come numero: torno indietro a prima di aver inserito il carattere
                new_input = prec ?? string.Empty;
            }

            // Setting Text here raises TextChanged again; the text is already valid then, so the
            // second pass leaves it as it is.
            string shown = new_input.Replace(".", decimalSep);
            if (aTextBox.Text != shown)
            {
                int caret = Math.Max(0, aTextBox.CaretIndex - (aTextBox.Text.Length - shown.Length));
                aTextBox.Text = shown;
                aTextBox.CaretIndex = Math.Min(caret, shown.Length);
            }
        }
    }
}
