// Stand-in for the EventEmitter library: named events whose one-shot listeners are called on the next Emit.
using System;
using System.Collections.Generic;

public class EventEmitter
{
    private readonly Dictionary<string, List<Delegate>> _once = new Dictionary<string, List<Delegate>>();

    // The listener is any delegate without parameters (the game passes its own EB.Action).
    public void Once(string eventName, Delegate listener)
    {
        if (listener == null)
        {
            return;
        }
        List<Delegate> listeners;
        if (!_once.TryGetValue(eventName, out listeners))
        {
            listeners = new List<Delegate>();
            _once[eventName] = listeners;
        }
        listeners.Add(listener);
    }

    public void Emit(string eventName)
    {
        List<Delegate> listeners;
        if (!_once.TryGetValue(eventName, out listeners))
        {
            return;
        }
        _once.Remove(eventName);
        foreach (Delegate listener in listeners)
        {
            listener.DynamicInvoke();
        }
    }
}
