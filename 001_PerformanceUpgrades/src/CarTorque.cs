using UnityEngine;
using System.Collections.Generic;
using System;


public class CarTorque : MonoBehaviour {
	
	// Torque Curve - Evaluate torque for yer rpm!
	public AnimationCurve _torqueCurve;

	// Min revolutions per minute
	[SerializeField] private float _minRPM;

	// Point where you are no longer aiming for higher RPM and you should shift gears
	[SerializeField] private float _redZone;

	// Max revolutions per minute
	[SerializeField] private float _maxRPM;

	// Max displayed speedometer RPM and VFX speedometer RPM
	[SerializeField] private float _maxDisplayedRPM;

	// Rev RPM min value
	[SerializeField] private float _minRevRPM;

	// Rev RPM max value
	[SerializeField] private float _maxRevRPM;

	// Rev RPM increase amount when RevBegin
	[SerializeField] private float _revRPMIncAmount;

	// VISUAL ONLY! Max speed used by the UI
	[HideInInspector] public float _maxSpeed = 70.0f;

	public enum TORQUE_UPGRADE_TYPE {
		ENGINE,
		NOS,
		BOOST,
		PERFECT_SHIFT,
		LANE_CHANGE_SLOW_DOWN,
		Tuning,
	}

	//RPM at which its the most efficient to shift into each gear
	//The size of this list should be equal to the amount of gears the car has
	public float[] _perfectShiftRPM;

	//The height (torque) of the torque curve at redline
	[HideInInspector] public float _maxTorqueDefaultInFtLb;

	// Percentage within perfect shift rpm that you should shift
	private float _shiftWindowPercentage = 0.05f;
	/// <summary>
	/// This window is used only for gear 0 in IsPerfectShift.
	/// </summary>
	private float _startShiftWindowPercentage = 0.05f;

	//Toggles if engine braking force is added when Gear is in neutral
	private bool _engineBrakingForceOn = true;

	private int _tuningMaxTorqueRPM;
	private float _tuningMaxRPM; // Extra added because of tuning

	private float _torqueTotalUpgradeIncrease;
	private float _redZoneIncrease;
	private float _shiftWindowPercentageIncrease;
	private float _startShiftWindowPercentageIncrease;

	//Keep track of each upgrade
	private Dictionary<TORQUE_UPGRADE_TYPE, float> _torqueUpgradeIncreaseList = new Dictionary<TORQUE_UPGRADE_TYPE, float>();

	//Rev Begin - Override MaxRevRPM
	private float _overrideMaxRevPercent = 1.0f;
	private bool _overrideMaxRevRPM = false;

	public float OverrideMaxRevPercent {
		get {
			return _overrideMaxRevPercent;
		}
		set {
			_overrideMaxRevPercent = value;
		}
	}

	public bool OverrideMaxRevRPM {
		get {
			return _overrideMaxRevRPM;
		}
		set {
			_overrideMaxRevRPM = value;
		}
	}

	public float MinRevRPM {
		get {
			return _minRevRPM;
		}
		set {
			// These setters only change the values outside play mode, so data loaded at runtime
			// cannot be overwritten from the editor.
			if (!Application.isPlaying) {
				_minRevRPM = value;
			}
		}
	}

	public float MaxRevRPM {
		get {
			return _maxRevRPM;
		}
		set {
			if (!Application.isPlaying) {
				_maxRevRPM = value;
			}
		}
	}

	public float RevRPMIncAmount {
		get {
			return _revRPMIncAmount;
		}
	}

	public float MinRPM {
		get {
			return _minRPM;
		}
		set {
			if (!Application.isPlaying) {
				_minRPM = value;
			}
		}
	}

	public float MaxRPM {
		get {
			// At runtime this returns the tuned max RPM, including any red zone increase. The
			// serialized value is returned only in the editor.
			if (Application.isPlaying) {
				return _tuningMaxRPM;
			}
			return _maxRPM;
		}
		set {
			if (!Application.isPlaying) {
				_maxRPM = value;
			}
		}
	}

	public float MaxDisplayedRPM {
		get {
			return _maxDisplayedRPM;
		}
		set {
			if (!Application.isPlaying) {
				_maxDisplayedRPM = value;
			}
		}
	}

	public float DefaultRedZone {
		get {
			return _redZone;
		}
		set {
			if (!Application.isPlaying) {
				_redZone = value;
			}
		}
	}
	
	public float UpgradedRedZone {
		get {
			return _redZone + _redZoneIncrease;
		}
	}

	public float ShiftWindowPercentage {
		get {
			return _shiftWindowPercentage + _shiftWindowPercentageIncrease;
		}
	}
	
	public float StartShiftWindowPercentage {
		get {
			return _startShiftWindowPercentage + _startShiftWindowPercentageIncrease;
		}
	}

	public void Initialize(CarDB.CarMetaData carMetaData) {
		foreach (TORQUE_UPGRADE_TYPE value in Enum.GetValues(typeof(TORQUE_UPGRADE_TYPE))) {
			// Every enum key is set to zero so UpgradeTorque can read all of them.
			_torqueUpgradeIncreaseList[value] = 0.0f;
		}

		if (carMetaData != null) {
			_maxDisplayedRPM = carMetaData.maxDisplayedRPM;
			_minRevRPM = carMetaData.minRevRPM; 
			_maxRevRPM = carMetaData.maxRevRPM;
			_maxSpeed = carMetaData.maxSpeed;

			// The red zone and max RPM are only taken together; if redZone is not below maxRPM,
			// the red zone is left as it is and the serialized max RPM is used.
			if (carMetaData.redZone < carMetaData.maxRPM) {
				_redZone = carMetaData.redZone;
				_tuningMaxRPM = carMetaData.maxRPM;
				_redZoneIncrease = 0.0f;
			}
			else {
				// Don't update - IMPORTANT - ERROR - UPDATE your sparx -> Car NODE
				EB.Debug.LogError("RedZone and maxRPM cannot be updated by sparx data - redZone has to be smaller than maxRPM - redZone: " + carMetaData.redZone + " maxRPM: " + carMetaData.maxRPM);
				_tuningMaxRPM = _maxRPM;
			}

			_perfectShiftRPM = new float[carMetaData.perfectShiftRPMList.Count];
			for (int i = 0; i < carMetaData.perfectShiftRPMList.Count; ++i) {
				_perfectShiftRPM[i] = carMetaData.perfectShiftRPMList[i];
			}

			// Must run after _tuningMaxRPM is set, because the scan and the curve lookup both use
			// it.
			_tuningMaxTorqueRPM = CalculateMaxTorqueRPM();

			float calculatedTuningTorque = GetTorqueInFtLb(_tuningMaxTorqueRPM);
			float currentCarTorque = carMetaData.maxTorque;
			// The Tuning upgrade holds the gap between the car data torque and the curve peak.
			// Example: data 300, curve peak 280 gives +20, so MaxTorqueInFtLb returns 300.
			// Upgrades set earlier are zeroed above, so the curve peak here is stock.
			if (calculatedTuningTorque != currentCarTorque) {
				UpgradeTorque(TORQUE_UPGRADE_TYPE.Tuning, currentCarTorque - calculatedTuningTorque);
			}
		}
		else {
			EB.Debug.LogError("CarMetaData passed to CarTorque component is NULL!!!");
			_tuningMaxRPM = _maxRPM;
			_tuningMaxTorqueRPM = CalculateMaxTorqueRPM();
		}
	}

	public float GetTorqueInNm(float rpm) {
		// 1 ft-lb is about 1.356 Nm.
		return GetTorqueInFtLb(rpm) * 1.356f;
	}

	// Returns torque in Ft.lb
	public float GetTorqueInFtLb(float rpm) {
		// The curve is authored over 0.._maxRPM; scaling by _maxRPM/_tuningMaxRPM stretches it
		// over the tuned range. Example: _maxRPM 8000, _tuningMaxRPM 9000, rpm 4500 reads the
		// curve at 4000. Before Initialize sets _tuningMaxRPM this divides by zero.
		float torque = _torqueTotalUpgradeIncrease + _torqueCurve.Evaluate(rpm/_tuningMaxRPM * _maxRPM);
		if (torque > 0.0f) {
			return torque;
		}
		// A total that is zero or negative falls back to the stock curve at min RPM instead of
		// returning a non-positive torque.
		return _torqueCurve.Evaluate(_minRPM);
	}

	public float GetEngineBrakingForceInFtLb(float rpm) {
		if (rpm < UpgradedRedZone || !_engineBrakingForceOn) {
			return 0.0f;
		}

		// Scales from 0 at the upgraded red zone to 1 at MaxRPM. Example: red zone 7000, MaxRPM
		// 8000, rpm 7500 gives half the torque at that rpm.
		float engieBrakePercent = Mathf.Clamp01((rpm - UpgradedRedZone)/(MaxRPM - UpgradedRedZone));
		return engieBrakePercent * GetTorqueInFtLb(rpm);
	}

	public float GetEngineBrakingInNm(float rpm) {
		return GetEngineBrakingForceInFtLb(rpm) * 1.356f;
	}

	public float MaxTorqueInFtLb { 

		get {
			if (Application.isPlaying) {
				return GetTorqueInFtLb(_tuningMaxTorqueRPM);
			}
			return _torqueCurve.Evaluate(CalculateMaxTorqueRPM());
		}
	}

	public int MaxTorqueRPM {
		get {
			return _tuningMaxTorqueRPM;
		}
	}

	private int CalculateMaxTorqueRPM() {
		int maxTorqueRPM = 0;
		float currentMaxTorque = 0.0f;

		if (Application.isPlaying) {
			// Steps in whole RPM and keeps the first rpm with the highest torque, so a flat peak
			// reports its lowest RPM.
			for (int rpm = 0; rpm < _tuningMaxRPM; ++rpm) {
				float torqueAtRPM = GetTorqueInFtLb(rpm);
				if (torqueAtRPM > currentMaxTorque) {
					currentMaxTorque = torqueAtRPM;
					maxTorqueRPM = rpm;
				}
			}
		}
		else {
			for (int rpm = 0; rpm < _maxRPM; ++rpm) { 
				float torqueAtRPM = _torqueCurve.Evaluate(rpm);
				if (torqueAtRPM > currentMaxTorque) {
					currentMaxTorque = torqueAtRPM;
					maxTorqueRPM = rpm;
				}
			}
		}

		return maxTorqueRPM;
	}

	public void ToggleEngineBrakingForce(bool engineBrakingForceOn) {
		_engineBrakingForceOn = engineBrakingForceOn;
	}

	public bool IsPerfectShift(float rpm, int gear) {
		// A negative gear is not caught here and throws.
		if (gear >= _perfectShiftRPM.Length) {
			Debug.LogError("Perfect shift rpm is not initialized");
			return false;
		}
		if (gear == 0) {
			// Gear 0 uses the start window, other gears use the normal one. Both ends are open.
			// Example: shift RPM 6000 at 5% accepts 5700 < rpm < 6300.
			if (rpm > (_perfectShiftRPM[gear] - (StartShiftWindowPercentage * _perfectShiftRPM[gear])) && rpm < (_perfectShiftRPM[gear] + (StartShiftWindowPercentage * _perfectShiftRPM[gear]))) {
				return true;
			}
		}
		else {
			if (rpm > (_perfectShiftRPM[gear] - (ShiftWindowPercentage * _perfectShiftRPM[gear])) && rpm < (_perfectShiftRPM[gear] + (ShiftWindowPercentage * _perfectShiftRPM[gear]))) {
				return true;
			}
		}

		return false;
	}

	public float PerfectShiftRPM(int gear) {
		if (gear < _perfectShiftRPM.Length) {
			return _perfectShiftRPM[gear];	
		}

		Debug.LogError("Perfect shift rpm is not initialized");
		return 0.0f;
	}

	public void UpgradeRedZone(float redZoneIncrease) {
		// Replaces any earlier red zone increase rather than adding to it; the max RPM and
		// shift points below move only by the difference from the earlier increase.
		float redZoneDelta = redZoneIncrease - _redZoneIncrease;
		_redZoneIncrease = redZoneIncrease;

		// Update max rpm's
		_tuningMaxRPM += redZoneDelta;
		// Recomputed after the max RPM changes, because the curve stretch moves the peak RPM.
		_tuningMaxTorqueRPM = CalculateMaxTorqueRPM();

		// Update perfect shift
		for (int i = 0; i < _perfectShiftRPM.Length; ++i) {
			_perfectShiftRPM[i] += redZoneDelta;
		}
	}
	
	public void UpgradeTorque(TORQUE_UPGRADE_TYPE torqueUpgradeType, float torque) {
		// Each type holds one value, and a new call replaces it. The total is rebuilt from all
		// types. This relies on the enum values running 0..n-1 and on Initialize having filled
		// every key.
		_torqueUpgradeIncreaseList[torqueUpgradeType] = torque;

		// Accumalte all torques
		int torqueUpgrades = Enum.GetValues(typeof(TORQUE_UPGRADE_TYPE)).Length;
		_torqueTotalUpgradeIncrease = 0.0f;
		for (int i = 0; i < torqueUpgrades; ++i) {
			_torqueTotalUpgradeIncrease += _torqueUpgradeIncreaseList[(TORQUE_UPGRADE_TYPE)i];
		}
	}

	public void UpgradeShiftWindow(float shiftWindowPercentageIncrease, float startShiftWindowPercentageIncrease) {
		_shiftWindowPercentageIncrease = shiftWindowPercentageIncrease;
		_startShiftWindowPercentageIncrease = startShiftWindowPercentageIncrease;
	}

	public void SetPerfectShiftRPM(List<float >perfectShiftRPM) {
		if (!Application.isPlaying) {
			_perfectShiftRPM = new float[perfectShiftRPM.Count];
			for (int i = 0; i < perfectShiftRPM.Count; ++i) {
				_perfectShiftRPM[i] = perfectShiftRPM[i];
			}
		}
		else {
			Debug.LogError("PerfectShiftRPM cannot be set at runtime");
		}
	}

	//Get the stock torque without upgrades
	public float GetStockTorqueInFtLb(float rpm) {
		return _torqueCurve.Evaluate(rpm);
	}

	//Get the stock HP without upgrades
	public float GetStockHP(float rpm) {
		// Horsepower is torque in ft-lb times RPM divided by 5252. At 5252 RPM, hp equals torque.
		return _torqueCurve.Evaluate(rpm) * rpm / 5252.0f;
	}

	//Get the stock HP in Kw without upgrades
	public float GetStockHPInKw(float rpm) {
		// 0.735 converts metric horsepower to kW.
		return (_torqueCurve.Evaluate(rpm) * rpm / 5252.0f) * 0.735f;
	}

	public float GetHPForTorque(float rpm, float torque) {
		return torque * rpm / 5252.0f;
	}

	public float GetHPForTorqueInKw(float rpm, float torque) {
		return ((torque * rpm) / 5252.0f) * 0.735f;
	}

	//Avg Perfect Shift RPM
	public float GetQuarterMileFromAvgPerfectShiftRPM(float carWeight) {
		float perfectShiftRPM = 0.0f;
		for (int i = 0; i < _perfectShiftRPM.Length; ++i) {
			perfectShiftRPM += _perfectShiftRPM[i];
		}

		// An empty array gives 0/0, which is NaN.
		float avgPerfectShiftRPM = perfectShiftRPM / _perfectShiftRPM.Length;
		// Quarter-mile time is 6.269 times the cube root of weight over horsepower.
		return Mathf.Pow(carWeight / GetStockHP(avgPerfectShiftRPM), 0.333333f) * 6.269f;
	}

	public float GetQuarterMileFromHP(float carWeight) {
		// At 5252 RPM, torque in ft-lb equals horsepower. This torque includes upgrades, unlike
		// the stock HP above.
		return Mathf.Pow(carWeight / GetTorqueInFtLb(5252.0f), 0.333333f) * 6.269f;
	}
}
