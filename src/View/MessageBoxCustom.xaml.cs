/*
 * Shows a modal message with an OK, OK/Cancel or Yes/No button set and an error, info or warning
 * icon, and reports the user's choice through DialogResult. Both message constructors store the
 * owner, button set and image in fields, copy the message into UserInputTextBox, then call Init,
 * which applies those fields to the window. OK sets DialogResult true and Cancel sets it false,
 * and both close the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Telerik.Windows;
using Telerik.Windows.Controls;

using System.Windows.Interop;

namespace Sdmt.View
{
    /// <summary>
    /// Interaction logic for MessageBoxCustom.xaml
    /// </summary>
    public partial class MessageBoxCustom : System.Windows.Window
    {

        System.Windows.Window OwnerWin;
        MessageBoxButton ButtonRes;
        MessageBoxImage ImageIcon;

        System.Windows.Window window;
        string v;
        MessageBoxButton oK;
        MessageBoxImage warning;

        public MessageBoxCustom()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Any exception during setup is swallowed, so the dialog is still built with whatever was
        /// applied before the failure. The optional width is set last, so a failure in CopyInlines
        /// or Init also skips it.
        /// </summary>
        public MessageBoxCustom(System.Windows.Window owner, System.Windows.Controls.TextBlock textBlock,MessageBoxButton button, MessageBoxImage image, double? width = null)
        {
            InitializeComponent();

            try
            {
                OwnerWin = owner;
                ButtonRes = button;
                ImageIcon = image;
                CopyInlines(textBlock);
                Init();
                if (width != null)
                    this.Width = width.Value;
            }
            catch (Exception)
            {
            }
        }
        public MessageBoxCustom(System.Windows.Window owner, string testo, MessageBoxButton button, MessageBoxImage image, double? width = null)
        {
            InitializeComponent();
            try
            {
                OwnerWin = owner;
                ButtonRes = button;
                ImageIcon = image;
                // The plain string becomes a single inline in a throwaway TextBlock, so it goes
                // through the same CopyInlines path as the formatted overload.
                System.Windows.Controls.TextBlock t = new System.Windows.Controls.TextBlock();
                t.Inlines.Add(testo);
                CopyInlines(t);
                Init();
                if (width != null)
                    this.Width = width.Value;
            }
            catch (Exception)
            {
            }

        }
        void Init()
        {
            this.Owner = OwnerWin;
            // YesNo reuses the OK and Cancel buttons with new captions, so Yes still gives
            // DialogResult true and No gives false. Values not listed here, such as YesNoCancel,
            // leave the buttons as the XAML sets them.
            switch (ButtonRes)
            {
                case MessageBoxButton.OK:
                    OkButton.Visibility = Visibility.Visible;
                    CancelButton.Visibility = Visibility.Collapsed;
                    break;
                case MessageBoxButton.OKCancel:
                    OkButton.Visibility = Visibility.Visible;
                    CancelButton.Visibility = Visibility.Visible;
                    break;
                case MessageBoxButton.YesNo:
                    OkButton.Visibility = Visibility.Visible;
                    OkButton.Content = "Yes";
                    CancelButton.Visibility = Visibility.Visible;
                    CancelButton.Content = "No";
                    break;

                default:
                    break;
            }

            // Only the matching image is made visible. The enum's aliases share values: Error and
            // Stop equal Hand, Warning equals Exclamation, and Information equals Asterisk. So
            // Question and Information both show the info image.
            switch (ImageIcon)
            {
                case MessageBoxImage.Hand:
                    ImageError.Visibility = Visibility.Visible;
                    break;
                case MessageBoxImage.Question:
                    ImageInfo.Visibility = Visibility.Visible;
                    break;
                case MessageBoxImage.Exclamation:
                    ImageWarning.Visibility = Visibility.Visible;
                    break;
                case MessageBoxImage.Asterisk:
                    ImageInfo.Visibility = Visibility.Visible;
                    break;
                default:
                    // An unlisted image value, including None, shows no icon.
                    ImageError.Visibility = Visibility.Collapsed;
                    ImageInfo.Visibility = Visibility.Collapsed;
                    ImageWarning.Visibility = Visibility.Collapsed;
                    break;
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // On a window opened with ShowDialog, setting DialogResult makes ShowDialog return
            // this value.
            this.DialogResult = false;
            this.Close();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();

        }

        /// <summary>
        /// Each source inline is rebuilt as a Run that keeps only its text, font size and baseline
        /// alignment, so bold, colour and similar formatting are lost. For example, "Save "
        /// followed by a bold "file?" becomes two plain runs. The target is cleared first, so a
        /// repeated call replaces the message rather than appending to it.
        /// </summary>
        public void CopyInlines(System.Windows.Controls.TextBlock sourceTextBlock)
        {
            UserInputTextBox.Inlines.Clear();

            foreach (System.Windows.Documents.Inline inline in sourceTextBlock.Inlines)
            {
                var tmp_Inline = new System.Windows.Documents.Run()
                {
                    Text = new System.Windows.Documents.TextRange(inline.ContentStart, inline.ContentEnd).Text,
                    FontSize = inline.FontSize,
                    BaselineAlignment = inline.BaselineAlignment
                };

                UserInputTextBox.Inlines.Add(tmp_Inline);
            }
        }
    }
}
