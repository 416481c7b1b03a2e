using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Maps each part category to its prefab and parent object for one car model.
/// </summary>
public class CarModelAttributes : MonoBehaviour
{
    [System.Serializable]
    public class CarModelAttribute
    {
        public CarDB.PART_CATEGORY _category;

        public GameObject _assetPrefab;

        public GameObject _parentObj;
    }

    public CarModelAttribute[] _modelAttributes;

    [SerializeField]
    [HideInInspector]
    private string _serializedCarModelAttributeDataString;
    [HideInInspector]
    public string _defaultVisualUpgrade = string.Empty;
    public List<CarDB.RandomVisualUpgradeMetaData> _randomVisualUpgradeMetaDataList = new List<CarDB.RandomVisualUpgradeMetaData>();

    void Awake()
    {
        // Only runs outside play mode; at runtime Initialize must be called explicitly. "(Clone)"
        // is removed so an instantiated copy finds the same metadata as its prefab.
        if (Application.isPlaying == false) // We want the initialization only for the non-runtime scene.
        {
            Initialize(CarDB.GetCarMetaData(gameObject.name.Replace("(Clone)", string.Empty)));
        }
    }

    /// <summary>
    /// This is to be called when an instance of the Car Model Attribute is created by instantiating from the prefab in the Editor.
    /// </summary>
    /// <param name="carMetaData"></param>
    public void Initialize(CarDB.CarMetaData carMetaData)
    {
        if (carMetaData != null)
        {
            _defaultVisualUpgrade = carMetaData.defaultVisualUpgrade;
        }
        else
        {
            EB.Debug.LogError("CarMetaData is null. CarModelAttribute cannot be initialized");
        }
    }

    /// <summary>
    /// Indexes by the enum's integer value, so _modelAttributes must be ordered by category with no
    /// gaps; a short array throws. GetModelAttribute is the search-based alternative.
    /// </summary>
    public CarModelAttribute GetCarModelAttribute(CarDB.PART_CATEGORY category)
    {
        return _modelAttributes[(int)category];
    }

    public string SerializedCarModelAttributeDataString
    {
        get { return _serializedCarModelAttributeDataString; }
    }

    public void SerializeCarModelAttributeData()
    {
    }

    /// <summary>
    /// These categories return true and are left out of the serialized attribute data.
    /// </summary>
    public static bool MustBeExcludedFromSerializedCarModelAttributeData(CarDB.PART_CATEGORY category)
    {
        switch (category)
        {
            case CarDB.PART_CATEGORY.SPOILER:
            case CarDB.PART_CATEGORY.RIM_FRONT:
            case CarDB.PART_CATEGORY.RIM_BLUR_FRONT:
            case CarDB.PART_CATEGORY.RIM_REAR:
            case CarDB.PART_CATEGORY.RIM_BLUR_REAR:
            case CarDB.PART_CATEGORY.TIRE_FRONT:
            case CarDB.PART_CATEGORY.TIRE_REAR:
            case CarDB.PART_CATEGORY.LENS_FLARE_LEFT:		// Lens Flares need to be loaded as they used to be. Instantiated into CarMisc and free-floating.
			case CarDB.PART_CATEGORY.LENS_FLARE_RIGHT:
                {
                    return true;
                }
            default:
                break;
        }

        return false;
    }

    public CarModelAttribute GetModelAttribute(CarDB.PART_CATEGORY category)
    {
        // Bounds the loop by the enum size as well as the array length, so an array longer than
        // the enum is never searched past that count. Returns null when no entry matches.
        int numCategories = System.Enum.GetValues(typeof(CarDB.PART_CATEGORY)).Length;

        for (int i = 0; i < numCategories; ++i)
        {
            if ((i < _modelAttributes.Length) && (_modelAttributes[i]._category == category))
            {
                return _modelAttributes[i];
            }
        }

        return null;
    }

    public string AttributeName
    {
        get { return gameObject.name; }
    }

    /// <summary>
    /// Logs a missing prefab but still returns null; an index beyond the array throws instead of
    /// logging.
    /// </summary>
    public GameObject GetPartPrefab(CarDB.PART_CATEGORY category)
    {
        if (_modelAttributes[(int)category]._assetPrefab == null)
        {
            EB.Debug.LogWarning("Asset prefab of type " + category.ToString() + " is not set for car model attribute " + gameObject.name);
        }
        return _modelAttributes[(int)category]._assetPrefab;
    }

    public string GetPartPrefabName(CarDB.PART_CATEGORY category)
    {
        // Unlike GetPartPrefab, this checks the index against the array first and returns an empty
        // string instead of throwing.
        if ((((int)category < _modelAttributes.Length) == false) || (_modelAttributes[(int)category]._assetPrefab == null))
        {
            EB.Debug.LogWarning("Asset prefab of type " + category.ToString() + " is not set for car model attribute " + gameObject.name);
            return string.Empty;
        }
       
        return _modelAttributes[(int)category]._assetPrefab.name;
    }

    /// <summary>
    /// Never returns 0, so equal categories are treated as unequal; the result is only meaningful
    /// when categories are distinct.
    /// </summary>
    public static int Compare(CarModelAttribute data1, CarModelAttribute data2)
    {
        return (data1._category < data2._category) ? -1 : 1;
    }

	/// <summary>
	/// Returns the correct GameObject to use as a parent for the given attribute. if non is found, null is returned
	/// Only use for models with the structure Model, Model could be named Model_lod[n]
	/// </summary>
	/// <param name="category">The attribute of which to find the parent transform</param>
	/// <returns>Correct Parent Object, or null if nonexistent</returns>
	public GameObject GetAttributeParent(CarDB.PART_CATEGORY category)
	{
		// Throws if no child named exactly "Model" exists. Body is looked up once and reused by
		// the categories that parent under it.
		Transform modelTransform = EB.Util.GetObjectExactMatch(this.gameObject, "Model").transform;
		Transform bodyTransform = modelTransform.FindChild("Body");

		switch (category)
		{
			case CarDB.PART_CATEGORY.BODY:
				return modelTransform.FindChild("Body").gameObject;
			case CarDB.PART_CATEGORY.SPOILER:
				return bodyTransform.FindChild("Spoiler").gameObject;
			case CarDB.PART_CATEGORY.RIM_FRONT:
			case CarDB.PART_CATEGORY.RIM_BLUR_FRONT:
			case CarDB.PART_CATEGORY.RIM_REAR:
			case CarDB.PART_CATEGORY.RIM_BLUR_REAR:
			case CarDB.PART_CATEGORY.TIRE_FRONT:
			case CarDB.PART_CATEGORY.TIRE_REAR:
			case CarDB.PART_CATEGORY.BRAKE_CALIPER_FRONT:
			case CarDB.PART_CATEGORY.BRAKE_CALIPER_REAR:
			case CarDB.PART_CATEGORY.BRAKE_ROTOR_FRONT:
			case CarDB.PART_CATEGORY.BRAKE_ROTOR_REAR:
				return modelTransform.FindChild("Wheels").gameObject;
			case CarDB.PART_CATEGORY.UNDERGLOW:
				return modelTransform.FindChild("Underglow").gameObject;
			case CarDB.PART_CATEGORY.LENS_FLARE_LEFT:
				return bodyTransform.FindChild("Lensflare_Left").gameObject;
			case CarDB.PART_CATEGORY.LENS_FLARE_RIGHT:
				return bodyTransform.FindChild("Lensflare_Right").gameObject;
			case CarDB.PART_CATEGORY.HEADLIGHTS:
			case CarDB.PART_CATEGORY.SHADOW:
			case CarDB.PART_CATEGORY.BODYKIT:
				return bodyTransform.gameObject;
			// Left out categories: Brake (Flash) Lights, Car Master(needs to be instantiated in car base prefab so Character Animation keep's native reference)
			default:
				return null;
		}
	}
}
