using UnityEngine;

/// <summary>
/// Moves this object onto a target's position (plus offset), e.g. after an AlignUIElements group
/// has moved the target.
/// </summary>
public class MatchWidgetPosition : MonoBehaviour
{
    public Transform target;
    public Vector3 offset;

    public void Reposition()
    {
        if (target == null)
        {
            return;
        }
        transform.position = target.position;
        transform.localPosition += offset;
    }
}
