/*
 * Drives the race HUD's per-mode visibility and input wiring. It subscribes to touch, gear-shift
 * and NOS events, and removes those and the other race handlers in TeardownWindow. It drives the
 * drift corner arrows and the four-step drift warning. It shows the widget set for the current
 * race type, or hides it. HideVisibleComponents blanks the HUD and, before the race starts,
 * launches a coroutine that deletes containers the race type never uses, one per frame. Several
 * coroutines wait on shared flags such as _startAnimatingIn, _raceStarted and the camera manager's
 * control state before they animate panels in.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public partial class HudUI : Window
{
    #region COROUTINES

    #region DRIFT WARNING
    /// <summary>
    /// Leaves exactly one of the three arrow images enabled: index 0 for NINETY, 1 for ONE_EIGHTY
    /// and 2 for TWO_SEVENTY. Any direction other than RIGHT mirrors that arrow by negating its x
    /// position and x scale. For example, a left ninety-degree corner puts arrow 0 at (-6, 1, 0)
    /// with scale (-1, 1, 1). The default case changes nothing, so an unknown type leaves the
    /// previous arrow showing.
    /// </summary>
    private void SetDriftCornerAngle(DRIFT_CORNER_ARROW_TYPE type, DriftSpline.DIRECTION direction)
    {
        switch (type)
        {
            case DRIFT_CORNER_ARROW_TYPE.NINETY:
                _driftCornerDirectionArrows[0].enabled = true;
                _driftCornerDirectionArrows[1].enabled = false;
                _driftCornerDirectionArrows[2].enabled = false;

                if (direction != DriftSpline.DIRECTION.RIGHT)
                {
                    _driftCornerDirectionArrows[0].transform.localPosition = new Vector3(-6, 1, 0);
                    _driftCornerDirectionArrows[0].transform.localScale = new Vector3(-1, 1, 1);
                }
                else
                {
                    _driftCornerDirectionArrows[0].transform.localPosition = new Vector3(6, 1, 0);
                    _driftCornerDirectionArrows[0].transform.localScale = Vector3.one;
                }
                break;

            case DRIFT_CORNER_ARROW_TYPE.ONE_EIGHTY:
                _driftCornerDirectionArrows[0].enabled = false;
                _driftCornerDirectionArrows[1].enabled = true;
                _driftCornerDirectionArrows[2].enabled = false;

                if (direction != DriftSpline.DIRECTION.RIGHT)
                {
                    _driftCornerDirectionArrows[1].transform.localPosition = new Vector3(-7, 2, 0);
                    _driftCornerDirectionArrows[1].transform.localScale = new Vector3(-1, 1, 1);
                }
                else
                {
                    _driftCornerDirectionArrows[1].transform.localPosition = new Vector3(7, 2, 0);
                    _driftCornerDirectionArrows[1].transform.localScale = Vector3.one;
                }
                break;

            case DRIFT_CORNER_ARROW_TYPE.TWO_SEVENTY:
                _driftCornerDirectionArrows[0].enabled = false;
                _driftCornerDirectionArrows[1].enabled = false;
                _driftCornerDirectionArrows[2].enabled = true;

                if (direction != DriftSpline.DIRECTION.RIGHT)
                {
                    _driftCornerDirectionArrows[2].transform.localPosition = new Vector3(-3, 4, 0);
                    _driftCornerDirectionArrows[2].transform.localScale = new Vector3(-1, 1, 1);
                }
                else
                {
                    _driftCornerDirectionArrows[2].transform.localPosition = new Vector3(3, 4, 0);
                    _driftCornerDirectionArrows[2].transform.localScale = Vector3.one;
                }
                break;

            default:
                break;
        }
    }

    private void OnUpdateDriftWarning(float progress)
    {
        // Rescales progress so that _startDriftWarningProgress maps to 0 and 1 maps to 1. For
        // example, with a start of 0.2, a raw progress of 0.5 gives (0.5 - 0.2) / 0.8 = 0.375,
        // which passes the 0.25 threshold.
        progress = (progress - _startDriftWarningProgress) / (1.0f - _startDriftWarningProgress);

        // Only the current level's threshold is tested, so the level rises by at most one step per
        // call and never falls here. A jump straight to 0.9 still takes three calls to reach
        // THREE. Level THREE falls to the default case and stays put.
        switch (_driftWarningLevel)
        {
            case DRIFT_WARNING_LEVEL.ZERO:
                if (progress > 0.25f) { SetDriftWarningLevel(DRIFT_WARNING_LEVEL.ONE); }
                break;
            case DRIFT_WARNING_LEVEL.ONE:
                if (progress > 0.50f) { SetDriftWarningLevel(DRIFT_WARNING_LEVEL.TWO); }
                break;
            case DRIFT_WARNING_LEVEL.TWO:
                if (progress > 0.75f) { SetDriftWarningLevel(DRIFT_WARNING_LEVEL.THREE); }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Records the level before the tweens change, so the next OnUpdateDriftWarning call tests the
    /// new level's threshold. Each case plays the tween for its own level and pauses the other
    /// three. A level outside these four only updates the field.
    /// </summary>
    private void SetDriftWarningLevel(DRIFT_WARNING_LEVEL level)
    {
        _driftWarningLevel = level;

        switch (level)
        {
            case DRIFT_WARNING_LEVEL.ZERO:
                _driftWarning_Zero_IN.Play(null, true);
                _driftWarning_One_IN.Pause();
                _driftWarning_Two_IN.Pause();
                _driftWarning_Three_IN.Pause();

                break;
            case DRIFT_WARNING_LEVEL.ONE:
                _driftWarning_Zero_IN.Pause();
                _driftWarning_One_IN.Play(null, true);
                _driftWarning_Two_IN.Pause();
                _driftWarning_Three_IN.Pause();
                break;
            case DRIFT_WARNING_LEVEL.TWO:
                _driftWarning_Zero_IN.Pause();
                _driftWarning_One_IN.Pause();
                _driftWarning_Two_IN.Play(null, true);
                _driftWarning_Three_IN.Pause();
                break;
            case DRIFT_WARNING_LEVEL.THREE:
                _driftWarning_Zero_IN.Pause();
                _driftWarning_One_IN.Pause();
                _driftWarning_Two_IN.Pause();
                _driftWarning_Three_IN.Play(null, true);
                break;
        }
    }
    #endregion

    #region TOUCH
    private void InitializeTouch()
    {
        // Only the left and right side touch-down events are added here. TeardownWindow also
        // removes TouchUp and TouchDown, and removing a handler that was never added has no effect
        // on a C# event.
        TouchController.Instance.TouchDownLeftSide += TouchDownLeftSide;
        TouchController.Instance.TouchDownRightSide += TouchDownRightSide;
    }
    #endregion

    #region SHIFT ACTIONS
    private void InitializeShiftActions()
    {
        // With no player engine there is nothing to subscribe to. TeardownWindow makes the same
        // null check before unsubscribing.
        if (_playerCarEngine == null)
        {
            //this is an AI, no need to listen for shift events
            return;
        }

        _playerCarEngine.OnShiftUp += OnShiftUp;
        _playerCarEngine.OnShiftDown += OnShiftDown;
    }
    #endregion

    #region NOS Actions
    private void InitializeNosActions()
    {
        // Without a player controller the NOS fill display gets no updates. TeardownWindow checks
        // the same field before removing the handler.
        if (_playerController == null) { return; }

        _playerController.SetNOSFill += SetNOSFill;
    }
    #endregion

    public void TouchDownLeftSide()
    {
        // Converts the screen touch into world space through the camera on the UI root, so it can
        // be compared with the bounds of the HUD colliders.
        Vector2 touchPos = TouchController.Instance.CurrentTouchPosition;
        Vector2 worldTouch = windowManager.GetUiRoot().GetComponent<Camera>().ScreenToWorldPoint(touchPos);

        // Uses each object's own z in place of the touch depth, so the test depends on where the
        // touch falls in x and y. A touch on the left nitrous icon or on the pause button is taken
        // to be meant for that control and does not steer.
        bool alreadyPushingNitro = _nitrousIconLeft.GetComponent<Collider>().bounds.Contains(new Vector3(worldTouch.x, worldTouch.y, _nitrousIconLeft.transform.position.z));
        alreadyPushingNitro = alreadyPushingNitro || _pauseButton.container.GetComponent<Collider>().bounds.Contains(new Vector3(worldTouch.x, worldTouch.y, _pauseButton.container.transform.position.z));

        if (alreadyPushingNitro)
        {
            return;
        }

        TurnLeft();
    }

    public void TouchDownRightSide()
    {
        // The right side makes no such check, so any right-side touch turns right.
        TurnRight();
    }
    #endregion

    #region PROTECTED METHODS
    protected override void TeardownWindow()
    {
        // Unload the banks when the HUD is closed.
        UIAudioManager.Instance.UnloadBank("UI/Audio/UIAudioBank_HUD");
        // StopAllCoroutines also ends the HUD's own waiting coroutines partway through. A stopped
        // coroutine leaves its busy flag, such as _destroyingUnusedObjectsAsync or
        // _waitToShowShifter, at whatever value it last set.
        _circularFeedbackEvent = null;
        StopAllCoroutines();

        PauseManager.OnPause -= OnPause;
        // Each source is checked for null before its handlers are removed, because the HUD may
        // have been set up for a car that lacks a player controller, engine or drift driver.
        if (_playerController != null)
        {
            _playerController.BonusMultiplierChanged -= BonusMultiplierChanged;
            _playerController.SetNOSFill -= SetNOSFill;
        }

        if (TouchController.Instance != null)
        {
            TouchController.Instance.TouchDownLeftSide -= TouchDownLeftSide;
            TouchController.Instance.TouchDownRightSide -= TouchDownRightSide;
            TouchController.Instance.TouchUp -= TouchUp;
            TouchController.Instance.TouchDown -= TouchDown;
        }

        // The four drift handlers are removed from the DriftSpline reached through the driver. If
        // the driver's spline reference changed after subscribing, the removal runs against the
        // current spline.
        if (_playerDriftAiDriver != null)
        {
            _playerDriftAiDriver.DriftSpline.OnPlayerDriftEnter -= OnPlayerDriftEnter;
            _playerDriftAiDriver.DriftSpline.OnPlayerDriftExit -= OnPlayerDriftExit;
            _playerDriftAiDriver.DriftSpline.OnDriftWarnPlayer -= OnDriftWarnPlayer;
            _playerDriftAiDriver.DriftSpline.OnUpdateDriftWarning -= OnUpdateDriftWarning;

        }

        if (_playerCarEngine != null)
        {
            _playerCarEngine.OnShiftUp -= OnShiftUp;
            _playerCarEngine.OnShiftDown -= OnShiftDown;
        }

        // Clears the array slots but keeps the array itself, so its length stays the same.
        if (_feedbackContextIcons != null)
        {
            for (int i = 0; i < _feedbackContextIcons.Length; ++i)
            {
                _feedbackContextIcons[i] = null;
            }
        }

        
        EnableMultitouch(false);
    }

    private void SetUnits()
    {
        // Stores a localization key for miles or kilometres per hour, chosen by the imperial
        // option. The label only receives it when the debug setting allows HUD label updates.
        _speedUnits = EB.Options.UseImperial ? "ID_UI_HUD_SPDTYPE_MPH" : "ID_UI_HUD_SPDTYPE_KMH";

        if (DebugSettings.UpdateHUDLabels)
            _speedUnitsLabel.text = _speedUnits;
    }

    private void HideVisibleComponents()
    {
        _startAnimatingIn = false;

        // A null pause button ends the method here. Everything below, including the before-race
        // clean-up, is skipped in that case.
        if (_pauseButton == null) { return; }

        _pauseButton.SetEnabled(false);

        _timeLabel.isRendering = false;

        _currentSpeedLabel.isRendering = false;
        _speedUnitsLabel.isRendering = false;
        _countdownNumber.isRendering = false;
        _countdownNumberFaded.isRendering = false;
        _gearLabel.isRendering = false;
        _targetTimeLabel.isRendering = false;

        _shifter.SetEnabled(false);
        for (int i=0; i<_nitrous.Count; i++)
            _nitrous[i].SetEnabled(false);
        // The top centre panel is hidden through its alpha rather than by disabling it, so the
        // Show* methods restore it by setting alpha back to 1.
        _topCenterPanel.alpha = 0;
        _topCenterPanel.singleFrameUpdate = true;
        _tachometerHudObject.SetEnabled(false);
        _launchButton.SetEnabled(false);
        _gasPedal.SetEnabled(false);
        _resetCarButton.SetEnabled(false);
        _bottomLeftPanel.singleFrameUpdate = true;
        _bottomRightPanel.singleFrameUpdate = true;

        _driftBalanceMeter.SetEnabled(false);

        _progression.SetEnabled(false);
        _topLeftStaticPanelHudObject.SetEnabled(false);
        _topLeftStaticPanel.singleFrameUpdate = true;

        // Disable Speed Panel
        _tachSmall.SetEnabled(false);
        _speedPanel.singleFrameUpdate = true;
            

        _position.SetEnabled(false);
        if (_beChasedEMP != null)
            _beChasedEMP.SetEnabled(false);

        // Stop the offscreen arrow from updating on pause
        if (_opponentCarIcon != null)
            _opponentCarIcon.SetEnabled(false);

        // Unused containers are only destroyed while the race has not started. Hiding the HUD
        // later, for example on pause, keeps every container.
        if (RaceManager.Instance.RaceState == RaceManager.RACE_STATE.NOT_STARTED)   
            DestroyUnusedObjects();
    }

    void DestroyUnusedObjects()
    {
        // Started by its string name, which Unity allows to be stopped by the same name, and which
        // StopAllCoroutines in TeardownWindow also ends.
        StartCoroutine("DestroyUnusedObjectsAsync");
    }

    /// <summary>
    /// Each race type removes the containers it never shows. DRAG removes the opponent icon, EMP
    /// and position. DRIFT, STREET and STATHAM-style modes remove the shifter, and GETAWAY,
    /// TAKEDOWN and STATHAM also remove the launch button and gas pedal. Each DestroyImmediate is
    /// followed by a wait for the end of the frame, so deletions are spread one per frame. The null
    /// check on each container skips any already gone.
    /// </summary>
    IEnumerator DestroyUnusedObjectsAsync()
    {
        // This flag stays true for the whole time the per-frame deletions are running and is
        // cleared only after the last one.
        _destroyingUnusedObjectsAsync = true;
        switch (RaceManager.Instance.RaceData.RaceType)
        {
            case RaceDB.RACE_TYPE.DRAG:
                if (_opponentCarIcon.container != null)
                {
                    DestroyImmediate(_opponentCarIcon.container);
                    yield return new WaitForEndOfFrame();
                }
                if (_beChasedEMP.container != null)
                {
                    DestroyImmediate(_beChasedEMP.container);
                    yield return new WaitForEndOfFrame();
                }
                if (_position.container != null)
                {
                    DestroyImmediate(_position.container);
                    yield return new WaitForEndOfFrame();
                }
                break;
            case RaceDB.RACE_TYPE.DRIFT:
                if (_beChasedEMP.container != null)
                {
                    DestroyImmediate(_beChasedEMP.container);
                    yield return new WaitForEndOfFrame();
                }
                if (_position.container != null)
                {
                    DestroyImmediate(_position.container);
                    yield return new WaitForEndOfFrame();
                }
                if (_shifter.container != null)
                {
                    DestroyImmediate(_shifter.container);
                    yield return new WaitForEndOfFrame();
                }
                break;
            case RaceDB.RACE_TYPE.STREET:
                if (_beChasedEMP.container != null)
                {
                    DestroyImmediate(_beChasedEMP.container);
                    yield return new WaitForEndOfFrame();
                }
                if (_position.container != null)
                {
                    DestroyImmediate(_position.container);
                    yield return new WaitForEndOfFrame();
                }
                if (_shifter.container != null)
                {
                    DestroyImmediate(_shifter.container);
                    yield return new WaitForEndOfFrame();
                }
                break;
            // STREET_TO_GETAWAY keeps the EMP container, unlike STREET, because SwitchToMode may
            // later turn this race into a getaway that shows it.
            case RaceDB.RACE_TYPE.STREET_TO_GETAWAY:
                if (_position.container != null)
                {
                    DestroyImmediate(_position.container);
                    yield return new WaitForEndOfFrame();
                }
                if (_shifter.container != null)
                {
                    DestroyImmediate(_shifter.container);
                    yield return new WaitForEndOfFrame();
                }
                break;
            case RaceDB.RACE_TYPE.TAKEDOWN:
                if (_beChasedEMP.container != null)
                {
                    DestroyImmediate(_beChasedEMP.container);
                    yield return new WaitForEndOfFrame();
                }
                if (_position.container != null)
                {
                    DestroyImmediate(_position.container);
                    yield return new WaitForEndOfFrame();
                }
                if (_shifter.container != null)
                {
                    DestroyImmediate(_shifter.container);
                    yield return new WaitForEndOfFrame();
                }
                if (_launchButton.container != null)
                {
                    DestroyImmediate(_launchButton.container);
                    yield return new WaitForEndOfFrame();
                }
                if (_gasPedal.container != null)
                {
                    DestroyImmediate(_gasPedal.container);
                    yield return new WaitForEndOfFrame();
                }
                break;
            case RaceDB.RACE_TYPE.GETAWAY:
                if (_position.container != null)
                {
                    DestroyImmediate(_position.container);
                    yield return new WaitForEndOfFrame();
                }
                if (_shifter.container != null)
                {
                    DestroyImmediate(_shifter.container);
                    yield return new WaitForEndOfFrame();
                }
                if (_launchButton.container != null)
                {
                    DestroyImmediate(_launchButton.container);
                    yield return new WaitForEndOfFrame();
                }
                if (_gasPedal.container != null)
                {
                    DestroyImmediate(_gasPedal.container);
                    yield return new WaitForEndOfFrame();
                }
                break;
            case RaceDB.RACE_TYPE.STATHAM:
                if (_beChasedEMP.container != null)
                {
                    DestroyImmediate(_beChasedEMP.container);
                    yield return new WaitForEndOfFrame();
                }
                if (_position.container != null)
                {
                    DestroyImmediate(_position.container);
                    yield return new WaitForEndOfFrame();
                }
                if (_shifter.container != null)
                {
                    DestroyImmediate(_shifter.container);
                    yield return new WaitForEndOfFrame();
                }
                if (_launchButton.container != null)
                {
                    DestroyImmediate(_launchButton.container);
                    yield return new WaitForEndOfFrame();
                }
                if (_gasPedal.container != null)
                {
                    DestroyImmediate(_gasPedal.container);
                    yield return new WaitForEndOfFrame();
                }
                break;
            default:
                break;
        }
        _destroyingUnusedObjectsAsync = false;
    }

    private void ConfigureVisibleComponents()
    {
        // In video capture mode no race controls are shown at all, which leaves the HUD as
        // HideVisibleComponents or HideHUDForVideoCapture left it.
        if (DebugSettings.HudVideoCaptureMode)
        {
            return;
        }

        switch (RaceManager.Instance.RaceData.RaceType)
        {
            case RaceDB.RACE_TYPE.DRAG:
                ShowDragControls();
                break;
            case RaceDB.RACE_TYPE.TAKEDOWN:
                ShowChaseControls();
                break;
            case RaceDB.RACE_TYPE.GETAWAY:
                ShowBeChasedControls();
                break;
            case RaceDB.RACE_TYPE.STATHAM:
                ShowStathamControls();
                break;
            // Both street variants share the street layout without a launch button.
            case RaceDB.RACE_TYPE.STREET:
            case RaceDB.RACE_TYPE.STREET_TO_GETAWAY:
                ShowStreetRaceControls(false);
                break;
            case RaceDB.RACE_TYPE.DRIFT:
                ShowDriftControls();
                break;
            default:
                break;
        }
    }

    public void HideHUDForVideoCapture(bool hide)
    {
        // The snapshot of each widget's isRendering value is taken only once, on the first hide
        // call. Later hides reuse it, so the restored state is the one seen before the first hide.
        if (_videoCaptureDictionary == null && hide)
        {
            _videoCaptureDictionary = new Dictionary<UIWidget, bool>();
            var widgets = gameObject.GetComponentsInChildren<UIWidget>();
            foreach (var widget in widgets)
            {
                _videoCaptureDictionary.Add(widget, widget.isRendering);
            }
        }

        if (hide)
        {
            // Colliders are left enabled here (toggleColliders is false), so only rendering is
            // switched off.
            ShowObject(gameObject, false, false);
        }
        else
        {
            // Restoring looks up every current child widget in the snapshot. It therefore needs an
            // earlier hide call to have built the dictionary, and every widget present now must
            // have been recorded then.
            var widgets = gameObject.GetComponentsInChildren<UIWidget>();
            foreach (var widget in widgets)
            {
                widget.isRendering = _videoCaptureDictionary[widget];
            }
        }
    }

    /// <summary>
    /// Switches only the speed and countdown labels. The other panels are handled by the Show* and
    /// Hide methods.
    /// </summary>
    public void ToggleHud(bool enable)
    {
        _currentSpeedLabel.isRendering = enable;
        _speedUnitsLabel.isRendering = enable;
        _countdownNumber.isRendering = enable;
        _countdownNumberFaded.isRendering = enable;
    }

    public void EnableGasPedal()
    {
        // The gas pedal slot of the bottom right panel is marked as updating before its intro
        // tween plays, and _gasPedalEnabled is set right away rather than when the tween ends.
        SetPanelUpdating(ref _bottomRightPanelManager, (int)BOTTOM_RIGHT_PANELS.GAS_PEDAL, true);
        _gasPedal_IN.Play(null, false);
        _gasPedalEnabled = true;
    }


    #region Switch to a new mode
    /// <summary>
    /// Method to switch HUD mode. 
    /// </summary>
    public void SwitchToMode(RaceDB.RACE_TYPE raceType)
    {
     
        // Only GETAWAY is handled; any other race type leaves the HUD unchanged.
        switch (raceType)
        {
            case RaceDB.RACE_TYPE.GETAWAY:
                //This will switch the HUD to Getaway from Statham. So we need to set the opponent accordingly.
                _opponentCarIcon.container.transform.position = _opponentCarIconOrigPos;
                _opponentCarNameLabel.text = "ID_UI_HUD_POLICE";
                _opponentPicture.baseTexturePath = OpponentTexture("police");


                // Blanks the HUD first so the getaway controls appear only after the wait below. A
                // race that has already started skips the container deletion inside this call.
                HideVisibleComponents();

                // wait until race is ready to show the controls, intro cinematic is done,
                // cameras have blended back to first person chase cam,
                // once two seconds is over or cinemagraphics have finished
                if (gameObject.activeSelf)
                    StartCoroutine(WaitToShowGetawayHUD());
                else
                    _waitToShowGetawayHUD = true;
                break;
        }
    }

    /// <summary>
    /// Sets its flag at the start, so the flag is true even when the coroutine was started
    /// directly. It waits a fixed two seconds, then polls once per frame until a camera manager
    /// exists and reports IsInControl. Only then does it show the getaway controls and play the
    /// opponent icon uncollapse tween.
    /// </summary>
    IEnumerator WaitToShowGetawayHUD()
    {
        _waitToShowGetawayHUD = true;

        yield return new WaitForSeconds(2.0f);

        while (RaceManager.Instance.CameraManager == null || !RaceManager.Instance.CameraManager.IsInControl)
            yield return null;
        
        ShowBeChasedControls();
        _opponentIcon_Uncollapse.Play(null, true);
        _waitToShowGetawayHUD = false;
    }
    #endregion

    private void ShowDragControls()
    {
        // Drag is the only mode that enables the shifter here, and it uses a shorter tachometer
        // intro of 0.75 where the other modes use 1.0.
        ToggleHud(true);

        _gasPedal.SetEnabled(true);

        _timeLabel.isRendering = true;

        _pauseButton.SetEnabled(true);
        _topLeftStaticPanelHudObject.SetEnabled(true);
        _topLeftStaticPanel.singleFrameUpdate = true;

        _progression.SetEnabled(true);

        _tachometerHudObject.SetEnabled(true);
        _tachometer.AnimateInTachometer(0.75f);
        _tachSmall.SetEnabled(true);
        _speedPanel.singleFrameUpdate = true;

        _bottomLeftPanel.singleFrameUpdate = true;
        _bottomRightPanel.singleFrameUpdate = true;

        _topCenterPanel.alpha = 1;
        _topCenterPanel.singleFrameUpdate = true;

        _shifter.SetEnabled(true);
        // The shifter is enabled at once, but its intro tween waits in WaitToShowShifter until the
        // car has launched.
        StartCoroutine("WaitToShowShifter");
        // Setting this releases AnimateInDragControls if it is waiting.
        _startAnimatingIn = true;
    }

    private IEnumerator WaitToShowShifter()
    {
        _waitToShowShifter = true;
        bool canShowShifter = false;
        // Checked once per frame at frame end. The frame that meets the condition still yields
        // once more, so the shifter tween starts one frame after launch and race start are both
        // seen.
        while (!canShowShifter)
        {
            if (_playerLaunchController != null && _playerLaunchController.Launched && _raceStarted)
            {
                canShowShifter = true;
            }
            yield return new WaitForEndOfFrame();
        }

        // The shifter slot is marked as updating only while its tween plays. The completion
        // callback turns it off again, so the panel stops updating once the animation ends.
        SetPanelUpdating(ref _bottomRightPanelManager, (int)BOTTOM_RIGHT_PANELS.SHIFTER, true);
        _shifter_IN.Play(EB.SafeAction.Wrap(this, ()=> {
            SetPanelUpdating(ref _bottomRightPanelManager, (int)BOTTOM_RIGHT_PANELS.SHIFTER, false);
            return;
        }), true);
        _waitToShowShifter = false;
    }

    /// <summary>
    /// Every intro tween is first reset to its start, so nothing shows half-played while waiting.
    /// The routine then blocks until a Show* method sets _startAnimatingIn.
    /// </summary>
    private IEnumerator AnimateInDragControls()
    {
        _animateInCoroutineStarted = true;

        _launch_IN.JumpToStart();
        _nitrousLeft_To_FULL.JumpToStart();
        _tachometer_IN.JumpToStart();
        _launchZone_IN.JumpToStart();
        _gasPedal_IN.JumpToStart();
        _shifter_IN_TO_FADE.JumpToStart();
        _nitrousBar_IN.JumpToStart();
        _top_Info_IN.JumpToStart();

        while (!_startAnimatingIn)
        {
            yield return new WaitForEndOfFrame();
        }

        // The launch zone tween is chained to the end of the tachometer tween, so it always
        // follows it.
        _tachometer_IN.Play(EB.SafeAction.Wrap(this, () =>
        {
            _launchZone_IN.Play(null, true);
        }), true);

        // The nitrous bar starts a quarter second after the tachometer, whether or not the
        // tachometer tween has finished by then.
        yield return new WaitForSeconds(0.25f); // this is a delay for this duration, we don't want to break out of this     

        SetPanelUpdating(ref _topCenterPanelManager, (int)TOP_CENTER_PANELS.NITROUS_BAR, true);
        _nitrousBar_IN.Play(EB.SafeAction.Wrap(this, ()=> {
            SetPanelUpdating(ref _topCenterPanelManager, (int)TOP_CENTER_PANELS.NITROUS_BAR, false);
            return;
        }), true);
        // Cleared as soon as the nitrous bar tween starts, not when it finishes.
        _animateInCoroutineStarted = false;
    }

    /// <summary>
    /// Method to cleanup after all animations have been triggered
    /// </summary>
    private void DragRaceControlsAnimationComplete(bool finishTransitions = false)
    {
        // Jumping each tween to its end with false skips its completion callback.
        // UpdateAllPanelsOneFrame then makes every panel show the final state once.
        if (finishTransitions)
        {
            _tachometer_IN.JumpToEnd(false);
            _nitrousBar_IN.JumpToEnd(false);
            _top_Info_IN.JumpToEnd(false);
            _shifter_FADE_TO_FULL.JumpToEnd(false); // we don't want to execute the OnComplete method on the tween
            UpdateAllPanelsOneFrame();
        }

        // Marking these widgets static is done whether or not the transitions were finished, so it
        // should come after their final positions are in place.
        _cachedLabelsPanel.widgetsAreStatic = true;
        _speedPanel.widgetsAreStatic = true;
        _topLeftStaticPanel.widgetsAreStatic = true;

        _tachometer._bgStatic.widgetsAreStatic = true;
        _tachometer._fgStatic.widgetsAreStatic = true;
    }

    private void UpdateAllPanelsOneFrame()
    {
        // Sets singleFrameUpdate on every HUD panel listed, including those no Show* method
        // touches.
        _cachedLabelsPanel.singleFrameUpdate = true;
        _speedPanel.singleFrameUpdate = true;
        _topLeftStaticPanel.singleFrameUpdate = true;
        _topLeftPanel.singleFrameUpdate = true;
        _topRightPanel.singleFrameUpdate = true;
        _topCenterPanel.singleFrameUpdate = true;
        _bottomLeftPanel.singleFrameUpdate = true;
        _bottomCenterPanel.singleFrameUpdate = true;
        _bottomRightPanel.singleFrameUpdate = true;
        _centerPanel.singleFrameUpdate = true;
    }

    private void EnableOpponentIcon()
    {
        _opponentCarIcon.SetEnabled(true);
    }

    private void ShowStreetRaceControls(bool showLaunchButton)
    {
        ToggleHud(true);

        _timeLabel.isRendering = true;

        _pauseButton.SetEnabled(true);
        _topLeftStaticPanelHudObject.SetEnabled(true);
        _tachometerHudObject.SetEnabled(true);
        // Only the caller decides whether the launch button is enabled. ConfigureVisibleComponents
        // always passes false.
        _launchButton.SetEnabled(showLaunchButton);
        _gasPedal.SetEnabled(true);

        _progression.SetEnabled(true);
        EnableOpponentIcon();

        _tachSmall.SetEnabled(true);
        _speedPanel.singleFrameUpdate = true;

        _topLeftStaticPanelHudObject.SetEnabled(true);
        _topLeftStaticPanel.singleFrameUpdate = true;
        _bottomLeftPanel.singleFrameUpdate = true;
        _bottomRightPanel.singleFrameUpdate = true;

        _topCenterPanel.alpha = 1;
        _topCenterPanel.singleFrameUpdate = true;

        _tachometer.AnimateInTachometer(1.0f);
        _startAnimatingIn = true;
    }

    private void ShowChaseControls()
    {
        ToggleHud(true);
        _timeLabel.isRendering = true;

        _pauseButton.SetEnabled(true);
        _topLeftStaticPanelHudObject.SetEnabled(true);

        _progression.SetEnabled(true);

        for (int i=0; i<_nitrous.Count; i++)
            _nitrous[i].SetEnabled(true);

        _tachSmall.SetEnabled(true);
        _speedPanel.singleFrameUpdate = true;

        _topLeftStaticPanelHudObject.SetEnabled(true);
        _topLeftStaticPanel.singleFrameUpdate = true;

        _bottomLeftPanel.singleFrameUpdate = true;
        _bottomRightPanel.singleFrameUpdate = true;

        _topCenterPanel.alpha = 1;
        _topCenterPanel.singleFrameUpdate = true;

        _tachometer.AnimateInTachometer(1.0f);

        EnableOpponentIcon();

        // Chase mode is the only one that resets the health bar, to full, each time it is shown.
        _healthBarFill.fillAmount = 1.0f;
        _startAnimatingIn = true;
    }

    private void ShowBeChasedControls()
    {
        ToggleHud(true);
        _timeLabel.isRendering = true;

        _pauseButton.SetEnabled(true);
        _topLeftStaticPanelHudObject.SetEnabled(true);

        _progression.SetEnabled(true);


        for (int i = 0; i < _nitrous.Count; i++)
            _nitrous[i].SetEnabled(true);

        _tachSmall.SetEnabled(true);
        _speedPanel.singleFrameUpdate = true;

        _topLeftStaticPanelHudObject.SetEnabled(true);
        _topLeftStaticPanel.singleFrameUpdate = true;

        _bottomLeftPanel.singleFrameUpdate = true;
        _bottomRightPanel.singleFrameUpdate = true;

        _topCenterPanel.alpha = 1;
        _topCenterPanel.singleFrameUpdate = true;

        _tachometer.AnimateInTachometer(1.0f);

        // Be-chased mode adds the EMP control and opponent icon on top of the shared layout.
        // WaitToShowGetawayHUD calls this once the camera is back in control.
        _beChasedEMP.SetEnabled(true);
        _opponentCarIcon.SetEnabled(true);
        _startAnimatingIn = true;
    }

    private void ShowStathamControls()
    {
        ToggleHud(true);
        _timeLabel.isRendering = true;
        // Statham mode is the only one that shows the target time label, and it explicitly turns
        // off the launch button and shifter.
        _targetTimeLabel.isRendering = true;
        _pauseButton.SetEnabled(true);
        _topLeftStaticPanelHudObject.SetEnabled(true);
        _progression.SetEnabled(true);
        _launchButton.SetEnabled(false);
        _shifter.SetEnabled(false);
        for (int i = 0; i < _nitrous.Count; i++)
            _nitrous[i].SetEnabled(true);
        _tachSmall.SetEnabled(true);
        _speedPanel.singleFrameUpdate = true;

        _topLeftStaticPanelHudObject.SetEnabled(true);
        _topLeftStaticPanel.singleFrameUpdate = true;
        _bottomLeftPanel.singleFrameUpdate = true;
        _bottomRightPanel.singleFrameUpdate = true;

        _topCenterPanel.alpha = 1;
        _topCenterPanel.singleFrameUpdate = true;

        _tachometer.AnimateInTachometer(1.0f);
        _startAnimatingIn = true;
        _opponentCarIcon.SetEnabled(true);
    }

    private void ShowObject(GameObject go, bool show, bool toggleColliders=true)
    {
        // In Unity, GetComponentsInChildren also returns the root's own component, so the root
        // widget is set again in the loop below.
        UIWidget widget = go.GetComponent<UIWidget>();
        if (widget != null)
        {
            widget.isRendering = show;
        }
        var widgets = go.GetComponentsInChildren<UIWidget>();
        for (int i=0; i<widgets.Length; ++i)
        {
            widgets[i].isRendering = show;
        }

        // Colliders are switched with visibility by default, so hidden controls stop taking
        // touches. Callers that pass false, such as video capture hiding, keep the touch areas
        // live.
        if (toggleColliders)
        {
            var colliders = go.GetComponentsInChildren<Collider>();
            for (int i=0; i<colliders.Length; ++i)
            {
                colliders[i].enabled = show;
            }
        }
    }
    #endregion
}
