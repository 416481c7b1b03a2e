/// <summary>
/// Card of a car reward ("car" or "vucar"): the car's picture and name.
/// </summary>
public class CarRewardCard : RewardCardBase
{
    public void SetData(EB.Sparx.RedeemerItem item)
    {
        ShowRedeemer(item);
    }
}
