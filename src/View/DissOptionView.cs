/*
 * Window for dissipation options that passes the given options and the processing flag to its view
 * model, which it reaches through DataContext.
 */
using Sdmt.Model;
using Sdmt.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace Sdmt.View
{
    /// <summary>
    /// Interaction logic for DissOptionView.xaml
    /// </summary>
    public partial class DissOptionView : Window
    {
        /// <summary>
        /// This is null when DataContext is not a DissOptionViewModel.
        /// </summary>
        private DissOptionViewModel ViewModel => DataContext as DissOptionViewModel;

        public DissOptionView()
        {
            Owner = Application.Current.MainWindow;
            InitializeComponent();
        }

        public DissOptionView(DissipationOptions dissipationOptions, bool isElab)
        {
            Owner = Application.Current.MainWindow;
            InitializeComponent();
            // These calls rely on InitializeComponent having set a DissOptionViewModel as
            // DataContext. Otherwise ViewModel is null and they throw.
            ViewModel.IsElab = isElab;
            ViewModel.InitView(dissipationOptions);
        }
    }
}
