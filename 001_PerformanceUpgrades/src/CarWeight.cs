/*
 * Models how a car's mass splits between its front and rear axles, and turns that split into pitch
 * and roll angles. UpdateWeightDistributionParams derives the front share and the
 * centre-of-gravity-to-axle distances from the rear share and the wheelbase. It runs from
 * Initialize when metadata is given and again in Start, and every pitch method reads those derived
 * distances, so they stay zero until one of the two has run. Acceleration flows through
 * GetPitchWeightInKg to GetPitchWeightRatio to GetCarPitchAngle. Upgrade methods store offsets
 * that the weight and angle getters apply to the stock values.
 */
using UnityEngine;
public class CarWeight : MonoBehaviour
{
    /// <summary>
    /// Upper bound on the upgraded pitch angle used by both pitch-angle methods; the lower bound is
    /// 0.
    /// </summary>
    const float MAX_PITCH_WEIGHT_SHIFT_ANGLE = 10.0f;
    const float KG_TO_LBS = 2.2046225f;

    [SerializeField] Vector3 _centerOfMass = new Vector3(0.0f, 0.2f, 0.0f);
    [SerializeField] float _mass = 0;
    [SerializeField] float _cgHeight = 0;
    [SerializeField] float _maxPitchWeightShiftAngle = 0;
    [SerializeField] float _maxRollWeightShiftAngle = 0;
    [SerializeField] float _rearToFrontAxleDistance = 0;
    /// <summary>
    /// Fraction of the total weight on the rear axle, expected in 0..1; the front fraction and both
    /// centre-of-gravity distances are derived from it.
    /// </summary>
    [SerializeField] float _rearWeightDistribution = 0;

    float _frontWeightDistribution = 0;
    /// <summary>
    /// TotalWeightInKg adds this to _mass rather than subtracting it, and UpgradeWeight replaces it
    /// rather than accumulating.
    /// </summary>
    float _massDecrease = 0;
    float _maxPitchWeightShiftAngleDecrease = 0;
    float _maxRollWeightShiftAngleDecrease = 0;

    float _cgToFrontAxleDistance = 0;
    float _cgToRearAxleDistance = 0;

    /// <summary>
    /// Divisor that maps a change in weight ratio to a pitch angle; VerifyWheelSpecs reports an
    /// error if it is 0.
    /// </summary>
    float _maxPitchWeightShiftRatio = 3.5f;
    float _maxRollWeightShiftRatio = 4.0f;
    /// <summary>
    /// Roll weight ratio at zero roll angle, the point GetCarRollWeightRatioFromAngle offsets from.
    /// </summary>
    float _sideEquilibriumWeightRatio = 0.5f;

    /// <summary>
    /// A null argument leaves the serialized values and the derived distances untouched.
    /// </summary>
    public void Initialize(CarDB.CarMetaData carMetaData)
    {
        if(carMetaData != null)
        {
            _centerOfMass = carMetaData.centerOfMass;
            _mass = carMetaData.mass;
            _rearWeightDistribution = carMetaData.rearWeightDistribution;
            UpdateWeightDistributionParams();
        }
    }

    void Start()
    {
        UpdateWeightDistributionParams();
        VerifyWheelSpecs();
    }

    public float FrontWeightDistribution
    {
        get { return _frontWeightDistribution; }
    }
    /// <summary>
    /// Stock roll angle minus the upgrade decrease, with no clamp.
    /// </summary>
    public float UpgradedMaxRollWeightShiftAngle
    {
        get { return _maxRollWeightShiftAngle - _maxRollWeightShiftAngleDecrease; }
    }
    public float CGToFrontWheelDistance
    {
        get { return _cgToFrontAxleDistance; }
    }
    public float CGToRearWheelDistance
    {
        get { return _cgToRearAxleDistance; }
    }
    public float WheelBase
    {
        get { return _rearToFrontAxleDistance; }
    }
    public float TotalWeightInKg
    {
        get { return _mass + _massDecrease; }
    }
    public float TotalWeightInLbs
    {
        get { return TotalWeightInKg * KG_TO_LBS; }
    }
    public float RearWeightDistribution
    {
        get { return _rearWeightDistribution; }

        // Writes are ignored while the game is playing, so these stock values can only be changed
        // in the editor.
        set
        {
            if (!Application.isPlaying) _rearWeightDistribution = value;
        }
    }
    public float StockWeightInKg
    {
        get { return _mass; }

        set
        {
            if (!Application.isPlaying) _mass = value;
        }
    }
    public float StockWeightInLbs
    {
        get { return _mass * KG_TO_LBS; }
    }
    public float WeightDecreaseInKg
    {
        get { return _massDecrease; }
    }
    public Vector3 CenterOfMass
    {
        get { return _centerOfMass; }

        set
        {
            if (!Application.isPlaying) _centerOfMass = value;
        }
    }

    /// <summary>
    /// Unclamped overload, so results can be negative under strong acceleration.
    /// </summary>
    public void GetPitchWeightInKg(float acceleration, ref float frontWeight, ref float rearWeight)
    {
        GetPitchWeightInKg(acceleration, ref frontWeight, ref rearWeight, false);
    }

    public void GetPitchWeightInKg(float acceleration, ref float frontWeight, ref float rearWeight, bool clampNegWeightToZero)
    {
        // Newton's 2nd law
        float wheelBaseGravity = (1.0f / (_cgToRearAxleDistance + _cgToFrontAxleDistance));
        // Static share plus load transfer of cgHeight / wheelbase * mass * acceleration.
        // Unclamped, front + rear always equals TotalWeightInKg. Example: cgToFront 0.4, cgToRear
        // 0.6, mass 100, cgHeight 0.3, acceleration 1 gives front 60 - 30 = 30 and rear 40 + 30 =
        // 70.
        frontWeight = (_cgToRearAxleDistance * wheelBaseGravity * TotalWeightInKg) - (_cgHeight * wheelBaseGravity * TotalWeightInKg * acceleration);
        rearWeight = (_cgToFrontAxleDistance * wheelBaseGravity * TotalWeightInKg) + (_cgHeight * wheelBaseGravity * TotalWeightInKg * acceleration);

        // Each axle is clamped on its own, so after clamping the two loads can sum to more than
        // TotalWeightInKg.
        if (clampNegWeightToZero && frontWeight < 0.0f) frontWeight = 0.0f;
        if (clampNegWeightToZero && rearWeight < 0.0f) rearWeight = 0.0f;
    }

    public float GetCarPitchAngle(float acceleration)
    {
        float frontWeightRatio = 0;
        float rearWeightRatio = 0;

        GetPitchWeightRatio(acceleration, ref frontWeightRatio, ref rearWeightRatio);

        // At zero acceleration the rear ratio equals _rearWeightDistribution, so the angle is 0.
        // Example: rear ratio 0.65, distribution 0.6 and an upgraded angle of 7 (within the 0..10
        // clamp) give -(0.05) * 7 / 3.5 = -0.1.
        return -(rearWeightRatio - _rearWeightDistribution)
                * Mathf.Clamp(_maxPitchWeightShiftAngle - _maxPitchWeightShiftAngleDecrease, 0.0f, MAX_PITCH_WEIGHT_SHIFT_ANGLE)
                / _maxPitchWeightShiftRatio;
    }

    /// <summary>
    /// Same formula as GetCarPitchAngle, but it takes a rear weight ratio directly instead of
    /// deriving one from acceleration.
    /// </summary>
    public float GetCarPitchAngleFromWeightRatio(float ratio)
    {
        return -(ratio - _rearWeightDistribution)
                * Mathf.Clamp(_maxPitchWeightShiftAngle - _maxPitchWeightShiftAngleDecrease, 0.0f, MAX_PITCH_WEIGHT_SHIFT_ANGLE)
                / _maxPitchWeightShiftRatio;
    }

    /// <summary>
    /// Reuses the kg results and divides them by TotalWeightInKg, so the two ratios sum to 1.
    /// Negative ratios pass through because the unclamped overload is called.
    /// </summary>
    public void GetPitchWeightRatio(float acceleration, ref float frontWeightRatio, ref float rearWeightRatio)
    {
        GetPitchWeightInKg(acceleration, ref frontWeightRatio, ref rearWeightRatio);

        float invertMass = (1.0f / TotalWeightInKg);
        frontWeightRatio *= invertMass;
        rearWeightRatio *= invertMass;
    }

    /// <summary>
    /// Mathf.Lerp clamps its third argument to 0..1, so the result runs from 0 to
    /// UpgradedMaxRollWeightShiftAngle and negative torques give 0.
    /// </summary>
    public float GetCarRollAngle(float normalizedLateralTorque)
    {
        // I assume torque = F*R where R = 1
        return Mathf.Lerp(0.0f, UpgradedMaxRollWeightShiftAngle, normalizedLateralTorque);
    }

    /// <summary>
    /// Example: an upgraded max roll angle of 8 and an angle of 1 give 0.5 + 1 * 4 / 8 = 1.0. The
    /// divisor is the upgraded max roll angle, which VerifyWheelSpecs checks against 0.
    /// </summary>
    public float GetCarRollWeightRatioFromAngle(float angle)
    {
        return _sideEquilibriumWeightRatio + (angle * _maxRollWeightShiftRatio / (_maxRollWeightShiftAngle - _maxRollWeightShiftAngleDecrease));
    }

    public float GetCarRollAngleFromWeightRatio(float ratio)
    {
        return ratio * UpgradedMaxRollWeightShiftAngle;
    }

    /// <summary>
    /// Runs once from Start and only logs; it neither stops the component nor fills in values.
    /// </summary>
    void VerifyWheelSpecs()
    {
        if (_rearToFrontAxleDistance == 0) Debug.LogError("_cgToFrontAxleDistance or _cgToRearAxleDistance isn't set for the wheels");
        if (_maxPitchWeightShiftRatio == 0) Debug.LogError("_maxPitchWeightShiftRatio isn't set for the wheels");
        if (UpgradedMaxRollWeightShiftAngle == 0 || _maxRollWeightShiftRatio == 0) Debug.LogError("_maxRollWeightShiftAngle or _maxRollWeightShiftRatio isn't set for the wheels");
    }

    /// <summary>
    /// Example: wheelbase 2.5 and rear share 0.6 give front share 0.4, CG-to-front 1.5 and
    /// CG-to-rear 1.0. The static front load in GetPitchWeightInKg is then 1.0 / 2.5 = 0.4 of the
    /// mass, matching the front share.
    /// </summary>
    void UpdateWeightDistributionParams()
    {
        _frontWeightDistribution = 1.0f - _rearWeightDistribution;
        _cgToFrontAxleDistance = _rearWeightDistribution * _rearToFrontAxleDistance;
        _cgToRearAxleDistance = _frontWeightDistribution * _rearToFrontAxleDistance;
    }

    public void UpgradeWeight(float massDecrease)
    {
        _massDecrease = massDecrease;
    }

    /// <summary>
    /// Both values replace earlier ones, and each is subtracted from its stock angle whenever the
    /// angle is read.
    /// </summary>
    public void UpgradeMaxWeightShiftAngle(float maxPitchWeightShiftAngleDecrease, float maxRollWeightShiftAngleDecrease)
    {
        _maxPitchWeightShiftAngleDecrease = maxPitchWeightShiftAngleDecrease;
        _maxRollWeightShiftAngleDecrease = maxRollWeightShiftAngleDecrease;
    }
}
