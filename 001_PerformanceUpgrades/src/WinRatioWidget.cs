using UnityEngine;

/// <summary>
/// Share of races won: the percentage in its label and a bar filled as far; no races reads 0%.
/// </summary>
public class WinRatioWidget : MonoBehaviour
{
    public void SetData(int wins, int races)
    {
        float ratio = races > 0 ? Mathf.Clamp01((float)wins / races) : 0f;
        EB.UIUtils.SetLabelContents(gameObject, "RatioLabel", Mathf.RoundToInt(ratio * 100f) + "%", true);

        UISprite bar = EB.Util.FindComponentUnder<UISprite>(gameObject, "RatioFill");
        if (bar != null)
        {
            bar.fillAmount = ratio;
        }
    }
}
