using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Views;
using CommonServiceLocator;

namespace Sdmt.ViewModel
{
    /// <summary>
    /// This class contains static references to all the view models in the
    /// application and provides an entry point for the bindings.
    /// <para>
    /// Use the <strong>mvvminpcc</strong> snippet to add ViewModels to this
    /// locator.
    /// </para>
    /// </summary>
    public class ViewModelLocator
    {
        /// <summary>
        /// Initializes a new instance of the ViewModelLocator class.
        /// </summary>
        public ViewModelLocator()
        {
            // The locator provider must be set before any GetInstance call, and the Main property
            // relies on it.
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

            // The design-time designer gets the design data service. At run time the XML data
            // service is used instead.
            if (ViewModelBase.IsInDesignModeStatic)
            {
                // Create design time view services and models
                SimpleIoc.Default.Register<Model.IDataService, Model.DesignDataService>();
            }
            else
            {
                // Create run time view services and models
                SimpleIoc.Default.Register<Model.IDataService, Model.DataServiceXML>();
            }

            SimpleIoc.Default.Register<IDialogService, DialogService>();

            SimpleIoc.Default.Register<MainViewModel>();
        }

        /// <summary>
        /// Gets the Main property.
        /// </summary>
        public MainViewModel Main
        {
            get
            {
                // SimpleIoc keeps one instance per type, so every binding to Main gets the same
                // MainViewModel.
                return ServiceLocator.Current.GetInstance<MainViewModel>();
            }
        }

        /// <summary>
        /// Cleans up all the resources.
        /// </summary>
        public static void Cleanup()
        {
        }
    }
}
