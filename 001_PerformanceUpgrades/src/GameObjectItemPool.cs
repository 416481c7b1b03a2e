using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Copies of one template under a parent, handed out and taken back for reuse. A free copy is
/// switched off unless skipActiveToggle is set.
/// </summary>
public class GameObjectItemPool
{
    public class Item
    {
        public GameObject gameObject;
        public object data;
    }

    readonly GameObject _template;
    readonly GameObject _parent;
    readonly List<Item> _free = new List<Item>();
    readonly List<Item> _all = new List<Item>();

    public bool skipActiveToggle;

    public GameObjectItemPool(GameObject template, GameObject parent)
    {
        _template = template;
        _parent = parent;
    }

    public Item Get()
    {
        Item item;
        if (_free.Count > 0)
        {
            item = _free[_free.Count - 1];
            _free.RemoveAt(_free.Count - 1);
        }
        else
        {
            item = new Item();
            item.gameObject = NGUITools.AddChild(_parent, _template);
            _all.Add(item);
        }
        if (!skipActiveToggle || !item.gameObject.activeSelf)
        {
            item.gameObject.SetActive(true);
        }
        return item;
    }

    public void Release(Item item)
    {
        item.data = null;
        if (!skipActiveToggle)
        {
            item.gameObject.SetActive(false);
        }
        _free.Add(item);
    }

    /// <summary>
    /// Every copy the pool has made, in use or free.
    /// </summary>
    public List<GameObject> GetResources()
    {
        return _all.ConvertAll(i => i.gameObject);
    }
}
