/*
 * Fills the expanded crew battle leaderboard's scroll view from a list of ranked competitors. Init
 * stores the competitors, score report and flags, then sorts the array by rank in place. It looks
 * up the no-contenders label, builds the row data, and only then sets the scroll view delegate and
 * initializes it. The local player is matched by UserID against the score report. If they are
 * missing and ranked, a row for them is appended after the list.
 */
using UnityEngine;
using FF7;
using Debug = EB.Debug;

public class CrewBattle_ExpandedTopContenders : MonoBehaviour
{
	#region Private variables
	
	private GameObject                                        _noContendersLabelObj;
	private DynamicScrollView                                 _dynamicScrollView;
	private EB.Sparx.EventsEvent.CompetitorRank[]             _competitors;
	private bool                                              _isOverall                            = false;
	private EB.Sparx.EventsEvent.ScoreReport                  _scoreReport;
	private bool                                              _isAllianceEvent                      = true;

	#endregion

	#region Handlers

	#region Initialize
	
	/// <summary>
	/// The parameterless overload only logs an error; the overload with competitors does the work.
	/// </summary>
	public void Init()
	{
		Debug.LogError("shouldn't be used");
	}

	public void Init(EB.Sparx.EventsEvent.CompetitorRank[] competitors, EB.Sparx.EventsEvent.ScoreReport scoreReport, bool isOverall = false, bool isAllianceEvent = true)
	{
		_isOverall    = isOverall;
		_competitors  = competitors;
		_scoreReport  = scoreReport;
		_isAllianceEvent = isAllianceEvent;
		
		// Sorts the caller's array in place, ascending by rank.
		System.Array.Sort(_competitors, (left, right) => left.Rank.CompareTo(right.Rank));
		
		// The no-contenders label is looked up on the parent object, not on this one.
		_noContendersLabelObj = EB.Util.GetObjectExactMatch(transform.parent.gameObject, "NoContendersLabel");
		_dynamicScrollView = EB.Util.FindComponent<DynamicScrollView>(gameObject);
		
		GenerateLeaderboardData();
		
		_dynamicScrollView.assignItemData = EB.SafeAction.Wrap<GameObjectItemPool.Item>(this, HandleScrollViewDataAssignment);
		_dynamicScrollView.Initialize();
	}

	private void GenerateLeaderboardData()
	{
		System.Collections.Generic.List<CrewBattle_LeaderboardItem.ItemData> itemsData = new System.Collections.Generic.List<CrewBattle_LeaderboardItem.ItemData>();

		if (_competitors == null)
		{
			Debug.LogError("failed to initialize CrewBattle_ExpandedTopContenders");
		}
		else
		{
			// Counts every row, including any appended local player row, so its final value equals
			// the row count.
			int displayIndex = 0;
			bool isLocalPlayer = false;
			foreach (EB.Sparx.EventsEvent.CompetitorRank competitor in _competitors)
			{
				string name = competitor.Name;
				// Check whether this competitor is the local player by matching the UserID in the ScoreReport
				if (competitor.UserID == _scoreReport.UserID)
				{
					isLocalPlayer = true;
					// we can now safely assume that the name is the local user's name
					name = EB.Sparx.Hub.Instance.LoginManager.LocalUser.ShortName;
				}
				CrewBattle_LeaderboardItem.ItemData itemData = new CrewBattle_LeaderboardItem.ItemData(competitor.Rank, competitor.Score, competitor.Tag, name, competitor.IsLocalPlayer, displayIndex++, competitor.UserID, _isOverall, _isAllianceEvent);

				itemsData.Add(itemData);
			}

			// Check if the local player is in the top contenders list
			if (!isLocalPlayer && _scoreReport.Rank > 0)
			{
				// Add the local user to the list - but only if they're ranked
				string userName = _scoreReport.UserID.ToString();
				EB.Sparx.Id localUserId = null;
				if (EB.Sparx.Hub.Instance.LoginManager.LocalUser != null && EB.Sparx.Hub.Instance.LoginManager.LocalUser.ShortName != null)
				{
					userName    = EB.Sparx.Hub.Instance.LoginManager.LocalUser.ShortName;
					localUserId = EB.Sparx.Hub.Instance.LoginManager.LocalUserId;
				}
				CrewBattle_LeaderboardItem.ItemData itemData = new CrewBattle_LeaderboardItem.ItemData(_scoreReport.Rank, _scoreReport.Score, _scoreReport.Tag, userName, true, displayIndex++, localUserId, _isOverall, _isAllianceEvent);
				
				itemsData.Add(itemData);
			}

			Debug.Log("GenerateLeaderboardData(): competitors: " + displayIndex);
		}

		// Set before Init calls Initialize, so the scroll view sees the new rows.
		_dynamicScrollView.itemData = itemsData;

		if (itemsData.Count == 0 && _noContendersLabelObj != null)
		{
			_noContendersLabelObj.SetActive(true);
		}
		else if (_noContendersLabelObj != null)
		{
			_noContendersLabelObj.SetActive(false);
		}

	}

	#endregion

	#region ScrollView delegates

	/// <summary>
	/// Gives each pooled leaderboard item the row data stored for it.
	/// </summary>
	private void HandleScrollViewDataAssignment(GameObjectItemPool.Item item)
	{
		CrewBattle_LeaderboardItem leaderboardItem = EB.Util.FindComponent<CrewBattle_LeaderboardItem>(item.gameObject);
		CrewBattle_LeaderboardItem.ItemData itemData = item.data as CrewBattle_LeaderboardItem.ItemData;
		
		leaderboardItem.SetData(itemData);
	}

	#endregion

	#endregion
}
