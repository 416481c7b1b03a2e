using UnityEngine;

/// <summary>
/// Animates an object's local position (see EZAnimation).
/// </summary>
public class AnimatePosition : EZVector3Animation<AnimatePosition>
{
    protected override Vector3 Get(Transform transform)
    {
        return transform.localPosition;
    }

    protected override void Set(Transform transform, Vector3 value)
    {
        transform.localPosition = value;
    }
}
