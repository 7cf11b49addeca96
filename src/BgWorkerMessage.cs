/*
 * Bundles a show flag, status text and an integer progress value into one message object.
 */
namespace Sdmt
{
    public class BgWorkerMessage
    {
        #region Properties
        public bool Show { get; set; }
        public string Status { get; set; }
        public int Progress { get; set; }
        #endregion
    }
}
