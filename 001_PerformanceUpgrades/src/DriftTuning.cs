/*
 * Holds drift and drift-camera tuning values, such as angle limits, smoke threshold, camera
 * pullback, shake, nod and FOV settings, and Awake publishes the object through the static
 * Instance. The field initializers are only defaults, because Unity's serialized data for the
 * object replaces them, so values edited in a scene or prefab take precedence.
 */
using UnityEngine;

[System.Serializable]
public class DriftTuning : TuningBase
{
	/// <summary>
	/// Set only by Awake, so it stays null until an instance has awoken; if several instances
	/// exist, it returns the one that awoke last.
	/// </summary>
	public static DriftTuning Instance { get; private set; }
	
	public float AngleRange = 40.0f;
	
	public float AngleMultiplier = 3.0f;
	
	public float DecayValue = 20.0f;
	
	/// <summary>
	/// Has no initializer, so it starts at 0, as does CameraNodLookAtOffset below, unless
	/// serialized data sets it.
	/// </summary>
	public float CameraHeightOffset;
	
	public float CameraNodLookAtOffset;
	
	public bool tapMode=false;
	
	public float SmokeThresholdAngle = 20.0f;
	
	public float EnterDriftAngleSpeed = 4.0f;
	
	public float ExitDriftAngleSpeed = 1.0f;
	
	public float CameraSplineLookAtAhead = 0.01f;
	
	public float CameraPullbackSpeed = 2.0f;
	
	public float CameraPullbackDistance = 10.0f;
	
	public float CameraDistanceFromCar = 9.0f;
	
	public float CameraRollMultiplier = 5f;
	
	public float CameraShakeDistance = 20f;
	
	public float CameraShakeSpeed = 30f;
	
	public Vector3 CameraShakeDirection = new Vector3(0f, 1f, 0f);
	
	public int NumCameraShakes = 5;
	
	public float CameraShakeDecay = 0.5f;
	
	public Vector3 CameraShakeRotation = new Vector3(0f, 0f, 20f);
	
	public float DriftCameraFOV = 50f;
	
	public float ShiftCameraShakeDistance = 0.06f;
	
	public float ShiftCameraShakeSpeed = 120f;
	
	public Vector3 ShiftCameraShakeDirection = new Vector3(0f, 1f, 0f);
	
	public Vector3 ShiftCameraShakeDirectionDown = new Vector3(0f, -1f, 0f);
	
	public float ShiftCameraShakeDecay = 0.5f;
	
	public int ShiftNumCameraShakes = 2;
	
	public Vector3 ShiftCameraRotation = new Vector3(0f, 0f, 0f);
	
	public int AmbientNumCameraShake = 3;
	
	public Vector3 AmbientCameraShakeDirection = new Vector3(1f, 1f, 1f);
	
	public Vector3 AmbientCameraShakeRotation = new Vector3(2f, 2f, 2f);
	
	public float AmbientCameraShakeSpeed = 30f;
	
	public float AmbientCameraShakeDecay = 1f;
	
	public float AmbientCameraShakeDistance = 0.01f;
	
	public float AmbientSpeedThreshold = 10f;
	
	public float AmbientTimeBetweenShakePattern = 0.5f;
	
	/// <summary>
	/// The default is a straight line from (0,0) to (1,1), so an input of 0.5 evaluates to 0.5
	/// until the curve is reshaped.
	/// </summary>
	public AnimationCurve CameraShakeContribution =
		new AnimationCurve(new Keyframe(0f,0f), new Keyframe(1f,1f));
	
	public int NumCameraShake = 3;
	
	public float CameraNodHeight = 3f;

	public float CameraNodIntervalTest = 1f;

	public float CameraNodThreshold = 0.5f;

	public float CameraNodDistance = 2f;

	public float CameraNodSpeed = 1f;
	
	public float DriftShiftFOVTarget = 30f;
	
	public float DriftShiftFOVTime = 1f;
	
	public float DriftShiftFOVSpeed = 1f;
	
	public float DriveWheelSpeedMultiplier = 1.5f;

	public bool brakeMode = true;

    void Awake()
    {
        Instance = this;
    }
}
