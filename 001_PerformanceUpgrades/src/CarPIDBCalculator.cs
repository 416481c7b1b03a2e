/*
 * Runs a batch of simulated test races for the cars named on the command line, or for every car in
 * CarDB when none are named. Start keeps this object alive across scene loads, reads the car list
 * and builds the metadata list. Update then sets debug options and loads the main scene once the
 * intro is done. GetNextCarList hands out recipes in batches, InitializeCars collects each spawned
 * car's components and StartMovingCars launches them. FixedUpdate then polls each car's distance
 * and race time until it reports reaching the distance.
 */
using System.Collections.Generic;
using UnityEngine;

public class CarPIDBCalculator : MonoBehaviour
{
    private const float DRAG_DISTANCE = 402.336f;

    public static CarPIDBCalculator Instance { get; private set; }

    public int _saveToFileFrequency = 4;
    /// <summary>
    /// Upper bound on how many recipes one GetNextCarList call returns.
    /// </summary>
    public int _totalCarsToLoad = 50;

    private class CarComponents
    {
        public CarEngine carEngine;
        public PlayerController playerController;
        public CarController carController;
        public bool reachedDistance;
        public string carName = string.Empty;
    }

    private bool _sceneLoaded;

    private int _currentCarIndex;
    private int _currentUpgradeIndex;
    private int _totalCarsReachedDistance;
    private int _totalRaceRunsBeforeSave;

    private string[] _carList;
    private List<CarDB.CarMetaData> _carMetadataList;
    private List<string> _engineUpgradeCombinationList;
    private List<CarComponents> _carComponentList = new List<CarComponents>();

    void Start()
    {
        // Keeps this object, its Instance and its progress counters alive through the scene switch
        // done by LoadMainScene.
        Object.DontDestroyOnLoad(this.gameObject);
        Instance = this;
        CarDB.Initialize();
        // Must run before Initialize, which reads the _carList this fills.
        RetrieveCarListFromArgs();
        Initialize(null);
    }

    void RetrieveCarListFromArgs()
    {
        string[] arg = System.Environment.GetCommandLineArgs();
        for (int i = 0; i < arg.Length; i++)
        {
            // The flag is matched case-insensitively and takes the next argument, so "-cars a,b"
            // gives ["a","b"]. A missing or empty value leaves _carList null.
            if (arg[i].ToLower().Equals("-cars") && i + 1 < arg.Length && !string.IsNullOrEmpty(arg[i + 1]))
            {
                _carList = arg[i + 1].Split(new char[] { ',' });
                break;
            }
        }
    }

    void Initialize(string[] carList)
    {
        _carMetadataList = new List<CarDB.CarMetaData>();
        // Unknown names are logged and dropped. With no -cars argument, the full list from CarDB
        // is used.
        if (_carList != null)
        {
            for (int i = 0; i < _carList.Length; i++)
            {
                CarDB.CarMetaData data = CarDB.GetCarMetaData(_carList[i]);
                if (data != null)
                {
                    _carMetadataList.Add(data);
                }
                else
                {
                    Debug.LogWarning("using invalid carName: " + _carList[i]);
                }
            }
        }
        else
        {
            _carMetadataList = CarDB.GetCarMetaDataList();
        }

        _engineUpgradeCombinationList = new List<string>();

        int layerMask = LayerMask.NameToLayer("vehicle");
        // Turns off collisions between objects on the vehicle layer, so cars spawned together do
        // not hit each other.
        Physics.IgnoreLayerCollision(layerMask, layerMask, true);
    }

    public List<CarDB.Recipe> GetNextCarList()
    {
        // Once every car has been consumed, callers get an empty list rather than null.
        if (_currentCarIndex >= _carMetadataList.Count)
        {
            return new List<CarDB.Recipe>();
        }

        if (_engineUpgradeCombinationList.Count == 0)
        {
            UpdateEngineUpgradeList(_carMetadataList[_currentCarIndex].name);
        }

        List<CarDB.Recipe> recipes = new List<CarDB.Recipe>();
        // Each pass adds one recipe and advances the upgrade index. Running past the end of the
        // combination list moves on to the next car and rebuilds its list. For example, with 3
        // combinations and a batch of 50, car 0 gives 3 recipes, car 1 the next 3, and so on. The
        // loop stops early after the last car.
        for (int i = 0; i < _totalCarsToLoad; i++)
        {
            CarDB.Recipe r = CarDB.GetRecipe(_carMetadataList[_currentCarIndex].name);

            recipes.Add(r);
            ++_currentUpgradeIndex;
            if (_currentUpgradeIndex >= _engineUpgradeCombinationList.Count)
            {
                _currentUpgradeIndex = 0;

                ++_currentCarIndex;
                if (_currentCarIndex >= _carMetadataList.Count)
                {
                    break;
                }
                else
                {
                    UpdateEngineUpgradeList(_carMetadataList[_currentCarIndex].name);
                }
            }
        }
        return recipes;
    }

    void UpdateEngineUpgradeList(string carName)
    {
        Object prefab = EB.Assets.Load<Object>(CarDB.GetPrefabPath(carName));
        GameObject gameCar = Object.Instantiate(prefab) as GameObject;

        Object.Destroy(gameCar);
    }

    void Update()
    {
        // The _sceneLoaded latch makes this setup run only once, and only after the intro has
        // finished.
        if (_sceneLoaded == false && Setup.Instance && Setup.Instance.introDone)
        {
            _sceneLoaded = true;
            DebugSettings.InQmileSimulationMode = true;
			DebugSettings.SkipCountdown = true;
			DebugSettings.SceneCameraFollower = DebugSettings.SCENE_CAMERA_FOLLOWER.PLAYER_TOP;
			DebugSettings.JumpToRaceId = "ff7_test_straight";
			DebugSettings.EngineInfo = DebugSettings.ENGINE_INFO.NONE;

            Setup.Instance.introDone = true;
            Setup.Instance.LoadMainScene();
        }
    }

    void FixedUpdate()
    {
        for (int i = 0; i < _carComponentList.Count; ++i)
        {
            // The flag latches, so once a car reports reaching the distance it is no longer
            // polled.
            if (_carComponentList[i].reachedDistance == false)
            {
                _carComponentList[i].reachedDistance = ReportDragDistanceTravelled(_carComponentList[i].carController.DistanceTravelled, _carComponentList[i].playerController.TotalRaceTime, _carComponentList[i].carEngine.gameObject, _carComponentList[i].carName, _carComponentList[i].carEngine.EngineSpeed);
            }
        }
    }

    public void InitializeCars(List<GameObject> carGameObjList)
    {
        // A new batch replaces any cars tracked from the previous one.
        _carComponentList.Clear();
        for (int i = 0; i < carGameObjList.Count; ++i)
        {
            CarComponents carComponent = new CarComponents();

            carComponent.playerController = carGameObjList[i].GetComponent<PlayerController>();
            carComponent.carEngine = carGameObjList[i].GetComponent<CarEngine>();
            carComponent.carController = carGameObjList[i].GetComponent<CarController>();
            carComponent.reachedDistance = false;
            // The name is cut at "(Clone)", so "Foo(Clone)" becomes "Foo". For a name without it,
            // IndexOf returns -1 and Substring throws.
            carComponent.carName = carGameObjList[i].name.Substring(0, carGameObjList[i].name.IndexOf("(Clone)"));
            _carComponentList.Add(carComponent);
        }
    }

    /// <summary>
    /// Expects InitializeCars to have run first; only the cars in that batch are started.
    /// </summary>
    public void StartMovingCars()
    {
        RaceManager.Instance.DebugSetupSceneCameraViewer();
        for (int i = 0; i < _carComponentList.Count; ++i)
        {
            _carComponentList[i].carEngine.StartMoving(2f);
            _carComponentList[i].playerController.RaceState = RaceManager.RACE_STATE.STARTED;
            _carComponentList[i].carEngine.ToggleEngineOn(true);
        }
    }

    public bool ReportDragDistanceTravelled(float travelledDistance, float time, GameObject carGameObject, string carName, float speed)
    {
        return false;
    }

    bool RestartIfNoRigidbodyFound()
    {
        return false;
    }

    void RecordData(string carPrefabName, string engineUpgradeString, float qmileTime)
    {
    }

    void StoreDataOnFile()
    {
    }

    void RestartRace()
    {
    }

    public void GetProgress(ref string status, ref float progress)
    {
        status = "IMPLEMENT ME";
        progress = 0.5f;
    }

    public static T[] FindAllObjectsOfType<T>(string folder) where T : Component
    {
        List<T> list = new List<T>();

        return list.ToArray();
    }
}
