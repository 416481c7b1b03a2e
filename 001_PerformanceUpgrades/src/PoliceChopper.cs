/*
 * Drives a helicopter that follows the local player along the track spline and, during a chopper
 * section, sweeps a laser line around the player's car until an EMP locks steering. Update first
 * waits for RaceManager's local driver, then subscribes to lane-change, nitrous and race-state
 * events. From then on it moves the chopper and updates the laser each frame. While
 * InChopperSection is true, setting CurrentChopperPath to LEFT or RIGHT starts the section and
 * picks a lane. The EMP timer then counts up, and each lane change pushes it back. Firing nitrous
 * first ends the section as an evasion. Otherwise, once the timer passes the tuned lock time,
 * steering is locked for a tuned duration and then released. Events are unsubscribed when the race
 * finishes or the object is destroyed.
 */
using UnityEngine;
	
public class PoliceChopper : MonoBehaviour 
{
	/// <summary>
	/// Assigned in Awake, so the most recently awakened chopper is the one Instance returns.
	/// </summary>
	static PoliceChopper _instance = null;
	static public PoliceChopper Instance { get { return _instance; } }
	
	/// <summary>
	/// Lane indices handed to Spline.GetPosition when the path is LEFT or RIGHT.
	/// </summary>
	public int _leftMostLane = 0;
	public int _rightMostLane = 3;
	/// <summary>
	/// Heights above the spline used for the INACTIVE and FINISHED paths, and when outside a
	/// section.
	/// </summary>
	public float _inactiveHeight = 15.0f;
	public float _finishedHeight = 50.0f;
	
	/// <summary>
	/// Kept at the chopper's horizontal position, 2 units above the smoothed target height.
	/// </summary>
	public Transform _probeAnchor;
	
	/// <summary>
	/// Besides setting the hover height for LEFT and RIGHT, any nonzero value stops the laser sweep
	/// in UpdateLaser while the timer keeps running.
	/// </summary>
	private float _targetHeight = 0.0f;
	private float _lastTargetHeight = 0.0f;
	
	AiDriver _aiDriver;
	
	Vector3 _lastPosition = Vector3.zero;
	Vector3 _splineOffsetToUse = Vector3.zero;
	
	/// <summary>
	/// Radius of the ring of laser target points around the player car. The sweep shrinks it to
	/// 0.75, 0.5 and 0.25 of this, then to the centre.
	/// </summary>
	float _empLaserRadius = 5.0f;
	Vector3 _currentLaserTargetOffset = Vector3.zero;
	Vector3 _lastLaserTargetOffset = Vector3.zero;
	
	bool _initialized = false;
	
	bool _inChopperSection = false;
	
	/// <summary>
	/// Which quarter of the lock time the laser sweep is in, from 0 to 3.
	/// </summary>
	int _targettingIndex = 0;
	
	Renderer[] _renderers;
	
	public float TargetHeight { set { _targetHeight = value;}}
	
	public enum ChopperPath{ LEFT = 0, RIGHT = 1, INACTIVE = 2, FINISHED = 3}
	
	ChopperPath _currentChopperPath = ChopperPath.INACTIVE;
	public bool InChopperSection{ get { return _inChopperSection;} set { _inChopperSection = value;}}
	
	/// <summary>
	/// The setter is ignored unless a section is in progress. A non-INACTIVE value on an inactive
	/// chopper starts the section through BeginSection. INACTIVE ends the section. INACTIVE and
	/// FINISHED keep the previous lane.
	/// </summary>
	public ChopperPath CurrentChopperPath 
	{ 
		get { return _currentChopperPath;}
		set { 
			if (!_inChopperSection)
			{
				return;
			}
			if (!_isActive && value != ChopperPath.INACTIVE)
			{
				BeginSection();	
			}
			if (value == ChopperPath.INACTIVE)
			{
				_inChopperSection = false;	
			}
			_currentChopperPath = value; 
			
			switch(_currentChopperPath)
			{
				case ChopperPath.LEFT:
				_currentLane = _leftMostLane;
				break;
				
				case ChopperPath.RIGHT:
				_currentLane = _rightMostLane;
				break;
			}
		}		
	}	
	
	int _currentLane = 0;
	
	bool _isActive = false;	
	bool _helicopterVisible = true;
	LineRenderer _lineRenderer;
	
	public void SetActive(bool enable)
	{
		_isActive = enable;	
	}
	
	/// <summary>
	/// The early return skips redundant toggles. _helicopterVisible starts true, so the call in
	/// Start really hides the renderers, which Start must gather first.
	/// </summary>
	public void ShowHelicopter(bool show)
	{
		if(_helicopterVisible == show)
			return;
		
		_helicopterVisible = show;
		
		for(int i = 0; i < _renderers.Length; i++)
		{
			_renderers[i].enabled = show;	
		}
	}
	
	float _empTimer = 0.0f;
	/// <summary>
	/// Counts up toward the lock time before the EMP, then is reused as the countdown of the
	/// steering lock.
	/// </summary>
	public float EMPTimer { get { return _empTimer; } set { _empTimer = value; } }
	
	bool _empFired = false;
	public bool EMPFired { get { return _empFired; } set {_empFired = value;}}
	
	bool _steeringLocked = false;
	
	private void Awake()
	{
		_instance = this;
	}
	
	// Use this for initialization
	void Start () 
	{
		// Both line points start on the chopper, which draws no visible beam. The same collapse is
		// used later to hide the laser.
		GetComponent<Animation>().clip.wrapMode = WrapMode.Loop;
		GetComponent<Animation>().Play();
		_lineRenderer = gameObject.GetComponent<LineRenderer>();
		_lineRenderer.SetWidth(0.1f, 0.1f);
		_lineRenderer.SetVertexCount(2);
		_lineRenderer.SetPosition(0, transform.position);
		_lineRenderer.SetPosition(1, transform.position);
		
		_renderers = gameObject.GetComponentsInChildren<Renderer>();
		
		ShowHelicopter(false);
	}
	
	/// <summary>
	/// _eventsDetached stops the handlers being removed twice, since both race finish and OnDestroy
	/// call DetachEvents.
	/// </summary>
	bool _eventsDetached = false;
	void OnRaceStateChanged(RaceManager.RACE_STATE raceState)
	{
		if (raceState == RaceManager.RACE_STATE.FINISHED)
		{
			DetachEvents();
		}
	}
	
	void DetachEvents()
	{
		if (_eventsDetached)
		{
			return;	
		}
		if (RaceManager.Instance.LocalPlayerCarEngine != null)
		{
			// Removing a freshly created delegate works because delegates for the same instance
			// method compare equal.
			RaceManager.Instance.LocalPlayerCarEngine.CarNOS.OnStartNitrous -= new EB.Action(OnStartNitrous);
		}
		if (RaceManager.Instance.LocalAiDriver != null)
		{
			RaceManager.Instance.LocalAiDriver.OnChangeLaneLeft -= new EB.Action(OnChangeLaneLeft);
			RaceManager.Instance.LocalAiDriver.OnChangeLaneRight -= new EB.Action(OnChangeLaneRight);	
		}
		RaceManager.Instance.OnRaceStateChanged -= new EB.Action<RaceManager.RACE_STATE>(OnRaceStateChanged);
		_eventsDetached = true;
	}
	
	void OnDestroy()
	{
		DetachEvents();
	}
	
	void OnChangeLaneLeft()
	{
		// A lane change during an armed section subtracts the tuned amount from the timer,
		// delaying the EMP.
		if ( _isActive == true && _inChopperSection == true && _empFired == false)
		{
			_empTimer -= GameplayTuning.Instance.GETAWAY_CHOPPER_LANE_CHANGE_EMP_TIME_ADD;	
		}
	}
	void OnChangeLaneRight()
	{
		if ( _isActive == true && _inChopperSection == true && _empFired == false)
		{
			_empTimer -= GameplayTuning.Instance.GETAWAY_CHOPPER_LANE_CHANGE_EMP_TIME_ADD;	
		}
	}
	
	HudUI _hudUI = null;
	
	/// <summary>
	/// Resets all per-section state, so the laser sweep restarts from stage 0 with a zero offset,
	/// which triggers fresh random points.
	/// </summary>
	public void BeginSection()
	{
		_inChopperSection = true;
		_isActive = true;
		_empFired = false;
		_empTimer = 0.0f;
		_steeringLocked = false;
		_targettingIndex = 0;
		_currentLaserTargetOffset = Vector3.zero;
		ShowHelicopter(true);
	}
	
	public void OnStartNitrous()
	{
		// Nitrous before the EMP counts as an evasion. Marking _empFired stops the timer without
		// locking steering, so UpdateLaser falls through to the collapsed-beam branch.
		if (_inChopperSection && _isActive && !_empFired)
		{
			_inChopperSection = false;
			_empFired = true;
			CurrentChopperPath = ChopperPath.INACTIVE;
			// The HudUI component is looked up once through WindowManager and cached for later
			// evasions.
			if (_hudUI == null)
			{
				_hudUI = WindowManager.Instance.GetWindow(FastWindowLayer.Screen,"HudUI").window.GetComponent<HudUI>();
			}
			if (_hudUI != null)
			{
				_hudUI.ShowFeedback("EMP EVASION",_hudUI._perfect,1.0f,0.5f,false, null);
			}
		}
	}
	
	void Update()
	{
		if(!_initialized)
		{
			// The subscriptions happen once, when the local driver first exists.
			// LocalPlayerCarEngine is then assumed to be present as well.
			if(RaceManager.Instance != null && RaceManager.Instance.LocalAiDriver != null)
			{
				_aiDriver = RaceManager.Instance.LocalAiDriver;
				RaceManager.Instance.LocalAiDriver.OnChangeLaneLeft += new EB.Action(OnChangeLaneLeft);
				RaceManager.Instance.LocalAiDriver.OnChangeLaneRight += new EB.Action(OnChangeLaneRight);
				RaceManager.Instance.LocalPlayerCarEngine.CarNOS.OnStartNitrous += new EB.Action(OnStartNitrous);
				RaceManager.Instance.OnRaceStateChanged += new EB.Action<RaceManager.RACE_STATE>(OnRaceStateChanged);
				
				_initialized = true;
			}
		}	
		else
		{
			UpdateHelicopterPosition();
			UpdateLaser();
		}
	}
	
	/// <summary>
	/// Distance ahead of the player the chopper aims for. Dividing by SplineLength gives spline
	/// time, e.g. 40 / 4000 = 0.01 ahead.
	/// </summary>
	const float _splineOffsetDistance = 40.0f;
	void UpdateHelicopterPosition()
	{
		// Eases the height toward _targetHeight at rate 3 per second. At 60 fps each frame closes
		// about 5% of the remaining gap.
		float targetHeight = Mathf.Lerp(_lastTargetHeight,_targetHeight,Time.deltaTime * 3.0f);
		_lastTargetHeight = targetHeight;
		
		if(RaceManager.Instance.RaceState == RaceManager.RACE_STATE.STARTED)
		{	
			Vector3 splineOffset = Vector3.zero;
			if (_inChopperSection)
			{
				switch(CurrentChopperPath)
				{
					case ChopperPath.LEFT:
					case ChopperPath.RIGHT:
					splineOffset = TrackGenerator.Instance.Spline.GetPosition(_aiDriver.MainSplineTime+ (_splineOffsetDistance/TrackGenerator.Instance.Spline.SplineLength),_currentLane) + (Vector3.up*targetHeight);					
					break;
					
					case ChopperPath.INACTIVE:
					splineOffset = TrackGenerator.Instance.Spline.GetPosition(_aiDriver.MainSplineTime+ (_splineOffsetDistance/TrackGenerator.Instance.Spline.SplineLength),_currentLane) + (Vector3.up*_inactiveHeight);					
					break;
					
					case ChopperPath.FINISHED:
					splineOffset = TrackGenerator.Instance.Spline.GetPosition(_aiDriver.MainSplineTime+ (_splineOffsetDistance/TrackGenerator.Instance.Spline.SplineLength),_currentLane) + (Vector3.up*_finishedHeight);									
					break;
				}
				// Smoothing happens in two stages: the aim point eases at rate 1 per second, then
				// the transform eases toward it at rate 10 per second.
				_splineOffsetToUse = Vector3.Lerp(_splineOffsetToUse,splineOffset,Time.deltaTime * 1.0f);
				
				if (_probeAnchor != null)
				{
					_probeAnchor.position = new Vector3(transform.position.x, _splineOffsetToUse.y + 2.0f, transform.position.z);
				}
			}
			else
			{
				// Outside a section the chopper aims 25 units ahead at the inactive height, and
				// hides once the smoothed aim point is within 1 unit of it.
				splineOffset = TrackGenerator.Instance.Spline.GetPosition(_aiDriver.MainSplineTime+ (25.0f/TrackGenerator.Instance.Spline.SplineLength),_currentLane) + (Vector3.up*_inactiveHeight);
				_splineOffsetToUse = Vector3.Lerp(_splineOffsetToUse,splineOffset,Time.deltaTime * 1.0f);
				if (Vector3.Distance(_splineOffsetToUse,splineOffset) < 1)
				{
					ShowHelicopter(false);
				}
			}
			transform.position = Vector3.Lerp(transform.position,
											_splineOffsetToUse,
											Time.deltaTime*10.0f);
			
			// The chopper faces its direction of travel. The check skips frames without movement,
			// which would give a zero forward vector.
			if(transform.position != _lastPosition)
			{
				transform.forward = (transform.position - _lastPosition);
				_lastPosition = transform.position;
			}
			
		}
	}
	
	/// <summary>
	/// An armed, unfired chopper sweeps the laser and counts up. A fired chopper with steering
	/// locked counts the lock down. Every other state collapses the beam onto the chopper.
	/// </summary>
	void UpdateLaser()
	{
		if (_isActive)
		{
			if (!_empFired)
			{
				// The sweep is drawn only while the target height is zero and the path is not
				// FINISHED. The timer below still counts in either case.
				if (_targetHeight == 0.0f && CurrentChopperPath != ChopperPath.FINISHED)
				{
					UpdateLaserPosition();
				}
				else
				{
					_lineRenderer.SetPosition(0, transform.position);
					_lineRenderer.SetPosition(1, transform.position);
				}
				if (!_empFired)
				{
					_empTimer += Time.deltaTime;
					// For example, with a lock time of 4, the EMP fires after 4 seconds of section
					// time plus any lane-change deductions.
					if (_empTimer > GameplayTuning.Instance.GETAWAY_CHOPPER_TIME_UNTIL_LOCK)
					{
						_empFired = true;
						// The same timer now holds the lock duration that the steering-locked
						// branch counts down.
						_empTimer = GameplayTuning.Instance.GETAWAY_CHOPPER_EMP_LOCK_TIME;
						_steeringLocked = true;
						RaceManager.Instance.LocalAiDriver.SteeringLocked = true;
						Debug.LogWarning("FIRING EMP - STEERING LOCKED");
						_inChopperSection = false;
						CurrentChopperPath = ChopperPath.INACTIVE;
					}
				}
			}
			else if (_steeringLocked)
			{
				_lineRenderer.SetPosition(0, transform.position);
				_lineRenderer.SetPosition(1, transform.position);
				// Steering is released once the countdown reaches zero. _empFired stays true, so
				// later frames collapse the beam.
				_empTimer -= Time.deltaTime;
				if (_empTimer <= 0.0f)
				{
					_steeringLocked = false;
					RaceManager.Instance.LocalAiDriver.SteeringLocked = false;
					Debug.LogWarning("EMP DONE - STEERING UNLOCKED");
				}
			}
			else
			{
				_lineRenderer.SetPosition(0, transform.position);
				_lineRenderer.SetPosition(1, transform.position);
			}
		}
		else
		{
			_lineRenderer.SetPosition(0, transform.position);
			_lineRenderer.SetPosition(1, transform.position);
		}
	}

	/// <summary>
	/// Splits the lock time into four quarters. In each quarter the beam end blends from the
	/// previous offset to the current one, and the offsets tighten toward the car. For example,
	/// with a lock time of 4 and a timer of 1.5, stage 1 gives timeAmount (1.5 - 1) / 1 = 0.5. A
	/// frame that changes stage returns early, leaving the beam end where the previous frame put
	/// it.
	/// </summary>
	void UpdateLaserPosition()
	{
		_lineRenderer.SetPosition(0, transform.position);

		float timeAmount = 0.0f;

		switch(_targettingIndex)
		{
			case 0:
			// A zero current offset marks a fresh sweep after BeginSection, so stage 0 picks
			// random start and target points on the ring.
			if (_currentLaserTargetOffset == Vector3.zero)
			{
				_lastLaserTargetOffset = Quaternion.Euler(new Vector3(0.0f,Random.Range(0,360),0.0f)) * Vector3.forward * _empLaserRadius;
				_currentLaserTargetOffset = Quaternion.Euler(new Vector3(0.0f,Random.Range(0,360),0.0f)) * Vector3.forward * _empLaserRadius * 0.75f;
			}
			if (_empTimer > GameplayTuning.Instance.GETAWAY_CHOPPER_TIME_UNTIL_LOCK * 0.25f)
			{
				_targettingIndex++;
				_lastLaserTargetOffset = _currentLaserTargetOffset;
				_currentLaserTargetOffset = Quaternion.Euler(new Vector3(0.0f,Random.Range(0,360),0.0f)) * Vector3.forward * _empLaserRadius * 0.5f;
				return;
			}
			else
			{
				timeAmount = _empTimer / (GameplayTuning.Instance.GETAWAY_CHOPPER_TIME_UNTIL_LOCK * 0.25f);
			}
			break;

			case 1:
			if (_empTimer > GameplayTuning.Instance.GETAWAY_CHOPPER_TIME_UNTIL_LOCK * 0.5f)
			{
				_lastLaserTargetOffset = _currentLaserTargetOffset;
				_currentLaserTargetOffset = Quaternion.Euler(new Vector3(0.0f,Random.Range(0,360),0.0f)) * Vector3.forward * _empLaserRadius * 0.25f;
				_targettingIndex++;
				return;
			}
			timeAmount = (_empTimer - (GameplayTuning.Instance.GETAWAY_CHOPPER_TIME_UNTIL_LOCK * 0.25f)) / (GameplayTuning.Instance.GETAWAY_CHOPPER_TIME_UNTIL_LOCK * 0.25f);
			break;

			case 2:
			if (_empTimer > GameplayTuning.Instance.GETAWAY_CHOPPER_TIME_UNTIL_LOCK * 0.75f)
			{
				_lastLaserTargetOffset = _currentLaserTargetOffset;
				_currentLaserTargetOffset = Vector3.zero;
				_targettingIndex++;
				return;
			}
			timeAmount = (_empTimer - (GameplayTuning.Instance.GETAWAY_CHOPPER_TIME_UNTIL_LOCK * 0.5f)) / (GameplayTuning.Instance.GETAWAY_CHOPPER_TIME_UNTIL_LOCK * 0.25f);
			break;

			case 3:
			if (_empTimer > GameplayTuning.Instance.GETAWAY_CHOPPER_TIME_UNTIL_LOCK)
			{
				_targettingIndex = 0;
				// Restarting the sweep uses random horizontal offsets. Zeroing y on a point of the
				// unit sphere keeps their length within the radius.
				_lastLaserTargetOffset = Vector3.Scale(Random.onUnitSphere * _empLaserRadius, new Vector3(1,0,1));
				_currentLaserTargetOffset = Vector3.Scale(Random.onUnitSphere * _empLaserRadius * 0.75f, new Vector3(1,0,1));
				return;
			}
			timeAmount = (_empTimer - (GameplayTuning.Instance.GETAWAY_CHOPPER_TIME_UNTIL_LOCK * 0.75f)) / (GameplayTuning.Instance.GETAWAY_CHOPPER_TIME_UNTIL_LOCK * 0.25f);
			break;
		}
		
		// Progress is clamped to 0..1 and passed through EZAnimation.sinusInOut before blending
		// the two points.
		float amount = EZAnimation.sinusInOut(Mathf.Clamp01(timeAmount),0,1,1);
		// Offsets are in the player car's local space, shifted 1 down and 1.5 forward, so the beam
		// point follows the car's position and rotation.
		Vector3 lastWorldPosition = RaceManager.Instance.PlayerCarGameObject.transform.TransformPoint(_lastLaserTargetOffset + new Vector3(0.0f,-1.0f,1.5f));
		Vector3 currentWorldPosition = RaceManager.Instance.PlayerCarGameObject.transform.TransformPoint(_currentLaserTargetOffset + new Vector3(0.0f,-1.0f,1.5f));
		Vector3 targetWorldPosition = Vector3.Lerp(lastWorldPosition, currentWorldPosition, amount);
		_lineRenderer.SetPosition(1, targetWorldPosition);
	}
}
