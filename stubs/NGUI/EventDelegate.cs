// Stand-in for the NGUI toolkit: EventDelegate, a callback held in a list and called by the toolkit.
using System.Collections.Generic;

public class EventDelegate
{
    public delegate void Callback();

    private Callback _callback;

    public bool oneShot;

    public EventDelegate(Callback call)
    {
        _callback = call;
    }

    public bool isValid { get { return _callback != null; } }

    public void Execute()
    {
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
