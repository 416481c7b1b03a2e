using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Designer-tuned values; public primitive, string and enum fields can be overwritten from server
/// tuning by LoadTuningData, so renaming a field changes its tuning key.
/// </summary>
public class Tuning : TuningBase
{
    #region Garage Tuning
    // Is also used for the Preview Hanger in the CAT Screen
    public float GarageFLWheelRollAngle;
    public float GarageFRWheelRollAngle;
    public float GarageFLWheelAngle = 20f;
    public float GarageFRWheelAngle = 20f;
    #endregion

    #region DailyRewards
    // daily rewards
    [Serializable]
    [EB.Serializable(Tag = "dailyrewardinfo")]
    public class DailyRewardInfo
    {
        /// <summary>
        /// Short serialized tag "r" is the key in stored data, so renaming Reward keeps working but
        /// changing the tag does not.
        /// </summary>
        [EB.Serializable(Tag = "r")]
        public int[] Reward;
    }

    /// <summary>
    /// Arrays and nested classes are not picked up by LoadTuningData, so these rewards keep their
    /// inspector values.
    /// </summary>
    public DailyRewardInfo[] DailyRewards;
    #endregion

    public float TopBarTextAnimDuration = 2f;  // Controls the speed off animations for text in the top bar

    #region sound tuning
    //                                      absolute minimum     max
    // sound minimum and maximum radius     50.0                   200.0
    // AI car engine volume modifier        1.0                    0.8
    // player car engine volume modifier    1.0                    0.8
    // tyre screech volume level
    // launch rpm bounce sound volume       0.2                    1.0
    // gnitch-gnotch sound volume           0.5                    1.0

    public float SoundMinRadius;
    /// <summary>
    /// The radius pair brackets how far 3D car sounds carry; the minimum defaults to zero unless
    /// set.
    /// </summary>
    public float SoundMaxRadius = 200f;

    /// <summary>
    /// Min/max pairs default to 0 and 0.8, so an unset minimum silences the low end of the range.
    /// </summary>
    public float MinAiEngineSoundMod;
    public float MaxAiEngineSoundMod = 0.8f;

    public float MinPlayerEngineSoundMod;
    public float MaxPlayerEngineSoundMod = 0.8f;

    public float MinCarSFXVolume = 0.1f;
    public float MaxCarSFXVolume = 1f;
    #endregion sound tuning

    public bool DisableSuperCharged;
    /// <summary>
    /// Only the rev limiter starts disabled; supercharging stays on unless flagged.
    /// </summary>
    public bool DisableRevLimiter = true;

    // this is the autolaunch time that brings the player up all the way up to level five
    // enables the user to get up to speed before friction kicks in 
    [HideInInspector]
    public float AutoLaunchTime = 1f;
    // time constants that factor the launch time to get up to the right level
    [HideInInspector]
    public float[] START_SHIFT_TIME_CONSTANTS = { 0.9f, 0.7f, 0.4f, 0.0f, 0.0f }; // autolaunch
    // time left to completely counter steer, at different skill levels
    [HideInInspector]
    public float[] TOTAL_SKIDDING_TIME = { 2.5f, 1.0f, 0.3f, 0.0f, -0.04f }; // autolaunch
    /// <summary>
    /// The five-entry difficulty arrays above are indexed by skill level, so any new level needs a
    /// value in both.
    /// </summary>
    [HideInInspector]
    public float DifficultyHardShiftRPM;
    [HideInInspector]
    public float DifficultyNoviceShiftRPM = 1800.0f;
    [HideInInspector]
    public float DifficultyEasyShiftRPM = 1500.0f;
    [HideInInspector]
    public float DifficultyMediumShiftRPM = 1000.0f;
    public float ShiftDownDriftAngleThreshold = 8.0f;
    public float ShiftDownPerfectShiftRpmPercThreshold = 0.5f;
    public float UpDownShiftDelay = 0.5f;
    public float LaunchRPMBounceAmount = 2000.0f;

    public int StartBonusPerfect = 75;
    public int StartBonusGreat = 25;
    public int ShiftBonusPerfect = 25;
    public int ShiftBonusGreat = 15;
    public int DriftBonusPerfect = 35;
    public int DriftBonusGreat = 20;
    /// <summary>
    /// Sized once from the CAR_CLASS enum, so adding a class grows it, but serialized data with the
    /// old length overrides this.
    /// </summary>
    public float[] SkillBonusCarClassMultiplier = new float[Enum.GetValues(typeof(CarDB.CAR_CLASS)).Length];

    public float ToolTipDelay = 1.5f;
    public float ToolTipDisplayTime = 4.0f;

    public float ToolTipButtonOffset = 16f;

    public int ToolTipMinHeight = 68;

    public List<VUBarStatData> vuBarStatData;
    [Serializable]
    public class VUBarStatData
    {
        public string Name;
        public bool Invert;
        public float Multiplier;
        public float Max;
    }

    public bool EnableCrewBattles;
    public bool PublicChatOnly;
    public bool DisableAllChat;//decides whether the chat tab gets turned off on racing hub and power scale
    public bool DisplayBetaServerLabel = true;//turns on the label on bottom right screen corner in debug builds
    public bool DisplayClientVersionLabel = true;//enable which will allow the users to see the older client version
    /// <summary>
    /// A single comma-free string; any list format depends on the code that reads it.
    /// </summary>
    public string ExcludeManufacturers = "shelby";
    public int ResultsWidth = 217;
    public int ResultsHeight = 110;

    // SKILL RELATED

    public float TorqueToUnityWheelColliderMotorTorqueMultiplier = 0.5f;

    // the power scale data for driver cooldown
    public int DriverCooldownTime = 300; // this is the MAX time we can be cooling down
    // it is all worked out in seconds

    // stop cutting off the camera
    public float OpponentParticleEmissionAheadDistanceThreshold = 80.0f;
    public float OpponentParticleEmissionBehindDistanceThreshold = 8.0f;
    public float CameraDistanceThreshold = 7.0f;
    public float ThresholdsForReallyWinning = 3.0f;

    public float WheelBlurSpeed = 15.0f;    // at speed of X, the streaking blur effect of the wheels will kick-in
    /// <summary>
    /// Byte budgets: SD is 8 MiB (8388608) and HD 16 MiB, with warnings at 5 MiB and 10 MiB.
    /// </summary>
    public int DeadTexturePoolSize_SD = 8388608;
    public int DeadTexturePoolSize_HD = 16777216;
    public int DeadTexturePoolWarning_SD = 5242880;
    public int DeadTexturePoolWarning_HD = 10485760;
    public int VisualUpgradeDeadMaterialPoolSize_SD = 3;
    public int VisualUpgradeDeadMaterialPoolSize_HD = 6;
    public int VisualUpgradeDeadCompositedTexPoolSize_SD = 3;
    public int VisualUpgradeDeadCompositedTexPoolSize_HD = 6;
    /// <summary>
    /// A very large token count so unlocked visual upgrades never run out in practice.
    /// </summary>
    public int VisualUpgradeTokenCountForUnlocked = 99999;
    public int UnloadUnusedAssetsFrequencyLowMemDevice = 2;
    public int UnloadUnusedAssetsFrequency = 4;

    // Splash Page MOTD
    public float MOTDScrollSpeedMax = 60f;
    public float MOTDScrollSpeedAccel = 0.75f;
    public int MOTDListMinItems = 3;
    public int MOTDListLowMemMaxItems = 5;
    public string MOTDDefaultBackground = "Bundles/UITextures/MainMenu/start_page_bg";

    public float MinLoadingScreenTime = 2f;

    public bool EnableRankedRacesBeta2 = true;
    public bool EnableRankedRaces = true;
    public bool EnableCrewJoinCreate = true;
    public bool EnableCrewHelp = true;
    public bool EnableRedeemerEvents;

    /// <summary>
    /// Empty race ids are the default for every unlock gate; their meaning depends on the readers
    /// of these fields.
    /// </summary>
    public string UnlockChallengeAfterRaceId = string.Empty;
    public string UnlockChallengeToolTipTitle = string.Empty;
    public string UnlockChallengeToolTipDesc = string.Empty;

    public string UnlockRankedAfterRaceId = string.Empty;
    public string UnlockRankedToolTipTitle = string.Empty;
    public string UnlockRankedToolTipDesc = string.Empty;

    /// <summary>
    /// The field name's spelling is part of its tuning key "tuning." plus the safe name, so fixing
    /// it would stop server values applying.
    /// </summary>
    public string UnlockCewBattleAfterRaceId = string.Empty;
    public string UnlockCrewBattleToolTipTitle = string.Empty;
    public string UnlockCrewBattleToolTipDesc = string.Empty;

    public int UnlockSoloMissionsAfterLevel = 3;
    public string UnlockSoloMissionsAfterRaceId = string.Empty;
    public string UnlockSoloMissionsToolTipTitle = string.Empty;
    public string UnlockSoloMissionsToolTipDesc = string.Empty;

    public int UnlockCrewMissionsAfterLevel = 4;
    public string UnlockCrewMissionsAfterRaceId = string.Empty;
    public string UnlockCrewMissionsToolTipTitle = string.Empty;
    public string UnlockCrewMissionsToolTipDesc = string.Empty;

    public int CarSalvagePartsRewardsMin = 3;
    public int CarSalvagePartsRewardsMax = 5;

    [HideInInspector]
    public float OilChangeUsed = 0.6f;
    [HideInInspector]
    public float OilChangeDirty = 0.25f;

    /// <summary>
    /// Cut-offs must rise from class E to A so each class covers a higher performance index band.
    /// </summary>
    public int PICutOffClassE = 325;
    public int PICutOffClassD = 400;
    public int PICutOffClassC = 475;
    public int PICutOffClassB = 550;
    public int PICutOffClassA = 625;

    /// <summary>
    /// Negative values mark these widths as not set.
    /// </summary>
    public float StyleBonusDisplayPixelsPerLevelItem = -1f;
    public float StyleBonusDisplayLevelItemBackgroundWidth = -1f;

    public bool CrewBattleRefreshEventsAfterRace = true;
    public bool CrewBattleRefreshEventsOnInterval = true;
    public int CrewBattleMinRankForIncreaseBracket = 5;
    public int CrewBattleMinRankForDecreaseBracket = 15;
    public int CrewBattleLeaderboardNumContedersToDisplay = 10;
    public int CrewBattleLeaderboardTotalContenders = 20;
    public int CrewBattleMinMembersForBattle = 3;

    // This is a factor, the lower the number, the less points you get when displaying a race result
    // Points are obtained via: ( performance ( 0 -> 1 ) - 0.5 * factor )
    public int RaceDifficultyHard = 1;
    public int RaceDifficultyNormal = 2;
    public int RaceDifficultyEasy = 5;

    public float PU_UPToSCForRecommendedCat = 160f; 

    #region Telemetry Settings
    // Telemetry
    public bool TutorialOverlayTelemetryEnabled = true;
    public bool WindowManagerTelemetryEnabled = true;
    public bool PopupTelemetryEnabled = true;
    #endregion

    public float UiDelayBeforeWarningDialogForRebuildVisualUpgrades = 2f;

    #region Timing variables for interactions with the server
    /// <summary>
    /// The UI will only show warning dialogs when they've waited this long after trying to communicate with the server.  Units are seconds.
    /// </summary>
    public float UiDelayBeforeWarningDialogForServerCommunication = 2;
    /// <summary>
    /// If a delay has already been detected by <see cref="UiDelayBeforeWarningDialogForServerCommunication"/>, this value determines
    /// how long to wait in addition before opening the delay dialog.
    /// </summary>
    public float UiDelayBeforeWarningDialogForDelayedServerCommunication = 6;
    /// <summary>
    /// The UI will wait this long when the user makes a purchase before it opens the 'Communicating with the server' dialog.  Units are seconds.
    /// </summary>
    public float UiDelayBeforeWarningDialogForServerTransaction = .5f;
    #endregion

    public float TopbarToasterHiddenDuration = 5.0f;
    public float TopbarToasterShowDuration = 5.0f;

    public int TopbarToasterOfferTutorialShowIndex = 12;

    /// <summary>
    /// Set in Awake by the last Tuning to wake; reads before that see null.
    /// </summary>
    public static Tuning Instance { get; private set; }

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Maps the class enum to its cut-off; class SIX has no upper bound and an unknown class logs
    /// an error and yields 0.
    /// </summary>
    public int GetPICutOffForCarClass(CarDB.CAR_CLASS carClass)
    {
        switch (carClass)
        {
            case CarDB.CAR_CLASS.ONE: return PICutOffClassE;
            case CarDB.CAR_CLASS.TWO: return PICutOffClassD;
            case CarDB.CAR_CLASS.THREE: return PICutOffClassC;
            case CarDB.CAR_CLASS.FOUR: return PICutOffClassB;
            case CarDB.CAR_CLASS.FIVE: return PICutOffClassA;
            // int.MaxValue means every performance index fits the top class.
            case CarDB.CAR_CLASS.SIX: return int.MaxValue;
            // default should not happen, contingecy only
            default: EB.Debug.LogError("Unknown Car Class!"); return 0;
        }
    }
}
