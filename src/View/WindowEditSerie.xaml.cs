using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Effects;
using Sdmt.Classes;
using Sdmt.Model;
using log4net;
using Newtonsoft.Json;
using Configuration = Sdmt.Model.Configuration;
using Tab = Sdmt.Model.Tab;

namespace Sdmt.View
{
	/// <summary>
	/// Interaction logic for WindowEditSerie.xaml
	/// </summary>
	public partial class WindowEditSerie : Window
	{
        public bool IsConfigurationStyle { get; private set; }
		/// <summary>
		/// Elemento padre do cenário
		/// </summary>
		private Window OwnerWin;
		/// <summary>
		/// Variável onde o plote é armazenado
		/// </summary>
		public DroppedText Plot;
		/// <summary>
		/// Plot anterior
		/// </summary>
		private DroppedText PrevPlot;
		/// <summary>
		/// Armazena plot atualizado
		/// </summary>
		private DroppedText NewPlot;
		/// <summary>
		/// Variável que armazena o título da box
		/// </summary>
		private string Title;
		/// <summary>
		/// Variável que armazena resultado de salvar
		/// </summary>
		private bool Result = false;
		/// <summary>
		/// Window atual
		/// </summary>
		private Window window;
		/// <summary>
		/// Aba
		/// </summary>
		private Tab Tab;
		/// <summary>
		/// Configuration code
		/// </summary>
		private string ConfigurationCode = null;
		private Configuration Configuration;
        /// <summary>
        /// Variável da configuração da combo box do tipo de série
        /// </summary>
        private string ComboConfigurationBoxval = null;
        /// <summary>
        /// Variável da Classe com as caracteristica de ploteio, usada para editar estilo dos plots ja feitos (Usada em WindowPlotSelect)
        /// </summary>
        public Classes.PlotStyle PlotStyleClass = null;

        public WindowEditSerie()
		{
            this.InitializeComponent();
		}

		/// <summary>
		/// Construtor
		/// </summary>
		/// <param name="window">Parent</param>
		/// <param name="plotTest">Plot</param>
		/// <param name="boxTitle">Título da box</param>
		public WindowEditSerie(Window window, DroppedText plotTest, string boxTitle)
		{
			this.InitializeComponent();
            this.IsConfigurationStyle = false;

            this.Owner = window;
			this.Plot = plotTest;
			this.Title = boxTitle;

			this.Tab = null;

			this.Loaded += this.WindowEditSerie_Loaded;
			this.Closing += this.WindowEditSerie_Closing;
		}

		/// <summary>
		/// Construtor
		/// </summary>
		/// <param name="window">Parent</param>
		/// <param name="tab">Tab</param>
		public WindowEditSerie(Window window, Tab tab)
		{
			this.InitializeComponent();
            this.PlotStyleClass = null;
            this.IsConfigurationStyle = false;

            this.Owner = window;
			this.Tab = tab;

			// A zero size means no size was set. The default is written into the Tab passed in by
			// the caller, not into a copy.
			if (this.Tab.DotSize == 0)
			{
				this.Tab.DotSize = 4;
			}

			if (this.Tab.LineThickness == 0)
			{
				this.Tab.LineThickness = 2;
			}
 
			this.Title = this.Tab.TabTitle;

			this.Loaded += this.WindowEditSerie_Loaded;
            this.Closing += this.WindowEditSerie_Closing;
		}

        /// <summary>
        /// Construtor
        /// </summary>
        /// <param name="window">Parent</param>
        /// <param name="configurationCode">Configuration code</param>
        /// <param name="plotStyle">Plot Style</param>
        public WindowEditSerie(Window window, string configurationCode, Classes.PlotStyle plotStyle)
        {
            this.InitializeComponent();
            this.PlotStyleClass = null;
            this.IsConfigurationStyle = true;

            this.Owner = window;
            this.Title = "Plotted Parameter Style for Measurements: " + configurationCode;

            // With no PlotStyle, the style comes from the stored configuration for this code. Zero
            // values fall back to dot 4, thickness 2 and type 1, the same defaults as the other
            // constructors.
            if (plotStyle == null)
            {
                this.ConfigurationCode = configurationCode;
                this.Configuration = CustomTabDefault.GetConfiguration(null, configurationCode);
                this.Tab = new Tab()
                {
                    DotSize = this.Configuration.DotSize == 0 ? 4 : this.Configuration.DotSize,
                    LineThickness = this.Configuration.LineThickness == 0 ? 2 : this.Configuration.LineThickness,
                    PlotType = this.Configuration.PlotType == 0 ? 1 : this.Configuration.PlotType
                };
            }
            else
            {
                this.Tab = new Tab()
                {
                    DotSize = plotStyle.DotSize == 0 ? 4 : plotStyle.DotSize,
                    LineThickness = plotStyle.LineThickness == 0 ? 2 : plotStyle.LineThickness,
                    PlotType = plotStyle.PlotType == 0 ? 1 : plotStyle.PlotType
                };
            }

            this.Loaded += this.WindowEditSerie_Loaded;
            this.Closing += this.WindowEditSerie_Closing;
        }

        /// <summary>
        /// Construtor 4
        /// </summary>
        /// <param name="plotStyle">Estilo do plot que será alterado</param>
        public WindowEditSerie(Classes.PlotStyle plotStyle)
        {
            this.InitializeComponent();
            // A non-null PlotStyleClass makes OnSave and OnUndo work on this object rather than on
            // Plot.
            this.PlotStyleClass = plotStyle;

            // Defaults for this mode come from the "DMT" configuration. Any value that is not
            // positive falls back to 4, 2 or 1.
            Configuration config = CustomTabDefault.GetConfiguration(null, "DMT");
            this.Tab = new Tab();
            this.Tab.DotSize = config.DotSize > 0 ? config.DotSize : 4;
            this.Tab.LineThickness = config.LineThickness > 0 ? config.LineThickness : 2;
            this.Tab.PlotType = config.PlotType > 0 ? config.PlotType : 1;

            this.Title = "Plotted Measurements Style";

            this.Loaded += this.WindowEditSerie_Loaded;
            this.Closing += this.WindowEditSerie_Closing;
        }

        /// <summary>
        /// Evento para inicialização dos componentes
        /// </summary>
        /// <param name="sender">Body</param>
        /// <param name="e">Eventos</param>
		private void WindowEditSerie_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				if (this.Tab == null)
				{
					// Serialising and deserialising gives PrevPlot and NewPlot their own copies,
					// so slider edits go to NewPlot and Plot stays as it was until Save.
					this.PrevPlot = JsonConvert.DeserializeObject<DroppedText>(JsonConvert.SerializeObject(this.Plot));
					this.NewPlot = JsonConvert.DeserializeObject<DroppedText>(JsonConvert.SerializeObject(this.Plot));
				}
				else
				{
                    this.NewPlot = new DroppedText()
                    {
                        DotSize = this.Tab.DotSize,
                        LineThickness = this.Tab.LineThickness,
                        PlotType = this.Tab.PlotType,
                        PlotColor = this.Tab.PlotColor
                    };

                    this.PrevPlot = new DroppedText()
                    {
                        DotSize = this.Tab.DotSize,
                        LineThickness = this.Tab.LineThickness,
                        PlotType = this.Tab.PlotType,
                        PlotColor = this.Tab.PlotColor
                    };
                }

				// Any exception from the copy or the setup is logged and the window still opens.
				this.InitData();
			}
			catch (Exception ex)
			{
                Log.Wl("WindowEditSerie_Loaded()", ex, false, true);
			}

			// Subscribed only after InitData has set SelectedIndex, so the initial selection does
			// not run the handler.
			this.CbxSeriesType.SelectionChanged += CbxSeriesType_SelectionChanged;
		}

		/// <summary>
		/// Evento chamado no carregamento da janela, responsável por carregar a janela
		/// </summary>
		private void InitData()
		{
			this.lblNotice.Content = "For step series plots, only line thickness applies.";
			// Result is cleared on every load and every reset, so closing without Save always
			// returns false.
			this.Result = false;

			// PlotType 1 is line, 2 is point and 3 is both, matching combo indexes 0, 1 and 2. Any
			// other value leaves the combo and the preview as they are.
			switch (this.NewPlot.PlotType)
			{
				case 1:
					this.CbxSeriesType.SelectedIndex = 0;
					this.PlotLine();
					this.lblNotice.Content = "For step series plots, only line thickness applies.";
					break;

				case 2:
					this.CbxSeriesType.SelectedIndex = 1;
					this.PlotPoint();
					this.lblNotice.Content = "For step series plots, only line thickness applies.";
					break;

				case 3:
					this.CbxSeriesType.SelectedIndex = 2;
					this.PlotLinePoint();
					this.lblNotice.Content = "For step series plots, only line thickness applies.";
					break;
			}

			this.SetSizeValue(this.NewPlot.DotSize);
			this.SetThicknessValue(this.NewPlot.LineThickness);
			this.SetText(this.Title, this.tbTitle, "title");
			// The slider handlers are attached after the initial values are set, so the setup
			// itself does not go through them.
			this.SliderThickness.ValueChanged += this.OnSliderValueChanged;
			this.SliderSize.ValueChanged += this.OnSliderSIzeValueChanged;
		}

		/// <summary>
		/// Evento chamado quando o usuário troca o tipo de serie na combo box
		/// </summary>
		/// <param name="sender">CbxSeriesType</param>
		/// <param name="e">Eventos</param>
		private void CbxSeriesType_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// SelectedIndex maps back to PlotType by adding 1.
			switch (this.CbxSeriesType.SelectedIndex)
			{
				case 0:
					this.PlotLine();
					this.NewPlot.PlotType = 1;
					this.lblNotice.Content = "For step series plots, only line thickness applies.";
					break;
				case 1:
					this.PlotPoint();
					this.NewPlot.PlotType = 2;
					this.lblNotice.Content = "For step series plots, only line thickness applies.";
					break;
				case 2:
					this.PlotLinePoint();
					this.NewPlot.PlotType = 3;
					this.lblNotice.Content = "For step series plots, only line thickness applies.";
					break;
			}
		}

		/// <summary>
		/// Carrega as bolinhas mais as linhas na exemplo da série
		/// </summary>
		private void PlotLinePoint()
		{
			this.Line1.Visibility = Visibility.Visible;
			this.Line2.Visibility = Visibility.Visible;
			this.Line3.Visibility = Visibility.Visible;
			this.Point1.Visibility = Visibility.Visible;
			this.Point2.Visibility = Visibility.Visible;

			// Setting a slider value raises ValueChanged once the handlers are attached, and that
			// writes the value back into NewPlot.
			this.SliderSize.Value = this.NewPlot.DotSize;
			this.SliderThickness.Value = this.NewPlot.LineThickness;

			this.SliderSize.IsEnabled = true;
			this.SliderThickness.IsEnabled = true;
		}

		/// <summary>
		/// Carrega apenas as bolinhas na exemplo da série
		/// </summary>
		private void PlotPoint()
		{
			this.Line1.Visibility = Visibility.Collapsed;
			this.Line2.Visibility = Visibility.Collapsed;
			this.Line3.Visibility = Visibility.Collapsed;
			this.Point1.Visibility = Visibility.Visible;
			this.Point2.Visibility = Visibility.Visible;

			// The sliders have a minimum of 1, so a zero size is shown as 1.
			this.SliderSize.Value = this.NewPlot.DotSize == 0 ? 1 : this.NewPlot.DotSize;
			this.SliderThickness.Value = this.NewPlot.LineThickness == 0 ? 1 : this.NewPlot.LineThickness;

			this.SliderSize.IsEnabled = true;
			// In point mode only the dot size can change, so the thickness slider is disabled
			// while its value is kept.
			this.SliderThickness.IsEnabled = false;
		}

		/// <summary>
		/// Carrega apenas as linhas na exemplo da série
		/// </summary>
		private void PlotLine()
		{
			this.Line1.Visibility = Visibility.Visible;
			this.Line2.Visibility = Visibility.Visible;
			this.Line3.Visibility = Visibility.Visible;
			this.Point1.Visibility = Visibility.Collapsed;
			this.Point2.Visibility = Visibility.Collapsed;

			this.SliderSize.Value = this.NewPlot.DotSize == 0 ? 1 : this.NewPlot.DotSize;
			this.SliderThickness.Value = this.NewPlot.LineThickness == 0 ? 1 : this.NewPlot.LineThickness;

			this.SliderSize.IsEnabled = false;
			// In line mode only the thickness can change, so the dot size slider is disabled.
			this.SliderThickness.IsEnabled = true;
		}

		/// <summary>
		/// Escuta quando o slider dos dots se move
		/// </summary>
		/// <param name="sender">Body</param>
		/// <param name="e">Eventos</param>
		private void OnSliderSIzeValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			try
			{
				double pointUnitSize = e.NewValue;
				this.SetSizeValue(pointUnitSize);
			}
			catch (Exception ex)
			{
                Log.Wl("OnSliderSIzeValueChanged()", ex, false, true);
			}
		}

		/// <summary>
		/// Método para aplicar as mudanças do Slider dos Dots
		/// </summary>
		/// <param name="value">valor do slider</param>
		private void SetSizeValue(double value)
		{
			// The slider value is doubled to give the dot diameter. Half of that diameter is then
			// taken off both coordinates so the dot sits centred on the line vertex. For example,
			// slider 4 gives a diameter of 8 and an offset of 4, so Point1 lands at left 56 and
			// top 16 around the vertex (60,20).
			value = value == 0 ? 1 : value;
			value = value * 2;
			var pointUnitSize = Math.Ceiling(value / 2d);
			// The dots are placed at the shared ends of Line1/Line2 and Line2/Line3, so moving
			// those line ends in XAML also moves the dots.
			var y2Pos1 = this.Line1.Y2;
			var y2Pos2 = this.Line2.Y2;
			var x2Pos1 = this.Line1.X2;
			var x2Pos2 = this.Line2.X2;
			Canvas.SetTop(this.Point1, y2Pos1 - pointUnitSize);
			Canvas.SetTop(this.Point2, y2Pos2 - pointUnitSize);
			Canvas.SetLeft(this.Point1, x2Pos1 - pointUnitSize);
			Canvas.SetLeft(this.Point2, x2Pos2 - pointUnitSize);
			this.Point1.Width = value == 0 ? 1 : value;
			this.Point1.Height = value == 0 ? 1 : value;
			this.Point2.Width = value == 0 ? 1 : value;
			this.Point2.Height = value == 0 ? 1 : value;

            // Halving the diameter stores the slider unit again, so 8 is stored as 4.
            this.NewPlot.DotSize = (int)(value / 2);
        }

		/// <summary>
		/// Método que escuta quando o Slider do Line se move
		/// </summary>
		/// <param name="sender">body</param>
		/// <param name="e">Eventos</param>
		private void OnSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			try
			{
				double lineThickness = e.NewValue;
				this.SetThicknessValue(lineThickness);
			}
			catch (Exception ex)
			{
                Log.Wl("OnSliderValueChanged()", ex, false, true);
			}
		}

		/// <summary>
		/// Método para aplicar as mudanças do Slider do Thickness
		/// </summary>
		/// <param name="value">valor do slider</param>
		private void SetThicknessValue(double value)
		{
			this.Line1.StrokeThickness = value == 0 ? 1 : value;
			this.Line2.StrokeThickness = value == 0 ? 1 : value;
			this.Line3.StrokeThickness = value == 0 ? 1 : value;

            // The slider snaps to whole ticks from 1 to 10, so the cast to int loses nothing.
            this.NewPlot.LineThickness = (int)value;
        }

		/// <summary>
		/// Método que coloca os subscripts quando exste no texto
		/// </summary>
		/// <param name="input">Input para ser separado</param>
		/// <param name="textBlock">TextBlock que está sendo feito</param>
		/// <param name="tipo">tipo field</param>
		private void SetText(string input, TextBlock textBlock, string tipo)
		{
			textBlock.Inlines.Clear();
			textBlock.Text = string.Empty;
			string[] inputa;

			// "param" keeps only the text before the first '['. "um" keeps the '[' and everything
			// after it, or shows nothing if there is no '['. "title" uses the whole string.
			if (tipo == "param")
			{
				inputa = input.Split('[');
				input = inputa[0];
			}

			if (tipo == "um")
			{
				inputa = input.Split('[');
				if (inputa.Length > 1)
				{
					input = "[" + inputa[1];
				}
				else
				{
					input = "";
				}
			}

			if (input == "")
			{
				return;
			}

			// Splitting on both tags puts the text inside <sub> at the odd indexes. For example,
			// "V<sub>s</sub>x" gives ["V","s","x"], and only "s" is drawn as a subscript, 6 points
			// smaller than the block font.
			string[] texts = input.Split(new string[] { "<sub>", "</sub>" }, StringSplitOptions.None);
			for (int i = 0; i < texts.Length; i++)
			{
				if (i % 2 == 0)
				{
					textBlock.Inlines.Add(texts[i]);
				}
				else
				{
					var testRun = new Run(texts[i])
					{
						BaselineAlignment = BaselineAlignment.Subscript,
						FontSize = textBlock.FontSize - 6
					};
					textBlock.Inlines.Add(testRun);
				}
			}
		}

		/// <summary>
		/// Salvar
		/// </summary>
		/// <param name="sender">Body</param>
		/// <param name="e">Eventos</param>
		private void OnSave(object sender, RoutedEventArgs e)
		{
            if (this.PlotStyleClass != null)
            {
                // In style edit mode the caller's PlotStyle object is updated in place. Its colour
                // is not changed.
                this.PlotStyleClass.PlotType = this.NewPlot.PlotType;
                this.PlotStyleClass.DotSize = this.NewPlot.DotSize;
                this.PlotStyleClass.LineThickness = this.NewPlot.LineThickness;
            }
            else
            {
                // Plot is given a fresh copy, so NewPlot and Plot are never the same object after
                // Save.
                this.Plot = JsonConvert.DeserializeObject<DroppedText>(JsonConvert.SerializeObject(this.NewPlot));
            }

			// Result must be set before Close, because the Closing handler copies it into
			// DialogResult.
			this.Result = true;
			this.Close();
		}

		/// <summary>
		/// Definir para padrão
		/// </summary>
		/// <param name="sender">Body</param>
		/// <param name="e">Eventos</param>
		private void OnUndo(object sender, RoutedEventArgs e)
		{
            if (this.PlotStyleClass != null)
            {
                // In style and configuration modes, Default restores the values this window opened
                // with, already filled with the fallback defaults.
                this.NewPlot = new DroppedText()
                {
                    DotSize = this.Tab.DotSize,
                    LineThickness = this.Tab.LineThickness,
                    PlotType = this.Tab.PlotType,
                    PlotColor = this.Tab.PlotColor
                };
            }
            else if (this.IsConfigurationStyle)
            {
                this.NewPlot = new DroppedText()
                {
                    DotSize = this.Tab.DotSize,
                    LineThickness = this.Tab.LineThickness,
                    PlotType = this.Tab.PlotType,
                    PlotColor = this.Tab.PlotColor
                };
            }
            else if (this.Tab == null)
			{
				// When editing a dropped plot, Default goes back to the Plot the window was opened
				// with, because Plot changes only on Save.
				this.NewPlot = JsonConvert.DeserializeObject<DroppedText>(JsonConvert.SerializeObject(this.Plot));
			}
			else
			{
				// For a tab, Default means dot 4 and thickness 2, and the tab's colour is kept.
				this.NewPlot = new DroppedText()
				{
					DotSize = 4,
					LineThickness = 2,
					PlotType = 0,
					PlotColor = this.Tab.PlotColor
				};
			}

			this.InitData();
		}

		/// <summary>
		/// Evento chamado no fechamento da janela, o Result será usado para verificar se a janela foi closed ou saveds
		/// </summary>
		/// <param name="sender">Body</param>
		/// <param name="e">Eventos</param>
		private void WindowEditSerie_Closing(object sender, CancelEventArgs e)
		{
			// ShowDialog returns true only when the window was closed through Save.
			this.DialogResult = this.Result;
		}
	}
}
