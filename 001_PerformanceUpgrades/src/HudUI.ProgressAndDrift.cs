/*
 * Drives the per-frame race HUD. Each race-mode entry method runs a shared set of updaters for
 * time, speed and nitrous mask, then adds its own: progress, position, the drift meter, or the
 * chase display. The drift path fills a circular meter as corner progress advances and steps
 * through quality tiers. Each tier it passes shows a label and, through animation callbacks, adds
 * nitrous. The chase display integrates the gap to a pursuing car, reports a catch and drives an
 * EMP panel and a HUD flicker coroutine. Several updaters cache the last shown value so labels,
 * animations and tints change only when the value really changes.
 */
using UnityEngine;
using EB;
using Time = UnityEngine.Time;
using System.Collections;
using System.Collections.Generic;

public partial class HudUI : Window
{
    /// <summary>
    /// Builds a profile picture resource path by appending a suffix to a fixed prefix. The
    /// mapping's "icon" value is used only when race data and its TextureMapping exist, the mapping
    /// has an "icon" key, and overridePath is still "default". Otherwise overridePath itself is
    /// appended. For example, with an icon of "x" and no override the result ends in
    /// "profile_pic_x"; with no race data it ends in "profile_pic_default".
    /// </summary>
    private string OpponentTexture(string overridePath = "default")
    {
        if (RaceManager.Instance.RaceData == null)
        {
            return "Bundles/UITextures/ProfilePictures/profile_pic_" + overridePath;
        }
        else
        {
            Dictionary<string, string> dict = RaceManager.Instance.RaceData.TextureMapping;
            if (dict != null)
            {
                string value = string.Empty;
                // Both conditions must hold: a caller-supplied override wins over the mapping even
                // when an icon exists.
                if(dict.TryGetValue("icon", out value) && overridePath == "default")
                {
                    return "Bundles/UITextures/ProfilePictures/profile_pic_" + value;
                }
                else
                {
                    if (overridePath != "default")
                    {
                        return "Bundles/UITextures/ProfilePictures/profile_pic_" + overridePath;
                    }
                    return "Bundles/UITextures/ProfilePictures/profile_pic_" + overridePath;
                }
            }
            else
            {
                return "Bundles/UITextures/ProfilePictures/profile_pic_" + overridePath;
            }
        }
    }

    /// <summary>
    /// The mode entry methods share one order: clock, speed and progress come first, mode-specific
    /// widgets next, and the nitrous mask is applied last in most of them.
    /// </summary>
    private void UpdateDrag()
    {
        UpdateTime();
        UpdateSpeed();
        UpdateProgress();
        SetNOSMask();
    }

    /// <summary>
    /// Drift adds the drift meter and arrows, then the steering wheel, on top of the shared
    /// updaters.
    /// </summary>
    private void UpdateDrift()
    {
        UpdateTime();
        UpdateSpeed();
        UpdateProgress();
        UpdateDriftUI();
        TurnSteeringWheel();
        SetNOSMask();
    }

    /// <summary>
    /// Street races add the place or percent readout from UpdatePosition.
    /// </summary>
    private void UpdateStreetRace()
    {
        UpdateTime();
        UpdateSpeed();
        UpdateProgress();
        UpdatePosition();
        SetNOSMask();
    }

    private void UpdateTakedown()
    {
        UpdateTime();
        UpdateSpeed();
        UpdateProgress();
        SetNOSMask();
    }

    /// <summary>
    /// Getaway runs the chase display after the nitrous mask, so the chase gap and EMP panel are
    /// updated last.
    /// </summary>
    private void UpdateGetaway()
    {
        UpdateTime();
        UpdateSpeed();
        UpdateProgress();
        SetNOSMask();
        UpdateBeChasedUI();
    }

    /// <summary>
    /// Adds a target-time readout and leaves out UpdateProgress, but still runs the chase gap and
    /// lane-following icon through UpdateBeChasedUI.
    /// </summary>
    private void UpdateStathamRace()
    {
        UpdateTime();
        UpdateTargetTime();
        UpdateSpeed();
        SetNOSMask();
        UpdateBeChasedUI();
    }

    /// <summary>
    /// Shows race completion as a whole percent. It divides the driver's spline time by
    /// FinishSplineTime, scales by 100, truncates, and clamps to 0..100.
    /// </summary>
    private void UpdateProgress()
    {
        if (_playerAiDriver == null)
            return;

        float progressTime = 0.0f;
        // Drift races measure along the current spline; other races use the main spline time.
        if (RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.DRIFT)
        {
            progressTime = _playerAiDriver.CurrentSplineTime;
        }
        else
        {
            progressTime = _playerAiDriver.ActualMainSplineTime;
        }
        
        // The int cast truncates before clamping. With progressTime 45 and FinishSplineTime 90 the
        // label reads 50. A value of 99.9 shows 99 until the finish is actually reached.
        int newProgress = Mathf.Clamp((int)(100.0f * (progressTime /  RaceManager.Instance.FinishSplineTime)), 0, 100);

        // The label text is rebuilt only when the whole-number percent changes, not on every
        // frame.
        if (newProgress != _lastProgress)
        {
            _progressLabel.text = newProgress.ToString();
            _lastProgress = newProgress;
        }
    }

    /// <summary>
    /// Simulates a pursuing car each frame from the player's engine speed and shows the gap as
    /// seconds. It detects a catch, drives the EMP panel, and eases the opponent icon toward the
    /// player's lane.
    /// </summary>
    private void UpdateBeChasedUI()
    {
        if (_playerCarEngine == null || _playerController == null || RaceManager.Instance.CameraManager == null || _playerAiDriver == null)
        {
            return;
        }

        // Before the start and after the finish, the icon returns to its original position and the
        // gap resets to ChaseCarStartingDistance. The next chase therefore begins from the
        // configured distance.
        if (RaceManager.Instance.RaceNotStarted == true || RaceManager.Instance.RaceState == RaceManager.RACE_STATE.FINISHED)
        {
            _opponentCarIcon.container.transform.position = _opponentCarIconOrigPos;
            {
                _playerController.ChaseCarDistance = _playerController.ChaseCarStartingDistance;
                return;
            }
        }
        // The gap only advances while the camera manager reports it is in control.
        if (RaceManager.Instance.CameraManager == null || !RaceManager.Instance.CameraManager.IsInControl)
        {
            return;
        }

        int currentChaseCarDistance = (int)_playerController.ChaseCarDistance;
        // The gap grows when the player is faster than the chaser and shrinks when slower. For
        // example, EngineSpeed 30, ChaseCarSpeed 25 and deltaTime 0.02 add 0.1 to
        // ChaseCarDistance.
        float differenceSpeed = _playerCarEngine.EngineSpeed - _playerController.ChaseCarSpeed;
        _playerController.ChaseCarDistance += Time.deltaTime * differenceSpeed;
        _playerController.ChaseCarDistanceTravelled += Time.deltaTime * _playerController.ChaseCarSpeed;
        // The stored distance may go negative. The displayed and tested distance is truncated and
        // floored at zero.
        int currentDistance = Mathf.Max((int)_playerController.ChaseCarDistance, 0);
        // The gap is expressed as seconds of chaser travel. A distance of 50 at ChaseCarSpeed 25
        // gives 2, shown as "+2.00" through the localized duration format.
        float seconds = currentDistance / _playerController.ChaseCarSpeed;

        _opponentCarDistanceLabel.text = "+" + Localizer.Format("ID_UI_DURATION_SECONDS_SHORT", new object[] { seconds.ToString("0.00") });

        // The catch test, the icon pulse and the EMP panel are skipped for the excluded race type.
        // The lane-following icon movement below runs in every case.
        if (RaceManager.Instance.RaceData.RaceType != RaceDB.RACE_TYPE.STATHAM)
        {
            // A clamped gap of zero counts as caught, and any running HUD flicker is stopped.
            if (currentDistance == 0)
            {
                RaceManager.Instance.OnBeChasedCaught();
                ToggleHUDFlicker(false);
            }
            else
            {
                // Chase car circle flickering
                float angle = Time.realtimeSinceStartup * _policePulseSpeed;
                float ratio = angle % 1.0f; // The 4 phases of colour-lerping
                Color circleColor = new Color();
                if (ratio < 0.25f) { circleColor = Color.Lerp(new Color(1.0f, 1.0f, 1.0f, 1.0f), new Color(1.0f, 0.0f, 0.0f, 1.0f), ratio / 0.25f); }
                else if (ratio < 0.50f) { circleColor = Color.Lerp(new Color(1.0f, 0.0f, 0.0f, 1.0f), new Color(1.0f, 1.0f, 1.0f, 1.0f), (ratio - 0.25f) / 0.25f); }
                else if (ratio < 0.75f) { circleColor = Color.Lerp(new Color(1.0f, 1.0f, 1.0f, 1.0f), new Color(0.0f, 0.0f, 1.0f, 1.0f), (ratio - 0.50f) / 0.25f); }
                else if (ratio < 1.00f) { circleColor = Color.Lerp(new Color(0.0f, 0.0f, 1.0f, 1.0f), new Color(1.0f, 1.0f, 1.0f, 1.0f), (ratio - 0.75f) / 0.25f); }
                _opponentCarCircle.color = circleColor;
                _opponentCarTriangle.color = circleColor;
            }

            // Only show the EMP effect if the chopper is active at the moment
            if (PoliceChopper.Instance != null)
            {
                // The EMP panel is hidden when the chopper is inactive or outside its section,
                // unless steering is already locked. A lock therefore stays visible after the
                // chopper leaves.
                bool chopperInactive = PoliceChopper.Instance.CurrentChopperPath == PoliceChopper.ChopperPath.INACTIVE || !PoliceChopper.Instance.InChopperSection;
                if (chopperInactive && _playerAiDriver.SteeringLocked == false) // UNLESS THE PLAYER HAS ACTUALLY BEEN EMP'd
                {
                    SetPanelUpdating(ref _centerPanelManager, CENTER_PANEL.BE_CHASED_EMP, false);
                    _centerPanel.singleFrameUpdate = true;
                    // Hiding is done by moving the panel far below the view rather than
                    // deactivating it.
                    _beChasedEMP.container.transform.localPosition = new Vector3(0.0f, -1000.0f, 0.0f);
                    ToggleHUDFlicker(false);
                }
                else
                {
                    SetPanelUpdating(ref _centerPanelManager, CENTER_PANEL.BE_CHASED_EMP, true);
                    _beChasedEMP.container.transform.localPosition = Vector3.zero;
                    if (RaceManager.Instance.LocalAiDriver != null && RaceManager.Instance.LocalAiDriver.SteeringLocked)
                    {
                        // While locked, the fill tracks EMPTimer against the lock duration. The
                        // fill slides left as it fills: x = 200 - 200 * percent, so 0.25 gives x =
                        // 150.
                        float empPercent = PoliceChopper.Instance.EMPTimer / GameplayTuning.Instance.GETAWAY_CHOPPER_EMP_LOCK_TIME;

                        _beChasedEMPFill.fillAmount = empPercent;
                        _beChasedEMPFill.transform.localPosition = new Vector3(200 - 200 * empPercent, -206.0f, 0.0f);
                        _beChasedEMPFill.color = Color.red;
                        _beChasedEMPLabel.text = "STEERING LOCKED";

                        // HUD flicker starts only in the locked state. The lock-on warning below
                        // leaves it as it is.
                        ToggleHUDFlicker(true);
                    }
                    else
                    {
                        _beChasedEMPFill.color = Color.white;
                        // Before the lock, the same fill and position formula runs against the
                        // time until lock, in white.
                        float empPercent = PoliceChopper.Instance.EMPTimer / GameplayTuning.Instance.GETAWAY_CHOPPER_TIME_UNTIL_LOCK;

                        _beChasedEMPFill.fillAmount = empPercent;
                        _beChasedEMPFill.transform.localPosition = new Vector3(200 - 200 * empPercent, -206.0f, 0.0f);
                        _beChasedEMPLabel.text = "EMP LOCKING ON - USE NITROUS TO EVADE";
                    }
                }
            }
        }
        
        

        float steerAngle = _playerCarEngine.TurnAngle;

        // Move the opponent car icon left/center/right
        float newX;
        // Lanes 0, 1 and 2 map to x targets 129, 43 and -43; any other lane maps to -129. Lerp
        // with t = deltaTime * 2 eases toward the target. For example, from x 0 toward 129 at
        // deltaTime 0.02, t is 0.04 and the new x is 5.16.
        int currentLane = _playerAiDriver.CurrentLane;
        if (currentLane == 0)
            newX = Mathf.Lerp(_opponentCarIcon.container.transform.localPosition.x, 129, Time.deltaTime * 2.0f);
        else if (currentLane == 1)
            newX = Mathf.Lerp(_opponentCarIcon.container.transform.localPosition.x, 43, Time.deltaTime * 2.0f);
        else if (currentLane == 2)
            newX = Mathf.Lerp(_opponentCarIcon.container.transform.localPosition.x, -43, Time.deltaTime * 2.0f);
        else
            newX = Mathf.Lerp(_opponentCarIcon.container.transform.localPosition.x, -129, Time.deltaTime * 2.0f);

        // y eases toward 16 at a faster rate, so after the reset above the icon slides back into
        // its row. Mathf.Lerp clamps t, so a long frame snaps straight to the target.
        _opponentCarIcon.container.transform.localPosition = new Vector3(newX, Mathf.Lerp(_opponentCarIcon.container.transform.localPosition.y, 16.0f, Time.deltaTime * 5.0f), _opponentCarIcon.container.transform.localPosition.z);
    }

    private bool _flickerHUD = false;
    /// <summary>
    /// Tracks whether the FlickerHUD coroutine is running, so ToggleHUDFlicker starts or stops it
    /// only on a real transition.
    /// </summary>
    private bool _hudFlickering = false;

    /// <summary>
    /// Starts or stops the random HUD blinking. On devices flagged slow, this returns before any
    /// change.
    /// </summary>
    private void ToggleHUDFlicker(bool enable)
    {
        if (PerformanceManager.Instance.SlowDevice == true)
        {
            return;
        }

        if (_hudFlickering == true && enable == false)
        {
            _hudFlickering = false;
            // StopCoroutine by name matches the StartCoroutine by name below, because Unity stops
            // only string-started coroutines this way.
            StopCoroutine("FlickerHUD");
            // The coroutine may be stopped mid-blink while the HUD is hidden, so visibility is
            // restored explicitly.
            ShowHUD(true);
        }
        else if (_hudFlickering == false && enable == true)
        {
            _hudFlickering = true;
            StartCoroutine("FlickerHUD");
        }
    }

    /// <summary>
    /// Loops until stopped from outside. Each pass waits a random 0.03 to 0.1 seconds, accumulated
    /// from deltaTime at the end of each frame, then toggles HUD visibility.
    /// </summary>
    private IEnumerator FlickerHUD()
    {
        _flickerHUD = true;
        bool showHUD = true;

        while (true)
        {
            float timer = 0.0f;
            float flickerTime = Random.Range(0.03f, 0.1f);

            while (timer < flickerTime)
            {
                timer += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            if (showHUD == true)
            {
                showHUD = false;
                ShowHUD(showHUD);
            }
            else
            {
                showHUD = true;
                ShowHUD(showHUD);
            }
        }
    }

    /// <summary>
    /// Shows either the player's place or, in street-to-getaway races, a completion percent in the
    /// same two labels.
    /// </summary>
    private void UpdatePosition()
    {
        if(_initialized == false || _playerAiDriver == null)
        {
            return;
        }

        // Street-to-getaway races reuse the position widget as a percent readout. _lastPosition then holds the
        // percent, not a place.
        if(RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.STREET_TO_GETAWAY)
        {
            // The suffix is assigned only when it differs, so the label is not touched every
            // frame.
            if(_positionSuffixLabel.text != "%")
            {
                _positionSuffixLabel.text = "%";
            }

            float progress = 0.0f;
            // A FinishSplineTime of zero skips the update entirely, which avoids dividing by zero.
            // For example, ActualSplineTime 30 of 120 gives 25.
            if (RaceManager.Instance.FinishSplineTime != 0.0f)
            {
                progress = (_playerAiDriver.ActualSplineTime / RaceManager.Instance.FinishSplineTime) * 100.0f;
                if(_lastPosition != (int)progress)
                {
                    _positionNumberLabel.text = ((int)progress).ToString();
                }
                _lastPosition = (int)progress;
            }
        }
        else
        {
            // Only two places exist: 1 when PlayerVsOpponentStatus reports the player ahead, 2 in
            // every other status.
            if(RaceManager.Instance.PlayerVsOpponentStatus == RaceManager.PLAYER_VS_OPPONENT_STATUS.PLAYER_AHEAD)
            {
                if (_lastPosition != 1)
                {
                    _positionNumberLabel.text = "1";
                    _positionSuffixLabel.text = "ID_UI_HUD_POSITION_SUFFIX_1";
                    _lastPosition = 1;
                }
            }
            else
            {
                if (_lastPosition != 2)
                {
                    _positionNumberLabel.text = "2";
                    _positionSuffixLabel.text = "ID_UI_HUD_POSITION_SUFFIX_2";
                    _lastPosition = 2;
                }
            }
        }
    }

    /// <summary>
    /// Drift HUD update. Inside a corner it advances the circular meter according to
    /// _currentArrowState, then UpdateDriftArrows recomputes that state at the end. The meter
    /// therefore reacts to the state set by the previous call.
    /// </summary>
    private void UpdateDriftUI()
    {
        // Filling the circular feedback icon
        UpdateDriftFill();

        if (_inCorner)
        {
            // Don't continue filling the feedback meter after we've spun out
            if (_playerDriftAiDriver._currentDriftState == DriftAiDriver.DRIFT_STATE.SPINNING_OUT)
            {
                // A spin-out forces a red state, which sends this call to the default branch,
                // stopping the perfect animations and audio.
                _currentArrowState = DRIFT_ARROW_STATE.RIGHT_RED;
            }

            switch (_currentArrowState)
            {
                case HudUI.DRIFT_ARROW_STATE.LEFT_YELLOW:
                case HudUI.DRIFT_ARROW_STATE.NONE:   
                case HudUI.DRIFT_ARROW_STATE.RIGHT_YELLOW:
                    
                        // Progress gained since the last call inside a corner. It is divided by
                        // DRIFT_PERCENT_OF_CORNER_FOR_PERFECT, so one full tier takes that
                        // fraction of a corner.
                        float deltaProgress = _playerDriftAiDriver.CurrentCornerProgress - _lastCornerProgress;
                        
                        // Diminishingly fill the circular fill icon the further we are from the perfect-drift state
                        if (_currentArrowState == DRIFT_ARROW_STATE.NONE)
                        {
                            // A centered drift fills three times faster than a yellow one. With a
                            // tuning of 0.3 and a delta of 0.01, the fill gains 0.1 when centered
                            // but about 0.033 in yellow.
                            _driftFeedbackFillAmount += (deltaProgress * 3.0f) / GameplayTuning.Instance.DRIFT_PERCENT_OF_CORNER_FOR_PERFECT;
                            // Centered drifting also wobbles the icon on two independent sine
                            // offsets. The yellow branch snaps it back to its original position.
                            float timeOffset1 = Mathf.Sin(Time.time * _driftXFrequency) * _driftXAmplitude;
                            float timeOffset2 = Mathf.Sin(Time.time * _driftYFrequency) * _driftYAmplitude;
                            _circularFeedback.container.transform.localPosition = _circularFeedbackOriginalPosition + new Vector3(timeOffset1, timeOffset2, 0.0f);
                        }
                        else
                        {
                            _circularFeedback.container.transform.localPosition = _circularFeedbackOriginalPosition;
                            _driftFeedbackFillAmount += (deltaProgress * 1.0f) / GameplayTuning.Instance.DRIFT_PERCENT_OF_CORNER_FOR_PERFECT;
                        }

                    // Transition the icon to the next state
                    // GOOD ------> GREAT -----> PERFECT -----> PERFECT_END
                    if (_driftFeedbackFillAmount > 1.0f)
                    {
                        // Display the feedback corresponding to the previous state (e.g. display 'GREAT' when we go from GREAT --> PERFECT)
                        if (_driftQuality != DRIFT_QUALITY.PERFECT_END)
                            ShowDriftFeedbackAndAwardNOS(_driftQuality);

                        // Overflow carries its remainder into the next tier: GOOD to GREAT, then
                        // GREAT to PERFECT. PERFECT caps the fill at 1 and moves to PERFECT_END,
                        // which stays full. PERFECT_END shows no feedback, so no further label
                        // or nitrous is given.
                        switch (_driftQuality)
                        {
                            case DRIFT_QUALITY.GOOD:
                                _driftFeedbackFillAmount -= 1.0f;
                                _circularFeedbackFill.color = _driftGreatState;
                                _circularFeedbackFillGlow.color = _driftGreatState;
                                _circularFeedbackGlow.color = _driftGreatState;
                                _circularFeedbackFillTransition_IN.GetTrackWithName("Fill").EndColor = _driftGreatState;
                                _driftQuality = DRIFT_QUALITY.GREAT;
                                break;

                            case DRIFT_QUALITY.GREAT:
                                _driftFeedbackFillAmount -= 1.0f;
                                _circularFeedbackFill.color = _driftPerfectState;
                                _circularFeedbackFillGlow.color = _driftPerfectState;
                                _circularFeedbackGlow.color = _driftPerfectState;
                                _circularFeedbackFillTransition_IN.GetTrackWithName("Fill").EndColor = _driftPerfectState;
                                _driftQuality = DRIFT_QUALITY.PERFECT;
                                break;

                            case DRIFT_QUALITY.PERFECT:
                                _driftFeedbackFillAmount = 1.0f;
                                _driftQuality = DRIFT_QUALITY.PERFECT_END;
                                UpdateCircularFeedbackAudio(false, 0.0f);
                                break;

                            case DRIFT_QUALITY.PERFECT_END:
                                _driftFeedbackFillAmount = 1.0f;
                                break;
                        }
                    }
                    
                    // Start the PERFECT animations
                    if (_inDriftPerfect == false)
                    {
                        _inDriftPerfect = true;
                        _driftFlame_OUT.Pause();
                        _driftFlame_IN.Play();
                        _circularFeedbackFillTransition_OUT.Pause();
                        _circularFeedbackFillTransition_IN.Play();
                    }

                    // Check to update the audio
                    if (_circularFeedbackFill.fillAmount != _driftFeedbackFillAmount)
                    {
                        UpdateCircularFeedbackAudio(true, _driftFeedbackFillAmount, (int)_driftQuality);
                    }
                    else
                    {
                        UpdateCircularFeedbackAudio(false, 0.0f);
                    }

                    // Just checking.
                    _circularFeedbackFill.fillAmount = _driftFeedbackFillAmount;
                    _circularFeedbackFillGlow.fillAmount = _driftFeedbackFillAmount;
                    break;

                default:
                    // Stop the PERFECT animations
                    _inDriftPerfect = false;
                    _driftFlame_IN.Pause();
                    _driftFlame_OUT.Play();
                    _circularFeedbackFillTransition_IN.Pause();
                    _circularFeedbackFillTransition_OUT.Play();
                    UpdateCircularFeedbackAudio(false, 0.0f);
                    break;
            }

            // Stored after the switch so the next call's delta is measured from this frame's
            // progress.
            _lastCornerProgress = _playerDriftAiDriver.CurrentCornerProgress;
        }

        // Runs every call, in or out of a corner, so the arrows fall back to NONE once the corner
        // ends.
        UpdateDriftArrows();
    }

    /// <summary>
    /// Changes the hint only when the state differs. NONE turns looping off on both sides, so a
    /// playing hint finishes its current pass. LEFT or RIGHT loops one side and leaves the other as
    /// it was.
    /// </summary>
    public void SetDriftHint(DRIFT_HINT_STATE state)
    {
        if (_currentDriftHintState != state)
        {
            _currentDriftHintState = state;
            switch (state)
            {
                case DRIFT_HINT_STATE.NONE:
                    _driftHintLeft.IsLooping = false;
                    _driftHintRight.IsLooping = false;
                    break;

                case DRIFT_HINT_STATE.LEFT:
                    _driftHintLeft.IsLooping = true;
                    _driftHintLeft.Play(null, false);
                    break;

                case DRIFT_HINT_STATE.RIGHT:
                    _driftHintRight.IsLooping = true;
                    _driftHintRight.Play(null, false);
                    break;
            }
        }
    }

    /// <summary>
    /// Positions the drift balance meter according to the style chosen in DebugSettings. Only the
    /// ANGLE and OFFSET styles leave the meter container at full scale.
    /// </summary>
    private void UpdateDriftFill()
    {
        if (_playerDriftAiDriver == null)
        {
            return;
        }

        #region Finger Arc

        // With the finger arc enabled, the arc fill is zeroed for style NONE and given a small
        // 0.05 fill for STEER_ANGLE. Each change happens only when the fill is not already in that
        // state.
        if ((bool)DebugSettings.DriftShowFingerArc)
        {
            // If the drift meter is 'off', make the finger arc visible
            if (DebugSettings.DriftMeterStyle == DebugSettings.DRIFT_BALANCE_METER_STYLE.NONE && _driftSteeringWheelFill.fillAmount > 0.0f)
            {
                _driftSteeringWheelFill.fillAmount = 0.0f;
            }
            else if (DebugSettings.DriftMeterStyle == DebugSettings.DRIFT_BALANCE_METER_STYLE.STEER_ANGLE && _driftSteeringWheelFill.fillAmount == 0.0f)
            {
                _driftSteeringWheelFill.fillAmount = 0.05f;
            }
        }

        #endregion

        float driftAngle;
        Vector3 pointerLocalPosition;
        float targetDriftAngle;
        float perfectAngleThreshold;
        float driftOffsetAngle;

        switch (DebugSettings.DriftMeterStyle)
        {
            case DebugSettings.DRIFT_BALANCE_METER_STYLE.ANGLE:

                #region Driftmeter Pointer Updating

                driftAngle = _playerDriftAiDriver.DriftAngle;
                // Pointer x = (int)(8 + DriftAngle / MAXIMUM_DRIFT_ANGLE * 246), eased at
                // deltaTime * 4. With an angle of 30 and a maximum of 60, x is 131.
                pointerLocalPosition = new Vector3((int)(8.0f + (driftAngle / GameplayTuning.Instance.MAXIMUM_DRIFT_ANGLE) * 246.0f), _driftBalanceMeterPointer.transform.localPosition.y, _driftBalanceMeterPointer.transform.localPosition.z);
                _driftBalanceMeterPointer.transform.localPosition = Vector3.Lerp(_driftBalanceMeterPointer.transform.localPosition, pointerLocalPosition, Time.deltaTime * 4.0f);

                #endregion

                #region Driftmeter Target and Perfect Zone Updating

                targetDriftAngle = _playerDriftAiDriver.TargetDriftAngle;
                perfectAngleThreshold = _playerDriftAiDriver.DriftPerfectAngleThreshold;
                // The perfect zone is centered on the same scale at DesiredAngle. Its width is
                // threshold * 2 / 90 * 492, so a threshold of 9 gives 98.
                _driftBalanceMeterFill.transform.localPosition = new Vector3((int)(8.0f + (_playerDriftAiDriver.DesiredAngle / GameplayTuning.Instance.MAXIMUM_DRIFT_ANGLE) * 246.0f), _driftBalanceMeterFill.transform.localPosition.y, _driftBalanceMeterFill.transform.localPosition.z);
                _driftBalanceMeterFill.SetDimensions((int)(((_playerDriftAiDriver.DriftPerfectAngleThreshold * 2) / 90.0f) * 492.0f), _driftBalanceMeterFill.height);
                #endregion

                _driftBalanceMeter.container.transform.localScale = Vector3.one;
                break;

            case DebugSettings.DRIFT_BALANCE_METER_STYLE.OFFSET:
                #region Driftmeter Pointer Updating

                // The offset style maps XOffset onto the same scale against
                // DRIFT_MAXIMUM_X_OFFSET. The zone is anchored at x 8 with a width proportional to
                // DRIFT_X_OFFSET_FOR_PERFECT.
                driftOffsetAngle = (int)(8.0f + ((_playerDriftAiDriver.XOffset / GameplayTuning.Instance.DRIFT_MAXIMUM_X_OFFSET) * 246.0f));
                pointerLocalPosition = new Vector3(driftOffsetAngle, _driftBalanceMeterPointer.transform.localPosition.y, _driftBalanceMeterPointer.transform.localPosition.z);
                _driftBalanceMeterPointer.transform.localPosition = Vector3.Lerp(_driftBalanceMeterPointer.transform.localPosition, pointerLocalPosition, Time.deltaTime * 4.0f);

                #endregion

                #region Driftmeter Target and Perfect Zone Updating

                _driftBalanceMeterFill.transform.localPosition = new Vector3(8.0f, _driftBalanceMeterFill.transform.localPosition.y, _driftBalanceMeterFill.transform.localPosition.z);
                _driftBalanceMeterFill.SetDimensions((int)((GameplayTuning.Instance.DRIFT_X_OFFSET_FOR_PERFECT / GameplayTuning.Instance.DRIFT_MAXIMUM_X_OFFSET) * 492.0f), _driftBalanceMeterFill.height);

                #endregion

                _driftBalanceMeter.container.transform.localScale = Vector3.one;
                break;

            case DebugSettings.DRIFT_BALANCE_METER_STYLE.STEER_ANGLE:
                if ((bool)DebugSettings.DriftShowFingerArc)
                {
                    _driftBalanceMeter.container.transform.localScale = Vector3.one;

                    #region Finger Arc

                    float steeringWheelAngle = -_playerDriftAiDriver.DesiredAngle;
                    // Wheel angle = -DesiredAngle + XOffset / max * 180, clamped to ±90, then
                    // drawn with a 9-degree offset. For example, DesiredAngle 20 and an offset of
                    // half the maximum give 70, drawn at 79.
                    steeringWheelAngle += (_playerDriftAiDriver.XOffset / GameplayTuning.Instance.DRIFT_MAXIMUM_X_OFFSET) * 2.0f * 90.0f;
                    steeringWheelAngle = Mathf.Clamp(steeringWheelAngle, -90.0f, 90.0f);
                    _driftSteeringWheelFill.transform.eulerAngles = new Vector3(0.0f, 0.0f, steeringWheelAngle + 9.0f);

                    #endregion
                }
                // The container ends at zero scale in this style whether or not the arc was drawn.
                _driftBalanceMeter.container.transform.localScale = Vector3.zero;
                break;

            case DebugSettings.DRIFT_BALANCE_METER_STYLE.NONE:   
                _driftBalanceMeter.container.transform.localScale = Vector3.zero;
                break;
        }
    }

    /// <summary>
    /// Plays the tier sound and sets the tier's label key, then chains two animations: the label
    /// comes in, then moves out toward the nitrous gauge. Nitrous is added only when the second
    /// animation completes. Tiers other than GOOD, GREAT and PERFECT get no sound or label.
    /// </summary>
    private void ShowDriftFeedbackAndAwardNOS(DRIFT_QUALITY quality)
    {
        // Play UI effects before we loot
        switch (quality)
        {
            case DRIFT_QUALITY.GOOD:
                UIAudioManager.Instance.PlayAudio("ff7_ui_nitrous_full_lvl_1", AudioEmitter.PlayMode.kLocal);
                _circularFeedbackLabel.text = "ID_UI_HUD_GENERIC_GOOD";
                break;

            case DRIFT_QUALITY.GREAT:
                UIAudioManager.Instance.PlayAudio("ff7_ui_nitrous_full_lvl_2", AudioEmitter.PlayMode.kLocal);
                _circularFeedbackLabel.text = "ID_UI_HUD_GENERIC_GREAT";
                break;

            case DRIFT_QUALITY.PERFECT:
                UIAudioManager.Instance.PlayAudio("ff7_ui_nitrous_full_lvl_3", AudioEmitter.PlayMode.kLocal);
                _circularFeedbackLabel.text = "ID_UI_HUD_GENERIC_PERFECT";
                break;
        }
        // If an earlier label is still flying to the gauge, it is jumped to its end so the new
        // label can start.
        if (_circularFeedbackLabel_OUT_TO_NOS.IsPlaying)
            _circularFeedbackLabel_OUT_TO_NOS.JumpToEnd();
        _circularFeedbackLabel_IN.Play(SafeAction.Wrap(this, () =>
        {
            SetPanelUpdating(ref _centerPanelManager, CENTER_PANEL.DRIFT_CIRCULAR_LABEL, true);
            _circularFeedbackLabel_OUT_TO_NOS.Play(SafeAction.Wrap(this, () =>
            {
                // If the corner has ended, the label panel stops updating. Otherwise it stays
                // updating for the next tier.
                if (_inCorner == false)
                {
                    SetPanelUpdating(ref _centerPanelManager, CENTER_PANEL.DRIFT_CIRCULAR_LABEL, false);
                }
                SetPanelUpdating(ref _topCenterPanelManager, TOP_CENTER_PANELS.NOS, false);
                LootDriftNitrous(quality);
            }));
        }));
        
    }

    /// <summary>
    /// Adds nitrous as NosRefill times the tier's tuning factor. For example, a NosRefill of 100
    /// with a factor of 0.2 adds 20 to AvailableNOS. PERFECT uses the faster fill sound.
    /// </summary>
    private void LootDriftNitrous(DRIFT_QUALITY quality)
    {
        // Quick null error
        if (_playerCarEngine == null ||
            _playerCarEngine.CarNOS == null)
        {
            return;
        }

        // Loot the player's nitrous gauge
        switch (quality)
        {
            case DRIFT_QUALITY.GOOD:
                float good = _playerCarEngine.CarNOS.NosRefill * GameplayTuning.Instance.NITROUS_ADDITION_DRIFT_GOOD;
                _playerCarEngine.CarNOS.AvailableNOS += good;
                UIAudioManager.Instance.PlayAudio("ff7_ui_nitrous_fill_slow", AudioEmitter.PlayMode.kWorld);
                break;

            case DRIFT_QUALITY.GREAT:
                float great = _playerCarEngine.CarNOS.NosRefill * GameplayTuning.Instance.NITROUS_ADDITION_DRIFT_GREAT;
                _playerCarEngine.CarNOS.AvailableNOS += great;
                UIAudioManager.Instance.PlayAudio("ff7_ui_nitrous_fill_slow", AudioEmitter.PlayMode.kWorld);
                break;

            case DRIFT_QUALITY.PERFECT:
                float perfect = _playerCarEngine.CarNOS.NosRefill * GameplayTuning.Instance.NITROUS_ADDITION_DRIFT_PERFECT;
                _playerCarEngine.CarNOS.AvailableNOS += perfect;
                UIAudioManager.Instance.PlayAudio("ff7_ui_nitrous_fill_fast", AudioEmitter.PlayMode.kWorld);
                break;
        }
    }

    /// <summary>
    /// Classifies the lateral offset into three bands. Below DRIFT_X_OFFSET_FOR_PERFECT the state
    /// is NONE. Up to halfway from there to the maximum it is yellow, and beyond that red. With a
    /// perfect value of 1 and a maximum of 5, |x| = 2 is yellow and |x| = 4 is red. A negative
    /// offset selects the RIGHT arrows.
    /// </summary>
    private void UpdateDriftArrows()
    {
        // Determine what state we should be in
        float deltaOffsetAbsolute = Mathf.Abs(_playerDriftAiDriver.XOffset);
        float offset = Mathf.Sign(_playerDriftAiDriver.XOffset);
        Color col = Color.clear;
        DRIFT_ARROW_STATE newState = DRIFT_ARROW_STATE.NONE;

        // Outside a corner or while spinning out, the state stays NONE.
        if (_inCorner && _playerDriftAiDriver._currentDriftState != DriftAiDriver.DRIFT_STATE.SPINNING_OUT)
        {
            if (deltaOffsetAbsolute < GameplayTuning.Instance.DRIFT_X_OFFSET_FOR_PERFECT)
            {
                // If we're driving straight:
                newState = DRIFT_ARROW_STATE.NONE;
            }
            else if (deltaOffsetAbsolute < ((GameplayTuning.Instance.DRIFT_MAXIMUM_X_OFFSET - GameplayTuning.Instance.DRIFT_X_OFFSET_FOR_PERFECT) * 0.5f) + GameplayTuning.Instance.DRIFT_X_OFFSET_FOR_PERFECT)
            {
                // If we're drifting off too far, but we can still swing back into position:
                newState = offset < 0.0f ? DRIFT_ARROW_STATE.RIGHT_YELLOW : DRIFT_ARROW_STATE.LEFT_YELLOW;
            }
            else
            {
                // If we're near to spinning out:
                newState = offset < 0.0f ? DRIFT_ARROW_STATE.RIGHT_RED : DRIFT_ARROW_STATE.LEFT_RED;
            }
        }

        bool isChangingArrowState = false;

        // Arrow animations fire only on a state change, not every frame.
        if (_currentArrowState != newState)
        {
            // Fire off animations.
            _currentArrowState = newState;
            isChangingArrowState = true;
            switch (_currentArrowState)
            {
                case DRIFT_ARROW_STATE.NONE:
                    // Green, no arrows
                    col = Color.green;
                    _driftArrowLeft_OUT.Play();
                    _driftArrowRight_OUT.Play();
                    break;

                case DRIFT_ARROW_STATE.LEFT_YELLOW:
                    // Yellow, left
                    col = _driftYellowMain;
                    _driftArrowLeft.color = _driftYellowMain;
                    _driftArrowLeftGlow.color = _driftYellowGlow;
                    _driftArrowLeft_IN.Play();
                    _driftArrowRight_OUT.Play();
                    break;

                case DRIFT_ARROW_STATE.LEFT_RED:
                    // Red, left
                    col = _driftRedMain;
                    _driftArrowLeft.color = _driftRedMain;
                    _driftArrowLeftGlow.color = _driftRedGlow;
                    _driftArrowLeft_IN.Play();
                    _driftArrowRight_OUT.Play();
                    break;

                case DRIFT_ARROW_STATE.RIGHT_YELLOW:
                    // Yellow, right
                    col = _driftYellowMain;
                    _driftArrowRight.color = _driftYellowMain;
                    _driftArrowRightGlow.color = _driftYellowGlow;
                    _driftArrowLeft_OUT.Play();
                    _driftArrowRight_IN.Play();
                    break;

                case DRIFT_ARROW_STATE.RIGHT_RED:
                    // Red, right
                    col = _driftRedMain;
                    _driftArrowRight.color = _driftRedMain;
                    _driftArrowRightGlow.color = _driftRedGlow;
                    _driftArrowLeft_OUT.Play();
                    _driftArrowRight_IN.Play();
                    break;
            }
        }

        // Track renderers are retinted only on a state change too, and only if
        // GetDriftArrowRenderers found any.
        if (isChangingArrowState == false)
            return;

        if (_driftArrowRenderers == null)
            return;

        if (_driftArrowRenderers.Count == 0)
            return;

        if (RaceManager.Instance.RaceState == RaceManager.RACE_STATE.FINISHED || RaceManager.Instance.RaceState == RaceManager.RACE_STATE.NOT_STARTED)
        {
            if (_driftArrowRenderers != null && _driftArrowRenderers.Count > 0 && _driftArrowRenderers[0] != null)
            {
                // On finish or before the start, all arrows are cleared, but only if the first one is not
                // already clear.
                if (_driftArrowRenderers[0].material.GetColor("_TintColor") != Color.clear)
                {
                    for (int i = 0; i < _driftArrowRenderers.Count; i++)
                    {
                        _driftArrowRenderers[i].material.SetColor("_TintColor", Color.clear);
                    }
                }
            }
        }
        else
        {
            for (int i = 0; i < _driftArrowRenderers.Count; i++)
            {
                // Tints at half the state colour with alpha 0.5. Green, for NONE, becomes (0, 0.5,
                // 0, 0.5), the same tint GetDriftArrowRenderers applies initially.
                _driftArrowRenderers[i].material.SetColor("_TintColor", new Color(col.r * 0.5f, col.g * 0.5f, col.b * 0.5f, 0.5f));
            }
        }
    }

    /// <summary>
    /// Collects every renderer under the merged track object whose name contains the sign
    /// substring, and gives each the initial green tint. Found renderers are appended to
    /// _driftArrowRenderers.
    /// </summary>
    private void GetDriftArrowRenderers()
    {
        var trackGo = GameObject.Find("z_track_variant");                    
        var mergedGo = Util.GetObjectExactMatch(trackGo, "z_merged");        
        for (int i = 0; i < mergedGo.transform.childCount; i++)              
        {                                                                            
            bool bRevert = false;                            
            Transform segmentTrans = mergedGo.transform.GetChild(i);                  
            // NOTE: The segment has to be active otherwise searching children of segment won't work                      
            if (segmentTrans.gameObject.activeSelf == false)                                     
            {                                        
                // Remembers that this segment was inactive so it can be deactivated again once its
                // renderers are collected.
                bRevert = true;                        
                NGUITools.SetActive(segmentTrans.gameObject, true);                  
            }                              
            // Renderer.material gives each renderer its own material instance, so the tints set
            // here and in UpdateDriftArrows do not touch the shared asset.
            var driftArrowMeshRenderers = segmentTrans.GetComponentsInChildren<Renderer>();      
            foreach (var mr in driftArrowMeshRenderers)                
            {                                    
                if (mr.name.Contains("prop_warningsign_white"))            
                {                                                
                    _driftArrowRenderers.Add(mr);                  
                    mr.material.SetColor("_TintColor", new Color(0, 0.5f, 0, 0.5f));
                }                              
            }
            if (bRevert)                              
            {                                        
                NGUITools.SetActive(segmentTrans.gameObject, false);                                      
            }                                                        
        }
    }

    /// <summary>
    /// Pitch = starting pitch + level * raise per level + fill * addition per circle. For example,
    /// a start of 1, a raise of 0.1, level 2, an addition of 0.2 and a fill of 0.5 give 1.3. The
    /// event starts only if not already playing and stops only if playing, so repeated calls just
    /// adjust pitch.
    /// </summary>
    private void UpdateCircularFeedbackAudio(bool play, float pitch = 0.0f, int level = 0)
    {
        if (play == true)
        {
            float p = AudioTuning.Instance.FEEDBACK_CIRCLE_STARTING_PITCH + ((float)level * AudioTuning.Instance.FEEDBACK_CIRCLE_PITCH_RAISE_PER_LEVEL) + (pitch * AudioTuning.Instance.FEEDBACK_CIRCLE_PITCH_ADDITION_PER_CIRCLE);
            _circularFeedbackEmitter.SetPitchScalar(p);
            if (_circularFeedbackEmitter.GetIsPlaying(_circularFeedbackEvent) == false)
            {
                _circularFeedbackEmitter.Play(_circularFeedbackEvent);
            }
        }
        else
        {
            if (_circularFeedbackEmitter.GetIsPlaying(_circularFeedbackEvent) == true)
            {
                _circularFeedbackEmitter.Stop();
            }
        }
    }

    public void UpdateHealthBarFill(float percentFill)
    {
        // Returns without change when the fill is effectively unchanged, so the colour and timer
        // below update only on a real change.
        if (Mathf.Abs(percentFill - _healthBarFill.fillAmount) < float.Epsilon)
        {
            return;
        }
            
        // Change the color of the health bar depending on percentage
        if (percentFill < 0.25f)
        {
            _updateHealthBarTargetColor = _healthBarRed;
        }
        else if (percentFill < 0.5f)
        {
            _updateHealthBarTargetColor = Color.Lerp(_healthBarRed, _healthBarYellow, (percentFill - 0.25f) * 4f);
        }
        else if (percentFill < 0.75f)
        {
            _updateHealthBarTargetColor = _healthBarYellow;
        }
        else
        {
            _updateHealthBarTargetColor = Color.Lerp(_healthBarYellow, _healthBarGreen, (percentFill - 0.75f) * 4f);
        }
            
        // The collision timer resets to zero on every real change of fill.
        _collisionTimer = 0;
        _healthBarFill.color = _updateHealthBarTargetColor;
        _healthBarFill.fillAmount = percentFill;
    }
}
