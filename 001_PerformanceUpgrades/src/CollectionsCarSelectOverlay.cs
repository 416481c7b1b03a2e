/*
 * Lets the player pick one of their salvageable cars whose recipe matches the RecipeInfo passed in
 * as window init data, and deposit that car into the recipe. SetupWindow filters the owned cars
 * into the scroll view's list. As items are bound, the first one becomes selected, and each item
 * reports taps through SetCurrentItem. ClickedDeposit asks for confirmation, then hands the
 * selected item the recipe callback and ProcessServerResult, which lifts the car and flies it onto
 * the recipe box. The window closes once the box finishes animating, and the isClosing flag
 * freezes selection and background clicks meanwhile.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CollectionsCarSelectOverlay : Window
{
    private DynamicScrollView _dynamicScrollView;
    List<OwnedCarsManager.CarRecord> _ownedCars = new List<OwnedCarsManager.CarRecord>();
    List<CollectionsItem.ItemData> _carList = new List<CollectionsItem.ItemData>();

    private CollectionsRecipeScreen.RecipeInfo recInfoItem;

	private CollectionsItem _currentItem;

    private GameObject _depositButtonObj;
    private UIEventListener _depositButton;
    private BoxCollider _depositCollider;

    private UITransition _uiTransition;
    private UITransition _closeTransition;

    private RecipeBoxItem _currentBoxitem;
    private UIScrollView _scrollview;

    private GameObject _reparentTarget;
    private int _carCount;
    /// <summary>
    /// Cleared after the first scroll-view item is bound, so only that item is auto-selected when
    /// the list fills.
    /// </summary>
    bool _autoSelect = true;
    private GameObject _panelObj;

    bool doneAnimatingRecipeBox = false;

    /// <summary>
    /// Set when the overlay starts closing or a deposit is confirmed; while it is true,
    /// SetCurrentItem and the background panel click ignore input.
    /// </summary>
    bool isClosing = false;

    /// <summary>
    /// Keeps exactly one item glowing: with A selected, tapping B turns A's glow off and B's on,
    /// while tapping A again changes nothing.
    /// </summary>
    private void SetCurrentItem(CollectionsItem citem)
    {
        if (!isClosing)
        {
            if (_currentItem == null)
            {
                _currentItem = citem;
                _currentItem.selectGlow.SetActive(true);
            }
            else
            {
                if (citem != _currentItem)
                {
                    _currentItem.selectGlow.SetActive(false);
                    _currentItem = citem;
                    _currentItem.selectGlow.SetActive(true);
                }
            }
        }
    }

    public override void HandleBroadcastEvent(string eventName, object parameter)
    {
        base.HandleBroadcastEvent(eventName, parameter);

        if (eventName == "CloseCarSelectOverlay")
        {
            CloseOverlay();
        }
    }

    protected override void SetupWindow()
    {
        _scrollview = EB.Util.FindComponent<UIScrollView>(gameObject, "DynamicScrollView");

        _panelObj = EB.Util.GetObjectExactMatch(gameObject, "Panel");
        _uiTransition = EB.Util.FindComponent<UITransition>(gameObject, "BottomTransitionHolder");
        _closeTransition = EB.Util.FindComponent<UITransition>(this.gameObject);
     
        _dynamicScrollView = EB.Util.FindComponent<DynamicScrollView>(gameObject, "DynamicScrollView");

        _reparentTarget = EB.Util.GetObjectExactMatch(gameObject, "Reparent");
        _depositButtonObj = EB.Util.GetObjectExactMatch(gameObject, "DepositButton");
        _depositButton = EB.Util.FindComponent<UIEventListener>(_depositButtonObj, "ColorBG");
        _depositCollider = EB.Util.FindComponent<BoxCollider>(_depositButtonObj);

        _depositButton.onClick = ClickedDeposit;

        // The window must be opened with a RecipeInfo as init data; its GameObj is used straight
        // away to find the recipe box that later receives the car.
        recInfoItem = this.windowInfo.initData.data as CollectionsRecipeScreen.RecipeInfo;

        _currentBoxitem = EB.Util.FindComponent<RecipeBoxItem>(recInfoItem.GameObj);

        _ownedCars = OwnedCarsManager.Instance.OwnedCars;

        // Tapping the background panel closes the overlay, unless a close or a deposit is already
        // under way.
        UIEventListener.Get(_panelObj).onClick = delegate(GameObject obj)
        {
            if (!isClosing)
            {
                CloseOverlay();
            }
        };

        if (recInfoItem != null)
        {
            if (recInfoItem.item != null)
            {
                EB.Debug.Log("CarSelectPopup car redeemer: " + recInfoItem.item.Data);
            }
        }
        
        // Only cars whose recipe name equals this key are listed; a source whose "n" value is "x"
        // yields "car_attribute_x", and a missing value yields just "car_attribute_".
        string recipeName = "car_attribute_" + EB.Dot.String("n", recInfoItem.item.Source, string.Empty);
        
        foreach (OwnedCarsManager.CarRecord record in _ownedCars)
        {
            // A car must be salvageable and match the recipe to be listed, so the list can end up
            // empty.
            if (record.IsSalvagable)
            {
                if (record.recipe.Name == recipeName)
                {
                    EB.Debug.Log("Car recipe name: " + record.recipe.Name);
                
                    CollectionsItem.ItemData newItem = new CollectionsItem.ItemData();
                    newItem.carRecord = record;
                
                    _carList.Add(newItem);
                
                    _carCount++;
                }
            }
        }

        // itemData and assignItemData are both set before Initialize, so the scroll view has the
        // list and the binding handler when it builds its items.
        _dynamicScrollView.itemData = _carList;
        _dynamicScrollView.assignItemData = EB.SafeAction.Wrap<GameObjectItemPool.Item>(this, HandleScrollViewDataAssignment);
        _dynamicScrollView.Initialize();
        
        base.SetupWindow();
    }

    /// <summary>
    /// Blocks UI input with a UiAnimation blocker and plays the ManualOut transition, closing the
    /// window only when that transition finishes.
    /// </summary>
    void CloseOverlay()
    {
        EB.Debug.LogError("AddBlocker CollectionsCarSelectOverlay");

        BusyBlockerManager.Instance.AddBlocker(FastBlockerFlag.UiAnimation);
        isClosing = true;
        _closeTransition.PlayTransitionByName("ManualOut", () =>
        {
            base.CloseWindow();
        }, false);
    }

    /// <summary>
    /// Back plays the same ManualOut transition but leaves isClosing unset, then runs the base back
    /// handling once the transition ends.
    /// </summary>
    public override void OnBackClicked()
    {
        _closeTransition.PlayTransitionByName("ManualOut", () =>
            {
                base.OnBackClicked();
                // tell the crafting screen to go back too
                WindowManager.Instance.BroadcastToWindows("CloseTradeUpScreen", null);
            }, false);
    }

    /// <summary>
    /// Called for each pooled item the scroll view fills: it binds the car data, hooks the item's
    /// tap callback to SetCurrentItem, and selects the first item bound.
    /// </summary>
    void HandleScrollViewDataAssignment(GameObjectItemPool.Item item)
    {
        CollectionsItem collectionItem = EB.Util.FindComponent<CollectionsItem>(item.gameObject);
        
        if (_autoSelect)
        {
            SetCurrentItem(collectionItem);
            _autoSelect = false;
        }
        
        CollectionsItem.ItemData itemData = item.data as CollectionsItem.ItemData;
        
        collectionItem.SetData(itemData);
        collectionItem.callback += SetCurrentItem;
    }

    /// <summary>
    /// Searches the "collection_cars" store category for the first item with this exact name that
    /// has a "car" redeemer in any pricing's Buy list; returns null when nothing matches, including
    /// when the name exists but sells no car.
    /// </summary>
    public static EB.Sparx.GameStoreItem GetPricingIdItem(string name)
    {
        List<EB.Sparx.GameStoreItem> itemList = new List<EB.Sparx.GameStoreItem>();
        itemList = EB.Sparx.Hub.Instance.GameStoreManager.GetItemsForCategory("collection_cars");
        
        foreach (EB.Sparx.GameStoreItem item in itemList)
        {
            if (item.Name == name)
            {
                foreach (EB.Sparx.GameStorePricing pricing in item.Pricings)
                {
                    foreach (EB.Sparx.RedeemerItem re in pricing.Buy)
                    {
                        if (re.Type == "car")
                        {
                            EB.Debug.Log("Item: " + item.Name + " rd.data: " + re.Data);
                            return item;  
                        }                  
                    }                    
                }
            }
        }
        
        return null;
    }

    void ClickedDeposit(GameObject obj)
    {
        EB.Debug.Log("Clicked Deposit on current Item");
        
        // Does nothing when no car is selected, for example when the list is empty.
        if (_currentItem != null)
        {
            //disable collider and call windowpopup
            _depositCollider.enabled = false;
            // The deposit collider stays off while the confirm popup is open, so repeated taps
            // cannot open more popups; it comes back on only if the player declines.
            Generic_Popup.Open("ID_UI_COLLECTIONS_DEPOSIT", "ID_UI_COLLECTIONS_AREYOUSURE", true,
                new string[] { "ID_UI_YES", "ID_UI_NO" }, EB.SafeAction.Wrap<int>(this, (int btnIdx) =>
            {
                // Index 0 is the first button label, "ID_UI_YES"; confirming locks selection and
                // scrolling, then lets the item run the deposit with the recipe callback and then
                // ProcessServerResult.
                if (btnIdx == 0)
                {
                    isClosing = true;
                    _scrollview.enabled = false;
                    _currentItem.OnItemConfirm(EB.SafeAction.Wrap(this, recInfoItem.callback), EB.SafeAction.Wrap(this, () => ProcessServerResult()));
                }
                else
                {
                    _depositCollider.enabled = true;
                }
            }));
        }
    }

    /// <summary>
    /// Runs after the deposit: it raises the selected item 75 units with the Move transition, then
    /// reparents the item and plays Flying to carry it to the recipe box while the overlay's own
    /// out transitions play.
    /// </summary>
    void ProcessServerResult()
    {
        BusyBlockerManager.Instance.AddBlocker(FastBlockerFlag.UiAnimation);
        UITransition.Transition xFormTransition = _uiTransition.GetTransition("Move");
        UITransition.Track trackUp = xFormTransition.GetTrackWithName("Moveup");
        trackUp.Target = _currentItem.gameObject;
        // An item at local y 120 gets a Moveup end position of y 195.
        Vector3 endtrackUpPos = _currentItem.gameObject.transform.localPosition;
        endtrackUpPos.y += 75.0f;
        trackUp.EndVector3 = endtrackUpPos;

        if (_uiTransition != null)
        {
            _uiTransition.PlayTransitionByName("Move", () =>
                {
                    // The item is moved under the Reparent object first, because the Flying end
                    // point is computed in that object's local space.
                    _currentItem.gameObject.transform.parent = _reparentTarget.transform;

                    UITransition.Transition xTransition = _uiTransition.GetTransition("Flying");
                    UITransition.Track trackPos = xTransition.GetTrackWithName("MoveToRecipe");

                    Vector3 recPos =  recInfoItem.GameObj.transform.position;

                    //Convert world to local
                    trackPos.EndVector3 = _reparentTarget.transform.InverseTransformPoint(recPos);
                    trackPos.Target = _currentItem.gameObject;

                    UITransition.Track trackScale = xTransition.GetTrackWithName("Scaler");
                    trackScale.Target = _currentItem.gameObject;

                    UITransition.Track trackAlpha = xTransition.GetTrackWithName("Alpha");
                    trackAlpha.Target = _currentItem.gameObject;

                    _closeTransition.PlayTransitionByName("OUT", () =>
                        {
                        }, false);
         
                    _closeTransition.PlayTransitionByName("ManualOut", () =>
                        {
                        }, false);
			
                    // Only when the flight ends is the recipe box animated and the wait started
                    // that closes the window.
                    _uiTransition.PlayTransitionByName("Flying", () =>
                        {
                            _currentBoxitem = EB.Util.FindComponent<RecipeBoxItem>(recInfoItem.GameObj);
                            _currentBoxitem.AnimateRecipeBox();
                            StartCoroutine(WaitForRecipeBoxAnimation());

                        }, false);
                }, false);
        }
        else
        {
            BusyBlockerManager.Instance.RemoveBlocker(FastBlockerFlag.UiAnimation);
        }
    }

    /// <summary>
    /// Stopping coroutines here keeps WaitForRecipeBoxAnimation from notifying the recipe screen or
    /// closing after teardown.
    /// </summary>
    protected override void TeardownWindow()
    {
        base.TeardownWindow();
        StopAllCoroutines();
    }

    /// <summary>
    /// Polls once per frame until the recipe box reports it is done, notifies the recipe screen,
    /// then closes the window one second later.
    /// </summary>
    private IEnumerator WaitForRecipeBoxAnimation()
    {
        while (!_currentBoxitem.doneAnimating)
        {
            yield return null;
        }

        recInfoItem.recipeScreenCallback();

        yield return new WaitForSeconds(1.0f);

        base.CloseWindow();
    }
}
