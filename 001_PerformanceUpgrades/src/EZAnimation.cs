using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Time-based animation of one value of an object, with easing. The easing functions take
/// (time, start, delta, duration) and return start + delta * eased(time / duration). Running
/// animations are stepped each frame by a driver object on scaled time; a delay is waited out
/// first, then the start callback runs, and the completion callback runs when the end is reached.
/// </summary>
public abstract class EZAnimation
{
    public delegate float Interpolator(float time, float start, float delta, float duration);

    public enum ANIM_MODE
    {
        // Start from where the object is and move by the value given.
        By,
        // Start from where the object is and end at the value given.
        To,
        // Start and end at the values given.
        FromTo
    }

    public enum EASING_TYPE
    {
        Linear,
        QuartOut,
        EastInOutQuart,
        SINUS_IN_OUT
    }

    static readonly List<EZAnimation> _running = new List<EZAnimation>();
    static Driver _driver;

    protected GameObject subject;
    Interpolator _interpolator;
    float _duration;
    float _delay;
    float _elapsed;
    bool _started;
    EB.Action<EZAnimation> _onStart;
    EB.Action<EZAnimation> _onDone;

    #region Easing
    public static float linear(float time, float start, float delta, float duration)
    {
        return delta * Progress(time, duration) + start;
    }

    public static float sinusOut(float time, float start, float delta, float duration)
    {
        return delta * Mathf.Sin(Progress(time, duration) * (Mathf.PI / 2f)) + start;
    }

    public static float sinusInOut(float time, float start, float delta, float duration)
    {
        return -delta / 2f * ((float)System.Math.Cos(Mathf.PI * Progress(time, duration)) - 1f) + start;
    }

    static float quartOut(float time, float start, float delta, float duration)
    {
        float t = Progress(time, duration) - 1f;
        return -delta * (t * t * t * t - 1f) + start;
    }

    static float quartInOut(float time, float start, float delta, float duration)
    {
        float t = Progress(time, duration) * 2f;
        if (t < 1f)
        {
            return delta / 2f * t * t * t * t + start;
        }
        t -= 2f;
        return -delta / 2f * (t * t * t * t - 2f) + start;
    }

    // time / duration; a zero duration is already at its end.
    static float Progress(float time, float duration)
    {
        return duration > 0f ? time / duration : 1f;
    }

    public static Interpolator GetInterpolator(EASING_TYPE type)
    {
        switch (type)
        {
            case EASING_TYPE.QuartOut:
                return quartOut;
            case EASING_TYPE.EastInOutQuart:
                return quartInOut;
            case EASING_TYPE.SINUS_IN_OUT:
                return sinusInOut;
            default:
                return linear;
        }
    }
    #endregion

    protected void Run(GameObject target, Interpolator interpolator, float duration, float delay, EB.Action<EZAnimation> onStart, EB.Action<EZAnimation> onDone)
    {
        subject = target;
        _interpolator = interpolator ?? linear;
        _duration = duration;
        _delay = delay;
        _onStart = onStart;
        _onDone = onDone;
        _running.Add(this);
        if (_driver == null)
        {
            GameObject go = new GameObject("EZAnimator");
            Object.DontDestroyOnLoad(go);
            _driver = go.AddComponent<Driver>();
        }
    }

    /// <summary>
    /// Stops the animation at its end value and calls its completion callback.
    /// </summary>
    public void End()
    {
        if (!_running.Remove(this))
        {
            return;
        }
        if (subject != null)
        {
            if (!_started)
            {
                Begin();
            }
            Apply(1f);
        }
        if (_onDone != null)
        {
            _onDone(this);
        }
    }

    // Called when the delay is over: takes the start value from the object for By and To.
    protected abstract void Begin();

    // Sets the value at eased progress (0 = start, 1 = end; may overshoot).
    protected abstract void Apply(float eased);

    void Step(float deltaTime)
    {
        if (subject == null)
        {
            _running.Remove(this);
            return;
        }
        _elapsed += deltaTime;
        if (_elapsed < _delay)
        {
            return;
        }
        if (!_started)
        {
            _started = true;
            Begin();
            if (_onStart != null)
            {
                _onStart(this);
            }
        }
        float time = _elapsed - _delay;
        if (time >= _duration)
        {
            End();
            return;
        }
        Apply(_interpolator(time, 0f, 1f, _duration));
    }

    class Driver : MonoBehaviour
    {
        void Update()
        {
            foreach (EZAnimation animation in _running.ToArray())
            {
                if (_running.Contains(animation))
                {
                    animation.Step(Time.deltaTime);
                }
            }
        }
    }
}

/// <summary>
/// Animates one Vector3 of an object's transform (AnimatePosition, AnimateScale): To and By start from
/// the value it has when the animation begins, FromTo from the given start.
/// </summary>
public abstract class EZVector3Animation<T> : EZAnimation where T : EZVector3Animation<T>, new()
{
    ANIM_MODE _mode;
    Vector3 _start;
    Vector3 _value;
    Vector3 _end;

    protected abstract Vector3 Get(Transform transform);

    protected abstract void Set(Transform transform, Vector3 value);

    public static T Do(GameObject target, ANIM_MODE mode, Vector3 dest, Interpolator interpolator, float duration, float delay, EB.Action<EZAnimation> onStart = null, EB.Action<EZAnimation> onDone = null)
    {
        return Do(target, mode, new T().Get(target.transform), dest, interpolator, duration, delay, onStart, onDone);
    }

    public static T Do(GameObject target, ANIM_MODE mode, Vector3 start, Vector3 dest, Interpolator interpolator, float duration, float delay, EB.Action<EZAnimation> onStart = null, EB.Action<EZAnimation> onDone = null)
    {
        T animation = new T();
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
            _start = Get(subject.transform);
        }
        _end = _mode == ANIM_MODE.By ? _start + _value : _value;
    }

    protected override void Apply(float eased)
    {
        Set(subject.transform, _start + (_end - _start) * eased);
    }
}
