/*
 * This window edits a plot style (colour, line thickness, dot size and plot type) for one
 * DialogColorValue or for a list of tests, and previews it on the canvas shapes Line1-3 and
 * Point1-2. In list mode, Init2 builds one button per test and picks the selected style.
 * SetStyleValue loads that style into the view model, the combo and the preview. Changing the
 * combo runs Init, which shows the shapes for the plot type and resets the sliders. The slider and
 * colour handlers resize or recolour the shapes and write each value both to the view model and
 * straight into TestStyleSelected, so that field must be set before any of them fires.
 */
using System;
using System.Collections.Generic;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Sdmt.Classes;
using Sdmt.Model;
using Sdmt.ViewModel;
using Telerik.Windows.Controls.ColorEditor;

namespace Sdmt
{
    public partial class SetColorView : Window
    {
        SetColorViewModel vm = null;
        private List<SetColorViewModel> listVm;

        /// <summary>
        /// TestCode of the first selected test when it is a single plot, otherwise null;
        /// OnSelectStyle uses it to decide which test's style may be edited.
        /// </summary>
        public string SingleTest { get; private set; }

        private List<DialogColorValue> TestStyleList;
        /// <summary>
        /// The style that every slider, combo and colour handler writes into. It is assigned by the
        /// single-model constructor, by Init2 or by SetButtonColor.
        /// </summary>
        private DialogColorValue TestStyleSelected;
        /// <summary>
        /// Background for the chosen test button; UnSelectColor marks all the others.
        /// </summary>
        private SolidColorBrush SelectColor = Brushes.LightGray;
        private SolidColorBrush UnSelectColor = Brushes.White;

        public SetColorView()
        {
            this.InitializeComponent();
        }
        /// <summary>
        /// Edits one style. A zero dot size, thickness or plot type falls back to 4, 2 and 1 (line)
        /// in the view model only; the model keeps its values until a handler writes back.
        /// </summary>
        public SetColorView(DialogColorValue model)
        {
            this.InitializeComponent();
            this.vm = (SetColorViewModel)this.DataContext;
            this.vm.ModelView = model;
            TestStyleSelected = model;
            this.vm.Color = model.ColorValue;
            this.vm.Title = model.Title;
            this.vm.DotSize = model.DotSize != 0 ? model.DotSize : 4;
            this.vm.LineTickness = model.LineTickness != 0 ? model.LineTickness : 2;
            this.vm.PlotType = model.PlotType != 0 ? model.PlotType : 1;

            // The handlers are attached before the slider values are assigned, so those
            // assignments can run SetThicknessValue and SetSizeValue, sizing the preview shapes
            // and storing the values.
            this.SliderThickness.ValueChanged += SliderThickness_ValueChanged;
            this.SliderSize.ValueChanged += SliderSize_ValueChanged;

            this.SliderThickness.Value = vm.LineTickness;
            this.SliderSize.Value = vm.DotSize;

            this.Loaded += SetColorView_Loaded;
            // Plot types 1, 2 and 3 map to combo indexes 0, 1 and 2.
            comboPlotType.SelectedIndex = vm.PlotType - 1;

            this.Init();
        }
        public SetColorView(List<DialogColorValue> testStyleList)
        {
            this.InitializeComponent();
            this.vm = (SetColorViewModel)this.DataContext;
            this.vm.TestStyleList = testStyleList;
            // The combo handler is wired before Init2, so the combo index that SetStyleValue sets
            // can write the plot type back and refresh the preview.
            this.comboPlotType.SelectionChanged += ComboPlotType_SelectionChanged;
            this.SliderThickness.ValueChanged += SliderThickness_ValueChanged;
            this.SliderSize.ValueChanged += SliderSize_ValueChanged;

            this.Init2();
        }

        private void SetColorView_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Rebuilds the test buttons from vm.TestStyleList. When no style is passed, the first item
        /// in the list becomes TestStyleSelected.
        /// </summary>
        private void Init2(DialogColorValue testStyleSelected = null)
        {

            // Only the first selected item counts: a single plot sets SingleTest to its TestCode,
            // and an overlay or any other plot leaves it null.
            var isAtleastOnSelect = vm.TestStyleList.Find(x => x.IsSelect);
            SingleTest = null;
            if (isAtleastOnSelect != null)
            {
                if (isAtleastOnSelect.IsSinglePlot)
                {
                    SingleTest = isAtleastOnSelect.TestCode;
                }
                else if (isAtleastOnSelect.IsOverlayPlot)
                {
                    SingleTest = null;
                }
            }


            TestStyleSelected = testStyleSelected;

            STackPanelTestList.Children.Clear();

            var isFirst = true;
            foreach (var item in vm.TestStyleList)
            {

                // The TextBlock's Tag holds the TestCode, which OnSelectStyle and SetButtonColor
                // read back to find the test.
                var txt = new TextBlock
                {
                    Text = item.TestName,
                    Tag = item.TestCode
                };
                var btn = new Button
                {
                    Content = txt,
                    Tag = item.ColorValue,
                    Background = item.IsSelect ? SelectColor : UnSelectColor,
                    Margin = new Thickness(5),
                    Height = 25
                };

                if (TestStyleSelected == null)
                {
                    TestStyleSelected = item;
                }

                btn.Click += OnSelectStyle;
                STackPanelTestList.Children.Add(btn);

                // When there is a single test, a bold "Others Tests" header goes after the first
                // button only, because isFirst is cleared once it is added.
                if (isFirst && SingleTest != null)
                {
                    var testHeaderLabel = new Label
                    {
                        Content = "Others Tests",
                        FontWeight = FontWeights.Bold,
                        FontSize = 14,
                        Margin = new Thickness(5),
                        HorizontalContentAlignment = HorizontalAlignment.Center
                    };
                    isFirst = false;
                    STackPanelTestList.Children.Add(testHeaderLabel);
                }
            }

            SetStyleValue(TestStyleSelected);


        }

        /// <summary>
        /// Highlights the clicked test and loads its style. The editors are enabled only when there
        /// is no single test or the clicked test is that test; for example, with SingleTest "A",
        /// clicking "B" shows B's style but disables the sliders, the combo and the colour editor.
        /// </summary>
        private void OnSelectStyle(object sender, RoutedEventArgs e)
        {
            var txt = (TextBlock)((Button)sender).Content;
            if (txt == null)
                return;

            var testCode = txt.Tag.ToString();
            SetButtonColor(testCode);
            // Init still uses the plot type held in the view model here; the clicked test's plot
            // type is applied afterwards, when SetStyleValue sets the combo index.
            Init();

            var item = vm.TestStyleList.Find(x => x.TestCode == testCode);

            if (item == null)
                return;

            SetStyleValue(item);

            if (SingleTest == null)
            {
                EnableController(true);
                return;
            }

            if (testCode == SingleTest)
            {
                EnableController(true);
                return;
            }

            EnableController(false);


        }

        /// <summary>
        /// Copies the style into the view model. A plot type outside 1 to 3 leaves the combo as it
        /// was, and the preview is recoloured last.
        /// </summary>
        private void SetStyleValue(DialogColorValue testStyle)
        {
            vm.Color = testStyle.ColorValue;
            vm.Title = testStyle.Title;
            vm.DotSize = testStyle.DotSize;
            vm.LineTickness = testStyle.LineTickness;
            vm.PlotType = testStyle.PlotType;

            if (testStyle.PlotType == 1)
            {
                comboPlotType.SelectedIndex = 0;
            }
            else if (testStyle.PlotType == 2)
            {
                comboPlotType.SelectedIndex = 1;

            }
            else if (testStyle.PlotType == 3)
            {
                comboPlotType.SelectedIndex = 2;
            }

            SetCanvaColor(testStyle.ColorValue);
        }

        /// <summary>
        /// Each shape gets its own brush, and the colour's text form is stored on the selected
        /// style next to its ColorValue.
        /// </summary>
        private void SetCanvaColor(Color colorValue)
        {
            Line1.Stroke = new SolidColorBrush(colorValue);
            Line2.Stroke = new SolidColorBrush(colorValue);
            Line3.Stroke = new SolidColorBrush(colorValue);

            Point1.Fill = new SolidColorBrush(colorValue);
            Point2.Fill = new SolidColorBrush(colorValue);

            TestStyleSelected.StringColor = colorValue.ToString();
        }

        /// <summary>
        /// Skips non-button children such as the header label. The matching button becomes
        /// TestStyleSelected, and its thickness and dot size are copied into the view model. A
        /// button with null content ends the loop, and exceptions such as a failed cast are logged.
        /// </summary>
        private void SetButtonColor(string testCode)
        {
            try
            {
                foreach (var item in STackPanelTestList.Children)
                {
                    if (item.GetType() != typeof(Button))
                        continue;

                    var btn = (Button)item;

                    var txt = (TextBlock)btn.Content;

                    if (txt == null)
                        return;

                    if (txt.Tag.ToString() == testCode)
                    {

                        btn.Background = SelectColor;
                        TestStyleSelected = vm.TestStyleList.Find(x => x.TestCode == testCode);
                        vm.LineTickness = TestStyleSelected.LineTickness;
                        vm.DotSize = TestStyleSelected.DotSize;

                    }
                    else
                    {
                        btn.Background = UnSelectColor;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Wl("SetColorView.SetButtonColor()", ex);
            }



        }


        private void EnableController(bool isEnabled)
        {
            SliderThickness.IsEnabled = isEnabled;
            SliderSize.IsEnabled = isEnabled;
            comboPlotType.IsEnabled = isEnabled;
            ColorEditor.IsEnabled = isEnabled;
        }

        /// <summary>
        /// Combo indexes 0 to 2 become plot types 1 to 3, stored in both the view model and the
        /// selected style before the preview is refreshed.
        /// </summary>
        private void ComboPlotType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var value = comboPlotType.SelectedIndex;
            vm.PlotType = value + 1;

            TestStyleSelected.PlotType = value + 1;

            Init();
        }

        /// <summary>
        /// With no view model, as after the parameterless constructor, nothing happens, and a plot
        /// type other than 1 to 3 leaves the preview unchanged.
        /// </summary>
        private void Init()
        {
            if (vm == null)
                return;

            switch (vm.PlotType)
            {
                case 1:
                    PlotLine();
                    break;

                case 2:
                    PlotPoint();
                    break;

                case 3:
                    PlotLinePoint();
                    break;

                default:
                    return;
            }
        }

        /// <summary>
        /// Line and dots: all shapes are shown, and both sliders take the stored values unchanged.
        /// </summary>
        private void PlotLinePoint()
        {
            Line1.Visibility = Visibility.Visible;
            Line2.Visibility = Visibility.Visible;
            Line3.Visibility = Visibility.Visible;

            Point1.Visibility = Visibility.Visible;
            Point2.Visibility = Visibility.Visible;

            SliderSize.Value = vm.DotSize;
            SliderThickness.Value = vm.LineTickness;

            SliderSize.IsEnabled = true;
            SliderThickness.IsEnabled = true;
        }

        /// <summary>
        /// Dots only: the thickness slider is disabled, and a stored zero is shown as 1.
        /// </summary>
        private void PlotPoint()
        {
            Line1.Visibility = Visibility.Collapsed;
            Line2.Visibility = Visibility.Collapsed;
            Line3.Visibility = Visibility.Collapsed;

            Point1.Visibility = Visibility.Visible;
            Point2.Visibility = Visibility.Visible;

            SliderSize.Value = vm.DotSize == 0 ? 1 : vm.DotSize;
            SliderThickness.Value = vm.LineTickness == 0 ? 1 : vm.LineTickness;
            SliderSize.IsEnabled = true;
            SliderThickness.IsEnabled = false;
        }

        /// <summary>
        /// Lines only: the size slider is disabled, and a stored zero is shown as 1.
        /// </summary>
        private void PlotLine()
        {
            Line1.Visibility = Visibility.Visible;
            Line2.Visibility = Visibility.Visible;
            Line3.Visibility = Visibility.Visible;

            Point1.Visibility = Visibility.Collapsed;
            Point2.Visibility = Visibility.Collapsed;
            SliderSize.Value = vm.DotSize == 0 ? 1 : vm.DotSize;
            SliderThickness.Value = vm.LineTickness == 0 ? 1 : vm.LineTickness;
            SliderSize.IsEnabled = false;
            SliderThickness.IsEnabled = true;
        }

        private void SliderSize_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            var value = e.NewValue;
            SetSizeValue(value);
        }

        /// <summary>
        /// The slider value is a radius and is doubled to get the dot diameter. For example, 4
        /// gives a diameter of 8 and an offset of ceil(8/2) = 4, so each point is centred on its
        /// line's end point (X2, Y2), drawn 8 by 8, and stored as DotSize 4. A value of 0 is
        /// treated as 1, which gives a diameter of 2.
        /// </summary>
        private void SetSizeValue(double value)
        {
            value = value == 0 ? 1 : value;
            value = value * 2;

            var newTop = Math.Ceiling(value / 2);
            var line1Top = Line1.Y2;
            var line2Top = Line2.Y2;


            var line1Left = Line1.X2;
            var line2Left = Line2.X2;

            Canvas.SetTop(Point1, line1Top - newTop);
            Canvas.SetTop(Point2, line2Top - newTop);

            Canvas.SetLeft(Point1, line1Left - newTop);
            Canvas.SetLeft(Point2, line2Left - newTop);


            Point1.Width = value == 0 ? 1 : value;
            Point1.Height = value == 0 ? 1 : value;

            Point2.Width = value == 0 ? 1 : value;
            Point2.Height = value == 0 ? 1 : value;

            // Stores the radius again, truncated to an integer.
            vm.DotSize = (int)(value / 2);
            TestStyleSelected.DotSize = (int)(value / 2);

            // In dots-only mode, the thickness slider follows the dot size.
            if (TestStyleSelected.PlotType == 2)
            {
                SliderThickness.Value = value / 2;
            }
        }

        /// <summary>
        /// A value of 0 is drawn as 1 but stored as 0. Fractions are drawn as given but stored
        /// truncated; for example, 2.7 draws at 2.7 and stores 2.
        /// </summary>
        private void SetThicknessValue(double value)
        {
            Line1.StrokeThickness = value == 0 ? 1 : value;
            Line2.StrokeThickness = value == 0 ? 1 : value;
            Line3.StrokeThickness = value == 0 ? 1 : value;

            vm.LineTickness = (int)value;
            TestStyleSelected.LineTickness = (int)value;

            // In lines-only mode, the size slider follows the thickness.
            if (TestStyleSelected.PlotType == 1)
            {
                SliderSize.Value = value;
            }
        }


        /// <summary>
        /// Errors are logged here instead of being raised into the slider.
        /// </summary>
        private void SliderThickness_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                var value = e.NewValue;
                SetThicknessValue(value);
            }
            catch (Exception ex)
            {
                Log.Wl("SetColorView.SliderSize_ValueChanged()", ex);
            }

        }

        /// <summary>
        /// Writes the picked colour into the selected style, and SetCanvaColor then recolours the
        /// preview and stores the colour's text form.
        /// </summary>
        private void RadColorEditor_SelectedColorChanged(object sender, ColorChangeEventArgs e)
        {
            try
            {
                var color = ((Telerik.Windows.Controls.RadColorEditor)sender).SelectedColor;
                TestStyleSelected.ColorValue = color;
                SetCanvaColor(color);
            }
            catch (Exception ex)
            {
                Log.Wl("SetColorView.RadColorEditor_SelectedColorChanged()", ex);
            }
        }
    }
}
