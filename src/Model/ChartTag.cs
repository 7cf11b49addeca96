/*
 * Holds the settings attached to one chart: a graph type code, the absolute-axis flag, a zoom flag
 * and a title.
 */
namespace Sdmt.Model {
    public class ChartTag {
        public int GraphType { get; set; }
        public bool AbsAxis { get; set; }
        public bool ZoomApplied { get; set; } = false;
        public string Title { get; set; }

        /// <summary>
        /// Only GraphType and AbsAxis are set here, so Title starts as null.
        /// </summary>
        public ChartTag(int graphType, bool absAxis = false) {
            this.GraphType = graphType;
            AbsAxis = absAxis;
        }
    }
}
