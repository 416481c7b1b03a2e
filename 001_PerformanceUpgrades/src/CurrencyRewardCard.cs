/// <summary>
/// Card of a currency reward (hc, sc or up): its icon and the amount, which the reward popups add
/// to their currency bar when the card lands there.
/// </summary>
public class CurrencyRewardCard : RewardCardBase
{
    /// <summary>
    /// The reward's currency and the amount of it; the popups add up the rewards of one currency
    /// into one of these.
    /// </summary>
    public class ItemInfo
    {
        public EB.Sparx.RedeemerItem Redeemer;
        public int Quantity;
    }

    public int Quantity { get; private set; }

    /// <summary>The currency's code, e.g. "hc".</summary>
    public string CurrencyType { get; private set; }

    public void SetData(ItemInfo info)
    {
        Quantity = info.Quantity;
        CurrencyType = info.Redeemer.Data;
        ShowRedeemer(info.Redeemer);
        EB.UIUtils.SetLabelContents(gameObject, "QuantityLabel", Quantity, true);
    }
}
