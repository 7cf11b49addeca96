/*
 * Renders chart content into a PNG image at a configured resolution and puts it on the clipboard.
 * Each constructor that takes elements places them inside MainGrid and sizes the layout from the
 * source element's actual size. It then runs measure, arrange and update layout so the content
 * renders without being shown. It clamps the resolution, exports into a memory stream, rewinds it
 * and copies the decoded image to the clipboard before emptying MainGrid. The default constructor
 * only creates the view model.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Sdmt.BusinessObjects;
using Sdmt.ViewModel.Chart;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Map;
using Telerik.Windows.Media.Imaging;

namespace Sdmt.View.Charts
{
    /// <summary>
    /// Logica di interazione per GenericGrid.xaml
    /// </summary>
    public partial class GenericGrid : UserControl
    {
        private GenericGridViewModel ViewModel
        {
            // Read back from DataContext, so this is null if DataContext holds any other type.
            get => DataContext as GenericGridViewModel;
            set { }
        }
        public GenericGrid()
        {
            InitializeComponent();
            this.DataContext = new GenericGridViewModel();
        }

        /// <summary>
        /// Puts the title in row 0, the chart in row 1 and the par text in row 2 of column 0,
        /// exports them, and leaves MainGrid empty afterwards.
        /// </summary>
        public GenericGrid(RadCartesianChart chart, TextBlock titolo, TextBlock par)
        {
            InitializeComponent();
            this.DataContext = new GenericGridViewModel();
            Grid.SetRow(chart, 1);
            Grid.SetColumn(chart, 0);

            Grid.SetRow(titolo, 0);
            Grid.SetColumn(titolo, 0);

            Grid.SetRow(par, 2);
            Grid.SetColumn(par, 0);

            MainGrid.Children.Add(chart);
            MainGrid.Children.Add(titolo);
            MainGrid.Children.Add(par);

            // Set size of the control.
            double width = chart.ActualWidth;
            // ActualWidth and ActualHeight are 0 if the chart has never been laid out, which would
            // give a zero-sized layout.
            double height = chart.ActualHeight;
            Size size = new Size(width, height);
            this.Measure(size);
            this.Arrange(new Rect(size));
            this.UpdateLayout();

            var resolution = ReportDataSource.CurrentOptions.GraphicOptions.ScreenResolution;
            // Clamps the resolution to the range 96 to 600, so 72 becomes 96 and 1200 becomes 600.
            if (resolution < 96)
            {
                resolution = 96;
            }
            if (resolution > 600)
            {
                resolution = 600;
            }

            using (MemoryStream stream = new MemoryStream())
            {
                MainGrid.ExportToImage(stream, resolution, resolution,new PngBitmapEncoder());
                // Rewinds the stream so FromStream reads the PNG from its start rather than from
                // the end where the export left it.
                stream.Seek(0, SeekOrigin.Begin);
                System.Windows.Forms.Clipboard.SetDataObject(new System.Drawing.Bitmap(System.Drawing.Image.FromStream(stream)));

                // Detaches the chart and text blocks so they no longer have this grid as parent.
                MainGrid.Children.RemoveAll();

            }
        }

        public GenericGrid(Grid grid)
        {
            InitializeComponent();
            this.DataContext = new GenericGridViewModel();

            // MainGrid now refers to the caller's grid, so the sizing, the export and the
            // RemoveAll below all act on that grid and clear its children.
            MainGrid = grid;
            // Set size of the control.
            double width = grid.ActualWidth;
            double height = grid.ActualHeight;
            Size size = new Size(width, height);
            this.Measure(size);
            this.Arrange(new Rect(size));
            this.UpdateLayout();

            var resolution = ReportDataSource.CurrentOptions.GraphicOptions.ScreenResolution;
            if (resolution < 96)
            {
                resolution = 96;
            }
            if (resolution > 600)
            {
                resolution = 600;
            }

            using (MemoryStream stream = new MemoryStream())
            {
                MainGrid.ExportToImage(stream, resolution, resolution, new PngBitmapEncoder());
                stream.Seek(0, SeekOrigin.Begin);
                System.Windows.Forms.Clipboard.SetDataObject(System.Drawing.Image.FromStream(stream));

                MainGrid.Children.RemoveAll();

            }
        }

        /// <summary>
        /// Moves the Border's Grid child into a temporary Border inside MainGrid, exports it, then
        /// returns it to the original Border.
        /// </summary>
        public GenericGrid(Border chartGrid)
        {
            InitializeComponent();
            this.DataContext = new GenericGridViewModel();

            var grid = chartGrid.Child as Grid;
            var border = new Border();
            // An element can have only one parent, so the grid is detached from chartGrid before
            // it becomes the new border's child.
            chartGrid.Child = null;
            border.Child = grid;
            Grid.SetRow(border, 0);
            Grid.SetColumn(border, 0);
            // Row 0 is star-sized and the other rows are auto, so the moved grid takes all the
            // remaining space.
            MainGrid.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Star);
            MainGrid.RowDefinitions[1].Height = GridLength.Auto;
            MainGrid.RowDefinitions[2].Height = GridLength.Auto;
            MainGrid.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
            MainGrid.Children.Add(border);
            // This first layout pass gives the moved grid the ActualWidth and ActualHeight that
            // the sizing below reads.
            this.UpdateLayout();
            // Set size of the control.
            double width = grid.ActualWidth;
            double height = grid.ActualHeight;
            Size size = new Size(width, height);
            this.Measure(size);
            this.Arrange(new Rect(size));
            this.UpdateLayout();

            var resolution = ReportDataSource.CurrentOptions.GraphicOptions.ScreenResolution;
            if (resolution < 96)
            {
                resolution = 96;
            }

            if (resolution > 600)
            {
                resolution = 600;
            }

            using (MemoryStream stream = new MemoryStream())
            {
                MainGrid.ExportToImage(stream, resolution, resolution, new PngBitmapEncoder());
                stream.Seek(0, SeekOrigin.Begin);
                System.Windows.Forms.Clipboard.SetDataObject(System.Drawing.Image.FromStream(stream));

                MainGrid.Children.RemoveAll();

                // ri aggiunge il border originale per evitare che dopo la rimozione dalla griglia i gruppi esplodano...
                border.Child = null;
                // The temporary border must release the grid first, because the grid cannot take
                // chartGrid as parent while it still has one.
                chartGrid.Child = grid;
            }
        }

    }
}
