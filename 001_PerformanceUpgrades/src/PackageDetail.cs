/*
 * Shows one reward row of a package: it checks which reward entries (redeemers) can be displayed,
 * then fills a detail widget for one entry. FilterRedeemers and VerifyRedeemer are static checks
 * run before any widget exists, and SetData is the per-row entry point. SetData picks a display
 * kind from the redeemer type and data prefix, switches the matching child container on through
 * SetContainerStates, and fills or lazily creates the card for that kind. The created card objects
 * and the cached child lookups stay on the component, so a reused widget only rebinds its data.
 * IsItemReady reports whether the reward texture has finished loading.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using EB;
using EB.Sparx;
using PerformanceUpgrades;


public class PackageDetail : MonoBehaviour
{
    /// <summary>
    /// Display kinds that SetContainerStates maps to child containers; Car turns on both the car
    /// container and the normal widget container.
    /// </summary>
    private enum DetailType
    {
        Normal,
        Gacha,
        Car,
        Part,
        Hurry,
        VU,
    }

    /// <summary>
    /// One displayed row, built from a redeemer; duplicates of the same redeemer are merged into it
    /// through UpdateItemDataQuantity.
    /// </summary>
    public class ItemData
    {
        /// <summary>
        /// How many times the entry is granted. It is shown through the ID_UI_STORE_COUNT label,
        /// and for "res" entries it starts at 1 because the resource size goes to Amount.
        /// </summary>
        public int Quantity = 1;
        public string Name;
        public string TexturePath;
        /// <summary>
        /// Resource size for "res" entries only; it stays 0 for other types, which makes
        /// SetNormalWidgetData blank the RewardAmountLabel.
        /// </summary>
        public int Amount = 0;
        public RedeemerItem Redeemer;

        public ItemData(RedeemerItem item)
        {
            RedeemerManager redMan = Hub.Instance.RedeemerManager;
            Redeemer = item;
            Name = redMan.GetLabel(item);
            TexturePath = redMan.GetTextureName(item);

            // For resources the redeemer quantity is an amount, not a count. For example, res/sc
            // with quantity 500 gives Amount 500 and Quantity 1, while any other type with
            // quantity 3 gives Quantity 3.
            if (item.Type == "res")
            {
                Amount = item.Quantity;
                Quantity = 1;
            }
            else
            {
                Quantity = item.Quantity;
            }
        }

        /// <summary>
        /// Merges a duplicate redeemer into this row and logs an error, without changing anything,
        /// when Redeemer.IsSameItem rejects the item.
        /// </summary>
        public void UpdateItemDataQuantity(RedeemerItem item)
        {
            if (Redeemer.IsSameItem(item))
            {
                // Non-resource counts add up, so 3 plus 2 gives 5. A duplicate resource only bumps
                // Quantity by one and leaves Amount at the first entry's value, so two res/sc 100
                // entries show Amount 100 with a count of 2.
                if (item.Type != "res")
                {
                    this.Quantity += item.Quantity;
                }
                else
                {
                    this.Quantity++;
                }
            }
            else
            {
                EB.Debug.LogError("Tried to add quantity to redeemers that are not the same!");
            }
        }

    }

    public GameObject PartRewardCardPrefab;
    public GameObject SpeedupRewardCardPrefab;
    public GameObject GachaCardPrefab;   
    public GameObject VURewardCardPrefab;
  

    private UITextureRef mTextureRef;
    private UIScalingTextureRef mScalingTextureRef;    
    private ItemData mItem;
    
    /// <summary>
    /// Set only by SetNormalWidgetData for non-car rows that have a texture path; IsItemReady waits
    /// on the texture only when this is true.
    /// </summary>
    private bool mHasTexture;    
    
    private GameObject mNormalWidgetContainer;

    private GameObject mCreatedCardObject;
    private GameObject mPartCardContainer;
    private GameObject mTextureObject;

    private GameObject mGachaContainer;
    private GameObject mCreatedGachaObject;

    private GameObject mCreatedVUObject;
    private GameObject mVUContainer;

    private GameObject mCarContainer;
    private UISprite mCarClassSprite;

    private GameObject mHurryItemContainer;
    private GameObject mHurryItem;

    /// <summary>
    /// Guards CacheComponents in SetData so the child lookups run only while this is false.
    /// </summary>
    private bool mCached; 
    
    /// <summary>
    /// Keeps the order of the input list and drops null entries and any entry that VerifyRedeemer
    /// rejects. An empty input returns an empty list.
    /// </summary>
    public static List<RedeemerItem> FilterRedeemers(List<RedeemerItem> redeemers)
    {
        List<RedeemerItem> filteredList = new List<RedeemerItem>();
        for (int i = 0; i < redeemers.Count; ++i)
        {
            RedeemerItem redeemer = redeemers[i];

            if (redeemer != null && VerifyRedeemer(redeemer))
            {
                filteredList.Add(redeemer);
            }
        }
        return filteredList;
    }

    /// <summary>
    /// Returns true only when the data the row would need can be resolved for the entry's type.
    /// Unknown types fall through to false.
    /// </summary>
    public static bool VerifyRedeemer(RedeemerItem item)
    {
        if (item == null)
        {
            EB.Debug.LogError("Tried to verify a null redeemer!");
            return false;
        }

        switch (item.Type)
        {
            // Car entries need car metadata from CarRedeemerTranslator, or the row could not fill
            // its car labels.
            case "vucar":
            case "car":
                CarDB.CarMetaData metaData = CarRedeemerTranslator.GetCarMetaData(item);
                if (metaData != null)
                {
                    return true;
                }
                else
                {
                    EB.Debug.LogError("Couldn't get car metadata for redeemer {0}", item.ToString());
                    return false;
                }

            case "inv":
                // Hurry items are accepted on the prefix alone.
                if (item.Data.StartsWith("hurry"))
                {
                    return true;
                }
                else if (item.Data.StartsWith("vu_"))
                {
                    // Replace removes every "_item" in the data, not only a trailing one, so
                    // "vu_abc_item" becomes "vu_abc" before the visual upgrade lookup.
                    string carItemName = item.Data.Replace("_item", string.Empty);
                    var push = CarDB.GetVisualUpgradeMetaData(carItemName);
                    return push != null;
                }

                // Any other inventory entry passes if it resolves to upgrade-part data, and
                // otherwise passes only if the game store knows an item with that id.
                InventoryRedeemerTranslator.InventoryRedeemerItemData invItemData = PerformanceUpgradeManager.Instance.ProcessInventoryRedeemer(item);

                if (invItemData != null)
                {
                    return true;
                }
                else
                {
                    GameStoreItem storeItem = Hub.Instance.GameStoreManager.GetItem(item.Data);
                    return storeItem != null ? true : false;
                }
            case "res":
                // Only the hc, sc and up resource ids are shown; anything else is logged and
                // dropped.
                switch (item.Data)
                {
                    case "hc":
                    case "sc":
                    case "up":
                        return true;
                    default:
                        EB.Debug.Log("Unsupported resource type {0}", item.ToString()); 
                        return false;
                }
            case "gs":
                // Gacha entries pass only if a box exists for the token, which CreateGachaCard
                // looks up again when it fills the card.
                EB.Sparx.GachaBox box = Hub.Instance.GachaManager.GetBoxForToken(item.Data);
                return box != null ? true : false;
        }

        return false;
    }

    /// <summary>
    /// Finds the child containers and texture refs by exact name under this object. Any of them may
    /// come back null, and every later use checks for that.
    /// </summary>
    private void CacheComponents()
    {        
        mNormalWidgetContainer = EB.Util.GetObjectExactMatch(this.gameObject, "RegularWidgetContainer");
        mPartCardContainer = EB.Util.GetObjectExactMatch(this.gameObject, "PartRewardCardContainer");
        mHurryItemContainer = EB.Util.GetObjectExactMatch(this.gameObject, "HurryItemContainer");       
        mTextureRef = EB.Util.FindComponent<UITextureRef>(this.gameObject, "RewardTextureRef");
        mScalingTextureRef = EB.Util.FindComponent<UIScalingTextureRef>(this.gameObject, "RewardScalingTexture");
        mGachaContainer = EB.Util.GetObjectExactMatch(this.gameObject, "GachaItemContainer");        
        mCarContainer = EB.Util.GetObjectExactMatch(this.gameObject, "CarWidgetContainer");
        mVUContainer = EB.Util.GetObjectExactMatch(this.gameObject, "VUContainer");
       
        if (mCarContainer != null)
        {
            GameObject classSpriteObject = EB.Util.GetObjectExactMatch(mCarContainer, "ClassSprite");
            if (classSpriteObject != null)
            {
                mCarClassSprite = EB.Util.FindComponent<UISprite>(classSpriteObject);
            }
        }
    }

    public bool IsItemReady()
    {
        // A row with no texture to wait for counts as ready at once. Otherwise it needs the
        // texture ref to exist and report ready, so a missing mTextureRef keeps a textured row not
        // ready.
        return (!mHasTexture || (mTextureRef != null && mTextureRef.IsReady()));
    }

    /// <summary>
    /// Rebinds this widget to a row; it can be called again on the same widget with another row.
    /// The "inv" prefixes and the "gs" type choose a card, and every other type goes to the normal
    /// widget. showQuantity and usesWidePrefab only decide which quantity label is visible.
    /// </summary>
    public void SetData(ItemData data, bool showQuantity = true, bool usesWidePrefab = true)
    {
        if (!mCached)
        {
            CacheComponents();
        }

        mItem = data;
        // Reset on each call so a texture wait left over from the previous row does not carry
        // over.
        mHasTexture = false;
        bool hideQuantity = false;
        // Default count text built from Quantity; it is replaced only for visual upgrade tokens.
        string label = EB.Localizer.Format("ID_UI_STORE_COUNT", mItem.Quantity);
        switch (data.Redeemer.Type)
        {
            case "inv":
                hideQuantity = true;

                if (data.Redeemer.Data.StartsWith("hurry"))
                {
                    this.CreateHurryCard();
                } 
                else if (data.Redeemer.Data.StartsWith("vu_"))
                {
                    this.SetVUData();

                    // 99 is used when no Tuning instance exists. At or above the limit the token
                    // count reads as infinity, so a quantity of 120 against 99 shows
                    // ID_UI_COMMON_INFINITY.
                    int limit = 99;
                    if (Tuning.Instance != null)
                    {
                        limit = Tuning.Instance.VisualUpgradeTokenCountForUnlocked;
                    }

                    if (mItem.Quantity >= limit)
                    {
                        label = "ID_UI_COMMON_INFINITY";
                    }
                }
                else
                {
                    //Creates Upgrade Part Card if exists. Otherwise, invalidate this redeemer.
                    InventoryRedeemerTranslator.InventoryRedeemerItemData invItemData = PerformanceUpgradeManager.Instance.ProcessInventoryRedeemer(data.Redeemer);
                    if (invItemData != null)
                    {
                        this.CreateUpgradePartCard();
                    }
                    else
                    {
                        // Inventory entries with no part data fall back to the normal widget with
                        // isVUCar set, which also turns on the car container and asks
                        // InventoryRedeemerTranslator for car metadata.
                        hideQuantity = false;
                        this.SetNormalWidgetData(true);
                    }  
                }
                break;

            case "gs":
                hideQuantity = true;
                this.CreateGachaCard();
                break;
            default:
                hideQuantity = false;
                this.SetNormalWidgetData();
                break;
        }

        // QuantityLabel shows when the prefab is wide or the count is not hidden, and only if
        // showQuantity is set. CardQuantityLabel shows only for narrow prefabs with a hidden
        // count, so in a narrow prefab a gacha or part row uses the card label and a resource row
        // uses the regular one. A wide prefab never shows the card label.
        GameObject quantity = EB.Util.GetObjectExactMatch(this.gameObject, "QuantityLabel");
        if (quantity != null)
        {
            EB.UIUtils.SetLabelContents(quantity, "QuantityLabel", label);
            NGUITools.SetActive(quantity, (usesWidePrefab || !hideQuantity) && showQuantity);
        }
        GameObject cardQuantity = EB.Util.GetObjectExactMatch(this.gameObject, "CardQuantityLabel");
        if (cardQuantity != null)
        {
            EB.UIUtils.SetLabelContents(cardQuantity, "CardQuantityLabel", label);
            NGUITools.SetActive(cardQuantity, !usesWidePrefab && showQuantity && hideQuantity);
        }
    }

    /// <summary>
    /// Creates the visual upgrade card once, under the VU container, and only if a prefab is
    /// assigned; later calls reuse that card and pass it the new redeemer.
    /// </summary>
    private void SetVUData()
    {
        this.SetContainerStates(DetailType.VU);

        if (mVUContainer != null)
        {
            if (mCreatedVUObject == null && VURewardCardPrefab != null)
            {
                mCreatedVUObject = NGUITools.AddChild(mVUContainer, VURewardCardPrefab);
            }

            if (mCreatedVUObject != null)
            {
                VURewardCard card = EB.Util.FindComponent<VURewardCard>(mCreatedVUObject);
                if (card != null)
                {
                    card.SetData(mItem.Redeemer);
                }
            }
        }
    }

    /// <summary>
    /// Looks up car metadata along a different path for each redeemer type and returns null for
    /// types it does not handle.
    /// </summary>
    private CarDB.CarMetaData GetCarMetaData()
    {
        CarDB.CarMetaData metaData = null;
        switch (mItem.Redeemer.Type)
        {
            case "vucar":
                // For attribute-style vucar data, only the text before the first comma is used as
                // the car key. For example, "A,B" looks up "A".
                if (mItem.Redeemer.Data.StartsWith("car_attribute_"))
                {
                    string[] parsedArray = mItem.Redeemer.Data.Split(',');

                    if (parsedArray.Length > 0)
                    {
                        metaData = CarDB.GetCarMetaData(parsedArray[0]);
                    }
                }
                else
                {
                    metaData = CarRedeemerTranslator.GetCarMetaData(mItem.Redeemer);
                }
                break;
            case "car":
                metaData = CarRedeemerTranslator.GetCarMetaData(mItem.Redeemer);
                break;
            case "inv":
                metaData = InventoryRedeemerTranslator.GetCarMetaData(mItem.Redeemer);
                break;
            default:
                break;
        }

        return metaData;
    }

    /// <summary>
    /// Fills the quality label from the car type and the class sprite from the car class. It hides
    /// the whole car container when no metadata is found, so no stale car text from a reused widget
    /// is left showing.
    /// </summary>
    private void SetCarData()
    {
        if (mCarContainer != null)
        {
            CarDB.CarMetaData metaData = this.GetCarMetaData();
            if (metaData != null)
            {
                EB.UIUtils.SetLabelContents(mCarContainer, "CarTypeLabel", "ID_UI_PERF_CAR_QUALITY_" + metaData.carType.ToString().ToUpper());

                if (mCarClassSprite != null)
                {
                    mCarClassSprite.spriteName = "Class" + CarDB.GetCarClassName(metaData.CarClass);
                }
            }
            else
            {
                NGUITools.SetActive(mCarContainer, false);
            }
        }
    }

    /// <summary>
    /// Fills the title, the amount and a texture for the normal layout. Cars use the scaling
    /// texture and every other type uses the fixed texture ref, and only the fixed one is awaited
    /// through mHasTexture.
    /// </summary>
    private void SetNormalWidgetData(bool isVUCar = false)
    {
        this.SetContainerStates(DetailType.Normal);

        EB.UIUtils.SetLabelContents(this.gameObject, "TitleLabel", mItem.Name);       

        if (mItem.Amount > 0)
        {
            EB.UIUtils.SetLabelContents(this.gameObject, "RewardAmountLabel", mItem.Amount);
        }
        else
        {
            EB.UIUtils.SetLabelContents(this.gameObject, "RewardAmountLabel", string.Empty);
        }

        // The car check runs on the redeemer type alone; isVUCar later adds the car container for
        // inventory fallbacks without changing which texture is used.
        bool isCar = (mItem.Redeemer.Type == "car" || mItem.Redeemer.Type == "vucar");
        bool hasTexture = !string.IsNullOrEmpty(mItem.TexturePath);
        mHasTexture = hasTexture && !isCar;

        if (mTextureRef != null)
        {
            NGUITools.SetActive(mTextureRef.gameObject, !isCar);
            if (!isCar)
            {
                mTextureRef.baseTexturePath = mItem.TexturePath;
            }
        }

        if (mScalingTextureRef != null)
        {
            NGUITools.SetActive(mScalingTextureRef.gameObject, isCar);
            if (isCar)
            {
                mScalingTextureRef.baseTexturePath = mItem.TexturePath;
            }
        }

        // Switching to Car after Normal keeps the normal widget container active, because
        // SetContainerStates enables it for both kinds.
        if (mItem.Redeemer.Type == "car" || mItem.Redeemer.Type == "vucar" || isVUCar)
        {
            this.SetContainerStates(DetailType.Car);
            this.SetCarData();
        }
    }

    /// <summary>
    /// Like the other card builders, it creates the card once under its container and rebinds it on
    /// each call.
    /// </summary>
    private void CreateHurryCard()
    {
        this.SetContainerStates(DetailType.Hurry);      

        if (mHurryItemContainer != null)
        {
            if (mHurryItem == null)
            {
                mHurryItem = NGUITools.AddChild(mHurryItemContainer, this.SpeedupRewardCardPrefab);
            }

            if (mHurryItem != null)
            {
                HurryItemRewardCard card = EB.Util.FindComponent<HurryItemRewardCard>(mHurryItem);
                if (card != null)
                {
                    card.SetData(mItem.Redeemer);
                }
            }
        }
    }

    private void CreateGachaCard()
    {
        this.SetContainerStates(DetailType.Gacha);

        if (mGachaContainer != null)
        {
            if (mCreatedGachaObject == null)
            {
                mCreatedGachaObject = NGUITools.AddChild(mGachaContainer, GachaCardPrefab);
            }

            if (mCreatedGachaObject != null)
            {
                GachaRewardCard card = EB.Util.FindComponent<GachaRewardCard>(mCreatedGachaObject);
                if (card != null)
                {
                    GachaBox gachaBox = Hub.Instance.GachaManager.GetBoxForToken(mItem.Redeemer.Data);
                    // A token with no box hides the gacha container instead of leaving the
                    // previous row's box on a reused card.
                    if (gachaBox != null)
                    {
                        card.SetData(gachaBox, 0);
                    }
                    else
                    {
                        NGUITools.SetActive(mGachaContainer, false);
                    }
                }
            }
        }
    }

    private void CreateUpgradePartCard()
    {
        this.SetContainerStates(DetailType.Part);     

        if (mPartCardContainer != null)
        {
            if (mCreatedCardObject == null)
            {
                mCreatedCardObject = NGUITools.AddChild(mPartCardContainer, PartRewardCardPrefab);
            }

            // The part card gets Count 1 with its own count, tree stages and selection highlight
            // hidden, so the quantity comes only from this widget's labels.
            GameObject invCard = mCreatedCardObject.gameObject;
            if (invCard != null)
            {
                Inventory.CardItem cardItem = EB.Util.FindComponent<Inventory.CardItem>(invCard);
                
                if (cardItem != null)
                {
                    InventoryRedeemerTranslator.InventoryRedeemerItemData invItemData = PerformanceUpgradeManager.Instance.ProcessInventoryRedeemer(mItem.Redeemer);

                    if (invItemData != null)
                    {
                        Inventory.CardItem.ItemData itemData = new Inventory.CardItem.ItemData();
                        itemData.CarClass = invItemData.CarClass;
                        itemData.Category = invItemData.Category;
                        itemData.Rank = invItemData.Rank;
                        itemData.Count = 1;
                        itemData.HideItemCount = true;
                        itemData.HideClassSprite = false;
                        itemData.HideTreeStages = true;
                        cardItem.SetData(itemData);

                        GameObject select = EB.Util.GetObjectExactMatch(invCard, "Highlight");
                        if (select != null)
                        {
                            NGUITools.SetActive(select, false);
                        }
                    }
                    else
                    {
                        // Reached when the part data no longer resolves at display time; the
                        // container is hidden rather than showing stale data.
                        NGUITools.SetActive(mPartCardContainer, false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Switches each cached container on or off so that only the one for the given kind is active,
    /// with the normal widget container also active for Car. Containers that were not found are
    /// skipped.
    /// </summary>
    private void SetContainerStates(DetailType type)
    {
        if (mCarContainer != null)
        {
            NGUITools.SetActive(mCarContainer, type == DetailType.Car);
        }

        if (mNormalWidgetContainer != null)
        {
            NGUITools.SetActive(mNormalWidgetContainer, type == DetailType.Car || type == DetailType.Normal);
        }

        if (mHurryItemContainer != null)
        {
            NGUITools.SetActive(mHurryItemContainer, type == DetailType.Hurry);
        }

        if (mPartCardContainer != null)
        {
            NGUITools.SetActive(mPartCardContainer, type == DetailType.Part);
        }

        if (mGachaContainer != null)
        {
            NGUITools.SetActive(mGachaContainer, type == DetailType.Gacha);
        }

        if (mVUContainer != null)
        {
            NGUITools.SetActive(mVUContainer, type == DetailType.VU);
        }
    }
}
