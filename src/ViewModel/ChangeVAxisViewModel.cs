/*
 * Backs a dialog that edits the lower and upper limits of a vertical axis and writes accepted
 * limits into a DialogAxisValues object. The view binds the nullable limit and default properties,
 * and each setter raises a change notification only when the value really changes. The save
 * command receives the dialog window as its parameter, checks the limits according to AbsAxis,
 * copies accepted values into ModelView and closes the window through DialogResult. Rejected
 * values set LabelErrorVisibility and leave the dialog open. The two default commands copy
 * MinValueDefault or MaxValueDefault into the edited limits.
 */
using System;
using Sdmt.Model;
using System.Windows;
using GalaSoft.MvvmLight.CommandWpf;

namespace Sdmt.ViewModel
{
    public class ChangeVAxisViewModel: MyViewModelBase
    {
        /// <summary>
        /// Must be set before the save command runs, because the save writes the accepted limits
        /// into it and, when AbsAxis is false, also reads its ActualMin and ActualMax as fallbacks.
        /// </summary>
        public DialogAxisValues ModelView;

        #region Bool

        private bool labelErrorTopValue = false;
        public bool LabelErrorTopValue
        {
            get { return labelErrorTopValue; }
            set
            {
                if (labelErrorTopValue != value)
                {
                    labelErrorTopValue = value;
                    RaisePropertyChanged("LabelErrorTopValue");
                }
            }
        }

        private bool labelErrorBottomValue = false;
        public bool LabelErrorBottomValue
        {
            get { return labelErrorBottomValue; }
            set
            {
                if (labelErrorBottomValue != value)
                {
                    labelErrorBottomValue = value;
                    RaisePropertyChanged("LabelErrorBottomValue");
                }
            }
        }

        private bool labelErrorTopBottomValue = false;
        public bool LabelErrorTopBottomValue
        {
            get { return labelErrorTopBottomValue; }
            set
            {
                if (labelErrorTopBottomValue != value)
                {
                    labelErrorTopBottomValue = value;
                    RaisePropertyChanged("LabelErrorTopBottomValue");
                }
            }
        }

        /// <summary>
        /// Selects the save rule. False requires MaxValue above MinValue. True requires MaxValue
        /// below MinValue and also copies the limits into ModelView's actual range.
        /// </summary>
        private bool absAxis = false;
        public bool AbsAxis
        {
            get { return absAxis; }
            set
            {
                if (absAxis != value)
                {
                    absAxis = value;
                    RaisePropertyChanged("AbsAxis");
                }
            }
        }
        #endregion

        #region Nullabe Double
        private double? minValue;
        /// <summary>
        /// The lifted != on double? treats two nulls as equal and null versus a number as
        /// different, so clearing an already empty field raises no notification.
        /// </summary>
        public double? MinValue
        {
            get { return minValue; }
            set
            {
                if (minValue != value)
                {
                    minValue = value;
                    RaisePropertyChanged("MinValue");
                }
            }
        }

        private double? maxValue;
        public double? MaxValue
        {
            get { return maxValue; }
            set
            {
                if (maxValue != value)
                {
                    maxValue = value;
                    RaisePropertyChanged("MaxValue");
                }
            }
        }

        private double? minValueDefault;
        /// <summary>
        /// SetVerticalAxisMinimumCommand copies this into MinValue; a null default empties the
        /// edited limit.
        /// </summary>
        public double? MinValueDefault
        {
            get { return minValueDefault; }
            set
            {
                if (minValueDefault != value)
                {
                    minValueDefault = value;
                    RaisePropertyChanged("MinValueDefault");
                }
            }
        }

        private double? maxValueDefault;
        public double? MaxValueDefault
        {
            get { return maxValueDefault; }
            set
            {
                if (maxValueDefault != value)
                {
                    maxValueDefault = value;
                    RaisePropertyChanged("MaxValueDefault");
                }
            }
        }
        #endregion

        #region String
        private string title;
        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                if (title != value)
                {
                    title = value;
                    RaisePropertyChanged("Title");
                }
            }
        }

        private string graphTitle;
        public string GraphTitle
        {
            get
            {
                return graphTitle;
            }
            set
            {
                if (graphTitle != value)
                {
                    graphTitle = value;
                    RaisePropertyChanged("GraphTitle");
                }
            }
        }
        #endregion

        #region Nullable
        private double? actualMin;
        public double? ActualMin
        {
            get { return actualMin; }
            set
            {
                if (actualMin != value)
                {
                    actualMin = value;
                    RaisePropertyChanged("ActualMin");
                }
            }
        }

        private double? actualMax;
        public double? ActualMax
        {
            get { return actualMax; }
            set
            {
                if (actualMax != value)
                {
                    actualMax = value;
                    RaisePropertyChanged("ActualMax");
                }
            }
        }
        #endregion

        private bool labelErrorVisibility = false;
        public bool LabelErrorVisibility
        {
            get { return labelErrorVisibility; }
            set
            {
                if (labelErrorVisibility != value)
                {
                    labelErrorVisibility = value;
                    RaisePropertyChanged("LabelErrorVisibility");
                }
            }
        }

        #region COMMAND
        public RelayCommand<Window> SaveChangeVAxisCommand { get; private set; }
        /// <summary>
        /// The window arrives as the command parameter. Setting its DialogResult to true closes a
        /// window opened with ShowDialog, so a failed check keeps the dialog open for correction.
        /// </summary>
        private void SaveChangeVAxis(Window dialog)
        {
            // Every attempt starts with all four error flags cleared; only a failed check below
            // sets LabelErrorVisibility again.
            labelErrorTopValue = false;
            labelErrorBottomValue = false;
            labelErrorTopBottomValue = false;
            labelErrorVisibility = false;

            if (!AbsAxis)
            {
                // An empty limit falls back to ModelView's current range. For example, MinValue 5
                // with MaxValue empty and ModelView.ActualMax 40 saves the range 5 to 40.
                if (maxValue == null)
                    maxValue = ModelView.ActualMax;
                if (minValue == null)
                    minValue = ModelView.ActualMin;
                // Comparisons on double? are false when either side is null, so an empty limit
                // whose fallback is also null fails here. Equal limits fail too, for example 10
                // and 10.
                if ((MaxValue > MinValue) && (MaxValue != null) && (MinValue != null))
                {
                    ModelView.MinValue = MinValue;
                    ModelView.MaxValue = maxValue;
                    dialog.DialogResult = true;
                }
                else
                {
                    LabelErrorVisibility = true;
                }
                return;
            }

            // In AbsAxis mode there is no fallback and the order is reversed. MinValue 10 with
            // MaxValue 2 passes and also becomes ModelView's ActualMin and ActualMax, while 2 and
            // 10 show the error.
            if ((MaxValue < MinValue) && (MaxValue != null) && (MinValue != null))
            {
                ModelView.MinValue = MinValue;
                ModelView.MaxValue = maxValue;
                ModelView.ActualMax = maxValue;
                ModelView.ActualMin = minValue;
                dialog.DialogResult = true;
                return;
            }
            else
            {
                LabelErrorVisibility = true;
            }
        }

        public RelayCommand SetVerticalAxisMinimumCommand { get; set; }
        /// <summary>
        /// The maximum command below does the same for MaxValue from MaxValueDefault.
        /// </summary>
        private void SetVerticalAxisMinimunDefault()
        {
            MinValue = MinValueDefault;
        }

        public RelayCommand SetVerticalAxisMaximumCommand { get; set; }
        private void SetVerticalAxisMaximumDefault()
        {
            MaxValue = MaxValueDefault;
        }

        #endregion
        /// <summary>
        /// The commands are created once here. None has a CanExecute check, so the view can always
        /// invoke them.
        /// </summary>
        public ChangeVAxisViewModel()
        {
            SaveChangeVAxisCommand = new
              RelayCommand<Window>(SaveChangeVAxis);

            SetVerticalAxisMinimumCommand = new
             RelayCommand(SetVerticalAxisMinimunDefault);

            SetVerticalAxisMaximumCommand = new
             RelayCommand(SetVerticalAxisMaximumDefault);
        }
    }
}
