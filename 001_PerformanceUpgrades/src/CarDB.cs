/*
 * Loads car, part, visual-upgrade, tire and engine-sound metadata from JSON text assets into
 * static lookup tables, and offers queries and string helpers over them. Initialize resets every
 * table, then loads the base bundle path and then the extended one. Within each path the car data
 * database is read before the car database, because bodykit indexing in LoadCarDB looks cars up by
 * hash. Tuning objects from CarTuningSparxAPI and VisualUpgradeTuningSparxAPI then patch loaded
 * records in place, and the class, type and manufacturer indexes are updated to match. Nested
 * types hold the serialized records, and Recipe describes one car build as a car name plus one
 * visual-upgrade hash per VISUAL_UPGRADE_CATEGORY slot.
 */
using PerformanceUpgrades;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

public partial class CarDB
{
    public enum CAR_SPECIAL_EDITION_TYPE
    {
        NONE,
        SPECIAL,
    }

    /// <summary>
    /// Member names must match the engine field of sound file names exactly, and the uppercased
    /// engine type in tuning data, because both are parsed with Enum.Parse; CarMetaData stores the
    /// result as an int ordinal.
    /// </summary>
    public enum ENGINE_TYPE
    {
        V4,
        V4M,
        V6,
        V6M,
        V8,
        V8M,
        V10,
        V10M,
        V12,
        V12M,
    }

    /// <summary>
    /// Parsed by name from the uppercased aspirationType tuning string in UpdateCarMetaData, stored
    /// as an int in CarMetaData.aspirationType and read back through the AspirationType property.
    /// </summary>
    public enum ASPIRATION_TYPE
    {
        NORMAL,
        TURBO_CHARGED,
        SUPER_CHARGED
    }

    /// <summary>
    /// The ordinal of each member is its slot index in Recipe hash arrays and in '&amp;'-separated
    /// visual-upgrade strings, so reordering or inserting members shifts every stored slot. The
    /// member count, 15, sets the length of a full recipe array.
    /// </summary>
    public enum VISUAL_UPGRADE_CATEGORY
    {
        BODY_PAINT,
        DECAL_BODY,
        DECAL_HOOD,
        VINYL,
        UNDERGLOW,
        SPOILER,
        SPOILER_MATERIAL,
        RIM_FRONT,
        RIM_MATERIAL_FRONT,
        RIM_REAR,
        RIM_MATERIAL_REAR,
        TIRE_FRONT,
        TIRE_REAR,
        LENSFLARE,
        BODYKIT
    }

    public enum VISUAL_UPGRADE_DEVICE_TYPE
    {
        ALL,
        SAMSUNG,
        ANDROID,
        IOS
    }

    /// <summary>
    /// Numbering starts at 1, so an int carClass of 0, the default, is not a defined class. Each
    /// defined value maps to a letter in CAR_CLASS_NAMES, from E for ONE up to S for SIX.
    /// </summary>
    public enum CAR_CLASS
    {
        ONE = 1,
        TWO,
        THREE,
        FOUR,
        FIVE,
        SIX
    }

    public enum CAR_TYPE
    {
        STOCK,
        USED,
        PERFORMANCE,
        HERO,
        PERF_HERO,
        STORY
    }

    public enum BODY_PART_SIDE
    {
        LEFT,
        RIGHT
    }

    public enum ENVIRONMENT_TYPE
    {
        GARAGE,
        CITY
    }

    /// <summary>
    /// Second key of _carModelAttributeDicByHash; the serialized partCategory int is cast to this
    /// enum, so stored numbers follow member order.
    /// </summary>
    public enum PART_CATEGORY
    {
        BODY,
        SPOILER,
        RIM_FRONT,
        RIM_BLUR_FRONT,
        RIM_REAR,
        RIM_BLUR_REAR,
        TIRE_FRONT,
        TIRE_REAR,
        BRAKE_CALIPER_FRONT,
        BRAKE_CALIPER_REAR,
        BRAKE_ROTOR_FRONT,
        BRAKE_ROTOR_REAR,
        LENS_FLARE_LEFT,
        LENS_FLARE_RIGHT,
        HEADLIGHTS,
        SHADOW,
        UNDERGLOW,
        LICENSE_PLATE,
        BODYKIT
    }

    /// <summary>
    /// Selects spoilers in GetAfterMarketSpoilerVisualUpgradeMetaDataList: HATCHBACK takes only
    /// spoilers whose name ends in _hatchback, and every other value takes the rest.
    /// </summary>
    public enum CAR_BODY_TYPE
    {
        SEDAN,
        HATCHBACK
    }

    /// <summary>
    /// Chosen from the third underscore field of an engine sound file name, where 48 gives
    /// SAMPLING_48 and anything else SAMPLING_24; GetEngineSoundPath falls back from 48 to 24 when
    /// a path is missing.
    /// </summary>
    public enum REV_SAMPLING_TYPE
    {
        SAMPLING_24,
        SAMPLING_48
    }

    /// <summary>
    /// Grouping key used in _visualUpgradeSubCategories when an upgrade has no subcategory name.
    /// </summary>
    public const string VISUAL_UPGRADE_SUBCATEGORY_DEFAULT = "DEFAULT";

    /// <summary>
    /// Car names in recipes and lookups carry this prefix; AddCarNamePrefix and TrimCarNamePrefix
    /// add and strip it, and bodykit grouping hashes the prefixed form.
    /// </summary>
    public const string CAR_NAME_PREFIX = "car_attribute_";

    public const string CAR_BUNDLE_MISC_PATH = "Bundles/cars/misc/";
    /// <summary>
    /// Initialize loads this path first; CarMetaDataDBHash and VisualUpgradeMetaDataDBHash read the
    /// hash recorded for it.
    /// </summary>
    public const string CAR_BUNDLE_BASE_PATH = "Bundles/cars/base/";
    /// <summary>
    /// Loaded after the base path, so its cars replace base cars of the same name and its records
    /// replace base records with the same hash in the hash-keyed tables.
    /// </summary>
    public const string CAR_BUNDLE_EXTENDED_PATH = "Bundles/cars/extended/";

    /// <summary>
    /// JSON keys in the car data database: cm holds the car metadata array and cddbh a hash string
    /// for the file.
    /// </summary>
    public const string CAR_METADATA_TAG = "cm";
    public const string CAR_DATA_DB_HASH_TAG = "cddbh";

    /// <summary>
    /// JSON key of the part array in each car database file, indexed by part name hash.
    /// </summary>
    public const string CAR_PART_TAG = "cp";

    /// <summary>
    /// JSON key of the per-car model attribute part array.
    /// </summary>
    public const string CAR_MODEL_ATTRIBUTE_PART_TAG = "cmp";

    /// <summary>
    /// JSON key of the visual-upgrade array in car database files; Recipe also stores its slot
    /// array under this key, and its suspension offsets under the next one.
    /// </summary>
    public const string CAR_VISUAL_UPGRADE_TAG = "vu";
    public const string CAR_VISUAL_UPGRADE_SUSPENSION_OFFSET_TAG = "vuso";
    /// <summary>
    /// Key of the visual-upgrade database hash inside each car database file.
    /// </summary>
    public const string CAR_VISUAL_UPGRAD_DB_HASH_TAG = "cvudbh";

    /// <summary>
    /// JSON key of the list of engine sound paths.
    /// </summary>
    public const string CAR_ENGINE_SOUND_TAG = "ces";

    /// <summary>
    /// Sentinel hash for an empty visual-upgrade slot; ValidateRecipe skips it, while
    /// SanitizeVUHashList and RemoveVisualUpgrade write it.
    /// </summary>
    public const int NO_VISUAL_UPGRADE = -1; //no visual upgrade

    public const string DEFAULT_SPOILER_MATERIAL_NAME = "spoilerpaint_default";
    /// <summary>
    /// IsDefaultVUSpoilerMaterial compares an upgrade's name with this value.
    /// </summary>
    public const string DEFAULT_VU_SPOILER_MATERIAL_NAME = "vu_spoilerpaint_default";

    /// <summary>
    /// Letter grade per class, read by both GetCarClassName overloads, which fall back to E for
    /// anything missing here.
    /// </summary>
    private static readonly Dictionary<CAR_CLASS, string> CAR_CLASS_NAMES = new Dictionary<CAR_CLASS, string>()
        {
            { CAR_CLASS.ONE, "E" },
            { CAR_CLASS.TWO, "D" },
            { CAR_CLASS.THREE, "C" },
            { CAR_CLASS.FOUR, "B" },
            { CAR_CLASS.FIVE, "A" },
            { CAR_CLASS.SIX, "S" },
        };

    // Lookup of Parts Data
    static Dictionary<int, PartMetaData> _partMetaDataDicByHash = new Dictionary<int, PartMetaData>();

    /// <summary>
    /// Car-name hash to a map from part category to that car's model attribute part; a later record
    /// for the same car and category replaces the earlier one.
    /// </summary>
    static Dictionary<int, Dictionary<PART_CATEGORY, CarModelAttributePartMetaData>> _carModelAttributeDicByHash =
        new Dictionary<int, Dictionary<PART_CATEGORY, CarModelAttributePartMetaData>>();

    // Lookup of Visual Upgrade Data used for paints and decals. Used when restoring visual upgrade data from Recipe
    static Dictionary<int, VisualUpgradeMetaData> _visualUpgradeMetaDataDicByHash = new Dictionary<int, VisualUpgradeMetaData>();

    /// <summary>
    /// Each subcategory's Items list gets every loaded upgrade of its group appended, and
    /// HasNewItems becomes true once any item in it is flagged new.
    /// </summary>
    static Dictionary<VISUAL_UPGRADE_CATEGORY, Dictionary<string, VisualUpgradeSubcategoryData>> _visualUpgradeSubCategories =
        new Dictionary<VISUAL_UPGRADE_CATEGORY, Dictionary<string, VisualUpgradeSubcategoryData>>(); // List of available visual upgrades, grouped by category and subcategory

    /// <summary>
    /// Category to upgrades in load order; an upgrade whose name hash matches one already listed is
    /// not appended again.
    /// </summary>
    static Dictionary<VISUAL_UPGRADE_CATEGORY, List<VisualUpgradeMetaData>> _visualUpgradeMetaDataDicByCat =
        new Dictionary<VISUAL_UPGRADE_CATEGORY, List<VisualUpgradeMetaData>>();

    /// <summary>
    /// Tire index: tire type, then section width, then total diameter, then a list sorted by rim
    /// diameter. It is built only from TIRE_FRONT upgrades; a tire whose name carries performance,
    /// 225, 24 and 15 lands in the list at [performance][225][24].
    /// </summary>
    static Dictionary<string, Dictionary<int, Dictionary<int, List<VisualUpgradeMetaData>>>> _tireDictionaryBySize =
        new Dictionary<string, Dictionary<int, Dictionary<int, List<VisualUpgradeMetaData>>>>();

    /// <summary>
    /// Bodykit upgrades grouped by the hash of the prefixed car name taken from each bodykit's own
    /// name.
    /// </summary>
    static Dictionary<int, List<VisualUpgradeMetaData>> _bodykitDictionaryByCarHash = new Dictionary<int, List<VisualUpgradeMetaData>>();

    /// <summary>
    /// All cars in first-seen order; MergeCarMetadata replaces entries by name, and
    /// GetCarMetaDataList hands out this list itself.
    /// </summary>
    static List<CarMetaData> _carMetaData = new List<CarMetaData>();

    /// <summary>
    /// Car-name hash to metadata, the lookup behind both GetCarMetaData overloads.
    /// </summary>
    static Dictionary<int, CarMetaData> _carMetaDataLookup = new Dictionary<int, CarMetaData>();

    /// <summary>
    /// Class to cars; every defined class gets a list in the static constructor and in
    /// ClearOutCarDB, because readers index it without checking for the key.
    /// </summary>
    static Dictionary<CAR_CLASS, List<CarMetaData>> _carMetaDataByClass = new Dictionary<CAR_CLASS, List<CarMetaData>>();

    /// <summary>
    /// Car type string to cars keyed by name hash; UpdateCarMetaData moves a car between entries
    /// when its type changes.
    /// </summary>
    static Dictionary<string, Dictionary<int, CarMetaData>> _carMetaDataByCarType = new Dictionary<string, Dictionary<int, CarMetaData>>();

    /// <summary>
    /// Manufacturer to cars keyed by name hash; an empty manufacturer is filed under misc.
    /// </summary>
    static Dictionary<string, Dictionary<int, CarMetaData>> _carMetaDataByManufacturer = new Dictionary<string, Dictionary<int, CarMetaData>>();

    /// <summary>
    /// Bundle path to the hash string of its loaded database; when one path yields several files,
    /// the last file's hash is kept.
    /// </summary>
    static Dictionary<string, string> _carMetaDataDBHash = new Dictionary<string, string>();
    static Dictionary<string, string> _vuMetaDataDBHash = new Dictionary<string, string>();

    /// <summary>
    /// Top-speed part name to engine level and volume multiplier; UpdateEngineCarPartParameterDB
    /// refills it as a whole.
    /// </summary>
    static Dictionary<string, EngineCarPartParameter> _engineCarPartParamByPartName = new Dictionary<string, EngineCarPartParameter>();

    /// <summary>
    /// Engine type, then sampling rate, then engine level, to a sound asset path.
    /// </summary>
    static Dictionary<ENGINE_TYPE, Dictionary<REV_SAMPLING_TYPE, Dictionary<int, string>>> _engineSoundDictionaryByType =
        new Dictionary<ENGINE_TYPE, Dictionary<REV_SAMPLING_TYPE, Dictionary<int, string>>>();

    /// <summary>
    /// Creates an empty list per class so AddCarMetadataInCarMetaDataByClass and GetCarDataForClass
    /// can index any defined class straight away.
    /// </summary>
    static CarDB()
    {
        foreach (CAR_CLASS carClass in Enum.GetValues(typeof(CAR_CLASS)))
        {
            _carMetaDataByClass[carClass] = new List<CarMetaData>();
        }
    }

    /// <summary>
    /// Accepts a raw class number: 3 is defined and gives C, while 0 or 7 are not defined and give
    /// E.
    /// </summary>
    public static string GetCarClassName(int carClass)
    {
        string className = "E";
        if (Enum.IsDefined(typeof(CAR_CLASS), carClass))
        {
            className = GetCarClassName((CAR_CLASS)carClass);
        }
        return className;
    }

    /// <summary>
    /// Looks the letter up in CAR_CLASS_NAMES; an undefined value cast to CAR_CLASS falls back to
    /// E.
    /// </summary>
    public static string GetCarClassName(CAR_CLASS carClass)
    {
        string className;
        if (!CAR_CLASS_NAMES.TryGetValue(carClass, out className))
        {
            className = "E";
        }
        return className;
    }

    /// <summary>
    /// The reset comes first so a repeated call starts from empty tables, and the base path loads
    /// before the extended one so extended data overrides base data.
    /// </summary>
    public static void Initialize()
    {
        ClearOutCarDB();
        LoadMetaData(CAR_BUNDLE_BASE_PATH);
        LoadMetaData(CAR_BUNDLE_EXTENDED_PATH);
    }

    /// <summary>
    /// Replaces an existing car with the same name at its position, or appends a new one, so list
    /// order follows first appearance. Each incoming car is compared with every stored car, so the
    /// cost grows with the product of both counts.
    /// </summary>
    private static void MergeCarMetadata(List<CarMetaData> carMetaData)
    {
        foreach (CarMetaData newCar in carMetaData)
        {
            bool found = false;
            for (int i = 0; i < _carMetaData.Count; i++)
            {
                if (newCar.name.Equals(_carMetaData[i].name))
                {
                    found = true;
                    _carMetaData[i] = newCar;
                    break;
                }
            }
            if (!found)
            {
                _carMetaData.Add(newCar);
            }
        }
    }

    /// <summary>
    /// Loads every car data database asset under the path, then every car database asset, then
    /// unloads both sets. The car data step must come first, because LoadCarDB keeps a bodykit only
    /// when GetCarMetaData finds its car. In play mode the assets come from EB.Assets; outside play
    /// mode OfflineAssetLoader reads them.
    /// </summary>
    public static void LoadMetaData(string bundlePath)
    {
        object[] carDataAssets = null;
        if (UnityEngine.Application.isPlaying)
        {
            carDataAssets = EB.Assets.LoadAll<TextAsset>(bundlePath + "db/cardatadb", true);
        }
        else
        {
            carDataAssets = OfflineAssetLoader.LoadAll(bundlePath + "db/cardatadb");
        }
        foreach (TextAsset textAsset in carDataAssets)
        {
            LoadCarDataDB(textAsset, bundlePath);
        }

        object[] carAssets = null;
        if (UnityEngine.Application.isPlaying)
        {
            carAssets = EB.Assets.LoadAll<TextAsset>(bundlePath + "db/cardb", true);
        }
        else
        {
            carAssets = OfflineAssetLoader.LoadAll(bundlePath + "db/cardb");
        }
        foreach (TextAsset textAsset in carAssets)
        {
            LoadCarDB(textAsset, bundlePath);
        }

        // Unloading waits until both loops have parsed their text into the tables.
        for (int i = 0; i < carDataAssets.Length; i++)
        {
            EB.Assets.Unload(carDataAssets[i] as TextAsset);
        }
        for (int i = 0; i < carAssets.Length; i++)
        {
            EB.Assets.Unload(carAssets[i] as TextAsset);
        }
    }

    /// <summary>
    /// Parses one car data file, records its hash under the bundle path, merges its cars into
    /// _carMetaData, then re-indexes the whole merged list, so cars from earlier files are written
    /// into the lookups again too.
    /// </summary>
    private static void LoadCarDataDB(TextAsset textAsset, string bundlePath)
    {
        string text = EB.Encoding.GetString(textAsset.bytes);
        object data = EB.JSON.Parse(text);
        // A parse failure is only logged; the steps below then run with the null result.
        if (data == null)
        {
            EB.Debug.LogError("ERROR PARSING CARDATADB text:" + text);
        }
        _carMetaDataDBHash[bundlePath] = EB.Dot.String(CAR_DATA_DB_HASH_TAG, data, string.Empty);

        List<CarMetaData> carMetaData = null;
        if (EB.Serialization.Deserialize(EB.Dot.Array(CAR_METADATA_TAG, data, (ArrayList)null), ref carMetaData))
        {
            MergeCarMetadata(carMetaData);
            // Iterating the full list, not only the new cars, means a replaced entry also replaces
            // its object in every index keyed by hash.
            foreach (CarMetaData car in _carMetaData)
            {
                _carMetaDataLookup[car.hash] = car;
                AddCarMetadataInCarMetaDataByClass(car);

                if (!_carMetaDataByCarType.ContainsKey(car.carType))
                {
                    _carMetaDataByCarType[car.carType] = new Dictionary<int, CarMetaData>();
                }
                _carMetaDataByCarType[car.carType][car.hash] = car;

                // The manufacturer is used as it appears in the data here, while UpdateCarMetaData
                // lowercases it before using it as a key.
                string manufacturer = string.IsNullOrEmpty(car.manufacturer) ? "misc" : car.manufacturer;
                Dictionary<int, CarMetaData> manufacturerCars;
                // Reuses the per-manufacturer map when present; the assignment below registers a
                // new one.
                if (!_carMetaDataByManufacturer.TryGetValue(manufacturer, out manufacturerCars))
                {
                    manufacturerCars = new Dictionary<int, CarMetaData>();
                }
                manufacturerCars[car.hash] = car;
                _carMetaDataByManufacturer[manufacturer] = manufacturerCars;
            }
        }
        else
        {
            EB.Debug.LogError("FAILED TO DESERIALIZE CARDATADB: " + text);
        }
    }

    /// <summary>
    /// Parses one car database file and fills the model-attribute, part and visual-upgrade tables,
    /// then rebuilds the tire index, groups bodykits by car and reads engine sound paths. Unlike
    /// LoadCarDataDB, a parse failure returns before touching any table. The first three arrays are
    /// read independently, so one that fails to deserialize is logged while the others still load.
    /// </summary>
    private static void LoadCarDB(TextAsset textAsset, string bundlePath)
    {
        string text = EB.Encoding.GetString(textAsset.bytes);
        object data = EB.JSON.Parse(text);
        if (data == null)
        {
            UnityEngine.Debug.LogError("ERROR PARSING CARDB text:" + text);
            return;
        }
        _vuMetaDataDBHash[bundlePath] = EB.Dot.String(CAR_VISUAL_UPGRAD_DB_HASH_TAG, data, string.Empty);

        List<CarModelAttributePartMetaData> carModelAttributes = null;
        if (EB.Serialization.Deserialize(EB.Dot.Array(CAR_MODEL_ATTRIBUTE_PART_TAG, data, (ArrayList)null), ref carModelAttributes))
        {
            foreach (CarModelAttributePartMetaData attribute in carModelAttributes)
            {
                Dictionary<PART_CATEGORY, CarModelAttributePartMetaData> attributesByCategory = null;
                // Gets or creates the per-car map; the write below goes through the stored
                // reference.
                if (!_carModelAttributeDicByHash.TryGetValue(attribute.Hash, out attributesByCategory))
                {
                    attributesByCategory = new Dictionary<PART_CATEGORY, CarModelAttributePartMetaData>();
                    _carModelAttributeDicByHash[attribute.Hash] = attributesByCategory;
                }
                _carModelAttributeDicByHash[attribute.Hash][attribute.PartCategory] = attribute;
            }
        }
        else
        {
            EB.Debug.LogError("FAILED TO DESERIALIZE CARDB: EB.Dot.Array(Recipe.CAR_MODEL_ATTRIBUTE_PART_TAG, obj, null)");
        }

        List<PartMetaData> parts = null;
        if (EB.Serialization.Deserialize(EB.Dot.Array(CAR_PART_TAG, data, (ArrayList)null), ref parts))
        {
            foreach (PartMetaData part in parts)
            {
                _partMetaDataDicByHash[part.Hash] = part;
            }
        }
        else
        {
            EB.Debug.LogError("FAILED TO DESERIALIZE CARDB: EB.Dot.Array(Recipe.CAR_PART_TAG, obj, null)");
        }

        List<VisualUpgradeMetaData> visualUpgrades = null;
        if (EB.Serialization.Deserialize(EB.Dot.Array(CAR_VISUAL_UPGRADE_TAG, data, (ArrayList)null), ref visualUpgrades))
        {
            foreach (VisualUpgradeMetaData visualUpgrade in visualUpgrades)
            {
                // An upgrade with the same name hash as an earlier one replaces it in the hash
                // table.
                _visualUpgradeMetaDataDicByHash[visualUpgrade.Hash] = visualUpgrade;

                Dictionary<string, VisualUpgradeSubcategoryData> subCategories;
                if (!_visualUpgradeSubCategories.ContainsKey(visualUpgrade.VisualUpgradeCategory))
                {
                    subCategories = new Dictionary<string, VisualUpgradeSubcategoryData>();
                    _visualUpgradeSubCategories.Add(visualUpgrade.VisualUpgradeCategory, subCategories);
                }
                else
                {
                    subCategories = _visualUpgradeSubCategories[visualUpgrade.VisualUpgradeCategory];
                }

                string subCategoryName;
                // Upgrades without a subcategory name share the DEFAULT group, so two paints with
                // empty subcategory names end up in one group.
                if (!string.IsNullOrEmpty(visualUpgrade.visualUpgradeSubCategoryName))
                {
                    subCategoryName = visualUpgrade.visualUpgradeSubCategoryName;
                }
                else
                {
                    subCategoryName = VISUAL_UPGRADE_SUBCATEGORY_DEFAULT;
                }

                VisualUpgradeSubcategoryData subCategory;
                if (subCategories.ContainsKey(subCategoryName))
                {
                    subCategory = subCategories[subCategoryName];
                }
                else
                {
                    subCategory = new VisualUpgradeSubcategoryData();
                    subCategory.SubCategoryName = subCategoryName;
                    subCategories[subCategoryName] = subCategory;
                }
                // The OR keeps the group flag true once any of its items is new.
                subCategory.HasNewItems |= visualUpgrade.visualUpgradeNew;
                subCategory.Items.Add(visualUpgrade);

                if (!_visualUpgradeMetaDataDicByCat.ContainsKey(visualUpgrade.VisualUpgradeCategory))
                {
                    _visualUpgradeMetaDataDicByCat[visualUpgrade.VisualUpgradeCategory] = new List<VisualUpgradeMetaData>();
                }
                // Contains uses VisualUpgradeMetaData.Equals, which compares name hashes, so an
                // upgrade reloaded from another file leaves the first object in this list.
                if (!_visualUpgradeMetaDataDicByCat[visualUpgrade.VisualUpgradeCategory].Contains(visualUpgrade))
                {
                    _visualUpgradeMetaDataDicByCat[visualUpgrade.VisualUpgradeCategory].Add(visualUpgrade);
                }
            }
        }
        else
        {
            EB.Debug.LogError("FAILED TO DESERIALIZE CARDB: EB.Dot.Array(Recipe.CAR_VISUAL_UPGRADE_TAG, obj, null) ");
        }

        // Only front tires feed the index; rear tires are reached by the linear scan in
        // GetTireVisualUpgradeMetaDataList. Type, width and total diameter come from each tire's
        // name, parsed through TireData.
        foreach (VisualUpgradeMetaData tire in _visualUpgradeMetaDataDicByCat[VISUAL_UPGRADE_CATEGORY.TIRE_FRONT])
        {
            string tireType = tire.VisualUpgradeTireType;
            TireMetaData tireData = tire.TireData;

            Dictionary<int, Dictionary<int, List<VisualUpgradeMetaData>>> tiresByWidth;
            if (!_tireDictionaryBySize.TryGetValue(tireType, out tiresByWidth))
            {
                tiresByWidth = new Dictionary<int, Dictionary<int, List<VisualUpgradeMetaData>>>();
                _tireDictionaryBySize[tireType] = tiresByWidth;
            }

            Dictionary<int, List<VisualUpgradeMetaData>> tiresByDiameter;
            if (!tiresByWidth.TryGetValue(tireData.sectionWidth, out tiresByDiameter))
            {
                tiresByDiameter = new Dictionary<int, List<VisualUpgradeMetaData>>();
                tiresByWidth[tireData.sectionWidth] = tiresByDiameter;
            }

            List<VisualUpgradeMetaData> tires;
            if (!tiresByDiameter.TryGetValue(tireData.totalDiameter, out tires))
            {
                tires = new List<VisualUpgradeMetaData>();
                tiresByDiameter[tireData.totalDiameter] = tires;
            }

            // Contains matches by name hash, so a tire seen again in a later file is not listed
            // twice.
            if (!tires.Contains(tire))
            {
                tires.Add(tire);
            }
        }

        // The whole index is re-sorted after each file, keeping every list in ascending rim
        // diameter.
        foreach (KeyValuePair<string, Dictionary<int, Dictionary<int, List<VisualUpgradeMetaData>>>> tiresByType in _tireDictionaryBySize)
        {
            foreach (KeyValuePair<int, Dictionary<int, List<VisualUpgradeMetaData>>> tiresByWidth in tiresByType.Value)
            {
                foreach (KeyValuePair<int, List<VisualUpgradeMetaData>> tiresByDiameter in tiresByWidth.Value)
                {
                    tiresByDiameter.Value.Sort((tire1, tire2) =>
                        tire1.TireData.rimDiameter.CompareTo(tire2.TireData.rimDiameter));
                }
            }
        }

        // Runs after this file's upgrades are added, over every bodykit loaded so far.
        List<VisualUpgradeMetaData> bodykits = GetVisualUpgradeMetaDataList(VISUAL_UPGRADE_CATEGORY.BODYKIT);
        if (bodykits != null)
        {
            foreach (VisualUpgradeMetaData bodykit in bodykits)
            {
                // Derives the car name from the bodykit name: vu_foo_bodykit_a loses vu_ and then
                // everything from _bodykit on, giving foo, which becomes car_attribute_foo before
                // hashing.
                string carName = bodykit.visualUpgradeName.StartsWith("vu_")
                    ? bodykit.visualUpgradeName.Remove(0, "vu_".Length)
                    : bodykit.visualUpgradeName;
                carName = carName.Remove(carName.IndexOf("_bodykit"));
                int carHash = EB.Hash.StringHash(AddCarNamePrefix(carName));
                // A bodykit whose car has no loaded metadata is left out of the index.
                if (GetCarMetaData(carHash) != null)
                {
                    // GetBodykitsForCar resolves the car and looks up its base car hash; when that
                    // gives null, a new list is stored under carHash.
                    if (GetBodykitsForCar(carHash) == null)
                    {
                        _bodykitDictionaryByCarHash[carHash] = new List<VisualUpgradeMetaData>();
                    }
                    if (!_bodykitDictionaryByCarHash[carHash].Contains(bodykit))
                    {
                        _bodykitDictionaryByCarHash[carHash].Add(bodykit);
                    }
                }
            }
        }

        // Each path is indexed by fields of its file name: for prefix_V8_48_3 the fields give V8,
        // SAMPLING_48 and level 3.
        List<string> engineSounds = null;
        if (EB.Serialization.Deserialize(EB.Dot.Array(CAR_ENGINE_SOUND_TAG, data, (ArrayList)null), ref engineSounds))
        {
            foreach (string soundPath in engineSounds)
            {
                string[] nameParts = Path.GetFileNameWithoutExtension(soundPath).Split('_');
                ENGINE_TYPE engineType;
                REV_SAMPLING_TYPE revSamplingType = REV_SAMPLING_TYPE.SAMPLING_24;
                int engineLevel;
                // A missing field, unknown engine name or non-numeric level throws here; the catch
                // logs and skips that path.
                try
                {
                    engineType = (ENGINE_TYPE)Enum.Parse(typeof(ENGINE_TYPE), nameParts[1]);
                    revSamplingType = nameParts[2].Equals("48") ? REV_SAMPLING_TYPE.SAMPLING_48 : REV_SAMPLING_TYPE.SAMPLING_24;
                    engineLevel = Convert.ToInt16(nameParts[3]);
                }
                catch
                {
                    EB.Debug.LogError("Was not able to parse engine sound: " + soundPath);
                    continue;
                }

                Dictionary<REV_SAMPLING_TYPE, Dictionary<int, string>> soundsBySampling;
                if (!_engineSoundDictionaryByType.TryGetValue(engineType, out soundsBySampling))
                {
                    soundsBySampling = new Dictionary<REV_SAMPLING_TYPE, Dictionary<int, string>>();
                    _engineSoundDictionaryByType[engineType] = soundsBySampling;
                }

                Dictionary<int, string> soundsByLevel;
                if (!soundsBySampling.TryGetValue(revSamplingType, out soundsByLevel))
                {
                    soundsByLevel = new Dictionary<int, string>();
                    soundsBySampling[revSamplingType] = soundsByLevel;
                }
                // A later path with the same type, sampling and level replaces the earlier one.
                soundsByLevel[engineLevel] = soundPath;
            }
        }
    }

    /// <summary>
    /// Replaces every table with a new instance rather than clearing it, so lists and maps handed
    /// out earlier keep their old contents. Class lists are recreated for the same reason as in the
    /// static constructor.
    /// </summary>
    private static void ClearOutCarDB()
    {
        _partMetaDataDicByHash = new Dictionary<int, PartMetaData>();
        _carModelAttributeDicByHash = new Dictionary<int, Dictionary<PART_CATEGORY, CarModelAttributePartMetaData>>();
        _visualUpgradeMetaDataDicByHash = new Dictionary<int, VisualUpgradeMetaData>();
        _visualUpgradeSubCategories = new Dictionary<VISUAL_UPGRADE_CATEGORY, Dictionary<string, VisualUpgradeSubcategoryData>>();
        _visualUpgradeMetaDataDicByCat = new Dictionary<VISUAL_UPGRADE_CATEGORY, List<VisualUpgradeMetaData>>();
        _tireDictionaryBySize = new Dictionary<string, Dictionary<int, Dictionary<int, List<VisualUpgradeMetaData>>>>();
        _bodykitDictionaryByCarHash = new Dictionary<int, List<VisualUpgradeMetaData>>();
        _carMetaData = new List<CarMetaData>();
        _carMetaDataLookup = new Dictionary<int, CarMetaData>();
        _carMetaDataByClass = new Dictionary<CAR_CLASS, List<CarMetaData>>();
        _carMetaDataByCarType = new Dictionary<string, Dictionary<int, CarMetaData>>();
        _carMetaDataByManufacturer = new Dictionary<string, Dictionary<int, CarMetaData>>();
        foreach (CAR_CLASS carClass in Enum.GetValues(typeof(CAR_CLASS)))
        {
            _carMetaDataByClass[carClass] = new List<CarMetaData>();
        }
        _carMetaDataDBHash = new Dictionary<string, string>();
        _vuMetaDataDBHash = new Dictionary<string, string>();
        _engineCarPartParamByPartName = new Dictionary<string, EngineCarPartParameter>();
        _engineSoundDictionaryByType = new Dictionary<ENGINE_TYPE, Dictionary<REV_SAMPLING_TYPE, Dictionary<int, string>>>();
    }

    /// <summary>
    /// In play mode returns the loaded asset and sets its text; otherwise reads the .txt file of
    /// that name under the project's data path and returns null, so callers always get text but an
    /// asset only while playing.
    /// </summary>
    public static TextAsset LoadTextAsset(string assetName, ref string text)
    {
        if (UnityEngine.Application.isPlaying)
        {
            TextAsset textAsset = EB.Assets.Load<TextAsset>(assetName);
            text = textAsset.text;
            return textAsset;
        }
        StreamReader reader = new StreamReader(UnityEngine.Application.dataPath + "/" + assetName + ".txt");
        text = reader.ReadToEnd();
        reader.Close();
        return null;
    }

    public static Dictionary<PART_CATEGORY, CarModelAttributePartMetaData> GetCarModelAttributePartMetaData(string carName)
    {
        return GetCarModelAttributePartMetaData(EB.Hash.StringHash(carName));
    }

    /// <summary>
    /// Logs and returns null when the car has no model attribute parts.
    /// </summary>
    public static Dictionary<PART_CATEGORY, CarModelAttributePartMetaData> GetCarModelAttributePartMetaData(int carHash)
    {
        Dictionary<PART_CATEGORY, CarModelAttributePartMetaData> attributes = null;
        if (_carModelAttributeDicByHash.TryGetValue(carHash, out attributes))
        {
            return attributes;
        }
        EB.Debug.LogError("CarModelAttributePartMetaData could not be found for carHash: " + carHash);
        return null;
    }

    /// <summary>
    /// Counts the tires sharing a type, width and total diameter; a missing key anywhere in the
    /// chained indexers throws and becomes a logged 0. The type comes from the tireType argument,
    /// not from tireMetaData.
    /// </summary>
    public static int GetTotalTires(string tireType, TireMetaData tireMetaData)
    {
        try
        {
            return _tireDictionaryBySize[tireType][tireMetaData.sectionWidth][tireMetaData.totalDiameter].Count;
        }
        catch
        {
            EB.Debug.Log("Was not able to retrieve the total tires using sectionWidth: " + tireMetaData.sectionWidth +
                          "  totalDiameter: " + tireMetaData.totalDiameter);
            return 0;
        }
    }

    public static List<string> GetTireTypes()
    {
        return new List<string>(_tireDictionaryBySize.Keys);
    }

    /// <summary>
    /// Starts from the given tire's own rim diameter and scans its size group for a smaller one.
    /// For group rims 15, 17 and 18 and a given 17, the result is 15. A missing group logs and
    /// gives 0.
    /// </summary>
    public static int GetMinTireRimSize(TireMetaData tireMetaData)
    {
        try
        {
            int minRimSize = tireMetaData.rimDiameter;
            List<VisualUpgradeMetaData> tires = _tireDictionaryBySize[tireMetaData.tireType][tireMetaData.sectionWidth][tireMetaData.totalDiameter];
            for (int i = 0; i < tires.Count; i++)
            {
                if (tires[i].TireData.rimDiameter < minRimSize)
                {
                    minRimSize = tires[i].TireData.rimDiameter;
                }
            }
            return minRimSize;
        }
        catch
        {
            EB.Debug.LogError("Was not able to retrieve the min tire rim size using sectionWidth: " + tireMetaData.sectionWidth +
                              "  totalDiameter: " + tireMetaData.totalDiameter);
            return 0;
        }
    }

    /// <summary>
    /// Mirror of GetMinTireRimSize: for group rims 15, 17 and 18 and a given 17 the result is 18; a
    /// missing group logs and gives 0.
    /// </summary>
    public static int GetMaxTireRimSize(TireMetaData tireMetaData)
    {
        try
        {
            int maxRimSize = tireMetaData.rimDiameter;
            List<VisualUpgradeMetaData> tires = _tireDictionaryBySize[tireMetaData.tireType][tireMetaData.sectionWidth][tireMetaData.totalDiameter];
            for (int i = 0; i < tires.Count; i++)
            {
                if (tires[i].TireData.rimDiameter > maxRimSize)
                {
                    maxRimSize = tires[i].TireData.rimDiameter;
                }
            }
            return maxRimSize;
        }
        catch
        {
            EB.Debug.LogError("Was not able to retrieve the max tire rim size using sectionWidth: " + tireMetaData.sectionWidth +
                              "  totalDiameter: " + tireMetaData.totalDiameter);
            return 0;
        }
    }

    /// <summary>
    /// Tries the exact path first. Only a failed SAMPLING_48 lookup retries with SAMPLING_24 at the
    /// same level; a failed SAMPLING_24 lookup returns the empty string without logging.
    /// </summary>
    public static string GetEngineSoundPath(ENGINE_TYPE engineType, REV_SAMPLING_TYPE revSamplingType, int engineLevel)
    {
        string soundPath = string.Empty;
        try
        {
            soundPath = _engineSoundDictionaryByType[engineType][revSamplingType][engineLevel];
        }
        catch
        {
            if (revSamplingType == REV_SAMPLING_TYPE.SAMPLING_48)
            {
                try
                {
                    soundPath = _engineSoundDictionaryByType[engineType][REV_SAMPLING_TYPE.SAMPLING_24][engineLevel];
                }
                catch
                {
                    EB.Debug.LogError("Was not able to find sound for engineType: " + engineType + "  engineLevel: " + engineLevel);
                }
            }
        }
        return soundPath;
    }

    /// <summary>
    /// Returns the first aftermarket tire of the same three sizes whose type matches, or null when
    /// there is none.
    /// </summary>
    public static VisualUpgradeMetaData GetAfterMarketTireVisualUpgradeMetaData(TireMetaData tireMetaData)
    {
        List<VisualUpgradeMetaData> tires = GetTireVisualUpgradeMetaDataList(tireMetaData.sectionWidth, tireMetaData.totalDiameter, tireMetaData.rimDiameter, false);
        for (int i = 0; i < tires.Count; i++)
        {
            if (tires[i].TireData.tireType == tireMetaData.tireType)
            {
                return tires[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Same search as GetAfterMarketTireVisualUpgradeMetaData, restricted to OEM tires.
    /// </summary>
    public static VisualUpgradeMetaData GetOEMTireVisualUpgradeMetaData(TireMetaData tireMetaData)
    {
        List<VisualUpgradeMetaData> tires = GetTireVisualUpgradeMetaDataList(tireMetaData.sectionWidth, tireMetaData.totalDiameter, tireMetaData.rimDiameter, true);
        for (int i = 0; i < tires.Count; i++)
        {
            if (tires[i].TireData.tireType == tireMetaData.tireType)
            {
                return tires[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Scans all front and then all rear tires, keeping those whose OEM flag equals oem and whose
    /// three sizes match exactly, so front matches come first in the result.
    /// </summary>
    public static List<VisualUpgradeMetaData> GetTireVisualUpgradeMetaDataList(int sectionWidth, int totalDiameter, int rimDiameter, bool oem)
    {
        List<VisualUpgradeMetaData> result = new List<VisualUpgradeMetaData>();
        List<VisualUpgradeMetaData> tires = GetVisualUpgradeMetaDataList(VISUAL_UPGRADE_CATEGORY.TIRE_FRONT, VISUAL_UPGRADE_CATEGORY.TIRE_REAR);
        foreach (VisualUpgradeMetaData tire in tires)
        {
            if (tire.visualUpgradeOEM != oem)
            {
                continue;
            }
            if (tire.TireData.sectionWidth == sectionWidth && tire.TireData.totalDiameter == totalDiameter &&
                tire.TireData.rimDiameter == rimDiameter)
            {
                result.Add(tire);
            }
        }
        return result;
    }

    public static PartMetaData GetPartMetaData(string partName)
    {
        return GetPartMetaData(EB.Hash.StringHash(partName));
    }

    /// <summary>
    /// Logs a warning that includes the table size, which separates an empty database from an
    /// unknown part, and returns null.
    /// </summary>
    public static PartMetaData GetPartMetaData(int partHash)
    {
        PartMetaData part = null;
        if (_partMetaDataDicByHash.TryGetValue(partHash, out part))
        {
            return part;
        }
        EB.Debug.LogWarning("PartMetaData could not be found for part hash: " + partHash +
                            " Total loaded _partMetaDataDicByHash: " + _partMetaDataDicByHash.Count);
        return null;
    }

    /// <summary>
    /// Applies tuning data to a loaded car. An unknown name is added as a new car only when its
    /// type is not stock and the file name of its prefab path names a car already loaded: a path
    /// ending in /car_attribute_foo requires car_attribute_foo.
    /// </summary>
    public static void UpdateCarMetaData(CarTuningSparxAPI.CarTuningAttributes carTuningData)
    {
        CarMetaData carMetaData = null;
        if (_carMetaDataLookup.TryGetValue(EB.Hash.StringHash(carTuningData.carName), out carMetaData))
        {
            UpdateCarMetaData(ref carMetaData, carTuningData);
        }
        else
        {
            if (carTuningData.carType.Equals("stock"))
            {
                return;
            }
            string carPrefabName = carTuningData.carPrefabPath.Substring(carTuningData.carPrefabPath.LastIndexOf("/") + 1);
            if (!_carMetaDataLookup.ContainsKey(EB.Hash.StringHash(carPrefabName)))
            {
                return;
            }
            // The new car starts with default fields and the tuning name, so its hash comes from
            // that name.
            carMetaData = new CarMetaData();
            carMetaData.name = carTuningData.carName;
            UpdateCarMetaData(ref carMetaData, carTuningData);
            _carMetaData.Add(carMetaData);
            _carMetaDataLookup[carMetaData.hash] = carMetaData;
            // Must come after the update, which sets the class. Because carClass starts at 0,
            // UpdateCarMetaData has already added the car to the class list, so this line only
            // replaces that entry.
            AddCarMetadataInCarMetaDataByClass(carMetaData);
        }
    }

    /// <summary>
    /// Moves the car between class, type and manufacturer indexes when those values change, then
    /// copies every tuning field onto the metadata object.
    /// </summary>
    private static void UpdateCarMetaData(ref CarMetaData carMetaData, CarTuningSparxAPI.CarTuningAttributes carTuningData)
    {
        // The old entry is removed before the class is reassigned, because the removal reads the
        // current class.
        if (carMetaData.carClass != carTuningData.carClass)
        {
            if (_carMetaDataByClass.ContainsKey(carMetaData.CarClass))
            {
                _carMetaDataByClass[carMetaData.CarClass].Remove(carMetaData);
            }
            carMetaData.carClass = carTuningData.carClass;
            if (!_carMetaDataByClass.ContainsKey(carMetaData.CarClass))
            {
                _carMetaDataByClass[carMetaData.CarClass] = new List<CarMetaData>();
            }
            _carMetaDataByClass[carMetaData.CarClass].Add(carMetaData);
        }

        // The old type's entry is removed before the new type is written; an empty old type has no
        // entry to remove.
        if (carMetaData.carType != carTuningData.carType)
        {
            if (!string.IsNullOrEmpty(carMetaData.carType) && _carMetaDataByCarType.ContainsKey(carMetaData.carType))
            {
                _carMetaDataByCarType[carMetaData.carType].Remove(carMetaData.hash);
            }
            if (!_carMetaDataByCarType.ContainsKey(carTuningData.carType))
            {
                _carMetaDataByCarType[carTuningData.carType] = new Dictionary<int, CarMetaData>();
            }
            _carMetaDataByCarType[carTuningData.carType][carMetaData.hash] = carMetaData;
            carMetaData.carType = carTuningData.carType;
        }

        // Manufacturer keys from tuning data are lowercased, and an empty value maps to misc.
        string manufacturer = string.IsNullOrEmpty(carTuningData.manufacturer) ? "misc" : carTuningData.manufacturer.ToLower();
        if (carMetaData.manufacturer != manufacturer)
        {
            if (!string.IsNullOrEmpty(carMetaData.manufacturer) && _carMetaDataByManufacturer.ContainsKey(carMetaData.manufacturer))
            {
                _carMetaDataByManufacturer[carMetaData.manufacturer].Remove(carMetaData.hash);
            }
            if (!_carMetaDataByManufacturer.ContainsKey(manufacturer))
            {
                _carMetaDataByManufacturer[manufacturer] = new Dictionary<int, CarMetaData>();
            }
            _carMetaDataByManufacturer[manufacturer][carMetaData.hash] = carMetaData;
            carMetaData.manufacturer = manufacturer;
        }

        carMetaData.carPrefabPath = carTuningData.carPrefabPath;
        carMetaData.defaultVisualUpgrade = carTuningData.defaultVisualUpgrade;
        carMetaData.randomVisualUpgrades = carTuningData.randomVisualUpgrades;
        carMetaData.carSpecialEditionType = carTuningData.carSpecialEditionType;
        carMetaData.carBodyType = carTuningData.carBodyType;
        // Assigning an empty list through the setter also resets the backing string, and the next
        // line then replaces that string, so the cached list is rebuilt from the new string on its
        // next read. The hash list and the shift and gear ratio lists below are reset the same
        // way.
        carMetaData.nonCustomizableVUpgradeList = new List<VISUAL_UPGRADE_CATEGORY>();
        carMetaData.nonCustomizableVUpgrades = carTuningData.nonCustomizableVUpgrades;
        carMetaData.nonCustomizableVUpgradeHashList = new List<int>();
        carMetaData.nonCustomizableVUpgradeHashes = carTuningData.nonCustomizableVUpgradeHashes;
        carMetaData.pi = carTuningData.pi;
        carMetaData.maxSpeed = carTuningData.maxSpeed;
        carMetaData.maxTorque = carTuningData.maxTorque;
        carMetaData.friendlyName = carTuningData.friendlyName;
        // When the engine type name does not parse, the error is logged and engineType keeps its
        // previous value.
        try
        {
            carMetaData.engineType = (int)Enum.Parse(typeof(ENGINE_TYPE), carTuningData.engineType.ToUpper());
        }
        catch
        {
            EB.Debug.LogError("Was not able to parse engine type: " + carTuningData.engineType);
        }
        carMetaData.isHidden = carTuningData.isHidden;
        carMetaData.logoSpritePath = carTuningData.logoSpritePath;
        carMetaData.thumbnailBasePath = carTuningData.thumbnailBasePath;
        carMetaData.totalStageUpgrade = carTuningData.totalStageUpgrade;
        carMetaData.totalCarCondition = carTuningData.totalCarCondition;
        carMetaData.conditionThreshold = carTuningData.conditionThreshold;
        carMetaData.performanceReduction = carTuningData.performanceReduction;
        carMetaData.totalRepairCost = carTuningData.totalRepairCost;
        carMetaData.repairTime = carTuningData.repairTime;
        carMetaData.repairSpeedUpCost = carTuningData.repairSpeedUpCost;
        carMetaData.salvageCost = carTuningData.salvageCost;
        // As with engineType, a name that does not parse leaves aspirationType unchanged.
        try
        {
            carMetaData.aspirationType = (int)Enum.Parse(typeof(ASPIRATION_TYPE), carTuningData.aspirationType.ToUpper());
        }
        catch
        {
            EB.Debug.LogError("Was not able to parse aspirationType: " + carTuningData.aspirationType);
        }
        carMetaData.nosTorque = carTuningData.nosTorque;
        carMetaData.nosDuration = carTuningData.nosDuration;
        carMetaData.superNOStorque = carTuningData.superNosTorque;
        carMetaData.superNOSduration = carTuningData.superNosDuration;
        carMetaData.raceDamageMultiplier = carTuningData.raceDamageMultiplier;
        carMetaData.softCurrencyCostMultiplier = carTuningData.softCurrencyCostMultiplier;
        carMetaData.upgradePointsCostMultiplier = carTuningData.upgradePointsCostMultiplier;
        carMetaData.redeemers = carTuningData.redeemers;
        carMetaData.coefficientOfFriction = carTuningData.coefficientOfFriction;
        carMetaData.chaseDamage = carTuningData.chaseDamage;
        carMetaData.redZone = carTuningData.redZone;
        carMetaData.maxRPM = carTuningData.maxRPM;
        carMetaData.maxDisplayedRPM = carTuningData.maxDisplayedRPM;
        carMetaData.minRevRPM = carTuningData.minRevRPM;
        carMetaData.maxRevRPM = carTuningData.maxRevRPM;
        carMetaData.perfectShiftRPMList = new List<float>();
        carMetaData.perfectShiftRPM = carTuningData.perfectShiftRPM;
        carMetaData.flywheelDelay = carTuningData.flywheelDelay;
        carMetaData.engineGearRatioList = new List<float>();
        carMetaData.engineGearRatio = carTuningData.engineGearRatio;
        carMetaData.nosGearRatioList = new List<float>();
        carMetaData.nosGearRatio = carTuningData.nosGearRatio;
        carMetaData.rearWeightDistribution = carTuningData.rearWeightDistribution;
        carMetaData.frontalArea = carTuningData.frontalArea;
        carMetaData.mass = carTuningData.mass;
        // The vector values arrive as '&'-separated strings and are written into the metadata
        // fields by reference.
        ConvertToVector3(carTuningData.centerOfMass, '&', ref carMetaData.centerOfMass);
        carMetaData.frontCarSuspension = carTuningData.frontCarSuspension;
        carMetaData.rearCarSuspension = carTuningData.rearCarSuspension;
        carMetaData.suspensionOffset = carTuningData.suspensionOffset;
        carMetaData.frictionDrag = carTuningData.frictionDrag;
        carMetaData.baseSkidTime = carTuningData.baseSkidTime;
        ConvertToVector2(carTuningData.forwardStiffness, '&', ref carMetaData.forwardStiffness);
        ConvertToVector2(carTuningData.forwardExtrenumValue, '&', ref carMetaData.forwardExtrenumValue);
        ConvertToVector2(carTuningData.forwardAsymptoteValue, '&', ref carMetaData.forwardAsymptoteValue);
        carMetaData.forwardExtrenumSlip = carTuningData.forwardExtrenumSlip;
        carMetaData.forwardAsymptoteSlip = carTuningData.forwardAsymptoteSlip;
        ConvertToVector2(carTuningData.rearForwardStiffness, '&', ref carMetaData.rearForwardStiffness);
        ConvertToVector2(carTuningData.rearForwardExtrenumValue, '&', ref carMetaData.rearForwardExtrenumValue);
        ConvertToVector2(carTuningData.rearForwardAsymptoteValue, '&', ref carMetaData.rearForwardAsymptoteValue);
        carMetaData.rearForwardExtrenumSlip = carTuningData.rearForwardExtrenumSlip;
        carMetaData.rearForwardAsymptoteSlip = carTuningData.rearForwardAsymptoteSlip;
        ConvertToVector2(carTuningData.sidewayStiffness, '&', ref carMetaData.sidewayStiffness);
        ConvertToVector2(carTuningData.sidewayExtrenumValue, '&', ref carMetaData.sidewayExtrenumValue);
        ConvertToVector2(carTuningData.sidewayAsymptoteValue, '&', ref carMetaData.sidewayAsymptoteValue);
        carMetaData.sidewayExtrenumSlip = carTuningData.sidewayExtrenumSlip;
        carMetaData.sidewayAsymptoteSlip = carTuningData.sidewayAsymptoteSlip;
        ConvertToVector2(carTuningData.kpValues, '&', ref carMetaData.kpValues);
        ConvertToVector2(carTuningData.kdValues, '&', ref carMetaData.kdValues);
        ConvertToVector2(carTuningData.pidSpeedThreshold, '&', ref carMetaData.pidSpeedThreshold);
    }

    /// <summary>
    /// Updates only an upgrade already loaded under that name hash; unknown names are ignored.
    /// Category, prefab path, material list and texture color are not touched, and the object stays
    /// in its subcategory group even when its subcategory name changes.
    /// </summary>
    public static void UpdateVisualUpgradeMetaData(VisualUpgradeTuningSparxAPI.VisualUpgradeAttributes vuTuningData)
    {
        int vuHash = EB.Hash.StringHash(vuTuningData.visualUpgradeName);
        if (_visualUpgradeMetaDataDicByHash.ContainsKey(vuHash))
        {
            VisualUpgradeMetaData visualUpgrade = _visualUpgradeMetaDataDicByHash[vuHash];
            visualUpgrade.visualUpgradeSubCategoryName = vuTuningData.visualUpgradeSubCategoryName;
            visualUpgrade.visualUpgradeName = vuTuningData.visualUpgradeName;
            visualUpgrade.visualUpgradeUIName = vuTuningData.visualUpgradeUIName;
            visualUpgrade.visualUpgradeUIIconPath = vuTuningData.visualUpgradeUIIconPath;
            visualUpgrade.visualUpgradeLocked = vuTuningData.visualUpgradeLocked;
            visualUpgrade.visualUpgradeStyleBonus = vuTuningData.visualUpgradeStyleBonus;
            visualUpgrade.visualUpgradeOEM = vuTuningData.visualUpgradeOEM;
            visualUpgrade.visualUpgradeUIScreenOrder = vuTuningData.visualUpgradeUIScreenOrder;
            visualUpgrade.visualUpgradeDeviceType = vuTuningData.visualUpgradeDeviceType;
            visualUpgrade.visualUpgradeHidden = vuTuningData.visualUpgradeHidden;
            visualUpgrade.visualUpgradeNew = vuTuningData.visualUpgradeNew;
            visualUpgrade.visualUpgradeTexturePath = vuTuningData.visualUpgradeTexturePath;
        }
    }

    /// <summary>
    /// Rebuilds the table from scratch, keeping only keys that contain the top speed upgrade tag.
    /// Each value is level&amp;multiplier, so 3&amp;0.8 gives engine level 3 and multiplier 0.8; a
    /// value that does not parse is logged and skipped.
    /// </summary>
    public static void UpdateEngineCarPartParameterDB(Hashtable partParamData)
    {
        _engineCarPartParamByPartName = new Dictionary<string, EngineCarPartParameter>();
        string topSpeedTag = PerformanceUpgradeManager.UPGRADE_INVENTORY_ITEM_TAGS[PerformanceUpgradeManager.UPGRADE_CATEGORY.TOP_SPEED];
        foreach (DictionaryEntry entry in partParamData)
        {
            if (!entry.Key.ToString().Contains(topSpeedTag))
            {
                continue;
            }
            EngineCarPartParameter parameter = new EngineCarPartParameter();
            try
            {
                string[] values = entry.Value.ToString().Split('&');
                parameter._engineLevel = Convert.ToInt32(values[0]);
                parameter._maxVolumeMultiplier = Convert.ToSingle(values[1]);
            }
            catch
            {
                EB.Debug.LogError("There was a problem parsing engine part parameter - part name: " + entry.Key +
                                  "  part parameter: " + entry.Value);
                continue;
            }
            _engineCarPartParamByPartName[entry.Key.ToString()] = parameter;
        }
    }

    /// <summary>
    /// An empty name gives a fresh default parameter with level 0 and multiplier 0.5; an unknown
    /// name is logged and returns null.
    /// </summary>
    public static EngineCarPartParameter GetEngineCarPartParameter(string carPartName)
    {
        if (string.IsNullOrEmpty(carPartName))
        {
            return new EngineCarPartParameter();
        }
        EngineCarPartParameter parameter;
        if (!_engineCarPartParamByPartName.TryGetValue(carPartName, out parameter))
        {
            EB.Debug.LogError("Was not able to find engine car part parameter data for " + carPartName);
        }
        return parameter;
    }

    /// <summary>
    /// Reads the hash recorded for the base bundle path, so the dictionary indexer throws
    /// KeyNotFoundException until a base car data file has been loaded.
    /// </summary>
    public static string CarMetaDataDBHash
    {
        get { return _carMetaDataDBHash[CAR_BUNDLE_BASE_PATH]; }
    }

    /// <summary>
    /// Same as CarMetaDataDBHash, for the visual-upgrade database hash of the base path.
    /// </summary>
    public static string VisualUpgradeMetaDataDBHash
    {
        get { return _vuMetaDataDBHash[CAR_BUNDLE_BASE_PATH]; }
    }

    public static CarMetaData GetCarMetaData(int hash)
    {
        CarMetaData carMetaData = null;
        if (_carMetaDataLookup.TryGetValue(hash, out carMetaData))
        {
            return carMetaData;
        }
        return null;
    }

    public static CarMetaData GetCarMetaData(string carName)
    {
        return GetCarMetaData(EB.Hash.StringHash(carName));
    }

    /// <summary>
    /// Returns a copy of the keys, so the caller may change it freely.
    /// </summary>
    public static List<int> GetVisualUpgradeHashList()
    {
        return new List<int>(_visualUpgradeMetaDataDicByHash.Keys);
    }

    /// <summary>
    /// Returns the live subcategory map, or null when the category has no upgrades.
    /// </summary>
    public static Dictionary<string, VisualUpgradeSubcategoryData> GetVisualUpgradeSubCategories(VISUAL_UPGRADE_CATEGORY category)
    {
        if (_visualUpgradeSubCategories.ContainsKey(category))
        {
            return _visualUpgradeSubCategories[category];
        }
        return null;
    }

    public static VisualUpgradeMetaData GetVisualUpgradeMetaData(string visualUpgradeName)
    {
        VisualUpgradeMetaData visualUpgrade = null;
        if (_visualUpgradeMetaDataDicByHash.TryGetValue(EB.Hash.StringHash(visualUpgradeName), out visualUpgrade))
        {
            return visualUpgrade;
        }
        return null;
    }

    public static VisualUpgradeMetaData GetVisualUpgradeMetaData(int hash)
    {
        VisualUpgradeMetaData visualUpgrade = null;
        if (_visualUpgradeMetaDataDicByHash.TryGetValue(hash, out visualUpgrade))
        {
            return visualUpgrade;
        }
        return null;
    }

    public static List<VisualUpgradeMetaData> GetBodykitsForCar(string carName)
    {
        return GetBodykitsForCar(EB.Hash.StringHash(carName));
    }

    /// <summary>
    /// Resolves the car first and then looks up bodykits by its baseCarHash, which is derived from
    /// the file name of its prefab path; returns null when the car or the entry is missing.
    /// </summary>
    public static List<VisualUpgradeMetaData> GetBodykitsForCar(int carHash)
    {
        CarMetaData carMetaData = GetCarMetaData(carHash);
        if (carMetaData == null)
        {
            return null;
        }
        List<VisualUpgradeMetaData> bodykits = null;
        if (_bodykitDictionaryByCarHash.TryGetValue(carMetaData.baseCarHash, out bodykits))
        {
            return bodykits;
        }
        return null;
    }

    /// <summary>
    /// Concatenates the upgrades of each category in argument order into a new list that shares the
    /// upgrade objects; unknown categories add nothing, and no arguments give an empty list.
    /// </summary>
    public static List<VisualUpgradeMetaData> GetVisualUpgradeMetaDataList(params VISUAL_UPGRADE_CATEGORY[] categories)
    {
        List<VisualUpgradeMetaData> result = new List<VisualUpgradeMetaData>();
        foreach (VISUAL_UPGRADE_CATEGORY category in categories)
        {
            List<VisualUpgradeMetaData> visualUpgrades = null;
            if (_visualUpgradeMetaDataDicByCat.TryGetValue(category, out visualUpgrades))
            {
                foreach (VisualUpgradeMetaData visualUpgrade in visualUpgrades)
                {
                    result.Add(visualUpgrade);
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Like GetVisualUpgradeMetaDataList, but keeps only upgrades whose OEM flag is false.
    /// </summary>
    public static List<VisualUpgradeMetaData> GetAfterMarketVisualUpgradeMetaDataList(params VISUAL_UPGRADE_CATEGORY[] categories)
    {
        List<VisualUpgradeMetaData> result = new List<VisualUpgradeMetaData>();
        foreach (VISUAL_UPGRADE_CATEGORY category in categories)
        {
            List<VisualUpgradeMetaData> visualUpgrades = null;
            if (_visualUpgradeMetaDataDicByCat.TryGetValue(category, out visualUpgrades))
            {
                for (int i = 0; i < visualUpgrades.Count; i++)
                {
                    if (!visualUpgrades[i].visualUpgradeOEM)
                    {
                        result.Add(visualUpgrades[i]);
                    }
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Matches spoilers to body type by name suffix: a HATCHBACK car gets only names ending in
    /// _hatchback, any other body type gets all the others.
    /// </summary>
    public static List<VisualUpgradeMetaData> GetAfterMarketSpoilerVisualUpgradeMetaDataList(CAR_BODY_TYPE carType)
    {
        List<VisualUpgradeMetaData> spoilers = GetAfterMarketVisualUpgradeMetaDataList(VISUAL_UPGRADE_CATEGORY.SPOILER);
        List<VisualUpgradeMetaData> result = new List<VisualUpgradeMetaData>();
        foreach (VisualUpgradeMetaData spoiler in spoilers)
        {
            bool isHatchbackSpoiler = spoiler.visualUpgradeName.EndsWith("_hatchback");
            if (carType == CAR_BODY_TYPE.HATCHBACK && isHatchbackSpoiler ||
                carType != CAR_BODY_TYPE.HATCHBACK && !isHatchbackSpoiler)
            {
                result.Add(spoiler);
            }
        }
        return result;
    }

    /// <summary>
    /// False for an unknown hash; otherwise true only when the upgrade's name equals
    /// DEFAULT_VU_SPOILER_MATERIAL_NAME.
    /// </summary>
    public static bool IsDefaultVUSpoilerMaterial(int spoilerHash)
    {
        VisualUpgradeMetaData visualUpgrade = GetVisualUpgradeMetaData(spoilerHash);
        if (visualUpgrade == null)
        {
            return false;
        }
        return visualUpgrade.visualUpgradeName.Equals(DEFAULT_VU_SPOILER_MATERIAL_NAME);
    }

    /// <summary>
    /// Replaces every entry in the car's class list with the same name hash, or appends the car
    /// when none matches, so the class must be set before the call.
    /// </summary>
    private static void AddCarMetadataInCarMetaDataByClass(CarMetaData newCarMetaData)
    {
        bool found = false;
        List<CarMetaData> carsInClass = _carMetaDataByClass[newCarMetaData.CarClass];
        for (int i = 0; i < carsInClass.Count; i++)
        {
            if (carsInClass[i].hash == newCarMetaData.hash)
            {
                carsInClass[i] = newCarMetaData;
                found = true;
            }
        }
        if (!found)
        {
            _carMetaDataByClass[newCarMetaData.CarClass].Add(newCarMetaData);
        }
    }

    /// <summary>
    /// Returns the internal list itself; changes made through it change the database.
    /// </summary>
    public static List<CarMetaData> GetCarMetaDataList()
    {
        return _carMetaData;
    }

    /// <summary>
    /// The indexer throws for a class that never got a list, which cannot happen for a defined
    /// class after construction or a reset.
    /// </summary>
    public static List<CarMetaData> GetCarDataForClass(CAR_CLASS carClass)
    {
        return _carMetaDataByClass[carClass];
    }

    /// <summary>
    /// Returns null for an empty or unknown manufacturer; the key match is case-sensitive.
    /// </summary>
    public static Dictionary<int, CarMetaData> GetCarMetaDataForManufacturer(string manufacturer)
    {
        if (!string.IsNullOrEmpty(manufacturer) && _carMetaDataByManufacturer.ContainsKey(manufacturer))
        {
            return _carMetaDataByManufacturer[manufacturer];
        }
        return null;
    }

    public static List<string> GetManufacturerList()
    {
        List<string> manufacturers = new List<string>();
        foreach (KeyValuePair<string, Dictionary<int, CarMetaData>> entry in _carMetaDataByManufacturer)
        {
            manufacturers.Add(entry.Key);
        }
        return manufacturers;
    }

    /// <summary>
    /// Builds a recipe named after the car with its default visual upgrades applied over the -1
    /// slots. A null car logs and gives a recipe with no name.
    /// </summary>
    public static Recipe GetRecipe(CarMetaData carMetaData)
    {
        Recipe recipe = new Recipe();
        if (carMetaData == null)
        {
            EB.Debug.LogError("CarMetaData is null - Recipe cannot be created for: " + recipe.Name);
            return recipe;
        }
        recipe.Name = carMetaData.name;
        recipe.SetVisualUpgradeFromVUString(carMetaData.defaultVisualUpgrade);
        return recipe;
    }

    /// <summary>
    /// Counts cars in the class whose isHidden flag is false.
    /// </summary>
    public static int TotalVisibleCars(CAR_CLASS carClass)
    {
        int total = 0;
        foreach (CarMetaData car in _carMetaDataByClass[carClass])
        {
            if (!car.isHidden)
            {
                total++;
            }
        }
        return total;
    }

    /// <summary>
    /// Picks uniformly among visible cars of the class; UnityEngine.Random.Range with int bounds
    /// excludes the upper bound, so the index runs from 0 to Count-1. Returns null when no car is
    /// visible.
    /// </summary>
    public static Recipe GetRandomRecipe(CAR_CLASS carClass)
    {
        List<CarMetaData> visibleCars = new List<CarMetaData>();
        foreach (CarMetaData car in _carMetaDataByClass[carClass])
        {
            if (!car.isHidden)
            {
                visibleCars.Add(car);
            }
        }
        if (visibleCars.Count == 0)
        {
            EB.Debug.LogError("No cars can be found for class: " + carClass);
            return null;
        }
        int index = UnityEngine.Random.Range(0, visibleCars.Count);
        return GetRecipe(visibleCars[index]);
    }

    /// <summary>
    /// Same as the class overload, over every loaded car.
    /// </summary>
    public static Recipe GetRandomRecipe()
    {
        List<CarMetaData> visibleCars = new List<CarMetaData>();
        foreach (CarMetaData car in _carMetaData)
        {
            if (!car.isHidden)
            {
                visibleCars.Add(car);
            }
        }
        if (visibleCars.Count == 0)
        {
            EB.Debug.LogError("No cars can be found");
            return null;
        }
        int index = UnityEngine.Random.Range(0, visibleCars.Count);
        return GetRecipe(visibleCars[index]);
    }

    public static Recipe GetRecipe(string prefabName)
    {
        return GetRecipe(GetCarMetaData(prefabName));
    }

    /// <summary>
    /// Returns null for an unknown car; ValidateRecipe uses that to reject recipes.
    /// </summary>
    public static string GetPrefabPath(string prefabName)
    {
        CarMetaData carMetaData = GetCarMetaData(prefabName);
        if (carMetaData != null)
        {
            return carMetaData.carPrefabPath;
        }
        return null;
    }

    /// <summary>
    /// Picks the field whose position equals the category ordinal. For 11&amp;22&amp;33, DECAL_HOOD
    /// (2) gives 33, while VINYL (3) is past the three fields and gives 0 after logging.
    /// </summary>
    public static int GetVisualUpgradeHashFromString(string visualUpgradeString, VISUAL_UPGRADE_CATEGORY visualUpgradeCategory)
    {
        if (string.IsNullOrEmpty(visualUpgradeString))
        {
            EB.Debug.Log("Empty string is passed for visual upgrade string");
            return 0;
        }
        string[] hashes = visualUpgradeString.Split('&');
        if (hashes.Length <= (int)visualUpgradeCategory)
        {
            EB.Debug.Log("Visual upgrade string passed is not in the right format");
            return 0;
        }
        return Convert.ToInt32(hashes[(int)visualUpgradeCategory]);
    }

    /// <summary>
    /// Converts every field or none: a single field that is not an int makes the whole result null,
    /// and the log names the category at that position.
    /// </summary>
    public static List<int> GetVisualUpgradeHashListFromString(string visualUpgradeString)
    {
        if (string.IsNullOrEmpty(visualUpgradeString))
        {
            EB.Debug.Log("Empty string is passed for visual upgrade string");
            return null;
        }
        List<int> hashList = new List<int>();
        string[] hashes = visualUpgradeString.Split('&');
        for (int i = 0; i < hashes.Length; i++)
        {
            try
            {
                hashList.Add(Convert.ToInt32(hashes[i]));
            }
            catch
            {
                EB.Debug.LogError("visualUpgrade hash could not be converted to int - vuString: " + visualUpgradeString +
                                  "  - Category: " + ((VISUAL_UPGRADE_CATEGORY)i).ToString());
                return null;
            }
        }
        return hashList;
    }

    /// <summary>
    /// Replaces one field and rejoins with '&amp;': for 1&amp;2&amp;3, DECAL_BODY (1) and hash 9,
    /// the result is 1&amp;9&amp;3.
    /// </summary>
    public static string ChangeVisualUpgradeString(string visualUpgradeString, VISUAL_UPGRADE_CATEGORY vuCategory, int vuHash)
    {
        string[] hashes = visualUpgradeString.Split('&');
        hashes[(int)vuCategory] = vuHash.ToString();
        string result = string.Empty;
        for (int i = 0; i < hashes.Length; i++)
        {
            result = result + hashes[i] + "&";
        }
        return result.TrimEnd('&');
    }

    /// <summary>
    /// Strips the car_attribute_ prefix once, so car_attribute_foo becomes foo; null, empty and
    /// unprefixed names come back unchanged.
    /// </summary>
    public static string TrimCarNamePrefix(string carName)
    {
        if (string.IsNullOrEmpty(carName))
        {
            return carName;
        }
        if (carName.StartsWith(CAR_NAME_PREFIX))
        {
            carName = carName.Remove(0, CAR_NAME_PREFIX.Length);
        }
        return carName;
    }

    /// <summary>
    /// Reads fields counted from the end of the underscore-split name: for
    /// car_part_tire_performance_225_24_15_a, type performance (lowercased), section width 225,
    /// total diameter 24 and rim diameter 15; the last field is ignored. Too few fields or a
    /// non-number give null after logging.
    /// </summary>
    public static TireMetaData GetTireMetaDataFromName(string tireName)
    {
        TireMetaData tireMetaData = new TireMetaData();
        string[] nameParts = tireName.Split('_');
        int count = nameParts.Length;
        try
        {
            tireMetaData.tireType = nameParts[count - 5].ToLower();
            tireMetaData.sectionWidth = Convert.ToInt16(nameParts[count - 4]);
            tireMetaData.totalDiameter = Convert.ToInt16(nameParts[count - 3]);
            tireMetaData.rimDiameter = Convert.ToInt16(nameParts[count - 2]);
        }
        catch
        {
            EB.Debug.LogError("Tire name is not in the correct format - name used: " + tireName +
                              "  Correct Format Ex: car_part_tire_performance_225_24_15_a");
            return null;
        }
        return tireMetaData;
    }

    /// <summary>
    /// Returns front rim upgrades whose name starts with the prefix.
    /// </summary>
    public static List<VisualUpgradeMetaData> GetTireMetaDataListFromRimPrefix(string prefix)
    {
        List<VisualUpgradeMetaData> rims = GetVisualUpgradeMetaDataList(VISUAL_UPGRADE_CATEGORY.RIM_FRONT);
        return rims.FindAll(item => item.visualUpgradeName.StartsWith(prefix));
    }

    /// <summary>
    /// Adds the amount to the second-to-last field, the rim diameter in a tire name:
    /// car_part_tire_performance_225_24_15_a with 2 becomes car_part_tire_performance_225_24_17_a.
    /// A name that does not fit is logged and returned unchanged.
    /// </summary>
    public static string GetDiameterResizedTireName(string tireName, int diameterResizeAmount)
    {
        string resizedName = string.Empty;
        string[] nameParts = tireName.Split('_');
        int count = nameParts.Length;
        try
        {
            int diameter = Convert.ToInt16(nameParts[count - 2]) + diameterResizeAmount;
            nameParts[count - 2] = diameter.ToString();
            for (int i = 0; i < count; i++)
            {
                resizedName = resizedName + nameParts[i] + "_";
            }
            resizedName = resizedName.TrimEnd('_');
        }
        catch
        {
            EB.Debug.LogError("Tire name is not in the correct format and cannot be resized - name used: " + tireName +
                              "  Correct Format Ex: car_part_tire_performance_225_24_15_a");
            return tireName;
        }
        return resizedName;
    }

    /// <summary>
    /// For car_part_rim_ff_05_euro_225_18_a, the third-from-last field gives section width 225 and
    /// the second-to-last gives diameter 18. Returns null when either is missing or not a number.
    /// </summary>
    public static RimMetaData GetRimMetaDataFromName(string rimName)
    {
        string[] nameParts = rimName.Split('_');
        RimMetaData rimMetaData = new RimMetaData();
        int count = nameParts.Length;
        try
        {
            rimMetaData.sectionWidth = Convert.ToInt16(nameParts[count - 3]);
            rimMetaData.diameter = Convert.ToInt16(nameParts[count - 2]);
        }
        catch
        {
            EB.Debug.LogError("Rim name is not in the correct format - name used: " + rimName +
                              "  Correct Format Ex: car_part_rim_ff_05_euro_225_18_a");
            return null;
        }
        return rimMetaData;
    }

    /// <summary>
    /// Same field edit as GetDiameterResizedTireName: the rim name ending 225_18_a with 1 becomes
    /// one ending 225_19_a. On failure the name comes back unchanged.
    /// </summary>
    public static string GetDiameterResizedRimName(string rimName, int diameterResizeAmount)
    {
        string resizedName = string.Empty;
        string[] nameParts = rimName.Split('_');
        int count = nameParts.Length;
        try
        {
            int diameter = Convert.ToInt16(nameParts[count - 2]) + diameterResizeAmount;
            nameParts[count - 2] = diameter.ToString();
            for (int i = 0; i < count; i++)
            {
                resizedName = resizedName + nameParts[i] + "_";
            }
            resizedName = resizedName.TrimEnd('_');
        }
        catch
        {
            EB.Debug.LogError("Rim name is not in the correct format and cannot be resized - name used: " + rimName +
                              "  Correct Format Ex: car_part_tire_performance_225_24_15_a");
            return rimName;
        }
        return resizedName;
    }

    /// <summary>
    /// The second-to-last field holds the diameter, 14 in the logged example; a name that does not
    /// fit logs and gives 0.
    /// </summary>
    public static int GetBrakeRotorDiameterFromName(string brakeRotorName)
    {
        string[] nameParts = brakeRotorName.Split('_');
        int diameter = 0;
        try
        {
            diameter = Convert.ToInt16(nameParts[nameParts.Length - 2]);
        }
        catch
        {
            EB.Debug.LogError("Brake rotor name is not in the correct format - name used: " + brakeRotorName +
                              "  Correct Format Ex: car_part_dodge_viper_srt_gts_2013_brake_rotor_front_14_a");
            return 0;
        }
        return diameter;
    }

    /// <summary>
    /// Adds car_attribute_ unless it is already there, so foo and car_attribute_foo both give
    /// car_attribute_foo; null and empty stay as they are.
    /// </summary>
    public static string AddCarNamePrefix(string carName)
    {
        if (!string.IsNullOrEmpty(carName) && !carName.StartsWith(CAR_NAME_PREFIX))
        {
            return CAR_NAME_PREFIX + carName;
        }
        return carName;
    }

    /// <summary>
    /// Assigns a new list before anything else, so empty input gives an empty list and false, and a
    /// failure leaves the values converted before the bad one. Each field goes through
    /// Convert.ChangeType, so 1.5&amp;2 with float gives 1.5 and 2.
    /// </summary>
    public static bool ConvertToList<T>(string delimSeparatedString, char delim, ref List<T> convertedList)
    {
        convertedList = new List<T>();
        if (string.IsNullOrEmpty(delimSeparatedString))
        {
            return false;
        }
        string[] values = delimSeparatedString.Split(delim);
        foreach (string value in values)
        {
            T convertedValue;
            try
            {
                convertedValue = (T)Convert.ChangeType(value, typeof(T));
            }
            catch
            {
                EB.Debug.LogError("value could not get converted - value used: " + value + "    string used: " + delimSeparatedString);
                return false;
            }
            convertedList.Add(convertedValue);
        }
        return true;
    }

    /// <summary>
    /// Unlike ConvertToList, empty input leaves the caller's array untouched. Otherwise the array
    /// is sized to the field count first, so a failed conversion leaves later slots at their
    /// default.
    /// </summary>
    public static bool ConvertToArray<T>(string delimSeparatedString, char delim, ref T[] convertedArray)
    {
        if (string.IsNullOrEmpty(delimSeparatedString))
        {
            return false;
        }
        string[] values = delimSeparatedString.Split(delim);
        convertedArray = new T[values.Length];
        for (int i = 0; i < values.Length; i++)
        {
            T convertedValue;
            try
            {
                convertedValue = (T)Convert.ChangeType(values[i], typeof(T));
            }
            catch
            {
                UnityEngine.Debug.LogError("value could not get converted - value used: " + values[i] + "    string used: " + delimSeparatedString);
                return false;
            }
            convertedArray[i] = convertedValue;
        }
        return true;
    }

    /// <summary>
    /// Joins items with the delimiter and trims trailing delimiters; a null list gives the empty
    /// string.
    /// </summary>
    public static string ConvertToDelimSeparatedString<T>(List<T> list, char delim)
    {
        string result = string.Empty;
        if (list == null)
        {
            return string.Empty;
        }
        foreach (T item in list)
        {
            result = result + item.ToString() + delim;
        }
        return result.TrimEnd(delim);
    }

    /// <summary>
    /// Handles only Vector4, Vector3 and Vector2, joining components in x, y, z, w order, so a
    /// Vector2 of 1 and 2 with '&amp;' gives 1&amp;2; any other type gives the empty string.
    /// </summary>
    public static string ConvertVectorToDelimSeparatedString<T>(T vector, char delim)
    {
        if (typeof(T) == typeof(Vector4))
        {
            Vector4 vector4 = (Vector4)Convert.ChangeType(vector, typeof(Vector4));
            return vector4.x.ToString() + delim + vector4.y.ToString() + delim + vector4.z.ToString() + delim + vector4.w.ToString();
        }
        if (typeof(T) == typeof(Vector3))
        {
            Vector3 vector3 = (Vector3)Convert.ChangeType(vector, typeof(Vector3));
            return vector3.x.ToString() + delim + vector3.y.ToString() + delim + vector3.z.ToString();
        }
        if (typeof(T) == typeof(Vector2))
        {
            Vector2 vector2 = (Vector2)Convert.ChangeType(vector, typeof(Vector2));
            return vector2.x.ToString() + delim + vector2.y.ToString();
        }
        return string.Empty;
    }

    /// <summary>
    /// Returns null in play mode. Otherwise lists parts whose name contains every given substring,
    /// so passing no substrings matches every part.
    /// </summary>
    public static List<PartMetaData> DebugGetPartMetaDataContainingName(params string[] names)
    {
        if (UnityEngine.Application.isPlaying)
        {
            return null;
        }
        List<PartMetaData> result = new List<PartMetaData>();
        foreach (KeyValuePair<int, PartMetaData> entry in _partMetaDataDicByHash)
        {
            bool containsAll = true;
            foreach (string name in names)
            {
                if (!entry.Value.name.Contains(name))
                {
                    containsAll = false;
                    break;
                }
            }
            if (containsAll)
            {
                result.Add(entry.Value);
            }
        }
        return result;
    }

    public static void DebugPrintCarHash()
    {
        foreach (CarMetaData car in _carMetaData)
        {
            EB.Debug.Log(car.name + " " + car.hash);
        }
    }

    /// <summary>
    /// Builds default recipes for all cars and logs their JSON in two groups, visible cars first
    /// and hidden cars second.
    /// </summary>
    public static void DebugPrintCarRecipes()
    {
        string hiddenRecipes = string.Empty;
        string visibleRecipes = string.Empty;
        foreach (CarMetaData car in _carMetaData)
        {
            if (car.isHidden)
            {
                hiddenRecipes = hiddenRecipes + GetRecipe(car).ToJson() + "\n";
            }
            else
            {
                visibleRecipes = visibleRecipes + GetRecipe(car).ToJson() + "\n";
            }
        }
        EB.Debug.Log("Non-Hidden Recipes:\n" + visibleRecipes + "\n\nHidden Recipes:\n" + hiddenRecipes);
    }

    public static void DebugPrintCarModelAttributeDicByHash()
    {
        foreach (KeyValuePair<int, Dictionary<PART_CATEGORY, CarModelAttributePartMetaData>> entry in _carModelAttributeDicByHash)
        {
            string text = string.Empty;
            foreach (KeyValuePair<PART_CATEGORY, CarModelAttributePartMetaData> attribute in entry.Value)
            {
                text = text + attribute.Value.carName + "  " + attribute.Value.partCategory + "  " + attribute.Value.partName + "\n";
            }
            EB.Debug.Log("------------------------------------------------------------------------------------------------------------------------");
            EB.Debug.Log(text);
        }
    }

    public static void DebugPrintCarParts()
    {
        foreach (KeyValuePair<int, PartMetaData> entry in _partMetaDataDicByHash)
        {
            EB.Debug.Log("PartMetaData - Name: " + entry.Value.name + "  --Path: " + entry.Value.path);
        }
    }

    /// <summary>
    /// Logs one block per size group of the tire index, each line rebuilt from the parsed tire
    /// fields.
    /// </summary>
    public static void DebugPrintTireParts()
    {
        foreach (KeyValuePair<string, Dictionary<int, Dictionary<int, List<VisualUpgradeMetaData>>>> tiresByType in _tireDictionaryBySize)
        {
            foreach (KeyValuePair<int, Dictionary<int, List<VisualUpgradeMetaData>>> tiresByWidth in tiresByType.Value)
            {
                foreach (KeyValuePair<int, List<VisualUpgradeMetaData>> tiresByDiameter in tiresByWidth.Value)
                {
                    string text = string.Empty;
                    foreach (VisualUpgradeMetaData tire in tiresByDiameter.Value)
                    {
                        text = text + "\n" + tire.TireData.tireType + "_" + tire.TireData.sectionWidth + "_" +
                               tire.TireData.totalDiameter + "_" + tire.TireData.rimDiameter;
                    }
                    EB.Debug.LogError(text);
                }
            }
        }
    }

    /// <summary>
    /// Writes cars.json holding every car's default recipe hashtable under the recipes key. The
    /// relative directory resolves against the current working directory and is created when
    /// absent, and P4Checkout runs on the file before it is overwritten.
    /// </summary>
    public static void BuildCSCarList()
    {
        string partsDirectory = "../work/sparx-fast/sparx-fast/config/parts";
        if (!Directory.Exists(partsDirectory))
        {
            Directory.CreateDirectory(partsDirectory);
        }
        string carListPath = Path.Combine(partsDirectory, "cars.json");
        List<Hashtable> recipes = new List<Hashtable>();
        foreach (CarMetaData car in _carMetaData)
        {
            recipes.Add(GetRecipe(car).ToHashtable());
        }
        Hashtable carList = new Hashtable();
        carList.Add("recipes", recipes);
        EB.Perforce.Perforce.P4Checkout(carListPath, -1);
        File.WriteAllText(carListPath, EB.JSON.Stringify(carList));
    }

    /// <summary>
    /// One subcategory group in _visualUpgradeSubCategories, with its name, new-item flag and
    /// items.
    /// </summary>
    public class VisualUpgradeSubcategoryData
    {
        public string SubCategoryName;
        public bool HasNewItems;
        public List<VisualUpgradeMetaData> Items = new List<VisualUpgradeMetaData>();
    }

    /// <summary>
    /// Serialized car record; each EB.Serializable tag is its JSON key. Several list values are
    /// stored as '&amp;'-separated strings and parsed lazily by the list properties below, which
    /// cache the result in the private fields.
    /// </summary>
    [EB.Serializable(Tag = "carmd")]
    public class CarMetaData
    {
        [EB.Serializable(Tag = "n")]
        public string name;

        [EB.Serializable(Tag = "cpp")]
        public string carPrefabPath;

        [EB.Serializable(Tag = "fn")]
        public string friendlyName;

        [EB.Serializable(Tag = "l")]
        public string logoSpritePath;

        [EB.Serializable(Tag = "tbp")]
        public string thumbnailBasePath;

        /// <summary>
        /// Read as CAR_CLASS through CarClass; 0, the default, is not a defined class.
        /// </summary>
        [EB.Serializable(Tag = "c")]
        public int carClass;

        [EB.Serializable(Tag = "pi")]
        public int pi;

        [EB.Serializable(Tag = "mtq")]
        public float maxTorque;

        [EB.Serializable(Tag = "ms")]
        public float maxSpeed;

        [EB.Serializable(Tag = "tsu")]
        public int totalStageUpgrade;

        [EB.Serializable(Tag = "cty")]
        public string carType;  // possible values ("hero", "stock" " perfhero" ... etc). Used as a string type to read the XML directly.

        [EB.Serializable(Tag = "mf")]
        public string manufacturer;

        [EB.Serializable(Tag = "cset")]
        public string carSpecialEditionType;

        [EB.Serializable(Tag = "cbt")]
        public int carBodyType;

        /// <summary>
        /// ENGINE_TYPE ordinal, written by UpdateCarMetaData from the parsed engine name.
        /// </summary>
        [EB.Serializable(Tag = "et")]
        public int engineType;

        [EB.Serializable(Tag = "ih")]
        public bool isHidden;

        /// <summary>
        /// '&amp;'-separated visual-upgrade hashes in category order, applied to new recipes by
        /// GetRecipe.
        /// </summary>
        [EB.Serializable(Tag = "dvu")]
        public string defaultVisualUpgrade;

        /// <summary>
        /// JSON text of a RandomVisualUpgradeMetaData list, parsed by randomVisualUpgradesList.
        /// </summary>
        [EB.Serializable(Tag = "rvu")]
        public string randomVisualUpgrades;

        /// <summary>
        /// '&amp;'-separated VISUAL_UPGRADE_CATEGORY names, parsed by nonCustomizableVUpgradeList.
        /// </summary>
        [EB.Serializable(Tag = "ncvu")]
        public string nonCustomizableVUpgrades;

        /// <summary>
        /// '&amp;'-separated upgrade hashes that SanitizeVUHashList clears from recipes.
        /// </summary>
        [EB.Serializable(Tag = "ncvuh")]
        public string nonCustomizableVUpgradeHashes;

        [EB.Serializable(Tag = "tcc")]
        public float totalCarCondition;

        [EB.Serializable(Tag = "ct")]
        public float conditionThreshold;

        [EB.Serializable(Tag = "perr")]
        public float performanceReduction;

        [EB.Serializable(Tag = "trc")]
        public int totalRepairCost;

        [EB.Serializable(Tag = "rt")]
        public float repairTime;

        [EB.Serializable(Tag = "rsc")]
        public int repairSpeedUpCost;

        [EB.Serializable(Tag = "slvgc")]
        public float salvageCost;

        [EB.Serializable(Tag = "at")]
        public int aspirationType;

        [EB.Serializable(Tag = "nt")]
        public float nosTorque;

        [EB.Serializable(Tag = "nd")]
        public float nosDuration;

        [EB.Serializable(Tag = "snt")]
        public float superNOStorque;

        [EB.Serializable(Tag = "snd")]
        public float superNOSduration;

        [EB.Serializable(Tag = "rdm")]
        public float raceDamageMultiplier;

        [EB.Serializable(Tag = "sccm")]
        public float softCurrencyCostMultiplier;

        [EB.Serializable(Tag = "upcm")]
        public float upgradePointsCostMultiplier;

        [EB.Serializable(Tag = "rs")]
        public string redeemers;

        [EB.Serializable(Tag = "cof")]
        public float coefficientOfFriction;

        [EB.Serializable(Tag = "cd")]
        public float chaseDamage;

        [EB.Serializable(Tag = "rz")]
        public float redZone;

        [EB.Serializable(Tag = "mrpm")]
        public float maxRPM;

        [EB.Serializable(Tag = "mdrpm")]
        public float maxDisplayedRPM;

        [EB.Serializable(Tag = "mrrpm")]
        public float minRevRPM;

        [EB.Serializable(Tag = "mxrpm")]
        public float maxRevRPM;

        /// <summary>
        /// '&amp;'-separated values read as floats through perfectShiftRPMList.
        /// </summary>
        [EB.Serializable(Tag = "psrpm")]
        public string perfectShiftRPM;

        [EB.Serializable(Tag = "fd")]
        public float flywheelDelay;

        [EB.Serializable(Tag = "egr")]
        public string engineGearRatio;

        [EB.Serializable(Tag = "ngr")]
        public string nosGearRatio;

        [EB.Serializable(Tag = "rwd")]
        public float rearWeightDistribution;

        [EB.Serializable(Tag = "fa")]
        public float frontalArea;

        [EB.Serializable(Tag = "m")]
        public float mass;

        [EB.Serializable(Tag = "com")]
        public Vector3 centerOfMass;

        [EB.Serializable(Tag = "fcs")]
        public string frontCarSuspension;

        [EB.Serializable(Tag = "rcs")]
        public string rearCarSuspension;

        [EB.Serializable(Tag = "soff")]
        public string suspensionOffset;

        [EB.Serializable(Tag = "frd")]
        public float frictionDrag;

        [EB.Serializable(Tag = "bst")]
        public float baseSkidTime;

        [EB.Serializable(Tag = "fs")]
        public Vector2 forwardStiffness;   // Stiffness value of tire longwise wheelspin during braking

        [EB.Serializable(Tag = "fes")]
        public float forwardExtrenumSlip;   // Extremum value of tire longwise wheelspin during braking

        [EB.Serializable(Tag = "fev")]
        public Vector2 forwardExtrenumValue;   // Extremum value of tire longwise wheelspin during braking

        [EB.Serializable(Tag = "fas")]
        public float forwardAsymptoteSlip;

        [EB.Serializable(Tag = "fav")]
        public Vector2 forwardAsymptoteValue;

        [EB.Serializable(Tag = "rfs")]
        public Vector2 rearForwardStiffness;   // Stiffness value of tire longwise wheelspin during braking

        [EB.Serializable(Tag = "rfes")]
        public float rearForwardExtrenumSlip;   // Extremum value of tire longwise wheelspin during braking

        [EB.Serializable(Tag = "rfev")]
        public Vector2 rearForwardExtrenumValue;   // Extremum value of tire longwise wheelspin during braking

        [EB.Serializable(Tag = "rfas")]
        public float rearForwardAsymptoteSlip;

        [EB.Serializable(Tag = "rfav")]
        public Vector2 rearForwardAsymptoteValue;

        [EB.Serializable(Tag = "ss")]
        public Vector2 sidewayStiffness;

        [EB.Serializable(Tag = "ses")]
        public float sidewayExtrenumSlip;

        [EB.Serializable(Tag = "sev")]
        public Vector2 sidewayExtrenumValue;

        [EB.Serializable(Tag = "sas")]
        public float sidewayAsymptoteSlip;

        [EB.Serializable(Tag = "sav")]
        public Vector2 sidewayAsymptoteValue;

        [EB.Serializable(Tag = "kp")]
        public Vector2 kpValues;

        [EB.Serializable(Tag = "kd")]
        public Vector2 kdValues;

        [EB.Serializable(Tag = "pidst")]
        public Vector2 pidSpeedThreshold;

        /// <summary>
        /// Name hash cache, where 0 means not yet computed.
        /// </summary>
        private int _hash;
        private int _baseCarHash;

        /// <summary>
        /// Parsed caches for the string fields above; an empty cache makes the matching property
        /// parse again.
        /// </summary>
        private List<RandomVisualUpgradeMetaData> _randomVisualUpgradesList = new List<RandomVisualUpgradeMetaData>();
        private List<float> _frontCarSuspensionList = new List<float>();
        private List<float> _rearCarSuspensionList = new List<float>();
        private List<float> _suspensionOffsetList = new List<float>();
        private List<float> _nosGearRatioList = new List<float>();
        private List<float> _engineGearRatioList = new List<float>();
        private List<float> _perfectShiftRPMList = new List<float>();
        private List<VISUAL_UPGRADE_CATEGORY> _nonCustomizableVUpgradeList = new List<VISUAL_UPGRADE_CATEGORY>();
        private List<int> _nonCustomizableVUpgradeHashList = new List<int>();

        /// <summary>
        /// Always 0 here, which makes isLegendary always true and isHero always false.
        /// </summary>
        public int carTokenCost { get { return 0; } }

        public bool isLegendary { get { return carTokenCost < 1; } }

        public bool isHero { get { return carTokenCost > 0; } }

        public CAR_CLASS CarClass { get { return (CAR_CLASS)carClass; } }

        public ASPIRATION_TYPE AspirationType { get { return (ASPIRATION_TYPE)aspirationType; } }

        public ENGINE_TYPE EngineType { get { return (ENGINE_TYPE)engineType; } }

        public CAR_BODY_TYPE CarBodyType { get { return (CAR_BODY_TYPE)carBodyType; } }

        /// <summary>
        /// Returns the cache when it already has items or when the JSON string is empty; otherwise
        /// deserializes the string into it. A failed parse is logged and the cache is returned as
        /// it stands. The setter stores the list and writes its serialized JSON back to the string.
        /// </summary>
        public List<RandomVisualUpgradeMetaData> randomVisualUpgradesList
        {
            get
            {
                if (_randomVisualUpgradesList != null && _randomVisualUpgradesList.Count > 0 ||
                    String.IsNullOrEmpty(randomVisualUpgrades))
                {
                    return _randomVisualUpgradesList;
                }
                if (EB.Serialization.Deserialize(EB.JSON.Parse(randomVisualUpgrades), ref _randomVisualUpgradesList))
                {
                    return _randomVisualUpgradesList;
                }
                EB.Debug.LogError("Was not able to deserialize randomVisualUpgradeData: " + randomVisualUpgrades);
                return _randomVisualUpgradesList;
            }
            set
            {
                _randomVisualUpgradesList = value;
                randomVisualUpgrades = EB.JSON.Stringify(EB.Serialization.Serialize(_randomVisualUpgradesList, true));
            }
        }

        /// <summary>
        /// Parses frontCarSuspension on first read, so 0.1&amp;0.2 gives two floats, and caches the
        /// result; a non-empty cache or an empty string skips parsing. The setter keeps list and
        /// string in step.
        /// </summary>
        public List<float> frontCarSuspensionList
        {
            get
            {
                if (_frontCarSuspensionList != null && _frontCarSuspensionList.Count > 0 ||
                    String.IsNullOrEmpty(frontCarSuspension))
                {
                    return _frontCarSuspensionList;
                }

                if (!ConvertToList(frontCarSuspension, '&', ref _frontCarSuspensionList))
                {
                    EB.Debug.LogError("frontCarSuspension list could not be retrieved - It is not a float - " +
                                   "frontCarSuspension used: " + frontCarSuspension + " CarName: " + name);
                }

                return _frontCarSuspensionList;
            }
            set
            {
                _frontCarSuspensionList = value;
                frontCarSuspension = ConvertToDelimSeparatedString(value, '&');
            }
        }


        /// <summary>
        /// Same lazy parse and write-back as frontCarSuspensionList, over rearCarSuspension.
        /// </summary>
        public List<float> rearCarSuspensionList
        {
            get
            {
                if (_rearCarSuspensionList != null && _rearCarSuspensionList.Count > 0 ||
                    String.IsNullOrEmpty(rearCarSuspension))
                {
                    return _rearCarSuspensionList;
                }

                if (!ConvertToList(rearCarSuspension, '&', ref _rearCarSuspensionList))
                {
                    EB.Debug.LogError("rearCarSuspension list could not be retrieved - It is not a float - " +
                                   "rearCarSuspension used: " + rearCarSuspension + " CarName: " + name);
                }

                return _rearCarSuspensionList;
            }
            set
            {
                _rearCarSuspensionList = value;
                rearCarSuspension = ConvertToDelimSeparatedString(value, '&');
            }
        }


        /// <summary>
        /// Same lazy parse and write-back as frontCarSuspensionList, over suspensionOffset.
        /// </summary>
        public List<float> suspensionOffsetList
        {
            get
            {
                if (_suspensionOffsetList != null && _suspensionOffsetList.Count > 0 || String.IsNullOrEmpty(suspensionOffset))
                {
                    return _suspensionOffsetList;
                }

                if (!ConvertToList(suspensionOffset, '&', ref _suspensionOffsetList))
                {
                    EB.Debug.LogError("suspensionOffset list could not be retrieved - It is not a float - " +
                                   "suspensionOffset used: " + suspensionOffset + " CarName: " + name);
                }

                return _suspensionOffsetList;
            }
            set
            {
                _suspensionOffsetList = value;
                suspensionOffset = ConvertToDelimSeparatedString(value, '&');
            }
        }

        /// <summary>
        /// Same lazy parse and write-back as frontCarSuspensionList, over nosGearRatio.
        /// </summary>
        public List<float> nosGearRatioList
        {
            get
            {
                if (_nosGearRatioList != null && _nosGearRatioList.Count > 0 || String.IsNullOrEmpty(nosGearRatio))
                {
                    return _nosGearRatioList;
                }

                if (!ConvertToList(nosGearRatio, '&', ref _nosGearRatioList))
                {
                    EB.Debug.LogError("nosGearRatio list could not be retrieved - It is not a float - " +
                                   "nosGearRatio used: " + nosGearRatio + " CarName: " + name);
                }

                return _nosGearRatioList;
            }
            set
            {
                _nosGearRatioList = value;
                nosGearRatio = ConvertToDelimSeparatedString(value, '&');
            }
        }

        /// <summary>
        /// Same lazy parse and write-back as frontCarSuspensionList, over engineGearRatio.
        /// </summary>
        public List<float> engineGearRatioList
        {
            get
            {
                if (_engineGearRatioList != null && _engineGearRatioList.Count > 0 || String.IsNullOrEmpty(engineGearRatio))
                {
                    return _engineGearRatioList;
                }

                if (!ConvertToList(engineGearRatio, '&', ref _engineGearRatioList))
                {
                    EB.Debug.LogError("engineGearRatio list could not be retrieved - It is not a float - " +
                                   "engineGearRatio used: " + engineGearRatio + " CarName: " + name);
                }

                return _engineGearRatioList;
            }
            set
            {
                _engineGearRatioList = value;
                engineGearRatio = ConvertToDelimSeparatedString(value, '&');
            }
        }

        /// <summary>
        /// Same lazy parse and write-back as frontCarSuspensionList, over perfectShiftRPM.
        /// </summary>
        public List<float> perfectShiftRPMList
        {
            get
            {
                if (_perfectShiftRPMList != null && _perfectShiftRPMList.Count > 0 || String.IsNullOrEmpty(perfectShiftRPM))
                {
                    return _perfectShiftRPMList;
                }

                if (!ConvertToList(perfectShiftRPM, '&', ref _perfectShiftRPMList))
                {
                    EB.Debug.LogError("PerfectShiftGear list could not be retrieved - It is not an int - " +
                                   "perfectShiftGear used: " + perfectShiftRPM + " CarName: " + name);
                }

                return _perfectShiftRPMList;
            }
            set
            {
                _perfectShiftRPMList = value;
                perfectShiftRPM = ConvertToDelimSeparatedString(value, '&');
            }
        }

        /// <summary>
        /// Parses names such as SPOILER&amp;BODYKIT into categories, logging and skipping any name
        /// Enum.Parse rejects. The list is recreated before parsing, so a partly failed parse still
        /// yields the valid names. The setter writes names back through ToString, giving the same
        /// '&amp;' form.
        /// </summary>
        public List<VISUAL_UPGRADE_CATEGORY> nonCustomizableVUpgradeList
        {
            get
            {
                if (_nonCustomizableVUpgradeList != null && _nonCustomizableVUpgradeList.Count > 0 ||
                    String.IsNullOrEmpty(nonCustomizableVUpgrades))
                {
                    return _nonCustomizableVUpgradeList;
                }
                _nonCustomizableVUpgradeList = new List<VISUAL_UPGRADE_CATEGORY>();
                List<string> categories = new List<string>();
                if (!ConvertToList(nonCustomizableVUpgrades, '&', ref categories))
                {
                    EB.Debug.LogError("NonCustomizableVU list could not be retrieved - VU used: " +
                                   nonCustomizableVUpgrades + " CarName: " + name);
                }

                for (int i = 0; i < categories.Count; i++)
                {
                    VISUAL_UPGRADE_CATEGORY category;
                    try
                    {
                        category = (VISUAL_UPGRADE_CATEGORY)Enum.Parse(typeof(VISUAL_UPGRADE_CATEGORY), categories[i]);
                    }
                    catch
                    {
                        EB.Debug.LogError("Was not able to parse nonCustomizable VU Category: " +
                                       categories[i] + " for CarName: " + name);
                        continue;
                    }
                    _nonCustomizableVUpgradeList.Add(category);
                }

                return _nonCustomizableVUpgradeList;
            }
            set
            {
                _nonCustomizableVUpgradeList = value;
                nonCustomizableVUpgrades = ConvertToDelimSeparatedString(value, '&');
            }
        }

        /// <summary>
        /// Lazy '&amp;'-separated int list, so 101&amp;202 gives 101 and 202; SanitizeVUHashList
        /// checks recipe slots against it.
        /// </summary>
        public List<int> nonCustomizableVUpgradeHashList
        {
            get
            {
                if (_nonCustomizableVUpgradeHashList != null && _nonCustomizableVUpgradeHashList.Count > 0 ||
                    String.IsNullOrEmpty(nonCustomizableVUpgradeHashes))
                {
                    return _nonCustomizableVUpgradeHashList;
                }
                if (!ConvertToList(nonCustomizableVUpgradeHashes, '&', ref _nonCustomizableVUpgradeHashList))
                {
                    EB.Debug.LogError("NonCustomizableVUHash list could not be retrieved - Hash list used: " +
                                   nonCustomizableVUpgradeHashes + " CarName: " + name);
                }
                return _nonCustomizableVUpgradeHashList;
            }
            set
            {
                _nonCustomizableVUpgradeHashList = value;
                nonCustomizableVUpgradeHashes = ConvertToDelimSeparatedString(value, '&');
            }
        }

        /// <summary>
        /// Lists each public instance field by reflection, one name: value line per field, ending
        /// with a separator; properties are not included.
        /// </summary>
        public string GetDebugPrintValues()
        {
            FieldInfo[] fieldArray = GetType().GetFields(BindingFlags.Instance | BindingFlags.Public);
            string parameterString = String.Empty;

            foreach (FieldInfo field in fieldArray)
            {
                parameterString += field.Name + ": " + field.GetValue(this) + "\n";
            }
            parameterString += "-----------------------------------\n-----------------------------------\n";
            return parameterString;
        }

        /// <summary>
        /// Computed from name on first read and cached; a name that hashes to 0 is recomputed on
        /// every read, and a later change to name does not change a cached hash.
        /// </summary>
        public int hash
        {
            get
            {
                if (_hash == 0)
                {
                    _hash = EB.Hash.StringHash(name);
                }

                return _hash;
            }
        }

        /// <summary>
        /// Hash of the file-name part of carPrefabPath, so cars/foo gives the hash of foo; cached
        /// like hash.
        /// </summary>
        public int baseCarHash
        {
            get
            {
                if (_baseCarHash == 0)
                {
                    string carPrefabName = carPrefabPath.Substring(carPrefabPath.LastIndexOf("/") + 1);
                    _baseCarHash = EB.Hash.StringHash(carPrefabName);
                }

                return _baseCarHash;
            }
        }

        /// <summary>
        /// Five per stage plus 30, so totalStageUpgrade 3 gives 45.
        /// </summary>
        public int MaxNumUpgrades
        {
            get
            {
                return totalStageUpgrade * 5 + 30;
            }
        }
    }

    /// <summary>
    /// Car identity carried by a Recipe: name, tournament id and class, plus a lazily cached name
    /// hash. Being a struct, it is copied whole by assignment, cached hash included.
    /// </summary>
    public struct CarPrefabInfo
    {
        public string _name;
        public string _tournamentID;
        public CAR_CLASS _carClass;

        private int _hash;

        public int hash
        {
            get
            {
                if (_hash == 0)
                {
                    _hash = EB.Hash.StringHash(_name);
                }

                return _hash;
            }
        }
    }

    /// <summary>
    /// Part record keyed by name hash; Equals and GetHashCode both use that hash, so two records
    /// with the same name count as equal.
    /// </summary>
    [EB.Serializable]
    public class PartMetaData
    {
        [EB.Serializable(Tag = "n")]
        public string name;

        [EB.Serializable(Tag = "p")]
        public string path;

        private int _hash = 0;

        public int Hash { get { if (_hash == 0) { _hash = EB.Hash.StringHash(name); } return _hash; } }

        public override int GetHashCode()
        {
            return Hash;
        }

        public override bool Equals(object obj)
        {
            return this.GetHashCode() == obj.GetHashCode();
        }
    }

    /// <summary>
    /// One part a car model uses for a part category. Hash is taken from carName, not partName, so
    /// Equals treats any two records for the same car as equal; PartHash gives the part's own hash.
    /// </summary>
    [EB.Serializable]
    public class CarModelAttributePartMetaData
    {
        [EB.Serializable(Tag = "cn")]
        public string carName;

        [EB.Serializable(Tag = "pc")]
        public int partCategory;

        [EB.Serializable(Tag = "pn")]
        public string partName;

        private int _hash = 0;
        private int _partHash = 0;

        public int Hash { get { if (_hash == 0) { _hash = EB.Hash.StringHash(carName); } return _hash; } }

        public PART_CATEGORY PartCategory { get { return (PART_CATEGORY)partCategory; } }

        public override int GetHashCode()
        {
            return Hash;
        }

        public override bool Equals(object obj)
        {
            return this.GetHashCode() == obj.GetHashCode();
        }

        public int PartHash { get { if (_partHash == 0) { _partHash = EB.Hash.StringHash(partName); } return _partHash; } }
    }

    /// <summary>
    /// Tire dimensions parsed from a tire upgrade name by GetTireMetaDataFromName.
    /// </summary>
    public class TireMetaData
    {
        public string tireType;
        public int sectionWidth;
        public int totalDiameter;
        public int rimDiameter;

        public TireMetaData()
        {

        }

        /// <summary>
        /// Copies all four fields from another instance.
        /// </summary>
        public TireMetaData(TireMetaData tireMetaData)
        {
            tireType = tireMetaData.tireType;
            sectionWidth = tireMetaData.sectionWidth;
            totalDiameter = tireMetaData.totalDiameter;
            rimDiameter = tireMetaData.rimDiameter;
        }

        public override string ToString()
        {
            return "TireType: " + tireType + " - sectionWidth: " + sectionWidth + " - totalDiameter: " +
                totalDiameter + " - rimDiameter: " + rimDiameter;
        }
    }

    public class RimMetaData
    {
        public int sectionWidth;
        public int diameter;

        public override string ToString()
        {
            return string.Format("[RimMetaData: sectionWidth={0} diameter={1}]", sectionWidth, diameter);
        }
    }

    /// <summary>
    /// Serialized visual-upgrade record. Its identity is the hash of visualUpgradeName: Equals and
    /// GetHashCode use it, and the database tables are keyed by it.
    /// </summary>
    [EB.Serializable(Tag = "upgrademd")]
    public class VisualUpgradeMetaData
    {
        /// <summary>
        /// VISUAL_UPGRADE_CATEGORY ordinal, also used directly as the Recipe slot index by
        /// SetVisualUpgrade.
        /// </summary>
        [EB.Serializable(Tag = "vuc")]
        public int visualUpgradeCategory;

        [EB.Serializable(Tag = "vuscn")]
        public string visualUpgradeSubCategoryName;

        [EB.Serializable(Tag = "vun")]
        public string visualUpgradeName;

        [EB.Serializable(Tag = "vupp")]
        public string visualUpgradePrefabPath;

        [EB.Serializable(Tag = "vuuin")]
        public string visualUpgradeUIName;

        [EB.Serializable(Tag = "vuip")]
        public string visualUpgradeUIIconPath;

        [EB.Serializable(Tag = "vul")]
        public bool visualUpgradeLocked;

        [EB.Serializable(Tag = "vusb")]
        public float visualUpgradeStyleBonus;

        [EB.Serializable(Tag = "vuoem")]
        public bool visualUpgradeOEM;

        [EB.Serializable(Tag = "vuso")]
        public int visualUpgradeUIScreenOrder;

        [EB.Serializable(Tag = "vudt")]
        public int visualUpgradeDeviceType;

        [EB.Serializable(Tag = "vuh")]
        public bool visualUpgradeHidden;

        [EB.Serializable(Tag = "vunw")]
        public bool visualUpgradeNew;

        /// <summary>
        /// '&amp;'-separated material hashes read through visualUpgradeMaterialHashList.
        /// </summary>
        [EB.Serializable(Tag = "vumhl")]
        public string visualUpgradeMaterialHashListString;

        [EB.Serializable(Tag = "vutp")]
        public string visualUpgradeTexturePath;

        [EB.Serializable(Tag = "vutc")]
        public Color visualUpgradeTextureColor;

        private int _hash = 0;
        private List<int> _visualUpgradeMaterialHashList = new List<int>();
        private TireMetaData _tireMetaData = null;

        /// <summary>
        /// Lazy int list with the same cache rules as the CarMetaData list properties: parsed from
        /// the string unless the cache already has items.
        /// </summary>
        public List<int> visualUpgradeMaterialHashList
        {
            get
            {
                if (_visualUpgradeMaterialHashList != null && _visualUpgradeMaterialHashList.Count > 0 ||
                    String.IsNullOrEmpty(visualUpgradeMaterialHashListString))
                {
                    return _visualUpgradeMaterialHashList;
                }
                if (!ConvertToList(visualUpgradeMaterialHashListString, '&', ref _visualUpgradeMaterialHashList))
                {
                    EB.Debug.LogError("Material Hash could not be retrieved - It is not an int - material hash list string: " +
                        visualUpgradeMaterialHashListString + " visualUpgradeName: " + visualUpgradeName);
                }
                return _visualUpgradeMaterialHashList;
            }
            set
            {
                _visualUpgradeMaterialHashList = value;
                visualUpgradeMaterialHashListString = ConvertToDelimSeparatedString(value, '&');
            }
        }

        public int Hash { get { if (_hash == 0) { _hash = EB.Hash.StringHash(visualUpgradeName); } return _hash; } }

        public static int GetHashFromName(string vuName)
        {
            return EB.Hash.StringHash(vuName);
        }

        public override int GetHashCode()
        {
            return Hash;
        }

        /// <summary>
        /// Null for any category other than the two tire categories; otherwise parsed from the name
        /// on first read and cached. A name that fails to parse yields null and is parsed again on
        /// the next read.
        /// </summary>
        public TireMetaData TireData
        {
            get
            {
                if (VisualUpgradeCategory != VISUAL_UPGRADE_CATEGORY.TIRE_FRONT &&
                    VisualUpgradeCategory != VISUAL_UPGRADE_CATEGORY.TIRE_REAR)
                {
                    return null;
                }
                if (_tireMetaData != null)
                {
                    return _tireMetaData;
                }
                _tireMetaData = GetTireMetaDataFromName(visualUpgradeName);
                return _tireMetaData;
            }
        }

        public VISUAL_UPGRADE_DEVICE_TYPE VisualUpgradeDeviceType { get { return (VISUAL_UPGRADE_DEVICE_TYPE)visualUpgradeDeviceType; } }

        public VISUAL_UPGRADE_CATEGORY VisualUpgradeCategory { get { return (VISUAL_UPGRADE_CATEGORY)visualUpgradeCategory; } }

        /// <summary>
        /// Dereferences TireData, so it is read only for tire upgrades, as LoadCarDB does.
        /// </summary>
        public string VisualUpgradeTireType { get { return TireData.tireType; } }

        public override bool Equals(object obj)
        {
            return this.GetHashCode() == obj.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("[VisualUpgradeMetaData: visualUpgradeName='{0}' VisualUpgradeCategory='{1}' Hash='{2}']",
                visualUpgradeName, VisualUpgradeCategory, Hash);
        }
    }

    /// <summary>
    /// Candidate upgrade hashes for one category, stored as JSON in
    /// CarMetaData.randomVisualUpgrades; marked for both EB and System serialization.
    /// </summary>
    [Serializable]
    [EB.Serializable(Tag = "randomVUs")]
    public class RandomVisualUpgradeMetaData
    {
        [EB.Serializable(Tag = "vuc")]
        public VISUAL_UPGRADE_CATEGORY visualUpgradeCategory;

        [EB.Serializable(Tag = "hl")]
        public List<int> hashList = new List<int>();

        public VISUAL_UPGRADE_CATEGORY VisualUpgradeCategory { get { return visualUpgradeCategory; } }
    }

    /// <summary>
    /// Engine level and maximum volume multiplier for a top-speed part; the parameterless
    /// constructor leaves level 0 and multiplier 0.5.
    /// </summary>
    public class EngineCarPartParameter
    {
        public int _engineLevel;
        public float _maxVolumeMultiplier = 0.5f;

        public EngineCarPartParameter()
        {

        }

        public EngineCarPartParameter(int engineLevel, float maxVolumeMultiplier)
        {
            _engineLevel = engineLevel;
            _maxVolumeMultiplier = maxVolumeMultiplier;
        }
    }

    /// <summary>
    /// One car build: car identity, one visual-upgrade hash per category slot, a height and angle
    /// suspension offset pair, and performance upgrade data. Slot i holds the hash for
    /// VISUAL_UPGRADE_CATEGORY i, with -1 marking an empty slot.
    /// </summary>
    public class Recipe
    {
        public const string CAR_NAME_TAG = "n";
        public const string CAR_PERFORMANCE_UPGRADE_TAG = "pu";
        public const string CAR_TOURNAMENT_ID_TAG = "tid";

        private CarPrefabInfo _carPrefabInfo;

        public Recipe() : this(null)
        {
        }

        /// <summary>
        /// Reads the car name, tournament id, upgrade array and suspension offsets from the r
        /// object, but the performance upgrade data from the pu key of obj itself; the
        /// parameterless constructor passes null.
        /// </summary>
        public Recipe(object obj)
        {
            // Start every slot at NO_VISUAL_UPGRADE (-1). SetVisualUpgradeFromVUArray below
            // replaces the whole array, and any slots it pads are also filled with -1.
            int categoryCount = Enum.GetValues(typeof(VISUAL_UPGRADE_CATEGORY)).Length;
            _visualUpgradeHashList = new int[categoryCount];
            for (int i = 0; i < categoryCount; i++)
            {
                _visualUpgradeHashList[i] = NO_VISUAL_UPGRADE;
            }
            _visualUpgradeSuspensionOffset = new float[2];

            Hashtable recipeData = EB.Dot.Object("r", obj, new Hashtable());
            string carName = EB.Dot.String(CAR_NAME_TAG, recipeData, string.Empty);
            if (!string.IsNullOrEmpty(carName))
            {
                // The stored name always carries the car_attribute_ prefix, and the Name setter
                // also fills in the class.
                Name = AddCarNamePrefix(carName);
            }
            TournamentID = EB.Dot.String(CAR_TOURNAMENT_ID_TAG, recipeData, string.Empty);
            SetVisualUpgradeFromVUArray(EB.Dot.Array(CAR_VISUAL_UPGRADE_TAG, recipeData, (ArrayList)null));

            ArrayList defaultSuspensionOffset = new ArrayList();
            defaultSuspensionOffset.Add(0f);
            defaultSuspensionOffset.Add(0f);
            // The pair [0, 0] is used when the offset key is absent.
            _visualUpgradeSuspensionOffset = EB.Util.GetFloatArray(EB.Dot.Array(CAR_VISUAL_UPGRADE_SUSPENSION_OFFSET_TAG, recipeData, defaultSuspensionOffset));

            PerformanceUpgradeAttributeData = new UpgradeAttributeData(EB.Dot.Object(CAR_PERFORMANCE_UPGRADE_TAG, obj, new Hashtable()));
        }

        /// <summary>
        /// SetVisualUpgradeFromVUArray replaces this array as a whole, so a reference taken earlier
        /// does not see the new slots.
        /// </summary>
        public int[] _visualUpgradeHashList { get; private set; }

        public float[] _visualUpgradeSuspensionOffset { get; private set; }

        public UpgradeAttributeData PerformanceUpgradeAttributeData { get; private set; }

        /// <summary>
        /// Setting the name copies the class of the matching loaded car; with no match the previous
        /// class stays, which for a new recipe is the undefined value 0.
        /// </summary>
        public string Name
        {
            get { return _carPrefabInfo._name; }
            set
            {
                _carPrefabInfo._name = value;
                CarMetaData carMetaData = GetCarMetaData(value);
                if (carMetaData != null)
                {
                    _carPrefabInfo._carClass = carMetaData.CarClass;
                }
            }
        }

        public string TournamentID
        {
            get { return _carPrefabInfo._tournamentID; }
            set { _carPrefabInfo._tournamentID = value; }
        }

        public int hash
        {
            get { return _carPrefabInfo.hash; }
        }

        public override int GetHashCode()
        {
            // The hash comes from the car name only, so recipes that are equal, name included, give
            // the same hash code.
            return hash;
        }

        public string PrefabPath
        {
            get { return GetPrefabPath(Name); }
        }

        public CAR_CLASS CarClass
        {
            get { return _carPrefabInfo._carClass; }
        }

        public override bool Equals(object obj)
        {
            Recipe other = obj as Recipe;
            if (other != null)
            {
                // Equality compares the car name and the JSON of ToHashtable, which holds only the
                // visual upgrades, the suspension offsets and the tournament id. Two recipes for
                // different cars compare unequal, in line with GetHashCode, which is based on the
                // car name.
                return Name == other.Name && ToJson() == other.ToJson();
            }
            return false;
        }

        /// <summary>
        /// Element-wise copy, so the hashtable holds arrays separate from this recipe.
        /// </summary>
        private T[] Copy<T>(T[] src)
        {
            T[] copy = new T[src.Length];
            for (int i = 0; i < src.Length; i++)
            {
                copy[i] = src[i];
            }
            return copy;
        }

        /// <summary>
        /// Holds the upgrade slots, suspension offsets and tournament id; the car name and
        /// performance data are not included.
        /// </summary>
        public Hashtable ToHashtable()
        {
            Hashtable data = new Hashtable();
            data[CAR_VISUAL_UPGRADE_TAG] = Copy(_visualUpgradeHashList);
            data[CAR_VISUAL_UPGRADE_SUSPENSION_OFFSET_TAG] = Copy(_visualUpgradeSuspensionOffset);
            data[CAR_TOURNAMENT_ID_TAG] = TournamentID;
            return data;
        }

        public string ToJson()
        {
            return EB.JSON.Stringify(ToHashtable());
        }

        /// <summary>
        /// Valid only when the car is known, the slot array has exactly one entry per category, the
        /// offsets form a pair, and every slot is -1 or a loaded upgrade hash.
        /// </summary>
        public bool ValidateRecipe()
        {
            if (GetPrefabPath(Name) == null)
            {
                return false;
            }
            if (_visualUpgradeHashList.Length != Enum.GetValues(typeof(VISUAL_UPGRADE_CATEGORY)).Length)
            {
                return false;
            }
            if (_visualUpgradeSuspensionOffset.Length != 2)
            {
                return false;
            }
            foreach (int vuHash in _visualUpgradeHashList)
            {
                if (vuHash == NO_VISUAL_UPGRADE)
                {
                    continue;
                }
                // A 0 is not -1, so it fails here unless some upgrade happens to hash to 0.
                if (GetVisualUpgradeMetaData(vuHash) == null)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Clears slots holding hashes the car marks as non-customizable; an unknown car is logged
        /// and the slots are left as they are.
        /// </summary>
        public void SanitizeRecipe()
        {
            CarMetaData carMetaData = GetCarMetaData(hash);
            if (carMetaData == null)
            {
                EB.Debug.LogError("Didn't find MetaData for hash: " + hash);
            }
            else
            {
                int[] hashList = _visualUpgradeHashList;
                SanitizeVUHashList(ref hashList, carMetaData);
                _visualUpgradeHashList = hashList;
            }
        }

        /// <summary>
        /// Writes -1 into each slot whose hash is on md's non-customizable hash list, editing the
        /// passed array in place; a null md logs once per slot.
        /// </summary>
        public void SanitizeVUHashList(ref int[] visualUpgradeHashList, CarMetaData md)
        {
            for (int i = 0; i < visualUpgradeHashList.Length; i++)
            {
                int vuHash = visualUpgradeHashList[i];
                if (md == null)
                {
                    EB.Debug.LogError("Didn't find md.nonCustomizableVUpgradeHashList for hash: " + hash + " vuHash: " + vuHash);
                }
                else if (md.nonCustomizableVUpgradeHashList.Contains(vuHash))
                {
                    visualUpgradeHashList[i] = NO_VISUAL_UPGRADE;
                }
            }
        }

        /// <summary>
        /// Joins exactly one hash per category in enum order: with SPOILER set to 42 and every
        /// other slot empty, the first five fields are -1, the sixth is 42 and the remaining nine
        /// are -1.
        /// </summary>
        public string GetVisualUpgradeString()
        {
            string result = string.Empty;
            foreach (VISUAL_UPGRADE_CATEGORY category in Enum.GetValues(typeof(VISUAL_UPGRADE_CATEGORY)))
            {
                result = result + _visualUpgradeHashList[(int)category] + "&";
            }
            return result.TrimEnd('&');
        }

        /// <summary>
        /// Writes fields into slots from index 0 onward, and slots past the string's last field
        /// keep their values. A non-number, or more fields than slots, throws and is logged, with
        /// the slots written before it left changed. An empty string does nothing.
        /// </summary>
        public void SetVisualUpgradeFromVUString(string vuString)
        {
            if (string.IsNullOrEmpty(vuString))
            {
                return;
            }
            string[] hashes = vuString.Split('&');
            try
            {
                for (int i = 0; i < hashes.Length; i++)
                {
                    _visualUpgradeHashList[i] = Convert.ToInt32(hashes[i]);
                }
            }
            catch
            {
                EB.Debug.LogError("Invalid visual upgrade used - vuString: " + vuString);
            }
        }

        /// <summary>
        /// Stores the upgrade's hash in the slot of the given category, which need not be the
        /// upgrade's own category.
        /// </summary>
        public void SetVisualUpgrade(VISUAL_UPGRADE_CATEGORY category, VisualUpgradeMetaData info)
        {
            _visualUpgradeHashList[(int)category] = info.Hash;
        }

        /// <summary>
        /// Uses the upgrade's own category ordinal as the slot.
        /// </summary>
        public void SetVisualUpgrade(VisualUpgradeMetaData info)
        {
            _visualUpgradeHashList[info.visualUpgradeCategory] = info.Hash;
        }

        public void SetVisualUpgradeFromVUArray(ArrayList visualUpgradeArray)
        {
            // GetIntArray's result replaces the whole array, so the -1 defaults set in the
            // constructor are replaced. If the source is shorter than the category count, it is
            // padded with NO_VISUAL_UPGRADE (for example 3 hashes become 15 slots, the last 12
            // holding -1). A longer array is kept as it is.
            _visualUpgradeHashList = EB.Util.GetIntArray(visualUpgradeArray);
            int categoryCount = Enum.GetValues(typeof(VISUAL_UPGRADE_CATEGORY)).Length;
            if (_visualUpgradeHashList.Length < categoryCount)
            {
                int[] hashList = new int[categoryCount];
                for (int i = 0; i < categoryCount; i++)
                {
                    hashList[i] = NO_VISUAL_UPGRADE;
                }
                Array.Copy(_visualUpgradeHashList, hashList, Mathf.Min(hashList.Length, _visualUpgradeHashList.Length));
                _visualUpgradeHashList = hashList;
            }
        }

        /// <summary>
        /// Marks the slot empty with NO_VISUAL_UPGRADE.
        /// </summary>
        public void RemoveVisualUpgrade(VISUAL_UPGRADE_CATEGORY category)
        {
            _visualUpgradeHashList[(int)category] = NO_VISUAL_UPGRADE;
        }

        public int GetVisualUpgradeHash(VISUAL_UPGRADE_CATEGORY category)
        {
            return _visualUpgradeHashList[(int)category];
        }

        /// <summary>
        /// Ignored unless the offsets array is a pair; index 0 holds height and index 1 angle.
        /// </summary>
        public void SetSuspensionOffset(float heightOffset, float angleOffset)
        {
            if (_visualUpgradeSuspensionOffset.Length != 2)
            {
                return;
            }
            _visualUpgradeSuspensionOffset[0] = heightOffset;
            _visualUpgradeSuspensionOffset[1] = angleOffset;
        }

        /// <summary>
        /// Logs and returns 0 when the offsets array is not a pair.
        /// </summary>
        public float SuspensionHeightOffset
        {
            get
            {
                if (_visualUpgradeSuspensionOffset.Length != 2)
                {
                    EB.Debug.LogError("Recipe._visualUpgradeSuspensionOffset must contain 2 values - Current length: " + _visualUpgradeSuspensionOffset.Length);
                    return 0f;
                }
                return _visualUpgradeSuspensionOffset[0];
            }
        }

        /// <summary>
        /// Same pair check as SuspensionHeightOffset, returning index 1.
        /// </summary>
        public float SuspensionAngleOffset
        {
            get
            {
                if (_visualUpgradeSuspensionOffset.Length != 2)
                {
                    EB.Debug.LogError("Recipe._visualUpgradeSuspensionOffset must contain 2 values - Current length: " + _visualUpgradeSuspensionOffset.Length);
                    return 0f;
                }
                return _visualUpgradeSuspensionOffset[1];
            }
        }

        /// <summary>
        /// Starts from a default recipe and copies this one into it, so the clone's arrays are
        /// separate but its performance data object is shared.
        /// </summary>
        public Recipe Clone()
        {
            Recipe clone = new Recipe();
            clone.CopyFrom(this);
            return clone;
        }

        public void UpdatePerformanceUpgradeData(UpgradeAttributeData performanceUpgradeAttributeData)
        {
            PerformanceUpgradeAttributeData = performanceUpgradeAttributeData;
        }

        /// <summary>
        /// Copies as many slots as this recipe's own arrays hold, so the source must have at least
        /// that many. The performance data reference and the car identity struct, cached hash
        /// included, are taken over as they are.
        /// </summary>
        public void CopyFrom(Recipe src)
        {
            Array.Copy(src._visualUpgradeHashList, _visualUpgradeHashList, _visualUpgradeHashList.Length);
            Array.Copy(src._visualUpgradeSuspensionOffset, _visualUpgradeSuspensionOffset, _visualUpgradeSuspensionOffset.Length);
            PerformanceUpgradeAttributeData = src.PerformanceUpgradeAttributeData;
            _carPrefabInfo = src._carPrefabInfo;
        }
    }
}
