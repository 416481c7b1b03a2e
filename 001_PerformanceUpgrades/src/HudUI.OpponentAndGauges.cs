/*
 * Per-frame HUD code for one race: it moves the opponent or chase-car icon, runs the drift target
 * marker and the takedown prompts, refreshes the time, speed, gear and tachometer readouts, and
 * handles launch, lane-change and NOS input. Several updaters redraw labels only on some frames
 * (_framecount modulo 2, 3 or 4) and rewrite text only when a cached value (_lastTime, _lastSpeed,
 * _lastTargetTime) changes. Icon state is shared between calls through _opponentIconIsCollapsed,
 * _opponentIconIsTransitioning, _driftOpponentStatus, _promptMessage and _playerLastSplineTime.
 * UpdateStathamUI needs the spline time stored by its previous run.
 */
using UnityEngine;

public partial class HudUI : Window {

	/// <summary>
	/// Shrinks ChaseCarDistance by the share of the course covered since the last run, taking the
	/// last gate's trigger spline time as the full course. Example: trigger time 100, spline time
	/// going from 40 to 41 and a starting distance of 500 give a drop of 0.01 × 500 = 5 m. The
	/// early returns leave _playerLastSplineTime as it was, so the next frame that gets through
	/// counts all the progress made in between.
	/// </summary>
	void UpdateStathamUI()
	{
		if (_playerCarEngine == null || _playerController == null || _playerAiDriver == null)
			return;

		if(RaceManager.Instance.RaceNotStarted || RaceManager.Instance.RaceState == RaceManager.RACE_STATE.FINISHED)
			return;

		if(_playerController.StathamStatus == PlayerController.STATHAM_STATUS.RACE_COMPLETE_FAIL ||
		   _playerController.StathamStatus == PlayerController.STATHAM_STATUS.RACE_COMPLETE_SUCCESS)
		{
			// Once the chase has an outcome, the icon snaps back to the position it was given at
			// first and stops following lanes.
			_opponentCarIcon.container.transform.position = _opponentCarIconOrigPos;
			return;
		}


		// Find out how much time has passed to the next spline position since we last updated this icon position
		float elapsedTime = (_playerAiDriver.CurrentSplineTime - _playerLastSplineTime) / RaceManager.Instance.GateList[RaceManager.Instance.GateList.Count-1]._onCheckTriggerSplineTime;

		int oldDistance = (int)_playerController.ChaseCarDistance;
		float distanceToDecrease = _playerController.ChaseCarStartingDistance * elapsedTime;
		_playerController.ChaseCarDistance -= distanceToDecrease;
		// The stored distance can fall below zero, but the label shows at least 0, and it changes
		// only when the whole number of metres changes.
		int chaseCarDistance = Mathf.Max((int)_playerController.ChaseCarDistance, 0);

		if(oldDistance != chaseCarDistance)
		{
			_opponentCarDistanceLabel.text = chaseCarDistance.ToString() + "m";
		}


		float turnAngle = _playerCarEngine.TurnAngle;
			
		float newX;
		
		// Lane 0 aims the icon at x = 129, lane 1 at 43, lane 2 at -43, and any other lane at
		// -129. Each step lerps by Time.deltaTime × 2, so at 60 fps the icon covers about 3% of
		// the remaining gap per frame.
		int lane = _playerAiDriver.CurrentLane;
		
		if(lane == 0)
		{
			newX = Mathf.Lerp(_opponentCarIcon.container.transform.localPosition.x, (128.0f+1.0f), Time.deltaTime*2.0f);
		}
		else if(lane == 1)
		{
			newX = Mathf.Lerp(_opponentCarIcon.container.transform.localPosition.x, (128.0f+1.0f)/3.0f, Time.deltaTime*2.0f);
		}
		else if(lane == 2)
		{
			newX = Mathf.Lerp(_opponentCarIcon.container.transform.localPosition.x, -(128.0f+1.0f)/3.0f, Time.deltaTime*2.0f);
		}
		else
		{
			newX = Mathf.Lerp(_opponentCarIcon.container.transform.localPosition.x, -(128.0f+1.0f), Time.deltaTime*2.0f);
		}

		// Y eases toward 0 faster, at rate 5, while z is kept.
		_opponentCarIcon.container.transform.localPosition = new Vector3(newX, Mathf.Lerp(_opponentCarIcon.container.transform.localPosition.y, 0.0f, Time.deltaTime*5.0f), _opponentCarIcon.container.transform.localPosition.z);


		// Saved so that the next call measures only new progress.
		_playerLastSplineTime = _playerAiDriver.CurrentSplineTime;
	}

	/// <summary>
	/// Places the opponent icon in one of two ways. When the opponent is in front of the camera,
	/// the icon is projected to its screen spot and collapses or expands with depth. When the
	/// opponent is behind, the icon sits along the bottom, offset by the lane difference, with a
	/// time-behind label. After either placement, takedown races choose which prompt to show.
	/// </summary>
	void UpdateOpponentIcon()
	{
		if(_hudIsHidden)
			return;

		if(RaceManager.Instance.OpponentCarGameObject == null || RaceManager.Instance.CameraManager == null || windowManager == null || windowManager.GetUiRoot() == null || _playerCarEngine == null)
			return;

		if(!_initialized)
		{
			// While the HUD is not initialized, the race is not running, the camera is not in
			// control, or the opponent has finished, the icon is parked at y = -150 with its x
			// kept, and the prompt fades out. The inequality check skips rewriting a position that
			// is already parked.
			if(_opponentCarIcon.container.transform.localPosition != new Vector3(_opponentCarIcon.container.transform.localPosition.x, -150.0f, 0))
				_opponentCarIcon.container.transform.localPosition = new Vector3(_opponentCarIcon.container.transform.localPosition.x, -150.0f, 0);
			
			if(_promptTweenAlpha != null) _promptTweenAlpha.to = 0;
			return;
		}
		else if(RaceManager.Instance.RaceState != RaceManager.RACE_STATE.STARTED)
		{
			if(_opponentCarIcon.container.transform.localPosition != new Vector3(_opponentCarIcon.container.transform.localPosition.x, -150.0f, 0))
				_opponentCarIcon.container.transform.localPosition = new Vector3(_opponentCarIcon.container.transform.localPosition.x, -150.0f, 0);
			
			
			if(_promptTweenAlpha != null) _promptTweenAlpha.to = 0;
			return;
		}
		else if(!RaceManager.Instance.CameraManager.IsInControl)
		{
			if(_opponentCarIcon.container.transform.localPosition != new Vector3(_opponentCarIcon.container.transform.localPosition.x, -150.0f, 0))
				_opponentCarIcon.container.transform.localPosition = new Vector3(_opponentCarIcon.container.transform.localPosition.x, -150.0f, 0);
			
			
			if(_promptTweenAlpha != null) _promptTweenAlpha.to = 0;
			return;
		}
		else if(RaceManager.Instance.OpponentFinishedRace)
		{
			if(_opponentCarIcon.container.transform.localPosition != new Vector3(_opponentCarIcon.container.transform.localPosition.x, -150.0f, 0))
				_opponentCarIcon.container.transform.localPosition = new Vector3(_opponentCarIcon.container.transform.localPosition.x, -150.0f, 0);
			
			
			if(_promptTweenAlpha != null) _promptTweenAlpha.to = 0;
			return;
		}

		if(RaceManager.Instance.OpponentCarGameObject == null || RaceManager.Instance.CameraManager == null)
			return;

		Vector3 worldOpponentPos = RaceManager.Instance.OpponentCarGameObject.transform.position;

		Vector3 vecToCamera = RaceManager.Instance.CameraManager.transform.position - worldOpponentPos;
		float distanceToCamera = vecToCamera.magnitude;

		// In camera space, z > 0 means the opponent is ahead of the camera and z < 0 means it is
		// behind.
		Vector3 cameraSpaceOpponentPos = RaceManager.Instance.CameraManager.transform.InverseTransformPoint(worldOpponentPos);
	 	float zDistFromCamera = cameraSpaceOpponentPos.z;

		// Estimated impact time
		float timeToImpact = 0.0f;

		// Figure out if the opponent is in front or behind the camera
		//   If in front -> point to
		//   If behind -> fill HUD and set transparency to indicate distance between player and them 
		if(zDistFromCamera > 10.0f || (zDistFromCamera > 0.0f && RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.TAKEDOWN))
		{
			// Observe the car in front of the car
			Vector3 viewPointOpponentCarPos = RaceManager.Instance.CameraManager.GetComponent<Camera>().WorldToViewportPoint(worldOpponentPos + Vector3.up * 2.0f + -RaceManager.Instance.OpponentCarGameObject.transform.forward);
			// This branch is taken when the opponent is more than 10 units ahead, or any distance
			// ahead in takedown races. The viewport point is taken 2 units above the car and one
			// unit behind it, then turned into UI-camera screen pixels.
			Vector3 uiOpponentCarPos = windowManager.GetUiRoot().GetComponent<Camera>().ViewportToScreenPoint(viewPointOpponentCarPos);

			Vector2 opponentVec = new Vector2(uiOpponentCarPos.x/Screen.width, uiOpponentCarPos.y/Screen.height);

			// Screen fractions become HUD coordinates with x = 0 at the centre and y = 0 at the
			// bottom. Example: with _screenWidth 1024, a point at 0.75 of the width gives x = 768
			// - 512 = 256.
			_opponentCarIcon.container.transform.localPosition = new Vector3(opponentVec.x*_screenWidth - _screenWidth*0.5f,
																			opponentVec.y*_screenHeight,
																			0.0f);

			// Update collapse
			if(zDistFromCamera > GameplayTuning.Instance.HUD_DISTANCE_FOR_COLLAPSED_OPPONENT_ICON && !_opponentIconIsCollapsed && !_opponentIconIsTransitioning)
			{
				// The transitioning flag blocks any new collapse or expand until the animation's
				// callback clears it. A depth exactly equal to the tuning threshold starts
				// neither.
				_opponentIconIsTransitioning = true;

				if(RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.TAKEDOWN)
				{
					// Takedown races use their own collapse and expand animations; the state
					// changes are the same.
					_opponentIcon_Collapse_Takedown.Play(EB.SafeAction.Wrap(this, () =>
					{
						_opponentIconIsCollapsed = true;
						_opponentIconIsTransitioning = false;
					}));
				}
				else
				{
					_opponentIcon_Collapse.Play(EB.SafeAction.Wrap(this, () =>
					{
						_opponentIconIsCollapsed = true;
						_opponentIconIsTransitioning = false;
					}));
				}
			}
			else if(zDistFromCamera < GameplayTuning.Instance.HUD_DISTANCE_FOR_COLLAPSED_OPPONENT_ICON && _opponentIconIsCollapsed && !_opponentIconIsTransitioning)
			{
				_opponentIconIsTransitioning = true;

				if(RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.TAKEDOWN)
				{
					_opponentIcon_Uncollapse_Takedown.Play(EB.SafeAction.Wrap(this, () =>
					{
						_opponentIconIsCollapsed = false;
						_opponentIconIsTransitioning = false;
					}));
				}
				else
				{
					_opponentIcon_Uncollapse.Play(EB.SafeAction.Wrap(this, () =>
					{
						_opponentIconIsCollapsed = false;
						_opponentIconIsTransitioning = false;
					}));
				}

			}
			
			// The distance label is hidden while the opponent is ahead.
			if(_opponentCarDistanceLabel.isRendering)
			{
					_opponentCarDistanceLabel.isRendering = false;
			}

			if(RaceManager.Instance.LocalPlayerCarEngine != null)
			{
				// This divides by the player's EngineSpeed. At zero speed, float division gives
				// infinity, or NaN when the distance is also zero.
				timeToImpact = distanceToCamera / _playerCarEngine.EngineSpeed;
			}
		}
		else if(zDistFromCamera < 0.0f)
		{
			// The opponent is behind the camera. Any collapse or expand still running is forced to
			// the expanded end state, so the icon shows at full size.
			if(_opponentIconIsTransitioning)
			{
				_opponentIconIsTransitioning = false;
				_opponentIconIsCollapsed = false;

				if(RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.TAKEDOWN)
				{
					_opponentIcon_Uncollapse_Takedown.JumpToEnd();
				}
				else
				{
					_opponentIcon_Uncollapse.JumpToEnd();
				}

			}
			
			// x stays 0 when both cars share a lane, when the lane difference is outside ±3, or
			// when there is no opponent driver. A positive difference (player lane above opponent
			// lane) moves the icon left.
			float newX = 0.0f;

			if(RaceManager.Instance.OpponentAiDriver != null)
			{
				int myLane = _playerAiDriver.CurrentLane;
				int opLane = RaceManager.Instance.OpponentAiDriver.CurrentLane;

				int laneDelta = myLane - opLane;

				if(laneDelta == 3)
				{
					// With _screenWidth 1024, differences 3, 2 and 1 give -442, about -292 and
					// about -146. The right side uses a 140 margin, so -1 gives about 123 and -3
					// gives 372.
					newX = -(_screenWidth*0.5f - 70);
				}
				else if(laneDelta == 2)
				{
					newX = -(_screenWidth*0.5f - 70)*0.66f;
				}
				else if(laneDelta == 1)
				{
					newX = -(_screenWidth*0.5f - 70)*0.33f;
				}
				else if(laneDelta == -1)
				{
					newX = (_screenWidth*0.5f - 140)*0.33f;
				}
				else if(laneDelta == -2)
				{
					newX = (_screenWidth*0.5f - 140)*0.66f;
				}
				else if(laneDelta == -3)
				{
					newX = _screenWidth*0.5f - 140;
				}
			}

			
			// Mathf.Lerp clamps t to 1, and (5 + distance) / 5 is at least 1 for any distance of 0
			// or more, so newY always comes out as 16.
			float newY = Mathf.Lerp(-150.0f, 16.0f, (5.0f + distanceToCamera)/5);

			
			Vector3 newPos = new Vector3(newX, newY, 0);
			_opponentCarIcon.container.transform.localPosition = Vector3.Lerp(_opponentCarIcon.container.transform.localPosition, newPos, Time.deltaTime*2.0f);


			if(RaceManager.Instance.OpponentCarEngine != null)
			{
				// Behind the camera, the time is measured with the opponent's speed rather than
				// the player's.
				timeToImpact = distanceToCamera / RaceManager.Instance.OpponentCarEngine.EngineSpeed;
			}

			
			if(!_opponentCarDistanceLabel.isRendering)
			{
				_opponentCarDistanceLabel.isRendering = true;
			}


			float timeBehind = Mathf.Abs(timeToImpact);

			// Update label color's alpha based on time behind
			switch(RaceManager.Instance.RaceData.RaceType)
			{
			case RaceDB.RACE_TYPE.STREET:
			{
				// Update opponent countdown
				if(timeBehind < 20.0f)
				{
					// In street races the label fades from fully opaque at 0 s to clear at 20 s;
					// for example, 5 s behind gives alpha 0.75. It reads as "+" plus the localized
					// seconds with two decimals.
					_opponentCarDistanceLabel.color = Color.Lerp(new Color(1,1,1,1), new Color(1,1,1,0), Mathf.Clamp01(timeBehind/20));
					
					_opponentCarDistanceLabel.text = "+" + EB.Localizer.Format("ID_UI_DURATION_SECONDS_SHORT", new System.Object[] { timeBehind.ToString("0.00") });
							
				}
				else 
				{
					// Beyond 20 s the label stays fully clear, and the colour is written only if
					// it is not clear already.
					if(_opponentCarDistanceLabel.color != new Color(1,1,1,0))
						_opponentCarDistanceLabel.color = new Color(1,1,1,0);
				}
			}
			break;

			case RaceDB.RACE_TYPE.DRIFT:
			default:
				// Drift and every other race type show the time behind with no fading.
				_opponentCarDistanceLabel.text = "+" + EB.Localizer.Format("ID_UI_DURATION_SECONDS_SHORT", new System.Object[] { timeBehind.ToString("0.00") });

				break;
			}
			
		}
		else
		{
			// Reached when the opponent is between 0 and 10 units ahead outside takedown races, or
			// at exactly z = 0. The icon parks off-screen and timeToImpact stays 0.
			if (_opponentCarIcon.container.transform.localPosition != new Vector3(_opponentCarIcon.container.transform.localPosition.x, -150.0f, 0))
				_opponentCarIcon.container.transform.localPosition = new Vector3(_opponentCarIcon.container.transform.localPosition.x, -150.0f, 0);
		}

		// The checks run in order: escape first, then the escape warning, then the smash prompt
		// once _collisionTimer passes the prompt delay, then clearing the prompt. The
		// _promptMessage checks stop a prompt from being shown again every frame.
		switch(RaceManager.Instance.RaceData.RaceType)
		{
		case RaceDB.RACE_TYPE.TAKEDOWN:
		{
			float timeToCatch = Mathf.Abs(timeToImpact);

			// _collisionTimer only ever increases in this code.
			_collisionTimer += Time.deltaTime;
			
			if(timeToCatch > GameplayTuning.Instance.TAKEDOWN_TIME_FOR_ESCAPE && RaceManager.Instance.PlayerVsOpponentStatus == RaceManager.PLAYER_VS_OPPONENT_STATUS.PLAYER_BEHIND)
			{
				// This branch has no _promptMessage check, so the fail event and the driver calls
				// repeat on every frame in which the player is behind past the escape time.
				_promptTweenAlpha.to = 0;
				ShowPrompt(false, string.Empty, 0f, true);

				EB.Sequence.Component.Activate(null, "OnTakeDownFail", typeof (SequenceEvent_GameEvent));
				
				CollisionControlledAiDriver driver = RaceManager.Instance.LocalPlayerCarEngine.GetComponent<CollisionControlledAiDriver>();
		
				if(driver != null)
				{
					driver.SetChaseModeWinSpeedAndSplineTime();
					driver.OpponentGotAway();
				}
			}
			else if(timeToCatch > GameplayTuning.Instance.TAKEDOWN_TIME_FOR_WARNING && RaceManager.Instance.PlayerVsOpponentStatus == RaceManager.PLAYER_VS_OPPONENT_STATUS.PLAYER_BEHIND && _promptMessage != PROMPT_MESSAGE.OPPONENT_ESCAPING)
			{
				_promptTweenAlpha.to = 1;
				_promptMessage = PROMPT_MESSAGE.OPPONENT_ESCAPING;

				ShowPrompt(true, "ID_UI_HUD_PROMPT_OPPONENT_ESCAPING", 0f, false);
			}
			else if(_collisionTimer > GameplayTuning.Instance.TAKEDOWN_TIMER_FOR_PROMPT && timeToCatch < GameplayTuning.Instance.TAKEDOWN_TIME_FOR_WARNING && _promptMessage != PROMPT_MESSAGE.SMASH_OPPONENT)
			{
				_promptTweenAlpha.to = 1;
				_promptMessage = PROMPT_MESSAGE.SMASH_OPPONENT;

				ShowPrompt(true, "ID_UI_HUD_PROMPT_SMASH_OPPONENT", 0f, false);
			}
			else if(timeToCatch < GameplayTuning.Instance.TAKEDOWN_TIME_FOR_WARNING && _collisionTimer < GameplayTuning.Instance.TAKEDOWN_TIMER_FOR_PROMPT && _promptMessage != PROMPT_MESSAGE.NONE)
			{
				_promptTweenAlpha.to = 0;
				_promptMessage = PROMPT_MESSAGE.NONE;
				
				ShowPrompt(false, string.Empty, 0f, true);
			}

			// The opponent triangle takes the colour of the health bar fill.
			_opponentCarTriangle.color = _healthBarFill.color;
		}
		break;
		}
	}

	/// <summary>
	/// Does nothing when the status is unchanged, so layer swaps and the lollipop animations run
	/// only on a real change. Only direct children of the icon container get their layer changed.
	/// </summary>
	void SetDriftOpponentStatus(DRIFT_OPPONENT_STATUS newStatus)
	{
		if(newStatus == _driftOpponentStatus)
			return;

		switch(newStatus)
		{
		
		case DRIFT_OPPONENT_STATUS.AHEAD:
			{
				// AHEAD moves the icon to the Default layer, sets the in-world scale and plays the
				// in animation.
				_opponentCarIconDriftLine.isRendering = true;

				int layer = LayerMask.NameToLayer("Default");

				_driftOpponentStatus = newStatus;
				_bottomCenterPanel.gameObject.layer = layer;
				_opponentCarIcon.container.layer = layer;
				foreach(Transform child in _opponentCarIcon.container.transform)
				{
					child.gameObject.layer = layer;
				}
				_opponentCarIcon.container.transform.localScale = _inWorldDriftOpponentScale;

				_lollipop_OUT.Pause();
				_lollipop_IN.Play();
			}
			break;
		case DRIFT_OPPONENT_STATUS.CLOSE:
			{
				// CLOSE also uses the Default layer but keeps the current scale, and it plays the
				// out animation.
				_opponentCarIconDriftLine.isRendering = true;

				int layer = LayerMask.NameToLayer("Default");

				_driftOpponentStatus = newStatus;
				_bottomCenterPanel.gameObject.layer = layer;
				_opponentCarIcon.container.layer = layer;
				foreach(Transform child in _opponentCarIcon.container.transform)
				{
					child.gameObject.layer = layer;
				}

				_lollipop_IN.Pause();
				_lollipop_OUT.Play();
			}
		
			break;
		case DRIFT_OPPONENT_STATUS.BEHIND:
			{
				// BEHIND returns the icon to the GUI layer, resets its scale, rotation and
				// position, and hides the drift line.
				_opponentCarIconDriftLine.isRendering = false;

				int gui = LayerMask.NameToLayer("GUI");

				_driftOpponentStatus = newStatus;
				_bottomCenterPanel.gameObject.layer = gui;
				_opponentCarIcon.container.layer = gui;

				foreach(Transform child in _opponentCarIcon.container.transform)
				{
					child.gameObject.layer = gui;
				}

				_opponentCarIcon.container.transform.localScale = _originalOpponentIconScale;
				_opponentCarIcon.container.transform.localEulerAngles = Vector3.zero;
				_opponentCarIcon.container.transform.localPosition = new Vector3(0,16,0);

				_lollipop_OUT.Pause();
				_lollipop_IN.Play();
			}
		
		    break;
		case DRIFT_OPPONENT_STATUS.NONE:
			{
				_driftOpponentStatus = newStatus;
				
				_lollipop_IN.Pause();
				// NONE leaves the layers alone. The drift line is hidden only when the out
				// animation completes.
				_lollipop_OUT.Play(EB.SafeAction.Wrap(this, () =>
				{
					_opponentCarIconDriftLine.isRendering = false;
				}));
			}
		
		    break;
		}
	}
	
	/// <summary>
	/// Turns the drift target's lead over the player into AHEAD, CLOSE or BEHIND, then places the
	/// icon and the guide line in the world or on the HUD to match. Every early exit sets NONE.
	/// </summary>
	void UpdateDriftOpponentIcon()
	{
		if(_hudIsHidden)
			return;
		
		if(_playerCarEngine == null || RaceManager.Instance.CameraManager == null || _playerDriftAiDriver == null || _playerController == null)
			return;

		if(!_initialized)
		{
			SetDriftOpponentStatus(DRIFT_OPPONENT_STATUS.NONE);
			return;
		}
		else if(RaceManager.Instance.RaceState != RaceManager.RACE_STATE.STARTED)
		{
			SetDriftOpponentStatus(DRIFT_OPPONENT_STATUS.NONE);
			return;
		}
		else if(!RaceManager.Instance.CameraManager.IsInControl)
		{
			SetDriftOpponentStatus(DRIFT_OPPONENT_STATUS.NONE);
			return;
		}
		else if(RaceManager.Instance.CameraManager == null)
		{
			SetDriftOpponentStatus(DRIFT_OPPONENT_STATUS.NONE);
			return;
		}
		else if (_playerDriftAiDriver.CurrentTargetTime > _driftHideOpponentLineTime)
		{
			// Once the target's time passes _driftHideOpponentLineTime, the marker is hidden for
			// good.
			SetDriftOpponentStatus(DRIFT_OPPONENT_STATUS.NONE);
			return;
		}

		// The lead is the target's cumulative distance minus the player's, minus one full car
		// length. Example: 150 - 120 - 2 × 2.5 = 25, which is over 20, so the status is AHEAD; 10
		// would be CLOSE, and 0 or less BEHIND.
		float inWorldDistance = _playerDriftAiDriver.TargetCumulativeDistance - _playerDriftAiDriver.CumulativeDistance - _playerController.HalfCarLength*2;

		Vector3	worldOpponentPos = _playerDriftAiDriver.CurrentTargetPosition;

		Vector3 vecToCamera = RaceManager.Instance.CameraManager.transform.position - worldOpponentPos;
		float distanceToCamera = vecToCamera.magnitude;
		
		Vector3 cameraSpaceOpponentPos = RaceManager.Instance.CameraManager.transform.InverseTransformPoint(worldOpponentPos);
	 	float zDistFromCamera = cameraSpaceOpponentPos.z;

		// Figure out if the opponent is in front or behind the camera
		//   If in front -> point to
		//   If behind -> fill HUD and set transparency to indicate distance between player and them 

		if(inWorldDistance > 20.0f)
		{
			SetDriftOpponentStatus(DRIFT_OPPONENT_STATUS.AHEAD);
			// The icon faces the camera's forward direction.
			_opponentCarIcon.container.transform.forward = RaceManager.Instance.CameraManager.transform.forward;
		}
		else if(inWorldDistance > 0.0f)
		{
			SetDriftOpponentStatus(DRIFT_OPPONENT_STATUS.CLOSE);
			_opponentCarIcon.container.transform.forward = RaceManager.Instance.CameraManager.transform.forward;
		}
		else
		{
			SetDriftOpponentStatus(DRIFT_OPPONENT_STATUS.BEHIND);
		}

		switch(_driftOpponentStatus)
		{
		
		case DRIFT_OPPONENT_STATUS.AHEAD:
			{
				Vector3 newLocalPos0 = EB.Util.TransformPoint(_playerDriftAiDriver.CurrentTargetForward,
														   Vector3.up,
														   worldOpponentPos,
														   new Vector3(0, 0.1f, 0));

				_opponentCarIcon.container.transform.position = newLocalPos0;

				// The time-ahead label, prefixed "-", is refreshed every third frame.
				if(_framecount % 3 == 0)
				{
					float timeToImpact = inWorldDistance / _playerCarEngine.EngineSpeed;

					_opponentCarDistanceLabel.text = "-" + EB.Localizer.Format("ID_UI_DURATION_SECONDS_SHORT", new System.Object[] { timeToImpact.ToString("0.00") });
				}

				// Scale runs from 4 when the target is at or behind the camera up to 14 at 40
				// units of depth. Example: z = 20 gives 0.5 × 10 + 4 = 9. This replaces the scale
				// set on entering AHEAD.
				_opponentCarIcon.container.transform.localScale = (Mathf.Clamp01(cameraSpaceOpponentPos.z/(40.0f))*10.0f + 4.0f) * Vector3.one;

				// Vector Line
				_opponentCarIconDriftLine.transform.position = (worldOpponentPos + new Vector3(0, 0.1f, 0));
				// Setting forward first resets the rotation, so adding 90° about local x tips the
				// line flat onto the road each frame instead of piling up rotation.
				_opponentCarIconDriftLine.transform.forward = _playerDriftAiDriver.CurrentTargetForward;
	
				_opponentCarIconDriftLine.transform.localEulerAngles += new Vector3(90, 0, 0);
				_opponentCarIconDriftLine.transform.localScale = new Vector3(1, 5f, 1);
			}

			break;
		case DRIFT_OPPONENT_STATUS.CLOSE:
			{
				Vector3 newLocalPos0 = EB.Util.TransformPoint(_playerDriftAiDriver.CurrentTargetForward,
						   								   Vector3.up,
						   								   worldOpponentPos,
						   								   new Vector3(0, 0.1f, 0));
				
				_opponentCarIcon.container.transform.position = newLocalPos0;
	
	
	
				_opponentCarIconDriftLine.transform.position = (worldOpponentPos + new Vector3(0, 0.1f, 0));
				_opponentCarIconDriftLine.transform.forward = _playerDriftAiDriver.CurrentTargetForward;
	
				_opponentCarIconDriftLine.transform.localEulerAngles += new Vector3(90, 0, 0);				
					
					
				float zToTarget = _playerDriftAiDriver.transform.InverseTransformPoint(_opponentCarIconDriftLine.transform.position).z;
				
				// The line stretches from 1 at a lead of 0 to 5 at a lead of 20, matching AHEAD's
				// fixed 5. A lead of 10 gives 3.
				_opponentCarIconDriftLine.transform.localScale = new Vector3(1, (inWorldDistance/20f)*4f + 1, 1);
			}
		
			break;
		case DRIFT_OPPONENT_STATUS.BEHIND:
			{
				if(_framecount % 3 == 0)
				{
					float timeToImpact = 0.0f;

					// PvP and crew battles divide by the player's engine speed, and other races by
					// the target's average speed. A zero divisor returns early and leaves the
					// label as it was.
					if (RaceManager.Instance.RaceData.RaceCategory == RaceDB.RACE_CATEGORY.PVP ||
					    RaceManager.Instance.RaceData.RaceCategory == RaceDB.RACE_CATEGORY.CREW_BATTLE)
					{
						if (_playerCarEngine.EngineSpeed == 0.0f)
							return;

						timeToImpact = inWorldDistance / _playerCarEngine.EngineSpeed;
					}
					else
					{
						if (_playerDriftAiDriver.TargetAverageSpeed == 0.0f)
							return;

						timeToImpact = inWorldDistance / _playerDriftAiDriver.TargetAverageSpeed;
					}


					float timeBehind = Mathf.Abs(timeToImpact);

					_opponentCarDistanceLabel.text = "+" + EB.Localizer.Format("ID_UI_DURATION_SECONDS_SHORT", new System.Object[] { timeBehind.ToString("0.00") });
				}

			}

		    break;
		}
	}

	/// <summary>
	/// Runs only on odd frames. The label is rewritten only when the race time moves beyond the
	/// 0.001 tolerance given to EB.Util.FloatEquals. _lastTime is updated even when label updates
	/// are turned off.
	/// </summary>
	void UpdateTime()
	{
		if(_playerController == null)
			return;

		if(_framecount%2 == 0)
		{
			return;
		}

		float time = _playerController.TotalRaceTimeFromUpdate;

		// first update time when race begins
		if( !EB.Util.FloatEquals( time , _lastTime , 0.001f ) )
		{
			if(DebugSettings.UpdateHUDLabels)
			{
				// Update Time
				_timeLabel.text  = EB.Localizer.FormatMilliSecondsTime(time);
			}
			_lastTime = time;
		}
	}

	void UpdateTargetTime()
	{
		if(_playerController == null)
			return;

		if(DebugSettings.UpdateHUDLabels)
		{
			if(_initialized)
			{
				// The target is the _gateTime of the next gate not yet passed. Once every gate is
				// passed, nothing more changes here.
				if(_playerController.TotalGatesPassed < RaceManager.Instance.GateList.Count)
				{
					float targetTime = RaceManager.Instance.GateList[_playerController.TotalGatesPassed]._gateTime;

					// first update time when race begins
					if( !EB.Util.FloatEquals( targetTime , _lastTargetTime , 0.001f ) )
					{
						if(DebugSettings.UpdateHUDLabels)
						{
							_targetTimeLabel.text  = EB.Localizer.FormatMilliSecondsTime(targetTime);
						}
						_lastTargetTime = targetTime;
					}

					// The label turns red once race time passes the target, and nothing here sets
					// it back.
					if(targetTime < _playerController.TotalRaceTime && _targetTimeLabel.color != Color.red)
					{
						_targetTimeLabel.color = Color.red;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Acts only in drag races. The gear label shows at least 1.
	/// </summary>
	void OnShiftUp(bool isAI)
	{
		if(_playerCarEngine == null)
		{
			return;
		}

		if(RaceManager.Instance.RaceData.RaceType != RaceDB.RACE_TYPE.DRAG)
		{
			return;
		}

		if(DebugSettings.UpdateHUDLabels)
		{
			_gearLabel.text = Mathf.Max(1, _playerCarEngine.Gear).ToString();
		}

		// The ghost needle starts from the live needle's current angle before its animation plays.
		_tachometer._speedNeedleGhost.transform.localEulerAngles = _tachometer._speedNeedleGO.transform.localEulerAngles;
		_ghostNeedle_IN.Play();
	}

	void OnShiftDown(bool isAI)
	{
		if(_playerCarEngine == null)
		{
			return;
		}

		if(RaceManager.Instance.RaceData.RaceType != RaceDB.RACE_TYPE.DRAG)
		{
			return;
		}
		
		if(DebugSettings.UpdateHUDLabels)
		{
			_gearLabel.text = Mathf.Max(1, _playerCarEngine.Gear).ToString();
		}
	}
	
	void UpdateSpeed()
	{
		if(_playerCarEngine == null || _playerController == null)
			return;

		// While the car's rigidbody is kinematic, nothing updates, except in drift races.
		if (_playerCarEngine.GetComponent<Rigidbody>().isKinematic && 
                RaceManager.Instance.RaceData != null && RaceManager.Instance.RaceData.RaceType!=RaceDB.RACE_TYPE.DRIFT)
		{
			return;
		}
		
		if(_framecount%4 == 0)
		{
			// Every fourth frame the speed is cut to a whole number. The label shows at least 0,
			// while _lastSpeed keeps the raw value.
			int speedInMilesPerHour = (int)_playerController.Speed;

			if( speedInMilesPerHour != _lastSpeed )
			{
				if(DebugSettings.UpdateHUDLabels)
				{
					_currentSpeedLabel.text = Mathf.Max(speedInMilesPerHour, 0).ToString();
				}

				_lastSpeed = speedInMilesPerHour;
			}
		}
		
		switch(RaceManager.Instance.RaceData.RaceType)
		{
		case RaceDB.RACE_TYPE.DRIFT:
		case RaceDB.RACE_TYPE.STREET:
		case RaceDB.RACE_TYPE.STREET_TO_GETAWAY:
			// Drift and street race types skip the tachometer while it is hidden; drag races
			// always drive it, and other types never do.
			if(!_tachometerHidden)
			{
				_tachometer.RPM = _playerCarEngine.DisplayRPM;
			}
			break;
		case RaceDB.RACE_TYPE.DRAG:
			_tachometer.RPM = _playerCarEngine.DisplayRPM;
			break;
		}
	}
	
	void UpdateRevRPM()
	{
		if(_playerLaunchController == null)
			return;

		_bottomRightPanel.singleFrameUpdate = true;

		// The gas state goes to the launch controller on every call. The pedal highlight eases
		// toward 1 while gas is held before launch, and toward 0 otherwise.
		if(_gasPressed)
		{
			_playerLaunchController.OnGasPressed(true);
			if(!_playerLaunchController.Launched)
			{
				_gasPedalPressed.alpha = Mathf.Lerp(_gasPedalPressed.alpha, 1.0f, Time.deltaTime*5.0f);
			}
			else
			{
				_gasPedalPressed.alpha = Mathf.Lerp(_gasPedalPressed.alpha, 0.0f, Time.deltaTime*5.0f);
			}
		}
		else
		{
			_playerLaunchController.OnGasPressed(false);
			_gasPedalPressed.alpha = Mathf.Lerp(_gasPedalPressed.alpha, 0.0f, Time.deltaTime*5.0f);
		}
	}

	void UpdateAutoLaunch()
	{
		// Despite its name, this flag ends up true only when both launch controllers exist and
		// both have launched. Each controller that has not launched is asked to auto-launch based
		// on the remaining countdown.
		bool playerLaunched = true;


		if(_playerLaunchController != null)
		{
			if(!_playerLaunchController.Launched)
			{
				playerLaunched = false;
				_playerLaunchController.AutoLaunchWhenIsTime(_countdownRemainingTime);
			}
		}
		else
		{
			playerLaunched = false;
		}

		if(_opponentLaunchController != null)
		{
			if(!_opponentLaunchController.Launched)
			{
				playerLaunched = false;
				_opponentLaunchController.AutoLaunchWhenIsTime(_countdownRemainingTime);
			}
		}
		else
		{
			playerLaunched = false;
		}


		// The countdown ends only once both cars have launched and the race has started.
		if(playerLaunched && RaceManager.Instance.RaceState == RaceManager.RACE_STATE.STARTED)
		{
			_countdown = false;
		}
	}

	public void TurnLeft()
	{
		// Lane changes are ignored before the race starts, while the game is paused (timeScale 0)
		// or when there is no driver.
		if(_playerController == null || _playerController.RaceState != RaceManager.RACE_STATE.STARTED ||
		   Time.timeScale == 0.0f || _playerAiDriver == null)
		{
		   	return;
		}
		
		// Records the lane before the change, then asks the driver to move.
		_playerLaneBeforeLaneChange = _playerAiDriver.CurrentLane;
		
		_playerAiDriver.ChangeLaneLeft();
	}
	
	public void TurnRight()
	{
		if(_playerController == null || _playerController.RaceState != RaceManager.RACE_STATE.STARTED ||
		   Time.timeScale == 0.0f || _playerAiDriver == null)
		{
			return;
		}
		
		_playerLaneBeforeLaneChange = _playerAiDriver.CurrentLane;
		
		_playerAiDriver.ChangeLaneRight();
	}

	public void CancelTurn()
	{
		_turning = TURNING.NONE;
	}

	public void OnNOSButtonPressed()
	{
		if(_playerCarEngine == null || _playerCarEngine.CarNOS == null || _playerController == null)
			return;

		// NOS is refused before the start, while it is already active, when exactly 0 is left, or
		// when nitrous is disabled.
		if(!_raceStarted || _playerCarEngine.CarNOS.UsingNOS || _playerCarEngine.CarNOS.AvailableNOS == 0.0f || _nitrousDisabled)
			return;
			
		if (_playerController.RaceState != RaceManager.RACE_STATE.FINISHED)
		{
			// The sequence event fires and NosUsed is set before NOS is applied, and only while
			// the race is not finished.
			EB.Sequence.Component.Activate(null, "OnNOSUsed", typeof (SequenceEvent_GameEvent));
			_playerController.NosUsed = true;
			_playerCarEngine.ApplyNOS();
		}
	}
};
