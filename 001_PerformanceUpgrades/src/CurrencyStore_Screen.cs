/*
 * Runs the hard-currency store window. On setup it hides the top bar overlay and the game camera,
 * gathers every payout that is both shown and valid, and instantiates one CurrencyPackage per
 * payout under the table, all sharing one bonus redeemer list. Purchases started from the packages
 * come back as broadcast events. On success a post-purchase popup opens, and its callback either
 * rebuilds the table or, if cars were added while the window was open, hands over to the car
 * reveal screen and closes. TeardownWindow undoes what setup changed, guided by flags set along
 * the way.
 */
using System.Collections.Generic;
using EB;
using EB.Sparx;
using UnityEngine;

public class CurrencyStore_Screen : Window
{
    private UITable mTable;
    private UIPanel mTablePanel;
    private List<IAP.Item> mAllPackageData;
    private List<CurrencyPackage> mPackageCache;
    
    /// <summary>
    /// Amounts cached by RefreshCurrency. The post-purchase popup receives these cached values, not
    /// amounts read at purchase time.
    /// </summary>
    private long mCachedHC = 0;
    private long mCachedSC = 0;
    private long mCachedUP = 0;
    private UILabel mSCLabel;
    private UILabel mHCLabel;
    private AlignUIElements mSCAlign;
    private AlignUIElements mHCAlign;

    private List<RedeemerItem> mBonusRedeemers;
    
    public GameObject CurrencyPackagePrefab;

    /// <summary>
    /// Car IDs gathered through OnCarAdded while the window is open, without duplicates. A
    /// non-empty list sends the post-purchase flow to the reveal screen.
    /// </summary>
    private List<string> _newCarIDs;
    /// <summary>
    /// Set when setup closed the top bar, so teardown reopens it. The reveal path clears it so the
    /// top bar stays closed.
    /// </summary>
    private bool _closedTopBar = false;
    /// <summary>
    /// Set on the reveal path so teardown leaves the black blocker up instead of fading it out.
    /// </summary>
    private bool _skipFade = false;
    private bool _reenableGameCameraOnExit = false;

    protected override void SetupWindow()
    {
        base.SetupWindow();

        // Closes the top bar only if it is in the overlay stack, and records that so teardown
        // reopens only what this window closed.
        if (WindowManager.Instance.IsInStack(FastWindowLayer.Overlay, "TopBar_Overlay"))
        {
            WindowManager.Instance.Close(FastWindowLayer.Overlay, "TopBar_Overlay");
            _closedTopBar = true;
        }
        else
        {
            _closedTopBar = false;
        }

        // These lists must exist before InitializeTable, because building the table fills
        // mBonusRedeemers and mPackageCache.
        mBonusRedeemers = new List<RedeemerItem>();
        mPackageCache = new List<CurrencyPackage>();
        _newCarIDs = new List<string>();
        InitializeTable();

        UIUtils.SetLabelContents(this.gameObject, "ScreenTitleLabel", "ID_UI_STORE_CURRENCY_TITLE");
        UIUtils.SetLabelContents(this.gameObject, "ScreenDescriptionLabel", "ID_UI_STORE_CURRENCY_DESC");

        GameObject sc = Util.GetObjectExactMatch(this.gameObject, "CurrencyDisplaySoft");
        mSCLabel = Util.FindComponent<UILabel>(sc);
        mSCAlign = Util.FindComponent<AlignUIElements>(sc);

        GameObject hc = Util.GetObjectExactMatch(this.gameObject, "CurrencyDisplayHard");
        mHCLabel = Util.FindComponent<UILabel>(hc);
        mHCAlign = Util.FindComponent<AlignUIElements>(hc);

        GameObject button = Util.GetObjectExactMatch(this.gameObject, "ScreenBackButton");
        GameObject buttonCollider = Util.FindComponent<BoxCollider>(button).gameObject;
        // += adds to any existing handlers. The window closes only after the blocker has faded in
        // over 0.1 seconds.
        UIEventListener.Get(buttonCollider).onClick += (GameObject go) => {
            FullScreenBlocker.Show(0.1f, SafeAction.Wrap(this, () => {
                CloseWindow();
            }));
        };

        // Unsubscribed in TeardownWindow; without that, the manager would keep calling into this
        // window after it is gone.
        OwnedCarsManager.Instance.OnCarAdded += OnCarAdded;

        RefreshCurrency();

        // Remembered so that teardown turns the game camera back on only if this window turned it
        // off.
        if (FastUtils.IsCameraActive())
        {
            FastUtils.ActivateGameCamera(false);
            _reenableGameCameraOnExit = true;
        }
    }

    protected override void OnIntroTransitionComplete()
    {
        // The background and screen layers are disabled only after the intro completes and are
        // re-enabled when the outro begins, so they stay on during both transitions.
        WindowManager.Instance.SetLayerEnabled(FastWindowLayer.Background, false, windowInfo.name);
        WindowManager.Instance.SetLayerEnabled(FastWindowLayer.Screen, false, windowInfo.name);

        base.OnIntroTransitionComplete();
    }

    protected override void OnOutroTransitionBegin()
    {
        WindowManager.Instance.SetLayerEnabled(FastWindowLayer.Background, true, windowInfo.name);
        WindowManager.Instance.SetLayerEnabled(FastWindowLayer.Screen, true, windowInfo.name);

        base.OnOutroTransitionBegin();
    }

    protected override void TeardownWindow()
    {
        // Teardown reverses setup: the camera goes back on, the blocker fades unless _skipFade is
        // set, the event is unsubscribed, and the top bar is reopened after base teardown if this
        // window closed it.
        if (_reenableGameCameraOnExit)
        {
            FastUtils.ActivateGameCamera(true);
        }

        if (!_skipFade)
        {
            FullScreenBlocker.Hide(0.15f);
        }

        OwnedCarsManager.Instance.OnCarAdded -= OnCarAdded;

        base.TeardownWindow();

        if (_closedTopBar)
        {
            WindowManager.Instance.Open(FastWindowLayer.Overlay, "TopBar_Overlay");
        }
    }

    protected override void WindowReady()
    {
        LoadingScreenManager.Instance.HideLoadingScreen("LoadingScene", null);
        FullScreenBlocker.Hide(0.25f);

        base.WindowReady();
    }

    public override void OnBackClicked()
    {
        FullScreenBlocker.Show(0.1f, SafeAction.Wrap(this, () => {
            base.OnBackClicked();
        }));
    }

    private void InitializeTable()
    {
        GameObject table = Util.GetObjectExactMatch(this.gameObject, "Table");
        mTable = Util.FindComponent<UITable>(table);
        mTablePanel = Util.FindComponent<UIPanel>(table);

        CreateTableItems();
    }

    private void CreateTableItems(EB.Action callback = null)
    {
        mAllPackageData = GetPackageData();

        GameObject table = Util.GetObjectExactMatch(this.gameObject, "Table");

        if (CurrencyPackagePrefab != null)
        {
            for (int i = 0; i < mAllPackageData.Count; i++)
            {
                GameObject newPackage = NGUITools.AddChild(table, CurrencyPackagePrefab);
                CurrencyPackage packageComp = Util.FindComponent<CurrencyPackage>(newPackage);
                // Every package receives the same mBonusRedeemers list object, which
                // GetPackageData has just refilled.
                packageComp.SetData(mAllPackageData[i], mBonusRedeemers, SafeAction.Wrap(this, PackageExpirationHandler));
                mPackageCache.Add(packageComp);

                List<UIPanel> panels = Util.FindNestedComponents<UIPanel>(newPackage);
                // Offsets nested panel depths by the table panel's depth. For example, with the
                // table at depth 10, a package panel at depth 2 becomes 12, which keeps package
                // panels ordered relative to the table panel.
                for (int j = 0; j < panels.Count; j++)
                {
                    panels[j].depth = panels[j].depth + mTablePanel.depth;
                }
            }
        }

        // Asks NGUI to reposition the table on its next update and refreshes the panel, so the new
        // children are laid out and drawn.
        mTable.repositionNow = true;
        mTablePanel.Refresh();

        if (callback != null)
        {
            callback();
        }
    }

    /// <summary>
    /// Refills mBonusRedeemers as a side effect, so bonus items are current each time the table is
    /// rebuilt. Payouts not marked both show and valid are skipped.
    /// </summary>
    private List<IAP.Item> GetPackageData()
    {
        List<IAP.Item> data = new List<IAP.Item>();

        Hub hub = Hub.Instance;

        //get all of the bonus Redeemers
        mBonusRedeemers.Clear();
        if (hub.PaymentsManager.BonusItems != null)
        {
            mBonusRedeemers.AddRange(hub.PaymentsManager.BonusItems);
        }

        foreach (var offer in hub.PaymentsManager.Payouts)
        {
            if (offer.show && offer.valid)
            {
                data.Add(offer);
            }
        }
        return data;
    }

    public override void HandleBroadcastEvent(string eventName, object parameter)
    {
        base.HandleBroadcastEvent(eventName, parameter);

        // Success and failure need a non-null parameter, cast to IAP.Item or string. Cancel needs
        // none. Each handler removes the ServerTransaction blocker that the purchase bar added.
        if (eventName == "OnOfferPurchaseSuceeded" && parameter != null)
        {
            OnOfferPurchaseSuceeded((IAP.Item)parameter);
        }
        else if (eventName == "OnOfferPurchaseFailed" && parameter != null)
        {
            OnOfferPurchaseFailed((string)parameter);
        }
        else if (eventName == "OnOfferPurchaseCanceled")
        {
            OnOfferPurchaseCanceled();
        }
    }

    private void OnOfferPurchaseSuceeded(IAP.Item item)
    {
        BusyBlockerManager.Instance.RemoveBlocker(FastBlockerFlag.ServerTransaction);

        WindowManager.WindowInitInfo init = new WindowManager.WindowInitInfo();

        //everything in one list for the popup
        List<RedeemerItem> totalRedeemers = new List<RedeemerItem>();
        // The popup list starts with the hard-currency payout, followed by the item's own
        // redeemers and then the shared bonus redeemers.
        totalRedeemers.Add(new RedeemerItem("res", "hc", item.value));
        totalRedeemers.AddRange(item.redeemers);

        bool hasPrepackedRedeemer = false;
        // Checks the store item behind each inventory redeemer for a car-type reward; one match is
        // enough to set the flag.
        foreach (RedeemerItem redeemer in item.redeemers)
        {
            if (redeemer.Type == "inv")
            {
                GameStoreItem gameStoreItem = Hub.Instance.GameStoreManager.GetItem(redeemer.Data);
                foreach (RedeemerItem gamestoreRedeemer in gameStoreItem.Redeemers)
                {
                    if (gamestoreRedeemer.Type == "vucar" || gamestoreRedeemer.Type == "car" || gamestoreRedeemer.Type == "storyvucar")
                    {
                        hasPrepackedRedeemer = true;
                        break;
                    }
                }
            }
        }

        // If such a car reward arrives while the gacha reveal screen is in the stack, windows are
        // told to clear the matinee stage.
        if (hasPrepackedRedeemer && WindowManager.Instance.IsInStack(FastWindowLayer.Screen, "GachaReveal_Screen"))
        {
            WindowManager.Instance.BroadcastToWindows("ClearMatineeStage");
        }

        if (mBonusRedeemers != null)
        {
            totalRedeemers.AddRange(mBonusRedeemers);
        }

        PostPurchase_Popup.InitInfo popupData = new PostPurchase_Popup.InitInfo(mCachedHC, mCachedSC, mCachedUP, totalRedeemers);
        init.data = popupData;
        // The callback passed to Open chooses between the reveal flow and rebuilding the table.
        WindowManager.Instance.Open(FastWindowLayer.OverPopup, "PostPurchase_Popup", init, SafeAction.Wrap(this, (WindowManager.WindowInfo windowInfo) => {

            if (_newCarIDs.Count > 0)
            {
                // Empties the screen, overlay and over-popup layers before the reveal screen is
                // preloaded and opened.
                WindowManager.Instance.CloseAll(FastWindowLayer.Screen);
                WindowManager.Instance.CloseAll(FastWindowLayer.Overlay);
                WindowManager.Instance.CloseAll(FastWindowLayer.OverPopup);

                // FTUE HACK: Close the Offers_Popup            
                WindowManager.Instance.Close(FastWindowLayer.Popup, "Offers_Popup");

                WindowManager.Instance.PreloadWindow(FastWindowLayer.Screen, "CollectionsRevealScreen", SafeAction.Wrap(this, () => {
                    CollectionsRevealScreen.InitInfo CRinfo = new CollectionsRevealScreen.InitInfo();
                    // A copy is passed because _newCarIDs is cleared before this window closes.
                    CRinfo.CarIds = new List<string>(_newCarIDs); 
                    CRinfo.CloseContext = CollectionsRevealScreen.CloseContext.ReturnToGarage;
                    CRinfo.HideFaderOnStart = true;
                    WindowManager.WindowInitInfo init2 = new WindowManager.WindowInitInfo();
                    init2.data = CRinfo;
                    init2.sourceName = "CollectionsRevealScreen";
                    WindowManager.WindowInfo collectionsWindowInfo = WindowManager.Instance.Open(FastWindowLayer.Screen, "CollectionsRevealScreen", init2, null);
                    collectionsWindowInfo.AddListenerOnce(WindowManager.WindowInfo.Event.CLOSED, SafeAction.Wrap(this, (WindowManager.WindowInfo obj) =>
                    {
                        FullScreenBlocker.SetColor(Color.black);
                        FullScreenBlocker.Show(0.1f, SafeAction.Wrap(this, () =>
                        {
                            // Clearing _closedTopBar stops teardown from reopening the top bar,
                            // and _skipFade keeps the black blocker shown through the close.
                            _closedTopBar = false;
                            _skipFade = true;
                            _newCarIDs.Clear();

                            CloseWindow();
                        }));
                    }));
                }));
            }
            else
            {
                // With no new cars the window stays open: the currency labels refresh, and the
                // table is destroyed and rebuilt from the current payouts.
                RefreshCurrency();
                ClearTable();
                CreateTableItems(BlockingUiAction.Wrap(this, FastBlockerFlag.ServerTransaction, () =>
                {
                }));
            }
        }));
    }

    private void OnOfferPurchaseFailed(string error)
    {
        BusyBlockerManager.Instance.RemoveBlocker(FastBlockerFlag.ServerTransaction);
        // The table is cleared right after the error popup opens and is rebuilt only when the
        // popup's button callback runs.
        Generic_Popup.Open("ID_UI_ERROR_TITLE", error, true, new string[] { "ID_UI_OK" }, SafeAction.Wrap(this, (int val) =>
        {
            CreateTableItems();
        }));
        ClearTable();
    }

    private void OnOfferPurchaseCanceled()
    {
        BusyBlockerManager.Instance.RemoveBlocker(FastBlockerFlag.ServerTransaction);
    }

    /// <summary>
    /// Reads hc, sc and up, but only hc and sc have labels here. Each label and alignment is
    /// updated only if it was found.
    /// </summary>
    private void RefreshCurrency()
    {
        mCachedHC = Hub.Instance.ResourcesManager.GetAmount("hc");
        mCachedSC = Hub.Instance.ResourcesManager.GetAmount("sc");        
        mCachedUP = Hub.Instance.ResourcesManager.GetAmount("up");

        if (mHCLabel != null)
        {
            mHCLabel.text = mCachedHC.ToString();
        }
        if (mHCAlign != null)
        {
            mHCAlign.Reposition();
        }

        if (mSCLabel != null)
        {
            mSCLabel.text = mCachedSC.ToString();
        }
        if (mSCAlign != null)
        {
            mSCAlign.Reposition();
        }
    }

    private void PackageExpirationHandler()
    {
        //reposition the table when any package expires
        mTable.Reposition();
    }

    /// <summary>
    /// Walks the children from the end. Each one is reparented to the window before Destroy,
    /// because Unity destroys objects at the end of the frame; this takes the object out of the
    /// table at once. The list is then emptied.
    /// </summary>
    private void ClearTable()
    {
        if (mTable != null && mTable.children != null)
        {
            for (int i = mTable.children.Count - 1; i >= 0; --i)
            {
                var c = mTable.children[i];
                if (c != null)
                {
                    c.parent = this.transform;
                    GameObject.Destroy(c.gameObject);
                }
            }

            mTable.children.Clear();
        }
    }

    /// <summary>
    /// Each car ID is stored once, even if the event repeats for it.
    /// </summary>
    private void OnCarAdded(OwnedCarsManager.CarRecord newCarRecord)
    {
        string carID = newCarRecord.carId;
        if (!_newCarIDs.Contains(carID))
        {
            _newCarIDs.Add(carID);
        }
    }
}
