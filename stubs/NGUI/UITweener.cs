// Stand-in for the NGUI toolkit: UITweener, the base of the tweens. While enabled it moves its factor
// from 0 to 1 (or back) over its duration, in Update with Time.deltaTime, has the tween apply it, and
// when a one-way run ends it disables itself and calls onFinished.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
    public enum Style
    {
        Once,
        Loop,
        PingPong,
    }

    // The tween whose onFinished is running.
    public static UITweener current;

    private float _factor;
    private bool _forward = true;

    public Style style = Style.Once;
    public float duration = 1f;
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    // Factor change per second, negative when playing in reverse.
    public float amountPerDelta
    {
        get
        {
            float amount = duration > 0f ? 1f / duration : 1000f;
            return _forward ? amount : -amount;
        }
    }

    public float tweenFactor
    {
        get { return _factor; }
        set { _factor = Mathf.Clamp01(value); }
    }

    void Update()
    {
        _factor += amountPerDelta * Time.deltaTime;
        if (style == Style.Loop)
        {
            if (_factor > 1f)
            {
                _factor -= (float)System.Math.Floor(_factor);
            }
        }
        else if (style == Style.PingPong)
        {
            if (_factor > 1f)
            {
                _factor = 1f - (_factor - (float)System.Math.Floor(_factor));
                _forward = !_forward;
            }
            else if (_factor < 0f)
            {
                _factor = -_factor;
                _factor -= (float)System.Math.Floor(_factor);
                _forward = !_forward;
            }
        }

        if (style == Style.Once && (duration == 0f || _factor > 1f || _factor < 0f))
        {
            _factor = Mathf.Clamp01(_factor);
            Sample(_factor, true);
            enabled = false;
            if (current == null)
            {
                current = this;
                EventDelegate.Execute(onFinished);
                current = null;
            }
        }
        else
        {
            Sample(_factor, false);
        }
    }

    public void Sample(float factor, bool isFinished)
    {
        OnUpdate(Mathf.Clamp01(factor), isFinished);
    }

    protected abstract void OnUpdate(float factor, bool isFinished);

    public void Play()
    {
        Play(true);
    }

    // Runs the tween towards to (forward) or back towards from, from where it is now.
    public void Play(bool forward)
    {
        _forward = forward;
        enabled = true;
    }

    public void PlayForward()
    {
        Play(true);
    }

    public void PlayReverse()
    {
        Play(false);
    }

    public void ResetToBeginning()
    {
        _factor = _forward ? 0f : 1f;
        Sample(_factor, false);
    }

    public void AddOnFinished(EventDelegate del)
    {
        EventDelegate.Add(onFinished, del);
    }

    public void AddOnFinished(EventDelegate.Callback del)
    {
        EventDelegate.Add(onFinished, del);
    }

    public void RemoveOnFinished(EventDelegate del)
    {
        EventDelegate.Remove(onFinished, del);
    }

    // The tween of this type on the object (added if missing), set to run forward once from the start.
    public static T Begin<T>(GameObject go, float duration) where T : UITweener, new()
    {
        T comp = go.GetComponent<T>();
        if (comp == null)
        {
            comp = go.AddComponent<T>();
        }
        comp._factor = 0f;
        comp._forward = true;
        comp.duration = duration;
        comp.style = Style.Once;
        comp.enabled = true;
        return comp;
    }
}
