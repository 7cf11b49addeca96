/*
 * Code-behind for a load-cycle chart view that switches the horizontal axis of two charts between
 * modes according to view model flags and UI switches. In time mode, series A, B and C use their
 * own time values and the Ed series uses time A. In cycle mode, every series uses the row number.
 * A base-10 logarithmic axis with dashed minor grid lines is available only in time mode.
 * UserControl_Loaded replays the stored flags through the same switch handlers, and masked-input
 * edits mark the view model dirty.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Telerik.Windows.Controls;
using Sdmt.ViewModel;
using Telerik.Windows.Controls.ChartView;
using Sdmt.Model;

namespace Sdmt
{
    /// <summary>
    /// Logica di interazione per LoadCycleElabView.xaml
    /// </summary>
    public partial class LoadCycleElabView : UserControl
    {
        /// <summary>
        /// Evaluates to null whenever DataContext is not a LoadCycleElabViewModel, so every handler
        /// that uses it checks for null first.
        /// </summary>
        private LoadCycleElabViewModel ViewModel => DataContext as LoadCycleElabViewModel;

        public LoadCycleElabView()
        {
            // The wait cursor covers InitializeComponent and stays until the Loaded handler resets
            // it to null.
            Mouse.OverrideCursor = Cursors.Wait;
            InitializeComponent();
            Loaded += LoadCycleElabView_Loaded;
        }

        private void LoadCycleElabView_Loaded(object sender, RoutedEventArgs e) {
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Each factor times 2 to 9 gives the minor grid values for one decade, e.g. 0.01 gives
        /// 0.02 to 0.09 and 100 gives 200 to 900, for 40 lines per chart.
        /// </summary>
        private static double[] factors = { 0.01, 0.1, 1.0, 10.0, 100.0 };
        /// <summary>
        /// Dash pattern of 4 on and 2 off, shared by every grid-line annotation.
        /// </summary>
        private static DoubleCollection dash = new DoubleCollection() { 4.0, 2.0 };

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null) {
                // Time must be applied before log: if TimeAxis is false, TimeSwitch_Unchecked sets
                // LogAxis to false, so the check below then picks LogSwitch_Unchecked.
                if (ViewModel.TimeAxis)
                    TimeSwitch_Checked (this, new RoutedEventArgs());
                else
                    TimeSwitch_Unchecked (this, new RoutedEventArgs());
                if (ViewModel.LogAxis)
                    LogSwitch_Checked (this, new RoutedEventArgs());
                else
                    LogSwitch_Unchecked (this, new RoutedEventArgs());
            }
        }

        private void TimeSwitch_Checked (object sender, RoutedEventArgs e) {
            LineA.XValueBinding = new GenericDataPointBinding<LoadCycleAcquisitionItem, double?> () { ValueSelector = LoadCycleItem => LoadCycleItem.TimeA };
            LineB.XValueBinding = new GenericDataPointBinding<LoadCycleAcquisitionItem, double?> () { ValueSelector = LoadCycleItem => LoadCycleItem.TimeB };
            LineC.XValueBinding = new GenericDataPointBinding<LoadCycleAcquisitionItem, double?> () { ValueSelector = LoadCycleItem => LoadCycleItem.TimeC };
            // The Ed series has no time of its own here and is plotted against time A.
            LineEd.XValueBinding = new GenericDataPointBinding<LoadCycleAcquisitionItem, double?> () { ValueSelector = LoadCycleItem => LoadCycleItem.TimeA };
            // Keeps the current axis object (linear or logarithmic) but drops any "n0" format left
            // from cycle mode.
            LoadCycleChart.HorizontalAxis.LabelFormat = LoadCycleEdChart.HorizontalAxis.LabelFormat = null;
            LoadCycleChart.HorizontalAxis.Title = LoadCycleEdChart.HorizontalAxis.Title = String.Format ("{0} [min]", Sdmt.Properties.Testi.Tempo);
            // Logarithmic scaling is offered only when X is time.
            LogSwitch.IsEnabled = true;
        }

        private void TimeSwitch_Unchecked (object sender, RoutedEventArgs e) {
            // Cycle mode cannot be logarithmic, so the stored flag is cleared to match.
            if (ViewModel != null)
                ViewModel.LogAxis = false;
			// Old grid-line annotations are bound to the axis being replaced, so they are cleared
			// first.
			LoadCycleChart.Annotations.Clear();
			LoadCycleChart.HorizontalAxis = new LinearAxis () { LabelFormat = "n0", Title = Sdmt.Properties.Testi.NCycle };
			LoadCycleEdChart.Annotations.Clear();
			LoadCycleEdChart.HorizontalAxis = new LinearAxis () { LabelFormat = "n0", Title = Sdmt.Properties.Testi.NCycle };
			// The row number becomes the cycle index on X.
			LineA.XValueBinding = new GenericDataPointBinding<LoadCycleAcquisitionItem, double?> () { ValueSelector =
				(LoadCycleItem) => Convert.ToDouble(LoadCycleItem.RowNumber) };
            LineB.XValueBinding = new GenericDataPointBinding<LoadCycleAcquisitionItem, double?> () { ValueSelector =
                (LoadCycleItem) => Convert.ToDouble(LoadCycleItem.RowNumber) };
            LineC.XValueBinding = new GenericDataPointBinding<LoadCycleAcquisitionItem, double?> () { ValueSelector =
                (LoadCycleItem) => Convert.ToDouble(LoadCycleItem.RowNumber) };
            LineEd.XValueBinding = new GenericDataPointBinding<LoadCycleAcquisitionItem, double?> () { ValueSelector =
                (LoadCycleItem) => Convert.ToDouble(LoadCycleItem.RowNumber) };
            LogSwitch.IsEnabled = false;
        }

        private void LogSwitch_Checked (object sender, RoutedEventArgs e) {
            // The title is read before the axis is replaced, because the new axis object would
            // otherwise have none.
            object title = LoadCycleChart.HorizontalAxis.Title;
			LoadCycleChart.HorizontalAxis = new LogarithmicAxis () {
				LogarithmBase = 10.0,
				Minimum = 0.0,
				Maximum = 1000.0,
				SmartLabelsMode = Telerik.Charting.AxisSmartLabelsMode.OneRow,
				Title = title
			};
            // Adds 5 × 8 = 40 dashed annotations tied to the new axis.
            for (int i = 0; i < factors.Length; i++) {
				for (int j = 2; j < 10; j++) {
					LoadCycleChart.Annotations.Add (new CartesianGridLineAnnotation () { 
						Axis = LoadCycleChart.HorizontalAxis, Value = j * factors[i], 
						Stroke = System.Windows.Media.Brushes.LightGray,
						DashArray = dash
					});
				}
			}
			LoadCycleEdChart.HorizontalAxis = new LogarithmicAxis () {
				LogarithmBase = 10.0,
				Minimum = 0.0,
				Maximum = 1000.0,
				SmartLabelsMode = Telerik.Charting.AxisSmartLabelsMode.OneRow,
				Title = title
			};
            for (int i = 0; i < factors.Length; i++) {
				for (int j = 2; j < 10; j++) {
					LoadCycleEdChart.Annotations.Add (new CartesianGridLineAnnotation () {
						Axis = LoadCycleEdChart.HorizontalAxis, Value = j * factors[i],
						Stroke = System.Windows.Media.Brushes.LightGray,
						DashArray = dash
					});
				}
			}
        }

        private void LogSwitch_Unchecked (object sender, RoutedEventArgs e) {
            var title = LoadCycleChart.HorizontalAxis.Title;
			// Removes the logarithmic grid lines, which would otherwise remain on the new linear
			// axis.
			LoadCycleChart.Annotations.Clear();
			LoadCycleChart.HorizontalAxis = new LinearAxis () { Title = title };
			LoadCycleEdChart.Annotations.Clear();
			LoadCycleEdChart.HorizontalAxis = new LinearAxis () { Title = title };
        }

        private void MaskedInput_ValueChanged (object sender, Telerik.Windows.RadRoutedEventArgs e) {
			// Value changes raised while the view model is loading are not counted as user edits.
			if (ViewModel != null && !ViewModel.IsLoading)
				ViewModel.IsDirty = true;
		}
	}
}
