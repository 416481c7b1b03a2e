using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Screen for stickerbook
/// </summary>
public class StickerScreen : Window
{
    /// <summary>
    /// InitInfo class used to open the window.
    /// Set targetSticker and targetSet to open the Sticker Screen
    /// positioning to the appropriate sets or stickers
    /// </summary>
    [System.Serializable]
    public class InitInfo
    {
        /// <summary>
        /// The sticker to target, the window will position on this
        /// sticker, if it exists
        /// </summary>
        public EB.Sparx.RedeemerItem targetSticker;

        /// <summary>
        /// The sticker set to target, the window will position on this
        /// sticker set, if it exists
        /// </summary>
        public EB.Sparx.GameStoreItem targetSet;
    }

    /// <summary>
    /// Reference to the passed in init info
    /// </summary>
    private InitInfo _initInfo = null;

    /// <summary>
    /// The object to close the window
    /// </summary>
    private UnityEngine.GameObject _backButton = null;

    /// <summary>
    /// The Sticker set scroll view.
    /// </summary>
    private DynamicScrollView _stickerSetScrollView = null;

    /// <summary>
    /// The sticker scroll view.
    /// </summary>
    private DynamicScrollView _stickerScrollView = null;

    /// <summary>
    /// The sticker set panel.
    /// </summary>
    private UIPanel _stickerSetPanel = null;

    /// <summary>
    /// The sticker panel.
    /// </summary>
    private UIPanel _stickerPanel = null;

    /// <summary>
    /// The list of all sticker sets.
    /// </summary>
    private List<StickerSet> _allStickerSets = null;

    /// <summary>
    /// List of all sticker set items to populate each individual set in the major ScrollView
    /// </summary>
    private List<StickerSetItem.ItemData> _allStickerSetItemsData = new List<StickerSetItem.ItemData>();

    /// <summary>
    /// The list of all sticker set items displayed in the sticker set panel
    /// </summary>
    private List<StickerSetItem> _allStickerSetItems = new List<StickerSetItem>();

    /// <summary>
    /// The cached sticker set item list.
    /// </summary>
    private List<StickerSetItem> _stickerSetItemCache = new List<StickerSetItem>();

    /// <summary>
    /// The selected sticker set.
    /// </summary>
    private List<StickerSetItem.ItemData> _selectedStickerSets = new List<StickerSetItem.ItemData>();

    /// <summary>
    /// The sticker set data.
    /// </summary>
    private List<EB.Sparx.GameStoreItem> stickSets = null;

    /// <summary>
    /// The currently selected sticker set.
    /// </summary>
    private StickerSet _currentSelectedSet = null;

    /// <summary>
    /// The list of sticker items to populate each ScrollView as needed
    /// based on which sticker set is being displayed.
    /// </summary>
    private List<StickerItem.ItemData> _stickerItemDataList = new List<StickerItem.ItemData>();

    /// <summary>
    /// The width of each scroll item in pixels
    /// </summary>
    private int stickerItemWidth = 228;

    /// <summary>
    /// The banner
    /// </summary>
    private UnityEngine.GameObject _bannerGO = null;

    /// <summary>
    /// The banner background
    /// </summary>
    private UISprite _bannerBackground = null;

    /// <summary>
    /// Progress bar showing how much of the sticker set is owned
    /// </summary>
    private UISlider _uiSlider = null;

    /// <summary>
    /// The progress bar foreground
    /// </summary>
    private UISprite _progressBarFore = null;

    /// <summary>
    /// The name of the sticker set
    /// </summary>
    private UILabel _setNameText = null;

    /// <summary>
    /// The progress fraction text
    /// </summary>
    private UILabel _ProgressText = null;

    /// <summary>
    /// The percentage of the sticker set complete
    /// </summary>
    private UILabel _PercentageText = null;

    /// <summary>
    /// The description of the reward item for the selected sticker set
    /// </summary>
    private UILabel _description = null;

    /// <summary>
    /// The texture of the reward item for the selected sticker set
    /// </summary>
    private UITextureRef _texture = null;

    /// <summary>
    /// Check if the window has opened
    /// </summary>
    private bool _windowHasOpened = false;

    /// <summary>
    /// Check if scroll view is ready
    /// </summary>
    private bool _scrollViewReady = false;

    /// <summary>
    /// Check if the sticker animations are done
    /// </summary>
    private bool _animationsDone = false;

    /// <summary>
    /// Cache of all sticker elements. This is so we can check if
    /// they are ready before opening this window.
    /// </summary>
    private Dictionary<UnityEngine.GameObject, StickerItem> _stickerItemCache = null;

    /// <summary>
    /// The targeted sticker.
    /// </summary>
    private EB.Sparx.RedeemerItem targetSticker = null;

    /// <summary>
    /// The claim callback.
    /// </summary>
    private EB.Action claimCallback = null;

    /// <summary>
    /// Sticker set data with the owned stickers, progress and prize.
    /// Sorted by completion percentage, then by sticker count.
    /// </summary>
    public class StickerSet : System.IComparable<StickerSet>
    {
        public EB.Sparx.GameStoreItem gsStickerSet;
        public List<EB.Sparx.RedeemerItem> stickers;
        public List<EB.Sparx.RedeemerItem> owned;
        public EB.Sparx.RedeemerItem prize;
        public float PercentageComplete;
        public bool CanBeClaimed;

        public int OwnedQuantity;
        public int StickerQuantity;

        public bool isPurchased;
        public bool isComplete;

        /// <summary>
        /// Initializes a new instance of the <see cref="StickerScreen+StickerSet"/> class.
        /// </summary>
        /// <param name="data">Data.</param>
        public StickerSet(EB.Sparx.GameStoreItem data)
        {
            if (null != data)
            {
                gsStickerSet = data;

                stickers = StickerUtils.GetStickers(gsStickerSet);
                owned = StickerUtils.GetOwnedStickers(gsStickerSet);
                OwnedQuantity = owned.Count;
                StickerQuantity = stickers.Count;
                // Integer division is avoided by the float cast: 3 owned of 4 gives 0.75. A set
                // with zero stickers divides by zero and yields NaN when none are owned, or
                // infinity when some are.
                PercentageComplete = ((float)OwnedQuantity / StickerQuantity);
                prize = StickerUtils.GetPrize(gsStickerSet);
                // The cast truncates, so only a fully owned set (1.0) counts as claimable; 0.99
                // truncates to 0. A ratio of 2 or more, or NaN, is also not 1, so such sets stay
                // unclaimable.
                CanBeClaimed = (int)PercentageComplete == 1 ? true : false;
                isPurchased = StickerUtils.IsStickerSetBoughtAndUsed(gsStickerSet);
            }
        }

        /// <summary>
        /// Only the owned list and ratio are refreshed. StickerQuantity, CanBeClaimed, isPurchased
        /// and prize keep the values computed at construction.
        /// </summary>
        public void RefreshOwnedData()
        {
            owned = StickerUtils.GetOwnedStickers(gsStickerSet);
            OwnedQuantity = owned.Count;
            PercentageComplete = ((float)OwnedQuantity / StickerQuantity);
        }

        /// <summary>
        /// Compares to.
        /// </summary>
        /// <returns>The to.</returns>
        /// <param name="other">Other.</param>
        public int CompareTo(StickerSet other)
        {
            // Ascending by completion ratio; callers reverse the sorted list to put the most
            // complete sets first.
            int ret = PercentageComplete.CompareTo(other.PercentageComplete);

            if (0 == ret)
            {
                // Equal ratios fall back to the total sticker count, so after the reverse a larger
                // set precedes a smaller one at the same ratio. This assumes both sets were built
                // from non-null data, or stickers is null.
                ret = stickers.Count.CompareTo(other.stickers.Count);
            }

            return ret;
        }
    }

    /// <summary>
    /// Sets up the window.
    /// </summary>
    protected override void SetupWindow()
    {
        // windowData is set only when the init data is an InitInfo; any other type leaves
        // _initInfo null and the screen opens on its default first set.
        if (null != windowInfo.initData && null != windowInfo.initData.data)
        {
            _initInfo = windowInfo.initData.data as InitInfo;
            this.windowData = _initInfo;
        }

        // fetch reference to sticker sets
        stickSets = StickerUtils.GetStickerSets();

        // Setup component references and create new item lists
        _stickerSetScrollView = EB.Util.FindComponent<DynamicScrollView>(this.gameObject, "StickerSetScrollView");
        // The panel and the dynamic scroll view are looked up under the same object name, so both
        // components must live on that object.
        _stickerSetPanel = EB.Util.FindComponent<UIPanel>(this.gameObject, "StickerSetScrollView");
        _stickerScrollView = EB.Util.FindComponent<DynamicScrollView>(this.gameObject, "StickerScrollView");
        _stickerPanel = EB.Util.FindComponent<UIPanel>(this.gameObject, "StickerScrollView");
        _bannerGO = EB.Util.GetObjectExactMatch(this.gameObject, "Banner");
        _bannerBackground = EB.Util.FindComponent<UISprite>(_bannerGO, "Background");
        // The slider and its foreground sprite are also expected on one object named
        // ProgressBarFore.
        _uiSlider = EB.Util.FindComponent<UISlider>(this.gameObject, "ProgressBarFore");
        _progressBarFore = EB.Util.FindComponent<UISprite>(this.gameObject, "ProgressBarFore");
        _setNameText = EB.Util.FindComponent<UILabel>(this.gameObject, "TitleLabel");
        _description = EB.Util.FindComponent<UILabel>(this.gameObject, "DescriptionLabel");
        _ProgressText = EB.Util.FindComponent<UILabel>(this.gameObject, "ProgressText");
        _PercentageText = EB.Util.FindComponent<UILabel>(this.gameObject, "PercentageText");
        _texture = EB.Util.FindComponent<UITextureRef>(this.gameObject, "PrizeTexture");

        _backButton = EB.Util.GetObjectExactMatch(this.gameObject, "ScreenBackButton");

        // Adjust Scroll view for device width
        AdjustScrollViewForWidth();

        // get a list of all possible sticker sets
        _allStickerSets = GenerateFullStickerSetList();

        // Setup callbacks for button press
        UIEventListener.Get(_backButton).onClick += (go) =>
        {
            OnBackClicked();
        };

        // The claim popup is opened from the banner, so without a banner background there is no
        // way to show the prize details.
        if (null != _bannerBackground)
        {
            UIEventListener.Get(_bannerBackground.gameObject).onClick += (go) =>
            {
                // show popup for claim
                // get list of stickers
                List<System.Collections.Hashtable> rewards = new List<System.Collections.Hashtable>();
                // rewards2 is built but never read.
                List<System.Collections.Hashtable> rewards2 = new List<System.Collections.Hashtable>();

                // This reads _currentSelectedSet, so it assumes a set has already been selected
                // before the banner can be tapped.
                List<EB.Sparx.GameStoreItem> gsrewards = StickerUtils.GetStickerSetRewardsForStickerSet(_currentSelectedSet.gsStickerSet);
                // Reversed so that, when no promotion is running, index 0 holds what was the last
                // reward; an empty reward list makes gsrewards[0] throw.
                gsrewards.Reverse();
                int expiryTime = 0;
                EB.Sparx.GameStorePricing pricing = StickerUtils.GetProperPricingInfo(_currentSelectedSet.gsStickerSet);
                if (null != pricing)
                {
                    // Remaining promotion time in the same units as EB.Time.Now; a positive value
                    // means the promotion is still running.
                    expiryTime = pricing.ExpiryTime - EB.Time.Now;
                }

                // During a promotion every reward tier is listed; otherwise only the first entry
                // after the reverse is listed.
                if (expiryTime > 0)
                {
                    foreach (EB.Sparx.GameStoreItem child in gsrewards)
                    {
                        foreach (EB.Sparx.RedeemerItem item in child.Redeemers)
                        {
                            rewards.Add(item.toHashTable());
                        }
                    }
                }
                else
                {
                    foreach (EB.Sparx.RedeemerItem item in gsrewards[0].Redeemers)
                    {
                        rewards.Add(item.toHashTable());
                    }
                }
                UIAudioManager.Instance.PlayAudio("ff7_ui_button_back", AudioEmitter.PlayMode.FE);

                EB.Sparx.RedeemerItem prize = StickerUtils.GetPrize(_currentSelectedSet.gsStickerSet);
                string texturePath = EB.Sparx.Hub.Instance.RedeemerManager.GetTextureName(prize);
                string description = EB.Sparx.Hub.Instance.RedeemerManager.GetDescription(prize);
                // create offer info for prize popup
                var hash = new System.Collections.Hashtable
                {
                    { "featured", new System.Collections.ArrayList(rewards)},
                    { "item_desc", description},
                    { "exp", null != pricing ? pricing.ExpiryTime : 0}
                };

                // Only featured, item_desc and exp are supplied; exp is 0 when the set has no
                // pricing.
                EB.Sparx.Offer childInfo = new EB.Sparx.Offer(hash);

                StickerPrize_Popup.Show(childInfo);
            };
        }

        // empty new item list, if any exist.
        _stickerItemCache = new Dictionary<UnityEngine.GameObject, StickerItem>();

        // Initialize the sticker set scrollview
        InitializeStickerSetScrollView();

        // Start coroutine
        StartCoroutine(LoadScreens());

        // Base setup runs last, after the scroll views are initialized and LoadScreens has
        // started, so the overlay and background are already being requested.
        base.SetupWindow();
    }

    /// <summary>
    /// Raises the intro transition begin event.
    /// </summary>
    protected override void OnIntroTransitionBegin()
    {
        // A target set takes priority over the default selection of the first set; the spring
        // coroutine selects the set itself.
        if (null != _initInfo && null != _initInfo.targetSet)
        {
            // start spring to set
            StartCoroutine(SpringToSet(_initInfo.targetSet));
        }
        else if (_allStickerSetItemsData.Count > 0 && _stickerSetItemCache.Count > 0)
        {
            // simulate a click on the first sticker set
            OnStickerSetClicked(_stickerSetItemCache[0], _allStickerSetItemsData[0], true);
        }

        base.OnIntroTransitionBegin();
    }

    /// <summary>
    /// Loads the screens.
    /// </summary>
    /// <returns>The screens.</returns>
    private IEnumerator LoadScreens()
    {
        bool collectionsBackgroundLoaded = false;
        bool collectionsTopBarOverlayLoaded = false;

        // get overlay and load window
        WindowManager.WindowInfo info = WindowManager.Instance.GetWindow(FastWindowLayer.Overlay, "CollectionsTopBarOverlay");
        // The overlay and background are shared with other collection screens, so each is opened
        // only if not already present, and an existing one counts as loaded at once.
        if (null == info)
        {
            WindowManager.WindowInfo collectionsTopBarOverlayInfo = WindowManager.Instance.Open(FastWindowLayer.Overlay, "CollectionsTopBarOverlay");
            collectionsTopBarOverlayInfo.AddListenerOnce(WindowManager.WindowInfo.Event.Opened,
                EB.SafeAction.Wrap<WindowManager.WindowInfo>(this, (obj) => { collectionsTopBarOverlayLoaded = true; }));
        }
        else
        {
            collectionsTopBarOverlayLoaded = true;
        }

        // get background and load window
        WindowManager.WindowInfo infoBack = WindowManager.Instance.GetWindow(FastWindowLayer.Background, "CollectionsBackground");
        if (null == infoBack)
        {
            WindowManager.WindowInfo collectionsBackgroundInfo = WindowManager.Instance.Open(FastWindowLayer.Background, "CollectionsBackground");
            collectionsBackgroundInfo.AddListenerOnce(WindowManager.WindowInfo.Event.Opened,
                EB.SafeAction.Wrap<WindowManager.WindowInfo>(this, (obj) => { collectionsBackgroundLoaded = true; }));
        }
        else
        {
            collectionsBackgroundLoaded = true;
        }

        // Waits for both Opened events; the null check stops the coroutine if this window is
        // destroyed while waiting.
        while (false == collectionsTopBarOverlayLoaded || false == collectionsBackgroundLoaded)
        {
            yield return null;

            if (null == this)
            {
                yield break;
            }
        }

        // This loop stops at the first item that reports ready and waits one frame per item that
        // does not; it does not wait for every item to be ready. An empty cache skips it.
        foreach (KeyValuePair<UnityEngine.GameObject, StickerItem> item in _stickerItemCache)
        {
            // check if all items are ready to be shown
            bool allReady = true;
            if (false == item.Value.IsItemReady())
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

        // With no sticker sets there is nothing to describe, so the banner is hidden.
        if (_allStickerSets.Count <= 0)
        {
            _bannerGO.SetActive(false);
        }

        yield return null;

        // The flag makes WindowReady and the blocker hide happen once, even though LoadScreens
        // runs again on every re-entry.
        if (false == _windowHasOpened)
        {
            FullScreenBlocker.Hide(0.15f);
            // The base implementation is called directly because this class overrides WindowReady
            // with an empty body, so readiness is signalled only from here.
            base.WindowReady();
            _windowHasOpened = true;
        }

        yield break;
    }

    /// <summary>
    /// Windows the ready.
    /// </summary>
    protected override void WindowReady()
    {
    }

    /// <summary>
    /// Raises the window re entry event.
    /// </summary>
    public override void WindowReEntry()
    {
        base.WindowReEntry();

        // The blocker is hidden here and LoadScreens is rerun so the overlay and background are
        // reopened if they were closed while away.
        FullScreenBlocker.Hide(0.25f);

        // Start coroutine
        StartCoroutine(LoadScreens());
    }

    /// <summary>
    /// Generates the full sticker set list. The list is sorted
    /// </summary>
    /// <returns>The full sticker set list.</returns>
    private List<StickerSet> GenerateFullStickerSetList()
    {
        List<StickerSet> allSets = CreateStickerSetList();
        List<StickerSet> promoted = new List<StickerSet>();
        List<StickerSet> sortedSets = new List<StickerSet>();
        List<StickerSet> claimSets = new List<StickerSet>();
        List<StickerSet> purchasedSets = new List<StickerSet>();

        // Sort then Reverse gives descending completion, then descending size, within each group
        // below, because the groups keep this order.
        allSets.Sort();
        allSets.Reverse();

        // generate list of promoted sticker set
        foreach (StickerSet set in allSets)
        {
            bool promo = false;
            EB.Sparx.GameStorePricing pricing = StickerUtils.GetProperPricingInfo(set.gsStickerSet);
            if (null != pricing && pricing.ExpiryTime - EB.Time.Now > 0)
            {
                promo = true;
            }

            // Group order is purchased first in the checks, so a purchased set never counts as
            // promoted or claimable even if it is on sale or complete.
            if (set.isPurchased)
            {
                purchasedSets.Add(set);
            }
            else if (promo)
            {
                promoted.Add(set);
            }
            else if (set.CanBeClaimed)
            {
                claimSets.Add(set);
            }
            else
            {
                sortedSets.Add(set);
            }
        }

        allSets.Clear();
        // Final order: promoted, claimable, other in progress, then already purchased and used at
        // the end.
        allSets.AddRange(promoted);
        allSets.AddRange(claimSets);
        allSets.AddRange(sortedSets);
        allSets.AddRange(purchasedSets);

        return allSets;
    }

    /// <summary>
    /// Initializes the sticker set scroll view.
    /// </summary>
    private void InitializeStickerSetScrollView()
    {
        // Generate sets
        foreach (StickerSet set in _allStickerSets)
        {
            StickerSetItem.ItemData itemData = new StickerSetItem.ItemData();
            itemData.StickerSet = set;
            // One data entry per set, in the sorted order, which also drives the SpringToSet index
            // math.
            _allStickerSetItemsData.Add(itemData);
        }

        // Set item data
        _stickerSetScrollView.itemData = _allStickerSetItemsData;

        // Element assignment.
        _stickerSetScrollView.assignItemData = EB.SafeAction.Wrap<GameObjectItemPool.Item>(this, HandleStickerSetItemDataAssignment);

        // Initialize the populator
        _stickerSetScrollView.Initialize();
    }

    /// <summary>
    /// Handles the sticker set item data assignment.
    /// </summary>
    /// <param name="item">Item.</param>
    private void HandleStickerSetItemDataAssignment(GameObjectItemPool.Item item)
    {
        // initialize controller for item
        StickerSetItem scrollItem = EB.Util.FindComponent<StickerSetItem>(item.gameObject);

        // assign data to controller
        StickerSetItem.ItemData itemData = item.data as StickerSetItem.ItemData;
        // Pooled items are reused, so data and callback are reassigned each time an item is bound.
        scrollItem.SetData(itemData);
        scrollItem.onClickCallback = EB.SafeAction.Wrap(this, () =>
        {
            OnStickerSetClicked(scrollItem, itemData, true);
        });

        UpdateStickerSetSelectStatus(scrollItem, itemData);

        // Every binding appends, so a reused pooled item can appear more than once in this list.
        _stickerSetItemCache.Add(scrollItem);
    }

    /// <summary>
    /// Called when a sticker set is clicked.
    /// </summary>
    /// <param name="item">Item.</param>
    /// <param name="data">Data.</param>
    /// <param name="playAnimation">If set to <c>true</c> play animation.</param>
    private void OnStickerSetClicked(StickerSetItem item, StickerSetItem.ItemData data, bool playAnimation = false)
    {
        // Clicking the already selected set does nothing, so progress, the sticker list and the
        // claim check are not rerun.
        if (_currentSelectedSet != data.StickerSet)
        {
            _currentSelectedSet = data.StickerSet;

            _selectedStickerSets.Clear();
            _selectedStickerSets.Add(data);

            // Set Banner progress
            SetBannerData(data);

            UpdateStickerSetSelectStatus(item, data);

            // The old sticker items are dropped before the new list is bound so new-sticker checks
            // only see this set's items.
            _stickerItemCache.Clear();
            GenerateScrollViewForStickerSet(data);

            // update seen stickers
            StickerUtils.UpdateSeenStickers(data.StickerSet.gsStickerSet);
            item.UpdateBadge();

            // check if sticker set complete or purchased and claim.
            if (StickerUtils.IsStickerSetBoughtAndNotUsed(data.StickerSet.gsStickerSet) || data.StickerSet.PercentageComplete == 1)
            {
                // The claim waits for the new-sticker animations, which DetermineItemsInScrollView
                // below starts and tracks through _animationsDone.
                StartCoroutine(ClaimStickerSetWaitForAnimation(item, data));
            }

            // determines which items need to be marked as new
            DetermineItemsInScrollView();
        }
    }

    /// <summary>
    /// Claims the sticker set wait for animation.
    /// </summary>
    /// <returns>The sticker set wait for animation.</returns>
    /// <param name="item">Item.</param>
    /// <param name="data">Data.</param>
    private IEnumerator ClaimStickerSetWaitForAnimation(StickerSetItem item, StickerSetItem.ItemData data)
    {
        // Input is blocked while waiting so the player cannot leave or switch sets before the
        // claim runs.
        BusyBlockerManager.Instance.AddBlocker(FastBlockerFlag.UiAnimation);

        // There is no null check on this window here; the loop ends only when _animationsDone is
        // set.
        while (!_animationsDone)
        {
            yield return null;
        }

        BusyBlockerManager.Instance.RemoveBlocker(FastBlockerFlag.UiAnimation);

        ClaimStickerSet(item, data);

        // Reset so the next claim waits for its own set's animations.
        _animationsDone = false;
    }

    /// <summary>
    /// Claims the sticker set.
    /// </summary>
    /// <param name="item">Item.</param>
    /// <param name="data">Data.</param>
    private void ClaimStickerSet(StickerSetItem item, StickerSetItem.ItemData data)
    {
        // The result callback runs later; on success the reward popup opens and, once it is open,
        // every set's owned data and badge are refreshed.
        StickerUtils.Instance.UseStickerSet(new List<EB.Sparx.GameStoreItem>() { data.StickerSet.gsStickerSet }, this, (result, error, redeemers) =>
        {
            if (result)
            {
                WindowManager.WindowInitInfo windowInfo = new WindowManager.WindowInitInfo();

                List<List<EB.Sparx.RedeemerItem>> listofRedeemers = new List<List<EB.Sparx.RedeemerItem>>();
                listofRedeemers.Add(redeemers);

                SecondaryReward_Popup.InitInfo sInfo = new SecondaryReward_Popup.InitInfo(
                  listofRedeemers, SecondaryReward_Popup.RewardType.Gacha, string.Empty,
                  SecondaryReward_Popup.BackgroundType.Texture, 0, 0, 0, false);

                windowInfo.data = sInfo;
                WindowManager.Instance.Open(FastWindowLayer.Popup, "SecondaryReward_Popup", windowInfo,
                    EB.SafeAction.Wrap<WindowManager.WindowInfo>(this, (info) =>
                    {
                        foreach (StickerSetItem s in _stickerSetItemCache)
                        {
                            s.itemData.StickerSet.RefreshOwnedData();
                            s.UpdateBadge();
                        }
                        // The set list is rebuilt so items show the refreshed progress; the list
                        // order itself is not recomputed.
                        _stickerSetScrollView.RecreateScrollView(true);

                    }));
            }
            else
            {
                EB.Debug.LogError("ERROR with claimming sticker set: " + error);
                // A failed claim shows a generic error and leaves the set unclaimed, so
                // reselecting it later tries again.
                Generic_Popup.Open("ID_UI_ERROR_TITLE", "ID_ERROR_GACHA_NO_RESULT", true, new string[1] { "ID_UI_OK" });
            }
        });
    }

    /// <summary>
    /// Raises the sticker clicked event.
    /// </summary>
    /// <param name="data">Data.</param>
    private void OnStickerClicked(StickerItem.ItemData data)
    {
        WindowManager.WindowInitInfo info = new WindowManager.WindowInitInfo();
        info.data = data.redeemer;
        WindowManager.Instance.Open(FastWindowLayer.Popup, "StickerCar_Popup", info);
    }

    /// <summary>
    /// Generates the sticker item scroll view for selected sticker set.
    /// </summary>
    /// <param name="data">data for to populate sticker list from</param>
    private void GenerateScrollViewForStickerSet(StickerSetItem.ItemData data)
    {
        _stickerItemDataList.Clear();

        // Without a set or its store item the sticker list stays empty and the scroll view is not
        // reinitialized.
        if (null != data && null != data.StickerSet && null != data.StickerSet.gsStickerSet)
        {
            // Get owned stickers
            List<EB.Sparx.RedeemerItem> owned = StickerUtils.GetOwnedStickers(data.StickerSet.gsStickerSet);
            // get seen stickers.
            List<string> seen = StickerUtils.GetSeenStickerNames(data.StickerSet.gsStickerSet);

            // Generate new instances for all stickers in set.
            foreach (EB.Sparx.RedeemerItem r in data.StickerSet.stickers)
            {
                StickerItem.ItemData itemData = new StickerItem.ItemData();
                itemData.redeemer = r;

                bool ownedComplete = false;
                foreach (EB.Sparx.RedeemerItem o in owned)
                {
                    // Stickers are matched by their Data string, not by object identity.
                    if (o.Data == r.Data)
                    {
                        ownedComplete = true;

                        // check if sticker is seen or not
                        if (seen.Contains(o.Data))
                        {
                            itemData.newSticker = false;
                        }
                        else
                        {
                            itemData.newSticker = true;
                        }

                        // Stickers from a set that is already bought and used are never marked
                        // new.
                        if (StickerUtils.IsStickerSetBoughtAndUsed(data.StickerSet.gsStickerSet))
                        {
                            itemData.newSticker = false;
                        }

                        break;
                    }
                }

                // Unowned stickers keep the default newSticker value of the item data.
                itemData.owned = ownedComplete;

                _stickerItemDataList.Add(itemData);
            }

            // Apply item data to Sticker scrollview
            _stickerScrollView.itemData = _stickerItemDataList;

            // Element assignment.
            _stickerScrollView.assignItemData = EB.SafeAction.Wrap<GameObjectItemPool.Item>(this, HandleStickerItemDataAssignment);

            // Initialize the DynamicScroll scrollview.
            _scrollViewReady = false;
            _stickerScrollView.Initialize(() =>
            {
                _scrollViewReady = true;
            });
        }
    }

    /// <summary>
    /// Updates the sticker set select status.
    /// </summary>
    /// <param name="item">Item.</param>
    /// <param name="data">Data.</param>
    private void UpdateStickerSetSelectStatus(StickerSetItem item, StickerSetItem.ItemData data)
    {
        // disable other items if needed
        foreach (StickerSetItem i in _stickerSetItemCache)
        {
            bool selected = false;
            foreach (StickerSetItem.ItemData selectedData in _selectedStickerSets)
            {
                if (null != i.itemData.StickerSet)
                {
                    if (selectedData.StickerSet == i.itemData.StickerSet)
                    {
                        selected = true;
                        break;
                    }
                }
            }

            i.SetSelected(selected);
        }
    }

    /// <summary>
    /// Creates the sticker set list.
    /// </summary>
    /// <returns>The sticker set list.</returns>
    private List<StickerSet> CreateStickerSetList()
    {
        List<StickerSet> sets = new List<StickerSet>();

        // generate sticker sets, and add item to list
        foreach (EB.Sparx.GameStoreItem item in stickSets)
        {
            StickerSet child = new StickerSet(item);
            sets.Add(child);
        }

        return sets;
    }

    /// <summary>
    /// Adjusts the scroll view for width.
    /// </summary>
    private void AdjustScrollViewForWidth()
    {
        if (null != _stickerPanel && null != _stickerScrollView)
        {
            Vector2 ngui = UIResolutionManager.Instance.GetNGUISpaceDimensions();

            // Adjust the sticker panel
            DynamicScrollView.AlignmentInfo alignmentInfo = _stickerScrollView.scrollViewAlignmentInfo;
            // The sticker panel takes the screen width left over beside the set panel; e.g. 1920
            // wide minus a 600 set panel leaves 1320.
            float clipWidth = ngui.x - _stickerSetPanel.baseClipRegion.z;
            // The scroll view is centred in that leftover width: 1320 / 2 + 600 = 1260.
            float xOffsetForStickers = (int)(clipWidth / 2) + _stickerSetPanel.baseClipRegion.z;

            Vector3 stickerScrollPos = _stickerScrollView.transform.localPosition;
            _stickerScrollView.transform.localPosition = new Vector3(xOffsetForStickers, stickerScrollPos.y, stickerScrollPos.z);
            Vector4 clipRegion = _stickerPanel.baseClipRegion;
            clipRegion.z = clipWidth;
            _stickerPanel.baseClipRegion = clipRegion;
            // Whole items only; 1320 / 228 gives 5 per line.
            alignmentInfo.maxItemsPerLine = Mathf.FloorToInt(clipRegion.z / stickerItemWidth);
            _stickerScrollView.scrollViewAlignmentInfo = alignmentInfo;

            // Adjust the banner
            Vector3 stickerBannerPos = gameObject.transform.InverseTransformPoint(_stickerScrollView.gameObject.transform.position);

            Vector3 bannerPos = _bannerGO.transform.localPosition;
            bannerPos.x = stickerBannerPos.x;
            _bannerGO.transform.localPosition = bannerPos;

            if (null != _bannerBackground)
            {
                // The banner spans exactly the full items per line, e.g. 5 × 228 = 1140, not the
                // whole clip width.
                _bannerBackground.width = stickerItemWidth * alignmentInfo.maxItemsPerLine;
            }
        }
    }

    /// <summary>
    /// Handles the sticker item data assignment.
    /// </summary>
    /// <param name="item">Item.</param>
    private void HandleStickerItemDataAssignment(GameObjectItemPool.Item item)
    {
        // Fetch new item from cache or create new one
        StickerItem scrollItem;
        // Items are keyed by pooled GameObject so DetermineItemsInScrollView can test each one's
        // on-screen position.
        if (_stickerItemCache.ContainsKey(item.gameObject))
        {
            scrollItem = _stickerItemCache[item.gameObject];
        }
        else
        {
            scrollItem = EB.Util.FindComponent<StickerItem>(item.gameObject);
            _stickerItemCache[item.gameObject] = scrollItem;
        }

        // initialize controller for item
        scrollItem = EB.Util.FindComponent<StickerItem>(item.gameObject);

        // assign data to controller
        StickerItem.ItemData itemData = item.data as StickerItem.ItemData;
        scrollItem.SetData(itemData);

        scrollItem.onClickCallback = EB.SafeAction.Wrap(this, () =>
        {
            OnStickerClicked(itemData);
        });
    }

    /// <summary>
    /// Raises the back clicked event.
    /// </summary>
    public override void OnBackClicked()
    {
        // Run on a global runner rather than this window, so the exit keeps going while this
        // window closes.
        EB.Coroutines.Run(ExitScreen());
    }

    /// <summary>
    /// IEnumerator used to time closing this window and opening the collections window
    /// </summary>
    /// <returns>IEnumerator</returns>
    private IEnumerator ExitScreen()
    {
        // Show full screen blocker
        bool waitingForFSB = true;
        // Waits for the blocker to cover the screen before closing windows underneath it.
        FullScreenBlocker.Show(0.3f, EB.SafeAction.Wrap(this, () => { waitingForFSB = false; }));
        while (waitingForFSB)
        {
            yield return null;

            if (null == this)
            {
                yield break;
            }
        }

        // Close top bar overlay for custom one and re-enable the topbar
        WindowManager.Instance.Close(FastWindowLayer.Overlay, "CollectionsTopBarOverlay");

        // Close the collections background
        WindowManager.WindowInfo collectionsBackground = WindowManager.Instance.GetWindow(FastWindowLayer.Background, "CollectionsBackground");
        // False when no background is open, so the loop below only waits for this screen.
        bool waitingForCollectionsBG = false;
        if (null != collectionsBackground)
        {
            waitingForCollectionsBG = true;
            collectionsBackground.AddListenerOnce(WindowManager.WindowInfo.Event.Closed,
                EB.SafeAction.Wrap<WindowManager.WindowInfo>(this, (obj) => { waitingForCollectionsBG = false; }));
            WindowManager.Instance.Close(FastWindowLayer.Background, "CollectionsBackground");
        }

        // Close the collections screen
        bool waitingForCollectionsScreen = true;
        // The listener is added before base.OnBackClicked so the Closed event cannot be missed.
        windowInfo.AddListenerOnce(WindowManager.WindowInfo.Event.Closed,
            EB.SafeAction.Wrap<WindowManager.WindowInfo>(this, (obj) => { waitingForCollectionsScreen = false; }));

        base.OnBackClicked();

        while (waitingForCollectionsBG || waitingForCollectionsScreen)
        {
            if (null == this)
            {
                yield break;
            }
            yield return null;
        }

        // Hide full screen blocker
        FullScreenBlocker.Hide();

        base.CloseWindow();

        yield break;
    }

    /// <summary>
    /// Teardowns the window.
    /// </summary>
    protected override void TeardownWindow()
    {
        // The normal top bar is reopened only when returning to the garage with no gacha screen,
        // no reveal screen and no top bar overlay already present.
        if (WindowManager.Instance.IsInStack(FastWindowLayer.Screen, "Garage_Screen") &&
            false == WindowManager.Instance.IsInStack(FastWindowLayer.Screen, "Gacha_Screen") &&
            false == WindowManager.Instance.IsInStack(FastWindowLayer.Background, "GachaRevealDrag_Screen") &&
            false == WindowManager.Instance.IsInStack(FastWindowLayer.Overlay, "TopBar_Overlay") &&
            false == WindowManager.Instance.IsInStack(FastWindowLayer.Overlay, "CollectionsTopBarOverlay"))
        {
            WindowManager.Instance.Open(FastWindowLayer.Overlay, "TopBar_Overlay");
        }

        // Call base
        base.TeardownWindow();
    }

    /// <summary>
    /// Sets up Banner data.
    /// </summary>
    /// <param name="data">Data.</param>
    private void SetBannerData(StickerSetItem.ItemData data)
    {
        if (null != data && null != data.StickerSet)
        {
            //Set title
            if (_setNameText != null)
            {
                // Assumes gsStickerSet is not null; only data and StickerSet are checked above.
                _setNameText.text = data.StickerSet.gsStickerSet.Title;
            }

            //Set description
            if (_description != null)
            {
                EB.Sparx.RedeemerItem prize = StickerUtils.GetPrize(data.StickerSet.gsStickerSet);
                string texturePath = EB.Sparx.Hub.Instance.RedeemerManager.GetTextureName(prize);

                _description.text = EB.Sparx.Hub.Instance.RedeemerManager.GetDescription(prize);
            }

            //Set progress
            if (_ProgressText != null)
            {
                _ProgressText.text = data.StickerSet.OwnedQuantity.ToString() + "/" + data.StickerSet.StickerQuantity.ToString();
            }
            if (_PercentageText != null)
            {
                // Shown as a rounded whole percent: 2 of 3 gives 66.67, displayed as 67%.
                float percentageCompleted = (float)data.StickerSet.OwnedQuantity / (float)data.StickerSet.StickerQuantity * 100;
                _PercentageText.text = (Mathf.RoundToInt(percentageCompleted)).ToString() + "%";
            }

            //Set slider
            if (_uiSlider != null)
            {
                _uiSlider.value = data.StickerSet.PercentageComplete;
            }

            //Set prize texture
            if (_texture != null)
            {
                EB.Sparx.RedeemerItem prize = StickerUtils.GetPrize(data.StickerSet.gsStickerSet);
                // A prize with no texture path leaves the texture in its previous state; only a
                // null prize hides it.
                if (prize != null)
                {
                    string texturePath = EB.Sparx.Hub.Instance.RedeemerManager.GetTextureName(prize);
                    if (false == string.IsNullOrEmpty(texturePath))
                    {
                        _texture.baseTexturePath = texturePath;
                        _texture.gameObject.SetActive(true);
                    }
                }
                else
                {
                    _texture.gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Called when progress bar changes, and hides the fore sprite if needed.
    /// </summary>
    private void OnProgressBarChange()
    {
        if (null != _uiSlider)
        {
            // An empty bar hides the foreground sprite.
            if (_uiSlider.value > 0)
            {
                _progressBarFore.alpha = 1;
            }
            else
            {
                _progressBarFore.alpha = 0;
            }
        }
    }

    /// <summary>
    /// Springs to the sticker.
    /// </summary>
    /// <returns>The to sticker.</returns>
    /// <param name="stickerRedeemer">Sticker redeemer.</param>
    private IEnumerator SpringToSticker(EB.Sparx.RedeemerItem stickerRedeemer)
    {
        // wait until scrollview is ready
        while (false == _scrollViewReady)
        {
            if (null == this)
            {
                yield break;
            }
            yield return null;
        }

        // Checked after the wait so the scroll view is ready before returning.
        if (stickerRedeemer == null)
        {
            yield break;
        }

        // determine what row this sticker is at
        int index = 0;
        List<EB.Sparx.RedeemerItem> stickersList = StickerUtils.GetStickers(_currentSelectedSet.gsStickerSet);
        foreach (EB.Sparx.RedeemerItem redeemer in stickersList)
        {
            // If no sticker matches, index ends at the list length and the view scrolls toward the
            // end.
            if (redeemer.Data == stickerRedeemer.Data)
            {
                break;
            }
            index++;
        }

        // Align with center of panel
        DynamicScrollView.AlignmentInfo alignInfo = _stickerScrollView.scrollViewAlignmentInfo;
        // Row of the sticker; with 5 per line, index 12 is row 2.
        int row = (int)((float)index / alignInfo.maxItemsPerLine);

        Vector3 pos = _stickerScrollView.gameObject.transform.localPosition;

        // Wait until things are stable before checking. This is required to prevent a scrollview sync issue.
        yield return null;

        bool done = false;
        // The first three rows are visible without scrolling; row 5 moves up 168 × 3 + 40 = 544.
        if (row > 2)
        {
            pos.y += (168 * (row - 2)) + 40;

            SpringPanel p = SpringPanel.Begin(_stickerScrollView.gameObject, pos, 6.0f);
            p.onFinished = () =>
            {
                done = true;
            };
        }
        else
        {
            done = true;
        }

        while (false == done)
        {
            // still not ready, wait some more
            yield return null;
        }

        // clear init info target to prevent popping in next time.
        _initInfo = null;

        yield break;
    }

    /// <summary>
    /// Springs the to set.
    /// </summary>
    /// <returns>The to set.</returns>
    /// <param name="gameStoreStickerSet">Game store sticker set.</param>
    private IEnumerator SpringToSet(EB.Sparx.GameStoreItem gameStoreStickerSet)
    {
        bool done = false;
        int index = 0;
        StickerSetItem.ItemData set = null;
        StickerSetItem item = null;
        for (int i = 0; i < _allStickerSetItemsData.Count; i++)
        {
            // Matched by Name; if several match the last wins, and if none match the first set
            // is selected instead.
            if (_allStickerSetItemsData[i].StickerSet.gsStickerSet.Name == gameStoreStickerSet.Name)
            {
                set = _allStickerSetItemsData[i];
                index = i;
            }
        }

        if (null == set)
        {
            if (_allStickerSetItemsData.Count > 0 && _stickerSetItemCache.Count > 0)
            {
                OnStickerSetClicked(_stickerSetItemCache[0], _allStickerSetItemsData[0], true);
            }
            yield break;
        }

        Vector3 pos = _stickerSetScrollView.gameObject.transform.localPosition;

        // The first four sets are visible; index 6 scrolls by 162 × 3 = 486.
        if (index >= 4)
        {
            pos.y += (162 * (index - 3));
            SpringPanel p = SpringPanel.Begin(_stickerSetScrollView.gameObject, pos, 8.0f);
            p.onFinished = () =>
            {
                foreach (StickerSetItem kvp in _stickerSetItemCache)
                {
                    if (kvp.itemData.StickerSet.gsStickerSet == set.StickerSet.gsStickerSet)
                    {
                        // Selection happens only after the spring ends so the chosen pooled item
                        // is on screen and bound.
                        OnStickerSetClicked(kvp, set);
                    }
                }

                done = true;
            };
        }
        else
        {
            foreach (StickerSetItem kvp in _stickerSetItemCache)
            {
                if (kvp.itemData.StickerSet.gsStickerSet == set.StickerSet.gsStickerSet)
                {
                    OnStickerSetClicked(kvp, set);
                }
            }

            done = true;
        }

        while (false == done)
        {
            // still not done, wait some more
            if (null == this)
            {
                yield break;
            }
            yield return null;
        }

        // The sticker target is used only after its set has been selected, because SpringToSticker
        // reads _currentSelectedSet.
        if (null != _initInfo && _initInfo.targetSticker != null)
        {
            yield return StartCoroutine(SpringToSticker(_initInfo.targetSticker));
        }

        yield break;
    }

    /// <summary>
    /// Determines the items in scroll view.
    /// </summary>
    private void DetermineItemsInScrollView()
    {
        float delayFactor = 0.0f;

        bool needToAnimate = false;

        HashSet<StickerItem> animatedItems = new HashSet<StickerItem>();
        foreach (KeyValuePair<UnityEngine.GameObject, StickerItem> kvp in _stickerItemCache)
        {
            if (null != kvp.Key)
            {
                // Only visible new stickers are counted for the completion wait, but every new
                // sticker gets a delay.
                bool isVisble = _stickerPanel.IsVisible(kvp.Key.transform.position);
                if (true == isVisble && true == kvp.Value.itemData.newSticker)
                {
                    needToAnimate = true;
                    animatedItems.Add(kvp.Value);
                }

                if (kvp.Value.itemData.newSticker)
                {
                    kvp.Value.itemData.animationDelay = delayFactor;
                    // Delays step by 0.2 in cache order: 0, 0.2, 0.4 and so on.
                    delayFactor += 0.2f;
                }
            }
        }

        int animationCounter = animatedItems.Count;
        int count = 0;

        // Basically wait until all sticker items have completed animating. 
        foreach (StickerItem child in animatedItems)
        {
            child.doneAnimation = () =>
            {
                count++;

                // All visible animated stickers must report done before a pending claim may run.
                if(count == animationCounter)
                {
                    _animationsDone = true;
                }
            };
        }

        if (false == needToAnimate)
        {
            // With nothing to animate a pending claim can run at once.
            _animationsDone = true;

            // None need animating but there maybe one that spings to
            foreach (StickerItem.ItemData child in _stickerItemDataList)
            {
                if (child.newSticker)
                {
                    // Scrolls to the first new sticker in set order when none of the new ones are
                    // visible.
                    StartCoroutine(SpringToSticker(child.redeemer));
                    break;
                }
            }
        }
    }
}
