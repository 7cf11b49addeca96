/*
 * A window whose constructor copies axis range values from a DialogAxisValues into the
 * ChangeAxisViewModel that the XAML supplies as DataContext. Each text change in a tagged box
 * strips the text down to a numeric form. Leaving a box parses that text into the view model.
 * Because filtering and parsing are separate steps, partial input such as "-" or "5." can stay
 * visible while the user is still typing.
 */
using Sdmt.Model;
using Sdmt.ViewModel;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Sdmt
{
    /// <summary>
    /// Lógica de interacción para ChangeAxisView.xaml
    /// </summary>
    public partial class ChangeAxisView : Window
    {
        public ChangeAxisView()
        {
            this.Owner = Application.Current.MainWindow;
            InitializeComponent();
        }

        public ChangeAxisView(DialogAxisValues model)
        {
            this.Owner = Application.Current.MainWindow;
            // InitializeComponent has to run before DataContext is read, since the XAML creates
            // the view model, and the cast throws if DataContext is of another type.
            InitializeComponent();
            var vm = (ViewModel.ChangeAxisViewModel)this.DataContext;
            vm.ModelView = model;
            vm.NumberDecimal = model.NumberDecimal;
            vm.MinValue = model.MinValue;
            vm.MaxValue = model.MaxValue;
            vm.ActualMin = model.ActualMin;
            vm.ActualMax = model.ActualMax;
            vm.MaxValueDefault = model.MaxValueDefault;
            vm.MinValueDefault = model.MinValueDefault;
            vm.Title = model.Title;
            vm.GraphTitle = model.TitleGraph;
            vm.Unit = model.Unit;
            // The error label starts hidden whenever the dialog opens with a model.
            vm.LabelErrorVisibility = false;
        }

        private void TextNumberValidate(object sender, TextChangedEventArgs e)
        {
            string temp = (sender as TextBox).Text;
            TextBox txtBox = sender as TextBox;
            ApplicationOptions app = new ApplicationOptions();
            // Boxes without a Tag are not filtered at all.
            if (txtBox.Tag == null)
                return;
            string tagOfTextBox = txtBox.Tag.ToString();

            if (temp.Length > 0)
            {
                string clearTemp = string.Empty;
                ViewModel.ChangeAxisViewModel model = (ViewModel.ChangeAxisViewModel)this.DataContext;

                // Digits and '-' are kept wherever they appear, and only the first ',' or '.'
                // survives; for example "12a.345,6" becomes "12.3456".
                char[] valArray = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', '0', ',','.', '-' };
                bool coammExist = false;
                foreach (char item in temp)
                {
                    if (Array.IndexOf(valArray, item) != -1)
                    {
                        if (item == ',' || item == '.')
                        {
                            if (!coammExist)
                            {
                                clearTemp += item;
                                coammExist = true ; 
                            }
                        }
                        else
                        {
                            if (item != ',' && item != '.')
                            {
                                clearTemp += item;
                            }
                        }
                    }
                }
                // When the Tag is "0#", the fraction is cut to two digits, so "12.3456" becomes
                // "12.34". A shorter fraction makes Substring throw, and the catch then keeps it
                // whole, so "5.7" stays "5.7". A trailing separator, as in "5.", gives an empty
                // second part and is left alone.
                if (tagOfTextBox == "0#")
                {
                    var arrayOfSplit = new string[] { };
                    var splitter = string.Empty ;
                    if (clearTemp.Contains("."))
                    {
                        arrayOfSplit = clearTemp.Split('.');
                        splitter = ".";
                    }
                    else if (clearTemp.Contains(","))
                    {
                        arrayOfSplit = clearTemp.Split(',');                    
                        splitter = ",";
                    }
                    if (arrayOfSplit.Length > 0 && !string.IsNullOrEmpty(arrayOfSplit[1]))
                    {
                        string fracRound;

                        try
                        {

                            fracRound = arrayOfSplit[1].Substring(0, 2);
                        }
                        catch (Exception)
                        {
                            fracRound = arrayOfSplit[1];
                         }
                        clearTemp = arrayOfSplit[0] + splitter + fracRound;
                    }

                }

                // Only these two boxes get the cleaned text written back; any other tagged box is
                // filtered but keeps what was typed.
                if (txtBox.Name == "tbMinValueAxisX")
                {
                    this.tbMinValueAxisX.Text = clearTemp;
                }
                else if (txtBox.Name == "tbMaxValueAxisX")
                {
                    this.tbMaxValueAxisX.Text = clearTemp;
                }
            }
        }

        private void TextLostFocus(object sender, RoutedEventArgs e)
        {
            string valTextbox = (sender as TextBox).Text;
            // Turning ',' into '.' lets the invariant-culture parse accept either separator, so
            // "3,5" becomes 3.5.
            valTextbox = valTextbox.Replace(',', '.');
            // An empty box, or one holding only "-", leaves the value as it was.
            if (!double.TryParse(valTextbox, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double conv))
                return;
            var model = ((ViewModel.ChangeAxisViewModel)this.DataContext);
            model.MinValue = conv;
        }
    }
}
