/*
 * Holds two flag sets. GrapthTestOptionJson carries switches for the whole view and a list of
 * GraphTestOptionJson entries, each keyed by a TestId string with its own per-test switches.
 */
using System.Collections.Generic;

namespace Sdmt.Classes
{
    internal class GrapthTestOptionJson
    {
        public bool ShowWater { get; set; }
        public bool ShowZabs { get; set; }
        public bool HideLegend { get; set; }
        public bool DmtIntro { get; set; }
        public bool VsIntro { get; set; }
        public bool VpIntro { get; set; }
        public bool OverlayPlots { get; set; }
        public bool OverlayBefore { get; set; }
        public bool Formule { get; set; }
        public List<GraphTestOptionJson> TestOptions { get; set; }

        public GrapthTestOptionJson()
        {
            // Starting with an empty list lets callers add to or enumerate TestOptions on a new
            // instance without a null check.
            TestOptions = new List<GraphTestOptionJson>();
        }
    }

    internal class GraphTestOptionJson
    {
        public string TestId { get; set; }
        public bool SinglePlots { get; set; }
        public bool Dissipation { get; set; }
        public bool VsBest { get; set; }
        public bool VsAll { get; set; }
        public bool VpBest { get; set; }
        public bool VpAll { get; set; }
        public bool VsPI { get; set; }
        public bool VpPI { get; set; }
    }
}
