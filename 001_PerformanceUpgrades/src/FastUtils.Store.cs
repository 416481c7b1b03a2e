using EB.Sparx;

public static partial class FastUtils
{
    /// <summary>
    /// The item's cheapest pricing paid in the currency alone ("hc", "sc" …), and its cost; null and
    /// -1 (not sold in this currency) when the item has no such pricing (or there is no item).
    /// </summary>
    public static GameStorePricing GetCheapestGameStorePricing(GameStoreItem item, string currency, out int cost)
    {
        GameStorePricing cheapest = null;
        cost = -1;
        if (item == null)
        {
            return null;
        }

        foreach (GameStorePricing pricing in item.Pricings)
        {
            if (!pricing.IsValid || pricing.Buy.Count == 0)
            {
                continue;
            }

            int price = 0;
            bool inCurrency = true;
            foreach (RedeemerItem part in pricing.Buy)
            {
                inCurrency &= part.Type == "res" && part.Data == currency;
                price += part.Quantity;
            }
            if (inCurrency && (cheapest == null || price < cost))
            {
                cheapest = pricing;
                cost = price;
            }
        }
        return cheapest;
    }

    /// <summary>The tokens the player holds for a visual upgrade (inventory "&lt;name&gt;_item"), one used a car.</summary>
    public static int GetVUTokenCount(string visualUpgradeName)
    {
        return Hub.Instance.InventoryManager.GetCount(visualUpgradeName + "_item");
    }

    /// <summary>Whether the player has unlocked the visual upgrade for every car (inventory "&lt;name&gt;_unlock").</summary>
    public static bool GetVUIsUnlockedForAllCars(string visualUpgradeName)
    {
        return Hub.Instance.InventoryManager.GetCount(visualUpgradeName + "_unlock") > 0;
    }

    /// <summary>The name of a currency ("sc", "hc", "xp" …), as the reward screens label it.</summary>
    public static string GetCurrencyLocStringForResource(string resourceType)
    {
        return Hub.Instance.RedeemerManager.GetLabel(new RedeemerItem("res", resourceType, 0));
    }
}
