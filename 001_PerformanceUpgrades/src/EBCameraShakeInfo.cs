using UnityEngine;

/// <summary>
/// One camera shake: position and rotation offsets per axis from curves over the shake's
/// duration, scaled by a multiplier (axes may ignore it). Looping shakes run until stopped.
/// Subclasses work out the multiplier each update (UpdateMultiplier).
/// </summary>
[System.Serializable]
public class EBCameraShakeInfo
{
    public AnimationCurve _positionX;
    public AnimationCurve _positionY;
    public AnimationCurve _positionZ;

    public AnimationCurve _rotationX;
    public AnimationCurve _rotationY;
    public AnimationCurve _rotationZ;

    public bool _ignoreMultiplierPositionX;
    public bool _ignoreMultiplierPositionY;
    public bool _ignoreMultiplierPositionZ;

    public bool _ignoreMultiplierRotationX;
    public bool _ignoreMultiplierRotationY;
    public bool _ignoreMultiplierRotationZ;

    public float _shakeDuration = 1.0f;
    public bool _isLooping;
    public float _multiplier = 1.0f;

    [HideInInspector]
    public Vector3 _currentPosition;
    [HideInInspector]
    public Vector3 _currentRotation;

    protected bool _complete = true;
    private float _time;

    public void Play()
    {
        _time = 0.0f;
        _complete = false;
    }

    public void Stop()
    {
        _complete = true;
        _currentPosition = Vector3.zero;
        _currentRotation = Vector3.zero;
    }

    public virtual void UpdateMultiplier()
    {
    }

    /// <summary>
    /// Advances the shake by the frame time and sets its current offsets; false once it is over.
    /// </summary>
    public bool UpdateShake()
    {
        if (_complete)
        {
            return false;
        }

        UpdateMultiplier();
        if (_complete)
        {
            Stop();
            return false;
        }

        _time += Time.deltaTime;
        if (_time > _shakeDuration)
        {
            if (!_isLooping)
            {
                Stop();
                return false;
            }
            _time = _shakeDuration > 0.0f ? _time % _shakeDuration : 0.0f;
        }

        _currentPosition = new Vector3(Sample(_positionX, _ignoreMultiplierPositionX),
                                       Sample(_positionY, _ignoreMultiplierPositionY),
                                       Sample(_positionZ, _ignoreMultiplierPositionZ));
        _currentRotation = new Vector3(Sample(_rotationX, _ignoreMultiplierRotationX),
                                       Sample(_rotationY, _ignoreMultiplierRotationY),
                                       Sample(_rotationZ, _ignoreMultiplierRotationZ));
        return true;
    }

    private float Sample(AnimationCurve curve, bool ignoreMultiplier)
    {
        if (curve == null)
        {
            return 0.0f;
        }
        float value = curve.Evaluate(_shakeDuration > 0.0f ? _time / _shakeDuration : 0.0f);
        return ignoreMultiplier ? value : value * _multiplier;
    }
}
