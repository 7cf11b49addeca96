/*
 * Backs a dialog that edits the upper and lower sensor filter settings. The filter type
 * selections, the Fc values and the two filter on/off flags are bindable properties that notify
 * only when their value actually changes. Choosing the switch-off entry in either selection forces
 * that side's enable flags off. The save command sets a true dialog result, copies the edited
 * values into ModelView and then resets the chart cache. ModelView must be assigned before the
 * command runs.
 */
using GalaSoft.MvvmLight.CommandWpf;
using Sdmt.Model;
using Sdmt.View.Charts;
using System.Collections.Generic;
using System.Windows;

namespace Sdmt.ViewModel
{
    internal class SetWaveFilterViewModel : MyViewModelBase
    {
        private int filterUpperSelect;
        private string waveType;
        private string intervalType;
        private int filterLowerSelect;
        private int fcUpperSensor;
        private int fcLowerSensor;
        private bool isLowerFilterEnabled;
        private bool isUpperFilterEnabled;
        private bool isUpperEnabled;
        private bool isLowerEnabled;

        /// <summary>
        /// Receives the edited values on save. Nothing in this class reads from it, so the caller
        /// has to seed the properties itself.
        /// </summary>
        public WinFilterFields ModelView { get; set; }

        public List<SelectItem> FiltersList => Constants.FilterTypeOptions;

        public int FilterUpperSelect
        {
            get => filterUpperSelect;
            set
            {
                if (filterUpperSelect != value)
                {
                    filterUpperSelect = value;
                    // Selecting 6 clears both upper flags. Any other value re-enables only
                    // IsUpperEnabled, so going from 6 to 2 leaves IsUpperFilterEnabled false until
                    // it is set again. Both flag notifications fire before the selection's own
                    // notification.
                    if (value == 6) /*SWITCH OFF*/
                    {
                        this.IsUpperEnabled = false;
                        this.IsUpperFilterEnabled = false;
                    }
                    else
                        this.IsUpperEnabled = true;
                    RaisePropertyChanged("FilterUpperSelect");
                }
            }
        }

        public string WaveType
        {
            get => waveType;
            set
            {
                if (waveType != value)
                {
                    waveType = value;
                    RaisePropertyChanged("WaveType");
                }
            }
        }

        public string IntervalType
        {
            get => intervalType; set
            {
                if (intervalType != value)
                {
                    intervalType = value;
                    RaisePropertyChanged("IntervalType");
                }
            }
        }

        public int FilterLowerSelect
        {
            get => filterLowerSelect;
            set
            {
                if (filterLowerSelect != value)
                {
                    filterLowerSelect = value;
                    // The same rule as the upper selection, applied to the lower flags.
                    if (value == 6) /*SWITCH OFF*/
                    {
                        this.IsLowerEnabled = false;
                        this.IsLowerFilterEnabled = false;
                    }
                    else
                        this.IsLowerEnabled = true;

                    RaisePropertyChanged("FilterLowerSelect");
                }
            }
        }

        public int FcUpperSensor
        {
            get => fcUpperSensor;
            set
            {
                if (fcUpperSensor != value)
                {
                    fcUpperSensor = value;
                    RaisePropertyChanged("FcUpperSensor");
                }
            }
        }

        public int FcLowerSensor
        {
            get => fcLowerSensor;
            set
            {
                if (fcLowerSensor != value)
                {
                    fcLowerSensor = value;
                    RaisePropertyChanged("FcLowerSensor");
                }
            }
        }

        public bool IsLowerFilterEnabled
        {
            get => isLowerFilterEnabled;
            set
            {
                if (isLowerFilterEnabled != value)
                {
                    isLowerFilterEnabled = value;
                    RaisePropertyChanged("IsLowerFilterEnabled");
                }
            }
        }

        public bool IsUpperFilterEnabled
        {
            get => isUpperFilterEnabled;
            set
            {
                if (isUpperFilterEnabled != value)
                {
                    isUpperFilterEnabled = value;
                    RaisePropertyChanged("IsUpperFilterEnabled");
                }
            }
        }

        public bool IsUpperEnabled
        {
            get => isUpperEnabled;
            set
            {
                if (isUpperEnabled != value)
                {
                    isUpperEnabled = value;
                    RaisePropertyChanged("IsUpperEnabled");
                }
            }
        }

        public bool IsLowerEnabled
        {
            get => isLowerEnabled;
            set
            {
                if (isLowerEnabled != value)
                {
                    isLowerEnabled = value;
                    RaisePropertyChanged("IsLowerEnabled");
                }
            }
        }

        public RelayCommand<Window> SaveFilterCommand { get; private set; }

        public SetWaveFilterViewModel()
        {
            // No canExecute delegate is passed, so the command is always executable.
            SaveFilterCommand = new RelayCommand<Window>(SaveFilter, false);
        }

        /// <summary>
        /// Expects the dialog window as its parameter, and a null window throws on the first line.
        /// The assignments after DialogResult still run, because setting it does not leave this
        /// method.
        /// </summary>
        private void SaveFilter(Window win)
        {
            win.DialogResult = true;
            ModelView.FilterLowerSelect = FilterLowerSelect;
            ModelView.FilterUpperSelect = FilterUpperSelect;
            ModelView.FcUpperSensor = FcUpperSensor;
            ModelView.FcLowerSensor = FcLowerSensor;
            ModelView.IsEnabledLowerSensorFilter = IsLowerFilterEnabled;
            ModelView.IsEnabledUpperSensorFilter = IsUpperFilterEnabled;
            // Runs only after every filter value and flag has been written to ModelView.
            Box.ResetChartCache(true);
        }
    }
}
