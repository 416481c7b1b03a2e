/*
 * Builds the expanded contributor leaderboard for the player's current crew. Init sorts the
 * contributions by score, finds the no-contenders label and the scroll view, and then
 * GenerateLeaderboardData turns each contribution into a CrewBattle_LeaderboardItem.ItemData row.
 * The scroll view later calls HandleScrollViewDataAssignment to push a row's data into each pooled
 * item. If the player has no current alliance, Init returns before the scroll view is touched, so
 * no rows are built.
 */
using UnityEngine;
using EB.Sparx;
using System.Collections.Generic;

public class CrewBattle_ExpandedTopContributors : MonoBehaviour
{
	private GameObject		_noContendersLabelObj;
	private DynamicScrollView	_dynamicScrollView;
	
	bool _isOverall;
	EventsEvent.ScoreReport _scoreReport;
    EventsEvent.CompetitorContribution[] _contributersArray;
	Alliance _alliance;

	public void Init(List<EventsEvent.CompetitorContribution> contributers)
	{
		_contributersArray = contributers.ToArray();
		
		// Sorts highest score first so the loop in GenerateLeaderboardData can number rows from 1:
		// scores 50, 120 and 80 become rank 1 (120), rank 2 (80) and rank 3 (50). Equal scores
		// have no guaranteed order, because Array.Sort is not stable.
		System.Array.Sort(_contributersArray, delegate(EventsEvent.CompetitorContribution x, EventsEvent.CompetitorContribution y)
			{
			  return y.score.CompareTo(x.score);
		    }
		);
		
		// get the _noContendersLabelObj
		GameObject parent = transform.parent.gameObject;
        
        _noContendersLabelObj	= EB.Util.GetObjectExactMatch(parent, "NoContendersLabel");
		
		_alliance = EB.Sparx.Hub.Instance.AlliancesManager.DB.currentAlliance;
		
		if(_alliance == null)
			return;
		
		// The scroll view is fetched before GenerateLeaderboardData runs, because that method
		// writes its itemData directly.
		_dynamicScrollView		= EB.Util.FindComponent<DynamicScrollView>(gameObject);
        
		GenerateLeaderboardData();
		_dynamicScrollView.assignItemData = EB.SafeAction.Wrap<GameObjectItemPool.Item>(this, HandleScrollViewDataAssignment);
        _dynamicScrollView.Initialize(null);
	}
	
	void GenerateLeaderboardData()
	{	
		List<AllianceMember> members = _alliance.members;
			
		List<CrewBattle_LeaderboardItem.ItemData> leaderDataList = new List<CrewBattle_LeaderboardItem.ItemData>();
		
		if(_contributersArray == null)
		{
			EB.Debug.LogError("failed to initialize CrewBattle_ExpandedTopContributors");
		}
		else
		{
			int i = 1;
			foreach(EventsEvent.CompetitorContribution contrib in _contributersArray)
			{
				string name = string.Empty;
				bool isLocalPlayer = contrib.id == Hub.Instance.LoginManager.LocalUserId;
				bool found = false;
				if(_alliance != null)
				{
					// Linear scan of the crew: any non-matching member sets the withdrawn-member
					// text, and a later match overwrites it. A contributor not in the crew keeps
					// that text with found false, which hides the tag. An empty member list leaves
					// the name empty.
					foreach(AllianceMember member in _alliance.members)
					{
						if(member.uid == contrib.id)
						{
							name = member.name;
							found = true;
							break;
						}
						else
						{
							name = EB.Localizer.GetString("ID_UI_CREW_MEMBER_WITHDRAWN");	
						}
					}
				}
				
				// Every row gets index 0, so SetState shows the lite background for every row
				// except the local player's. Passing isAllianceEvent as false makes SetData hide
				// the crew emblem.
				CrewBattle_LeaderboardItem.ItemData dat 
					= new CrewBattle_LeaderboardItem.ItemData(i++, contrib.score, _alliance.tag, name, isLocalPlayer, 0, _alliance.aid, false, false, found);
				leaderDataList.Add(dat);
			}
		}
		
		_dynamicScrollView.itemData		= leaderDataList;
		
		
		if(leaderDataList.Count == 0 && _noContendersLabelObj != null)
		{
			_noContendersLabelObj.SetActive(true);	
		}
		else if(_noContendersLabelObj != null)
		{	
			_noContendersLabelObj.SetActive(false);	
		}
	}
	
	void HandleScrollViewDataAssignment(GameObjectItemPool.Item item)
	{
		CrewBattle_LeaderboardItem leaderboardItem = EB.Util.FindComponent<CrewBattle_LeaderboardItem>(item.gameObject);
		CrewBattle_LeaderboardItem.ItemData itemData = item.data as CrewBattle_LeaderboardItem.ItemData;
		
		leaderboardItem.SetData(itemData);
	}
	
}
