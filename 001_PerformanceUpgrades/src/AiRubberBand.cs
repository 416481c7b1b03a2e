/*
 * Drives lane changes for an AI street racer, and shortens its forward sensor reach while the
 * player has rear-ended more traffic than the opponents. Start reads the race type and skill, sets
 * the first lane-change delay and subscribes to driver and race-state events. Traffic-hit events
 * are subscribed once the local car controller exists. Update runs the street logic each frame,
 * but only after a target driver has been assigned through TargetAiDriver. Lane-change events from
 * the driver reset the timer that Update advances, and traffic-hit events move a counter that
 * switches the sensors between normal and reduced range. All subscriptions are removed once,
 * either when the race finishes or on destroy.
 */
using UnityEngine;
using System.Collections;

public class AiRubberBand : MonoBehaviour
{
    private const float CATCHUP_MAX_BOOST = 1500.0f;
    private const float CATCHUP_MAX_DISTANCE = 100.0f;
    private const float TIME_BEFORE_RUBBER_BAND_ACTIVATION = 2.0f;
    
    public float _piDiff;
    public bool _piDiffSet;
    public bool _useTuningPIValues;
    public bool _printDebugInfo;
    public bool _drawGizmos;
    
    private AiDriver _aiDriver;
    private CarEngine _carEngine;
    private CollisionController _playerCollisionController;
    private AiDriver _targetAiDriver;
    private float _splineLength;
    private float _distance;
    private float _targetMainSplineTime;
    private float _lastDistanceToTarget;
    /// <summary>
    /// Seconds the lane-change timer must exceed; street races replace the default of 100 in Start
    /// and again after every lane change.
    /// </summary>
    private float _laneChangeTargetTime = 100.0f;
    private bool _usingBoost;
    private int _lastIndexUsed;
    /// <summary>
    /// Running balance of player rear-end traffic hits minus opponent ones, held at zero or above;
    /// the sensors stay reduced while it is positive.
    /// </summary>
    private float _playerTrafficCarsHit;
    private int _skillLevel;
    private RaceDB.RACE_TYPE _raceType;
    private float _laneChangeTimer;
    private float _crappyVisionToUse;
    private bool _braking;
    private float _brakeTimer;
    private float _brakeTimerTarget;
    private bool _tutorialOverride;
    /// <summary>
    /// Makes DetachEvents do its work at most once, even though both the race finish and OnDestroy
    /// call it.
    /// </summary>
    private bool _eventsDetached;
    
    public enum RUBBER_BAND_STATUS
    {
        NONE,
        BEHIND,
        AHEAD
    }

	// Use this for initialization
	void Start () 
    {  
        // Without race data every field stays unset, and the null _aiDriver then makes Update
        // return at once.
        if (RaceManager.Instance.RaceData == null)
        {
            return;
        }
        
		_carEngine = GetComponent<CarEngine>();
        _raceType = RaceManager.Instance.RaceData.RaceType;
		_aiDriver = GetComponent<AiDriver>(); 
        



        if (_raceType == RaceDB.RACE_TYPE.STREET)
        {
            float skillLevel = RaceManager.Instance.RaceData.SkillLevel;
            // _skillLevel becomes the number of leading entries whose SKILL the race skill
            // exceeds, stopping at the first it does not; e.g. thresholds 10, 20, 30 and skill 25
            // give 2, and skill 5 leaves it at 0.
            for (int i = 0; i < GameplayTuning.Instance.STREET_RUBBERBAND_SKILL_LEVELS.Length; i++)
            {
                if (skillLevel > GameplayTuning.Instance.STREET_RUBBERBAND_SKILL_LEVELS[i].SKILL)
                {
                    _skillLevel = i + 1;
                }
                else
                {
                    break;
                }
            }
            EB.Debug.Log("OPPONENT SKILL IS: " + skillLevel + " --- SETTING SKILL LEVEL INDEX IN RUBBERBANDING: " + _skillLevel);
            SetInitialLangeChangeTimer();
        }

        
        // The race ID is matched against the tutorial list ignoring case; a match sets
        // _tutorialOverride.
        for (int i = 0; i < GameplayTuning.Instance.RACE_IDS_FOR_TUTORIAL_RUBBERBANDING.Length; i++)
        {
            if (RaceManager.Instance.RaceData.RaceID.Equals(GameplayTuning.Instance.RACE_IDS_FOR_TUTORIAL_RUBBERBANDING[i], System.StringComparison.InvariantCultureIgnoreCase))
            {
                _tutorialOverride = true;
                break;
            }
        }
        

        if (_aiDriver != null)
        {
            _aiDriver.OnChangeLaneLeft += OnChangeLaneLeft;
            _aiDriver.OnChangeLaneRight += OnChangeLaneRight;
        }
        RaceManager.Instance.OnRaceStateChanged += OnRaceStateChanged;

        if (RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.STREET)
        {
            // The local car controller may not exist yet at Start, so the traffic-hit
            // subscriptions are deferred to a coroutine.
            StartCoroutine(WaitToInitializeTrafficEvent());
        }
	}

    IEnumerator WaitToInitializeTrafficEvent()
    {
        // Polls once per frame until the controller is assigned, then subscribes and ends.
        while (RaceManager.Instance.LocalCarController == null)
        {
            yield return null;
        }
        RaceManager.Instance.LocalCarController.OnPlayerHitTrafficFromBehind += OnPlayerHitTrafficFromBehind;
        RaceManager.Instance.LocalCarController.OnOpponentHitTrafficFromBehind += OnOpponentHitTrafficFromBehind;
    }

    void OnDestroy()
    {
        DetachEvents();
    }

    void SetInitialLangeChangeTimer()
    {
        // Delay before the first lane change, drawn from its own tuning range rather than the
        // range used after each change.
        _laneChangeTargetTime = Random.Range(GameplayTuning.Instance.RUBBERBAND_MIN_FIRST_LANE_CHANGE, GameplayTuning.Instance.RUBBERBAND_MAX_FIRST_LANE_CHANGE);
    }

	public AiDriver TargetAiDriver
	{
		set
		{
			_targetAiDriver = value;
		}
	}
    

	// Update is called once per frame
	void Update () 
    {
		// Nothing runs until a target driver has been assigned, the race has started, the race is
		// not a takedown and both drivers are on a spline.
		if(_aiDriver == null || _targetAiDriver == null || RaceManager.Instance.RaceNotStarted || RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.TAKEDOWN || _aiDriver.CurrentAiSpline == null || _targetAiDriver.CurrentAiSpline == null)
        {
			return;
        }
        
        // && binds tighter than ||, so street races always qualify while street-to-getaway races
        // qualify only in the first mode state.
        if (_raceType == RaceDB.RACE_TYPE.STREET || _raceType == RaceDB.RACE_TYPE.STREET_TO_GETAWAY && RaceManager.Instance.ModeState == RaceManager.MODE_STATE.FIRST_MODE)
        {
            UpdateStreetRubberbanding();
            return;
        }

    }

    void UpdateStreetRubberbanding()
    {
        // The timer only advances while no lane change is in progress; the driver's lane-change
        // events reset it.
        if (!_aiDriver.ChangingLane)
        {
            _laneChangeTimer += Time.deltaTime;
            if (_laneChangeTimer > _laneChangeTargetTime)
            {
                // In the lowest or highest lane index the only option is to move inward.
                if (_aiDriver.CurrentLane == 0)
                {
                    _aiDriver.ChangeLaneRight();
                }
                else if (_aiDriver.CurrentLane == _aiDriver.CurrentAiSpline.Lanes.Length - 1)
                {
                    _aiDriver.ChangeLaneLeft();
                }
                else
                {
                    int aboveLaneIndex = _aiDriver.CurrentLane - 1;
                    int belowLaneIndex = _aiDriver.CurrentLane + 1;
                    // Starting at 1.0 means a lane with no qualifying traffic counts as a whole
                    // spline away.
                    float closestAboveTrafficTime = 1.0f;
                    float closestBelowTrafficTime = 1.0f;
                    for (int i = 0; i < TrackGenerator.Instance._trafficManager.AiTrafficVehicles.Count; i++)
                    {
                        if (TrackGenerator.Instance._trafficManager.AiTrafficVehicles[i].lane == aboveLaneIndex)
                        {
                            // The spline-time gap is turned into distance by the spline length,
                            // and only vehicles more than 25 or less than 2 units away can become
                            // the nearest; e.g. a gap of 0.02 on a 1000-unit spline is 20 units
                            // and is skipped.
                            float timeDiff = Mathf.Abs(TrackGenerator.Instance._trafficManager.AiTrafficVehicles[i].CurrentTime - _aiDriver.ActualSplineTime);
                            float distanceToTraffic = timeDiff * _splineLength;
                            if (timeDiff < closestAboveTrafficTime)
                            {
                                if (distanceToTraffic > 25.0f || distanceToTraffic < 2.0f)
                                {
                                    closestAboveTrafficTime = timeDiff;
                                }
                            }
                        }
                        else if (TrackGenerator.Instance._trafficManager.AiTrafficVehicles[i].lane == belowLaneIndex)
                        {
                            float timeDiff = Mathf.Abs(TrackGenerator.Instance._trafficManager.AiTrafficVehicles[i].CurrentTime - _aiDriver.ActualSplineTime);
                            float distanceToTraffic = timeDiff * _splineLength;
                            if (timeDiff < closestBelowTrafficTime)
                            {
                                if (distanceToTraffic > 25.0f || distanceToTraffic < 2.0f)
                                {
                                    closestBelowTrafficTime = timeDiff;
                                }
                            }
                        }
                    }

                    // When the lane at index minus one holds the nearer qualifying traffic the
                    // driver goes left; ties and all other cases go right.
                    if (closestAboveTrafficTime < closestBelowTrafficTime)
                    {
                        _aiDriver.ChangeLaneLeft();
                    }
                    else
                    {
                        _aiDriver.ChangeLaneRight();
                    }
                }
            }
        }
    }

    void OnPlayerHitTrafficFromBehind()
    {
        // Each player hit reapplies the reduced range, even when the counter was already positive.
        _playerTrafficCarsHit++;
        SetVision(true);
    }

    void OnOpponentHitTrafficFromBehind()
    {
        _playerTrafficCarsHit--;
        // The clamp stops extra opponent hits from building credit below zero, so the next player
        // hit always shortens vision again.
        _playerTrafficCarsHit = Mathf.Max(_playerTrafficCarsHit, 0.0f);
        if (_playerTrafficCarsHit == 0.0f)
        {
            SetVision(false);
        }
    }

    void SetVision(bool isCrappy)
    {
        // Only the first two sensors in the driver's list are changed.
        if (isCrappy)
        {
            // The modifier is chosen so that base distance times modifier equals
            // _crappyVisionToUse; e.g. 5 over a base of 10 gives 0.5. A value of zero makes the
            // effective distance zero, and AiSensor then skips the cast and reports no hit.
            _aiDriver.AiSensors[0]._rubberBandRaycastDistanceModifier = _crappyVisionToUse / _aiDriver.AiSensors[0]._raycastDistance;
            _aiDriver.AiSensors[1]._rubberBandRaycastDistanceModifier = _crappyVisionToUse / _aiDriver.AiSensors[0]._raycastDistance;
        }
        else
        {
            _aiDriver.AiSensors[0]._rubberBandRaycastDistanceModifier = 1.0f;
            _aiDriver.AiSensors[1]._rubberBandRaycastDistanceModifier = 1.0f;
        }
    }

    void OnRaceStateChanged(RaceManager.RACE_STATE raceState)
    {
        if (raceState == RaceManager.RACE_STATE.FINISHED)
        {
            DetachEvents();
        }
    }

    void DetachEvents()
    {
        if (_eventsDetached)
        {
            return;
        }
        if (_aiDriver != null)
        {
            _aiDriver.OnChangeLaneLeft -= OnChangeLaneLeft;
            _aiDriver.OnChangeLaneRight -= OnChangeLaneRight;
        }
        // The traffic-hit handlers are removed only if the local controller exists at this point.
        if (RaceManager.Instance.LocalCarController != null)
        {
            RaceManager.Instance.LocalCarController.OnPlayerHitTrafficFromBehind -= OnPlayerHitTrafficFromBehind;
            RaceManager.Instance.LocalCarController.OnOpponentHitTrafficFromBehind -= OnOpponentHitTrafficFromBehind;
        }
        RaceManager.Instance.OnRaceStateChanged -= OnRaceStateChanged;
        
        _eventsDetached = true;
    }

    void OnChangeLaneLeft()
    {
        // Both directions restart the count and draw a new delay from the street tuning range.
        _laneChangeTimer = 0.0f;
        _laneChangeTargetTime = Random.Range(GameplayTuning.Instance.STREET_RUBBERBAND_MIN_TIME_FOR_LANE_CHANGE, GameplayTuning.Instance.STREET_RUBBERBAND_MAX_TIME_FOR_LANE_CHANGE);
    }

    void OnChangeLaneRight()
    {
        _laneChangeTimer = 0.0f;
        _laneChangeTargetTime = Random.Range(GameplayTuning.Instance.STREET_RUBBERBAND_MIN_TIME_FOR_LANE_CHANGE, GameplayTuning.Instance.STREET_RUBBERBAND_MAX_TIME_FOR_LANE_CHANGE);
    }

}
