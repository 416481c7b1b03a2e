using UnityEngine;

/// <summary>
/// What the race's director (cinematics, drift resets) asks of the gameplay camera: an object to
/// look at with an offset, and whether the director's timeline is paused.
/// </summary>
public static class DirectorInformation
{
    public enum LookAtOffsetType
    {
        NO_OFFSET,
        LOCAL_OFFSET,
        WORLD_OFFSET
    }

    public static bool Paused;
    public static bool LookAtEnabled;
    public static GameObject LookAtObject;
    public static Vector3 LookAtOffset;
    public static Vector3 LocalRotationOffset;
    public static LookAtOffsetType OffsetType = LookAtOffsetType.NO_OFFSET;
}
