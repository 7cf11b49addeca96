namespace Sdmt.ViewModel
{
    /// <summary>
    /// Secondary-wave acquisition screen; all behavior comes from the shared acquisition base.
    /// </summary>
    public class VsAcquireViewModel : VxAcquireViewModel
    {
        public VsAcquireViewModel() : base(Constants.WaveS) { }
    }
}
