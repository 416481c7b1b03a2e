namespace SolvoTra
{
    /// <summary>
    /// How much of each sound the <see cref="AccelDecelModel"/> mixes.
    /// </summary>
    public struct MixRatios
    {
        /// <summary>
        /// Accel ramp under load.
        /// </summary>
        public float AccelRatio;

        /// <summary>
        /// Accel ramp off load.
        /// </summary>
        public float FilteredAccelRatio;

        public float DecelRampRatio;

        public float IdleRatio;

        /// <summary>
        /// Pitch of the idle loop.
        /// </summary>
        public float IdlePitch;

        /// <returns>Full accel, decel and filtered accel, no idle, idle at its own pitch.</returns>
        public static MixRatios Default
        {
            get
            {
                return new MixRatios
                {
                    AccelRatio = 1.0f,
                    FilteredAccelRatio = 1.0f,
                    DecelRampRatio = 1.0f,
                    IdlePitch = 1.0f,
                };
            }
        }
    }
}
