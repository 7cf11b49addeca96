/*
 * Builds the chart for one seismogram trace, at one depth (Zsensor) and one sensor ("u" or "l"),
 * and lets the user set a marker time on it. The constructor looks up the trace's marker time and
 * status for its depth. From these it sets the header text, the line colour, the axis ranges and
 * which context-menu items are enabled. Clicking an active chart, or closing the derivative
 * dialog, moves the vertical marker line and sends a MarkerTime message through the MVVM Light
 * Messenger. The context-menu items send a StatusSismogrammi message built from the depth and
 * sensor stored in each item's Tag. Each change of an axis's visible range redraws a bordered box
 * around the visible area.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using GalaSoft.MvvmLight.Messaging;
using Sdmt.BusinessObjects;
using Sdmt.Classes;
using Sdmt.Model;
using Sdmt.ViewModel;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ChartView;
using Telerik.Charting;
using Brushes = System.Windows.Media.Brushes;
using Cursors = System.Windows.Input.Cursors;

namespace Sdmt.View
{
    public partial class VxPIGraphs
    {
        /// <summary>
        /// Returns null when DataContext is not a VxPIGraphsModel; the parameterised constructor
        /// never assigns DataContext.
        /// </summary>
        public VxPIGraphsModel ViewModel => DataContext as VxPIGraphsModel;
        private string v;
        private Campioni sismo;
        private string Sensor;
        private string Onda;

        public int FilterUpper { get; set; }
        public int FilterLower { get; set; }
        public int FcFilterUpper { get; set; }
        public int FcFilterLower { get; set; }
        private bool debug;
        private Point mousePosition;
        /// <summary>
        /// X value, in seconds, of the trace's first sample; SpostaMarcatori uses it as the lower
        /// limit for a marker placed at a non-negative position.
        /// </summary>
        private double FirstXValue;

        /// <summary>
        /// Set to true while the group box's context menu is open and to false when it closes or
        /// when an active trace is built.
        /// </summary>
        private bool stop { get; set; }

        private bool first { get; set; }

        /// <summary>
        /// Marker time in milliseconds from the last click on the chart; it stays null until a
        /// click and is passed as is to DerivateWindow.
        /// </summary>
        private double? Tmark { get; set; }
        private ScatterSplineSeries scatterSplineSeries { get; set; }

        /// <summary>
        /// Full-scale value from the constructor's maxx argument, used as the horizontal axis
        /// maximum for active traces only.
        /// </summary>
        private double Fondoscala;


        /// <summary>
        /// Parameterless form: assigns a fresh view model as DataContext, focuses the chart and
        /// reads the debug flag from Constants.
        /// </summary>
        public VxPIGraphs()
        {
            InitializeComponent();
            DataContext = new VxPIGraphsModel();
            var pIGraphsModel = new VxPIGraphsModel();
            VAddSims.Focus();
            debug = Constants.debug;
        }
        
        /// <summary>
        /// Draws a single trace. listaStati and markerTimeList must each hold an entry whose Zref
        /// equals the trace's depth; any exception is logged and leaves the chart partly built.
        /// </summary>
        public VxPIGraphs(Campioni el,string sensor, List<StatusSismo> listaStati, List<MarkerTimeSismo> markerTimeList,
            string onda = null, int cont = 0, double maxx=0)
        {
            InitializeComponent();
            try
            {
                var sismoId = el.id;
                Fondoscala = maxx;
                var pIGraphsModel = new VxPIGraphsModel();
                
                // debug is true only when the view model's MainViewModel reports IsDebug as true.
                debug = pIGraphsModel?.MainViewModel.IsDebug == true;

                Log.W(0, "Costruttore VxPIGRaphs onda:" + sensor, "VxPIGraphs()");
                
                // Any value other than "S", null included, selects the P wave.
                if (onda == "S")
                    Onda = "S";
                else
                    Onda = "P";
                first = true;
                Sensor = sensor;

                // All three inputs must be non-null for anything to be drawn; otherwise the chart
                // keeps its XAML defaults.
                if (el != null && listaStati != null && markerTimeList != null)
                {
                    
                    sismo = el;

                    // Find returns null when no marker matches the depth; reading MarkerTime then
                    // throws, and the outer catch logs it.
                    var m = markerTimeList.Find(x => x.Zref == sismo.Zsensor );
                    double tm = m.MarkerTime;
                    var sta = listaStati.Find(z => z.Zref == sismo.Zsensor).Status ;
                    // Status 0 shows the marker time, status 1 shows "Bypassed", and any other
                    // value shows "Disabled".
                    if (sta == 0)
                    {
                        GroupBoxChart.Header = string.Format("Z={0}m - Marker Time={1} ms", Math.Round(sismo.Zsensor, 5), Math.Round(tm, 5));
                    }
                    else if(sta==1)
                    {
                        GroupBoxChart.Header =string.Format( "Z={0}m - Bypassed seismogram", Math.Round(sismo.Zsensor, 5));
                    }
                    else
                    {
                        GroupBoxChart.Header = string.Format("Z={0}m - Disabled seismogram ",Math.Round(sismo.Zsensor, 5));
                    }
                    ObservableCollection<PlotInfo> plotDataTmp = new ObservableCollection<PlotInfo>();

                    var counter = sismo.list.Count;
                    ScatterSplineSeries scatterSplineSeries = new ScatterSplineSeries();
                    Style style = new Style(typeof(ScatterSplineSeries));

                    // Line colour: dark blue for "u" and red for "l" when the status is not 2;
                    // status 2 adds gray and status 1 adds light gray.
                    if (Sensor == "u" && sta != 2)
                        style.Setters.Add(new Setter { Property = ScatterLineSeries.StrokeProperty, Value = Brushes.DarkBlue });
                    else if (Sensor == "l" && sta != 2)
                        style.Setters.Add(new Setter { Property = ScatterLineSeries.StrokeProperty, Value = Brushes.Red });

                    if (sta == 2)
                        style.Setters.Add(new Setter { Property = ScatterLineSeries.StrokeProperty, Value = Brushes.Gray });
                    if (sta == 1)
                        style.Setters.Add(new Setter { Property = ScatterLineSeries.StrokeProperty, Value = Brushes.LightGray });


                    scatterSplineSeries.Style = style;

                    ScatterDataPoint scatterPoint = new ScatterDataPoint();

                   
                    // With no seismograms loaded, the method logs and returns after the header is
                    // set but before any series is added.
                    var seismograms = ReportDataSource.LoadVxAcquire(Onda);
                    if (seismograms == null || seismograms.Count == 0)
                    {
                        Log.W(0, "Sismogrammi NULL, ", "VxPIGraphs()");
                        return;
                    }
                    // Sensors[0] belongs to "u"; every other sensor value, "l" included, uses
                    // Sensors[1].
                    int indice = sensor == "u" ? 0 : 1;

                    var seism = seismograms.FirstOrDefault(x => x.Sensors[indice].ZSensor == sismo.Zsensor);
                    List<SeismicData> trgList = seismograms.FindAll(x => x.Sensors[indice].ZSensor == sismo.Zsensor).ToList();
                    List<SeismicData> externalTriggerList = seismograms.FindAll(x => x.ExternalTrigger != null);

                    #region calcolo external trigger

                    var CurrentTest = ReportDataSource.CurrentTest;
                    var list = Onda == "P"
                        ? PseudoInterval.GetPIElab(null, CurrentTest.FolderName)
                        : PseudoInterval.GetPIElabVs(null, CurrentTest.FolderName);

                    // The loop runs over an ordered copy made by ToList, so removing items from
                    // externalTriggerList does not disturb its enumeration. An item is dropped
                    // when its pseudo-interval entry is unselected or its depth's status is not 0.
                    foreach (var item in externalTriggerList.OrderBy(x => x.ID).ToList())
                    {
                        var fi = list[indice].ListZData.FirstOrDefault(x => x.Zsensor == item.Sensors[indice].ZSensor);
                        if (fi != null)
                        {
                            var fr = fi.SeismList.FirstOrDefault(y => y.IdFile == item.ID);
                            if (fr != null)
                            {
                                if (!fr.Select)
                                    externalTriggerList.Remove(item);
                                else
                                {
                                    var stato = listaStati.FirstOrDefault(x => x.Zref == item.Sensors[indice].ZSensor).Status;
                                    if (stato != 0) externalTriggerList.Remove(item);
                                }
                            }
                        }
                    }
                    externalTriggerList = externalTriggerList.OrderBy(x => x.ID).ToList();

                    #endregion
                    
                    
                    // dsp is the external-trigger delay when the matching seismogram has
                    // TriggerType 1, 1 when no seismogram matches, and 0 otherwise.
                    double dsp = 0;
                    if (seism != null && seism.TriggerType == 1)
                    {
                        dsp = seism.ExternalTrigger.Delay;
                    }
                    else if(seism==null)
                    {
                        dsp = 1;
                    }
                    for (int h = 0; h < counter; h++)
                    {
                        scatterPoint = new ScatterDataPoint();
                        // Sample index to seconds: the index times SampleTime times 0.001, plus
                        // DelaySample. For example, h=100 with SampleTime=0.125 and DelaySample=0
                        // gives 0.0125.
                        scatterPoint.XValue = h * sismo.SampleTime * 0.001 + sismo.DelaySample;
                        scatterPoint.YValue = sismo.list[h];
                        scatterSplineSeries.DataPoints.Add(scatterPoint);
                        if (h == 0)
                        {
                            FirstXValue = scatterPoint.XValue ;
                        }
                    }


                    // Largest absolute amplitude. An empty sample list makes Max throw, which the
                    // outer catch logs.
                    var maxy = sismo.list.Max(x => Math.Abs(x));

                    // WPF element names cannot contain '.' or ',', so depth 12.5 becomes the name
                    // "V12_5".
                    var nome = sismo.Zsensor.ToString(CultureInfo.InvariantCulture).Replace('.', '_').Replace(',', '_');
                    scatterSplineSeries.Name = "V" + nome;



                    // Each Tag has the form "depth-sensor", for example "12.5-u". The option
                    // handlers split it on '-' and parse the depth with double.Parse in the same
                    // current culture used by ToString here.
                    option1.Tag = sismo.Zsensor.ToString() + "-" + Sensor;
                    option2.Tag = sismo.Zsensor.ToString() + "-" + Sensor;
                    optionEnable.Tag = sismo.Zsensor.ToString() + "-" + Sensor;
                   

                    if (sta == 0)
                    {
                        // Tag stores the status; the left-click handler moves the marker only when
                        // it is 0.
                        VAddSims.Tag = 0;
                        VAddSims.Series.Add(scatterSplineSeries);
                        horizontalAxis.Maximum = Fondoscala ;
                        // The vertical range is the peak plus 10% on each side, so maxy=2 gives
                        // -2.2 to 2.2.
                        verticalAxis.Maximum =  maxy + maxy * 0.1;
                        verticalAxis.Minimum =  -maxy - maxy * 0.1;
                        // The marker line sits on the horizontal axis at the stored marker time,
                        // converted from milliseconds to the seconds used by the data points.
                        VerticalLine.Value = tm / 1000;
                        // An active trace enables the derivative dialog, bypass and disable, but
                        // not "enable", since it is already enabled.
                        stop = false;
                        DetailsTrace.IsEnabled = true;
                        option1.IsEnabled = true;
                        option2.IsEnabled = true;
                        optionEnable.IsEnabled = false;
                    }

                    else if (sta == 1)
                    {
                        // A bypassed trace is shrunk to a 50-high light-gray strip. Only disable
                        // and enable remain available, and the detail view is off.
                        VAddSims.Tag = 1;
                        VAddSims.Series.Add(scatterSplineSeries);
                        DetailsTrace.IsEnabled = false;
                        option1.IsEnabled = false;
                        option2.IsEnabled = true;
                        optionEnable.IsEnabled = true;
                        VAddSims.Background = Brushes.LightGray;
                        ChartBorder.Height=10;
                        VAddSims.Opacity = 1;
                     
                        GroupBoxChart.Height = 50 ;
                        
                    }
                    else
                    {
                        // A disabled trace gets a gray strip. Bypass and enable stay available,
                        // while disable and the detail view are off.
                        VAddSims.Tag = 2;
                        VAddSims.Series.Add(scatterSplineSeries);
                        ChartBorder.Height=10;

                        VAddSims.Background = Brushes.Gray;
                        VAddSims.Opacity = 1;
                        DetailsTrace.IsEnabled = false;
                        option1.IsEnabled = true;
                        option2.IsEnabled = false;
                        optionEnable.IsEnabled = true;
                        GroupBoxChart.Height = 50;
                    }



                }
            }
            catch (Exception ex)
            {
                // Only the message is logged; the stack trace is not.
                Log.W(0, "!!!Exception VxPIGRaphs:" + ex.Message, "VxPIGraphs()");

            }
          
        }


        /// <summary>
        /// Giving the chart focus on mouse entry lets its KeyDown handler receive key presses.
        /// </summary>
        private void VAddSims_MouseEnter(object sender, MouseEventArgs e)
        {
            RadCartesianChart radCartesianChart = (RadCartesianChart)sender;


            radCartesianChart.Focusable = true;
            radCartesianChart.Focus();

            Console.WriteLine("Mouse Enter in chart" + radCartesianChart.Tag?.ToString());
        }

        /// <summary>
        /// Left Shift only writes the chart's Tag and the left-button state to the console.
        /// </summary>
        private void VAddSims_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.LeftShift)
            {
                Console.WriteLine("Shift premuto su chart " + VAddSims.Tag?.ToString());
                Console.WriteLine(Mouse.LeftButton);
                var chart = (RadCartesianChart)sender;
                if (Mouse.LeftButton == MouseButtonState.Pressed)
                {
                    var chartD = (RadCartesianChart)sender;
                }
            }
        }

        /// <summary>
        /// The cast expects the int Tag set by the trace constructor; a chart without it throws,
        /// and the catch logs the error.
        /// </summary>
        private void VAddSims_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            try
            {
                RadCartesianChart radCartesianChart = (RadCartesianChart)sender;
                if (((int)radCartesianChart.Tag) != 0) return;
                mousePosition = e.GetPosition(radCartesianChart);
                Console.WriteLine("Mouse Left Button Down " + Mouse.LeftButton);
                SpostaMarcatori(radCartesianChart, mousePosition);
            }
            catch (Exception ex)
            {
                Log.W("Exception VxPIGraphs().VAddSims_MouseLeftButtonDown_1:" + ex.Message + "\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Converts a pixel position to a data x in seconds, then limits it. A negative x becomes
        /// 0, and an x below FirstXValue becomes FirstXValue. For example, with FirstXValue=0.02, a
        /// click at 0.01 gives 0.02 and a click at -0.5 gives 0.
        /// </summary>
        private void SpostaMarcatori(RadCartesianChart chart, Point mousePosition)
        {
            var dataPoint = chart.ConvertPointToData(mousePosition);
            double x = (double)dataPoint.FirstValue;
            if (x < 0)
                x = 0;
            else
            {
                if (x < FirstXValue) x = FirstXValue;
            }
            // Keeps the header text before the first '-', such as "Z=12.5m", and appends the new
            // marker value.
            string ss = (GroupBoxChart.Header.ToString().Split('-'))[0].Trim() + " - Marker Time=" + Math.Round(x, 5).ToString() + " ms";

            GroupBoxChart.Header = ss;
            // Converts seconds to milliseconds, the inverse of the tm / 1000 used by the
            // constructor.
            Tmark = x * 1000;
            VerticalLine.Value = x;
            // Listeners receive the marker in milliseconds together with the trace depth and the
            // sensor letter.
            Messenger.Default.Send(new MarkerTime() {Tm = Tmark.Value, Zref = sismo.Zsensor, WaveType = Sensor });
        }

        /// <summary>
        /// Opens DerivateWindow modally with the current Tmark. When it closes, the first
        /// space-separated token of its LabMTime label becomes the new marker, in seconds. That
        /// token must parse as a number in the current culture, and no catch surrounds this
        /// handler.
        /// </summary>
        private void DetailsTrace_Click(object sender, RoutedEventArgs e)
        {

            var derivateWindow = new WindowsDerivate();
            derivateWindow.scatterLineSeries = null;
            var dw = new DerivateWindow(sismo, Sensor, Tmark, Onda);
            var res = dw.ShowDialog();

            string[] split;
            split = dw.LabMTime.Content.ToString().Split(' ');
            string[] splitt;
            splitt = GroupBoxChart.Header.ToString().Split('-');
            var nd = double.Parse(split[0]);
            string s = string.Format("{0} - Marker Time={1} ms", splitt[0].Trim(), Math.Round(nd, 5));
            GroupBoxChart.Header = s;
            VerticalLine.Value = nd;
           // As in SpostaMarcatori, the broadcast value is converted back to milliseconds.
           Messenger.Default.Send(new MarkerTime() { Tm = nd * 1000, Zref = sismo.Zsensor, WaveType = Sensor});
        }

        private void GroupBoxChart_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            stop = true;
        }

        private void GroupBoxChart_ContextMenuClosing(object sender, ContextMenuEventArgs e)
        {
            stop = false;
        }

        /// <summary>
        /// Sends a request to give status 1 (bypassed) to the trace named by the menu item's Tag.
        /// </summary>
        private void option1_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = (MenuItem)sender;
            StatusSismogrammi statusSismo = new StatusSismogrammi();
            statusSismo.Status = 1;
            string[] split = item.Tag.ToString().Split('-');
            statusSismo.Zref = double.Parse(split[0]);
            statusSismo.waveType = split[1];

            Messenger.Default.Send(statusSismo);
        }

        /// <summary>
        /// Sends a request to give status 0 (active) to the tagged trace.
        /// </summary>
        private void optionEnable_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = (MenuItem)sender;

            StatusSismogrammi statusSismo = new StatusSismogrammi();
            statusSismo.Status = 0;
            string[] split = item.Tag.ToString().Split('-');
            statusSismo.Zref = double.Parse(split[0]);
            statusSismo.waveType = split[1];

            Messenger.Default.Send(statusSismo);
        }
        /// <summary>
        /// Sends a request to give status 2 (disabled) to the tagged trace.
        /// </summary>
        private void option2_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = (MenuItem)sender;


            string[] split = item.Tag.ToString().Split('-');



            StatusSismogrammi statusSismo = new StatusSismogrammi();
            statusSismo.Zref = double.Parse(split[0]);
            statusSismo.Status = 2;
            statusSismo.waveType = split[1];
            Messenger.Default.Send(statusSismo);
        }

        /// <summary>
        /// Fires on every zoom or pan of an axis and redraws the visible-area box on that axis's
        /// chart.
        /// </summary>
        private void VisibleRangeChanged(object sender, Telerik.Charting.NumericalRangeChangedEventArgs e)
        {
            LinearAxis axis = (LinearAxis)sender;
            RadCartesianChart chart = (RadCartesianChart)axis.Chart;
            CreateBox(chart);
        }

        /// <summary>
        /// Removes annotations tagged "box" and then adds a single one spanning the current visible
        /// ranges. Every exception is swallowed without logging.
        /// </summary>
        private void CreateBox(RadCartesianChart chart)
        {
            try
            {
                // Updating the layout first makes ActualVisibleRange reflect the range that has
                // just changed.
                chart.UpdateLayout();
                for (int i = 0; i < chart.Annotations.Count; i++)
                {
                    if (chart.Annotations[i].Tag != null && chart.Annotations[i].Tag.ToString() == "box")
                        chart.Annotations.RemoveAt(i);
                }

                LinearAxis VerticalAxis = (LinearAxis)chart.VerticalAxis;
                LinearAxis HorizontalAxis = (LinearAxis)chart.HorizontalAxis;
                var vv = VerticalAxis.ActualVisibleRange;
                double c = VerticalAxis.ActualVisibleRange.Maximum;
                var vvv = VerticalAxis.ActualVisibleRange;
                double d = VerticalAxis.ActualVisibleRange.Minimum;
                var vvvv = HorizontalAxis.ActualVisibleRange;
                double e = HorizontalAxis.ActualVisibleRange.Minimum;
                var vvvvv = HorizontalAxis.ActualVisibleRange;
                double f = HorizontalAxis.ActualVisibleRange.Maximum;


                // VerticalFrom takes the maximum and VerticalTo the minimum; the zone covers the
                // same span in either order. The high ZIndex draws the border above the plotted
                // series.
                var marker = new CartesianMarkedZoneAnnotation
                {
                    Stroke = Brushes.DarkGray,
                    StrokeThickness = 1,
                    Fill = Brushes.Transparent,
                    HorizontalFrom = e,
                    HorizontalTo = f,
                    VerticalFrom = c,
                    VerticalTo = d,
                    ZIndex = 6000,
                    Tag = "box"
                };


                chart.Annotations.Add(marker);
                chart.UpdateLayout();
            }
            catch (Exception ex)
            {

            }
        }
    }
}
