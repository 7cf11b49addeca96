/*
 * Builds chart points for pseudo-interval velocities of the current test from its upper and lower
 * sensor rows, status lists and marker times, all read through PseudoInterval. Each side's
 * statuses are walked in Zref order. For each usable pair of points, a velocity is taken as the
 * change in slant distance from the hammer over the change in marker time. Points with no usable
 * velocity are still added with null values. The caller gets either every point of both sides or,
 * with avgType "avg", one merged series that averages the two sides at each Z step where both
 * exist.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Sdmt.BusinessObjects;
using Sdmt.Classes;
using Sdmt.Model;
using Sdmt.ViewModel;
using Telerik.Windows.Controls.ChartView;

namespace Sdmt.View.Charts
{
    public partial class Series
    {
        /// <summary>
        /// onda "P" selects GetPIElab and any other value selects GetPIElabVs, and the same onda
        /// goes to the status and marker-time lookups. Returns null when no PI rows exist, an empty
        /// collection when avg mode finds no velocities, and otherwise the point list.
        /// </summary>
        internal static ObservableCollection<PIGraphVx> GetPiItems(GraphsViewModel GraphsViewModel, string onda, string avgType = null)
        {
            // VxAll gets every point of both passes, null gaps included; VxUpperes and VxLowers
            // get at most one point per evaluated item of their side and feed only the avg branch.
            var VxAll = new ObservableCollection<PIGraphVx>();
            var VxUpperes = new ObservableCollection<PIGraphVx>();
            var VxLowers = new ObservableCollection<PIGraphVx>();

            var testId = ReportDataSource.CurrentTest.FolderName;
            var PIs = onda == "P" ? PseudoInterval.GetPIElab(null, testId) : PseudoInterval.GetPIElabVs(null, testId);
            if (PIs.Count == 0)
            {
                // With no PI rows the result is null, unlike the empty collection the avg branch
                // returns.
                return null;
            }


            // Last row with Status 0 on each side, whose Zsensor the avg branch appends as a
            // closing point; index 0 feeds the upper side and index 1 the lower side throughout.
            var controlPIupper = PIs[0].ListZData.LastOrDefault(x => x.Status == 0);
            var controlPIlower = PIs[1].ListZData.LastOrDefault(x => x.Status == 0);

            var upper = PseudoInterval.GetStatus(GraphsViewModel.MainViewModel, "u", testId, onda);
            var timesUpper = PseudoInterval.GetMarkerTime(GraphsViewModel.MainViewModel, "u", testId, onda);
            var lower = PseudoInterval.GetStatus(GraphsViewModel.MainViewModel, "l", testId, onda);
            var timesLower = PseudoInterval.GetMarkerTime(GraphsViewModel.MainViewModel, "l", testId, onda);

            // Sorting by Zref makes statuses[i + 1] the neighbour with the next larger Zref, which
            // the velocity pairs rely on.
            upper = upper.OrderBy(z => z.Zref).ToList();
            lower = lower.OrderBy(z => z.Zref).ToList();
            int upperCount = upper != null ? upper.Count : 0;
            int lowerCount = lower != null ? lower.Count : 0;

            bool skip = true;

            // Each point's Zabs is stored as this test value minus the point's Z.
            var Zabs = ReportDataSource.GetTestById(testId).Zabs;


            var ListZTestDataU = PIs[0].ListZData;
            var ListZTestDataL = PIs[1].ListZData;

            // Pass 0 handles the upper side and pass 1 the lower; Vx only tells the two passes
            // apart when choosing which field and list receive a value.
            for (int uploop = 0; uploop < 2; uploop++)
            {
                var uMax = uploop == 0 ? upperCount : lowerCount;
                var statuses = uploop == 0 ? upper : lower;
                var ListZTestData = uploop == 0 ? ListZTestDataU : ListZTestDataL;
                var times = uploop == 0 ? timesUpper : timesLower;
                var Vx = (uploop == 0 ? "VxUpper" : "VsLower");

                for (int i = 0; i < uMax; i++)
                {
                    // skip is reset for each item; true means a velocity from item to itemNext
                    // should be computed.
                    skip = true;
                    StatusSismo item = statuses[i];
                    StatusSismo itemNext = i < uMax - 1 ? statuses[i + 1] : null;
                    StatusSismo itemPrev = i > 0 ? statuses[i - 1] : null;

                    // Only Status 0 items can start a velocity; any other status adds a null point
                    // to VxAll alone, in the final else.
                    if (item.Status == 0)
                    {
                        // A missing itemNext (last item) or one with Status 2 ends the segment and
                        // adds a null point to VxAll only.
                        if (itemNext != null && itemNext.Status != 2)
                        {
                            if (itemNext.Status == 1)
                            {
                                // When the next item has Status 1, this searches forward for the
                                // first later item with Status 0 or 2. A Status 0 match replaces
                                // itemNext, and i is set one before its index so the loop's i++
                                // resumes there, passing over the Status 1 items between. If no
                                // match is found or it has Status 2, a null point is added instead
                                // and no velocity is computed.
                                var statusOk = statuses.Find(x => x.Zref > item.Zref && (x.Status == 0 || x.Status == 2));
                                if (statusOk != null && statusOk.Status == 0)
                                {
                                    itemNext = statusOk;
                                    skip = true;
                                    i = statuses.FindIndex(x => x.Zref == statusOk.Zref) - 1;
                                }
                                else
                                {
                                    skip = false;
                                    VxAll.Add(new PIGraphVx() { VxUpper = null, Z = item.Zref, VxLower = null, Zabs = Zabs - item.Zref });
                                    if (Vx == "VxUpper")
                                        VxUpperes.Add(new PIGraphVx() { VxUpper = null, Z = item.Zref, VxLower = null, Zabs = Zabs - item.Zref });
                                    else
                                        VxLowers.Add(new PIGraphVx() { VxUpper = null, Z = item.Zref, VxLower = null, Zabs = Zabs - item.Zref });
                                }
                            }

                            if (skip)
                            {
                                // HammerDistance comes from the sensor row whose Zsensor equals
                                // item.Zref, and the marker times come from the entries matching
                                // each Zref. Distances are slant lengths sqrt(Z² + H²), and
                                // distNext is their difference. Example: Zref 2, next 4 and H 3
                                // give 3.606 and 5, so distNext is 1.394; marker times 10 and 12
                                // give ost 2, and 1.394 / (2 / 1000) ≈ 697.
                                double HammerDistance = ListZTestData.Find(x => x.Zsensor == item.Zref).HammerDistance;
                                double measureTimeN = times.Find(z => z.Zref == item.Zref).MarkerTime;
                                double measureTimeNext = times.Find(z => z.Zref == itemNext.Zref).MarkerTime;
                                double distN = Math.Sqrt(item.Zref * item.Zref + HammerDistance * HammerDistance);
                                double distNext = Math.Sqrt(itemNext.Zref * itemNext.Zref + HammerDistance * HammerDistance) - distN;
                                double ost = measureTimeNext - measureTimeN;
                                // A zero or negative time difference gives no velocity, only a
                                // null point in VxAll.
                                if (ost > 0)
                                {
                                    double Vx2 = (distNext / (ost / 1000));
                                    // Velocities are kept only when strictly between 50 and 5000;
                                    // the 697 from the example passes and is rounded to 697.
                                    if (Vx2 > 50 && Vx2 < 5000)
                                    {
                                        if (Vx == "VxUpper")
                                        {
                                            // Two VxAll points carry the same value at item.Zref
                                            // and itemNext.Zref so the series holds a flat value
                                            // over the interval, while the side list gets only the
                                            // starting point.
                                            VxAll.Add(new PIGraphVx() { VxUpper = Math.Round(Vx2, 0), Z = item.Zref, VxLower = null, Zabs = Zabs - item.Zref });
                                            VxAll.Add(new PIGraphVx() { VxUpper = Math.Round(Vx2, 0), Z = itemNext.Zref, VxLower = null, Zabs = Zabs - itemNext.Zref });

                                            VxUpperes.Add(new PIGraphVx() { VxUpper = Math.Round(Vx2, 0), Z = item.Zref, VxLower = null, Zabs = Zabs - item.Zref });
                                        }
                                        else
                                        {
                                            VxAll.Add(new PIGraphVx() { VxLower = Math.Round(Vx2, 0), Z = item.Zref, VxUpper = null, Zabs = Zabs - item.Zref });
                                            VxAll.Add(new PIGraphVx() { VxLower = Math.Round(Vx2, 0), Z = itemNext.Zref, VxUpper = null, Zabs = Zabs - itemNext.Zref });

                                            VxLowers.Add(new PIGraphVx() { VxUpper = null, Z = item.Zref, VxLower = Math.Round(Vx2, 0), Zabs = Zabs - item.Zref });
                                        }
                                    }
                                    else
                                    {
                                        // Out-of-range velocities become null points in both VxAll
                                        // and the side list, so the avg branch also sees a gap
                                        // here.
                                        if (Vx == "VxUpper")
                                        {
                                            VxAll.Add(new PIGraphVx() { VxUpper = null, Z = item.Zref, VxLower = null, Zabs = Zabs - item.Zref });
                                            VxUpperes.Add(new PIGraphVx() { VxUpper = null, Z = item.Zref, VxLower = null, Zabs = Zabs - item.Zref });
                                        }
                                        else
                                        {
                                            VxAll.Add(new PIGraphVx() { VxUpper = null, Z = item.Zref, VxLower = null, Zabs = Zabs - item.Zref });
                                            VxLowers.Add(new PIGraphVx() { VxUpper = null, Z = item.Zref, VxLower = null, Zabs = Zabs - item.Zref });
                                        }
                                    }
                                }
                                else
                                {
                                    if (Vx == "VxUpper")
                                    {
                                        VxAll.Add(new PIGraphVx() { VxUpper = null, Z = item.Zref, VxLower = null, Zabs = Zabs - item.Zref });
                                    }
                                    else
                                    {
                                        VxAll.Add(new PIGraphVx() { VxUpper = null, Z = item.Zref, VxLower = null, Zabs = Zabs - item.Zref });
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (Vx == "VxUpper")
                            {
                                VxAll.Add(new PIGraphVx() { VxUpper = null, Z = item.Zref, VxLower = null, Zabs = Zabs - item.Zref });
                            }
                            else
                            {
                                VxAll.Add(new PIGraphVx() { VxUpper = null, Z = item.Zref, VxLower = null, Zabs = Zabs - item.Zref });
                            }
                        }
                    }
                    else
                    {
                        if (Vx == "VxUpper")
                        {
                            VxAll.Add(new PIGraphVx() { VxUpper = null, Z = item.Zref, VxLower = null, Zabs = Zabs - item.Zref });
                        }
                        else
                        {
                            VxAll.Add(new PIGraphVx() { VxUpper = null, Z = item.Zref, VxLower = null, Zabs = Zabs - item.Zref });
                        }
                    }
                }
            }

            // Any avgType other than "avg", including the default null, returns VxAll unchanged.
            if (avgType == "avg")
            {
                var outputData = new ObservableCollection<PIGraphVx>();

                // These are copies, so the closing points appended below leave VxUpperes and
                // VxLowers unchanged.
                ObservableCollection<PIGraphVx> upperValues = new ObservableCollection<PIGraphVx>(VxUpperes);
                ObservableCollection<PIGraphVx> lowerValues = new ObservableCollection<PIGraphVx>(VxLowers);

                if (upperValues.Count == 0 && lowerValues.Count == 0)
                {
                    return new ObservableCollection<PIGraphVx>();
                }

                var lastUp = upperValues.LastOrDefault();
                // A closing point at each side's control Zsensor extends the Z range and is
                // skipped when that row is missing or its Zsensor is 0. The upper closing point
                // has a null value, while the lower one repeats the last lower velocity.
                if (controlPIupper != null && controlPIupper.Zsensor != 0)
                {
                    upperValues.Add(new PIGraphVx() { Z = controlPIupper.Zsensor, VxUpper = null });
                }

                var lastLower = lowerValues.LastOrDefault();
                if (controlPIlower != null && controlPIlower.Zsensor != 0)
                {
                    lowerValues.Add(new PIGraphVx() { Z = controlPIlower.Zsensor, VxLower = lastLower?.VxLower });
                }

                // Zs becomes the distinct union of Z values from both sides, sorted ascending;
                // each consecutive pair defines one output step.
                List<double> Zs = new List<double>();
                foreach (var item in upperValues)
                {
                    if (!Zs.Contains(item.Z))
                    {
                        Zs.Add(item.Z);
                    }
                }
                foreach (var item in lowerValues)
                {
                    if (!Zs.Contains(item.Z))
                    {
                        Zs.Add(item.Z);
                    }

                }
                Zs = Zs.OrderBy(x => x).ToList();
                if (Zs.Count > 0)
                {
                    for (int i = 0; i < Zs.Count; i++)
                    {
                        double ZP = Zs[i];
                        // The last Z has no following value and yields no point, so n distinct Zs
                        // give n - 1 output points.
                        double ZNext = i < Zs.Count - 1 ? Zs[i + 1] : -1;
                        if (ZNext == -1)
                        {
                            break;
                        }

                        // For each step this takes the last point of each side, in list order,
                        // whose Z is below the next step's Z, so a value carries forward until a
                        // newer point replaces it. Both values present are averaged, otherwise
                        // whichever exists is used, otherwise the result is null. Example: upper
                        // 700 and lower 500 at Z 2 with Zs {2, 3} give one point of 600 at Z 2.
                        var P1 = upperValues.LastOrDefault(x => x.Z < ZNext);
                        var P2 = lowerValues.LastOrDefault(x => x.Z < ZNext);
                        double? Vs = null;
                        if (P1 != null && P1.VxUpper != null && P2 != null && P2.VxLower != null)
                        {
                            Vs = (P1.VxUpper + P2.VxLower) / 2;
                        }
                        else
                        {
                            if (P1 != null && P1.VxUpper != null)
                            {
                                Vs = P1.VxUpper;
                            }
                            else if (P2 != null && P2.VxLower != null)
                            {
                                Vs = P2.VxLower;
                            }
                        }
                        // The merged value is stored in VxUpper, and VxLower and Zabs are left
                        // unset.
                        outputData.Add(new Classes.PIGraphVx() { Z = ZP, VxUpper = Vs });
                    }
                }
                return outputData;
            }
            else
            {
                return VxAll;
            }
        }
    }
}
