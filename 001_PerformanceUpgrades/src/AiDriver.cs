/*
 * Drives a car along a multi-lane spline for AI opponents, and for the player when spline steering
 * is on. It also handles automatic shifting, one-shot NOS, braking in corners and finish-line
 * detection. FixedUpdate runs the steering chain in a fixed order: UpdateSteeringSettings, then
 * UpdatePID, then UpdateSplineTime. It also resizes the front sensors with speed. Update handles
 * brakes, gears and NOS, and LateUpdate checks the finish line. Lane changes set a new lane target
 * plus a sideways aiming offset, which GetLocalAheadTarget lets decay so the car eases across.
 * Initialize must run before any of this, because every update returns early while _carEngine is
 * null.
 */
using UnityEngine;
using System.Collections.Generic;

public class AiDriver : MonoBehaviour
{
	
	protected const float MAX_BRAKE_INPUT = 2100.0f;
	protected const float MIN_BRAKE_INPUT = 300.0f;
	protected const float MAX_BRAKE_TURN_ANGLE = 40.0f;
	protected const float MIN_BRAKE_TURN_ANGLE = 15.0f;
	protected const float MAX_BRAKE_SPEED = 90.0f;
	protected const float MIN_BRAKE_SPEED = 20.0f;
	protected const float MAX_CHANGING_LANE_STEER_ANGLE = 25.0f;
	
	protected const int LEFT = -1;
	protected const int RIGHT = 1;

	/// <summary>
	/// Null until Initialize runs; FixedUpdate and Update both use this as their "car is ready"
	/// check.
	/// </summary>
	protected CarEngine _carEngine;
	protected PID _splineFollowPID;
	protected CarWheels.SteeringSettings _steeringSettings;
	protected AiSpline _aiSpline;
	protected AiSpline _prevAiSpline;
	protected AiSpline _mainSpline;
	protected bool _changingSpline;
	protected int _currentLane;
	protected int _prevLane;
	protected int _prevSplineLastLane;
	protected float _laneChangeBrakeTimer;
	/// <summary>
	/// Sideways offset, in the new lane's frame, of the look-ahead target at the moment a lane
	/// change began. GetLocalAheadTarget shrinks it toward zero each frame so the target slides
	/// into the new lane instead of jumping.
	/// </summary>
	private float _aimingXDiff;
	/// <summary>
	/// Snapshot of _aimingXDiff at the lane change, used only to scale how fast the offset decays.
	/// </summary>
	private float _startAimingXDiff;
	protected bool _changingLane;
	
	protected bool _initialSplineTimeSet;

	protected int _laneLockIndex;
	protected int _customLaneLockIndex;

	public float _laneChangeSpeed = 7f;

	[SerializeField]
	private float _blend;

	[SerializeField]
	private float _blendTarget;

	[SerializeField]
	private float _xDiff;

	/// <summary>
	/// Sorted-range arrays: only the first and last elements are read, as the minimum and maximum
	/// allowed lane.
	/// </summary>
	private int[] _laneLocks = new int[0];
	private int[] _customLaneLocks = new int[0];

	private bool _steeringLocked;
	private bool _laneLocksActive;

	protected bool _useCustomLaneLocksList;
	protected List<SetLaneLocks> _customLaneLocksList = new List<SetLaneLocks>();

	#region Events
	public event EB.Action OnChangeLaneLeft;
	public event EB.Action OnChangeLaneRight;
	#endregion

	public bool SteeringLocked {
		get { return _steeringLocked; }
		set {
			_steeringLocked = value;
		}
	}

	public bool LaneLocksActive {
		get { return _laneLocksActive; }
	}

	public int[] LaneLocks {
		get { return _laneLocks; }
	}

	public int[] CustomLaneLocks {
		get { return _customLaneLocks; }
	}
	
	private TrafficManager _trafficManager;

	public Vector3 CurrentSplineTimePosition {
		get { return _currentSplineTimePosition; }
	}
	
	public Vector3 CurrentSplineTimeForward {
		get { return _currentSplineTimeForward; }
	}
	
	public Vector3 ActualSplineTimePosition {
		get { return _actualSplineTimePosition; }
	}
	
	public Vector3 ActualSplineTimeForward {
		get { return _actualSplineTimeForward; }
	}

	/// <summary>
	/// Look-ahead time on the current spline; UpdateSplineTime pushes it forward until the point
	/// lies a speed-based distance ahead of the car.
	/// </summary>
	protected float _currentSplineTime;
	protected float _mainSplineTime;
	protected Vector3 _currentSplineTimePosition;
	protected Vector3 _currentSplineTimeForward;

	protected Vector3 _actualSplineTimePosition;
	protected Vector3 _actualSplineTimeForward;

	protected bool _maxFinishSplineTimeInitialized;
	protected float _maxFinishSplineTime;
	protected FinishLine _finishLineObj;

	/// <summary>
	/// Look-ahead time minus that lead distance, clamped to 0..1, roughly where the car itself is
	/// on the spline.
	/// </summary>
	protected float _actualSplineTime;
	protected float _actualMainSplineTime;

	protected float _steerAngle;

	protected float _velocityAngle;

	protected Transform _driftPivot;

	private float _quarterMileDistance = 402.336f;
	private float _hundredFootDistance = 30.48f;

	protected bool _manuallyDrivingCar;

	protected float newRaycastLength;
	
	public bool UseAiSensor{get;set;}
	
	public bool UseSpline{get;set;}
	
	public virtual void Start()
	{
		// Steering and the debug line are measured from this child, so the prefab must contain an
		// object named exactly DriftPivot.
		_driftPivot = EB.Util.GetObjectExactMatch(this.gameObject, "DriftPivot").transform;
		_playerController = this.gameObject.GetComponent<PlayerController>();

		AiSpline spline = TrackGenerator.Instance.Spline;
		if(spline != null){
			_mainSpline = spline;
		}

		_finishLineObj = FindObjectOfType<FinishLine>();
	}

	/// <summary>
	/// Sets how far along the main spline the car may get before the finish is forced. The
	/// allowance is one car length converted to spline time. For a 4.5 collider length on an 1800
	/// spline with finish 0.95: 0.95 + 4.5/1800 = 0.9525. Without a collider, a length of 5 is
	/// assumed.
	/// </summary>
	public void SetMaxFinishSplineTime(float finishSplineTime){
		Collider col = this.gameObject.GetComponent<Collider>();

		float carLength = 5f;
		if(col != null){
			carLength = col.bounds.size.z;
		}

		_maxFinishSplineTime = Mathf.Clamp01(finishSplineTime + (carLength / _mainSpline.SplineLength) * NUM_CAR_LENGTH_ALLOW_PASS_FINISH_LINE);
		_maxFinishSplineTimeInitialized = true;

		EB.Debug.Log(name + " calculated its MaxFinishSplineTime: " + _maxFinishSplineTime);
	}
	
	public float MainSplineTime {
		get { return _mainSplineTime; }
	}

	#region Car Accessor Methods
	public CarEngine CarEngine {
		get {
			return _carEngine;
		}
	}

	protected List<AiSensor> _aiSensors = new List<AiSensor>();

	public List<AiSensor> AiSensors
	{
		get{return _aiSensors;}
	}

	/// <summary>
	/// True only while a lane change is flagged and the car is still more than 0.3 units off the
	/// trailing spline point.
	/// </summary>
	public bool ChangingLane{
		get{
			return (Mathf.Abs(_xDiff) > 0.3f && _changingLane);
		}
	}
	
	public bool CanDraft {
		get {
			return !ChangingLane;
		}
	}

	/// <summary>
	/// Moves the lane target. It does nothing when the lane is unchanged, or when lane locks are
	/// active and the lane falls outside the first-to-last locked range. It needs _aiSpline to be
	/// set.
	/// </summary>
	public void SetCurrentLane(int newlane){
		if(_currentLane == newlane){ return; }
		
		if(_laneLocksActive){
			if(_useCustomLaneLocksList){
				if(_customLaneLocks.Length == 0 || newlane < _customLaneLocks[0] || newlane > _customLaneLocks[_customLaneLocks.Length - 1]){ return; }
			}else{
				if(_laneLocks.Length == 0 || newlane < _laneLocks[0] || newlane > _laneLocks[_laneLocks.Length - 1]){ return; }
			}
		}

		_currentLane = newlane;
		_changingLane = true;

		_currentSplineTimeForward = _aiSpline.GetForward(_currentSplineTime, _currentLane);
		_currentSplineTimePosition = _aiSpline.GetPosition(_currentSplineTime, _currentLane);

		// Measures last frame's world aim point in the new lane's frame. For example, going from a
		// lane 3.5 units left to the current lane gives about -3.5, so the target starts where it
		// was and decays toward the new lane.
		_aimingXDiff = EB.Util.InverseTransformPoint(_currentSplineTimeForward, Vector3.up, _currentSplineTimePosition, _worldAheadTarget).x;
		if(RaceManager.Instance.RaceNotStarted){
			// Before the race starts there is no easing: the car aims straight at the new lane.
			_aimingXDiff = 0f;
		}
		_startAimingXDiff = _aimingXDiff;

		_laneChangeBrakeTimer = 0f;
	}

	private bool _avoidTrafficCars;
	
	public bool AvoidTrafficCars{
		get{
			return _avoidTrafficCars;
		}
		set{
			_avoidTrafficCars = value;
		}
	}

	private bool _avoidObstacles;
	
	public bool AvoidObstacles{
		get{
			return _avoidObstacles;
		}
		set{
			_avoidObstacles = value;
		}
	}

	/// <summary>
	/// Stores the lane range, but only enforces it when it belongs to the spline being driven. The
	/// current lane is then pulled to the nearest end of the range. The array must not be empty,
	/// since element 0 is read.
	/// </summary>
	public void SetLaneLocks(int[] drivableLanes, AiSpline spline, bool isCustom){
		if(!isCustom){
			_laneLocks = drivableLanes;

			if(spline == _aiSpline){
				_laneLocksActive = true;

				if(_currentLane < _laneLocks[0]){
					SetCurrentLane(_laneLocks[0]);
				}else if(_currentLane > _laneLocks[_laneLocks.Length - 1]){
					SetCurrentLane(_laneLocks[_laneLocks.Length - 1]);
				}
			}
		}else{
			_customLaneLocks = drivableLanes;

			if(spline == _aiSpline){
				_laneLocksActive = true;

				if(_currentLane < _customLaneLocks[0]){
					SetCurrentLane(_customLaneLocks[0]);
				}else if(_currentLane > _customLaneLocks[_customLaneLocks.Length-1]){
					SetCurrentLane(_customLaneLocks[_customLaneLocks.Length - 1]);
				}
			}
		}
	}

	public void ReleaseLaneLocks(){
		_laneLocksActive = false;
	}
	#endregion


	protected float _rubberBandThrottleMultiplier = 1f;

	public float RubberBandThrottleMultiplier{
		get{return _rubberBandThrottleMultiplier;}
		set{_rubberBandThrottleMultiplier = value;}
	}

	protected float _rubberBandBrakeOverwrite;
	public float RubberBandBrakeOverwrite{
		get{return _rubberBandBrakeOverwrite;}
		set{_rubberBandBrakeOverwrite = value;}
	}

	#region Spline Follow Method
	private static Vector3 ZERO_Y = new Vector3( 1, 0, 1 );
	public float GetTurnAngle{
		get{
			// Heading to the look-ahead target in degrees. A target at local x=1, z=1 gives 45; a
			// negative value means to the left.
			float turnAngle = ( 180.0f / Mathf.PI ) * Mathf.Atan2( _localAheadTarget.x, _localAheadTarget.z );
			return turnAngle;
		}
	}

	public AiSpline PreviousSpline{
		get{return _prevAiSpline;}
	}
	
	public int PreviousLane {
		get { return _prevLane; }
		set { _prevLane = value; }
	}
	
	public int CurrentLane {
		get { return _currentLane; }
	}

	public AiSpline CurrentAiSpline{
		get{
			if(_aiSpline == null && TrackGenerator.Instance != null){
				_aiSpline = TrackGenerator.Instance.Spline;
			}
			return _aiSpline;
		}
		// On a real spline change, the current lane is kept in _prevSplineLastLane for main-spline
		// tracking. A custom lane-lock list is picked for side splines that have one, and active
		// locks are dropped. Note that _prevAiSpline is overwritten even when the same spline is
		// assigned again.
		set{
			if (value != _aiSpline)
			{
				_changingSpline = true;
				
				_prevSplineLastLane = _currentLane;
				
				if(value != _mainSpline){
					if(TrackGenerator.Instance.CustomSplineLaneLocks != null &&
					   TrackGenerator.Instance.CustomSplineLaneLocks.Count > 0 &&
					   TrackGenerator.Instance.CustomSplineLaneLocks[value] != null){
						
						_useCustomLaneLocksList = true;
						_customLaneLocksList = TrackGenerator.Instance.CustomSplineLaneLocks[value];
					}
				}else{
					_useCustomLaneLocksList = false;
				}
				
				_laneLocksActive = false;
			}
			
			_prevAiSpline = _aiSpline;
			_aiSpline = value;
		}
	}

	#endregion
	
	#region AI Difficulty 
	protected UserSettings.DIFFICULTY _difficulty = UserSettings.DIFFICULTY.HARD;
	
	/// <summary>
	/// Only drag and drift races map skill to a difficulty tier, in steps of 0.2; for example, 0.5
	/// gives MEDIUM. Every other race type is EXPERT. The tier is read only by the AI upshift logic
	/// in drag and drift.
	/// </summary>
	public void SetDifficulty( float skillLevel )
	{
		if(RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.DRAG || 
		RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.DRIFT) {
			if( skillLevel < 0.2f ) {
				_difficulty = UserSettings.DIFFICULTY.NOVICE;
			}
			else if ( skillLevel < 0.4f ) {
				_difficulty = UserSettings.DIFFICULTY.EASY;
			}
			else if ( skillLevel < 0.6f ) {
				_difficulty = UserSettings.DIFFICULTY.MEDIUM;
			}
			else if ( skillLevel < 0.8f ) {
				_difficulty = UserSettings.DIFFICULTY.HARD;
			}
			else {
				_difficulty = UserSettings.DIFFICULTY.EXPERT;
			}
		}else{
			_difficulty = UserSettings.DIFFICULTY.EXPERT;
		}
	}
	#endregion
	
	protected CarController _carController;
	protected PlayerController _playerController;
	protected LaunchController _launchController;

	public bool ManuallyDrivingCar {
		get { return _manuallyDrivingCar; }
		set { _manuallyDrivingCar = value; }
	}

	/// <summary>
	/// Returns the main-spline lane whose point at the car's progress has the smallest sideways
	/// offset from the car. If every lane is 100 or more units away, lane 0 is returned.
	/// </summary>
	public int GetClosestLane(){
		float minDiff = 100f;
		int minIndex = 0;
		
		Vector3 forward = _mainSpline.GetForward(_actualMainSplineTime);
		
		for(int i = 0; i < _mainSpline.Lanes.Length; i++){
			float xDiff = Mathf.Abs(EB.Util.InverseTransformPoint(Quaternion.LookRotation(forward, Vector3.up), transform.position, _mainSpline.GetPosition(_actualMainSplineTime, i)).x);
			if(xDiff < minDiff){
				minDiff = xDiff;
				minIndex = i;
			}
		}
		
		return minIndex;
	} 

	public virtual void FixedUpdate()
	{
		if(_carEngine == null){ return; }
		
		if(UseAiSensor){
			// Sensor reach grows linearly from 20 at speed 10 to 35 at speed 60. At speed 35 the
			// factor is (35-10)/50 = 0.5, giving 27.5 length and 2.5 angle variation. Both values
			// are clamped at the ends.
			newRaycastLength = MINIMUM_FRONT_SENSOR_LENGTH + Mathf.Clamp01((_carEngine.EngineSpeed - SPEED_FOR_MIN_SENSOR_EXTENSION) / (SPEED_FOR_MAX_SENSOR_EXTENSION - SPEED_FOR_MIN_SENSOR_EXTENSION)) * (MAXIMUM_FRONT_SENSOR_LENGTH - MINIMUM_FRONT_SENSOR_LENGTH);
			_aiSensors[(int)AiSensor.AI_SENSOR_TYPE.FRONT_LEFT]._raycastDistance = newRaycastLength;
			_aiSensors[(int)AiSensor.AI_SENSOR_TYPE.FRONT_RIGHT]._raycastDistance = newRaycastLength;

			float newAngle = Mathf.Clamp01((_carEngine.EngineSpeed - SPEED_FOR_MIN_SENSOR_EXTENSION) / (SPEED_FOR_MAX_SENSOR_EXTENSION - SPEED_FOR_MIN_SENSOR_EXTENSION)) * MAX_ALLOWABLE_DISTANCE_FROM_DRIVING_LINE;
			_aiSensors[(int)AiSensor.AI_SENSOR_TYPE.FRONT_LEFT]._raycastAngleVariation = newAngle;
			_aiSensors[(int)AiSensor.AI_SENSOR_TYPE.FRONT_RIGHT]._raycastAngleVariation = newAngle;
		}
		
		if(UseSpline){
			// Throttle is cut while airborne. The EngineThrottle setter also ignores this until
			// the launch is complete.
			EngineThrottle = _carEngine.CarTouchingGround ? 1f : 0f;
		
			// AI cars always steer by spline. The player does so unless both manual steering is on
			// and the car is being driven manually.
			if(_isAI || (!_carEngine.ManualSteer || !_manuallyDrivingCar))
			{
				// Order matters: KP and KD read _steeringSettings, which is null until
				// UpdateSteeringSettings first runs.
				UpdateSteeringSettings();
				UpdatePID();
				UpdateSplineTime();
			}
		}else{
			EngineThrottle = 1f;
		}
	}

	public virtual void Update()
	{
		if(_carEngine == null) return; // car hasn't been created yet
		UpdateOtherCarSpecs();
	}


	public virtual void LateUpdate()
	{
		if(UseSpline){
			CheckIfCrossingFinishLine();
		}
	}

	public virtual void JumpToWin()
	{
		CurrentAiSpline = TrackGenerator.Instance.Spline;
		if(_isAI){
			// Converts metres to spline time by dividing by the spline length. In the win jump,
			// the AI is placed 30 m before the finish and the player 5 m before it. JumpToLose
			// swaps the two. The car is placed on the main spline's default position rather than
			// on a lane.
			CurrentSplineTime = RaceManager.Instance.FinishSplineTime - 30f / TrackGenerator.Instance.Spline.SplineLength;
		}else{
			CurrentSplineTime = RaceManager.Instance.FinishSplineTime - 5f / TrackGenerator.Instance.Spline.SplineLength;
		}
		TrackGenerator.Instance.ResetBoxColliders();
		transform.position = _mainSpline.GetPosition(_currentSplineTime);
		transform.forward = _mainSpline.GetForward(_currentSplineTime);
		this.CarEngine.ResetCar(0f);
		EB.Sequence.Component.Activate(null, "OnNeckAndNeck", typeof(SequenceEvent_GameEvent));
	}

	public virtual void JumpToLose()
	{
		CurrentAiSpline = TrackGenerator.Instance.Spline;
		if(_isAI){
			CurrentSplineTime = RaceManager.Instance.FinishSplineTime - 5f / TrackGenerator.Instance.Spline.SplineLength;
		}else{
			CurrentSplineTime = RaceManager.Instance.FinishSplineTime - 30f / TrackGenerator.Instance.Spline.SplineLength;		
		}
		TrackGenerator.Instance.ResetBoxColliders();
		transform.position = _mainSpline.GetPosition(_currentSplineTime);
		transform.forward = _mainSpline.GetForward(_currentSplineTime);
		this.CarEngine.ResetCar(0f);
		EB.Sequence.Component.Activate(null, "OnNeckAndNeck", typeof(SequenceEvent_GameEvent));
	}

	#region Helper Methods
	/// <summary>
	/// Once finished, or once the player has won, the player car is frozen by making its rigidbody
	/// kinematic, but only after it has slowed below 0.1. Before that, brake, gear and NOS are
	/// updated every frame. NOS is skipped in street races.
	/// </summary>
	private void UpdateOtherCarSpecs()
	{
		//return if the race hasn't been loaded yet
		if(_playerController.RaceState == RaceManager.RACE_STATE.NOT_STARTED){ return; }
		
		if(_playerController.RaceState == RaceManager.RACE_STATE.FINISHED || (RaceManager.Instance.HasPlayerWon && !_isAI)){
			if(!GetComponent<Rigidbody>().isKinematic){
				if(GetComponent<Rigidbody>().velocity.magnitude < 0.1f){
					GetComponent<Rigidbody>().isKinematic = true;
				}
			}
		} else {
			UpdateBrake();
			ShiftIfNeeded();

			if(_isAI || DebugSettings.AutoLaunchAndShiftPlayer){
				if(RaceManager.Instance.RaceData.RaceType != RaceDB.RACE_TYPE.STREET &&
				   RaceManager.Instance.RaceData.RaceType != RaceDB.RACE_TYPE.STREET_TO_GETAWAY){
					ApplyNOS();
				}
			}
		}
	}
	
	public virtual void ToggleAutoResetCar( bool enable )
	{
	}
	#endregion

	public bool AutoShift {
		get {
			// The player shifts manually only in drag races, unless the debug auto-launch setting
			// is on.
			return _isAI || DebugSettings.AutoLaunchAndShiftPlayer || RaceManager.Instance.RaceData.RaceType != RaceDB.RACE_TYPE.DRAG;
		}
	}
	
	public float CurrentSplineTime{
		get{
			return _currentSplineTime;
		}
		set
		{
			//MAX SPLINE TIME MAY LEGITIMATELY BE OUT OF THE BOUNDS OF 0-1 IF STARTING LANE ON THE INSIDE. IS OFFSET.
			if(Mathf.Abs(value) > 1.5f) {
				Debug.LogError(this.name + " CURRENT SPLINE TIME IS BEING SET TO: " + value);
			}
			_currentSplineTime = value;
		}
	}
	
	public float GetTargetDistanceAlongSpline()
	{
		// Look-ahead distance grows from 12.77 at standstill to 18.2 at speed 35 and above. At
		// speed 17.5 it is 12.77 + 0.5 × 5.43 ≈ 15.49.
		return MIN_TARGET_DISTANCE_ALONG_SPLINE + Mathf.Clamp01(_carEngine.EngineSpeed / SPEED_FOR_MAX_ALLOWABLE_DISTANCE) * (MAX_TARGET_DISTANCE_ALONG_SPLINE - MIN_TARGET_DISTANCE_ALONG_SPLINE);
	}
	
	public float ActualSplineTime{
		get{
			return _actualSplineTime;
		}
	}
	
	public float ActualMainSplineTime{
		get{
			// Drift races report progress on the spline actually being driven, not on the main
			// one.
			if(RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.DRIFT){
				return _actualSplineTime;
			}else{
				return _actualMainSplineTime;
			}
		}
	}

	private bool _useNOS = true;
	public bool UseNOS{
		get{return _useNOS;}
		set{_useNOS = value;}
	}

	#region Initializers
	/// <summary>
	/// UseAiSensor must already be set, because InitializeAiSensors checks it here. The engine must
	/// be fetched before GetGearToUseNOS, which reads its NOS table.
	/// </summary>
	public virtual void Initialize(AiSpline spline, int lane)
	{
		if(this.transform.root.CompareTag("AI")){
			_isAI = true;
		}
		
		InitializeSpline(spline, lane);
		_carEngine = this.gameObject.GetComponent<CarEngine>();
		_launchController = this.gameObject.GetComponent<LaunchController>();
		_carController = this.gameObject.GetComponent<CarController>();

		_splineFollowPID = this.gameObject.AddComponent<PID>();
		_splineFollowPID.pidName = "splineFollowPID";

		GameObject colliderContainer = EB.Util.GetObject(this.gameObject, "Collider", true);
		if(colliderContainer == null){
			colliderContainer = this.gameObject;
		}
		colliderContainer.tag = "AI";

		_gearToUseNOS = GetGearToUseNOS();

		InitializeAiSensors();
	}
	
	/// <summary>
	/// Builds two forward sensors, indexed by their enum value, which requires a MeshCollider on
	/// this object. They sit ±20% of the width from centre, a quarter of the height low and 40% of
	/// the length forward. FixedUpdate overwrites the 17 length and the 15 angle each step while
	/// sensors are in use.
	/// </summary>
	private void InitializeAiSensors(){
		if(!UseAiSensor){ return; }
		
		_aiSensors = new List<AiSensor>(2);
		for( int index = 0; index < 2; index++ ){
			_aiSensors.Add( null );
		}

		Vector3 size = Vector3.one;
		Vector3 center = Vector3.zero;

		MeshCollider col = this.gameObject.GetComponent<MeshCollider>();
		size = col.bounds.size;
		center = new Vector3(0f, col.bounds.center.y, 0f);
		
		GameObject sensorsRoot = new GameObject("AiSensors");
		sensorsRoot.transform.parent = this.gameObject.transform;
		sensorsRoot.transform.localPosition = Vector3.zero;
		sensorsRoot.transform.localRotation = Quaternion.identity;
		
		GameObject frontLeftRoot = new GameObject("LeftSensors");
		frontLeftRoot.transform.parent = sensorsRoot.transform;
		frontLeftRoot.transform.localRotation = Quaternion.identity;

		frontLeftRoot.transform.localPosition = center + new Vector3(size.x * -0.2f, size.y * -0.25f, size.z* 0.4f);
		
		AiSensor leftSensor = frontLeftRoot.AddComponent<AiSensor>();
		leftSensor.Initialize(frontLeftRoot, AiSensor.AI_SENSOR_TYPE.FRONT_LEFT);
		leftSensor._raycastDistance = 17f;
		_aiSensors[(int)AiSensor.AI_SENSOR_TYPE.FRONT_LEFT] = leftSensor;
		
		GameObject frontRightRoot = new GameObject("RightSensors");
		frontRightRoot.transform.parent = sensorsRoot.transform;
		frontRightRoot.transform.localRotation = Quaternion.identity;
		frontRightRoot.transform.localPosition = center + new Vector3(size.x * 0.2f, size.y * -0.25f, size.z* 0.4f);
		
		AiSensor rightSensor = frontRightRoot.AddComponent<AiSensor>();
		rightSensor.Initialize(frontRightRoot, AiSensor.AI_SENSOR_TYPE.FRONT_RIGHT);
		rightSensor._raycastDistance = 17f;
		_aiSensors[(int)AiSensor.AI_SENSOR_TYPE.FRONT_RIGHT] = rightSensor;

		if(RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.GETAWAY || RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.STREET_TO_GETAWAY){
			_aiSensors[(int)AiSensor.AI_SENSOR_TYPE.FRONT_LEFT]._raycastAngleVariation = 15f;
			_aiSensors[(int)AiSensor.AI_SENSOR_TYPE.FRONT_RIGHT]._raycastAngleVariation = 15f;
		}
	}
	
	/// <summary>
	/// A null spline is ignored. On the first call, the previous spline is set to the new one, so
	/// it is never null afterwards. The progress time is reset to zero after the lane is set.
	/// </summary>
	public void InitializeSpline(AiSpline spline, int lane)
	{
		if(spline == null){
			return;
		}
		
		if(_aiSpline == null){
			_prevAiSpline = spline;
		}else{
			_prevAiSpline = CurrentAiSpline;
		}
		_aiSpline = spline;
		
		SetCurrentLane(lane);
		_currentSplineTime = 0.0f;
	}
	#endregion

	private bool _steerAroundObstacles;
	#region CarGearing
	/// <summary>
	/// Shifting starts only after launch and is paused while the launch controller reports
	/// skidding. Below speed 4 the car is forced into first gear. A perfect-shift RPM of zero falls
	/// back to the red zone. Downshift happens below a tuned fraction of that RPM. Otherwise, AI in
	/// drag and drift upshifts early by a margin set by difficulty, and AI in street-type races at
	/// the full RPM. Race types not listed get no AI upshift here. The player always upshifts at
	/// the full RPM.
	/// </summary>
	public virtual void ShiftIfNeeded()
	{
		/* if player launched and is under control use the engine to determine when to shift
		the engine is updated with the drivetrain 
		the shift point in rpm might not the correct shift point
		*/
		if( AutoShift && _launchController.Launched ) {
			if( _launchController.Skidding ) {
				return;
			}
			/* don't shift into neutral when going really slow */
			if( _carEngine.EngineSpeed < 4.0f ) {
				_carEngine.CarGear.Gear = 1;
			}
			float perfectShiftRPM = _carEngine.PerfectShiftRPM;
			/* if the perfect shift rpm wasn't set then use the redzone */
			if(perfectShiftRPM == 0f){
				perfectShiftRPM = _carEngine.RPMRedZone;
			}
			if( _carEngine.RPM < Tuning.Instance.ShiftDownPerfectShiftRpmPercThreshold * perfectShiftRPM ) {
				_carEngine.ShiftDown();
			}
			else {
				// In drift races, first gear compares rev RPM instead of RPM.
				float compareRPM = _carEngine.Gear == 1 && RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.DRIFT ? _carEngine.RevRPM : _carEngine.RPM;
				
				if(_isAI){
					switch(RaceManager.Instance.RaceData.RaceType){
					case RaceDB.RACE_TYPE.DRAG:
					case RaceDB.RACE_TYPE.DRIFT:
						switch(_difficulty){
						case UserSettings.DIFFICULTY.NOVICE:
							if(compareRPM >= perfectShiftRPM - Tuning.Instance.DifficultyNoviceShiftRPM){
								_carEngine.ShiftUp();
							}
							break;
						case UserSettings.DIFFICULTY.EASY:
							if(compareRPM >= perfectShiftRPM - Tuning.Instance.DifficultyEasyShiftRPM){
								_carEngine.ShiftUp();
							}
							break;
						case UserSettings.DIFFICULTY.MEDIUM:
							if(compareRPM >= perfectShiftRPM - Tuning.Instance.DifficultyMediumShiftRPM){
								_carEngine.ShiftUp();
							}
							break;
						case UserSettings.DIFFICULTY.HARD:
						case UserSettings.DIFFICULTY.EXPERT:
							if(compareRPM >= perfectShiftRPM - Tuning.Instance.DifficultyHardShiftRPM){
								_carEngine.ShiftUp();
							}
							break;
						default:
							break;
						}
						break;
					case RaceDB.RACE_TYPE.STREET:
					case RaceDB.RACE_TYPE.TAKEDOWN:
					case RaceDB.RACE_TYPE.STREET_TO_GETAWAY:

						if(_carEngine.RPM >= perfectShiftRPM){
							_carEngine.ShiftUp();
						}
						break;
						
					}
					
				}else{
					if(_carEngine.RPM >= perfectShiftRPM){
						_carEngine.ShiftUp();
					}
				}
			}
		}
	}
	#endregion

	#region NOS
	protected bool _isAI;

	/// <summary>
	/// Fires NOS once, on reaching the chosen gear. After that _useNOS stays false unless UseNOS is
	/// set again.
	/// </summary>
	private void ApplyNOS(){
		if(!_useNOS){ return; }

		if(_carEngine.Gear == _gearToUseNOS){
			_carEngine.ApplyNOS();
			_useNOS = false;
		}
	}

	private int _gearToUseNOS = 2;

	/// <summary>
	/// Picks the first gear index whose NOS ratio is exactly 1. If none is, it logs an error and
	/// falls back to gear 2.
	/// </summary>
	private int GetGearToUseNOS()
	{
		for(int i = 0; i < _carEngine.CarNOS._NosGearRatio.Length; i++){
			if(_carEngine.CarNOS._NosGearRatio[i] == 1f){
				return i;
			}
		}
		
		EB.Debug.LogError("At least one gear to NOS ratio needs to be set to 1 for " + gameObject.transform.parent.parent.name);
		return 2;
	}
	#endregion
	
	#region LaneChange
	private bool CanChangeLane {
		get {
			return (RaceManager.Instance.RaceData.RaceType != RaceDB.RACE_TYPE.DRAG &&
			RaceManager.Instance.RaceData.RaceType != RaceDB.RACE_TYPE.DRIFT && !_steeringLocked);
		}
	}
	
	/// <summary>
	/// Lane changes are allowed only outside drag and drift, with steering unlocked and the car
	/// grounded. The lane is clamped to 0. The stats count and the event run whenever these guards
	/// pass, even if the lane did not change.
	/// </summary>
	public void ChangeLaneLeft()
	{
		if(!CanChangeLane) return;

		if(_carEngine != null && !_carEngine.CarGrounded){
			return;
		}

		// The flag is also raised again one frame later through the coroutine helper, in addition
		// to being set right away in SetCurrentLane.
		EB.Coroutines.NextFrame(EB.SafeAction.Wrap(this, () => {
			_changingLane = true;
		}));
		
		int newLane = _currentLane -1;
		if(newLane < 0)
		{
			newLane = 0;
		}
		
		SetCurrentLane(newLane);

		if(!_isAI && _playerController != null){
			_playerController.Stats.NumLaneChanges += 1;
		}

		if(OnChangeLaneLeft != null){
			OnChangeLaneLeft();
		}
	}

	public void ChangeLaneRight()
	{
		if(!CanChangeLane) return;

		if(_carEngine != null && !_carEngine.CarGrounded){
			return;
		}

		EB.Coroutines.NextFrame(EB.SafeAction.Wrap(this, () => {
			_changingLane = true;
		}));
		
		// Clamped to the last lane of the current spline, which loads the spline from
		// TrackGenerator if it was unset.
		int newLane = _currentLane + 1;
		if(newLane > CurrentAiSpline.Lanes.Length -1)
		{
			newLane = CurrentAiSpline.Lanes.Length-1;
		}
		
		SetCurrentLane(newLane);

		if(!_isAI && _playerController != null){
			_playerController.Stats.NumLaneChanges += 1;
		}

		if(OnChangeLaneRight != null){
			OnChangeLaneRight();
		}
	}
	#endregion
	
	#region Brake
	/// <summary>
	/// A nonzero rubber-band brake value replaces the computed brake. Otherwise no cornering brake
	/// is applied during a lane change. Below 15 degrees of steering or speed 20 the brake is
	/// released. Above that, brake = 0.75 × clamp01((angle-15)/25) + 0.25 × clamp01((speed-20)/70).
	/// For angle 27.5 and speed 55 that is 0.75 × 0.5 + 0.25 × 0.5 = 0.5.
	/// </summary>
	private void UpdateBrake()
	{
		if(RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.DRIFT){
			return;
		}

		if( _rubberBandBrakeOverwrite != 0f ) {
			_carEngine.Brake(_rubberBandBrakeOverwrite, CarEngine.BRAKE_TYPE.ALL, true);
		}
		else if( !ChangingLane ) {
			float steeringAngle = Mathf.Abs(_steerAngle);
			float steeringBrakeInput = 0f;
			float speedBrakeInput = 0f;
			float totalInput = 0f;

			if(steeringAngle < MIN_BRAKE_TURN_ANGLE || _carEngine.EngineSpeed < MIN_BRAKE_SPEED){
				_carEngine.Brake(0f, CarEngine.BRAKE_TYPE.ALL, true);
				return;
			}else{
				steeringBrakeInput = Mathf.Clamp01((steeringAngle - MIN_BRAKE_TURN_ANGLE)/ (MAX_CHANGING_LANE_STEER_ANGLE)); 
				speedBrakeInput = Mathf.Clamp01((_carEngine.EngineSpeed - MIN_BRAKE_SPEED) / (70f));

				totalInput = steeringBrakeInput * 0.75f + speedBrakeInput * 0.25f;

				_carEngine.Brake(totalInput, CarEngine.BRAKE_TYPE.ALL, true);
			}
		}
	}
	#endregion
	
	#region PID
	private void UpdatePID()
	{
		// While the PID slider panel is open, its hand-tuned gains are left alone.
		if(!_splineFollowPID.ShowSliderPanel)
		{
			_splineFollowPID.Kp = KP;
			_splineFollowPID.Kd = KD;
		}
	}
	#endregion 
	
	#region Spline Time
	private void UpdateSplineTime()
	{
		// Stops once one more step would reach the spline end, so time never reaches 1 here.
		if(_aiSpline == null || _currentSplineTime + _aiSpline.TimeIncrement >= 1f) {
			return;
		}

		if(RaceManager.Instance.RaceData == null){
			return;
		}

		// The first update outside drift races snaps the look-ahead time to the spline point
		// nearest the car, within a 50 threshold.
		if(!_initialSplineTimeSet && RaceManager.Instance.RaceData.RaceType != RaceDB.RACE_TYPE.DRIFT){
			_currentSplineTime = _aiSpline.GetTimeAtPointWithThreshold(this.transform.position, 50f);
			_initialSplineTimeSet = true;
		}

		int count = 0;
		float targetDistToSpline = GetTargetDistanceAlongSpline();
		Vector3 scaledPosition = Vector3.Scale(this.gameObject.transform.position, ZERO_Y);

		// Steps the look-ahead time forward until its lane point is at least the target distance
		// away in the XZ plane. It stops after six steps, so a car moving faster than that only
		// catches up over several frames.
		while(Vector3.Distance( Vector3.Scale(_aiSpline.GetPosition(_currentSplineTime, _currentLane), ZERO_Y ), scaledPosition ) < targetDistToSpline){
			_currentSplineTime += _aiSpline.TimeIncrement;
			count++;
			if(count > 5){ break; }
		}
		
		_currentSplineTimePosition = _aiSpline.GetPosition(_currentSplineTime, _currentLane);
		_currentSplineTimeForward = _aiSpline.GetForward(_currentSplineTime, _currentLane);

		count = 0;
		if(_aiSpline == _mainSpline){
			_mainSplineTime = _currentSplineTime;
		}else{
			// On a side spline, main-spline progress is tracked separately in five-times-larger
			// steps, along the lane the car held when it left the main spline.
			while(Vector3.Distance( Vector3.Scale(_mainSpline.GetPosition(_mainSplineTime, _prevSplineLastLane), ZERO_Y ), scaledPosition ) < targetDistToSpline){
				_mainSplineTime += _mainSpline.TimeIncrement * 5f;
				count++;
				if(count > 5){ break; }
			}
		}

		// The trailing times subtract the look-ahead distance in spline units. For example, 15 m
		// on a 1500 spline is 0.01 behind the look-ahead time.
		_actualSplineTime = Mathf.Clamp01(_currentSplineTime - GetTargetDistanceAlongSpline() / _aiSpline.SplineLength);
		_actualMainSplineTime = Mathf.Clamp01(MainSplineTime - GetTargetDistanceAlongSpline() / _mainSpline.SplineLength);
		_actualSplineTimePosition = _aiSpline.GetPosition(_actualSplineTime, _currentLane);
		_actualSplineTimeForward = _aiSpline.GetForward(_actualSplineTime, _currentLane);
	}
	#endregion
	
	#region Spline Follow
	private float LaneChangeSpeed {
		get {
			// Uses speed × 3.6. The ease speed falls linearly from the tuned maximum to the
			// minimum as speed moves between the two tuned engine-speed limits, so lane changes
			// ease more slowly at speed.
			float engineSpeed = _carEngine.EngineSpeed * 3.6f;
			
			float maxLaneChangeSpeed = GameplayTuning.Instance.LANE_CHANGE_MAX_SPEED;
			float minLaneChangeSpeed = GameplayTuning.Instance.LANE_CHANGE_MIN_SPEED;
			float minSpeedForLaneChange = GameplayTuning.Instance.LANE_CHANGE_MIN_ENGINE_SPEED;
			float maxSpeedForLaneChange = GameplayTuning.Instance.LANE_CHANGE_MAX_ENGINE_SPEED;
			
			float retVal = maxLaneChangeSpeed - (maxLaneChangeSpeed - minLaneChangeSpeed) * Mathf.Clamp01((engineSpeed - minSpeedForLaneChange)/(maxSpeedForLaneChange - minSpeedForLaneChange));
			
			return retVal;
		}
	}
	
	private const float MIN_TARGET_DISTANCE_ALONG_SPLINE = 12.77f;
	private const float MAX_TARGET_DISTANCE_ALONG_SPLINE = 18.2f;
	private const float MIN_ALLOWABLE_DIST_TO_NEXT_TRAFFIC_CAR = 15f;
	private const float MAX_ALLOWABLE_DIST_TO_NEXT_TRAFFIC_CAR = 45f;
	private const float SPEED_FOR_MAX_ALLOWABLE_DISTANCE = 35f;
	
	private const float MAX_ALLOWABLE_DISTANCE_FROM_DRIVING_LINE = 5f;
	private const float SPEED_FOR_MIN_SENSOR_EXTENSION = 10f;
	private const float SPEED_FOR_MAX_SENSOR_EXTENSION = 60f;
	
	private const float MINIMUM_FRONT_SENSOR_LENGTH = 20f;
	private const float MAXIMUM_FRONT_SENSOR_LENGTH = 35f;
	
	private const float STICK_TO_SPLINE_STRENGTH = 0f;
	private const float DISTANCE_FOR_MAX_STICK_TO_SPLINE_STRENGTH = 10f;

	private const float CHANGE_LANE_STICK_TO_SPLINE_STRENGTH = 0f;
	private const float DISTANCE_FOR_MAX_CHANGE_LANE_STICK_TO_SPLINE_STRENGTH = 10f;
	
	private const float NUM_CAR_LENGTH_ALLOW_PASS_FINISH_LINE = 1f;
	
	protected Vector3 _localAheadTarget = Vector3.zero;
	protected Vector3 _worldAheadTarget = Vector3.zero;
	protected Vector3 GetLocalAheadTarget(){
		// Must run each frame to advance the lane-change easing. It also stores _worldAheadTarget,
		// which SetCurrentLane reads on the next lane change.
		_xDiff = EB.Util.InverseTransformPoint(_actualSplineTimeForward, Vector3.up, _actualSplineTimePosition, _driftPivot.transform.position).x;

		// The decay rate is LaneChangeSpeed × (2 - clamp01(|start offset|/10)). For a start offset
		// of 5 the multiplier is 1.5, so small lane shifts settle faster than wide ones. Offsets
		// of 10 or more decay at the base rate.
		_aimingXDiff = Mathf.Lerp(_aimingXDiff, 0f, Time.deltaTime * (LaneChangeSpeed + LaneChangeSpeed * (1f - Mathf.Clamp01(Mathf.Abs(_startAimingXDiff) / 10f))));
		
		if(ChangingLane)
		{
			_laneChangeBrakeTimer += Time.deltaTime;
		};

		// The aim point is the look-ahead spline point shifted sideways by the remaining offset.
		// It is returned in drift-pivot space for the turn angle.
		_worldAheadTarget = EB.Util.TransformPoint(_currentSplineTimeForward, Vector3.up, _currentSplineTimePosition, new Vector3(_aimingXDiff, 0f, 0f));

		return _driftPivot.InverseTransformPoint(_worldAheadTarget);
	}
	
	private void UpdateSteeringSettings()
	{
		// Divides by 3.6, unlike LaneChangeSpeed and ApplyEBrake, which multiply.
		float engineSpeed = _carEngine.EngineSpeed / 3.6f;
		_steeringSettings = null;
		// Keeps the last entry whose threshold is above the speed, so the result depends on list
		// order. With no match, the final entry is used. The list must not be empty.
		for(int i = 0; i < _carEngine.CarWheels._steeringSettings.Count; i++)
		{
			if(engineSpeed < _carEngine.CarWheels._steeringSettings[i].speedThreshold)
			{
				_steeringSettings = _carEngine.CarWheels._steeringSettings[i];
			}
		}
		
		if(_steeringSettings == null)
		{
			_steeringSettings = _carEngine.CarWheels._steeringSettings[_carEngine.CarWheels._steeringSettings.Count - 1];
		}
	}
	
	private float KP {
		get {
			return _steeringSettings.Kp;
		}
	}
	private float KD {
		get {
			return _steeringSettings.Kd;
		}
	}
	#endregion
	
	#region EBrake
	/// <summary>
	/// No e-brake below 10 after the ×3.6 scaling. Above that, strength is speed / 40 × multiplier;
	/// for example, 80 with multiplier 1 gives 2.
	/// </summary>
	private void ApplyEBrake(float eBrakeMultiplier)
	{
		float engineSpeed = _carEngine.EngineSpeed * 3.6f;
		if(engineSpeed < 10f){ return; }

		_carEngine.ApplyEBrake(true, engineSpeed / MAX_BRAKE_TURN_ANGLE * eBrakeMultiplier);
	}
	#endregion
	#region Debug
	void OnDrawGizmos(){
		// Draws the steering line from the drift pivot to the last look-ahead target.
		if(_aiSpline == null || _currentSplineTime >= 1f)
		{
			return;
		}

		Debug.DrawLine(_driftPivot.transform.position, _driftPivot.transform.TransformPoint(_localAheadTarget), Color.cyan);
	}
	
	protected DebugGraph _graphA;
	protected DebugGraph _graphB;
	
	/// <summary>
	/// Loads graph A from Resources if needed and optionally graph B, placed to the right of A's
	/// background width and drawn in green.
	/// </summary>
	private void InitializeDebugGraph(bool showTwoGraph = false){
		if(_graphA == null){
			_graphA = (Instantiate(Resources.Load("Prefab_Debug/DebugGraph")) as GameObject).GetComponent<DebugGraph>();
		}
		
		_graphA._location = new Vector2(50f, 150f);
		_graphA._widthScale = 1;
		
		if(!showTwoGraph){ return; }
		
		if(_graphB == null){
			_graphB = (Instantiate(Resources.Load("Prefab_Debug/DebugGraph")) as GameObject).GetComponent<DebugGraph>();
		}
		
		_graphB._location = new Vector2(_graphA._bgSize.x + 100f, 150f);
		_graphB._graphColor = Color.green;
		_graphB._widthScale = 1;
	}
	
	private void UpdateDebugGraph(string label_A, int min_A, int max_A, float point_A, string label_B = null, int min_B = 0, int max_B = 0, float point_B = 0){
		if(_graphA != null && _graphA != null){
			_graphA._label = label_A;
			_graphA._min = min_A;
			_graphA._max = max_A;
			AddPlayerDebugGraphPoint(ref _graphA, point_A);
		}
		
		if(label_B != null && _graphB != null){
			_graphB._label = label_B;
			_graphB._min = min_B;
			_graphB._max = max_B;
			AddPlayerDebugGraphPoint(ref _graphB, point_B);
		}
	}
	
	private void AddPlayerDebugGraphPoint(ref DebugGraph debugGraph, float point){
		if(debugGraph == null){ return; }
		
		debugGraph.AddPoint(point);
	}
	#endregion
	
	#region Throttle
	/// <summary>
	/// Returns true when throttle was reduced because of traffic ahead. If both sensors hit, the
	/// left sensor's object decides the lane check. Traffic in another lane keeps full throttle.
	/// Otherwise the nearest hit decides: under 7 the car holds speed 3.2 ±1, under 12 it gets half
	/// throttle, and beyond that full throttle.
	/// </summary>
	private bool MaintainSpeedIfHittingTraffic (){
		float leftDist = 0f;
		float rightDist = 0f;
		
		bool hittingLeft = _aiSensors[(int)AiSensor.AI_SENSOR_TYPE.FRONT_LEFT].IsCollidingWith(AiSensor.COLLIDING_OBJECT_TYPE.TRAFFIC);
		bool hittingRight = _aiSensors[(int)AiSensor.AI_SENSOR_TYPE.FRONT_RIGHT].IsCollidingWith(AiSensor.COLLIDING_OBJECT_TYPE.TRAFFIC);
		
		if(hittingLeft){
			leftDist = _aiSensors[(int)AiSensor.AI_SENSOR_TYPE.FRONT_LEFT].DistanceToCollider;
		}
		
		if(hittingRight){
			rightDist = _aiSensors[(int)AiSensor.AI_SENSOR_TYPE.FRONT_RIGHT].DistanceToCollider;
		}

		if(hittingLeft || hittingRight){

			GameObject colObj = null;
			
			if(hittingLeft){
				colObj = _aiSensors[(int)AiSensor.AI_SENSOR_TYPE.FRONT_LEFT].ClosestCollidingObject;
			}else{
				colObj = _aiSensors[(int)AiSensor.AI_SENSOR_TYPE.FRONT_RIGHT].ClosestCollidingObject;
			}

			if(colObj.CompareTag("Traffic")){
				if(colObj.GetComponent<AiTrafficVehicle>().lane != _currentLane)
				{
					EngineThrottle = 1f;
					return false;
				}
			}

			float minDist = 0f;
			
			if(hittingLeft && hittingRight){
				minDist = Mathf.Min(leftDist, rightDist);
			}else{
				minDist = hittingLeft ? leftDist : rightDist;
			}
			
			if(minDist < 7f){
				MaintainSpeed(3.2f, 1f);
				return true;
			}else if (minDist < 12f){
				EngineThrottle = 0.5f;
				return true;
			}else{
				EngineThrottle = 1f;
				return false;
			}
		}
		
		EngineThrottle = 1f;
		return false;
		
	}
	
	/// <summary>
	/// A target speed of 0 means no limit and gives full throttle. Inside the band, throttle falls
	/// linearly from 0.5 at the low end to 0 at the high end. For 3.2 ±1 at speed 3.2, that is
	/// (4.2-3.2)/2 × 0.5 = 0.25. Above the band the car coasts and applies brakeAmount. Below it
	/// the brake is released and throttle is full.
	/// </summary>
	public void MaintainSpeed(float speed, float speedRange, float brakeAmount = 0f){
		if(speed == 0f){
			EngineThrottle = 1f;
			return;
		}
		
		float minSpeed = speed - speedRange;
		float maxSpeed = speed + speedRange;
		
		if(_carEngine.EngineSpeed >= minSpeed && _carEngine.EngineSpeed <= maxSpeed){
			EngineThrottle = ((maxSpeed - _carEngine.EngineSpeed) / (maxSpeed - minSpeed)) * 0.5f;
		}else if (_carEngine.EngineSpeed > maxSpeed){
			EngineThrottle = 0f;
			_carEngine.Brake(brakeAmount, CarEngine.BRAKE_TYPE.ALL, true);
		}else{
			EngineThrottle = 1f;
			_carEngine.Brake(0f, CarEngine.BRAKE_TYPE.ALL, true);
		}
	}
	
	public void ToggleAiSensors(bool enabled){
		for(int i = 0; i < _aiSensors.Count; i ++){
			_aiSensors[i].Enabled = enabled;
		}
	}

	#endregion

	#region Utilities
	/// <summary>
	/// Writes are dropped until the local launch completes. After that the value is scaled by the
	/// rubber-band multiplier, so 1 with a multiplier of 0.9 gives 0.9.
	/// </summary>
	protected float EngineThrottle{
		set
		{
			if(RaceManager.Instance.LocalLaunchController.LaunchStatus == LaunchController.LAUNCH_STATUS.COMPLETE){
				_carEngine.Throttle = value * _rubberBandThrottleMultiplier;
			}
		}
	}
	#endregion

	protected void CheckIfCrossingFinishLine(){
		// Does nothing until SetMaxFinishSplineTime has set a nonzero limit.
		if(!_maxFinishSplineTimeInitialized || _maxFinishSplineTime == 0f){ return; }

		// Fires the finish-line callback for the root object each LateUpdate while the race state
		// is STARTED and progress is past the limit.
		if(ActualMainSplineTime >= _maxFinishSplineTime && _finishLineObj != null 
		&& RaceManager.Instance != null && RaceManager.Instance.RaceState == RaceManager.RACE_STATE.STARTED){
			EB.Debug.LogError("Calling 'OnCrossingFinishLine' from AiDriver --- ActualMainSplineTime: " + ActualMainSplineTime + " --- MaxFinishSplinTime: " + _maxFinishSplineTime + " --- FinishSplineTime: " + RaceManager.Instance.FinishSplineTime);
			_finishLineObj.OnCrossingFinishLine(this.transform.root.gameObject);
		}
	}
}
