/*
 * Builds one WPF chart row that plots a single seismogram trace as a Telerik scatter spline
 * against time. The vertical range is set symmetrically around the trace's peak. The main
 * constructor picks stroke colour and layout from the sensor code ("u" or "l") and from the status
 * found for the trace depth. It then shifts the trace in time by the external trigger delay of the
 * matching acquisition record. For status 0 it also broadcasts the axis maximum and the largest
 * trigger delay among the retained triggered records, and places the vertical marker line. A
 * second constructor draws a flat zero trace under a visible horizontal axis.
 */
using GalaSoft.MvvmLight.Messaging;
using Sdmt.BusinessObjects;
using Sdmt.Classes;
using Sdmt.MessengerClass;
using Sdmt.Model;
using Sdmt.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Telerik.Charting;
using Telerik.Windows.Controls.ChartView;

namespace Sdmt.View
{
    /// <summary>
    /// VxPISismogrammi.xaml
    /// </summary>
    public partial class VxPISismogrammi : UserControl
    {
        /// <summary>
        /// Set only by the main constructor; its samples, Zsensor and SampleTime drive the plotted
        /// series, its label and its name.
        /// </summary>
        private Campioni sismo;

        private Campioni el;
        private string sensor;
        private List<StatusSismo> statusList;
        private List<MarkerTimeSismo> markerTimeList;

        private double? Tmark { get; set; }
        private bool stop { get; set; }
        private bool first { get; set; }

        /// <summary>
        /// Holds the sensor code, which is compared with "u" and "l" to choose the stroke colour.
        /// </summary>
        private String Sensor;
        /// <summary>
        /// Always "S" or "P"; it selects which acquisition set and which pseudo-interval
        /// elaboration (GetPIElab or GetPIElabVs) are loaded.
        /// </summary>
        private String Onda;

        /// <summary>
        /// Used as the horizontal axis maximum. It also chooses the major step: below 100 the step
        /// is 20, otherwise it is 50.
        /// </summary>
        private double Fondoscala { get; set; }

        /// <summary>
        /// Returns null when the DataContext is not a VxPISismogrammiViewModel; the main
        /// constructor assigns a new one.
        /// </summary>
        public VxPISismogrammiViewModel ViewModel
        {
            get { return this.DataContext as VxPISismogrammiViewModel; }
        }

        /// <summary>
        /// Costruttore vuoto
        /// </summary>
        public VxPISismogrammi()
        {
            InitializeComponent();

        }


        /// <summary>
        /// Costruttore con campione, tipo di sensore, lista di status e lista di tempi
        /// </summary>
        /// <param name="el">campione da rappresentare in figura</param>
        /// <param name="sensor">tipo di sensore: u= propagazione in z, l = propagazione in x o y</param>
        /// <param name="listaStati">lista di status: status=0-> viene rappresentato in figura; status=2->viene colorato in grigio;status=1->viene colorato grigio chiaro e non contribuito alla fondoscala</param>
        /// <param name="markerTimeList">lista dei tempi: il marker time viene rappresentato in figura da una linea verticale.</param>
        public VxPISismogrammi(Campioni el, string sensor, List<StatusSismo> listaStati, List<MarkerTimeSismo> markerTimeList, string onda = null, bool flagAxis = false, double minHeight = 100, bool first = false, double fondoscala = 0)
        {
            // InitializeComponent and all later steps sit inside the try, so any failure is only
            // logged and the control keeps whatever was configured before the exception.
            try
            {
                InitializeComponent();
                ChartSismogrammi.Loaded += ChartSismogrammi_Loaded;

                Fondoscala = fondoscala;
                DataContext = new VxPISismogrammiViewModel();
                ChartSismogrammi.MinHeight = minHeight;

                // The first chart is styled as a header: no annotations, transparent background,
                // white border and dashed grid lines on the X major ticks only.
                if (first)
                {
                    ChartSismogrammi.Annotations.Clear();
                    DataBox.Background = Brushes.Transparent;
                    ChartSismogrammi.Grid = new CartesianChartGrid();
                    ChartSismogrammi.Grid.MajorLinesVisibility = GridLineVisibility.X;
                    ChartSismogrammi.Grid.MajorXLineDashArray = new DoubleCollection() { 2, 2 };
                    DataBox.BorderBrush = Brushes.White;
                }

                var axis = ChartSismogrammi.HorizontalAxis as LinearAxis;
                if (fondoscala < 100)
                {
                    axis.MajorStep = 20;
                }
                else
                {
                    axis.MajorStep = 50;
                }
                axis.MajorTickStyle = App.Current.Resources["EmptyTemplate"] as Style;
                var axisStyle = new Style(typeof(TextBlock));
                var axisStyle1 = new Style(typeof(LinearAxis));
                // With flagAxis the labels are black, the axis is aligned to the top and the chart
                // gains 17 units of minimum height. Otherwise the labels are white and the axis
                // height is zero, so the labels take no room.
                if (flagAxis)
                {
                    axisStyle.Setters.Add(new Setter() { Property = TextBlock.ForegroundProperty, Value = Brushes.Black });
                    horizontalAxis.Visibility = Visibility.Visible;
                    horizontalAxis.VerticalAlignment = VerticalAlignment.Top;

                    BorderSeism.Margin = new Thickness() { Bottom = 0, Top = 0, Right = 0, Left = 0 };
                    ChartSismogrammi.MinHeight = minHeight + 17;
                }
                else
                {
                    axisStyle.Setters.Add(new Setter() { Property = TextBlock.ForegroundProperty, Value = Brushes.White });
                    horizontalAxis.Visibility = Visibility.Visible;
                    horizontalAxis.Height = 0;
                    horizontalAxis.Margin = new Thickness() { Left = 2, Bottom = 0, Right = 0, Top = 0 };
                }

                axisStyle1.Setters.Add(new Setter() { Property = LinearAxis.LabelStyleProperty, Value = axisStyle });

                horizontalAxis.Style = axisStyle1;
                // Any other value, including null, is treated as "P".
                if (onda == "S")
                {
                    Onda = "S";
                }
                else
                {
                    Onda = "P";
                }

                Sensor = sensor;

                // All three inputs are required; if one is null, only the axis styling above is
                // applied and no series is added.
                if (el != null && listaStati != null && markerTimeList != null)
                {
                    this.sismo = el;
                    // Marker time and status are matched by exact equality of Zref and Zsensor.
                    // This local Tmark shadows the Tmark property.
                    var Tmark = markerTimeList.Find(x => x.Zref == sismo.Zsensor).MarkerTime;
                    var status = listaStati.Find(z => z.Zref == sismo.Zsensor).Status;


                    if (first)
                    {
                        lblZUpper.Content = "";
                    }
                    else if (status == 0)
                    {
                        // The depth and marker label appear only on status-0 charts that are not
                        // the first one; values are rounded to five decimals, e.g. 12.3456789
                        // becomes 12.34568.
                        lblZUpper.Content = String.Format("Z={0} m\nT*={1} ms", Math.Round(sismo.Zsensor, 5), Math.Round(Tmark, 5));
                    }
                    var pts = new ObservableCollection<PlotInfo>();
                    int N = sismo.list.Count;

                    var serie = new ScatterSplineSeries();
                    var customStyle = new Style(typeof(ScatterSplineSeries));
                    // Stroke colours: the first chart is white; otherwise "u" gives dark blue and
                    // "l" gives red, unless status is 2 (gray). Status 1 adds a light gray setter
                    // after the sensor colour.
                    if (first)
                    {
                        customStyle.Setters.Add(new Setter(ScatterSplineSeries.StrokeProperty, Brushes.White));
                    }
                    else
                    {
                        if (Sensor == "u" && status != 2)
                        {
                            customStyle.Setters.Add(new Setter(ScatterSplineSeries.StrokeProperty, Brushes.DarkBlue));
                        }
                        else if (Sensor == "l" && status != 2)
                        {
                            customStyle.Setters.Add(new Setter(ScatterSplineSeries.StrokeProperty, Brushes.Red));
                        }

                        if (status == 2)
                        {
                            customStyle.Setters.Add(new Setter(ScatterSplineSeries.StrokeProperty, Brushes.Gray));
                        }
                        if (status == 1)
                        {
                            customStyle.Setters.Add(new Setter(ScatterSplineSeries.StrokeProperty, Brushes.LightGray));
                        }
                    }
                    serie.Style = customStyle;
                    var point = new ScatterDataPoint();

                    // indice picks sensor entry 0 for "u" and 1 for anything else, both inside
                    // each acquisition record and in the pseudo-interval list.
                    List<SeismicData> seismogrammi = ReportDataSource.LoadVxAcquire(Onda, true);
                    var indice = sensor == "u" ? 0 : 1;
                    // The record whose chosen sensor sits at the trace depth; it is null when no
                    // record matches, which changes the time offset below.
                    SeismicData seismogramma = seismogrammi.FirstOrDefault(x => x.Sensors[indice].ZSensor == sismo.Zsensor);

                    List<SeismicData> seismogrammiTrigger = seismogrammi.FindAll(x => x.ExternalTrigger != null);
                    Test test = ReportDataSource.CurrentTest;
                    List<PseudoIntervalProcessing> pis = (Onda == "P" ?
                        PseudoInterval.GetPIElab(null, test.FolderName) : PseudoInterval.GetPIElabVs(null, test.FolderName));

                    // The loop runs over an ordered copy made by ToList, so removing records from
                    // seismogrammiTrigger inside it does not break the enumeration. A record is
                    // dropped when its file is deselected, or when its depth's status is not 0.
                    // Records with no matching Zdata or SeismFile are kept.
                    foreach (SeismicData seismRec in seismogrammiTrigger.OrderBy(x => x.ID).ToList())
                    {
                        Zdata Zdata = pis[indice].ListZData.FirstOrDefault(x => x.Zsensor == seismRec.Sensors[indice].ZSensor);

                        if (Zdata != null)
                        {
                            SeismFile SeismFile = Zdata.SeismList.FirstOrDefault(y => y.IdFile == seismRec.ID);

                            if (SeismFile != null)
                            {
                                if (!SeismFile.Select)
                                {
                                    seismogrammiTrigger.Remove(seismRec);
                                    continue;
                                }
                                else
                                {
                                    StatusSismo stato = listaStati.FirstOrDefault(x => x.Zref == seismRec.Sensors[indice].ZSensor);

                                    if (stato.Status != 0)
                                    {
                                        seismogrammiTrigger.Remove(seismRec);
                                        continue;
                                    }
                                }
                            }
                        }
                    }

                    // delay is the largest trigger delay among the remaining records, e.g. delays
                    // 3 and 5 give 5. It stays 0 when none remain.
                    int delay = 0;
                    if (seismogrammiTrigger.Count > 0)
                    {
                        delay = seismogrammiTrigger.Max(x => x.ExternalTrigger.Delay);
                    }

                    double externalTrDelay = 0;

                    // The offset is that record's trigger delay when its TriggerType is 1, 1 when
                    // no record matched, and 0 for a matched record with another trigger type.
                    if (seismogramma != null && seismogramma.TriggerType == 1)
                    {
                        externalTrDelay = seismogramma.ExternalTrigger.Delay;
                    }
                    else if (seismogramma == null)
                    {
                        externalTrDelay = 1;
                    }

                    // X is n times SampleTime times 0.001 plus the offset. For example, SampleTime
                    // 50 and n = 10 give 0.5 plus the offset. Y is the raw sample.
                    for (int n = 0; n < N; n++)
                    {
                        point = new ScatterDataPoint();
                        point.XValue = (n * sismo.SampleTime * 0.001) + externalTrDelay;
                        point.YValue = sismo.list[n];
                        serie.DataPoints.Add(point);
                    }
                    // An empty sample list makes Max throw, which ends in the catch below.
                    var Zmax = sismo.list.Max(x => Math.Abs(x));
                    // The series name encodes the depth without separators, e.g. 12.5 becomes
                    // "V12_5".
                    var zstring = sismo.Zsensor.ToString(CultureInfo.InvariantCulture).Replace('.', '_').Replace(',', '_');

                    serie.Name = "V" + zstring;

                    if (status == 0)
                    {
                        // Tag records the chart state: -1 for a status-0 chart with the axis
                        // shown, 0 for other status-0 charts, 1 for status 1, 2 for any other
                        // status, and "-10" in the axis-only constructor.
                        ChartSismogrammi.Tag = flagAxis == true ? -1 : 0;
                        ChartSismogrammi.Series.Add(serie);
                        var maxHAxis = Fondoscala;
                        horizontalAxis.Maximum = maxHAxis;
                        // The vertical range is the peak plus or minus 10%; a peak of 2 gives -2.2
                        // to 2.2.
                        verticalAxis.Maximum = Zmax + Zmax * 0.1;
                        verticalAxis.Minimum = -Zmax - Zmax * 0.1;


                        // Only the first chart carries the "0 [ms]" start label and the full-scale
                        // end label along the bottom of the plot.
                        if (first)
                        {
                            var durata = new CartesianCustomAnnotation
                            {
                                Content = "0 [ms]",
                                FontSize = 12,
                                HorizontalValue = 0,
                                HorizontalOffset = 2,
                                HorizontalAlignment = HorizontalAlignment.Right,
                                VerticalValue = verticalAxis.Minimum,
                                VerticalOffset = -4,
                                VerticalAlignment = VerticalAlignment.Top
                            };
                            ChartSismogrammi.Annotations.Add(durata);

                            durata = new CartesianCustomAnnotation
                            {
                                Content = maxHAxis,
                                FontSize = 12,
                                HorizontalValue = maxHAxis,
                                HorizontalOffset = -30,
                                HorizontalAlignment = HorizontalAlignment.Right,
                                VerticalValue = verticalAxis.Minimum,
                                VerticalOffset = -4,
                                VerticalAlignment = VerticalAlignment.Top
                            };
                            ChartSismogrammi.Annotations.Add(durata);
                        }


                        // Broadcasts the axis maximum and the largest retained trigger delay to
                        // any recipients registered for HorizontalAxis messages.
                        Messenger.Default.Send(new HorizontalAxis() { Max = maxHAxis, TimeShift = delay });

                        if (!first)
                        {
                            // The marker line is drawn at the marker time found for this depth, on
                            // every status-0 chart except the first.
                            VerticalLine.Value = Tmark;
                        }
                        stop = false;
                    }
                    else if (status == 1)
                    {
                        // Status 1 keeps the trace but shrinks the row: light gray background,
                        // hidden label and a minimum height of 1.
                        ChartSismogrammi.Tag = 1;
                        ChartSismogrammi.Series.Add(serie);
                        ChartSismogrammi.Background = Brushes.LightGray;
                        ChartSismogrammi.Opacity = 1;
                        lblZUpper.Visibility = Visibility.Collapsed;
                        ChartSismogrammi.MinHeight = 1;
                    }
                    else
                    {
                        // Any status other than 0 or 1 gets a gray row. Its vertical range is
                        // fixed at plus or minus 1 and both axes are hidden.
                        ChartSismogrammi.Tag = 2;
                        ChartSismogrammi.Series.Add(serie);
                        ChartSismogrammi.Background = Brushes.Gray;
                        ChartSismogrammi.Opacity = 1;
                        lblZUpper.Visibility = Visibility.Collapsed;
                        ChartSismogrammi.MinHeight = 1;

                        verticalAxis.Maximum = 1;
                        verticalAxis.Minimum = -1;
                        verticalAxis.Visibility = Visibility.Hidden;
                        horizontalAxis.Visibility = Visibility.Hidden;
                        horizontalAxis.TickThickness = 0;
                    }
                }
            }
            catch (Exception e)
            {
                // Only the exception message is logged, under code 247; the caller gets a partly
                // built control and no exception.
                Log.W(247, "!!!!!! Eccezione in VxPISismogrammi: " + e.Message, "VxPISismogrammi.cs");
            }
        }

        private void ChartSismogrammi_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Draws 1700 zero-valued points spaced 0.05 apart starting at timeShift, so X runs from
        /// timeShift to timeShift + 84.95. maxHAxis is not used here.
        /// </summary>
        public VxPISismogrammi(double maxHAxis, double timeShift)
        {
            InitializeComponent();

            var serie = new ScatterSplineSeries();
            var point = new ScatterDataPoint();
            double N = 1700;
            double Dt = 50;
            // This Tag is the string "-10", while the main constructor stores integers.
            ChartSismogrammi.Tag = "-10";
            ChartSismogrammi.MinHeight = 57;
            lblZUpper.Visibility = Visibility.Hidden;
            for (int n = 0; n < N; n++)
            {
                point = new ScatterDataPoint();
                point.XValue = (n * Dt * 0.001) + timeShift;
                point.YValue = 0;
                serie.DataPoints.Add(point);
            }

            ChartSismogrammi.Series.Add(serie);

            horizontalAxis.Visibility = Visibility.Visible;
            // The bottom margin of 20 leaves room below the axis labels.
            horizontalAxis.Margin = new Thickness() { Left = 2, Bottom = 20, Right = 0, Top = 0 };
        }
    }
}
