using UnityEngine;

/// <summary>
/// Animates an object's local position (see EZAnimation).
/// </summary>
public class AnimatePosition : EZAnimation
{
    ANIM_MODE _mode;
    Vector3 _start;
    Vector3 _value;
    Vector3 _end;

    public static AnimatePosition Do(GameObject target, ANIM_MODE mode, Vector3 dest, Interpolator interpolator, float duration, float delay, EB.Action<EZAnimation> onStart = null, EB.Action<EZAnimation> onDone = null)
    {
        return Do(target, mode, target.transform.localPosition, dest, interpolator, duration, delay, onStart, onDone);
    }

    public static AnimatePosition Do(GameObject target, ANIM_MODE mode, Vector3 start, Vector3 dest, Interpolator interpolator, float duration, float delay, EB.Action<EZAnimation> onStart = null, EB.Action<EZAnimation> onDone = null)
    {
        AnimatePosition animation = new AnimatePosition();
        animation._mode = mode;
        animation._start = start;
        animation._value = dest;
        animation.Run(target, interpolator, duration, delay, onStart, onDone);
        return animation;
    }

    protected override void Begin()
    {
        if (_mode != ANIM_MODE.FromTo)
        {
            _start = subject.transform.localPosition;
        }
        _end = _mode == ANIM_MODE.By ? _start + _value : _value;
    }

    protected override void Apply(float eased)
    {
        subject.transform.localPosition = _start + (_end - _start) * eased;
    }
}
