using UnityEngine;

/// <summary>
/// A timed gate of a Statham race, on a track variant piece: the race gives it its time from the
/// race's objectives (_gateTime); _onCheckTriggerSplineTime is where its check trigger lies on the
/// main spline.
/// </summary>
public class Gate : MonoBehaviour
{
    public float _gateTime;
    public float _onCheckTriggerSplineTime;
}
