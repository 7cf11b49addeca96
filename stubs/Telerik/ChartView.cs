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
using Telerik.Windows.Controls;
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

    public struct DataTuple
    {
        public DataTuple(object firstValue, object secondValue) { FirstValue = firstValue; SecondValue = secondValue; }
        public object FirstValue { get; set; }
        public object SecondValue { get; set; }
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

    [System.ComponentModel.TypeConverter(typeof(DataPointBindingConverter))]
    public abstract class ChartDataPointBinding
    {
        public abstract object GetValue(object instance);
    }

    /// <summary>A property name written in XAML binds the values to that property.</summary>
    public class DataPointBindingConverter : System.ComponentModel.TypeConverter
    {
        public override bool CanConvertFrom(System.ComponentModel.ITypeDescriptorContext context, Type sourceType) => sourceType == typeof(string);

        public override object ConvertFrom(System.ComponentModel.ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value) =>
            new PropertyNameDataPointBinding((string)value);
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

    /// <summary>Reads a value of a data item through a function.</summary>
    public class GenericDataPointBinding<TElement, TResult> : ChartDataPointBinding
    {
        public Func<TElement, TResult> ValueSelector { get; set; }
        public override object GetValue(object instance) => ValueSelector((TElement)instance);
    }

    public abstract class Axis : ChartElementPresenter
    {
        public static readonly DependencyProperty LabelStyleProperty =
            DependencyProperty.Register(nameof(LabelStyle), typeof(Style), typeof(Axis));

        public Style LabelStyle
        {
            get { return (Style)GetValue(LabelStyleProperty); }
            set { SetValue(LabelStyleProperty, value); }
        }

        public object Title { get; set; }
        public string LabelFormat { get; set; }
        public bool ShowLabels { get; set; } = true;
        public Brush LineStroke { get; set; }
        public double LineThickness { get; set; }
        public double MajorTickLength { get; set; }
        public double TickThickness { get; set; }
        public int MajorTickOffset { get; set; }
        public Style MajorTickStyle { get; set; }
        public Style PanZoomBarStyle { get; set; }
        public AxisSmartLabelsMode SmartLabelsMode { get; set; }
    }

    public abstract class LineAxis : Axis
    {
        public bool IsInverse { get; set; }
    }

    public abstract class CartesianAxis : LineAxis
    {
        public AxisHorizontalLocation HorizontalLocation { get; set; }
        public AxisVerticalLocation VerticalLocation { get; set; }
    }

    public enum AxisHorizontalLocation { Left, Right }
    public enum AxisVerticalLocation { Bottom, Top }

    public abstract class NumericalAxis : CartesianAxis
    {
        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register(nameof(Minimum), typeof(double), typeof(NumericalAxis), new PropertyMetadata(double.NegativeInfinity));
        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register(nameof(Maximum), typeof(double), typeof(NumericalAxis), new PropertyMetadata(double.PositiveInfinity));

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public ValueRange<double> ActualVisibleRange { get; set; }
        public ValueRange<double> ActualRange { get; set; }
        public event EventHandler<NumericalRangeChangedEventArgs> ActualVisibleRangeChanged;
        public event EventHandler<NumericalRangeChangedEventArgs> ActualRangeChanged;
    }

    public class LinearAxis : NumericalAxis
    {
        public double MajorStep { get; set; }
        public double ActualMajorStep => MajorStep;
        public decimal TickOrigin { get; set; }
    }

    public class LogarithmicAxis : NumericalAxis
    {
        public double LogarithmBase { get; set; } = 10;
    }

    public abstract class ChartElementPresenter : Control
    {
        public int ZIndex { get; set; }
        public RadChartBase Chart { get; internal set; }
    }

    public abstract class ChartSeries : ChartElementPresenter
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register(nameof(ItemsSource), typeof(IEnumerable), typeof(ChartSeries));

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }
    }

    public abstract class PointTemplateSeries : ChartSeries
    {
        public DataTemplate PointTemplate { get; set; }
        public Style DefaultVisualStyle { get; set; }
    }

    public abstract class CartesianSeries : PointTemplateSeries
    {
        public CartesianAxis HorizontalAxis { get; set; }
        public CartesianAxis VerticalAxis { get; set; }
    }

    public abstract class ScatterSeries : CartesianSeries
    {
        public ChartDataPointBinding XValueBinding { get; set; }
        public ChartDataPointBinding YValueBinding { get; set; }
        public DataPointCollection<ScatterDataPoint> DataPoints { get; } = new DataPointCollection<ScatterDataPoint>();
    }

    public class ScatterPointSeries : ScatterSeries { }

    public class ScatterLineSeries : ScatterPointSeries
    {
        public static readonly DependencyProperty StrokeProperty =
            DependencyProperty.Register(nameof(Stroke), typeof(Brush), typeof(ScatterLineSeries));
        public static readonly DependencyProperty StrokeThicknessProperty =
            DependencyProperty.Register(nameof(StrokeThickness), typeof(double), typeof(ScatterLineSeries), new PropertyMetadata(1d));

        public Brush Stroke
        {
            get { return (Brush)GetValue(StrokeProperty); }
            set { SetValue(StrokeProperty, value); }
        }

        public double StrokeThickness
        {
            get { return (double)GetValue(StrokeThicknessProperty); }
            set { SetValue(StrokeThicknessProperty, value); }
        }

        public DoubleCollection DashArray { get; set; }
        public Style StrokeShapeStyle { get; set; }
    }

    public class ScatterSplineSeries : ScatterLineSeries { }

    public abstract class ChartBehavior : DependencyObject { }

    public class ChartPanAndZoomBehavior : ChartBehavior
    {
        public ChartPanZoomMode ZoomMode { get; set; }
        public ChartPanZoomMode PanMode { get; set; }
        public ChartMouseWheelMode MouseWheelMode { get; set; }
        public double DragToZoomThreshold { get; set; }
    }

    [Flags]
    public enum ChartPanZoomMode { None = 0, Horizontal = 1, Vertical = 2, Both = 3 }

    public enum ChartMouseWheelMode { None, Zoom, ZoomHorizontally, ZoomVertically, PanHorizontally, PanVertically }

    public class ChartTrackBallBehavior : ChartBehavior
    {
        public event EventHandler<TrackBallInfoEventArgs> TrackInfoUpdated;
    }

    public class DataPointInfo
    {
        public DataPoint DataPoint { get; set; }
        public ChartSeries Series { get; set; }
        public object DisplayHeader { get; set; }
        public object DisplayContent { get; set; }
    }

    public class ChartDataContext
    {
        public List<DataPointInfo> DataPointInfos { get; } = new List<DataPointInfo>();
    }

    public class TrackBallInfoEventArgs : EventArgs
    {
        public ChartDataContext Context { get; } = new ChartDataContext();
    }

    public abstract class ChartAnnotation : ChartElementPresenter { }

    public abstract class CartesianChartAnnotation : ChartAnnotation
    {
        public CartesianAxis HorizontalAxis { get; set; }
        public CartesianAxis VerticalAxis { get; set; }
        public bool ClipToPlotArea { get; set; } = true;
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
        public DoubleCollection DashArray { get; set; }
    }

    public class CartesianCustomAnnotation : CartesianChartAnnotation
    {
        public object HorizontalValue { get; set; }
        public object VerticalValue { get; set; }
        public object Content { get; set; }
        public double HorizontalOffset { get; set; }
        public double VerticalOffset { get; set; }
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
        public Brush Stroke { get; set; }
        public double StrokeThickness { get; set; }
    }

    public class CartesianChartGrid : Control
    {
        public GridLineVisibility MajorLinesVisibility { get; set; }
        public Style MajorXLineStyle { get; set; }
        public Style MajorYLineStyle { get; set; }
        public DoubleCollection MajorXLineDashArray { get; set; }
    }

    [Flags]
    public enum GridLineVisibility { None = 0, X = 1, Y = 2, XY = 3 }

    public class ChartZoomChangedEventArgs : EventArgs
    {
        public Size PreviousZoom { get; set; }
        public Size NewZoom { get; set; }
    }

    public class ChartPanOffsetChangedEventArgs : EventArgs
    {
        public Point PreviousPanOffset { get; set; }
        public Point NewPanOffset { get; set; }
    }

    public class ChartSeriesProvider : Freezable
    {
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register(nameof(Source), typeof(IEnumerable), typeof(ChartSeriesProvider));

        public IEnumerable Source
        {
            get { return (IEnumerable)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public event EventHandler<ChartSeriesCreatedEventArgs> SeriesCreated;

        protected override Freezable CreateInstanceCore() => new ChartSeriesProvider();
    }

    public class ChartSeriesCreatedEventArgs : EventArgs
    {
        public ChartSeries Series { get; set; }
    }
}

namespace Telerik.Windows.Controls
{
    public class PanZoomBar : Control { }

    public class LegendItemCollection : ObservableCollection<object> { }

    public class RadLegend : Control
    {
        public LegendItemCollection Items { get; set; } = new LegendItemCollection();
    }

    public abstract class RadChartBase : Control
    {
        public ObservableCollection<ChartBehavior> Behaviors { get; } = new ObservableCollection<ChartBehavior>();
        public Size Zoom { get; set; } = new Size(1, 1);
        public Point PanOffset { get; set; }
        public Style PlotAreaStyle { get; set; }
        public event EventHandler<ChartZoomChangedEventArgs> ZoomChanged;
        public event EventHandler<ChartPanOffsetChangedEventArgs> PanOffsetChanged;
    }

    [System.Windows.Markup.ContentProperty("Series")]
    public class RadCartesianChart : RadChartBase
    {
        private CartesianAxis horizontalAxis;
        private CartesianAxis verticalAxis;

        public CartesianAxis HorizontalAxis
        {
            get { return horizontalAxis; }
            set { horizontalAxis = value; if (value != null) value.Chart = this; }
        }

        public CartesianAxis VerticalAxis
        {
            get { return verticalAxis; }
            set { verticalAxis = value; if (value != null) value.Chart = this; }
        }

        public ObservableCollection<CartesianSeries> Series { get; } = new ObservableCollection<CartesianSeries>();
        public ObservableCollection<CartesianChartAnnotation> Annotations { get; } = new ObservableCollection<CartesianChartAnnotation>();
        public CartesianChartGrid Grid { get; set; }
        public ChartSeriesProvider SeriesProvider { get; set; }
        public double HorizontalZoomRangeStart { get; set; }
        public double HorizontalZoomRangeEnd { get; set; } = 1;
        public double VerticalZoomRangeStart { get; set; }
        public double VerticalZoomRangeEnd { get; set; } = 1;

        /// <summary>The position in the chart of a data point, scaled linearly between the axis limits.</summary>
        public Point ConvertDataToPoint(DataTuple data) => new Point(
            Scale(Convert.ToDouble(data.FirstValue), HorizontalAxis as NumericalAxis, ActualWidth, false),
            Scale(Convert.ToDouble(data.SecondValue), VerticalAxis as NumericalAxis, ActualHeight, true));

        /// <summary>The data point at a position in the chart, the inverse of ConvertDataToPoint.</summary>
        public DataTuple ConvertPointToData(Point point) => new DataTuple(
            Unscale(point.X, HorizontalAxis as NumericalAxis, ActualWidth, false),
            Unscale(point.Y, VerticalAxis as NumericalAxis, ActualHeight, true));

        private static double Scale(double value, NumericalAxis axis, double length, bool vertical)
        {
            if (axis == null || double.IsInfinity(axis.Minimum) || double.IsInfinity(axis.Maximum) || axis.Maximum == axis.Minimum) return 0;
            double fraction = (value - axis.Minimum) / (axis.Maximum - axis.Minimum);
            return (vertical ^ axis.IsInverse ? 1 - fraction : fraction) * length;
        }

        private static double Unscale(double position, NumericalAxis axis, double length, bool vertical)
        {
            if (axis == null || length == 0 || double.IsInfinity(axis.Minimum) || double.IsInfinity(axis.Maximum)) return 0;
            double fraction = position / length;
            return axis.Minimum + (vertical ^ axis.IsInverse ? 1 - fraction : fraction) * (axis.Maximum - axis.Minimum);
        }
    }
}
