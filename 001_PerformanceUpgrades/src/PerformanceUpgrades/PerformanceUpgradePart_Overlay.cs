/*
 * Shows one performance-part upgrade for a car and buys it, either with soft currency through
 * HandleActionClick or with hard currency through the instant-upgrade button. SetupWindow reads
 * the InitInfo passed to the window and resolves the car record. It then caches child references
 * and fills the description, level, price, upgrade-point and stat labels; the caching has to come
 * first because every later setup step reads the cached fields. Both purchase paths end in
 * DoPurchase. Its server callback either closes this window with a RefreshData close info so the
 * parent reloads, or turns the failure reason into a popup, one of which can retry the purchase
 * with a hard-currency top-up.
 */
using UnityEngine;
using System.Collections.Generic;

namespace PerformanceUpgrades
{
	// ----------------------------------------------------------------------------
	// PerformanceUpgradePart_Overlay
	// ----------------------------------------------------------------------------
	public class PerformanceUpgradePart_Overlay : Window,
		IPerformanceUpgradeOverlay
	{
        /// <summary>
        /// Assigned from the window's init data in SetupWindow; nearly every method reads
        /// UpgradePartData, UpgradeCategory or CarUpgradeState from it, so they can only run after
        /// SetupWindow has set it.
        /// </summary>
        public PerformanceUpgradeBase_Overlay.InitInfo initInfo = null;
        public OwnedCarsManager.CarRecord CarRecord = null;
        public CarDB.CarMetaData CarMetaData = null;
        public UpgradeAttributeData UpgradeAttributeData = null;

        /// <summary>
        /// Holds one entry per stat object returned for "UpgradeStat" under "Stats", in the
        /// returned order; entries can be null, and SetupUpgradeStats logs and skips those.
        /// </summary>
        private List<UpgradeStatItem> _upgradeStatItems = null;
        /// <summary>
        /// Both the click handler and the price tag are looked up from this object, so
        /// CacheReferences must set it before SetupWindow wires the click and before
        /// SetupUpgradePriceTagsText runs.
        /// </summary>
        private GameObject _instantUpgradeButton = null;
        private UpgradePointsDisplay _upgradePointsDisplay = null;

		// ==============================================
		// public methods
		// ==============================================
        public void HandleActionClick()
        {
            // The action button on the overlay leads to the soft-currency purchase.
            AttemptRegularUpgrade();
        }

		// ==============================================
		// SetupWindow
		// ==============================================
        protected override void SetupWindow()
		{
            base.SetupWindow();

            // The payload is cast with as, so a missing or wrongly typed payload leaves initInfo
            // null and the check below closes the window.
            if (windowInfo.initData != null && windowInfo.initData.data != null)
                initInfo = (windowInfo.initData.data as PerformanceUpgradeBase_Overlay.InitInfo);

            // Returning right after CloseWindow keeps the remaining setup from dereferencing a
            // null initInfo.
            if (initInfo == null) { EB.Debug.LogError("{0} > No valid data passed in to open this popup! Closing ...", this.GetType().Name); CloseWindow(); return; }

            // The car is found by the id in the upgrade state, and its recipe is used on the next
            // lines without a null check, so the id must belong to an owned car.
            CarRecord = OwnedCarsManager.Instance.GetCar(initInfo.CarUpgradeState.CarId);
            CarMetaData = CarDB.GetCarMetaData(CarRecord.recipe.hash);
            UpgradeAttributeData = CarRecord.recipe.PerformanceUpgradeAttributeData;

            // Runs before any Setup call because each of them reads the cached fields.
            CacheReferences();

            SetupDescriptionText();
            SetupPartLevelText();
            SetupUpgradePriceTagsText();
            SetupUpgradePoints();
            SetupUpgradeStats();

            // The instant upgrade is wired here in code, while the regular upgrade comes in
            // through HandleActionClick.
            var input_handler = EB.Util.FindComponent<SharedComponentButtonInputHandler>(_instantUpgradeButton);
            input_handler.onClick += EB.SafeAction.Wrap<GameObject>(this, (obj) =>
            {
                AttemptInstantUpgrade();
            });
            input_handler.SetEnabled(true);
		}

        private void CloseAndRefreshParent()
        {
            // This local shadows the initInfo field; it is a fresh WindowInitInfo for closing, not
            // the upgrade data.
            var initInfo = new WindowManager.WindowInitInfo();
            initInfo.sourceName = windowInfo.name;
            var closeInfo = new PerformanceUpgradeBase_Overlay.CloseInfo();
            // RefreshData together with this window's name as source tells whatever receives the
            // close which overlay closed and that its data must be reloaded.
            closeInfo.CloseType = PerformanceUpgradeBase_Overlay.CloseType.RefreshData;
            initInfo.data = closeInfo;
            CloseWindow(initInfo);
        }

        private void AttemptRegularUpgrade()
        {
            // With no part data there is nothing to buy, so the window closes with a refresh
            // request instead of sending a purchase.
            if (initInfo == null || initInfo.UpgradePartData == null)
            {
                EB.Debug.LogError("{0} > AttemptRegularUpgrade > Invalid data. Close and refresh ...", new object[] { });
                CloseAndRefreshParent();
                return;
            }

            int softCurrency = (int)initInfo.UpgradePartData.SoftCurrencyCost;
            int upgradePoints = (int)initInfo.UpgradePartData.UpgradePointCost;

            // No client-side funds check runs for soft currency; any shortfall comes back from the
            // server as a failure reason handled in DoPurchase.
            DoPurchase(PerformanceUpgradeManager.PURCHASE_TYPE.SOFT_CURRENCY);
        }
		
        private void AttemptInstantUpgrade()
        {
            // Unlike the regular path, the hard-currency cost is checked on the client first, and
            // the purchase is sent only when that check reports COMPLETED.
            int hardCurrency = (int)initInfo.UpgradePartData.HardCurrencyCost;

            CurrencyUIUtils.RunSufficientFundsChecks(hardCurrency, 0L, 0L, EB.SafeAction.Wrap<CurrencyUIUtils.SufficientFundsCheckResults>(this, (results) =>
            {
                // COMPLETED buys, SENT_TO_STORE opens the currency store, and FAILED or any other
                // result leaves the window as it is.
                switch (results)
                {
                    case CurrencyUIUtils.SufficientFundsCheckResults.COMPLETED:
                        DoPurchase(PerformanceUpgradeManager.PURCHASE_TYPE.HARD_CURRENCY);
                        break;

                    case CurrencyUIUtils.SufficientFundsCheckResults.FAILED:
                        // Do nothing; user did not want to make a purchase.
                        break;

                    case CurrencyUIUtils.SufficientFundsCheckResults.SENT_TO_STORE:
                        HandleGotoStore();
                        break;

                    default:
                        break;
                }
            }));
        }

        /// <param name="purchaseType">Type of the purchase.</param>
        private void DoPurchase(PerformanceUpgradeManager.PURCHASE_TYPE purchaseType)
        {
            // Requests an upgrade of this category for the car in UpgradePartData. The callback
            // handles three outcomes in order: an error string, a completed transaction, or a
            // failure reason.
            PerformanceUpgradeManager.Instance.PurchasePartUpgrade(initInfo.UpgradePartData.CarId,
                initInfo.UpgradeCategory,
                purchaseType,
                false,
                false,
                BlockingUiAction.Wrap<string, CarUpgradeTransaction>(this, FastBlockerFlag.ServerTransaction, (error, transaction) =>
                {
                    // A non-empty error string is shown as is, and the transaction is not read in
                    // that case.
                    if (!string.IsNullOrEmpty(error))
                    {
                        Generic_Popup.Open("ID_UI_ERROR_TITLE", error, true, new string[] { "ID_UI_OK" }, null);
                        return;
                    }

                    // On success the upgrade sound plays and the window closes with a refresh, so
                    // the parent redraws the new part level.
                    if (transaction.TransactionComplete)
                    {
                        UIAudioManager.Instance.PlayAudio("ff7_ui_garage_upgrade_part");
                        CloseAndRefreshParent();
                    }
                    else
                    {
                        EB.Debug.LogError("Error in transaction 'PurchasePartUpgrade' - code: {0} / \"{1}\".", (int)transaction.FailReason, transaction.FailReason.ToString());
                        switch (transaction.FailReason)
                        {
                            // Only the first popup button, index 0, opens the store; any other
                            // index just dismisses the popup.
                            case CarUpgradeTransaction.TransactionFailureReason.INSUFFICIENT_HARD_CURRENCY:
                                Generic_Popup.Open("ID_UI_PURCHASE_INSUFFICIENT_FUNDS_TITLE", "ID_UI_PURCHASE_INSUFFICIENT_FUNDS_BODY", true, new string[] { "ID_UI_OK" },
                                    EB.SafeAction.Wrap<int>(this, (buttonIdx) =>
                                    {
                                        if (buttonIdx == 0) HandleGotoStore();
                                    })
                                );
                                break;

                            case CarUpgradeTransaction.TransactionFailureReason.INSUFFICIENT_NON_HARD_CURRENCY:
                            case CarUpgradeTransaction.TransactionFailureReason.INSUFFICIENT_UPGRADE_POINTS:
                                // HCReplacement is the hard-currency amount offered in place of
                                // the missing currency or points. For example, 25 is formatted
                                // into the yes/no body, and Yes (index 0) reruns DoPurchase as
                                // SOFT_WITH_HARD_TOP_UP, whose result goes through this same
                                // callback again.
                                int hcAmount = (int)transaction.HCReplacement;
                                string bodyTxt = EB.Localizer.Format("ID_UI_PURCHASE_CURRENCY_REPLACEMENT_BOTH", new object[] { hcAmount });
                                Generic_Popup.Open("ID_UI_PURCHASE_INSUFFICIENT_FUNDS_TITLE", bodyTxt, true, new string[] { "ID_UI_YES", "ID_UI_NO" },
                                    EB.SafeAction.Wrap<int>(this, (buttonIndex) =>
                                    {
                                        if (buttonIndex == 0) // Yes
                                        {
                                            DoPurchase(PerformanceUpgradeManager.PURCHASE_TYPE.SOFT_WITH_HARD_TOP_UP);
                                        }
                                    })
                                );
                                break;

                            case CarUpgradeTransaction.TransactionFailureReason.INSUFFICIENT_USER_LEVEL:
                                {
                                    EB.Debug.LogError("Error: According to the design, only stage upgrades are supposed to be level capped.");
                                    // The message shows NextStageLevelNeeded from the part data
                                    // this window opened with.
                                    string errorStr = EB.Localizer.Format("ID_UI_PERF_UPGRADE_LEVEL_LOCKED", initInfo.UpgradePartData.NextStageLevelNeeded);
                                    Generic_Popup.Open("ID_UI_ERROR_TITLE", errorStr, true, new string[] { "ID_UI_OK" }, null);
                                    break;
                                }

                            case CarUpgradeTransaction.TransactionFailureReason.UPGRADE_NOT_FOUND:
                                Generic_Popup.Open("ID_UI_ERROR_TITLE", "ID_UI_PERF_UPGRADE_NOT_FOUND", true, new string[] { "ID_UI_OK" }, null);
                                break;

                            case CarUpgradeTransaction.TransactionFailureReason.NEEDS_MECHANIC:
                                // A busy-mechanic failure opens the mechanics-busy popup instead
                                // of an error box.
                                ShowMechanicsBusyPopup();
                                break;

                            // UNKNOWN and any reason not listed above share the generic error
                            // popup.
                            case CarUpgradeTransaction.TransactionFailureReason.UNKNOWN:
                            default:
                                Generic_Popup.Open("ID_UI_ERROR_TITLE", "ID_UI_PERF_UPGRADE_UNKNOWN_ERROR", true, new string[] { "ID_UI_OK" }, null);
                                break;
                        }
                    }
                })
            );
        }

        private void ShowMechanicsBusyPopup()
        {
            var popupData = new PerformanceUpgradePart_Popup.InitInfo();
            popupData.UpgradeCategory = initInfo.UpgradeCategory;
            popupData.CarUpgradeState = initInfo.CarUpgradeState;
            // The popup gets part data read again from CarUpgradeState for this category, rather
            // than the UpgradePartData this window opened with.
            popupData.UpgradePartData = initInfo.CarUpgradeState.GetUpgradeData(initInfo.UpgradeCategory);

            var mechanics = PerformanceUpgradeManager.Instance.MechanicsManager.GetSortedMechanics();
            MechanicsManager.MechanicInfo mechanic = null;
            // Only the first of the sorted mechanics is passed on; when the list is empty,
            // Mechanic is null.
            if (mechanics.Count > 0)
                mechanic = mechanics[0];
            popupData.Mechanic = mechanic;

            var windowInit = new WindowManager.WindowInitInfo();
            // The source name here is the class name, whereas CloseAndRefreshParent uses
            // windowInfo.name.
            windowInit.sourceName = GetType().Name;
            windowInit.data = popupData;
            WindowManager.Instance.Open(FastWindowLayer.Popup, "PerformanceUpgradeMechanicsBusy_Popup",
                windowInit, null, false);
        }

        private void HandleGotoStore()
        {
            // The store opens on the popup layer with no init info.
            WindowManager.Instance.Open(FastWindowLayer.Popup, "CurrencyStore_Screen", null, null, false);
        }

        private void CacheReferences()
        {
            // Each field is matched by a fixed child name, so renaming InstantUpgradeButton,
            // Stats, UpgradeStat or UpgradePointsDisplay in the window's objects affects the
            // matching field.
            _instantUpgradeButton = EB.Util.GetObjectExactMatch(this.gameObject, "InstantUpgradeButton");
            List<GameObject> statObjs = EB.Util.GetSortedChildren(EB.Util.GetObjectExactMatch(this.gameObject, "Stats"), "UpgradeStat");
            _upgradeStatItems = new List<UpgradeStatItem>();
            _upgradePointsDisplay = EB.Util.FindComponentUnder<UpgradePointsDisplay>(this.gameObject, "UpgradePointsDisplay");

            foreach (GameObject statObj in statObjs)
            {
                // Each stat object adds exactly one entry whatever FindComponent returns, so list
                // index i always matches the i-th stat object.
                _upgradeStatItems.Add(EB.Util.FindComponent<UpgradeStatItem>(statObj));
            }
        }

        private void SetupDescriptionText()
        {
            // The key is built from the enum name in upper case. For a value named Turbo this
            // gives ID_UI_UPGRADE_CATEGORY_TURBO and, for the body,
            // ID_UI_UPGRADE_CATEGORY_TURBO_DESC_FULL, so each category needs both keys.
            string categoryLabel = "ID_UI_UPGRADE_CATEGORY_" + initInfo.UpgradeCategory.ToString().ToUpper();
            EB.UIUtils.SetLabelContents(this.gameObject, "SubTitleLabel", categoryLabel, true);

            string descLabel = categoryLabel + "_DESC_FULL";
            EB.UIUtils.SetLabelContents(this.gameObject, "BodyLabel", descLabel, true);
        }

        private void SetupPartLevelText()
        {
            int currentLevel = (int)initInfo.UpgradePartData.CurrentProgress;
            // The level shown is the one this purchase would reach: with CurrentProgress 2 and
            // MaxLevels 5, the labels read 3 and the progress text formatted with 5.
            int editedLevel = currentLevel + 1;
            int totalLevels = (int)initInfo.UpgradePartData.MaxLevels;
            EB.UIUtils.SetLabelContents(this.gameObject, "PartLevelModifiedValLabel", editedLevel.ToString(), true);
            EB.UIUtils.SetLabelContents(this.gameObject, "PartLevelModifiedMaxLabel", EB.Localizer.Format("ID_UI_PERF_UPGRADE_PROGRESS", totalLevels.ToString()), true);
        }

        private void SetupUpgradePriceTagsText()
        {
            GameObject instantUpgradePriceTagObj = EB.Util.GetObjectExactMatch(_instantUpgradeButton, "UpgradePriceTag");
            SetupInstantUpgradePriceTag(instantUpgradePriceTagObj);
        }

        private void SetupInstantUpgradePriceTag(GameObject container)
        {
            EB.UIUtils.SetLabelContents(container, "HardCurrencyLabel", initInfo.UpgradePartData.HardCurrencyCost, true);
            // The tag is repositioned after its label changes so the alignment follows the new
            // cost text.
            EB.Util.FindComponent<AlignUIElements>(container).Reposition();
        }

        private void SetupUpgradePoints()
        {
            int pointsRequired = 0;
            int increase = (int)initInfo.UpgradePartData.PIIncrease;

            // Points are only shown when PIIncrease is not negative and the part can progress to
            // the next stage; otherwise 0 is passed. For example, NextPerformanceCost 430 and
            // PerformanceCost 400 give 30, with the cast applied after the subtraction.
            if (increase >= 0 && initInfo.UpgradePartData.CanProgressToNextStage)
            {
                pointsRequired = (int)(initInfo.UpgradePartData.NextPerformanceCost - initInfo.UpgradePartData.PerformanceCost);
            }

            // Current and maximum stages come from the car's overall upgrade state, not from this
            // part.
            _upgradePointsDisplay.SetUpgradePoints(
                (int)initInfo.CarUpgradeState.CurrentUpgradeStages,
                (int)initInfo.CarUpgradeState.MaxUpgradeStages,
                pointsRequired);
        }

		// ==============================================
		// SetupUpgradeStats
		// ==============================================
		private void SetupUpgradeStats()
        {
            EB.Debug.Log("{0} > SetupUpgradeStats > {1}", new object[] { this.GetType().Name, initInfo.UpgradeCategory.ToString() });

            // Get car's meta data to display stats on.
            CarDB.CarMetaData metaData = null;
            // Stat baselines come from the upgraded car's CarRecord; with no recipe, metaData
            // stays null.
            if (CarRecord != null &&
                CarRecord.recipe != null)
            {
                metaData = CarDB.GetCarMetaData(CarRecord.recipe.Name);
            }

            var upg_displayStats = initInfo.UpgradePartData.DisplayStats;
            // The deltas are built from the part's display stats, the meta data and the car's
            // total upgrade attributes; each one carries a Name, StartValue and EndValue, as the
            // log below shows.
            var upg_displayStats_deltas = UpgradePartData.DisplayStat.CompareToExisting(metaData, initInfo.CarUpgradeState.UpgradeAttributeDataTotal, upg_displayStats);

            int startStatIdx = 0;

            // Rows are filled by position: row i shows delta i and rows past the delta count are
            // hidden. With 4 rows and 2 deltas, rows 0 and 1 show and rows 2 and 3 are hidden.
            for (int i = 0, imax = _upgradeStatItems.Count; i < imax; ++i)
            {
                UpgradeStatItem statItem = _upgradeStatItems[i];

                if (statItem == null) { EB.Debug.LogError("{0} > SetupUpgradeStats > _upgradeStatItems[{1}] was null!", this.GetType().Name, i); continue; }

                if (i < upg_displayStats_deltas.Count)
                {
                    statItem.SetData(upg_displayStats_deltas[i]);
                    EB.Debug.Log("{0} > SetupUpgradeStats > display delta: {1}:{2}->{3}", new object[] { this.GetType().Name, upg_displayStats_deltas[i].Name,
                        upg_displayStats_deltas[i].StartValue, upg_displayStats_deltas[i].EndValue });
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
