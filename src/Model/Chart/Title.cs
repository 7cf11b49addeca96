/*
 * A TextBlock for chart titles whose constructor picks font size, weight, margin and maximum width
 * from report or screen defaults. It turns a <sub>…</sub> marker in the text into a subscript run.
 * Errors during setup are logged rather than thrown, leaving the block with whatever was set
 * before the failure.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Sdmt.Model.Chart
{
    class Title: TextBlock
    {
        internal double SubFontSize;
        bool IsReport;

        Thickness dMargin = new Thickness(30, 15, 0, 0);
        Thickness dMarginReport = new Thickness(15, 15, 0, 0);
        /// <summary>
        /// Exposed for callers; the constructor applies neither label margin.
        /// </summary>
        internal Thickness LabelMargin = new Thickness(30, 0, 0, 15);
        internal Thickness LabelMarginReport = new Thickness(30, 0, 0, 15);

        double dFontSize = 13;
        double dFontSizeReport = 20;

        double dSubFontSize = 10;
        double dSubReportFontSize = 15;

        HorizontalAlignment dHorizontalAlignment = HorizontalAlignment.Center;
        TextAlignment dTextAlignment = TextAlignment.Center;
        VerticalAlignment dVerticalAlignment = VerticalAlignment.Center;
        TextWrapping dTextWrapping = TextWrapping.Wrap;
        double dMaxWidth = 250;
        double dMaxWidthReport = 150;


        public Title(string text, bool isReport)
        {
            try
            {
                IsReport = isReport;
                Text = text;
                FontSize = IsReport ? dFontSizeReport : dFontSize;
                SubFontSize = IsReport ? dSubReportFontSize : dSubFontSize;
                this.Margin = IsReport ? dMarginReport : dMargin;
                this.HorizontalAlignment = dHorizontalAlignment;
                TextAlignment = dTextAlignment;
                TextWrapping = dTextWrapping;
                this.VerticalAlignment = dVerticalAlignment;
                // Report titles are limited to 150 and screen titles to 250, and with wrapping on,
                // longer text breaks onto more lines.
                this.MaxWidth = IsReport ? dMaxWidthReport : dMaxWidth;

                FontWeight = IsReport ? FontWeights.DemiBold : FontWeights.Bold;
                FontFamily = new FontFamily("Segoe UI");

                if (text.Contains("<sub>"))
                {
                    // Only the text before the first tag, the first subscript part and the text
                    // following </sub> are kept. A title that starts with <sub> leaves only
                    // the subscript part, so full[1] throws and the error is logged.
                    var full = text.Split(new string[] { "<sub>" }, StringSplitOptions.RemoveEmptyEntries);
                    var sub = full[1].Split(new string[] { "</sub>" }, StringSplitOptions.RemoveEmptyEntries);
                    // For "E<sub>D</sub> (MPa)", full is ["E", "D</sub> (MPa)"] and sub is ["D", "
                    // (MPa)"]. Text becomes "E", then a subscript run "D" and a plain run " (MPa)"
                    // are appended.
                    Text = full[0];
                    var run = new Run(sub[0])
                    {
                        FontFamily = new FontFamily("Segoe UI"),
                    };
                    run.Typography.Variants = FontVariants.Subscript;
                    run.Foreground = Brushes.Black;
                    // The subscript run is black at 13, the screen title size, in both report and
                    // screen mode.
                    run.FontSize = dFontSize;
                    this.Inlines.Add(run);
                    if (sub.Length > 1) this.Inlines.Add(new Run(sub[1]));
                }
            }
            catch(Exception ex)
            {
                Sdmt.Classes.Log.WriteLog("70", "Title.cs", ex.ToString());
            }
        }
    }
}
