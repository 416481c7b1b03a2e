using System;
using System.Collections;
using System.Collections.Generic;
using EB;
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

    public bool IsInFE { get; private set; }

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

    // The game's subsystems, created by the Hub after its own managers.
    static readonly Type[] SubSystems = { typeof(RaceDBManager), typeof(CarTuningManager), typeof(VisualUpgradeTuningManager), typeof(PerformanceUpgrades.PerformanceUpgradeManager), typeof(VisualUpgrades.StyleBonusManager), typeof(RankedRacesManager), typeof(FastSparxTutorialManager), typeof(OwnedCarsManager) };

    readonly Dictionary<string, EB.Action<GameObject, object>> _sceneEvents = new Dictionary<string, EB.Action<GameObject, object>>();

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
        gameObject.AddComponent<GameplayTuning>();
        gameObject.AddComponent<DriftTuning>();
        gameObject.AddComponent<AudioTuning>();
        gameObject.AddComponent<CameraTuning>();
        gameObject.AddComponent<UIAudioManager>();
        gameObject.AddComponent<Tuning>();
        gameObject.AddComponent<UITuning>();
        gameObject.AddComponent<MissionPointHelper>();
        gameObject.AddComponent<InventoryListener>();
        gameObject.AddComponent<LoadingScreenManager>();
        gameObject.AddComponent<Profile>();
        gameObject.AddComponent<PrivateMessageManager>();
        gameObject.AddComponent<RaceManager>();
        // The garage scene's camera.
        GameObject garageCamera = new GameObject("GarageCamera");
        garageCamera.transform.parent = transform;
        garageCamera.AddComponent<Camera>();
        garageCamera.AddComponent<GarageCamera>();

        _sceneEvents.Add("OnSplashScreenClicked", OnSplashScreenClicked);
        _sceneEvents.Add("OnFeGarageStart", OnFeGarageStart);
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

    // The garage scene is up: the player's car stands in it and the camera is in place.
    void OnFeGarageStart(GameObject target, object data)
    {
        WindowManager.Instance.BroadcastToWindows("CameraInGarage");
    }
}
