using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using GalaSoft.MvvmLight.CommandWpf;
using Sdmt.Model;

namespace Sdmt.ViewModel
{
    /// <summary>
    /// The plot style dialog: colour, plot type (1 line, 2 points, 3 both), dot size and line
    /// thickness of one style, or of each test's style in TestStyleList, which the view edits in
    /// place.
    /// </summary>
    public class SetColorViewModel : MyViewModelBase
    {
        private string title;
        private Color color;

        public DialogColorValue ModelView { get; set; }
        public List<DialogColorValue> TestStyleList { get; set; }
        public string Title { get => title; set => Set(ref title, value); }
        public Color Color { get => color; set => Set(ref color, value); }
        public int DotSize { get; set; }
        public int LineTickness { get; set; }
        public int PlotType { get; set; }

        /// <summary>
        /// Confirms the dialog; a single style gets the values chosen.
        /// </summary>
        public RelayCommand<Window> OkCommand => new RelayCommand<Window>(dialog =>
        {
            if (ModelView != null)
            {
                ModelView.ColorValue = Color;
                ModelView.DotSize = DotSize;
                ModelView.LineTickness = LineTickness;
                ModelView.PlotType = PlotType;
            }
            dialog.DialogResult = true;
        });
    }
}
