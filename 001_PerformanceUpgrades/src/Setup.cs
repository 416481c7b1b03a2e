using System;
using System.Collections;
using System.Collections.Generic;
using EB;
using EB.Sequence.Runtime;
using EB.Sparx;
using UnityEngine;

/// <summary>
/// The game's boot object; it lives for the whole run. Awake builds what the boot scene held: the
/// Hub with its subsystems, the WindowManager and the scene-level managers, all on this object so
/// that OnLoggedIn reaches them. Start logs in as a guest, then loads the tuning and opens the
/// front end. It also answers the front-end scene events that the scene's sequences handled.
/// </summary>
public partial class Setup : MonoBehaviour
{
    public enum LOADING_SCENE_TYPE
    {
        GARAGE,
        RACE
    }

    /// <summary>
    /// The environment variable that holds the server's API URL.
    /// </summary>
    public const string ApiUrlSetting = "SPARX_API_URL";

    // The loading screen is up from the start until the garage camera is in place.
    const string LoadingSceneReason = "LoadingScene";

    public static Setup Instance { get; private set; }

    /// <summary>
    /// True once the login is done and the tuning is loaded.
    /// </summary>
    public bool _isReady;

    /// <summary>
    /// True once the start-up intro (the splash) is over; the front end then starts at the main menu.
    /// </summary>
    public bool introDone;

    public bool Restarting { get; set; }

    /// <summary>
    /// True while the front end is up; the garage scene shows only then.
    /// </summary>
    public bool IsInFE
    {
        get { return _garage.activeSelf; }
        private set { _garage.SetActive(value); }
    }

    public bool FirstLoadingScreenDisplayed { get; set; }

    public LOADING_SCENE_TYPE LoadingSceneType { get; set; }

    public static Language Locale
    {
        set { Localizer.Language = value; }
    }

    /// <summary>
    /// The name a player goes by before choosing one.
    /// </summary>
    public string DefaultUserName
    {
        get { return "Guest"; }
    }

    public bool IsDefaultUserName
    {
        get
        {
            User user = Hub.Instance.LoginManager.LocalUser;
            return user == null || !user.HasName || user.Name == DefaultUserName;
        }
    }

    // The game's subsystems, created by the Hub after its own managers and connected in this order:
    // the owned cars are read with the car tuning in place.
    static readonly Type[] SubSystems = { typeof(RaceDBManager), typeof(CarTuningManager), typeof(VisualUpgradeTuningManager), typeof(OwnedCarsManager), typeof(PerformanceUpgrades.PerformanceUpgradeManager), typeof(VisualUpgrades.StyleBonusManager), typeof(RankedRacesManager), typeof(FastSparxTutorialManager), typeof(MatchManager), typeof(UserTitleManager) };

    readonly Dictionary<string, EB.Action<GameObject, object>> _sceneEvents = new Dictionary<string, EB.Action<GameObject, object>>();

    // What the garage scene held: the player's car stands at its locator, GarageCamera moves the
    // scene camera around it, and its sequence component runs the car's spawning.
    GameObject _garage;
    EB.Sequence.Component _garageSequences;
    GameObject _garageCar;
    bool _spawningGarageCar;

    void Awake()
    {
        Instance = this;
        DontDestroyOnLoad(gameObject);

        // The tutorial subsystem hands its data to the TutorialManager when it connects.
        gameObject.AddComponent<TutorialManager>();
        Hub hub = gameObject.AddComponent<Hub>();
        Config config = new Config();
        config.ApiUrl = Environment.GetEnvironmentVariable(ApiUrlSetting);
        config.SubSystems.AddRange(SubSystems);
        hub.Initialize(config);

        gameObject.AddComponent<PerformanceManager>();
        gameObject.AddComponent<WindowManager>();
        gameObject.AddComponent<Tuning>();
        gameObject.AddComponent<GameplayTuning>();
        gameObject.AddComponent<DriftTuning>();
        gameObject.AddComponent<UITuning>();
        gameObject.AddComponent<AudioTuning>();
        gameObject.AddComponent<CameraTuning>();
        gameObject.AddComponent<Profile>();
        gameObject.AddComponent<LoadingScreenManager>();
        gameObject.AddComponent<TexturePoolManager>();
        gameObject.AddComponent<UIAudioManager>();
        gameObject.AddComponent<MissionPointHelper>();
        gameObject.AddComponent<InventoryListener>();
        gameObject.AddComponent<StickerUtils>();
        gameObject.AddComponent<PrivateMessageManager>();
        gameObject.AddComponent<RaceManager>();
        gameObject.AddComponent<DebugMenu>();
        BuildGarage();

        _sceneEvents.Add("OnSplashScreenClicked", OnSplashScreenClicked);
        _sceneEvents.Add("OnFeGarageStart", OnFeGarageStart);
        _sceneEvents.Add("GarageRespawnCar", GarageRespawnCar);
        _sceneEvents.Add("OnFeGachaStart", OnFeGachaStart);
        foreach (KeyValuePair<string, EB.Action<GameObject, object>> sceneEvent in _sceneEvents)
        {
            EB.Sequence.Component.AddListener(sceneEvent.Key, sceneEvent.Value);
        }
    }

    void OnDestroy()
    {
        foreach (KeyValuePair<string, EB.Action<GameObject, object>> sceneEvent in _sceneEvents)
        {
            EB.Sequence.Component.RemoveListener(sceneEvent.Key, sceneEvent.Value);
        }
        if (Instance == this)
        {
            Instance = null;
        }
    }

    IEnumerator Start()
    {
        LoadingScreenManager.Instance.ShowLoadingScreen(LoadingSceneReason, LoadingScreenManager.LoadingContext.SPLASH);
        Hub hub = Hub.Instance;
        hub.Connect();
        List<Type> connecting = new List<Type>(SubSystems);
        bool loggedIn = false;
        while (true)
        {
            if (!loggedIn && hub.LoginManager.State == SubSystemState.Connected)
            {
                loggedIn = true;
                EB.Debug.Log("Setup: logged in as player {0}", hub.LoginManager.LocalUserId.Value);
            }
            foreach (Type type in connecting.ToArray())
            {
                SubSystem subSystem = (SubSystem)typeof(Hub).GetMethod("GetManager").MakeGenericMethod(type).Invoke(hub, null);
                if (subSystem.State == SubSystemState.Connected)
                {
                    connecting.Remove(type);
                    EB.Debug.Log("Setup: {0} connected", type.Name);
                }
            }
            if (hub.State == HubState.Connected)
            {
                break;
            }
            yield return null;
        }

        // A new player's profile names no car yet: they drive the first car they own.
        List<OwnedCarsManager.CarRecord> cars = OwnedCarsManager.Instance.OwnedCars;
        if (OwnedCarsManager.Instance.GetCar(Profile.Instance.ActiveCarId) == null && cars.Count > 0)
        {
            Profile.Instance.SetActiveCarId(cars[0].carId, true);
        }
        BroadcastMessage("OnLoggedIn", SendMessageOptions.DontRequireReceiver);
        foreach (TuningBase tuning in GetComponents<TuningBase>())
        {
            tuning.LoadTuningData();
        }
        _isReady = true;
        LoadMainScene();
    }

    /// <summary>
    /// (Re)starts the front end: all windows close, then the intro opens, or the main menu once the
    /// intro is done.
    /// </summary>
    public void LoadMainScene()
    {
        IsInFE = true;
        WindowManager.Instance.CloseAll();
        WindowManager.Instance.Open(FastWindowLayer.Screen, introDone ? "MainMenu_Screen" : "Splash_Screen");
    }

    public string GetLocalUserName()
    {
        User user = Hub.Instance.LoginManager.LocalUser;
        return user != null && user.HasName ? user.Name : DefaultUserName;
    }

    public string GetLocalUserNameShort()
    {
        return User.ShortNameOf(GetLocalUserName());
    }

    public string GetGarageMainAtlasName()
    {
        return "GarageUiAtlasPrefab";
    }

    /// <summary>
    /// The UI art is not loaded from atlases here, so every atlas counts as loaded.
    /// </summary>
    public void EnsureAtlasLoaded(string atlasName, string group, EB.Action onLoaded)
    {
        onLoaded();
    }

    // The splash is over: on to the main menu.
    void OnSplashScreenClicked(GameObject target, object data)
    {
        introDone = true;
        WindowManager.Instance.Open(FastWindowLayer.Screen, "MainMenu_Screen");
    }

    // Hidden until the front end starts.
    void BuildGarage()
    {
        _garage = new GameObject("Garage");
        _garage.SetActive(false);
        _garageSequences = _garage.AddComponent<EB.Sequence.Component>();
        new GameObject("LOCATOR_PLAYER").transform.parent = _garage.transform;
        GameObject camera = new GameObject("DC");
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        camera.transform.parent = _garage.transform;
        GarageCamera garageCamera = new GameObject("GarageCamera").AddComponent<GarageCamera>();
        garageCamera.transform.parent = _garage.transform;
        // The scene's one visual-upgrades camera preset: entry 0 serves every category without its own.
        garageCamera._visualUpgradeLocations = new[] { new GarageCamera.VisualUpgradeLocation { _fov = 65f } };
    }

    // A garage screen is up: the player's car stands in the garage, then the camera goes in.
    void OnFeGarageStart(GameObject target, object data)
    {
        if (_garageCar != null)
        {
            WindowManager.Instance.BroadcastToWindows("CameraInGarage");
        }
        else if (!_spawningGarageCar)
        {
            SpawnGarageCar(Variable.Null, "CameraInGarage");
        }
    }

    // The active car changed: data names the car to show (a GenericGameEventTarget).
    void GarageRespawnCar(GameObject target, object data)
    {
        Destroy(_garageCar);
        SequenceVariable_GenericObject carId = new SequenceVariable_GenericObject();
        carId.Value = data;
        SpawnGarageCar(carId, "GarageRespawnCarComplete");
    }

    // A reveal starts on the car in the garage: its gravity turns on as it drops onto the reveal stage, which the
    // reveal screen then plays.
    void OnFeGachaStart(GameObject target, object data)
    {
        WindowManager.Instance.BroadcastToWindows("OnGachaToggleRigidBodyGravity");
    }

    // The garage's "Spawn Car" action for the local player (type 0) at the garage locator; the
    // windows hear doneEvent once the car stands (a garage screen that starts meanwhile waits for it).
    void SpawnGarageCar(Variable carId, string doneEvent)
    {
        SequenceAction_SpawnCar spawn = new SequenceAction_SpawnCar();
        spawn.Parent = _garageSequences;
        spawn._playerType = 0;
        spawn.locatorTarget = "LOCATOR_PLAYER";
        spawn._useGarageMaterial = true;
        spawn.PlayerCarId = carId;
        spawn.Spawned = new SequenceVariable_GenericObject();
        spawn.Finished.Connect(delegate
        {
            _spawningGarageCar = false;
            _garageCar = spawn.Spawned.Value as GameObject;
            WindowManager.Instance.BroadcastToWindows(doneEvent);
        });
        _spawningGarageCar = true;
        spawn.Spawn();
    }
}
