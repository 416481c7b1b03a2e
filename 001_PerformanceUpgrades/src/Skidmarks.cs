using UnityEngine;

/// <summary>
/// A car's skid marks. Marks are art and are not drawn here: the component keeps whether it is on
/// and where the current marks start.
/// </summary>
public class Skidmarks : MonoBehaviour
{
    private bool _enabled;
    private Vector3 _markStart;

    public void Enable()
    {
        _enabled = true;
    }

    /// <summary>
    /// Starts new marks from where the car is now (after it was placed for the race).
    /// </summary>
    public void SetSkidMarkPosition()
    {
        _markStart = transform.position;
    }
}
