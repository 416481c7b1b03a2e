using UnityEngine;

/// <summary>
/// The player's street credit (the "stc" stat) in its label.
/// </summary>
public class StreetCreditWidget : MonoBehaviour
{
    public void SetData(int streetCredit)
    {
        EB.UIUtils.SetLabelContents(gameObject, "StreetCreditLabel", streetCredit, true);
    }
}
