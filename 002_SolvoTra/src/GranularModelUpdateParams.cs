namespace SolvoTra
{
    /// <summary>
    /// Data used by the <see cref="GranularModel"/> to build the next chunk of audio data to be mixed by the Mixer
    /// </summary>
    public struct GranularModelUpdateParams
    {

        /// <summary>
        /// Frequency of the engine
        /// </summary>
        public float Frequency;

        /// <summary>
        /// time since the start of the model
        /// </summary>
        public float Time;

        /// <summary>
        /// Load on the engine [0,1]
        /// </summary>
        public float Load;

        /// <summary>
        /// Volume of the engine being simulated
        /// </summary>
        public float Volume;

        /// <summary>
        /// mpDisableSmoothness
        /// </summary>
        public bool DisableSmoothness;

        /// <returns> default params </returns>
        public static GranularModelUpdateParams Default
        {
            get
            {
                // Load and Volume default to full. Frequency and Time stay at zero and
                // DisableSmoothness stays false, the struct defaults.
                return new GranularModelUpdateParams
                {
                    Load = 1.0f,
                    Volume = 1.0f,
                };
            }
        }
    }
}
