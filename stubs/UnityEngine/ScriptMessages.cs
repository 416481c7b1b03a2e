// Stand-in for the Unity engine: finds a script's message methods (Update, OnEnable, a SendMessage target …) by
// name, public or not, declared on the script's class or a base class.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class ScriptMessages
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static readonly Dictionary<string, MethodInfo> _cache = new Dictionary<string, MethodInfo>();

        // The method with that name and parameter count (-1: any count, fewest first).
        internal static MethodInfo Find(Type type, string name, int parameterCount)
        {
            string key = type.AssemblyQualifiedName + ":" + name + ":" + parameterCount;
            MethodInfo found;
            if (_cache.TryGetValue(key, out found)) return found;
            for (Type t = type; t != null && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(Flags))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition) continue;
                    int count = m.GetParameters().Length;
                    if (parameterCount >= 0 ? count != parameterCount : count > 1) continue;
                    if (found == null || count < found.GetParameters().Length) found = m;
                }
                if (found != null) break;
            }
            _cache[key] = found;
            return found;
        }

        // Calls a message on a script: a thrown exception is logged and the loop goes on; a message that returns an
        // IEnumerator runs as a coroutine.
        internal static bool Call(MonoBehaviour target, string name, object[] args)
        {
            MethodInfo m = Find(target.GetType(), name, args == null ? 0 : args.Length);
            if (m == null) return false;
            Invoke(target, m, args);
            return true;
        }

        internal static void Invoke(MonoBehaviour target, MethodInfo m, object[] args)
        {
            try
            {
                object result = m.Invoke(target, args);
                IEnumerator routine = result as IEnumerator;
                if (routine != null && target._gameObject.activeInHierarchy) CoroutineScheduler.Start(target, routine, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            catch (ArgumentException)
            {
                Debug.LogError("Failed to call function " + m.Name + " of class " + target.GetType().Name + ": the argument does not fit its parameter");
            }
        }
    }

    // Invoke/InvokeRepeating: a script method called by name after a delay of game time.
    internal static class InvokeScheduler
    {
        sealed class Pending
        {
            public MonoBehaviour Owner;
            public string Method;
            public float Due;
            public float Repeat;
            public int Frame;
        }

        static readonly List<Pending> _pending = new List<Pending>();

        internal static void Reset() { _pending.Clear(); }

        internal static void Add(MonoBehaviour owner, string method, float delay, float repeat)
        {
            _pending.Add(new Pending { Owner = owner, Method = method, Due = Time.time + delay, Repeat = repeat, Frame = Time.frameCount });
        }

        internal static void Cancel(MonoBehaviour owner, string method)
        {
            _pending.RemoveAll(p => p.Owner == (object)owner && (method == null || p.Method == method));
        }

        internal static bool IsInvoking(MonoBehaviour owner, string method)
        {
            return _pending.Exists(p => p.Owner == (object)owner && (method == null || p.Method == method));
        }

        internal static void Run()
        {
            foreach (Pending p in _pending.ToArray())
            {
                if (!_pending.Contains(p)) continue;
                if (p.Owner == null)
                {
                    _pending.Remove(p);
                    continue;
                }
                if (Time.time < p.Due || p.Frame >= Time.frameCount) continue;
                if (p.Repeat > 0f) p.Due += p.Repeat; else _pending.Remove(p);
                if (!p.Owner._gameObject.activeInHierarchy) continue;
                MethodInfo m = ScriptMessages.Find(p.Owner.GetType(), p.Method, 0);
                if (m == null)
                {
                    Debug.LogError("Trying to Invoke method: " + p.Owner.GetType().Name + "." + p.Method + " couldn't be called.");
                    continue;
                }
                ScriptMessages.Invoke(p.Owner, m, null);
            }
        }
    }
}
