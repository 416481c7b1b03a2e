/*
 * Builds the friends leaderboard for an event. Init stores the competitor ranks and the score
 * report, then starts GetFriendDataRunSetup. That coroutine requests a profile for each chat
 * friend and waits across frames until every callback has answered. It pairs each friend with
 * their competitor entry, or with a zero-score placeholder, adds the local player's own entry,
 * sorts by rank and sets up the scroll view. GenerateLeaderboardData turns the sorted entries into
 * CrewBattle_LeaderboardItem rows, and HandleScrollViewDataAssignment hands each row to a pooled
 * item.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EB.Sparx;

public class CrewBattle_ExpandedTopFriendsSolo : MonoBehaviour {
	
	private GameObject		_noContendersLabelObj;
	private DynamicScrollView	_dynamicScrollView;
	
	EventsEvent.CompetitorRank[] _competitors;
	EventsEvent.CompetitorRank[] _tempArray;
	
	bool _isOverall;
	EventsEvent.ScoreReport _scoreReport;
	
	List<UserProfile> friends = new List<UserProfile>();
	List<EventsEvent.CompetitorRank> filteredList = new List<EventsEvent.CompetitorRank>();
	
	bool _isAllianceEvent = true;

	public void Init()
	{
		EB.Debug.LogError("shouldn't be used");
	}
	
	IEnumerator GetFriendDataRunSetup()
	{
		int count = 0;
		//send out profile requests
		
		Id[] friendIds = Hub.Instance.ChatManager.Friends;
		
		int friendsSize = friendIds.Length;
		for(int i = 0; i < friendsSize; ++i)
		{
			// Each callback adds the returned profile and increments count. The wait loop below
			// ends only when count reaches the number of friend ids, so every request has to call
			// back.
			Hub.Instance.UserProfileManager.GetProfile(friendIds[i], false, (string obj, UserProfile up) =>
			{ 
				friends.Add(up);
				count++;
				return;
			});
		}
		
		// Yields one frame at a time. With no friends, count already equals zero and the loop is
		// skipped.
		while(count != friendsSize)
		{
			yield return null;
		}
		
		// run through profiles
		foreach(UserProfile f in friends)
		{
			bool found = false;
			foreach(EventsEvent.CompetitorRank competitor in _competitors)
			{
				if(competitor.UserID == f.uid)
				{
					// make a new scorereport
					Hashtable ht = new Hashtable();
					// Rebuilds the competitor entry from a hashtable so that the friend's profile
					// name and crew id replace those in the rank list, while score, rank and tag
					// are kept.
					ht["n"] = f.name;
					ht["s"] = competitor.Score;
					ht["_id"] = f.aid;
					ht["r"] = competitor.Rank;
					ht["tag"] = competitor.Tag;
					
					EventsEvent.CompetitorRank newEntry = new EventsEvent.CompetitorRank(ht);
					filteredList.Add(newEntry);
					found = true;
					break;
				}
			}
			
			// A friend with no competitor entry gets score 0 and rank 99, so the sort below places
			// it after ranked entries.
			if(!found)
			{
				// make a new report that has 0 score
				Hashtable ht = new Hashtable();
				ht["n"] = f.name;
				ht["s"] = 0;
				ht["_id"] = f.aid;
				ht["r"] = 99; ///this is a bit of a hack to keep the ui code the way it was... don't use 99 as max rank;
				ht["tag"] = f.tag;
				
				EventsEvent.CompetitorRank newEntry = new EventsEvent.CompetitorRank(ht);
				filteredList.Add(newEntry);
			}
		}
		
		//finally find yourself
		foreach(EventsEvent.CompetitorRank competitor in _competitors)
		{
			if(competitor.UserID == Hub.Instance.LoginManager.LocalUserId)
			{
				filteredList.Add(competitor);
				break;
			}
		}
		
		_tempArray = filteredList.ToArray();
		
		// Sorts ascending by rank, so ranks 3, 99 and 1 come out as 1, 3, 99. Ties have no
		// guaranteed order.
		System.Array.Sort(_tempArray, 
			delegate(EventsEvent.CompetitorRank left, EventsEvent.CompetitorRank right)
			{
				return left.Rank.CompareTo(right.Rank);
			}
		);
		
		// get the _noContendersLabelObj
		GameObject parent = transform.parent.gameObject;
        
        _noContendersLabelObj	= EB.Util.GetObjectExactMatch(parent, "NoFriendsLabel");
        _dynamicScrollView		= EB.Util.FindComponent<DynamicScrollView>(gameObject);
		
		GenerateLeaderboardData();
		_dynamicScrollView.assignItemData = EB.SafeAction.Wrap<GameObjectItemPool.Item>(this, HandleScrollViewDataAssignment);
        _dynamicScrollView.Initialize(null);
		
		yield break;
	}
	
	public void Init(EventsEvent.CompetitorRank[] competitors, EventsEvent.ScoreReport scoreReport, bool isOverall = false, bool isAllianceEvent = true)
	{
		_isOverall = isOverall;
		_competitors = competitors;
		_scoreReport = scoreReport;	
		
		_isAllianceEvent = isAllianceEvent;
		
		StartCoroutine(GetFriendDataRunSetup());
	}
	
	/// <summary>
	/// Shows the label only when enable is true and the merged list is empty. Before the coroutine
	/// has built _tempArray, the call does nothing.
	/// </summary>
	public void ToggleNoContendersLabel(bool enable)
	{
		if(_noContendersLabelObj != null && _tempArray != null)
		{
			NGUITools.SetActive(_noContendersLabelObj, 
				enable && !(_tempArray.Length > 0));
		}
	}
	
	void GenerateLeaderboardData()
	{
		List<CrewBattle_LeaderboardItem.ItemData> leaderDataList = new List<CrewBattle_LeaderboardItem.ItemData>();
			
		if(_competitors == null)
		{
			EB.Debug.LogError("failed to initialize CrewBattle_ExpandedTopFriendsSolo");
		}
		else
		{
			int i = 1;
			bool localIncluded = false;
			foreach(EventsEvent.CompetitorRank comp in _tempArray)
			{
				// kind of a hack to get around the name not coming down...
				string friendName = comp.Name;
				// The local player's entry is matched by the score report's user id and renamed
				// with the local short name.
				if(comp.UserID == _scoreReport.UserID)
				{
					localIncluded = true;
					friendName = Hub.Instance.LoginManager.LocalUser.ShortName;
				}
					
				// Rank and index are both the row position i, not comp.Rank, so rows read 1, 2, 3
				// and alternate between dark (odd) and lite (even) backgrounds.
				CrewBattle_LeaderboardItem.ItemData dat 
					= new CrewBattle_LeaderboardItem.ItemData(i, comp.Score, comp.Tag, friendName, comp.IsLocalPlayer, i++, comp.UserID, _isOverall, _isAllianceEvent, true);
				leaderDataList.Add(dat);
			}
		
			// If the local player is missing from the list but has a positive rank, a
			// current-player row is appended after the others. Its id stays null unless a local
			// short name exists, and a null id hides the emblem.
			if(!localIncluded && _scoreReport.Rank > 0)
			{
				string friendName = _scoreReport.UserID.ToString();
				Id id = null;
				if(Hub.Instance.LoginManager.LocalUser != null)
				{
					if(Hub.Instance.LoginManager.LocalUser.ShortName != null)
					{
						friendName = Hub.Instance.LoginManager.LocalUser.ShortName;
						id = Hub.Instance.LoginManager.LocalUserId;
					}
				}
				
				CrewBattle_LeaderboardItem.ItemData dat 
					= new CrewBattle_LeaderboardItem.ItemData(i, _scoreReport.Score, _scoreReport.Tag, friendName, true, i++, id, _isOverall, _isAllianceEvent, true);
				leaderDataList.Add(dat);
			}
			// Here i is one past the last row number, so three rows log 4.
			EB.Debug.Log("GenerateLeaderboardData(): competitors: " + i);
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
