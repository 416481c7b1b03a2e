/*
 * A collections screen that shows one car's recipe: each unit of each "collected_car" entry in the
 * store item's pricings becomes a grid box marked filled, available (a matching salvageable owned
 * car is spare) or disabled. SetupWindow fills the car details from CarDB metadata, then calls
 * FullRecipedPurchased before RefreshRecipeItems; the first buys the finished collection when an
 * entry's inventory count equals its quantity, and the second builds the boxes. Clicking an
 * available box stores a RecipeInfo, slides the panel up with Toggle and opens the car-select
 * overlay with it, handing over callbacks that mark the box and raise _counter. When the overlay
 * closes while the panel is up, the panel slides down and FullRecipedPurchased runs again, so
 * filling the last entry leads to the purchase and the reveal screen.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EB;
using EB.Sparx;

public class CollectionsRecipeScreen : Window
{
    public GameObject recipeBoxprefab;

    private GameObject _currencyButton;
    /// <summary>
    /// Rebuilt on every box click and handed to the car-select overlay as its init data.
    /// </summary>
    private RecipeInfo _recInfo;
    /// <summary>
    /// True while the panel is in its "Moveup" state; Toggle flips it, and OnCarSelectClosed only
    /// slides back down when it is set.
    /// </summary>
    private bool _screenUp;

    private CarManufacturerIcon _cmi = null;
    private Material _mat;
    private UIScalingTextureRef _carTexture;
    private UILabel _name;
    private UILabel _pi;
    private UILabel _quantity;
    private UILabel _carDescription;
    private UILabel _upgradeValueLabel;
    private UISprite _carClassSprite;
    /// <summary>
    /// Number of recipe units already filled; seeded with owned units while the grid is built and
    /// raised by recipeScreenCallback.
    /// </summary>
    private int _counter;
    /// <summary>
    /// Required quantity of the entry filled last, used by UpdateCount as the label's denominator.
    /// </summary>
    private int _currentReedemerQuantity;
    private UIGrid _grid;
    private UITransition _uiTransition, _mainTrasition;
    private CollectionsItem.ItemData _item;
    private UIPanel _panel;
    private GameObject _backButton;
    private CarDB.CarMetaData _metaData;
    /// <summary>
    /// Every box created by RefreshRecipeItems, walked to reset highlights across the grid.
    /// </summary>
    public List<RecipeBoxItem> recItems = new List<RecipeBoxItem>();
    private List<OwnedCarsManager.CarRecord> _ownedCars = new List<OwnedCarsManager.CarRecord>();

    private AlignUIElements _aligner;
    private AlignUIElements _alignerUpgrade;
    /// <summary>
    /// Set in the buy callback when the owned sticker total grew, and passed on to the reveal
    /// screen.
    /// </summary>
    private bool gotNewSticker;
    private RedeemerItem _targetSticker;
    private GameStoreItem _targetSet;

    protected override void SetupWindow()
    {
        _carClassSprite = Util.FindComponent<UISprite>(gameObject, "CarClassSprite");
        _carDescription = Util.FindComponent<UILabel>(gameObject, "LabelCarDescription");
        _name = Util.FindComponent<UILabel>(gameObject, "VehicleNameLabel");
        _pi = Util.FindComponent<UILabel>(gameObject, "PIValueLabel");
        _quantity = Util.FindComponent<UILabel>(gameObject, "AmountOfRecipe");
        _upgradeValueLabel = Util.FindComponent<UILabel>(gameObject, "UpgradeValueLabel");
        // The init data must be a CollectionsItem.ItemData; _item.gsItem is dereferenced below
        // with no null check.
        _item = (windowInfo.initData.data as CollectionsItem.ItemData);
        _carTexture = Util.FindComponent<UIScalingTextureRef>(gameObject, "CarTexture");
        _cmi = Util.FindComponentUnder<CarManufacturerIcon>(gameObject, "CarManufacturerIcon");
        _grid = Util.FindComponent<UIGrid>(gameObject, "Grid");
        _panel = Util.FindComponent<UIPanel>(gameObject);
        _uiTransition = Util.FindComponent<UITransition>(gameObject, "TweenUp");
        _mainTrasition = Util.FindComponent<UITransition>(gameObject);
        _backButton = Util.GetObjectExactMatch(gameObject, "ScreenBackButton");
        _currencyButton = Util.GetObjectExactMatch(gameObject, "PurchaseCurrencyButton");
        _aligner = Util.FindComponent<AlignUIElements>(gameObject, "Aligner");
        _alignerUpgrade = Util.FindComponent<AlignUIElements>(gameObject, "CarUpgradeInfo");

        UIEventListener.Get(_backButton).onClick += go => OnBackClicked();
        UIEventListener.Get(_currencyButton).onClick += go => WindowManager.Instance.Open(FastWindowLayer.Popup, "CurrencyStore_Screen");

        // The metadata key is "car_attribute_" plus the store item's name; when nothing is found
        // the labels and art keep their prefab values, and RefreshRecipeItems still passes the
        // null _metaData to each box.
        _metaData = CarDB.GetCarMetaData("car_attribute_" + _item.gsItem.Name);
        if (_metaData != null)
        {
            SetupArtForCarClass(_metaData.CarClass);
            _carTexture.baseTexturePath = _metaData.thumbnailBasePath;
            _name.text = _metaData.friendlyName;
            UIUtils.SetLabelContents(gameObject, "VehicleQualityLabel", "ID_UI_PERF_CAR_QUALITY_" + _metaData.carType.ToString().ToUpper(), true);
            _carDescription.text = Localizer.Format("ID_UI_COLLECTIONS_CARDESC", _metaData.friendlyName, _metaData.friendlyName);
            _pi.text = _metaData.pi.ToString();
            _cmi.SetCarMetadata(_metaData);
            // Upgrade progress always starts at 0 of the car's total stage upgrades.
            _upgradeValueLabel.text = Localizer.Format("ID_UI_COMMON_PROGRESS", 0, _metaData.totalStageUpgrade);
        }
        // Runs before the grid is built, so a recipe that is already complete is bought as soon as
        // the screen opens.
        FullRecipedPurchased();
        RefreshRecipeItems();

        // Aligners are optional in the prefab; repositioning waits until every label has its final
        // text.
        if (_aligner != null)
        {
            _aligner.Reposition();
        }

        if (_alignerUpgrade != null)
        {
            _alignerUpgrade.Reposition();
        }
        base.SetupWindow();
    }

    public override void HandleBroadcastEvent(string eventName, object parameter)
    {
        base.HandleBroadcastEvent(eventName, parameter);

        // Another window can close this screen by broadcasting "CloseTradeUpScreen", which takes
        // the same path as the back button.
        if (eventName == "CloseTradeUpScreen")
        {
            OnBackClicked();
        }
    }

    public override void OnBackClicked()
    {
        bool carSelectOpen = WindowManager.Instance.IsInStack(FastWindowLayer.Screen, "CarSelect_Screen");
        bool bgOpen = WindowManager.Instance.IsInStack(FastWindowLayer.Background, "CollectionsBackground");
        bool carSelectOverlayOpen = WindowManager.Instance.IsInStack(FastWindowLayer.Overlay, "CollectionsCarSelectOverlay");

        // While the car-select overlay is up, back only asks the overlay to close through a
        // broadcast and leaves this screen open.
        if (carSelectOverlayOpen)
            WindowManager.Instance.BroadcastToWindows("CloseCarSelectOverlay", null);
        else
        {
            // The collections background is closed only when the car-select screen is also in the
            // stack.
            if (carSelectOpen && bgOpen)
                WindowManager.Instance.Close(FastWindowLayer.Background, "CollectionsBackground");
            base.OnBackClicked();
        }

        // When opened from the top bar overlay, the collections screen is closed too and windows
        // get "set_collections"; this also runs when only the overlay was closed above.
        if(windowInfo.initData.sourceName == "CollectionsTopBarOverlay")
        {
            WindowManager.Instance.Close(FastWindowLayer.Screen, "CollectionsScreen");
            WindowManager.Instance.BroadcastToWindows("set_collections", null);
        }
        
    }

    /// <summary>
    /// Builds one box per required unit of every "collected_car" entry and picks each box's state
    /// from inventory counts and owned cars.
    /// </summary>
    private void RefreshRecipeItems()
    {
        // Counts owned salvageable cars whose recipe matches this car; each one can make one
        // unfilled box available.
        int ownedSalvagable = 0;
        _ownedCars = OwnedCarsManager.Instance.OwnedCars;
        // "_performance" is stripped from the item name, so an item named "abc_performance"
        // matches owned cars whose recipe name is "car_attribute_abc".
        string targetCarName = "car_attribute_" + _item.gsItem.Name.Replace("_performance", string.Empty);
        foreach (OwnedCarsManager.CarRecord ocr in _ownedCars)
        {
            if (ocr.IsSalvagable && ocr.recipe.Name == targetCarName)
            {
                ownedSalvagable++;
            }
        }
        EB.Debug.Log("Amount of Owned cars = " + ownedSalvagable);
        foreach (GameStorePricing buyOrder in _item.gsItem.Pricings)
        {
            foreach (RedeemerItem redeemer in buyOrder.Buy)
            {
                // Local copy that the click closures below capture.
                RedeemerItem rd = redeemer;

                if(rd.Type == "collected_car")
                {
                    // The inventory key is the pricing ID, an underscore and the redeemer data;
                    // its count is how many units of this entry are already filled.
                    int ownedAmount = Hub.Instance.InventoryManager.GetCount(buyOrder.PricingID+"_"+rd.Data);                    
                    for (int i = 0; i < rd.Quantity; i++)
                    {
                        GameObject go = NGUITools.AddChild(_grid.gameObject, recipeBoxprefab);
                        go.name = rd.Data;
                        UIScalingTextureRef texref = Util.FindComponentUnder<UIScalingTextureRef>(go, "RecipeTexture");
                        RecipeBoxItem recBoxItem = Util.FindComponent<RecipeBoxItem>(go);
                        recBoxItem.SetupArtForCarClass(_metaData);
                        recItems.Add(recBoxItem);
                        texref.baseTexturePath = GetTextureForRedeemer(rd);

                        // The handler captures this box's own go, rd, recBoxItem and texref, since
                        // they are declared inside the loop.
                        UIEventListener.Get(go).onClick = SafeAction.Wrap(this, (GameObject obj) =>
                        {
                            _recInfo = new RecipeInfo();
                            _recInfo.GameObj = go;
                            _recInfo.item = rd;
                            // callback marks this box purchased and refreshes its panel;
                            // recipeScreenCallback raises the filled count and replays the count
                            // animation.
                            _recInfo.callback = () =>
                            {
                                recBoxItem.SetAsPurchased();
                                texref.panel.Refresh();
                            };
                            _recInfo.recipeScreenCallback = () =>
                            {
                                _counter++;
                                _currentReedemerQuantity = rd.Quantity;
                                UpdateCount();
                            };
                            ClickedRecipe(recBoxItem);
                        });

                        // The first ownedAmount boxes of an entry show as filled. Example:
                        // Quantity 3, ownedAmount 1, two matching salvageable cars gives box 0
                        // filled and boxes 1 and 2 available.
                        bool showCheck = i < ownedAmount;

                        // ownedSalvagable is decremented on every test that reaches the else-if
                        // and is shared across all entries, so spare cars are spent in grid order;
                        // in the example it goes 2, 1, 0 and a fourth unfilled box would be
                        // disabled.
                        if (showCheck)
                        {
                            recBoxItem.Purchased();
                            _counter++;
                        }
                        else if(ownedSalvagable-- > 0)
                        {
                            recBoxItem.SetHighlight(true);
                            recBoxItem.SetAlpha(1);
                            recBoxItem.isAvailable = true;
                        }
                        else
                        {
                            // Boxes with neither an owned unit nor a spare salvageable car are
                            // drawn at half alpha and cannot be clicked.
                            recBoxItem.DisableCollider();
                            recBoxItem.SetAlpha(.5f);
                            recBoxItem.isAvailable = false;
                        }

                        // When the texture loads it gets a new desaturate material per box: full
                        // colour (saturation 1) for filled boxes, grey (0) for the rest.
                        texref.onLoaded += ()=>
                        {
                            Material mat = new Material(Shader.Find("EBG/UI/BlendDesaturate"));
                            mat.SetFloat("_Saturation", showCheck ? 1 : 0);
                            Color color = new Color(1, 1, 1, 1);
                            mat.SetColor("_Color", color);
                            texref.material = mat;
                           
                        };
                    }
                    // Uses the running _counter with this entry's quantity, so with several
                    // entries the last one processed sets the denominator.
                    _quantity.text = Localizer.Format("ID_UI_COLLECTIONS_RECIPECOUNT", _counter.ToString(), rd.Quantity.ToString());
                }
            }
        }
        // Laid out once, after every box has been added.
        _grid.Reposition();
    }

    /// <summary>
    /// For each "collected_car" entry whose inventory count equals its required quantity, sends a
    /// buy order for the finished collection; other entries just drop the UiAnimation blocker.
    /// </summary>
    private void FullRecipedPurchased()
    {
        int ownedAmount = -1;

        foreach (GameStorePricing buyOrder in _item.gsItem.Pricings)
        {
            EB.Debug.Log("Pricings.Buy = " + buyOrder.Buy.Count);
            foreach (RedeemerItem redeemer in buyOrder.Buy)
            {
                if (redeemer.Type == "collected_car")
                {
                    ownedAmount = Hub.Instance.InventoryManager.GetCount(buyOrder.PricingID + "_" + redeemer.Data);
                    // Only an exact match triggers the buy; Example: quantity 3 buys at a count of
                    // 3 but not at 2.
                    if (ownedAmount == redeemer.Quantity)
                    {
                        Hashtable data = new Hashtable();
                        // The collection ID sent with the order is "cc_" plus the store item's
                        // name.
                        data.Add("collectionId", "cc_" + _item.gsItem.Name);
                        List<GameStoreTag> tags = new List<GameStoreTag>();
                        // Fallback pricing with no tags, replaced by the first valid pricing that
                        // has buy entries.
                        GameStorePricing defaultPricing = new GameStorePricing(tags, null);
                        foreach(GameStorePricing pricing in _item.gsItem.Pricings)
                        {
                            if(pricing.IsValid && pricing.Buy.Count > 0)
                            {
                                defaultPricing = pricing;
                                break;
                            }
                        }
                        // A single unit of the collection is bought.
                        GameStoreBuyOrder buyorder = new GameStoreBuyOrder(defaultPricing, 1, data);

                        // Read before buying so the callback can tell whether the purchase granted
                        // a new sticker.
                        int previousStickerCount = StickerUtils.GetTotalOwnedStickers();

                        // The callback runs while a server-transaction blocker is held.
                        Hub.Instance.GameStoreManager.BuyItem(buyorder, BlockingUiAction.Wrap(this, FastBlockerFlag.ServerTransaction, (string error, List<RedeemerItem> redeemers) =>
                        {
                            EB.Debug.Log("******* Attempted Buying of GameStoreItem  ********");

                            // The error popup's only button removes the UiAnimation blocker when
                            // pressed.
                            if (!string.IsNullOrEmpty(error)) // has an error
                            {
                                Generic_Popup.Open(
                                "ID_UI_ERROR_TITLE,OOPS!",
                                error,
                                false,
                                new string[] { "ID_UI_OK" },
                                SafeAction.Wrap(this, (int btnIdx) =>
                                {
                                    BusyBlockerManager.Instance.RemoveBlocker(FastBlockerFlag.UiAnimation);

                                }));
                            }

                            if (StickerUtils.GetTotalOwnedStickers() > previousStickerCount)
                            {
                                gotNewSticker = true;
                            }

                            // Looks for a "car" redeemer whose source "data" holds an "ids" array;
                            // only its first ID is used, and the break stops after that car.
                            foreach (RedeemerItem redeemer_ in redeemers)
                            {
                                if (redeemer_.Type == "car")
                                {
                                    Hashtable source = redeemer_.Source;
                                    Hashtable data_ = Dot.Object("data", source, new Hashtable());
                                    ArrayList ids = Dot.Array("ids", data_, new ArrayList());

                                    if(ids.Count > 0)
                                    {
                                        string carId = ids[0].ToString();
                                        EB.Debug.Log("Final CarId: " + carId);
                                        // The reveal screen is preloaded, then opened with the new
                                        // car ID, the sticker flag and this car's metadata name.
                                        WindowManager.Instance.PreloadWindow(FastWindowLayer.Screen, "CollectionsRevealScreen", SafeAction.Wrap(this, () =>
                                        {
                                            CollectionsRevealScreen.InitInfo rewardsInfo = new CollectionsRevealScreen.InitInfo();
                                            List<string> ids2 = new List<string>();
                                            ids2.Add(carId);
                                            rewardsInfo.CarIds = ids2;
                                            rewardsInfo.HideFaderOnStart = true;
                                            rewardsInfo.gotNewSticker = gotNewSticker;
                                            rewardsInfo.targetCarName = _metaData.name;
                                            WindowManager.WindowInitInfo revealInfo = new WindowManager.WindowInitInfo();
                                            revealInfo.data = rewardsInfo;
                                            revealInfo.sourceName = "CollectionsRevealScreen";
                                            WindowManager.WindowInfo windowInfo = WindowManager.Instance.Open(FastWindowLayer.Screen, "CollectionsRevealScreen", revealInfo);

                                            // The screen fades to black over 0.1, then the top bar
                                            // overlay object is hidden, the background closed and
                                            // this window closed behind the reveal screen.
                                            FullScreenBlocker.SetColor(Color.black);
                                            FullScreenBlocker.Show(0.1f, SafeAction.Wrap(this, () =>
                                            {
                                                bool topbarOverlayOpen = windowManager.IsInStack(FastWindowLayer.Overlay, "CollectionsTopBarOverlay");
                                                if(topbarOverlayOpen)
                                                {
                                                    WindowManager.WindowInfo tboInfo = WindowManager.Instance.GetWindow(FastWindowLayer.Overlay, "CollectionsTopBarOverlay");
                                                    if(tboInfo == null)
                                                    {
                                                        EB.Debug.LogError("Error: CollectionsTopBarOverlay is null.");

                                                    }
                                                    else
                                                    {
                                                        NGUITools.SetActive(tboInfo.screenObject, false);
                                                    }
                                                }
                                                if(windowManager.IsInStack(FastWindowLayer.Background, "CollectionsBackground"))
                                                {
                                                    WindowManager.Instance.Close(FastWindowLayer.Background, "CollectionsBackground");

                                                }
                                                CloseWindow();
                                            }));
                                        }));
                                        break;
                                    }
                                }
                            }
                            
                        }));
                    }
                    else
                    {
                        BusyBlockerManager.Instance.RemoveBlocker(FastBlockerFlag.UiAnimation);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runs when the car-select overlay closes; slides the panel down only if it is still up, so a
    /// state already reversed is not flipped again.
    /// </summary>
    private void OnCarSelectClosed(WindowManager.WindowInfo obj)
    {
        if(_screenUp)
            ToggleThenHighlight();
    }

    /// <summary>
    /// Flips _screenUp and plays "Moveup" or "Movedown"; once "Movedown" finishes, highlights are
    /// recomputed and the completion check reruns, so a just-filled last entry is bought.
    /// </summary>
    private void Toggle()
    {
        _screenUp = !_screenUp;
        if (_screenUp)
        {
            EB.Debug.Log("Toggle _screenup = true");
            _uiTransition.PlayTransitionByName("Moveup", () =>
            {
            });
        }
        else
        {
            EB.Debug.Log("Toggle _screenup = false");
            _uiTransition.PlayTransitionByName("Movedown", () =>
            {
                foreach(RecipeBoxItem rb in recItems)
                {
                    rb.SetHighlight(!rb.isPurchased && rb.isAvailable);
                }
                
                FullRecipedPurchased();
            });

        }
    }
    /// <summary>
    /// Highlights are set right after the transition starts and again when "Movedown" finishes.
    /// </summary>
    private void ToggleThenHighlight()
    {
        EB.Debug.Log("ToggleThenHighlight()");
        Toggle();
        foreach (RecipeBoxItem rb in recItems)
        {
            rb.SetHighlight(!rb.isPurchased && rb.isAvailable);
        }
    }
   
    /// <summary>
    /// The click handler sets _recInfo just before this runs. Toggle slides the panel up, every
    /// other box loses its highlight while the clicked one keeps its state, and the overlay opens
    /// with _recInfo.
    /// </summary>
    private void ClickedRecipe(RecipeBoxItem rbi)
    {
        Toggle();
        foreach (RecipeBoxItem r in recItems)
        {
            if (rbi != r)
                r.SetHighlight(false);
        }
        
        WindowManager.WindowInitInfo carSelectInitInfo = new WindowManager.WindowInitInfo();
        carSelectInitInfo.data = _recInfo;
        WindowManager.Instance.Open(FastWindowLayer.Overlay, "CollectionsCarSelectOverlay", carSelectInitInfo, SafeAction.Wrap<WindowManager.WindowInfo>(this, OnCarSelectClosed));
    }

    /// <summary>
    /// Looks up the redeemer source's "n" field as a CarDB key; returns an empty path when the
    /// item, its source or the metadata is missing.
    /// </summary>
    private string GetTextureForRedeemer(RedeemerItem item)
    {
        string texturePath = string.Empty;
        if (item != null && item.Source != null)
        {
            string itemName = Dot.String("n", item.Source, string.Empty);
            CarDB.CarMetaData metaData = CarDB.GetCarMetaData("car_attribute_" + itemName);
            if (metaData != null)
            {
                texturePath = metaData.thumbnailBasePath;
            }
        }

        return texturePath;
    }

    /// <summary>
    /// Redraws the "filled of required" label, then plays the count update animation.
    /// </summary>
    private void UpdateCount()
    {
        _quantity.text = Localizer.Format("ID_UI_COLLECTIONS_RECIPECOUNT", _counter.ToString(), _currentReedemerQuantity.ToString());
        _mainTrasition.PlayTransitionByName("Recipe_Count_Update", () =>
        {
        });
    }

    /// <summary>
    /// Data handed to the car-select overlay: the chosen redeemer, its box object and the two
    /// callbacks that update this screen.
    /// </summary>
    public class RecipeInfo
    {
        public RedeemerItem item;
        public GameObject GameObj;
        public EB.Action callback;
        public EB.Action recipeScreenCallback;
    }

    /// <summary>
    /// The sprite name is "Class" plus CarDB's name for the class, resized to its pixel-perfect
    /// size.
    /// </summary>
    public void SetupArtForCarClass(CarDB.CAR_CLASS carClass)
    {
        var className = CarDB.GetCarClassName(carClass);
        _carClassSprite.spriteName = "Class" + className;
        _carClassSprite.MakePixelPerfect();
    }

    
}
