/*
 * Holds the plain data shared by the engine simulator and its states: tuning values for shifts,
 * pops and the clutch, each frame's output, and each frame's input. The Default properties give
 * VolumeScale 1 and Gear 1 in place of the zeroes produced by new().
 */
namespace SolvoTra
{
    public class EngineSimulationControlData
    {
        public float UpShiftWobblePitchAmp;
        public float UpShiftWobbleVolAmp;
        public float UpShiftDuration = 0.2f;
        public float UpShiftAttackDuration = 0.05f;
        public float UpShiftAttackVolumeSpike = 1.5f;
        public float UpShiftAttackRPM = 0.25f;
        public float UpShiftAttackThrottleTime = 0.02f;
        public bool UpShiftWobbleEnabled = true;
        public float UpShiftWobblePitchFreq = 8f;
        public float UpShiftWobbleVolFreq = 12f;
        public float UpShiftWobbleDuration = 0.3f;
        public float DownShiftDuration = 0.3f;
        /// <summary>
        /// The throttle-off time during which DrivingState signals the pop.
        /// </summary>
        public float PopDuration = 0.7f;
        public float ClutchRPMSpike = 0.6f;
        public float ClutchRPMSpikeDuration = 0.5f;
        public float ClutchRPMMergeTime = 0.6f;
    }

    public struct SimulationOutputData
    {
        /// <summary>
        /// Normalised rpm; EngineSimulator maps it onto the accel ramp as (Max - Min) * Rpm + Min,
        /// so a ramp of 50 to 250 and an Rpm of 0.5 give 150.
        /// </summary>
        public float Rpm;
        /// <summary>
        /// Becomes the model's Load, which splits the mix between accel and decel/idle.
        /// </summary>
        public float Load;
        /// <summary>
        /// Multiplies the output volume in EngineSimulator, so 0 mutes the sound.
        /// </summary>
        public float VolumeScale;
        public bool DisableSmoothness;
        /// <summary>
        /// EngineSimulator copies Rpm into this field at the start of each update, so it lags Rpm
        /// by one update.
        /// </summary>
        public float VisualRPM;

        public static SimulationOutputData Default
        {
            get
            {
                SimulationOutputData data = new SimulationOutputData();
                data.VolumeScale = 1f;
                return data;
            }
        }
    }

    public struct EngineSimulationUpdateParams
    {
        public float Volume;
        public float Rpm;
        public float Throttle;
        public int Gear;
        public float Velocity;

        public static EngineSimulationUpdateParams Default
        {
            get
            {
                EngineSimulationUpdateParams updateParams = new EngineSimulationUpdateParams();
                // Gear starts at 1 instead of 0.
                updateParams.Gear = 1;
                return updateParams;
            }
        }
    }
}
