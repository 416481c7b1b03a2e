using System;
using UnityEngine;

namespace EB.Sequence.Runtime
{
    /// <summary>
    /// A kind of scene event. Each kind reads the event's name from the data it is fired with;
    /// firing hands target and data to the listeners of that name (Component.AddListener).
    /// </summary>
    public abstract class Event
    {
        protected abstract string GetName(object data);

        public static void Activate(GameObject target, object data, Type eventType)
        {
            Event kind = (Event)Activator.CreateInstance(eventType);
            Component.Notify(kind.GetName(data), target, data);
        }
    }
}
