namespace SolvoTra
{
    /// <summary>
    /// Driver input to the <see cref="PhysicsSimulation"/>, each in [0,1].
    /// </summary>
    public struct PhysicsUpdateParams
    {
        public float Throttle;
        public float Brake;
    }
}
