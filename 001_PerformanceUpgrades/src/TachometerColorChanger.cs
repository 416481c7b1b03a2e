using UnityEngine;

/// <summary>
/// Marks a tachometer tooth or number with its angle on the dial (+100 to -100 degrees).
/// </summary>
public class TachometerColorChanger : MonoBehaviour
{
    public float Angle;
}
