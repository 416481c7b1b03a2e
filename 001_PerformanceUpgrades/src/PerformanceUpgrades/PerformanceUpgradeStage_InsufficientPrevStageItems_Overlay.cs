/*
 * Shows a notice built from the INSUFFICIENT_PARTS text keys for a stage upgrade, naming the
 * current and next stage, giving the inventory count of the part item tied to the current stage,
 * and listing the upgrade's stat changes. SetupWindow resolves the InitInfo and car record the
 * same way the part overlay does, caches references, then fills the hint, item-count and stat
 * labels in that order. The overlay takes no action of its own: HandleActionClick is empty.
 */
using UnityEngine;
using System.Collections.Generic;

namespace PerformanceUpgrades
{
    // ----------------------------------------------------------------------------
    // PerformanceUpgradeStage_InsufficientPrevStageItems_Overlay
    // ----------------------------------------------------------------------------
    public class PerformanceUpgradeStage_InsufficientPrevStageItems_Overlay : Window,
        IPerformanceUpgradeOverlay
    {
        public PerformanceUpgradeBase_Overlay.InitInfo initInfo = null;
        public OwnedCarsManager.CarRecord CarRecord = null;
        public CarDB.CarMetaData CarMetaData = null;
        public UpgradeAttributeData UpgradeAttributeData = null;

        /// <summary>
        /// Repositioned once the hint text is set so the alignment is redone for the new text.
        /// </summary>
        private AlignUIElements _insufficientPartsAlign = null;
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

            // Must run before the Setup calls, which read _insufficientPartsAlign and
            // _upgradeStatItems.
            CacheReferences();

            SetupInsufficientPartsHintText();
            SetupItemCountText();
            SetupUpgradeStats();
        }

        private void CacheReferences()
        {
            _insufficientPartsAlign = EB.Util.FindComponentUnder<AlignUIElements>(this.gameObject, "InsufficientPartsAlign");

            List<GameObject> statObjs = EB.Util.GetSortedChildren(EB.Util.GetObjectExactMatch(this.gameObject, "Stats"), "UpgradeStat");
            _upgradeStatItems = new List<UpgradeStatItem>();

            foreach (GameObject statObj in statObjs)
            {
                _upgradeStatItems.Add(EB.Util.FindComponent<UpgradeStatItem>(statObj));
            }
        }

        private string GetStageText(int stageIdx)
        {
            string stageTxt = string.Empty;

            // Stage 0 gets the stock string and any other index n gets the stage-N format; for
            // example, 2 formats ID_UI_PERF_STAGE_N with 2.
            if (stageIdx == 0)
                stageTxt = EB.Localizer.GetString("ID_UI_PERF_STOCK");
            else
                stageTxt = EB.Localizer.Format("ID_UI_PERF_STAGE_N", stageIdx);
                
            return stageTxt;
        }

        private void SetupInsufficientPartsHintText()
        {
            int stageIdx = (int)initInfo.UpgradePartData.CurrentStage;

            string currTxt = GetStageText(stageIdx);
            // The message pairs CurrentStage with the stage after it, so a car at stage 0 reads as
            // stock followed by stage 1.
            string nextTxt = GetStageText(stageIdx + 1);

            string message = EB.Localizer.Format("ID_UI_PERF_UPGRADE_STAGE_POPUP_INSUFFICIENT_PARTS", currTxt, nextTxt);

            EB.UIUtils.SetLabelContents(this.gameObject, "InsufficientPartsTitleLabel", message, true);
            _insufficientPartsAlign.Reposition();
        }

        private void SetupItemCountText()
        {
            // The count is for the item of the current stage, not the next one, because
            // GetInventoryPartName uses CurrentStage.
            int invCount = EB.Sparx.Hub.Instance.InventoryManager.GetCount(GetInventoryPartName());

            string message = EB.Localizer.Format("ID_UI_PERF_UPGRADE_STAGE_POPUP_INSUFFICIENT_PARTS_ITEM_COUNT", invCount);

            EB.UIUtils.SetLabelContents(this.gameObject, "ItemCountLabel", message, true);
        }

        private string GetInventoryPartName()
        {
            int stageIdx = (int)initInfo.UpgradePartData.CurrentStage;
            // The car is looked up again by UpgradePartData.CarId instead of reusing CarRecord,
            // which came from CarUpgradeState.CarId, and its recipe is read without a null check.
            OwnedCarsManager.CarRecord carRecord = OwnedCarsManager.Instance.GetCar(initInfo.UpgradePartData.CarId);
            CarDB.CAR_CLASS carClass = carRecord.recipe.CarClass;

            // The inventory name depends on the car class, the current stage index and the upgrade
            // category together.
            return FastUtils.GetUpgradePartInventoryName(carClass, stageIdx, initInfo.UpgradeCategory);
        }

        private void SetupUpgradeStats()
        {
            EB.Debug.Log("{0} > SetupUpgradeStats > {1}", new object[] { this.GetType().Name, initInfo.UpgradeCategory.ToString() });

            // Get car's meta data to display stats on.
            CarDB.CarMetaData metaData = null;
            if (CarRecord != null &&
                CarRecord.recipe != null)
            {
                // The meta data is looked up by recipe name and stays null when the record or its
                // recipe is missing.
                metaData = CarDB.GetCarMetaData(CarRecord.recipe.Name);
            }

            var upg_displayStats = initInfo.UpgradePartData.DisplayStats;
            // The deltas compare the part's display stats against the meta data and the car's
            // total upgrade attributes, and each one has a StartValue and an EndValue.
            var upg_displayStats_deltas = UpgradePartData.DisplayStat.CompareToExisting(metaData, initInfo.CarUpgradeState.UpgradeAttributeDataTotal, upg_displayStats);

            int startStatIdx = 0;

            // Rows are filled by position: row i shows delta i, and rows past the delta count are
            // hidden, so 3 rows with 1 delta show only row 0.
            for (int i = 0, imax = _upgradeStatItems.Count; i < imax; ++i)
            {
                UpgradeStatItem statItem = _upgradeStatItems[i];

                if (statItem == null) { EB.Debug.LogError("{0} > SetupUpgradeStats > _upgradeStatItems[{1}] was null!", this.GetType().Name, i); continue; }

                if (i < upg_displayStats_deltas.Count)
                {
                    statItem.SetData(upg_displayStats_deltas[i]);
                    EB.Debug.Log("{0} > SetupUpgradeStats > display delta: {1}->{2}", new object[] { this.GetType().Name, upg_displayStats_deltas[i].StartValue, upg_displayStats_deltas[i].EndValue });
                    statItem.gameObject.SetActive(true);
                }
                else
                {
                    statItem.gameObject.SetActive(false);
                }
            }
        }
    }
}
