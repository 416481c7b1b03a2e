using UnityEngine;

/// <summary>
/// A tappable element: its click target is the object with the BoxCollider at or below it.
/// Disabled, the collider is off and taps do not reach it.
/// </summary>
public class BasicInputHandler : MonoBehaviour
{
    BoxCollider _collider;

    protected BoxCollider ClickCollider
    {
        get
        {
            if (_collider == null)
            {
                // Found also while the handler is hidden (a banner wires its handlers before it first shows).
                BoxCollider[] colliders = GetComponentsInChildren<BoxCollider>(true);
                _collider = colliders.Length > 0 ? colliders[0] : null;
            }
            return _collider;
        }
    }

    /// <summary>
    /// The event listener of the click target (null when there is no collider).
    /// </summary>
    public UIEventListener EventListener
    {
        get { return ClickCollider != null ? UIEventListener.Get(ClickCollider.gameObject) : null; }
    }

    public virtual void SetEnabled(bool isEnabled)
    {
        if (ClickCollider != null)
        {
            ClickCollider.enabled = isEnabled;
        }
    }
}
