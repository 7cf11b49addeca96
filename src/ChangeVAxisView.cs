/*
 * A dialog for editing a vertical axis range. The constructor that takes a DialogAxisValues copies
 * its limits, defaults and titles into the ChangeVAxisViewModel held in DataContext.
 * TextNumberValidate runs on text changes in the two limit boxes. It strips the typed text down to
 * a numeric form and writes it back into the box that raised the event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Sdmt.ViewModel;
using Sdmt.Model;

namespace Sdmt
{
    /// <summary>
    /// Interaction logic for ChangeVAxisView.xaml
    /// </summary>
    public partial class ChangeVAxisView : Window
    {
        public ChangeVAxisView()
        {
            // Owner is set before InitializeComponent, so the dialog belongs to the main window
            // from the start.
            Owner = Application.Current.MainWindow;
            InitializeComponent();
        }

        public ChangeVAxisView(DialogAxisValues model)
        {
            Owner = Application.Current.MainWindow;
            InitializeComponent();
            // The cast requires DataContext to be a ChangeVAxisViewModel once InitializeComponent
            // has run; any other object throws here.
            ChangeVAxisViewModel modelView = (ChangeVAxisViewModel)DataContext;
            // The view model keeps the DialogAxisValues itself as well as copies of its individual
            // values.
            modelView.ModelView = model;
            modelView.MinValue = model.MinValue;
            modelView.MaxValue = model.MaxValue;
            modelView.ActualMin = model.ActualMin;
            modelView.ActualMax = model.ActualMax;
            modelView.MinValueDefault = model.MinValueDefault;
            modelView.MaxValueDefault = model.MaxValueDefault;
            modelView.Title = model.Title;
            modelView.GraphTitle = model.TitleGraph;
            // The error label starts hidden each time the dialog opens with a model.
            modelView.LabelErrorVisibility = false;
            modelView.AbsAxis = model.AbsAxis;
        }

        private void TextNumberValidate(object sender, TextChangedEventArgs e)
        {
            string number = (sender as TextBox).Text;
            var tb = sender as TextBox;
            var sett = new ApplicationOptions();
            GraphDefinition graphDefinition = new GraphDefinition();
            var sepDecimal = sett.GeneralOptions.DecimalSeparator;
            string tag = tb.Tag.ToString();

            // Empty text is left as it is, so the user can clear a box.
            if (number.Length > 0)
            {
                string x = string.Empty;
                ChangeVAxisViewModel model = (ChangeVAxisViewModel)DataContext;

                char[] spolpismena = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', '0', ',', '.', '-' };

                bool IsDotOrComaIn = false;
                // Keeps digits, minus signs and only the first comma or dot; other characters are
                // dropped. For example, "1a2,3.4" becomes "12,34", because the dot comes after the
                // comma and is dropped.
                foreach (var item in number)
                {
                    if (Array.IndexOf(spolpismena, item) != -1)
                    {
                        if (item == ',' || item == '.')
                        { 
                            if (!IsDotOrComaIn)
                            { 
                                x = x + item.ToString(); 
                                IsDotOrComaIn = true; 
                            } 
                        }
                        else 
                        { 
                            x = x + item.ToString(); 
                        }
                    }
                }


                //povoli dva desatinne miesta obsahu amplitude
                //vyvolaval som po zmene na cisla chyby, obmedzil som na dve miesta
                if (tag == "0#")
                {
                    // substr stays empty unless x holds a separator, so the length check below
                    // also means a separator was found.
                    var substr = new string[] { };
                    string decSeparator = string.Empty;

                    if (x.Contains("."))
                    {
                        substr = x.Split('.');
                        decSeparator = ".";
                    }
                    else if (x.Contains(","))
                    {
                        substr = x.Split(',');
                        decSeparator = ",";
                    }

                    if (substr.Length > 0)
                    {
                        // Split on a separator that is present always gives at least two parts, so
                        // substr[1] exists; nothing after the separator leaves x unchanged.
                        if (!string.IsNullOrEmpty(substr[1]))
                        {
                            string left;
                            try
                            {
                                // Substring throws when fewer than two decimals exist, and the
                                // catch then keeps them all, so "3.14159" becomes "3.14" and "3.1"
                                // stays "3.1".
                                left = substr[1].Substring(0, 2);
                            }
                            catch (Exception)
                            {
                                left = substr[1];
                            }

                            x = substr[0] + decSeparator + left;
                        }
                    }
                }


                // Only these two named boxes get the filtered text back. Writing it raises this
                // handler again, and since the filter gives the same result on its own output, the
                // text settles.
                if (tb.Name == "tbTopValueAxisY")
                {
                    tbTopValueAxisY.Text = x;
                }
                else if (tb.Name == "tbBottomValueAxisY")
                {
                    tbBottomValueAxisY.Text = x;
                }
            }
        }
    }
}
