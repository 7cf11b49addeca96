/*
 * Holds the state of a stacked table view. The selected wave name and the current DatiTabella row
 * are bindable and notify on change, while First is a plain flag. The constructor keeps a
 * reference to the main view model.
 */
using System.Collections.Generic;

namespace Sdmt.ViewModel
{
    public class TabellaStackVievModel : MyViewModelBase
    {
        private bool first = true;
        private List<DatiTabella> datiTabellas = new List<DatiTabella>();
        private string wave;
        private DatiTabella dCont;

        public MainViewModel mainViewModel { get; set; }
        /// <summary>
        /// Unlike Wave and dDCont, this flag raises no change notification, so bound views are not
        /// refreshed when it changes.
        /// </summary>
        public bool First
        {
            get
            {
                return first;
            }
            set
            {
                if (first != value)
                {
                    first = value;
                }
            }
        }

        public string Wave
        {
            get
            {
                return wave;
            }
            set
            {
                if (wave != value)
                {
                    wave = value;
                    RaisePropertyChanged("Wave");
                }
            }
        }

        public DatiTabella dDCont
        {
            get
            {
                return dCont;
            }
            set
            {
                if (dCont != value)
                {
                    dCont = value;
                    RaisePropertyChanged("dDCont");
                }
            }
        }

        public TabellaStackVievModel()
        {
            // Copies the inherited MainViewModel value once, at construction. Later changes to
            // that member are not reflected here.
            mainViewModel = MainViewModel;
        }
    }
}
