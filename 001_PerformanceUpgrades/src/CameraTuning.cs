/*
 * Holds the camera tuning values for the street, drag and drift cameras as public fields, and
 * exposes the component through a static Instance that is assigned in Awake. The defaults written
 * here are only initial values, because Unity serializes public fields and values set in the
 * Inspector replace them. Fields with no initializer start at 0. Header attributes only group the
 * fields in the Inspector, and the class has no logic beyond the Awake assignment. Other code
 * reads the values through CameraTuning.Instance once this component has woken.
 */
using UnityEngine;

public class CameraTuning : MonoBehaviour
{
	/// <summary>
	/// Null until a CameraTuning's Awake has run. It is never cleared, so if several components
	/// exist, the one that woke last is the one returned.
	/// </summary>
	public static CameraTuning Instance
	{ get; private set; }

	[Header("STREET CAMERA")]
	public Vector3 STREET_LOOK_AT_OFFSET = new Vector3(0.0f, 0.5f, 8.0f);
	public Vector3 STREET_JUMP_LOOK_AT_OFFSET = new Vector3(0.0f, 0.0f, 3.0f);
	public float STREET_DISTANCE_FROM_CAR = 7.0f;
	public float STREET_DEFAULT_FOV = 55.0f;
	public float STREET_DEFAULT_HEIGHT_ABOVE_CAR = 1.8f;
	/// <summary>
	/// Default lift is 1.5. The two fields after it bound the distance band at 2 and 6, with the
	/// minimum kept below the maximum.
	/// </summary>
	public float STREET_MAX_HEIGHT_TO_LIFT_CLOSE_TO_OPP = 1.5f;
	public float STREET_MINIMUM_DIST_TO_OPP_TO_LIFT_CAM = 2f;
	public float STREET_MAXIMUM_DIST_TO_OPP_TO_LIFT_CAM = 6f;
	/// <summary>
	/// The defaults bracket STREET_DEFAULT_HEIGHT_ABOVE_CAR: 1.0 is below 1.8, which is below 2.4.
	/// </summary>
	public float STREET_MINIMUM_HEIGHT_ABOVE_CAR = 1.0f;
	public float STREET_MAXIMUM_HEIGHT_ABOVE_CAR = 2.4f;
	public float STREET_MAX_ROLL_ANGLE = 0.75f;
	
	[Header("STREET DAMPING")]
	public float STREET_POSITION_DAMPING = 2.5f;
	public float STREET_ROTATION_DAMPING = 2.0f;
	public float STREET_HEIGHT_DAMPING = 4.0f;
	public float STREET_LOOK_AT_DAMPING = 3.5f;
	public float STREET_RETURN_CAMERA_SPEED = 0.75f;
	public float STREET_FOCUS_ON_PLAYER_BIAS = 0.75f;
	
	[Header("STREET JUMP CAMERA")]
	public float STREET_JUMP_HEIGHT_DAMPING = 7.0f;
	public float STREET_FALL_PULL_OUT_DISTANCE_MULTIPLIER = 0.2f; // increase distance by 20% of current relative speed for the fall
	public float STREET_FALL_PULL_OUT_DISTANCE_MAXIMUM = 3.0f; // but not to be past 3 by default. Great Fall takes off the max.
	
	[Header("STREET CAMERA SHAKE")]
	public Vector3 STREET_CAMERA_SHAKE_GENERIC_AMOUNT = Vector3.zero;
	public Vector3 STREET_CAMERA_SHAKE_GENERIC_ROTATION = Vector3.zero;
	public float STREET_CAMERA_SHAKE_GENERIC_SPEED = 0.5f;
	public float STREET_CAMERA_SHAKE_GENERIC_MIN_TIME_BTWN = 0.3f;
	public float STREET_CAMERA_SHAKE_GENERIC_MAX_TIME_BTWN = 0.6f;
	/// <summary>
	/// Speed bounds of 30 and 100 for generic shake. Unlike the drag section's KMH fields, no unit
	/// is stated here.
	/// </summary>
	public float STREET_CAMERA_SHAKE_GENERIC_MIN_SPEED_FOR_SHAKE = 30.0f;
	public float STREET_CAMERA_SHAKE_GENERIC_MIN_SPEED_FOR_MAX_SHAKE = 100.0f;
	/// <summary>
	/// These two fields have no initializer, so both wheelspin time bounds default to 0 until set
	/// in the Inspector.
	/// </summary>
	public float STREET_CAMERA_SHAKE_WHEELSPIN_MIN_TIME_BTWN;
	public float STREET_CAMERA_SHAKE_WHEELSPIN_MAX_TIME_BTWN;
	public Vector3 STREET_CAMERA_SHAKE_WHEELSPIN_AMOUNT = Vector3.zero;
	public Vector3 STREET_CAMERA_SHAKE_WHEELSPIN_ROTATION = Vector3.zero;
	public float STREET_CAMERA_SHAKE_WHEELSPIN_SPEED = 1.0f;
	
	[Header("STREET NITROUS")]
	public float STREET_NITROUS_DISTANCE_FROM_CAR = 6.0f;
	public float STREET_NITROUS_FOV = 80.0f;
	public float STREET_NITROUS_EFFECT_FADE_IN = 0.1f;
	public float STREET_NITROUS_EFFECT_FADE_OUT = 0.3f;
	public float STREET_NITROUS_CAMERA_DROP_PERCENT = 0.2f; // 20%
	public float STREET_NITROUS_CAMERA_SHAKE_SPEED = 5f;
	public float STREET_NITROUS_CAMERA_SHAKE_DISTANCE = 0.5f;
	/// <summary>
	/// Vector3.one gives (1, 1, 1) for both the position and rotation shake amounts.
	/// </summary>
	public Vector3 STREET_NITROUS_CAMERA_SHAKE_POSITION_AMT = Vector3.one;
	public Vector3 STREET_NITROUS_CAMERA_SHAKE_ROTATION_AMT = Vector3.one;
	
	[Header("DRAG CAMERA")]
	public float DRAG_DEFAULT_FOV = 48f;
	public float SHIFTING_FOV_PUSH_AMOUNT = 6f;
	public float SHIFTING_FOV_PUSH_DURATION = 0.3f;
	/// <summary>
	/// Defaults descend from 12 through 6, 0 and -6 to -12, evenly spaced by 6, with the negative
	/// values mirroring the positive ones.
	/// </summary>
	public float MIN_DISTANCE_REALLY_WINNING = 12f;
	public float MIN_DISTANCE_WINNING = 6f;
	public float MIN_DISTANCE_CLOSE = 0f;
	public float MIN_DISTANCE_LOSING = -6f;
	public float MIN_DISTANCE_REALLY_LOSING = -12f;
	
	[Header("DRAG CAMERA SHAKE")]
	public float DRAG_CAMERA_SHAKE_MINIMUM_SPEED_KMH = 30f;
	public float DRAG_CAMERA_SHAKE_MAXIMUM_SPEED_KMH = 240f;
	public Vector3 DRAG_CAMERA_SHAKE_GENERIC_AMOUNT = Vector3.zero;
	public Vector3 DRAG_CAMERA_SHAKE_GENERIC_ROTATION = Vector3.zero;
	public float DRAG_CAMERA_SHAKE_GENERIC_SPEED = 1.0f;
	public float DRAG_CAMERA_SHAKE_GENERIC_MIN_TIME_BTWN = 0.2f;
	public float DRAG_CAMERA_SHAKE_GENERIC_MAX_TIME_BTWN = 0.4f;
	public float DRAG_CAMERA_SHAKE_GENERIC_MIN_SPEED_FOR_SHAKE = 30.0f;
	public float DRAG_CAMERA_SHAKE_GENERIC_MIN_SPEED_FOR_MAX_SHAKE = 100.0f;
	public float DRAG_CAMERA_SHAKE_WHEELSPIN_MIN_TIME_BTWN;
	public float DRAG_CAMERA_SHAKE_WHEELSPIN_MAX_TIME_BTWN;
	public Vector3 DRAG_CAMERA_SHAKE_WHEELSPIN_AMOUNT = Vector3.zero;
	public Vector3 DRAG_CAMERA_SHAKE_WHEELSPIN_ROTATION = Vector3.zero;
	public float DRAG_CAMERA_SHAKE_WHEELSPIN_SPEED = 1.0f;
	
	[Header("DRAG NITROUS")]
	public float DRAG_NITROUS_CAMERA_SHIFT_DISTANCE = 1.0f; // Camera starts off closer to the car when catching up to the AI
	
	[Header("DRIFT CAMERA")]
	public float TARGET_DRIFT_FOV = 50.0f;
	public float TARGET_DRIFT_NITROUS_FOV = 60.0f;
	public float DRIFT_HEIGHT_SPEED = 8.0f; 
	
	public float ACC_DISTANCE_DIFFERENCE = 1.0f;
	public float ACC_MULTIPLIER = 1.0f;
	
	public float DRIFT_SLOW_SPEED_THRESHOLD_KMH = 60.0f;
	public float DRIFT_POSITION_DISTANCE_BEHIND_PLAYER_SLOW = 5.0f; // 5f default, 2.5f with line cam off
	/// <summary>
	/// The fast value of 2.5 is half the slow default of 5, and matches the line-cam-off figure
	/// given in the comment above.
	/// </summary>
	public float DRIFT_POSITION_DISTANCE_BEHIND_PLAYER = 2.5f;
	public float DRIFT_CAMERA_HEIGHT = 1.5f;
	
	public float DRIFT_LOOK_AT_POINT_DISTANCE_AHEAD_OF_PLAYER = 20.0f;
	public float DRIFT_POSITION_SPEED = 3.5f;
	public float DRIFT_ROTATION_SPEED = 5.0f;
	public float DRIFT_LOCAL_X_MAX_OFFSET = 5.0f;
	
	public float DRIFT_ROLL_MULTIPLIER = 2.0f;
	/// <summary>
	/// The position sits 5 behind on z and the look-at point 6 ahead on z, both at height 2. The
	/// lines variant further down uses z 8 and height 2.5 instead.
	/// </summary>
	public Vector3 DRIFT_POSITION_OFFSET = new Vector3(0.0f, 2.0f, -5.0f);
	public Vector3 DRIFT_LOOK_AT_OFFSET = new Vector3(0.0f, 2.0f, 6.0f);
	
	[Header("DRIFT CAMERA LINES")]
	public float DRIFT_LOOK_AT_POINT_DISTANCE_AHEAD_OF_PLAYER_LINES = 2.0f;
	public Vector3 DRIFT_POSITION_OFFSET_LINES = new Vector3(0.0f, 2.5f, 8.0f);
	
	[Header("DRIFT SHAKE")]
	public Vector3 DRIFT_CAMERA_SHAKE_NO_SHAKE_AMOUNT = Vector3.zero;
	public Vector3 DRIFT_CAMERA_SHAKE_NO_SHAKE_ROTATION = Vector3.zero;
	public float DRIFT_CAMERA_SHAKE_NO_SHAKE_SPEED; // Higher the speed, the lower the amplitude of shake at higher speeds. meaning less shake at higher speeds.
	public float DRIFT_CAMERA_SHAKE_NO_SHAKE_MIN_TIME_BTWN;
	public float DRIFT_CAMERA_SHAKE_NO_SHAKE_MAX_TIME_BTWN;
	
	public float DRIFT_CAMERA_SHAKE_WHEELSPIN_MIN_TIME_BTWN;
	public float DRIFT_CAMERA_SHAKE_WHEELSPIN_MAX_TIME_BTWN;
	/// <summary>
	/// Vector3.one*0.3f is (0.3, 0.3, 0.3). The wheelspin min and max times above have no
	/// initializer, so both are 0.
	/// </summary>
	public Vector3 DRIFT_CAMERA_SHAKE_WHEELSPIN_AMOUNT = Vector3.one*0.3f;
	public Vector3 DRIFT_CAMERA_SHAKE_WHEELSPIN_ROTATION = Vector3.one*0.3f;
	public float DRIFT_CAMERA_SHAKE_WHEELSPIN_SPEED = 5.0f;
	
	public Vector3 DRIFT_CAMERA_SHAKE_NITROUS_AMOUNT = Vector3.one*0.01f;
	public Vector3 DRIFT_CAMERA_SHAKE_NITROUS_ROTATION = Vector3.one*0.01f;
	public float DRIFT_CAMERA_SHAKE_NITROUS_SPEED = 2.0f;
	/// <summary>
	/// The minimum has no initializer, so nitrous shake spacing defaults to a range of 0 to 0.1.
	/// </summary>
	public float DRIFT_CAMERA_SHAKE_NITROUS_MIN_TIME_BTWN;
	public float DRIFT_CAMERA_SHAKE_NITROUS_MAX_TIME_BTWN = 0.1f;
	
	public Vector3 DRIFT_CAMERA_SHAKE_AMBIENT_AMOUNT = Vector3.one*0.05f;
	public Vector3 DRIFT_CAMERA_SHAKE_AMBIENT_ROTATION = Vector3.one*0.05f;
	public float DRIFT_CAMERA_SHAKE_AMBIENT_SPEED = 5.0f;
	public float DRIFT_CAMERA_SHAKE_AMBIENT_MIN_TIME_BTWN = 0.01f;
	public float DRIFT_CAMERA_SHAKE_AMBIENT_MAX_TIME_BTWN = 0.05f;
	
	public Vector3 DRIFT_CAMERA_SHAKE_STRAIGHTAWAY_AMOUNT = Vector3.one*0.1f;
	public Vector3 DRIFT_CAMERA_SHAKE_STRAIGHTAWAY_ROTATION = Vector3.one*0.1f;
	public float DRIFT_CAMERA_SHAKE_STRAIGHTAWAY_SPEED = 4.0f;
	public float DRIFT_CAMERA_SHAKE_STRAIGHTAWAY_MIN_TIME_BTWN = 0.2f;
	public float DRIFT_CAMERA_SHAKE_STRAIGHTAWAY_MAX_TIME_BTWN = 0.3f;
	
	/// <summary>
	/// Braking has the largest default drift shake amount at 0.5 per axis, and its time bounds
	/// default to 0.
	/// </summary>
	public Vector3 DRIFT_CAMERA_SHAKE_BRAKING_AMOUNT = Vector3.one*0.5f;
	public Vector3 DRIFT_CAMERA_SHAKE_BRAKING_ROTATION = Vector3.one*0.5f;
	public float DRIFT_CAMERA_SHAKE_BRAKING_SPEED = 10.0f;
	public float DRIFT_CAMERA_SHAKE_BRAKING_MIN_TIME_BTWN;
	public float DRIFT_CAMERA_SHAKE_BRAKING_MAX_TIME_BTWN;
	
	/// <summary>
	/// From PERFECT through GREAT and GOOD to POOR, amount rises 0.1, 0.15, 0.2, 0.25 and speed
	/// rises 3 to 6. Over the same steps the time between shakes falls from 0.4–0.5 to 0.1–0.2.
	/// </summary>
	public Vector3 DRIFT_CAMERA_SHAKE_DRIFTING_PERFECT_AMOUNT = Vector3.one*0.1f;
	public Vector3 DRIFT_CAMERA_SHAKE_DRIFTING_PERFECT_ROTATION = Vector3.one*0.1f;
	public float DRIFT_CAMERA_SHAKE_DRIFTING_PERFECT_SPEED = 3.0f;
	public float DRIFT_CAMERA_SHAKE_DRIFTING_PERFECT_MIN_TIME_BTWN = 0.4f;
	public float DRIFT_CAMERA_SHAKE_DRIFTING_PERFECT_MAX_TIME_BTWN = 0.5f;
	
	public Vector3 DRIFT_CAMERA_SHAKE_DRIFTING_GREAT_AMOUNT = Vector3.one*0.15f;
	public Vector3 DRIFT_CAMERA_SHAKE_DRIFTING_GREAT_ROTATION = Vector3.one*0.15f;
	public float DRIFT_CAMERA_SHAKE_DRIFTING_GREAT_SPEED = 4.0f;
	public float DRIFT_CAMERA_SHAKE_DRIFTING_GREAT_MIN_TIME_BTWN = 0.3f;
	public float DRIFT_CAMERA_SHAKE_DRIFTING_GREAT_MAX_TIME_BTWN = 0.4f;
	
	public Vector3 DRIFT_CAMERA_SHAKE_DRIFTING_GOOD_AMOUNT = Vector3.one*0.2f;
	public Vector3 DRIFT_CAMERA_SHAKE_DRIFTING_GOOD_ROTATION = Vector3.one*0.2f;
	public float DRIFT_CAMERA_SHAKE_DRIFTING_GOOD_SPEED = 5.0f;
	public float DRIFT_CAMERA_SHAKE_DRIFTING_GOOD_MIN_TIME_BTWN = 0.2f;
	public float DRIFT_CAMERA_SHAKE_DRIFTING_GOOD_MAX_TIME_BTWN = 0.3f;
	
	public Vector3 DRIFT_CAMERA_SHAKE_DRIFTING_POOR_AMOUNT = Vector3.one*0.25f;
	public Vector3 DRIFT_CAMERA_SHAKE_DRIFTING_POOR_ROTATION = Vector3.one*0.25f;
	public float DRIFT_CAMERA_SHAKE_DRIFTING_POOR_SPEED = 6.0f;
	public float DRIFT_CAMERA_SHAKE_DRIFTING_POOR_MIN_TIME_BTWN = 0.1f;
	public float DRIFT_CAMERA_SHAKE_DRIFTING_POOR_MAX_TIME_BTWN = 0.2f;
	
	void Awake()
	{
		// Assigned with no check for an existing instance, so a later Awake replaces the earlier
		// reference.
		Instance = this;
	}
}
