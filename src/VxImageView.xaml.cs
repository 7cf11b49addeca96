/*
 * Builds an off-screen WPF window whose grid holds seismogram charts, so the result can be saved
 * as a PNG image. The sized constructor picks one of two layouts: a single-sensor waterfall with a
 * label column and a chart column, filled by AddSismogrammaPi and AddScale, or a three-column
 * table of labels, recorded and rephased signals, filled by AddSismogramma. Row 0 always holds
 * headers, so callers pass zero-based test rows and each Add method writes to row + 1. ExportImage
 * renders MainPanel to PNG. Once content is rendered, the window sends a CloseWindowMessage that
 * makes every registered instance, itself included, close.
 */
using GalaSoft.MvvmLight.Messaging;
using Sdmt.BusinessObjects;
using Sdmt.Model;
using Sdmt.Properties;
using Sdmt.View;
using Sdmt.ViewModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Telerik.Charting;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ChartView;
using Telerik.Windows.Media.Imaging;
using Label = System.Windows.Controls.Label;

namespace Sdmt
{
  /// <summary>
  /// Interaction logic for VxImageView.xaml
  /// </summary>
  public partial class VxImageView : Window
  {
    private ReportViewModel ReportViewModel;

    public int PageCount { get => ReportPages.Count; }

    private int tabRow;
    private int titleRow = 1;
    private int chartRow = 2;
    private int titleOffset = 30;
    Grid VxImageGrid;

    List<ReportPage> ReportPages = new List<ReportPage>();

    /// <summary>
    /// VxImageGrid stays null with this constructor and PlotAreaStyle is not set here, so the Add
    /// methods and SismoChart need the sized constructor.
    /// </summary>
    public VxImageView()
    {
      InitializeComponent();

      Messenger.Default.Register<CloseWindowMessage>(this, (action) => CloseWindow(action));

    }

    public VxImageView(double width, double height, int maxTests, string intervallType = "", int sensor = -1, string waveType = "")
    {
      InitializeComponent();
      // Must run before any SismoChart call, because that method reads the static PlotAreaStyle
      // this sets.
      InitGraphics();

      Width = width;
      Height = height;

      VxImageGrid = new Grid
      {
        HorizontalAlignment = HorizontalAlignment.Stretch,
        VerticalAlignment = VerticalAlignment.Stretch
      };


      // The waterfall layout is chosen only when all three of "pi", a real sensor index and a wave
      // type are given. If neither this nor the next condition holds, the grid is never put into
      // MainPanel and no close handler is registered.
      if (intervallType == "pi" && sensor != -1 && !string.IsNullOrEmpty(waveType))
      {
        // A fixed 100-pixel label column, with the chart column taking all remaining width.
        VxImageGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });
        VxImageGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });

        VxImageGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
        // One star row per test after the auto-sized header row, so test i lands in grid row i +
        // 1. For example, maxTests = 3 gives four rows in all.
        for (int i = 0; i < maxTests; i++)
        {
          VxImageGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        }

        VxImageGrid.Name = "VsImageGrid";
        VxImageGrid.ShowGridLines = false;

        TextBlock textero = new TextBlock
        {
          Text = sensor == 0 ? Testi.UpperSensorWaterfall : Testi.LowerSensorWaterfall,
          FontSize = 12,
          FontWeight = FontWeights.Bold,
          Margin = new Thickness { Bottom = 5},
          HorizontalAlignment = HorizontalAlignment.Center
        };
        textero.FontFamily = new FontFamily("Segoe UI");
        Grid.SetRow(textero, 0);
        Grid.SetColumn(textero, 0);
        // The title spans both columns, because the waterfall has no separate header per column.
        Grid.SetColumnSpan(textero, 2);
        VxImageGrid.Children.Add(textero);

        Border border = new Border
        {
          BorderBrush = Brushes.Black,
          BorderThickness = new Thickness(1)
        };

        // The border wraps the whole grid, and only the border is placed in MainPanel, which is
        // what ExportImage renders.
        border.Child = VxImageGrid;

        MainPanel.Children.Add(border);

        //Register.
        Messenger.Default.Register<CloseWindowMessage>(this, (action) => CloseWindow(action));
        // Returning here keeps the three-column layout below from also being built.
        return;
      }

      // The recorded/rephased layout is used when no sensor and no wave type are given, whatever
      // intervallType is.
      if (sensor == -1 && string.IsNullOrEmpty(waveType))
      {
        // Star widths 1:4:4 give the label column one ninth of the width and each chart column
        // four ninths.
        VxImageGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        VxImageGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });
        VxImageGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });

        VxImageGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
        for (int i = 0; i < maxTests; i++)
        {
          VxImageGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        }

        VxImageGrid.Name = "VsImageGrid";
        VxImageGrid.ShowGridLines = false;

        TextBlock intestazione;
        intestazione = new TextBlock
        {
          Text = Testi.RecordedSignals,
          FontSize = 12,
          FontWeight = FontWeights.Bold,
          Margin = new Thickness { Bottom = 5 },
          HorizontalAlignment = HorizontalAlignment.Center
        };
        intestazione.FontFamily = new FontFamily("Segoe UI");
        Grid.SetRow(intestazione, 0);
        // Column 0 gets no header because it holds the per-row labels.
        Grid.SetColumn(intestazione, 1);
        VxImageGrid.Children.Add(intestazione);
        intestazione = new TextBlock
        {
          Text = Testi.RephasedSignals,
          FontSize = 12,
          FontWeight = FontWeights.Bold,
          Margin = new Thickness { Bottom = 5 },
          HorizontalAlignment = HorizontalAlignment.Center
        };
        intestazione.FontFamily = new FontFamily("Segoe UI");
        Grid.SetRow(intestazione, 0);
        Grid.SetColumn(intestazione, 2);
        VxImageGrid.Children.Add(intestazione);

        Border border = new Border
        {
          BorderBrush = Brushes.Black,
          BorderThickness = new Thickness(1)
        };

        border.Child = VxImageGrid;

        MainPanel.Children.Add(border);

        //Register.
        Messenger.Default.Register<CloseWindowMessage>(this, (action) => CloseWindow(action));
        return;
      }
    }

    private void CloseWindow(CloseWindowMessage action)
    {
      // The window closes only for a non-null message whose Value is true; any other message is
      // ignored.
      if (action != null)
        if (action.Value)
          Close();
    }

    public void Size(double width, double height)
    {
      Width = width;
      Height = height;
    }

    /// <summary>
    /// Adds a HorizontalScale strip spanning both waterfall columns in grid row row + 1. It is
    /// docked to the top of that row when position is exactly "top", and to the bottom for any
    /// other string.
    /// </summary>
    public void AddScale(int row, string position, double maxX, bool isReport = true)
    {
      DockPanel panel = new DockPanel
      {
        Margin = new Thickness { Left = 112, Bottom = 0, Right = 10, Top = 0 },
        Height = 30,
        VerticalAlignment = position == "top" ? VerticalAlignment.Top : VerticalAlignment.Bottom,
        HorizontalAlignment = HorizontalAlignment.Stretch

      };

      Grid.SetColumn(panel, 0);
      Grid.SetColumnSpan(panel, 2);
      Grid.SetRow(panel, row + 1);

      if (position == "top")
      {
        // The third constructor argument is false for a top scale and true otherwise. The width
        // 558 is passed unchanged in both cases.
        HorizontalScale hs = new HorizontalScale(558, maxX, false, isReport);
        panel.Children.Add(hs);
      }
      else
      {
        HorizontalScale hs = new HorizontalScale(558, maxX, true, isReport);
        panel.Children.Add(hs);
      }

      VxImageGrid.Children.Add(panel);
    }

    /// <summary>
    /// Places one waterfall trace in grid row row + 1: a fixed 100-pixel label cell showing Z and
    /// T*, next to the chart from SismoChartPi. It always returns true.
    /// </summary>
    public bool AddSismogrammaPi(int row, Campioni campione, String sensor, bool scala, int count, double maxX)
    {

      double labelSize = 8;
      double LMargin = 5;

      Border border = new Border
      {
        BorderThickness = count == 1 ? new Thickness { Bottom = 0.5, Left = 0.5, Right = 0.5, Top = 0.5 } : new Thickness { Bottom = 0.5, Left = 0.5, Right = 0.5, Top = 0 },
        BorderBrush = Brushes.Black,
        Margin = new Thickness { Left = 10, Bottom = 0, Right = 10, Top = 0 }
      };

      Grid.SetColumn(border, 0);
      Grid.SetColumnSpan(border, 2);
      Grid.SetRow(border, row + 1);

      VxImageGrid.Children.Add(border);


      Grid VxImageGridRow = new Grid();
      VxImageGridRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });
      VxImageGridRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });


      Label labelRecorded = new Label
      {
        Content = string.Format("Z = {0:f3} m\nT* = {1:f6} ms", campione.Zsensor, campione.Tmarker / 1000),
        FontSize = labelSize,
        Padding = new Thickness { Left = LMargin, Top = 0, Bottom = 0 }
      };

      Grid.SetColumn(labelRecorded, 0);
      Grid.SetRow(labelRecorded, 0);
      VxImageGridRow.Children.Add(labelRecorded);

      RadCartesianChart chartRecorded = SismoChartPi(campione, sensor, scala, count, maxX);

      Grid.SetColumn(chartRecorded, 1);
      Grid.SetRow(chartRecorded, 0);
      VxImageGridRow.Children.Add(chartRecorded);

      border.Child = VxImageGridRow;


      return true;
    }

    /// <summary>
    /// Fills grid row row + 1 of the three-column layout and returns false without adding anything
    /// when plotData.Vs is null. Column 0 gets a label stack with depth, Ds, Dt, an optional Vs,
    /// date and time; columns 1 and 2 get the filtered and rephased charts.
    /// </summary>
    public bool AddSismogramma(int row, double depth, DateTime? timestamp, SismogrammaTrueInterval elabTI, TIElabData plotData)
    {
      if (plotData.Vs == null)
      {
        return false;
      }
      double labelSize = 8;
      double LMargin = 5;

      StackPanel labelsStack = new StackPanel
      {
        Orientation = Orientation.Vertical,
        VerticalAlignment = VerticalAlignment.Center
      };

      labelsStack.Children.Add(new Label
      {
        Content = string.Format("Z = {0:f1} m", depth),
        FontSize = labelSize,
        Padding = new Thickness { Left = LMargin, Top = 0, Bottom = 0 }
      });

      labelsStack.Children.Add(new Label
      {
        Content = string.Format("Ds = {0:f2} m", elabTI.DeltaS),
        FontSize = labelSize,
        Padding = new Thickness { Left = LMargin, Top = 0, Bottom = 0 }
      });

      labelsStack.Children.Add(new Label
      {
        Content = string.Format("Dt = {0:f2} ms", elabTI.DeltaT),
        FontSize = labelSize,
        Padding = new Thickness { Left = LMargin, Top = 0, Bottom = 0 }
      });

      // Ds times 1000 divided by Dt in ms gives metres per second, rounded. For example, Ds = 1.00
      // and Dt = 4.00 give 250. A null or zero Dt leaves vs null, so the Vs label is left out and
      // no division by zero happens.
      double? vs = elabTI.DeltaT == null || elabTI.DeltaT == 0
        ? (double?)null
        : Math.Round(elabTI.DeltaS * 1000 / elabTI.DeltaT.Value);
      if (vs != null)
        labelsStack.Children.Add(new Label
        {
          Content = string.Format("Vs = {0:f0} m/s", elabTI.DeltaT == null || elabTI.DeltaT == 0 ? (double?)null : Math.Round(elabTI.DeltaS * 1000 / elabTI.DeltaT.Value)),
          FontSize = labelSize,
          Padding = new Thickness { Left = LMargin, Top = 0, Bottom = 0 }
        });

      // A null timestamp formats as an empty string, so the date and time labels still appear, but
      // blank.
      labelsStack.Children.Add(new Label
      {
        Content = string.Format("{0:d}", timestamp),
        FontSize = labelSize,
        Padding = new Thickness { Left = LMargin, Top = 0, Bottom = 0 }
      });

      labelsStack.Children.Add(new Label
      {
        Content = string.Format("{0:T}", timestamp),
        FontSize = labelSize,
        Padding = new Thickness { Left = LMargin, Top = 0, Bottom = 0 }
      });

      Grid.SetColumn(labelsStack, 0);
      Grid.SetRow(labelsStack, row + 1);

      VxImageGrid.Children.Add(labelsStack);

      if (plotData.Vs != null)
      {
        // Selector 0 draws the filtered items scaled to RecordedMax, and selector 1 draws the
        // rephased items scaled to RephasedMax.
        RadCartesianChart filterChart = SismoChart(plotData, 0);

        filterChart.Margin = new Thickness(0, 5, 5, 5);

        Grid.SetColumn(filterChart, 1);
        Grid.SetRow(filterChart, row + 1);

        VxImageGrid.Children.Add(filterChart);

        RadCartesianChart rephaseChart = SismoChart(plotData, 1);

        rephaseChart.Margin = new Thickness(3, 5, 5, 5);

        Grid.SetColumn(rephaseChart, 2);
        Grid.SetRow(rephaseChart, row + 1);

        VxImageGrid.Children.Add(rephaseChart);
      }

      return true;
    }
    /// <summary>
    /// Builds one waterfall chart. The vertical axis is symmetric and 10% wider than the largest
    /// absolute sample, so the trace never touches the edge. For example, a peak of 2 gives the
    /// range -2.2 to 2.2. An empty sample list makes Max throw.
    /// </summary>
    private static RadCartesianChart SismoChartPi(Campioni campioni, String sensor, bool scala, int count, double maxX)
    {
      var campione = campioni;

      double max = campione.list.Max(x => Math.Abs(x));

      RadCartesianChart chart = new RadCartesianChart
      {
        ClipToBounds = false,
        MinHeight = 40,
        HorizontalAlignment = HorizontalAlignment.Stretch,
        VerticalAlignment = VerticalAlignment.Stretch,


        Grid = new CartesianChartGrid
        {
          MajorLinesVisibility = GridLineVisibility.X
        }
      };

      Style rapid = new Style(typeof(Border));
      rapid.Setters.Add(new Setter(Border.BorderThicknessProperty, new Thickness(0)));
      rapid.Setters.Add(new Setter(Border.BorderBrushProperty, Brushes.White));
      chart.PlotAreaStyle = rapid;



      // Labels are hidden, and the grid lines fall every 20 units when maxX is below 100,
      // otherwise every 50.
      LinearAxis horizontalAxis = new LinearAxis
      {
        Minimum = 0,
        Maximum = maxX,
        Name = "horizontalAxis",
        MajorTickLength = 0,
        MajorStep = maxX < 100 ? 20 : 50,
        ShowLabels = false
      };
      chart.HorizontalAxis = horizontalAxis;

      LinearAxis verticalAxis = new LinearAxis
      {
        Minimum = -max - (max * 0.1),
        Maximum = max + (max * 0.1),
        TickOrigin = 0,
        ShowLabels = false,
        MajorTickLength = 0
      };
      chart.VerticalAxis = verticalAxis;

      // A thin black line along y = 0 across the full horizontal range.
      var gl = new CartesianCustomLineAnnotation
      {
        HorizontalFrom = horizontalAxis.Minimum,
        HorizontalTo = horizontalAxis.Maximum,
        VerticalFrom = 0,
        VerticalTo = 0,
        Stroke = Brushes.Black,
        StrokeThickness = .5
      };

      chart.Annotations.Add(gl);

      //Posizione marker T*
      var gm = new CartesianCustomLineAnnotation
      {
        HorizontalFrom = campioni.Tmarker / 1000,
        HorizontalTo = campioni.Tmarker / 1000,
        VerticalFrom = -max,
        VerticalTo = max,
        Stroke = Brushes.DarkOrange,
        StrokeThickness = 1,
        ZIndex = 1200
      };

      chart.Annotations.Add(gm);



      var lineSeries1 = new ScatterSplineSeries
      {
        Stroke = (sensor == "u" ? Brushes.Blue : Brushes.Red),
        StrokeThickness = 0.5
      };
      for (int j = 0; j < campione.list.Count; j++)
      {
        ScatterDataPoint newPoint = new ScatterDataPoint
        {
          XValue = (j * campioni.SampleTime * 0.001) + campioni.DelaySample,
          YValue = campione.list[j]
        };

        lineSeries1.DataPoints.Add(newPoint);
      }

      chart.Series.Add(lineSeries1);

      return chart;
    }

    /// <summary>
    /// Builds a recorded or rephased chart from 0 to MaxTime, symmetric about zero. Corner text
    /// shows "0 [ms]" at bottom left, MaxTime at bottom right and, when enabled, the time shift at
    /// top left.
    /// </summary>
    private static RadCartesianChart SismoChart(TIElabData elabData, int plotSelector)
    {


      List<List<SensorSample>> currentPlotItems = plotSelector == 0 ? elabData.PlotFilterItems : elabData.PlotRephaseItems;

      RadCartesianChart chart = new RadCartesianChart
      {
        ClipToBounds = false,
        MinHeight = 40,
        HorizontalAlignment = HorizontalAlignment.Stretch,
        VerticalAlignment = VerticalAlignment.Stretch
      };

      // Uses the shared static style set by InitGraphics, a half-pixel black plot-area border.
      chart.PlotAreaStyle = PlotAreaStyle;

      LinearAxis horizontalAxis = new LinearAxis
      {
        Minimum = 0,
        Maximum = elabData.MaxTime,
        MajorTickLength = 0,
        ShowLabels = false
      };
      chart.HorizontalAxis = horizontalAxis;

      LinearAxis verticalAxis = new LinearAxis
      {
        Minimum = -(plotSelector == 0 ? elabData.RecordedMax : elabData.RephasedMax),
        Maximum = plotSelector == 0 ? elabData.RecordedMax : elabData.RephasedMax,
        TickOrigin = 0,
        ShowLabels = false,
        MajorTickLength = 0
      };
      chart.VerticalAxis = verticalAxis;

      var negativeAnnotation = new CartesianCustomAnnotation
      {
        Content = "0  [ms]",
        FontSize = 7,
        HorizontalValue = 0,
        HorizontalOffset = 2,
        HorizontalAlignment = HorizontalAlignment.Right,
        VerticalValue = verticalAxis.Minimum,
        VerticalOffset = -2,
        VerticalAlignment = VerticalAlignment.Top
      };

      chart.Annotations.Add(negativeAnnotation);

      negativeAnnotation = new CartesianCustomAnnotation
      {
        Content = elabData.MaxTime.ToString("f0"),
        FontSize = 7,
        HorizontalValue = elabData.MaxTime,
        HorizontalOffset = -2,
        HorizontalAlignment = HorizontalAlignment.Left,
        VerticalValue = verticalAxis.Minimum,
        VerticalOffset = -2,
        VerticalAlignment = VerticalAlignment.Top
      };

      chart.Annotations.Add(negativeAnnotation);

      // The time-shift text depends on the global report option and on a non-null TimeShift.
      if (ReportDataSource.CurrentOptions.ReportOptions.ShowTS)
      {
        if (elabData.TimeShift != null)
        {
          negativeAnnotation = new CartesianCustomAnnotation
          {
            Content = string.Format("Tₛₕ = {0} ms", elabData.TimeShift),
            FontSize = 7,
            HorizontalValue = 0,
            HorizontalOffset = 2,
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalValue = verticalAxis.Maximum,
            VerticalOffset = 2,
            VerticalAlignment = VerticalAlignment.Bottom
          };

          chart.Annotations.Add(negativeAnnotation);
        }
      }
      var gl = new CartesianCustomLineAnnotation
      {
        HorizontalFrom = horizontalAxis.Minimum,
        HorizontalTo = horizontalAxis.Maximum,
        VerticalFrom = 0,
        VerticalTo = 0,
        Stroke = Brushes.Black,
        StrokeThickness = .5
      };

      chart.Annotations.Add(gl);

      // The number of series comes from PlotFilterItems even when the rephased lists are drawn, so
      // PlotRephaseItems must hold at least as many lists or the indexing throws.
      if (elabData != null && elabData.PlotFilterItems != null)
        for (int i = 0; i < elabData.PlotFilterItems.Count; i++)
        {
          var lineSeries1 = new ScatterSplineSeries
          {

            Stroke = i == 0 ? Brushes.Blue : Brushes.Red,
            StrokeThickness = 0.5,
            ZIndex = 2000 * (i + 1),
            XValueBinding = new GenericDataPointBinding<SensorSample, double>()
            {
              ValueSelector = plotItem => plotItem.Time
            },

            YValueBinding = new GenericDataPointBinding<SensorSample, double?>()
            {
              ValueSelector = plotItem => plotItem.S
            },


            ItemsSource = currentPlotItems[i]
          };

          chart.Series.Add(lineSeries1);
        }

      return chart;
    }

    public void ExportImage(MemoryStream ms)
    {
      // Renders MainPanel, the bordered grid, into the stream as PNG at 192 DPI in both
      // directions.
      MainPanel.ExportToImage(ms, 192, 192, new System.Windows.Media.Imaging.PngBitmapEncoder());
    }

    /// <summary>
    /// Broadcasts with Value true, so this window and any other instance registered for
    /// CloseWindowMessage close once this window's content has rendered.
    /// </summary>
    private void VxImage_ContentRendered(object sender, EventArgs e)
    {
      CloseWindowMessage myMessage = new CloseWindowMessage() { Value = true };
      GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<CloseWindowMessage>(myMessage);
    }

    /// <summary>
    /// Static, so every instance shares the style set by the latest InitGraphics call.
    /// </summary>
    private static Style PlotAreaStyle { get; set; }

    private void InitGraphics()
    {
      PlotAreaStyle = new Style(typeof(Border));
      PlotAreaStyle.Setters.Add(new Setter(Border.BorderBrushProperty, Brushes.Black));
      PlotAreaStyle.Setters.Add(new Setter(Border.BorderThicknessProperty, new Thickness(.5)));
    }
  }
}
