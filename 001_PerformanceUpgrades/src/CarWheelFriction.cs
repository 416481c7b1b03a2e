using UnityEngine;

/// <summary>
/// Tyre friction by the magic formula, F(s) = D sin(C atan(B s - E (B s - atan(B s)))): the
/// coefficients {B, C, D, E} for the forward and sideways directions. GetPeakValue finds where a
/// curve peaks; the wheels scale their friction curves' extremum slip by it.
/// </summary>
public static class CarWheelFriction
{
    public static readonly float[] MCforward = { 1.39f, 1.65f, 1.0f, 0.0f };
    public static readonly float[] MCsideways = { 2.65f, 1.3f, 1.0f, 0.0f };

    /// <summary>
    /// Samples the curve at load over slip 0..slipRange in steps samples; returns the slip at the
    /// peak (x) and the peak force per unit load (y).
    /// </summary>
    public static Vector2 GetPeakValue(float[] coefficients, float load, float slipRange, float steps)
    {
        Vector2 peak = Vector2.zero;
        float peakForce = float.MinValue;
        for (int i = 0; i <= (int)steps; i++)
        {
            float slip = slipRange * i / steps;
            float force = Force(coefficients, load, slip);
            if (force > peakForce)
            {
                peakForce = force;
                peak = new Vector2(slip, force / load);
            }
        }
        return peak;
    }

    private static float Force(float[] c, float load, float slip)
    {
        float bs = c[0] * slip;
        return load * c[2] * Mathf.Sin(c[1] * Mathf.Atan(bs - c[3] * (bs - Mathf.Atan(bs))));
    }
}
