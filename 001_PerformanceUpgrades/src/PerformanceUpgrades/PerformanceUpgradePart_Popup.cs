/*
 * Shows one performance upgrade part of an owned car and lets the player buy it instantly with
 * hard currency or through a regular purchase. SetupWindow reads an InitInfo from the window
 * manager and looks up the owned car by the upgrade state's CarId. It then caches child objects
 * and fills in the description, part level, PI preview, price tags and stat rows before wiring the
 * buttons. Purchases go through DoPurchase, which shows errors and closes on success. When soft
 * currency or upgrade points run short, it offers to retry with a hard-currency top-up. The
 * mechanics-busy popup passes its data in this same InitInfo type.
 */
using EB;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PerformanceUpgrades
{
    public class PerformanceUpgradePart_Popup : Window
    {
        /// <summary>
        /// Opening data. This popup reads CarUpgradeState and UpgradePartData without null checks,
        /// so the opener must set both. UpgradeCategory selects the description keys and the
        /// purchase category. Mechanic is read by the mechanics-busy popup, not here.
        /// </summary>
        public class InitInfo
        {
            public PerformanceUpgradeManager.UPGRADE_CATEGORY UpgradeCategory;
            public UpgradePartData UpgradePartData;
            public CarUpgradeState CarUpgradeState;
            public MechanicsManager.MechanicInfo Mechanic;
        }

        public InitInfo initInfo;
        /// <summary>
        /// The owned-car record for the upgrade state's CarId. Its pi is the base for the PI
        /// preview, and its recipe supplies the metadata lookups.
        /// </summary>
        public OwnedCarsManager.CarRecord CarRecord;
        public CarDB.CarMetaData CarMetaData;
        public UpgradeAttributeData UpgradeAttributeData;

        private AlignUIElements _piAligner;
        private AlignUIElements _partLevelModifiedAlign;
        private AlignUIElements _buttonAlign;

        private UpgradePart _upgradePartItem;
        /// <summary>
        /// Holds one entry per UpgradeStat child of Stats, in sorted order. The i-th display stat
        /// goes to the i-th entry, and SetupUpgradeStats logs and skips null entries.
        /// </summary>
        private List<UpgradeStatItem> _upgradeStatItems;

        private GameObject _instantUpgradeButton;
        private GameObject _regularUpgradeButton;
        private GameObject _closeButton;

        protected override void SetupWindow()
        {
            base.SetupWindow();

            if ((windowInfo.initData != null) && windowInfo.initData.data != null)
            {
                initInfo = windowInfo.initData.data as InitInfo;
            }
            // The as-cast gives null for missing or wrong-typed data. Closing and returning skips
            // the rest of setup, all of which depends on initInfo.
            if (initInfo == null)
            {
                EB.Debug.LogError("{0} > No valid data passed in to open this popup! Closing ...", GetType().Name);
                CloseWindow();
                return;
            }

            CarRecord = OwnedCarsManager.Instance.GetCar(initInfo.CarUpgradeState.CarId);
            CarMetaData = CarDB.GetCarMetaData(CarRecord.recipe.hash);
            UpgradeAttributeData = CarRecord.recipe.PerformanceUpgradeAttributeData;

            // Must come first, because each Setup call below uses the cached aligners, buttons and
            // stat items.
            CacheReferences();
            SetupDescriptionText();
            SetupPartLevelText();
            SetupPIText();
            SetupUpgradePriceTagsText();
            SetupUpgradeStats();

            // The part item is display-only here: it is drawn in its Default state, and its input
            // handler is turned off at the end of setup.
            _upgradePartItem.SetData(initInfo.CarUpgradeState, initInfo.UpgradePartData, UpgradePart.UpgradePartState.Default);

            SharedComponentButtonInputHandler instantUpgradeInputHandler = _instantUpgradeButton.FindComponent<SharedComponentButtonInputHandler>();
            instantUpgradeInputHandler.onClick += SafeAction.Wrap<UnityEngine.GameObject>(this, (obj) =>
            {
                AttemptInstantUpgrade();
            });
            instantUpgradeInputHandler.SetEnabled(true);

            SharedComponentButtonInputHandler regularUpgradeInputHandler = _regularUpgradeButton.FindComponent<SharedComponentButtonInputHandler>();
            regularUpgradeInputHandler.onClick += SafeAction.Wrap<UnityEngine.GameObject>(this, (obj) => 
            {
                AttemptRegularUpgrade();
            });
            regularUpgradeInputHandler.SetEnabled(true);

            BasicInputHandler closeInputHandler = _closeButton.FindComponent<BasicInputHandler>(); 
            closeInputHandler.EventListener.onClick += SafeAction.Wrap<UnityEngine.GameObject>(this, (obj) =>
            {
                UIAudioManager.Instance.PlayAudio("ff7_ui_button_back", AudioEmitter.PlayMode.OneShot);
                CloseWindow();
            });

            GameObject scrim = base.gameObject.GetObjectExactMatch("Scrim");
            UIEventListener.Get(scrim).onClick += SafeAction.Wrap<UnityEngine.GameObject>(this, (obj) => 
            {
                UIAudioManager.Instance.PlayAudio("ff7_ui_button_back", AudioEmitter.PlayMode.OneShot);
                CloseWindow();
            });

            BasicInputHandler upgradePartInputHandler = _upgradePartItem.gameObject.FindComponent<BasicInputHandler>();
            upgradePartInputHandler.SetEnabled(false);
        }

        private void AttemptInstantUpgrade()
        {
            // The hard-currency cost is truncated to int for the funds check. The other two
            // amounts passed are 0.
            int hcCost = (int)initInfo.UpgradePartData.HardCurrencyCost;

            CurrencyUIUtils.RunSufficientFundsChecks(hcCost, 0, 0, SafeAction.Wrap<CurrencyUIUtils.SufficientFundsCheckResults>(this, (results) =>
            {
                switch (results)
                {
                    case CurrencyUIUtils.SufficientFundsCheckResults.COMPLETED:
                            DoPurchase(PerformanceUpgradeManager.PURCHASE_TYPE.HARD_CURRENCY);
                        break;
                    case CurrencyUIUtils.SufficientFundsCheckResults.FAILED:
                        break;
                    case CurrencyUIUtils.SufficientFundsCheckResults.SENT_TO_STORE:
                            HandleGotoStore();
                        break;
                }
            }));
        }

        /// <summary>
        /// No funds check runs on the client here. The server reports any shortage, and DoPurchase
        /// turns it into the top-up offer.
        /// </summary>
        private void AttemptRegularUpgrade()
        {
            DoPurchase(PerformanceUpgradeManager.PURCHASE_TYPE.SOFT_CURRENCY);
        }

        private void DoPurchase(PerformanceUpgradeManager.PURCHASE_TYPE purchaseType)
        {
            PerformanceUpgradeManager.Instance.PurchasePartUpgrade(initInfo.UpgradePartData.CarId, initInfo.UpgradeCategory, purchaseType, false, false, BlockingUiAction.Wrap<string, CarUpgradeTransaction>(this, FastBlockerFlag.ServerTransaction, (error, transaction) => 
            {
                if (!string.IsNullOrEmpty(error))
                {
                    Generic_Popup.Open("ID_UI_ERROR_TITLE", error, true, new string[] { "ID_UI_OK" });
                }
                else if (transaction.TransactionComplete)
                {
                    // The same sound plays whatever the purchase type, including a top-up retry.
                    UIAudioManager.Instance.PlayAudio("ff7_ui_garage_upgrade_part", AudioEmitter.PlayMode.OneShot);
                    CloseWindow();
                }
                else
                {
                    EB.Debug.LogError("Error in transaction 'PurchasePartUpgrade' - code: {0} / \"{1}\".", (int)transaction.FailReason, transaction.FailReason.ToString());

                    switch (transaction.FailReason)
                    {
                        // A hard-currency shortage shows a single OK button (index 0) that opens
                        // the currency store.
                        case CarUpgradeTransaction.TransactionFailureReason.INSUFFICIENT_HARD_CURRENCY:
                            Generic_Popup.Open("ID_UI_PURCHASE_INSUFFICIENT_FUNDS_TITLE", "ID_UI_PURCHASE_INSUFFICIENT_FUNDS_BODY", true, new string[] { "ID_UI_OK" }, SafeAction.Wrap<int>(this, (buttonIdx) =>
                            {
                                if (buttonIdx == 0)
                                {
                                    HandleGotoStore();
                                }
                            }));
                            break;
                        case CarUpgradeTransaction.TransactionFailureReason.INSUFFICIENT_NON_HARD_CURRENCY:
                        case CarUpgradeTransaction.TransactionFailureReason.INSUFFICIENT_UPGRADE_POINTS:
                            // The transaction's HCReplacement is truncated to int and formatted
                            // into the offer. Choosing Yes (index 0) calls DoPurchase again with
                            // SOFT_WITH_HARD_TOP_UP, and that result comes back through this same
                            // callback. So if the retry also reports a shortage of this kind, the
                            // offer appears again.
                            int hcReplacement = (int)transaction.HCReplacement;
                            string replacementStr = Localizer.Format("ID_UI_PURCHASE_CURRENCY_REPLACEMENT_BOTH", hcReplacement);

                            Generic_Popup.Open("ID_UI_PURCHASE_INSUFFICIENT_FUNDS_TITLE", replacementStr, true, new string[] { "ID_UI_YES", "ID_UI_NO" }, SafeAction.Wrap<int>(this, (buttonIndex) =>
                            {
                                if (buttonIndex == 0)
                                {
                                    // purchase with hard+soft funds combo                                                      
                                    DoPurchase(PerformanceUpgradeManager.PURCHASE_TYPE.SOFT_WITH_HARD_TOP_UP);
                                }
                            }));
                            break;
                        case CarUpgradeTransaction.TransactionFailureReason.INSUFFICIENT_USER_LEVEL:
                            EB.Debug.LogError("Error: According to the design, only stage upgrades are supposed to be level capped.");
                            string stageLevelReq = Localizer.Format("ID_UI_PERF_UPGRADE_LEVEL_LOCKED", initInfo.UpgradePartData.NextStageLevelNeeded);
                            Generic_Popup.Open("ID_UI_ERROR_TITLE", stageLevelReq, true, new string[] { "ID_UI_OK" }, null);
                            break;
                        case CarUpgradeTransaction.TransactionFailureReason.UPGRADE_NOT_FOUND:
                            Generic_Popup.Open("ID_UI_ERROR_TITLE", "ID_UI_PERF_UPGRADE_NOT_FOUND", true, new string[] { "ID_UI_OK" }, null);
                            break;
                        case CarUpgradeTransaction.TransactionFailureReason.UNKNOWN:
                        default:
                            Generic_Popup.Open("ID_UI_ERROR_TITLE", "ID_UI_PERF_UPGRADE_UNKNOWN_ERROR", true, new string[] { "ID_UI_OK" }, null);
                            break;
                    }
                }
            }));
        }

        private void HandleGotoStore()
        {
            // Open, unlike Replace, places the store on the popup layer while this popup stays in
            // place.
            WindowManager.Instance.Open(FastWindowLayer.Popup, "CurrencyStore_Screen");
        }

        private void CacheReferences()
        {
            _piAligner = base.gameObject.FindComponentUnder<AlignUIElements>("PIAligner");
            _partLevelModifiedAlign = base.gameObject.FindComponentUnder<AlignUIElements>("PartLevelModifiedAlign");
            _buttonAlign = base.gameObject.FindComponentUnder<AlignUIElements>("ButtonAlign");

            _instantUpgradeButton = _buttonAlign.gameObject.GetObjectExactMatch("InstantUpgradeButton");
            _regularUpgradeButton = _buttonAlign.gameObject.GetObjectExactMatch("UpgradeButton");
            _closeButton = base.gameObject.GetObjectExactMatch("CloseButton");

            _upgradePartItem = base.gameObject.FindComponentUnder<UpgradePart>("UpgradePartItem");

            // The sorted order of these children decides which row shows which stat.
            List<GameObject> statObjects = base.gameObject.GetObjectExactMatch("Stats").GetSortedChildren("UpgradeStat");
            _upgradeStatItems = new List<UpgradeStatItem>();
            foreach (GameObject statObj in statObjects)
            {
                _upgradeStatItems.Add(statObj.FindComponent<UpgradeStatItem>());
            }
        }

        private void SetupDescriptionText()
        {
            // Keys come from the uppercased enum name. For a category named Engine this gives
            // ID_UI_UPGRADE_CATEGORY_ENGINE, and ID_UI_UPGRADE_CATEGORY_ENGINE_DESC_FULL for the
            // body.
            string categoryName = "ID_UI_UPGRADE_CATEGORY_" + initInfo.UpgradeCategory.ToString().ToUpper();
            UIUtils.SetLabelContents(base.gameObject, "SubTitleLabel", categoryName);

            string descKey = categoryName + "_DESC_FULL";
            UIUtils.SetLabelContents(base.gameObject, "BodyLabel", descKey);
        }

        private void SetupPartLevelText()
        {
            // The current level is the progress value for this category.
            int modifiedLevel = (int)initInfo.UpgradePartData.CurrentProgress;
            modifiedLevel = modifiedLevel + 1; // increment by 1 to make it a level, not a progress value

            // The max level count is the highest possible "level" of this part category.
            int maxLevel = (int)initInfo.UpgradePartData.MaxLevels;

            // With CurrentProgress 2 and MaxLevels 5, the value label shows "3" and the max label
            // gets "5" through the ID_UI_PERF_UPGRADE_PROGRESS format.
            UIUtils.SetLabelContents(base.gameObject, "PartLevelModifiedValLabel", modifiedLevel.ToString());
            UIUtils.SetLabelContents(base.gameObject, "PartLevelModifiedMaxLabel", Localizer.Format("ID_UI_PERF_UPGRADE_PROGRESS", maxLevel.ToString()));

            // Repositioned after the text is set, so the aligner lays out the labels using their
            // new contents.
            _partLevelModifiedAlign.Reposition();
        }

        private void SetupPIText()
        {
            int origPI = CarRecord.pi;
            // The base pi is cast to EB.SafeInt, PIIncrease is added, and the sum is cast back to
            // int. For example, pi 450 with PIIncrease 12 shows 450 and 462.
            int modifiedPI = (int)((EB.SafeInt)origPI + initInfo.UpgradePartData.PIIncrease);

            UIUtils.SetLabelContents(base.gameObject, "PIOriginalValLabel", origPI.ToString());
            UIUtils.SetLabelContents(base.gameObject, "PIModifiedValLabel", modifiedPI.ToString());

            _piAligner.Reposition();
        }

        private void SetupUpgradePriceTagsText()
        {
            GameObject container = _instantUpgradeButton.GetObjectExactMatch("UpgradePriceTag");
            SetupInstantUpgradePriceTag(container);

            container = _regularUpgradeButton.GetObjectExactMatch("UpgradePriceTag");
            SetupRegularUpgradePriceTag(container);
        }

        private void SetupInstantUpgradePriceTag(GameObject container)
        {
            // HardCurrencyCost is shown here even when it is 0, unlike the mechanics-busy popup,
            // which switches to repair mode in that case.
            UIUtils.SetLabelContents(container, "HardCurrencyLabel", initInfo.UpgradePartData.HardCurrencyCost);
            container.FindComponent<AlignUIElements>().Reposition();
        }

        private void SetupRegularUpgradePriceTag(GameObject container)
        {
            UIUtils.SetLabelContents(container, "SoftCurrencyLabel", initInfo.UpgradePartData.SoftCurrencyCost);
            UIUtils.SetLabelContents(container, "UpgradePartsLabel", initInfo.UpgradePartData.UpgradePointCost);

            GameObject timeLabel = container.GetObjectExactMatch("TimeLabel");
            GameObject timeIcon = container.GetObjectExactMatch("TimeIcon");
            GameObject divider = container.GetObjectExactMatch("Divider");
           
            // The time row shows only when UpgradeTime truncated to int is above 0. A value of 0
            // hides the label, the icon and the divider. Any positive value is passed to
            // Localizer.FormatTime.
            if ((int)initInfo.UpgradePartData.UpgradeTime > 0)
            {
                timeLabel.SetActive(true);
                timeIcon.SetActive(true);
                divider.SetActive(true);
                UIUtils.SetLabelContents(timeLabel, "TimeLabel", Localizer.FormatTime((int)initInfo.UpgradePartData.UpgradeTime, true, true));
            }
            else
            {
                timeLabel.SetActive(false);
                timeIcon.SetActive(false);
                divider.SetActive(false);
            }

            // Repositioned after the show/hide toggles, so the aligner works from the elements
            // that are now active.
            container.FindComponent<AlignUIElements>().Reposition();
        }

        private void SetupUpgradeStats()
        {
            EB.Debug.Log("{0} > SetupUpgradeStats > {1}", GetType().Name, initInfo.UpgradeCategory.ToString());

            CarDB.CarMetaData playerCarMetaData = null;

            // Stats are compared against the upgraded car's metadata when its record and
            // recipe exist. Otherwise null is passed to CompareToExisting.
            if (CarRecord != null && CarRecord.recipe != null)
            {
                playerCarMetaData = CarDB.GetCarMetaData(CarRecord.recipe.Name);
            }

            var rawDisplayStats = initInfo.UpgradePartData.DisplayStats;

            // The result is compared against the car's metadata and the upgrade state's total
            // attribute data. Its entries match the stat rows by index.
            var finalDisplayStats = UpgradePartData.DisplayStat.CompareToExisting(playerCarMetaData, initInfo.CarUpgradeState.UpgradeAttributeDataTotal, rawDisplayStats);

            // Setup the display stats - empty spaces will be hidden
            for (int i = 0; i < _upgradeStatItems.Count; ++i)
            {
                UpgradeStatItem item = _upgradeStatItems[i];
                if (item == null)
                {
                    EB.Debug.LogError("{0} > SetupUpgradeStats > _upgradeStatItems[{1}] was null!", GetType().Name, i);
                    continue;
                }

                // With 4 rows and 3 stats, rows 0 to 2 are filled and shown and row 3 is hidden.
                // With 5 stats and 4 rows, the fifth stat is not shown.
                if (i < finalDisplayStats.Count)
                {
                    item.SetData(finalDisplayStats[i]);
                    EB.Debug.Log("{0} > SetupUpgradeStats > display delta: {1}->{2}", GetType().Name, finalDisplayStats[i].StartValue, finalDisplayStats[i].EndValue);
                    item.gameObject.SetActive(true);
                }
                else
                {
                    item.gameObject.SetActive(false);
                }
            }
        }
    }
}
