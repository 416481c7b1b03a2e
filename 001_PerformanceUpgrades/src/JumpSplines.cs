/*
 * Guides cars through a jump along one of two paths. On entering the trigger, a car takes the fast
 * path if its engine speed exceeds _minimumSpeedInKilometersPerHour and the slow path otherwise;
 * on the slow path the player's speed is also raised toward the jump minimum. Each FixedUpdate
 * advances a 0–1 progress from the stored speed and the path length, pulls the car's position
 * toward the path point and turns it along the path. At the end of the path the car is released
 * with velocity along it. Player and opponent keep separate state, but only one of them is moved
 * per step, with the player first.
 */
using UnityEngine;

public class JumpSplines : MonoBehaviour {
	
	/// <summary>
	/// Paths used for slow and fast entries; if they are unassigned, FixedUpdate fills them with
	/// empty paths it creates.
	/// </summary>
	public Spline _slowSpline;
	public Spline _fastSpline;
	
	//jump settings.
	public float _minimumSpeedToMakeJumpInKilometersPerHour	= 80;
	public float _minimumSpeedInKilometersPerHour 			= 50;
	
    public float _attractionPowerY  = 1;
    public float _attractionPowerXZ = 1;
    public float _forwardSmoothing  = 1;
	
	/// <summary>
	/// Per-car state, held from trigger entry until the end of the path or a car reset. Progress is
	/// a fraction of the path length.
	/// </summary>
	private bool _affectingPlayer;
	private float _playerCarSpeed;
	private float _playerProgress;
	private Spline _playerSpline;
    private float _playerSplineLength;
	private bool _fixPlayerSpeed;
    private Vector3 _playerLastPerfectPosition = Vector3.zero;
    private bool _playerLastPositionSet;
	
	private bool _affectingOpponent;
	private float _opponentCarSpeed;
	private float _opponentProgress;
	private Spline _opponentSpline;
    private float _opponentSplineLength;
	private bool _fixOpponentSpeed;
    private CollisionControlledAiDriver _playerCollisionControlledAiDriver;
    private CollisionControlledAiDriver _opponentCollisionControlledAiDriver;
    private Vector3 _opponentLastPerfectPosition = Vector3.zero;
    private bool _opponentLastPositionSet;
	
	/// <summary>
	/// Set once the fallback path objects have been created.
	/// </summary>
	[HideInInspector]
	public bool _initialized;
	
	/// <summary>
	/// Method that restores the jump splines to a state where the player could get pulled into one
	/// Used when restarting a race
	/// </summary>
	public void OnRestartRace()
	{
		_affectingPlayer = false;
		_playerCarSpeed = 0f;
		_playerProgress = 0f;
		_fixPlayerSpeed = false;
        _playerLastPerfectPosition = Vector3.zero;
        _playerLastPositionSet = false;
        _playerCollisionControlledAiDriver = null;
	
		_affectingOpponent = false;
		_opponentCarSpeed = 0f;
		_opponentProgress = 0f;
		_fixOpponentSpeed = false;
        _opponentLastPerfectPosition = Vector3.zero;
        _opponentLastPositionSet = false;
        _opponentCollisionControlledAiDriver = null;
	}
	
	/// <summary>
	/// Reads the CarEngine from the collider's own GameObject, while the tag is read from its root.
	/// </summary>
	private void OnTriggerEnter(Collider col)
	{
		if (col.transform.root.CompareTag("Player"))
		{
			CarEngine engine = col.GetComponent<CarEngine>();
			
			// _affectingPlayer is only set once a CarEngine is found. The FixedUpdate
			// checks still require a driver before any movement happens.
			if (engine == null) return;
			
			_affectingPlayer = true;
			
			_playerCarSpeed = engine.EngineSpeed;
			
			// The 3.6 factor converts metres per second to kilometres per hour. For example, 15
			// m/s is 54 km/h, which is above the default 50, so the fast path is used.
			if (_playerCarSpeed * 3.6f > _minimumSpeedInKilometersPerHour)
			{
				_fixPlayerSpeed  = false;
				_playerSpline 	         = _fastSpline;
			}
			else
			{
				_fixPlayerSpeed  = true;
				_playerSpline	 = _slowSpline;
			}
			
			_playerProgress 			 = 0;
		    // Path length is measured once on entry and used each step to turn speed into
		    // progress.
		    _playerSplineLength          = _playerSpline._cubicBezSpline.CalculateLength();
			_playerCollisionControlledAiDriver = col.GetComponent<CollisionControlledAiDriver>();
		}
		else if (col.transform.root.CompareTag("AI"))
		{
			CarEngine engine = col.GetComponent<CarEngine>();
			
			if (engine == null) return;
			
			_affectingOpponent = true;
			
			_opponentCarSpeed = engine.EngineSpeed;
			
			if (_opponentCarSpeed * 3.6f > _minimumSpeedInKilometersPerHour)
			{
				_opponentSpline 	     = _fastSpline;
			}
			else
			{
				_opponentSpline	 = _slowSpline;
			}
			
			_opponentProgress 			 = 0;
		    _opponentSplineLength        = _opponentSpline._cubicBezSpline.CalculateLength();
			_opponentCollisionControlledAiDriver = col.GetComponent<CollisionControlledAiDriver>();
		}
	}
	
	private void FixedUpdate()
	{
        // Nothing moves, and the fallback paths are not created, until the race has started.
        if (RaceManager.Instance.RaceState != RaceManager.RACE_STATE.STARTED)
            return;
		
		// Creates empty slow and fast paths the first time the race is running. These are used only
		// where no path was assigned in the inspector.
		if (!_initialized)
		{
			GameObject slow = new GameObject("JumpSpline_Slow");
			slow.transform.parent = transform;
			slow.transform.localPosition = Vector3.zero;
			slow.transform.localEulerAngles = Vector3.zero;
			
			Spline s = slow.AddComponent<Spline>();
			s._splineColor = Color.red;
			
			GameObject fast = new GameObject("JumpSpline_Fast");
			fast.transform.parent = transform;
			fast.transform.localPosition = Vector3.zero;
			fast.transform.localEulerAngles = Vector3.zero;
			
			Spline s1 = fast.AddComponent<Spline>();
			s1._splineColor = Color.green;
			
			if (_slowSpline == null) _slowSpline 	= s;
			if (_fastSpline == null) _fastSpline 	= s1;
			
			_initialized = true;
		}
		
		// The player branch takes priority: while it runs, the opponent branch is not reached in
		// that step.
		if (_affectingPlayer 
		 && RaceManager.Instance.PlayerCarGameObject != null 
         && RaceManager.Instance.PlayerCarGameObject.GetComponent<Rigidbody>() != null
         && _playerCollisionControlledAiDriver != null)
		{		
			
			// A car reset ends the guidance at once.
			if ( _playerCollisionControlledAiDriver.ResettingPlayerCar )
			{
				_affectingPlayer = false;
				return;
			}
			
			// Progress per step is distance over path length. Example: 20 m/s with a 0.02 s fixed
			// step on a 40-unit path adds 0.01, so the path takes 100 steps.
			_playerProgress += _playerCarSpeed * Time.deltaTime / _playerSplineLength;
			
			// Only slow-path entries below the jump minimum (80 km/h, about 22.2 m/s) are sped up.
			// The stored speed moves toward that minimum by a fraction that reaches 1 at half
			// progress, and the body keeps its direction at the new speed.
			if (_fixPlayerSpeed && _playerCarSpeed < _minimumSpeedToMakeJumpInKilometersPerHour / 3.6f)
			{
				_playerCarSpeed = Mathf.Lerp(_playerCarSpeed, _minimumSpeedToMakeJumpInKilometersPerHour / 3.6f, Mathf.Clamp01(_playerProgress / 0.5f));
				Vector3 velocity = RaceManager.Instance.PlayerCarGameObject.GetComponent<Rigidbody>().velocity;
				RaceManager.Instance.PlayerCarGameObject.GetComponent<Rigidbody>().velocity = velocity.normalized * _playerCarSpeed;
			}
			
			if (_playerProgress >= 1)
			{
				_affectingPlayer = false;
				// Release: the velocity follows the path direction just before its end, at the
				// stored speed.
				RaceManager.Instance.PlayerCarGameObject.GetComponent<Rigidbody>().velocity = _playerSpline._cubicBezSpline.Forward(0.99f) * _playerCarSpeed;
			}
			else
			{
				Vector3 perfectSpot = _playerSpline._cubicBezSpline.Interp(_playerProgress);
				Vector3 currentSpot = RaceManager.Instance.PlayerCarGameObject.transform.position;
				
				// Horizontal and vertical pulls are blended separately. Each weight rises from 0
				// to its power over the first quarter of progress, for example 0.4 × power at
				// progress 0.1.
				Vector3 flatPosition = Vector3.Scale( new Vector3(1, 0, 1), Vector3.Lerp(currentSpot, perfectSpot, _attractionPowerXZ * Mathf.Clamp01(_playerProgress/0.25f) ) );			

				Vector3 upPosition   = Vector3.Scale( new Vector3(0, 1, 0), Vector3.Lerp(currentSpot, perfectSpot, _attractionPowerY * Mathf.Clamp01(_playerProgress/0.25f) ) );
				
				RaceManager.Instance.PlayerCarGameObject.transform.position = flatPosition + upPosition;
                
                // The first step has no previous path point, so turning starts on the second step.
                // After that, the car eases toward the direction the path point moved.
                if (_playerLastPositionSet)
                {
                    RaceManager.Instance.PlayerCarGameObject.transform.forward = Vector3.Lerp(
                            RaceManager.Instance.PlayerCarGameObject.transform.forward, perfectSpot - _playerLastPerfectPosition, Time.deltaTime * _forwardSmoothing);
                }
                else
                {
                    _playerLastPositionSet = true;
                }
                
                _playerLastPerfectPosition = perfectSpot;
			}
		}
		else if (_affectingOpponent
         && RaceManager.Instance.OpponentCarGameObject != null 
         && RaceManager.Instance.OpponentCarGameObject.GetComponent<Rigidbody>() != null
         && _opponentCollisionControlledAiDriver != null)
		{
			if ( _opponentCollisionControlledAiDriver.ResettingPlayerCar )
			{
				_affectingOpponent = false;
				return;
			}
			
			_opponentProgress += _opponentCarSpeed * Time.deltaTime / _opponentSplineLength;
			
			// For the opponent, the speed-up also stops once half the path is covered.
			if (_fixOpponentSpeed && _opponentCarSpeed < _minimumSpeedToMakeJumpInKilometersPerHour / 3.6f && _opponentProgress < 0.5f)
			{
				_opponentCarSpeed = Mathf.Lerp(_opponentCarSpeed, _minimumSpeedToMakeJumpInKilometersPerHour / 3.6f, Mathf.Clamp01(_opponentProgress / 0.5f));
				Vector3 velocity = RaceManager.Instance.OpponentCarGameObject.GetComponent<Rigidbody>().velocity;
				RaceManager.Instance.OpponentCarGameObject.GetComponent<Rigidbody>().velocity = velocity.normalized * _opponentCarSpeed;
			}
			
			if (_opponentProgress >= 1)
			{
				_affectingOpponent = false;
                // Velocity is only set when the body is not kinematic.
                if (!RaceManager.Instance.OpponentCarGameObject.GetComponent<Rigidbody>().isKinematic)
				    RaceManager.Instance.OpponentCarGameObject.GetComponent<Rigidbody>().velocity = _opponentSpline._cubicBezSpline.Forward(0.99f) * _opponentCarSpeed;
			}
			else
			{
				Vector3 perfectSpot = _opponentSpline._cubicBezSpline.Interp(_opponentProgress);
				Vector3 currentSpot = RaceManager.Instance.OpponentCarGameObject.transform.position;
				
				Vector3 flatPosition = Vector3.Scale( new Vector3(1, 0, 1), Vector3.Lerp(currentSpot, perfectSpot, _attractionPowerXZ * Mathf.Clamp01(_opponentProgress/0.25f) ) );			

				Vector3 upPosition   = Vector3.Scale( new Vector3(0, 1, 0), Vector3.Lerp(currentSpot, perfectSpot, _attractionPowerY * Mathf.Clamp01(_opponentProgress/0.25f) ) );
				
				RaceManager.Instance.OpponentCarGameObject.transform.position = flatPosition + upPosition;
				
                if (_opponentLastPositionSet)
                {
				    RaceManager.Instance.OpponentCarGameObject.transform.forward = Vector3.Lerp(
				            RaceManager.Instance.OpponentCarGameObject.transform.forward, perfectSpot - _opponentLastPerfectPosition, Time.deltaTime * _forwardSmoothing);
                }
                else
                {
                    _opponentLastPositionSet = true;
                }
                
                _opponentLastPerfectPosition = perfectSpot;
			}
		}
	}
}
