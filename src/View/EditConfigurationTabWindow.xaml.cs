/*
 * Hosts a dialog that shows one tab per stored graph configuration and loads an editor into a tab
 * only when that tab is selected. The tabs are built once in the constructor. The selection
 * handler then fills each chosen tab with a fresh EditConfiguration, built from the tab's Tag and
 * the current GraphsDefault string, which messenger broadcasts can replace while the window is
 * open. The last accepted tab and editor are kept, so leaving that tab or closing the window asks
 * for confirmation when the editor reports unsaved changes.
 */
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using Sdmt.Classes;
using Sdmt.Model;
using Telerik.Windows.Controls;
using System;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Media.Effects;
using Configuration = Sdmt.Model.Configuration;

namespace Sdmt.View
{
    /// <summary>
    /// Interaction logic for EditConfigurationTabWindow.xaml
    /// </summary>
    public partial class EditConfigurationTabWindow : Window
    {
        /// <summary>
        /// Default graph settings string handed to every new editor, replaced whenever a
        /// ChangeConfigurationPlot message arrives.
        /// </summary>
        string GraphsDefault = string.Empty;
        /// <summary>
        /// Tab and editor from the last accepted selection, used to restore the selection and to
        /// check IsDirty before leaving it. Both stay null until a tab is first handled, so no
        /// prompt appears before then.
        /// </summary>
        RadTabItem prevSelectedTab;
        EditConfiguration prevEditConfiguration;

        public EditConfigurationTabWindow(string graphsDefault)
        {
            try
            {
                InitializeComponent();
                GraphsDefault = graphsDefault;
                // Registers this window as recipient so later broadcasts update GraphsDefault, and
                // editors created afterwards use the newest settings.
                Messenger.Default.Register<ChangeConfigurationPlot>(this, (action) => ChangeConfigurationPlot(action));
                Owner = Application.Current.MainWindow;
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
                ResizeMode = ResizeMode.CanResizeWithGrip;
                Title = "Graphs Configurations Editor";
                Width = 1224;
                MinWidth = 1028;
                MinHeight = 768;
                Height = 768;
                // Tabs are built before Closing is hooked. Any exception in this block is logged
                // rather than rethrown, so the constructor returns normally with the window only
                // partly set up.
                InitTabControl();
                Closing += EditConfigurationTabWindow_Closing;
            }
            catch(Exception ex)
            {
                Log.Wl("EditConfigurationTabWindow()",ex,false,true);
            }
        }

        private void ChangeConfigurationPlot(ChangeConfigurationPlot action)
        {
            GraphsDefault = action.Conf;
        }

        private void InitTabControl()
        {
            CustomTabDefault tabModel = new CustomTabDefault(false);
            if (tabModel != null)
            {
                List<Configuration> configurations = tabModel.CustomTabModel.Configurations;
                foreach (Configuration configuration in configurations)
                {
                    // Each configuration gets one tab. Names not matched by the switch leave
                    // Header and Tag unset.
                    RadTabItem tab = new RadTabItem();
                    switch (configuration.ConfigurationName)
                    {
                        case "DMT":
                            tab.Header = "DMT";
                            tab.Tag = "DMT";
                            break;
                        case "DMT-VS":
                            tab.Header = "DMT, S-wave";
                            tab.Tag = "DMT-VS";
                            break;
                        case "DMT-VP":
                            tab.Header = "DMT, P-wave";
                            tab.Tag = "DMT-VP";
                            break;
                        case "DMT-VS-VP":
                            tab.Header = "DMT, S-wave, P-wave";
                            tab.Tag = "DMT-VS-VP";
                            break;
                        case "VS":
                            tab.Header = "S-wave";
                            tab.Tag = "VS";
                            break;
                        case "VP":
                            tab.Header = "P-wave";
                            tab.Tag = "VP";
                            break;
                        case "VS-VP":
                            tab.Header = "S-wave, P-wave";
                            tab.Tag = "VS-VP";
                            break;
                    }
                    // The name stands as placeholder content until the tab is selected and an
                    // editor replaces it.
                    tab.Content = configuration.ConfigurationName;
                    ConfigurationsTabControl.Items.Add(tab);
                }
                // Subscribed only after all tabs are added, so any selection made while filling
                // the control does not reach this handler.
                ConfigurationsTabControl.SelectionChanged += ConfigurationsTabControl_SelectionChanged;
            }
        }

        private void EditConfigurationTabWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                if (prevEditConfiguration != null && prevEditConfiguration.IsDirty)
                {
                    string msg = "Changes were not saved. Are you sure?";
                    MessageBoxCustom mb = new MessageBoxCustom(Window.GetWindow(this), msg, MessageBoxButton.YesNo, MessageBoxImage.Warning);
                    var result = mb.ShowDialog();
                    // ShowDialog returns a nullable bool. Only an explicit false cancels the
                    // close, so a true or null result lets the window close.
                    if(result == false)
                    {
                        e.Cancel = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Wl("EditConfigurationTabWindow.EditConfigurationTabWindow_Closing", ex, false, true);
            }
        }

        private void ConfigurationsTabControl_SelectionChanged(object sender, RadSelectionChangedEventArgs e)
        {
            try
            {
                // When the shared flag is false, this one event is ignored and the flag is set
                // back to true, so only the next change is handled.
                if (TabControlState.IsParentHandlingEvent == false)
                {
                    TabControlState.IsParentHandlingEvent = true;
                    return;
                }
                else
                {
                    if (prevEditConfiguration != null && prevEditConfiguration.IsDirty)
                    {
                        string msg = "Changes were not saved. Are you sure?";
                        // Detached so the programmatic SelectedItem changes below do not re-enter
                        // this handler.
                        ConfigurationsTabControl.SelectionChanged -= ConfigurationsTabControl_SelectionChanged;
                        // The newly chosen tab is remembered, then the previous tab is reselected
                        // so the old editor stays shown while the prompt is open.
                        var selectedItem = (RadTabItem)ConfigurationsTabControl.SelectedValue;
                        ConfigurationsTabControl.SelectedItem = prevSelectedTab;
                        MessageBoxCustom mb = new MessageBoxCustom(Window.GetWindow(this), msg, MessageBoxButton.YesNo, MessageBoxImage.Warning);
                        var result = mb.ShowDialog();
                        if(result == false)
                        {
                            // On No, the selection stays on the previous tab and its unsaved
                            // editor is kept. The handler is reattached before returning.
                            ConfigurationsTabControl.SelectedItem = prevSelectedTab;
                            ConfigurationsTabControl.SelectionChanged += ConfigurationsTabControl_SelectionChanged;
                            return;
                        }
                        else
                        {
                            ConfigurationsTabControl.SelectedItem = selectedItem;
                            // On Yes, a fresh editor replaces the dirty one, so the earlier
                            // unsaved edits are dropped.
                            EditConfiguration ec = new EditConfiguration(selectedItem.Tag.ToString(), GraphsDefault);
                            selectedItem.Content = null;
                            selectedItem.Content = ec;
                            // Tracking the new editor and tab makes them the ones checked on the
                            // next switch or close.
                            prevEditConfiguration = ec;
                            prevSelectedTab = selectedItem;
                            ConfigurationsTabControl.SelectionChanged += ConfigurationsTabControl_SelectionChanged;
                        }
                    }
                    else
                    {
                        // There are no unsaved changes, so the tab the control now reports is
                        // loaded straight away.
                        var selectedItem = (RadTabItem)((RadTabControl)sender).SelectedValue;
                        EditConfiguration editConfiguration = new EditConfiguration(selectedItem.Tag.ToString(), GraphsDefault);
                        selectedItem.Content = null;
                        selectedItem.Content = editConfiguration;
                        prevEditConfiguration = editConfiguration;
                        prevSelectedTab = selectedItem;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Wl("EditConfigurationWindow.ConfigurationsTabControl_SelectionChanged", ex, false, true);
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // Marks the dialog as accepted when this handler runs. WPF throws
                // InvalidOperationException if the window was not shown with ShowDialog, and that
                // exception is logged here.
                DialogResult = true;
            }
            catch (Exception ex)
            {
                Log.Wl("EditConfigurationTabWindow.Window_Closing", ex, false, true);
            }
        }
    }
}
