/*
 * Pairs a test name with seven double values, each 0 until set.
 */
namespace Sdmt.Classes
{
    public class MajorStep
    {
        public string TestName { get; set; }
        public double MTReading { get; set; }
        public double MTIntermediate { get; set; }
        public double MTSDMTMain { get; set; }
        public double MTStress { get; set; }
        public double MTSBT { get; set; }
        public double MTSWave { get; set; }
        public double MTPWave { get; set; }
    }
}
