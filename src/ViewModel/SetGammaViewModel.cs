/*
 * Backs a dialog for editing gamma settings: a bound Gamma object, a mode chosen from two options,
 * and a save command that passes Gamma and GammaSource to GammaData.Copy and then closes the
 * dialog. Gamma, DisplayGamma and the mode are static, so all instances share them, while
 * GammaSource belongs to each instance.
 */
using GalaSoft.MvvmLight.CommandWpf;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace Sdmt.ViewModel
{
    class SetGammaViewModel : MyViewModelBase
    {
        public Sdmt.Model.GammaData GammaSource;
        /// <summary>
        /// Static, so a value set through one instance is seen by every other instance.
        /// </summary>
        private static DisplayGammaData displayGamma;
        private static Sdmt.Model.GammaData gamma;
        private static int gammaMode;
        
        public DisplayGammaData DisplayGamma
        {
            get { return SetGammaViewModel.displayGamma; }
            set
            {
                // Reference comparison, so assigning the same object again raises no notification.
                if (SetGammaViewModel.displayGamma != value)
                {
                    SetGammaViewModel.displayGamma = value;
                    this.RaisePropertyChanged("DisplayGamma");
                }
            }
        }
        public Sdmt.Model.GammaData Gamma
        {
            get { return SetGammaViewModel.gamma; }
            set
            {
                if (SetGammaViewModel.gamma != value)
                {
                    SetGammaViewModel.gamma = value;
                    this.RaisePropertyChanged("Gamma");
                }
            }
        }
        /// <summary>
        /// Values 0 and 1 match the cases in the GammaMode setter.
        /// </summary>
        private static List<SelectItem> gammaModeOptions = new List<SelectItem>{
            new SelectItem() {Value = 0, Text = Sdmt.Properties.Testi.GammaAuto },
            new SelectItem() {Value = 1, Text = Sdmt.Properties.Testi.Personalizzato }
        };
        public List<SelectItem> GammaModeOptions
        {
            get { return gammaModeOptions; }
        }

        public int GammaMode
        {
            get { return SetGammaViewModel.gammaMode; }
            set
            {
                if (SetGammaViewModel.gammaMode != value)
                {
                    SetGammaViewModel.gammaMode = value;

                    // Mode 0 empties the custom gamma list and mode 1 keeps it; other values are
                    // only stored.
                    switch (gammaMode)
                    {
                        case 0:
                            this.Gamma.GammaList.Clear();
                            break;

                        case 1:
                            break;
                    }
                    // No Gamma notification follows the clearing; GammaChanged serves for that.
                    this.RaisePropertyChanged("GammaMode");
                }
            }
        }

        public RelayCommand<Window> SaveSetGammaCommand { get; private set; }

        private void SaveSetGamma(Window dialog)
        {
            Sdmt.Model.GammaData.Copy(this.Gamma, this.GammaSource);
            // On a window opened with ShowDialog, this closes it and makes ShowDialog return true.
            dialog.DialogResult = true;
        }

        public SetGammaViewModel()
        {
            this.SaveSetGammaCommand = new RelayCommand<Window>(this.SaveSetGamma);
        }

        /// <summary>
        /// Refreshes bindings after Gamma's contents change in place, which the setter ignores
        /// because the reference stays the same.
        /// </summary>
        public void GammaChanged()
        {
            this.RaisePropertyChanged("Gamma");
        }
    }
    public class Item
    {
        public string DisplayZ { get; set; }

        public string DisplayGamma { get; set; }
    }
    public class DisplayGammaData
    {
        public ObservableCollection<Item> GammaList { get; set; }

        /// <summary>
        /// The list starts empty, never null.
        /// </summary>
        public DisplayGammaData()
        {
            this.GammaList = new ObservableCollection<Item>();
        }
    }
}
