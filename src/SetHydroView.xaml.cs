/*
 * Code-behind for the hydro view: given a HydroData, it seeds the view model with it and a new
 * HydroData passed to HydroData.Copy, then sets mode and signals.
 */
using System.Windows.Controls;
using Sdmt.Model;
using Sdmt.ViewModel;

namespace Sdmt;
/// <summary>
/// Interaction logic for SetHydroView.xaml
/// </summary>
public partial class SetHydroView
{
    public SetHydroView()
    {
        InitializeComponent();
    }
    public SetHydroView(HydroData hydro)
    {
        InitializeComponent();
        var viewModel = (SetHydroViewModel)DataContext;
        viewModel.HydroSource = hydro;
        viewModel.Hydro = new HydroData();
        HydroData.Copy(hydro,viewModel.Hydro);
        // An empty hydro list gives mode 0; any entries give mode 1.
        viewModel.HydroMode = hydro.HydroList.Count == 0 ? 0 : 1;
        viewModel.HydroChanged();
    }
}
