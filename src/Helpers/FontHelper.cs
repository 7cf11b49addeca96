/*
 * Measures chart widths and text widths so that chart titles can get a font size that fits.
 * GetDimensions builds each tab's charts off-screen from the test's custom plot configuration,
 * forces a layout pass at the given size and collects the actual width of every Telerik cartesian
 * chart. Titolo.SetFont2 passes the narrowest of those widths and the longest title to
 * GetMaxFontSizeToFitWidth, which binary-searches for the largest font whose Segoe UI width fits.
 * MeasureWidth handles titles with <sub> markup by adding up the widths of the plain runs and the
 * smaller subscript runs. Glifo turns a character code into a black Path, and Help formats a
 * double with a fixed number of decimals.
 */
using Sdmt.BusinessObjects;
using Sdmt.Model;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Documents;
using Telerik.Windows.Controls;
using Sdmt.ViewModel;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using Sdmt.Classes;
using Sdmt.View.Charts;
using Configuration = Sdmt.Model.Configuration;

namespace Sdmt.Helpers
{
    internal static class FontHelper
    {
        /// <summary>
        /// Returns one width per RadCartesianChart laid out, across all tabs of the matching test
        /// entry, in tab order. Any exception is logged and the widths gathered so far are
        /// returned, which can be an empty list. This includes the case where no entry matches the
        /// configuration and folder name, since mp is then null.
        /// </summary>
        internal static List<double> GetDimensions(double actualWidth, double actualHeight, Sdmt.Model.Test test, bool isWrap, bool isOverlay, List<string> titles, List<string> titlesWrap)
        {
            List<double> dimensions = new List<double>();
            try
            {
                Log.Wl("GetDimensions");

                Configuration configuration = CustomTabDefault.GetConfiguration(test, "");

              // Picks the entry whose configuration name and test name match this configuration
              // and the test's folder name; FirstOrDefault yields null when none matches.
              JsonTest mp = CustomTabDefault.GetCustomPlot(configuration, test)
                        .Tests.FirstOrDefault(x => x.ConfigurationName == configuration.ConfigurationName && x.TestName == test.FolderName);


                // Reuses the view model already registered for this test; when there is none, a
                // new one is created and loaded so the charts have data to lay out.
                GraphsViewModel graphsViewModel = MainViewModel.GetGraphsViewModel(test);

                if (graphsViewModel == null)
                {
                    graphsViewModel = new GraphsViewModel();
                    graphsViewModel.LoadTest(test);
                }

                foreach (JsonTab t in mp.Tabs)
                {
                  var graphList = new List<GraphList>();
                  foreach (JsonPlot plot in t.Plots)
                  {
                      // Vp plots get no chart here, so they add no width.
                      if (plot.PlotParam == "Vp") continue;
                      if (!isOverlay)
                      {
                          // In configurations whose name contains VS but not DMT, Gamma is renamed
                          // GammaVs. The new name is written back into the plot object itself, not
                          // into a copy.
                          if (plot.PlotParam == "Gamma" && !configuration.ConfigurationName.Contains("DMT") && configuration.ConfigurationName.Contains("VS"))
                          {
                              plot.PlotParam = "GammaVs";
                          }

                          GraphList g = new GraphList
                          {
                              PlotParam = plot.PlotParam,
                              TabTitle = t.TabTitles,
                              ColorPoints = plot.ColorPoints,
                              PlotType = plot.PlotType,
                              DotSize = plot.DotSize,
                              LineThickness = plot.LineThickness
                          };
                          graphList.Add(g);

                          // Inzio Aggiunta linea
                          if (plot.PlotParam == "SBTProfile")
                          {
                              // An SBT profile is followed by an extra SBTProfileLegend entry with
                              // the same plot type and sizes but no ColorPoints, so the legend is
                              // laid out next to it and adds its own width.
                              GraphList gSBTDMTLegend = new GraphList
                              {
                                  PlotParam = "SBTProfileLegend",
                                  TabTitle = t.TabTitles,
                                  PlotType = plot.PlotType,
                                  DotSize = plot.DotSize,
                                  LineThickness = plot.LineThickness
                              };
                              graphList.Add(gSBTDMTLegend);
                          }
                          // Fine aggiunta linea
                      }
                      else
                      {
                          // solo in caso di overlay, non plotto il grafico del profilo SBT
                          if (plot.PlotParam != "SBTProfile")
                          {
                              if (plot.PlotParam == "Gamma" && !configuration.ConfigurationName.Contains("DMT") && configuration.ConfigurationName.Contains("VS"))
                              {
                                  plot.PlotParam = "GammaVs";
                              }

                              graphList.Add(new GraphList
                              {
                                  PlotParam = plot.PlotParam,
                                  TabTitle = t.TabTitles,
                                  ColorPoints = plot.ColorPoints,
                                  PlotType = plot.PlotType,
                                  DotSize = plot.DotSize,
                                  LineThickness = plot.LineThickness
                              });

                          }
                          else
                          {
                              // Keeping an entry for the SBT profile leaves the tab with the same
                              // number of chart slots, so the widths of the other charts come out
                              // as they would with the profile in place.
                              graphList.Add(new GraphList
                              {
                                  PlotParam = "Id", // indice del materiale = fittizio, mi serve solo per eseguire il calcolo del titolo
                                  TabTitle = t.TabTitles,
                                  ColorPoints = false,
                                  PlotType = plot.PlotType,
                                  DotSize = plot.DotSize,
                                  LineThickness = plot.LineThickness
                              });
                          }
                      }
                  }

                  // ora para tutti i grafici nella collezione di chart
                  CustomChart chartLayout = new CustomChart(graphsViewModel, isOverlay, graphList, "titleSize", actualWidth, actualHeight);

                  // Measure, Arrange and UpdateLayout run a synchronous layout at the requested
                  // size on an element that is never shown. Without them, the child charts'
                  // ActualWidth would stay 0.
                  chartLayout.Measure(new Size(actualWidth, actualHeight));
                  chartLayout.Arrange(new Rect(0, 0, actualWidth, actualHeight));
                  chartLayout.UpdateLayout();

                  // ChildrenOfType walks the visual tree, so each cartesian chart nested anywhere
                  // in the layout adds one width, in tree order.
                  foreach (Telerik.Windows.Controls.RadCartesianChart item in chartLayout.ChildrenOfType<Telerik.Windows.Controls.RadCartesianChart>().ToList())
                  {
                      dimensions.Add(item.ActualWidth);
                  }
                }
            }
            catch (Exception ex)
            {
                Log.Wl("GetDimensions", ex);
            }
            return dimensions;
        }

        /// <summary>
        /// Binary search between minFontSize and 500 for the largest size at which text fits in
        /// actualWidth × (1 − offset). The text is measured with any &lt;sub&gt; tags left in as
        /// literal characters. Example: width 265 and offset 0.3 give maxWidth 185.5; the first
        /// probe is (7 + 500) / 2 = 253.5, which is too wide, so the upper bound becomes 253.4. The
        /// search continues until the bounds cross. If even minFontSize does not fit, minFontSize
        /// is returned.
        /// </summary>
        internal static double GetMaxFontSizeToFitWidth(string text, double actualWidth, double offset, double minFontSize, bool wrap)
        {
            // In caso di wrap non devo applicare l'offset
            if(wrap)
            {
                offset = 0;
            }
            
            double maxWidth = actualWidth * (1 - offset);
            double step = 500;
            double result = minFontSize;

            try
            {
                Log.Wl("GetMaxFontSizeToFitWidth");
                
                // Each probe halves the range, and the 0.1 nudges make the bounds cross, so the
                // loop ends after about a dozen probes.
                while (minFontSize <= step)
                {
                    double test = (minFontSize + step) / 2;
                    //calcolo della larghezza dello string dato il font

                    if (MeasureStringWidth(text, test) <= maxWidth)
                    {
                        result = test;
                        minFontSize = test + 0.1;
                    }
                    else
                    {
                        step = test - .1;
                    }
                }
                
            }
            catch (Exception ex)
            {
                Log.Wl("GetMaxFontSizeToFitWidth", ex);
            }
            // Rounding up can return a size up to one point above the last size that fitted.
            return Math.Ceiling(result);
        }

        /// <summary>
        /// Width of the text on one line in Segoe UI at fontSize, using display formatting mode.
        /// </summary>
        private static double MeasureStringWidth(string text, double fontSize)
        {
            FormattedText formattedText = new FormattedText(text, System.Globalization.CultureInfo.CurrentCulture,
                System.Windows.FlowDirection.LeftToRight, new Typeface("Segoe UI"), fontSize, Brushes.Black, new NumberSubstitution(),
                TextFormattingMode.Display);
            return formattedText.Width;
        }

        /// <summary>
        /// Returns a boxed double: the width of the text, with each &lt;sub&gt;…&lt;/sub&gt; run
        /// measured at 70% of minFontSize and all other text at full size. Example: for
        /// "SBT&lt;sub&gt;DMT&lt;/sub&gt; Profile" the single match gives the width of "SBT" at
        /// full size plus "DMT" at 0.7 × size; the unmatched tail " Profile" is added afterwards at
        /// full size.
        /// </summary>
        internal static object MeasureWidth(string text, double minFontSize)
        {
            double result = 0;
            string pattern = @"(.*?)<sub>(.*?)<\/sub>";

            // Find matches
            MatchCollection matches = Regex.Matches(text, pattern);

            // Token
            int stingtreated = 0;
            if (matches.Count == 0)
            {
                return MeasurePlainTextWidth(text, minFontSize);
            }
            else
            {
                // Process matches
                foreach (Match match in matches)
                {
                    // Parte non sottoscritta
                    string nonScript = match.Groups[1].Value;
                    result += MeasurePlainTextWidth(nonScript, minFontSize);

                    // Parte in pedice
                    string subscript = match.Groups[2].Value;
                    result += MeasurePlainTextWidth(subscript, minFontSize * 0.7);
                    stingtreated += match.Length;
                }
                // Matches are contiguous because the leading lazy group takes in all text since
                // the previous match. The summed match lengths therefore mark where the untagged
                // tail starts.
                if (stingtreated < text.Length)
                {
                    string remainingText = text.Substring(stingtreated);
                    result += FontHelper.MeasurePlainTextWidth(remainingText, minFontSize);

                }
                return result;
            }
        }

        /// <summary>
        /// Null or empty text measures 0.
        /// </summary>
        private static double MeasurePlainTextWidth(string text, double fontSize)
        {
            if (string.IsNullOrEmpty(text))
            {
                return 0;
            }

            // Parentheses are replaced by the letter a before measuring, so each one counts as the
            // width of that letter rather than its own glyph width.
            if (text.Contains("("))
            {
                text = text.Replace("(", "a");
            }
            if (text.Contains(")"))
            {
                text = text.Replace(")", "a");
            }
            
            // Create a FormattedText object with the desired text and font settings
            FormattedText formattedText = new FormattedText(
                text,
                System.Globalization.CultureInfo.CurrentCulture,
                System.Windows.FlowDirection.LeftToRight,
                new Typeface("Segoe UI"),
                fontSize, 
                Brushes.Black, 
                new NumberSubstitution(),
                TextFormattingMode.Display
            );

            // Return the width of the text
            return formattedText.Width;
        }
        
    }

    public static class Glifo
    {
        /// <summary>
        /// Looks up the outline of the character with this code in Telerik's TelerikWebUI glyph
        /// font and wraps it in a black Path of the given width and height.
        /// </summary>
        public static Path SetGlifo(int unicode, int width = 20, int height = 20)
        {
            Geometry geometry = Telerik.Windows.Controls.RadGlyph.GetGeometry(((char)unicode).ToString(), "TelerikWebUI");

            return new Path
            {
                Data = geometry,
                Fill = Brushes.Black,
                Width = width,
                Height = height
            };
        }

        /// <summary>
        /// Builds the outline from Segoe UI Symbol at size 16, using the main window's DPI, so
        /// Application.Current.MainWindow must exist when this is called. Stretch.Uniform then
        /// scales the outline into width × height while keeping its proportions.
        /// </summary>
        public static Path SetGlifoSegoe(char unicode, double width = 20, double height = 20)
        {
            //Create the formatted text based on the properties set.
            #pragma warning disable CS0618 // Il tipo o il membro è obsoleto
                FormattedText text = new FormattedText(unicode.ToString(), System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
                                                       new Typeface("Segoe UI Symbol"), 16, Brushes.Black, VisualTreeHelper.GetDpi(Application.Current.MainWindow).PixelsPerDip);

                Geometry geometry = text.BuildGeometry(new Point(0, 0));
            #pragma warning restore CS0618 // Il tipo o il membro è obsoleto
            
            // Create a WPF Path from Telerik Glyph
            return new Path
            {
                Data = geometry,
                Fill = Brushes.Black,
                Width = width,
                Height = height,
                Stretch = Stretch.Uniform
            };
        }




    }

    internal static class Help
    {
        /// <summary>
        /// The standard N format adds group separators and exactly ndecimal decimals in the current
        /// culture. For example, 1234.5 with 2 decimals gives "1,234.50" under en-US.
        /// </summary>
        internal static string SetDoubleNumericFormat(double value, int ndecimal)
        {
            string setValue = string.Empty;
            CultureInfo culture = CultureInfo.CurrentCulture;

            string f = "N" + ndecimal.ToString();

            setValue = value.ToString(f, culture);

            return setValue;
        }
    }
}
