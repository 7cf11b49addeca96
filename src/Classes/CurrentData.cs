/*
 * Bundles one Test, a tab index and a GraphsViewModel into a single object with no logic.
 */
using Sdmt.Model;
using Sdmt.ViewModel;

namespace Sdmt.Classes
{
    public class CurrentData
    {
        public Test test { get; set; }
        public int Tab { get; set; }
        public GraphsViewModel GraphsViewModel { get; set; }
    }
}
