namespace SolvoTra
{
    /// <summary>
    /// How a <see cref="SamplePlayer"/> reads part of its sample file into the output buffer.
    /// </summary>
    public struct ReadAction
    {
        /// <summary>
        /// The player that renders this action.
        /// </summary>
        public SamplePlayer pSamplePlayer;

        /// <summary>
        /// Span of the sample file to read, in file samples.
        /// </summary>
        public float StartSample;
        public float EndSample;

        /// <summary>
        /// Number of output samples to write.
        /// </summary>
        public int NumberToRead;

        /// <summary>
        /// Where in the output buffer the writing starts.
        /// </summary>
        public int BufferWriteIndex;

        /// <summary>
        /// The volume ramps from StartVolume to EndVolume across the write.
        /// </summary>
        public float StartVolume;
        public float EndVolume;
    }
}
