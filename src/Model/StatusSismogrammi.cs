/*
 * Records a status code for one reference depth and wave type.
 */
namespace Sdmt.Model {
    public class StatusSismogrammi {
        public int Status { get; set; }
        public double Zref { get; set; }
        public string waveType { get; set; }
    }
}
