/*
 * Carries a file name, an integer counter and a list of Model.Test objects.
 */
using System.Collections.Generic;

namespace Sdmt
{
    public class DocEventArgs
    {
        public string Filename { get; set; }
        public int counter { get; set; }
        public List<Model.Test> Tests { get; set; }
    }
}
