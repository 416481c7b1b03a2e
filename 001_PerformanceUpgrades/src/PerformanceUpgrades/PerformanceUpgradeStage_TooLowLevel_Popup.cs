/*
 * Shows an information-only popup for a part whose next upgrade stage needs a higher level than
 * the car has. SetupWindow reads the InitInfo from the window's init data and closes at once if it
 * is missing. Otherwise it resolves the car, caches named child objects, writes the required level
 * into the hint and shows the count of owned current-stage parts. Both part previews are shown
 * with their input switched off, and the close button and the scrim close the window.
 * CacheReferences must run before the helpers, which use the cached aligner and previews.
 */
using UnityEngine;
namespace PerformanceUpgrades
{
    public class PerformanceUpgradeStage_TooLowLevel_Popup : Window
    {
        /// <summary>
        /// Data the popup was opened with. It stays null when the init data is absent or of another
        /// type, and SetupWindow then closes the window.
        /// </summary>
        public PerformanceUpgradePart_Popup.InitInfo initInfo;
        public OwnedCarsManager.CarRecord CarRecord;
        public CarDB.CarMetaData CarMetaData;
        public UpgradeAttributeData UpgradeAttributeData;
        private UpgradePart _upgradePartItemModified;
        private UpgradePart _upgradePartItemOriginal;
        private GameObject _closeButton;
        private AlignUIElements _tooLowLevelAlign;
        protected override void SetupWindow()
        {
            base.SetupWindow();
            // The as-cast gives null for a payload of another type, so that case is handled like
            // missing data.
            if (base.windowInfo.initData != null && base.windowInfo.initData.data != null)
            {
                initInfo = (base.windowInfo.initData.data as PerformanceUpgradePart_Popup.InitInfo);
            }
            if (initInfo == null)
            {
                EB.Debug.LogError("{0} > No valid data passed in to open this popup! Closing ...", GetType().Name);
                // No further setup runs after closing, so the fields and click handlers stay
                // unset.
                CloseWindow();
            }
            else
            {
                // The record is dereferenced on the next line, so the upgrade state's car id has
                // to belong to an owned car.
                CarRecord = OwnedCarsManager.Instance.GetCar(initInfo.CarUpgradeState.CarId);
                CarMetaData = CarDB.GetCarMetaData(CarRecord.recipe.hash);
                UpgradeAttributeData = CarRecord.recipe.PerformanceUpgradeAttributeData;
                CacheReferences();
                SetupTooLowLevelHintText();
                SetupItemCountText();
                _upgradePartItemOriginal.SetData(initInfo.CarUpgradeState, initInfo.UpgradePartData, UpgradePart.UpgradePartState.Default);
                _upgradePartItemModified.SetData(initInfo.CarUpgradeState, initInfo.UpgradePartData, UpgradePart.UpgradePartState.ShowNextLevel);
                // Input on both previews is disabled, so they only display.
                BasicInputHandler basicInputHandler = EB.Util.FindComponent<BasicInputHandler>(_upgradePartItemModified.gameObject);
                basicInputHandler.SetEnabled(false);
                basicInputHandler = EB.Util.FindComponent<BasicInputHandler>(_upgradePartItemOriginal.gameObject);
                basicInputHandler.SetEnabled(false);
                BasicInputHandler basicInputHandler2 = EB.Util.FindComponent<BasicInputHandler>(_closeButton);
                basicInputHandler2.EventListener.onClick += EB.SafeAction.Wrap<GameObject>(this, delegate (GameObject obj)
                {
                    UIAudioManager.Instance.PlayAudio("ff7_ui_button_back", AudioEmitter.PlayMode.OneShot);
                    CloseWindow();
                });
                // A click on the Scrim behind the popup closes it with the same back sound as the
                // close button.
                GameObject gameObject = EB.Util.GetObjectExactMatch(this.gameObject, "Scrim");
                UIEventListener uIEventListener = UIEventListener.Get(gameObject);
                uIEventListener.onClick += EB.SafeAction.Wrap<GameObject>(this, delegate (GameObject obj)
                {
                    UIAudioManager.Instance.PlayAudio("ff7_ui_button_back", AudioEmitter.PlayMode.OneShot);
                    CloseWindow();
                });
            }
        }
        private void CacheReferences()
        {
            _closeButton = EB.Util.GetObjectExactMatch(gameObject, "CloseButton");
            _upgradePartItemOriginal = EB.Util.FindComponentUnder<UpgradePart>(gameObject, "UpgradePartItemOriginal");
            _upgradePartItemModified = EB.Util.FindComponentUnder<UpgradePart>(gameObject, "UpgradePartItemModified");
            _tooLowLevelAlign = EB.Util.FindComponentUnder<AlignUIElements>(gameObject, "TooLowLevelAlign");
        }
        /// <summary>
        /// Stage 0 gives the stock string and any other index the formatted stage-N string; no code
        /// in this class calls it.
        /// </summary>
        private string GetStageText(int stageIdx)
        {
            string result = string.Empty;
            if (stageIdx == 0)
            {
                result = EB.Localizer.GetString("ID_UI_PERF_STOCK");
            }
            else
            {
                result = EB.Localizer.Format("ID_UI_PERF_STAGE_N", stageIdx);
            }
            return result;
        }
        private void SetupTooLowLevelHintText()
        {
            // The required level from the part data goes into the hint; a value of 10 is formatted
            // into the too-low-level text as 10.
            int nextStageLevelNeeded = (int)initInfo.UpgradePartData.NextStageLevelNeeded;
            string bodyText = EB.Localizer.Format("ID_UI_PERF_UPGRADE_STAGE_POPUP_TOO_LOW_LEVEL", nextStageLevelNeeded);
            // The text goes into the label named InsufficientPartsTitleLabel, and the
            // too-low-level aligner is repositioned afterwards.
            EB.UIUtils.SetLabelContents(gameObject, "InsufficientPartsTitleLabel", bodyText, true);
            _tooLowLevelAlign.Reposition();
        }
        private void SetupItemCountText()
        {
            string inventoryPartName = GetInventoryPartName();
            // Owned count of the current stage's part, looked up by the name from
            // GetInventoryPartName.
            int count = EB.Sparx.Hub.Instance.InventoryManager.GetCount(inventoryPartName);
            string bodyText = EB.Localizer.Format("ID_UI_PERF_UPGRADE_STAGE_POPUP_INSUFFICIENT_PARTS_ITEM_COUNT", count);
            EB.UIUtils.SetLabelContents(gameObject, "ItemCountLabel", bodyText, true);
        }
        private string GetInventoryPartName()
        {
            int stage = (int)initInfo.UpgradePartData.CurrentStage;
            // The car is looked up again by the part data's car id, not taken from CarRecord, and
            // only its class is used.
            OwnedCarsManager.CarRecord car = OwnedCarsManager.Instance.GetCar(initInfo.UpgradePartData.CarId);
            CarDB.CAR_CLASS carClass = car.recipe.CarClass;
            var upgradeCategory = initInfo.UpgradeCategory;
            return FastUtils.GetUpgradePartInventoryName(carClass, stage, upgradeCategory);
        }
    }
}
