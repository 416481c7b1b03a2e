using UnityEngine;

/// <summary>
/// Authoring data: an object a road node keeps on its centre line, distanceToNode metres along;
/// the road builder instantiates prefab as prop, named id, at position and rotation.
/// </summary>
[System.Serializable]
public class RoadNodeCustomProp
{
    public GameObject prefab;
    public string id;
    public Vector3 position;
    public Quaternion rotation = Quaternion.identity;
    public GameObject prop;
    public float distanceToNode;
}
