/*
 * Turns taps on the object's UI event listener into onClick calls while the button is enabled, and
 * switches the look of its child states. Listen hooks the listener once, either in Awake or later
 * from SetEnabled if the listener was missing at wake. SetEnabled then shows the "Enabled" or the
 * "Disabled" child. The label and badge setters write the first label found under each child,
 * inactive ones included.
 */
using UnityEngine;

/// <summary>
/// The game's shared button: children "Enabled" and "Disabled" hold the look of each state (each
/// with its label), "Badge" a count shown when above zero. onClick gets the taps made while the
/// button is enabled.
/// </summary>
public class SharedComponentButtonInputHandler : BasicInputHandler
{
    public EB.Action<GameObject> onClick;

    bool _enabled = true;
    bool _listening;

    public UIEventListener eventListener
    {
        get { return EventListener; }
    }

    void Awake()
    {
        Listen();
    }

    void Listen()
    {
        UIEventListener listener = EventListener;
        // _listening keeps the handler from being added twice when SetEnabled calls this again.
        if (!_listening && listener != null)
        {
            _listening = true;
            listener.onClick += OnTargetClicked;
        }
    }

    void OnTargetClicked(GameObject go)
    {
        if (_enabled && onClick != null)
        {
            onClick(go);
        }
    }

    public override void SetEnabled(bool isEnabled)
    {
        Listen();
        _enabled = isEnabled;
        base.SetEnabled(isEnabled);
        SetStateActive("Enabled", isEnabled);
        SetStateActive("Disabled", !isEnabled);
    }

    public void SetLabelContents(string text)
    {
        // Without an "Enabled" child, the label is looked up under the button itself.
        SetLabel(FindChild("Enabled") ?? gameObject, text);
    }

    public void SetDisabledLabelContents(string text)
    {
        GameObject disabled = FindChild("Disabled");
        if (disabled != null)
        {
            SetLabel(disabled, text);
        }
    }

    public void SetBadge(long count)
    {
        GameObject badge = FindChild("Badge");
        if (badge == null)
        {
            return;
        }
        // A count of zero or less hides the badge, but its label is still set, for example to "0".
        badge.SetActive(count > 0);
        SetLabel(badge, count.ToString());
    }

    GameObject FindChild(string childName)
    {
        Transform child = transform.Find(childName);
        return child != null ? child.gameObject : null;
    }

    void SetStateActive(string childName, bool active)
    {
        GameObject state = FindChild(childName);
        if (state != null)
        {
            state.SetActive(active);
        }
    }

    static void SetLabel(GameObject holder, string text)
    {
        UILabel[] labels = holder.GetComponentsInChildren<UILabel>(true);
        if (labels.Length > 0)
        {
            labels[0].text = text;
        }
    }
}
