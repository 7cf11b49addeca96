/*
 * Plain data rows keyed by a depth Z with a second depth Zabs, each carrying nullable results;
 * PiElabVs fills ElabParam per sensor sample and VsAvg, G0Avg and RhoAvg over the merged depth
 * grid.
 */
namespace Sdmt.Classes
{
    public class VsAvg
    {
        public double Z { get; set; }
        public double Zabs { get; set; }
        /// <summary>
        /// Null where no velocity could be derived for that depth.
        /// </summary>
        public double? Vs { get; set; }
    }
    public class G0Avg
    {
        public double Z { get; set; }
        public double Zabs { get; set; }
        public double? G0 { get; set; }
    }
    public class RhoAvg
    {
        public double Z { get; set; }
        public double Zabs { get; set; }
        public double? Rho { get; set; }
    }
    public class ElabParam
    {
        public double Z { get; set; }
        public double Zabs { get; set; }
        public int? Id { get; set; }
        public double? Vs { get; set; }
        public double? G0 { get; set; }
        public double? Rho { get; set; }
    }
    public class ElabAvgParam
    {
        public double Z { get; set; }
        public double Zabs { get; set; }
        public double? Vs { get; set; }
        public double? G0 { get; set; }
        public double? Rho { get; set; }
        public double? Gamma { get; set; }
    }
}
