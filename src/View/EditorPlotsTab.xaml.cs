/*
 * A WPF dialog that edits the ordered list of plots on one tab of a test, or of the overlay view,
 * and writes the result back through Model.CustomTabDefault. A tree on the left lists the plot
 * types available for the configuration. Dragging one onto the drop area or onto a placed box adds
 * it to DroppedTextList, and dragging a placed box moves it. DroppedTextList drives the layout:
 * InsertPlotBox rebuilds the PlotsGrid from it after every change, and each box carries a
 * "name|**|col" tag that the handlers parse to find its entry again. Selecting a box fills the
 * side panel through SetInfo, and the switches there write back into the selected entry; SetDirty
 * tracks unsaved edits, while Save, Restore and Reset persist or reload the JSON and rebuild
 * everything through Init.
 */
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Sdmt.Classes;
using Sdmt.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ChartView;
using Telerik.Windows.Data;

namespace Sdmt.View
{
    /// <summary>
    /// Interaction logic for EditorPlotsTab.xaml
    /// </summary>
    public partial class EditorPlotsTab : System.Windows.Window
    {
        /// <summary>
        /// Set only through SetDirty. True means there are edits that Save has not written, which
        /// enables Save and Reset and makes closing the window ask for confirmation.
        /// </summary>
        public bool IsDirty { get; private set; } = false;
        /// <summary>
        /// Read only by SetInfo, where it gates a BtnMore visibility check for a fixed set of
        /// parameter names; the private setter means only this class can change it.
        /// </summary>
        public bool OldVersion { get; private set; } = false;
        /// <summary>
        /// Reset to false by the constructor and set true only by BtnSave_Click after the JSON has
        /// been written, so it tells whether this editor saved at least once.
        /// </summary>
        public bool IsModified { get; set; }
        /// <summary>
        /// Title of the tab as stored in the JSON. It is the lookup key for the tab in BoxCreate,
        /// Save and Restore, and Save replaces it with the edited title so that later saves find
        /// the renamed tab.
        /// </summary>
        string TabTitle;
        string ConfigurationName;
        Model.EditorBoxModel EditorBoxModel;
        Model.Test TestCurrent;
        Model.Configuration Configuration;
        /// <summary>
        /// Plots placed on the tab, in column order. InsertPlotBox renumbers each col to its list
        /// index, and box tags embed that col, so entries are found by name plus col rather than by
        /// name alone; this keeps two boxes of the same plot apart.
        /// </summary>
        List<DroppedText> DroppedTextList;
        /// <summary>
        /// Starts as a translucent tint, but PlotBox_ChangeBackground overwrites it with Giallino
        /// before its only read, so a clicked box is painted with Giallino.
        /// </summary>
        SolidColorBrush BackgroundSelected;
        /// <summary>
        /// Background that marks the selected box. Later code detects selection by comparing
        /// backgrounds with this brush, by reference in the switch handlers and by ToString in
        /// SetInfo and GetGiallinoPos, so it has to stay distinct from Grigino.
        /// </summary>
        SolidColorBrush Giallino;
        CustomPlot GraphsJson;
        /// <summary>
        /// Half-transparent light gray used for unselected boxes, and for the parameter panel when
        /// nothing is selected.
        /// </summary>
        Brush Grigino;
        /// <summary>
        /// Box name of the one plot type that spans three grid columns instead of one.
        /// InsertPlotBox lays it out over three columns, and both drop handlers check it against
        /// the six-column limit.
        /// </summary>
        string LargePlot;
        /// <summary>
        /// IsDragging and StartPoint hold the drag state for palette items in the tree. They are
        /// kept apart from the lower-case pair below, which is used for placed plot boxes. Each
        /// pair is armed on mouse down and cleared once DoDragDrop returns.
        /// </summary>
        private bool IsDragging;
        private Point StartPoint;
        Point startPoint;
        bool isDragging;
        /// <summary>
        /// True when the overlay tab is edited. Save then writes under a test whose FolderName is
        /// "Overlay", and SetInfo's selected-model path shows the description and the color options
        /// only in this mode.
        /// </summary>
        bool IsOverlay;
        bool IsOnlyMemoryModified;
        /// <summary>
        /// Sizes the window and centres it on the main window, loads the configuration and its box
        /// models, and lets Init build the palette and the plot area from the stored JSON. Only
        /// after that are the Closing and Loaded handlers attached. IsOverlay is assigned after
        /// Init, so anything Init reaches would see it as false; TreeViewCreate and BoxCreate do
        /// not read it.
        /// </summary>
        public EditorPlotsTab(string tabTitle, string configurationName, Model.Test testCurrent, bool isOverlay, string tag = null)
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ResizeMode = ResizeMode.CanResizeWithGrip;
            Width = 1224;
            MinWidth = 1028;
            MinHeight = 768;
            Height = 768;
        

            // Only the exact tag "new tab" counts; the default null leaves IsNewTab false.
            IsNewTab = tag == "new tab";

            TabTitle = tabTitle;
            if (isOverlay)
                Title = "Overlay Plots Editor";
            else
                Title = "Test " + testCurrent.Name + " Plots Editor";
            // The heading names the tab as passed in, not the title the user may later type into
            // TbTaTitle.
            string s = "Plots for " + tabTitle;
            TbMainTitle.Text = s;
            ConfigurationName = configurationName;
            Configuration = Model.CustomTabDefault.GetConfiguration(null, ConfigurationName);
            EditorBoxModel = new Model.EditorBoxModel(ConfigurationName);
            TestCurrent = testCurrent;

            Model.CustomTabDefault ctd = new Model.CustomTabDefault(false);
            GraphsJson = Model.CustomTabDefault.GetCustomPlot(Configuration, TestCurrent);

            // Alpha 128 makes both the gray and the tint half transparent over whatever lies
            // behind them.
            Grigino = new SolidColorBrush(Color.FromArgb(128, 211, 211, 211));
            Giallino = Brushes.White;
            BackgroundSelected = new SolidColorBrush(Color.FromArgb(128, 250, 235, 215));
            GroupBoxPlotParameter.Background = Grigino;
            LargePlot = "ChartSBTChart";


            IsModified = false;
            IsOnlyMemoryModified = true;
            // BtnMore starts hidden, and only SetInfo changes its visibility afterwards.
            BtnMore.Visibility = Visibility.Collapsed;

            Init();

            IsOverlay = isOverlay;
            Closing += EditorPlotsTab_Closing;
            Loaded += EditorPlotsTab_Loaded;
        }
        private bool IsNewTab;

        /// <summary>
        /// SelectionChanged is attached only once the window has loaded, so the SelectedIndex that
        /// BoxCreate sets during construction does not mark the editor dirty. Later calls of Init
        /// from Reset or Restore run with the handler already attached.
        /// </summary>
        private void EditorPlotsTab_Loaded(object sender, RoutedEventArgs e)
        {
            ComboBoxDepthAxis.SelectionChanged += ComboBoxDepthAxis_SelectionChanged;
        }

        /// <summary>
        /// Reads the DataContext as the view model; the as-cast gives null when the DataContext
        /// holds any other type.
        /// </summary>
        private EditorPlotsTabViewModel ViewModel
        {
            get { return DataContext as EditorPlotsTabViewModel; }
            set { }
        }
        /// <summary>
        /// Asks only when IsDirty is set. The close is cancelled only on an explicit No (false); a
        /// dialog closed without a result (null) lets the window close, just as Yes does.
        /// </summary>
        private void EditorPlotsTab_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (IsDirty)
            {
                string source = "Changes were not saved. Are you sure?";
                MessageBoxCustom msgboxC = new MessageBoxCustom(Window.GetWindow(this), source, MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
                bool? resultC = msgboxC.ShowDialog();
                if (resultC == false)
                    e.Cancel = true;
            }
        }

        /// <summary>
        /// Brings the editor back to the stored state. It clears the dirty state, disables the
        /// title box (BoxCreate enables it again for a tab not yet stored), blanks the parameter
        /// panel, and rebuilds the palette and the plot area. It is called by the constructor, by
        /// Reset and by Restore, so any unsaved edit is discarded.
        /// </summary>
        void Init()
        {
            TbTaTitle.IsEnabled = false;
            SetDirty(false);
            BtnSave.IsEnabled = false;
            VisibilityController(false);
            TreeViewCreate();
            BoxCreate();
            BtnReset.IsEnabled = false;
        }

        /// <summary>
        /// Passing true shows only the watermark switch and its label. Passing false also empties
        /// the three text fields and collapses the color panel and the description, which leaves a
        /// blank panel.
        /// </summary>
        void VisibilityController(bool isVisible)
        {
            if (isVisible)
            {
                ShowWaterMark.Visibility = Visibility.Visible;
                LabelWaterMark.Visibility = Visibility.Visible;
            }
            else
            {
                ShowWaterMark.Visibility = Visibility.Hidden;
                LabelWaterMark.Visibility = Visibility.Hidden;
                PlotTitle.Text = "";
                PlotParameter.Text = "";
                PlotUnit.Text = "";
                PanelColorPlot.Visibility = Visibility.Collapsed;
                TbDescription.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Rebuilds DroppedTextList and the plot area from the stored tab that matches
        /// TestCurrent.FolderName and TabTitle. If the configuration's JSON or the test entry is
        /// missing, nothing here is rebuilt. If only the tab is missing, the editor opens empty
        /// with an editable title, as it does for a new tab.
        /// </summary>
        void BoxCreate()
        {
            try
            {
                CustomPlot currentGraphJson = Model.CustomTabDefault.GetCustomPlot(Configuration, TestCurrent);
                if (currentGraphJson != null)
                {
                    JsonTest testJson = currentGraphJson.Tests.FirstOrDefault(x => x.TestName == TestCurrent.FolderName);
                    if (testJson != null)
                    {
                        JsonTab tabJson = testJson.Tabs.FirstOrDefault(x => x.TabTitles == TabTitle);
                        if (tabJson != null)
                        {
                            TbTaTitle.Text = tabJson.TabTitles;
                            // TextChanged is attached only after Text has been filled, so loading
                            // the stored title does not mark the editor dirty.
                            TbTaTitle.TextChanged += TbTaTitle_TextChanged;

                            // ShowZabs maps onto the depth-axis combo: true selects index 1 and
                            // false selects index 0. BtnSave_Click maps the index back the same
                            // way.
                            if (tabJson.ShowZabs)
                                ComboBoxDepthAxis.SelectedIndex = 1;
                            else
                                ComboBoxDepthAxis.SelectedIndex = 0;

                            SwitchButtonTabInReport.IsChecked = true;

                            // The list is rebuilt from the JSON plots in stored order, so col
                            // starts at 0 and follows that order. New entries start unselected and
                            // copy every stored option except inReport's replacement.
                            DroppedTextList = new List<DroppedText>();
                            List<Model.BoxModel> models = EditorBoxModel.GetBoxModels();
                            int col = 0;
                            foreach (JsonPlot item in tabJson.Plots)
                            {
                                // Each stored PlotParam is mapped back to its BoxName. If a
                                // PlotParam has no box model, FirstOrDefault returns null and the
                                // BoxName access throws; the catch below then ends the load with
                                // the list only partly filled and the grid not rebuilt.
                                string box = models.FirstOrDefault(x => x.BoxParam == item.PlotParam).BoxName;
                                this.DroppedTextList.Add(new DroppedText() { PlotText = box, isSelected = false, ShowWaterMark = item.isWater, col = col, InReport = item.inReport, ColorPoints = item.ColorPoints, DotSize = item.DotSize, LineThickness = item.LineThickness, PlotType = item.PlotType });
                                col++;
                            }
                            // BoxGridCreate replaces the whole area, drop border included, before
                            // InsertPlotBox fills the PlotsGrid inside it.
                            BorderBoxs.Child = BoxGridCreate();
                            InsertPlotBox();
                        }
                        else
                        {
                            // No tab is stored under this title, so the layout starts empty and
                            // the user can type a title. InsertPlotBox is not called here, which
                            // leaves the drop area with its initial prompt.
                            DroppedTextList = new List<DroppedText>();
                            BorderBoxs.Child = BoxGridCreate();

                            TbTaTitle.IsEnabled = true;
                            TbTaTitle.Text = "";
                            ComboBoxDepthAxis.SelectedIndex = 0;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Log.Wl("EditorPlotsTab.BoxCreate()", ex, ShowMessageBox: true);
            }
        }
        /// <summary>
        /// Returns true when the stored tab's plot parameters differ from those of the
        /// configuration's default tab with the same title. Order counts as well as content: stored
        /// [A, B] against default [B, A] makes SequenceEqual false and the result true. Any failure
        /// on the way, such as a missing test or tab, is caught and also yields true.
        /// </summary>
        bool CheckDifferentFromConfiguration()
        {
            try
            {
                CustomPlot currentGraphJson = Model.CustomTabDefault.GetCustomPlot(Configuration, TestCurrent);
                JsonTest currentTestJson = currentGraphJson.Tests.FirstOrDefault(x => x.TestName == TestCurrent.FolderName);
                JsonTab tabJson = currentTestJson.Tabs.FirstOrDefault(x => x.TabTitles == TabTitle);

                Model.Tab temp = Configuration.Tabs.FirstOrDefault(x => x.TabTitle == TabTitle);

                string[] sap = tabJson.Plots.Select(x => x.PlotParam).ToArray();      
                string[] tap = temp.Plots.Select(x => x.PlotParam).ToArray();
                var temp1 = sap.SequenceEqual(tap);
                return !temp1;
            }
            catch (Exception ex)
            {
                Log.Wl("EditorPlotsTab.CheckDifferentFromConfiguration", ex, ShowMessageBox: true);
                return true;
            }

        }
        /// <summary>
        /// Redraws the PlotsGrid from DroppedTextList. Renumbering col first makes every new box
        /// tag equal to its list index, which the drop handlers rely on when they insert at a tag's
        /// col.
        /// </summary>
        void InsertPlotBox()
        {

            for (int i = 0; i < DroppedTextList.Count; i++)
            {
                DroppedTextList[i].col = i;
            }

            Grid boxGrid = BorderBoxs.Child as Grid;
            // Both parts are found by the names BoxGridCreate gives them, so these names must stay
            // in step with that method.
            Grid plotsGrid = boxGrid.ChildrenOfType<Grid>().FirstOrDefault(x => x.Name == "PlotsGrid");
            Border dropBorder = boxGrid.ChildrenOfType<Border>().FirstOrDefault(x => x.Name == "DropBorder");

            // Children and columns are cleared and rebuilt, so every Border is replaced. Any
            // reference to an old box, such as PlotSelected, no longer points at a displayed box.
            plotsGrid.Children.Clear();
            plotsGrid.ColumnDefinitions.Clear();
            if (DroppedTextList.Count > 0)
            {
                DropAreaToggle(false);
                for (int i = 0; i < DroppedTextList.Count; i++)
                {

                    Border child = CreatePlotBox(DroppedTextList[i].PlotText, i);
                    // LargePlot gets a wider cap than the 120 set in CreatePlotBox, so it can use
                    // more of its three columns.
                    if (DroppedTextList[i].PlotText == LargePlot)
                        child.MaxWidth = 400;
                    // Highlight comes from isSelected, so whichever entry a handler flagged is
                    // shown as selected after the rebuild.
                    if (DroppedTextList[i].isSelected)
                        child.Background = Giallino;
                    plotsGrid.Children.Add(child);
                    // Each box starts at the current column count. LargePlot then adds three star
                    // columns and a column span of 3, while any other plot adds one. For [X,
                    // ChartSBTChart, Y], X sits in column 0, the chart in columns 1 to 3 and Y in
                    // column 4, giving 5 columns; this is the count the six-column checks read.
                    Grid.SetColumn(child, plotsGrid.ColumnDefinitions.Count);
                    if (DroppedTextList[i].PlotText == LargePlot)
                        Grid.SetColumnSpan(child, 3);

                    int count;
                    if (DroppedTextList[i].PlotText == LargePlot)
                        count = 3;
                    else
                        count = 1;

                    for (int j = 0; j < count; j++)
                    {
                        ColumnDefinition colDefin = new ColumnDefinition();
                        colDefin.Width = new GridLength(1, GridUnitType.Star);
                        plotsGrid.ColumnDefinitions.Add(colDefin);
                    }
                }
            }
            else
                DropAreaToggle(true);

        }
        /// <summary>
        /// Switches the drop border between its empty look (prompt label shown, light gray) and its
        /// look behind placed plots (label hidden, white). The inner parts are found by type inside
        /// the DropBorder, and each one is null-checked so that a part not found is simply skipped.
        /// </summary>
        void DropAreaToggle(bool isActive)
        {
            Grid boxGrid = BorderBoxs.Child as Grid;
            Border dropBorder = boxGrid.ChildrenOfType<Border>().FirstOrDefault(x => x.Name == "DropBorder");
            Label label = dropBorder.FindChildByType<Label>();
            Rectangle rectangle = dropBorder.FindChildByType<Rectangle>();
            Border border = dropBorder.FindChildByType<Border>();
            if (!isActive)
            {

                if (label != null)
                    label.Visibility = Visibility.Hidden;
                if (rectangle != null)
                    rectangle.Visibility = Visibility.Hidden;
                if (border != null)
                    border.Background = Brushes.White;
            }
            else
            {

                if (label != null)
                    label.Visibility = Visibility.Visible;
                if (border != null)
                    border.Background = Brushes.LightGray;
            }
        }
        /// <summary>
        /// Builds one placed plot box. Its tag "name|**|col" is how every handler (key, context
        /// menu, drop, selection and switches) finds the matching DroppedText. On any exception,
        /// for example a non-chart name with no box model, the exception goes to Log.Wl and null is
        /// returned.
        /// </summary>
        Border CreatePlotBox(string buttonText, int col)
        {
            try
            {
                Model.BoxModel boxModel = EditorBoxModel.GetBoxModels().FirstOrDefault(x => x.BoxName == buttonText);
                string tag = buttonText + "|**|" + col;

                Border child = new Border
                {
                    Background = Grigino,
                    BorderBrush = Brushes.Black,
                    BorderThickness = new Thickness(0.5),
                    Opacity = 1,
                    MaxWidth = 120,
                    VerticalAlignment = VerticalAlignment.Stretch,
                    Padding = new Thickness(10),
                    Tag = tag,
                    Margin = new Thickness(10),
                    Name = "PlotBorder",
                    AllowDrop = true,
                    ToolTip = "Right button to remove",
                    ContextMenu = CMenu(tag)
                };

                TextBlock textBlock = new TextBlock
                {
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    FontSize = 18,
                    FontWeight = FontWeights.SemiBold,
                    Foreground = Brushes.Black,
                    TextAlignment = TextAlignment.Center,

                };
                textBlock.TextAlignment = TextAlignment.Center;
                textBlock.TextWrapping = TextWrapping.Wrap;

                string title = "";
                // The two chart boxes get fixed titles. Other boxes show their Um text with every
                // bracketed part removed by the regex: "X<sub>1</sub> [u]" becomes "X<sub>1</sub>
                // ", which SetText renders as X with a subscript 1.
                if (buttonText == "ChartSBTChart")
                    title = "SBT<sub>DMT</sub> Chart";
                else if (buttonText == "ChartSBTProfile")
                    title = "SBT<sub>DMT</sub> Profile";
                else
                {
                    var um = boxModel.Um;
                    title = Regex.Replace(um, @"\[[^\]]*\]", "");
                }

                SetText(title, textBlock, "title");

                child.Child = textBlock;
                child.Focusable = true;
                child.AllowDrop = true;
                // Focusable, together with the focus taken in Plot_MouseDown, is what lets
                // PreviewKeyDown receive the Delete key.
                child.PreviewMouseMove += Plot_PreviewMouseMove;
                child.MouseDown += Plot_MouseDown;
                child.Drop += PlotBox_Drop;
                child.Focusable = true;
                child.PreviewKeyDown += PlotBox_PreviewKeyDown;

                return child;
            }
            catch (Exception ex)
            {
                Log.Wl("EditorPlotsTab.CreatePlotBox", ex, ShowMessageBox: true);
                return null;
            }

        }
        /// <summary>
        /// Delete removes the entry whose name and col match the focused box's tag, rebuilds the
        /// area, and refreshes the panel from whichever box is still highlighted. If the removed
        /// box was the highlighted one, none remains highlighted and SetInfo(null) leaves the panel
        /// hidden.
        /// </summary>
        void PlotBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Delete)
                {
                    // Tag layout is name, separator, col; int.Parse throws on a tag without a
                    // numeric second part, and the catch below handles it.
                    string[] arr = (sender as Border).Tag.ToString().Split(new string[] { "|**|" }, StringSplitOptions.None);
                    string buttonText = arr[0];
                    int col = int.Parse(arr[1]);
                    var temp = DroppedTextList.FirstOrDefault(x => x.PlotText == buttonText && x.col == col);
                    if (temp != null)
                    {
                        DroppedTextList.Remove(temp);
                    }
                    InsertPlotBox();
                    SetInfo(null);
                    SetDirty(true);
                }
            }
            catch (Exception ex)
            {
                Log.Wl("EditorPlotsTab.PlotBox_PreviewKeyDown", ex, ShowMessageBox: true);
            }

        }
        /// <summary>
        /// Keeps IsDirty, BtnSave and BtnReset in step; both buttons are enabled exactly when there
        /// are unsaved edits.
        /// </summary>
        void SetDirty(bool isDirty)
        {
            IsDirty = isDirty;
            BtnSave.IsEnabled = isDirty;
            if (IsDirty)
                BtnReset.IsEnabled = true;
            else
                BtnReset.IsEnabled = false;
        }
        /// <summary>
        /// Builds a one-item context menu whose item carries the box tag, so a click removes that
        /// exact entry even when another box is selected.
        /// </summary>
        ContextMenu CMenu(string tag)
        {
            ContextMenu ContextMenu = new ContextMenu();
            try
            {
                MenuItem MenuItem_View = new MenuItem();
                MenuItem_View.Header = "Remove from Tab";
                MenuItem_View.Tag = tag;
                MenuItem_View.Click += (sender, e) =>
                {
                    string[] arr = (sender as MenuItem).Tag.ToString().Split(new string[] { "|**|" }, StringSplitOptions.None);
                    string buttonText = arr[0];
                    int col = int.Parse(arr[1]);
                    var temp = DroppedTextList.FirstOrDefault(x => x.PlotText == buttonText && x.col == col);
                    if (temp != null)
                    {
                        DroppedTextList.Remove(temp);
                    }
                    InsertPlotBox();
                    SetInfo(null);
                    // Unlike the Delete key path, the panel is then blanked by
                    // VisibilityController(false), whatever SetInfo(null) found.
                    VisibilityController(false);
                    SetDirty(true);

                };

                ContextMenu.Items.Add(MenuItem_View);

                return ContextMenu;
            }
            catch (Exception ex)
            {
                Log.Wl("EditorPlotsTab.CMenu", ex, ShowMessageBox: true);
                return ContextMenu;
            }
        }

        /// <summary>
        /// Handles a drop onto a placed box. The payload is either a palette BoxName with no
        /// separator or the tag of another box. Matching it against the tags in the grid tells the
        /// two apart, because only a dragged box has a tag equal to the payload.
        /// </summary>
        void PlotBox_Drop(object sender, DragEventArgs e)
        {
            try
            {
                if (e.Data.GetDataPresent(DataFormats.StringFormat))
                {
                    string buttonText = e.Data.GetData(DataFormats.StringFormat) as string;
                    Border target = sender as Border;
                    Grid mainGrid = BorderBoxs.Child as Grid;
                    Grid plotsGrid = mainGrid.ChildrenOfType<Grid>().FirstOrDefault(x => x.Name == "PlotsGrid");
                    Border dropBorder = mainGrid.ChildrenOfType<Border>().FirstOrDefault(x => x.Name == "DropBorder");

                    Border draggedElement = plotsGrid.Children.OfType<Border>().FirstOrDefault(x => (string)x.Tag == buttonText);
                    if (draggedElement == null)
                    {
                        // Free slots are six minus the columns already used. LargePlot needs three
                        // of them and any other plot needs one. With 4 columns used, 2 are free,
                        // so the chart is refused while a single plot is accepted.
                        int columnGridDisponibili = 6 - plotsGrid.ColumnDefinitions.Count;
                        if (LargePlot == buttonText && columnGridDisponibili < 3)
                        {
                            ShowError();
                            return;
                        }
                        else if (columnGridDisponibili < 1)
                        {
                            ShowError();
                            return;
                        }

                        // The new entry is inserted at the target's col, which equals the target's
                        // list index after InsertPlotBox, so it lands just before the target and
                        // becomes the only selected entry. Its col of -1 holds only until
                        // InsertPlotBox renumbers it. Unlike DropArea_Drop, no DotSize,
                        // LineThickness or PlotType is set here.
                        DroppedText DropElement = new DroppedText() { col = -1, PlotText = buttonText, isSelected = true };
                        string[] tag = (target.Tag as string).Split(new string[] { "|**|" }, StringSplitOptions.None);
                        string target2 = tag[0];
                        int col = int.Parse(tag[1]);

                        foreach (DroppedText item in DroppedTextList)
                        {
                            item.isSelected = false;
                        }
                        DroppedTextList.Insert(col, DropElement);

                        InsertPlotBox();
                    }
                    else
                    {
                        // Dropping a box on itself changes nothing.
                        if (((string)draggedElement.Tag) == (string)target.Tag)
                        {
                            return;
                        }

                        string[] tag = buttonText.Split(new string[] { "|**|" }, StringSplitOptions.None);
                        int draggedIndex = Grid.GetColumn(draggedElement);
                        string draggedName = tag[0];
                        int prevIndex = int.Parse(tag[1]);

                        tag = (target.Tag as string).Split(new string[] { "|**|" }, StringSplitOptions.None);
                        string targetName = tag[0];
                        int colTarget = int.Parse(tag[1]);

                        // Moves the dragged entry next to the target: after it when dragging to
                        // the right, before it when dragging to the left. The copy is inserted
                        // first and the original removed second, with the removal index shifted
                        // when the insert came before it. For [A,B,C,D], dropping A onto C inserts
                        // at 3 to give [A,B,C,A,D], then removes index 0 to give [B,C,A,D].
                        // Dropping D onto B inserts at 1 and removes index 4, giving [A,D,B,C].
                        int draggedPos = DroppedTextList.IndexOf(DroppedTextList.FirstOrDefault(x => x.PlotText == draggedName && x.col == prevIndex));
                        int targetPos = DroppedTextList.IndexOf(DroppedTextList.FirstOrDefault(x => x.PlotText == targetName && x.col == colTarget));
                        DroppedText temp = DroppedTextList[draggedPos];
                        DroppedTextList.Insert(targetPos + (draggedPos < targetPos ? 1 : 0), temp);
                        DroppedTextList.RemoveAt(draggedPos + (draggedPos < targetPos ? 0 : 1));
                        InsertPlotBox();
                    }
                    SetDirty(true);
                }
            }
            catch (Exception ex)
            {
                Log.Wl("EditorPlotsTab.PlotBox_Drop", ex, ShowMessageBox: true);
            }

        }
        /// <summary>
        /// Focuses the box so it can take the Delete key. On a left press it also arms the drag
        /// from this box and selects it.
        /// </summary>
        void Plot_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Border plot = sender as Border;
            plot.Focus();

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                startPoint = e.GetPosition(null);
                isDragging = true;
                Border PlotDropborder = sender as Border;
                PlotBox_ChangeBackground(PlotDropborder);
            }
        }
        /// <summary>
        /// Makes the given box the only highlighted one and remembers it in PlotSelected for
        /// BtnMore. It then moves the isSelected flag to the box's entry and loads that entry's
        /// stored options into the panel. If no entry matches the tag, the box is highlighted but
        /// the flags and the panel stay as they were.
        /// </summary>
        void PlotBox_ChangeBackground(Border PlotDropborder)
        {
            try
            {
                PlotSelected = PlotDropborder;
                var plots = (((BorderBoxs.Child as Grid).Children.OfType<Grid>().FirstOrDefault(x => x.Name == "PlotsGrid")).Children).OfType<Border>().Where(x => x.Name != "DropBorder");
                foreach (Border item in plots.ToList())
                {
                    item.Background = Grigino;
                    item.Opacity = 1;

                }
                // BackgroundSelected is overwritten here, so the highlight uses Giallino, the
                // brush the other handlers test for.
                BackgroundSelected = Giallino;
                PlotDropborder.Background = BackgroundSelected;

                string[] tag = (PlotDropborder.Tag as string).Split(new string[] { "|**|" }, StringSplitOptions.None);
                string buttonText = tag[0];
                int col = int.Parse(tag[1]);

                Model.BoxModel boxModel = EditorBoxModel.GetBoxModels().FirstOrDefault(x => x.BoxName == buttonText);
                DroppedText droppedText = DroppedTextList.FirstOrDefault(x => x.PlotText == buttonText && x.col == col);
                if (droppedText != null)
                {
                    foreach (DroppedText item in DroppedTextList)
                    {
                        item.isSelected = false;
                    }
                    droppedText.isSelected = true;
                    SetInfo(boxModel, droppedText.ShowWaterMark, droppedText.InReport, droppedText.ColorPoints,droppedText.PlotType);
                }
            }
            catch (Exception ex)
            {
                Log.Wl("EditConfiguration.PlotBox_ChangeBackground", ex, ShowMessageBox: true);
            }
        }
        /// <summary>
        /// Fills the parameter panel. Given a box model, it shows that model with the options
        /// passed in. Given null, it looks for the highlighted box itself by comparing background
        /// strings with Giallino, and fills the texts from that box's model without restoring its
        /// switch values. If no box is highlighted, the panel stays hidden on gray. In the null
        /// path the watermark switch is set to the default false.
        /// </summary>
        void SetInfo(Model.BoxModel bm, bool showWaterMark = false, bool InReport = true, bool colorPoints = false, int plotType = -1)
        {
            try
            {
                VisibilityController(true);

                if (bm != null)
                {
                    GroupBoxPlotParameter.Background = Brushes.White;
                    SetText(bm.BoxTitle, PlotTitle, "title");
                    // PlotParameter shows the Um text before its first bracket and PlotUnit shows
                    // the bracketed part; SetText does the split.
                    SetText(bm.Um, PlotParameter, "param");
                    SetText(bm.Um, PlotUnit, "um");

                    ShowWaterMark.Visibility = Visibility.Visible;
                    ShowWaterMark.IsChecked = showWaterMark;
                    SwitchButtonPlotInReport.IsChecked = InReport;
                    LabelWaterMark.Visibility = Visibility.Visible;
                    PlotTitle.Visibility = Visibility.Visible;
                    ColorPlot.IsChecked = colorPoints;
                    if (plotType == -1)
                        BtnMore.Visibility = Visibility.Collapsed;
                    else
                        BtnMore.Visibility = Visibility.Visible;

                    BtnMore.Visibility = Visibility.Collapsed;

                    if (OldVersion)
                        if (bm.BoxParam == "Gamma" || bm.BoxParam == "VsDMT" || bm.BoxParam == "Vs" || bm.BoxParam == "G0DMT" || bm.BoxParam == "G0" || bm.BoxParam == "Vp" || bm.BoxParam == "VsAndVsDMT" || bm.BoxParam == "VsOrVsDMT" || bm.BoxParam == "G0AndG0DMT" || bm.BoxParam == "G0OrG0DMT" || bm.BoxParam == "U")
                            BtnMore.Visibility = Visibility.Collapsed;
                    // The two chart boxes hide parameter, unit and watermark. The profile block
                    // that follows shows the watermark again, so these checks have to stay in this
                    // order.
                    if (bm.BoxName == "ChartSBTChart" || bm.BoxName == "ChartSBTProfile")
                    {
                        PlotParameter.Visibility = Visibility.Hidden;
                        PlotUnit.Visibility = Visibility.Hidden;
                        ShowWaterMark.Visibility = Visibility.Hidden;
                        LabelWaterMark.Visibility = Visibility.Hidden;
                    }
                    else
                    {

                        PlotParameter.Visibility = Visibility.Visible;
                        PlotUnit.Visibility = Visibility.Visible;
                        ShowWaterMark.Visibility = Visibility.Visible;
                        LabelWaterMark.Visibility = Visibility.Visible;
                    }
                    if (bm.BoxName == "ChartSBTProfile")
                    {
                        // The description appears only for the profile box in overlay mode, and
                        // the color panel only for the chart box in overlay mode.
                        TbDescription.Visibility = IsOverlay ? Visibility.Visible : Visibility.Collapsed;
                        ShowWaterMark.Visibility = Visibility.Visible;
                        LabelWaterMark.Visibility = Visibility.Visible;
                    }

                    else
                    {
                        TbDescription.Visibility = Visibility.Collapsed;
                    }
                    if (bm.BoxName == "ChartSBTChart" && IsOverlay)
                    {
                        PanelColorPlot.Visibility = Visibility.Visible;
                       
                    }
                    else
                    {
                        PanelColorPlot.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    GroupBoxPlotParameter.Background = Grigino;
                    ShowWaterMark.Visibility = Visibility.Hidden;
                    ShowWaterMark.IsChecked = showWaterMark;
                    LabelWaterMark.Visibility = Visibility.Hidden;
                    PlotTitle.Visibility = Visibility.Hidden;
                    PlotParameter.Visibility = Visibility.Hidden;
                    PlotUnit.Visibility = Visibility.Hidden;

                    var plots = (((BorderBoxs.Child as Grid).Children.OfType<Grid>().FirstOrDefault(x => x.Name == "PlotsGrid")).Children).OfType<Border>().Where(x => x.Name != "DropBorder");
                    List<Border> plotBorders = plots.ToList();
                    BtnMore.Visibility = Visibility.Collapsed;
                    int pos = GetGiallinoPos(out string selPlot);
                    string Giallino2 = Giallino.ToString();
                    PanelColorPlot.Visibility = Visibility.Collapsed;

                    TbDescription.Visibility = Visibility.Collapsed;
                    foreach (Border item in plotBorders)
                    {
                        // Background strings are compared, so any box whose brush has the same
                        // color string as Giallino counts as selected, and the first one found
                        // wins. On this path the description and the color panel depend on the box
                        // name alone, not on IsOverlay.
                        if(item.Background.ToString() == Giallino2)
                        {
                            string[] tag = (item.Tag as string).Split(new string[] { "|**|" }, StringSplitOptions.None);
                            string buttonText = tag[0];
                            Model.BoxModel bm2 = EditorBoxModel.GetBoxModels().FirstOrDefault(x => x.BoxName == buttonText);
                            SetText(bm2.BoxTitle, PlotTitle, "title");
                            SetText(bm2.Um, PlotParameter, "param");
                            SetText(bm2.Um, PlotUnit, "um");

                            ShowWaterMark.Visibility = Visibility.Visible;
                            LabelWaterMark.Visibility = Visibility.Visible;
                            PlotTitle.Visibility = Visibility.Visible;
                            if (buttonText == "ChartSBTChart" || buttonText == "ChartSBTProfile")
                            {
                                PlotParameter.Visibility = Visibility.Hidden;
                                PlotUnit.Visibility = Visibility.Hidden;
                            }

                            else
                            {
                                PlotParameter.Visibility = Visibility.Visible;
                                PlotUnit.Visibility = Visibility.Visible;
                            }
                            if (buttonText == "ChartSBTProfile")
                            {

                                TbDescription.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                TbDescription.Visibility = Visibility.Collapsed;
                            }
                            if (buttonText == "ChartSBTChart")
                            {
                                PanelColorPlot.Visibility = Visibility.Visible;
                            }
                            
                            else
                            {
                                PanelColorPlot.Visibility = Visibility.Collapsed;
                            }
                            GroupBoxPlotParameter.Background = Brushes.White;
                            break;
                        }
                    }



                }
            }   
            catch (Exception ex)
            {
                Log.Wl("EditorPlotsTab.SetOptions", ex, ShowMessageBox: true);
            }
        }
        /// <summary>
        /// Returns the col from the tag of the first box whose background string equals Giallino's,
        /// and puts that box's name into selPlot. If no box is highlighted, it returns -1 and
        /// selPlot stays empty.
        /// </summary>
        int GetGiallinoPos(out string selPlot)
        {

            int pos = -1;
            selPlot = "";
            try
            {
                var plots = (((BorderBoxs.Child as Grid).Children.OfType<Grid>().FirstOrDefault(x => x.Name == "PlotsGrid")).Children).OfType<Border>().Where(x => x.Name != "DropBorder");
                List<Border> plotBorders = plots.ToList();
                for (int i = 0; i < plotBorders.Count; i++)
                {
                    if (plotBorders[i].Background.ToString() == Giallino.ToString())
                    {
                        string[] arr = (plotBorders[i].Tag as string).Split(new string[] { "|**|" }, StringSplitOptions.None);

                        selPlot = arr[0];
                        return Convert.ToInt32(arr[1]);
                    }
                }
                return pos;
            }
            catch (Exception ex)
            {
                Log.Wl("EditorPlotsTab.GetGiallinoPos", ex, ShowMessageBox: true);
                return pos;
            }
        }
        /// <summary>
        /// Starts a box drag only once the pointer has moved beyond the system minimum drag
        /// distance from the press point, so a plain click only selects. The payload is the box
        /// tag, which both drop handlers treat as a move. DoDragDrop returns only when the drop
        /// ends, and the drag is disarmed after that.
        /// </summary>
        void Plot_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (isDragging)
            {
                Point currentPosition = e.GetPosition(null);
                if (Math.Abs(currentPosition.X - startPoint.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(currentPosition.Y - startPoint.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    var dragSource = sender as Border;
                    // Start the drag-and-drop operation
                    DataObject dragData = new DataObject(DataFormats.StringFormat, (dragSource as Border).Tag.ToString());
                    DragDrop.DoDragDrop(dragSource, dragData, DragDropEffects.Move);
                    isDragging = false;
                }
            }
        }
        /// <summary>
        /// Builds the plot area: a one-row grid of six star columns that holds the DropBorder and,
        /// on top of it in the same cell, the named PlotsGrid. The six-slot limit is counted on
        /// PlotsGrid's own column definitions, not on these six.
        /// </summary>
        Grid BoxGridCreate()
        {
            Grid mainGrid = new Grid();
            try
            {
                mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), Name = "col0" });
                mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), Name = "col1" });
                mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), Name = "col2" });
                mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), Name = "col3" });
                mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), Name = "col4" });
                mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), Name = "col5" });
                Border DropBorder = CreateDropBorder(0);
                Grid.SetColumn(DropBorder, 0);
                Grid.SetColumnSpan(DropBorder, 6);
                Grid.SetRow(DropBorder, 0);
                mainGrid.Children.Add(DropBorder);

                Grid plotsGrid = new Grid();
                plotsGrid.Name = "PlotsGrid";
                plotsGrid.MaxWidth = 1200;
                plotsGrid.MaxHeight = 800;
                // PlotsGrid has no Background, so it is not hit-tested in its gaps. Drops between
                // boxes therefore reach the DropBorder beneath and DropArea_Drop, while drops on a
                // box bubble up through PlotsGrid and never reach the DropBorder.
                mainGrid.Children.Add(plotsGrid);
                Grid.SetColumn(plotsGrid, 0);
                Grid.SetColumnSpan(plotsGrid, 6);
                Grid.SetRow(plotsGrid, 0);
                return mainGrid;
            }
            catch (Exception ex)
            {
                Log.Wl("EditorPlotsTab.BoxGridCreate()", ex, ShowMessageBox: true);
                return mainGrid;
            }

        }
        /// <summary>
        /// Creates the drop target: an outer Border named DropBorder, the name other methods search
        /// for, holding a grid with the gray prompt border and its label. j is stored only as the
        /// inner border's Tag.
        /// </summary>
        Border CreateDropBorder(int j)
        {
            var dropArea = new Border
            {
                Background = Brushes.LightGray,
                Opacity = 0.5,
                VerticalAlignment = VerticalAlignment.Stretch,
                Padding = new Thickness(10),
                Tag = j,
                Margin = new Thickness(10, 10, 10, 10)
            };

            // Create a label to display inside the drop area
            var dropLabel = new Label
            {
                Content = "Drag & Drop Plot Parameter Here",
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center,
                FontSize = 14, 
                FontWeight = FontWeights.Bold,
                Foreground = Brushes.Black
            };
            dropArea.Child = dropLabel;

            var rectangle = new Rectangle
            {
                Stroke = Brushes.Gray,
                StrokeThickness = 1,
                StrokeDashArray = new DoubleCollection(new double[] { 4, 2 })
            };
            rectangle.Height = 600;
            rectangle.Visibility = Visibility.Collapsed;

            Grid grid = new Grid();
            grid.Children.Add(dropArea);


            Border dropBorder = new Border
            {
                Child = grid,
                Name = "DropBorder",
                Margin = new Thickness(10, 10, 10, 10)
            };
            // Drop is handled on the outer border, and AllowDrop is set on it, so a drop anywhere
            // inside its margin-free area reaches DropArea_Drop.
            dropBorder.Drop += DropArea_Drop;
            dropBorder.AllowDrop = true;
            return dropBorder;
        }
        /// <summary>
        /// Handles drops on the area itself, covering both new plots from the palette and moves of
        /// placed boxes. The drop point, taken relative to PlotsGrid, is compared with the left
        /// edges of the existing boxes to choose the insertion index.
        /// </summary>
        void DropArea_Drop(object sender, DragEventArgs e)
        {
            try
            {
                if (e.Data.GetDataPresent(DataFormats.StringFormat))
                {
                    Grid boxGrid = BorderBoxs.Child as Grid;
                    Grid plotsGrid = boxGrid.ChildrenOfType<Grid>().FirstOrDefault(x => x.Name == "PlotsGrid");
                    var plots = (((BorderBoxs.Child as Grid).Children.OfType<Grid>().FirstOrDefault(x => x.Name == "PlotsGrid")).Children).OfType<Border>().Where(x => x.Name != "DropBorder");
                    List<Border> plotBorders = plots.ToList();
                    int MaxCols = 6;
                    Point dropPosition = e.GetPosition(plotsGrid);
                    string buttonText = e.Data.GetData(DataFormats.StringFormat) as string;


                    // Only a box tag contains the separator, so this flag tells a move apart from
                    // a new palette plot.
                    bool isSERelative = buttonText.Contains("|**|");
                    bool canAdd = true;
                    // LargePlot needs three of the six columns, so it is refused once four or more
                    // are in use. With 3 in use it fits and fills all 6.
                    if (buttonText == LargePlot && plotsGrid.ColumnDefinitions.Count >= 4)
                        canAdd = false;
                    // && binds tighter than ||, so a move is always accepted. A new plot needs
                    // fewer than six columns and, for LargePlot, canAdd. With 5 columns in use, a
                    // new single plot is accepted and fills the sixth.
                    if (isSERelative || (!isSERelative && plotsGrid.ColumnDefinitions.Count < MaxCols) && canAdd)
                    {

                        foreach (DroppedText item in DroppedTextList)
                        {
                            item.isSelected = false;
                        }

                        // First plot on an empty area: it is added at col 0 with DotSize,
                        // LineThickness and PlotType taken from TestCurrent when positive, and 4,
                        // 2 and 1 otherwise. It is then highlighted and shown in the panel.
                        if (plotBorders.Count == 0)
                        {
                            Border currentPlotBox = CreatePlotBox(buttonText, 0);
                            currentPlotBox.Background = Giallino;
                            DroppedTextList.Add(new DroppedText() { PlotText = buttonText, col = 0, isSelected = true, DotSize = TestCurrent.DotSize > 0 ? TestCurrent.DotSize : 4, LineThickness = TestCurrent.LineTickness > 0 ? TestCurrent.LineTickness : 2, PlotType = TestCurrent.PlotType > 0 ? TestCurrent.PlotType : 1 });
                            DropAreaToggle(false);
                            InsertPlotBox();
                            SetGiallino(0);

                            SetInfo(null);
                            SetDirty(true);
                        }
                        else
                        {

                            int togliereDaQui = -1;
                            DroppedText movedText = null;
                            if (isSERelative)
                            {
                                string[] a = buttonText.Split(new string[] { "|**|" }, StringSplitOptions.None);
                                buttonText = a[0];

                                togliereDaQui = DroppedTextList.IndexOf(DroppedTextList.FirstOrDefault(x => x.PlotText == buttonText && x.col == int.Parse(a[1])));

                                movedText = DroppedTextList[togliereDaQui];
                                movedText.isSelected = true;
                                DroppedTextList.RemoveAt(togliereDaQui);
                            }

                            // plotBorders was captured before the removal, so box positions are
                            // read from the old layout. For each box except the last, a drop left
                            // of its left edge inserts before it, and a drop left of the next
                            // box's edge inserts between the two.
                            List<Point> pointsResult = new List<Point>();
                            int pos = 0;
                            for (int i = 0; i < plotBorders.Count; i++)
                            {
                                Point start = plotBorders[i].TransformToAncestor(boxGrid).Transform(new Point(0, 0));
                                if (i < plotBorders.Count - 1)
                                {
                                    Point end = plotBorders[i + 1].TransformToAncestor(boxGrid).Transform(new Point(0, 0));
                                    if (dropPosition.X < start.X)
                                    {
                                        pos = i;
                                        DroppedTextList.Insert(i, movedText ?? new DroppedText() { col = i, PlotText = buttonText, isSelected = true, DotSize = TestCurrent.DotSize > 0 ? TestCurrent.DotSize : 4, LineThickness = TestCurrent.LineTickness > 0 ? TestCurrent.LineTickness : 2, PlotType = TestCurrent.PlotType > 0 ? TestCurrent.PlotType : 1 });
                                        break;
                                    }
                                    else
                                    {
                                        if (dropPosition.X < end.X)
                                        {
                                            pos = i + 1;

                                            // Move correction, worked on [A,B,C,D]. Dropping A (0)
                                            // between C (2) and D (3) removes A first, leaving
                                            // [B,C,D]; pos would be 3, but togliereDaQui 0 < 2
                                            // makes it 2, giving [B,C,A,D]. Dropping D (3) between
                                            // A and B leaves [A,B,C], keeps pos 1 and gives
                                            // [A,D,B,C].
                                            if (isSERelative && togliereDaQui < i)
                                            {
                                                pos = i;
                                            }
                                            else if (isSERelative && togliereDaQui > i)
                                            {
                                                pos = i + 1;
                                            }

                                            DroppedTextList.Insert(pos, movedText ?? new DroppedText() { col = pos, PlotText = buttonText, isSelected = true, DotSize = TestCurrent.DotSize > 0 ? TestCurrent.DotSize : 4, LineThickness = TestCurrent.LineTickness > 0 ? TestCurrent.LineTickness : 2, PlotType = TestCurrent.PlotType > 0 ? TestCurrent.PlotType : 1 });
                                           
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    // Every earlier gap has been passed. A drop left of the last
                                    // box inserts before it; otherwise the item goes to the end,
                                    // which for a move is index i because the list is one shorter.
                                    if (dropPosition.X < start.X)
                                        DroppedTextList.Insert(i, movedText ?? new DroppedText() { col = i, PlotText = buttonText, isSelected = true, DotSize = TestCurrent.DotSize > 0 ? TestCurrent.DotSize : 4, LineThickness = TestCurrent.LineTickness > 0 ? TestCurrent.LineTickness : 2, PlotType = TestCurrent.PlotType > 0 ? TestCurrent.PlotType : 1 });
                                    else
                                    {
                                        pos = isSERelative ? i : i + 1;
                                        DroppedTextList.Insert(pos, movedText ?? new DroppedText() { col = pos, PlotText = buttonText, isSelected = true, DotSize = TestCurrent.DotSize > 0 ? TestCurrent.DotSize : 4, LineThickness = TestCurrent.LineTickness > 0 ? TestCurrent.LineTickness : 2, PlotType = TestCurrent.PlotType > 0 ? TestCurrent.PlotType : 1 });
                                    }

                                }
                            }


                            // After the rebuild, SetGiallino highlights the box at pos and
                            // overrides the isSelected highlight that InsertPlotBox applied.
                            // SetInfo(null) then loads the highlighted box into the panel.
                            InsertPlotBox();
                            SetGiallino(pos);

                            SetInfo(null);
                            SetDirty(true);
                        }

                    }
                    else
                        ShowError();
                }
            }
            catch (Exception ex)
            {
                Log.Wl("EditorPlotsTab.Border_Drop", ex, ShowMessageBox: true);
            }

        }
        /// <summary>
        /// Paints the box at visual index pos with Giallino and every other box with Grigino.
        /// PlotsGrid children are added in list order, so pos is also the DroppedTextList index.
        /// The isSelected flags are not changed here.
        /// </summary>
        void SetGiallino(int pos)
        {
            var plots = (((BorderBoxs.Child as Grid).Children.OfType<Grid>().FirstOrDefault(x => x.Name == "PlotsGrid")).Children).OfType<Border>().Where(x => x.Name != "DropBorder");
            List<Border> plotBorders = plots.ToList();

            for (int i = 0; i < plotBorders.Count; i++)
            {
                plotBorders[i].Background = i == pos ? Giallino : Grigino;
            }
        }
        /// <summary>
        /// Shows the six-slot limit in a modal box, using the same smaller subscript run style as
        /// SetText.
        /// </summary>
        void ShowError()
        {
            TextBlock textBlock = new TextBlock();
            textBlock.Inlines.Add("The maximum number of plots allowed is 6.\n");
            textBlock.Inlines.Add("Note: SBT");

            Run run = new Run { Text = "DMT", BaselineAlignment = BaselineAlignment.Subscript, FontSize = textBlock.FontSize - 4 };

            textBlock.Inlines.Add(run);
            textBlock.Inlines.Add(" Chart takes up 3 slots.");

            MessageBoxCustom msgbox = new MessageBoxCustom(Window.GetWindow(this), textBlock, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            msgbox.ShowDialog();
        }
        /// <summary>
        /// Rebuilds the palette tree. It makes one group per '-'-separated part of
        /// ConfigurationName, each listing the box models whose BoxType contains that part, plus an
        /// extra Other group unless the configuration name is exactly VP. Each item's Tag is its
        /// BoxName, which becomes the drag payload.
        /// </summary>
        void TreeViewCreate()
        {
            try
            {
                StackPanelTreeView.Children.Clear();
                string[] configArr = ConfigurationName.Split('-');
                SolidColorBrush Test = new SolidColorBrush(Color.FromArgb(77, 211, 211, 211));
                TreeView TVJsonData = new TreeView()
                {
                    MinHeight = 400,
                    BorderBrush = Brushes.Transparent,
                };
               
                for (int i = 0; i < configArr.Length; i++)
                {
                    string tempTitolo = configArr[i];
                    string tempTitoloDouble = tempTitolo;
                    // Only the three known codes get display labels; any other part is shown as it
                    // stands, followed by " Parameters".
                    if (tempTitolo == "VS") tempTitoloDouble = "S-wave";
                    if (tempTitolo == "VP") tempTitoloDouble = "P-wave";
                    if (tempTitolo == "OTHER") tempTitoloDouble = "Other";


                    TreeViewItem mainTitleItem = new TreeViewItem
                    {
                        Header = new TextBlock
                        {
                            Text = tempTitoloDouble + " Parameters",
                            Width = 150,
                            Padding = new Thickness(2),
                            FontSize = 16,
                            FontWeight = FontWeights.SemiBold,
                        },
                        Padding = new Thickness(2)
                    };

                    foreach (Model.BoxModel bm in EditorBoxModel.GetBoxModels())
                    {
                        if (bm.BoxType.Contains(tempTitolo))
                        {
                            StackPanel HeaderPanel = new StackPanel
                            {
                                Orientation = Orientation.Horizontal,
                                Name = "HeaderPanel",
                                ToolTip = "Drag in the drop area"
                            };

                            string um = bm.Um;
                            // The chart entries show no Um, so their label is the title alone.
                            if (bm.BoxName == "ChartSBTChart" || bm.BoxName == "ChartSBTProfile")
                                um = "";
                            TextBlock temText = SetTitle(um, bm.BoxTitle);
                            temText.VerticalAlignment = VerticalAlignment.Center;

                            HeaderPanel.Children.Add(temText);
                            // The drag icon label is hidden until the pointer is over the header
                            // panel, and hidden again when it leaves.
                            HeaderPanel.MouseEnter += (object sender, MouseEventArgs e) =>
                            {   
                                Label temp = HeaderPanel.ChildrenOfType<Label>().FirstOrDefault();

                                if (temp != null)
                                    temp.Visibility = Visibility.Visible;
                            };
                            HeaderPanel.MouseLeave += (object sender, MouseEventArgs e) =>
                            {
                                Label temp = HeaderPanel.ChildrenOfType<Label>().FirstOrDefault();
                            
                                if (temp != null)
                                    temp.Visibility = Visibility.Hidden;
                            };
                            // Both the icon and the label are created for each item, so each
                            // header panel owns its own hidden label.
                            ImageSource iconsourceDrag = FontAwesome.WPF.ImageAwesome.CreateImageSource(FontAwesome.WPF.FontAwesomeIcon.ArrowsAlt, Brushes.Gray, 100);
                            Label currLabel = new Label
                            {
                                Content = new Image { Name = "DragIcon", Source = iconsourceDrag, Width = 13, Height = 13,Margin = new Thickness(0, -3, 0, 0) },
                                Visibility = Visibility.Hidden,
                                VerticalAlignment = VerticalAlignment.Top,
                                    VerticalContentAlignment = VerticalAlignment.Top
                            };


                            HeaderPanel.Children.Add(currLabel);


                            TreeViewItem CurrentKey = new TreeViewItem
                            {
                                Header = HeaderPanel,
                                Padding = new Thickness(3),
                                Tag = bm.BoxName,
                                Margin = new Thickness(-18, 0, 0, 0)
                            };

                            CurrentKey.MouseEnter += TreeViewItem_MouseEnter;
                            CurrentKey.MouseLeave += TreeViewItem_MouseLeave;
                            // Each item wires the same four handlers: hover styling, plus press
                            // and move to start a palette drag.
                            CurrentKey.PreviewMouseDown += TreeViewItem_MouseDown;
                            CurrentKey.PreviewMouseMove += TreeViewItem_MouseMove;

                            mainTitleItem.Items.Add(CurrentKey);
                        }
                    }

                    TVJsonData.Items.Add(mainTitleItem);
                }
                // The tree is put into the panel before the Other group is appended; Items is
                // live, so the group still appears.
                StackPanelTreeView.Children.Add(TVJsonData);
                if (ConfigurationName != "VP")
                {
                    TreeViewItem mainTitleItemOther = new TreeViewItem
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
                    // Same item construction as above, filtered on "OTHER" instead of a
                    // configuration part.
                    foreach (Model.BoxModel bm in EditorBoxModel.GetBoxModels())
                    {
                        if (bm.BoxType.Contains("OTHER"))
                        {
                            StackPanel HeaderPanel = new StackPanel
                            {
                                Orientation = Orientation.Horizontal,
                                Name = "HeaderPanel",
                                ToolTip = "Drag in the drop area"
                            };
                            string um = bm.Um;
                            if (bm.BoxName == "ChartSBTChart" || bm.BoxName == "ChartSBTProfile")
                                um = "";
                            TextBlock temText = SetTitle(um, bm.BoxTitle);
                            temText.VerticalAlignment = VerticalAlignment.Center;
                            HeaderPanel.Children.Add(temText);

                            HeaderPanel.MouseEnter += (object sender, MouseEventArgs e) =>
                            {
                                Label temp = HeaderPanel.ChildrenOfType<Label>().FirstOrDefault();
                                if (temp != null)
                                    temp.Visibility = Visibility.Visible;
                            };
                            HeaderPanel.MouseLeave += (object sender, MouseEventArgs e) =>
                            {
                                Label temp = HeaderPanel.ChildrenOfType<Label>().FirstOrDefault();
                                if (temp != null)
                                    temp.Visibility = Visibility.Hidden;
                            };
                            ImageSource iconsourceDrag = FontAwesome.WPF.ImageAwesome.CreateImageSource(FontAwesome.WPF.FontAwesomeIcon.ArrowsAlt, Brushes.Gray, 100);
                            Label currLabel = new Label();
                            currLabel.Content = new Image { Name = "DragIcon", Source = iconsourceDrag, Width = 13, Height = 13, Margin = new Thickness(0, -3, 0, 0) };
                            currLabel.Visibility = Visibility.Hidden;
                            currLabel.VerticalAlignment = VerticalAlignment.Top;
                            currLabel.VerticalContentAlignment = VerticalAlignment.Top;
                            HeaderPanel.Children.Add(currLabel);


                            TreeViewItem CurrentKey = new TreeViewItem
                            {
                                Header = HeaderPanel,
                                Padding = new Thickness(3),
                                Tag = bm.BoxName,
                                Margin = new Thickness(-18, 0, 0, 0),
                            };
                            CurrentKey.MouseEnter += TreeViewItem_MouseEnter;
                            CurrentKey.MouseLeave += TreeViewItem_MouseLeave;
                            CurrentKey.PreviewMouseDown += TreeViewItem_MouseDown;
                            CurrentKey.PreviewMouseMove += TreeViewItem_MouseMove;

                            mainTitleItemOther.Items.Add(CurrentKey);
                        }
                    }

                    TVJsonData.Items.Add(mainTitleItemOther);
                }

            }
            catch (Exception ex)
            {
                Log.Wl("EditorPlotsTab.TreeViewCreate()", ex, ShowMessageBox: true);
            }
        }
        /// <summary>
        /// Same threshold rule as Plot_PreviewMouseMove, but the payload is the BoxName tag. That
        /// tag has no separator, so both drop handlers treat it as a new plot.
        /// </summary>
        void TreeViewItem_MouseMove(object sender, MouseEventArgs e)
        {
            if (IsDragging)
            {
                Point currentPosition = e.GetPosition(null);
                if (Math.Abs(currentPosition.X - StartPoint.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(currentPosition.Y - StartPoint.Y) > SystemParameters.MinimumVerticalDragDistance)
                {

 

                    var dragSource = sender as TreeViewItem;
                    // Start the drag-and-drop operation
                    DataObject dragData = new DataObject(DataFormats.StringFormat, (dragSource as TreeViewItem).Tag.ToString());
                    DragDrop.DoDragDrop(dragSource, dragData, DragDropEffects.Move);
                    IsDragging = false;
                }
            }
        }

        /// <summary>
        /// Arms the palette drag on a left press and records the press point. DropBorder.AllowDrop
        /// is set again here, although CreateDropBorder has already set it.
        /// </summary>
        void TreeViewItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Border dropBorder = (BorderBoxs.Child as Grid).ChildrenOfType<Border>().FirstOrDefault(x => x.Name == "DropBorder");
                if (dropBorder != null)
                {
                    dropBorder.AllowDrop = true;

                }
                IsDragging = true;
                StartPoint = e.GetPosition(null);
            }
        }

        void TreeViewItem_MouseLeave(object sender, MouseEventArgs e)
        {
            (sender as TreeViewItem).Background = Brushes.White;
            // Mouse.OverrideCursor applies to the whole application, so leaving an item resets it
            // to null; otherwise the hand cursor would stay everywhere.
            Mouse.OverrideCursor = null;
        }

        void TreeViewItem_MouseEnter(object sender, MouseEventArgs e)
        {
            (sender as TreeViewItem).Background = Brushes.LightGoldenrodYellow;
            Mouse.OverrideCursor = Cursors.Hand;
        }

        /// <summary>
        /// Writes the watermark switch into the highlighted box's entry. The highlighted box is
        /// found by reference equality with Giallino among the boxes named PlotBorder. The editor
        /// is marked dirty even when no box is highlighted.
        /// </summary>
        void ShowWaterMark_Click(object sender, RoutedEventArgs e)
        {
            RadToggleSwitchButton radSwitchButton = sender as RadToggleSwitchButton;
            var plots = (((BorderBoxs.Child as Grid).Children.OfType<Grid>().FirstOrDefault(x => x.Name == "PlotsGrid")).Children).OfType<Border>().Where(x => x.Name == "PlotBorder");
            List<Border> plotBorders = plots.ToList();
            if (plotBorders.Count > 0)
            {
                foreach (Border item in plotBorders)
                {
                    if (item.Background == Giallino)
                    {
                        string[] arr = (item.Tag as string).Split(new string[] { "|**|" }, StringSplitOptions.None);
                        string buttonText = arr[0];
                        int col = int.Parse(arr[1]);
                        var temp = DroppedTextList.FirstOrDefault(x => x.PlotText == buttonText && x.col == col);
                        if (temp != null)
                        {
                            temp.ShowWaterMark = radSwitchButton.IsChecked.Value;
                        }
                        
                    }
                }

            }
            SetDirty(true);
        }

        void SwitchButtonTabInReport_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Renders input into textBlock, turning &lt;sub&gt;...&lt;/sub&gt; parts into smaller
        /// subscript runs. tipo "param" keeps the text before the first '['; "um" keeps '[' plus
        /// the text up to a second '['; any other tipo uses the whole input. For
        /// "X&lt;sub&gt;1&lt;/sub&gt; [u]", param gives X, a subscript 1 and a space, and um gives
        /// "[u]". An empty result leaves the block cleared, and a null input throws from Split to
        /// the caller's catch.
        /// </summary>
        void SetText(string input, TextBlock textBlock, string tipo)
        {
            textBlock.Inlines.Clear();
            textBlock.Text = string.Empty;
            string[] parts;


            if (tipo == "param")
            {
                string[] b = input.Split('[');
                input = b[0];
            }
            else if (tipo == "um")
            {
                string[] z = input.Split('[');
                // Without any '[' there is no unit part, so the unit field is left blank.
                if (z.Length > 1)
                    input = "[" + z[1];
                else
                    input = "";
            }

            if (input == "")
                return;
            // Split the input string on the subscript tags
            parts = input.Split(new[] { "<sub>", "</sub>" }, StringSplitOptions.None);

            // Add each part to the TextBlock, using subscript formatting for the tagged parts
            for (int i = 0; i < parts.Length; i++)
            {
                // Split alternates between text outside and inside the tags, so even indices are
                // plain and odd ones are subscript: "a<sub>b</sub>c" splits into a, b and c.
                if (i % 2 == 0)
                {
                    textBlock.Inlines.Add(parts[i]);
                }
                else
                {
                    Run run = new Run { Text = parts[i], BaselineAlignment = BaselineAlignment.Subscript, FontSize = textBlock.FontSize - 4 };
                    textBlock.Inlines.Add(run);
                }
            }
        }

        /// <summary>
        /// Builds a palette label: the Um with bracketed parts removed, bold with subscripts, then
        /// a space, then the title with subscripts. With an empty um, as for the chart entries,
        /// only an empty bold run comes before the space and the title.
        /// </summary>
        TextBlock SetTitle(string um, string title)
        {
            TextBlock TextBlock = new TextBlock();
            try
            {
                string[] parts;

                string test = Regex.Replace(um, @"\[[^\]]*\]", "");
                parts = test.Split(new[] { "<sub>", "</sub>" }, StringSplitOptions.None);

                for (int i = 0; i < parts.Length; i++)
                {
                    Run run = new Run { Text = parts[i], FontWeight = FontWeights.Bold };

                    if (i % 2 != 0)
                    {
                        run.BaselineAlignment = BaselineAlignment.Subscript;
                        run.FontSize = TextBlock.FontSize - 4;
                    }

                    TextBlock.Inlines.Add(run);
                }

                TextBlock.Inlines.Add(" ");

                parts = title.Split(new[] { "<sub>", "</sub>" }, StringSplitOptions.None);
                for (int i = 0; i < parts.Length; i++)
                {
                    if (i % 2 == 0)
                    {
                        TextBlock.Inlines.Add(parts[i]);
                    }
                    else
                    {
                        Run run = new Run { Text = parts[i], BaselineAlignment = BaselineAlignment.Subscript, FontSize = TextBlock.FontSize - 4 };
                        TextBlock.Inlines.Add(run);
                    }
                }
                return TextBlock;
            }
            catch (Exception ex)
            {
                Log.Wl("EditorPlotsTab.SetTitle", ex, ShowMessageBox: true);
                return TextBlock;
            }
        }

        /// <summary>
        /// Writes the edited layout into the stored JSON. The tab being edited is removed and a
        /// rebuilt one is inserted at the same index, so its position among the test's tabs is kept
        /// even when its title changes.
        /// </summary>
        void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                List<DroppedText> temp = DroppedTextList;
                // Saving needs at least one plot and a non-empty title; if either is missing, a
                // message is shown and nothing is written.
                if (temp.Count == 0)
                {
                    MessageBoxCustom msgbox = new MessageBoxCustom(Window.GetWindow(this), "No plot selected", MessageBoxButton.OK, MessageBoxImage.Exclamation, 200);
                    msgbox.ShowDialog();
                    return;
                }
                var plots = (((BorderBoxs.Child as Grid).Children.OfType<Grid>().FirstOrDefault(x => x.Name == "PlotsGrid")).Children).OfType<Border>().Where(x => x.Name == "PlotBorder");
                List<Border> plotBorders = plots.ToList();

                string tabTitle = TbTaTitle.Text;
                if (tabTitle == "")
                {
                    MessageBoxCustom msgbox1 = new MessageBoxCustom(Window.GetWindow(this), "Tab title is empty", MessageBoxButton.OK, MessageBoxImage.Exclamation, 200);
                    msgbox1.ShowDialog();
                    return;
                }

                Model.Test test = TestCurrent;

                // Overlay edits are read and written under a test whose FolderName is "Overlay"
                // rather than under the current test.
                if (IsOverlay)
                    test = new Model.Test() { FolderName = "Overlay" };

                CustomPlot graphsJson = Model.CustomTabDefault.GetCustomPlot(Configuration, test);
                List<Model.BoxModel> boxModels = EditorBoxModel.GetBoxModels();
                // The test entry has to match both the folder and the configuration name.
                JsonTest foundTest = graphsJson.Tests.FirstOrDefault(x => x.TestName == test.FolderName && x.ConfigurationName == Configuration.ConfigurationName);
                List<JsonTest> testsDaControllare = new List<JsonTest>();
                testsDaControllare.Add(foundTest);

                foreach (JsonTest item in testsDaControllare)
                {
                    if (item.ConfigurationName == foundTest.ConfigurationName)
                    {
                        if (item != null)
                        {
                            int index = 0;
                            List<JsonPlot> jsonPlotsCache = null;
                            JsonTab tabJson = item.Tabs.FirstOrDefault(x => x.TabTitles == TabTitle);
                            
                            // A stored tab under TabTitle is replaced in place, and a TabTitle of
                            // "New Tab" with no stored tab appends at the end. If a tab titled
                            // "New Tab" does exist, neither inner branch runs: index stays 0 and
                            // the new tab is inserted first without removing the old one. When
                            // neither outer condition holds, nothing changes, but the JSON is
                            // still saved and success reported.
                            if (tabJson != null || TabTitle == "New Tab")
                            {
                                if (tabJson != null && TabTitle != "New Tab")
                                {
                                    index = item.Tabs.IndexOf(tabJson);
                                    jsonPlotsCache = tabJson.Plots;
                                }

                                else if (tabJson == null && TabTitle == "New Tab")
                                {
                                    index = item.Tabs.Count;
                                    jsonPlotsCache = null;
                                }

                                if (jsonPlotsCache != null)
                                {
                                    item.Tabs.Remove(tabJson);
                                }


                                JsonTab jsonTab = new JsonTab();
                                jsonTab.TabTitles = tabTitle;
                                // Index 0 of the depth-axis combo means ShowZabs false; any other
                                // index means true, mirroring BoxCreate.
                                jsonTab.ShowZabs = ComboBoxDepthAxis.SelectedIndex == 0 ? false : true;
                                jsonTab.Plots = new List<JsonPlot>();
                                // Plots follow DroppedTextList order, and entries with no box
                                // model are skipped.
                                foreach (DroppedText dt in temp)
                                {
                                    Model.BoxModel model = boxModels.FirstOrDefault(x => x.BoxName == dt.PlotText);
                                    if (model != null)
                                    {
                                        JsonPlot jp = null;
                                        if (jsonPlotsCache != null)
                                        {
                                            jp = jsonPlotsCache.FirstOrDefault(x => x.PlotParam == model.BoxParam);
                                        }

                                        JsonPlot jsonPlot = new JsonPlot();
                                        jsonPlot.PlotParam = model.BoxParam;
                                        jsonPlot.isWater = dt.ShowWaterMark;
                                        jsonPlot.inReport = true;
                                        jsonPlot.ColorPoints = dt.ColorPoints;
                                        // Only PlotColor is carried over, taken from the first old
                                        // plot with the same PlotParam. Zoom, visible ranges and
                                        // axes are reset to new objects on every save.
                                        if (jp != null && jp.PlotColor != null)
                                            jsonPlot.PlotColor = jp.PlotColor;
                                        jsonPlot.Zoom = new PlotZoom();

                                        jsonPlot.VerticalVisibleRange = new VisibleRange();
                                        jsonPlot.HorizontalVisibleRange = new VisibleRange();
                                        jsonPlot.YAxis = new YAxis();
                                        jsonPlot.XAxis = new XAxis(model.BoxParam);
                                        jsonPlot.LineThickness = dt.LineThickness;
                                        jsonPlot.PlotType = dt.PlotType;
                                        // PlotType 1 is stored with DotSize 1; every other type
                                        // keeps the entry's DotSize.
                                        jsonPlot.DotSize = dt.PlotType == 1 ? 1 : dt.DotSize;
                                        jsonTab.Plots.Add(jsonPlot);
                                    }
                                }
                                item.Tabs.Insert(index, jsonTab);
                            }
                        }
                    }
                }
                // Save is written before TabTitle and the dirty flags change, so an exception
                // while writing leaves the editor dirty and TabTitle untouched.
                Model.CustomTabDefault.SaveGraphsJson(graphsJson);
                // TabTitle follows the saved title, so a second save finds the renamed tab.
                TabTitle = tabTitle;
                SetDirty(false);
                IsOnlyMemoryModified = false;
                IsModified = true;
                // Open plot views are told to refresh through the MvvmLight messenger, according
                // to MainViewModel.LastPage. In the Single case the stored Overlay test is removed
                // first.
                if (MainViewModel.LastPage == "Single")
                {
                    Model.CustomTabDefault.RemoveTest("Overlay");
                    GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new RefreshPlots() { PlotType = "Single" });
                }
                else if (MainViewModel.LastPage == "Overlay")
                    GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new RefreshPlots() { PlotType = "Overlay" });
                string source = "Plots for \"" + TabTitle + "\" measurements have been successfully updated";
                MessageBoxCustom msgboxSaved = new MessageBoxCustom(Window.GetWindow(this), source, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                msgboxSaved.ShowDialog();
            }
            catch (Exception ex)
            {
                Log.Wl("EditorPlotsTab.BtnSave_Click", ex, ShowMessageBox: true);
            }

        }

        /// <summary>
        /// Replaces this tab's plots with those of the configuration's default tab with the same
        /// title, for every stored test of this configuration, then saves and reloads the editor
        /// through Init. Only an explicit No stops it; a dialog closed without a result carries on.
        /// </summary>
        void BtnRestore_Click(object sender, RoutedEventArgs e)
        {
            string source = "Do you want to restore the default plots?" + "\n" + "If you click Yes, the plots of " + TabTitle + " will be restored to the template selected in the graphics options.";
            MessageBoxCustom msgbox = new MessageBoxCustom(Window.GetWindow(this), source, MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
            bool? result = msgbox.ShowDialog();
            if (result == false)
                return;
            CustomPlot graphsJson = Model.CustomTabDefault.GetCustomPlot(Configuration, TestCurrent);
            JsonTab tab = graphsJson.Tests.FirstOrDefault(x => x.TestName == TestCurrent.FolderName).Tabs.FirstOrDefault(x => x.TabTitles == TabTitle);
            Model.Tab tabTemp = Configuration.Tabs.FirstOrDefault(x => x.TabTitle == TabTitle);
            // With no default tab under this title, nothing is written.
            if (tabTemp == null)
            {
                MessageBoxCustom msgboxNoDefault = new MessageBoxCustom(Window.GetWindow(this), "No default plots are available for this tab.", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                msgboxNoDefault.ShowDialog();
                return;
            }
            foreach (JsonTest item in graphsJson.Tests)
            {
                // Every stored test of this configuration is restored, not only TestCurrent.
                if (item.ConfigurationName == Configuration.ConfigurationName)
                {
                    JsonTab tabJson = item.Tabs.FirstOrDefault(x => x.TabTitles == TabTitle);

                    if (tabJson != null)
                    {
                        // Restored plots take only the watermark, color and parameter from the
                        // default. inReport is true, zoom, ranges and axes are new, and no
                        // PlotColor, DotSize, LineThickness or PlotType is set.
                        tabJson.Plots = new List<JsonPlot>();
                        foreach (Model.Plot item2 in tabTemp.Plots)
                        {
                            JsonPlot jsonPlot = new JsonPlot()
                            {
                                isWater = item2.IsWater,
                                ColorPoints = item2.ColorPoints,
                                inReport = true,
                                PlotParam = item2.PlotParam,
                                Zoom = new PlotZoom(),
                                HorizontalVisibleRange = new VisibleRange(),
                                VerticalVisibleRange = new VisibleRange(),
                                YAxis = new YAxis(),
                                XAxis = new XAxis(item2.PlotParam)
                            };
                            tabJson.Plots.Add(jsonPlot);
                        }
                    }
                }
            }

            Model.CustomTabDefault.SaveGraphsJson(graphsJson);

            // Init rebuilds the area from the JSON just saved, which also clears the dirty state.
            Init();

            if (MainViewModel.LastPage == "Single")
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new RefreshPlots() { PlotType = "Single" });
            else if (MainViewModel.LastPage == "Overlay")
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new RefreshPlots() { PlotType = "Overlay" });

            source = "Plots for \"" + TabTitle + "\" measurements have been successfully restored";
            MessageBoxCustom msgbox2 = new MessageBoxCustom(Window.GetWindow(this), source, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            msgbox2.ShowDialog();

        }



        /// <summary>
        /// Discards unsaved edits by rebuilding everything from the stored JSON.
        /// </summary>
        void BtnReset_Click(object sender, RoutedEventArgs e)
        {
            Init();
        }

        /// <summary>
        /// Any change of the depth axis after the window has loaded counts as an unsaved edit.
        /// </summary>
        void ComboBoxDepthAxis_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetDirty(true);
        }

        void TbTaTitle_TextChanged(object sender, TextChangedEventArgs e)
        {
            SetDirty(true);
        }

        /// <summary>
        /// Works like ShowWaterMark_Click but for the ColorPoints option; here boxes are filtered
        /// by not being the DropBorder rather than by the PlotBorder name.
        /// </summary>
        void ColorPlot_Click(object sender, RoutedEventArgs e)
        {
            RadToggleSwitchButton radSwitchButton = sender as RadToggleSwitchButton;
            var plots = (((BorderBoxs.Child as Grid).Children.OfType<Grid>().FirstOrDefault(x => x.Name == "PlotsGrid")).Children).OfType<Border>().Where(x => x.Name != "DropBorder");
            List<Border> plotBorders = plots.ToList();
            if (plotBorders.Count > 0)
            {
                foreach (Border item in plotBorders)
                {
                    if (item.Background == Giallino)
                    {
                        string[] arr = (item.Tag as string).Split(new string[] { "|**|" }, StringSplitOptions.None);
                        string buttonText = arr[0];
                        int col = int.Parse(arr[1]);
                        var temp = DroppedTextList.FirstOrDefault(x => x.PlotText == buttonText && x.col == col);
                        if (temp != null)
                        {
                            temp.ColorPoints = radSwitchButton.IsChecked.Value;
                        }
                        
                    }
                }
            }
            SetDirty(true);
        } 

        /// <summary>
        /// Last box clicked, set by PlotBox_ChangeBackground and read by OnBtnMoreClick. Its tag
        /// holds the col it had when it was created, so after a rebuild it can name an entry that
        /// has since moved.
        /// </summary>
        Border PlotSelected;

        /// <summary>
        /// Opens the series editor for the entry behind PlotSelected. A PlotType of 0 is first
        /// given a default: 2 for the P2U and Ud parameters and 1 otherwise. On OK the entry is
        /// replaced by the dialog's Plot at the same index and the editor is marked dirty. If no
        /// entry matches, nothing opens.
        /// </summary>
        void OnBtnMoreClick(object sender, RoutedEventArgs e)
        {
            try
            {


                string[] arr = (PlotSelected.Tag as string).Split(new string[] { "|**|" }, StringSplitOptions.None);
                string buttonText = arr[0];
                int col = int.Parse(arr[1]);
                var temp = DroppedTextList.FirstOrDefault(x => x.PlotText == buttonText && x.col == col);
                int index = DroppedTextList.IndexOf(temp);
                if (temp != null)
                {

                    // A local EditorBoxModel built from Configuration.ConfigurationName shadows
                    // the field inside this method.
                    Model.EditorBoxModel EditorBoxModel = new Model.EditorBoxModel(Configuration.ConfigurationName);
                    Model.BoxModel boxModel = EditorBoxModel.GetBoxModels().FirstOrDefault(x => x.BoxName == buttonText);
                    if(boxModel.BoxParam == "P2U" || boxModel.BoxParam == "Ud")
                    {
                        if(temp.PlotType == 0)
                        {
                         temp.PlotType = 2;
                        }
                    }
                    else if(temp.PlotType == 0)
                    {
                        temp.PlotType = 1;
                    }
                    WindowEditSerie WindowEditSerie = new WindowEditSerie(Window.GetWindow(this), temp, boxModel.BoxTitle);
                    bool? result = WindowEditSerie.ShowDialog();

                    if (result.HasValue && result.Value)
                    {
                        // The list slot is replaced, so the dialog's Plot, not temp, is what Save
                        // reads later.
                        DroppedTextList[index] = WindowEditSerie.Plot;
                  
                        SetDirty(true);
                    }

                }

            }
            catch (Exception ex)
            {
                Log.Wl("EditorPlotsTab.OnBtnMoreClick", ex, ShowMessageBox: true);
            }
        }
    }
}
