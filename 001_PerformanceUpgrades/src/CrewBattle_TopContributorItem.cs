/*
 * Displays one row of the crew's top-contributor list. Awake caches the labels and the three
 * background containers. SetData stores an ItemData, fills the labels from the current crew's
 * member list and picks a background. ItemData records whether the contributor is the local user
 * when it is built.
 */
using UnityEngine;
using EB.Sparx;

public class CrewBattle_TopContributorItem : MonoBehaviour
{
	bool _referencesCached = false;
	UILabel _rankLabel;
	UILabel _playerNameLabel;
	UILabel _scoreLabel;
    GameObject _completeState;
    GameObject _liteState;
    GameObject _darkState;
	
	public class ItemData
	{		
        public ItemData(EventsEvent.CompetitorContribution competitor, int rank)
        {
            score = competitor.score;
            id = competitor.id;
			this.rank = rank;
			
			// Compared once, at construction, so the highlight reflects the login at that moment.
			isLocalUser = (Hub.Instance.LoginManager.LocalUserId == competitor.id);
        }
		
		public int score;
		public Id id;
		public int rank;
		private bool _enabled;
		public bool isLocalUser;
	}
	
	private bool _isEnabled = true;
	
	public ItemData itemData
	{
		get;
		private set;
	}
	
	public bool HandleInput(FocusManager.UIInput input)
	{
		return false;
	}
	
	public bool IsEnabled()
	{
		return _isEnabled;
	}
	
	public void SetEnabled(bool isEnabled)
	{
		_isEnabled = isEnabled;
	}
	
	public void SetData(ItemData data)
	{
		itemData = data;
		
		// Data set before Awake is stored but not drawn.
		if(!_referencesCached)
			return;
		
		// Labels are filled only when the id matches a current crew member; otherwise the reused
		// row is left blank.
		_playerNameLabel.text = string.Empty;
		_rankLabel.text = string.Empty;
		_scoreLabel.text = string.Empty;
		Alliance alliance = Hub.Instance.AlliancesManager.DB.currentAlliance;
		if(alliance != null)
		{
			// Linear search by member uid; the first match fills in name, rank and score.
			foreach(AllianceMember member in alliance.members)
			{
				if(member.uid == itemData.id)
				{
					_playerNameLabel.text = member.name;
					_rankLabel.text = itemData.rank.ToString();
					_scoreLabel.text = itemData.score.ToString();
					break;
				}
			}
		}
		
		// All three containers are cleared so that only the one SetState picks stays active on a
		// reused row.
		DisableStates();
		SetState();
	}
	
    /// <summary>
    /// Non-local rows alternate by rank, not by list position: rank 2 gets lite and rank 3 gets
    /// dark.
    /// </summary>
    void SetState()
	{
        if (itemData.isLocalUser)
        {
            NGUITools.SetActive(_completeState, true);
        }
        else if (itemData.rank % 2 == 0)
        {
            NGUITools.SetActive(_liteState, true);
        }
        else
        {
            NGUITools.SetActive(_darkState, true);
        }
    }

	void DisableStates()
	{
        NGUITools.SetActive(_completeState, false);
        NGUITools.SetActive(_liteState, false);
        NGUITools.SetActive(_darkState, false);		
	}
	
	void CacheReferences()
	{
		_rankLabel = EB.Util.FindComponent<UILabel>(gameObject, "PlayerRank");
		_playerNameLabel = EB.Util.FindComponent<UILabel>(gameObject, "PlayerName");
		_scoreLabel = EB.Util.FindComponent<UILabel>(gameObject, "PlayerScore");
        _completeState = EB.Util.GetObjectExactMatch(gameObject, "ContainerDone");
        _liteState = EB.Util.GetObjectExactMatch(gameObject, "ContainerLite");
        _darkState = EB.Util.GetObjectExactMatch(gameObject, "ContainerDark");
		_referencesCached = true;		
	}
	
    void Awake()
    {
		CacheReferences();
    }
}
