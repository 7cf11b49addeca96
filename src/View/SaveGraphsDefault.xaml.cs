/*
 * A small fixed-size dialog that asks for a name under which to save the current graph layout as a
 * default. The name is accepted only if it is not blank and not already among the names that
 * JsonDefaultGraphs.GetGraphs returns. On success, ConfigurationName holds the name and
 * DialogResult is true.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Sdmt.Classes;

namespace Sdmt.View
{
    /// <summary>
    /// Logica di interazione per SaveGraphsDefault.xaml
    /// </summary>
    public partial class SaveGraphsDefault : Window
    {
        public string ConfigurationName { get; set; }
        public SaveGraphsDefault(Window owner)
        {
            InitializeComponent();
            Owner = owner;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ResizeMode = ResizeMode.NoResize;
            Title = "Save Graphs Default";
            Width = 400;
            Height = 200;

            // The error label starts out hidden and is shown again on each rejected save.
            LabelError.Visibility = Visibility.Hidden;
        }

        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrWhiteSpace(DefaultGraphsName.Text))
            {
                LabelError.Visibility = Visibility.Visible;
                return;
            }

            // The existing names are read again on every click.
            JsonDefaultGraphs jsonDefaultGraphs = new JsonDefaultGraphs();
            List<string> listGraphs = jsonDefaultGraphs.GetGraphs();

            // Equals here is case-sensitive and does not trim, so "Graph1" and "graph1" count as
            // different names.
            if (listGraphs.Exists(x => x.Equals(DefaultGraphsName.Text)))
            {
                LabelError.Visibility = Visibility.Visible;
                return;
            }

            ConfigurationName = DefaultGraphsName.Text;
            DialogResult = true;
            Close();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
