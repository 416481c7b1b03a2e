// Stand-in for the NGUI toolkit: UIWidget, the base of everything drawn. It draws nothing; it keeps
// the colour, alpha, size, depth and pivot the game sets and reads back, and gives its corners.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    public enum Pivot
    {
        TopLeft,
        Top,
        TopRight,
        Left,
        Center,
        Right,
        BottomLeft,
        Bottom,
        BottomRight,
    }

    public enum AspectRatioSource
    {
        Free,
        BasedOnWidth,
        BasedOnHeight,
    }

    private Color _color = Color.white;
    private Pivot _pivot = Pivot.Center;
    private int _width = 100;
    private int _height = 100;
    private int _depth;
    private AspectRatioSource _keepAspectRatio = AspectRatioSource.Free;

    public float aspectRatio = 1f;

    // Whether the widget is drawn; the game switches it to hide a widget without disabling it.
    public bool isRendering = true;

    public virtual Color color
    {
        get { return _color; }
        set { _color = value; }
    }

    public float alpha
    {
        get { return color.a; }
        set
        {
            Color c = color;
            c.a = value;
            color = c;
        }
    }

    public Pivot pivot
    {
        get { return _pivot; }
        set { _pivot = value; }
    }

    public Vector2 pivotOffset { get { return NGUIMath.GetPivotOffset(_pivot); } }

    public int depth
    {
        get { return _depth; }
        set { _depth = value; }
    }

    public AspectRatioSource keepAspectRatio
    {
        get { return _keepAspectRatio; }
        set
        {
            if (_keepAspectRatio == AspectRatioSource.Free && value != AspectRatioSource.Free && _height > 0)
            {
                aspectRatio = (float)_width / _height;
            }
            _keepAspectRatio = value;
        }
    }

    public virtual int width
    {
        get { return _width; }
        set
        {
            _width = Mathf.Max(2, value);
            if (_keepAspectRatio == AspectRatioSource.BasedOnWidth && aspectRatio > 0f)
            {
                _height = Mathf.Max(2, Mathf.RoundToInt(_width / aspectRatio));
            }
        }
    }

    public virtual int height
    {
        get { return _height; }
        set
        {
            _height = Mathf.Max(2, value);
            if (_keepAspectRatio == AspectRatioSource.BasedOnHeight)
            {
                _width = Mathf.Max(2, Mathf.RoundToInt(_height * aspectRatio));
            }
        }
    }

    public void SetDimensions(int w, int h)
    {
        width = w;
        height = h;
    }

    // The panel that holds this widget: the nearest UIPanel at or above it.
    public UIPanel panel { get { return NGUITools.FindInParents<UIPanel>(gameObject); } }

    // No anchors are held here (nothing from a prefab), so there is nothing to follow.
    public void UpdateAnchors()
    {
    }

    // Corners in the widget's own space: bottom-left, top-left, top-right, bottom-right.
    public Vector3[] localCorners
    {
        get
        {
            Vector2 offset = pivotOffset;
            float x0 = -offset.x * _width;
            float y0 = -offset.y * _height;
            float x1 = x0 + _width;
            float y1 = y0 + _height;
            return new Vector3[]
            {
                new Vector3(x0, y0, 0f),
                new Vector3(x0, y1, 0f),
                new Vector3(x1, y1, 0f),
                new Vector3(x1, y0, 0f),
            };
        }
    }

    public Vector3[] worldCorners
    {
        get
        {
            Vector3[] corners = localCorners;
            for (int i = 0; i < corners.Length; ++i)
            {
                corners[i] = transform.TransformPoint(corners[i]);
            }
            return corners;
        }
    }

    // Sizes the widget to its content's own size; a plain widget has none and keeps its size.
    public virtual void MakePixelPerfect()
    {
    }
}
