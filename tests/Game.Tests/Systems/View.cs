using System;
using UnityEngine;

namespace SystemsTests
{
    /// <summary>Builds by hand the part of a view a test needs (what a prefab held).</summary>
    public static class View
    {
        /// <summary>A new child of parent with the given components, added in order.</summary>
        public static GameObject Child(GameObject parent, string name, params Type[] components)
        {
            GameObject child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            foreach (Type component in components)
            {
                child.AddComponent(component);
            }
            return child;
        }
    }
}
