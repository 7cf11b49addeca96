/*
 * Two bindable models for dissipation data: one row of readings and the options that drive its
 * plot. Every setter stores the value and raises a change notification only when the value
 * differs, so setting the same value again is silent. A row's pressure can be written through a
 * display property that converts from input units, rounds, and also derives a kilopascal copy.
 * Each pressure bound setter checks the minimum against the maximum after storing and throws a
 * ValidationException when the pair is out of order. Defaults give autoscale on, pressure 0 to
 * 1500 and time 0.1 to 100.
 */
namespace Sdmt.Model
{
    using GalaSoft.MvvmLight;
    using Sdmt.BusinessObjects;
    using Sdmt.Properties;
    using System;
    using System.ComponentModel.DataAnnotations;


    /// <summary>
    /// One row of readings with its row number, an error flag and message, and values that a row
    /// may lack.
    /// </summary>
    public class DissAcquisitionItem : ObservableObject
    {
        private const string fieldA = "A";
        private const string fieldA_kPa = "A_kPa";
        private const string fieldDisplayP0 = "DisplayP0";

        private bool invalidRow;
        private string errorMsg;
        private int rowNumber;
        private double t;
        private double a;
        private double a_kPa;
        /// <summary>
        /// These are nullable so a row can lack them. The lifted comparisons in their setters treat
        /// null and any number as different, and two nulls as equal.
        /// </summary>
        private double? p0;
        private double? t_interp;
        private DateTime? dataOra;

        public bool InvalidRow
        {
            get { return invalidRow; }
            set
            {
                if (invalidRow != value)
                {
                    invalidRow = value;
                    RaisePropertyChanged(nameof(InvalidRow));
                }
            }
        }

        public string ErrorMsg
        {
            get { return errorMsg; }
            set
            {
                if (errorMsg != value)
                {
                    errorMsg = value;
                    RaisePropertyChanged(nameof(ErrorMsg));
                }
            }
        }

        public int RowNumber
        {
            get { return rowNumber; }
            set
            {
                if (value != rowNumber)
                {
                    rowNumber = value;
                    RaisePropertyChanged(nameof(RowNumber));
                }
            }
        }

        public double T
        {
            get { return t; }
            set
            {
                if (t != value)
                {
                    t = value;
                    RaisePropertyChanged(nameof(T));
                }
            }
        }

        public double A
        {
            get { return a; }
            set
            {
                if (a != value)
                {
                    a = value;
                    RaisePropertyChanged(nameof(A));
                }
            }
        }

        public double A_kPa
        {
            get { return a_kPa; }
            set
            {
                if (a_kPa != value)
                {
                    a_kPa = value;
                    RaisePropertyChanged(fieldA_kPa);
                }
            }
        }      

        public double DisplayA
        {
            get => a * ReportDataSource.CurrentOptions.GeneralOptions.PressureBarToInput;
            set
            {
                // Converts to the stored unit and rounds to two decimals, so both the stored value
                // and the change check use the rounded number. With a factor of 1, an input of
                // 1.234 is stored as 1.23.
                var a = Math.Round(value * ReportDataSource.CurrentOptions.GeneralOptions.PressureInputToBar, 2);
                if (this.a != a)
                {
                    this.a = a;
                    // Derives the kilopascal copy by scaling by 100 and rounding to a whole
                    // number, so 1.23 gives 123. It writes the field directly, bypassing the A_kPa
                    // setter, and the name is raised below instead.
                    this.a_kPa = Math.Round(a * 100d);

                    // One write changed the display value, the stored value and the kilopascal
                    // copy, so all three names are raised.
                    RaisePropertyChanged(nameof(DisplayA));
                    RaisePropertyChanged(nameof(A));
                    RaisePropertyChanged(fieldA_kPa);
                }
            }
        }

        public double? P0
        {
            get { return p0; }
            set
            {
                if (p0 != value)
                {
                    p0 = value;
                    RaisePropertyChanged(nameof(P0));
                    // DisplayP0 only mirrors this field and has no setter, so it must be notified
                    // from here.
                    RaisePropertyChanged(fieldDisplayP0);
                }
            }
        }

        public double? DisplayP0 => p0;

        public double? T_interp
        {
            get { return t_interp; }
            set
            {
                if (t_interp != value)
                {
                    t_interp = value;
                    RaisePropertyChanged(nameof(T_interp));
                }
            }
        }

        public DateTime? DataOra
        {
            get { return dataOra; }
            set
            {
                if (dataOra != value)
                {
                    dataOra = value;
                    RaisePropertyChanged(nameof(DataOra));
                }
            }
        }
    }


    /// <summary>
    /// Plot settings for dissipation, with their defaults set in the field initializers.
    /// </summary>
    public class DissipationOptions : ObservableObject
    {
        private int graphMode = 1;
        private bool drawUo = true;
        private bool drawTFlex = true;
        private bool drawPressureGrid = true;
        private bool drawTimeGrid = true;
        private bool autoscale = true;
        /// <summary>
        /// The Range attributes record bounds of 0 to 10000 on the fields; the setters below do not
        /// consult them.
        /// </summary>
        [Range(0, 10000)] private double maxPressure = 1500;
        private bool autoscaleElab = true;
        [Range(0, 10000)] private double maxPressureElab = 1500;
        private double minTime = 0.1;
        private double maxTime = 100;

        public int GraphMode
        {
            get { return graphMode; }
            set
            {
                if (graphMode != value)
                {
                    graphMode = value;
                    RaisePropertyChanged(nameof(GraphMode));
                }
            }
        }

        public bool DrawUo
        {
            get { return drawUo; }
            set
            {
                if (drawUo != value)
                {
                    drawUo = value;
                    RaisePropertyChanged(nameof(DrawUo));
                }
            }
        }

        public bool DrawTFlex
        {
            get { return drawTFlex; }
            set
            {
                if (drawTFlex != value)
                {
                    drawTFlex = value;
                    RaisePropertyChanged(nameof(DrawTFlex));
                }
            }
        }

        public bool DrawPressureGrid
        {
            get { return drawPressureGrid; }
            set
            {
                if (drawPressureGrid != value)
                {
                    drawPressureGrid = value;
                    RaisePropertyChanged(nameof(DrawPressureGrid));
                }
            }
        }

        public bool DrawTimeGrid
        {
            get { return drawTimeGrid; }
            set
            {
                if (drawTimeGrid != value)
                {
                    drawTimeGrid = value;
                    RaisePropertyChanged(nameof(DrawTimeGrid));
                }
            }
        }

        public bool Autoscale
        {
            get { return autoscale; }
            set
            {
                if (autoscale != value)
                {
                    autoscale = value;
                    RaisePropertyChanged(nameof(Autoscale));
                }
            }
        }

        /// <summary>
        /// Declared before the minimum, so a file holds it first and reading it back never puts a
        /// minimum at or above the default maximum.
        /// </summary>
        public double MaxPressure
        {
            get { return maxPressure; }
            set
            {
                if (maxPressure != value)
                {
                    maxPressure = value;
                    RaisePropertyChanged(nameof(MaxPressure));

                    // The check runs after the value is stored and announced, so a rejected
                    // maximum stays in place when the exception escapes. With the minimum at 0,
                    // setting 0 stores 0 and then throws.
                    if (value <= minPressure)
                        throw new ValidationException(Testi.InvalidMaxPressure);
                }
            }
        }

        public double MinPressure
        {
            get { return minPressure; }
            set
            {
                if (minPressure != value)
                {
                    minPressure = value;
                    RaisePropertyChanged(nameof(MinPressure));

                    // Compared with the maximum field. With the default maximum of 1500, setting
                    // 1500 stores it, raises the change, and then throws.
                    if (value >= maxPressure)
                        throw new ValidationException(Testi.InvalidMinPressure);
                }
            }
        }

        public bool AutoscaleElab
        {
            get { return autoscaleElab; }
            set
            {
                if (autoscaleElab != value)
                {
                    autoscaleElab = value;
                    RaisePropertyChanged(nameof(AutoscaleElab));
                }
            }
        }

        /// <summary>Declared before the minimum, as MaxPressure is.</summary>
        public double MaxPressureElab
        {
            get { return maxPressureElab; }
            set
            {
                if (maxPressureElab != value)
                {
                    maxPressureElab = value;
                    RaisePropertyChanged(nameof(MaxPressureElab));

                    // Same order as the plot pair: store, notify, then check against the
                    // elaboration minimum, reusing the same message.
                    if (value <= minPressureElab)
                        throw new ValidationException(Testi.InvalidMaxPressure);
                }
            }
        }

        public double MinPressureElab
        {
            get { return minPressureElab; }
            set
            {
                if (minPressureElab != value)
                {
                    minPressureElab = value;
                    RaisePropertyChanged(nameof(MinPressureElab));

                    if (value >= maxPressureElab)
                        throw new ValidationException(Testi.InvalidMinPressure);
                }
            }
        }

        /// <summary>
        /// Unlike the pressure pairs, the time bounds are not compared with each other here.
        /// </summary>
        public double MinTime
        {
            get { return minTime; }
            set
            {
                if (minTime != value)
                {
                    minTime = value;
                    RaisePropertyChanged(nameof(MinTime));
                }
            }
        }

        public double MaxTime
        {
            get { return maxTime; }
            set
            {
                if (maxTime != value)
                {
                    maxTime = value;
                    RaisePropertyChanged(nameof(MaxTime));
                }
            }
        }

        /// <summary>
        /// Both minimums have no initializer and start at 0, below the 1500 maximums, so the
        /// default pairs pass their checks.
        /// </summary>
        [Range(0, 10000)] private double minPressure;
        [Range(0, 10000)] private double minPressureElab;

        private bool excluded;

        public bool Excluded
        {
            get { return excluded; }
            set
            {
                if (excluded != value)
                {
                    excluded = value;
                    RaisePropertyChanged(nameof(Excluded));
                }
            }
        }

        private string minY;

        /// <summary>
        /// Kept as raw text; nothing here parses it or compares it with MaxY.
        /// </summary>
        public string MinY
        {
            get { return minY; }
            set
            {
                if (minY != value)
                {
                    minY = value;
                    RaisePropertyChanged(nameof(MinY));
                }
            }
        }

        private string maxY;

        public string MaxY
        {
            get { return maxY; }
            set
            {
                if (maxY != value)
                {
                    maxY = value;
                    RaisePropertyChanged(nameof(MaxY));
                }
            }
        }
    }
}
