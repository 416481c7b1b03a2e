/*
 * Debug overlay that persists across scene loads, opens and closes on a four-finger touch and,
 * while shown, draws one IMGUI window that passes the Window method as its draw callback. Awake
 * restores the saved zoom and width from PlayerPrefs. Update watches the touch count and calls
 * ToggleDebugMenu, which flips the static Show flag, blocks the game's UI through the window
 * manager and starts a one-second cooldown with Invoke. OnGUI sizes and places the window using
 * retina and editor checks. The Draw_ methods render sections: game-info toggles, optimisation
 * switches with collider counts for the track, and opponent details.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using EB.Sparx;
using SPX = EB.Sparx;
using System.Net.Sockets;

public partial class DebugMenu : MonoBehaviour
{
    /// <summary>
    /// Button side lengths for _buttonSize: OnGUI uses the hi-res value on retina screens and the
    /// lo-res value otherwise.
    /// </summary>
    private const float hiResButtonSize = 70f;
    private const float loResButtonSize = 35f;
    /// <summary>
    /// Top margins for the window. OnGUI checks for the editor first, so a retina machine running
    /// the editor still gets 75; a retina device gets 40 and any other device gets 20.
    /// </summary>
    private const float editorOffset = 75f;
    private const float deviceRetinaOffset = 40f;
    private const float deviceOffset = 20f;

    /// <summary>
    /// PlayerPrefs keys that Awake reads to restore the zoom level and the share of screen width
    /// the window spans.
    /// </summary>
    public const string ZoomKey = "DEBUGMENU_ZOOM";
    public const string WidthKey = "DEBUGMENU_WIDTH";

    private Vector2 _scrollPos = new Vector2();
    private Vector2 _serverTestingScrollPos = new Vector2();
    private float _guiZoomLevel = 1f;
    /// <summary>
    /// Share of Screen.width the window spans, 0.5 by default. OnGUI centres the window by putting
    /// half of the remaining width on each side.
    /// </summary>
    private float _guiScreenWidth = 0.5f;
    /// <summary>
    /// ToggleDebugMenu sets this and StopWaiting clears it a second later, so a held four-finger
    /// touch toggles the menu once instead of on every frame.
    /// </summary>
    private bool _waiting = false;
    private bool _slow = false;
    private int _money = 5000;
    private int _xp = 500;
    private int _gachaValue = 10;
    private int _trialPayTime = 60;
    private int _awayTime = 36000;
    private int _personalBestStreak = 1;
    /// <summary>
    /// OnGUI recomputes this at the start of every pass, so any other value lasts only until the
    /// next GUI pass.
    /// </summary>
    private float _buttonSize = 0;
    private float _yOffset = 0;
    private int _consecutiveDays = 0;
    /// <summary>
    /// Counts filled by the Calculate Total Colliders button and shown as labels on every draw.
    /// They stay zero until the button is pressed.
    /// </summary>
    private int _totalColliders = 0;
    private int _totalTriggerBoxColliders = 0;
    private int _totalNonTriggerBoxColliders = 0;
    private int _totalEnvironmentNonTriggerBoxColliders = 0;
    private int _totalTriggerMeshColliders = 0;
    private int _totalActiveMeshColliders = 0;
    private int _totalActiveMeshColliderVertices = 0;
    private int _totalActiveMeshColliderTriangles = 0;
    private int _carClass = 0;
    private int _expiryTime = 0;

    private bool _showBusyBlockerFlags = false;
    private bool _windowManagerTestingOpen = false;
    private bool _managedAtlasInfoOpen = false;
    private bool _texturePoolManagerTestingOpen = false;
    private bool _parallaxingItemsManagerTestingOpen = false;
    private bool _loadedTexturesDisplayOpen = false;
    private bool _loadingScreenReasonListOpen = false;
    private bool _addPerfUpgradePartsOpen = false;

    System.Collections.Hashtable _classOpen = new System.Collections.Hashtable();
    System.Collections.Hashtable _openVisualUpgrades = new System.Collections.Hashtable();

    Dictionary<string,bool> openCarConditionDetails = new Dictionary<string,bool>();

    private bool _showPerfUpgradesCacheOpen = false;
    private bool _showPerfUpgradesStaticDataOpen = false;
    private bool _showPerfUpgradesMechanicsDataOpen = false;
    private bool _showPerfUpgradesSpeedupsOpen = false;
    private bool _uiFrameworkLogOpen = false;
    private bool _showOwnedCars = false;

    private System.Collections.Hashtable _gameStoreDebug = new System.Collections.Hashtable();
    private string _cachedLoadedTextures = string.Empty;

    private string _gameStoreSearchNameContains = string.Empty;
    private string _gameStoreSearchNameStartsWith = string.Empty;
    private string _gameStoreSearchNameEndsWith = string.Empty;

    /// <summary>
    /// Global visibility flag. OnGUI draws nothing while it is false, and ToggleDebugMenu flips it.
    /// </summary>
    public static bool Show
    {
        get;
        set;
    }

    public float ZoomLevel
    {
        get { return _guiZoomLevel; }
    }

    private bool _showActiveAtlases = false;
    private bool _showDebugPanels = false;
    private bool _showDebugLabels = false;
    private bool _fontTextureInfoOpen = false;
    private bool _coreAssetsContentsTestingOpen = false;
    private bool _showUiResolutionDebug = false;

    private System.Collections.Hashtable _performanceUpgradesDisplayedCars = new System.Collections.Hashtable();
    private System.Collections.Hashtable _performanceUpgradesDisplayedPUValues = new System.Collections.Hashtable();
    private System.Collections.Hashtable _currencyPurchaseOptions = null;
    private System.Collections.Hashtable _openStickerSets = new System.Collections.Hashtable();
    private System.Collections.Hashtable _puData = null;
    private System.Collections.Hashtable _mechanicManagerData = null;
    private System.Collections.Hashtable _carThumbnailData = null;

    private string _logReason = string.Empty;
    private bool _serverSuccess = false;
    private bool _serverRequestInProgress = false;
    private string _serverResult = string.Empty;
    private bool _fetchingEntireRaceDB = false;
    private bool _raceCompleteRequestInProgress = false;

    private Texture2D _uiRedBgTexture;
    private Texture2D _uiGreenBgTexture;
    private Texture2D _uiGreyBgTexture;
    private Texture2D _uiBlackBgTexture;

    // A width x height texture of one colour, used as a GUIStyle background.
    public static Texture2D MakeTex(int width, int height, Color col)
    {
        // Gives every pixel the same colour; for example, 4 x 2 makes an 8-entry array set
        // entirely to col. Apply uploads the pixels so the texture can be drawn.
        Color[] pix = new Color[width * height];
        for (int i = 0; i < pix.Length; i++)
        {
            pix[i] = col;
        }
        Texture2D result = new Texture2D(width, height);
        result.SetPixels(pix);
        result.Apply();
        return result;
    }

    /// <summary>
    /// Section currently shown. Change it through SetDebugMode so the scroll position resets as
    /// well.
    /// </summary>
    private DebugMenuMode _currentMode = DebugMenuMode.Main;
    private string _uiLogCache = string.Empty;
    private int _uiLogCachedAtFrame = -1;

    /// <summary>
    /// Created on the first ToggleBlockingUI call and reused afterwards, so the same window entry
    /// is blocked and then unblocked.
    /// </summary>
    private WindowManager.WindowInfo _debugMenuInfo;
    public static bool debugUnlock = false;
    private int _changeListNumber = 0;

    private long scPrice;
    private long upPrice;
    private int tsTime;
    private AlliancesMode alliancesMode;
    private UsersMode usersMode;

    private string allianceCreateName = string.Empty;
    private string allianceCreateTag = string.Empty;
    private string allianceCreateMsg = string.Empty;
    private bool allianceCreateIsPublic = true;
    private string allianceSearchName = string.Empty;
    private string allianceSearchTag = string.Empty;
    private string userSearchName = string.Empty;

    private void Awake()
    {
        // DontDestroyOnLoad keeps the menu and all its field state across scene changes. The saved
        // zoom and width replace the defaults only if their keys exist.
        DontDestroyOnLoad(gameObject);

        _changeListNumber = EB.Version.GetChangeList();

        if(PlayerPrefs.HasKey(DebugMenu.ZoomKey))
        {
            _guiZoomLevel = PlayerPrefs.GetFloat(DebugMenu.ZoomKey);
        }

        if(PlayerPrefs.HasKey(DebugMenu.WidthKey))
        {
            _guiScreenWidth = PlayerPrefs.GetFloat(DebugMenu.WidthKey);
        }
    }

    private void Start()
    {
        Input.multiTouchEnabled = true;
    }

    private void SetDebugMode(DebugMenuMode mode)
    {
        _currentMode = mode;
        // Resetting the scroll to the top stops a newly chosen section from opening at the
        // previous section's scroll offset.
        _scrollPos.x = 0;
        _scrollPos.y = 0;
    }

    private List<DebugMenuMode> _debugMenuModes;
    private void InitializeDebugMenuModeList()
    {
        // Builds a list of every DebugMenuMode value sorted by name rather than by numeric value,
        // so a mode named Alpha comes before one named Beta whatever their enum numbers.
        _debugMenuModes = new List<DebugMenuMode>();
        foreach(DebugMenuMode x in System.Enum.GetValues(typeof(DebugMenuMode)))
        {
            _debugMenuModes.Add(x);
        }

        _debugMenuModes.Sort((s1, s2) => s1.ToString().CompareTo(s2.ToString()));
    }

    private void OnGUI()
    {
        // There are two gates, the Show toggle and the DebugSettings switch, and either one being
        // false skips all drawing.
        if(!Show)
        {
            return;
        }

        if(!(bool)DebugSettings.EnableDebugMenu)
        {
            return;
        }

        _buttonSize = loResButtonSize;
        if (Misc.IsRetina())
        {
            _buttonSize = hiResButtonSize;
        }

        _yOffset = deviceOffset;
        if(Application.isEditor)
        {
            _yOffset = editorOffset;
        }
        else if(Misc.IsRetina())
        {
            _yOffset = deviceRetinaOffset;
        }

        // The window is Screen.width * _guiScreenWidth wide and starts at half the leftover width.
        // For example, a 1000-pixel screen at 0.5 gives a 500-wide window at x = 250. Height is
        // 80% of the screen. Id 9999 lets IMGUI track the window across frames, and the title
        // shows the device type, the model and the change list.
        GUI.Window(9999, new Rect(Screen.width * (1f - _guiScreenWidth) /2,_yOffset,Screen.width * _guiScreenWidth,Screen.height * 0.8f), Window, 
            SystemInfo.deviceType + "     " + SystemInfo.deviceModel + 
            "     cl: " + _changeListNumber);
    }

    /// <summary>
    /// Registers this menu on the BusyBlocker layer, blocks or unblocks it there, then tells the
    /// window manager the stack changed. Nothing happens if there is no WindowManager or no input
    /// blocker.
    /// </summary>
    private void ToggleBlockingUI(bool show)
    {
        if (WindowManager.Instance != null)
        {
            if (_debugMenuInfo == null)
            {
                _debugMenuInfo = new WindowManager.WindowInfo("DebugMenu", EB.UI.WindowLayerManager.Instance.GetByName("BusyBlocker"));
            }

            WindowInputBlocker windowInputBlocker = WindowManager.Instance.windowInputBlocker;
            if (windowInputBlocker != null)
            {
                windowInputBlocker.BlockWindow(_debugMenuInfo, show);
                WindowManager.Instance.NotifyStackChange(EB.UI.WindowLayerManager.Instance.GetByName("BusyBlocker"));
            }
        }
    }

    private void Update()
    {
        // Returning here when the debug menu is disabled also turns off the four-finger toggle.
        if(!(bool)DebugSettings.EnableDebugMenu)
        {
            return;
        }

        // We need this or else it will toggle continuously,
        // making us basically powerless.
        if(Input.touchCount >= 4 && !_waiting)
        {
            // Four or more touches at once open or close the menu.
            ToggleDebugMenu();
        }
    }

    private void ToggleDebugMenu()
    {
        // Show is flipped before ToggleBlockingUI so the blocker matches the new visibility.
        // _waiting is set before the delayed StopWaiting call reopens toggling.
        Show = !Show;
        _waiting = true;
        ToggleBlockingUI(Show);
        // Invoke looks StopWaiting up by name, so renaming that method would leave _waiting stuck
        // at true and the gesture dead.
        Invoke("StopWaiting", 1f);
    }

    private void StopWaiting()
    {
        _waiting = false;
    }

    /// <summary>
    /// Maps short labels to profile strings. The two index fields below start at -1.
    /// </summary>
    private static Dictionary<string, string> _androidProfiles = new Dictionary<string, string>() {
        { "A", "debug_a" },
        { "B", "debug_b" },
        { "C", "debug_c" },
        { "D", "debug_d" },
        { "E", "debug_e" },
        { "F", "debug_f" },
        { "G", "debug_g" },
        { "H", "debug_h" },
        { "I", "debug_i" },
        { "J", "debug_j" },
        { "K", "debug_k" },
        { "L", "debug_l" },
        { "M", "debug_m" },
        { "N", "debug_n" },
        { "O", "debug_o" },
        { "P", "debug_p" },
        { "Q", "debug_q" },
        { "R", "debug_r" },
        { "S", "debug_s" },
        { "T", "debug_t" },
        { "U", "debug_u" },
        { "V", "debug_v" },
        { "W", "debug_w" },
        { "X", "debug_x" },
        { "Y", "debug_y" },
        { "Z", "debug_z" },
        { "Za", "debug_za" },
        { "Zb", "debug_zb" },
        { "Zc", "debug_zc" },
        { "Zd", "debug_zd" },
        { "Ze", "debug_ze" },
        { "Zf", "debug_zf" },
        { "Zg", "debug_zg" },
        { "Zh", "debug_zh" },
        { "Zi", "debug_zi" },
        };
    private int _androidDeviceIDX = -1;
    private int _lastAndroidDeviceIdx = -1;

	/// <summary>
	/// Maps display names to device identifier strings. The two index fields below start at -1.
	/// </summary>
	private static Dictionary<string, string> _iOSDevices = new Dictionary<string, string>() {
		{ "iPhone 4", "iphone3,1" },
		{ "iPhone 4s", "iphone4,1" },
		{ "iPhone 5c", "iphone5,3" },
        { "iPhone 5", "iphone5,1" },
        { "iPhone 5s", "iphone6,1" },
        { "iPhone 6", "iphone7,2" },
		{ "iPad Mini", "ipad2,7" },
		{ "iPad Mini 2 / 3", "ipad4,4" },
		{ "iPad 2", "ipad2,1" },
		{ "iPad 3", "ipad3,1" },
		{ "iPad 4", "ipad3,4" },
		{ "iPad Air", "ipad4,1" },
		{"iPad Air 2", "ipad5,3" },
		};
	private int _iOSDeviceIDX = -1;
	private int _lastIOSDeviceIdx = -1;

    private void Draw_GameInfo()
    {
        // Each button label shows the flag's current value, and a press flips it.
        if( GUILayout.Button("Toggle Race Info - Enabled: " + DebugRaceInfo.Show) )
        {
            DebugRaceInfo.Show = !DebugRaceInfo.Show;
        }

        if( GUILayout.Button("Toggle Player Car Info - Enabled: " + DebugPlayerInfo.ShowPlayerInfo) )
        {
            DebugPlayerInfo.ShowPlayerInfo = !DebugPlayerInfo.ShowPlayerInfo;
        }

        if( GUILayout.Button("Toggle Opponent Car Info - Enabled: " + DebugPlayerInfo.ShowOpponentInfo) )
        {
            DebugPlayerInfo.ShowOpponentInfo = !DebugPlayerInfo.ShowOpponentInfo;
        }
    }

    private void Draw_Optimization()
    {
        // Each label reads its setting cast to bool. Particles and Camera Shake read Disable
        // flags, so their labels say Enabled when the flag is false.
        if(GUILayout.Button("Simultaneous Load Scenes And Cars: " + ((bool)DebugSettings.SimultaneousLoadScenesAndCars ? "Enabled" : "Disabled")))
        {
            DebugSettings.SimultaneousLoadScenesAndCars = !DebugSettings.SimultaneousLoadScenesAndCars;
        }

        if(GUILayout.Button("Opponent Car Engine Audio: " + ((bool)DebugSettings.AiEngineSound ? "Enabled" : "Disabled")))
        {
            DebugSettings.AiEngineSound = !DebugSettings.AiEngineSound;
        }
        
        if(GUILayout.Button("Track Load Times: " + ((bool)DebugSettings.TrackLoadingTimes ? "Enabled" : "Disabled")))
        {
            DebugSettings.TrackLoadingTimes = !DebugSettings.TrackLoadingTimes;
        }

        if(GUILayout.Button("Display Load Times: " + ((bool)DebugSettings.DisplayLoadingTimes ? "Enabled" : "Disabled")))
        {
            DebugSettings.DisplayLoadingTimes = !DebugSettings.DisplayLoadingTimes;
        }

        if(GUILayout.Button("Particles: " + ((bool)DebugSettings.DisableParticles ? "Disabled" : "Enabled")))
        {
            DebugSettings.DisableParticles = !DebugSettings.DisableParticles;
        }

        if(GUILayout.Button("Camera Shake: " + ((bool)DebugSettings.DisableCameraShake ? "Disabled" : "Enabled")))
        {
            DebugSettings.DisableCameraShake = !DebugSettings.DisableCameraShake;
        }

        // Besides flipping the flag, this finds a HudUI in the scene and hides or shows it to
        // match. With no HudUI present, only the flag changes.
        if (GUILayout.Button("Toggle FE: " + DebugSettings.HudVideoCaptureMode))
        {
            DebugSettings.HudVideoCaptureMode = !DebugSettings.HudVideoCaptureMode;
            HudUI hudUi = FindObjectOfType(typeof(HudUI)) as HudUI;
            if (hudUi != null)
            {
                hudUi.HideHUDForVideoCapture(DebugSettings.HudVideoCaptureMode);
            }
        }

        if(GUILayout.Button("Update HUD Labels " + ((bool)DebugSettings.UpdateHUDLabels?" Enabled":"Disabled")))
        {
            DebugSettings.UpdateHUDLabels = !DebugSettings.UpdateHUDLabels;
        }

        GUILayout.BeginHorizontal();
        GUILayout.Label("Street Mode FOV: "+CameraTuning.Instance.STREET_DEFAULT_FOV);
        // The slider returns a float from 10 to 80 that is truncated to an int, so the FOV moves
        // in whole degrees.
        CameraTuning.Instance.STREET_DEFAULT_FOV = (int)GUILayout.HorizontalSlider(CameraTuning.Instance.STREET_DEFAULT_FOV, 10.0f, 80.0f);
        GUILayout.EndHorizontal();

        if(GUILayout.Button("BoxCollider Physics Culling: "+ (DebugSettings.BoxColliderCulling?"ENABLED ":"DISABLED")))
        {
            DebugSettings.BoxColliderCulling = !DebugSettings.BoxColliderCulling;
        }

        if(GUILayout.Button("BoxCollider Physics Culling Type: " + DebugSettings.BoxColliderCullingType.ToString()))
        {
            int length = System.Enum.GetValues(typeof(DebugSettings.CULLING_TYPE)).Length;
            // Steps to the next culling type and wraps around; with three values, type 2 becomes
            // (2 + 1) % 3 = 0. The modulo relies on the enum's values running from 0 with no gaps.
            DebugSettings.BoxColliderCullingType = (DebugSettings.CULLING_TYPE)(((int)DebugSettings.BoxColliderCullingType + 1) % length);
        }

        if(GUILayout.Button("Traffic Cars Use Skinned Meshes: "+ DebugSettings.TrafficCarsUseSkinnedMeshes))
        {
            DebugSettings.TrafficCarsUseSkinnedMeshes = !DebugSettings.TrafficCarsUseSkinnedMeshes;
            // Traffic is reinitialised straight away so the mesh choice takes effect. This needs
            // TrackGenerator.Instance and its traffic manager to exist.
            TrackGenerator.Instance._trafficManager.InitializeTraffic(false);
        }

        if(GUILayout.Button("Calculate Total Colliders"))
        {
            // The counters are reset first so repeated presses don't add onto earlier totals.
            _totalColliders = 0;
            _totalTriggerBoxColliders = 0;
            _totalNonTriggerBoxColliders = 0;
            _totalEnvironmentNonTriggerBoxColliders = 0;
            _totalTriggerMeshColliders = 0;
            _totalActiveMeshColliders = 0;
            _totalActiveMeshColliderVertices = 0;
            _totalActiveMeshColliderTriangles = 0;

            // Counts only colliders under an active object named z_track. GetComponentsInChildren
            // skips inactive children by default.
            GameObject track = GameObject.Find("z_track");
            Collider[] colliders = track.GetComponentsInChildren<Collider>();
            _totalColliders = colliders.Length;

            foreach(Collider collider in colliders)
            {
                // Mesh colliders are split into triggers and non-triggers, and only non-triggers
                // add to the vertex and triangle totals.
                if(collider is MeshCollider)
                {
                    MeshCollider meshCollider = (MeshCollider)collider;
                    if(meshCollider.isTrigger)
                    {
                        _totalTriggerMeshColliders++;
                    }
                    else
                    {
                        _totalActiveMeshColliders++;
                        _totalActiveMeshColliderVertices += meshCollider.sharedMesh.vertexCount;
                        _totalActiveMeshColliderTriangles += meshCollider.sharedMesh.triangles.Length;
                    }
                }
                else if(collider is BoxCollider)
                {
                    // Box colliders other than triggers go into the NonTrigger count. Those on the
                    // environment layer are also counted in a subtotal, so the Environment figure
                    // is part of the NonTrigger figure rather than extra.
                    if(collider.isTrigger)
                    {
                        _totalTriggerBoxColliders++;
                    }
                    else
                    {
                        _totalNonTriggerBoxColliders++;

                        if(collider.gameObject.layer == LayerMask.NameToLayer("environment"))
                        {
                            _totalEnvironmentNonTriggerBoxColliders++;
                        }
                    }
                }
            }
        }

        // These labels draw on every pass from the stored counts, so they show the last
        // calculation even after the track changes.
        GUILayout.Label("Total Colliders: " + _totalColliders);
        GUILayout.Label("Total Trigger BoxColliders: " + _totalTriggerBoxColliders);
        GUILayout.Label("Total NonTrigger BoxColliders: " + _totalNonTriggerBoxColliders);
        GUILayout.Label("Total Environment NonTrigger BoxColliders: " + _totalEnvironmentNonTriggerBoxColliders);
        GUILayout.Label("Total Trigger MeshColliders: " + _totalTriggerMeshColliders);
        GUILayout.Label("Total Active MeshColliders: " + _totalActiveMeshColliders);
        GUILayout.Label("Total Active MeshCollider Vertices: " + _totalActiveMeshColliderVertices);
        GUILayout.Label("Total Active MeshCollider Triangles: " + _totalActiveMeshColliderTriangles);
    }

    private void Draw_OpponentInfo()
    {
        // Shows the opponent only when both the ranked races manager and its opponent exist. The
        // button writes the same text to the log.
        if(RankedRacesManager.Instance != null && RankedRacesManager.Instance.Opponent != null)
        {
            GUILayout.Label(RankedRacesManager.Instance.Opponent.ToString());
            if(GUILayout.Button("Log Opponent Info"))
            {
                EB.Debug.Log(RankedRacesManager.Instance.Opponent.ToString());
            }
        }
    }
}
