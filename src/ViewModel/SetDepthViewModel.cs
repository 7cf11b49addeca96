using GalaSoft.MvvmLight.CommandWpf;
using Sdmt.Model;
using System.Windows;

namespace Sdmt.ViewModel
{
    /// <summary>
    /// The change-depth dialog of a seismogram: the sensors' depth, the tip and its offset, and
    /// whether every seismogram at that depth moves too. OK writes them back to ModelView.
    /// </summary>
    class SetDepthViewModel : MyViewModelBase
    {
        private double depth;
        private string probeType;
        private double zTipOffset;
        private bool isChecked;

        public DialogChangeDepth ModelView;

        public double Depth
        {
            get { return depth; }
            set { Set(ref depth, value); }
        }

        public string ProbeType
        {
            get { return probeType; }
            set { Set(ref probeType, value); }
        }

        public double ZTipOffset
        {
            get { return zTipOffset; }
            set { Set(ref zTipOffset, value); }
        }

        public bool IsChecked
        {
            get { return isChecked; }
            set { Set(ref isChecked, value); }
        }

        public RelayCommand<Window> SaveSetDepthCommand { get; private set; }

        public SetDepthViewModel()
        {
            SaveSetDepthCommand = new RelayCommand<Window>(SaveSetDepth);
        }

        private void SaveSetDepth(Window dialog)
        {
            ModelView.Depth = Depth;
            ModelView.Tip = ProbeType;
            ModelView.ZtipOffset = ZTipOffset;
            ModelView.AllSeism = IsChecked;
            dialog.DialogResult = true;
        }
    }
}
