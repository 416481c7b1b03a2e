using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A spline of cubic Bezier sections, read by time 0..1 along its length. Normalize samples it
/// into points an even distance apart, which Interp then reads quickly; until then (or after
/// ClearPoints) Interp measures along the sections.
/// </summary>
[System.Serializable]
public class CBSpline
{
    private const float FORWARD_STEP = 0.001f;
    private const float GROUND_RAY_HEIGHT = 10f;

    public List<CubicBez> sections = new List<CubicBez>();

    /// <summary>
    /// Total length of the sections, set by CalculateLength.
    /// </summary>
    public float length;

    private List<Vector3> points = new List<Vector3>();

    public float CalculateLength()
    {
        length = 0f;
        for (int i = 0; i < sections.Count; i++)
        {
            length += sections[i].CalculateLength();
        }
        return length;
    }

    /// <summary>
    /// Samples the spline every distancePerPoint metres; with raycast each point is dropped onto
    /// whatever lies below it.
    /// </summary>
    public void Normalize(float distancePerPoint, bool raycast)
    {
        CalculateLength();
        points = new List<Vector3>();
        int count = Mathf.Max(2, Mathf.CeilToInt(length / distancePerPoint) + 1);
        for (int i = 0; i < count; i++)
        {
            Vector3 point = ExpensiveInterp((float)i / (count - 1));
            RaycastHit hit;
            if (raycast && Physics.Raycast(point + Vector3.up * GROUND_RAY_HEIGHT, Vector3.down, out hit, GROUND_RAY_HEIGHT * 2f))
            {
                point = hit.point;
            }
            points.Add(point);
        }
    }

    public void ClearPoints()
    {
        points = new List<Vector3>();
    }

    public Vector3 Interp(float t)
    {
        if (points == null || points.Count < 2)
        {
            return ExpensiveInterp(t);
        }
        float position = Mathf.Clamp01(t) * (points.Count - 1);
        int index = Mathf.Min((int)position, points.Count - 2);
        return Vector3.Lerp(points[index], points[index + 1], position - index);
    }

    /// <summary>
    /// The point at time t measured along the sections' arc length.
    /// </summary>
    public Vector3 ExpensiveInterp(float t)
    {
        if (length <= 0f)
        {
            CalculateLength();
        }
        float distance = Mathf.Clamp01(t) * length;
        for (int i = 0; i < sections.Count; i++)
        {
            if (distance <= sections[i].Length || i == sections.Count - 1)
            {
                return sections[i].Interp(sections[i].DistanceToParameter(distance));
            }
            distance -= sections[i].Length;
        }
        return Vector3.zero;
    }

    /// <summary>
    /// Unit direction of travel at time t.
    /// </summary>
    public Vector3 Forward(float t)
    {
        float from = Mathf.Clamp(t, 0f, 1f - FORWARD_STEP);
        return (Interp(from + FORWARD_STEP) - Interp(from)).normalized;
    }
}
