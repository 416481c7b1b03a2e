/*
 * Displays one row of a crew battle leaderboard inside a pooled scroll-view item. Awake caches the
 * child labels, background containers, bracket arrow and crew icon. SetData then stores an
 * ItemData, picks one background and fills in the rank, score and name. It also starts an
 * asynchronous crew lookup whose callback, UpdateTopContenderEmblems, draws the emblem. Visuals
 * are updated only once the references are cached.
 */
using UnityEngine;
using EB.Sparx;

public class CrewBattle_LeaderboardItem : MonoBehaviour
{
	bool _referencesCached = false;
	UILabel _rankLabel;
	UILabel _scoreLabel;
	UILabel _playerNameLabel;
	UILabel _tagLabel;
    GameObject _completeState;
	GameObject _allianceEmblem;
    GameObject _liteState;
    GameObject _darkState;
	
	GameObject _bracketChangeArrow;
	UISprite _bracketChangeArrowSprite;
	
	public class ItemData
	{		
        public ItemData(int rank, int score, string tag, string playerName, bool isCurrentPlayer, int index, Id allianceId, bool isOverallArg = false, bool isAllianceEvent = true, bool showTag = true, bool enableScore = true)
        {
            this.score = score;
            this.rank = rank;
			this.tag = tag;
            this.playerName = playerName;
            this.isCurrentPlayer = isCurrentPlayer;
			this.index = index;
			this.showTag = showTag;
			scoreEnabled = enableScore;
			
			_allianceId = allianceId;
			
			isOverall = isOverallArg;
			_isAllianceEvent = isAllianceEvent;
        }
		
		public int rank;
        public int score;
		public string playerName;
		public string tag;
        public bool isCurrentPlayer;
		public bool showTag;
		public bool scoreEnabled;
		public int index;
		public Id _allianceId;
		private bool _enabled;
		public bool isOverall;
		public bool _isAllianceEvent = true;
		
		/// <summary>
		/// Returns true for ranks in the promotion zone (at or below the increase threshold) or the
		/// demotion zone (above the decrease threshold). With thresholds of, say, 3 and 20, ranks 1
		/// to 3 and 21 upward return true, and ranks 4 to 20 return false.
		/// </summary>
		public static bool InRangeForDisplay(int rankArg)
		{
			if(rankArg <= FF7.CrewBattleEvent.CrewBattleMinRankForIncreaseBracket)
				return true;
			else if(rankArg > FF7.CrewBattleEvent.CrewBattleMinRankForDecreaseBracket)
				return true;
			else
				return false;	
		}
		
		public bool InRangeForDisplay()
		{
			return InRangeForDisplay(rank);
		}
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
	
    void UpdateTopContenderEmblems(string err, AlliancesDB db)
    {
        AllianceEmblem emblem = EB.Util.FindComponent<AllianceEmblem>(gameObject);
        if (emblem != null)
        {
			// Looks the crew up using the item's data at the time the callback runs, not the id
			// sent with the request. The err and db arguments are not read.
			Alliance alliance = Hub.Instance.AlliancesManager.DB.GetAlliance(itemData._allianceId);
			
			if(alliance == null)
			{
				EB.Debug.LogWarning("UpdateCompletedCityTopContenderEmblems(..): CrewBattle: wasn't able to find alliance for: " + itemData._allianceId + ".  This can happen if the _topCompetitors container was populated with query and async function hasn't returned yet");	
			}
			else
			{				
			    AllianceEmblemHelper.Recipe recipe = new AllianceEmblemHelper.Recipe(alliance.data);
	            emblem.Initialize(recipe, -1);
			}
        }
    }
	
	public void SetData(ItemData data)
	{
		itemData = data;
		
		// Data set before Awake has cached references is stored but nothing is drawn.
		if(!_referencesCached)
			return;
		
		// Clearing all three containers first leaves exactly one active after SetState, which
		// matters when a pooled row is reused.
		DisableStates();
		SetState();
		
		if(_scoreLabel != null)
		{
			// When scores are enabled, a score of zero or below shows "-". When scores are
			// disabled, the whole score label is hidden.
			if(itemData.scoreEnabled)
			{
				// Make sure it's a valid score...
				if(data.score > 0)
					_scoreLabel.text = itemData.score.ToString();
				else
					_scoreLabel.text = "-";
			}
			else
			{
				NGUITools.SetActive(_scoreLabel.gameObject, false);
			}
		}
		
		if (_rankLabel != null)
		{
			if (data.rank == 99) // Rank 99 marks an unranked entry
			{
				_rankLabel.text = "-";
			}
			else if (data.rank > 0)
			{
				_rankLabel.text = data.rank.ToString(); 
				if(itemData.isOverall)
				{				
					// On overall boards the arrow is unflipped for ranks at or below the increase
					// threshold, flipped vertically for ranks above the decrease threshold, and
					// hidden in between.
					if(data.rank <= FF7.CrewBattleEvent.CrewBattleMinRankForIncreaseBracket)
					{
						_bracketChangeArrow.SetActive(true);
						_bracketChangeArrowSprite.flip = UISprite.Flip.Nothing;
					}
					else if(data.rank > FF7.CrewBattleEvent.CrewBattleMinRankForDecreaseBracket)
					{	
						_bracketChangeArrow.SetActive(true);
						// The flip is set for demotion and cleared for promotion, so a reused row
						// shows the arrow for its current rank.
						_bracketChangeArrowSprite.flip = UISprite.Flip.Vertically;
					}
					else
					{
						_bracketChangeArrow.SetActive(false);
					}
				}
				
			}
			else
			{
				_rankLabel.text = "-";
			}
		}
		
		string actualTag = string.Empty;
		
		if(!string.IsNullOrEmpty(data.tag))
		{
			actualTag = data.tag + "."; 
		}
		
		if (_playerNameLabel != null)
		{	
			// Wraps the tag in NGUI colour markup, so tag "ABC" gives "[D7E300]ABC.[-]" in front
			// of the short name. An empty tag still produces the empty colour pair.
			string unfilteredColorTag = "[D7E300]" + actualTag + "[-]";
			string unfilteredTag = (itemData.showTag ? unfilteredColorTag : string.Empty);
			_playerNameLabel.text = unfilteredTag + Hub.Instance.LoginManager.GetShortName(data.playerName);
		}
		
		// A missing alliance id or a non-alliance event hides the crew icon. Otherwise the details
		// request completes later and UpdateTopContenderEmblems fills in the emblem.
		if(itemData._allianceId == null || !itemData._isAllianceEvent)
		{
			EB.Debug.Log("LeaderboardItem missing ID: " + itemData.playerName + " and " + itemData.rank);
			_allianceEmblem.SetActive(false);
		}
		else
		{
			Hub.Instance.AlliancesManager.GetAllianceDetails(itemData._allianceId, EB.SafeAction.Wrap<string, EB.Sparx.AlliancesDB>(this, UpdateTopContenderEmblems));
		
		}
	}
	
    void SetState()
	{
        // The current player gets the highlighted container. Other rows alternate by index: even
        // is lite, odd is dark.
        if (itemData.isCurrentPlayer)
        {
            NGUITools.SetActive(_completeState, true);
        }
        else if (itemData.index % 2 == 0)
        {
            NGUITools.SetActive(_liteState, true);
        }
        else
        {
            NGUITools.SetActive(_darkState, true);
        }
    }

	private void DisableStates()
	{
        NGUITools.SetActive(_completeState, false);
        NGUITools.SetActive(_liteState, false);
        NGUITools.SetActive(_darkState, false);		
	}
	
	void CacheReferences()
	{
        _completeState = EB.Util.GetObjectExactMatch(gameObject, "ContainerDone");
        _liteState = EB.Util.GetObjectExactMatch(gameObject, "ContainerLite");
        _darkState = EB.Util.GetObjectExactMatch(gameObject, "ContainerDark");
		
		DisableStates();
		
		_rankLabel = EB.Util.FindComponent<UILabel>(gameObject, "PlayerRank");
		_scoreLabel = EB.Util.FindComponent<UILabel>(gameObject, "PlayerScore");
		_playerNameLabel = EB.Util.FindComponent<UILabel>(gameObject, "PlayerName");
		_tagLabel = EB.Util.FindComponent<UILabel>(gameObject, "Tag");
		_bracketChangeArrow = EB.Util.GetObjectExactMatch(gameObject, "BracketChangeArrow");
		// Expects a BracketChangeArrow child to exist, since its sprite component is read straight
		// away.
		_bracketChangeArrowSprite = _bracketChangeArrow.GetComponent<UISprite>();
		_allianceEmblem = EB.Util.GetObjectExactMatch(gameObject, "CrewIcon");
		
		_referencesCached = true;		
	}
	
    void Awake()
    {
		CacheReferences();
    }
}
