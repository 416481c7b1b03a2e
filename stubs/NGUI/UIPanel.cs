// Stand-in for the NGUI toolkit: UIPanel, the holder of a set of widgets. It draws nothing; it keeps
// its alpha, depth and clip region (a panel clips when its region has a size), and tells what it shows.
using UnityEngine;

public class UIPanel : MonoBehaviour
{
    private float _alpha = 1f;

    public int depth;

    // Clip region in the panel's own space: centre (x, y) and size (z = width, w = height).
    public Vector4 baseClipRegion;

    // How far the clip region has been moved from baseClipRegion (a scroll view moves it).
    public Vector2 clipOffset;

    public bool singleFrameUpdate;
    public bool widgetsAreStatic;

    public float alpha
    {
        get { return _alpha; }
        set { _alpha = Mathf.Clamp01(value); }
    }

    public bool hasClipping { get { return baseClipRegion.z > 0f && baseClipRegion.w > 0f; } }

    // The clip region where it is now (centre and size).
    public Vector4 finalClipRegion
    {
        get
        {
            Vector2 size = GetViewSize();
            if (hasClipping)
            {
                return new Vector4(baseClipRegion.x + clipOffset.x, baseClipRegion.y + clipOffset.y, size.x, size.y);
            }
            return new Vector4(clipOffset.x, clipOffset.y, size.x, size.y);
        }
    }

    public float width { get { return GetViewSize().x; } }
    public float height { get { return GetViewSize().y; } }

    // The clip region's size, or the screen's size in UI units when the panel does not clip.
    public Vector2 GetViewSize()
    {
        if (hasClipping)
        {
            return new Vector2(baseClipRegion.z, baseClipRegion.w);
        }
        UIRoot root = NGUITools.FindInParents<UIRoot>(gameObject);
        if (root != null && Screen.height > 0)
        {
            float h = root.activeHeight;
            return new Vector2(h * Screen.width / Screen.height, h);
        }
        return new Vector2(Screen.width, Screen.height);
    }

    // Whether a point in world space would be shown: the panel is not faded out and, when it clips,
    // the point is inside its clip region.
    public bool IsVisible(Vector3 worldPos)
    {
        if (_alpha < 0.001f)
        {
            return false;
        }
        if (!hasClipping)
        {
            return true;
        }
        Vector3 pos = transform.InverseTransformPoint(worldPos);
        Vector4 clip = finalClipRegion;
        return Mathf.Abs(pos.x - clip.x) <= clip.z * 0.5f && Mathf.Abs(pos.y - clip.y) <= clip.w * 0.5f;
    }

    // Nothing is drawn, so there is no geometry to rebuild.
    public void Refresh()
    {
    }
}
