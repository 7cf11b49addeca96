/*
 * Holds the editable state for a dialog that edits a double value, a flag and a list selection,
 * plus texts and visibility values shown around them. Every property setter raises PropertyChanged
 * only when the new value differs from the stored one, so bound controls are not refreshed for
 * repeated assignments. Saving copies the three edited values into ModelView and then sets the
 * passed window's DialogResult to true. ModelView has to be assigned before the save command runs,
 * because SaveSetDouble writes to it without a null check.
 */
using GalaSoft.MvvmLight.CommandWpf;
using Sdmt.Model;
using System.Windows;

namespace Sdmt.ViewModel
{
    class SetDoubleViewModel : MyViewModelBase
    {
        /// <summary>
        /// Receives the edited values on save; SaveSetDouble writes DoubleValue, BoolValue and
        /// ListBoxItemSel into it.
        /// </summary>
        public DialogDoubleValue ModelView;

        /// <summary>
        /// Starts at 0 until the view or caller sets it; that value is what gets copied to
        /// ModelView.ListBoxItemSel on save.
        /// </summary>
        private int listBoxIndexSelected;
        public int ListBoxIndexSelected {
            get { return this.listBoxIndexSelected; }
            set {
                if (this.listBoxIndexSelected != value)
                {
                    this.listBoxIndexSelected = value;
                    RaisePropertyChanged("ListBoxIndexSelected");
                }
            }
        }
        
        /// <summary>
        /// The visibility and text properties from here through MeasureUnit only feed the view;
        /// SaveSetDouble never reads them.
        /// </summary>
        private bool listVisibility;
        public bool ListVisibility
        {
            get { return this.listVisibility; }
            set
            {
                if (value != this.listVisibility)
                {
                    this.listVisibility = value;
                    RaisePropertyChanged("ListVisibility");
                }
            }
        }

        private string labelVisibility;
        public string LabelVisibility
        {
            get { return this.labelVisibility; }
            set
            {
                if (value != this.labelVisibility)
                {
                    this.labelVisibility = value;
                    RaisePropertyChanged("LabelVisibility");
                }
            }
        }

        private double doubleValue;
        public double DoubleValue {
            get {
                return doubleValue;
            }
            set {
                // Plain double comparison: since NaN is unequal to itself, assigning NaN raises
                // PropertyChanged every time, even when NaN is already stored.
                if (this.doubleValue != value)
                {
                    this.doubleValue = value;
                    RaisePropertyChanged("DoubleValue");
                }
            }
        }

        private string converterVisibilitySwitchButton;
        public string ConverterVisibilitySwitchButton {
            get { return this.converterVisibilitySwitchButton; }
            set {
                if (value != this.converterVisibilitySwitchButton)
                {
                    this.converterVisibilitySwitchButton = value;
                    RaisePropertyChanged("ConverterVisibilitySwitchButton");
                }
            }
        }

        private bool boolValue;
        public bool BoolValue {
            get {
                return boolValue;
            }
            set {
                if (this.boolValue != value)
                {
                    this.boolValue = value;
                    RaisePropertyChanged("BoolValue");
                }
            }
        }

        private string title;
        public string Title {
            get {return title;}
            set {
                if (this.title != value) {
                    this.title = value;
                    RaisePropertyChanged("Title");
                }
            }
        }

        private string label;
        public string Label {
            get {return label;}
            set {
                if (this.label != value) {
                    this.label = value;
                    RaisePropertyChanged("Label");
                }
            }
        }

        private string checkLabel;
        public string CheckLabel {
            get {return checkLabel;}
            set {
                if (this.checkLabel != value) {
                    this.checkLabel = value;
                    RaisePropertyChanged("CheckLabel");
                }
            }
        }

        private string measureUnit;
        public string MeasureUnit {
            get {return measureUnit;}
            set {
                if (this.measureUnit != value) {
                    this.measureUnit = value;
                    RaisePropertyChanged("MeasureUnit");
                }
            }
        }

        /// <summary>
        /// Assigned once in the constructor; the private setter keeps the view from replacing it.
        /// </summary>
        public RelayCommand<Window> SaveSetDoubleCommand { get; private set; }
        private void SaveSetDouble(Window dialog)
        {
            // Only these three values go back to ModelView; Title, Label, CheckLabel and
            // MeasureUnit stay in this view model.
            this.ModelView.DoubleValue = this.DoubleValue;
            this.ModelView.BoolValue = this.BoolValue;
            this.ModelView.ListBoxItemSel = this.ListBoxIndexSelected;
            // For a window opened with ShowDialog, setting DialogResult closes it and makes
            // ShowDialog return true; WPF throws InvalidOperationException if the window was not
            // shown as a dialog.
            dialog.DialogResult = true;
        }

        public SetDoubleViewModel()
        {
            // No canExecute delegate is given, so the command is always enabled, and the view must
            // pass its own Window as the command parameter.
            SaveSetDoubleCommand = new RelayCommand<Window>(SaveSetDouble);
        }
    }
}
