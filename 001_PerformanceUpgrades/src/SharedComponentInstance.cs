using UnityEngine;

/// <summary>
/// A place in a view that holds a copy of a shared component (prefab): the copy is made under
/// this object when it wakes.
/// </summary>
public class SharedComponentInstance : MonoBehaviour
{
    public GameObject prefab;

    void Awake()
    {
        if (prefab != null)
        {
            GameObject copy = (GameObject)Instantiate(prefab);
            copy.name = prefab.name;
            copy.transform.SetParent(transform, false);
        }
    }
}
