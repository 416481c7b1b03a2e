/*
 * Runs a garage screen where the player browses a tree of visual-upgrade categories read from a
 * JSON text resource, previews parts on the active car, collects unowned picks in a cart, and then
 * saves or buys them. Navigation moves through three states: categories, subcategories and items.
 * Two category scroll views take turns so the outgoing and incoming lists can animate together,
 * and a separate scroll view lists the parts. Item clicks go through SwitchItem, which changes the
 * part through the car helper and keeps the cart in step; material checks, icon flags and the
 * style bonus are refreshed afterwards. The window reports ready only after the JSON has loaded
 * and the first category list is bound.
 */
using UnityEngine;
using System.Collections;
using EB;
using EB.Sparx;
using System.Collections.Generic;
using VisualUpgrades;

public class VisualUpgrades_Screen : Window 
{
	/// <summary>
	/// Current navigation level. It starts at DisplayingCategories, the first enum member.
	/// UpdateItemIcons, PushTitle, BackupOneLevel and OnCarRecordUpdated read it to decide what to
	/// refresh or where to go back to.
	/// </summary>
	VisualUpgradeState _visualUpgradeState;
    VisualUpgradeCarHelper _visualUpgradeCarHelper;
	StyleBonusDisplay _styleBonusDisplay;
	/// <summary>
	/// Stays empty until SetupWindow finds metadata for the active car. It is then copied onto
	/// every item data this screen builds.
	/// </summary>
	string _fallbackTexture = string.Empty;
	
	const string DisplayCategoriesPath = "UI/Screens/VisualUpgrades/vuDisplayCategories";
	/// <summary>
	/// Started in SetupWindow and polled each frame by WaitForWindowSetupCompletion until isDone,
	/// so it must be assigned before WindowReady runs.
	/// </summary>
	ResourceRequest _displayCategoriesAsset;
    
    /// <summary>
    /// Created together with the screen and handed to the cart display in SetupWindow, so both work
    /// on the same cart contents.
    /// </summary>
    VisualUpgradeCart _visualUpgradeCart = new VisualUpgradeCart();
    
    /// <summary>
    /// Tree node whose contents are shown. Clicks move it down the tree and BackupOneLevel moves it
    /// up through Parent.
    /// </summary>
    VisualUpgradeDisplayCategory _displayCategory;
    /// <summary>
    /// Kept so ClearDependentCategories can search the whole tree even while _displayCategory
    /// points deeper.
    /// </summary>
    VisualUpgradeDisplayCategory _rootVisualUpgradeDisplayCategory;
    /// <summary>
    /// Stack of clicked category nodes, used only to choose the camera position when backing up.
    /// Subcategory clicks do not push onto it.
    /// </summary>
    List<VisualUpgradeDisplayCategory> _selectedCategories = new List<VisualUpgradeDisplayCategory>();
    
    VisualUpgradeTitleController _vuTitleController;

    /// <summary>
    /// Bottom-bar references, found by child name in SetupWindow and laid out by DoRefreshBottomBar
    /// whenever the cart contents change.
    /// </summary>
    UIPanel _bottomBarPanel;
    GameObject _totalStyleBonusContainer;
    GameObject _costContainer;
    AlignUIElements _bottomBarAlign;
    UISprite _totalStyleBonusBackground;

    EBGWidgetContainer _costWidgetContainer;
    AlignUIElements _costContainerAlign;
    EBGWidgetContainer _purchaseButtonContainer;

    UILabel _totalStyleBonusLabel;
    UILabel _totalSoftCurrencyLabel;
    UILabel _totalHardCurrencyLabel;
    UILabel _totalVUTokensLabel;
    UISprite _softCurrencyIcon;
    UISprite _hardCurrencyIcon;
    UISprite _totalVUTokensIcon;
    
    /// <summary>
    /// Bottom bar and cart slide in and out with these. Their starting positions are forced in
    /// SetupWindow.
    /// </summary>
    UITransition _bottomBarTransition;
    UITransition _cartTransition;
    UIAnchor _titleTransitionAnchor;
    
    /// <summary>
    /// Pairs a DynamicScrollView with the data list it shows and a cache from each pooled
    /// GameObject to its item component. With the cache, the click callback is wired only once per
    /// pooled object, and later bindings only call SetData.
    /// </summary>
    class ScrollViewInfo<DATA,INFO>
    {
        public List<INFO> ItemData;
        public Dictionary<GameObject, DATA> ItemCache;
        public DynamicScrollView DynamicScrollView;
        public UICenterOnInputHandler CenterScrollViewOnInputHandler;
        public GameObject Container;
        public UIPanel MainPanel;
        
        /// <summary>
        /// Set by the first Initialize call. Together with _lastUpdateSize it decides whether
        /// RefreshScrollView can rebuild in place.
        /// </summary>
        public bool ScrollViewInitializeCalled;
        /// <summary>
        /// Number of entries in ItemData at the previous refresh.
        /// </summary>
        int _lastUpdateSize;
        
        /// <summary>
        /// Finds the handler, scroll view and panel under the container, then resizes the clip
        /// region. DynamicScrollView must be found before MatchScrollViewToScreenWidth reads it.
        /// </summary>
        public ScrollViewInfo(GameObject dynamicViewContainer)
        {
            Container = dynamicViewContainer;
            CenterScrollViewOnInputHandler = Util.FindComponent<UICenterOnInputHandler>(dynamicViewContainer);
            DynamicScrollView = Util.FindComponent<DynamicScrollView>(dynamicViewContainer);

            MainPanel = Util.FindComponent<UIPanel>(Container);
            ItemCache = new Dictionary<GameObject, DATA>();
            ItemData = new List<INFO>();

            MatchScrollViewToScreenWidth();
        }
        
        /// <summary>
        /// Clears both the data and the component cache. The next binding therefore finds each item
        /// component again and rewires its click callback to whichever assignment handler is
        /// current.
        /// </summary>
        public void Reset()
        {
            ItemData.Clear();
            ItemCache.Clear();
        }
        
        /// <summary>
        /// The choice uses the size of the list from the previous refresh, not the new one. The
        /// first call runs Initialize. If the last list had 5 entries it calls
        /// RecreateScrollView(false). If it had 2 or fewer it runs a full Initialize(null) again.
        /// </summary>
        public void RefreshScrollView()
        {
            if (ScrollViewInitializeCalled && 
                _lastUpdateSize > 2)
            {
                DynamicScrollView.RecreateScrollView(false);
            }
            else
            {
                DynamicScrollView.Initialize(null);
                ScrollViewInitializeCalled = true;
            }

            // Records the size for the next refresh. A null list counts as 0.
            _lastUpdateSize = ItemData != null ? ItemData.Count : 0;
        }
        
        /// <summary>
        /// Sets only the width (z) of the scroll panel's clip region to the width of the sibling
        /// "ScrollerBackground" widget. The clip's centre and height stay as they were.
        /// </summary>
        void MatchScrollViewToScreenWidth()
        {
            UIPanel dynamicScrollViewPanel = DynamicScrollView.gameObject.GetComponent<UIPanel>();
            GameObject scrollerBackgroundGO = Util.GetObjectExactMatch(Container, "ScrollerBackground");
            UIWidget scrollerBackgroundWidget = Util.FindComponent<UIWidget>(scrollerBackgroundGO);

            Vector4 panelClipRegion = dynamicScrollViewPanel.baseClipRegion;
            panelClipRegion.z = scrollerBackgroundWidget.width;
        
            dynamicScrollViewPanel.baseClipRegion = panelClipRegion;
        }
    }
    
    /// <summary>
    /// Two category views that are used in turn through _catScrollViewIdx. One holds the list being
    /// shown and the other the list being replaced during a transition.
    /// </summary>
    ScrollViewInfo<VisualUpgradeCategoryItem,VisualUpgradeCategoryItem.ItemData>[] _categoriesScrollViews;
    ScrollViewInfo<VisualUpgradeItem,VisualUpgradeItem.ItemData> _itemsScrollView;
    UITransition _uiTransition;
        
    /// <summary>
    /// Index into _categoriesScrollViews. AdvanceScrollViewIndex changes it and ActiveCatScrollView
    /// reads it.
    /// </summary>
    int _catScrollViewIdx;
    /// <summary>
    /// Set just before a step that should add a title entry. PushTitle clears it.
    /// SetVisualUpgradeState also reads it to tell a forward category step from a backward one.
    /// </summary>
    bool _expectingTitlePush;
    /// <summary>
    /// Toggled only by HandleToggleCartVisibility and not reset anywhere else.
    /// </summary>
    bool _cartIsShown;

    enum VisualUpgradeState
    {
        DisplayingCategories,
        DisplayingSubCategories,
        DisplayingItems
    }

    ScreenVUCategory.SCREEN_CATEGORY _currentCategory
    {
        // Delegates to the current node, so it changes whenever _displayCategory does.
        get { return _displayCategory.GetVUCategory(); }
    }

    string _currentSubCategory
    {
        // A SubCategory node gives its own name. Any other node gives "DEFAULT", the same key that
        // SetupScrollViewForSubCategories skips and HasSubCategories treats as no real
        // subcategory.
        get
        {
            if (_displayCategory.CatType == VisualUpgradeDisplayCategory.CategoryType.SubCategory)
                return _displayCategory.Name;

            return "DEFAULT";
        }
    }
    
    /// <summary>
    /// Finds every child reference by exact name, builds the three scroll views, loads the
    /// style-bonus levels for the active car class, wires the cart events and starts the async JSON
    /// load. The category tree itself is built later, in WaitForWindowSetupCompletion.
    /// </summary>
    protected override void SetupWindow()
    {
        // Bottom Bar 
		_totalStyleBonusContainer = Util.GetObjectExactMatch(this.gameObject, "TotalStyleBonusContainer");
        _costContainer = Util.GetObjectExactMatch(gameObject, "CostContainer");
        _bottomBarPanel = Util.FindComponentUnder<UIPanel>(gameObject, "BottomBar");
        _bottomBarTransition = Util.FindComponentUnder<UITransition>(gameObject, "BottomBar_Transition");
        // Jumping to the end of Out leaves the bottom bar hidden until DoRefreshBottomBar finds a
        // non-zero price.
        _bottomBarTransition.Out.JumpToEnd(false);

        _totalHardCurrencyLabel = Util.FindComponentUnder<UILabel>(_costContainer, "TotalHardCurrencyLabel");
        _totalSoftCurrencyLabel = Util.FindComponentUnder<UILabel>(_costContainer, "TotalSoftCurrencyLabel");
        _totalVUTokensLabel = Util.FindComponentUnder<UILabel>(_costContainer, "TotalVUTokensLabel");
        _hardCurrencyIcon = Util.FindComponentUnder<UISprite>(_costContainer, "HardCurrencyIcon");
        _softCurrencyIcon = Util.FindComponentUnder<UISprite>(_costContainer, "SoftCurrencyIcon");
        _totalVUTokensIcon = Util.FindComponentUnder<UISprite>(_costContainer, "TotalVUTokensIcon");
		_totalStyleBonusLabel = Util.FindComponentUnder<UILabel>(_totalStyleBonusContainer, "TotalStyleBonusLabel");
        _purchaseButtonContainer = Util.FindComponentUnder<EBGWidgetContainer>(this.gameObject, "PurchaseButton");
        
        _costContainerAlign = Util.FindComponentUnder<AlignUIElements>(_costContainer, "Align");
        _costWidgetContainer = Util.FindComponent<EBGWidgetContainer>(_costContainer);

		_totalStyleBonusBackground = Util.FindComponentUnder<UISprite>(_totalStyleBonusContainer, "Background");
        _bottomBarAlign = Util.FindComponentUnder<AlignUIElements>(gameObject, "BottomBar");
  
		_visualUpgradeCarHelper = Util.FindComponent<VisualUpgradeCarHelper>(gameObject);
        _styleBonusDisplay = Util.FindComponentUnder<StyleBonusDisplay>(gameObject, "StyleBonusDisplay");
        _vuTitleController = Util.FindComponentUnder<VisualUpgradeTitleController>(gameObject, "VisualUpgradeTitleController");
        
        // Two category views are needed because a category-to-category step shows the new list
        // while the old one is still animating.
        _categoriesScrollViews = new ScrollViewInfo<VisualUpgradeCategoryItem,VisualUpgradeCategoryItem.ItemData>[2];
        _categoriesScrollViews[0] = new ScrollViewInfo<VisualUpgradeCategoryItem,VisualUpgradeCategoryItem.ItemData>(Util.GetObjectExactMatch(gameObject, "Categories_TransitionHolder_0"));
        _categoriesScrollViews[1] = new ScrollViewInfo<VisualUpgradeCategoryItem,VisualUpgradeCategoryItem.ItemData>(Util.GetObjectExactMatch(gameObject, "Categories_TransitionHolder_1"));
        // Only view 0 starts active. _catScrollViewIdx starts at 0, so view 0 is
        // ActiveCatScrollView.
        _categoriesScrollViews[1].Container.SetActive(false);
        
        _itemsScrollView = new ScrollViewInfo<VisualUpgradeItem,VisualUpgradeItem.ItemData>(Util.GetObjectExactMatch(gameObject, "Items_TransitionHolder"));                                                                               
        _itemsScrollView.Container.SetActive(false);
        
        _uiTransition = Util.FindComponent<UITransition>(gameObject);
        _titleTransitionAnchor = Util.FindComponentUnder<UIAnchor>(this.gameObject, "Title_TransitionHolder");
        
        // Class ONE is used when there is no manager, no record for the active car, or no recipe.
        CarDB.CAR_CLASS carClass = CarDB.CAR_CLASS.ONE; // default to class one
        if(OwnedCarsManager.Instance != null)
        {
            OwnedCarsManager.CarRecord activeCarRecord = OwnedCarsManager.Instance.GetCar(Profile.Instance.ActiveCarId);
            if(activeCarRecord != null && activeCarRecord.recipe != null)
                carClass = activeCarRecord.recipe.CarClass;
        }

        // The style-bonus levels depend on the car class picked above.
        VisualUpgrades.StyleBonusManager.StyleBonusLevelInfo[] styleBonusLevels = VisualUpgrades.StyleBonusManager.Instance.GetAllStyleBonuses(carClass);
        _styleBonusDisplay.SetData(styleBonusLevels);
                
        var cartDisplay = Util.FindComponent<VisualUpgradeCartDisplay>(gameObject);
        cartDisplay.cart = _visualUpgradeCart;
        cartDisplay.buyButtonTransition = _uiTransition;
        cartDisplay.VisualUpgradeCarHelper = _visualUpgradeCarHelper;
        cartDisplay.CartPurchaseComplete += SafeAction.Wrap<string>(this, HandleCartPurchaseComplete);
        // Every cart change refreshes the style bonus and the item flags, and starts a new
        // DoRefreshBottomBar coroutine. Earlier coroutines are not stopped.
        _visualUpgradeCart.OnContentsChanged += SafeAction.Wrap(this, ()=>
        {
            UpdateStyleBonus();
            UpdateItemIcons();
            StartCoroutine(DoRefreshBottomBar());
        });
        // Removals reported by the cart go to RemoveVisualUpgrade, which reverts the part on the
        // car and updates any linked front/rear part.
        _visualUpgradeCart.OnItemRemoved += SafeAction.Wrap<CarDB.VisualUpgradeMetaData,ScreenVUCategory.SCREEN_CATEGORY>(this, RemoveVisualUpgrade);

        // Toggle Cart button
        GameObject toggleCartButton = Util.GetObjectExactMatch(gameObject, "ToggleCartButton");
        // The click listener is attached to the GameObject that carries the BoxCollider under the
        // button, not to the button root.
        GameObject buttonCollider = Util.FindComponent<BoxCollider>(toggleCartButton).gameObject;
        UIEventListener.Get(buttonCollider).onClick += SafeAction.Wrap<GameObject>(this, (obj)=> { HandleToggleCartVisibility(); });
        _cartTransition = Util.FindComponentUnder<UITransition>(gameObject, "Cart_TransitionHolder");
        // Puts the cart at the start of its In transition, which matches _cartIsShown starting as
        // false.
        _cartTransition.In.JumpToStart();
        // firstEntry shows only the base points, with no delta.
        UpdateStyleBonus(true);
        
        CarDB.CarMetaData activeCarData = null;
        if(Profile.Instance != null)
            activeCarData = Profile.Instance.GetActiveCarMetadata();
        if(activeCarData != null)
        {
            // Only the last path segment is kept. For example, "A/B/logoName" gives "logoName",
            // which is appended to the manufacturer folder path.
            string[] pathTokens = activeCarData.logoSpritePath.Split('/');
            string logoTextureName = pathTokens[pathTokens.Length - 1];
            _fallbackTexture = "Bundles/UITextures/VisualUpgrade/Manufacturers/" + logoTextureName;
        }
        
        // The result is read in WaitForWindowSetupCompletion. Nothing else touches the category
        // data before that.
        _displayCategoriesAsset = Resources.LoadAsync(DisplayCategoriesPath);
        
        // Must stay paired with the removal in TeardownWindow, or the manager keeps calling this
        // screen after it is torn down.
        OwnedCarsManager.Instance.OnCarRecordUpdated += OnCarRecordUpdated;
    }

    protected override void TeardownWindow()
    {
        OwnedCarsManager.Instance.OnCarRecordUpdated -= OnCarRecordUpdated;
      
        base.TeardownWindow();
    }

    protected override void WindowReady()
    {
        // base.WindowReady is held back. The coroutine calls it once the categories are loaded and
        // bound.
        StartCoroutine(WaitForWindowSetupCompletion());
    }

    public override void WindowReEntry()
    {
        base.WindowReEntry();

        // The null check allows the title anchor child to be missing.
        if (_titleTransitionAnchor != null)
            _titleTransitionAnchor.enabled = true;
    }
    
    public override void OnBackClicked()
    {
        // The title is popped before navigation. PopTitle never removes the last entry, so backing
        // out from the root leaves it in place.
        PopTitle();
        BackupOneLevel();        
        ReportHierarchy();
    }

    protected override void OnIntroTransitionBegin()
    {
        base.OnIntroTransitionBegin();
        
        // The same authored transition is aimed at whichever category view is active, using the
        // retargeting in PlayCategoryTransition.
        PlayCategoryTransition("SHOW_CATEGORY", ActiveCatScrollView, null);

        // The buy button appears only when the cart already holds items on entry.
        if (!_visualUpgradeCart.IsEmpty())
            _uiTransition.PlayTransitionByName("SHOW_BUY_BUTTON");
    }

    protected override void OnOutroTransitionBegin()
    {
        base.OnOutroTransitionBegin();

        PlayCategoryTransition("HIDE_CATEGORY", ActiveCatScrollView, null);

        // The buy button is hidden only if the cart display reports it as available, so a hide
        // never plays on a button that was not shown.
        VisualUpgradeCartDisplay visualUpgradeCartDisplay = Util.FindComponent<VisualUpgradeCartDisplay>(this.gameObject);

        if (visualUpgradeCartDisplay.IsBuyButtonAvailable)
            _uiTransition.PlayTransitionByName("HIDE_BUY_BUTTON");
    }

    IEnumerator WaitForWindowSetupCompletion()
    {
        // Yielding a non-null value waits one frame, so SetupWindow's work settles before polling
        // starts.
        yield return 1;
               
        while (!_displayCategoriesAsset.isDone)
        {
            yield return 1;
        }
        
        TextAsset textAsset = _displayCategoriesAsset.asset as TextAsset;
        // Parses the JSON and fills the active category view. PushTitle runs inside it but adds
        // nothing, because _expectingTitlePush is still false.
        SetupCategories(textAsset.text);
        
        // The window is not reported ready until at least one category item has been bound by
        // HandleCategoryDataAssignment.
        while (ActiveCatScrollView.ItemCache == null || ActiveCatScrollView.ItemCache.Count < 1)
        {
            yield return 1;
        }

        // Only waits when Initialize has been called but the scroll view has not yet finished
        // initializing.
        while(ActiveCatScrollView.ScrollViewInitializeCalled && 
            ActiveCatScrollView.DynamicScrollView.isInitialized == false)
        {
            yield return 1;
        }

        // Setting the flag here makes PushTitle add the root title exactly once, after the list is
        // ready.
        _expectingTitlePush = true;
        PushTitle();

        base.WindowReady();
    }
    
    void HandleToggleCartVisibility()
    {
        // Clicks during a running transition are ignored, so _cartIsShown cannot drift from what
        // is on screen.
        if (_cartTransition.IsPlaying)
            return;

        _cartIsShown = !_cartIsShown;
        
        string transitionName = (_cartIsShown ? "IN" : "OUT");
        
        _cartTransition.PlayTransitionByName(transitionName);

        UIAudioManager.Instance.PlayAudio("ff7_ui_button_back", AudioEmitter.PlayMode.PlayWithNoEcho);
    }
    
    /// <summary>
    /// Chooses the next state from the node's type. CarDB and Custom nodes open a subcategory list
    /// if HasSubCategories reports one, and otherwise open items. Category nodes open another
    /// category list. SubCategory nodes open items. SetVisualUpgradeState then plays the matching
    /// transition.
    /// </summary>
    void SetDisplayCategory(VisualUpgradeDisplayCategory newCategory)
    {
        _displayCategory = newCategory;

        switch (_displayCategory.CatType)
        {
            case VisualUpgradeDisplayCategory.CategoryType.CarDB:
            case VisualUpgradeDisplayCategory.CategoryType.Custom:
                if (HasSubCategories(_currentCategory))
                {
                    SetVisualUpgradeState(VisualUpgradeState.DisplayingSubCategories);
                }
                else
                {
                    SetVisualUpgradeState(VisualUpgradeState.DisplayingItems);
                }
                break;

            case VisualUpgradeDisplayCategory.CategoryType.Category:
                SetVisualUpgradeState(VisualUpgradeState.DisplayingCategories);
                break;

            case VisualUpgradeDisplayCategory.CategoryType.SubCategory:
                SetVisualUpgradeState(VisualUpgradeState.DisplayingItems);
                break;

            default:
                EB.Debug.LogError("Missing implementation for enum '{0}'", _displayCategory.CatType);
                break;
        }
    }

    /// <summary>
    /// Handles navigation first and the camera second. From an items list whose category has
    /// subcategories, it returns to the subcategory list of the parent. Otherwise it goes to the
    /// parent node, or closes the screen at the root.
    /// </summary>
    void BackupOneLevel()
    {
        bool handleCloseScreen = true;
        
        if (_visualUpgradeState == VisualUpgradeState.DisplayingItems)
        {
            if (HasSubCategories(_currentCategory))
            {
                _displayCategory = _displayCategory.Parent;
                SetDisplayCategory(_displayCategory);
                
                handleCloseScreen = false;
            }
        }

        if (handleCloseScreen)
        {
            // A null Parent means the root is shown, so backing up turns into a close request,
            // which may ask for confirmation.
            if (_displayCategory.Parent != null)
                SetDisplayCategory(_displayCategory.Parent);
            else
                HandleCloseScreenRequest();
        }

        // Camera stack example: [A, B] becomes [A] and the camera aims at A; [A] becomes [] and
        // the camera resets. An empty stack just resets.
        if (_selectedCategories.Count > 1)
        {
            _selectedCategories.RemoveAt(_selectedCategories.Count - 1);
            SetCamera(_selectedCategories[_selectedCategories.Count - 1]);
        }
        else
        {
            if (_selectedCategories.Count == 1)
                _selectedCategories.RemoveAt(0);

            SetCamera(null, true);
        }
    }
    
    /// <summary>
    /// Counts how many levels below this node have children. A root whose children are all leaves
    /// returns 1. Root, then child, then grandchild leaves returns 2. SetupCategories adds 1, so
    /// those trees get 2 and 3 title slots.
    /// </summary>
    int FindDeepestNode(VisualUpgradeDisplayCategory node, int myDepth = 0)
    {
        if (node.ChildCategories.Count > 0)
            myDepth++;
        int result = myDepth;
        for (var i = 0; i < node.ChildCategories.Count; ++i)
        {
            result = Mathf.Max(result, FindDeepestNode(node.ChildCategories[i], myDepth));
        }

        return result;
    }
    
    void SetupCategories(string categoriesJson)
    {
        // A non-Hashtable result, or JSON that fails to parse, goes to the error branch and no
        // tree is built.
        Hashtable parsedJson = JSON.Parse(categoriesJson) as Hashtable;
        
        if (parsedJson != null)
        {
            // The root has no parent, which is how BackupOneLevel knows to close the screen.
            _displayCategory = new VisualUpgradeDisplayCategory(parsedJson, null);
            _rootVisualUpgradeDisplayCategory = _displayCategory;
            // Fills each node's Dependants, which ClearDependentCategories uses when a required
            // part is removed.
            VisualUpgradeDisplayCategory.BuildDependantsList(_rootVisualUpgradeDisplayCategory);
            // Fills the active category view with the root's children while the state is still
            // DisplayingCategories.
            UpdateDataForState(VisualUpgradeState.DisplayingCategories);
            var numNodes = FindDeepestNode(_displayCategory) + 1;
            _vuTitleController.Initialize(numNodes);
            // The title controller passes how many levels to go back, and BackupOneLevel runs that
            // many times. Unlike OnBackClicked, PopTitle is not called here.
            _vuTitleController.OnBackupClicked = SafeAction.Wrap<int>(this, (count)=> 
            {
                for (var i = 0; i < count; ++i)
                    BackupOneLevel();

                ReportHierarchy();
            });
        }
        else
        {
            EB.Debug.LogError ("Error parsing JSON string for Visual Upgrade Categories.");
        }
    }

    void HandleCartPurchaseComplete(string purchaseError)
    {
        // A null or empty error means success. The fitted parts are saved to the car record first,
        // and the cart and helper are reset only once the save callback runs.
        if (string.IsNullOrEmpty(purchaseError))
        {
            SaveOwnedEquippedItems (SafeAction.Wrap (this, ()=>
           	{
	            _visualUpgradeCart.Reset();
	            _visualUpgradeCarHelper.ResetState();

	            UpdateItemIcons();
	            UpdateStyleBonus();
			}));
        }
        else
        {
            // On failure the error is shown, the previewed parts are reverted, and the window
            // closes when the revert completes.
            WindowManager.Instance.ShowError(purchaseError);
            _visualUpgradeCarHelper.RevertVisualUpgrades (SafeAction.Wrap(this, () =>
            {
                CloseWindow();
            }));
        }
    }

    /// <summary>
    /// Aims every track of the named transition that targets either category container at the
    /// target container, so one authored animation can drive either view. Static widgets are turned
    /// off on the target panel while it plays and restored afterwards. If no transition has that
    /// name, nothing plays and completeCallback never runs.
    /// </summary>
    void PlayCategoryTransition(string transitionName, ScrollViewInfo<VisualUpgradeCategoryItem,VisualUpgradeCategoryItem.ItemData> target, EB.Action completeCallback)
    {
        UITransition.Transition transition  = _uiTransition.GetTransition(transitionName);

        if (transition != null)
        {
            for (int i = 0; i < transition.Tracks.Length; ++i)
            {
                var track = transition.Tracks[i];
                for (int j = 0; j < _categoriesScrollViews.Length; ++j)
                {
                    if (_categoriesScrollViews[j].Container == track.Target)
                    {
                        // The new target stays on the track. The next call retargets it again,
                        // because it matches either container.
                        track.Target = target.Container;
                    }
                }
            }
            
            UIPanel targetScrollViewPanel = target.Container.GetComponent<UIPanel>();
            bool widgetsWereStatic = targetScrollViewPanel.widgetsAreStatic;
            // Widgets that are marked static would not follow the moving panel, so the flag is
            // cleared for the length of the animation.
            targetScrollViewPanel.widgetsAreStatic = false;
            
            transition.Play(()=> 
            {
                targetScrollViewPanel.widgetsAreStatic = widgetsWereStatic;
                
                if (completeCallback != null)
                    completeCallback();
            });
        }
    }

    /// <summary>
    /// Handles three cases. Entering items shows the items view and hides the category view once
    /// SHOW_ITEMS ends. Leaving items shows the category view and empties the items view once
    /// HIDE_ITEMS ends. Any other move swaps to the other category view and animates it as a
    /// forward or backward step.
    /// </summary>
    void SetVisualUpgradeState(VisualUpgradeState newState)
    {
        VisualUpgradeState prevState = _visualUpgradeState;	
        _visualUpgradeState = newState;
        
        if (newState == VisualUpgradeState.DisplayingItems)
        {
            _itemsScrollView.Container.SetActive(true);
            // Fills the items view before the animation starts, so the entries are present while
            // it slides in.
            UpdateDataForState(newState);
            
            // Temporarily disable DynamicScrollView early wakeup optimization
            UIPanel dynamicScrollViewPanel = _itemsScrollView.Container.GetComponent<UIPanel>();
            bool widgetsWereStatic = dynamicScrollViewPanel.widgetsAreStatic;
            dynamicScrollViewPanel.widgetsAreStatic = false;
            
            PlayCategoryTransition("SHOW_ITEMS", ActiveCatScrollView, BlockingUiAction.Wrap(this, FastBlockerFlag.UiAnimation, ()=> 
            {
                dynamicScrollViewPanel.widgetsAreStatic = widgetsWereStatic;
                ActiveCatScrollView.Container.SetActive(false);
            }));
        }
        else if (prevState == VisualUpgradeState.DisplayingItems)
        {
            // The category view index is not advanced here, so the view that was active before
            // entering items is filled again with the new state's list.
            ActiveCatScrollView.Container.SetActive(true);
            UpdateDataForState(newState);
            
            PlayCategoryTransition("HIDE_ITEMS", ActiveCatScrollView, BlockingUiAction.Wrap(this, FastBlockerFlag.UiAnimation, ()=> 
            {
                // The items view is emptied only after it has finished hiding. RefreshScrollView
                // then runs on the empty list, which records 0 and forces the next refresh to run
                // a full Initialize.
                _itemsScrollView.Reset();
                _itemsScrollView.RefreshScrollView();
                _itemsScrollView.Container.SetActive(false);
            }));
        }
        else
        {
            // The flag must be read here, before UpdateDataForState, because PushTitle inside it
            // clears the flag.
            if (_expectingTitlePush)
            {            
                ScrollViewInfo<VisualUpgradeCategoryItem,VisualUpgradeCategoryItem.ItemData> oldCatScrollView = ActiveCatScrollView;

                AdvanceScrollViewIndex();

                ActiveCatScrollView.Container.SetActive(true);
                UpdateDataForState(newState);
                
                // Forward step: the new view goes on top and slides in over the old one, which is
                // deactivated when the slide ends.
                SwapCategoryPanelDepths(ActiveCatScrollView);
                PlayCategoryTransition("SHOW_CATEGORY", ActiveCatScrollView, BlockingUiAction.Wrap(this, FastBlockerFlag.UiAnimation,()=> 
                {
                    oldCatScrollView.Container.SetActive(false);
                }));
            }
            else
            {
                ScrollViewInfo<VisualUpgradeCategoryItem,VisualUpgradeCategoryItem.ItemData> oldCatScrollView = ActiveCatScrollView;    
                
                AdvanceScrollViewIndex();

                ActiveCatScrollView.Container.SetActive(true);
                UpdateDataForState(newState);

                // Backward step: the old view stays on top while it slides out and reveals the new
                // view below. After that the old view is deactivated and the new one is raised.
                SwapCategoryPanelDepths(oldCatScrollView);
                PlayCategoryTransition("HIDE_CATEGORY", oldCatScrollView, BlockingUiAction.Wrap(this, FastBlockerFlag.UiAnimation,()=> 
                {
                    oldCatScrollView.Container.SetActive(false);
                    SwapCategoryPanelDepths(ActiveCatScrollView);                    
                }));
            }
        }
    }

    /// <summary>
    /// Pairs the panels of the two containers by index, which relies on both containers having the
    /// same panel layout. Depths are swapped wherever the given view is lower, so each of its
    /// panels ends at or above its partner. For example, depths [3,4] against [5,6] become [5,6]
    /// against [3,4].
    /// </summary>
    void SwapCategoryPanelDepths(ScrollViewInfo<VisualUpgradeCategoryItem,VisualUpgradeCategoryItem.ItemData> higherScrollView)
    {
        int higherIdx = System.Array.IndexOf(_categoriesScrollViews, higherScrollView);
        // With two views, the other view is at (index + 1) % 2.
        ScrollViewInfo<VisualUpgradeCategoryItem,VisualUpgradeCategoryItem.ItemData> lowerScrollView = _categoriesScrollViews[(higherIdx + 1)%_categoriesScrollViews.Length];                        

        UIPanel[] higherViewPanels = Util.FindAllComponents<UIPanel>(higherScrollView.Container);
        UIPanel[] lowerViewPanels = Util.FindAllComponents<UIPanel>(lowerScrollView.Container);

        for (int i = 0; i < higherViewPanels.Length; ++i)
        {
            if (higherViewPanels[i].depth < lowerViewPanels[i].depth)
            {
                int temp = higherViewPanels[i].depth;
                higherViewPanels[i].depth = lowerViewPanels[i].depth;
                lowerViewPanels[i].depth = temp;
            }
        }
    }
    
    void UpdateDataForState(VisualUpgradeState newState)
    {
        switch (newState)
        {
            case VisualUpgradeState.DisplayingCategories:
                SetupScrollViewForCategories();
                break;

            case VisualUpgradeState.DisplayingSubCategories:
                SetupScrollViewForSubCategories();
                break;

            case VisualUpgradeState.DisplayingItems:
                SetupScrollViewForItems();
                break;
        }
        
        // Runs after every data update but adds a title only when _expectingTitlePush is set.
        PushTitle();
    }

    /// <summary>
    /// For every visual-upgrade category, copies the helper's current part into the active car's
    /// recipe. A missing part or hash -1 removes the entry. It then saves the car and starts
    /// building a thumbnail. Without a record or recipe it calls completeCallback immediately.
    /// </summary>
    void SaveOwnedEquippedItems (EB.Action completeCallback)
    {
        OwnedCarsManager.CarRecord carRecord = Profile.Instance.ActiveCarRecord;
        if (carRecord != null && carRecord.recipe != null)
        {
            foreach (CarDB.VISUAL_UPGRADE_CATEGORY category in Util.GetEnumValues<CarDB.VISUAL_UPGRADE_CATEGORY>())
            {
                CarDB.VisualUpgradeMetaData metaData = _visualUpgradeCarHelper.GetCategoryMetaData(category, false);
                // -1 is the hash this screen uses for an empty slot, as in
                // ClearDependentCategories and IsOwned.
                if (metaData == null || metaData.Hash == -1)
                    carRecord.recipe.RemoveVisualUpgrade (category);
                else
	                carRecord.recipe.SetVisualUpgrade(category, metaData);
            }

            OwnedCarsManager.Instance.SaveCar (carRecord, BlockingUiAction.Wrap<bool>(this, FastBlockerFlag.ServerTransaction, (success) =>
          	{
                if (!success)
                {
                    // completeCallback still runs after a failed save, but only once the error
                    // window calls back.
                    WindowManager.Instance.ShowError("ID_ERROR_CAR_SAVE_FAILED", SafeAction.Wrap<WindowManager.WindowInfo>(this, (windowInfo)=>
                    {
                        if (completeCallback != null)
                            completeCallback();
                    }));
                }
                else if (completeCallback != null)
                    completeCallback();
          	}));
            
            // The thumbnail starts right after the save is requested, without waiting for the save
            // result, and uses the scene object named "car_0".
            CarThumbnailGenerator thumbnailGenerator = gameObject.AddComponent<CarThumbnailGenerator>();
            GameObject foregroundCar = GameObject.Find("car_0");
            thumbnailGenerator.BuildCustomCarThumbnailForActiveCar(Profile.Instance.ActiveCarId, foregroundCar);
        }
        else if (completeCallback != null)
        {
            completeCallback();
        }
    }
    
    void HandleCloseScreenRequest()
    {
        // With an empty cart, any free changes such as OEM swaps are saved before closing. If
        // nothing changed, the window closes at once.
        if (_visualUpgradeCart.IsEmpty())
        {
            if (_visualUpgradeCarHelper.HasAnyVisualUpgradeChanged() == true)
            {
                SaveOwnedEquippedItems(SafeAction.Wrap (this, () =>
                {
                    CloseWindow();
                }));
            }
            else
            {
                CloseWindow();
            }
        }
        else
        {
            // With items in the cart, the player must confirm. Button 0 ("ID_UI_YES") reverts the
            // previewed parts and closes; any other button leaves the screen open.
            Generic_Popup.Open("ID_UI_VISUAL_UPGRADE_CONFIRM_CLOSE_SCREEN_TITLE", "ID_UI_VISUAL_UPGRADE_CONFIRM_CLOSE_SCREEN_BODY", true, new string[] {"ID_UI_YES", "ID_UI_NO"}, SafeAction.Wrap<int>(this, (btnIdx) =>
			{
                if (btnIdx == 0)
                {
                    _visualUpgradeCarHelper.RevertVisualUpgrades (SafeAction.Wrap(this, ()=>
                    {
                        CloseWindow();
                    }));
                }
			}));
		}
    }

    /// <summary>
    /// Reads the cart totals and either lays out and shows the bottom bar or hides it. Layout runs
    /// over several frames: each yield lets widget sizes from the previous step settle before the
    /// next measurement uses them.
    /// </summary>
    IEnumerator DoRefreshBottomBar()
    {        
        int soft;
        int hard;
        List<string> vuTokens;
        _visualUpgradeCart.GetTotalPrice(out soft, out hard, out vuTokens);
        // A null token list counts as zero tokens. The token count is the number of entries, not
        // their sum.
        int numTokens = vuTokens == null ? 0 : vuTokens.Count;
        EB.Debug.Log("_visualUpgradeCart refresh bottom bar - sc:{0} hc:{1} tokens:{2}", soft, hard, numTokens);

        // Both directions are paused first, so a slide already running does not fight the one
        // started below.
        _bottomBarTransition.Out.Pause();
        _bottomBarTransition.In.Pause();
        
        if (soft > 0 || hard > 0 || numTokens > 0)
        {
            // Widgets stay static while the layout below changes, and the flag is cleared just
            // before the bar slides in.
            _bottomBarPanel.widgetsAreStatic = true;
            
            // The purchase button container is enabled only long enough to rebuild and update its
            // widgets, so its width is up to date for the calculation below.
            _purchaseButtonContainer.enabled = true;
            _purchaseButtonContainer.RebuildWidgetCache();
            _purchaseButtonContainer.ForceFullUpdate();
            _purchaseButtonContainer.enabled = false;
            
            yield return null;
            
            // Each currency's label and icon are shown only when its total is positive, and the
            // text is set only in that case.
            if (soft > 0)
            {
                _totalSoftCurrencyLabel.gameObject.SetActive(true);
                _softCurrencyIcon.gameObject.SetActive(true);
                _totalSoftCurrencyLabel.text = soft.ToString();                
            }
            else
            {
                _totalSoftCurrencyLabel.gameObject.SetActive(false);
                _softCurrencyIcon.gameObject.SetActive(false);
            }
            
            if (hard > 0)
            {
                _totalHardCurrencyLabel.gameObject.SetActive(true);
                _hardCurrencyIcon.gameObject.SetActive(true);
                _totalHardCurrencyLabel.text = hard.ToString();                
            }
            else
            {
                _hardCurrencyIcon.gameObject.SetActive(false);
                _totalHardCurrencyLabel.gameObject.SetActive(false);
            }

            if (numTokens > 0)
            {
                _totalVUTokensLabel.gameObject.SetActive(true);
                _totalVUTokensIcon.gameObject.SetActive(true);
                _totalVUTokensLabel.text = numTokens.ToString();                
            }
            else
            {
                _totalVUTokensLabel.gameObject.SetActive(false);
                _totalVUTokensIcon.gameObject.SetActive(false);
            }

            int baseStylePoints;
            int updatedStylePoints;
            _visualUpgradeCarHelper.GetStylePoints(out baseStylePoints, out updatedStylePoints);
            // Example: base 100 and updated 112 give delta 12, which "+#;-#" formats as "+12"; a
            // delta of -5 gives "-5". A delta of 0 takes the else branch.
            int delta = updatedStylePoints - baseStylePoints;
            if (delta != 0)
            {
                _totalStyleBonusLabel.text = EB.Localizer.Format("ID_UI_VISUAL_UPGRADE_STYLE_DELTA", delta.ToString("+#;-#"));
            }
            else
            {
                _totalStyleBonusLabel.text = "ID_UI_VISUAL_UPGRADE_STYLE_NO_DELTA";
            }

            // Repositioning, then waiting a frame, then forcing an update lets the cost container
            // report its new width before the background is resized and before that width is
            // subtracted.
            _costContainerAlign.Reposition();
            yield return null;
            _costWidgetContainer.ForceFullUpdate();
            yield return null;

            // update currency container dims to be as short as possible
            MatchWidgetSize _costContainerBackgroundSize = Util.FindComponentUnder<MatchWidgetSize>(_costContainer, "Background");
            _costContainerBackgroundSize.Resize();
            
            // update bottom widget dims to take up all available remainder space                        
            Vector2 uiDimensions  = UIResolutionManager.Instance.GetNGUISpaceDimensions();
            // Example: a 1334-wide space with a 300-wide purchase button and a 400-wide cost
            // container leaves 1334 - 300 - 400 - 46 = 588 for the style-bonus background.
            int screenWidth = Mathf.RoundToInt(uiDimensions.x);
            int availableWidth = screenWidth - _purchaseButtonContainer.width;
            availableWidth -= _costWidgetContainer.width;
            availableWidth -= 46; // account for padding
            _totalStyleBonusBackground.width = availableWidth;
            
            yield return null;            
            _bottomBarAlign.Reposition();
            
            // The label fills the background to the right of its own x offset, less 10. For
            // example, 588 - 40 - 10 = 538.
            _totalStyleBonusLabel.width = Mathf.RoundToInt(_totalStyleBonusBackground.width - _totalStyleBonusLabel.transform.localPosition.x - 10);            
            _bottomBarPanel.widgetsAreStatic = false;
            _bottomBarTransition.In.Play();
        }
        else
        {
            // With no cost in any currency the bar slides out, and the labels keep their previous
            // values.
            _bottomBarTransition.Out.Play();
        }
    }

    /// <summary>
    /// Builds one entry per child of the current node. Sale and new flags are worked out through
    /// the whole subtree. An entry is enabled only if the subtree has a visible item and, for
    /// dependent categories, the required category has a fitted part (active hash not -1).
    /// </summary>
    void SetupScrollViewForCategories()
    {
        ActiveCatScrollView.Reset();
        ActiveCatScrollView.MainPanel.singleFrameUpdate = true;
        
        foreach (VisualUpgradeDisplayCategory childCategory in _displayCategory.ChildCategories)
        {
            VisualUpgradeCategoryItem.ItemData itemData = new VisualUpgradeCategoryItem.ItemData();
            itemData.DisplayCategory = childCategory;
            // IsOnSale and IsNew are written onto the shared tree node itself, not onto a per-list
            // copy.
            itemData.DisplayCategory.IsOnSale = ContainsOnSaleItem(childCategory);
            itemData.DisplayCategory.IsNew = ContainsNewItem(childCategory);
            itemData.IsEnabled = ContainsNonHiddenItem(childCategory);

            if (childCategory.HasVUCategoryDependency())
            {
                ScreenVUCategory.SCREEN_CATEGORY requiredVUCategory = childCategory.GetRequiredVUCategory();
                // Uses &= so a child that already has no visible items stays disabled even when
                // its dependency is met.
                itemData.IsEnabled &= (_visualUpgradeCarHelper.GetActiveHash(ScreenVUCategory.ToCarDBCategory(requiredVUCategory)) != -1);
            }
          
            ActiveCatScrollView.ItemData.Add(itemData);
        }
    
        ActiveCatScrollView.DynamicScrollView.itemData = ActiveCatScrollView.ItemData;
        // The view is reset first, so this handler takes over any pooled objects previously wired
        // to the subcategory handler.
        ActiveCatScrollView.DynamicScrollView.assignItemData = SafeAction.Wrap<GameObjectItemPool.Item>(this, HandleCategoryDataAssignment);
        ActiveCatScrollView.RefreshScrollView();
    }

    /// <summary>
    /// Walks the subtree and returns on the first new item. CarDB nodes read CarDB's metadata list
    /// for their category directly. Custom nodes go through GetCategoryItems with an empty
    /// subcategory, and SubCategory nodes with their own name. Category nodes recurse into their
    /// children. An unknown type is logged and counts as false.
    /// </summary>
    bool ContainsNewItem(VisualUpgradeDisplayCategory category)
    {
        switch (category.CatType)
        {
            case VisualUpgradeDisplayCategory.CategoryType.CarDB:
                List<CarDB.VisualUpgradeMetaData> upgradeList = CarDB.GetVisualUpgradeMetaDataList(new CarDB.VISUAL_UPGRADE_CATEGORY[] { ScreenVUCategory.ToCarDBCategory(category.GetVUCategory()) });
                foreach (CarDB.VisualUpgradeMetaData visualUpgradeMetaData in upgradeList)
                {
                    if (visualUpgradeMetaData.visualUpgradeNew)
                        return true;
                }

                return false;

            case VisualUpgradeDisplayCategory.CategoryType.Custom:
            case VisualUpgradeDisplayCategory.CategoryType.SubCategory:
                string subCategory = category.CatType == VisualUpgradeDisplayCategory.CategoryType.SubCategory ? category.Name : string.Empty;
                List<VisualUpgradeItem.ItemData> categoryItems = GetCategoryItems(category.GetVUCategory(), subCategory);
                
                foreach (VisualUpgradeItem.ItemData itemData in categoryItems)
                {
                    if (itemData.MetaData != null && itemData.MetaData.visualUpgradeNew)
                        return true;
                }
                
                return false;

            case VisualUpgradeDisplayCategory.CategoryType.Category:
                foreach (VisualUpgradeDisplayCategory childCategory in category.ChildCategories)
                {
                    if (ContainsNewItem(childCategory))
                        return true;
                }

                return false;

            default:
                EB.Debug.LogError("Missing switch impl '{0}'", category.CatType);
                return false;
        }
    }

    /// <summary>
    /// Same walk as ContainsNewItem, but it looks for an item that has metadata and is not hidden.
    /// CarDB nodes use GetCategoryItems with a null subcategory, which the default branch reads as
    /// every subcategory.
    /// </summary>
    bool ContainsNonHiddenItem(VisualUpgradeDisplayCategory category)
    {
        switch (category.CatType)
        {
            case VisualUpgradeDisplayCategory.CategoryType.CarDB:
                List<VisualUpgradeItem.ItemData> upgradeList = GetCategoryItems(category.GetVUCategory(), null);
                foreach (VisualUpgradeItem.ItemData visualUpgradeItem in upgradeList)
                {
                    if (visualUpgradeItem.MetaData != null && visualUpgradeItem.MetaData.visualUpgradeHidden == false)
                        return true;
                }

                return false;

            case VisualUpgradeDisplayCategory.CategoryType.Custom:
            case VisualUpgradeDisplayCategory.CategoryType.SubCategory:
                string subCategory = category.CatType == VisualUpgradeDisplayCategory.CategoryType.SubCategory ? category.Name : string.Empty;
                List<VisualUpgradeItem.ItemData> categoryItems = GetCategoryItems(category.GetVUCategory(), subCategory);
                foreach (VisualUpgradeItem.ItemData itemData in categoryItems)
                {
                    if (itemData.MetaData != null && itemData.MetaData.visualUpgradeHidden == false)
                        return true;
                }

                return false;

            case VisualUpgradeDisplayCategory.CategoryType.Category:
                foreach (VisualUpgradeDisplayCategory childCategory in category.ChildCategories)
                {
                    if (ContainsNonHiddenItem(childCategory))
                        return true;
                }

                return false;

            default:
                EB.Debug.LogError("Missing switch impl '{0}'", category.CatType);
                return false;
        }
    }

    /// <summary>
    /// An item counts as on sale when any of its GameStore pricings has a non-empty Sale list. In
    /// the CarDB branch a part missing from the store logs a warning and is skipped. In the
    /// Custom/SubCategory branch it is skipped without a warning.
    /// </summary>
    bool ContainsOnSaleItem(VisualUpgradeDisplayCategory category)
    {
        switch (category.CatType)
        {
            case VisualUpgradeDisplayCategory.CategoryType.CarDB:
                List<CarDB.VisualUpgradeMetaData> upgradeList = CarDB.GetVisualUpgradeMetaDataList(new CarDB.VISUAL_UPGRADE_CATEGORY[] { ScreenVUCategory.ToCarDBCategory(category.GetVUCategory()) });
                foreach (CarDB.VisualUpgradeMetaData visualUpgradeMetaData in upgradeList)
                {
                    string vuItemName = visualUpgradeMetaData.visualUpgradeName;
                    GameStoreItem gameStoreItem = Hub.Instance.GameStoreManager.GetItem(vuItemName);
                    if (gameStoreItem == null)
                    {
                        EB.Debug.LogWarning(string.Format("VU '{0}' not in GameStore!", vuItemName));
                        continue;
                    }
                    
                    foreach (GameStorePricing pricing in gameStoreItem.Pricings)
                    {
                        if (pricing.Sale.Count > 0)
                        {
                            return true;
                        }
                    }
                }                    

                return false;

            case VisualUpgradeDisplayCategory.CategoryType.Custom:
            case VisualUpgradeDisplayCategory.CategoryType.SubCategory:
                string subCategory = category.CatType == VisualUpgradeDisplayCategory.CategoryType.SubCategory ? category.Name : string.Empty;
                List<VisualUpgradeItem.ItemData> categoryItems = GetCategoryItems(category.GetVUCategory(), subCategory);
                foreach (VisualUpgradeItem.ItemData itemData in categoryItems)
                {
                    // Entries without metadata, such as no-upgrade items, cannot be looked up in
                    // the store.
                    if (itemData.MetaData == null)
                        continue;

                    {
                        string vuItemName = itemData.MetaData.visualUpgradeName;
                        GameStoreItem gameStoreItem = Hub.Instance.GameStoreManager.GetItem(vuItemName);
                        if (gameStoreItem == null)
                            continue;

                        foreach (GameStorePricing pricing in gameStoreItem.Pricings)
                        {
                            if (pricing.Sale.Count > 0)
                            {
                                return true;
                            }
                        }
                    }                    
                }

                return false;

            case VisualUpgradeDisplayCategory.CategoryType.Category:
                foreach (VisualUpgradeDisplayCategory childCategory in category.ChildCategories)
                {
                    if (ContainsOnSaleItem(childCategory))
                        return true;
                }

                return false;

            default:
                EB.Debug.LogError("Missing switch impl '{0}'", category.CatType);
                return false;
        }
    }
    
    /// <summary>
    /// Called by the scroll view each time a pooled object is bound to a data entry. The click
    /// callback is set only the first time an object is seen. It reads the object's current
    /// itemData at click time, so a recycled object opens whatever it shows now.
    /// </summary>
    void HandleCategoryDataAssignment(GameObjectItemPool.Item item)
    {
        VisualUpgradeCategoryItem scrollItem;

        if (ActiveCatScrollView.ItemCache.ContainsKey(item.gameObject))
        {
            scrollItem = ActiveCatScrollView.ItemCache[item.gameObject];
        }
        else
        {
            scrollItem = Util.FindComponent<VisualUpgradeCategoryItem>(item.gameObject);
            scrollItem.onClickCallback = SafeAction.Wrap(this, ()=>
            {
                OnCategoryClick(scrollItem);
            });
            
            ActiveCatScrollView.ItemCache[item.gameObject] = scrollItem;
        }
        
        // Each binding pushes fresh data, whether or not the object was cached.
        VisualUpgradeCategoryItem.ItemData data = item.data as VisualUpgradeCategoryItem.ItemData;
        scrollItem.SetData(data);
    }

    /// <summary>
    /// Pushes the node for camera tracking, moves the camera, and flags a title push. Then it
    /// navigates, which fills the other category view or the items view.
    /// </summary>
    void OnCategoryClick(VisualUpgradeCategoryItem clickedItem)
    {
        var clickedCategory = clickedItem.itemData.DisplayCategory;
        _selectedCategories.Add(clickedCategory);
        SetCamera(clickedCategory);
        _expectingTitlePush = true;
        SetDisplayCategory(clickedCategory);
    }
    /// <summary>
    /// With reset set, the camera goes to the BODY_PAINT view. A node tied to a visual-upgrade
    /// category aims at that category. Other nodes are matched by name, and a name not listed
    /// leaves the camera where it is.
    /// </summary>
    void SetCamera(VisualUpgradeDisplayCategory clickedCat, bool reset = false)
    {
        if (reset)
        {
            GarageCamera.Instance.SetCameraPosition(GarageCamera.GARAGE_CAMERA_POSITION.VISUAL_UPGRADE, CarDB.VISUAL_UPGRADE_CATEGORY.BODY_PAINT);   
            return;
        }
        
        if (clickedCat.HasVUCategory())
        {
            GarageCamera.Instance.SetCameraPosition(GarageCamera.GARAGE_CAMERA_POSITION.VISUAL_UPGRADE, 
                                                    ScreenVUCategory.ToCarDBCategory(clickedCat.GetVUCategory()));
        }
        else
        {
            if (clickedCat.Name.Equals("root"))
            {
                GarageCamera.Instance.SetCameraPosition(GarageCamera.GARAGE_CAMERA_POSITION.VISUAL_UPGRADE, CarDB.VISUAL_UPGRADE_CATEGORY.BODY_PAINT);
            }
            else if (clickedCat.Name.Equals("RIMS")) // Rims category
            {
                GarageCamera.Instance.SetCameraPosition(GarageCamera.GARAGE_CAMERA_POSITION.VISUAL_UPGRADE, CarDB.VISUAL_UPGRADE_CATEGORY.TIRE_FRONT);
            }
            else if (clickedCat.Name.Equals("DECALS_VINYLS"))
            {
                GarageCamera.Instance.SetCameraPosition(GarageCamera.GARAGE_CAMERA_POSITION.VISUAL_UPGRADE, CarDB.VISUAL_UPGRADE_CATEGORY.BODY_PAINT);
            }
            else if (clickedCat.Name.Equals("FRONT")) // Tires and rims front sub category
            {
                GarageCamera.Instance.SetCameraPosition(GarageCamera.GARAGE_CAMERA_POSITION.VISUAL_UPGRADE, CarDB.VISUAL_UPGRADE_CATEGORY.TIRE_FRONT);
            }
            else if (clickedCat.Name.Equals("REAR")) // Tires and rims rear sub category
            {
                GarageCamera.Instance.SetCameraPosition(GarageCamera.GARAGE_CAMERA_POSITION.VISUAL_UPGRADE, CarDB.VISUAL_UPGRADE_CATEGORY.TIRE_REAR);
            }
            else if (clickedCat.Name.Equals("SPOILERS"))
            {
                GarageCamera.Instance.SetCameraPosition(GarageCamera.GARAGE_CAMERA_POSITION.VISUAL_UPGRADE, CarDB.VISUAL_UPGRADE_CATEGORY.SPOILER);
            }
    	}
	
	}
    /// <summary>
    /// Lists the current CarDB category's subcategories, except "DEFAULT". Each entry uses the
    /// matching child node by name. If there is none, a node is built from the subcategory's
    /// texture path with the current node as its parent, and a warning is logged. Sale and enabled
    /// flags come from the two-argument overloads; IsNew is not set here.
    /// </summary>
    void SetupScrollViewForSubCategories()
    {
        ActiveCatScrollView.Reset();
        
        Dictionary<string,CarDB.VisualUpgradeSubcategoryData> subCategoriesData = CarDB.GetVisualUpgradeSubCategories(ScreenVUCategory.ToCarDBCategory(_currentCategory));

        // The order of entries follows the enumeration order of the dictionary CarDB returns.
        foreach (CarDB.VisualUpgradeSubcategoryData subcategoryData in subCategoriesData.Values)
        {
            // Don't display subcategory named "DEFAULT"
            if (subcategoryData.SubCategoryName == "DEFAULT")
                continue;

            VisualUpgradeCategoryItem.ItemData itemData = new VisualUpgradeCategoryItem.ItemData();
            string subCatTexturePath = VisualUpgrades.Utils.GetSubCategoryTexturePath(_currentCategory, subcategoryData.SubCategoryName);

            VisualUpgradeDisplayCategory subCat = _displayCategory.ChildCategories.Find((item) =>
            {
                return (item.Name == subcategoryData.SubCategoryName);
            });

            if (subCat != null)
            {
                itemData.DisplayCategory = subCat;
            }
            else
            {
                EB.Debug.LogWarning ("Child display category '{0}' not found.", subcategoryData.SubCategoryName);
                itemData.DisplayCategory = new VisualUpgradeDisplayCategory(subcategoryData.SubCategoryName, subCatTexturePath, _displayCategory);
            }

            itemData.DisplayCategory.IsOnSale = ContainsOnSaleItem(_currentCategory, subcategoryData.SubCategoryName);
            itemData.IsEnabled = ContainsNonHiddenItem(_currentCategory, subcategoryData.SubCategoryName);

            ActiveCatScrollView.ItemData.Add(itemData);
        }
        
        ActiveCatScrollView.DynamicScrollView.itemData = ActiveCatScrollView.ItemData;
        // The view was reset above, so bound objects are rewired to call OnSubCategoryClick.
        ActiveCatScrollView.DynamicScrollView.assignItemData = SafeAction.Wrap<GameObjectItemPool.Item>(this, HandleSubCategoryDataAssignment);
        ActiveCatScrollView.RefreshScrollView();
    }
    
    /// <summary>
    /// True only for categories that map to CarDB and have a real subcategory. For example,
    /// {DEFAULT} gives false, {DEFAULT, X} gives true and {X} gives true. Null or empty data, and
    /// non-CarDB categories, give false.
    /// </summary>
    bool HasSubCategories(ScreenVUCategory.SCREEN_CATEGORY category)
    {        
        if (ScreenVUCategory.IsCarDBCategory(category))
        {
            CarDB.VISUAL_UPGRADE_CATEGORY carDBCategory = ScreenVUCategory.ToCarDBCategory(category);
            Dictionary<string, CarDB.VisualUpgradeSubcategoryData> subCategoriesData = CarDB.GetVisualUpgradeSubCategories(carDBCategory);

            if (subCategoriesData == null || subCategoriesData.Count < 1)
                return false;
        
            if (subCategoriesData.Count == 1 && subCategoriesData.ContainsKey("DEFAULT"))
                return false;
        
            return true;
        }
        else
        {
            return false;
        }
    }
    
    bool ContainsNewItem(ScreenVUCategory.SCREEN_CATEGORY category, string subCategory)
    {        
        if (ScreenVUCategory.IsCarDBCategory(category))
        {
            Dictionary<string, CarDB.VisualUpgradeSubcategoryData> subCategoriesData = CarDB.GetVisualUpgradeSubCategories(ScreenVUCategory.ToCarDBCategory(_currentCategory));
            // The dictionary is read for _currentCategory, not for the category argument, and then
            // searched for the subcategory key.
            if (subCategoriesData != null && subCategoriesData.ContainsKey(subCategory))
            {
                CarDB.VisualUpgradeSubcategoryData subcategoryData = subCategoriesData[subCategory];
                
                foreach (CarDB.VisualUpgradeMetaData item in subcategoryData.Items)
                {
                    if (item.visualUpgradeNew)
                        return true;
                }
            }
        }
        else
        {
            List<VisualUpgradeItem.ItemData> categoryItems = GetCategoryItems(category, subCategory);
            foreach (VisualUpgradeItem.ItemData itemData in categoryItems)
            {
                // In the non-CarDB branch, hidden items do not count as new.
                if (itemData.MetaData != null && itemData.MetaData.visualUpgradeHidden == false && itemData.MetaData.visualUpgradeNew)
                    return true;
            }
        }
        
        return false;
    }
    
    /// <summary>
    /// Same two-branch lookup as ContainsNewItem above. It returns true on the first item that is
    /// not hidden; a missing subcategory key gives false.
    /// </summary>
    bool ContainsNonHiddenItem(ScreenVUCategory.SCREEN_CATEGORY category, string subCategory)
    {        
        if (ScreenVUCategory.IsCarDBCategory(category))
        {
            Dictionary<string, CarDB.VisualUpgradeSubcategoryData> subCategoriesData = CarDB.GetVisualUpgradeSubCategories(ScreenVUCategory.ToCarDBCategory(_currentCategory));
            if (subCategoriesData != null && subCategoriesData.ContainsKey(subCategory))
            {
                CarDB.VisualUpgradeSubcategoryData subcategoryData = subCategoriesData[subCategory];
                
                foreach (CarDB.VisualUpgradeMetaData item in subcategoryData.Items)
                {
                    if (item.visualUpgradeHidden == false)
                        return true;
                }
            }
        }
        else
        {
            List<VisualUpgradeItem.ItemData> categoryItems = GetCategoryItems(category, subCategory);
            foreach (VisualUpgradeItem.ItemData itemData in categoryItems)
            {
                if (itemData.MetaData != null && itemData.MetaData.visualUpgradeHidden == false)
                    return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Same two-branch lookup, but hidden items are skipped before the store check. In the CarDB
    /// branch a missing store item is logged.
    /// </summary>
    bool ContainsOnSaleItem(ScreenVUCategory.SCREEN_CATEGORY category, string subCategory)
    {        
        if (ScreenVUCategory.IsCarDBCategory(category))
        {
            Dictionary<string, CarDB.VisualUpgradeSubcategoryData> subCategoriesData = CarDB.GetVisualUpgradeSubCategories(ScreenVUCategory.ToCarDBCategory(_currentCategory));
            if (subCategoriesData != null && subCategoriesData.ContainsKey(subCategory))
            {
                CarDB.VisualUpgradeSubcategoryData subcategoryData = subCategoriesData[subCategory];
                
                foreach (CarDB.VisualUpgradeMetaData item in subcategoryData.Items)
                {
                    if (item.visualUpgradeHidden)
                        continue;
                    
                    {
                        string vuItemName = item.visualUpgradeName;
                        GameStoreItem gameStoreItem = Hub.Instance.GameStoreManager.GetItem(vuItemName);
                        if (gameStoreItem == null)
                        {
                            EB.Debug.LogWarning(string.Format("VU '{0}' not in GameStore!", vuItemName));
                            continue;
                        }

                        foreach (GameStorePricing pricing in gameStoreItem.Pricings)
                        {
                            if (pricing.Sale.Count > 0)
                            {
                                return true;
                            }
                        }
                    }
                }
            }    
        }
        else
        {
            List<VisualUpgradeItem.ItemData> categoryItems = GetCategoryItems(category, subCategory);
            foreach (VisualUpgradeItem.ItemData itemData in categoryItems)
            {
                if (itemData.MetaData == null || itemData.MetaData.visualUpgradeHidden == true)
                    continue;
                
                {
                    string vuItemName = itemData.MetaData.visualUpgradeName;
                    GameStoreItem gameStoreItem = Hub.Instance.GameStoreManager.GetItem(vuItemName);
                    if (gameStoreItem == null)
                        continue;

                    foreach (GameStorePricing pricing in gameStoreItem.Pricings)
                    {
                        if (pricing.Sale.Count > 0)
                        {
                            return true;
                        }
                    }
                }
            }
        }

        return false;
    }    
    
    /// <summary>
    /// Works like HandleCategoryDataAssignment, but the click callback opens items through
    /// OnSubCategoryClick. Both handlers share the view's ItemCache, and the cache is cleared on
    /// every Reset.
    /// </summary>
    void HandleSubCategoryDataAssignment(GameObjectItemPool.Item item)
    {
        VisualUpgradeCategoryItem scrollItem;

        if (ActiveCatScrollView.ItemCache.ContainsKey(item.gameObject))
        {
            scrollItem = ActiveCatScrollView.ItemCache[item.gameObject];
        }
        else
        {
            scrollItem = Util.FindComponent<VisualUpgradeCategoryItem>(item.gameObject);
            scrollItem.onClickCallback = SafeAction.Wrap(this, ()=>
            {
                OnSubCategoryClick(scrollItem);
            });
            
            ActiveCatScrollView.ItemCache[item.gameObject] = scrollItem;
        }
        
        VisualUpgradeCategoryItem.ItemData data = item.data as VisualUpgradeCategoryItem.ItemData;
        scrollItem.SetData(data);
    }
    
    /// <summary>
    /// Unlike OnCategoryClick, this neither pushes onto _selectedCategories nor moves the camera.
    /// </summary>
    void OnSubCategoryClick(VisualUpgradeCategoryItem clickedItem)
    {
        _expectingTitlePush = true;
        SetDisplayCategory(clickedItem.itemData.DisplayCategory);
    }

    /// <summary>
    /// Rebuilds the item list for the current category and subcategory, binds it, and then
    /// refreshes the equipped and in-cart flags on all entries.
    /// </summary>
    void SetupScrollViewForItems()
    {
        _itemsScrollView.Reset();                       
        // A node without a subcategory passes "DEFAULT", which the default branch of
        // GetCategoryItems looks up as a key.
        _itemsScrollView.ItemData.AddRange(GetCategoryItems(_currentCategory, _currentSubCategory));       
        _itemsScrollView.DynamicScrollView.itemData = _itemsScrollView.ItemData;
        _itemsScrollView.DynamicScrollView.assignItemData = SafeAction.Wrap<GameObjectItemPool.Item>(this, HandleItemDataAssignment);
        _itemsScrollView.RefreshScrollView();  
        UpdateItemIcons();
    }
    
    CarDB.VisualUpgradeMetaData GetActiveVisualUpgradeMetaData(ScreenVUCategory.SCREEN_CATEGORY category)
    {
        // The active hash is the part currently previewed. The lookup may return null, which the
        // callers check.
        int activeVUMetaDataHash = _visualUpgradeCarHelper.GetActiveHash (ScreenVUCategory.ToCarDBCategory(category));
        CarDB.VisualUpgradeMetaData activeVUMetaData = CarDB.GetVisualUpgradeMetaData (activeVUMetaDataHash);
        return activeVUMetaData;
    }

    void GetRimSizeItems(ScreenVUCategory.SCREEN_CATEGORY category, ref List<VisualUpgradeItem.ItemData> items)
    {
        // Uses the category parameter to choose front or rear. With RIM_FRONT_SIZE, frontTire is
        // true and the front rim is read.
        bool frontTire = (category == ScreenVUCategory.SCREEN_CATEGORY.RIM_FRONT_SIZE);

        // The rim is read for the axle named by the category, while the tire is read for the
        // opposite axle.
        CarDB.VisualUpgradeMetaData activeRimVUMetaData = GetActiveVisualUpgradeMetaData (frontTire ? ScreenVUCategory.SCREEN_CATEGORY.RIM_FRONT : ScreenVUCategory.SCREEN_CATEGORY.RIM_REAR);
        ScreenVUCategory.SCREEN_CATEGORY otherTireCategory = frontTire ? ScreenVUCategory.SCREEN_CATEGORY.TIRE_REAR : ScreenVUCategory.SCREEN_CATEGORY.TIRE_FRONT;

        // With no active rim, no size entries are added here. GetCategoryItems can still add
        // default and OEM entries afterwards.
        if (activeRimVUMetaData == null)
            return;
		
		CarDB.VisualUpgradeMetaData otherTireMD = GetActiveVisualUpgradeMetaData(otherTireCategory);
		string rimPrefix = _visualUpgradeCarHelper.GetRimPrefixFromName(activeRimVUMetaData.visualUpgradeName);

		// Candidates are the rims sharing the active rim's prefix.
		List<CarDB.VisualUpgradeMetaData> allRimMetaDataThisType = CarDB.GetTireMetaDataListFromRimPrefix(rimPrefix);
		
        CarDB.TireMetaData otherTireMetaData = otherTireMD.TireData;
		// Both limits start at the opposite tire's rim diameter. GetMinMaxRimDiameters receives
		// them by reference and can change them.
		int otherTireMinAvailRimSize = (otherTireMetaData.rimDiameter);
		int otherTireMaxAvailRimSize = (otherTireMetaData.rimDiameter);
		
		_visualUpgradeCarHelper.GetMinMaxRimDiameters (ref otherTireMinAvailRimSize, ref otherTireMaxAvailRimSize, frontTire);

		Report(string.Format ("GetRimSizeItems - Tire '{0}' has size range {1}->{2}", rimPrefix, otherTireMinAvailRimSize, otherTireMaxAvailRimSize));

		int numItems = 0;
		foreach (CarDB.VisualUpgradeMetaData vuMD in allRimMetaDataThisType)
		{
			if (vuMD == null)
				continue;

            CarDB.RimMetaData rm = CarDB.GetRimMetaDataFromName(vuMD.visualUpgradeName);
            // A rim is listed only when its section width equals the opposite tire's and its
            // diameter lies inside the range. For example, with a range of 17 to 19, rims of 17,
            // 18 and 19 pass and a 20 is dropped.
            if (rm != null && otherTireMetaData.sectionWidth == rm.sectionWidth &&
                rm.diameter >= otherTireMinAvailRimSize && rm.diameter <= otherTireMaxAvailRimSize)            
			{
                VisualUpgradeItem.ItemData itemData = new VisualUpgradeItem.ItemData(_currentCategory, vuMD, _visualUpgradeCarHelper.GetCarMetaData());
				itemData.FallbackTexture = _fallbackTexture;				
				items.Add (itemData);
                ++numItems;
			}
		}

        Report(string.Format ("GetRimSizeItems - Matching metadata items: {0} of {1} tested.", numItems, allRimMetaDataThisType.Count));
    }
	
	/// <summary>
	/// Builds the rim pattern list in two passes over all aftermarket rims plus the OEM rim. The
	/// first pass adds every rim with exactly the selected rim's diameter and section width. The
	/// second pass adds, for each prefix not yet seen, rims that fit the reference tire's width and
	/// diameter range.
	/// </summary>
	void GetRimTypeItems(ScreenVUCategory.SCREEN_CATEGORY category, ref List<VisualUpgradeItem.ItemData> items)
	{
        // For every rim category, the reference tire is the active front tire.
        const ScreenVUCategory.SCREEN_CATEGORY tireType = ScreenVUCategory.SCREEN_CATEGORY.TIRE_FRONT;

		CarDB.VisualUpgradeMetaData selectedRim = _visualUpgradeCarHelper.GetCategoryMetaData(ScreenVUCategory.ToCarDBCategory(category), false);
		// The selected rim's size is the target for the first pass.
		CarDB.RimMetaData selectedRimMD = CarDB.GetRimMetaDataFromName(selectedRim.visualUpgradeName);
		string rimPrefix = _visualUpgradeCarHelper.GetRimPrefixFromName(selectedRim.visualUpgradeName);
		
		CarDB.VisualUpgradeMetaData otherTireMD = GetActiveVisualUpgradeMetaData(tireType);
		List<CarDB.VisualUpgradeMetaData> allRimMetaDataThisType = CarDB.GetTireMetaDataListFromRimPrefix (rimPrefix);
		
		CarDB.TireMetaData otherTireMetaData = otherTireMD.TireData;
		int otherTireMinAvailRimSize = (otherTireMetaData.rimDiameter);
		int otherTireMaxAvailRimSize = (otherTireMetaData.rimDiameter);
		_visualUpgradeCarHelper.GetMinMaxRimDiameters (ref otherTireMinAvailRimSize, ref otherTireMaxAvailRimSize, category == ScreenVUCategory.SCREEN_CATEGORY.RIM_FRONT);
        
        List<CarDB.VisualUpgradeMetaData> allItemVUMetaData = CarDB.GetAfterMarketVisualUpgradeMetaDataList(new CarDB.VISUAL_UPGRADE_CATEGORY[] { ScreenVUCategory.ToCarDBCategory(category) });
        // The OEM rim for this category is added, so it can pass either filter like any
        // aftermarket rim.
        allItemVUMetaData.Add(_visualUpgradeCarHelper.GetOemMetaData(ScreenVUCategory.ToCarDBCategory(category)));
        Dictionary<string, int> addedTypes = new Dictionary<string, int>();

        // Treat all the rims of the same type as the currently selected pattern as a special group and always show 
        // all of their variants (even if the variants aren't within the input tire's size constraints)
        foreach (CarDB.VisualUpgradeMetaData vuMD in allItemVUMetaData)
        {
            CarDB.RimMetaData rm = CarDB.GetRimMetaDataFromName(vuMD.visualUpgradeName);
            if (rm != null &&
                rm.diameter == selectedRimMD.diameter &&
                rm.sectionWidth == selectedRimMD.sectionWidth)
            {
                VisualUpgradeItem.ItemData itemData = new VisualUpgradeItem.ItemData(category, vuMD, _visualUpgradeCarHelper.GetCarMetaData());
                itemData.FallbackTexture = _fallbackTexture;
                items.Add (itemData);
                string itemTypePrefix = _visualUpgradeCarHelper.GetRimPrefixFromName(vuMD.visualUpgradeName);
                // Recording the prefix here makes the second pass skip every variant of patterns
                // that already have an exact-size match.
                addedTypes[itemTypePrefix] = rm.diameter;
            }
        }
        
        foreach (CarDB.VisualUpgradeMetaData vuMD in allItemVUMetaData)
        {
            string itemTypePrefix = _visualUpgradeCarHelper.GetRimPrefixFromName(vuMD.visualUpgradeName);
            // Example: pattern P has 17, 18 and 19 variants and the selected rim is 18 with the
            // same width. The first pass adds P's 18, so P is skipped here. Pattern Q, with no 18,
            // gets its first variant that fits the range.
            if (addedTypes.ContainsKey(itemTypePrefix))
                continue;
            
            CarDB.RimMetaData rm = CarDB.GetRimMetaDataFromName(vuMD.visualUpgradeName);                        

            if (rm != null && otherTireMetaData.sectionWidth == rm.sectionWidth && 
                rm.diameter >= otherTireMinAvailRimSize && rm.diameter <= otherTireMaxAvailRimSize)
            {           
                VisualUpgradeItem.ItemData itemData = new VisualUpgradeItem.ItemData(category, vuMD, _visualUpgradeCarHelper.GetCarMetaData());
                itemData.FallbackTexture = _fallbackTexture;
                items.Add (itemData);
                // Recording the prefix after the first match keeps later variants of the same
                // pattern out of the list.
                addedTypes[itemTypePrefix] = rm.diameter;
            }
        }
	}

    /// <summary>
    /// Material entries always come from the active front rim's material list, whichever of the
    /// three material categories is asked for, and they keep that list's order.
    /// </summary>
    void GetRimMaterialItems(ScreenVUCategory.SCREEN_CATEGORY category, ref List<VisualUpgradeItem.ItemData> items)
    {
        CarDB.VISUAL_UPGRADE_CATEGORY rimCarDBCategory = CarDB.VISUAL_UPGRADE_CATEGORY.RIM_FRONT;

        CarDB.VisualUpgradeMetaData currentRimMetaData = _visualUpgradeCarHelper.GetCategoryMetaData(rimCarDBCategory, false);        
        List<int> rimMaterials = currentRimMetaData.visualUpgradeMaterialHashList;
        
        foreach (var matHash in rimMaterials)
        {
            CarDB.VisualUpgradeMetaData metaData = CarDB.GetVisualUpgradeMetaData(matHash);
            VisualUpgradeItem.ItemData itemData = new VisualUpgradeItem.ItemData(category, metaData, _visualUpgradeCarHelper.GetCarMetaData());
            itemData.FallbackTexture = _fallbackTexture;
            items.Add (itemData);
        }
    }

    /// <summary>
    /// Lists the aftermarket spoilers for the active car's body type. Without car metadata the list
    /// stays empty.
    /// </summary>
    void GetSpoilerItems(ref List<VisualUpgradeItem.ItemData> items)
    {
        CarDB.CarMetaData currentCarMetaData = Profile.Instance.GetActiveCarMetadata();

        if (currentCarMetaData == null)
            return;
 
        CarDB.CAR_BODY_TYPE selectedCarBodyType = currentCarMetaData.CarBodyType;

        List<CarDB.VisualUpgradeMetaData> spoilerList = CarDB.GetAfterMarketSpoilerVisualUpgradeMetaDataList(selectedCarBodyType);

        foreach (CarDB.VisualUpgradeMetaData metaData in spoilerList)
        {
            VisualUpgradeItem.ItemData itemData = new VisualUpgradeItem.ItemData(ScreenVUCategory.SCREEN_CATEGORY.SPOILER, metaData, _visualUpgradeCarHelper.GetCarMetaData());
            itemData.FallbackTexture = _fallbackTexture;
            items.Add (itemData);
        }
    }

    /// <summary>
    /// Lists the materials of the currently selected spoiler. Without a spoiler nothing is added,
    /// and a null material list is logged.
    /// </summary>
    void GetSpoilerMaterialItems (ref List<VisualUpgradeItem.ItemData> items)
    {
        CarDB.VISUAL_UPGRADE_CATEGORY carDBCategory = CarDB.VISUAL_UPGRADE_CATEGORY.SPOILER_MATERIAL;
        ScreenVUCategory.SCREEN_CATEGORY category = ScreenVUCategory.ToScreenCategory (carDBCategory);

        CarDB.VisualUpgradeMetaData currentSpoiler = _visualUpgradeCarHelper.GetCategoryMetaData(CarDB.VISUAL_UPGRADE_CATEGORY.SPOILER, false);
        if (currentSpoiler == null)
            return;                
        List<int> spoilerMaterials = currentSpoiler.visualUpgradeMaterialHashList;
        
        if (spoilerMaterials == null)
        {
            EB.Debug.LogError ("VisualUpgradeMaterialHashList for spoiler '{0}' was null.", currentSpoiler.visualUpgradeName);
            return;
        }

        foreach (var matHash in spoilerMaterials)
        {
            CarDB.VisualUpgradeMetaData metaData = CarDB.GetVisualUpgradeMetaData(matHash);
            // The default spoiler material is shown with the active body paint
            if(CarDB.IsDefaultVUSpoilerMaterial(metaData.Hash))
            {
                int paintHash = _visualUpgradeCarHelper.GetActiveHash (CarDB.VISUAL_UPGRADE_CATEGORY.BODY_PAINT);
                CarDB.VisualUpgradeMetaData paintMetaData = CarDB.GetVisualUpgradeMetaData(paintHash);
                
                VisualUpgradeItem.ItemData itemData = new VisualUpgradeItem.ItemData(category, metaData, _visualUpgradeCarHelper.GetCarMetaData());
                itemData.FallbackTexture = _fallbackTexture;
                // The default material entry carries the body-paint metadata as its substitute, so
                // it can be shown with the car's current paint.
                itemData.SubstituteMetaData = paintMetaData;
                items.Add (itemData);
            }
            else
            {
                VisualUpgradeItem.ItemData itemData = new VisualUpgradeItem.ItemData(category, metaData, _visualUpgradeCarHelper.GetCarMetaData());
                itemData.FallbackTexture = _fallbackTexture;
                items.Add (itemData);
            }
        }
    }

    /// <summary>
    /// Lists the tires matching the active tire's section width, total diameter and rim diameter.
    /// If the active tire has no tire data, nothing is added.
    /// </summary>
    void GetTireTypeItems(ScreenVUCategory.SCREEN_CATEGORY category, ref List<VisualUpgradeItem.ItemData> items)
    {
        CarDB.VisualUpgradeMetaData activeTireVUMetaData = GetActiveVisualUpgradeMetaData (category);
		CarDB.TireMetaData tireMetaData = activeTireVUMetaData.TireData;
        
		if (tireMetaData != null)
		{
			List<CarDB.VisualUpgradeMetaData> compatibleTireVUMetaData = CarDB.GetTireVisualUpgradeMetaDataList (tireMetaData.sectionWidth, tireMetaData.totalDiameter, tireMetaData.rimDiameter, false);
			
            foreach (CarDB.VisualUpgradeMetaData vuMetaData in compatibleTireVUMetaData)
			{
				// Entries are tagged with _currentCategory rather than the category argument.
				VisualUpgradeItem.ItemData itemData = new VisualUpgradeItem.ItemData(_currentCategory, vuMetaData, _visualUpgradeCarHelper.GetCarMetaData());
                itemData.FallbackTexture = _fallbackTexture;
                items.Add (itemData);
			}
		}
    }
    
    /// <summary>
    /// Combines the car-specific body kits with the aftermarket ones. A kit with no subcategory
    /// name is treated as "DEFAULT". A kit is listed when its subcategory equals the requested one,
    /// or when the request is null or empty, which lists every kit.
    /// </summary>
    void GetBodyKitItems(ScreenVUCategory.SCREEN_CATEGORY category, string subCategory, ref List<VisualUpgradeItem.ItemData> items)
    {
        List<CarDB.VisualUpgradeMetaData> bodyKits = CarDB.GetBodykitsForCar (Profile.Instance.GetActiveRecipe().hash);
        List<CarDB.VisualUpgradeMetaData> afterMarketBodyKits = CarDB.GetAfterMarketVisualUpgradeMetaDataList(new CarDB.VISUAL_UPGRADE_CATEGORY[] {CarDB.VISUAL_UPGRADE_CATEGORY.BODYKIT});
        List<CarDB.VisualUpgradeMetaData> allBodyKits = new List<CarDB.VisualUpgradeMetaData>();
        
        if (bodyKits != null)
            allBodyKits.AddRange(bodyKits);

        if (afterMarketBodyKits != null)
            allBodyKits.AddRange(afterMarketBodyKits);
    
        foreach (CarDB.VisualUpgradeMetaData vuMD in allBodyKits)
        {
			string vuSubCat = vuMD.visualUpgradeSubCategoryName;
            
            if(string.IsNullOrEmpty(vuSubCat))
                vuSubCat = "DEFAULT";
            if (vuSubCat.Equals(subCategory) || string.IsNullOrEmpty(subCategory))
			{
				VisualUpgradeItem.ItemData itemData = new VisualUpgradeItem.ItemData(category, vuMD, _visualUpgradeCarHelper.GetCarMetaData());
                itemData.IsEquipped = IsEquipped(ScreenVUCategory.ToCarDBCategory(category), itemData.MetaData.Hash);
                itemData.IsInCart = _visualUpgradeCart.Contains (ScreenVUCategory.ToCarDBCategory(category), itemData.MetaData);
                itemData.FallbackTexture = _fallbackTexture;
                items.Add (itemData);
			}
        }
    }
    
    /// <summary>
    /// Builds the items <c>data</c> based on the current category and sub-category.
    /// </summary>
    /// <param name="category"> Category.</param>
    /// <param name="subCategory"> OEM / OEMALT / Club / Aftermarket.</param>
    List<VisualUpgradeItem.ItemData> GetCategoryItems(ScreenVUCategory.SCREEN_CATEGORY category, string subCategory)
    {
        // Builds the list in four steps: a category-specific builder, adding the default and OEM
        // entries, setting ownership and filtering, and sorting. The two material categories skip
        // the default/OEM step because their entries come only from the rim or spoiler material
        // lists.
        List<VisualUpgradeItem.ItemData> items = new List<VisualUpgradeItem.ItemData>();
        
		switch(category)
		{
        case ScreenVUCategory.SCREEN_CATEGORY.RIM_FRONT_SIZE:
        case ScreenVUCategory.SCREEN_CATEGORY.RIM_REAR_SIZE:
			GetRimSizeItems(category, ref items);
			break;
		case ScreenVUCategory.SCREEN_CATEGORY.RIM_FRONT:
		case ScreenVUCategory.SCREEN_CATEGORY.RIM_REAR:
        case ScreenVUCategory.SCREEN_CATEGORY.RIM_COMBINED:
            GetRimTypeItems(category, ref items);
			break;
        case ScreenVUCategory.SCREEN_CATEGORY.RIM_MATERIAL_FRONT:
        case ScreenVUCategory.SCREEN_CATEGORY.RIM_MATERIAL_REAR:
        case ScreenVUCategory.SCREEN_CATEGORY.RIM_MATERIAL_COMBINED:
            GetRimMaterialItems(category, ref items);
            break;
		case ScreenVUCategory.SCREEN_CATEGORY.TIRE_FRONT:
        case ScreenVUCategory.SCREEN_CATEGORY.TIRE_REAR:
        case ScreenVUCategory.SCREEN_CATEGORY.TIRE_COMBINED:
			GetTireTypeItems(category, ref items);
			break;
        case ScreenVUCategory.SCREEN_CATEGORY.BODYKIT:
            GetBodyKitItems(category, subCategory, ref items);
            break;
        case ScreenVUCategory.SCREEN_CATEGORY.SPOILER:
            GetSpoilerItems(ref items);
            break;
        case ScreenVUCategory.SCREEN_CATEGORY.SPOILER_MATERIAL:
            GetSpoilerMaterialItems(ref items);
            break;
		default:
			Dictionary<string,CarDB.VisualUpgradeSubcategoryData> subCategoriesData = CarDB.GetVisualUpgradeSubCategories(ScreenVUCategory.ToCarDBCategory(category));
            // A null subcategory asks for every subcategory. A named one must exist as a key, or
            // the error below is logged and no entries are added here.
            if (subCategory == null ||                                          // Get all sub cat materials.
                (subCategoriesData != null && subCategoriesData.ContainsKey(subCategory)))     // if it contains the target subCat
			{
				List<CarDB.VisualUpgradeSubcategoryData> subCategoryList = new List<CarDB.VisualUpgradeSubcategoryData>();
                
                if (string.IsNullOrEmpty(subCategory))
                {
                    foreach (KeyValuePair<string,CarDB.VisualUpgradeSubcategoryData> kvp in subCategoriesData)
					    subCategoryList.Add (kvp.Value);
                }
                else
                {
                    subCategoryList.Add(subCategoriesData[subCategory]);
                }

                foreach (CarDB.VisualUpgradeSubcategoryData subcategoryData in subCategoryList)
				{
					foreach (CarDB.VisualUpgradeMetaData vuMetaData in subcategoryData.Items)
					{
                        // OEM items are left out here. The OEM entry is added once, through
                        // GetDefaultItem or GetOemItem below.
                        if (!vuMetaData.visualUpgradeOEM)
                        {
                            VisualUpgradeItem.ItemData itemData = new VisualUpgradeItem.ItemData(category, vuMetaData, _visualUpgradeCarHelper.GetCarMetaData());
                            itemData.IsEquipped = IsEquipped(ScreenVUCategory.ToCarDBCategory(category), itemData.MetaData.Hash);
                            itemData.IsInCart = _visualUpgradeCart.Contains(ScreenVUCategory.ToCarDBCategory(category), itemData.MetaData);
                            itemData.FallbackTexture = _fallbackTexture;
						    items.Add(itemData);
                        }
					}
				}
			}
			else
			{
				UnityEngine.Debug.LogError ("Visual Upgrades Screen > GetCategoryItems > sub category null!");
			}
			break;
		}
		
        VisualUpgradeItem.ItemData oemItemData = null;
        
		switch(category)
		{
            case ScreenVUCategory.SCREEN_CATEGORY.SPOILER_MATERIAL:
            case ScreenVUCategory.SCREEN_CATEGORY.RIM_MATERIAL_FRONT:
            case ScreenVUCategory.SCREEN_CATEGORY.RIM_MATERIAL_REAR:
            case ScreenVUCategory.SCREEN_CATEGORY.RIM_MATERIAL_COMBINED:
                break; // material is set manually for these vu items

            default:
            {
                // check if default item for this category is available
                VisualUpgradeItem.ItemData defaultItem = GetDefaultItem(category);
                // An entry whose hash is already in the list is not added again.
                if (defaultItem != null && items.Find(item => item.MetaData.Hash == defaultItem.MetaData.Hash) == null)
                {
                    items.Add (defaultItem);
                    
                    // oemItemData is set only when the default item is OEM and was newly added. It
                    // then stops the separate OEM lookup and the no-upgrade entries.
                    if (defaultItem.MetaData.visualUpgradeOEM)
                        oemItemData = defaultItem;
                }
                
                // try getting the OEM item if default item isn't it
                if (oemItemData == null)
                {
                    // If the OEM item is already in the list, it is not added again.
                    VisualUpgradeItem.ItemData oemItem = GetOemItem(category);
                    if (oemItem != null && items.Find(item => item.MetaData.Hash == oemItem.MetaData.Hash) == null)
                    {
                        items.Add(oemItem);
                    }
                    
                    defaultItem = oemItem;
                }
                
                // if no oem item, add the no value item
                if (oemItemData == null && category == ScreenVUCategory.SCREEN_CATEGORY.BODYKIT)
                {
                    VisualUpgradeItem.ItemData noVUItemData = AddNoVisualUpgradeItem(category, ref items);
                    noVUItemData.FallbackTexture = _fallbackTexture;
                }
            }
            break;
		}

        // Example: with [a, b, c] and b not shown, i is 1 when b is removed, drops back to 0, and
        // the loop's ++i moves to c at index 1, so no entry is skipped.
        for (int i = 0; i < items.Count; ++i)
        {
            VisualUpgradeItem.ItemData vuItemData = items[i];
        
            // No-upgrade entries have no metadata and keep their default IsOwned.
            if (vuItemData.MetaData != null)
                vuItemData.IsOwned = IsOwned(vuItemData.MetaData.Hash);

            if (!vuItemData.ShouldShowInVUList)
            {
                items.RemoveAt (i);
                --i;
            }
        }
        
        OwnedCarsManager.CarRecord currentCarRecord = Profile.Instance.ActiveCarRecord;

        // These no-upgrade entries are added after filtering, so ShouldShowInVUList never removes
        // them.
        switch (category)
        {
            case ScreenVUCategory.SCREEN_CATEGORY.DECAL_BODY:
            case ScreenVUCategory.SCREEN_CATEGORY.DECAL_HOOD:
            case ScreenVUCategory.SCREEN_CATEGORY.VINYL:            
            case ScreenVUCategory.SCREEN_CATEGORY.SPOILER:                
                if (oemItemData == null)
                {
                    AddNoVisualUpgradeItem(category, ref items);
                }                
            break;                                                    
        }
        
        // Order: entries without metadata first, then OEM parts, then new parts, then ascending
        // ScreenOrder. For example, a no-upgrade entry against an OEM one returns -1 and goes
        // first; two OEM parts tie and fall through to the next rule. List.Sort does not keep the
        // order of equal entries.
        items.Sort((x, y) => 
        {
            int orderResult = 0;

            if (x.MetaData == null)
                --orderResult;

            if (y.MetaData == null)
                ++orderResult;

            if (orderResult != 0)
                return orderResult;

            if (x.MetaData != null && x.MetaData.visualUpgradeOEM)
                --orderResult;

            if (y.MetaData != null && y.MetaData.visualUpgradeOEM)
                ++orderResult;

            if (orderResult != 0)
                return orderResult;
            
            if (x.MetaData != null && x.MetaData.visualUpgradeNew)
                --orderResult;

            if (y.MetaData != null && y.MetaData.visualUpgradeNew)
                ++orderResult;                

            if (orderResult != 0)
                return orderResult;

            return (x.ScreenOrder - y.ScreenOrder);
        });

        return items;
    }
    
    /// <summary>
    /// Builds an entry with no metadata. OnItemClick treats such an entry as a request to go back
    /// to the category's default part.
    /// </summary>
    VisualUpgradeItem.ItemData AddNoVisualUpgradeItem(ScreenVUCategory.SCREEN_CATEGORY category, ref List<VisualUpgradeItem.ItemData> items)
    {
        VisualUpgradeItem.ItemData noVUItemData = new VisualUpgradeItem.ItemData(category, _visualUpgradeCarHelper.GetCarMetaData());
        items.Add(noVUItemData);
        
        return noVUItemData;
    }
    
    /// <summary>
    /// Only categories that map to CarDB get a default entry. Others, and categories without
    /// default metadata, return null.
    /// </summary>
    VisualUpgradeItem.ItemData GetDefaultItem(ScreenVUCategory.SCREEN_CATEGORY screenCategory)
    {
        CarDB.VisualUpgradeMetaData defaultMetaData = null;
        
        if (ScreenVUCategory.IsCarDBCategory(screenCategory))
        {
            defaultMetaData = _visualUpgradeCarHelper.GetDefaultMetaData(ScreenVUCategory.ToCarDBCategory(screenCategory));
        }

        VisualUpgradeItem.ItemData defaultItemData = null;
        
        if (defaultMetaData != null)
        {        
            defaultItemData = new VisualUpgradeItem.ItemData(screenCategory, defaultMetaData, _visualUpgradeCarHelper.GetCarMetaData());
            defaultItemData.FallbackTexture = _fallbackTexture;
        }
        
        return defaultItemData;
    }
    
    /// <summary>
    /// Same as GetDefaultItem but uses the OEM part. It returns null for categories that do not map
    /// to CarDB or have no OEM metadata.
    /// </summary>
    VisualUpgradeItem.ItemData GetOemItem(ScreenVUCategory.SCREEN_CATEGORY screenCategory)
    {
        CarDB.VisualUpgradeMetaData oemMetaData = null;
                
        if (ScreenVUCategory.IsCarDBCategory(screenCategory))
        {            
            oemMetaData = _visualUpgradeCarHelper.GetOemMetaData(ScreenVUCategory.ToCarDBCategory(screenCategory));
        }
        
        VisualUpgradeItem.ItemData oemItemData = null;

        if (oemMetaData != null)
        {
            oemItemData = new VisualUpgradeItem.ItemData(screenCategory, oemMetaData, _visualUpgradeCarHelper.GetCarMetaData());
            oemItemData.FallbackTexture = _fallbackTexture;
        }

        return oemItemData;
    }
    
    /// <summary>
    /// Same caching pattern as the category handlers, but for the items view. The click callback
    /// calls OnItemClick with the object's current data.
    /// </summary>
    void HandleItemDataAssignment(GameObjectItemPool.Item item)
    {
        VisualUpgradeItem scrollItem;

        if (_itemsScrollView.ItemCache.ContainsKey(item.gameObject))
        {
            scrollItem = _itemsScrollView.ItemCache[item.gameObject];
        }
        else
        {
            scrollItem = Util.FindComponent<VisualUpgradeItem>(item.gameObject);
            scrollItem.onClickCallback = SafeAction.Wrap(this, ()=> 
            {
                OnItemClick(scrollItem);
            });
            
            _itemsScrollView.ItemCache[item.gameObject] = scrollItem;
        }
        
        VisualUpgradeItem.ItemData data = item.data as VisualUpgradeItem.ItemData;
        scrollItem.SetData(data);
    }

    /// <summary>
    /// Acts only when the category has been emptied (active hash -1). Every dependant category
    /// found in the tree is then emptied on the car and removed from the cart. This matches the
    /// check in SetupScrollViewForCategories that disables dependants whose required part is
    /// missing.
    /// </summary>
    void ClearDependentCategories(CarDB.VISUAL_UPGRADE_CATEGORY visualUpgradeCategory)
    {
        int activeHash = _visualUpgradeCarHelper.GetActiveHash (visualUpgradeCategory);

        if (activeHash == -1)
        {
            VisualUpgradeDisplayCategory actualCategory = VisualUpgradeDisplayCategory.Find(_rootVisualUpgradeDisplayCategory, ScreenVUCategory.ToScreenCategory(visualUpgradeCategory));
            
            if (actualCategory != null && actualCategory.Dependants != null)
            {
                foreach (var dependantCat in actualCategory.Dependants)
                {
                    ScreenVUCategory.SCREEN_CATEGORY  vuCategory = dependantCat.GetVUCategory();
                    CarDB.VISUAL_UPGRADE_CATEGORY vuCarDBCat = ScreenVUCategory.ToCarDBCategory(vuCategory);
                    _visualUpgradeCarHelper.ChangeVisualUpgrade(vuCarDBCat, -1);
                    _visualUpgradeCart.Remove(vuCarDBCat);
                }
            }
        } 
    }

    /// <summary>
    /// Reverts one category and keeps the cart in step, then reverts the linked front or rear
    /// category as well. A rim-size revert either removes the reverted item from the cart or adds
    /// the rim that is now active, depending on whether the rim still differs from the original.
    /// Other categories are reverted, their unowned cart entry is removed, and their dependants are
    /// cleared.
    /// </summary>
    void RemoveVisualUpgrade (CarDB.VisualUpgradeMetaData removeMetaData, ScreenVUCategory.SCREEN_CATEGORY category)
    {
        switch (category)
        {
            case ScreenVUCategory.SCREEN_CATEGORY.RIM_FRONT_SIZE:
                _visualUpgradeCarHelper.RevertRimSize (CarDB.VISUAL_UPGRADE_CATEGORY.RIM_FRONT);

                // If the rim front no longer differs from the original, then try to remove it from the cart (if it actually exists)
                if (_visualUpgradeCarHelper.HasVisualUpgradeChanged (CarDB.VISUAL_UPGRADE_CATEGORY.RIM_FRONT) == false)
                {
                    if (removeMetaData != null && !IsOwned (removeMetaData.Hash))
                        _visualUpgradeCart.Remove(ScreenVUCategory.ToCarDBCategory(category), removeMetaData);
                }
                else
                {
                    int activeUpgradeHash = _visualUpgradeCarHelper.GetActiveHash (CarDB.VISUAL_UPGRADE_CATEGORY.RIM_FRONT);

                    if (removeMetaData != null && !IsOwned (activeUpgradeHash))
                        _visualUpgradeCart.Add (CarDB.GetVisualUpgradeMetaData (activeUpgradeHash));
                }
                break;
                
            case ScreenVUCategory.SCREEN_CATEGORY.RIM_REAR_SIZE:
                _visualUpgradeCarHelper.RevertRimSize (CarDB.VISUAL_UPGRADE_CATEGORY.RIM_REAR);

                if (_visualUpgradeCarHelper.HasVisualUpgradeChanged (CarDB.VISUAL_UPGRADE_CATEGORY.RIM_REAR) == false)
                {
                    if (removeMetaData != null && !IsOwned (removeMetaData.Hash))
                        _visualUpgradeCart.Remove(ScreenVUCategory.ToCarDBCategory(category), removeMetaData);
                }
                else
                {
                    int activeUpgradeHash = _visualUpgradeCarHelper.GetActiveHash (CarDB.VISUAL_UPGRADE_CATEGORY.RIM_REAR);
                    
                    if (!IsOwned (activeUpgradeHash))
                        _visualUpgradeCart.Add (CarDB.GetVisualUpgradeMetaData (activeUpgradeHash));
                }
                break;
                
        default:
            _visualUpgradeCarHelper.RevertVisualUpgrade(ScreenVUCategory.ToCarDBCategory(category), null);

                // Owned parts have no cart entry, so only unowned ones are removed.
                if (removeMetaData != null && !IsOwned (removeMetaData.Hash))
                    _visualUpgradeCart.Remove (ScreenVUCategory.ToCarDBCategory(category));
            
            ClearDependentCategories(ScreenVUCategory.ToCarDBCategory(category));
            break;
        }
        
        bool isRecursive = false;
        
        // this recursive function could certainly use some clean-up:
        Action<ScreenVUCategory.SCREEN_CATEGORY> removeLinkedVUCategory = (cat) => 
        {
            var vuCarDBCat = ScreenVUCategory.ToCarDBCategory(cat);
            // The partner is reverted only if it differs from its original. That is also what
            // stops the recursion.
            var otherPairActiveRecord = _visualUpgradeCarHelper.HasVisualUpgradeChanged(vuCarDBCat);
            if (otherPairActiveRecord)
            {
                var otherPairMetaData = _visualUpgradeCarHelper.GetCategoryMetaData(vuCarDBCat, false);
                RemoveVisualUpgrade(otherPairMetaData, cat);
                isRecursive = true;
            }
        };
        
        // Example: removing TIRE_FRONT reverts the front, sees that the rear has changed, and
        // calls this method for TIRE_REAR. That inner call finds the front unchanged, so it does
        // not recurse, and it runs CheckMaterialsValid. The outer call skips the check because
        // isRecursive is true.
        switch (category)
        {
        case ScreenVUCategory.SCREEN_CATEGORY.TIRE_FRONT:
            removeLinkedVUCategory(ScreenVUCategory.SCREEN_CATEGORY.TIRE_REAR);
            break;            
        case ScreenVUCategory.SCREEN_CATEGORY.TIRE_REAR: 
            removeLinkedVUCategory(ScreenVUCategory.SCREEN_CATEGORY.TIRE_FRONT);
            break;            
        case ScreenVUCategory.SCREEN_CATEGORY.RIM_FRONT:
            removeLinkedVUCategory(ScreenVUCategory.SCREEN_CATEGORY.RIM_REAR);
            break;            
        case ScreenVUCategory.SCREEN_CATEGORY.RIM_REAR: 
            removeLinkedVUCategory(ScreenVUCategory.SCREEN_CATEGORY.RIM_FRONT);
            break;            
        case ScreenVUCategory.SCREEN_CATEGORY.RIM_MATERIAL_FRONT:
            removeLinkedVUCategory(ScreenVUCategory.SCREEN_CATEGORY.RIM_MATERIAL_REAR);
            break;
        case ScreenVUCategory.SCREEN_CATEGORY.RIM_MATERIAL_REAR:
            removeLinkedVUCategory(ScreenVUCategory.SCREEN_CATEGORY.RIM_MATERIAL_FRONT);
            break;            
        }

        if (!isRecursive)
        {
            CheckMaterialsValid();    
        }
    }

    /// <summary>
    /// A null part is ignored. Otherwise each axle gets its own matching tire through SwitchTire.
    /// </summary>
    void HandleCombinedTireClick(CarDB.VisualUpgradeMetaData newTireVisualUpgradeMD)
    {
        if (newTireVisualUpgradeMD == null)
            return;

        SwitchTire(CarDB.VISUAL_UPGRADE_CATEGORY.TIRE_FRONT, newTireVisualUpgradeMD);
        SwitchTire(CarDB.VISUAL_UPGRADE_CATEGORY.TIRE_REAR, newTireVisualUpgradeMD);
    }

    /// <summary>
    /// Keeps the axle's current tire dimensions but takes the tire type of the clicked part, then
    /// looks up a tire with that combination. If the axle has no current tire, nothing happens; if
    /// no match is found, an error is logged.
    /// </summary>
    void SwitchTire(CarDB.VISUAL_UPGRADE_CATEGORY tireVUCategory, CarDB.VisualUpgradeMetaData clickedTireVisualUpgradeMD)
    {
        CarDB.VisualUpgradeMetaData currentTireVisualUpgradeMetaData = _visualUpgradeCarHelper.GetCategoryMetaData(tireVUCategory, false);
        
        if (currentTireVisualUpgradeMetaData != null)
        {
            CarDB.TireMetaData currentTireMetadata = new CarDB.TireMetaData(currentTireVisualUpgradeMetaData.TireData);

            // In order to keep the front and rear tire width–inch ratings identical (but appropriate the aspect, heigh and mm width),
            // we'll try to look up an identical tire (in terms of width, inch) to the change just made:
            currentTireMetadata.tireType = clickedTireVisualUpgradeMD.TireData.tireType;
            
            CarDB.VisualUpgradeMetaData tireMatchedMetaData = null;
            
            // The clicked part's OEM flag decides whether the OEM table or the aftermarket table
            // is searched.
            if(clickedTireVisualUpgradeMD.visualUpgradeOEM)
            {
                tireMatchedMetaData = CarDB.GetOEMTireVisualUpgradeMetaData(currentTireMetadata);//can be OEM alt too!
                
            }
            else
            {
                tireMatchedMetaData = CarDB.GetAfterMarketTireVisualUpgradeMetaData (currentTireMetadata);
            }

            if (tireMatchedMetaData != null)
            {
                SwitchItem(tireVUCategory, tireMatchedMetaData.Hash, IsOwned(tireMatchedMetaData.Hash), IsEquipped(tireVUCategory, tireMatchedMetaData.Hash));                 
            }
            else
            {
                UnityEngine.Debug.LogError("Was not able to find a matching tire size - Tire name: " + clickedTireVisualUpgradeMD.visualUpgradeName + "  - size to be found: " + currentTireMetadata);
            }
        }
    }

    /// <summary>
    /// An OEM click switches each axle to its own OEM rim. An aftermarket click looks, among
    /// aftermarket front rims with the clicked pattern's prefix, for the first one matching each
    /// axle's current diameter and section width. Both axles are matched against the front-rim
    /// list, and an axle with no match keeps its rim.
    /// </summary>
    void HandleCombinedRimClick(CarDB.VisualUpgradeMetaData newRimMD)
    {
        if (newRimMD == null)
            return;
        
        if(newRimMD.visualUpgradeOEM)
        {
            CarDB.VisualUpgradeMetaData rimFrontOEMMetaData = _visualUpgradeCarHelper.GetOemMetaData(CarDB.VISUAL_UPGRADE_CATEGORY.RIM_FRONT);
            SwitchItem(CarDB.VISUAL_UPGRADE_CATEGORY.RIM_FRONT, rimFrontOEMMetaData.Hash, IsOwned(rimFrontOEMMetaData.Hash), IsEquipped(CarDB.VISUAL_UPGRADE_CATEGORY.RIM_FRONT, rimFrontOEMMetaData.Hash));
            
            CarDB.VisualUpgradeMetaData rimRearOEMMetaData = _visualUpgradeCarHelper.GetOemMetaData(CarDB.VISUAL_UPGRADE_CATEGORY.RIM_REAR);
            SwitchItem(CarDB.VISUAL_UPGRADE_CATEGORY.RIM_REAR, rimRearOEMMetaData.Hash, IsOwned(rimRearOEMMetaData.Hash), IsEquipped(CarDB.VISUAL_UPGRADE_CATEGORY.RIM_REAR, rimRearOEMMetaData.Hash));                                    
            return;
        }
        
        CarDB.VisualUpgradeMetaData currentRimVisualUpgradeMetaData = null;
        CarDB.RimMetaData currentRimMetaData = null;
        CarDB.VisualUpgradeMetaData currentRimRearVisualUpgradeMetaData = null;
        CarDB.RimMetaData currentRimRearMetaData = null;
        
        currentRimVisualUpgradeMetaData = _visualUpgradeCarHelper.GetCategoryMetaData(CarDB.VISUAL_UPGRADE_CATEGORY.RIM_FRONT, false);
        if (currentRimVisualUpgradeMetaData != null)
        {
            currentRimMetaData = CarDB.GetRimMetaDataFromName(currentRimVisualUpgradeMetaData.visualUpgradeName);
        }

        currentRimRearVisualUpgradeMetaData = _visualUpgradeCarHelper.GetCategoryMetaData(CarDB.VISUAL_UPGRADE_CATEGORY.RIM_REAR, false);
        if (currentRimRearVisualUpgradeMetaData != null)
        {
            currentRimRearMetaData = CarDB.GetRimMetaDataFromName(currentRimRearVisualUpgradeMetaData.visualUpgradeName);
        }
        
        string newRimPrefix = _visualUpgradeCarHelper.GetRimPrefixFromName(newRimMD.visualUpgradeName);
		List<CarDB.VisualUpgradeMetaData> allRimMetaData = CarDB.GetAfterMarketVisualUpgradeMetaDataList(new CarDB.VISUAL_UPGRADE_CATEGORY[] {CarDB.VISUAL_UPGRADE_CATEGORY.RIM_FRONT});
		
		bool matchFound = false;
        bool matchFound2 = false;
		foreach (CarDB.VisualUpgradeMetaData rimMD in allRimMetaData)
		{
			
			CarDB.RimMetaData rimMetaData = CarDB.GetRimMetaDataFromName(rimMD.visualUpgradeName);
            string rimPrefix = _visualUpgradeCarHelper.GetRimPrefixFromName(rimMD.visualUpgradeName);

		    if (rimPrefix.Equals(newRimPrefix))
		    {
		        if (matchFound == false && currentRimMetaData != null && rimMetaData.diameter == currentRimMetaData.diameter && rimMetaData.sectionWidth == currentRimMetaData.sectionWidth)
                {
		            SwitchItem(CarDB.VISUAL_UPGRADE_CATEGORY.RIM_FRONT, rimMD.Hash, IsOwned(rimMD.Hash), IsEquipped(CarDB.VISUAL_UPGRADE_CATEGORY.RIM_FRONT, rimMD.Hash));
                    matchFound = true;
                }
                    
                if (matchFound2 == false && currentRimRearMetaData != null && rimMetaData.diameter == currentRimRearMetaData.diameter && rimMetaData.sectionWidth == currentRimRearMetaData.sectionWidth)
                {
		            SwitchItem(CarDB.VISUAL_UPGRADE_CATEGORY.RIM_REAR, rimMD.Hash, IsOwned(rimMD.Hash), IsEquipped(CarDB.VISUAL_UPGRADE_CATEGORY.RIM_REAR, rimMD.Hash));
                    matchFound2 = true;
                }

		        // The loop stops once both axles have a match; otherwise it scans the whole list.
		        if (matchFound && matchFound2)
		            break;				
			}
		}
		
		if (!matchFound)
		    EB.Debug.LogError ("No match found for front rim! Not replacing it");
		
		if (!matchFound2)
		    EB.Debug.LogError ("No match found for rear rim! Not replacing it");
	}
    
    /// <summary>
    /// Switches the category to the visual upgrade with switchToVUHash and updates the cart.
    /// </summary>
    /// <param name="category"> Current category.</param>
    /// <param name="switchToVUHash"> VU Hash.</param>
    /// <param name="isOwned"> If item is owned from OwnedCarsManager Record.</param>
    /// <param name="isEquipped"> If item is currently equiped.</param>
    void SwitchItem(CarDB.VISUAL_UPGRADE_CATEGORY category, int switchToVUHash, bool isOwned, bool isEquipped)
    {       
        // If the target differs from the active part, any cart entry for the category is removed,
        // the part is changed, and it is added to the cart unless it is owned or equipped. A part
        // that is unowned but unlocked for all cars is first redeemed through the store item named
        // "<name>_item". Only a successful redeem switches the part, and then without adding it to
        // the cart.
        EB.Debug.Log("SwitchItem > cat: " + category.ToString() + " isOwned: " + isOwned + " isEquipped: " + isEquipped);
        // Read before any store call, so the comparison inside updateCartAndEquip uses the part
        // that was active when the click happened.
        int activeVUHash = _visualUpgradeCarHelper.GetActiveHash(category);
        CarDB.VisualUpgradeMetaData switchToMD = CarDB.GetVisualUpgradeMetaData(switchToVUHash);

        Action updateCartAndEquip = () =>
        {
            if (activeVUHash != switchToVUHash)
            {
                _visualUpgradeCart.Remove(category);
                _visualUpgradeCarHelper.ChangeVisualUpgrade(category, switchToVUHash);

                if (!isOwned && !isEquipped)
                {
                    _visualUpgradeCart.Add (switchToMD, category);
                }
            }
        };

        string switchToVUName = string.Empty;
        if(switchToMD != null)
            switchToVUName = switchToMD.visualUpgradeName;

        bool runUpdateCart = false;

        // If the store item is missing, runUpdateCart stays false and the part is switched the
        // normal way, which can add it to the cart.
        if (!IsOwned (switchToVUHash) && FastUtils.GetVUIsUnlockedForAllCars(switchToVUName))
        {
            EB.Debug.Log ("SwitchItem > User is equipping this free part for the first time on this vehicle. Purchase it now.");

            GameStoreItem item = Hub.Instance.GameStoreManager.GetItem(switchToVUName + "_item");
            if (item != null)
            {
                Hashtable data = new Hashtable();
                data["carId"] = Profile.Instance.ActiveCarId;

                runUpdateCart = true;
                Hub.Instance.GameStoreManager.UseItem(item, data, BlockingUiAction.Wrap<string, List<RedeemerItem>>(this, FastBlockerFlag.ServerTransaction, (err, result) => 
                {
                    if (!string.IsNullOrEmpty(err))
                    {
                        EB.Debug.LogError ("Purchase error, not switching item. Error: " + err);
                    }
                    else
                    {
                        // The lambda captures these parameters, so updateCartAndEquip sees the new
                        // values and does not add the redeemed part to the cart.
                        isOwned = true;
                        isEquipped = true;
                        updateCartAndEquip();
                    }
                }));
            }
            else
            {
                EB.Debug.LogError("SwitchItem > Could not find GameStoreItem for VU token purchase: '{0}'", switchToVUName);
            }
        }
        
        if (!runUpdateCart)
        {
            updateCartAndEquip();
        }
    }
    
    /// <summary>
    /// Handles three cases. A no-upgrade entry reverts the category to its default part. An entry
    /// already in the cart is removed, so a second click undoes the first. Anything else is
    /// switched in. Material checks, flags and the style bonus are refreshed in every case.
    /// </summary>
    void OnItemClick(VisualUpgradeItem clickedItem)
    {
        if (clickedItem.itemData == null)
        {
            EB.Debug.LogError("OnItemClick > invalid item data.");
            return;
        }
        
        if (clickedItem.itemData.MetaData == null)
        {
            int defaultHash = _visualUpgradeCarHelper.GetDefaultHash(ScreenVUCategory.ToCarDBCategory(clickedItem.itemData.Category));
            _visualUpgradeCart.Remove(ScreenVUCategory.ToCarDBCategory(clickedItem.itemData.Category));
            // Passing isOwned true keeps the default part out of the cart.
            SwitchItem(ScreenVUCategory.ToCarDBCategory(clickedItem.itemData.Category), defaultHash, true, false);
        }
        else
        {
            CarDB.VisualUpgradeMetaData clickedItemMetaData = clickedItem.itemData.MetaData;

            // The cart check uses the screen's current category, while the removal uses the
            // category stored on the clicked entry.
            if (_visualUpgradeCart.Contains (ScreenVUCategory.ToCarDBCategory(_currentCategory), clickedItemMetaData))
            {
                RemoveVisualUpgrade (clickedItemMetaData, clickedItem.itemData.Category);
            }
            else
            {
                // Handle custom tire size categories
                switch (clickedItem.itemData.Category)
                {
                    case ScreenVUCategory.SCREEN_CATEGORY.RIM_COMBINED:
                        HandleCombinedRimClick (clickedItem.itemData.MetaData);
                        break;
                        
                    case ScreenVUCategory.SCREEN_CATEGORY.TIRE_COMBINED:
                        HandleCombinedTireClick (clickedItem.itemData.MetaData);
                        break;
                    default:
                        // A screen category can map to several CarDB categories, and each one is
                        // switched to the same hash.
                        CarDB.VISUAL_UPGRADE_CATEGORY[] carCategories = ScreenVUCategory.GetMultipleCarDBCategories (clickedItem.itemData.Category);
                        for (int i = 0; i < carCategories.Length; ++i)
                        {
                            SwitchItem(carCategories[i], clickedItem.itemData.MetaData.Hash, clickedItem.itemData.IsOwned, clickedItem.itemData.IsEquipped);
                        }
                    break;
                }
            }
        }
        
        CheckMaterialsValid();
        UpdateItemIcons();
        UpdateStyleBonus();
        ReportHierarchy();
    }
    
    /// <summary>
    /// Makes each fitted material belong to its part. For example, if the front rim's materials are
    /// [m1, m2] and the active material is m3, the material becomes m1. The rear rim and the
    /// spoiler are checked the same way.
    /// </summary>
    void CheckMaterialsValid()
    {
        CarDB.VISUAL_UPGRADE_CATEGORY[] materialCategories = new CarDB.VISUAL_UPGRADE_CATEGORY[] { CarDB.VISUAL_UPGRADE_CATEGORY.RIM_MATERIAL_FRONT, CarDB.VISUAL_UPGRADE_CATEGORY.RIM_MATERIAL_REAR };
        CarDB.VISUAL_UPGRADE_CATEGORY[] rimCategories = new CarDB.VISUAL_UPGRADE_CATEGORY[] { CarDB.VISUAL_UPGRADE_CATEGORY.RIM_FRONT, CarDB.VISUAL_UPGRADE_CATEGORY.RIM_REAR };

        for (int i = 0; i < materialCategories.Length; ++i)
        {
            var matCategory = materialCategories[i];
            var rimCategory = rimCategories[i];
            
            int rimMaterialHash = _visualUpgradeCarHelper.GetActiveHash (matCategory);
            int rimHash = _visualUpgradeCarHelper.GetActiveHash (rimCategory);
        
            if (!IsValidMaterial(rimHash, rimMaterialHash))
            {
                AssignDefaultRimMaterial(rimCategory, matCategory, rimHash);
            }
        }

        int spoilerMaterialHash = _visualUpgradeCarHelper.GetActiveHash (CarDB.VISUAL_UPGRADE_CATEGORY.SPOILER_MATERIAL);
        int spoilerHash = _visualUpgradeCarHelper.GetActiveHash (CarDB.VISUAL_UPGRADE_CATEGORY.SPOILER);
        
        if (!IsValidMaterial(spoilerHash, spoilerMaterialHash))
        {
            _visualUpgradeCart.Remove(CarDB.VISUAL_UPGRADE_CATEGORY.SPOILER_MATERIAL);
            AssignDefaultSpoilerMaterial(spoilerHash);
        }        
    }

    /// <summary>
    /// Returns false when the part has no metadata or no material list, which forces a default
    /// material to be assigned.
    /// </summary>
    bool IsValidMaterial(int rimHash, int rimMaterialHash)
    {
        CarDB.VisualUpgradeMetaData rimMetaData = CarDB.GetVisualUpgradeMetaData (rimHash);

        if (rimMetaData != null)
        {
            var rimMaterialHashList = rimMetaData.visualUpgradeMaterialHashList;
    
            if (rimMaterialHashList != null)
            {
                return rimMaterialHashList.Contains(rimMaterialHash);
            }
        }

        return false;
    }

    /// <summary>
    /// Chooses the first listed material, or -1 when the list is null or empty. If the spoiler has
    /// no metadata, the material is left unchanged.
    /// </summary>
    void AssignDefaultSpoilerMaterial (int spoilerHash)
    {
        int defaultMaterialHash = -1;
        CarDB.VisualUpgradeMetaData spoilerMetaData = CarDB.GetVisualUpgradeMetaData (spoilerHash);

        if (spoilerMetaData != null)
        {
            var hashes = spoilerMetaData.visualUpgradeMaterialHashList;
            if (hashes != null && hashes.Count > 0)
                defaultMaterialHash = hashes[0];

            _visualUpgradeCarHelper.ChangeVisualUpgrade (CarDB.VISUAL_UPGRADE_CATEGORY.SPOILER_MATERIAL, defaultMaterialHash);
        }
    }

    /// <summary>
    /// The material's cart entry for that axle is removed before the change. A rim without metadata
    /// gets material -1.
    /// </summary>
    void AssignDefaultRimMaterial(CarDB.VISUAL_UPGRADE_CATEGORY category, CarDB.VISUAL_UPGRADE_CATEGORY matCategory, int rimHash)
    {
        switch (category)
        {
            case CarDB.VISUAL_UPGRADE_CATEGORY.RIM_FRONT:
                _visualUpgradeCart.Remove(CarDB.VISUAL_UPGRADE_CATEGORY.RIM_MATERIAL_FRONT);
                break;
            case CarDB.VISUAL_UPGRADE_CATEGORY.RIM_REAR:
                _visualUpgradeCart.Remove(CarDB.VISUAL_UPGRADE_CATEGORY.RIM_MATERIAL_REAR);
                break;
        }
        
        int defaultMaterialHash = -1;
        CarDB.VisualUpgradeMetaData rimMetaData = CarDB.GetVisualUpgradeMetaData (rimHash);
        
        if (rimMetaData != null)
        {
            var hashes = rimMetaData.visualUpgradeMaterialHashList;
            if (hashes.Count > 0)
                defaultMaterialHash = hashes[0];
        }

        _visualUpgradeCarHelper.ChangeVisualUpgrade (matCategory, defaultMaterialHash);
    }
    
    /// <summary>
    /// Only acts in the items state. It recomputes the equipped and in-cart flags on every data
    /// entry, then calls SetData again on each bound item so cells already on screen show the
    /// change.
    /// </summary>
    void UpdateItemIcons()
    {
        if (_visualUpgradeState == VisualUpgradeState.DisplayingItems)
        {
            CarDB.VISUAL_UPGRADE_CATEGORY category = ScreenVUCategory.ToCarDBCategory (_currentCategory);

            int activeVUMetaDataHash = _visualUpgradeCarHelper.GetActiveHash (category);
            int originalVUMetaDataHash = _visualUpgradeCarHelper.GetOriginalHash (category);

            foreach (VisualUpgradeItem.ItemData itemData in _itemsScrollView.ItemData)
            {
                if (itemData.MetaData != null)
                {
                    int vuHash = itemData.MetaData.Hash;                
                    // Equipped means the entry matches the helper's original hash, not the part
                    // currently being previewed.
                    itemData.IsEquipped = IsEquipped(category, vuHash);
                    itemData.IsInCart = _visualUpgradeCart.Contains (ScreenVUCategory.ToCarDBCategory(_currentCategory), itemData.MetaData);
                }
            }
            
            foreach (KeyValuePair<GameObject,VisualUpgradeItem> kvp in _itemsScrollView.ItemCache)
            {
                VisualUpgradeItem itemScript = kvp.Value;
                VisualUpgradeItem.ItemData vuItemData = itemScript.itemData;
                itemScript.SetData(vuItemData);
            }
        }
    }

    /// <summary>
    /// Runs once per set flag. It builds a localization key and an icon from the current node: a
    /// subcategory key while showing subcategorised items, the category enum name for CarDB nodes,
    /// and the node name for Custom and Category nodes. For a CarDB category X the key is
    /// "ID_VU_CATEGORY_X". Otherwise nothing is pushed.
    /// </summary>
    void PushTitle()
    {
        if (!_expectingTitlePush)
            return;

        _expectingTitlePush = false;                

        string vuTextureName = null;
        string vuLocalizationKey = null;
        
        if(_visualUpgradeState == VisualUpgradeState.DisplayingItems && HasSubCategories(_currentCategory))
        {
            vuLocalizationKey = "ID_VU_SUBCATEGORY_" + _currentSubCategory;
            vuTextureName = _displayCategory.Icon;
        }        
        else if (_displayCategory.CatType == VisualUpgradeDisplayCategory.CategoryType.CarDB)
        {
            ScreenVUCategory.SCREEN_CATEGORY category = _displayCategory.GetVUCategory ();
            vuLocalizationKey = "ID_VU_CATEGORY_" + category.ToString();        
            vuTextureName = VisualUpgrades.Utils.GetCategoryIconPath(category);
        }
        else if (_displayCategory.CatType == VisualUpgradeDisplayCategory.CategoryType.Custom)
        {
            vuLocalizationKey = "ID_VU_CATEGORY_" + _displayCategory.Name;
            vuTextureName = _displayCategory.Icon;
        }
        else if (_displayCategory.CatType == VisualUpgradeDisplayCategory.CategoryType.Category)
        {
            vuLocalizationKey = "ID_VU_CATEGORY_" + _displayCategory.Name;
            vuTextureName = _displayCategory.Icon ;
           
        }

        if (!string.IsNullOrEmpty(vuLocalizationKey))
        {
            _vuTitleController.Push(vuTextureName, vuLocalizationKey, null);
        }
    }
    
    void PopTitle()
    {
        // The first entry, the root title, is never popped.
        if (_vuTitleController.GetActiveItemCount() > 1)
        {
            _vuTitleController.Pop(null);
        }
    }        
    
    ScrollViewInfo<VisualUpgradeCategoryItem,VisualUpgradeCategoryItem.ItemData> ActiveCatScrollView
    {
        get { return _categoriesScrollViews[_catScrollViewIdx]; }
    }
    
    /// <summary>
    /// With two views the index goes 0, 1, 0 and so on.
    /// </summary>
    void AdvanceScrollViewIndex()
    {
        _catScrollViewIdx = (_catScrollViewIdx + 1)%_categoriesScrollViews.Length;
    }

    #region Owned flyout helpers
    /// <summary>
    /// A part counts as owned when the active car's inventory holds it, or when it is OEM and not a
    /// body kit. The first material listed for the active spoiler counts as owned, as does the
    /// first material listed for the active rim on the same axle. Hash -1, the empty slot, counts
    /// as owned. For example, with rim materials [m1, m2], m1 is owned and m2 only if it is in the
    /// inventory.
    /// </summary>
    bool IsOwned(int vuHash)
    {
        OwnedCarsManager.CarRecord currentCarRecord = Profile.Instance.ActiveCarRecord;
        bool isOwned = false;
        
        if (currentCarRecord != null)
            isOwned = currentCarRecord.vuInventory.Contains (vuHash);

        CarDB.VisualUpgradeMetaData vu = CarDB.GetVisualUpgradeMetaData (vuHash);
        if (vu != null)
        {
            if (vu.VisualUpgradeCategory != CarDB.VISUAL_UPGRADE_CATEGORY.BODYKIT && vu.visualUpgradeOEM)
                isOwned = true; // Always treat OEM parts as owned since they are never purchasable in the shop

            if (vu.VisualUpgradeCategory == CarDB.VISUAL_UPGRADE_CATEGORY.SPOILER_MATERIAL)
            {
                int hash = _visualUpgradeCarHelper.GetActiveHash (CarDB.VISUAL_UPGRADE_CATEGORY.SPOILER);
                CarDB.VisualUpgradeMetaData activeSpoilerVU = CarDB.GetVisualUpgradeMetaData (hash);
                
                if (activeSpoilerVU != null)
                {
                    if (activeSpoilerVU.visualUpgradeMaterialHashList != null && activeSpoilerVU.visualUpgradeMaterialHashList.Count > 0 && activeSpoilerVU.visualUpgradeMaterialHashList[0] == vuHash)
                        isOwned = true;                    
                }
            }

            if (vu.VisualUpgradeCategory == CarDB.VISUAL_UPGRADE_CATEGORY.RIM_MATERIAL_FRONT ||
                vu.VisualUpgradeCategory == CarDB.VISUAL_UPGRADE_CATEGORY.RIM_MATERIAL_REAR)
            {
                bool isFrontRim = (vu.VisualUpgradeCategory == CarDB.VISUAL_UPGRADE_CATEGORY.RIM_MATERIAL_FRONT);
                CarDB.VISUAL_UPGRADE_CATEGORY rimMatCarDBCategory = isFrontRim ? CarDB.VISUAL_UPGRADE_CATEGORY.RIM_FRONT : CarDB.VISUAL_UPGRADE_CATEGORY.RIM_REAR;
                int hash = _visualUpgradeCarHelper.GetActiveHash (rimMatCarDBCategory);
                CarDB.VisualUpgradeMetaData activeRimVU = CarDB.GetVisualUpgradeMetaData (hash);
                
                if (activeRimVU != null)
                {
                    if (activeRimVU.visualUpgradeMaterialHashList.Count > 0 && activeRimVU.visualUpgradeMaterialHashList[0] == vuHash)
                        isOwned = true;                    
                }
            }
        }

        if (vuHash == -1)
            isOwned = true;
        
        return isOwned;
    }

    bool IsEquipped(CarDB.VISUAL_UPGRADE_CATEGORY category, int vuHash)
    {
        // Compares with the helper's original hash, so a part that is only previewed does not
        // count as equipped.
        return _visualUpgradeCarHelper.GetOriginalHash(category) == vuHash;
    }
    
    void OnCarRecordUpdated(OwnedCarsManager.CarRecord updatedRecord)
    {
        // Updates for other cars are ignored.
        if(updatedRecord.carId == Profile.Instance.ActiveCarId)
        {
            if(_visualUpgradeState == VisualUpgradeState.DisplayingItems)
            {
                foreach(VisualUpgradeItem.ItemData itemData in _itemsScrollView.ItemData)
                {
                    if(itemData.MetaData == null)
                        continue;
                    
                    // Ownership is recomputed for entries with metadata, so a purchase made
                    // elsewhere clears their cart-worthiness on the next icon refresh.
                    itemData.IsOwned = IsOwned(itemData.MetaData.Hash);
                }
            }
            
            // The helper re-caches its upgrades before the icon and style-bonus refresh, so the
            // refresh reads the updated record.
            _visualUpgradeCarHelper.CacheUpgrades();
            UpdateItemIcons();	
			UpdateStyleBonus();
        }
    }
    #endregion

	/// <summary>
	/// On first entry only the base points are shown. After that the display gets the base points
	/// and the delta; for example, base 120 and updated 135 give 120 with +15.
	/// </summary>
	void UpdateStyleBonus(bool firstEntry = false)
	{
		int baseStylePoints;
		int updatedStylePoints;

		_visualUpgradeCarHelper.GetStylePoints(out baseStylePoints, out updatedStylePoints);

		if (firstEntry)
			_styleBonusDisplay.SetStylePoints(baseStylePoints);
		else
			_styleBonusDisplay.SetStylePoints(baseStylePoints, updatedStylePoints - baseStylePoints);
	}

    void ReportHierarchy()
    {
    }

    void Report (string msg)
    {
    }
}
