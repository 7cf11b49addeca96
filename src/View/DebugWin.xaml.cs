/*
 * Collects debug notifications in a scrolling window. Every DebugNotification sent through the
 * default messenger becomes a coloured text row, which may be followed by a separator, and an
 * exception also plays the exclamation sound. Buttons clear the rows and toggle Topmost.
 */
using GalaSoft.MvvmLight.Messaging;
using Sdmt.Classes;
using System;
using System.Media;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Sdmt.View
{
    /// <summary>
    /// Interaction logic for DebugWin.xaml
    /// </summary>
    public partial class DebugWin : Window
    {
        public DebugWin()
        {
            InitializeComponent();
            Messenger.Default.Register<DebugNotification>(this, action =>
            {
                AddRow(action.Message, action.Exception, action.IsWarning, action.HasSeparator);
            });
        }

        /// <summary>
        /// Callable from any thread: the text is built on the caller's thread, and only the UI work
        /// goes through Dispatcher.Invoke, which blocks the caller until the row is added.
        /// </summary>
        internal void AddRow(string msg, Exception ex, bool isWarning, bool hasSeparator)
        {
            var text = msg;
            if (ex != null)
            {
                // With an exception, the row holds the message, the exception message and its
                // stack trace, one after another on separate lines.
                text = string.Format("{0}\n{1}\n{2}", msg, ex.Message, ex.StackTrace);
            }

            Dispatcher.Invoke(() =>
            {
                // An exception takes precedence over a warning: exceptions are red on light grey,
                // warnings orange on light yellow, and everything else black on white.
                var row = new TextBlock()
                {
                    Text = text,
                    TextWrapping = TextWrapping.Wrap,
                    Margin = new Thickness(5, 15, 5, 5),
                    TextTrimming = TextTrimming.None,
                    FontSize = 12,
                    Foreground = ex != null ? Brushes.Red : (isWarning ? Brushes.Orange : Brushes.Black),
                    Background = ex != null ? Brushes.LightGray : (isWarning ? Brushes.LightYellow : Brushes.White)
                };

                DebugPanel.Children.Add(row);

                if (hasSeparator)
                {
                    DebugPanel.Children.Add(new Separator());
                }
            
                DebugScroll.ScrollToEnd();
            });

            if (ex != null)
            {
                // The sound plays on a thread-pool task, so neither the caller nor the UI thread
                // waits for it.
                Task.Run(
                    () =>
                    {
                        SystemSounds.Exclamation.Play();
                    });
            }
        }

        private void BtnPulisci_Click(object sender, RoutedEventArgs e)
        {
            DebugPanel.Children.Clear();
        }

        private void BtnTopMost_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button != null)
            {
                // Toggles Topmost, then labels the button with the new state.
                Topmost = !Topmost;

                button.Content = Topmost ? "Topmost ON" : "Topmost OFF";
            }
        }
    }
}
