using System;

namespace Sdmt
{
    public class Semionda
    {
        public int Segno { get; set; }      // sign of the wave
        public int iStart { get; set; }     // first index of the wave in Sample List
        public int iEnd { get; set; }       // Last index of the waveform in the Sample List
        public int iMax { get; set; }       // index of the peak value in the waveform in the Sample List
        public Double Max { get; set; }     // Peak value of the waveform
        public Double Energy { get; set; }
        /// <summary>
        /// End minus start, so a wave covering samples 10 to 14 gives 4, one less than its sample
        /// count; zero when start equals end.
        /// </summary>
        public int DeltaI { get => iEnd - iStart; }

        /// <summary>
        /// Only a sign of exactly 1 or -1 counts; any other value, such as 0, is neither positive
        /// nor negative.
        /// </summary>
        public bool IsPositive { get => Segno == 1; }
        public bool IsNegative { get => Segno == -1; }

    }
}
