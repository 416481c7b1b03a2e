/*
 * Simulates a car's drivetrain, braking and steering on top of Unity wheel colliders and a
 * Rigidbody, and feeds the resulting RPM and speed to the engine sound and visuals. Initialize
 * gathers the gear, torque, weight, wheels, suspension, NOS and misc components from the car's
 * drivetrain object and builds four wheel colliders in PART_SPOT order. It must run first, because
 * both update methods return until it finishes. While the engine is on, Update or FixedUpdate
 * (chosen by a flag) calls UpdateEngine. That step computes drag, rolling resistance and a
 * traction-capped drive force, drives the colliders and steering, and derives RPM from wheel
 * speed. Velocity is then measured from transform motion or, in the rigidbody-free mode,
 * integrated from the summed longitudinal force, and upshifts above first gear hold the car in
 * neutral for a flywheel delay while RPM blends from its old value.
 */
using UnityEngine;
using System;

using System.Collections.Generic;
using System.Linq;

public class CarEngine : MonoBehaviour
{
    /// <summary>
    /// In the shown code this value serves as the gap passed to GUILayout.Space between rows of the
    /// engine tuner.
    /// </summary>
    private const float SUSPENSION_ENABLE_SPEED_THRESHOLD = 10.0f;
    private const float WHEEL_TURN_SPEED = 20.0f;
    /// <summary>
    /// Steering limit in degrees either way: Turn clamps requests to ±40, and UpdateWheels falls
    /// back to it for _steerAngleMax when auto-steer is off or the car is no faster than the peak
    /// slip.
    /// </summary>
    public const float MAX_STEERING = 40.0f;

    private const float QUARTER_MILE_IN_METERS = 402.336f;

    /// <summary>
    /// Used in pairs by the wheel and engine RPM math, so 600 rpm becomes about 62.8 rad/s and
    /// converts back to 600.
    /// </summary>
    private const float RPM_TO_RADSEC = 0.10471976f;	// 1 RPM = 0.1047198 rad/sec
    private const float RADSEC_TO_RPM = 9.549296f;	// 1 rad/sec = 9.549296 RPM

    /// <summary>
    /// The enum order matters: InitializeWheels adds wheels while iterating these values, so each
    /// spot's integer value is its index in _wheelData, which the FL/FR/RL/RR properties and the
    /// hard-coded indices 0 to 3 rely on.
    /// </summary>
    public enum PART_SPOT
    {
        FRONT_LEFT,
        FRONT_RIGHT,
        REAR_LEFT,
        REAR_RIGHT
    }

    /// <summary>
    /// Per-wheel bundle built by InitializeWheels: the wheel object whose yaw TurnFrontWheels sets,
    /// the wheelaGameObj that UpdateWheels spins in the rigidbody-free and ghost modes, the Unity
    /// WheelCollider, its CarWheelCollider wrapper, and the collider's local position after the
    /// side offset.
    /// </summary>
    public class WheelData
    {
        public GameObject wheelGameObj = null;
        public GameObject wheelaGameObj = null;
        public WheelCollider wheelCollider = null;
        public PART_SPOT type = PART_SPOT.FRONT_LEFT;
        public bool floorContact = false;
        public CarWheelCollider carWheelCollider = null;
        public Vector3 startPos = Vector3.zero;
    }

    private const int TOTAL_WHEELS = 4;

    public enum BRAKE_TYPE
    {
        FRONT,
        REAR,
        ALL,
    }

    /// <summary>
    /// Selects which axle ApplyTraction writes brake input to; each Brake(float, ...) call replaces
    /// it, and ALL is the starting value.
    /// </summary>
    private BRAKE_TYPE _brakeType = BRAKE_TYPE.ALL;

    private CarDifferential _carDifferential = null;
    private CarGear _carGear = null;
    private CarTorque _carTorque = null;
    private CarWeight _carWeight = null;
    private CarWheels _carWheels = null;
    private CarBrake _carBrake = null;
    private CarSuspension _carSuspension = null;
    private CarNOS _carNOS = null;
    private CarVisuals _carVisuals = null;
    private CarMisc _carMisc = null;

    private CarAntiRoll _carAntiRollFront = null;
    private CarAntiRoll _carAntiRollRear = null;
    private CarDB.CarMetaData _carMetaData = null;

    private GameObject _carBody = null;

    /// <summary>
    /// Filled by InitializeWheels with four entries; it is empty until Initialize runs, so the
    /// wheel properties and CarGrounded throw an index exception if read earlier.
    /// </summary>
    private List<WheelData> _wheelData = new List<WheelData>();

    /// <summary>
    /// Brake input scaled by _brakeMax (1000 at full input) before UpdateWheels splits it between
    /// the axles by _brakeBalance.
    /// </summary>
    private float _brakeSlip = 0f;
    private float _brakeMax = 1000f;

    private float _frontMotorSlip = 0.0f;
    private float _frontBrakeSlip = 0f;

    private float _rearMotorSlip = 0.0f;
    private float _rearBrakeSlip = 0f;

    private float _motorBalance = 0.5f;
    private float _brakeForceFactor = 1f;
    /// <summary>
    /// At 0.5 both axles get the full _brakeSlip; values above 0.5 reduce the front share and
    /// values below reduce the rear share (see UpdateWheels).
    /// </summary>
    private float _brakeBalance = 0.5f;

    private float _steerLeft = 0f;
    private float _steerRight = 0f;
    private float _steerAngle = 0f;
    private float _steerAngleMax = 0f;
    private bool _manualSteer = false;

    private float _motorInput = 0f;
    private float _brakeInput = 0f;
    private float _handbrakeInput = 0f;

    private bool _brakeLightsOn = false;

    private RevEngineModel _revEngineSound;
    private CarAudio _carAudio;

    /// <summary>
    /// Raised with the car's AI flag, and only when a shift actually changed gear.
    /// </summary>
    public event EB.Action<bool> OnShiftUp;
    public event EB.Action<bool> OnShiftDown;

    #region Properties

    /// <summary>
    /// The four wheel accessors index _wheelData by PART_SPOT order and are valid only after
    /// Initialize.
    /// </summary>
    public CarWheelCollider CarWheelColliderFL
    {
        get { return _wheelData[0].carWheelCollider; }
    }
    public CarWheelCollider CarWheelColliderFR
    {
        get { return _wheelData[1].carWheelCollider; }
    }
    public CarWheelCollider CarWheelColliderRL
    {
        get { return _wheelData[2].carWheelCollider; }
    }
    public CarWheelCollider CarWheelColliderRR
    {
        get { return _wheelData[3].carWheelCollider; }
    }
    public CarTorque CarTorque
    {
        get { return _carTorque; }
    }
    public CarGear CarGear
    {
        get { return _carGear; }
    }
    public CarWeight CarWeight
    {
        get { return _carWeight; }
    }
    public CarBrake CarBrake
    {
        get { return _carBrake; }
    }
    public CarWheels CarWheels
    {
        get { return _carWheels; }
    }
    public CarSuspension CarSuspension
    {
        get { return _carSuspension; }
    }
    public CarDifferential CarDifferential
    {
        get { return _carDifferential; }
    }
    public CarNOS CarNOS
    {
        get { return _carNOS; }
    }
    public CarVisuals CarVisuals
    {
        get { return _carVisuals; }
    }
    public CarAudio CarAudio
    {
        get { return _carAudio; }
    }
    public CarMisc CarMisc
    {
        get { return _carMisc; }
    }
    public GameObject CarBody
    {
        get { return _carBody; }
    }

    private float _rollExaggerationAmount = 0f;
    public float RollExaggerationAmount
    {
        get { return _rollExaggerationAmount; }
        set { _rollExaggerationAmount = value; }
    }

    private float _rollingResistanceMultiplier = 1f;
    public float RollingResistanceMultiplier
    {
        get { return _rollingResistanceMultiplier; }
        set { _rollingResistanceMultiplier = value; }
    }

    private float _simulateWheelAngle = 0f;
    public float SimulateWheelAngle
    {
        get { return _simulateWheelAngle; }
        set { _simulateWheelAngle = value; }
    }

    /// <summary>
    /// The setter also forwards the value to CarVisuals, which Initialize adds only while the
    /// application is playing, so it needs an initialized car in play mode.
    /// </summary>
    private bool _simulateSpeedWithNoRigidbody = false;
    public bool SimulateRigidBody
    {
        get { return _simulateSpeedWithNoRigidbody; }
        set
        {
            _simulateSpeedWithNoRigidbody = value;
            _carVisuals.SimulateRigidBody = value;
        }
    }

    private bool _isGhostCar = false;
    public bool IsGhostCar
    {
        get { return _isGhostCar; }
        set { _isGhostCar = value; }
    }

    /// <summary>
    /// Kept within 0..1 by SetSimulateTractionModifier.
    /// </summary>
    private float _simulateTractionMultiplier = 1f;
    public float SimulateTractionModifier
    {
        get { return _simulateTractionMultiplier; }
    }

    public bool ManualSteer
    {
        get { return _manualSteer; }
        set { _manualSteer = value; }
    }

    private bool _revving = true;
    public bool Revving
    {
        get { return _revving; }
        set { _revving = value; }
    }

    private bool _updateEngineSound = true;
    public bool UpdatingEngineSound
    {
        get { return _updateEngineSound; }
        set { _updateEngineSound = value; }
    }
 
    public bool FlywheelInEffect
    {
        get { return _flywheelInEffect; }
    }

    public CarDB.CarMetaData CarMetaData
    {
        get { return _carMetaData; }
    }

    /// <summary>
    /// True only when all four wheels report ground contact, while CarTouchingGround below needs
    /// just one.
    /// </summary>
    public bool CarGrounded
    {
        get
        {
            return _wheelData[0].carWheelCollider.Grounded && 
                     _wheelData[1].carWheelCollider.Grounded && 
                     _wheelData[2].carWheelCollider.Grounded && 
                     _wheelData[3].carWheelCollider.Grounded;
        }
    }

    public bool CarTouchingGround
    {
        get
        {
            return _wheelData[0].carWheelCollider.Grounded ||
                    _wheelData[1].carWheelCollider.Grounded ||
                    _wheelData[2].carWheelCollider.Grounded ||
                    _wheelData[3].carWheelCollider.Grounded;
        }
    }

    public float RevRPM
    {
        get
        {
            return _revRPM;
        }
        set
        {
            _revRPM = value;
        }
    }
    public Vector3 TransformVelocity
    {
        get
        {
            return _transformVelocity;
        }
    }
    
    public float SteerLeft
    {
        get
        {
            return _steerLeft;
        }
    }

    public float SteerRight
    {
        get
        {
            return _steerRight;
        }
    }

    /// <summary>
    /// Average driven-wheel rpm converted to rad/s; UpdateRPM uses it as the wheel speed when a
    /// Rigidbody drives the car.
    /// </summary>
    public float MotorWheelRadianPerSecond
    {
        get
        {
            return CarEngine.RPM_TO_RADSEC * MotorWheelRPM;
        }
    }

    public float NonMotorWheelRadianPerSecond
    {
        get
        {
            return CarEngine.RPM_TO_RADSEC * NonMotorWheelRPM;
        }
    }

    public float WheelTurnAngle
    {
        get
        {
            return _wheelTurnAngle;
        }
        set
        {
            _wheelTurnAngle = value;
        }
    }

    public float TurnAngle
    {
        get
        {
            return _steerAngle;
        }
    }
    
    public float AccelerationMagnitude
    {
        get
        {
            return _engineAccelerationMagnitude;
        }
    }

    public float EngineSpeed
    {
        get
        {
            return _engineSpeed;
        }
    }
    public float RPM
    {
        get
        {
            return _rpm;
        }
    }
    public float DisplayRPM
    {
        get
        {
            return _displayRPM;
        }
    }
    public float RPMRedZone
    {
        get
        {
            return _carTorque.UpgradedRedZone;
        }
    }

    public float Torque
    {
        get
        {
            return _carTorque.GetTorqueInNm(_rpm);
        }
    }

    public int Gear
    {
        get
        {
            return _carGear.Gear;
        }
    }

    public bool EngineOn
    {
        get
        {
            return _engineON;
        }
    }

    public float AngleToReach
    {
        get
        {
            return _angleToReach;
        }
    }

    public float EngineVolume
    {
        get { return _revEngineSound.Volume; }
    }

    public float DistanceModulateEngineVolume { get; set; }
    public float DistanceModulateSFXVolume { get; set; }
    public float GeneralModulateEngineVolume { get; set; }

    /// <summary>
    /// Threshold on the smoothed brake input: with lerped braking at 60 fps, a full press reaches
    /// 0.25 after one Brake call, already past 0.1.
    /// </summary>
    public bool Braking
    {
        get
        {
            return _brakeInput > 0.1f;
        }
    }

    /// <summary>
    /// The lights also show whenever the throttle is exactly zero, so a coasting car lights them
    /// without any brake input.
    /// </summary>
    public bool BrakeLightsOn
    {
        get
        {
            return _brakeLightsOn || Throttle == 0f;
        }
    }

    public bool EBraking
    {
        get
        {
            return false;
        }
    }
    /// <summary>
    /// Only the rear-left wheel is sampled: forward slip above 5 or sideways slip above 2.5 counts
    /// as skidding, and ForceToggleSkidding can force the result to true regardless.
    /// </summary>
    public bool TiresSkidding
    {
        get
        {
            return _forceSkidding ||
                                    (Mathf.Abs(_wheelData[2].carWheelCollider.ForwardSlipRatio) > 5.0f ||
                                    Mathf.Abs(_wheelData[2].carWheelCollider.SidewaySlipRatio) > 2.5f);
        }
    }    
    public float PerfectShiftRPM
    {
        get
        {
            return _carTorque.PerfectShiftRPM(_carGear.Gear);
        }
    }
    public Vector2 DifferentialWheelForwardFriction
    {
        get
        {
            return _carWheels.GetDifferentialWheelForwardFriction(_carDifferential._carDifferential);
        }
    }
    public bool RotateWheelsFront
    {
        set
        {
           _carVisuals.RotateWheelsFront = value;
        }
    }
    public bool RotateWheelsRear
    {
        set
        {
            _carVisuals.RotateWheelsRear = value;
        }
    }
    /// <summary>
    /// Entering neutral also zeroes the stored throttle, so after leaving neutral the wheels get no
    /// motor input until Throttle is set again.
    /// </summary>
    public bool InNeutral
    {
        get
        {
            return _inNeutral;
        }
        set
        {
            _inNeutral = value;
            if (value == true)
            {
                _motorInput = 0f;
            }
        }
    }
    /// <summary>
    /// Values are clamped to 0..1 (1.4 becomes 1, -0.2 becomes 0), and any value is stored as 0
    /// while in neutral.
    /// </summary>
    public float Throttle
    {
        get
        {
            return _motorInput;
        }
        set
        {
            if (_inNeutral == false)
            {
                _motorInput = Mathf.Clamp01(value);
            }
            else
            {
                _motorInput = 0f; 
            }
         }
    }
    public bool Initialized
    {
        get
        {
            return _initialized;
        }
    }
    #endregion

    #region Car Engine Variables
    private bool _rotateFrontWheels = true;
    private float DRAG_CONSTANT;
    private float _rollingResistanceConstant;

    private float _engineSpeed = 0f;
    private float _transformSpeed = 0f;

    private Vector3 _transformVelocity = Vector3.zero;
    private Vector3 _prevTransformVelocity = Vector3.zero;
    private Vector3 _engineVelocity = Vector3.zero;
    private Vector3 _prevEngineVelocity = Vector3.zero;
    private Vector3 _transformPosition = Vector3.zero;
    private Vector3 _prevTransformPosition = Vector3.zero;
    private Vector3 _engineAcceleration = Vector3.zero;
    
    private float _engineAccelerationMagnitude = 0f;

    private Vector3 _tractionForce = Vector3.zero;
    private Vector3 _dragForce = Vector3.zero;
    private Vector3 _rollingResistance = Vector3.zero;
    
    private float _engineForceUsingFtLb = 0f;

    private bool _forceSkidding = false;

    private float _rpm = 0f;
    private float _revRPM = 0f;
    private float _displayRPM = 0f;

    private float _wheelTurnAngle = 0f;
    private float _angleToReach = 0f;

    private bool _dampSteering = false;
    private float _dampSteeringMultiplier = 0f;

    private bool _inNeutral = false;
    private bool _forceNeutral = false;
    private bool _engineON = false;
    private bool _isAI = false;

    private Vector3 _rigidbodyInterialTensor = Vector3.zero;

    private float _engineSoundLoad = 1f;
    private Vector3 _origBodyAngle = Vector3.zero;
    private Vector3 _origBodyPosition = Vector3.zero;
    #endregion

    #region Physix

    private float _flywheelOldRPM;
    private bool _flywheelInEffect = false;
    private float _flywheelTimeSinceShiftUp = 0f;

    #endregion

    #region Car Engine Helper Variables

    private bool _initialized = false;

    private bool _fixedUpdateCarEngine = false;

    #endregion

    #region CarEngine Method

    /// <summary>
    /// Must be called once before the component does anything, because _initialized is set only at
    /// the end. The sibling components are initialized from the metadata first because later steps
    /// read them: the drag constant needs CarMisc and CarWheels, and InitializeWheels needs
    /// CarSuspension, CarWheels and CarDifferential. The anti-roll components must also exist
    /// before InitializeWheels, which hands them their wheel pairs.
    /// </summary>
    public void Initialize(bool ignoreAudio, bool disableAntiRoll, bool simulateSpeedWithNoRigidbody, bool fixUpdateCarEngine, CarDB.CarMetaData carMetaData)
    {
        GameObject carEngineMainObject = EB.Util.GetObject(gameObject, "CarEngine", true);

        // The drivetrain object is reparented to the root of this car's hierarchy before its named
        // sub-objects are fetched from it.
        carEngineMainObject.transform.parent = transform.root;
        
        GeneralModulateEngineVolume = 1f;
        DistanceModulateEngineVolume = 1f;

        _carMetaData = carMetaData;
        _carDifferential = EB.Util.GetObject(carEngineMainObject, "CarDifferential", true).GetComponent<CarDifferential>();
        
        _carGear = EB.Util.GetObject(carEngineMainObject, "CarGear", true).GetComponent<CarGear>();
        _carGear.Initialize(carMetaData);

        _carTorque = EB.Util.GetObject(carEngineMainObject, "CarTorque", true).GetComponent<CarTorque>();
        _carTorque.Initialize(carMetaData);

        _carWeight = EB.Util.GetObject(carEngineMainObject, "CarWeight", true).GetComponent<CarWeight>();
        _carWeight.Initialize(carMetaData);

        _carWheels = EB.Util.GetObject(carEngineMainObject, "CarWheels", true).GetComponent<CarWheels>();
        _carWheels.Initialize(carMetaData);

        _carBrake = EB.Util.GetObject(carEngineMainObject, "CarBrake", true).GetComponent<CarBrake>();

        _carSuspension = EB.Util.GetObject(carEngineMainObject, "CarSuspension", true).GetComponent<CarSuspension>();
        _carSuspension.Initialize(carMetaData);

        _carNOS = EB.Util.GetObject(carEngineMainObject, "CarNOS", true).GetComponent<CarNOS>();
        _carNOS.Initialize(carMetaData, false);

        _carMisc = EB.Util.GetObject(carEngineMainObject, "CarMisc", true).GetComponent<CarMisc>();
        _carMisc.Initialize(carMetaData);

        _revEngineSound = GetComponent<RevEngineModel>();
        _carBody = EB.Util.GetObject(gameObject, "Body", true);

        // CarVisuals is added only in play mode; in edit mode _carVisuals stays null, so
        // SimulateRigidBody, the RotateWheels setters and the rigidbody-free branch of
        // UpdateWheels need play mode.
        if (Application.isPlaying == true)
        {
            _carVisuals = gameObject.AddComponent<CarVisuals>();
        }

        if (disableAntiRoll == false)
        {
            _carAntiRollFront = gameObject.AddComponent<CarAntiRoll>();
            _carAntiRollRear = gameObject.AddComponent<CarAntiRoll>();
        }

        // Drag factor built as 1.29 × frontal area × coefficient × 0.5; UpdateDragForce multiplies
        // it by speed and by velocity, so drag grows with the square of speed.
        DRAG_CONSTANT = 1.29f * _carMisc.FrontalArea
                        * _carMisc.CoefficientOfFriction * 0.5f;

        // Rolling resistance reuses the drag factor scaled by the wheels' FrictionDrag, but
        // UpdateRollingResistance applies it linearly to velocity.
        _rollingResistanceConstant = _carWheels.FrictionDrag * DRAG_CONSTANT;

        InitializeWheels(fixUpdateCarEngine);
        EnableContactShadow();
        EnableSkidMarks();
        ShowHeadLights();

        if (Application.isPlaying == true)
        {
            _carVisuals.Initialize(_wheelData, this);
        }

        // The car starts with the engine off, which also mutes the engine sound, and in gear 0, so
        // nothing drives until ToggleEngineOn(true) is called.
        ToggleEngineOn(false);
        _carGear.Gear = 0;
        ManualSteer = false;

        // The spawn-time forward direction is frozen here; the rigidbody-free simulation pushes
        // traction and braking along it, and StartMoving sets its tracked velocity along it.
        _initialForwardDirection = this.transform.forward;

        // Full-brake force pointing backward along that direction; LongtitudinalForceVector scales
        // it by _brakeInput, so an input of 0.5 adds half of BrakeTorqueInFtLb against the
        // starting heading.
        _simulateSpeedMaxBrakeForce = _carBrake.BrakeTorqueInFtLb * _initialForwardDirection * -1f;

        // A car counts as AI when its parent carries the "AI" tag; a car without a parent stays a
        // player car.
        if(this.transform.parent != null)
        {
            _isAI =this.transform.parent.tag == "AI";
        }

        // The audio prefab is loaded for player cars, and for AI cars only when the device is not
        // flagged slow and the AI engine sound debug setting is on; otherwise _carAudio stays
        // null, and each use of it in this class checks for that.
        if (!ignoreAudio)
        {
            if (_isAI == false || (PerformanceManager.Instance.SlowDevice == false && DebugSettings.AiEngineSound == true))
            {
                var car_audio = GameObject.Instantiate(EB.Assets.Load<UnityEngine.Object>("Prefab_Audio/CarAudio")) as GameObject;
                car_audio.transform.parent = transform;
                car_audio.transform.localPosition = Vector3.zero;
                _carAudio = car_audio.GetComponent<CarAudio>();

                if (_carAudio != null)
                {
                    _carAudio.AI = _isAI;
                    _carAudio.SetAspiration(_carMetaData.AspirationType);
                }
            }
        }

        if (GetComponent<Rigidbody>() != null)
        {
            gameObject.GetComponent<Rigidbody>().centerOfMass = _carWeight.CenterOfMass;
        }

        // The body's local pose is saved after setup so that AdjustSuspension and ResetSuspension
        // offset from this baseline instead of adding up.
        _origBodyAngle = _carBody.transform.localEulerAngles;
        _origBodyPosition = _carBody.transform.localPosition;

        _simulateSpeedWithNoRigidbody = simulateSpeedWithNoRigidbody;
        
        _fixedUpdateCarEngine = fixUpdateCarEngine;
        
        _initialized = true;
    }

    /// <summary>
    /// One simulation step, run from Update or FixedUpdate while the engine is on. The order
    /// carries data forward: drag and rolling resistance come first, UpdateEngineForce caps the
    /// drive force by traction, and UpdateTractionForce turns that force into a vector.
    /// UpdateWheels then applies brake and motor input, and UpdateRPM runs after the flywheel and
    /// steering updates. Because steering is updated after UpdateWheels, the colliders get the
    /// steering angles UpdateSteering left from the previous step.
    /// </summary>
    public void UpdateEngine(float deltaTime)
    {
        UpdateDragForce();
        UpdateRollingResistance();
        UpdateEngineForce();

        UpdateTractionForce();

        UpdateFlywheel(deltaTime);
        UpdateWheels(deltaTime);
        UpdateSteering(deltaTime);
        UpdateRPM();

        if (_updateEngineSound == true)
        {
            UpdateEngineSound();
        }

        // In drift races the body's yaw is forced to zero and its roll comes from the weight
        // transfer exaggerated by RollExaggerationAmount, while the current pitch is kept.
        if(RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.DRIFT)
        {
            _carBody.transform.localEulerAngles = new Vector3(_carBody.transform.localEulerAngles.x, 0f, 
                                                                      _carWeight.GetCarRollAngleFromWeightRatio(_rollExaggerationAmount));
        }
    }
    /// <summary>
    /// Offsets are measured from the saved pose rather than added up: calling it twice with a
    /// height of 0.1 leaves the body 0.1 above the original, not 0.2.
    /// </summary>
    public void AdjustSuspension(float heightOffset, float angleOffset)
    {
        _carBody.transform.localPosition = _origBodyPosition + new Vector3(0f, heightOffset, 0f);
        _carBody.transform.localEulerAngles = _origBodyAngle + new Vector3(angleOffset, 0f, 0f);
    }

    public void SetDifferentialWheelForwardFriction(Vector2 frictionValue)
    {
        _carWheels.SetDifferentialWheelForwardFriction(_carDifferential._carDifferential, frictionValue);
    }

    /// <summary>
    /// Clamped to 0..1, so 1.5 is stored as 1 and -0.3 as 0.
    /// </summary>
    public void SetSimulateTractionModifier(float modifier)
    {
        _simulateTractionMultiplier = modifier;
        _simulateTractionMultiplier = Mathf.Clamp(_simulateTractionMultiplier, 0f, 1f);
    }

    /// <summary>
    /// FWD drives the front pair and BWD the rear pair; any other differential setting, such as
    /// AWD, counts all four wheels as driven.
    /// </summary>
    public bool IsMotorWheel(PART_SPOT wheelType)
    {
        switch(_carDifferential.Differential)
        {
            case CarDifferential.CAR_DIFFERENTIAL.FWD:
                if(wheelType == PART_SPOT.FRONT_LEFT || wheelType == PART_SPOT.FRONT_RIGHT)
                {
                    return true;
                }
                break;
            case CarDifferential.CAR_DIFFERENTIAL.BWD:
                if(wheelType == PART_SPOT.REAR_LEFT || wheelType == PART_SPOT.REAR_RIGHT)
                {
                   return true;
                }
                break;
            default:
               return true;
        }

        return false;
    }

    /// <summary>
    /// Indexes _wheelData by enum value, relying on InitializeWheels having added the wheels in
    /// PART_SPOT order.
    /// </summary>
    private float WheelRPM(PART_SPOT wheelType)
    {
        return _wheelData[(int)wheelType].wheelCollider.rpm;
    }

    public bool IsWheelGrounded(PART_SPOT part)
    {
        return _wheelData[(int)part].carWheelCollider.Grounded;
    }

    /// <summary>
    /// Averages the rpm of the driven wheels: with FWD and the front wheels at 600 and 620 rpm it
    /// returns 610. IsMotorWheel marks at least two wheels for every differential setting, so the
    /// divisor is never zero.
    /// </summary>
    public float MotorWheelRPM
    {
        get
        {
            float motorWheelTotalRPM = 0f;
            int motorWheelAmount = 0;

            for (int i = 0; i < CarEngine.TOTAL_WHEELS; i++)
            {
                if (IsMotorWheel((PART_SPOT)i) == true)
                {
                    motorWheelTotalRPM += WheelRPM((PART_SPOT)i);
                    motorWheelAmount++;
                }
            }

            return motorWheelTotalRPM / motorWheelAmount;
        }
    }

    /// <summary>
    /// Averages the undriven wheels. With AWD no wheel is undriven, so it falls back to the
    /// rear-left wheel alone instead of dividing by zero.
    /// </summary>
    public float NonMotorWheelRPM
    {
        get
        {
            float nonMotorWheelTotalRPM = 0f;
            int nonMotorWheelAmount = 0;

            for (int i = 0; i < CarEngine.TOTAL_WHEELS; i++)
            {
                if (IsMotorWheel((PART_SPOT)i) == false)
                {
                    nonMotorWheelTotalRPM += WheelRPM((PART_SPOT)i);
                    nonMotorWheelAmount++;
                }
            }

            if (nonMotorWheelAmount == 0)
            {
                nonMotorWheelTotalRPM = WheelRPM(PART_SPOT.REAR_LEFT);
                nonMotorWheelAmount = 1;
            }

            return nonMotorWheelTotalRPM / nonMotorWheelAmount;
        }
    }

    /// <summary>
    /// Builds a "WheelColliders" child holding one collider object per PART_SPOT, placed at the
    /// matching wheel model. It then applies axle-specific spring, travel and radius, and pairs the
    /// anti-roll bars. Clearing the list first lets a repeat call rebuild it, although each call
    /// also creates a new WheelColliders object.
    /// </summary>
    private void InitializeWheels(bool fixUpdateWheels)
    {
        _wheelData.Clear();
        GameObject wheelColliders = new GameObject("WheelColliders");

        wheelColliders.transform.parent = transform;
        wheelColliders.transform.localRotation = Quaternion.identity;
        wheelColliders.transform.localPosition = Vector3.zero;

        foreach (PART_SPOT partSpot in Enum.GetValues(typeof(PART_SPOT)))
        {
            WheelData wheelData = new WheelData();
            // Right wheels keep +0.2 and left wheels switch to -0.2; after the collider is placed
            // on the wheel model, this is added to its local x.
            float sideModifier = .2f;

            switch (partSpot)
            {
                case CarEngine.PART_SPOT.FRONT_LEFT:
                    wheelData.wheelGameObj = EB.Util.GetObject(gameObject, "Wheel_FL", true);
                    wheelData.wheelaGameObj = EB.Util.GetObject(gameObject, "Wheel_FL_a", true);
                    sideModifier = -.2f;
                    break;
                case CarEngine.PART_SPOT.FRONT_RIGHT:
                    wheelData.wheelGameObj = EB.Util.GetObject(gameObject, "Wheel_FR", true);
                    wheelData.wheelaGameObj = EB.Util.GetObject(gameObject, "Wheel_FR_a", true);
                    break;
                case CarEngine.PART_SPOT.REAR_LEFT:
                    wheelData.wheelGameObj = EB.Util.GetObject(gameObject, "Wheel_RL", true);
                    wheelData.wheelaGameObj = EB.Util.GetObject(gameObject, "Wheel_RL_a", true);
                    sideModifier = -.2f;
                    break;
                case CarEngine.PART_SPOT.REAR_RIGHT:
                    wheelData.wheelGameObj = EB.Util.GetObject(gameObject, "Wheel_RR", true);
                    wheelData.wheelaGameObj = EB.Util.GetObject(gameObject, "Wheel_RR_a", true);
                    break;
                default:
                    break;
            }

            GameObject wheelcollidergameobj = new GameObject("WheelCollider_" + partSpot.ToString().ToLower());
            wheelcollidergameobj.layer = LayerMask.NameToLayer("vehicle");

            wheelcollidergameobj.transform.parent = wheelColliders.transform;
            wheelcollidergameobj.transform.localRotation = Quaternion.identity;

            // Placing the collider by world position first and then shifting its local x keeps the
            // side offset in the frame of WheelColliders, which has identity local rotation under
            // the car.
            wheelcollidergameobj.transform.position =
                new Vector3(wheelData.wheelGameObj.transform.position.x, wheelData.wheelGameObj.transform.position.y,
                            wheelData.wheelGameObj.transform.position.z);

            wheelcollidergameobj.transform.localPosition += new Vector3(sideModifier, 0f, 0f);

            WheelCollider carWheelCollider = (WheelCollider)wheelcollidergameobj.AddComponent(typeof(WheelCollider));
            wheelData.wheelCollider = carWheelCollider;
            wheelData.startPos = wheelcollidergameobj.transform.localPosition;
            wheelData.type = partSpot;
            wheelData.carWheelCollider = wheelcollidergameobj.AddComponent<CarWheelCollider>();
            wheelData.carWheelCollider.Initialize(partSpot, fixUpdateWheels);

            _wheelData.Add(wheelData);
        }

        int PART_SPOT_LENGTH = Enum.GetValues(typeof(PART_SPOT)).Length;

        // Indices 0 and 1 are FRONT_LEFT and FRONT_RIGHT and get the front spring, travel and
        // radius; 2 and 3 get the rear ones. Every collider's mass is set to 1.
        for (int i = 0; i < PART_SPOT_LENGTH; i++)
        {
            if (i == 0 || i == 1)
            {
                _wheelData[i].wheelCollider.suspensionSpring = _carSuspension.FrontJointSpring;
                _wheelData[i].wheelCollider.suspensionDistance = _carSuspension.FrontPhysxSuspensionDistance;
                _wheelData[i].wheelCollider.radius = _carWheels.FrontWheelRadius;
            }
            else
            {
                _wheelData[i].wheelCollider.suspensionSpring = _carSuspension.RearJointSpring;
                _wheelData[i].wheelCollider.suspensionDistance = _carSuspension.RearPhysxSuspensionDistance;
                _wheelData[i].wheelCollider.radius = _carWheels.RearWheelRadius;
            }

            _wheelData[i].wheelCollider.mass = 1f;
        }

        // The anti-roll components exist only when Initialize was not told to disable them; the
        // front one pairs wheels 0 and 1, the rear one pairs 2 and 3.
        if (_carAntiRollFront != null)
        {
            _carAntiRollFront.Initialize(_wheelData[0].carWheelCollider, _wheelData[1].carWheelCollider, 
                                                _carDifferential.GetAntiRollData(CarDifferential.ANTI_ROLL_SIDE.FRONT));

        }
        if (_carAntiRollRear != null)
        {
            _carAntiRollRear.Initialize(_wheelData[2].carWheelCollider, _wheelData[3].carWheelCollider, 
                                                _carDifferential.GetAntiRollData(CarDifferential.ANTI_ROLL_SIDE.REAR));

        }
    }

    /// <summary>
    /// Applies the center of mass and total weight to the Rigidbody, if there is one. The inertia
    /// tensor is captured on the first call and written back on later calls, so it stays at that
    /// first value even after the mass or center of mass change; a zero vector marks "not yet
    /// captured".
    /// </summary>
    public void InitializeRigidbody()
    {
        if (GetComponent<Rigidbody>() == null)
        {
            return;
        }

        GetComponent<Rigidbody>().centerOfMass = _carWeight.CenterOfMass;
        GetComponent<Rigidbody>().mass = this.CarWeight.TotalWeightInKg;
        GetComponent<Rigidbody>().useConeFriction = false;

        if (_rigidbodyInterialTensor == Vector3.zero)
        {
            _rigidbodyInterialTensor = GetComponent<Rigidbody>().inertiaTensor;
        }
        else
        {
            GetComponent<Rigidbody>().inertiaTensor = _rigidbodyInterialTensor;
        }
    }

    public void EnableContactShadow()
    { 
       ContactShadow shadow = gameObject.GetComponent<ContactShadow>();
       if(shadow)
       {
           shadow.Enable();
       }
    }
    public void EnableSkidMarks()
    {
        Skidmarks skidmark = gameObject.GetComponent<Skidmarks>();
        if(skidmark)
        {
            skidmark.Enable();
        }
    }

    public void ShowHeadLights()
    {
        HeadLight lights = gameObject.GetComponent<HeadLight>();
        if (lights)
        {
            lights.Show = true;
        }
    }

    /// <summary>
    /// Applies a recipe through CarPerformanceUpgrade, then loads the engine sound for the engine
    /// type and level and starts it muted with manual load feeding, which UpdateEngineSound
    /// supplies each step. Without a CarPerformanceUpgrade component it returns before the sound
    /// setup and InitializeRigidbody, so the Rigidbody keeps only the center of mass set in
    /// Initialize.
    /// </summary>
    public void SetupPerformanceUpgrades(CarDB.Recipe recipe, CarDB.ENGINE_TYPE engineType, CarDB.EngineCarPartParameter engineCarPartParam,
                                         bool disableEngineSound, CarDB.REV_SAMPLING_TYPE revSamplingType)
    {
        CarPerformanceUpgrade performanceUpgrade = gameObject.GetComponent<CarPerformanceUpgrade>();
        
        if (performanceUpgrade == null)
        {
            return;
        }

        performanceUpgrade.UpgradeCar(recipe, null);

        if (!disableEngineSound)
        {
            _revEngineSound.Initialize(CarDB.GetEngineSoundPath(engineType, revSamplingType, engineCarPartParam._engineLevel), engineCarPartParam._maxVolumeMultiplier, PerformanceManager.Instance.SlowDevice);
            _revEngineSound.ManualFeedLoad = true;
            _revEngineSound.ToggleMute(true);
        }
        if(_carAudio != null)
        {
            // The flywheel counts as upgraded whenever the gear's shift-delay decrease is nonzero.
            _carAudio.FlyWheelUpgraded = (_carGear.FlywheelShiftDelayDecrease == 0) ? false : true;
        }

        InitializeRigidbody();
    }

    /// <summary>
    /// Stores the recipe's offsets in CarSuspension and reapplies them to the body at once,
    /// measured from the saved baseline.
    /// </summary>
    public void SetupSuspension(CarDB.Recipe recipe)
    {
        _carSuspension.UpgradeSuspensionOffset(recipe.SuspensionHeightOffset, recipe.SuspensionAngleOffset);
        ResetSuspension();
    }

    public void ResetSuspension()
    {
        _carBody.transform.localEulerAngles = _origBodyAngle + new Vector3(_carSuspension.UpgradedVisualSuspensionDistAngleOffset, 0.0f, 0.0f);
        _carBody.transform.localPosition = _origBodyPosition + new Vector3(0.0f, _carSuspension.UpgradedVisualSuspensionDistHeightOffset, 0.0f);
    }

    /// <summary>
    /// Sets the engine volume every rendered frame in either update mode; the engine step and
    /// velocity tracking run here only when the fixed-step mode is off. A zero deltaTime, such as
    /// paused time, skips everything, which also avoids dividing by it in
    /// UpdateVelocityAndAcceleration.
    /// </summary>
    private void Update()
    {
        if (_initialized == false || Time.deltaTime == 0f)
        {
            return;
        }

        if (_engineON == true && UpdatingEngineSound == true)
        {
            _revEngineSound.Volume = _revEngineSound.MaxVolumeMultiplier * GeneralModulateEngineVolume * DistanceModulateEngineVolume;
        }

        if (_fixedUpdateCarEngine == true)
        {
            return;
        }

        if (_engineON == true)
        {
            UpdateEngine(Time.deltaTime);
        }

        UpdateVelocityAndAcceleration(Time.deltaTime);
    }

    /// <summary>
    /// Counterpart of Update for the fixed-step mode; inside FixedUpdate, Unity's Time.deltaTime
    /// returns the fixed timestep. Which of the two runs the simulation depends on
    /// _fixedUpdateCarEngine.
    /// </summary>
    private void FixedUpdate()
    {
        if (_fixedUpdateCarEngine == false)
        {
            return;
        }

        if (_initialized == false || Time.deltaTime == 0f)
        {
            return;
        }

        if (_engineON == true)
        {
            UpdateEngine(Time.deltaTime);
        }

        UpdateVelocityAndAcceleration(Time.deltaTime);
    }

    /// <summary>
    /// Velocity tracking runs even with the engine off, so the position history stays current for
    /// the next engine step.
    /// </summary>
    private void UpdateVelocityAndAcceleration(float deltaTime)
    {
        _prevTransformPosition = _transformPosition;
        _transformPosition = transform.position;

        // Rigidbody-free mode integrates the summed longitudinal force: at 1200 kg a force of 2400
        // gives an acceleration of 2, adding 0.04 to velocity over a 0.02 s step. Speed is then
        // the magnitude of the full velocity.
        if (_simulateSpeedWithNoRigidbody)
        {
            _engineAcceleration = LongtitudinalForceVector / _carWeight.TotalWeightInKg;
            _engineAccelerationMagnitude = _engineAcceleration.magnitude;

            _prevTransformVelocity = _transformVelocity;
            _transformVelocity += deltaTime * _engineAcceleration;

            _prevEngineVelocity = _engineVelocity;
            _engineVelocity = _transformVelocity;

            _transformSpeed = _transformVelocity.magnitude;
            _engineSpeed = _transformSpeed; 
        }
        else
        {
            // Update velocity
            _prevTransformVelocity = _transformVelocity;
            // Velocity is measured from the position change over the step: moving 0.4 along world
            // z in 0.02 s gives 20 along z.
            _transformVelocity = (_transformPosition - _prevTransformPosition) / deltaTime;

            _prevEngineVelocity = _engineVelocity;
            // Only the component along the car's own forward axis is kept, so sliding sideways
            // adds no engine speed, and reversing gives a negative EngineSpeed.
            _engineVelocity = new Vector3(0.0f, 0.0f, transform.InverseTransformDirection(_transformVelocity).z);

            // Update Accelerations
            _engineAcceleration = (_engineVelocity - _prevEngineVelocity) / deltaTime;
            // The magnitude is the signed forward change, so braking gives a negative value, which
            // feeds the pitch weight transfer in DifferentialWheelWeight.
            _engineAccelerationMagnitude = _engineAcceleration.z;

            _transformSpeed = _transformVelocity.magnitude;
            _engineSpeed = _engineVelocity.z; 
        }
    }

    private void UpdateEngineSound()
    {
        // Normalizes the tachometer RPM for the rev model: DisplayRPM 4000 with MaxRPM 8000 gives
        // 0.5 × 0.98 = 0.49.
        float normalizedRPM = DisplayRPM/_carTorque.MaxRPM * 0.98f;

        // A nearly stationary car in gear 0 at or below idle reports zero RPM, which also zeroes
        // the sound load below.
        if (_transformSpeed < 0.1f && Gear == 0 && DisplayRPM <= _carTorque.MinRPM)
        {
            normalizedRPM = 0f;
        }

        if (_revEngineSound)
        {
            _revEngineSound.RPM = normalizedRPM;
            _revEngineSound.Gear = _carGear.Gear;
            _revEngineSound.Velocity = _transformSpeed;
            // Above first gear the sound gets full throttle; in gears 0 and 1 it follows the
            // actual throttle.
            _revEngineSound.Throttle = Gear > 1 ? 1f : Throttle;
            
            _revEngineSound.Load = normalizedRPM == 0f ? 0f : _engineSoundLoad;
        }
        // In drag races only, player cars with audio get the normalized RPM, and the rev-limiter
        // loop plays while RPM exceeds the upgraded red zone after the race has started.
        if (!_isAI && _carAudio != null && RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.DRAG)
        {
            _carAudio.NormalizedRPM = normalizedRPM;
            _carAudio.ToggleLoopingAudio(CarAudio.LoopingAudioType.kRevLimiter, RPM > RPMRedZone && RaceManager.Instance.RaceState == RaceManager.RACE_STATE.STARTED);
        }
    }

    public void ToggleEngineOn(bool engineOn)
    {
        _engineON = engineOn;
        ToggleEngineSoundOn(engineOn);
    }

    public void ToggleSound(bool soundOn)
    {
        ToggleEngineSoundOn(soundOn);
        ToggleCarSFX(soundOn);
    }

    private void ToggleCarSFX(bool soundOn)
    {
        if(_carAudio != null)
        {
            _carAudio.EnableSounds(soundOn);
        }
    }

    /// <summary>
    /// AI cars stay muted on slow devices or when AI engine sound is off in the debug settings,
    /// whatever state is requested; otherwise the sound follows the request unless the global
    /// no-engine-sound debug flag is set.
    /// </summary>
    private void ToggleEngineSoundOn(bool engineSoundOn)
    {
        if(_isAI && (PerformanceManager.Instance.SlowDevice || DebugSettings.AiEngineSound == false))
        {
            _revEngineSound.ToggleMute(true);
            return;
        }
        
        _revEngineSound.ToggleMute( !engineSoundOn ||  DebugSettings.NoEnginesSound);
    }

    public void ToggleFrontWheelRotation(bool enable)
    {
        _rotateFrontWheels = enable;
    }

    /// <summary>
    /// Seeds a launch. Below 5 m/s the engine RPM is set to the maximum rev RPM, both wheel pairs
    /// are made to spin visually, and a Rigidbody that is in use and not kinematic gets the speed
    /// along its current forward. The tracked current and previous velocities and positions are
    /// then set equal, so the next UpdateVelocityAndAcceleration sees no jump and computes no large
    /// acceleration.
    /// </summary>
    public void StartMoving(float startSpeedInMetersPerSecond)
    {
        if (startSpeedInMetersPerSecond < 5f)
        {
            _rpm = _carTorque.MaxRevRPM;
        }
        RotateWheelsFront = true;
        RotateWheelsRear = true;
        if (_simulateSpeedWithNoRigidbody == false && !GetComponent<Rigidbody>().isKinematic)
        {
            GetComponent<Rigidbody>().velocity = transform.forward.normalized * startSpeedInMetersPerSecond;
        }
        // Componentwise product with the spawn forward direction, so 5 m/s with forward (0, 0, 1)
        // gives (0, 0, 5); this tracked velocity follows the heading saved in Initialize, not the
        // current one.
        _transformVelocity = MultiplyVectors(new Vector3(startSpeedInMetersPerSecond, startSpeedInMetersPerSecond, startSpeedInMetersPerSecond), _initialForwardDirection);

        _prevTransformVelocity = _transformVelocity;
        _engineVelocity = _transformVelocity;
        _prevEngineVelocity = _engineVelocity;
        _transformSpeed = startSpeedInMetersPerSecond;
        _engineSpeed = startSpeedInMetersPerSecond;
        _transformPosition = transform.position;
        _prevTransformPosition = _transformPosition;
    }

    /// <summary>
    /// Needs a Rigidbody; sets its velocity directly along the current forward direction.
    /// </summary>
    public void SetSpeed(float startSpeed)
    {
        GetComponent<Rigidbody>().velocity = transform.forward.normalized * startSpeed;
    }

    public void Brake(bool applySuperBrake)
    {
    }

    /// <summary>
    /// The brake lights follow the raw input, while _brakeInput is smoothed: each call moves it
    /// Time.deltaTime × 15 of the way to the target. At 60 fps a jump from 0 to 1 gives 0.25 after
    /// one call and about 0.44 after two. The brake type set here decides which wheels
    /// ApplyTraction brakes on the next step.
    /// </summary>
    public void Brake(float brakeInput, BRAKE_TYPE brakeType, bool lerpBrake = true) //set brakeInput 0-1, 1 being 100% brake
    {
        if(brakeInput > 0f)
        {
            _brakeLightsOn = true;
        }
        else
        {
            _brakeLightsOn = false;
        }

        if (lerpBrake == true)
        {
            _brakeInput = Mathf.Lerp(_brakeInput, brakeInput, Time.deltaTime * 15f);
        }
        else
        {
            _brakeInput = brakeInput;
        }

        _brakeType = brakeType;
    }

    public void ApplyEBrake(bool applyEBrake, float brakeMultiplier = 1f)
    {
    }

    public void ToggleEBrake(float brakeMultiplier = 1f)
    {
    }

    /// <summary>
    /// The nitrous sound is triggered before the boost itself and is skipped when no car audio was
    /// created.
    /// </summary>
    public void ApplyNOS()
    {
        if (_carAudio != null)
        {
            _carAudio.Nitrous(0, DistanceModulateSFXVolume, false);
        }
        _carNOS.ApplyNOS();
    }

    public void ApplyDoubleNOS()
    {
        if (_carAudio != null)
        {
            _carAudio.Nitrous(0, DistanceModulateSFXVolume, false);
        }
        _carNOS.ApplyDoubleNOS();
    }

    /// <summary>
    /// Ignored while the flywheel delay from a previous upshift is running. When CarGear actually
    /// changes gear and the new gear is above first, the shift starts the flywheel: the timer
    /// resets, the current RPM is stored as the blend start, and the car goes into neutral, zeroing
    /// throttle, until UpdateFlywheel ends the delay. Shifting into first skips this and only plays
    /// the shift sound and raises the event.
    /// </summary>
    public int ShiftUp()
    {
        if(_flywheelInEffect)
        {
            return _carGear.Gear;
        }
        
        int preGear = _carGear.Gear;
        int postGear = _carGear.ShiftUp();

        if (preGear == postGear)
        {
            return _carGear.Gear;
        }
        
        if (_carGear.Gear > 1)
        {
            _flywheelTimeSinceShiftUp = 0f;
            _flywheelInEffect = true;
            // The old RPM must be saved before UpdateRPM: with the timer at zero the blend factor
            // is 0, so UpdateRPM sets _rpm straight back to this value instead of jumping to the
            // new gear's RPM.
            _flywheelOldRPM = _rpm;
            UpdateRPM();
            InNeutral = true;
        }

        if (_carAudio != null)
        {
            _carAudio.Shift();
        }

        if (OnShiftUp != null)
            OnShiftUp(_isAI);

        return _carGear.Gear;
    }

    public void ForceToggleSkidding(bool skidding)
    {
        _forceSkidding = skidding;
    }

    /// <summary>
    /// Downshifts have no flywheel delay and no shift sound; they raise OnShiftDown only when the
    /// gear changed, and are blocked while an upshift delay runs.
    /// </summary>
    public int ShiftDown()
    {
        if (_flywheelInEffect)
        {
            return _carGear.Gear;
        }

        int preGear = _carGear.Gear;
        int postGear = _carGear.ShiftDown(1);

        if (preGear == postGear)
        {
            return _carGear.Gear;
        }
        
        if (OnShiftDown != null)
            OnShiftDown(_isAI);

        return _carGear.Gear;
    }

    /// <summary>
    /// Neutral gives zero traction. The rigidbody-free mode pushes along the spawn forward
    /// direction with the Nm-based force. The physics mode points the ft-lb force along the current
    /// velocity, and since a zero velocity normalizes to the zero vector, a stationary car gets
    /// zero traction there.
    /// </summary>
    void UpdateTractionForce()
    {
        if(InNeutral)
        {
            _tractionForce = Vector3.zero;
            return;
        }

        if (_simulateSpeedWithNoRigidbody)
        {
            _tractionForce = _initialForwardDirection * SimulateSpeedWithNoRigidbodyEngineForce;
        }
        else
        {
            _tractionForce = TransformVelocity.normalized * EngineForceUsingFtLb;
        }
    }

    /// <summary>
    /// Caps the drive force at the traction limit unless the car is braking or the limit is zero:
    /// 900 against a limit of 700 gives 700, while 600 against 700 stays 600.
    /// </summary>
    void UpdateEngineForce()
    {
        float driveTorque = DriveTorqueInFtLb;
        float differentialMaxTraction = DifferentialMaxTraction;
        EngineForceUsingFtLb = driveTorque > differentialMaxTraction && Braking == false && differentialMaxTraction != 0.0f ? differentialMaxTraction : driveTorque;
    }

    /// <summary>
    /// Opposes velocity with magnitude DRAG_CONSTANT × speed², so doubling the speed quadruples the
    /// drag.
    /// </summary>
    void UpdateDragForce()
    {
        _dragForce = -DRAG_CONSTANT * _transformSpeed * TransformVelocity;
    }

    /// <summary>
    /// Linear in velocity, unlike drag; RollingResistanceMultiplier is applied only when the forces
    /// are summed in LongtitudinalForceVector.
    /// </summary>
    void UpdateRollingResistance()
    {
        _rollingResistance = -_rollingResistanceConstant * TransformVelocity;
    }

    /// <summary>
    /// Net force used by the rigidbody-free integration: traction plus drag plus scaled rolling
    /// resistance plus the brake share. The brake term points against the spawn heading whatever
    /// the current velocity.
    /// </summary>
    public Vector3 LongtitudinalForceVector
    {
        get
        {
            return _tractionForce + _dragForce + (_rollingResistance * _rollingResistanceMultiplier) +
                                                (_brakeInput * _simulateSpeedMaxBrakeForce);
        }
    }

    private Vector3 _initialForwardDirection = new Vector3(0f, 0f, 1f);
    private Vector3 _simulateSpeedMaxBrakeForce = Vector3.zero;

    /// <summary>
    /// Advances the shift-delay timer and ends the flywheel, leaving neutral, once the timer
    /// exceeds FlywheelShiftDelay; a delay of 0 ends it on the first step. While neutral is forced
    /// the timer is frozen, so the flywheel stays active and further shifts remain blocked.
    /// </summary>
    void UpdateFlywheel(float deltaTime)
    {
        if (_flywheelInEffect == false)
        {
            return;
        }

        if (_forceNeutral)
        {
            return;
        }

        _flywheelTimeSinceShiftUp += deltaTime;

        if (_flywheelTimeSinceShiftUp > _carGear.FlywheelShiftDelay || _carGear.FlywheelShiftDelay == 0.0f)
        {
            InNeutral = false;
            _flywheelInEffect = false;
        }
    }

    /// <summary>
    /// Wheel-side torque in Nm: engine torque minus engine braking, times gear ratio, differential
    /// ratio and transmission efficiency. 300 Nm net with ratio 2, differential 3.5 and efficiency
    /// 0.9 gives 1890.
    /// </summary>
    float DriveTorque
    {
        get
        {
            return (_carTorque.GetTorqueInNm(_rpm) - _carTorque.GetEngineBrakingInNm(_rpm))
                    * _carGear.GetGearRatio() * _carDifferential.DifferentialRatio * _carGear.TransmissionEfficiency;
        }
    }
    /// <summary>
    /// Same chain built from the ft-lb torque values; this is the one UpdateEngineForce uses.
    /// </summary>
    float DriveTorqueInFtLb
    {
        get
        {
            return (_carTorque.GetTorqueInFtLb(_rpm) - _carTorque.GetEngineBrakingForceInFtLb(_rpm))
                    * _carGear.GetGearRatio() * _carDifferential.DifferentialRatio * _carGear.TransmissionEfficiency;
        }
    }

    /// <summary>
    /// Wheel torque divided by the front wheel radius and scaled by throttle: 1890 over 0.3 at full
    /// throttle gives 6300.
    /// </summary>
    float SimulateSpeedWithNoRigidbodyEngineForce
    {
        get
        {
            return (DriveTorque / _carWheels.FrontWheelRadius) * Throttle;
        }
    }

    float EngineForceUsingFtLb
    {
        get
        {
            return _engineForceUsingFtLb;
        }
        set
        {
            _engineForceUsingFtLb = value;
        }
    }

    /// <summary>
    /// With a coefficient of 1.0 and 600 kg on the selected wheels this gives about 5884;
    /// UpdateEngineForce compares the drive torque against this cap.
    /// </summary>
    float DifferentialMaxTraction
    {
        get
        {
            //Formula:
            //maxTraction = mu * w * g, where  w is the non-drive wheel `s weight (pitch-adjusted),
            //mu is the tire adhesion coefficient, and g the acceleration constant.
            return _carWheels.FrictionCoefficient * DifferentialWheelWeight * 9.80665f;
        }
    }

    /// <summary>
    /// Asks CarWeight for the pitch-adjusted weight split at the current signed forward
    /// acceleration. Rear-drive and all-wheel-drive cars read the driven-wheel weight; any other
    /// setting reads the other value.
    /// </summary>
    public float DifferentialWheelWeight
    {
        get
        {
            float motorWheelWeight = 0.0f;
            float nonMotorWheelWeight = 0.0f;
            _carWeight.GetPitchWeightInKg(AccelerationMagnitude, ref nonMotorWheelWeight, ref motorWheelWeight, true);

            switch (_carDifferential.Differential)
            {
                case CarDifferential.CAR_DIFFERENTIAL.BWD:
                case CarDifferential.CAR_DIFFERENTIAL.AWD:
                    return motorWheelWeight;
                default:
                    return nonMotorWheelWeight;
            }
        }
    }

    /// <summary>
    /// Samples one wheel as representative: rear-left for BWD and AWD, front-left otherwise.
    /// </summary>
    public float DifferentialForwardSlipRatio
    {
        get
        {
            //slipRatio of friction that we`re calculating is a longitudinal slip ratio

            switch (_carDifferential.Differential)
            {
                case CarDifferential.CAR_DIFFERENTIAL.BWD:
                case CarDifferential.CAR_DIFFERENTIAL.AWD:
                    return _wheelData[(int)PART_SPOT.REAR_LEFT].carWheelCollider.ForwardSlipRatio;
                default:
                    return _wheelData[(int)PART_SPOT.FRONT_LEFT].carWheelCollider.ForwardSlipRatio;
            }
        }
    }

    /// <summary>
    /// Derives engine RPM from wheel speed through the gearing, then applies clamping, the rev
    /// override, flywheel blending and tachometer smoothing in that order, so each later step
    /// overrides the earlier ones.
    /// </summary>
    void UpdateRPM()
    {
        // Default wheel speed from the tracked engine speed and the rear radius, kept in the
        // rigidbody-free mode or without a Rigidbody: 20 m/s over 0.33 m is about 60.6 rad/s.
        float wheelAngularVelocity = EngineSpeed / _carWheels.RearWheelRadius;

        if (_simulateSpeedWithNoRigidbody == false && GetComponent<Rigidbody>() != null)
        {
            wheelAngularVelocity = MotorWheelRadianPerSecond;
        }

        // 60.6 rad/s with gear ratio 2 and differential 3.5 gives 60.6 × 2 × 3.5 × 9.549 ≈ 4051
        // RPM, which is then clamped to the MinRPM..MaxRPM range.
        _rpm = wheelAngularVelocity * _carGear.GetGearRatio() * _carDifferential.DifferentialRatio * CarEngine.RADSEC_TO_RPM;

        if (_rpm > _carTorque.MaxRPM)
        {
            _rpm = _carTorque.MaxRPM;
        }
        else if (_rpm < _carTorque.MinRPM)
        {
            _rpm = _carTorque.MinRPM;
        }

        // While revving, a player car's RPM is replaced by RevRPM, never below idle, whereas an AI
        // car's RPM is only raised to RevRPM and never lowered.
        if (_revving)
        {
            if (!_isAI)
            {
                _rpm = Mathf.Max(_revRPM, _carTorque.MinRPM);
            }
            else if (_rpm < _revRPM)
            {
                _rpm = Mathf.Max(_revRPM, _carTorque.MinRPM);
            }
        }

        // Blends from the pre-shift RPM toward the new one over the delay: with a 0.4 s delay and
        // 0.1 s elapsed the factor is 0.25, so 7000 old and 5000 new give 6500, and the sound load
        // drops to 0.75.
        if (_flywheelInEffect && _carGear.FlywheelShiftDelay != 0.0f)
        {
            float lerpValue = _flywheelTimeSinceShiftUp / _carGear.FlywheelShiftDelay;
            _rpm = Mathf.Lerp(_flywheelOldRPM, _rpm, lerpValue);
            _engineSoundLoad = Mathf.Lerp(1, 0f, lerpValue);
        }
        else
        {
            _engineSoundLoad = 1;
        }

        // Above first gear the tachometer follows the true RPM, but in gears 0 and 1 it follows
        // RevRPM; each step moves it a frame-rate-scaled fraction of the way.
        if (Gear > 1)
        {
            _displayRPM = Mathf.Lerp(_displayRPM, RPM, Time.deltaTime * GameplayTuning.Instance.TACHOMETER_RPM_LERP_SPEED);
        }
        else
        {
            _displayRPM = Mathf.Lerp(_displayRPM, RevRPM, Time.deltaTime * GameplayTuning.Instance.TACHOMETER_RPM_LERP_SPEED);
        }
    }

    /// <summary>
    /// Forcing neutral also freezes the flywheel timer, so UpdateFlywheel cannot take the car out
    /// of this neutral.
    /// </summary>
    public void ForceToggleNeutral(bool inNeutral)
    {
        InNeutral = inNeutral;
        _forceNeutral = inNeutral;
    }
    
    /// <summary>
    /// Works in two modes. In the rigidbody-free or ghost mode it only animates: the wheel meshes
    /// spin by the distance travelled, and the front wheels turn to SimulateWheelAngle. Otherwise
    /// it splits the brake between the axles, sets motor and brake input on each collider, limits
    /// the steering range with auto-steer, and applies the steering angles plus drag and rolling
    /// resistance to the Rigidbody.
    /// </summary>
    void UpdateWheels(float deltaTime)
    {
        if (_simulateSpeedWithNoRigidbody || IsGhostCar)
        {
            Vector3 wheelVelocity = (_transformPosition - _prevTransformPosition) / deltaTime;

            // Spin per step in degrees is distance over radius converted from radians: at 10 m/s
            // over 0.02 s on a 0.3 m wheel, 0.02 × 57.3 × 10 / 0.3 ≈ 38 degrees.
            float wheelAngleAmountRear = deltaTime * 360 / (2.0f * Mathf.PI) * wheelVelocity.magnitude / _carWheels.RearWheelRadius;
            float wheelAngleAmountFront = deltaTime * 360 / (2.0f * Mathf.PI) * wheelVelocity.magnitude / _carWheels.FrontWheelRadius;

            // Driven wheels spin faster by the drift tuning multiplier; AWD applies it to neither
            // pair.
            switch (_carDifferential.Differential)
            {
                case CarDifferential.CAR_DIFFERENTIAL.FWD:
                    wheelAngleAmountFront *= DriftTuning.Instance.DriveWheelSpeedMultiplier;
                    break;
                case CarDifferential.CAR_DIFFERENTIAL.BWD:
                    wheelAngleAmountRear *= DriftTuning.Instance.DriveWheelSpeedMultiplier;
                    break;
                case CarDifferential.CAR_DIFFERENTIAL.AWD:
                    break;
            }

            // Left and right meshes rotate in opposite senses about their local x, and each pair
            // turns only while CarVisuals allows it.
            if (_carVisuals.RotateWheelsFront)
            {
                _wheelData[0].wheelaGameObj.transform.Rotate(new Vector3(-wheelAngleAmountFront, 0, 0));
                _wheelData[1].wheelaGameObj.transform.Rotate(new Vector3(wheelAngleAmountFront, 0, 0));
            }

            if (_carVisuals.RotateWheelsRear)
            {
                _wheelData[2].wheelaGameObj.transform.Rotate(new Vector3(-wheelAngleAmountRear, 0, 0));
                _wheelData[3].wheelaGameObj.transform.Rotate(new Vector3(wheelAngleAmountRear, 0, 0));
            }

            TurnFrontWheels(_simulateWheelAngle, _simulateWheelAngle);

            return;
        }
        
        _brakeSlip = _brakeInput * _brakeMax;

        // With 500 of brake slip (input 0.5), a balance of 0.7 gives the front 500 × 0.3 × 2 = 300
        // and the rear 500; a balance of 0.3 gives the front 500 and the rear 300; at 0.5 both get
        // 500.
        if (_brakeBalance >= 0.5f)
        {
            _frontBrakeSlip = _brakeSlip * (1f - _brakeBalance) * 2f;
            _rearBrakeSlip = _brakeSlip;
        }
        else
        {
            _frontBrakeSlip = _brakeSlip;
            _rearBrakeSlip = _brakeSlip * _brakeBalance * 2f;
        }

        // The rear wheels are passed no handbrake input; the front pair is passed _handbrakeInput.
        float torqueMultiplier = Tuning.Instance.TorqueToUnityWheelColliderMotorTorqueMultiplier;
        ApplyTraction(_wheelData[2].carWheelCollider, _rearBrakeSlip, 0f, torqueMultiplier, PART_SPOT.REAR_LEFT);
        ApplyTraction(_wheelData[3].carWheelCollider, _rearBrakeSlip, 0f, torqueMultiplier, PART_SPOT.REAR_RIGHT);

        ApplyTraction(_wheelData[0].carWheelCollider, _frontBrakeSlip, _handbrakeInput, torqueMultiplier, PART_SPOT.FRONT_LEFT);
        ApplyTraction(_wheelData[1].carWheelCollider, _frontBrakeSlip, _handbrakeInput, torqueMultiplier, PART_SPOT.FRONT_RIGHT);

        // Auto-steer limits the steering range by speed: with a peak slip of 5 and a scaled
        // forward speed of 10, acos(0.5) is 60 degrees, so the limit becomes 30; at speeds up to
        // the peak slip it stays at 40.
        if(_carWheels.AutoSteerLevel > 0f)
        {
            float peakSlip = _wheelData[0].carWheelCollider.SidewaysPeakSlip;
            float speed = Mathf.Abs(transform.InverseTransformDirection(TransformVelocity).z * _carWheels.AutoSteerLevel);

            if (speed > peakSlip)
            {
                _steerAngleMax = 90.0f - Mathf.Acos(peakSlip / speed) * Mathf.Rad2Deg;
            }
            else
            {
                _steerAngleMax = CarEngine.MAX_STEERING;
            }
        }
        else
        {
            _steerAngleMax = CarEngine.MAX_STEERING;
        }

        // Apply steering
        _wheelData[0].carWheelCollider.UnityWheelCollider.steerAngle = _steerLeft;
        _wheelData[1].carWheelCollider.UnityWheelCollider.steerAngle = _steerRight;

        // Drag and rolling resistance are applied here without RollingResistanceMultiplier; the
        // drive force instead reaches the car through the wheel colliders' motor input.
        GetComponent<Rigidbody>().AddForce(_dragForce + _rollingResistance);
    }

    /// <summary>
    /// For AI or manually steered cars with damping on, the steer angle eases toward the Turn
    /// target by deltaTime × multiplier each step; Turn without damping sets it directly. Turning
    /// off front wheel rotation holds both wheels at zero without clearing the stored angle.
    /// </summary>
    private void UpdateSteering(float deltaTime)
    {
        // if this is an ai-driven car, then, only continue updating the steering if it needs to be
        // damped somehow
        if (_isAI || _manualSteer)
        {
            if (_dampSteering)
            {
                _steerAngle = Mathf.Lerp(_steerAngle, _angleToReach, deltaTime * _dampSteeringMultiplier);
            }
        }

        if (_rotateFrontWheels == true)
        {
            _steerLeft = _steerRight = _steerAngle;
        }
        else
        {
            _steerLeft = _steerRight = 0.0f;
        }
    }

    /// <summary>
    /// Only driven wheels get motor input, computed as throttle × engine force × the differential's
    /// per-wheel fraction × the tuning multiplier, so undriven wheels keep whatever MotorInput they
    /// had. Airborne wheels get extra brake that grows with the square of their spin: at 600 rpm,
    /// 600 × 0.01745329 ≈ 10.47, squared ≈ 109.7, times 0.0008 ≈ 0.088 with a force factor of 1.
    /// </summary>
    void ApplyTraction(CarWheelCollider carWheelCollider, float brakeSlip, float handBrakeInput, float torqueMultiplier, PART_SPOT wheelType)
    {
		if(IsMotorWheel(wheelType))
		{
		    carWheelCollider.MotorInput = _motorInput * (EngineForceUsingFtLb * _carDifferential.WheelMotorTorqueFraction) * torqueMultiplier;
		}

        if (!carWheelCollider.Grounded)
        {
            float angularVelocityRad = carWheelCollider.UnityWheelCollider.rpm * 0.01745329f;
            brakeSlip += angularVelocityRad * angularVelocityRad * 0.0008f / _brakeForceFactor;
            
            if (float.IsNaN(brakeSlip))
            {
                brakeSlip = 0f;
            }
        }

        // With FRONT or REAR, only the matching wheels are written, and the other pair keeps its
        // previous BrakeInput rather than being released.
        switch (_brakeType)
        {
            case BRAKE_TYPE.FRONT:
                if (wheelType == PART_SPOT.FRONT_LEFT || wheelType == PART_SPOT.FRONT_RIGHT)
                {
                    carWheelCollider.BrakeInput = brakeSlip;
                }
                break;
            case BRAKE_TYPE.REAR:
                if (wheelType == PART_SPOT.REAR_LEFT || wheelType == PART_SPOT.REAR_RIGHT)
                {
                    carWheelCollider.BrakeInput = brakeSlip;
                }
                break;
            case BRAKE_TYPE.ALL:
                carWheelCollider.BrakeInput = brakeSlip;
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Sets the steering yaw of the front wheel meshes while keeping their current rotation about
    /// x; the left mesh gets 180 degrees added, so an angle of 10 gives 190 on the left and 10 on
    /// the right. The stored steer angles are overwritten too, until UpdateSteering next replaces
    /// them.
    /// </summary>
    public void TurnFrontWheels(float leftWheelAngle, float rightWheelAngle)
    {
        float currentLeftEulerInX = _wheelData[0].wheelGameObj.transform.localEulerAngles.x;
        float currentRightEulerInX = _wheelData[1].wheelGameObj.transform.localEulerAngles.x;

        _wheelData[0].wheelGameObj.transform.localEulerAngles = new Vector3(currentLeftEulerInX, 180f + leftWheelAngle, 0);
        _wheelData[1].wheelGameObj.transform.localEulerAngles = new Vector3(currentRightEulerInX, rightWheelAngle, 0);

        _steerLeft = leftWheelAngle;
        _steerRight = rightWheelAngle;
    }

    /// <summary>
    /// Counterpart that sets the meshes' rotation about x and keeps their current yaw.
    /// </summary>
    public void RollFrontWheels(float leftWheelRollAngle, float rightWheelRollAngle)
    {
        float currentLeftEulerInY = _wheelData[0].wheelGameObj.transform.localEulerAngles.y;
        float currentRightEulerInY = _wheelData[1].wheelGameObj.transform.localEulerAngles.y;

        _wheelData[0].wheelGameObj.transform.localEulerAngles = new Vector3(leftWheelRollAngle, currentLeftEulerInY, 0);
        _wheelData[1].wheelGameObj.transform.localEulerAngles = new Vector3(rightWheelRollAngle, currentRightEulerInY, 0);
    }

    /// <summary>
    /// Follows a moving target exponentially: t = deltaTime × speed, v is the target's change
    /// divided by t, and the previous gap decays by e^-t. With a still target (v = 0) and a gap of
    /// 2 at t = 1, the result lands 2 × 0.368 ≈ 0.74 from the target.
    /// </summary>
    float SmoothApproach(float pastPosition, float pastTargetPosition, float targetPosition, float speed, float deltaTime)
    {
        float t = deltaTime * speed;
        float v = (targetPosition - pastTargetPosition) / t;
        float f = pastPosition - pastTargetPosition + v;
        
        return targetPosition - v + f * Mathf.Exp(-t);
	}

	/// <summary>
	/// Wraps an angle into -180..180. C# % keeps the sign of the operand, so 370 gives 10, 200
	/// gives -160, -200 gives 160 and -370 gives -10.
	/// </summary>
	float clampAngleBtwn0And180(float angle)
	{
		angle = angle%360;

		if(angle > 180)
		{
			return angle - 360;
		}
		else if(angle < -180)
		{
			return angle + 360;
		}
		else
		{
			return angle;
		}
	}

    /// <summary>
    /// Clamps the target to ±40 degrees, so 55 becomes 40. Without damping the steer angle jumps
    /// there at once; with damping UpdateSteering eases toward it, which happens only for AI or
    /// manual steering.
    /// </summary>
    public void Turn(float angleToTurn, bool damp, float dampMultiplier)
    {
        _dampSteering = damp;
        _dampSteeringMultiplier = dampMultiplier;
        _angleToReach = Mathf.Clamp(angleToTurn, -CarEngine.MAX_STEERING, CarEngine.MAX_STEERING);
        
        if (damp == false)
        {
            _steerAngle = _angleToReach;
        }
    }

    /// <summary>
    /// Componentwise product, not a dot or cross product.
    /// </summary>
    Vector3 MultiplyVectors(Vector3 vec1, Vector3 vec2)
    {
        return new Vector3(vec1.x * vec2.x, vec1.y * vec2.y, vec1.z * vec2.z);
    }

    #endregion

    #region Debug

    DebugGraph _graphA;
    DebugGraph _graphB;
    /// <summary>
    /// Creates the first graph from the resource prefab once and positions it. The second graph is
    /// created only on request and placed to the right of the first, offset by the first's
    /// background width plus 100.
    /// </summary>
    void InitializeDebugGraph(bool showTwoGraph = false)
    {
        if (_graphA == null)
            _graphA = (GameObject.Instantiate(Resources.Load("Prefab_Debug/DebugGraph")) as GameObject).GetComponent<DebugGraph>();
            
        _graphA._location = new Vector2(50, 150);
        _graphA._graphColor = Color.red;
        _graphA._widthScale = 1;

        if (!showTwoGraph)
            return;

        if (_graphB == null)
            _graphB = (GameObject.Instantiate(Resources.Load("Prefab_Debug/DebugGraph")) as GameObject).GetComponent<DebugGraph>();

        _graphB._location = new Vector2(_graphA._bgSize.x + 100, 150);
        _graphB._graphColor = Color.red;
        _graphB._widthScale = 1;

    }

    /// <summary>
    /// Sets the label, range and a new point on each graph that exists; graph B also needs a label
    /// to be updated.
    /// </summary>
    void UpdateDebugGraph(string label_A, int min_A, int max_A, float point_A,
                            string label_B = null, int min_B = 0, int max_B = 0, float point_B = 0)
    {
        if (_graphA != null && _graphA != null)
        {
            _graphA._label = label_A;
            _graphA._min = min_A;
            _graphA._max = max_A;
            AddPlayerDebugGraphPoint(ref _graphA, point_A);
        }
        if (label_B != null && _graphB != null)
        {
            _graphB._label = label_B;
            _graphB._min = min_B;
            _graphB._max = max_B;
            AddPlayerDebugGraphPoint(ref _graphB, point_B);
        }
    }

    void AddPlayerDebugGraphPoint(ref DebugGraph debugGraph, float point)
    {
        if (debugGraph == null)
        {
            return;
        }

        debugGraph.AddPoint(point);
    }


    /// <summary>
    /// Destroys the debug graph objects so they do not outlive the car.
    /// </summary>
    void OnDestroy()
    {
        if (_graphA != null)
            GameObject.Destroy(_graphA.gameObject);
        if (_graphB != null)
            GameObject.Destroy(_graphB.gameObject);
    }
    #endregion
    
    public void AllowRevLimiter( bool allow )
    {
        if(_carAudio != null)
        {
            _carAudio.AllowRevLimiter = allow;
        }
    }

	/// <summary>
	/// Resets the car state, called when respawned.
	/// </summary>
	/// <param name="speed">Speed.</param>
    public void ResetCar(float speed = 0f)
    {
        // Needs a Rigidbody, and clears its velocities only when it is not kinematic. Motor torque
        // on every collider is zeroed, the gear goes to 1, and the tracked velocities,
        // accelerations, steering and positions are reset, so the next velocity measurement starts
        // from rest at the current position.
        if (GetComponent<Rigidbody>().isKinematic == false)
        {
            GetComponent<Rigidbody>().velocity = Vector3.zero;
            GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
        }

        foreach (PART_SPOT partSpot in Enum.GetValues(typeof(PART_SPOT)))
        {
            _wheelData[(int)partSpot].carWheelCollider.UnityWheelCollider.motorTorque = 0f;

        }

        _carGear.Gear = 1;

        _engineSpeed = 0f;
        _transformSpeed = 0f;
        _engineVelocity = _prevEngineVelocity = Vector3.zero;
        _prevTransformVelocity = _transformVelocity = Vector3.zero;

        _engineAcceleration = Vector3.zero;
        _engineAccelerationMagnitude = 0.0f;

        _steerAngle = _steerLeft = _steerRight = 0f;

        _transformPosition = _prevTransformPosition = transform.position;
        // After the reset, a push of 100 times the forward vector (componentwise) is added; a
        // speed other than 0 then overrides the velocity through SetSpeed.
        GetComponent<Rigidbody>().AddForce(MultiplyVectors(new Vector3(100f, 100f, 100f), transform.forward));

        if(speed != 0f)
        {
            SetSpeed(speed);
        }
    }

    #region DebugEngineTuner

    /// <summary>
    /// Debug panel that edits suspension and friction values in place through ref sliders. Because
    /// it uses GUILayout it has to run inside an OnGUI call, and it draws nothing while the engine
    /// is off.
    /// </summary>
    void DrawEngineTuner()
    {
        if (EngineOn == false)
        {
            return;
        }

        //engine tuner
        GUILayout.BeginArea(new Rect(100, 50, Screen.width, Screen.height));

        if (DebugSettings.EngineTunerSuspensionEnabled)
        {
            //SUSPENSION

            GUI.color = Color.green;
            //Horizontal
            DrawEngineTunerSlider(ref _carSuspension._frontSuspensionSpring._physxSuspensionDistance, "Front Horizontal Distance", 0f, 0.5f);

            //Spring
            DrawEngineTunerSlider(ref _carSuspension._frontSuspensionSpring._spring, "Front Spring", 200f, 10000f);
            //Damper
            DrawEngineTunerSlider(ref _carSuspension._frontSuspensionSpring._damper, "Front Damper", 200f, 1000f);

            //separation
            GUILayout.Space(SUSPENSION_ENABLE_SPEED_THRESHOLD);

            GUI.color = Color.white;

            //Horizontal
            DrawEngineTunerSlider(ref _carSuspension._rearSuspensionSpring._physxSuspensionDistance, "Rear Horizontal Distance", 0f, 0.5f);

            //Spring
            DrawEngineTunerSlider(ref _carSuspension._rearSuspensionSpring._spring, "Rear Spring", 200f, 10000f);
            //Damper
            DrawEngineTunerSlider(ref _carSuspension._rearSuspensionSpring._damper, "Rear Damper", 200f, 1000f);
        }

        GUILayout.Space(30f);
        if (DebugSettings.EngineTunerFrictionEnabled == true)
        {
            //FRICTION CURVE
            GUI.color = Color.green;

            //Forward
            DrawEngineTunerFriction(ref _carWheels._frontForwardFrictionCurve._extremumSlip, ref _carWheels._frontForwardFrictionCurve._extremumValue, "Forward Extremum");
            //separation
            GUILayout.Space(SUSPENSION_ENABLE_SPEED_THRESHOLD);
            DrawEngineTunerFriction(ref _carWheels._frontForwardFrictionCurve._asymptoteSlip, ref _carWheels._frontForwardFrictionCurve._asymptoteValue, "Forward Asymp");

            //separation
            GUILayout.Space(SUSPENSION_ENABLE_SPEED_THRESHOLD);

            //Stiffness
            DrawEngineTunerMinMax(ref _carWheels._frontForwardFrictionCurve._stiffness, "Forward Stiffness", new Vector2(0.2f, 3f), new Vector2(0.2f, 3f));


            // The rear forward curve is assigned from the tuned front one, so both axles end up
            // with the same forward friction settings; the sideways curve is handled the same way
            // below.
            _carWheels._rearForwardFrictionCurve = _carWheels._frontForwardFrictionCurve;

            //separation
            GUILayout.Space(SUSPENSION_ENABLE_SPEED_THRESHOLD);

            GUI.color = Color.white;

            //SIDEWAYS

            //Extremum
            DrawEngineTunerFriction(ref _carWheels._frontSidewayFrictionCurve._extremumSlip, ref _carWheels._frontSidewayFrictionCurve._extremumValue, "Sideway Extremum");
            //separation
            GUILayout.Space(SUSPENSION_ENABLE_SPEED_THRESHOLD);
            DrawEngineTunerFriction(ref _carWheels._frontSidewayFrictionCurve._asymptoteSlip, ref _carWheels._frontSidewayFrictionCurve._asymptoteValue, "Sideway Asymp");

            //separation
            GUILayout.Space(SUSPENSION_ENABLE_SPEED_THRESHOLD);

            //Stiffness
            DrawEngineTunerMinMax(ref _carWheels._frontSidewayFrictionCurve._stiffness, "Sideway Stiffness", new Vector2(0.2f, 3f), new Vector2(0.2f, 3f));


            _carWheels._rearSidewayFrictionCurve = _carWheels._frontSidewayFrictionCurve;
        }

        GUILayout.EndArea();
    }

    /// <summary>
    /// The slip slider ranges from 0.5 to 5, and both value sliders range from 300 to 1000.
    /// </summary>
    void DrawEngineTunerFriction(ref float frictionSlip, ref Vector2 frictionValue, string label)
    {
        //Slip
        DrawEngineTunerSlider(ref frictionSlip, label + " Slip", 0.5f, 5f);

        //Value
        DrawEngineTunerMinMax(ref frictionValue, label + " Value", new Vector2(300f, 1000f), new Vector2(300f, 1000f));

    }
    /// <summary>
    /// Lays out one row with separate sliders for the vector's x (Min) and y (Max), each with its
    /// own range and a two-decimal readout.
    /// </summary>
    void DrawEngineTunerMinMax(ref Vector2 minMaxVector, string label, Vector2 minSliderRange, Vector2 maxSliderRange)
    {
        GUILayout.BeginHorizontal();
        GUILayout.Label(label, GUILayout.MaxWidth(150));

        #region min
        //title
        GUILayout.Label("Min", GUILayout.MaxWidth(30));

        //slider
        minMaxVector.x = GUILayout.HorizontalSlider(minMaxVector.x, minSliderRange.x, minSliderRange.y, GUILayout.MaxWidth(150));

        //value
        GUILayout.Label(minMaxVector.x.ToString("0.00"), GUILayout.MaxWidth(100));
        #endregion

        #region max
        //title
        GUILayout.Label("Max", GUILayout.MaxWidth(30));

        //slider
        minMaxVector.y = GUILayout.HorizontalSlider(minMaxVector.y, maxSliderRange.x, maxSliderRange.y, GUILayout.MaxWidth(150));

        //value
        GUILayout.Label(minMaxVector.y.ToString("0.00"), GUILayout.MaxWidth(100));
        #endregion

        GUILayout.EndHorizontal();
    }

    /// <summary>
    /// Draws a labelled slider and writes its result back through the reference, so the tuned field
    /// changes while the slider moves.
    /// </summary>
    void DrawEngineTunerSlider(ref float tuningValue, string label, float min, float max)
    {
        GUILayout.BeginHorizontal();

        //title
        GUILayout.Label(label, GUILayout.MaxWidth(150));

        //slider
        tuningValue = GUILayout.HorizontalSlider(tuningValue, min, max, GUILayout.MaxWidth(200));

        //value
        GUILayout.Label(tuningValue.ToString("0.00"));

        GUILayout.EndHorizontal();
    }
    #endregion
}
