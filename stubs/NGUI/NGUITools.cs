// Stand-in for the NGUI toolkit: NGUITools, helpers to add, find, (de)activate and destroy UI objects.
using System.Collections.Generic;
using UnityEngine;

public static class NGUITools
{
    // A copy of the prefab as the parent's child, at the parent's origin, on the parent's layer.
    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        GameObject go = Object.Instantiate(prefab);
        if (go != null && parent != null)
        {
            Transform t = go.transform;
            t.SetParent(parent.transform, false);
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one;
            go.layer = parent.layer;
        }
        return go;
    }

    // Takes the object out of its parent at once (so a grid no longer counts it) and destroys it.
    public static void Destroy(Object obj)
    {
        if (obj == null)
        {
            return;
        }
        Transform t = obj as Transform;
        if (t != null)
        {
            obj = t.gameObject;
        }
        GameObject go = obj as GameObject;
        if (go != null)
        {
            go.transform.SetParent(null, true);
        }
        Object.Destroy(obj);
    }

    public static void SetActive(GameObject go, bool state)
    {
        if (go != null)
        {
            go.SetActive(state);
        }
    }

    public static void SetActiveChildren(GameObject go, bool state)
    {
        if (go == null)
        {
            return;
        }
        Transform t = go.transform;
        for (int i = 0; i < t.childCount; ++i)
        {
            t.GetChild(i).gameObject.SetActive(state);
        }
    }

    public static bool GetActive(GameObject go)
    {
        return go != null && go.activeInHierarchy;
    }

    public static bool GetActive(Behaviour mb)
    {
        return mb != null && mb.enabled && mb.gameObject.activeInHierarchy;
    }

    // The object's children in order, leaving out inactive ones when activeOnly.
    internal static List<Transform> GetChildren(Transform t, bool activeOnly)
    {
        List<Transform> list = new List<Transform>();
        for (int i = 0; i < t.childCount; ++i)
        {
            Transform child = t.GetChild(i);
            if (!activeOnly || child.gameObject.activeSelf)
            {
                list.Add(child);
            }
        }
        return list;
    }

    // The nearest component of the type on the object or above it.
    public static T FindInParents<T>(GameObject go) where T : Component
    {
        if (go == null)
        {
            return null;
        }
        for (Transform t = go.transform; t != null; t = t.parent)
        {
            T comp = t.GetComponent<T>();
            if (comp != null)
            {
                return comp;
            }
        }
        return null;
    }
}
