/*
 * Shows a confirmation popup before salvaging either a list of cars or a stack of one part, and
 * reports the player's choice back to the caller. Open passes an InitInfo through the window
 * manager. SetupWindow wires the close button and two buttons, then branches on itemType to fill
 * either the car scroll list or the single part card, and finally SetupRewards shows the matching
 * reward display. For parts, the add and remove buttons change _currentPartCount, which scales the
 * prize amounts that UpdatePartsRewards shows. Every exit goes through Close, which packs a
 * Hashtable with "salvage" and "qty" that GetSalvageConfirmation unpacks for the Open callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SalvageConfirm_Popup : Window
{
    /// <summary>
    /// Chooses which branch SetupWindow, SetupRewards and the description label follow; only CAR
    /// and PART are handled.
    /// </summary>
    public enum SalvageItemType
    {
        CAR = 0,
        PART = 1,
    }

    /// <summary>
    /// Both sizes are passed to ShowCurrency.Init for each parts reward; as public Unity fields
    /// they can be set per instance on the component.
    /// </summary>
    public int RewardFontSize = 30;
    public int RewardsIconSize = 45;

    protected InitInfo _initInfo;

    /// <summary>
    /// Data the caller passes through Open. carIds is read for car salvage, both for the list rows
    /// and to scale the reward range by its Count. The part fields and sellBox are read for part
    /// salvage, where partQuantity is the upper bound of the quantity picker.
    /// </summary>
    public class InitInfo
    {
        public PerformanceUpgrades.PerformanceUpgradeManager.UPGRADE_CATEGORY partCategory;
        public CarDB.CAR_CLASS partClass;
        public int partRank;
        public int partQuantity;
        public List<string> carIds;
        public SalvageItemType itemType;
        public EB.Sparx.GachaBox sellBox;
    }

    /// <summary>
    /// Scene references looked up by child name during setup; each stays null if its child is not
    /// found.
    /// </summary>
    DynamicScrollView _carListScrollView = null;
    Inventory.CardItem _inventoryCardItem = null;
    UILabel _inventoryCountLabel = null;
    SharedComponentButtonInputHandler _addButton = null;
    SharedComponentButtonInputHandler _removeButton = null;
    GameObject _inventoryCountObj = null;
    AlignUIElements _currencyAlign = null;
    ShowCurrency[] _currencyArray = null;
    // Don't change the default the quantity, this should always start with only 1 part!
    int _currentPartCount = 1;

    protected override void SetupWindow()
    {
        InitInfo initInfo = windowInfo.initData.data as InitInfo;

        _initInfo = initInfo;

        // The close button and Button0 both close without salvaging; Button1 is the only control
        // here that confirms.
        GameObject closeButtonObj = EB.Util.GetObjectExactMatch(gameObject, "ButtonClose");
        GameObject btnCollider = EB.Util.FindComponent<BoxCollider>(closeButtonObj).gameObject;
        UIEventListener.Get(btnCollider).onClick += delegate(GameObject go)
        {
            Close(false);
        };

        GameObject btn0Obj = EB.Util.GetObjectExactMatch(gameObject, "Button0");
        SharedComponentButtonInputHandler inputButton0 = EB.Util.FindComponent<SharedComponentButtonInputHandler>(btn0Obj);
        inputButton0.SetEnabled(true);
        btnCollider = EB.Util.FindComponent<BoxCollider>(btn0Obj).gameObject;
        UIEventListener.Get(btnCollider).onClick += delegate(GameObject go)
        {
            Close(false);
        };

        GameObject btn1Obj = EB.Util.GetObjectExactMatch(gameObject, "Button1");
        SharedComponentButtonInputHandler inputButton1 = EB.Util.FindComponent<SharedComponentButtonInputHandler>(btn1Obj);
        inputButton1.SetEnabled(true);
        btnCollider = EB.Util.FindComponent<BoxCollider>(btn1Obj).gameObject;
        UIEventListener.Get(btnCollider).onClick += delegate(GameObject go)
        {
            Close(true);
        };

        GameObject carListObj = EB.Util.GetObjectExactMatch(gameObject, "CarList");
        if (carListObj != null)
        {
            _carListScrollView = EB.Util.FindComponent<DynamicScrollView>(carListObj);
        }
        GameObject inventoryCardItemObj = EB.Util.GetObjectExactMatch(gameObject, "InventoryCardItem");
        if (inventoryCardItemObj != null)
        {
            _inventoryCardItem = EB.Util.FindComponent<Inventory.CardItem>(inventoryCardItemObj);
        }
        _inventoryCountObj = EB.Util.GetObjectExactMatch(gameObject, "InventoryCount");
        if (_inventoryCountObj != null)
        {
            _inventoryCountObj.SetActive(false);
        }
        UILabel descLabel = EB.Util.FindComponent<UILabel>(gameObject, "DescLabel");
        if (descLabel != null)
        {
            descLabel.text = (_initInfo.itemType == SalvageItemType.CAR) ? "ID_UI_SALVAGE_CONFIRM_CARS_DESC" : "ID_UI_SALVAGE_CONFIRM_PARTS_DESC";
        }
        // Sets the range for a single car from Tuning; for car salvage SetupRewards later writes
        // the range scaled by the car count into the label under CarRewards.
        UILabel currencyLabel = EB.Util.FindComponent<UILabel>(gameObject, "CurrencyAmount");
        if (currencyLabel != null)
        {
            currencyLabel.text = EB.Localizer.Format("ID_UI_SALVAGE_PARTS_MIN_MAX", Tuning.Instance.CarSalvagePartsRewardsMin, Tuning.Instance.CarSalvagePartsRewardsMax);
        }

        // Each branch hides the element the other one uses. An itemType outside the two values
        // skips both, but SetupRewards still runs.
        if (_initInfo.itemType == SalvageItemType.CAR)
        {
            SetupSalvageCar();
        }
        else if (_initInfo.itemType == SalvageItemType.PART)
        {
            SetupSalvagePart();
        }
        SetupRewards();
    }

    /// <summary>
    /// Unpacks the Hashtable that Close stores as closing data, returning null when the window
    /// info, its closing data or the data itself is absent.
    /// </summary>
    public static Hashtable GetSalvageConfirmation(WindowManager.WindowInfo closingInfo)
    {
        if (closingInfo != null)
        {
            if (closingInfo.closingData != null)
            {
                if (closingInfo.closingData.data != null)
                {
                    Hashtable salvageCar = (Hashtable)closingInfo.closingData.data;

                    return salvageCar;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Opens the popup on the popup layer; when it closes, the callback receives the close
    /// Hashtable or null. A null callback is accepted and the result is dropped.
    /// </summary>
    public static WindowManager.WindowInfo Open(InitInfo initInfo, EB.Action<Hashtable> callback)
    {
        var initData = new WindowManager.WindowInitInfo();
        initData.sourceName = "SalvageConfirm_Popup.Open";
        initData.data = initInfo;

        WindowManager.WindowInfo info = WindowManager.Instance.Open(FastWindowLayer.Popup, "SalvageConfirm_Popup", initData, (result) =>
        {
            if (callback != null)
            {
                Hashtable confirmation = GetSalvageConfirmation(result);

                callback(confirmation);
            }
        });
        return info;
    }

    /// <summary>
    /// Hides the part card and feeds the car ids to the scroll view, which calls
    /// HandleDataAssignment for each pooled row it fills; the handler is wrapped with SafeAction
    /// tied to this popup.
    /// </summary>
    void SetupSalvageCar()
    {
        if (_inventoryCardItem != null)
        {
            _inventoryCardItem.gameObject.SetActive(false);
        }

        if (_carListScrollView != null)
        {
            _carListScrollView.itemData = _initInfo.carIds;
            _carListScrollView.assignItemData = EB.SafeAction.Wrap<GameObjectItemPool.Item>(this, HandleDataAssignment);
            _carListScrollView.Initialize();
        }
    }

    /// <summary>
    /// Binds one pooled row to its car id; the row's data is one of the strings from carIds.
    /// </summary>
    void HandleDataAssignment(GameObjectItemPool.Item item)
    {
        VehicleInfoBar carInfoBar = EB.Util.FindComponent<VehicleInfoBar>(item.gameObject);
        string carId = item.data as string;
        carInfoBar.ObservedCarId = carId;
    }

    /// <summary>
    /// The card's Count is fixed at 1 with its count hidden, so it shows one part while the picker
    /// below holds the chosen quantity.
    /// </summary>
    void SetupSalvagePart()
    {
        if (_carListScrollView != null)
        {
            _carListScrollView.gameObject.SetActive(false);
        }

        if (_inventoryCardItem != null)
        {
            _inventoryCardItem.gameObject.SetActive(true);
            Inventory.CardItem.ItemData data = new Inventory.CardItem.ItemData();
            data.Category = _initInfo.partCategory;
            data.CarClass = _initInfo.partClass;
            data.Rank = _initInfo.partRank;
            data.Count = 1;
            data.HideItemCount = true;
            data.HideTreeStages = true;
            data.HideClassSprite = false;
            data.DisplayRewardQuantity = true;
            _inventoryCardItem.SetData(data);
            _inventoryCardItem.SetFocus(false);

            // The picker starts at one part, so the remove button is disabled at setup and only
            // adding is offered at first.
            _currentPartCount = 1;
            SetupPartInventory();
        }
    }

    /// <summary>
    /// With partQuantity of 0 or 1 the picker stays hidden, no buttons are wired and
    /// _currentPartCount stays at 1, so Close reports qty 1.
    /// </summary>
    void SetupPartInventory()
    {
        if (_inventoryCountObj == null)
        {
            return;
        }

        if (_initInfo.partQuantity <= 1)
        {
            return;
        }

        _inventoryCountObj.SetActive(true);
        _addButton = EB.Util.FindComponent<SharedComponentButtonInputHandler>(_inventoryCountObj, "AddPartBtn");
        _removeButton = EB.Util.FindComponent<SharedComponentButtonInputHandler>(_inventoryCountObj, "RemovePartBtn");
        _inventoryCountLabel = EB.Util.FindComponent<UILabel>(_inventoryCountObj, "ItemCountLabel");

        if (_addButton != null)
        {
            GameObject btnCollider = EB.Util.FindComponent<BoxCollider>(_addButton.gameObject).gameObject;
            UIEventListener.Get(btnCollider).onClick += delegate(GameObject obj)
            {
                IncreasePartsLabel();
            };
        }

        if (_removeButton != null)
        {
            GameObject btnCollider = EB.Util.FindComponent<BoxCollider>(_removeButton.gameObject).gameObject;
            UIEventListener.Get(btnCollider).onClick += delegate(GameObject obj)
            {
                DecreasePartsLabel();
            };
        }

        if (_inventoryCountLabel != null)
        {
            _inventoryCountLabel.text = _currentPartCount.ToString();
            // This assumes RemovePartBtn was found whenever ItemCountLabel was; the label check does
            // not guard _removeButton.
            _removeButton.SetEnabled(false);
        }
    }

    void SetupRewards()
    {
        GameObject carRewards = EB.Util.GetObjectExactMatch(gameObject, "CarRewards");
        GameObject partsRewards = EB.Util.GetObjectExactMatch(gameObject, "PartsRewards");

        if (carRewards != null && _initInfo.itemType == SalvageItemType.CAR)
        {
            partsRewards.SetActive(false);
            UILabel currencyLabel = EB.Util.FindComponent<UILabel>(carRewards, "CurrencyAmount");

            if (currencyLabel != null)
            {
                // Example: with a tuned minimum of 2, maximum of 5 and three cars, the label
                // receives 6 and 15.
                int minParts = Tuning.Instance.CarSalvagePartsRewardsMin * _initInfo.carIds.Count;
                int maxParts = Tuning.Instance.CarSalvagePartsRewardsMax * _initInfo.carIds.Count;
                currencyLabel.text = EB.Localizer.Format("ID_UI_SALVAGE_PARTS_MIN_MAX", minParts, maxParts);
            }
        }
        else if (partsRewards != null && _initInfo.itemType == SalvageItemType.PART)
        {
            carRewards.SetActive(false);   
            _currencyAlign = EB.Util.FindComponent<AlignUIElements>(partsRewards);
            // Two display slots, filled by UpdatePartsRewards according to each prize's Data.
            _currencyArray = new ShowCurrency[2];
            _currencyArray[0] = EB.Util.FindComponent<ShowCurrency>(partsRewards, "ShowCurrency0");
            _currencyArray[1] = EB.Util.FindComponent<ShowCurrency>(partsRewards, "ShowCurrency1");

            UpdatePartsRewards();
        }
    }

    public override void OnBackClicked()
    {
        Close(false);
    }

    /// <summary>
    /// Rebuilds the reward display for the current count. Each possible prize of the sell box is
    /// copied with MinQuantity multiplied by _currentPartCount, so MinQuantity 40 with 3 parts
    /// shows 120. Runs at setup and after every add or remove click that changes the count.
    /// </summary>
    void UpdatePartsRewards()
    {
        if (_initInfo.sellBox != null)
        {
            var rewards = _initInfo.sellBox.PossiblePrizes;

            // Counts widget refreshes scheduled for the next frame. All increments happen in this
            // loop before any deferred callback runs, so Reposition fires once, after the last
            // refresh, and aligns using the updated widget sizes.
            int pendingUpdates = 0;

            var updateComplete = EB.SafeAction.Wrap(this, () =>
            {
                pendingUpdates--;

                if (pendingUpdates == 0 && _currencyAlign != null)
                {
                    _currencyAlign.Reposition();
                }
            });

            foreach (EB.Sparx.RedeemerItem item in rewards)
            {
                var reward = new EB.Sparx.RedeemerItem(item.Type, item.Data,
                    item.MinQuantity * _currentPartCount, null);

                // Prizes whose Data is "up" go to slot 1 and all others go to slot 0; when several
                // prizes map to one slot, the later one overwrites it.
                int index = 0;

                if (reward.Data == "up")
                {
                    index = 1;
                }

                if (_currencyArray[index] != null)
                {
                    _currencyArray[index].Init(reward, RewardsIconSize, false,
                        RewardFontSize);

                    var widgetContainer =
                        EB.Util.FindComponent<EBGWidgetContainer>(_currencyArray[index].gameObject);

                    if (widgetContainer != null)
                    {
                        pendingUpdates++;

                        // The refresh is deferred one frame so it runs after Init has set the new
                        // content; the wrapper ties the callback to this popup.
                        EB.Coroutines.NextFrame(EB.SafeAction.Wrap(this, () =>
                        {
                            widgetContainer.ForceFullUpdate();
                            updateComplete();
                        }));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Steps the count up by one, capped at partQuantity. With partQuantity 3, going from 1 to 2
    /// enables remove, going from 2 to 3 also disables add, and a further click returns early.
    /// </summary>
    void IncreasePartsLabel()
    {
        if (_currentPartCount >= _initInfo.partQuantity)
        {
            return;
        }

        _currentPartCount++;

        if (_inventoryCountLabel != null)
        {
            _inventoryCountLabel.text = _currentPartCount.ToString();
        }

        _removeButton.SetEnabled(true);

        UpdatePartsRewards();

        if (_currentPartCount >= _initInfo.partQuantity)
        {
            _addButton.SetEnabled(false);
        }
    }

    /// <summary>
    /// Mirrors IncreasePartsLabel with a floor of 1: add is re-enabled at once and remove is
    /// disabled on reaching 1.
    /// </summary>
    void DecreasePartsLabel()
    {
        if (_currentPartCount <= 1)
        {
            return;
        }

        _currentPartCount--;

        if (_inventoryCountLabel != null)
        {
            _inventoryCountLabel.text = _currentPartCount.ToString();
        }

        _addButton.SetEnabled(true);

        UpdatePartsRewards();

        if (_currentPartCount <= 1)
        {
            _removeButton.SetEnabled(false);
        }
    }

    /// <summary>
    /// Every exit builds the same Hashtable; qty is _currentPartCount even when doSalvage is false,
    /// and for car salvage it stays at its starting value of 1.
    /// </summary>
    void Close(bool doSalvage)
    {
        var initData = new WindowManager.WindowInitInfo();
        initData.sourceName = windowInfo.name;
        initData.data = new Hashtable() { { "salvage" , doSalvage }, {"qty", _currentPartCount } };

        CloseWindow(initData);
    }
}
