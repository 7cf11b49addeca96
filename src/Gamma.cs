/*
 * Builds a depth-to-unit-weight profile and answers GetYz queries against it. Each constructor
 * fills GammaList from a different source: an explicit list copied as given, velocities converted
 * by 8.32·log10(Vs) − 1.61·log10(z), or, for the custom type, values interpolated from the current
 * test's own gamma list. The velocity-based constructors make the combo-selected test current
 * through ReportDataSource and then switch back. GammaType and GetGammaCustom read
 * ReportDataSource.CurrentTest, so the switch decides which test they see. GetYz either takes the
 * DMT-derived weights held on MainViewModel or interpolates GammaList, with the method field
 * choosing how depths outside the listed range are filled.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Sdmt.Model;
using Sdmt.ViewModel;
using Sdmt.BusinessObjects;
using Sdmt.Classes;

namespace Sdmt
{
    public class Gamma
    {
        /// <summary>
        /// Stays 0 unless the GammaData constructor receives a nonempty list, which sets it to 2;
        /// GetYz switches on it and Calculate reports whether it differs from 2.
        /// </summary>
        private int method;
        /// <summary>
        /// Prefers the test chosen in the main combo; when nothing is chosen yet it stores the
        /// current report test as the selection, so later calls resolve to the same test.
        /// </summary>
        private Test GetSelectTest()
        {
            Test test = ReportDataSource.CurrentTest;
            if (MainViewModel.CurrentComboSelectedTest == null)
            {
                MainViewModel.CurrentComboSelectedTest = test;
            }
            else
            {
                test = MainViewModel.CurrentComboSelectedTest;
            }
            return test;
        }
        #region Constructors

        /// <summary>
        ///     Button Gamma
        /// </summary>
        public Gamma(GammaData gammaData, double gammaTop)
        {
            GammaTop = gammaTop;
            GammaList = new List<GammaItem>();
            // Only a nonempty list switches method to 2; with a null or empty list GammaList stays
            // empty and method stays 0, so the non-DMT path of GetYz returns 0.
            if (gammaData != null && gammaData.GammaList != null && gammaData.GammaList.Any())
            {
                method = 2;
                foreach (GammaItem item in gammaData.GammaList)
                {
                    // Each entry is copied into a new GammaItem, so the profile does not share
                    // item objects with gammaData.
                    GammaList.Add(new GammaItem() { Depth = item.Depth, Gamma = item.Gamma });
                }
            }
        }

        /// <summary>
        ///     Tabella Vs-Media
        /// </summary>
        public Gamma(List<ElabTIMainListItem> vsList, double gammaTop)
        {
            // The backup is read after GetSelectTest, which may itself have stored the current
            // test as the combo selection; the switch must happen before GammaType and
            // GetGammaCustom, which both read ReportDataSource.CurrentTest.
            Test selectedTest = GetSelectTest();
            Test backupTest = ReportDataSource.CurrentTest;
            ReportDataSource.SelectTest(selectedTest);
            GammaTop = gammaTop;
            GammaList = new List<GammaItem>();
            string gammaType = Gamma.GammaType();
            // solo per calcolo custom
            List<double> depths = new List<double>();
            // A null vsList goes to the else branch, which also skips null, so GammaList ends up
            // empty whatever the type.
            if (vsList != null && gammaType == "custom")
            {
                foreach (ElabTIMainListItem item in vsList)
                {
                    depths.Add(item.ZRef);
                }

                // GetGammaCustom returns one entry per depth, interpolated from the selected
                // test's stored gamma list rather than from the velocities.
                foreach (GammaZ valueGamma in GetGammaCustom(depths))
                {
                    if (valueGamma.z != null)
                    {
                        if (valueGamma.gamma != null)
                        {
                            GammaList.Add(new GammaItem() { Depth = valueGamma.z.Value, Gamma = valueGamma.gamma.Value });
                        }
                    }
                }
            }
            else
            {
                if (vsList != null)
                {
                    foreach (ElabTIMainListItem item in vsList)
                    {
                        GammaItem gammaItem = new GammaItem() { Depth = item.ZRef };
                        // Example: VsMedia 200 and ZRef 10 give 8.32·2.30103 − 1.61·1 ≈ 17.53. A
                        // null VsMedia stores 0, which GetYz ignores because it only looks at
                        // positive gammas.
                        gammaItem.Gamma = item.VsMedia != null
                            ? 8.32 * Math.Log10((double)item.VsMedia) - 1.61 * Math.Log10(item.ZRef)
                            : 0;
                        GammaList.Add(gammaItem);
                    }
                }
            }
            // Puts back the test that was current before the constructor switched to the
            // combo-selected one.
            ReportDataSource.SelectTest(backupTest);
        }

        public Gamma(List<ElabParam> elabParam)
        {
            Test selectedTest = GetSelectTest();
            Test backupTest = ReportDataSource.CurrentTest;
            ReportDataSource.SelectTest(selectedTest);
            GammaList = new List<GammaItem>();
            if (elabParam != null)
            {
                foreach (ElabParam item in elabParam)
                {
                    GammaItem gammaItem = new GammaItem() { Depth = item.Z };
                    // Same velocity-to-weight relation as the Vs-Media constructor, using Z and
                    // Vs; a null Vs stores 0.
                    gammaItem.Gamma = item.Vs != null ? 8.32 * Math.Log10((double)item.Vs) - 1.61 * Math.Log10(item.Z) : 0;
                    GammaList.Add(gammaItem);
                }
            }
            ReportDataSource.SelectTest(backupTest);
        }

        public Gamma(List<VsAvg> Vs)
        {
            Test selectedTest = GetSelectTest();
            Test backupTest = ReportDataSource.CurrentTest;
            ReportDataSource.SelectTest(selectedTest);
            GammaList = new List<GammaItem>();
            if (Vs == null)
            {
                return;
            }

            for (int i = 0; i < Vs.Count; i++)
            {
                GammaItem gammaItem = new GammaItem() { Depth = Vs[i].Z };

                // Each item is converted with the same relation; an item whose Vs is null gets
                // Gamma 0 so it is skipped by GetYz.
                if (Vs != null && Vs[i].Vs != null)
                {
                    gammaItem.Gamma = 8.32 * Math.Log10((double)Vs[i].Vs) - 1.61 * Math.Log10(Vs[i].Z);
                }
                else
                {
                    gammaItem.Gamma = 0;
                }

                GammaList.Add(gammaItem);
            }
            ReportDataSource.SelectTest(backupTest);
        }
        #endregion

        internal List<GammaItem> GammaList { get; set; }
        private double GammaTop { get; set; }

        /// <summary>
        /// True for every profile not built from an explicit nonempty gamma list.
        /// </summary>
        public bool Calculate
        {
            get
            {
                return method != 2;
            }
        }

        /// <summary>
        /// Looks the soil index up in Constants.SoilGamma; any index outside the array yields 0
        /// rather than throwing.
        /// </summary>
        public double GetValue(int soil)
        {
            if (soil < 0 || soil >= Constants.SoilGamma.Length)
            {
                return 0;
            }
            else
            {
                return Constants.SoilGamma[soil];
            }
        }

        /// <summary>
        /// Chooses the weight source for the current test: "custom" when StrGamma is "Custom",
        /// otherwise "dmt" when IsDmtActive is 1, otherwise "vs".
        /// </summary>
        internal static string GammaType()
        {
            try
            {
                Test test = ReportDataSource.CurrentTest;
                if (test.StrGamma == "Custom")
                {
                    return "custom";
                }
                else if (test.IsDmtActive == 1)
                {
                    return "dmt";
                }
                else
                {
                    return "vs";
                }
            }
            catch (Exception ex)
            {
                // Logs and returns an empty string, which matches none of the three labels, so
                // callers comparing against "custom" take their non-custom branch.
                Log.Wl("Errore in GammaType", ex, true, true);
                return "";
            }
        }

        /// <summary>
        /// Returns the unit weight at a depth, or 0 when no source gives one. The DMT path applies
        /// only when the current test has DMT active, flagGammaDMT is true and
        /// MainViewModel.GammaDMT is set; every other case interpolates GammaList.
        /// </summary>
        public double GetYz(double depth, bool flagGammaDMT = true)
        {
            double result = 0;
            Test currentTest = ReportDataSource.CurrentTest;
            // While the DMT's own unit weights are worked out (GammaDMT is then null) the profile
            // gives them, so that processing doesn't ask for its own result.
            GammaDMT gammaDMT = currentTest.IsDmtActive == 1 && flagGammaDMT ? MainViewModel.GammaDMT : null;
            if (gammaDMT != null)
            {
                ApplicationOptions options = new ApplicationOptions();
                // A new ApplicationOptions is read on each call; only its DMT step is used, to
                // judge whether the next DMT reading is close enough.
                double step = options.DmtOptions.Step;
                //Se la depth corrisponde ad un gamma non-nullo, lo restituisco, altrimenti calcolo in base a quello piu' vicino
                double? gamma = gammaDMT.Getgamma(depth);
                if (gamma != null)
                {
                    result = (double)gamma;
                }
                else
                {
                    // Example: depth 1.0 and step 0.2 give 1.2. With the next DMT depth at 1.1,
                    // 1.2 > 1.1, so the next reading is used.
                    double dmtDepth = depth + step;
                    double? nextDepth = gammaDMT.getNextDepth(depth);
                    bool useList = true;
                    if (nextDepth != null && dmtDepth > nextDepth)
                    {
                        useList = false;
                        double? nextGamma = gammaDMT.Getgamma((double)nextDepth);
                        if (nextGamma != null)
                        {
                            // Scales the next reading linearly by depth ratio, e.g. next gamma 18
                            // at 1.1 gives 18·1.0/1.1 ≈ 16.36 at depth 1.0.
                            result = (double)(nextGamma * depth / nextDepth);
                        }
                        else
                        {
                            useList = true;
                        }
                    }

                    // Reached when there is no next DMT depth, it lies beyond one step, or its
                    // gamma is null.
                    if (useList)
                    {
                        // Unlike the non-DMT path, this match compares depths exactly without
                        // rounding and does not interpolate, so any other depth gives 0.
                        GammaItem gammaItem = GammaList.FirstOrDefault(x => x.Depth == depth && x.Gamma > 0);
                        if (gammaItem != null)
                        {
                            result = gammaItem.Gamma;
                        }
                        else
                        {
                            result = 0;
                        }
                    }

                }
            }
            else
            {
                // With no positive gamma in the list the result stays 0; entries stored as 0 for
                // missing velocities are invisible to all the lookups below.
                if (GammaList.Where(x => x.Gamma > 0).Any())
                {
                    // These are the nearest points only when GammaList is in ascending depth
                    // order. Since before.Depth ≤ depth < after.Depth, the interpolation
                    // denominators below are always positive.
                    GammaItem before = GammaList.LastOrDefault(x => x.Depth <= depth && x.Gamma > 0);
                    GammaItem after = GammaList.FirstOrDefault(x => x.Depth > depth && x.Gamma > 0);
                    // Rounding to three decimals treats 2.0004 and 2.0 as the same depth, so a
                    // near-exact hit returns the stored value.
                    if (before != null && Math.Round(before.Depth, 3) == Math.Round(depth, 3))
                    {
                        result = before.Gamma;
                    }
                    else
                    {
                        switch (method)
                        {
                            // Shallower than every positive entry takes the first one, deeper than
                            // all takes the last one. In between, it interpolates linearly: before
                            // (2, 18) and after (4, 20) at depth 3 give 0.5·2 + 18 = 19.
                            case 0:
                                if (before == null)
                                {
                                    result = GammaList.First(x => x.Gamma > 0).Gamma;
                                }
                                else if (after == null)
                                {
                                    result =
                                        GammaList.Last(x => x.Gamma > 0)
                                            .Gamma;

                                }
                                else
                                {
                                    result = ((depth - before.Depth) / (after.Depth - before.Depth) * (after.Gamma - before.Gamma)) +
                                             before.Gamma;
                                }

                                break;
                            // Like case 0 except that past the deepest positive entry GammaTop
                            // wins when it is positive.
                            case 1:
                                if (before == null)
                                {
                                    result = GammaList.First(x => x.Gamma > 0).Gamma;
                                }
                                else if (after == null)
                                {
                                    if (GammaTop > 0)
                                    {
                                        result = GammaTop;
                                    }
                                    else
                                    {
                                        result = GammaList.Last(x => x.Gamma > 0).Gamma;
                                    }
                                }
                                else
                                {
                                    result = ((depth - before.Depth) / (after.Depth - before.Depth) * (after.Gamma - before.Gamma)) +
                                             before.Gamma;

                                }
                                break;

                            // Profiles from an explicit gamma list; the first-, last- and
                            // interpolated values follow the same rules as case 0.
                            case 2:
                                if (GammaList.Count == 0)
                                {
                                    result = 17;
                                }
                                else if (before == null)
                                {
                                    result = GammaList.First(x => x.Gamma > 0).Gamma;
                                }
                                else if (after == null)
                                {
                                    result = GammaList.Last(x => x.Gamma > 0).Gamma;
                                }
                                else
                                {
                                    result = ((depth - before.Depth) / (after.Depth - before.Depth) * (after.Gamma - before.Gamma)) +
                                            before.Gamma;

                                }

                                break;
                            default:
                                break;
                        }
                    }
                }
            }

            return result;
        }

        #region public
        /// <summary>
        /// Gives one GammaZ for each requested depth, derived from the current test's own gamma
        /// list by the same exact-match, clamp and interpolation rules as GetYz case 0. When that
        /// list has no positive entry, 17 is used.
        /// </summary>
        internal static List<GammaZ> GetGammaCustom(List<double> zAvg)
        {
            List<GammaZ> gammaList = new List<GammaZ>();
            // Reads whichever test is current, so callers select the intended test first, as the
            // Vs-Media constructor does.
            ObservableCollection<GammaItem> gammaExist = ReportDataSource.CurrentTest.Gamma.GammaList;
            foreach (double depth in zAvg)
            {
                GammaItem before = gammaExist.LastOrDefault(x => x.Depth <= depth && x.Gamma > 0);
                GammaItem after = gammaExist.FirstOrDefault(x => x.Depth > depth && x.Gamma > 0);
                if (before != null && Math.Round(before.Depth, 3) == Math.Round(depth, 3))
                {
                    // An exact match keeps the stored entry's depth, not the requested one.
                    gammaList.Add(new GammaZ { z = before.Depth, gamma = before.Gamma });
                }
                else
                {
                    double result = 17;
                    if (!gammaExist.Any(x => x.Gamma > 0))
                    {
                        result = 17;
                    }
                    else if (before == null)
                    {
                        result = gammaExist.First(x => x.Gamma > 0).Gamma;
                    }
                    else if (after == null)
                    {
                        result = gammaExist.Last(x => x.Gamma > 0).Gamma;
                    }
                    else
                    {
                        result = ((depth - before.Depth) / (after.Depth - before.Depth) * (after.Gamma - before.Gamma)) +
                                 before.Gamma;

                    }

                    // Every non-matching depth still gets an entry, so the output list has the
                    // same length as zAvg.
                    gammaList.Add(new GammaZ { z = depth, gamma = result });
                }
            }

            return gammaList;
        }
        #endregion
    }
}
