/*
 * Shows the car's current values for the stats that UITuning lists for one upgrade category, with
 * no action to take: HandleActionClick is empty. SetupWindow resolves the InitInfo and car record,
 * caches the stat rows, then fills them. Unlike the other two overlays, each value is computed
 * here from the category's stat list, the car's meta data and its total upgrade attributes, not
 * taken from the part's display-stat deltas.
 */
using UnityEngine;
using System.Collections.Generic;

namespace PerformanceUpgrades
{
    // ----------------------------------------------------------------------------
    // PerformanceUpgradeStage_MaxStage_Overlay
    // ----------------------------------------------------------------------------
    public class PerformanceUpgradeStage_MaxStage_Overlay : Window,
        IPerformanceUpgradeOverlay
    {
        public PerformanceUpgradeBase_Overlay.InitInfo initInfo = null;
        public OwnedCarsManager.CarRecord CarRecord = null;
        public CarDB.CarMetaData CarMetaData = null;
        public UpgradeAttributeData UpgradeAttributeData = null;

        private List<UpgradeStatItem> _upgradeStatItems = null;

        // ==============================================
        // public methods
        // ==============================================
        public void HandleActionClick()
        {
        }

        // ==============================================
        // SetupWindow
        // ==============================================
        protected override void SetupWindow()
        {
            base.SetupWindow();

            if (windowInfo.initData != null && windowInfo.initData.data != null)
                initInfo = (windowInfo.initData.data as PerformanceUpgradeBase_Overlay.InitInfo);

            // Returning right after CloseWindow keeps the remaining setup from reading a null
            // initInfo.
            if (initInfo == null) { EB.Debug.LogError("{0} > No valid data passed in to open this popup! Closing ...", this.GetType().Name); CloseWindow(); return; }

            CarRecord = OwnedCarsManager.Instance.GetCar(initInfo.CarUpgradeState.CarId);
            CarMetaData = CarDB.GetCarMetaData(CarRecord.recipe.hash);
            UpgradeAttributeData = CarRecord.recipe.PerformanceUpgradeAttributeData;

            CacheReferences();

            SetupUpgradeStats();
        }

        private void CacheReferences()
        {
            List<GameObject> statObjs = EB.Util.GetSortedChildren(EB.Util.GetObjectExactMatch(this.gameObject, "Stats"), "UpgradeStat");
            _upgradeStatItems = new List<UpgradeStatItem>();

            foreach (GameObject statObj in statObjs)
            {
                // Each stat object adds one entry even when no UpgradeStatItem is found, so index
                // i keeps matching the i-th stat object.
                _upgradeStatItems.Add(EB.Util.FindComponent<UpgradeStatItem>(statObj));
            }
        }

        private void SetupUpgradeStats()
        {
            EB.Debug.Log("{0} > SetupUpgradeStats > {1}", new object[] { this.GetType().Name, initInfo.UpgradeCategory.ToString() });

            // Get car's meta data to display stats on.
            CarDB.CarMetaData metaData = null;
            if (CarRecord != null &&
                CarRecord.recipe != null)
            {
                // When the record or recipe is missing, metaData stays null and is passed to
                // GetStatValue as null.
                metaData = CarDB.GetCarMetaData(CarRecord.recipe.Name);
            }

            // The tuning list for the category decides which stats appear and in what order; row i
            // shows entry i.
            var upgradeCategoryMetaData = UITuning.Instance.GetPerformanceUpgradeStatUse(initInfo.UpgradeCategory);

            for (int i = 0, imax = _upgradeStatItems.Count; i < imax; ++i)
            {
                UpgradeStatItem statItem = _upgradeStatItems[i];

                if (statItem == null) { EB.Debug.LogError("{0} > SetupUpgradeStats > _upgradeStatItems[{1}] was null!", this.GetType().Name, i); continue; }

                if (i < upgradeCategoryMetaData.Count)
                {
                    UpgradeAttributeData attrData = initInfo.CarUpgradeState.UpgradeAttributeDataTotal;
                    // Each row gets a single current value rather than a start and end pair,
                    // computed from the stat entry, the meta data and the car's total upgrade
                    // attributes.
                    float statValue = UpgradePartData.DisplayStat.GetStatValue(upgradeCategoryMetaData[i], metaData, attrData);
                    UpgradePartData.DisplayStat stat = new UpgradePartData.DisplayStat(upgradeCategoryMetaData[i], statValue);

                    if (stat != null)
                    {
                        statItem.SetData(stat);
                        EB.Debug.Log("{0} > SetupUpgradeStats > display stat: {1}:{2}", new object[] { this.GetType().Name, stat.Name, stat.Value });
                        statItem.gameObject.SetActive(true);
                    }
                    else
                    {
                        statItem.gameObject.SetActive(false);
                    }
                }
                else
                {
                    // Rows past the category's stat count are hidden; for example, 5 rows with 3
                    // stats leave rows 3 and 4 hidden.
                    statItem.gameObject.SetActive(false);
                }
            }
        }
    }
}
