/*
 * A WPF user control for an acquisition screen whose view model comes from its DataContext. When
 * the DataContext changes, the outgoing view model's acquisition, trigger and display settings are
 * copied into the InterfaceValuesTI object held by MainViewModel.InterfaceValuesTIVp. After
 * loading, the control refreshes sensor heights whenever a MessageSeismogram message arrives.
 * Chart trackball moves, read together with the current mouse and keyboard state, edit the cut
 * window bounds on the view model.
 */
using GalaSoft.MvvmLight.Messaging;
using Sdmt.Classes;
using Sdmt.Properties;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls.ChartView;

namespace Sdmt
{
    /// <summary>
    /// Interaction logic for VpAcquireView.xaml
    /// </summary>
    public partial class VpAcquireView : UserControl
    {
        /// <summary>
        /// Null when DataContext is not a VpAcquireViewModel; only UpdateTip tolerates that, so the
        /// other handlers need a view model to be set.
        /// </summary>
        private ViewModel.VpAcquireViewModel ViewModel => DataContext as ViewModel.VpAcquireViewModel;

        public VpAcquireView()
        {
            // The wait cursor stays on until the Loaded handler clears it.
            Mouse.OverrideCursor = Cursors.Wait;

            InitializeComponent();

            Loaded += VpAcquireView_Loaded;
            DataContextChanged += VpAcquireView_DataContextChanged;
        }

        private void VpAcquireView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only the old value is read, so the settings captured are those of the view model
            // being replaced.
            if (e.OldValue is ViewModel.VpAcquireViewModel viewModel)
            {
                try
                {
                    InterfaceValuesTI interfaceValuesTI = Sdmt.ViewModel.MainViewModel.InterfaceValuesTIVp ?? new InterfaceValuesTI();
                    {
                        interfaceValuesTI.Zref = viewModel.ZRef;
                        interfaceValuesTI.OffsetTip = viewModel.ZTip;

                        interfaceValuesTI.IsAutoGain = viewModel.AutoGain;
                        interfaceValuesTI.ComboGainValue = viewModel.Gain;
                        interfaceValuesTI.ComboTsampleValue = viewModel.TSample;
                        interfaceValuesTI.NumSamples = viewModel.NumSamples;
                        interfaceValuesTI.HammerDistance = viewModel.HammerDist;

                        interfaceValuesTI.ComboTriggerValue = viewModel.Trigger;
                        interfaceValuesTI.Sensitivity = viewModel.Sensitivity;
                        interfaceValuesTI.TimeShift = viewModel.Delay;
                        interfaceValuesTI.Notes = viewModel.Notes;

                        interfaceValuesTI.ShowGrid = viewModel.ShowGrid;
                        interfaceValuesTI.GraphBackground = viewModel.GraphBackground; 
                        interfaceValuesTI.ShowWindow = viewModel.ShowWindow;
                    }
                }
                catch (Exception ex)
                {
                    // The exception is logged and swallowed, so fields assigned before the failure
                    // keep their new values.
                    Log.Wl("VpAcquireView_DataContextChanged: ", ex, true, true);
                }
            }
        }

        private void VpAcquireView_Loaded(object sender, RoutedEventArgs e)
        {
            // Messages are received with this control registered as the recipient.
            Messenger.Default.Register<MessageSeismogram>(this, action => UpdateTip());
            Mouse.OverrideCursor = null;
        }

        private void UpdateTip()
        {
            ViewModel?.UpdateZSensors(true);
        }

        private void GraphBackground_Checked(object sender, RoutedEventArgs e)
        {
            // Checked gives Gray and unchecked gives White.
            ViewModel.GraphBackgroundColor = "Gray";
        }

        private void GraphBackground_Unchecked(object sender, RoutedEventArgs e)
        {
            ViewModel.GraphBackgroundColor = "White";
        }

        private void ToggleInclination(object sender, EventArgs e)
        {
            ViewModel.OpenInclination = !ViewModel.OpenInclination;
            // The new state is written after the toggle, so the registry matches what is shown.
            Utilities.SaveRegistryKey("VxOpenInclination", ViewModel.OpenInclination);
        }

        /// <summary>
        /// True while a plain right-button drag is in progress, after its first trackball sample.
        /// </summary>
        private bool DynamicRange = false;

        /// <summary>
        /// Only the first data point's X value is used: it labels the tooltip, and the other
        /// entries are removed so the tooltip shows one line.
        /// </summary>
        private void TrackInfoUpdated(object sender, TrackBallInfoEventArgs e)
        {
            int i = 0;
            double x_value = 0;
            foreach (DataPointInfo dataPointInfo in e.Context.DataPointInfos)
            {
                Telerik.Charting.ScatterDataPoint dataPointInfo2 = (Telerik.Charting.ScatterDataPoint)dataPointInfo.DataPoint;
                if (i == 0)
                {
                    x_value = dataPointInfo2.XValue;
                    dataPointInfo.DisplayContent = $"{Testi.Tempo}: {dataPointInfo2.XValue:f2}";
                }
                i++;
            }
            if (e.Context.DataPointInfos.Count > 1)
            {
                e.Context.DataPointInfos.RemoveRange(1, e.Context.DataPointInfos.Count - 1);
            }

            if (ViewModel.ShowWindow)
            {
                // ManualWindow stays true while the bounds are edited and goes back to false at
                // the end.
                ViewModel.ManualWindow = true;

                if (Mouse.RightButton == MouseButtonState.Pressed)
                {
                    ViewModel.Windowing = 2;
                    ViewModel.RephaseType = 0;

                    // With Ctrl held, a bound is extended when x lies outside the window, or else
                    // the nearer bound moves. With min 10 and max 30, x = 14 is 4 from min and 16
                    // from max, so min becomes 14.
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                    {
                        if (x_value <= ViewModel.CutWindowMin)
                        {
                            ViewModel.CutWindowMin = x_value;
                        }
                        else if (x_value >= ViewModel.CutWindowMax)
                        {
                            ViewModel.CutWindowMax = x_value;
                        }
                        else if (Math.Abs(x_value - (double) ViewModel.CutWindowMin) < Math.Abs((double)ViewModel.CutWindowMax - x_value))
                        {
                            ViewModel.CutWindowMin = x_value;
                        }
                        else
                        {
                            ViewModel.CutWindowMax = x_value;
                        }
                    }
                    else if (!DynamicRange)
                    {
                        // The first sample of a drag collapses the window to a single point.
                        ViewModel.CutWindowMin = ViewModel.CutWindowMax = x_value;
                        DynamicRange = true;
                    }
                    else
                    {
                        // Later samples set max when x is right of min, or min otherwise. Starting
                        // at 20, a move to 25 gives max 25, then a move to 15 gives min 15.
                        if (x_value > ViewModel.CutWindowMin)
                        {
                            ViewModel.CutWindowMax = x_value;
                        }
                        else
                        {
                            ViewModel.CutWindowMin = x_value;
                        }
                    }
                }
                else
                {
                    // Releasing the right button ends the drag, so the next one starts with a
                    // fresh collapse.
                    DynamicRange = false;

                    // Left Shift moves min and Right Shift moves max, each only while min stays
                    // below max.
                    if (Keyboard.IsKeyDown(Key.LeftShift) && x_value < ViewModel.CutWindowMax)
                    {
                        ViewModel.CutWindowMin = x_value;
                    }
                    if (Keyboard.IsKeyDown(Key.RightShift) && x_value > ViewModel.CutWindowMin)
                    {
                        ViewModel.CutWindowMax = x_value;
                    }
                }

                ViewModel.ManualWindow = false;
            }
        }
    }
}
