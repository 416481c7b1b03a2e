using UnityEngine;

/// <summary>A row of an event's top contributors: place, player name and points.</summary>
public class TopContributorItem : MonoBehaviour
{
    public void SetData(int rank, string playerName, int score)
    {
        EB.UIUtils.SetLabelContents(gameObject, "PlayerRank", rank, true);
        EB.UIUtils.SetLabelContents(gameObject, "PlayerName", playerName, true);
        EB.UIUtils.SetLabelContents(gameObject, "PlayerScore", EB.Localizer.FormatInteger(score, true), true);
    }
}
