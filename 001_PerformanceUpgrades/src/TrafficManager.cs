using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Owns the traffic and police cars placed along the track spline: spawning, lane choice, collision
/// particle limits and slowing or disabling traffic.
/// </summary>
public class TrafficManager : MonoBehaviour
{
    public enum TrafficLevel
    {
        NONE,
        LIGHT,
        MEDIUM,
        HEAVY,
        GRIDLOCK
    };
	
	[HideInInspector]
	public AiDriver _playerAiDriver = null;

    private AiDriver _opponentAiDriver;
	
	public TrafficLevel _trafficLevel = TrafficLevel.LIGHT;
	
	public AiTrafficVehicle _furthestTrafficVehicle = null;
	
	private AiSpline _aiSpline = null;
    private GameObject _aiCars = null;
    private List<AiTrafficVehicle> _aiTrafficVehicles = new List<AiTrafficVehicle>();
    private List<AiTrafficVehicle> _trafficCars = new List<AiTrafficVehicle>();
    private List<AiTrafficVehicle> _trafficVehiclePrefabList = new List<AiTrafficVehicle>();
    private List<AiTrafficVehicle> _policeCars = new List<AiTrafficVehicle>();
    private List<AiTrafficVehicle> _policeCarPrefabList = new List<AiTrafficVehicle>();

	public bool _initialized = false;
	
	public string[] AiTrafficVehiclePrefabs = null;
	
	private int _carNumber = 0;
	
	//Minimum distance away from the player to spawn traffic cars.  Increasing this value decreases pop in, but can decrease performance as it increases the distance between AI cars.
	public float _minimumStartingDistanceFromPlayer = 80f;
	
	//Minimum distance between each AI car.  Improves performance/decreases popin, but effects crashes.  This can be increased dynamically based on the number of AI cars active or the players current velocity.
	public float _minimumGapBetweenCars = 15f;
	
	//Maximum distance between each AI car.  This helps to ensure AI cars remain fairly close to the player.
	public float _maximumGapBetweenCars = 25f;
	
	//Randomization helpers
	private int[] _laneNumbers = null;
	private int _laneNumbersIndex = 0;

    private float _speedMultiplier = 1f;
    private bool _brakeAndStopTraffic = false;
    private bool _trafficCarsDisabled = false;
	
	private List<AiSpline.Exit> _sortedExits = null;
	
	//Particle system managment per car.
	private readonly int TOTAL_CONTINUOUS_PARTICLES_FOR_PLAYER_COLLISION = 1;
	private readonly int TOTAL_CONTINUOUS_PARTICLES_FOR_NON_PLAYER_COLLISION = 1;
	
    //player versus opponent 
    private bool CanEmitCollisionWithOpponentParticles
    {
        get
        {
            float distance = 0f;
           
            if (RaceManager.Instance.DistanceFromOpponent > 0)
            {
                distance = RaceManager.Instance.DistanceFromOpponent;
                return distance < Tuning.Instance.OpponentParticleEmissionBehindDistanceThreshold;
            }
            else
            {
                distance = -RaceManager.Instance.DistanceFromOpponent;
                return distance < Tuning.Instance.OpponentParticleEmissionAheadDistanceThreshold;
            }
        }
    }
	
	public List<AiSpline.Exit> SortedExits
	{
		get { return _sortedExits; }
		set { _sortedExits = value; }
	}
	
    /// <summary>
    /// Orders exits by their spline time on this spline, nearest the start first. The passed list
    /// is emptied as it goes, so callers lose their copy's contents.
    /// </summary>
    public List<AiSpline.Exit> SortExits(List<AiSpline.Exit> exits)
    {
        List<AiSpline.Exit> sortedExitsTemp = new List<AiSpline.Exit>();

        if (_aiSpline == null)
        {
            _aiSpline = this.gameObject.GetComponent<AiSpline>();
        }

        while (exits.Count > 0)
        {
            // Spline times are expected in 0..1, so 2 acts as "larger than any time"; an exit
            // whose time is above 2 is never picked.
            float closestDistance = 2f;

            AiSpline.Exit closestOption = null;

            for (int i = 0; i < exits.Count; i++)
            {
                // Only the end of the exit that touches this spline counts: fromTime when leaving
                // it, toTime when joining it.
                if (exits[i].fromSpline == _aiSpline)
                {
                    if (exits[i].fromTime <= closestDistance)
                    {
                        closestDistance = exits[i].fromTime;
                        closestOption = exits[i];
                    }
                }
                else
                {
                    if (exits[i].toSpline == _aiSpline)
                    {
                        if (exits[i].toTime <= closestDistance)
                        {
                            closestDistance = exits[i].toTime;
                            closestOption = exits[i];
                        }
                    }
                }
            }

            // If no remaining exit touches this spline, closestOption stays null, Remove finds
            // nothing and the list never shrinks, so the loop does not end.
            sortedExitsTemp.Add(closestOption);
            exits.Remove(closestOption);
        }
        if (sortedExitsTemp.Count > 0)
        {
            return sortedExitsTemp;
        }
        else
        {
            EB.Debug.LogWarning("No exits were sorted!");
            return null;
        }
    }

	public List<AiTrafficVehicle> AiTrafficVehicles
	{
		get{return _aiTrafficVehicles;}
	}
	
	/// <summary>
	/// Allows only one one-time effect of each object type at a time across all managed vehicles.
	/// Non-player effects are also refused on slow devices and while the player is ahead.
	/// </summary>
	public bool CanEmitOneTimeParticles(AiTrafficVehicle.OBJECT_TYPE_USING_PARTICLE objectTypeUsingParticle)
	{
		//If the game is running slow, it doesnt make sense to spawn any of these particles as any frame hiccup would be unnacceptable.
		if(objectTypeUsingParticle != AiTrafficVehicle.OBJECT_TYPE_USING_PARTICLE.PLAYER)
		{
			if(PerformanceManager.Instance.SlowDevice || RaceManager.Instance.PlayerVsOpponentStatus == RaceManager.PLAYER_VS_OPPONENT_STATUS.PLAYER_AHEAD)
			{
				return false;
			}
		}

        if ((objectTypeUsingParticle == AiTrafficVehicle.OBJECT_TYPE_USING_PARTICLE.OPPONENT) && CanEmitCollisionWithOpponentParticles == false)
        {
            return false;
        }
		
		
		//Check to see if theres any particles currently playing of this type.  If so, return false.
		for(int i = 0; i < _aiTrafficVehicles.Count; i++)
		{
			if((int)_aiTrafficVehicles[i].OneTimeParticleStatus == (int)objectTypeUsingParticle)
			{
				return false;
			}
		}
		return true;
	}
	/// <summary>
	/// Same gating as CanEmitOneTimeParticles, but counts playing effects of the type against a
	/// cap: player cap and non-player cap are each 1 at present.
	/// </summary>
	public bool CanEmitContinuousParticles(AiTrafficVehicle.OBJECT_TYPE_USING_PARTICLE objectTypeUsingParticle)
	{
		int totalPlaying = TOTAL_CONTINUOUS_PARTICLES_FOR_PLAYER_COLLISION;
		//If the game is running slow, it doesnt make sense to spawn any of these particles as any frame hiccup would be unnacceptable.
		if(objectTypeUsingParticle != AiTrafficVehicle.OBJECT_TYPE_USING_PARTICLE.PLAYER)
		{
			if(PerformanceManager.Instance.SlowDevice || (RaceManager.Instance.PlayerVsOpponentStatus == RaceManager.PLAYER_VS_OPPONENT_STATUS.PLAYER_AHEAD))
			{
				return false;
			}
			
			totalPlaying = TOTAL_CONTINUOUS_PARTICLES_FOR_NON_PLAYER_COLLISION;
		}

        if ((objectTypeUsingParticle == AiTrafficVehicle.OBJECT_TYPE_USING_PARTICLE.OPPONENT) && CanEmitCollisionWithOpponentParticles == false)
        {
            return false;
        }
		
		int totalPlayingNow = 0;
		for(int i = 0; i < _aiTrafficVehicles.Count; i++)
		{
			if((int)_aiTrafficVehicles[i].ContinuousParticleStatus == (int)objectTypeUsingParticle)
			{
				totalPlayingNow++;
				// Returns as soon as the cap is reached, so with a cap of 1 any single playing
				// effect of this type blocks a new one.
				if(totalPlayingNow >= totalPlaying)
				{
					return false;
				}
			}
		}
		return true;
	}
	
	public readonly string TRAFFIC_CAR_SKINNED_POSTFIX = "_skinned";
	
	public readonly string TRAFFIC_CAR_LOCATION_PATH = "Vehicles/TrafficVehicles/";
		
	/// <summary>
	/// The async path also loads prefabs and spawns police cars; the synchronous path only places
	/// cars from prefabs already loaded by an earlier async run.
	/// </summary>
	public void InitializeTraffic(bool regenerateCars, bool async = false)
	{
        _trafficCarsDisabled = false;
        if (async)
        {
            StartCoroutine(InitializeTrafficAsync(regenerateCars));
        }
        else
        {
            if (AiTrafficVehiclePrefabs == null || AiTrafficVehiclePrefabs.Length == 0)
            {
                return;
            }

            if (regenerateCars)
            {
                for (int i = 0; i < _aiTrafficVehicles.Count; i++)
                {
                    Destroy(_aiTrafficVehicles[i].gameObject);
                }

                _aiTrafficVehicles.Clear();
            }

            if (regenerateCars || DebugSettings.OverwriteTrafficDensity)
            {
                _trafficLevel = DebugSettings.TrafficDensity;
            }
            else
            {
                _trafficLevel = RaceManager.Instance.RaceData.TrafficLevel;
            }

            int numCars = GameplayTuning.Instance.TRAFFIC_PARAMETERS[((int)_trafficLevel)].NUMBER_OF_TRAFFIC_CARS;

            _laneNumbers = new int[numCars];
            // The array allocated on the line above is replaced at once; its length is that of the
            // lane list, not numCars.
            _laneNumbers = GetNextLaneOptions();

            // Spline time is normalised, so metres are divided by the spline length: 80 m on a
            // 4000 m spline gives 0.02 ahead of the player.
            float time = _playerAiDriver.ActualMainSplineTime + (_minimumStartingDistanceFromPlayer / TrackGenerator.Instance.Spline.SplineLength);

            if (RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.STREET_TO_GETAWAY)
            {
                //Put more space between the players and the traffic for escaping.
                time += ((_minimumStartingDistanceFromPlayer / TrackGenerator.Instance.Spline.SplineLength) * 2f);
            }
            if (_trafficVehiclePrefabList.Count == 0)
            {
                EB.Debug.LogError("No TrafficVehicle is specified for this Scene!!!");
            }
            else
            {
                for (int i = 0; i < numCars; i++)
                {
                    AiTrafficVehicle spawned = SetupTrafficCar(i, _trafficVehiclePrefabList, _aiTrafficVehicles, ref time);
                    if (_aiTrafficVehicles.Count <= i)
                        _aiTrafficVehicles.Add(spawned);
                    // Reused cars may still be in a crashed state from the previous run, so it is
                    // cleared before they drive.
                    spawned.UnCrash();
                    if (spawned.IsPoliceCar)
                    {
                        spawned.SetNewBehavior();
                    }

                    //This has to get set AFTER we finish calling SetupTrafficCar for each car so that the _furthestTrafficVehicle is set to the last car in the "line".
                    _furthestTrafficVehicle = spawned;
                }
            }

            _initialized = true;
            _brakeAndStopTraffic = false;
            _speedMultiplier = 1;
        }
	}
    public IEnumerator InitializeTrafficAsync(bool regenerateCars)
    {
        if (AiTrafficVehiclePrefabs == null || AiTrafficVehiclePrefabs.Length == 0)
        {
            yield break;
        }
        _brakeAndStopTraffic = false;
        _speedMultiplier = 1;

        // The first run finds or creates the AiCars parent and loads prefabs; later runs reuse
        // what was loaded and only reposition cars.
        if (_initialized == false)
        {
            // Locate or create the gameobject to help organize all hierarchy for AI related objects
			_aiCars = GameObject.Find("AiCars");
            if (_aiCars == null && _initialized == false)
            {
				_aiCars = new GameObject("AiCars");
				_aiCars.gameObject.tag = "SceneData";
				// Kept across scene loads so the pooled cars parented under it survive a restart.
				DontDestroyOnLoad(_aiCars.gameObject);
            }
            else if (_aiCars == null)
            {
                yield break;
            }

            // Locate the reference to spline used for this track
            if (TrackGenerator.Instance.Spline != null)
            {
                _aiSpline = TrackGenerator.Instance.Spline;
            }
            else
            {
                EB.Debug.LogError("CANNOT FIND SPLINE");
            }

            // Tuning is read with the level set before this call; the level is only refreshed from
            // race data or debug settings further down.
            _minimumStartingDistanceFromPlayer = GameplayTuning.Instance.TRAFFIC_PARAMETERS[((int)_trafficLevel)].MINIMUM_DISTANCE_AT_START;
            _minimumGapBetweenCars = GameplayTuning.Instance.TRAFFIC_PARAMETERS[((int)_trafficLevel)].MINIMUM_GAP_BETWEEN_CARS;
            _maximumGapBetweenCars = GameplayTuning.Instance.TRAFFIC_PARAMETERS[((int)_trafficLevel)].MAXIMUM_GAP_BETWEEN_CARS;

            _trafficVehiclePrefabList = new List<AiTrafficVehicle>();
            // Convert paths from assigned traffic cars
            int totalLoading = 0;
            for (int i = 0; i < AiTrafficVehiclePrefabs.Length; i++)
            {
                if (string.IsNullOrEmpty(AiTrafficVehiclePrefabs[i]))
                    continue; // skip empty traffic car path

                // Slow devices use the plain model and others the "_skinned" variant; the array
                // entry is rewritten in place so later runs keep the suffix choice.
                if (PerformanceManager.Instance.SlowDevice)
                {
                    if (AiTrafficVehiclePrefabs[i].EndsWith(TRAFFIC_CAR_SKINNED_POSTFIX))
                    {
                        AiTrafficVehiclePrefabs[i] = AiTrafficVehiclePrefabs[i].Remove(AiTrafficVehiclePrefabs[i].LastIndexOf(TRAFFIC_CAR_SKINNED_POSTFIX));
                    }
                }
                else
                {
                    if (!AiTrafficVehiclePrefabs[i].EndsWith(TRAFFIC_CAR_SKINNED_POSTFIX))
                    {
                        AiTrafficVehiclePrefabs[i] += TRAFFIC_CAR_SKINNED_POSTFIX;
                    }
                }

                // Counts loads in flight; each callback decrements it, failed loads included, so
                // the wait below finishes even if an asset is missing.
                totalLoading++;
                FastCachedAssets.LoadAsyncKeepForRestartAsset<AiTrafficVehicle>(AiTrafficVehiclePrefabs[i], (asset) =>
                {
                    if (asset != null)
                    {
                        _trafficVehiclePrefabList.Add(asset as AiTrafficVehicle);
                    }
                    totalLoading--;
                }, true);
            }

			// Load police car if stt
			if (RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.STREET_TO_GETAWAY
				&& _policeCarPrefabList.Count == 0)
			{
                string policeCarPath;
                if (PerformanceManager.Instance.SlowDevice)
                {
                    policeCarPath = "Vehicles/TrafficVehicles/traffic_police_sedan_01";
                }
                else
                {
                    policeCarPath = "Vehicles/TrafficVehicles/traffic_police_sedan_01_skinned";
                }
                totalLoading++;
                FastCachedAssets.LoadAsyncKeepForRestartAsset<AiTrafficVehicle>(policeCarPath, (asset) =>
				{
					if(asset != null)
					{
						_policeCarPrefabList.Add(asset as AiTrafficVehicle);
					}
					totalLoading--;
                }, true);
            }

            // Spawning must wait until every prefab callback has run, or the prefab lists would be
            // partly filled.
            while (totalLoading != 0)
            {
                yield return null;
            }
        }
        else // is initialized
        {
            // A getaway race leaves _aiTrafficVehicles pointing at the police list, so it is
            // pointed back at the traffic cars before reuse.
            if (RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.STREET_TO_GETAWAY)
            {
                // Re-initialize traffic for PoPo's
                _aiTrafficVehicles = _trafficCars;
            }
        }

        if (RaceManager.Instance.OpponentAiDriver != null)
        {
            _opponentAiDriver = RaceManager.Instance.OpponentAiDriver;
        }
        else
        {
            GameObject _aiLocator = GameObject.Find("LOCATOR_AI");
            if (_aiLocator != null)
            {
                AiDriver ai = _aiLocator.GetComponentInChildren<AiDriver>();
                if (ai != null)
                {
                    _opponentAiDriver = ai;
                }
            }
        }
        if (regenerateCars)
        {
            for (int i = 0; i < _aiTrafficVehicles.Count; i++)
            {
                Destroy(_aiTrafficVehicles[i].gameObject);
            }

            _aiTrafficVehicles.Clear();
        }

        if (regenerateCars || DebugSettings.OverwriteTrafficDensity)
        {
            _trafficLevel = DebugSettings.TrafficDensity;
        }
        else
        {
            _trafficLevel = RaceManager.Instance.RaceData.TrafficLevel;
        }

        int numCars = GameplayTuning.Instance.TRAFFIC_PARAMETERS[((int)_trafficLevel)].NUMBER_OF_TRAFFIC_CARS;

        _laneNumbers = new int[numCars];
        _laneNumbers = GetNextLaneOptions();

        float time = _playerAiDriver.ActualMainSplineTime + (_minimumStartingDistanceFromPlayer / TrackGenerator.Instance.Spline.SplineLength);

        if (_trafficVehiclePrefabList.Count == 0)
        {
            EB.Debug.LogError("No TrafficVehicle is specified for this Scene!!!");
        }
        else
        {
            for (int i = 0; i < numCars; i++)
            {
                AiTrafficVehicle spawned = SetupTrafficCar(i, _trafficVehiclePrefabList, _trafficCars, ref time);
                // A null result would break Initialize; skipping keeps the loop going.
                if (spawned == null)
                    continue;

                yield return StartCoroutine(spawned.Initialize(this, true));

                // This has to get set AFTER we finish calling SetupTrafficCar for each car so that the _furthestTrafficVehicle is set to the last car in the "line".
                _furthestTrafficVehicle = spawned;
                // On later runs SetupTrafficCar returns cars already in _trafficCars, so adding
                // them again would duplicate them.
                if (_trafficCars.Count <= i)
                    _trafficCars.Add(spawned);
            }
            _aiTrafficVehicles = _trafficCars;

            if (RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.STREET_TO_GETAWAY)
            {
                // The first police pass starts at 0. Each later iteration resets to 0 so time does
                // not build up, since SwitchFromTrafficToPolice positions them when they activate.
                float popoPos = (_initialized == false) ? 0 : _playerAiDriver.ActualMainSplineTime;
                // For reinitializes, we don't want to increment splint position in the SetupTrafficCar function
                for (int i = 0; i < numCars; i++)
                {
                    if (_initialized == true)
                        popoPos = 0;

                    AiTrafficVehicle spawnedPoPo = SetupTrafficCar(i, _policeCarPrefabList, _policeCars, ref popoPos, true);
                    yield return StartCoroutine(spawnedPoPo.Initialize(this, true));
                    spawnedPoPo.IsPoliceCar = true;
                    // Police cars stay parked off-track and inactive until
                    // SwitchFromTrafficToPolice brings them in.
                    spawnedPoPo.transform.position = new Vector3(0, -100, 0);
                    if (_initialized == false)
                        _policeCars.Add(spawnedPoPo);
                    spawnedPoPo.gameObject.SetActive(false);

                }
            }
        }
        _initialized = true;
        _brakeAndStopTraffic = false;
        _speedMultiplier = 1;
    }

    /// <summary>
    /// keeps a list of generated prefabs on hand in case we need to reactivate and reuse them for Street to Getaway
    /// returns a traffic car that has been activated
    /// use "ref float time" to make sure we spread out the location of the traffic
    /// </summary>
    private AiTrafficVehicle SetupTrafficCar(int i, List<AiTrafficVehicle> trafficVehiclePrefabList, List<AiTrafficVehicle> spawnedCarList, ref float time, bool policeCars = false)
	{
		GameObject spawnedTrafficCar = null;
		AiTrafficVehicle spawnedTrafficCarScript = null;

        // if we have already created the traffic cars, use the previously stored ones
        if (spawnedCarList.Count > i)
        {
            spawnedTrafficCar = spawnedCarList[i].gameObject;
            // Activation has to come before SetSpline so the transform reports its real forward
            // direction.
            spawnedTrafficCar.SetActive(true); // important so the .forward variable updates properly
        }
        else // otherwise randomly instantiate new ones from a list of all traffic car prefabs
        {
            int carPrefabToUse = Random.Range(0, trafficVehiclePrefabList.Count);
            spawnedTrafficCar = (GameObject)Instantiate(trafficVehiclePrefabList[carPrefabToUse].gameObject);
            if (policeCars)
            {
                spawnedTrafficCar.name = "PoliceCar_" + _carNumber.ToString("00");
            }
            else
            {
                spawnedTrafficCar.name = "TrafficVehicle_" + _carNumber.ToString("00");
            }
            _carNumber++;
            spawnedTrafficCar.transform.parent = _aiCars.transform;
            foreach (MeshRenderer rend in spawnedTrafficCar.GetComponentsInChildren<MeshRenderer>())
            {
                rend.useLightProbes = true;
            }
            spawnedTrafficCarScript = spawnedTrafficCar.GetComponent<AiTrafficVehicle>();

            // New cars start with their mesh collider off.
            spawnedTrafficCarScript.ToggleMeshCollider(false);
        }

        // always use the vehicle's AiTrafficVehicle script (ie both instantiated AND reactivated vehicles use this)
		int lane = GetNextLane();
		if(spawnedTrafficCarScript == null)
		{
			spawnedTrafficCarScript = spawnedTrafficCar.GetComponent<AiTrafficVehicle>();
		}
		spawnedTrafficCarScript.lane = lane;
        spawnedTrafficCarScript.previousLane = lane; // helps keep track of lane changing
		spawnedTrafficCarScript.SetSpline(_aiSpline, 0f, lane);// we can keep track of the next possible lanes to choose from in the TrafficManager
		spawnedTrafficCarScript._playerAiDriver = _playerAiDriver;
        spawnedTrafficCarScript._playerCarEngine = RaceManager.Instance.LocalPlayerCarEngine;

        if (_opponentAiDriver != null)
        {
            spawnedTrafficCarScript._opponentAiDriver = _opponentAiDriver;
            spawnedTrafficCarScript._aiRubberBand = _opponentAiDriver.GetComponent<AiRubberBand>();
        }

        spawnedTrafficCarScript.CurrentTime = time;

		// Gap of 15-25 m on a 1000 m spline moves time by 0.015-0.025.
		time += (Random.Range(_minimumGapBetweenCars, _maximumGapBetweenCars) / TrackGenerator.Instance.Spline.SplineLength);

		return spawnedTrafficCarScript;
	}

	/// <summary>
	/// Places the police cars one random gap after another ahead of the player, hides the traffic
	/// cars and makes police the managed list.
	/// </summary>
	public void SwitchFromTrafficToPolice()
	{
		float time = _playerAiDriver.CurrentSplineTime;
		for (int i = 0; i < _policeCars.Count; i++)
		{
            time += (Random.Range(_minimumGapBetweenCars, _maximumGapBetweenCars) / _playerAiDriver.CurrentAiSpline.SplineLength);
			_policeCars[i].gameObject.SetActive(true);
			_policeCars[i].transform.parent = _aiCars.transform;
			_policeCars[i].CurrentTime = time;
			// Ends as the last police car, the furthest one along.
			_furthestTrafficVehicle = _policeCars[i];
		}

		for (int j = 0; j < _aiTrafficVehicles.Count; j++)
		{
			_aiTrafficVehicles[j].gameObject.SetActive(false);
		}
		_aiTrafficVehicles = _policeCars;

        ResetPoliceCarBehaviors();
	}
	
	public void BrakeAndStopTraffic()
	{
		_brakeAndStopTraffic = true;
	}
	
	public bool SpawnMoreTraffic
	{
		get{return !_brakeAndStopTraffic;}
	}
	
	public float SpeedMultiplier
	{
		get{return _speedMultiplier;}
	}

	private void Update()
	{
		if(_brakeAndStopTraffic)
		{
			// Lerp by deltaTime eases toward zero without reaching it exactly; each frame takes
			// away about that fraction of the remaining speed.
			_speedMultiplier = Mathf.Lerp(_speedMultiplier, 0, Time.deltaTime);
		}
	}
	
	/// <summary>
	/// Hands out lanes from a shuffled set, reshuffling after four picks or when the set runs out,
	/// so nearby cars tend to spread over different lanes.
	/// </summary>
	public int GetNextLane()
	{
		//Randomize lanes only between 4 available.
		if(_laneNumbersIndex > 3 || _laneNumbersIndex >= _laneNumbers.Length)
		{
			_laneNumbersIndex = 0;
			_laneNumbers = GetNextLaneOptions();
		}
		
		int returnInt = _laneNumbers[_laneNumbersIndex];
		_laneNumbersIndex++;
		return returnInt;
	}
	
	/// <summary>
	/// I know this is overly and unnecessarily complex, but its better to be overly complex now and ensure a simple implementation later when we add lane changes.
	/// </summary>
	/// <returns>The next lane options.</returns>
	private int[] GetNextLaneOptions()
	{
		//Create a list of integers from 0 to 3.
		List<int> lanes = new List<int>{0, 1, 2, 3};
		
		// Lanes set on the spline replace the default 0-3.
		if(_aiSpline._trafficLanes != null && _aiSpline._trafficLanes.Length > 0)
		{
			lanes.Clear();
			//Re-populate the list with our custom defined lanes for this spline.
			for(int i = 0; i < _aiSpline._trafficLanes.Length; i++)
			{
				lanes.Add(_aiSpline._trafficLanes[i]);
			}
		}
		
		//Create a new list with a total of whatever the list.Count is total lanes.
		int[] lanesToReturn = new int[lanes.Count];
		
		//Go through each defined lane, and choose a lane between the ones left in this Count, and remove it.
		int lanesToReturnIndex = 0;
		while(lanes.Count > 0)
		{
			int randomInt = Random.Range(0, lanes.Count);
			int randomLane = lanes[randomInt];
			lanesToReturn[lanesToReturnIndex] = randomLane;
			lanesToReturnIndex++;
			// Remove takes out the first matching value; duplicate lane entries are each kept once
			// per pick, so duplicates appear in the result.
			lanes.Remove(randomLane);
		}
		return lanesToReturn;
	}

	
	/// <summary>
	/// Runs only once until InitializeTraffic clears the flag; blockade police from the track's
	/// pool are included unless told otherwise.
	/// </summary>
	public void DisableTrafficCars(bool affectBlockades = true)
    {
        if (!_trafficCarsDisabled)
        {	
			if(_aiTrafficVehicles != null)
			{
				foreach (AiTrafficVehicle carScript in _aiTrafficVehicles)
				{
					carScript.Disable();
				}
			}
			
            if (affectBlockades)
            {

                if (TrackGenerator.Instance != null
                    && TrackGenerator.Instance._policeBlockadeManager != null
                    && TrackGenerator.Instance._policeBlockadeManager.PoliceCarPool != null)
                {
                    foreach (AiTrafficVehicle carScript in TrackGenerator.Instance._policeBlockadeManager.PoliceCarPool)
                    {
                        carScript.Disable();
                    }
                }
            }
            _trafficCarsDisabled = true;
        }

    }
    public void ResetPoliceCarBehaviors()
    {
        for (int i = 0; i < _aiTrafficVehicles.Count; ++i)
        {
            if (_aiTrafficVehicles[i].IsPoliceCar)
            {
                _aiTrafficVehicles[i].SetNewBehavior();
            }
        }
    }

    public void SetAllPoliceCarBehavior(AiTrafficVehicle.PoliceCarBehavior newBehavior)
    {
        for (int i = 0; i < _aiTrafficVehicles.Count; ++i)
        {
            if (_aiTrafficVehicles[i].IsPoliceCar)
            {
                _aiTrafficVehicles[i].CurrentPoliceCarBehavior = newBehavior;
            }
        }
    }
}
