using UnityEngine;

/// <summary>
/// Base of the camera shakes that EBCameraShakeManager plays: each update a shake sets its
/// position and rotation offsets, which the manager sums into the camera's shake matrix.
/// </summary>
public class EBCameraShake : MonoBehaviour
{
    protected Vector3 _currentPositionOffset;
    protected Vector3 _currentRotationOffset;
    protected bool _paused;

    public Vector3 CurrentPositionOffset
    {
        get { return _paused ? Vector3.zero : _currentPositionOffset; }
    }

    public Vector3 CurrentRotationOffset
    {
        get { return _paused ? Vector3.zero : _currentRotationOffset; }
    }

    public virtual void Play(float multiplier = 1.0f)
    {
    }

    public virtual void Stop()
    {
        _currentPositionOffset = Vector3.zero;
        _currentRotationOffset = Vector3.zero;
    }

    public void Pause()
    {
        _paused = true;
    }

    public void Resume()
    {
        _paused = false;
    }

    /// <summary>
    /// Sets this frame's offsets; true while the shake is still registered.
    /// </summary>
    public virtual bool UpdateActiveShakes()
    {
        return true;
    }

    /// <summary>
    /// Called when the shake is first registered with the manager: it starts from no offset.
    /// </summary>
    public void ResetActiveShakeList()
    {
        _paused = false;
        _currentPositionOffset = Vector3.zero;
        _currentRotationOffset = Vector3.zero;
    }
}
