/*
 * Code-behind for an acquisition view. It manages focus and keyboard shortcuts for its buttons,
 * lets the user set a time cut window on the chart with the mouse and modifier keys, and filters
 * typed numbers. When the DataContext is replaced, the outgoing view model's settings are copied
 * into MainViewModel.InterfaceValuesTI. Loaded clears the wait cursor set in the constructor,
 * focuses the acquire button, registers for ChangeFocus and MessageSeismogram messages and
 * attaches the KeyDown handler. Unloaded resets MainViewModel.StopUsbEvent and drops the
 * ChangeFocus registration. Most handlers catch their exceptions and pass them to Log.Wl.
 */
using Microsoft.Win32;
using Sdmt.BusinessObjects;
using Sdmt.Classes;
using Sdmt.Helpers;
using Sdmt.Properties;
using Sdmt.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Sdmt
{
    using Telerik.Windows.Controls;
    using Telerik.Windows.Controls.ChartView;

    public partial class VsAcquireView : UserControl
    {
        // ====================================================================
        private bool DynamicRange;
        public VsAcquireView()
        {
            // The wait cursor stays until the Loaded handler sets OverrideCursor back to null.
            Mouse.OverrideCursor = Cursors.Wait;
            InitializeComponent();
            Loaded += VsAcquireView_Loaded;
            Unloaded += VsAcquireView_Unloaded;
            // can't be made into lamda expression due to init problem with view model
            DataContextChanged += VsAcquireView_DataContextChanged;
        }
        // --------------------------------------------------------------------
        // the view model of the view
        private VsAcquireViewModel ViewModel
        {
            get { return DataContext as VsAcquireViewModel; }
        }
        // ====================================================================
        private void VsAcquireView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            // When the DataContext is first set, OldValue is not a VsAcquireViewModel (for
            // instance null), so nothing is copied.
            try
            {
                // save user data of last test
                if (args.OldValue is VsAcquireViewModel old)
                {
                    // Settings are copied property by property, and a few names differ: ZRef goes
                    // to Zref, ZTip to OffsetTip, Delay to TimeShift, HammerDist to
                    // HammerDistance.
                    var ti = MainViewModel.InterfaceValuesTI;
                    ti.Zref = old.ZRef;
                    ti.OffsetTip = old.ZTip;
                    ti.IsAutoGain = old.AutoGain;
                    ti.ComboGainValue = old.Gain;
                    ti.ComboTsampleValue = old.TSample;
                    ti.NumSamples = old.NumSamples;
                    ti.HammerDistance = old.HammerDist;
                    ti.ComboTriggerValue = old.Trigger;
                    ti.Sensitivity = old.Sensitivity;
                    ti.TimeShift = old.Delay;
                    ti.Notes = old.Notes;
                    ti.ShowGrid = old.ShowGrid;
                    ti.GraphBackground = old.GraphBackground;
                    ti.ShowWindow = old.ShowWindow;
                }
            }
            catch (Exception e)
            {
                Log.Wl(nameof(VsAcquireView_DataContextChanged), e, true, true);
            }
        }
        // --------------------------------------------------------------------
        private void VsAcquireView_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                MainViewModel.StopUsbEvent = false;
                // Removes this view's ChangeFocus registrations, so FocusElement is no longer
                // called after unload.
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Unregister<ChangeFocus>(this);
            }
            catch (Exception ex)
            {
                Log.Wl(nameof(VsAcquireView_Unloaded), ex, true, true);
            }
        }
        // --------------------------------------------------------------------
        private void VsAcquireView_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = null;
                // Sets the logical focus inside this control's focus scope so the acquire button
                // is the starting element.
                FocusManager.SetFocusedElement(this, acquireBtn as IInputElement);
                // register to focus change requests
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<ChangeFocus>(this, FocusElement);
                // we handle the key input
                KeyDown += OnKeyDown;
                // register to refresh graphics
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<MessageSeismogram>(this, _ => UpdateTip());
            }
            catch (Exception ex)
            {
                Log.Wl(nameof(VsAcquireView_Loaded), ex, true, true);
            }
        }
        // --------------------------------------------------------------------
        private void UpdateTip()
        {
            // The null-conditional call does nothing when the DataContext is not a
            // VsAcquireViewModel.
            ViewModel?.UpdateZSensors(true);
        }
        // --------------------------------------------------------------------
        /// <summary>
        /// set the focus to element
        /// </summary>
        /// <param name="focus"></param>
        private void FocusElement(ChangeFocus focus)
        {
            try
            {
                // Only "acquisisci" (acquire button) and "salva" (save button) move keyboard
                // focus; any other value is ignored.
                switch (focus.FocusElement)
                {
                    case "acquisisci":
                        Keyboard.Focus(acquireBtn);
                        break;

                    case "salva":
                        Keyboard.Focus(saveBtn);
                        break;
                }
            }
            catch (Exception e)
            {
                Log.Wl("VsAcquireView." + nameof(FocusElement), e, true, true);
            }
        }
        // some keys cannot be handled via Input binding
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                var Button = Keyboard.FocusedElement as Control;
                // The exact type check leaves button null for focused elements that are not
                // exactly RadButton, including subclasses. This limits the Tab redirect below to
                // the acquire RadButton.
                RadButton button = Keyboard.FocusedElement.GetType() == typeof(RadButton) ? (RadButton)Button : null;
                // Keys are read with Keyboard.IsKeyDown, and only LeftAlt counts. Alt+Z always
                // focuses the step button and calls Step. Alt+S and Alt+A act only when their
                // buttons are enabled, yet they mark the key handled either way. The checks are
                // separate ifs, so holding several letters can fire several actions.
                if (Keyboard.IsKeyDown(Key.LeftAlt) && Keyboard.IsKeyDown(Key.Z))
                {
                    e.Handled = true;
                    Keyboard.Focus(stepBtn);
                    ViewModel.Step();
                }
                if (Keyboard.IsKeyDown(Key.LeftAlt) && Keyboard.IsKeyDown(Key.S))
                {
                    e.Handled = true;
                    if (saveBtn.IsEnabled)
                    {
                        Keyboard.Focus(saveBtn);
                        ViewModel.SaveVsAcquire();
                    }
                }
                if (Keyboard.IsKeyDown(Key.LeftAlt) && Keyboard.IsKeyDown(Key.A))
                {
                    e.Handled = true;
                    if (acquireBtn.IsEnabled)
                    {
                        Keyboard.Focus(acquireBtn);
                        ViewModel.Acquire();
                    }
                }
                // Tab from the acquire button goes straight to the step button instead of
                // following the normal tab order.
                if (button != null && button.Name == "acquireBtn" && Keyboard.IsKeyDown(Key.Tab))
                {
                    e.Handled = true;
                    Keyboard.Focus(stepBtn);
                }
            }
            catch (Exception ex)
            {
                Log.Wl("VsAcquireView." + nameof(OnKeyDown), ex, true, true);
            }
        }
        // ====================================================================
        private void GraphBackground_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ViewModel != null)
                {
                    // A checked background toggle shows a gray chart background; unchecking it
                    // (below) returns to white.
                    ViewModel.GraphBackgroundColor = "Gray";
                }
            }
            catch (Exception ex)
            {
                Log.Wl("VsAcquireView." + nameof(GraphBackground_Checked), ex, true, true);
            }
        }
        // --------------------------------------------------------------------
        private void GraphBackground_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ViewModel != null)
                {
                    ViewModel.GraphBackgroundColor = "White";
                }
            }
            catch (Exception ex)
            {
                Log.Wl("VsAcquireView." + nameof(GraphBackground_Unchecked), ex, true, true);
            }
        }
        // --------------------------------------------------------------------
        /// <summary>
        /// show, hide inclination panel
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ToggleInclination(Object sender, EventArgs e)
        {
            try
            {
                // Flips the panel state and stores the new value in the registry under
                // "VxOpenInclination".
                ViewModel.OpenInclination = !ViewModel.OpenInclination;
                Utilities.SaveRegistryKey("VxOpenInclination", ViewModel.OpenInclination);
            }
            catch (Exception ex)
            {
                Log.Wl("VsAcquireView." + nameof(ToggleInclination), ex, true, true);
            }
        }
        // ====================================================================
        /// <summary>
        /// read mouse position when right click to evaluate signal cut limit (time)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TrackInfoUpdated(object sender, TrackBallInfoEventArgs e)
        {
            try
            {
                // Only the first data point is used: its X value becomes x1 and its label. For
                // example, an XValue of 12.3456 is shown as "<Tempo>: 12.35".
                int j = 0;
                double x1 = 0;
                foreach (DataPointInfo info in e.Context.DataPointInfos)
                {
                    // The cast assumes every tracked point is a ScatterDataPoint; any other kind
                    // throws and is logged by the catch below.
                    Telerik.Charting.ScatterDataPoint p = (Telerik.Charting.ScatterDataPoint)info.DataPoint;

                    if (j == 0)
                    {
                        x1 = p.XValue;
                        info.DisplayContent = String.Format("{0}: {1:f2}", Sdmt.Properties.Testi.Tempo, p.XValue);
                    }
                    j++;
                }
                if (e.Context.DataPointInfos.Count > 1)
                {
                    // Drops every point after the first, so the trackball shows a single time
                    // line.
                    e.Context.DataPointInfos.RemoveRange(1, e.Context.DataPointInfos.Count - 1);
                }
                // Mouse edits of the cut window happen only while the window is shown.
                // ManualWindow is true while the limits change here and goes back to false at the
                // end.
                if (ViewModel.ShowWindow)
                {
                    ViewModel.ManualWindow = true;
                    if (Mouse.RightButton == MouseButtonState.Pressed)
                    {
                        // Any right-button edit switches windowing to Manual and rephasing to
                        // Automatic before the limits move.
                        ViewModel.Windowing = (int)CutWindowTypes.Manual;
                        ViewModel.RephaseType = (int)RephaseTypes.Automatic;
                        // With Ctrl held, x1 moves the nearer limit or extends the window past an
                        // edge. With min 10 and max 30: 5 sets min, 35 sets max, 18 sets min (8 <
                        // 12), 22 sets max (12 vs 8), and 20 is equally close, so it goes to max.
                        if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                        {
                            if (x1 <= ViewModel.CutWindowMin)
                            {
                                ViewModel.CutWindowMin = x1;
                            }
                            else if (x1 >= ViewModel.CutWindowMax)
                            {
                                ViewModel.CutWindowMax = x1;
                            }
                            else if (Math.Abs(x1 - ViewModel.CutWindowMin.Value) < Math.Abs(ViewModel.CutWindowMax.Value - x1))
                            {
                                ViewModel.CutWindowMin = x1;
                            }
                            else
                            {
                                ViewModel.CutWindowMax = x1;
                            }
                        }
                        else
                        {
                            // Without Ctrl, DynamicRange marks a drag in progress. The first
                            // update collapses the window to x1, and later ones set max when x1 is
                            // above min, otherwise min. For example, pressing at 10 then dragging
                            // to 15 and back to 8 gives min 8 and max 15.
                            if (!DynamicRange)
                            {
                                ViewModel.CutWindowMax = ViewModel.CutWindowMin = x1;
                                DynamicRange = true;
                            }
                            else
                            {
                                if (x1 > ViewModel.CutWindowMin)
                                {
                                    ViewModel.CutWindowMax = x1;
                                }
                                else
                                {
                                    ViewModel.CutWindowMin = x1;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Releasing the right button ends the drag, so the next press starts a new
                        // window. With the button up, LeftShift moves min only below max and
                        // RightShift moves max only above min, so the limits never cross.
                        DynamicRange = false;
                        if (Keyboard.IsKeyDown(Key.LeftShift) && x1 < ViewModel.CutWindowMax)
                        {
                            ViewModel.CutWindowMin = x1;
                        }
                        if (Keyboard.IsKeyDown(Key.RightShift) && x1 > ViewModel.CutWindowMin)
                        {
                            ViewModel.CutWindowMax = x1;
                        }
                    }
                    ViewModel.ManualWindow = false;
                }
            }
            catch (Exception ex)
            {
                Log.Wl("VsAcquireView." + nameof(TrackInfoUpdated), ex, true, true);
            }
        }
        // some input value validation
        private void PrevievIntegerTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                string currentText = ((TextBox)sender).Text;
                // WPF discards the typed text when Handled is true, so the result from
                // Tools.OnlyIntegerNumber decides whether the input is kept.
                e.Handled = Tools.OnlyIntegerNumber(e.Text, currentText);
            }
            catch (Exception ex)
            {
                Log.Wl("VsAcquireView." + nameof(PrevievIntegerTextInput), ex, true, true);
            }
        }

        private void PrevieTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                string currentText = ((TextBox)sender).Text;
                // Same as the integer filter, but Tools.OnlyNumber decides, given the typed text
                // and the box's current content.
                e.Handled = Tools.OnlyNumber(e.Text, currentText);
            }
            catch (Exception ex)
            {
                Log.Wl("VsAcquireView.PreviewTextInput", ex, true, true);
            }
        }
        /// <summary>
        /// remove white spaces and convert "," to "." to allow possibility to evaluate math expression
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            try
            {
                TextBox tb = (TextBox)sender;
                // For example, " 1,5 " becomes "1.5".
                tb.Text = tb.Text.Trim().Replace(",", ".");
            }
            catch (Exception ex)
            {
                Log.Wl("VsAcquireView." + nameof(TextBox_LostKeyboardFocus), ex, true, true);
            }
        }
    }
}
