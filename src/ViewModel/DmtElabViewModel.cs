/*
 * Drives the DMT processing table: it loads the current test's DMT readings through
 * ReportDataSource, turns each stored DmtItem into an editable DmtElabItem row, and has the Dmt
 * object compute the table with Elab. When a delta correction changes, ElabDmt_PropertyChanged
 * runs Elab again over the same rows. Saving rebuilds the Dmt's list from the rows, rounding
 * readings to whole numbers, and writes it back. Export copies the rows into a Telerik
 * spreadsheet. LoadElabDmt is expected to run first, since elabDmt and dmtItems start null and
 * most members use them directly.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using log4net;
using Sdmt.Model;
using Sdmt.BusinessObjects;
using System.Windows;
using System.Windows.Threading;
using GalaSoft.MvvmLight;
using System.ComponentModel;
using GalaSoft.MvvmLight.Messaging;
using System.Xml.Serialization;
using Telerik.Windows.Documents.Spreadsheet.Model;
using Sdmt.Properties;
using GalaSoft.MvvmLight.Command;
using System.Windows.Controls;
using ViewModelBase = GalaSoft.MvvmLight.ViewModelBase;
using System.Deployment.Application;

namespace Sdmt.ViewModel
{
    public class DmtElabViewModel : MyViewModelBase, IDisposable
    {
        /// <summary>
        /// Set by the DeltaA and DeltaB setters and by SaveDelta, and cleared by ResetDelta.
        /// SaveElabDmt reads it to decide whether the header deltas are stored or cleared.
        /// </summary>
        private bool saveDeltaFlag;
        private double? deltaALocale;
        private double? deltaBLocale;
        private double? deltaA;
        private double? deltaB;
        private double? gammaTop;
        private Gamma gamma;
        private Dmt elabDmt;
        private ObservableCollection<DmtElabItem> dmtItems;
        private bool showDelta;
        private bool showZabs;
        private bool showC;
        private bool showVsDmt;
        private bool hasThrust;
        private bool showSigma;
        /// <summary>
        /// Created lazily by LoadedCommand so that every read returns the same instance.
        /// </summary>
        private RelayCommand loadedCommand;

        public override void Cleanup()
        {
            base.Cleanup();
        }

        /// <summary>
        /// Saves through SaveElabDmt, which stores rows and deltas and clears IsDirty. The string
        /// result is always null here.
        /// </summary>
        public override string SaveData()
        {
            SaveElabDmt();
            return null;
        }

        /// <summary>
        /// Fixed at 40 with no setter, so any grid bound to MinColWidth gets a constant.
        /// </summary>
        private int minColWidth = 40;

        public int MinColWidth
        {
            get
            {
                return minColWidth;
            }
        }

        /// <summary>
        /// Tells SaveElabDmt that the header deltas must be written even when no row has a delta of
        /// its own.
        /// </summary>
        public bool SaveDeltaFlag
        {
            get
            {
                return saveDeltaFlag;
            }
            set
            {
                if (saveDeltaFlag != value)
                {
                    saveDeltaFlag = value;
                    RaisePropertyChanged("SaveDeltaFlag");
                }
            }
        }

        /// <summary>
        /// Changing either local delta runs processing again through ElabDmt_PropertyChanged.
        /// Nothing else in this class reads these values.
        /// </summary>
        public double? DeltaALocale
        {
            get
            {
                return deltaALocale;
            }
            set
            {
                if (deltaALocale != value)
                {
                    deltaALocale = value;
                    RaisePropertyChanged("deltaALocale");
                    ElabDmt_PropertyChanged(this, new PropertyChangedEventArgs("DeltaALocale"));
                }
            }
        }

        public double? DeltaBLocale
        {
            get
            {
                return deltaBLocale;
            }
            set
            {
                if (deltaBLocale != value)
                {
                    deltaBLocale = value;
                    RaisePropertyChanged("deltaBLocale");
                    ElabDmt_PropertyChanged(this, new PropertyChangedEventArgs("DeltaBLocale"));
                }
            }
        }

        /// <summary>
        /// The setter used from code. Unlike DisplayDeltaA, it marks SaveDeltaFlag and shows no
        /// range warning, which is why LoadElabDmt and CalcDelta assign here.
        /// </summary>
        public double? DeltaA
        {
            get
            {
                return deltaA;
            }
            set
            {
                if (deltaA != value)
                {
                    deltaA = value;
                    SaveDeltaFlag = true;
                    // DisplayDeltaA reads the same deltaA field, so its binding is told of the new
                    // value.
                    RaisePropertyChanged("DisplayDeltaA");
                    ElabDmt_PropertyChanged(this, new PropertyChangedEventArgs("DeltaA"));
                }
            }
        }

        /// <summary>
        /// The entry the user edits for Delta A. It stores the value and warns when it lies outside
        /// 5–50 kPa: 60 or 3 shows the box, while 5 and 50 do not. It then runs processing again
        /// but leaves SaveDeltaFlag as it is.
        /// </summary>
        public double? DisplayDeltaA
        {
            get { return deltaA; }
            set
            {
                double? deltaAbar = value;
                if (deltaA != deltaAbar)
                {
                    deltaA = deltaAbar;
                    double minDeltaA = 5;
                    double maxDeltaA = 50;                    
                    string DeltaARangeMessage = string.Format("({0} - {1}) kPa", minDeltaA, maxDeltaA);
                    string message = string.Empty;
                    // A null value skips the check, so clearing the box never warns.
                    if (deltaA != null)
                    {
                        if (DeltaA < minDeltaA || deltaA > maxDeltaA)
                        {
                            MessageBox.Show("Delta A is outside the usual range " + DeltaARangeMessage, "Warning",
                                            MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                    }
                    RaisePropertyChanged("DisplayDeltaA");
                    RaisePropertyChanged("DeltaA");
                    ElabDmt_PropertyChanged(this, new PropertyChangedEventArgs("DeltaA"));
                }
            }
        }
        /// <summary>
        /// Same as DeltaA: a change marks SaveDeltaFlag and runs Elab again without any range
        /// warning.
        /// </summary>
        public double? DeltaB
        {
            get
            {
                return deltaB;
            }
            set
            {
                if (deltaB != value)
                {
                    deltaB = value;
                    SaveDeltaFlag = true;
                    RaisePropertyChanged("DisplayDeltaB");
                    ElabDmt_PropertyChanged(this, new PropertyChangedEventArgs("DeltaB"));
                }
            }
        }

        /// <summary>
        /// Same as DisplayDeltaA but with an upper bound of 120 kPa, so a Delta B of 80 passes
        /// without a warning, while the same Delta A would warn.
        /// </summary>
        public double? DisplayDeltaB
        {
            get { return deltaB; }
            set
            {
                double? deltaBbar = value;
                if (deltaB != deltaBbar)
                {
                    deltaB = deltaBbar;
                    double minDeltaB = 5;
                    double maxDeltaB = 120;
                    string DeltaBRangeMessage = string.Format("({0} - {1}) kPa", minDeltaB, maxDeltaB);
                    string message = string.Empty;
                    if (deltaB != null)
                    {
                        if(DeltaB < minDeltaB || deltaB > maxDeltaB)
                        {
                            MessageBox.Show("Delta B is outside the usual range " + DeltaBRangeMessage, "Warning",
                                            MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                    }
                    RaisePropertyChanged("DisplayDeltaB");
                    RaisePropertyChanged("DeltaB");
                    ElabDmt_PropertyChanged(this, new PropertyChangedEventArgs("DeltaB"));
                }
            }
        }

        /// <summary>
        /// Copies the value into ElabDmt.GammaTop, writing 0 for null, so ElabDmt must already be
        /// set. LoadElabDmt assigns GammaTop only after ElabDmt.
        /// </summary>
        public double? GammaTop
        {
            get { return gammaTop; }
            set
            {
                if (gammaTop != value)
                {
                    gammaTop = value;
                    ElabDmt.GammaTop = value == null ? 0 : (double)value;
                    RaisePropertyChanged("GammaTop");
                }
            }
        }

        /// <summary>
        /// Starts as bar, but the setter stores kPa for any different value, so after the first
        /// LoadElabDmt or OptionsChanged it is kPa.
        /// </summary>
        string inputPressureUM = "bar";

        public string InputPressureUM
        {
            get
            {
                return inputPressureUM;
            }
            set
            {
                if (inputPressureUM != value)
                {
                    // The incoming value is ignored. Passing bar while already kPa still counts as
                    // a change and raises all six notifications, yet the stored value stays kPa.
                    inputPressureUM = "kPa";                    
                    RaisePropertyChanged("InputPressureUM");
                    RaisePropertyChanged("InputPressureFormat");
                    RaisePropertyChanged("DisplayDeltaA");
                    RaisePropertyChanged("DisplayDeltaB");
                    RaisePropertyChanged("DeltaAHeader");
                    RaisePropertyChanged("DeltaBHeader");
                }
            }
        }

        /// <summary>
        /// The .NET format n0 shows pressures as whole numbers with group separators, e.g. 1234.6
        /// as 1,235 in an English culture.
        /// </summary>
        public string InputPressureFormat
        {
            get
            {
                return "n0";
            }
        }

        /// <summary>
        /// Delta A always shows kPa, while DeltaBHeader follows InputPressureUM.
        /// </summary>
        public string DeltaAHeader
        {
            get
            {                
                return string.Format("Delta A\n[{0}]", "kPa");               
            }
        }
        public string DeltaBHeader
        {
            get
            {
                return string.Format("Delta B\n[{0}]", InputPressureUM);
            }
        }

        public Gamma Gamma
        {
            get { return gamma; }
            set
            {
                if (gamma != value)
                {
                    gamma = value;
                    RaisePropertyChanged("Gamma");
                    RaisePropertyChanged("IsGammaAuto");
                }
            }
        }

        /// <summary>
        /// False when no Gamma is loaded, as with no current test, so LoadElabDmt then leaves
        /// GammaTop null.
        /// </summary>
        public bool IsGammaAuto
        {
            get { return gamma != null && gamma.Calculate; }
        }

        public Dmt ElabDmt
        {
            get { return elabDmt; }
            set
            {
                if (elabDmt != value)
                {
                    elabDmt = value;
                    RaisePropertyChanged("ElabDmt");
                }
            }
        }

        /// <summary>
        /// Replaced by a new collection on each LoadElabDmt. It is the collection passed to Elab on
        /// every recompute and read by save and export.
        /// </summary>
        public ObservableCollection<DmtElabItem> DmtItems
        {
            get { return dmtItems; }
            set
            {
                if (dmtItems != value)
                {
                    dmtItems = value;
                    RaisePropertyChanged("DmtItems");
                }
            }
        }

        public bool ShowDelta
        {
            get { return showDelta; }
            set
            {
                if (showDelta != value)
                {
                    showDelta = value;
                    RaisePropertyChanged("ShowDelta");
                }
            }
        }

        public bool ShowZabs
        {
            get { return showZabs; }
            set
            {
                if (showZabs != value)
                {
                    showZabs = value;
                    RaisePropertyChanged("ShowZabs");
                }
            }
        }

        public bool ShowC
        {
            get { return showC; }
            set
            {
                if (showC != value)
                {
                    showC = value;
                    RaisePropertyChanged("ShowC");
                }
            }
        }

        public bool ShowVsDmt
        {
            get { return showVsDmt; }
            set
            {
                if (showVsDmt != value)
                {
                    showVsDmt = value;
                    RaisePropertyChanged("ShowVsDmt");
                }
            }
        }

        /// <summary>
        /// LoadElabDmt sets it to true when any stored row has a thrust value. ExportDmtItems picks
        /// its thrust columns from the options instead of this flag.
        /// </summary>
        public bool HasThrust
        {
            get { return hasThrust; }
            set
            {
                if (hasThrust != value)
                {
                    hasThrust = value;
                    RaisePropertyChanged("HasThrust");
                }
            }
        }

        public bool ShowSigma
        {
            get { return showSigma; }
            set
            {
                if (showSigma != value)
                {
                    showSigma = value;
                    RaisePropertyChanged("ShowSigma");
                }
            }
        }

        /// <summary>
        /// Built on first read and reused, so every binding to LoadedCommand runs the same
        /// LoadElabDmt.
        /// </summary>
        public RelayCommand LoadedCommand
        {
            get
            {
                if (loadedCommand == null)
                {
                    loadedCommand = new RelayCommand(LoadElabDmt);
                }
                return loadedCommand;
            }
        }

        /// <summary>
        /// The thrust parameters of the test's DMT; the dialog saves them and the test is
        /// processed again.
        /// </summary>
        public RelayCommand ThrustParametersCommand => new RelayCommand(() =>
        {
            // Only a true dialog result reloads; false or null leaves the table as it is. The
            // reload rebuilds DmtItems from the DmtList that ReportDataSource.LoadDmt returns.
            if (new SetThrustParametersView(ElabDmt.ThrustData).ShowDialog() == true)
            {
                LoadElabDmt();
            }
        });

        /// <summary>
        /// Assigned once in the constructor, unlike ThrustParametersCommand, which builds a new
        /// RelayCommand on every read.
        /// </summary>
        public RelayCommand LoadElabDmtCommand { get; private set; }
        public RelayCommand SaveElabDmtCommand { get; private set; }
        public RelayCommand SaveDeltaCommand { get; private set; }
        public RelayCommand ResetDeltaCommand { get; private set; }

        string k0th = "K₀ᵧth";

        /// <summary>
        /// The header order must match the write order in ExportDmtItems: 31 names, with Thrust
        /// third and φ Ax, φ Ps, K₀th and OCRth last.
        /// </summary>
        string[] columnHeadersThrust =
                        {"Z [m]", "Zabs [m]", "Thrust [kgf]", "Δ A [kPa]", "Δ B [kPa]", "A [kPa]",
                         "B [kPa]","C [kPa]","γ [kN/m³]","σ v [kPa]","σ' v [kPa]","U₀ [kPa]","P₀ [kPa]","P₁ [kPa]","P₂ [kPa]",
                         "Id", "Ed [MPa]", "Kd", "Ud", "M [MPa]", "Su [kPa]", "φ [Deg]", "K₀", "σ' H [kPa]", "σ H [kPa]", "OCR", 
                         "Soil description", "φ Ax [Deg]", "φ Ps [Deg]", "K₀th", "OCRth" };

        /// <summary>
        /// 26 names: the thrust list without Thrust and its last four, with the delta headers
        /// spelled out instead of using Δ.
        /// </summary>
        string[] columnHeadersNoThrust =
                        {"Z [m]", "Zabs [m]", "Delta A [kPa]", "Delta B [kPa]",
                         "A [kPa]","B [kPa]","C [kPa]","γ [kN/m³]","σ v [kPa]","σ' v [kPa]","U₀ [kPa]","P₀ [kPa]","P₁ [kPa]","P₂ [kPa]",
                         "Id", "Ed [MPa]", "Kd", "Ud", "M [MPa]", "Su [kPa]", "φ [Deg]", "K₀", "σ' H [kPa]", "σ H [kPa]", "OCR", "Soil description" };

        CellValueFormat F1 = new CellValueFormat("0.0");
        CellValueFormat F2 = new CellValueFormat("0.00");       

        /// <summary>
        /// Only wires up the commands. No data is read until LoadElabDmt runs.
        /// </summary>
        public DmtElabViewModel()
        {
            LoadElabDmtCommand = new RelayCommand(LoadElabDmt);
            SaveElabDmtCommand = new RelayCommand(SaveElabDmt);
            SaveDeltaCommand = new RelayCommand(SaveDelta);
            ResetDeltaCommand = new RelayCommand(ResetDelta);
        }

        /// <summary>
        /// Runs Elab again with the current deltas only when the notification text matches exactly;
        /// any other text is ignored.
        /// </summary>
        private void NotificationMessageReceiver(NotificationMessage message)
        {
            if (message.Notification == "001 Refresh DMT Table")
            {
                ElabDmt.Elab(ReportDataSource.CurrentTest, DmtItems, DeltaA, DeltaB);
                RaisePropertyChanged("DmtItems");
            }
        }

        /// <summary>
        /// Reacts only to the content Changed. ShowVsDmt needs the VS option on and a test with
        /// either IsVsActive equal to 0 or no VS data. For example, option on, IsVsActive 1 and
        /// HasVs true give false.
        /// </summary>
        private void OptionsChanged(OptionsChangedMessage msg)
        {
            if (msg.Content == "Changed")
            {
                InputPressureUM = "kPa";
                ShowSigma = ReportDataSource.CurrentOptions.DmtOptions.ShowSigma;
                ShowVsDmt = ReportDataSource.CurrentOptions.VsOptions.ShowVsDMT && (ReportDataSource.CurrentTest.IsVsActive == 0 || !ReportDataSource.CurrentTest.HasVs);
            }
        }

        /// <summary>
        /// The property names that cause a recompute. The setters of this class and ElabDmt's own
        /// PropertyChanged both go through this check.
        /// </summary>
        static List<string> calcPropertyList = new List<string> { "DeltaALocale", "DeltaBLocale",
                                                "DeltaA", "DeltaB", "GammaTop", "DisplayDeltaA"};

        /// <summary>
        /// Any other property name is ignored. Raising DmtItems afterwards tells the grid's binding
        /// that the rows were processed again.
        /// </summary>
        void ElabDmt_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (calcPropertyList.Contains(e.PropertyName))
            {
                ElabDmt.Elab(ReportDataSource.CurrentTest, DmtItems, DeltaA, DeltaB);
                RaisePropertyChanged("DmtItems");
            }
        }

        /// <summary>
        /// Rebuilds everything from ReportDataSource: the Dmt, the rows, the deltas, gamma and the
        /// display flags. It then computes the table once and starts listening to ElabDmt.
        /// </summary>
        public void LoadElabDmt()
        {
            // After the null branch, Gamma and IsVsActive are read from CurrentTest only when it
            // exists. The else branch also avoids the reading loop.
            Test CurrentTest = ReportDataSource.CurrentTest;

            // Registered here rather than in the constructor, so option changes are handled only
            // once LoadElabDmt has run.
            Messenger.Default.Register<OptionsChangedMessage>(this, OptionsChanged);
            // A new empty collection. The delta setters below already call Elab, which sees no
            // rows at that point; the full computation runs near the end.
            DmtItems = new ObservableCollection<DmtElabItem>();
            if (CurrentTest != null)
            {
                ElabDmt = ReportDataSource.LoadDmt();

                HasThrust = ElabDmt.DmtList.Exists(x => x.Thrust != null);

                // These go through the DeltaA and DeltaB setters, so SaveDeltaFlag turns true
                // whenever the stored value differs from the current one. The DisplayDeltaA and
                // DisplayDeltaB assignments then find equal values and do nothing, so no warning
                // appears on load.
                DeltaA = ElabDmt.DeltaA == null ? (double?)null : (double)ElabDmt.DeltaA;
                DeltaB = ElabDmt.DeltaB == null ? (double?)null : (double)ElabDmt.DeltaB;

                DisplayDeltaA = DeltaA;
                DisplayDeltaB = DeltaB;

                // If either stored delta is missing, CalcDelta replaces both with calibration
                // averages, even the one that was stored.
                if (DeltaA == null || DeltaB == null)
                {
                    CalcDelta();
                }
                foreach (DmtItem dmtItem in ElabDmt.DmtList)
                {
                    // Zabs is the test's Zabs minus the depth: 120.0 and 3.4 give 116.6.
                    DmtItems.Add(new DmtElabItem()
                    {
                        Depth = dmtItem.Depth,
                        Zabs = CurrentTest.Zabs - dmtItem.Depth,
                        A = dmtItem.A == null ? (double?)null : (double)dmtItem.A,
                        B = dmtItem.B == null ? (double?)null : (double)dmtItem.B,
                        C = dmtItem.C == null ? (double?)null : (double)dmtItem.C,
                        TimeA = dmtItem.TimeA,
                        TimeB = dmtItem.TimeB,
                        TimeStart = dmtItem.TimeStart,
                        Thrust = dmtItem.Thrust,
                        DeltaA = dmtItem.DeltaA == null ? (double?)null : (double)dmtItem.DeltaA,
                        DeltaB = dmtItem.DeltaB == null ? (double?)null : (double)dmtItem.DeltaB,
                    });
                }
            }
            else
            {
                // With no current test the rows stay empty and ElabDmt is a new Dmt, which the
                // later steps read.
                ElabDmt = new Dmt();
            }
            InputPressureUM = "kPa";
            this.Gamma = CurrentTest == null ? null : new Gamma(CurrentTest.Gamma, ElabDmt.GammaTop);
            // With automatic gamma, the stored top value is shown. Otherwise GammaTop becomes
            // null, and if that is a change the setter writes 0 back to ElabDmt.GammaTop.
            GammaTop = IsGammaAuto ? (double?)ElabDmt.GammaTop : null;
            ShowC = ElabDmt.DmtList.Exists(x => x.C != null);
            ShowSigma = ReportDataSource.CurrentOptions.DmtOptions.ShowSigma;
            ShowVsDmt = ReportDataSource.CurrentOptions.VsOptions.ShowVsDMT && CurrentTest != null && (CurrentTest.IsVsActive == 0 || !CurrentTest.HasVs);

            // One full computation over the filled rows. Subscribing only after this call means
            // any change ElabDmt raises during it does not start a second Elab.
            ElabDmt.Elab(ReportDataSource.CurrentTest, DmtItems, DeltaA, DeltaB);
            ElabDmt.PropertyChanged += ElabDmt_PropertyChanged;
            // A fresh load is reported as unchanged.
            IsDirty = false;
        }

        /// <summary>
        /// Checks both header deltas in one box. It returns false only when a warning was shown
        /// with OK and Cancel (isRes true) and the user did not pick OK. With no warning the result
        /// stays OK, so it returns true. Delta A 4 and Delta B 130 both appear in the same message.
        /// </summary>
        internal bool CheckDeltaADeltaBRange(bool isRes = false)
        {
            bool res = true;
            MessageBoxResult MessageBoxResult = MessageBoxResult.OK;
            double minDeltaAkpa = 5;
            double maxDeltaAkpa = 50;

            double minDeltaBkpa = 5;
            double maxDeltaBkpa = 120;
            string DeltaARangeMessage = string.Format("({0} - {1}) kPa", minDeltaAkpa, maxDeltaAkpa);
            string DeltaBRangeMessage = string.Format("({0} - {1}) kPa", minDeltaBkpa, maxDeltaBkpa);
            string message = string.Empty;
            MessageBoxButton mbButton = isRes ? MessageBoxButton.OKCancel : MessageBoxButton.OK;
            List<string> messageList = new List<string>();
            if (DeltaA != null)
            {
                if (DeltaA < minDeltaAkpa || DeltaA > maxDeltaAkpa)
                {
                    messageList.Add("Delta A is outside the usual range " + DeltaARangeMessage);
                }
            }
            if(DeltaB != null)
            {
                if (DeltaB < minDeltaBkpa || DeltaB > maxDeltaBkpa)
                {
                    messageList.Add("Delta B is outside the usual range " + DeltaBRangeMessage);
                }
            }
            if(messageList.Count  > 0)
            {
                message = string.Join("\n", messageList);
                message += "\n\nDMT processing will produce unreliable results if you choose to use this value";
                // The save question is added only when Cancel is offered.
                if (isRes)
                {
                    message += "\nDo you save anyway?";
                }                
                MessageBoxResult = MessageBox.Show(message, "Warning",
                                mbButton, MessageBoxImage.Warning);
            }
            if (MessageBoxResult == MessageBoxResult.OK)
            {
                res = true;
            }
            else
            {
                res = false;
            }
            return res;
        }

        /// <summary>
        /// Rebuilds ElabDmt.DmtList from the rows and decides whether the header deltas are stored.
        /// It then saves through ReportDataSource.SaveDmt and puts back the deltas shown on screen.
        /// </summary>
        public void SaveElabDmt()
        {
            ElabDmt.DmtList = new List<DmtItem>();
            double? delA = DeltaA;
            double? delB = DeltaB;
            foreach (DmtElabItem dmtElabItem in DmtItems)
            {
                DmtItem item = new DmtItem { Depth = dmtElabItem.Depth };
                // Row values are rounded with Math.Round, which takes halves to the even number:
                // 101.5 becomes 102, 102.5 also becomes 102, and 12.7 becomes 13.
                item.A = dmtElabItem.A == null ? (int?)null : (int)Math.Round((double)dmtElabItem.A);
                item.B = dmtElabItem.B == null ? (int?)null : (int)Math.Round((double)dmtElabItem.B);
                item.C = dmtElabItem.C == null ? (int?)null : (int)Math.Round((double)dmtElabItem.C);
                item.TimeA = dmtElabItem.TimeA;
                item.TimeB = dmtElabItem.TimeB;
                item.TimeStart = dmtElabItem.TimeStart;
                item.Thrust = dmtElabItem.Thrust;
                item.DeltaA = dmtElabItem.DeltaA == null ? (int?)null : (int)Math.Round((double)dmtElabItem.DeltaA);
                item.DeltaB = dmtElabItem.DeltaB == null ? (int?)null : (int)Math.Round((double)dmtElabItem.DeltaB);

                ElabDmt.DmtList.Add(item);
            }

            // Header deltas are dropped only when SaveDeltaFlag is false and no row has its own
            // delta. Otherwise they are stored.
            if(!SaveDeltaFlag && !ElabDmt.DmtList.Any(x => x.DeltaA != null || x.DeltaB != null))
            {
                // These assignments go through the DeltaA and DeltaB setters, so if the values
                // were not already null they run Elab again and set SaveDeltaFlag.
                DeltaB = DeltaA = null;
                ElabDmt.DeltaB = ElabDmt.DeltaA = null;
            }
            else
            {
                // A plain cast cuts the header deltas instead of rounding them: 12.7 is stored as
                // 12, whereas a row delta of 12.7 is saved as 13.
                ElabDmt.DeltaA = DeltaA == null ? (int?)null : (int)((double)DeltaA);
                ElabDmt.DeltaB = DeltaB == null ? (int?)null : (int)((double)DeltaB);
            }
            string message = string.Empty;
            ReportDataSource.SaveDmt(ElabDmt);
            // The unit weights worked out from the DMT are worked out again from what was saved.
            MainViewModel.GammaDMT = null;

            // Restores the values from before the save, so the screen and later Elab runs keep
            // using them even when the stored ones were cleared.
            DeltaA = delA;
            DeltaB = delB;

            IsDirty = false;
            // The table itself counts as saved, but the main view model is marked dirty and the
            // chart cache is reset.
            MainViewModel.SetDirtyBit(true);
            Sdmt.View.Charts.Box.ResetChartCache(false);
        }
        /// <summary>
        /// Only raises the flag. The values are written at the next SaveElabDmt.
        /// </summary>
        public void SaveDelta()
        {
            SaveDeltaFlag = true;
        }
        /// <summary>
        /// Clears each row's own deltas and refills the header ones from calibration. The flag is
        /// cleared last because CalcDelta's assignments to DeltaA and DeltaB set it again.
        /// </summary>
        public void ResetDelta()
        {
            foreach(DmtElabItem item in DmtItems)
            {
                item.DeltaB = item.DeltaA = null;
            }
            CalcDelta();
            SaveDeltaFlag = false;
        }
        /// <summary>
        /// Averages the calibration deltas and rounds to two decimals: Delta A readings 12, 13 and
        /// 15 give 13.33. With no calibration or an empty list, both become 0.
        /// </summary>
        void CalcDelta()
        {
            CalibrazioneDmt dmtCbr = ReportDataSource.LoadDmtCalibration();
            if(dmtCbr != null && dmtCbr.Calibrazioni.Count > 0)
            {
                DeltaA = Math.Round(dmtCbr.Calibrazioni.Average(x => x.DeltaA), 2);
                DeltaB = Math.Round(dmtCbr.Calibrazioni.Average(x => x.DeltaB), 2);
            }
            else
            {
                DeltaB = DeltaA = 0;
            }
        }

        /// <summary>
        /// Writes a bold, centred header row, then one row per item from row 1. A null value leaves
        /// its cell blank, but the column index still advances, so each value stays under its
        /// header.
        /// </summary>
        public Workbook ExportDmtItems()
        {
            Workbook workbook = new Workbook();
            Worksheet worksheet = workbook.Worksheets.Add();
            worksheet.Name = Testi.Dmt;

            // The layout follows CurrentOptions.DmtOptions.HasThrust, not this view model's
            // HasThrust, so both must agree with the header list chosen here.
            string[] columnHeaders = ReportDataSource.CurrentOptions.DmtOptions.HasThrust ? columnHeadersThrust : columnHeadersNoThrust;

            int row = 0;
            worksheet.Cells[row, 0, row, columnHeaders.Length - 1].SetIsBold(true);
            for (int i = 0; i < columnHeaders.Length; i++)
            {
                worksheet.Cells[row, i].SetValue(columnHeaders[i]);
                worksheet.Cells[row, i].SetHorizontalAlignment(RadHorizontalAlignment.Center);
            }
            row++;

            for (int i = 0; i < DmtItems.Count; i++)
            {
                int col = 0;
                DmtElabItem item = DmtItems[i];
                // Depth and Zabs are always written, to one decimal. A, B, C and P0 to P2 are
                // rounded to whole numbers, halves to even.
                worksheet.Cells[row + i, col].SetValue(Math.Round(item.Depth, 1));
                col++;
                worksheet.Cells[row + i, col].SetValue(Math.Round(item.Zabs, 1)); col++;
                if (ReportDataSource.CurrentOptions.DmtOptions.HasThrust)
                {
                    if (item.Thrust != null)
                    {
                        worksheet.Cells[row + i, col].SetValue(Math.Round(((double)item.Thrust), 2));
                    }                    
                    col++;
                }
                if (item.DeltaA != null)
                {
                    worksheet.Cells[row + i, col].SetValue(Math.Round(((double)item.DeltaA), 2));
                }   
                col++;
                if (item.DeltaB != null)
                {
                    worksheet.Cells[row + i, col].SetValue(Math.Round(((double)item.DeltaB), 2));
                }   
                col++;
                if (item.A != null)
                {
                    worksheet.Cells[row + i, col].SetValue(Math.Round(((double)item.A)));
                }
                col++;
                if (item.B != null)
                {
                    worksheet.Cells[row + i, col].SetValue(Math.Round(((double)item.B)));
                }
                col++;

                if (item.C != null)
                {
                    worksheet.Cells[row + i, col].SetValue(Math.Round(((double)item.C)));                
                }
                col++;
                worksheet.Cells[row + i, col].SetValue(Math.Round(item.Gamma, 1));
                col++;
                worksheet.Cells[row + i, col].SetValue(Math.Round(item.SigmaV));
                col++;
                worksheet.Cells[row + i, col].SetValue(Math.Round(item.SigmaEff));
                col++;
                worksheet.Cells[row + i, col].SetValue(Math.Round(item.Uo, 1));
                col++;

                if (item.P0 != null)
                {
                    worksheet.Cells[row + i, col].SetValue(Math.Round(((double)item.P0)));
                }
                col++;
                if (item.P1 != null)
                {
                    worksheet.Cells[row + i, col].SetValue(Math.Round(((double)item.P1)));  
                }
                col++;
                if (item.P2 != null)
                {
                    worksheet.Cells[row + i, col].SetValue(Math.Round(((double)item.P2)));  
                }
                col++;
                if (item.Id != null)
                {
                    worksheet.Cells[row + i, col].SetValue(Math.Round(((double)item.Id), 2));  
                }
                col++;
                if (item.Ed != null)
                {
                    worksheet.Cells[row + i, col].SetValue(Math.Round(((double)item.Ed), 1));  
                }
                col++;
                if (item.Kd != null)
                {
                    worksheet.Cells[row + i, col].SetValue(Math.Round(((double)item.Kd), 1));  
                }
                col++;
                if (item.Ud != null)
                {
                    worksheet.Cells[row + i, col].SetValue(Math.Round(((double)item.Ud), 2));  
                }
                col++;
                if (item.M != null)
                {
                    worksheet.Cells[row + i, col].SetValue(Math.Round(((double)item.M), 1));  
                }
                col++;
                if (item.Su != null)
                {
                    worksheet.Cells[row + i, col].SetValue(Math.Round(((double)item.Su)));  
                }
                col++;
                if (item.PhiPk != null)
                {
                    worksheet.Cells[row + i, col].SetValue(Math.Round(((double)item.PhiPk), 1));  
                }
                col++;
                if (item.Ko != null)
                {
                    worksheet.Cells[row + i, col].SetValue(Math.Round(((double)item.Ko), 2));  
                }
                col++;
                if (item.SigmaH != null)
                {
                    worksheet.Cells[row + i, col].SetValue(Math.Round(((double)item.SigmaH), 1));  
                }
                col++;
                if (item.SigmaTotalH != null)
                {
                    worksheet.Cells[row + i, col].SetValue(Math.Round(((double)item.SigmaTotalH), 1));
                }
                col++;
                if (item.Ocr != null)
                {
                    worksheet.Cells[row + i, col].SetValue(Math.Round(((double)item.Ocr), 1));  
                }
                col++;
                worksheet.Cells[row + i, col].SetValue(item.SoilDescription.ToUpper());
                col++;
                
                // The four extra thrust columns come after the soil description, matching the end
                // of columnHeadersThrust.
                if (ReportDataSource.CurrentOptions.DmtOptions.HasThrust)
                {
                    if(item.PhiAx != null)
                    {
                        worksheet.Cells[row + i, col].SetValue(Math.Round(((double)item.PhiAx), 1));  
                    }                    
                    col++;
                    if(item.PhiPs != null)
                    {
                        worksheet.Cells[row + i, col].SetValue(Math.Round(((double)item.PhiPs), 1));  
                    }
                    col++;
                    if(item.KoQD != null)
                    {
                        worksheet.Cells[row + i, col].SetValue(Math.Round(((double)item.KoQD), 1));  
                    }                    
                    col++;
                    if (item.OcrQD != null)
                    {
                        worksheet.Cells[row + i, col].SetValue(Math.Round(((double)item.OcrQD), 1));  
                    }
                    col++;
                }
            }
            // Widths are fitted over the header span once all rows are written.
            worksheet.Columns[0, columnHeaders.Length - 1].AutoFitWidth();
            return workbook;
        }

        #region IDisposable Members

        public void Dispose()
        {            
        }

        #endregion
    }
}
