using System.Collections;
using System.Collections.Generic;
using EB.Sequence.Runtime;
using UnityEngine;

/// <summary>
/// The race scene events: what the race level's sequences did. The race level is built from its
/// view file ("Tracks/" + the race's scene name), the two cars are spawned at its locators, and the
/// race is run and left with RaceManager's own steps.
/// </summary>
public partial class Setup
{
    /// <summary>
    /// The race level and its car locators (top-level objects, as in the race scene) while a race
    /// is loaded. The cars are spawned under the locators and go with them.
    /// </summary>
    readonly List<GameObject> _raceObjects = new List<GameObject>();

    public Setup()
    {
        _sceneEvents.Add("OnLoadRaceTrack", OnLoadRaceTrack);
        _sceneEvents.Add("OnExitRace", OnExitRace);
        _sceneEvents.Add("OnCountdownStart", OnCountdownStart);
        _sceneEvents.Add("OnStartRace", OnStartRace);
        _sceneEvents.Add("PlayerFinishedRace", OnCarFinishedRace);
        _sceneEvents.Add("AIFinishedRace", OnCarFinishedRace);
        _sceneEvents.Add("OnPlayerWon", OnRaceResult);
        _sceneEvents.Add("OnPlayerLost", OnRaceResult);
        _sceneEvents.Add("OnGenericCountdownStarted", OnCountdown);
        _sceneEvents.Add("PlayerWonRaceAndResultsReported", OnResultsReported);
        _sceneEvents.Add("PlayerLostRaceAndResultsReported", OnResultsReported);
        _sceneEvents.Add("OnPlayerCarReset", OnPlayerCarReset);
    }

    // RaceManager.LoadRace (or a reload from the results): the race level comes up with both cars.
    void OnLoadRaceTrack(GameObject target, object data)
    {
        StartCoroutine(LoadRaceTrack());
    }

    IEnumerator LoadRaceTrack()
    {
        IsInFE = false;
        UnloadRaceLevel();
        WindowManager.Instance.CloseAll();
        LoadingScreenManager.Instance.ShowLoadingScreen(LoadingSceneReason, LoadingScreenManager.LoadingContext.RACE);
        // The level left behind goes at the end of this frame, before the new one wakes and looks up its spline.
        yield return null;

        RaceManager raceManager = RaceManager.Instance;
        raceManager.ResetReferences(null);
        RaceDB.RaceData raceData = RaceDB.GetRaceData(Profile.Instance.CurrentRaceId);
        GameObject level = LoadRaceLevel(raceData.SceneName);
        _raceObjects.Add(level);
        // A car's root is its locator, whose tag tells the player's car from the opponent's.
        AddLocator(level, "LOCATOR_PLAYER");
        AddLocator(level, "OPPONENT_LOCATOR");
        // The level's Awake and Start run before the track is set up.
        yield return null;

        TrackGenerator track = TrackGenerator.Instance;
        yield return StartCoroutine(track.AddTrackPieceComponentCulling());
        track.SetFinishSplineTime();
        track.InitializeLaneLockList();
        track.LevelFinishedLoading = true;

        raceManager.GameState = RaceManager.GAME_STATE.IN_RACE;
        raceManager.CameraManager = level.GetComponentInChildren<GameplayCameraManager>();
        // The race's data comes first: the cars are set up from it.
        raceManager.InitializeRace();
        track.Spline.NormalizeSplinesAsync();

        EB.Sequence.Component levelSequences = level.GetComponent<EB.Sequence.Component>();
        yield return StartCoroutine(SpawnCar(levelSequences, 0, "LOCATOR_PLAYER"));
        yield return StartCoroutine(SpawnCar(levelSequences, 1, "OPPONENT_LOCATOR"));
        raceManager.CameraManager.SetTarget(raceManager.PlayerAnimNode, false);
        raceManager.LocalPlayerCarEngine.OnShiftUp += isAI => LogShift(raceManager.LocalPlayerCarEngine);
        raceManager.OpponentCarEngine.OnShiftUp += isAI => LogShift(raceManager.OpponentCarEngine);

        raceManager.RunPostInitialize();
        if (raceData.TrafficLevel != TrafficManager.TrafficLevel.NONE && track._trafficManager != null)
        {
            if (GameplayTuning.Instance.TRAFFIC_PARAMETERS == null || GameplayTuning.Instance.TRAFFIC_PARAMETERS.Length == 0)
            {
                GameplayTuning.Instance.TRAFFIC_PARAMETERS = TrafficParameters();
            }
            PaintTrafficCars(track._trafficManager);
            track._trafficManager._playerAiDriver = raceManager.LocalAiDriver;
            track._trafficManager.InitializeTraffic(false, true);
        }

        LoadingScreenManager.Instance.HideLoadingScreen(LoadingSceneReason);
        WindowManager.Instance.Open(FastWindowLayer.Screen, "HudUI");
    }

    /// <summary>
    /// The traffic table that the scene's GameplayTuning held in its inspector (the server's tuning sets no
    /// tables): one row for each TrafficManager.TrafficLevel, more cars the heavier the traffic, the gaps
    /// between them as the row's defaults.
    /// </summary>
    static GameplayTuning.TrafficParameters[] TrafficParameters()
    {
        int[] cars = { 0, 5, 8, 12, 16 };
        GameplayTuning.TrafficParameters[] rows = new GameplayTuning.TrafficParameters[cars.Length];
        for (int i = 0; i < rows.Length; i++)
        {
            rows[i] = new GameplayTuning.TrafficParameters { NUMBER_OF_TRAFFIC_CARS = cars[i] };
        }
        return rows;
    }

    /// <summary>
    /// Gives the level's traffic cars (both the plain and the "_skinned" asset) the art that their prefabs held
    /// and a view does not list: a material on each renderer, which the car copies, fades and recolours, and
    /// the body's one colour (AiTrafficVehicle.VehicleMaterials), which a car takes each time it is reset.
    /// </summary>
    static void PaintTrafficCars(TrafficManager trafficManager)
    {
        foreach (string path in trafficManager.AiTrafficVehiclePrefabs)
        {
            foreach (string variant in new[] { path, path + trafficManager.TRAFFIC_CAR_SKINNED_POSTFIX })
            {
                AiTrafficVehicle car = Resources.Load<AiTrafficVehicle>(variant);
                if (car == null || car.VehicleMaterials.Length > 0)
                {
                    continue;
                }
                foreach (Renderer renderer in car.GetComponentsInChildren<Renderer>(true))
                {
                    renderer.sharedMaterial = new Material(Shader.Find("FENNEBEX/Vehicle/TrafficOpaque")) { name = renderer.name };
                }
                car.VehicleMaterials = new[] { new AiTrafficVehicle.VehicleMaterial { _material = car.BodyMesh.sharedMaterial, _debrisColor = Color.gray } };
            }
        }
    }

    void AddLocator(GameObject level, string name)
    {
        GameObject locator = EB.Util.GetObjectExactMatch(level, name);
        locator.transform.parent = null;
        _raceObjects.Add(locator);
    }

    /// <summary>
    /// A new copy of the race level as the scene held it. Its view gives each AiSpline's nodes and lanes
    /// (the "Lane" objects below it, at their sideways offsets); the lane splines, which the editor baked
    /// into the scene, are built from them with the spline's own FixSpline.
    /// </summary>
    public static GameObject LoadRaceLevel(string sceneName)
    {
        GameObject asset = (GameObject)Resources.Load("Tracks/" + sceneName);
        foreach (AiSpline spline in asset.GetComponentsInChildren<AiSpline>(true))
        {
            if (spline.Lanes != null && spline.Lanes.Length > 0)
            {
                continue;
            }
            List<AiSpline.Lane> lanes = new List<AiSpline.Lane>();
            foreach (Transform child in spline.transform)
            {
                if (child.name == "Lane")
                {
                    lanes.Add(new AiSpline.Lane { Offset = child.localPosition.x, ParentAiSpline = spline });
                }
            }
            spline.MainLane = new AiSpline.Lane { ParentAiSpline = spline };
            spline.Lanes = lanes.ToArray();
        }
        GameObject level = (GameObject)Instantiate(asset);
        foreach (AiSpline spline in level.GetComponentsInChildren<AiSpline>(true))
        {
            spline.FixSpline();
        }
        // The finish line's boxes (its own and its "Collider" child's) are triggers across the road, as in the scene.
        foreach (FinishLine finishLine in level.GetComponentsInChildren<FinishLine>(true))
        {
            foreach (BoxCollider box in finishLine.GetComponentsInChildren<BoxCollider>(true))
            {
                box.isTrigger = true;
                box.size = new Vector3(30f, 10f, 1f);
            }
        }
        return level;
    }

    // One car, as the level's "Spawn Car" action did: playerType 0 is the local player, 1 the AI.
    IEnumerator SpawnCar(EB.Sequence.Component levelSequences, int playerType, string locatorTarget)
    {
        bool finished = false;
        SequenceAction_SpawnCar spawn = new SequenceAction_SpawnCar();
        spawn.Parent = levelSequences;
        spawn._playerType = playerType;
        spawn.locatorTarget = locatorTarget;
        spawn.Finished.Connect(() => finished = true);
        spawn.Spawn();
        while (!finished)
        {
            yield return null;
        }
    }

    // The HUD's start button: the gas pedal comes up, and its first press starts the countdown.
    void OnCountdownStart(GameObject target, object data)
    {
        RaceManager.Instance.HudUI.EnableGasPedal();
    }

    // The scene's sounds and effects for the race's moments; here, a line in the log each.
    void OnCountdown(GameObject target, object data)
    {
        EB.Debug.Log("Race: countdown 3, 2, 1 ...");
    }

    static void LogShift(CarEngine engine)
    {
        EB.Debug.Log("Race: " + engine.transform.root.name + " shifts up to gear " + engine.Gear + " at " + Mathf.RoundToInt(engine.EngineSpeed * PlayerController.METER_PER_SEC_TO_KMH) + " km/h, " + Mathf.RoundToInt(engine.RPM) + " rpm, " + Mathf.RoundToInt(Vector3.Distance(engine.transform.root.position, engine.transform.position)) + " m from the start");
    }

    void OnResultsReported(GameObject target, object data)
    {
        RaceDBSparxAPI.RaceRewards rewards = RaceManager.Instance.LastRaceRewards;
        EB.Debug.Log("Race: rewards from the server: xp " + rewards.xp + ", upgrade points " + rewards.upgradePoints + ", soft currency " + rewards.softCurrency + ", hard currency " + rewards.hardCurrency);
    }

    // The player's car crashed and is held (target is its driver's object): after the reset shot, the car goes
    // back on its lane and the camera follows it again. The wait goes with the car.
    void OnPlayerCarReset(GameObject target, object data)
    {
        CollisionControlledAiDriver driver = target.GetComponent<CollisionControlledAiDriver>();
        driver.StartCoroutine(ResetPlayerCar(driver));
    }

    static IEnumerator ResetPlayerCar(CollisionControlledAiDriver driver)
    {
        yield return new WaitForSeconds(1f);
        driver.ForceResetCar();
        RaceManager.Instance.CameraManager.OnReturnControl(true);
    }

    // The HUD's countdown is over.
    void OnStartRace(GameObject target, object data)
    {
        EB.Debug.Log("Race: GO");
        RaceManager.Instance.StartRace();
    }

    // A car crossed the finish line; target is its engine object.
    void OnCarFinishedRace(GameObject target, object data)
    {
        EB.Debug.Log("Race: " + target.transform.root.name + " crosses the finish line at " + Mathf.RoundToInt(target.GetComponent<CarEngine>().EngineSpeed * PlayerController.METER_PER_SEC_TO_KMH) + " km/h");
        RaceManager.Instance.EndRace(target);
    }

    // The player's race is over: the results, which wait for the server's report themselves.
    void OnRaceResult(GameObject target, object data)
    {
        WindowManager.Instance.Open(FastWindowLayer.Screen, "Results_Screen");
    }

    // RaceManager.QuitRace: the race level goes, then the garage, or the race again.
    void OnExitRace(GameObject target, object data)
    {
        if (LoadingSceneType == LOADING_SCENE_TYPE.RACE)
        {
            StartCoroutine(LoadRaceTrack());
            return;
        }
        UnloadRaceLevel();
        IsInFE = true;
        WindowManager.Instance.CloseAll();
        WindowManager.Instance.Open(FastWindowLayer.Screen, "Garage_Screen");
    }

    // The level goes with what its managers made outside it, tagged "SceneData" (the traffic cars' parent, the
    // police blockade's).
    void UnloadRaceLevel()
    {
        // The cars' locators go before the level they stand on: a drift driver lets go of the level's TouchController.
        _raceObjects.Reverse();
        foreach (GameObject raceObject in _raceObjects)
        {
            Destroy(raceObject);
        }
        _raceObjects.Clear();
        foreach (GameObject sceneData in GameObject.FindGameObjectsWithTag("SceneData"))
        {
            Destroy(sceneData);
        }
    }
}
