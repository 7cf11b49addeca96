// Stand-in for the Telerik UI for WPF controls (Telerik.Windows.Controls): plain WPF controls
// with the members the program calls, so that the program builds and its logic runs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
        public event RoutedEventHandler Click;
    }

    public delegate void RadRoutedEventHandler(object sender, RadRoutedEventArgs e);

    public delegate void RadSelectionChangedEventHandler(object sender, RadSelectionChangedEventArgs e);

    public class RadTabControl : TabControl
    {
        public new event RadSelectionChangedEventHandler SelectionChanged;

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            SelectionChanged?.Invoke(this, new RadSelectionChangedEventArgs(e.RoutedEvent, e.RemovedItems, e.AddedItems));
        }
    }

    public class RadTabItem : TabItem { }

    public class RadMenuItem : MenuItem
    {
        public bool IsSeparator { get; set; }

        public new event RadRoutedEventHandler Click;

        protected override void OnClick()
        {
            base.OnClick();
            Click?.Invoke(this, new RadRoutedEventArgs(ClickEvent, this));
        }
    }

    public class RadContextMenu : ContextMenu
    {
        public static readonly DependencyProperty ContextMenuProperty =
            DependencyProperty.RegisterAttached("ContextMenu", typeof(RadContextMenu), typeof(RadContextMenu));

        public static RadContextMenu GetContextMenu(DependencyObject element) => (RadContextMenu)element.GetValue(ContextMenuProperty);
        public static void SetContextMenu(DependencyObject element, RadContextMenu value) => element.SetValue(ContextMenuProperty, value);

        public event EventHandler<RadRoutedEventArgs> ItemClick;
        public event EventHandler<RadRoutedEventArgs> Opening;

        /// <summary>The element of type T the menu was opened on: its target or what holds it.</summary>
        public T GetClickedElement<T>() where T : FrameworkElement
        {
            for (DependencyObject element = PlacementTarget; element != null; element = System.Windows.Media.VisualTreeHelper.GetParent(element))
            {
                if (element is T match) return match;
            }
            return null;
        }
    }

    public class RadMaskedNumericInput : Control
    {
        public string Mask { get; set; }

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
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(double), typeof(NumericIndicator));

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
    }
}

namespace Telerik.Windows.Controls
{
    public static class ChildrenOfTypeExtensions
    {
        /// <summary>Every visual descendant of type T, depth first.</summary>
        public static IEnumerable<T> ChildrenOfType<T>(this DependencyObject element) where T : DependencyObject
        {
            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(element); i++)
            {
                var child = System.Windows.Media.VisualTreeHelper.GetChild(element, i);
                if (child is T match) yield return match;
                foreach (var descendant in child.ChildrenOfType<T>()) yield return descendant;
            }
        }

        public static T FindChildByType<T>(this DependencyObject element) where T : DependencyObject =>
            element.ChildrenOfType<T>().FirstOrDefault();
    }

    public abstract class RadFileDialog
    {
        public ContentControl Owner { get; set; }
        public string InitialDirectory { get; set; }
        public string FileName { get; set; }
        public string Filter { get; set; }
        public bool? DialogResult { get; private set; }

        protected abstract Microsoft.Win32.FileDialog Create();

        public bool? ShowDialog()
        {
            var dialog = Create();
            dialog.InitialDirectory = InitialDirectory ?? "";
            dialog.FileName = FileName ?? "";
            dialog.Filter = string.Join("|", (Filter ?? "").Split('|').Where(p => p.Length > 0));
            DialogResult = dialog.ShowDialog(Owner == null ? null : Window.GetWindow(Owner));
            FileName = dialog.FileName;
            return DialogResult;
        }
    }

    public class RadOpenFileDialog : RadFileDialog
    {
        protected override Microsoft.Win32.FileDialog Create() => new Microsoft.Win32.OpenFileDialog();
    }

    public class RadSaveFileDialog : RadFileDialog
    {
        protected override Microsoft.Win32.FileDialog Create() => new Microsoft.Win32.SaveFileDialog();

        public Stream OpenFile() => File.Create(FileName);
    }
}

namespace Telerik.Windows.Controls.Map
{
    public static class IListExtensions
    {
        public static void RemoveAll(this IList list) => list.Clear();
    }
}

namespace Telerik.Windows.Media.Imaging
{
    public static class ExportExtensions
    {
        /// <summary>Renders the element at the given resolution and writes it with the encoder.</summary>
        public static void ExportToImage(this FrameworkElement element, Stream stream, double dpiX, double dpiY, System.Windows.Media.Imaging.BitmapEncoder encoder)
        {
            var bitmap = new System.Windows.Media.Imaging.RenderTargetBitmap(
                (int)Math.Ceiling(element.ActualWidth * dpiX / 96), (int)Math.Ceiling(element.ActualHeight * dpiY / 96),
                dpiX, dpiY, System.Windows.Media.PixelFormats.Pbgra32);
            bitmap.Render(element);
            encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(bitmap));
            encoder.Save(stream);
        }
    }
}

namespace Telerik.Windows.Data
{
    public class ColumnSortDescriptor
    {
        public Telerik.Windows.Controls.GridViewColumn Column { get; set; }
        public System.ComponentModel.ListSortDirection SortDirection { get; set; }
    }
}

namespace Telerik.Windows.Controls.ColorEditor
{
    public class ColorChangeEventArgs : EventArgs
    {
        public ColorChangeEventArgs(System.Windows.Media.Color color) { Color = color; }
        public System.Windows.Media.Color Color { get; }
    }
}

namespace Telerik.Windows.Controls
{
    public class RadColorEditor : Control
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(nameof(SelectedColor), typeof(System.Windows.Media.Color), typeof(RadColorEditor),
            new FrameworkPropertyMetadata(System.Windows.Media.Colors.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((RadColorEditor)d).SelectedColorChanged?.Invoke(d, new ColorEditor.ColorChangeEventArgs((System.Windows.Media.Color)e.NewValue))));

        public System.Windows.Media.Color SelectedColor
        {
            get { return (System.Windows.Media.Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        public event EventHandler<ColorEditor.ColorChangeEventArgs> SelectedColorChanged;
    }

    public static class RadGlyph
    {
        /// <summary>The outline of the glyph in the given font family.</summary>
        public static System.Windows.Media.Geometry GetGeometry(string glyph, string fontFamily)
        {
            var text = new System.Windows.Media.FormattedText(glyph, System.Globalization.CultureInfo.InvariantCulture,
                FlowDirection.LeftToRight, new System.Windows.Media.Typeface(fontFamily), 16, System.Windows.Media.Brushes.Black, 1.0);
            return text.BuildGeometry(new Point(0, 0));
        }
    }
}
