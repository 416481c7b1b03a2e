/*
 * Shows one performance-upgrade part as a clickable Unity UI card. The nested ItemData carries the
 * part's category, rank, owned count, car class and display flags, and can also total the salvage
 * yield from a store item's pricing. Awake must run before SetData, because it caches the child
 * objects and widget container that SetData and SetupBaseCard use. SetData writes labels, sprites,
 * colours and the part texture, and keeps the widget container enabled for two frames so the
 * widgets can finish their setup. Clicks from the UI listener and the controller's Select input
 * both go through OnClick, which calls OnClickCallback.
 */
using UnityEngine;

namespace Inventory
{
  public class CardItem : RewardCardBase, ControllerInputHandler
  {
    /// <summary>
    /// Plain data for one card. The owning screen builds it and passes it to SetData, and its flags
    /// decide which parts of the card are shown.
    /// </summary>
    public class ItemData
    {
      public PerformanceUpgrades.PerformanceUpgradeManager.UPGRADE_CATEGORY Category;
      public int Rank;
      public int Count;
      public CarDB.CAR_CLASS CarClass;
      EB.Sparx.GameStoreItem _gameStoreItem = null;
      public bool HideClassSprite = true;
      public bool HideTreeStages;
      public bool HideItemCount;
      public bool DisplayRewardQuantity;

      // salvage-specific variables
      public EB.Sparx.GameStorePricing Pricing { get; private set; }
      public int salvageUpgradePoints { get; private set; }
      public int salvageUpgradeParts { get; private set; }

      /// <summary>
      /// Walks every pricing of the item. Each valid pricing replaces Pricing, so the last valid
      /// one is kept. Valid redeemers add their quantities to the two totals across all valid
      /// pricings. For example, two "gs" redeemers with quantities 2 and 3 give salvageUpgradeParts
      /// 5. A null item only logs a warning and changes nothing.
      /// </summary>
      public void SetGameStoreData(EB.Sparx.GameStoreItem item)
      {
        if (item != null)
        {
          _gameStoreItem = item;
          foreach (EB.Sparx.GameStorePricing pricing in _gameStoreItem.Pricings)
          {
            if (pricing.IsValid)
            {
              Pricing = pricing;
              foreach (EB.Sparx.RedeemerItem r in pricing.Sell)
              {
                if (r.IsValid)
                {
                  // Redeemers that match neither test are skipped without a warning.
                  if (r.Type == "gs")
                  {
                    salvageUpgradeParts += r.Quantity;
                  }
                  else if (r.Type == "res" && r.Data == "up")
                  {
                    salvageUpgradePoints += r.Quantity;
                  }
                }
                else
                {
                  EB.Debug.LogWarning("Invalid Redeemer");
                }
              }
            }
            else
            {
              EB.Debug.LogWarning("Pricing not valid");
            }
          }
        }
        else
        {
          EB.Debug.LogWarning("item is null");
        }
      }

      public string GetInventoryPartName()
      {
        return FastUtils.GetUpgradePartInventoryName(CarClass, Rank, Category);
      }

      public string GetNextInventoryPartName()
      {
        // Returns an empty string at the top rank. Otherwise it returns the name one rank up, so
        // Rank 2 gives the rank-3 name for the same class and category.
        return IsTopRank ? string.Empty : FastUtils.GetUpgradePartInventoryName(CarClass, Rank + 1, Category);
      }

      public override string ToString()
      {
        return string.Format("(CardItem.ItemData Category='{0}' Rank='{1}' Count='{2}' CarClass='{3}')", Category, Rank, Count, CarClass);
      }

      /// <summary>
      /// Rank 3 or higher counts as top. SetData hides the tree stages for such cards.
      /// </summary>
      public bool IsTopRank { get { return Rank >= 3; } }
      public bool CanBeCombined { get { return false; } }
    }

    public EB.Action OnClickCallback;
    private ItemData _itemData = null;
    private GameObject _highlight = null;
    private GameObject _selected = null;
    /// <summary>
    /// Assigned only in SetupBaseCard. Until then IsItemReady returns false.
    /// </summary>
    private UITextureRef _uiTextureRef = null;
    private EBGWidgetContainer _widgetContainer = null;
    private bool _isEnabled = true;

    /// <summary>
    /// Ready means data has been set and the part texture reference reports itself ready. The
    /// screen polls this before it signals that the window is ready.
    /// </summary>
    public bool IsItemReady()
    {
      return _itemData != null && _uiTextureRef != null && _uiTextureRef.IsReady();
    }

    /// <summary>
    /// Children are found by exact name. The click listener must sit under a child named
    /// "InputHandler", and its clicks are routed to OnClick.
    /// </summary>
    private void Awake()
    {
      _highlight = EB.Util.GetObjectExactMatch(this.gameObject, "Highlight");
      _selected = EB.Util.GetObjectExactMatch(this.gameObject, "Selected");
      _widgetContainer = EB.Util.FindComponent<EBGWidgetContainer>(this.gameObject);
      UIEventListener e = EB.Util.FindComponentUnder<UIEventListener>(this.gameObject, "InputHandler");
      e.onClick += OnClick;
    }

    /// <summary>
    /// Enables the widget container with its visibility check off, so every widget updates even
    /// off-screen. The two nested NextFrame calls disable it again two frames later.
    /// </summary>
    public void SetData(ItemData itemData)
    {
      _widgetContainer.enabled = true;
      _widgetContainer.widgetsCheckIsVisible = false;
      _itemData = itemData;

      GameObject baseCard = EB.Util.GetObjectExactMatch(this.gameObject, "Card0");
      SetupBaseCard(baseCard);

      GameObject treeStagesNode = EB.Util.GetObjectExactMatch(this.gameObject, "TreeStages");
      if (treeStagesNode != null)
      {
        // Hidden when the part is at top rank or when the data asks to hide the stages.
        treeStagesNode.SetActive(! (itemData.IsTopRank || _itemData.HideTreeStages));
      }

      GameObject quantityLabel = EB.Util.GetObjectExactMatch(this.gameObject, "PrizeQuantityLabel");
      if(quantityLabel != null)
      {
        EB.UIUtils.SetLabelContents(quantityLabel, "PrizeQuantityLabel", EB.Localizer.Format("ID_UI_STORE_COUNT", _itemData.Count));
        // Shown only when DisplayRewardQuantity is set and Count is above 1. A count of 1 keeps
        // the label hidden even with the flag on.
        NGUITools.SetActive(quantityLabel, _itemData.DisplayRewardQuantity && _itemData.Count > 1); // don't display quantity of 1. seems junky and useless.
      }

      // Wait for widgets to be done with their initial setup.
      EB.Coroutines.NextFrame(EB.SafeAction.Wrap(this, () =>
      {
        EB.Coroutines.NextFrame(EB.SafeAction.Wrap(this, () =>
        {
          _widgetContainer.enabled = false;
        }));
      }));
    }

    /// <summary>
    /// Fills the base card from _itemData. The name and description labels get localization keys
    /// built from the category. Rank 0 shows the stock label with an empty progress label. Any
    /// other rank shows the stage label with the rank number.
    /// </summary>
    private void SetupBaseCard(GameObject baseCard)
    {
      int rank = _itemData.Rank;
      EB.UIUtils.SetLabelContents(baseCard, "UpgradeNameLabel", "ID_UI_UPGRADE_CATEGORY_" + _itemData.Category);
      EB.UIUtils.SetLabelContents(baseCard, "PartDescriptionLabel", "ID_UI_UPGRADE_CATEGORY_" + _itemData.Category + "_DESC");
      if (rank == 0)
      {
        EB.UIUtils.SetLabelContents(baseCard, "StageLabel", "ID_UI_PERF_STOCK");
        EB.UIUtils.SetLabelContents(baseCard, "StageProgressLabel", string.Empty);
      }
      else
      {
        EB.UIUtils.SetLabelContents(baseCard, "StageLabel", "ID_UI_PERF_STAGE");
        EB.UIUtils.SetLabelContents(baseCard, "StageProgressLabel", rank);
      }

      GameObject itemCountNode = EB.Util.GetObjectExactMatch(this.gameObject, "ItemCount");

      UIWidget baseCardWidget = baseCard.GetComponent<UIWidget>();
      // A positive count shows the count (unless HideItemCount is set) at full opacity. A count of
      // zero hides the count node and dims the card to 0.3 alpha.
      if (_itemData.Count > 0)
      {
        if (itemCountNode != null)
        {
          itemCountNode.SetActive(!_itemData.HideItemCount);
        }
        EB.UIUtils.SetLabelContents(baseCard, "ItemCountLabel", EB.Localizer.Format("ID_UI_INVENTORY_ITEMCOUNT", _itemData.Count));
        baseCardWidget.alpha = 1.0f;
      }
      else
      {
        if (itemCountNode != null)
        {
          itemCountNode.SetActive(false);
        }
        baseCardWidget.alpha = 0.3f;
      }

      GameObject tileNode = EB.Util.GetObjectExactMatch(this.gameObject, "Tile");
      if (tileNode != null)
      {
        tileNode.SetActive(UITuning.Instance.GetShowsTileByClass(_itemData.CarClass));
      }

      string className = CarDB.GetCarClassName(_itemData.CarClass);
      EB.UIUtils.SetLabelContents(baseCard, "ClassNameLabel", className);

      GameObject classContainer = EB.Util.GetObjectExactMatch(this.gameObject, "Class");
      if (classContainer != null)
      {
        NGUITools.SetActive(classContainer, !_itemData.HideClassSprite);

        GameObject classSpriteNode = EB.Util.GetObjectExactMatch(this.gameObject, "ClassSprite");
        if (classSpriteNode != null)
        {
          UISprite classSprite = EB.Util.FindComponent<UISprite>(classSpriteNode);
          if (classSprite != null)
          {
            classSprite.spriteName = "Class" + CarDB.GetCarClassName(_itemData.CarClass);
            // Keeps the current height, lets MakePixelPerfect size the new sprite freely, then
            // locks the aspect to height and restores that height. The sprite keeps its own
            // width-to-height ratio at the old height.
            int height = classSprite.height;
            classSprite.keepAspectRatio = UIWidget.AspectRatioSource.Free;
            classSprite.MakePixelPerfect();
            classSprite.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;
            classSprite.height = height;

            AlignUIElements align = EB.Util.FindComponent<AlignUIElements>(classContainer);
            if (align != null)
            {
              // The sprite's width may have changed, so the class container is realigned.
              align.Reposition();
            }
          }
        }
      }

      // The frame is tinted and the background sprite chosen by car class, each only when its
      // component is found.
      Color classColor = UITuning.Instance.GetCarClassColor(_itemData.CarClass);
      GameObject frameNode = EB.Util.GetObjectExactMatch(baseCard, "Frame");
      UIWidget frameWidget = EB.Util.FindComponent<UIWidget>(frameNode);
      if (frameWidget != null)
      {
        frameWidget.color = classColor;
      }
      GameObject backgroundNode = EB.Util.GetObjectExactMatch(baseCard, "Background");
      UISprite backgroundSprite = EB.Util.FindComponent<UISprite>(backgroundNode);
      if (backgroundSprite != null)
      {
        backgroundSprite.spriteName = UITuning.Instance.GetCarClassSpriteName(_itemData.CarClass);
      }

      _uiTextureRef = EB.Util.FindComponentUnder<UITextureRef>(baseCard, "PartTex" );
      string newTexPath = PerformanceUpgrades.UpgradePart.GetTexturePath(_itemData.Category, _itemData.Rank);
      // The texture path and alpha are only touched when the rank or category gives a different
      // path. Reusing a card for the same part leaves them unchanged.
      if (_uiTextureRef.baseTexturePath != newTexPath)
      {
        _uiTextureRef.baseTexturePath = newTexPath;
        _uiTextureRef.alpha = 0.0f;
      }
    }

    public void SetFocus(bool isFocused)
    {
      if (_highlight != null)
      {
        _highlight.SetActive(isFocused);
      }
    }

    public void SetSelected(bool isSelected)
    {
      if (_selected != null)
      {
        _selected.SetActive(isSelected);
      }
    }

    #region ControllerInputHandler
    /// <summary>
    /// Only Select is handled. It acts like a click and returns true. Every other input returns
    /// false.
    /// </summary>
    public bool HandleInput(FocusManager.UIInput input)
    {
      if (input == FocusManager.UIInput.Select)
      {
        OnClick(this.gameObject);
        return true;
      }
      return false;
    }

    public bool IsEnabled()
    {
      return _isEnabled;
    }

    public void SetEnabled(bool isEnabled)
    {
      _isEnabled = isEnabled;
    }

    /// <summary>
    /// Explicit interface member that exposes this component's own gameObject to the input system.
    /// </summary>
    GameObject ControllerInputHandler.gameObject
    {
      get { return this.gameObject; }
    }
    #endregion // ControllerInputHandler

    /// <summary>
    /// The clicked object is not used. With no callback assigned, a click does nothing.
    /// </summary>
    private void OnClick(GameObject go)
    {
      if (OnClickCallback != null)
      {
        OnClickCallback();
      }
    }
  }
}
