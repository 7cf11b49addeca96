/*
 * Holds four lists of bool flags for a bound view, each exposed through a property whose setter
 * stores a new list and announces the change by name through RaisePropertyChanged from
 * MyViewModelBase. The lists start empty rather than null.
 */
using Sdmt.Helpers;
using System.Collections.Generic;

namespace Sdmt.ViewModel.Chart
{
    class CustomChartViewModel : MyViewModelBase
    {
        private List<bool> scrollHorBarVisible = new List<bool>();
        public List<bool> ScrollHorBarVisible
        {
            get { return scrollHorBarVisible; }
            set
            {
                // The != test compares list references, not contents. Adding to the current list
                // or changing one of its elements raises no notification, while assigning a
                // different list with identical contents does. Null is accepted and stored, and
                // the getter then returns null.
                if (scrollHorBarVisible != value)
                {
                    scrollHorBarVisible = value;
                    RaisePropertyChanged("ScrollHorBarVisible");
                }
            }
        }


        private List<bool> scrollVertBarVisible = new List<bool>();
        public List<bool> ScrollVertBarVisible
        {
            get { return scrollVertBarVisible; }
            set
            {
                if (scrollVertBarVisible != value)
                {
                    scrollVertBarVisible = value;
                    RaisePropertyChanged("ScrollVertBarVisible");
                }
            }
        }

        /// <summary>
        /// Same pattern as the two lists above, kept as a separate field so its flags change
        /// independently.
        /// </summary>
        private List<bool> scrollVertBarVisibleSBTProfile = new List<bool>();
        public List<bool> ScrollVertBarVisibleSBTProfile
        {
            get { return scrollVertBarVisibleSBTProfile; }
            set
            {
                if (scrollVertBarVisibleSBTProfile != value)
                {
                    scrollVertBarVisibleSBTProfile = value;
                    RaisePropertyChanged("ScrollVertBarVisibleSBTProfile");
                }
            }
        }


        private List<bool> scrollVertBarVisibleSBTChart = new List<bool>();
        public List<bool> ScrollVertBarVisibleSBTChart
        {
            get { return scrollVertBarVisibleSBTChart; }
            set
            {
                if (scrollVertBarVisibleSBTChart != value)
                {
                    scrollVertBarVisibleSBTChart = value;
                    RaisePropertyChanged("ScrollVertBarVisibleSBTChart");
                }
            }
        }
    }
}
