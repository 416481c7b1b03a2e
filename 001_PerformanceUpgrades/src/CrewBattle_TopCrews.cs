/*
 * Builds the top-crews leaderboard. Init sorts the competitor ranks in place, finds the no-crews
 * label and the scroll view, and builds the rows. HandleScrollViewDataAssignment passes each row
 * to a pooled CrewBattle_LeaderboardItem.
 */
using UnityEngine;
using EB.Sparx;
using System.Collections.Generic;

public class CrewBattle_TopCrews : MonoBehaviour
{
	private GameObject		_noCrewsLabelObj;
	private DynamicScrollView	_dynamicScrollView;
	
	EventsEvent.CompetitorRank[] _competitors;

	/// <summary>
	/// Nothing in this class assigns this field, so it stays false and rows never show the bracket
	/// arrow.
	/// </summary>
	bool _isOverall;
	EventsEvent.ScoreReport _scoreReport;
	
	bool _isAllianceEvent = true;

	public void Init()
	{
		EB.Debug.LogError("shouldn't be used");
	}
	
	public void Init(EventsEvent.CompetitorRank[] competitors)
	{
		_competitors = competitors;
		
		// Sorts the caller's own array ascending by Rank, because _competitors holds the same
		// reference.
		System.Array.Sort(_competitors, 
			delegate(EventsEvent.CompetitorRank left, EventsEvent.CompetitorRank right)
			{
			    return left.Rank.CompareTo(right.Rank);
			}
		);
		
		// get the _noCrewsLabelObj
		GameObject parent = transform.parent.gameObject;

        _noCrewsLabelObj 		= EB.Util.GetObjectExactMatch(parent, "NoCrewsLabel");
		_dynamicScrollView		= EB.Util.FindComponent<DynamicScrollView>(gameObject);
		
		GenerateLeaderboardData();
		_dynamicScrollView.assignItemData = EB.SafeAction.Wrap<GameObjectItemPool.Item>(this, HandleScrollViewDataAssignment);
        _dynamicScrollView.Initialize(null);
	}
	
	void GenerateLeaderboardData()
	{	
		List<CrewBattle_LeaderboardItem.ItemData> leaderDataList = new List<CrewBattle_LeaderboardItem.ItemData>();
		
		if(_competitors == null)
		{
			EB.Debug.LogError("failed to initialize CrewBattle_ExpandedTopContenders");
		}
		else
		{
			int i = 0;
			foreach(EventsEvent.CompetitorRank comp in _competitors)
			{
				string friendName = comp.Name;
				
				// Unlike the friends list, the displayed rank is the competitor's own Rank. The
				// index counts from 0 for background alternation, scores are disabled by the final
				// false argument, and UserID serves as the crew id for the emblem.
				CrewBattle_LeaderboardItem.ItemData dat 
					= new CrewBattle_LeaderboardItem.ItemData(comp.Rank, comp.Score, comp.Tag, friendName, comp.IsLocalPlayer, i++, comp.UserID, _isOverall, _isAllianceEvent, true, false);
				leaderDataList.Add(dat);
			}
			
			EB.Debug.Log("GenerateLeaderboardData(): competitors: " + i);
		}
		
		_dynamicScrollView.itemData		= leaderDataList;
		
		
		// An empty competitor array shows the no-crews label; otherwise the label is hidden.
		if(leaderDataList.Count == 0 && _noCrewsLabelObj != null)
		{
			_noCrewsLabelObj.SetActive(true);	
		}
		else if(_noCrewsLabelObj != null)
		{	
			_noCrewsLabelObj.SetActive(false);	
		}
	}
	
	void HandleScrollViewDataAssignment(GameObjectItemPool.Item item)
	{
		CrewBattle_LeaderboardItem leaderboardItem = EB.Util.FindComponent<CrewBattle_LeaderboardItem>(item.gameObject);
		CrewBattle_LeaderboardItem.ItemData itemData = item.data as CrewBattle_LeaderboardItem.ItemData;
		
		leaderboardItem.SetData(itemData);
	}
	
}
