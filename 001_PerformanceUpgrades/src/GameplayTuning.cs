/*
 * Gathers gameplay constants as public serialized fields grouped by region: launches, shifting,
 * drafting, nitrous, damage, takedowns, getaways, chases, drifting, jumps, resets, rubber banding
 * and traffic. Nested serializable classes describe table rows keyed by skill level or race
 * section, and arrays of those rows hold the tables. Awake stores the object in the static
 * Instance, which is how other code reaches these values. Every initializer is only a default that
 * the object's serialized data overrides. Fields and arrays without initializers start at 0,
 * default or null until that data fills them.
 */
using UnityEngine;

public class GameplayTuning : TuningBase
{
    /// <summary>
    /// Null until Awake has run; if more than one instance exists, the one that wakes last replaces
    /// the earlier one, and a reader that runs before any Awake gets null.
    /// </summary>
    static public GameplayTuning Instance { get; private set; }
	
#region Races
	
	[System.Serializable]
	public class LaunchSkillLevel
	{
		public float SKILL = 1f;
		public float MIN_LAUNCH_RPM_PERCENT = 0.8f;
		public float MAX_LAUNCH_RPM_PERCENT = 1.2f;
		public float MIN_LAUNCH_TIME = 0.5f;
		public float MAX_LAUNCH_TIME = -0.5f;
	}
	
	[System.Serializable]
	public class TakeDownSettings
	{
		public float OPPONENT_TO_PLAYER_DISTANCE = 0f;
		public float PERCENT_OF_OPPONENT_SPEED = 1f;
	}
	
	[System.Serializable]
	public class GetawaySkillLevel
	{
		public float GETAWAY_POLICE_DO_NOTHING_CHANCE = 33f;
		public float GETAWAY_POLICE_CHANGE_LANE_AND_BRAKE_CHANCE = 33f;
		public float GETAWAY_POLICE_CHANGE_LANE_TWICE_CHANCE = 33f;
	}
	
	public int HUD_MAX_OPPONENT_DISTANCE = 200;
	
	public float HUD_DISTANCE_FOR_COLLAPSED_OPPONENT_ICON = 30f;
	
	public float TACHOMETER_RPM_LERP_SPEED = 12f;
	
	public float TAKEDOWN_TIMER_FOR_PROMPT = 8f;
	
	/// <summary>
	/// Stored as a fraction rather than a whole percent, so the default 0.8 means 80%.
	/// </summary>
	public float MINIMUM_SHIFT_UP_RPM_PERCENT = 0.8f;
	
	public float HUD_MAX_TIME_TO_DISPLAY_TACH_ON_STREET = 2f;
	
	public float MINIMUM_SPEED_TO_BRAKE_DURING_LANE_CHANGE_KMH = 80f;
	
	public float MAXIMUM_TIME_TO_APPLY_BRAKE_DURING_LANE_CHANGE = 0.5f;
	
	public float LANE_CHANGE_START_ANGLE_PERCENT = 0.25f;
	
	public float MINIMUM_SPEED_IN_KMH_TO_DRAFT = 60f;
	
	public float MAXIMUM_DISTANCE_BEHIND_TRAFFIC_TO_DRAFT = 40f;
	
	public float MAXIMUM_DISTANCE_BEHIND_OPPONENT_TO_DRAFT = 40f;
	
	public float DRAFTING_TORQUE_TO_ADD = 10f;
	
	public float LANE_CHANGE_MAX_SPEED = 7f;
	
	public float LANE_CHANGE_MIN_SPEED = 0.5f;
	
	public float LANE_CHANGE_MIN_ENGINE_SPEED = 100f;
	
	public float LANE_CHANGE_MAX_ENGINE_SPEED = 300f;
	
	public float LAUNCH_RPM_BOUNCE_PERCENT = 0.05f;
	
	public float LAUNCH_GAS_PEDAL_RPM_RISE_BASE_SPEED = 2f;
	
	public float LAUNCH_GAS_PEDAL_RPM_FALL_SPEED_PERCENT = 0.6f;
	
	public float LAUNCH_PERFECT_BASE_SKID_TIME = 0.1f;
	
	public float LAUNCH_SPEED_PERCENT_INCREASE_PER_20_TORQUE = 0.01f;
	
	public float LAUNCH_SPEED_PERFECT_WINDOW_PERCENT = 0.04f;
	
	public float LAUNCH_PERFECT_SKID_TIME_PER_INCREMENT = 0.002f;
	
	public float LAUNCH_PERFECT_SKID_PERCENT_INCREMENT = 0.001f;
	
	public float LAUNCH_BASE_SKID_TIME = 0.5f;
	
	public float LAUNCH_WINDOW_FOR_BASE_SKID = 0.005f;
	
	public float LAUNCH_SKID_TIME_ADDITION_PER_INCREMENT = 0.005f;
	
	public float LAUNCH_SKID_TIME_PERCENT_INCREMENT = 0.001f;
	
	public float LAUNCH_EARLY_SKID_TIME_MULTIPLIER = 1.5f;
	
	public float LAUNCH_EARLY_MAX_SKID_TIME_ADDITION = 0.75f;
	
	public float LAUNCH_BOG_THRESHOLD_PERCENT = 0.2f;
	
	public float LAUNCH_BOG_THROTTLE_LERP_DOWN_TIME = 0.2f;
	
	public float LAUNCH_BOG_THROTTLE_LERP_UP_TIME = 0.2f;
	
	public float LAUNCH_UNDER_PERFECT_THROTTLE = 0.8f;
	
	public float LAUNCH_UNDER_PERFECT_EXTRA_SKID_TIME = 0.1f;
	
	public float LAUNCH_SKID_TIME_REDUCTION_IF_PEDAL_DOWN = 0.07f;
	
	/// <summary>
	/// Has no initializer, so it defaults to 0, between the AWD value of +0.1 and the FWD value of
	/// -0.1 below.
	/// </summary>
	public float LAUNCH_RWD_BOG_ZONE_CHANGE;
	
	public float LAUNCH_AWD_BOG_ZONE_CHANGE = 0.1f;
	
	public float LAUNCH_FWD_BOG_ZONE_CHANGE = -0.1f;
	
	public float LAUNCH_START_SKID_STIFFNESS = 5f;
	
	public float LAUNCH_TIME_AFTER_GO_TO_AUTOLAUNCH = 1f;
	
	/// <summary>
	/// Has no initializer, so the number of skill rows and their contents come only from serialized
	/// data.
	/// </summary>
	public LaunchSkillLevel[] LAUNCH_SKILL_LEVELS;
	
	public float NITROUS_ADDITION_FULL_METER_MULTIPLIER = 2f;
	
	public float NITROUS_ADDITION_SPEED = 0.25f;
	
	public float NITROUS_ADDITION_DRIFT_GOOD = 0.75f;
	
	public float NITROUS_ADDITION_DRIFT_GREAT = 1f;
	
	public float NITROUS_ADDITION_DRIFT_PERFECT = 1.25f;
	
	public float NITROUS_ADDITION_CLOSE_PASS = 1f;
	
	public float NITROUS_ADDITION_POLICE_AVOID = 0.2f;
	
	public float NITROUS_ADDITION_PERFECT_LAUNCH = 1f;
	
	public float NITROUS_ADDITION_PERFECT_SHIFT = 1f;
	
	public float NITROUS_ADDITION_TRADING_PAINT = 0.3f;
	
	public float NITROUS_ADDITION_DRAFT_PER_SECOND = 0.2f;
	
	public float NITROUS_ADDITION_JUMP_PER_SECOND = 1f;
	
	/// <summary>
	/// Has no initializer, so it is 0 unless serialized data sets it, unlike the other nitrous
	/// additions above.
	/// </summary>
	public float NITROUS_ADDITION_JUMP_LAND;
	
	public float TAKEDOWN_DISTANCE_TO_DRIVE_ON_COLLISION = 5f;
	
	public float TAKEDOWN_SPEED_TO_RETURN_TO_PLAYER_AFTER_COLLISION = 1f;
	
	/// <summary>
	/// Together with SPEED_FOR_MAXIMUM_DAMAGE, the defaults span speeds from 1 to 5.
	/// </summary>
	public float SPEED_FOR_MINIMUM_DAMAGE = 1f;
	
	public float SPEED_FOR_MAXIMUM_DAMAGE = 5f;
	
	public float COLLISION_STAY_DAMAGE_MULTIPLIER = 1f;
	
	/// <summary>
	/// Hit-direction multipliers default to 1 for side, 0.5 for behind and 2 for above; the front
	/// and below fields have no initializer and so stay 0 unless serialized data sets them.
	/// </summary>
	public float HIT_FROM_SIDE_DAMAGE_MULTIPLIER = 1f;
	
	public float HIT_FROM_BEHIND_DAMAGE_MULTIPLIER = 0.5f;
	
	public float HIT_FROM_FRONT_DAMAGE_MULTIPLIER;
	
	public float HIT_FROM_ABOVE_DAMAGE_MULTIPLIER = 2f;
	
	public float HIT_FROM_BELOW_DAMAGE_MULTIPLIER;
	
	/// <summary>
	/// The default of 8 is larger than the 5 held in DISTANCE_BEHIND_PLAYER_TO_REPOSITION_TO below.
	/// </summary>
	public float DISTANCE_BEHIND_PLAYER_TO_TRIGGER_REPOSITION = 8f;
	
	public float DISTANCE_BEHIND_PLAYER_TO_REPOSITION_TO = 5f;
	
	public float SPEED_COMPARED_TO_PLAYER_WHEN_REPOSITIONED = 5f;
	
	public float DISTANCE_BEHIND_PLAYER_TO_FORCE_SPEED = 3f;
	
	public float SPEED_COMPARED_TO_PLAYER_WHEN_BEHIND = 3f;
	
	public float TIME_UNTIL_OPPONENT_KNOCKS_BACK = 1f;
	
	public float TIME_UNTIL_KNOCK_BACK_TIMER_RESET = 0.5f;
	
	public float KNOCK_BACK_FORCE_MULTIPLIER = 4f;
	
	public float CHASE_AI_SLOW_DOWN_PERCENT_PER_SECOND = 0.2f;
	
	public float TAKEDOWN_FAIL_STOP_TIME = 2f;
	
	/// <summary>
	/// Has no initializer, so its rows exist only if serialized data provides them.
	/// </summary>
	public TakeDownSettings[] TAKEDOWN_RUBBERBAND;
	
	public float TAKEDOWN_PLAYER_MINIMUM_SPEED_KMH = 60f;
	
	public float TAKEDOWN_OPPONENT_BOOST_PERCENT = 0.25f;
	
	public float TAKEDOWN_OPPONENT_BOOST_DURATION = 2f;
	
	public float TAKEDOWN_TRAFFIC_COLLISION_DAMAGE = 5f;
	
	public float TAKEDOWN_TIME_FOR_WARNING = 3f;
	
	public float TAKEDOWN_TIME_FOR_ESCAPE = 5f;
	
	public float GETAWAY_CHASE_CAR_STARTING_DISTANCE = 100f;
	
	public float GETAWAY_SKILL_TIME_MODIFIER = 10f;
	
	public GetawaySkillLevel[] GETAWAY_SKILL_LEVELS;
	
	public float GETAWAY_MAX_SPEED_DIFFERENCE_KMH = 20f;
	
	/// <summary>
	/// These three top-level chances default to 10 + 45 + 45 = 100.
	/// </summary>
	public float GETAWAY_POLICE_DO_NOTHING_CHANCE = 10f;
	
	public float GETAWAY_POLICE_CHANGE_LANE_AND_BRAKE_CHANCE = 45f;
	
	public float GETAWAY_POLICE_CHANGE_LANE_TWICE_CHANCE = 45f;
	
	public float GETAWAY_CHOPPER_TIME_UNTIL_LOCK = 6f;
	
	public float GETAWAY_CHOPPER_LANE_CHANGE_EMP_TIME_ADD = 0.1f;
	
	public float GETAWAY_CHOPPER_EMP_LOCK_TIME = 4f;
	
	public float GETAWAY_FAIL_START_SPEED_MIN = 20f;
	
	public float GETAWAY_FAIL_START_SPEED_MAX = 50f;
	
	public float GETAWAY_FAIL_SLOW_DOWN_DELAY = 1f;
	
	public float GETAWAY_FAIL_SLOW_DOWN_DURATION = 3f;
	
	/// <summary>
	/// Has no initializer, so it holds the EZAnimation.EASING_TYPE member whose underlying value is
	/// 0 until serialized data picks another.
	/// </summary>
	public EZAnimation.EASING_TYPE GETAWAY_FAIL_SLOW_DOWN_CURVE;
	
	public float GETAWAY_BLOCKADE_SKID_START_DISTANCE = 50f;
	
	public float GETAWAY_BLOCKADE_SKID_PLAYER_DISTANCE_TO_START = 100f;
	
	public float GETAWAY_BLOCKADE_SKID_PLAYER_DISTANCE_TO_END = 30f;
	
	/// <summary>
	/// Together with the maximum below, the default starting distances range from 25 to 30.
	/// </summary>
	public float BE_CHASED_MIN_CHASE_CAR_STARTING_DISTANCE = 25f;
	
	public float BE_CHASED_MAX_CHASE_CAR_STARTING_DISTANCE = 30f;
	
	public float BE_CHASED_DISTANCE_TO_REACH_BY_GATE = 3f;
	
	public float BE_CHASED_TOTAL_GATE_TIMER_TIME = 2f;
	
	/// <summary>
	/// Has no initializer, so it is 0 unless serialized data sets it.
	/// </summary>
	public float BE_CHASED_CHASE_CAR_DISTANCE_FOR_FAIL;
	
	public float BE_CHASED_GATE_TIME_FOR_PERFECT = 1.5f;
	
	public float BE_CHASED_SPEED_MULTIPLIER_PER_PI_DIFF = 0.03f;
	
	public float BE_CHASED_SPEED_MULTIPLIER_OFFSET_NITROUS = 0.1f;
	
	public float BE_CHASED_SPEED_MULTIPLIER_OFFSET_NITROUS_OPPONENT = 0.05f;
	
	public float BE_CHASED_SPEED_MULTIPLIER_OFFSET_TRAFFIC_HIT = 0.05f;
	
	public float STATHAM_SKILL_TIME_MODIFIER = 10f;
	
	/// <summary>
	/// Together with the maximum below, the defaults give a 5 to 7 window between rockets.
	/// </summary>
	public float STATHAM_MIN_TIME_BETWEEN_ROCKETS = 5f;
	
	public float STATHAM_MAX_TIME_BETWEEN_ROCKETS = 7f;
	
	public float STATHAM_ROCKET_LEAD_UP_TIME = 3f;
	
	public float STATHAM_ROCKET_SPLASH_VELOCITY_DECREASE_KMH = 20f;
	
	public float STATHAM_DISTANCE_AHEAD_OF_PLAYER_FOR_TARGET = 12f;
#endregion

#region Drifting
	public float DRIFT_DEFAULT_TARGET_TIME = 100f;

	/// <summary>
	/// The four Color fields have no initializer, so each is default(Color), with all four channels
	/// at 0, until serialized data sets it.
	/// </summary>
	public Color DRIFT_LOW_RES_DARK_1;

	public Color DRIFT_LOW_RES_DARK_2;

	public Color DRIFT_MED_RES_DARK;

	public Color DRIFT_OTHER_DARK;
	
	public float DRIFT_NO_INPUT_CENTER_SPEED = 1f;
	
	public float DRIFT_X_OFFSET_FOR_PERFECT = 0.5f;
	
	public float DRIFT_PERCENT_OF_CORNER_FOR_PERFECT = 0.9f;
	
	public float DRIFT_DESIRED_ANGLE_MAGNETISM = 0.25f;
	
	public float DRIFT_X_OFFSET_HELPER = 0.25f;
	
	public float DRIFT_CAR_ANGLE_HELPER = 0.25f;
	
	public float DRIFT_PERFECT_OFFSET_HELPER = 0.2f;
	
	public float DRIFT_APPROACH_ANGLE_HELPER = 25f;
	
	public float DRIFT_CLAMP_ANGLE = 70f;
	
	public float DRIFT_CLAMP_ANGLE_SPEED = 2f;
	
	public float MAXIMUM_DRIFT_ANGLE = 55f;
	
	public float DRIFT_STEER_SENSITIVITY = 1f;
	
	public float DRIFT_TOUCH_INPUT_SENSITIVITY = 1f;
	
	public float DRIFT_ROTATION_RETURN_SPEED = 2f;
	
	public float DRIFT_MIN_CLAMP_PERCENT = 0.1f;
	
	public float DRIFT_MAXIMUM_X_OFFSET = 2f;
	
	public float DRIFT_MAXIMUM_X_OFFSET_RAMP = 1f;
	
	public float DRIFT_X_OFFSET_SPEED = 5f;
	
	public float DRIFT_X_OFFSET_SPEED_STRAIGHTAWAY = 1.5f;
	
	public float DRIFT_ANGLE_FOR_SMOKE = 10f;
	
	public float DRIFT_SPIN_OUT_DURATION = 2f;
	
	public float DRIFT_SPEED_AT_END_OF_SPIN_OUT = 10f;
	
	public float DRIFT_PERFECT_ANGLE_THRESHOLD = 10f;
	
	/// <summary>
	/// Oversteer and understeer each have a threshold and a larger extreme threshold, 20 and 30 by
	/// default, and a 1.5 multiplier paired with the extreme one.
	/// </summary>
	public float DRIFT_OVERSTEER_ANGLE_THRESHOLD = 20f;
	
	public float DRIFT_OVERSTEER_ANGLE_THRESHOLD_EXTREME = 30f;
	
	public float DRIFT_OVERSTEER_EXTREME_MULTIPLIER = 1.5f;
	
	public float DRIFT_UNDERSTEER_ANGLE_THRESHOLD = 20f;
	
	public float DRIFT_UNDERSTEER_ANGLE_THRESHOLD_EXTREME = 30f;
	
	public float DRIFT_UNDERSTEER_EXTREME_MULTIPLIER = 1.5f;
	
	public float DRIFT_STRAIGHTAWAY_ANGLE_THRESHOLD = 25f;
	
	public float DRIFT_MIN_ANGLE_FOR_TIRE_SQUEAL = 10f;
	
	public float DRIFT_ANGLE_FOR_MAX_TIRE_SQUEAL = 40f;
	
	public float DRIFT_TIRE_SQUEAL_VOLUME_MULTIPLIER = 3f;
	
	public float DRIFT_NITROUS_SENSITIVITY_MULTIPLIER = 2f;
	
	/// <summary>
	/// The weight-distribution value paired with the minimum multiplier, 0.6, lies above the one
	/// paired with the maximum, 0.4.
	/// </summary>
	public float DRIFT_WEIGHT_SENSITIVITY_MULTIPLIER_MAX = 1.25f;
	
	public float DRIFT_WEIGHT_SENSITIVITY_MULTIPLIER_MIN = 0.75f;
	
	public float DRIFT_WEIGHT_DIST_FOR_MIN = 0.6f;
	
	public float DRIFT_WEIGHT_DIST_FOR_MAX = 0.4f;
	
	public float DRIFT_COMPARISON_WEIGHT = 1500f;
	
	public float DRIFT_TORQUE_FOR_BASE_SPEED = 200f;
	
	public float DRIFT_BASE_SPEED = 70f;
	
	/// <summary>
	/// Has no initializer, so it is 0 unless serialized data sets it.
	/// </summary>
	public float DRIFT_BASE_SPEED_INCREASE;
	
	public float DRIFT_SPEED_MULTIPLIER = 0.75f;
	
	public float DRIFT_MIN_SPEED_MULTIPLIER = 0.4f;
	
	/// <summary>
	/// Together with DRIFT_SPEED_FROM_OFFSET_PERCENT, the two default shares add up to 0.5 + 0.5 =
	/// 1.
	/// </summary>
	public float DRIFT_SPEED_FROM_ANGLE_PERCENT = 0.5f;
	
	public float DRIFT_SPEED_FROM_OFFSET_PERCENT = 0.5f;
#endregion

#region Jumping
	public float JUMP_MINIMUM_SPEED_FOR_START_JUMP_SHAKE_KMH = 60f;
	
	public float JUMP_SPEED_FOR_MAXIMUM_START_JUMP_SHAKE_KMH = 180f;
	
	public float JUMP_MINIMUM_LANDING_Y_SPEED_FOR_SHAKE_KMH = 5f;
	
	public float JUMP_SPEED_FOR_MAXIMUM_LANDING_SHAKE_KMH = 20f;
	
	public float JUMPING_DOWN_FORCE = 45f;
	
	public float JUMPING_DOWN_FORCE_PERCENT_ON_WAY_UP = 0.6f;
	
	public float NOT_GROUNDED_DOWN_FORCE = 100f;

	public float NITROUS_MINIMUM_DISTANCE_FOR_PIP = 3f;
	
	public float NITROUS_MINIMUM_DISTANCE_PAST_TRAFFIC_FOR_PIP = 2f;
#endregion

#region Resets
	public float TIME_STOPPED_BEFORE_RESET = 1f;
	
	public float ACCELERATION_CHANGE_FOR_RESET = 700f;
	
	public float MAXIMUM_ANGLE_FROM_SPLINE_BEFORE_RESET = 75f;
	
	public float START_SPEED_WHEN_RESETTING_CAR_IN_KMH = 60f;
#endregion

	public float HEAD_ON_COLLISION_MIN_FORCE_TO_ADD = 2f;
	
	public float HEAD_ON_COLLISION_MAX_FORCE_TO_ADD = 4f;
	
	public float HEAD_ON_COLLISION_MIN_TORQUE_TO_ADD = 30f;
	
	public float HEAD_ON_COLLISION_MAX_TORQUE_TO_ADD = 60f;
	
	public float DISTANCE_BEHIND_PLAYER_TO_RESET_OPPONENT = 5f;
	
	public float DISTANCE_AHEAD_OF_PLAYER_TO_RESET_OPPONENT = 100f;
	
	/// <summary>
	/// Together with SPEED_FOR_FULL_WHEEL_BLUR_IN_MS, the defaults span speeds from 10 to 30.
	/// </summary>
	public float SPEED_TO_START_WHEEL_BLUR_IN_MS = 10f;

	public float SPEED_FOR_FULL_WHEEL_BLUR_IN_MS = 30f;
	
	public float TIME_AFTER_LANDING_TO_SKID = 1.5f;
	
	public float TURN_ANGLE_SKID_THRESHOLD = 20f;
	
	public float SIDE_VELOCITY_ANGLE_TO_SKID = 3f;

#region Street rubber banding
	public float STREET_RUBBERBAND_BRAKE_TIME_PER_CAR_MISSED = 2f;
	
	/// <summary>
	/// Its element type, StreetRubberbandSkillLevel, is declared further down this region, and the
	/// array has no initializer, so its rows come only from serialized data.
	/// </summary>
	public StreetRubberbandSkillLevel[] STREET_RUBBERBAND_SKILL_LEVELS;
	
	public float STREET_RUBBERBAND_BRAKE_THRESHOLD = 50f;
	
	/// <summary>
	/// The vision range defaults to 5 to 15, paired with the PI values 100 and 800 below.
	/// </summary>
	public float STREET_RUBBERBAND_MIN_CRAPPY_VISION = 5f;
	
	public float STREET_RUBBERBAND_MAX_CRAPPY_VISION = 15f;
	
	public float STREET_RUBBERBAND_PI_FOR_MIN_VISION = 100f;
	
	public float STREET_RUBBERBAND_PI_FOR_MAX_VISION = 800f;
	
	public float RUBBERBAND_MIN_FIRST_LANE_CHANGE = 5f;
	
	public float RUBBERBAND_MAX_FIRST_LANE_CHANGE = 8f;
	
	public float STREET_RUBBERBAND_MIN_TIME_FOR_LANE_CHANGE = 2f;
	
	public float STREET_RUBBERBAND_MAX_TIME_FOR_LANE_CHANGE = 3f;
	
	[System.Serializable]
	public class StreetRubberbandSkillLevel
	{
		public float SKILL = 1f;
		public StreetRubberbandSections[] SECTIONS;
	}
	
	[System.Serializable]
	public class StreetRubberbandSections
	{
		/// <summary>
		/// Has no initializer, so it is 0 unless serialized data sets it.
		/// </summary>
		public float PERCENT_OF_RACE;
		/// <summary>
		/// Created with the object, so a StreetRubberbandSections built in code never has a null
		/// SECTION.
		/// </summary>
		public StreetRubberbandSection SECTION = new StreetRubberbandSection();
	}
	
	[System.Serializable]
	public class StreetRubberbandSection
	{
		public int MAXIMUM_TRAFFIC_CARS_TO_HIT = 0;
	}
#endregion

#region Sprint rubber banding
	/// <summary>
	/// The player and opponent override values both default to 300.
	/// </summary>
	public int PI_OVERRIDE_VALUE_PLAYER = 300;
	
	public int PI_OVERRIDE_VALUE_OPPONENT = 300;
	
	public float SKILL_OVERRIDE_VALUE_OPPONENT = 0.5f;
	
	/// <summary>
	/// Each offset source below has a per-event amount and a cap, for example 10 and 30 for jumps
	/// and 5 and 20 for near misses, and MAXIMUM_RUBBER_BAND_SKILL_OFFSET defaults to 50.
	/// </summary>
	public float RUBBER_BAND_SKILL_OFFSET_FROM_NITROUS_TEMP = 25f;
	
	public float MAXIMUM_RUBBER_BAND_SKILL_OFFSET = 50f;
	
	public float RUBBER_BAND_SKILL_OFFSET_FROM_JUMP = 10f;
	
	public float RUBBER_BAND_SKILL_OFFSET_FROM_JUMP_MAX = 30f;
	
	public float RUBBER_BAND_SKILL_OFFSET_FROM_NEARMISS = 5f;
	
	public float RUBBER_BAND_SKILL_OFFSET_FROM_NEARMISS_MAX = 20f;
	
	public RubberBandRaceSections[] RUBBER_BAND_RACE_SECTIONS;
	
	public RubberBandRaceSections[] TUTORIAL_RUBBER_BAND_RACE_SECTIONS;
	
	/// <summary>
	/// Has no initializer; it lists race IDs only as given by serialized data.
	/// </summary>
	public string[] RACE_IDS_FOR_TUTORIAL_RUBBERBANDING;
	
	public RubberBandBehavior[] RUBBERBAND_AHEAD_PLAYER_GAINING_BEHAVIOR;
	
	public RubberBandBehavior[] RUBBERBAND_AHEAD_PLAYER_FALLING_BEHAVIOR;
	
	public RubberBandBehavior[] RUBBERBAND_BEHIND_PLAYER_GAINING_BEHAVIOR;
	
	public RubberBandBehavior[] RUBBERBAND_BEHIND_PLAYER_FALLING_BEHAVIOR;
	
	public RubberBandBehavior[] TUTORIAL_RUBBERBAND_BEHAVIOR;
	
	[System.Serializable]
	public class RubberBandRaceSections
	{
		public float PERCENT_OF_RACE = 0f;
		
		public float DISTANCE_OFFSET = 0f;
		
		public float PI_MODIFIER = 1f;
		
		public float SKILL_MODIFIER = 1f;
	}
	
	// A list of actions for the AI to take based on distance from player
	[System.Serializable]
	public class RubberBandBehavior
	{
		public string DESCRIPTION;
		
		public float DISTANCE_FROM_TARGET = 0f;
		
		public float BOOST_AMOUNT = 0f;
		
		public bool RANDOMLY_CHANGE_LANES = false;

		/// <summary>
		/// Both lane-change timing bounds default to 0, and RANDOMLY_CHANGE_LANES defaults to
		/// false.
		/// </summary>
		public float MIN_TIME_BETWEEN_LANE_CHANGES = 0f;

		public float MAX_TIME_BETWEEN_LANE_CHANGES = 0f;
		
		public float BRAKE_AMOUNT = 0f;
		
		public float THROTTLE = 1f;
		
		public float VISION_MODIFICATION = 1f;
		
		public float FLYWHEEL_MODIFICATION = 1f;
	}
#endregion
	
#region Drift rubberbanding

	public RubberBandRaceSections[] DRIFT_RUBBER_BAND_RACE_SECTIONS;
	
	public RubberBandRaceSections[] DRIFT_TUTORIAL_RUBBER_BAND_RACE_SECTIONS;
	
	[System.Serializable]
	public class DriftRubberBandBehavior
	{
		public string DESCRIPTION;
		
		public float ANGLE_OFFSET = 10f;
		
		public float CORRECTION_SPEED = 0.5f;

		public float ANGLE_DECAY_PERCENT = 0.5f;
		
		public float SPEED_INCREASE_PERCENT = 0.5f;
	}

	/// <summary>
	/// These four fields have no initializer, so in plain C# construction they start as null; their
	/// values come from serialized data.
	/// </summary>
	public DriftRubberBandBehavior DRIFT_RUBBERBAND_OPPONENT_BEHIND;
	
	public DriftRubberBandBehavior DRIFT_RUBBERBAND_OPPONENT_AHEAD;
	
	public DriftRubberBandBehavior DRIFT_TUTORIAL_RUBBERBAND_OPPONENT_BEHIND;
	
	public DriftRubberBandBehavior DRIFT_TUTORIAL_RUBBERBAND_OPPONENT_AHEAD;
	
	/// <summary>
	/// Has no initializer; the curve's keys come only from serialized data.
	/// </summary>
	public AnimationCurve RANKED_RACE_LAUNCH_CURVE;
#endregion

	
#region Traffic

	[System.Serializable]
	public class TrafficParameters
	{
		public int NUMBER_OF_TRAFFIC_CARS = 5;

		public float MINIMUM_DISTANCE_AT_START = 80f;

		public float MINIMUM_GAP_BETWEEN_CARS = 15f;

		public float MAXIMUM_GAP_BETWEEN_CARS = 25f;
	}

	/// <summary>
	/// Has no initializer, so its rows exist only if serialized data provides them.
	/// </summary>
	public TrafficParameters[] TRAFFIC_PARAMETERS;

	public float TRAFFIC_MASS_AFTER_COLLISION = 50f;

	public float TRAFFIC_GRAVITY_DOWNFORCE = 5f;

	public float TIME_UNTIL_TRAFFIC_SECOND_COLLISION = 0.5f;

	public float MAX_TRAFFIC_VELOCITY_FOR_STATIONARY = 1f;

	/// <summary>
	/// Together with SLOWEST_LANE_CHANGE_TIME, the defaults span lane-change times from 0.5 to 1.5.
	/// </summary>
	public float FASTEST_LANE_CHANGE_TIME = 0.5f;

	public float SLOWEST_LANE_CHANGE_TIME = 1.5f;

	/// <summary>
	/// Shake is set by relative speed on two axes, 5 to 15 on X and 40 to 60 on Z by default.
	/// </summary>
	public float RELATIVE_X_SPEED_FOR_MIN_SHAKE = 5f;

	public float RELATIVE_X_SPEED_FOR_MAX_SHAKE = 15f;

	public float RELATIVE_Z_SPEED_FOR_MIN_SHAKE = 40f;

	public float RELATIVE_Z_SPEED_FOR_MAX_SHAKE = 60f;
#endregion

	/// <summary>
	/// The only assignment to Instance, so any code that reads Instance before this runs gets null.
	/// </summary>
	void Awake()
    {
        Instance = this;
    }
}
