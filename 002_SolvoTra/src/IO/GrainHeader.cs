namespace SolvoTra.IO
{
    /// <summary>
    /// One grain of a grain file.
    /// </summary>
    public class GrainHeader
    {
        /// <summary>
        /// Position in <see cref="GrainFileHeader.pGrains"/>; neighbouring grains are neighbours in the sample file.
        /// </summary>
        public int Index;

        /// <summary>
        /// The grain's pitch in Hz.
        /// </summary>
        public float Frequency;

        /// <summary>
        /// First sample of the grain in the sample file.
        /// </summary>
        public int OffsetIntoWav;

        /// <summary>
        /// Length of the grain in samples.
        /// </summary>
        public int SizeOfGrain;
    }
}
