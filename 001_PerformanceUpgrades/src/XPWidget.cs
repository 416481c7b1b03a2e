using EB.Sparx;
using UnityEngine;

/// <summary>
/// A player's experience level and points; for the local player (no profile given) also the
/// "XPFill" bar's progress from the level's threshold to the next one.
/// </summary>
public class XPWidget : MonoBehaviour
{
    public void SetData(UserProfile profile)
    {
        int level;
        long xp;
        float progress = 0f;
        if (profile == null)
        {
            xp = Hub.Instance.ResourcesManager.GetAmount("xp");
            LevelRewardsType xpLevels = Hub.Instance.LevelRewardsManager.Status.Types.Find(t => t.Name == "xp");
            level = xpLevels != null ? xpLevels.Level : 0;
            if (xpLevels != null && xpLevels.NextResourceThreshold > xpLevels.PreviousResourceThreshold)
            {
                progress = Mathf.Clamp01((float)(xp - xpLevels.PreviousResourceThreshold) / (xpLevels.NextResourceThreshold - xpLevels.PreviousResourceThreshold));
            }
        }
        else
        {
            xp = profile.resources != null ? profile.resources.GetAmount("xp") : 0;
            level = profile.levelRewards != null ? profile.levelRewards.GetLevel("xp") : 1;
        }

        EB.UIUtils.SetLabelContents(gameObject, "LevelLabel", level, true);
        EB.UIUtils.SetLabelContents(gameObject, "XPLabel", xp, true);
        UISprite fill = EB.Util.FindComponentUnder<UISprite>(gameObject, "XPFill");
        if (fill != null)
        {
            fill.fillAmount = progress;
        }
    }
}
