/*
 * Chooses the font size for chart titles. SetFont2 works out which test to size for and maps each
 * configured plot parameter, through MappingTitle, to an index into two parallel title lists:
 * two-line titles with <break> and one-line titles. It takes the widest one-line title and lays
 * out the charts to find the narrowest chart width, capped at 300. It then searches for a font
 * that fits 70% of that width, and retries in wrap mode when the result is below an accepted
 * minimum. The result goes to MainViewModel.TitleFontSize, capped at 18. The remaining helpers
 * size titles per chart box or clamp the size for reports.
 */
using Sdmt.BusinessObjects;
using Sdmt.Classes;
using Sdmt.Helpers;
using Sdmt.Model;
using Sdmt.Model.Chart;
using Sdmt.View.Charts;
using Sdmt.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Telerik.Windows.Controls;

namespace Sdmt.Model.Chart
{
    /// <summary>
    /// One index from MappingTitle, or from a chart's Tag, reads TitleList and NoWrapTitleList in
    /// parallel, so both lists must keep the same order and length (36 entries each).
    /// </summary>
    internal class Titolo
    {
        internal List<string> TitleList { get; set; }
        internal List<string> NoWrapTitleList { get; set; }
        internal double MaxWidthTitle { get; set; }

        /// <summary>
        /// Set by the constructors, 12 by default; the title lists do not depend on it.
        /// </summary>
        private double FontSize { get; set; }
        internal Titolo(double fontSize)
        {
            this.FontSize = fontSize;
            this.SetList();
        }


        internal Titolo()
        {
            this.FontSize = 12;
            this.SetList();
        }

        /// <summary>
        /// Refills both lists. Entry i of TitleList is the same title as entry i of
        /// NoWrapTitleList: &lt;break&gt; marks the line split and &lt;sub&gt; marks subscript text
        /// that FontHelper.MeasureWidth measures smaller. Some titles appear twice (Material Index
        /// at 3 and 7, the SBT profile at 8 and 18), so a slot is identified by its index, not its
        /// text.
        /// </summary>
        internal void SetList()
        {
            TitleList = new List<string>
                 {
                     "Corrected<break>Readings",
                     "Corrected C<break>Reading and U",
                     "Bulk<break>Unit Weight",
                     "Material<break>Index",
                     "Horizontal<break>Stress Index",
                     "Dilatometer<break>Modulus",
                     "Pore Pressure<break>Index",
                     "Material<break>Index",
                     "SBT<sub>DMT</sub><break>Profile",
                     "Constrained<break>Modulus",
                     "Undrained<break>Shear Strength",
                     "Friction<break>Angle",
                     "Horizontal<break>Stress Index",
                     "Shear Wave<break>Velocity",
                     "Overconsolidation<break>Ratio",
                     "Preconsolidation<break>Pressure",
                     "Earth Pressure<break>Coefficient",
                     "Horizontal<break>Effective Stress",
                     "SBT<sub>DMT</sub><break>Profile",
                     "SBT<sub>DMT</sub><break>Chart",
                     "ShearWave<break>Velocity",
                     "Soil<break>Density",
                     "Maximum<break>Shear Modulus",
                     "Compression Wave<break>Velocity",
                     "U",
                     "Shear Wave<break>Velocity (DMT)",
                     "Thrust",
                     "Soil Density (DMT)",
                     "Maximum<break>Shear Modulus (DMT)",
                     "Horizontal<break>Total Stress",
                     "Vertical<break>Total Stress",
                     "Vertical<break>Effective Stress",
                     "Corrected A<break>Readings",
                     "Corrected B<break>Readings",
                     "Corrected C<break>Readings",
                     "Pressure Difference<break>(P<sub>1</sub> - P<sub>0</sub>)",
                 };

            // One-line forms of the same titles in the same order; a few are shortened, such as
            // "Undr. Shear Strength" at index 10.
            NoWrapTitleList = new List<string>
                 {
                     "Corrected Readings",
                     "Corrected C Reading and U",
                     "Bulk Unit Weight",
                     "Material Index",
                     "Horizontal Stress Index",
                     "Dilatometer Modulus",
                     "Pore Pressure Index",
                     "Material Index",
                     "SBT<sub>DMT</sub> Profile",
                     "Constrained Modulus",
                     "Undr. Shear Strength",
                     "Friction Angle",
                     "Horizontal Stress Index",
                     "Shear Wave Velocity",
                     "Overconsolidation Ratio",
                     "Preconsolidation Pressure",
                     "Earth Pressure Coefficient",
                     "Horizontal Effective Stress",
                     "SBT<sub>DMT</sub> Profile",
                     "SBT<sub>DMT</sub> Chart",
                     "ShearWave Velocity",
                     "Soil Density",
                     "Maximum Shear Modulus",
                     "Compression Wave Velocity",
                     "U",
                     "Shear Wave Velocity (DMT)",
                     "Thrust",
                     "Soil Density (DMT)",
                     "Maximum Shear Modulus (DMT)",
                     "Horizontal Total Stress",
                     "Vertical Total Stress",
                     "Vertical Effective Stress",
                     "Corrected A Readings",
                     "Corrected B Readings",
                     "Corrected C Readings",
                     "Pressure Difference (P<sub>1</sub> - P<sub>0</sub>)",
                 };
        }

        /// <summary>
        /// Metodo che misura lo spazio dei grafici parametro per parametro applicando tutti i test possibili
        /// i grafici creati tengono conto del titolo che andrà in ogni grafico, del font e di caratteristiche intrinseche
        /// </summary>
        internal static void SetFont2(double actualWidth, double actualHeight, GraphsViewModel graphsViewModel, bool force2Lines = false, bool isOverlay = false)
        {
            // If any step throws, the exception is logged and TitleFontSize keeps the last value
            // set, which can be the 13 assigned below.
            try
            {
                Test test = ReportDataSource.CurrentTest;

                if(isOverlay)
                {
                    // In overlay mode a new Test with folder name Overlay is used, so the
                    // configuration and view model lookups key on that name.
                    test = new Test {FolderName = "Overlay"};
                }
                else
                {
                    // The combo selection, when there is one, takes precedence over the report's
                    // current test whenever the two differ.
                    if (MainViewModel.CurrentComboSelectedTest != null && ReportDataSource.CurrentTest != MainViewModel.CurrentComboSelectedTest)
                    {
                        test = MainViewModel.CurrentComboSelectedTest;
                    }

                    if(test == null)
                    {
                        test = new Test { FolderName = test.FolderName };
                    }
                }

                // The graphsViewModel argument is replaced here: the registered model for the test
                // is used, or a newly loaded one when none is registered.
                graphsViewModel = MainViewModel.GetGraphsViewModel(test);
                if (graphsViewModel == null)
                {
                    graphsViewModel = new GraphsViewModel();
                    graphsViewModel.LoadTest(test);
                }


                // hasC decides whether P2U gets the "Corrected C Reading and U" title or plain
                // "U".
                bool hasC = graphsViewModel.GraphTest.HasC;
                Log.Wl($"SetFont2 - Test: {test.FolderName}" + "\n" +
                    $"actual Width: {actualWidth} - actual Height: {actualHeight}" + "\n" +
                    $"Force line: {force2Lines}",
                    null, true);

                Configuration configuration = CustomTabDefault.GetConfiguration(test, "");

                // Narrow areas (under 500 wide) need at least 18 for the first result to be
                // accepted, others 12. Below that threshold the wrap retry runs.
                double MinAcceptedFontSize = 12;
                if (actualWidth < 500)
                {
                    MinAcceptedFontSize = 18;
                }

                // Reset before any measuring, so a failure later on leaves 13 in place.
                MainViewModel.TitleFontSize = 13;

                // Two-line titles follow the user's line-number setting unless force2Lines asks
                // for them.
                bool isWrap = (MainViewModel.GraphTitleLineNumber == 2) ? true : false;
                if (force2Lines)
                    isWrap = true;
        
                Log.Wl($"Is wrap: {isWrap}");

                List<string> titles = new List<string>();
                List<string> titlesWrap = new List<string>();

                Titolo titile = new Titolo();

                // Walks every plot of every tab in the entry matching the configuration and folder
                // name. A missing entry throws and is handled by the catch below.
                foreach (JsonTab t in CustomTabDefault.GetCustomPlot(configuration, test).Tests.FirstOrDefault(x => x.ConfigurationName == configuration.ConfigurationName &&
                                     x.TestName == test.FolderName).Tabs)
                {
                    foreach (JsonPlot plot in t.Plots)
                    {
                        // MappingTitle returns 0 for parameters it does not list, so those take
                        // the "Corrected Readings" title. Vp is not skipped here, unlike in the
                        // layout pass, so its title still competes to be the longest.
                        int index = MappingTitle(plot.PlotParam, isOverlay, test, hasC);
                        if (index >=0 )
                        {
                            titlesWrap.Add(titile.TitleList[index]);
                            titles.Add(titile.NoWrapTitleList[index]);
                        }
                    }
                }


                // prendo il testo più lungo per calcolare il rapporto
                string title = titles.OrderByDescending(x => FontHelper.MeasureWidth(x, MinAcceptedFontSize)).FirstOrDefault();

                Log.Wl("Titolo più lungo: " + title, null, true);

                var dimensions = FontHelper.GetDimensions(actualWidth, actualHeight, test, isWrap, isOverlay, titles, titlesWrap);
                // ora prendo il più piccolo width
                double min = dimensions.Count > 0 ? dimensions.Min() : 300;
                if (min > 300) min = 300;
                Log.Wl("Dimensione minima calcolata: " + min.ToString(), null, true);

                // 0.3 reserves 30% of the chart width, so with min 265 the title must fit within
                // 185.5. In wrap mode GetMaxFontSizeToFitWidth drops the offset.
                double offset = 0.3;
                Log.Wl("Dimensione minima ricalibrata: " + min.ToString(), null, true);

                // calcolo il fontsize ottimo
                double minFontSize = 7;
                double fontSize = FontHelper.GetMaxFontSizeToFitWidth(title, min, offset, minFontSize, isWrap);
                Log.Wl($"Dimensione Font calcolata: {fontSize}", null, true);

                // Cleared on every run, so a forced wrap from an earlier call does not carry over.
                MainViewModel.GraphTitleLineNumberForced = false;
                // When the font is too small, titles are forced onto two lines. The flag records
                // this, widths are remeasured, and the search restarts at MinAcceptedFontSize with
                // no offset, so the new result is at least 12 or 18. If the remeasured list is
                // empty, Min throws and the exception is logged, leaving 13.
                if (fontSize < MinAcceptedFontSize)
                {
                    isWrap = true;
                    MainViewModel.GraphTitleLineNumberForced = true;
                    dimensions = FontHelper.GetDimensions(actualWidth, actualHeight, test, isWrap, isOverlay, titles, titlesWrap);
                    min = dimensions.Min();
                    Log.Wl("Dimensione minima ricalcolata: " + min.ToString(), null, true);
                    minFontSize = MinAcceptedFontSize;
                    fontSize = FontHelper.GetMaxFontSizeToFitWidth(title, min, offset, minFontSize, isWrap);
                    Log.Wl($"Dimensione Font ricalcolata: {fontSize}", null, true);
                }

                // Larger results are clamped, so 23 becomes 18.
                if (fontSize > 18)
                {
                    fontSize = 18;
                    Log.Wl("Dimensione Font forzata a : " + fontSize.ToString(), null, true);
                }

                MainViewModel.TitleFontSize = fontSize;
            }
            catch (Exception ex)
            {
                Log.Wl("Titolo.SetFont2", ex, writeLog: true);
            }
        }

        /// <summary>
        /// Maps a plot parameter name to an index into both title lists. Unlisted names return 0.
        /// G0OrG0DMT and VsOrVsDMT also return 0 when neither Vs nor DMT is active. Every branch
        /// returns a value between 0 and 34.
        /// </summary>
        private static int MappingTitle(string par, bool isOverlay, Test test, bool hasC)
        {
            int ind = 0;

            switch (par)
            {
                case "U0":
                    ind = 24;
                    break;

                case "P0P1":
                    ind = 0;
                    break;
                   
                case "P0":
                    ind = 32;
                    break;

                case "P1":
                    ind = 33;
                    break;

                case "P2":
                    ind = 34;
                    break;

                case "P2U":
                    // With a C reading the combined "Corrected C Reading and U" title is used;
                    // without one, plain "U".
                    ind = hasC? 1 : 24;
                    break;

                // GammaVs is the renamed Gamma from VS configurations and shares the Bulk Unit
                // Weight title.
                case "GammaVs":
                case "Gamma":
                    ind = 2;
                    break;

                case "Id":
                    ind = 3;
                    break;

                case "Ud":
                    ind = 6;
                    break;

                case "Kd":
                    ind = 4;
                    break;

                case "Ed":
                    ind = 5;
                    break;

                case "SBTProfile":
                    ind = 8;
                    break;

                case "M":
                    ind = 9;
                    break;

                case "Su":
                    ind = 10;
                    break;

                case "Phi":
                    ind = 11;
                    break;

                case "VsDMT":
                    ind = 25;
                    break;

                case "VsAndVsDMT":
                    ind = 13;
                    break;
                case "G0AndG0DMT":
                    ind = 22;
                    break;
                case "G0OrG0DMT":
                    // In overlay mode the Vs form (22) is used. Otherwise IsVsActive > 0 picks 22,
                    // and IsDmtActive == 1 picks the DMT form (28) only when Vs is inactive.
                    if (isOverlay)
                    {
                        ind = 22;
                    }
                    else
                    {
                        if (test.IsVsActive > 0)
                        {
                            ind = 22;
                        }
                        else if (test.IsDmtActive == 1)
                        {
                            ind = 28;
                        }
                    }
                    break;
                case "VsOrVsDMT":
                    // Same choice as G0OrG0DMT: 13 for overlay or active Vs, 25 for DMT alone, 0
                    // when neither is active.
                    if (isOverlay)
                    {
                        ind = 13;
                    }
                    else
                    {
                        if (test.IsVsActive > 0)
                        {
                            ind = 13;
                        }
                        else if (test.IsDmtActive == 1)
                        {
                            ind = 25;
                        }
                    }
                    break;

                case "Vs":
                    ind = 13;
                    break;
                case "OCR":
                    ind = 14;
                    break;
                case "SigmaP":
                    ind = 15;
                    break;
                case "K0":
                    ind = 16;
                    break;
                case "SigmaTotH":
                    ind = 29;
                    break;
                case "SigmaH":
                    ind = 17;
                    break;
                case "SigmaV":
                    ind = 30;
                    break;
                case "SigmaPrimoV":
                    ind = 31;
                    break;
                // fine gruppo WD

                case "SBTChart":
                    ind = 19;
                    break;
                case "RhoDMT":
                    ind = 27;
                    break;
                case "Rho":
                    ind = 21;
                    break;
                case "G0DMT":
                    ind = 28;
                    break;
                case "G0":
                    ind = 22;
                    break;
                case "Vp":
                    ind = 23;
                    break;
                // fine gruppo VS
            }

            return ind;
        }

        /// <summary>
        /// Adjusts TitleFontSize for reports. With wrap it is capped at FontMaxSizeReportTitlewrap.
        /// Without wrap the final assignment sets it to FontMaxSizeReportTitle whatever the earlier
        /// increment and clamp produced. Outside reports it only logs.
        /// </summary>
        private static void CheckReportMaxFontSize(bool wrap)
        {
            try
            {
                Log.Wl("CheckReportMaxFontSize");

                if (MainViewModel.IsReport && wrap)
                {
                    MainViewModel.TitleFontSize = MainViewModel.TitleFontSize > MainViewModel.FontMaxSizeReportTitlewrap ? MainViewModel.FontMaxSizeReportTitlewrap : MainViewModel.TitleFontSize;
                    Log.Wl("CheckReportMaxFontSize - Report Wrap");
                }
                else if (MainViewModel.IsReport)
                {
                    MainViewModel.TitleFontSize += 2;
                    MainViewModel.TitleFontSize = MainViewModel.TitleFontSize > MainViewModel.FontMaxSizeReportTitle ? MainViewModel.FontMaxSizeReportTitle : MainViewModel.TitleFontSize;
                    MainViewModel.TitleFontSize = MainViewModel.FontMaxSizeReportTitle;
                    Log.Wl("CheckReportMaxFontSize - Report NO Wrap");
                }
                else
                {
                    Log.Wl($"CheckReportMaxFontSize - NO report - is wrap: {wrap} - \nTitle font size: {MainViewModel.TitleFontSize}", writeLog:true);
                }

            }
            catch (Exception ex)
            {
                Log.Wl("CheckReportMaxFontSize", ex, writeLog: true);
            }
            return;
        }

        /// <summary>
        /// Returns one font size per box, in the same order, and rewrites each dim.Text. For each
        /// box the font grows from 7 in whole points until the text is wider than BoxWidth, then
        /// steps back one. Example: text 98 wide at 14 and 105 wide at 15 in a 100 box gives 14;
        /// text already too wide at 7 gives 6. Titles containing "(DMT)" get 3 points less.
        /// </summary>
        private static List<double> SetSizes(List<TitleBoxDim> dimensions, bool isWrap = false)
        {
            List<double> fontList = new List<double>();
            foreach (TitleBoxDim dim in dimensions)
            {
                // elimino a capo da totale
                dim.Text = dim.Text.Replace("\n", " ");

                // FormattedText breaks at the inserted newlines, so a wrapped title is judged by
                // its widest line. Subscript tags are removed, so subscripts are measured at full
                // size here.
                dim.Text = !isWrap ? dim.Text.Replace("<break>", "\n").Replace("<sub>", "").Replace("</sub>", "") : dim.TextWrap.Replace("<break>", "\n").Replace("<sub>", "").Replace("</sub>", "");

                TextBlock txtBlock = new TextBlock(new Run(dim.Text));
                txtBlock.FontSize = 7;

                Boolean fit = true;
                while (fit)
                {
                    // The typeface comes from a default TextBlock, not from the Segoe UI face used
                    // by FontHelper.
                    Typeface typeface = new Typeface(txtBlock.FontFamily, txtBlock.FontStyle, txtBlock.FontWeight, txtBlock.FontStretch);

                    #pragma warning disable CS0618 // Il tipo o il membro è obsoleto
                        FormattedText formattedText = new FormattedText(dim.Text, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, txtBlock.FontSize, Brushes.Black, new NumberSubstitution(), TextFormattingMode.Display);
                    #pragma warning restore CS0618 // Il tipo o il membro è obsoleto

                    if (formattedText.Width > dim.BoxWidth)
                    {
                        fit = false;
                        txtBlock.FontSize -= 1;
                    }
                    else
                    {
                        txtBlock.FontSize += 1;
                    }
                }
                
                if (dim.Text.Contains("(DMT)"))
                {
                    txtBlock.FontSize = txtBlock.FontSize - 3;
                }

                fontList.Add(txtBlock.FontSize);
            }

            return fontList;
        }

        /// <summary>
        /// Lays out each tab's charts like FontHelper.GetDimensions but returns a TitleBoxDim per
        /// chart, holding its one-line and wrapped title and its usable box width. When wrapping is
        /// forced, both texts come from the two-line list. Otherwise the report or screen
        /// line-number setting picks one-line or two-line text for Text.
        /// </summary>
        private static List<TitleBoxDim> getDimensions(double actualWidth, double actualHeight, GraphsViewModel graphsViewModel, bool force2Lines, bool isOverlay)
        {
            List<TitleBoxDim> dimensions = new List<TitleBoxDim>();
            try
            {
                Log.Wl("getDimensions");

                new Tab();

                System.Windows.Forms.Screen myScreen = System.Windows.Forms.Screen.PrimaryScreen;
                int screenWidth = myScreen.Bounds.Width;
                int screenHeight = myScreen.Bounds.Height;

                Log.Wl("Screen Width: " + screenWidth.ToString() + " - Screen Height: " + screenHeight.ToString());

                //manage Wrap title
                Titolo titile = new Titolo();
                List<string> titles;
                List<string> titlesWrap;

                if (MainViewModel.IsReport && !MainViewModel.GraphTitleLineNumberForced)
                {
                    titles = (MainViewModel.ReporTitleLineNumber == 1) ? titile.NoWrapTitleList : titile.TitleList;
                    titlesWrap = titile.TitleList;
                }
                else if (!MainViewModel.GraphTitleLineNumberForced)
                {
                    titles = (MainViewModel.GraphTitleLineNumber == 1) ? titile.NoWrapTitleList : titile.TitleList;
                    titlesWrap = titile.TitleList;
                }
                else
                {
                    titles = titile.TitleList;
                    titlesWrap = titile.TitleList;
                }

                // Reports and screen use separate offsets; the chosen offset is the fraction of
                // chart width kept free of title text.
                double TitleOffset = MainViewModel.IsReport ? MainViewModel.ReportTitleOffset : MainViewModel.TitleOffset;
                Log.Wl("OffSet: " + TitleOffset.ToString());

                List<GraphList> graphList = new List<GraphList>();

                bool VsDMT = ReportDataSource.CurrentOptions.VsOptions.ShowVsDMT;

                Test test;
                // SelectTestForPlot takes precedence over the combo selection.
                if (MainViewModel.SelectTestForPlot != null)
                {
                    test = MainViewModel.SelectTestForPlot;
                }
                else
                {
                    test = MainViewModel.CurrentComboSelectedTest;
                }
                
                if (test != null)
                {
                    // When a test is found, a newly loaded view model replaces the argument.
                    graphsViewModel = new GraphsViewModel();
                    graphsViewModel.LoadTest(test);
                }
                Log.Wl("Test: "+ test.FolderName);

                Configuration configuration = CustomTabDefault.GetConfiguration(test, "");
                foreach (JsonTab t in CustomTabDefault.GetCustomPlot(configuration, test).Tests.FirstOrDefault(x => x.ConfigurationName == configuration.ConfigurationName &&
                                     x.TestName == test.FolderName).Tabs)
                {
                    graphList = new List<GraphList>();
                    foreach (JsonPlot plot in t.Plots)
                    {
                        if (plot.PlotParam == "Vp") continue;
                        if(plot.PlotParam == "Gamma" && !configuration.ConfigurationName.Contains("DMT") && configuration.ConfigurationName.Contains("VS"))
                        {
                            plot.PlotParam = "GammaVs";
                        }

                        // In overlay mode the SBT profile is sized as Id, as in
                        // FontHelper.GetDimensions.
                        if(plot.PlotParam == "SBTProfile" & isOverlay)
                        {
                            plot.PlotParam = "Id";
                        }

                        // SBTProfileLegend entries from the configuration get no chart here, and
                        // unlike FontHelper.GetDimensions no legend entry is added.
                        if (plot.PlotParam != "SBTProfileLegend")
                        {
                            graphList.Add(new GraphList
                            {
                                PlotParam = plot.PlotParam,
                                TabTitle = t.TabTitles,
                                PlotType = plot.PlotType,
                                DotSize = plot.DotSize,
                                LineThickness = plot.LineThickness
                            });
                        }

                    }

                    CustomChart chartLayout = new CustomChart(graphsViewModel, isOverlay, graphList, "titleSize", actualWidth, actualHeight);

                    chartLayout.Measure(new Size(actualWidth, actualHeight));
                    chartLayout.Arrange(new Rect(0, 0, actualWidth, actualHeight));
                    chartLayout.UpdateLayout();

                    foreach (Telerik.Windows.Controls.RadCartesianChart item in chartLayout.ChildrenOfType<Telerik.Windows.Controls.RadCartesianChart>().ToList())
                    {
                        TitleBoxDim dim = new TitleBoxDim();
                        dim = new TitleBoxDim();

                        // Each chart's Tag holds its title index; a missing or non-int Tag gives
                        // 0.
                        int index = (((FrameworkElement)item).Tag as int?).GetValueOrDefault();

                        // The corrected C chart uses its listed title only when the test has a C
                        // reading, otherwise plain "U".
                        if (((System.Windows.FrameworkElement)item).Name != "ChartCorrectedCReadings")
                        {
                            dim.Text = titles[index];
                            dim.TextWrap = titlesWrap[index];
                        }
                        else
                        {
                            dim.Text = MainViewModel.HasC? titles[index] : "U";
                            dim.TextWrap = MainViewModel.HasC? titlesWrap[index] : "U";
                        }

                        // Example: a 250-wide chart with offset 0.3 gives a box 175 wide.
                        dim.BoxWidth = item.ActualWidth * (1 - TitleOffset);

                        dimensions.Add(dim);
                    }
                }

                return dimensions;
            }
            catch (Exception ex)
            {
                // On failure the boxes built so far are returned.
                Log.Wl("getDimensions" ,ex, writeLog: true);
                _ = ex.Message;
                return dimensions;
            }
        }

   
    }

    /// <summary>
    /// Pairs a name with a width value.
    /// </summary>
    internal class TitName
    {
        public string Name { get; set; }
        public double width { get; set; }
        public TitName()
        {

        }
    }

}
