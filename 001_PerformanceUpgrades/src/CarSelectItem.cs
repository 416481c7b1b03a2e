/*
 * A list cell for one car slot in a car selection list: a slot holding an owned car, an empty
 * slot, or a locked slot that can be bought. Start caches child objects by exact name and wires
 * the click handlers. SetData then switches containers on and off from an ItemData. Data passed to
 * SetData before Start is only stored, and CacheReferences replays it once the references exist.
 * Clicking the Selected frame's collider makes the car active, clicking the item fires
 * onClickCallback and clears the new-car marker, and mechanic updates refresh the upgrading badge
 * until OnDestroy unsubscribes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using PerformanceUpgrades;
using EB.Sparx;

public class CarSelectItem : MonoBehaviour, ControllerInputHandler
{
    /// <summary>
    /// Invoked from OnItemClicked, which both a tap on the DragHandler object and a controller
    /// Select reach.
    /// </summary>
    public EB.Action onClickCallback;
    /// <summary>
    /// Invoked when the FavouriteInputHandler object is clicked; the item reads favourite state
    /// from Profile only in SetData, so the icons change on the next SetData call.
    /// </summary>
    public EB.Action onFavouriteCallback;

    private GameObject _highlight;          // Container for the highlighted version of this item
    private GameObject _selected;           // Constant frame to show player which item is selected
    private GameObject _selectedSalvage;    // Separate silhouette to mark cars we've selected to send to salvage
    private GameObject _favouriteItem;      // Container for this item shown when this car is favourited
    private GameObject _nonFavouriteItem;   // Container for this item shown when this car is NOT favourited
    private GameObject _occupiedStateContainer;
    private GameObject _unoccupiedStateContainer;
    private GameObject _lockedStateContainer;
    private GameObject _carUsedContainer;   // Container for 'Car is used with...' text
    private GameObject _repairRequired;     // Symbol to show that a car cannot be used until garage has been upgraded sufficiently
    private GameObject _slotCostContainer;  // Shows the cos of buying a new slot.
    private GameObject _disabledItem;       // Container for this item shown when this car is not usable
    private UIScalingTextureRef _carTexture;         // Reference to the car's icon, use this for selected and highlighted.
    private EngineOilItem _engineOilItem;           // Reference to the oil for this car.
    private VehicleInfoObserver _vehicleInfoObserver;
    /// <summary>
    /// Set at the end of CacheReferences; until then SetData only stores its argument, because
    /// every container field below would still be null.
    /// </summary>
    private bool _referencesCached;

    private GameObject _upgradingContainer;
    private GameObject _newHighlight;
    private GameObject _selectButton;

    public ItemData itemData { get; private set; }

    /// <summary>
    /// Left empty; the focus highlight is driven by ItemData.isFocused inside SetData instead.
    /// </summary>
    public void SetFocus(bool isFocused)
    {
    }

    /// <summary>
    /// False before Start has run, since _carTexture is only assigned in CacheReferences.
    /// </summary>
    public bool IsItemReady()
    {
        return itemData != null && _carTexture != null && _carTexture.IsReady();
    }

    public void SetSelected(bool isSelected)
    {
        if(_selected != null)
        {
            _selected.SetActive(isSelected);
        }

        if(_selectButton != null && itemData != null && itemData.carRecord != null)
        {
            // The select button shows only for a car that is not already active, matching
            // OnSelected, which ignores clicks on the active car.
            _selectButton.SetActive(itemData.carRecord.carId != Profile.Instance.ActiveCarId);
        }
    }

    public void SetSelectedForSalvage(bool isSelected)
    {
        if (_selectedSalvage != null)
        {
            _selectedSalvage.SetActive(isSelected);
        }
    }

    /// <summary>
    /// Dereferences itemData.carRecord and _newHighlight without checks, so it must only run for an
    /// occupied slot after references are cached, as OnItemClicked ensures.
    /// </summary>
    private void NewCarViewed()
    {
        Profile.Instance.NewCarViewed(itemData.carRecord.carId);
        _newHighlight.SetActive(false);
    }

    /// <summary>
    /// Controller Select takes the same path as a tap; any other input returns false to report it
    /// as not handled.
    /// </summary>
    public bool HandleInput(FocusManager.UIInput input)
    {
        if (input == FocusManager.UIInput.Select)
        {
            OnItemClicked(gameObject);
            return true;
        }

        return false;
    }


    /// <summary>
    /// Only stored and reported through IsEnabled; the greyed-out look comes separately from
    /// ItemData.isEnabled in SetData.
    /// </summary>
    private bool _isEnabled = true;
    public bool IsEnabled()
    {
        return _isEnabled;
    }

    public void SetEnabled(bool isEnabled)
    {
        _isEnabled = isEnabled;
    }

    public void SetData(ItemData data)
    {
        itemData = data;
        if (_referencesCached == false)
        {
            return;
        }

        _highlight.SetActive(data.isFocused);

        // Empty or locked slot: an empty unlocked slot shows Unoccupied, and a locked slot shows
        // Locked even if it has a car record. For example, carRecord null with isLocked false
        // shows only Unoccupied. The slot price is refreshed in both cases.
        if (data.carRecord == null || data.isLocked)
        {
            _occupiedStateContainer.SetActive(false);
            _unoccupiedStateContainer.SetActive(!data.isLocked);
            _lockedStateContainer.SetActive(data.isLocked);

            SetLockedSlotPrice();
            _newHighlight.SetActive(false);
        }
        else
        {
            _occupiedStateContainer.SetActive(true);
            _unoccupiedStateContainer.SetActive(false);
            _lockedStateContainer.SetActive(false);

            _carUsedContainer.SetActive(data.isInUse);
            _disabledItem.SetActive(!data.isEnabled);

            // Both observers are pointed at this car id so the info and oil widgets show data for
            // the car in this slot.
            _vehicleInfoObserver.ObservedCarId = data.carRecord.carId;
            _engineOilItem.ObservedCarId = data.carRecord.carId;

            string car = data.carRecord.recipe.Name;

            // The thumbnail is reassigned only when metadata exists for the recipe name; otherwise
            // an error is logged and _carTexture is left as it was.
            var carMD = CarDB.GetCarMetaData(car);
            if (carMD != null)
            {
                CarThumbnailManager.Instance.AssignCustomOrStockThumbnail(_carTexture, data.carRecord.carId);


                PerformanceUpgradeManager.StaticCarData staticCarData = PerformanceUpgradeManager.Instance.GetStaticCarData(car);
            }
            else
            {
                EB.Debug.LogError("CarSelectItem could not find carMD for '{0}'", car);
            }

            // Show correct favourite icons
            bool isFavourited = Profile.Instance.IsFavouriteCar(data.carRecord.carId);
            if (isFavourited)
            {
                _favouriteItem.SetActive(true);
                _nonFavouriteItem.SetActive(false);
            }
            else
            {
                _favouriteItem.SetActive(false);
                _nonFavouriteItem.SetActive(true);
            }

            // Assumes a BoxCollider exists under _selected. Removing before adding keeps exactly
            // one OnSelected subscription however many times SetData runs on this item.
            GameObject colliderObj = EB.Util.FindComponent<BoxCollider>(_selected).gameObject;
            UIEventListener.Get(colliderObj).onClick -= OnSelected;
            UIEventListener.Get(colliderObj).onClick += OnSelected;

            _repairRequired.SetActive(false);

            
            _newHighlight.SetActive(Profile.Instance.IsNewCar(data.carRecord.carId));
            _upgradingContainer.SetActive(PerformanceUpgradeManager.Instance.MechanicsManager.IsMechanicUpgrading(data.carRecord.carId));
        }
    }

    /// <summary>
    /// Clicking the frame of the car that is already active does nothing; otherwise the SpawnCar
    /// busy blocker is raised before the active car id changes.
    /// </summary>
    private void OnSelected(GameObject go)
    {
        if (itemData != null && itemData.carRecord != null && itemData.carRecord.carId != Profile.Instance.ActiveCarId)
        {
            BusyBlockerManager.Instance.AddBlocker(FastBlockerFlag.SpawnCar, null);
            Profile.Instance.SetActiveCarId(itemData.carRecord.carId, false);
        }
    }

    /// <summary>
    /// Looks up children by exact name. RepairRequired, the favourite icons, CarUsed, CarTexture
    /// and EngineOilItem are searched under the Occupied container only. This must run before
    /// SetData can draw anything.
    /// </summary>
    private void CacheReferences()
    {
        _occupiedStateContainer = EB.Util.GetObjectExactMatch(gameObject, "Occupied");
        _unoccupiedStateContainer = EB.Util.GetObjectExactMatch(gameObject, "Unoccupied");
        _lockedStateContainer = EB.Util.GetObjectExactMatch(gameObject, "Locked");
        _repairRequired = EB.Util.GetObjectExactMatch(_occupiedStateContainer, "RepairRequired");
        _disabledItem = EB.Util.GetObjectExactMatch(gameObject, "DisabledItem");

        _highlight = EB.Util.GetObjectExactMatch(gameObject, "Highlight");
        // Highlight, Selected and SelectedSalvage start hidden; SetData, SetSelected and
        // SetSelectedForSalvage switch them on later.
        _highlight.SetActive(false);

        _selected = EB.Util.GetObjectExactMatch(gameObject, "Selected");
        _selected.SetActive(false);

        _selectButton = EB.Util.GetObjectExactMatch(_selected, "SelectButton");

        _selectedSalvage = EB.Util.GetObjectExactMatch(gameObject, "SelectedSalvage");
        _selectedSalvage.SetActive(false);

        _carTexture = EB.Util.FindComponentUnder<UIScalingTextureRef>(_occupiedStateContainer, "CarTexture");

        _engineOilItem = EB.Util.FindComponentUnder<EngineOilItem>(_occupiedStateContainer, "EngineOilItem");

        _favouriteItem = EB.Util.GetObjectExactMatch(_occupiedStateContainer, "FavouriteEnabled");
        _nonFavouriteItem = EB.Util.GetObjectExactMatch(_occupiedStateContainer, "FavouriteDisabled");

        _carUsedContainer = EB.Util.GetObjectExactMatch(_occupiedStateContainer, "CarUsed");
        _slotCostContainer = EB.Util.GetObjectExactMatch(gameObject, "CostContainer");
        _vehicleInfoObserver = EB.Util.FindComponentUnder<VehicleInfoObserver>(gameObject, "VehicleInfoObserver");
        _newHighlight = EB.Util.GetObjectExactMatch(gameObject, "NewHighlight");
        _upgradingContainer = EB.Util.GetObjectExactMatch(gameObject, "Upgrading");

        // Set before the replay below so that SetData passes its early-return check.
        _referencesCached = true;

        // Load current car data if we have it cached.
        if (itemData != null)
        {
            SetData(itemData);
        }

        // Runs once per CacheReferences call. Each run adds 10 more to the depths, so running it
        // again would push the widgets further up.
        FixupWidgetDepths();
    }

    ///////////////////////// UNITY CALLBACKS //////////////////////////////

    // Use this for initialization
    void Start()
    {
        // Must come first, because the favourite handler lookup below searches under
        // _occupiedStateContainer.
        CacheReferences();

        GameObject dragHandler = EB.Util.GetObjectExactMatch(gameObject, "DragHandler");
        UIEventListener.Get(dragHandler).onClick += OnItemClicked;

        GameObject favouriteHandler = EB.Util.GetObjectExactMatch(_occupiedStateContainer, "FavouriteInputHandler");
        UIEventListener.Get(favouriteHandler).onClick += OnFavouriteClicked;

        // Paired with the unsubscribe in OnDestroy.
        PerformanceUpgradeManager.Instance.MechanicsManager.OnMechanicsUpdated += OnMechanicsUpdated;
    }

    private void OnDestroy()
    {
        PerformanceUpgradeManager.Instance.MechanicsManager.OnMechanicsUpdated -= OnMechanicsUpdated;
    }

    /// <summary>
    /// Refreshes only the upgrading badge; the checks skip items with no data yet and empty or
    /// locked slots.
    /// </summary>
    private void OnMechanicsUpdated()
    {
        if(_upgradingContainer != null && itemData != null && itemData.carRecord != null)
        {
            _upgradingContainer.SetActive(PerformanceUpgradeManager.Instance.MechanicsManager.IsMechanicUpgrading(itemData.carRecord.carId));
        }
    }

    /// <summary>
    /// Order: the external callback runs, the button sound plays, and then, for a slot with a car,
    /// the new-car marker is cleared.
    /// </summary>
    private void OnItemClicked(GameObject go)
    {
        // Callbacks.
        if (onClickCallback != null)
        {
            onClickCallback();
        }

        UIAudioManager.Instance.PlayAudio("ff7_ui_button_next");


        if (itemData != null && itemData.carRecord != null)
        {
            Profile.Instance.NewCarViewed(itemData.carRecord.carId);
            NewCarViewed();
        }
    }

    private void OnFavouriteClicked(GameObject go)
    {
        if (onFavouriteCallback != null)
        {
            onFavouriteCallback();
        }
    }

    /// <summary>
    /// Looks up the "maxcars" store item and takes its cheapest "hc" price. If the item is missing,
    /// nextPrice stays 0, the label reads "0" and the container is deactivated because 0 &gt; 0 is
    /// false.
    /// </summary>
    private void SetLockedSlotPrice()
    {
        string priceKey = "maxcars";
        int nextPrice = 0;
        var item = Hub.Instance.GameStoreManager.GetItem(priceKey);
        if(item != null)
        {
            FastUtils.GetCheapestGameStorePricing(item, "hc", out nextPrice);
        }

        // so this shows the cost of buying a new slot.
        EB.UIUtils.SetLabelContents(_slotCostContainer, "CostLabel", nextPrice.ToString());

        // Realigns and force-updates the container after the label text changes, so the layout
        // follows the new width.
        var align = EB.Util.FindComponent<AlignUIElements>(_slotCostContainer);
        if(align != null)
        {
            align.Reposition();
        }

        var widgetContainer = EB.Util.FindComponent<EBGWidgetContainer>(_slotCostContainer);
        widgetContainer.ForceFullUpdate();
        NGUITools.SetActive(_slotCostContainer, nextPrice > 0);
    }

    /// <summary>
    /// Position the engine oil UI item correctly behind the car mask/win 
    /// </summary>
    private void FixupWidgetDepths()
    {
        // Raises the depth of every widget under the oil item and under the Selected frame by 10;
        // for example, depth 3 becomes 13.
        GameObject oilItem = EB.Util.GetObjectExactMatch(_occupiedStateContainer, "EngineOilItem");
        UIWidget[] allOilWidgets = EB.Util.FindAllComponents<UIWidget>(oilItem);
        foreach (UIWidget widget in allOilWidgets)
        {
            widget.depth += 10;
        }

        allOilWidgets = EB.Util.FindAllComponents<UIWidget>(_selected);
        foreach (UIWidget widget in allOilWidgets)
        {
            widget.depth += 10;
        }
    }

    GameObject ControllerInputHandler.gameObject
    {
        get { return gameObject; }
    }

    /// <summary>
    /// State for one slot, plus salvage rewards that SetGameStoreData derives from a store item.
    /// </summary>
    public class ItemData
    {
        public OwnedCarsManager.CarRecord carRecord;

        public bool isInUse { get; set; }
        /// <summary>
        /// Settable only through the constructor.
        /// </summary>
        public bool isLocked { get; private set; }

        public bool isFocused;
        public bool disableInUseItems;

        private GameStoreItem _gameStoreItem;

        public GameStorePricing Pricing { get; private set; }

        public int salvageUpgradePoints { get; private set; }
        public int salvageSoftCurrency { get; private set; }

        public int salvagePartsMin { get; private set; }
        public int salvagePartsMax { get; private set; }

        public bool isEnabled = true;

        /// <summary>
        /// With no arguments this describes an empty, unlocked, unused slot.
        /// </summary>
        public ItemData(OwnedCarsManager.CarRecord carRecord = null, bool isInUse = false, bool isLocked = false)
        {
            this.carRecord = carRecord;
            this.isInUse = isInUse;
            this.isLocked = isLocked;
        }

        /// <summary>
        /// A null item changes nothing. Every valid pricing overwrites Pricing, so the last valid
        /// one wins. For each valid "inv" sell redeemer, the MaxQuantity of the box's possible
        /// "res" prizes with data "up" is added to the upgrade points, and with data "sc" to the
        /// soft currency. The parts min and max come from that token's gacha box. For example,
        /// possible prizes res/up 5 and res/up 3 add 8. The totals add to existing values, while
        /// min and max are overwritten.
        /// </summary>
        public void SetGameStoreData(GameStoreItem item)
        {
            if (item != null)
            {
                _gameStoreItem = item;
                List<GameStorePricing> pricingList = _gameStoreItem.Pricings;

                foreach (GameStorePricing pricing in pricingList)
                {
                    if (pricing.IsValid)
                    {
                        Pricing = pricing;

                        List<RedeemerItem> redeemers = pricing.Sell;
                        foreach (RedeemerItem redeemer in redeemers)
                        {
                            if (redeemer.IsValid)
                            {
                                if (redeemer.Type == "inv")
                                {
                                    List<RedeemerItem> possiblePrizes = GetSalvagePrize(redeemer);
                                    foreach (RedeemerItem prize in possiblePrizes)
                                    {
                                        if (prize.Type == "res")
                                        {
                                            if (prize.Data == "up")
                                            {
                                                salvageUpgradePoints += prize.MaxQuantity;
                                            }
                                            if (prize.Data == "sc")
                                            {
                                                salvageSoftCurrency += prize.MaxQuantity;
                                            }
                                        }
                                    }
                                    
                                    GachaBox box = Hub.Instance.GachaManager.GetBoxForToken(redeemer.Data);
                                    salvagePartsMin = box.MinItems;
                                    salvagePartsMax = box.MaxItems;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For an "inv" token, returns the possible prizes of the gacha box named by the token's
        /// data; any other type gets an empty list.
        /// </summary>
        private List<RedeemerItem> GetSalvagePrize(RedeemerItem tokenPrize)
        {
            if (tokenPrize.Type == "inv")
            {
                string box = tokenPrize.Data;
                EB.Sparx.Hub hub = EB.Sparx.Hub.Instance;
                GachaBox gacha = EB.Sparx.Hub.Instance.GachaManager.GetBoxForToken(box);
                EB.Debug.LogWarning("box is " + gacha.Name);
                return gacha.PossiblePrizes;
            }
            else
            {
                EB.Debug.Log("Not a token");
                return new List<RedeemerItem>();
            }
        }
    }

}
