using UnityEngine;

/// <summary>
/// Authoring data: the buildings a road segment is lined with.
/// </summary>
public class BuildingSet : MonoBehaviour
{
    public Building[] buildings = new Building[0];
}
