namespace SolvoTra.IO
{
    /// <summary>
    /// Granular control data plus the volumes and idle blend of the accel/decel model.
    /// </summary>
    public class AccelDecelModelControlData : GranularModelControlData
    {
        public float MasterVolume;

        /// <summary>
        /// Accel ramp volume scaled by load ("on") and by 1 - load ("off").
        /// </summary>
        public float AccelVolume_On;
        public float AccelVolume_Off;

        /// <summary>
        /// Decel ramp volume paired with the accel ratio ("on") and with the decel ramp ratio ("off").
        /// </summary>
        public float DecelVolume_On;
        public float DecelVolume_Off;

        public float IdleVolume;

        /// <summary>
        /// 0: idle fades in below the decel ramp's MinFrequency. 1: below the point IdleRampIn of the
        /// way up the accel ramp's frequency range.
        /// </summary>
        public int IdleTechnique;

        public float IdleRampIn;

        /// <summary>
        /// Divisor of each step toward a new frequency; 1 jumps straight to it.
        /// </summary>
        public float RPMSmoothness;
    }
}
