/*
 * Defines lane locks tied to a spline position and applies them to the player's or opponent's
 * driver. SetSplineTime finds that position on the main or custom spline when it isn't set. Apply
 * picks a driver from isAI and _type. An AiDriver gets the drivable lanes of the first group that
 * lists its current lane, or has its locks released. A ranked ghost without an AiDriver is pushed
 * into that group's drivable range.
 */
using UnityEngine;
using System;
public class SetLaneLocks : MonoBehaviour {

	[Serializable]
	public class LaneLock
	{
		public int[] AffectedLanes;
		public int[] DrivableLanes;
	}


	public bool LockLanes;
	public AiSpline CustomSpline;
	public LaneLock[] LaneLocks;

	public enum Type
	{
		ALL,
		PLAYER,
		OPPONENT
	}

	public Type _type;
	public float _splineTime;

	public float SplineTime
	{
		get { return _splineTime; }
	}
	
	// Use this for initialization
	void Start () {
	
		// Values of 0.01 or less count as unset, so SetSplineTime will look the time up.
		if( _splineTime <= 0.01f)
		{
			_splineTime = 0f;
		}
	}

	public void SetSplineTime(AiSpline mainSpline)
	{
		if(_splineTime == 0f)
		{
			if (CustomSpline == null)
			{
				// Finds the nearest spline time within a threshold of 50.
				_splineTime = mainSpline.GetTimeAtPointWithThreshold(transform.position, 50f, false);
			}
			else
			{
				_splineTime = CustomSpline.GetTimeAtPointWithThreshold(transform.position, 50f, false);
			}
		}


		if(_splineTime <= 0.01f && LockLanes)
		{
			_splineTime = 0f;
		}

	}
	
	public void Apply(bool isAI)
	{
		if (LaneLocks == null)
		{
			return;
		}
		AiDriver driver = null;
		RankedRaceDriver rankedRaceDriver = null;
		if (!isAI)
		{
			if (_type == Type.ALL || _type == Type.PLAYER)
			{
				driver = RaceManager.Instance.LocalAiDriver;
			}
		}
		if(isAI)
		{
			if (_type == Type.ALL || _type == Type.OPPONENT)
			{
				driver = RaceManager.Instance.OpponentAiDriver;
				rankedRaceDriver = RaceManager.Instance.OpponentRankedRaceDriver;
			}
		}
		
		if (driver != null)
		{
			if (LockLanes)
			{
				bool hasFoundLock = false;
				for (int i = 0; i < LaneLocks.Length; i++)
				{
					for (int j = 0; j < LaneLocks[i].AffectedLanes.Length; j++)
					{
						if (LaneLocks[i].AffectedLanes[j] == driver.CurrentLane)
						{
							// A custom spline is passed along with a flag saying it is custom;
							// otherwise the main track spline is used.
							driver.SetLaneLocks(LaneLocks[i].DrivableLanes, CustomSpline == null
								? TrackGenerator.Instance.Spline
								: CustomSpline, CustomSpline != null);
							hasFoundLock = true;
							break;
						}
					}
					if (hasFoundLock)
					{
						break;
					}
				}
			}
			else
			{
				driver.ReleaseLaneLocks();
			}
		}
		else
		{
			//Ranked Match Locked AI
			if (rankedRaceDriver != null && LockLanes)
			{
				bool hasFoundLock = false;
				for (int i = 0; i < LaneLocks.Length; i++)
				{
					for (int j = 0; j < LaneLocks[i].AffectedLanes.Length; j++)
					{
						if (LaneLocks[i].AffectedLanes[j] == rankedRaceDriver.CurrentLane)
						{
							// The first and last drivable entries act as the range bounds. With
							// drivable lanes {1, 2}, a ghost in lane 3 moves to 2 and one in lane
							// 0 moves to 1.
							if (rankedRaceDriver.CurrentLane < LaneLocks[i].DrivableLanes[0])
							{
								rankedRaceDriver.ChangeLanes(rankedRaceDriver.CurrentAiSpline, LaneLocks[i].DrivableLanes[0], rankedRaceDriver.CurrentSplineTime);
							}
							else if (rankedRaceDriver.CurrentLane > LaneLocks[i].DrivableLanes[LaneLocks[i].DrivableLanes.Length-1])
							{
								rankedRaceDriver.ChangeLanes(rankedRaceDriver.CurrentAiSpline, LaneLocks[i].DrivableLanes[LaneLocks[i].DrivableLanes.Length-1], rankedRaceDriver.CurrentSplineTime);					
							}
							hasFoundLock = true;
							break;
						}
					}
					if (hasFoundLock)
					{
						break;
					}
				}
			}
		}
	}
}
