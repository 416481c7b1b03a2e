/*
 * Moves a drift-race car along the track spline every frame and turns touch steering into a drift
 * angle and a sideways offset, which then set the car's speed cap, skid audio and spin-outs. Start
 * finds the spline, drift spline and engine, hooks up the spline and touch callbacks, and works
 * out the per-car tuning. Update then runs UpdateDriftLikeACar. That method first advances a
 * separate target marker (UpdateTargetTime), then steps the car's spline time by the engine
 * distance, and, once the race is running, calls UpdatePlayerDriftLikeACar, a fixed pipeline of
 * per-frame steps. The resulting _driftAngle and XOffset are written to the DriftPivot transform,
 * and the wheel turn and body roll follow them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DriftAiDriver : AiDriver
{
	/// <summary>
	/// How the drift angle compares with the smoothed target angle. DetermineDriftState assigns
	/// most values; SPINNING_OUT is entered through SetupSpinOut and left by SpinOut.
	/// </summary>
	public enum DRIFT_STATE
	{
		UNDERSTEER,
		UNDERSTEER_SAFE,
		PERFECT,
		OVERSTEER_SAFE,
		OVERSTEER,
		BRAKING,
		SPINNING_OUT,
		CROOKED
	}

	public enum DriftState
	{
		APPROACHING,
		READY,
		DRIFTING,
		EXITING
	}

	/// <summary>
	/// Bucket of XOffset chosen by UpdateXOffsetInfo: above 0.5 is RIGHT, above 0.1 CENTER_RIGHT,
	/// above -0.1 CENTER, above -0.5 CENTER_LEFT, and anything lower is LEFT.
	/// </summary>
	public enum SIDE_OF_SPLINE
	{
		LEFT,
		CENTER_LEFT,
		CENTER,
		CENTER_RIGHT,
		RIGHT
	}

	/// <summary>
	/// Corner direction taken from the sign of the smoothed target angle in SetDriftCornerStatus;
	/// magnitudes under the straightaway threshold count as STRAIGHTAWAY.
	/// </summary>
	public enum DRIFT_ANGLE_STATUS
	{
		STRAIGHTAWAY,
		LEFT,
		RIGHT
	}

	/// <summary>
	/// Screen side held this frame. The touch callbacks set it and LateUpdate puts it back to NONE.
	/// </summary>
	public enum INPUT_STATE
	{
		NONE,
		LEFT,
		RIGHT
	}

	/// <summary>
	/// Start-up sequence for seating the model on the spline. The first full frame moves NONE to
	/// ANCHOR_UPDATED, the next frame moves it to SUSPENSION_UPDATING, and frames in that state
	/// only sample the height gap. Once the race is STARTED, the offset is added to the model and
	/// the state becomes UPDATE_SUSPENSION_DISABLED. If the race starts while still in NONE, the
	/// offset added is zero.
	/// </summary>
	private enum DriftCarPositioningState
	{
		NONE,
		ANCHOR_UPDATED,
		SUSPENSION_UPDATING,
		UPDATE_SUSPENSION_DISABLED
	}

	private DriftAiDriver.DriftCarPositioningState _driftCarPositioningState;

	private CarVisuals _carVisuals;

	public AiRubberBand _aiRubberBand;

	private float _currentSpeed;

	private float _lastWheelAngle;

	private float _driftAngle;

	private float _absDriftDiff;

	private float _max_x_offset_to_use;

	private DriftSpline _driftSpline;

	private GameObject _modelGameObj;

	private float _steeringWheelAngle;

	private bool _actionsInitialized;

	/// <summary>
	/// Half the car length expressed in spline time (HalfCarLength / SplineLength). It is added to
	/// the ranked curve value so the target marker sits half a car ahead.
	/// </summary>
	private float _halfCarOffset;

	/// <summary>
	/// Cached on first read by DriftPerfectAngleThreshold; zero means not yet computed.
	/// </summary>
	private float _driftPerfectAngleThreshold;

	/// <summary>
	/// Cached on first read by MaxSpeed_Straightaway. MaxSpeed_Drift and MinSpeed read this field
	/// directly, so they return zero until that getter has run.
	/// </summary>
	private float _maxSpeedStraightaway;

	private bool _onRamp;

	/// <summary>
	/// Index of the next ramp to watch. Ramps are handled strictly in list order.
	/// </summary>
	private int _rampIndex;

	/// <summary>
	/// True while ramps remain to be checked; set in Start when the drift spline has ramps.
	/// </summary>
	private bool _testForRamp;

	private float _momentum;

	private float _touchSteerAngle;

	/// <summary>
	/// Smoothed per-frame change applied to XOffset, so reversals in direction ramp in rather than
	/// snap.
	/// </summary>
	private float _lastOffsetChange;

	private bool _opponentHasFinished;

	/// <summary>
	/// Distance covered by the target marker, in spline length units.
	/// </summary>
	private float _targetCumulativeDistance;

	/// <summary>
	/// Spline time of the target marker. UpdateTargetTime stops advancing it once it equals exactly
	/// 1.
	/// </summary>
	private float _currentTargetTime;

	private float _cumulativeDistance;

	/// <summary>
	/// Speed cap compared against EngineSpeed * 3.6. SetMaxSpeedAndFeedbackTimer or SpinOut
	/// rewrites it every frame, and the cap is raised by 30 while NOS is in use.
	/// </summary>
	private float _currentMaxSpeed = 140f;

	private bool _approachingDrift = true;

	private DriftAiDriver.DriftState _driftState;

	private DriftSpline.DIRECTION _nextCornerDirection = DriftSpline.DIRECTION.RIGHT;

	private Vector3 _driftPivotOffset = Vector3.zero;

	public DriftAiDriver.DRIFT_ANGLE_STATUS _currentDriftAngleStatus;

	/// <summary>
	/// Vertical gap between the car root and the spline, sampled while in SUSPENSION_UPDATING and
	/// added once to the model position when the race starts.
	/// </summary>
	private Vector3 _suspensionOffset = Vector3.zero;

	/// <summary>
	/// Steering-rate scale from front weight distribution, set in Start and used in
	/// SetDriftAngleFromSteeringWheel.
	/// </summary>
	private float _weightSensitivityMult = 1f;

	private RankedRaceDriver _rankedRaceDriver;

	private bool _isGhost;

	private float _targetLeftClampAngle;

	private float _targetRightClampAngle;

	/// <summary>
	/// Corner score from 0 to 1, the average of angle quality and offset quality. It is only
	/// updated inside corners.
	/// </summary>
	private float _currentQuality = 1f;

	public DriftAiDriver.DRIFT_STATE _currentDriftState = DriftAiDriver.DRIFT_STATE.PERFECT;

	public DriftAiDriver.SIDE_OF_SPLINE _currentSideOfSpline = DriftAiDriver.SIDE_OF_SPLINE.CENTER;

	public float brakeTurnAngleMultiplier = 20f;

	public DriftAiDriver.INPUT_STATE _inputState;

	private float _desiredAngle;

	private float _targetDriftAngle;

	private float _desiredAngleAggressiveness = 5f;

	/// <summary>
	/// Replaced in Start by the race's first objective time when one exists.
	/// </summary>
	private float _targetFinishTime = GameplayTuning.Instance.DRIFT_DEFAULT_TARGET_TIME;

	/// <summary>
	/// Main lane length divided by the target finish time; the non-ranked target marker moves at
	/// this constant rate.
	/// </summary>
	private float _targetAverageSpeed = 1f;

	private float _targetAverageSplineTimeIncrement = 0.01f;

	private float[] _turnAngles;

	private float _currentXOffset;

	private float _lastXOffset;

	private float _lastXOffsetDelta;

	private float _absXOffset;

	private float _xOffsetDirection;

	private Vector3 _currentTargetPosition = Vector3.zero;

	private Vector3 _currentTargetForward = Vector3.forward;

	private float _screenWidth;

	private float _startingXPos;

	private float _previous_max_x_offset_to_use;

	private float _turnMultiplier = 1f;

	private float _speedAtEndOfBraking = 10f;

	private int _spinOutDirection = 1;

	private float _spinOutTimer;

	private float _startingSpinOutSpeed;

	private float _startingSpinOutDirection;

	private float _startingSpinOutWheelAngle;

	private float _driftFeedbackTimer = 1.5f;

	private float _startingBrakeXOffset;

	private float _spinOutWheelAngle;

	private float _brakeTimer;

	private float _startingBrakeSpeed;

	private float _lastMomentum;

	/// <summary>
	/// Re-armed by OnDriftWarnPlayer and cleared by touching while a corner is active. While it is
	/// true, the corner offset slides at full speed and UNDERSTEER cannot start a spin-out.
	/// </summary>
	private bool _driftCornerNoInputYet = true;

	/// <summary>
	/// Re-armed by OnDriftWarnPlayer and cleared by any touch. A spin-out also needs this to be
	/// false.
	/// </summary>
	private bool _driftApproachNoInputYet = true;

	private Vector3 _lastPosition = Vector3.zero;

	private float _currentCornerProgress;

	/// <summary>
	/// When true, the traction modifier is skipped, so the car moves by raw engine distance.
	/// </summary>
	private bool _useRankedRaceDriverSpeed;

	private AnimationCurve _rankedRaceAnimationCurve;

	private int _currentIndex;

	/// <summary>
	/// Opponent time rows for ranked races; null means the ranked target path is skipped.
	/// </summary>
	private List<float[]> _data;

	/// <summary>
	/// Spline time per second of the ranked target marker. After the curve ends, it is reused to
	/// extrapolate.
	/// </summary>
	private float _splineTimeIncrementPerSecond;

	/// <summary>
	/// AI skid volume fades linearly from full at 10 units from the camera to silent at 100.
	/// </summary>
	private float distanceForMinimumAIDriftVolume = 100f;

	private float distanceForMaximumAIDriftVolume = 10f;

	public bool ApproachingDrift
	{
		get
		{
			return this._approachingDrift;
		}
	}

	public DriftSpline DriftSpline
	{
		get
		{
			return this._driftSpline;
		}
	}

	public Vector3 SuspensionOffset
	{
		get
		{
			return this._suspensionOffset;
		}
	}

	public bool OnRamp
	{
		get
		{
			return this._onRamp;
		}
	}

	public float CurrentQuality
	{
		get
		{
			return this._currentQuality;
		}
	}

	public float TargetAverageSpeed
	{
		get
		{
			return this._targetAverageSpeed;
		}
	}

	public float TargetCumulativeDistance
	{
		get
		{
			return this._targetCumulativeDistance;
		}
	}

	public float CurrentTargetTime
	{
		get
		{
			return this._currentTargetTime;
		}
	}

	public Vector3 CurrentTargetPosition
	{
		get
		{
			return this._currentTargetPosition;
		}
	}

	public Vector3 CurrentTargetForward
	{
		get
		{
			return this._currentTargetForward;
		}
	}

	public float CumulativeDistance
	{
		get
		{
			return this._cumulativeDistance;
		}
	}

	public DriftAiDriver.DriftState CurrentDriftState
	{
		get
		{
			return this._driftState;
		}
	}

	public float SteeringWheelAngle
	{
		get
		{
			return this._steeringWheelAngle;
		}
		set
		{
			this._steeringWheelAngle = value;
		}
	}

	public float DesiredAngle
	{
		get
		{
			return this._desiredAngle;
		}
	}

	public float TargetDriftAngle
	{
		get
		{
			return this._targetDriftAngle;
		}
	}

	public float XOffset
	{
		get
		{
			return this._currentXOffset;
		}
		// The clamp to the maximum offset only applies when the debug flag is on; otherwise any
		// value is stored.
		set
		{
			if (DebugSettings.DriftControlLikeACar)
			{
				this._currentXOffset = Mathf.Clamp(value, -GameplayTuning.Instance.DRIFT_MAXIMUM_X_OFFSET, GameplayTuning.Instance.DRIFT_MAXIMUM_X_OFFSET);
			}
			else
			{
				this._currentXOffset = value;
			}
		}
	}

	public float CurrentCornerProgress
	{
		get
		{
			return this._currentCornerProgress;
		}
	}

	public bool UseRankedRaceDriverSpeed
	{
		set
		{
			this._useRankedRaceDriverSpeed = value;
		}
	}

	/// <summary>
	/// Destroys the component when there is no TrackGenerator. Each later missing dependency logs
	/// an error and returns, leaving the rest of setup undone. For example, without a CarEngine the
	/// touch callbacks are never registered and _actionsInitialized stays false.
	/// </summary>
	public override void Start()
	{
		if (TrackGenerator.Instance == null)
		{
			UnityEngine.Object.Destroy(this);
			return;
		}
		this._modelGameObj = EB.Util.GetObjectExactMatch(base.gameObject, "Model");
		this._driftPivot = EB.Util.GetObjectExactMatch(base.gameObject, "DriftPivot").transform;
		if (this._modelGameObj == null)
		{
			EB.Debug.LogError("COULD NOT FIND MODEL", new object[0]);
			return;
		}
		GameObject objectExactMatch = EB.Util.GetObjectExactMatch(base.gameObject, "WheelColliders");
		// The wheel colliders are reparented under the model so they follow it when the model is
		// shifted by the suspension offset.
		objectExactMatch.transform.parent = this._modelGameObj.transform;
		// The human uses lane 1. The AI uses lane 0 and also picks up its AiRubberBand.
		if (!this._isAI)
		{
			this._currentLane = 1;
		}
		else
		{
			this._currentLane = 0;
			this._aiRubberBand = base.gameObject.GetComponent<AiRubberBand>();
		}
		base.Start();
		this._aiSpline = TrackGenerator.Instance.Spline;
		if (this._aiSpline == null)
		{
			EB.Debug.LogError("COULD NOT FIND AISPLINE", new object[0]);
		}
		else
		{
			this._halfCarOffset = this._playerController.HalfCarLength / this._aiSpline.SplineLength;
			this._driftSpline = this._aiSpline.GetComponent<DriftSpline>();
			if (this._driftSpline == null)
			{
				EB.Debug.LogError("COULD NOT FIND DRIFTSPLINE ON AISPLINE", new object[0]);
			}
			else
			{
				this._driftSpline.OnPlayerDriftEnter += new EB.Action(this.OnPlayerDriftEnter);
				this._driftSpline.OnPlayerDriftExit += new EB.Action(this.OnPlayerDriftExit);
				this._driftSpline.OnDriftWarnPlayer += new EB.Action<float, DriftSpline.DIRECTION, float>(this.OnDriftWarnPlayer);
				this._driftSpline.Initialize();
				// Ramp tracking is only switched on when the drift spline lists at least one ramp.
				if (this._driftSpline._ramps != null && this._driftSpline._ramps.Count > 0)
				{
					this._testForRamp = true;
				}
				RaceManager.Instance.SetSimulateFlag(true, this._isAI);
				this._carEngine = base.gameObject.GetComponent<CarEngine>();
				if (this._carEngine == null)
				{
					EB.Debug.LogError("COULD NOT FIND CARENGINE", new object[0]);
				}
				else
				{
					TouchController.Instance.HoldDownLeftSide += new EB.Action(this.HoldDownLeftSide);
					TouchController.Instance.HoldDownRightSide += new EB.Action(this.HoldDownRightSide);
					this._actionsInitialized = true;
					if (this._driftPivot != null)
					{
						this._driftPivotOffset = Vector3.Scale(EB.Util.GetObjectExactMatch(base.gameObject, "DriftPivot").transform.localPosition, new Vector3(1f, 0f, 1f));
					}
					// Maps front weight distribution linearly onto 0 to 1 between the two tuning
					// points, clamped. With FOR_MAX 0.5, FOR_MIN 0.6 and a front share of 0.55,
					// the factor is 0.5, so the multiplier lands halfway between the MAX and MIN
					// values.
					float weightFactor = Mathf.Clamp01((this._carEngine.CarWeight.FrontWeightDistribution - GameplayTuning.Instance.DRIFT_WEIGHT_DIST_FOR_MAX) / (GameplayTuning.Instance.DRIFT_WEIGHT_DIST_FOR_MIN - GameplayTuning.Instance.DRIFT_WEIGHT_DIST_FOR_MAX));
					this._weightSensitivityMult = GameplayTuning.Instance.DRIFT_WEIGHT_SENSITIVITY_MULTIPLIER_MAX + weightFactor * (GameplayTuning.Instance.DRIFT_WEIGHT_SENSITIVITY_MULTIPLIER_MIN - GameplayTuning.Instance.DRIFT_WEIGHT_SENSITIVITY_MULTIPLIER_MAX);
					// Reading DriftPerfectAngleThreshold in this log also computes and caches it.
					EB.Debug.Log(string.Concat(new object[]
					{
						base.name,
						" --- Weight Sensitivity Multiplier: ",
						this._weightSensitivityMult,
						" --- Perfect Angle Threshold: ",
						this.DriftPerfectAngleThreshold
					}), new object[0]);
					// The first objective entry is the target finish time. If the list is missing
					// or empty, the tuning default stays in place.
					if (RaceManager.Instance.RaceData.ObjectiveList != null)
					{
						if (RaceManager.Instance.RaceData.ObjectiveList.Count > 0)
						{
							this._targetFinishTime = RaceManager.Instance.RaceData.ObjectiveList[0];
						}
						else
						{
							EB.Debug.LogWarning("This Race needs an objective time added to the RaceDB!", new object[0]);
						}
					}
					else
					{
						EB.Debug.LogWarning("This Race needs an objective time added to the RaceDB!", new object[0]);
					}
					// For example, a 1200-unit main lane with a 60-second target gives 20 units
					// per second for the non-ranked marker.
					this._targetAverageSpeed = this._aiSpline.MainLane.Length / this._targetFinishTime;
					// PVP and crew battles follow an opponent time curve instead of the constant
					// average speed.
					if (RaceManager.Instance.RaceData.RaceCategory == RaceDB.RACE_CATEGORY.PVP || RaceManager.Instance.RaceData.RaceCategory == RaceDB.RACE_CATEGORY.CREW_BATTLE)
					{
						this.InitializeRankedRace();
					}
					EB.Debug.Log(string.Concat(new object[]
					{
						"Target Time: ",
						this._targetFinishTime,
						" --- Spline Length: ",
						this._aiSpline.MainLane.Length,
						" --- Speed in m/s: ",
						this._targetAverageSpeed
					}), new object[0]);
					this._screenWidth = (float)Screen.width;
					this._opponentHasFinished = false;
				}
			}
		}
	}

	/// <summary>
	/// Fires ahead of a corner. It re-arms both no-input flags, so a spin-out needs fresh touch
	/// input both during this approach and inside the corner.
	/// </summary>
	private void OnDriftWarnPlayer(float angle, DriftSpline.DIRECTION dir, float progress)
	{
		this._approachingDrift = true;
		this._driftCornerNoInputYet = true;
		this._driftApproachNoInputYet = true;
		this._nextCornerDirection = dir;
	}

	private void OnPlayerDriftEnter()
	{
	}

	private void OnPlayerDriftExit()
	{
		this._approachingDrift = false;
	}

	/// <summary>
	/// Places the car just before the finish: the AI 20 units back and the human 5 units back, so
	/// the human arrives first. JumpToLose swaps the distances. With a SplineLength of 2000, 20
	/// units is 0.01 of spline time.
	/// </summary>
	public override void JumpToWin()
	{
		if (this._isAI)
		{
			this._currentSplineTime = RaceManager.Instance.FinishSplineTime - 20f / this._aiSpline.SplineLength;
		}
		else
		{
			this._currentSplineTime = RaceManager.Instance.FinishSplineTime - 5f / this._aiSpline.SplineLength;
		}
	}

	public override void JumpToLose()
	{
		if (this._isAI)
		{
			this._currentSplineTime = RaceManager.Instance.FinishSplineTime - 5f / this._aiSpline.SplineLength;
		}
		else
		{
			this._currentSplineTime = RaceManager.Instance.FinishSplineTime - 20f / this._aiSpline.SplineLength;
		}
	}

	/// <summary>
	/// Returns the drift spline's perfect angle at the given time. If the drift spline is missing,
	/// it adds and sets one up on the spline object and returns 0 for this call only.
	/// </summary>
	private float GetTurnAngleAtTime(float time)
	{
		if (this._driftSpline != null)
		{
			float perfectDriftAngleAtTime = this._driftSpline.GetPerfectDriftAngleAtTime(time);
			return perfectDriftAngleAtTime;
		}
		EB.Debug.LogError("No DriftSpline on AiSpline! Add one offline and hit the 'Update' button!", new object[0]);
		this._driftSpline = this._aiSpline.gameObject.AddComponent<DriftSpline>();
		this._driftSpline.SetupDriftSpline();
		return 0f;
	}

	/// <summary>
	/// Unsubscribes only if Start got far enough to subscribe. A new delegate wrapping the same
	/// target and method compares equal, so the removal works.
	/// </summary>
	public void OnDestroy()
	{
		base.StopAllCoroutines();
		if (this._actionsInitialized)
		{
			TouchController.Instance.HoldDownLeftSide -= new EB.Action(this.HoldDownLeftSide);
			TouchController.Instance.HoldDownRightSide -= new EB.Action(this.HoldDownRightSide);
		}
	}

	/// <summary>
	/// Holds still until the local launch controller has launched. If there is no launch
	/// controller, driving starts straight away.
	/// </summary>
	public override void Update()
	{
		if (RaceManager.Instance.LocalLaunchController != null && !RaceManager.Instance.LocalLaunchController.Launched)
		{
			return;
		}
		this.UpdateDriftLikeACar();
	}

	private void UpdateDriftLikeACar()
	{
		// Skipping paused or zero-delta frames also keeps the per-second rate in UpdateTargetTime,
		// which divides by Time.deltaTime, finite.
		if (Time.timeScale == 0f || Time.deltaTime == 0f)
		{
			return;
		}
		if (this._playerController == null)
		{
			return;
		}
		// After finishing, the pivot is recentred and straightened, the throttle is cut, and the
		// car stops moving along the spline.
		if (this._playerController.RaceState == RaceManager.RACE_STATE.FINISHED)
		{
			this._driftPivot.transform.localPosition = new Vector3(0f, this._driftPivot.transform.localPosition.y, this._driftPivot.transform.localPosition.z);
			this._driftPivot.transform.localEulerAngles = Vector3.zero;
			this._carEngine.Throttle = 0f;
			return;
		}
		if (this._aiSpline == null)
		{
			return;
		}
		this.UpdateTargetTime();
		base.Update();
		if (this._testForRamp)
		{
			this.UpdateRampStatus();
		}
		// Corner progress is refreshed every frame, even before the race starts.
		this._currentCornerProgress = this._driftSpline.GetCornerProgress(this._currentSplineTime);
		if (RaceManager.Instance.RaceState != RaceManager.RACE_STATE.NOT_STARTED)
		{
			this.UpdatePlayerDriftLikeACar();
		}
		float engineSpeed = this._carEngine.EngineSpeed;
		float frameDistance = engineSpeed * Time.deltaTime;
		float speedCap = (!this._carEngine.CarNOS.UsingNOS) ? this._currentMaxSpeed : (this._currentMaxSpeed + 30f);
		// Above the cap the car brakes by BrakeAmount; at or under the cap any brake is released.
		if (engineSpeed * 3.6f > speedCap)
		{
			this._carEngine.Brake(this.BrakeAmount, CarEngine.BRAKE_TYPE.ALL, true);
		}
		else
		{
			this._carEngine.Brake(0f, CarEngine.BRAKE_TYPE.ALL, true);
		}
		float travelled = 0f;
		if (!RaceManager.Instance.RaceNotStarted && this._aiSpline.SplineLength > 0f)
		{
			float tractionDistance = frameDistance * ((!this._useRankedRaceDriverSpeed) ? this._carEngine.SimulateTractionModifier : 1f);
			if (tractionDistance > 0f)
			{
				// Two-pass step. It converts the distance to spline time, measures how far the car
				// actually moves in world space, then divides the step by that ratio. For example,
				// if 2 units maps to 0.001 but moves 2.5, the ratio is 1.25 and the step becomes
				// 0.0008, about 2 units.
				float timeStep = this._aiSpline.DistanceToTime(tractionDistance);
				float nextSplineTime = this._currentSplineTime + timeStep;
				Vector3 currentPosition = base.transform.position;
				Vector3 nextPosition = this._aiSpline.GetPosition(nextSplineTime);
				travelled = (nextPosition - currentPosition).magnitude;
				float overshootRatio = travelled / tractionDistance;
				nextSplineTime = this._currentSplineTime + timeStep / overshootRatio;
				nextPosition = this._aiSpline.GetPosition(nextSplineTime);
				travelled = (nextPosition - currentPosition).magnitude;
				// Cumulative distance adds the measured world distance, not the requested one.
				this._cumulativeDistance += travelled;
				this._currentSplineTime = nextSplineTime;
			}
			this._actualSplineTime = this._currentSplineTime;
		}
		// Positioning state machine; see DriftCarPositioningState. The early returns skip
		// repositioning, so in the sampling frames the root keeps its own height.
		if (this._driftCarPositioningState != DriftAiDriver.DriftCarPositioningState.UPDATE_SUSPENSION_DISABLED && RaceManager.Instance.RaceState == RaceManager.RACE_STATE.STARTED)
		{
			this._modelGameObj.transform.position += this._suspensionOffset;
			this._driftCarPositioningState = DriftAiDriver.DriftCarPositioningState.UPDATE_SUSPENSION_DISABLED;
		}
		else if (this._driftCarPositioningState == DriftAiDriver.DriftCarPositioningState.ANCHOR_UPDATED)
		{
			this._driftCarPositioningState = DriftAiDriver.DriftCarPositioningState.SUSPENSION_UPDATING;
			return;
		}
		Vector3 splinePosition = this._aiSpline.GetPosition(this._currentSplineTime);
		Vector3 forward = this._aiSpline.GetForward(this._currentSplineTime);
		if (this._driftCarPositioningState == DriftAiDriver.DriftCarPositioningState.SUSPENSION_UPDATING)
		{
			this._suspensionOffset = new Vector3(0f, base.transform.position.y - splinePosition.y, 0f);
			return;
		}
		// The root sits exactly on the spline. Its forward eases toward the spline forward at 8
		// per second rather than snapping.
		base.transform.position = splinePosition;
		base.transform.forward = Vector3.Lerp(base.transform.forward, forward, Time.deltaTime * 8f);
		// For the first two seconds of race time, pitch and roll are zeroed.
		if (this._playerController.TotalRaceTime < 2f)
		{
			base.transform.eulerAngles = new Vector3(0f, base.transform.eulerAngles.y, 0f);
		}
		this._driftPivot.localPosition = new Vector3(this.XOffset, this._driftPivot.localPosition.y, this._driftPivot.localPosition.z);
		this._driftPivot.localRotation = Quaternion.Euler(0f, this._driftAngle, 0f);
		// Roll is 2 × angle / clamp angle, limited by the upgraded maximum roll. With a clamp of
		// 45 and a drift of 30 it is 1.33 before that limit.
		this._carEngine.RollExaggerationAmount = Mathf.Clamp(2f * this._driftAngle / GameplayTuning.Instance.DRIFT_CLAMP_ANGLE, -this._carEngine.CarWeight.UpgradedMaxRollWeightShiftAngle, this._carEngine.CarWeight.UpgradedMaxRollWeightShiftAngle);
		// The front wheels ease toward a counter-steer of 75% of the drift angle: a drift of 20
		// targets -15.
		float angle = Mathf.Lerp(this._lastWheelAngle, -this._driftAngle * 0.75f, Time.deltaTime * 4f);
		// During a human spin-out, SpinOut sets the wheel angle instead.
		if (!this._isAI && this._currentDriftState == DriftAiDriver.DRIFT_STATE.SPINNING_OUT)
		{
			angle = this._spinOutWheelAngle;
		}
		this._carEngine.TurnFrontWheels(angle, angle);
		this._lastWheelAngle = angle;
		if (this._driftCarPositioningState == DriftAiDriver.DriftCarPositioningState.NONE)
		{
			this._driftCarPositioningState = DriftAiDriver.DriftCarPositioningState.ANCHOR_UPDATED;
		}
		this.UpdateDriftAudio();
		this._actualSplineTimePosition = splinePosition;
		this._actualSplineTimeForward = forward;
		this._lastPosition = base.transform.position;
	}

	/// <summary>
	/// Loads the opponent times and curve. The first rate is the launch time increment divided by
	/// the first value of the first row. With no data, the ranked path in UpdateTargetTime stays
	/// off.
	/// </summary>
	private void InitializeRankedRace()
	{
		this._data = RankedRacesManager.Instance.OpponentTimes;
		this._rankedRaceAnimationCurve = RankedRacesManager.Instance.RankedRaceDataCurve;
		if (this._data == null)
		{
			return;
		}
		this._splineTimeIncrementPerSecond = this._playerController.RankedRaceTimeIncrementLaunch / this._data[0][0];
	}

	private void UpdateTargetTime()
	{
		// Once the marker reaches exactly 1 it stays there. The non-ranked branch clamps to 1, so
		// it can land on that value.
		if (this._currentTargetTime == 1f)
		{
			return;
		}
		if (!RaceManager.Instance.RaceNotStarted)
		{
			float frameDistance = 0f;
			// While race time is inside the curve's last key, the marker follows the curve plus
			// half a car, and the rate is derived from the frame delta. After that it extrapolates
			// at the last rate.
			if ((RaceManager.Instance.RaceData.RaceCategory == RaceDB.RACE_CATEGORY.PVP || RaceManager.Instance.RaceData.RaceCategory == RaceDB.RACE_CATEGORY.CREW_BATTLE) && this._data != null)
			{
				if (this._playerController.TotalRaceTimeFromUpdate < this._rankedRaceAnimationCurve.keys[this._rankedRaceAnimationCurve.keys.Length - 1].time)
				{
					float curveTargetTime = this._rankedRaceAnimationCurve.Evaluate(this._playerController.TotalRaceTimeFromUpdate);
					curveTargetTime += this._halfCarOffset;
					this._splineTimeIncrementPerSecond = (curveTargetTime - this._currentTargetTime) / Time.deltaTime;
					this._currentTargetTime = curveTargetTime;
				}
				else
				{
					this._currentTargetTime += this._splineTimeIncrementPerSecond * Time.deltaTime;
				}
				// Position and forward are refreshed only while the marker moves forward.
				if (this._splineTimeIncrementPerSecond > 0f)
				{
					this._currentTargetPosition = this._aiSpline.GetPosition(this._currentTargetTime);
					this._currentTargetForward = this._aiSpline.GetForward(this._currentTargetTime);
				}
				this._targetCumulativeDistance += this._splineTimeIncrementPerSecond * Time.deltaTime * this._mainSpline.SplineLength;
			}
			else
			{
				// The non-ranked marker moves at the constant average speed, with the same
				// distance rescale the car uses, clamped to the 0 to 1 range.
				frameDistance = this._targetAverageSpeed * Time.deltaTime;
				if (frameDistance > 0f)
				{
					float timeStep = this._aiSpline.DistanceToTime(frameDistance);
					float nextTargetTime = this._currentTargetTime + timeStep;
					Vector3 currentPosition = this._aiSpline.GetPosition(this._currentTargetTime);
					Vector3 nextPosition = this._aiSpline.GetPosition(nextTargetTime);
					float travelled = (nextPosition - currentPosition).magnitude;
					float overshootRatio = travelled / frameDistance;
					nextTargetTime = this._currentTargetTime + timeStep / overshootRatio;
					this._currentTargetTime = Mathf.Clamp01(nextTargetTime);
					this._currentTargetPosition = this._aiSpline.GetPosition(this._currentTargetTime);
					this._currentTargetForward = this._aiSpline.GetForward(this._currentTargetTime);
				}
				this._targetCumulativeDistance += frameDistance;
			}
			// The opponent finish is logged only once, the first time the marker passes the finish
			// time.
			if (this._currentTargetTime > RaceManager.Instance.FinishSplineTime && !this._opponentHasFinished)
			{
				this._opponentHasFinished = true;
				EB.Debug.Log("Opponent finished race at time: " + this._playerController.TotalRaceTimeFromUpdate, new object[0]);
			}
		}
	}

	/// <summary>
	/// Only the current ramp is checked. The car is marked on the ramp after its entry time and off
	/// after its exit time, then the index moves on. Testing stops after the last ramp.
	/// </summary>
	private void UpdateRampStatus()
	{
		if (!this._onRamp)
		{
			if (this._currentSplineTime > this._driftSpline._ramps[this._rampIndex]._entryTime)
			{
				this._onRamp = true;
			}
		}
		else if (this._currentSplineTime > this._driftSpline._ramps[this._rampIndex]._exitTime)
		{
			this._onRamp = false;
			this._rampIndex++;
			if (this._rampIndex >= this._driftSpline._ramps.Count)
			{
				this._testForRamp = false;
			}
		}
	}

	/// <summary>
	/// Sets the skid loop from the drift state. States not listed leave the current loop playing.
	/// </summary>
	private void UpdateDriftAudio()
	{
		if (this._carEngine == null || this._carEngine.CarAudio == null)
		{
			return;
		}
		float skidVolume = 1f;
		// AI volume falls linearly with camera distance. At 55 units it is 1 - 45/90 = 0.5; under
		// 10 it is full and past 100 it is silent.
		if (this._isAI)
		{
			float cameraDistance = (base.transform.position - RaceManager.Instance.CameraManager.transform.position).magnitude;
			skidVolume = Mathf.Clamp01(1f - (cameraDistance - this.distanceForMaximumAIDriftVolume) / (this.distanceForMinimumAIDriftVolume - this.distanceForMaximumAIDriftVolume));
		}
		switch (this._currentDriftAngleStatus)
		{
		case DriftAiDriver.DRIFT_ANGLE_STATUS.STRAIGHTAWAY:
			switch (this._currentDriftState)
			{
			case DriftAiDriver.DRIFT_STATE.PERFECT:
				this._carEngine.CarAudio.SetDriftSkidType(CarAudio.LoopingAudioType.kDriftPerfect, skidVolume, true);
				break;
			case DriftAiDriver.DRIFT_STATE.CROOKED:
				this._carEngine.CarAudio.SetDriftSkidType(CarAudio.LoopingAudioType.kDriftBad, skidVolume, false);
				break;
			}
			break;
		case DriftAiDriver.DRIFT_ANGLE_STATUS.LEFT:
		case DriftAiDriver.DRIFT_ANGLE_STATUS.RIGHT:
			switch (this._currentDriftState)
			{
			case DriftAiDriver.DRIFT_STATE.PERFECT:
				this._carEngine.CarAudio.SetDriftSkidType(CarAudio.LoopingAudioType.kDriftPerfect, skidVolume, false);
				break;
			case DriftAiDriver.DRIFT_STATE.OVERSTEER_SAFE:
				this._carEngine.CarAudio.SetDriftSkidType(CarAudio.LoopingAudioType.kDriftGood, skidVolume, false);
				break;
			case DriftAiDriver.DRIFT_STATE.OVERSTEER:
				this._carEngine.CarAudio.SetDriftSkidType(CarAudio.LoopingAudioType.kDriftBad, skidVolume, false);
				break;
			case DriftAiDriver.DRIFT_STATE.UNDERSTEER_SAFE:
				this._carEngine.CarAudio.SetDriftSkidType(CarAudio.LoopingAudioType.kDriftBarely, skidVolume, false);
				break;
			// UNDERSTEER starts a spin-out only after touch input in both the approach and the
			// corner. This runs after the state pipeline, so the spin begins on the next frame's
			// update.
			case DriftAiDriver.DRIFT_STATE.UNDERSTEER:
				if (!this._driftCornerNoInputYet && !this._driftApproachNoInputYet)
				{
					this.SetupSpinOut();
				}
				break;
			}
			break;
		}
	}

	/// <summary>
	/// Records the starting speed and angle for SpinOut's easing. Mathf.Sign returns 1 for zero, so
	/// a zero angle spins positive. The camera director is turned on to look at the car from a
	/// point 20 units ahead on the spline and 3 up.
	/// </summary>
	private void SetupSpinOut()
	{
		this._currentDriftState = DriftAiDriver.DRIFT_STATE.SPINNING_OUT;
		this._spinOutDirection = (int)Mathf.Sign(this._driftAngle);
		this._startingSpinOutSpeed = this._currentMaxSpeed;
		this._startingSpinOutDirection = this._driftAngle;
		this._startingSpinOutWheelAngle = this._driftAngle;
		this._driftFeedbackTimer = 0f;
		this._spinOutTimer = 0f;
		DirectorInformation.LookAtObject = base.gameObject;
		DirectorInformation.LookAtEnabled = true;
		RaceManager.Instance.CameraManager.OnDirectorControl(false);
		RaceManager.Instance.CameraManager.transform.position = this._aiSpline.GetPosition(this._currentSplineTime + 20f / this._aiSpline.SplineLength, this._currentLane) + Vector3.up * 3f;
	}

	/// <summary>
	/// Does nothing before launch, without auto-shift, or while skidding. At speeds below 4 it
	/// forces first gear.
	/// </summary>
	public override void ShiftIfNeeded()
	{
		if (!this.AutoShift || !this._launchController.Launched)
		{
			return;
		}
		if (this._launchController.Skidding)
		{
			return;
		}
		if (this._carEngine.EngineSpeed < 4f)
		{
			this._carEngine.CarGear.Gear = 1;
		}
		float shiftRpm = this._carEngine.PerfectShiftRPM;
		// A zero perfect-shift RPM falls back to the red zone.
		if (shiftRpm == 0f)
		{
			shiftRpm = this._carEngine.RPMRedZone;
		}
		// When both the target angle and the actual angle exceed the threshold, it only shifts
		// down, and only when RPM is below the given fraction of the shift RPM. Upshifts are
		// skipped in that case.
		if (Mathf.Abs(this._targetDriftAngle) > Tuning.Instance.ShiftDownDriftAngleThreshold && Mathf.Abs(this._driftAngle) > Tuning.Instance.ShiftDownDriftAngleThreshold)
		{
			if (this._carEngine.RPM < Tuning.Instance.ShiftDownPerfectShiftRpmPercThreshold * shiftRpm)
			{
				this._carEngine.ShiftDown();
			}
		}
		else if (this._isAI)
		{
			// AI upshifts earlier on lower difficulties by subtracting a per-difficulty RPM margin
			// in drag and drift races. Street races shift at the full shift RPM.
			switch (RaceManager.Instance.RaceData.RaceType)
			{
			case RaceDB.RACE_TYPE.DRAG:
			case RaceDB.RACE_TYPE.DRIFT:
				switch (this._difficulty)
				{
				case UserSettings.DIFFICULTY.NOVICE:
					if (this._carEngine.RPM >= shiftRpm - Tuning.Instance.DifficultyNoviceShiftRPM)
					{
						this._carEngine.ShiftUp();
					}
					break;
				case UserSettings.DIFFICULTY.EASY:
					if (this._carEngine.RPM >= shiftRpm - Tuning.Instance.DifficultyEasyShiftRPM)
					{
						this._carEngine.ShiftUp();
					}
					break;
				case UserSettings.DIFFICULTY.MEDIUM:
					if (this._carEngine.RPM >= shiftRpm - Tuning.Instance.DifficultyMediumShiftRPM)
					{
						this._carEngine.ShiftUp();
					}
					break;
				case UserSettings.DIFFICULTY.HARD:
				case UserSettings.DIFFICULTY.EXPERT:
					if (this._carEngine.RPM >= shiftRpm - Tuning.Instance.DifficultyHardShiftRPM)
					{
						this._carEngine.ShiftUp();
					}
					break;
				}
				break;
			case RaceDB.RACE_TYPE.STREET:
				if (this._carEngine.RPM >= shiftRpm)
				{
					this._carEngine.ShiftUp();
				}
				break;
			}
		}
		else if (this._carEngine.RPM >= shiftRpm)
		{
			this._carEngine.ShiftUp();
		}
	}

	/// <summary>
	/// Only used when over the cap, so it is at least 0.5, rising by 0.05 per km/h over. At 10 km/h
	/// over it gives 10 / 10 × 0.5 + 0.5 = 1.0.
	/// </summary>
	private float BrakeAmount
	{
		get
		{
			return (this._carEngine.EngineSpeed * 3.6f - this._currentMaxSpeed) / 10f * 0.5f + 0.5f;
		}
	}

	/// <summary>
	/// Inversely proportional to total car weight. With a comparison weight of 1500, a 1000 kg car
	/// and a base threshold of 4, the result is 6. A computed result of zero is recomputed on every
	/// read.
	/// </summary>
	public float DriftPerfectAngleThreshold
	{
		get
		{
			if (this._driftPerfectAngleThreshold == 0f)
			{
				this._driftPerfectAngleThreshold = GameplayTuning.Instance.DRIFT_COMPARISON_WEIGHT / this._carEngine.CarWeight.TotalWeightInKg * GameplayTuning.Instance.DRIFT_PERFECT_ANGLE_THRESHOLD;
			}
			return this._driftPerfectAngleThreshold;
		}
	}

	/// <summary>
	/// If both sides report in one frame, the later call wins. LateUpdate clears the value after
	/// every frame.
	/// </summary>
	private void HoldDownLeftSide()
	{
		this._inputState = DriftAiDriver.INPUT_STATE.LEFT;
	}

	private void HoldDownRightSide()
	{
		this._inputState = DriftAiDriver.INPUT_STATE.RIGHT;
	}

	private void LateUpdate()
	{
		this._inputState = DriftAiDriver.INPUT_STATE.NONE;
	}

	/// <summary>
	/// Squeal follows the angle threshold every frame. During a spin-out only SpinOut runs.
	/// Otherwise the steps run in dependency order: side of spline, then target angle, corner
	/// status, steering, clamping, state, offset and speed, each reading what the earlier step
	/// wrote.
	/// </summary>
	public void UpdatePlayerDriftLikeACar()
	{
		if (Mathf.Abs(this._driftAngle) > GameplayTuning.Instance.DRIFT_MIN_ANGLE_FOR_TIRE_SQUEAL)
		{
			this._carEngine.ForceToggleSkidding(true);
		}
		else
		{
			this._carEngine.ForceToggleSkidding(false);
		}
		DriftAiDriver.DRIFT_STATE currentDriftState = this._currentDriftState;
		if (currentDriftState == DriftAiDriver.DRIFT_STATE.SPINNING_OUT)
		{
			this.SpinOut();
		}
		else
		{
			this.UpdateXOffsetInfo();
			this.SetTargetDriftAngle();
			this.SetDriftCornerStatus();
			this.SetDriftAngleFromSteeringWheel();
			this.ClampAngles();
			this.DetermineDriftState();
			this.UpdateXOffsetLikeACar();
			this.SetMaxSpeedAndFeedbackTimer();
			this._lastXOffsetDelta = this.XOffset - this._lastXOffset;
			this._lastXOffset = this.XOffset;
		}
	}

	private void SetDriftAngleFromSteeringWheel()
	{
		this._desiredAngle = 0f;
		// Touching always clears the approach flag, but clears the corner flag only while a corner
		// is active.
		if (TouchController.Instance.CurrentlyTouching)
		{
			if (this._currentDriftAngleStatus != DriftAiDriver.DRIFT_ANGLE_STATUS.STRAIGHTAWAY)
			{
				this._driftCornerNoInputYet = false;
			}
			this._driftApproachNoInputYet = false;
		}
		// In a corner, the desired angle shifts by offset × aggressiveness. In a LEFT corner with
		// a target of -30, an offset of -0.6 (LEFT side) and aggressiveness 5, it becomes -33; on
		// the right side it becomes -27. RIGHT corners mirror this.
		switch (this._currentDriftAngleStatus)
		{
		case DriftAiDriver.DRIFT_ANGLE_STATUS.STRAIGHTAWAY:
			this._desiredAngle = 0f;
			break;
		case DriftAiDriver.DRIFT_ANGLE_STATUS.LEFT:
			switch (this._currentSideOfSpline)
			{
			case DriftAiDriver.SIDE_OF_SPLINE.LEFT:
			case DriftAiDriver.SIDE_OF_SPLINE.CENTER_LEFT:
				this._desiredAngle = this._targetDriftAngle - this._absXOffset * this._desiredAngleAggressiveness;
				break;
			case DriftAiDriver.SIDE_OF_SPLINE.CENTER_RIGHT:
			case DriftAiDriver.SIDE_OF_SPLINE.RIGHT:
				this._desiredAngle = this._targetDriftAngle + this._absXOffset * this._desiredAngleAggressiveness;
				break;
			case DriftAiDriver.SIDE_OF_SPLINE.CENTER:
				this._desiredAngle = this._targetDriftAngle;
				break;
			}
			break;
		case DriftAiDriver.DRIFT_ANGLE_STATUS.RIGHT:
			switch (this._currentSideOfSpline)
			{
			case DriftAiDriver.SIDE_OF_SPLINE.LEFT:
			case DriftAiDriver.SIDE_OF_SPLINE.CENTER_LEFT:
				this._desiredAngle = this._targetDriftAngle + this._absXOffset * this._desiredAngleAggressiveness;
				break;
			case DriftAiDriver.SIDE_OF_SPLINE.CENTER_RIGHT:
			case DriftAiDriver.SIDE_OF_SPLINE.RIGHT:
				this._desiredAngle = this._targetDriftAngle - this._absXOffset * this._desiredAngleAggressiveness;
				break;
			case DriftAiDriver.SIDE_OF_SPLINE.CENTER:
				this._desiredAngle = this._targetDriftAngle;
				break;
			}
			break;
		}
		// A steering wheel angle of 90 maps to the full clamp angle, with the opposite sign. In
		// corners the helper shifts the zero point: with a helper of 10 and a clamp of 45, a wheel
		// angle of 0 gives +5.625 in a LEFT corner and -5.625 in a RIGHT one.
		float targetAngle = 0f;
		switch (this._currentDriftAngleStatus)
		{
		case DriftAiDriver.DRIFT_ANGLE_STATUS.STRAIGHTAWAY:
			targetAngle = -this.SteeringWheelAngle / 90f * GameplayTuning.Instance.DRIFT_CLAMP_ANGLE;
			break;
		case DriftAiDriver.DRIFT_ANGLE_STATUS.LEFT:
			targetAngle = (-this.SteeringWheelAngle + GameplayTuning.Instance.DRIFT_APPROACH_ANGLE_HELPER) / (90f - GameplayTuning.Instance.DRIFT_APPROACH_ANGLE_HELPER) * GameplayTuning.Instance.DRIFT_CLAMP_ANGLE;
			break;
		case DriftAiDriver.DRIFT_ANGLE_STATUS.RIGHT:
			targetAngle = (-this.SteeringWheelAngle - GameplayTuning.Instance.DRIFT_APPROACH_ANGLE_HELPER) / (90f - GameplayTuning.Instance.DRIFT_APPROACH_ANGLE_HELPER) * GameplayTuning.Instance.DRIFT_CLAMP_ANGLE;
			break;
		}
		// In corners, the steering target is pulled toward the desired angle by the magnetism
		// fraction.
		if (this._currentDriftAngleStatus != DriftAiDriver.DRIFT_ANGLE_STATUS.STRAIGHTAWAY && this._desiredAngle != 0f)
		{
			targetAngle = Mathf.Lerp(targetAngle, this._desiredAngle, GameplayTuning.Instance.DRIFT_DESIRED_ANGLE_MAGNETISM);
		}
		// The step is proportional to the remaining gap, so the angle closes in gradually rather
		// than at a constant rate.
		float steerSpeed = Mathf.Abs((this.DriftAngle - targetAngle) * GameplayTuning.Instance.DRIFT_STEER_SENSITIVITY * this._weightSensitivityMult);
		if (TouchController.Instance.CurrentlyTouching && targetAngle != 0f)
		{
			// Straights use the slowed rate and corners use 1. The rate speeds up when the angle
			// lies below both the target and the desired angle, or above both, so it catches up
			// faster.
			float fastMultiplier = 1f + GameplayTuning.Instance.DRIFT_CAR_ANGLE_HELPER;
			float slowMultiplier = 1f - GameplayTuning.Instance.DRIFT_CAR_ANGLE_HELPER;
			float rateMultiplier = slowMultiplier;
			if (this._currentDriftAngleStatus != DriftAiDriver.DRIFT_ANGLE_STATUS.STRAIGHTAWAY)
			{
				rateMultiplier = 1f;
			}
			if ((this._driftAngle < targetAngle && this._driftAngle < this._desiredAngle) || (this._driftAngle > targetAngle && this._driftAngle > this._desiredAngle))
			{
				rateMultiplier = fastMultiplier;
			}
			if (this.DriftAngle < targetAngle)
			{
				this.DriftAngle += steerSpeed * Time.deltaTime * rateMultiplier;
			}
			else if (this.DriftAngle > targetAngle)
			{
				this.DriftAngle -= steerSpeed * Time.deltaTime * rateMultiplier;
			}
		}
		else
		{
			// Without touch input, the angle relaxes on its own.
			switch (this._currentDriftAngleStatus)
			{
			case DriftAiDriver.DRIFT_ANGLE_STATUS.STRAIGHTAWAY:
				// On a straight far from centre, the angle eases toward one that points back to
				// the centre. With an offset of 2, a max offset of 4 and a clamp of 45, the return
				// angle is -11.25 and the rate factor is 0.75.
				if (this._absXOffset > 0.8f)
				{
					float returnRate = (1f - Mathf.Clamp01(this._absXOffset / this.MaxOffset)) * 0.5f + 0.5f;
					float returnAngle = -this._xOffsetDirection * GameplayTuning.Instance.DRIFT_CLAMP_ANGLE * 0.5f * (this._absXOffset / this.MaxOffset);
					this.DriftAngle = Mathf.Lerp(this.DriftAngle, returnAngle, Time.deltaTime * returnRate * 3f);
				}
				else
				{
					this.DriftAngle = Mathf.Lerp(this.DriftAngle, 0f, Time.deltaTime * 2f);
				}
				break;
			case DriftAiDriver.DRIFT_ANGLE_STATUS.LEFT:
			case DriftAiDriver.DRIFT_ANGLE_STATUS.RIGHT:
				// In corners, large angles return at a constant speed per second, and angles
				// within 3 degrees ease to zero.
				if (Mathf.Abs(this.DriftAngle) > 3f)
				{
					this.DriftAngle += -Mathf.Sign(this.DriftAngle) * Time.deltaTime * GameplayTuning.Instance.DRIFT_ROTATION_RETURN_SPEED;
				}
				else
				{
					this.DriftAngle = Mathf.Lerp(this.DriftAngle, 0f, Time.deltaTime * 3f);
				}
				break;
			}
		}
	}

	/// <summary>
	/// Eases the left and right angle limits, then clamps the drift angle into them.
	/// </summary>
	private void ClampAngles()
	{
		float edgeMargin = 1f;
		float offsetLimit = (!this._onRamp) ? GameplayTuning.Instance.DRIFT_MAXIMUM_X_OFFSET : GameplayTuning.Instance.DRIFT_MAXIMUM_X_OFFSET_RAMP;
		float narrowingStart = offsetLimit - edgeMargin;
		float fullClampAngle = GameplayTuning.Instance.DRIFT_CLAMP_ANGLE;
		switch (this._currentDriftAngleStatus)
		{
		case DriftAiDriver.DRIFT_ANGLE_STATUS.STRAIGHTAWAY:
			// Near the edge on a straight, the outward limit shrinks linearly. With a limit of 4,
			// the narrowing starts at 3. An offset of -3.5 brings the left limit to half the clamp
			// angle, and past 4 the sign flips, forcing the angle back toward the centre.
			if (this.XOffset < -narrowingStart)
			{
				this._targetLeftClampAngle = Mathf.Lerp(this._targetLeftClampAngle, (1f - (this._absXOffset - narrowingStart) / edgeMargin) * -GameplayTuning.Instance.DRIFT_CLAMP_ANGLE, Time.deltaTime * GameplayTuning.Instance.DRIFT_CLAMP_ANGLE_SPEED);
				this._targetRightClampAngle = Mathf.Lerp(this._targetRightClampAngle, fullClampAngle, Time.deltaTime * GameplayTuning.Instance.DRIFT_CLAMP_ANGLE_SPEED);
			}
			else if (this.XOffset > narrowingStart)
			{
				this._targetLeftClampAngle = Mathf.Lerp(this._targetLeftClampAngle, -fullClampAngle, Time.deltaTime * GameplayTuning.Instance.DRIFT_CLAMP_ANGLE_SPEED);
				this._targetRightClampAngle = Mathf.Lerp(this._targetRightClampAngle, (1f - (this._absXOffset - narrowingStart) / edgeMargin) * GameplayTuning.Instance.DRIFT_CLAMP_ANGLE, Time.deltaTime * GameplayTuning.Instance.DRIFT_CLAMP_ANGLE_SPEED);
			}
			else
			{
				this._targetLeftClampAngle = Mathf.Lerp(this._targetLeftClampAngle, -fullClampAngle, Time.deltaTime * GameplayTuning.Instance.DRIFT_CLAMP_ANGLE_SPEED);
				this._targetRightClampAngle = Mathf.Lerp(this._targetRightClampAngle, fullClampAngle, Time.deltaTime * GameplayTuning.Instance.DRIFT_CLAMP_ANGLE_SPEED);
			}
			break;
		case DriftAiDriver.DRIFT_ANGLE_STATUS.LEFT:
			// On a ramp, an offset beyond the ramp maximum is eased back inside it.
			if (this._onRamp && this.XOffset > GameplayTuning.Instance.DRIFT_MAXIMUM_X_OFFSET_RAMP)
			{
				this.XOffset = Mathf.Lerp(this.XOffset, GameplayTuning.Instance.DRIFT_MAXIMUM_X_OFFSET_RAMP, Time.deltaTime * 2f);
			}
			this._targetLeftClampAngle = Mathf.Lerp(this._targetLeftClampAngle, -GameplayTuning.Instance.DRIFT_CLAMP_ANGLE, Time.deltaTime * GameplayTuning.Instance.DRIFT_CLAMP_ANGLE_SPEED);
			// In a LEFT corner the right limit follows the target times MIN_CLAMP_PERCENT. With a
			// target of -30 and 0.3 it is -9, so the car must keep at least that much angle. RIGHT
			// corners mirror this.
			this._targetRightClampAngle = Mathf.Lerp(this._targetRightClampAngle, this._targetDriftAngle * GameplayTuning.Instance.DRIFT_MIN_CLAMP_PERCENT, Time.deltaTime * GameplayTuning.Instance.DRIFT_CLAMP_ANGLE_SPEED);
			break;
		case DriftAiDriver.DRIFT_ANGLE_STATUS.RIGHT:
			if (this._onRamp && this.XOffset < -GameplayTuning.Instance.DRIFT_MAXIMUM_X_OFFSET_RAMP)
			{
				this.XOffset = Mathf.Lerp(this.XOffset, -GameplayTuning.Instance.DRIFT_MAXIMUM_X_OFFSET_RAMP, Time.deltaTime * 2f);
			}
			this._targetLeftClampAngle = Mathf.Lerp(this._targetLeftClampAngle, this._targetDriftAngle * GameplayTuning.Instance.DRIFT_MIN_CLAMP_PERCENT, Time.deltaTime * GameplayTuning.Instance.DRIFT_CLAMP_ANGLE_SPEED);
			this._targetRightClampAngle = Mathf.Lerp(this._targetRightClampAngle, GameplayTuning.Instance.DRIFT_CLAMP_ANGLE, Time.deltaTime * GameplayTuning.Instance.DRIFT_CLAMP_ANGLE_SPEED);
			break;
		}
		this.DriftAngle = Mathf.Clamp(this._driftAngle, this._targetLeftClampAngle, this._targetRightClampAngle);
	}

	private void UpdateXOffsetLikeACar()
	{
		float offsetChange = 0f;
		switch (this._currentDriftAngleStatus)
		{
		case DriftAiDriver.DRIFT_ANGLE_STATUS.STRAIGHTAWAY:
			// On a straight, touching moves the offset at a speed scaled by the angle error,
			// reaching full speed at 15 degrees. It moves left when the angle is at or below the
			// target.
			if (TouchController.Instance.CurrentlyTouching)
			{
				float straightSpeed = Mathf.Clamp01(Mathf.Abs(this._driftAngle - this._targetDriftAngle) / 15f) * GameplayTuning.Instance.DRIFT_X_OFFSET_SPEED_STRAIGHTAWAY;
				if (this._driftAngle <= this._targetDriftAngle)
				{
					offsetChange -= Time.deltaTime * straightSpeed;
				}
				else
				{
					offsetChange += Time.deltaTime * straightSpeed;
				}
			}
			else if (this._absXOffset > 0.25f)
			{
				float driftOutSpeed = (0.25f + 0.75f * Mathf.Clamp01(Mathf.Abs(this._driftAngle - this._targetDriftAngle) / 15f)) * GameplayTuning.Instance.DRIFT_X_OFFSET_SPEED_STRAIGHTAWAY;
				if (this._driftAngle > 0f)
				{
					offsetChange += Time.deltaTime * driftOutSpeed;
				}
				else
				{
					offsetChange -= Time.deltaTime * driftOutSpeed;
				}
			}
			else
			{
				offsetChange = 0f;
			}
			break;
		case DriftAiDriver.DRIFT_ANGLE_STATUS.LEFT:
			// Before any input in this corner, a LEFT corner slides the offset right at full
			// speed, and a RIGHT corner slides it left.
			if (this._driftCornerNoInputYet)
			{
				offsetChange += Time.deltaTime * GameplayTuning.Instance.DRIFT_X_OFFSET_SPEED;
			}
			else
			{
				float cornerSpeed = Mathf.Clamp01(Mathf.Abs(this._driftAngle - this._targetDriftAngle) / 15f) * GameplayTuning.Instance.DRIFT_X_OFFSET_SPEED;
				float fastMultiplier = 1f + GameplayTuning.Instance.DRIFT_X_OFFSET_HELPER;
				float slowMultiplier = 1f - GameplayTuning.Instance.DRIFT_X_OFFSET_HELPER;
				switch (this._currentDriftState)
				{
				// PERFECT recentres at 30% speed whenever the offset is outside half the perfect
				// offset on either side.
				case DriftAiDriver.DRIFT_STATE.PERFECT:
					if (this.XOffset < -0.5f * GameplayTuning.Instance.DRIFT_X_OFFSET_FOR_PERFECT)
					{
						offsetChange += Time.deltaTime * GameplayTuning.Instance.DRIFT_X_OFFSET_SPEED * 0.3f;
					}
					else if (this.XOffset > 0.5f * GameplayTuning.Instance.DRIFT_X_OFFSET_FOR_PERFECT)
					{
						offsetChange += -Time.deltaTime * GameplayTuning.Instance.DRIFT_X_OFFSET_SPEED * 0.3f;
					}
					break;
				// In a LEFT corner, oversteer moves the offset left, faster when it is on the
				// right side. Understeer moves it right, faster when it is on the left. RIGHT
				// corners swap these directions.
				case DriftAiDriver.DRIFT_STATE.OVERSTEER_SAFE:
				case DriftAiDriver.DRIFT_STATE.OVERSTEER:
					if (this.XOffset <= 0f)
					{
						offsetChange -= Time.deltaTime * cornerSpeed * slowMultiplier;
					}
					else if (this.XOffset > 0f)
					{
						offsetChange -= Time.deltaTime * cornerSpeed * fastMultiplier;
					}
					break;
				case DriftAiDriver.DRIFT_STATE.UNDERSTEER:
				case DriftAiDriver.DRIFT_STATE.UNDERSTEER_SAFE:
					if (this.XOffset < 0f)
					{
						offsetChange += Time.deltaTime * cornerSpeed * fastMultiplier;
					}
					else if (this.XOffset >= 0f)
					{
						offsetChange += Time.deltaTime * cornerSpeed * slowMultiplier;
					}
					break;
				}
			}
			break;
		case DriftAiDriver.DRIFT_ANGLE_STATUS.RIGHT:
			if (this._driftCornerNoInputYet)
			{
				offsetChange += -Time.deltaTime * GameplayTuning.Instance.DRIFT_X_OFFSET_SPEED;
			}
			else
			{
				float cornerSpeed = Mathf.Clamp01(Mathf.Abs(this._driftAngle - this._targetDriftAngle) / 15f) * GameplayTuning.Instance.DRIFT_X_OFFSET_SPEED;
				float fastMultiplier = 1f + GameplayTuning.Instance.DRIFT_X_OFFSET_HELPER;
				float slowMultiplier = 1f - GameplayTuning.Instance.DRIFT_X_OFFSET_HELPER;
				switch (this._currentDriftState)
				{
				case DriftAiDriver.DRIFT_STATE.PERFECT:
					if (this.XOffset < -0.5f * GameplayTuning.Instance.DRIFT_X_OFFSET_FOR_PERFECT)
					{
						offsetChange += Time.deltaTime * GameplayTuning.Instance.DRIFT_X_OFFSET_SPEED * 0.3f;
					}
					else if (this.XOffset > 0.5f * GameplayTuning.Instance.DRIFT_X_OFFSET_FOR_PERFECT)
					{
						offsetChange += -Time.deltaTime * GameplayTuning.Instance.DRIFT_X_OFFSET_SPEED * 0.3f;
					}
					break;
				case DriftAiDriver.DRIFT_STATE.OVERSTEER_SAFE:
				case DriftAiDriver.DRIFT_STATE.OVERSTEER:
					if (this.XOffset < 0f)
					{
						offsetChange += Time.deltaTime * cornerSpeed * fastMultiplier;
					}
					else if (this.XOffset >= 0f)
					{
						offsetChange += Time.deltaTime * cornerSpeed * slowMultiplier;
					}
					break;
				case DriftAiDriver.DRIFT_STATE.UNDERSTEER:
				case DriftAiDriver.DRIFT_STATE.UNDERSTEER_SAFE:
					if (this.XOffset <= 0f)
					{
						offsetChange -= Time.deltaTime * cornerSpeed * slowMultiplier;
					}
					else if (this.XOffset > 0f)
					{
						offsetChange -= Time.deltaTime * cornerSpeed * fastMultiplier;
					}
					break;
				}
			}
			break;
		}
		// Smoothing at 10 per second lets changes of direction ramp in.
		this._lastOffsetChange = Mathf.Lerp(this._lastOffsetChange, offsetChange, Time.deltaTime * 10f);
		this.XOffset += this._lastOffsetChange;
	}

	/// <summary>
	/// The first read of MaxSpeed_Straightaway caches the base speed that MaxSpeed_Drift needs.
	/// Angle quality is 1 at zero angle and 0 at the clamp angle; offset quality is 1 within 0.5
	/// and 0 at the maximum offset.
	/// </summary>
	private void SetMaxSpeedAndFeedbackTimer()
	{
		float maxSpeed_Straightaway = this.MaxSpeed_Straightaway;
		float absDriftAngle = Mathf.Abs(this._driftAngle);
		float angleQuality = 1f - Mathf.Clamp01(absDriftAngle / GameplayTuning.Instance.DRIFT_CLAMP_ANGLE);
		float offsetQuality = 1f - Mathf.Clamp01((this._absXOffset - 0.5f) / (GameplayTuning.Instance.DRIFT_MAXIMUM_X_OFFSET - 0.5f));
		switch (this._currentDriftAngleStatus)
		{
		case DriftAiDriver.DRIFT_ANGLE_STATUS.STRAIGHTAWAY:
			this._currentMaxSpeed = this.MaxSpeed_Straightaway;
			break;
		case DriftAiDriver.DRIFT_ANGLE_STATUS.LEFT:
		case DriftAiDriver.DRIFT_ANGLE_STATUS.RIGHT:
		{
			// For example, a drift of 22.5 with a clamp of 45 gives 0.5, and an offset of 0.5
			// gives 1, for a quality of 0.75. With a minimum multiplier of 0.6, the cap becomes
			// 0.75 × 0.4 + 0.6 = 0.9 of the drift speed.
			this._currentQuality = (angleQuality + offsetQuality) * 0.5f;
			float speedMultiplier = this._currentQuality * (1f - GameplayTuning.Instance.DRIFT_MIN_SPEED_MULTIPLIER) + GameplayTuning.Instance.DRIFT_MIN_SPEED_MULTIPLIER;
			this._currentMaxSpeed = this.MaxSpeed_Drift * speedMultiplier;
			break;
		}
		}
		// The base increase is added on straights and in corners alike.
		this._currentMaxSpeed += GameplayTuning.Instance.DRIFT_BASE_SPEED_INCREASE;
	}

	private void UpdateXOffsetInfo()
	{
		if (this.XOffset > 0.5f)
		{
			this._currentSideOfSpline = DriftAiDriver.SIDE_OF_SPLINE.RIGHT;
		}
		else if (this.XOffset > 0.1f)
		{
			this._currentSideOfSpline = DriftAiDriver.SIDE_OF_SPLINE.CENTER_RIGHT;
		}
		else if (this.XOffset > -0.1f)
		{
			this._currentSideOfSpline = DriftAiDriver.SIDE_OF_SPLINE.CENTER;
		}
		else if (this.XOffset > -0.5f)
		{
			this._currentSideOfSpline = DriftAiDriver.SIDE_OF_SPLINE.CENTER_LEFT;
		}
		else
		{
			this._currentSideOfSpline = DriftAiDriver.SIDE_OF_SPLINE.LEFT;
		}
		// Mathf.Sign returns 1 for zero, so a centred car counts as right-facing.
		this._absXOffset = Mathf.Abs(this.XOffset);
		this._xOffsetDirection = Mathf.Sign(this.XOffset);
	}

	private void SetTargetDriftAngle()
	{
		// The target eases toward the spline's perfect angle at 3 per second, so the corner status
		// changes a little after the spline angle does.
		this._targetDriftAngle = Mathf.Lerp(this._targetDriftAngle, this.GetTurnAngleAtTime(this._currentSplineTime), Time.deltaTime * 3f);
	}

	private void SetDriftCornerStatus()
	{
		if (Mathf.Abs(this._targetDriftAngle) < GameplayTuning.Instance.DRIFT_STRAIGHTAWAY_ANGLE_THRESHOLD)
		{
			this._currentDriftAngleStatus = DriftAiDriver.DRIFT_ANGLE_STATUS.STRAIGHTAWAY;
		}
		else if (this._targetDriftAngle < 0f)
		{
			this._currentDriftAngleStatus = DriftAiDriver.DRIFT_ANGLE_STATUS.LEFT;
		}
		else
		{
			this._currentDriftAngleStatus = DriftAiDriver.DRIFT_ANGLE_STATUS.RIGHT;
		}
	}

	private float PerfectOffset
	{
		get
		{
			return GameplayTuning.Instance.DRIFT_X_OFFSET_FOR_PERFECT;
		}
	}

	private float MaxOffset
	{
		get
		{
			if (this.OnRamp)
			{
				return GameplayTuning.Instance.DRIFT_MAXIMUM_X_OFFSET_RAMP;
			}
			return GameplayTuning.Instance.DRIFT_MAXIMUM_X_OFFSET;
		}
	}

	/// <summary>
	/// Within the perfect threshold the state is PERFECT, and otherwise it is CROOKED on a
	/// straight. In a LEFT corner, an angle below the target (more rotated) is oversteer and above
	/// it is understeer. For example, with a target of -30, an angle of -36 gives a difference of
	/// 6, which is checked against the oversteer threshold. RIGHT corners mirror this.
	/// </summary>
	private void DetermineDriftState()
	{
		this._absDriftDiff = Mathf.Abs(this._driftAngle - this._targetDriftAngle);
		if (this._absDriftDiff < this.DriftPerfectAngleThreshold)
		{
			this._currentDriftState = DriftAiDriver.DRIFT_STATE.PERFECT;
		}
		else
		{
			switch (this._currentDriftAngleStatus)
			{
			case DriftAiDriver.DRIFT_ANGLE_STATUS.STRAIGHTAWAY:
				this._currentDriftState = DriftAiDriver.DRIFT_STATE.CROOKED;
				break;
			case DriftAiDriver.DRIFT_ANGLE_STATUS.LEFT:
				if (this._driftAngle < this._targetDriftAngle)
				{
					if (this._absDriftDiff < GameplayTuning.Instance.DRIFT_OVERSTEER_ANGLE_THRESHOLD)
					{
						this._currentDriftState = DriftAiDriver.DRIFT_STATE.OVERSTEER_SAFE;
					}
					else
					{
						this._currentDriftState = DriftAiDriver.DRIFT_STATE.OVERSTEER;
					}
				}
				else if (this._absDriftDiff < GameplayTuning.Instance.DRIFT_UNDERSTEER_ANGLE_THRESHOLD)
				{
					this._currentDriftState = DriftAiDriver.DRIFT_STATE.UNDERSTEER_SAFE;
				}
				else
				{
					this._currentDriftState = DriftAiDriver.DRIFT_STATE.UNDERSTEER;
				}
				break;
			case DriftAiDriver.DRIFT_ANGLE_STATUS.RIGHT:
				if (this._driftAngle < this._targetDriftAngle)
				{
					if (this._absDriftDiff < GameplayTuning.Instance.DRIFT_UNDERSTEER_ANGLE_THRESHOLD)
					{
						this._currentDriftState = DriftAiDriver.DRIFT_STATE.UNDERSTEER_SAFE;
					}
					else
					{
						this._currentDriftState = DriftAiDriver.DRIFT_STATE.UNDERSTEER;
					}
				}
				else if (this._absDriftDiff < GameplayTuning.Instance.DRIFT_OVERSTEER_ANGLE_THRESHOLD)
				{
					this._currentDriftState = DriftAiDriver.DRIFT_STATE.OVERSTEER_SAFE;
				}
				else
				{
					this._currentDriftState = DriftAiDriver.DRIFT_STATE.OVERSTEER;
				}
				break;
			}
		}
	}

	private float MaxSpeed_Drift
	{
		get
		{
			return this._maxSpeedStraightaway * GameplayTuning.Instance.DRIFT_SPEED_MULTIPLIER;
		}
	}

	/// <summary>
	/// Computed once as (1 - e^(-torque / reference torque)) × base speed. A car whose torque
	/// equals the reference reaches about 0.632 of the base speed, and the speed gain flattens as
	/// torque grows.
	/// </summary>
	private float MaxSpeed_Straightaway
	{
		get
		{
			if (this._maxSpeedStraightaway == 0f)
			{
				float torqueFalloff = Mathf.Exp(-this._carEngine.CarTorque.MaxTorqueInFtLb / GameplayTuning.Instance.DRIFT_TORQUE_FOR_BASE_SPEED);
				this._maxSpeedStraightaway = (1f - torqueFalloff) * GameplayTuning.Instance.DRIFT_BASE_SPEED;
				EB.Debug.Log(string.Concat(new object[]
				{
					base.name,
					" --- Setting max straightaway speed: ",
					this._maxSpeedStraightaway,
					" --- Based on TQ / Base: ",
					this._carEngine.CarTorque.MaxTorqueInFtLb / GameplayTuning.Instance.DRIFT_TORQUE_FOR_BASE_SPEED
				}), new object[0]);
			}
			return this._maxSpeedStraightaway;
		}
	}

	private float MinSpeed
	{
		get
		{
			return this._maxSpeedStraightaway * GameplayTuning.Instance.DRIFT_MIN_SPEED_MULTIPLIER;
		}
	}

	/// <summary>
	/// Plays the spin audio only on the first frame, when the timer is 0. The offset is written
	/// directly, bypassing the XOffset setter.
	/// </summary>
	private void SpinOut()
	{
		if (this._spinOutTimer == 0f && this._carEngine != null && this._carEngine.CarAudio != null)
		{
			this._carEngine.CarAudio.SpinOut();
		}
		this._spinOutTimer += Time.deltaTime;
		this._currentXOffset = 0f;
		this._driftPivot.localPosition = new Vector3(0f, this._driftPivot.localPosition.y, this._driftPivot.localPosition.z);
		if (this._spinOutTimer < GameplayTuning.Instance.DRIFT_SPIN_OUT_DURATION)
		{
			// Progress runs from 0 to 1 on an easing curve. Speed eases toward the straightaway
			// speed times the end factor. The angle turns a full 360 degrees in the spin
			// direction: starting at 20 with a target of 25, it ends at 385, the same heading as
			// 25.
			float spinProgress = EZAnimation.sinusOut(this._spinOutTimer, 0f, 1f, GameplayTuning.Instance.DRIFT_SPIN_OUT_DURATION);
			this._currentMaxSpeed = Mathf.Lerp(this._startingSpinOutSpeed, (this.MaxSpeed_Straightaway + GameplayTuning.Instance.DRIFT_BASE_SPEED_INCREASE) * GameplayTuning.Instance.DRIFT_SPEED_AT_END_OF_SPIN_OUT, spinProgress);
			this.DriftAngle = Mathf.Lerp(this._startingSpinOutDirection, (float)this._spinOutDirection * 360f + this.TargetDriftAngle, spinProgress);
			this._spinOutWheelAngle = Mathf.Lerp(this._startingSpinOutWheelAngle, 0f, spinProgress);
		}
		else
		{
			// When the duration ends, the angle snaps to the target, the speed cap is restored,
			// the state returns to PERFECT, and the camera is handed back.
			this.DriftAngle = this.TargetDriftAngle;
			this._currentMaxSpeed = this.MaxSpeed_Straightaway + GameplayTuning.Instance.DRIFT_BASE_SPEED_INCREASE;
			this._currentDriftState = DriftAiDriver.DRIFT_STATE.PERFECT;
			this._spinOutTimer = 0f;
			RaceManager.Instance.CameraManager.OnReturnControl(false);
		}
	}

	public float DriftAngle
	{
		get
		{
			return this._driftAngle;
		}
		set
		{
			this._driftAngle = value;
		}
	}

	/// <summary>
	/// Positive values mean the drift angle is above the target angle.
	/// </summary>
	public float TargetHUDDriftAngle
	{
		get
		{
			return this._driftAngle - this._targetDriftAngle;
		}
	}

	/// <summary>
	/// In ranked races, an AI driver also fetches its RankedRaceDriver and is marked as a ghost.
	/// </summary>
	public override void Initialize(AiSpline spline, int lane)
	{
		base.Initialize(spline, lane);
		if (RaceManager.Instance.RaceData.RaceCategory == RaceDB.RACE_CATEGORY.PVP || RaceManager.Instance.RaceData.RaceCategory == RaceDB.RACE_CATEGORY.CREW_BATTLE)
		{
			if (this._isAI)
			{
				this._rankedRaceDriver = base.gameObject.GetComponent<RankedRaceDriver>();
				this._isGhost = true;
			}
		}
	}
}
