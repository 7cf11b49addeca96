/*
 * Backs a dialog window: its command closes the passed window, and GetPIElab fetches the
 * pseudo-interval processing list for a named test, for P or S waves.
 */
namespace Sdmt.ViewModel
{
    using GalaSoft.MvvmLight.CommandWpf;
    using GalaSoft.MvvmLight.Messaging;
    using Microsoft.Web.WebView2.Core;
    using Sdmt.Model;
    using System.Collections.Generic;
    using System.Windows;

    public class SiteGraphImageViewModel : MyViewModelBase
    {
        public RelayCommand<Window> CloseSplashCommand { get; private set; }

        private void CloseSplash(Window dialog)
        {
            // Setting DialogResult on a window shown with ShowDialog closes it.
            dialog.DialogResult = true;
        }

        public SiteGraphImageViewModel()
        {
            CloseSplashCommand = new RelayCommand<Window>(CloseSplash);
        }

        public List<PseudoIntervalProcessing> GetPIElab(string testName, string onda)
        {
            List<PseudoIntervalProcessing> list;
            // Only "P" selects GetPIElab; any other value, including null, uses the Vs loader.
            if (onda == "P")
                list = PseudoInterval.GetPIElab(MainViewModel, testName);
            else
                list = PseudoInterval.GetPIElabVs(MainViewModel, testName);  //load the intervals
            return list;
        }
    }
}
