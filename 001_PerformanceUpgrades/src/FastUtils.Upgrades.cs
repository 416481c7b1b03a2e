using PerformanceUpgrades;

public static partial class FastUtils
{
    /// <summary>
    /// The inventory name of a performance part: "&lt;class&gt;_&lt;part&gt;_&lt;rank&gt;", e.g. "2_engine_3"
    /// (the form PerformanceUpgradeManager.ProcessInventoryRedeemer reads).
    /// </summary>
    public static string GetUpgradePartInventoryName(CarDB.CAR_CLASS carClass, int rank, PerformanceUpgradeManager.UPGRADE_CATEGORY category)
    {
        return (int)carClass + "_" + PerformanceUpgradeManager.UPGRADE_INVENTORY_ITEM_TAGS[category] + "_" + rank;
    }
}
