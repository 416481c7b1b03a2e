using UnityEngine;

/// <summary>
/// Per-car tuning and catalogue data kept on the car prefab. Ratings, condition, repair and upgrade
/// cost fields are plain serialized values read by other systems.
/// </summary>
public class CarData : MonoBehaviour
{
    public string FriendlyName;

    public CarDB.CAR_CLASS CarClass;

    /// <summary>
    /// Kept private and serialized so it is only changed through CarTypeString, which refuses
    /// changes while the game is running.
    /// </summary>
    [SerializeField]
    private CarDB.CAR_TYPE CarType;

    [SerializeField]
    private CarDB.CAR_SPECIAL_EDITION_TYPE CarSpecialEditionType;

    public string Manufacturer;

    public CarDB.CAR_BODY_TYPE CarBodyType;

    public CarDB.ENGINE_TYPE EngineType;

    public CarDB.ASPIRATION_TYPE AspirationType;

    [HideInInspector]
    public string LogoSpritePath;

    [HideInInspector]
    public int PI;

    // Minimum upgrades required to unlock the Hidden Car.
    public int TotalStageUpgrade;

    public float StreetRating;
    public float DragRating;
    public float DriftRating;

    // Total amount of Car Condition damage a car can sustain before needing repair
    public int TotalCarCondition;

    // Amount of Car Condition damage the car has sustained after doing a race
    public int DamagePerRace;

    // Car needs to be repaired after dropping below this amount of condition health
    public int ConditionThreshold;

    // Performance reduction when car drops below condition threshold
    public int PerformanceReduction;

    // In Dollars.  The amount of dollars required to repair a car that has been completely destroyed
    public int TotalRepairCost;

    	/// <summary>
		/// How long does it take to repair a car after its been completely totaled?
		/// Measured in minutes.
		/// </summary>
	public int RepairTime;

		/// <summary>
		/// Stores the cost (in GG) to speed up the completion of the car repair.
		/// </summary>
	public int RepairSpeedUpCost;

		/// <summary>
		/// Percentage of damage taken from a race. Setting this at 50 for example means that taking the car manually(not using Auto-geared) at Stock spec to the Finish line will incur 50% of Car Condition damage.
		/// </summary>
	public float RaceDamageMultiplier;

		/// <summary>
		/// The cost of upgrading a car is also dependent on how damaged a car is. Higher damaged cars have higher upgrade costs. 
		/// This is the multiplier that determines the cost.
		/// </summary>
	public float SoftCurrencyCostMultiplier;

		/// <summary>
		/// cost of upgrading a car is also dependent on how damaged a car is. Higher damaged cars have higher upgrade costs.
		/// This is the multiplier that determines the cost.
		/// </summary>
	public float UpgradePointsCostMultiplier;

	/// <summary>
	/// How much dollars are recovered from salvaging each car
	/// </summary>
	public int SalvageCost;


    /// <summary>
	/// Hides car from showing in the Car Select, and prevents any templates from being generated with it. 
	/// </summary>
	public bool IsHidden;

    //  Decides whether the Hero Car Indicator flag will show on in the DUC for the car in profile.
	public bool ShowHeroFlag;
    // Holds the username for the 3 most recent(at the time Custom Cars is saved) redeemers of the car. Will always be ordered by most recent, with [space] separated for each name.
	public string Redeemers;

    // For Awarded Cars
    // Opt-out system. List all Visual Upgrades that cannot be customized. If value not filled out, then it defaults to being Expert and Pro(customizable)
    public string NonCustomizableVUpgradeHashes = string.Empty;
    public CarDB.VISUAL_UPGRADE_CATEGORY[] NonCustomizableVUpgrades;


    /* THUMBNAIL SECTION */
    // Base path to the folders holding all the 2D thumbnails.
    public string ThumbnailBasePath;


    #region Properties

    /// <summary>
    /// Very important not to change the Enum CAR_TYPE values because they are used for serialization.
    /// </summary>
    public string CarTypeString
    {
        // Returns the lower-case enum name; the setter upper-cases its input, so a round trip
        // through this string gives back the same value.
        get { return CarType.ToString().ToLower(); }
        set
        {                      
            // At runtime the setter is a no-op, so a value sent while playing is silently dropped
            // rather than overwriting the prefab's type.
            if (Application.isPlaying)
            {
                return; // CarType type should be serialized only for in editing mode.
            }

            // Enum.Parse throws on a name with no matching member; the catch logs it and leaves
            // CarType at its previous value.
            try
            {
                CarType = (CarDB.CAR_TYPE)System.Enum.Parse(typeof(CarDB.CAR_TYPE), value.ToUpper()); // Ignore case                        
            }
            catch
            {
                Debug.LogError("CarType received from the server cannot be applied because it doesn't exist on the client. CarType: " + value +
                               ". Need to update CarDB.Car_TYPE");
            }
        }
    }

    /// <summary>
    /// Same rules as CarTypeString: lower-case out, upper-cased parse in, and ignored while
    /// playing.
    /// </summary>
    public string CarSpecialEditionTypeString
    {
        get { return CarSpecialEditionType.ToString().ToLower(); }
        set
        {
            if (Application.isPlaying)
            {
                return; // CarSpecialEditionType type should be serialized only for in editing mode.
            }

            try
            {
                // An unknown name throws here and the previous edition type is kept.
                CarSpecialEditionType = (CarDB.CAR_SPECIAL_EDITION_TYPE)System.Enum.Parse(typeof(CarDB.CAR_SPECIAL_EDITION_TYPE), value.ToUpper()); // Ignore case
            }
            catch
            {
                Debug.LogError("CarSpecialEditionType received from the server cannot be applied because it doesn't exist on the client. CarSpecialEditionType: " + value +
                               ". Need to update CarDB.CAR_SPECIAL_EDITION_TYPE");
            }
        }
    }

    #endregion Properties
}
