// Stand-in for the NGUI toolkit: NGUIMath, pivot offsets, widget bounds and the spring used to move panels.
using UnityEngine;

public static class NGUIMath
{
    // Where the pivot sits in a widget, from (0, 0) bottom-left to (1, 1) top-right.
    public static Vector2 GetPivotOffset(UIWidget.Pivot pv)
    {
        Vector2 v = Vector2.zero;
        if (pv == UIWidget.Pivot.Top || pv == UIWidget.Pivot.Center || pv == UIWidget.Pivot.Bottom) v.x = 0.5f;
        else if (pv == UIWidget.Pivot.TopRight || pv == UIWidget.Pivot.Right || pv == UIWidget.Pivot.BottomRight) v.x = 1f;
        if (pv == UIWidget.Pivot.Left || pv == UIWidget.Pivot.Center || pv == UIWidget.Pivot.Right) v.y = 0.5f;
        else if (pv == UIWidget.Pivot.TopLeft || pv == UIWidget.Pivot.Top || pv == UIWidget.Pivot.TopRight) v.y = 1f;
        return v;
    }

    // Bounds of the active widgets at and under trans, in trans's own space.
    public static Bounds CalculateRelativeWidgetBounds(Transform trans)
    {
        return CalculateRelativeWidgetBounds(trans, trans, false, true);
    }

    public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content)
    {
        return CalculateRelativeWidgetBounds(relativeTo, content, false, true);
    }

    // Bounds of content's widgets (its own only unless considerChildren) in relativeTo's space.
    public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content, bool considerInactive, bool considerChildren = true)
    {
        if (relativeTo == null || content == null)
        {
            return new Bounds(Vector3.zero, Vector3.zero);
        }
        return Encapsulate(Widgets(content, considerInactive, considerChildren), relativeTo, Vector3.zero);
    }

    // Bounds of the active widgets at and under trans, in world space.
    public static Bounds CalculateAbsoluteWidgetBounds(Transform trans)
    {
        if (trans == null)
        {
            return new Bounds(Vector3.zero, Vector3.zero);
        }
        return Encapsulate(Widgets(trans, false, true), null, trans.position);
    }

    // The bounds of the widgets' corners, in relativeTo's space (world space when null); an empty
    // bounds at emptyCenter when there are none.
    private static Bounds Encapsulate(UIWidget[] widgets, Transform relativeTo, Vector3 emptyCenter)
    {
        bool any = false;
        Vector3 min = Vector3.zero;
        Vector3 max = Vector3.zero;
        foreach (UIWidget w in widgets)
        {
            foreach (Vector3 corner in w.worldCorners)
            {
                Vector3 v = relativeTo != null ? relativeTo.InverseTransformPoint(corner) : corner;
                if (!any)
                {
                    min = v;
                    max = v;
                    any = true;
                }
                min = new Vector3(Mathf.Min(min.x, v.x), Mathf.Min(min.y, v.y), Mathf.Min(min.z, v.z));
                max = new Vector3(Mathf.Max(max.x, v.x), Mathf.Max(max.y, v.y), Mathf.Max(max.z, v.z));
            }
        }
        if (!any)
        {
            return new Bounds(emptyCenter, Vector3.zero);
        }
        return new Bounds((min + max) * 0.5f, max - min);
    }

    private static UIWidget[] Widgets(Transform content, bool considerInactive, bool considerChildren)
    {
        UIWidget[] widgets;
        if (considerChildren)
        {
            widgets = content.GetComponentsInChildren<UIWidget>(considerInactive);
        }
        else
        {
            UIWidget own = content.GetComponent<UIWidget>();
            widgets = own != null ? new UIWidget[] { own } : new UIWidget[0];
        }
        if (considerInactive)
        {
            return widgets;
        }
        return System.Array.FindAll(widgets, w => w.enabled && w.gameObject.activeInHierarchy);
    }

    // The share of the remaining distance a spring of this strength covers in deltaTime.
    public static float SpringLerp(float strength, float deltaTime)
    {
        if (deltaTime > 1f)
        {
            deltaTime = 1f;
        }
        return 1f - Mathf.Exp(-strength * deltaTime);
    }

    public static Vector3 SpringLerp(Vector3 from, Vector3 to, float strength, float deltaTime)
    {
        return Vector3.Lerp(from, to, SpringLerp(strength, deltaTime));
    }
}
