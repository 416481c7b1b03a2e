using UnityEngine;

/// <summary>
/// A reward card of the reward popups: it comes in with its "Reveal" transition and flies to
/// where the reward goes with its "Move" transition (both on the card's UITransition). A card
/// without the transition completes at once.
/// </summary>
public class RewardCardBase : MonoBehaviour
{
    private const string kRevealTransition = "Reveal";
    private const string kMoveTransition = "Move";

    public void PlayRevealTransition(EB.Action onComplete)
    {
        PlayTransition(kRevealTransition, onComplete);
    }

    public void PlayMoveTransition(EB.Action onComplete)
    {
        PlayTransition(kMoveTransition, onComplete);
    }

    private void PlayTransition(string transitionName, EB.Action onComplete)
    {
        UITransition.PlayOn(gameObject, transitionName, onComplete);
    }

    /// <summary>
    /// Shows the item's icon (the texture its display mapping names) and its name.
    /// </summary>
    protected void ShowRedeemer(EB.Sparx.RedeemerItem item)
    {
        EB.UIUtils.SetTextureRef(gameObject, EB.Sparx.Hub.Instance.RedeemerManager.GetTextureName(item));
        EB.UIUtils.SetLabelContents(gameObject, "NameLabel", EB.Sparx.Hub.Instance.RedeemerManager.GetLabel(item), true);
    }
}
