using UnityEngine;

/// <summary>
/// Animates an object's local scale (see EZAnimation).
/// </summary>
public class AnimateScale : EZAnimation
{
    ANIM_MODE _mode;
    Vector3 _start;
    Vector3 _value;
    Vector3 _end;

    public static AnimateScale Do(GameObject target, ANIM_MODE mode, Vector3 dest, Interpolator interpolator, float duration, float delay, EB.Action<EZAnimation> onStart = null, EB.Action<EZAnimation> onDone = null)
    {
        return Do(target, mode, target.transform.localScale, dest, interpolator, duration, delay, onStart, onDone);
    }

    public static AnimateScale Do(GameObject target, ANIM_MODE mode, Vector3 start, Vector3 dest, Interpolator interpolator, float duration, float delay, EB.Action<EZAnimation> onStart = null, EB.Action<EZAnimation> onDone = null)
    {
        AnimateScale animation = new AnimateScale();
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
            _start = subject.transform.localScale;
        }
        _end = _mode == ANIM_MODE.By ? _start + _value : _value;
    }

    protected override void Apply(float eased)
    {
        subject.transform.localScale = _start + (_end - _start) * eased;
    }
}
