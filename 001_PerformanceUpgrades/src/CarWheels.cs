/*
 * Holds the car's wheel tuning: front and rear friction curves with grip and drift ends, steering
 * and lane-change gains, skid time, friction coefficient and wheel radii. Initialize fills any
 * empty settings list with one default entry, copies metadata over the serialized values when
 * given, then reads the wheel radii from the CarCreator under the root. CarWheelCollider fetches
 * the curve for its corner each update through GetForwardFriction and GetSidewayFriction, so
 * changes made here, such as those from the differential stiffness setter, take effect on the next
 * wheel update. Upgrade methods keep offsets that the SkidTime and FrictionCoefficient getters add
 * to the base values.
 */
using UnityEngine;
using System.Collections.Generic;

public class CarWheels : MonoBehaviour 
{
	[SerializeField] float _frictionDrag = 30;
    [SerializeField] float _autoSteerLevel = 0.6f;
    [SerializeField] float _baseSkidTime = 1;
    [SerializeField] float _frictionCoefficient = 0.0f;
    [SerializeField] float _wheelMass = 0.0f;

    /// <summary>
    /// Gain pairs and speed thresholds for slow and fast driving; metadata fills each pair from a
    /// Vector2, with x as the slow value and y as the fast one.
    /// </summary>
    public float _kpSlow = 0.9f;
    public float _kpFast = 0.7f;
    public float _kdSlow = 0.2f;
    public float _kdFast = 0.09f;
    public float _thresholdSlow = 17.8f;
    public float _thresholdFast = 71.2f;

    public FrictionCurve _frontForwardFrictionCurve;

    public FrictionCurve _frontSidewayFrictionCurve;

    public FrictionCurve _rearForwardFrictionCurve;

    public FrictionCurve _rearSidewayFrictionCurve;

    /// <summary>
    /// Hidden from the inspector but still serialized; Initialize adds a default entry when a list
    /// is empty.
    /// </summary>
    [HideInInspector]
    public List<LaneChangeSettings> _laneChangeSettings;

    [HideInInspector]
    public List<SteeringSettings> _steeringSettings;

    /// <summary>
    /// SkidTime adds this to _baseSkidTime, and UpgradeBaseSkidTime replaces it rather than
    /// accumulating.
    /// </summary>
    float _baseSkidTimeDecrease = 0.0f;
    float _frictionCoefficientIncrease = 0.0f;

    float _frontWheelRadius = 0.0f;
    float _rearWheelRadius = 0.0f;

    CarCreator _carCreator = null;

    [System.Serializable]
    public class FrictionCurve
    {
        public float _extremumSlip = 1.0f;
        public Vector2 _extremumValue = new Vector2(400, 600);  // x = grip, y = drift
        public float _asymptoteSlip = 3.0f;
        public Vector2 _asymptoteValue = new Vector2(700.0f, 400.0f); // x = grip, y = drift
        public Vector2 _stiffness = new Vector2(1.5f, 0.2f);    // x = grip, y = drift
    }

    [System.Serializable]
    public class LaneChangeSettings
    {
        public float speedThreshold = 0.0f;
        public float laneChangeSpeed = 1.0f;
    }

    [System.Serializable]
    public class SteeringSettings
    {
        public float speedThreshold = 0.0f;
        public float Kp = 0.9f;
        public float Kd = 0.1f;
    }

    public float FrictionDrag
    {
        get { return _frictionDrag; }

        set
        {
            if (!Application.isPlaying) _frictionDrag = value;
        }
    }
    public float BaseSkidTime
    {
        get { return _baseSkidTime; }

        set
        {
            if (!Application.isPlaying) _baseSkidTime = value;
        }
    }

    /// <summary>
    /// Reads .Count directly, so both lists must already exist.
    /// </summary>
    public void Initialize(CarDB.CarMetaData carMetaData)
    {
        if (_laneChangeSettings.Count == 0)
        {
            // The default lane-change entry uses a speed of 2 with a threshold of 999.
            _laneChangeSettings.Add(new LaneChangeSettings());
            _laneChangeSettings[0].laneChangeSpeed = 2.0f;
            _laneChangeSettings[0].speedThreshold = 999.0f;
        }

        if (_steeringSettings.Count == 0)
        {
            _steeringSettings.Add(new SteeringSettings());
        }

        // Metadata sets the front forward, rear forward and front sideways curves and the gains;
        // the rear sideways curve keeps its serialized values.
        if (carMetaData != null)
        {
            _frictionDrag = carMetaData.frictionDrag;
            _baseSkidTime = carMetaData.baseSkidTime;

            _frontForwardFrictionCurve._stiffness = carMetaData.forwardStiffness;
            _frontForwardFrictionCurve._extremumSlip = carMetaData.forwardExtrenumSlip;
            _frontForwardFrictionCurve._extremumValue = carMetaData.forwardExtrenumValue;
            _frontForwardFrictionCurve._asymptoteSlip = carMetaData.forwardAsymptoteSlip;
            _frontForwardFrictionCurve._asymptoteValue = carMetaData.forwardAsymptoteValue;

            _rearForwardFrictionCurve._stiffness = carMetaData.rearForwardStiffness;
            _rearForwardFrictionCurve._extremumSlip = carMetaData.rearForwardExtrenumSlip;
            _rearForwardFrictionCurve._extremumValue = carMetaData.rearForwardExtrenumValue;
            _rearForwardFrictionCurve._asymptoteSlip = carMetaData.rearForwardAsymptoteSlip;
            _rearForwardFrictionCurve._asymptoteValue = carMetaData.rearForwardAsymptoteValue;

            _frontSidewayFrictionCurve._stiffness = carMetaData.sidewayStiffness;
            _frontSidewayFrictionCurve._extremumSlip = carMetaData.sidewayExtrenumSlip;
            _frontSidewayFrictionCurve._extremumValue = carMetaData.sidewayExtrenumValue;
            _frontSidewayFrictionCurve._asymptoteSlip = carMetaData.sidewayAsymptoteSlip;
            _frontSidewayFrictionCurve._asymptoteValue = carMetaData.sidewayAsymptoteValue;

            _kpSlow = carMetaData.kpValues.x;
            _kpFast = carMetaData.kpValues.y;
            _kdSlow = carMetaData.kdValues.x;
            _kdFast = carMetaData.kdValues.y;
            _thresholdSlow = carMetaData.pidSpeedThreshold.x;
            _thresholdFast = carMetaData.pidSpeedThreshold.y;
        }

        // Runs whether or not metadata was given.
        RetrieveWheelRadius();
    }

    /// <summary>
    /// Public so it can be called again once the CarCreator exists; the creator is cached once
    /// found.
    /// </summary>
    public void RetrieveWheelRadius()
    {
        if (_carCreator == null) _carCreator = transform.root.GetComponentInChildren<CarCreator>();

        // Loading the scene - _carCreator not yet available
        if (_carCreator == null) return;

        // Tire diameter is in inches: multiplying by 0.0254 gives metres and halving gives the
        // radius, so 25 inches yields 0.3175.
        _frontWheelRadius = _carCreator.GetInstalledTireMetaData(CarDB.PART_CATEGORY.TIRE_FRONT).totalDiameter * 0.0254f * 0.5f;
        _rearWheelRadius = _carCreator.GetInstalledTireMetaData(CarDB.PART_CATEGORY.TIRE_REAR).totalDiameter * 0.0254f * 0.5f;
    }

    public FrictionCurve GetForwardFriction(CarEngine.PART_SPOT partSpot)
    {
        switch (partSpot)
        {
            case CarEngine.PART_SPOT.FRONT_LEFT:
            case CarEngine.PART_SPOT.FRONT_RIGHT:
                return _frontForwardFrictionCurve;
            case CarEngine.PART_SPOT.REAR_LEFT:
            case CarEngine.PART_SPOT.REAR_RIGHT:
                return _rearForwardFrictionCurve;
            default:
                Debug.LogError("No friction curve found for partSpot " + partSpot);
                return null;
        }
    }

    /// <summary>
    /// FWD sets only the front stiffness, BWD only the rear, and any other value sets both to the
    /// same pair.
    /// </summary>
    public void SetDifferentialWheelForwardFriction(CarDifferential.CAR_DIFFERENTIAL differential, Vector2 frictionValue)
    {
        switch(differential)
        {
            case CarDifferential.CAR_DIFFERENTIAL.FWD:
                _frontForwardFrictionCurve._stiffness = frictionValue;
                break;
            case CarDifferential.CAR_DIFFERENTIAL.BWD:
                _rearForwardFrictionCurve._stiffness = frictionValue;
                break;
            default:
                _frontForwardFrictionCurve._stiffness = frictionValue;
                _rearForwardFrictionCurve._stiffness = frictionValue;
                break;
        }
    }

    /// <summary>
    /// Any differential other than FWD and BWD reads the front stiffness, which equals the rear
    /// after the setter's both-axle case.
    /// </summary>
    public Vector2 GetDifferentialWheelForwardFriction(CarDifferential.CAR_DIFFERENTIAL differential)
    {
        switch (differential)
        {
            case CarDifferential.CAR_DIFFERENTIAL.FWD:
                return _frontForwardFrictionCurve._stiffness;
            case CarDifferential.CAR_DIFFERENTIAL.BWD:
                return _rearForwardFrictionCurve._stiffness;
            default:
                return _frontForwardFrictionCurve._stiffness;
        }
    }

    public FrictionCurve GetSidewayFriction(CarEngine.PART_SPOT partSpot)
    {
        switch (partSpot)
        {
            case CarEngine.PART_SPOT.FRONT_LEFT:
            case CarEngine.PART_SPOT.FRONT_RIGHT:
                return _frontSidewayFrictionCurve;
            case CarEngine.PART_SPOT.REAR_LEFT:
            case CarEngine.PART_SPOT.REAR_RIGHT:
                return _rearSidewayFrictionCurve;
            default:
                Debug.LogError("No friction curve found for partSpot " + partSpot);
                return null;
        }
    }

	public float AutoSteerLevel
	{
        get { return _autoSteerLevel; }
	}

    public float FrontWheelRadius
	{
        get { return _frontWheelRadius; }
	}

    public float RearWheelRadius
    {
        get { return _rearWheelRadius; }
    }

    /// <summary>
    /// Logs an error and returns 0 for any spot that is not a corner.
    /// </summary>
    public float GetWheelRadius(CarEngine.PART_SPOT partSpot)
    {
        switch (partSpot)
        {
            case CarEngine.PART_SPOT.FRONT_LEFT:
            case CarEngine.PART_SPOT.FRONT_RIGHT:
                return FrontWheelRadius;
            case CarEngine.PART_SPOT.REAR_LEFT:
            case CarEngine.PART_SPOT.REAR_RIGHT:
                return RearWheelRadius;
            default:
                Debug.LogError("No radius found for PartSpot " + partSpot);
                return 0;
        }
    }

    public float SkidTime
    {
        get { return _baseSkidTime + _baseSkidTimeDecrease; }
    }

    public float FrictionCoefficient
    {
        get { return _frictionCoefficient + _frictionCoefficientIncrease; }
    }

    public void UpgradeFrictionCoefficient(float frictionCoefficientIncrease)
    {
        // The check uses the total before the new increase is applied; when that total is zero or
        // less the call changes nothing, which is the case with both fields at their defaults of
        // 0.
        if (_frictionCoefficient + _frictionCoefficientIncrease <= 0) return;

        _frictionCoefficientIncrease = frictionCoefficientIncrease;
    }
    public void UpgradeBaseSkidTime(float upgradeTime)
    {
        // Clamps so that SkidTime never goes below 0: a base of 1 with an upgrade of -1.5 stores
        // -1, giving a skid time of 0. The value replaces any earlier upgrade.
        if (_baseSkidTime + upgradeTime < 0.0f) upgradeTime = -_baseSkidTime;

        _baseSkidTimeDecrease = upgradeTime;
    }
}
