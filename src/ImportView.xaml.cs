/*
 * A window whose constructor copies the title, the four import entries and the full path from a
 * given ImportViewModel into the view model that the XAML created as DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using Sdmt.ViewModel;

namespace Sdmt
{
    /// <summary>
    /// Lógica de interacción para ImportView.xaml
    /// </summary>
    public partial class ImportView : Window
    {
        public ImportView()
        {
            this.Owner = Application.Current.MainWindow;
            InitializeComponent();
          
        }

          public ImportView(ImportViewModel model)
        {
            this.Owner = Application.Current.MainWindow;
            InitializeComponent();
            ImportViewModel vm = (ImportViewModel)DataContext;

            // A null model leaves the XAML-created view model with its own initial values.
            if (model != null)
            {
                vm.ModelView = model;
                vm.Title = model.Title;
                vm.Import1 = model.Import1;
                vm.Import2 = model.Import2;
                vm.Import3 = model.Import3;
                vm.Import4 = model.Import4;
                vm.ImportFullPath = model.ImportFullPath;
            }
        }
    }
}
