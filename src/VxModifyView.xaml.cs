using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Charting;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ChartView;

namespace Sdmt
{
    /// <summary>
    /// Logica di interazione per VxModifyView.xaml
    /// </summary>
    public partial class VxModifyView : Window
    {
        /// <summary>
        /// Indicates that a range selection with the right mouse button is in progress
        /// </summary>
        private bool DynamicRange;

        /// <summary>
        /// Gets the view model.
        /// </summary>
        /// <value>
        /// The view model.
        /// </value>
        private ViewModel.VxModifyViewModel ViewModel
        {
            get
            {
                return DataContext as ViewModel.VxModifyViewModel;
            }
        }



        /// <summary>
        /// Inizializza una nuova istanza della classe <see cref="VxModifyView" />.
        /// </summary>
        public VxModifyView()
        {
            Owner = Application.Current.MainWindow;
            InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VxModifyView"/> class.
        /// </summary>
        public VxModifyView(Model.SeismicData sismogramma)
        {
            // Owner is assigned before InitializeComponent so placement relative to the main
            // window applies from the first layout.
            Owner = Application.Current.MainWindow;
            InitializeComponent();

            // Only wave type "S" selects the Vs labels; any other value, including null, shows the
            // Vp labels.
            VxLabel.Content = sismogramma.WaveType == "S" ? "Vs = " : "Vp =";
            ZvxLabel.Content = sismogramma.WaveType == "S" ? "ZVs" : "ZVp";

            // The data context must already be a VxModifyViewModel created by the XAML, otherwise
            // this cast throws.
            var myDataContext = (ViewModel.VxModifyViewModel)this.DataContext;
            myDataContext.SeismicData = sismogramma;

            // The view model is told to recompute only after the seismic data has been assigned.
            myDataContext.VxModifyChanged();
        }

        /// <summary>
        /// Changes the sfondo grafico into Gray
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The <see cref="RoutedEventArgs"/> instance containing the event data.
        /// </param>
        private void GraphBackground_Checked(object sender, RoutedEventArgs e)
        {
            ViewModel.GraphBackgroundColor = "Gray";
        }

        /// <summary>
        /// Changes the sfondo grafico into White
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The <see cref="RoutedEventArgs"/> instance containing the event data.
        /// </param>
        private void GraphBackground_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                ViewModel.GraphBackgroundColor = "White";
            }
            catch (Exception ex)
            {
                Classes.Log.W(65, "VsAcquire.GraphBackground_Unchecked", ex.Message);
            }
        }

        /// <summary>
        /// Traccia le posizioni dei punti del grafico
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The <see cref="TrackBallInfoEventArgs"/> instance containing the event data.
        /// </param>
        private void TrackInfoUpdated(object sender, TrackBallInfoEventArgs e)
        {
            int k = 0;
            Double xValue = 0;
            foreach (DataPointInfo info in e.Context.DataPointInfos)
            {
                // Every point is cast to ScatterDataPoint, so the chart is expected to hold
                // scatter series only.
                ScatterDataPoint dataPoint = (ScatterDataPoint)info.DataPoint;
                // Only the first point supplies the time shown and used for the window, so every
                // series is read at one shared time.
                if (k == 0)
                {
                    xValue = dataPoint.XValue;
                    info.DisplayContent = string.Format("{0}: {1:f2}", Properties.Testi.Tempo, dataPoint.XValue);
                }

                k++;
            }

            if (e.Context.DataPointInfos.Count > 1)
            {
                // The tooltip is reduced to that first point's entry, for example from three
                // entries to one.
                e.Context.DataPointInfos.RemoveRange(1, e.Context.DataPointInfos.Count - 1);
            }

            // While the right button is held, dragging edits the cut window and switches the view
            // model to window type 2 with no rephasing.
            if ((Mouse.RightButton == MouseButtonState.Pressed))
            {
                ViewModel.CutWindowType = 2;
                ViewModel.RephaseType = 0;
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    // With Ctrl held, a time outside the window extends the nearer bound; inside
                    // it moves whichever bound is closer. For a window of 1 to 5, a time of 2
                    // moves the minimum to 2.
                    if (xValue <= ViewModel.CutParamMin)
                    {
                        ViewModel.CutParamMin = xValue;
                    }
                    else if (xValue >= ViewModel.CutParamMax)
                    {
                        ViewModel.CutParamMax = xValue;
                    }
                    else if (Math.Abs(xValue - ViewModel.CutParamMin.Value) < Math.Abs(ViewModel.CutParamMax.Value - xValue))
                    {
                        ViewModel.CutParamMin = xValue;
                    }
                    else
                    {
                        ViewModel.CutParamMax = xValue;
                    }
                }
                else if (!DynamicRange)
                {
                    // The first tracked point of a right-drag collapses the window to a single
                    // time, and later points stretch it on either side.
                    ViewModel.CutParamMax = ViewModel.CutParamMin = xValue;
                    DynamicRange = true;
                }
                else
                {
                    if (xValue > ViewModel.CutParamMin)
                    {
                        ViewModel.CutParamMax = xValue;
                    }
                    else
                    {
                        ViewModel.CutParamMin = xValue;
                    }
                }
            }
            else
            {
                // Releasing the right button ends the drag, so the next right-drag starts a new
                // window.
                DynamicRange = false;
                if (Keyboard.IsKeyDown(Key.LeftShift))
                {
                    // Left Shift moves only the start and right Shift only the end, and neither
                    // may pass the other bound, so the minimum stays below the maximum.
                    if (xValue < ViewModel.CutParamMax)
                    {
                        ViewModel.CutParamMin = xValue;
                    }
                }

                if (Keyboard.IsKeyDown(Key.RightShift))
                {
                    if (xValue > ViewModel.CutParamMin)
                    {
                        ViewModel.CutParamMax = xValue;
                    }
                }
            }
        }

        /// <summary>
        /// Zooms the changed.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The <see cref="ChartZoomChangedEventArgs" /> instance containing the event data.
        /// </param>
        private void ZoomChanged(object sender, ChartZoomChangedEventArgs e)
        {
        }

        /// <summary>
        /// Handles the PanOffsetChanged event of the RadCartesianChart control.
        /// </summary>
        /// <param name="sender">
        /// The source of the event.
        /// </param>
        /// <param name="e">
        /// The <see cref="ChartPanOffsetChangedEventArgs" /> instance containing the event data.
        /// </param>
        private void PanOffsetChanged(object sender, ChartPanOffsetChangedEventArgs e)
        {
        }


        /// <summary>
        /// Gestisce l'evento apertura della finestra
        /// </summary>
        /// <param name="sender">
        /// origine dell'evento
        /// </param>
        /// <param name="e">
        /// The <see cref="RoutedEventArgs" /> instance containing the event data.
        /// </param>
        private void VxModifyDialog_Loaded(object sender, RoutedEventArgs e)
        {
            bool setSizeAndLocation = false;
            // The window must fit inside the primary screen with margins of 90 by 50 pixels; the
            // size is changed only when it exceeds them.
            double W = SystemParameters.PrimaryScreenWidth - 90;
            double H = SystemParameters.PrimaryScreenHeight - 50;
            if (W < Width)
            {
                Width = W;
                setSizeAndLocation = true;
            }

            if (H < Height)
            {
                Height = H;
                setSizeAndLocation = true;
            }

            if (!setSizeAndLocation)
            {
                                                                            return;
            }

            // If shrinking would go below the minimum size, the minimum size is used and the
            // window is placed at the top-left corner instead of being centred.
            if (Width < MinWidth || Height < MinHeight)
            {
                Width = MinWidth;
                Height = MinHeight;
                Left = 0;
                Top = 0;
            }
            else
            {
                Left = (SystemParameters.PrimaryScreenWidth / 2) - (Width / 2);
                Top = (SystemParameters.PrimaryScreenHeight / 2) - (Height / 2);
            }
        }

        /// <summary>
        /// Gestisce l'evento che intercetta la chiusura della finestra
        /// consentendo di inibirla
        /// </summary>
        /// <param name="sender">
        /// origine dell'evento
        /// </param>
        /// <param name="e">
        /// The <see cref="CancelEventArgs" /> instance containing the event data.
        /// </param>
        private void VxModifyView_Closing(object sender, CancelEventArgs e)
        {
            MessageBoxResult res = MessageBoxResult.No;

            // The user is asked only when there are unsaved changes; otherwise closing goes ahead
            // without a prompt.
            if (ViewModel.IsDirty == true)
            {
                res = MessageBox.Show(Properties.Testi.SalvaDatiNonSalvati, Properties.Testi.DatiNonSalvati, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                if (res == MessageBoxResult.Cancel)
                {
                    // Cancel keeps the window open; Yes closes it with DialogResult true, and No
                    // closes it without setting DialogResult.
                    e.Cancel = true;
                    return;
                }

                if (res == MessageBoxResult.Yes)
                {
                    // DialogResult can only be set when the window was opened with ShowDialog.
                    this.DialogResult = true;
                }
            }
        }

        /// <summary>
        /// Handles the MouseDoubleClick event of the RadCartesianChart control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void RadCartesianChart_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (sender.GetType() == typeof(RadCartesianChart))
            {
                RadCartesianChart chart = (RadCartesianChart)sender;
                if (chart != null)
                {
                    // A double-click resets the horizontal zoom to the full range from 0 to 1.
                    chart.HorizontalZoomRangeStart = 0;
                    chart.HorizontalZoomRangeEnd = 1;
                }
            }
        }
    }
}
