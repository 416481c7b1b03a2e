// Stand-in for the NGUI toolkit: UIScrollView, moves the content of its panel under the panel's clip
// region (the panel object moves and its clip offset moves back) and keeps it within bounds.
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
    public enum Movement
    {
        Horizontal,
        Vertical,
        Unrestricted,
    }

    public Movement movement = Movement.Horizontal;

    // The corner or edge of the content that ResetPosition lines up with the same one of the view.
    public UIWidget.Pivot contentPivot = UIWidget.Pivot.TopLeft;

    public UIScrollBar horizontalScrollBar;
    public UIScrollBar verticalScrollBar;

    public UIPanel panel { get { return GetComponent<UIPanel>(); } }

    // The content's widgets, in the panel's space.
    public Bounds bounds { get { return NGUIMath.CalculateRelativeWidgetBounds(transform, transform); } }

    public bool canMoveHorizontally { get { return movement != Movement.Vertical; } }
    public bool canMoveVertically { get { return movement != Movement.Horizontal; } }

    // Whether the content is wider (higher) than the view, so there is somewhere to scroll.
    public bool shouldMoveHorizontally
    {
        get { return canMoveHorizontally && Mathf.RoundToInt(bounds.size.x - ViewSize().x) > 0; }
    }

    public bool shouldMoveVertically
    {
        get { return canMoveVertically && Mathf.RoundToInt(bounds.size.y - ViewSize().y) > 0; }
    }

    private Vector2 ViewSize()
    {
        UIPanel p = panel;
        return p != null ? p.GetViewSize() : Vector2.zero;
    }

    // The view's centre and size in the panel's space.
    private Vector4 View()
    {
        UIPanel p = panel;
        return p != null ? p.finalClipRegion : Vector4.zero;
    }

    // Moves the content by this much (in the parent's space); the view stays where it is.
    public void MoveRelative(Vector3 relative)
    {
        transform.localPosition = transform.localPosition + relative;
        UIPanel p = panel;
        if (p != null)
        {
            Vector2 offset = p.clipOffset;
            offset.x -= relative.x;
            offset.y -= relative.y;
            p.clipOffset = offset;
        }
        UpdateScrollbars(false);
    }

    // Lines the content's contentPivot point up with the view's, along the axes it scrolls on.
    public void ResetPosition()
    {
        Bounds b = bounds;
        Vector4 view = View();
        Vector2 pv = NGUIMath.GetPivotOffset(contentPivot);
        float viewX = view.x - view.z * 0.5f + view.z * pv.x;
        float viewY = view.y - view.w * 0.5f + view.w * pv.y;
        float contentX = b.min.x + b.size.x * pv.x;
        float contentY = b.min.y + b.size.y * pv.y;
        Vector3 move = new Vector3(canMoveHorizontally ? viewX - contentX : 0f, canMoveVertically ? viewY - contentY : 0f, 0f);
        if (move.x != 0f || move.y != 0f)
        {
            MoveRelative(move);
        }
        else
        {
            UpdateScrollbars(false);
        }
    }

    // Moves the content back so the view does not go past it (content larger than the view) or
    // the content does not go past the view (content smaller); springs there unless instant.
    public bool RestrictWithinBounds(bool instant)
    {
        Bounds b = bounds;
        Vector4 view = View();
        Vector3 move = Vector3.zero;
        if (canMoveHorizontally)
        {
            move.x = Constrain(view.x - view.z * 0.5f, view.x + view.z * 0.5f, b.min.x, b.max.x);
        }
        if (canMoveVertically)
        {
            move.y = Constrain(view.y - view.w * 0.5f, view.y + view.w * 0.5f, b.min.y, b.max.y);
        }
        if (move.x == 0f && move.y == 0f)
        {
            return false;
        }
        if (instant)
        {
            MoveRelative(move);
        }
        else
        {
            SpringPanel.Begin(gameObject, transform.localPosition + move, 13f);
        }
        return true;
    }

    // How far to move the content along one axis to keep it and the view within each other.
    private static float Constrain(float viewMin, float viewMax, float contentMin, float contentMax)
    {
        if (contentMax - contentMin >= viewMax - viewMin)
        {
            if (contentMin > viewMin) return viewMin - contentMin;
            if (contentMax < viewMax) return viewMax - contentMax;
        }
        else
        {
            if (contentMin < viewMin) return viewMin - contentMin;
            if (contentMax > viewMax) return viewMax - contentMax;
        }
        return 0f;
    }

    // Moves the content to where the scroll bars say the view is (the reverse of UpdateScrollbars).
    public void UpdatePosition()
    {
        Bounds b = bounds;
        Vector4 view = View();
        Vector3 move = Vector3.zero;
        if (horizontalScrollBar != null && canMoveHorizontally && b.size.x > view.z)
        {
            float viewMin = view.x - view.z * 0.5f;
            move.x = viewMin - (b.min.x + horizontalScrollBar.value * (b.size.x - view.z));
        }
        if (verticalScrollBar != null && canMoveVertically && b.size.y > view.w)
        {
            float viewMax = view.y + view.w * 0.5f;
            move.y = viewMax - (b.max.y - verticalScrollBar.value * (b.size.y - view.w));
        }
        if (move.x != 0f || move.y != 0f)
        {
            MoveRelative(move);
        }
    }

    // Sets the scroll bars to where the view is over the content: 0 at the left (top), 1 at the
    // right (bottom), and their bar size to the share of the content in view.
    public void UpdateScrollbars(bool recalculateBounds)
    {
        if (horizontalScrollBar == null && verticalScrollBar == null)
        {
            return;
        }
        Bounds b = bounds;
        Vector4 view = View();
        if (horizontalScrollBar != null)
        {
            SetBar(horizontalScrollBar, view.x - view.z * 0.5f - b.min.x, b.size.x, view.z);
        }
        if (verticalScrollBar != null)
        {
            SetBar(verticalScrollBar, b.max.y - (view.y + view.w * 0.5f), b.size.y, view.w);
        }
    }

    private static void SetBar(UIScrollBar bar, float scrolled, float contentSize, float viewSize)
    {
        float range = contentSize - viewSize;
        bar.barSize = contentSize > 0f ? viewSize / contentSize : 1f;
        bar.value = range > 0f ? scrolled / range : 0f;
    }
}
