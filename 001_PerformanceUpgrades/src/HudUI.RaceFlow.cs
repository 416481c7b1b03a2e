using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EB.Sequence;

using UnityEngine;

public partial class HudUI : Window
{
	private IEnumerator AnimateInRollingStartControls()
	{
		_animateInCoroutineStarted = true;

		_nitrousLeft_To_FULL.JumpToStart();
		_nitrousBar_IN.JumpToStart();
		_top_Info_IN.JumpToStart();

		// The intro tweens are reset to their first frame before the wait, so nothing shows in its
		// end pose before _startAnimatingIn is set.
		while (!_startAnimatingIn)
			yield return new WaitForEndOfFrame();

		_animatingIn = true;

		if (!_nitrousDisabled)
		{
			// The panel is marked as updating before the tween plays and is released in the
			// tween's completion delegate, so it redraws only while the animation runs.
			SetPanelUpdating(ref _bottomLeftPanelManager, (int)HUD_PANEL_MANAGER_ELEMENTS.NITROUS, true);

			_nitrousLeft_To_FULL.Play(delegate { SetPanelUpdating(ref _bottomLeftPanelManager, (int)HUD_PANEL_MANAGER_ELEMENTS.NITROUS, false); });
			// The 0.25 second gaps stagger each element's entry. The nitrous wait is skipped when
			// nitrous is disabled, so the next element follows right away.
			yield return new WaitForSeconds(0.25f);
		}

		SetPanelUpdating(ref _topCenterPanelManager, (int)HUD_PANEL_MANAGER_ELEMENTS.NITROUS_BAR, true);

		_nitrousBar_IN.Play(delegate { SetPanelUpdating(ref _topCenterPanelManager, (int)HUD_PANEL_MANAGER_ELEMENTS.NITROUS_BAR, false); });
		yield return new WaitForSeconds(0.25f);

		SetPanelUpdating(ref _topCenterPanelManager, (int)HUD_PANEL_MANAGER_ELEMENTS.TOP_INFO, true);

		_top_Info_IN.Play(delegate
		{ 
			SetPanelUpdating(ref _topCenterPanelManager, (int)HUD_PANEL_MANAGER_ELEMENTS.TOP_INFO, false);
			RollingStartControlsAnimationComplete();
		});

		// The flag is cleared as soon as the last tween starts, not when it ends;
		// RollingStartControlsAnimationComplete runs later from the tween's delegate.
		_animateInCoroutineStarted = false;
		yield break;
	}

	private IEnumerator AnimateInStreetRaceControls()
	{
		_animateInCoroutineStarted = true;

		_tachometer_IN.JumpToStart();
		_launch_IN.JumpToStart();
		_launchZone_IN.JumpToStart();
		_gasPedal_IN.JumpToStart();
		_nitrousLeft_To_FULL.JumpToStart();
		_nitrousBar_IN.JumpToStart();
		_top_Info_IN.JumpToStart();

		while (!_startAnimatingIn)
			yield return new WaitForEndOfFrame();

		_animatingIn = true;

		_tachometer_IN.Play(delegate 
		{
			_launchZone_IN.Play();
		});
		yield return new WaitForSeconds(0.25f);

		SetPanelUpdating(ref _topCenterPanelManager, (int)HUD_PANEL_MANAGER_ELEMENTS.NITROUS_BAR, true);

		_nitrousBar_IN.Play(delegate { SetPanelUpdating(ref _topCenterPanelManager, (int)HUD_PANEL_MANAGER_ELEMENTS.NITROUS_BAR, false); });
		yield return new WaitForSeconds(0.25f);

		// Controls finish animating in only after the race has started and, when a launch
		// controller exists, after the player has launched. Without a launch controller only
		// _raceStarted is awaited.
		while ((this._playerLaunchController != null && !this._playerLaunchController.Launched) || !_raceStarted)
			yield return new WaitForEndOfFrame();

		// Yielding on the nested coroutine makes StreetRaceControlsAnimationComplete run only
		// after the tachometer is fully hidden.
		yield return StartCoroutine("WaitForGripToHideTachometer");

		StreetRaceControlsAnimationComplete();

		_animateInCoroutineStarted = false;
		yield break;
	}

	private IEnumerator WaitForGripToHideTachometer()
	{
		if (_playerCarEngine == null)
			yield break;

		_waitForGripToHideTachometer = true;

		// Timing does not start until loading ends, so the skid checks are not counted against the
		// maximum display time while the race loads.
		while (RaceManager.Instance.RaceState == RaceManager.RACE_STATE.NOT_STARTED)
			yield return null;

		float timer = 0;
		float totalTimer = 0;
		//end when 0.25 seconds have passed of not skidding OR the max tach display time has passed
		while (timer < 0.25f && totalTimer < GameplayTuning.Instance.HUD_MAX_TIME_TO_DISPLAY_TACH_ON_STREET)
		{
			totalTimer += Time.deltaTime;

			if (_playerCarEngine.TiresSkidding)
				timer = 0;
			else
				timer += Time.deltaTime;

			yield return null;
		}

		_tachometer_OUT.Play(delegate 
		{
			_tachometerHidden = true;

			_driftOpponentStatus = DRIFT_OPPONENT_STATUS.READY;
		});

		// The completion delegate sets _tachometerHidden. Waiting here keeps the widgets from
		// going static and the object from being disabled while the out tween still plays.
		while (!_tachometerHidden)
			yield return null;

		_tachometer._fgNonStatic.widgetsAreStatic = true;
		_tachometer._bgNonStatic.widgetsAreStatic = true;
		_tachometerHudObject.SetEnabled(false);
		_waitForGripToHideTachometer = false;
	}

	/// <summary>
	/// With finishTransitions set, the intro tweens jump straight to their end state and panels
	/// redraw once. The tachometer hide still waits for grip on its own coroutine.
	/// </summary>
	private void StreetRaceControlsAnimationComplete(bool finishTransitions = false)
	{
		//remove the clipping boxes
		if (finishTransitions)
		{
			_tachometer_IN.JumpToEnd();
			_nitrousBar_IN.JumpToEnd();
			_top_Info_IN.JumpToEnd();

			UpdateAllPanelsOneFrame();

			StartCoroutine("WaitForGripToHideTachometer");
		}

		_cachedLabelsPanel.widgetsAreStatic = true;
		_speedPanel.widgetsAreStatic = true;
		_topLeftStaticPanel.widgetsAreStatic = true;

		//get to the nitrous label and remove the clipping box
		ForcePanelStatic(ref _bottomRightPanelManager);

		_animatingIn = false;

	}

	private void RollingStartControlsAnimationComplete(bool finishTransitions = false)
	{
		//remove the clipping boxes
		if (finishTransitions)
		{
			_nitrousBar_IN.JumpToEnd();
			_top_Info_IN.JumpToEnd();

			UpdateAllPanelsOneFrame();
		}

		_cachedLabelsPanel.widgetsAreStatic = true;
		_speedPanel.widgetsAreStatic = true;
		_bottomRightPanel.widgetsAreStatic = true;
		_topLeftStaticPanel.widgetsAreStatic = true;

		_animatingIn = false;

	}

	//this will start all the drift UI animating in
	private void ShowDriftControls()
	{

		ToggleHud(true);

		// Turn on extra drift panels
		_timeLabel.isRendering = true;
		_pauseButton.SetEnabled(true);
		_topLeftStaticPanelHudObject.SetEnabled(true);
		_gasPedal.SetEnabled(true);
		_tachometerHudObject.SetEnabled(true);
		_driftBalanceMeter.SetEnabled(true);
		_progression.SetEnabled(true);

		EnableOpponentIcon();
		
		_tachSmall.SetEnabled(true);
		
		// Update Static panels.
		_speedPanel.singleFrameUpdate = true;

		_topLeftStaticPanelHudObject.SetEnabled(true);
		_topLeftStaticPanel.singleFrameUpdate = true;
		_bottomLeftPanel.singleFrameUpdate = true;
		_bottomRightPanel.singleFrameUpdate = true;
		
		_topCenterPanel.alpha = 1;
		_topCenterPanel.singleFrameUpdate = true;

		_tachometer.AnimateInTachometer(0.5f);
		
		// Lastly, start the sequence.
		_startAnimatingIn = true;
	}

	private IEnumerator AnimateInDriftControls()
	{
		_animateInCoroutineStarted = true;

		_tachometer_IN.JumpToStart();
		_launch_IN.JumpToStart();
		_launchZone_IN.JumpToStart();
		_gasPedal_IN.JumpToStart();
		_nitrousLeft_To_FULL.JumpToStart();
		_nitrousBar_IN.JumpToStart();
		_top_Info_IN.JumpToStart();
		_steeringWheel_IN.JumpToStart();

		while (!_startAnimatingIn)
			yield return new WaitForEndOfFrame();

		_animatingIn = true;

		_tachometer_IN.Play(delegate
		{
			_launchZone_IN.Play();
		});
		yield return new WaitForSeconds(0.25f);

		SetPanelUpdating(ref _topCenterPanelManager, (int)HUD_PANEL_MANAGER_ELEMENTS.NITROUS_BAR, true);

		_nitrousBar_IN.Play(delegate { SetPanelUpdating(ref _topCenterPanelManager, (int)HUD_PANEL_MANAGER_ELEMENTS.NITROUS_BAR, false); });
		yield return new WaitForSeconds(0.25f);

		while ((this._playerLaunchController != null && !this._playerLaunchController.Launched) || !_raceStarted)
			yield return new WaitForEndOfFrame();

		yield return StartCoroutine("WaitForGripToHideTachometer");

		DriftRaceControlsAnimationComplete();

		_animateInCoroutineStarted = false;
		yield break;
	}

	/// <summary>
	/// Besides the shared static-panel setup, drift also brings in the balance meter and steering
	/// wheel, each marking its panel as updating first.
	/// </summary>
	private void DriftRaceControlsAnimationComplete(bool finishTransitions = false)
	{
		//remove the clipping boxes
		if (finishTransitions)
		{
			_tachometer_IN.JumpToEnd();
			_nitrousBar_IN.JumpToEnd();
			_top_Info_IN.JumpToEnd();

			UpdateAllPanelsOneFrame();

			StartCoroutine("WaitForGripToHideTachometer");
		}

		SetPanelUpdating(ref _centerPanelManager, (int)HUD_PANEL_MANAGER_ELEMENTS.CENTER_BALANCE_METER, true);
		_driftBalanceMeter_IN.Play();

		SetPanelUpdating(ref _bottomRightPanelManager, (int)HUD_PANEL_MANAGER_ELEMENTS.STEERING_WHEEL, true);
		_newSteeringWheel_IN.Play();

		_cachedLabelsPanel.widgetsAreStatic = true;
		_speedPanel.widgetsAreStatic = true;
		_topLeftStaticPanel.widgetsAreStatic = true;

		_animatingIn = false;

	}

	// ##### PRIVATE MEMBER METHODS #####

	// Steering Wheel Controls
	private void TouchDown( Vector2 screenPosition )
	{
		if( RaceManager.Instance.RaceState != RaceManager.RACE_STATE.STARTED )
			return;

		_steering = true;

		// Only the x position is kept, because steering uses nothing but the horizontal swipe
		// distance.
		_steeringWheelStartXPosition = screenPosition.x;



		if ( DebugSettings.DriftShowFingerArc == true )
		{
			// Initialize the container object if it hasn't been initialized.
			if (_driftSteeringWheel.container == null)
			{
				// The container is looked up by exact name only once, the first time it is null.
				_driftSteeringWheel = new HudObject(EB.Util.GetObjectExactMatch(gameObject, "DriftSteeringWheel"));
			}

			// Set the position of the container obj.
			// We do pos.x/ScreenWidth to normalize the position between 0-.5 to -1,1
			// Then, multiply by the length of the screen's width in Unity.
			Vector3 correctedPosition = new Vector3((screenPosition.x / Screen.width) * _screenWidth, (screenPosition.y / Screen.height) * _screenHeight, _driftSteeringWheel.container.transform.localPosition.z);
			_driftSteeringWheel.container.transform.localPosition = correctedPosition;

			// Update the panel, play the visuals
			if (!_steeringWheelVisible)
			{
				SetPanelUpdating(ref _bottomLeftPanelManager, (int)HUD_PANEL_MANAGER_ELEMENTS.DRIFT_STATIC_PANEL, true);

				// The out tween is forced to its end and stopped, so its completion delegate
				// cannot switch the panel off while the wheel animates in again.
				_steeringWheel_OUT.JumpToEnd(false);
				_steeringWheel_OUT.IsPlaying = false;
				_steeringWheelVisible = true;
				_steeringWheel_IN.Play();
			}
		}
	}

	// Release steering wheel rotation
	private void TouchUp( )
	{
		if(_steering)
		{
			_steering = false;

			// Hide Graphic
			if ( DebugSettings.DriftShowFingerArc == true )
			{
				_steeringWheelVisible = false;
				_steeringWheel_OUT.Play(delegate
				{
					// make sure it's not actually visible
					// there is this weird case where the player can toggle it on and off really quickly before it animates in
					// leaves the widget on
					if (!_steeringWheelVisible)
					{
						SetPanelUpdating(ref _bottomLeftPanelManager, (int)HUD_PANEL_MANAGER_ELEMENTS.DRIFT_STATIC_PANEL, false);
					}
				});
			}
		}
	}

	// Update the wheel angle on screen and the desired angle in the DriftAIDriver
	private void TurnSteeringWheel()
	{
		if( RaceManager.Instance.RaceState != RaceManager.RACE_STATE.STARTED )
			return;

		if(_steering)
		{

			// We need the current touch position because for one frame OnDragFinished
			// fires with a DragPosition of 0,0 for some reason
			float endXPos = TouchController.Instance.CurrentTouchPosition.x;

			// Swipe distance is measured in panel units, not pixels: the pixel delta is divided by
			// Screen.width and scaled by _screenWidth, so the same physical swipe gives the same
			// angle on any resolution. Start minus current means a swipe to the left gives a
			// positive value.
			float swipeLength =  
				( _steeringWheelStartXPosition - endXPos ) / 
				Screen.width 
				* _screenWidth;

			// 128 panel units is a full lock. Clamping here keeps the angle set below within -90
			// to 90 degrees; for example a swipe of 64 units gives (64/128)*90 = 45 degrees, and
			// 200 units is held at 90.
			swipeLength = Mathf.Clamp(swipeLength, -128, 128);

			_playerDriftAiDriver.SteeringWheelAngle = (swipeLength/128) * 90;
		}
		else
		{
			// With no finger down the angle eases back toward zero by a frame-rate-scaled fraction
			// each frame. If deltaTime times the return speed reaches 1, Lerp clamps and the wheel
			// snaps straight to zero in one frame.
			_playerDriftAiDriver.SteeringWheelAngle = 
				Mathf.Lerp(_playerDriftAiDriver.SteeringWheelAngle, 0, 
					Time.deltaTime * 
					GameplayTuning.Instance.DRIFT_ROTATION_RETURN_SPEED);
		}

		// Set the rotation of the wheel on-screen.
		_driftSteeringWheelPointer.transform.localEulerAngles = new Vector3(0f, 0f, 
			_playerDriftAiDriver.SteeringWheelAngle);
	}

	private void OnPlayerDriftEnter()
	{
		_inCorner = true;
		_lastCornerProgress = 0;

		_circularFeedbackFill.color = _driftGoodState;
		_circularFeedbackFillGlow.color = _driftGoodState;
		_circularFeedbackFillTransition_IN.GetTrackWithName("Fill").EndColor = _driftGoodState;
		_driftQuality = DRIFT_QUALITY.GOOD;

		_driftFeedbackFillAmount = 0f;
		_circularFeedbackFill.fillAmount = 0;
		_circularFeedbackFillGlow.fillAmount = 0;
		_circularFeedbackLabel.text = string.Empty;

		SetPanelUpdating(ref _centerPanelManager, (int)HUD_PANEL_MANAGER_ELEMENTS.ARROW_LEFT, true);
		SetPanelUpdating(ref _centerPanelManager, (int)HUD_PANEL_MANAGER_ELEMENTS.ARROW_RIGHT, true);

		// Set the icon to NONE for the first corner, as it has no previous visual event
		if (_playerDriftAiDriver != null && _playerDriftAiDriver.DriftSpline.CurrentCornerIndex == 0)
		{
			SetFeedbackIcon(FEEDBACK_CONTEXT.NONE);
		}

    	// Animate in transitions.
 		_driftSign_OUT.Play(delegate { _circularFeedback_IN.Play(); });
	}

	private void OnPlayerDriftExit()
	{
		// Hide Arrows
		_inCorner = false;

		_driftArrowLeft_OUT.Play();

		_driftArrowRight_OUT.Play(delegate 
		{
			SetPanelUpdating(ref _centerPanelManager, (int)HUD_PANEL_MANAGER_ELEMENTS.ARROW_RIGHT, false);
		});


		SetPanelUpdating(ref _centerPanelManager, (int)HUD_PANEL_MANAGER_ELEMENTS.DRIFT_QUALITY_ICON, true);
		_driftFeedbackIcon_OUT.Play(delegate 
		{ 
		});

		UpdateCircularFeedbackAudio(false, 0f, 0);
	}
	
	public void StartRace()
	{
		if(this._playerCarEngine == null)
		{
			return;
		}

		_startButton.SetEnabled(false);

        DisablePreRaceComponents();

		RaceManager.Instance.PlayingFlyThroughAnimation = false;

        // Activate AnimateInHUD
        EB.Sequence.Component.Activate(this.gameObject, "OnInitializeRace", typeof(SequenceEvent_GameEvent));
        // in West LA gothic tower, the custom intro director is playing when the race starts, and it is causing the HUD to misbehave
		EB.Sequence.Component.Activate(this.gameObject, "OnStopIntroDirector", typeof(SequenceEvent_GameEvent));


		// We toggle engines first to develop the effect of the engine RPM starting to increase before countdown begins.
        EB.Coroutines.NextFrame(delegate()
        {
            switch(RaceManager.Instance.RaceData.RaceType)
            {
                case RaceDB.RACE_TYPE.DRAG:
                {
                    ConfigureVisibleComponents();
                    _playerCarEngine.ToggleEngineOn(true);

                    if(_opponentCarEngine != null)
                    {
                        _opponentCarEngine.ToggleEngineOn(true);
                    }

                    break;
                }
				case RaceDB.RACE_TYPE.STREET:
                case RaceDB.RACE_TYPE.STREET_TO_GETAWAY:
				{
					ConfigureVisibleComponents();
					_playerCarEngine.ToggleEngineOn(true);

					if (_opponentCarEngine != null)
					{	
						_opponentCarEngine.ToggleEngineOn(true);
					}

					break;
				}
				case RaceDB.RACE_TYPE.DRIFT:
				{
					ConfigureVisibleComponents();
					_playerCarEngine.ToggleEngineOn(true);

					break;
				}
            };


        });

        EB.Debug.Log("RaceManager.Instance.IsRollingStart: " + RaceManager.Instance.IsRollingStart + " RaceState: " + RaceManager.Instance.RaceState + " RaceType: " + RaceManager.Instance.RaceData.RaceType);

        // we don't want the start drag only to rev up here
		if (!RaceManager.Instance.IsRollingStart)
		{
			RaceManager.Instance.ToggleEngineSound(true);
		}

		// Start the countdown

		if(!DebugSettings.SkipCountdown)
        {
            // Only these four race types play the countdown sequence. Takedown, getaway and
            // Statham races skip it and configure their components in OnCountdownFinished instead.
            if(RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.DRAG ||
				RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.STREET ||
                RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.STREET_TO_GETAWAY ||
				RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.DRIFT)
			{
				EB.Sequence.Component.Activate(this.gameObject, "OnCountdownStart", typeof(SequenceEvent_GameEvent));
			}
		}
		ShowVSGroup();
	}

    private void DisablePreRaceComponents()
    {
        // need to disable the "accelerate to start" and "pull up bar to start" components
        _tapToStartLabel.gameObject.SetActive(false);

        // we can disable this, because "CloseRacerInfoPanel" tween is actually on top of it
        _rightPanel.gameObject.SetActive(false); 
    }

	public void StartCountdown()
	{
		SetPanelUpdating(ref _centerPanelManager, (int)HUD_PANEL_MANAGER_ELEMENTS.CENTER_COUNTDOWN, true);

		// Activate event going to sound manager.
        EB.Sequence.Component.Activate(this.gameObject, "OnGenericCountdownStarted", typeof(SequenceEvent_GameEvent));

		_countdown = true;		// Turn on the countdown

		// Turn on number labels
		if(DebugSettings.SkipCountdown)
		{
			_countdownRemainingTime = 0.0f;
			_countdown = false;
		}
		else
		{
			_countdownNumber.isRendering = true;
			_countdownNumberFaded.isRendering = true;
		}

		// Set a CurrentTacho RPM on each Launch Controller so driver AI can sync to them.
		RaceManager.Instance.OnCountdownStarted();
	}

	// Mediates between the 321GO scale animations and the syncronized label.
	private void SetCountdownState(COUNTDOWN_STATE newState)
	{
		_countdownState = newState;

		// COMPLETE only records the state; no label or animation plays for it.
		if(_countdownState == COUNTDOWN_STATE.COMPLETE)
		{
			return;
		}

		// Assign label text.
		string countdownValue = String.Empty;
		bool isNumber = true;
		switch(newState)
		{
			case COUNTDOWN_STATE.THREE:
				countdownValue = "3";
				break;
			case COUNTDOWN_STATE.TWO:
				countdownValue = "2";
				break;
			case COUNTDOWN_STATE.ONE:
				countdownValue = "1";
				break;
			case COUNTDOWN_STATE.GO:
				// GO uses a localisation key, not a digit, and isNumber picks the GO animation and
				// sound.
				countdownValue = "ID_UI_HUD_GO";
				isNumber = false;
				break;
		}

		_countdownNumber.text = countdownValue;
		_countdownNumberFaded.text = countdownValue;

        // Play the animation.
        if(isNumber)
        {
			UIAudioManager.Instance.PlayAudio("AudioEvent_UI_RaceCountdown", AudioEmitter.PlayMode.FirstAvailable);
			_countdown321.Play();
		}
        else
		{
			UIAudioManager.Instance.PlayAudio("AudioEvent_UI_RaceGo", AudioEmitter.PlayMode.FirstAvailable);
			
			_countdownGO.Play(
                delegate
                {
                    // The countdown panel stops updating only after the GO animation has finished.
                    SetPanelUpdating(ref _centerPanelManager, (int)HUD_PANEL_MANAGER_ELEMENTS.CENTER_COUNTDOWN, false);
                }
            );
		}
      }

	private void UpdateCountdown()
	{
		if(PauseCountdown)
			return;

		if (_countdownState == COUNTDOWN_STATE.COMPLETE)
		{
			return;
		}

		switch(_countdownState)
		{
			case COUNTDOWN_STATE.NOT_STARTED:
			{
				// Each step fires 0.3 seconds before a whole second, so the 3, 2, 1 and GO labels
				// lead the timer. For example THREE shows at 3.3 remaining, TWO at 2.3, ONE at
				// 1.3, GO at 0.3, and the countdown completes only at 0.0. The states advance one
				// per frame, so a large timer jump still walks through every label in order.
				if (_countdownRemainingTime < 3.3f)
				{
					SetCountdownState(COUNTDOWN_STATE.THREE);
				}
				break;
			}
			case COUNTDOWN_STATE.THREE:
			{
				if (_countdownRemainingTime < 2.3f)
				{
					SetCountdownState(COUNTDOWN_STATE.TWO);
				}
				break;
			}
			case COUNTDOWN_STATE.TWO:
			{
				if (_countdownRemainingTime < 1.3f)
				{
					SetCountdownState(COUNTDOWN_STATE.ONE);
				}
				break;
			}
			case COUNTDOWN_STATE.ONE:
			{
				if (_countdownRemainingTime < 0.3f)
				{
					SetCountdownState(COUNTDOWN_STATE.GO);
				}
				break;
			}
			case COUNTDOWN_STATE.GO:
			{
				if (_countdownRemainingTime <= 0.0f)
				{
					// End the countdown.
					SetCountdownState(COUNTDOWN_STATE.COMPLETE);

					OnCountdownFinished();
				}
				break;
			}
			default:
			{
				break;
			}
		}

		// This flag is set once, on the first frame the remaining time drops below the GREAT shift
		// window. It stays set after that and is not cleared in this method.
		if (_countdownRemainingTime > 0.0f && !_perfectLaunchTimeFired)
		{
			if (_countdownRemainingTime < PlayerController.GetStartShiftTimeConstant(PlayerController.START_SHIFT_QUALITY.GREAT, 0.0f))
			{
				_perfectLaunchTimeFired = true;
			}
		}

	}

	private void OnCountdownFinished()
	{
        // Pulse the go indicator
        EB.Sequence.Component.Activate(this.gameObject, "OnStartRace", typeof(SequenceEvent_GameEvent));

		if(RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.TAKEDOWN ||
			RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.GETAWAY ||
			RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.STATHAM)
		{
			ConfigureVisibleComponents();
		}

        EB.Sequence.Component.Activate(this.gameObject, "OnTimeForPerfectLaunch", typeof(SequenceEvent_GameEvent));

		// Have both controllers begin the race
		if(RaceManager.Instance.IsRollingStart)
		{
			// On a rolling start both cars launch at once with zero delay, and either controller
			// may be missing.
			if(_playerLaunchController != null)
			{
				_playerLaunchController.Launch(0.0f);
			}

			if(_opponentLaunchController != null)
			{
				_opponentLaunchController.Launch(0.0f);
			}
		}

		// Update _raceStarted so launch control can begin checking for what kind of launch the player performed.
		_raceStarted = true;

		StartCoroutine(WaitToShowNitrous());
	}

	private IEnumerator WaitToShowNitrous()
	{
		_waitToShowNitrous = true;

		// we only show NOS once the racer has actually launched - for a rolling start, because you do a 0-0 launch, this is going to be immediate
		while (_playerLaunchController != null && _playerLaunchController.LaunchStatus != LaunchController.LAUNCH_STATUS.COMPLETE)
			yield return null;

		// only DRAG, DRIFT, and STREET have nitrous
		if (RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.DRAG ||
			RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.DRIFT ||
			RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.STREET ||
			RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.STREET_TO_GETAWAY)
		{
			foreach (HudObject nitrousObj in _nitrous)
				nitrousObj.SetEnabled(true);

			OnNitrousLeftEnabled();
		}

		_waitToShowNitrous = false;
		
	}

	public void HideLaunchButton()
	{
		_launchButton.SetEnabled(false);
	}

	public void OnPause(bool paused)
	{
		EnableMultitouch(!paused);
	}

	public void EnableMultitouch(bool enable)
	{
		if (windowManager != null && windowManager.GetUiRoot() != null)
		{
			UICamera uiCamera = windowManager.GetUiRoot().GetComponentInChildren<UICamera>();
			if (uiCamera != null)
			{
				uiCamera.allowMultiTouch = enable;
			}
		}

	}

	/// <summary>
	/// endRace is called from the finish line detector
	/// also from drag deadzone
	/// and streetracecontroller (the drag deadzone could assumedly be refactored to use that component, but that code runs only as a car terminater, not in terms of the race at all)
	/// </summary>
	public void EndRace()
	{
        // Multitouch stays off after the race; only OnPause turns it back on.
        EnableMultitouch(false);
        // hide elements and stop updating
		_prompt_OUT.JumpToEnd(false);
        
        // airbrush out the entire hud
        _topLeftPanel.widgetsAreStatic = true;
        _topLeftPanel.singleFrameUpdate = true;
        _topLeftPanel.alpha = 0.0f;
        _topLeftStaticPanel.widgetsAreStatic = true;
        _topLeftStaticPanel.singleFrameUpdate = true;
        _topLeftStaticPanel.alpha = 0.0f;
        _topCenterPanel.widgetsAreStatic = true;
        _topCenterPanel.singleFrameUpdate = true;
        _topCenterPanel.alpha = 0.0f;
        _topRightPanel.widgetsAreStatic = true;
        _topRightPanel.singleFrameUpdate = true;
        _topRightPanel.alpha = 0.0f;
        _bottomLeftPanel.widgetsAreStatic = true;
        _bottomLeftPanel.singleFrameUpdate = true;
        _bottomLeftPanel.alpha = 0.0f;
        _bottomCenterPanel.widgetsAreStatic = true;
        _bottomCenterPanel.singleFrameUpdate = true;
        _bottomCenterPanel.alpha = 0.0f;
        _bottomRightPanel.widgetsAreStatic = true;
        _bottomRightPanel.singleFrameUpdate = true;
        _bottomRightPanel.alpha = 0.0f;


        // stop the HUD flicker
        StopCoroutine("FlickerHUD");

        HideVisibleComponents();
        
        // In DRIFT hide the arrows immediately
		if (RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.DRIFT)
		{
            _driftArrowLeft_OUT.JumpToEnd(false);
            _driftArrowRight_OUT.JumpToEnd(false);
		}

		_tachometer.Hide();
		_speedPanel.alpha = 0.0f;
		_speedPanel.singleFrameUpdate = true;

        //disable the drift HUD components that aren't used in other games
        _circularFeedback.SetEnabled(false);
        _circularFeedbackLabel.isRendering = false;
        _progression.SetEnabled(false);

		//Race manager has been tweaked in GetEndRace to return winning player if all data is false (which is the case for drift)
		bool playerWon = RaceManager.Instance.HasPlayerWon;

		// we need to make sure we play the appropriate label for takedowns and getaways
		switch (RaceManager.Instance.RaceData.RaceType)
		{
			case RaceDB.RACE_TYPE.GETAWAY:
			case RaceDB.RACE_TYPE.STREET_TO_GETAWAY:
				if( playerWon )
				{
					EB.UIUtils.SetLabelContents(_preResults, "WinLabel", "ID_UI_RESULTS_GOT_AWAY");
					EB.UIUtils.SetLabelContents(_preResults, "WinLabel_ani", "ID_UI_RESULTS_GOT_AWAY");
				}
				else
				{
					EB.UIUtils.SetLabelContents(_preResults, "LoseLabel", "ID_UI_RESULTS_BUSTED");
				}

				if (_preResults != null)
				{
					_preResults.transform.localPosition = new Vector3(0.0f, 300.0f, 0.0f);
				}

				break;

			case RaceDB.RACE_TYPE.TAKEDOWN:
	
				if( playerWon )
				{
					EB.UIUtils.SetLabelContents(_preResults, "WinLabel", "ID_UI_RESULTS_FURIOUS_TAKEDOWN");
					EB.UIUtils.SetLabelContents(_preResults, "WinLabel_ani", "ID_UI_RESULTS_FURIOUS_TAKEDOWN");
				}
				else
				{
					EB.UIUtils.SetLabelContents(_preResults, "LoseLabel", "ID_UI_RESULTS_OPPONENT_ESCAPED");
				}

				if (_preResults != null)
				{
					_preResults.transform.localPosition = new Vector3(0.0f, 300.0f, 0.0f);
				}

				break;
		}

		//win lose vo and messaging
		bool audioAndLabelExist = true;
		// A race parameter label overrides the type-specific text set above. An empty label
		// suppresses the win or lose animation.
		if (playerWon && RaceManager.Instance.RaceData.RaceParameters.HasRaceParam("WonRaceLabel"))
		{
			string wonRaceLabel = RaceManager.Instance.RaceData.RaceParameters.GetRaceParam<string>("WonRaceLabel");
			EB.UIUtils.SetLabelContents(_preResults, "WinLabel", wonRaceLabel);
			EB.UIUtils.SetLabelContents(_preResults, "WinLabel_ani", wonRaceLabel);

			if (string.IsNullOrEmpty(wonRaceLabel))
				audioAndLabelExist = false;
		}
		else if (!playerWon && RaceManager.Instance.RaceData.RaceParameters.HasRaceParam("LostRaceLabel"))
		{
			string lostRaceLabel = RaceManager.Instance.RaceData.RaceParameters.GetRaceParam<string>("LostRaceLabel");
			EB.UIUtils.SetLabelContents(_preResults, "LoseLabel", lostRaceLabel);
			if (string.IsNullOrEmpty(lostRaceLabel))
				audioAndLabelExist = false;
		}

		if (audioAndLabelExist)
		{
            //play the win/lose screens
            SetPanelUpdating(ref _centerPanelManager, (int)HUD_PANEL_MANAGER_ELEMENTS.RESULT_MESSAGES, true);

			if (playerWon)
			{
                // The out animation is chained from the in animation's completion.
                _win_IN.Play(delegate { _win_OUT.Play(null, false); }, false);
			}
			else
			{
                _lose_IN.Play(delegate { _lose_OUT.Play(null, false); }, false);
			}
		}

		// set the particle sizes to zero in other previous size
		SetNOSParticleSize(true, 0.0f, false, true);
		SetNOSParticleSize(false, 0.0f, false, true);

		//we may be showing the LAUNCH label, which means the audio may be still playing
		UpdateCircularFeedbackAudio(false, 0.0f, 0);

		_raceEnded = true;
	}
	
	// ##### PRIVATE MEMBER METHODS #####

	private void Update()
	{
		if (!_initialized)
		{
			return;
		}

		if (_playerCarEngine == null)
		{
			return;
		}

		if( RaceManager.Instance.RaceState == RaceManager.RACE_STATE.FINISHED )
			return;

		_framecount++;

		if (_countdown)
		{
			// Takedowns count down even with the player's engine off. Automatic launch is skipped
			// for them because opponents are ignored.
			if (_playerCarEngine.EngineOn || RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.TAKEDOWN)
			{
				// Update the timer.
				if (!PauseCountdown)
				{
					_countdownRemainingTime -= Time.deltaTime;

					// ignore the opponents for takedowns
					if (RaceManager.Instance.RaceData.RaceType != RaceDB.RACE_TYPE.TAKEDOWN)
					{
						//check to see if we should launch both cars automagically for impatient players
						UpdateAutoLaunch();
					}
					
				}
			}
		}

		// The countdown and rev display keep updating after the race starts until the player
		// launches.
		if (_countdown || (_raceStarted && _playerLaunchController != null && !_playerLaunchController.Launched))
		{
			UpdateCountdown();

			// Update the rev light and rpm seperately from the car engine for visual dramatics.
			switch (RaceManager.Instance.RaceData.RaceType)
			{
				case RaceDB.RACE_TYPE.DRAG:
				case RaceDB.RACE_TYPE.DRIFT:
				case RaceDB.RACE_TYPE.STREET:
				case RaceDB.RACE_TYPE.STREET_TO_GETAWAY:
					UpdateRevRPM();
				break;
			}
		}

		// if we're just in a video capture mode, we don't want to do any race status updates
		if (DebugSettings.HudVideoCaptureMode)
			return;

		switch (RaceManager.Instance.RaceData.RaceType)
		{
			case RaceDB.RACE_TYPE.DRAG:
				UpdateDrag();
				break;

			case RaceDB.RACE_TYPE.TAKEDOWN:
				UpdateTakedown();
				break;

			case RaceDB.RACE_TYPE.STREET_TO_GETAWAY:
				if (RaceManager.Instance.ModeState == RaceManager.MODE_STATE.FIRST_MODE)
				{
					UpdateStreetRace();
				} else if (RaceManager.Instance.ModeState == RaceManager.MODE_STATE.SECOND_MODE) {
					UpdateGetaway();								
				}

				break;
			case RaceDB.RACE_TYPE.GETAWAY:
				UpdateGetaway();
				break;

			case RaceDB.RACE_TYPE.STATHAM:
				UpdateStathamRace();
				break;

            case RaceDB.RACE_TYPE.STREET:
                UpdateStreetRace();
	            break;

			case RaceDB.RACE_TYPE.DRIFT:
				UpdateDrift();

				break;
		}

		UpdateFeedback();

		_lastFrameTime = Time.realtimeSinceStartup;
	}

	private void LateUpdate()
	{
		switch (RaceManager.Instance.RaceData.RaceType)
		{
			case RaceDB.RACE_TYPE.STREET_TO_GETAWAY:
				if (RaceManager.Instance.ModeState == RaceManager.MODE_STATE.FIRST_MODE)
				{
					UpdateOpponentIcon();
				}
				break;
			case RaceDB.RACE_TYPE.DRIFT:
				UpdateDriftOpponentIcon();
				break;

            case RaceDB.RACE_TYPE.STREET:
			case RaceDB.RACE_TYPE.TAKEDOWN:
                UpdateOpponentIcon();
                break;
		}
	}

	/// <summary>
	/// Screen size is taken in panel space from the corner panel anchors, the same units the swipe
	/// and finger-arc maths scale to.
	/// </summary>
	private void UpdateScreenDimensions()
	{
		_screenWidth = _bottomRightPanel.transform.localPosition.x - _bottomLeftPanel.transform.localPosition.x;
		_screenHeight = _topLeftPanel.transform.localPosition.y - _bottomLeftPanel.transform.localPosition.y;
	}
}
