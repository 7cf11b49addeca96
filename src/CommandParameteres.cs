/*
 * Message payload classes carry a flag or string, plus an optional depth or language, between view
 * models. CloseableViewModel lets a view model ask its window to close by raising ClosingRequest.
 */
using Sdmt.ViewModel;

namespace Sdmt
{
    public class CloseWindowMessage
    {
        public bool Value { get; set; }
    }

    public class ScrollBarMessage
    {
        public bool Value { get; set; }
    }

    public class OptionsChangedMessage
    {
        public string Content { get; set; }
        public string Language { get; set; }
    }

    public class LoadGraphMessage
    {
        public string Content { get; set; }
    }

    public class EnableButtonsMessage
    {
        public string Content { get; set; }
    }

    public class RefreshGridMessage
    {
        public string Content { get; set; }
        public double? Depth { get; set; }
    }

    public class PortStatusMessage
    {
        public string Content { get; set; }
    }

    public class CloseableViewModel : MyViewModelBase
    {
        public event System.EventHandler ClosingRequest;

        /// <summary>
        /// Uses the null-conditional Invoke, so when nothing has subscribed to ClosingRequest the
        /// call does nothing.
        /// </summary>
        protected void OnClosingRequest()
        {
            ClosingRequest?.Invoke(this, System.EventArgs.Empty);
        }
    }
}
