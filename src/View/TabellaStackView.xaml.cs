/*
 * Shows in a grid one row for each pair of consecutive samples from one sensor, with the wave
 * velocity between them. The constructor picks the P or S wave and keeps a copy of the samples in
 * the low or up list. It then builds the rows through AggiornaTabella and subscribes to MarkerTime
 * messages. When a message changes a marker time on a stored sample, the rows are rebuilt from
 * that list, using the view model and sensor captured at construction.
 */
using log4net;
using System;
using System.Collections.Generic;

using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;
using Sdmt.Classes;
using Sdmt.View;
using Sdmt.ViewModel;
using GalaSoft.MvvmLight.Messaging;
using Sdmt.Model;

namespace Sdmt.View

{
    /// <summary>
    /// Logica di interazione per TabellaStackView.xaml
    /// </summary>
    ///
    public partial class TabellaStackView : UserControl
    {

        /// <summary>
        /// Holds the list that was last rendered. The low and up lists are filled only by the
        /// constructor, according to the sensor.
        /// </summary>
        private  List<Campioni> ListaCampioni { get; set; }
        private  List<Campioni> ListaCampioniLow { get; set; }
        private  List<Campioni> ListaCampioniUp { get; set; }
        private MainViewModel mvm;
        private string Sensor;
        private string Onda;
        private  bool first { get; set; }
     private TabellaStackVievModel ViewModel
        {
            get
            {
                return DataContext as TabellaStackVievModel;
            }
        }





        /// <summary>
        /// Only loads the XAML: no DataContext or rows are set, and no message subscription is
        /// made.
        /// </summary>
        public TabellaStackView()
        {



            this.InitializeComponent();




        }

        public TabellaStackView(List<Campioni> listaCampioni, MainViewModel mainViewModel, string sensor, string wave=null, List<MarkerTimeSismo> markerTimeList=null)
        {
            // Any wave other than "S", including null, selects P.
            if (wave == "S")
            {
                Onda = "S";
            }
            else { Onda = "P"; }
            InitializeComponent();
           
            this.DataContext = new TabellaStackVievModel();
            // Only "l" fills the low list; every other sensor value fills the up list.
            if (sensor=="l")
                {
                ListaCampioniLow = new List<Campioni>(listaCampioni);
            }
            else
            {
                ListaCampioniUp = new List<Campioni>(listaCampioni);
            }


            AggiornaTabella(listaCampioni , mainViewModel, sensor, markerTimeList);

            OnChangeData();
           
        }

        private void AggiornaTabella(List<Campioni> listaCampioni, MainViewModel mainViewModel, string sensor, List<MarkerTimeSismo> markerTimeList = null)
        {
            this.ListaCampioni = listaCampioni;
            mvm = mainViewModel;    
            Sensor= sensor;
            DataGridStack.Columns[2].Header = (Onda == "P")?"  Vp\n[ms]":"  Vs\n[ms]";
            if (this.ListaCampioni != null)
            {
                // Element 0 of the processing list is used for "u" and element 1 for any other
                // sensor, so the test here differs from the "l" test in the constructor.
                var lisElab  = (Onda=="P")?PseudoInterval.GetPIElab(mainViewModel, null):PseudoInterval.GetPIElabVs(mainViewModel, null);
                PseudoIntervalProcessing pseudoInterval;
                if (sensor == "u")
                {
                     pseudoInterval = lisElab[0];
                }
                else
                {
                   pseudoInterval = lisElab[1];
                }


                List<DatiTabella> dati = new List<DatiTabella>();
                int id=0;
                int count = ListaCampioni.Count;
              
                double tmarkSucc;
                string sVs=string.Empty;
            


                // Stops one item before the end, so each iteration has a next sample; the last
                // sample only appears as the bottom of the preceding row.
                for (int i = 0; i < count - 1; i++)
                    {
                        var item = ListaCampioni[i];
                   
                    var itemNext = (i < count - 1) ? ListaCampioni[i + 1] : null;
                    double markertime = 0, markertimeSucc = 0;
                    if (itemNext != null)
                    {
                        // Marker times from the list are matched by depth and multiplied by 1000;
                        // a sample with no match falls back to its own Tmarker.
                        if (markerTimeList != null && markerTimeList.Count>0)
                        {
                           var item1 = markerTimeList.FirstOrDefault(x => x.Zref == item.Zsensor);
                          
                            if(item1!=null)
                            {
                                markertime=item1.MarkerTime*1000;
                            }
                            else
                            {
                                markertime=item.Tmarker;
                            }
                            var item2 = markerTimeList.FirstOrDefault(x => x.Zref == itemNext.Zsensor);
                           
                            if(item2!=null)
                            {
                                markertimeSucc = item2.MarkerTime*1000;
                            }
                            else{ markertimeSucc = itemNext.Tmarker; }
                        }
                        else
                        {
                            markertime=item.Tmarker;
                            markertimeSucc=itemNext.Tmarker;
                        }

                        double hammerDistance = 0;

                            try
                            {
                                // The hammer distance is looked up by the sample's depth in the
                                // processing data.
                                var elabValue = pseudoInterval.ListZData.FirstOrDefault(z => z.Zsensor == item.Zsensor);
                                if (elabValue != null)
                                {
                                    hammerDistance = elabValue.HammerDistance;
                                }
                                else
                                {
                                    // Leaves the method before ItemsSource is assigned, so the
                                    // grid keeps whatever rows it had.
                                    return;
                                }
                            }
                            catch (Exception)
                            {
                                // Any exception during the lookup uses a hammer distance of 1.
                                hammerDistance = 1;
                            }


                           

                        // Slant distances from the hammer to the top and bottom depths. Example:
                        // depths 2 and 3 with hammer distance 0 give dS = 1, and a marker gap of
                        // 500 gives vs = 1 / 0.0005 = 2000.
                        double v = (Math.Sqrt(Math.Pow( item.Zsensor ,2)
                                +Math.Pow( hammerDistance ,2))) ;
                        double vSucc = (Math.Sqrt(Math.Pow(item.Znext,2)
                                +Math.Pow( hammerDistance ,2))) ;
                        double dS = vSucc - v;

                        double tmark = markertime;
                        tmarkSucc = markertimeSucc;


                        double dtsism = tmarkSucc - tmark;
                       

                        // A zero or negative time gap leaves the velocity cell empty, as does a
                        // velocity outside 50–5000.
                        if (dtsism>0)
                        {
                            double vs = dS / (dtsism / 1000000);
                            sVs = (vs >= 50 && vs <= 5000) ? Math.Round(vs, 0).ToString() : string.Empty;
                        }
                        else
                        {
                            sVs = string.Empty;
                        }
                    }

                    
                    // Samples whose Znext is -1 produce no row.
                    if (item.Znext!=-1)
                         dati.Add(new DatiTabella() { Id=item.id, Ztop = item.Zsensor, Zbottom = item.sZnext ,Vp=sVs});
                    id++;
                    }
              
                DataGridStack.ItemsSource = dati;
            }
        }

        private void OnChangeData()
        {
            // The false argument lets the messenger hold this view only weakly. The handler picks
            // the up list for WaveType "u" and the low list otherwise.
            Messenger.Default.Register<MarkerTime>(this, (item) =>
            {
               
                if (item != null)
                {
                    List<Campioni>lista=item.WaveType == "u" ? ListaCampioniUp : ListaCampioniLow;
                     if (lista == null)
                        return;
                    bool update = false;

                    for (var i=0;i < lista.Count; i++)
                    {
                        if (lista[i].Zsensor == item.Zref)
                        {
                            // Every sample at the message's depth gets the new marker time, not
                            // just the first.
                            lista[i].Tmarker = item.Tm;

                            update = true;
                        }

                    }
                    if (update)
                    {
                        // No marker list is passed on rebuild, so the updated Tmarker values drive
                        // the velocities.
                        AggiornaTabella(lista, mvm, Sensor);
                    }

                  


                }            
            }, false);



           

   
        }


       



        

    }


    
}
