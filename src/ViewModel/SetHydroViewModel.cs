/*
 * Backs a dialog for editing hydro settings in the same way as the gamma dialog: a shared Hydro
 * object, a two-option mode, and a save command that passes Hydro and HydroSource to
 * HydroData.Copy and closes the window.
 */
using System.Collections.Generic;
using GalaSoft.MvvmLight.CommandWpf;
using System.Windows;


namespace Sdmt.ViewModel
{
    class SetHydroViewModel : MyViewModelBase
    {
        public Sdmt.Model.HydroData HydroSource;
        /// <summary>
        /// Static fields: every instance reads and writes the same Hydro and mode.
        /// </summary>
        private static Sdmt.Model.HydroData hydro;
        private static int hydroMode;

        public Sdmt.Model.HydroData Hydro
        {
            get { return SetHydroViewModel.hydro; }
            set
            {
                if (SetHydroViewModel.hydro != value)
                {
                    SetHydroViewModel.hydro = value;
                    this.RaisePropertyChanged("Hydro");
                }
            }
        }

 
        /// <summary>
        /// Value 0 clears the custom list in the HydroMode setter and value 1 keeps it.
        /// </summary>
        private static List<SelectItem> hydroModeOptions = new List<SelectItem>{
            new SelectItem() {Value = 0, Text = Sdmt.Properties.Testi.Hydrostatic },
            new SelectItem() {Value = 1, Text = Sdmt.Properties.Testi.Personalizzato }
        };
        public List<SelectItem> HydroModeOptions
        {
            get { return hydroModeOptions; }
        }

        public int HydroMode
        {
            get { return SetHydroViewModel.hydroMode; }
            set
            {
                if (SetHydroViewModel.hydroMode != value)
                {
                    SetHydroViewModel.hydroMode = value;

                    // Mode 0 clears HydroList before GammaMode-style notification; only HydroMode
                    // is announced, so call HydroChanged to refresh Hydro bindings.
                    switch (hydroMode)
                    {
                        case 0:
                            this.Hydro.HydroList.Clear();
                            break;

                        case 1:
                       
                            break;
                    }
                    this.RaisePropertyChanged("HydroMode");
                }
            }
        }

        public RelayCommand<Window> SaveSetHydroCommand { get; private set; }

        private void SaveSetHydro(Window dialog)
        {
            Sdmt.Model.HydroData.Copy(this.Hydro, this.HydroSource);
            // Closes a window shown with ShowDialog, which then returns true.
            dialog.DialogResult = true;
        }

        public SetHydroViewModel()
        {
            this.SaveSetHydroCommand = new RelayCommand<Window>(this.SaveSetHydro);
        }

        /// <summary>
        /// Needed after editing Hydro in place, since the setter raises nothing for the same
        /// reference.
        /// </summary>
        public void HydroChanged()
        {
            this.RaisePropertyChanged("Hydro");
        }
    }
}
