using UnityEngine;

/// <summary>
/// Audio tuning values for the car, HUD and track sounds, editable in the Inspector. Other code
/// reads them through Instance, which stays null until Awake runs.
/// </summary>
public class AudioTuning : MonoBehaviour
{
    public static AudioTuning Instance
    { get; private set; }

    [Header("CAR")]
    public float DELAY_FOR_TIRE_CHIRP_AFTER_SHIFT = 0.1f;
    public float DRIFT_SKID_FADE_TIME = 0.5f;
    public float LAUNCH_DELAY_BEFORE_LOOPING_AUDIO_BEGINS = 0.5f;
    public float NITROUS_DELAY_BEFORE_LOOPING_AUDIO_BEGINS = 0.5f;
    /// <summary>
    /// Share of the nitrous used (0 to 1) after which its loop fades out; keep it below 1.
    /// </summary>
    public float NITROUS_PERCENT_COMPLETE_TO_BEGIN_FADE = 0.8f;
    /// <summary>
    /// Octaves the nitrous loop has risen by when the nitrous is used up.
    /// </summary>
    public float NITROUS_MAX_LOOP_OCTAVE = 0.5f;

    [Header("ROAD NOISE")]
    public float MINIMUM_SPEED_FOR_AMBIENT_ROAD_NOISE_MPH = 20.0f;
    public float AMBIENT_ROAD_NOISE_MODULATION = 0.5f;

    /// <summary>
    /// Chase-car distances for the near and far siren loops; keep near below far.
    /// </summary>
    [Header("SIRENS")]
    public float DISTANCE_FOR_FULL_SIREN_NEAR = 10.0f;
    public float DISTANCE_FOR_FULL_SIREN_FAR = 50.0f;

    /// <summary>
    /// The drive-by whoosh is silent at the minimum speed and full at the maximum; keep minimum
    /// below maximum.
    /// </summary>
    [Header("DRIVE BY")]
    public float DRIVE_BY_WHOOSH_MINIMUM_SPEED_KMH = 50.0f;
    public float DRIVE_BY_WHOOSH_MAXIMUM_SPEED_KMH = 150.0f;

    [Header("HUD FEEDBACK CIRCLE")]
    public float FEEDBACK_CIRCLE_STARTING_PITCH = 1.0f;
    public float FEEDBACK_CIRCLE_PITCH_RAISE_PER_LEVEL = 0.1f;
    public float FEEDBACK_CIRCLE_PITCH_ADDITION_PER_CIRCLE = 0.2f;

    void Awake()
    {
        Instance = this;
    }
}
