/*
 * A read-only reference window that lists the report placeholder tokens in two grids, one for site
 * fields and one for test fields. Each grid is bound to a fixed list of Marker items built in the
 * constructor. Both grids share one key handler, which copies the text of a selected row's second
 * cell to the clipboard. When the window loads, focus moves to the Close button.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Sdmt.View
{
    /// <summary>
    /// Interaction logic for ReportMarkers.xaml
    /// </summary>
    public partial class ReportMarkers : Window
    {
        public ReportMarkers()
        {
            InitializeComponent();

            // Site-level tokens, each wrapped in double angle brackets.
            List<Marker> listaMarcatoriSito = new List<Marker>
            {
                new Marker
                {
                    Description = "Title Report",
                    MarkerName = "<<TitleReport>>"
                },
                new Marker
                {
                    Description = "Project Name",
                    MarkerName = "<<ProjectName>>"
                },
                new Marker
                {
                    Description = "Firm",
                    MarkerName = "<<Firm>>"
                },
                new Marker
                {
                    Description = "Customer",
                    MarkerName = "<<Customer>>"
                },
                new Marker
                {
                    Description = "Job",
                    MarkerName = "<<Job>>"
                },
                new Marker
                {
                    Description = "Location",
                    MarkerName = "<<Location>>"
                },
                new Marker
                {
                    Description = "SDMT Pro Version",
                    MarkerName = "<<SwVersion>>"
                }
            };

            GridSite.ItemsSource = listaMarcatoriSito;
            // The same handler is attached to GridTest below. It reads the grid from the sender,
            // so it works for either grid.
            GridSite.PreviewKeyDown += GridSite_PreviewKeyDown;
            
            // Test-level tokens, shown in the second grid.
            List<Marker> listaMarcatoriTest = new List<Marker>
            {
                new Marker
                {
                    Description = "Wave Type (Swave or Pwave)",
                    MarkerName = "<<WaveTypeName>>"
                },
                new Marker
                {
                    Description = "Operator",
                    MarkerName = "<<Operator>>"
                },
                new Marker
                {
                    Description = "Remarks",
                    MarkerName = "<<Remarks>>"
                },
                new Marker
                {
                    Description = "Zabs",
                    MarkerName = "<<Zabs>>"
                },
                new Marker
                {
                    Description = "Zwater",
                    MarkerName = "<<Zw>>"
                },
                new Marker
                {
                    Description = "Test Date",
                    MarkerName = "<<TestDate>>"
                },
                new Marker
                {
                    Description = "Gamma (Automatic or Custom)",
                    MarkerName = "<<Gamma>>"
                },
                new Marker
                {
                    Description = "U (Hydrostatic or Custom)",
                    MarkerName = "<<UType>>"
                }
            };

            GridTest.ItemsSource = listaMarcatoriTest;
            GridTest.PreviewKeyDown += GridSite_PreviewKeyDown;

            // Focus is set in Loaded because controls cannot take keyboard focus before the window
            // is shown.
            Loaded += ReportMarkers_Loaded;
        }

        private void ReportMarkers_Loaded(object sender, RoutedEventArgs e)
        {
            ButtonClose.Focus();
        }

        /// <summary>
        /// Runs on any key press while a grid has focus. It does nothing unless at least two cells
        /// are selected.
        /// </summary>
        private void GridSite_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // If the sender is not a DataGrid, the handler falls back to GridSite.
            var grid = sender as DataGrid ?? GridSite;
            // Fewer than two selected cells, including no selection, means there is no second cell
            // to copy.
            if (grid.SelectedCells.Count < 2)
                return;
            // With one full row selected across two columns, index 1 is that row's second column.
            // The as-cast yields null if the cell content is not a TextBlock, or if GetCellContent
            // returns null.
            var v = grid.SelectedCells[1].Column.GetCellContent(grid.SelectedCells[1].Item) as TextBlock;
            if (v?.Text != null)
                Clipboard.SetText(v.Text);
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
