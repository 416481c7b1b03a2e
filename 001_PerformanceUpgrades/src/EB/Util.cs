using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EB
{
    /// <summary>
    /// Look-ups in an object tree by child name and component type, plus small conversions.
    /// A search covers the given object and everything below it, depth first in child order, and
    /// also finds inactive objects. Names match exactly in the *ExactMatch look-ups and the ones
    /// given exactMatch = true; otherwise a name matches when it contains the given text.
    /// A null root finds nothing.
    /// </summary>
    public static class Util
    {
        #region Objects by name

        public static GameObject GetObjectExactMatch(this GameObject root, string name)
        {
            return GetObject(root, name, true);
        }

        public static GameObject GetObject(GameObject root, string name, bool exactMatch = false)
        {
            if (root == null)
            {
                return null;
            }
            foreach (Transform t in Walk(root.transform))
            {
                if (NameMatches(t, name, exactMatch))
                {
                    return t.gameObject;
                }
            }
            return null;
        }

        public static GameObject[] GetObjects(GameObject root, string name)
        {
            return FindObjects(root, name, false);
        }

        public static GameObject[] GetObjectsExactMatch(GameObject root, string name)
        {
            return FindObjects(root, name, true);
        }

        /// <summary>
        /// The direct children whose name starts with prefix, ordered by name.
        /// </summary>
        public static List<GameObject> GetSortedChildren(this GameObject parent, string prefix)
        {
            List<GameObject> children = new List<GameObject>();
            if (parent == null)
            {
                return children;
            }
            Transform t = parent.transform;
            for (int i = 0; i < t.childCount; i++)
            {
                GameObject child = t.GetChild(i).gameObject;
                if (child.name.StartsWith(prefix, StringComparison.Ordinal))
                {
                    children.Add(child);
                }
            }
            children.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
            return children;
        }

        #endregion

        #region Components

        /// <summary>
        /// The first T on root or below it.
        /// </summary>
        public static T FindComponent<T>(this GameObject root) where T : Component
        {
            return FindComponent(root, typeof(T)) as T;
        }

        public static Component FindComponent(GameObject root, Type type)
        {
            if (root == null)
            {
                return null;
            }
            foreach (Transform t in Walk(root.transform))
            {
                Component c = t.GetComponent(type);
                if (c != null)
                {
                    return c;
                }
            }
            return null;
        }

        /// <summary>
        /// The first T that sits on an object named exactly name, on root or below it.
        /// </summary>
        public static T FindComponent<T>(this GameObject root, string name) where T : Component
        {
            if (root == null)
            {
                return null;
            }
            foreach (Transform t in Walk(root.transform))
            {
                if (NameMatches(t, name, true))
                {
                    T c = t.GetComponent<T>();
                    if (c != null)
                    {
                        return c;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The first T on or below an object named exactly name, on root or below it.
        /// </summary>
        public static T FindComponentUnder<T>(this GameObject root, string name) where T : Component
        {
            if (root == null)
            {
                return null;
            }
            foreach (Transform t in Walk(root.transform))
            {
                if (NameMatches(t, name, true))
                {
                    T c = FindComponent<T>(t.gameObject);
                    if (c != null)
                    {
                        return c;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The first T on go or on one of its parents, nearest first.
        /// </summary>
        public static T FindComponentUpwards<T>(this GameObject go) where T : Component
        {
            for (Transform t = go != null ? go.transform : null; t != null; t = t.parent)
            {
                T c = t.GetComponent<T>();
                if (c != null)
                {
                    return c;
                }
            }
            return null;
        }

        /// <summary>
        /// Every T on root and below it.
        /// </summary>
        public static T[] FindAllComponents<T>(this GameObject root) where T : Component
        {
            return FindNestedComponents<T>(root).ToArray();
        }

        public static List<T> FindNestedComponents<T>(GameObject root) where T : Component
        {
            List<T> found = new List<T>();
            if (root == null)
            {
                return found;
            }
            foreach (Transform t in Walk(root.transform))
            {
                found.AddRange(t.GetComponents<T>());
            }
            return found;
        }

        #endregion

        #region Points in a frame given by forward and up

        public static Vector3 TransformPoint(Vector3 forward, Vector3 up, Vector3 position, Vector3 localPoint)
        {
            return position + Quaternion.LookRotation(forward, up) * localPoint;
        }

        public static Vector3 InverseTransformPoint(Vector3 forward, Vector3 up, Vector3 position, Vector3 worldPoint)
        {
            return InverseTransformPoint(Quaternion.LookRotation(forward, up), position, worldPoint);
        }

        public static Vector3 InverseTransformPoint(Quaternion rotation, Vector3 position, Vector3 worldPoint)
        {
            return Quaternion.Inverse(rotation) * (worldPoint - position);
        }

        #endregion

        #region Values

        public static T[] GetEnumValues<T>()
        {
            return (T[])Enum.GetValues(typeof(T));
        }

        /// <summary>
        /// Parses an enum value by name, ignoring case; throws when the name is not one of T's.
        /// </summary>
        public static T GetEnumValueFromString<T>(string value)
        {
            return (T)Enum.Parse(typeof(T), value, true);
        }

        public static bool FloatEquals(float a, float b, float epsilon)
        {
            return Math.Abs(a - b) <= epsilon;
        }

        /// <summary>
        /// The numbers of a parsed JSON list as ints; a null list gives an empty array.
        /// </summary>
        public static int[] GetIntArray(ArrayList list)
        {
            if (list == null)
            {
                return new int[0];
            }
            int[] values = new int[list.Count];
            for (int i = 0; i < list.Count; i++)
            {
                values[i] = Convert.ToInt32(list[i]);
            }
            return values;
        }

        /// <summary>
        /// The numbers of a parsed JSON list as floats; a null list gives an empty array.
        /// </summary>
        public static float[] GetFloatArray(ArrayList list)
        {
            if (list == null)
            {
                return new float[0];
            }
            float[] values = new float[list.Count];
            for (int i = 0; i < list.Count; i++)
            {
                values[i] = Convert.ToSingle(list[i]);
            }
            return values;
        }

        #endregion

        private static GameObject[] FindObjects(GameObject root, string name, bool exactMatch)
        {
            List<GameObject> found = new List<GameObject>();
            if (root != null)
            {
                foreach (Transform t in Walk(root.transform))
                {
                    if (NameMatches(t, name, exactMatch))
                    {
                        found.Add(t.gameObject);
                    }
                }
            }
            return found.ToArray();
        }

        private static bool NameMatches(Transform t, string name, bool exactMatch)
        {
            return exactMatch ? t.name == name : t.name.Contains(name);
        }

        /// <summary>
        /// root, then each child's subtree in child order.
        /// </summary>
        private static IEnumerable<Transform> Walk(Transform root)
        {
            Stack<Transform> pending = new Stack<Transform>();
            pending.Push(root);
            while (pending.Count > 0)
            {
                Transform t = pending.Pop();
                yield return t;
                for (int i = t.childCount - 1; i >= 0; i--)
                {
                    pending.Push(t.GetChild(i));
                }
            }
        }
    }
}
