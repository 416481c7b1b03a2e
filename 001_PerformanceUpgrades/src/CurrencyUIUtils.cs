using EB.Sparx;

/// <summary>
/// Prices in more than one currency. Soft currency (sc), upgrade points (up) and time in seconds
/// (ts) can be bought with hard currency (hc) at the rates the login data gives
/// ("currencyConversion": how many of each one hc buys), each amount rounded up to whole hc.
/// </summary>
public static class CurrencyUIUtils
{
    public enum SufficientFundsCheckResults
    {
        // The player has the funds, having bought any shortfall; the purchase can go ahead.
        COMPLETED,
        SUFFICIENT = COMPLETED,
        // The player turned the offer down, or buying the shortfall failed.
        FAILED,
        // Not enough hard currency, and the player chose to go to the store.
        SENT_TO_STORE,
    }

    /// <summary>
    /// The rate of currency in toCurrency: numerator of currency for denominator of toCurrency
    /// (e.g. 100 and 1 for "sc" in "hc"). Only hc is sold against; an unknown rate is 0 for 1.
    /// </summary>
    public static void GetConversionRate(string currency, string toCurrency, out long numerator, out long denominator)
    {
        denominator = 1;
        numerator = 0;
        if (toCurrency != "hc")
        {
            EB.Debug.LogError("CurrencyUIUtils: no rates into {0}", toCurrency);
            return;
        }
        numerator = EB.Dot.Integer(currency, EB.Dot.Object("currencyConversion", Hub.Instance.LoginManager.LoginData, null), 0);
    }

    /// <summary>
    /// What the amounts cost in hard currency, each rounded up: e.g. 150 sc at 100 a piece is 2.
    /// </summary>
    public static long CalculateHardCurrencyCost(long softCurrency, long upgradePoints, long timeSeconds)
    {
        return HardCurrencyFor("sc", softCurrency) + HardCurrencyFor("up", upgradePoints) + HardCurrencyFor("ts", timeSeconds);
    }

    /// <summary>
    /// Buys the amounts with hard currency on the server; the callback gets null, or the error.
    /// The new balances reach the ResourcesManager with the reply.
    /// </summary>
    public static void CurrencyPurchase(long softCurrency, long upgradePoints, long timeSeconds, EB.Action<string> callback)
    {
        EndPoint api = Hub.Instance.ApiEndPoint;
        Request request = api.Post("/resources/currency-purchase");
        request.AddData("sc", softCurrency);
        request.AddData("up", upgradePoints);
        request.AddData("ts", timeSeconds);
        api.Service(request, response =>
        {
            if (callback != null)
            {
                callback(response.sucessful ? null : response.error.ToString());
            }
        });
    }

    /// <summary>
    /// Checks the player can pay the three amounts. A shortfall of sc or up is offered for hard
    /// currency (yes buys it); when the hard currency, the offer's price included, is short, the
    /// player is offered the store instead. The callback gets the outcome, at once when the funds
    /// are there.
    /// </summary>
    public static void RunSufficientFundsChecks(long hardCurrency, long softCurrency, long upgradePoints, EB.Action<SufficientFundsCheckResults> callback)
    {
        ResourcesManager resources = Hub.Instance.ResourcesManager;
        long softShort = System.Math.Max(0, softCurrency - resources.GetAmount("sc"));
        long pointsShort = System.Math.Max(0, upgradePoints - resources.GetAmount("up"));
        long topUp = CalculateHardCurrencyCost(softShort, pointsShort, 0);

        if (hardCurrency + topUp > resources.GetAmount("hc"))
        {
            Generic_Popup.Open("ID_UI_PURCHASE_INSUFFICIENT_FUNDS_TITLE", "ID_UI_PURCHASE_INSUFFICIENT_FUNDS_BODY", true,
                new string[] { "ID_UI_PURCHASE_INSUFFICIENT_FUNDS_GO_TO_STORE" },
                button => Answer(callback, button == 0 ? SufficientFundsCheckResults.SENT_TO_STORE : SufficientFundsCheckResults.FAILED));
        }
        else if (topUp == 0)
        {
            Answer(callback, SufficientFundsCheckResults.COMPLETED);
        }
        else
        {
            Generic_Popup.Open("ID_UI_PURCHASE_INSUFFICIENT_FUNDS_TITLE", EB.Localizer.Format("ID_UI_PURCHASE_CURRENCY_REPLACEMENT_BOTH", topUp), true,
                new string[] { "ID_UI_YES", "ID_UI_NO" },
                button =>
                {
                    if (button != 0)
                    {
                        Answer(callback, SufficientFundsCheckResults.FAILED);
                        return;
                    }
                    BusyBlockerManager.Instance.AddBlocker(FastBlockerFlag.ServerTransaction);
                    CurrencyPurchase(softShort, pointsShort, 0, error =>
                    {
                        BusyBlockerManager.Instance.RemoveBlocker(FastBlockerFlag.ServerTransaction);
                        if (error != null)
                        {
                            WindowManager.Instance.ShowError(FastUtils.LocalizeServerError(error));
                        }
                        Answer(callback, error == null ? SufficientFundsCheckResults.COMPLETED : SufficientFundsCheckResults.FAILED);
                    });
                });
        }
    }

    private static long HardCurrencyFor(string currency, long amount)
    {
        if (amount <= 0)
        {
            return 0;
        }
        long perHardCurrency;
        long hardCurrency;
        GetConversionRate(currency, "hc", out perHardCurrency, out hardCurrency);
        if (perHardCurrency <= 0)
        {
            EB.Debug.LogError("CurrencyUIUtils: no rate for {0}", currency);
            return 0;
        }
        return (amount * hardCurrency + perHardCurrency - 1) / perHardCurrency;
    }

    private static void Answer(EB.Action<SufficientFundsCheckResults> callback, SufficientFundsCheckResults result)
    {
        if (callback != null)
        {
            callback(result);
        }
    }
}
