// Stand-in for WPFCustomMessageBox: the standard WPF message box with the same buttons; the
// custom button captions are not shown.
using System.Windows;

namespace WPFCustomMessageBox
{
    public static class CustomMessageBox
    {
        public static MessageBoxResult ShowOK(string messageBoxText, string caption, string okButtonText, MessageBoxImage icon) =>
            MessageBox.Show(messageBoxText, caption, MessageBoxButton.OK, icon);

        public static MessageBoxResult ShowOKCancel(string messageBoxText, string caption, string okButtonText, string cancelButtonText, MessageBoxImage icon) =>
            MessageBox.Show(messageBoxText, caption, MessageBoxButton.OKCancel, icon);

        public static MessageBoxResult ShowYesNo(string messageBoxText, string caption, string yesButtonText, string noButtonText, MessageBoxImage icon) =>
            MessageBox.Show(messageBoxText, caption, MessageBoxButton.YesNo, icon);

        public static MessageBoxResult ShowYesNoCancel(string messageBoxText, string caption, string yesButtonText, string noButtonText, string cancelButtonText, MessageBoxImage icon) =>
            MessageBox.Show(messageBoxText, caption, MessageBoxButton.YesNoCancel, icon);
    }
}
