// Stand-in for the Telerik UI for WPF controls (Telerik.Windows.Controls): plain WPF controls
// with the members the program calls, so that the program builds and its logic runs.
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls.ChartView")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Charting")]

namespace Telerik.Windows
{
    public class RadRoutedEventArgs : RoutedEventArgs
    {
        public RadRoutedEventArgs() { }
        public RadRoutedEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source) { }
    }
}

namespace Telerik.Windows.Controls
{
    public class Theme { }
    public class Office2016Theme : Theme { }

    public static class StyleManager
    {
        public static Theme ApplicationTheme { get; set; }
    }

    public class RadNavigationView : ListBox
    {
        public object Content { get; set; }
    }

    public class RadNavigationViewItem : ListBoxItem
    {
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register(nameof(Command), typeof(ICommand), typeof(RadNavigationViewItem));
        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register(nameof(CommandParameter), typeof(object), typeof(RadNavigationViewItem));

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }
    }

    public class RadRadioButton : RadioButton { }

    public class RadButton : Button { }

    public class RadToggleSwitchButton : ToggleButton { }

    public class RadSplitButton : ContentControl
    {
        public object DropDownContent { get; set; }
        public bool IsOpen { get; set; }
    }

    public class RadTabControl : TabControl { }

    public class RadTabItem : TabItem { }

    public class RadMenuItem : MenuItem
    {
        public bool IsSeparator { get; set; }
    }

    public class RadContextMenu : ContextMenu
    {
        public static readonly DependencyProperty ContextMenuProperty =
            DependencyProperty.RegisterAttached("ContextMenu", typeof(RadContextMenu), typeof(RadContextMenu));

        public static RadContextMenu GetContextMenu(DependencyObject element) => (RadContextMenu)element.GetValue(ContextMenuProperty);
        public static void SetContextMenu(DependencyObject element, RadContextMenu value) => element.SetValue(ContextMenuProperty, value);

        public event EventHandler<RadRoutedEventArgs> ItemClick;
        public event EventHandler<RadRoutedEventArgs> Opening;
    }

    public class RadMaskedNumericInput : Control
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(nameof(Value), typeof(double?), typeof(RadMaskedNumericInput),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public double? Value
        {
            get { return (double?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public event EventHandler<RadRoutedEventArgs> ValueChanged;
    }

    public class RadRadialGauge : ItemsControl { }

    public class RadialScale : Control
    {
        public IList Indicators { get; } = new ArrayList();
    }

    public class NumericIndicator : Control
    {
        public double Value { get; set; }
    }
}
