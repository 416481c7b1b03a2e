/*
 * A window listing a car class's upgrade parts as cards in a pooled scroll view, with a row of
 * class tabs to switch class. SetupWindow fills the tabs and the scroll-view data.
 * WaitForInitialization then waits until cards are assigned before it signals readiness. Clicking
 * a tab plays an out transition, rebuilds the data for the new class, and plays an in transition.
 * Clicking an owned card opens a salvage confirmation, sells the part through the game store,
 * shows the reward popup, and rebuilds tabs, cards and part count when that popup closes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using EB.Sparx;

using PerformanceUpgrades;


public class Inventory_Screen : Window
{
  private DynamicScrollView _dynamicScrollView;
  private UIPanel           _scrollViewPanel;

  private Dictionary<GameObject, Inventory.CardItem> _cardItemCache;
  /// <summary>
  /// Keyed by the tab's own object. The listener cache below is keyed by the listener's object,
  /// because click events pass that object as caller.
  /// </summary>
  private Dictionary<GameObject, Inventory.ClassItem> _carClassItemCache;
  private Dictionary<GameObject, Inventory.ClassItem> _carClassEventListenerCache;

  private List<Inventory.CardItem.ItemData> _allItemsData;

  /// <summary>
  /// Set by the first card assignment and never cleared. Class changes only rebuild scroll-view
  /// data once this is true.
  /// </summary>
  private bool _scrollViewDataReady = false;

  private CarDB.CAR_CLASS _displayCarClass;

  /// <summary>
  /// The active car's class is read first, because the tabs and the inventory data both use
  /// _displayCarClass.
  /// </summary>
  protected override void SetupWindow()
  {
    base.SetupWindow();

    // Current car class
    _displayCarClass = OwnedCarsManager.Instance.GetCar(Profile.Instance.ActiveCarId).recipe.CarClass;

    GameObject carClassAlign = EB.Util.GetObjectExactMatch(this.gameObject, "CarClassAlign");
    _classItems = EB.Util.GetSortedChildren(carClassAlign, "ClassItem");
    _carClassItemCache = new Dictionary<GameObject, Inventory.ClassItem>();
    _carClassEventListenerCache = new Dictionary<GameObject, Inventory.ClassItem>();

    foreach (var item in _classItems)
    {
      Inventory.ClassItem classItem = EB.Util.FindComponent<Inventory.ClassItem>(item);
      _carClassItemCache[item] = classItem;
      classItem.InputHandler.EventListener.onClick += OnClassItemClicked;
      _carClassEventListenerCache[classItem.InputHandler.EventListener.gameObject] = classItem;
    }
    InitializeClassItems();

    InitializeScrollView();

    UpdatePartCount();

    var events = EB.Sparx.Hub.Instance.EventsManager.GetAllEvents<EB.Sparx.TagMultiplierEvent>();
  }

  /// <summary>
  /// Left empty so the base readiness call happens only from WaitForInitialization, once cards
  /// exist.
  /// </summary>
  protected override void WindowReady()
  {
  }

  protected override void OnIntroTransitionComplete()
  {
    base.OnIntroTransitionComplete();

    // The game camera is turned off once this screen is fully shown, and back on when it starts
    // closing.
    FastUtils.ActivateGameCamera(false);
  }

  protected override void OnOutroTransitionBegin()
  {
    base.OnOutroTransitionBegin();

    FastUtils.ActivateGameCamera(true);
  }

  private int GetClassDisplayCount(CarDB.CAR_CLASS c)
  {
    return 0;
  }

  #region Inventory

  List<GameObject> _classItems;

  /// <summary>
  /// Displays the data for each visible class item display to be properly displayed based on current state and data
  /// </summary>
  private void InitializeClassItems()
  {
    var carClasses = EB.Util.GetEnumValues<CarDB.CAR_CLASS>();

    int carClassIndex = 0;
    foreach (var item in _classItems)
    {
      Inventory.ClassItem classItem = _carClassItemCache[item];
      if (carClassIndex < carClasses.Length)
      {
        classItem.CarClass = carClasses[carClassIndex];
        classItem.ItemCount = GetClassDisplayCount(carClasses[carClassIndex]);
        classItem.IsActiveClass = classItem.CarClass == _displayCarClass;
      }
      carClassIndex++; // No need to worry about positioning since data is sorted and left right data printing is reversed from this loop
    }
  }

  /// <summary>
  /// Clicking the tab of the class already shown does nothing.
  /// </summary>
  private void OnClassItemClicked(GameObject caller)
  {
    CarDB.CAR_CLASS carClass = _carClassEventListenerCache[caller].CarClass;

    if (carClass != _displayCarClass)
    {
      UIAudioManager.Instance.PlayAudio("ff7_ui_button_next", AudioEmitter.PlayMode.OneShot);
      EB.Coroutines.Run(DoChangeClassItemAnim(carClass));
    }
  }

  /// <summary>
  /// Holds a UI-animation blocker from before the "_OUT" transition until the "_IN" transition's
  /// callback. The class switch and data rebuild happen while the screen is transitioned out.
  /// </summary>
  private IEnumerator DoChangeClassItemAnim(CarDB.CAR_CLASS nextCarClass)
  {
    var transitionPrefix = GetClassTransitionName(_displayCarClass, nextCarClass);
    UITransition screenTransition = EB.Util.FindComponent<UITransition>(gameObject);
    BusyBlockerManager.Instance.AddBlocker(FastBlockerFlag.UiAnimation, null);

    bool waitingForTransition = true;
    screenTransition.PlayTransitionByName(transitionPrefix + "_OUT", EB.SafeAction.Wrap(this, () =>
    {
      waitingForTransition = false;
    }), false);

    while (waitingForTransition)
    {
      yield return null;
    }

    yield return null;

    _displayCarClass = nextCarClass;
    InitializeClassItems();

    if (_scrollViewDataReady)
    {
      _allItemsData = GetInventoryData();

      _dynamicScrollView.itemData = _allItemsData;
      _dynamicScrollView.RecreateScrollView(false);
    }

    yield return null;

    screenTransition.PlayTransitionByName(transitionPrefix + "_IN", EB.SafeAction.Wrap(this, () =>
    {
      BusyBlockerManager.Instance.RemoveBlocker(FastBlockerFlag.UiAnimation, null);
    }), false);
  }

  /// <summary>
  /// Uses the difference of the enum values. Moving to a higher class gives "LEFT", so "LEFT_OUT"
  /// and "LEFT_IN" play. Moving to a lower class gives "RIGHT".
  /// </summary>
  private string GetClassTransitionName(CarDB.CAR_CLASS oldCarClass, CarDB.CAR_CLASS newCarClass)
  {
    int direction = newCarClass - oldCarClass;
    if (direction == 0)
    {
      return string.Empty;
    }
    else if (direction > 0)
    {
      return "LEFT";
    }
    return "RIGHT";
  }

  /// <summary>
  /// Starts with a fresh card cache each call, including after a salvage. assignItemData is set
  /// before Initialize so the scroll view can fill cards as it creates them.
  /// </summary>
  private void InitializeScrollView()
  {
    _cardItemCache = new Dictionary<GameObject, Inventory.CardItem>();

    GameObject scrollViewGo = EB.Util.GetObjectExactMatch(this.gameObject, "DynamicScrollView");
    _dynamicScrollView   = EB.Util.FindComponent<DynamicScrollView>(scrollViewGo);
    _scrollViewPanel = EB.Util.FindComponent<UIPanel>(scrollViewGo);

    _allItemsData = GetInventoryData();
    _dynamicScrollView.itemData = _allItemsData;
    _dynamicScrollView.assignItemData = EB.SafeAction.Wrap<GameObjectItemPool.Item>(this, HandleCardItemDataAssignment);
    _dynamicScrollView.Initialize();

    StartCoroutine(WaitForInitialization());
  }

  /// <summary>
  /// Waits for the first card assignment plus one frame. It then visits cached cards one per frame,
  /// stopping at the first card whose IsItemReady is true or after the last card, and then calls
  /// the base WindowReady.
  /// </summary>
  private IEnumerator WaitForInitialization()
  {
    while (! _scrollViewDataReady)
    {
      yield return null;
    }
    yield return null;
    foreach (KeyValuePair<GameObject, Inventory.CardItem> item in _cardItemCache)
    {
      bool allReady = true;
      if (! item.Value.IsItemReady())
      {
        allReady = false;
      }

      if (allReady)
      {
        break;
      }
      yield return null;
    }
    yield return null;
    base.WindowReady();
  }

  /// <summary>
  /// Builds rank-major data, with ranks 1 to 3 on the outside and the category UI order on the
  /// inside. With four categories that gives 12 entries, all rank 1 first. Counts come from the
  /// inventory under each part's name for the displayed class.
  /// </summary>
  private List<Inventory.CardItem.ItemData> GetInventoryData()
  {
    List<Inventory.CardItem.ItemData> allInventoryItems = new List<Inventory.CardItem.ItemData>();

    List<PerformanceUpgradeManager.UPGRADE_CATEGORY> categoryOrder = PerformanceUpgrades_Screen.CategoryUIOrder;
     
    for (int rank = 1; rank < 4; rank++)
    {
      for (int i = 0; i < categoryOrder.Count; i++) // vertical placement is separated by categories
      {
        PerformanceUpgradeManager.UPGRADE_CATEGORY category = categoryOrder[i];
        string inventoryPartName = FastUtils.GetUpgradePartInventoryName(_displayCarClass, rank, category);
        Inventory.CardItem.ItemData itemData = new Inventory.CardItem.ItemData();
        itemData.Category = category;
        itemData.Count = EB.Sparx.Hub.Instance.InventoryManager.GetCount(inventoryPartName);
        itemData.Rank = rank;
        itemData.CarClass = _displayCarClass;
        allInventoryItems.Add(itemData);
      }
    }
    return allInventoryItems;
  }

  /// <summary>
  /// Pooled objects are reused, so the card component is cached by object. The click callback is
  /// reassigned on every assignment, so a click always refers to the data the card currently shows.
  /// </summary>
  private void HandleCardItemDataAssignment(GameObjectItemPool.Item item)
  {
    Inventory.CardItem cardItem;
    if (_cardItemCache.ContainsKey(item.gameObject))
    {
      cardItem = _cardItemCache[item.gameObject];
    }
    else
    {
      cardItem = EB.Util.FindComponent<Inventory.CardItem>(item.gameObject);
      _cardItemCache[item.gameObject] = cardItem;
    }

    Inventory.CardItem.ItemData itemData = item.data as Inventory.CardItem.ItemData;
    cardItem.SetData(itemData);
    cardItem.OnClickCallback = EB.SafeAction.Wrap(this, () => { OnCardClicked(itemData); });

    _scrollViewPanel.singleFrameUpdate = true;
    _scrollViewDataReady = true; // the whole thing should be ready when we've completed the first item
  }

  /// <summary>
  /// Returns the gacha box of the first valid "inv" redeemer in any valid pricing, or null if there
  /// is none. A token with no box logs an error and returns null.
  /// </summary>
  private EB.Sparx.GachaBox GetSalvageGachaBox(string itemName)
  {
    EB.Sparx.GameStoreItem gameStoreItem = EB.Sparx.Hub.Instance.GameStoreManager.GetItem(itemName);
    List<EB.Sparx.GameStorePricing> gameStorePricing = gameStoreItem.Pricings;
    foreach (EB.Sparx.GameStorePricing pricing in gameStorePricing)
    {
      if (pricing.IsValid)
      {
        List<RedeemerItem> sell = pricing.Sell;
        foreach (RedeemerItem r in sell)
        {
          if (r.IsValid)
          {
            if (r.Type == "inv")
            {
              EB.Sparx.GachaBox box = EB.Sparx.Hub.Instance.GachaManager.GetBoxForToken(r.Data);
              if (box == null)
              {
                EB.Debug.LogError("Could not find a box for token " + r.Data);
              }
              return box;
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
    return null;
  }

  /// <summary>
  /// Only cards with a positive count open the popup. Its result table gives "salvage" (default
  /// false) and "qty" (default 1). The store item is fetched again to get a pricing, and the sale
  /// runs only when salvage was confirmed and a pricing was found. Otherwise the in-progress flag
  /// is cleared.
  /// </summary>
  private void OnCardClicked(Inventory.CardItem.ItemData itemData)
  {
    if (itemData.Count > 0)
    {
      _salvageInProgress = true;
      SalvageConfirm_Popup.InitInfo confirmInfo = new SalvageConfirm_Popup.InitInfo();
      confirmInfo.itemType = SalvageConfirm_Popup.SalvageItemType.PART;
      confirmInfo.partCategory = itemData.Category;
      confirmInfo.partClass = itemData.CarClass;
      confirmInfo.partRank = itemData.Rank;
      confirmInfo.partQuantity = itemData.Count;
      confirmInfo.sellBox = GetSalvageGachaBox(itemData.GetInventoryPartName());
      SalvageConfirm_Popup.Open(confirmInfo, EB.SafeAction.Wrap<System.Collections.Hashtable>(this, (System.Collections.Hashtable salvageData) =>
      {
        bool salvage = EB.Dot.Bool("salvage", salvageData, false);
        int salvageQty = EB.Dot.Integer("qty", salvageData, 1);
        EB.Sparx.GameStoreItem item = EB.Sparx.Hub.Instance.GameStoreManager.GetItem(itemData.GetInventoryPartName());
        EB.Sparx.GameStorePricing pricing = null;
        if (item != null)
        {
          itemData.SetGameStoreData(item);
          pricing = itemData.Pricing;
        }
        if (salvage && pricing != null)
        {
          DoSalvage(salvageQty, pricing);
        }
        else
        {
          _salvageInProgress = false;
        }
      }));
    }
  }
  
  /// <summary>
  /// Sends one sell order for the requested count. The mission-point listener is switched on just
  /// before selling. A null pricing skips the store and reports an error string, so the error popup
  /// path runs.
  /// </summary>
  private void DoSalvage(int salvageCount, EB.Sparx.GameStorePricing pricing)
  {
    List<EB.Sparx.GameStoreSellOrder> sellOrders = new List<EB.Sparx.GameStoreSellOrder>();
    if (pricing != null)
    {
        sellOrders.Add(new EB.Sparx.GameStoreSellOrder(pricing, salvageCount));
        MissionPointHelper.Instance.SetMissionPointListener(true);
        EB.Sparx.Hub.Instance.GameStoreManager.SellItems(sellOrders.ToArray(), BlockingUiAction.Wrap<string, List<RedeemerItem>>(this, FastBlockerFlag.ServerCommunication, EB.SafeAction.Wrap<string, List<RedeemerItem>>(this, OnPartSalvage)));
    }
    else
    {
        OnPartSalvage("No pricing available for part", null);
    }
  }

  private void OnPartSalvage(string err, List<EB.Sparx.RedeemerItem> redeemers)
  {
    // An empty error with redeemers shows the reward popup. Closing it rebuilds tabs, cards and
    // the part count and switches the listener off. A null list and a non-empty error each clear
    // the in-progress flag, the latter after the error window closes.
    if (string.IsNullOrEmpty(err))
    {
      if (redeemers != null)
      {
        WindowManager.WindowInitInfo windowData = new WindowManager.WindowInitInfo();
        List<List<EB.Sparx.RedeemerItem>> rewards = new List<List<RedeemerItem>>();
        rewards.Add(redeemers);
        SecondaryReward_Popup.InitInfo secondaryReward = new SecondaryReward_Popup.InitInfo(rewards, SecondaryReward_Popup.RewardType.SalvageParts, string.Empty, SecondaryReward_Popup.BackgroundType.Texture);
        windowData.data = secondaryReward;
        WindowManager.Instance.Open(FastWindowLayer.Popup, "SecondaryReward_Popup", windowData, EB.SafeAction.Wrap<WindowManager.WindowInfo>(this, (WindowManager.WindowInfo info) =>
        {
          InitializeClassItems();
          InitializeScrollView();
          UpdatePartCount();
          MissionPointHelper.Instance.SetMissionPointListener(false);
          _salvageInProgress = false;
        }), false);
      }
      else
      {
        EB.Debug.LogError("Redeemers list is null!");
        _salvageInProgress = false;
      }
    }
    else
    {
      WindowManager.Instance.ShowError(err, EB.SafeAction.Wrap<WindowManager.WindowInfo>(this, (WindowManager.WindowInfo info) =>
      {
        _salvageInProgress = false;
      }));
    }
  }

  public override void OnBackClicked()
  {
    // The mission-point listener is switched off on back and on teardown, as well as after a
    // successful salvage.
    MissionPointHelper.Instance.SetMissionPointListener(false);
    base.OnBackClicked();
  }

  protected override void TeardownWindow()
  {
    var events = EB.Sparx.Hub.Instance.EventsManager.GetAllEvents<EB.Sparx.TagMultiplierEvent>();
    MissionPointHelper.Instance.SetMissionPointListener(false);
    base.TeardownWindow();
  }

  #endregion // Inventory

  #region Combine Demo

  private void ShowCombineSuccess(PerformanceUpgrades.CombineInventoryPartTransaction combineResult)
  {
    // Both combine popups show fixed text. Only the failure popup uses the result, to print its
    // fail reason.
    Generic_Popup.Open("COMBINE CARDS", "Success!", true, new string[] { "OK" });
  }

  private void ShowCombineFailure(PerformanceUpgrades.CombineInventoryPartTransaction combineResult)
  {
    string fail = "Failed! Fail reason: '" + combineResult.FailReason.ToString() + "'";
    Generic_Popup.Open("COMBINE CARDS", fail, true, new string[] { "OK" });
  }
  #endregion // Combine Demo

  
  /// <summary>
  /// Shows the total number of owned parts from the owned-cars manager, not a per-class count.
  /// </summary>
  private void UpdatePartCount()
  {
    int partCount = OwnedCarsManager.Instance.NumOwnedParts;
    string carCountFormatted = EB.Localizer.Format("ID_UI_INVENTORY_PART_COUNT", partCount);
    EB.UIUtils.SetLabelContents(this.gameObject, "PartsCountLabel", carCountFormatted);
  }

  /// <summary>
  /// Set to true when a salvage confirmation opens, and cleared on each path where that flow ends.
  /// </summary>
  bool _salvageInProgress = false;
}
