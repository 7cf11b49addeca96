/*
 * Wraps a list of Classes.GridData; the constructor leaves data null.
 */
using System.Collections.Generic;

namespace Sdmt.Model {
    public class GridDataGroup {
        public List<Classes.GridData> data { get; set; }
        public GridDataGroup() {
        }
    }
}
