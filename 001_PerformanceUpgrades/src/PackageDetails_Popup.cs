/*
 * Popup window that lists the contents of one purchasable package. SetupWindow reads the package
 * and its bonus redeemers from the window's init data, fills the title, description and banners,
 * and wires the purchase bar and the background tap so that both close the window. GetItemData
 * turns the package into rows, starting with its hard currency value, and merges duplicate
 * verified redeemers. The dynamic scroll view binds pooled row objects to those rows through
 * HandleDataAssignment. A coroutine marks the window ready only after a first row has been bound
 * and every bound row's texture has loaded.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using EB.Sparx;
using static EB.IAP;
using EB;

public class PackageDetails_Popup : Window
{
    /// <summary>
    /// Init data expected by the popup; any other object passed as init data makes SetupWindow log
    /// an error and close.
    /// </summary>
    public class ItemData
    {
        public EB.IAP.Item PayoutItem;
        public List<EB.Sparx.RedeemerItem> BonusRedeemrs;

        public ItemData(EB.IAP.Item item, List<EB.Sparx.RedeemerItem> bonusRedeemers)
        {
            this.PayoutItem = item;
            this.BonusRedeemrs = bonusRedeemers;
        }
    }

    private UIPanel mScrollViewPanel;
    private DynamicScrollView mDynamicScrollView;
    private List<PackageDetail.ItemData> mPackageItemData  =null;
    private bool mScrollViewDataReady = false;

    /// <summary>
    /// Maps each pooled row object to its PackageDetail, so the component lookup and the panel
    /// depth offset happen once per object.
    /// </summary>
    private Dictionary<GameObject, PackageDetail> mDetailCache = null;
    /// <summary>
    /// Redeemer-to-row map used to merge duplicates. It is filled by GetItemData and must be
    /// created before that call.
    /// </summary>
    private Dictionary<EB.Sparx.RedeemerItem, PackageDetail.ItemData> mRedeemerCache;

    private Item mItem;
    private ItemData mItemData;

    protected override void SetupWindow()
    {
        base.SetupWindow();

        if (this.windowInfo.initData != null && this.windowInfo.initData.data != null)
        {
            object data = this.windowInfo.initData.data;
            mItemData = data as ItemData;
        }

        if (mItemData != null)
        {
            mItem = mItemData.PayoutItem;
            PackagePurchaseBar purchaseBar = EB.Util.FindComponentUnder<PackagePurchaseBar>(this.gameObject, "PackagePurchaseBar");
            // Closing after the purchase bar's action is wrapped through EB.SafeAction with this
            // window.
            purchaseBar.SetData(mItem, EB.SafeAction.Wrap(this, () =>
            {
                this.CloseWindow();
            }));

            string bannerText = EB.Dot.String("detail_banner_text", mItem.locStrings, string.Empty);

            EB.UIUtils.SetLabelContents(this.gameObject, "ProductNameLabel", mItem.localizedTitle);
            EB.UIUtils.SetLabelContents(this.gameObject, "ProductDescLabel", mItem.localizedDesc);
            EB.UIUtils.SetLabelContents(this.gameObject, "DetailBannerLabel", bannerText);    
       
            // Set Texture
            GameObject bannerTexture = EB.Util.GetObjectExactMatch(this.gameObject, "BannerTexture");
            if (bannerTexture != null)
            {
                EB.UIUtils.SetTextureRef(bannerTexture, mItem.detailsImage);
            }

            // Package Banner
            Color bannerColor = EB.Dot.Colour("banner_color", mItem.metadata, Color.white);
            string saleBannerText = EB.Dot.String("banner_text", mItem.locStrings, string.Empty);      

            GameObject saleBanner = EB.Util.GetObjectExactMatch(this.gameObject, "SaleBanner");

            // The sale banner is shown only when the package has banner text, tinted with
            // banner_color (white if none is given); otherwise it is hidden.
            if (!string.IsNullOrEmpty(saleBannerText))
            {
                EB.UIUtils.SetLabelContents(this.gameObject, "BannerLabel", saleBannerText);

                GameObject bannerArt = EB.Util.GetObjectExactMatch(saleBanner, "BannerArt");
                EB.UIUtils.ApplyTints(bannerArt, string.Empty, bannerColor);      
            }
            else if (saleBanner != null)
            {
                NGUITools.SetActive(saleBanner, false);
            }       
            
            mDetailCache = new Dictionary<GameObject, PackageDetail>();
            mRedeemerCache = new Dictionary<EB.Sparx.RedeemerItem, PackageDetail.ItemData>();
            // Both caches are created just above, before GetItemData and the scroll view callbacks
            // read them.
            mPackageItemData = this.GetItemData();
            this.InitializeScrollView();
        }
        else
        {
            EB.Debug.LogError("Bad data passed into PackageDetails_Popup");
            this.CloseWindow();
            // Returning here skips the input catcher wiring below, since the window is already
            // closing.
            return;
        }

        GameObject inputCatcher = EB.Util.GetObjectExactMatch(this.gameObject, "InputCatcher");
        
        GameObject inputCatcherBoxCollider = EB.Util.FindComponent<BoxCollider>(inputCatcher).gameObject;
        UIEventListener.Get(inputCatcherBoxCollider).onClick += (GameObject go) =>
            {
                this.CloseWindow();
            };
    }

    protected override void OnIntroTransitionComplete()
    {
        // Turns the Popup layer off once the intro finishes, passing this window's name, and
        // OnOutroTransitionBegin turns it back on.
        WindowManager.Instance.SetLayerEnabled(FastWindowLayer.Popup, false, this.windowInfo.name);
    }

    protected override void OnOutroTransitionBegin()
    {
        WindowManager.Instance.SetLayerEnabled(FastWindowLayer.Popup, true, this.windowInfo.name);
    }

    private void InitializeScrollView()
    {
        GameObject scrollViewObject = EB.Util.GetObjectExactMatch(this.gameObject, "DynamicScrollView");
        mDynamicScrollView = EB.Util.FindComponent<DynamicScrollView>(scrollViewObject);
        mScrollViewPanel = EB.Util.FindComponent<UIPanel>(scrollViewObject);

        // The item data and the assign callback have to be set before Initialize, which drives
        // HandleDataAssignment for the visible rows.
        mDynamicScrollView.itemData = mPackageItemData;
        mDynamicScrollView.assignItemData = EB.SafeAction.Wrap<GameObjectItemPool.Item>(this, this.HandleDataAssignment);
        mDynamicScrollView.Initialize();

        EB.Coroutines.Run(this.WaitForInitialization());
    }

    /// <summary>
    /// Readiness waits for a first data assignment, then one more frame, then each cached row's
    /// texture in turn. It calls base.WindowReady directly because this class's own WindowReady
    /// override is empty.
    /// </summary>
    private IEnumerator WaitForInitialization()
    {
        while (!mScrollViewDataReady)
        {
            yield return null;
        }

        //Additional frame to ensure scrollview visibility is updated from single frame.
        yield return null;

        foreach (KeyValuePair<GameObject, PackageDetail> cachedItem in mDetailCache)
        {
            while (!cachedItem.Value.IsItemReady())
            {
                yield return null;
            }
        }

        base.WindowReady();
    }

    /// <summary>
    /// Row order: the package's hard currency value first, then the package redeemers, then any
    /// bonus redeemers, with unverified entries dropped. The cash row is never put in
    /// mRedeemerCache, so a matching hc redeemer in the package gets its own row. A repeated
    /// verified redeemer updates the first row built for it instead of adding a new one.
    /// </summary>
    private List<PackageDetail.ItemData> GetItemData()
    {
        List<PackageDetail.ItemData> listData = new List<PackageDetail.ItemData>();       
        
        // Cash
        EB.Sparx.RedeemerItem cashRedeemer = new EB.Sparx.RedeemerItem("res", "hc", mItem.value, null);
        PackageDetail.ItemData cashItemData = new PackageDetail.ItemData(cashRedeemer);
        listData.Add(cashItemData);        
        
        List<EB.Sparx.RedeemerItem> rawRedeemers = new List<EB.Sparx.RedeemerItem>();
        rawRedeemers.AddRange(mItem.redeemers);

        if (mItemData.BonusRedeemrs != null && mItemData.BonusRedeemrs.Count > 0)
        {
            rawRedeemers.AddRange(mItemData.BonusRedeemrs);
        }      

        for (int i = 0; i < rawRedeemers.Count; ++i)
        {
            EB.Sparx.RedeemerItem currentItem = rawRedeemers[i];

            if (PackageDetail.VerifyRedeemer(currentItem))
            {
                if (mRedeemerCache.ContainsKey(currentItem))
                {
                    PackageDetail.ItemData cachedItem = mRedeemerCache[currentItem];
                    cachedItem.UpdateItemDataQuantity(currentItem);
                }
                else
                {
                    PackageDetail.ItemData detailItem = new PackageDetail.ItemData(currentItem);
                    mRedeemerCache[currentItem] = detailItem;
                    listData.Add(detailItem);
                }
            }
        }

        return listData;
    }

    /// <summary>
    /// Runs for each pooled row the scroll view assigns; a row object seen for the first time is
    /// cached and its nested panels are offset by the scroll panel's depth. Doing the offset only
    /// on first sight keeps a reused object from having the depth added again.
    /// </summary>
    private void HandleDataAssignment(GameObjectItemPool.Item item)
    {
        PackageDetail detailBase = null;

        if (mDetailCache.ContainsKey(item.gameObject))
        {
            detailBase = mDetailCache[item.gameObject];         
        }
        else
        {
            detailBase = EB.Util.FindComponent<PackageDetail>(item.gameObject);
            mDetailCache[item.gameObject] = detailBase;

            List<UIPanel> currentPanels = EB.Util.FindNestedComponents<UIPanel>(item.gameObject);

            for (int i = 0; i < currentPanels.Count; i++)
            {
                currentPanels[i].depth += mScrollViewPanel.depth;
            }
        }

        PackageDetail.ItemData highlightData = item.data as PackageDetail.ItemData;
        // Rows here always request a visible quantity with the wide prefab layout.
        detailBase.SetData(highlightData, true, true);        

        mScrollViewPanel.singleFrameUpdate = true; //Ensures the changes to the scrollview are visible to user.
        // Setting this flag releases the first wait loop in WaitForInitialization.
        mScrollViewDataReady = true;
    }

    private bool ConvertBool(int value)
    {
        return value == 0 ? false : true;
    }

    protected override void WindowReady()
    {

    }
}
