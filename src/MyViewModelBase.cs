/*
 * Base for the application's view models. It resolves the shared MainViewModel through the service
 * locator on first use and caches it. It exposes IsDirty and SaveAlways flags that raise change
 * notifications only on real changes.
 */
using System.ComponentModel.DataAnnotations;
using GalaSoft.MvvmLight;
using Sdmt.Model;
using Sdmt.ViewModel;

namespace Sdmt
{
    public class MyViewModelBase : ViewModelBase
    {
        private MainViewModel mainViewModel;
        private bool isDirty;
        private bool saveAlways;

        public string Name { get; set; }
        public MainViewModel MainViewModel
        {
            get
            {
                if (mainViewModel == null)
                {
                    // The lookup happens at most once per instance while it succeeds; later reads
                    // return the cached reference.
                    mainViewModel = CommonServiceLocator.ServiceLocator.Current.GetInstance<MainViewModel>();
                }

                return mainViewModel;
            }
        }

        public bool IsDirty
        {
            get { return isDirty; }
            set
            {
                if (isDirty != value)
                {
                    isDirty = value;
                    RaisePropertyChanged("IsDirty");
                }
            }
        }

        public bool SaveAlways
        {
            get { return saveAlways; }
            set
            {
                if (saveAlways != value)
                {
                    saveAlways = value;
                    RaisePropertyChanged("SaveAlways");
                }
            }
        }

        /// <summary>
        /// By default returns null; derived view models override it to supply their own saved form.
        /// </summary>
        public virtual string SaveData()
        {
            return null;
        }
    }
}
