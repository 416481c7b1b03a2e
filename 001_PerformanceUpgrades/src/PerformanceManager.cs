using UnityEngine;

/// <summary>
/// The game's performance settings: the device profile, the environment the game is in, the camera
/// that renders the scene and how fast it moves, and the height of the road below it. The boot
/// object adds it; the environment is set as the garage and races are entered.
/// </summary>
public class PerformanceManager : MonoBehaviour
{
    public enum TRAIL_QUALITY
    {
        OFF,
        LOW,
        HIGH
    }

    private static PerformanceManager _instance;

    private PerformanceInfo _performanceInfo = new PerformanceInfo();
    private Vector3 _lastCameraPosition;
    private bool _levelRunning;
    private bool _levelPaused;
    private bool _loadingScreenUp;

    public static PerformanceManager Instance
    {
        get { return _instance; }
    }

    /// <summary>
    /// The camera rendering the scene, as the last camera cut reported it.
    /// </summary>
    public static Camera CurrentCamera { get; private set; }

    /// <summary>
    /// How fast the current camera moves, in units a second; 0 outside a running level.
    /// </summary>
    public static float CameraSpeed { get; private set; }

    public static TRAIL_QUALITY TrailQuality
    {
        get { return _instance != null ? _instance.EnvironmentInfo.trailQuality : TRAIL_QUALITY.OFF; }
    }

    public PerformanceInfo.eENVIRONMENT Environment { get; set; }

    public PerformanceInfo PerformanceInfo
    {
        get { return _performanceInfo; }
    }

    public PerformanceInfo.EnvironmentInfo EnvironmentInfo
    {
        get { return _performanceInfo.Settings; }
    }

    public bool SlowDevice
    {
        get { return EnvironmentInfo.slowDevice; }
    }

    public int AudioSamplingRate
    {
        get { return EnvironmentInfo.audioSamplingRate; }
    }

    public int HiddenLayerMask
    {
        get { return EnvironmentInfo.hiddenLayers; }
    }

    /// <summary>
    /// The height of the road below the current camera, kept from the last hit.
    /// </summary>
    public float CurrentRoadHeight { get; private set; }

    private void Awake()
    {
        _instance = this;
        Environment = PerformanceInfo.eENVIRONMENT.None;
    }

    private void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
        }
    }

    private void Update()
    {
        if (CurrentCamera == null)
        {
            CameraSpeed = 0f;
            return;
        }

        Vector3 position = CurrentCamera.transform.position;
        if (_levelRunning && !_levelPaused && !_loadingScreenUp && Time.deltaTime > 0f)
        {
            CameraSpeed = Vector3.Distance(position, _lastCameraPosition) / Time.deltaTime;
        }
        else
        {
            CameraSpeed = 0f;
        }
        _lastCameraPosition = position;

        RaycastHit hit;
        if (Physics.Raycast(position, Vector3.down, out hit))
        {
            CurrentRoadHeight = hit.point.y;
        }
    }

    public bool IsLowMemoryDevice()
    {
        return EnvironmentInfo.lowMemory;
    }

    public bool IsShowingBlurryRims()
    {
        return EnvironmentInfo.blurryRims;
    }

    public float GetFarPlaneDistance()
    {
        return EnvironmentInfo.farPlaneDistance;
    }

    /// <summary>
    /// A proxy is made for cars spawned in a race when the profile draws far cars as proxies.
    /// </summary>
    public bool ShouldGenerateCarProxy()
    {
        return EnvironmentInfo.carProxy && Environment == PerformanceInfo.eENVIRONMENT.Race;
    }

    /// <summary>
    /// Without proxies in the profile, no car mesh is ever read back to make one.
    /// </summary>
    public bool NeverNeedsCarProxy()
    {
        return !EnvironmentInfo.carProxy;
    }

    /// <summary>
    /// The camera jumped: it becomes the current camera and its jump is not read as speed.
    /// </summary>
    public void NotifyCameraDidCut(Camera camera)
    {
        CurrentCamera = camera;
        CameraSpeed = 0f;
        if (camera != null)
        {
            _lastCameraPosition = camera.transform.position;
        }
    }

    public void LevelStarted()
    {
        Environment = PerformanceInfo.eENVIRONMENT.Race;
        _levelRunning = true;
        _levelPaused = false;
    }

    public void LevelEnded()
    {
        _levelRunning = false;
    }

    public void LevelPaused()
    {
        _levelPaused = true;
    }

    public void LevelUnPaused()
    {
        _levelPaused = false;
    }

    public void LoadingScreenUp()
    {
        _loadingScreenUp = true;
    }

    public void LoadingScreenDown()
    {
        _loadingScreenUp = false;
    }
}
