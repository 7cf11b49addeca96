using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight.Command;
using Sdmt.BusinessObjects;
using Sdmt.Model;
using Sdmt.View;

namespace Sdmt.ViewModel
{
    /// <summary>
    /// Dissipation processing page: the A readings against time of one dissipation of the current
    /// test, the flex point found by Dissipazione.Elab and the interpolated times, with the
    /// membrane deltas taken from the calibration unless typed in.
    /// </summary>
    public class DissElabViewModel : MyViewModelBase
    {
        private List<Dissipazione> dissipazioni = new List<Dissipazione>();
        private Dissipazione dissipazione;
        private ObservableCollection<DissAcquisitionItem> dissItems = new ObservableCollection<DissAcquisitionItem>();
        private bool isLoading;
        private bool customDeltaA;
        private bool customDeltaB;
        private bool customMh;
        private double? deltaA;
        private double? deltaB;
        private double CalibDeltaA;
        private double CalibDeltaB;

        public DissElabViewModel()
        {
            LoadedCommand = new RelayCommand(LoadData);
            SaveCommand = new RelayCommand(() => SaveDissipazione());
            ElabCommand = new RelayCommand(Elab);
            OptionsCommand = new RelayCommand(OpenOptions);
        }

        public RelayCommand LoadedCommand { get; private set; }
        public RelayCommand SaveCommand { get; private set; }
        public RelayCommand ElabCommand { get; private set; }
        public RelayCommand OptionsCommand { get; private set; }

        /// <summary>
        /// The dissipations of the current test, one per depth.
        /// </summary>
        public List<Dissipazione> Dissipazioni
        {
            get { return dissipazioni; }
            set { Set(ref dissipazioni, value); }
        }

        /// <summary>
        /// Choosing a dissipation loads its readings. The readings shown stay with the
        /// dissipation they belong to, and unsaved changes stay to be saved.
        /// </summary>
        public Dissipazione Dissipazione
        {
            get { return dissipazione; }
            set
            {
                Dissipazione previous = dissipazione;
                if (Set(ref dissipazione, value))
                {
                    RaisePropertyChanged("DissipationOptions");
                    if (value != null && !IsLoading)
                    {
                        bool dirty = IsDirty;
                        if (previous != null)
                        {
                            StoreReadings(previous);
                        }
                        LoadDissipazione();
                        IsDirty = dirty;
                    }
                }
            }
        }

        public DissipationOptions DissipationOptions
        {
            get { return dissipazione?.DissOptions; }
        }

        public ObservableCollection<DissAcquisitionItem> DissItems
        {
            get { return dissItems; }
            set { Set(ref dissItems, value); }
        }

        public bool IsLoading
        {
            get { return isLoading; }
            set { Set(ref isLoading, value); }
        }

        public bool CustomDeltaA
        {
            get { return customDeltaA; }
            set { Set(ref customDeltaA, value); }
        }

        public bool CustomDeltaB
        {
            get { return customDeltaB; }
            set { Set(ref customDeltaB, value); }
        }

        public bool CustomMh
        {
            get { return customMh; }
            set { Set(ref customMh, value); }
        }

        /// <summary>
        /// Membrane delta A in kPa: the dissipation's own or the calibration average.
        /// </summary>
        public double? DeltaA
        {
            get { return deltaA; }
            set { Set(ref deltaA, value); }
        }

        public double? DeltaB
        {
            get { return deltaB; }
            set { Set(ref deltaB, value); }
        }

        public override string SaveData()
        {
            return SaveDissipazione();
        }

        /// <summary>
        /// Lists the test's dissipations and shows the first one.
        /// </summary>
        public virtual void LoadData()
        {
            SetCalibration(ReportDataSource.LoadDmtCalibration());
            Dissipazioni = ReportDataSource.LoadDissipazioni().OrderBy(x => x.ZD).ToList();
            Dissipazione = Dissipazioni.FirstOrDefault();
            IsDirty = false;
        }

        /// <summary>
        /// The deltas of a test without its own are the averages of its calibrations, or 0.
        /// </summary>
        protected void SetCalibration(CalibrazioneDmt calibration)
        {
            ReportDataSource.CalcDelta(calibration, out double? deltaA, out double? deltaB);
            CalibDeltaA = deltaA.Value;
            CalibDeltaB = deltaB.Value;
        }

        /// <summary>
        /// Shows the readings of Dissipazione (A saved in kPa, shown in bar) and processes them.
        /// </summary>
        public void LoadDissipazione()
        {
            IsLoading = true;
            CustomDeltaA = Dissipazione.DeltaA != null;
            CustomDeltaB = Dissipazione.DeltaB != null;
            CustomMh = Dissipazione.Mh != null;
            DeltaA = Dissipazione.DeltaA ?? CalibDeltaA;
            DeltaB = Dissipazione.DeltaB ?? CalibDeltaB;
            int row = 1;
            DissItems = new ObservableCollection<DissAcquisitionItem>(Dissipazione.DissList.OrderBy(x => x.T).Select(x =>
                new DissAcquisitionItem { RowNumber = row++, T = x.T, A = x.A / 100d, A_kPa = x.A }));
            Elab();
            IsLoading = false;
            IsDirty = false;
        }

        /// <summary>
        /// Finds the flex point and the time each reading's pressure gives on the fitted curve.
        /// </summary>
        public void Elab()
        {
            if (Dissipazione == null)
            {
                return;
            }
            ApplyDeltas();
            if (Dissipazione.Elab(DissItems, CalibDeltaA))
            {
                foreach (DissAcquisitionItem item in DissItems)
                {
                    item.T_interp = Dissipazione.InterpolaT(item.A);
                }
            }
        }

        private void ApplyDeltas()
        {
            Dissipazione.DeltaA = CustomDeltaA && DeltaA.HasValue ? (int?)Math.Round(DeltaA.Value) : null;
            Dissipazione.DeltaB = CustomDeltaB && DeltaB.HasValue ? (int?)Math.Round(DeltaB.Value) : null;
        }

        /// <summary>
        /// Writes the readings shown back to their dissipation, then each of the test's
        /// dissipations to its file, so readings taken at another depth are kept too.
        /// </summary>
        public string SaveDissipazione()
        {
            if (Dissipazione == null)
            {
                return null;
            }
            ApplyDeltas();
            StoreReadings(Dissipazione);
            string error = string.Join(" ", Dissipazioni.Select(ReportDataSource.SaveDissipazione).Where(x => !string.IsNullOrEmpty(x)));
            IsDirty = false;
            Sdmt.View.Charts.Box.ResetChartCache(false);
            return error;
        }

        /// <summary>
        /// The readings shown, A in whole kPa, become the dissipation's.
        /// </summary>
        private void StoreReadings(Dissipazione target)
        {
            target.DissList = DissItems.Where(x => x.T > 0).OrderBy(x => x.T)
                .Select(x => new DissItem { T = x.T, A = (int)Math.Round(x.A_kPa) }).ToList();
        }

        public void OpenOptions()
        {
            if (DissipationOptions != null && new DissOptionView(DissipationOptions, true).ShowDialog() == true)
            {
                IsDirty = true;
            }
        }
    }
}
