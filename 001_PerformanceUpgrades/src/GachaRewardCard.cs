using EB.Sparx;

/// <summary>
/// Card of a prize box (gacha token) reward: the box's token picture and name, and how many
/// tokens when more than one.
/// </summary>
public class GachaRewardCard : RewardCardBase
{
    public void SetData(GachaBox box, int quantity)
    {
        UITextureRef texture = EB.Util.FindComponent<UITextureRef>(gameObject);
        if (texture != null)
        {
            // The box images are full addresses, so no resolution postfix is added.
            texture.bypassPostfix = true;
            texture.baseTexturePath = box.TokenImage;
        }
        EB.UIUtils.SetLabelContents(gameObject, "NameLabel", box.DisplayName, true);
        EB.UIUtils.SetLabelContents(gameObject, "QuantityLabel", quantity > 1 ? EB.Localizer.Format("ID_UI_STORE_COUNT", quantity) : string.Empty, true);
    }
}
