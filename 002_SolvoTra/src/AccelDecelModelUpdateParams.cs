namespace SolvoTra
{
    /// <summary>
    /// Data used by the <see cref="AccelDecelModel"/> to build the next chunk of audio.
    /// </summary>
    public struct AccelDecelModelUpdateParams
    {
        /// <summary>
        /// Frequency of the engine in Hz.
        /// </summary>
        public float Frequency;

        /// <summary>
        /// Load on the engine [0,1].
        /// </summary>
        public float Load;

        /// <summary>
        /// Volume of the engine.
        /// </summary>
        public float Volume;

        public bool DisableSmoothness;

        /// <returns>Full load and volume.</returns>
        public static AccelDecelModelUpdateParams Default
        {
            get
            {
                return new AccelDecelModelUpdateParams
                {
                    Load = 1.0f,
                    Volume = 1.0f,
                };
            }
        }
    }
}
