/// <summary>
/// Card of a visual upgrade reward (a "vu_" inventory item): its icon and name.
/// </summary>
public class VURewardCard : RewardCardBase
{
    public void SetData(EB.Sparx.RedeemerItem item)
    {
        ShowRedeemer(item);
    }
}
