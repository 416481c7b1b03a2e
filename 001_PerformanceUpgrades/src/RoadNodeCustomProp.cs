using UnityEngine;

/// <summary>
/// Authoring data: an object a road node keeps on its centre line, distanceToNode metres along.
/// </summary>
[System.Serializable]
public class RoadNodeCustomProp
{
    public GameObject prop;
    public float distanceToNode;
}
