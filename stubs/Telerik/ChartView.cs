// Stand-in for Telerik UI for WPF ChartView (Telerik.Windows.Controls.ChartView, Telerik.Charting):
// plain classes holding the chart's axes, series, points and annotations that the program sets
// and reads. Nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Telerik.Charting;
using Telerik.Windows.Controls.ChartView;

namespace Telerik.Charting
{
    public struct ValueRange<T>
    {
        public ValueRange(T minimum, T maximum) { Minimum = minimum; Maximum = maximum; }
        public T Minimum { get; set; }
        public T Maximum { get; set; }
    }

    public class NumericalRangeChangedEventArgs : EventArgs
    {
        public NumericalRangeChangedEventArgs(ValueRange<double> previousRange, ValueRange<double> newRange)
        {
            PreviousRange = previousRange;
            NewRange = newRange;
        }
        public ValueRange<double> PreviousRange { get; }
        public ValueRange<double> NewRange { get; }
    }

    public abstract class DataPoint
    {
        public object DataItem { get; set; }
        public bool IsSelected { get; set; }
        public string Label { get; set; }
    }

    public class ScatterDataPoint : DataPoint
    {
        public double XValue { get; set; }
        public double YValue { get; set; }
    }

    public enum AxisSmartLabelsMode { None, SmartStep, SmartStepAndRange, OneRow }
}

namespace Telerik.Windows.Controls.ChartView
{
    public class DataPointCollection<T> : Collection<T> where T : DataPoint { }

    public abstract class ChartDataPointBinding
    {
        public abstract object GetValue(object instance);
    }

    /// <summary>Reads the named property of a data item.</summary>
    public class PropertyNameDataPointBinding : ChartDataPointBinding
    {
        public PropertyNameDataPointBinding() { }
        public PropertyNameDataPointBinding(string propertyName) { PropertyName = propertyName; }
        public string PropertyName { get; set; }
        public override object GetValue(object instance) =>
            instance?.GetType().GetProperty(PropertyName)?.GetValue(instance);
    }

    public abstract class Axis : Control
    {
        public object Title { get; set; }
        public string LabelFormat { get; set; }
        public bool ShowLabels { get; set; } = true;
        public Brush LineStroke { get; set; }
        public double LineThickness { get; set; }
    }

    public abstract class CartesianAxis : Axis
    {
        public AxisHorizontalLocation HorizontalLocation { get; set; }
        public AxisVerticalLocation VerticalLocation { get; set; }
    }

    public enum AxisHorizontalLocation { Left, Right }
    public enum AxisVerticalLocation { Bottom, Top }

    public abstract class NumericalAxis : CartesianAxis
    {
        public double Minimum { get; set; } = double.NegativeInfinity;
        public double Maximum { get; set; } = double.PositiveInfinity;
        public bool IsInverse { get; set; }
        public ValueRange<double> ActualVisibleRange { get; set; }
        public ValueRange<double> ActualRange { get; set; }
        public event EventHandler<NumericalRangeChangedEventArgs> ActualVisibleRangeChanged;
    }

    public class LinearAxis : NumericalAxis
    {
        public double MajorStep { get; set; }
    }

    public class LogarithmicAxis : NumericalAxis
    {
        public double LogarithmBase { get; set; } = 10;
    }

    public abstract class ChartSeries : Control
    {
        public IEnumerable ItemsSource { get; set; }
    }

    public abstract class CartesianSeries : ChartSeries
    {
        public CartesianAxis HorizontalAxis { get; set; }
        public CartesianAxis VerticalAxis { get; set; }
    }

    public class ScatterPointSeries : CartesianSeries
    {
        public ChartDataPointBinding XValueBinding { get; set; }
        public ChartDataPointBinding YValueBinding { get; set; }
        public DataPointCollection<ScatterDataPoint> DataPoints { get; } = new DataPointCollection<ScatterDataPoint>();
        public DataTemplate PointTemplate { get; set; }
    }

    public class ScatterLineSeries : ScatterPointSeries
    {
        public Brush Stroke { get; set; }
        public double StrokeThickness { get; set; }
        public DoubleCollection DashArray { get; set; }
    }

    public class ScatterSplineSeries : ScatterLineSeries { }

    public abstract class ChartBehavior : DependencyObject { }

    public class ChartPanAndZoomBehavior : ChartBehavior
    {
        public ChartPanZoomMode ZoomMode { get; set; }
        public ChartPanZoomMode PanMode { get; set; }
    }

    [Flags]
    public enum ChartPanZoomMode { None = 0, Horizontal = 1, Vertical = 2, Both = 3 }

    public class ChartTrackBallBehavior : ChartBehavior
    {
        public event EventHandler<TrackBallInfoEventArgs> TrackInfoUpdated;
    }

    public class TrackBallInfoEventArgs : EventArgs { }

    public abstract class ChartAnnotation : Control { }

    public abstract class CartesianChartAnnotation : ChartAnnotation
    {
        public CartesianAxis HorizontalAxis { get; set; }
        public CartesianAxis VerticalAxis { get; set; }
    }

    public class CartesianGridLineAnnotation : CartesianChartAnnotation
    {
        public static readonly DependencyProperty AxisProperty =
            DependencyProperty.Register(nameof(Axis), typeof(CartesianAxis), typeof(CartesianGridLineAnnotation));

        public CartesianAxis Axis
        {
            get { return (CartesianAxis)GetValue(AxisProperty); }
            set { SetValue(AxisProperty, value); }
        }

        public object Value { get; set; }
        public Brush Stroke { get; set; }
        public double StrokeThickness { get; set; }
    }

    public class CartesianCustomAnnotation : CartesianChartAnnotation
    {
        public object HorizontalValue { get; set; }
        public object VerticalValue { get; set; }
        public object Content { get; set; }
    }

    public class CartesianPlotBandAnnotation : CartesianChartAnnotation
    {
        public CartesianAxis Axis { get; set; }
        public object From { get; set; }
        public object To { get; set; }
        public Brush Fill { get; set; }
    }

    public class CartesianCustomLineAnnotation : CartesianChartAnnotation
    {
        public object HorizontalFrom { get; set; }
        public object HorizontalTo { get; set; }
        public object VerticalFrom { get; set; }
        public object VerticalTo { get; set; }
        public Brush Stroke { get; set; }
        public double StrokeThickness { get; set; }
    }

    public class CartesianMarkedZoneAnnotation : CartesianChartAnnotation
    {
        public object HorizontalFrom { get; set; }
        public object HorizontalTo { get; set; }
        public object VerticalFrom { get; set; }
        public object VerticalTo { get; set; }
        public Brush Fill { get; set; }
    }

    public class CartesianChartGrid : Control
    {
        public GridLineVisibility MajorLinesVisibility { get; set; }
    }

    [Flags]
    public enum GridLineVisibility { None = 0, X = 1, Y = 2, XY = 3 }

    public class ChartZoomChangedEventArgs : EventArgs { }

    public class ChartPanOffsetChangedEventArgs : EventArgs { }
}

namespace Telerik.Windows.Controls
{
    public abstract class RadChartBase : Control
    {
        public ObservableCollection<ChartBehavior> Behaviors { get; } = new ObservableCollection<ChartBehavior>();
        public Size Zoom { get; set; } = new Size(1, 1);
        public Point PanOffset { get; set; }
        public event EventHandler<ChartZoomChangedEventArgs> ZoomChanged;
        public event EventHandler<ChartPanOffsetChangedEventArgs> PanOffsetChanged;
    }

    [System.Windows.Markup.ContentProperty("Series")]
    public class RadCartesianChart : RadChartBase
    {
        public CartesianAxis HorizontalAxis { get; set; }
        public CartesianAxis VerticalAxis { get; set; }
        public ObservableCollection<CartesianSeries> Series { get; } = new ObservableCollection<CartesianSeries>();
        public ObservableCollection<CartesianChartAnnotation> Annotations { get; } = new ObservableCollection<CartesianChartAnnotation>();
        public CartesianChartGrid Grid { get; set; }
    }
}
