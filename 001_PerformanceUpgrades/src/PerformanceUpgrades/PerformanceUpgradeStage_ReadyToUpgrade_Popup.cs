/*
 * Shows a popup that previews a stage upgrade for one part of a car and lets the player pay to
 * install it. SetupWindow reads the InitInfo from the window's init data and closes if it is
 * missing. Otherwise it resolves the car, caches named child objects and fills the description,
 * PI, price and stat rows before wiring the buttons. The install button first runs the
 * sufficient-funds checks. If they complete, DoPurchase asks PerformanceUpgradeManager to buy the
 * stage upgrade with soft currency; if they send the player to the store, the currency store
 * opens.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
namespace PerformanceUpgrades
{
    public class PerformanceUpgradeStage_ReadyToUpgrade_Popup : Window
    {
        /// <summary>
        /// Data the popup was opened with, which can be handed on by the combine popup. It stays
        /// null when the init data is absent or of another type.
        /// </summary>
        public PerformanceUpgradePart_Popup.InitInfo initInfo;
        public OwnedCarsManager.CarRecord CarRecord;
        public CarDB.CarMetaData CarMetaData;
        public UpgradeAttributeData UpgradeAttributeData;
        private AlignUIElements _piAligner;
        private UpgradePart _upgradePartItemOriginal;
        private UpgradePart _upgradePartItemModified;
        /// <summary>
        /// One stat row component per UpgradeStat child of the Stats object, in the order
        /// GetSortedChildren returns. SetupUpgradeStats fills them by index.
        /// </summary>
        private List<UpgradeStatItem> _upgradeStatItems;
        private GameObject _installButton;
        private GameObject _closeButton;
        protected override void SetupWindow()
        {
            base.SetupWindow();
            // The as-cast gives null for a payload of another type, so that case ends in the same
            // closing branch as missing data.
            if (base.windowInfo.initData != null && base.windowInfo.initData.data != null)
            {
                initInfo = (base.windowInfo.initData.data as PerformanceUpgradePart_Popup.InitInfo);
            }
            if (initInfo == null)
            {
                EB.Debug.LogError("{0} > No valid data passed in to open this popup! Closing ...", GetType().Name);
                CloseWindow();
            }
            else
            {
                // The record is dereferenced on the next line, so the upgrade state's car id has
                // to belong to an owned car.
                CarRecord = OwnedCarsManager.Instance.GetCar(initInfo.CarUpgradeState.CarId);
                CarMetaData = CarDB.GetCarMetaData(CarRecord.recipe.hash);
                UpgradeAttributeData = CarRecord.recipe.PerformanceUpgradeAttributeData;
                // CacheReferences must come first, since every setup call after it reads the
                // cached aligner, buttons, previews or stat rows.
                CacheReferences();
                SetupDescriptionText();
                SetupPIText();
                SetupInstallPriceTagText();
                SetupUpgradeStats();
                _upgradePartItemOriginal.SetData(initInfo.CarUpgradeState, initInfo.UpgradePartData, UpgradePart.UpgradePartState.Default);
                _upgradePartItemModified.SetData(initInfo.CarUpgradeState, initInfo.UpgradePartData, UpgradePart.UpgradePartState.ShowNextLevel);
                // The flag is set only after SetData has filled both previews.
                _upgradePartItemOriginal.ignoreDataUpdates = true;
                _upgradePartItemModified.ignoreDataUpdates = true;
                SharedComponentButtonInputHandler sharedComponentButtonInputHandler = EB.Util.FindComponent<SharedComponentButtonInputHandler>(_installButton);
                sharedComponentButtonInputHandler.onClick += EB.SafeAction.Wrap<GameObject>(this, delegate (GameObject obj)
                {
                    AttemptInstall();
                });
                // The install button is enabled only once its handler is attached.
                sharedComponentButtonInputHandler.SetEnabled(true);
                BasicInputHandler basicInputHandler = EB.Util.FindComponent<BasicInputHandler>(_closeButton);
                basicInputHandler.EventListener.onClick += EB.SafeAction.Wrap<GameObject>(this, delegate (GameObject obj)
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
                // Input on both previews is disabled, so they only display.
                BasicInputHandler basicInputHandler2 = EB.Util.FindComponent<BasicInputHandler>(_upgradePartItemOriginal.gameObject);
                basicInputHandler2.SetEnabled(false);
                basicInputHandler2 = EB.Util.FindComponent<BasicInputHandler>(_upgradePartItemModified.gameObject);
                basicInputHandler2.SetEnabled(false);
            }
        }
        private void AttemptInstall()
        {
            // Both costs are cast to int and handed to the funds check together with a zero first
            // amount.
            int softCurrencyCost = (int)initInfo.UpgradePartData.SoftCurrencyCost;
            int upgradePointCost = (int)initInfo.UpgradePartData.UpgradePointCost;
            CurrencyUIUtils.RunSufficientFundsChecks(0L, softCurrencyCost, upgradePointCost, EB.SafeAction.Wrap<CurrencyUIUtils.SufficientFundsCheckResults>(this, delegate (CurrencyUIUtils.SufficientFundsCheckResults results)
            {
                switch (results)
                {
                    case CurrencyUIUtils.SufficientFundsCheckResults.COMPLETED:
                        DoPurchase();
                        break;
                    // A failed check does nothing here, so the popup stays open.
                    case CurrencyUIUtils.SufficientFundsCheckResults.FAILED:
                        break;
                    case CurrencyUIUtils.SufficientFundsCheckResults.SENT_TO_STORE:
                        HandleGotoStore();
                        break;
                }
            }));
        }
        private void DoPurchase()
        {
            string carId = initInfo.UpgradePartData.CarId;
            PerformanceUpgradeManager.PURCHASE_TYPE purchaseType = PerformanceUpgradeManager.PURCHASE_TYPE.SOFT_CURRENCY;
            // The callback closes this window first in every case, then shows the error through
            // WindowManager when err is non-empty, or plays the purchase sound otherwise.
            EB.Action<string, CarUpgradeTransaction> innerAction = BlockingUiAction.Wrap<string, CarUpgradeTransaction>(this, FastBlockerFlag.ServerTransaction, delegate (string err, CarUpgradeTransaction transaction)
            {
                CloseWindow();
                if (!string.IsNullOrEmpty(err))
                {
                    WindowManager.Instance.ShowError(err, null);
                }
                else
                {
                    UIAudioManager.Instance.PlayAudio("ff7_ui_buy_soft_currency", AudioEmitter.PlayMode.OneShot);
                }
            });
            // The purchase always uses the soft-currency type and names the car by the part data's
            // car id and the InitInfo's category.
            PerformanceUpgradeManager.Instance.PurchaseStageUpgrade(carId, initInfo.UpgradeCategory, purchaseType, false, false, innerAction);
        }
        private void HandleGotoStore()
        {
            WindowManager.Instance.Open(FastWindowLayer.Popup, "CurrencyStore_Screen", null, null, false);
        }
        private void CacheReferences()
        {
            _piAligner = EB.Util.FindComponentUnder<AlignUIElements>(gameObject, "PIAligner");
            _installButton = EB.Util.GetObjectExactMatch(gameObject, "InstallButton");
            _closeButton = EB.Util.GetObjectExactMatch(gameObject, "CloseButton");
            _upgradePartItemOriginal = EB.Util.FindComponentUnder<UpgradePart>(gameObject, "UpgradePartItemOriginal");
            _upgradePartItemModified = EB.Util.FindComponentUnder<UpgradePart>(gameObject, "UpgradePartItemModified");
            // Stat rows are collected in sorted order, so their order on screen decides which
            // delta each row receives.
            List<GameObject> list = EB.Util.GetSortedChildren(EB.Util.GetObjectExactMatch(gameObject, "Stats"), "UpgradeStat");
            _upgradeStatItems = new List<UpgradeStatItem>();
            foreach (GameObject item in list)
            {
                _upgradeStatItems.Add(EB.Util.FindComponent<UpgradeStatItem>(item));
            }
        }
        private void SetupDescriptionText()
        {
            // Both label keys come from the category name in upper case: the subtitle key is the
            // base key and the body key adds the full-description suffix.
            string text = "ID_UI_UPGRADE_CATEGORY_" + initInfo.UpgradeCategory.ToString().ToUpper();
            EB.UIUtils.SetLabelContents(gameObject, "SubTitleLabel", text, true);
            string bodyText = text + "_DESC_FULL";
            EB.UIUtils.SetLabelContents(gameObject, "BodyLabel", bodyText, true);
        }
        private void SetupPIText()
        {
            int pi = CarRecord.pi;
            // The increase is added to the current PI as an EB.SafeInt, and the result is cast
            // back to int. For example, PI 500 plus an increase of 20 shows 500 and 520.
            int num = (int)((EB.SafeInt)pi + initInfo.UpgradePartData.PIIncrease);
            EB.UIUtils.SetLabelContents(gameObject, "PIOriginalValLabel", pi.ToString(), true);
            EB.UIUtils.SetLabelContents(gameObject, "PIModifiedValLabel", num.ToString(), true);
            _piAligner.Reposition();
        }
        private void SetupInstallPriceTagText()
        {
            GameObject objectExactMatch = EB.Util.GetObjectExactMatch(_installButton, "UpgradePriceTag");
            GameObject objectExactMatch2 = EB.Util.GetObjectExactMatch(objectExactMatch, "SoftCurrencyLabel");
            GameObject objectExactMatch3 = EB.Util.GetObjectExactMatch(objectExactMatch, "SoftCurrencyIcon");
            GameObject objectExactMatch4 = EB.Util.GetObjectExactMatch(objectExactMatch, "UpgradePartsLabel");
            GameObject objectExactMatch5 = EB.Util.GetObjectExactMatch(objectExactMatch, "UpgradePartsIcon");
            // Each label and icon is looked up under the price tag and shown only when its cost is
            // above zero. A free soft-currency cost hides both its label and icon, and the same
            // holds for upgrade points.
            if (objectExactMatch2 != null)
            {
                objectExactMatch2.SetActive((int)initInfo.UpgradePartData.SoftCurrencyCost > 0);
                // The soft-currency label is looked up under the label object itself, while the
                // upgrade-parts label further down is looked up under the price tag.
                EB.UIUtils.SetLabelContents(objectExactMatch2, "SoftCurrencyLabel", initInfo.UpgradePartData.SoftCurrencyCost, true);
            }
            if (objectExactMatch3 != null)
            {
                objectExactMatch3.SetActive((int)initInfo.UpgradePartData.SoftCurrencyCost > 0);
            }
            if (objectExactMatch4 != null)
            {
                objectExactMatch4.SetActive((int)initInfo.UpgradePartData.UpgradePointCost > 0);
                EB.UIUtils.SetLabelContents(objectExactMatch, "UpgradePartsLabel", initInfo.UpgradePartData.UpgradePointCost, true);
            }
            if (objectExactMatch5 != null)
            {
                objectExactMatch5.SetActive((int)initInfo.UpgradePartData.UpgradePointCost > 0);
            }
            // The aligner is repositioned after the visibility changes so the shown labels and
            // icons are laid out again.
            EB.Util.FindComponent<AlignUIElements>(objectExactMatch).Reposition();
        }
        private void SetupUpgradeStats()
        {
            EB.Debug.Log("{0} > SetupUpgradeStats > {1}", GetType().Name, initInfo.UpgradeCategory.ToString());
            CarDB.CarMetaData carMetaData = null;
            // The stat baseline comes from the metadata of the car being upgraded. If there is no
            // car record or recipe, null is passed instead.
            if (CarRecord != null && CarRecord.recipe != null)
            {
                carMetaData = CarDB.GetCarMetaData(CarRecord.recipe.Name);
            }
            List<UpgradePartData.DisplayStat> displayStats = initInfo.UpgradePartData.DisplayStats;
            // Compares the part's display stats with the baseline metadata and the car's total
            // upgrade attributes, giving one delta per row to show.
            List<UpgradePartData.DisplayStatDelta> list = UpgradePartData.DisplayStat.CompareToExisting(carMetaData, initInfo.CarUpgradeState.UpgradeAttributeDataTotal, displayStats);
            int i = 0;
            // Rows are matched to deltas by index. With four rows and two deltas, rows 0 and 1
            // show deltas 0 and 1 and rows 2 and 3 are hidden. A null row is only logged.
            for (int count = _upgradeStatItems.Count; i < count; i++)
            {
                UpgradeStatItem upgradeStatItem = _upgradeStatItems[i];
                if (upgradeStatItem == null)
                {
                    EB.Debug.LogError("{0} > SetupUpgradeStats > _upgradeStatItems[{1}] was null!", GetType().Name, i);
                }
                else if (i < list.Count)
                {
                    upgradeStatItem.SetData(list[i]);
                    EB.Debug.Log("{0} > SetupUpgradeStats > display delta: {1}->{2}", GetType().Name, list[i].StartValue, list[i].EndValue);
                    upgradeStatItem.gameObject.SetActive(true);
                }
                else
                {
                    upgradeStatItem.gameObject.SetActive(false);
                }
            }
        }
    }
}
