using System;
using System.Windows;
using System.Windows.Controls;
using Sdmt.Model;

namespace Sdmt.View
{
    /// <summary>
    /// The head of a tab in the plot configuration editor: the tab's title and whether its plots
    /// run in depth or in elevation. Changes are written to the tab and reported through the
    /// events; PlotOptionChanged passes the tab itself as sender.
    /// </summary>
    public class PlotsTabOptions : UserControl
    {
        private readonly Tab tab;
        private readonly TextBox title = new TextBox { MinWidth = 200, Margin = new Thickness(5) };
        private readonly ComboBox depth = new ComboBox { Margin = new Thickness(5), ItemsSource = new[] { "depth", "zabs" } };

        public event EventHandler ComboBoxSelectionChangedEvent;
        public event EventHandler TabTitleChangedEvent;
        public event EventHandler PlotOptionChanged;

        public PlotsTabOptions(Tab tab, int index)
        {
            this.tab = tab;
            Tag = index;
            title.Text = tab.TabTitle;
            depth.SelectedItem = tab.ShowZabs ? "zabs" : "depth";
            title.TextChanged += (s, e) =>
            {
                tab.TabTitle = title.Text;
                TabTitleChangedEvent?.Invoke(this, EventArgs.Empty);
                PlotOptionChanged?.Invoke(tab, EventArgs.Empty);
            };
            depth.SelectionChanged += (s, e) =>
            {
                tab.ShowZabs = TabDepth != "depth";
                ComboBoxSelectionChangedEvent?.Invoke(this, EventArgs.Empty);
                PlotOptionChanged?.Invoke(tab, EventArgs.Empty);
            };
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(title);
            panel.Children.Add(depth);
            Content = panel;
        }

        public string TabTitle => title.Text;

        public string TabDepth => (string)depth.SelectedItem;
    }
}
