/*
 * Holds two five-element coefficient arrays that the constructor allocates with all values zero.
 */
namespace Sdmt.Model {
    public class FilterCoefficients {
        public double[] N;
        public double[] d;
        public FilterCoefficients() {
            N = new double[5];
            d = new double[5];
        }

    }
}
