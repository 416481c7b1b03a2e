/*
 * Shows a popup for a busy mechanic that lets the player either pay hard currency for an instant
 * upgrade or move on to the speed-up popup. SetupWindow reads the
 * PerformanceUpgradePart_Popup.InitInfo handed over by the window manager and closes at once if it
 * or its Mechanic is missing. It then picks upgrade mode when both the car upgrade state and the
 * part data are present, and repair mode otherwise. For the window's lifetime it listens to
 * mechanics updates, re-reading the tracked mechanic by TaskId and closing once that task is gone.
 * The speed-up button fetches fresh car upgrade state from the server in a coroutine before
 * swapping this popup for the speed-up popup.
 */
using EB;
using System;
using System.Collections;

using UnityEngine;

namespace PerformanceUpgrades
{
    public class PerformanceUpgradeMechanicsBusy_Popup : Window
    {
        /// <summary>
        /// Data passed in by the opener. In repair mode CarUpgradeState and UpgradePartData can be
        /// null, so UpgradePartData is read only on the instant-upgrade path, which is wired up
        /// only in upgrade mode.
        /// </summary>
        public PerformanceUpgradePart_Popup.InitInfo initInfo;
        /// <summary>
        /// The mechanic task this popup follows. OnMechanicsUpdated replaces it with the refreshed
        /// record that has the same TaskId, so the speed-up request uses current CarId and category
        /// values.
        /// </summary>
        public MechanicsManager.MechanicInfo NextMechanicToFinish;

        private GameObject _closeButton;
        private GameObject _speedUpButtonContainer;
        private GameObject _UpgradePriceTag;

        protected override void SetupWindow()
        {
            base.SetupWindow();

            // Either level of the init data may be null. The as-cast also leaves initInfo null
            // when the data is of another type, and the check below catches that case.
            if ((windowInfo.initData != null) && windowInfo.initData.data != null)
            {
                initInfo = windowInfo.initData.data as PerformanceUpgradePart_Popup.InitInfo;
            }
            if (initInfo == null)
            {
                EB.Debug.LogError("{0} > No valid data passed in to open this popup! Closing ...", GetType().Name);
                CloseWindow();
                // Returning right after CloseWindow stops the window from caching references or
                // wiring handlers while it is closing.
                return;
            }

            NextMechanicToFinish = initInfo.Mechanic;
            if (NextMechanicToFinish == null)
            {
                EB.Debug.LogError("{0} > No valid Mechanic passed in to open this popup! Closing ...", GetType().Name);
                CloseWindow();
                return;
            }

            // Must run before the mode setup, because SetupRepairMode hides _UpgradePriceTag, and
            // before the speed-up button is looked up below.
            CacheReferences();

            // A hard-currency price needs both the upgrade state and the part data. If either is
            // missing, the popup offers only the speed-up path.
            if (initInfo.CarUpgradeState != null && initInfo.UpgradePartData != null)
            {
                SetupUpgradeMode();
            }
            else
            {
                SetupRepairMode();
            }

            SharedComponentButtonInputHandler upgradeInputHandler = _speedUpButtonContainer.FindComponent<SharedComponentButtonInputHandler>();
            // Runs ShowHurryPartPopup as a coroutine on this window, because it has to wait
            // several frames for the server reply.
            upgradeInputHandler.onClick += SafeAction.Wrap<UnityEngine.GameObject>(this, (obj) => 
            {
                this.StartCoroutine(ShowHurryPartPopup());
            });
            upgradeInputHandler.SetEnabled(true);

            BasicInputHandler closeInputHandler = _closeButton.FindComponent<BasicInputHandler>();
            closeInputHandler.EventListener.onClick += SafeAction.Wrap<UnityEngine.GameObject>(this, (obj) =>
            {
                UIAudioManager.Instance.PlayAudio("ff7_ui_button_back", AudioEmitter.PlayMode.OneShot);
                CloseWindow();
            });

            // A tap on the scrim behind the popup closes it just as the close button does.
            GameObject scrim = base.gameObject.GetObjectExactMatch("Scrim");
            UIEventListener.Get(scrim).onClick += SafeAction.Wrap<UnityEngine.GameObject>(this, (obj) => 
            {
                UIAudioManager.Instance.PlayAudio("ff7_ui_button_back", AudioEmitter.PlayMode.OneShot);
                CloseWindow();
            });

            // if an upgrade finishes on the server, close ourselves
            PerformanceUpgradeManager.Instance.MechanicsManager.OnMechanicsUpdated += OnMechanicsUpdated;
        }

        protected override void TeardownWindow()
        {
            // Pairs with the subscription at the end of SetupWindow, so the manager stops calling
            // OnMechanicsUpdated on a closed window. If setup returned early, no handler was
            // added, and removing a handler that was never added does nothing.
            PerformanceUpgradeManager.Instance.MechanicsManager.OnMechanicsUpdated -= OnMechanicsUpdated;
            base.TeardownWindow();
        }

        private void OnMechanicsUpdated()
        {
            MechanicsManager manager = PerformanceUpgradeManager.Instance.MechanicsManager;

            // Matching on TaskId rather than on the object finds the new MechanicInfo instance
            // after a refresh. If the list still has an entry with that TaskId, it becomes the
            // tracked mechanic. If there is none, the task is treated as finished.
            MechanicsManager.MechanicInfo updatedInfo = manager.Mechanics.Find(m => m.TaskId == NextMechanicToFinish.TaskId);

            if (updatedInfo != null)
            {
                NextMechanicToFinish = updatedInfo;
            }
            else
            {
                // it was probably finished on the server, so update the popup to ensure we don't still show
                // this mechanic as busy.
                CloseWindow();
            }
        }

        private void CacheReferences()
        {
            _closeButton = base.gameObject.GetObjectExactMatch("CloseButton");
            _speedUpButtonContainer = base.gameObject.GetObjectExactMatch("SpeedUpButton");
            _UpgradePriceTag = base.gameObject.GetObjectExactMatch("UpgradePriceTag");
        }

        private IEnumerator ShowHurryPartPopup()
        {
            // Blocks input during the server round trip. The blocker is removed after the wait
            // loop whether the request succeeded or not.
            BusyBlockerManager.Instance.AddBlocker(FastBlockerFlag.ServerCommunication, null);

            PerformanceUpgradeManager perfManager = PerformanceUpgradeManager.Instance;

            // The callback clears waitingForServer on both success and error, so the loop below
            // ends in either case. carUpgradeState stays null on error.
            bool waitingForServer = true;
            CarUpgradeState carUpgradeState = null;

            perfManager.GetUpgradesForSingleCar(NextMechanicToFinish.CarId, SafeAction.Wrap<string, CarUpgradeState>(this, (error, upgradeState) => 
            {
                if (string.IsNullOrEmpty(error))
                {
                    carUpgradeState = upgradeState;
                }

                waitingForServer = false;
            }));

            // Yields one frame at a time until the server callback has run.
            while (waitingForServer)
            {
                yield return null;
            }

            BusyBlockerManager.Instance.RemoveBlocker(FastBlockerFlag.ServerCommunication, null);

            if (carUpgradeState != null)
            {
                // Builds a new InitInfo from the server's data, so the speed-up popup sees current
                // part data for the mechanic's category rather than the data this popup opened
                // with. This local shadows the field of the same name.
                PerformanceUpgradePart_Popup.InitInfo initInfo = new PerformanceUpgradePart_Popup.InitInfo();
                initInfo.UpgradeCategory = NextMechanicToFinish.UpgradeCategory;
                initInfo.CarUpgradeState = carUpgradeState;
                initInfo.UpgradePartData = carUpgradeState.GetUpgradeData(NextMechanicToFinish.UpgradeCategory);
                initInfo.Mechanic = NextMechanicToFinish;

                WindowManager.WindowInitInfo initData = new WindowManager.WindowInitInfo();
                initData.sourceName = base.windowInfo.name;
                initData.data = initInfo;
                // Replace swaps this popup for the speed-up popup on the popup layer and names
                // this window as the source.
                WindowManager.Instance.Replace(FastWindowLayer.Popup, "PerformanceUpgradeSpeedup_Popup", initData);
            }
            else
            {
                // On a server error, or when no state comes back, the popup simply closes without
                // a message.
                CloseWindow();
            }
        }

        private void SetupUpgradeMode()
        {
            // The cost is truncated to int. A cost of 0 or below falls back to repair mode, so no
            // free instant purchase is offered. A cost of 25 shows "25" and wires the instant
            // button.
            int hcCost = (int)initInfo.UpgradePartData.HardCurrencyCost;
            if (hcCost <= 0)
            {
                // No instant upgrade price, so show the repair mode instead
                SetupRepairMode();
                return;
            }

            UIUtils.SetLabelContents(base.gameObject, "SpeedupBodyLabel", "ID_UI_MECHANIC_BUSY_UPGRADE_BODY");

            UIUtils.SetLabelContents(base.gameObject, "HardCurrencyLabel", hcCost.ToString());

            GameObject instantUpgradeButton = base.gameObject.GetObjectExactMatch("InstantUpgradeButton");

            SharedComponentButtonInputHandler instantUpgradeInputHandler = instantUpgradeButton.FindComponent<SharedComponentButtonInputHandler>();
            instantUpgradeInputHandler.onClick += SafeAction.Wrap<UnityEngine.GameObject>(this, (obj) => 
            {
                AttemptInstantUpgrade();
            });
            instantUpgradeInputHandler.SetEnabled(true);
        }

        /// <summary>
        /// Hides the instant button and the price tag, then calls Reposition on ButtonAlign so the
        /// remaining visible buttons are laid out again.
        /// </summary>
        private void SetupRepairMode()
        {
            UIUtils.SetLabelContents(base.gameObject, "SpeedupBodyLabel", "ID_UI_MECHANIC_BUSY_REPAIR_BODY");

            GameObject instantUpgradeButton = base.gameObject.GetObjectExactMatch("InstantUpgradeButton");
            instantUpgradeButton.SetActive(false);

            _UpgradePriceTag.SetActive(false);

            AlignUIElements buttonAlign = base.gameObject.FindComponentUnder<AlignUIElements>("ButtonAlign");
            buttonAlign.Reposition();
        }

        private void AttemptInstantUpgrade()
        {
            int hcCost = (int)initInfo.UpgradePartData.HardCurrencyCost;

            // Checks only the hard-currency amount, since the other two amounts are 0. A purchase
            // is sent only on COMPLETED, and FAILED does nothing further.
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

        private void DoPurchase(PerformanceUpgradeManager.PURCHASE_TYPE purchaseType)
        {
            // The purchase goes through BlockingUiAction with the ServerTransaction blocker. The
            // callback has three outcomes: an error string is shown as-is, a completed transaction
            // plays a sound and closes the popup, and any other result is logged and mapped to a
            // popup by its fail reason.
            PerformanceUpgradeManager.Instance.PurchasePartUpgrade(initInfo.UpgradePartData.CarId, initInfo.UpgradeCategory, purchaseType, false, false, BlockingUiAction.Wrap<string, CarUpgradeTransaction>(this, FastBlockerFlag.ServerTransaction, (error, transaction) =>
            {
                if (!string.IsNullOrEmpty(error))
                {
                    Generic_Popup.Open("ID_UI_ERROR_TITLE", error, true, new string[] { "ID_UI_OK" });
                }
                else if (transaction.TransactionComplete)
                {
                    // This popup calls DoPurchase only with HARD_CURRENCY, so here the
                    // hard-currency sound is the one that plays.
                    if (purchaseType == PerformanceUpgradeManager.PURCHASE_TYPE.HARD_CURRENCY || purchaseType == PerformanceUpgradeManager.PURCHASE_TYPE.SOFT_WITH_HARD_TOP_UP)
                    {
                        UIAudioManager.Instance.PlayAudio("ff7_ui_buy_hard_currency", AudioEmitter.PlayMode.OneShot);
                    }
                    else
                    {
                        UIAudioManager.Instance.PlayAudio("ff7_ui_buy_soft_currency", AudioEmitter.PlayMode.OneShot);
                    }
                    CloseWindow();
                }
                else
                {
                    EB.Debug.LogError("Error in transaction 'PurchasePartUpgrade' - code: {0} / \"{1}\".", (int)transaction.FailReason, transaction.FailReason.ToString());

                    switch (transaction.FailReason)
                    {
                        // All three shortage reasons share one popup. Its single OK button has
                        // index 0, so tapping it calls HandleGotoStore.
                        case CarUpgradeTransaction.TransactionFailureReason.INSUFFICIENT_NON_HARD_CURRENCY:
                        case CarUpgradeTransaction.TransactionFailureReason.INSUFFICIENT_HARD_CURRENCY:
                        case CarUpgradeTransaction.TransactionFailureReason.INSUFFICIENT_UPGRADE_POINTS:
                            Generic_Popup.Open("ID_UI_PURCHASE_INSUFFICIENT_FUNDS_TITLE", "ID_UI_PURCHASE_INSUFFICIENT_FUNDS_BODY", true, new string[] { "ID_UI_OK" }, SafeAction.Wrap<int>(this, (buttonIdx) =>
                            {
                                if (buttonIdx == 0)
                                {
                                    HandleGotoStore();
                                }
                            }));
                            break;
                        case CarUpgradeTransaction.TransactionFailureReason.INSUFFICIENT_USER_LEVEL:
                            EB.Debug.LogError("Error: According to the design, only stage upgrades are supposed to be level capped.");
                            // Formats the level required for the part's next stage into the
                            // localized message.
                            string stageLevelReq = Localizer.Format("ID_UI_PERF_UPGRADE_LEVEL_LOCKED", initInfo.UpgradePartData.NextStageLevelNeeded);
                            Generic_Popup.Open("ID_UI_ERROR_TITLE", stageLevelReq, true, new string[] { "ID_UI_OK" }, null);
                            break;
                        case CarUpgradeTransaction.TransactionFailureReason.UPGRADE_NOT_FOUND:
                            Generic_Popup.Open("ID_UI_ERROR_TITLE", "ID_UI_PERF_UPGRADE_NOT_FOUND", true, new string[] { "ID_UI_OK" }, null);
                            break;
                        // UNKNOWN and any reason not listed above share the generic error popup.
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
        }
    }
}
