/*
 * Holds per-car friction, frontal area, chase damage and drift speed thresholds, loads them from
 * car metadata, and adds upgrade bonuses when they are read. The upgrade methods replace the
 * stored bonus rather than adding to it, so calling one twice keeps only the last value.
 */
using UnityEngine;

public class CarMisc : MonoBehaviour
{
	[SerializeField]  private float	 _coefficientOfFriction = 0.3f;
	[SerializeField]	private float _driftMinSpeed = 60.0f;
	[SerializeField]	private float _driftPerfectSpeed = 80.0f;
	[SerializeField]	private float _driftStraightAwaySpeed = 100f;
	[SerializeField]	private float _driftNitrousBonusSpeed = 10f;
	[SerializeField]	private float _chaseDamage = 20.0f;
	
	private float	 _damageIncrease = 0f;
	[SerializeField]	private float _frontalArea = 4.6f;
	
	private float _driftSpeedUpgrade = 0f;
	
	public float DefaultChaseDamage
	{
		get
		{
			return _chaseDamage;
		}
		set
		{
			// This setter, like the similar ones below, ignores writes while the game is playing.
			if(!Application.isPlaying)
			{
				_chaseDamage = value;
			}
		}
	}
	
	public float CoefficientOfFriction
	{
		get
		{
			return _coefficientOfFriction;
		}
		set
		{
			if(!Application.isPlaying)
			{
				_coefficientOfFriction = value;
			}
		}
	}

	public float FrontalArea
	{
		get
		{
			return _frontalArea;
		}
		set
		{
			if(!Application.isPlaying)
			{
				_frontalArea = value;
			}
		}
	}
	
	public float DriftUpgradedMinSpeed
	{
		get
		{
			// One drift upgrade is added to all four drift speeds, e.g. with 5 the minimum becomes
			// 65 and the perfect speed 85.
			return _driftMinSpeed + _driftSpeedUpgrade;
		}
	}

	public float DriftUpgradePerfectSpeed
	{
		get
		{
			return _driftPerfectSpeed + _driftSpeedUpgrade;
		}
	}
	public float DriftUpgradedStraightAwaySpeed
	{
		get
		{
			return _driftStraightAwaySpeed + _driftSpeedUpgrade;
		}
	}
	public float DriftUpgradedNitrousBonusSpeed
	{
		get
		{
			return _driftNitrousBonusSpeed + _driftSpeedUpgrade;
		}
	}

	public void Initialize(CarDB.CarMetaData carMetaData)
	{
		if (carMetaData != null)
		{
			_chaseDamage = carMetaData.chaseDamage;
			_coefficientOfFriction = carMetaData.coefficientOfFriction;
			// A zero or negative frontal area keeps the serialized value and logs which value is
			// used instead.
			if(carMetaData.frontalArea>0)
			{
				_frontalArea = carMetaData.frontalArea;
			}
			else
			{
				EB.Debug.LogError("FrontalArea is 0 for "+carMetaData.name+" - Default frontal area will be used: "+_frontalArea);
			}
		}
	}

	public void UpgradeDriftSpeed(float driftSpeed)
	{
		_driftSpeedUpgrade = driftSpeed;
	}
	
	public float MaxDamageToDeal
	{
		get
		{
			// For example, base 20 plus an upgrade of 5 deals at most 25.
			return _chaseDamage + _damageIncrease;
		}
	}
	
	public void UpgradeDamage(float damageIncrease)
	{
		_damageIncrease = damageIncrease;
	}
}
