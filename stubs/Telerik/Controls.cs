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

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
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
        /// <summary>
        /// Setting this only stores the theme in this stub and nothing shown here reads it, so no
        /// control's look changes; in Telerik, the application theme set here is what Telerik
        /// controls use for their styling.
        /// </summary>
        public static Theme ApplicationTheme { get; set; }
    }

    /// <summary>The navigation items in a list, and beside them the content, a logical child so it inherits the DataContext.</summary>
    public class RadNavigationView : ListBox
    {
        static RadNavigationView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadNavigationView), new FrameworkPropertyMetadata(typeof(RadNavigationView)));
        }

        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register(nameof(Content), typeof(object), typeof(RadNavigationView),
            new PropertyMetadata(null, (d, e) =>
            {
                ((RadNavigationView)d).RemoveLogicalChild(e.OldValue);
                ((RadNavigationView)d).AddLogicalChild(e.NewValue);
            }));

        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        protected override IEnumerator LogicalChildren
        {
            get
            {
                var children = new ArrayList();
                for (var items = base.LogicalChildren; items != null && items.MoveNext();) children.Add(items.Current);
                if (Content != null) children.Add(Content);
                return children.GetEnumerator();
            }
        }

        /// <summary>Keys and text typed in the content are the page's, not the list's.</summary>
        private bool FromItems(RoutedEventArgs e) => e.OriginalSource == this || ContainerFromElement((DependencyObject)e.OriginalSource) != null;

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (FromItems(e)) base.OnKeyDown(e);
        }

        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            if (FromItems(e)) base.OnTextInput(e);
        }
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

    public class RadToggleSwitchButton : ToggleButton
    {
        static RadToggleSwitchButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadToggleSwitchButton), new FrameworkPropertyMetadata(typeof(RadToggleSwitchButton)));
        }
    }

    /// <summary>A button that raises Click, and beside it a drop-down part that opens DropDownContent.</summary>
    public class RadSplitButton : ContentControl
    {
        static RadSplitButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadSplitButton), new FrameworkPropertyMetadata(typeof(RadSplitButton)));
        }

        public static readonly DependencyProperty DropDownContentProperty = DependencyProperty.Register(nameof(DropDownContent), typeof(object), typeof(RadSplitButton));
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(nameof(IsOpen), typeof(bool), typeof(RadSplitButton),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public object DropDownContent
        {
            get { return GetValue(DropDownContentProperty); }
            set { SetValue(DropDownContentProperty, value); }
        }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        public event RoutedEventHandler Click;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (GetTemplateChild("PART_Button") is ButtonBase button)
            {
                button.Click += (s, e) => Click?.Invoke(this, new RoutedEventArgs(ButtonBase.ClickEvent, this));
            }
        }
    }

    public delegate void RadRoutedEventHandler(object sender, RadRoutedEventArgs e);

    public delegate void RadSelectionChangedEventHandler(object sender, RadSelectionChangedEventArgs e);

    /// <summary>Its SelectionChanged bubbles, so a tab control holding another one hears the inner one's changes too.</summary>
    public class RadTabControl : TabControl
    {
        public static readonly new RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(SelectionChanged), RoutingStrategy.Bubble, typeof(RadSelectionChangedEventHandler), typeof(RadTabControl));

        public new event RadSelectionChangedEventHandler SelectionChanged
        {
            add { AddHandler(SelectionChangedEvent, value); }
            remove { RemoveHandler(SelectionChangedEvent, value); }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            RaiseEvent(new RadSelectionChangedEventArgs(SelectionChangedEvent, e.RemovedItems, e.AddedItems));
        }
    }

    public class RadTabItem : TabItem { }

    public class RadMenuItem : MenuItem
    {
        private static readonly ControlTemplate SeparatorTemplate = new ControlTemplate(typeof(MenuItem)) { VisualTree = new FrameworkElementFactory(typeof(Separator)) };
        private bool isSeparator;

        /// <summary>A separator item is drawn as a line and can't be clicked.</summary>
        public bool IsSeparator
        {
            get { return isSeparator; }
            set
            {
                isSeparator = value;
                if (value)
                {
                    Template = SeparatorTemplate;
                    Focusable = false;
                    IsHitTestVisible = false;
                }
            }
        }

        protected override DependencyObject GetContainerForItemOverride() => new RadMenuItem();

        public new event RadRoutedEventHandler Click;

        protected override void OnClick()
        {
            base.OnClick();
            Click?.Invoke(this, new RadRoutedEventArgs(ClickEvent, this));
        }
    }

    /// <summary>
    /// Set on an element through the attached ContextMenu property, it becomes that element's
    /// context menu: Opening is raised before it opens (handling it keeps the menu closed), and
    /// ItemClick when one of its items is clicked, with that item as the source.
    /// </summary>
    public class RadContextMenu : ContextMenu
    {
        public static readonly DependencyProperty ContextMenuProperty =
            DependencyProperty.RegisterAttached("ContextMenu", typeof(RadContextMenu), typeof(RadContextMenu), new PropertyMetadata(null, (d, e) =>
            {
                if (d is FrameworkElement element && e.NewValue is RadContextMenu menu)
                {
                    element.ContextMenu = menu;
                    element.ContextMenuOpening += menu.OnOwnerOpening;
                }
            }));

        public static RadContextMenu GetContextMenu(DependencyObject element) => (RadContextMenu)element.GetValue(ContextMenuProperty);
        public static void SetContextMenu(DependencyObject element, RadContextMenu value) => element.SetValue(ContextMenuProperty, value);

        /// <summary>The element under the mouse when the menu was last opened.</summary>
        private DependencyObject clickedElement;

        public RadContextMenu()
        {
            AddHandler(MenuItem.ClickEvent, new RoutedEventHandler((s, e) => ItemClick?.Invoke(this, new RadRoutedEventArgs(MenuItem.ClickEvent, e.OriginalSource))));
        }

        public event EventHandler<RadRoutedEventArgs> ItemClick;
        public event EventHandler<RadRoutedEventArgs> Opening;

        private void OnOwnerOpening(object sender, ContextMenuEventArgs e)
        {
            var owner = (FrameworkElement)sender;
            clickedElement = owner.InputHitTest(Mouse.GetPosition(owner)) as DependencyObject ?? e.OriginalSource as DependencyObject;
            var args = new RadRoutedEventArgs(FrameworkElement.ContextMenuOpeningEvent, this);
            Opening?.Invoke(this, args);
            e.Handled = args.Handled;
        }

        protected override DependencyObject GetContainerForItemOverride() => new RadMenuItem();

        /// <summary>The element of type T the menu was opened on: the one under the mouse or what holds it.</summary>
        public T GetClickedElement<T>() where T : FrameworkElement
        {
            for (DependencyObject element = clickedElement; element != null;
                 element = element is System.Windows.Media.Visual ? System.Windows.Media.VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element))
            {
                if (element is T match) return match;
            }
            return null;
        }
    }

    /// <summary>The value as a number in the current culture, edited as typed; the Mask's digits after the point set the decimals shown.</summary>
    [TemplatePart(Name = "PART_Text", Type = typeof(TextBox))]
    public class RadMaskedNumericInput : Control
    {
        static RadMaskedNumericInput()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadMaskedNumericInput), new FrameworkPropertyMetadata(typeof(RadMaskedNumericInput)));
        }

        private TextBox text;
        private bool typing;

        public static readonly DependencyProperty MaskProperty = DependencyProperty.Register(nameof(Mask), typeof(string), typeof(RadMaskedNumericInput),
            new PropertyMetadata(null, (d, e) => ((RadMaskedNumericInput)d).ShowValue()));

        public string Mask
        {
            get { return (string)GetValue(MaskProperty); }
            set { SetValue(MaskProperty, value); }
        }

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(nameof(Value), typeof(double?), typeof(RadMaskedNumericInput),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) =>
                {
                    var input = (RadMaskedNumericInput)d;
                    if (!input.typing) input.ShowValue();
                    input.ValueChanged?.Invoke(input, new RadRoutedEventArgs(null, input));
                }));

        public double? Value
        {
            get { return (double?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public event EventHandler<RadRoutedEventArgs> ValueChanged;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            text = GetTemplateChild("PART_Text") as TextBox;
            if (text == null) return;
            // Text that does not parse as a number leaves Value as it was, and the text stays in
            // the box until focus leaves and ShowValue rewrites it. The mask limits nothing that
            // is typed here, unlike Telerik's masked input, which enforces the mask as the user
            // types.
            text.TextChanged += (s, e) =>
            {
                typing = true;
                if (string.IsNullOrWhiteSpace(text.Text)) Value = null;
                else if (double.TryParse(text.Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.CurrentCulture, out double value)) Value = value;
                typing = false;
            };
            text.LostFocus += (s, e) => ShowValue();
            ShowValue();
        }

        private void ShowValue()
        {
            if (text == null) return;
            int point = (Mask ?? "").LastIndexOf('.');
            string format = point >= 0 && int.TryParse(Mask.Substring(point + 1), out int decimals) ? "F" + decimals : "G";
            text.Text = Value?.ToString(format, System.Globalization.CultureInfo.CurrentCulture) ?? "";
        }
    }

    /// <summary>A round dial holding its scales.</summary>
    public class RadRadialGauge : ItemsControl
    {
        static RadRadialGauge()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadRadialGauge), new FrameworkPropertyMetadata(typeof(RadRadialGauge)));
        }
    }

    /// <summary>A scale whose indicators are its items, so they inherit its DataContext.</summary>
    public class RadialScale : ItemsControl
    {
        public IList Indicators => Items;
    }

    /// <summary>Shows its value as a number.</summary>
    public class NumericIndicator : Control
    {
        static NumericIndicator()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NumericIndicator), new FrameworkPropertyMetadata(typeof(NumericIndicator)));
        }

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
            // Drawn through a brush of its own area, so the picture starts at the element's origin
            // and not at its place in its parent.
            var area = new Rect(0, 0, element.ActualWidth, element.ActualHeight);
            var visual = new System.Windows.Media.DrawingVisual();
            using (var dc = visual.RenderOpen())
            {
                dc.DrawRectangle(new System.Windows.Media.VisualBrush(element) { Viewbox = area, ViewboxUnits = System.Windows.Media.BrushMappingMode.Absolute }, null, area);
            }
            bitmap.Render(visual);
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
    /// <summary>The named WPF colours in a list; choosing one sets SelectedColor.</summary>
    [TemplatePart(Name = "PART_Colors", Type = typeof(ListBox))]
    public class RadColorEditor : Control
    {
        static RadColorEditor()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadColorEditor), new FrameworkPropertyMetadata(typeof(RadColorEditor)));
        }

        /// <summary>
        /// Only the named colours are offered in this stub, in a plain list. Telerik's colour
        /// editor also lets the user pick any colour from a spectrum and by its component values.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (!(GetTemplateChild("PART_Colors") is ListBox list)) return;
            foreach (var named in typeof(System.Windows.Media.Colors).GetProperties())
            {
                var color = (System.Windows.Media.Color)named.GetValue(null);
                var swatch = new StackPanel { Orientation = Orientation.Horizontal };
                swatch.Children.Add(new Border { Width = 24, Height = 14, Margin = new Thickness(2), BorderBrush = System.Windows.Media.Brushes.Gray, BorderThickness = new Thickness(1), Background = new System.Windows.Media.SolidColorBrush(color) });
                swatch.Children.Add(new TextBlock { Text = named.Name, VerticalAlignment = VerticalAlignment.Center });
                list.Items.Add(new ListBoxItem { Content = swatch, Tag = color, IsSelected = color == SelectedColor });
            }
            list.SelectionChanged += (s, e) =>
            {
                if (list.SelectedItem is ListBoxItem item) SelectedColor = (System.Windows.Media.Color)item.Tag;
            };
        }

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
