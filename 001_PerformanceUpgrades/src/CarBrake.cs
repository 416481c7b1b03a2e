/*
 * Stores brake torque in ft-lb and reports it in N·m as well. It also holds a lane-change brake
 * force plus an upgrade, clamped to 0–1.
 */
using UnityEngine;

public class CarBrake : MonoBehaviour 
{
    [SerializeField]
    private float _brakeTorque;        //car's 0-100 in ft-lb

    [SerializeField]
    private float _laneChangeBrakeForce;

    private float _laneChangeBrakeForceUpgrade;

    public float UpgradedLaneChangeBrakeForce
    {
        get
        {
            // For example, 0.8 + 0.3 is clamped to 1.0.
            return Mathf.Clamp01(_laneChangeBrakeForce  + _laneChangeBrakeForceUpgrade);
        }
    }

    public float BrakeTorqueInNm
    {
        get
        {
            // 1.356 is the ft-lb to N·m conversion factor, so 100 ft-lb gives 135.6 N·m.
            return _brakeTorque * 1.356f;
        }
    }

    public float BrakeTorqueInFtLb
    {
        get
        {
            return _brakeTorque;
        }
    }

    public void UpgradeLaneChangeBrakeForce(float brakeForceUpgrade)
    {
        // This replaces any earlier upgrade instead of adding to it.
        _laneChangeBrakeForceUpgrade = brakeForceUpgrade;
    }

}
