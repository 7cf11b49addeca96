/*
 * Code-behind for the gamma view: given a GammaData, it hands the view model that object and a new
 * GammaData passed with it to GammaData.Copy, then sets the mode and signals the change.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Sdmt.Model;
using Sdmt.ViewModel;

namespace Sdmt;
/// <summary>
/// Interaction logic for SetGammaView.xaml
/// </summary>
public partial class SetGammaView
{
    private string prec;
    public SetGammaView()
    {
        InitializeComponent();
    }
    public SetGammaView(GammaData gamma)
    {
        InitializeComponent();
        // Relies on InitializeComponent having set a SetGammaViewModel as DataContext.
        var viewModel = (SetGammaViewModel)DataContext;
        viewModel.GammaSource = gamma;
        viewModel.Gamma = new GammaData();
        GammaData.Copy(gamma, viewModel.Gamma);
        // An empty gamma list gives mode 0; any entries give mode 1.
        viewModel.GammaMode = gamma.GammaList.Count == 0 ? 0 : 1;
        viewModel.GammaChanged();
    }
    private void TextChanged(object sender, TextChangedEventArgs e)
    {

    }
    private void PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
    }
    private void PreviewTextInputZ(object sender, TextCompositionEventArgs e)
    {
    }
    private void TextChangedZ(object sender, TextChangedEventArgs e)
    {

    }
}
