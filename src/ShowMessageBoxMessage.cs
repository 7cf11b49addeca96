namespace Sdmt
{
    using System.Windows;

    /// <summary>
    /// Carries a header, a content text and a MessageBoxImage icon as settable properties.
    /// </summary>
    public class ShowMessageBoxMessage
    {
        public string Header { get; set; }
        public string Content { get; set; }
        public MessageBoxImage Icon { get; set; }
    }
}
