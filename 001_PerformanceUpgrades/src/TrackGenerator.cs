/*
 * Builds race-track runtime data once a race scene loads: it finds the AI spline and its traffic
 * and police-blockade managers, attaches and initializes culling components on track pieces, and
 * turns scene markers into traffic spline exits, ordered lane-lock lists and race gates.
 * AddTrackPieceComponentCulling is the main setup coroutine. It fills _trackVariantPieces, which
 * InitializeLaneLockList and WaitToSetGates read, and then calls AddExits. That step depends on
 * Start having fetched _trafficManager from the spline. Garage scenes, detected by the first track
 * piece's name, and races with no RaceData skip most of this setup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using static RaceDB;

public class TrackGenerator : MonoBehaviour
{	

	/// <summary>
	/// Main track pieces in order along the track; ResetBoxColliders and OnRestartRace read their
	/// culling components' spline times and treat the last piece specially.
	/// </summary>
	public List<TrackPieceData> _trackPieces = new List<TrackPieceData>();
	/// <summary>
	/// Filled by AddTrackPieceComponentCulling from the children of the "z_track_variant" object;
	/// stays null until that coroutine runs.
	/// </summary>
	public TrackPieceVariant[] _trackVariantPieces;

	public AiSpline Spline;
	
	public TrafficManager _trafficManager;
	public PoliceBlockadeManager _policeBlockadeManager;

	public List<SetSplineLaneTime> _setSplineLaneTimeList = new List<SetSplineLaneTime>();

	/// <summary>
	/// Set in Awake, so whichever instance awoke last is the one Instance returns.
	/// </summary>
	private static TrackGenerator _instance;
	
	public RaceData RaceData;

	public GameObject PlayerLocator;
	public GameObject OpponentLocator;

	public bool LevelFinishedLoading = false;

	public static TrackGenerator Instance
	{
		get{return _instance;}
	}
	
	private List<Gate> _gates;
	
	private List<AiSpline.Exit> _splineExits = new List<AiSpline.Exit>();
	
	public List<AiSpline.Exit> SplineExits{
		get { return _splineExits; }
		set { _splineExits = value; }
	}
	
	private List<SetLaneLocks> _laneLocks;
	
	private List<AiSpline> _customSplineList = new List<AiSpline>();
	
	/// <summary>
	/// Makes AddExits run its work only once, even if it is called again.
	/// </summary>
	private bool _exitsAdded = false;
	
	/// <summary>
	/// Created lazily by InitializeLaneLockList and left null when no lane lock names a custom
	/// spline.
	/// </summary>
	private Dictionary<AiSpline, List<SetLaneLocks>> _customSplineLaneLocks;
	
	public Dictionary<AiSpline, List<SetLaneLocks>> CustomSplineLaneLocks{
		get { return _customSplineLaneLocks; }
	}
	
	void Awake()
	{
		_instance = this;
		
		// A garage scene keeps Instance but skips race lookup and spline search.
		if(_trackPieces != null && _trackPieces.Count > 0 && _trackPieces[0].name.Contains("garage"))
			return;
		
		RaceData = RaceDB.GetRaceData(Profile.Instance.CurrentRaceId);

		if(RaceData == null)
			return;

		GameObject splineGO = GameObject.Find("AiSpline");
		
		if(splineGO!=null)
			Spline = splineGO.GetComponent<AiSpline>();
	}

	void Start () 
	{

		DirectorInformation.Paused = false;

		// The locators are looked up before the garage and RaceData check, so garage scenes also
		// get them.
		PlayerLocator = GameObject.Find("LOCATOR_PLAYER");
		OpponentLocator = GameObject.Find("OPPONENT_LOCATOR");

		// Managers are taken from the spline's own GameObject, and AddExits does nothing if the
		// traffic manager is missing.
		if((_trackPieces != null && _trackPieces.Count > 0 && _trackPieces[0].name.Contains("garage")) || RaceData == null)
			return;

		if(Spline != null)
		{
			_trafficManager = Spline.GetComponent<TrafficManager>();
			_policeBlockadeManager = Spline.GetComponent<PoliceBlockadeManager>();
		}
	}

	public void SetFinishSplineTime()
	{
		FinishLine finishLine = Object.FindObjectOfType<FinishLine>();
		
		if(finishLine != null && Spline != null)
		{
			// The same spline time is copied to both RaceManager and the finish line so they agree
			// on where the race ends.
			float splineTime = Spline.GetTimeAtPointWithThreshold(finishLine.transform.position, 25, true);
			
			RaceManager.Instance.FinishSplineTime = splineTime;
			
			finishLine._splineTime = splineTime;
			
			EB.Debug.Log("Setting Finish Line spline time to: " + splineTime);
		}
		else
		{
			EB.Debug.LogError("Cannot set finish spline time! Can't find finishLine or Spline");
		}
	}

	public void InitializeLaneLockList()
	{
		_laneLocks = new List<SetLaneLocks>();
		// Each lock first gets its spline time from the main Spline. Locks without a custom spline
		// go into _laneLocks, while the rest are grouped per custom spline.
		for(int i = 0; i < _trackVariantPieces.Length; i++)
		{
			SetLaneLocks[] locks = _trackVariantPieces[i].GetComponentsInChildren<SetLaneLocks>();
			
			for(int j = 0; j < locks.Length; j++)
			{
				locks[j].SetSplineTime(Spline);
			}
			if(locks.Length == 0)
				continue;
			// A piece with a single lock needs no sorting, so it is routed directly.
			if(locks.Length == 1)
			{
				if(locks[0].CustomSpline == null)
				{
					_laneLocks.Add(locks[0]);
				}
				else
				{					
					if(_customSplineLaneLocks == null)
						_customSplineLaneLocks = new Dictionary<AiSpline, List<SetLaneLocks>>();
					
					if(!_customSplineLaneLocks.ContainsKey(locks[0].CustomSpline))
					{
						_customSplineList.Add(locks[0].CustomSpline);
						_customSplineLaneLocks.Add(locks[0].CustomSpline, new List<SetLaneLocks>());
					}
					
					_customSplineLaneLocks[locks[0].CustomSpline].Add(locks[0]);
				}
			}
			else
			{
				List<SetLaneLocks> list = new List<SetLaneLocks>();
			
				for(int j = 0; j < locks.Length; j++)
				{
					if(locks[j].CustomSpline == null)
					{
						list.Add(locks[j]);
					}
					else
					{
						if(_customSplineLaneLocks == null)
							_customSplineLaneLocks = new Dictionary<AiSpline, List<SetLaneLocks>>();
					
						if(!_customSplineLaneLocks.ContainsKey(locks[j].CustomSpline))
						{
							_customSplineList.Add(locks[j].CustomSpline);
							_customSplineLaneLocks.Add(locks[j].CustomSpline, new List<SetLaneLocks>());
						}
						
						_customSplineLaneLocks[locks[j].CustomSpline].Add(locks[j]);
					}
				}

				// Only the locks within this piece are sorted; _laneLocks keeps pieces in child
				// order and sorts locks within each piece.
				locks = SortLaneLocks(list.ToArray());
			
				for(int j = 0; j < locks.Length; j++)
				{
					_laneLocks.Add(locks[j]);
					
				}
			}
		}
		
		// Custom splines are visited in the order first seen, and each group is replaced with a
		// sorted copy.
		for(int i = 0; i < _customSplineList.Count; i++)
		{
			AiSpline customSpline = _customSplineList[i];
			SetLaneLocks[] locks = SortLaneLocks( _customSplineLaneLocks[customSpline].ToArray());
			
			List<SetLaneLocks> list = new List<SetLaneLocks>();
			
			for(int j = 0; j < locks.Length; j++)
			{
				list.Add(locks[j]);
			}
			
			_customSplineLaneLocks[customSpline] = list;
		}
		

	}

	public List<SetLaneLocks> LaneLockList
	{
		get { return _laneLocks; }
	}
	
	/// <summary>
	/// Sorts by SplineTime ascending and returns a new array when two or more locks are given. Each
	/// pass swaps at most one adjacent out-of-order pair and recurses until a pass makes no swap.
	/// For example, times 3,1,2 become 1,3,2, then 1,2,3, then a final pass confirms the order.
	/// </summary>
	SetLaneLocks[] SortLaneLocks(SetLaneLocks[] locks)
	{
		if(locks.Length < 2)
			return locks;
		
		SetLaneLocks[] results = new SetLaneLocks[locks.Length];
		results[0] = locks[0];

 		// Becomes true after the first swap, so later out-of-order pairs in this pass are copied
 		// unchanged and left for the next recursion.
 		bool sorted = false;

		for(int i=1;i<locks.Length;i++)
		{						
			if(locks[i].SplineTime < locks[i-1].SplineTime && !sorted)
			{
				results[i-1] = locks[i];
				results[i] = locks[i-1];

				sorted = true;
			}
			else
			{
				results[i] = locks[i];
			}
		}
		
		if(sorted)
			return SortLaneLocks(results);

		return results;
	}

	/// <summary>
	/// Must run as a coroutine because each group's components are pre-initialized, and the main
	/// pieces are initialized only after an end-of-frame wait.
	/// </summary>
	public IEnumerator AddTrackPieceComponentCulling()
	{
		GameObject z_track_variant = GameObject.Find("z_track_variant");
		
		List<TrackPieceComponentCulling> tpccs = new List<TrackPieceComponentCulling>();

		if(z_track_variant != null)
		{

			_trackVariantPieces = z_track_variant.GetComponentsInChildren <TrackPieceVariant>();
			
			for(int i =0; i < _trackVariantPieces.Length; i++)
			{
				TrackPieceComponentCulling tpcc = _trackVariantPieces[i].gameObject.GetComponent<TrackPieceComponentCulling>();
				
				if(tpcc==null)
					tpcc = _trackVariantPieces[i].gameObject.AddComponent<TrackPieceComponentCulling>();
				
				tpccs.Add(tpcc);
					
				// Variant pieces are pre-initialized with true and initialized in the same frame,
				// before the main pieces are handled.
				tpcc.PreInitialize(true);

			}
			
			for(int i = 0; i < tpccs.Count; i++)
				tpccs[i].Initialize();
		}
		
		yield return new WaitForEndOfFrame();
		
		tpccs = new List<TrackPieceComponentCulling>();
		
		
		for(int i =0; i < _trackPieces.Count; i++)
		{
			TrackPieceComponentCulling tpcc = _trackPieces[i].gameObject.GetComponent<TrackPieceComponentCulling>();
			
			if(tpcc==null)
				tpcc = _trackPieces[i].gameObject.AddComponent<TrackPieceComponentCulling>();
			
			tpccs.Add(tpcc);
				
			tpcc.PreInitialize(false);
			
			// Only the final track piece is flagged to re-enable its colliders when the race ends.
			if(i == _trackPieces.Count - 1)
			{
				tpcc.EnableCollidersOnRaceEnd = true;				
			}
		}
		
		yield return new WaitForEndOfFrame();
		
		for(int i = 0; i < tpccs.Count; i++)
			tpccs[i].Initialize();
		
		// Exits are added last, after all culling components exist.
		AddExits();
	}
	public void SetGates()
	{
		StartCoroutine(WaitToSetGates());
	}
	
	/// <summary>
	/// StartCoroutine runs this up to its first yield, so _gates is assigned before SetGates
	/// returns. It then polls each frame until AddTrackPieceComponentCulling has found variant
	/// pieces.
	/// </summary>
	IEnumerator WaitToSetGates()
	{
		_gates = new List<Gate>();
		while(_trackVariantPieces.Length == 0)
			yield return null;
		
		// RaceManager receives the same list instance that the Gates property returns, so gates
		// added below appear through both.
		RaceManager.Instance.GateList = _gates;

		for(int i =0; i < _trackVariantPieces.Length; i++)
		{
			Gate gate = _trackVariantPieces[i].GetComponent<Gate>();
			
			if(gate != null)
				RaceManager.Instance.GateList.Add(gate);
		}	
		
		RaceManager.Instance.SetupGates();
	}
	
	/// <summary>
	/// The first read starts gate setup and may return a list that fills in over later frames.
	/// </summary>
	public List<Gate> Gates
	{
		get
		{
			if(_gates == null)
				SetGates();
			return _gates;
		}
	}
	
	void AddExits()
	{
		if(Spline == null || _exitsAdded)
			return;
	
		if(_trafficManager == null)
			return;
			
		GameObject z_track_variant = GameObject.Find("z_track_variant");
		SetSplineLaneTime[] setSplineArr = z_track_variant != null ? z_track_variant.GetComponentsInChildren<SetSplineLaneTime>() : new SetSplineLaneTime[0];

		foreach(SetSplineLaneTime setSplineLane in setSplineArr)
		{
			// Only markers affecting all cars or traffic become exits; all others are skipped.
			if(setSplineLane._affectedType != SetSplineLaneTime.CarType.All && setSplineLane._affectedType != SetSplineLaneTime.CarType.Traffic)
				continue;
			
			AiSpline.Exit exitPoint = new AiSpline.Exit();
			
			exitPoint.type = setSplineLane._type;
			
			if(setSplineLane._setAllLanes)
			{
				exitPoint.setAllLanes = true;
			}
			else
			{
				exitPoint.fromLane = setSplineLane._fromLane;
				exitPoint.toLane = setSplineLane._toLane;
			}
			
			exitPoint.affectTraffic = true;
			
			exitPoint.lastTrafficSpline = setSplineLane._disableTrafficRepositioning;
			
			exitPoint.fromTime = setSplineLane._fromTime;
			exitPoint.toTime = setSplineLane._toTime;
			
			switch(setSplineLane._type)
			{
			   case SetSplineLaneTime.Type.TO_CUSTOM:
			   {
					exitPoint.fromSpline = Spline;
					exitPoint.toSpline = setSplineLane._toSpline;
			   }
			   break;
				
				case SetSplineLaneTime.Type.TO_MAIN:
				{
					exitPoint.fromSpline = setSplineLane._fromSpline;
					exitPoint.toSpline = Spline;
				}
				break;
				
				case SetSplineLaneTime.Type.SAME_SPLINE:
				{
					exitPoint.fromSpline = Spline;
					exitPoint.toSpline = Spline;
					
					// A SAME_SPLINE marker stays on the main spline unless _useMainSpline is
					// false, in which case both ends use its own _fromSpline.
					if(!setSplineLane._useMainSpline)
					{
						exitPoint.fromSpline = setSplineLane._fromSpline;
						exitPoint.toSpline = setSplineLane._fromSpline;
					}
				}
				break;
			}
			
			// An exit with a missing spline is logged but still added to SplineExits.
			if(exitPoint.fromSpline == null)
			{
				EB.Debug.LogError("PROBLEM! PROBLEM! PROBLEM! SEE ALEX! SetSplineLaneTime is missing FROM Spline on object: " + setSplineLane.name);
			}
			else if(exitPoint.toSpline == null)
			{
				EB.Debug.LogError("PROBLEM! PROBLEM! PROBLEM! SEE ALEX! SetSplineLaneTime is missing TO Spline on object: " + setSplineLane.name);
			}
			
			SplineExits.Add(exitPoint );
		}
		
		// The traffic manager receives a sorted copy of the full exit list each time exits are
		// added.
		_trafficManager.SortedExits = _trafficManager.SortExits(SplineExits);
		
		_exitsAdded = true;
	}
	
	public void ResetBoxColliders()
	{
		if(RaceManager.Instance != null)
		{
			// Culling is turned back on for every piece except the last. Then, for the piece pair
			// whose spline times strictly bracket the driver, culling is turned off. The local
			// driver takes precedence over the opponent. A time exactly equal to a piece's time
			// matches no pair, so all pieces stay culled.
			for(int i = 0; i < _trackPieces.Count-1; i++)
			{
				_trackPieces[i].GetComponent<TrackPieceComponentCulling>().EnableCulling(true);
			}

			if(RaceManager.Instance.LocalAiDriver != null)
			{				
				float playerSplineTime = RaceManager.Instance.LocalAiDriver.MainSplineTime;
				
				for(int i = 0; i < _trackPieces.Count-1; i++)
				{
					TrackPieceComponentCulling currentPieceCulling = _trackPieces[i].GetComponent<TrackPieceComponentCulling>();

					TrackPieceComponentCulling nextPieceCulling = _trackPieces[i+1].GetComponent<TrackPieceComponentCulling>();
				
					
					if(playerSplineTime > currentPieceCulling._splineTime && playerSplineTime < nextPieceCulling._splineTime)
					{
						currentPieceCulling.EnableCulling(false);
						nextPieceCulling.EnableCulling(false);
						break;
					}
				}
			}
			else if(RaceManager.Instance.OpponentAiDriver != null)
			{
				float opponentSplineTime = RaceManager.Instance.OpponentAiDriver.MainSplineTime;

				for(int i = 0; i < _trackPieces.Count-1; i++)
				{
					TrackPieceComponentCulling currentPieceCulling = _trackPieces[i].GetComponent<TrackPieceComponentCulling>();
					
					TrackPieceComponentCulling nextPieceCulling = _trackPieces[i+1].GetComponent<TrackPieceComponentCulling>();
					
					if(opponentSplineTime > currentPieceCulling._splineTime && opponentSplineTime < nextPieceCulling._splineTime)
					{
						currentPieceCulling.EnableCulling(false);
						nextPieceCulling.EnableCulling(false);
						break;
					}
				}
			}
		}
	}
	
	public void OnRestartRace()
	{
		// Re-running Start resets pause and re-finds the locators and managers for the restarted
		// race.
		Start();
		
		if(_trackPieces == null || _trackPieces.Count == 0)
			return;
		
		// As in ResetBoxColliders, the last piece is excluded. Here, culling is turned off for all
		// other pieces.
		for(int i = 0; i < _trackPieces.Count-1; i++)
		{
			TrackPieceComponentCulling tpcc = _trackPieces[i].GetComponent<TrackPieceComponentCulling>();
			
			if(tpcc != null)
				tpcc.EnableCulling(false);
			else
				Debug.LogError("Was not able to find TrackPieceComponentCulling on " + _trackPieces[i].name);
		}
		
		if(Spline != null)
		{	
			// DontRequireReceiver lets spline children without an OnRestartRace handler ignore the
			// message.
			Spline.BroadcastMessage("OnRestartRace", SendMessageOptions.DontRequireReceiver);
		}
	}
}
