using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A scroll list built from data: one copy of the item template (itemTemplate, or the child named
/// "Template") per entry of itemData, laid out in lines of maxItemsPerLine items of
/// itemWidth x itemHeight (lines run across the scroll direction of the UIScrollView above),
/// each filled by assignItemData. Copies come from a pool and go back to it (onItemReleased) when
/// the list is made again.
/// </summary>
public class DynamicScrollView : MonoBehaviour
{
    public struct AlignmentInfo
    {
        public int itemWidth;
        public int itemHeight;
        public int maxItemsPerLine;
    }

    public GameObject itemTemplate;
    public IList itemData;
    public EB.Action<GameObjectItemPool.Item> assignItemData;
    public EB.Action<GameObjectItemPool.Item> onItemReleased;
    public bool itemPoolSkipGameActiveToggle;
    public AlignmentInfo scrollViewAlignmentInfo;

    GameObjectItemPool _itemPool;
    readonly List<GameObjectItemPool.Item> _items = new List<GameObjectItemPool.Item>();
    bool _initialized;

    public GameObjectItemPool itemPool
    {
        get { return _itemPool; }
    }

    public bool isInitialized
    {
        get { return _initialized; }
    }

    public void Initialize(EB.Action onReady = null)
    {
        if (_itemPool == null)
        {
            if (itemTemplate == null)
            {
                Transform template = transform.Find("Template");
                itemTemplate = template != null ? template.gameObject : null;
            }
            if (itemTemplate != null && itemTemplate.transform.IsChildOf(transform))
            {
                itemTemplate.SetActive(false);
            }
            _itemPool = new GameObjectItemPool(itemTemplate, gameObject);
            MeasureTemplate();
        }
        _itemPool.skipActiveToggle = itemPoolSkipGameActiveToggle;
        _initialized = true;
        Build();
        ResetScroll();
        if (onReady != null)
        {
            onReady();
        }
    }

    /// <summary>
    /// Makes the list again from itemData, staying where it was scrolled to (or back at the start).
    /// </summary>
    public void RecreateScrollView(bool focusOnActiveCarAfter = true)
    {
        if (!_initialized)
        {
            Initialize();
            return;
        }
        Build();
        if (!focusOnActiveCarAfter)
        {
            ResetScroll();
        }
    }

    /// <summary>
    /// Scrolls so that the item at the index is at the start of the view.
    /// </summary>
    public void ScrollToIndex(int index)
    {
        UIScrollView scrollView = GetComponentInParent<UIScrollView>();
        if (scrollView == null || index < 0 || index >= _items.Count)
        {
            return;
        }
        ResetScroll();
        Vector3 position = _items[index].gameObject.transform.localPosition;
        scrollView.MoveRelative(new Vector3(scrollView.canMoveHorizontally ? -position.x : 0f, scrollView.canMoveVertically ? -position.y : 0f, 0f));
    }

    void Build()
    {
        foreach (GameObjectItemPool.Item old in _items)
        {
            if (onItemReleased != null)
            {
                onItemReleased(old);
            }
            _itemPool.Release(old);
        }
        _items.Clear();
        if (itemData == null || itemTemplate == null)
        {
            return;
        }
        UIScrollView scrollView = GetComponentInParent<UIScrollView>();
        bool vertical = scrollView != null && !scrollView.canMoveHorizontally;
        int perLine = Mathf.Max(1, scrollViewAlignmentInfo.maxItemsPerLine);
        for (int i = 0; i < itemData.Count; i++)
        {
            GameObjectItemPool.Item item = _itemPool.Get();
            item.data = itemData[i];
            int line = i / perLine;
            int place = i % perLine;
            item.gameObject.transform.localPosition = vertical
                ? new Vector3(place * scrollViewAlignmentInfo.itemWidth, -line * scrollViewAlignmentInfo.itemHeight, 0f)
                : new Vector3(line * scrollViewAlignmentInfo.itemWidth, -place * scrollViewAlignmentInfo.itemHeight, 0f);
            _items.Add(item);
            if (assignItemData != null)
            {
                assignItemData(item);
            }
        }
    }

    void ResetScroll()
    {
        UIScrollView scrollView = GetComponentInParent<UIScrollView>();
        if (scrollView != null)
        {
            scrollView.ResetPosition();
        }
    }

    // An item size not given is the template's own.
    void MeasureTemplate()
    {
        if (itemTemplate == null || (scrollViewAlignmentInfo.itemWidth > 0 && scrollViewAlignmentInfo.itemHeight > 0))
        {
            return;
        }
        Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(itemTemplate.transform, itemTemplate.transform, true);
        if (scrollViewAlignmentInfo.itemWidth <= 0)
        {
            scrollViewAlignmentInfo.itemWidth = Mathf.RoundToInt(bounds.size.x);
        }
        if (scrollViewAlignmentInfo.itemHeight <= 0)
        {
            scrollViewAlignmentInfo.itemHeight = Mathf.RoundToInt(bounds.size.y);
        }
    }
}
