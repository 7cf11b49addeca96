/*
 * Edits the application options in an options dialog and writes them back when the user saves. The
 * constructor fills the shared formula lists and reads the current template state and default
 * graph list. The caller must then assign ApplicationOptions and call InitSelectedLanguage before
 * the dialog is used. Most bound properties write straight into that shared ApplicationOptions
 * object, and the thrust fields parse user text into it as the user types. SaveOptions copies the
 * remaining UI state into the object and persists it through ReportDataSource, then broadcasts
 * refresh messages through the MvvmLight Messenger. The ApplicationOptions object, the template
 * paths and the formula lists sit in static fields, so every instance of this class shares them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using Sdmt.Model;
using GalaSoft.MvvmLight.CommandWpf;
using Sdmt.Properties;
using static Sdmt.Classes.Utility;
using Sdmt.Classes;
using Sdmt.BusinessObjects;
using System.Windows.Controls;
using Sdmt.View;
using System.Linq;
using System.Windows;
using System.IO;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using System.Globalization;

namespace Sdmt.ViewModel
{
    /// <summary>
    /// OptionViewModel
    /// </summary>
    /// 
    public class OptionViewModel : MyViewModelBase
    {
        /// <summary>
        /// ComboBoxConfigurationName
        /// </summary>
        internal string ComboBoxConfigurationName;

        /// <summary>
        /// YesNoOptions
        /// </summary>
        private readonly List<SelectItem> yesNoOptions = new List<SelectItem>
        {
            new SelectItem { Value = 0, Text = Testi.No },
            new SelectItem { Value = 1, Text = Testi.Si },
        };
        /// <summary>
        /// Binds the 0/1 combo boxes for ShowInclinationData and HasThrust. Value 1 is the only
        /// value that SaveOptions turns into true.
        /// </summary>
        public List<SelectItem> YesNoOptions
        {
            get { return yesNoOptions; }
        }
        
        /// <summary>
        /// GraphTitleLineNumber property
        /// </summary>
        private int graphTitleLineNumber;
        /// <summary>
        /// InitSelectedLanguage does not set this; the constructor seeds it from
        /// ReportDataSource.CurrentOptions. SaveOptions reads MainViewModel.GraphTitleLineNumber,
        /// not this property, so a later change here is saved only if it also reaches
        /// MainViewModel.
        /// </summary>
        public int GraphTitleLineNumber
        {
            get
            {
                return graphTitleLineNumber;
            }
            set
            {
                if (graphTitleLineNumber != value)
                {
                    graphTitleLineNumber = value;
                    RaisePropertyChanged("GraphTitleLineNumber");
                }
            }
        }
        
        /// <summary>
        /// GraphsDefault
        /// </summary>
        private ObservableCollection<string> graphsDefault;
        /// <summary>
        /// Graph configuration names loaded from JsonDefaultGraphs. Both the constructor and
        /// EditTabConfigurations replace the whole collection rather than editing it in place.
        /// </summary>
        public ObservableCollection<string> GraphsDefault
        {
            get
            {
                return graphsDefault;
            }
            set
            {
                if (graphsDefault != value)
                {
                    graphsDefault = value;
                    RaisePropertyChanged("GraphsDefault");
                }
            }
        }
        
        /// <summary>
        /// SelectedGraphsDefault
        /// </summary>
        private string selectedGraphsDefault;
        /// <summary>
        /// The configuration name that EditTabConfigurations passes to the edit window.
        /// </summary>
        public string SelectedGraphsDefault
        {
            get
            {
                return selectedGraphsDefault;
            }
            set
            {
                if (selectedGraphsDefault != value)
                {
                    selectedGraphsDefault = value;
                    RaisePropertyChanged("SelectedGraphsDefault");
                }
            }
        }
        
        /// <summary>
        /// SelectIndexTab property
        /// </summary>
        private string selectIndexTab;
        public string SelectIndexTab
        {
            get
            {
                return selectIndexTab;
            }
            set
            {
                if (selectIndexTab != value)
                {
                    selectIndexTab = value;
                    RaisePropertyChanged("SelectIndexTab");
                }
            }
        }
        
        /// <summary>
        /// LengthOptions
        /// </summary>
        private readonly List<SelectItem> lengthOptions = new List<SelectItem>
        {
            new SelectItem { Value = 0, Text = Testi.Metri },
            new SelectItem { Value = 1, Text = Testi.Piedi },
        };
        /// <summary>
        /// Item values 0 and 1 are the indexes bound by the view. Only the Text of each item is
        /// localised.
        /// </summary>
        public List<SelectItem> LengthOptions
        {
            get { return lengthOptions; }
        }

        /// <summary>
        /// PressureOptions
        /// </summary>
        private readonly List<SelectItem> pressureOptions = new List<SelectItem>
        {
            new SelectItem { Value = 0, Text = "bar" },
            new SelectItem { Value = 1, Text = "kPa" },
        };
        /// <summary>
        /// The texts of these two items are fixed unit symbols and are not read from the localised
        /// resources.
        /// </summary>
        public List<SelectItem> PressureOptions
        {
            get { return pressureOptions; }
        }
        
        /// <summary>
        /// SeriesTypes
        /// </summary>
        private readonly List<SelectItem> seriesTypes = new List<SelectItem>
        {
            new SelectItem { Value = 0, Text = Testi.Spline },
            new SelectItem { Value = 1, Text = Testi.Line },
        };
        /// <summary>
        /// Same 0/1 value scheme as the other option lists in this class.
        /// </summary>
        public List<SelectItem> SeriesTypes
        {
            get { return seriesTypes; }
        }
        
        /// <summary>
        /// LanguageOptions
        /// </summary>
        private readonly List<ComboBoxItem> languageOptions = new List<ComboBoxItem>
        {
            new ComboBoxItem { Tag = "fr-FR", Content = Testi.Francese, IsEnabled = false, HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left, VerticalContentAlignment = System.Windows.VerticalAlignment.Center},
            new ComboBoxItem { Tag = "it-IT", Content = Testi.Italiano, IsEnabled = true, HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left, VerticalContentAlignment = System.Windows.VerticalAlignment.Center},
            new ComboBoxItem { Tag = "en-US", Content = Testi.Inglese, IsEnabled = true, HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left, VerticalContentAlignment = System.Windows.VerticalAlignment.Center},
            new ComboBoxItem { Tag = "es-ES", Content = Testi.Spagnolo, IsEnabled = false, HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left, VerticalContentAlignment = System.Windows.VerticalAlignment.Center},
            new ComboBoxItem { Tag = "de-DE", Content = Testi.Tedesco, IsEnabled = false, HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left, VerticalContentAlignment = System.Windows.VerticalAlignment.Center},
        };
        /// <summary>
        /// The Tag of each item is a culture name. InitSelectedLanguage matches on Tag, and
        /// SaveOptions stores Tag as the language. Only it-IT and en-US are enabled. A stored
        /// language whose item is disabled is still matched, because the lookup does not check
        /// IsEnabled.
        /// </summary>
        public List<ComboBoxItem> LanguageOptions
        {
            get { return languageOptions; }
        }
        
        public ComboBoxItem SelectedLanguage;
        public ComboBoxItem SelectedDecimalSeparator;

        /// <summary>
        /// DecimalSeparatorOptions
        /// </summary>
        private static readonly List<ComboBoxItem> decimalSeparatorOptions = new List<ComboBoxItem>
        {
            new ComboBoxItem { Tag = ",", Content = ",", HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left, VerticalContentAlignment = System.Windows.VerticalAlignment.Center},
            new ComboBoxItem { Tag = ".", Content = ".", HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left, VerticalContentAlignment = System.Windows.VerticalAlignment.Center},
        };

        /// <summary>
        /// A static list, so every instance hands out the same two items. InitSelectedLanguage
        /// matches the stored or culture-derived separator against Tag. A separator other than ","
        /// or "." finds no item.
        /// </summary>
        public List<ComboBoxItem> DecimalSeparatorOptions
        {
            get { return decimalSeparatorOptions; }
        }


        /// <summary>
        /// K0_Options
        /// </summary>
        private static readonly List<SelectItem> k0_Options = new List<SelectItem>();
        /// <summary>
        /// The static list is filled once by the constructor from Constants.K0_Values. Each item's
        /// Value is the parameter Id, which SaveOptions later uses as an index into that same
        /// array.
        /// </summary>
        public List<SelectItem> K0_Options
        {
            get { return k0_Options; }
        }


        /// <summary>
        /// Rm_Options
        /// </summary>
        private static readonly List<SelectItem> rm_Options = new List<SelectItem>();
        public List<SelectItem> Rm_Options
        {
            get { return rm_Options; }
        }


        /// <summary>
        /// Su_Options
        /// </summary>
        private static readonly List<SelectItem> cu_Options = new List<SelectItem>();
        public List<SelectItem> Su_Options
        {
            get { return cu_Options; }
        }

        /// <summary>
        /// OCR_Options
        /// </summary>
        private static readonly List<SelectItem> ocr_Options = new List<SelectItem>();
        public List<SelectItem> OCR_Options
        {
            get { return ocr_Options; }
        }


        /// <summary>
        /// FilterTypeOptions
        /// </summary>
        public List<SelectItem> FilterTypeOptions
        {
            // Returns the shared list from Constants directly, so any change to that list is
            // visible everywhere it is used.
            get { return Constants.FilterTypeOptions; }
        }
        
        /// <summary>
        /// ShowInclinationData
        /// </summary>
        private int showInclinationData;
        /// <summary>
        /// Holds 0 or 1 to match YesNoOptions. InitSelectedLanguage converts the stored bool into
        /// this int, and SaveOptions converts it back with a test for 1.
        /// </summary>
        public int ShowInclinationData
        {
            get
            {
                return showInclinationData;
            }

            set
            {
                if (value != showInclinationData)
                {
                    showInclinationData = value;
                    RaisePropertyChanged("ShowInclinationData");
                }
            }
        }
        
        /// <summary>
        /// HasThrust
        /// </summary>
        private int hasThrust;
        /// <summary>
        /// Uses the same int-for-bool scheme as ShowInclinationData and is mapped to
        /// DmtOptions.HasThrust on save.
        /// </summary>
        public int HasThrust
        {
            get
            {
                return hasThrust;
            }

            set
            {
                if (value != hasThrust)
                {
                    hasThrust = value;
                    RaisePropertyChanged("HasThrust");
                }
            }
        }
        
        /// <summary>
        /// DisplayBladeThickness
        /// </summary>
        private string displayBladeThickness;
        /// <summary>
        /// Keeps the user's text and writes the parsed number into
        /// ApplicationOptions.DmtOptions.ThrustData at once, so ApplicationOptions must be assigned
        /// before this is set. The other Display thrust properties follow the same pattern.
        /// </summary>
        public string DisplayBladeThickness
        {
            get
            {
                return displayBladeThickness;
            }

            set
            {
                if (displayBladeThickness != value)
                {
                    displayBladeThickness = value;
                    // Null or empty text updates only the text field and leaves the stored number
                    // unchanged, so clearing the box does not zero the value.
                    if (!string.IsNullOrEmpty(displayBladeThickness))
                    {
                        ApplicationOptions.DmtOptions.ThrustData.BladeThickness = Convert.ToDouble(displayBladeThickness, CultureInfo.CurrentCulture);
                    }
                    RaisePropertyChanged("DisplayBladeThickness");
                }
            }
        }
        
        /// <summary>
        /// DisplayDeltaToPhi
        /// </summary>
        private string displayDeltaToPhi;
        /// <summary>
        /// Writes into ThrustData.DeltaToPhi with the same empty-text and culture rules as
        /// DisplayBladeThickness.
        /// </summary>
        public string DisplayDeltaToPhi
        {
            get
            {
                return displayDeltaToPhi;
            }

            set
            {
                if (displayDeltaToPhi != value)
                {
                    displayDeltaToPhi = value;
                    if (!string.IsNullOrEmpty(displayDeltaToPhi))
                    {
                        ApplicationOptions.DmtOptions.ThrustData.DeltaToPhi = Convert.ToDouble(displayDeltaToPhi, CultureInfo.CurrentCulture);
                    }
                    RaisePropertyChanged("DisplayDeltaToPhi");
                }
            }
        }
        
        /// <summary>
        /// DisplayBladeWidth
        /// </summary>
        private string displayBladeWidth;
        /// <summary>
        /// Writes into ThrustData.BladeWidth with the same empty-text and culture rules as
        /// DisplayBladeThickness.
        /// </summary>
        public string DisplayBladeWidth
        {
            get
            {
                return displayBladeWidth;
            }

            set
            {
                if (displayBladeWidth != value)
                {
                    displayBladeWidth = value;

                    if (!string.IsNullOrEmpty(displayBladeWidth))
                    {
                        ApplicationOptions.DmtOptions.ThrustData.BladeWidth = Convert.ToDouble(displayBladeWidth, CultureInfo.CurrentCulture);
                    }
                    RaisePropertyChanged("DisplayBladeWidth");
                }
            }
        }
        
        /// <summary>
        /// DisplayDiamFrictionReducer
        /// </summary>
        private string displayDiamFrictionReducer;
        /// <summary>
        /// Writes into ThrustData.DiamFrictionReducer with the same empty-text and culture rules as
        /// DisplayBladeThickness.
        /// </summary>
        public string DisplayDiamFrictionReducer
        {
            get
            {
                return displayDiamFrictionReducer;
            }

            set
            {
                if (displayDiamFrictionReducer != value)
                {
                    displayDiamFrictionReducer = value;

                    if (!string.IsNullOrEmpty(displayDiamFrictionReducer))
                    {
                        ApplicationOptions.DmtOptions.ThrustData.DiamFrictionReducer = Convert.ToDouble(displayDiamFrictionReducer, CultureInfo.CurrentCulture);
                    }
                    RaisePropertyChanged("DisplayDiamFrictionReducer");
                }
            }
        }
        
        /// <summary>
        /// DisplayRodDiameter
        /// </summary>
        private string displayRodDiameter;
        /// <summary>
        /// Writes into ThrustData.RodDiameter with the same empty-text and culture rules as
        /// DisplayBladeThickness.
        /// </summary>
        public string DisplayRodDiameter
        {
            get
            {
                return displayRodDiameter;
            }

            set
            {
                if (displayRodDiameter != value)
                {
                    displayRodDiameter = value;
                    if (!string.IsNullOrEmpty(displayRodDiameter))
                    {
                        ApplicationOptions.DmtOptions.ThrustData.RodDiameter = Convert.ToDouble(displayRodDiameter, CultureInfo.CurrentCulture);
                    }
                    RaisePropertyChanged("DisplayRodDiameter");
                }
            }
        }
        
        /// <summary>
        /// DisplayRodWeight
        /// </summary>
        private string displayRodWeight;
        /// <summary>
        /// Writes into ThrustData.RodWeight with the same empty-text and culture rules as
        /// DisplayBladeThickness.
        /// </summary>
        public string DisplayRodWeight
        {
            get
            {
                return displayRodWeight;
            }

            set
            {
                if (displayRodWeight != value)
                {
                    displayRodWeight = value;

                    if (!string.IsNullOrEmpty(displayRodWeight))
                    {
                        ApplicationOptions.DmtOptions.ThrustData.RodWeight = Convert.ToDouble(displayRodWeight, CultureInfo.CurrentCulture);
                    }
                    RaisePropertyChanged("DisplayRodWeight");
                }
            }
        }


        /// <summary>
        /// Current appoptions
        /// </summary>
        private static ApplicationOptions applicationOptions;
        /// <summary>
        /// The backing field is static, so assigning through one instance changes the object seen
        /// by all instances. The notification is raised only on the instance whose setter ran. The
        /// constructor does not set it.
        /// </summary>
        public ApplicationOptions ApplicationOptions
        {
            get
            {
                return applicationOptions;
            }
            set
            {
                if (applicationOptions != value)
                {
                    applicationOptions = value;
                    RaisePropertyChanged("ApplicationOptions");
                }
            }
        }

        private static string coverPage;
        /// <summary>
        /// Holds the value from OptionsTemplate.TemplateModified("cover"). The backing field is
        /// static, as are those of PortraitPage and LandscapePage, so all instances share the
        /// values.
        /// </summary>
        public string CoverPage
        {
            get
            {
                return coverPage;
            }

            set
            {
                if (value != coverPage)
                {
                    coverPage = value;
                    RaisePropertyChanged("CoverPage");
                }
            }
        }

        private static string portraitPage;
        public string PortraitPage
        {
            get
            {
                return portraitPage;
            }

            set
            {
                if (value != portraitPage)
                {
                    portraitPage = value;
                    RaisePropertyChanged("PortraitPage");
                }
            }
        }

        private static string landScapePage;
        public string LandscapePage
        {
            get
            {
                return landScapePage;
            }

            set
            {
                if (value != landScapePage)
                {
                    landScapePage = value;
                    RaisePropertyChanged("LandscapePage");
                }
            }
        }

        private bool defaultButtonCoverPage;
        /// <summary>
        /// Holds the result of OptionsTemplate.isDefaultPage for CoverPage. It is recomputed after
        /// every edit or reset of the cover template.
        /// </summary>
        public bool DefaultButtonCoverPage
        {
            get
            {
                return defaultButtonCoverPage;
            }

            set
            {
                if (value != defaultButtonCoverPage)
                {
                    defaultButtonCoverPage = value;
                    RaisePropertyChanged("DefaultButtonCoverPage");
                }
            }
        }

        private bool defaultButtonPortraitPage;
        public bool DefaultButtonPortraitPage
        {
            get
            {
                return defaultButtonPortraitPage;
            }

            set
            {
                if (value != defaultButtonPortraitPage)
                {
                    defaultButtonPortraitPage = value;
                    RaisePropertyChanged("DefaultButtonPortraitPage");
                }
            }
        }

        private bool defaultButtonLandscapePage;
        public bool DefaultButtonLandscapePage
        {
            get
            {
                return defaultButtonLandscapePage;
            }

            set
            {
                if (value != defaultButtonLandscapePage)
                {
                    defaultButtonLandscapePage = value;
                    RaisePropertyChanged("DefaultButtonLandscapePage");
                }
            }
        }

        private bool isColoredPointGraph;
        public bool IsColoredPointGraph
        {
            get
            {
                return isColoredPointGraph;
            }

            set
            {
                if (isColoredPointGraph != value)
                {
                    isColoredPointGraph = value;
                    RaisePropertyChanged("IsColoredPointGraph");
                }
            }
        }
        private bool isOneLineTitle;
        public bool IsOneLineTitle
        {
            get
            {
                return isOneLineTitle;
            }

            set
            {
                if (isOneLineTitle != value)
                {
                    isOneLineTitle = value;
                    RaisePropertyChanged("IsOneLineTitle");
                }
            }
        }

        private bool isOneLineReportTitle;
        public bool IsOneLineReportTitle
        {
            get
            {
                return isOneLineReportTitle;
            }

            set
            {
                if (isOneLineReportTitle != value)
                {
                    isOneLineReportTitle = value;
                    RaisePropertyChanged("IsOneLineReportTitle");
                }
            }
        }

        /// <summary>
        /// A plain auto-property that starts as true. Changing it raises no change notification, so
        /// a binding does not see later changes.
        /// </summary>
        public bool AreControlsEnabled
        {
            get; set;
        } = true;

        /// <summary>
        /// Starts as an empty PlotStyle. WindowsPlotStyle replaces it, and SaveOptions saves
        /// whichever instance is current.
        /// </summary>
        private Classes.PlotStyle plotStyle = new Classes.PlotStyle();
        /// <summary>
        /// Opens the series-style editor for the configuration chosen in ComboBoxConfigurationName.
        /// Any exception is logged and not passed to the caller.
        /// </summary>
        public void WindowsPlotStyle(Window owner)
        {
            try
            {
                // The "Default" configuration never opens the editor. A null name is not equal to
                // "Default", so it does open the editor.
                if (ComboBoxConfigurationName != "Default")
                {
                    // A fresh PlotStyle replaces the previous one, so only the style edited last
                    // is saved by SaveOptions.
                    plotStyle = new Classes.PlotStyle()
                    {
                        ConfigurationsName = ComboBoxConfigurationName
                    };
                    WindowEditSerie form = new WindowEditSerie(plotStyle)
                    {
                        Owner = owner
                    };
                    // Modal call: control returns only after the editor window closes.
                    form.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                Log.Wl("OptionViewModel.WindowsPlotStyle", ex, false, true);
            }
        }

        /// <summary>
        /// SaveOptionsCommand
        /// </summary>
        public RelayCommand<Window> SaveOptionsCommand { get; private set; }

        /// <summary>
        /// SaveOptions method
        /// </summary>
        private void SaveOptions(Window dialog)
        {
            // Copies UI-only state into applicationOptions, persists it, and on success closes the
            // dialog and refreshes plots. Any exception is logged and clears the override cursor.
            try
            {
                // Stamps the current options format version on every save.
                applicationOptions.Version = Constants.OptionsVersion;
                // Requires GeneralOptions.SelectedLanguage and SelectedDecimalSeparator to be set,
                // as InitSelectedLanguage does when it finds a match. Each Tag must hold a string
                // for these casts to succeed.
                applicationOptions.GeneralOptions.Language = (string)applicationOptions.GeneralOptions.SelectedLanguage.Tag;
                applicationOptions.GeneralOptions.DecimalSeparator = (string)applicationOptions.GeneralOptions.SelectedDecimalSeparator.Tag;
                // Only the value 1 becomes true, so any other int, such as 0, saves as false.
                applicationOptions.GeneralOptions.ShowInclinationData = (ShowInclinationData == 1) ? true : false;

                applicationOptions.DmtOptions.HasThrust = (HasThrust == 1) ? true : false;
                // Each Id indexes the matching Constants array to refresh the stored display name.
                // An Id outside the array throws, which lands in the catch below.
                applicationOptions.DmtOptions.K0.Name = Constants.K0_Values[applicationOptions.DmtOptions.K0.Id].Name;
                applicationOptions.DmtOptions.Rm.Name = Constants.Rm_Values[applicationOptions.DmtOptions.Rm.Id].Name;
                applicationOptions.DmtOptions.Su.Name = Constants.Su_Values[applicationOptions.DmtOptions.Su.Id].Name;
                applicationOptions.DmtOptions.OCR.Name = Constants.OCR_Values[applicationOptions.DmtOptions.OCR.Id].Name;

                // Both Window codes are set to 4 on every save, whatever value they had before.
                applicationOptions.VsOptions.TrueIntervalOptions.Window.Code = 4;
                applicationOptions.VpOptions.TrueIntervalOptions.Window.Code = 4;

                // Reads the static MainViewModel value, which the constructor seeded from
                // ReportDataSource.CurrentOptions.
                applicationOptions.GraphicOptions.NumberOfLine = MainViewModel.GraphTitleLineNumber;

                // An empty or null message means the save succeeded. Any other text skips the
                // block below, and the dialog stays open.
                string msg = ReportDataSource.SaveOptions(applicationOptions);
                if (string.IsNullOrEmpty(msg))
                {
                    // Setting DialogResult closes a window that was opened with ShowDialog.
                    dialog.DialogResult = true;
                    CustomTabDefault.SetIsDirty(true);
                    // Only the page names "Single" and "Overlay" send a RefreshPlots message. Any
                    // other LastPage sends none.
                    if (MainViewModel.LastPage == "Single")
                    {
                        Messenger.Default.Send(new RefreshPlots { PlotType = "Single" });
                    }
                    else if (MainViewModel.LastPage == "Overlay")
                    {
                        Messenger.Default.Send(new RefreshPlots { PlotType = "Overlay" });
                    }
                }

                // Save the plot style
                if (plotStyle != null)
                {
                    // Runs whether or not ReportDataSource.SaveOptions succeeded.
                    plotStyle.SavePlotStyle();
                }

                // This message and the two steps after it also run on both success and failure of
                // the save.
                Messenger.Default.Send(new NotificationMessage("001 Refresh DMT Table"));
                // Clears any application-wide cursor override. The catch block does the same, so
                // the cursor is reset on every path.
                Mouse.OverrideCursor = null;

                // A MessageSeismogram with a null Seismogram and From set to "Options" goes to any
                // listeners.
                Messenger.Default.Send(new MessageSeismogram { Seismogram = null, From = "Options" });
            }
            catch (Exception ex)
            {
                Log.Wl("OptionViewModel.SaveOptions", ex, false, true);
                Mouse.OverrideCursor = null;
            }
        }
        
        /// <summary>
        /// EditTabConfigurationsCommand
        /// </summary>
        private RelayCommand editTabConfigurationsCommand;
        public RelayCommand EditTabConfigurationsCommand
        {
            get
            {
                // Created on first access and reused afterwards. The other lazily built commands
                // in this class follow the same pattern.
                return editTabConfigurationsCommand ?? (editTabConfigurationsCommand = new RelayCommand(EditTabConfigurations));
            }
        }

        private void EditTabConfigurations()
        {
            try
            {
                // The window gets the selected configuration name and is shown modally.
                EditConfigurationTabWindow form = new EditConfigurationTabWindow(SelectedGraphsDefault);
                form.ShowDialog();

                bool? result = form.DialogResult;
                // The list is reloaded only when the window reports true. A null or false result
                // keeps the current list.
                if (result == true)
                {
                    JsonDefaultGraphs defautGraphs = new JsonDefaultGraphs();
                    // Assigning a new collection through the setter already raises GraphsDefault.
                    GraphsDefault = new ObservableCollection<string>(defautGraphs.GetGraphs());
                    RaisePropertyChanged("GraphsDefault");
                }
            }
            catch (Exception ex)
            {
                Log.Wl("OptionViewModel.EditTabConfigurations", ex, false, true);
            }
        }

        /// <summary>
        /// ResetThrustParamCommand
        /// </summary>
        private RelayCommand resetThrustParamCommand;
        public RelayCommand ResetThrustParamCommand
        {
            get
            {
                return resetThrustParamCommand ?? (resetThrustParamCommand = new RelayCommand(ResetThrustParam));
            }
        }

        private void ResetThrustParam()
        {
            // ThrustData must be replaced before the Display setters below run, because each of
            // those setters writes back into ThrustData.
            ApplicationOptions.DmtOptions.ThrustData = Constants.DefaultThrustData.ShallowCopy();

            // Formats with the current culture, the same culture the setter uses to parse the text
            // back. A setter whose text is unchanged does nothing.
            DisplayBladeThickness = ApplicationOptions.DmtOptions.ThrustData.BladeThickness.ToString(CultureInfo.CurrentCulture);
            DisplayBladeWidth = ApplicationOptions.DmtOptions.ThrustData.BladeWidth.ToString(CultureInfo.CurrentCulture);
            DisplayDeltaToPhi = ApplicationOptions.DmtOptions.ThrustData.DeltaToPhi.ToString(CultureInfo.CurrentCulture);
            DisplayDiamFrictionReducer = ApplicationOptions.DmtOptions.ThrustData.DiamFrictionReducer.ToString(CultureInfo.CurrentCulture);
            DisplayRodDiameter = ApplicationOptions.DmtOptions.ThrustData.RodDiameter.ToString(CultureInfo.CurrentCulture);
            DisplayRodWeight = ApplicationOptions.DmtOptions.ThrustData.RodWeight.ToString(CultureInfo.CurrentCulture);

            // ApplicationOptions itself is the same object, so this notification makes bindings on
            // nested option values read them again.
            RaisePropertyChanged("ApplicationOptions");
        }

        /// <summary>
        /// ResetVsDefaultsCommand
        /// </summary>
        private RelayCommand resetVsDefaultsCommand;
        public RelayCommand ResetVsDefaultsCommand
        {
            get
            {
                return resetVsDefaultsCommand ?? (resetVsDefaultsCommand = new RelayCommand(ResetVsDefaults));
            }
        }

        private void ResetVsDefaults()
        {
            // Replaces the Vs settings with a default-constructed object. The notification that
            // follows is needed because the ApplicationOptions setter is not used.
            ApplicationOptions.VsOptions = new SismogrammaOptions();

            RaisePropertyChanged("ApplicationOptions");
        }

        /// <summary>
        /// ResetVpDefaultsCommand
        /// </summary>
        private RelayCommand resetVpDefaultsCommand;
        public RelayCommand ResetVpDefaultsCommand
        {
            get
            {
                return resetVpDefaultsCommand ?? (resetVpDefaultsCommand = new RelayCommand(ResetVpDefaults));
            }
        }

        private void ResetVpDefaults()
        {
            // Vp gets the same defaults as Vs, except that Step is 1.0.
            ApplicationOptions.VpOptions = new SismogrammaOptions() { Step = 1.0 };
            RaisePropertyChanged("ApplicationOptions");
        }

        private RelayCommand<Window> selectCoverPageCommand;
        public RelayCommand<Window> SelectCoverPageCommand
        {
            get
            {
                return selectCoverPageCommand ?? (selectCoverPageCommand = new RelayCommand<Window>(SelectCoverPage));
            }
        }

        private RelayCommand defaultLandscapePageCommand;
        public RelayCommand DefaultLandscapePageCommand
        {
            get
            {
                return defaultLandscapePageCommand ?? (defaultLandscapePageCommand = new RelayCommand(ResetLandscapePage));
            }
        }

        private RelayCommand editLandscapePageCommand;
        public RelayCommand EditLandscapePageCommand
        {
            get
            {
                return editLandscapePageCommand ?? (editLandscapePageCommand = new RelayCommand(EditLandscapePage));
            }
        }

        private RelayCommand editPortraitPageCommand;
        public RelayCommand EditPortraitPageCommand
        {
            get
            {
                return editPortraitPageCommand ?? (editPortraitPageCommand = new RelayCommand(EditPortraitPage));
            }
        }

        private RelayCommand editCoverPageCommand;
        public RelayCommand EditCoverPageCommand
        {
            get
            {
                return editCoverPageCommand ?? (editCoverPageCommand = new RelayCommand(EditCoverPage));
            }
        }

        private RelayCommand defaultPortraitPageCommand;
        public RelayCommand DefaultPortraitPageCommand
        {
            get
            {
                return defaultPortraitPageCommand ?? (defaultPortraitPageCommand = new RelayCommand(ResetPortraitPage));
            }
        }

        private void EditLandscapePage()
        {
            // Called with no argument before the path below is built, which opens the file in the
            // Sdmt folder under the user's ApplicationData.
            OptionsTemplate.CopyDefaultTemplate();

            // Only the file name of Constants.LandscapeTemplate is kept, and it is joined onto
            // ApplicationData\Sdmt.
            string landscapePath = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Sdmt"), Path.GetFileName(Constants.LandscapeTemplate));
            // UseShellExecute opens the file with the application registered for its type. Nothing
            // in this method catches an exception from Start.
            Process exeProcess = new Process { StartInfo = { FileName = landscapePath, UseShellExecute = true } };

            exeProcess.Start();
            // Blocks the calling thread, here the UI thread, until the started process exits.
            exeProcess.WaitForExit();
            // Reads the template state again after editing and recomputes whether it still counts
            // as the default page.
            LandscapePage = OptionsTemplate.TemplateModified("landscape");
            DefaultButtonLandscapePage = OptionsTemplate.isDefaultPage(LandscapePage);
        }

        private void EditPortraitPage()
        {
            // Same edit flow as EditLandscapePage, using the portrait template and the "portrait"
            // key.
            OptionsTemplate.CopyDefaultTemplate();

            string portraitPath = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Sdmt"), Path.GetFileName(Constants.PortraitTemplate));
            Process exeProcess = new Process { StartInfo = { FileName = portraitPath, UseShellExecute = true } };

            exeProcess.Start();
            exeProcess.WaitForExit();
            PortraitPage = OptionsTemplate.TemplateModified("portrait");
            DefaultButtonPortraitPage = OptionsTemplate.isDefaultPage(PortraitPage);
        }

        private void EditCoverPage()
        {
            OptionsTemplate.CopyDefaultTemplate();

            // Same edit flow as EditLandscapePage, using Constants.DmtFrontPage and the "cover"
            // key.
            string coverPath = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Sdmt"), Path.GetFileName(Constants.DmtFrontPage));
            Process exeProcess = new Process { StartInfo = { FileName = coverPath, UseShellExecute = true } };

            exeProcess.Start();
            exeProcess.WaitForExit();
            CoverPage = OptionsTemplate.TemplateModified("cover");
            DefaultButtonCoverPage = OptionsTemplate.isDefaultPage(CoverPage);
        }

        private RelayCommand defaultCoverPageCommand;
        public RelayCommand DefaultCoverPageCommand
        {
            get
            {
                return defaultCoverPageCommand ?? (defaultCoverPageCommand = new RelayCommand(ResetCoverPage));
            }
        }

        private void ResetLandscapePage()
        {
            bool isToReset = false;

            // Any answer other than Yes, including closing the box, leaves the template unchanged.
            MessageBoxResult res = MessageBox.Show(Testi.TemplateReset, Testi.Notice, MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (res == MessageBoxResult.Yes)
            {
                isToReset = true;
            }

            if (isToReset)
            {
                // The key selects which default template is restored, and the same key is used to
                // read the new state and default flag.
                OptionsTemplate.CopyDefaultTemplate("landscape");
                LandscapePage = OptionsTemplate.TemplateModified("landscape");
                DefaultButtonLandscapePage = OptionsTemplate.isDefaultPage(LandscapePage);
            }
        }

        private void ResetPortraitPage()
        {
            bool isToReset = false;

            MessageBoxResult res = MessageBox.Show(Properties.Testi.TemplateReset, Properties.Testi.Notice, MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (res == MessageBoxResult.Yes)
            {
                isToReset = true;
            }

            if (isToReset)
            {
                OptionsTemplate.CopyDefaultTemplate("portrait");
                PortraitPage = OptionsTemplate.TemplateModified("portrait");
                DefaultButtonPortraitPage = OptionsTemplate.isDefaultPage(PortraitPage);
            }
        }

        private void ResetCoverPage()
        {
            bool isToReset = false;

            MessageBoxResult res = MessageBox.Show(Testi.TemplateReset, Testi.Notice, MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (res == MessageBoxResult.Yes)
            {
                isToReset = true;
            }

            if (isToReset)
            {
                OptionsTemplate.CopyDefaultTemplate("cover");
                CoverPage = OptionsTemplate.TemplateModified("cover");
                DefaultButtonCoverPage = OptionsTemplate.isDefaultPage(CoverPage);
            }
        }

        private void SelectCoverPage(Window obj)
        {
        }

        /// <summary>
        /// Init of OptionViewModel
        /// </summary>
        public OptionViewModel()
        {
            // Each step depends on no earlier caller action except ReportDataSource.CurrentOptions
            // being available. An exception at any step is logged and skips the steps after it,
            // which would leave SaveOptionsCommand, the template values or GraphsDefault unset.
            try
            {
                // Seeds the title line count and pushes it to the static MainViewModel value,
                // which SaveOptions later persists.
                GraphTitleLineNumber = ReportDataSource.CurrentOptions.GraphicOptions.NumberOfLine;
                MainViewModel.GraphTitleLineNumber = GraphTitleLineNumber;

                // The four lists are static, so only the first instance fills them. The K0 count
                // alone decides whether all four are filled.
                if (K0_Options.Count == 0)
                {
                    //Coefficients
                    foreach (DmtFormulaParameter c in Constants.K0_Values)
                    {
                        K0_Options.Add(new SelectItem()
                        {
                            Value = c.Id,
                            Text = c.Name
                        });
                    }

                    //Peak horizontal strain at failure
                    foreach (DmtFormulaParameter phsf in Constants.Rm_Values)
                    {
                        Rm_Options.Add(new SelectItem()
                        {
                            Value = phsf.Id,
                            Text = phsf.Name
                        });
                    }

                    //Shear strength
                    foreach (DmtFormulaParameter ss in Constants.Su_Values)
                    {
                        Su_Options.Add(new SelectItem()
                        {
                            Value = ss.Id,
                            Text = ss.Name
                        });
                    }

                    //Coefficient de SurConsolidation
                    foreach (DmtFormulaParameter ocr in Constants.OCR_Values)
                    {
                        OCR_Options.Add(new SelectItem()
                        {
                            Value = ocr.Id,
                            Text = ocr.Name
                        });
                    }
                }

                // Unlike the other commands, this one is created eagerly here, so it is null if an
                // earlier step threw.
                SaveOptionsCommand = new RelayCommand<Window>(SaveOptions);

                // Makes sure the editable templates exist before their state is read below.
                OptionsTemplate.CopyDefaultTemplate();
                // Cover
                CoverPage = OptionsTemplate.TemplateModified("cover");
                // Passes the backing field, which the line above has just set through the
                // property.
                DefaultButtonCoverPage = OptionsTemplate.isDefaultPage(coverPage);

                // Portrait
                PortraitPage = OptionsTemplate.TemplateModified("portrait");
                DefaultButtonPortraitPage = OptionsTemplate.isDefaultPage(portraitPage);

                // Landscape
                LandscapePage = OptionsTemplate.TemplateModified("landscape");
                DefaultButtonLandscapePage = OptionsTemplate.isDefaultPage(landScapePage);

                // Loads the graph configuration names shown in the default-graphs selector.
                JsonDefaultGraphs defautGraphs = new JsonDefaultGraphs();
                GraphsDefault = new ObservableCollection<string>(defautGraphs.GetGraphs());
            }
            catch (Exception ex)
            {
                Log.Wl("OptionViewModel.OptionViewModel", ex, false, true);
            }
        }

        public void InitSelectedLanguage()
        {
            // Converts stored bools into the 0/1 values used by YesNoOptions. ApplicationOptions
            // must be assigned before this method is called.
            ShowInclinationData = ApplicationOptions.GeneralOptions.ShowInclinationData ? 1 : 0;
            HasThrust = ApplicationOptions.DmtOptions.HasThrust ? 1 : 0;

            // Matches the stored language against each item's Tag. When nothing matches, any
            // SelectedLanguage already set is kept.
            ComboBoxItem foundLocalization = LanguageOptions.FirstOrDefault(x => ((string)x.Tag) == ApplicationOptions.GeneralOptions.Language);
            if (foundLocalization != null)
            {
                ApplicationOptions.GeneralOptions.SelectedLanguage = foundLocalization;
            }

            string decimalSeparator = null;
            // GeneralOptions.Language must be a valid culture name here, or the CultureInfo
            // constructor throws. The culture is used only to supply a fallback separator.
            CultureInfo ci = new CultureInfo(ApplicationOptions.GeneralOptions.Language);
            // A stored separator takes precedence. Only an empty or null value falls back to the
            // language's own separator, for example "," for it-IT or "." for en-US.
            if (string.IsNullOrEmpty(ApplicationOptions.GeneralOptions.DecimalSeparator))
            {
                decimalSeparator = ci.NumberFormat.NumberDecimalSeparator;
            }
            else
            {
                decimalSeparator = ApplicationOptions.GeneralOptions.DecimalSeparator;
            }

            // A separator that is neither "," nor "." matches nothing, and any previous selection
            // is kept.
            ComboBoxItem foundDecimalSeparator = DecimalSeparatorOptions.FirstOrDefault(x => ((string)x.Tag) == decimalSeparator);
            if (foundDecimalSeparator != null)
            {
                ApplicationOptions.GeneralOptions.SelectedDecimalSeparator = foundDecimalSeparator;
            }
        }

        public void OptionsChanged()
        {
            // Lets code that changed the shared options object in place tell the bindings to read
            // it again.
            RaisePropertyChanged("ApplicationOptions");
        }
    }
}
