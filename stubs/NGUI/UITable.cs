// Stand-in for the NGUI toolkit: UITable, lays its children out in rows and columns sized to their
// widgets when repositioned.
using System.Collections.Generic;
using UnityEngine;

public class UITable : MonoBehaviour
{
    public enum Direction
    {
        Down,
        Up,
    }

    public enum Sorting
    {
        None,
        Alphabetic,
    }

    private readonly List<Transform> _children = new List<Transform>();

    public int columns;
    public Direction direction = Direction.Down;
    public Sorting sorting = Sorting.None;
    public Vector2 padding = Vector2.zero;
    public bool hideInactive = true;

    // Set to lay the children out at the end of the frame.
    public bool repositionNow;

    // The children the table lays out, gathered again when the list is empty or on Reposition.
    public List<Transform> children
    {
        get
        {
            if (_children.Count == 0)
            {
                Gather();
            }
            return _children;
        }
    }

    void Start()
    {
        Reposition();
    }

    void LateUpdate()
    {
        if (repositionNow)
        {
            repositionNow = false;
            Reposition();
        }
    }

    private void Gather()
    {
        _children.Clear();
        _children.AddRange(NGUITools.GetChildren(transform, hideInactive));
        if (sorting == Sorting.Alphabetic)
        {
            _children.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
        }
    }

    // Each column is as wide as its widest child and each row as high as its highest, with padding
    // on every side of a cell; a child's top-left corner goes to its cell's top-left corner.
    public void Reposition()
    {
        Gather();
        int count = _children.Count;
        if (count == 0)
        {
            return;
        }
        int cols = columns > 0 ? Mathf.Min(columns, count) : count;
        int rows = (count + cols - 1) / cols;
        Bounds[] bounds = new Bounds[count];
        float[] colWidth = new float[cols];
        float[] rowHeight = new float[rows];
        for (int i = 0; i < count; ++i)
        {
            Transform child = _children[i];
            bounds[i] = NGUIMath.CalculateRelativeWidgetBounds(child, child, !hideInactive);
            Vector3 scale = child.localScale;
            colWidth[i % cols] = Mathf.Max(colWidth[i % cols], bounds[i].size.x * scale.x);
            rowHeight[i / cols] = Mathf.Max(rowHeight[i / cols], bounds[i].size.y * scale.y);
        }
        float y = 0f;
        for (int r = 0; r < rows; ++r)
        {
            float x = 0f;
            for (int c = 0; c < cols && r * cols + c < count; ++c)
            {
                int i = r * cols + c;
                Transform child = _children[i];
                Vector3 scale = child.localScale;
                Vector3 pos = child.localPosition;
                pos.x = x + padding.x - bounds[i].min.x * scale.x;
                pos.y = direction == Direction.Down
                    ? -(y + padding.y) - bounds[i].max.y * scale.y
                    : y + padding.y - bounds[i].min.y * scale.y;
                child.localPosition = pos;
                x += colWidth[c] + padding.x * 2f;
            }
            y += rowHeight[r] + padding.y * 2f;
        }
    }
}
