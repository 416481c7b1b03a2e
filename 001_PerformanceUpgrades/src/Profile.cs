/*
 * Keeps the local player's profile: active car, favourite and new car ids, muted chat players,
 * seen stickers, language, settings and one-time UI flags, plus in-memory ids of the current and
 * last finished race. It persists itself through SaveLoadManager by implementing
 * ISaveLoadInterface. Save writes fields under short keys and Load reads them back, or resets to
 * defaults when no data exists. Seen sticker names are stored separately in PlayerPrefs, keyed per
 * local user. Most setters save only on a real change. Race results go to RaceDBManager, and the
 * reward callback updates Progression and crew battle points.
 */
using UnityEngine;
using EB;
using System;
using System.Collections;
using System.Collections.Generic;

using FF7;
using EB.Sparx;
using Gacha;

/// <summary>
/// Singleton MonoBehaviour. Instance is assigned in Awake, so other code can read Profile.Instance
/// from then on. Start, which runs after Awake, hooks it into saving and car ownership events.
/// </summary>
public class Profile : MonoBehaviour, ISaveLoadInterface
{
    /// <summary>
    /// These race, match, event and sub-event ids live only in memory: Save(Id, Hashtable) writes
    /// none of them, so they are gone after a reload.
    /// </summary>
    private string 		_justfinishedSubEventRaceUid;
    private string 		_justfinishedEventId;
    private string		_justfinishedRaceId;
    private string		_currentRaceId;
    private string      _currentMatchId;
    private string		_currentEventId;
    private string      _currentSubEventId;
    private string      _currentSubEventRaceId;

	/// <summary>
	/// Assigned at the end of Load from the pruning of stored car ids, and exposed through
	/// PostLoadSaveRequired.
	/// </summary>
	private bool		_postLoadSaveRequired			= false;
	
	/// <summary>
	/// Raw flag only; the public getter also requires at least one gacha token to be owned.
	/// </summary>
	private bool		_hasNewGachaToken				= false;
	/// <summary>
	/// These initial values match what ResetProfileData restores: the story timeline and chapter
	/// transition flags start true, and every other flag starts false.
	/// </summary>
	private bool		_playedStoryTimelineTransition	= true;
	private bool		_playedChapterTransition		= true;
	private bool		_playedChallengeTransition		= false;
    private bool        _accessedStoryRace              = false;
    private bool        _accessedCrewBattle             = false;
    private bool        _accessedChallengeRace          = false;
	private bool		_rankedRaceShown				= false;
    private bool        _tagMultiplierShown             = false;
    private bool        _crewTagMultiplierShown         = false;
    private bool        _challengeTTShown               = false;
    private bool        _rankedTTShown                  = false;
    private bool        _missionTTShown                 = false;
    private bool        _crewMissionTTShown             = false;
    private Language 	_language;  
	
	private UserSettings	_userSettings;
	
	// Garage state saving
	private string		_activeCarId;

	// Favourite car ids
	private List<string>	_favouriteCarIds		= new List<string>();
	/// <summary>
	/// Filled by OnCarAdded and emptied by NewCarViewed, RemoveNewCar, ClearNewCars and the
	/// unowned-car pruning in Load.
	/// </summary>
	private List<string>	_newCarIds				= new List<string>();
    
	private Hashtable		_seenStickers            = new Hashtable(); // stickerSetName, numOfStickersSeen (int)
    /// <summary>
    /// Unlike _seenStickers, which goes into the main save as a JSON string under "sst", this table
    /// is written only to PlayerPrefs by SaveSeenStickerNames.
    /// </summary>
    private Hashtable       _seenStickerNames        = new Hashtable(); // stickerSetName, list<stickerName>
    
    /// <summary>
    /// Membership checks use ChatPlayer.Equals, so two entries count as the same player when their
    /// playerId matches.
    /// </summary>
    private List<ChatPlayer>            _mutedPlayers = new List<ChatPlayer>();

    // Event ids which we have earned a badge for (or the map screen was viewed if the event has no actual badge)
    // Used to add/remove notification indicator on event launch map button.
	private int		_shownEventBadges		= 0;
	private int		_pendingEventBadges		= 0;
    /// <summary>
    /// Raised by SetActiveCarId only when the id actually changes, after the save and the window
    /// broadcast.
    /// </summary>
    public EB.Action<string> OnActiveCarIdChanged;

    /// <summary>
    /// A chat player whose identity is playerId alone. attributes keeps the raw data table so
    /// ToHashtable can put it back into save data unchanged.
    /// </summary>
    public class ChatPlayer
    {
        public ChatPlayer(Id id, string name, object attrib)
        {
            playerId = id;
            playerName = name;
            attributes = attrib;
        }

        /// <summary>
        /// A null table is swapped for Dot.EmptyObject so the lookups below still work, giving an
        /// empty name. attributes then holds that substituted table.
        /// </summary>
        public ChatPlayer(Hashtable data)
        {
            if (data == null)
            {
                data = Dot.EmptyObject;
            }

            playerId = new Id(Dot.Find("uid", data));
            playerName =  Dot.String("name", data, string.Empty);
            attributes = data;
        }

        /// <summary>
        /// The cast throws InvalidCastException if attributes holds something other than a
        /// Hashtable. That can only happen with objects built by the three-argument constructor.
        /// </summary>
        public Hashtable ToHashtable()
        {
            return (Hashtable)attributes;
        }

        /// <summary>
        /// Only playerId is compared, so entries with the same id but a different name or
        /// attributes are equal. List.Contains and List.Remove in MutePlayer, UnmutePlayer and Load
        /// depend on this.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            ChatPlayer other = obj as ChatPlayer;
            if ((object)other == null)
            {
                return false;
            }

            return playerId == other.playerId;
        }

        public static bool operator ==(ChatPlayer c0, ChatPlayer c1)
        {
            // Make sure we don't get stuck in recursion if we call operator==(c0, null) !!
            // http://msdn.microsoft.com/en-us/library/ms173147(v=vs.80).aspx
            if ((object)c0 == null || (object)c1 == null)
            {
                return false;
            }

            // Same rule as Equals: once both sides are non-null, only playerId decides.
            return c0.playerId == c1.playerId;
        }

        public static bool operator !=(ChatPlayer c0, ChatPlayer c1)
        {
            return !(c0 == c1);
        }

        public Id playerId;
        public string playerName;
        public object attributes;
    }

    /// <summary>
    /// Plain holder tying a race to its parent event. It also carries an optional sub-event race
    /// id, which defaults to empty, and a crew battle city, which defaults to null.
    /// </summary>
    public class RaceEventMetadata
    {
        public RaceEventMetadata(EventsEvent parentEvent, string subEventRaceId = "", FF7.CrewBattleEvent.City citySubEvent = null)
        {
            _parentEvent = parentEvent;
            _subEventRaceId = subEventRaceId;
            _citySubEvent = citySubEvent;
        }

        public EventsEvent _parentEvent;
        public string      _subEventRaceId;
        public FF7.CrewBattleEvent.City _citySubEvent;
    }
	
    public static Profile	Instance {get; private set;}

    /// <summary>
    /// XP and the currency and point totals below are read live from ResourcesManager by resource
    /// key on every access; nothing is cached here.
    /// </summary>
    public long XP
    {
        get
        {
            return Hub.Instance.ResourcesManager.GetAmount("xp");
        }
    }

    public long SoftCurrency
    {
        get
        {
            return Hub.Instance.ResourcesManager.GetAmount("sc");
        }
    }

    public long HardCurrency
    {
        get
        {
            return Hub.Instance.ResourcesManager.GetAmount("hc");
        }
    }
    
    public long UpgradePoints
    {
        get
        {
            return Hub.Instance.ResourcesManager.GetAmount("up");
        }
    }

	/// <summary>
	/// Overwritten with elitePoints by the reward callback of AddRaceWon or AddRaceLost for crew
	/// battle races. It is not saved.
	/// </summary>
	public int			AwardedCrewBattlePoints	{ get; set; }	
    public List<ChatPlayer> MutedPlayers
    {
        get
        {
            return _mutedPlayers;
        }
    }

    void Awake()
    {
        Instance = this;
    }
	
	void Start()
    {
        // Registering lets SaveLoadManager call Save(Id, Hashtable) and Load on this profile under
        // the "profile" key.
        Hub.Instance.SaveLoadManager.Register(this);
        // From here on, every car added to OwnedCarsManager passes through OnCarAdded, which may
        // mark it as new.
        OwnedCarsManager.Instance.OnCarAdded += OnCarAdded;
	}

    /// <summary>
    /// Saves only this profile. Callers in this class start the coroutine and don't wait for it to
    /// finish.
    /// </summary>
    public Coroutine Save()
    {
        return Hub.Instance.SaveLoadManager.Save(new ISaveLoadInterface[] { this });
    }

	/// <summary>
	/// Reads and writes the recipe on the owned car record matching _activeCarId. It logs an error
	/// and yields null when no such record exists.
	/// </summary>
	public CarDB.Recipe Recipe
	{	
		get
		{
            OwnedCarsManager.CarRecord carRecord = OwnedCarsManager.Instance.GetCar(_activeCarId);
            if(carRecord != null)
            {
                return carRecord.recipe;
            }
            else
            {
                EB.Debug.LogError("Player must own at least one car");
                return null;
            }
		}
		set
		{
            CarDB.Recipe recipe = value;

            OwnedCarsManager.CarRecord car = OwnedCarsManager.Instance.GetCar(_activeCarId);
            if (car == null)
            {
                EB.Debug.LogError("No car record! Did you buy this car?!?");
                return;
            }

            // The change becomes lasting only through OwnedCarsManager.SaveCar, not through this
            // profile's own save.
            car.recipe = recipe;
            OwnedCarsManager.Instance.SaveCar(car);
        }
    }
    
    public string ActiveCarId
    {
        get
        {
            return _activeCarId;
        }
    }

    public OwnedCarsManager.CarRecord ActiveCarRecord
    {
        get
        {
			// A plain reference check on the manager instance, made before any GetCar call.
			if((object)OwnedCarsManager.Instance == null)
			{
				return null;
			}
			
			OwnedCarsManager.CarRecord carRecord = OwnedCarsManager.Instance.GetCar(_activeCarId);
			
			if(carRecord == null)
            {
				EB.Debug.LogError("OwnedCarsManager wasn't able to find car: " + _activeCarId);
            }
			
			return carRecord;
        }
    }

    /// <summary>
    /// Unlike NewCarViewed, this removes the new-car flag without saving.
    /// </summary>
    public void RemoveNewCar(string carId)
    {
        if(_newCarIds.Count > 0)
        {
            if(_newCarIds.Contains(carId))
            {
                _newCarIds.Remove(carId);
            }
        }
    }
	
	/// <summary>
	/// When the id changes, it first saves, then optionally fires the "GarageRespawnCar" sequence
	/// event, then broadcasts the new Recipe, and finally raises OnActiveCarIdChanged. The
	/// broadcast reads Recipe after the new id is stored, so it sends the new car's recipe.
	/// </summary>
	public void SetActiveCarId( string carId, bool skipSequenceActivate = false )
	{
        if (_activeCarId != carId)
        {
            _activeCarId = carId;
            Save();

            if (skipSequenceActivate == false)
            {
                var sequenceData = new SequenceEvent_GenericGameEvent.GenericGameEventTarget("GarageRespawnCar", _activeCarId);
                EB.Sequence.Runtime.Event.Activate(gameObject, sequenceData, typeof(SequenceEvent_GenericGameEvent));
            }

            // Let other windows know of the change
            WindowManager.Instance.BroadcastToWindows("SelectedCarRecipeChange", Recipe);

            // Notify others
            if (OnActiveCarIdChanged != null)
            {
                OnActiveCarIdChanged(carId);
            }
	    }
	    
	    // Runs even when the id is unchanged, so selecting a car always clears its new-car flag.
	    NewCarViewed(carId);
	}

	/// <summary>
	/// Collects the recipe of every owned car record that GetCars returns for this hash, keeping
	/// the manager's order.
	/// </summary>
	public List<CarDB.Recipe> GetRecipes(int hash)
	{
        List<OwnedCarsManager.CarRecord> carRecords = OwnedCarsManager.Instance.GetCars(hash);
        List<CarDB.Recipe> recipes = new List<CarDB.Recipe>();
        foreach (OwnedCarsManager.CarRecord carRecord in carRecords)
        {
            recipes.Add(carRecord.recipe);
        }

        return recipes;
	}

	public CarDB.Recipe GetRecipe(string carId, int carHash)
	{
        // The lookup uses only carId. It logs an error and returns null when that id isn't owned.
        OwnedCarsManager.CarRecord carRecord = OwnedCarsManager.Instance.GetCar(carId);
        if (carRecord != null)
        {
		    return carRecord.recipe;	
        }
        EB.Debug.LogError("CarRecord could not be found - carId: " + carId);
        
        return null;
	}
	
	public CarDB.Recipe GetActiveRecipe()
    {
        OwnedCarsManager.CarRecord carRecord = OwnedCarsManager.Instance.GetCar(_activeCarId);
        if (carRecord != null)
        {
            return carRecord.recipe;
        }
        
		EB.Debug.LogError("Active carRecipe could not be found because the user does not own a car with the current activeCarId: " + _activeCarId);
        return null;
	}
	// Gets meta data pertaining to the active car.
	// If a race requires multiple different cars to be defined, this function will *probably* have to evolve
	// in order to find the particular metadata needed to set up the car race.
	public CarDB.CarMetaData GetActiveCarMetadata()
	{
		OwnedCarsManager.CarRecord carRecord = OwnedCarsManager.Instance.GetCar(_activeCarId);
		if ( carRecord != null )
		{
			// The metadata is looked up by the recipe's hash, not by the car id.
			CarDB.CarMetaData outputCarMetaData =  CarDB.GetCarMetaData(carRecord.recipe.hash);
			return outputCarMetaData;
		}
		
		EB.Debug.LogError("Active carRecipe could not be found because the user does not own a car with the current activeCarId: " + _activeCarId);
		return null;
	}

	public string CurrentRaceId
	{
		get { return _currentRaceId; }
		// Race and match ids are passed through RaceDB.SanitizeString; the event and sub-event ids
		// below are stored as given.
		set { _currentRaceId = RaceDB.SanitizeString(value); }
	}

    public string CurrentMatchId
    {
        get { return _currentMatchId; }
        set { _currentMatchId = RaceDB.SanitizeString(value); } 
    }

	public string CurrentEventId
	{
		get { return _currentEventId; }
		set { _currentEventId = value; }
	}

    public string CurrentSubEventId
    {
        get { return _currentSubEventId; }
        set { _currentSubEventId = value; }
    }

    public string CurrentSubEventRaceId
    {
        get { return _currentSubEventRaceId; }
        set { _currentSubEventRaceId = value; }
    }

    public int ShownEventBadges
    {
        get { return _shownEventBadges; }
        set { _shownEventBadges = value; }
    }
	
	public int PendingEventBadges
    {
        get { return _pendingEventBadges; }
        set { _pendingEventBadges = value; }
    }
	
	// HasNewGachaToken
	public bool HasNewGachaToken
	{
		get
		{
			return _hasNewGachaToken && Gacha.Util.GetGachaTokenCount() > 0;
		}
		set
		{
			if( _hasNewGachaToken != value )
			{
				_hasNewGachaToken = value;
				Save();
			}
		}
	}

    /// <summary>
    /// This setter and the similar flag setters below save only when the value really changes, so
    /// setting the same value again costs nothing.
    /// </summary>
    public bool RankedRaceShown
    {
        get
        {
            return _rankedRaceShown;
        }
        set
        {
            if (_rankedRaceShown != value)
            {
                _rankedRaceShown = value;
                Save();
            }
        }
    }
    
    // Has played the tag multiplier cinematic
    public bool TagMultiplierShown
    {
        get
        {
            return _tagMultiplierShown;
        }
        set
        {
            if (_tagMultiplierShown != value)
            {
                _tagMultiplierShown = value;
                Save();
            }
        }
    }

    // Has played the crew battle tag multiplier cinematic
    public bool CrewTagMultiplierShown
    {
        get
        {
            return _crewTagMultiplierShown;
        }
        set
        {
            if (_crewTagMultiplierShown != value)
            {
                _crewTagMultiplierShown = value;
                Save();
            }
        }
    }

	/// <summary>
	/// The three transition flags don't save in their setters and aren't written by Save(Id,
	/// Hashtable), so they hold only in-memory state.
	/// </summary>
	public bool PlayedStoryTimelineTransition
	{
		get { return _playedStoryTimelineTransition; }
        set { _playedStoryTimelineTransition = value; }
	}
	
	public bool PlayedChapterTransition
	{
		get { return _playedChapterTransition; }		
		set { _playedChapterTransition = value; }
	}
	
	public bool PlayedChallengeTransition
	{
		get { return _playedChallengeTransition; }		
		set { _playedChallengeTransition = value; }
	}
	
	// Has ever entered CrewBattle mode
	public bool AccessedCrewBattle
	{	
		get { return _accessedCrewBattle; }
		set
		{
			if( _accessedCrewBattle != value )
			{
				_accessedCrewBattle = value;
				Save();
			}
		}
	}
	
	// Has ever entered story mode
	public bool AccessedStoryRace
	{
		get { return _accessedStoryRace; }
		set
		{
			if( _accessedStoryRace != value )
			{
				_accessedStoryRace = value;
				Save();
			}
		}
	}
	
	// Has ever entered challenge mode
	public bool AccessedChallengeRace
	{	
		get { return _accessedChallengeRace; }
		set
		{
			if( _accessedChallengeRace != value )
			{
				_accessedChallengeRace = value;
				Save();
			}
		}
	}
	
	// Has the challenge tooltip been shown
	public bool ChallengeToolTipShown
    {
        get
        {
            return _challengeTTShown;
        }
        set
        {
            if (_challengeTTShown != value)
            {
                _challengeTTShown = value;
                Save();
            }
        }
    }
	
    // Has the ranked tooltip has been shown
    public bool RankedToolTipShown
    {
        get
        {
            return _rankedTTShown;
        }
        set
        {
            if (_rankedTTShown != value)
            {
                _rankedTTShown = value;
                Save();
            }
        }
    }

	// Has the mission tooltip been shown
	public bool MissionToolTipShown
    {
        get
        {
            return _missionTTShown;
        }
        set
        {
            if (_missionTTShown != value)
            {
                _missionTTShown = value;
                Save();
            }
        }
    }
	
    // Has the crew mission tooltip been shown
    public bool CrewMissionToolTipShown
    {
        get
        {
            return _crewMissionTTShown;
        }
        set
        {
            if (_crewMissionTTShown != value)
            {
                _crewMissionTTShown = value;
                Save();
            }
        }
    }
	
    public bool IsFavouriteCar(string carId)
    {
        return _favouriteCarIds.Contains(carId);
    }

    /// <summary>
    /// Adding an id that is already present does nothing. After adding, unowned ids are purged
    /// before saving.
    /// </summary>
    public void AddFavouriteCar(string carId)
    {
        if (!_favouriteCarIds.Contains(carId))
        {
            _favouriteCarIds.Add(carId);

            ValidateFavouriteCars();
            Save();
        }
    }

    public void RemoveFavouriteCar(string carId)
    {
        if (_favouriteCarIds.Contains(carId))
        {
            _favouriteCarIds.Remove(carId);

            ValidateFavouriteCars();
            Save();
        }
    }

    /// <summary>
    /// The index moves forward only when an entry is kept, because RemoveAt shifts later items
    /// down. For example, with ["a","b","c"] and "b" not owned: i=0 keeps "a", i=1 removes "b" to
    /// give ["a","c"], and i stays 1 to check "c".
    /// </summary>
    public void ValidateFavouriteCars()
    {
        bool needsSave = false;
        for (int i = 0; i < _favouriteCarIds.Count; )
        {
            if (OwnedCarsManager.Instance.GetCar(_favouriteCarIds[i]) == null)
            {
                _favouriteCarIds.RemoveAt(i);
                needsSave = true;
            }
            else
            {
                i++;
            }
        }

        if (needsSave)
            Save();
    }
	
	public Language Language
	{
		get
		{
			return _language;
		}
		set
		{
			// Besides saving, a change is pushed to Setup.Locale at once; Load does the same when
			// restoring the language.
			if(_language != value)
			{
				_language = value;
                Setup.Locale = value;
				Save();
			}
		}
	}
	
	/// <summary>
	/// The just-finished ids are plain in-memory values and are never saved.
	/// </summary>
	public string JustFinishedRaceId
    {
        get
        {
            return _justfinishedRaceId;
        }
        set
        {
            _justfinishedRaceId = value;
        }
    }

	public string JustFinishedSubEventRaceUid
	{
		get { return _justfinishedSubEventRaceUid; }
		set { _justfinishedSubEventRaceUid = value; }
	}

	public string JustFinishedEventId
    {
        get
        {
            return _justfinishedEventId;
        }
        set
        {
            _justfinishedEventId = value;
        }
    }
	
	public UserSettings UserSettings
	{
		get
		{
			return _userSettings;
	    }
	    // Saves on every assignment, even when the same settings object is assigned again.
	    set
        {
	        _userSettings = value;
	        Save();
        }
	}	
	
	/// <summary>
	/// Reports a win for the active car. The callback runs even when raceRewards is null, but
	/// progression and category updates happen only when rewards arrive.
	/// </summary>
	public void AddRaceWon(string raceId, RaceDB.RaceData raceData, List<float[]> raceTimes, float bonusMultiplier, Hashtable emblemRecipe, EB.Action<RaceDBSparxAPI.RaceRewards> callback)
    {
        RaceDBManager.Instance.ReportRaceCompleted(raceId, true, raceTimes, bonusMultiplier, _activeCarId, emblemRecipe, this,
		    (RaceDBSparxAPI.RaceRewards raceRewards) =>
		    {
			    if(raceRewards != null)			    
			    {
                    if (Progression.Instance != null)
                    {
                        Progression.Instance.AddRaceWon(raceId);
                    }

                    if(raceData != null)
                    {
                        switch (raceData.RaceCategory)
                        {
                            case RaceDB.RACE_CATEGORY.STORY:
                            {
                                // Clearing this flag lets the story timeline transition play again
                                // after a story win. The flag isn't saved.
                                _playedStoryTimelineTransition = false;
                                if (Progression.Instance != null)
                                {
                                    Progression.Instance.LastWonStoryRaceID = raceId;
                                }
                                break;
                            }
                            case RaceDB.RACE_CATEGORY.CREW_BATTLE:
                            {
                                // Crew battle wins replace, not add to, the awarded points.
                                AwardedCrewBattlePoints = raceRewards.elitePoints;
                                break;
                            }
                        }
                    }
                }
    			
    			if(callback != null)
    			{
    				callback.Invoke(raceRewards);
    			}
		    });
	}

    // How many stickers in the set have the user seen
    public int GetStickersSeen(string stickerSetName)
    {
        // Default to 0 if the hashtable doesn't have the key
        if (_seenStickers == null || !_seenStickers.Contains(stickerSetName))
        {
            return 0;
        }

        return Dot.Integer(stickerSetName, _seenStickers, 0);
    }

    /// <summary>
    /// Sets how many of the stickers in the sticker set has the user seen as well as the list of names
    /// </summary>
    /// <param name="stickerSetName">The name of the Sticker Set</param>
    /// <param name="seenStickerNames">List of sticker names in the sticker set that the user has seen.
    /// (Sizeof(list) == Max # of seen stickers given the previous # of seen stickers)</param>
    public void SetStickersSeen(string stickerSetName, List<string> seenStickerNames)
    {
        if (_seenStickers == null || _seenStickerNames == null)
        {
            return;
        }

        _seenStickerNames[stickerSetName] = seenStickerNames;
        SaveSeenStickerNames();

        // Check to make sure that the number is different, before saving
        if (GetStickersSeen(stickerSetName) != seenStickerNames.Count)
        {
            _seenStickers[stickerSetName] = seenStickerNames.Count;
            Save();
        }
    }

    /// <summary>
    /// Removes the set from both stores and saves both, even if the set was never recorded.
    /// </summary>
    public void RemoveStickerSetFromSeenList(string stickerSetName)
    {
        _seenStickerNames.Remove(stickerSetName);
        SaveSeenStickerNames();

        _seenStickers.Remove(stickerSetName);
        Save();
    }
	
	/// <summary>
	/// Reports a loss for the active car. Unlike AddRaceWon, it looks up the race data itself from
	/// raceId, and only crew battle races change state here.
	/// </summary>
	public void AddRaceLost(string raceId, List<float[]> raceTimes, float bonusMultiplier, Hashtable emblemRecipe, EB.Action<RaceDBSparxAPI.RaceRewards> callback)
    {
        RaceDBManager.Instance.ReportRaceCompleted(raceId, false, raceTimes, bonusMultiplier, Instance.ActiveCarId, emblemRecipe, this, 
		(RaceDBSparxAPI.RaceRewards raceRewards) =>
		{
			if(raceRewards != null)			    
			{
				if(Progression.Instance != null)
				{
					Progression.Instance.AddRaceLost(raceId);
				}

                RaceDB.RaceData raceData = RaceDB.GetRaceData(raceId);
                if (raceData != null)
                {
                    switch(raceData.RaceCategory)
                    {
                        case RaceDB.RACE_CATEGORY.CREW_BATTLE:
                        {
                            AwardedCrewBattlePoints = raceRewards.elitePoints;
                            break;
                        }
                    }
                }
            }
			
			if(callback != null)
			{
				callback.Invoke(raceRewards);
			}
		});
	}	
	
	public int Level
    {
        get
        {
            // Level comes from the "xp" entry of LevelRewardsManager's status. It logs an error
            // and returns 0 when that entry is missing.
            var inspected = Hub.Instance.LevelRewardsManager.Status.Types.Find(item => item.Name == "xp");
			
            if(inspected != null)
            {
                return inspected.Level;
            }
            
            EB.Debug.LogError("Unable to find xp in the level rewards manager!");
            return 0;
        }
    }
	
	/// <summary>
	/// Gets a garage car model ready for a still image: it disables its scripts, hides renderers
	/// whose names contain "blur", and sets the front wheels to the tuned garage angles.
	/// </summary>
	public void PrepareCarForScreenShot(GameObject car)
    {
        // Strip the car of scripting that runs at runtime (animators.. etc)
        MonoBehaviour[] allBehaviours = car.GetComponents<MonoBehaviour>();
        foreach (MonoBehaviour scriptToDisable in allBehaviours)
        {
            scriptToDisable.enabled = false;
        }

        MonoBehaviour[] allChildrenBehaviours = car.GetComponentsInChildren<MonoBehaviour>();
        foreach (MonoBehaviour childScriptToDisable in allChildrenBehaviours)
        {
            childScriptToDisable.enabled = false;
        }

        // Turn off blur lights
        Renderer[] renderArray = car.GetComponentsInChildren<Renderer>();
        foreach (Renderer render in renderArray)
        {
            // The match is case-sensitive, so a name containing "Blur" would stay visible.
            if (render.name.Contains("blur"))
            {
                render.enabled = false;
            }
        }
        
        // Wheels Angle
        CarEngine carEngine = car.GetComponent<CarEngine>();
        
        // Requires a CarEngine on the car's root object.
        carEngine.TurnFrontWheels(Tuning.Instance.GarageFLWheelAngle, Tuning.Instance.GarageFRWheelAngle);
    }
		
	private bool ScreenShotFileExists(OwnedCarsManager.CarRecord record)
	{
        // The path is persistentDataPath/CarThumb_<local user id>_<carId>_<visual upgrade
        // string>.jpg, so each user, car and visual set-up has its own thumbnail.
        string uniqueThumbPath = Application.persistentDataPath + "/CarThumb_" + Hub.Instance.LoginManager.LocalUserId.Value.ToString() + "_" + record.carId + "_" + record.recipe.GetVisualUpgradeString() + ".jpg";

		if (System.IO.File.Exists(uniqueThumbPath))
        {
			return true;
        }
		
        return false;
	}

    // Query whether or not the chat player is muted
    public bool IsMuted(Id playerId)
    {
        bool playerFound = false;
        foreach (ChatPlayer mutedPlayer in MutedPlayers)
        {
            if (mutedPlayer.playerId == playerId)
            {
                playerFound = true;
                break;
            }
        }

        return playerFound;
    }

    // Mutes the chat player
    public void MutePlayer(ChatPlayer player)
    {
        // Contains matches by playerId, so a player already muted under another name isn't added
        // twice.
        if (!MutedPlayers.Contains(player))
        {
            MutedPlayers.Add(player);
            Save();
        }
    }

    // Unmutes the chat player
    public void UnmutePlayer(ChatPlayer player)
    {
        if (MutedPlayers.Contains(player))
        {
            MutedPlayers.Remove(player);
            Save();
        }
    }

    public static string GetLocalPlayerShortName()
    {
        return Setup.Instance.GetLocalUserNameShort();
    }	

	public static string GetLocalPlayerName()
	{
		return Setup.Instance.GetLocalUserName();
	}

    #region New Cars
    /// <summary>
    /// Cars are marked new only when more than one car is owned, so the first car never gets the
    /// flag. It saves even when the id was already marked.
    /// </summary>
    void OnCarAdded(OwnedCarsManager.CarRecord newCarRecord)
    {
        if (OwnedCarsManager.Instance.OwnedCars.Count > 1)
        {
            string carId = newCarRecord.carId;

            if (!_newCarIds.Contains(carId))
            {
                _newCarIds.Add(carId);
            }
            Save();
        }
    }

    // Query whether this car is new and hasn't been viewed yet
	public bool IsNewCar(string carId)
	{
		return _newCarIds.Contains(carId);
	}

	// Remove the new car flag for a particular car
	public void NewCarViewed(string carId)
	{
		if(_newCarIds.Contains(carId))
		{
			_newCarIds.Remove(carId);
			Save();
		}
	}

	// The total number of cars that are new and need to be viewed
	public int NewCarCount()
	{
		return _newCarIds.Count;
	}
    
	//Used to clear out new car if someone skips the garage tutorial
	public void ClearNewCars()
	{
		_newCarIds.Clear();
		Save();
	}
	
    #endregion New Cars

    /// <summary>
    /// Returns the current list of seen stickers for this sticker set
    /// </summary>
    public List<string> GetSeenStickerNames(string stickerSetName)
    {
        // Returns the stored list itself, so edits by the caller change profile state without
        // saving. A missing set gives a fresh empty list that isn't stored. A stored value that
        // isn't a List<string> comes back null.
        if (_seenStickerNames != null && _seenStickerNames.Contains(stickerSetName))
        { 
            return _seenStickerNames[stickerSetName] as List<string>;
        }

        return new List<string>();
    }
    
    /// <summary>
    /// Needed to write this situation specific implementation because saving/loading a hashtable with int keys
    /// changes the key to string and doesn't convert it back. Manually convert so that on load it creates the hashtable
    /// that we expect. *Note it's the lowest level key type we are dealing with while the value could also be a hashtable
    /// </summary>
    private void SaveSeenStickerNames()
    {
		// Skipped when the hub, login manager or local user id is missing, so nothing is written
		// before login.
		if(Hub.Instance == null || Hub.Instance.LoginManager == null || Hub.Instance.LoginManager.LocalUserId == null)
		{
			return;
		}
		
		string userId = Hub.Instance.LoginManager.LocalUserId.ToString();
        // Each list is serialized through SerializeHashtable before the whole table is turned into
        // JSON under the per-user key.
        PlayerPrefs.SetString(userId + SEEN_STICKERS_PLAYER_PREF_TAG, JSON.Stringify(this.SerializeHashtable(_seenStickerNames)));
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Loads the list of seen sticker names for each sticker set
    /// </summary>
    private void LoadSeenStickerNames()
    {
		// Same login guard as saving. With no user id, or an empty or missing entry, the current
		// table is left as it is.
		if(Hub.Instance == null || Hub.Instance.LoginManager == null || Hub.Instance.LoginManager.LocalUserId == null)
		{
			return;
		}
		
		string userId = Hub.Instance.LoginManager.LocalUserId.ToString();
        string playerPrefVal = PlayerPrefs.GetString(userId + SEEN_STICKERS_PLAYER_PREF_TAG, string.Empty);

        if(string.IsNullOrEmpty(playerPrefVal))
        {
            return;
        }

        Hashtable keyStrHash = JSON.Parse(playerPrefVal) as Hashtable;
        if(keyStrHash != null)
        {
            // Get deserialized list from PlayerPrefs and convert where necessary
            _seenStickerNames = new Hashtable();
            foreach(object objKey in keyStrHash.Keys)
            {
                string key = objKey as string;
                List<string> value = null;
                if (Serialization.Deserialize<List<string>>(
                    Dot.Array(key, keyStrHash), out value))
                {
                    _seenStickerNames[objKey] = value;
                }
            }
        }
    }

    /// <summary>
    /// Restores the defaults for a profile with no save data. Load calls it when data is null.
    /// </summary>
    private void ResetProfileData(Id userId)
    {
        _currentRaceId = string.Empty;
        _justfinishedRaceId = string.Empty;
        _userSettings = new UserSettings();
        _activeCarId = string.Empty;
        // This setter doesn't save, so using it here is the same as assigning the field.
        PlayedStoryTimelineTransition = true;
        _playedChapterTransition = true;
        _hasNewGachaToken = false;
        _playedChallengeTransition = false; 
        _rankedRaceShown = false;
        _accessedStoryRace = false;
        _accessedCrewBattle = false;
        _accessedChallengeRace = false;
        _challengeTTShown = false;
        _rankedTTShown = false;
        _missionTTShown = false;
        _crewMissionTTShown = false;
        _mutedPlayers.Clear();
        _favouriteCarIds.Clear();
        _newCarIds.Clear();
        AwardedCrewBattlePoints = 0;
        _tagMultiplierShown = false;
        _crewTagMultiplierShown = false;
        _shownEventBadges = 0;
        _pendingEventBadges = 0;
        _seenStickers = new Hashtable();
        _seenStickerNames = new Hashtable();
        // Goes through the setter, so the empty string is passed through RaceDB.SanitizeString.
        CurrentMatchId = string.Empty;
    }

    /// <summary>
    /// Builds a new table with the same keys and each value run through Serialization.Serialize.
    /// Null input gives an empty table.
    /// </summary>
    public Hashtable SerializeHashtable(Hashtable deserialized)
    {
        var serialized = new Hashtable();
        if(deserialized != null)
        {
            foreach(object key in deserialized.Keys)
            {
                serialized[key] = Serialization.Serialize(deserialized[key]);
            }
        }
        return serialized;
    }
    // ISaveLoadInterface

    public IEnumerator Save( Id userId, Hashtable data )
    {
        // The flag entries that pass a property store the getter's value, so "hngt" is saved as
        // false whenever no gacha token is owned.
        Serialization.Serialize("settings", _userSettings.ToJson(), data);
        Serialization.Serialize("active_carid", _activeCarId, data);
        Serialization.Serialize("sst", JSON.Stringify(_seenStickers), data);
        Serialization.Serialize("lan", (int)_language, data);
        Serialization.Serialize("hngt", HasNewGachaToken, data);
        Serialization.Serialize("acb", AccessedCrewBattle, data);
        Serialization.Serialize("asr", AccessedStoryRace, data);
        Serialization.Serialize("acr", AccessedChallengeRace, data);
        Serialization.Serialize("rrs", RankedRaceShown, data);
        Serialization.Serialize("tms", TagMultiplierShown, data);
        Serialization.Serialize("ctms", CrewTagMultiplierShown, data);
        Serialization.Serialize("ctt", _challengeTTShown, data);
        Serialization.Serialize("rtt", _rankedTTShown, data);
        Serialization.Serialize("mtt", _missionTTShown, data);
        Serialization.Serialize("cmtt", _crewMissionTTShown, data);
		
		// Car id lists are stored as raw string arrays, and Load reads them back as string[].
		data["fav_cars"] = _favouriteCarIds.ToArray();
		data["new_cars"] = _newCarIds.ToArray();
		
        // Each muted player is saved as its stored attributes table, which the
        // ChatPlayer(Hashtable) constructor reads back through "uid" and "name".
        var muted = new ArrayList();
        foreach(ChatPlayer info in _mutedPlayers)
        {
            muted.Add(info.ToHashtable());
        }
        data["muted"] = muted;

        yield break;
    }

    public IEnumerator Load( Id userId, Hashtable data )
    {
        // Cleared before the null check, so the reset path also ends with no muted players.
        _mutedPlayers.Clear();
        if(data != null)
        {
            // collect chat infos
            var muted = Dot.Array("muted", data);
            if(muted != null)
            {
                foreach(Hashtable info in muted)
                {
                    ChatPlayer entry = new ChatPlayer(info);
                    // Entries with an invalid id are skipped, and duplicate ids are kept only
                    // once.
                    if (entry.playerId.IsValid && !_mutedPlayers.Contains(entry))
                    {
                        _mutedPlayers.Add(entry);
                    }

                }
            }

            string profileJSON;
            Serialization.Deserialize("settings", data, out profileJSON );
            _userSettings = UserSettings.FromJson( JSON.Parse(profileJSON) );

			Serialization.Deserialize("active_carid", data, out _activeCarId);
	
			string seenStickers;
			Serialization.Deserialize("sst", data, out seenStickers);
            if(!string.IsNullOrEmpty(seenStickers))
            {
                Hashtable seenStickersHash = JSON.Parse(seenStickers) as Hashtable;
                if(seenStickersHash != null)
                {
                    _seenStickers = seenStickersHash;
                }
            }

			int language;
			// The language and locale change only when "lan" was present.
			if( Serialization.Deserialize("lan", data, out language) )
			{
				_language = (Language)language;
				Setup.Locale = _language;
			}

			Serialization.Deserialize("hngt", data, out _hasNewGachaToken);
			Serialization.Deserialize("acb", data, out _accessedCrewBattle);
			Serialization.Deserialize("asr", data, out _accessedStoryRace);
			Serialization.Deserialize("acr", data, out _accessedChallengeRace);
			Serialization.Deserialize("rrs", data, out _rankedRaceShown);
			Serialization.Deserialize("tms", data, out _tagMultiplierShown);
			Serialization.Deserialize("ctms", data, out _crewTagMultiplierShown);
			Serialization.Deserialize("ctt", data, out _challengeTTShown);
			Serialization.Deserialize("rtt", data, out _rankedTTShown);
			Serialization.Deserialize("mtt", data, out _missionTTShown);
			Serialization.Deserialize("cmtt", data, out _crewMissionTTShown);
			
			string[] carIdArray = null;
			Serialization.Deserialize("fav_cars", data, out carIdArray);
			// The favourites are replaced only when an array was stored; otherwise the current
			// list stays.
			if(carIdArray != null)
			{
				_favouriteCarIds.Clear();
				for(int i = 0; i < carIdArray.Length; ++i)
				{
					_favouriteCarIds.Add(carIdArray[i]);
				}
			}

			Serialization.Deserialize("new_cars", data, out carIdArray);
			if(carIdArray != null)
			{
				_newCarIds.Clear();
				for(int i = 0; i < carIdArray.Length; ++i)
				{
					_newCarIds.Add(carIdArray[i]);
				}
			}
        }
        else ResetProfileData(userId);
            
        // Runs on both the load and the reset path, so seen sticker names kept in PlayerPrefs
        // survive a profile with no save data.
        LoadSeenStickerNames();

        _postLoadSaveRequired = _favouriteCarIds.RemoveAll(s => OwnedCarsManager.Instance.GetCar(s) == null) > 0
                     || _newCarIds.RemoveAll(s => OwnedCarsManager.Instance.GetCar(s) == null) > 0;

        yield break;
    }

    /// <summary>
    /// Nothing is done after loading.
    /// </summary>
    public IEnumerator PostLoad(Id userId)
    {
        yield break;
    }

    public string		Key						{ get { return "profile"; }	}
    public bool         PostLoadSaveRequired    { get { return _postLoadSaveRequired; } }

    /// <summary>
    /// Appended to the local user id to form the PlayerPrefs key, so each user has their own seen
    /// sticker entry.
    /// </summary>
    private const string SEEN_STICKERS_PLAYER_PREF_TAG = "_SeenStickers";
}
