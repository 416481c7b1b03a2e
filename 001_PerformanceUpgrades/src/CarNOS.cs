/*
 * Runs a nitrous meter and short torque boosts for one car, pushing extra torque into the sibling
 * CarTorque's NOS and BOOST slots and reading the current gear from CarGear. Initialize must run
 * first because it finds CarTorque, CarGear and CarEngine, and Update then advances nitrous and
 * boosts only while the engine is on. ApplyNOS drains the meter at 1 / TotalNosDuration per second
 * until it is empty, and ApplyDoubleNOS runs a separate timer of the same length. The NOS torque
 * is cleared once neither is active. ApplyBoost sets BOOST torque for a fixed time and puts it
 * back to 0 when the time is up.
 */
using System.Collections.Generic;
using UnityEngine;

public class CarNOS : MonoBehaviour
{
	public enum BOOST_TYPE
	{
		PERFECT_SHIFT = 0,
		PERFECT_DRIFT,
		JUMP_BOOST
	};
	
	public const float DefaultNosRefill = 0.1f;
	
	[SerializeField]	private float _NosTorque = 150f;
	[SerializeField]	private float _NosDuration = 2.0f;
	
	
	[SerializeField] private float _NosRefill = 0.1f;
	/// <summary>
	/// Indexed by gear, this table scales the NOS torque by the entry for the gear in use at
	/// activation.
	/// </summary>
	public float[] _NosGearRatio = new float [] {1, 1, 1, 1, 1, 1, 1};
	
	private float _torqueUpgradeIncrease = 0f;
	private float _nosRefillIncrease = 0f;

	/// <summary>
	/// Meter level, kept between 0 and 1 + overcharge, where 1 is a full tank.
	/// </summary>
	private float	 _availableNOS = 1.0f;
	private float _overchargeAmount = 0.3f;
	
	/// <summary>
	/// Level captured by ApplyNOS, used as the reference for OnUseNitrous and NosPercentageUsed.
	/// </summary>
	private float _availableNOSLastUse = 1.0f;
	
	private bool	 _usingNOS = false;
	private float	 _currentNosDuration = 0.0f;
	
	private CarTorque _carTorque;
	private CarGear		 _carGear;
	private CarEngine _carEngine;
	
	private bool _isAI = false;
	/// <summary>
	/// Refill received while NOS is running is held back here until the meter empties, then becomes
	/// the new level.
	/// </summary>
	private float _nosAddedWhileUsingNos = 0;
	
	[SerializeField]	private int		_perfectShiftTorqueBoost	= 0;
	[SerializeField]	private float	_perfectShiftBoostDuration = 0;

	[SerializeField]	private int		_perfectDriftTorqueBoost	= 0;
	[SerializeField]	private float	_perfectDriftBoostDuration = 0;
	
	[SerializeField]	private int		_jumpTorqueBoost	= 0;
	[SerializeField]	private float	_jumpBoostDuration = 0;

	[SerializeField]	private float	_superNosAdditionalTorque = 300;
	[SerializeField]	private float	_superNosAdditionalDuration = 5;
				private bool	 _usingDoubleNOS = false;
				private float	 _currentDoubleNosDuration = 0.0f;
				private bool	 _usingBoost = false;
				private float	 _boostDuration = 0.0f;
				private float	 _currentBoostDuration = 0.0f;
				private float	_perfectLaunchBoostIncPercentage = 0f;
				
				private bool	_doNotUseSuperNOS = false;
				
				private float	_superNosTorque = 0;
				private float	_superNosDuration = 0;
				private float _nosDurationIncrease = 0f;
				
				
				/// <summary>
				/// Each BOOST_TYPE starts at 0 here, so the getters' lookups always find a key.
				/// </summary>
				private Dictionary	<BOOST_TYPE, float>	_torqueBoostDurationUpgradeList = new Dictionary<BOOST_TYPE, float>{{BOOST_TYPE.PERFECT_SHIFT, 0f}, {BOOST_TYPE.PERFECT_DRIFT, 0f}, {BOOST_TYPE.JUMP_BOOST, 0f}};
				/// <summary>Additional torque for a given nitro</summary>
				private Dictionary	<BOOST_TYPE, float>	_torqueBoostUpgradeList = new Dictionary<BOOST_TYPE, float>{{BOOST_TYPE.PERFECT_SHIFT, 0f}, {BOOST_TYPE.PERFECT_DRIFT, 0f}, {BOOST_TYPE.JUMP_BOOST, 0f}};
	
	/// <summary>
	/// Raised on every UpdateNOS call while NOS is active, with the amount used since activation
	/// and the level at activation.
	/// </summary>
	public event EB.Action<float, float> OnUseNitrous;
	public event EB.Action OnStartNitrous;
	public event EB.Action OnEndNitrous;

	public float OverChargeAmount
	{
		get
		{
			return _overchargeAmount;
		}
		set
		{
			_overchargeAmount = value;
		}
	}

	public float AvailableNOS
	{
		get
		{
			return _availableNOS;
		}
		set
		{
			// For example, during NOS at 0.4, setting 0.6 leaves the meter at 0.4 and stores 0.2
			// for later, while decreases apply at once.
			if	(_usingNOS && value > _availableNOS)
			{
				// configure nitro usage properly in case nitro is refilled while we are using it
				_nosAddedWhileUsingNos += value - _availableNOS;
				_nosAddedWhileUsingNos = Mathf.Clamp (_nosAddedWhileUsingNos, 0.0f, 1.0f+_overchargeAmount);
			}
			else
			{
				// With overcharge 0.3, setting 1.5 stores 1.3 and setting -0.2 stores 0.
				float newValue = Mathf.Clamp (value, 0.0f, 1.0f + _overchargeAmount);
				_availableNOS = newValue;
			}
		}
	}

	public float MaximumNOS
	{
		get
		{
			return (float)(1 + _overchargeAmount);
		}
	}
	
	public float DefaultNOSTorque
	{
		get
		{
			return _NosTorque;
		}
		set
		{
			if(!Application.isPlaying)
			{
				_NosTorque = value;
			}
		}
	}

	public float DefaultNOSDuration
	{
		get
		{
			return _NosDuration;
		}
		set
		{
			if(!Application.isPlaying)
			{
				_NosDuration = value;
			}
		}
	}
	
	public float NosRefill
	{
		get
		{
			// Base plus upgrade, clamped to 0..1, e.g. 0.1 + 0.05 = 0.15.
			return Mathf.Clamp01(_NosRefill + _nosRefillIncrease);
		}
	}

	public void SetAsAi()
	{
		_isAI = true;
	}

	public void Initialize(CarDB.CarMetaData carMetaData, bool doNotUseSuperNos = false)
	{
		_doNotUseSuperNOS = doNotUseSuperNos;
		
		// CarTorque and CarGear are found as named children of this object's parent, and CarEngine
		// anywhere under the root.
		_carTorque = EB.Util.GetObject(gameObject.transform.parent.gameObject, "CarTorque", true).GetComponent<CarTorque>();
		_carGear = EB.Util.GetObject(gameObject.transform.parent.gameObject, "CarGear", true).GetComponent<CarGear>();
		_carEngine = gameObject.transform.root.gameObject.GetComponentInChildren<CarEngine>();

		// This tag check overwrites any earlier SetAsAi call, so SetAsAi only sticks if it comes
		// after Initialize.
		_isAI = gameObject.transform.root.CompareTag("AI");

		if (carMetaData != null)
		{
			_NosTorque = carMetaData.nosTorque;
			_NosDuration = carMetaData.nosDuration;
			
			_NosGearRatio = new float[carMetaData.nosGearRatioList.Count];
			for (int i = 0; i < carMetaData.nosGearRatioList.Count; i++)
			{
				_NosGearRatio[i] = carMetaData.nosGearRatioList[i];
			}
		}
	}

	public void UpgradeTorqueBoost(BOOST_TYPE torqueBoostType, float torqueAmount)
	{
		_torqueBoostUpgradeList[torqueBoostType] = torqueAmount;
	}

	private CarController _carController;

	public CarController CarController
	{
		set
		{
			_carController = value;
		}
	}
	
	public bool UsingNOS
	{
		get	{ return _usingNOS;	}
	}

	void Update()
	{
		if (_carEngine != null && _carEngine.EngineOn == true)
		{
			UpdateNOS(Time.deltaTime);
			UpdateBoost(Time.deltaTime);
		}
	}

	public void UpdateNOS(float deltaTime)
	{
		if	(!_usingNOS && !_usingDoubleNOS)
			return;

		if(_usingNOS)
		{
			// With TotalNosDuration 2 s, a 0.02 s frame drains 0.01, so a full tank of 1.0 empties
			// in 2 s and an overcharged 1.3 in 2.6 s.
			float deltaNOS = (float)deltaTime / TotalNosDuration;
			AvailableNOS = AvailableNOS - deltaNOS;
			
			if	(!_isAI)
			{
				if (RaceManager.Instance.LocalPlayerController != null)
				{
					RaceManager.Instance.LocalPlayerController.Stats.NitrousTime += Time.deltaTime;
				}
			}
		}

		if(_usingDoubleNOS)
		{
			// Double NOS only counts elapsed time against TotalNosDuration and leaves the meter
			// alone.
			_currentDoubleNosDuration += deltaTime;
			if(_currentDoubleNosDuration >= TotalNosDuration)
			{
				_usingDoubleNOS = false;
			}
		}

		if(OnUseNitrous!=null && _usingNOS == true)
		{
			// Both values are measured against the ApplyNOS snapshot, e.g. 1.0 - 0.25 = 0.75 used.
			OnUseNitrous(_availableNOSLastUse - _availableNOS, _availableNOSLastUse);
		}
		
		if(_usingNOS && _availableNOS <= 0)
		{
			// The flag is cleared first so the AvailableNOS writes below store the value directly
			// instead of deferring it again.
			_usingNOS = false;
			_availableNOS = 0;
			
			if(OnEndNitrous!=null)
			{
				OnEndNitrous();
			}

			if	(_nosAddedWhileUsingNos > 0)
			{
				AvailableNOS = _nosAddedWhileUsingNos;
				_nosAddedWhileUsingNos = 0;
			}

			if (DebugSettings.UnlimitedNitrous)
			{
				AvailableNOS = MaximumNOS;
			}
		}
		
		if(!_usingNOS && !_usingDoubleNOS)
		{
			// Runs on every call without active NOS or double NOS, and clears
			// the NOS torque.
			_carTorque.UpgradeTorque(CarTorque.TORQUE_UPGRADE_TYPE.NOS, 0);
		}
	}

	/// <summary>
	/// Enabling is refused during a boost or NOS, disabling happens only in top gear (index Length
	/// - 1), and any other case changes nothing.
	/// </summary>
	private void ToggleEngineBrakingForce(bool enable)
	{
		if(enable)
		{
			// if NOS is blueprinted or Boosting then do not allow engine braking.
			if(!_usingBoost && !UsingNOS)
			{
				_carTorque.ToggleEngineBrakingForce(true);
			}
		}
		else
		{
			//Turn off engine braking if in top gear.
			if(_carGear.Gear == _carGear._gearRatio.Length-1)
			{
				_carTorque.ToggleEngineBrakingForce(false);
			}
		}
	}

	public float NosPercentageUsed
	{
		get
		{
			// Current level divided by the level at activation, clamped to 0..1, e.g. 0.5 / 1.0 =
			// 0.5.
			return Mathf.Clamp01(_availableNOS / _availableNOSLastUse);
		}
		set
		{
			// Scales the given fraction by TotalNosDuration.
			_currentNosDuration = value * TotalNosDuration;
		}
	}
	
	public void ApplyNOS()
	{
		if	(!_usingNOS)
		{
			_usingNOS = true;
			// This snapshot is the reference for the usage event and NosPercentageUsed until the
			// next activation.
			_availableNOSLastUse = _availableNOS;
			
			ApplyNosInternal();
			
			if	(!_isAI && RaceManager.Instance.LocalPlayerController != null)
			{
				RaceManager.Instance.LocalPlayerController.Stats.NumNitrousHit++;
			}
		}
	}

	private void ApplyNosInternal()
	{
		bool nosDisabled = false;
		
		// A gear beyond the table uses 1.0. For example, (150 + 50 + 0) * 0.8 = 160. The value is
		// set once here, and UpdateNOS does not recompute it when the gear changes.
		float nosGearRatio = nosDisabled || _carGear.Gear >= _NosGearRatio.Length ? 1.0f : _NosGearRatio[_carGear.Gear];
		_carTorque.UpgradeTorque (CarTorque.TORQUE_UPGRADE_TYPE.NOS, (_NosTorque + _torqueUpgradeIncrease + _superNosTorque) * nosGearRatio);
		
		if(OnStartNitrous!=null)
		{
			OnStartNitrous();
		}
		
		// The sequence event fires only when the root is named LOCATOR_PLAYER.
		if	(transform.parent.root.name == "LOCATOR_PLAYER")
		{
			EB.Sequence.Component.Activate(this.gameObject, "OnNitrous", typeof(SequenceEvent_GameEvent));
		}
	}

	public void UpgradeNosRefill(float nosRefillIncrease)
	{
		_nosRefillIncrease = nosRefillIncrease;
	}

	public void UpgradeNosTorque(float torqueUpgradeIncrease)
	{
		_torqueUpgradeIncrease = torqueUpgradeIncrease;
	}
	
	public float TotalNosDuration
	{
		get { return _NosDuration + _nosDurationIncrease + _superNosDuration; }
	}
	
	void DisableNOS()
	{
		// emergency disable, in case code calls here while boosting or using nos
		if(!_usingNOS && !_usingBoost && !_usingDoubleNOS && _carController!=null)
		{
			_carController.DisableNOS(false);
		}
	}
	
	public void ResetNOS()
	{
		// The flag is cleared before DisableNOS so its check can pass. The meter is left as it is,
		// OnEndNitrous does not fire, and the NOS torque is cleared by the next UpdateNOS once
		// double NOS is also off.
		_currentNosDuration = 0.0f;
		_usingNOS = false;
		DisableNOS();
	}

	public void SetNOSGearRatio(List<float> nosGearRatio)
	{
		_NosGearRatio = new float[nosGearRatio.Count];
		
		for (int i = 0; i < nosGearRatio.Count; i++)
		{
			_NosGearRatio[i] = nosGearRatio[i];
		}
	}

	public float PerfectShiftUpgradedTorqueBoost
	{
		get
		{
			// Adds 0 until UpgradeTorqueBoost has set this type; the same
			// applies to the other boost getters.
			return (_perfectShiftTorqueBoost + _torqueBoostUpgradeList[BOOST_TYPE.PERFECT_SHIFT]);
		}
	}
	
	public float PerfectShiftUpgradedBoostDuration
	{
		get
		{
			return (_perfectShiftBoostDuration + _torqueBoostDurationUpgradeList[BOOST_TYPE.PERFECT_SHIFT]);
		}
	}
	
	public float PerfectDriftUpgradedTorqueBoost
	{
		get
		{
			return (_perfectDriftTorqueBoost + _torqueBoostUpgradeList[BOOST_TYPE.PERFECT_DRIFT]);
		}
	}
	
	public float PerfectDriftUpgradedBoostDuration
	{
		get
		{
			return (_perfectDriftBoostDuration + _torqueBoostDurationUpgradeList[BOOST_TYPE.PERFECT_DRIFT]);
		}
	}
	
	public float JumpUpgradedTorqueBoost
	{
		get
		{
			return (_jumpTorqueBoost + _torqueBoostUpgradeList[BOOST_TYPE.JUMP_BOOST]);
		}
	}
	
	public bool CanUseDoubleNOS()
	{
		// Outside play mode this always reports false.
		if (!Application.isPlaying) return false;
		return RaceManager.Instance.EnableDoubleNOS;
	}
	
	public bool CanUseSuperNOS()
	{
		if (!Application.isPlaying || _isAI) return false;

		return false;
	}
	

	public void UpgradePerfectLaunchBoostIncPercentage(float perfectLaunchBoostIncPercentage)
	{
		_perfectLaunchBoostIncPercentage = perfectLaunchBoostIncPercentage;
	}
	
	public void ApplyBoost(float duration, float torqueIncrease, bool showBoostVFX = true)
	{
		// A boost started while another is running is ignored: it neither extends nor stacks.
		if(!_usingBoost)
		{
			_usingBoost = true;
			_currentBoostDuration = 0.0f;
			_boostDuration = duration;
			
			_carTorque.UpgradeTorque(CarTorque.TORQUE_UPGRADE_TYPE.BOOST, torqueIncrease);
		}
	}
	
	public void ApplyPerfectShiftBoost(bool showBoostVFX = true)
	{
		ApplyBoost(PerfectShiftUpgradedBoostDuration, PerfectShiftUpgradedTorqueBoost, showBoostVFX);
	}
	
	public void ApplyPerfectDriftBoost(bool showBoostVFX = true)
	{
		ApplyBoost(PerfectDriftUpgradedBoostDuration, PerfectDriftUpgradedTorqueBoost, showBoostVFX);
	}

	public void ApplyJumpBoost(bool showBoostVFX = true)
	{
		// Jump duration uses the serialized value directly, without the duration upgrade table.
		ApplyBoost(_jumpBoostDuration, JumpUpgradedTorqueBoost, showBoostVFX);
	}
	
	public void ApplyDoubleNOS()
	{
		if(!_usingDoubleNOS)
		{
			_usingDoubleNOS = true;
			_currentDoubleNosDuration = 0.0f;

			// If regular NOS is already running its torque is in place, so only the timer starts.
			if(!_usingNOS)
			{
				ApplyNosInternal();
			}
		}
	}
	
	public float DoubleNosPercentageUsed
	{
		get
		{
			// Elapsed double NOS time over TotalNosDuration, clamped to 0..1.
			return Mathf.Clamp01(_currentDoubleNosDuration / TotalNosDuration);
		}
	}

	private void UpdateBoost(float deltaTime)
	{
		if(!_usingBoost)
			return;
		
		_currentBoostDuration += deltaTime;

		// use boost for a specific amount of time
		if(_currentBoostDuration > _boostDuration)
		{
			_usingBoost = false;
			_carTorque.UpgradeTorque (CarTorque.TORQUE_UPGRADE_TYPE.BOOST, 0);
		}
	}
	
	public void UpgradeNosDuration(float nosDurationIncrease)
	{
		// Like the other upgrade setters, this replaces the previous bonus rather than adding to
		// it.
		_nosDurationIncrease = nosDurationIncrease;
	}

	public void UpgradeTorqueBoostDuration(BOOST_TYPE torqueBoostDurationType, float durationUpgrade)
	{
		_torqueBoostDurationUpgradeList[torqueBoostDurationType] = durationUpgrade;
	}
	
	public float PerfectLaunchBoostIncPercentage
	{
		get
		{
			return _perfectLaunchBoostIncPercentage;
		}
	}

	public float DefaultSuperNOSTorque
	{
		get
		{
			return _superNosAdditionalTorque;
		}
		set
		{
			if(!Application.isPlaying)
			{
				_superNosAdditionalTorque = value;
			}
		}
	}
	
	public float DefaultSuperNOSDuration
	{
		get
		{
			return _superNosAdditionalDuration;
		}
		set
		{
			if(!Application.isPlaying)
			{
				_superNosAdditionalDuration = value;
			}
		}
	}
}
