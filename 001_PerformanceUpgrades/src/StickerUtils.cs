/*
 * Answers sticker-set queries over the game store catalog, receipts, inventory and the profile's
 * seen list, and runs the buy-then-use flow that turns a completed set into its reward. A set's
 * stickers are the Buy redeemers of the pricing chosen by GetProperPricingInfo, and owning a
 * sticker means holding enough of its inventory item. A set counts as bought when a receipt exists
 * under its name, and as used once none of its reward items remain in inventory. The instance
 * registered in Awake listens to inventory updates, sends sticker telemetry and auto-buys any set
 * whose stickers are all owned. _waitingForServer keeps these server calls from overlapping.
 */
using EB.Sparx;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StickerUtils : MonoBehaviour
{
    /// <summary>
    /// Set by Awake of the most recently woken component; OnInventoryUpdated calls BuyStickerSet
    /// through it.
    /// </summary>
    public static StickerUtils Instance { get; set; }

    /// <summary>
    /// True while a buy or use request is outstanding. While it is set, UseStickerSet rejects new
    /// work and OnInventoryUpdated skips auto-buy.
    /// </summary>
    private bool _waitingForServer = false;

    private void Awake()
    {
        Instance = this;

        if (InventoryListener.Instance != null)
        {
            InventoryListener.Instance.OnInventoryUpdatedCallback += OnInventoryUpdated;
        }
    }

    private void OnDestroy()
    {
        if (InventoryListener.Instance != null)
        {
            InventoryListener.Instance.OnInventoryUpdatedCallback -= OnInventoryUpdated;
        }
    }

    /// <summary>
    /// Returns the "sticker_sets" category minus disabled sets and sets whose current pricing
    /// yields no stickers. Removal walks backwards so that RemoveAt does not shift entries still to
    /// be checked.
    /// </summary>
    public static List<GameStoreItem> GetStickerSets()
    {
        List<GameStoreItem> stickers = Hub.Instance.GameStoreManager.GetItemsForCategory("sticker_sets");

        for (int i = stickers.Count - 1; i >= 0; i--)
        {
            if (!stickers[i].Enabled || GetStickers(stickers[i]).Count == 0)
            {
                stickers.RemoveAt(i);
            }
        }

        return stickers;
    }

    /// <summary>
    /// Matches reward items from the "sticker_sets_rewards" category to the set by checking each
    /// item name against each redeemer's Data as a prefix. An item is added once per matching
    /// redeemer. Because the outer loop runs from the end, results come out in reverse category
    /// order. A null set gives an empty list.
    /// </summary>
    public static List<GameStoreItem> GetStickerSetRewardsForStickerSet(GameStoreItem stickerSet)
    {
        List<GameStoreItem> stickerSetRewards = new List<GameStoreItem>();

        if (stickerSet == null)
        {
            return stickerSetRewards;
        }

        List<GameStoreItem> stickerSetsRewards = Hub.Instance.GameStoreManager.GetItemsForCategory("sticker_sets_rewards");

        for (int i = stickerSetsRewards.Count - 1; i >= 0; i--)
        {
            foreach (RedeemerItem redeemer in stickerSet.Redeemers)
            {
                if (redeemer == null)
                {
                    continue;
                }

                if (stickerSetsRewards[i].Name.StartsWith(redeemer.Data))
                {
                    stickerSetRewards.Add(stickerSetsRewards[i]);
                }
            }
        }

        return stickerSetRewards;
    }

    /// <summary>
    /// Copies the Buy redeemers of the current pricing. With no set or no usable pricing, the list
    /// is empty.
    /// </summary>
    public static List<RedeemerItem> GetStickers(GameStoreItem stickerSet)
    {
        List<RedeemerItem> stickers = new List<RedeemerItem>();;

        GameStorePricing properPricingInfo = GetProperPricingInfo(stickerSet);

        if(stickerSet != null && properPricingInfo != null)
        { 
            foreach(RedeemerItem s in properPricingInfo.Buy)
            {
                stickers.Add(s);
            }
        }
        return stickers;
    }

    /// <summary>
    /// A match needs both the Type and the Data of the redeemer to be equal.
    /// </summary>
    public static bool IsStickerInStickerSet(RedeemerItem sticker, GameStoreItem stickerSet)
    {
        if (sticker == null || stickerSet == null)
        {
            return false; 
        }

        List<RedeemerItem> stickers = GetStickers(stickerSet);

        for (int i = 0; i < stickers.Count; i++)
        {
            if ((stickers[i].Type == sticker.Type && stickers[i].Data == sticker.Data))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Takes an inventory name. Each sticker's Data has "car_attribute_" replaced by "stc_" before
    /// comparison, so "car_attribute_blue" in the set matches "stc_blue".
    /// </summary>
    public static bool IsStickerInStickerSet(string stickerName, GameStoreItem stickerSet)
    {
        if (string.IsNullOrEmpty(stickerName) || stickerSet == null)
        {
            return false;
        }

        List<RedeemerItem> stickers = GetStickers(stickerSet);

        for (int i = 0; i < stickers.Count; i++)
        {
            if (stickers[i].Data.Replace("car_attribute_", "stc_").Equals(stickerName))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// A missing hub, store manager or receipt table all count as not bought.
    /// </summary>
    public static bool IsStickerSetBought(GameStoreItem stickerSet)
    {
        if(stickerSet == null)
        { 
            return false; 
        }

        if( Hub.Instance == null || 
            Hub.Instance.GameStoreManager == null || 
            Hub.Instance.GameStoreManager.GameStoreReceipts == null)
        {
            return false; 
        }

        return Hub.Instance.GameStoreManager.GameStoreReceipts.ContainsKey(stickerSet.Name);
    }

    public static bool IsStickerSetBoughtAndNotUsed(GameStoreItem stickerSet)
    {
        return IsStickerSetBought(stickerSet) && !IsStickerSetBoughtAndUsed(stickerSet);
    }

    /// <summary>
    /// used starts equal to bought and is cleared when any reward item of the set is still in
    /// inventory. A bought set with reward counts 0 and 1 gives false (bought but not used). With
    /// both counts at 0 it gives true. A set that is not bought always gives false.
    /// </summary>
    public static bool IsStickerSetBoughtAndUsed(GameStoreItem stickerSet)
    {
        if (stickerSet == null)
        { 
            return false;
        }

        bool bought = IsStickerSetBought(stickerSet);

        bool used = bought;

        if (bought)
        {
            List<GameStoreItem> invItems = GetStickerSetRewardsForStickerSet(stickerSet);
            foreach (GameStoreItem item in invItems)
            {
                if (Hub.Instance.InventoryManager.GetCount(item.Name) > 0)
                {
                    used = false;
                }
            }
        }

        return bought && used;
    }

    public static List<GameStoreItem> GetStickerSetInventoryRewardItems(GameStoreItem stickerSet)
    {
        List<GameStoreItem> invItems = new List<GameStoreItem>();

        List<GameStoreItem> stickerSetRewards = GetStickerSetRewardsForStickerSet(stickerSet);

        foreach (GameStoreItem item in stickerSetRewards)
        {
            if (Hub.Instance.InventoryManager.GetCount(item.Name) > 0)
            {
                invItems.Add(item); 
            }
        }

        return invItems;
    }

	/// <summary>
	/// Logs, through the error log channel, every reward item name for the set and the ones
	/// currently held in inventory.
	/// </summary>
	public static void DebugPrintInventoryItems(GameStoreItem stickerSet)
	{
		string items = string.Empty;
		string haveItems  = string.Empty;

		List<GameStoreItem> stickerSetRewards = GetStickerSetRewardsForStickerSet(stickerSet);

		foreach (GameStoreItem item in stickerSetRewards)
		{
			items += item.Name + " ";

			if (Hub.Instance.InventoryManager.GetCount(item.Name) > 0)
			{	
				haveItems += item.Name + " ";
			}		
		}

		EB.Debug.LogError("Sticker Inventory Reward Items: " + items + " - Owned Inventory Reward Items: " + haveItems);
	}


    /// <summary>
    /// Skips null and invalid pricings. The first valid pricing whose expiry is still in the future
    /// is returned at once. A valid pricing without expiry is only remembered, so a later one
    /// overwrites it. Example: [no-expiry A, expired B, future C] gives C, and [no-expiry A,
    /// no-expiry D] gives D. If every pricing is expired or invalid, the result is null.
    /// </summary>
    public static GameStorePricing GetProperPricingInfo(GameStoreItem stickerSet)
    {
        GameStorePricing validPricing = null;
        
        if (stickerSet == null)
        {
            return validPricing;
        }
            
        foreach (GameStorePricing pricing in stickerSet.Pricings)
        {
            if (pricing == null)
            {
                continue;
            }

            if (!pricing.IsValid)
            {
                continue;
            }

            if (pricing.ExpiryTime > 0)
            {
                if (pricing.ExpiryTime - EB.Time.Now > 0)
                {
                    validPricing = pricing;
                    break;
                }
            }
            else
            {
                validPricing = pricing;
            }
        }

        return validPricing;
    }

    public static GameStoreReceipt GetOwnedStickerSetReceipt(GameStoreItem stickerSet)
    {
        if (stickerSet == null) 
        { 
            return null;
        }

        // The dictionary lookup below runs only after IsStickerSetBought has confirmed the key
        // exists.
        if (!IsStickerSetBought(stickerSet))
        {
            return null;
        }

        GameStoreReceipt receipt = Hub.Instance.GameStoreManager.GameStoreReceipts[stickerSet.Name];

        return receipt;
    }

    /// <summary>
    /// When another transaction is pending, it refuses at once through the callback. Otherwise the
    /// coroutine sets the flag on its first step, which Unity runs before StartCoroutine returns.
    /// </summary>
    public void UseStickerSet(List<GameStoreItem> stickerSets, MonoBehaviour ownerClass, EB.Action<bool, string, List<RedeemerItem>> callback)
    {
        if (_waitingForServer)
        {
            EB.Debug.LogError("Was not able to use stickerSet because there is already a transaction in progress...");
            callback(false, "Was not able to use stickerSet because there is already a transaction in progress...", null);
            return;
        }

        StartCoroutine(UseStickerSetCoroutine(stickerSets, ownerClass, callback));
    }
    /// <summary>
    /// Buys every listed set that has no receipt and waits for that reply. It then uses the reward
    /// items of each set that is now bought but not used, waits again, prunes the seen list, clears
    /// the flag and reports. The callback gets success only if neither request returned an error,
    /// along with the concatenated error texts and all redeemers from both replies. The use step
    /// still runs after a failed buy, for whichever sets do hold receipts.
    /// </summary>
    private IEnumerator UseStickerSetCoroutine(List<GameStoreItem> stickerSets, MonoBehaviour ownerClass, EB.Action<bool, string, List<RedeemerItem>> callback)
    {
        _waitingForServer = true;

        List<RedeemerItem> redeemerItems = new List<RedeemerItem>();
        bool errorFound = false;
        string errorMessage = string.Empty;

        // Empty input clears the flag here because the coroutine ends before the common cleanup at
        // the end.
        if (stickerSets == null || stickerSets.Count == 0)
        {
            EB.Debug.LogError("stickerSet is null or empty");

            _waitingForServer = false;

            if (callback != null)
            {
                callback(false, "sticker set is null or empty", null);
            }
            yield break;
        }

        List<GameStoreItem> buyList = new List<GameStoreItem>();

        foreach(GameStoreItem stickerSet in stickerSets)
        {
            if (!IsStickerSetBought(stickerSet))
            {
                buyList.Add(stickerSet);
            }
        }


        // processingData is polled every frame. It stays false when there is nothing to buy or no
        // buy order was built, so the wait loop is skipped.
        bool flushTelemetry = false;
        {
            bool processingData = false;

            if(buyList.Count > 0)
            {
                List<GameStoreBuyOrder> buyOrderList = GetBuyOrderList(buyList);

                if(buyOrderList.Count > 0)
                {
                    foreach(GameStoreItem curStickerSet in buyList)
                    {
                        if (curStickerSet == null) { continue; }

                        Telemetry.Event(TELEMETRY_PREFIX + curStickerSet.Name + "-bought");
                        flushTelemetry = true;
                    }

                    processingData = true;
                    Hub.Instance.GameStoreManager.BuyItems(buyOrderList.ToArray(), BlockingUiAction.Wrap(ownerClass, FastBlockerFlag.ServerTransaction,
                    (string error, List<RedeemerItem> redeemers) =>
                    {
                        if (string.IsNullOrEmpty(error))
                        {
                            foreach(RedeemerItem redeemer in redeemers)
                            {
                                redeemerItems.Add(redeemer); 
                            }         
                        }
                        else
                        {
                            errorFound = true;
                            errorMessage += error;
                        }
                        processingData = false;
                    }));



                }
            }

            while (processingData)
            {
                yield return null;
            }
        }


        // Rebuilt after the buy so that sets just bought are included, along with sets bought
        // earlier that still hold reward items.
        List<GameStoreItem> useList = new List<GameStoreItem>();
        
        foreach(GameStoreItem stickerSet in stickerSets)
        {
            if (IsStickerSetBoughtAndNotUsed(stickerSet))
            {
                useList.Add(stickerSet);
            }
        }

        List<GameStoreItem> stickerSetInventoryRewardItems = new List<GameStoreItem>();
        foreach (GameStoreItem stickerSetToLookup in useList)
        {
            List <GameStoreItem> items = GetStickerSetInventoryRewardItems(stickerSetToLookup);
            foreach(GameStoreItem stickerSetInvItem in items)
            {
                stickerSetInventoryRewardItems.Add(stickerSetInvItem);
            }
        }
        // No use request is sent when none of the sets hold reward items, for example when they
        // were already used.
        if (stickerSetInventoryRewardItems.Count != 0)
        {
            foreach (GameStoreItem curStickerSet in useList)
            {
                if (curStickerSet == null) { continue; }

                Telemetry.Event(TELEMETRY_PREFIX + curStickerSet.Name + "-used");
                flushTelemetry = true;
            }
       
            {
                bool processingData = true;
                // Unlike the buy request, this one is not wrapped in the UI blocker. Its errors
                // are appended with a leading ", ", while the buy error is appended as is.
                Hub.Instance.GameStoreManager.UseItems(stickerSetInventoryRewardItems.ToArray(), null, EB.SafeAction.Wrap(this, (string error, List<RedeemerItem> redeemers) =>
                {
                    if (string.IsNullOrEmpty(error))
                    {
                        foreach (RedeemerItem redeemer in redeemers)
                        {
                            redeemerItems.Add(redeemer);
                        }
                    }
                    else
                    {
                        EB.Debug.LogError("Error while using inventory item " + stickerSetInventoryRewardItems[0].Name + "  - " + error);
                        errorFound = true;
                        errorMessage += ", " + error;
                    }


                    processingData = false;
                }));

                while (processingData)
                {
                    yield return null;
                }
            }

        }

        CleanupSeenStickerSets();
        _waitingForServer = false;

        if (flushTelemetry)
        {
            Telemetry.Flush();
        }

        if (callback != null)
        {
            callback(!errorFound, errorMessage, redeemerItems);
        }
    }

    /// <summary>
    /// Sends one purchase for all sets with a usable pricing, with no receipt check and no
    /// _waitingForServer guard. Telemetry "-bought" events are flushed before the request, whatever
    /// its outcome. The callback then reports success when the error is null or empty, and passes
    /// the redeemers either way.
    /// </summary>
    public void BuyStickerSet(List<GameStoreItem> stickerSets, MonoBehaviour ownerClass, EB.Action<bool, string, List<RedeemerItem>> callback)
    {
        List<GameStoreBuyOrder> buyOrderList = GetBuyOrderList(stickerSets);

        if (buyOrderList.Count == 0)
        {
            EB.Debug.LogError("Did not find any valid pricing for given sticker sets");
            if (callback != null)
            {
                callback(false, "invalid pricing", null);
            }

            return;
        }
        bool flushTelemetry = false;

        foreach (GameStoreItem curStickerSet in stickerSets)
        {
            if (curStickerSet == null) { continue; }

            Telemetry.Event(TELEMETRY_PREFIX + curStickerSet.Name + "-bought");
            flushTelemetry = true;
        }

        if(flushTelemetry)
        {
            Telemetry.Flush();
        }
        Hub.Instance.GameStoreManager.BuyItems(buyOrderList.ToArray(), BlockingUiAction.Wrap(ownerClass, FastBlockerFlag.ServerTransaction, (string error, List<RedeemerItem> redeemers) =>
        {
            if (string.IsNullOrEmpty(error))
            {
                if (callback != null)
                {
                    callback(true, error, redeemers);
                }
            }
            else if (callback != null)
            {
                callback(false, error, redeemers);
            }
        }));
    }

    /// <summary>
    /// Builds one buy order of quantity 1 per set from its current pricing. Null sets are skipped,
    /// and sets with no pricing or no usable pricing are logged or left out, so the result can be
    /// shorter than the input or empty.
    /// </summary>
    private List<GameStoreBuyOrder> GetBuyOrderList(List<GameStoreItem> stickerSets)
    {
        List<GameStoreBuyOrder> result = new List<GameStoreBuyOrder>();

        if (stickerSets == null || stickerSets.Count == 0)
        {
            EB.Debug.LogError("stickerSet is null or empty");
            return result;
        }

        foreach (GameStoreItem stickerSet in stickerSets)
        {
            if (stickerSet == null)
            { 
                continue; 
            }

            if (stickerSet.Pricings.Count == 0)
            {
                EB.Debug.LogError("No pricing in the sticker set " + stickerSet.Name);
            }
            else
            {
                GameStorePricing properPricingInfo = GetProperPricingInfo(stickerSet);

                if (properPricingInfo != null)
                {
                    if (properPricingInfo.IsValid)
                    {
                        result.Add(new GameStoreBuyOrder(properPricingInfo, 1));
                    }
                    else
                    {
                        EB.Debug.LogError("Pricing is invalid for sticker set " + stickerSet.Name + "  pricing Id: " + properPricingInfo.PricingID);
                    }
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Drops every bought-and-used set from the profile's seen list, since TotalSeenStickers
    /// already counts all stickers of such sets as seen.
    /// </summary>
    private static void CleanupSeenStickerSets()
    {
        List<GameStoreItem> stickersSets = GetStickerSets();
        foreach (GameStoreItem curStickerSet in stickersSets)
        {
            if (IsStickerSetBoughtAndUsed(curStickerSet))
            {
                Profile.Instance.RemoveStickerSetFromSeenList(curStickerSet.Name);
            }
        }
    }

    /// <summary>
    /// A sticker is owned when the inventory count of its "stc_" name (Data with "car_attribute_"
    /// replaced) is at least the quantity the redeemer asks for. Redeemers of any type other than
    /// "stc" are logged and not counted.
    /// </summary>
    public static List<RedeemerItem> GetOwnedStickers(GameStoreItem stickerSet)
    {
        List<RedeemerItem> stickers = new List<RedeemerItem>();

        if (stickerSet != null)
        {
            GameStorePricing properPricingInfo = GetProperPricingInfo(stickerSet);

            if (properPricingInfo != null)
            {
                foreach (RedeemerItem r in properPricingInfo.Buy)
                {
                    if (!r.Type.Equals("stc"))
                    {
                        EB.Debug.LogError("redeemerItem " + r.Data + " type is not stc. Current type: " + r.Type);
                    }
                    else if(Hub.Instance.InventoryManager.GetCount(r.Data.Replace("car_attribute_", "stc_")) >= r.Quantity)
                    {
                        stickers.Add(r);
                    }
                }
            }
        }

        return stickers;
    }

    /// <summary>
    /// Compares against the raw Data of owned stickers, not the converted inventory name, and stops
    /// at the first match across enabled sets.
    /// </summary>
    public static bool IsStickerOwned(string carName)
    {
        List <GameStoreItem> stickerSets = GetStickerSets();
        for (int i = 0; i < stickerSets.Count; i++)
        {
            List<RedeemerItem> stickers = GetOwnedStickers(stickerSets[i]);
            foreach (RedeemerItem s in stickers)
            {
                if (s.Data.Equals(carName))
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Returns the first sticker redeemer, across enabled sets, whose raw Data equals the name, or
    /// null if none does.
    /// </summary>
    public static RedeemerItem GetStickerFromName(string carName)
    {
        List<GameStoreItem> stickerSets = GetStickerSets();
        for (int i = 0; i < stickerSets.Count; i++)
        {
            List<RedeemerItem> stickers = GetStickers(stickerSets[i]);
            foreach (RedeemerItem s in stickers)
            {
                if (s.Data.Equals(carName))
                {
                    return s;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Bought-and-used sets report all their stickers as seen, which keeps StickerSetItem's
    /// new-sticker badge at zero. Otherwise the profile's stored count is used, or 0 when there is
    /// no profile.
    /// </summary>
    public static int TotalSeenStickers(GameStoreItem stickerSet)
    {
        if (IsStickerSetBoughtAndUsed(stickerSet))
        {
            return GetStickers(stickerSet).Count;
        }

        if (Profile.Instance == null)
        {
            return 0;
        }

        return Profile.Instance.GetStickersSeen(stickerSet.Name);
    }

    public static List<string> GetSeenStickerNames(GameStoreItem stickerSet)
    {
        if (Profile.Instance == null)
        {
            return new List<string>();
        }

        return Profile.Instance.GetSeenStickerNames(stickerSet.Name);
    }

    /// <summary>
    /// Marks the Data of every currently owned sticker as seen, replacing the stored list for the
    /// set. A bought-and-used set is removed from the seen list instead.
    /// </summary>
    public static void UpdateSeenStickers(GameStoreItem stickerSet)
    {
        int allStickerCount = GetStickers(stickerSet).Count;
        List<RedeemerItem> ownedStickers = GetOwnedStickers(stickerSet);

        if (IsStickerSetBoughtAndUsed(stickerSet))
        {
            Profile.Instance.RemoveStickerSetFromSeenList(stickerSet.Name);
        }
        else
        {
            List < string > seenStickerNames = new List<string>();
            foreach (RedeemerItem r in ownedStickers)
            {
                seenStickerNames.Add(r.Data);
            }

            Profile.Instance.SetStickersSeen(stickerSet.Name, seenStickerNames);
        }
    }

    public static List<GameStoreItem> GetStickerSetsContainingSticker(RedeemerItem sticker)
    {
        List<GameStoreItem> stickerSets = new List<GameStoreItem>();
        List<GameStoreItem> gameStoreStickers = GetStickerSets();
        for (int i = 0; i < gameStoreStickers.Count; i++)
        {
            if (IsStickerInStickerSet(sticker, gameStoreStickers[i]))
            {
                stickerSets.Add(gameStoreStickers[i]);
            }
        }

        return stickerSets;
    }

    public static List<GameStoreItem> GetStickerSetsContainingSticker(string stickerInventoryName)
    {
        List<GameStoreItem> stickerSets = new List<GameStoreItem>();
        List<GameStoreItem> gameStoreStickers = GetStickerSets();

        for (int i = 0; i < gameStoreStickers.Count; i++)
        {
            if (IsStickerInStickerSet(stickerInventoryName, gameStoreStickers[i]))
            {
                stickerSets.Add(gameStoreStickers[i]);
            }
        }

        return stickerSets;
    }

    /// <summary>
    /// Sums owned stickers over enabled sets, so a sticker that appears in two sets is counted once
    /// per set.
    /// </summary>
    public static int GetTotalOwnedStickers()
    {
        int stickerCount = 0;
        List<GameStoreItem> gameStoreStickers = GetStickerSets();
        for (int i = 0; i < gameStoreStickers.Count; i++)
        {
            stickerCount += GetOwnedStickers(gameStoreStickers[i]).Count;
        }
        return stickerCount;
    }

    /// <summary>
    /// Returns the first redeemer of type "inv" on the set, or null.
    /// </summary>
    public static RedeemerItem GetPrize(GameStoreItem stickerSet)
    {
        if (stickerSet != null)
        {
            foreach (RedeemerItem redeemer in stickerSet.Redeemers)
            {
                if (redeemer.Type == "inv")
                {
                    return redeemer;
                }
            }
        }

        return null;
    }

    #region inventory updated
    /// <summary>
    /// Telemetry is sent for every update, even while a transaction is pending. Then each enabled
    /// set that has no receipt and whose owned count has reached its sticker count is bought in one
    /// request. The flag holds off further auto-buys until that request answers.
    /// </summary>
    void OnInventoryUpdated(Hashtable items)
    {
        SendTelemetry (items);

        if (_waitingForServer)
        {
            return;
        }

        List<GameStoreItem> stickerSets = GetStickerSets();
        List<GameStoreItem> buyList = new List<GameStoreItem>();

        foreach (GameStoreItem ss in stickerSets)
        {
            if (IsStickerSetBought(ss))
            { 
                continue; 
            }

            // Sets with fewer owned than total stickers are skipped: 9 owned of 10 waits, while 10
            // of 10 is bought.
            if ( GetOwnedStickers(ss).Count < GetStickers(ss).Count)
            {
                continue;
            }

            buyList.Add(ss);
        }

        if (buyList.Count > 0)
        {
            _waitingForServer  = true;

            Instance.BuyStickerSet(buyList, this, EB.SafeAction.Wrap(this, (bool response, string error, List<RedeemerItem> redeemers) =>
            {
                _waitingForServer = false;
            }));
        }
    }

    /// <summary>
    /// Clears the pending flag so that buy and use requests are accepted again after a login.
    /// </summary>
    public void OnLoggedIn()
    {
        _waitingForServer = false;
    }

    private readonly string TELEMETRY_PREFIX = "stickers/";

    /// <summary>
    /// For each updated key starting with "stc_", logs one event per enabled set containing that
    /// sticker. The event joins prefix, item name, set name, owned count and total count with "-",
    /// for example "stickers/stc_x-setA-3-10". Events are flushed once if any were added.
    /// </summary>
    private void SendTelemetry(Hashtable items)
    {
        if(items == null)
        {
            return;
        }

        bool dataAdded = false;

        foreach (DictionaryEntry item in items)
        {
            string itemName = item.Key.ToString();

            if (itemName.StartsWith("stc_"))
            {
                List<GameStoreItem> stickerSetsContainingItem = GetStickerSetsContainingSticker(itemName);
                foreach (var stickerSet in stickerSetsContainingItem)
                {
                    if (stickerSet == null) { continue; }

                    Telemetry.Event(TELEMETRY_PREFIX + itemName + "-" + stickerSet.Name + "-" + GetOwnedStickers(stickerSet).Count + "-" + GetStickers(stickerSet).Count);
                    dataAdded = true;
                }
            }
        }

        if (dataAdded)
        {
            Telemetry.Flush();
        }
    }
    #endregion

}
