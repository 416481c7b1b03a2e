using System.Collections.Generic;

/// <summary>
/// A device's quality profile: its name and the settings the game runs with. The field defaults are
/// those of a mid-range device.
/// </summary>
public class PerformanceInfo
{
    /// <summary>
    /// The environment the game is in: none while nothing is loaded, the garage (front end) or a
    /// race; Legacy, Live and CAIRO are the other environments callers test for.
    /// </summary>
    public enum eENVIRONMENT
    {
        None,
        Garage,
        Race,
        Legacy,
        Live,
        CAIRO
    }

    public enum eQUALITY
    {
        OFF,
        LOW,
        MEDIUM,
        HIGH
    }

    /// <summary>
    /// The settings of one profile.
    /// </summary>
    public class EnvironmentInfo
    {
        public bool slowDevice = false;
        public bool lowMemory = false;
        public bool carProxy = false;
        public bool blurryRims = true;
        // A CarDB.REV_SAMPLING_TYPE: 0 is 24 kHz, 1 is 48 kHz.
        public int audioSamplingRate = 1;
        public float farPlaneDistance = 1500f;
        public int hiddenLayers = 0;
        public eQUALITY shadowQuality = eQUALITY.MEDIUM;
        public int shadowCount = 2;
        public eQUALITY lensFlareQuality = eQUALITY.LOW;
        public eQUALITY particleQuality = eQUALITY.MEDIUM;
        public eQUALITY uiResolution = eQUALITY.MEDIUM;
        public bool limitFEAnimation = false;
        public PerformanceManager.TRAIL_QUALITY trailQuality = PerformanceManager.TRAIL_QUALITY.LOW;
        public bool visiblityCulling = true;
        public int reflectedLayers = 0;
        public eQUALITY reflectionQuality = eQUALITY.LOW;
        public List<ePOSTFX> postFX = new List<ePOSTFX> { ePOSTFX.BLOOM, ePOSTFX.VIGNETTE };
        public eQUALITY postFXQuality = eQUALITY.MEDIUM;
    }

    public string ProfileName = "Default";

    public EnvironmentInfo Settings = new EnvironmentInfo();
}
