/*
 * Shows a store popup for the "maxmechanics" item and buys it with hard currency. SetupWindow
 * first looks up the store item and its cheapest "hc" pricing, and closes the window at once if
 * either is missing. Only after both are found does it find the child objects, fill the price
 * label, and wire the buy, close and scrim clicks. A buy click runs the funds check, which leads
 * either to DoPurchase or to the currency store. A successful server purchase fires the
 * "OnMechanicPurchased" sequence event and closes the popup, while a failure shows the returned
 * error text.
 */
using UnityEngine;
using System.Collections.Generic;
using EB;
using EB.Sparx;

namespace PerformanceUpgrades
{
    public class PurchaseMechanic_Popup : Window
    {
        GameObject _closeButton;
        GameObject _buyButton;
        UILabel _hardCurrencyLabel;
        AlignUIElements _hardCurrencyAlign;
        /// <summary>
        /// Pricing chosen in SetupWindow. DoPurchase builds its buy order from this, so it is
        /// always set before the buy button is wired.
        /// </summary>
        GameStorePricing _buyPricing;
        /// <summary>
        /// Hard-currency cost of _buyPricing, written through the out parameter. It is shown in the
        /// label and passed to the funds check.
        /// </summary>
        int _hcCost = -1;

        ////////////////////////////////////////////
        //  standard windows functions
        ////////////////////////////////////////////
        protected override void SetupWindow()
        {
            base.SetupWindow();

            string purchaseId = "maxmechanics";
            EB.Sparx.GameStoreItem gsi = EB.Sparx.Hub.Instance.GameStoreManager.GetItem(purchaseId);

            // A missing store item ends setup here, before any references are cached or clicks
            // wired.
            if (gsi == null)
            {
                EB.Debug.LogError("{0} > SetupWindow > GameStoreItem > '{1}' not found!", this.GetType().Name, purchaseId);
                CloseWindow();
                return;
            }

            _hcCost = -1;
            // Of the item's prices in the "hc" currency, the cheapest is kept, and its cost is
            // written to _hcCost.
            _buyPricing = FastUtils.GetCheapestGameStorePricing(gsi, "hc", out _hcCost);
            if (_buyPricing == null)
            {
                EB.Debug.LogError("{0} > SetupWindow > GameStoreItem > HC pricing not found on item '{1}'!", this.GetType().Name, purchaseId);
                CloseWindow();
                return;
            }

            // This must run before SetupHardCurrencyText, which writes to the label found here.
            CacheReferences();
            SetupHardCurrencyText(_hcCost);

            // buy button
            SharedComponentButtonInputHandler buyButtonInputHandler = EB.Util.FindComponent<SharedComponentButtonInputHandler>(_buyButton);
            buyButtonInputHandler.onClick += SafeAction.Wrap<GameObject>(this, caller =>
            {
                OnBuyClick();
            });
            buyButtonInputHandler.SetEnabled(true);

            // close button and scrim
            BasicInputHandler closeButtonInputHandler = EB.Util.FindComponent<BasicInputHandler>(_closeButton);
            // The close button and the scrim behind the popup both play the back sound and close
            // the window without buying.
            closeButtonInputHandler.EventListener.onClick += SafeAction.Wrap<GameObject>(this, obj =>
            {
                UIAudioManager.Instance.PlayAudio("ff7_ui_button_back", AudioEmitter.PlayMode.All);
                CloseWindow();
            });

            GameObject scrim = EB.Util.GetObjectExactMatch(gameObject, "Scrim");
            UIEventListener.Get(scrim).onClick += SafeAction.Wrap<GameObject>(this, obj =>
            {
                UIAudioManager.Instance.PlayAudio("ff7_ui_button_back", AudioEmitter.PlayMode.All);
                CloseWindow();
            });
        }


        ////////////////////////////////////////////
        //  custom functions
        ////////////////////////////////////////////


        void CacheReferences()
        {
            _closeButton = EB.Util.GetObjectExactMatch(gameObject, "CloseButton");
            _buyButton = EB.Util.GetObjectExactMatch(gameObject, "BuyButton");
            _hardCurrencyLabel = EB.Util.FindComponentUnder<UILabel>(gameObject, "HardCurrencyLabel");
            _hardCurrencyAlign = EB.Util.FindComponentUnder<AlignUIElements>(gameObject, "Align");
        }

        void OnBuyClick()
        {
            // Only _hcCost is passed as a nonzero amount. Result values other than the two handled
            // below fall through the switch and leave the popup open.
            CurrencyUIUtils.RunSufficientFundsChecks(_hcCost, 0, 0, SafeAction.Wrap<CurrencyUIUtils.SufficientFundsCheckResults>(this, results =>
            {
                switch (results)
                {
                    case CurrencyUIUtils.SufficientFundsCheckResults.COMPLETED:
                        DoPurchase();
                        break;
                    case CurrencyUIUtils.SufficientFundsCheckResults.SENT_TO_STORE:
                        HandleGotoStore();
                        break;
                }
            }));
        }

        void HandleGotoStore()
        {
            WindowManager.Instance.Open(FastWindowLayer.Popup, "CurrencyStore_Screen");
        }

        void DoPurchase()
        {
            EB.Sparx.GameStoreBuyOrder order = new EB.Sparx.GameStoreBuyOrder(_buyPricing);
            // The callback is wrapped with the ServerTransaction blocker flag. A null or empty err
            // counts as success.
            Hub.Instance.GameStoreManager.BuyItem(order, BlockingUiAction.Wrap<string, List<RedeemerItem>>(this, FastBlockerFlag.ServerTransaction, (err, redeemerItems) =>
            {
                if (string.IsNullOrEmpty(err))
                {
                    // The sequence event is activated on this window's object before CloseWindow,
                    // while the window is still open.
                    EB.Sequence.Component.Activate(gameObject, "OnMechanicPurchased", typeof(SequenceEvent_GameEvent));
                    CloseWindow();
                    UIAudioManager.Instance.PlayAudio("ff7_ui_buy_hard_currency", AudioEmitter.PlayMode.All);
                }
                else
                {
                    // On failure the popup stays open, so the player can retry or close it.
                    WindowManager.Instance.ShowError(err, null);
                }
            }));
        }

        void SetupHardCurrencyText(int cost)
        {
            _hardCurrencyLabel.text = cost.ToString();
            // The aligned group is laid out again after the price text changes its width.
            _hardCurrencyAlign.Reposition();
        }
    }
}
