namespace Sdmt.View {
    using GalaSoft.MvvmLight.Messaging;
    using Sdmt.Classes;
    using Sdmt.Model;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Shapes;
    using Telerik.Windows.Controls;
    using Plot = Sdmt.Model.Plot;

    /// <summary>
    /// Logica di interazione per EditConfiguration.xaml
    /// </summary>
    public partial class EditConfiguration : UserControl
    {
        /// <summary>
        /// Shared by both drag sources: a left press on a tree item or a plot box sets it together
        /// with startPoint, and the matching PreviewMouseMove handler starts DoDragDrop once the
        /// pointer passes the system drag distance, then clears it.
        /// </summary>
        private bool isDragging;
        /// <summary>
        /// Pointer position at the press, taken relative to the window with GetPosition(null), so
        /// the move handlers compare it with positions taken the same way.
        /// </summary>
        private Point startPoint;
        /// <summary>
        /// Only removed from PlotPanel and set to null by TreeViewItem_MouseMove, and offset by 10
        /// pixels in UpdateDragTextBlockPosition when it is not null.
        /// </summary>
        private TextBlock dragTextBlock;

        /// <summary>
        /// Box name set in the constructor to "ChartSBTChart"; an entry with this name takes three
        /// grid columns instead of one, is capped at 400 wide, and needs three free columns to be
        /// dropped onto a box.
        /// </summary>
        private string LargePlot;
       

        /// <summary>
        /// Ordered plot entries of the selected tab: list index is the left-to-right order, and
        /// InsertPlotBox rewrites each entry's col to its index. The same list instance is the
        /// tab's value in DroppedTextDictionary, so in-place edits reach SaveAll.
        /// </summary>
        private List<DroppedText> DroppedTextList;
        
        /// <summary>
        /// Replaced by Giallino the first time a box is selected through PlotBox_ChangeBackground.
        /// </summary>
        private SolidColorBrush BackgroundSelected;
        /// <summary>
        /// Background of the selected plot box; the selection is found again by comparing a box's
        /// Background with this brush, by reference in the switch handlers and by ToString in
        /// SetInfo and GetGiallinoPos. The constructor sets it to Brushes.White.
        /// </summary>
        private SolidColorBrush Giallino;
        /// <summary>
        /// Half-transparent light gray (alpha 128) used for unselected plot boxes and for the
        /// option panel when nothing is selected.
        /// </summary>
        private System.Windows.Media.Brush Grigino;
        /// <summary>
        /// DropArea, GridMain, PlotsGrid, PlotsTabOptions and Plotboxs cache the selected tab's
        /// elements; SetPlotBoxs refreshes them, and until it runs again after a tab change they
        /// still point at the previous tab. BoxGrid also assigns PlotsTabOptions while it builds a
        /// tab.
        /// </summary>
        private Border DropArea;
        private Grid GridMain;
        private Grid PlotsGrid;
        private PlotsTabOptions PlotsTabOptions;
        private List<Border> Plotboxs;
        /// <summary>
        /// Plot lists per tab, keyed by the text of the first TextBlock in the tab header, not by
        /// the title edited in PlotsTabOptions.
        /// </summary>
        private Dictionary<string, List<DroppedText>> DroppedTextDictionary;
        private Dictionary<string, bool> DepthAxisDictionary;
        private string TabName;
        /// <summary>
        /// False only when a tab's depth option reads exactly "depth"; set when a tab grid is built
        /// and when a depth combo changes.
        /// </summary>
        private bool ShowZAbs;       

        // Se serve uno stato "globale" del controllo
        private EditConfigurationViewModel vm
        {
            get { return DataContext as EditConfigurationViewModel; }
            set { }
        }
        /// <summary>
        /// Set once in the constructor; the value "Default" keeps the Save button disabled, so that
        /// set can only be saved under a new name.
        /// </summary>
        private string DefaultGraphs { get; }
        /// <summary>
        /// Holds the Tab passed as sender by the latest PlotOptionChanged event of any tab.
        /// </summary>
        public Sdmt.Model.Tab PlotOptions { get; private set; }
        /// <summary>
        /// Null until OnPlotStyle returns OK; SaveAll copies its plot type, dot size and line
        /// thickness onto the saved configuration and then sets it back to null.
        /// </summary>
        private Classes.PlotStyle PlotStyle;
        /// <summary>
        /// Set by each editing handler; SaveAll sets it to false only after the JSON file has been
        /// written, and the save handlers read it afterwards to decide whether the save succeeded.
        /// </summary>
        public bool IsDirty;
        // Costruttore di default
        public EditConfiguration()
        {
            // Builds an empty editor: it sets a fresh view model but loads no tree or tabs, and
            // none of the fields assigned by the other constructor are initialized.
            try
            {
                // Named controls such as btnSave and GroupOptions exist only after
                // InitializeComponent, so it runs before anything touches them.
                InitializeComponent();
                DataContext = new EditConfigurationViewModel();
            }
            catch (Exception ex)
            {
                Log.Wl("EditConfiguration()",ex);
            }
        }

        // Costruttore che accetta il codice configurazione
        public EditConfiguration(string configurationCode, string defaultGraphs)
        {
            try
            {
                InitializeComponent();
                IsDirty = false;
                PlotStyle = null;
                DefaultGraphs = defaultGraphs;
                btnSaveAs.IsEnabled = true;
                // Only the exact value "Default" disables Save; any other name, including
                // "default", leaves it enabled.
                btnSave.IsEnabled = DefaultGraphs == "Default" ? false : true;
                btnSave.Click += Save_Click;
                btnSaveAs.Click += SaveAs_Click;

                Grigino = new SolidColorBrush(Color.FromArgb(128, 211, 211, 211));
                Giallino = Brushes.White;
                LargePlot = "ChartSBTChart";

                DroppedTextDictionary = new Dictionary<string, List<DroppedText>>();
                DroppedTextList = new List<DroppedText>();
                DepthAxisDictionary = new Dictionary<string, bool>();

                // Semi-transparent tint (alpha 128), replaced by Giallino when a box is first
                // selected.
                BackgroundSelected = new SolidColorBrush(Color.FromArgb(128, 250, 235, 215));
                GroupOptions.Background = Grigino;
                // The view model must be in place before vm is written below, because vm reads
                // DataContext.
                DataContext = new EditConfigurationViewModel();
                ShowWaterMark.IsChecked = false;
                PanelShowWaterMark.Visibility = Visibility.Hidden;

                // CreateTreView splits ConfigurationCode and CreateTab builds box models from it,
                // so it is assigned before LoadConfiguration runs.
                vm.ConfigurationCode = configurationCode;
                LoadConfiguration();
                // The selected tab's content is part of the visual tree on Loaded, when
                // SetPlotBoxs fills the tab cache for the first time.
                Loaded += EditConfiguration_Loaded;
            }
            catch (Exception ex)
            {
                Log.Wl("EditConfiguration()", ex);
            }
        }
        void Save_Click(object sender, RoutedEventArgs e)
        {
            // A tab with no plot boxes stops the save after its warning dialog.
            if (Validazione())
            {
                Mouse.OverrideCursor = Cursors.Wait;
                // Ottieni il nome della configurazione selezionata
                JsonDefaultGraphs jsonDefaultGraphs = new JsonDefaultGraphs();
                // Save writes over the set currently selected in JsonDefaultGraphs, not a name
                // typed by the user.
                string name = jsonDefaultGraphs.GetSelectedGraph();

                // Both spellings of the built-in set are refused without a message; other casings
                // such as "DEFAULT" pass this check.
                if(name == "default" || name == "Default")
                {

                    Mouse.OverrideCursor = null;
                    return;
                }

                // Salva la configurazione
                // SaveAll clears IsDirty only once the layout has been written.
                IsDirty = true;
                SaveAll( name);

                // Ripristina il cursore del mouse
                Mouse.OverrideCursor = null;
                // SaveAll leaves IsDirty true when it catches an exception or finds no
                // configuration matching vm.ConfigurationCode, so no confirmation is shown in
                // those cases.
                if (IsDirty)
                    return;
                // The success message is shown only when SaveAll has written the layout.
                string msg = $"Default plots for test measurements '{vm.ConfigurationCode}'\nhave been successfully updated" ;

                MessageBoxCustom _msgBox = new MessageBoxCustom
                    (
                        Window.GetWindow(this),
                        msg,
                        MessageBoxButton.OK,
                        MessageBoxImage.Information
                    );
                _msgBox.ShowDialog();
            }
        }
        /// <summary>
        /// Saves under a new name chosen in SaveGraphsDefault, then makes that set the selected
        /// one.
        /// </summary>
        void SaveAs_Click(object sender, RoutedEventArgs e)
        {
            if (Validazione())
            {
                // Crea la finestra di salvataggio
                SaveGraphsDefault saveTable = new SaveGraphsDefault(Window.GetWindow(this));

                // Mostra la finestra di dialogo per il nome della configurazione
                var result = saveTable.ShowDialog();

                // Verifica se la finestra è stata chiusa premendo il pulsante "Salva"
                if (result == true) // result sarà true se la finestra di dialogo è stata chiusa con il pulsante "Salva"
                {
                    string name = saveTable.ConfigurationName;
                    // Verifica che il nome della configurazione non sia vuoto
                    if (!string.IsNullOrEmpty(name))
                    {
                        // Salva la configurazione
                        Mouse.OverrideCursor = Cursors.Wait;
                        // SaveAll clears IsDirty only once the layout has been written.
                        IsDirty = true;
                        SaveAll( name);

                        // Ripristina il cursore del mouse
                        Mouse.OverrideCursor = null;
                        // A failed SaveAll leaves the selected set and the Save button unchanged.
                        if (IsDirty)
                            return;
                        string msg = $"Default plots for test measurements '{vm.ConfigurationCode}'\nhave been successfully saved as '{name}'";

                        MessageBoxCustom _msgBox = new MessageBoxCustom
                            (
                                Window.GetWindow(this),
                                msg,
                                MessageBoxButton.OK,
                                MessageBoxImage.Information
                            );
                        _msgBox.ShowDialog();

                        JsonDefaultGraphs jsonDefaultGraphs = new JsonDefaultGraphs();
                        // The new name becomes the selected set before the message is sent, so
                        // later Save clicks and any recipient reading JsonDefaultGraphs see it.
                        jsonDefaultGraphs.SetSelectedGraph(name);
                        var msgChanger = new ChangeConfigurationPlot
                        {
                            Conf = name
                        };
                        // Broadcasts through the MVVM Light default messenger to whatever has
                        // registered for ChangeConfigurationPlot, with Conf carrying the new name.
                        Messenger.Default.Send(msgChanger);
                        // Once a custom name is selected, Save is enabled even when the editor was
                        // opened on "Default".
                        btnSave.IsEnabled = true;
                    }

                }
            }
        }
        /// <summary>
        /// Walks the tabs in display order and stops at the first whose PlotsGrid has no Border
        /// children, warning with that tab's PlotsTabOptions title. InsertPlotBox adds only plot
        /// boxes to PlotsGrid, so the count is the tab's plot count, and tabs never visited still
        /// show the boxes CreateTab drew.
        /// </summary>
        private bool Validazione()
        {
            var tabs = ConfigurationEditorTabControl.Items;

            foreach (RadTabItem tab in tabs)
            {
                // Ottieni le plot boxes
                var plotBoxes = ((tab.Content as Grid).Children.OfType<Grid>().FirstOrDefault(x => x.Name == "PlotsGrid").Children.OfType<Border>()).ToList();

                // Ottieni le opzioni del Tab
                var _PlotsTabOptions = (tab.Content as Grid).Children.OfType<PlotsTabOptions>().FirstOrDefault();

                if (plotBoxes.Count == 0)
                {
                    string tabTitle = _PlotsTabOptions.TabTitle;
                    MessageBoxCustom _msgBox = new MessageBoxCustom
                        (
                            Window.GetWindow(this),
                            tabTitle + " tab is empty",
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning,
                            250
                        );
                    _msgBox.ShowDialog();

                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Refreshes the tab cache from the selected tab's content grid, whose children BoxGrid
        /// arranges as PlotsTabOptions, the Border named DropBorder and the Grid named PlotsGrid.
        /// With no tab selected it returns and the cache keeps its old values.
        /// </summary>
        private void SetPlotBoxs()
            {
            var selectedTab = ConfigurationEditorTabControl.SelectedItem as RadTabItem;
            if (selectedTab == null)
                return ;
            GridMain = selectedTab.Content as Grid;
            DropArea = GridMain.Children.OfType<Border>().FirstOrDefault(x => x.Name == "DropBorder");
            PlotsTabOptions = GridMain.Children.OfType<PlotsTabOptions>().FirstOrDefault();
            PlotsGrid = GridMain.Children.OfType<Grid>().FirstOrDefault(x => x.Name == "PlotsGrid");
            // Snapshot of the boxes now in PlotsGrid; InsertPlotBox replaces the children
            // afterwards, so callers that need the new boxes call SetPlotBoxs again, as
            // SetGiallino does.
            Plotboxs = (PlotsGrid.Children.OfType<Border>()).ToList();
            }
        // Metodo per salvare le configurazioni
        private void SaveAll( string name)
        {
            try
                {
                // Recupera dove c'è il file
                string commonAppDataFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

                // Nome del file delle configurazioni
                string originalFilePath = "tabs_custom.json";

                // Oggetti 
                CustomTabDefault tabDefault = new CustomTabDefault(true);
                var CustomTabModelLocal = tabDefault.CustomTabModel;
                // Box models map the editor's display names (BoxName) back to the parameter codes
                // (BoxParam) stored in the file.
                EditorBoxModel bm = new EditorBoxModel(vm.ConfigurationCode);
                var boxes = bm.GetBoxModels();
                UserConfigurations usc;
                ListConfigurations lconf = new ListConfigurations();
                // Codice per ottenere il file e il tab e fare la modifica
                string code = vm.ConfigurationCode;
                // Crea il percorso completo al file
                string savedFilePath = System.IO.Path.Combine(commonAppDataFolderPath, "Sdmt", originalFilePath);
                bool isNew = true;

                // Controlla se il file esiste già
                if (System.IO.File.Exists(savedFilePath))//Esiste già il file
                {
                    // Carica il contenuto dal file JSON
                    string jsonString = System.IO.File.ReadAllText(savedFilePath);

                    // Deserializza il JSON nella nostra struttura dati
                    usc = Newtonsoft.Json.JsonConvert.DeserializeObject<UserConfigurations>(jsonString);
                    var lc = usc.ListConfigurations.FirstOrDefault(x => x.ConfigurationsName == name);
                    if (lc != null)//ho il nome della Grahs da aggiornare
                        {
                        lconf = lc;
                        isNew = false;
                        }
                    else
                        {
                        lconf = new ListConfigurations
                        {
                        ConfigurationsName = name,
                        };
                        }
                    }
                else//creo un nuovo file e una nuova configuration
                    {
                    // A new file starts at Version 0 with a list that will hold only this set.
                    usc = new UserConfigurations
                        {
                        Version = 0,
                        };
                    usc.ListConfigurations = new List<ListConfigurations>();
                    lconf = new ListConfigurations
                        {
                        ConfigurationsName = name,
                        };
                    }


                // Configurazione corrente da aggiornare con i tab dell'editor
                Sdmt.Model.Configuration configuration = CustomTabModelLocal.Configurations.FirstOrDefault(x => x.ConfigurationName == code);
                if (configuration != null)
                {
                    // Tabs are rebuilt in the tab control's current order, so moves made with the
                    // header menu decide the saved order.
                    configuration.Tabs.Clear();
                    foreach (RadTabItem tab in ConfigurationEditorTabControl.Items)
                    {
                        var headerPanel = (tab.Header as StackPanel);
                        var headerText = ((TextBlock)headerPanel.Children[0]).Text;
                        // A header text with no dictionary entry throws here, and the catch ends
                        // the save with IsDirty still true.
                        var droppedTexts = DroppedTextDictionary[headerText];

                        // Ottengo le opzioni del Tab
                        Grid tabGrid = tab.Content as Grid;
                        // The saved title comes from the tab's PlotsTabOptions, so a title edited
                        // there is saved even though the dictionary key stays the header text.
                        var tabOptions = tabGrid.Children.OfType<PlotsTabOptions>().First();
                        var TabTitle = tabOptions.TabTitle;
                        var TabDepth = tabOptions.TabDepth;

                        List<Sdmt.Model.Plot> Pltos = new List<Sdmt.Model.Plot>();
                        foreach (var plot in droppedTexts)
                            {
                            // Entries whose name matches no box model are left out of the saved
                            // tab.
                            var bx = boxes.FirstOrDefault(x => x.BoxName == plot.PlotText);
                            if (bx != null)
                                {
                                Pltos.Add(new Sdmt.Model.Plot
                                {
                                    PlotParam = bx.BoxParam,
                                    IsWater = plot.ShowWaterMark,
                                    ColorPoints = plot.ColorPoints,
                                });

                                }

                            }


                        Sdmt.Model.Tab t = new Sdmt.Model.Tab
                        {
                            TabTitle = TabTitle,
                            ShowZabs = TabDepth == "depth"? false: true,
                            Plots = Pltos
                        };
                        configuration.Tabs.Add(t);
                        // The style applies to the whole configuration; it is assigned once per
                        // tab with the same values.
                        if (PlotStyle != null)
                            {
                            configuration.PlotType = this.PlotStyle.PlotType;
                            configuration.DotSize = this.PlotStyle.DotSize;
                            configuration.LineThickness = this.PlotStyle.LineThickness;
                            }
                        }
                    //Copio la configurazione tutta
                    lconf.Configurations = CustomTabModelLocal.Configurations;
                    
                    // For an existing set, lconf is the entry already found in usc, so the lookup
                    // below returns the same object again.
                    if(isNew)
                        usc.ListConfigurations.Add(lconf);
                    else
                        {
                        var existingConf = usc.ListConfigurations.FirstOrDefault(x => x.ConfigurationsName == name);
                        if (existingConf != null)
                            existingConf.Configurations = lconf.Configurations;
                        }



                    // Salva il nuovo JSON nel file
                    string newJsonString = Newtonsoft.Json.JsonConvert.SerializeObject(usc, Newtonsoft.Json.Formatting.Indented);
                    // The whole file is replaced by the re-serialized list, which still holds
                    // every other named set read from it.
                    System.IO.File.WriteAllText(savedFilePath, newJsonString);

                    // Gestione del menu delle config di defult
                    JsonDefaultGraphs jsonDefaultGraphs = new JsonDefaultGraphs();
                    // A name is registered in the default-graphs list at most once, so saving over
                    // an existing set does not add it again.
                    if (!jsonDefaultGraphs.GetGraphs().Contains(name))
                    {
                        jsonDefaultGraphs.Add(name);//Aggiungo in lista
                        jsonDefaultGraphs.Save(true);//Salvo
                    }
                    // Reached only after a successful write; clearing PlotStyle means a later save
                    // applies no style unless OnPlotStyle returns OK again.
                    IsDirty = false;
                    PlotStyle = null;
                }
            }
            catch (Exception ex)
            {
                Log.Wl("EditConfiguration.SaveAll",ex);
                // Any exception, including from reading, parsing or writing the file, ends here
                // with IsDirty unchanged, which the save handlers treat as failure.
                Mouse.OverrideCursor = null;
            }
            }

        private void EditConfiguration_Loaded(object sender, RoutedEventArgs e)
        {
            SetPlotBoxs();
        }

        // Metodo per caricare la configurazione
        private void LoadConfiguration()
        {
            try
                {
                // Crearela list view
                CreateTreView();

                // Creo i tab
                CreateTab();

                ConfigurationEditorTabControl.SelectionChanged += ConfigurationEditorTabControl_SelectionChanged;
                }
                    
            catch (Exception ex)
                {
                Log.Wl("EditConfiguration.LoadConfiguration",ex);
                }
            }

      
        /// <summary>
        /// Builds one RadTabItem per tab of vm.Configuration. Each tab with plots is selected in
        /// turn so that InsertPlotBox and DropAreaToggle, which work on the selected tab, draw into
        /// it; the first tab is then reselected and its list becomes DroppedTextList.
        /// </summary>
        private void CreateTab()
        {
            try
            {
                // Ottengo la configurazione
                Sdmt.Model.Configuration configuration = vm.Configuration;

                EditorBoxModel bm = new EditorBoxModel(vm.ConfigurationCode);
                var boxes = bm.GetBoxModels();
                // Ciclo tutti i tab della Configurazione
                for (int i = 0; i < configuration.Tabs.Count; i++)
                {
                    var tabModel = configuration.Tabs[i];
                    RadTabItem tabItem = new RadTabItem();
                    tabItem.Tag = "tabItem_" + i.ToString();
                    // Titles over 30 characters show their first 27 plus "...", so a 35-character
                    // title becomes a 30-character header.
                    tabItem.Header = NewTab(tabModel.TabTitle.Length > 30 ?tabModel.TabTitle.Substring(0,27) + "...":tabModel.TabTitle);
                    // The tab index lets BoxGrid read the same tab from vm.Configuration.Tabs for
                    // its PlotsTabOptions.
                    tabItem.Content =  BoxGrid(i, false, tabModel.Plots);
                    ConfigurationEditorTabControl.Items.Add(tabItem);
                    // A fresh list per tab, so each tab's dictionary value is its own object.
                    DroppedTextList = new List<DroppedText>();
                    if (tabModel.Plots != null)
                    {
                        //Aggiunta le plots al tab corrente di questa itirazione
                        int j = 0;
                        foreach (var plot in tabModel.Plots)
                        {
                            // For the "DMT" configuration a stored "G0" is rewritten on the loaded
                            // plot itself to "G0DMT" before the box lookup.
                            if(plot.PlotParam == "G0" && configuration.ConfigurationName =="DMT")
                                plot.PlotParam = "G0DMT";
                            //Passo la boxname alla drop list (DroppedText)
                            var bx = boxes.FirstOrDefault(x => x.BoxParam == plot.PlotParam);
                            if (bx != null)
                            {
                                DroppedTextList.Add(new DroppedText
                                {
                                    PlotText = bx.BoxName,
                                    col = j,
                                    ShowWaterMark = plot.IsWater,
                                    isSelected = false,
                                    ColorPoints = plot.ColorPoints
                                });
                                
                            }
                        }
                            //Aggiungo le plots al tab correte
                            DroppedTextDictionary[tabModel.TabTitle] = DroppedTextList;
                            //Setto questo tab come attivo
                            ConfigurationEditorTabControl.SelectedIndex = i;
                            DropAreaToggle(false);//DropAreaToggle
                            InsertPlotBox();

                        }
                    //Resto qui finchè non ho costruito tutti i tab
                }
                //Seleziono il primo tab
                ConfigurationEditorTabControl.SelectedIndex = 0;

                // E setto la lista delle dropped box del tab corrente
                var headerPanel = ((ConfigurationEditorTabControl.SelectedItem as RadTabItem).Header as StackPanel).Children[0] as TextBlock;
                var headerText = headerPanel.Text;
                DroppedTextList = DroppedTextDictionary[headerText];

                SetColorTab();
                //Controllo il context menu
                ConfigurationEditorTabControl.ContextMenu = HeaderMenu(false);

            }
            catch (Exception ex)
            {
                Log.Wl("EditConfiguration.CreateTab",  ex);
            }
        }
        /// <summary>
        /// Builds a header menu whose items are told apart by Tag: "add" always, and when all is
        /// true also "remove", "right", "left", "first" and "last", with separators between the
        /// groups.
        /// </summary>
        private ContextMenu HeaderMenu(bool all, int tabIndex = -1)
        {
            try
            {
                // Gestione del click destro per rimuovere un tab
                ContextMenu _cm = new ContextMenu();
                // On each opening, hides the left and first moves on the first tab and the right
                // and last moves on the last tab; with a single tab all four hide. Items are not
                // shown again on the same menu, but SetColorTab builds a new one each time it
                // runs.
                _cm.Opened += (sender, e) =>
                    {
                        int indx = ConfigurationEditorTabControl.SelectedIndex;
                        foreach (var item in (sender as ContextMenu).Items)
                            {
                            // Separators fail this type check, so only MenuItems are read through
                            // Tag.
                            if (item.GetType() == typeof(MenuItem))
                                {
                                MenuItem mnit = item as MenuItem;
                                if (indx ==0)
                                    {
                                    if (mnit.Tag.ToString() == "left" || mnit.Tag.ToString() == "first")
                                        mnit.Visibility = Visibility.Collapsed;
                                    }
                                if (indx == (ConfigurationEditorTabControl.Items.Count - 1))
                                    {
                                    if (mnit.Tag.ToString() == "right" || mnit.Tag.ToString() == "last")
                                        mnit.Visibility = Visibility.Collapsed;
                                    }
                                }

                            }
                    };
                MenuItem miTab = new MenuItem()
                {
                    Header = "Add new tab",
                    Icon = new Image()
                    {
                        Source = FontAwesome.WPF.ImageAwesome.CreateImageSource(FontAwesome.WPF.FontAwesomeIcon.Plus, Brushes.Black),
                        Width = 10,
                        Height = 10
                    },
                    Tag = "add"
                };
                miTab.Click += NewTab_Click;
                _cm.Items.Add(miTab);
                if (all)
                {

                    MenuItem miTab43 = new MenuItem()
                    {
                        Header = "Remove this tab",
                        Icon = new Image()
                        {
                            Source = FontAwesome.WPF.ImageAwesome.CreateImageSource(FontAwesome.WPF.FontAwesomeIcon.Times, Brushes.Black),
                            Width = 10,
                            Height = 10
                        },
                        Tag = "remove"
                    };
                    miTab43.Click += RemoveTab_Click;
                    _cm.Items.Add(miTab43);

                    Separator sep = new Separator();
                    _cm.Items.Add(sep);

                    MenuItem miTabr = new MenuItem()
                    {
                        Header = "Move right",
                        Icon = new Image()
                        {
                            Source = FontAwesome.WPF.ImageAwesome.CreateImageSource(FontAwesome.WPF.FontAwesomeIcon.ArrowRight, Brushes.Black),
                            Width = 10,
                            Height = 10
                        },
                        Tag = "right"
                    };
                    miTabr.Click += MoveTab_Click;
                    _cm.Items.Add(miTabr);
                    MenuItem miTabl = new MenuItem()
                    {
                        Header = "Move left",
                        Icon = new Image()
                        {
                            Source = FontAwesome.WPF.ImageAwesome.CreateImageSource(FontAwesome.WPF.FontAwesomeIcon.ArrowLeft, Brushes.Black),
                            Width = 10,
                            Height = 10,

                        },
                        Tag = "left"
                    };
                    miTabl.Click += MoveTab_Click;
                    _cm.Items.Add(miTabl);
                    Separator sep1 = new Separator();
                    _cm.Items.Add(sep1);

                    MenuItem miTabfirst = new MenuItem()
                    {
                        Header = "Move first",
                        Icon = new Image()
                        {
                            Source = FontAwesome.WPF.ImageAwesome.CreateImageSource(FontAwesome.WPF.FontAwesomeIcon.ArrowLeft, Brushes.Black),
                            Width = 10,
                            Height = 10

                        },
                        Tag = "first"
                    };
                    miTabfirst.Click += MoveTab_Click;
                    _cm.Items.Add(miTabfirst);
                    MenuItem miTablast = new MenuItem()
                    {
                        Header = "Move last",
                        Icon = new Image()
                        {
                            Source = FontAwesome.WPF.ImageAwesome.CreateImageSource(FontAwesome.WPF.FontAwesomeIcon.ArrowRight, Brushes.Black),
                            Width = 10,
                            Height = 10

                        },
                        Tag = "last"
                    };
                    miTablast.Click += MoveTab_Click;
                    _cm.Items.Add(miTablast);
                }

                return _cm;
            }
            catch (Exception ex)
            {
                Log.Wl("EditConfiguration.HeaderMenu", ex);
                return null;
            }

        }
        /// <summary>
        /// Moves the selected tab by removing its item and inserting it at the new index, then
        /// selects it there. With four tabs and the second selected, "last" removes index 1 and
        /// appends it, ending at index 3. At either end the matching move does nothing, yet IsDirty
        /// is still set.
        /// </summary>
        private void MoveTab_Click(object sender, RoutedEventArgs e)
        {
            var mi = sender as MenuItem;
            var ind = ConfigurationEditorTabControl.SelectedIndex;
            if (mi.Tag.ToString() == "right")
            {
                
                if (ind < ConfigurationEditorTabControl.Items.Count - 1)
                    {
                    RadTabItem tabItem = (RadTabItem)ConfigurationEditorTabControl.Items[ind];
                    ConfigurationEditorTabControl.Items.RemoveAt(ind);
                    ConfigurationEditorTabControl.Items.Insert(ind + 1, tabItem);
                    // Changing SelectedIndex runs the SelectionChanged handler, which reloads
                    // DroppedTextList for the moved tab.
                    ConfigurationEditorTabControl.SelectedIndex = ind + 1;
                }
            }
            if (mi.Tag.ToString() == "left")
            {
                if (ind > 0)
                    {
                    RadTabItem tabItem = (RadTabItem)ConfigurationEditorTabControl.Items[ind];
                    ConfigurationEditorTabControl.Items.RemoveAt(ind);
                    ConfigurationEditorTabControl.Items.Insert(ind - 1, tabItem);
                    ConfigurationEditorTabControl.SelectedIndex = ind - 1;
                }
            }
            if (mi.Tag.ToString() == "first")
            {
                if (ind > 0)
                {
                    RadTabItem tabItem = (RadTabItem)ConfigurationEditorTabControl.Items[ind];
                    ConfigurationEditorTabControl.Items.RemoveAt(ind);
                    ConfigurationEditorTabControl.Items.Insert(0, tabItem);
                    ConfigurationEditorTabControl.SelectedIndex = 0;
                }
            }
            if (mi.Tag.ToString() == "last")
            {
                if (ind < ConfigurationEditorTabControl.Items.Count - 1)
                {
                    RadTabItem tabItem = (RadTabItem)ConfigurationEditorTabControl.Items[ind];
                    ConfigurationEditorTabControl.Items.RemoveAt(ind);
                    ConfigurationEditorTabControl.Items.Add(tabItem);
                    ConfigurationEditorTabControl.SelectedIndex = ConfigurationEditorTabControl.Items.Count - 1;
                }
            }
            IsDirty = true;
        }

        // Metodi per gestire il menu contestuale per l'header dei RadTabItems
        private void RemoveTab_Click(object sender, RoutedEventArgs e)
        {
            var selectedTabItem = ConfigurationEditorTabControl.SelectedItem as RadTabItem;
            // SaveAll walks the tab control's items, so the removed tab and its plots are not
            // saved.
            ConfigurationEditorTabControl.Items.Remove(selectedTabItem);
            // Selects the first tab. Its dictionary entry stays, keyed by the header text, so
            // that header is not given to a new tab.
            ConfigurationEditorTabControl.SelectedIndex = 0;
            IsDirty = true;
        }
        /// <summary>
        /// Adds an empty tab named "Tab" plus the lowest number, starting at the current tab count,
        /// that is neither a dictionary key nor an existing header. With two tabs, one headed
        /// "Tab2", number 2 is taken and the new header is "Tab3".
        /// </summary>
        private void NewTab_Click(object sender, RoutedEventArgs e)
        {
            // Crea un nuovo RadTabItem
            int nTab = ConfigurationEditorTabControl.Items.Count;
            RadTabItem newTabItem = new RadTabItem();
            newTabItem.Tag = "tabItem_" + nTab.ToString();
            int nName = nTab;
            while (DroppedTextDictionary.ContainsKey("Tab" + nName.ToString()) || ConfigurationEditorTabControl.Items.OfType<RadTabItem>().Any(x => ((x.Header as StackPanel).Children[0] as TextBlock).Text == "Tab" + nName.ToString()))
                nName++;
            newTabItem.Header = NewTab("Tab" + nName.ToString());
            
            // BoxGrid titles its PlotsTabOptions "Tab " plus the count, with a space, so the
            // options title can differ from the header text.
            newTabItem.Content = BoxGrid(nTab, isNew : true);
            ConfigurationEditorTabControl.Items.Add(newTabItem);
            // Selecting the new tab runs SelectionChanged, which finds no dictionary entry and
            // starts an empty DroppedTextList; the entry is added once InsertPlotBox draws a first
            // box.
            ConfigurationEditorTabControl.SelectedIndex = nTab;
            // Recolors the headers and gives the newly selected header's button the full menu.
            SetColorTab();
            IsDirty = true;
        }
        /// <summary>
        /// Tab header: a TextBlock first and a "☰" button second. Other code reads the title as
        /// Children[0] or as the first TextBlock, so the text has to stay first.
        /// </summary>
        private StackPanel NewTab(string text)
        {
            StackPanel HeaderStackPanel = new StackPanel { Orientation = Orientation.Horizontal };
            TextBlock headerTextBlock = new TextBlock { Text = text, Foreground = Brushes.White };
            Button ButtonContinue = new Button { Content = "☰",Width = 20, Height = 20, Margin = new Thickness(5, 0,0, 0), Foreground = Brushes.White, Background = Brushes.Transparent, BorderThickness = new Thickness(0)  };
            // Hover shows the button on white; leaving puts it back to transparent.
            ButtonContinue.MouseEnter += (sender, e) =>
                {
                    var button = (sender as Button);
                    button.ClearValue(Button.BackgroundProperty);
                    button.Background=Brushes.White;
                };
            ButtonContinue.MouseLeave += (sender, e) =>
                {
                    var button = (sender as Button);
                    button.Background = Brushes.Transparent;
                };

            HeaderStackPanel.Children.Add(headerTextBlock);
            HeaderStackPanel.Children.Add(ButtonContinue);

            return HeaderStackPanel;
        }
        //Creo la grid per il Tab
        //La grid avrà 3 elementi
        //POs 0 TabOptions per il titolo dei subplot
        //Pos 1 La drop area
        //Pos 2 La grid per le plot boxes
        private Grid BoxGrid(int i, bool isNew = false, List<Sdmt.Model.Plot> plots = null)
            {
            Grid _grid = new Grid();
            try
                {
                // Read before the caller adds the new item, so for a new tab l equals the index
                // the tab will get.
                int l = ConfigurationEditorTabControl.Items.Count;

                _grid.Tag = i;
                //Due righe e sei colonne

                _grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                _grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

                _grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), Name = "col0" });
                _grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), Name = "col1" });
                _grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), Name = "col2" });
                _grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), Name = "col3" });
                _grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), Name = "col4" });
                _grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), Name = "col5" });


                // Also overwrites the PlotsTabOptions field, which SetPlotBoxs sets back to the
                // selected tab's options on its next call.
                PlotsTabOptions = !isNew?new PlotsTabOptions(vm.Configuration.Tabs[i],i):
                    new PlotsTabOptions(new Sdmt.Model.Tab() { TabTitle = "Tab "+ l.ToString(), Plots = new List<Plot>() },i);
                // A depth change marks the editor dirty and recomputes ShowZAbs from the changed
                // tab's options.
                PlotsTabOptions.ComboBoxSelectionChangedEvent += (sender, e) => {
                    string selectedItem = ((PlotsTabOptions)sender).TabDepth;
                    ShowZAbs = selectedItem == "depth" ? false : true;
                    IsDirty = true;
                    GroupOptions.Background = Grigino;
                    };
                PlotsTabOptions.TabTitleChangedEvent += (sender, e) =>
                    {

                        IsDirty = true;

                    };
                PlotsTabOptions.PlotOptionChanged += (sender, e) =>
                    {
                        // The sender is cast to Sdmt.Model.Tab, so the options control has to
                        // raise this event with its Tab as sender.
                        PlotOptions = (Sdmt.Model.Tab)sender;
                        IsDirty = true;

                    };

                //POs 0 TabOptions per il titolo dei subplot
                TabName = PlotsTabOptions.TabTitle;
                ShowZAbs = PlotsTabOptions.TabDepth == "depth" ? false : true;
                Grid.SetRow(PlotsTabOptions, 0);
                Grid.SetColumn(PlotsTabOptions, 0);
                Grid.SetColumnSpan(PlotsTabOptions, 6);
                _grid.Children.Add(PlotsTabOptions);

                //Pos 1 La drop area
                Border dropBorder = CreateDropBorder(0);
                Grid.SetColumn(dropBorder, 0);
                Grid.SetColumnSpan(dropBorder, 6);
                Grid.SetRow(dropBorder, 1);
                _grid.Children.Add(dropBorder);

                //Pos 2 La grid per le plot boxes
                Grid _Pgrid = new Grid {Name = "PlotsGrid", MaxWidth = 1200, MaxHeight=800};
                _grid.Children.Add(_Pgrid);
                Grid.SetColumn(_Pgrid, 0);
                Grid.SetColumnSpan(_Pgrid, 6);
                Grid.SetRow(_Pgrid, 1);

                return _grid;
                }
            catch (Exception ex)
                {
                Log.Wl("EditConfiguration.BoxGrid",ex);
                // On an exception the partly built grid is returned and still used as the tab's
                // content.
                return _grid;
                }
            }
        /// <summary>
        /// Drop target: an outer Border named DropBorder, found by that name in SetPlotBoxs and
        /// DropAreaToggle, around a Grid that holds the gray inner border with its hint label. The
        /// argument only becomes the inner border's Tag.
        /// </summary>
        private Border CreateDropBorder(int j)
        { 
            Border graphDropBorder = new Border
            {
                Background = Brushes.LightGray,
                Opacity = 0.5,
                VerticalAlignment = VerticalAlignment.Stretch,
                Padding = new Thickness(10),
                Tag = j,
                Margin = new Thickness(10, 10, 10, 10)
            };

            Label contentLabel = new Label
            {
                Content = "Drag & Drop Plot Parameter Here",
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center,
                FontSize = 14,
                FontWeight = FontWeights.Bold,
                Foreground = Brushes.Black
            };

            graphDropBorder.Child = contentLabel;

            Grid _dashGrid = new Grid();
            _dashGrid.Children.Add(graphDropBorder);

            Border drop = new Border
            {
                Child = _dashGrid,
                Name = "DropBorder",
                Margin = new Thickness(10, 10, 10, 10)
            };
            // Only the outer border handles Drop, so the hint and the space around the boxes
            // accept new plots and moves.
            drop.Drop += DropArea_Drop;
            drop.AllowDrop = true;

            return drop;
        }
        /// <summary>
        /// Drop handler for the empty area of a tab. The payload is either a BoxName from the tree
        /// or a box Tag "name|**|col" from a plot box, which makes it a move; the new or moved
        /// entry is inserted in DroppedTextList by the drop's horizontal position relative to the
        /// existing boxes, and the grid is then rebuilt.
        /// </summary>
        private void DropArea_Drop(object sender, DragEventArgs e)
        {
            try
            {
                if (e.Data.GetDataPresent(DataFormats.StringFormat))
                {
                    int maxPlots = 6;
                    // The cache must point at the selected tab before PlotsGrid and Plotboxs are
                    // read below.
                    SetPlotBoxs();

                    string[] tag;
                    //Prendo la posizione
                    Point dropPosition = e.GetPosition(PlotsGrid);
                    //Prendo quel che ho spostato, il tag
                    string buttonText = e.Data.GetData(DataFormats.StringFormat) as string;
                    //Se il tag contiene il separatore è uno spostamento
                    //e non un nuovo plot
                    bool isMove = buttonText.Contains("|**|");
                    //Controllo quanto posto ho finche non raggiungo il massimo
                    bool isOk = true;
                    // LargePlot needs three columns, so it is refused when four or more are
                    // already used.
                    if (buttonText.Equals(LargePlot))
                    {
                        if (PlotsGrid.ColumnDefinitions.Count >= 4)
                            isOk = false;
                    }
                    // && binds tighter than ||, so a move is always accepted, while a new plot
                    // needs fewer than six columns and must pass the LargePlot check. With three
                    // single boxes (three columns) LargePlot is accepted and the grid reaches six;
                    // with four columns it is refused.
                    if (isMove || (!isMove && PlotsGrid.ColumnDefinitions.Count < maxPlots) && isOk)
                    {
                        foreach (var item in DroppedTextList)
                        {
                            //Setto come non selezionato il precedente plotbox
                            item.isSelected = false;
                        }
                        // Empty tab: the first entry is added at col 0 as selected, the hint is
                        // hidden and InsertPlotBox draws the box, which shows as selected because
                        // of isSelected.
                        if (Plotboxs.Count == 0)
                        {
                            //Aggiungo il plotbox
                            var PlotDropborder = CreatePlotBox(buttonText, 0);

                            //Quando lo aggiungo, risulta indirettamente come selezionato
                            PlotDropborder.Background = Giallino;
                            DroppedTextList.Add(new DroppedText { PlotText = buttonText, col = 0, isSelected = true });
                            DropAreaToggle(false);//Tolgo la nuvoletta 
                            InsertPlotBox();
                            // With no model passed, SetInfo finds the box drawn with Giallino and
                            // fills the option panel from it.
                            SetInfo(null);
                            IsDirty = true;
                        }
                        else
                        {
                            int prevIndex = -1;
                            DroppedText moved = null;
                            // For a move the entry is found by name and col from the tag and taken
                            // out of the list; with no match the index is -1, indexing throws and
                            // the catch ends the drop before the list changes.
                            if (isMove)
                            {
                                //Tolgo il plot dalla posizione di provenienza
                                tag = buttonText.Split(new string[] { "|**|" }, StringSplitOptions.None);
                                buttonText = tag[0];
                                prevIndex = DroppedTextList.IndexOf(DroppedTextList.FirstOrDefault(x => x.PlotText == buttonText && x.col == int.Parse(tag[1])));
                                moved = DroppedTextList[prevIndex];
                                moved.isSelected = true;
                                DroppedTextList.RemoveAt(prevIndex);
                            }
                            //Controllo la posizione e aggiungo al giusto posto
                            int pos = 0;
                            // Plotboxs still holds the boxes from before the removal, so k counts
                            // visual positions, and prevIndex < k shifts a moved entry one place
                            // left. Boxes at X 10, 140 and 270 with a new plot dropped at X 200: k
                            // = 0 is passed because 200 is not below 140, and at k = 1 the drop
                            // lies below 270, so the plot goes to index 2. Moving the first box to
                            // the same spot removes it first and inserts at 1, between the other
                            // two.
                            for (int k = 0; k < Plotboxs.Count; k++)
                            {
                                Point boxPosition = Plotboxs[k].TransformToAncestor(PlotsGrid).Transform(new Point(0, 0));
                                if (k < Plotboxs.Count - 1)
                                {
                                    Point nextPosition = Plotboxs[k + 1].TransformToAncestor(PlotsGrid).Transform(new Point(0, 0));
                                    if (dropPosition.X < boxPosition.X)
                                    {
                                        pos = k;
                                        DroppedTextList.Insert(k, moved ?? new DroppedText { col = k, PlotText = buttonText, isSelected = true });
                                        break;
                                    }
                                    if (!(dropPosition.X < nextPosition.X))
                                        continue;
                                    pos = k + 1;
                                    if (isMove && prevIndex < k)
                                        pos = k;
                                    DroppedTextList.Insert(pos, moved ?? new DroppedText { col = pos, PlotText = buttonText, isSelected = true });
                                    break;
                                }
                                // Reached only for the last box: a drop left of its start inserts
                                // before it, otherwise after it, or at k when the move came from
                                // an earlier index.
                                if (dropPosition.X < boxPosition.X)
                                {
                                    DroppedTextList.Insert(k, moved ?? new DroppedText { col = k, PlotText = buttonText, isSelected = true });
                                }
                                else
                                {
                                    pos = isMove ? k : k + 1;
                                    DroppedTextList.Insert(pos, moved ?? new DroppedText { col = pos, PlotText = buttonText, isSelected = true });
                                }
                            }
                            // Rebuilds the boxes and colors the box at pos as the selected one;
                            // SetInfo then reads that selection.
                            InsertPlotBox();
                            SetGiallino(pos);
                            SetInfo(null);
                            IsDirty = true;
                        }
                    }
                    else//se controllo quanto posto ho finche non raggiungo il massimo non è vero
                    { 
                        //Semplicemente mostro l'errore sul raggiungimento del massimo
                        ShowError();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Wl("EditConfiguration.Border_Drop", ex);
            }
        }
        /// <summary>
        /// Shown when a drop would exceed six columns; the message says the SBT chart counts as
        /// three, with "DMT" as a subscript four points smaller.
        /// </summary>
        void ShowError()
            {
            TextBlock mes = new TextBlock();
            mes.Inlines.Add("The maximum number of plots allowed is 6.\n");
            mes.Inlines.Add("Note: SBT");
            Run midText = new Run() { Text = "DMT", BaselineAlignment = BaselineAlignment.Subscript, FontSize = mes.FontSize - 4};
            mes.Inlines.Add(midText);
            mes.Inlines.Add($" Chart takes up 3 slots.");
            MessageBoxCustom _msgBox = new MessageBoxCustom
                (
                    Window.GetWindow(this),
                    mes,
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning
                );
            _msgBox.ShowDialog();
            }
        /// <summary>
        /// Reloads Plotboxs from the grid just rebuilt, then colors only the box at pos with
        /// Giallino; a pos outside the range leaves every box gray.
        /// </summary>
        private void SetGiallino(int pos)
            {
            SetPlotBoxs();

            for (int i = 0; i < Plotboxs.Count; i++)
                {
                if (i == pos)
                    {
                    Plotboxs[i].Background = Giallino;
                    }
                else
                    {
                    Plotboxs[i].Background = Grigino;
                    }
                }
            }
        /// <summary>
        /// Shows or hides the drop hint of the selected tab: false hides the label and any
        /// Rectangle and turns the border white, true shows the label and turns the border light
        /// gray.
        /// </summary>
        private void DropAreaToggle(bool isActive)
            {
            var DropBorder = ((ConfigurationEditorTabControl.SelectedItem as RadTabItem).Content as Grid).Children.OfType<Border>().FirstOrDefault(x => x.Name == "DropBorder");
            Label DropBorderLabel = DropBorder.FindChildByType<Label>();
            Rectangle DropBorderRectangle = DropBorder.FindChildByType<Rectangle>();
            Border DropBorderBorder = DropBorder.FindChildByType<Border>();
            if (!isActive)
                {
                if (DropBorderLabel != null) DropBorderLabel.Visibility = Visibility.Hidden;
                if (DropBorderRectangle != null) DropBorderRectangle.Visibility = Visibility.Hidden;
                if (DropBorderBorder != null) DropBorderBorder.Background = Brushes.White; 
                }
            else
                {
                if (DropBorderLabel != null) DropBorderLabel.Visibility = Visibility.Visible;
                if (DropBorderBorder != null) DropBorderBorder.Background = Brushes.LightGray;
                }
            }
    /// <summary>
    /// Redraws the selected tab from DroppedTextList. Columns are renumbered first because each
    /// box's Tag carries its col and lookups elsewhere match name and col; then PlotsGrid is
    /// emptied and one box per entry is placed at the next free column. [A, ChartSBTChart, B] gives
    /// A column 0, the chart columns 1 to 3, B column 4, and five columns in all.
    /// </summary>
    private void InsertPlotBox()
        {
            for(int i = 0; i< DroppedTextList.Count; i++)
                DroppedTextList[i].col = i;

            SetPlotBoxs();
            PlotsGrid.Children.Clear();
            PlotsGrid.ColumnDefinitions.Clear();
            if (DroppedTextList.Count > 0)
                {
                for (int i = 0; i < DroppedTextList.Count; i++)
                    {
                    //Setto il PlotBox  
                    var PlotDropborder = CreatePlotBox(DroppedTextList[i].PlotText, i);
                    if (DroppedTextList[i].PlotText == LargePlot)
                        {
                        PlotDropborder.MaxWidth = 400;
                        }
                    if (DroppedTextList[i].isSelected)
                        {
                        PlotDropborder.Background = Giallino;
                        }
                    PlotsGrid.Children.Add(PlotDropborder);
                    // The column count so far is the next free column, because each box adds its
                    // columns right after being placed.
                    Grid.SetColumn(PlotDropborder, PlotsGrid.ColumnDefinitions.Count);
                    if (DroppedTextList[i].PlotText == LargePlot)
                        {
                        Grid.SetColumnSpan(PlotDropborder, 3);
                        }

                    // These column definitions are what the drop handlers count against the limit
                    // of six.
                    int k = DroppedTextList[i].PlotText == LargePlot ? 3 : 1;
                    for (int j = 0; j < k; j++)
                        {
                        var colum = new ColumnDefinition();
                        colum.Width = new GridLength(1, GridUnitType.Star);
                        PlotsGrid.ColumnDefinitions.Add(colum);
                        }



                    }
                // Keeps the dictionary pointing at this list under the current header, so a tab
                // switch or SaveAll sees the same entries.
                AddDroppedTextListInDictionary();
                }
            else
                {
                // An empty list shows the hint again; the dictionary entry is left as it was.
                DropAreaToggle(true);
                }
            }
    //Metodo per mantenere il tab con i plots dropped visibili
    //al cambio di tab
    private void AddDroppedTextListInDictionary()
        {
            // Stores DroppedTextList itself, not a copy, under the first TextBlock text of the
            // selected tab's header.
            try
            {
                var headerText = (((ConfigurationEditorTabControl.SelectedItem as RadTabItem).Header as StackPanel).Children.OfType<TextBlock>()).FirstOrDefault().Text;
                DroppedTextDictionary[headerText] = DroppedTextList;
            }
            catch (Exception ex)
            {
                Log.Wl("EditConfiguration.AddDroppedTextListInDictionary", ex);
            }
        }
    /// <summary>
    /// Builds one plot box for a name at a column. Its Tag, such as "X|**|2", identifies it in the
    /// drag payload, the Delete key, the context menu and the selection handlers. A name with no
    /// box model, other than the two SBT names, ends in the catch and null is returned.
    /// </summary>
    private Border CreatePlotBox(String buttonText,int col)
        {
        try
            {
            //Aggiungo il plot box
            EditorBoxModel bm = new EditorBoxModel(vm.ConfigurationCode);
            BoxModel bx = bm.GetBoxModels().FirstOrDefault(x => x.BoxName == buttonText);

            // "|**|" is the separator every handler splits on, so a name containing it would not
            // split back correctly.
            string colName = buttonText +"|**|" + col.ToString();
            Border plotBorder = new Border()
            {
                Background = Grigino,
                BorderBrush = Brushes.Black,
                BorderThickness = new Thickness(0.5),
                Opacity = 1,
                MaxWidth = 120,
                VerticalAlignment = VerticalAlignment.Stretch,
                Padding = new Thickness(10),
                Tag = colName,
                Margin = new Thickness(10),
                Name = "PlotBorder",
                AllowDrop = true,
                ToolTip = "Right button to remove",
                ContextMenu = CMenu(colName)

            };

            TextBlock plotTextBlock = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                FontSize = 16,
                FontWeight = FontWeights.SemiBold,
                Foreground = Brushes.Black,
                TextAlignment = TextAlignment.Center
            };
            plotTextBlock.TextAlignment = TextAlignment.Center;
            plotTextBlock.TextWrapping = TextWrapping.Wrap;

            string title = "";
            TextBlock textBlockNota = new TextBlock
            {
                Text = "",
                FontSize = 10,
                FontWeight = FontWeights.Normal,
                Foreground = Brushes.Red,
                TextAlignment = TextAlignment.Center,
                TextWrapping = TextWrapping.Wrap
            };

            if (buttonText == "ChartSBTChart")
                title = "SBT<sub>DMT</sub> Chart";
            else if (buttonText == "ChartSBTProfile")
                {
                title = "SBT<sub>DMT</sub> Profile";
                SbtChartNote(textBlockNota);
                }
            else
                title = Regex.Replace(bx.Um, @"\[[^\]]*\]", "");

            SetText(title, plotTextBlock, "title");

            StackPanel UmTitle = new StackPanel { Orientation = Orientation.Vertical, VerticalAlignment = VerticalAlignment.Center };
            UmTitle.Children.Add(plotTextBlock);
            UmTitle.Children.Add(textBlockNota);

            plotBorder.Child = UmTitle;
            plotBorder.AllowDrop = true;

            // PreviewMouseMove starts the drag, MouseDown selects the box and arms the drag, and
            // Drop lets one box be dropped on another.
            plotBorder.PreviewMouseMove += Plot_PreviewMouseMove;
            plotBorder.MouseDown += Plot_MouseDown;
            plotBorder.Drop += PlotBox_Drop;

            // Focusable, so the Focus call in Plot_MouseDown lets the Delete key reach
            // PreviewKeyDown.
            plotBorder.Focusable = true;
            plotBorder.PreviewKeyDown += PlotBox_PreviewKeyDown;


            return plotBorder;
            }
        catch (Exception ex)
            {
            Log.Wl("EditConfiguration.CreatePlotBox", ex);
            return null;
            }
        }
    /// <summary>
    /// Red note under the ChartSBTProfile box, built from runs with "DMT" as a six-point subscript.
    /// </summary>
    private void SbtChartNote(TextBlock nota)
        {
        nota.Inlines.Add(new Run() { AllowDrop = true, Text = "In overlay plots ", FontSize = 10, FontWeight = FontWeights.Normal });
        nota.Inlines.Add(new Run() { AllowDrop = true, Text = "SBT", FontSize = 10, FontWeight = FontWeights.SemiBold });
        nota.Inlines.Add(new Run() { AllowDrop = true, Text = "DMT", FontSize = 6, FontWeight = FontWeights.SemiBold, BaselineAlignment = BaselineAlignment.Subscript });
        nota.Inlines.Add(new Run() { AllowDrop = true, Text = "Profile", FontSize = 10, FontWeight = FontWeights.SemiBold });
        nota.Inlines.Add(new Run() { AllowDrop = true, Text = " is replaced by ", FontSize = 10, FontWeight = FontWeights.Normal });
        nota.Inlines.Add(new Run() { AllowDrop = true, Text = "Material Index", FontSize = 10, FontWeight = FontWeights.SemiBold });
        }
    /// <summary>
    /// Delete removes the focused box's entry, matched by name and col from its Tag; InsertPlotBox
    /// set col to the list index when it built the tags, so the match is the entry shown. The grid
    /// is then rebuilt and the panel refreshed.
    /// </summary>
    private void PlotBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Delete)
                {
                    // Rimuovi il PlotBox dal PlotsGrid
                    //Trova quella da cancellare ed eliminala
                    string[] tags = (sender as Border).Tag.ToString().Split(new string[] { "|**|" }, StringSplitOptions.None);
                    string name = tags[0];
                    int col = int.Parse(tags[1]);
                    var plotToRemove = DroppedTextList.FirstOrDefault(x => x.PlotText == name && x.col == col);
                    if (plotToRemove != null)
                    {
                        DroppedTextList.Remove(plotToRemove);
                    }
                    InsertPlotBox();
                    SetInfo(null);
                    IsDirty = true;
                }
            }
            catch (Exception ex)
            {
                Log.Wl("EditConfiguration.PlotBox_PreviewKeyDown", ex);
            }
        }

    //Metodi per aggiungere e configurare FrameworkElement di tipo PlotBox
    private ContextMenu CMenu(string tag)
        {
        ContextMenu customContextMenu = new ContextMenu();
        MenuItem menuItem = new MenuItem { Header = "Remove from Tab", Tag = tag };
        menuItem.Click += Item_Click;
        customContextMenu.Items.Add(menuItem);
        return customContextMenu;
        }
    /// <summary>
    /// Same removal as the Delete key, driven by the menu item's Tag; a missing entry still
    /// rebuilds the grid.
    /// </summary>
    private void Item_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string[] tags = (sender as MenuItem).Tag.ToString().Split(new string[] { "|**|" }, StringSplitOptions.None);
                string name = tags[0];
                int col = int.Parse(tags[1]);
                var plotToRemove = DroppedTextList.FirstOrDefault(x => x.PlotText == name && x.col == col);
                if (plotToRemove != null)
                {
                    DroppedTextList.Remove(plotToRemove);
                }
                InsertPlotBox();
                SetInfo(null);
                IsDirty = true;
            }
            catch (Exception ex)
            {
                Log.Wl("EditConfiguration.Item_Click", ex);
            }
        }
    /// <summary>
    /// Selects a box: all boxes of the selected tab go gray at full opacity, this one gets
    /// Giallino, and its entry becomes the only one with isSelected set before SetInfo receives its
    /// model, watermark, color-points and plot-type values.
    /// </summary>
    private void PlotBox_ChangeBackground(Border PlotDropborder)
        {
            try
            {
                //Metto gli altri plotbox di quel Tab a Grigino
                var PlotBoxsL = ((ConfigurationEditorTabControl.SelectedItem as RadTabItem).Content as Grid).Children.OfType<Grid>().FirstOrDefault(x=>x.Name == "PlotsGrid").Children.OfType<Border>().Where(x => x.Name != "DropBorder").ToList();
                foreach (Border plotBox in PlotBoxsL)
                    {
                    plotBox.Background = Grigino;
                    plotBox.Opacity = 1;
                    }

                BackgroundSelected = Giallino;
                PlotDropborder.Background = BackgroundSelected;

                //Aggiorno il valore di Tag trovando Text nello stackPanel
                string[] tags = PlotDropborder.Tag.ToString().Split(new string[] { "|**|" }, StringSplitOptions.None);
                string buttonText = tags[0];
                int col = int.Parse(tags[1]);
                EditorBoxModel bm = new EditorBoxModel(vm.ConfigurationCode);
                BoxModel bx = bm.GetBoxModels().FirstOrDefault(x => x.BoxName == buttonText);
                var dropText = DroppedTextList.FirstOrDefault(x => x.PlotText == buttonText && x.col == col);
                if (dropText != null)
                {
                    foreach (var item in DroppedTextList)
                    {
                        item.isSelected = false;
                    }
                // Selection lives both in the Giallino background and in isSelected; InsertPlotBox
                // rebuilds the background from isSelected, so both are set.
                dropText.isSelected = true;
                SetInfo(bx, dropText.ShowWaterMark, dropText.ColorPoints, dropText.PlotType);
                }
            }
            catch (Exception ex)
            {
                Log.Wl("EditConfiguration.PlotBox_ChangeBackground", ex);
            }
        }
    /// <summary>
    /// Same selection as a click, for a box whose MouseEnter is routed here.
    /// </summary>
    private void PlotBox_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                Border PlotDropborder = sender as Border;                
                PlotBox_ChangeBackground(PlotDropborder);
                
            }
            catch (Exception ex)
            {
                Log.Wl("EditConfiguration.PlotDropBorder_MouseEnter", ex);
            }
        }
    /// <summary>
    /// Focuses the box for the Delete key, and on a left press records the start point, arms
    /// dragging and selects the box.
    /// </summary>
    private void Plot_MouseDown(object sender, MouseButtonEventArgs e)
        {
            (sender as Border).Focus();
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                startPoint = e.GetPosition(null);
                isDragging = true; // Attiva il drag & drop

                Border PlotDropborder = sender as Border;
                PlotBox_ChangeBackground(PlotDropborder);

                // Set AllowDrop = true on the parent Border
                Border parentBorder = ((ConfigurationEditorTabControl.SelectedItem as RadTabItem).Content as Grid).Children.OfType<Grid>().FirstOrDefault(x => x.Name == "PlotsGrid").Children.OfType<Border>().FirstOrDefault(x => x.Name == "DropBorder");
                if (parentBorder != null)
                {
                    parentBorder.AllowDrop = true;
                }
            }
        }
        
        /// <summary>
        /// Starts a move drag once the pointer has moved beyond the system minimum drag distance on
        /// either axis since the press. The payload is the box's Tag, whose "|**|" marks it as a
        /// move for both drop handlers.
        /// </summary>
        private void Plot_PreviewMouseMove(object sender, MouseEventArgs e)
        {
           
            if (isDragging)
            {
                Point mousePos = e.GetPosition(null);
                if (Math.Abs(mousePos.X - startPoint.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(mousePos.Y - startPoint.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    // Ottieni l'elemento corrente e il suo contenuto tagg
                    Border PlotDropborder = sender as Border;
                    DataObject data = new DataObject(DataFormats.StringFormat, PlotDropborder.Tag.ToString());
                    DragDrop.DoDragDrop(PlotDropborder, data, DragDropEffects.Move);

                    // DoDragDrop returns only when the drag ends, so the flag is cleared
                    // afterwards.
                    isDragging = false; // Disattiva il drag & drop
                }
            }
        }
    /// <summary>
    /// Drop onto a plot box. A payload that matches no box in the grid is a new plot inserted
    /// before the target; one that matches another box moves that entry next to the target; a box
    /// dropped on itself changes nothing.
    /// </summary>
    private void PlotBox_Drop(object sender, DragEventArgs e)
        {
            try
            {
                if (e.Data.GetDataPresent(DataFormats.StringFormat))
                {
                    string draggedText = e.Data.GetData(DataFormats.StringFormat) as string;
                    //Prendo il Piano su cui disegnare le plots
                    SetPlotBoxs();

                    Border target = sender as Border;//PlotDropborder;
                    // Tag is typed object here, so == compares references rather than string
                    // contents.
                    Border draggedElement = PlotsGrid.Children.OfType<Border>().FirstOrDefault(x => x.Tag == (object)draggedText);
                    if (draggedElement == null)// Aggiunge un nuovo plot
                    {
                        int maxPlots = 6;
                        // Free columns left. With four columns used, two are free: LargePlot is
                        // refused and a single plot accepted.
                        int ost = maxPlots - PlotsGrid.ColumnDefinitions.Count;
                        //Controllo il plot lungo
                        if (LargePlot == draggedText && ost < 3)
                        {
                            ShowError();
                            return;
                        }
                        //Controllo il disponibile
                        if (ost < 1)
                        {
                            ShowError();
                            return;
                        }

                            // The placeholder col of -1 is replaced when InsertPlotBox renumbers
                            // the list.
                            DroppedText dropText = new DroppedText { col = -1, PlotText = draggedText, isSelected = true };
                            //Prendo il target per posizionare il drop
                            string[] tagst = target.Tag.ToString().Split(new string[] { "|**|" }, StringSplitOptions.None);
                            int col = int.Parse(tagst[1]);
                            foreach (var item in DroppedTextList)
                            {
                                //Setto come non selezionato il precedente plotbox
                                item.isSelected = false;
                            }
                            //Inserisco il plot
                            DroppedTextList.Insert(col, dropText);
                            InsertPlotBox();
                    }
                    else if (draggedElement.Tag == target.Tag)
                    {
                        //Spostamento sullo stesso target
                        return;
                    }
                    else if (draggedElement.Tag != target.Tag)
                    {
                        //Spostamento della grafica dentro lo stesso Tab
                        //Trovo il dropped text del precedente
                        string[] tags = draggedText.Split(new string[] { "|**|" }, StringSplitOptions.None);
                        string draggedName = tags[0];
                        int prevIndex = int.Parse(tags[1]);

                        tags = target.Tag.ToString().Split(new string[] { "|**|" }, StringSplitOptions.None);
                        string targetName = tags[0];
                        int colTarget = int.Parse(tags[1]);



                        int nowIndx = DroppedTextList.IndexOf(DroppedTextList.FirstOrDefault(x => x.PlotText == draggedName && x.col == prevIndex));
                        int targetIndx = DroppedTextList.IndexOf(DroppedTextList.FirstOrDefault(x => x.PlotText == targetName && x.col == colTarget));


                        DroppedText tDropTextPrev = DroppedTextList[nowIndx];

                        // The entry is inserted first and the old copy removed with an offset. For
                        // [A, B, C]: A onto C inserts at 3 and removes at 0, giving [B, C, A]; C
                        // onto A inserts at 0 and removes at 3, giving [C, A, B]. A box moved
                        // right lands after the target, moved left before it.
                        DroppedTextList.Insert(targetIndx + (nowIndx < targetIndx ? 1 : 0), tDropTextPrev);
                        DroppedTextList.RemoveAt(nowIndx + (nowIndx < targetIndx ? 0 : 1));
                        InsertPlotBox();
                    }
                    IsDirty = true;
                }
            }
            catch (Exception ex)
            {
                Log.Wl("EditConfiguration.PlotBox_Drop", ex);
            }
        }
    //Metodo per impostare il giusto ordine delle colonne nelle plots
    //ciscuna plot ha tag con il proprio numero di colonna
    //per cui riodino e imposto il collnspan qui
    private void SetColSpan(List<Border> plots)
        {
        // Gives consecutive columns to the Borders named PlotBorder in list order, three for a tag
        // containing LargePlot and one otherwise, skipping other borders. Tags for A,
        // ChartSBTChart and B get columns 0, 1 (span 3) and 4.
        int nC = 0;
        int cSpan = 1;
        foreach (var brd in plots)
            {
                if (brd.Name == "PlotBorder")
                {
                    cSpan = brd.Tag.ToString().Contains(LargePlot) ? 3 : 1;
                    Grid.SetColumn(brd, nC);
                    Grid.SetColumnSpan(brd, cSpan);
                    nC = brd.Tag.ToString().Contains(LargePlot) ? nC + 3 : nC + 1;
                }
            }
        }
    //Metodo per lo spostamento degli elementi dalla TopBar
    private void UpdateDragTextBlockPosition(Point position)
        {
            // Places dragTextBlock 10 pixels right of and below the point on a Canvas; nothing
            // happens while it is null.
            if (dragTextBlock != null)
            {
                Canvas.SetLeft(dragTextBlock, position.X + 10); // Offset di 10 pixel a destra
                Canvas.SetTop(dragTextBlock, position.Y + 10); // Offset di 10 pixel in basso
            }
        }


    //Metodo per impostare le configurazioni nel LeftPanel
    private TextBlock SetTitle(string um, string title)
    {
        // Title for a tree item: the unit with bracketed parts removed, in bold, then a space and
        // the box title. Both are split on <sub> and </sub>, and odd pieces become subscript four
        // points smaller: "A<sub>b</sub>c" splits into A, b, c with b lowered.
        TextBlock titleTextBlock = new TextBlock();
        try
        {
            // Divide la stringa sui tag <sub>
            string[] um1 = Regex.Replace(um, @"\[[^\]]*\]", "").Split(new string[] { "<sub>", "</sub>" }, StringSplitOptions.None);
            for (int i = 0; i < um1.Length; i++)
            {
                Run postText = new Run() { Text = um1[i], FontWeight = FontWeights.Bold };
                if (i % 2 != 0) // Segmento dentro un tag <sub>
                {
                    postText.BaselineAlignment = BaselineAlignment.Subscript;
                    postText.FontSize = titleTextBlock.FontSize - 4;
                }
                titleTextBlock.Inlines.Add(postText);
            }

            //Aggiungo uno spazio
            titleTextBlock.Inlines.Add(" ");

            // Analogo con il titolo
            string[] postTitle = title.Split(new string[] { "<sub>", "</sub>" }, StringSplitOptions.None);
            for (int i = 0; i < postTitle.Length; i++)
            {
                if (i % 2 == 0)
                {
                    titleTextBlock.Inlines.Add(postTitle[i]);
                }
                else
                {
                    Run subsText = new Run() { Text = postTitle[i], BaselineAlignment = BaselineAlignment.Subscript, FontSize = titleTextBlock.FontSize - 4 };
                    titleTextBlock.Inlines.Add(subsText);
                }
            }

            return titleTextBlock;
        }
        catch (Exception ex)
        {
            // On an exception the text built so far is returned.
            Log.Wl("EditConfiguration.SetTitle",ex);
            return titleTextBlock;
        }
    }
    //Imposto le info nell'oggetto RightPanel
    private void SetInfo(BoxModel bm, bool showWaterMark = false, bool colorPoints = false, int PlotType = -1)
        {
        // With a box model, shows that model's title, parameter and unit and the given switch
        // values. With null, empties the panel and then looks for a box drawn with Giallino,
        // filling the labels from its model when one is found.
        try
            {
            //Se ho una plot dropata l'oggetto bm è valorizzato
            if (bm != null)
                {
                GroupOptions.Background = Brushes.White;
                SetText(bm.BoxTitle, PlotTitle, "title");
                SetText(bm.Um, PlotParameter,"param");
                SetText(bm.Um, PlotUnit, "um");

                PanelShowWaterMark.Visibility = Visibility.Visible;
                ShowWaterMark.IsChecked = showWaterMark;

                ColorPlot.IsChecked = colorPoints;

                PlotTitle.Visibility = Visibility.Visible;

                // The two SBT boxes hide parameter and unit, and only ChartSBTChart shows the
                // color-points switch.
                if (bm.BoxName == "ChartSBTChart" || bm.BoxName == "ChartSBTProfile")
                    {
                    PlotParameter.Visibility = Visibility.Hidden;
                    PlotUnit.Visibility = Visibility.Hidden;
                    }
                else
                    {
                    PlotParameter.Visibility = Visibility.Visible;
                    PlotUnit.Visibility = Visibility.Visible;
                    }
                if (bm.BoxName == "ChartSBTChart")
                    {
                    PanelColorPlot.Visibility = Visibility.Visible;
                    }
                else
                    {
                    PanelColorPlot.Visibility = Visibility.Collapsed;
                    }
                }
            //Non ho plot dropata, imposto tutto come vuoto
            else
                {
                GroupOptions.Background = Grigino;
                PanelShowWaterMark.Visibility = Visibility.Hidden;
                // With no model the switches take the passed values, false by default, rather than
                // those of the box found below.
                ShowWaterMark.IsChecked = showWaterMark;

                ColorPlot.IsChecked = colorPoints;

                
                PlotTitle.Visibility = Visibility.Hidden;
                PlotParameter.Visibility = Visibility.Hidden;
                PlotUnit.Visibility = Visibility.Hidden;
                PanelColorPlot.Visibility = Visibility.Collapsed;
                
                //Cerco la grafica 
                GetGiallinoPos(out string msg);

                SetPlotBoxs();
                // Compared as strings, so any brush printing as the same color counts as selected,
                // while Grigino boxes never match.
                string giallino = Giallino.ToString();
                foreach (Border plotBox in Plotboxs)
                    {
                    if (plotBox.Background.ToString() == giallino)
                        {
                        string[] tag = plotBox.Tag.ToString().Split(new string[] { "|**|" }, StringSplitOptions.None);
                        string name = tag[0];
                        EditorBoxModel bmGiallino = new EditorBoxModel(vm.ConfigurationCode);
                        BoxModel bmG = bmGiallino.GetBoxModels().FirstOrDefault(x => x.BoxName == name);

                        SetText(bmG.BoxTitle, PlotTitle, "title");
                        SetText(bmG.Um, PlotParameter, "param");
                        SetText(bmG.Um, PlotUnit, "um");

                        ShowWaterMark.Visibility = Visibility.Visible;
                        LabelWaterMark.Visibility = Visibility.Visible;

                        PlotTitle.Visibility = Visibility.Visible;
                        if (name == "ChartSBTChart" || name == "ChartSBTProfile")
                            {
                            PlotParameter.Visibility = Visibility.Collapsed;
                            PlotUnit.Visibility = Visibility.Collapsed;
                            }
                        else
                            {
                            PlotParameter.Visibility = Visibility.Visible;
                            PlotUnit.Visibility = Visibility.Visible;
                            }
                        if (name == "ChartSBTChart")
                            {
                            PanelColorPlot.Visibility = Visibility.Visible;
                            }
                        else
                            {
                            PanelColorPlot.Visibility = Visibility.Collapsed;
                            }

                        break;
                        }
                    }
                }
            }
        catch (Exception ex)
            {
            Log.Wl("EditConfiguration.SetOptions", ex);
            }
        }
    //Metodi helper
    private int GetGiallinoPos(out string selPlot)
        {
        // Returns the col and name from the Tag of the first box in Plotboxs drawn as Giallino,
        // compared by color string, or -1 and "" when none is.
        int iDx = -1;
        selPlot = "";
        try
            {
            for (int j = 0; j < Plotboxs.Count; j++)
                {
                if (Plotboxs[j].Background.ToString() == Giallino.ToString())
                    {
                    string[] tags = Plotboxs[j].Tag.ToString().Split(new string[] { "|**|" }, StringSplitOptions.None);
                    selPlot = tags[0];
                    return Convert.ToInt32(tags[1]);
                    }
                }
            return iDx;
            }
        catch (Exception ex)
            {
            Log.Wl("EditConfiguration.GetGiallinoPos", ex);
            return iDx;
            }
        }
    private void SetText(string input, TextBlock textBlock,string tipo)
        {
        // Renders part of a string into the TextBlock, turning text between <sub> and </sub> into
        // subscript runs six points smaller. With "X<sub>1</sub> [u]", "param" keeps
        // "X<sub>1</sub> " and "um" keeps "[u]"; a string without '[' gives an empty unit and the
        // block stays empty.
        textBlock.Inlines.Clear();
        textBlock.Text = string.Empty;
        string[] um;

        if (tipo == "param")
            {
            um = input.Split(new char[] { '[' });
            input = um[0];
            }
        else if (tipo == "um")
            {
            um = input.Split(new char[] { '[' });
            // Only the text between the first and second '[' is kept, with its bracket put back.
            input = um.Length >1? "[" + um[1]: "";
            }
        //Se la stringa è vuota esco
        if (input == "")
            return;
        // Divide la stringa sui tag <sub>
        string[] tagss = input.Split(new string[] { "<sub>", "</sub>" }, StringSplitOptions.None);
        for (int i =0; i< tagss.Length; i++)
            {
            //Dispari quelli con i tag
            if(i % 2 == 0)
                {
                textBlock.Inlines.Add(tagss[i]);
                }
            else
                {
                Run subsText = new Run() { Text = tagss[i], BaselineAlignment = BaselineAlignment.Subscript, FontSize = textBlock.FontSize - 6 };
                textBlock.Inlines.Add(subsText);
                }
            }
        }

    // Seleziona Tab, leggi il tab e restituisce i dati
    private void ConfigurationEditorTabControl_SelectionChanged(object sender, RadSelectionChangedEventArgs e)
        {
            // Swaps DroppedTextList to the newly selected tab's list, or to a new empty list not
            // yet in the dictionary, clears every selection and grays all boxes, so SetInfo then
            // finds no selected box and leaves the option panel empty.
            try
            {
                TabControlState.IsParentHandlingEvent = false;
                SetPlotBoxs();
                
                var selectedTab = ConfigurationEditorTabControl.SelectedItem as RadTabItem;
                if (selectedTab == null)
                    return;


                var headerPanel = ((selectedTab).Header as StackPanel).Children.OfType<TextBlock>().FirstOrDefault().Text;

                if (DroppedTextDictionary.ContainsKey(headerPanel))
                    DroppedTextList = DroppedTextDictionary[headerPanel];
                else 
                    DroppedTextList = new List<DroppedText>();

                foreach (var item in DroppedTextList)
                {
                    //Setto come non selezionato il precedente plotbox
                    item.isSelected = false;
                }
                foreach (var border in Plotboxs)
                {
                    border.Background = Grigino;
                }

                GroupOptions.Background = Grigino;
                SetColorTab();
                SetInfo(null);
            }
            catch (Exception ex)
            {
                Log.Wl("EditConfiguration.ConfigurationEditorTabControl_SelectionChanged", ex);
            }
        }

    //Metodo per lo styling e le azioni del context menu
    private void SetColorTab()
        {
            // Colors the selected header and its button with Constants.bluTelerik and the others
            // white, and gives the selected header's button a new full HeaderMenu plus a Click
            // handler that opens it just below the button.
            int i = 0;
            foreach (RadTabItem item in ConfigurationEditorTabControl.Items)
            {
                StackPanel headerStackPanel = item.Header as StackPanel;
                TextBlock headerTextBlock = headerStackPanel.Children.OfType<TextBlock>().FirstOrDefault();
                Button headerContinueButton = headerStackPanel.Children.OfType<Button>().FirstOrDefault();
                if (item.IsSelected)
                {
                    // Setta il colore del td a tutto blu
                    headerTextBlock.Foreground = Constants.bluTelerik;
                    headerContinueButton.Foreground = Constants.bluTelerik;

                    headerContinueButton.ContextMenu = HeaderMenu(true, i);
                    headerContinueButton.Click += (sender, e) =>
                        {
                            // Trova il menu contestuale associato al controllo
                            Button button = sender as Button;
                            ContextMenu contextMenu = button.ContextMenu;

                            // Imposta il contesto del menu a partire dal controllo che ha generato l'evento
                            contextMenu.PlacementTarget = button;

                            // Apre il menu sotto il controllo
                            contextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                            contextMenu.IsOpen = true;
                        };

                }
                else
                {
                    // Setta il colore del td a nero e scrittra bianca
                    headerTextBlock.Foreground = Brushes.White;
                    headerContinueButton.Foreground = Brushes.White;

                }
                i++;
            }
        }

   private void ColorPlot_Click(object sender, RoutedEventArgs e)
        {
            // Writes the color-points switch into the entry of the box drawn with Giallino,
            // matched through its Tag; Background is compared with Giallino by reference here.
            // IsDirty is set even when no box is selected.
            var sav = sender as RadToggleSwitchButton;

            SetPlotBoxs();

            var ssmm = PlotsGrid.Children.OfType<Border>().Where(x => x.Name == "PlotBorder").ToList();
            if (ssmm.Count > 0)
                {
                foreach (var item in ssmm)
                    {
                    if (item.Background == Giallino)
                        {
                        string[] tags = item.Tag.ToString().Split(new string[] { "|**|" }, StringSplitOptions.None);
                        string name = tags[0];
                        int col = int.Parse(tags[1]);
                        DroppedText _d = DroppedTextList.FirstOrDefault(x => x.PlotText == name && x.col == col);
                        if (_d != null)
                                {
                                _d.ColorPoints = (bool)sav.IsChecked;
                                }
                        }
                    }
                }
            IsDirty = true;
        }
    private void OnPlotStyle(object sender, RoutedEventArgs e)
        {
        // Edits the style for the whole configuration in WindowEditSerie, starting from the
        // pending PlotStyle; only an OK result replaces it, copying dot size, line thickness and
        // plot type from the dialog's Plot.
        WindowEditSerie editSerie = new WindowEditSerie(Window.GetWindow(this),vm.ConfigurationCode, PlotStyle);
        var result = editSerie.ShowDialog();

        // Verifica se la finestra è stata chiusa premendo il pulsante "Salva"
        if (result == true)
            {
            // Questo codice viene eseguito solo se la finestra viene chiusa con OK
            DroppedText dummy = editSerie.Plot;
            PlotStyle = new Classes.PlotStyle() { DotSize = dummy.DotSize, LineThickness = dummy.LineThickness, PlotType = dummy.PlotType };
            IsDirty = true;
            }
        }
    private void OnBtnMoreClick(object sender, RoutedEventArgs e)
    {
    // Opens WindowEditSerie for the selected box's entry and, on OK, puts the dialog's Plot at the
    // same list index; the list is the tab's dictionary value, so the change reaches SaveAll.
    SetPlotBoxs();

    var ssmm = PlotsGrid.Children.OfType<Border>().Where(x => x.Name == "PlotBorder").ToList();
    if (ssmm.Count > 0)
        {
        foreach (var item in ssmm)
            {
                
                if (item.Background == Giallino)
                {
                    string[] tags = item.Tag.ToString().Split(new string[] { "|**|" }, StringSplitOptions.None);
                    string name = tags[0];
                    int col = int.Parse(tags[1]);

                    DroppedText _d = DroppedTextList.FirstOrDefault(x => x.PlotText == name && x.col == col);
                    // Taken before the dialog so the returned object replaces the entry at the
                    // same position.
                    int listIndex = DroppedTextList.IndexOf(_d);
                    if (_d!=null)
                    {
                    EditorBoxModel bmGiallino = new EditorBoxModel(vm.ConfigurationCode);
                    BoxModel bmG = bmGiallino.GetBoxModels().FirstOrDefault(x => x.BoxName == name);

                        WindowEditSerie plotWindow = new WindowEditSerie(Window.GetWindow(this),_d, bmG.BoxTitle);
                    var result = plotWindow.ShowDialog();

                    // Verifica se la finestra è stata chiusa premendo il pulsante "Salva"
                    if (result == true)
                    {
                        IsDirty = true;
                        // Questo codice viene eseguito solo se la finestra viene chiusa con OK
                        DroppedTextList[listIndex] = plotWindow.Plot;
                    }
                }
            }
        }
        }
    }
    private void ShowWaterMark_Click(object sender, RoutedEventArgs e)
        {
        // Same pattern as ColorPlot_Click, for the watermark flag of the selected box's entry.
        var sav = sender as RadToggleSwitchButton;

        SetPlotBoxs();

        var ssmm = PlotsGrid.Children.OfType<Border>().Where(x => x.Name == "PlotBorder").ToList();
        if (ssmm.Count > 0)
            {
            foreach (var item in ssmm)
                {
                if (item.Background == Giallino)
                    {
                    string[] tags = item.Tag.ToString().Split(new string[] { "|**|" }, StringSplitOptions.None);
                    string name = tags[0];
                    int col = int.Parse(tags[1]);
                    DroppedText _d = DroppedTextList.FirstOrDefault(x => x.PlotText == name && x.col == col);
                    if (_d != null)
                        {
                        _d.ShowWaterMark = (bool)sav.IsChecked;
                        }
                    }
                }
            }
        IsDirty = true;
    }
    //Metodo per la creazione del treeview
    private void CreateTreView()
        {
        // Fills PlotPanel with a TreeView of draggable parameters. The configuration code is split
        // on '-' and each piece becomes a group listing the box models whose BoxType contains it,
        // so "VS-VP" gives "S-wave Parameters" and "P-wave Parameters". Unless the code is exactly
        // "VP", an "Other Parameters" group of BoxType values containing "OTHER" is appended after
        // the tree is already in PlotPanel, and the TreeView shows it as its items change.
        EditorBoxModel BoxModel = new EditorBoxModel(vm.ConfigurationCode);

        PlotPanel.Children.Clear();
        string[] configurations = vm.ConfigurationCode.Split(new char[] { '-' });

        TreeView tv = new TreeView { MinHeight = 400, BorderBrush = Brushes.Transparent };

        for (int i = 0; i < configurations.Length; i++)
        {
            string nn = configurations[i];
            string s = nn;
            if (nn == "VS")
                s = "S-wave";
            if (nn == "VP")
                s = "P-wave";
            if (nn == "OTHER" || nn == "OTHERDMT")
                s = "Other";
            
            TreeViewItem item = new TreeViewItem
            {
                Header = new TextBlock
                {
                    Text = s +" Parameters",
                    Width = 150,
                    Padding = new Thickness(2),
                    FontSize = 16,
                    FontWeight = FontWeights.SemiBold
                },
                Padding = new Thickness(2),

            };

                var boxmodels = BoxModel.GetBoxModels();
            foreach (var model in boxmodels)
            {
                //Il nome delle plots di configurazione inizia con il nome del codice della sondaggio
                if (model.BoxType.Contains(nn))
                {
                    StackPanel HeaderPanel = new StackPanel { Orientation = Orientation.Horizontal, Name = "HeaderPanel", ToolTip = "Drag in the drop area" };

                    string umVal = model.Um;
                    // The two SBT boxes show only their title in the tree.
                    if (model.BoxName == "ChartSBTChart" || model.BoxName == "ChartSBTProfile")
                        umVal = "";

                    TextBlock titleTextBlock = SetTitle(umVal, model.BoxTitle);
                    titleTextBlock.VerticalAlignment = VerticalAlignment.Center;
                    HeaderPanel.Children.Add(titleTextBlock);

                    // The drag icon label is shown only while the pointer is over the row.
                    HeaderPanel.MouseEnter += (sender, e) =>
                        {
                            var imgH = HeaderPanel.ChildrenOfType<Label>().FirstOrDefault();
                            if (imgH != null)
                                imgH.Visibility = Visibility.Visible;
                        };

                    HeaderPanel.MouseLeave += (sender, e) =>
                        {
                            var imgH = HeaderPanel.ChildrenOfType<Label>().FirstOrDefault();
                            if (imgH != null)
                                imgH.Visibility = Visibility.Hidden;
                        };

                    var IconImage = FontAwesome.WPF.ImageAwesome.CreateImageSource(FontAwesome.WPF.FontAwesomeIcon.ArrowsAlt, Brushes.Gray);
                        var hand_icon_content = new Image
                        {
                            Name = "DragIcon",
                            Source = IconImage,
                            Width = 13,
                            Height = 13,
                            Margin= new Thickness(0,-3, 0, 0)
                        };
                    Label hand_icon = new Label
                    {
                        Content = hand_icon_content,
                        Visibility = Visibility.Hidden,
                        VerticalAlignment = VerticalAlignment.Top,
                        VerticalContentAlignment = VerticalAlignment.Top
                    };

                    HeaderPanel.Children.Add(hand_icon);

                    // The Tag is the BoxName, which TreeViewItem_MouseMove puts in the drag
                    // payload and the drop handlers store as PlotText.
                    TreeViewItem var_item = new TreeViewItem
                    {
                        Header = HeaderPanel,
                        Padding = new Thickness(3),
                        Tag = model.BoxName,
                        Margin = new Thickness(-18,0,0,0)
                    };
                    var_item.MouseEnter += TreeViewItem_MouseEnter;
                    var_item.MouseLeave += TreeViewItem_MouseLeave;
                    // Preview events tunnel before the TreeViewItem's own mouse handling, so the
                    // press is recorded and the drag can start from the row.
                    var_item.PreviewMouseDown += TreeViewItem_MouseDown;
                    var_item.PreviewMouseMove += TreeViewItem_MouseMove;


                    item.Items.Add(var_item);

                }
            }
                tv.Items.Add(item);
        }

            PlotPanel.Children.Add(tv);

        // Skipped only for the code "VP" itself.
        if (vm.ConfigurationCode != "VP")
        {
            TreeViewItem item = new TreeViewItem
            {
                Header = new TextBlock
                {
                    Text = "Other " + " Parameters",
                    Width = 150,
                    Padding = new Thickness(2),
                    FontSize = 16,
                    FontWeight = FontWeights.SemiBold
                },  
                Padding = new Thickness(2)
            };

            var boxmodels = BoxModel.GetBoxModels();
            foreach (var model in boxmodels)
            {
                //Il nome delle plots di configurazione inizia con il nome del codice della sondaggio
                if (model.BoxType.Contains("OTHER"))
                {
                    StackPanel HeaderPanel = new StackPanel { Orientation = Orientation.Horizontal, Name = "HeaderPanel", ToolTip = "Drag in the drop area" };

                    string umVal = model.Um;
                    if (model.BoxName == "ChartSBTChart" || model.BoxName == "ChartSBTProfile")
                        umVal = "";

                    TextBlock titleTextBlock = SetTitle(umVal, model.BoxTitle);
                    titleTextBlock.VerticalAlignment = VerticalAlignment.Center;
                    HeaderPanel.Children.Add(titleTextBlock);

                    HeaderPanel.MouseEnter += (sender, e) =>
                        {
                            var imgH = HeaderPanel.ChildrenOfType<Label>().FirstOrDefault();
                            if (imgH != null)
                                imgH.Visibility = Visibility.Visible;
                        };

                    HeaderPanel.MouseLeave += (sender, e) =>
                        {
                            var imgH = HeaderPanel.ChildrenOfType<Label>().FirstOrDefault();
                            if (imgH != null)
                                imgH.Visibility = Visibility.Hidden;
                        };

                    var IconImage = FontAwesome.WPF.ImageAwesome.CreateImageSource(FontAwesome.WPF.FontAwesomeIcon.ArrowsAlt, Brushes.Gray);
                    var hand_icon_content = new Image
                    {
                        Name = "DragIcon",
                        Source = IconImage,
                        Width = 13,
                        Height = 13,
                        Margin = new Thickness(0, -3, 0, 0)
                    };
                    Label hand_icon = new Label
                    {
                        Content = hand_icon_content,
                        Visibility = Visibility.Hidden,
                        VerticalAlignment = VerticalAlignment.Top,
                        VerticalContentAlignment = VerticalAlignment.Top
                    };

                    HeaderPanel.Children.Add(hand_icon);

                    TreeViewItem var_item = new TreeViewItem
                    {
                        Header = HeaderPanel,
                        Padding = new Thickness(3),
                        Tag = model.BoxName,
                        Margin = new Thickness(-18, 0, 0, 0)
                    };
                    var_item.MouseEnter += TreeViewItem_MouseEnter;
                    var_item.MouseLeave += TreeViewItem_MouseLeave;
                    var_item.PreviewMouseDown += TreeViewItem_MouseDown;
                    var_item.PreviewMouseMove += TreeViewItem_MouseMove;
                    item.Items.Add(var_item);

                }
            }
            tv.Items.Add(item);
        }

        }
    /// <summary>
    /// Hovered rows get a light background and a hand cursor set through Mouse.OverrideCursor,
    /// which leaving resets to null.
    /// </summary>
    private void TreeViewItem_MouseEnter(object sender, MouseEventArgs e)
    {
        (sender as TreeViewItem).Background = Brushes.LightGoldenrodYellow;
        Mouse.OverrideCursor = Cursors.Hand;
        
    }
    private void TreeViewItem_MouseLeave(object sender, MouseEventArgs e)
    {
        (sender as TreeViewItem).Background = Brushes.White;
        Mouse.OverrideCursor = null;
    }
    /// <summary>
    /// While a press is armed, removes any dragTextBlock from PlotPanel and starts the drag with
    /// the row's BoxName once the pointer has moved past the system minimum distance.
    /// </summary>
    private void TreeViewItem_MouseMove(object sender, MouseEventArgs e)
    {
    if (isDragging)
        {
        PlotPanel.Children.Remove(dragTextBlock);
        dragTextBlock = null;
        Point pp = e.GetPosition(null);

        if (Math.Abs(pp.X - startPoint.X) > SystemParameters.MinimumHorizontalDragDistance ||
            Math.Abs(pp.Y - startPoint.Y) > SystemParameters.MinimumVerticalDragDistance)
            {
            TreeViewItem item = sender as TreeViewItem;
            DataObject data = new DataObject(DataFormats.StringFormat, item.Tag.ToString());
            DragDrop.DoDragDrop(item, data, DragDropEffects.Move);
            isDragging = false; 
            }
        }
    }
    private void TreeViewItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
        // On a left press, enables drops on the selected tab's DropBorder, arms the drag and
        // records the start point in window coordinates.
        if (e.LeftButton == MouseButtonState.Pressed)
            {
            // Set AllowDrop = true on the parent Border
            Border parentBorder = ((ConfigurationEditorTabControl.SelectedItem as RadTabItem).Content as Grid).Children.OfType<Border>().FirstOrDefault(x => x.Name == "DropBorder");
            if (parentBorder != null)
                {
                parentBorder.AllowDrop = true;
                }
            isDragging = true;
            startPoint = e.GetPosition(null);

            }
        }

    }
}
