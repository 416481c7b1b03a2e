// Stand-in for the Unity engine: UnityEngine.MonoBehaviour, the base of every script. The frame loop finds its
// messages (Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnGUI, OnDisable, OnDestroy) by name and
// runs its coroutines and Invoke calls.
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool _awoken;
        internal bool _started;
        internal bool _onEnableCalled;

        public bool useGUILayout { get; set; } = true;

        public static void print(object message) { Debug.Log(message); }

        public Coroutine StartCoroutine(IEnumerator routine) { return CoroutineScheduler.Start(this, routine, null); }

        public Coroutine StartCoroutine(string methodName, object value) { return CoroutineScheduler.StartByName(this, methodName, value); }

        public Coroutine StartCoroutine(string methodName) { return CoroutineScheduler.StartByName(this, methodName, null); }

        public void StopCoroutine(IEnumerator routine) { CoroutineScheduler.Stop(this, routine); }

        public void StopCoroutine(Coroutine routine) { CoroutineScheduler.Stop(this, routine); }

        public void StopCoroutine(string methodName) { CoroutineScheduler.StopByName(this, methodName); }

        public void StopAllCoroutines() { CoroutineScheduler.StopAll(this); }

        public void Invoke(string methodName, float time) { InvokeScheduler.Add(this, methodName, time, -1f); }

        public void InvokeRepeating(string methodName, float time, float repeatRate) { InvokeScheduler.Add(this, methodName, time, repeatRate); }

        public void CancelInvoke() { InvokeScheduler.Cancel(this, null); }

        public void CancelInvoke(string methodName) { InvokeScheduler.Cancel(this, methodName); }

        public bool IsInvoking() { return InvokeScheduler.IsInvoking(this, null); }

        public bool IsInvoking(string methodName) { return InvokeScheduler.IsInvoking(this, methodName); }
    }
}
