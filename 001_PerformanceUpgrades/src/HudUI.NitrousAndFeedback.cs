/*
 * Runs the race HUD's nitrous bars, the shift and launch inputs, the text prompts and the circular
 * skill-feedback meter. SetNOSMask reads the car's AvailableNOS and eases a base bar (0 to 1) and
 * an overcharge bar (above 1) toward it by a Time.deltaTime step on each call. Shift-up and launch
 * touches grade timing against the perfect shift RPM or the countdown, update stats, show prompts
 * and queue Feedback entries through SetFeedback. UpdateFeedback is a state machine that works
 * through _feedbackList from the front, filling the circular meter and turning each full turn into
 * added NOS. Each animation marks its panel slot as updating through SetPanelUpdating before it
 * plays and clears the flag in its completion callback.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

using HudObject = HudUI.HudObject;

public partial class HudUI : Window
{
    #region Calculations
    /// <summary>
    /// Keeps the bars in step with the car's NOS and flips the left nitrous icon between its full
    /// and faded tweens. It does nothing without an engine, NOS component or fill sprite, or once
    /// the race has finished, which leaves the bars frozen at their last width.
    /// </summary>
    public void SetNOSMask()
    {
        if (_playerCarEngine == null || _playerCarEngine.CarNOS == null || _nitrous_fillSprite == null)
        {
            return;
        }

        if (RaceManager.Instance.RaceState == RaceManager.RACE_STATE.FINISHED)
        {
            return;
        }

        _nosFillTargetAmount = _playerCarEngine.CarNOS.AvailableNOS;

        SetNOSBarFill(_nosFillTargetAmount);

        // The switch acts only when availability changes state, so calling this repeatedly does
        // not restart a tween that is already running. The icon counts as unavailable when nitrous
        // is disabled, the tank is empty, or NOS is burning.
        switch (_nitrous_Top_State)
        {
            case NITROUS_STATE.ENABLED:
                if (_nitrousDisabled || _nosFillTargetAmount == 0 || _playerCarEngine.CarNOS.UsingNOS)
                {
                    _nitrous_Top_State = NITROUS_STATE.DISABLED;
                    // The opposite tween is paused before the new one plays so the two never fight
                    // over the icon, and bottom-left slot 1 stays flagged as updating until the
                    // new tween's callback clears it.
                    _nitrousLeft_To_FULL.Pause();
                    SetPanelUpdating(ref _bottomLeftPanelManager, 1, true);
                    _nitrousLeft_To_FADE.Play(EB.SafeAction.Wrap(this, () =>
                    {
                        SetPanelUpdating(ref _bottomLeftPanelManager, 1, false);
                    }), false);
                }
                break;
            case NITROUS_STATE.DISABLED:
                if (!_nitrousDisabled && _nosFillTargetAmount > 0 && !_playerCarEngine.CarNOS.UsingNOS)
                {
                    _nitrous_Top_State = NITROUS_STATE.ENABLED;
                    _nitrousLeft_To_FADE.Pause();
                    SetPanelUpdating(ref _bottomLeftPanelManager, 1, true);
                    _nitrousLeft_To_FULL.Play(EB.SafeAction.Wrap(this, () =>
                    {
                        SetPanelUpdating(ref _bottomLeftPanelManager, 1, false);
                    }), false);
                }
                break;
        }
    }

    /// <summary>
    /// Splits one NOS amount across the two bars: 0 to 1 drives the base bar alone, and anything
    /// above 1 fills the base bar and sends the full amount on for overcharge scaling. For example,
    /// 1.5 gives a full base bar plus an overcharge of 1.5, and 0 or a negative amount empties
    /// both. Nothing is resized while the HUD is hidden.
    /// </summary>
    public void SetNOSBarFill(float amount)
    {
        if (_hudIsHidden)
        {
            return;
        }

        if (amount > 1)
        {
            SetBaseNOSFill(1);
            SetOverchargeNOSFill(amount);
        }
        else if (amount > 0)
        {
            SetBaseNOSFill(amount);
            SetOverchargeNOSFill(0);
        }
        else
        {
            SetBaseNOSFill(0);
            SetOverchargeNOSFill(0);
        }
    }

    private void SetBaseNOSFill(float amount)
    {
        // The ratio of minimum to maximum width is the smallest fraction that can show above the
        // minimum. For example, with a minimum of 20 and a maximum of 200 the ratio is 0.1: an
        // amount of 0.05 stays at 20, and 0.5 gives 20 + 0.5 * 180 = 110.
        float increaseHeight = (float)_minNosFillWidth / (float)_maxNosFillWidth;

        amount = Mathf.Clamp01(amount);

        // Height to fill percentage
        int height = amount < increaseHeight ? _minNosFillWidth : (int)(_minNosFillWidth + (amount * (_maxNosFillWidth - _minNosFillWidth)));

        // The bar moves at _nosFillUpSpeed pixels per second, so it glides toward the target over
        // several calls rather than jumping.
        float movementAmount = Time.deltaTime * _nosFillUpSpeed;

        float animHeight = _nitrous_fillSprite.width;

        // Snapping when the gap is smaller than one step stops the bar from overshooting and
        // jittering around the target.
        if (Mathf.Abs(height - animHeight) < movementAmount)
        {
            animHeight = height;
        }
        else if (height > animHeight)
        {
            animHeight += movementAmount;
        }
        else if (height < animHeight)
        {
            animHeight -= movementAmount;
        }

        // Never lets the bar drop below its minimum width, even while it is animating down.
        animHeight = Mathf.Max(animHeight, _minNosFillWidth);

        _nitrous_fillSprite.SetDimensions((int)animHeight, _nitrous_fillSprite.height);

        // Animate nitro icon
        if (animHeight != _nosLastWidth)
        {
            SetPanelUpdating(ref _topCenterPanelManager, 2, true);

            if (_nosFillParticlesParent != null)
            {
                _nosFillParticlesParent.transform.localPosition = _nitrous_fillSprite.transform.localPosition + new Vector3(_nitrous_fillSprite.width - 3, 7, 0);
            }
            
            // Particle size follows the fill fraction over 0 to 0.7. For example, a width of 110
            // out of 200 gives 0.385.
            SetNOSParticleSize(false, 0.7f * _nitrous_fillSprite.width / _maxNosFillWidth, true, false);
            // Toggles the fill sprite's visibility around the minimum width, so a bar at its floor
            // stops drawing.
            if (animHeight == _minNosFillWidth && _nitrous_fillSprite.enabled)
            {
                _nitrous_fillSprite.enabled = false;
            }
            else if (!_nitrous_fillSprite.enabled)
            {
                _nitrous_fillSprite.enabled = true;
            }
        }
        else
        {
            SetPanelUpdating(ref _topCenterPanelManager, 2, false);
            SetNOSParticleSize(false, 0f, false, false);
        }
        _nosLastWidth = _nitrous_fillSprite.width;
    }

    /// <summary>
    /// Overcharge uses the range from 1 to MaximumNOS, mapped onto 0 to 1. For example, with
    /// MaximumNOS 2 an amount of 1.5 gives 0.5. Amounts of 1 or below clamp to 0, which holds the
    /// bar at its minimum width.
    /// </summary>
    private void SetOverchargeNOSFill(float amount)
    {
        if (_playerCarEngine == null || _playerCarEngine.CarNOS == null)
        {
            return;
        }

        float increaseHeight = (float)_minOverchargeFillWidth / (float)_maxOverchargeFillWidth;

        float overchargeAmount = Mathf.Clamp01((amount - 1) / (_playerCarEngine.CarNOS.MaximumNOS - 1));

        // Height to fill percentage
        int height = overchargeAmount < increaseHeight ? _minOverchargeFillWidth : (int)(_minOverchargeFillWidth + (overchargeAmount * (_maxOverchargeFillWidth - _minOverchargeFillWidth)));

        // Uses the same snap, step and floor easing as the base bar, with the overcharge widths
        // and its own last-width tracker.
        float movementAmount = Time.deltaTime * _nosFillUpSpeed;

        float animHeight = _overcharge_fillSprite.width;

        if (Mathf.Abs(height - animHeight) < movementAmount)
        {
            animHeight = height;
        }
        else if (animHeight < height)
        {
            animHeight += movementAmount;
        }
        else if (animHeight > height)
        {
            animHeight -= movementAmount;
        }

        animHeight = Mathf.Max(animHeight, _minOverchargeFillWidth);

        _overcharge_fillSprite.SetDimensions((int)animHeight, _overcharge_fillSprite.height);

        if (animHeight != _overChargeLastWidth)
        {
            SetPanelUpdating(ref _topCenterPanelManager, 3, true);

            if (_overchargeFillParticlesParent != null)
            {
                _overchargeFillParticlesParent.transform.localPosition = _overcharge_fillSprite.transform.localPosition + new Vector3(_overcharge_fillSprite.width - 3, 7, 0);
            }

            // Overcharge particles grow from 0.7 to 1.0, picking up where the base bar's 0 to 0.7
            // range ends, so the effect keeps growing past a full base bar.
            SetNOSParticleSize(true, 0.7f + 0.3f * _overcharge_fillSprite.width / _maxOverchargeFillWidth, true, false);
            if (animHeight == _minOverchargeFillWidth && _overcharge_fillSprite.enabled)
            {
                _overcharge_fillSprite.enabled = false;
            }
            else if (!_overcharge_fillSprite.enabled)
            {
                _overcharge_fillSprite.enabled = true;
            }
        }
        else
        {
            SetPanelUpdating(ref _topCenterPanelManager, 3, false);
            SetNOSParticleSize(true, 0f, false, false);
        }
        _overChargeLastWidth = _overcharge_fillSprite.width;
    }

    /// <summary>
    /// Sets the left icon to its glow sprite, then plays the fade or full tween using the same
    /// availability test as SetNOSMask. A value below float.Epsilon counts as an empty tank.
    /// </summary>
    public void OnNitrousLeftEnabled()
    {
        if (_playerCarEngine == null || _playerCarEngine.CarNOS == null)
        {
            return;
        }

        SetPanelUpdating(ref _bottomLeftPanelManager, 1, true);

        _nitrousIconLeft.spriteName = "NosIcon_Glow";

        if (_nitrousDisabled || _playerCarEngine.CarNOS.AvailableNOS < float.Epsilon || _playerCarEngine.CarNOS.UsingNOS)
        {
            // Nitrous StateButton already pressed OR 2nd press action already triggered
            _nitrousLeft_To_FADE.Play(EB.SafeAction.Wrap(this, () =>
            {
                SetPanelUpdating(ref _bottomLeftPanelManager, 1, false);
            }), false);
        }
        else
        {
            // 1st press available action
            _nitrousLeft_To_FULL.Play(EB.SafeAction.Wrap(this, () =>
            {
                SetPanelUpdating(ref _bottomLeftPanelManager, 1, false);
            }), false);
        }
    }

    /// <summary>
    /// Returns the right nitrous icon to its plain sprite and plays its OUT tween, holding
    /// bottom-right slot 2 flagged until the tween finishes.
    /// </summary>
    public void OnNitrousRightPressed()
    {
        SetPanelUpdating(ref _bottomRightPanelManager, 2, true);
        _nitrousIconRight.spriteName = "NosIcon";
        _nitrousRight_OUT.Play(EB.SafeAction.Wrap(this, () =>
        {
            SetPanelUpdating(ref _bottomRightPanelManager, 2, false);
        }), true);     
    }

    /// <summary>
    /// Puts the glow sprite on the right icon and plays its IN tween under the same slot 2 flag.
    /// </summary>
    public void OnNitrousRightEnabled()
    {
        SetPanelUpdating(ref _bottomRightPanelManager, 2, true);
        _nitrousIconRight.spriteName = "NosIcon_Glow";
        _nitrousRight_IN.Play(EB.SafeAction.Wrap(this, () =>
        {
            SetPanelUpdating(ref _bottomRightPanelManager, 2, false);
        }), true);
    }
    #endregion

    #region Button Overrides
    /// <summary>
    /// Clamps the displayed target to the range 0 to MaximumNOS, while the car's AvailableNOS
    /// receives the amount as passed in.
    /// </summary>
    private void SetNOSFill(float amount)
    {
        if (_playerCarEngine == null || _playerCarEngine.CarNOS == null)
        {
            return;
        }

        float nosAmountCapped = Mathf.Clamp(amount, 0, _playerCarEngine.CarNOS.MaximumNOS);
        _nosFillTargetAmount = nosAmountCapped;

        _playerCarEngine.CarNOS.AvailableNOS = amount;
    }

    /// <summary>
    /// Ignores the touch until the race has started and the car has launched, and while any
    /// required controller or driver reference is missing.
    /// </summary>
    public void OnShiftUpTouched()
    {
        if (_playerCarEngine == null || _playerCarEngine.CarTorque == null || _playerController == null  ||
            _playerLaunchController == null || !_raceStarted || !_playerLaunchController.Launched || _playerAiDriver == null)
        {
            return;
        }

        // Also ignores the touch in top gear, while the flywheel effect is active, or below a
        // tuning fraction of the perfect shift RPM. For example, with a perfect RPM of 6000 and a
        // fraction of 0.8, any shift below 4800 RPM is ignored.
        if (_playerCarEngine.Gear == _playerCarEngine.CarGear.GetTotalGears() || _playerCarEngine.FlywheelInEffect || _tachometer.DisplayedRPM < _playerCarEngine.PerfectShiftRPM * GameplayTuning.Instance.MINIMUM_SHIFT_UP_RPM_PERCENT)
        {
            return;
        }

        bool lateShift = false;

        // Grading and the actual ShiftUp happen only before the race finishes and with auto-shift
        // off, so a touch does nothing while auto-shift is on.
        if (_playerController.RaceState != RaceManager.RACE_STATE.FINISHED && !_playerAiDriver.AutoShift)
        {
            float shiftDiff = _tachometer.DisplayedRPM - _playerCarEngine.PerfectShiftRPM;
            float absShiftDiff = Mathf.Abs(shiftDiff);

            // The window is a fraction of the perfect RPM. For example, 0.05 of 6000 gives 300. At
            // 5800 RPM the difference is 200 below, so the shift is perfect unless skidding. At
            // 6100 RPM the shift is late even though it is within 300, and it counts as late-great
            // because 100 is under 600. At 5200 RPM the gap is 800, under 900, so it counts as
            // early-good. At 5000 RPM the gap is 1000, so it is an early miss.
            float diffToPerfectShift = _playerCarEngine.CarTorque.ShiftWindowPercentage * _playerCarEngine.PerfectShiftRPM;
            // Late shift
            if (shiftDiff > 0)
            {
                lateShift = true;
            }

            // Check if the actual rpm - perfect shift rpm is within bounds
            if (absShiftDiff < diffToPerfectShift && !lateShift && !_playerLaunchController.Skidding)
            {
                // Perfect shift
                SetFeedback(FEEDBACK_CONTEXT.PERFECT_SHIFT, FEEDBACK_TYPE.DISCRETE, GameplayTuning.Instance.NITROUS_ADDITION_SPEED, GameplayTuning.Instance.NITROUS_ADDITION_PERFECT_SHIFT);
                _playerController.Stats.NumShiftPerfect++;
            }
            else
            {
                if (lateShift)
                {
                    ShowPrompt(true, "ID_UI_HUD_FEEDBACK_LATE_SHIFT", 1);
                }
                else
                {
                    ShowPrompt(true, "ID_UI_HUD_FEEDBACK_EARLY_SHIFT", 1);
                }

                // GOOD (within 2x window)
                if (absShiftDiff < diffToPerfectShift * 2)
                {
                    if (lateShift)
                    {
                        _playerController.Stats.NumLateShiftGreat++;
                    }
                    else
                    {
                        _playerController.Stats.NumEarlyShiftGreat++;
                    }
                }
                // OK (within 3x window)
                else if (absShiftDiff < diffToPerfectShift * 3)
                {
                    if (lateShift)
                    {
                        _playerController.Stats.NumLateShiftGood++;
                    }

                    else
                    {
                        _playerController.Stats.NumEarlyShiftGood++;
                    }
                }
                // Missed shift
                else
                {
                    if (lateShift)
                    {
                        _playerController.Stats.NumLateShift++;
                    }
                    else
                    {
                        _playerController.Stats.NumEarlyShift++;
                    }
                }
            }
            // Every graded shift glows the shifter and shifts up, whatever its grade.
            GlowShifter();
            _playerCarEngine.ShiftUp();
        }
    }

    /// <summary>
    /// Plays the shifter press glow on bottom-right slot 0 and clears that slot's flag when the
    /// glow finishes.
    /// </summary>
    private void GlowShifter()
    {
        SetPanelUpdating(ref _bottomRightPanelManager, 0, true);
        _shifter_PRESSED.Play(EB.SafeAction.Wrap(this, () =>
        {
            SetPanelUpdating(ref _bottomRightPanelManager, 0, false);
        }), true);
    }

    /// <summary>
    /// Swaps the launch controls for race info: it hides the launch zone, disables the launch
    /// button once its press tween ends, and fades out the gas pedal. In drag races,
    /// DragRaceControlsAnimationComplete runs after the top info has slid in.
    /// </summary>
    private void LaunchButtonPressedFade()
    {
        _launchZone_OUT.Play(null, false);
        SetPanelUpdating(ref _bottomLeftPanelManager, 0, true);
        _launch_PRESSED.Play(EB.SafeAction.Wrap(this, () =>
        {
            _launchButton.SetEnabled(false);
            SetPanelUpdating(ref _bottomLeftPanelManager, 0, false);
        }), false);
             
        _gasPedalPressed.alpha = 0;
        SetPanelUpdating(ref _bottomRightPanelManager, 1, true);
        _gasPedal_OUT.Play(EB.SafeAction.Wrap(this, () =>
        {
            SetPanelUpdating(ref _bottomRightPanelManager, 1, false);
        }), false);

        _top_Info_IN.Play(EB.SafeAction.Wrap(this, () =>
        {
            if(RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.DRAG)
            {
                DragRaceControlsAnimationComplete(false);
            }
        }), false);
    }

    /// <summary>
    /// Replaces the array with a new zeroed one of length MAX_NUMBER_OF_GEARS - 1 rather than
    /// clearing it in place. For example, 6 gears give 5 entries.
    /// </summary>
    public void ClearShiftChecks()
    {
        _shiftChecks = new int[MAX_NUMBER_OF_GEARS - 1];
    }

    /// <summary>
    /// Unlike shifting up, shifting down does no RPM check and no grading once the race has
    /// started.
    /// </summary>
    public void OnShiftDownTouched()
    {
        if(!_raceStarted || _playerCarEngine == null)
        {
            return;
        }

        _playerCarEngine.ShiftDown();
    }

    public void OnGasPedalDown()
    {
        if (!_gasPedalEnabled || _playerLaunchController == null)
        {
            // Hud isn't ready yet OR launch controller isn't ready yet,
            // Ignore gas pedal input until then
            return;
        }

        if (!_playerLaunchController.Launched)
        {
            // Resetting car already handles the gas pedal press manually, only accept input when not launched
            _gasPressed = true;
        }

        // The first accepted press runs once: it fires the sequence event, enables and shows the
        // launch button, starts the countdown and hides the VS group. Nothing in this code clears
        // _firstGasPedalPress again.
        if (!_firstGasPedalPress)
        {
            EB.Sequence.Component.Activate(null, "OnGasPedalFirstHit", typeof(SequenceEvent_GameEvent));
            _launchButton.SetEnabled(true);

            SetPanelUpdating(ref _bottomLeftPanelManager, 0, true);
            _launch_IN.Play(EB.SafeAction.Wrap(this, () =>
            {
                SetPanelUpdating(ref _bottomLeftPanelManager, 0, false);
            }), true);

            _firstGasPedalPress = true;
            StartCountdown();
            HideVSGroup();
        }
    }

    /// <summary>
    /// Releasing the pedal clears _gasPressed only before launch, matching the press handler.
    /// </summary>
    public void OnGasPedalUp()
    {
        if (_playerLaunchController != null && !_playerLaunchController.Launched)
        {
            _gasPressed = false;
        }
    }
    #endregion

    #region Car Reset Methods
    /// <summary>
    /// Resets whichever cars exist. Each per-car reset also resets the box colliders, so they can
    /// be reset up to three times in one call.
    /// </summary>
    public void ResetCar()
    {
        if (_playerCarEngine != null)
        {
            ResetCar(_playerCarEngine);
        }

        if (_opponentCarEngine != null)
        {
            ResetCar(_opponentCarEngine);
        }

        TrackGenerator.Instance.ResetBoxColliders();
    }
    #endregion

    #region Launch
    /// <summary>
    /// Lets only the first launch through, and only once a launch controller exists.
    /// </summary>
    public void OnLaunch()
    {
        if(_playerLaunchController == null || _playerLaunchController.Launched)
        {
            return;
        }

        EB.Sequence.Component.Activate(this.gameObject, "OnLaunchButtonPressed", typeof(SequenceEvent_GameEvent));

        LaunchButtonPressedFade();

        // The remaining countdown time is the timing error: a positive value means the launch came
        // before the countdown ended, and a negative value means after.
        _playerLaunchController.Launch(_countdownRemainingTime);

        // A launch counts as perfect within 0.15 s either side. For example, 0.1 is perfect and
        // adds meter fill, 0.3 shows the early prompt, and -0.2 shows the late prompt.
        if (Mathf.Abs(_countdownRemainingTime) < 0.15f)
        {
            SetFeedback(FEEDBACK_CONTEXT.PERFECT_LAUNCH, FEEDBACK_TYPE.DISCRETE, GameplayTuning.Instance.NITROUS_ADDITION_SPEED, GameplayTuning.Instance.NITROUS_ADDITION_PERFECT_LAUNCH);
        }
        else if (_countdownRemainingTime > 0)
        {
            ShowPrompt(true, "ID_UI_HUD_FEEDBACK_EARLY_LAUNCH", 1);
        }
        else
        {
            ShowPrompt(true, "ID_UI_HUD_FEEDBACK_LATE_LAUNCH", 1);
        }
    }
    #endregion

    #region Reset
    /// <summary>
    /// Places the car back at its AiDriver's current spline position and heading before the engine
    /// resets its own state. The car must carry an AiDriver component.
    /// </summary>
    public void ResetCar(CarEngine carEngine)
    {
        if (carEngine == null)
        {
            return;
        }

        AiDriver aiDriver = carEngine.GetComponent<AiDriver>();

        carEngine.transform.position = aiDriver.ActualSplineTimePosition;
        carEngine.transform.forward = aiDriver.ActualSplineTimeForward;
        carEngine.ResetCar();

        TrackGenerator.Instance.ResetBoxColliders();
    }
    #endregion

    #region Feedback methods
    /// <summary>
    /// Passes the message straight to the _hudMessage queue, which handles display time, bonus
    /// amount and audio.
    /// </summary>
    public void ShowFeedback(string message, Color color, float displayTime, float bonusAmt, bool isDrift, AudioEvent audioFeedback)
    {
        _hudMessage.AddMessage(message, color, displayTime, bonusAmt, isDrift, audioFeedback);
    }

    /// <summary>
    /// Shows a multiplier change as blue text for one second with no audio.
    /// </summary>
    public void BonusMultiplierChanged(float newMultiplierAmount, string feedbackString)
    {
       ShowFeedback(feedbackString, _blue, 1f, newMultiplierAmount, false, null);
    }
    #endregion

    #region Feedback prompt methods
    /// <summary>
    /// Center-panel slot 8 is flagged as updating on entry for both show and hide. Showing sets the
    /// text, makes the tween's "wait" track last for time seconds, and cancels any hide in
    /// progress.
    /// </summary>
    public void ShowPrompt(bool show, string message = "", float time = 0, bool autoHide = true)
    {
        SetPanelUpdating(ref _centerPanelManager, 8, true);

        if (show)
        {
            if (_prompt_OUT.IsPlaying)
            {
                _prompt_OUT.Pause();
            }

            _prompt_Label.text = message;
            _prompt_IN.GetTrackWithName("wait").Duration = time;

            _prompt_IN.Play(EB.SafeAction.Wrap(this, () =>
            {
                // With autoHide, the prompt hides itself when the show tween ends. Otherwise the
                // slot flag is cleared, except in takedown races or without race data, where the
                // slot stays flagged.
                if (autoHide)
                {
                    ShowPrompt(false);
                }
                else if(RaceManager.Instance.RaceData != null && RaceManager.Instance.RaceData.RaceType != RaceDB.RACE_TYPE.TAKEDOWN)
                {
                    SetPanelUpdating(ref _centerPanelManager, 8, false);
                }
            }), true);
        }
        else
        {
            if (_prompt_IN.IsPlaying)
            {
                _prompt_IN.Pause();
            }

            _prompt_OUT.Play(EB.SafeAction.Wrap(this, () =>
            {
                // The slot flag is cleared one frame after the hide tween ends, not inside its
                // callback.
                EB.Coroutines.NextFrame(EB.SafeAction.Wrap(this, () =>
                {
                    SetPanelUpdating(ref _centerPanelManager, 8, false);
                }));
            }), true);
        }
    }
    #endregion

    #region Feedback circular methods

    /// <summary>
    /// Continuous entries join only an empty queue or one whose single entry is also continuous;
    /// otherwise they are dropped. Discrete and no-reward entries always join. For example,
    /// [CONTINUOUS] accepts a second one, while [DISCRETE] or [CONTINUOUS, CONTINUOUS] rejects it.
    /// A discrete entry adds 0.1 of a turn by default.
    /// </summary>
    public void SetFeedback(FEEDBACK_CONTEXT context, FEEDBACK_TYPE type, float fillSpeed, float fillToAdd = 0.1f, int level = 0)
    {
        if (type == FEEDBACK_TYPE.CONTINUOUS && _feedbackList.Count > 0)
        {
            if (_feedbackList.Count > 1 || _feedbackList[0].Type != FEEDBACK_TYPE.CONTINUOUS)
            {
                return;
            }
        }

        Feedback newFeedback = new Feedback();
        newFeedback.Context = context;
        newFeedback.Type = type;
        newFeedback.FillSpeed = fillSpeed;
        newFeedback.FillToAdd = fillToAdd;
        newFeedback.Level = level;

        _feedbackList.Add(newFeedback);
    }

    /// <summary>
    /// Writes the queued contexts and types to the error log for debugging.
    /// </summary>
    private void PrintFeedbackList()
    {
        string text = "Feedback: ";
        for(int i = 0; i < _feedbackList.Count; i++)
        {
            text += "\nType: " + _feedbackList[i].Context.ToString() + " --- Type: " + _feedbackList[i].Type.ToString();
        }

        Debug.LogError(text);
    }

    /// <summary>
    /// Circular-meter state machine that reads the head of _feedbackList. TRANSITIONING_IN styles
    /// the meter for the head entry, IN advances it, and TRANSITIONING_OUT waits
    /// _delayBeforeAnimateOut before hiding the meter. New entries send the machine back to
    /// TRANSITIONING_IN.
    /// </summary>
    private void UpdateFeedback()
    {
        switch (_feedbackState)
        {
            case FEEDBACK_STATE.TRANSITIONING_IN:
                SetPanelUpdating(ref _centerPanelManager, 0, true);
                SetCircularFeedbackLabel(_feedbackList[0].Context);

                // No-reward entries use the good color and play the ring and fill OUT tweens, so
                // the label shows without a reward fill. All other types use the perfect color and
                // bring the ring in.
                if (_feedbackList[0].Type == FEEDBACK_TYPE.NO_REWARD)
                {
                    _circularFeedbackFill.color = _driftGoodState;
                    _circularFeedbackFillGlow.color = _driftGoodState;
                    _circularFeedbackGlow.color = _driftGoodState;
                    _circularFeedbackFillTransition_IN.GetTrackWithName("Fill").EndColor = _driftGoodState;
                }
                else
                {
                    _circularFeedbackFill.color = _driftPerfectState;
                    _circularFeedbackFillGlow.color = _driftGoodState;
                    _circularFeedbackGlow.color = _driftPerfectState;
                    _circularFeedbackFillTransition_IN.GetTrackWithName("Fill").EndColor = _driftPerfectState;
                }

                if (_feedbackList[0].Type != FEEDBACK_TYPE.NO_REWARD)
                {
                     _circularFeedback_OUT.Pause();
                     _circularFeedback_IN.Play(null, true);
                }
                else
                {
                    _circularFeedback_IN.Pause();
                     _circularFeedback_OUT.Play(null, true);
                }
                
                _circularFeedbackLabel_OUT.Pause();
                _circularFeedbackLabel_IN.Play(null, true);         

                if (_feedbackList[0].Type == FEEDBACK_TYPE.NO_REWARD)
                {
                    _circularFeedbackFillTransition_OUT.Play(null, true);
                    _circularFeedbackFillTransition_IN.Pause();
                }
                else
                {
                    _circularFeedbackFillTransition_OUT.Pause();
                    _circularFeedbackFillTransition_IN.Play(null, true);
                }

                // Records the fill at the start so that a discrete entry measures its FillToAdd
                // from here, and restarts the no-reward timer.
                _circularFillAtStart = _circularFillAmount;
                _circularNoRewardTimer = 0;
                _feedbackState = FEEDBACK_STATE.IN;
                break;
            case FEEDBACK_STATE.IN:
                if (_feedbackList[0] != null)
                {
                    bool finished = false;
                    switch (_feedbackList[0].Type)
                    {
                        case FEEDBACK_TYPE.NO_REWARD:
                            // A no-reward entry only shows its label for _circulatNoRewardMsgTime
                            // seconds and never changes the fill.
                            _circularNoRewardTimer += Time.deltaTime;
                            if (_circularNoRewardTimer >= _circulatNoRewardMsgTime)
                            {
                                finished = true;
                            }
                            break;
                        case FEEDBACK_TYPE.CONTINUOUS:
                            
                            // A continuous entry adds one frame's worth of fill and finishes at
                            // once, so it must be queued again to keep filling.
                            _circularFillAmount += Time.deltaTime * _feedbackList[0].FillSpeed;

                            finished = true;
                            break;
                        case FEEDBACK_TYPE.DISCRETE:
                            // A discrete entry fills toward start plus FillToAdd. For example, a
                            // start of 0.95 plus 0.1 gives 1.05. When the fill reaches 1.0, the
                            // start drops to -0.05 and the block below takes 1 off the fill, so
                            // the target becomes 0.05 and the fill carries on past the wrap.
                            float fillTo = _circularFillAtStart + _feedbackList[0].FillToAdd;
                            if (_circularFillAmount < fillTo)
                            {
                                _circularFillAmount += Time.deltaTime * _feedbackList[0].FillSpeed;
                                if (_circularFillAmount > fillTo)
                                {
                                    _circularFillAmount = fillTo;
                                }

                                if (_circularFillAmount >= 1.0f)
                                {
                                    _circularFillAtStart--;
                                }
                            }
                            else
                            {
                                finished = true;
                            }
                            break;
                    }
                    
                    // Each full turn of the meter adds NosRefill times a tuning multiplier to
                    // AvailableNOS, with no clamp here, and wraps the fill back below 1.
                    if (_circularFillAmount >= 1.0f)
                    {
                        float nosFullRefillAmount = _playerCarEngine.CarNOS.NosRefill * GameplayTuning.Instance.NITROUS_ADDITION_FULL_METER_MULTIPLIER;
                        _playerCarEngine.CarNOS.AvailableNOS += nosFullRefillAmount;
                        _circularFillAmount--;
                        UIAudioManager.Instance.PlayAudio("ff7_ui_nitrous_full_lvl_1", AudioEmitter.PlayMode.A);
                    }

                    // Comparing against the sprite's fill from the last call tells whether the
                    // fill moved, so the fill sound plays only while it is moving.
                    if (_circularFeedbackFill.fillAmount != _circularFillAmount)
                    {
                        UpdateCircularFeedbackAudio(true, _circularFillAmount);
                    }
                    else
                    {
                        UpdateCircularFeedbackAudio(false, 0);
                    }

                    _circularFeedbackFill.fillAmount = _circularFillAmount;
                    _circularFeedbackFillGlow.fillAmount = _circularFillAmount;

                    // When the last entry finishes, the machine waits to animate out. A next entry
                    // that is continuous keeps the meter in IN with no new intro, while any other
                    // type starts a full transition in.
                    if (finished)
                    {
                        if (_feedbackList.Count == 1)
                        {
                            _animateOutDelayTimer = 0;
                            _feedbackState = FEEDBACK_STATE.TRANSITIONING_OUT;
                        }
                        else
                        {

                            // Going from a no-reward entry to a rewarding one brings the ring back
                            // in, which the no-reward intro had hidden.
                            if (_feedbackList[0].Type == FEEDBACK_TYPE.NO_REWARD && _feedbackList[1].Type != FEEDBACK_TYPE.NO_REWARD)
                            {
                                _circularFeedback_OUT.Pause();
                                _circularFeedback_IN.Play(null, true);
                            }

                            if (_feedbackList[1].Type != FEEDBACK_TYPE.CONTINUOUS)
                            {
                                _feedbackState = FEEDBACK_STATE.TRANSITIONING_IN;
                            }
                        }
                        // The head is removed only after the checks above, because they read the
                        // next entry at index 1.
                        _feedbackList.RemoveAt(0);
                    }
                }
                break;
            // Entries that arrive during the delay cancel the exit, and the fill sound stays off
            // for as long as this state lasts.
            case FEEDBACK_STATE.TRANSITIONING_OUT:
                _animateOutDelayTimer += Time.deltaTime;

                if (_feedbackList.Count > 0)
                {
                    _feedbackState = FEEDBACK_STATE.TRANSITIONING_IN;
                }
                else if (_animateOutDelayTimer > _delayBeforeAnimateOut)
                {
                    _circularFeedback_IN.Pause();
                    _circularFeedback_OUT.Play(EB.SafeAction.Wrap(this, () =>
                    {
                        SetPanelUpdating(ref _centerPanelManager, 0, false);
                    }), true);

                    _circularFeedbackLabel_IN.Pause();
                    _circularFeedbackLabel_OUT.Play(null, true);

                    _circularFeedbackFillTransition_IN.Pause();
                    _circularFeedbackFillTransition_OUT.Play(null, true);
                    _feedbackState = FEEDBACK_STATE.OUT;
                }
                UpdateCircularFeedbackAudio(false, 0);
                break;
            case FEEDBACK_STATE.OUT:
                // A new entry after the meter has hidden starts a fresh transition in.
                if (_feedbackList.Count > 0)
                {
                    _feedbackState = FEEDBACK_STATE.TRANSITIONING_IN;
                }
                else
                {
                    SetPanelUpdating(ref _centerPanelManager, MAX_NUMBER_OF_GEARS, false);
                }
                break;
        }
    }

    /// <summary>
    /// Returns early when the context is unchanged, so the label and icon are set again only when
    /// the context changes. The label gets a localization key, and NONE gets no text.
    /// </summary>
    private void SetCircularFeedbackLabel(FEEDBACK_CONTEXT context)
    {
        if (_feedbackContext == context)
        {
            return;
        }

        _feedbackContext = context;
        
        switch (context)
        {
            case FEEDBACK_CONTEXT.TRADING_PAINT:
                _circularFeedbackLabel.text = "ID_UI_RACE_SKILL_TRADING_PAINT";
                break;
            case FEEDBACK_CONTEXT.CLOSE_PASS:
                _circularFeedbackLabel.text = "ID_UI_RACE_SKILL_BONUS_CLOSE_PASS";
                break;
            case FEEDBACK_CONTEXT.DRAFT:
                _circularFeedbackLabel.text = "ID_UI_RACE_SKILL_DRAFTING";
                break;
            case FEEDBACK_CONTEXT.JUMP:
                _circularFeedbackLabel.text = "ID_UI_RACE_SKILL_BONUS_AIR_TIME";
                break;
            case FEEDBACK_CONTEXT.EARLY_LAUNCH:
                _circularFeedbackLabel.text = "ID_UI_HUD_FEEDBACK_EARLY_LAUNCH";
                break;
            case FEEDBACK_CONTEXT.PERFECT_LAUNCH:
                _circularFeedbackLabel.text = "ID_UI_HUD_FEEDBACK_PERFECT_LAUNCH";
                break;
            case FEEDBACK_CONTEXT.LATE_LAUNCH:
                _circularFeedbackLabel.text = "ID_UI_HUD_FEEDBACK_LATE_LAUNCH";
                break;
            case FEEDBACK_CONTEXT.POLICE_PASS:
                _circularFeedbackLabel.text = "ID_UI_RACE_SKILL_POLICE_AVOID";
                break;
            case FEEDBACK_CONTEXT.EARLY_SHIFT:
                _circularFeedbackLabel.text = "ID_UI_HUD_FEEDBACK_EARLY_SHIFT";
                break;
            case FEEDBACK_CONTEXT.PERFECT_SHIFT:
                _circularFeedbackLabel.text = "ID_UI_HUD_FEEDBACK_PERFECT_SHIFT";
                break;
            case FEEDBACK_CONTEXT.LATE_SHIFT:
                _circularFeedbackLabel.text = "ID_UI_HUD_FEEDBACK_LATE_SHIFT";
                break;
            case FEEDBACK_CONTEXT.NONE:
                _circularFeedbackLabel.text = string.Empty;
                break;
        }

        SetFeedbackIcon(context);
    }

    /// <summary>
    /// Picks the icon by the enum's integer value, so _feedbackContextIcons needs an entry at each
    /// context's index. A null entry keeps the previous icon.
    /// </summary>
    private void SetFeedbackIcon(FEEDBACK_CONTEXT context)
    {
        Texture targetTexture = _feedbackContextIcons[(int)context];
        if (targetTexture != null)
        {
            _circularFeedbackIcon.mainTexture = targetTexture;
        }
    }
    #endregion

    #region Show/Hide

    /// <summary>
    /// Shows or hides the HUD by setting every child UIPanel's alpha. Each panel's widgetsAreStatic
    /// flag is turned off for the change and put back to its own earlier value at the end of the
    /// frame.
    /// </summary>
    public void ShowHUD(bool show)
    {
        UIPanel[] panels = gameObject.GetComponentsInChildren<UIPanel>();
        for (int i = 0; i < panels.Length; ++i)
        {
            bool widgetStaticState = panels[i].widgetsAreStatic;

            panels[i].widgetsAreStatic = false;
            panels[i].alpha = show ? 1.0f : 0f;

            StartCoroutine(WaitAndSetStaticFlag(panels[i], widgetStaticState));
        }
    }

    /// <summary>
    /// Waits for the end of the frame so the alpha change is processed before the panel's static
    /// flag is restored.
    /// </summary>
    private IEnumerator WaitAndSetStaticFlag(UIPanel panel, bool isStatic)
    {
        yield return new WaitForEndOfFrame();
        panel.widgetsAreStatic = isStatic;
    }
    #endregion

    /// <summary>
    /// Records that the component has been disabled in _disabled.
    /// </summary>
    private void OnDisable()
    {
        _disabled = true;
    }
}
