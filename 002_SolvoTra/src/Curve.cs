namespace SolvoTra
{
    using System;

    /// <summary>
    /// Shapes of a 0-to-1 progress.
    /// </summary>
    public static class Curve
    {
        public enum eCurveType
        {
            CURVE_TYPE_LINEAR,
            CURVE_TYPE_S_CURVE,
            CURVE_TYPE_SINE
        }

        /// <summary>
        /// Maps progress t in [0,1] onto the curve; every curve gives 0 at 0 and 1 at 1.
        /// </summary>
        public static float Convert(float t, eCurveType curveType)
        {
            switch (curveType)
            {
                case eCurveType.CURVE_TYPE_S_CURVE:
                    // Smoothstep: flat at both ends.
                    return t * t * (3.0f - 2.0f * t);
                case eCurveType.CURVE_TYPE_SINE:
                    // Quarter sine, so Convert(t)² + Convert(1 - t)² = 1: an equal power crossfade.
                    return (float)Math.Sin(t * Math.PI / 2.0);
                default:
                    return t;
            }
        }
    }
}
