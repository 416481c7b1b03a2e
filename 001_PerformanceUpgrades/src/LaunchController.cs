/*
 * Runs a car's race start as a per-frame state machine. Before launch, revs come from the player's
 * pedal (OnGasPressed) or from an AI sine wave. Launch is accepted once, in gear 0: it shifts into
 * first, grades the timing, and calls SetupSkid. SetupSkid compares the held RPM with the
 * first-gear perfect shift RPM to pick a launch quality and a skid length. StartRace sets the
 * started flag, after which Update moves through SKIDDING and FULL_GRIP, restoring friction and
 * RPM, to COMPLETE, which raises LaunchCompleted. AutoLaunchWhenIsTime, fed the remaining
 * countdown, fires AI launches and the player's fallback launch.
 */
using UnityEngine;

public class LaunchController : MonoBehaviour
{
    /// <summary>
    /// Progress of the launch, advanced by Launch, SetupSkid and Update in declaration order;
    /// COMPLETE stops all per-frame work in Update.
    /// </summary>
    public enum LAUNCH_STATUS
    {
        NOT_LAUNCHED,
        LAUNCH_PRESSED_RACE_NOT_STARTED,
        SKIDDING,
        FULL_GRIP,
        COMPLETE,
    }

    /// <summary>
    /// How close the held RPM was to the perfect launch RPM; chosen once in SetupSkid and used by
    /// Update to shape RPM and throttle during the skid.
    /// </summary>
    private enum LAUNCH_QUALITY
    {
        BOGGED_DOWN,
        BELOW_PERFECT,
        PERFECT,
        ABOVE_PERFECT,
    }

    /// <summary>
    /// Forward friction on the driven wheels at the start of a skid; Update lerps from this back to
    /// _originalForwardFriction as the skid progresses.
    /// </summary>
    private readonly Vector2 LAUNCH_SKID_FORWARD_FRICTION = new Vector2(5f, 5f);

    /// <summary>
    /// Driven-wheel forward friction captured in SetupSkid so it can be restored when the skid
    /// ends.
    /// </summary>
    private Vector2 _originalForwardFriction = Vector2.zero;

    private LAUNCH_STATUS _launchStatus;
    public LAUNCH_STATUS LaunchStatus { get { return _launchStatus; } }

    private LAUNCH_QUALITY _launchQuality;

    private CarEngine _carEngine;

    private CarController _carController;
    private PlayerController _playerController;
    private CarPerformanceUpgrade _carPerformanceUpgrade;


    /// <summary>
    /// Seconds spent in SKIDDING; it is not reset here, and Launch refuses a second launch anyway.
    /// </summary>
    private float _currentSkiddingTime = 0.0f;
    private float _timeToStopSkidding = 0.0f;

    private bool _raceStarted = false;
    private bool _rpmOscillating = false;

    private bool _launched;

    public event EB.Action LaunchCompleted;

    private float _driftLaunchFriction;

    private UserSettings.DIFFICULTY _launchDifficulty;
    /// <summary>
    /// Opponent launch time and RPM rolled in InitializeLaunchDifficulty. They stay 0 if no skill
    /// level matched: the AI then launches once the countdown reaches zero and keeps the RPM from
    /// its pre-launch oscillation.
    /// </summary>
    private float _opponentLaunchTime;
    private float _opponentLaunchRPM;
    
    /// <summary>
    /// Centre and half-span of the AI pre-launch rev oscillation; the half-span is min minus max,
    /// so it is negative, which only flips the sine's phase.
    /// </summary>
    private float _revRpmMidPoint;
    private float _revRpmDifference;

    /// <summary>
    /// Rev RPM built up by the gas pedal (or AI oscillation); SetupSkid grades this value against
    /// the perfect launch RPM.
    /// </summary>
    private float _revRPMGasPedal = 0f;
    /// <summary>
    /// RPM the skid starts from, never below MinRPM.
    /// </summary>
    private float _rpmAtLaunch;

    public float _forcePerfectLaunchPercent = 1f;

    private float _launchSkiddingRpmMidPoint;
    private float _launchSkiddingRpmDifference;
    private float _targetRPM;
    private float _lastTime;

    private float _range;
    private float _middleRPM;

    /// <summary>
    /// Rev RPM per second gained while gas is held and lost while released; set from engine torque
    /// in InitializeRevParams.
    /// </summary>
    private float _gasPedalRPMRiseSpeed = 1f; 
    private float _gasPedalRPMFallSpeed = 1f; 

    private bool _gasPedalPressed = false;
    private bool _disableLaunch = false;

    private float _revSpeedIncreasePercent = 0f;

    /// <summary>
    /// Skid duration from SetupSkid; Update zeroes it when SKIDDING ends and reuses it as the
    /// FULL_GRIP timer.
    /// </summary>
    private float _skidTime = 0f;

    /// <summary>
    /// Ratio of held RPM to perfect launch RPM at or below which a below-perfect launch counts as
    /// bogged down; base value plus a drivetrain adjustment set in Start.
    /// </summary>
    private float _bogThreshold = 0f;
    private float _launchTime = 0f;

    public bool _printSkidInfo = false;

    /// <summary>
    /// Player-only test overrides read by SetupSkid: a fixed launch time and, with _forceLaunchRPM,
    /// a held RPM of _forcePerfectLaunchPercent times the perfect launch RPM.
    /// </summary>
    public bool _forceTimeOfLaunch = false;
    public float _forceLaunchTime = 0f;
    public bool _forceLaunchRPM = false;
    public float _currentRevRPM = 0f;

    /// <summary>
    /// Setting true makes Launch refuse; it blocks new launches only and does not undo one already
    /// running.
    /// </summary>
    public bool DisableLaunch
    {
        set {
            _disableLaunch = value;
        }
    }

    /// <summary>
    /// Caches the sibling components, which must sit on the same GameObject, then prepares rev
    /// rates and either the player or the opponent launch parameters.
    /// </summary>
    void Start ()
    {
        _launchStatus = LAUNCH_STATUS.NOT_LAUNCHED;

        _carEngine = gameObject.GetComponent<CarEngine>();
        _carController = gameObject.GetComponent<CarController>();
        _playerController = gameObject.GetComponent<PlayerController>();
        _carPerformanceUpgrade = gameObject.GetComponent<CarPerformanceUpgrade>();

        InitializeRevParams();

        // The player gets a torque-based rev speed percent, computed and logged here, e.g. 300
        // ft-lb gives 15 steps of the per-20 percent; opponents roll their launch RPM and time
        // instead.
        if (!_playerController.IsAI)
        {
            //Player Initialization

            //Rev Speed Increase Calculation
            _revSpeedIncreasePercent = ((_carEngine.CarTorque.MaxTorqueInFtLb / 20f) * GameplayTuning.Instance.LAUNCH_SPEED_PERCENT_INCREASE_PER_20_TORQUE);
            EB.Debug.LogWarning("Rev Speed Increase Percent is (Torque (" + _carEngine.CarTorque.MaxTorqueInFtLb + ") / 20) * (Increase % per 20 (" + GameplayTuning.Instance.LAUNCH_SPEED_PERCENT_INCREASE_PER_20_TORQUE + ")) = " + (_revSpeedIncreasePercent * 100).ToString("0.000") + "%");

        }
        else
        {
            //Opponent Initialization		

            InitializeLaunchDifficulty();
        }

        // Each drivetrain adjusts the bog threshold: AWD, FWD and BWD each add their own tuning
        // value (BWD uses the RWD constant), and any other type keeps the base.
        _bogThreshold = GameplayTuning.Instance.LAUNCH_BOG_THRESHOLD_PERCENT;
        switch (_carEngine.CarDifferential._carDifferential)
        {
            case CarDifferential.CAR_DIFFERENTIAL.AWD:
                _bogThreshold += GameplayTuning.Instance.LAUNCH_AWD_BOG_ZONE_CHANGE;
                break;

            case CarDifferential.CAR_DIFFERENTIAL.FWD:
                _bogThreshold += GameplayTuning.Instance.LAUNCH_FWD_BOG_ZONE_CHANGE;
                break;

            case CarDifferential.CAR_DIFFERENTIAL.BWD:
                _bogThreshold += GameplayTuning.Instance.LAUNCH_RWD_BOG_ZONE_CHANGE;
                break;
        }
        EB.Debug.LogWarning("Bog Threshold: " + _bogThreshold);

    }
    /// <summary>
    /// True from the first accepted Launch call onward; never cleared.
    /// </summary>
    public bool Launched
    {
        get {
            return _launched;
        }
    }

    public bool Skidding
    {
        get { return (_launchStatus == LAUNCH_STATUS.SKIDDING); }
    }

    /// <summary>
    /// Grades the launch and prepares the skid; countdownTime is seconds left before go, negative
    /// once past it. The signed gap between held RPM and perfect launch RPM picks the quality:
    /// inside the perfect window is PERFECT, and above it is ABOVE_PERFECT. Below it is
    /// BELOW_PERFECT while the RPM ratio stays above _bogThreshold, otherwise BOGGED_DOWN. Skid
    /// time is the wheels' base skid time plus extra seconds that grow with the gap, or, when
    /// bogged, the throttle lerp-down and lerp-up times.
    /// </summary>
    public void SetupSkid (float countdownTime)
    {
        float baseSkidTime = _carEngine.CarWheels.SkidTime;
        string debugSource = (_playerController.IsAI) ? "OPPONENT - " : "PLAYER - ";
        
        _originalForwardFriction = _carEngine.DifferentialWheelForwardFriction;
        float perfectLaunchRPM = _carEngine.CarTorque.PerfectShiftRPM(0);

		// Player debug overrides replace the launch time and held RPM; an opponent uses its rolled
		// launch RPM only when one was chosen, otherwise it keeps the RPM from its pre-launch
		// oscillation.
		if (!_playerController.IsAI)
		{
			//Launch Time Override
			if(_forceTimeOfLaunch == true)
			{
				countdownTime = _forceLaunchTime;
			}
			
			//Launch RPM Override
			if(_forceLaunchRPM == true)
			{
				_revRPMGasPedal = perfectLaunchRPM * _forcePerfectLaunchPercent;
			}
			else
			{
				if(DebugSettings.AutoLaunchAndShiftPlayer == true)
				{
					_revRPMGasPedal = perfectLaunchRPM;
				}
			}
		}
		else if (_opponentLaunchRPM > 0f)
		{
			_revRPMGasPedal = _opponentLaunchRPM;
		}
		
        // _range spans MinRPM to 96% of the perfect launch RPM and _middleRPM is its centre;
        // MinRPM 1000 and perfect 7000 give 5720 and 3860.
        _range = ((0.96f * _carEngine.CarTorque.PerfectShiftRPM(0)) - _carEngine.CarTorque.MinRPM);
        _middleRPM = (_range * 0.5f) + _carEngine.CarTorque.MinRPM;

        _rpmAtLaunch = Mathf.Max(_revRPMGasPedal, _carEngine.CarTorque.MinRPM);
        // Signed fraction from perfect. Held 6650 against perfect 7000 gives -0.05, so with a 0.1
        // perfect window it is PERFECT. Held 6000 gives about -0.143 and is then judged by the
        // ratio 0.857 against _bogThreshold.
        float percentDifference = (_revRPMGasPedal - perfectLaunchRPM) / perfectLaunchRPM;
        float absPercentDifference = Mathf.Abs(percentDifference);

		//Add Extra Time for Skidding at beginning of race
		float earlyExtraSkidTime = 0f;
		// Launching before go (positive countdownTime) adds skid time in proportion to how early,
		// capped by LAUNCH_EARLY_MAX_SKID_TIME_ADDITION; launches at or after go add none.
		if(countdownTime > 0){
			earlyExtraSkidTime = Mathf.Clamp(countdownTime * GameplayTuning.Instance.LAUNCH_EARLY_SKID_TIME_MULTIPLIER,0f, GameplayTuning.Instance.LAUNCH_EARLY_MAX_SKID_TIME_ADDITION);
		}
		
        if (absPercentDifference < GameplayTuning.Instance.LAUNCH_SPEED_PERFECT_WINDOW_PERCENT)
        {
            _skidTime = baseSkidTime + earlyExtraSkidTime + ((absPercentDifference / GameplayTuning.Instance.LAUNCH_PERFECT_SKID_PERCENT_INCREMENT) * GameplayTuning.Instance.LAUNCH_PERFECT_SKID_PERCENT_INCREMENT);
            EB.Debug.Log(debugSource + " - Perfect launch! Launched at Time: " + countdownTime + " --- RPM: " + _revRPMGasPedal + " --- Perfect Launch RPM: " + perfectLaunchRPM + " --- % Difference: " + (percentDifference * 100).ToString("0.000") + "%" + " --- Base Skid Time: " + baseSkidTime + " --- Total Skid Time: " + _skidTime + "s");

            _launchQuality = LAUNCH_QUALITY.PERFECT;
        }
        else if (percentDifference > 0f)
        {
            // Only the part of the gap beyond the perfect window adds skid time, scaled by the
            // ratio of the two skid increments.
            float outsidePerfectRangePercent = absPercentDifference - GameplayTuning.Instance.LAUNCH_SPEED_PERFECT_WINDOW_PERCENT;
            _skidTime = baseSkidTime + earlyExtraSkidTime + ((outsidePerfectRangePercent / GameplayTuning.Instance.LAUNCH_SKID_TIME_PERCENT_INCREMENT) * GameplayTuning.Instance.LAUNCH_PERFECT_SKID_PERCENT_INCREMENT);
            EB.Debug.Log(debugSource + " - Above Perfect Launch! Launched at Time: " + countdownTime + " --- RPM: " + _revRPMGasPedal + " --- Perfect Launch RPM: " + perfectLaunchRPM + " --- % Outside Perfect: " + (outsidePerfectRangePercent * 100).ToString("0.000") + "%" + " --- Base Skid Time: " + baseSkidTime + " --- Total Skid Time: " + _skidTime + "s");

            _launchQuality = LAUNCH_QUALITY.ABOVE_PERFECT;
        }
        else if ((_revRPMGasPedal / perfectLaunchRPM) > _bogThreshold)
        {
            float outsidePerfectRangePercent = absPercentDifference - GameplayTuning.Instance.LAUNCH_SPEED_PERFECT_WINDOW_PERCENT;
            _skidTime = baseSkidTime + earlyExtraSkidTime + ((outsidePerfectRangePercent / GameplayTuning.Instance.LAUNCH_SKID_TIME_PERCENT_INCREMENT) * GameplayTuning.Instance.LAUNCH_PERFECT_SKID_PERCENT_INCREMENT);
            EB.Debug.Log(debugSource + " - Below Perfect Launch! Launched at Time: " + countdownTime + " --- RPM: " + _revRPMGasPedal + " --- Perfect Launch RPM: " + perfectLaunchRPM + " --- % Outside Perfect: " + (outsidePerfectRangePercent * 100).ToString("0.000") + "%" + " --- Base Skid Time: " + baseSkidTime + " --- Total Skid Time: " + _skidTime + "s");

            _launchQuality = LAUNCH_QUALITY.BELOW_PERFECT;
        }
        else
        {
            // A bog skips the gap term and instead lengthens the skid by the full throttle
            // dip-and-recover time.
            _skidTime = baseSkidTime + GameplayTuning.Instance.LAUNCH_BOG_THROTTLE_LERP_DOWN_TIME + GameplayTuning.Instance.LAUNCH_BOG_THROTTLE_LERP_UP_TIME + earlyExtraSkidTime;
            EB.Debug.Log(debugSource + " - Bogged Down! Launched at Time: " + countdownTime + " --- RPM: " + _revRPMGasPedal + " --- Perfect Launch RPM: " + perfectLaunchRPM + " --- Throttle Down Time: " + GameplayTuning.Instance.LAUNCH_BOG_THROTTLE_LERP_DOWN_TIME + " --- Throttle Up Time: " + GameplayTuning.Instance.LAUNCH_BOG_THROTTLE_LERP_UP_TIME + " --- Base Skid Time: " + baseSkidTime + " --- Total Skid Time: " + _skidTime);

            _launchQuality = LAUNCH_QUALITY.BOGGED_DOWN;
        }

        _carEngine.ForceToggleSkidding(true);

        // Records the held RPM and the signed countdown time in the player's stats; this
        // overwrites the absolute time Launch stored just before.
        _playerController.Stats.StartShiftRPM = _revRPMGasPedal;
        _playerController.Stats.StartShiftTime = countdownTime;

        // If the race has already started the car moves at once; otherwise Update holds it in
        // LAUNCH_PRESSED_RACE_NOT_STARTED until StartRace sets _raceStarted.
        if (_raceStarted)
        {
            if (!_playerController.IsAI)
                EB.Sequence.Component.Activate(null, "ResumeCameraCountdown", typeof(SequenceEvent_GameEvent));

            _launchStatus = LAUNCH_STATUS.SKIDDING;
            _carEngine.StartMoving(0.1f);
        }
        else
        {
            _launchStatus = LAUNCH_STATUS.LAUNCH_PRESSED_RACE_NOT_STARTED;
        }
    }

    void LaunchFinished()
    {
        if (LaunchCompleted != null)
            LaunchCompleted();
    }

    /// <summary>
    /// Derives rev oscillation bounds and pedal rates from the torque data. Min rev 2000 and max
    /// 6000 give midpoint 4000 and half-span -2000. Rise speed is the base speed times (1 + per-20
    /// percent × torque/20), so 300 ft-lb at 0.01 gives 1.15 times the base. Fall speed is a fixed
    /// fraction of rise speed.
    /// </summary>
    private void InitializeRevParams ()
    {
        _revRpmMidPoint = (_carEngine.CarTorque.MinRevRPM + _carEngine.CarTorque.MaxRevRPM) * 0.5f;
        _revRpmDifference = (_carEngine.CarTorque.MinRevRPM - _carEngine.CarTorque.MaxRevRPM) * 0.5f;

        // Midpoint and half-span of a bounce from MinRevRPM up by LaunchRPMBounceAmount, built the
        // same way as the rev values above.
        _launchSkiddingRpmMidPoint = (_carEngine.CarTorque.MinRevRPM + (_carEngine.CarTorque.MinRevRPM + Tuning.Instance.LaunchRPMBounceAmount)) * 0.5f;
        _launchSkiddingRpmDifference = (_carEngine.CarTorque.MinRevRPM - (_carEngine.CarTorque.MinRevRPM + Tuning.Instance.LaunchRPMBounceAmount)) * 0.5f;

        float launchSpeedTorqueExponentialAdderPercent = 1f + (GameplayTuning.Instance.LAUNCH_SPEED_PERCENT_INCREASE_PER_20_TORQUE * (_carEngine.CarTorque.MaxTorqueInFtLb / 20f));
        _gasPedalRPMRiseSpeed = (GameplayTuning.Instance.LAUNCH_GAS_PEDAL_RPM_RISE_BASE_SPEED * launchSpeedTorqueExponentialAdderPercent);
        _gasPedalRPMFallSpeed = (GameplayTuning.Instance.LAUNCH_GAS_PEDAL_RPM_FALL_SPEED_PERCENT * _gasPedalRPMRiseSpeed);
    }

    /// <summary>
    /// Opponent only. Takes the first entry of LAUNCH_SKILL_LEVELS, in array order, whose SKILL is
    /// at least the race skill, and derives a launch RPM and a random launch time from it. Returns
    /// without change if race data or torque data is missing.
    /// </summary>
    private void InitializeLaunchDifficulty ()
    {
        if(RaceManager.Instance.RaceData == null || _carEngine == null || _carEngine.CarTorque == null)
        {
            return;
        }

        float skill = RaceManager.Instance.RaceData.SkillLevel;
        for (int i = 0; i < GameplayTuning.Instance.LAUNCH_SKILL_LEVELS.Length; i++)
        {
            GameplayTuning.LaunchSkillLevel level = GameplayTuning.Instance.LAUNCH_SKILL_LEVELS[i];
            if(skill <= level.SKILL)
            {
                float minLaunchRPM = Random.Range(level.MIN_LAUNCH_RPM_PERCENT, level.MIN_LAUNCH_RPM_PERCENT);
                float perfectLaunchRPM = _carEngine.CarTorque.PerfectShiftRPM(0);
                _opponentLaunchRPM = minLaunchRPM * perfectLaunchRPM;
                _opponentLaunchTime = Random.Range(level.MIN_LAUNCH_TIME, level.MAX_LAUNCH_TIME);
                EB.Debug.Log("Opponent launch skill set --- Skill: " + skill + " --- Launch RPM between: " + level.MIN_LAUNCH_RPM_PERCENT 
                                + " and " + level.MIN_LAUNCH_RPM_PERCENT + " --- Choose: " + minLaunchRPM + " --- Perfect Launch RPM: " + perfectLaunchRPM + " --- Using Launch RPM: " + _opponentLaunchRPM
                                + " --- Choosing time between: " + level.MIN_LAUNCH_TIME + " and " + level.MAX_LAUNCH_TIME + " --- Choose: " + _opponentLaunchTime);
                break;
            }
        }
    }
    /// <summary>
    /// Starts the launch once. Returns false if already launched, disabled, or not in gear 0.
    /// Rolling starts finish immediately; standing starts shift into first, grade the timing and
    /// run SetupSkid.
    /// </summary>
    public bool Launch(float countDownTime)
    {
        if (_launched || _disableLaunch)
            return false;

        if (_carEngine.Gear != 0)
            return false;

        _launched = true;

        // Rolling start: physics is enabled, a car moving under 2 units per second is nudged
        // forward, and the launch completes at once, firing LaunchCompleted with no skid.
        if (RaceManager.Instance.IsRollingStart)
        {
            _playerController.RaceState = RaceManager.RACE_STATE.ROLLING_STARTED;
            GetComponent<Rigidbody>().isKinematic = false;
            _carEngine.Revving = false;

            if (_carEngine.GetComponent<Rigidbody>() != null)
            {
                if (_carEngine.GetComponent<Rigidbody>().velocity.magnitude < 2f)
                {
                    _carEngine.StartMoving(2.0f);
                }
            }
            _carEngine.ForceToggleSkidding(false);
            _launchStatus = LAUNCH_STATUS.COMPLETE;
            LaunchFinished();

            _carController.ForceLaunchSmokeOn = false;
            return true;
        }
        else
        {
            // Drift races start with a zero traction modifier; SKIDDING ramps it back up to 1.
            SetDriftFriction(0f);
            _carEngine.ShiftUp();

            _carController.ForceLaunchSmokeOn = true;

            // Stores how far from go the launch was, regardless of sign.
            _playerController.Stats.StartShiftTime = (Mathf.Abs(countDownTime));

            
            // Grades timing against descending thresholds from PlayerController, each shifted by
            // the perfect-window upgrade; a larger countdownTime means an earlier press. A press
            // after the LATE threshold (upgrade subtracted) matches no branch and leaves the
            // stored quality as it was.
            if(DebugSettings.AutoLaunchAndShiftPlayer == true) {
                _playerController.Stats.StartShiftQuality = PlayerController.START_SHIFT_QUALITY.PERFECT;
            }
            else if(countDownTime > PlayerController.GetStartShiftTimeConstant(PlayerController.START_SHIFT_QUALITY.EARLY, _carPerformanceUpgrade.PerfectLaunchWindowUpgrade)) {
                    _playerController.Stats.StartShiftQuality = PlayerController.START_SHIFT_QUALITY.EARLY;
            } else if(countDownTime > PlayerController.GetStartShiftTimeConstant(PlayerController.START_SHIFT_QUALITY.GOOD, _carPerformanceUpgrade.PerfectLaunchWindowUpgrade)) {
                _playerController.Stats.StartShiftQuality = PlayerController.START_SHIFT_QUALITY.GOOD;
            } else if (countDownTime > PlayerController.GetStartShiftTimeConstant(PlayerController.START_SHIFT_QUALITY.GREAT, _carPerformanceUpgrade.PerfectLaunchWindowUpgrade)) {
                _playerController.Stats.StartShiftQuality = PlayerController.START_SHIFT_QUALITY.GREAT;
            }
            else if (countDownTime >= PlayerController.GetStartShiftTimeConstant(PlayerController.START_SHIFT_QUALITY.LATE, -_carPerformanceUpgrade.PerfectLaunchWindowUpgrade)) {
                _playerController.Stats.StartShiftQuality = PlayerController.START_SHIFT_QUALITY.PERFECT;
            }

            SetupSkid(countDownTime);

            if (_carEngine.CarAudio != null)
            {
                _carEngine.CarAudio.Launch();
            }

            return true;
        }
    }

    /// <summary>
    /// Marks go; a launch that is waiting moves to SKIDDING on the next Update. The player event
    /// fires here only if the car is already in gear.
    /// </summary>
    public void StartRace ()
    {
        _raceStarted = true;

        // Don't move the player until full accel with gear up
        if (!_playerController.IsAI && _carEngine.Gear > 0)
            EB.Sequence.Component.Activate(null, "PlayerCarStartedMoving", typeof(SequenceEvent_GameEvent));
    }

    /// <summary>
    /// Called with the remaining countdown, which goes negative after go. Debug auto-launch fires
    /// at once for the player, and an AI launches once the countdown reaches its rolled time.
    /// Otherwise the player gets a HUD launch after LAUNCH_TIME_AFTER_GO_TO_AUTOLAUNCH seconds past
    /// go. Rolling starts and finished launches are ignored.
    /// </summary>
    public void AutoLaunchWhenIsTime (float remainingTime)
    {
        if (_launched)
            return;

        if (RaceManager.Instance.IsRollingStart)
            return;

        if (DebugSettings.AutoLaunchAndShiftPlayer == true && !_playerController.IsAI)
        {
            _launchDifficulty = UserSettings.DIFFICULTY.EXPERT;
            Launch(0f);
        }
        else
        {
            if (_playerController.IsAI)
            {
				if(remainingTime <= _opponentLaunchTime){
					Launch(remainingTime);
				}
            }
            else
            {
                if (remainingTime <= -GameplayTuning.Instance.LAUNCH_TIME_AFTER_GO_TO_AUTOLAUNCH)
                    RaceManager.Instance.HudUI.OnLaunch();
            }
        }
    }

    /// <summary>
    /// Only drift races get a traction modifier; for other race types the value is dropped.
    /// </summary>
    private void SetDriftFriction (float friction)
    {
        if (RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.DRIFT)
        {
            _driftLaunchFriction = friction;
            _carEngine.SetSimulateTractionModifier(_driftLaunchFriction);
        }
    }

    /// <summary>
    /// Call each frame with the pedal state. It moves the held RPM by rise or fall speed times
    /// Time.deltaTime, then clamps between MinRPM and the limiter. The limiter is the upgraded red
    /// zone times the override percent when that override is on, else MaxRPM. Ignored while in
    /// LAUNCH_PRESSED_RACE_NOT_STARTED.
    /// </summary>
    public void OnGasPressed (bool pressed)
    {
        if (_carEngine == null || _carEngine.CarTorque == null || _launchStatus == LAUNCH_STATUS.LAUNCH_PRESSED_RACE_NOT_STARTED)
            return;

        _gasPedalPressed = pressed;
        if (pressed || _launchStatus == LAUNCH_STATUS.LAUNCH_PRESSED_RACE_NOT_STARTED)
        {
            _revRPMGasPedal += (Time.deltaTime * _gasPedalRPMRiseSpeed);
        }
        else
        {
            _revRPMGasPedal -= (Time.deltaTime * _gasPedalRPMFallSpeed);
        }

        if (_carEngine.CarTorque.OverrideMaxRevRPM)
        {
            _revRPMGasPedal = Mathf.Clamp(_revRPMGasPedal, _carEngine.CarTorque.MinRPM, (_carEngine.CarTorque.UpgradedRedZone * _carEngine.CarTorque.OverrideMaxRevPercent));
        }
        else
        {
            _revRPMGasPedal = Mathf.Clamp(_revRPMGasPedal, _carEngine.CarTorque.MinRPM, _carEngine.CarTorque.MaxRPM);
        }

    }

    /// <summary>
    /// Drives the launch state machine each frame while the engine is on, until COMPLETE.
    /// </summary>
    private void Update ()
    {
        if (!_carEngine.EngineOn)
            return;

        if (_launchStatus == LAUNCH_STATUS.COMPLETE)
            return;

        switch (_launchStatus)
        {
            case LAUNCH_STATUS.NOT_LAUNCHED:
            {
                if (_playerController.IsAI)
                {
                    // AI revs follow a sine at 25 radians per second (about four cycles a second)
                    // between min and max rev RPM; that RPM becomes the value SetupSkid grades.
                    _carEngine.RevRPM = (Mathf.Sin(Time.time * 25f) * _revRpmDifference) + _revRpmMidPoint;
                    _revRPMGasPedal = _carEngine.RevRPM;
                    _carEngine.Throttle = 1f;
                }
                else
                {
                    const float BOUNCE_VARIATION = 0.95f;
				
                    // At the override limiter the revs bounce below the limit, and the amplitude
                    // overwrites _revRpmDifference for this instance. At MaxRPM the bounce uses
                    // whatever _revRpmDifference holds; below the limit the revs follow the pedal
                    // exactly.
                    bool atRevLimiter = Mathf.Approximately(_revRPMGasPedal, (_carEngine.CarTorque.UpgradedRedZone * _carEngine.CarTorque.OverrideMaxRevPercent));
                    if (_carEngine.CarTorque.OverrideMaxRevRPM && atRevLimiter)
                    {
                        _revRpmDifference = ((BOUNCE_VARIATION - _carEngine.CarTorque.OverrideMaxRevPercent) * _carEngine.CarTorque.UpgradedRedZone);
                        _carEngine.RevRPM = Mathf.Sin(Time.time * 25f) * _revRpmDifference + (_carEngine.CarTorque.UpgradedRedZone * _carEngine.CarTorque.OverrideMaxRevPercent);
                    }
                    else
                    {
                        if (_revRPMGasPedal == _carEngine.CarTorque.MaxRPM)
                        {
                            _carEngine.RevRPM = Mathf.Sin(Time.time * 25f) * _revRpmDifference + _carEngine.CarTorque.MaxRPM;
                        }
                        else
                        {
                            _carEngine.RevRPM = _revRPMGasPedal;
                        }
                    }

                    if(_gasPedalPressed)
                    {
                        _carEngine.Throttle = 1f;
                    }
                    else
                    {
                        _carEngine.Throttle = 0f;
                    }
                }

            }
            break;
            case LAUNCH_STATUS.LAUNCH_PRESSED_RACE_NOT_STARTED:
            {
                // While waiting for go, the driven-wheel forward friction is held at (1,1) every
                // frame.
                _carEngine.SetDifferentialWheelForwardFriction(new Vector2(1,1));
                
                if (_playerController.IsAI)
                {
                    _carEngine.RevRPM = (Mathf.Sin(Time.time * 25f) * _revRpmDifference) + _revRpmMidPoint;
                }
                else
                {
                    if (_carEngine.CarTorque.OverrideMaxRevRPM && _revRPMGasPedal == (_carEngine.CarTorque.UpgradedRedZone * _carEngine.CarTorque.OverrideMaxRevPercent))
                    {
                        _revRpmDifference = ((0.99f - _carEngine.CarTorque.OverrideMaxRevPercent) * _carEngine.CarTorque.UpgradedRedZone);
                        _carEngine.RevRPM = Mathf.Sin(Time.time * 25f) * _revRpmDifference + (_carEngine.CarTorque.UpgradedRedZone * _carEngine.CarTorque.OverrideMaxRevPercent);
                    }
                    else
                    {
                        // Bounces around the held RPM, capped so peaks stay a bounce below the
                        // perfect shift RPM. MaxRPM 8000 and a 0.02 bounce give 160, so with
                        // perfect 7000 the centre is at most 6680 and peaks reach 6840.
                        float _bounceAmount = GameplayTuning.Instance.LAUNCH_RPM_BOUNCE_PERCENT * _carEngine.CarTorque.MaxRPM;
                        _carEngine.RevRPM = Mathf.Sin(Time.time * 25f) * (_bounceAmount) + Mathf.Min(_rpmAtLaunch, _carEngine.PerfectShiftRPM - (_bounceAmount * 2f));
                    }
                }

                _carEngine.Throttle = 1f;

                // Mirrors the started-race branch of SetupSkid for launches pressed before go.
                if (_raceStarted)
                {
                    if (!_playerController.IsAI)
                        EB.Sequence.Component.Activate(null, "ResumeCameraCountdown", typeof(SequenceEvent_GameEvent));

                    _launchStatus = LAUNCH_STATUS.SKIDDING;
                    _carEngine.StartMoving(0.1f);
                    _carEngine.ForceToggleSkidding(true);
                }

            }
            break;
            case LAUNCH_STATUS.SKIDDING:
            {
                _currentSkiddingTime += Time.deltaTime;
                // Skid progress from 0 to 1; it can pass 1 on the last frame, which Mathf.Lerp and
                // Vector2.Lerp clamp.
                float normalizedSkidTime = (_currentSkiddingTime / _skidTime);
                switch(_launchQuality)
                {
                    // Weak launches climb linearly from launch RPM to perfect shift RPM over the
                    // skid with reduced throttle; perfect and above-perfect launches keep bouncing
                    // near perfect.
                    case LAUNCH_QUALITY.BOGGED_DOWN:
                    {
                        _carEngine.RevRPM = Mathf.Lerp(_rpmAtLaunch, _carEngine.PerfectShiftRPM, normalizedSkidTime);
                        _carEngine.Throttle = 0.5f;
                        if(!_playerController.IsAI && _printSkidInfo) { 
							EB.Debug.Log("BOGGED DOWN SKID! - _currentSkiddingTime: {0} --- _skidTime: {1} --- skidProgress: {2} --- Throttle {3} --- Displayed RPM {4}", 
												_currentSkiddingTime, _skidTime, normalizedSkidTime, _carEngine.Throttle, _carEngine.RPM);
                        }
                    }
                    break;
                    case LAUNCH_QUALITY.BELOW_PERFECT:
                    {
                        _carEngine.RevRPM = Mathf.Lerp(_rpmAtLaunch, _carEngine.PerfectShiftRPM, normalizedSkidTime);
                        _carEngine.Throttle = 0.8f;
                        if(!_playerController.IsAI && _printSkidInfo) { 
							EB.Debug.Log("BELOW PERFECT SKID! - _currentSkiddingTime: {0} --- _skidTime: {1} --- skidProgress: {2} --- Throttle {3} --- Displayed RPM {4}", 
												_currentSkiddingTime, _skidTime, normalizedSkidTime, _carEngine.Throttle, _carEngine.RevRPM);
                        }
                    }
                    break;
                    case LAUNCH_QUALITY.PERFECT:
                    {
                        float _bounceAmount = GameplayTuning.Instance.LAUNCH_RPM_BOUNCE_PERCENT * _carEngine.CarTorque.MaxRPM;
                        _carEngine.RevRPM = Mathf.Sin(Time.time * 25f) * (_bounceAmount) + Mathf.Min(_rpmAtLaunch, _carEngine.PerfectShiftRPM - (_bounceAmount * 2f));
                        _carEngine.Throttle = 1f;
                        if(!_playerController.IsAI && _printSkidInfo) { 
							EB.Debug.Log("PERFECT SKID! - _currentSkiddingTime: {0} --- _skidTime: {1} --- skidProgress: {2} --- Throttle {3} --- Displayed RPM {4}", 
												_currentSkiddingTime, _skidTime, normalizedSkidTime, _carEngine.Throttle, _carEngine.RevRPM);
                        }
                    }
                    break;
                    case LAUNCH_QUALITY.ABOVE_PERFECT:
                    {
                        float _bounceAmount = GameplayTuning.Instance.LAUNCH_RPM_BOUNCE_PERCENT * _carEngine.CarTorque.MaxRPM;
                        _carEngine.RevRPM = Mathf.Sin(Time.time * 25f) * (_bounceAmount) + Mathf.Min(_rpmAtLaunch, _carEngine.PerfectShiftRPM - (_bounceAmount * 2f));
                        _carEngine.Throttle = 0.8f; //better let up a little
                        if(!_playerController.IsAI && _printSkidInfo) { 
							EB.Debug.Log("ABOVE PERFECT SKID! - _currentSkiddingTime: {0} --- _skidTime: {1} --- skidProgress: {2} --- Throttle {3} --- Displayed RPM {4}", 
												_currentSkiddingTime, _skidTime, normalizedSkidTime, _carEngine.Throttle, _carEngine.RevRPM);
                        }
                    }
                    break;
                }
                
                //Forward Friction Logic
                Vector2 forwardFriction = Vector2.Lerp(LAUNCH_SKID_FORWARD_FRICTION, _originalForwardFriction, normalizedSkidTime);
                // Wheel friction and drift traction recover in step with skid progress.
                _carEngine.SetDifferentialWheelForwardFriction(forwardFriction);
                
                SetDriftFriction(normalizedSkidTime);
                
                // Skid over: restore the original friction and full traction, and stop the forced
                // skid and smoke. _skidTime restarts from 0 as the FULL_GRIP timer.
                if (_currentSkiddingTime >= _skidTime)
                {
                    _skidTime = 0f;
                    _carEngine.Throttle = 1f;
                    _carEngine.Revving = false;
                    _carEngine.ForceToggleSkidding(false);
                    _carController.ForceLaunchSmokeOn = false;
                    _carEngine.SetDifferentialWheelForwardFriction(_originalForwardFriction);

                    SetDriftFriction(1f);
                    _launchStatus = LAUNCH_STATUS.FULL_GRIP;
                }
            }
            break;
            case LAUNCH_STATUS.FULL_GRIP:
            {
                // The factor grows with time in FULL_GRIP. The clamped term is at most 1 and is
                // divided by the perfect shift RPM, so for e.g. 7000 the divisor stays just under
                // 1. The factor then tracks elapsed seconds, and completion comes after about one
                // second.
                float valueToMatchPerfectShiftRPM = (_skidTime / (1f - Mathf.Clamp01(_carEngine.PerfectShiftRPM - _rpmAtLaunch) / _carEngine.PerfectShiftRPM * 2f));
                _skidTime += Time.deltaTime;
                // In first gear the RPM eases toward perfect shift RPM by that factor each frame.
                if (_carEngine.Gear == 1)
                {
                    _carEngine.RevRPM = Mathf.Lerp(_carEngine.RevRPM, _carEngine.PerfectShiftRPM, valueToMatchPerfectShiftRPM);
                }
                // Done condition, also shift up condition
                if (valueToMatchPerfectShiftRPM >= 1.0f || _carEngine.Gear > 1)
                {
                    EB.Debug.Log((_playerController.IsAI ? "AI" : "Player") + " - Launch Complete at time: " + Time.realtimeSinceStartup);
                    _launchStatus = LAUNCH_STATUS.COMPLETE;
                    LaunchFinished();
                }
            }
            break;
        }
    }
}
