/*
 * Shows one seismic trace, for the upper or lower sensor and the P or S wave, with its first and
 * second derivatives on three stacked charts, so the user can place a time marker at the start of
 * the event and save it. The full constructor first fills the header labels from the processing
 * settings. It then plots the trace and both derivatives, taken from a cubic spline, and draws the
 * same vertical marker on all three charts. Entering a chart finds sign changes of the visible
 * curve, draws dots and dashed guide lines at them, and stores their x positions in AccurateX,
 * which the Shift-plus-click marker move then snaps to. The three charts share one horizontal zoom
 * window, and each chart keeps its plotted curve as Series[0], with every added marker series
 * after it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Telerik.Charting;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ChartView;
using Telerik.Windows.Controls.Map;
using Sdmt.BusinessObjects;
using Sdmt.Model;
using Sdmt.ViewModel;

namespace Sdmt.View
{
    public partial class DerivateWindow : Window
    {
        /// <summary>
        /// Trace being examined. Its samples in list, SampleTime, nSamples, Tmarker and Zsensor
        /// drive every plot and label in the window.
        /// </summary>
        private Campioni Sismo;
        /// <summary>
        /// Holds the raw constructor value until PlotSismogramma divides it by 1000. From then on
        /// it is the marker x in chart units, moved by SpostaMarcatori and stored by
        /// ButtonSave_Click.
        /// </summary>
        private double? TmarkerValue; //in millisecondi
        /// <summary>
        /// "u" selects the upper sensor: processing entry 0, acquisition sensor index 0 and a dark
        /// blue line. Any other value selects the lower sensor: entry 1, index 1 and a red line.
        /// </summary>
        private string Sensor;
        /// <summary>
        /// Set from the signal chart's normalized zoom range right after plotting, so it is a
        /// fraction of the full x extent rather than a time.
        /// </summary>
        private double minXSignal;
        private double maxXSignal;
        private double minYSignal;
        private double maxYSignal;
        /// <summary>
        /// After the full constructor this is always "P" or "S". It picks the processing list and
        /// the acquisition data that are loaded, and it is passed on when saving.
        /// </summary>
        private string Onda;
        /// <summary>
        /// First-derivative samples in chart x units, scanned by MaxMinPlot for sign changes.
        /// Der2Points below plays the same role for the second derivative.
        /// </summary>
        private List<DPoint> Der1Points;
        private List<DPoint> Der2Points;
        /// <summary>
        /// Trace samples as plotted, scanned by ZeroCrossing.
        /// </summary>
        private List<DPoint> SignalDPoint;
        /// <summary>
        /// x positions of the sign changes found on the last mouse enter, rebuilt on every enter
        /// and used by SpostaMarcatori as snap targets. It stays null until a chart has been
        /// entered.
        /// </summary>
        private List<double> AccurateX;
        /// <summary>
        /// Last positive snap target. It is the fallback when the nearest candidate is not positive
        /// or when snapping throws, and it is 0 before any snap.
        /// </summary>
        private double PrevClosest;
        /// <summary>
        /// Both constructors set this to true, so clicks snap to nearby sign changes.
        /// </summary>
        private bool AccurateTimeMarker;
        private List<double> Ylist;
        private List<double> Xlist;
        /// <summary>
        /// x of sample 0, which equals the trigger offset ts. Clicks to the left of it are clamped
        /// to it before snapping.
        /// </summary>
        private double firstX;
        /// <summary>
        /// Recorded on left button down and read by the Shift handler, because a key event carries
        /// no pointer position.
        /// </summary>
        private System.Windows.Point mousePosition;

        /// <summary>
        /// Returns null when DataContext is missing or of another type. The parameterless
        /// constructor never sets DataContext.
        /// </summary>
        private DerivateWindowViewModel ViewModel
        {
            get
            {
                if (this.DataContext != null)
                    return this.DataContext as DerivateWindowViewModel;
                else
                    return null;
            }
        }
        /// <summary>
        /// Sets the owner and loads the layout only. No data is read and no chart is filled, so the
        /// handlers that read Series[0] or Sismo would fail in a window built this way.
        /// </summary>
        public DerivateWindow()
        {
            Owner = Application.Current.MainWindow;
            InitializeComponent();
            AccurateTimeMarker = true;
        }

        /// <summary>
        /// Any onda other than "S", including null, means "P". Dati must run while TmarkerValue
        /// still holds the raw tmark, because Dati divides by 1000 itself for the label, and
        /// PlotSismogramma then replaces TmarkerValue with the divided value. Swapping the two
        /// calls would divide the label value twice. The wait cursor covers loading and plotting.
        /// </summary>
        public DerivateWindow(Campioni sismo, string sensor, double? tmark, string onda = null)
        {
            this.DataContext = new DerivateWindowViewModel();
            if (onda == "S")
                Onda = "S";
            else
                Onda = "P";
            Owner = Application.Current.MainWindow;
            Sensor = sensor;
            InitializeComponent();
            AccurateTimeMarker = true;
            if (tmark.HasValue)
                TmarkerValue = tmark.Value;
            Sismo = sismo;
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            Dati();

            PlotSismogramma();
            Mouse.OverrideCursor = null;
            // Zoom ranges on the chart are normalized from 0 to 1, so these two fields record
            // which fraction of the x extent is visible after plotting.
            maxXSignal = SismogrammaChart.HorizontalZoomRangeEnd;
            minXSignal = SismogrammaChart.HorizontalZoomRangeStart;
        }

        /// <summary>
        /// Fills the header labels. PseudoInterval returns a list of processing entries for the
        /// chosen wave; entry 0 is read for the upper sensor and entry 1 for the lower one.
        /// </summary>
        private void Dati()
        {
            List<PseudoIntervalProcessing> pis;
            if (Onda == "P")
                pis = PseudoInterval.GetPIElab(ViewModel.MainViewModel);
            else
                pis = PseudoInterval.GetPIElabVs(ViewModel.MainViewModel);
            PseudoIntervalProcessing pi;
            if (Sensor == "u")
            {
                pi = pis[0];
                LabSensor.Content = "Upper";
            }
            else
            {
                pi = pis[1];
                LabSensor.Content = "Lower";
            }

            // When the filter is enabled, its code is matched against FilterTypeOptions to show
            // the filter's name, and the cut frequency is shown in Hz. Otherwise the text reads
            // "no filter" and the cut label is hidden.
            if (pi.PIFilter.Enabled)
            {
                int filtercode = pi.PIFilter.FilterCode;
                double fcut = pi.PIFilter.CutFrequency;
                string filtertype =
                    Constants.FilterTypeOptions.Find(x => x.Value == filtercode).Text;
                LabFilter.Content = filtertype;
                LabFCut.Content = fcut + " Hz";
                LabFCut.Visibility = Visibility.Visible;
            }
            else
            {
                LabFilter.Content = "no filter";
                LabFCut.Content = "";
                LabFCut.Visibility = Visibility.Hidden;
            }
            // Sismogramma
            LabMTime.Content = Math.Round(TmarkerValue.HasValue ? TmarkerValue.Value / 1000 : Sismo.Tmarker / 1000d, 5) + " ms";

            LabZsismo.Content = Sismo.Zsensor + " m";
        }

        /// <summary>
        /// Turns the marker into chart units, then plots the trace. It fits a cubic spline through
        /// the samples and plots the spline's first and second derivatives on the same x values.
        /// Each chart gets a symmetric vertical range, all three share one horizontal maximum, and
        /// the marker is placed after each chart is filled.
        /// </summary>
        private void PlotSismogramma()
        {
            // With no tmark, the trace's own Tmarker is used. Both branches divide by 1000, so a
            // value of 12500 becomes 12.5 on the x axis.
            if (!TmarkerValue.HasValue)
                TmarkerValue = Sismo.Tmarker / 1000d;
            else
                TmarkerValue = TmarkerValue.Value / 1000;

            Style lineStyle = new Style(typeof(ScatterLineSeries));
            int indice = 0;

            // The one style is shared by all three curves, so the sensor's color carries through.
            // indice picks the matching sensor inside each acquisition record.
            if (Sensor == "u")
                lineStyle.Setters.Add(new Setter
                {
                    Property = ScatterLineSeries.StrokeProperty,
                    Value = System.Windows.Media.Brushes.DarkBlue
                });
            else
            {
                lineStyle.Setters.Add(new Setter
                {
                    Property = ScatterLineSeries.StrokeProperty,
                    Value = System.Windows.Media.Brushes.Red
                });
                indice = 1;
            }

            // The acquisition whose sensor at indice sits at the same depth as the trace supplies
            // the trigger offset ts. When no acquisition matches, ts stays 1.0.
            List<SeismicData> liste = ReportDataSource.LoadVxAcquire(Onda, true);
            int si = Sismo.list.Count;
            double[] xval = new double[si];
            double[] yval = new double[si];
            Dictionary<double, double> signalPointDictionary = new Dictionary<double, double>();
            ScatterLineSeries vSeries = new ScatterLineSeries();
            double ts = 1.0;
            SeismicData s = liste.FirstOrDefault(x => x.Sensors[indice].ZSensor == Sismo.Zsensor);
            if (s != null)
                ts = getTs(s);
            SignalDPoint = new List<DPoint>();
            Ylist = new List<double>();
            bool calcxvalue = true;
            // asse del tempo scalamento millisecondi
            for (int i = 0; i < si; i++)
            {
                ScatterDataPoint p = new ScatterDataPoint();
                // x = i * SampleTime * 0.001 + ts. With SampleTime 0.5 and ts 0, sample 4 lands at
                // 0.002. The derivative loops below repeat this formula, so all three charts share
                // x values.
                double xValue = i * Sismo.SampleTime * 0.001 + ts;
                if (calcxvalue)
                {
                    this.firstX = xValue;
                    calcxvalue = false;
                }

                p.XValue = xValue;
                p.YValue = Sismo.list[i];
                Ylist.Add(Sismo.list[i]);
                vSeries.DataPoints.Add(p);
                // The spline is built on the sample index, not on time, so the dy and d2y computed
                // below are per sample, not per unit of x.
                xval[i] = i;
                yval[i] = Sismo.list[i];
                // Keys are the sample indices 0 to si-1, so the derivative loop evaluates the
                // spline exactly at each sample.
                signalPointDictionary.Add(i, Sismo.list[i]);
                SignalDPoint.Add(new DPoint {XValue = p.XValue, YValue = (double)p.YValue});
            }

            vSeries.Name = "V";
            vSeries.Style = lineStyle;
            SismogrammaChart.Series.Add(vSeries);
            // Each call moves the marker on all three charts, not just on the chart passed in.
            Tmarker(SismogrammaChart);

            // The vertical range is symmetric around zero at 110% of the largest absolute sample.
            // With a maximum of 3 and a minimum of -5, max becomes 5 and the axis spans -5.5 to
            // 5.5.
            double max = Sismo.list.Max();
            double min = Math.Abs(Sismo.list.Min());

            if (min > max)
                max = min;

            vSismogramma.Maximum = max + max * 0.1;
            vSismogramma.Minimum = -(max + max * 0.1);
            // The shared right edge is nSamples * SampleTime / 1000 + ts, the same formula as the
            // sample x values evaluated at index nSamples.
            double xmax = (Sismo.SampleTime * Sismo.nSamples) / 1000.0 + ts;
            hSismogramma.Maximum = xmax;

            // Derivata prima
            alglib.spline1dinterpolant ip;
            // spline1dbuildcubic fits a cubic spline through the points (i, sample i).
            // spline1ddiff then returns its value, first derivative and second derivative at a
            // given x.
            alglib.spline1dbuildcubic(xval, yval, out ip);
            Dictionary<double, double> derivatePointsDictionary = new Dictionary<double, double>();
            Dictionary<double, double> der2PointsDictionary = new Dictionary<double, double>();
            int index = 0;
            foreach (KeyValuePair<double, double> entry in signalPointDictionary)
            {
                double xkey = entry.Key;
                double y, dy, d2y;
                alglib.spline1ddiff(ip, xkey, out y, out dy, out d2y);
                // Both derivative dictionaries use a running index that matches the signal key, so
                // entry i belongs to sample i.
                derivatePointsDictionary.Add(index, dy);
                der2PointsDictionary.Add(index, d2y);
                index++;
            }

            List<double> Yd1 = new List<double>(derivatePointsDictionary.Values);
            ScatterLineSeries d1Series = new ScatterLineSeries();
            d1Series.Style = lineStyle;
            Der1Points = new List<DPoint>();
            // asse del tempo scalamento millisecondi
            for (int i = 0; i < si; i++)
            {
                ScatterDataPoint p = new ScatterDataPoint();
                p.XValue = i * Sismo.SampleTime * 0.001 + ts;
                p.YValue = Yd1[i];
                d1Series.DataPoints.Add(p);
                Der1Points.Add(new DPoint {XValue = p.XValue, YValue = (double)p.YValue});
            }

            Derivata1Chart.Series.Add(d1Series);

            // The first derivative gets the same symmetric 110% scaling as the trace, based on its
            // own largest absolute value.
            max = Yd1.Max();
            min = Math.Abs(Yd1.Min());

            if (min > max)
                max = min;
            vDerivata1.Maximum = max + max * 0.1;
            vDerivata1.Minimum = -(max + max * 0.1);
            hDerivata1.Maximum = xmax;

            Tmarker(Derivata1Chart);

            //Derivata seconda
            List<double> Y2 = new List<double>(der2PointsDictionary.Values);
            ScatterLineSeries d2Series = new ScatterLineSeries();
            d2Series.Style = lineStyle;
            Der2Points = new List<DPoint>();
            // asse del tempo scalamento millisecondi
            for (int i = 0; i < si; i++)
            {
                ScatterDataPoint p = new ScatterDataPoint();
                p.XValue = i * Sismo.SampleTime * 0.001 + ts;
                p.YValue = Y2[i];
                d2Series.DataPoints.Add(p);
                Der2Points.Add(new DPoint {XValue = p.XValue, YValue = (double)p.YValue});
            }

            Derivata2Chart.Series.Add(d2Series);
            // The second derivative is scaled the same way, and its horizontal end matches the
            // other two charts so that zoom fractions stay aligned.
            max = Y2.Max();
            min = Math.Abs(Y2.Min());

            if (min > max)
                max = min;
            vDerivata2.Maximum = max + max * 0.1;
            vDerivata2.Minimum = -(max + max * 0.1);
            hDerivata2.Maximum = xmax;

            Tmarker(Derivata2Chart);
        }

        /// <summary>
        /// Returns the external trigger delay when TriggerType is 1 and 0 otherwise. A matched
        /// acquisition of another trigger type therefore gives ts 0, not the 1.0 default.
        /// </summary>
        private double getTs(SeismicData sismogramma)
        {
            double delay = 0.0;
            if (sismogramma.TriggerType == 1)
                delay = sismogramma.ExternalTrigger.Delay;
            return delay;
        }

        /// <summary>
        /// A marker value of exactly 0 hides all three marker lines. Any other value moves all
        /// three lines to that x and shows them. The fallback to Sismo.Tmarker / 1000 is used only
        /// if TmarkerValue is still null, which cannot happen after PlotSismogramma.
        /// </summary>
        private void Tmarker(RadCartesianChart chart)
        {
            if (TmarkerValue == 0)
            {
                ToggleMarcatoriVerticali(false);
            }
            else
            {
                double passo = TmarkerValue.HasValue ? TmarkerValue.Value : Sismo.Tmarker / 1000d;

                VerticalLineSismo1.Value = passo;
                VerticalLineDer1.Value = passo;
                VerticalLineDer2.Value = passo;
                ToggleMarcatoriVerticali(true);
            }
        }

        /// <summary>
        /// Shows or hides the marker lines of all three charts together, so the charts never
        /// disagree on whether a marker exists.
        /// </summary>
        private void ToggleMarcatoriVerticali(bool flag)
        {
            if (flag)
            {
                VerticalLineSismo1.Visibility = Visibility.Visible;
                VerticalLineDer1.Visibility = Visibility.Visible;
                VerticalLineDer2.Visibility = Visibility.Visible;
            }
            else
            {
                VerticalLineSismo1.Visibility = Visibility.Hidden;
                VerticalLineDer1.Visibility = Visibility.Hidden;
                VerticalLineDer2.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Only stores the pixel position. The marker moves later, in Chart_KeyDown.
        /// </summary>
        private void SismogrammaChart_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var chart = (RadCartesianChart) sender;
            mousePosition = e.GetPosition(chart);
        }

        /// <summary>
        /// The marker moves only when left Shift goes down while the left button is held. It uses
        /// the point of the last button press, not where the pointer is now.
        /// </summary>
        private void Chart_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.LeftShift && Mouse.LeftButton == MouseButtonState.Pressed)
            {
                var chart = (RadCartesianChart) sender;
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                SpostaMarcatori(chart, mousePosition);
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Sposta i marcatori verticali per la scelta dell'inizio dell'evento sismico
        /// </summary>
        /// <param name="chart"></param>
        /// <param name="mousePosition"></param>
        private void SpostaMarcatori(RadCartesianChart chart, System.Windows.Point mousePosition)
        {
            // The outer catch swallows any failure, for example a conversion that does not return
            // a DataTuple, and then leaves the markers and the label as they were.
            try
            {
                // Converts the stored pixel position to chart data. FirstValue is the x value.
                var dataPointOfClick = (DataTuple) chart.ConvertPointToData(mousePosition);
                var mouseX = mousePosition.X;

                //Se il click è prima i vari campionamenti nel "fuori scala", i marcatori non vengono fatti comparire, se n'erano già stati inseriti non vengono spostati
                if ((double) dataPointOfClick.FirstValue <= 0)
                {
                    ToggleMarcatoriVerticali(false);
                    return;
                }

                // A click at x above zero always shows the markers, even if they were hidden by a
                // zero marker value.
                ToggleMarcatoriVerticali(true);

                double showValue = 0;
                double clickedValue = (double) dataPointOfClick.FirstValue;

                // Snapping example: a click at 0.0123 with candidates 0.0100 and 0.0125 picks
                // 0.0125, but moves there only if that point lies within 10 pixels of the mouse
                // horizontally. Otherwise the raw click x is used.
                if (AccurateTimeMarker)
                {
                    try
                    {
                        if (clickedValue < firstX)
                            clickedValue = firstX;
                        // tol is in pixels. The candidate is compared on screen after
                        // ConvertDataToPoint, not in data units.
                        double tol = 10; //distance beetween closest to clickerd x
                        if (AccurateX.Count > 0)
                        {
                            // Returns the AccurateX entry nearest the click. On a tie, the later
                            // entry wins, because the comparison is strict.
                            double closest = AccurateX.Aggregate((x, y) =>
                                Math.Abs(x - clickedValue) < Math.Abs(y - clickedValue) ? x : y);
                            //convert
                            var dataPointClosestPosition = new DataTuple(closest, 0);
                            var posclose = chart.ConvertDataToPoint(dataPointClosestPosition);
                            // A nearest candidate that is not positive is ignored, and the last
                            // positive target is reused. PrevClosest is updated even when the raw
                            // click x is shown.
                            if (closest > 0)
                            {
                                if (Math.Abs(posclose.X - mouseX) < tol)
                                    showValue = closest;
                                else
                                    showValue = clickedValue;
                                PrevClosest = closest;
                            }
                            else
                            {
                                showValue = PrevClosest;
                            }
                        }
                        else
                        {
                            //il mouse non si è mai trovato in questo range ma sicor devo dargli un valore
                            showValue = clickedValue;
                        }
                    }
                    catch (Exception)
                    {
                        // This branch is also taken while AccurateX is still null because no chart
                        // has been entered yet. In that case showValue becomes PrevClosest, which
                        // is 0 before any snap.
                        showValue = PrevClosest;
                    }
                }
                else
                    showValue = (double) dataPointOfClick.FirstValue;

                // The three lines and TmarkerValue move together, so Save stores exactly what is
                // shown.
                VerticalLineSismo1.Value = showValue;
                VerticalLineDer1.Value = showValue;
                VerticalLineDer2.Value = showValue;
                TmarkerValue = showValue;

                // The label shows the chart x value rounded to five decimals.
                LabMTime.Content = Math.Round(showValue, 5) + " ms";
            }
            catch (Exception)
            {
            }
        }

        public void SetMarkerHeight()
        {
        }

        /// <summary>
        /// Saves only in a window opened with a sensor. The cast needs TmarkerValue to have a
        /// value, which PlotSismogramma always sets. The marker is stored together with the trace
        /// depth, the sensor and the wave.
        /// </summary>
        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            if (Sensor != null)
                PseudoInterval.SetTimeMarker((double) TmarkerValue, Sismo.Zsensor, Sensor, ViewModel.mainViewModel, Onda);
        }

        private void Window_Closing(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Copies the signal chart's horizontal zoom window onto both derivative charts. The next
        /// two handlers do the same from each derivative chart, so the three charts show one time
        /// window whichever chart is zoomed.
        /// </summary>
        private void hSismogramma_ActualVisibleRangeChanged(object sender, NumericalRangeChangedEventArgs e)
        {
            Derivata1Chart.HorizontalZoomRangeStart = SismogrammaChart.HorizontalZoomRangeStart;
            Derivata1Chart.HorizontalZoomRangeEnd = SismogrammaChart.HorizontalZoomRangeEnd;
            Derivata2Chart.HorizontalZoomRangeStart = SismogrammaChart.HorizontalZoomRangeStart;
            Derivata2Chart.HorizontalZoomRangeEnd = SismogrammaChart.HorizontalZoomRangeEnd;
        }

        private void hDerivata1_ActualVisibleRangeChanged(object sender, NumericalRangeChangedEventArgs e)
        {
            Derivata2Chart.HorizontalZoomRangeStart = Derivata1Chart.HorizontalZoomRangeStart;
            Derivata2Chart.HorizontalZoomRangeEnd = Derivata1Chart.HorizontalZoomRangeEnd;
            SismogrammaChart.HorizontalZoomRangeStart = Derivata1Chart.HorizontalZoomRangeStart;
            SismogrammaChart.HorizontalZoomRangeEnd = Derivata1Chart.HorizontalZoomRangeEnd;
        }

        private void hDerivata2_ActualVisibleRangeChanged(object sender, NumericalRangeChangedEventArgs e)
        {
            Derivata1Chart.HorizontalZoomRangeStart = Derivata2Chart.HorizontalZoomRangeStart;
            Derivata1Chart.HorizontalZoomRangeEnd = Derivata2Chart.HorizontalZoomRangeEnd;
            SismogrammaChart.HorizontalZoomRangeStart = Derivata2Chart.HorizontalZoomRangeStart;
            SismogrammaChart.HorizontalZoomRangeEnd = Derivata2Chart.HorizontalZoomRangeEnd;
        }

        private void ResetSignal_Click(object sender, RoutedEventArgs e)
        {
            // A zoom range from 0 to 1 is the full axis extent, so each Reset handler undoes zoom
            // on one axis of one chart.
            SismogrammaChart.VerticalZoomRangeStart = 0;
            SismogrammaChart.VerticalZoomRangeEnd = 1;
            SetMarkerHeight();
        }

        private void ResetTimeScale_Click(object sender, RoutedEventArgs e)
        {
            SismogrammaChart.HorizontalZoomRangeStart = 0;
            SismogrammaChart.HorizontalZoomRangeEnd = 1;
            SetMarkerHeight();
        }

        private void ResetDerivataPrima_Click(object sender, RoutedEventArgs e)
        {
            Derivata1Chart.VerticalZoomRangeStart = 0;
            Derivata1Chart.VerticalZoomRangeEnd = 1;
            SetMarkerHeight();
        }

        private void ResetTimeScaleDerivataPrima_Click(object sender, RoutedEventArgs e)
        {
            Derivata1Chart.HorizontalZoomRangeStart = 0;
            Derivata1Chart.HorizontalZoomRangeEnd = 1;
            SetMarkerHeight();
        }

        private void ResetDerivataSeconda_Click(object sender, RoutedEventArgs e)
        {
            Derivata2Chart.VerticalZoomRangeStart = 0;
            Derivata2Chart.VerticalZoomRangeEnd = 1;
            SetMarkerHeight();
        }

        private void ResetTimeScaleDerivataSeconda_Click(object sender, RoutedEventArgs e)
        {
            Derivata2Chart.HorizontalZoomRangeStart = 0;
            Derivata2Chart.HorizontalZoomRangeEnd = 1;
            SetMarkerHeight();
        }

        private void vSismogramma_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            SetMarkerHeight();
        }

        private void vSismogramma_ActualVisibleRangeChanged(object sender, NumericalRangeChangedEventArgs e)
        {
            SetMarkerHeight();
        }

        /// <summary>
        /// Focus is needed so that Chart_KeyDown receives the Shift key on this chart. Sign changes
        /// are recomputed for the x range visible right now.
        /// </summary>
        private void SismogrammaChart_MouseEnter(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            var chart = (RadCartesianChart) sender;
            chart.Focus();
            System.Windows.Point mousePosition = e.GetPosition(chart);
            ZeroCrossing(chart, mousePosition);
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Leaving a chart strips every added series from it and, through ClearSegments, every
        /// guide line from all three charts. Only the curves stay.
        /// </summary>
        private void Chart_MouseLeave(object sender, MouseEventArgs e)
        {
            var chart = (RadCartesianChart) sender;
            ClearGraph(chart);
            ClearSegments();
        }

        /// <summary>
        /// Keeps only Series[0], the plotted curve, and removes the dots and lines added on mouse
        /// enter.
        /// </summary>
        private void ClearGraph(RadCartesianChart chart)
        {
            if (chart.Series.Count > 1)
            {
                var serie = chart.Series[0];
                chart.Series.RemoveAll();
                chart.Series.Add(serie);
            }
        }

        /// <summary>
        /// Same focus handling as the signal chart. MaxMinPlot then marks where the first
        /// derivative changes sign, which are the signal's extremes.
        /// </summary>
        private void Derivata1Chart_MouseEnter(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            var chart = (RadCartesianChart) sender;
            chart.Focus();
            System.Windows.Point mousePosition = e.GetPosition(chart);
            MaxMinPlot(chart, mousePosition);
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// On the second-derivative chart, MaxMinPlot marks where the second derivative changes
        /// sign, which are the extremes of the first derivative.
        /// </summary>
        private void Derivata2Chart_MouseEnter(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            var chart = (RadCartesianChart) sender;
            chart.Focus();
            System.Windows.Point mousePosition = e.GetPosition(chart);
            MaxMinPlot(chart, mousePosition);
            Mouse.OverrideCursor = null;
        }


        /// <summary>
        /// Finds where the visible signal changes sign and places each crossing by linear
        /// interpolation between the two samples around it. All crossings go into AccurateX for
        /// snapping, but only crossings spaced more than 1 apart get a dot on the signal and dashed
        /// lines on all three charts.
        /// </summary>
        private void ZeroCrossing(RadCartesianChart chart, System.Windows.Point mousePosition)
        {
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

            AccurateX = new List<double>();
            var veticalAxis = (LinearAxis) chart.HorizontalAxis;

            var x0 = veticalAxis.ActualVisibleRange.Minimum;
            var x1 = veticalAxis.ActualVisibleRange.Maximum;

            List<double> pos = new List<double>();

            // Only samples inside the visible x range are scanned, so AccurateX holds only the
            // crossings on screen.
            List<DPoint> points = SignalDPoint.FindAll(x => x.XValue >= x0 && x.XValue <= x1);

            if (points.Count > 0)
            {
                var prevpt = new DPoint();
                var prevSign = 0;
                bool firstvalue = true;
                foreach (var pt in points)
                {
                    if (firstvalue)
                    {
                        firstvalue = false;
                        prevpt = pt;
                        prevSign = Math.Sign(pt.YValue);
                    }
                    else
                    {
                        var currentSign = Math.Sign(pt.YValue);
                        // Zero counts as non-negative. A step from negative to 0 is a crossing,
                        // but a step from 0 to positive is not.
                        if (prevSign < 0 && currentSign >= 0 || prevSign >= 0 && currentSign < 0)
                        {
                            //pts[i-1].ValueY e pts[i] hanno Yval con diverso segno (stanno dotp lo 0)
                            // interpolazione lineare
                            var zsweep = -prevpt.YValue / (pt.YValue - prevpt.YValue) * (pt.XValue - prevpt.XValue) +
                                         prevpt.XValue;
                            // Between (1.0, -2) and (1.1, 2), the crossing is -(-2) / (2 - (-2)) *
                            // 0.1 + 1.0 = 1.05.
                            pos.Add(zsweep);
                            AccurateX.Add(zsweep);
                        }

                        prevpt = pt;
                        prevSign = Math.Sign(pt.YValue);
                    }
                }

                // Removes dots from the previous enter before the new ones are added.
                // ClearSegments below then resets all three charts.
                if (SismogrammaChart.Series.Count > 1)
                {
                    var serie = SismogrammaChart.Series[0];
                    SismogrammaChart.Series.RemoveAll();
                    SismogrammaChart.Series.Add(serie);
                }

                var ps = new ScatterPointSeries();
                double prevx = 0.0;
                ClearSegments();

                // prevx starts at 0 and follows every crossing, drawn or not. For crossings 0.5,
                // 2.0, 2.4 and 4.0, only 2.0 and 4.0 are drawn: 0.5 is not more than 1 past 0, and
                // 2.4 is only 0.4 past 2.0.
                foreach (var x in pos)
                {
                    if (x - prevx > 1)
                    {
                        ps.DataPoints.Add(new ScatterDataPoint
                        {
                            XValue = x,
                            YValue = 0
                        });
                        AddSegment(SismogrammaChart, x, Constants.ColoreBordoPallinoSegnale);
                        AddSegment(Derivata1Chart, x, Constants.ColoreBordoPallinoSegnale);
                        AddSegment(Derivata2Chart, x, Constants.ColoreBordoPallinoSegnale);
                    }

                    prevx = x;
                }

                // All crossing dots are 20 by 20, with a 1-wide outline in the signal colors from
                // Constants.
                ps.DefaultVisualStyle = StilePallino(1, 20, 20, Constants.ColoreSfondoPallinoSegnale,
                    Constants.ColoreBordoPallinoSegnale);
                SismogrammaChart.Series.Add(ps);
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Builds the style for the dots of a point series: fill, outline brush and thickness,
        /// width and height.
        /// </summary>
        private Style StilePallino(double thickness, double width, double height,
            SolidColorBrush coloreSfondoPallino, SolidColorBrush coloreBordoPallino)
        {
            return new Style(typeof(Path))
            {
                Setters =
                {
                    new Setter() {Property = Shape.FillProperty, Value = coloreSfondoPallino},
                    new Setter() {Property = Shape.StrokeThicknessProperty, Value = thickness},
                    new Setter() {Property = Shape.StrokeProperty, Value = coloreBordoPallino},
                    new Setter() {Property = WidthProperty, Value = width},
                    new Setter() {Property = HeightProperty, Value = height},
                }
            };
        }

        /// <summary>
        /// Resets all three charts to their curve. It reads Series[0] of each chart, so every chart
        /// must already hold a series.
        /// </summary>
        private void ClearSegments()
        {
            var serie = SismogrammaChart.Series[0];
            SismogrammaChart.Series.RemoveAll();
            SismogrammaChart.Series.Add(serie);
            serie = Derivata1Chart.Series[0];
            Derivata1Chart.Series.RemoveAll();
            Derivata1Chart.Series.Add(serie);
            serie = Derivata2Chart.Series[0];
            Derivata2Chart.Series.RemoveAll();
            Derivata2Chart.Series.Add(serie);
        }

        /// <summary>
        /// Draws a dashed vertical line at x by adding a line series whose points all share that x.
        /// The series spans the axis's current range, so it does not grow if the range changes
        /// later.
        /// </summary>
        private void AddSegment(RadCartesianChart Chart, double x, SolidColorBrush brush)
        {
            ScatterLineSeries segment = new ScatterLineSeries();
            segment.Name = "segment";

            LinearAxis vaxin = (LinearAxis) Chart.VerticalAxis;
            //scorro lungo la scala verticale
            double yval = vaxin.ActualRange.Minimum;
            var ymax = vaxin.ActualRange.Maximum;
            double step = 0.01;
            if (Chart.Name == "Derivata2Chart")
                step = 0.001;
            while (yval <= ymax)
            {
                segment.DataPoints.Add(
                    new ScatterDataPoint
                    {
                        XValue = x,
                        YValue = ymax
                    });

                ymax -= step;
            }

            // StrokeDashArray is measured in multiples of the stroke thickness, so with thickness
            // 1 the line is 3 units on and 4 units off.
            DoubleCollection dashValues = new DoubleCollection {3, 4};

            var lineStyle = new Style(typeof(Path));
            lineStyle.Setters.Add(new Setter
            {
                Property = Shape.StrokeProperty,
                Value = brush
            });
            lineStyle.Setters.Add(new Setter
            {
                Property = Shape.StrokeDashArrayProperty,
                Value = dashValues
            });
            lineStyle.Setters.Add(new Setter
            {
                Property = Shape.StrokeThicknessProperty,
                Value = 1.0
            });
            segment.StrokeShapeStyle = lineStyle;
            Chart.Series.Add(segment);
        }

        /// <summary>
        /// Scans the visible part of the chosen derivative for sign changes. A change from negative
        /// to non-negative goes to xmin, and a change from non-negative to negative goes to xmax,
        /// both interpolated as in ZeroCrossing. All changes also go to AccurateX for snapping. Any
        /// failure is swallowed, and nothing is drawn.
        /// </summary>
        private void MaxMinPlot(RadCartesianChart chart, System.Windows.Point mousePosition)
        {
            try
            {
                AccurateX = new List<double>();
                var horizontalAxis = (LinearAxis) chart.HorizontalAxis;

                var x0 = horizontalAxis.ActualVisibleRange.Minimum;
                var x1 = horizontalAxis.ActualVisibleRange.Maximum;

                List<double> xmax = new List<double>();
                List<double> xmin = new List<double>();

                List<DPoint> points;
                // Any chart not named "Derivata1Chart" is treated as the second-derivative chart.
                string derivata = (chart.Name == "Derivata1Chart") ? "der1" : "der2";
                if (derivata == "der1")
                    points = Der1Points.FindAll(x => x.XValue >= x0 && x.XValue <= x1);
                else
                    points = Der2Points.FindAll(x => x.XValue >= x0 && x.XValue <= x1);
                if (points.Count > 0)
                {
                    var prevpt = new DPoint();
                    var prevSign = 0;
                    bool firstvalue = true;
                    foreach (var pt in points)
                    {
                        if (firstvalue)
                        {
                            firstvalue = false;
                            prevpt = pt;
                            prevSign = Math.Sign(pt.YValue);
                        }
                        else
                        {
                            var currentSign = Math.Sign(pt.YValue);
                            if (prevSign < 0 && currentSign >= 0)
                            {
                                // changed from negative to positive
                                //pts[i - 1].ValueY e pts[i] hanno Yval con diverso segno (stanno dotp lo 0)
                                // interpolazione lineare
                                var zsweep = -prevpt.YValue / (pt.YValue - prevpt.YValue) *
                                             (pt.XValue - prevpt.XValue) + prevpt.XValue;
                                xmin.Add(zsweep);
                                AccurateX.Add(zsweep);
                            }
                            else if (prevSign >= 0 && currentSign < 0)
                            {
                                var zsweep = -prevpt.YValue / (pt.YValue - prevpt.YValue) *
                                             (pt.XValue - prevpt.XValue) + prevpt.XValue;
                                xmax.Add(zsweep);
                                AccurateX.Add(zsweep);
                            }

                            prevpt = pt;
                            prevSign = Math.Sign(pt.YValue);
                        }
                    }

                    if (derivata == "der1")
                        PlotMaxMin(xmax, xmin, Derivata1Chart, derivata);
                    else
                        PlotMaxMin(xmax, xmin, Derivata2Chart, derivata);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Clears earlier markers and adds a minimum dot series and a maximum dot series at y 0 on
        /// the given chart. Each kept x also gets dashed lines on all three charts and a filled dot
        /// on the signal curve. For "der2", a dot is also added on the first-derivative curve.
        /// </summary>
        private void PlotMaxMin(List<double> max, List<double> min, RadCartesianChart chart, string der)
        {
            ClearSegments();
            //clear all min and max point
            if (chart.Series.Count > 1)
            {
                var serie = Derivata1Chart.Series[0];
                chart.Series.RemoveAll();
                chart.Series.Add(serie);
            }

            var minSerie = new ScatterPointSeries();
            minSerie.Name = "MinSerie";
            var maxSerie = new ScatterPointSeries();
            maxSerie.Name = "MaxSerie";
            double prevx = 0.0;

            List<double> xvals = null;
            List<double> yvals = null;
            List<double> der1Xvals = null;
            List<double> der1Yvals = null;
            // Colors start as the first-derivative set and switch to the second-derivative set
            // when der is "der2".
            SolidColorBrush coloreBordoPallinoMinTemp = Constants.ColoreBordoPallinoMinDerivata1;
            SolidColorBrush coloreSfondoPallinoMinTemp = Constants.ColoreSfondoPallinoMinDerivata1;
            SolidColorBrush coloreBordoPallinoMaxTemp = Constants.ColoreBordoPallinoMaxDerivata1;
            SolidColorBrush coloreSfondoPallinoMaxTemp = Constants.ColoreSfondoPallinoMaxDerivata1;

            GetDataPoint(SismogrammaChart, out xvals, out yvals);
            bool firstmin = true;
            bool firstmax = true;

            if (der == "der2")
            {
                // For "der2", the first-derivative samples are read as well, so the extremes of
                // the first derivative can be dotted on its own curve.
                GetDataPoint(Derivata1Chart, out der1Xvals, out der1Yvals);
                coloreBordoPallinoMinTemp = Constants.ColoreBordoPallinoMinDerivata2;
                coloreSfondoPallinoMinTemp = Constants.ColoreSfondoPallinoMinDerivata2;
                coloreBordoPallinoMaxTemp = Constants.ColoreBordoPallinoMaxDerivata2;
                coloreSfondoPallinoMaxTemp = Constants.ColoreSfondoPallinoMaxDerivata2;
            }

            // The first mark needs x above 0. After that, a mark is drawn only if it lies more
            // than 0.5 past the previous entry, drawn or not. For minima at 0.2, 0.5 and 1.2: 0.2
            // is drawn, 0.5 is skipped at 0.3 past, and 1.2 is drawn at 0.7 past.
            double toleranceMin = 0.0;
            double toleranceMax = 0.0;
            foreach (var x in min)
            {
                if (x - prevx > toleranceMin)
                {
                    if (firstmin)
                    {
                        firstmin = false;
                        toleranceMin = 0.5;
                    }

                    minSerie.DataPoints.Add(new ScatterDataPoint
                    {
                        XValue = x,
                        YValue = 0
                    });
                    AddSegment(SismogrammaChart, x, coloreBordoPallinoMinTemp);
                    AddSegment(Derivata1Chart, x, coloreBordoPallinoMinTemp);
                    AddSegment(Derivata2Chart, x, coloreBordoPallinoMinTemp);
                    AddMaxMin(x, xvals, yvals, coloreBordoPallinoMinTemp, "der1");
                    if (der == "der2" && der1Xvals != null && der1Yvals != null)
                        AddMaxMin(x, der1Xvals, der1Yvals, coloreBordoPallinoMinTemp, "der2");
                }

                prevx = x;
            }

            // Maxima go through the same spacing rule, with their own tolerance, restarting from
            // 0.
            prevx = 0.0;
            foreach (var y in max)
            {
                if (y - prevx > toleranceMax)
                {
                    if (firstmax)
                    {
                        firstmax = false;
                        toleranceMax = 0.5;
                    }

                    maxSerie.DataPoints.Add(new ScatterDataPoint
                    {
                        XValue = y,
                        YValue = 0
                    });
                    AddSegment(SismogrammaChart, y, coloreBordoPallinoMaxTemp);
                    AddSegment(Derivata1Chart, y, coloreBordoPallinoMaxTemp);
                    AddSegment(Derivata2Chart, y, coloreBordoPallinoMaxTemp);
                    AddMaxMin(y, xvals, yvals, coloreBordoPallinoMaxTemp, "der1");
                    if (der == "der2" && der1Xvals != null && der1Yvals != null)
                        AddMaxMin(y, der1Xvals, der1Yvals, coloreBordoPallinoMaxTemp, "der2");
                }

                prevx = y;
            }

            minSerie.DefaultVisualStyle = StilePallino(1, 20, 20, coloreSfondoPallinoMinTemp,
                coloreBordoPallinoMinTemp);
            maxSerie.DefaultVisualStyle = StilePallino(1, 20, 20, coloreSfondoPallinoMaxTemp,
                coloreBordoPallinoMaxTemp);
            chart.Series.Add(minSerie);
            chart.Series.Add(maxSerie);
        }

        /// <summary>
        /// Copies the x and y values of Series[0], which must be the ScatterLineSeries curve that
        /// PlotSismogramma adds and that ClearSegments keeps.
        /// </summary>
        private void GetDataPoint(RadCartesianChart sismogrammaChart, out List<double> xval, out List<double> yval)
        {
            DataPointCollection<ScatterDataPoint> points =
                ((ScatterLineSeries) sismogrammaChart.Series[0]).DataPoints;
            xval = new List<double>();
            yval = new List<double>();
            foreach (ScatterDataPoint p in points)
            {
                xval.Add(p.XValue);
                yval.Add((double) p.YValue);
            }
        }

        /// <summary>
        /// Finds the sample x nearest Xval, then looks up its index by exact equality, taking the
        /// first equal entry, and reads that sample's y. The dot is drawn at Xval with that y, so
        /// it sits on the nearest sample's height, not on an interpolated one. Aggregate throws on
        /// an empty Xs.
        /// </summary>
        private void AddMaxMin(double Xval, List<double> Xs, List<double> Ys, SolidColorBrush colore, string der)
        {
            var closest = Xs.Aggregate((x, y) => Math.Abs(x - Xval) < Math.Abs(y - Xval) ? x : y);
            var index = Xs.FindIndex(x => x.Equals(closest));
            var value = Ys[index];


            ScatterPointSeries tempSerie = new ScatterPointSeries();
            tempSerie.DataPoints.Add(new ScatterDataPoint
            {
                XValue = Xval,
                YValue = value
            });
            var pointStyle = new Style(typeof(Path));
            pointStyle.Setters.Add(new Setter
            {
                Property = Shape.FillProperty,
                Value = colore
            });
            pointStyle.Setters.Add(new Setter
            {
                Property = Shape.StrokeProperty,
                Value = colore
            });
            tempSerie.DefaultVisualStyle = pointStyle;
            // "der1" puts the dot on the signal chart. Any other value puts it on the
            // first-derivative chart.
            if (der == "der1")
                SismogrammaChart.Series.Add(tempSerie);
            else
                Derivata1Chart.Series.Add(tempSerie);
        }

        private void Derivata1Chart_FocusableChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }
    }
}
