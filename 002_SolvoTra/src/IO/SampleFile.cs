namespace SolvoTra.IO
{
    /// <summary>
    /// Mono sample data.
    /// </summary>
    public class SampleFile
    {
        public float[] pSamples;

        /// <summary>
        /// Number of samples in <see cref="pSamples"/>.
        /// </summary>
        public int DataLength;
    }
}
