/*
 * Shows a store popup for the "maxcars" item and buys it with hard currency. SetupWindow looks up
 * the item and its cheapest "hc" pricing, and closes straight away if either is missing. Otherwise
 * it caches child objects, shows the price, and wires the buy, close and scrim clicks. A buy click
 * passes through the funds check, either to DoPurchase or to the currency store. On success the
 * popup closes with init info whose data is true. The static MadeSlotPurchase lets the caller read
 * a boolean from the closing window's data, and it gives false for every closing path where no
 * data was attached.
 */
using UnityEngine;
using System.Collections.Generic;
using EB;
using EB.Sparx;

public class PurchaseCarSlot_Popup : Window
{
    GameObject _closeButton;
    GameObject _buyButton;
    UILabel _hardCurrencyLabel;
    AlignUIElements _hardCurrencyAlign;
    /// <summary>
    /// Cheapest "hc" pricing found in SetupWindow, and the source of the buy order in DoPurchase.
    /// </summary>
    GameStorePricing _buyPricing;
    /// <summary>
    /// Cost of that pricing, set through the out parameter. It is displayed and passed to the funds
    /// check.
    /// </summary>
    int _hcCost = -1;

    ////////////////////////////////////////////
    //  callback messages came back from show window
    ////////////////////////////////////////////
    static public bool MadeSlotPurchase(WindowManager.WindowInfo closingWindowInfo)
    {
        // Any null along the chain (window info, closing data or its data) leaves the answer
        // false. A non-null data value is unboxed as a bool.
        bool ans = false;
        if ((closingWindowInfo != null) && (closingWindowInfo.closingData != null) && (closingWindowInfo.closingData.data != null))
        {
            ans = (bool)closingWindowInfo.closingData.data;
        }
        return ans;
    }

    ////////////////////////////////////////////
    //  standard windows functions
    ////////////////////////////////////////////
    protected override void SetupWindow()
    {
        base.SetupWindow();

        string purchaseId = "maxcars";
        EB.Sparx.GameStoreItem gsi = EB.Sparx.Hub.Instance.GameStoreManager.GetItem(purchaseId);

        // Without the store item there is nothing to price, so the window closes before references
        // are cached or handlers wired.
        if (gsi == null)
        {
            EB.Debug.LogError("{0} > SetupWindow > GameStoreItem > '{1}' not found!", this.GetType().Name, purchaseId);
            CloseWindow();
            return;
        }

        _hcCost = -1;
        // Picks the cheapest price in the "hc" currency and writes its cost into _hcCost.
        _buyPricing = FastUtils.GetCheapestGameStorePricing(gsi, "hc", out _hcCost);
        if (_buyPricing == null)
        {
            EB.Debug.LogError("{0} > SetupWindow > GameStoreItem > HC pricing not found on item '{1}'!", this.GetType().Name, purchaseId);
            CloseWindow();
            return;
        }

        // This must precede SetupHardCurrencyText, which needs the label and align component
        // cached here.
        CacheReferences();
        SetupHardCurrencyText(_hcCost);

        // buy button
        SharedComponentButtonInputHandler buyButtonInputHandler = EB.Util.FindComponent<SharedComponentButtonInputHandler>(_buyButton);
        // The buy click only starts the funds check; the purchase itself waits for its result.
        buyButtonInputHandler.onClick += SafeAction.Wrap<GameObject>(this, caller =>
        {
            OnBuyClick();
        });
        buyButtonInputHandler.SetEnabled(true);

        // close button and scrim
        BasicInputHandler closeButtonInputHandler = EB.Util.FindComponent<BasicInputHandler>(_closeButton);
        closeButtonInputHandler.EventListener.onClick += SafeAction.Wrap<GameObject>(this, obj =>
        {
            UIAudioManager.Instance.PlayAudio("ff7_ui_button_back", AudioEmitter.PlayMode.All);
            CloseWindow();
        });

        GameObject scrim = EB.Util.GetObjectExactMatch(gameObject, "Scrim");
        // A click on the scrim closes the popup just as the close button does, without setting any
        // closing data.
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
        // Only the hard-currency amount is nonzero. Results other than COMPLETED and SENT_TO_STORE
        // do nothing and leave the popup open.
        CurrencyUIUtils.RunSufficientFundsChecks(_hcCost, 0, 0, SafeAction.Wrap<CurrencyUIUtils.SufficientFundsCheckResults>(this, results =>
        {
            switch (results)
            {
                case CurrencyUIUtils.SufficientFundsCheckResults.COMPLETED:
                    DoPurchase();
                    break;
                case CurrencyUIUtils.SufficientFundsCheckResults.SENT_TO_STORE:
                    WindowManager.Instance.Open(FastWindowLayer.Popup, "CurrencyStore_Screen");
                    break;
            }
        }));
    }


    void DoPurchase()
    {
        EB.Sparx.GameStoreBuyOrder order = new EB.Sparx.GameStoreBuyOrder(_buyPricing);
        // The result callback is wrapped with the ServerTransaction blocker flag. An empty or null
        // err means the purchase succeeded.
        Hub.Instance.GameStoreManager.BuyItem(order, BlockingUiAction.Wrap<string, List<RedeemerItem>>(this, FastBlockerFlag.ServerTransaction, (err, redeemerItems) =>
        {
            if (string.IsNullOrEmpty(err))
            {
                WindowManager.WindowInitInfo winInitInfo = new WindowManager.WindowInitInfo();
                winInitInfo.sourceName = this.GetType().Name;
                // This true value is what MadeSlotPurchase reports back to the caller.
                winInitInfo.data = true;	// mark screen as made purchase
                UIAudioManager.Instance.PlayAudio("ff7_ui_buy_hard_currency", AudioEmitter.PlayMode.All);
                // The sound plays before CloseWindow, which receives the init info carrying the
                // purchase flag.
                CloseWindow(winInitInfo);
            }
            else
            {
                // On error the popup stays open and the error text is shown.
                WindowManager.Instance.ShowError(err, null);
            }
        }));
    }

    void SetupHardCurrencyText(int cost)
    {
        _hardCurrencyLabel.text = cost.ToString();
        // Realigns the price group after the text changes.
        _hardCurrencyAlign.Reposition();
    }
}
