// Stand-in for the Unity engine: UnityEngine.Object, the base of every engine object. A destroyed object
// compares equal to null and converts to false, as in the engine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61
    }

    public class Object
    {
        static int _nextId;

        internal bool _destroyed;
        internal string _name = "";
        readonly int _instanceId = ++_nextId;

        public HideFlags hideFlags { get; set; }

        public string name
        {
            get { return GetName(); }
            set { SetName(value); }
        }

        internal virtual string GetName() { return _name; }
        internal virtual void SetName(string value) { _name = value ?? ""; }

        public int GetInstanceID() { return _instanceId; }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o._destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return !IsNull(o); }

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object)) return false;
            return this == (Object)other;
        }

        public override int GetHashCode() { return _instanceId; }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        // Copies the object (a GameObject with its whole tree, or a component with its GameObject's tree).
        public static Object Instantiate(Object original) { return ObjectCopier.Instantiate(original); }

        public static T Instantiate<T>(T original) where T : Object { return (T)ObjectCopier.Instantiate(original); }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return ObjectCopier.Instantiate(original, position, rotation);
        }

        // Destroyed at the end of the frame (or after t seconds).
        public static void Destroy(Object obj, float t) { FrameLoop.QueueDestroy(obj, t); }

        public static void Destroy(Object obj) { FrameLoop.QueueDestroy(obj, 0f); }

        /// <summary>
        /// allowDestroyingAssets is ignored, so assets are destroyed like scene objects. Unity
        /// refuses to destroy assets unless it is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { FrameLoop.DestroyNow(obj); }

        public static void DestroyImmediate(Object obj) { FrameLoop.DestroyNow(obj); }

        /// <summary>
        /// Any object of a tree marks the tree's root. Unity applies this only to root GameObjects
        /// and their components, and warns otherwise.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if (go == null && target is Component) go = ((Component)target).gameObject;
            if (go != null) go.transform.root.gameObject._dontDestroyOnLoad = true;
        }

        public static Object FindObjectOfType(Type type)
        {
            foreach (Object o in FrameLoop.FindObjects(type, false)) return o;
            return null;
        }

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

        public static Object[] FindObjectsOfType(Type type)
        {
            List<Object> found = FrameLoop.FindObjects(type, false);
            Array result = Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++) result.SetValue(found[i], i);
            return result as Object[] ?? found.ToArray();
        }

        public static T[] FindObjectsOfType<T>() where T : Object { return FrameLoop.FindObjects(typeof(T), false).ConvertAll(o => (T)o).ToArray(); }
    }
}
