/*
 * Loads a car prefab for either the local player or an AI opponent, places it under a named
 * locator, and configures its physics, parts, engine, sound and race registration before firing
 * the Finished trigger. Spawn picks a load-timer title and starts LoadAsync as a coroutine on the
 * parent sequence. LoadAsync first waits on GetPrefab, which chooses a recipe from race data, a
 * ranked opponent, an owned car or the profile, and fills _carRecipe, _carObj, _engineType and
 * _engineCarPartParameter. LoadAsync then reads those fields, calls RepositionCar to move the
 * locator onto the AI spline, and can run StripExtraScriptsAndComponent at the end. Each stage is
 * recorded as a lap of one LoadTimer entry.
 */
using System.Collections;
using UnityEngine;
using EB;
using EB.Sequence;
using EB.Sequence.Runtime;
using Component = UnityEngine.Component;
using PropertyAttribute = EB.Sequence.Runtime.PropertyAttribute;

[MenuItem(Path = "Actions/Spawn Car")]
public class SequenceAction_SpawnCar : EB.Sequence.Runtime.Action
{
	/// <summary>
	/// Mapped onto the int _playerType property. Code below compares against LOCAL_PLAYER in some
	/// places and against AI in others.
	/// </summary>
	enum PlayerType
	{
		LOCAL_PLAYER = 0,
		AI = 1,
	}

	/// <summary>
	/// Set in Spawn before LoadAsync starts, then used as the timer name, as part of the timer key
	/// and as the label of every recorded time.
	/// </summary>
	private string _loadTimerTitle = string.Empty;

	[Property(MapTo = typeof(PlayerType))]
	public int _playerType = (int)PlayerType.AI;

	/// <summary>
	/// Looked up with GameObject.Find. If nothing has this name, an empty object with this name is
	/// created. RepositionCar checks for the name "LOCATOR_PLAYER" when it picks a lane.
	/// </summary>
	[Property]
	public string locatorTarget;

	/// <summary>
	/// X, Y and Z are a world-space offset added to the locator position when the prefab is
	/// instantiated.
	/// </summary>
	[Property]
	public float X;
	[Property]
	public float Y;
	[Property]
	public float Z;

	/// <summary>
	/// When true, forces the garage environment and the garage timer title even while a race id is
	/// set.
	/// </summary>
	[Property]
	public bool _useGarageMaterial = false;

	/// <summary>
	/// Receives the instantiated car, or the unmodified prefab object when the prefab is named
	/// "NullAICar".
	/// </summary>
	[Variable(ExpectedType = typeof(GameObject), Direction = Direction.Out)]
	public Variable Spawned = Variable.Null;

	/// <summary>
	/// Used only when this is a SequenceVariable_GenericObject holding a GenericGameEventTarget
	/// whose _eventObject is a car id string. GetPrefab clears that string after reading it.
	/// </summary>
	[Variable]
	public Variable PlayerCarId = Variable.Null;

	/// <summary>
	/// Makes the player spawn ignore the race's PlayerCar and use PlayerCarId or the profile
	/// instead.
	/// </summary>
	[Property]
	public bool ForceSpawnPlayerCarFromProfile = false;

	[Property]
	public bool StripEverything = false;  // For driver tutorial

	/// <summary>
	/// Invoked on each of the three return paths of LoadAsync: a null prefab, a NullAICar prefab,
	/// and a completed setup.
	/// </summary>
	[Trigger]
	public EB.Sequence.Runtime.Trigger Finished = new EB.Sequence.Runtime.Trigger();

	/// <summary>
	/// These four fields are written by GetPrefab, mostly inside the asset-load callback, and read
	/// by LoadAsync afterwards. _engineType keeps V4 until GetPrefab sets it.
	/// </summary>
	private Object _carObj = null;
	private CarDB.Recipe _carRecipe = null;
	private CarDB.EngineCarPartParameter _engineCarPartParameter = null;
	private CarDB.ENGINE_TYPE _engineType = CarDB.ENGINE_TYPE.V4;

	/// <summary>
	/// The timer title is the current race id unless that id is empty or garage material is
	/// requested. For example, race id "r1" with _useGarageMaterial false gives "r1". Any other
	/// case gives "track_tokyo_garage".
	/// </summary>
	[Entry]
	public virtual void Spawn()
	{
		// SpawnCar manages its own load timer, so the track can change anywhere
		// without having to remember which HUD component is left spawning the car
		_loadTimerTitle = (!string.IsNullOrEmpty(Profile.Instance.CurrentRaceId) && !_useGarageMaterial) ? Profile.Instance.CurrentRaceId : "track_tokyo_garage";

		// The coroutine runs on Parent, so Spawn returns at once. Completion is signalled only
		// through Finished.
		Parent.StartCoroutine(LoadAsync());
	}

	private IEnumerator LoadAsync()
	{
		// The key joins the numeric player type with the title, for example "1" plus the title for
		// AI. This keeps separate timer entries when player and AI spawn for the same track.
		LoadTimer.RecordedTimes loadTimer = LoadTimer.Instance.StartNewTimer(_loadTimerTitle, _playerType.ToString() + _loadTimerTitle, _loadTimerTitle, "Spawning " + ((PlayerType)_playerType).ToString());

        // Waits until GetPrefab has finished its asynchronous load, because everything below reads
        // the fields it fills.
        yield return Parent.StartCoroutine(GetPrefab());

		LoadTimer.Instance.RecordTime(loadTimer, _loadTimerTitle, "load " + _carRecipe.Name);

		CarDB.CarMetaData carMetaData = CarDB.GetCarMetaData(_carRecipe.hash);

		GameObject spawned = null;

		// A failed prefab load ends the action without setting Spawned.
		if (_carObj == null)
		{
			Finished.Invoke();
			yield break;
		}

		// A prefab named "NullAICar" is handed out as-is, with no instantiation or setup.
		if (_carObj.name=="NullAICar")
		{
			Spawned.Value = (GameObject)_carObj;
			Finished.Invoke();
			yield break;
		}
		
		GameObject playerLocator = GameObject.Find(locatorTarget);

		if (playerLocator == null)
		{
			EB.Debug.LogWarning("Could not find car locator --> Creating new locator: " + locatorTarget);
			playerLocator = new GameObject(locatorTarget);
		}

		RaceDB.RaceData raceData = RaceDB.GetRaceData(Profile.Instance.CurrentRaceId);

		// Garage unless a race id is set and garage material is not requested. This is the same
		// test Spawn uses for the timer title.
		CarDB.ENVIRONMENT_TYPE envType;
		envType = CarDB.ENVIRONMENT_TYPE.GARAGE;
		if (!string.IsNullOrEmpty(Profile.Instance.CurrentRaceId) && !_useGarageMaterial)
			envType = CarDB.ENVIRONMENT_TYPE.CITY;

		// Instantiates at the locator position plus the X/Y/Z offset. It is then parented to the
		// locator with an identity local rotation, so moving the locator later moves the car too.
		spawned = Object.Instantiate(_carObj, playerLocator.transform.position + new Vector3(X, Y, Z),
			playerLocator.transform.rotation) as GameObject;
        
        // Keeps the runtime instance from being saved into the scene in the editor.
        spawned.hideFlags = HideFlags.DontSaveInEditor;

		spawned.transform.parent = playerLocator.transform;
		spawned.transform.localRotation = Quaternion.identity;

		CarEngine carEngine = null;
		CarCreator carCreator = null;

		// Removes any CarData from the instance. Object.Destroy takes effect at the end of the
		// frame.
		CarData carData = spawned.GetComponent<CarData>();
		
		if (carData != null)
		{
			Object.Destroy(carData);
		}

		carEngine = spawned.GetComponent<CarEngine>();

		LoadTimer.Instance.RecordTime(loadTimer, _loadTimerTitle, "instantiate and reposition");

		// Line up with the ground
		MeshCollider meshCollider = spawned.GetComponent<MeshCollider>();
		// In the garage, the car is shifted so the centre of its root MeshCollider bounds sits
		// over the locator in X and Z, with Y scaled to 0. For example, a centre at local (0.2,
		// 0.5, -0.3) changes localPosition by (-0.2, 0, 0.3). X and Z are then frozen so the car
		// can only settle vertically.
		if (envType == CarDB.ENVIRONMENT_TYPE.GARAGE)
		{
			Vector3 centerOffset = Vector3.Scale(playerLocator.transform.InverseTransformPoint(meshCollider.bounds.center), new Vector3(1, 0, 1));
			EB.Debug.Log("Center Offset: " + centerOffset);
			spawned.transform.localPosition += -centerOffset;
			spawned.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionZ;
		}
		else if (!string.IsNullOrEmpty(Profile.Instance.CurrentRaceId))
		{
			// City drag, drift, street and street-to-getaway races also freeze rotation about Y,
			// on top of frozen X/Z position.
			if (raceData.RaceType == RaceDB.RACE_TYPE.DRAG ||
				raceData.RaceType == RaceDB.RACE_TYPE.DRIFT ||
				raceData.RaceType == RaceDB.RACE_TYPE.STREET ||
				raceData.RaceType == RaceDB.RACE_TYPE.STREET_TO_GETAWAY)
			{
				spawned.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotationY;
			}
		}

		// The body is made non-kinematic but gravity stays off while parts are built. Gravity is
		// re-enabled after assembly. RepositionCar moves the locator, and the parented car follows
		// it.
		spawned.GetComponent<Rigidbody>().isKinematic = false;
		spawned.GetComponent<Rigidbody>().useGravity = false;
		RepositionCar(playerLocator, envType);

		LoadTimer.Instance.RecordTime(loadTimer, _loadTimerTitle, "Setup physics properties");

		carCreator = spawned.GetComponent<CarCreator>();

		if (carCreator)
		{
			carCreator.Initialize(carMetaData);
			// Extra visual parts are hidden only outside the garage, in non-drag races, on a slow
			// device. AI cars assemble with "kfRest" and the local player with "plCar".
			bool hideCarExtraVisualParts = envType != CarDB.ENVIRONMENT_TYPE.GARAGE && raceData.RaceType != RaceDB.RACE_TYPE.DRAG
									&& PerformanceManager.Instance.SlowDevice;

			// Build Car
			yield return carCreator.AssembleCarFromDB(hideCarExtraVisualParts, _playerType == (int)PlayerType.LOCAL_PLAYER ? "plCar" : "kfRest");
			LoadTimer.Instance.RecordTime(loadTimer, _loadTimerTitle, "Assemble Car Parts");
			// Build VisualUpgrades
			yield return carCreator.BuildVisualUpgrades(_carRecipe, envType, _playerType == (int)PlayerType.AI, null);
			LoadTimer.Instance.RecordTime(loadTimer, _loadTimerTitle, "Assemble VisualUpgrades");
		}
		else
		{
			EB.Debug.LogError("OOOPS - CarCreator does not exist");
		}
		
		spawned.GetComponent<Rigidbody>().useGravity = true;

		// Taking care of Performance Upgrades
		CarPerformanceUpgrade perfComp = spawned.AddComponent<CarPerformanceUpgrade>();

		// Physics is disabled outside the garage for drift races, and for AI cars in PVP or
		// crew-battle races. The same flag is passed for two Initialize arguments.
		bool disablePhysics = (envType != CarDB.ENVIRONMENT_TYPE.GARAGE) &&
								((raceData.RaceType == RaceDB.RACE_TYPE.DRIFT) ||
								((_playerType == (int)PlayerType.AI) &&
									(raceData.RaceCategory == RaceDB.RACE_CATEGORY.PVP || raceData.RaceCategory == RaceDB.RACE_CATEGORY.CREW_BATTLE)
								)
								);


		// The engine's fixed-update mode is requested only for drag races outside the garage.
		bool fixUpdateCarEngine = (envType != CarDB.ENVIRONMENT_TYPE.GARAGE) && (raceData.RaceType == RaceDB.RACE_TYPE.DRAG);
		carEngine.Initialize(envType == CarDB.ENVIRONMENT_TYPE.GARAGE, disablePhysics, disablePhysics, fixUpdateCarEngine, carMetaData);

		// An AI opponent in a PVP or crew-battle race becomes a ghost car and does not rev.
		if ((envType != CarDB.ENVIRONMENT_TYPE.GARAGE) && (_playerType == (int)PlayerType.AI))
		{
			if (raceData.RaceCategory == RaceDB.RACE_CATEGORY.PVP || raceData.RaceCategory == RaceDB.RACE_CATEGORY.CREW_BATTLE)
			{
				carEngine.IsGhostCar = true;
				carEngine.Revving = false;
			}
		}

		carEngine.CarVisuals.Active = true;
		// Engine sound is off in the garage, under the global debug switch, and for AI cars when
		// AI sound is debug-disabled, on slow devices or in PVP or crew-battle races.
		bool disableEngineSound = envType == CarDB.ENVIRONMENT_TYPE.GARAGE || DebugSettings.NoEnginesSound || (_playerType == (int)PlayerType.AI && !DebugSettings.AiEngineSound) || (_playerType == (int)PlayerType.AI && PerformanceManager.Instance.SlowDevice) || (_playerType == (int)PlayerType.AI && (raceData.RaceCategory == RaceDB.RACE_CATEGORY.PVP || raceData.RaceCategory == RaceDB.RACE_CATEGORY.CREW_BATTLE));

		// AI cars always use SAMPLING_24. Other cars cast the PerformanceManager audio rate to the
		// enum.
		CarDB.REV_SAMPLING_TYPE revSamplingType = CarDB.REV_SAMPLING_TYPE.SAMPLING_24;
		if (_playerType != (int)PlayerType.AI)
		{
			revSamplingType = (CarDB.REV_SAMPLING_TYPE)PerformanceManager.Instance.AudioSamplingRate;
		}

		carEngine.SetupPerformanceUpgrades(_carRecipe, _engineType, _engineCarPartParameter, disableEngineSound, revSamplingType);

        carEngine.SetupSuspension(_carRecipe);

		/// Normalize AI
		if (_playerType == (int)PlayerType.AI && raceData.OpponentMaxTorque > 0)
		{
			// Applies the difference to the race's opponent torque cap as a tuning upgrade. For
			// example, a cap of 400 and a current 350 ft-lb passes +50. A cap of 0 or less skips
			// this step.
			carEngine.CarTorque.UpgradeTorque(CarTorque.TORQUE_UPGRADE_TYPE.Tuning, raceData.OpponentMaxTorque - carEngine.CarTorque.MaxTorqueInFtLb);
		}

		// Set before race registration, so Spawned already holds the car while the RaceManager
		// coroutines below run.
		Spawned.Value = spawned;

		LoadTimer.Instance.RecordTime(loadTimer, _loadTimerTitle, "Setup performance upgrades and load engine sound");

		CarReflection carReflection = spawned.AddComponent<CarReflection>();

		/// Create the carproxy for this car
		GameObject model = EB.Util.GetObjectExactMatch(playerLocator, "Model");

		// Either a proxy is generated from the "Model" object, or the Body meshes are made
		// non-readable when a proxy is never needed. In any other case the meshes stay as they
		// are.
		if (PerformanceManager.Instance.ShouldGenerateCarProxy())
		{
			CarProxy.GenerateCarProxy(model, _playerType == (int)PlayerType.AI);
		}
		else if (PerformanceManager.Instance.NeverNeedsCarProxy())
		{
			GameObject body = EB.Util.GetObjectExactMatch(model, "Body");
			if (body != null)
			{
				// Upload the body meshes so they can be released
				MeshFilter[] filters = body.GetComponentsInChildren<MeshFilter>();
				foreach (MeshFilter filter in filters)
				{
					if (filter.sharedMesh == null)
						continue;
					// Set it not readable, releasing the data that lives in memory
					filter.sharedMesh.UploadMeshData(true);
				}
			}
		}

		/// Set the shadow on the wheels

		SOLTALIX.Rendering.ShadowManager.SetTargetObject(_playerType == (int)PlayerType.AI, EB.Util.GetObjectExactMatch(playerLocator, "Wheels"));

		// Garage wheels use the steer and roll angles from Tuning. Anywhere else they are set
		// straight at 0.
		if (envType == CarDB.ENVIRONMENT_TYPE.GARAGE)
		{
			// Garage mode: Straighten wheels
			carEngine.TurnFrontWheels(Tuning.Instance.GarageFLWheelAngle, Tuning.Instance.GarageFRWheelAngle);
			carEngine.RollFrontWheels(Tuning.Instance.GarageFLWheelRollAngle, Tuning.Instance.GarageFRWheelRollAngle);
		}
		else
		{
			carEngine.TurnFrontWheels(0, 0);
			carEngine.RollFrontWheels(0, 0);
		}

		carCreator.SetupForGameplay(_playerType == (int)PlayerType.LOCAL_PLAYER);

		LoadTimer.Instance.RecordTime(loadTimer, _loadTimerTitle, "Setup car for scene and add necessary components");

		// Any type other than AI takes the player branch. It registers the car as the player car,
		// runs race initialisation only outside the garage, then tags it "Player".
		if (_playerType != (int)PlayerType.AI)
		{
			RaceManager.Instance.PlayerCarGameObject = spawned;

			if (envType != CarDB.ENVIRONMENT_TYPE.GARAGE)
			{
				yield return Parent.StartCoroutine(RaceManager.Instance.InitializePlayerCarForRace(carMetaData, StripEverything));
			}


			// The tag goes on the "Collider" child when it exists, otherwise on the CarEngine's
			// game object.
			Transform colliderTransform = spawned.transform.FindChild("Collider");
			if (colliderTransform == null)
			{
				carEngine.gameObject.tag = "Player";
			}
			else
			{
				spawned.transform.FindChild("Collider").tag = "Player";
			}
		}
		else
		{
			// The AI branch marks the rev model as AI, registers the opponent car, initialises it
			// for the race outside the garage, and tags it "AI".
			RevEngineModel revEngineModel = spawned.GetComponent<RevEngineModel>();
			if (revEngineModel != null)
				revEngineModel.isAICar = true;

			RaceManager.Instance.OpponentCarGameObject = spawned;

			if (envType != CarDB.ENVIRONMENT_TYPE.GARAGE)
			{
				yield return Parent.StartCoroutine(RaceManager.Instance.InitializeOpponentCarForRace(carMetaData, StripEverything));
			}

			Transform colliderTransform = spawned.transform.FindChild("Collider");
			if (colliderTransform == null)
			{
				carEngine.gameObject.tag = "AI";
			}
			else
			{
				spawned.transform.FindChild("Collider").tag = "AI";
			}
		}

		LoadTimer.Instance.RecordTime(loadTimer, _loadTimerTitle, "Setup car in raceManager (Add components and car particles)");

		// The local player gets "car_0". Every other type, including AI, gets "car_1".
		if (_playerType == (int)PlayerType.LOCAL_PLAYER)
		{
			spawned.name = "car_0";
		}
		else
		{
			spawned.name = "car_1";
		}

		// Stripping runs after race registration, so the RaceManager setup still sees the full
		// component set.
		if (StripEverything)
		{
			StripExtraScriptsAndComponent(spawned, _playerType == (int)PlayerType.AI);
		}

		spawned.AddComponent<PauseAnimation>();

		Finished.Invoke();
	}

	/// <summary>
	/// Takes a pooled effect while locking the pool manager instance, copies the light's position
	/// and rotation, and parents the effect to parentGameObj. It does nothing when the light is
	/// null or the pool returns no instance.
	/// </summary>
	private void AddLightTrail(GameObject lightGameObj, GameObject parentGameObj, string trailFx)
	{
		/// Add light trail to car tail lights
		if (lightGameObj != null)
		{
			GameObject tmpGO = null;
			FxPoolManager.FxData fxData = null;

			lock (FxPoolManager.Instance)
			{
				fxData = FxPoolManager.Instance.GetFxInstance(trailFx);
			}

			if (fxData != null)
			{
				tmpGO = fxData.Instance;
			}

			if (tmpGO != null)
			{
				tmpGO.transform.position = lightGameObj.transform.position;
				tmpGO.transform.rotation = lightGameObj.transform.rotation;
				tmpGO.transform.parent = parentGameObj.transform;
			}
		}
	}

	/// <summary>
	/// Garage spawns move the locator to the world origin. Otherwise the locator is placed at
	/// distance 0 on the "AiSpline" lane. A drift race puts the player on lane -1. A spline with
	/// more than two lanes uses its configured player or opponent start lane. Otherwise the player
	/// takes lane 1 and the opponent lane 0.
	/// </summary>
	private void RepositionCar(GameObject locator, CarDB.ENVIRONMENT_TYPE envType)
	{
		// IF car is in garage
		if (envType == CarDB.ENVIRONMENT_TYPE.GARAGE)
		{
			locator.transform.position = Vector3.zero;
			return;
		}

		if (locator == null)
		{
			EB.Debug.LogError("[SequenceAction_SpawnCar::RepositionCar] car {0} location is null and can not line up its transform", locator.gameObject.name);
			return;
		}

		EB.Debug.Log("-------Current RaceID: " + Profile.Instance.CurrentRaceId);
		var raceData = RaceDB.GetRaceData(Profile.Instance.CurrentRaceId);

		if (raceData == null)
		{
			EB.Debug.LogWarning("RaceData is null");
			return;
		}

		// Without an "AiSpline" object, the locator keeps its position.
		GameObject splines = GameObject.Find("AiSpline");

		if (splines != null)
		{
			AiSpline aiSpline = splines.GetComponent<AiSpline>();

			int index = 0;
			if (locator.name.Equals("LOCATOR_PLAYER"))
			{
				if (raceData.RaceType == RaceDB.RACE_TYPE.DRIFT)
				{
					index = -1;
				}
				else
				{
					if (aiSpline.Lanes.Length > 2)
                    {
                        index = aiSpline._playerStartLane;
					}
					else
					{
						index = 1;
					}
				}
			}
			else
			{
				if (aiSpline.Lanes.Length > 2)
                {
                    index = aiSpline._opponentStartLane;
				}
				else
				{
					index = 0;
				}
			}

			locator.transform.position = aiSpline.GetPosition(0, index);
			locator.transform.forward = aiSpline.GetForward(0);
			// Keeps only the yaw of the spline direction, so the locator stands level.
			locator.transform.eulerAngles = new Vector3(0, locator.transform.eulerAngles.y, 0);

			// Searches the locator and its children, which include the spawned car, for a
			// MeshCollider to measure.
			MeshCollider localMeshCollider = locator.GetComponentInChildren<MeshCollider>();

			if (localMeshCollider == null)
			{
				EB.Debug.LogWarning("[SequenceAction_SpawnCar::RepositionCar] car {0} component is not setup correctly and can not line up its transform: {1}, {2}",
					locator.gameObject.name,
					localMeshCollider == null,
					aiSpline == null);

				return;
			}

			// Outside drift races, the locator moves backwards along its own Z by half the
			// collider depth. For example, extents.z of 2.1 gives a move of -2.1.
			if (raceData.RaceType != RaceDB.RACE_TYPE.DRIFT)
				locator.transform.Translate(0, 0, -localMeshCollider.bounds.extents.z);
		}
	}

	/// <summary>
	/// For AI, the recipe comes from the ranked opponent in PVP or crew battles when one exists,
	/// otherwise from the race's opponent car. A non-empty debug AICarPath then replaces it, but
	/// the engine type is not recomputed. The fields are set only inside the load callback, so they
	/// stay unset if the callback never runs.
	/// </summary>
	private IEnumerator GetPrefab()
	{
		CarDB.Recipe recipe = new CarDB.Recipe();

		RaceDB.RaceData raceData = RaceDB.GetRaceData(Profile.Instance.CurrentRaceId);
		if (_playerType == (int)PlayerType.AI)
		{
			RaceManager.Instance.IsOnlineOpponent = false;
			if ((raceData.RaceCategory == RaceDB.RACE_CATEGORY.PVP || raceData.RaceCategory == RaceDB.RACE_CATEGORY.CREW_BATTLE) && RankedRacesManager.Instance.Opponent != null)
			{
				EB.Debug.Log("SequenceAction_SpawnCar.GetPrefab(): " + (RankedRacesManager.Instance.Opponent == null ? "RankRacesManager Opponent is null" : RankedRacesManager.Instance.Opponent.carName));
				CarDB.CarMetaData carMetaData = CarDB.GetCarMetaData(RankedRacesManager.Instance.Opponent.carName);
				recipe = CarDB.GetRecipe(carMetaData);
				recipe.SetVisualUpgradeFromVUArray(RankedRacesManager.Instance.Opponent.carVU);
				_engineCarPartParameter = new CarDB.EngineCarPartParameter();
				_engineType = CarDB.GetCarMetaData(recipe.hash).EngineType;
			}
			else
			{
				recipe = CarDB.GetRecipe(raceData.OpponentCar);
				recipe.SetVisualUpgradeFromVUString(raceData.OpponentVisuals); //update to custom design
				_engineCarPartParameter = CarDB.GetEngineCarPartParameter(raceData.GetOpponentUpgradePart(PerformanceUpgrades.PerformanceUpgradeManager.UPGRADE_CATEGORY.TOP_SPEED));
				_engineType = CarDB.GetCarMetaData(recipe.hash).EngineType;
			}

			if (!string.IsNullOrEmpty(DebugSettings.AICarPath))
			{
				EB.Debug.Log("overriding recipe! using " + DebugSettings.AICarPath);
				recipe = CarDB.GetRecipe(DebugSettings.AICarPath);
			}

			RaceManager.Instance.OpponentCarRecipe = recipe;

			// The opponent performance upgrade is applied after the recipe is stored on
			// RaceManager.
			recipe.UpdatePerformanceUpgradeData(raceData.OpponentPerformanceUpgrade);

			yield return FastCachedAssets.LoadAsyncKeepForRestartAsset<Object>(recipe.PrefabPath,
				delegate(Object asset)
				{
					_carRecipe = recipe;
					_carObj = asset;
					///Should be able to free the memory since we instantiate it every race
					EB.Assets.Unload(recipe.PrefabPath);
				}, true);
		}
		else
		{
			// The player car comes from the race definition unless forced off or empty. Otherwise
			// it comes from PlayerCarId's owned-car id. The profile recipe is the fallback.
			if (raceData != null && !ForceSpawnPlayerCarFromProfile && !string.IsNullOrEmpty(raceData.PlayerCar))
			{
				recipe = CarDB.GetRecipe(raceData.PlayerCar);
				recipe.SetVisualUpgradeFromVUString(raceData.PlayerVisuals);
				recipe.UpdatePerformanceUpgradeData(raceData.PlayerPerformanceUpgrade);
				_engineCarPartParameter = new CarDB.EngineCarPartParameter();
				_engineType = CarDB.GetCarMetaData(recipe.hash).EngineType;
			}
			else
			{
				bool useDefaultRecipe = true;
				// This is an exact type match, so subclasses of SequenceVariable_GenericObject
				// fall through to the profile recipe.
				if ((PlayerCarId).GetType() == typeof(SequenceVariable_GenericObject))
				{
					SequenceEvent_GenericGameEvent.GenericGameEventTarget target = (SequenceEvent_GenericGameEvent.GenericGameEventTarget)(PlayerCarId.Value);

					if (target != null && target._eventObject != null)
					{
						string carId = (string)target._eventObject;
						if (!string.IsNullOrEmpty(carId))
						{
							OwnedCarsManager.CarRecord carRecord = OwnedCarsManager.Instance.GetCar(carId);
							if (carRecord != null)
							{
								recipe = carRecord.recipe;
								_engineCarPartParameter = CarDB.GetEngineCarPartParameter(carRecord.GetUpgradePart(PerformanceUpgrades.PerformanceUpgradeManager.UPGRADE_CATEGORY.TOP_SPEED));
								_engineType = CarDB.GetCarMetaData(recipe.hash).EngineType;
								useDefaultRecipe = false;
							}
							// The id is cleared even when no owned car matches, so each id is used
							// once. A later spawn falls back to the profile unless a new id is
							// written.
							target._eventObject = string.Empty;
							PlayerCarId.Value = target;
						}
					}
				}
				if (useDefaultRecipe)
				{
					recipe = Profile.Instance.Recipe;
					_engineCarPartParameter = CarDB.GetEngineCarPartParameter(Profile.Instance.ActiveCarRecord.GetUpgradePart(PerformanceUpgrades.PerformanceUpgradeManager.UPGRADE_CATEGORY.TOP_SPEED));
					_engineType = CarDB.GetCarMetaData(Profile.Instance.Recipe.hash).EngineType;
				}
			}

			RaceManager.Instance.PlayerCarRecipe = recipe;

			yield return FastCachedAssets.LoadAsyncPlayerCarAsset<Object>(recipe.PrefabPath,
				delegate(Object asset)
				{
					_carRecipe = recipe;
					_carObj = asset;
					///Should be able to free the memory since we instantiate it every race
					EB.Assets.Unload(recipe.PrefabPath);
				}, true);
		}

		// This step only logs. LoadAsync handles the null prefab.
		if (_carObj == null)
		{
			UnityEngine.Debug.LogError("Was not able to load car prefab: " + recipe.PrefabPath);
		}
	}

	/// <summary>
	/// Shows or hides the car's "Shadow" child through NGUITools. Nothing happens when no such
	/// child exists.
	/// </summary>
	private void ToggleShadow(GameObject carGameObj, bool visible)
	{
		GameObject shadow = EB.Util.GetObjectExactMatch(carGameObj, "Shadow");
		if (shadow != null)
		{
			NGUITools.SetActive(shadow, visible);
		}
	}

	/// <summary>
	/// Unhooks HeadLight and ContactShadow from the engine and destroys the "CarEngine" and
	/// "WheelColliders" children. It then destroys every root component except the listed types.
	/// The check compares exact types, so subclasses of kept types are destroyed. All destruction
	/// is deferred to the end of the frame.
	/// </summary>
	private void StripExtraScriptsAndComponent(GameObject carGameObj, bool isAI)
	{
		HeadLight headLights = carGameObj.GetComponent<HeadLight>();
		if (headLights != null)
        {
			// Must update carengine to null first.  Otherwise an MissingComponentException will be thrown if the gameobject is destroyed when changing scene
            headLights.UpdateCarEngine(null); 
		}

		ContactShadow contactShadow = carGameObj.GetComponent<ContactShadow>();
		if (contactShadow != null)
        {
			// Must update carengine to null first.  Otherwise an MissingComponentException will be thrown if the gameobject is destroyed when changing scene
			contactShadow.UpdateCarEngine(null); 
		}
		
		Object.Destroy(EB.Util.GetObjectExactMatch(carGameObj, "CarEngine"));
		Object.Destroy(EB.Util.GetObjectExactMatch(carGameObj, "WheelColliders"));

		//Destroy all unneeded components
		Component[] components = carGameObj.GetComponents<Component>();
		for (int i = 0; i < components.Length; i++)
		{
			if ((components[i].GetType() != typeof(Transform)) &&
				(components[i].GetType() != typeof(CarReflection)) &&
				(components[i].GetType() != typeof(HeadLight)) && // Destorying these components does not "null" references to them.  A playback object from the garage can call DisabledHeadlights on a non-existant component
				(components[i].GetType() != typeof(ContactShadow)) && // Destorying these components does not "null" references to them. A playback object from the garage can call Update on a non-existant component
				(components[i].GetType() != typeof(CarController)) &&  // Needed for driver tutorial to play the demo race without an error each frame
				(components[i].GetType() != typeof(CarCreator)))	// Needed by RaceManager to get black wheel model
			{
				Object.Destroy(components[i]);
			}
		}
	}
}
