/*
 * Keeps a list of drift corners along an AI spline. Each corner is a pair of start and exit gate
 * objects placed by spline time, and each works out whether its turn bends left or right. Setting
 * a corner's times moves its gates onto the spline and recalculates the direction. The add and
 * remove methods rebuild the array and rename the gate objects so their numbers match their
 * positions.
 */
using UnityEngine;
using System;

public class DriftGateManager : MonoBehaviour
{
	public enum DriftDirection
	{
		LEFT = 0,
		NULL = 1,
		RIGHT = 2,
	}

	[Serializable]
	public class DriftCorner
	{
		public AiDriftGateStart _start;
		public float _startTime;

		public AiDriftGateExit _exit;
		public float _exitTime;

		public DriftExtraInput[] _extraInputs;

		public  DriftDirection _driftDirection = DriftDirection.NULL;
		/// <summary>
		/// LEFT gives -1, NULL gives 0 and RIGHT gives 1.
		/// </summary>
		public int _driftDirectionInt
		{
			get{ return (int)_driftDirection - 1;}
		}
		public bool _driftDirectionBool
		{
			// False only for LEFT; NULL and RIGHT both give true.
			get{ return ((int)_driftDirection == 0)?false:true;}
		}

		public float StartTime
		{
			get{ return _startTime;}

			set
			{
				// Ignored until a start gate is assigned, so the time is not stored either.
				if(_start == null)
					return;

				_startTime = value;
				_start.splineTime = _startTime;
				if(_start._aiSpline != null)
				{
					_start.transform.position = _start._aiSpline.GetPosition(_startTime);
					_start.transform.forward = _start._aiSpline.GetForward(_startTime);
				}

				// While CreateDriftCorner is setting the start time, the exit gate does not exist
				// yet, so this returns early; the later ExitTime set does the real calculation.
				CalculateDriftDirection();
			}
		}

		public float ExitTime
		{
			get{ return _exitTime;}

			set
			{
				if(_exit == null)
					return;

				_exitTime = value;
				_exit._splineTime = _exitTime;
				if(_exit._aiSpline != null)
				{
					_exit.transform.position = _exit._aiSpline.GetPosition(_exitTime);
					_exit.transform.forward = _exit._aiSpline.GetForward(_exitTime);
				}

				CalculateDriftDirection();
			}
		}

		/// <summary>
		/// Samples the spline forward at 20%, 30% and so on between the start and exit times. At
		/// the first sample that turns 5 degrees or more from the start direction, the side of that
		/// point relative to the start gate decides LEFT or RIGHT. The direction is left unchanged
		/// if no checked sample turns that far.
		/// </summary>
		public void CalculateDriftDirection()
		{
			if(_start == null)
				return;

			if(_exit == null)
				return;

			if(_start._aiSpline == null)
				return;

			float searchTime = 0.0f;

			Vector3 biasForward = _start._aiSpline.GetForward(_startTime);
			Vector3 forwardAtTime = biasForward;

			int num = 10; 
			for(int i = 2;i < num;i++)
			{
				
				if(Vector3.Angle(biasForward,forwardAtTime) < 5.0f)
				{
					searchTime = _startTime + i * 0.1f * (_exitTime - _startTime);
					forwardAtTime =  _start._aiSpline.GetForward(searchTime);
				}
				else
				{
					if(_start.transform.InverseTransformPoint(_start._aiSpline.GetPosition(searchTime)).x < 0.0f)
					{
						_driftDirection = DriftDirection.LEFT;
						return;
					}
					else
					{
						_driftDirection = DriftDirection.RIGHT;
						return;
					}
				}
				
			}
			
		}
	}

	[Serializable]
	public class DriftExtraInput
	{

	}

	public AiSpline _aiSpline;
	public AiDriftGateStart _driftStartPrefab = null;
	public AiDriftGateExit _driftExitPrefab = null;

	public DriftCorner[] _driftCorners;

	private void Start()
	{
		for(int i = 0;i < _driftCorners.Length;i++)
		{
			// Only corners still marked NULL are calculated, so directions set in the inspector
			// are kept.
			if(_driftCorners[i]._driftDirection == DriftDirection.NULL)
			{
				_driftCorners[i].CalculateDriftDirection();
			}
		}
	}

	public void RecalculateDriftDirections()
	{
		for(int i = 0;i < _driftCorners.Length;i++)
		{
			if(_driftCorners[i]._driftDirection == DriftDirection.NULL)
			{
				_driftCorners[i].CalculateDriftDirection();
			}
		}
	}

	public void RemoveCorner(int index)
	{
		// Removing the only corner leaves the array null. Otherwise index must be a valid
		// position, or every element gets copied and the write past the shorter array throws.
		if(index == 0 && _driftCorners.Length == 1)
		{
			_driftCorners = null;
			return;
		}
		
		int marker = 0;
		DriftCorner[] newCorners = new DriftCorner[_driftCorners.Length - 1];
		
		for(int i = 0;i < _driftCorners.Length;i++)
		{
			if(i != index)
			{
				newCorners[marker] = _driftCorners[i];
				marker++;
			}
		}
		
		_driftCorners = newCorners;
		
		CleanUpNaming();
	}

	public void AddCornerAfter(int index)
	{
		// Inserting after index 0 of three corners copies element 0, places the new corner at 1,
		// and moves the old elements 1-2 to 2-3.
		if(index == _driftCorners.Length - 1)
		{
			AddCornerToEnd();
		}
		else
		{

			DriftCorner[] temp = new DriftCorner[_driftCorners.Length + 1];
			Array.Copy(_driftCorners,0,temp,0,index + 1);

			// Runs before _driftCorners is replaced, because CreateDriftCorner reads the previous
			// corner from the old array.
			temp[(index + 1)] = CreateDriftCorner(index + 1);

			Array.Copy(_driftCorners,(index + 1),temp,(index + 2),_driftCorners.Length - (index + 1));

			_driftCorners = temp;

			CleanUpNaming();
		}
	}
	
	public void AddCornerToEnd()
	{
		if(_driftCorners == null)
		{
			_driftCorners = new DriftCorner[1];
			_driftCorners[0] = CreateDriftCorner(0);
		}
		else
		{
			DriftCorner[] temp = new DriftCorner[_driftCorners.Length + 1];
			
			Array.Copy(_driftCorners,temp,_driftCorners.Length);
			temp[temp.Length - 1] = CreateDriftCorner(temp.Length - 1);
			
			_driftCorners = temp;
		}

		CleanUpNaming();
	}

	public DriftCorner CreateDriftCorner(int index)
	{
		DriftCorner newDriftCorner = new DriftCorner();

		GameObject gStart = (GameObject)Instantiate(_driftStartPrefab.gameObject);
		gStart.name = "DriftCorner_" + index.ToString("00") + "_A_Start";
		gStart.transform.parent = transform;
		newDriftCorner._start = gStart.GetComponent<AiDriftGateStart>();
		newDriftCorner._start._aiSpline = _aiSpline;

		if(index > 0)
		{
			// Places the new corner after the previous exit. For example, with a SplineLength of
			// 1000 and a previous exit of 0.3, the start is 0.32 and the exit is 0.34.
			newDriftCorner.StartTime = _driftCorners[index - 1].ExitTime + 20.0f / _aiSpline.SplineLength;
		}
		else
		{
			newDriftCorner.StartTime = 0.0f;
		}


		GameObject gExit = (GameObject)Instantiate(_driftExitPrefab.gameObject);
		gExit.name = "DriftCorner_" + index.ToString("00") + "_B_Exit";
		gExit.transform.parent = transform;
		newDriftCorner._exit = gExit.GetComponent<AiDriftGateExit>();
		newDriftCorner._exit._aiSpline = _aiSpline;

		if(index > 0)
		{
			newDriftCorner.ExitTime = _driftCorners[index - 1].ExitTime + 40.0f / _aiSpline.SplineLength;
		}
		else
		{
			newDriftCorner.ExitTime = 20.0f / _aiSpline.SplineLength;
		}

		return newDriftCorner;
	}

	private void CleanUpNaming()
	{
		for(int i = 0;i < _driftCorners.Length;i++)
		{
			if(_driftCorners[i]._start != null)
			{
				// The "00" format pads to two digits, so index 3 gives DriftCorner_03.
				_driftCorners[i]._start.gameObject.name = "DriftCorner_" + i.ToString("00") + "_A_Start";
			}
			if(_driftCorners[i]._exit != null)
			{
				_driftCorners[i]._exit.gameObject.name = "DriftCorner_" + i.ToString("00") + "_B_Exit";
			}
		}
	}

	/// <summary>
	/// Moves each gate back onto the manager's spline at its stored time; gates that are null are
	/// skipped.
	/// </summary>
	public void RefreshGates()
	{
		for(int i = 0;i < _driftCorners.Length;i++)
		{
			if(_driftCorners[i]._start != null)
			{
				_driftCorners[i]._start.transform.position = _aiSpline.GetPosition(_driftCorners[i]._start.splineTime);
				_driftCorners[i]._start.transform.forward = _aiSpline.GetForward(_driftCorners[i]._start.splineTime);
				
			}
			if(_driftCorners[i]._exit != null)
			{
				_driftCorners[i]._exit.transform.position = _aiSpline.GetPosition(_driftCorners[i]._exit._splineTime);
				_driftCorners[i]._exit.transform.forward = _aiSpline.GetForward(_driftCorners[i]._exit._splineTime);
			}
		}
	}
}
