using UnityEngine;

/// <summary>
/// Moves its object to where the target is (world position), when asked to Reposition: used once
/// layout groups have placed the target.
/// </summary>
public class MatchWidgetPosition : MonoBehaviour
{
    public Transform target;

    public void Reposition()
    {
        if (target != null)
        {
            transform.position = target.position;
        }
    }
}
