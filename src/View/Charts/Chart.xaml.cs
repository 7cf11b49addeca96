/*
 * A WPF user control that hosts a Telerik chart area. The constructor builds the XAML content and
 * gives the control a fresh ChartModel as its DataContext. Unless it is a non-overlay chart with
 * no graphs view model, it also records the overlay flag, names itself and waits for Loaded. On
 * Loaded it sizes ChartGrid within mBorder through Box.SetGridSize. Any exception during
 * construction is logged rather than rethrown.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using Sdmt.Classes;
using Sdmt.ViewModel;
using Sdmt.ViewModel.Chart;

using Telerik.Charting;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ChartView;

namespace Sdmt.View.Charts
{
    /// <summary>
    /// Logica di interazione per Chart.xaml
    /// </summary>
    public partial class Chart: UserControl
    {
        private Series Chart1Series;
        private bool IsOverlay;
        /// <summary>
        /// Reads the DataContext as a ChartModel, giving null if the context holds anything else.
        /// </summary>
        private ChartModel ViewModel { get { return DataContext as ChartModel; } set { } }
        public GraphsViewModel GraphsViewModel { get; set; }
        public Model.GraphOption GraphOptions { get; private set; }
        public double Zabs { get; }
        public double MaxDepth { get; }
        public string Colore { get; }
        public bool? abs { get; set; }

        private List<RadCartesianChart> charts = new List<RadCartesianChart>();

        public Chart(GraphsViewModel graphsViewModel, bool IsOverlay = false)
        {
            try
            {
                InitializeComponent();
                
                // The DataContext is assigned before the early return below, so every instance has
                // a ChartModel even when it skips the rest of setup.
                DataContext = new Sdmt.ViewModel.Chart.ChartModel();                

                
                // A non-overlay chart with a null view model stops here: it keeps its default name
                // and never subscribes to Loaded, so no grid sizing happens. Overlay charts
                // continue even when the view model is null.
                if(!IsOverlay && graphsViewModel == null) { return; }

                
                // The parameter shares the field's name, so the this prefix is needed to store it
                // in the field.
                this.IsOverlay = IsOverlay;
                
                Name = "ChartGeneral";               
                Loaded += Chart_Loaded;

                var initial = MainViewModel.ElabDmtPage;
            }
            catch (Exception e)
            {
                // Construction failures are logged and swallowed, so the caller still receives a
                // control that may be only partly set up.
                Log.W(46, "DMTIntermediateParameters.DMTIntermediateParameters", e.Message);
            }
        }

        private void Chart_Loaded(object sender, RoutedEventArgs e)
        {
            // Sizing waits for Loaded so that ChartGrid and mBorder are already in the visual
            // tree; the width is left alone because setWidth is false.
            Box.SetGridSize(element: ChartGrid, border: mBorder, setWidth: false);
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
         
        }

        private void Plot(bool? newAbs, bool IsOverlay = false)
        {           
            
        }

        private void Chart_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            
        }

        private void ChartGeneral_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            
        }       

        private void ChartGeneral_ZoomChanged(object sender, ChartZoomChangedEventArgs e)
        {
            
        }

        private void HAxis_ActualVisibleRangeChanged(object sender, NumericalRangeChangedEventArgs e)
        {
             
        } 

        private void VAxis_ActualVisibleRangeChanged(object sender, NumericalRangeChangedEventArgs e)
        {
             
        } 

        private void ItemHideZabs_Click(object sender, RadRoutedEventArgs e)
        {
            
        }

        private void ItemShowZabs_Click(object sender, RadRoutedEventArgs e)
        {
         
        }  
        private void ChangeVerticalAxis(object sender, RadRoutedEventArgs e)
        {
          
        }

        private void ChangeHorizontalAxis(object sender, RadRoutedEventArgs e)
        {
            
        }     

        private void ResetVZoom(object sender, RadRoutedEventArgs e)
        {
            
        }  
        
        private void ResetHoZoom(object sender, RadRoutedEventArgs e) 
        {
           
        }
    }
}
