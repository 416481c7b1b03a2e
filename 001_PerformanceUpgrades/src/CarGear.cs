/*
 * Tracks the current gear as an index into a gear ratio table, shifts it up or down with a time
 * lock, and holds transmission efficiency and flywheel shift delay values that the upgrade methods
 * adjust. Initialize or SetGearRatio replaces the ratio table, and valid gears run from 0 to
 * Length - 1. ShiftUp resets a timer that Update advances every frame, and ShiftDown does nothing
 * until that timer reaches the tuning delay plus FlywheelShiftDelay.
 */
using System.Collections.Generic;
using UnityEngine;

public class CarGear : MonoBehaviour
{
	[SerializeField]	private float 		 _transmissionEfficiency = 0.7f;
	[SerializeField]	private float		 _flywheelShiftDelay = 0.5f;
	private float		 _flywheelShiftDelayDecrease = 0f;
	
	private int	 _gear = 0;
	public float[]	 _gearRatio = new float[7];

	private bool	 _transmissionUpgradeApplied = false;
	
	private float	 _rubberBandModifier = 1.0f;
	
	private float _updownShiftElapsedTime = 0;
	
	/// <summary>
	/// With null metadata the serialized inspector values stay in place.
	/// </summary>
	public void Initialize(CarDB.CarMetaData carMetaData)
	{
		if (carMetaData != null)
		{
			_flywheelShiftDelay = carMetaData.flywheelDelay;
			_gearRatio = new float[carMetaData.engineGearRatioList.Count];
			for (int i = 0; i < carMetaData.engineGearRatioList.Count; i++)
			{
				_gearRatio[i] = carMetaData.engineGearRatioList[i];
			}
		}
	}

	public int Gear
	{
		get { return _gear; }
		set { _gear = Mathf.Clamp(value, 0, GetTotalGears()); }
	}
	
	public int TotalGears
	{
		get { return _gearRatio.Length - 1; }
	}
	
	public float TransmissionEfficiency
	{
		get { return _transmissionEfficiency; }
	}
	
	public float DefaultFlywheelShiftDelay
	{
		get
		{
			return _flywheelShiftDelay;
		}
		set
		{
			if(!Application.isPlaying)
			{
				_flywheelShiftDelay = value;
			}
		}
	}
	
	public float FlywheelShiftDelayDecrease
	{
		get
		{
			return _flywheelShiftDelayDecrease;
		}
	}
	
	public float FlywheelShiftDelay
	{
		get
		{
			// The decrease is added, not subtracted: base 0.5, decrease -0.1 and modifier 1.0 give
			// 0.4 s, while a positive decrease makes the delay longer.
			return (_flywheelShiftDelay + _flywheelShiftDelayDecrease) * _rubberBandModifier;
		}
	}

	public float RubberBandFlyWheelModifier
	{
		get
		{
			return _rubberBandModifier;
		}
		
		set
		{
			_rubberBandModifier = value;
		}
	}
	
	public int GetTotalGears()
	{
		return _gearRatio.Length-1;
	}
	
	/// <summary>
	/// With perfectShiftRPM 6000, a car decelerating at -5 or harder drops one gear below 5700 rpm,
	/// and any other car shifts up from 6050 rpm. Between those two values neither shift happens.
	/// </summary>
	public void UpdateGearAutoShift(float rpm, float perfectShiftRPM, float acceleration, bool eBraking)
	{
		const float SHIFTUP_DELAY = 50f;
		const float SHIFTDOWN_DELAY = 300f;

		if	(acceleration <= -5)
		{
			if	(rpm < perfectShiftRPM - SHIFTDOWN_DELAY)
			{
				ShiftDown(1);
			}
		}
		else
		{
			if	(rpm >= perfectShiftRPM + SHIFTUP_DELAY)
			{
				ShiftUp();
			}
		}
	}

	public void UpgradeTransmissionEfficiency(float efficiencyMultiplier)
	{
		if	(!_transmissionUpgradeApplied)
		{
			_transmissionUpgradeApplied = true;
			// This applies at most once per component, and the multiplier is floored at 1 so
			// efficiency can only grow, e.g. 0.7 * 1.2 = 0.84.
			efficiencyMultiplier = Mathf.Max(1, efficiencyMultiplier);
			_transmissionEfficiency *= efficiencyMultiplier;
		}
	}

	public int ShiftUp()
	{
		int currentGear = _gear;
		
		_gear = Mathf.Clamp(_gear+1, 0, GetTotalGears());
		
		// The timer restarts only when the gear actually rose, so calling this in top gear does
		// not hold back downshifts.
		if(_gear > currentGear)
		{
			_updownShiftElapsedTime = 0.0f;
		}

		return _gear;
	}
	
	public int ShiftDown(int minShift=1)
	{
		if	(_updownShiftElapsedTime < Tuning.Instance.UpDownShiftDelay + FlywheelShiftDelay)
		{
			return _gear;
		}

		// The lower bound is min(minShift, gear). From gear 3 with minShift 1 the result is 2,
		// from gear 1 it stays 1, and from gear 0 it stays 0. The timer is not reset here, so once
		// the lock has expired each call drops one more gear.
		_gear = Mathf.Clamp(_gear-1, Mathf.Min(minShift, _gear), GetTotalGears());
		
		return _gear;
	}

	public float GetGearRatio(int gear)
	{
		if ((gear < 0) || (gear >= _gearRatio.Length))
		{
			EB.Debug.LogError ("The vehicle does not have gear " + gear);
		}
		return _gearRatio[gear];
	}
	
	public float GetGearRatio()
	{
		if ((_gear < 0) || (_gear >= _gearRatio.Length))
		{
			EB.Debug.LogError ("The vehicle does not have gear " + _gear);
		}
		return _gearRatio[_gear];
	}

	public void UpgradeFlywheelShiftDelay(float flywheelShiftDelayDecrease)
	{
		_flywheelShiftDelayDecrease = flywheelShiftDelayDecrease;
	}

	public void SetGearRatio(List<float> gearRatio)
	{
		_gearRatio = new float[gearRatio.Count];
		
		for (int i = 0; i < gearRatio.Count; i++)
		{
			_gearRatio[i] = gearRatio[i];
		}
	}

	private void Update()
	{
		// Counts seconds since the last real upshift, for the lock in ShiftDown.
		_updownShiftElapsedTime += Time.deltaTime;
	}
}
