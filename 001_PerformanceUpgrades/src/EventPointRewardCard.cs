/// <summary>
/// Card of event points ("subevt"): the points and the event they count for; the caption is
/// shown under them when there is one.
/// </summary>
public class EventPointRewardCard : RewardCardBase
{
    public void SetData(EB.Sparx.RedeemerItem item, string caption)
    {
        EB.UIUtils.SetLabelContents(gameObject, "QuantityLabel", EB.Localizer.Format("ID_UI_POINTS_VALUE", item.Quantity), true);
        EB.UIUtils.SetLabelContents(gameObject, "CaptionLabel", caption, true);
    }
}
