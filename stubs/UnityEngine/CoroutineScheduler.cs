// Stand-in for the Unity engine: the coroutine scheduler behind MonoBehaviour.StartCoroutine, run by the frame
// loop. A coroutine runs at once up to its first yield; then it waits for what it yielded: the next frame (null or
// anything else), seconds of game time, the end of the frame, the next fixed step, another coroutine or
// IEnumerator (run nested; the caller resumes as soon as it ends) or an AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class CoroutineScheduler
    {
        internal enum Wait { NextFrame, Seconds, EndOfFrame, FixedUpdate, Nested, Async }

        static readonly List<Coroutine> _running = new List<Coroutine>();

        internal static void Reset() { _running.Clear(); }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) return null;
            if (!owner._gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine { _owner = owner, _routine = routine, _methodName = methodName };
            _running.Add(co);
            Advance(co);
            return co;
        }

        internal static Coroutine StartByName(MonoBehaviour owner, string methodName, object value)
        {
            MethodInfo m = ScriptMessages.Find(owner.GetType(), methodName, value != null ? 1 : 0)
                ?? ScriptMessages.Find(owner.GetType(), methodName, value != null ? 0 : 1);
            if (m == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            object[] args = m.GetParameters().Length == 1 ? new[] { value } : null;
            IEnumerator routine = m.Invoke(owner, args) as IEnumerator;
            return Start(owner, routine, methodName);
        }

        internal static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine co in _running.ToArray())
            {
                if (co._owner == (object)owner && co._routine == routine) Finish(co, false);
            }
        }

        internal static void Stop(MonoBehaviour owner, Coroutine routine)
        {
            if (routine != null && routine._owner == (object)owner) Finish(routine, false);
        }

        internal static void StopByName(MonoBehaviour owner, string methodName)
        {
            foreach (Coroutine co in _running.ToArray())
            {
                if (co._owner == (object)owner && co._methodName == methodName) Finish(co, false);
            }
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine co in _running.ToArray())
            {
                if (co._owner == (object)owner) Finish(co, false);
            }
        }

        // Resumes the coroutines waiting on this phase of the frame.
        internal static void Run(Wait phase)
        {
            foreach (Coroutine co in _running.ToArray())
            {
                if (co._done) continue;
                if (co._owner == null || !co._owner._gameObject.activeInHierarchy)
                {
                    Finish(co, false);
                    continue;
                }
                if (IsReady(co, phase)) Advance(co);
            }
        }

        static bool IsReady(Coroutine co, Wait phase)
        {
            int frame = Time.frameCount;
            switch (co._wait)
            {
                case Wait.NextFrame:
                    return phase == Wait.NextFrame && co._lastFrame < frame;
                case Wait.Seconds:
                    return phase == Wait.NextFrame && co._lastFrame < frame && Time.time >= co._resumeAt;
                case Wait.EndOfFrame:
                    return phase == Wait.EndOfFrame && (co._lastFrame < frame || !co._lastInEndOfFrame);
                case Wait.FixedUpdate:
                    return phase == Wait.FixedUpdate;
                case Wait.Async:
                    return phase == Wait.NextFrame && ((AsyncOperation)co._waitingOn).isDone;
                default:
                    return false;
            }
        }

        static void Advance(Coroutine co)
        {
            co._lastFrame = Time.frameCount;
            co._lastInEndOfFrame = FrameLoop._inEndOfFrame;
            bool more;
            try
            {
                more = co._routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (co._done) return;
            if (!more)
            {
                Finish(co, true);
                return;
            }
            object y = co._routine.Current;
            co._waitingOn = null;
            if (y is WaitForSeconds)
            {
                co._wait = Wait.Seconds;
                co._resumeAt = Time.time + ((WaitForSeconds)y)._seconds;
            }
            else if (y is WaitForEndOfFrame) co._wait = Wait.EndOfFrame;
            else if (y is WaitForFixedUpdate) co._wait = Wait.FixedUpdate;
            else if (y is AsyncOperation)
            {
                co._wait = Wait.Async;
                co._waitingOn = y;
            }
            else if (y is Coroutine || y is IEnumerator)
            {
                Coroutine child = y as Coroutine;
                if (child == null)
                {
                    child = new Coroutine { _owner = co._owner, _routine = (IEnumerator)y };
                    _running.Add(child);
                    co._wait = Wait.Nested;
                    child._parent = co;
                    Advance(child);
                    return;
                }
                if (child._done)
                {
                    co._wait = Wait.NextFrame;
                    return;
                }
                co._wait = Wait.Nested;
                co._waitingOn = child;
            }
            else co._wait = Wait.NextFrame;
        }

        // Ends a coroutine; those waiting on it resume at once if it ran to its end.
        static void Finish(Coroutine co, bool completed)
        {
            if (co._done) return;
            co._done = true;
            _running.Remove(co);
            foreach (Coroutine other in _running.ToArray())
            {
                if (other._wait != Wait.Nested || other._done) continue;
                if (other._parent == null && other._waitingOn == co && completed) Advance(other);
            }
            Coroutine parent = co._parent;
            if (parent != null && !parent._done)
            {
                if (completed) Advance(parent); else Finish(parent, false);
            }
        }

        // Stops every coroutine of the scripts on an object that has been switched off or destroyed.
        internal static void StopAllOn(GameObject go)
        {
            foreach (Coroutine co in _running.ToArray())
            {
                if (co._owner != null && (object)co._owner._gameObject == go) Finish(co, false);
            }
        }
    }
}
