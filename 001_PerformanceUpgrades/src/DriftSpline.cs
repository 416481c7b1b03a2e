/*
 * Finds the corners of the AiSpline on the same GameObject and turns them into drift data.
 * SetupDriftSpline samples the spline's forward direction, records each bend as a DriftCorner with
 * a left or right side, and refreshes the spline times of the ramp transforms.
 * GetPerfectDriftAngleAtTime reads that corner list to give a signed target angle off the spline
 * forward at any normalized spline time, and the gizmo drawing plots that angle. GetCornerProgress
 * walks the same list with a stored corner index and raises warning, enter and exit events, so it
 * needs times that increase from call to call. All times are fractions of the spline length, so
 * distances are divided by SplineLength.
 */
using UnityEngine;
using System.Collections.Generic;

using EB;

public class DriftSpline : MonoBehaviour {
	/// <summary>
	/// Side of a corner, chosen in SetupDriftSpline from where the corner end lies relative to its
	/// start; LEFT gives negative angles in GetPerfectDriftAngleAtTime and RIGHT gives positive
	/// ones.
	/// </summary>
	public enum DIRECTION
	{
		LEFT,
		RIGHT
	}
	
	/// <summary>
	/// Entry and exit transforms whose normalized spline times are filled in by UpdateRampTimes.
	/// </summary>
	[System.Serializable]
	public class Ramp
	{
		public Transform _rampEntry;
		public float _entryTime;
		public Transform _rampExit;
		public float _exitTime;
	}
	
	/// <summary>
	/// One detected bend, with start and end given as normalized spline times. _startForward first
	/// holds the forward at the detected start; it is then replaced by the forward at _startTime +
	/// PreDriftTime, and _totalAngleDifference is measured from that point.
	/// </summary>
	[System.Serializable]
	public class DriftCorner
	{
		public float _startTime;
		public Vector3 _startForward;
		
		public float _endTime;
		public Vector3 _endForward;

		public float _totalAngleDifference;
		public DIRECTION _direction;
	}
	
    public event Action OnPlayerDriftEnter;
    public event Action OnPlayerDriftExit;
	
	/// <summary>
	/// Raised once per corner from GetCornerProgress with the corner's total angle, its direction
	/// and a modifier that is always passed as 0.
	/// </summary>
	public event Action<float, DIRECTION, float> OnDriftWarnPlayer;
	/// <summary>
	/// Raised on each GetCornerProgress call inside the warning zone, with the fraction of that
	/// zone covered, from just above 0 up to below 1.
	/// </summary>
	public event Action<float> OnUpdateDriftWarning;
	
	/// <summary>
	/// Stays 0 in the shown code: it starts at 0, and Start sets it to 0 again.
	/// </summary>
	private float _distanceAfterDriftToEnd = 0f;
	
	public GameObject _arrowPrefab;
	
	[HideInInspector]
	public List<Ramp> _ramps;
	
	/// <summary>
	/// Index of the corner that GetCornerProgress is tracking. It grows by one each time a corner's
	/// end is passed, and Initialize sets it back to 0.
	/// </summary>
	private int _playerCornerIndex;
	private bool _playerInDrift;
	private bool _playerHasBeenWarned;
	
	public int CurrentCornerIndex {get{return _playerCornerIndex;}}
	
	private AiSpline _spline;
	/// <summary>
	/// Fetches the AiSpline from this GameObject on first read and caches it.
	/// </summary>
	public AiSpline Spline 
	{
		get 
		{
			if (_spline == null)
			{
				_spline = GetComponent<AiSpline>();
			}
			return _spline;
		}
	}
	
	/// <summary>
	/// Resets only the corner index; the drift and warning flags keep their values.
	/// </summary>
	public void Initialize()
	{
		_playerCornerIndex = 0;
	}
	
	/// <summary>
	/// The car-like drift setting replaces the tuning defaults declared lower down. With it,
	/// drifting starts at the detected corner start instead of 20 units before it, the exit angle
	/// is reached over a 0.2–0.7 window for corners of 40–180 degrees, and the output is clamped to
	/// 30 degrees.
	/// </summary>
	public void Start()
	{
		if (DebugSettings.DriftControlLikeACar)
		{
			_percentIntoDriftToReachExitAngle 				= 0.6f;
			_distanceBeforeStartToDrift 					= 0;
			_distanceAfterDriftToEnd 						= 0;
			_minCornerClampAngle 							= 40;
			_maxCornerClampAngle							= 180;
			_percentIntoDriftToReachExitAngleMin			= 0.2f;
			_percentIntoDriftToReachExitAngleMax			= 0.7f;
			_percentToOverDrift								= 0.01f;
			_driftClampAngle								= 30f;
		}
	}
	
	/// <summary>
	/// Projects each ramp transform onto the spline to get its normalized time and skips transforms
	/// that are not assigned. It reads the _spline field rather than the Spline property, so Spline
	/// must have been read first, as SetupDriftSpline does.
	/// </summary>
	public void UpdateRampTimes()
	{
		foreach (Ramp ramp in _ramps)
		{
			if (ramp._rampEntry != null)
			{
				ramp._entryTime = _spline.GetTimeAtPointWithThreshold(ramp._rampEntry.position, 15f, false);	
			}
			
			if (ramp._rampExit != null)
			{
				ramp._exitTime  = _spline.GetTimeAtPointWithThreshold(ramp._rampExit.position,  15f, false);	
			}
		}
	}
	
	public List<DriftCorner> _corners = new List<DriftCorner>();
	
	/// <summary>
	/// Rebuilds the corner list from scratch. The spline is stepped in _cornerCheckDistance slices.
	/// A corner opens where the turn from one slice to the next exceeds _driftCornerStartAngle
	/// degrees and closes at the first slice that turns less. A corner still open when the scan
	/// reaches the end is not added.
	/// </summary>
	public void SetupDriftSpline()
	{
		Spline.NormalizeSplines(true);
		
		_corners = new List<DriftCorner>();
		
		float f = 0;
		// Step size in normalized time. With the default 0.5 units on a 1000-unit spline, d =
		// 0.0005, which gives about 2000 samples.
		float d = _cornerCheckDistance/Spline.SplineLength;
		
		bool inCorner = false;
		
		DriftCorner currentDriftCorner = new DriftCorner();
	
		// Stops one step short of 1 so that f + d stays on the spline.
		for (; f < 1-d; f += d)
		{
			Vector3  forward1 = Spline.GetForward(f);
			// Vector3.Angle is unsigned, so the side of the turn is found separately when the
			// corner closes.
			float    c        = Vector3.Angle( forward1, Spline.GetForward(f+d) );
			
			if (!inCorner)
			{
				if (Mathf.Abs( c ) > _driftCornerStartAngle)
				{
					currentDriftCorner = new DriftCorner();
					currentDriftCorner._startTime = f;
					currentDriftCorner._startForward = forward1;
					inCorner = true;
				}				
			}
			else
			{
				if (Mathf.Abs( c ) < _driftCornerStartAngle)
				{
					// Bends shorter than 20 units of spline are dropped, and scanning goes on
					// looking for a new start.
					if ( (f - currentDriftCorner._startTime) * Spline.SplineLength < 20f )
					{
						inCorner = false;
						continue;
					}
					
					
					currentDriftCorner._endTime = f;
					currentDriftCorner._endForward = forward1;
					
					// Places the corner's end point in a frame at its start that faces the start
					// forward; a negative x means the end lies to the left.
					float side = Util.InverseTransformPoint( currentDriftCorner._startForward
					                                       , Vector3.up
					                                       , Spline.GetPosition(currentDriftCorner._startTime)
					                                       , Spline.GetPosition(f) ).x;
					
					if (side < 0)
					{
						currentDriftCorner._direction = DIRECTION.LEFT;
					}
					else
					{
						currentDriftCorner._direction = DIRECTION.RIGHT;
					}
					
					// Moves the reference forward to the pre-drift point, which with the default
					// -20 units lies 20 units before the detected start. The total angle is
					// measured from there.
					currentDriftCorner._startForward = Spline.GetForward(currentDriftCorner._startTime + PreDriftTime);
					
					currentDriftCorner._totalAngleDifference = Vector3.Angle(currentDriftCorner._startForward, currentDriftCorner._endForward);
					
					_corners.Add(currentDriftCorner);
					
					inCorner = false;
				}
			}
		}
		
		UpdateRampTimes();
		
		if (!Application.isPlaying)
			Spline.ClearPoints();
	}
	
	/// <summary>
	/// Cached normalized offset from a corner start to where drifting begins. It is recomputed
	/// whenever the cache is 0 or the game is not playing, so editor changes show at once. A
	/// setting of 0 units means it is recomputed on every read. Example: -20 units on a 1000-unit
	/// spline gives -0.02.
	/// </summary>
	private float _preDriftTime = 0;
	public float PreDriftTime 
	{
		get 
		{
			if (_preDriftTime == 0 || !Application.isPlaying)
				_preDriftTime = _distanceBeforeStartToDrift/Spline.SplineLength;
			return _preDriftTime;
		}
	}
	
	/// <summary>
	/// Uses the same caching as PreDriftTime, applied to the distance after a corner end.
	/// </summary>
	private float _driftExitTime 		= 0;
	public float DriftExitTime 	
	{ 
		get 
		{
			if (_driftExitTime == 0 || !Application.isPlaying)
				_driftExitTime = _distanceAfterDriftToEnd/Spline.SplineLength;
			return _driftExitTime;
		}
	}
		
	
	private float _percentIntoDriftToReachExitAngle = 0.6f;
	
	/// <summary>
	/// Distances are in spline units and angles are in degrees. The percentages are fractions of
	/// the drift, which runs from the pre-drift point to the corner end.
	/// </summary>
	private float _distanceBeforeStartToDrift = -20;
	private float _distanceBeforeStartToWarn = 25;
	
	private float _minCornerClampAngle 						= 90;
	private float _maxCornerClampAngle						= 180;
	private float _percentIntoDriftToReachExitAngleMin		= 0.5f;
	private float _percentIntoDriftToReachExitAngleMax		= 0.8f;
	private float _percentToOverDrift						= 0.01f;
	
	private float _driftClampAngle							= 40f;
	/// <summary>
	/// The turn per sample, in degrees, above which a corner starts. With 0.5-unit samples, this
	/// catches any bend tighter than a radius of about 143 units.
	/// </summary>
	private float _driftCornerStartAngle 					= 0.2f;
	private float _cornerCheckDistance						= .5f;
	
	/// <summary>
	/// Returns the signed angle offset from the spline forward that the car should drift at
	/// </summary>
	/// <returns>
	/// The perfect drift angle at time.
	/// </returns>
	/// <param name='splineTime'>
	/// Spline time.
	/// </param>
	public float GetPerfectDriftAngleAtTime(float splineTime)
	{
		// Corners are stored in increasing start order. The loop therefore skips corners already
		// left behind and returns 0 as soon as the time falls before the next corner's drift
		// start.
		float angle = 0;
		
		for ( int i = 0; i < _corners.Count; i++)
		{
			if (splineTime > _corners[i]._endTime + DriftExitTime)
			{
				continue;
			}
			else if (splineTime < _corners[i]._startTime + PreDriftTime)
			{
				return 0;
			}
			else
			{
				//PREDRIFT AND DRIFT SEGMENT
				//step1: determine angle at predrift point on spline.
				//step2: determine angle where at exit point to add some over drift
				
				//step 1-----------------------------------
				//char is going forwad, use resulting angle t get angle offset at end
				_corners[i]._startForward = Spline.GetForward(_corners[i]._startTime + PreDriftTime);
				
				// Measured from the pre-drift forward refreshed just above. It only chooses the
				// ramp-up fraction; the angle itself is built from _totalAngleDifference.
				float correctionAngle = Vector3.Angle(_corners[i]._startForward, _corners[i]._endForward);
				
				// Maps the corner's turn from the range [_minCornerClampAngle,
				// _maxCornerClampAngle] onto [Min, Max]. With the defaults, a 135-degree corner
				// sits halfway, so 0.5 + 0.5 × 0.3 = 0.65 of the drift is spent turning to the
				// full angle.
				float percentIntoDriftToReachExitAngle = 
					Mathf.Clamp01( (correctionAngle - _minCornerClampAngle) / (_maxCornerClampAngle - _minCornerClampAngle) ) 
					* 
					(_percentIntoDriftToReachExitAngleMax - _percentIntoDriftToReachExitAngleMin) + _percentIntoDriftToReachExitAngleMin;
					
				
				//the percent through this drift at this current time
				float percentIntoDrift = (splineTime - (_corners[i]._startTime + PreDriftTime)) / ((_corners[i]._endTime) - (_corners[i]._startTime + PreDriftTime));
				
				// forward is overwritten below with the start forward rotated about the up axis by
				// the chosen angle. The return value is the unsigned angle between that target and
				// the spline forward at splineTime, given the corner's sign and clamped to
				// ±_driftClampAngle.
				Vector3 forward = _corners[i]._endForward;
				float finalAngleDiff = _corners[i]._totalAngleDifference;
				// Over-drift peak: with the default 1%, a 90-degree corner peaks at 90.9 degrees.
				float overAngleDiff = _corners[i]._totalAngleDifference * (1f + _percentToOverDrift);

				// First phase: the target turns linearly from 0 to the full corner angle. Example:
				// a 90-degree corner with fraction 0.65, taken 32.5% into the drift, gives 0.5 ×
				// 90 = 45 degrees.
				if (percentIntoDrift < percentIntoDriftToReachExitAngle)
				{
					percentIntoDrift = Mathf.Clamp01(percentIntoDrift / percentIntoDriftToReachExitAngle);
					
					switch (_corners[i]._direction)
					{
						case DIRECTION.LEFT:
							angle = -(percentIntoDrift * finalAngleDiff);
							break;
						case DIRECTION.RIGHT:
							angle =   percentIntoDrift * finalAngleDiff;
							break;
					}
				}
				else
				{
					// Second phase, up to the corner end, adds the small over-drift on top of the
					// full angle.
					if (percentIntoDrift < 1f)
					{
						percentIntoDrift = Mathf.Clamp01( (percentIntoDrift - percentIntoDriftToReachExitAngle) / (1f - percentIntoDriftToReachExitAngle) );
						switch (_corners[i]._direction)
						{
							case DIRECTION.LEFT:
								angle = -(percentIntoDrift * (overAngleDiff - finalAngleDiff) + finalAngleDiff);
								break;
							case DIRECTION.RIGHT:
								angle =   percentIntoDrift * (overAngleDiff - finalAngleDiff) + finalAngleDiff;
								break;
						}
					}
					else
					{
						//CORNER EXIT---------------------------------------------
						
						percentIntoDrift = Mathf.Clamp01( (percentIntoDrift - 1f) / (_driftExitTime / (_corners[i]._endTime - _corners[i]._startTime)) );
						// Past the corner end, the over-drift eases back to the full angle over
						// the exit time, scaled against the corner's length.
						switch (_corners[i]._direction)
						{
							case DIRECTION.LEFT:
								angle = -Mathf.Lerp(overAngleDiff, finalAngleDiff, percentIntoDrift);
								break;
							case DIRECTION.RIGHT:
								angle =   Mathf.Lerp(overAngleDiff, finalAngleDiff, percentIntoDrift);
								break;
						}
					}
				}
				
				
				//convert angle to vector3
				forward = Quaternion.AngleAxis(angle, Vector3.up) * _corners[i]._startForward;
				//get the difference between the angles
				return Mathf.Clamp(Vector3.Angle( Spline.GetForward(splineTime), forward ) * (_corners[i]._direction == DIRECTION.LEFT ? -1 : 1), -_driftClampAngle, _driftClampAngle);
			}
		}
		// Reached when every corner ends before splineTime, or when there are no corners.
		return 0;
	}
	
	/// <summary>
	/// Stateful: each call can move _playerCornerIndex forward and raise events, and a single call
	/// passes at most one corner. It returns 0 before a corner, the 0–1 fraction through it while
	/// inside, and 1 on the call that passes its end.
	/// </summary>
	public float GetCornerProgress(float time)
	{
		if (_playerCornerIndex >= _corners.Count) return 0;
		
		float inCornerModifier = 0;
		
		//past this corner, do in the next corner
		if (time > _corners[_playerCornerIndex]._endTime)
		{
			// Leaving a corner resets the flags for the next one. The exit event fires even if no
			// enter event was raised for this corner.
			_playerInDrift = false;
			_playerCornerIndex++;
			_playerHasBeenWarned = false;
			if (OnPlayerDriftExit != null) OnPlayerDriftExit();
			return 1f;
		}
		
		//have not reached the corner, return partial through next corner to be warned
		if (time < _corners[_playerCornerIndex]._startTime)
		{
			float startTime = _corners[_playerCornerIndex]._startTime;
			
			// The warning zone covers the 25 units before the corner start. On a 1000-unit spline
			// it is 0.025 long, so with the start at 0.5, a time of 0.49 gives (0.49 - 0.475) /
			// 0.025 = 0.6.
			float totalCornerWarningDistance 	= _distanceBeforeStartToWarn / Spline.SplineLength;
			float totalCornerStartTime			= startTime - totalCornerWarningDistance;
			
			float percentThroughWarn = (time - (totalCornerStartTime)) / totalCornerWarningDistance;
			
			if (percentThroughWarn > 0.0f)
			{
				// The warn event fires once per corner; the flag is cleared when the corner is
				// left.
				if (!_playerHasBeenWarned)
				{
					_playerHasBeenWarned = true;
					if (OnDriftWarnPlayer != null) OnDriftWarnPlayer(_corners[_playerCornerIndex]._totalAngleDifference, _corners[_playerCornerIndex]._direction, inCornerModifier);
				}
				
				if (OnUpdateDriftWarning != null) OnUpdateDriftWarning(percentThroughWarn);
			}
			
			return 0;
		}
		
		//player is in the drift
		if (!_playerInDrift)
		{
			if (OnPlayerDriftEnter != null) OnPlayerDriftEnter();
			_playerInDrift = true;
		}
			
		// Linear progress between the detected start and end, without the pre-drift offset.
		float cornerStart = _corners[_playerCornerIndex]._startTime;
		float cornerEnd   = _corners[_playerCornerIndex]._endTime;
		
		float cornerTime = (time - cornerStart) / (cornerEnd-cornerStart);
			
		return cornerTime;
	}
	
	public bool _drawGizmos = true;
	
	/// <summary>
	/// Editor view of the corners. A green sphere marks each start and a red sphere each end,
	/// placed midway between the spline's index-0 and index-1 positions. Cyan lines every 2.5 units
	/// through the drift show the direction offset by the perfect angle.
	/// </summary>
	private void OnDrawGizmos()
	{
		if (_drawGizmos)
		{
			for (int i = 0; i < _corners.Count; i++)
			{
				Gizmos.color = Color.green;
				Gizmos.DrawSphere( Spline.GetPosition(_corners[i]._startTime, 0) * 0.5f + Spline.GetPosition(_corners[i]._startTime, 1) * 0.5f, 1);
				
				Gizmos.color = Color.red;	
				Gizmos.DrawSphere( Spline.GetPosition(_corners[i]._endTime, 0) * 0.5f + Spline.GetPosition(_corners[i]._endTime, 1) * 0.5f, 1);
				
				float f = _corners[i]._startTime + PreDriftTime;
				float step = 2.5f/Spline.SplineLength;
	
				while ( f < _corners[i]._endTime + DriftExitTime)
				{
					Gizmos.color = Color.cyan;
					
					Vector3 s = Spline.GetPosition(f, 0) * 0.5f + Spline.GetPosition(f, 1) * 0.5f;
					Vector3 l = Quaternion.Euler( new Vector3(0, GetPerfectDriftAngleAtTime(f), 0) ) * Spline.GetForward(f, 1);
					
					// The line runs 5 units backwards from the point.
					Gizmos.DrawLine( s , s - l.normalized * 5);
					
					f += step;
				}
			}
		}
	}
}
