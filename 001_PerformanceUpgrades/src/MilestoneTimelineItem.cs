using System.Collections.Generic;
using EB.Sparx;
using UnityEngine;

/// <summary>
/// One milestone on a MilestoneTimeline: the score or level it stands at, its first two prizes,
/// and whether it has been reached; the last one of a timeline is marked as the final prize.
/// </summary>
public class MilestoneTimelineItem : MonoBehaviour
{
    public class ItemData
    {
        public int Milestone;
        public bool Reached;
        public bool IsLast;
        public List<RedeemerItem> Prizes;

        public ItemData(int milestone, bool reached, bool isLast, List<RedeemerItem> prizes)
        {
            Milestone = milestone;
            Reached = reached;
            IsLast = isLast;
            Prizes = prizes;
        }
    }

    public int PrizeIconHeight = 40;
    public int PrizeFontSize = 18;

    public ItemData Data { get; private set; }

    public void SetData(ItemData data)
    {
        Data = data;
        // A padding item (milestone 0, no prizes) keeps its place on the line but shows nothing.
        EB.UIUtils.SetLabelContents(gameObject, "MilestoneLabel", data.Milestone > 0 ? data.Milestone.ToString() : string.Empty, true);
        NGUITools.SetActive(EB.Util.GetObjectExactMatch(gameObject, "LastPrize"), data.IsLast);
        SetReached(data.Reached);

        for (int i = 0; i < 2; ++i)
        {
            ShowCurrency prize = EB.Util.FindComponentUnder<ShowCurrency>(gameObject, "ShowCurrency" + i);
            if (prize != null)
            {
                bool shown = data.Prizes != null && i < data.Prizes.Count;
                prize.gameObject.SetActive(shown);
                if (shown)
                {
                    prize.Init(data.Prizes[i], PrizeIconHeight, data.Prizes[i].Type == "gs", PrizeFontSize);
                }
            }
        }
    }

    public void SetReached(bool reached)
    {
        NGUITools.SetActive(EB.Util.GetObjectExactMatch(gameObject, "Reached"), reached);
    }
}
