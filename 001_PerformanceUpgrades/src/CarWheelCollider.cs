/*
 * Drives one Unity WheelCollider from the car's shared wheel and engine state. Initialize finds
 * the WheelCollider on this object and the CarWheels and CarEngine under the root, asks the engine
 * whether this corner is driven, and must run before any update does work. Each update runs from
 * either Update or FixedUpdate, depending on the flag given to Initialize. It reads the ground
 * contact, applies the motor and brake torques set through the input properties, rebuilds both
 * friction curves from the axle's settings in CarWheels blended by engine speed, and records the
 * contact's slips for other code to read.
 */
using UnityEngine;

public class CarWheelCollider : MonoBehaviour 
{
    /// <summary>
    /// Grip, grip range and drift arguments passed to CarWheelFriction.GetPeakValue for both the
    /// forward and the sideways peak.
    /// </summary>
    const float GRIP = 800;
    const float GRIP_RANGE = 5;
    const float DRIFT = 150.0f;

	float _motorInput = 0.0f;
	float _brakeInput = 0.0f;

    /// <summary>
    /// Only the x component is used here, as a scale on the collider's extremum slip in the
    /// peak-slip getters; the defaults of 1 leave that slip unchanged until CalculateFrictionPeak
    /// runs.
    /// </summary>
    Vector2 _forwardFrictionPeak = new Vector2(1.0f, 1.0f);
    Vector2 _sidewaysFrictionPeak = new Vector2(1.0f, 1.0f);

    WheelCollider _wheelCollider = null;
    float _forwardSlipRatio = 0;
    float _sidewaySlipRatio = 0;
    WheelHit _wheelHit;
    Vector3 _hitPoint;
    Vector3 _hitNormal;
    bool _grounded = false;
    CarEngine.PART_SPOT _partSpot;
    bool _isMotorWheel = false;
    CarWheels _carWheels = null;
    CarEngine _carEngine = null;

    bool _fixedUpdateWheels = false;
    bool _initialized = false;

    public float ForwardPeakSlip
    {
        get { return _wheelCollider.forwardFriction.extremumSlip * _forwardFrictionPeak.x; }
    }

    public float ForwardMaxSlip
    {
        get { return _wheelCollider.forwardFriction.asymptoteSlip; }
    }

    public float SidewaysPeakSlip
    {
        get { return _wheelCollider.sidewaysFriction.extremumSlip * _sidewaysFrictionPeak.x; }
    }

    public float ForwardSlipRatio
    {
        get { return _forwardSlipRatio; }
    }

    public float SidewaySlipRatio
    {
        get { return _sidewaySlipRatio; }
    }

    public WheelCollider UnityWheelCollider
    {
        get { return _wheelCollider; }
    }

    public WheelHit Hit
    {
        get { return _wheelHit; }
    }

    public bool Grounded
    {
        get { return _grounded; }
    }

    public Vector3 HitPoint
    {
        get { return _hitPoint; }
        set { _hitPoint = value; }
    }

    public Vector3 HitNormal
    {
        get { return _hitNormal; }
        set { _hitNormal = value; }
    }

    public CarEngine.PART_SPOT PartSpot
    {
        get { return _partSpot; }
    }

    public bool IsMotorWheel
    {
        get { return _isMotorWheel; }
    }

    public float MotorInput
    {
        get { return _motorInput; }
        set { _motorInput = value; }
    }

    public float BrakeInput
    {
        get { return _brakeInput; }
        set { _brakeInput = value; }
    }

	/// <summary>
	/// Must be called once before updates take effect; the lookups search the whole hierarchy under
	/// transform.root, so a CarWheels and a CarEngine must exist somewhere below it.
	/// </summary>
	public void Initialize(CarEngine.PART_SPOT partSpot, bool fixedUpdateWheels)
    {
        _fixedUpdateWheels = fixedUpdateWheels;
        _wheelCollider = GetComponent<WheelCollider>();
        _carWheels = transform.root.GetComponentInChildren<CarWheels>();
        _carEngine = transform.root.GetComponentInChildren<CarEngine>();

        _partSpot = partSpot;
        _isMotorWheel = _carEngine.IsMotorWheel(partSpot);

        CalculateFrictionPeak();

        _initialized = true;
    }

    void Update()
    {
        // Exactly one of Update and FixedUpdate does the work, chosen by the flag given to
        // Initialize.
        if (_fixedUpdateWheels) return;

        InternalUpdate();
    }

    void FixedUpdate()
    {
        if (!_fixedUpdateWheels) return;

        InternalUpdate();
    }

    void InternalUpdate()
    {
        if (!_initialized) return;

        // The hit is stored even when the wheel is not grounded, and the slip ratios below are
        // read from it.
        _grounded = _wheelCollider.GetGroundHit(out _wheelHit);
        // Input values are written straight through as torques, with no scaling.
        _wheelCollider.motorTorque = _motorInput;
        _wheelCollider.brakeTorque = _brakeInput;
        
        // Curves are rebuilt every update so that their speed blend follows the current engine
        // speed.
        _wheelCollider.sidewaysFriction = CalculateSidewayFriction();
        _wheelCollider.forwardFriction = CalculateForwardFriction();

        _forwardSlipRatio = _wheelHit.forwardSlip;
        _sidewaySlipRatio = _wheelHit.sidewaysSlip;
    }
    
    void UpdateSuspensionSpecs()
    {
        // Front spots take the front joint spring and rear spots the rear one; any other spot
        // leaves the collider's spring unchanged.
        switch (_partSpot)
        {
            case CarEngine.PART_SPOT.FRONT_LEFT:
            case CarEngine.PART_SPOT.FRONT_RIGHT:
                _wheelCollider.suspensionSpring = _carEngine.CarSuspension.FrontJointSpring;
                break;
            case CarEngine.PART_SPOT.REAR_LEFT:
            case CarEngine.PART_SPOT.REAR_RIGHT:
                _wheelCollider.suspensionSpring = _carEngine.CarSuspension.RearJointSpring;
                break;
            default:
                break;
        }
    }

    void CalculateFrictionPeak()
    {
        _forwardFrictionPeak = CarWheelFriction.GetPeakValue(CarWheelFriction.MCforward, GRIP, GRIP_RANGE, DRIFT);
        _sidewaysFrictionPeak = CarWheelFriction.GetPeakValue(CarWheelFriction.MCsideways, GRIP, GRIP_RANGE, DRIFT);
    }

    /// <summary>
    /// Requires _partSpot to be a corner spot, since CarWheels logs an error and returns null for
    /// any other. Slips are copied as they are, while the values and stiffness go through the speed
    /// blend.
    /// </summary>
    WheelFrictionCurve CalculateForwardFriction()
    {
        return new WheelFrictionCurve
        {
            extremumSlip = _carWheels.GetForwardFriction(_partSpot)._extremumSlip,
            extremumValue = GetValueRelativeToSpeed(_carWheels.GetForwardFriction(_partSpot)._extremumValue),
            asymptoteSlip = _carWheels.GetForwardFriction(_partSpot)._asymptoteSlip,
            asymptoteValue = GetValueRelativeToSpeed(_carWheels.GetForwardFriction(_partSpot)._asymptoteValue),
            stiffness = GetValueRelativeToSpeed(_carWheels.GetForwardFriction(_partSpot)._stiffness)
        };
    }

    WheelFrictionCurve CalculateSidewayFriction()
    {
        return new WheelFrictionCurve
        {
            extremumSlip = _carWheels.GetSidewayFriction(_partSpot)._extremumSlip,
            extremumValue = GetValueRelativeToSpeed(_carWheels.GetSidewayFriction(_partSpot)._extremumValue),
            asymptoteSlip = _carWheels.GetSidewayFriction(_partSpot)._asymptoteSlip,
            asymptoteValue = GetValueRelativeToSpeed(_carWheels.GetSidewayFriction(_partSpot)._asymptoteValue),
            stiffness = GetValueRelativeToSpeed(_carWheels.GetSidewayFriction(_partSpot)._stiffness)
        };
    }

    /// <summary>
    /// Linear blend from the grip value x at zero engine speed to the drift value y at the engine's
    /// max speed, with no clamp beyond that; max speed must be nonzero. Example: x 400, y 600,
    /// speed 50 and max 100 give 400 - 50 * (-200) / 100 = 500.
    /// </summary>
    float GetValueRelativeToSpeed(Vector2 val)
    {
        return val.x - (_carEngine.EngineSpeed * (val.x - val.y) / _carEngine.CarTorque._maxSpeed);
    }
}
