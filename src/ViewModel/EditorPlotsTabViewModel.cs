namespace Sdmt.ViewModel
{
    /// <summary>
    /// The data context of the plot editor of one tab; the editor keeps its state itself.
    /// </summary>
    public class EditorPlotsTabViewModel : MyViewModelBase
    {
    }
}
