/*
 * Backs an options dialog for the dissipation graph. InitView copies the caller's
 * DissipationOptions into an editable copy and turns the minimum time from seconds into whole
 * milliseconds. The dialog binds to that copy and to the fixed choice lists, and
 * SaveOptionsCommand writes the edits back only when both pressure ranges are valid. InitView must
 * run before the save command, because SaveOptions reads both option objects that InitView sets.
 */
using GalaSoft.MvvmLight.CommandWpf;
using Sdmt.Model;
using Sdmt.Properties;
using System.Collections.Generic;
using System.Windows;


namespace Sdmt.ViewModel
{
    public class DissOptionViewModel : MyViewModelBase
    {
        /// <summary>
        /// A static list, so every instance binds to the same three items.
        /// </summary>
        public List<SelectItem> GraphModeOptions { get { return graphModeOptions; } }

        private bool isElab;
        public bool IsElab
        {
            get { return isElab; }
            set
            {
                // Raising only on a real change keeps bound controls from refreshing when the same
                // value is set again.
                if (isElab != value)
                {
                    isElab = value;
                    RaisePropertyChanged("IsElab");
                }
            }
        }


        private string minY;
        public string MinY
        {
            get { return minY; }
            set
            {
                if (minY != value)
                {
                    minY = value;
                    RaisePropertyChanged("MinY");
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
                    RaisePropertyChanged("MaxY");
                }
            }
        }


        public List<SelectItem> MinTimeOptions { get { return minTimeOptions; } }
        public List<SelectItem> MaxTimeOptions { get { return maxTimeOptions; } }


        /// <summary>
        /// The caller's own options object, written into only by SaveOptions and set only by
        /// InitView.
        /// </summary>
        private DissipationOptions DissipationOptions;
        private DissipationOptions tempDissOptions;
        public DissipationOptions TempDissOptions
        {
            get { return tempDissOptions; }
            set
            {
                if (tempDissOptions != value)
                {
                    tempDissOptions = value;
                    RaisePropertyChanged("TempDissOptions");
                }
            }
        }


        /// <summary>
        /// Held in whole milliseconds to match the Values in minTimeOptions; the 100 default holds
        /// only until InitView runs.
        /// </summary>
        private int minTime = 100;
        public int MinTime
        {
            get { return minTime; }
            set
            {
                if (minTime != value)
                {
                    minTime = value;
                    RaisePropertyChanged("MinTime");
                }
            }
        }


        /// <summary>
        /// Saved back without unit conversion, unlike MinTime.
        /// </summary>
        private int maxTime = 100;
        public int MaxTime
        {
            get { return maxTime; }
            set
            {
                if (maxTime != value)
                {
                    maxTime = value;
                    RaisePropertyChanged("MaxTime");
                }
            }
        }


        private RelayCommand<Window> saveOptionsCommand;
        public RelayCommand<Window> SaveOptionsCommand
        {
            get
            {
                // Created on first access and then reused, so every binding gets the same command
                // instance.
                if (saveOptionsCommand == null)
                    saveOptionsCommand = new RelayCommand<Window>(p => SaveOptions(p));
                return saveOptionsCommand;
            }
        }
        /// <summary>
        /// The dialog passes its own window as the parameter. Each pressure pair must be strictly
        /// increasing, so a minimum of 5 with a maximum of 5 is rejected. In that case nothing is
        /// copied and DialogResult stays unset, so the window stays open.
        /// </summary>
        private void SaveOptions(Window dialog)
        {
            if (TempDissOptions.MinPressure < TempDissOptions.MaxPressure && TempDissOptions.MinPressureElab < TempDissOptions.MaxPressureElab)
            {
                DissipationOptions.GraphMode = TempDissOptions.GraphMode;
                DissipationOptions.DrawUo = TempDissOptions.DrawUo;
                DissipationOptions.DrawTFlex = TempDissOptions.DrawTFlex;
                DissipationOptions.DrawPressureGrid = TempDissOptions.DrawPressureGrid;
                DissipationOptions.DrawTimeGrid = TempDissOptions.DrawTimeGrid;
                DissipationOptions.Autoscale = TempDissOptions.Autoscale;
                // A maximum that the new minimum reaches goes first, so neither setter ever sees
                // the minimum at or above the maximum.
                if (TempDissOptions.MinPressure >= DissipationOptions.MaxPressure)
                    DissipationOptions.MaxPressure = TempDissOptions.MaxPressure;
                DissipationOptions.MinPressure = TempDissOptions.MinPressure;
                DissipationOptions.MaxPressure = TempDissOptions.MaxPressure;
                DissipationOptions.AutoscaleElab = TempDissOptions.AutoscaleElab;
                if (TempDissOptions.MinPressureElab >= DissipationOptions.MaxPressureElab)
                    DissipationOptions.MaxPressureElab = TempDissOptions.MaxPressureElab;
                DissipationOptions.MinPressureElab = TempDissOptions.MinPressureElab;
                DissipationOptions.MaxPressureElab = TempDissOptions.MaxPressureElab;
                // Turns milliseconds back into seconds: a MinTime of 10 saves 0.01.
                DissipationOptions.MinTime = MinTime * 0.001;
                DissipationOptions.MaxTime = MaxTime;
                DissipationOptions.Excluded = TempDissOptions.Excluded;
                // On a window shown with ShowDialog, setting DialogResult closes it and makes
                // ShowDialog return true.
                dialog.DialogResult = true;
            }
        }


        public DissOptionViewModel() { }
        public void InitView(DissipationOptions options)
        {
            DissipationOptions = options;
            // Edits go to this copy, so closing without saving leaves the caller's options
            // untouched. Each maximum is set before its minimum, which must stay below it. The
            // int casts truncate the pressures (12.7 becomes 12), and saving writes the truncated
            // values back.
            TempDissOptions = new DissipationOptions
            {
                GraphMode = options.GraphMode,
                DrawUo = options.DrawUo,
                DrawTFlex = options.DrawTFlex,
                DrawPressureGrid = options.DrawPressureGrid,
                DrawTimeGrid = options.DrawTimeGrid,
                Autoscale = options.Autoscale,
                MaxPressure = (int)options.MaxPressure,
                MinPressure = (int)options.MinPressure,
                AutoscaleElab = options.AutoscaleElab,
                MaxPressureElab = (int)options.MaxPressureElab,
                MinPressureElab = (int)options.MinPressureElab,
                Excluded = options.Excluded,
                MinY = options.MinY,
                MaxY = options.MaxY
            };
            // Rounding before the cast matters, because seconds times 1000 may land slightly below
            // a whole number, and a bare cast would then drop a millisecond.
            MinTime = (int)System.Math.Round(options.MinTime * 1000D);// ms
            MaxTime = (int)options.MaxTime; // tempo
        }

        /// <summary>
        /// Each item pairs a number with display text from the Testi resources.
        /// </summary>
        private static readonly List<SelectItem> graphModeOptions = new List<SelectItem>() {
            new SelectItem(){ Value=0, Text=Testi.DontPlot },
            new SelectItem(){ Value=1, Text=Testi.PlotStartToEnd },
            new SelectItem(){ Value=2, Text=Testi.PlotFullBox }
        };

        /// <summary>
        /// Values are milliseconds and the texts show the same duration in seconds, with one, two
        /// or three decimals in the current culture's format. Choosing the 0.01 item sets MinTime
        /// to 10.
        /// </summary>
        private static readonly List<SelectItem> minTimeOptions = new List<SelectItem>() {
            new SelectItem(){ Value=100, Text=$"{0.1:n1}" },
            new SelectItem(){ Value=10, Text=$"{0.01:n2}" },
            new SelectItem(){ Value=1, Text=$"{0.001:n3}" }
        };

        /// <summary>
        /// Each Value matches its text one to one.
        /// </summary>
        private static readonly List<SelectItem> maxTimeOptions = new List<SelectItem>() {
            new SelectItem(){ Value=10, Text="10" },
            new SelectItem(){ Value=100, Text="100" },
            new SelectItem(){ Value=1000, Text="1000" },
            new SelectItem(){ Value=10000, Text="10000" },
            new SelectItem(){ Value=100000, Text="100000" }
        };
    }
}
