// Stand-in for the Unity engine: what Object.Instantiate does. It copies the GameObject tree with new components
// of the same types and copies their serialized fields (public or [SerializeField], not [NonSerialized]; for the
// stand-ins' own types every field), deep for arrays, lists, [Serializable] classes and AnimationCurves;
// references to objects inside the copied tree are pointed at their copies. The copy is a scene object and gets
// Awake/OnEnable. Also what the serializer gives a new component (FillSerialized, for AddComponent): no serialized
// array, list or [Serializable] class field is null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class ObjectCopier
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        /// <summary>
        /// Copies and filled-in defaults stop at this many levels of nesting, while Unity's
        /// serializer stops at 10.
        /// </summary>
        const int MaxDepth = 7;

        internal static Object Instantiate(Object original)
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null) return CopyAsset(original);
            Transform st = source.transform;
            return Instantiate(original, st.position, st.rotation);
        }

        internal static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null) return CopyAsset(original);

            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(source.transform, null, map);
            copy.name = source.name + "(Clone)";
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                Component from = pair.Key as Component;
                if (from != null && !(from is Transform)) CopyFields(from, (Component)pair.Value, map);
            }
            FrameLoop.MoveToScene(copy);
            FrameLoop.RefreshTree(copy);
            Object result;
            map.TryGetValue(original, out result);
            return result;
        }

        static GameObject CopyTree(Transform source, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject from = source.gameObject;
            GameObject go = new GameObject(from.name, false);
            go._activeSelf = from._activeSelf;
            go.layer = from.layer;
            go.tag = from.tag;
            go.isStatic = from.isStatic;
            go.hideFlags = from.hideFlags;
            Transform t = go.transform;
            t.localPosition = source.localPosition;
            t.localRotation = source.localRotation;
            t.localScale = source.localScale;
            if (parent != null)
            {
                t._parent = parent;
                parent._children.Add(t);
            }
            map[from] = go;
            map[source] = t;
            foreach (Component c in from._components)
            {
                if (c is Transform || c._destroyed) continue;
                Component nc = (Component)Activator.CreateInstance(c.GetType(), true);
                Behaviour b = nc as Behaviour;
                if (b != null) b._enabled = ((Behaviour)c)._enabled;
                nc._gameObject = go;
                go._components.Add(nc);
                map[c] = nc;
            }
            foreach (Transform child in source._children) CopyTree(child, t, map);
            return go;
        }

        // A non-GameObject asset (material, text …): a new object of its type with its fields copied.
        static Object CopyAsset(Object original)
        {
            Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
            CopyFields(original, copy, new Dictionary<Object, Object>());
            copy.name = original.name + "(Clone)";
            return copy;
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour)
                 && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                bool standIn = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(Flags))
                {
                    if (!IsSerialized(f, standIn)) continue;
                    object value;
                    if (TryCopy(f.GetValue(from), f.FieldType, map, 0, out value)) f.SetValue(to, value);
                }
            }
        }

        // The serialized fields left null get an empty array or list, or a new instance of the class (filled the
        // same way).
        internal static void FillSerialized(object o, int depth)
        {
            for (Type t = o.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour)
                 && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Flags))
                {
                    if (!IsSerialized(f, false) || f.GetValue(o) != null) continue;
                    Type type = f.FieldType;
                    object value = null;
                    if (type.IsArray && type.GetArrayRank() == 1) value = Array.CreateInstance(type.GetElementType(), 0);
                    else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) value = Activator.CreateInstance(type);
                    else if (depth < MaxDepth && type.IsClass && type.Assembly != typeof(object).Assembly && !typeof(Object).IsAssignableFrom(type)
                             && !typeof(Delegate).IsAssignableFrom(type) && type.IsDefined(typeof(SerializableAttribute), false)
                             && type.GetConstructor(Type.EmptyTypes) != null)
                    {
                        value = Activator.CreateInstance(type);
                        FillSerialized(value, depth + 1);
                    }
                    if (value != null) f.SetValue(o, value);
                }
            }
        }

        static bool IsSerialized(FieldInfo f, bool standIn)
        {
            if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
            if (typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
            return standIn || f.IsPublic || f.IsDefined(typeof(SerializeField), false);
        }

        static bool TryCopy(object value, Type declared, Dictionary<Object, Object> map, int depth, out object copy)
        {
            copy = value;
            // A null field stays null in the copy. Unity's serializer gives a null [Serializable]
            // class field a new instance and a null array or list an empty one.
            if (value == null) return true;
            Object uo = value as Object;
            if (uo != null)
            {
                Object mapped;
                if (map.TryGetValue(uo, out mapped)) copy = mapped;
                return true;
            }
            // This copies the value's own runtime type. Without [SerializeReference], Unity
            // serializes a field by its declared type, so a derived instance comes back as the
            // base class.
            Type type = value.GetType();
            if (type.IsValueType || value is string) return true;
            AnimationCurve curve = value as AnimationCurve;
            if (curve != null)
            {
                copy = new AnimationCurve(curve.keys);
                return true;
            }
            if (depth >= MaxDepth) return false;
            Array array = value as Array;
            if (array != null)
            {
                Type element = type.GetElementType();
                Array a = Array.CreateInstance(element, array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    object item;
                    if (TryCopy(array.GetValue(i), element, map, depth + 1, out item)) a.SetValue(item, i);
                }
                copy = a;
                return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type element = type.GetGenericArguments()[0];
                IList list = (IList)Activator.CreateInstance(type);
                foreach (object o in (IList)value)
                {
                    object item;
                    list.Add(TryCopy(o, element, map, depth + 1, out item) ? item : null);
                }
                copy = list;
                return true;
            }
            if (type.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(type)
                && type.GetConstructor(Type.EmptyTypes) != null)
            {
                object o = Activator.CreateInstance(type);
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(Flags))
                    {
                        if (!IsSerialized(f, false)) continue;
                        object item;
                        if (TryCopy(f.GetValue(value), f.FieldType, map, depth + 1, out item)) f.SetValue(o, item);
                    }
                }
                copy = o;
                return true;
            }
            return false;
        }
    }
}
