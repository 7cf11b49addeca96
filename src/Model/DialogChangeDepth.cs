/*
 * Plain data for changing a depth: the depth, tip values and the AllSeism flag.
 */
namespace Sdmt.Model {
    public class DialogChangeDepth {
        public double Depth { get; set; }
        public double ZTip { get; set; }
        public string Tip { get; set; }
        public double ZtipOffset { get; set; }
        public bool AllSeism { get; set; }
    }
}
