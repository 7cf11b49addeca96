/*
 * Draws a time ruler in milliseconds onto a WPF canvas: at construction it adds evenly spaced tick
 * lines, each labeled with its time, then an optional baseline and a "[ms]" caption. Tick spacing
 * comes from the given width divided by the trace length, and the label interval is 50 ms, or 20
 * ms for traces shorter than 100 ms. Two flags pick the layout: a top or bottom ruler, and an
 * on-screen or report style, which changes tick heights, label offsets, colors and whether the
 * baseline is drawn. Drawing happens once in the constructor, and the fields are set nowhere else.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Sdmt.View
{
    class HorizontalScale : Canvas
    {
        /// <summary>
        /// Hides the inherited Width property; DrawScale reads this field, and the constructor does
        /// not set the canvas's own layout width.
        /// </summary>
        double Width;
        double SeismLength;
        bool IsTopScale;
        bool IsReport;
        public HorizontalScale(double width, double seismLength, bool isTopScale=false, bool isReport = false) : base()
        {
            this.Width = width;
            this.SeismLength = seismLength;
            this.IsTopScale = isTopScale;
            this.IsReport = isReport;
            DrawScale();
        }

        private void DrawScale()
        {
            // Horizontal Scale
            int w = (int)this.Width;
            // Pixels per millisecond of trace. SeismLength of zero gives infinity, and a negative
            // value gives a negative spacing, so no tick is drawn.
            double dis = Width / SeismLength;
            // Label interval in ms. Example: length 60 and width 300 give 5 px per ms, and with
            // the 20 ms interval dis becomes 100, so ticks 0, 20, 40 and 60 sit at 0, 100, 200 and
            // 300 px.
            int textscale = 50;
            if (SeismLength < 100)
            {
                textscale = 20;
            }
            dis *= textscale;

            // The bound compares each tick's time with the trace length.
            // Example: length 1000 and width 500 give dis 25, so 21 ticks (0 to 1000 ms) are
            // drawn, spanning 0 to 500 px of the canvas.
            for (int i = 0; !double.IsInfinity(dis) && i * textscale <= SeismLength; i++)
            {
                //Draw Scale Line
                Line scaleLine = new Line();
                scaleLine.Stroke = Brushes.LightGray; 
                
                scaleLine.X1 = i * dis;
                scaleLine.X2 = scaleLine.X1;

                // Screen style: top ticks run from 25 to 30, ending where the baseline is drawn at
                // 30, and bottom ticks run from 0 to 20, ending at the baseline at 20. Report
                // style draws black ticks and makes bottom ticks only 5 px long.
                if (!IsReport)
                {
                    if (IsTopScale)
                    {
                        scaleLine.Y1 = 25;
                        scaleLine.Y2 = 30;
                    }
                    else
                    {
                        scaleLine.Y1 = 0;
                        scaleLine.Y2 = 20;
                    }
                }
                else
                {
                    if (IsTopScale)
                    {
                        scaleLine.Y1 = 25;
                        scaleLine.Y2 = 30;
                        scaleLine.Stroke = Brushes.Black;
                    }
                    else
                    {
                        scaleLine.Stroke = Brushes.Black;
                        scaleLine.Y1 = 0;
                        scaleLine.Y2 = 5;
                    }
                }

                scaleLine.StrokeThickness = 0.4;
                this.Children.Add(scaleLine);

                // Add scale text
                TextBlock scaletext = new TextBlock();
                int s = i * textscale;
                scaletext.Text = s.ToString(System.Globalization.CultureInfo.InvariantCulture);

                if (IsReport)
                {
                    scaletext.Foreground = Brushes.Gray;
                }

                // Shifts each label left by more as its text grows: 3 px for "0", 7 px for
                // two-digit values such as 20 or 50, and 9 px from 100 on, so the number sits near
                // its tick.
                int tpos = 3;
                if (s > 0)
                    tpos = 7;
                if (s >= 100)
                    tpos = 9;

                if (IsTopScale)
                {
                    Canvas.SetLeft(scaletext, (i * dis) - tpos);

                    if (!IsReport)
                    {
                        Canvas.SetTop(scaletext, 12);
                    }
                    else
                    {
                        Canvas.SetTop(scaletext, 10);
                    }                       
                }
                else
                {
                    Canvas.SetLeft(scaletext, (i * dis) - tpos);

                    if (!IsReport)
                    {
                        Canvas.SetTop(scaletext, 2);
                    }
                    else
                    {
                        Canvas.SetTop(scaletext, 3);
                    }
                }                   

                this.Children.Add(scaletext);
            }

            // The baseline is drawn only in screen style, at the y where that layout's ticks end.
            if (!IsReport)
            {
                // Mida area
                Line scaleArea = new Line();
                scaleArea.X1 = 0;
                scaleArea.X2 = w;

                if (IsTopScale)
                {
                    scaleArea.Y1 = 30;
                    scaleArea.Y2 = 30;
                }
                else
                {
                    scaleArea.Y1 = 20;
                    scaleArea.Y2 = 20;
                }

                scaleArea.StrokeThickness = 0.5;
                this.Children.Add(scaleArea);
            }

            // Time Text
            TextBlock TimeTxt = new TextBlock();
            TimeTxt.Text = "[ms]";
            // Canvas.SetBottom measures from the canvas's bottom edge, so the caption's place
            // depends on the height the container gives this canvas.
            Canvas.SetLeft(TimeTxt, 5);

            if (!IsReport)
            {
                Canvas.SetBottom(TimeTxt, 3);
            }
            else
            {
                if (IsTopScale)
                {
                    Canvas.SetBottom(TimeTxt, 5);
                }
                else
                {
                    Canvas.SetBottom(TimeTxt, 12);
                }                   
            }

            if (IsReport)
            {
                TimeTxt.Foreground = Brushes.Gray;
            }

            this.Children.Add(TimeTxt);
        }
    }
}
