/*
 * Builds the chart series for an average pseudo-interval velocity profile of one test, from the
 * "P" pseudo-interval results. It handles the upper and lower sensor chains in turn. For each pair
 * of usable consecutive depths, it turns the change in slant distance from the hammer and the
 * change in marker time into a velocity, and keeps only values between 50 and 5000. The two chains
 * are then merged over one sorted set of depths, averaging where both have a value. Each depth
 * becomes a vertical step down to the next depth, and the steps are plotted as points of a
 * ScatterLineSeries using the Colore brush with a stroke of 2.
 */
using GalaSoft.MvvmLight.Messaging;
using Sdmt.BusinessObjects;
using Sdmt.ViewModel;
using Sdmt.Classes;
using System;
using System.Windows.Media;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Telerik.Charting;
using Telerik.Windows.Controls.ChartView;
using System.Linq;
using Sdmt.Model;
using System.Windows;

namespace Sdmt.View.Charts
{
    public partial class Series
    {
        /// <summary>
        /// Returns the series to plot. When there are no results it returns one placeholder series
        /// with two points at the origin, so callers always get a non-empty list in that case.
        /// newAbs goes only to VAxisInit; the later choice between relative and absolute depth
        /// reads the abs field.
        /// </summary>
        internal List<ScatterLineSeries> CreateVAvgPiSeries(string testName, bool? newAbs, bool isOverlay = false)
        {


            //// Init asse Y
            VAxisInit(newAbs);


            List<ScatterLineSeries> scatterLineSeriesList = new List<ScatterLineSeries>();

            // MainDataList collects interval pairs in the first pass but is replaced before the
            // merge. DataListUp and DataListDown hold one entry per processed status of each
            // chain, and these are what the merge reads.
            ObservableCollection<PIGraphVx> MainDataList = new ObservableCollection<PIGraphVx>();
            ObservableCollection<PIGraphVx> DataListUp = new ObservableCollection<PIGraphVx>();
            ObservableCollection<PIGraphVx> DataListDown = new ObservableCollection<PIGraphVx>();
            // Only the first two elements of this list are used: index 0 feeds ZLower and
            // ListZUpper, and index 1 feeds ZUpper and ListZDown.
            List<PseudoIntervalProcessing> allElabs = GraphsViewModel.GetPIElab(testName, "P");
            if (allElabs == null || allElabs.Count == 0)
            {
                scatterLineSeriesList.Add(new ScatterLineSeries()
                {
                    DataPoints =
                    {
                        new ScatterDataPoint() { XValue = 0,  YValue = 0},
                        new ScatterDataPoint() { XValue = 0,  YValue = 0},
                    }
                });
                return scatterLineSeriesList;
            }

            //// Check Zdata ////
            var ZLower = allElabs[0].ListZData.LastOrDefault(x => x.Status == 0);
            // ZLower and ZUpper are the last Zdata in list order with Status 0. ZLower later
            // closes the upper list and ZUpper closes the lower list.
            var ZUpper = allElabs[1].ListZData.LastOrDefault(x => x.Status == 0);

            // Hammer distances are looked up in these lists by matching Zsensor to a status Zref.
            var ListZUpper = allElabs[0].ListZData;
            var ListZDown = allElabs[1].ListZData;

            // "u" and "l" select the chain. Status lists decide which depths can pair. Marker
            // lists give arrival times and are searched by Zref, so they need no sorting.
            List<StatusSismo> statusUp = Sdmt.Model.PseudoInterval.GetStatus(GraphsViewModel.MainViewModel, "u", testName, "P");
            List<StatusSismo> statusDown = Sdmt.Model.PseudoInterval.GetStatus(GraphsViewModel.MainViewModel, "l", testName, "P");
            List<MarkerTimeSismo> markerUp = Sdmt.Model.PseudoInterval.GetMarkerTime(GraphsViewModel.MainViewModel, "u", testName, "P");
            List<MarkerTimeSismo> markerDown = Sdmt.Model.PseudoInterval.GetMarkerTime(GraphsViewModel.MainViewModel, "l", testName, "P");
            // Sorting by Zref makes index i+1 the next depth, which the pairing and the Find at 87
            // rely on.
            statusUp = statusUp.OrderBy(z => z.Zref).ToList();
            statusDown = statusDown.OrderBy(z => z.Zref).ToList();

            int lenghtUp = statusUp?.Count ?? 0;
            int lenghtDowm = statusDown?.Count ?? 0;

            bool calculate = true;
            // Every Zabs below is maxDepth minus Zref. For example, a test Zabs of 30 and a Zref
            // of 2 give 28.
            double maxDepth = ReportDataSource.GetTestById(testName).Zabs;


            // Pass j = 0 handles the upper chain and pass j = 1 the lower chain. The string v
            // decides which list each result goes to.
            for (int j = 0; j < 2; j++)
            {
                int lenght = j == 0 ? lenghtUp : lenghtDowm;
                List<StatusSismo> statusList = j == 0 ? statusUp : statusDown;
                List<Zdata> ZList = j == 0 ? ListZUpper : ListZDown;
                List<MarkerTimeSismo> marker = j == 0 ? markerUp : markerDown;
                string v = j == 0 ? "VxUpper" : "VsLower";

                // The loop index can be moved forward at 93 to skip entries.
                for (int i = 0; i < lenght; i++)
                {

                    calculate = true;
                    StatusSismo item = statusList[i];
                    // For the last status itemNext is null, which sends it to the null-point
                    // branch.
                    StatusSismo itemNext = i < (lenght - 1) ? statusList[i + 1] : null;

                    // A velocity is computed only when a Status 0 item has a following entry whose
                    // Status is not 2. A non-0 item, the last item, or an item followed by Status
                    // 2 gets a null point at its depth.
                    if (item.Status == 0 && itemNext != null && itemNext.Status != 2)
                    {
                        if (itemNext.Status == 1)
                        {
                            // When the next entry has Status 1, that entry is skipped. The code
                            // takes the first deeper entry in sorted order whose Status is 0 or 2.
                            StatusSismo statusOk = statusList.Find(x => x.Zref > item.Zref && (x.Status == 0 || x.Status == 2));

                            if (statusOk != null && statusOk.Status == 0)
                            {
                                itemNext = statusOk;
                                calculate = true;
                                // Setting i to the partner's index minus one means the loop
                                // increment lands on the partner, which then starts the next
                                // interval. Statuses at 2 (0), 3 (1) and 4 (0) give the pair 2–4,
                                // and depth 3 produces no point at all.
                                i = statusList.FindIndex(x => x.Zref == statusOk.Zref) - 1;
                            }
                            else
                            {
                                // When the first usable deeper entry has Status 2, or none exists,
                                // no pair is formed and the item gets a null point.
                                calculate = false;
                                if (v == "VxUpper")
                                {
                                    MainDataList.Add(new PIGraphVx()
                                    {
                                        VxUpper = null,
                                        Z = item.Zref,
                                        VxLower = null,
                                        Zabs = maxDepth - item.Zref,
                                    });
                                    DataListUp.Add(new PIGraphVx()
                                    {
                                        VxUpper = null,
                                        Z = item.Zref,
                                        VxLower = null,
                                        Zabs = maxDepth - item.Zref,
                                    });
                                }
                                else
                                {
                                    MainDataList.Add(new PIGraphVx()
                                    {
                                        VxUpper = null,
                                        Z = item.Zref,
                                        VxLower = null,
                                        Zabs = maxDepth - item.Zref,
                                    });
                                    DataListDown.Add(new PIGraphVx()
                                    {
                                        VxUpper = null,
                                        Z = item.Zref,
                                        VxLower = null,
                                        Zabs = maxDepth - item.Zref,
                                    });
                                }
                            }
                        }

                        if (calculate)
                        {
                            // The hammer distance found for the upper depth of the pair is used
                            // for both depths.
                            double hammerDistance = ZList.Find(x => x.Zsensor == item.Zref).HammerDistance;
                            double markerItem = marker.Find(z => z.Zref == item.Zref).MarkerTime;
                            double a = marker.Find(z => z.Zref == itemNext.Zref).MarkerTime;
                            // ii is the slant distance sqrt(z² + h²) to the first sensor, and ie
                            // is how much longer the path to the second sensor is. With z = 2,
                            // next z = 3 and h = 4: ii = sqrt(20) ≈ 4.472, the next path is 5, so
                            // ie ≈ 0.528.
                            double ii = Math.Sqrt((item.Zref * item.Zref) + hammerDistance * hammerDistance);
                            double ie = (Math.Sqrt((itemNext.Zref * itemNext.Zref) + hammerDistance * hammerDistance) - ii);
                            // Only a positive time difference gives a velocity. Zero or negative
                            // differences fall to the null branch at 240.
                            double ti = (a - markerItem);
                            if (ti > 0)
                            {
                                // The time difference is divided by 1000 before dividing the
                                // distance by it. With marker times of 10 and 12, ti = 2 and
                                // ti/1000 = 0.002, so Vx ≈ 0.528 / 0.002 ≈ 264.
                                double Vx = ie / (ti / 1000);
                                // The bounds are exclusive, so exactly 50 or 5000 is rejected and
                                // treated like a bad value.
                                if (Vx > 50 && Vx < 5000)
                                {
                                    if (v == "VxUpper")
                                    {
                                        // The accepted velocity is rounded to a whole number.
                                        // MainDataList gets both ends of the interval, while
                                        // DataListUp gets one entry at the upper depth only; the
                                        // merge later reads the value as holding from that depth
                                        // down.
                                        MainDataList.Add(new PIGraphVx()
                                        {
                                            VxUpper = Math.Round(Vx, 0),
                                            Z = item.Zref,
                                            VxLower = null,
                                            Zabs = maxDepth - item.Zref,
                                        });

                                        MainDataList.Add(new PIGraphVx()
                                        {
                                            VxUpper = Math.Round(Vx, 0),
                                            Z = itemNext.Zref,
                                            VxLower = null,
                                            Zabs = maxDepth - itemNext.Zref,
                                        });
                                        DataListUp.Add(new PIGraphVx()
                                        {
                                            VxUpper = Math.Round(Vx, 0),
                                            Z = item.Zref,
                                            VxLower = null,
                                            Zabs = maxDepth - item.Zref,
                                        });
                                    }
                                    else
                                    {
                                        // Same as the upper branch, but the value is stored in
                                        // VxLower and goes to DataListDown.
                                        MainDataList.Add(new PIGraphVx()
                                        {
                                            VxUpper = null,
                                            Z = item.Zref,
                                            VxLower = Math.Round(Vx, 0),
                                            Zabs = maxDepth - item.Zref,
                                        });

                                        MainDataList.Add(new PIGraphVx()
                                        {
                                            VxUpper = null,
                                            Z = itemNext.Zref,
                                            VxLower = Math.Round(Vx, 0),
                                            Zabs = maxDepth - itemNext.Zref,
                                        });
                                        DataListDown.Add(new PIGraphVx()
                                        {
                                            VxUpper = null,
                                            Z = item.Zref,
                                            VxLower = Math.Round(Vx, 0),
                                            Zabs = maxDepth - item.Zref,
                                        });
                                    }
                                }
                                else
                                {
                                    // An out-of-range velocity still leaves a null entry at the
                                    // depth, so that depth stays in the merged depth set.
                                    if (v == "VxUpper")
                                    {
                                        MainDataList.Add(new PIGraphVx()
                                        {
                                            VxUpper = null,
                                            Z = item.Zref,
                                            Zabs = maxDepth - item.Zref,
                                            VxLower = null,
                                        });
                                        DataListUp.Add(new PIGraphVx()
                                        {
                                            VxUpper = null,
                                            Z = item.Zref,
                                            VxLower = null,
                                            Zabs = maxDepth - item.Zref,
                                        });
                                    }
                                    else
                                    {
                                        MainDataList.Add(new PIGraphVx()
                                        {
                                            VxUpper = null,
                                            Z = item.Zref,
                                            Zabs = maxDepth - item.Zref,
                                            VxLower = null,
                                        });
                                        DataListDown.Add(new PIGraphVx()
                                        {
                                            VxUpper = null,
                                            Z = item.Zref,
                                            VxLower = null,
                                            Zabs = maxDepth - item.Zref,
                                        });
                                    }
                                }

                            }
                            else
                            {
                                // A time difference of zero or less also leaves a null entry at
                                // the depth.
                                if (v == "VxUpper")
                                {
                                    MainDataList.Add(new PIGraphVx()
                                    {
                                        VxUpper = null,
                                        Z = item.Zref,
                                        Zabs = maxDepth - item.Zref,
                                        VxLower = null,
                                    });
                                    DataListUp.Add(new PIGraphVx()
                                    {
                                        VxUpper = null,
                                        Z = item.Zref,
                                        VxLower = null,
                                        Zabs = maxDepth - item.Zref,
                                    });
                                }
                                else
                                {
                                    MainDataList.Add(new PIGraphVx()
                                    {
                                        VxUpper = null,
                                        Z = item.Zref,
                                        Zabs = maxDepth - item.Zref,
                                        VxLower = null,
                                    });
                                    DataListDown.Add(new PIGraphVx()
                                    {
                                        VxUpper = null,
                                        Z = item.Zref,
                                        VxLower = null,
                                        Zabs = maxDepth - item.Zref,
                                    });
                                }
                            }


                        }


                    }
                    else
                    {
                        // Null entry for items that cannot start an interval. It keeps their depth
                        // in the merged depth set.
                        if (v == "VxUpper")
                        {
                            MainDataList.Add(new PIGraphVx()
                            {
                                VxUpper = null,
                                Z = item.Zref,
                                Zabs = maxDepth - item.Zref,
                                VxLower = null,
                            });
                            DataListUp.Add(new PIGraphVx()
                            {
                                VxUpper = null,
                                Z = item.Zref,
                                VxLower = null,
                                Zabs = maxDepth - item.Zref,
                            });
                        }
                        else
                        {
                            MainDataList.Add(new PIGraphVx()
                            {
                                VxUpper = null,
                                Z = item.Zref,
                                Zabs = maxDepth - item.Zref,
                                VxLower = null,
                            });
                            DataListDown.Add(new PIGraphVx()
                            {
                                VxUpper = null,
                                Z = item.Zref,
                                VxLower = null,
                                Zabs = maxDepth - item.Zref,
                            });
                        }
                    }


                }

            }

            // The first-pass pairs are discarded here; from this point MainDataList holds the
            // merged averages.
            MainDataList = new ObservableCollection<PIGraphVx>();

            // Copies are made, so the closing points appended below do not change DataListUp or
            // DataListDown.
            var DataListUpFilter = new ObservableCollection<PIGraphVx>(DataListUp);
            var DataListDownFilter = new ObservableCollection<PIGraphVx>(DataListDown);

            if (DataListUpFilter.Count == 0 && DataListDownFilter.Count == 0)
            {
                MainDataList = new ObservableCollection<PIGraphVx>();
            }

            var lastPoint = DataListUpFilter.LastOrDefault();

            // A closing upper point with no velocity is added at ZLower.Zsensor, so the last upper
            // value stops there. It is skipped when that depth is 0 or no Status 0 Zdata exists.
            if (ZLower != null && ZLower.Zsensor != 0)
            {
                DataListUpFilter.Add(new PIGraphVx()
                {
                    Z = ZLower.Zsensor,
                    VxUpper = null,
                });
            }

            // lastPoint is now the last lower entry. Its VxLower is copied into the closing lower
            // point, so the lower chain's last value carries on down to ZUpper.Zsensor instead of
            // ending.
            lastPoint = DataListDownFilter.LastOrDefault();

            if (ZUpper != null && ZUpper.Zsensor != 0)
            {
                DataListDownFilter.Add(new PIGraphVx()
                {
                    Z = ZUpper.Zsensor,
                    VxLower = lastPoint?.VxLower,
                });
            }

            // Collects each distinct depth from both chains once, including the closing depths.
            List<double> listFinal = new List<double>();

            foreach (PIGraphVx item in DataListUpFilter)
            {
                if (!listFinal.Contains(item.Z))
                {
                    listFinal.Add(item.Z);
                }
            }

            foreach (PIGraphVx item in DataListDownFilter)
            {
                if (!listFinal.Contains(item.Z))
                {
                    listFinal.Add(item.Z);
                }
            }

            // The ascending order of depths sets the order of the merged profile.
            listFinal = listFinal.OrderBy(x => x).ToList();

            if (listFinal.Count > 0)
            {
                for (int i = 0; i < listFinal.Count; i++)
                {
                    double currentZ = listFinal[i];
                    // The deepest depth has no following boundary, so the loop stops there. The
                    // merged list therefore has one entry fewer than listFinal.
                    double zNext = i < (listFinal.Count - 1) ? listFinal[i + 1] : -1;

                    if (zNext == -1)
                    {
                        break;
                    }

                    // For each chain this takes the last entry in list order whose Z is below the
                    // next boundary. The closing points were appended last, so once their Z is
                    // below zNext they win over every other entry of that chain.
                    PIGraphVx tempDataListUpFilter = DataListUpFilter.LastOrDefault(x => x.Z < zNext);
                    PIGraphVx tempDataListDownFilter = DataListDownFilter.LastOrDefault(x => x.Z < zNext);

                    double? mediaPI = null;
                    // With both chains present the values are averaged; for example 300 and 400
                    // give 350. With only one present, that one is used. With neither, VsAvg stays
                    // null.
                    if (tempDataListUpFilter != null && tempDataListUpFilter.VxUpper != null && tempDataListDownFilter != null && tempDataListDownFilter.VxLower != null)
                    {
                        mediaPI = ((tempDataListUpFilter.VxUpper + tempDataListDownFilter.VxLower) / 2);
                    }
                    else if (tempDataListUpFilter != null && tempDataListUpFilter.VxUpper != null)
                    {
                        mediaPI = tempDataListUpFilter.VxUpper;
                    }
                    else if (tempDataListDownFilter != null && tempDataListDownFilter.VxLower != null)
                    {
                        mediaPI = tempDataListDownFilter.VxLower;
                    }

                    MainDataList.Add(new PIGraphVx()
                    {
                        Z = currentZ,
                        VsAvg = mediaPI,
                    });
                }
            }

            int mainDataListLength = MainDataList?.Count ?? 0;
            // MAX_DISTANCE_VP is the depth gap that triggers a break point. MaxDepth is the end
            // depth for the last step and is separate from maxDepth, which is used for Zabs.
            double MAX_DISTANCE_VP = ReportDataSource.CurrentOptions.GraphicOptions.MaxDistanceVP;
            double MaxDepth = Sdmt.Model.PseudoInterval.GetMaxDepth(testName, "P", "LOW");
            var MainDataList1 = new ObservableCollection<ElabTIMainListItem>();
            bool first = true;
            for (int j = 0; j < mainDataListLength; j++)
            {
                double Z_current = MainDataList[j].Z;
                // The last entry's step runs down to MaxDepth instead of to a following entry.
                double Z_next = j < (mainDataListLength - 1) ? MainDataList[j + 1].Z : MaxDepth;
                // The gap is rounded to three decimals before it is compared with MAX_DISTANCE_VP.
                double ZD = Math.Round(Math.Abs(Z_next - Z_current), 3);

                // The two points share one velocity and so draw a vertical segment. Z 2 and 4 with
                // a value of 264 give (264, 2) and (264, 4); the next entry starts at 4 with its
                // own value.
                var newElement = new ElabTIMainListItem()
                {
                    ZRef = Z_current,
                    Zabs = maxDepth - Z_current,
                    VsMedia = MainDataList[j].VsAvg
                };

                var newElementNext = new ElabTIMainListItem()
                {
                    ZRef = Z_next,
                    Zabs = maxDepth - Z_next,
                    VsMedia = MainDataList[j].VsAvg
                };
                // first is true only for j = 0, so no break point goes before the first step.
                // After that, a gap larger than MAX_DISTANCE_VP inserts a point with no VsMedia at
                // the current depth ahead of the pair.
                if (!first && ZD > MAX_DISTANCE_VP)
                {
                    first = false;
                    ElabTIMainListItem add = new ElabTIMainListItem()
                    {
                        ZRef = newElement.ZRef,
                        Zabs = newElement.Zabs
                    };
                    MainDataList1.Add(add);

                }
                first = false;
                newElementNext.ShallowCopy(newElementNext);
                MainDataList1.Add(newElement);
                MainDataList1.Add(newElementNext);
            }

            // This one list receives every point and becomes the ItemsSource of the series.
            var scatterPoints = new List<Dpoint>();

            ScatterLineSeries scatterLineSeries = new ScatterLineSeries();


            Style styleScatterLineSeries = new Style();
            styleScatterLineSeries.TargetType = typeof(ScatterLineSeries);

            int lenghtMainDataList = MainDataList1?.Count ?? 0;

            // Colore is converted from its string form to a brush and used as the stroke of the
            // series.
            var myColor = (SolidColorBrush)new BrushConverter().ConvertFrom(Colore);

            // The list is rebuilt from empty, so an empty MainDataList1 returns an empty list.
            scatterLineSeriesList = new List<ScatterLineSeries>();
            // The inner loop runs to the end and sets i to its last index, so the outer loop makes
            // one pass and all points go into a single series.
            for (int i = 0; i < lenghtMainDataList; i++)
            {
                styleScatterLineSeries = new Style(typeof(ScatterLineSeries));
                scatterLineSeries = new ScatterLineSeries();
                double? Vs = null;
                for (int j = i; j < lenghtMainDataList; j++)
                {

                    Vs = MainDataList1[j].VsMedia;
                    double Z = MainDataList1[j].ZRef;
                    // Y is ZRef unless the abs field is true, in which case Zabs is used.
                    if (abs != null)
                    {
                        if (abs == true)
                        {
                            Z = MainDataList1[j].Zabs;
                        }
                        
                    }
                    

                    // Vs is taken from index j, the current point.
                    if (Vs != null)
                    {
                        scatterPoints.Add(new Dpoint()
                        {
                            XValue = Vs.Value,
                            YValue = Z,
                        });
                        i = j;
                    }
                    else
                    {
                        scatterPoints.Add(new Dpoint()
                        {
                            XValue = null,
                            YValue = Z
                        });

                        i = j;
                    }

                    // The stroke setters are added to the same Style on each inner iteration.
                    styleScatterLineSeries.Setters.Add(new Setter()
                    {
                        Property = ScatterLineSeries.StrokeProperty,
                        Value = myColor
                    });

                    styleScatterLineSeries.Setters.Add(new Setter()
                    {
                        Property = ScatterLineSeries.StrokeThicknessProperty,
                        Value = 2D
                    });

                    // The series gets the shared point list as its source on the first iteration;
                    // Contains stops it from being added again. Points added in later iterations
                    // go into the same list object.
                    if (scatterPoints.Count > 0 && !scatterLineSeriesList.Contains(scatterLineSeries))
                    {
                        scatterLineSeries.ItemsSource = scatterPoints;
                        scatterLineSeries.XValueBinding = new PropertyNameDataPointBinding("XValue");
                        scatterLineSeries.YValueBinding = new PropertyNameDataPointBinding("YValue");
                        scatterLineSeriesList.Add(scatterLineSeries);    
                    }

                    if (scatterLineSeriesList.Count == 0)
                    {
                        scatterPoints.Add(new Dpoint() 
                        { 
                            YValue = 0, 
                            XValue = 0
                        });

                        scatterPoints.Add(new Dpoint()
                        {
                            YValue = 0,
                            XValue = 0
                        });

                        scatterLineSeries.ItemsSource = scatterPoints;
                        scatterLineSeries.XValueBinding = new PropertyNameDataPointBinding("XValue");
                        scatterLineSeries.YValueBinding = new PropertyNameDataPointBinding("YValue");
                        scatterLineSeriesList.Add(scatterLineSeries);
                    }
                }
                // The style is assigned once the inner loop has added all points and setters.
                scatterLineSeries.Style = styleScatterLineSeries;
            }
            // Returns the list built at 466; the placeholder list returned at 44 is used only when
            // there are no results.
            return scatterLineSeriesList;  

        }
    }
}
