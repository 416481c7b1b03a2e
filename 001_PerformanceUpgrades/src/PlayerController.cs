/*
 * Tracks one car's race statistics and paces a chase car against it, as a Unity component on the
 * car's game object. Start caches the car's CarEngine, flags the car as AI when its parent is
 * tagged "AI", creates a fresh RaceStats and, only when the race manager is in IN_RACE, allocates
 * the list of ranked-race samples. Each frame Update advances a frame-timed race clock, samples
 * drift speed and speed milestones, keeps top and average speed, and for the non-AI car writes
 * progress rows into the ranked-race list. FixedUpdate advances a separate physics-timed clock
 * that gate times, NOS times and the finish time read. In the STATHAM race type, each gate pass
 * records the clock and recomputes the chase car's base speed, which the ChaseCarSpeed getter then
 * bends along a sine curve.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PlayerController : MonoBehaviour
{
    /// <summary>
    /// Speeds from CarEngine.EngineSpeed are treated as metres per second, and these factors turn
    /// them into display units: 10 m/s is 22.37 mph or 36 km/h.
    /// </summary>
    public const float METER_PER_SEC_TO_MPH = 2.23694f;
    public const float METER_PER_SEC_TO_KMH = 3.6f;

	public event EB.Action<int> SetNosPips;
	/// <summary>
	/// Raised by the NosFillAmount setter, and only when it actually stores a new fill value.
	/// </summary>
	public event EB.Action<float> SetNOSFill;
	/// <summary>
	/// Raised by IncrementBonusAmount with the new running multiplier and the caller's message.
	/// </summary>
	public event EB.Action<float, string> BonusMultiplierChanged;

    public RaceStats Stats;

    public float _timeSinceDriftCorrectionCompletion;

    public float LastDistanceMeasured;

    private CarEngine _carEngine;
    private CarController _carController;

    public enum GAME_MODE
    {
        SHIFTING,
        DRIFTING
    }

    /// <summary>
    /// Assigning DriftState through its property also switches the engine's rev limiter, and Update
    /// samples drift speeds only while the state is DRIFTING.
    /// </summary>
    public enum DRIFT_STATE
    {
        NONE,
        ENTERING_DRIFT_ZONE,
        ENTERING_HIGHLIGHTED_ZONE,
        EXITING_HIGHLIGHTED_ZONE,
        DRIFTING
    }

    /// <summary>
    /// The ordinal of each value indexes the Tuning arrays in GetStartShiftTimeConstant and
    /// GetTotalSkiddingTime, so reordering or inserting values changes which tuning entry is read.
    /// </summary>
    public enum START_SHIFT_QUALITY
    {
        EARLY,
        GOOD,
        GREAT,
        PERFECT,
        LATE
    }

    public enum DRIFT_TYPE
    {
        POOR,
        GOOD,
        GREAT,
        PERFECT,
        MISS,
        NO_BUTTON_PRESS,
        NONE
    }

    /// <summary>
    /// Each value is a column index into the float[COUNT] rows of the ranked-race list, so COUNT
    /// must stay last: it sizes each row to six columns.
    /// </summary>
    public enum RANKED_RACE_DATA
    {
        TIME,               // How far into the race. Measured in seconds
        SPLINE_TIME,        // How far into the spline, main spline
        LANE,               // What lane
        NUM_NOS_USED,       // Number of nos used
        NUM_TRAFFIC_CAR_HIT,// Number of traffic cars hit
        NUM_JUMPS,           // Number of jumps you've been over so far
        COUNT
    }

    public enum STATHAM_STATUS
    {
        IN_PROGRESS,
        RACE_COMPLETE_FAIL,
        RACE_COMPLETE_SUCCESS
    }
    public List<float[]> RankedRaceData
    {
        get { return _rankedRaceData; }
    }

    public GAME_MODE CurrentGameMode
    {
        get { return _curGameMode; }
        set { _curGameMode = value; }
    }

    /// <summary>
    /// A value of 0 means "not measured yet". The getter fills it from the MeshCollider's bounds
    /// extent on z, which is half the collider's world-space size along z, and keeps retrying on
    /// every read while no MeshCollider is found.
    /// </summary>
    private float _halfCarLength = 0;
    public float HalfCarLength
    {
        get { 
            if (_halfCarLength == 0.0f)
            {
                MeshCollider meshC = gameObject.GetComponent<MeshCollider>();
                if (meshC != null)
                {
                    _halfCarLength = meshC.bounds.extents.z;
                }
            }
                
            return _halfCarLength; 
        }
    }

    private float _bonusMuliplier = 1.0f;
    public float BonusMuliplier
    {
        get
        {
            return _bonusMuliplier;
        }
    }

    /// <summary>
    /// The amount is added, not multiplied: starting at 1.0, two calls of 0.25 give 1.5. Listeners
    /// receive the new total.
    /// </summary>
    public void IncrementBonusAmount(float bonusAmountToAdd, string message)
    {
        _bonusMuliplier += bonusAmountToAdd;

        if (BonusMultiplierChanged != null)
            BonusMultiplierChanged(_bonusMuliplier, message);
    }

    private float _chaseCarSpeed = 0.0f;
    /// <summary>
    /// Base chase-car speed in m/s, cached by UpdateChaseCarSpeed. The getter treats 0 as "not yet
    /// computed".
    /// </summary>
    public float ChaseCarSpeed
    {
        get {
            // While the car cannot fail, the chase car simply matches this car's engine speed.
            if (!_canFail)
                return _carEngine.EngineSpeed;


            if (_chaseCarSpeed == 0.0f)
            {
                UpdateChaseCarSpeed();
            }

            // The fraction of the getaway distance the chase car has covered. With no distance set
            // yet it falls back to 0.5, the midpoint where the sine adjustment below is zero.
            float percentageComplete = ChaseCarDistanceToTravel > 0.0f ? ChaseCarDistanceTravelled / ChaseCarDistanceToTravel : 0.5f;
            float maxSpeedDifference = GameplayTuning.Instance.GETAWAY_MAX_SPEED_DIFFERENCE_KMH / METER_PER_SEC_TO_KMH;
            // This maps progress 0..1 onto sin(-π/2..π/2), that is -1..1: 0 gives -1, 0.5 gives 0
            // and 1 gives +1.
            percentageComplete = Mathf.Sin((percentageComplete - 0.5f) * 3.1415927f);
            // The result swings the base speed by up to half the tuned maximum difference. For
            // example, a 20 km/h maximum is 5.56 m/s, so the chase car runs 2.78 m/s below base at
            // the start and 2.78 m/s above it at the end.
            return _chaseCarSpeed + (percentageComplete * (maxSpeedDifference * 0.5f));
           
        }
    }

    private bool _canFail = true;
    public bool CanFail
    {
        // Enabling failure recomputes the base chase speed first, so ChaseCarSpeed stops mirroring
        // the engine speed and uses a fresh value.
        set {
            if (value)
            {
                UpdateChaseCarSpeed();
            }

            _canFail = value; }
    }
    /// <summary>
    /// Computes the chase car's base speed as distance divided by allotted time, in m/s. STATHAM
    /// uses the segment up to the next gate. GETAWAY and STREET_TO_GETAWAY use the whole track plus
    /// the starting gap. Other race types leave the cached speed unchanged.
    /// </summary>
    public void UpdateChaseCarSpeed()
    {
        switch (RaceManager.Instance.RaceData.RaceType)
        {
            case RaceDB.RACE_TYPE.STATHAM:
                // Once every objective gate is passed there is no next segment, so the last speed
                // is kept.
                if (_totalGatesPassed >= RaceManager.Instance.RaceData.ObjectiveList.Count)
                {
                    return;
                }
                float chaseCarTimeToGate = 10.0f;
                float chaseCarDistanceToGate = 100.0f;
                if (_totalGatesPassed == 0)
                {
                    // First gate: the time is the raw objective, and the distance runs from the
                    // spline start to the gate's trigger point, a spline fraction times the spline
                    // length.
                    chaseCarTimeToGate = RaceManager.Instance.RaceData.ObjectiveList[_totalGatesPassed];
                    chaseCarDistanceToGate = RaceManager.Instance.GateList[_totalGatesPassed]._onCheckTriggerSplineTime * TrackGenerator.Instance.Spline.SplineLength;
                }
                else
                {
                    chaseCarTimeToGate = RaceManager.Instance.RaceData.ObjectiveList[_totalGatesPassed] - RaceManager.Instance.RaceData.ObjectiveList[_totalGatesPassed - 1];
                    // Later gates use the difference between consecutive objectives and trigger
                    // points. The chase car's current ChaseCarDistance is added to that segment's
                    // length.
                    chaseCarDistanceToGate = (RaceManager.Instance.GateList[_totalGatesPassed]._onCheckTriggerSplineTime - RaceManager.Instance.GateList[_totalGatesPassed - 1]._onCheckTriggerSplineTime) * TrackGenerator.Instance.Spline.SplineLength + ChaseCarDistance;
                }
                
                // Lower skill adds time and so lowers speed. For example, a 500 m segment with a
                // 20 s objective, skill 0.8 and a modifier of 5 gives 21 s and about 23.8 m/s.
                chaseCarTimeToGate += (1 - RaceManager.Instance.RaceData.SkillLevel) * GameplayTuning.Instance.STATHAM_SKILL_TIME_MODIFIER;
                        
                _chaseCarSpeed = chaseCarDistanceToGate / chaseCarTimeToGate;
                EB.Debug.Log("STATHAM - Chase Car Speed: " + _chaseCarSpeed * METER_PER_SEC_TO_KMH + " km/h --- Gate Distance: " + chaseCarDistanceToGate + " --- Gate Time: " + chaseCarTimeToGate + " --- Total Gates Passed: " + _totalGatesPassed);
                break;
            case RaceDB.RACE_TYPE.GETAWAY:
            case RaceDB.RACE_TYPE.STREET_TO_GETAWAY:
                float chaseCarTime = 10.0f;
                _chaseCarDistanceToTravel = 100.0f;

                // _totalGatesPassed only advances for STATHAM in IncrementTotalGatesPassed, so in
                // these race types this reads ObjectiveList[0].
                chaseCarTime = RaceManager.Instance.RaceData.ObjectiveList[_totalGatesPassed];
                // This stores the total chase distance that ChaseCarSpeed divides by to get
                // progress. ChaseCarStartingDistance reloads its value from tuning on each read.
                _chaseCarDistanceToTravel = RaceManager.Instance.FinishSplineTime * TrackGenerator.Instance.Spline.SplineLength + ChaseCarStartingDistance;

                chaseCarTime += (1 - RaceManager.Instance.RaceData.SkillLevel) * GameplayTuning.Instance.GETAWAY_SKILL_TIME_MODIFIER;

                _chaseCarSpeed = _chaseCarDistanceToTravel / chaseCarTime;
                EB.Debug.Log("GETAWAY - Chase Car Speed: " + _chaseCarSpeed * METER_PER_SEC_TO_KMH + " km/h --- Gate Distance: " + _chaseCarDistanceToTravel + " --- Gate Time: " + chaseCarTime + " --- Total Gates Passed: " + _totalGatesPassed);
                break;
        }
    }

    private float _currentGateTime = 0.0f;
    public float CurrentGateTime
    {
        get { return _currentGateTime;}
        set { _currentGateTime = value; }
    }

    private float _currentGateTotalTime = 0.0f;
    public float CurrentGateTimeTotal
    {
        get { return _currentGateTotalTime; }
        set { _currentGateTotalTime = value; }
    }
	
    private int _currentLap = 0;
    public int CurrentLap
    {
        get { return _currentLap; }
        set { _currentLap = value; }
    }
	
    private bool _completedRaceSuccessfully = false;
    public bool CompletedRaceSuccessfully
    {
        get { return _completedRaceSuccessfully; }
        set { _completedRaceSuccessfully = value; }
    }

    private bool _isAI = false;
    public bool IsAI
    {
        get { return _isAI; }
    }

    /// <summary>
    /// Returns the mean of the sampled drift speeds in the player's chosen units, for example
    /// samples of 20 and 30 m/s give 90 km/h or about 55.9 mph. A sum of zero or less returns 0,
    /// which also covers an empty list and avoids dividing by zero.
    /// </summary>
    public float AvgCornerSpeed()
    {
        float total = 0;
        foreach (float num in AverageDriftSpeeds)
        {
            total += num;
        }
        if (total > 0)
        {
            if (EB.Options.UseImperial)
            {
                return total / AverageDriftSpeeds.Count * METER_PER_SEC_TO_MPH;
            }
            else
            {
                return total / AverageDriftSpeeds.Count * METER_PER_SEC_TO_KMH;
            }
        }
        else
            return 0;
    }

    /// <summary>
    /// Update appends EngineSpeed values here while drifting, and AvgCornerSpeed unboxes each entry
    /// as a float, so anything else added to the list makes that loop throw.
    /// </summary>
    private ArrayList _averageDriftSpeeds = new ArrayList();
    public ArrayList AverageDriftSpeeds
    {
        get { return _averageDriftSpeeds; }
        set { _averageDriftSpeeds = value; }
    }

    /// <summary>
    /// Entry i holds the physics-clock race time at which gate i was passed. The list is sized
    /// through the TotalGates setter.
    /// </summary>
    private List<float> _gateTimeList = new List<float>();
    public List<float> GateTimes
    {
        get { return _gateTimeList; }
    }

    private float _currentCatchupModifer = 0;
    public float CurrentCatchupModifer
    {
        get { return _currentCatchupModifer; }
        set { _currentCatchupModifer = value; }
    }

    /// <summary>
    /// Chase speed scale: 1 plus a term per point of tuned PI difference, plus the current catch-up
    /// modifier, minus a nitrous offset while the local player's car, not necessarily this one, is
    /// using NOS. For example, a PI difference of 20 at 0.001 each, a modifier of 0.05 and an
    /// offset of 0.1 give 0.97.
    /// </summary>
    public float CatchupMultiplier
    {
        get
        {
            float piDifference = GameplayTuning.Instance.PI_OVERRIDE_VALUE_OPPONENT - GameplayTuning.Instance.PI_OVERRIDE_VALUE_PLAYER;
            return 1.0f +
            (piDifference * GameplayTuning.Instance.BE_CHASED_SPEED_MULTIPLIER_PER_PI_DIFF) +
            _currentCatchupModifer -
            (RaceManager.Instance.LocalPlayerCarEngine.CarNOS.UsingNOS ? GameplayTuning.Instance.BE_CHASED_SPEED_MULTIPLIER_OFFSET_NITROUS : 0.0f);
        }
    }

    private void ResetCatchupMultiplier()
    {
        _currentCatchupModifer = 0;
    }

    private float _chaseCarDistance = 0.0f;
    public float ChaseCarDistance
    {
        get { return _chaseCarDistance; }
        set { _chaseCarDistance = value; }
    }

    private float _chaseCarStartingDistance;
    public float ChaseCarStartingDistance
    {
        get {
            // Every read reloads the field from tuning, so a value set through the setter does not
            // survive the next read of this property.
            _chaseCarStartingDistance = GameplayTuning.Instance.GETAWAY_CHASE_CAR_STARTING_DISTANCE;
            return _chaseCarStartingDistance; 
        }
        set { _chaseCarStartingDistance = value; }
    }

    /// <summary>
    /// Draws a random starting gap between the tuned minimum and maximum the first time the field
    /// is 0, and seeds ChaseCarDistance with the same value. Later reads return the stored value.
    /// </summary>
    public float ChaseCarStartingDistanceOld
    {
        get { 
            if(_chaseCarStartingDistance == 0)
            {
                _chaseCarStartingDistance = Random.Range(GameplayTuning.Instance.BE_CHASED_MIN_CHASE_CAR_STARTING_DISTANCE, GameplayTuning.Instance.BE_CHASED_MAX_CHASE_CAR_STARTING_DISTANCE);
                _chaseCarDistance = _chaseCarStartingDistance;
            }

            return _chaseCarStartingDistance; 
        }
        set { _chaseCarStartingDistance = value; }
    }

    private float _chaseCarDistanceTravelled;
    public float ChaseCarDistanceTravelled
    {
        get { return _chaseCarDistanceTravelled; }
        set { _chaseCarDistanceTravelled = value; }
    }

    private float _chaseCarDistanceToTravel;
    public float ChaseCarDistanceToTravel
    {
        get { return _chaseCarDistanceToTravel; }
    }

    private STATHAM_STATUS _stathamStatus;
    public STATHAM_STATUS StathamStatus
    {
        get { return _stathamStatus; }
        set { _stathamStatus = value; }
    }

    private bool _nosUsed = false;

    private bool _doubleNosUsed = false;

    private bool _superNOSUsed = false;

    private int _numDriftPerfect = 0;
    private int _numDriftGreat = 0;
    private int _numDriftMissed = 0;
    private int _numDriftGood = 0;
    private int _numDriftEarly = 0;
    private int _numDriftBoost = 0;

    public int _driftLight = -1;

    private float _driftStartTime = 0;
    private float _driftEndTime = 0;

    public int NumDriftPerfect
    {
        get { return _numDriftPerfect; }
        set { _numDriftPerfect = value; }
    }

    public int NumDriftGreat
    {
        get { return _numDriftGreat; }
        set { _numDriftGreat = value; }
    }

    public int NumDriftMissed
    {
        get { return _numDriftMissed; }
        set { _numDriftMissed = value; }
    }

    public int NumDriftGood
    {
        get { return _numDriftGood; }
        set { _numDriftGood = value; }
    }

    public int NumDriftEarly
    {
        get { return _numDriftEarly; }
        set { _numDriftEarly = value; }
    }

    public int NumDriftBoost
    {
        get { return _numDriftBoost; }
        set { _numDriftBoost = value; }
    }

    /// <summary>
    /// Drift totals kept in EB.SafeFloat and EB.SafeInt wrappers rather than plain numbers.
    /// </summary>
    public EB.SafeFloat TotalDriftTime = 0.0f;
    public EB.SafeInt NumDrifts = 0;

    /// <summary>
    /// Shift Race Variables
    /// </summary>
    public int NosGear
    {
        get { return _nosGear; }
        set { _nosGear = value; }
    }

    public int DoubleNosGear
    {
        get { return _doubleNosGear; }
        set { _doubleNosGear = value; }
    }

    /// <summary>
    /// Public Variables
    /// </summary>
    public bool _updateDriftLights = true;


    #region Stats
    /// <summary>
    /// Per-race shift, crash and timing counters, replaced with a new instance in each Start.
    /// </summary>
    [System.Serializable]
    public class RaceStats
    {
        private START_SHIFT_QUALITY _startShiftQuality = START_SHIFT_QUALITY.LATE;
        public START_SHIFT_QUALITY StartShiftQuality
        {
            get { return _startShiftQuality; }
            set { _startShiftQuality = value; }
        }

        public EB.SafeFloat StartShiftTime = 0.0f;
        public EB.SafeFloat StartShiftRPM = 0.0f;

        private int _numShiftPerfect;
        public int NumShiftPerfect
        {
            get { return _numShiftPerfect; }
            set { _numShiftPerfect = value; }
        }

        private int _numEarlyShiftGreat;
        public int NumEarlyShiftGreat
        {
            get { return _numEarlyShiftGreat; }
            set { _numEarlyShiftGreat = value; }
        }

        private int _numLateShiftGreat;
        public int NumLateShiftGreat
        {
            get { return _numLateShiftGreat; }
            set { _numLateShiftGreat = value; }
        }

        private int _numEarlyShiftGood;
        public int NumEarlyShiftGood
        {
            get { return _numEarlyShiftGood; }
            set { _numEarlyShiftGood = value; }
        }

        private int _numLateShiftGood;
        public int NumLateShiftGood
        {
            get { return _numLateShiftGood; }
            set { _numLateShiftGood = value; }
        }

        private int _numShiftLate;
        public int NumEarlyShift
        {
            get { return _numShiftEarly; }
            set { _numShiftEarly = value; }
        }

        private int _numShiftEarly;
        public int NumLateShift
        {
            get { return _numShiftLate; }
            set { _numShiftLate = value; }
        }

        private int _numNitrousHit = 0;
        public int NumNitrousHit
        {
            get { return _numNitrousHit; }
            set { _numNitrousHit = value; }
        }

        private int _numClosePass = 0;
        public int NumClosePass
        {
            get { return _numClosePass; }
            set { _numClosePass = value; }
        }

        private int _numCopAvoid;
        public int NumCopAvoid
        {
            get { return _numCopAvoid; }
            set { _numCopAvoid = value; }
        }

        private int _numTrafficCrash;
        public int NumTrafficCrash
        {
            get { return _numTrafficCrash; }
            set { _numTrafficCrash = value; }
        }

        private int _numSecondaryTrafficCrash;
        public int NumSecondaryTrafficCrash
        {
            get { return _numSecondaryTrafficCrash; }
            set { _numSecondaryTrafficCrash = value; }
        }

        private int _numOpponentCrash;
        public int NumOpponentCrash
        {
            get { return _numOpponentCrash; }
            set { _numOpponentCrash = value; }
        }

        private int _numEnvironmentCrash;
        public int NumEnvironmentCrash
        {
            get { return _numEnvironmentCrash; }
            set { _numEnvironmentCrash = value; }
        }

        private int _numJumps;
        public int NumJumps
        {
            get { return _numJumps; }
            set { _numJumps = value; }
        }

        private int _numLaneChanges;
        public int NumLaneChanges
        {
            get { return _numLaneChanges; }
            set { _numLaneChanges = value; }
        }

        public EB.SafeFloat NitrousTime = 0.0f;
        public EB.SafeFloat AirTime = 0.0f;
        public EB.SafeFloat DraftingTime = 0.0f;

        public EB.SafeFloat GreenTime = 0.0f;
        public EB.SafeFloat YellowTime = 0.0f;
        public EB.SafeFloat RedTime = 0.0f;
    }
    #endregion

    /// <summary>
    /// Indexes the tuning table by the quality's ordinal, so the table needs at least five entries
    /// (LATE is 4), and adds the launch-window upgrade. For example, GOOD reads entry 1.
    /// </summary>
    public static float GetStartShiftTimeConstant(START_SHIFT_QUALITY startShiftQuality, float perfectLaunchWindowUpgrade)
    {
        return Tuning.Instance.START_SHIFT_TIME_CONSTANTS[(int)startShiftQuality] + perfectLaunchWindowUpgrade;
    }

    public static float GetTotalSkiddingTime(START_SHIFT_QUALITY startShiftQuality)
    {
        return Tuning.Instance.TOTAL_SKIDDING_TIME[(int)startShiftQuality];
    }

	/// <summary>
	/// Starts at 1.0 and changes only through the NosFillAmount setter.
	/// </summary>
	private float _nosFillAmount = 1.0f;

	/// <summary>
	/// -1 marks "not assigned". Only the NosGear and DoubleNosGear setters change these values.
	/// </summary>
	private int _nosGear = -1;
    private int _doubleNosGear = -1;
	private float _nosTime = -1.0f;
	public float NosTime { get { return _nosTime; } }

    private float _doubleNosTime = -1.0f;
    public float DoubleNosTime { get { return _doubleNosTime; } }

    private float _nosDuration = 0;
    public float NosDuration { get { return _nosDuration; } }
    

	/// <summary>
	/// Writes are ignored while NOS is burning. Otherwise the value is clamped to 0..MaximumNOS, so
	/// with a maximum of 3 a write of 4 stores 3, and listeners get the stored value.
	/// </summary>
	public float NosFillAmount
	{
		get { return _nosFillAmount; }
		set {
			if (!_carEngine.CarNOS.UsingNOS)
			{
				_nosFillAmount = Mathf.Clamp(value, 0, _carEngine.CarNOS.MaximumNOS);
				if (SetNOSFill != null)
					SetNOSFill(_nosFillAmount);
			}
		}
	}


    private float _zeroToSixtyTimeMPH = 0.0f;
    private float _zeroToOneHundredTimeMPH = 0.0f;
    private float _zeroToOneHundredTimeKMH = 0.0f;
    private float _zeroToOneSixtyTimeKMH = 0.0f;

    public float Speed
    {
        get { return EB.Options.UseImperial ? _carEngine.EngineSpeed * METER_PER_SEC_TO_MPH : _carEngine.EngineSpeed * METER_PER_SEC_TO_KMH; }
    }

     // how fast are you going curently
    public float CurrentSpeedInMilesPerHour
    {
        get { return _carEngine.EngineSpeed * METER_PER_SEC_TO_MPH; }
    }

	public float CurrentSpeedInKilometersPerHour
    {
		get { return _carEngine.EngineSpeed * METER_PER_SEC_TO_KMH; }
	}

    public ArrayList DriftBonuses
    {
        get { return _driftBonuses; }
        set { _driftBonuses = value; }
    }

    public float ZeroToSixtyTimeMPH
    {
        get{ return _zeroToSixtyTimeMPH; }
        set { _zeroToSixtyTimeMPH = value; }
    }

    public float ZeroToOneHundredTimeKMH
    {
        get { return _zeroToOneHundredTimeKMH; }
        set { _zeroToOneHundredTimeKMH = value; }
    }

    // Speed trap
    [System.NonSerialized]
    public float SpeedTrapTopSpeed;
    [System.NonSerialized]
    public float SpeedTrapTopSpeedMph;
    [System.NonSerialized]
    public float SpeedTrapTopSpeedKph;

    /// <summary>
    /// Latches the race time at which speed first passes a threshold, using 0 as "not reached".
    /// 26.822357 m/s × 2.23694 ≈ 60 mph and 27.777779 m/s × 3.6 = 100 km/h.
    /// </summary>
    public void CheckSixtyTime()
	{

        // In PVP and crew battles the AI car's speed is taken from the race manager's opponent
        // animation speed, converted from km/h to m/s, and only the 0–60 mph time is recorded for
        // it.
        if (_isAI &&
            (RaceManager.Instance.RaceData.RaceCategory == RaceDB.RACE_CATEGORY.PVP ||
            RaceManager.Instance.RaceData.RaceCategory == RaceDB.RACE_CATEGORY.CREW_BATTLE))
        {
            if(ZeroToSixtyTimeMPH == 0.0f && RaceManager.Instance.OpponentAnimNodeSpeedKMH / METER_PER_SEC_TO_KMH > 26.822357f)
                ZeroToSixtyTimeMPH = _totalRaceTimeFromUpdate;
        }
        else
        {
            if (ZeroToSixtyTimeMPH == 0.0f && _carEngine.EngineSpeed > 26.822357f)
                ZeroToSixtyTimeMPH = _totalRaceTimeFromUpdate;

            if (ZeroToOneHundredTimeKMH == 0.0f && _carEngine.EngineSpeed > 27.777779f)
                ZeroToOneHundredTimeKMH = _totalRaceTimeFromUpdate;
        }
    }

    public float ZeroToOneHundredTimeMPH
    {
        get{ return _zeroToOneHundredTimeMPH; }
        set { _zeroToOneHundredTimeMPH = value; }
    }

    public float ZeroToOneSixtyTimeKMH
    {
        get { return _zeroToOneSixtyTimeKMH; }
        set { _zeroToOneSixtyTimeKMH = value; }
    }

    /// <summary>
    /// Same latching scheme for higher thresholds: 44.703926 m/s × 2.23694 ≈ 100 mph and 44.444447
    /// m/s × 3.6 = 160 km/h.
    /// </summary>
    public void CheckOneHundredTime()
    {
        if (ZeroToOneHundredTimeMPH == 0.0f && _carEngine.EngineSpeed > 44.703926f)
            ZeroToOneHundredTimeMPH = _totalRaceTimeFromUpdate;

        if (ZeroToOneSixtyTimeKMH == 0.0f && _carEngine.EngineSpeed > 44.444447f)
            ZeroToOneSixtyTimeKMH = _totalRaceTimeFromUpdate;
        
    }

    private float _finishTime = 0;
    public float FinishTime
    {
        get {
            // For the AI car in PVP or crew battles, the finish time is the TIME column of the
            // opponent's last recorded ranked-race row, not the stored field.
            if (_isAI &&
                RaceManager.Instance.RaceData != null &&
                (RaceManager.Instance.RaceData.RaceCategory == RaceDB.RACE_CATEGORY.PVP ||
                RaceManager.Instance.RaceData.RaceCategory == RaceDB.RACE_CATEGORY.CREW_BATTLE)){
                    if(RankedRacesManager.Instance.OpponentTimes !=null &&
                        RankedRacesManager.Instance.OpponentTimes[RankedRacesManager.Instance.OpponentTimes.Count-1] != null){
                            return RankedRacesManager.Instance.OpponentTimes[RankedRacesManager.Instance.OpponentTimes.Count - 1][(int)RANKED_RACE_DATA.TIME];
                        }
            }
            return _finishTime;
        }
        set {
            // NaN and infinite values are stored as 0, so readers never see a non-finite finish
            // time.
            if (float.IsInfinity(value) || float.IsNaN(value))
            {
                _finishTime = 0;
            }
            else
            {
                _finishTime = value;
            }
        }
    }

    private float _topSpeed = 0;
    private float[] _lapTimes = null;
    private float _totalSpeed = 0;
    private int _totalSpeedCounts = 0;

    private float _totalRaceTime = 0;
    private float _totalRaceTimeFromUpdate = 0;

    /// <summary>
    /// Mean of the speed samples taken by UpdateAvgSpeed, in m/s, or 0 before any sample exists.
    /// Each sample is one frame, so the mean is weighted per frame, not per second.
    /// </summary>
    public EB.SafeFloat AverageSpeed
    {
        get {
            if (_totalSpeedCounts < 1)
                return (EB.SafeFloat)0.0f;

            return (EB.SafeFloat)(_totalSpeed / _totalSpeedCounts);
        }
    }

    public float AverageSpeedInUserSettingScale
    {
        get { return EB.Options.UseImperial ? (float)AverageSpeed * METER_PER_SEC_TO_MPH :  (float)AverageSpeed * METER_PER_SEC_TO_KMH; }
    }


    public float[] LapTimes
    {
        get { return _lapTimes; }
        set { _lapTimes = value; }
    }

    public float TopSpeedInMetersPerSecond
    {
        get { return _topSpeed; }
    }

    public float TopSpeedInMilesPerHour
    {
        get { return _topSpeed * METER_PER_SEC_TO_MPH; }
    }

    public float TopSpeedInUserSettingScale
    {
        get { return EB.Options.UseImperial ? _topSpeed * METER_PER_SEC_TO_MPH : _topSpeed * METER_PER_SEC_TO_KMH; }
    }

    private RaceManager.RACE_STATE _raceState;
    public RaceManager.RACE_STATE RaceState
    {
        get { return _raceState; }
        set { _raceState = value; }
    }

    public float CurrentGateTotalTime
    {
        get { return _currentGateTotalTime; }
        set { _currentGateTotalTime = value; }
    }

    /// <summary>
    /// Time spent since the last gate: with the last gate passed at 12.0 s and a race time of 20.5
    /// s this returns 8.5 s. Before any gate it is the whole race time.
    /// </summary>
    public float CurPlayerGateTime
    {
        get {         
            if (TotalGatesPassed == 0)
                return TotalRaceTime;

            return TotalRaceTime - _gateTimeList[TotalGatesPassed - 1];
        }
    }

    private DRIFT_STATE _driftState = DRIFT_STATE.NONE;
    private GAME_MODE _curGameMode = GAME_MODE.SHIFTING;

    public DRIFT_STATE DriftState
    {
        get { return _driftState; }
        set
        {
            _driftState = value;

            // The rev limiter is off only while drifting. Any other state turns it back on.
            _carEngine.AllowRevLimiter(!(_driftState == DRIFT_STATE.DRIFTING));
        }
    }

    private int _totalGatesPassed = 0;
    ArrayList _driftBonuses = new ArrayList();

    public int TotalGatesPassed
    {
        get { return _totalGatesPassed; }
    }

    /// <summary>
    /// Stays null unless Start ran while the game state was IN_RACE, and both RecordRankedRaceData
    /// and AddRecordToRankedRaceData write into it.
    /// </summary>
    private List<float[]> _rankedRaceData = null; //How far into the race, which lane, ect.
    private int _currentRankedRaceIndex = 0;

    public float TotalRaceTime
    {
        get { return _totalRaceTime; }
        set { _totalRaceTime = value; }
    }

    public float TotalRaceTimeFromUpdate
    {
        get { return _totalRaceTimeFromUpdate; }
        set { _totalRaceTimeFromUpdate = value; }
    }

    public bool NosUsed
    {
        get
        {
            return _nosUsed;
        }

        // When the engine allows super NOS, the same flag is mirrored into _superNOSUsed, so
        // SuperNosUsed only changes through this setter.
        set
        {
            if (_carEngine.CarNOS.CanUseSuperNOS())
                _superNOSUsed = value;

            _nosUsed = value;
        }
    }

    public bool DoubleNosUsed
    {
        get
        {
            return _doubleNosUsed;
        }

        set
        {
            _doubleNosUsed = value;
        }
    }

    public bool SuperNosUsed
    {
        get
        {
            return _superNOSUsed;
        }
    }

    /// <summary>
    /// Stops early without race data or a local AI driver. Otherwise it copies the physics-clock
    /// time as the finish time and marks DRAG, DRIFT and STREET races as completed. Other race
    /// types leave the success flag as it was.
    /// </summary>
    public void SetFinishTime()
    {
        if (RaceManager.Instance.RaceData == null)
            return;

        if (RaceManager.Instance.LocalAiDriver == null)
            return;
        
        _finishTime = this._totalRaceTime;

        switch (RaceManager.Instance.RaceData.RaceType)
        {
            case RaceDB.RACE_TYPE.DRAG:
            case RaceDB.RACE_TYPE.DRIFT:
            case RaceDB.RACE_TYPE.STREET:
                this._completedRaceSuccessfully = true;
                break;
        }

        // The final row uses the finish line's spline time for the AI and the driver's actual
        // spline time for the player. Lane and counters come from the local driver and this car's
        // stats in both cases.
        float splineTime = _isAI ? RaceManager.Instance.FinishSplineTime : RaceManager.Instance.LocalAiDriver.ActualMainSplineTime;
        AddRecordToRankedRaceData(_finishTime, splineTime, (int)RaceManager.Instance.LocalAiDriver.CurrentLane, Stats.NumNitrousHit, Stats.NumTrafficCrash, Stats.NumJumps);

        if (!_isAI)
        {
            // For the player, row 0 then carries the 0–60 mph time in its NUM_JUMPS column and the
            // start shift time in its NUM_TRAFFIC_CAR_HIT column, so readers of the first row must
            // interpret those two columns that way.
            this._rankedRaceData[0][(int)RANKED_RACE_DATA.NUM_JUMPS] = (float)_zeroToSixtyTimeMPH;
            this._rankedRaceData[0][(int)RANKED_RACE_DATA.NUM_TRAFFIC_CAR_HIT] = (float)Stats.StartShiftTime;
        }
    }

    public void SetNosTime()
    {
        _nosTime = this._totalRaceTime;
        // Single and double NOS share _nosDuration, so the later call's total duration replaces
        // the earlier one.
        _nosDuration = _carEngine.CarNOS.TotalNosDuration;
    }

    public void SetDoubleNosTime()
    {
        _doubleNosTime = this._totalRaceTime;
        _nosDuration = _carEngine.CarNOS.TotalNosDuration;
    }

    public void Turn()
    {
    }

    public int TotalGates
    {
        get { return _gateTimeList.Count; }
        // Replaces the list with value zeros, discarding any recorded gate times. The getter is
        // simply the list's length.
        set
        {
            _gateTimeList = new List<float>();
            for (int i = 0; i < value; i ++)
            {
                _gateTimeList.Add(0.0f);
            }
        }
    }

    /// <summary>
    /// Only STATHAM races record gates. On the first pass the list is sized to the objective count.
    /// The current time is stored at the next gate index, and the speed for the following segment
    /// is recomputed. A pass beyond the list size throws from the indexer.
    /// </summary>
    public void IncrementTotalGatesPassed()
    {
        if (RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.STATHAM)
        {
            if (_gateTimeList == null || _gateTimeList.Count == 0)
            {
                TotalGates = RaceManager.Instance.RaceData.ObjectiveList.Count;
            }

            _gateTimeList[_totalGatesPassed] = _totalRaceTime;
            this._totalGatesPassed++;

            UpdateChaseCarSpeed();
        }
    }

	private void Start()
	{
        _carEngine = gameObject.GetComponent<CarEngine>();
        
        // The AI flag depends solely on the parent object's "AI" tag and is set once here.
        if (gameObject.transform.parent != null && gameObject.transform.parent.gameObject.CompareTag("AI"))
            _isAI = true;

        _carController = gameObject.GetComponent<CarController>();
        Stats = new RaceStats();

        if (RaceManager.Instance != null && RaceManager.Instance.GameState == RaceManager.GAME_STATE.IN_RACE)
        {
            // The list and its write index are reset together, because AddRecordToRankedRaceData
            // relies on the index matching the list's length.
            _rankedRaceData = new List<float[]>();
            _currentRankedRaceIndex = 0;
        }
	}
    private float _lastRecordedTime = 0;
    private float _lastRecordedSplineTime = 0;
    private float _lastRecordedLane = 0;
    private float _lastRecordedNOS = 0;
    private float _lastRecordedTraffic = 0;
    private float _lastRecordedJumps = 0;

    private float _lastProgress = 0;
    private float _lastTime = 0;

    private void Update()
	{
        // This clock follows the component's own RaceState, set from outside, while FixedUpdate's
        // clock follows RaceManager's state. The two can therefore differ.
        if (_raceState == RaceManager.RACE_STATE.STARTED
            || _raceState == RaceManager.RACE_STATE.FINISHED)
        {
            if (_carEngine.EngineOn)
                _totalRaceTimeFromUpdate += Time.deltaTime;
        }

        if (!_carEngine.EngineOn)
			return;

        // One sample per frame while drifting, so AvgCornerSpeed weights frames, not time.
        if (_driftState == DRIFT_STATE.DRIFTING)
            AverageDriftSpeeds.Add(_carEngine.EngineSpeed);

		CheckSixtyTime();
		CheckOneHundredTime();
		CheckTopSpeed();
		UpdateAvgSpeed();
        if (RaceManager.Instance != null && RaceManager.Instance.RaceData != null && !_isAI)
        {
            RecordRankedRaceData();
        }
	}

    /// <summary>
    /// Step in progress per row after launch. It is computed on the first frame past 5% so that the
    /// remaining distance splits into 40 rows.
    /// </summary>
    public float RankedRaceTimeIncrement = 0;
    public float RankedRacePostLaunchSplineTime = 0; //Spline time when race has passed 0.05
    /// <summary>
    /// During the first 5% of progress, rows are 0.5% apart, giving indices 0 to 10.
    /// </summary>
    public float RankedRaceTimeIncrementLaunch = 0.005f;

    /// <summary>
    /// Writes rows at fixed progress steps, not fixed times, filling any skipped steps by
    /// interpolation. Writing stops once the row index exceeds 50.
    /// </summary>
    private void RecordRankedRaceData()
    {
        if (RaceManager.Instance.LocalAiDriver == null || _currentRankedRaceIndex > 50)
        {
            return;
        }
        else
        {
            float splineTime = RaceManager.Instance.LocalAiDriver.ActualMainSplineTime;
            float progress = RaceManager.Instance.LocalAiDriver.ActualMainSplineTime / RaceManager.Instance.FinishSplineTime;
            int index = 0;
            if (progress < 0.05f)
            {
                index = Mathf.CeilToInt(progress / RankedRaceTimeIncrementLaunch);
            }
            else
            {
                if (RankedRacePostLaunchSplineTime == 0)
                {
                    RankedRacePostLaunchSplineTime = progress;
                    RankedRaceTimeIncrement = (1 - progress) / 40;
                }
                // For example, if launch is first seen at 0.0502 the increment is 0.9498 / 40 ≈
                // 0.0237. Progress 0.5 then gives 9 + ceil(18.94) = 28, and the finish line gives
                // 9 + 40 = 49.
                index = 9 + Mathf.CeilToInt((progress - RankedRacePostLaunchSplineTime) / RankedRaceTimeIncrement);
            }

            // Off the main spline the lane is copied from the previous row, so lane values only
            // change while the driver is on the main track spline.
            float lane = RaceManager.Instance.LocalAiDriver.CurrentAiSpline == TrackGenerator.Instance.Spline ? RaceManager.Instance.LocalAiDriver.CurrentLane : _rankedRaceData[_currentRankedRaceIndex - 1][(int)RANKED_RACE_DATA.LANE];

            if (index > _currentRankedRaceIndex)
            {
                for (int i = _currentRankedRaceIndex + 1; i <= index; i ++)
                {
                    // Rows for skipped indices are spread linearly between the last frame and this
                    // one. For example, going from index 3 at 1.0 s to index 5 at 1.4 s writes 1.2
                    // s for row 4 and 1.4 s for row 5. Counters are not interpolated: every filled
                    // row gets their current values.
                    float linearMod = (i - _currentRankedRaceIndex) / (float)(index - _currentRankedRaceIndex);
                    float time = (_totalRaceTimeFromUpdate - _lastRecordedTime) * linearMod + _lastRecordedTime;
                    float tSplineTime = (splineTime - _lastRecordedSplineTime) * linearMod + _lastRecordedSplineTime;

                    int tlane = (int)lane;
                    int numNosUsed = Stats.NumNitrousHit;
                    int numTrafficCarHit = Stats.NumTrafficCrash;
                    int numJumps = Stats.NumJumps;
                    AddRecordToRankedRaceData(time, tSplineTime, tlane, numNosUsed, numTrafficCarHit, numJumps);
                }
            }
            else if (index == 0 && _rankedRaceData.Count == 0)
            {
                // Guarantees a zeroed first row when the race begins at progress 0.
                AddRecordToRankedRaceData(0, 0, (int)lane, 0, 0, 0);
            }
            // These are updated every frame, even when no row was added, so the next interpolation
            // starts from the previous frame rather than the previous row.
            _lastRecordedTime = _totalRaceTimeFromUpdate;
            _lastRecordedSplineTime = splineTime;
            _lastRecordedLane = lane;
            _lastRecordedNOS = Stats.NumNitrousHit;
            _lastRecordedTraffic = Stats.NumTrafficCrash;
            _lastRecordedJumps = Stats.NumJumps;
            
            _lastProgress = progress;
            _lastTime = _totalRaceTimeFromUpdate;
            

        }
    }

    /// <summary>
    /// Appends a six-column row and fills it through _currentRankedRaceIndex. This is only correct
    /// while that index equals the list's length before the call, which holds because both advance
    /// together here.
    /// </summary>
    private void AddRecordToRankedRaceData(float time, float splineTime, int lane, int numNosUsed, int numTrafficCarHit, int numJumps)
    {
        _rankedRaceData.Add(new float[(int)RANKED_RACE_DATA.COUNT]);
        _rankedRaceData[_currentRankedRaceIndex][(int)RANKED_RACE_DATA.SPLINE_TIME] = splineTime;
        _rankedRaceData[_currentRankedRaceIndex][(int)RANKED_RACE_DATA.TIME] = time;
        _rankedRaceData[_currentRankedRaceIndex][(int)RANKED_RACE_DATA.LANE] = lane;
        _rankedRaceData[_currentRankedRaceIndex][(int)RANKED_RACE_DATA.NUM_NOS_USED] = numNosUsed;
        _rankedRaceData[_currentRankedRaceIndex][(int)RANKED_RACE_DATA.NUM_TRAFFIC_CAR_HIT] = numTrafficCarHit;
        _rankedRaceData[_currentRankedRaceIndex][(int)RANKED_RACE_DATA.NUM_JUMPS] = numJumps;
        _currentRankedRaceIndex++;
    }

	private void FixedUpdate()
	{
		if (!_carEngine.EngineOn)
			return;

		// In FixedUpdate, Unity's Time.deltaTime is the fixed timestep, so this clock advances by
		// one physics step per call.
		if (RaceManager.Instance.RaceState == RaceManager.RACE_STATE.STARTED
			|| RaceManager.Instance.RaceState == RaceManager.RACE_STATE.FINISHED)
        {
			if (_carEngine.EngineOn)
				_totalRaceTime += Time.deltaTime;
		}
	}

	/// <summary>
	/// Keeps the highest engine speed seen, in m/s. It is never reset within this component.
	/// </summary>
	public void CheckTopSpeed()
	{
		if (_carEngine.EngineSpeed > _topSpeed)
			_topSpeed = _carEngine.EngineSpeed;
	}

    public void UpdateAvgSpeed()
    {
        // Samples only while the race is STARTED, not after it finishes. Zero and negative speeds
        // are skipped, so standing still or reversing does not pull the average down.
        if (_raceState != RaceManager.RACE_STATE.STARTED)
            return;
        var speed = _carEngine.EngineSpeed;
        if (speed > 0)
        {
            _totalSpeed += _carEngine.EngineSpeed;
            _totalSpeedCounts++;
        }
    }
}
