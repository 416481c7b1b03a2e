using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lines objects up left to right, each defaultOffset after the end of the one before. The objects
/// are alignedObjects if any were given, else the active children, each measured by its
/// EBGWidgetContainer (or its widget).
/// </summary>
public class AlignUIElements : MonoBehaviour
{
    public class AlignedObject
    {
        public EBGWidgetContainer widgetHolder;
    }

    public List<AlignedObject> alignedObjects = new List<AlignedObject>();
    public float defaultOffset;

    public void Reposition()
    {
        float x = 0f;
        foreach (Transform item in Items())
        {
            float itemWidth;
            float left = Extent(item, out itemWidth);
            Vector3 position = item.localPosition;
            position.x = x - left;
            item.localPosition = position;
            x += itemWidth + defaultOffset;
        }
    }

    // Garage_Screen broadcasts this once its widgets are in their final places.
    void DoAlign()
    {
        Reposition();
    }

    List<Transform> Items()
    {
        List<Transform> items = new List<Transform>();
        if (alignedObjects.Count > 0)
        {
            foreach (AlignedObject aligned in alignedObjects)
            {
                if (aligned.widgetHolder != null && aligned.widgetHolder.gameObject.activeSelf)
                {
                    items.Add(aligned.widgetHolder.transform);
                }
            }
            return items;
        }
        foreach (Transform child in transform)
        {
            if (child.gameObject.activeSelf)
            {
                items.Add(child);
            }
        }
        return items;
    }

    // The item's width and the distance from its origin to its left edge (in this object's space).
    static float Extent(Transform item, out float itemWidth)
    {
        EBGWidgetContainer container = item.GetComponent<EBGWidgetContainer>();
        if (container != null)
        {
            container.CalculateSize();
            itemWidth = container.width;
            return 0f;
        }
        UIWidget widget = item.GetComponent<UIWidget>();
        if (widget != null)
        {
            Vector3[] corners = widget.localCorners;
            itemWidth = widget.width;
            return corners[0].x;
        }
        itemWidth = 0f;
        return 0f;
    }
}
