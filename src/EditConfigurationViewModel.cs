/*
 * A view model for editing default plot configurations. Setting ConfigurationCode looks up the
 * configuration with that name in a newly built CustomTabDefault(false) model and stores it in
 * Configuration. For known names it also sets a readable ConfigurationTitle. Each property raises
 * a change notification only when its value actually changes.
 */
using System.Linq;
using GalaSoft.MvvmLight;
using Sdmt.Model;

namespace Sdmt
{
    /// <summary>
    /// ViewModel editacie konfiguracie predvolenych grafov
    /// </summary>
    class EditConfigurationViewModel : MyViewModelBase
    {
        private string configurationTitle;

        private Configuration configuration;

        private string configurationCode;

        /// <summary>
        /// Nazov zodpovedajuci predvolenemu ConfigurationCode
        /// </summary>
        public string ConfigurationTitle
        {
            get => configurationTitle;

            set
            {
                // The string comparison is by value, so assigning the same title raises no
                // notification.
                if (configurationTitle != value)
                {
                    configurationTitle = value;
                    RaisePropertyChanged(nameof(ConfigurationTitle));
                }
            }
        }
        /// <summary>
        /// presna polozka zoskupenia
        /// </summary>
        public Configuration Configuration
        {
            get => configuration;

            set
            {
                if (configuration != value)
                {
                    configuration = value;
                    RaisePropertyChanged(nameof(Configuration));
                }
            }
        }
        /// <summary>
        /// kod konfiguracie pouzity pre vyber zoskupenia
        /// </summary>
        public string ConfigurationCode
        {
            get => configurationCode;
            
            set
            {
                if (configurationCode != value)
                {
                    configurationCode = value;
                    // A fresh CustomTabDefault is built on every code change, so the lookup runs
                    // against newly created configurations rather than a cached list.
                    CustomTabDefault model = new CustomTabDefault(false);

                    // FirstOrDefault takes the first configuration whose name matches and gives
                    // null when none does.
                    Configuration = model.CustomTabModel.Configurations.FirstOrDefault(x => x.ConfigurationName == configurationCode);

                    //Aktuazicia titulku pre jednotlive konfiguracie
                    if (Configuration != null)
                    {


                        // A name not listed here, or a null Configuration, leaves the previous
                        // ConfigurationTitle in place rather than clearing it.
                        switch (Configuration.ConfigurationName)
                        {
                            case "DMT":
                                ConfigurationTitle = "Default Plots For Test Measurements: DMT";
                                break;

                            case "DMT-VS":
                                ConfigurationTitle = "Default Plots For Test Measurements: DMT, S-wave";
                                break;

                            case "DMT-VP":
                                ConfigurationTitle = "Default Plots For Test Measurements: DMT, P-wave";
                                break;

                            case "DMT-VS-VP":
                                ConfigurationTitle = "Default Plots For Test Measurements: DMT, S-wave, P-wave";
                                break;

                            case "VS":
                                ConfigurationTitle = "Default Plots For Test Measurements: S-wave";
                                break;

                            case "VP":
                                ConfigurationTitle = "Default Plots For Test Measurements: P-wave";
                                break;

                            case "VS-VP":
                                ConfigurationTitle = "Default Plots For Test Measurements: S-wave, P-wave";
                                break;
                        }
                    }

                    // This notification is raised after Configuration and ConfigurationTitle have
                    // been updated, so listeners reacting to the code change already see the
                    // matching configuration and title.
                    RaisePropertyChanged(nameof(ConfigurationCode));
                }

            }
        }

    }
}
