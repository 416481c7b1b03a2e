using UnityEngine;

/// <summary>
/// Animates an object's local scale (see EZAnimation).
/// </summary>
public class AnimateScale : EZVector3Animation<AnimateScale>
{
    protected override Vector3 Get(Transform transform)
    {
        return transform.localScale;
    }

    protected override void Set(Transform transform, Vector3 value)
    {
        transform.localScale = value;
    }
}
