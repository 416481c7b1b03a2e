/*
 * Holds the drivetrain layout, the anti-roll settings for each axle, and the differential ratio.
 * The ratio is a stock value plus an upgrade offset. The anti-roll data objects are created with
 * default values and are hidden from the Inspector. GetAntiRollData hands the front or rear object
 * to callers such as CarAntiRoll.Initialize.
 */
using UnityEngine;

public class CarDifferential : MonoBehaviour 
{
    public enum CAR_DIFFERENTIAL
    {
        FWD,
        BWD,
        AWD
    }

    public enum ANTI_ROLL_SIDE : int
    {
        FRONT = 0,
        REAR
    }

    [SerializeField]
    private float _differentialRatio;
    private float _differentialRatioIncrease = 0;

    public CAR_DIFFERENTIAL _carDifferential = CAR_DIFFERENTIAL.BWD;

    [HideInInspector]
    public AntiRollData _frontAntiRoll = new AntiRollData(10000f, 0.2f, 0.2f, 2);

    [HideInInspector]
    public AntiRollData _rearAntiRoll = new AntiRollData(6300f, 0.2f, 0.2f, 2);

    [System.Serializable]
    public class AntiRollData
    {
        public float _antiRoll = 0f;
        public float _antiRollFactor = 0f;
        public float _antiRollBias = 0f;
        public int _strictMode = 0; //0 - none, 1 - relative to input, 2 - relative to chassis

        public AntiRollData(float antiRoll, float antiRollFactor, float antiRollBias, int strictMode)
        {
            _antiRoll = antiRoll;
            _antiRollFactor = antiRollFactor;
            _antiRollBias = antiRollBias;
            _strictMode = strictMode;
        }
    }

    /// <summary>
    /// FRONT returns the front settings. Any other value, including an undefined cast, returns the
    /// rear settings.
    /// </summary>
    public AntiRollData GetAntiRollData(ANTI_ROLL_SIDE antiRollSide)
    {
        switch (antiRollSide)
        {
        case ANTI_ROLL_SIDE.FRONT:
            return _frontAntiRoll;
        case ANTI_ROLL_SIDE.REAR: //intended fallthrough
        default:
            return _rearAntiRoll;
        }
    }

	/// <summary>
	/// AWD gives each wheel a quarter and the other layouts give a half. Four shares of 0.25, or
	/// two of 0.5, both add up to 1.
	/// </summary>
	public float WheelMotorTorqueFraction 
    {
        get
        {
            switch (_carDifferential)
            {
                case CAR_DIFFERENTIAL.AWD:
                    return 0.25f;
                case CAR_DIFFERENTIAL.FWD:
                case CAR_DIFFERENTIAL.BWD:
                default:
                    return 0.5f;
            }
        }
	}

    public CAR_DIFFERENTIAL Differential
    {
        get
        {
            return _carDifferential;
        }
    }

    public float DifferentialRatio
    {
        get
        {
            // For example, a stock ratio of 3.5 and an increase of 0.4 give 3.9.
            return _differentialRatio + _differentialRatioIncrease;
        }
    }

    public float DifferentialRatioStock
    {
        get
        {
            return _differentialRatio;
        }
    }

    public float DifferentialRatioIncrease
    {
        get
        {
            return _differentialRatioIncrease;
        }
    }

    /// <summary>
    /// The increase replaces the earlier one instead of accumulating. A value that would make the
    /// total ratio zero or negative is ignored, and the previous increase stays. For example, with
    /// a stock ratio of 3.5, an increase of -4 is rejected and an increase of 0.5 gives 4.0.
    /// </summary>
    public void UpgradeDifferentialRatio(float differentialRatioIncrease)
    {
        if(_differentialRatio + differentialRatioIncrease <= 0)
        {
            return;
        }
        _differentialRatioIncrease = differentialRatioIncrease;
    }
}
