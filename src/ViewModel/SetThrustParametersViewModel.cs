/*
 * Backs the thrust-parameter dialog. Six text properties are bound to the view, and each one
 * parses an edited value with the current culture and writes it into the ThrustData object. That
 * object lives in a static field, so every instance of this view model shares it. The reset
 * command reads thrust values from the current DMT options, pushes them through the same text
 * setters, and then replaces ThrustData with the result of ShallowCopy. The save command copies
 * ThrustData into ThrustSource, stores it on the loaded Dmt with HasThrust set, saves the Dmt and
 * closes the dialog with a true result. ThrustData must be assigned before any non-empty text is
 * set.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using Sdmt.BusinessObjects;
using Sdmt.Classes;
using Sdmt.Model;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace Sdmt.ViewModel
{
    internal class SetThrustParametersViewModel : MyViewModelBase
    {
        /// <summary>
        /// Holds the values last saved or last read from the options; the save and reset commands
        /// assign it, while edits typed in the dialog go to ThrustData instead.
        /// </summary>
        public ThrustData ThrustSource;
        /// <summary>
        /// Static, so a value assigned through one instance is seen by all others and outlives the
        /// dialog being closed and reopened.
        /// </summary>
        private static ThrustData thrustData;
        private string displayBladeThickness;
        private string displayBladeWidth;
        private string displayDeltaToPhi;
        private string displayDiamFrictionReducer;
        private string displayRodDiameter;
        private string displayRodWeight;
        private RelayCommand resetThrustParametersCommand;

        public ThrustData ThrustData
        {
            get
            {
                return thrustData;
            }
            set
            {
                if (thrustData != value)
                {
                    thrustData = value;
                    RaisePropertyChanged("ThrustData");
                }
            }
        }

        public string DisplayBladeThickness
        {
            get
            {
                return displayBladeThickness;
            }
            set
            {
                if (displayBladeThickness != value)
                {
                    displayBladeThickness = value;
                    if (!string.IsNullOrEmpty(displayBladeThickness))
                    {
                        ThrustData.BladeThickness = Convert.ToDouble(displayBladeThickness, CultureInfo.CurrentCulture);
                    }
                    RaisePropertyChanged("DisplayBladeThickness");
                }
            }
        }

        /// <summary>
        /// Same pattern as DisplayBladeThickness, writing into ThrustData.BladeWidth.
        /// </summary>
        public string DisplayBladeWidth
        {
            get
            {
                return displayBladeWidth;
            }
            set
            {
                if (displayBladeWidth != value)
                {
                    displayBladeWidth = value;
                    if (!string.IsNullOrEmpty(displayBladeWidth))
                    {
                        ThrustData.BladeWidth = Convert.ToDouble(displayBladeWidth, CultureInfo.CurrentCulture);
                    }
                    RaisePropertyChanged("DisplayBladeWidth");
                }
            }
        }

        /// <summary>
        /// Same pattern as DisplayBladeThickness, writing into ThrustData.DeltaToPhi.
        /// </summary>
        public string DisplayDeltaToPhi
        {
            get
            {
                return displayDeltaToPhi;
            }
            set
            {
                if (displayDeltaToPhi != value)
                {
                    displayDeltaToPhi = value;
                    if (!string.IsNullOrEmpty(displayDeltaToPhi))
                    {
                        ThrustData.DeltaToPhi = Convert.ToDouble(displayDeltaToPhi, CultureInfo.CurrentCulture);
                    }
                    RaisePropertyChanged("DisplayDeltaToPhi");
                }
            }
        }

        /// <summary>
        /// Same pattern as DisplayBladeThickness, writing into ThrustData.DiamFrictionReducer.
        /// </summary>
        public string DisplayDiamFrictionReducer
        {
            get
            {
                return displayDiamFrictionReducer;
            }
            set
            {
                if (displayDiamFrictionReducer != value)
                {
                    displayDiamFrictionReducer = value;
                    if (!string.IsNullOrEmpty(displayDiamFrictionReducer))
                    {
                        ThrustData.DiamFrictionReducer = Convert.ToDouble(displayDiamFrictionReducer, CultureInfo.CurrentCulture);
                    }
                    RaisePropertyChanged("DisplayDiamFrictionReducer");
                }
            }
        }

        /// <summary>
        /// Same pattern as DisplayBladeThickness, writing into ThrustData.RodDiameter.
        /// </summary>
        public string DisplayRodDiameter
        {
            get
            {
                return displayRodDiameter;
            }
            set
            {
                if (displayRodDiameter != value)
                {
                    displayRodDiameter = value;
                    if (!string.IsNullOrEmpty(displayRodDiameter))
                    {
                        ThrustData.RodDiameter = Convert.ToDouble(displayRodDiameter, CultureInfo.CurrentCulture);
                    }
                    RaisePropertyChanged("DisplayRodDiameter");
                }
            }
        }

        /// <summary>
        /// Same pattern as DisplayBladeThickness, writing into ThrustData.RodWeight.
        /// </summary>
        public string DisplayRodWeight
        {
            get
            {
                return displayRodWeight;
            }
            set
            {
                if (displayRodWeight != value)
                {
                    displayRodWeight = value;
                    if (!string.IsNullOrEmpty(displayRodWeight))
                    {
                        ThrustData.RodWeight = Convert.ToDouble(displayRodWeight, CultureInfo.CurrentCulture);
                    }
                    RaisePropertyChanged("DisplayRodWeight");
                }
            }
        }

        public RelayCommand<Window> SaveThrustParametersCommand { get; private set; }

        /// <summary>
        /// Runs with the dialog window as the command parameter. Setting DialogResult closes a
        /// window opened with ShowDialog and hands true back to the caller, so it comes last, after
        /// the Dmt has been written.
        /// </summary>
        private void SaveThrustParameters(Window dialog)
        {
            ThrustSource = ThrustData.ShallowCopy();

            // The Dmt is reloaded from storage so that only HasThrust and ThrustData change in
            // what gets saved.
            Dmt dmt = ReportDataSource.LoadDmt();

            dmt.HasThrust = true;
            dmt.ThrustData = ThrustSource;

            ReportDataSource.SaveDmt(dmt);

            dialog.DialogResult = true;
        }

        /// <summary>
        /// Initializes a new instance of the SetThrustParametersViewModel class.
        /// </summary>
        public SetThrustParametersViewModel()
        {
            SaveThrustParametersCommand = new RelayCommand<Window>(SaveThrustParameters);
            // ResetThrustParameters takes object, yet the method group still fits Action<Window>
            // because delegate parameters are contravariant for reference types.
            ResetThrustParametersCommand = new RelayCommand<Window>(ResetThrustParameters);
        }
        public RelayCommand<Window> ResetThrustParametersCommand { get; set; }

        /// <summary>
        /// Fills the six text boxes from the thrust values in
        /// ReportDataSource.CurrentOptions.DmtOptions and marks the loaded Dmt as having thrust.
        /// </summary>
        private void ResetThrustParameters(object commandParameter)
        {
            Dmt dmt = ReportDataSource.LoadDmt();
            ThrustSource = ReportDataSource.CurrentOptions.DmtOptions.ThrustData;

            // Each Display setter parses the text back and writes it into whatever object
            // ThrustData holds at this moment, so ThrustData must be non-null here; the property
            // itself is replaced only after all six.
            DisplayBladeThickness = ThrustSource.BladeThickness.ToString(CultureInfo.CurrentCulture);
            DisplayBladeWidth = ThrustSource.BladeWidth.ToString(CultureInfo.CurrentCulture);
            DisplayDeltaToPhi = ThrustSource.DeltaToPhi.ToString(CultureInfo.CurrentCulture);
            DisplayDiamFrictionReducer = ThrustSource.DiamFrictionReducer.ToString(CultureInfo.CurrentCulture);
            DisplayRodDiameter = ThrustSource.RodDiameter.ToString(CultureInfo.CurrentCulture);
            DisplayRodWeight = ThrustSource.RodWeight.ToString(CultureInfo.CurrentCulture);

            dmt.HasThrust = true;
            dmt.ThrustData = ThrustSource;
            // ThrustData is replaced by the object ShallowCopy returns, and that object receives
            // the dialog's later edits.
            ThrustData = ThrustSource.ShallowCopy();
        }
    }
}
