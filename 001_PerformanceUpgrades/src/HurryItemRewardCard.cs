/// <summary>
/// Card of a speed-up (hurry) item reward: its icon, name and how many.
/// </summary>
public class HurryItemRewardCard : RewardCardBase
{
    public void SetData(EB.Sparx.RedeemerItem item)
    {
        ShowRedeemer(item);
        EB.UIUtils.SetLabelContents(gameObject, "QuantityLabel", EB.Localizer.Format("ID_UI_STORE_COUNT", item.Quantity), true);
    }
}
