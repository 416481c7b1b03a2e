/*
 * Steers a car, either the AI opponent or the player's car under AI control, along spline lanes,
 * and reacts to sensors, traffic, contact with the rival car and crash states. Once a takedown or
 * getaway race finishes, it scripts the car's motion. Start subscribes to the collision
 * controller's opponent-contact event, except in drag races, and OnDestroy unsubscribes. Each
 * Update advances lane locks first. It then either runs end-of-race auto-driving or, while racing,
 * runs the base update, drafting boost, auto-reset checks, steering, lane-change braking and the
 * takedown speed cap, in that order.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EB;
using Time = UnityEngine.Time;

public class CollisionControlledAiDriver : AiDriver
{
    private const float EXPLOSION_FORCE_AI = 150000.0f;
    private const float EXPLOSION_FORCE_PLAYER = 10000.0f;
    private const float ON_COLLISION_DOWN_FORCE = -500.0f;

    /// <summary>
    /// Records why ResetCarIfNeeded last chose to reset. It is written only there and is read only
    /// by the reset warning log.
    /// </summary>
    private enum ResetReason
    {
        NONE,
        ANGLE_FROM_SPLINE_TOO_HIGH,
        ACCELERATION_CHANGE,
        CAR_UPSIDE_DOWN,
        CAR_TOO_FAST,
        CAR_FALLING,
        CAR_STOPPED
    }

    /// <summary>
    /// Seconds over which the getaway-fail auto-drive eases to a stop, counted after
    /// GETAWAY_FAIL_SLOW_DOWN_DELAY has passed. Auto-driving ends once this time has elapsed.
    /// </summary>
    [SerializeField] private float _getawayFailSlowDownTime = 3.0f;
    /// <summary>
    /// Easing curve that CheckGetawayFail turns into an interpolator the first time it runs.
    /// </summary>
    [SerializeField] private EZAnimation.EASING_TYPE _beChasedFailSlowDownEasingType = EZAnimation.EASING_TYPE.QuartOut;
    /// <summary>
    /// The failed-takedown path centres the car between these two lanes, or uses the single lane
    /// when both values are equal. SetChaseModeWinSpeedAndSplineTime overwrites both for 5, 6 and
    /// 7-lane splines and keeps these values for 4 lanes.
    /// </summary>
    [SerializeField] private int _middleLeftLane = 1;
    [SerializeField] private int _middleRightLane = 2;

    public bool _showTakeDownRubberbandInfo = false;

    private CollisionController _collisionController = null;

    /// <summary>
    /// Set only through ToggleAutoResetCar. Update calls ResetCarIfNeeded only while this is true.
    /// </summary>
    private bool _autoResetCarEnabled = false;
    private float _carResetTimer = 0;
    /// <summary>
    /// True from the moment a player reset begins until ForceResetCar clears it. While it is set,
    /// ResetCarIfNeeded only holds the brakes and FixedUpdate skips steering.
    /// </summary>
    private bool _resettingPlayerCar = false;
    /// <summary>
    /// True while the WaitToResetCar coroutine is polling. ResetCarIfNeeded returns early
    /// meanwhile, so a second coroutine is not started.
    /// </summary>
    private bool _waitingToResetCar = false;
    
    private bool _laneChangeSlowDown = false;
    
    /// <summary>
    /// Set in Start for takedown races and cleared by StopChaseModeAutoDriving. It gates both the
    /// win and the fail checks after the race finishes.
    /// </summary>
    private bool _checkChaseModeWin = false;
    /// <summary>
    /// Captured once by SetChaseModeWinSpeedAndSplineTime. A value of zero means nothing has been
    /// captured yet, so the next call captures again.
    /// </summary>
    private float _chaseModeWinSpeed = 0;
    private float _chaseModeWinSplineTime = 0;
    private bool _chaseModeAutoDriving = false;
    /// <summary>
    /// Elapsed seconds since the failed-takedown auto-drive began. It feeds the sinusOut stop
    /// curve.
    /// </summary>
    private float _chaseModeAutoDrivingTimer = 0.0f;
    /// <summary>
    /// Latched by OpponentGotAway and never cleared in this class. It enables CheckChaseModeFail.
    /// </summary>
    private bool _opponentGotAway = false;
    /// <summary>
    /// World distance to place the car ahead of its current position when the win auto-drive
    /// starts. SetChaseModeWinSpeedAndSplineTime converts it to spline time.
    /// </summary>
    private float _takedownWinCinematicJumpAmount = 0.0f;

    private bool _checkGetawayFail = false;
    private bool _getawayFailAutoDriving = false;
    private float _getawayFailTimer = 0;
    private float _getawayFailStartSplineTime = 0;
    /// <summary>
    /// Normalised spline time per second, derived from the clamped speed at failure. It is scaled
    /// down during the slowdown phase.
    /// </summary>
    private float _getawayFailStartSplineIncrement = 0;
    /// <summary>
    /// Created on the first failure frame. The car is parented under it, so moving the locator
    /// moves the car.
    /// </summary>
    private GameObject _getawayFailLocator = null;
    private bool _getawayFailIsSetUp = false;
    private EZAnimation.Interpolator _getawayFailInterpolator = null;

    /// <summary>
    /// Taken from the track generator by Update. UpdateLaneLocks walks it with _laneLockIndex in
    /// spline-time order.
    /// </summary>
    private List<SetLaneLocks> _laneLocksList = null;

    private bool _isDrafting = false;

    private ResetReason _currentResetReason = ResetReason.NONE;

    /// <summary>
    /// Write-only. SetChaseModeWinSpeedAndSplineTime reads it only when it first captures the win
    /// spline time, so it must be set before that call to have an effect.
    /// </summary>
    public float TakedownWinCinematicJumpAmount
    {
        set { _takedownWinCinematicJumpAmount = value; }
    }

    public void OpponentGotAway()
    {
        _opponentGotAway = true;
    }

    public bool IsDrafting
    {
        get
        {
            return _isDrafting;
        }
    }

    public override void ToggleAutoResetCar(bool enable)
    {
        _autoResetCarEnabled = enable;
    }
    
    /// <summary>
    /// In drag races _collisionController is never fetched and stays null. The later uses of it
    /// either check for null or run only in OnDestroy behind a null check.
    /// </summary>
    public override void Start()
    {
        base.Start();
        if (RaceManager.Instance.RaceData.RaceType != RaceDB.RACE_TYPE.DRAG)
        {
            _collisionController = GetComponent<CollisionController>();
            _collisionController.OnCollideWithOpponentCar += OnCollideWithOpponentCar;
        }
        _checkChaseModeWin = RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.TAKEDOWN;
        // Street-to-getaway races get the same failure handling as getaway races.
        _checkGetawayFail = RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.GETAWAY || RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.STREET_TO_GETAWAY;
    }

    public override void Update()
    {        
        // With no race data, nothing runs this frame, lane locks included.
        if (RaceManager.Instance.RaceData == null)
        {
            return;
        }

        // The lane-lock list is picked up lazily, because the track generator may not have built
        // it when Start runs. Drag and drift races never use lane locks.
        if (_laneLocksList == null && TrackGenerator.Instance.LaneLockList != null && (RaceManager.Instance.RaceData.RaceType != RaceDB.RACE_TYPE.DRAG && RaceManager.Instance.RaceData.RaceType != RaceDB.RACE_TYPE.DRIFT))
        {
            _laneLocksList = TrackGenerator.Instance.LaneLockList;
        }

        UpdateLaneLocks();

        // Lane locks are still advanced before this state check, so they keep applying while the
        // race has not started.
        if (RaceManager.Instance.RaceState == RaceManager.RACE_STATE.NOT_STARTED)
        {
            return;
        }

        // After the finish, every path returns before base.Update. Only the scripted win, fail or
        // getaway motion below moves the car.
        if (RaceManager.Instance.RaceState == RaceManager.RACE_STATE.FINISHED)
        {
            // The win check runs first. Once the player has won, CheckChaseModeWin returns true
            // and the fail check is never reached.
            if (_checkChaseModeWin)
            {
                if (CheckChaseModeWin())
                {
                    return;
                }

                if (CheckChaseModeFail())
                {
                    return;
                }
            }

            else if (_checkGetawayFail)
            {
                if (CheckGetawayFail())
                {
                    return;
                }
            }
            
            return;
        }

        base.Update();

        UpdateDrafting();

        // Auto-reset needs a camera manager that is in control, a running engine and a player
        // controller that has not finished. Disabling any of these pauses crash detection.
        if (RaceManager.Instance.CameraManager != null && _autoResetCarEnabled && _playerController.RaceState != RaceManager.RACE_STATE.FINISHED && RaceManager.Instance.CameraManager.IsInControl && _carEngine.EngineOn)
        {
            ResetCarIfNeeded();
        }

        if (!DebugSettings.UpdatePIDInFixedUpdate)
        {
            if (_isAI || !_carEngine.ManualSteer || !_manuallyDrivingCar)
            {
                // During the ROLLING_STARTED phase of a rolling start, AI steering is skipped and
                // the car is left to the rolling-start logic.
                if (!RaceManager.Instance.IsRollingStart || _playerController.RaceState != RaceManager.RACE_STATE.ROLLING_STARTED)
                {
                    UpdateSteerAndAvoidObstacles(true);
                }
            }
        }

        // _changingLane is a latch that is cleared here once the ChangingLane property reports the
        // lane change as done.
        if (_changingLane && !ChangingLane)
        {
            _changingLane = false;
        }

        // EngineSpeed * 3.6 turns metres per second into km/h to match the tuning value; for
        // example, 25 m/s is 90 km/h. Braking applies only while the lane-change timer is below
        // the maximum. The timer grows only while braking and is zeroed whenever the brake is
        // released.
        if (ChangingLane && _carEngine.EngineSpeed * 3.6f > GameplayTuning.Instance.MINIMUM_SPEED_TO_BRAKE_DURING_LANE_CHANGE_KMH &&
            _laneChangeBrakeTimer < GameplayTuning.Instance.MAXIMUM_TIME_TO_APPLY_BRAKE_DURING_LANE_CHANGE)
        {
            ApplyLaneChangeSlowDown();
        }
        else
        {
            ResetLaneChangeSlowDown();
        }

        // This runs after the lane-change brake step. Its brake request is therefore the last one
        // made this frame for the player in a takedown.
        switch (RaceManager.Instance.RaceData.RaceType)
        {
            case RaceDB.RACE_TYPE.TAKEDOWN:
                if (!_isAI)
                {
                    UpdateTakeDownThrottle();
                }
                break;
        }
    }

    /// <summary>
    /// Each call applies at most one pending lock per list and then advances that list's index.
    /// Both lists must be sorted by _splineTime. If several thresholds are passed in one frame,
    /// they are applied over the following frames.
    /// </summary>
    private void UpdateLaneLocks()
    {
        if (_laneLocksList != null && _laneLockIndex < _laneLocksList.Count && _actualMainSplineTime >= _laneLocksList[_laneLockIndex]._splineTime)
        {
            _laneLocksList[_laneLockIndex].Apply( _isAI );
            ++_laneLockIndex;
        }

        // Custom locks apply only while the car is on a spline other than the main one. They are
        // compared against _actualSplineTime rather than the main-spline time.
        if (_aiSpline != _mainSpline && _customLaneLocksList != null && _customLaneLocksList.Count > 0 && _customLaneLockIndex < _customLaneLocksList.Count && _actualSplineTime >= _customLaneLocksList[_customLaneLockIndex]._splineTime)
        {
            _customLaneLocksList[_customLaneLockIndex].Apply( _isAI );
            ++_customLaneLockIndex;
        }
    }

    private void UpdateTakeDownThrottle()
    {
        if (GameplayTuning.Instance.TAKEDOWN_RUBBERBAND == null ||
            RaceManager.Instance.OpponentAiDriver == null ||
            _carEngine == null)
        {
            return;
        }

        // Below the minimum takedown speed, the player is given full throttle with no brake, and
        // the rubber band is skipped.
        if (_carEngine.EngineSpeed * 3.6f < GameplayTuning.Instance.TAKEDOWN_PLAYER_MINIMUM_SPEED_KMH)
        {
            _carEngine.Throttle = 1;
            _carEngine.Brake(0, global::CarEngine.BRAKE_TYPE.ALL, true);
            return;
        }

        // Gives the player's main-spline time minus the opponent's, in world units, so the value
        // is negative while the player is behind. For example, with the opponent at 0.50, the
        // player at 0.49 and a length of 10000, the result is -100.
        float distanceBetweenCars = -(RaceManager.Instance.OpponentAiDriver.MainSplineTime - _mainSplineTime) * _mainSpline.SplineLength;

        float percentOfOpponentSpeed = 0;

        // Starts from the first entry and walks the following entries in order. It takes each
        // entry's percent while the distance exceeds that entry's threshold and stops at the first
        // threshold not exceeded, so thresholds must ascend.
        percentOfOpponentSpeed = GameplayTuning.Instance.TAKEDOWN_RUBBERBAND[0].PERCENT_OF_OPPONENT_SPEED;
        for (int i = 1; i < GameplayTuning.Instance.TAKEDOWN_RUBBERBAND.Length - 1; i++)
        {
            if (distanceBetweenCars > GameplayTuning.Instance.TAKEDOWN_RUBBERBAND[i].OPPONENT_TO_PLAYER_DISTANCE)
            {
                percentOfOpponentSpeed = GameplayTuning.Instance.TAKEDOWN_RUBBERBAND[i].PERCENT_OF_OPPONENT_SPEED;
            }
            else
            {
                break;
            }
        }

        // The chosen fraction becomes a speed cap. For example, 0.9 times an opponent speed of 50
        // gives 45, and a player at 48 is then fully braked.
        percentOfOpponentSpeed *= RaceManager.Instance.OpponentCarEngine.EngineSpeed;

        if (RaceManager.Instance.LocalPlayerCarEngine.EngineSpeed > percentOfOpponentSpeed)
        {
            _carEngine.Brake(1, global::CarEngine.BRAKE_TYPE.ALL, true);
        }
        else
        {
            _carEngine.Brake(0, global::CarEngine.BRAKE_TYPE.ALL, true);
        }
    }

    /// <summary>
    /// Draft detection uses the car's local space. A car ahead qualifies when it is within 1.25
    /// units sideways and between 2 units and MAXIMUM_DISTANCE_BEHIND_TRAFFIC_TO_DRAFT ahead. For
    /// example, with a maximum of 30, a car at local (0.8, 0, 10) qualifies and one at (1.5, 0, 10)
    /// does not.
    /// </summary>
    private void UpdateDrafting()
    {
        bool spotDraft = false;
        string spotDraftDirection = string.Empty;

        if (CanDraft && _carEngine.EngineSpeed * 3.6f > GameplayTuning.Instance.MINIMUM_SPEED_IN_KMH_TO_DRAFT)
        {
            for (int i = 0; i < TrackGenerator.Instance._trafficManager.AiTrafficVehicles.Count; i++)
            {
                AiTrafficVehicle otherCar = TrackGenerator.Instance._trafficManager.AiTrafficVehicles[i];
                if (otherCar == null || otherCar.IsCrashed)
                {
                    continue;
                }

                // Traffic on this car's own spline is ignored when it is in another lane or behind
                // this car in spline time. Traffic on other splines is tested only by local
                // position.
                if (otherCar.Spline == _aiSpline && otherCar.lane != _currentLane)
                {
                    continue;
                }

                if (otherCar.Spline == _aiSpline && otherCar.CurrentTime < _actualSplineTime)
                {
                    continue;
                }
                    
                Vector3 relativePosition = transform.InverseTransformPoint(otherCar.transform.position);

                if (Mathf.Abs(relativePosition.x) < 1.25f && relativePosition.z > 2.0f && relativePosition.z < GameplayTuning.Instance.MAXIMUM_DISTANCE_BEHIND_TRAFFIC_TO_DRAFT)
                {
                    spotDraft = true;
                }
            }

            // When no traffic qualifies, the rival car is tested with the same box. An AI car
            // checks the player's car, and the player's car checks the opponent.
            if (!spotDraft)
            {
                if (_isAI)
                {
                    if (RaceManager.Instance.PlayerCarGameObject != null)
                    {
                        Vector3 relativePosition = transform.InverseTransformPoint(RaceManager.Instance.PlayerCarGameObject.transform.position);
                        if (Mathf.Abs(relativePosition.x) < 1.25f && relativePosition.z > 2.0f && relativePosition.z < GameplayTuning.Instance.MAXIMUM_DISTANCE_BEHIND_TRAFFIC_TO_DRAFT)
                        {
                            spotDraft = true;
                        }
                    }
                }

                else
                {
                    if (RaceManager.Instance.OpponentAiDriver != null && RaceManager.Instance.OpponentCarGameObject != null)
                    {
                        Vector3 relativePosition = transform.InverseTransformPoint(RaceManager.Instance.OpponentCarGameObject.transform.position);
                        if (Mathf.Abs(relativePosition.x) < 1.25f && relativePosition.z > 2.0f && relativePosition.z < GameplayTuning.Instance.MAXIMUM_DISTANCE_BEHIND_TRAFFIC_TO_DRAFT)
                        {
                            spotDraft = true;
                        }
                    }
                }
            }
        }
        else
        {
            _isDrafting = false;
        }

        // Taken together, these two branches leave _isDrafting equal to spotDraft.
        if (_isDrafting && !spotDraft)
        {
            _isDrafting = false;
        }

        else if (!_isDrafting && spotDraft)
        {
            _isDrafting = true;
        }

        if (_isDrafting)
        {
            // The boost is added every frame while drafting, scaled by Time.deltaTime. The player
            // also gets HUD feedback and an accumulated drafting time.
            _carEngine.CarNOS.ApplyBoost(Time.deltaTime, GameplayTuning.Instance.DRAFTING_TORQUE_TO_ADD, false);

            if (!_isAI)
            {
                if (RaceManager.Instance.HudUI != null)
                {
                    RaceManager.Instance.HudUI.SetFeedback(HudUI.FEEDBACK_CONTEXT.DRAFT,
                                                           HudUI.FEEDBACK_TYPE.CONTINUOUS,
                                                           GameplayTuning.Instance.NITROUS_ADDITION_DRAFT_PER_SECOND,
                                                           0.1f);
                }

                if (_playerController != null)
                {
                    _playerController.Stats.DraftingTime += Time.deltaTime;
                }
            }
        }
    }

    /// <summary>
    /// Once the player has won, the car's physics is bypassed by writing its transform directly
    /// along the AI spline in its current lane. SetChaseModeWinSpeedAndSplineTime must run first;
    /// otherwise the speed and spline time stay zero and the car is placed at the start of the
    /// spline.
    /// </summary>
    private bool CheckChaseModeWin()
    {
        if (RaceManager.Instance.HasPlayerWon)
        {
            if (!_chaseModeAutoDriving)
            {
                _chaseModeAutoDriving = true;
            }

            if (_chaseModeAutoDriving && !_isAI)
            {
                // Dividing speed by spline length turns metres per second into normalised spline
                // time. For example, 40 m/s over 0.02 s on a spline of length 8000 advances the
                // time by 0.0001.
                _chaseModeWinSplineTime += Time.deltaTime * _chaseModeWinSpeed / _aiSpline.SplineLength;

                transform.position = _aiSpline.GetPosition(_chaseModeWinSplineTime, _currentLane);
                transform.forward = _aiSpline.GetForward(_chaseModeWinSplineTime, _currentLane);

                return true;
            }

            else
            {
                _chaseModeWinSplineTime += Time.deltaTime * _chaseModeWinSpeed / _aiSpline.SplineLength;

                transform.position = _aiSpline.GetPosition(_chaseModeWinSplineTime, _currentLane);
                transform.forward = _aiSpline.GetForward(_chaseModeWinSplineTime, _currentLane);

                // Only the AI car slows down. Each frame it keeps 1 - deltaTime times the rate of
                // its speed; for example, a rate of 0.5 with a step of 0.02 keeps 99% per frame.
                // The player's car keeps a constant speed.
                _chaseModeWinSpeed *= (1f - Time.deltaTime * GameplayTuning.Instance.CHASE_AI_SLOW_DOWN_PERCENT_PER_SECOND);

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Only the player's car is moved here. For an AI car, this returns false and Update simply
    /// returns.
    /// </summary>
    private bool CheckChaseModeFail()
    {
        if (!RaceManager.Instance.HasPlayerWon && _opponentGotAway)
        {
            if (!_chaseModeAutoDriving)
            {
                _chaseModeAutoDriving = true;
            }

            if (_chaseModeAutoDriving && !_isAI)
            {
                // Eases from 0 to 1 over TAKEDOWN_FAIL_STOP_TIME, so the computed speed falls from
                // the captured win speed towards zero.
                float percentStopped = EZAnimation.sinusOut(_chaseModeAutoDrivingTimer, 0.0f, 1.0f, GameplayTuning.Instance.TAKEDOWN_FAIL_STOP_TIME);

                float computedSpeed = _chaseModeWinSpeed * (1.0f - percentStopped);

                _chaseModeWinSplineTime += Time.deltaTime * computedSpeed / _aiSpline.SplineLength;

                if (_middleLeftLane == _middleRightLane)
                {
                    transform.position = _aiSpline.GetPosition(_chaseModeWinSplineTime, _middleLeftLane);
                }
                else
                {                    
                    // With distinct middle lanes, the position is the midpoint of the two lanes.
                    // The heading still follows _currentLane.
                    transform.position = _aiSpline.GetPosition(_chaseModeWinSplineTime, _middleLeftLane) * 0.5f + _aiSpline.GetPosition(_chaseModeWinSplineTime, _middleRightLane) * 0.5f;
                }

                transform.forward = _aiSpline.GetForward(_chaseModeWinSplineTime, _currentLane);

                _chaseModeAutoDrivingTimer += Time.deltaTime;

                return true;
            }
        }

        return false;
    }
    
    /// <summary>
    /// Clearing the flag stops both chase checks. Because Update still returns early after the
    /// finish, the car is then left wherever it was last placed.
    /// </summary>
    public void StopChaseModeAutoDriving()
    {
        _checkChaseModeWin = false;

        CarVisuals carLights = gameObject.GetComponent<CarVisuals>();
        if (carLights != null)
        {
            carLights.Active = false;
        }
    }

    public void SetChaseModeWinSpeedAndSplineTime()
    {
        // Only the first call captures the speed and the start position. Later calls keep them, so
        // the cinematic jump is added once. For example, a jump of 20 on a spline of length 10000
        // adds 0.002.
        if (_chaseModeWinSpeed == 0.0f)
        {
            _chaseModeWinSpeed = _carEngine.EngineSpeed;
            _chaseModeWinSplineTime = _actualSplineTime + _takedownWinCinematicJumpAmount / _mainSpline.SplineLength;
        }

        // Lane counts other than 4 to 7 leave the middle lanes at whatever values they last held.
        switch (_mainSpline.Lanes.Length)
        {
            case 4:
                break;
            case 5:
                _middleLeftLane = 2;
                _middleRightLane = 2;
                break;
            case 6:
                _middleLeftLane = 2;
                _middleRightLane = 3;
                break;
            case 7:
                _middleLeftLane = 3;
                _middleRightLane = 3;
                break;
        }

        // Parents the camera to the local player's car for the cinematic, and pins this car to its
        // current lane on the AI spline.
        RaceManager.Instance.CameraManager.transform.parent = RaceManager.Instance.LocalPlayerCarEngine.transform;

        SetLaneLocks(new int[] {_currentLane}, _aiSpline, false);
    }

    /// <summary>
    /// This returns true on the setup frame and on every later frame, even after auto-driving has
    /// stopped. Update therefore keeps returning early for the rest of the finished state.
    /// </summary>
    private bool CheckGetawayFail()
    {
        if (RaceManager.Instance.RaceState == RaceManager.RACE_STATE.FINISHED && !RaceManager.Instance.HasPlayerWon)
        {
            if (!_getawayFailIsSetUp)
            {
                _getawayFailLocator = new GameObject("GetawayFailLocator");
                _getawayFailStartSplineTime = _actualSplineTime;
                // The speed at failure is clamped to the tuning range and divided by spline
                // length. For example, 30 m/s on a spline of length 6000 gives 0.005 spline time
                // per second.
                _getawayFailStartSplineIncrement = Mathf.Clamp( _carEngine.EngineSpeed, 
                                                                GameplayTuning.Instance.GETAWAY_FAIL_START_SPEED_MIN, 
                                                                GameplayTuning.Instance.GETAWAY_FAIL_START_SPEED_MAX ) / _mainSpline.SplineLength;

                _getawayFailInterpolator = EZAnimation.GetInterpolator(_beChasedFailSlowDownEasingType);

                // Zeroing the local pose under the locator snaps the car onto the locator. From
                // here on, only the locator is moved.
                transform.parent = _getawayFailLocator.transform;
                transform.localEulerAngles = Vector3.zero;
                transform.localPosition = Vector3.zero;

                _getawayFailAutoDriving = true;
                _getawayFailIsSetUp = true;
                EB.Sequence.Component.Activate( null, "OnGetawayFail", typeof( SequenceEvent_GameEvent ) );
            }

            else if (_getawayFailAutoDriving)
            {
                _getawayFailTimer += Time.deltaTime;

                float splineIncrement = Time.deltaTime * _getawayFailStartSplineIncrement;
                if (_getawayFailTimer > GameplayTuning.Instance.GETAWAY_FAIL_SLOW_DOWN_DELAY)
                {
                    // After the delay, the step is scaled by one minus the eased progress. For
                    // example, with a delay of 1 and a slowdown time of 3, a timer value of 2.5
                    // feeds 1.5 of 3 into the interpolator.
                    splineIncrement *= (1.0f - _getawayFailInterpolator.Invoke( _getawayFailTimer - GameplayTuning.Instance.GETAWAY_FAIL_SLOW_DOWN_DELAY, 0, 1, _getawayFailSlowDownTime ));
                }

                _getawayFailStartSplineTime += splineIncrement;


                // Unlike the chase path, this is fixed to the midpoint of lanes 1 and 2 of the
                // main spline and uses the main spline's forward direction.
                _getawayFailLocator.transform.position = _mainSpline.GetPosition(_getawayFailStartSplineTime, 1) * 0.5f + _mainSpline.GetPosition(_getawayFailStartSplineTime, 2) * 0.5f;
                _getawayFailLocator.transform.forward = _mainSpline.GetForward(_getawayFailStartSplineTime);

                // The car stays parented to the locator after this point, so it remains where the
                // locator stopped.
                if (_getawayFailTimer - GameplayTuning.Instance.GETAWAY_FAIL_SLOW_DOWN_DELAY > _getawayFailSlowDownTime)
                {
                    _getawayFailAutoDriving = false;
                }
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Freezes the locator in place. CheckGetawayFail still returns true, so Update continues to
    /// return early.
    /// </summary>
    public void StopGetawayAutoDriving()
    {
        _getawayFailAutoDriving = false;
    }

    /// <summary>
    /// The timer advances only on frames that brake. Update compares it with
    /// MAXIMUM_TIME_TO_APPLY_BRAKE_DURING_LANE_CHANGE.
    /// </summary>
    private void ApplyLaneChangeSlowDown()
    {
        _laneChangeBrakeTimer += Time.deltaTime;

        _carEngine.Brake(_carEngine.CarBrake.UpgradedLaneChangeBrakeForce, global::CarEngine.BRAKE_TYPE.ALL, true);
    }
    
    /// <summary>
    /// This runs on every racing frame that is not lane-change braking. It releases all brakes
    /// unless a later step in Update brakes again.
    /// </summary>
    private void ResetLaneChangeSlowDown()
    {
        _laneChangeBrakeTimer = 0.0f;

        _carEngine.Brake(0, global::CarEngine.BRAKE_TYPE.ALL, true);
    }

    public bool ResettingPlayerCar
    {
        get { return _resettingPlayerCar; }
    }

    private void ResetCarIfNeeded()
    {
        if (_playerController == null || GetComponent<Rigidbody>() == null || _carEngine == null) 
        { 
            return; 
        }
        
        // No resets happen in the first 2.5 seconds of race time, while the body is kinematic, or
        // while a coroutine is waiting to reset.
        if (_playerController.TotalRaceTime < 2.5f || GetComponent<Rigidbody>().isKinematic || _waitingToResetCar)
        { 
            return; 
        }

        // While a player reset is pending, the car is held with half rear brake and no throttle
        // until ForceResetCar runs.
        if (_resettingPlayerCar && !_isAI)
        {
            _carEngine.Brake(0.5f, global::CarEngine.BRAKE_TYPE.REAR, true);
            _carEngine.Throttle = 0.0f;
            return;
        }

        bool needToReset = false;

        // The reasons are tested in this order, and only the first match is recorded.
        float angle = Vector3.Angle(transform.forward, _actualSplineTimeForward);
        if (Mathf.Abs(angle) > GameplayTuning.Instance.MAXIMUM_ANGLE_FROM_SPLINE_BEFORE_RESET)
        {
            // Adds 80 to the yaw spin in the direction the car is already turning, keeping the
            // spin going into the reset. Mathf.Sign treats zero as positive.
            GetComponent<Rigidbody>().angularVelocity += new Vector3(0.0f, Mathf.Sign(GetComponent<Rigidbody>().angularVelocity.y) * 80.0f, 0.0f);
            _currentResetReason = ResetReason.ANGLE_FROM_SPLINE_TOO_HIGH;

            needToReset = true;
        }

        else if (_carEngine.AccelerationMagnitude < -GameplayTuning.Instance.ACCELERATION_CHANGE_FOR_RESET)
        {
            _currentResetReason = ResetReason.ACCELERATION_CHANGE;

            needToReset = true;

            // The crash scale is the speed clamped to 0..1, so any speed of 1 or more gives the
            // full random force and torque.
            float carCrashPercentage = Mathf.Clamp01(GetComponent<Rigidbody>().velocity.magnitude / 1);

            float crashForce = carCrashPercentage * Random.Range(GameplayTuning.Instance.HEAD_ON_COLLISION_MIN_FORCE_TO_ADD, GameplayTuning.Instance.HEAD_ON_COLLISION_MAX_FORCE_TO_ADD);
            // An integer Random.Range(-1, 1) yields -1 or 0, and Mathf.Sign maps these to -1 or 1,
            // giving a random torque direction.
            float crashTorque = carCrashPercentage * Random.Range(GameplayTuning.Instance.HEAD_ON_COLLISION_MIN_TORQUE_TO_ADD, GameplayTuning.Instance.HEAD_ON_COLLISION_MAX_TORQUE_TO_ADD) * Mathf.Sign(Random.Range(-1, 1));

            // The upward impulse is applied 1.5 units behind the car's position, so it lifts the
            // rear and pitches the nose down. Both force and torque are scaled by mass.
            GetComponent<Rigidbody>().AddForceAtPosition(new Vector3(0, GetComponent<Rigidbody>().mass * crashForce, 0), transform.position + transform.forward * -1.5f, ForceMode.Impulse);
            GetComponent<Rigidbody>().AddRelativeTorque(new Vector3(0.0f, GetComponent<Rigidbody>().mass * crashTorque, GetComponent<Rigidbody>().mass * crashTorque * 0.5f));
        }

        else if (transform.up.y <= 0.0f)
        {
            _currentResetReason = ResetReason.CAR_UPSIDE_DOWN;
            needToReset = true;
        }

        else if (_carEngine.EngineSpeed > 200.0f)
        {
            _currentResetReason = ResetReason.CAR_TOO_FAST;
            needToReset = true;
        }

        else if (_carEngine.GetComponent<Rigidbody>().velocity.y < -100.0f)
        {
            _currentResetReason = ResetReason.CAR_FALLING;
            needToReset = true;
        }

        else if (_carEngine.EngineSpeed < 1.0f)
        {
            _currentResetReason = ResetReason.CAR_STOPPED;
            needToReset = true;
        }

        if (needToReset || _carResetTimer > GameplayTuning.Instance.TIME_STOPPED_BEFORE_RESET )
        {
            EB.Debug.LogWarning("Resetting Car: " + _carEngine.name + " --- Reason: " + _currentResetReason.ToString());

            // The lane chosen here is the rival's lane, so the reset car is not dropped into the
            // same lane. Without an opponent object, the local AI driver's lane is used, with 0 as
            // the default.
            int laneToAvoid = 0;

            if (RaceManager.Instance.OpponentCarGameObject == null)
            {
                if (RaceManager.Instance.LocalAiDriver != null)
                {
                    laneToAvoid = RaceManager.Instance.LocalAiDriver.CurrentLane;
                }
            }
            else if (RaceManager.Instance.RaceData.RaceCategory != RaceDB.RACE_CATEGORY.PVP && RaceManager.Instance.RaceData.RaceCategory != RaceDB.RACE_CATEGORY.CREW_BATTLE)
            {
                if (_isAI)
                {
                    if (RaceManager.Instance.LocalAiDriver != null)
                    {
                        laneToAvoid = RaceManager.Instance.LocalAiDriver.CurrentLane;
                    }
                }
                else
                {
                    if (RaceManager.Instance.OpponentAiDriver != null && RaceManager.Instance.OpponentAiDriver != null)
                    {
                        laneToAvoid = RaceManager.Instance.OpponentAiDriver.CurrentLane;
                    }
                }
            }
            else
            {
                //PvP Controls Offsets Ourselves, so just use a different lane
                laneToAvoid = _currentLane + 1;
            }

            if (!_isAI)
            {
                // The car is not moved here. This branch parks the car in neutral and frames the
                // crash with the camera, and ForceResetCar later moves the car and clears the
                // flag.
                _resettingPlayerCar = true;
                _carEngine.Throttle = 0.0f;
                _carEngine.ForceToggleNeutral(true);

                if (RaceManager.Instance.CameraManager != null)
                {
                    RaceManager.Instance.CameraManager.OnDirectorControl(false);
                    RaceManager.Instance.CameraManager.transform.parent = null;
                }

                // The integer Random.Range excludes its upper bound. In a middle lane, the camera
                // lane is therefore the current lane or the one below it, and in the last lane it
                // is always Length - 2.
                int oppositeLane = _currentLane;
                if (_currentLane == _aiSpline.Lanes.Length - 1)
                {
                    oppositeLane = Random.Range(_aiSpline.Lanes.Length - 2, _aiSpline.Lanes.Length - 1);
                }

                else if (_currentLane == 0)
                {
                    oppositeLane = Random.Range(0, 1);
                }

                else
                {
                    oppositeLane = Random.Range(_currentLane - 1, _currentLane + 1);
                }

                // Only rival lanes 0 to 3 are remapped for the player. A match in a higher lane
                // leaves _currentLane unchanged.
                if (laneToAvoid == _currentLane)
                {
                    if (laneToAvoid == 0)
                    {
                        _currentLane = Random.Range(1, _aiSpline.Lanes.Length - 1);
                    }
                    else if (laneToAvoid == 1)
                    {
                        _currentLane = Random.Range(-1.0f, 1.0f) > 0.0f ? 0 : 2;
                    }
                    else if (laneToAvoid == 2)
                    {
                        _currentLane = Random.Range(-1.0f, 1.0f) > 0.0f ? 0 : 1;
                    }
                    else if (laneToAvoid == 3)
                    {
                        _currentLane = Random.Range(-1.0f, 1.0f) > 0.0f ? 1 : 2;
                    }
                }

                if (RaceManager.Instance.LocalCarController != null)
                {
                    RaceManager.Instance.LocalCarController.WheelBlurState = CarController.WHEEL_BLUR_STATE.FORCE_OFF;
                }
                
                if (RaceManager.Instance.CameraManager != null)
                {
                    // Places the camera 15 world units back along the spline, converted to spline
                    // time, and 4 units up, looking at the car.
                    RaceManager.Instance.CameraManager.transform.position = _aiSpline.GetPosition(_actualSplineTime - 15.0f / _aiSpline.SplineLength, oppositeLane) + new Vector3(0.0f, 4.0f, 0.0f);
                    RaceManager.Instance.CameraManager.transform.LookAt(transform);
                    RaceManager.Instance.CameraManager.transform.parent = null;
                }

                EB.Sequence.Component.Activate(gameObject, "OnPlayerCarReset", typeof(SequenceEvent_GameEvent));
            }

            else
            {
                if (laneToAvoid == _currentLane)
                {
                    if (laneToAvoid == 0)
                    {
                        _currentLane = Random.Range(1, _aiSpline.Lanes.Length - 1);
                    }
                    else if (laneToAvoid == 1)
                    {
                        _currentLane = Random.Range(-1.0f, 1.0f) > 0.0f ? 0 : 2;
                    }
                    else if (laneToAvoid == 2)
                    {
                        _currentLane = Random.Range(-1.0f, 1.0f) > 0.0f ? 0 : 1;
                    }
                    else if (laneToAvoid == 3)
                    {
                        _currentLane = Random.Range(-1.0f, 1.0f) > 0.0f ? 1 : 2;
                    }
                    else if (laneToAvoid == 4)
                    {
                        _currentLane = Random.Range(-1.0f, 1.0f) > 0.0f ? 2 : 3;
                    }
                    else if (laneToAvoid == 5)
                    {
                        _currentLane = Random.Range(-1.0f, 1.0f) > 0.0f ? 4 : 5;
                    }
                }

                // Gives the distance of this AI car ahead of the local AI driver, in world units.
                // For example, a spline-time difference of -0.01 on length 10000 is -100, which
                // resets at once when DISTANCE_BEHIND_PLAYER_TO_RESET_OPPONENT is 50.
                float positionComparison = 0f;
                
                if (RaceManager.Instance.LocalAiDriver != null)
                {
                    positionComparison = (_actualMainSplineTime - RaceManager.Instance.LocalAiDriver.ActualMainSplineTime) * _mainSpline.SplineLength;
                }

                if (positionComparison < -GameplayTuning.Instance.DISTANCE_BEHIND_PLAYER_TO_RESET_OPPONENT || positionComparison > GameplayTuning.Instance.DISTANCE_AHEAD_OF_PLAYER_TO_RESET_OPPONENT)
                {
                    transform.position = _actualSplineTimePosition;
                    transform.forward = _actualSplineTimeForward;
                    // The tuning speed is in km/h and is divided by 3.6 to give m/s; for example,
                    // 90 km/h becomes 25.
                    _carEngine.ResetCar(GameplayTuning.Instance.START_SPEED_WHEN_RESETTING_CAR_IN_KMH / 3.6f);
                    _carResetTimer = 0;
                }
                else
                {
                    // When the car is within the allowed window, the reset is deferred until the
                    // car falls far enough behind.
                    StartCoroutine("WaitToResetCar");
                }
            }
        }
    }

    /// <summary>
    /// Polls every 0.25 seconds and resets only once the car is more than
    /// DISTANCE_BEHIND_PLAYER_TO_RESET_OPPONENT behind. Being far ahead does not end the wait.
    /// Without a local AI driver, the difference stays 0 and the loop keeps waiting.
    /// </summary>
    private IEnumerator WaitToResetCar()
    {
        _waitingToResetCar = true;

        int count = 0;
        while (_waitingToResetCar)
        {
            yield return new WaitForSeconds(0.25f);

            count++;

            float distanceDifference = 0f;

            if (RaceManager.Instance.LocalAiDriver != null)
            {
                distanceDifference = (_actualMainSplineTime - RaceManager.Instance.LocalAiDriver.ActualMainSplineTime) * _mainSpline.SplineLength;
            }

            if (distanceDifference < -GameplayTuning.Instance.DISTANCE_BEHIND_PLAYER_TO_RESET_OPPONENT)
            {
                transform.position = _actualSplineTimePosition;
                transform.forward = _actualSplineTimeForward;
                _carEngine.ResetCar(GameplayTuning.Instance.START_SPEED_WHEN_RESETTING_CAR_IN_KMH / 3.6f);
                _carResetTimer = 0;
                _waitingToResetCar = false;
            }
        }
    }

    /// <summary>
    /// Completes a player reset. It snaps the car to the nearest lane at its current spline time,
    /// takes it out of neutral, restores wheel blur and relaunches it at the reset speed. Clearing
    /// _resettingPlayerCar releases the brake hold in ResetCarIfNeeded and lets FixedUpdate steer
    /// again.
    /// </summary>
    public void ForceResetCar()
    {
        int closestLane = GetClosestLane();
        if (closestLane != _currentLane)
        {
            SetCurrentLane(closestLane);
        }

        transform.position = CurrentAiSpline.GetPosition(CurrentSplineTime, _currentLane);
        transform.forward = CurrentAiSpline.GetForward(CurrentSplineTime, _currentLane);

        _carEngine.ForceToggleNeutral(false);
        
        if (RaceManager.Instance.LocalCarController != null)
        {
            RaceManager.Instance.LocalCarController.WheelBlurState = CarController.WHEEL_BLUR_STATE.NONE;
        }

        _carEngine.Throttle = 1.0f;
        _carEngine.Brake(0, global::CarEngine.BRAKE_TYPE.REAR, true);
        _carEngine.ResetCar(GameplayTuning.Instance.START_SPEED_WHEN_RESETTING_CAR_IN_KMH / 3.6f);
        _carResetTimer = 0.0f;
        _resettingPlayerCar = false;
    }
    
    /// <summary>
    /// Called by the collision controller's event. The player's car only gets HUD feedback, and
    /// only an AI car changes lane.
    /// </summary>
    public void OnCollideWithOpponentCar(Vector3 collisionPoint, GameObject collidingCarObject, Vector3 relativeVelocity)
    {
        CollisionControlledAiDriver otherCar = collidingCarObject.GetComponent<CollisionControlledAiDriver>();

        Vector3 relativePosition = transform.InverseTransformPoint(collidingCarObject.transform.position);

        float explosionForce = _isAI ? EXPLOSION_FORCE_AI : EXPLOSION_FORCE_PLAYER;

        if (!_isAI && RaceManager.Instance.HudUI != null)
        {
            RaceManager.Instance.HudUI.SetFeedback(HudUI.FEEDBACK_CONTEXT.TRADING_PAINT, 
                                                   HudUI.FEEDBACK_TYPE.DISCRETE, 
                                                   GameplayTuning.Instance.NITROUS_ADDITION_SPEED,
                                                   GameplayTuning.Instance.NITROUS_ADDITION_TRADING_PAINT);
        }

        // A positive local x means the other car is on this car's right, so the AI moves with
        // ChangeLaneLeft. The exception is when the other car is more than 3 units behind in the
        // same lane; then lane 0 moves right instead.
        if (relativePosition.x > 0.0f)
        {
            if (_isAI)
            {
                if (relativePosition.z < -3 && _currentLane == otherCar._currentLane)
                {
                    if (_currentLane == 0)
                    {
                        ChangeLaneRight();
                    }
                    else
                    {
                        ChangeLaneLeft();
                    }
                }
                else
                {
                    ChangeLaneLeft();
                }
            }
        }
        else
        {
            // This mirrors the case above. Lane 3 is the exception that moves left instead of
            // right.
            if (_isAI)
            {
                if (relativePosition.z < -3 && _currentLane == otherCar._currentLane)
                {
                    if (_currentLane == 3)
                    {
                        ChangeLaneLeft();
                    }
                    else
                    {
                        ChangeLaneRight();
                    }
                }
                else
                {
                    ChangeLaneRight();
                }
            }
        }
    }
    
    public override void FixedUpdate()
    {
        if (_playerController == null)
        {
            return;
        }
        
        // Returns before base.FixedUpdate both before the start and after the finish.
        if (_playerController.RaceState == RaceManager.RACE_STATE.NOT_STARTED || _playerController.RaceState == RaceManager.RACE_STATE.FINISHED)
        {
            return;
        }

        if (_playerController.RaceState == RaceManager.RACE_STATE.NOT_STARTED && !RaceManager.Instance.IsRollingStart)
        {
            return;
        }

        base.FixedUpdate();

        // Steering runs here only when the debug flag moves it out of Update, and never during a
        // pending player reset.
        if (DebugSettings.UpdatePIDInFixedUpdate && !_resettingPlayerCar)
        {
            if (_isAI || !_carEngine.ManualSteer || !_manuallyDrivingCar)
            {
                if (!RaceManager.Instance.IsRollingStart || _playerController.RaceState != RaceManager.RACE_STATE.ROLLING_STARTED)
                {
                    UpdateSteerAndAvoidObstacles(true);
                }
            }
        }
    }
        
    private bool UpdateSteerAndAvoidObstacles(bool avoidObstacle)
    {
        // Skips steering at spline time exactly 0, or when the next increment would reach the end
        // of the spline at 1.
        if (_aiSpline == null || _currentSplineTime + _aiSpline.TimeIncrement >= 1 || _currentSplineTime == 0)
        {
            return false;
        }

        _localAheadTarget = GetLocalAheadTarget();
        // The angle of the local target from straight ahead, in degrees. For example, a target at
        // (1, 0, 1) gives 45 and one at (-1, 0, 1) gives -45.
        _steerAngle = Mathf.Rad2Deg * Mathf.Atan2(_localAheadTarget.x, _localAheadTarget.z);

        float wallSensorReading = 0f;

        if (UseAiSensor && !ChangingLane)
        {
            bool needToChangeLane = false;

            ChangeLaneIfNeeded(_steerAngle, 0.0f);
        }
        
        // Wheels are centred while airborne. _collisionController is only fetched for non-normal
        // races, so this step skips the check when it is absent.
        if (_collisionController != null && _collisionController.Jumping)
        {
            _steerAngle = 0f;
        }
        
        if (DebugSettings.UsePID) 
        {
            // The PID output replaces the raw angle. Its time step is deltaTime or fixedDeltaTime,
            // depending on the debug flag.
            _steerAngle = _splineFollowPID.GetOutput(_steerAngle, DebugSettings.PIDUsesTimeDeltaTime ? Time.deltaTime : Time.fixedDeltaTime);
        }

        _carEngine.Turn(_steerAngle, false, 100.0f);
        return wallSensorReading != 0;
    }
    
    /// <summary>
    /// Only sensors 0 and 1 are consulted, as left and right. The left sensor wins when both
    /// collide. Vehicles are handled first, then traffic, then obstacles, and each handled case
    /// makes a single SetCurrentLane call and returns.
    /// </summary>
    private void ChangeLaneIfNeeded(float splineSteerAngle, float steerToMiddleLaneAngle, params AiSensor.COLLIDING_OBJECT_TYPE[] objectsToAvoid)
    {
        if (_aiSensors[0].IsCollidingWith(objectsToAvoid) || _aiSensors[1].IsCollidingWith(objectsToAvoid))
        {
            AiSensor leftSensor = _aiSensors[0];
            AiSensor rightSensor = _aiSensors[1];

            GameObject seenVehicle = null;

            if (leftSensor.Colliding)
            {
                seenVehicle = _aiSensors[0].GetClosestCollidingObject(AiSensor.COLLIDING_OBJECT_TYPE.VEHICLE);
            }
            else if (rightSensor.Colliding)
            {
                seenVehicle = _aiSensors[1].GetClosestCollidingObject(AiSensor.COLLIDING_OBJECT_TYPE.VEHICLE);
            }

            if (seenVehicle != null)
            {
                float positionDifference = transform.InverseTransformPoint( seenVehicle.transform.position ).x;

                // A negative local x steps the lane index down, clamped at 0. Otherwise it steps
                // up, clamped at the last lane.
                if (positionDifference < 0)
                {
                    SetCurrentLane(Mathf.Max(0, _currentLane - 1));
                    return;
                }
                else
                {
                    SetCurrentLane(Mathf.Min(_currentLane + 1, _aiSpline.Lanes.Length - 1));
                    return;
                }
            }
            else if (AvoidTrafficCars)
            {
                GameObject seenTraffic = null;

                if (leftSensor.Colliding)
                {
                    seenTraffic = _aiSensors[0].GetClosestCollidingObject(AiSensor.COLLIDING_OBJECT_TYPE.TRAFFIC);
                }
                else if (rightSensor.Colliding)
                {
                    seenTraffic = _aiSensors[1].GetClosestCollidingObject(AiSensor.COLLIDING_OBJECT_TYPE.TRAFFIC);
                }

                if (seenTraffic != null)
                {
                    AiTrafficVehicle trafficVehicle = seenTraffic.GetComponent<AiTrafficVehicle>();

                    // Traffic is avoided only when it is in this car's lane. Lane 0 moves to lane
                    // 1, the last lane moves inward, and a middle lane picks either neighbour with
                    // a coin flip.
                    if (trafficVehicle != null && trafficVehicle.lane == _currentLane)
                    {
                        if (trafficVehicle.lane == 0)
                        {
                            SetCurrentLane(Mathf.Min(CurrentAiSpline.Lanes.Length - 1, trafficVehicle.lane + 1));
                        }
                        else if (trafficVehicle.lane == CurrentAiSpline.Lanes.Length - 1)
                        {
                            SetCurrentLane(Mathf.Max(0, trafficVehicle.lane - 1));
                        }
                        else
                        {
                            SetCurrentLane(Random.Range(0.0f, 1.0f) > 0.5f ? Mathf.Min( CurrentAiSpline.Lanes.Length - 1, _currentLane + 1 ) : Mathf.Max(0, trafficVehicle.lane - 1));
                        }

                        return;
                    }
                }
            }

            if (AvoidObstacles)
            {
                GameObject seenObstacle = null;

                if (leftSensor.Colliding)
                {
                    seenObstacle = _aiSensors[0].GetClosestCollidingObject(AiSensor.COLLIDING_OBJECT_TYPE.OBSTACLE);
                }
                else if (rightSensor.Colliding)
                {
                    seenObstacle = _aiSensors[1].GetClosestCollidingObject(AiSensor.COLLIDING_OBJECT_TYPE.OBSTACLE);
                }

                if (seenObstacle != null)
                {
                    // Uses the same sideways rule as for vehicles: negative local x lowers the
                    // lane index, and anything else raises it within bounds.
                    float positionDifference = transform.InverseTransformPoint(seenObstacle.transform.position).x;

                    if (positionDifference < 0)
                    {
                        SetCurrentLane(Mathf.Max(0, _currentLane - 1));
                        return;
                    }
                    else
                    {
                        SetCurrentLane(Mathf.Min(_currentLane + 1, _aiSpline.Lanes.Length - 1));
                        return;
                    }
                }
            }
        }
    }

	/// <summary>
	/// Unsubscribes so the collision controller's event no longer holds this driver or calls into
	/// it after it is destroyed.
	/// </summary>
	public void OnDestroy()
    {
        if (_collisionController != null)
        {
            _collisionController.OnCollideWithOpponentCar -= OnCollideWithOpponentCar;
        }
    }
}
