// Stand-in for the Unity engine: UnityEngine.GameObject, a named object holding its components (the first is its
// Transform), with active state, tag and layer, and messages sent to its scripts by name. A component it adds
// comes as the engine's serializer makes it: no serialized array, list or [Serializable] class field is null.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal bool _activeSelf = true;
        internal bool _inScene;
        internal bool _dontDestroyOnLoad;
        string _tag = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, true) { }

        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (Type t in components) AddComponent(t);
        }

        internal GameObject(string name, bool inScene)
        {
            _name = name ?? "";
            Transform t = new Transform();
            t._gameObject = this;
            _components.Add(t);
            if (inScene) FrameLoop.AddToScene(this);
        }

        public Transform transform { get { return (Transform)_components[0]; } }

        public GameObject gameObject { get { return this; } }

        /// <summary>
        /// Any number is stored here, while Unity accepts only layers 0 to 31 and logs an error for
        /// any other value.
        /// </summary>
        public int layer { get; set; }

        public bool isStatic { get; set; }

        /// <summary>
        /// Any string is accepted and null becomes "Untagged", while Unity throws when the tag is
        /// not defined in the project's tag list.
        /// </summary>
        public string tag
        {
            get { return _tag; }
            set { _tag = value ?? "Untagged"; }
        }

        public bool CompareTag(string tag) { return _tag == tag; }

        public bool activeSelf { get { return _activeSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = transform; t != null; t = t._parent)
                {
                    if (!t._gameObject._activeSelf) return false;
                }
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            _activeSelf = value;
            FrameLoop.RefreshTree(this);
        }

        public Animation animation { get { return GetComponent<Animation>(); } }

        public void SampleAnimation(AnimationClip clip, float time)
        {
            if (clip != null) clip.SampleAnimation(this, time);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type componentType)
        {
            foreach (object a in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                RequireComponent req = (RequireComponent)a;
                foreach (Type needed in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (needed != null && needed != componentType && GetComponent(needed) == null) AddComponent(needed);
                }
            }
            Component c = (Component)Activator.CreateInstance(componentType, true);
            ObjectCopier.FillSerialized(c, 0);
            AttachComponent(c);
            FrameLoop.RefreshComponent(c);
            return c;
        }

        internal void AttachComponent(Component c)
        {
            c._gameObject = this;
            _components.Add(c);
            if (_inScene) FrameLoop.Register(c);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in _components)
            {
                if (!c._destroyed && type.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component GetComponent(string type)
        {
            foreach (Component c in _components)
            {
                for (Type t = c.GetType(); t != null; t = t.BaseType)
                {
                    if (!c._destroyed && t.Name == type) return c;
                }
            }
            return null;
        }

        public Component[] GetComponents(Type type) { return Collect(type, false, false, true).ToArray(); }

        public T[] GetComponents<T>() { return Cast<T>(Collect(typeof(T), false, false, true)); }

        public Component GetComponentInChildren(Type type)
        {
            List<Component> all = Collect(type, true, false, false);
            return all.Count > 0 ? all[0] : null;
        }

        public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T)); }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive) { return Collect(type, true, includeInactive, false).ToArray(); }

        public Component[] GetComponentsInChildren(Type type) { return GetComponentsInChildren(type, false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive) { return Cast<T>(Collect(typeof(T), true, includeInactive, false)); }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public Component GetComponentInParent(Type type)
        {
            for (Transform t = transform; t != null; t = t._parent)
            {
                if (!t._gameObject.activeInHierarchy) continue;
                Component c = t._gameObject.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }

        public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }

        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            List<Component> found = new List<Component>();
            for (Transform t = transform; t != null; t = t._parent)
            {
                if (includeInactive || t._gameObject.activeInHierarchy) found.AddRange(t._gameObject.Collect(typeof(T), false, false, true));
            }
            return Cast<T>(found);
        }

        public T[] GetComponentsInParent<T>() { return GetComponentsInParent<T>(false); }

        // Components of the type on this object (and its children, depth first); inactive objects are skipped
        // unless asked for, or unless only this object is searched.
        internal List<Component> Collect(Type type, bool children, bool includeInactive, bool selfOnly)
        {
            List<Component> found = new List<Component>();
            CollectInto(found, type, children, includeInactive || selfOnly);
            return found;
        }

        void CollectInto(List<Component> found, Type type, bool children, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (Component c in _components)
            {
                if (!c._destroyed && type.IsInstanceOfType(c)) found.Add(c);
            }
            if (!children) return;
            foreach (Transform child in transform._children.ToArray())
            {
                child._gameObject.CollectInto(found, type, true, includeInactive);
            }
        }

        static T[] Cast<T>(List<Component> list)
        {
            T[] result = new T[list.Count];
            for (int i = 0; i < list.Count; i++) result[i] = (T)(object)list[i];
            return result;
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!FrameLoop.SendMessageTo(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }

        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            bool received = false;
            foreach (GameObject go in FrameLoop.Tree(this))
            {
                if (go.activeInHierarchy && FrameLoop.SendMessageTo(go, methodName, parameter)) received = true;
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
            }
        }

        public void BroadcastMessage(string methodName, object parameter) { BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver); }

        public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver); }

        public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }

        // Finds an active object by name, or by a path of names from a root object ("a/b/c").
        public static GameObject Find(string name)
        {
            if (name == null) return null;
            string path = name.TrimStart('/');
            int slash = path.IndexOf('/');
            foreach (GameObject go in FrameLoop.SceneObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (slash < 0)
                {
                    if (go.name == path) return go;
                }
                else if (go.transform._parent == null && go.name == path.Substring(0, slash))
                {
                    Transform t = go.transform.Find(path.Substring(slash + 1));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
            }
            return null;
        }

        public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            GameObject[] all = FindGameObjectsWithTag(tag);
            return all.Length > 0 ? all[0] : null;
        }

        /// <summary>
        /// A tag that is not defined gives an empty array here, and so null from
        /// FindGameObjectWithTag and FindWithTag. Unity throws instead.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            List<GameObject> found = new List<GameObject>();
            foreach (GameObject go in FrameLoop.SceneObjects())
            {
                if (go.activeInHierarchy && go._tag == tag) found.Add(go);
            }
            return found.ToArray();
        }
    }
}
