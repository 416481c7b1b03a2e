/*
 * Places a pool of police cars at blockade points along the track, one blockade at a time. Update
 * waits until the local player's driver and the track data exist, then InitializeAsync gathers
 * every PoliceBlockade under the track variant pieces, sorts them by spline time, spawns as many
 * cars as the largest blockade has locators, and places the cars at the first blockade. From then
 * on Update watches the player's spline time. Passing a blockade sends a police-pass feedback
 * once, unless CollidedWithCar was set. Getting 50 units beyond it moves the pool to the next
 * blockade. OnRestartRace clears the progress flags so the next Update initializes again, reusing
 * the existing lists and cars.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PoliceBlockadeManager : MonoBehaviour 
{
	public GameObject _policeCarPrefab;
	
	List<AiTrafficVehicle> _policeCarPool;
	List<PoliceBlockade> _blockades;
	
	bool _initialized;
	bool _initializing;
	
	AiDriver _playerAiDriver;
	
	int _currentBlockadeIndex;
	bool _moreBlockades;
	bool _rewarded;
	
	bool _collidedWithCar;
	
	public bool Rewarded { set{ _rewarded=value;}}
	public bool CollidedWithCar { set{ _collidedWithCar=value;}}
	
	public List<AiTrafficVehicle> PoliceCarPool{ get{ return _policeCarPool;}}
	
	void Initialize()
	{
		// Update calls Initialize every frame until _initialized is set, so this flag keeps a
		// second InitializeAsync from starting while the first is still yielding.
		if(!_initializing)
		{
			StartCoroutine(InitializeAsync());
		}
	}
	
	void OnRestartRace()
	{
		// After this reset Update calls Initialize again. The blockade list and car pool are kept,
		// so InitializeAsync skips rebuilding them and only un-crashes the existing cars.
		_initialized = false;
		_initializing = false;
		_currentBlockadeIndex = 0;
		_rewarded = false;
		_collidedWithCar = false;
	}
	
	IEnumerator InitializeAsync()
	{
		_initializing = true;
		
		// The parent survives scene loads through DontDestroyOnLoad, so a later run finds it by
		// name instead of creating a second one.
		GameObject blockadeParent = GameObject.Find("AiPoliceBlockade");
		
		if(blockadeParent == null){
			blockadeParent = new GameObject("AiPoliceBlockade");
			blockadeParent.tag = "SceneData";
			GameObject.DontDestroyOnLoad(blockadeParent);
		}
		
		int carsNeeded = 0;
		
		if(_blockades == null)
		{
			_blockades = new List<PoliceBlockade>();
		}
		
		if(_policeCarPool == null)
		{
			_policeCarPool = new List<AiTrafficVehicle>();
		}
		else
		{
			// Reused cars are un-crashed before being placed again. Null entries, such as cars
			// destroyed since the last run, are skipped.
			for(int i = 0; i < _policeCarPool.Count;i++)
			{
				if(_policeCarPool[i] != null)
				{
					_policeCarPool[i].UnCrash();
				}
			}
			
		}
		
		
		if(TrackGenerator.Instance == null)
		{
			EB.Debug.LogError("TrackGenerator does not exist!  Was the scene checked in empty?");
			yield break;
		}
		if(TrackGenerator.Instance._trackVariantPieces == null)
		{
			EB.Debug.LogError("TrackGenerator.Instance._trackVariantPieces is null!  Was the scene build correctly?");
			yield break;
		}
		
		// carsNeeded is only computed inside this block, so it stays 0 whenever the blockade list
		// was already filled.
		if(_blockades.Count==0)
		{
			for(int i= 0; i<TrackGenerator.Instance._trackVariantPieces.Length;i++)
			{
				PoliceBlockade[] blockadesInVariant = TrackGenerator.Instance._trackVariantPieces[i].GetComponentsInChildren<PoliceBlockade>();
				for(int j = 0; j < blockadesInVariant.Length;j++)
				{
					// carsNeeded ends as the largest locator count. For example, blockades with 3
					// and 5 locators give a pool of 5 cars.
					if(blockadesInVariant[j]._locators != null && blockadesInVariant[j]._locators.Length > carsNeeded)
					{
						EB.Debug.Log("PoliceBlockadeManager - Setting carsNeeded to: " + blockadesInVariant[j]._locators.Length);
						carsNeeded = blockadesInVariant[j]._locators.Length;
					}
					
					_blockades.Add(blockadesInVariant[j]);
					
				}
			}
			
			SortBlockades();
		}
		
		if(_policeCarPool.Count == 0)
		{
			for(int i = 0; i<carsNeeded;i++)
			{
				AiTrafficVehicle policeCar = ((GameObject)Instantiate(_policeCarPrefab)).GetComponent<AiTrafficVehicle>();
				policeCar.name = "PoliceBlockadeCar_"+i.ToString("00");
				policeCar.TrafficManager = TrackGenerator.Instance._trafficManager;
				policeCar.transform.parent = blockadeParent.transform;
				policeCar.Spline  = TrackGenerator.Instance.Spline;
				
				// Waiting on each car's Initialize coroutine sets the cars up one after another.
				// SetBlockadeCar(false) keeps each car out of blockade duty until
				// InitializeBlockade assigns it a locator.
				yield return StartCoroutine(policeCar.Initialize(TrackGenerator.Instance._trafficManager,false));
				policeCar.SetBlockadeCar(false);
				_policeCarPool.Add(policeCar);
			}
			
		}
						
		// The cars must be placed at blockade 0 before _initialized is set, because Update then
		// indexes _blockades[_currentBlockadeIndex].
		InitializeBlockade(0);
		
		_initialized = true;
	}
	
	
	
	/// <summary>
	/// Bubble sort by ascending _splineTime: one pass of adjacent swaps per call, recursing until a
	/// pass makes no swap. For example, times 0.6, 0.2, 0.4 become 0.2, 0.4, 0.6 after the first
	/// pass, and the second pass finds nothing and stops.
	/// </summary>
	void SortBlockades()
	{
		
		if(_blockades == null)
		{
			return;
		}
		
		if(_blockades.Count < 2)
		{
			return;	
		}
		
		int _blockCount = _blockades.Count;
		
		bool recursed = false;
		
		for(int i = 0; i<_blockCount-1;i++)
		{
			if(_blockades[i]._splineTime > _blockades[i+1]._splineTime)
			{
				PoliceBlockade pb = _blockades[i];
				PoliceBlockade pb2 = _blockades[i+1];
				
				_blockades[i] = pb2;
				_blockades[i+1] = pb;
				
				recursed = true;
			}
		}
		
		if(recursed)
		{
			SortBlockades();
		}		
	}
	
	/// <summary>
	/// Car i goes to locator i. Cars past the locator count, or whose locator is null, are switched
	/// off blockade duty. _moreBlockades is cleared first, so a null list, an out-of-range index or
	/// a null blockade leaves Update with nothing further to track.
	/// </summary>
	void InitializeBlockade(int index)
	{
		_moreBlockades = false;
		
		if(_blockades == null)
		{
			return;
		}
		
		if(index >= _blockades.Count)
		{
			return;	
		}
		
		if(_blockades[index] != null)
		{
			for(int i = 0; i < _policeCarPool.Count;i++)
			{
				if(_blockades[index]._locators == null)
				{
					return;	
				}
				
				if(i < _blockades[index]._locators.Length)
				{
					if(_blockades[index]._locators[i] != null)
					{
						_policeCarPool[i].SetBlockadeCar(true);
						_policeCarPool[i].NewBlockadePosition(_blockades[index]._locators[i].position,_blockades[index]._locators[i].eulerAngles,index,_blockades[index]._splineTime);
					}
					else
					{
						_policeCarPool[i].SetBlockadeCar(false);
					}
				}
				else
				{
					_policeCarPool[i].SetBlockadeCar(false);
				}									
			}
			
			// _moreBlockades stays true only while a later blockade exists. With 4 blockades,
			// indices 0 to 2 keep Update checking the player.
			if(_currentBlockadeIndex < _blockades.Count - 1)
			{
				_moreBlockades = true;
			}
			
			StartCoroutine(WaitToSetupNextBlockade(index));
		}
	}
	
	IEnumerator WaitToSetupNextBlockade(int index)
	{
		bool readyToSetUp = true;
		while(!readyToSetUp)
		{
			for(int i = 0; i<_policeCarPool.Count;i++)
			{
				if(_policeCarPool[i].IsCrashed)
				{
					readyToSetUp = false;
					break;
				}
			}
			yield return null;
		}
	
		// This loop hides cars beyond this blockade's locator count. For example, a pool of 5 at a
		// 3-locator blockade deactivates cars 3 and 4.
		for(int i = _blockades[index]._locators.Length; i < _policeCarPool.Count;i++)
		{
			_policeCarPool[i].gameObject.SetActive(false);
		}
	}
	
	public List<PoliceBlockade> Blockades{ get { return _blockades;}}
	                             
	void Update()
	{
		if(!_initialized)
		{
			// The player's driver is cached as soon as RaceManager provides it, and is needed
			// before anything can be initialized.
			if(_playerAiDriver == null && RaceManager.Instance != null &&  RaceManager.Instance.LocalAiDriver != null)
			{
				_playerAiDriver = RaceManager.Instance.LocalAiDriver;
			}
			
			// Initialization also needs the spline and at least one track variant piece, since
			// InitializeAsync and Update read both.
			if(_playerAiDriver != null && TrackGenerator.Instance != null 
				&& TrackGenerator.Instance.Spline !=null 
				&& TrackGenerator.Instance._trackVariantPieces != null 
				&& TrackGenerator.Instance._trackVariantPieces.Length > 0)
			{
				Initialize();
			}
			
		}
		else if(_moreBlockades && _playerAiDriver.ActualMainSplineTime > _blockades[_currentBlockadeIndex]._splineTime)
		{
			// The feedback is granted at most once per blockade. It is withheld if CollidedWithCar
			// was set since the last advance. Both flags are cleared when the pool moves on.
			if(!_rewarded && !_collidedWithCar)
			{
				_rewarded = true;
				RaceManager.Instance.HudUI.SetFeedback(HudUI.FEEDBACK_CONTEXT.POLICE_PASS,HudUI.FEEDBACK_TYPE.DISCRETE,
												GameplayTuning.Instance.NITROUS_ADDITION_SPEED,
												GameplayTuning.Instance.NITROUS_ADDITION_POLICE_AVOID,0);
			}
			// 50f / SplineLength converts 50 track units into spline time. For example, a length
			// of 5000 gives 0.01, so a blockade at 0.30 advances once the player passes 0.31.
			if(_playerAiDriver.ActualMainSplineTime > _blockades[_currentBlockadeIndex]._splineTime + (50f/TrackGenerator.Instance.Spline.SplineLength))
			{
				_currentBlockadeIndex++;
				_rewarded = false;
				_collidedWithCar = false;
				InitializeBlockade(_currentBlockadeIndex);
			}
		}
	}
}
