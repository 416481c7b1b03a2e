namespace PerformanceUpgrades
{
    /// <summary>
    /// An overlay of the upgrades screen that takes the action bar's button (upgrade, install, …).
    /// </summary>
    public interface IPerformanceUpgradeOverlay
    {
        void HandleActionClick();
    }
}
