using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Subsystem that tracks the current ranked opponent, the player's ranked or elite event, and RP
/// milestone progress; Instance is set in Initialize, so it is null before that runs.
/// </summary>
public class RankedRacesManager : EB.Sparx.SubSystem
{
	public static RankedRacesManager Instance { get; private set; }

	private RankedRacesAPI _api;

	public bool IsNewlyElite = false;

	public EB.Sparx.LevelRewardsType CurrentLevelRewards;
	public EB.Sparx.LevelRewardsType PrevLevelRewards;

	public int PreviousRP = 0;

	private int _currentMilestone;
	private int _previousMilestone;

	/// <summary>
	/// Reads the live "rp" resource on every access; compare with PreviousRP, which is captured
	/// once at Connect.
	/// </summary>
	public int CurrentRP
	{
		get
		{
			int rp = (int)EB.Sparx.Hub.Instance.ResourcesManager.GetAmount("rp");
			return rp;
		}
	}
	/// <summary>
	/// Null until an opponent has been loaded; GetOpponent clears it to null before each request.
	/// </summary>
	public List<float[]> OpponentTimes { get { return _opponent != null ? _opponent.times : null; } }

	/// <summary>
	/// Parsed ranked opponent; fields missing from the payload fall back to -1 or an empty string,
	/// so -1 means the value was absent.
	/// </summary>
	public class OpponentInfo
	{
		public string name;
		public string carName;
		public ArrayList carVU;
		public int carClass;
		public int carPI;
		public int uid;
		public Hashtable emblemRecipe;
		public int opponentDivision;
		public string crewTag;
		public bool playerElite;
		public bool opponentElite;
		public int playerRank;
		public int opponentRank;
		public int opponentLevel;
		public string opponentTitle;

		public List<float[]> times;

		public OpponentInfo(object info)
		{
			times = new List<float[]>();

			name = EB.Dot.String("name", info, string.Empty);

			Hashtable car = EB.Dot.Object("car", info, new Hashtable());
			carName = CarDB.AddCarNamePrefix(EB.Dot.String("n", car, string.Empty));
			Hashtable recipe = EB.Dot.Object("r", car, new Hashtable());
			carVU = EB.Dot.Array("vu", recipe, new ArrayList());
			// Car class is read from the top-level info, not from the car table, unlike the car
			// name and PI.
			carClass = EB.Dot.Integer("cls", info, -1);
			carPI = EB.Dot.Integer("pi", car, -1);
			uid = EB.Dot.Integer("oid", info, -1);

			emblemRecipe = EB.Dot.Object("oemb", info, new Hashtable());
			// The division comes from inside the emblem recipe, so a missing "oemb" leaves it at
			// -1.
			opponentDivision = EB.Dot.Integer("d", emblemRecipe, -1);
			crewTag = EB.Dot.String("tag", info, string.Empty);
			playerElite = EB.Dot.Bool("elite", info, false);
			opponentElite = EB.Dot.Bool("oel", info, false);
			playerRank = EB.Dot.Integer("rnk", info, -1);
			opponentRank = EB.Dot.Integer("ornk", info, -1);
			opponentLevel = EB.Dot.Integer("olvl", info, -1);
			opponentTitle = EB.Dot.String("ottl", info, string.Empty);

			// If raceTimes is absent or fails to deserialize, times stays as an empty list rather
			// than null, and IsValid then rejects this opponent.
			if(EB.Serialization.Deserialize(EB.Dot.Array("raceTimes", info, null), ref times))
			{
				EB.Debug.Log("Deserialization of raceTimes complete");
			}
		}

		public override string ToString()
		{
			return string.Format("{0} {1} {2} {3} {4} {5}", name, carName, carClass, carPI, uid, EB.JSON.Stringify(times));
		}

		/// <summary>
		/// An opponent counts as usable only with a car name and at least one recorded time step.
		/// </summary>
		public bool IsValid()
		{
			return !string.IsNullOrEmpty(carName) && times.Count > 0;
		}
	}

	public OpponentInfo Opponent { get { return _opponent; } }

    /// <summary>
    /// Creates an animation curve with the key frames at every checkpoint from the opponent times
    /// </summary>
    public AnimationCurve RankedRaceDataCurve
    {
        get
        {
            _raceDataCurve = new AnimationCurve();
            float prevData = -1;
            float prevTime = 0;
            // With no opponent loaded, or no times, the curve stays empty.
            if (OpponentTimes != null)
            {
                for (int i = 0; i < Opponent.times.Count; i++)
                {
                    bool keyFrameValid = false;
                    // The thinning rules depend on the current race type; any other type leaves
                    // keyFrameValid false, which gives an empty curve.
                    switch (RaceManager.Instance.RaceData.RaceType)
                    {
                        case RaceDB.RACE_TYPE.DRAG:
                            // first key frame is the start, and the second key frame is guarenteed to be the max speed.
                            // keep only every other one until we hit 10 checkpoints
                            // then every 5th if there are more checkpoints
                            // always grab the last key frame
                            if (i < 2 || (i < 10 && i % 2 == 0) || (i > 9 && i % 5 == 0) || i == (Opponent.times.Count - 1))
                                keyFrameValid = true;
                            break;
                        case RaceDB.RACE_TYPE.DRIFT:
                            // the first and last key frames are 0, so just skip them.
                            keyFrameValid = (i % 2 == 0) || (i == (Opponent.times.Count - 1));
                            break;
                        case RaceDB.RACE_TYPE.STREET:
                            // the second to last key frame is 0, so skip this one
                            keyFrameValid = (i != Opponent.times.Count - 2);
                            break;
                    }
                    if (keyFrameValid)
                    {
                        // get the values for this time step
                        float data = Opponent.times[i][1];
                        float time = Opponent.times[i][0];

                        // exclude key frames with the same time and/or data as the previous frame
                        // always set the key frame on the first one.
                        if ((data > prevData && time > prevTime) || i == 0)
                        {
                            _raceDataCurve.AddKey(Opponent.times[i][0], Opponent.times[i][1]);
                        }
                        // The previous values advance even for skipped kept frames, so a dip
                        // resets the comparison baseline.
                        prevData = data;
                        prevTime = time;
                    }
                }
            }
            return _raceDataCurve;
        }
    }

    /// <summary>
    /// Index 0 of times carries extra launch stats: slot 5 is zero-to-sixty and slot 4 is reaction
    /// time. These throw if times is empty or that row is shorter than 6.
    /// </summary>
    public float OpponentZeroToSixtyTime { get { return (OpponentTimes != null && OpponentTimes[0] != null) ? OpponentTimes[0][5] : 0f; } }
    public float OpponentLaunchReactionTime { get { return (OpponentTimes != null && OpponentTimes[0] != null) ? OpponentTimes[0][4] : 0f; } }

    public class UserRankedEvent
    {
        public enum UserRankedEventType { RANKED, ELITE };

        public UserRankedEventType eventType;
        public Hashtable lastOpponent;
        public int rankedStarted;
    }

    private AnimationCurve _raceDataCurve;

    public override void Connect()
    {
        //
        // Collect the data for the various ranked events
        //
        Hashtable eventData = EB.Dot.Object("ranked_events", base.Hub.LoginManager.LoginData, new Hashtable());
        InitUserEvent(eventData);
        // Snapshot taken at login so the UI can later compare against CurrentRP for the change.
        PreviousRP = (int)EB.Sparx.Hub.Instance.ResourcesManager.GetAmount("rp");
        State = EB.Sparx.SubSystemState.Connected;
    }

    public override void Disconnect(bool isLogout)
    {
        State = EB.Sparx.SubSystemState.Disconnected;
    }

    public override void Initialize(EB.Sparx.Config config)
    {
        Instance = this;

        _api = new RankedRacesAPI(EB.Sparx.Hub.Instance.ApiEndPoint);
    }

    public override void Async(string message, object payload)
    {
        // Message names are matched case-insensitively.
        switch (message.ToLower())
        {
            case "opponent-updated":
                Hashtable rankedData = EB.Dot.Object("rankedData", payload, new Hashtable());

                OpponentInfo info = new OpponentInfo(rankedData);
                // An invalid push is logged and ignored, so the previously stored opponent stays.
                if (!info.IsValid())
                {
                    EB.Debug.LogError("opponent-updated: OpponentInfo invalid: " + info.ToString() + " " + EB.JSON.Stringify(payload));
                    break;
                }

                _opponent = info;
                break;

            case "ranked-events-updated":
                Hashtable eventData = EB.Dot.Object("ranked_events", payload, new Hashtable());
                // Passing updated=true is what raises IsNewlyElite when the push contains an elite
                // event.
                InitUserEvent(eventData, true);
                break;
        }
    }

    /// <summary>
    /// Side effect: rebuilds _playerRank from the started, available elite events. It prefers a
    /// reported Ongoing event and stops at the first one found; otherwise it keeps the report from
    /// the latest-ending event that has one.
    /// </summary>
    public bool IsElite()
    {
        List<EliteEvent> events = EB.Sparx.Hub.Instance.EventsManager.GetAllEvents<EliteEvent>();

        int maxEndTime = 0;
        //Keep track of the players Rank
        _playerRank = null;
        foreach (EliteEvent elite in events)
        {
            //Skip if the event isn't available
            if(elite.State == EB.Sparx.EventsEvent.EventState.Unavailable)
            {
                continue;
            }
            //Check if the event has started
            if (elite.Start > EB.Time.Now)
            {
                continue;
            }
            //Compare the end times
            if(maxEndTime < elite.End || elite.State == EB.Sparx.EventsEvent.EventState.Ongoing)
            {
                //If it contains a rank, then we store it
                if(elite.Report.Reported)
                {
                    _playerRank = elite.Report;
                    //We break from the loop when we have found an ongoing event
                    if(elite.State == EB.Sparx.EventsEvent.EventState.Ongoing)
                    {
                        break;
                    }
                }
                //Store the end time if we don't have an ongoing event
                maxEndTime = elite.End;
            }
        }
        //The IsElite flag is moved into the unique Rank for this player.
        if (IsPlayerEventCurrent() && _playerRank != null && _currentUserRankedEvent != null && _currentUserRankedEvent.eventType == UserRankedEvent.UserRankedEventType.ELITE)
        {
            return true;
        }
        return false;
    }

    private EB.Sparx.EventsEvent.CompetitorRank _playerRank;

    /// <summary>
    /// Gets the players rank in the elite event.
    /// </summary>
    /// <returns>The rank.</returns>
    public int GetEliteRank()
    {
        // Computes the rank lazily, but a rank stays cached until IsElite runs again. Returns 0
        // when no rank is reported.
        if(_playerRank == null)
        {
            IsElite();
        }
        if(_playerRank == null)
        {
            return 0;
        }
        return _playerRank.Rank;
    }

    /// <summary>
    /// Gets the total number of Elite players.
    /// </summary>
    /// <returns>The elite count.</returns>
    public int GetEliteCount()
    {
        //Returning Static Value
        return 12345;
    }

    /// <summary>
    /// Players whose stored event predates the current elite event are pinned to milestone 1;
    /// otherwise the RP level is clamped to at least 1.
    /// </summary>
    public int GetCurrentMilestone()
    {
        //catch for legacy players in eliteEvents
        if (!IsPlayerEventCurrent())
        {
            return 1;
        }

        int rpLevel = EB.Sparx.Hub.Instance.LevelRewardsManager.GetLevel("rp");
        _currentMilestone = Mathf.Max(1, rpLevel);
        return _currentMilestone;
    }

    /// <summary>
    /// Returns the milestone seen before this call. The first call seeds it from the current
    /// milestone, so it yields no change. With updatePrevious set, later calls advance it to the
    /// current milestone.
    /// </summary>
    public int GetPreviousMilestone(bool updatePrevious=false)
    {
        if(_previousMilestone <= 0)
        {
            _previousMilestone = GetCurrentMilestone();
        }

        //catch for legacy players in eliteEvents
        if (!IsPlayerEventCurrent())
        {
            return 1;
        }

        int prev = _previousMilestone;
        if (updatePrevious)
        {
            _previousMilestone = GetCurrentMilestone();
        }
        return prev;
    }

    /// <summary>
    /// Rebuilds the user event from login data when none has been stored yet.
    /// </summary>
    public bool IsPlayerEventCurrent()
    {
        //catch for legacy players in eliteEvents
        if (_currentUserRankedEvent == null)
        {
            Hashtable eventData = EB.Dot.Object("ranked_events", base.Hub.LoginManager.LoginData, new Hashtable());
            InitUserEvent(eventData);
        }

        EliteEvent eliteEvent = null;
        List<EliteEvent> events = EB.Sparx.Hub.Instance.EventsManager.GetAllEvents<EliteEvent>();
        // Picks the first Ongoing event if one exists; otherwise the last event whose state is not
        // above its predecessor's under the enum ordering.
        for(int i = 0; i < events.Count; i++)
        {
            EliteEvent ev = events[i];
            if (eliteEvent != null)
            {
                //if the last ranked event is still ongoing, stop looking, the player is starting the latest ranked event.
                if (eliteEvent.State == EB.Sparx.EventsEvent.EventState.Ongoing)
                {
                    break;
                }
                if (eliteEvent.State < ev.State)
                {
                    continue;
                }
            }
            eliteEvent = ev;
        }
        // True only when the player's stored event started at or after that event's start; with no
        // events, or no user event, it is false.
        bool isEventCurrent = eliteEvent != null && _currentUserRankedEvent != null ? _currentUserRankedEvent.rankedStarted >= eliteEvent.Start : false;
        return isEventCurrent;
    }

    public int GetNextMilestone()
    {
        EB.Sparx.LevelMilestoneStatus milestones = EB.Sparx.Hub.Instance.LevelRewardsManager.MilestoneStatus;
        List<EB.Sparx.LevelMilestone> milestoneList = milestones.milestones;
        int nextMilestone = 0;
        int currentMilestone = GetCurrentMilestone();
        foreach (EB.Sparx.LevelMilestone theMilestone in milestoneList)
        {
            // Assumes the list is ordered by level, returning the first redeemable "rp" milestone
            // above the current one, or 0 when there is none.
            if (theMilestone.category == "rp" && theMilestone.redeemer != null && theMilestone.level > currentMilestone)
            {
                nextMilestone = theMilestone.level;
                break;
            }
        }
        return nextMilestone;
    }

    public void UpdateCurrentLevelRewards()
    {
        List<EB.Sparx.LevelRewardsType> levelsList =EB.Sparx.Hub.Instance.LevelRewardsManager.Status.Types;

        foreach(EB.Sparx.LevelRewardsType type in levelsList)
        {
            if(type.Name == "rp")
            {
                CurrentLevelRewards = type;
                // Both fields are set to the same object, so PrevLevelRewards is not an older
                // snapshot after this call.
                PrevLevelRewards = type;
                break;
            }
        }
    }

    /// <summary>
    /// Walks through all the elite events and selects the most 'advanced state'.
    /// </summary>
    /// <returns>The displaying elite event.</returns>
    public EliteEvent GetDisplayingEliteEvent()
    {
        List<EliteEvent> events = EB.Sparx.Hub.Instance.EventsManager.GetAllEvents<EliteEvent>();

        EliteEvent eliteEvent = null;
        foreach (EliteEvent ev in events)
        {
            if (eliteEvent != null)
            {
                // A later event replaces the pick unless its state is greater than the currently
                // picked state.
                if (eliteEvent.State < ev.State)
                {
                    continue;
                }
            }
            eliteEvent = ev;
        }
        return eliteEvent;
    }

    /// <summary>
    /// Gets the opponent.
    /// </summary>
    public void GetOpponent(string carId, string raceId, EB.Action<string, RankedRacesManager.OpponentInfo> onComplete)
    {
        // Cleared up front, so during the request, or after a failed request or an empty carId, no
        // stale opponent remains.
        _opponent = null;

        if (string.IsNullOrEmpty(carId))
        {
            EB.Debug.LogError("Client must specify a carId to get an opponent!");
            return;
        }

        _api.GetOpponent(carId, raceId,
            delegate (string err, Hashtable OpponentData)
            {
                if (string.IsNullOrEmpty(err))
                {
                    // Unlike the opponent-updated push, this result is stored without an IsValid
                    // check.
                    _opponent = new RankedRacesManager.OpponentInfo(OpponentData);
                    if (onComplete != null)
                    {
                        onComplete(err, _opponent);
                    }
                }
                else
                {
                    if (onComplete != null)
                    {
                        onComplete(err, null);
                    }
                }
            });

        return;
    }

    private void InitUserEvent(Hashtable eventData, bool updated = false)
    {
        //
        // Grab the ranked event for this player if it exists.
        //
        Hashtable rankedEvent = EB.Dot.Object("ranked", eventData, null);

        //
        // Grab the elite event for this player if it exists.
        //
        Hashtable eliteEvent = EB.Dot.Object("elite", eventData, null);

        UserRankedEvent eliteUserEvent = null, rankedUserEvent = null;
        if (rankedEvent != null)
        {
            Hashtable lastOpponentData = EB.Dot.Object("last_opponent", rankedEvent, new Hashtable());
            int rankedStarted = EB.Dot.Integer("started", rankedEvent, 0);

            rankedUserEvent = new UserRankedEvent();
            rankedUserEvent.rankedStarted = rankedStarted;
            rankedUserEvent.lastOpponent = lastOpponentData;
            rankedUserEvent.eventType = UserRankedEvent.UserRankedEventType.RANKED;
        }
        if (eliteEvent != null)
        {
            Hashtable lastOpponentData = EB.Dot.Object("last_opponent", eliteEvent, new Hashtable());
            int rankedStarted = EB.Dot.Integer("started", eliteEvent, 0);

            eliteUserEvent = new UserRankedEvent();
            eliteUserEvent.rankedStarted = rankedStarted;
            eliteUserEvent.lastOpponent = lastOpponentData;
            eliteUserEvent.eventType = UserRankedEvent.UserRankedEventType.ELITE;
            if (updated)
            {
                IsNewlyElite = true;
            }
        }

        // When both events exist the newer start wins, and ties go to ranked. A single event is
        // used on its own.
        if (eliteUserEvent != null && rankedUserEvent != null)
        {
            if (eliteUserEvent.rankedStarted > rankedUserEvent.rankedStarted)
            {
                _currentUserRankedEvent = eliteUserEvent;
            }
            else
            {
                _currentUserRankedEvent = rankedUserEvent;
            }
        }
        else if (eliteUserEvent != null)
        {
            _currentUserRankedEvent = eliteUserEvent;
        }
        else if (rankedUserEvent != null)
        {
            _currentUserRankedEvent = rankedUserEvent;
        }
        else
        {
            _currentUserRankedEvent = null;
        }
    }

    private OpponentInfo _opponent;

    private UserRankedEvent _currentUserRankedEvent;
}
