// Stand-in for the NGUI toolkit: EventDelegate, a callback held in a list and called by the toolkit: one given in
// code, or a component's method named in the inspector (kept as that component and the method's name).
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class EventDelegate
{
    public delegate void Callback();

    private Callback _callback;

    [SerializeField] MonoBehaviour mTarget;
    [SerializeField] string mMethodName;

    public bool oneShot;

    public EventDelegate()
    {
    }

    public EventDelegate(Callback call)
    {
        _callback = call;
    }

    public EventDelegate(MonoBehaviour target, string methodName)
    {
        mTarget = target;
        mMethodName = methodName;
    }

    public bool isValid { get { return _callback != null || (mTarget != null && !string.IsNullOrEmpty(mMethodName)); } }

    public void Execute()
    {
        if (_callback == null && mTarget != null && !string.IsNullOrEmpty(mMethodName))
        {
            _callback = (Callback)Delegate.CreateDelegate(typeof(Callback), mTarget, mMethodName);
        }
        if (_callback != null)
        {
            _callback();
        }
    }

    // Calls every delegate in the list; one-shot ones are removed after their call.
    public static void Execute(List<EventDelegate> list)
    {
        if (list == null)
        {
            return;
        }
        for (int i = 0; i < list.Count;)
        {
            EventDelegate del = list[i];
            if (del == null)
            {
                // A null entry is taken out of the list here, whereas NGUI's own
                // EventDelegate.Execute steps over null entries and leaves them in place.
                list.RemoveAt(i);
                continue;
            }
            del.Execute();
            if (i >= list.Count || list[i] != del)
            {
                continue;
            }
            if (del.oneShot)
            {
                list.RemoveAt(i);
                continue;
            }
            ++i;
        }
    }

    public static EventDelegate Add(List<EventDelegate> list, Callback callback)
    {
        return Add(list, callback, false);
    }

    public static EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot)
    {
        if (list == null)
        {
            return null;
        }
        foreach (EventDelegate existing in list)
        {
            if (existing != null && existing._callback == callback)
            {
                return existing;
            }
        }
        EventDelegate del = new EventDelegate(callback);
        del.oneShot = oneShot;
        list.Add(del);
        return del;
    }

    public static void Add(List<EventDelegate> list, EventDelegate ev)
    {
        Add(list, ev, ev != null && ev.oneShot);
    }

    public static void Add(List<EventDelegate> list, EventDelegate ev, bool oneShot)
    {
        if (list == null || ev == null || list.Contains(ev))
        {
            return;
        }
        ev.oneShot = oneShot;
        list.Add(ev);
    }

    public static bool Remove(List<EventDelegate> list, EventDelegate ev)
    {
        return list != null && list.Remove(ev);
    }
}
