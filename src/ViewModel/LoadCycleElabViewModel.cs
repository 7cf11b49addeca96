using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight.Command;
using Sdmt.BusinessObjects;
using Sdmt.Model;

namespace Sdmt.ViewModel
{
    /// <summary>
    /// Load cycles processing page: the A, B and C readings of the cycles at one depth of the
    /// current test, each cycle's Ed from LoadCycle.CalcEd, plotted against the cycle number or
    /// the time.
    /// </summary>
    public class LoadCycleElabViewModel : MyViewModelBase
    {
        // The coefficients of a DMT with the default Ed factor (see Dmt).
        private const double CoeffA = 1.05D;
        private const double CoeffB = 0.05D;
        private const double FactorEd = 34.7D;

        private List<LoadCycle> loadCycles = new List<LoadCycle>();
        private LoadCycle loadCycle;
        private ObservableCollection<LoadCycleAcquisitionItem> loadCycleItems = new ObservableCollection<LoadCycleAcquisitionItem>();
        private bool timeAxis;
        private bool logAxis;
        private bool isLoading;
        private double calibDeltaA;
        private double calibDeltaB;

        public LoadCycleElabViewModel()
        {
            LoadedCommand = new RelayCommand(LoadData);
            SaveCommand = new RelayCommand(() => SaveLoadCycle());
            ElabCommand = new RelayCommand(Elab);
        }

        public RelayCommand LoadedCommand { get; private set; }
        public RelayCommand SaveCommand { get; private set; }
        public RelayCommand ElabCommand { get; private set; }

        /// <summary>
        /// The load cycles of the current test, one per depth.
        /// </summary>
        public List<LoadCycle> LoadCycles
        {
            get { return loadCycles; }
            set { Set(ref loadCycles, value); }
        }

        public LoadCycle LoadCycle
        {
            get { return loadCycle; }
            set
            {
                if (Set(ref loadCycle, value) && value != null && !IsLoading)
                {
                    LoadLoadCycle();
                }
            }
        }

        public ObservableCollection<LoadCycleAcquisitionItem> LoadCycleItems
        {
            get { return loadCycleItems; }
            set { Set(ref loadCycleItems, value); }
        }

        /// <summary>
        /// Plots against the time in minutes instead of the cycle number.
        /// </summary>
        public bool TimeAxis
        {
            get { return timeAxis; }
            set { Set(ref timeAxis, value); }
        }

        public bool LogAxis
        {
            get { return logAxis; }
            set { Set(ref logAxis, value); }
        }

        public bool IsLoading
        {
            get { return isLoading; }
            set { Set(ref isLoading, value); }
        }

        public override string SaveData()
        {
            return SaveLoadCycle();
        }

        public virtual void LoadData()
        {
            ReportDataSource.CalcDelta(ReportDataSource.LoadDmtCalibration(), out double? deltaA, out double? deltaB);
            calibDeltaA = deltaA.Value;
            calibDeltaB = deltaB.Value;
            LoadCycles = ReportDataSource.LoadLoadCycles().OrderBy(x => x.ZLC).ToList();
            LoadCycle = LoadCycles.FirstOrDefault();
            IsDirty = false;
        }

        /// <summary>
        /// Shows the readings of LoadCycle (saved in kPa, shown in bar) and their Ed.
        /// </summary>
        public void LoadLoadCycle()
        {
            IsLoading = true;
            int row = 1;
            LoadCycleItems = new ObservableCollection<LoadCycleAcquisitionItem>(LoadCycle.LoadCycleList.Select(x => new LoadCycleAcquisitionItem
            {
                RowNumber = row++,
                A = x.A / 100d, A_kPa = x.A, TimeA = x.TA,
                B = x.B / 100d, B_kPa = x.B, TimeB = x.TB,
                C = x.C / 100d, C_kPa = x.C, TimeC = x.TC,
            }));
            Elab();
            IsLoading = false;
            IsDirty = false;
        }

        /// <summary>
        /// Ed of every cycle with an A reading.
        /// </summary>
        public void Elab()
        {
            if (LoadCycle == null)
            {
                return;
            }
            foreach (LoadCycleAcquisitionItem item in LoadCycleItems.Where(x => x.A_kPa.HasValue))
            {
                LoadCycle.CalcEd(item, calibDeltaA, calibDeltaB, CoeffA, CoeffB, FactorEd);
            }
        }

        /// <summary>
        /// Writes the readings back, in whole kPa, to the load cycle's file.
        /// </summary>
        public string SaveLoadCycle()
        {
            if (LoadCycle == null)
            {
                return null;
            }
            LoadCycle.LoadCycleList = LoadCycleItems.Select(x => new LoadCycleItem
            {
                A = (int?)x.A_kPa, TA = x.TimeA,
                B = (int?)x.B_kPa, TB = x.TimeB,
                C = (int?)x.C_kPa, TC = x.TimeC,
            }).ToList();
            string error = ReportDataSource.SaveLoadCycle(LoadCycle);
            IsDirty = false;
            return error;
        }
    }
}
