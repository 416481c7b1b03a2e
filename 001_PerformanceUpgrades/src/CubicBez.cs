using UnityEngine;

/// <summary>
/// One cubic Bezier section of a spline: from start to end, pulled by the start's forward tangent
/// point and the end's back tangent point.
/// </summary>
[System.Serializable]
public class CubicBez
{
    private const int LENGTH_STEPS = 64;

    public Vector3 Start;
    public Vector3 End;
    public Vector3 StartTangent;
    public Vector3 EndTangent;

    /// <summary>
    /// Arc length, set by CalculateLength.
    /// </summary>
    public float Length;

    public CubicBez(Vector3 start, Vector3 end, Vector3 startTangent, Vector3 endTangent)
    {
        Start = start;
        End = end;
        StartTangent = startTangent;
        EndTangent = endTangent;
    }

    /// <summary>
    /// The point at curve parameter t (0 = start, 1 = end).
    /// </summary>
    public Vector3 Interp(float t)
    {
        float u = 1f - t;
        return u * u * u * Start + 3f * u * u * t * StartTangent + 3f * u * t * t * EndTangent + t * t * t * End;
    }

    public float CalculateLength()
    {
        float length = 0f;
        Vector3 previous = Start;
        for (int i = 1; i <= LENGTH_STEPS; i++)
        {
            Vector3 point = Interp((float)i / LENGTH_STEPS);
            length += Vector3.Distance(previous, point);
            previous = point;
        }
        Length = length;
        return length;
    }

    /// <summary>
    /// The curve parameter at which the arc length from the start reaches distance.
    /// </summary>
    public float DistanceToParameter(float distance)
    {
        float travelled = 0f;
        Vector3 previous = Start;
        for (int i = 1; i <= LENGTH_STEPS; i++)
        {
            Vector3 point = Interp((float)i / LENGTH_STEPS);
            float step = Vector3.Distance(previous, point);
            if (travelled + step >= distance && step > 0f)
            {
                return (i - 1 + (distance - travelled) / step) / LENGTH_STEPS;
            }
            travelled += step;
            previous = point;
        }
        return 1f;
    }
}
