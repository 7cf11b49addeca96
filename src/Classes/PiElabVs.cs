/*
 * Computes interval velocities from two sensors' seismic samples for one test and derives averaged
 * Vs, G0 and Rho profiles from them. The constructor does all the work: it temporarily selects the
 * test, loads each sensor's samples, status and marker times, turns each pair of consecutive
 * samples into one Vs row via CalcVs, merges both sensors in CalcVsMedia, then runs CalcG0RhoAvg
 * for the merged grid and for each sensor's rows. CalcG0RhoAvg reads VsAvg and Zavg, so
 * CalcVsMedia must run first. Results are read through the Get methods and stay null unless the
 * processing returns exactly two entries.
 */
using Sdmt.BusinessObjects;
using Sdmt.Model;
using Sdmt.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sdmt.Classes
{
    internal class PiElabVs
    {
        internal List<ElabParam> UpElabParam { get; set; }
        internal List<ElabParam> LowElabParam { get; set; }
        internal List<VsAvg> VsAvg { get; set; }
        /// <summary>
        /// Sorted, duplicate-free union of both sensors' row depths plus their closing depths,
        /// built by CalcVsMedia; it is the depth grid for VsAvg and the merged G0 and Rho lists.
        /// </summary>
        private List<double> Zavg { get; set; }
        internal List<G0Avg> G0Avg { get; set; }
        internal List<RhoAvg> RhoAvg { get; set; }
        /// <summary>
        /// Upper sensor's processing result, the first of the two returned entries; its ListZData
        /// supplies the hammer distance per depth and the last saved depth.
        /// </summary>
        private PseudoIntervalProcessing Pu { get; set; }
        /// <summary>
        /// Depth of the last upper ListZData entry with Status 0, or 0 when there is none; 0
        /// suppresses the closing row and the closing depth.
        /// </summary>
        private double LastUpZsensor { get; }
        private double LastLowZsensor { get; }
        /// <summary>
        /// Lower sensor's counterpart of Pu, the second returned entry.
        /// </summary>
        private PseudoIntervalProcessing Pl { get; set; }
        private VpPiElabViewModel VpPiElabViewModel { get; set; }
        /// <summary>
        /// Per-sensor lists for the chosen wave; CalcVs picks the upper or lower set from its
        /// "u"/"l" code.
        /// </summary>
        private List<StatusSismo> StatusListUpper { get; set; }
        private List<StatusSismo> StatusListLower { get; set; }
        private List<MarkerTimeSismo> MrkerTimeListUpper { get; set; }
        private List<MarkerTimeSismo> MarkerTimeListLower { get; set; }
        private List<Campioni> ItemsUp { get; set; }
        private List<Campioni> ItemsLow { get; set; }
        /// <summary>
        /// Refreshed on each CalcG0RhoAvg call and selects how the depth-to-gamma table is built.
        /// </summary>
        private string GammaType { get; set; }
        internal List<Campioni> GetItemsUp()
        {
            return this.ItemsUp;
        }
        internal List<Campioni> GetItemsLow()
        {
            return this.ItemsLow;
        }
        internal List<ElabParam> GetUpElabParam()
        {
            return this.UpElabParam;
        }
        internal List<ElabParam> GetLowElabParam()
        {
            return this.LowElabParam;
        }
        internal List<G0Avg> GetG0Avg()
        {
            return this.G0Avg;
        }
        internal List<RhoAvg> GetRhoAvg()
        {
            return this.RhoAvg;
        }
        internal List<VsAvg> GetVsAvg()
        {
            return this.VsAvg;
        }
        internal List<double> GetZavg()
        {
            return this.Zavg;
        }
        internal List<StatusSismo> GetUpperStatus()
        {
            return this.StatusListUpper;
        }
        internal List<StatusSismo> GetLowerStatus()
        {
            return this.StatusListLower;
        }
        internal List<MarkerTimeSismo> GetUpperMarkerTime()
        {
            return this.MrkerTimeListUpper;
        }
        internal List<MarkerTimeSismo> GetLowerMarkerTime()
        {
            return this.MarkerTimeListLower;
        }
        /// <summary>
        /// Returns the combo's test; when the combo has none, the report's current test is stored
        /// there first, so both agree afterwards.
        /// </summary>
        private Test GetSelectTest()
        {
            Test cp = ReportDataSource.CurrentTest;
            if (MainViewModel.CurrentComboSelectedTest == null)
                MainViewModel.CurrentComboSelectedTest = cp;
            else
                cp = MainViewModel.CurrentComboSelectedTest;

            return cp;
        }
        /// <summary>
        /// wave "S" uses the Vs-specific processing and "S" view models; any other value uses the
        /// general processing with "P" view models. The previously current report test is put back
        /// at the end.
        /// </summary>
        internal PiElabVs(string folderName, string wave)
        {
            var cp = this.GetSelectTest();
            var ct = ReportDataSource.CurrentTest;
            ReportDataSource.SelectTest(cp);

            List<PseudoIntervalProcessing> items = (wave == "S") ? PseudoInterval.GetPIElabVs(null, folderName) : PseudoInterval.GetPIElab(null, folderName);
            // Only an upper and lower pair is processed; any other count leaves every result list
            // null.
            if (items.Count == 2)
            {
                this.Pu = items[0];
                this.LastLowZsensor = 0;
                this.LastUpZsensor = 0;
                // The last Status 0 depth becomes this sensor's closing depth.
                var lastUpSaved = this.Pu.ListZData.LastOrDefault(x => x.Status == 0);
                if (lastUpSaved != null) this.LastUpZsensor = lastUpSaved.Zsensor;

                this.Pl = items[1];
                var lastLowSaved = this.Pl.ListZData.LastOrDefault(x => x.Status == 0);
                if (lastLowSaved != null) this.LastLowZsensor = lastLowSaved.Zsensor;

                VpPiElabViewModel _vpPiElabViewModelUpper = (wave == "S") ? new VpPiElabViewModel("S") : new VpPiElabViewModel("P");
                VpPiElabViewModel _vpPiElabViewModelLower = (wave == "S") ? new VpPiElabViewModel("S") : new VpPiElabViewModel("P");
                if (_vpPiElabViewModelUpper == null) return;
                // Cleared so each retry loop below calls LoadTest at least once.
                _vpPiElabViewModelUpper.ListaCampioni = null;
                _vpPiElabViewModelLower.ListaCampioni = null;
                int i = 0;
                ReportDataSource.GetTestById(folderName);
                // LoadTest is repeated until it sets ListaCampioni, at most 1000 times; if it is
                // still null afterwards, reading listaCampioni below throws.
                while (_vpPiElabViewModelUpper.ListaCampioni == null && i < 1000)
                {
                    _vpPiElabViewModelUpper.LoadTest("u", folderName);
                    i++;
                }
                i = 0;
                while (_vpPiElabViewModelLower.ListaCampioni == null && i < 1000)
                {
                    _vpPiElabViewModelLower.LoadTest("l", folderName);
                    i++;
                }

                this.StatusListUpper = PseudoInterval.GetStatus(_vpPiElabViewModelUpper.MainViewModel, "u", folderName, wave);
                this.StatusListLower = PseudoInterval.GetStatus(_vpPiElabViewModelLower.MainViewModel, "l", folderName, wave);
                this.MrkerTimeListUpper = PseudoInterval.GetMarkerTime(_vpPiElabViewModelUpper.MainViewModel, "u", folderName, wave);
                this.MarkerTimeListLower = PseudoInterval.GetMarkerTime(_vpPiElabViewModelLower.MainViewModel, "l", folderName, wave);
                // Sorting by Zsensor makes neighbouring entries adjacent depths, which is what
                // CalcVs pairs.
                List<Campioni> RawItemsUp = _vpPiElabViewModelUpper.ListaCampioni.listaCampioni.OrderBy(x => x.Zsensor).ToList();
                List<Campioni> RawItemsLow = _vpPiElabViewModelLower.ListaCampioni.listaCampioni.OrderBy(x => x.Zsensor).ToList();
                this.ItemsUp = PseudoInterval.ApplyStatus(RawItemsUp, this.StatusListUpper);
                this.ItemsLow = PseudoInterval.ApplyStatus(RawItemsLow, this.StatusListLower);
                this.UpElabParam = new List<ElabParam>();
                // An exception ends this sensor's rows where it occurred and is logged; the lower
                // sensor is still processed.
                try
                {
                    // Stops one short of the end, so ItemsUp[iUp + 1] always exists: n samples
                    // give n - 1 rows, and 0 or 1 samples give none.
                    for (int iUp = 0; iUp < ItemsUp.Count - 1; iUp++)
                    {
                        var CurrentItem = this.ItemsUp[iUp];
                        var currentItemNext = iUp < this.ItemsUp.Count ? this.ItemsUp[iUp + 1] : null;
                        var tmpItem = new ElabParam() { Id = CurrentItem.Cod };
                        tmpItem.Z = CurrentItem.Zsensor;
                        tmpItem.Vs = this.CalcVs("u", CurrentItem, currentItemNext);
                        this.UpElabParam.Add(tmpItem);
                    }
                }
                catch (Exception ex) { Log.Wl("PiElabVs - Sensore superiore", ex, true, true); }

                this.LowElabParam = new List<ElabParam>();
                try
                {
                    for (int iLow = 0; iLow < this.ItemsLow.Count - 1; iLow++)
                    {
                        var CurrentItem = this.ItemsLow[iLow];
                        var currentItemNext = iLow < this.ItemsLow.Count ? this.ItemsLow[iLow + 1] : null;
                        var tmpItem = new ElabParam() { Id = CurrentItem.Cod };
                        tmpItem.Z = CurrentItem.Zsensor;
                        tmpItem.Vs = this.CalcVs("l", CurrentItem, currentItemNext);
                        this.LowElabParam.Add(tmpItem);
                    }
                }
                catch (Exception ex) { Log.Wl("PiElabVs - Sensore inferiore", ex, true, true); }
                // Runs before the closing rows are appended; CalcVsMedia adds its own closing
                // depths to copies.
                this.CalcVsMedia(this.UpElabParam, this.LowElabParam);
                // With no argument this fills the merged G0Avg and RhoAvg from Zavg and VsAvg.
                this.CalcG0RhoAvg();
                // Adds a row at the last saved depth that repeats the final Vs, with Id one past
                // the last; rows at 1, 2, 3 m and a saved depth of 4 m add a row at 4 m. A null
                // last Id stays null.
                if (this.UpElabParam.Count > 0 && this.LastUpZsensor != 0)
                {
                    var last = this.UpElabParam.Last();
                    this.UpElabParam.Add(new ElabParam() { Z = this.LastUpZsensor, Vs = last.Vs, Id = last.Id + 1 });
                }
                if (this.LowElabParam.Count > 0 && this.LastLowZsensor != 0)
                {
                    var last = this.LowElabParam.Last();
                    this.LowElabParam.Add(new ElabParam() { Z = this.LastLowZsensor, Vs = last.Vs, Id = last.Id + 1 });
                }
                // Writes G0 and Rho into each sensor row except the last, which has no following
                // depth to close its interval.
                this.CalcG0RhoAvg(this.UpElabParam);
                this.CalcG0RhoAvg(this.LowElabParam);

            }
            ReportDataSource.SelectTest(ct);
        }
        /// <summary>
        /// Without a list, rebuilds G0Avg and RhoAvg over Zavg using VsAvg; with a list, uses that
        /// list's depths and Vs and writes into its rows. Each interval to the next depth gets a
        /// thickness-weighted gamma a from CalCGamma; g0 = a / 9.81 * 1000 and ro = a / 9.81 * Vs²
        /// * 0.001, rounded to 5 places, ro null when Vs is null. For a = 18 and Vs = 200, g0 =
        /// 1834.86239 and ro = 73.3945. Exceptions are logged and leave results partly filled.
        /// </summary>
        private void CalcG0RhoAvg(List<ElabParam> elabParam = null)
        {
            try
            {
                var isVsAvg = ReportDataSource.CurrentOptions.VsOptions.PseudoIntervalOptions.IsVsAVerage;
                if (elabParam == null)
                {
                    this.G0Avg = new List<G0Avg>();
                    this.RhoAvg = new List<RhoAvg>();
                }
                var listVsAvg = this.VsAvg;
                var listZAvg = this.Zavg;
                if (elabParam != null)
                {
                    listVsAvg = new List<VsAvg>();
                    listZAvg = new List<double>();
                    foreach (ElabParam _elabParam in elabParam)
                    {
                        listVsAvg.Add(new VsAvg() { Z = _elabParam.Z, Vs = _elabParam.Vs });
                        listZAvg.Add(_elabParam.Z);
                    }
                }
                this.GammaType = Gamma.GammaType();
                List<GammaZ> gammaZ = new List<GammaZ>();
                // The GammaDMT table gets an extra gamma of 17 at depth 0, so it has an entry at
                // the surface.
                if (GammaType == "dmt")
                {
                    GammaDMT gammaDMT = new GammaDMT();
                    gammaZ = gammaDMT.getListGammaZ();
                    gammaZ = gammaZ == null ? new List<GammaZ>() : gammaZ;
                    gammaZ.Add(new GammaZ() { z = 0, gamma = 17 });
                    gammaZ = gammaZ.OrderBy(x => x.z).ToList();
                }
                else if (GammaType == "custom")
                {
                    // Only when Zavg has depths; the first returned gamma is copied to depth 0.
                    // Otherwise gammaZ stays empty.
                    if (Zavg.Count != 0)
                    {
                        gammaZ = Gamma.GetGammaCustom(Zavg);
                        var fltGamma = gammaZ.FirstOrDefault().gamma.Value;
                        gammaZ.Add(new GammaZ() { z = 0, gamma = fltGamma });
                        gammaZ = gammaZ.OrderBy(x => x.z).ToList();
                    }
                }
                else
                {
                    // Any other type derives the table from the merged VsAvg, in the per-sensor
                    // passes as well.
                    Gamma gamma = new Gamma(this.VsAvg);
                    var results = gamma.GammaList;
                    gammaZ = new List<GammaZ>();
                    foreach (var item in results)
                    {
                        gammaZ.Add(new GammaZ() { z = item.Depth, gamma = item.Gamma });
                    }
                }
                // Vs is read by the same index as the depth; the merged VsAvg has one entry fewer
                // than Zavg, matching the skipped last depth.
                for (int i = 0; i < listZAvg.Count; i++)
                {
                    var ziAvg = listZAvg[i];
                    double zNext = i < listZAvg.Count - 1 ? listZAvg[i + 1] : -1;
                    if (zNext != -1)
                    {
                        double a = CalCGamma(ziAvg, zNext, gammaZ);

                        double g0 = Math.Round((a / 9.81 * 1000), 5);
                        double? ro = null;
                        if (listVsAvg[i].Vs != null)
                            ro = Math.Round((a / 9.81 * Math.Pow((double)listVsAvg[i].Vs, 2)) * 0.001, 5);
                        else
                            ro = null;
                        if (elabParam == null)
                        {
                            this.RhoAvg.Add(new RhoAvg() { Z = ziAvg, Rho = g0 });
                            this.G0Avg.Add(new G0Avg() { Z = ziAvg, G0 = ro });
                        }
                        else
                        {
                            elabParam[i].G0 = ro;
                            elabParam[i].Rho = g0;
                        }
                    }
                }
            }
            catch (Exception ex) { Log.W(string.Format("PiElabVs - CalcG0RhoAvg: {0},{1}", ex.Message, ex.StackTrace)); }
        }
        /// <summary>
        /// Thickness-weighted mean gamma between ztop and zbottom. The last entry at or above ztop
        /// is moved to ztop, entries inside the interval are added, and each entry's gamma weights
        /// the distance to the next entry, the last one down to zbottom. Entries (0, 17) and (2,
        /// 19) over 1 to 3 m give (17·1 + 19·1) / 2 = 18.
        /// </summary>
        private double CalCGamma(double ztop, double zbottom, List<GammaZ> gammaList)
        {
            GammaZ gTop = gammaList.LastOrDefault(x => x.z <= ztop);
            gTop.z = ztop;
            var gammasList = gammaList.FindAll(x => x.z >= ztop && x.z <= zbottom);
            if (!gammasList.Contains(gTop)) gammasList.Add(gTop);
            gammasList = gammasList.OrderBy(x => x.z).ToList();
            double h = 0, HxGamma = 0;
            for (int _j = 0; _j < gammasList.Count; _j++)
            {
                var item = gammasList[_j];
                var _current = item;
                var _next = _j < gammasList.Count - 1 ? gammasList[_j + 1] : null;
                if (_next != null)
                {
                    var dz = _next.z.Value - _current.z.Value;
                    var hgamma = (_current.gamma.Value * dz);
                    HxGamma = Math.Round(HxGamma + hgamma, 5);
                    h += dz;
                }
                else
                {
                    var dz = zbottom - _current.z.Value;
                    var hgamma = (_current.gamma.Value * dz);
                    HxGamma += hgamma;
                    h += dz;
                }
            }
            return Math.Round(HxGamma / h, 5);
        }
        /// <summary>
        /// Builds Zavg and one averaged Vs per interval, working on copies so the closing rows stay
        /// out of the callers' lists. For each depth but the last, each sensor contributes its last
        /// row above the next depth; two values are averaged, one is used alone, none gives null.
        /// Upper rows at 1 m (200) and 3 m (240) with a lower row at 2 m (220) give 200 at 1 m and
        /// 210 at 2 m.
        /// </summary>
        private void CalcVsMedia(List<ElabParam> upItemsElab, List<ElabParam> loItemsElab)
        {
            this.VsAvg = new List<VsAvg>();
            try
            {
                Zavg = new List<double>();
                List<ElabParam> upItemsElabForCalcVsAvg = new List<ElabParam>(upItemsElab);
                List<ElabParam> loItemsElabForCalcVsAvg = new List<ElabParam>(loItemsElab);
                // A sensor with no rows gets no closing depth; the other sensor is used alone.
                if (upItemsElabForCalcVsAvg.Count == 0 && loItemsElabForCalcVsAvg.Count == 0) return;
                var lastUpItem = upItemsElabForCalcVsAvg.LastOrDefault();
                if (lastUpItem != null && this.LastUpZsensor != 0)
                    upItemsElabForCalcVsAvg.Add(new ElabParam() { Z = this.LastUpZsensor, Vs = null });
                var lastLowItem = loItemsElabForCalcVsAvg.LastOrDefault();
                if (lastLowItem != null && this.LastLowZsensor != 0)
                    loItemsElabForCalcVsAvg.Add(new ElabParam() { Z = this.LastLowZsensor, Vs = lastLowItem.Vs });
                foreach (var item in upItemsElabForCalcVsAvg)
                {
                    // Exact equality drops a depth shared by both sensors.
                    if (!Zavg.Contains(item.Z))
                        Zavg.Add(item.Z);
                }
                foreach (var item in loItemsElabForCalcVsAvg)
                {
                    if (!Zavg.Contains(item.Z))
                        Zavg.Add(item.Z);
                }

                Zavg = Zavg.OrderBy(x => x).ToList();
                if (Zavg.Count > 0)
                {
                    for (int i = 0; i < Zavg.Count; i++)
                    {
                        var ziAvg = Zavg[i];
                        double zNext = i < Zavg.Count - 1 ? Zavg[i + 1] : -1;

                        if (zNext == -1) break;

                        // Strictly below zNext, so a row exactly at the next depth belongs to the
                        // following interval.
                        var _upItem = upItemsElabForCalcVsAvg.LastOrDefault(x => x.Z < zNext);
                        var _loItem = loItemsElabForCalcVsAvg.LastOrDefault(x => x.Z < zNext);

                        double? _vsAvg = null;
                        if (_upItem != null && _upItem.Vs != null && _loItem != null && _loItem.Vs != null)
                            _vsAvg = (_upItem.Vs + _loItem.Vs) / 2;
                        else if (_upItem != null && _upItem.Vs != null)
                            _vsAvg = _upItem.Vs;
                        else if (_loItem != null && _loItem.Vs != null)
                            _vsAvg = _loItem.Vs;
                        this.VsAvg.Add(new VsAvg() { Z = ziAvg, Vs = _vsAvg });
                    }
                }
            }
            catch (Exception ex) { Log.W(string.Format("PiElabVs - CalcVsMedia: {0},{1}", ex.Message, ex.StackTrace)); }
        }
        /// <summary>
        /// Vs between a sample and the next one. Times come from a marker time stored for the
        /// depth, times 1000, or else the sample's Tmarker; distances combine depth and the hammer
        /// distance d by Pythagoras. With Zsensor 2, Znext 3, d 2 and a 4000 time gap, Rdr =
        /// 3.60555 - 2.82843 = 0.77712 and Vs = 0.77712 / 0.004 ≈ 194.
        /// </summary>
        private double? CalcVs(string sensor, Campioni item, Campioni itemNext)
        {
            var pi = sensor == "u" ? this.Pu : this.Pl;
            var tlStatus = sensor == "u" ? this.StatusListUpper : this.StatusListLower;
            var lstMrkTime = sensor == "u" ? this.MrkerTimeListUpper : this.MarkerTimeListLower;
            var _items = sensor == "u" ? this.ItemsUp : this.ItemsLow;
            // Stays 0 when there is no next sample or no ListZData entry at this depth; otherwise
            // replaced by a value or null.
            double? _vs = 0;
            double markerTimeCurrent = 0;
            double markerTimeNext = 0;
            if (itemNext != null)
            {
                if (lstMrkTime != null && lstMrkTime.Count > 0)
                {
                    MarkerTimeSismo timeCurrent = lstMrkTime.FirstOrDefault(x => x.Zref == item.Zsensor);
                    if (timeCurrent != null)
                        markerTimeCurrent = timeCurrent.MarkerTime * 1000;
                    else
                        markerTimeCurrent = item.Tmarker;
                    MarkerTimeSismo timeNext = lstMrkTime.FirstOrDefault(x => x.Zref == itemNext.Zsensor);
                    if (timeNext != null)
                        markerTimeNext = timeNext.MarkerTime * 1000;
                    else
                        markerTimeNext = itemNext.Tmarker;
                }
                else
                {
                    markerTimeCurrent = item.Tmarker;
                    markerTimeNext = itemNext.Tmarker;
                }
                double d = 0;
                try
                {
                    // No entry at this exact depth returns 0; an exception while reading falls
                    // back to d = 1.
                    Zdata zItem = pi.ListZData.FirstOrDefault(z => z.Zsensor == item.Zsensor);
                    if (zItem != null)
                        d = zItem.HammerDistance;
                    else
                        return _vs;
                }
                catch (Exception) { d = 1; }
                var Rds = Math.Sqrt((item.Zsensor * item.Zsensor) + (d * d));
                var Rdr = Math.Sqrt((item.Znext * item.Znext) + (d * d)) - Rds;
                var ts = markerTimeCurrent;
                var tr = markerTimeNext;
                var num = tr - ts;
                // A non-positive time gap or a result outside 50 to 5000 gives null, which
                // CalcVsMedia treats as missing.
                if (num > 0)
                {
                    var rVs = Rdr / (num / 1000000);
                    if (rVs >= 50 && rVs <= 5000)
                        _vs = Math.Round(rVs, 0);
                    else
                        _vs = null;
                }
                else
                    _vs = null;
            }
            return _vs;
        }
    }
}
