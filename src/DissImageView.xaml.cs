using Sdmt.BusinessObjects;
using Sdmt.Model;
using Sdmt.ViewModel;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Telerik.Windows.Controls.ChartView;
using Telerik.Windows.Media.Imaging;

namespace Sdmt
{
    /// <summary>
    /// Interaction logic for DissImage.xaml
    /// </summary>
    public partial class DissImageView : Window
    {
        // Used to bind to the options change
        private static Binding gridVisibilityBind = new Binding("DissipationOptions.DrawTimeGrid")
        { 
            Converter = new BoolToVisibilityConverter()
        };


        // Factors to draw as log scale
        private static double[] factors = { 0.001, 0.01, 0.1, 1.0, 10.0, 100.0, 1000.0 };

        // Log gridlines dash
        private static DoubleCollection dash =
            new DoubleCollection() { 4.0, 2.0 };

        public DissImageView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The report generator renders this page to an image. It calls this method to
        /// size the content before storing it to a PDF page.
        /// </summary>
    
        public void Size(double width, double height)
        {
            Width = width;
            Height = height;
        }

        /// <summary>
        /// Loads the dissipation data for this page
        /// </summary>
        public bool LoadPage(Dissipazione dissipazione, GraphTest graphTest)
        {
            // Get the view model
            DissImageViewModel dvm = (DissImageViewModel)DataContext;
            // Without a DissImageViewModel nothing is loaded and no log grid lines are added.
            if (dvm == null)
            {
                return false;
            }

            // Put the data where it belongs
            dvm.Dissipazione = dissipazione;

           
            // And Graphtest (just instance)
            dvm.GraphTest = graphTest;

            dvm.LoadDissipazione();

            // Now show everything
            InitializeComponent();

            LogMinorGrid();

            return true;
        }



        /// <summary>
        /// Adds the logarithmic grid based on the DissipationOptions
        /// </summary>
        private void LogMinorGrid()
        {
            // Each decade from 0.001 to 1000 gets lines at 2 to 9 times its factor, for example
            // 0.2, 0.3 … 0.9 for 0.1. That makes 8 lines per decade and 56 in all. The powers of
            // ten themselves are not added here.
            for(int j=0;j<factors.Length;j++)
            {
                for(int i = 2;i<=9;i++)
                {
                    var g = new CartesianGridLineAnnotation
                    {
                        Axis = DissChart.HorizontalAxis,
                        Value = i*factors[j],
                        Stroke = Brushes.LightGray,
                        DashArray = dash
                    };
            
                    // Every line shares the one static binding, so DissipationOptions.DrawTimeGrid
                    // shows or hides the whole minor grid without rebuilding the annotations.
                    g.SetBinding(VisibilityProperty, gridVisibilityBind);

                    DissChart.Annotations.Add(g);
                }
            }
         }

        /// <summary>
        /// gets the memory stream from this graph
        /// </summary>
        /// <param name="ms"></param>
        public void ExportImage(MemoryStream ms)
        {
            // The same value is used for both axes, so the exported PNG keeps the chart's aspect
            // ratio.
            Canvas.ExportToImage(ms, 192.0 /* when the page is shrunk, scale this down to 96 dpi */, 192.0, new PngBitmapEncoder());
        }
    }
}
