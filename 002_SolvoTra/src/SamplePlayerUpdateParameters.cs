namespace SolvoTra
{
    /// <summary>
    /// Sample player update parameters.
    /// </summary>
    public struct SamplePlayerUpdateParameters
    {
        /// <summary>
        /// What volume should the player be playing at
        /// </summary>
        public float Volume;

        /// <summary>
        /// What the backing audio data should be ducked by. This is a live representation
        /// of the currently playing audio properties contained within the player  
        /// </summary>
        public float DuckScale;

        /// <summary>
        /// Gets or sets the pitch of the player. 
        /// </summary>
        /// <value>The pitch.</value>
        public float Pitch;

        /// <summary>
        /// Default this instance.
        /// </summary>
        /// <returns>The default.</returns>
        public static SamplePlayerUpdateParameters Default
        {
            get
            {
                // Volume defaults to zero, so default params are silent. DuckScale 1 leaves
                // existing audio unchanged, and Pitch 1 reads at the file's own rate.
                return new SamplePlayerUpdateParameters
                {
                    DuckScale = 1.0f,
                    Pitch = 1.0f,
                };
            }
        }
    }
}
