/*
 * Resolves display data for inventory redeemers of type inv, whose item.Data is an item id. Each
 * callback tries its sources in a fixed order: visual upgrades for ids starting with vu_, then
 * performance upgrades parsed by PerformanceUpgradeManager.ProcessInventoryRedeemer, then the game
 * store entry with the same id. The texture callback checks for hurry items before all of these. A
 * store item that redeems a vucar can also supply the car's friendly name through the static
 * GetCarMetaData overloads.
 */
using UnityEngine;
using System.Collections.Generic;
using EB.Sparx;

using PerformanceUpgrades;
public class InventoryRedeemerTranslator : IRedeemerTranslator
{
    private const string kHurryPrefix = "hurry";
    private const string kVUPrefix = "vu_";

    /// <summary>
    /// This is the parsed form of an upgrade redeemer returned by ProcessInventoryRedeemer. Only
    /// Category and Rank are read here, and CarClass starts at ONE unless it is set.
    /// </summary>
    public class InventoryRedeemerItemData
    {
        public PerformanceUpgradeManager.UPGRADE_CATEGORY Category;
        public int Rank;
        public CarDB.CAR_CLASS CarClass = CarDB.CAR_CLASS.ONE;
    }

    #region IRedeemerTranslator implementation

    public List<IRedeemerDisplayMapping> DisplayMappings
    {
        get
        {
            return new List<IRedeemerDisplayMapping>()
                                  {
                    new RedeemerDynamicDisplayMapping(
                                                      Type: "inv",
                                                      Tag: "*",
                                                      TextureCallback:  TextureCallback,
                                                      LabelCallback:    LabelCallback,
                                                      DescCallback:     DescriptionCallback,
                                                      OverlayCallback:  null,
                                                      DetailLayoutColor:  Color.white,
                                                      CompactLayoutColor: Color.white,
                                                      Filter: null
                                                      )
            };
        }
    }

    private string TextureCallback(RedeemerItem item, string tag = null)
    {
        string result = string.Empty;
        // Hurry items get one fixed speed-up icon. Only the texture callback checks this prefix,
        // so their label and description come from the later branches.
        if (item.Data.StartsWith(kHurryPrefix))
        {
            result = "Bundles/UITextures/StoreIcons/store_icon_speedup_tokens";
        }
        else if(item.Data.StartsWith(kVUPrefix))
        {
            // Every _item is removed to form the visual upgrade key, so vu_spoiler_item becomes
            // vu_spoiler. An unknown key leaves the result empty rather than falling through to
            // the store.
            string carType = item.Data.Replace("_item", string.Empty);
            CarDB.VisualUpgradeMetaData vuData = CarDB.GetVisualUpgradeMetaData(carType);
            if(vuData != null)
            {
                result = vuData.visualUpgradeUIIconPath;
            }
        }
        else
        {
            // This is non-null only for ids the upgrade manager recognises. Otherwise the store
            // item's image is used, and an id found in neither place gives an empty path.
            InventoryRedeemerItemData iData = PerformanceUpgradeManager.Instance.ProcessInventoryRedeemer(item);
            if (iData != null)
            {
                result = UpgradePart.GetTexturePath(iData.Category, iData.Rank);
            }
            else
            {
                GameStoreItem storeItem = Hub.Instance.GameStoreManager.GetItem(item.Data);
                if(storeItem != null)
                {
                    result = storeItem.Image;
                }
            }
        }
        return result;
    }

    private string LabelCallback(RedeemerItem item)
    {
        string result = string.Empty;
        if (item.Data.StartsWith(kVUPrefix))
        {
            string carType = item.Data.Replace("_item", string.Empty);
            CarDB.VisualUpgradeMetaData vuData = CarDB.GetVisualUpgradeMetaData(carType);
            if(vuData != null)
            {
                result = vuData.visualUpgradeUIName;
            }
        }
        else
        {
            InventoryRedeemerItemData iData = PerformanceUpgradeManager.Instance.ProcessInventoryRedeemer(item);
            if (iData != null)
            {
                // Label keys are built from the category enum's name, and the description appends
                // _DESC to the same key.
                result = "ID_UI_UPGRADE_CATEGORY_" + iData.Category;
            }
            else
            {
                GameStoreItem storeItem = Hub.Instance.GameStoreManager.GetItem(item.Data);
                if(storeItem != null)
                {
                    // The store title is only a fallback, and a vucar redeemer's car name replaces
                    // it when one resolves.
                    result = storeItem.Title;

                    CarDB.CarMetaData carMetaData = GetCarMetaData(storeItem);
                    if(carMetaData != null)
                    {
                        result = carMetaData.friendlyName;
                    }
                }
            }
        }
        return result;
    }

    private string DescriptionCallback(RedeemerItem item)
    {
        string result = string.Empty;

        if (item.Data.StartsWith(kVUPrefix))
        {
            string carType = item.Data.Replace("_item", string.Empty);
            CarDB.VisualUpgradeMetaData vuData = CarDB.GetVisualUpgradeMetaData(carType);
            if(vuData != null)
            {
                result = "ID_VU_CATEGORY_" + vuData.VisualUpgradeCategory.ToString();
            }

        }
        else
        {
            InventoryRedeemerItemData iData = PerformanceUpgradeManager.Instance.ProcessInventoryRedeemer(item);
            if (iData != null)
            {
                result = "ID_UI_UPGRADE_CATEGORY_" + iData.Category + "_DESC";
            }
            else
            {
                GameStoreItem storeItem = Hub.Instance.GameStoreManager.GetItem(item.Data);
                if(storeItem != null)
                {
                    result = storeItem.Description;
                }
            }
        }
        return result;
    }
    #endregion

    /// <summary>
    /// Data is resolved as a store item id first. The result is null when the item or its store
    /// entry is missing.
    /// </summary>
    public static CarDB.CarMetaData GetCarMetaData(RedeemerItem item)
    {
        if(item != null)
        {
            GameStoreItem storeItem = Hub.Instance.GameStoreManager.GetItem(item.Data);
            if(storeItem != null)
            {
                return GetCarMetaData(storeItem);
            }
        }
        return null;
    }

    /// <summary>
    /// Scans the store item's redeemers in order and returns the lookup for the first vucar whose
    /// first comma-separated entry is non-empty. That lookup is returned even when CarDB has no
    /// such car, and later redeemers are not tried.
    /// </summary>
    public static CarDB.CarMetaData GetCarMetaData(GameStoreItem item)
    {
        if(item != null && item.Redeemers.Count > 0)
        {
            for(int i=0; i<item.Redeemers.Count; i++)
            {
                RedeemerItem redeemers = item.Redeemers[i];
                if(redeemers != null && redeemers.Type == "vucar")
                {
                    string[] cars = redeemers.Data.Split(',');
                    if( cars != null && cars.Length > 0)
                    {
                        string carType = cars[0];
                        if(!string.IsNullOrEmpty(carType))
                        {
                            return CarDB.GetCarMetaData(carType);
                        }
                    }
                }
            }
        }
        return null;
    }
}
