/*
 * Drives the true-interval velocity screen for one wave type, P or S, chosen when the view model
 * is constructed. LoadSerialsAndData and LoadVsAcquire read the acquired seismograms and the
 * stored processings from ReportDataSource and merge them into a depth-grouped strike list,
 * working out G0, Rho and the DMT results on the way. Selecting a strike loads it into
 * CurrSismogramma and pushes its stored parameters into the bound properties while isLoading is
 * set; ElabSeismogram then rebuilds the three plot series and the velocity. Cut-window edits mark
 * the view dirty. They are saved by OkWindowChange or on moving to another strike, or undone by
 * CancelWindowChange. The Set* and Edit* methods change one or many strikes, save, refill the
 * parent depth row and send a grid refresh message.
 */
using ExtensionMethods;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Sdmt.BusinessObjects;
using Sdmt.Classes;
using Sdmt.Model;
using Sdmt.View;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Sdmt.ViewModel
{
    /// <summary>
    /// Nearly all state lives in shared mutable fields. CurrSismogramma, CurrentRow and currElabTI
    /// describe the strike last loaded, and the looping editors reassign all three per strike.
    /// After any call they therefore refer to whichever strike that call handled last, or to the
    /// one it reselects at the end. IsDirty and RaisePropertyChanged are inherited, since they are
    /// used here but not declared.
    /// </summary>
    public class VxElabViewModel : MyViewModelBase
    {
        /// <summary>
        /// Starting values only; the constructor sets both bounds again from the wave type before
        /// any of them is read.
        /// </summary>
        private double Vmin = 30;
        private double Vmax = 3000;
        /// <summary>
        /// Half-heights of the recorded and rephased plot axes. ElabSeismogram uses 130 both as the
        /// fallback when no sample has a value and as the cap after rounding up.
        /// </summary>
        private int recordedMax = 130;
        private int rephasedMax = 130;

        /// <summary>
        /// Codes shown before any strike is loaded. SelectStrike and DisplayRow replace them with
        /// the codes stored in the strike's ElabParams.
        /// </summary>
        private int filterType = 5;
        private int cutWindowType = 4;
        private double maxTime = 140;
        private bool showGrid = true;
        private bool showWindowing = true;
        private string graphBackgroundColor = "White";
        private bool isEnable = true;
        /// <summary>
        /// When false, SelectStrike reuses the seismogram already held in CurrSismogramma instead
        /// of loading the selected strike's file. The setter raises no change notification.
        /// </summary>
        private bool loadReportData = true;
        /// <summary>
        /// These defaults are the same fixed pair that FactorEd assigns when it is set to exactly
        /// 34.7.
        /// </summary>
        private double coeffA = 1.05;
        private double coeffB = 0.05;
        private double factorEd = 34.7;

        /// <summary>
        /// Null means the loaded Dmt had no value. MergeVsData then fills both from CalcDelta.
        /// </summary>
        private double? deltaB;
        private double? deltaA;
        private bool hasThrust;
        private Model.Dmt elabDmt;
        /// <summary>
        /// Only the GammaTop setter changes this. Its value is handed to the Gamma built in
        /// MergeVsData, so a new value takes effect on the next LoadVsAcquire.
        /// </summary>
        private double gammaTop;
        /// <summary>
        /// These fields hold the strike lists and processings of this instance, so the P-wave and
        /// S-wave instances each keep their own.
        /// </summary>
        private List<SeismicData> vsAcquire;
        private double sensorDistB;
        private ListaElaborazioniTrueInterval tiElab;
        private ObservableCollection<ElabTIListItem> tiElabList;
        private ObservableCollection<ElabTIMainListItem> tiElabMainList;
        private string strWave;

        public Model.SeismicData CurrSismogramma;
        /// <summary>
        /// Stored processing record of the current strike. Edits reach the saved data only once its
        /// ElabParams, DeltaS and DeltaT have been copied here and SaveElabTI has run on TiElab.
        /// </summary>
        private SismogrammaTrueInterval currElabTI;
        /// <summary>
        /// Grid row of the current strike. Its Vs and Selection are what the grid shows, and each
        /// method that changes them copies the same change into the matching TiElab record by hand.
        /// </summary>
        public ElabTIListItem CurrentRow;
        private bool buttonEnabled;
        private bool buttonSensorsDistanceEnable;
        private ObservableCollection<DmtElabItem> dmtItems;
        private ObservableCollection<ObservableCollection<SensorSample>> plotItems;
        private ObservableCollection<ObservableCollection<SensorSample>> plotFilterItems;
        private ObservableCollection<ObservableCollection<SensorSample>> plotRephaseItems;

        /// <summary>
        /// Unlike most properties here, DeltaB and DeltaA raise no PropertyChanged, so a binding
        /// picks up a new value only when it reads again.
        /// </summary>
        public double? DeltaB
        {
            get => deltaB; set
            {
                if (deltaB != value)
                {
                    deltaB = value;
                }
            }
        }

        public double? DeltaA
        {
            get => deltaA;
            set
            {
                if (deltaA != value)
                {
                    deltaA = value;
                }
            }
        }

        public bool HasThrust
        {
            get => hasThrust; set
            {
                if (hasThrust != value)
                {
                    hasThrust = value;
                    RaisePropertyChanged("HasThrust");
                }
            }
        }

        public Model.Dmt ElabDmt
        {
            get => elabDmt; set
            {
                if (elabDmt != value)
                {
                    elabDmt = value;
                    RaisePropertyChanged("ElabDmt");
                }
            }
        }

        public double GammaTop
        {
            get => gammaTop;
            set
            {
                if (gammaTop != value)
                {
                    gammaTop = value;
                    RaisePropertyChanged("GammaTop");
                }
            }
        }


        public List<SeismicData> VsAcquire
        {
            get => vsAcquire;
            set
            {
                if (vsAcquire != value)
                {
                    vsAcquire = value;
                    RaisePropertyChanged("VsAcquire");
                }
            }
        }

        public double SensorDistB
        {
            get => sensorDistB;
            set
            {
                if (sensorDistB != value)
                {
                    sensorDistB = value;
                    RaisePropertyChanged("SensorDistB");
                }
            }
        }

        public ListaElaborazioniTrueInterval TiElab
        {
            get => tiElab;
            set
            {
                if (tiElab != value)
                {
                    tiElab = value;
                    RaisePropertyChanged("TiElab");
                }
            }
        }

        public ObservableCollection<ElabTIListItem> TiElabList
        {
            get => tiElabList;
            set
            {
                if (tiElabList != value)
                {
                    tiElabList = value;
                    RaisePropertyChanged("TiElabList");
                }
            }
        }

        public ObservableCollection<ElabTIMainListItem> TiElabMainList
        {
            get => tiElabMainList;
            set
            {
                if (tiElabMainList != value)
                {
                    tiElabMainList = value;
                    // An empty list switches off the sensor-distance button. A non-empty list
                    // leaves the button as it is; SelectStrike switches it back on once a
                    // seismogram has loaded.
                    if (tiElabMainList.Count == 0)
                    {
                        ButtonSensorsDistanceEnable = false;
                    }
                    RaisePropertyChanged("TiElabMainList");
                }
            }
        }

        public bool ButtonEnabled
        {
            get => buttonEnabled;
            set
            {
                if (buttonEnabled != value)
                {
                    buttonEnabled = value;
                    RaisePropertyChanged("ButtonEnabled");
                }
            }
        }

        public bool ButtonSensorsDistanceEnable
        {
            get => buttonSensorsDistanceEnable;
            set
            {
                if (buttonSensorsDistanceEnable != value)
                {
                    buttonSensorsDistanceEnable = value;
                    RaisePropertyChanged("ButtonSensorsDistanceEnable");
                }
            }
        }

        public ObservableCollection<DmtElabItem> DmtItems
        {
            get => dmtItems;
            set
            {
                if (dmtItems != value)
                {
                    dmtItems = value;
                    RaisePropertyChanged("DmtItems");
                }
            }
        }


        /// <summary>
        /// RecordedMin is raised too, because the axis is symmetric: RecordedMax 60 gives the range
        /// -60..60. The same holds for RephasedMax and RephasedMin.
        /// </summary>
        public int RecordedMax { get => recordedMax; set { if (recordedMax != value) { recordedMax = value; RaisePropertyChanged("RecordedMax"); RaisePropertyChanged("RecordedMin"); } } }
        public int RecordedMin => -RecordedMax;
        public int RephasedMax
        {
            get => rephasedMax;
            set
            {
                if (rephasedMax != value)
                {
                    rephasedMax = value;
                    RaisePropertyChanged("RephasedMax");
                    RaisePropertyChanged("RephasedMin");
                }
            }
        }
        public int RephasedMin => -RephasedMax;

        public ObservableCollection<ObservableCollection<SensorSample>> PlotItems
        {
            get => plotItems;
            set
            {
                if (plotItems != value)
                {
                    plotItems = value;
                    RaisePropertyChanged("PlotItems");
                }
            }
        }

        public ObservableCollection<ObservableCollection<SensorSample>> PlotFilterItems
        {
            get => plotFilterItems;
            set
            {
                if (plotFilterItems != value)
                {
                    plotFilterItems = value;
                    RaisePropertyChanged("PlotFilterItems");
                }
            }
        }
        public int FilterType
        {
            get => filterType;
            set
            {
                if (filterType != value)
                {
                    filterType = value;
                    RaisePropertyChanged("FilterType");
                }
            }
        }

        /// <summary>
        /// MergeVsData and SetModify also use this list to build the filter label shown in the
        /// grid.
        /// </summary>
        public List<SelectItem> FilterTypeOptions => Constants.FilterTypeOptions;

        public ObservableCollection<ObservableCollection<SensorSample>> PlotRephaseItems
        {
            get => plotRephaseItems;
            set
            {
                if (plotRephaseItems != value)
                {
                    plotRephaseItems = value;
                    RaisePropertyChanged("PlotRephaseItems");
                }
            }
        }


        /// <summary>
        /// Snapshot of the four cut and rephase values, taken by the first edit made while neither
        /// loading nor dirty. CancelWindowChange restores it. While IsDirty stays true, later edits
        /// do not overwrite it, so it keeps the state from before the whole edit session.
        /// </summary>
        private int cutWindowTypeOrig;
        private double? cutParamMinOrig;
        private double? cutParamMaxOrig;
        private int rephaseTypeOrig;
        /// <summary>
        /// Set while stored parameters are pushed into the bound properties, so the setters neither
        /// take a snapshot, re-elaborate nor mark the view dirty. SelectStrike and DisplayRow set
        /// it before the load and clear it after ElabSeismogram.
        /// </summary>
        private bool isLoading;

        public int CutWindowType
        {
            get => cutWindowType;
            set
            {
                if (cutWindowType != value)
                {
                    // The snapshot is taken before the field changes, so it records the values the
                    // user started from, not the first new one.
                    if (!isLoading && !IsDirty)
                    {
                        cutWindowTypeOrig = cutWindowType;
                        cutParamMinOrig = cutParamMin;
                        cutParamMaxOrig = cutParamMax;
                        rephaseTypeOrig = rephaseType;
                    }
                    cutWindowType = value;
                    RaisePropertyChanged("CutWindowType");
                    // A new window type marks the view dirty but does not re-run ElabSeismogram.
                    // The code reaches ElabParams on the next elaboration, which copies
                    // CutWindowType in.
                    if (!isLoading)
                    {
                        IsDirty = true;
                    }
                }
            }
        }

        private double? cutParamMin;
        public double? CutParamMin
        {
            get => cutParamMin;
            set
            {
                if (cutParamMin != value)
                {
                    if (!isLoading && !IsDirty)
                    {
                        cutWindowTypeOrig = cutWindowType;
                        cutParamMinOrig = cutParamMin;
                        cutParamMaxOrig = cutParamMax;
                        rephaseTypeOrig = rephaseType;
                    }
                    cutParamMin = value;
                    RaisePropertyChanged("CutParamMin");
                    if (!isLoading)
                    {
                        // ElabSeismogram(true) copies the non-null bounds into ElabParams before
                        // elaborating, so the plots and Vs follow each typed value. IsDirty is set
                        // afterwards, so a failure inside ElabSeismogram is logged there and the
                        // edit still counts as pending.
                        ElabSeismogram(true);
                        IsDirty = true;
                    }
                }
            }
        }

        private double? cutParamMax;
        public double? CutParamMax
        {
            get => cutParamMax;
            set
            {
                if (cutParamMax != value)
                {
                    if (!isLoading && !IsDirty)
                    {
                        cutWindowTypeOrig = cutWindowType;
                        cutParamMinOrig = cutParamMin;
                        cutParamMaxOrig = cutParamMax;
                        rephaseTypeOrig = rephaseType;
                    }
                    cutParamMax = value;
                    RaisePropertyChanged("CutParamMax");
                    if (!isLoading)
                    {
                        ElabSeismogram(true);
                        IsDirty = true;
                    }
                }
            }
        }

        private int rephaseType;
        public int RephaseType
        {
            get => rephaseType;
            set
            {
                if (rephaseType != value)
                {
                    if (!isLoading && !IsDirty)
                    {
                        cutWindowTypeOrig = cutWindowType;
                        cutParamMinOrig = cutParamMin;
                        cutParamMaxOrig = cutParamMax;
                        rephaseTypeOrig = rephaseType;
                    }
                    // The rephase type takes a snapshot like the other three, but it neither
                    // re-elaborates nor sets IsDirty. The new code is used on the next
                    // elaboration.
                    rephaseType = value;
                    RaisePropertyChanged("RephaseType");
                }
            }
        }

        public double MaxTime
        {
            get => maxTime;
            set
            {
                if (maxTime != value)
                {
                    maxTime = value;
                    RaisePropertyChanged("MaxTime");
                }
            }
        }

        private bool saveButtonEnabled;
        public bool SaveButtonEnabled
        {
            get => saveButtonEnabled;
            set
            {
                if (saveButtonEnabled != value)
                {
                    saveButtonEnabled = value;
                    RaisePropertyChanged("SaveButtonEnabled");
                }
            }
        }

        private string notes;
        public string Notes
        {
            get => notes;
            set
            {
                if (notes != value)
                {
                    notes = value;
                    RaisePropertyChanged("Notes");
                }
            }
        }
        private double? vs;
        public double? Vs
        {
            get => vs;
            set
            {
                if (vs != value)
                {

                    if (value == null)
                    {
                        ButtonEnabled = false;
                    }
                    else
                    {
                        // ButtonEnabled follows whether a velocity is present. ElabSeismogram
                        // clears Vs when the result is out of range, which also turns the button
                        // off.
                        ButtonEnabled = true;
                    }
                    vs = value;
                    RaisePropertyChanged("Vs");
                }
            }
        }
        private ListaInclinazioni listaInclinazioni;
        public ListaInclinazioni ListaInclinazioni
        {
            get => listaInclinazioni;
            set
            {
                if (listaInclinazioni != value)
                {
                    listaInclinazioni = value;
                    RaisePropertyChanged("ListaInclinazioni");
                }
            }
        }

        private bool showHammerDist;
        public bool ShowHammerDist
        {
            get => showHammerDist;
            set
            {
                if (showHammerDist != value)
                {
                    showHammerDist = value;
                    RaisePropertyChanged("ShowHammerDist");
                }
            }
        }

        public bool ShowGrid
        {
            get => showGrid;
            set
            {
                if (showGrid != value)
                {
                    showGrid = value;
                    RaisePropertyChanged("ShowGrid");
                }
            }
        }
        public bool ShowWindowing
        {
            get => showWindowing;
            set
            {
                if (showWindowing != value)
                {
                    showWindowing = value;
                    RaisePropertyChanged("ShowWindowing");
                }
            }
        }

        private bool graphBackground;
        public bool GraphBackground
        {
            get => graphBackground;
            set
            {
                if (graphBackground != value)
                {
                    graphBackground = value;
                    RaisePropertyChanged("GraphBackground");
                }
            }
        }

        public string GraphBackgroundColor
        {
            get => graphBackgroundColor;
            set
            {
                if (graphBackgroundColor != value)
                {
                    graphBackgroundColor = value;
                    RaisePropertyChanged("GraphBackgroundColor");
                }
            }
        }

        public bool IsEnable
        {
            get => isEnable;
            set
            {
                if (isEnable != value)
                {
                    isEnable = value;
                    RaisePropertyChanged("IsEnable");
                }
            }
        }

        public bool LoadReportData
        {
            get => loadReportData;
            set
            {
                if (loadReportData != value)
                {
                    loadReportData = value;
                }
            }
        }

        private RelayCommand loadedCommand;
        /// <summary>
        /// Each command is created on first read and then cached, so every binding to it shares one
        /// instance.
        /// </summary>
        public RelayCommand LoadedCommand =>
            loadedCommand ?? (loadedCommand = new RelayCommand(LoadSerialsAndData));

        private RelayCommand editSensorsDistanceCommand;
        public RelayCommand EditSensorsDistanceCommand => editSensorsDistanceCommand ?? (editSensorsDistanceCommand = new RelayCommand(EditSensorsDistanceForAll));

        private RelayCommand editHammerDistanceCommand;
        public RelayCommand EditHammerDistanceCommand => editHammerDistanceCommand ?? (editHammerDistanceCommand = new RelayCommand(EditHammerDistanceForAll));

        public RelayCommand LoadVsAcquireCommand { get; private set; }

        public RelayCommand SaveVsAcquireCommand { get; private set; }

        private RelayCommand<object> selectStrikeCommand;

        /// <summary>
        /// CanExecute rejects null, so the event handler below never receives a null argument.
        /// </summary>
        public RelayCommand<object> SelectStrikeCommand => selectStrikeCommand ?? (selectStrikeCommand = new RelayCommand<object>(p => SelectStrike(p), p => p != null));

        /// <summary>
        /// Handles the grid's selection event. If the view is dirty, it first writes back the edits
        /// for the strike being left, and then loads the newly selected strike.
        /// </summary>
        private void SelectStrike(object e)
        {
            var selectionChangeEventArgs = (Telerik.Windows.Controls.SelectionChangeEventArgs)e;
            // Only a SelectionChanged event with at least one added item goes on. A pure
            // deselection has no added items and leaves all state unchanged.
            if (selectionChangeEventArgs.RoutedEvent.Name == "SelectionChanged")  
            {
                if (((Telerik.Windows.Controls.SelectionChangeEventArgs)e).AddedItems.Count > 0)
                {
                    // Before moving to the new strike, pending edits to the old one are written
                    // back and saved, but only when its velocity is within Vmin..Vmax. Otherwise the
                    // edits are dropped without notice.
                    if (IsDirty)
                    {
                        currElabTI = TiElab.FindById(CurrentRow.ID);
                        if (currElabTI != null && CurrentRow != null && Vs != null && Vs >= Vmin && Vs <= Vmax)
                        {
                            CurrentRow.Vs = Vs;
                            currElabTI.DeltaS = CurrSismogramma.DeltaS;
                            currElabTI.DeltaT = CurrSismogramma.DeltaT;

                            currElabTI.ElabParams.Window.Code = CutWindowType;
                            currElabTI.ElabParams.Window.P1 = CutParamMin;
                            currElabTI.ElabParams.Window.P2 = CutParamMax;
                            currElabTI.ElabParams.Rephase.Code = RephaseType;
                            ElabTIMainListItem parent = TiElabMainList.FindParent(CurrentRow);
                            if (parent != null)
                            {
                                parent.Fill(TiElab);
                            }
                            ReportDataSource.SaveElabTI(TiElab, strWave);
                            RefreshGridMessage message = new RefreshGridMessage() { Content = "StrikesGrid" };
                            Messenger.Default.Send(message);
                        }
                    }
                    // Only the first added item is used. Only an item whose type is exactly
                    // ElabTIListItem loads a strike; any other item is ignored.
                    object p = ((Telerik.Windows.Controls.SelectionChangeEventArgs)e).AddedItems.First();
                    if (p.GetType() == typeof(ElabTIListItem))
                    {
                        SelectStrike((ElabTIListItem)p);
                    }
                }
            }
        }

        /// <summary>
        /// Clears IsDirty on entry, so a caller that wants to keep pending edits must save them
        /// first, as the event overload does. With a null row, IsEnable is left false and nothing
        /// is loaded.
        /// </summary>
        public void SelectStrike(ElabTIListItem currentRow)
        {
            IsDirty = false;
            IsEnable = false;
            if (currentRow != null)
            {
                // A strike whose selection is "i" or "n" is shown read-only. Its cut bounds are
                // then forced to 0 below instead of being taken from the stored parameters.
                IsEnable = (currentRow.Selection != "i" && currentRow.Selection != "n");
                CurrentRow = currentRow;
                // With LoadReportData false, the previous CurrSismogramma is kept. The processing
                // lookup and the plots below then use that seismogram, not the one named by the
                // row's ID.
                if (LoadReportData)
                {
                    CurrSismogramma = ReportDataSource.LoadSismogramma(currentRow.ID, strWave, false);
                }
                if ((CurrSismogramma != null) )
                {
                    ButtonSensorsDistanceEnable = true;
                }

                // S waves find their processing by the strike depth Zs. P waves find it by searching
                // every processing for the file number, since depth is not used as the key for
                // them.
                ElaborazioneTrueInterval elabTI = CurrSismogramma == null ? null : strWave == "S" ? TiElab.Processings.FirstOrDefault(x => x.Z == CurrSismogramma.Zs) : GetItemWaveP(TiElab, CurrSismogramma);

                if (elabTI != null)
                {
                    // If no processing is found, currElabTI keeps the record of the previous
                    // strike.
                    currElabTI = elabTI.Sismogrammi.FirstOrDefault(x => x.FileNumber == currentRow.ID);
                }

                if (CurrSismogramma != null)
                {
                    if (CurrSismogramma.SismoSamples.Count > 0)
                    {
                        // The row's stored parameters replace the ones read with the seismogram,
                        // so the grid's saved settings drive the elaboration.
                        CurrSismogramma.ElabParams = currentRow.ElabParams;

                        isLoading = true;
                        FilterType = CurrSismogramma.ElabParams.Filter.Code;
                        CutWindowType = CurrSismogramma.ElabParams.Window.Code;
                        if (IsEnable)
                        {
                            CutParamMin = CurrSismogramma.ElabParams.Window.P1;
                            CutParamMax = CurrSismogramma.ElabParams.Window.P2;
                        }
                        else
                        {
                            CutParamMin = 0;
                            CutParamMax = 0;
                        }

                        RephaseType = CurrSismogramma.ElabParams.Rephase.Code;

                        // Data preparation and means run before ElabSeismogram. Because the
                        // setters above did nothing while isLoading was set, this single call is
                        // the only elaboration of the load.
                        CurrSismogramma.PrepareElabData();
                        CurrSismogramma.CalcMeansAndVoltage();
                        ElabSeismogram();
                        isLoading = false;
                    }
                }
            }
        }

        /// <summary>
        /// Scans the processings in list order and returns the first one that holds a seismogram
        /// whose FileNumber equals the seismogram's ID. It returns null when none matches,
        /// including when Processings is empty.
        /// </summary>
        private ElaborazioneTrueInterval GetItemWaveP(ListaElaborazioniTrueInterval tiElab, SeismicData currSismogramma)
        {
            int id = currSismogramma.ID;
            ElaborazioneTrueInterval elTi = null;

            foreach (ElaborazioneTrueInterval eti in tiElab.Processings)
            {
                SismogrammaTrueInterval sti = eti.Sismogrammi.FirstOrDefault(x => x.FileNumber == id);
                if (sti != null)
                {
                    return eti;
                }
            }

            return elTi;
        }

        private RelayCommand<object> rowDetailsVisibilityChangedCommand;
        public RelayCommand<object> RowDetailsVisibilityChangedCommand => rowDetailsVisibilityChangedCommand ?? (rowDetailsVisibilityChangedCommand = new RelayCommand<object>(p => RowDetailsVisibilityChanged(p), p => p != null));

        /// <summary>
        /// Acts only when row details open and the details element is exactly a RadGridView with a
        /// selected row. CurrentRow is set before DisplayRow because DisplayRow loads the
        /// seismogram by CurrentRow.ID and uses its argument only for a null check.
        /// </summary>
        private void RowDetailsVisibilityChanged(object e)
        {
            var eventArgs = e as Telerik.Windows.Controls.GridView.GridViewRowDetailsEventArgs;
            if (eventArgs.Visibility == Visibility.Visible)
            {
                if (eventArgs.DetailsElement.GetType() == typeof(Telerik.Windows.Controls.RadGridView))
                {
                    Telerik.Windows.Controls.RadGridView detailsGrid = (Telerik.Windows.Controls.RadGridView)eventArgs.DetailsElement;
                    if (detailsGrid.SelectedItem != null)
                    {
                        CurrentRow = (ElabTIListItem)detailsGrid.SelectedItem;
                        DisplayRow(CurrentRow);
                    }
                }
            }
        }

        private RelayCommand okWindowChangeCommand;
        public RelayCommand OkWindowChangeCommand =>
            okWindowChangeCommand ?? (okWindowChangeCommand = new RelayCommand(OkWindowChange));

        private RelayCommand cancelWindowChangeCommand;
        public RelayCommand CancelWindowChangeCommand =>
            cancelWindowChangeCommand ?? (cancelWindowChangeCommand = new RelayCommand(CancelWindowChange));

        /// <summary>
        /// Commits the edited window only when Vs is within Vmin..Vmax. IsDirty is cleared on every
        /// path that does not throw, so an out-of-range edit stays in CurrSismogramma's parameters
        /// but is neither saved nor still flagged. An exception is logged and leaves IsDirty
        /// unchanged.
        /// </summary>
        private void OkWindowChange()
        {
            try
            {
                if (Vs != null)
                {
                    // The record is fetched again from TiElab by the shown row's ID. The write
                    // therefore goes to that strike even if an earlier call left currElabTI on
                    // another one.
                    currElabTI = TiElab.FindById(CurrentRow.ID);
                    if (currElabTI != null && CurrentRow != null && Vs != null && Vs >= Vmin && Vs <= Vmax)
                    {
                        CurrentRow.Vs = Vs;

                        currElabTI.DeltaS = CurrSismogramma.DeltaS;
                        currElabTI.DeltaT = CurrSismogramma.DeltaT;

                        currElabTI.ElabParams.Window.Code = CutWindowType;
                        currElabTI.ElabParams.Window.P1 = CutParamMin;
                        currElabTI.ElabParams.Window.P2 = CutParamMax;
                        currElabTI.ElabParams.Rephase.Code = RephaseType;

                        // The depth row is refilled only after the record is updated, so Fill
                        // receives TiElab with this strike's new values.
                        ElabTIMainListItem parent = TiElabMainList.FindParent(CurrentRow);

                        if (parent != null)
                        {
                            parent.Fill(TiElab);
                        }

                        ReportDataSource.SaveElabTI(TiElab, strWave);
                        IsDirty = false;
                        RefreshGridMessage message = new RefreshGridMessage() { Content = "StrikesGrid" };
                        Messenger.Default.Send(message);
                    }
                }
                IsDirty = false;
            }
            catch (Exception ex)
            {
                Log.Wl("VxElabViewModel.OkWindowChange: ", ex);
            }
        }

        /// <summary>
        /// Writes the snapshot into ElabParams and back through the setters. IsDirty is still true,
        /// so the setters do not retake the snapshot. CutParamMin and CutParamMax each re-run
        /// ElabSeismogram(true) and set IsDirty; the final elaboration and IsDirty = false then
        /// leave a clean view that matches the snapshot. Called without a prior edit, the snapshot
        /// holds what an earlier session left, or 0 and null initially.
        /// </summary>
        private void CancelWindowChange()
        {
            CurrSismogramma.ElabParams.Window.Code = cutWindowTypeOrig;
            CutWindowType = cutWindowTypeOrig;

            CurrSismogramma.ElabParams.Window.P1 = cutParamMinOrig;
            CutParamMin = cutParamMinOrig;

            CurrSismogramma.ElabParams.Window.P2 = cutParamMaxOrig;
            CutParamMax = cutParamMaxOrig;

            CurrSismogramma.ElabParams.Rephase.Code = rephaseTypeOrig;
            RephaseType = rephaseTypeOrig;

            ElabSeismogram(false);

            IsDirty = false;
        }

        private void UpdateOptions()
        {
            // Compared without regard to case, so "p" also reads the P options. Every other wave
            // value reads the S options.
            if (strWave.Equals("P", StringComparison.InvariantCultureIgnoreCase))
            {
                ShowWindowing = ReportDataSource.CurrentOptions.VpOptions.TrueIntervalOptions.ElaborationWindowing;
            }
            else
            {
                ShowWindowing = ReportDataSource.CurrentOptions.VsOptions.TrueIntervalOptions.ElaborationWindowing;
            }
        }

        private void OptionsChanged(OptionsChangedMessage msg)
        {
            // Any message content other than "Changed" is ignored.
            if (msg.Content == "Changed")
            {
                UpdateOptions();
            }
        }

        /// <summary>
        /// The velocity bounds depend on the wave type, with P set to 50..5000 and S to 30..3000;
        /// every path that keeps a strike's velocity checks them.
        /// </summary>
        public VxElabViewModel(string waveType)
        {
            strWave = waveType;

            // string.Compare with ignoreCase true makes "p" and "P" both pick the P range. Any
            // other value, null included, gets the S range, since a null compares as less than
            // "P".
            if (string.Compare(strWave, "P", true) == 0)
            {
                Vmin = 50;
                Vmax = 5000;
            }
            else
            {
                Vmin = 30;
                Vmax = 3000;
            }
            
            // Both lists start empty, so LoadSerialsAndData can clear VsAcquire on the first load
            // before LoadVsAcquire replaces it.
            vsAcquire = new List<SeismicData>();
            TiElab = new ListaElaborazioniTrueInterval();

           
            LoadVsAcquireCommand = new RelayCommand(LoadVsAcquire);
            SaveVsAcquireCommand = new RelayCommand(SaveVsAcquire);
        }

        /// <summary>
        /// Returns exactly two empty series, one per sensor. ElabSeismogram indexes them as 0 and
        /// 1, so the sensor loop there needs at most two sensors.
        /// </summary>
        private ObservableCollection<ObservableCollection<SensorSample>> InitSensorSamples()
        {
            return new ObservableCollection<ObservableCollection<SensorSample>>
            {
                new ObservableCollection<SensorSample>(),
                new ObservableCollection<SensorSample>()
            };
        }

        /// <summary>
        /// Limits a plotted value to -128..128 in place and returns the same object: 150 becomes
        /// 128 and -200 becomes -128. A null S fails both comparisons and stays null.
        /// </summary>
        private static SensorSample ClampSample(SensorSample sample)
        {
            if (sample.S > 128)
            {
                sample.S = 128;
            }
            else if (sample.S < -128)
            {
                sample.S = -128;
            }
            return sample;
        }

        /// <summary>
        /// Rebuilds the raw, filtered and rephased plot series and the velocity from
        /// CurrSismogramma. Nothing happens when no seismogram is loaded or it has no samples. Any
        /// exception is logged with its stack trace, and the collections already replaced keep what
        /// they held at that point.
        /// </summary>
        private void ElabSeismogram(bool updateWindow = false)
        {
            try
            {
                if (CurrSismogramma != null && CurrSismogramma.SismoSamples.Count > 0)
                {
                    // With updateWindow true, the bound cut bounds are copied into ElabParams. A
                    // null bound leaves the stored value in place.
                    if (updateWindow)
                    {
                        if (CutParamMin != null)
                        {
                            CurrSismogramma.ElabParams.Window.P1 = CutParamMin;
                        }
                        if (CutParamMax != null)
                        {
                            CurrSismogramma.ElabParams.Window.P2 = CutParamMax;
                        }
                    }
                    // Each sample i is plotted at i * SampleTime * 0.001, and MaxTime extends two
                    // steps past the last one. With 999 samples and SampleTime 0.25, the last
                    // sample is at 0.2495 and MaxTime is 1000 * 0.25 * 0.001 = 0.25.
                    MaxTime = (CurrSismogramma.SismoSamples.Count + 1) * CurrSismogramma.SampleTime.Value * 0.001;

                    // Plots and velocity are rebuilt only for triggers other than Immediate; with
                    // an Immediate trigger the plot collections and Vs keep their previous values.
                    if (CurrSismogramma.TriggerType != (int)TriggerOption.Immediate)
                    {
                        // The averages use .Value, so a single null S1 or S2 throws. The catch
                        // then logs it and the earlier plots stay as they were.
                        double s1Avg = CurrSismogramma.SismoSamples.Average(x => x.S1.Value); //mean S1
                        double s2Avg = CurrSismogramma.SismoSamples.Average(x => x.S2.Value); //mean S2

                        // The raw series are the samples minus their mean per sensor: S1 values
                        // 10, 12 and 14 have mean 12 and plot as -2, 0 and 2 before clamping.
                        PlotItems = InitSensorSamples();

                        for (int i = 0; i < CurrSismogramma.SismoSamples.Count; i++)
                        {
                            PlotItems[0].Add(ClampSample(new SensorSample
                            {
                                Counter = i,
                                Time = i * CurrSismogramma.SampleTime.Value * 0.001,
                                S = CurrSismogramma.SismoSamples[i].S1 - s1Avg
                            }));

                            PlotItems[1].Add(ClampSample(new SensorSample
                            {
                                Counter = i,
                                Time = i * CurrSismogramma.SampleTime.Value * 0.001,
                                S = CurrSismogramma.SismoSamples[i].S2 - s2Avg
                            }));
                        }

                        // The filtered and rephased series are recreated empty before EvalV. They
                        // are filled only from FilteredSamples afterwards, so they stay empty when
                        // FilteredSamples is null.
                        PlotFilterItems = InitSensorSamples();
                        PlotRephaseItems = InitSensorSamples();

                        // The bound codes are written into ElabParams just before EvalV, so EvalV
                        // runs with the filter, window and rephase codes shown in the view. The
                        // window bounds got there through updateWindow or the load path.
                        CurrSismogramma.ElabParams.Filter.Code = FilterType;
                        CurrSismogramma.ElabParams.Window.Code = CutWindowType;
                        CurrSismogramma.ElabParams.Rephase.Code = RephaseType;

                        CurrSismogramma.EvalV();

                        // Set to zero so the loop can keep running maxima over both sensors. Each
                        // assignment raises change notifications for the max and min properties.
                        RecordedMax = RephasedMax = 0;

                        if (CurrSismogramma.FilteredSamples != null)
                        {
                            for (int n = 0; n < CurrSismogramma.Sensors.Count; n++)
                            {
                                var fil = CurrSismogramma.FilteredSamples[n];
                                var recorded = PlotFilterItems[n];
                                var rephase = PlotRephaseItems[n];

                                // Each filtered sensor trace is centred on its own mean, so the
                                // plotted series differ from FilteredSamples by a constant offset.
                                double mean = fil.Average(x => x.S.Value);

                                for (int i = 0; i < fil.Count; i++)
                                {
                                    // The sample time is shifted by the sensor's DelaySample: i =
                                    // 10, SampleTime 0.1 and DelaySample 2 give t = 0.001 + 0.002
                                    // = 0.003.
                                    double t = i * CurrSismogramma.SampleTime.Value * 0.001 + CurrSismogramma.Sensors[n].DelaySample * 0.001;

                                    recorded.Add(ClampSample(new SensorSample
                                    {
                                        Counter = i,
                                        Time = t,
                                        S = fil[i].S - mean
                                    }));

                                    // Sensor 0 is plotted unshifted. Every other sensor is moved
                                    // back by DeltaT, and a negative result is held at 0: t =
                                    // 0.003 with DeltaT 0.005 gives -0.002, plotted at 0.
                                    if (n == 0)
                                    {
                                        rephase.Add(ClampSample(new SensorSample
                                        {
                                            Counter = i,
                                            Time = t,
                                            S = fil[i].S - mean
                                        }));
                                    }
                                    else
                                    {
                                        t = t - CurrSismogramma.DeltaT;
                                        if (t < 0)
                                        {
                                            t = 0;
                                        }

                                        rephase.Add(ClampSample(new SensorSample
                                        {
                                            Counter = i,
                                            Time = t,
                                            S = fil[i].S - mean
                                        }));
                                    }
                                }

                                // The axis maxima are the largest absolute plotted values over all
                                // sensors, rounded to integers. Because the values are clamped,
                                // they never exceed 128.
                                double maximo = 0;
                                if (recorded.Any(x => x.S.HasValue))
                                {
                                    maximo = recorded.Where(x => x.S.HasValue).Max(x => Math.Abs(x.S.Value));
                                    RecordedMax = Math.Max(RecordedMax, (int)Math.Round(maximo));
                                }
                                if (rephase.Any(x => x.S.HasValue))
                                {
                                    maximo = rephase.Where(x => x.S.HasValue).Max(x => Math.Abs(x.S.Value));
                                    RephasedMax = Math.Max(RephasedMax, (int)Math.Round(maximo));
                                }
                            }
                        }

                        // A zero maximum means nothing was plotted, and the full 130 is used.
                        // Otherwise the maximum is rounded up to a multiple of 10 plus a margin of
                        // 10 and capped: 47 gives 60, 120 gives 130 instead of 140.
                        if (RecordedMax == 0)
                        {
                            RecordedMax = 130;
                        }
                        else
                        {
                            RecordedMax = Math.Min((int)Math.Ceiling(RecordedMax / 10d) * 10 + 10, 130);
                        }

                        if (RephasedMax == 0)
                        {
                            RephasedMax = 130;
                        }
                        else
                        {
                            RephasedMax = Math.Min((int)Math.Ceiling(RephasedMax / 10d) * 10 + 10, 130);
                        }

                        // Stores the computed velocity only when the strike has a positive depth
                        // and the velocity lies within Vmin..Vmax; otherwise Vs is cleared,
                        // which also disables the button bound to ButtonEnabled.
                        if (CurrSismogramma.Zs > 0 && CurrSismogramma.V >= Vmin && CurrSismogramma.V <= Vmax)
                        {
                            Vs = CurrSismogramma.V;
                        }
                        else
                        {
                            Vs = null;
                        }

                       
                    }
                }
            }
            catch (Exception exp)
            {
                Log.W(" ======= > ElabSeismogram ERROR " + exp.Message);
                Log.W(exp.StackTrace.ToString());
            }
        }

        /// <summary>
        /// Saves the pending edits of the strike being left under the same range rule as
        /// OkWindowChange, then loads and elaborates the strike named by CurrentRow. Errors are
        /// logged.
        /// </summary>
        public void DisplayRow(ElabTIListItem row)
        {
            try
            {

                if (IsDirty && currElabTI != null && CurrentRow != null && Vs != null && Vs >= Vmin && Vs <= Vmax)
                {
                    CurrentRow.Vs = Vs;

                    currElabTI.DeltaS = CurrSismogramma.DeltaS;
                    currElabTI.DeltaT = CurrSismogramma.DeltaT;
                    currElabTI.ElabParams.Window.Code = CutWindowType;
                    currElabTI.ElabParams.Window.P1 = CutParamMin;
                    currElabTI.ElabParams.Window.P2 = CutParamMax;
                    currElabTI.ElabParams.Rephase.Code = RephaseType;

                    ElabTIMainListItem parent = TiElabMainList.FindParent(CurrentRow);

                    if (parent != null)
                    {
                        parent.Fill(TiElab);
                    }

                    ReportDataSource.SaveElabTI(TiElab, strWave);
                    RefreshGridMessage message = new RefreshGridMessage() { Content = "StrikesGrid" };
                    Messenger.Default.Send(message);
                }

                // With a null row, the pending edits are still saved above, but no strike is
                // loaded and IsDirty is left as it was.
                if (row != null)
                {
                    IsDirty = false;
                    CurrSismogramma = ReportDataSource.LoadSismogramma(CurrentRow.ID, strWave, false);

                    // The processing is looked up by Zs here, as SelectStrike does for S waves. The
                    // selection is read only when a current processing already exists, so with
                    // none it stays empty and the cut window is editable.
                    ElaborazioneTrueInterval eti = TiElab.Processings.FirstOrDefault(x => x.Z == CurrSismogramma.Zs);
                    string currStrikeSelection = string.Empty;

                    if (eti != null && currElabTI != null)
                    {
                        currElabTI = eti.Sismogrammi.FirstOrDefault(x => x.FileNumber == CurrentRow.ID);
                        currStrikeSelection = currElabTI.Selection;
                    }

                    if (CurrSismogramma != null)
                    {
                        if (CurrSismogramma.SismoSamples.Count > 0)
                        {
                            CurrSismogramma.ElabParams = CurrentRow.ElabParams;

                            isLoading = true;
                            FilterType = CurrSismogramma.ElabParams.Filter.Code;
                            CutWindowType = CurrSismogramma.ElabParams.Window.Code;
                            // Selections "n" and "i" blank the cut bounds to 0, as SelectStrike
                            // does through IsEnable. IsEnable itself is not updated here.
                            if (currStrikeSelection != "n" && currStrikeSelection != "i")
                            {
                                CutParamMin = CurrSismogramma.ElabParams.Window.P1;
                                CutParamMax = CurrSismogramma.ElabParams.Window.P2;
                            }
                            else
                            {
                                CutParamMin = 0;
                                CutParamMax = 0;
                            }
                            RephaseType = CurrSismogramma.ElabParams.Rephase.Code;

                            CurrSismogramma.PrepareElabData();
                            CurrSismogramma.CalcMeansAndVoltage();
                            ElabSeismogram();
                            isLoading = false;
                        }
                    }

                }

            }
            catch (Exception ex)
            {
                Log.Wl("VxElabViewModel.DisplayRow:", ex);
            }
        }

        /// <summary>
        /// Registers for options messages and replaces every collection with a fresh empty one
        /// before loading, so no strike or plot from an earlier test survives. The plot collections
        /// hold no inner series until ElabSeismogram runs. Without a current test, everything stays
        /// empty.
        /// </summary>
        public void LoadSerialsAndData()
        {
            Messenger.Default.Register<OptionsChangedMessage>(
                this, (msg) => OptionsChanged(msg));

            this.VsAcquire.Clear();
            TiElab = new ListaElaborazioniTrueInterval();
            TiElabList = new ObservableCollection<ElabTIListItem>();
            TiElabMainList = new ObservableCollection<ElabTIMainListItem>();
            PlotItems = new ObservableCollection<ObservableCollection<SensorSample>>();
            PlotFilterItems = new ObservableCollection<ObservableCollection<SensorSample>>();
            PlotRephaseItems = new ObservableCollection<ObservableCollection<SensorSample>>();
            LoadVsAcquire();
            UpdateOptions();
        }

        /// <summary>
        /// Without a current test nothing is loaded and the existing lists stay. Otherwise the
        /// acquisitions are sorted by ZRef and then ID: ZRef 2.0 with IDs 7 and 3, plus ZRef 1.0
        /// with ID 9, gives the order 9, 3, 7.
        /// </summary>
        public void LoadVsAcquire()
        {
            Test testInstance = ReportDataSource.CurrentTest;
            if (testInstance != null)
            {
                VsAcquire = ReportDataSource.LoadVxAcquire(strWave, true, (Test)null);
                VsAcquire = VsAcquire.OrderBy(x => x.ZRef).ThenBy(x => x.ID).ToList();

                TiElab = ReportDataSource.LoadElabTI(strWave);
                // TiElab is assigned first because MergeVsData fills each depth row from the
                // TiElab field, not from its parameter.
                TiElabMainList = MergeVsData(testInstance, TiElab, VsAcquire);
            }
        }

        /// <summary>
        /// Appends the current seismogram to VsAcquire and saves it together with the processings.
        /// It does nothing unless both are present, and it disables the save button afterwards.
        /// </summary>
        public void SaveVsAcquire()
        {
            if (VsAcquire != null && CurrSismogramma != null)
            {
                VsAcquire.Add(CurrSismogramma);
                ReportDataSource.SaveVxSismogramma(CurrSismogramma, strWave);
                ReportDataSource.SaveElabTI(TiElab, strWave);

                SaveButtonEnabled = false;
            }
        }

        /// <summary>
        /// 4 * Math.Atan(1) is pi, so Tr = 120 / (pi * factorEd). Exactly 34.7 keeps the fixed pair
        /// 1.05 and 0.05. For 20, Tr = 1.90986, so coeffB = 0.05 / 1.85986 = 0.02688 and coeffA =
        /// 1.02688.
        /// </summary>
        private double FactorEd
        {
            get => factorEd;
            set
            {
                factorEd = value;

                if (factorEd == 34.7)
                {
                    coeffA = 1.05;
                    coeffB = 0.05;
                }
                else
                {
                    double Tr = 120 / (4 * Math.Atan(1) * factorEd);

                    coeffA = 1 + 0.05 / (Tr - 0.05);
                    coeffB = 0.05 / (Tr - 0.05);
                }
            }
        }

        /// <summary>
        /// Builds one ElabTIMainListItem per processing depth, in Processings order, with one
        /// ElabTIListItem per stored seismogram. Acquisition details are joined in by file number,
        /// and G0 and Rho are computed per depth. On the way it loads the DMT data and runs its
        /// elaboration, which sets ElabDmt, DmtItems, DeltaA, DeltaB and HasThrust.
        /// </summary>
        private ObservableCollection<ElabTIMainListItem> MergeVsData(Test test,
            ListaElaborazioniTrueInterval elaborazioni, List<SeismicData> sismogrammi)
        {
            // metto insieme i dati delle elaborazioni e i Sismogrammi acquisiti 
            // per avere le informazioni di delta_t 

            ObservableCollection<ElabTIMainListItem> Vx = new ObservableCollection<ElabTIMainListItem>();
            Log.W("======= Merge Vs Data =======");

            foreach (ElaborazioneTrueInterval et in elaborazioni.Processings)
            {
                // Zabs is the test's Zabs minus the depth: a Zabs of 100 and a depth of 3.5 give
                // 96.5.
                ElabTIMainListItem depthVx = new ElabTIMainListItem(strWave)
                {
                    ZRef = et.Z,
                    Zabs = test.Zabs - et.Z
                };

                // Fill runs before this depth's strikes are added to depthVx.Strikes.
                depthVx.Fill(TiElab);

                Log.W("ZRef: " + depthVx.ZRef.ToString());

                foreach (SismogrammaTrueInterval sismogramma in et.Sismogrammi)
                {
                    ElabTIListItem strike = new ElabTIListItem
                    {
                        ID = sismogramma.FileNumber,
                        ZRef = et.Z,
                        Selection = sismogramma.Selection,
                        Vs = (sismogramma.DeltaT != null && sismogramma.DeltaT > 0 && sismogramma.Selection.Substring(0, 1) == "g") ? Math.Round(sismogramma.DeltaS * 1000 / sismogramma.DeltaT.Value) : (double?)null
                    };

                    strike.ElabParams = sismogramma.ElabParams;
                    // The label is the option text followed by the filter's P1 in brackets, such
                    // as "X (25)". An unknown code falls back to the first option's text.
                    SelectItem filterOption = FilterTypeOptions.FirstOrDefault(x => x.Value == sismogramma.ElabParams.Filter.Code);

                    if (filterOption == null)
                        filterOption = FilterTypeOptions.First();

                    strike.FilterType = string.Format("{0} ({1})", filterOption.Text, sismogramma.ElabParams.Filter.P1);

                    // A strike with no matching acquisition keeps its date, samples, trigger,
                    // distances, notes and tip fields unset.
                    SeismicData sism = sismogrammi.FirstOrDefault(x => x.ID == strike.ID);
                    if (sism != null)
                    {
                        strike.DateTime = sism.DateTime;
                        strike.Samples = sism.Samples;
                        strike.SampleTime = sism.SampleTime;
                        strike.Gain = sism.Gain;

                        // Codes outside the three cases leave TriggerType unset. External also
                        // shows the trigger delay in ms.
                        switch (sism.TriggerType)
                        {
                            case ((int)TriggerOption.Automatic):
                                strike.TriggerType = ((TriggerOption)sism.TriggerType).ToString();
                                break;
                            case ((int)TriggerOption.External):
                                strike.TriggerType = string.Format("{0} (T\u209b\u2095 = {1} ms)",
                                    ((TriggerOption)sism.TriggerType).ToString(),
                                    sism.ExternalTrigger.Delay);
                                break;
                            case ((int)TriggerOption.Immediate):
                                strike.TriggerType = ((TriggerOption)sism.TriggerType).ToString();
                                break;
                        }

                        strike.DistHammer = sism.DistHammer;

                        // Every strike found in the acquisitions loads its seismogram again only
                        // to read the sensor spacing, which needs at least two sensors: ZSensor
                        // 4.5 and 5.5 give 1.0.
                        SeismicData lod = ReportDataSource.LoadSismogramma(strike.ID, strWave, false);

                        strike.SensorDist = lod.Sensors[1].ZSensor - lod.Sensors[0].ZSensor;
                        strike.Notes = sism.Notes;

                        SeismicData calib = VsAcquire.Find(x => x.ID == sism.ID);
                        if (calib != null)
                        {
                            // The tip name is matched case-insensitively. Names other than the
                            // three listed leave SDMTTip and TipName unset.
                            switch (calib.Tip.Name.ToLower())
                            {
                                case "dmt":
                                    strike.SDMTTip = calib.Tip.DeltaZ.ToString();
                                    strike.TipName = "Blade";
                                    break;
                                case "cpt":
                                    strike.SDMTTip = calib.Tip.DeltaZ.ToString();
                                    strike.TipName = "SDMT Cone Tip";
                                    break;
                                case "cone":
                                    strike.SDMTTip = calib.Tip.DeltaZ.ToString();
                                    strike.TipName = "Dummy Cone SDMT";
                                    break;
                            }
                        }
                    }

                    depthVx.Strikes.Add(strike);
                }

                Vx.Add(depthVx);
            }

            // Gamma is built after every depth row exists. The loop at the end then reads one
            // value per depth from it.
            Gamma gamma = new Gamma(Vx.ToList(), gammaTop);

            Test ta = ReportDataSource.CurrentTest;

            DmtItems = new ObservableCollection<DmtElabItem>();
            if (ta != null)
            {
                ElabDmt = ReportDataSource.LoadDmt();

                HasThrust = ElabDmt.DmtList.Exists(x => x.Thrust != null);

                DeltaA = ElabDmt.DeltaA;
                DeltaB = ElabDmt.DeltaB;

                // If either stored delta is missing, both are replaced from the calibration
                // averages.
                if (DeltaA == null || DeltaB == null)
                {
                    CalcDelta();
                }

                foreach (DmtItem dmt in ElabDmt.DmtList)
                {
                    DmtItems.Add(new DmtElabItem
                    {
                        Depth = dmt.Depth,
                        Zabs = ta.Zabs - dmt.Depth,
                        A = dmt.A,
                        B = dmt.B,
                        C = dmt.C,
                        TimeA = dmt.TimeA,
                        TimeB = dmt.TimeB,
                        TimeStart = dmt.TimeStart,
                        Thrust = dmt.Thrust,
                        DeltaA = dmt.DeltaA,
                        DeltaB = dmt.DeltaB
                    });
                }
            }
            else
            {
                ElabDmt = new Model.Dmt();
            }

            // Elab runs whether or not a test is current. Without one, it gets a new Dmt and an
            // empty DmtItems list.
            ElabDmt.Elab(ReportDataSource.CurrentTest, DmtItems, DeltaA, DeltaB);

            foreach (ElabTIMainListItem item in Vx)
            {
                double? effVerStr = gamma.GetYz(item.ZRef, true);

                // G0 is GetYz/9.81 * VsMedia² * 0.001, and Rho is GetYz/9.81 * 1000. For 18 and
                // 200 that gives G0 = 73.4 and Rho = 1835. A depth at or below zero, or a missing
                // value, sets both to null.
                if (item.ZRef > 0 && item.VsMedia != null && effVerStr != null)
                {
                    item.G0 = (effVerStr / 9.81) * Math.Pow(item.VsMedia.Value, 2) * 0.001;
                    if (item.G0 != null)
                    {
                        item.G0 = Math.Round(item.G0.Value, 1);
                    }

                    item.Rho = (effVerStr / 9.81) * 1000;
                    if (item.Rho != null)
                    {
                        item.Rho = Math.Round(item.Rho.Value, 0);
                    }
                }
                else
                {
                    item.G0 = null;
                    item.Rho = null;
                }
            }

            return Vx;
        }

        /// <summary>
        /// Averages all calibrations and rounds to two decimals: DeltaA values 0.12 and 0.18 give
        /// 0.15. With no calibration file or an empty list, both deltas become 0.
        /// </summary>
        private void CalcDelta()
        {
            CalibrazioneDmt cdmt = ReportDataSource.LoadDmtCalibration();
            if (cdmt != null && cdmt.Calibrazioni.Count > 0)
            {
                DeltaA = Math.Round(cdmt.Calibrazioni.Average(x => x.DeltaA), 2);
                DeltaB = Math.Round(cdmt.Calibrazioni.Average(x => x.DeltaB), 2);
            }
            else
            {
                DeltaB = DeltaA = 0;
            }
        }

        /// <summary>
        /// Opens the modify dialog on a copy of CurrSismogramma, so a cancelled dialog leaves the
        /// loaded seismogram untouched. On OK, the copy's filter, window, rephase and deltas go
        /// into the processing record of id, the grid velocity is recomputed and everything is
        /// saved.
        /// </summary>
        public void SetModify(int id)
        {
            currElabTI = TiElab.FindById(id);

            CurrentRow = TiElabMainList.FindById(id);

            Model.SeismicData SismogrammaCopia = CurrSismogramma.Copy(false);

            var modifyWindow = new VxModifyView(SismogrammaCopia);

            bool result = modifyWindow.ShowDialog().Value;

            if (result)
            {
                CurrSismogramma = SismogrammaCopia.Copy(false);
                currElabTI.ElabParams.Filter.Code = CurrSismogramma.ElabParams.Filter.Code;
                currElabTI.ElabParams.Filter.P1 = CurrSismogramma.ElabParams.Filter.P1;
                currElabTI.ElabParams.Filter.P2 = CurrSismogramma.ElabParams.Filter.P2;

                currElabTI.ElabParams.Window.Code = CurrSismogramma.ElabParams.Window.Code;
                currElabTI.ElabParams.Window.P1 = CurrSismogramma.ElabParams.Window.P1;
                currElabTI.ElabParams.Window.P2 = CurrSismogramma.ElabParams.Window.P2;

                currElabTI.ElabParams.Rephase.Code = CurrSismogramma.ElabParams.Rephase.Code;
                currElabTI.ElabParams.Rephase.P1 = CurrSismogramma.ElabParams.Rephase.P1;

                currElabTI.DeltaS = CurrSismogramma.DeltaS;
                currElabTI.DeltaT = CurrSismogramma.DeltaT;

                ElabTIListItem strike = TiElabMainList.FindById(currElabTI.FileNumber);

                // DeltaS 0.5 and DeltaT 2.0 give round(500 / 2.0) = 250. A selection not starting
                // with "g" gives null.
                strike.Vs = (currElabTI.DeltaT != null && currElabTI.Selection.Substring(0, 1) == "g") ?
                            Math.Round(currElabTI.DeltaS * 1000 / currElabTI.DeltaT.Value) : (double?)null;
                // A velocity outside Vmin..Vmax is stored as null. A null Vs also fails both
                // comparisons and stays null.
                if (strike.Vs < Vmin || strike.Vs > Vmax)
                {
                    strike.Vs = null;
                }

                SelectItem filterOption = FilterTypeOptions.FirstOrDefault(x => x.Value == currElabTI.ElabParams.Filter.Code);

                if (filterOption == null)
                {
                    filterOption = FilterTypeOptions.First();
                }

                strike.FilterType = string.Format("{0} ({1})", filterOption.Text, currElabTI.ElabParams.Filter.P1);

                ReportDataSource.SaveElabTI(TiElab, strWave);

                ElabTIMainListItem zref = TiElabMainList.FindParent(CurrentRow);

                if (zref != null)
                {
                    zref.Fill(TiElab);
                }

                RefreshGridMessage message = new RefreshGridMessage() { Content = "StrikesGrid" };
                Messenger.Default.Send(message);
                View.Charts.Box.ResetChartCache(true);
            }
        }

        /// <summary>
        /// Keeps a single Best per depth. Any existing Best at this depth is demoted to Good in
        /// both TiElab and the grid before this strike is marked Best. A strike that is already
        /// Best is demoted and marked Best again, ending unchanged. The save, dirty bit and grid
        /// refresh run even when the row is not found.
        /// </summary>
        public void SetBest(int id)
        {
            currElabTI = TiElab.FindById(id);

            CurrentRow = TiElabMainList.FindById(id);

            if (CurrentRow != null)
            {
                if (CurrentRow.Vs == null)
                {
                    // A missing velocity is computed from the seismogram currently held in
                    // CurrSismogramma; this method does not load the one for id.
                    ElabSeismogram();
                    if (Vs != null && Vs >= Vmin && Vs <= Vmax)
                    {
                        CurrentRow.Vs = Vs;
                    }
                }

                var elem = TiElab.FindByDepth(CurrentRow.ZRef).FirstOrDefault(x => x.Selection == Constants.VsBest);
            
                if (elem != null)
                {
                    elem.Selection = Constants.VsGood;
                    var row = TiElabMainList.FindById(elem.FileNumber);
                    if (row != null)
                    {
                        row.Selection = Constants.VsGood;
                    }
                }

                CurrentRow.Selection = Constants.VsBest;
                currElabTI.Selection = Constants.VsBest;

                ElabTIMainListItem zref = TiElabMainList.FindParent(CurrentRow);
                if (zref != null)
                {
                    zref.Fill(TiElab);
                }
            }

            ReportDataSource.SaveElabTI(TiElab, strWave);
            MainViewModel.SetDirtyBit(true);

            View.Charts.Box.ResetChartCache();

            RefreshGridMessage message = new RefreshGridMessage() { Content = "StrikesGrid" };
            Messenger.Default.Send(message);
        }

        /// <summary>
        /// Marks the strike Good. CheckIfBestExists then gives the depth a Best again if this
        /// strike held it. The first Good strike in depth order is promoted, and that can be this
        /// strike.
        /// </summary>
        public void SetGood(int id)
        {
            currElabTI = TiElab.FindById(id);

            currElabTI.Selection = Constants.VsGood;
            CurrentRow = TiElabMainList.FindById(id);
            CurrentRow.Selection = Constants.VsGood;

            CheckIfBestExists(currElabTI);

            if (CurrentRow != null && CurrentRow.Vs == null)
            {
                // As in SetBest, the velocity comes from the seismogram already loaded, not one
                // loaded for id, and it is kept only within Vmin..Vmax.
                ElabSeismogram();
                if (Vs != null && Vs >= Vmin && Vs <= Vmax)
                {
                    CurrentRow.Vs = Vs;
                }
            }

            ElabTIMainListItem zref = TiElabMainList.FindParent(CurrentRow);
            if (zref != null)
            {
                zref.Fill(TiElab);
            }

            ReportDataSource.SaveElabTI(TiElab, strWave);

            MainViewModel.SetDirtyBit(true);
            View.Charts.Box.ResetChartCache();

            RefreshGridMessage message = new RefreshGridMessage() { Content = "StrikesGrid" };
            Messenger.Default.Send(message);
        }

        /// <summary>
        /// Marks the strike Noise and clears its velocity. If it was the depth's Best,
        /// CheckIfBestExists promotes the first remaining Good strike.
        /// </summary>
        public void SetNoise(int id)
        {
            currElabTI = TiElab.FindById(id);

            currElabTI.Selection = Constants.VsNoise;
            CurrentRow = TiElabMainList.FindById(id);

            CurrentRow.Selection = Constants.VsNoise;
            CurrentRow.Vs = null;

            CheckIfBestExists(currElabTI);

            ElabTIMainListItem zref = TiElabMainList.FindParent(CurrentRow);
            if (zref != null)
            {
                zref.Fill(TiElab);
            }

            ReportDataSource.SaveElabTI(TiElab, strWave);
            MainViewModel.SetDirtyBit(true);
            View.Charts.Box.ResetChartCache();

            RefreshGridMessage message = new RefreshGridMessage() { Content = "StrikesGrid" };
            Messenger.Default.Send(message);
        }

        /// <summary>
        /// Same steps as SetNoise with the Ignore selection: the velocity is cleared and Best is
        /// reassigned within the depth if needed.
        /// </summary>
        public void SetIgnore(int id)
        {
            currElabTI = TiElab.FindById(id);

            currElabTI.Selection = Constants.VsIgnore;
            CurrentRow = TiElabMainList.FindById(id);

            CurrentRow.Selection = Constants.VsIgnore;
            CurrentRow.Vs = null;

            CheckIfBestExists(currElabTI);

            ElabTIMainListItem zref = TiElabMainList.FindParent(CurrentRow);
            if (zref != null)
            {
                zref.Fill(TiElab);
            }

            ReportDataSource.SaveElabTI(TiElab, strWave);
            MainViewModel.SetDirtyBit(true);
            View.Charts.Box.ResetChartCache();

            RefreshGridMessage message = new RefreshGridMessage() { Content = "StrikesGrid" };
            Messenger.Default.Send(message);
        }

        /// <summary>
        /// Applies one hammer distance to every strike not marked Ignore or Noise. If PI.dat
        /// exists, the user must confirm first, and that file is deleted. Each strike is loaded,
        /// re-elaborated and saved with its new DeltaS.
        /// </summary>
        public void EditHammerDistanceForAll()
        {
            var result = new Model.DialogDoubleValue()
            {
                Title = Sdmt.Properties.Testi.SetHammerDistance,
                Label = Sdmt.Properties.Testi.HammerDistance,
                CheckLabel = "",
                MeasureUnit = "m",
                DoubleValue = CurrSismogramma.DistHammer,
                BoolValue = true,
                ConverterVisibilitySwitchButton = "Collapsed",
                LabelVisibility = "Visible",
                ListVisibility = false
            };

            var inclinationWindow = new SetDoubleCheckView(result);
            bool returnResult = inclinationWindow.ShowDialog().Value;

            if (returnResult)
            {
                Test currTest = ReportDataSource.CurrentTest;
                string folder = strWave == "P" ? "VP" : "VS";
                string descr = strWave == "P" ? "S-wave" : "P-wave";

                string pipFilename = System.IO.Path.Combine(ReportDataSource.SiteFolder, currTest.FolderName, folder, "PI.dat");
                bool remove = true;

                if (System.IO.File.Exists(pipFilename))
                {
                    remove = false;
                    var msgResult = System.Windows.MessageBox.Show("There is a  previously disabled P.I. processing " + descr + ".\r\nIf the hammer distance of seismogram is changed, the P.I. processing will be deleted.\r\n\r\nAre you sure?",
                    "Warning", System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Warning);

                    if (msgResult ==  System.Windows.MessageBoxResult.OK)
                    {
                        remove = true;
                    }
                }

                if (remove)
                {
                    MainViewModel.SetDirtyBit(true);
                    View.Charts.Box.ResetChartCache();

                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                    // File.Delete does not throw for a missing file, so this line also runs when
                    // no PI.dat was found.
                    System.IO.File.Delete(pipFilename);

                    foreach (var row in TiElabMainList)
                    {
                        foreach (var strike in row.Strikes.Where(x => x.Selection != Constants.VsIgnore && x.Selection != Constants.VsNoise))
                        {
                            // SelectStrike reloads the strike into CurrSismogramma and clears
                            // IsDirty, so pending window edits of the strike shown before are not
                            // saved by this loop.
                            SelectStrike(strike);

                            CurrSismogramma.DistHammer = result.DoubleValue;

                            ElabSeismogram(false);
                            if (CurrentRow.Selection != Constants.VsNoise && CurrentRow.Selection != Constants.VsIgnore)
                            {
                                // The new velocity is kept only within Vmin..Vmax; a value outside
                                // that range leaves the row with null.
                                CurrentRow.Vs = (double)CurrSismogramma.V;

                                if (CurrentRow.Vs < Vmin || CurrentRow.Vs > Vmax)
                                {
                                    CurrentRow.Vs = null;
                                }
                            }

                            CurrentRow.DistHammer = CurrSismogramma.DistHammer;
                            ReportDataSource.SaveVxSismogramma(CurrSismogramma, strWave);

                            TiElab.FindById(strike.ID).DeltaS = CurrSismogramma.DeltaS;

                            ReportDataSource.SaveElabTI(TiElab, strWave);
                        }

                        // After each depth, the last strike handled is reselected, its depth row
                        // refilled and a grid refresh sent. The view ends on the last strike of
                        // the last depth.
                        SelectStrike(CurrentRow);
                        ElabTIMainListItem zref = TiElabMainList.FindParent(CurrentRow);
                        if (zref != null)
                        {
                            zref.Fill(TiElab);
                        }

                        RefreshGridMessage message = new RefreshGridMessage() { Content = "StrikesGrid" };
                        Messenger.Default.Send(message);
                    }
                    System.Windows.Input.Mouse.OverrideCursor = null;
                }
            }
        }

        /// <summary>
        /// Sets the hammer distance for one strike, its depth or all strikes, under the same PI.dat
        /// confirmation as EditHammerDistanceForAll. With BoolValue false, only the seismogram
        /// already loaded is changed, and its velocity is stored without the range check.
        /// </summary>
        public void SetHammerDist(int id)
        {
            currElabTI = TiElab.FindById(id);

            CurrentRow = TiElabMainList.FindById(id);

            Model.SeismicData SismogrammaCopia = CurrSismogramma.Copy(false);

            var result = new Model.DialogDoubleValue()
            {
                Title = Properties.Testi.SetHammerDistance,
                Label = Properties.Testi.HammerDistance,
                CheckLabel = Properties.Testi.ApplyToAll,
                MeasureUnit = "m",
                DoubleValue = CurrSismogramma.DistHammer,
                BoolValue = true,
                ConverterVisibilitySwitchButton = "Visible",
                LabelVisibility = "Visibility",
                ListVisibility = true,
                Number = CurrentRow.ID,
                Depth = CurrentRow.ZRef
            };

            var inclinationWindow = new SetDoubleCheckView(result);
            bool returnResult = inclinationWindow.ShowDialog().Value;

            if (returnResult)
            {
                Test currTest = ReportDataSource.CurrentTest;
                string folder = strWave == "P" ? "VP" : "VS";
                string descr = strWave == "P" ? "S-wave" : "P-wave";

                string pipFilename = System.IO.Path.Combine(ReportDataSource.SiteFolder, currTest.FolderName, folder, "PI.dat");
                bool remove = true;

                if (System.IO.File.Exists(pipFilename))
                {
                    remove = false;
                    var msgResult = System.Windows.MessageBox.Show("There is a  previously disabled P.I. processing " + descr + ".\r\nIf the hammer distance of seismogram is changed, the P.I. processing will be deleted.\r\n\r\nAre you sure?",
                    "Warning", System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Warning);

                    if (msgResult == System.Windows.MessageBoxResult.OK)
                    {
                        remove = true;
                    }
                }

                if (remove)
                {
                    // The dialog's list choice: 0 is this strike only, 1 is every strike at its
                    // depth, and any other value is every strike.
                    int index = result.ListBoxItemSel;

                    MainViewModel.SetDirtyBit(true);
                    View.Charts.Box.ResetChartCache();

                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                    System.IO.File.Delete(pipFilename);

                    if (result.BoolValue)
                    {
                        int indexRowId = CurrentRow.ID;

                        var selRows = new List<ElabTIListItem>();

                        if (index == 0)
                        {
                            ElabTIListItem obj = TiElabMainList.FindById(indexRowId);
                            if (obj != null)
                            {
                                selRows.Add(obj);
                            }
                        }
                        else if (index == 1)
                        {
                            selRows = TiElabMainList.FindByDepth(CurrentRow.ZRef);
                        }
                        else
                        {
                            foreach (var listLines in TiElabMainList)
                            {
                                selRows.AddRange(listLines.Strikes);
                            }
                        }

                        System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                        foreach (var strike in selRows)
                        {
                            SelectStrike(strike);

                            CurrSismogramma.DistHammer = result.DoubleValue;

                            ElabSeismogram(false);
                            if (CurrentRow.Selection != Constants.VsNoise && CurrentRow.Selection != Constants.VsIgnore)
                            {
                                CurrentRow.Vs = (double)CurrSismogramma.V;

                                if (CurrentRow.Vs < Vmin || CurrentRow.Vs > Vmax)
                                {
                                    CurrentRow.Vs = null;
                                }
                            }

                            CurrentRow.DistHammer = CurrSismogramma.DistHammer;
                            ReportDataSource.SaveVxSismogramma(CurrSismogramma, strWave);

                            TiElab.FindById(strike.ID).DeltaS = CurrSismogramma.DeltaS;
                            ReportDataSource.SaveElabTI(TiElab, strWave);
                        }
                        // The strike the user started from is found again by ID and reselected.
                        // Without this the view would stay on the last strike of the loop.
                        CurrentRow = TiElabMainList.FindById(indexRowId);
                        SelectStrike(CurrentRow);
                        ElabTIMainListItem parent = TiElabMainList.FindParent(CurrentRow);

                        if (parent != null)
                        {
                            parent.Fill(TiElab);
                        }
                    }
                    else
                    {
                        CurrSismogramma.DistHammer = result.DoubleValue;
                        ElabSeismogram(false);

                        CurrentRow.Vs = (double)CurrSismogramma.V;
                        CurrentRow.DistHammer = CurrSismogramma.DistHammer;

                        ReportDataSource.SaveVxSismogramma(CurrSismogramma, strWave);
                        currElabTI.DeltaS = CurrSismogramma.DeltaS;

                        ReportDataSource.SaveElabTI(TiElab, strWave);
                        ElabTIMainListItem zref = TiElabMainList.FindParent(CurrentRow);
                        if (zref != null)
                        {
                            zref.Fill(TiElab);
                        }
                    }
                    System.Windows.Input.Mouse.OverrideCursor = null;
                }
            }
            RefreshGridMessage message = new RefreshGridMessage() { Content = "StrikesGrid" };
            Messenger.Default.Send(message);                                             
        }

        /// <summary>
        /// Reloads the current strike, asks for a sensor spacing, and applies it to this strike,
        /// its depth or every strike according to the list choice. Only the apply-to-all path
        /// (BoolValue true) changes anything. Afterwards LoadVsAcquire rebuilds the whole list from
        /// the saved data.
        /// </summary>
        public void EditSensorsDistanceForAll()
        {
            CurrSismogramma = ReportDataSource.LoadSismogramma(CurrentRow.ID, strWave, false);

            var result = new Model.DialogDoubleValue()
            {
                Title = Properties.Testi.SetSensorDistance,
                Label = Properties.Testi.SensorDistance,
                CheckLabel = Properties.Testi.ApplyToAll,
                MeasureUnit = "m",
                DoubleValue = CurrSismogramma.Sensors[1].ZSensor - CurrSismogramma.Sensors[0].ZSensor,
                BoolValue = true,
                LabelVisibility = "Visible",
                ConverterVisibilitySwitchButton = "Collapsed",
                ListBoxItemSel = 0,
                ListVisibility = true,
                Number = CurrentRow.ID,
                Depth = CurrentRow.ZRef
            };

            var inclinationWindow = new SetDoubleCheckView(result);
            bool returnResult = inclinationWindow.ShowDialog().Value;

            if (returnResult)
            {
                if (result.BoolValue)
                {
                    MainViewModel.SetDirtyBit(true);
                    View.Charts.Box.ResetChartCache();

                    Test currTest = ReportDataSource.CurrentTest;
                    string folder = strWave == "P" ? "VP" : "VS";
                    string descr = strWave == "P" ? "S-wave" : "P-wave";

                    string pipFilename = System.IO.Path.Combine(ReportDataSource.SiteFolder, currTest.FolderName, folder, "PI.dat");
                    bool remove = true;

                    if (System.IO.File.Exists(pipFilename))
                    {
                        remove = false;
                        var msgResult = System.Windows.MessageBox.Show("There is a  previously disabled P.I. processing " + descr + ".\r\nIf the sensors distance of seismogram is changed, the P.I. processing will be deleted.\r\n\r\nAre you sure?",
                            "Warning", System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Warning);

                        if (msgResult == System.Windows.MessageBoxResult.OK)
                        {
                            remove = true;
                        }
                    }

                    if (remove)
                    {
                        System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                        try
                        {
                            System.IO.File.Delete(pipFilename);

                            int index = CurrentRow.ID;
                            int listBoxIndex = result.ListBoxItemSel;

                            if (listBoxIndex == (int)SensorDistanceOption.OnlyThis)
                            {
                                CurrentRow = TiElabMainList.FindById(index);
                                ChangeSensorDistance(CurrentRow, result.DoubleValue);
                            }
                            else if (listBoxIndex == (int)SensorDistanceOption.OnlyCurrentDepth)
                            {
                                CurrentRow = TiElabMainList.FindById(index);
                                double zRef = CurrentRow.ZRef;

                                // The first depth group whose ZRef equals the current row's is
                                // used.
                                var list = TiElabMainList.FirstOrDefault(x => x.ZRef == zRef);

                                foreach (var row in list.Strikes)
                                {
                                    ChangeSensorDistance(row, result.DoubleValue);
                                }
                            }
                            else if (listBoxIndex == (int)SensorDistanceOption.AllSeismogram)
                            {
                                foreach (var row in TiElabMainList)
                                {
                                    foreach (var strike in row.Strikes)
                                    {
                                        ChangeSensorDistance(strike, result.DoubleValue);
                                    }

                                    // Inside the all-strikes loop, the starting strike is
                                    // reselected and its depth row refilled after every depth
                                    // group.
                                    CurrentRow = TiElabMainList.FindById(index);
                                    SelectStrike(CurrentRow);
                                    ElabTIMainListItem zref = TiElabMainList.FindParent(CurrentRow);
                                    if (zref != null)
                                    {
                                        zref.Fill(TiElab);
                                    }
                                }

                                CurrentRow = TiElabMainList.FindById(index);
                                SelectStrike(CurrentRow);
                            }

                            CurrentRow = TiElabMainList.FindById(index);
                            SelectStrike(CurrentRow);
                            ElabTIMainListItem parent = TiElabMainList.FindParent(CurrentRow);
                            if (parent != null)
                            {
                                parent.Fill(TiElab);
                            }

                            // This replaces TiElabMainList with new row objects, so CurrentRow
                            // still refers to a row from the list just replaced.
                            LoadVsAcquire();
                            RefreshGridMessage message = new RefreshGridMessage() { Content = "StrikesGrid" };
                            Messenger.Default.Send(message);
                            View.Charts.Box.ResetChartCache(true);
                        }
                        finally
                        {
                            System.Windows.Input.Mouse.OverrideCursor = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads the row's strike and places the two sensors symmetrically around ZRef -
        /// Tip.DeltaZ: ZRef 5.3, DeltaZ 0.3 and a distance of 1.0 give 4.5 and 5.5. It then
        /// re-elaborates, stores the velocity within range and saves both the seismogram and the
        /// processings.
        /// </summary>
        private void ChangeSensorDistance(ElabTIListItem row, double distance)
        {
            CurrentRow = row;
            SelectStrike(row);

            double ref1 = CurrSismogramma.ZRef - CurrSismogramma.Tip.DeltaZ - distance / 2;
            double ref2 = CurrSismogramma.ZRef - CurrSismogramma.Tip.DeltaZ + distance / 2;

            CurrSismogramma.Sensors[0].ZSensor = ref1;
            CurrSismogramma.Sensors[1].ZSensor = ref2;

            ElabSeismogram(false);
            if (CurrentRow.Selection != Constants.VsNoise && CurrentRow.Selection != Constants.VsIgnore)
            {
                CurrentRow.Vs = (double)CurrSismogramma.V;

                if (CurrentRow.Vs < Vmin || CurrentRow.Vs > Vmax)
                {
                    CurrentRow.Vs = null;
                }
            }

            ReportDataSource.SaveVxSismogramma(CurrSismogramma, strWave);

            TiElab.FindById(row.ID).DeltaS = CurrSismogramma.DeltaS;
            MainViewModel.SetDirtyBit(true);
            View.Charts.Box.ResetChartCache();

            ReportDataSource.SaveElabTI(TiElab, strWave);
        }

        /// <summary>
        /// Sets the sensor spacing of the loaded seismogram, or of every strike at its depth when
        /// BoolValue is true. The new positions are worked out once from the loaded seismogram and
        /// reused for every strike at that depth.
        /// </summary>
        public void SetSensorDist(int id)
        {
            currElabTI = TiElab.FindById(id);

            CurrentRow = TiElabMainList.FindById(id);

            Model.SeismicData SismogrammaCopia = CurrSismogramma.Copy(false);

            var result = new Model.DialogDoubleValue()
            {
                Title = Properties.Testi.SetSensorDistance,
                Label = Properties.Testi.SensorDistance,
                CheckLabel = Properties.Testi.ApplyToAll,
                MeasureUnit = "m",
                DoubleValue = CurrSismogramma.Sensors[1].ZSensor - CurrSismogramma.Sensors[0].ZSensor,
                BoolValue = true,
                LabelVisibility = "Collapsed",
                ConverterVisibilitySwitchButton = "Visible"
            };

            var inclinationWindow = new SetDoubleCheckView(result);
            bool returnResult = inclinationWindow.ShowDialog().Value;

            if (returnResult)
            {
                if (result.BoolValue)
                {
                    double ref1 = CurrSismogramma.ZRef - CurrSismogramma.Tip.DeltaZ - result.DoubleValue / 2;
                    double ref2 = CurrSismogramma.ZRef - CurrSismogramma.Tip.DeltaZ + result.DoubleValue / 2;

                    // applico a tutti i colpi della profondità
                    int index = CurrentRow.ID;
                    foreach (var strike in TiElabMainList.FindByDepth(CurrentRow.ZRef))
                    {
                        SelectStrike(strike);

                        CurrSismogramma.Sensors[0].ZSensor = ref1;
                        CurrSismogramma.Sensors[1].ZSensor = ref2;

                        ElabSeismogram(false);
                        if (CurrentRow.Selection != Constants.VsNoise && CurrentRow.Selection != Constants.VsIgnore)
                        {
                            CurrentRow.Vs = (double)CurrSismogramma.V;

                            if (CurrentRow.Vs < Vmin || CurrentRow.Vs > Vmax)
                            {
                                CurrentRow.Vs = null;
                            }
                        }

                        ReportDataSource.SaveVxSismogramma(CurrSismogramma, strWave);
                        TiElab.FindById(strike.ID).DeltaS = CurrSismogramma.DeltaS;

                        ReportDataSource.SaveElabTI(TiElab, strWave);
                    }

                    CurrentRow = TiElabMainList.FindById(index);
                    SelectStrike(CurrentRow);
                    ElabTIMainListItem parent = TiElabMainList.FindParent(CurrentRow);

                    if (parent != null)
                    {
                        parent.Fill(TiElab);
                    }
                }
                else
                {
                    CurrSismogramma.Sensors[0].ZSensor = CurrSismogramma.ZRef - CurrSismogramma.Tip.DeltaZ - result.DoubleValue / 2;
                    CurrSismogramma.Sensors[1].ZSensor = CurrSismogramma.ZRef - CurrSismogramma.Tip.DeltaZ + result.DoubleValue / 2;

                    ElabSeismogram(false);

                    // In this single-strike path, the velocity is stored without the Vmin..Vmax
                    // check.
                    CurrentRow.Vs = (double)CurrSismogramma.V;

                    ReportDataSource.SaveVxSismogramma(CurrSismogramma, strWave);
                    currElabTI.DeltaS = CurrSismogramma.DeltaS;

                    ReportDataSource.SaveElabTI(TiElab, strWave);
                    ElabTIMainListItem parent = TiElabMainList.FindParent(CurrentRow);

                    if (parent != null)
                    {
                        parent.Fill(TiElab);
                    }
                }
            }
            RefreshGridMessage message = new RefreshGridMessage() { Content = "StrikesGrid" };
            Messenger.Default.Send(message);
        }

        /// <summary>
        /// Changes the probe tip of the loaded seismogram and moves ZRef to the row depth plus the
        /// tip offset: a depth of 5.0 with DeltaZ 0.3 gives 5.3. The seismogram is then
        /// re-elaborated and saved, and its velocity is stored unchecked.
        /// </summary>
        public void SetProbeType(int id, string zTip)
        {
            currElabTI = TiElab.FindById(id);

            CurrentRow = TiElabMainList.FindById(id);

            CurrSismogramma.Tip = new Model.Tip() { Name = zTip, DeltaZ = ReportDataSource.CurrentOptions.TipDistance(zTip) };

            CurrSismogramma.ZRef = CurrentRow.ZRef + CurrSismogramma.Tip.DeltaZ;
            ElabSeismogram(false);

            CurrentRow.Vs = (double)CurrSismogramma.V;

            ReportDataSource.SaveVxSismogramma(CurrSismogramma, strWave);
            currElabTI.DeltaS = CurrSismogramma.DeltaS;

            ReportDataSource.SaveElabTI(TiElab, strWave);

            ElabTIMainListItem parent = TiElabMainList.FindParent(CurrentRow);

            if (parent != null)
            {
                parent.Fill(TiElab);
            }

            MainViewModel.SetDirtyBit(true);
            View.Charts.Box.ResetChartCache();

            RefreshGridMessage message = new RefreshGridMessage() { Content = "StrikesGrid" };
            Messenger.Default.Send(message);
        }

        /// <summary>
        /// Moves the loaded seismogram, or every acquisition at its depth when AllSeism is set, to
        /// a new depth and tip. A strike whose depth changes is moved to the processing for the new
        /// depth, and Best/Good is rebalanced in both depths. LoadVsAcquire then rebuilds the list.
        /// Any error is logged.
        /// </summary>
        public void SetZRef(int id)
        {
            try
            {
                currElabTI = TiElab.FindById(id);

                CurrentRow = TiElabMainList.FindById(id);

                var result = new Model.DialogChangeDepth()
                {
                    Depth = CurrSismogramma.Zs,
                    Tip = CurrSismogramma.Tip.Name,
                    ZTip = CurrSismogramma.Zs + CurrSismogramma.Tip.DeltaZ,
                    ZtipOffset = CurrSismogramma.Tip.DeltaZ,
                    AllSeism = false
                };

                var inclinationWindow = new SetDepthView(result);
                bool returnResult = inclinationWindow.ShowDialog().Value;

                if (returnResult)
                {
                    bool allSeism = result.AllSeism;

                    CurrSismogramma.Copy(false);
                    List<SeismicData> sismogrammi = new List<SeismicData>();

                    if (allSeism)
                    {
                        List<SeismicData> sismog = ReportDataSource.LoadVxAcquire(strWave, false, ReportDataSource.CurrentTest.FolderName);
                        sismog = sismog.FindAll(x => x.Zs == CurrSismogramma.Zs);

                        sismogrammi = sismog;
                    }
                    else
                    {
                        sismogrammi.Add(CurrSismogramma);
                    }

                    foreach (var row in sismogrammi)
                    {

                        CurrSismogramma = row;
                        currElabTI = TiElab.FindById(row.ID);

                        CurrentRow = TiElabMainList.FindById(row.ID);

                        // The elaborated DeltaT from the record is copied into the seismogram
                        // before it is saved.
                        if (currElabTI.DeltaT.HasValue)
                        {
                            CurrSismogramma.DeltaT = currElabTI.DeltaT.Value;
                        }
                        ElabTIMainListItem oldRow = TiElabMainList.FirstOrDefault(x => x.ZRef == CurrSismogramma.Zs);
                        ElaborazioneTrueInterval oldElabTI = TiElab.Processings.FirstOrDefault(x => x.Z == CurrSismogramma.Zs);

                        CurrSismogramma.Tip.Name = result.Tip;
                        CurrSismogramma.Tip.DeltaZ = result.ZtipOffset;
                        CurrSismogramma.ZRef = result.Depth + CurrSismogramma.Tip.DeltaZ;

                        double ds = CurrSismogramma.Sensors[0].ZSensor;
                        double diffSens = CurrSismogramma.Sensors[1].ZSensor - ds;
                        // The sensors keep their spacing and are recentred on the new depth: 4.5
                        // and 5.5 moved to 6.0 become 5.5 and 6.5.
                        double S1sens = result.Depth - diffSens / 2;
                        double S2sens = result.Depth + diffSens / 2;

                        CurrSismogramma.Sensors[0].ZSensor = S1sens;
                        CurrSismogramma.Sensors[1].ZSensor = S2sens;

                        ReportDataSource.SaveVxSismogramma(CurrSismogramma, strWave);

                        MainViewModel.SetDirtyBit(true);
                        View.Charts.Box.ResetChartCache();

                        // The processing records change only when the depth changes. Otherwise
                        // just the seismogram is saved.
                        if (result.Depth != oldRow.ZRef)
                        {
                            ElabTIMainListItem newRow = TiElabMainList.FirstOrDefault(x => x.ZRef == CurrSismogramma.Zs);
                            ElaborazioneTrueInterval newElabTI = TiElab.Processings.FirstOrDefault(x => x.Z == CurrSismogramma.Zs);

                            //manage oldrow Best/Good
                            if (CurrentRow.Selection == Constants.VsBest)
                            {
                                var strk = oldRow.Strikes.FirstOrDefault(x => x.Selection == Constants.VsGood);
                                if (strk != null)
                                {
                                    strk.Selection = Constants.VsBest;
                                    var tiRow = TiElab.FindById(strk.ID);
                                    if (tiRow != null)
                                    {
                                        tiRow.Selection = Constants.VsBest;
                                    }
                                }
                            }

                            if (newRow != null)
                            {
                                bool condition = newRow.Strikes.Any(x => x.Selection == Constants.VsBest);
                                // A Best moving into a depth that already has one becomes Good. A
                                // Good moving into a depth without a Best, or into a new depth,
                                // becomes Best.
                                if (CurrentRow.Selection == Constants.VsBest && condition)
                                {
                                    CurrentRow.Selection = Constants.VsGood;
                                }
                                else if (CurrentRow.Selection == Constants.VsGood && !condition)
                                {
                                    CurrentRow.Selection = Constants.VsBest;
                                }
                                CurrentRow.ZRef = CurrSismogramma.Zs;
                            }
                            else
                            {
                                if (CurrentRow.Selection == Constants.VsGood)
                                {
                                    CurrentRow.Selection = Constants.VsBest;
                                }

                                CurrentRow.ZRef = CurrSismogramma.Zs;
                            }

                            // A missing depth gets a new processing, and the list is sorted again
                            // by Z so depths stay in ascending order.
                            if (newElabTI == null)
                            {
                                newElabTI = new ElaborazioneTrueInterval
                                {
                                    Z = CurrSismogramma.Zs
                                };

                                TiElab.Processings.Add(newElabTI);
                                TiElab.Processings = TiElab.Processings.OrderBy(x => x.Z).ToList();
                            }

                            newElabTI.Sismogrammi.Add(currElabTI);

                            currElabTI.Selection = CurrentRow.Selection;

                            // The record is removed from the old depth after being added to the
                            // new one, and an old processing left empty is dropped.
                            oldElabTI.Sismogrammi.Remove(currElabTI);
                            if (oldElabTI.Sismogrammi.Count == 0)
                            {
                                TiElab.Processings.Remove(oldElabTI);
                            }

                            currElabTI.DeltaS = CurrSismogramma.DeltaS;
                            currElabTI.DeltaT = CurrSismogramma.DeltaT;

                            ReportDataSource.SaveElabTI(TiElab, strWave);
                        }
                    }

                    LoadVsAcquire();
                }

                // The refresh is sent even when the dialog was cancelled, and it carries the
                // dialog's depth.
                RefreshGridMessage message = new RefreshGridMessage() { Content = "StrikesGrid", Depth = result.Depth };
                Messenger.Default.Send(message);
            }
            catch (Exception ex)
            {
                Log.Wl("VxElabViewModel.SetZRef: ", ex, true);
            }
        }

        /// <summary>
        /// Ensures that a depth with any Good or Best strike keeps one Best: if none is Best, the
        /// first Good one is promoted in both TiElab and the grid. The depth comes from CurrentRow,
        /// and the argument is only checked for null.
        /// </summary>
        private void CheckIfBestExists(SismogrammaTrueInterval currElabTI)
        {
            if (currElabTI != null)
            {
                List<SismogrammaTrueInterval> elemList =
                    TiElab.FindByDepth(CurrentRow.ZRef).Where(x => x.Selection == Constants.VsGood || x.Selection == Constants.VsBest).ToList();

                if (elemList.Count > 0)
                {
                    var elem = elemList.FirstOrDefault(x => x.Selection == Constants.VsBest);

                    if (elem == null)
                    {
                        elem = elemList.FirstOrDefault(x => x.Selection == Constants.VsGood);
                        elem.Selection = Constants.VsBest;

                        var row = TiElabMainList.FindById(elem.FileNumber);
                        if (row != null)
                        {
                            row.Selection = Constants.VsBest;
                        }
                    }
                }
            }
        }
    }
}
