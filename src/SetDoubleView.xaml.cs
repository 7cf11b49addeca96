/*
 * Dialog window, owned by the main window, for editing a single double. The second constructor
 * copies the value, title, label and unit from a DialogDoubleValue into the view model, keeping
 * the model itself in ModelView.
 */
using System.Windows;
using Sdmt.ViewModel;
using Sdmt.Model;

namespace Sdmt
{
    /// <summary>
    /// Logica interna per SetDoubleView.xaml
    /// </summary>
    public partial class SetDoubleView : Window
    {
        /// <summary>
        /// Standard constructor
        /// </summary>
        public SetDoubleView()
        {
            Owner = Application.Current.MainWindow;
            InitializeComponent();
        }

        public SetDoubleView(DialogDoubleValue model)
        {
            Owner = Application.Current.MainWindow;
            InitializeComponent();

            // This runs after InitializeComponent. If DataContext is another type, the cast
            // throws, and if it is null, the next line fails.
            SetDoubleViewModel vm = (SetDoubleViewModel)DataContext;
            vm.ModelView = model;
            vm.DoubleValue = model.DoubleValue;
            vm.Title = model.Title;

            vm.Label = model.Label;
            vm.MeasureUnit = model.MeasureUnit;
        }
    }
}
