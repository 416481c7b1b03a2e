using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EB.Sparx;

/// <summary>
/// The piece of RankedRace_ExpandedTopContenders that fills its list: one row for each top
/// contender of the elite event on show, then the player's own row when they are ranked but not
/// among them.
/// </summary>
public partial class RankedRace_ExpandedTopContenders
{
    private IEnumerator GenerateLeaderboardData()
    {
        // Init runs while the popup sets itself up; the rows are made a frame later.
        yield return null;

        List<RankedRace_LeaderboardItem.ItemData> itemsData = new List<RankedRace_LeaderboardItem.ItemData>();
        EliteEvent eliteEvent = RankedRacesManager.Instance.GetDisplayingEliteEvent();
        if (eliteEvent != null)
        {
            bool hasLocalPlayer = false;
            foreach (EventsEvent.CompetitorRank competitor in eliteEvent.TopContenders)
            {
                bool isLocalPlayer = competitor.IsLocalPlayer;
                hasLocalPlayer = hasLocalPlayer || isLocalPlayer;
                itemsData.Add(new RankedRace_LeaderboardItem.ItemData(competitor.Rank, competitor.Tag, competitor.Name, isLocalPlayer, itemsData.Count));
            }

            EventsEvent.ScoreReport report = eliteEvent.Report;
            User localUser = Hub.Instance.LoginManager.LocalUser;
            if (!hasLocalPlayer && report.Reported && report.Rank > 0 && localUser != null)
            {
                itemsData.Add(new RankedRace_LeaderboardItem.ItemData(report.Rank, report.Tag, localUser.Name, true, itemsData.Count));
            }
        }

        if (_statusLabel != null)
        {
            _statusLabel.SetActive(itemsData.Count == 0);
        }

        _dynamicScrollView.itemData = itemsData;
        _dynamicScrollView.assignItemData = EB.SafeAction.Wrap<GameObjectItemPool.Item>(this, HandleScrollViewDataAssignment);
        _dynamicScrollView.Initialize(EB.SafeAction.Wrap(this, () =>
        {
            if (_onComplete != null)
            {
                _onComplete();
            }
        }));
    }
}
