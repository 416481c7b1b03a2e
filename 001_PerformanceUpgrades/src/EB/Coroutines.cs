using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EB
{
    /// <summary>
    /// Coroutines and timed callbacks for code that has no MonoBehaviour of its own: they run on a
    /// hidden object made on first use that lives for the whole run.
    /// </summary>
    public static class Coroutines
    {
        class Host : MonoBehaviour
        {
        }

        static Host _host;
        static readonly Queue<System.Action<System.Action>> _steps = new Queue<System.Action<System.Action>>();
        static bool _stepRunning;

        static Host Instance
        {
            get
            {
                if (_host == null)
                {
                    GameObject go = new GameObject("EB.Coroutines");
                    Object.DontDestroyOnLoad(go);
                    _host = go.AddComponent<Host>();
                }
                return _host;
            }
        }

        public static Coroutine Run(IEnumerator routine)
        {
            return Instance.StartCoroutine(routine);
        }

        public static Coroutine NextFrame(Action action)
        {
            return WaitFrames(1, action);
        }

        public static Coroutine WaitFrames(int frames, Action action)
        {
            return Run(AfterFrames(frames, action));
        }

        public static Coroutine EndOfFrame(Action action)
        {
            return Run(AtEndOfFrame(action));
        }

        /// <summary>Calls action once the given milliseconds of real time have passed.</summary>
        public static Coroutine SetTimeout(Action action, int milliseconds)
        {
            return Run(AfterTime(action, milliseconds / 1000f));
        }

        /// <summary>
        /// Runs steps one at a time in the order given: each gets a callback to call when it is
        /// done, and the next starts on the frame after that.
        /// </summary>
        public static void SafeExec(System.Action<System.Action> step)
        {
            _steps.Enqueue(step);
            if (!_stepRunning)
            {
                RunNextStep();
            }
        }

        static void RunNextStep()
        {
            if (_steps.Count == 0)
            {
                _stepRunning = false;
                return;
            }

            _stepRunning = true;
            bool done = false;
            _steps.Dequeue()(delegate
            {
                if (!done)
                {
                    done = true;
                    NextFrame(RunNextStep);
                }
            });
        }

        static IEnumerator AfterFrames(int frames, Action action)
        {
            for (int i = 0; i < frames; ++i)
            {
                yield return null;
            }
            action();
        }

        static IEnumerator AtEndOfFrame(Action action)
        {
            yield return new WaitForEndOfFrame();
            action();
        }

        static IEnumerator AfterTime(Action action, float seconds)
        {
            float end = UnityEngine.Time.realtimeSinceStartup + seconds;
            while (UnityEngine.Time.realtimeSinceStartup < end)
            {
                yield return null;
            }
            action();
        }
    }
}
