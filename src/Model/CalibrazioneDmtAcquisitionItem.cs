/*
 * Holds one calibration reading: a date, two pressure differences and a comment. Each setter
 * raises a change notification only when the value really changes. Each difference is stored once
 * in its field and can be read or written in two ways. One way is direct; the other is a display
 * property that multiplies by the current input factor on read and by the inverse factor on write.
 * Either path raises both names, so a binding on the stored value and a binding on the displayed
 * value refresh together.
 */
namespace Sdmt.Model
{
    using GalaSoft.MvvmLight;
    using Sdmt.BusinessObjects;
    using System;
    using System.ComponentModel.DataAnnotations;


    public class CalibrazioneDmtAcquisitionItem : ObservableObject
    {
        /// <summary>
        /// These names are raised by hand so that a write through either path of a pair can notify
        /// both the stored and the displayed property.
        /// </summary>
        private const string fieldDeltaA = "DeltaA";
        private const string fieldDeltaB = "DeltaB";
        private const string fieldDisplayDeltaA = "DisplayDeltaA";
        private const string fieldDisplayDeltaB = "DisplayDeltaB";

        private DateTime date;
        private double deltaA;
        private double deltaB;
        private string comment;

        public DateTime Date
        {
            get { return date; }
            set
            {
                if (date != value)
                {
                    date = value;
                    RaisePropertyChanged(nameof(Date));
                }
            }
        }

        public double DeltaA
        {
            get { return deltaA; }
            set
            {
                if (deltaA != value)
                {
                    deltaA = value;
                    // The displayed value is computed from this field, so it is notified too;
                    // without this, a bound display would keep the old number.
                    RaisePropertyChanged(fieldDeltaA);
                    RaisePropertyChanged(fieldDisplayDeltaA);
                }
            }
        }

        public double DisplayDeltaA
        {
            // Computed on every read from the options current at that moment, so nothing is
            // cached. For example, with a factor of 10, a stored 2 reads as 20.
            get { return this.DeltaA * ReportDataSource.CurrentOptions.GeneralOptions.PressureBarToInput; }
            set
            {
                // Converts back to bar, keeping fractions of a bar. For example, if the factor is
                // 1, an input of 2.6 is stored as 2.6.
                var deltaAConverted = value * ReportDataSource.CurrentOptions.GeneralOptions.PressureInputToBar;
                // The check compares the converted value, so entering a display value that maps to
                // the stored one raises nothing.
                if (this.deltaA != deltaAConverted)
                {
                    this.deltaA = deltaAConverted;

                    RaisePropertyChanged(fieldDisplayDeltaA);
                    RaisePropertyChanged(fieldDeltaA);
                }
            }
        }

        public double DeltaB
        {
            get { return deltaB; }
            set
            {
                if (deltaB != value)
                {
                    deltaB = value;
                    RaisePropertyChanged(fieldDeltaB);
                    RaisePropertyChanged(fieldDisplayDeltaB);
                }
            }
        }

        public double DisplayDeltaB
        {
            get { return this.DeltaB * ReportDataSource.CurrentOptions.GeneralOptions.PressureBarToInput; }
            set
            {
                var deltaBConverted = value * ReportDataSource.CurrentOptions.GeneralOptions.PressureInputToBar;
                if (this.deltaB != deltaBConverted)
                {
                    this.deltaB = deltaBConverted;

                    RaisePropertyChanged(fieldDisplayDeltaB);
                    RaisePropertyChanged(fieldDeltaB);
                }
            }
        }

        public string Comment
        {
            get { return comment; }
            set
            {
                if (comment != value)
                {
                    comment = value;
                    RaisePropertyChanged(nameof(Comment));
                }
            }
        }
    }
}
