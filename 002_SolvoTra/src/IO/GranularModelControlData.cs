namespace SolvoTra.IO
{
    /// <summary>
    /// How grains are picked and joined.
    /// </summary>
    public class GranularModelControlData
    {
        /// <summary>
        /// How many grains either side of the centre grain may be played.
        /// </summary>
        public int GrainWidth;

        /// <summary>
        /// 0: random offset, 1: fixed table, 2: pattern based (<see cref="PatternGenerator"/>).
        /// </summary>
        public int RandomizationType;

        /// <summary>
        /// Length of a crossfade in output samples.
        /// </summary>
        public float CrossfadeDuration;

        public bool LowPassEnabled;

        /// <summary>
        /// Low-pass cutoff as a multiple of the centre frequency.
        /// </summary>
        public float HarmonicToTrack;

        public int MinPatternLength;

        public int MaxPatternLength;

        /// <summary>
        /// Reads before the pattern generator moves over to its other pattern.
        /// </summary>
        public int PatternOscilation;
    }
}
