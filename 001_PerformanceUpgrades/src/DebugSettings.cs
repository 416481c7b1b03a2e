/// <summary>
/// Switches read across the game and flipped from the debug menu. The defaults are what the
/// shipped game runs with: debug aids off, the game's features (chat, profile, visual upgrades,
/// part salvage, opponent engine audio, HUD label updates) on. They are plain static fields, so the
/// debug menu can hand them out by ref.
/// </summary>
public static partial class DebugSettings
{
    public enum DRIFT_BALANCE_METER_STYLE
    {
        NONE,
        ANGLE,
        OFFSET,
        STEER_ANGLE
    }

    public enum ENGINE_INFO
    {
        NONE
    }

    public enum SCENE_CAMERA_FOLLOWER
    {
        NONE,
        PLAYER_TOP
    }

    public enum CULLING_TYPE
    {
        DISABLE_COLLIDERS
    }

    // Features the debug menu can switch off.
    public static bool EnableChat = true;
    public static bool EnableProfile = true;
    public static bool EnableVisualUpgrades = true;
    public static bool EnablePartSalvage = true;
    public static bool AiEngineSound = true;
    public static bool UpdateHUDLabels = true;
    public static bool TrafficCarsUseSkinnedMeshes = true;
    public static bool BoxColliderCulling = true;
    public static CULLING_TYPE BoxColliderCullingType = CULLING_TYPE.DISABLE_COLLIDERS;

    // The AI steers along its spline through its PID, in FixedUpdate with the fixed time step.
    public static bool UsePID = true;
    public static bool UpdatePIDInFixedUpdate = true;
    public static bool PIDUsesTimeDeltaTime = false;

    // The drift HUD shows the angle balance meter; the finger arc belongs to the steer-angle style.
    public static DRIFT_BALANCE_METER_STYLE DriftMeterStyle = DRIFT_BALANCE_METER_STYLE.ANGLE;
    public static bool DriftShowFingerArc = false;
    public static bool DriftShowLines = false;
    public static bool DriftControlLikeACar = false;

    // Debug aids.
    public static bool EnableDebugMenu = false;
    public static bool FpsOn = false;
    public static bool DisableHud = false;
    public static bool HudVideoCaptureMode = false;
    public static bool DisableParticles = false;
    public static bool DisableCameraShake = false;
    public static bool NoEnginesSound = false;
    public static bool AlwaysSupercharged = false;
    public static bool AlwaysTurbocharged = false;
    public static bool UnlimitedNitrous = false;
    public static bool ForceUseSuperNOS = false;
    public static bool AutoLaunchAndShiftPlayer = false;
    public static bool SkipCountdown = false;
    public static bool KillTrafficRigidbody = false;
    public static bool SpawnTrafficNextToAI = false;
    public static bool OverwriteTrafficDensity = false;
    public static bool CreateObstacles = false;
    public static bool RaycastSplinePoints = false;
    public static bool ShowCollisionControllerGUI = false;
    public static bool ShowTutorialInfo = false;
    public static bool EngineTunerSuspensionEnabled = false;
    public static bool EngineTunerFrictionEnabled = false;
    public static ENGINE_INFO EngineInfo = ENGINE_INFO.NONE;
    public static SCENE_CAMERA_FOLLOWER SceneCameraFollower = SCENE_CAMERA_FOLLOWER.NONE;
    public static bool SimultaneousLoadScenesAndCars = false;
    public static bool TrackLoadingTimes = false;
    public static bool DisplayLoadingTimes = false;
    public static bool DoNotLoadCarTuning = false;
    public static bool DoNotLoadVuTuning = false;
    public static bool DisableSparxTutorialTuning = false;
    public static string AICarPath = string.Empty;
    public static string JumpToRaceId = string.Empty;

    // Race simulation runs (CarPIDBCalculator) and the gate times they log.
    public static bool InQmileSimulationMode = false;
    public static bool InSimulation = false;
    public static string GateTimeString = string.Empty;
}
