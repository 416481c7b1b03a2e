namespace SolvoTra.IO
{
    /// <summary>
    /// Tuning of <see cref="PhysicsSimulation"/>.
    /// </summary>
    public class VehiclePhysicsControlData
    {
        public float EngineTorque;

        /// <summary>
        /// Ratios of gears 1 to 5, falling.
        /// </summary>
        public float[] GearRatios;

        public float BrakingHorsePower;

        public float Weight;
    }
}
