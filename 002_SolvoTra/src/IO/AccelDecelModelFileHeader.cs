namespace SolvoTra.IO
{
    /// <summary>
    /// Contents of a mod file: the accel ramp, the optional decel ramp and idle loop, and the control
    /// data for the model, the engine simulation and the vehicle physics.
    /// </summary>
    public class AccelDecelModelFileHeader
    {
        public GrainFileHeader AccelRamp;

        /// <summary>
        /// Null when the file has no decel ramp; the model then plays accel only.
        /// </summary>
        public GrainFileHeader DecelRamp;

        /// <summary>
        /// Null when the file has no idle loop.
        /// </summary>
        public SampleFile IdleSampleFile;

        public AccelDecelModelControlData mModelControlData;

        public EngineSimulationControlData mEngineSimulationControlData;

        public VehiclePhysicsControlData mVehiclePhysicsControlData;
    }
}
