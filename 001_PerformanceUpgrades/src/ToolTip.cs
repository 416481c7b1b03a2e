using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of the tooltip windows. Init reads the ToolTipInfo from the init data, fills the labels
/// and places the tooltip beside its parent object: above or below it (VERTICAL) or to its side
/// (HORIZONTAL), on the side facing the middle of the screen. It closes when the player taps the
/// parent again (PARENT_CLICK), anywhere (SCREEN_CLICK, through the full-screen collider "Scrim"
/// under the window), or after showTime seconds if that is set.
/// </summary>
public class ToolTip : Window
{
    public enum CloseMethod
    {
        PARENT_CLICK,
        SCREEN_CLICK
    }

    public enum RelativePosition
    {
        HORIZONTAL,
        VERTICAL
    }

    public class ToolTipInfo
    {
        public List<string> LabelContents;
        public GameObject parentObject;
        public CloseMethod closeMethod;
        public RelativePosition relativePosition;
        public float showTime;
    }

    // The labels' holder, the object that is moved to place the tooltip, and its background.
    public GameObject LabelsContainer;
    public GameObject RepositionObject;
    public GameObject Background;

    protected GameObject parentObject;
    protected RelativePosition position;
    protected Vector3 parentScreenPosition;

    float _closeTime;

    protected void Init()
    {
        ToolTipInfo info = windowInfo != null && windowInfo.initData != null ? windowInfo.initData.data as ToolTipInfo : null;
        if (info == null)
        {
            CloseWindow();
            return;
        }
        parentObject = info.parentObject;
        position = info.relativePosition;
        _closeTime = info.showTime > 0f ? Time.unscaledTime + info.showTime : 0f;
        if (info.LabelContents != null)
        {
            InitLabels(info.LabelContents);
        }
        ListenForClose(info.closeMethod);
        PositionTooltip();
    }

    protected virtual void InitLabels(List<string> labelContents)
    {
    }

    /// <summary>
    /// Moves RepositionObject next to the parent object, clear of it by half the background's size.
    /// </summary>
    protected virtual void PositionTooltip()
    {
        Camera uiCamera = UICamera.currentCamera;
        if (uiCamera != null)
        {
            parentScreenPosition = uiCamera.WorldToScreenPoint(parentObject.transform.position);
        }
        if (RepositionObject == null)
        {
            return;
        }
        Transform space = RepositionObject.transform.parent;
        Vector3 parentPosition = space != null ? space.InverseTransformPoint(parentObject.transform.position) : parentObject.transform.position;
        Vector2 size = Size(Background);
        Vector2 parentSize = Size(parentObject);
        Vector3 offset;
        if (position == RelativePosition.VERTICAL)
        {
            float distance = (size.y + parentSize.y) / 2f;
            offset = new Vector3(0f, parentScreenPosition.y > Screen.height / 2 ? -distance : distance, 0f);
        }
        else
        {
            float distance = (size.x + parentSize.x) / 2f;
            offset = new Vector3(parentScreenPosition.x > Screen.width / 2 ? -distance : distance, 0f, 0f);
        }
        RepositionObject.transform.localPosition = parentPosition + offset;
    }

    static Vector2 Size(GameObject go)
    {
        UIWidget widget = go != null ? go.GetComponentInChildren<UIWidget>() : null;
        return widget != null ? new Vector2(widget.width, widget.height) : Vector2.zero;
    }

    void ListenForClose(CloseMethod closeMethod)
    {
        GameObject target = null;
        if (closeMethod == CloseMethod.PARENT_CLICK)
        {
            BoxCollider parentBox = parentObject != null ? parentObject.GetComponentInChildren<BoxCollider>() : null;
            target = parentBox != null ? parentBox.gameObject : null;
        }
        else
        {
            Transform scrim = transform.Find("Scrim");
            target = scrim != null ? scrim.gameObject : null;
        }
        if (target != null)
        {
            UIEventListener.Get(target).onClick += OnCloseClick;
        }
    }

    void OnCloseClick(GameObject go)
    {
        UIEventListener.Get(go).onClick -= OnCloseClick;
        if (this != null && state != State.Closing && state != State.Closed)
        {
            CloseWindow();
        }
    }

    void Update()
    {
        if (_closeTime > 0f && Time.unscaledTime >= _closeTime)
        {
            _closeTime = 0f;
            CloseWindow();
        }
    }
}
