using UnityEngine;

/// <summary>
/// Put on a tappable object: a tap shows the shared tooltip with this title and description above
/// or below the object, while the widget is enabled.
/// </summary>
public class ToolTip_Widget : MonoBehaviour
{
    public string _titleText;
    public string _descriptionText;
    public bool _enabled = true;
    public ToolTip.CloseMethod CloseMethod = ToolTip.CloseMethod.PARENT_CLICK;

    bool _listening;

    void Awake()
    {
        Setup();
    }

    /// <summary>
    /// Makes taps on this object show the tooltip.
    /// </summary>
    public void Setup()
    {
        if (!_listening)
        {
            _listening = true;
            UIEventListener.Get(gameObject).onClick += OnTapped;
        }
    }

    void OnTapped(GameObject go)
    {
        if (_enabled)
        {
            Generic_ToolTip.Show(gameObject, _titleText, _descriptionText, ToolTip.RelativePosition.VERTICAL, CloseMethod);
        }
    }
}
