namespace SolvoTra
{
    /// <summary>
    /// Rate limits.
    /// </summary>
    public static class Clamp
    {
        /// <summary>
        /// Moves value toward target by at most maxStep up or minStep (a negative step) down.
        /// </summary>
        public static void Restrict(ref float value, float target, float maxStep, float minStep)
        {
            value += Utils.Clamp(target - value, maxStep, minStep);
        }
    }
}
