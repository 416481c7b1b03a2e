// Stand-in for the NGUI toolkit: UIEventListener, the per-object event handlers that UICamera's
// events (sent as OnClick, OnPress, OnDragStart, OnDrag, OnDragEnd messages) call.
using UnityEngine;

public class UIEventListener : MonoBehaviour
{
    public EB.Action<GameObject> onClick;
    public EB.Action<GameObject, bool> onPress;
    public EB.Action<GameObject> onDragStart;
    public EB.Action<GameObject, Vector2> onDrag;
    public EB.Action<GameObject> onDragEnd;

    void OnClick() { if (onClick != null) onClick(gameObject); }
    void OnPress(bool isPressed) { if (onPress != null) onPress(gameObject, isPressed); }
    void OnDragStart() { if (onDragStart != null) onDragStart(gameObject); }
    void OnDrag(Vector2 delta) { if (onDrag != null) onDrag(gameObject, delta); }
    void OnDragEnd() { if (onDragEnd != null) onDragEnd(gameObject); }

    public static UIEventListener Get(GameObject go)
    {
        UIEventListener listener = go.GetComponent<UIEventListener>();
        if (listener == null)
        {
            listener = go.AddComponent<UIEventListener>();
        }
        return listener;
    }
}
