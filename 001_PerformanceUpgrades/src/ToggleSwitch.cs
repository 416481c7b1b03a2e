using UnityEngine;

/// <summary>
/// An on/off switch that flips when its collider is tapped; children "On" and "Off" hold the look
/// of each state.
/// </summary>
public class ToggleSwitch : MonoBehaviour
{
    bool _state;

    public bool ToggleState
    {
        get { return _state; }
    }

    void Awake()
    {
        BoxCollider box = GetComponentInChildren<BoxCollider>();
        if (box != null)
        {
            UIEventListener.Get(box.gameObject).onClick += delegate(GameObject go)
            {
                _state = !_state;
                RefreshAlignment();
            };
        }
        RefreshAlignment();
    }

    /// <summary>
    /// Shows the look of the current state.
    /// </summary>
    public void RefreshAlignment()
    {
        Transform on = transform.Find("On");
        Transform off = transform.Find("Off");
        if (on != null)
        {
            on.gameObject.SetActive(_state);
        }
        if (off != null)
        {
            off.gameObject.SetActive(!_state);
        }
    }
}
