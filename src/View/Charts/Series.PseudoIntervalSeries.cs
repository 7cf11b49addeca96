/*
 * Turns pseudo-interval travel-time data for a test into Telerik scatter-line series that plot an
 * interval velocity on X against a depth on Y. CreateVxPiSeries reads the processed
 * pseudo-interval data, the sensor statuses and the marker times, and turns each usable pair of
 * sensors into a velocity step. In "Pavg" mode it merges the upper and lower readings into one
 * averaged profile. Both methods then split their rows into unbroken runs of non-null velocities,
 * one series per run, so the drawn line breaks wherever a row has no value.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Telerik.Charting;
using Sdmt;
using Sdmt.ViewModel;
using Sdmt.Classes;
using Sdmt.Model;
using System.Windows.Media;
using System.Windows;
using Telerik.Windows.Controls.ChartView;
using Sdmt.BusinessObjects;

namespace Sdmt.View.Charts
{
    public partial class Series
    {
        /// <summary>
        /// Builds the velocity profile for one test and wave. A plotField of "VxLower" selects the
        /// lower data (PIElab[1], red), and any other value selects the upper data (PIElab[0],
        /// blue). When no returned series holds a point, a series with two (0,0) points is appended
        /// so the list is never empty.
        /// </summary>
        internal List<ScatterLineSeries> CreateVxPiSeries(string plotField, string testName, string onda, bool? newAbs, bool isOverlay = false)
        {
            VAxisInit(newAbs);
            List<ScatterLineSeries> retSeries = new List<ScatterLineSeries>();
            ObservableCollection<PIGraphVx> itemsVxPi = new ObservableCollection<PIGraphVx>();
            ObservableCollection<PIGraphVx> itemsSensUp = new ObservableCollection<PIGraphVx>();
            ObservableCollection<PIGraphVx> itemsSensDw = new ObservableCollection<PIGraphVx>();

            // The "Pavg" test has to run before onda is rewritten to "P". Otherwise elab would
            // never be set and the averaging step would be skipped.
            string elab = null;
            if (onda == "Pavg")
                elab = "avg";

            if (onda == "Pavg")
                onda = "P";

            List<PseudoIntervalProcessing> PIElab = GraphsViewModel.GetPIElab(testName, onda);

            // With no processed data, the method returns only the two-point (0,0) placeholder
            // series.
            if (PIElab == null || PIElab.Count == 0)
            {
                ScatterLineSeries ss1 = new ScatterLineSeries();
                ss1.DataPoints.Add(new ScatterDataPoint { XValue = 0, YValue = 0 });
                ss1.DataPoints.Add(new ScatterDataPoint { XValue = 0, YValue = 0 });
                retSeries.Add(ss1);
                return retSeries;
            }

            List<Zdata> ListZData;
            string fieldPI;

            // Index 0 is read as upper data and index 1 as lower data, so from here on PIElab
            // needs at least two entries. The last Status 0 sensor of each side later closes the
            // averaged profile.
            var zDataUp = PIElab[0].ListZData.LastOrDefault(x => x.Status == 0);
            var zDataDw = PIElab[1].ListZData.LastOrDefault(x => x.Status == 0);

            fieldPI = "u";
            if (plotField == "VxLower")
                fieldPI = "l";

            ListZData = PIElab[0].ListZData;
            if (fieldPI == "l")
                ListZData = PIElab[1].ListZData;

            var status = PseudoInterval.GetStatus(GraphsViewModel.MainViewModel, fieldPI, testName, onda);
            var markerTime = PseudoInterval.GetMarkerTime(GraphsViewModel.MainViewModel, fieldPI, testName, onda);
            // Sorting by ascending Zref makes status[i + 1] the next sensor along the profile,
            // which the pairing below relies on.
            status = status.OrderBy(z => z.Zref).ToList();

            int numItems = (status != null ? status.Count : 0);
            bool writeCHartPoint = true;
            double Zabs = ReportDataSource.GetTestById(testName).Zabs;

            // Each status yields either one velocity interval or a null row. Null rows later split
            // the drawn line into separate series.
            for (int i = 0; i < numItems; i++)
            {
                writeCHartPoint = true;
                StatusSismo item = status[i];
                StatusSismo itemNext = ((i < numItems - 1) ? status[i + 1] : null);
                StatusSismo itemPrev = ((i > 0) ? status[i - 1] : null);

                // An interval is formed only when the current sensor has Status 0 and a following
                // sensor exists whose Status is not 2.
                if (item.Status == 0 && itemNext != null && itemNext.Status != 2)
                {
                    if (itemNext.Status == 1)
                    {
                        // When the next sensor has Status 1, the code looks ahead for the first
                        // later sensor with Status 0 or 2. Only a Status 0 match is used as the
                        // far end of the interval.
                        var statusOk = status.Find(x => x.Zref > item.Zref && (x.Status == 0 || x.Status == 2));
                        if (statusOk != null && statusOk.Status == 0)
                        {
                            itemNext = statusOk;
                            writeCHartPoint = true;
                            // The index is set one below the match so the loop's own increment
                            // lands on it. For example, with Zref 2 (0), 4 (1) and 6 (0), the pair
                            // is 2 to 6 and the next pass starts at 6, which skips 4.
                            i = status.FindIndex(x => x.Zref == statusOk.Zref) - 1;
                        }
                        else
                        {
                            writeCHartPoint = false;

                            if (plotField == "VxUpper")
                            {
                                itemsVxPi.Add(new PIGraphVx { VxUpper = null, Z = item.Zref, VxLower = null, Zabs = Zabs - item.Zref });
                                itemsSensUp.Add(new PIGraphVx { VxUpper = null, Z = item.Zref, VxLower = null, Zabs = Zabs - item.Zref });
                            }
                            else
                            {
                                itemsVxPi.Add(new PIGraphVx { VxUpper = null, Z = item.Zref, VxLower = null, Zabs = Zabs - item.Zref });
                                itemsSensDw.Add(new PIGraphVx { VxUpper = null, Z = item.Zref, VxLower = null, Zabs = Zabs - item.Zref });
                            }
                        }
                    }

                    if (writeCHartPoint)
                    {
                        // The hammer distance of the current sensor is used for both slant
                        // distances. The Find calls here and below expect a ZData row and a marker
                        // time for every Zref involved.
                        double hammerDistance = ListZData.Find(x => x.Zsensor == item.Zref).HammerDistance;

                        double Tmin = markerTime.Find(z => z.Zref == item.Zref).MarkerTime;
                        double Tmax = markerTime.Find(z => z.Zref == itemNext.Zref).MarkerTime;
                        // Distances are the hypotenuse of depth and hammer distance, and the
                        // velocity is their difference over DeltaT / 1000. Example: Zref 10 and 12
                        // with a hammer distance of 3 give 12.37 - 10.44 = 1.93; a DeltaT of 2
                        // gives 1.93 / 0.002 ≈ 966.
                        double DeltaZ = Math.Sqrt((item.Zref * item.Zref) + (hammerDistance * hammerDistance));
                        double leftStatus = Math.Sqrt((itemNext.Zref * itemNext.Zref) + (hammerDistance * hammerDistance)) - DeltaZ;
                        double DeltaT = Tmax - Tmin;

                        if (DeltaT > 0)
                        {
                            double Velocita = leftStatus / (DeltaT / 1000);
                            // Only velocities strictly between 50 and 5000 are kept. Values
                            // outside that range become a null row, and so does a DeltaT of zero
                            // or less.
                            if (Velocita > 50 && Velocita < 5000)
                            {
                                if (plotField == "VxUpper")
                                {
                                    // The same velocity is stored at both ends of the interval,
                                    // which draws a vertical step from item to itemNext. The sens
                                    // list gets one row per interval, keyed at its first Zref.
                                    itemsVxPi.Add(new PIGraphVx { VxUpper = Math.Round(Velocita, 0), Z = item.Zref, VxLower = null, Zabs = Zabs - item.Zref });
                                    itemsVxPi.Add(new PIGraphVx { VxUpper = Math.Round(Velocita, 0), Z = itemNext.Zref, VxLower = null, Zabs = Zabs - itemNext.Zref });
                                    itemsSensUp.Add(new PIGraphVx { VxUpper = Math.Round(Velocita, 0), Z = item.Zref, VxLower = null, Zabs = Zabs - item.Zref });
                                }
                                else
                                {
                                    itemsVxPi.Add(new PIGraphVx { VxUpper = null, Z = item.Zref, VxLower = Math.Round(Velocita, 0), Zabs = Zabs - item.Zref });
                                    itemsVxPi.Add(new PIGraphVx { VxUpper = null, Z = itemNext.Zref, VxLower = Math.Round(Velocita, 0), Zabs = Zabs - itemNext.Zref });
                                    itemsSensDw.Add(new PIGraphVx { VxUpper = null, Z = item.Zref, VxLower = Math.Round(Velocita, 0), Zabs = Zabs - item.Zref });
                                }
                            }
                            else
                                if (plotField == "VxUpper")
                            {
                                itemsVxPi.Add(new PIGraphVx { VxUpper = null, Z = item.Zref, VxLower = null, Zabs = Zabs - item.Zref });
                                itemsSensUp.Add(new PIGraphVx { VxUpper = null, Z = item.Zref, VxLower = null, Zabs = Zabs - item.Zref });
                            }
                            else
                            {
                                itemsVxPi.Add(new PIGraphVx { VxUpper = null, Z = item.Zref, VxLower = null, Zabs = Zabs - item.Zref });
                                itemsSensDw.Add(new PIGraphVx { VxUpper = null, Z = item.Zref, VxLower = null, Zabs = Zabs - item.Zref });
                            }
                        }
                        else
                            if (plotField == "VxUpper")
                        {
                            itemsVxPi.Add(new PIGraphVx { VxUpper = null, Z = item.Zref, VxLower = null, Zabs = Zabs - item.Zref });
                            itemsSensUp.Add(new PIGraphVx { VxUpper = null, Z = item.Zref, VxLower = null, Zabs = Zabs - item.Zref });
                        }
                        else
                        {
                            itemsVxPi.Add(new PIGraphVx { VxUpper = null, Z = item.Zref, VxLower = null, Zabs = Zabs - item.Zref });
                            itemsSensDw.Add(new PIGraphVx { VxUpper = null, Z = item.Zref, VxLower = null, Zabs = Zabs - item.Zref });
                        }
                    }
                }
                else
                    if (plotField == "VxUpper")
                {
                    itemsVxPi.Add(new PIGraphVx { VxUpper = null, Z = item.Zref, VxLower = null, Zabs = Zabs - item.Zref });
                    itemsSensUp.Add(new PIGraphVx { VxUpper = null, Z = item.Zref, VxLower = null, Zabs = Zabs - item.Zref });
                }
                else
                {
                    itemsVxPi.Add(new PIGraphVx { VxUpper = null, Z = item.Zref, VxLower = null, Zabs = Zabs - item.Zref });
                    itemsSensDw.Add(new PIGraphVx { VxUpper = null, Z = item.Zref, VxLower = null, Zabs = Zabs - item.Zref });
                }
            }

            // Averaging mode merges the per-interval upper and lower rows into one profile, stored
            // under VxUpper.
            if (elab == "avg")
            {
                var passo2PI = new ObservableCollection<PIGraphVx>();
                var listTempRighe = new ObservableCollection<PIGraphVx>(itemsSensUp);
                var listTempVels = new ObservableCollection<PIGraphVx>(itemsSensDw);

                if (listTempRighe.Count == 0 && listTempVels.Count == 0)
                    itemsVxPi = new ObservableCollection<PIGraphVx>();

                // Only one of itemsSensUp and itemsSensDw is filled by the loop above, so either
                // list may be empty at this point.
                var ultimoUpper = listTempRighe.LastOrDefault<PIGraphVx>();
                // The last Status 0 sensor is appended as an end row. On the upper side it has a
                // null velocity, while on the lower side it repeats the last lower velocity.
                if (zDataUp.Zsensor != 0)
                    listTempRighe.Add(new PIGraphVx { Z = zDataUp.Zsensor, VxUpper = null });
                var ultimoDown = listTempVels.LastOrDefault<PIGraphVx>();
                if (zDataDw.Zsensor != 0)
                    listTempVels.Add(new PIGraphVx { Z = zDataDw.Zsensor, VxLower = ultimoDown?.VxLower });

                // The Zref values of both sides are merged into a distinct, sorted list that
                // defines the averaged intervals.
                List<double> ListZtemp = new List<double>();
                foreach (var item in listTempRighe)
                    if (!ListZtemp.Contains(item.Z))
                        ListZtemp.Add(item.Z);
                foreach (var item in listTempVels)
                    if (!ListZtemp.Contains(item.Z))
                        ListZtemp.Add(item.Z);

                ListZtemp = ListZtemp.OrderBy(x => x).ToList();

                if (ListZtemp.Count > 0)
                {
                    // Each Z except the last becomes one row. The last Z only serves as the upper
                    // bound zNext for the row before it.
                    for (int i = 0; i < ListZtemp.Count; i++)
                    {
                        var z = ListZtemp[i];
                        var zNext = i < ListZtemp.Count - 1 ? ListZtemp[i + 1] : -1;
                        if (zNext == -1)
                            break;
                        // These lookups rely on both lists being in ascending Z. They take the
                        // nearest row at or above z and below zNext.
                        var lastUpper = listTempRighe.LastOrDefault(x => x.Z < zNext);
                        var lastDown = listTempVels.LastOrDefault(x => x.Z < zNext);
                        double? velmedia = null;

                        // Where both sides have a velocity, the row gets their mean, otherwise
                        // whichever side exists. For example, 800 upper and 900 lower give 850,
                        // and 800 with no lower value gives 800.
                        if (lastUpper != null && lastUpper.VxUpper != null && lastDown != null && lastDown.VxLower != null)
                            velmedia = (lastUpper.VxUpper + lastDown.VxLower) / 2;
                        else
                            if (lastUpper != null && lastUpper.VxUpper != null)
                            velmedia = lastUpper.VxUpper;
                        else
                            if (lastDown != null && lastDown.VxLower != null)
                            velmedia = lastDown.VxLower;
                        passo2PI.Add(new PIGraphVx() { Z = z, VxUpper = velmedia, Zabs = Zabs - z });
                    }
                }

                // The averaged rows replace the per-interval rows, including in the case where
                // both lists were empty.
                itemsVxPi = passo2PI;
            }

            numItems = itemsVxPi.Count;

            bool isValid = false;


            ScatterLineSeries series = new ScatterLineSeries();
            Style style = new Style(typeof(ScatterLineSeries));
            System.Windows.Media.SolidColorBrush c = System.Windows.Media.Brushes.Blue;
            if (plotField == "VxLower")
                c = System.Windows.Media.Brushes.Red;

            // In overlay mode the Colore string is converted to a brush in place of the fixed
            // colour.
            if (isOverlay)
                c = (SolidColorBrush)new BrushConverter().ConvertFrom(Colore);

            // Rows are split into runs of non-null values. For example, values [800, 900, null,
            // 700] give the series [800, 900], then an empty series, then [700]. The empty one
            // appears because the null row is visited again as the start of a run.
            for (int i = 0; i < numItems; i++)
            {
                // A fresh Style is built for every series, because WPF seals a Style once it is
                // applied and further setters could not be added.
                style = new Style(typeof(ScatterLineSeries));
                style.Setters.Add(new Setter { Property = ScatterLineSeries.StrokeThicknessProperty, Value = 2.0 });
                series = new ScatterLineSeries();
                double? value = null;
                for (int ix = i; ix < numItems; ix++)
                {
                    value = (plotField == "VxLower") ? itemsVxPi[ix].VxLower : itemsVxPi[ix].VxUpper;

                    if (value != null)
                    {
                        isValid = true;
                        double Z = itemsVxPi[ix].Z;
                        // When the abs member is true, the Y value is Zabs, which is the test's
                        // Zabs minus Z, and not the raw Z.
                        if (abs != null && (bool)abs == true)
                            Z = itemsVxPi[ix].Zabs;

                        series.DataPoints.Add(new ScatterDataPoint { XValue = (double)value, YValue = Z });
                        // Moving the outer index to the last consumed row keeps the outer loop
                        // from starting a new run inside this one.
                        i = ix;

                    }
                    else
                    {
                        isValid = false;
                        (style as Style).Setters.Add(new Setter { Property = ScatterLineSeries.StrokeProperty, Value = c });
                        (series as ScatterLineSeries).Style = style;
                        retSeries.Add(series);
                        break;
                    }

                }
            }

            // A run that reaches the end of the rows is never closed inside the loop, so it is
            // added here.
            if (isValid)
            {
                (style as Style).Setters.Add(new Setter { Property = ScatterLineSeries.StrokeProperty, Value = c });
                (series as ScatterLineSeries).Style = style;
                retSeries.Add(series);
            }

            isValid = false;
            // Empty series may have been added for null rows, so the placeholder depends on
            // whether any series actually has points.
            foreach (ScatterLineSeries item in retSeries)
            {
                if (item.DataPoints.Count > 0)
                {
                    isValid = true;
                    break;
                }
            }

            if (!isValid)
            {
                ScatterLineSeries ss1 = new ScatterLineSeries();
                ss1.DataPoints.Add(new ScatterDataPoint { XValue = 0, YValue = 0 });
                ss1.DataPoints.Add(new ScatterDataPoint { XValue = 0, YValue = 0 });
                retSeries.Add(ss1);
            }


            return retSeries;
        }




        /// <summary>
        /// Splits an existing row list into one series per run of non-null velocities, using the
        /// same colours and Y choice as CreateVxPiSeries. With null or empty input the outer loop
        /// never runs, and the list comes back empty with no placeholder.
        /// </summary>
        private List<ScatterLineSeries> VsPI(bool? newAbs, string onda, ObservableCollection<PIGraphVx> itemsVxPi, string plotField, bool isOverlay)
        {
            int numItems = (itemsVxPi != null ? itemsVxPi.Count : 0);
            // Both names refer to the same collection.
            ObservableCollection<PIGraphVx> itemsVxPi2 = itemsVxPi;

            List<ScatterLineSeries> retSeries = new List<ScatterLineSeries>();
            bool isValid = false;


            ScatterLineSeries series = new ScatterLineSeries();
            Style style = new Style(typeof(ScatterLineSeries));
            System.Windows.Media.SolidColorBrush c = System.Windows.Media.Brushes.Blue;
            if (plotField == "VxLower")
                c = System.Windows.Media.Brushes.Red;

            if (isOverlay)
                c = (SolidColorBrush)new BrushConverter().ConvertFrom(Colore);

            for (int i = 0; i < numItems; i++)
            {
                style = new Style(typeof(ScatterLineSeries));
                style.Setters.Add(new Setter { Property = ScatterLineSeries.StrokeThicknessProperty, Value = 2.0 });
                series = new ScatterLineSeries();
                double? value = null;

                for (int ix = i; ix < numItems; ix++)
                {
                    value = (plotField == "VxLower") ? itemsVxPi2[ix].VxLower : itemsVxPi2[ix].VxUpper;

                    if (value != null)
                    {
                        isValid = true;
                        double Z = itemsVxPi2[ix].Z;
                        if (abs != null && (bool)abs == true)
                            Z = itemsVxPi2[ix].Zabs;

                        series.DataPoints.Add(new ScatterDataPoint { XValue = (double)value, YValue = Z });
                        // Moving the outer index to the last consumed row keeps the next run from
                        // starting inside this one.
                        i = ix;
                    }
                    else
                    {
                        isValid = false;
                        (style as Style).Setters.Add(new Setter { Property = ScatterLineSeries.StrokeProperty, Value = c });
                        (series as ScatterLineSeries).Style = style;
                        retSeries.Add(series);
                        // Moving to the null point, together with the loop's own increment, skips
                        // past the null point that ended this run.
                        i = ix;
                        break;
                    }
                }

                // This runs after every outer pass. isValid stays true only when the inner loop
                // ran off the end of the rows, because a null row clears it.
                if (isValid)
                {
                    (style as Style).Setters.Add(new Setter { Property = ScatterLineSeries.StrokeProperty, Value = c });
                    (series as ScatterLineSeries).Style = style;
                    retSeries.Add(series);
                }

                // This check also runs on each pass. After a placeholder has been added, the
                // placeholder's own points satisfy the check, so at most one placeholder is added.
                // For example, all-null rows give one placeholder after the first pass.
                isValid = false;
                foreach (ScatterLineSeries item in retSeries)
                {
                    if (item.DataPoints.Count > 0)
                    {
                        isValid = true;
                        break;
                    }
                }

                if (!isValid)
                {
                    ScatterLineSeries ss1 = new ScatterLineSeries();
                    ss1.DataPoints.Add(new ScatterDataPoint { XValue = 0, YValue = 0 });
                    ss1.DataPoints.Add(new ScatterDataPoint { XValue = 0, YValue = 0 });
                    retSeries.Add(ss1);
                }
            }

            return retSeries;
        }


    }
}
