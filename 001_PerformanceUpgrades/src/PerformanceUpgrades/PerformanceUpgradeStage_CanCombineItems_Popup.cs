/*
 * Shows a popup where the owned parts of a car's current upgrade stage can be combined into a part
 * of the next stage. SetupWindow reads the InitInfo from the window's init data, looks up the
 * owned car and its metadata, caches named child objects, fills the labels and wires the buttons.
 * CacheReferences has to run before the label helpers and the SetData calls, because those use the
 * cached fields. Pressing combine sends a request to PerformanceUpgradeManager. On success this
 * popup is replaced by the ready-to-upgrade popup with the same InitInfo; otherwise a generic
 * popup shows the fail reason.
 */
using UnityEngine;
namespace PerformanceUpgrades
{
    public class PerformanceUpgradeStage_CanCombineItems_Popup : Window
    {
        /// <summary>
        /// Data the popup was opened with. It stays null when the init data is missing or holds
        /// another type, and SetupWindow then closes the window.
        /// </summary>
        public PerformanceUpgradePart_Popup.InitInfo initInfo;
        public OwnedCarsManager.CarRecord CarRecord;
        public CarDB.CarMetaData CarMetaData;
        public UpgradeAttributeData UpgradeAttributeData;
        /// <summary>
        /// Preview of the part after the upgrade; SetData gives it the ShowNextLevel state.
        /// </summary>
        private UpgradePart _upgradePartItemModified;
        /// <summary>
        /// Preview of the part as it is now; SetData gives it the Default state.
        /// </summary>
        private UpgradePart _upgradePartItemOriginal;
        private AlignUIElements _combinePriceAlign;
        private GameObject _closeButton;
        private GameObject _combineButtonContainer;
        private GameObject _combinePriceTag;
        protected override void SetupWindow()
        {
            base.SetupWindow();
            // Both the init data and its payload are checked. The as-cast yields null for a
            // payload of another type, so every unusable input ends in the null branch below.
            if (base.windowInfo.initData != null && base.windowInfo.initData.data != null)
            {
                initInfo = (base.windowInfo.initData.data as PerformanceUpgradePart_Popup.InitInfo);
            }
            if (initInfo == null)
            {
                EB.Debug.LogError("{0} > No valid data passed in to open this popup! Closing ...", GetType().Name);
                // Nothing else is set up after closing, so the cached fields and click handlers
                // stay unset.
                CloseWindow();
            }
            else
            {
                // The result is dereferenced on the next line, so the car id in the upgrade state
                // has to belong to an owned car.
                CarRecord = OwnedCarsManager.Instance.GetCar(initInfo.CarUpgradeState.CarId);
                CarMetaData = CarDB.GetCarMetaData(CarRecord.recipe.hash);
                UpgradeAttributeData = CarRecord.recipe.PerformanceUpgradeAttributeData;
                CacheReferences();
                SetupCombinePartsHintText();
                SetupItemCountText();
                SetupCombinePriceTag();
                _upgradePartItemOriginal.SetData(initInfo.CarUpgradeState, initInfo.UpgradePartData, UpgradePart.UpgradePartState.Default);
                _upgradePartItemModified.SetData(initInfo.CarUpgradeState, initInfo.UpgradePartData, UpgradePart.UpgradePartState.ShowNextLevel);
                // Input on both previews is switched off, so they only display and do not react to
                // clicks.
                BasicInputHandler basicInputHandler = EB.Util.FindComponent<BasicInputHandler>(_upgradePartItemModified.gameObject);
                basicInputHandler.SetEnabled(false);
                basicInputHandler = EB.Util.FindComponent<BasicInputHandler>(_upgradePartItemOriginal.gameObject);
                basicInputHandler.SetEnabled(false);
                SharedComponentButtonInputHandler sharedComponentButtonInputHandler = EB.Util.FindComponent<SharedComponentButtonInputHandler>(_combineButtonContainer);
                // The combine handler goes through SafeAction.Wrap bound to this window, and the
                // button is enabled only after the handler is attached.
                sharedComponentButtonInputHandler.onClick += EB.SafeAction.Wrap<GameObject>(this, delegate (GameObject obj)
                {
                    AttemptCombineItems();
                });
                sharedComponentButtonInputHandler.SetEnabled(true);
                BasicInputHandler basicInputHandler2 = EB.Util.FindComponent<BasicInputHandler>(_closeButton);
                basicInputHandler2.EventListener.onClick += EB.SafeAction.Wrap<GameObject>(this, delegate (GameObject obj)
                {
                    UIAudioManager.Instance.PlayAudio("ff7_ui_button_back", AudioEmitter.PlayMode.OneShot);
                    CloseWindow();
                });
                // A click on the Scrim object behind the popup closes it the same way as the close
                // button, with the same sound.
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
            _combineButtonContainer = EB.Util.GetObjectExactMatch(gameObject, "CombineButton");
            _combinePriceTag = EB.Util.GetObjectExactMatch(gameObject, "CombinePriceTag");
            _combinePriceAlign = EB.Util.FindComponentUnder<AlignUIElements>(_combinePriceTag, "Align");
            _upgradePartItemOriginal = EB.Util.FindComponentUnder<UpgradePart>(gameObject, "UpgradePartItemOriginal");
            _upgradePartItemModified = EB.Util.FindComponentUnder<UpgradePart>(gameObject, "UpgradePartItemModified");
        }
        private void AttemptCombineItems()
        {
            // The request names the next stage's part, not the current one; for CurrentStage 1 it
            // asks for the stage 2 part.
            string nextInventoryPartName = GetNextInventoryPartName();
            // BlockingUiAction wraps the callback with the server-transaction blocker flag. Only
            // TransactionComplete picks between the success and failure views.
            EB.Action<string, CombineInventoryPartTransaction> innerAction = BlockingUiAction.Wrap<string, CombineInventoryPartTransaction>(this, FastBlockerFlag.ServerTransaction, delegate (string err, CombineInventoryPartTransaction combineResult)
            {
                if (combineResult.TransactionComplete)
                {
                    ShowCombineSuccess(combineResult);
                }
                else
                {
                    ShowCombineFailure(combineResult);
                }
            });
            PerformanceUpgradeManager.Instance.CombineInventoryPart(nextInventoryPartName, innerAction);
        }
        private void ShowCombineSuccess(CombineInventoryPartTransaction combineResult)
        {
            WindowManager.WindowInitInfo windowInitInfo = new WindowManager.WindowInitInfo();
            windowInitInfo.sourceName = windowInfo.name;
            windowInitInfo.data = initInfo;
            // Replace swaps this popup for the ready-to-upgrade popup on the popup layer. It hands
            // on the same InitInfo so the new window shows the same car, part and category.
            WindowManager.Instance.Replace(FastWindowLayer.Popup, "PerformanceUpgradeStage_ReadyToUpgrade_Popup", windowInitInfo, null, false);
        }
        private void ShowCombineFailure(CombineInventoryPartTransaction combineResult)
        {
            // The body text puts FailReason's ToString between quotes after a fixed prefix.
            string bodyText = "Failed! Fail reason: '" + combineResult.FailReason.ToString() + "'";
            Generic_Popup.Open("COMBINE CARDS", bodyText, true, new string[] { "ID_UI_COMMON_OK" }, null);
        }
        /// <summary>
        /// Maps stage 0 to the stock string and formats any other index into the stage-N string, so
        /// 0 gives the stock text and 2 gives the stage text with 2.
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
        private void SetupCombinePartsHintText()
        {
            // With CurrentStage 0 the hint names stock and stage 1; with CurrentStage 2 it names
            // stages 2 and 3.
            int stageIdx = (int)initInfo.UpgradePartData.CurrentStage;
            string stageText = GetStageText(stageIdx);
            string stageText2 = GetStageText(stageIdx + 1);
            string bodyText = EB.Localizer.Format("ID_UI_PERF_UPGRADE_STAGE_POPUP_COMBINE_PARTS", stageText, stageText2);
            EB.UIUtils.SetLabelContents(gameObject, "CombinePartsTitleLabel", bodyText, true);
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
        private void SetupCombinePriceTag()
        {
            // Both price labels are written as 0, and the aligner is then repositioned so the tag
            // is laid out again after the text change.
            EB.UIUtils.SetLabelContents(_combinePriceTag, "SoftCurrencyLabel", "0", true);
            EB.UIUtils.SetLabelContents(_combinePriceTag, "UpgradePartsLabel", "0", true);
            _combinePriceAlign.Reposition();
        }
        private string GetInventoryPartName()
        {
            // This differs from GetNextInventoryPartName only in the stage passed, so the two
            // names always share car class and category.
            int stage = (int)initInfo.UpgradePartData.CurrentStage;
            CarDB.CAR_CLASS carClass = CarRecord.recipe.CarClass;
            var upgradeCategory = initInfo.UpgradeCategory;
            return FastUtils.GetUpgradePartInventoryName(carClass, stage, upgradeCategory);
        }
        private string GetNextInventoryPartName()
        {
            // One is added to the stage before the cast to int.
            int stage = (int)(initInfo.UpgradePartData.CurrentStage + 1);
            CarDB.CAR_CLASS carClass = CarRecord.recipe.CarClass;
            var upgradeCategory = initInfo.UpgradeCategory;
            return FastUtils.GetUpgradePartInventoryName(carClass, stage, upgradeCategory);
        }
    }
}
