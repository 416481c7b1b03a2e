/*
 * Applies a car recipe's performance upgrade values to the CarEngine on the same GameObject. Each
 * entry point loops over every value of the upgrade attribute enum and calls the private
 * UpgradeCar, whose switch routes each attribute to the matching engine subsystem. Values come
 * either from an explicit recipe through the public UpgradeCar or, in the front end, from the
 * profile's current recipe whenever OwnedCarsManager raises OnRecipeUpdate. The handler added in
 * Start is removed in OnDestroy.
 */
using UnityEngine;

public class CarPerformanceUpgrade : MonoBehaviour
{
    CarEngine _carEngine = null;

    /// <summary>
    /// This property is being used to
    /// update the PerfectLaunchWindowUpgrade 
    /// based on saved Recipe attribute thorough OwnedCarManager's
    /// OnRecipeUpdate.
    /// </summary>
    public float PerfectLaunchWindowUpgrade { get; private set; }

    void Awake()
    {
        // The engine is cached once here, and every later upgrade call goes through this
        // reference, so UpgradeCar depends on Awake having run.
        if (_carEngine == null)
        {
            _carEngine = gameObject.GetComponent<CarEngine>();
        }
    }
    void Start()
    {
        OwnedCarsManager.Instance.OnRecipeUpdate += OnRecipeUpdate;
    }
    void OnRecipeUpdate()
    {
        // Outside the front end, recipe updates are ignored here, so values change only through
        // the public UpgradeCar.
        if (!Setup.Instance.IsInFE)
            return;


        // Uses the profile's active recipe. With no profile or no recipe, nothing is changed.
        if (Profile.Instance != null && Profile.Instance.Recipe != null)
        {
            CarDB.CarMetaData carMetaData = CarDB.GetCarMetaData(Profile.Instance.Recipe.hash);
            foreach (PerformanceUpgrades.PerformanceUpgradeManager.UPGRADE_ATTRIBUTE_TYPE upgradeAttributeType in System.Enum.GetValues(typeof(PerformanceUpgrades.PerformanceUpgradeManager.UPGRADE_ATTRIBUTE_TYPE)))
            {
                UpgradeCar(carMetaData, Profile.Instance.Recipe.PerformanceUpgradeAttributeData, upgradeAttributeType);
            }
        }
    }
    public void UpgradeCar(CarDB.Recipe recipe, RevEngineModel soundEngine)
    {
        CarDB.CarMetaData carMetaData = CarDB.GetCarMetaData(recipe.hash);
        // An unknown recipe hash logs an error and leaves the engine untouched.
        if (carMetaData == null)
        {
            EB.Debug.LogError("Car could not be found in database - no performance upgrade can be applied - " + recipe.Name);
            return;
        }

        // Every attribute is applied, not only the changed ones, so each call pushes all of the
        // recipe's upgrade values.
        foreach (PerformanceUpgrades.PerformanceUpgradeManager.UPGRADE_ATTRIBUTE_TYPE upgradeAttributeType in System.Enum.GetValues(typeof(PerformanceUpgrades.PerformanceUpgradeManager.UPGRADE_ATTRIBUTE_TYPE)))
        {
            UpgradeCar(carMetaData, recipe.PerformanceUpgradeAttributeData, upgradeAttributeType);
        }
    }
    void UpgradeCar(CarDB.CarMetaData carMetaData, PerformanceUpgrades.UpgradeAttributeData upgradeAttributeData, PerformanceUpgrades.PerformanceUpgradeManager.UPGRADE_ATTRIBUTE_TYPE upgradeAttributeType)
    {
        // Attribute values without a case here match nothing in the switch and have no effect.
        switch (upgradeAttributeType)
        {
            case PerformanceUpgrades.PerformanceUpgradeManager.UPGRADE_ATTRIBUTE_TYPE.TORQUE_BOOST:
                _carEngine.CarTorque.UpgradeTorque(CarTorque.TORQUE_UPGRADE_TYPE.ENGINE, upgradeAttributeData.TorqueBoost);
            break;

            case PerformanceUpgrades.PerformanceUpgradeManager.UPGRADE_ATTRIBUTE_TYPE.FLYWHEEL_DELAY:
                    _carEngine.CarGear.UpgradeFlywheelShiftDelay(upgradeAttributeData.FlywheelDelay);
            break;

            case PerformanceUpgrades.PerformanceUpgradeManager.UPGRADE_ATTRIBUTE_TYPE.NOS_TORQUE:
                _carEngine.CarNOS.UpgradeNosTorque(upgradeAttributeData.NosTorque);
            break;

            case PerformanceUpgrades.PerformanceUpgradeManager.UPGRADE_ATTRIBUTE_TYPE.NOS_DURATION:
                _carEngine.CarNOS.UpgradeNosDuration(upgradeAttributeData.NosDuration);
            break;

            case PerformanceUpgrades.PerformanceUpgradeManager.UPGRADE_ATTRIBUTE_TYPE.NOS_REFILL:
                _carEngine.CarNOS.UpgradeNosRefill(upgradeAttributeData.NosRefill);
            break;

            case PerformanceUpgrades.PerformanceUpgradeManager.UPGRADE_ATTRIBUTE_TYPE.REDZONE:
                // The cast to int drops any fractional part of the stored value before it reaches
                // UpgradeRedZone.
                _carEngine.CarTorque.UpgradeRedZone((int)upgradeAttributeData.Redzone);
            break;

            case PerformanceUpgrades.PerformanceUpgradeManager.UPGRADE_ATTRIBUTE_TYPE.MASS:
                _carEngine.CarWeight.UpgradeWeight(upgradeAttributeData.Mass);
                break;

            case PerformanceUpgrades.PerformanceUpgradeManager.UPGRADE_ATTRIBUTE_TYPE.JUMP_BOOST:
                // Jump, perfect-shift and perfect-drift boosts share UpgradeTorqueBoost and
                // UpgradeTorqueBoostDuration and are told apart by their BOOST_TYPE.
                _carEngine.CarNOS.UpgradeTorqueBoost(CarNOS.BOOST_TYPE.JUMP_BOOST, upgradeAttributeData.JumpBoost);
            break;

            case PerformanceUpgrades.PerformanceUpgradeManager.UPGRADE_ATTRIBUTE_TYPE.PERFECT_SHIFT_TORQUE_BOOST:
                _carEngine.CarNOS.UpgradeTorqueBoost(CarNOS.BOOST_TYPE.PERFECT_SHIFT, upgradeAttributeData.PerfectShiftTorqueBoost);
            break;

            case PerformanceUpgrades.PerformanceUpgradeManager.UPGRADE_ATTRIBUTE_TYPE.PERFECT_SHIFT_BOOST_DURATION:
                _carEngine.CarNOS.UpgradeTorqueBoostDuration(CarNOS.BOOST_TYPE.PERFECT_SHIFT, upgradeAttributeData.PerfectShiftBoostDuration);
            break;

            case PerformanceUpgrades.PerformanceUpgradeManager.UPGRADE_ATTRIBUTE_TYPE.PERFECT_DRIFT_TORQUE_BOOST:
                _carEngine.CarNOS.UpgradeTorqueBoost(CarNOS.BOOST_TYPE.PERFECT_DRIFT, upgradeAttributeData.PerfectDriftTorqueBoost);
            break;

            case PerformanceUpgrades.PerformanceUpgradeManager.UPGRADE_ATTRIBUTE_TYPE.PERFECT_DRIFT_BOOST_DURATION:
                _carEngine.CarNOS.UpgradeTorqueBoostDuration(CarNOS.BOOST_TYPE.PERFECT_DRIFT, upgradeAttributeData.PerfectDriftBoostDuration);
                break;

            case PerformanceUpgrades.PerformanceUpgradeManager.UPGRADE_ATTRIBUTE_TYPE.LANE_CHANGE_BRAKE_FORCE:
                _carEngine.CarBrake.UpgradeLaneChangeBrakeForce(upgradeAttributeData.LaneChangeBrakeForce);
            break;

            case PerformanceUpgrades.PerformanceUpgradeManager.UPGRADE_ATTRIBUTE_TYPE.DRIFT_SPEED_PERCENTAGE:
                _carEngine.CarMisc.UpgradeDriftSpeed(upgradeAttributeData.DriftSpeed);
                break;

            case PerformanceUpgrades.PerformanceUpgradeManager.UPGRADE_ATTRIBUTE_TYPE.PERFECT_LAUNCH_WINDOW:
                // Unlike the other cases, this value is kept on this component instead of being
                // pushed into the engine; readers use PerfectLaunchWindowUpgrade.
                PerfectLaunchWindowUpgrade = upgradeAttributeData.PerfectLaunchWindow;
                break;

            case PerformanceUpgrades.PerformanceUpgradeManager.UPGRADE_ATTRIBUTE_TYPE.LAUNCH_BASE_SKID:
                _carEngine.CarWheels.UpgradeBaseSkidTime(upgradeAttributeData.BaseSkidTime);
                break;
        }
    }
    public void OnDestroy()
    {
        // Removing the handler stops OwnedCarsManager from calling into this component after it is
        // destroyed.
        OwnedCarsManager.Instance.OnRecipeUpdate -= OnRecipeUpdate;
    }
}
