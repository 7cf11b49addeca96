// Stand-in for WPFCustomMessageBox: a plain dialog with the message and the callers' own button
// captions. Closing it without a button answers as its last button (OK, No or Cancel) does.
using System.Windows;
using System.Windows.Controls;

namespace WPFCustomMessageBox
{
    public static class CustomMessageBox
    {
        /// <summary>
        /// The icon argument is ignored in this stub, so the dialog shows no icon;
        /// WPFCustomMessageBox shows the given MessageBoxImage beside the message.
        /// </summary>
        public static MessageBoxResult ShowOK(string messageBoxText, string caption, string okButtonText, MessageBoxImage icon) =>
            Show(messageBoxText, caption, (okButtonText, MessageBoxResult.OK));

        public static MessageBoxResult ShowOKCancel(string messageBoxText, string caption, string okButtonText, string cancelButtonText, MessageBoxImage icon) =>
            Show(messageBoxText, caption, (okButtonText, MessageBoxResult.OK), (cancelButtonText, MessageBoxResult.Cancel));

        public static MessageBoxResult ShowYesNo(string messageBoxText, string caption, string yesButtonText, string noButtonText, MessageBoxImage icon) =>
            Show(messageBoxText, caption, (yesButtonText, MessageBoxResult.Yes), (noButtonText, MessageBoxResult.No));

        public static MessageBoxResult ShowYesNoCancel(string messageBoxText, string caption, string yesButtonText, string noButtonText, string cancelButtonText, MessageBoxImage icon) =>
            Show(messageBoxText, caption, (yesButtonText, MessageBoxResult.Yes), (noButtonText, MessageBoxResult.No), (cancelButtonText, MessageBoxResult.Cancel));

        private static MessageBoxResult Show(string text, string caption, params (string Text, MessageBoxResult Result)[] buttons)
        {
            MessageBoxResult result = buttons[buttons.Length - 1].Result;
            var window = new Window
            {
                Title = caption,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Topmost = true,
            };
            var row = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            foreach (var button in buttons)
            {
                var control = new Button { Content = button.Text, MinWidth = 80, Margin = new Thickness(5), Padding = new Thickness(10, 2, 10, 2) };
                control.Click += (s, e) => { result = button.Result; window.Close(); };
                row.Children.Add(control);
            }
            var panel = new StackPanel { Margin = new Thickness(10) };
            panel.Children.Add(new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, MaxWidth = 480, Margin = new Thickness(5) });
            panel.Children.Add(row);
            window.Content = panel;
            window.ShowDialog();
            return result;
        }
    }
}
