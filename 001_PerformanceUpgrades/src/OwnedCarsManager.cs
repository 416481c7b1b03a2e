using System.Collections;
using System.Collections.Generic;
using EB.Sparx;
using PerformanceUpgrades;

/// <summary>
/// The player's garage as the server keeps it: the owned cars (their records come with the login
/// data and with the server's pushes), the car and part slots, saving a car (a new car gets its id
/// from the server) and the condition a race leaves a car in.
/// </summary>
public partial class OwnedCarsManager : SubSystem
{
    private const int API_VERSION = 1;

    // The record's keys as the server sends and takes them; "r" and "pu" are read by CarDB.Recipe.
    private const string CAR_ID_KEY = "carId";
    private const string RECIPE_KEY = "r";
    private const string PI_KEY = "pi";
    private const string CONDITION_KEY = "cond";
    private const string VU_INVENTORY_KEY = "vuInv";
    private const string PARTS_KEY = "parts";
    private const string BUSY_UNTIL_KEY = "busyUntil";

    /// <summary>
    /// A car's condition: races wear it down from its total, and a car at 0 can't race.
    /// </summary>
    public class CarCondition
    {
        public int currentCondition;
        public int totalCarCondition;

        public CarCondition(Hashtable data)
        {
            currentCondition = EB.Dot.Integer("cur", data, 0);
            totalCarCondition = EB.Dot.Integer("tot", data, 0);
        }

        public int conditionPercentage
        {
            get { return totalCarCondition > 0 ? currentCondition * 100 / totalCarCondition : 0; }
        }
    }

    public class CarRecord
    {
        public string carId;
        public CarDB.Recipe recipe;
        public int pi;
        public CarCondition condition;
        // The visual upgrades bought for this car (hashes).
        public List<int> vuInventory = new List<int>();
        // The car's stock visual upgrades, one slot per CarDB.VISUAL_UPGRADE_CATEGORY.
        public int[] _defaultVisualUpgradeHashList;

        // Installed performance parts by category tag (PerformanceUpgradeManager.UPGRADE_CATEGORY_TAGS).
        private Hashtable _parts = new Hashtable();
        // Until when (EB.Time) the car is busy, e.g. with a mechanic.
        private int _busyUntil;

        /// <summary>A car not yet saved: set its recipe and SaveCar it.</summary>
        public CarRecord()
        {
        }

        public CarRecord(Hashtable data)
        {
            carId = EB.Dot.String(CAR_ID_KEY, data, string.Empty);
            recipe = new CarDB.Recipe(data);
            pi = EB.Dot.Integer(PI_KEY, data, 0);
            condition = new CarCondition(EB.Dot.Object(CONDITION_KEY, data, new Hashtable()));
            foreach (object hash in EB.Dot.Array(VU_INVENTORY_KEY, data, new ArrayList()))
            {
                vuInventory.Add(System.Convert.ToInt32(hash));
            }
            _parts = EB.Dot.Object(PARTS_KEY, data, new Hashtable());
            _busyUntil = EB.Dot.Integer(BUSY_UNTIL_KEY, data, 0);
            _defaultVisualUpgradeHashList = CarDB.GetRecipe(recipe.Name)._visualUpgradeHashList;
        }

        public bool IsAvailable
        {
            get { return UnavailableDuration == 0; }
        }

        /// <summary>Seconds until the car is available again, 0 when it is.</summary>
        public int UnavailableDuration
        {
            get { return System.Math.Max(0, _busyUntil - EB.Time.Now); }
        }

        /// <summary>A car can be salvaged when it isn't busy and the player keeps another car.</summary>
        public bool IsSalvagable
        {
            get { return IsAvailable && Instance != null && Instance.OwnedCars.Count > 1; }
        }

        /// <summary>The name of the part installed in the category, empty for the stock part.</summary>
        public string GetUpgradePart(PerformanceUpgradeManager.UPGRADE_CATEGORY category)
        {
            return EB.Dot.String(PerformanceUpgradeManager.UPGRADE_CATEGORY_TAGS[category], _parts, string.Empty);
        }

        /// <summary>What SaveCar sends: the id (none for a new car) and the recipe with the car's name.</summary>
        public Hashtable ToHashtable()
        {
            Hashtable recipeData = recipe.ToHashtable();
            recipeData[CarDB.Recipe.CAR_NAME_TAG] = CarDB.TrimCarNamePrefix(recipe.Name);
            Hashtable data = new Hashtable();
            data[CAR_ID_KEY] = carId;
            data[RECIPE_KEY] = recipeData;
            return data;
        }
    }

    public static OwnedCarsManager Instance { get; private set; }

    public EB.Action<CarRecord> OnCarAdded;
    public EB.Action<CarRecord> OnCarRecordUpdated;
    // A saved car's recipe (and so its upgrades) may have changed.
    public EB.Action OnRecipeUpdate;

    private readonly List<CarRecord> _ownedCars = new List<CarRecord>();

    public List<CarRecord> OwnedCars
    {
        get { return _ownedCars; }
    }

    /// <summary>The ids in the order of OwnedCars.</summary>
    public string[] OwnedCarIds
    {
        get { return _ownedCars.ConvertAll(car => car.carId).ToArray(); }
    }

    /// <summary>The car slots the player has (bought slots included).</summary>
    public int MaxOwnedCars
    {
        get { return (int)Hub.ResourcesManager.GetAmount("maxcars"); }
    }

    /// <summary>The part slots; 0 means parts are not limited.</summary>
    public int MaxOwnedParts
    {
        get { return (int)Hub.ResourcesManager.GetAmount("maxparts"); }
    }

    /// <summary>The performance parts in the inventory, of every class, rank and category.</summary>
    public int NumOwnedParts
    {
        get
        {
            int count = 0;
            foreach (CarDB.CAR_CLASS carClass in System.Enum.GetValues(typeof(CarDB.CAR_CLASS)))
            {
                foreach (PerformanceUpgradeManager.UPGRADE_CATEGORY category in System.Enum.GetValues(typeof(PerformanceUpgradeManager.UPGRADE_CATEGORY)))
                {
                    for (int rank = 1; rank < 4; rank++)
                    {
                        count += Hub.InventoryManager.GetCount(FastUtils.GetUpgradePartInventoryName(carClass, rank, category));
                    }
                }
            }
            return count;
        }
    }

    public override void Initialize(Config config)
    {
        Instance = this;
    }

    public override void Connect()
    {
        _ownedCars.Clear();
        foreach (object car in EB.Dot.Array("cars", Hub.LoginManager.LoginData, new ArrayList()))
        {
            _ownedCars.Add(new CarRecord(car as Hashtable));
        }
        State = SubSystemState.Connected;
    }

    public override void Disconnect(bool isLogout)
    {
        _ownedCars.Clear();
        State = SubSystemState.Disconnected;
    }

    /// <summary>"car-updated" {car} for a car added or changed on the server, "car-removed" {carId}.</summary>
    public override void Async(string message, object payload)
    {
        switch (message.ToLower())
        {
            case "car-updated":
                AddOrUpdateCar(EB.Dot.Object("car", payload, null));
                break;
            case "car-removed":
                RemoveCar(EB.Dot.String(CAR_ID_KEY, payload, string.Empty));
                break;
        }
    }

    public CarRecord GetCar(string carId)
    {
        return _ownedCars.Find(car => car.carId == carId);
    }

    /// <summary>The owned cars of one kind (CarDB hash).</summary>
    public List<CarRecord> GetCars(int hash)
    {
        return _ownedCars.FindAll(car => car.recipe.hash == hash);
    }

    public bool IsFull()
    {
        return _ownedCars.Count >= MaxOwnedCars;
    }

    public bool IsOverfull()
    {
        return _ownedCars.Count > MaxOwnedCars;
    }

    public bool IsPartsOverfull()
    {
        return MaxOwnedParts > 0 && NumOwnedParts > MaxOwnedParts;
    }

    /// <summary>
    /// Saves the car on the server (a new car gets its id and slot there); the record the server
    /// keeps replaces the car's. The callback says whether the server took it.
    /// </summary>
    public void SaveCar(CarRecord record, EB.Action<bool> callback = null)
    {
        Request request = Hub.ApiEndPoint.Post("/cars/save");
        request.AddData("api", API_VERSION);
        request.AddData("car", record.ToHashtable());
        Hub.ApiEndPoint.Service(request, (Response response) =>
        {
            Hashtable car = response.sucessful ? EB.Dot.Object("car", response.result, null) : null;
            if (car == null)
            {
                EB.Debug.LogError("Saving car {0} failed: {1}", record.carId, response.error);
            }
            else
            {
                AddOrUpdateCar(car);
            }
            if (callback != null)
            {
                callback(car != null);
            }
        });
    }

    /// <summary>Takes the server's record of a car: a known car's record is replaced, an unknown car added.</summary>
    public void AddOrUpdateCar(Hashtable carData)
    {
        CarRecord record = new CarRecord(carData);
        int index = _ownedCars.FindIndex(car => car.carId == record.carId);
        if (index < 0)
        {
            _ownedCars.Add(record);
            if (OnCarAdded != null)
            {
                OnCarAdded(record);
            }
            return;
        }

        _ownedCars[index] = record;
        if (OnCarRecordUpdated != null)
        {
            OnCarRecordUpdated(record);
        }
        if (OnRecipeUpdate != null)
        {
            OnRecipeUpdate();
        }
    }

    public void RemoveCar(string carId)
    {
        _ownedCars.RemoveAll(car => car.carId == carId);
    }

    /// <summary>The condition the server reports for a car after a race ({cur, tot}).</summary>
    public void UpdateCarCondition(string carId, Hashtable carCondition)
    {
        CarRecord car = GetCar(carId);
        if (car == null)
        {
            return;
        }
        car.condition = new CarCondition(carCondition);
        if (OnCarRecordUpdated != null)
        {
            OnCarRecordUpdated(car);
        }
    }
}
