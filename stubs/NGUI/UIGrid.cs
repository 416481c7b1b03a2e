// Stand-in for the NGUI toolkit: UIGrid, lays its children out in fixed-size cells when repositioned.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
    public enum Arrangement
    {
        Horizontal,
        Vertical,
    }

    public enum Sorting
    {
        None,
        Alphabetic,
        Horizontal,
        Vertical,
    }

    public Arrangement arrangement = Arrangement.Horizontal;
    public Sorting sorting = Sorting.None;
    public int maxPerLine;
    public float cellWidth = 200f;
    public float cellHeight = 200f;
    public bool hideInactive;

    // Set to lay the children out on the next frame.
    public bool repositionNow;

    void Start()
    {
        Reposition();
    }

    void Update()
    {
        if (repositionNow)
        {
            repositionNow = false;
            Reposition();
        }
    }

    // The children that take a cell, in cell order.
    public List<Transform> GetChildList()
    {
        List<Transform> list = NGUITools.GetChildren(transform, hideInactive);
        if (sorting == Sorting.Alphabetic)
        {
            list.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
        }
        else if (sorting == Sorting.Horizontal)
        {
            list.Sort((a, b) => a.localPosition.x.CompareTo(b.localPosition.x));
        }
        else if (sorting == Sorting.Vertical)
        {
            list.Sort((a, b) => b.localPosition.y.CompareTo(a.localPosition.y));
        }
        return list;
    }

    // Puts each child in its cell, rows going down (columns going right when vertical), a new line
    // after maxPerLine cells when that is set.
    public void Reposition()
    {
        int x = 0;
        int y = 0;
        foreach (Transform t in GetChildList())
        {
            float depth = t.localPosition.z;
            t.localPosition = arrangement == Arrangement.Horizontal
                ? new Vector3(cellWidth * x, -cellHeight * y, depth)
                : new Vector3(cellWidth * y, -cellHeight * x, depth);
            if (++x >= maxPerLine && maxPerLine > 0)
            {
                x = 0;
                ++y;
            }
        }
    }
}
