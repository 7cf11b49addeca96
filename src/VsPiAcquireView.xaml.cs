/*
 * Code-behind for a WPF view that shows upper and lower sensor acquisitions in Telerik grids and
 * charts, driven by the VpPiAcquireViewModel found in its DataContext. Right-clicks on either grid
 * decide which context menu items show, and a menu click toggles the seism status in the view
 * model. Tab changes either refresh the selected row for one sensor or reset the view model's
 * firstUpper/firstLower flags and replot. When a chart's series provider creates series, PlotSerie
 * rebuilds that chart once per flag reset, keeping only seisms marked as selected in the
 * pseudo-interval data. The delay slider and step text box push values back into the view model.
 */
using Sdmt.BusinessObjects;
using Sdmt.Classes;
using Sdmt.Model;
using Sdmt.Properties;
using Sdmt.ViewModel;
using Telerik.Charting;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ChartView;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Sdmt
{
    public partial class VsPiAcquireView : UserControl
    {
        /// <summary>
        /// Resolves to null whenever the DataContext is not a VpPiAcquireViewModel; the constructor
        /// and slider handler check for that, while the other handlers dereference it directly and
        /// so assume the DataContext is already set.
        /// </summary>
        VpPiAcquireViewModel ViewModel => DataContext as VpPiAcquireViewModel;
        private bool firstUpDown = true;
        private bool firstLeftRight = true;

        public VsPiAcquireView()
        {
            // The wait cursor set here stays until the Loaded handler clears it.
            Mouse.OverrideCursor = Cursors.Wait;
            InitializeComponent();
            // The value is discarded; the read only touches the named chart element.
            var _1 = UpSensGraph;
            OnChange();
            if (ViewModel != null)
            {
                // The result is discarded, so only the getter's side effects matter here.
                var _ = ViewModel.VpAcquire;
                // A slider value of 0 is sent as a delay of 1; any other value is truncated to
                // int.
                ViewModel.Delay = (int)(this.slTimeShift.Value == 0 ? 1 : slTimeShift.Value);
            }

            this.Loaded += VsPiAcquireView_Loaded;
        }

        private void VsPiAcquireView_Loaded(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = null;
        }


        /// <summary>
        /// Sets the view model's ShowDiscardButton string each time the grid context menu opens.
        /// </summary>
        private void GridContextMenu_Opening(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            RadContextMenu contextMenu = sender as RadContextMenu;
            RadGridView gridView = contextMenu.GetClickedElement<RadGridView>();


            ViewModel.ShowDiscardButton = "visibility";
        }

        private void GridLowerContextMenu_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            SelectDiscarded("l", e);
        }

        private void GridContextMenu_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            SelectDiscarded("u", e);
        }

        /// <summary>
        /// Shared by both grids: "u" configures the upper menu items, any other value configures
        /// the lower ones. Only a right-click on a cell's TextBlock gets a visible menu item;
        /// clicking anywhere else hides both items for that grid.
        /// </summary>
        private void SelectDiscarded(string sensorType, MouseButtonEventArgs e)
        {
            try
            {
                FrameworkElement source = e.OriginalSource as FrameworkElement;
                if (source is TextBlock)
                {
                    // The TextBlock's DataContext is taken as the grid row; any other type throws
                    // and ends in the catch below.
                    var row = (PIZSeismSelected)source.DataContext;
                    ViewModel.RowSelected = row;
                    var selectedVar = Testi.Selected;
                    // A row already in the selected status offers only the discard item, and any
                    // other status offers only the select item.
                    if (row.status == selectedVar)
                    {
                        if (sensorType == "u")
                        {
                            this.ItemSelect.Visibility = Visibility.Hidden;
                            this.ItemDiscarded.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            this.ItemLowerSelect.Visibility = Visibility.Hidden;
                            this.ItemLowerDiscarded.Visibility = Visibility.Visible;
                        }
                    }
                    else
                    {
                        if (sensorType == "u")
                        {
                            this.ItemSelect.Visibility = Visibility.Visible;
                            this.ItemDiscarded.Visibility = Visibility.Hidden;
                        }
                        else
                        {
                            this.ItemLowerSelect.Visibility = Visibility.Visible;
                            this.ItemLowerDiscarded.Visibility = Visibility.Hidden;
                        }
                    }

                    // Select is enabled only when the row is selectable and its trigger text
                    // contains "External"; a null Trigger throws and is logged.
                    if (!row.selectable || !row.Trigger.Contains("External"))
                    {
                        if (sensorType == "u")
                        {
                            this.ItemSelect.IsEnabled = false;
                        }
                        else
                        {
                            this.ItemLowerSelect.IsEnabled = false;
                        }
                    }
                    else
                    {
                        if (sensorType == "u")
                        {
                            this.ItemSelect.IsEnabled = true;
                        }
                        else
                        {
                            this.ItemLowerSelect.IsEnabled = true;
                        }
                    }
                }
                else
                {
                    if (sensorType == "u")
                    {
                        this.ItemSelect.Visibility = Visibility.Hidden;
                        this.ItemDiscarded.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        this.ItemLowerSelect.Visibility = Visibility.Hidden;
                        this.ItemLowerDiscarded.Visibility = Visibility.Hidden;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while preparing the menu is written to the log rather than raised to
                // the UI.
                Log.WriteLog("**", "VpAcquireView.xaml.cs", "Errore click destro su tabella - " + ex.ToString());
            }
        }

        private void GridContextMenu_ItemClick(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            RadMenuItem item = (RadMenuItem)e.Source;
            // The clicked item is not inspected; the toggle acts on the row stored in RowSelected
            // by the earlier right-click.
            ViewModel.ToggleStatusSeism();
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged is a routed event, so selection changes bubbling up from nested
            // selectors such as the grids are ignored here and only the tab control's own changes
            // go on.
            if (e.Source is TabControl)
            {
                TabControl tabControl = sender as TabControl;
                if (tabControl != null)
                {
                    TabItem ti = tabControl.SelectedItem as TabItem;
                    if (ti != null)
                    {
                        // Tabs are told apart by their XAML Name: "upper" and "lower" refresh that
                        // sensor's selected row, and every other tab triggers a full replot.
                        ViewModel.TabSelected = ti.Name;
                        if (ti.Name == "upper")
                        {
                            ViewModel.SelectRowChanged("u");
                        }
                        else if (ti.Name == "lower")
                        {
                            ViewModel.SelectRowChanged("l");
                        }
                        else
                        {
                            // Setting both flags back to true lets PlotSerie redraw each chart one
                            // more time when its series are recreated.
                            ViewModel.firstUpper = true;
                            ViewModel.firstLower = true;
                            ViewModel.PlotZref("u");
                            ViewModel.PlotZref("l");

                            if (ViewModel.LastPlotItems != null)
                            {
                                // A new collection is built from LastPlotItems, so later changes
                                // to PlotItems do not alter the saved list.
                                ViewModel.PlotItems = new ObservableCollection<ObservableCollection<SensorSample>>(ViewModel.LastPlotItems);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The upper grid highlights in blue on Grafo and the lower grid in red on Grafo2. Nothing
        /// changes unless the selected row has status "Selected".
        /// </summary>
        private void RadGridView_SelectionChanged(object sender, SelectionChangeEventArgs e)
        {
            RadGridView temp = sender as RadGridView;
            RadCartesianChart graph;
            PIZSeismSelected row;
            var colorSelected = System.Windows.Media.Brushes.Blue;
            if (temp.Name == "UpperGrid")
            {
                row = (PIZSeismSelected)ViewModel.ZSensorUpGroupSel;
                graph = this.Grafo;
            }
            else
            {
                row = (PIZSeismSelected)ViewModel.ZSensorLowGroupSel;
                graph = this.Grafo2;
                colorSelected = System.Windows.Media.Brushes.Red;
            }

            if (row.status == "Selected")
            {
                var totalSeriesInGraph = graph.Series.Count;
                for (var numSeries = 0; numSeries < totalSeriesInGraph; numSeries++)
                {
                    // Each chart series is matched to its Serie through the DataContext, and the
                    // match uses the row's SeismNumber.
                    var serie = (Serie)((FrameworkElement)graph.Series[numSeries]).DataContext;
                    if (serie.Id == row.SeismNumber)
                    {
                        // The matching series gets stroke thickness 1.0 and ZIndex 5000, while
                        // every other series gets 0.3 and ZIndex 4000, so the selected trace is
                        // drawn thicker and on top.
                        Style style = new Style(typeof(ScatterSplineSeries));
                        style.Setters.Add(new Setter { Property = ScatterSplineSeries.StrokeProperty, Value = colorSelected });
                        style.Setters.Add(new Setter { Property = ScatterSplineSeries.StrokeThicknessProperty, Value = 1.0 });
                        ((FrameworkElement)graph.Series[numSeries]).Style = style;
                        ((ChartElementPresenter)graph.Series[numSeries]).ZIndex = 5000;
                    }
                    else
                    {
                        Style style = new Style(typeof(ScatterSplineSeries));
                        style.Setters.Add(new Setter { Property = ScatterSplineSeries.StrokeProperty, Value = colorSelected });
                        style.Setters.Add(new Setter { Property = ScatterSplineSeries.StrokeThicknessProperty, Value = 0.3 });
                        ((FrameworkElement)graph.Series[numSeries]).Style = style;
                        ((ChartElementPresenter)graph.Series[numSeries]).ZIndex = 4000;
                    }
                }

            }
        }

        private void OnChange()
        {
            // Registers this view with the default messenger; each MarginClass message sent
            // afterwards is passed to AggiornaAsseX.
            Messenger.Default.Register<MarginClass>(this, action =>
            {
                AggiornaAsseX(action);
            });
        }

        private void AggiornaAsseX(MarginClass item)
        {
        }

        private void LowerProviderCreated(object sender, ChartSeriesCreatedEventArgs e)
        {
            PlotSerie(2);
        }

        private void UpperProviderCreated(object sender, ChartSeriesCreatedEventArgs e)
        {
            PlotSerie(1);
        }
        /// <summary>
        /// sensore 1 draws the upper chart and 2 the lower chart. The chart's series provider
        /// source supplies the series, and the first series' Id picks the acquisition record used
        /// for the trigger delay.
        /// </summary>
        private void PlotSerie(int sensore)
        {
            var temp = sensore == 1 ? this.UpSensGraph.SeriesProvider : this.LowSensGraph.SeriesProvider;
            if (temp.Source == null || ((ObservableCollection<Serie>)temp.Source).Count == 0)
                return;

            var idZref = ((ObservableCollection<Serie>)temp.Source)[0].Id;
            // Draws only once per flag: the first call sets the flag to false, and later calls
            // return at once until the flag is set back to true, as the tab handler does.
            if (sensore == 1 && ViewModel.firstUpper == true)
                ViewModel.firstUpper = false;
            else if (sensore == 1 && ViewModel.firstUpper == false)
                return;
            else if (sensore == 2 && ViewModel.firstLower == true)
                ViewModel.firstLower = false;
            else if (sensore == 2 && ViewModel.firstLower == false)
                return;

            var itemsSource = (ObservableCollection<Serie>)temp.Source;

            // On a reset the loop below gets an empty collection, so only the time axis and the
            // kept acquire series remain. The flag is cleared only on the lower pass, so an upper
            // pass that runs before it also sees the reset.
            if (ViewModel.ResetChart)
            {
                itemsSource = new ObservableCollection<Serie>();
                if (sensore == 2)
                {
                    ViewModel.ResetChart = false;
                }
            }
            if (sensore == 1)
            {
                // Walks backwards and, on finding the series named for the acquisition, clears the
                // chart and adds that series back, so it is the only series left from earlier
                // plots.
                for (int i = this.UpSensGraph.Series.Count - 1; i >= 0; i--)
                {
                    if (((FrameworkElement)UpSensGraph.Series[i]).Name == "AquireSensorUp")
                    {
                        var seriesAquire = UpSensGraph.Series[i];
                        this.UpSensGraph.Series.Clear();
                        this.UpSensGraph.Series.Add(seriesAquire);
                    }
                }
            }
            else
            {
                for (int i = this.LowSensGraph.Series.Count - 1; i >= 0; i--)
                {
                    if (((FrameworkElement)LowSensGraph.Series[i]).Name == "AquireSensorLow")
                    {
                        var seriesAquire = LowSensGraph.Series[i];
                        this.LowSensGraph.Series.Clear();
                        this.LowSensGraph.Series.Add(seriesAquire);
                    }
                }
            }

            int zindex = 0;
            List<PseudoIntervalProcessing> listPiVs = null;

            // Index 0 of the returned list holds the upper sensor's data and index 1 the lower
            // sensor's, as used in the loop below.
            listPiVs = PseudoInterval.GetPI(ViewModel.MainViewModel, null, ViewModel.WaveType);

            if (sensore == 1)
            {
                // Gives the chart's legend a fresh empty item collection before the series are
                // rebuilt.
                this.UpperLegend.Items = new LegendItemCollection();
            }
            else
            {
                this.LowerLegend.Items = new LegendItemCollection();
            }

            List<double> yvaluesMax = new List<double>();
            List<double> yvaluesMin = new List<double>();
            List<double> yvalues = new List<double>();

            // If the record is found and its TriggerType is 1, its external trigger delay shifts
            // every point and widens the time window; otherwise the shift is 0.
            var seism = BusinessObjects.ReportDataSource.LoadVxAcquire(ViewModel.WaveType).FirstOrDefault(x => x.ID == idZref);
            int eTrigger = 0;
            int t0 = 50;
            int BaseBit = 1700;
            if (seism != null)
            {
                if (seism.TriggerType == 1)
                {
                    eTrigger = seism.ExternalTrigger.Delay;
                }
            }

            // Integer arithmetic: 50 * 1700 / 1000 = 85, so the axis ends at 85 with no trigger,
            // or at 105 with an external delay of 20. Both charts' axes get the same maximum.
            var timewindow = (t0 * BaseBit / 1000) + eTrigger;
            this.horizontalAxisAcquire.Maximum = timewindow;
            this.horizontalAxisAcquireLower.Maximum = timewindow;

            // zindex rises by one for every source series, even ones not drawn, so a drawn series
            // keeps its position in the source as its ZIndex.
            foreach (var serie in itemsSource)
            {
                ScatterSplineSeries newSeries = new ScatterSplineSeries();
                var itemsCount = serie.Items.Count;
                bool isSelectedForAverage = false;

                for (int i = 0; i < itemsCount; i++)
                {
                    var point = new ScatterDataPoint();
                    // Each sample's time is shifted by the external trigger delay so the trace
                    // lines up with the widened axis.
                    point.XValue = serie.Items[i].Time + eTrigger;
                    point.YValue = serie.Items[i].S.Value;

                    newSeries.DataPoints.Add(point);
                    // yvalues is never cleared between series, so each entry added to yvaluesMax
                    // and yvaluesMin covers every series processed so far, not just the current
                    // one.
                    yvalues.Add((double)serie.Items[i].S.Value);
                }

                yvaluesMax.Add(yvalues.Max());
                yvaluesMin.Add(yvalues.Min());

                if (listPiVs != null)
                {
                    bool find = false;
                    List<Zdata> zdatalist = new List<Zdata>();
                    if (sensore == 1 && listPiVs.Count > 0)
                    {
                        zdatalist = listPiVs[0].ListZData;
                    }
                    else if (sensore == 2 && listPiVs.Count > 0)
                    {
                        zdatalist = listPiVs[1].ListZData;
                    }

                    // Searches every Zdata group for a seism file whose IdFile equals the series
                    // Id; the first match decides isSelectedForAverage and both loops stop.
                    foreach (Zdata count in zdatalist)
                    {
                        foreach (SeismFile sfCount in count.SeismList)
                        {
                            if (serie.Id == sfCount.IdFile)
                            {
                                find = true;
                                isSelectedForAverage = sfCount.Select;
                                break;
                            }
                        }
                        if (find)
                        {
                            break;
                        }
                    }


                    // Series selected for averaging are drawn semi-transparent at opacity 0.3,
                    // blue on the upper chart and red on the lower.
                    if (isSelectedForAverage)
                    {
                        Style style = new Style(typeof(ScatterSplineSeries));
                        if (sensore == 1)
                        {
                            style.Setters.Add(new Setter { Property = ScatterSplineSeries.StrokeProperty, Value = System.Windows.Media.Brushes.Blue });
                            style.Setters.Add(new Setter { Property = ScatterSplineSeries.OpacityProperty, Value = 0.3 });
                        }
                        else
                        {
                            style.Setters.Add(new Setter { Property = ScatterSplineSeries.StrokeProperty, Value = System.Windows.Media.Brushes.Red });
                            style.Setters.Add(new Setter { Property = ScatterSplineSeries.OpacityProperty, Value = 0.3 });
                        }

                        style.Setters.Add(new Setter { Property = ScatterSplineSeries.StrokeThicknessProperty, Value = 1.0 });
                        newSeries.Style = style;
                        newSeries.ZIndex = zindex;
                    }

                    // Only series selected for averaging are added to the chart; all others are
                    // dropped from the display.
                    if (isSelectedForAverage)
                    {
                        if (sensore == 1)
                        {
                            this.UpSensGraph.Series.Add(newSeries);
                        }
                        else
                        {
                            this.LowSensGraph.Series.Add(newSeries);
                        }
                    }
                }

                zindex++;
            }
        }

        private void VpPiAcquireView_Loaded(object sender, RoutedEventArgs e)
        {
            // Hooks the closing event of the window that hosts this view once the view is loaded.
            Window.GetWindow(this).Closing += window_Closing;
        }

        void window_Closing(object sender, CancelEventArgs e)
        {
        }

        /// <summary>
        /// Matches any character other than a digit, dot or minus.
        /// </summary>
        private static readonly Regex _regex = new Regex("[^0-9.-]+"); //regex that matches disallowed text
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled blocks the typed text when it contains any character the regex
            // rejects. Only single characters are checked, so text such as "1-.2" can still be
            // typed and is rejected later by the parse on Enter.
            e.Handled = !IsTextAllowed(e.Text);
        }

        private static bool IsTextAllowed(string text)
        {
            return !_regex.IsMatch(text);
        }

        /// <summary>
        /// Acts only on Enter: the key is marked handled, text that does not parse as a double is
        /// ignored, and a valid number is passed to the view model's Step.
        /// </summary>
        private void TextBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
            {
                return;
            }
            TextBox tempTextBox = (TextBox)sender;
            e.Handled = true;
            double value;
            if (!double.TryParse(tempTextBox.Text, out value))
            {
                return;
            }
            ViewModel.Step(value);
        }

        /// <summary>
        /// Mirrors the slider into the delay text box and the view model. A value of 0 is shown as
        /// "1" in the box, though Delay still receives the truncated value.
        /// </summary>
        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            var temp = slTimeShift.Value;
            this.tbDelay.Text = temp.ToString();
            if (ViewModel != null)
            {
                ViewModel.Delay = (int)temp;
            }
            if (temp == 0)
            {
                this.tbDelay.Text = "1";
            }
            // Values above 500 are pulled back to 500. Writing Value here raises this handler
            // again with the clamped value.
            if (temp > 500)
            {
                slTimeShift.Value = 500;
                this.tbDelay.Text = "500";
            }

            // The slider switches between a fine range (1 to 150, step 1) and a coarse range (140
            // to 500, step 10). The two ranges overlap from 140 to 150, so moving to 150 switches
            // to coarse while staying in range, and moving down to 145 switches back to fine. WPF
            // may coerce Value into the new range and raise this handler again.
            if (temp > 149)
            {
                slTimeShift.Maximum = 500;
                slTimeShift.Minimum = 140;
                slTimeShift.TickFrequency = 10;
            }
            else
            {
                slTimeShift.Maximum = 150;
                slTimeShift.Minimum = 1;
                slTimeShift.TickFrequency = 1;
            }
        }

        private void slTimeShift_KeyUp(object sender, KeyEventArgs e)
        {
        }
    }
}
