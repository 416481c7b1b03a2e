/*
 * Prepares the race HUD. It loads the feedback icons a race type needs and scales touch
 * sensitivity by physical screen width. It fills the pre-race location and game-mode labels,
 * caches car, driver and controller references from RaceManager, builds the nitrous widgets, and
 * hooks HUD handlers to bonus, pause, touch and drift events. LoadFeedbackIcons runs as a
 * coroutine and drives LoadFeedbackIcon one icon at a time through the shared
 * _circularFeedbackIcon widget, so those loads must stay sequential. SetupReferences has to run
 * before InitializeBonusActions and InitializeDriftActions, which read the fields it fills.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
public partial class HudUI : Window
{
    /// <summary>
    /// Picks the icon set by race type and loads each icon in turn, waiting for one load to finish
    /// before starting the next. Race types with no case here load nothing and leave every slot
    /// null. Without RaceData the coroutine ends at once and the array is not recreated.
    /// </summary>
    private IEnumerator LoadFeedbackIcons()
    {
        if (RaceManager.Instance.RaceData == null)
        {
            yield break;
        }

        string basePath = "Bundles/UITextures/HUD/";
        // Slots are indexed by (int)FEEDBACK_CONTEXT, so each context used below must have an
        // integer value below 12. Each call replaces the array, dropping icons from an earlier
        // load.
        _feedbackContextIcons = new Texture2D[12];

        switch (RaceManager.Instance.RaceData.RaceType)
        {
            case RaceDB.RACE_TYPE.STREET:
                // Each StartCoroutine call is awaited before the next starts, because every load
                // reuses _circularFeedbackIcon and a second path would overwrite the first before
                // its texture arrived.
                yield return StartCoroutine(LoadFeedbackIcon(basePath + "perfect_launch_icon",      FEEDBACK_CONTEXT.PERFECT_LAUNCH));
                yield return StartCoroutine(LoadFeedbackIcon(basePath + "close_pass_icon",          FEEDBACK_CONTEXT.CLOSE_PASS));
                yield return StartCoroutine(LoadFeedbackIcon(basePath + "trade_paint_icon",         FEEDBACK_CONTEXT.TRADING_PAINT));
                yield return StartCoroutine(LoadFeedbackIcon(basePath + "draft_icon",               FEEDBACK_CONTEXT.DRAFT));
                yield return StartCoroutine(LoadFeedbackIcon(basePath + "jump_icon",                FEEDBACK_CONTEXT.JUMP));
                break;

            case RaceDB.RACE_TYPE.STREET_TO_GETAWAY: 
                yield return StartCoroutine(LoadFeedbackIcon(basePath + "perfect_launch_icon",      FEEDBACK_CONTEXT.PERFECT_LAUNCH));
                yield return StartCoroutine(LoadFeedbackIcon(basePath + "cop_avoid_icon",           FEEDBACK_CONTEXT.POLICE_PASS));
                yield return StartCoroutine(LoadFeedbackIcon(basePath + "close_pass_icon",          FEEDBACK_CONTEXT.CLOSE_PASS));
                yield return StartCoroutine(LoadFeedbackIcon(basePath + "trade_paint_icon",         FEEDBACK_CONTEXT.TRADING_PAINT));
                yield return StartCoroutine(LoadFeedbackIcon(basePath + "draft_icon",               FEEDBACK_CONTEXT.DRAFT));
                yield return StartCoroutine(LoadFeedbackIcon(basePath + "jump_icon",                FEEDBACK_CONTEXT.JUMP));
                break;

            case RaceDB.RACE_TYPE.GETAWAY:
                yield return StartCoroutine(LoadFeedbackIcon(basePath + "cop_avoid_icon",           FEEDBACK_CONTEXT.POLICE_PASS));
                yield return StartCoroutine(LoadFeedbackIcon(basePath + "jump_icon",                FEEDBACK_CONTEXT.JUMP));
                break;

            case RaceDB.RACE_TYPE.TAKEDOWN:
                yield return StartCoroutine(LoadFeedbackIcon(basePath + "close_pass_icon",          FEEDBACK_CONTEXT.CLOSE_PASS));
                yield return StartCoroutine(LoadFeedbackIcon(basePath + "trade_paint_icon",         FEEDBACK_CONTEXT.TRADING_PAINT));
                yield return StartCoroutine(LoadFeedbackIcon(basePath + "draft_icon",               FEEDBACK_CONTEXT.DRAFT));
                break;

            case RaceDB.RACE_TYPE.STATHAM:
                yield return StartCoroutine(LoadFeedbackIcon(basePath + "close_pass_icon",          FEEDBACK_CONTEXT.CLOSE_PASS));
                yield return StartCoroutine(LoadFeedbackIcon(basePath + "draft_icon",               FEEDBACK_CONTEXT.DRAFT));
                break;
            
            case RaceDB.RACE_TYPE.DRAG:
                yield return StartCoroutine(LoadFeedbackIcon(basePath + "perfect_launch_icon",      FEEDBACK_CONTEXT.PERFECT_LAUNCH));
                yield return StartCoroutine(LoadFeedbackIcon(basePath + "perfect_shift_icon",       FEEDBACK_CONTEXT.PERFECT_SHIFT));
                break;
            
            case RaceDB.RACE_TYPE.DRIFT:
                yield return StartCoroutine(LoadFeedbackIcon(basePath + "perfect_launch_icon",      FEEDBACK_CONTEXT.PERFECT_LAUNCH));
                // The drift fire icon has no context of its own, so it is stored in the slot for
                // FEEDBACK_CONTEXT.NONE.
                yield return StartCoroutine(LoadFeedbackIcon(basePath + "drift_fire_icon",          FEEDBACK_CONTEXT.NONE));
                break;  

        }
    }

    /// <summary>
    /// Points the shared widget at the path and polls once per frame until mainTexture is non-null,
    /// then copies that texture into the context's slot. If the texture never arrives, this
    /// coroutine and the caller waiting on it keep waiting.
    /// </summary>
    private IEnumerator LoadFeedbackIcon(string path, FEEDBACK_CONTEXT context)
    {
        _circularFeedbackIcon.baseTexturePath = path;
        
        while (_circularFeedbackIcon.mainTexture == null)
        {
            yield return null;
        }

        _feedbackContextIcons[(int)context] = _circularFeedbackIcon.mainTexture;
    }

    /// <summary>
    /// Sets _screenSizeTouchSensitivity to the screen's physical width in inches divided by 4. For
    /// example, 1920 px at 480 dpi is 4 inches, giving 1.0, and 2560 px at 320 dpi is 8 inches,
    /// giving 2.0.
    /// </summary>
    private void SetInputSensitivity()
    {
        float screenDpi = UnityEngine.Screen.dpi;
        // Screen.dpi is 0 when the device does not report it. Returning here avoids a divide by
        // zero or an infinite width and leaves the sensitivity at its previous value.
        if (float.IsInfinity(screenDpi) || (screenDpi == 0))
        {
            return;
        }

        float screenWidthInPixels = UnityEngine.Screen.width;
        float screenWidthInInches = screenWidthInPixels / UnityEngine.Screen.dpi;
        EB.Debug.Log("Setting sensitivity based on physical screen size! --- screenWidthInPixels: " + screenWidthInPixels 
                   + " --- dpi: " + UnityEngine.Screen.dpi + " --- screenWidthInInches: " + screenWidthInInches);

        _screenSizeTouchSensitivity =  screenWidthInInches / 4f;
    }


    /// <summary>
    /// Writes the pre-race panel's localisation keys: the tap prompt, a location key taken from the
    /// scene name, and a game-mode key built from the race type. Without RaceData nothing is
    /// changed.
    /// </summary>
    public void InitializePreRaceData()
    {
        if (RaceManager.Instance.RaceData == null)
        {
            return;
        }

        _tapToStartLabel.text = "ID_UI_TAP_TO_CONTINUE";

        // Stays empty when no city substring matches, so the location label is set to an empty
        // key.
        string raceLocationString = string.Empty;

        // string.Contains is ordinal and case-sensitive, and the first match wins. Because "la" is
        // short and checked last, any scene name containing it that matched none of the earlier
        // cities is treated as LA.
        if (RaceManager.Instance.RaceData.SceneName.Contains("tokyo"))
        {
            raceLocationString = "ID_UI_PRERACE_LOCATION_TOKYO";
        }
        else if (RaceManager.Instance.RaceData.SceneName.Contains("miami"))
        {
            raceLocationString = "ID_UI_PRERACE_LOCATION_MIAMI";
        }
        else if (RaceManager.Instance.RaceData.SceneName.Contains("rio"))
        {
            raceLocationString = "ID_UI_PRERACE_LOCATION_RIO";
        }
        else if (RaceManager.Instance.RaceData.SceneName.Contains("la"))
        {
            raceLocationString = "ID_UI_PRERACE_LOCATION_LA";
        }

        EB.UIUtils.SetLabelContents(_rightPanel.gameObject, "location_Txt", raceLocationString, true);

        // The enum name goes straight into the key; for example, STREET_TO_GETAWAY gives
        // "ID_UI_PRERACE_GAMEMODE_STREET_TO_GETAWAY", so each race type needs a matching key.
        string raceTypeString = "ID_UI_PRERACE_GAMEMODE_" + RaceManager.Instance.RaceData.RaceType.ToString().ToUpper();
        EB.UIUtils.SetLabelContents(_rightPanel.gameObject, "racetype_Txt", raceTypeString, true);

        _rightPanel.widgetsAreStatic = true;
    }
    

    /// <summary>
    /// Copies the race participants from RaceManager into fields the HUD reads later. The local
    /// player engine must exist, because its gameObject is read without a check.
    /// </summary>
    private void SetupReferences()
    {
        _playerCarEngine = RaceManager.Instance.LocalPlayerCarEngine;
        _opponentCarEngine = RaceManager.Instance.OpponentCarEngine;
        _playerCar = _playerCarEngine.gameObject;
        _playerAiDriver = RaceManager.Instance.LocalAiDriver;
        _playerController = RaceManager.Instance.LocalPlayerController;

        // Only assigned when present, so a missing launch controller leaves the field at its
        // earlier value.
        if (RaceManager.Instance.LocalLaunchController != null)
        {
            _playerLaunchController = RaceManager.Instance.LocalLaunchController;
        }

        // In races without an opponent engine, the opponent car and launch controller fields are
        // left untouched.
        if (_opponentCarEngine != null)
        {
            _opponentCar = RaceManager.Instance.OpponentCarGameObject;
            _opponentLaunchController = RaceManager.Instance.OpponentLaunchController;
        }

        // The drift driver is fetched only for DRIFT races. InitializeDriftActions depends on it
        // and would fail without it.
        if (RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.DRIFT)
        {
            _playerDriftAiDriver = _playerCar.GetComponent<DriftAiDriver>();
        }
    }


    /// <summary>
    /// Turns forced disabling of one HUD element on or off. Widgets that were never set up are
    /// skipped, and types with no case do nothing. NOS passes the inverted flag to
    /// EnableNitrousLeft.
    /// </summary>
    public void ForceDisableHudObject(HUD_OBJECT_TYPE hudObjectType, bool forceDisable)
    {
        switch (hudObjectType)
        {
            case HUD_OBJECT_TYPE.NOS:
                {
                    EnableNitrousLeft(!forceDisable);
                    break;
                }
            case HUD_OBJECT_TYPE.LAUNCH:
                {
                    if (_launchButton != null)
                    {
                        _launchButton.SetForceDisabled(forceDisable);
                    }
                    break;
                }
            case HUD_OBJECT_TYPE.SHIFT:
                {
                    if (_shifter != null)
                    {
                        _shifter.SetForceDisabled(forceDisable);


                        // When the shifter is re-enabled, bottom-right panel slot 0 is kept
                        // updating while the _shifter_IN animation plays. The completion callback
                        // turns updating off again.
                        if (!forceDisable)
                        {
                            SetPanelUpdating(ref _bottomRightPanelManager, 0, true);

                            _shifter_IN.Play(EB.SafeAction.Wrap(this, (EB.Action)(() =>
                               {
                                   SetPanelUpdating(ref _bottomRightPanelManager, 0, false);
                               })), false);
                        }
                    }
                    break;
                }
            case HUD_OBJECT_TYPE.PAUSE:
                {
                    if (_pauseButton != null)
                    {
                        _pauseButton.SetForceDisabled(forceDisable);
                    }
                    break;
                }
            case HUD_OBJECT_TYPE.OPPONENT_ICON:
                {
                    if (_opponentCarIcon != null)
                    {
                        _opponentCarIcon.SetForceDisabled(forceDisable);
                    }
                    break;
                }
            default:
                {
                    break;
                }
        }
    }

    /// <summary>
    /// Returns the root GameObject of a HUD element, or null for types with no case, including
    /// OPPONENT_ICON. Unlike ForceDisableHudObject there are no null checks, so the matching setup
    /// must have run first.
    /// </summary>
    public GameObject GetHudObject(HUD_OBJECT_TYPE hudObjectType)
    {
        switch (hudObjectType)
        {
            case HUD_OBJECT_TYPE.LAUNCH:
                {
                    return _launchButton.container;
                }
            case HUD_OBJECT_TYPE.SHIFT:
                {
                    return _shifter.container;
                }
            case HUD_OBJECT_TYPE.PAUSE:
                {
                    return _pauseButton.container;
                }
            case HUD_OBJECT_TYPE.NOS:
                {
                    // Index 1 is the left nitrous icon added in SetupNitrous, not the bar at index
                    // 0.
                    return _nitrous[1].container;
                }
            default:
                {
                    return null;
                }
        }
    }
    
    /// <summary>
    /// Builds _nitrous with the bar at index 0 and the left icon at index 1; GetHudObject relies on
    /// that order. Fill and icon sprites are found by exact child name under the bar. The right
    /// icon starts hidden, and the nitrous animations are reset to their first frame.
    /// </summary>
    private void SetupNitrous()
    {
        _nitrous = new List<HudObject>();

        _nitrous.Add(new HudObject(EB.Util.GetObjectExactMatch(gameObject, "Nitrous_Bar")));

        _nitrous_fillSprite     = EB.Util.GetObjectExactMatch(_nitrous[0].container, "Nitrous_Fill").GetComponent<UISprite>();
        _overcharge_fillSprite  = EB.Util.GetObjectExactMatch(_nitrous[0].container, "Overcharge_Fill").GetComponent<UISprite>();
        _nitrous_Top_Icon       = EB.Util.GetObjectExactMatch(_nitrous[0].container, "Nitrous_Icon_FULL").GetComponent<UISprite>();


        _nitrousIconLeft    = EB.Util.GetObjectExactMatch(gameObject, "Nitrous_Icon_Left").GetComponent<UISprite>();
        _nitrousIconRight   = EB.Util.GetObjectExactMatch(gameObject, "Nitrous_Icon_Right").GetComponent<UISprite>();

        _nitrous.Add(new HudObject(_nitrousIconLeft.gameObject));

        _nitrousIconRight.gameObject.SetActive(false);

        _nitrousLeft_To_FULL.JumpToStart();
        _nitrousRight_IN.JumpToStart();

        _nitrousBar_IN.JumpToStart();
    }

    /// <summary>
    /// Marks bottom-left panel slot 1 as updating, then plays the fade or full animation and clears
    /// the updating flag when it finishes. _nitrousDisabled changes at once, before the animation
    /// ends.
    /// </summary>
    private void EnableNitrousLeft(bool enabled)
    {
        SetPanelUpdating(ref _bottomLeftPanelManager, 1, true);

        if (!enabled)
        {
            _nitrousDisabled = true;
            _nitrousLeft_To_FADE.Play(EB.SafeAction.Wrap(this, (EB.Action)(() =>
            {
                SetPanelUpdating(ref _bottomLeftPanelManager, 1, false);
            })), false);
        }
        else
        {
            _nitrousDisabled = false;
            _nitrousLeft_To_FULL.Play(EB.SafeAction.Wrap(this, (EB.Action)(() =>
            {
                SetPanelUpdating(ref _bottomLeftPanelManager, 1,false);
            })), false);
        }
    }


    /// <summary>
    /// Resets the shifter fade animation to its first frame so later plays begin from the start
    /// pose.
    /// </summary>
    private void SetupShifter()
    {
        _shifter_IN_TO_FADE.JumpToStart();
    }

    /// <summary>
    /// Resets the launch button's intro animation to its first frame.
    /// </summary>
    private void SetupLaunchButton()
    {
        _launch_IN.JumpToStart();
    }

    /// <summary>
    /// With no local player controller, no bonus multiplier updates reach the HUD. Each call adds
    /// another subscription, so calling twice would run the handler twice per change.
    /// </summary>
    private void InitializeBonusActions()
    {
        if (_playerController == null)
        {
            return;
        }

        _playerController.BonusMultiplierChanged += BonusMultiplierChanged;
    }

    /// <summary>
    /// Subscribes to a static event, so the handler stays attached until it is removed elsewhere.
    /// </summary>
    private void InitializePauseActions()
    {
        PauseManager.OnPause += OnPause;
    }


    /// <summary>
    /// Needs _playerDriftAiDriver from SetupReferences, which is set only in DRIFT races. Touch and
    /// drift-spline events all go to this HUD's handlers.
    /// </summary>
    private void InitializeDriftActions()
    {
        TouchController.Instance.TouchUp += TouchUp;
        TouchController.Instance.TouchDown += TouchDown;

        _playerDriftAiDriver.DriftSpline.OnPlayerDriftEnter += OnPlayerDriftEnter;
        _playerDriftAiDriver.DriftSpline.OnPlayerDriftExit += OnPlayerDriftExit;
        _playerDriftAiDriver.DriftSpline.OnDriftWarnPlayer += OnDriftWarnPlayer;
        _playerDriftAiDriver.DriftSpline.OnUpdateDriftWarning += OnUpdateDriftWarning;
    }

}
