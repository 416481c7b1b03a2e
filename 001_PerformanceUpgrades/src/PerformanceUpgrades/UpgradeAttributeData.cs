using System.Collections;

namespace PerformanceUpgrades
{
    /// <summary>
    /// What a car's performance upgrades add to its engine values, as the server totals them: one number per
    /// upgrade attribute, under the attribute's UPGRADE_ATTRIBUTE_TYPE name in lower case (e.g. "torque_boost").
    /// An attribute the server leaves out adds 0.
    /// </summary>
    public class UpgradeAttributeData
    {
        private readonly Hashtable _data;

        public UpgradeAttributeData(Hashtable data)
        {
            _data = data;
        }

        /// <summary>The value of one attribute by its name ("torque_boost", "mass", …).</summary>
        public float GetValue(string attributeName)
        {
            return EB.Dot.Single(attributeName, _data, 0f);
        }

        public float TorqueBoost { get { return GetValue("torque_boost"); } }
        public float FlywheelDelay { get { return GetValue("flywheel_delay"); } }
        public float NosTorque { get { return GetValue("nos_torque"); } }
        public float NosDuration { get { return GetValue("nos_duration"); } }
        public float NosRefill { get { return GetValue("nos_refill"); } }
        public float Redzone { get { return GetValue("redzone"); } }
        public float Mass { get { return GetValue("mass"); } }
        public float JumpBoost { get { return GetValue("jump_boost"); } }
        public float PerfectShiftTorqueBoost { get { return GetValue("perfect_shift_torque_boost"); } }
        public float PerfectShiftBoostDuration { get { return GetValue("perfect_shift_boost_duration"); } }
        public float PerfectDriftTorqueBoost { get { return GetValue("perfect_drift_torque_boost"); } }
        public float PerfectDriftBoostDuration { get { return GetValue("perfect_drift_boost_duration"); } }
        public float LaneChangeBrakeForce { get { return GetValue("lane_change_brake_force"); } }
        public float DriftSpeed { get { return GetValue("drift_speed_percentage"); } }
        public float PerfectLaunchWindow { get { return GetValue("perfect_launch_window"); } }
        public float BaseSkidTime { get { return GetValue("launch_base_skid"); } }
    }
}
