using System.Collections;
using EB.Sparx;
using UnityEngine;

/// <summary>
/// Passes the inventory changes of the client's InventoryManager ({item name: new count}) on to the
/// game's listeners while it is enabled. Instance is the one that woke last.
/// </summary>
public class InventoryListener : MonoBehaviour
{
    public static InventoryListener Instance { get; private set; }

    public EB.Action<Hashtable> OnInventoryUpdatedCallback;

    void Awake()
    {
        Instance = this;
    }

    void OnEnable()
    {
        if (Hub.Instance != null)
        {
            Hub.Instance.InventoryManager.ItemsChanged += OnItemsChanged;
        }
    }

    void OnDisable()
    {
        if (Hub.Instance != null)
        {
            Hub.Instance.InventoryManager.ItemsChanged -= OnItemsChanged;
        }
    }

    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    void OnItemsChanged(Hashtable items)
    {
        if (OnInventoryUpdatedCallback != null)
        {
            OnInventoryUpdatedCallback(items);
        }
    }
}
