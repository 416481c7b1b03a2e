// Stand-in for the Unity engine: coroutines and the things they wait on (YieldInstruction, Coroutine,
// WaitForSeconds, WaitForEndOfFrame, WaitForFixedUpdate, AsyncOperation).
using System.Collections;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    // A running coroutine; yielding it waits until it has finished.
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour _owner;
        internal IEnumerator _routine;
        internal string _methodName;
        internal Coroutine _parent;
        internal CoroutineScheduler.Wait _wait;
        internal float _resumeAt;
        internal object _waitingOn;
        internal int _lastFrame;
        internal bool _lastInEndOfFrame;
        internal bool _done;

        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;

        public WaitForSeconds(float seconds) { _seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    // Work that finishes later; yielding it waits until isDone.
    public class AsyncOperation : YieldInstruction
    {
        internal bool _isDone;

        public bool isDone { get { return _isDone; } }

        public float progress { get { return _isDone ? 1f : 0f; } }

        public int priority { get; set; }

        public bool allowSceneActivation { get; set; } = true;
    }
}
