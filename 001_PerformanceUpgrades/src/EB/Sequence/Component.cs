using System;
using System.Collections.Generic;
using UnityEngine;

namespace EB.Sequence
{
    /// <summary>
    /// Runs sequence actions in the scene (their coroutines run on it) and hands the scene events
    /// that code fires to the code that listens for them by name.
    /// </summary>
    public class Component : MonoBehaviour
    {
        private static readonly Dictionary<string, List<EB.Action<GameObject, object>>> _listeners =
            new Dictionary<string, List<EB.Action<GameObject, object>>>();

        /// <summary>
        /// From now on handler is called for each event named eventName, with the object the event
        /// was fired on (null for a scene-wide one) and the event's data: the name itself for a
        /// game event, the GenericGameEventTarget for a generic one.
        /// </summary>
        public static void AddListener(string eventName, EB.Action<GameObject, object> handler)
        {
            List<EB.Action<GameObject, object>> handlers;
            if (!_listeners.TryGetValue(eventName, out handlers))
            {
                handlers = new List<EB.Action<GameObject, object>>();
                _listeners[eventName] = handlers;
            }
            handlers.Add(handler);
        }

        public static void RemoveListener(string eventName, EB.Action<GameObject, object> handler)
        {
            List<EB.Action<GameObject, object>> handlers;
            if (_listeners.TryGetValue(eventName, out handlers))
            {
                handlers.Remove(handler);
            }
        }

        /// <summary>
        /// Fires the event named eventName on target as each of the given event kinds.
        /// </summary>
        public static void Activate(GameObject target, string eventName, params Type[] eventTypes)
        {
            foreach (Type eventType in eventTypes)
            {
                Runtime.Event.Activate(target, eventName, eventType);
            }
        }

        internal static void Notify(string eventName, GameObject target, object data)
        {
            List<EB.Action<GameObject, object>> handlers;
            if (eventName == null || !_listeners.TryGetValue(eventName, out handlers))
            {
                return;
            }
            // A handler may add or remove listeners.
            foreach (EB.Action<GameObject, object> handler in handlers.ToArray())
            {
                handler(target, data);
            }
        }
    }
}
