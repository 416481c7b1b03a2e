/*
 * Replays a recorded ranked-race opponent as a ghost car by moving it along the track spline from
 * stored data instead of physics. Start loads the opponent rows and an animation curve that maps
 * race time to spline time, works out the finish spline time, and moves the car onto the "ghost"
 * layer. Each LateUpdate during a started or finished race turns race time into a spline time,
 * advances the data index, applies any recorded lane change, and places the car. Before the race
 * it records the start position and the model's offset from the lane. Drift races are skipped
 * throughout.
 */
using UnityEngine;
using System.Collections.Generic;


public class RankedRaceDriver : MonoBehaviour
{
	private const float RACE_START_SMOOTH_TIME = 5f;

	/// <summary>
	/// Maps race time in seconds to spline time. It is replaced from RankedRacesManager at start,
	/// and UpdateSplineTime extrapolates past its last key.
	/// </summary>
	public AnimationCurve _raceDataCurve = null;

	/// <summary>
	/// Index of the first data row whose spline time (element 1) is not yet passed. It only moves
	/// forward.
	/// </summary>
	private int _currentIndex = 0;

	private float _currentSplineTime;
	private float _mainSplineTime = 0f;
	private float _previousSplineTime = 0f;

	private bool _changingLanes = false;
	/// <summary>
	/// Fractional lane position that eases toward _currentLane. The whole part and the fraction
	/// pick the two lanes to blend between.
	/// </summary>
	private float _laneBlend = 1f;
	private int _currentLane = 1;

	private float _splineLength;

	private Vector3 _positionFromPrevious = Vector3.zero;
	private float _laneChangeProgress = 0f;
	
	private float _lastSplineTime;
	/// <summary>
	/// Spline time per second. Reused to extrapolate once the curve runs out.
	/// </summary>
	private float _splineIncrementSpeed;
	
	private AiSpline _currentAiSpline = null;
	private AiSpline _previousAiSpline = null;
	private AiSpline _mainSpline;
	
	private GameObject _model;
	private Vector3 _lastPosition = Vector3.zero;
	private Vector3 _modelOffset = Vector3.zero;
	private bool _modelOffsetFixed = false;
	
	private bool _initialized;
	
	private float _finishLineSplineTime;

	private float _speed;
	private PlayerController _playerController;
	private float _splineTimeIncrementPerSecond = 0.01f;

	/// <summary>
	/// Opponent rows: element 0 is a time, element 1 a spline time, element 2 a lane.
	/// </summary>
	private List<float[]> _data;
	private List<float> _splineTimePerTenthSecond = null;
	
	private CarVisuals _carVisuals = null;

	private Vector3 _originalPosition = Vector3.zero;

	private bool _isDrag;
	private float _totalDistance;
	private FinishLine _finishLine;

	/// <summary>
	/// A quarter mile and a hundred feet, in metres.
	/// </summary>
	private float _quarterMileDistance = 402.336f;
	private float _hundredFootDistance = (30.48f);

	private float _distanceTravelled;
	private float _quarterMileSplineTime;
	private float _hundredFootSplineTime;
	private float _rankedMatchFinishTime;

	private bool _ignoreServerValues;
	
	private float _defaultHundredFootTime = 2.9f;
	private float _defaultQuarterMileTime = 13f;

	private float _defaultQuarterTime = 30f;
	private float _defaultHalfTime = 52.5f;
	private float _defaultThreeQuarterTime = 75f;
	private float _defaultFinishTime = 100f;

	public float CurrentSplineTime
	{
		get { return _currentSplineTime; }
	}

	public float MainSplineTime
	{
		get { return _mainSplineTime; }
	}

	public float PreviousSplineTime
	{
		get { return _previousSplineTime; }
	}

	public int CurrentLane
	{
		get { return _currentLane; }
	}

	public AiSpline CurrentAiSpline
	{
		get { return _currentAiSpline; }
		set { _currentAiSpline = value; }
	}

	public float Speed
	{
		get { return _speed; }
	}

	public PlayerController PlayerController
	{
		set { _playerController = value; }
	}

	public float FinishTime
	{
		get
		{
			// The finish time is element 0 of the last row. With no data or a null last row it
			// logs an error and returns 100.
			if (_data != null && _data.Count > 0)
			{
				float[] lastData = _data[_data.Count - 1];
				if (lastData != null)
				{
					return lastData[0];
				}
			}

			EB.Debug.LogError("Could not find valid finish time in ranked race data, setting finish time to _defaultFinishTime: " + _defaultFinishTime + "!");
			return _defaultFinishTime;
		}
	}

	public float RankedMatchFinishTime
	{
		get { return _rankedMatchFinishTime; }
	}
	
	void Start()
	{
		_carVisuals = gameObject.GetComponent<CarVisuals>();

		InitializeRankedMatchBehavior();
	}

	public void ChangeLanes(AiSpline spline, int lane, float time)
	{
		// The lane is clamped to the spline's lanes, so lane 5 on a 3-lane spline becomes 2. Only
		// a different spline moves the current spline and time into the previous slots and takes
		// the given time.
		_currentLane = Mathf.Clamp(lane, 0, spline.Lanes.Length-1);
		if (spline != _currentAiSpline)
		{
			_previousAiSpline = _currentAiSpline;
			_currentAiSpline = spline;
			_previousSplineTime = _currentSplineTime;
			_currentSplineTime = time;
		}
		else
		{
			_previousAiSpline = spline;
		}
		_changingLanes = true;
		_laneChangeProgress = 0;
	}
	
	private void LateUpdate()
	{
		// Drift races get no ghost movement at all.
		if (RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.DRIFT)
		{
			return;
		}
		if (!_initialized || _currentAiSpline == null)
		{
			return;
		}
		
		//Check for Race start or race finish explicitly. Don't do this if race is in the setup phase.
		if (RaceManager.Instance.RaceState == RaceManager.RACE_STATE.STARTED || RaceManager.Instance.RaceState == RaceManager.RACE_STATE.FINISHED)
		{
			UpdateSplineTime();
			UpdateRankedMatchFromData();

			// Distance moved since last frame, added to _distanceTravelled.
			float scale = (_lastPosition - transform.position).magnitude;
			
			if (_lastPosition != transform.position)
			{
				// Turning starts only after one second of race time. The unbraced if covers just
				// the next statement, which eases the heading toward the direction of travel at
				// 4×deltaTime.
				if(_playerController.TotalRaceTime > 1f)
				
					transform.forward = Vector3.Lerp(transform.forward, transform.position - _lastPosition, Time.deltaTime*4f);

				_lastPosition = transform.position;

				_distanceTravelled += scale;
			}
		}
		else
		{
			// Refreshed every pre-race frame, so drag movement starts from the latest pre-race
			// position.
			_originalPosition = transform.position;
			if(_model == null)
			{
				_model = EB.Util.GetObjectExactMatch(gameObject, "Model");
			}
			if(_model != null)
			{
				// Offset from the lane's point at spline time 0. It is added to every street
				// position so the car keeps its grid placement.
				_modelOffset = transform.position - _currentAiSpline.GetPosition(0, _currentLane);
			}
		}
		
	}

	private void InitializeRankedMatchBehavior()
	{
		// Without data the method returns before _initialized is set, so LateUpdate never moves
		// the car.
		_data = RankedRacesManager.Instance.OpponentTimes;

		if (_data == null)
		{
			EB.Debug.LogError("COULD NOT FIND PREVIOUS RACE DATA!");
			return;
		}

		SetupAnimationCurve();
		
		_rankedMatchFinishTime = FinishTime;

		_finishLineSplineTime = FindObjectOfType<FinishLine>()._splineTime;
		
		_mainSpline = TrackGenerator.Instance.Spline;
		_currentAiSpline = _mainSpline;
		_splineLength = _mainSpline.SplineLength;

		float carExtents = GetComponent<Collider>().bounds.extents.z * 0.5f;

		_finishLine = FindObjectOfType<FinishLine>();

		float finishLineExtents = 0f;
		if (_finishLine != null)
		{
			BoxCollider finishCollider =
				EB.Util.GetObjectExactMatch(_finishLine.gameObject, "Collider").GetComponent<BoxCollider>();

			finishLineExtents = finishCollider.size.z * 0.5f;
		}

		if (RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.DRAG)
		{
			// For drag races the finish is the curve's final spline time.
			_finishLineSplineTime = _raceDataCurve[_raceDataCurve.length - 1].value;
		}
		else
		{
			// Pulls the finish back by the car's extent term and half the finish collider's depth.
			// Each is divided by the spline length to turn metres into spline time.
			_finishLineSplineTime = RaceManager.Instance.FinishSplineTime - carExtents / _splineLength -
			                        finishLineExtents / _splineLength;
		}

		//------- Set a non colliding layer for GhostRacer ---------
		int ghostLayer = LayerMask.NameToLayer("ghost");
		gameObject.layer = ghostLayer;
		WheelCollider[] wheels = gameObject.GetComponentsInChildren<WheelCollider>();
		foreach (WheelCollider wheel in wheels)
		{
			wheel.gameObject.layer = ghostLayer;
		}
		//------------------------------------------------------------

		_lastPosition = transform.position;
		
		if (RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.DRAG ||
		    RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.DRIFT)
		{
			_currentLane = 0;
		}
		else
		{
			// The starting lane is element 2 of the opponent's first row minus one. _laneBlend
			// starts there, so there is no visible slide at the start.
			_currentLane = ((int) RankedRacesManager.Instance.Opponent.times[0][2]) - 1;
			_laneBlend = _currentLane;
		}
		if (RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.DRAG)
		{
			_isDrag = true;
			if (_finishLine != null)
			{
				// Drag distance is how far ahead the finish line lies along the car's local z
				// axis.
				_totalDistance = transform.InverseTransformPoint(_finishLine.transform.position).z - carExtents /_splineLength -
				                 finishLineExtents / _splineLength;
			}
		}
		
		_initialized = true;
	}

	private void SetupAnimationCurve()
	{
		_raceDataCurve = RankedRacesManager.Instance.RankedRaceDataCurve;
	}

	private void UpdatePosition()
	{
		Vector3 newPos  = Vector3.zero;
		switch (RaceManager.Instance.RaceData.RaceType)
		{
			case RaceDB.RACE_TYPE.STREET:
				// Example: with _laneBlend at 1.25, the car sits 75% on lane 1 and 25% on lane 2.
				_laneBlend = Mathf.Lerp(_laneBlend, _currentLane, Time.deltaTime * 1.5f);
				float blendAmount = _laneBlend - Mathf.FloorToInt(_laneBlend);
				float progress = (_currentSplineTime / _raceDataCurve[_raceDataCurve.length - 1].value) * _finishLineSplineTime;
				Vector3 lastPosition = _currentAiSpline.GetPosition(_currentSplineTime, Mathf.FloorToInt(_laneBlend));
				Vector3 nextPosition = _currentAiSpline.GetPosition(_currentSplineTime, Mathf.CeilToInt(_laneBlend));

				newPos = lastPosition * (1 - blendAmount) + nextPosition * blendAmount + _modelOffset;

				//If initial race start, smoothly lerp into position

				if (_playerController.TotalRaceTime < RACE_START_SMOOTH_TIME)
				{
					// For the first five seconds the car eases in with factor (t/5)³. At t = 2.5 s
					// it moves 12.5% of the way each frame.
					transform.position = Vector3.Lerp(transform.position, newPos, Mathf.Pow(_playerController.TotalRaceTime / 5f, 3));
					return;
				}
			
				break;
			
			case RaceDB.RACE_TYPE.DRAG:
				// Position scales linearly with progress: halfway to the finish spline time puts
				// the car at half of _totalDistance from its start.
				float dragProgress = _currentSplineTime / _finishLineSplineTime;
				newPos = _originalPosition + new Vector3(0f, 0f, _totalDistance * dragProgress);
				break;
			default:
				break;
		}
		transform.position = newPos;
	}

	private void UpdateRankedMatchFromData()
	{
		// Recorded lane changes are ignored during the five-second start blend so they don't fight
		// the ease-in.
		UpdateCurrentIndex();
		
		//--------------------- GHOST RACER HANDLING OF FORWARD/BACKWARD COASTER(USE LANES)----------
		if (_currentIndex < _data.Count && _playerController.TotalRaceTime > RACE_START_SMOOTH_TIME)
		{
			int dataLane = (int) _data[_currentIndex][2];
			if (dataLane != _currentLane)
			{
				ChangeLanes(_mainSpline, dataLane, _currentSplineTime);
			}
		}
		//-------------------------------------------------------------------------------------------

		//Apply position changes
		UpdatePosition();
		
		// UpdateSplineTime compares against this value next frame to measure speed, so it has to
		// be set after positioning.
		_lastSplineTime = _currentSplineTime;
	}

	//Updates the spline, for spacing and time purposes - looked at and applies the data animation curve. If that is at the end, it will manually increment _current
	void UpdateSplineTime()
	{
		float lastSplineTime = _currentSplineTime;
		
		if (_playerController.TotalRaceTimeFromUpdate <
		    _raceDataCurve.keys[_raceDataCurve.keys.Length - 1].time)
		{
			_currentSplineTime = _raceDataCurve.Evaluate(_playerController.TotalRaceTimeFromUpdate);
			// Speed is spline time gained since last frame divided by the frame time.
			_splineIncrementSpeed = (_currentSplineTime - _lastSplineTime) / Time.deltaTime;

		}
		else
		{
			if (_splineIncrementSpeed == 0f)
			{
				// Fallback when no speed was measured: the slope of the last two keys. Keys (10 s,
				// 0.9) and (12 s, 1.0) give 0.05 per second.
				_splineIncrementSpeed =
					Mathf.Abs(_raceDataCurve.keys[_raceDataCurve.keys.Length-1].value - _raceDataCurve.keys[_raceDataCurve.keys.Length-2].value) 
					/  Mathf.Abs(_raceDataCurve.keys[_raceDataCurve.keys.Length-1].time - _raceDataCurve.keys[_raceDataCurve.keys.Length-2].time);
			}
			_currentSplineTime += Time.deltaTime * _splineIncrementSpeed;
			
		}
	}

	void UpdateCurrentIndex()
	{
		// The index may reach _data.Count, which is why the caller checks it before reading.
		while (_currentIndex < _data.Count && _currentSplineTime > _data[_currentIndex][1])
		{
			_currentIndex++;
		}
	}
}
