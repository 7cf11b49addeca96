// Stand-in for Telerik UI for WPF ChartView (Telerik.Windows.Controls.ChartView, Telerik.Charting):
// the chart's axes, series, points and annotations that the program sets and reads. The chart
// draws them plainly: each series' points as a line or as dots, scaled to its axes, the axes'
// titles and labels, the chart grid and the annotations; a point of the chart converts to data and
// back through the same scale.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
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
    public class DataPointCollection<T> : ObservableCollection<T> where T : DataPoint { }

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
        /// <summary>
        /// LabelStyle is ignored when drawing: labels here are black Segoe UI text at size 10,
        /// whereas Telerik applies this style to each label.
        /// </summary>
        public static readonly DependencyProperty LabelStyleProperty =
            DependencyProperty.Register(nameof(LabelStyle), typeof(Style), typeof(Axis));

        public Style LabelStyle
        {
            get { return (Style)GetValue(LabelStyleProperty); }
            set { SetValue(LabelStyleProperty, value); }
        }

        /// <summary>
        /// These are plain properties here, not dependency properties as in Telerik, so none can be
        /// a binding's target and changing one doesn't redraw the chart. Of these, only Title,
        /// LabelFormat and ShowLabels affect the drawing; the rest are kept and ignored.
        /// </summary>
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

        /// <summary>The range in use: Minimum and Maximum where set, otherwise the data's.</summary>
        public ValueRange<double> ActualRange { get; private set; }

        /// <summary>The part of the range shown, after the chart's zoom.</summary>
        public ValueRange<double> ActualVisibleRange { get; private set; }

        public event EventHandler<NumericalRangeChangedEventArgs> ActualVisibleRangeChanged;
        public event EventHandler<NumericalRangeChangedEventArgs> ActualRangeChanged;

        /// <summary>The axis's scale: the value itself, or its logarithm on a logarithmic axis.</summary>
        internal virtual double Transform(double value) => value;
        internal virtual double Inverse(double scaled) => scaled;

        internal void SetRanges(IEnumerable<double> values, double zoomStart, double zoomEnd)
        {
            var data = values.Select(Transform).Where(x => !double.IsNaN(x) && !double.IsInfinity(x)).ToList();
            double low = double.IsInfinity(Minimum) ? (data.Count > 0 ? data.Min() : 0) : Transform(Minimum);
            double high = double.IsInfinity(Maximum) ? (data.Count > 0 ? data.Max() : low + 1) : Transform(Maximum);
            if (!(high > low))
            {
                high = low + 0.5;
                low -= 0.5;
            }
            var range = new ValueRange<double>(Inverse(low), Inverse(high));
            var visible = new ValueRange<double>(Inverse(low + (high - low) * zoomStart), Inverse(low + (high - low) * zoomEnd));
            ValueRange<double> oldRange = ActualRange, oldVisible = ActualVisibleRange;
            ActualRange = range;
            ActualVisibleRange = visible;
            if (!range.Equals(oldRange)) ActualRangeChanged?.Invoke(this, new NumericalRangeChangedEventArgs(oldRange, range));
            if (!visible.Equals(oldVisible)) ActualVisibleRangeChanged?.Invoke(this, new NumericalRangeChangedEventArgs(oldVisible, visible));
        }

        /// <summary>The value at a fraction of the visible range, on the axis's scale.</summary>
        internal double FromFraction(double fraction)
        {
            double low = Transform(ActualVisibleRange.Minimum), high = Transform(ActualVisibleRange.Maximum);
            return Inverse(low + (high - low) * fraction);
        }

        /// <summary>The position of a value along the plot area: left to right, or bottom to top, unless inverse.</summary>
        internal double ToPixel(double value, Rect plot, bool horizontal)
        {
            double low = Transform(ActualVisibleRange.Minimum), high = Transform(ActualVisibleRange.Maximum);
            double fraction = (Transform(value) - low) / (high - low);
            if (IsInverse) fraction = 1 - fraction;
            return horizontal ? plot.Left + fraction * plot.Width : plot.Bottom - fraction * plot.Height;
        }

        internal double FromPixel(double position, Rect plot, bool horizontal)
        {
            double fraction = horizontal ? (position - plot.Left) / plot.Width : (plot.Bottom - position) / plot.Height;
            return FromFraction(IsInverse ? 1 - fraction : fraction);
        }
    }

    public class LinearAxis : NumericalAxis
    {
        public double MajorStep { get; set; }
        /// <summary>
        /// ActualMajorStep just returns MajorStep, which is 0 when unset; in Telerik it gives the
        /// step the axis computes. Labels and grid lines here use neither.
        /// </summary>
        public double ActualMajorStep => MajorStep;
        public decimal TickOrigin { get; set; }
    }

    public class LogarithmicAxis : NumericalAxis
    {
        public double LogarithmBase { get; set; } = 10;

        internal override double Transform(double value) => value > 0 ? Math.Log(value, LogarithmBase) : double.NaN;
        internal override double Inverse(double scaled) => Math.Pow(LogarithmBase, scaled);
    }

    public abstract class ChartElementPresenter : Control
    {
        public int ZIndex { get; set; }
        public RadChartBase Chart { get; internal set; }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            (Chart as RadCartesianChart)?.Refresh();
        }
    }

    public abstract class ChartSeries : ChartElementPresenter
    {
        /// <summary>A source list that changes redraws the chart.</summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register(nameof(ItemsSource), typeof(IEnumerable), typeof(ChartSeries), new PropertyMetadata(null, (d, e) =>
            {
                var series = (ChartSeries)d;
                if (e.OldValue is System.Collections.Specialized.INotifyCollectionChanged oldList) oldList.CollectionChanged -= series.OnItemsChanged;
                if (e.NewValue is System.Collections.Specialized.INotifyCollectionChanged newList) newList.CollectionChanged += series.OnItemsChanged;
            }));

        protected void OnItemsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) => (Chart as RadCartesianChart)?.Refresh();

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }
    }

    public abstract class PointTemplateSeries : ChartSeries
    {
        /// <summary>
        /// PointTemplate is ignored here. Of DefaultVisualStyle, only its Fill and Width setters
        /// are read, and only for point series drawn as dots, whereas Telerik builds each point's
        /// visual from these.
        /// </summary>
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
        protected ScatterSeries()
        {
            DataPoints.CollectionChanged += OnItemsChanged;
        }

        public ChartDataPointBinding XValueBinding { get; set; }
        public ChartDataPointBinding YValueBinding { get; set; }
        /// <summary>
        /// Unlike Telerik, this stub never fills DataPoints from ItemsSource. Items are read
        /// through the value bindings at each draw, and only while DataPoints is empty.
        /// </summary>
        public DataPointCollection<ScatterDataPoint> DataPoints { get; } = new DataPointCollection<ScatterDataPoint>();

        /// <summary>The points given, or else those read from the items through the value bindings.</summary>
        internal IEnumerable<Point> Points()
        {
            if (DataPoints.Count > 0)
            {
                foreach (var point in DataPoints) yield return new Point(point.XValue, point.YValue);
                yield break;
            }
            if (ItemsSource == null || XValueBinding == null || YValueBinding == null) yield break;
            foreach (object item in ItemsSource)
            {
                object x = XValueBinding.GetValue(item), y = YValueBinding.GetValue(item);
                if (x != null && y != null) yield return new Point(Convert.ToDouble(x), Convert.ToDouble(y));
            }
        }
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
        /// <summary>
        /// Ignored here; Telerik applies this style to the series' line.
        /// </summary>
        public Style StrokeShapeStyle { get; set; }
    }

    /// <summary>
    /// Drawn with straight segments between points, just like ScatterLineSeries; Telerik draws a
    /// smooth spline through them.
    /// </summary>
    public class ScatterSplineSeries : ScatterLineSeries { }

    public abstract class ChartBehavior : DependencyObject { }

    /// <summary>
    /// Holds its settings only: no dragging, wheel zoom or panning happens here, unlike Telerik.
    /// The chart's zoom range properties are the only way to zoom.
    /// </summary>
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

    /// <summary>
    /// Only raises TrackInfoUpdated from the chart's mouse moves. No trackball line or info box is
    /// drawn as in Telerik, and DisplayHeader and DisplayContent stay null.
    /// </summary>
    public class ChartTrackBallBehavior : ChartBehavior
    {
        public event EventHandler<TrackBallInfoEventArgs> TrackInfoUpdated;

        internal void RaiseTrackInfoUpdated(RadChartBase chart, TrackBallInfoEventArgs e) => TrackInfoUpdated?.Invoke(chart, e);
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
        /// <summary>
        /// Only custom annotations read this. The other annotations are drawn inside the plot-area
        /// clip whatever this says, unlike Telerik, which honours it for them too.
        /// </summary>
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

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(nameof(Value), typeof(object), typeof(CartesianGridLineAnnotation));

        /// <summary>The axis value the line is drawn at.</summary>
        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public Brush Stroke { get; set; }
        public double StrokeThickness { get; set; }
        public DoubleCollection DashArray { get; set; }
    }

    /// <summary>Shows its Content beside its data point, on the sides its alignments name, moved by its offsets.</summary>
    public class CartesianCustomAnnotation : CartesianChartAnnotation
    {
        private readonly ContentPresenter presenter = new ContentPresenter();

        public CartesianCustomAnnotation()
        {
            AddVisualChild(presenter);
        }

        public object HorizontalValue { get; set; }
        public object VerticalValue { get; set; }
        public object Content { get { return presenter.Content; } set { presenter.Content = value; } }
        public double HorizontalOffset { get; set; }
        public double VerticalOffset { get; set; }

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index) => presenter;

        protected override Size MeasureOverride(Size constraint)
        {
            presenter.Measure(constraint);
            return presenter.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            presenter.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }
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

    /// <summary>The chart's major grid lines, at its axes' labels.</summary>
    public class CartesianChartGrid : ChartElementPresenter
    {
        /// <summary>
        /// Lines are drawn light gray at the quarter marks of the axes' visible ranges. The line
        /// styles and dash array are ignored here, unlike Telerik, which draws them at the major
        /// ticks with these settings.
        /// </summary>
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

    /// <summary>
    /// For each item of a new Source, a spline series on the item's points as its descriptor
    /// names them, added to the chart, then reported as created. Without a descriptor nothing is
    /// added and each item is reported with a series of its own.
    /// </summary>
    public class ChartSeriesProvider : Freezable
    {
        private readonly List<CartesianSeries> created = new List<CartesianSeries>();

        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register(nameof(Source), typeof(IEnumerable), typeof(ChartSeriesProvider),
                new PropertyMetadata(null, (d, e) => ((ChartSeriesProvider)d).CreateSeries()));

        public IEnumerable Source
        {
            get { return (IEnumerable)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public List<ScatterSeriesDescriptor> SeriesDescriptors { get; } = new List<ScatterSeriesDescriptor>();

        internal RadCartesianChart Chart { get; set; }

        public event EventHandler<ChartSeriesCreatedEventArgs> SeriesCreated;

        internal void CreateSeries()
        {
            created.ForEach(x => Chart?.Series.Remove(x));
            created.Clear();
            ScatterSeriesDescriptor descriptor = SeriesDescriptors.FirstOrDefault();
            foreach (object item in Source ?? new object[0])
            {
                CartesianSeries series;
                if (descriptor != null && Chart != null)
                {
                    series = new ScatterSplineSeries
                    {
                        DataContext = item,
                        ItemsSource = new PropertyNameDataPointBinding(descriptor.ItemsSourcePath).GetValue(item) as IEnumerable,
                        XValueBinding = new PropertyNameDataPointBinding(descriptor.XValuePath),
                        YValueBinding = new PropertyNameDataPointBinding(descriptor.YValuePath),
                    };
                    Chart.Series.Add(series);
                    created.Add(series);
                }
                else
                {
                    series = new ScatterLineSeries { DataContext = item };
                }
                SeriesCreated?.Invoke(this, new ChartSeriesCreatedEventArgs { Series = series });
            }
        }

        protected override Freezable CreateInstanceCore() => new ChartSeriesProvider();
    }

    /// <summary>Where a provider's series find their points in each item of its source.</summary>
    public class ScatterSeriesDescriptor
    {
        public string ItemsSourcePath { get; set; }
        public string XValuePath { get; set; }
        public string YValuePath { get; set; }
    }

    public class ChartSeriesCreatedEventArgs : EventArgs
    {
        public ChartSeries Series { get; set; }
    }
}

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Shows nothing here; Telerik's shows a bar for panning and zooming an axis.
    /// </summary>
    public class PanZoomBar : Control { }

    public class LegendItemCollection : ObservableCollection<object> { }

    /// <summary>
    /// The items are never drawn here, unlike in Telerik's legend.
    /// </summary>
    public class RadLegend : Control
    {
        public LegendItemCollection Items { get; set; } = new LegendItemCollection();
    }

    public abstract class RadChartBase : Control
    {
        public ObservableCollection<ChartBehavior> Behaviors { get; } = new ObservableCollection<ChartBehavior>();
        /// <summary>
        /// Zoom and PanOffset change nothing that is drawn, and ZoomChanged and PanOffsetChanged
        /// are never raised here; in Telerik they set and report the chart's zoom and pan.
        /// PlotAreaStyle is ignored as well.
        /// </summary>
        public Size Zoom { get; set; } = new Size(1, 1);
        public Point PanOffset { get; set; }
        public Style PlotAreaStyle { get; set; }
        public event EventHandler<ChartZoomChangedEventArgs> ZoomChanged;
        public event EventHandler<ChartPanOffsetChangedEventArgs> PanOffsetChanged;
    }

    /// <summary>
    /// Draws its series in a plot area framed by its axes. Its axes, series and annotations are its
    /// logical children, so their bindings see its DataContext; the axes are also its visual
    /// children, at the plot area.
    /// </summary>
    [System.Windows.Markup.ContentProperty("Series")]
    public class RadCartesianChart : RadChartBase
    {
        /// <summary>
        /// Each axis gets a fixed strip of LabelSpace pixels instead of room measured from its
        /// labels as in Telerik, so a label or title wider than the strip runs past it.
        /// </summary>
        private const double Margin = 10, LabelSpace = 45;
        private static readonly Typeface LabelFace = new Typeface("Segoe UI");

        private CartesianAxis horizontalAxis;
        private CartesianAxis verticalAxis;
        private double horizontalZoomRangeStart, horizontalZoomRangeEnd = 1, verticalZoomRangeStart, verticalZoomRangeEnd = 1;

        public RadCartesianChart()
        {
            Background = Brushes.White;
            Series.CollectionChanged += OnElementsChanged;
            Annotations.CollectionChanged += OnElementsChanged;
        }

        public CartesianAxis HorizontalAxis
        {
            get { return horizontalAxis; }
            set { SetAxis(ref horizontalAxis, value); }
        }

        public CartesianAxis VerticalAxis
        {
            get { return verticalAxis; }
            set { SetAxis(ref verticalAxis, value); }
        }

        public ObservableCollection<CartesianSeries> Series { get; } = new ObservableCollection<CartesianSeries>();
        public ObservableCollection<CartesianChartAnnotation> Annotations { get; } = new ObservableCollection<CartesianChartAnnotation>();
        private CartesianChartGrid grid;

        public CartesianChartGrid Grid
        {
            get { return grid; }
            set
            {
                RemoveLogicalChild(grid);
                grid = value;
                if (value != null)
                {
                    value.Chart = this;
                    AddLogicalChild(value);
                }
                Refresh();
            }
        }

        public static readonly DependencyProperty SeriesProviderProperty =
            DependencyProperty.Register(nameof(SeriesProvider), typeof(ChartSeriesProvider), typeof(RadCartesianChart), new PropertyMetadata(null, (d, e) =>
            {
                if (e.NewValue is ChartSeriesProvider provider)
                {
                    provider.Chart = (RadCartesianChart)d;
                    provider.CreateSeries();
                }
            }));

        public ChartSeriesProvider SeriesProvider
        {
            get { return (ChartSeriesProvider)GetValue(SeriesProviderProperty); }
            set { SetValue(SeriesProviderProperty, value); }
        }

        /// <summary>The shown part of each axis, as fractions of its range.</summary>
        public double HorizontalZoomRangeStart { get { return horizontalZoomRangeStart; } set { horizontalZoomRangeStart = value; Refresh(); } }
        public double HorizontalZoomRangeEnd { get { return horizontalZoomRangeEnd; } set { horizontalZoomRangeEnd = value; Refresh(); } }
        public double VerticalZoomRangeStart { get { return verticalZoomRangeStart; } set { verticalZoomRangeStart = value; Refresh(); } }
        public double VerticalZoomRangeEnd { get { return verticalZoomRangeEnd; } set { verticalZoomRangeEnd = value; Refresh(); } }

        internal void Refresh()
        {
            InvalidateArrange();
            InvalidateVisual();
        }

        private void SetAxis(ref CartesianAxis field, CartesianAxis axis)
        {
            if (field != null)
            {
                RemoveVisualChild(field);
                RemoveLogicalChild(field);
            }
            field = axis;
            if (axis != null)
            {
                axis.Chart = this;
                AddLogicalChild(axis);
                AddVisualChild(axis);
            }
            Refresh();
        }

        /// <summary>The series and annotations that are this chart's logical children.</summary>
        private readonly List<ChartElementPresenter> elements = new List<ChartElementPresenter>();

        private void OnElementsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // A cleared collection tells no removed items: the elements no longer in either go.
            foreach (var element in elements.Where(x => !Series.Contains(x) && !Annotations.Contains(x)).ToList())
            {
                elements.Remove(element);
                RemoveLogicalChild(element);
                if (element is CartesianCustomAnnotation) RemoveVisualChild(element);
                element.Chart = null;
            }
            foreach (ChartElementPresenter element in e.NewItems ?? new object[0])
            {
                if (!elements.Contains(element))
                {
                    elements.Add(element);
                    element.Chart = this;
                    AddLogicalChild(element);
                    if (element is CartesianCustomAnnotation) AddVisualChild(element);
                }
            }
            Refresh();
        }

        protected override IEnumerator LogicalChildren =>
            new object[] { HorizontalAxis, VerticalAxis, Grid }.Where(x => x != null).Concat(Series).Concat(Annotations).GetEnumerator();

        /// <summary>The axes, at the plot area, and the custom annotations, at their data points.</summary>
        private IEnumerable<Visual> Children() => Axes().Concat<Visual>(elements.OfType<CartesianCustomAnnotation>());

        protected override int VisualChildrenCount => Children().Count();

        protected override Visual GetVisualChild(int index) => Children().ElementAt(index);

        private IEnumerable<CartesianAxis> Axes() => new[] { HorizontalAxis, VerticalAxis }.Where(x => x != null);

        /// <summary>The area the series are drawn in: the chart less the axes' labels.</summary>
        private Rect PlotArea()
        {
            bool otherVertical = Series.Any(s => s.VerticalAxis != null && s.VerticalAxis != VerticalAxis);
            double left = Margin + (VerticalAxis?.HorizontalLocation == AxisHorizontalLocation.Right && !otherVertical ? 0 : LabelSpace);
            double right = Margin + (VerticalAxis?.HorizontalLocation == AxisHorizontalLocation.Right || otherVertical ? LabelSpace : 0);
            bool otherHorizontal = Series.Any(s => s.HorizontalAxis != null && s.HorizontalAxis != HorizontalAxis);
            double top = Margin + (HorizontalAxis?.VerticalLocation == AxisVerticalLocation.Top || otherHorizontal ? LabelSpace : 0);
            double bottom = Margin + (HorizontalAxis?.VerticalLocation == AxisVerticalLocation.Top && !otherHorizontal ? 0 : LabelSpace);
            return new Rect(left, top, Math.Max(1, ActualWidth - left - right), Math.Max(1, ActualHeight - top - bottom));
        }

        private CartesianAxis HorizontalOf(CartesianSeries series) => series.HorizontalAxis ?? HorizontalAxis;
        private CartesianAxis VerticalOf(CartesianSeries series) => series.VerticalAxis ?? VerticalAxis;

        /// <summary>
        /// Each axis's range: its Minimum and Maximum where set, otherwise the range of the data of
        /// the series drawn on it; the visible range is the zoomed part of it.
        /// </summary>
        private void UpdateRanges()
        {
            var series = Series.OfType<ScatterSeries>().Where(x => x.Visibility == Visibility.Visible).ToList();
            var horizontal = series.Select(HorizontalOf).Concat(new[] { HorizontalAxis }).OfType<NumericalAxis>().Distinct();
            var vertical = series.Select(VerticalOf).Concat(new[] { VerticalAxis }).OfType<NumericalAxis>().Distinct();
            foreach (var axis in horizontal)
            {
                var values = series.Where(x => HorizontalOf(x) == axis).SelectMany(x => x.Points()).Select(p => p.X);
                axis.SetRanges(values, HorizontalZoomRangeStart, HorizontalZoomRangeEnd);
            }
            foreach (var axis in vertical)
            {
                var values = series.Where(x => VerticalOf(x) == axis).SelectMany(x => x.Points()).Select(p => p.Y);
                axis.SetRanges(values, VerticalZoomRangeStart, VerticalZoomRangeEnd);
            }
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            Size size = base.ArrangeOverride(arrangeBounds);
            UpdateRanges();
            Rect plot = PlotArea();
            foreach (var axis in Axes()) axis.Arrange(plot);
            foreach (var note in elements.OfType<CartesianCustomAnnotation>())
            {
                note.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                Size content = note.DesiredSize;
                Point? point = PointOf(note, note.HorizontalValue, note.VerticalValue, plot);
                Point at = point ?? new Point();
                at.X += note.HorizontalOffset - (note.HorizontalAlignment == HorizontalAlignment.Left ? content.Width : note.HorizontalAlignment == HorizontalAlignment.Right ? 0 : content.Width / 2);
                at.Y += note.VerticalOffset - (note.VerticalAlignment == VerticalAlignment.Top ? content.Height : note.VerticalAlignment == VerticalAlignment.Bottom ? 0 : content.Height / 2);
                note.Arrange(new Rect(at, content));
                // Without a data point it is hidden; the clip is set only when it changes, as a
                // change redraws the chart.
                Rect? clip = point == null ? Rect.Empty
                    : note.ClipToPlotArea ? new Rect(plot.X - at.X, plot.Y - at.Y, plot.Width, plot.Height) : (Rect?)null;
                if ((note.Clip as RectangleGeometry)?.Rect != clip) note.Clip = clip == null ? null : new RectangleGeometry(clip.Value);
            }
            return size;
        }

        /// <summary>The position of a data point on the annotation's axes, or else the chart's; null where it has none.</summary>
        private Point? PointOf(CartesianChartAnnotation note, object x, object y, Rect plot)
        {
            if (x == null || y == null || !((note.HorizontalAxis ?? HorizontalAxis) is NumericalAxis h) || !((note.VerticalAxis ?? VerticalAxis) is NumericalAxis v)) return null;
            var point = new Point(h.ToPixel(Convert.ToDouble(x), plot, true), v.ToPixel(Convert.ToDouble(y), plot, false));
            return double.IsFinite(point.X) && double.IsFinite(point.Y) ? point : (Point?)null;
        }

        protected override void OnRender(DrawingContext dc)
        {
            Rect plot = PlotArea();
            dc.DrawRectangle(Background, null, new Rect(RenderSize));
            dc.DrawRectangle(null, new Pen(Brushes.Gray, 1), plot);
            DrawAxis(dc, HorizontalAxis as NumericalAxis, plot, true, HorizontalAxis?.VerticalLocation == AxisVerticalLocation.Top);
            DrawAxis(dc, VerticalAxis as NumericalAxis, plot, false, VerticalAxis?.HorizontalLocation == AxisHorizontalLocation.Right);
            // The series' own axes go on the side opposite the chart's.
            foreach (var axis in Series.Select(x => x.HorizontalAxis).OfType<NumericalAxis>().Where(x => x != HorizontalAxis).Distinct())
            {
                DrawAxis(dc, axis, plot, true, HorizontalAxis?.VerticalLocation != AxisVerticalLocation.Top);
            }
            foreach (var axis in Series.Select(x => x.VerticalAxis).OfType<NumericalAxis>().Where(x => x != VerticalAxis).Distinct())
            {
                DrawAxis(dc, axis, plot, false, VerticalAxis?.HorizontalLocation != AxisHorizontalLocation.Right);
            }

            dc.PushClip(new RectangleGeometry(plot));
            if (Grid != null && Grid.Visibility == Visibility.Visible)
            {
                var pen = new Pen(Brushes.LightGray, 1);
                for (int i = 1; i < 4; i++)
                {
                    if (Grid.MajorLinesVisibility.HasFlag(GridLineVisibility.X) && HorizontalAxis is NumericalAxis h)
                    {
                        double x = h.ToPixel(h.FromFraction(i / 4d), plot, true);
                        dc.DrawLine(pen, new Point(x, plot.Top), new Point(x, plot.Bottom));
                    }
                    if (Grid.MajorLinesVisibility.HasFlag(GridLineVisibility.Y) && VerticalAxis is NumericalAxis v)
                    {
                        double y = v.ToPixel(v.FromFraction(i / 4d), plot, false);
                        dc.DrawLine(pen, new Point(plot.Left, y), new Point(plot.Right, y));
                    }
                }
            }
            // The series and the annotations drawn here, in the order of their ZIndex.
            foreach (var element in Series.OfType<ScatterSeries>().Concat<ChartElementPresenter>(Annotations).Where(x => x.Visibility == Visibility.Visible).OrderBy(x => x.ZIndex))
            {
                if (element is CartesianChartAnnotation note)
                {
                    dc.PushOpacity(note.Opacity);
                    DrawAnnotation(dc, note, plot);
                    dc.Pop();
                    continue;
                }
                var series = (ScatterSeries)element;
                var h = HorizontalOf(series) as NumericalAxis;
                var v = VerticalOf(series) as NumericalAxis;
                if (h == null || v == null) continue;
                var points = series.Points().Select(p => new Point(h.ToPixel(p.X, plot, true), v.ToPixel(p.Y, plot, false)))
                    .Where(p => !double.IsNaN(p.X) && !double.IsNaN(p.Y) && !double.IsInfinity(p.X) && !double.IsInfinity(p.Y)).ToList();
                if (series is ScatterLineSeries line)
                {
                    var pen = new Pen(line.Stroke ?? Brushes.SteelBlue, line.StrokeThickness) { DashStyle = line.DashArray == null ? DashStyles.Solid : new DashStyle(line.DashArray, 0) };
                    for (int i = 1; i < points.Count; i++) dc.DrawLine(pen, points[i - 1], points[i]);
                }
                else
                {
                    Brush fill = StyleValue(series.DefaultVisualStyle, System.Windows.Shapes.Shape.FillProperty) as Brush ?? Brushes.Black;
                    double size = StyleValue(series.DefaultVisualStyle, WidthProperty) is double width ? width : 6;
                    foreach (var point in points) dc.DrawEllipse(fill, null, point, size / 2, size / 2);
                }
            }
            dc.Pop();
        }

        /// <summary>
        /// A grid line across the plot at a value of its axis, a band between two values of its
        /// axis, a line between two data points, or a zone framed by them. The custom annotations
        /// are placed as children instead.
        /// </summary>
        private void DrawAnnotation(DrawingContext dc, CartesianChartAnnotation note, Rect plot)
        {
            switch (note)
            {
                case CartesianGridLineAnnotation line when line.Value != null && line.Axis is NumericalAxis axis:
                    var pen = new Pen(line.Stroke ?? Brushes.Black, line.StrokeThickness > 0 ? line.StrokeThickness : 1) { DashStyle = line.DashArray == null ? DashStyles.Solid : new DashStyle(line.DashArray, 0) };
                    bool vertical = IsHorizontal(axis);
                    double at = axis.ToPixel(Convert.ToDouble(line.Value), plot, vertical);
                    if (vertical) dc.DrawLine(pen, new Point(at, plot.Top), new Point(at, plot.Bottom));
                    else dc.DrawLine(pen, new Point(plot.Left, at), new Point(plot.Right, at));
                    break;
                case CartesianPlotBandAnnotation band when band.From != null && band.To != null && band.Axis is NumericalAxis axis:
                    bool across = IsHorizontal(axis);
                    double from = axis.ToPixel(Convert.ToDouble(band.From), plot, across), to = axis.ToPixel(Convert.ToDouble(band.To), plot, across);
                    dc.DrawRectangle(band.Fill, null, across ? new Rect(new Point(from, plot.Top), new Point(to, plot.Bottom)) : new Rect(new Point(plot.Left, from), new Point(plot.Right, to)));
                    break;
                case CartesianCustomLineAnnotation line when PointOf(line, line.HorizontalFrom, line.VerticalFrom, plot) is Point start && PointOf(line, line.HorizontalTo, line.VerticalTo, plot) is Point end:
                    dc.DrawLine(new Pen(line.Stroke ?? Brushes.Black, line.StrokeThickness > 0 ? line.StrokeThickness : 1), start, end);
                    break;
                case CartesianMarkedZoneAnnotation zone when PointOf(zone, zone.HorizontalFrom, zone.VerticalFrom, plot) is Point corner && PointOf(zone, zone.HorizontalTo, zone.VerticalTo, plot) is Point opposite:
                    dc.DrawRectangle(zone.Fill, zone.Stroke == null ? null : new Pen(zone.Stroke, zone.StrokeThickness), new Rect(corner, opposite));
                    break;
            }
        }

        /// <summary>Whether the axis runs across the chart: the chart's horizontal axis or a series' own.</summary>
        private bool IsHorizontal(Axis axis) => axis == HorizontalAxis || Series.Any(x => x.HorizontalAxis == axis);

        private static object StyleValue(Style style, DependencyProperty property)
        {
            for (; style != null; style = style.BasedOn)
            {
                var setter = style.Setters.OfType<Setter>().FirstOrDefault(x => x.Property == property);
                if (setter != null) return setter.Value;
            }
            return null;
        }

        /// <summary>The axis's title and five labels across its visible range, on the given side of the plot area.</summary>
        private void DrawAxis(DrawingContext dc, NumericalAxis axis, Rect plot, bool horizontal, bool farSide)
        {
            if (axis == null) return;
            double dpi = VisualTreeHelper.GetDpi(this).PixelsPerDip;
            if (axis.ShowLabels)
            {
                // Five labels at the quarters of the visible range, at whatever values fall there,
                // instead of Telerik's labels at major-step multiples. MajorStep, TickOrigin and
                // SmartLabelsMode are unused, and no ticks or axis line are drawn.
                for (int i = 0; i <= 4; i++)
                {
                    double value = axis.FromFraction(i / 4d);
                    var text = new FormattedText(value.ToString(string.IsNullOrEmpty(axis.LabelFormat) ? "G4" : axis.LabelFormat, System.Globalization.CultureInfo.CurrentCulture),
                        System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, LabelFace, 10, Brushes.Black, dpi);
                    double at = axis.ToPixel(value, plot, horizontal);
                    Point origin = horizontal
                        ? new Point(at - text.Width / 2, farSide ? plot.Top - text.Height - 2 : plot.Bottom + 2)
                        : new Point(farSide ? plot.Right + 3 : plot.Left - text.Width - 3, at - text.Height / 2);
                    dc.DrawText(text, origin);
                }
            }
            // The title is drawn only as its text, at a fixed size. Telerik shows it as content,
            // so a TextBlock title's font, color or layout is not kept here.
            if (axis.Title != null)
            {
                var title = new FormattedText(TitleText(axis.Title), System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, LabelFace, 11, Brushes.Black, dpi);
                if (horizontal)
                {
                    dc.DrawText(title, new Point(plot.Left + (plot.Width - title.Width) / 2, farSide ? plot.Top - LabelSpace + 2 : plot.Bottom + LabelSpace - title.Height - 2));
                }
                else
                {
                    double x = farSide ? plot.Right + LabelSpace - 2 : plot.Left - LabelSpace + 2;
                    dc.PushTransform(new RotateTransform(-90, x, plot.Top + plot.Height / 2));
                    dc.DrawText(title, new Point(x - title.Width / 2, plot.Top + plot.Height / 2 - (farSide ? title.Height : 0)));
                    dc.Pop();
                }
            }
        }

        /// <summary>The text of an axis title: a TextBlock's text, a content control's content's, or the title itself.</summary>
        private static string TitleText(object title) =>
            title is TextBlock block ? block.Text : title is ContentControl control ? TitleText(control.Content) : title?.ToString() ?? "";

        /// <summary>
        /// The mouse moving over the plot area tells each trackball, for each visible series, the
        /// point of that series nearest the cursor's horizontal value.
        /// </summary>
        protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseMove(e);
            var trackBalls = Behaviors.OfType<ChartTrackBallBehavior>().ToList();
            if (trackBalls.Count == 0) return;
            // The axes' ranges are those of the last layout, which runs before input.
            Rect plot = PlotArea();
            Point position = e.GetPosition(this);
            if (!plot.Contains(position)) return;
            var args = new TrackBallInfoEventArgs();
            foreach (var series in Series.OfType<ScatterSeries>().Where(x => x.Visibility == Visibility.Visible))
            {
                if (!(HorizontalOf(series) is NumericalAxis axis)) continue;
                double value = axis.FromPixel(position.X, plot, true);
                var points = series.Points().Where(p => double.IsFinite(p.X)).ToList();
                if (points.Count == 0) continue;
                Point nearest = points.MinBy(p => Math.Abs(p.X - value));
                args.Context.DataPointInfos.Add(new DataPointInfo { Series = series, DataPoint = new ScatterDataPoint { XValue = nearest.X, YValue = nearest.Y } });
            }
            foreach (var trackBall in trackBalls) trackBall.RaiseTrackInfoUpdated(this, args);
        }

        /// <summary>The position in the chart of a data point, on the chart's axes.</summary>
        public Point ConvertDataToPoint(DataTuple data)
        {
            UpdateRanges();
            Rect plot = PlotArea();
            return new Point((HorizontalAxis as NumericalAxis).ToPixel(Convert.ToDouble(data.FirstValue), plot, true),
                (VerticalAxis as NumericalAxis).ToPixel(Convert.ToDouble(data.SecondValue), plot, false));
        }

        /// <summary>The data point at a position in the chart, the inverse of ConvertDataToPoint.</summary>
        public DataTuple ConvertPointToData(Point point)
        {
            UpdateRanges();
            Rect plot = PlotArea();
            return new DataTuple((HorizontalAxis as NumericalAxis).FromPixel(point.X, plot, true), (VerticalAxis as NumericalAxis).FromPixel(point.Y, plot, false));
        }
    }
}
