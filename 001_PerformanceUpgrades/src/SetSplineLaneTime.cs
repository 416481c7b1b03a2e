/*
 * Trigger that moves a racer onto a spline at a set time and lane when it enters. The car's tag is
 * matched against _affectedType. _type decides which spline is the target: the main spline, the
 * inspector's custom spline, or the car's current one. AiDrivers are set directly. A ranked ghost
 * goes through ChangeLanes so it blends across.
 */
using System;
using UnityEngine;

public class SetSplineLaneTime : MonoBehaviour
{
	
	public enum CarType
	{
		Racer,
		Traffic,
		All,
		PlayerOnly,
		OpponentOnly
	}

	public enum Type
	{
		TO_CUSTOM,
		TO_MAIN,
		SAME_SPLINE
	}

	public Type _type;
	public CarType _affectedType;

	[HideInInspector]
	public AiSpline _fromSpline;
	[HideInInspector]
	public AiSpline _toSpline;
	[HideInInspector]
	public bool _setAllLanes;
	[HideInInspector]
	public bool _useLaneOffset = true;
	[HideInInspector]
	public bool _useMainSpline = true;

	[HideInInspector]
	public int _laneOffset;
	[HideInInspector]
	public int _fromLane;
	[HideInInspector]
	public int _toLane;

	[HideInInspector]
	public bool _disableTrafficRepositioning;
	[HideInInspector]
	public float _fromTime;
	[HideInInspector]
	public float _toTime;
	
	[HideInInspector]
	public GameObject _returnLocator;
	
	void OnTriggerEnter(Collider col)
	{
		// Player cars pass for All, PlayerOnly or Racer, and AI cars pass for All, OpponentOnly or
		// Racer.
		if ((col.transform.root.CompareTag("Player") && (_affectedType == CarType.All || _affectedType == CarType.PlayerOnly || _affectedType == CarType.Racer)) || (col.transform.root.CompareTag("AI") && (_affectedType == CarType.All || _affectedType == CarType.OpponentOnly || _affectedType == CarType.Racer)))
		{
			// Only the collider's own object is searched for the driver.
			AiDriver driver = col.gameObject.GetComponent<AiDriver>();
			if (driver != null)
			{
				int lastLane = driver.CurrentLane;
				float previousTime = driver.CurrentSplineTime;

				float newTime = _toTime;
				switch (_type)
				{
						case Type.TO_MAIN:
							// These assignments write the component's fields, so the resolved
							// splines stay in place for later entries.
							_toSpline = TrackGenerator.Instance.Spline;			
							break;
						case Type.TO_CUSTOM:
							_fromSpline = TrackGenerator.Instance.Spline;						
							break;
						case Type.SAME_SPLINE:
							_toSpline = driver.CurrentAiSpline;
							_fromSpline = driver.CurrentAiSpline;					
							break;		
						default:
							break;			
				}
				
				driver.CurrentAiSpline = _toSpline;
				driver.CurrentSplineTime = newTime;

				int newLane = driver.CurrentLane;
				if (_useLaneOffset)
				{
					if (!_setAllLanes)
					{
						newLane = _toLane;
					}
					else
					{
						// Offset mode shifts the current lane. Lane 2 with offset −1 becomes lane
						// 1. Otherwise the fixed _toLane is used.
						newLane += _laneOffset;
					}
				}
				else
				{
					newLane = _toLane;
				}
				
				// Clamping keeps the lane on the target spline. Lane 4 on a 3-lane spline becomes
				// 2.
				newLane = Mathf.Clamp(newLane, 0, _toSpline.Lanes.Length-1);

				driver.SetCurrentLane(newLane);
				
				// Records the lane the car had when it entered the trigger.
				driver.PreviousLane = lastLane;
			}
			else
			{
				RankedRaceDriver rankedRaceDriver = col.gameObject.GetComponent<RankedRaceDriver>();
				if (rankedRaceDriver != null)
				{					
					int lastLane = rankedRaceDriver.CurrentLane;
					float previousTime = rankedRaceDriver.CurrentSplineTime;
					
					float newTime = _toTime;
					switch (_type)
					{
						case Type.TO_MAIN:
							_toSpline = TrackGenerator.Instance.Spline;			
							break;
						case Type.TO_CUSTOM:
							_fromSpline = TrackGenerator.Instance.Spline;						
							break;
						case Type.SAME_SPLINE:
							_toSpline = rankedRaceDriver.CurrentAiSpline;
							_fromSpline = rankedRaceDriver.CurrentAiSpline;
							
							//Keep the spline time the same for GhostRacer switches
							newTime = rankedRaceDriver.CurrentSplineTime;
							break;		
						default:
							break;			
					}
						
					int newLane = rankedRaceDriver.CurrentLane;
					if (_useLaneOffset)
					{
						if (!_setAllLanes)
						{
							newLane = _toLane;
						}
						else
						{
							newLane += _laneOffset;
						}
					}
					else
					{
						newLane = _toLane;
					}
				
					newLane = Mathf.Clamp(newLane, 0, _toSpline.Lanes.Length-1);
				
					rankedRaceDriver.ChangeLanes(_toSpline, newLane, newTime);
				}
			}
		}
	}
}
