using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Measures the widgets under it: width and height are the size of their bounds in this object's
/// space (with widgetsCheckIsVisible, only widgets that are rendering count). The size is kept
/// up to date each frame while enabled; onChange is raised when it changes.
/// </summary>
public class EBGWidgetContainer : MonoBehaviour
{
    public delegate void OnDimensionsChanged();

    public event OnDimensionsChanged onChange;

    public bool widgetsCheckIsVisible = true;

    readonly List<UIWidget> _widgets = new List<UIWidget>();
    bool _cached;
    int _width;
    int _height;

    public int width
    {
        get { return _width; }
    }

    public int height
    {
        get { return _height; }
    }

    /// <summary>
    /// Finds the widgets under this object again (after children were added or removed).
    /// </summary>
    public void RebuildWidgetCache()
    {
        _widgets.Clear();
        _widgets.AddRange(GetComponentsInChildren<UIWidget>(true));
        _cached = true;
    }

    public void CalculateSize()
    {
        if (!_cached)
        {
            RebuildWidgetCache();
        }
        bool any = false;
        float minX = 0f, minY = 0f, maxX = 0f, maxY = 0f;
        foreach (UIWidget widget in _widgets)
        {
            if (widget == null || !widget.gameObject.activeInHierarchy || (widgetsCheckIsVisible && !widget.isRendering))
            {
                continue;
            }
            foreach (Vector3 corner in widget.localCorners)
            {
                Vector3 p = transform.InverseTransformPoint(widget.transform.TransformPoint(corner));
                minX = any ? Mathf.Min(minX, p.x) : p.x;
                minY = any ? Mathf.Min(minY, p.y) : p.y;
                maxX = any ? Mathf.Max(maxX, p.x) : p.x;
                maxY = any ? Mathf.Max(maxY, p.y) : p.y;
                any = true;
            }
        }
        int newWidth = Mathf.RoundToInt(maxX - minX);
        int newHeight = Mathf.RoundToInt(maxY - minY);
        if (newWidth != _width || newHeight != _height)
        {
            _width = newWidth;
            _height = newHeight;
            if (onChange != null)
            {
                onChange();
            }
        }
    }

    public void ForceFullUpdate()
    {
        RebuildWidgetCache();
        CalculateSize();
    }

    void LateUpdate()
    {
        CalculateSize();
    }
}
