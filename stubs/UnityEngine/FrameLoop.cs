// Stand-in for the Unity engine: the player loop. The host (the player program, the tests) calls Step to advance
// one frame: pending Start calls, fixed steps (FixedUpdate, physics, WaitForFixedUpdate), Update, Invoke calls and
// coroutines, animation events, LateUpdate, OnGUI, end-of-frame coroutines, then the objects destroyed in the
// frame. It also holds the scene: every GameObject and component not loaded as an asset.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class FrameLoop
    {
        static readonly List<GameObject> _objects = new List<GameObject>();
        static readonly List<Component> _components = new List<Component>();
        static readonly List<KeyValuePair<Object, float>> _destroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly HashSet<string> _pressedButtons = new HashSet<string>();
        static readonly HashSet<Object> _destroying = new HashSet<Object>();
        internal static bool _inEndOfFrame;

        // Advances one frame of deltaTime seconds (unscaled).
        public static void Step(float deltaTime)
        {
            Time.BeginFrame(deltaTime);
            RunStarts();
            while (Time.NextFixedStep())
            {
                Time._inFixedStep = true;
                try
                {
                    CallAll("FixedUpdate");
                    Physics.Simulate(Time.fixedDeltaTime);
                    CoroutineScheduler.Run(CoroutineScheduler.Wait.FixedUpdate);
                }
                finally
                {
                    Time._inFixedStep = false;
                }
            }
            RunStarts();
            CallAll("Update");
            InvokeScheduler.Run();
            CoroutineScheduler.Run(CoroutineScheduler.Wait.NextFrame);
            Animation.SendEvents();
            CallAll("LateUpdate");
            AudioSource.ReadFilters(Time.unscaledDeltaTime);
            // OnGUI is called once per frame here, while Unity calls it several times a frame,
            // once for each GUI event such as layout, repaint and input.
            CallAll("OnGUI");
            _inEndOfFrame = true;
            try
            {
                CoroutineScheduler.Run(CoroutineScheduler.Wait.EndOfFrame);
            }
            finally
            {
                _inEndOfFrame = false;
            }
            // Objects handed to Destroy are removed only here, so they stay alive through OnGUI
            // and the end-of-frame coroutines; Unity finishes such destruction before rendering,
            // which comes ahead of OnGUI and WaitForEndOfFrame.
            RunDestroyQueue();
            _pressedButtons.Clear();
            Input.EndFrame();
        }

        public static void Run(int frames, float deltaTime)
        {
            for (int i = 0; i < frames; i++) Step(deltaTime);
        }

        // Destroys every object and resets Time and the loop's state (for tests).
        public static void Reset()
        {
            foreach (GameObject go in _objects.ToArray())
            {
                if (go.transform._parent == null) DestroyNow(go);
            }
            _objects.Clear();
            _components.Clear();
            _destroyQueue.Clear();
            _destroying.Clear();
            _pressedButtons.Clear();
            CoroutineScheduler.Reset();
            InvokeScheduler.Reset();
            Resources.ClearCache();
            Physics.Reset();
            Time.Reset();
        }

        // Makes GUI.Button / GUILayout.Button with that label return true in the next frame's OnGUI.
        public static void PressGuiButton(string label) { _pressedButtons.Add(label); }

        internal static bool IsPressed(string label) { return label != null && _pressedButtons.Contains(label); }

        static void RunStarts()
        {
            bool again = true;
            while (again)
            {
                again = false;
                foreach (Component c in _components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb == null || mb._started || mb._destroyed || !mb._awoken || !mb.isActiveAndEnabled) continue;
                    mb._started = true;
                    again = true;
                    ScriptMessages.Call(mb, "Start", null);
                }
            }
        }

        static void CallAll(string message)
        {
            foreach (Component c in _components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null || !mb._started || mb._destroyed || !mb.isActiveAndEnabled) continue;
                MethodInfo m = ScriptMessages.Find(mb.GetType(), message, 0);
                if (m != null) ScriptMessages.Invoke(mb, m, null);
            }
        }

        internal static void AddToScene(GameObject go)
        {
            go._inScene = true;
            _objects.Add(go);
        }

        internal static void Register(Component c) { _components.Add(c); }

        // Brings an object tree loaded as an asset into the scene (when it is parented under a scene object).
        internal static void MoveToScene(GameObject root)
        {
            foreach (GameObject go in Tree(root))
            {
                if (go._inScene) continue;
                AddToScene(go);
                foreach (Component c in go._components) Register(c);
            }
        }

        internal static IEnumerable<GameObject> SceneObjects()
        {
            foreach (GameObject go in _objects.ToArray())
            {
                if (!go._destroyed) yield return go;
            }
        }

        internal static List<Object> FindObjects(Type type, bool includeInactive)
        {
            List<Object> found = new List<Object>();
            if (type.IsAssignableFrom(typeof(GameObject)) && !type.IsAssignableFrom(typeof(Component)))
            {
                foreach (GameObject go in SceneObjects())
                {
                    if (includeInactive || go.activeInHierarchy) found.Add(go);
                }
                return found;
            }
            foreach (Component c in _components.ToArray())
            {
                if (!c._destroyed && type.IsInstanceOfType(c) && (includeInactive || c._gameObject.activeInHierarchy)) found.Add(c);
            }
            return found;
        }

        internal static List<T> SceneComponents<T>() where T : Component
        {
            List<T> found = new List<T>();
            foreach (Component c in _components)
            {
                T t = c as T;
                if (t != null && !c._destroyed && c._gameObject.activeInHierarchy) found.Add(t);
            }
            return found;
        }

        // The object and everything below it, parents before children.
        internal static List<GameObject> Tree(GameObject root)
        {
            List<GameObject> list = new List<GameObject>();
            AddTree(root.transform, list);
            return list;
        }

        static void AddTree(Transform t, List<GameObject> list)
        {
            list.Add(t._gameObject);
            foreach (Transform child in t._children) AddTree(child, list);
        }

        // After an object or one of its parents was switched on or off: Awake, OnEnable, OnDisable as due.
        internal static void RefreshTree(GameObject root)
        {
            foreach (GameObject go in Tree(root))
            {
                if (!go.activeInHierarchy) CoroutineScheduler.StopAllOn(go);
                foreach (Component c in go._components.ToArray()) RefreshComponent(c);
            }
        }

        internal static void RefreshComponent(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb == null || mb._destroyed || !mb._gameObject._inScene) return;
            if (!mb._awoken && mb._gameObject.activeInHierarchy)
            {
                mb._awoken = true;
                ScriptMessages.Call(mb, "Awake", null);
                if (mb._destroyed) return;
            }
            bool live = mb._awoken && mb.isActiveAndEnabled;
            if (live && !mb._onEnableCalled)
            {
                mb._onEnableCalled = true;
                ScriptMessages.Call(mb, "OnEnable", null);
            }
            else if (!live && mb._onEnableCalled)
            {
                mb._onEnableCalled = false;
                ScriptMessages.Call(mb, "OnDisable", null);
            }
        }

        // Sends a message to every script on the object; true if one had the method.
        internal static bool SendMessageTo(GameObject go, string methodName, object value)
        {
            bool received = false;
            if (go == null || !go.activeInHierarchy) return false;
            foreach (Component c in go._components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null || mb._destroyed) continue;
                Type t = mb.GetType();
                MethodInfo m = value != null ? ScriptMessages.Find(t, methodName, 1) ?? ScriptMessages.Find(t, methodName, 0)
                                             : ScriptMessages.Find(t, methodName, 0) ?? ScriptMessages.Find(t, methodName, 1);
                if (m == null) continue;
                received = true;
                object[] args = null;
                if (m.GetParameters().Length == 1)
                {
                    Type p = m.GetParameters()[0].ParameterType;
                    args = new[] { value ?? (p.IsValueType ? Activator.CreateInstance(p) : null) };
                }
                ScriptMessages.Invoke(mb, m, args);
            }
            return received;
        }

        internal static void QueueDestroy(Object obj, float delay)
        {
            if (obj == null) return;
            _destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        static void RunDestroyQueue()
        {
            foreach (KeyValuePair<Object, float> item in _destroyQueue.ToArray())
            {
                if (item.Value > Time.time) continue;
                _destroyQueue.Remove(item);
                DestroyNow(item.Key);
            }
            _objects.RemoveAll(go => go._destroyed);
            _components.RemoveAll(c => c._destroyed);
        }

        // Destroys at once: OnDisable and OnDestroy on the scripts, then the object is gone (equal to null).
        internal static void DestroyNow(Object obj)
        {
            if (obj == null || _destroying.Contains(obj)) return;
            GameObject go = obj as GameObject;
            Component comp = obj as Component;
            if (comp is Transform)
            {
                Debug.LogError("Can't destroy Transform component of '" + comp.name + "'.");
                return;
            }
            _destroying.Add(obj);
            try
            {
                if (go != null)
                {
                    List<GameObject> tree = Tree(go);
                    foreach (GameObject g in tree)
                    {
                        foreach (Component c in g._components.ToArray()) EndScript(c);
                    }
                    if (go.transform._parent != null) go.transform._parent._children.Remove(go.transform);
                    go.transform._parent = null;
                    foreach (GameObject g in tree)
                    {
                        CoroutineScheduler.StopAllOn(g);
                        foreach (Component c in g._components) c._destroyed = true;
                        g._destroyed = true;
                        _objects.Remove(g);
                    }
                    _components.RemoveAll(c => c._destroyed);
                }
                else if (comp != null)
                {
                    EndScript(comp);
                    MonoBehaviour mb = comp as MonoBehaviour;
                    if (mb != null) CoroutineScheduler.StopAll(mb);
                    comp._destroyed = true;
                    if (comp._gameObject != null) comp._gameObject._components.Remove(comp);
                    _components.Remove(comp);
                }
                else
                {
                    obj._destroyed = true;
                }
            }
            finally
            {
                _destroying.Remove(obj);
            }
        }

        static void EndScript(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb == null || mb._destroyed) return;
            if (mb._onEnableCalled)
            {
                mb._onEnableCalled = false;
                ScriptMessages.Call(mb, "OnDisable", null);
            }
            if (mb._awoken) ScriptMessages.Call(mb, "OnDestroy", null);
        }
    }
}
