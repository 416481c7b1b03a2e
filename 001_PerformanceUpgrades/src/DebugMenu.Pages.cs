/*
 * Draws the individual pages of an immediate-mode debug window. Window runs on every GUI pass. It
 * sets the skin's font and button sizes from the screen height and zoom, draws Close and Back
 * buttons, and then calls the Draw_ method whose name matches the current DebugMenuMode value
 * through reflection. The page methods read live state from the hub managers and singletons each
 * frame and call them back when a button is pressed. Selection indices and last-applied indices
 * persist across frames in fields so that a performance profile is fetched only when a selection
 * actually changes.
 */
using UnityEngine;
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;


public partial class DebugMenu : MonoBehaviour
{
    /// <summary>
    /// Holds a tally for one font name and size pair, and refCount counts how many labels share it.
    /// </summary>
    class UILabelUsage
    {
        public string fontName;
        public int fontSize;
        public int refCount;

        public UILabelUsage(string name, int size)
        {
            fontName = name;
            fontSize = size;
            // Starts at 1 because creating an entry records the first label that uses this font
            // and size.
            refCount = 1;
        }
    }
    //Tab Setup
    private enum DebugMenuMode
    {
        /// <summary>
        /// Window joins each member name to "Draw_" and invokes that method by reflection, so every
        /// member needs a matching Draw_ method with the same spelling. A missing one surfaces as
        /// an exception text on the page instead of a compile error.
        /// </summary>
        Assets,
        GameInfo,
        Main,
        JumpToRace,
        CompleteRace,
        GameplayOptions,
        UI,
        CarThumbnailGeneration,
        ChangeAICar,
        ChangePlayerCar,
        PurchaseCar,
        Resources,
        EngineTuner,
        Profile,
        Gacha,
        Unlocks,
        Tutorials,
        Rendering,
        UserGuide,
        GameCenterChallenges,
        Gamepad,
        GameStore,
        NOS,
        Optimization,
        OpponentInfo,
        ServerTesting,
        PerformanceUpgrades,
        VisualUpgrades,
        SendLogToSparx,
        AudioControl,
        Memory,
        LevelRewards,
        Alliances,
        UserTitle,
        Users,
        Invites,
        Chat,
        RequestHelp,
        Buffs,
        Matinee,
        DeferredFeatures,
        CrewBattle,
        CauseExceptionCrash,
        Sequences,
        StickerSets
    }

    private enum AlliancesMode
    {
        Main,
        Join,
        Create,
        Update,
    }

    private enum UsersMode
    {
        Main,
        Find,
        Friends
    }

    /// <summary>
    /// Draws four lists from the invites manager: received invites, received requests, sent invites
    /// and sent requests. Accept and Reject buttons appear only on the two received lists.
    /// </summary>
    private void Draw_Invites()
    {
        if (GUILayout.Button(@"Refresh"))
        {
            // The refresh callback ignores its arguments. Every list below is read from the
            // manager again on each repaint, so no copy is kept here.
            EB.Sparx.Hub.Instance.InvitesManager.Refresh((err, db) => { });
        }

        var invs = EB.Sparx.Hub.Instance.InvitesManager.invites;
        GUILayout.Label("Invites: " + invs.Count);
        for (int i = 0; i < invs.Count; ++i)
        {
            GUILayout.BeginHorizontal();
            // Prefers a "name" entry in the invite's data dictionary. Without one, the ternary's
            // else branch turns the organization value into a string.
            var orgName = invs[i].data.ContainsKey("name") ? invs[i].data["name"] as string : string.Empty + invs[i].organization;
            GUILayout.Label(invs[i].senderName + " - " + invs[i].category + " invite to " + orgName);
            if (GUILayout.Button(@"Accept"))
            {
                EB.Sparx.Hub.Instance.InvitesManager.Accept(invs[i].id, delegate(string err, string locErr, EB.Sparx.InvitesManager manager)
                {
                });
            }

            if (GUILayout.Button(@"Reject"))
            {
                EB.Sparx.Hub.Instance.InvitesManager.Reject(invs[i].id, delegate(string err, string locErr, EB.Sparx.InvitesManager manager)
                {
                });
            }
            GUILayout.EndHorizontal();
        }

        var requests = EB.Sparx.Hub.Instance.InvitesManager.requests;
        // The count includes expired requests, but the loop below skips drawing them, so the label
        // can exceed the number of rows shown.
        GUILayout.Label("Requests: " + requests.Count);
        for (int i = 0; i < requests.Count; ++i)
        {
            if (requests[i].IsExpired())
            {
                continue;
            }

            GUILayout.BeginHorizontal();
            String timeRemaining = string.Empty;
            // An expiry of 0 is treated as having no deadline, so no countdown suffix is appended.
            if (requests[i].expiry != 0)
            {
                timeRemaining = " e:" + requests[i].GetExpiryCountdown();
            }

            GUILayout.Label(requests[i].senderName + " - " + requests[i].category + " request to " + requests[i].organization + timeRemaining);
            if (GUILayout.Button(@"Accept"))
            {
                EB.Sparx.Hub.Instance.InvitesManager.Accept(requests[i].id, delegate(string err, string locErr, EB.Sparx.InvitesManager manager)
                {
                });
            }

            if (GUILayout.Button(@"Reject"))
            {
                EB.Sparx.Hub.Instance.InvitesManager.Reject(requests[i].id, delegate(string err, string locErr, EB.Sparx.InvitesManager manager)
                {
                });
            }

            GUILayout.EndHorizontal();
        }

        var sentInvs = EB.Sparx.Hub.Instance.InvitesManager.sentInvites;
        GUILayout.Label("Sent Invites: " + sentInvs.Count);
        for (int i = 0; i < sentInvs.Count; ++i)
        {
            if (sentInvs[i].IsExpired())
            {
                continue;
            }

            string timeRemaining = string.Empty;
            if (sentInvs[i].expiry != 0)
            {
                timeRemaining = " e:" + sentInvs[i].GetExpiryCountdown();
            }

            // Only the first remaining target is named. An empty target list leaves the name blank
            // rather than indexing past the end.
            String target = sentInvs[i].remainingTargets.Count > 0 ? sentInvs[i].remainingTargets[0].ToString() : string.Empty;
            GUILayout.Label(target + " - " + sentInvs[i].category + " invited to " + sentInvs[i].organization + timeRemaining);
        }

        var requestsSent = EB.Sparx.Hub.Instance.InvitesManager.sentRequests;
        GUILayout.Label("Sent Requests: " + requestsSent.Count);
        for (int i = 0; i < requestsSent.Count; ++i)
        {
            if (requestsSent[i].IsExpired())
            {
                continue;
            }

            string timeRemaining = string.Empty;
            if (requestsSent[i].expiry != 0)
            {
                timeRemaining = " e:" + requestsSent[i].GetExpiryCountdown();
            }
            // Sent requests show no sender or target, only the category, organization and optional
            // countdown.
            GUILayout.Label(requestsSent[i].category + " request to " + requestsSent[i].organization + timeRemaining);
        }
    }

    /// <summary>
    /// Profile page that shows the local user id and offers buttons that reset local data, change
    /// inventory items or clear profile flags.
    /// </summary>
    private void Draw_Profile()
    {
        GUILayout.Label("User id: " + EB.Sparx.Hub.Instance.LoginManager.LocalUserId.ToString());

        if (GUILayout.Button(@"Delete User Profile"))
        {
            // The reset runs in this order: delete prefs, delete cached car thumbnails, make a new
            // device identifier, then save prefs so the cleared state and new identifier are
            // written to disk.
            DebugMenu.DeletePlayerPrefs();

            // Matches only files whose names start with "CarThumb_" directly in the persistent
            // data folder.
            string[] paths = Directory.GetFiles(Application.persistentDataPath, "CarThumb_*");
            foreach (string path in paths)
            {
                Debug.Log("Deleting " + path);
                File.Delete(path);
            }

            EB.Sparx.Device.NewUniqueIdentifier();
            PlayerPrefs.Save();
        }
        GUILayout.Label(@"Value");
        // The entered value is stored in _xp between frames. Nothing on this page applies it.
        _xp = IntField(_xp);

        if (GUILayout.Button(@"Reset Local Notifications"))
        {
            LocalNotificationManager.Instance.Reset();
        }

        if (GUILayout.Button(@"Add Car Token to Inventory"))
        {
            EB.Sparx.Hub.Instance.InventoryManager.AddItem("car_attribute_bmw_m3_e30", 1);
            EB.Sparx.Hub.Instance.InventoryManager.Sync();
        }

        if (GUILayout.Button(@"Add Car Token to Inventory without sync"))
        {
            // Without Sync the added item stays a local change until some later Sync call sends
            // it.
            EB.Sparx.Hub.Instance.InventoryManager.AddItem("car_attribute_bmw_m3_e30", 1);
        }

        if (GUILayout.Button(@"Add Jerry Can to Inventory"))
        {
            EB.Sparx.Hub.Instance.InventoryManager.AddItem("jcan", 1);
            EB.Sparx.Hub.Instance.InventoryManager.Sync();
        }

        if (GUILayout.Button(@"Use Jerry Can from Inventory"))
        {
            EB.Sparx.Hub.Instance.InventoryManager.UseItem("jcan", 1);
            EB.Sparx.Hub.Instance.InventoryManager.Sync();
        }

        if (GUILayout.Button(@"Add a ReFill to Inventory"))
        {
            EB.Sparx.Hub.Instance.InventoryManager.AddItem("refill", 1);
            EB.Sparx.Hub.Instance.InventoryManager.Sync();
        }

        if (GUILayout.Button(@"Use ReFill from Inventory"))
        {
            EB.Sparx.Hub.Instance.InventoryManager.UseItem("refill", 1);
            EB.Sparx.Hub.Instance.InventoryManager.Sync();
        }

        if (GUILayout.Button(@"Reset Race Timeline Transitions"))
        {
            Profile.Instance.PlayedStoryTimelineTransition = false;
        }

        if (GUILayout.Button(@"Reset Chapter Transitions"))
        {
            Profile.Instance.PlayedChapterTransition = false;
        }

        if (GUILayout.Button(@"Has new Gacha Token"))
        {
            Profile.Instance.HasNewGachaToken = true;
        }

        if (GUILayout.Button("Reset Challenge Transitions"))
        {
            Profile.Instance.PlayedChallengeTransition = false;
        }
    }

    /// <summary>
    /// Rendering page where a device profile can be chosen to force-load performance settings. It
    /// also reports the active quality settings and allows quick MSAA changes.
    /// </summary>
    private void Draw_Rendering()
    {
        // GetStyle returns the skin's own Label style, so changing its alignment affects every
        // later label drawn with that skin style.
        GUIStyle labelStyle = GUI.skin.GetStyle("Label");
        labelStyle.alignment = TextAnchor.UpperCenter;

        if (GUILayout.Button(@"Reload Performance Settings"))
        {
            EB.Sparx.Hub.Instance.PerformanceManager.Fetch(null, string.Empty, string.Empty, string.Empty, false);
        }

        GUILayout.Label("iOS", labelStyle);
        // Profile names and device names are copied into parallel arrays from the same collection.
        // This relies on Values and Keys enumerating in matching order, so that index i in both
        // arrays refers to the same entry.
        string[] iosProfilesArray = new string[_iOSDevices.Values.Count];
        _iOSDevices.Values.CopyTo(iosProfilesArray, 0);

        string[] iosDevicesArray = new string[_iOSDevices.Keys.Count];
        _iOSDevices.Keys.CopyTo(iosDevicesArray, 0);

        _iOSDeviceIDX = GUILayout.SelectionGrid(_iOSDeviceIDX, iosDevicesArray, 4);
        // Fetches only when the grid selection differs from the last applied index, so the fetch
        // does not repeat on every repaint.
        if (_iOSDeviceIDX != _lastIOSDeviceIdx)
        {
            ForceLoadPerformanceSettings(iosProfilesArray[_iOSDeviceIDX], string.Empty, string.Empty);
            _lastIOSDeviceIdx = _iOSDeviceIDX;
        }

        GUILayout.Label("Android", labelStyle);
        string[] androidProfilesArray = new string[_androidProfiles.Values.Count];
        _androidProfiles.Values.CopyTo(androidProfilesArray, 0);

        // A value of -1 means no Android profile has been chosen yet, so the quality stepper is
        // hidden until the grid below sets an index.
        if (_androidDeviceIDX != -1)
        {
            GUILayout.BeginHorizontal();
            if (GUILayout.Button(@"Increase Quality"))
            {
                // Lower indices are treated as higher quality. "Increase" moves toward 0 and
                // clamps there. For example, from index 2 it moves to 1, then to 0, and stays at
                // 0.
                _androidDeviceIDX = Mathf.Max(_androidDeviceIDX - 1, 0);
                ForceLoadPerformanceSettings("debug_menu", string.Empty, androidProfilesArray[_androidDeviceIDX], true);
                // Updating the last index here stops the change check after the Android grid from
                // fetching the same profile a second time.
                _lastAndroidDeviceIdx = _androidDeviceIDX;
            }

            // Shows the second underscore-separated token of the profile name in upper case, for
            // example "profile_low" becomes "LOW". A name with no underscore throws, and Window
            // displays the error.
            GUILayout.Label(androidProfilesArray[_androidDeviceIDX].Split('_')[1].ToUpper(), labelStyle);

            if (GUILayout.Button(@"Decrease Quality"))
            {
                // Clamps at the last array index. For example, with 4 profiles, index 3 stays at
                // 3.
                _androidDeviceIDX = Mathf.Min(_androidDeviceIDX + 1, androidProfilesArray.Length - 1);
                ForceLoadPerformanceSettings("debug_menu", string.Empty, androidProfilesArray[_androidDeviceIDX], true);
                _lastAndroidDeviceIdx = _androidDeviceIDX;
            }
            GUILayout.EndHorizontal();
        }

        string[] androidDevicesArray = new string[_androidProfiles.Keys.Count];
        _androidProfiles.Keys.CopyTo(androidDevicesArray, 0);

        _androidDeviceIDX = GUILayout.SelectionGrid(_androidDeviceIDX, androidDevicesArray, 5);
        if (_androidDeviceIDX != _lastAndroidDeviceIdx)
        {
            // Android profiles are passed in the gpu argument with a fixed device string and
            // forced high memory. iOS profiles are passed in the device argument instead.
            ForceLoadPerformanceSettings("debug_menu", string.Empty, androidProfilesArray[_androidDeviceIDX], true);
            _lastAndroidDeviceIdx = _androidDeviceIDX;
        }


        GUILayout.Label("Current Settings", labelStyle);

        GUILayout.BeginHorizontal();
        GUILayout.Label("Profile Name: " + PerformanceManager.Instance.PerformanceInfo.ProfileName, labelStyle);
        GUILayout.EndHorizontal();

        // This is the same style object as labelStyle, so setting UpperLeft here also changes the
        // alignment used by labelStyle from this point on.
        GUIStyle rightLabelStyle = GUI.skin.GetStyle("Label");
        rightLabelStyle.alignment = TextAnchor.UpperLeft;

        GUILayout.BeginHorizontal();

        GUILayout.BeginVertical();
        GUILayout.Label("Device: " + SystemInfo.deviceModel);
        GUILayout.Label("LOD: " + Shader.globalMaximumLOD, rightLabelStyle);
        GUILayout.Label("Shadows: " + PerformanceManager.Instance.EnvironmentInfo.shadowQuality + " (" + PerformanceManager.Instance.EnvironmentInfo.shadowCount.ToString() + ")", rightLabelStyle);
        GUILayout.Label("Lens Flare: " + PerformanceManager.Instance.EnvironmentInfo.lensFlareQuality, rightLabelStyle);
        GUILayout.Label("Slow: " + (PerformanceManager.Instance.EnvironmentInfo.slowDevice ? "Yes" : "No"), rightLabelStyle);
        GUILayout.EndVertical();

        GUILayout.BeginVertical();
        GUILayout.Label("CPU: " + SystemInfo.processorType);
        GUILayout.Label("MSAA: " + QualitySettings.antiAliasing, rightLabelStyle);
        GUILayout.Label("Particle: " + PerformanceManager.Instance.EnvironmentInfo.particleQuality, rightLabelStyle);
        GUILayout.Label("UI Resolution: " + PerformanceManager.Instance.EnvironmentInfo.uiResolution, rightLabelStyle);
        GUILayout.Label("Limit UI Animation: " + PerformanceManager.Instance.EnvironmentInfo.limitFEAnimation, rightLabelStyle);
        GUILayout.EndVertical();

        GUILayout.BeginVertical();
        GUILayout.Label("GPU: " + SystemInfo.graphicsDeviceName);
        GUILayout.Label("Anisotropic: " + QualitySettings.anisotropicFiltering, rightLabelStyle);
        GUILayout.Label("Trail: " + PerformanceManager.Instance.EnvironmentInfo.trailQuality, rightLabelStyle);
        GUILayout.Label("Visibility Culling: " + PerformanceManager.Instance.EnvironmentInfo.visiblityCulling, rightLabelStyle);
        GUILayout.EndVertical();

        GUILayout.EndHorizontal();

        int hiddenLayers = PerformanceManager.Instance.HiddenLayerMask;
        string hiddenLayerString = string.Empty;
        // Tests each of the 32 bits of the int layer mask and appends the name of each set layer.
        // For example, a mask of 5 sets bits 0 and 2, so layers 0 and 2 are listed.
        for (int idx = 0; idx < 32; ++idx)
        {
            if ((hiddenLayers & (1 << idx)) != 0)
            {
                hiddenLayerString += LayerMask.LayerToName(idx) + " ";
            }
        }
        GUILayout.Label("Hidden Layers: " + hiddenLayerString, rightLabelStyle);

        int reflectedLayers = PerformanceManager.Instance.EnvironmentInfo.reflectedLayers;
        string reflectedLayerString = string.Empty;
        for (int idx = 0; idx < 32; ++idx)
        {
            if ((reflectedLayers & (1 << idx)) != 0)
            {
                reflectedLayerString += LayerMask.LayerToName(idx) + " ";
            }
        }
        GUILayout.Label("Planar Reflections: " + PerformanceManager.Instance.EnvironmentInfo.reflectionQuality.ToString() + " : " + reflectedLayerString);

        string postFXString = string.Empty;
        // Lists every enabled post effect by its enum name, separated by spaces.
        foreach (ePOSTFX postFX in PerformanceManager.Instance.EnvironmentInfo.postFX)
        {
            postFXString += postFX + " ";
        }
        GUILayout.Label("Post FX: " + PerformanceManager.Instance.EnvironmentInfo.postFXQuality.ToString() + " : " + postFXString, rightLabelStyle);

        GUILayout.BeginHorizontal();
        if (GUILayout.Button(@"MSAA 1x"))
        {
            // The button labelled 1x sets antiAliasing to 0.
            QualitySettings.antiAliasing = 0;
        }

        if (GUILayout.Button(@"MSAA 2x"))
        {
            QualitySettings.antiAliasing = 2;
        }

        if (GUILayout.Button(@"MSAA 4x"))
        {
            QualitySettings.antiAliasing = 4;
        }
        GUILayout.EndHorizontal();
    }

    /// <summary>
    /// Forwards the overrides to the performance manager's Fetch with a null first argument. All
    /// parameters have defaults, so callers may omit any of them.
    /// </summary>
    private void ForceLoadPerformanceSettings(string device = "", string cpu = "", string gpu = "", bool forceHighMem = false)
    {
        EB.Sparx.Hub.Instance.PerformanceManager.Fetch(null, device, cpu, gpu, forceHighMem);
    }

    /// <summary>
    /// Lists the names of the direct children of the object named "Sequences". If GameObject.Find
    /// returns no such object, only a message is shown.
    /// </summary>
    private void Draw_Sequences()
    {
        GameObject seqs = GameObject.Find("Sequences");
        if (seqs == null)
        {
            GUILayout.Label("Could not find any runninng sequences");
            return;
        }

        GUILayout.Label("Currently running sequences:");
        GUILayout.Space(10f);
        for (int i = 0; i < seqs.transform.childCount; ++i)
        {
            GameObject child = seqs.transform.GetChild(i).gameObject;
            GUILayout.Label(child.name);
        }
    }

    private void Draw_UserGuide()
    {
    }

    private void Draw_Gamepad()
    {
    }

    /// <summary>
    /// Chooses between loading the main scene and a forced quit to the garage, depending on whether
    /// the performance environment is Legacy.
    /// </summary>
    private void LoadGarage()
    {
        if (PerformanceManager.Instance.Environment == PerformanceInfo.eENVIRONMENT.Legacy)
        {
            Setup.Instance.LoadMainScene();
        }
        else
        {
            RaceManager.Instance.ForceQuitAndLoadGarage();
        }
    }

    /// <summary>
    /// Same Legacy check as LoadGarage: Legacy loads the race normally, and any other environment
    /// force-quits and reloads it.
    /// </summary>
    private void LoadRaceScene()
    {
        if (PerformanceManager.Instance.Environment == PerformanceInfo.eENVIRONMENT.Legacy)
        {
            RaceManager.Instance.LoadRace();
        }
        else
        {
            RaceManager.Instance.ForceQuitAndReloadRace();
        }
    }

    /// <summary>
    /// Window content callback run on every GUI pass, and the id argument is not read. It lays out
    /// a scroll view, resizes the skin styles, draws navigation buttons and then draws the current
    /// page.
    /// </summary>
    void Window(int id)
    {
        GUIStyle v_scrollbar = new GUIStyle(GUI.skin.verticalScrollbar);
        // Outside the editor the vertical scrollbar is widened to one button size, with left
        // padding of a third of that size. For example, a button size of 90 gives padding 30.
        if (!UnityEngine.Application.isEditor)
        {
            v_scrollbar.padding = new RectOffset((int)_buttonSize / 3, 0, 0, 0);       
            v_scrollbar.fixedWidth = _buttonSize;
            v_scrollbar.stretchWidth = true;
        }
        _scrollPos = GUILayout.BeginScrollView(
                            _scrollPos, GUI.skin.horizontalScrollbar, v_scrollbar);

        // Text and controls scale with screen height and zoom. For example, a height of 1080 at
        // zoom 1 gives a font size of 32 (32.4 rounded) and a button height of 64.8.
        int font_size = Mathf.RoundToInt(Screen.height * 0.03f * _guiZoomLevel);
        float button_height = Screen.height * 0.06f * _guiZoomLevel;

        // The skin's style objects are edited in place and assigned back, so these sizes stay on
        // the shared skin after this window is drawn.
        GUIStyle labelStyle = GUI.skin.label;
        labelStyle.fontSize = font_size;
        GUI.skin.label = labelStyle;

        GUIStyle buttonStyle = GUI.skin.button;
        buttonStyle.fontSize = font_size;
        buttonStyle.fixedHeight = button_height;
        GUI.skin.button = buttonStyle;

        GUIStyle textFieldStyle = GUI.skin.textField;
        textFieldStyle.fontSize = font_size;
        textFieldStyle.fixedHeight = button_height;
        GUI.skin.textField = textFieldStyle;

        if (GUILayout.Button(@"Close"))
        {
            DebugMenu.Show = false;
            // The flag is cleared and the blocking UI is released together, so the menu does not
            // keep blocking input after it hides.
            ToggleBlockingUI(false);
        }

        // Back appears only on sub-pages because Main is the page it returns to.
        if (_currentMode != DebugMenuMode.Main)
        {
            if (GUILayout.Button(@"Back"))
            {
                SetDebugMode(DebugMenuMode.Main);
            }
        }

        GUILayout.Space(10f);

        try
        {
            System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.InvokeMethod;
            // InvokeMember looks up a parameterless instance method of any visibility named after
            // the current mode. For example, mode Rendering calls Draw_Rendering.
            GetType().InvokeMember("Draw_" + _currentMode.ToString(), flags, null, this, null);
        }
        catch (Exception ex)
        {
            // Reflection wraps anything the page throws in a TargetInvocationException, so
            // ex.InnerException is the page's own exception. If that is a FastDebugMenuException
            // whose InnerException, read through the base Exception type, is non-null, it is
            // rethrown. Any other exception is shown as text on the page.
            if (ex.InnerException is FastDebugMenuException && ex.InnerException.InnerException != null)
            {
                throw ex.InnerException.InnerException;
            }
            else
            {
                GUILayout.Label(ex.ToString());

                // Lets the exception text be sent to the log on demand instead of on every
                // repaint.
                if (GUILayout.Button(@"Print Exception"))
                {
                    EB.Debug.Log(ex.ToString());
                }
            }
        }

        GUILayout.Space(10f);

        // Runs after the try/catch so the scroll view opened above is closed even when the page
        // failed and its error is displayed.
        GUILayout.EndScrollView();
    }

    /// <summary>
    /// Exception type that Window checks for when a page throws.
    /// </summary>
    private class FastDebugMenuException : Exception
    {
        public FastDebugMenuException(string info, Exception inner = null)
            : base(info)
        {
            this.InnerException = inner;
        }

        /// <summary>
        /// A settable property declared on this class. The constructor stores its inner argument
        /// here rather than passing it to the base constructor.
        /// </summary>
        public Exception InnerException { get; set; }
    }
}
