/*
 * A car-class tab in the inventory screen. Setting CarClass, ItemCount or IsActiveClass writes
 * straight to the tab's child widgets. Components are looked up on first use and cached.
 */
using UnityEngine;

namespace Inventory
{
  public class ClassItem : MonoBehaviour
  {
    public Color ActiveColor;
    public Color InactiveColor;

    public Color ActiveTextColor;
    public Color InactiveTextColor;

    private BasicInputHandler _inputHandler = null;
    /// <summary>
    /// Found and cached on first access. The screen subscribes to this handler's event listener for
    /// tab clicks.
    /// </summary>
    public BasicInputHandler InputHandler
    {
      get
      {
        if (_inputHandler == null)
        {
          _inputHandler = EB.Util.FindComponent<BasicInputHandler>(this.gameObject);
        }
        return _inputHandler;
      }
    }

    CarDB.CAR_CLASS _carClass;
    /// <summary>
    /// The setter also writes the class display name into the "CarClassLabel" child.
    /// </summary>
    public CarDB.CAR_CLASS CarClass
    {
      get
      {
        return _carClass;
      }
      set
      {
        _carClass = value;
        EB.UIUtils.SetLabelContents(this.gameObject, "CarClassLabel", CarDB.GetCarClassName(_carClass));
      }
    }

    /// <summary>
    /// Starts at -1. The setter requires an "ItemCount" child, shows it only for counts above 0,
    /// and writes the number only then.
    /// </summary>
    int _itemCount = -1;
    public int ItemCount
    {
      get
      {
        return _itemCount;
      }
      set
      {
        _itemCount = value;
        GameObject itemCountNode = EB.Util.GetObjectExactMatch(this.gameObject, "ItemCount");
        itemCountNode.SetActive(_itemCount > 0);
        if (_itemCount > 0)
        {
          EB.UIUtils.SetLabelContents(itemCountNode, "ItemCountLabel", _itemCount);
        }
      }
    }

    bool _isActiveClass = false;
    /// <summary>
    /// Write-only. It swaps the tab and label colours between the active and inactive inspector
    /// colours and shows the "SelectedClass" sprite only for the active tab.
    /// </summary>
    public bool IsActiveClass
    {
      set
      {
        _isActiveClass = value;
        sprite.color = _isActiveClass ? ActiveColor : InactiveColor;
        label.color = _isActiveClass ? ActiveTextColor : InactiveTextColor;

        activeClassSprite.isRendering = _isActiveClass;
      }
    }

    UISprite _sprite;
    protected UISprite sprite
    {
      get
      {
        if (_sprite == null)
        {
          _sprite = EB.Util.FindComponent<UISprite>(this.gameObject);
        }
        return _sprite;
      }
    }

    UILabel _label;
    protected UILabel label
    {
      get
      {
        if (_label == null)
        {
          _label = EB.Util.FindComponentUnder<UILabel>(this.gameObject, "CarClassLabel");
        }
        return _label;
      }
    }

    UISprite _activeClassSprite;
    protected UISprite activeClassSprite
    {
      get
      {
        if (_activeClassSprite == null)
        {
          _activeClassSprite = EB.Util.FindComponentUnder<UISprite>(this.gameObject, "SelectedClass");
        }
        return _activeClassSprite;
      }
    }
  }
}
