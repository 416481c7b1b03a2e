using EB;
using EB.Sparx;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PerformanceUpgrades
{
  public class PerformanceUpgradeSpeedup_Popup : Window
  {
    //--- Fields ---//

    // Popup
    public PerformanceUpgradePart_Popup.InitInfo initInfo;
    public OwnedCarsManager.CarRecord CarRecord;
    public CarDB.CarMetaData CarMetaData;
    public UpgradeAttributeData UpgradeAttributeData;
    public MechanicsManager.MechanicInfo Mechanic;

    private List<SpeedupItem.ItemData> _itemDataList = new List<SpeedupItem.ItemData> ();
    private int _lastCheckedTimeRemaining = -1;
    private List<int> _freeHurryTimes = new List<int> ();

    // Upgrade Part
    private UpgradePart _activeUpgradePart;

    // Close Button
    private GameObject _closeButton;

    // Ask Crew Button
    private GameObject _askCrewContainer;
    private SharedComponentButtonInputHandler _askCrewButton;

    // Background
    private UISprite _background;

    // Timer
    private VehicleInfoObserver _vehicleInfoObserver;

    // Car Texture
    private UIScalingTextureRef _carTexture;

    // Time Remaining
    private TimestampDisplay _timeRemaining;

    private UIScrollBar _speedupScrollbar;
    private ScrollViewInfo<SpeedupItem, SpeedupItem.ItemData> _scrollViewInfo;
    private bool _isUpdatingFreeItems;

    //--- Methods ---//

    protected override void SetupWindow ()
    {
      base.SetupWindow ();

      if ( windowInfo.initData != null && windowInfo.initData.data != null )
      {
        initInfo = windowInfo.initData.data as PerformanceUpgradePart_Popup.InitInfo;
      }

      if ( initInfo == null )
      {
        EB.Debug.LogError ("{0} > No valid data passed in to open this popup! Closing ...", GetType ().Name);

        CloseWindow ();
        return;
      }

      if ( initInfo.Mechanic == null )
      {
        EB.Debug.LogError ("{0} > No valid mechanic data passed in to open this popup! Closing ...", GetType ().Name);

        CloseWindow ();
        return;
      }
      Mechanic = initInfo.Mechanic;

      CarRecord = OwnedCarsManager.Instance.GetCar (Mechanic.CarId);

      // Verify CarRecord before continuing
      if ( CarRecord == null )
      {
        EB.Debug.LogError ("{0} > Failed to find car record! Closing ...", GetType().Name);

        CloseWindow();
        return;
      }

      CarMetaData = CarDB.GetCarMetaData (CarRecord.recipe.hash);

      UpgradeAttributeData = CarRecord.recipe.PerformanceUpgradeAttributeData;

      CacheReferences ();

      if ( Mechanic.TaskType == MechanicsManager.MechanicInfo.TASK_TYPE.MAINTENANCE )
      {
        _activeUpgradePart.gameObject.SetActive (false);
        _carTexture.gameObject.SetActive (true);

        EB.UIUtils.SetLabelContents (gameObject, "TitleLabel", "ID_UI_REPAIR_SPEEDUP_POPUP_TITLE");

        SetupCarTexture ();
      }
      else if ( Mechanic.TaskType == MechanicsManager.MechanicInfo.TASK_TYPE.UPGRADE )
      {
        _activeUpgradePart.gameObject.SetActive (true);
        _activeUpgradePart.SetData (initInfo.CarUpgradeState, initInfo.UpgradePartData,
          UpgradePart.UpgradePartState.Default);

        EB.UIUtils.SetLabelContents (gameObject, "TitleLabel", "ID_UI_PERF_UPGRADE_PART_SPEEDUP_POPUP_TITLE");

        _carTexture.gameObject.SetActive (false);
      }
      
      _vehicleInfoObserver.ObservedCarId = Mechanic.CarId;
      _timeRemaining.Timestamp = Mechanic.TaskEndTimestamp;

      // Load the available speedup items upfront so we can decide whether or not to offer our "Ask Your Crew For Help" button.
      SetupSpeedupListItems();

      // Ask Crew
      // This function also handles finishing setup of the item list once Ask Your Crew For Help
      // UI is known to be displayed or not displayed.
      SetupAskCrewButton (SafeAction.Wrap (this, () => { SetupScrollView (); }));

      // Prevent popup upgrade part from processing tap inputs.
      BasicInputHandler activeUpgradePartInputHandler = _activeUpgradePart.gameObject.FindComponent<BasicInputHandler>();
      activeUpgradePartInputHandler.SetEnabled( false );

      // Close Button
      BasicInputHandler closeButtonInputHandler = _closeButton.FindComponent<BasicInputHandler> ();

      closeButtonInputHandler.EventListener.onClick += SafeAction.Wrap<GameObject> (this, ( GameObject obj ) =>
      {
        UIAudioManager.Instance.PlayAudio ("ff7_ui_button_back", AudioEmitter.PlayMode.OneShot);

        CloseWindow ();
      });

      // Scrim
      GameObject scrim = gameObject.GetObjectExactMatch ("Scrim");

      UIEventListener.Get (scrim).onClick += SafeAction.Wrap<GameObject> (this, ( GameObject obj ) =>
      {
        UIAudioManager.Instance.PlayAudio ("ff7_ui_button_back", AudioEmitter.PlayMode.OneShot);

        CloseWindow ();
      });

      // Ask Crew Button
      _askCrewButton.eventListener.onClick += SafeAction.Wrap<GameObject> (this, ( caller ) =>
      {
        HandleAskCrew ();
      });

      PerformanceUpgradeManager.Instance.MechanicsManager.OnMechanicsUpdated += HandleMechanicsUpdated;
    }

    protected override void OnOutroTransitionBegin ()
    {
      base.OnOutroTransitionBegin ();

      // Invalid our preventative blocker so we don't stop application flow if this blocker exists without a matching
      // removal
      if ( BusyBlockerManager.Instance.CheckBlocker ( FastBlockerFlag.RefreshScrollView ) )
        BusyBlockerManager.Instance.RemoveBlocker ( FastBlockerFlag.RefreshScrollView, null );
    }

    protected override void TeardownWindow ()
    {
      PerformanceUpgradeManager.Instance.MechanicsManager.OnMechanicsUpdated -= HandleMechanicsUpdated;

      base.TeardownWindow();
    }

    protected override void WindowReady ()
    {

    }

    private void CacheReferences ()
    {
      // Background
      _background = gameObject.FindComponentUnder<UISprite> ( "Background" );

      // Close Button
      _closeButton = gameObject.GetObjectExactMatch ("CloseButton");

      // Scroll View
      GameObject scrollViewContainer = gameObject.GetObjectExactMatch ("ScrollViewContainer");

      _scrollViewInfo = new ScrollViewInfo<SpeedupItem, SpeedupItem.ItemData> (scrollViewContainer);

      // Active Upgrade Part
      _activeUpgradePart = gameObject.FindComponentUnder<UpgradePart> ("ActiveUpgradePart");

      // Ask Crew
      _askCrewContainer = gameObject.GetObjectExactMatch ("AskCrewContainer");
      _askCrewButton = _askCrewContainer.FindComponentUnder<SharedComponentButtonInputHandler> ("AskCrewButton");

      // Timer
      _vehicleInfoObserver = gameObject.FindComponentUnder<VehicleInfoObserver> ("VehicleInfoObserver");

      // Car Texture
      _carTexture = gameObject.FindComponentUnder<UIScalingTextureRef> ("CarTexture");

      // Time Remaining
      _timeRemaining = gameObject.FindComponentUnder<TimestampDisplay> ("TimeRemainingContainer");

      _speedupScrollbar = gameObject.FindComponentUnder<UIScrollBar>("Scrollbar");
    }

    private void SetupScrollView ()
    {
      _scrollViewInfo.DynamicScrollView.itemData = _itemDataList;
      _scrollViewInfo.DynamicScrollView.assignItemData = SafeAction.Wrap<GameObjectItemPool.Item> (this, HandleItemDataAssignment);

      _scrollViewInfo.ItemData = _itemDataList;
      _scrollViewInfo.RefreshScrollView ();

      _scrollViewInfo.UiScrollView.horizontalScrollBar = _speedupScrollbar;
      _scrollViewInfo.UiScrollView.UpdatePosition ();
    }

    private void HandleItemDataAssignment (GameObjectItemPool.Item poolItem)
    {
      SpeedupItem item;

      if ( _scrollViewInfo.ItemCache.ContainsKey ( poolItem.gameObject ) )
      {
        item = _scrollViewInfo.ItemCache[poolItem.gameObject];
      }
      else
      {
        item = poolItem.gameObject.FindComponent<SpeedupItem> ();

        item.OnBuyClick = SafeAction.Wrap<SpeedupItem> (this, OnBuyClick);
        item.OnUseClick = SafeAction.Wrap<SpeedupItem> (this, OnUseClick);

        _scrollViewInfo.ItemCache[poolItem.gameObject] = item;
      }

      var data = poolItem.data as SpeedupItem.ItemData;
      item.SetData ( data );
    }

    private void HandleMechanicsUpdated ()
    {
      string carId = CarRecord.carId;
      PerformanceUpgradeManager.UPGRADE_CATEGORY upgradeCategory = initInfo.UpgradeCategory;
      MechanicsManager.MechanicInfo.TASK_TYPE taskType = Mechanic.TaskType;

      MechanicsManager.MechanicInfo mechanicInfo = PerformanceUpgradeManager.Instance.MechanicsManager.GetMechanicWorkingOn( carId, taskType, upgradeCategory );

      // If we no longer have an associated task then it has finished so close
      if ( mechanicInfo == null )
      {
        CloseWindow();
        return;
      }

      // If we don't close we still need to update our local mechanic data
      Mechanic = mechanicInfo;

      _timeRemaining.Timestamp = Mechanic.TaskEndTimestamp;
    }

    private void SetupCarTexture ()
    {
      // Setup car thumbnail
      CarThumbnailManager.Instance.AssignCustomOrStockThumbnail (_carTexture, CarRecord.carId);
    }

    private string GetInventoryPartName ()
    {
      int maxStageInt = (int)initInfo.UpgradePartData.CurrentStage;

      CarDB.CAR_CLASS classType = CarRecord.recipe.CarClass;

      return FastUtils.GetUpgradePartInventoryName ( classType, maxStageInt, initInfo.UpgradeCategory );
    }

    private void OnBuyClick ( SpeedupItem item )
    {
      // Ensure player has enough to compensate for short-comings in item quantity or hurry time
      CurrencyUIUtils.RunSufficientFundsChecks (item.itemData.HardCurrencyCost, 0, 0, SafeAction.Wrap (this,(CurrencyUIUtils.SufficientFundsCheckResults result ) => 
      {
        switch ( result )
        {
          case CurrencyUIUtils.SufficientFundsCheckResults.COMPLETED:
            DoPurchaseAndUse ( item );

            break;

          case CurrencyUIUtils.SufficientFundsCheckResults.SENT_TO_STORE:
            HandleGotoStore ();

            break;
        }
      }));
    }

    private void HandleGotoStore ()
    {
      WindowManager.Instance.Open ( FastWindowLayer.Popup, "CurrencyStore_Screen" );
    }

    private void DoPurchaseAndUse(SpeedupItem item)
    {
      Hashtable taskInfo = new Hashtable();

      taskInfo["timerId"] = Mechanic.TaskId;
      taskInfo["carId"] = Mechanic.CarId;

      if (item != null && item.itemData != null && item.itemData.Pricing != null)
      {
        // NOTE: We always buy one since we always have zero item count here!
        GameStoreBuyOrder order = new GameStoreBuyOrder(item.itemData.Pricing, 1, taskInfo);
        EB.Sparx.Hub.Instance.GameStoreManager.BuyAndUseItem(order, BlockingUiAction.Wrap<string, List<RedeemerItem>>(this, FastBlockerFlag.ServerTransaction, (error, redeemers) =>
        {
          // check for errors
          if (!string.IsNullOrEmpty(error))
          {
            // this is bad, log an error, we don't get charged if an error happened
            EB.Debug.LogError("GameStoreManager UseItem failed for: OnBuyClick > {0} (x{1})", item.itemData.Name, item.itemData.ItemCount);

            // show error message
            WindowManager.Instance.ShowError(error);

            // Cannot find upgrade or ran into error, close this popup
            CloseWindow();
          }
          else
          {
            // Play a nice KA-CHING! sound for consuming HC if there is a cost.
            if (item.itemData.HardCurrencyCost > 0)
              UIAudioManager.Instance.PlayAudio("ff7_ui_buy_hard_currency", AudioEmitter.PlayMode.OneShot);
          }
        }), true);
      }
      else
      {
        // this should never happen, tell player there was an error and log
        WindowManager.Instance.ShowError("ID_UI_ERROR_MISSING_GAMESTORE_ITEM");
      }
    }

    private void OnUseClick ( SpeedupItem item )
    {
      var itemName = item.itemData.Name;
      var inventory = Hub.Instance.InventoryManager;
      var itemCount = inventory.GetCount(itemName);

      EB.Debug.Log ( "OnUseClick > {0} (x{1})", itemName, itemCount );

      if ( itemCount > 0 )
      {
        Hashtable taskInfo = new Hashtable();

        taskInfo ["timerId"] = Mechanic.TaskId;
        taskInfo ["carId"] = Mechanic.CarId;

        var gameStore = Hub.Instance.GameStoreManager;
        var gameItem = gameStore.GetItem( itemName );

        if (gameItem != null)
        {
          gameStore.UseItem(gameItem, taskInfo, BlockingUiAction.Wrap<string, List<RedeemerItem>>(this, FastBlockerFlag.ServerTransaction, (error, results) =>
          {
            if (string.IsNullOrEmpty(error))
            {
              EB.Debug.Log("GameStoreManager UseItem succeeded for: OnUseClick > {0} (x{1})", itemName, itemCount);

              RefreshSpeedupScrollView();
            }
            else
            {
              EB.Debug.LogError("GameStoreManager UseItem failed for: OnUseClick > {0} (x{1})", itemName, itemCount);

              // An error happened while using the item, close this window to prevent further GUI flow issues
              // from being encountered. No need to show an error here.
              CloseWindow();
            }
          }));
        }
        else
        {
          EB.Debug.LogError("'{0}' > Missing GameStore Item for '{1}'", GetType().Name, item.name);
        }
      }
#if UNITY_EDITOR
      else
      {
        EB.Debug.LogError("'{0}' > Invalid Item Count for '{1}'. This should not have happened as zero items show a buy option instead of a use.", GetType().Name, item.name);
      }
#endif
    }

    private void SetupAskCrewButton (EB.Action completeCallback)
    {
      // Show 'Ask Your Crew For Help' only when the following criteria is met:
      //  1) An alliance is owned.
      //  2) The alliance contains at least one other member.
      //  3) The mechanic has not been helped yet.
      bool crewHaveEnoughMembers = false;
      Alliance currentAlliance = null;
      if (Hub.Instance.AlliancesManager != null && Hub.Instance.AlliancesManager.DB != null)
      {
        currentAlliance = Hub.Instance.AlliancesManager.DB.currentAlliance;
        if (currentAlliance != null)
        {
          // NOTE: Count includes "current" player.
          crewHaveEnoughMembers = (currentAlliance.numMembers > 1);
        }
      }

      bool canAskForHelp = (currentAlliance != null) && !HasSentHelpRequest() && Tuning.Instance.EnableCrewHelp;
      if (!canAskForHelp || !crewHaveEnoughMembers)
      {
        _askCrewContainer.SetActive(false);

        StartCoroutine(FitScrollViewToBackground(true, completeCallback));
      }
      else if ( completeCallback != null )
        completeCallback();
    }

    private bool HasSentHelpRequest()
    {
      // See if the current task has already had help requested, either on the mechanic itself
      // or through one of the sent help requests.
      if (Mechanic.Helped)
      {
        return true;
      }

      // Otherwise, search for existing invites.
      var taskId = Mechanic.TaskId;
      var sentRequests = Hub.Instance.InvitesManager.sentRequests;
      foreach (var item in sentRequests)
      {
        var targetTaskId = EB.Dot.String("tid", item.data, string.Empty);
        if (targetTaskId == taskId)
        {
          return true;
        }
      }

      return false;
    }

    private void HandleAskCrew ()
    {
      Hashtable helpRequestData = Mechanic.GetHelpRequestData ();

      Hub.Instance.AlliancesManager.RequestMembers ( "help", helpRequestData,
        BlockingUiAction.Wrap<string, string, AlliancesDB> ( this, FastBlockerFlag.ServerTransaction, ( err, locErr, db ) =>
      {
        // Hide the button
        _askCrewContainer.SetActive ( false );

        // Start coroutine to perform smooth display transition for scrollview.
        StartCoroutine ( FitScrollViewToBackground ( false ) );
      }));
    }

    private void SetupSpeedupListItems ()
    {
      var gameStore = Hub.Instance.GameStoreManager;
      List<GameStoreItem> speedupItems = gameStore.GetItemsForCategory("hurry_items");

      var inventory = Hub.Instance.InventoryManager;

      _itemDataList.Clear();
      _freeHurryTimes.Clear();
      foreach ( var item in speedupItems )
      {
        if (!item.IsValid || !item.Enabled)
        {
          continue;
        }

        int itemCount = inventory.GetCount(item.Name);
        int itemTimeReduction = 0;
        bool isFreeHurryType = false;
        foreach ( var redeemer in item.Redeemers )
        {
          if (redeemer.Type == "hurrymechanic")
          {
            int redeemerData = 0;
            if ( int.TryParse ( redeemer.Data, out redeemerData ) )
            {
              itemTimeReduction += (redeemer.Quantity * redeemerData);
            }
          }
          else if ( redeemer.Type == "freehurry" )
          {
            isFreeHurryType = true;
            int redeemerData = 0;
            if ( int.TryParse ( redeemer.Data, out redeemerData ) )
            {
              itemTimeReduction += (redeemer.Quantity * redeemerData);
            }
          }
        }

        int cheapestHardCurrencyCost = -1;
        var cheapestPricing = FastUtils.GetCheapestGameStorePricing(item, "hc", out cheapestHardCurrencyCost);

        bool canAddItemToList = itemCount > 0;
        bool canBuyItems = cheapestHardCurrencyCost >= 0 && !isFreeHurryType;

        bool isApplicableFreeHurryItem = false;
        if (isFreeHurryType)
        {
          // NOTE: itemTimeReduction is a negative value, but TimeRemaining is always positive.
          int hurryTime = Mathf.Abs(itemTimeReduction);
          isApplicableFreeHurryItem = (_timeRemaining.TimeRemaining <= hurryTime);
          if (!isApplicableFreeHurryItem)
          {
            // Also cache the hurry time for free items so they can be added once they are ready.
            _freeHurryTimes.Add(hurryTime);
          }
        }

        TutorialManager.Tutorial latestTutorial = TutorialManager.Instance.GetCurrentRunningTutorial (TutorialManager.TUTORIAL_TYPE.SEQUENTIAL);
        bool isValid = false;

        if (latestTutorial != null && latestTutorial.TutorialSequencePath.Contains ("sequence_tutorial_car_maintenance_1"))
        {
          isValid = isFreeHurryType ? isApplicableFreeHurryItem : canAddItemToList;
        }
        else
        {
          isValid = isFreeHurryType ? isApplicableFreeHurryItem : (canAddItemToList || canBuyItems);
        }

        if ( isValid )
        {
          var speedupData = new SpeedupItem.ItemData ();
          speedupData.Name = item.Name;
          speedupData.Title = item.Title;
          speedupData.Pricing = cheapestPricing;
          speedupData.Description = item.Description;
          speedupData.ItemCount = itemCount;
          speedupData.HardCurrencyCost = cheapestHardCurrencyCost;
          speedupData.ItemTimeReduction = itemTimeReduction;
          speedupData.IsFreeHurry = isFreeHurryType;

          int.TryParse ( item.Image, out speedupData.QualityIndex );

          _itemDataList.Add ( speedupData );
        }
      }

      _itemDataList.Sort ((SpeedupItem.ItemData x, SpeedupItem.ItemData y) =>
      {
        return y.ItemTimeReduction - x.ItemTimeReduction;
      });
    }

    private void RefreshSpeedupScrollView ()
    {
      // Only refresh if a positive time remaining value (e.g. if current task hasn't expired)
      if ( _timeRemaining.TimeRemaining > 1 )
      {
        SetupSpeedupListItems();

        // Refresh scrollview
        _scrollViewInfo.RefreshScrollView();
      }
    }

    private IEnumerator FitScrollViewToBackground ( bool immediate, EB.Action completeCallback = null )
    {
      // This blocker is set so we don't early initialize the update input system that would allow the user to
      // trigger another refresh call while waiting for the scrollview/setup to complete.
      BusyBlockerManager.Instance.AddBlocker ( FastBlockerFlag.UiAnimation, null );

      bool transitionOutNotComplete;
      if ( immediate )
      {
        transitionOutNotComplete = false;
        _scrollViewInfo.UiPanel.enabled = false;
      }
      else
      {
        transitionOutNotComplete = true;
        _scrollViewInfo.UiTransition.PlayTransitionByName ( "OUT", SafeAction.Wrap ( this, () => transitionOutNotComplete = false ) );
      }

      while ( transitionOutNotComplete )
        yield return null;

      // Reset the container position and set clipping area to background rect minus some padding
      var containerPos = _scrollViewInfo.Container.transform.localPosition;
      containerPos.x = 0;
      _scrollViewInfo.Container.transform.localPosition = containerPos;

      var baseClipRegion = _scrollViewInfo.UiPanel.baseClipRegion;
      baseClipRegion.z = _background.width - 8f;
      _scrollViewInfo.UiPanel.baseClipRegion = baseClipRegion;

      // If we've already been initialized at least once then we need to reinitialize with new bounds.
      if ( _scrollViewInfo.ScrollViewInitializeCalled )
      {
        bool initNotComplete = true;
        _scrollViewInfo.DynamicScrollView.Initialize ( SafeAction.Wrap ( this, () => initNotComplete = false ) );

        while ( initNotComplete )
          yield return null;
      }

      // Show scroll view with transitions to smooth things out
      bool showScrollViewNotComplete;
      if ( immediate )
      {
        showScrollViewNotComplete = false;
        _scrollViewInfo.UiPanel.enabled = true;
      }
      else
      {
        showScrollViewNotComplete = true;
        _scrollViewInfo.UiTransition.PlayTransitionByName ( "IN", SafeAction.Wrap ( this, () => showScrollViewNotComplete = false ) );
      }

      while ( showScrollViewNotComplete )
        yield return null;

      BusyBlockerManager.Instance.RemoveBlocker ( FastBlockerFlag.UiAnimation, null );

      if ( completeCallback != null )
        completeCallback ();
    }

    private void Update ()
    {
      if ( state == State.Loading )
      {
        if ( _scrollViewInfo.ScrollViewInitializeCompleted )
          base.WindowReady ();
      }
      else if ( state == State.Open )
      {
        // Check the current remaining time against our local cache and see if it is changed.
        if ( !BusyBlockerManager.Instance.CheckBlocker ( FastBlockerFlag.RefreshScrollView ) && _timeRemaining.TimeRemaining != _lastCheckedTimeRemaining )
        {
          // Cache our new timeinfo
          _lastCheckedTimeRemaining = _timeRemaining.TimeRemaining;

          // Check for applicable useful items and reload the list again.
          int applicableItemIndex = _freeHurryTimes.FindLast(item => item > _timeRemaining.TimeRemaining);
          if (applicableItemIndex > 0)
          {
            EB.Debug.Log("{0} > Need to refresh for free hurry time.", GetType().Name);
            BusyBlockerManager.Instance.AddBlocker(FastBlockerFlag.RefreshScrollView, null );

            var caller = this;
            EB.Coroutines.SetTimeout ( () =>
            {
              BusyBlockerManager.Instance.RemoveBlocker( FastBlockerFlag.RefreshScrollView, null );

              // This callback still occurs even if the view has closed. Only refresh if we still have references.
              if ( caller != null )
              {
                RefreshSpeedupScrollView();
              }
            }, 1500 );
          }
        }
      }
    }

    //--- Classes ---//

    private class ScrollViewInfo<ITEM_TYPE, DATA_TYPE>
    {
      public List<DATA_TYPE> ItemData;
      public Dictionary<GameObject, ITEM_TYPE> ItemCache;
      public DynamicScrollView DynamicScrollView;
      public UIScrollView UiScrollView;
      public UIPanel UiPanel;
      public UITransition UiTransition;
      public UICenterOnInputHandler CenterScrollViewOnInputHandler;
      public GameObject Container;
      public bool ScrollViewInitializeCalled;
      public bool ScrollViewInitializeCompleted;

      public ScrollViewInfo ( GameObject dynamicViewContainer )
      {
        Container = dynamicViewContainer;

        CenterScrollViewOnInputHandler = dynamicViewContainer.FindComponent<UICenterOnInputHandler> ();

        DynamicScrollView = dynamicViewContainer.FindComponent<DynamicScrollView> ();

        // Assert if transform isn't origin because our calculations and clipping setup don't handle if something else
        // other than the scrollview origin is set.
        if ( DynamicScrollView.transform.localPosition.x != 0 || DynamicScrollView.transform.localPosition.y != 0 )
        {
          EB.Debug.LogError ("DynamicScrollView must start positioned at localPosition origin!");
        }

        ItemCache = new Dictionary<GameObject, ITEM_TYPE> ();

        ItemData = new List<DATA_TYPE> ();

        UiScrollView = dynamicViewContainer.FindComponent<UIScrollView> ();

        UiPanel = dynamicViewContainer.FindComponent<UIPanel>();

        UiTransition = dynamicViewContainer.FindComponent<UITransition>();
      }

      public void Reset ()
      {
        ItemData.Clear ();
        ItemCache.Clear();
      }

      public void RefreshScrollView ()
      {
        if ( ScrollViewInitializeCalled )
        {
          DynamicScrollView.RecreateScrollView ();
        }
        else
        {
          ScrollViewInitializeCompleted = false;

          DynamicScrollView.Initialize ( () => ScrollViewInitializeCompleted = true );

          ScrollViewInitializeCalled = true;
        }
      }
    }
  }
}
