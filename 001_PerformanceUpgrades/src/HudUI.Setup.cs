/*
 * Sets up the race HUD. It finds named child objects under the HUD and caches their widgets,
 * `HudObject` wrappers and `UITransition` handles in fields shared by the partial class. It also
 * builds the NOS and super NOS fill particle effects. Several setup methods read fields filled by
 * others, so they need an order. `SetupUIPanels` runs before `SetupScreenDimensions`,
 * `SetupButtons`, `SetupLabels`, `SetupOpponentIcon` and `SetupDriftUI`. `SetupTachometer` runs
 * before `SetupLabels`, `SetupTransitions` before `SetupOpponentIcon`, and `SetupEMPBar` before
 * `SetupEMPFill`. `InitializeParticles` records each particle system's authored start size, and
 * `SetNOSParticleSize` later scales those sizes and switches emission on or off.
 */
using System.Collections.Generic;
using UnityEngine;
using EB;

public partial class HudUI : Window 
{
	/// <summary>
	/// Builds two particle groups from pooled effects: the regular NOS fill and the super NOS
	/// (overcharge) fill. For each group it parents the effect under the first nitrous container
	/// and collects every `ParticleSystem` into a list. A second list, built in the same order,
	/// holds each system's original start size. Each system is left playing with emission off and
	/// size zero. Then it calls `SetNOSParticleSize` once per group. If the NOS effect fails to
	/// load, the method returns before it requests the super NOS effect, so the overcharge lists
	/// are not built in that call.
	/// </summary>
	void InitializeParticles()  
	{		
        {
            // The pool hands out an `FxData` whose `Instance` becomes the parent object for the
            // whole NOS effect.
            FxPoolManager.FxData data = FxPoolManager.Instance.GetFxInstance("fx_p_nos_loop");
            
            if(data != null)
            {
                _nosFillParticlesParent = data.Instance;
            }

            // The check is on the field, not on `data`, so a missing pool entry is caught here and
            // logged. The early return skips all later setup, including the super NOS group.
            if (_nosFillParticlesParent == null)
            {
                EB.Debug.LogError("Was not able to load fx_p_nos_loop");
                return;
            }
        }
		
        _nosFillParticlesParent.name = "NOSFillParticlesParent";
        // Reparenting happens only when there is a first nitrous entry with a container. Otherwise
        // the effect stays wherever the pool left it.
        if( _nitrous != null && _nitrous.Count > 0 && _nitrous[0].container != null )
        {
            _nosFillParticlesParent.transform.parent = _nitrous[0].container.transform;
            _nosFillParticlesParent.transform.localScale = Vector3.one;
            _nosFillParticlesParent.transform.localEulerAngles = Vector3.zero;
            // In the container's local space, the effect sits with unit scale, no rotation and an
            // offset of 2000 on y.
            _nosFillParticlesParent.transform.localPosition = new Vector3(0.0f,2000.0f,0.0f);
        }

        // Both lists are rebuilt from scratch. Index i in the sizes list must match index i in the
        // systems list, because `SetNOSParticleSize` pairs them by index.
        _nosFillParticles = new List<ParticleSystem>();
        _nosFillParticlesOriginalSizes = new List<float>();
        // Unity's `GetComponentsInChildren` includes a `ParticleSystem` on the parent object
        // itself, as well as active descendants.
        ParticleSystem[]	systems = _nosFillParticlesParent.GetComponentsInChildren<ParticleSystem>();
		
		for(int i=0; i<systems.Length; ++i)
		{
			if(systems[i] != null)
			{
				// Add our ParticleSystem component to our Particle System list
				_nosFillParticles.Add(systems[i]);
				//remove this if we want the particle to be displayed at the start of the scene

                systems[i].enableEmission = false;
                // Moving each particle object onto the HUD's own layer means a camera culling mask
                // that includes the HUD layer also includes these particles.
                systems[i].gameObject.layer = gameObject.layer;

				
				//keep track of its starting value in our lists
				_nosFillParticlesOriginalSizes.Add(systems[i].startSize);
				
                // The authored size is stored first and only then set to zero. Reversing these two
                // lines would record zero and make every later scaled size zero.
                systems[i].startSize = 0.0f;
                // Systems keep playing with emission off. `SetNOSParticleSize` can then show them
                // by turning emission on and setting size, without calling `Play` again.
                systems[i].Play();
			}
		}

        // Super NOS Particles
        {
            // Same steps as the NOS block, but for the super NOS effect and the overcharge fields.
            // Here the pool lookup is made inside a lock on the pool instance.
            FxPoolManager.FxData data = null;
            lock(FxPoolManager.Instance)
            {        
                data = FxPoolManager.Instance.GetFxInstance("fx_p_super_nos_loop");
            }

            if(data != null)
            {

                _overchargeFillParticlesParent = data.Instance;
            }

			// A missing super NOS effect is logged and returns before the overcharge lists are
			// built. The NOS group set up above is then left as is, without the final
			// `SetNOSParticleSize` calls.
			if (_overchargeFillParticlesParent == null)
			{
                EB.Debug.LogError("Was not able to load fx_p_super_nos_loop");
                return;
			}
        }

        _overchargeFillParticlesParent.name = "OverchargeFillParticlesParent";
        // Same parenting rule as the NOS effect. This block sets world `eulerAngles` where the NOS
        // block set `localEulerAngles`.
        if( _nitrous != null && _nitrous.Count > 0 && _nitrous[0].container != null )
        {
            _overchargeFillParticlesParent.transform.parent = _nitrous[0].container.transform;
            _overchargeFillParticlesParent.transform.localScale = Vector3.one;
            _overchargeFillParticlesParent.transform.eulerAngles = Vector3.zero;
            _overchargeFillParticlesParent.transform.localPosition = new Vector3(0.0f,2000.0f,0.0f);
        }

        // These two lists are paired by index in the same way as the NOS lists.
        _overchargeFillParticles = new List<ParticleSystem>();
        _overchargeFillParticlesOriginalSizes = new List<float>();
		systems = _overchargeFillParticlesParent.GetComponentsInChildren<ParticleSystem>();
		
		for(int i=0; i<systems.Length; ++i)
		{
			if(systems[i] != null)
			{
				// Add our ParticleSystem component to our Particle System list
				_overchargeFillParticles.Add(systems[i]);
				//remove this if we want the particle to be displayed at the start of the scene
				systems[i].enableEmission = false;
                systems[i].gameObject.layer = gameObject.layer;

				
				//keep track of its starting value in our lists
				_overchargeFillParticlesOriginalSizes.Add(systems[i].startSize);
				
				// The original size was stored on the previous line, before the size is zeroed
				// here.
				systems[i].startSize = 0.0f;

                systems[i].Play();
			}
		}

        // Initial call with multiplier 0 and `ignorePrevious` true, which remaps to 0.2. If the
        // race is not running, emit is forced off and `ignorePrevious` makes emission turn off on
        // every system even though the emitting flag is false. If the race is running, every
        // system gets size original × 0.2 and emission on.
        SetNOSParticleSize( true, 0, true, true );
        SetNOSParticleSize( false, 0, true, true );
	}
	

	/// <summary>
	/// Drives one of the two fill effects: overcharge when `isOvercharge` is true, regular NOS
	/// otherwise. The multiplier is expected in 0..1 and is remapped so the effect never shrinks
	/// below 20% while emitting. Emission is only switched when the state changes, tracked by the
	/// per-group emitting flag, unless `ignorePrevious` forces a turn-off. A list that was never
	/// built (null) makes the call do nothing for that group.
	/// </summary>
	void SetNOSParticleSize(bool isOvercharge, float multiplier, bool emit, bool ignorePrevious = false)
	{
        // Linear remap from 0..1 to 0.2..1.0. For example 0 gives 0.2, 0.5 gives 0.2 + 0.4 = 0.6,
        // and 1 gives 1.0. With an original size of 10, an input of 0.5 gives size 6.
        multiplier = 0.2f + 0.8f*multiplier;

		// Before the race starts or after it ends, the call always becomes a turn-off request,
		// whatever the caller passed.
		if(!_raceStarted || _raceEnded)
		{
			emit = false;
			multiplier = 0.0f;
		}
        if (!isOvercharge)
        {
            if (_nosFillParticles != null)
            {
                // Turn-off runs when emission is requested off and the group is flagged as
                // emitting, or when the caller forces it with `ignorePrevious`. If emission is
                // off, not flagged and not forced, neither branch runs and nothing changes.
                if ((!emit && _nosFillParticlesEmitting) || (!emit && ignorePrevious))
                {
                    for (int i = 0; i < _nosFillParticles.Count; ++i)
                    {
                        if (_nosFillParticles[i] != null)
                        {
                            _nosFillParticles[i].enableEmission = false;
                        }
                    }

                    _nosFillParticlesEmitting = false;
                }
                else if (emit)
                {
                    for (int i = 0; i < _nosFillParticles.Count; ++i)
                    {
                        // The count check keeps the paired sizes list from being read past its end
                        // if the two lists ever differ in length.
                        if (_nosFillParticlesOriginalSizes.Count > i &&
                            _nosFillParticles[i] != null)
                        {
                            // Size is recomputed from the stored original on every emitting call,
                            // so repeated calls do not compound. For example, original 8 with
                            // remapped 0.6 gives 4.8 each time.
                            _nosFillParticles[i].startSize = _nosFillParticlesOriginalSizes[i] * multiplier;

                            // The flag is read inside the loop but only set after it. On the call
                            // that starts emission every system is enabled, and on later calls
                            // only sizes change.
                            if (!_nosFillParticlesEmitting)
                            {
                                _nosFillParticles[i].enableEmission = true;
                            }
                        }
                    }

                    // Stores the remapped value, not the caller's input. An input of 0.5 is stored
                    // as 0.6.
                    _lastNOSFillParticleSize = multiplier;
                    _nosFillParticlesEmitting = true;
                }
            }
        }
        else
        {
            if (_overchargeFillParticles != null)
            {
                // Same turn-off rule as the NOS branch, applied to the overcharge group and its
                // own emitting flag.
                if ((!emit && _overchargeFillParticlesEmitting) || (!emit && ignorePrevious))
                {
                    for (int i = 0; i < _overchargeFillParticles.Count; ++i)
                    {
                        if (_overchargeFillParticles[i] != null)
                        {
                            _overchargeFillParticles[i].enableEmission = false;
                        }
                    }

                    _overchargeFillParticlesEmitting = false;
                }
                else if (emit)
                {
                    for (int i = 0; i < _overchargeFillParticles.Count; ++i)
                    {
                        // Paired-index guard, as in the NOS branch, using the overcharge sizes
                        // list.
                        if (_overchargeFillParticlesOriginalSizes.Count > i &&
                            _overchargeFillParticles[i] != null)
                        {
                            _overchargeFillParticles[i].startSize = _overchargeFillParticlesOriginalSizes[i] * multiplier;

                            // As with NOS, emission is turned on only in the call where the
                            // overcharge group starts emitting.
                            if (!_overchargeFillParticlesEmitting)
                            {
                                _overchargeFillParticles[i].enableEmission = true;
                            }
                        }
                    }

                    // Keeps the remapped overcharge multiplier, separate from the NOS one.
                    _lastOverchargeFillParticleSize = multiplier;
                    _overchargeFillParticlesEmitting = true;
                }
            }
        }
    }
	
    /// <summary>
    /// Caches transition handles by looking up names on `_uiTransition` and `_vsGroupUITransition`.
    /// With no `_uiTransition` it returns before any lookup, so every handle field, the VS group
    /// ones included, keeps its previous value. The string key, not the field name, decides which
    /// transition a field gets.
    /// </summary>
    void SetupTransitions()
    {
        if(_uiTransition == null)
        {
            return;
        }
        _countdown321                               = _uiTransition.GetTransition("Countdown");
                        
        _countdownGO                                = _uiTransition.GetTransition("Countdown_GO!");
                        
        _win_IN                                     = _uiTransition.GetTransition("WinTitle_In");
                        
        _win_OUT                                    = _uiTransition.GetTransition("WinTitle_Out");
                        
        _lose_IN                                    = _uiTransition.GetTransition("LoseTitle_In");
                        
        _lose_OUT                                   = _uiTransition.GetTransition("LoseTitle_Out");
                        
        _prompt_IN                                  = _uiTransition.GetTransition("Prompt_IN");
                        
        _prompt_OUT                                 = _uiTransition.GetTransition("Prompt_OUT");
                        
        // `_circularFeedback_OUT` and `_driftFeedbackIcon_OUT` both look up the same key,
        // `DriftFeedbackIcon_OUT`.
        _circularFeedback_IN                        = _uiTransition.GetTransition("DriftFeedbackIcon_IN");
        _circularFeedback_OUT                       = _uiTransition.GetTransition("DriftFeedbackIcon_OUT");
        _circularFeedbackLabel_IN                   = _uiTransition.GetTransition("DriftFeedbackLabel_IN");
        // The key here is `CircularFeedbackLabel_OUT`, while `_circularFeedbackLabel_OUT_TO_NOS`
        // below gets `DriftFeedbackLabel_OUT`. A change to either name in the transition component
        // must follow these strings.
        _circularFeedbackLabel_OUT                  = _uiTransition.GetTransition("CircularFeedbackLabel_OUT");
        _circularFeedbackLabel_OUT_TO_NOS           = _uiTransition.GetTransition("DriftFeedbackLabel_OUT");
        _circularFeedbackFillTransition_IN          = _uiTransition.GetTransition("DriftFillColor_IN");
        _circularFeedbackFillTransition_OUT         = _uiTransition.GetTransition("DriftFillColor_OUT");

        _driftFlame_IN                              = _uiTransition.GetTransition("DriftFlame_IN"); 
        _driftFlame_OUT                             = _uiTransition.GetTransition("DriftFlame_OUT");
                                
        _driftBalanceMeter_IN                       = _uiTransition.GetTransition("DriftBalanceMeter_IN");

        _driftBalanceMeter_OUT                      = _uiTransition.GetTransition("DriftBalanceMeter_OUT");
                      
        _newSteeringWheel_IN                        = _uiTransition.GetTransition("WheelSprite_IN");
        _newSteeringWheel_OUT                       = _uiTransition.GetTransition("WheelSprite_OUT");

        _steeringWheel_IN                           = _uiTransition.GetTransition("SteeringWheel_IN");
                        
        _steeringWheel_OUT                          = _uiTransition.GetTransition("SteeringWheel_OUT");
                        
        _driftArrowLeft_IN                          = _uiTransition.GetTransition("DriftLeft_Direction_IN");
                        
        _driftArrowLeft_OUT                         = _uiTransition.GetTransition("DriftLeft_Direction_OUT");
                        
        _driftArrowRight_IN                         = _uiTransition.GetTransition("DriftRight_Direction_IN");
                        
        _driftArrowRight_OUT                        = _uiTransition.GetTransition("DriftRight_Direction_OUT");
                        
        _lollipop_IN                                = _uiTransition.GetTransition("Lollipop_IN");
        _lollipop_OUT                               = _uiTransition.GetTransition("Lollipop_OUT");

        _driftSign_IN                               = _uiTransition.GetTransition("DriftSign_IN");
        _driftSign_OUT                              = _uiTransition.GetTransition("DriftSign_OUT");
        _driftWarning_Zero_IN                       = _uiTransition.GetTransition("DriftWarning_Zero_IN");
        _driftWarning_One_IN  	                    = _uiTransition.GetTransition("DriftWarning_One_IN");
    	_driftWarning_Two_IN                        = _uiTransition.GetTransition("DriftWarning_Two_IN");
    	_driftWarning_Three_IN  	                = _uiTransition.GetTransition("DriftWarning_Three_IN");
        _driftFeedbackIcon_OUT                      = _uiTransition.GetTransition("DriftFeedbackIcon_OUT");
                          
        // The field names say FULL and FADE, but they are bound to the `Nitrous_LEFT_IN` and
        // `Nitrous_LEFT_IN_HALF` transitions.
        _nitrousLeft_To_FULL 	                    = _uiTransition.GetTransition("Nitrous_LEFT_IN");
        _nitrousLeft_To_FADE 	                    = _uiTransition.GetTransition("Nitrous_LEFT_IN_HALF");
        _launch_IN          	                    = _uiTransition.GetTransition("Launch_IN");
        _launch_PRESSED     	                    = _uiTransition.GetTransition("Launch_PRESSED");

        _opponentIcon_Collapse                      = _uiTransition.GetTransition("OpponentIcon_COLLAPSE");
        _opponentIcon_Uncollapse                    = _uiTransition.GetTransition("OpponentIcon_UNCOLLAPSE");
        _opponentIcon_Collapse_Takedown             = _uiTransition.GetTransition("OpponentIcon_COLLAPSE_TAKEDOWN");
        _opponentIcon_Uncollapse_Takedown           = _uiTransition.GetTransition("OpponentIcon_UNCOLLAPSE_TAKEDOWN");

        _nitrousRight_IN 	                        = _uiTransition.GetTransition("Nitrous_RIGHT_IN");
        _nitrousRight_OUT                           = _uiTransition.GetTransition("Nitrous_RIGHT_OUT");

        _nitrousBar_IN                              = _uiTransition.GetTransition("Nitrous_BAR_IN");
                        
        _shifter_IN_TO_FADE                         = _uiTransition.GetTransition("Shifter_IN_TO_FADE");

        _gasPedal_IN                          = _uiTransition.GetTransition("GasPedal_IN");
        _gasPedal_OUT                         = _uiTransition.GetTransition("GasPedal_OUT");

        _shifter_IN 		                        = _uiTransition.GetTransition("Shifter_IN");
        _shifter_PRESSED 	                        = _uiTransition.GetTransition("Shifter_PRESSED");

        _tachometer_IN		                        = _uiTransition.GetTransition("Tachometer_IN");
        _tachometer_OUT                             = _uiTransition.GetTransition("Tachometer_OUT");

        _launchZone_IN		                        = _uiTransition.GetTransition("LaunchZone_IN");
        _launchZone_OUT                             = _uiTransition.GetTransition("LaunchZone_OUT");

        _top_Info_IN		                        = _uiTransition.GetTransition("Top_Info_IN");

        _shifter_FADE_TO_FULL	                    = _uiTransition.GetTransition("Shifter_FADE_TO_FULL");

        _ghostNeedle_IN                             = _uiTransition.GetTransition("Ghost_Needle");

        // The VS group handles come from a second transition component, `_vsGroupUITransition`,
        // not from `_uiTransition`.
        _vsGroup_User_IN                            = _vsGroupUITransition.GetTransition("UserIn");
        _vsGroup_User_OUT                           = _vsGroupUITransition.GetTransition("UserOut");

        _vsGroup_Opponent_IN                        = _vsGroupUITransition.GetTransition("OpponentIn");
        _vsGroup_Opponent_OUT                       = _vsGroupUITransition.GetTransition("OpponentOut");

        _vsGroup_VS_IN                              = _vsGroupUITransition.GetTransition("VSIn");
        _vsGroup_VS_OUT                             = _vsGroupUITransition.GetTransition("VSOut");
        
        _vsGroup_Toggle_Profile                     = _vsGroupUITransition.GetTransition("ToggleProfile");
        _vsGroup_Toggle_Car                         = _vsGroupUITransition.GetTransition("ToggleCar");

        // The current user transition starts as the car toggle only when both toggle transitions
        // were found. Otherwise it is left unchanged.
        if(_vsGroup_Toggle_Profile != null && _vsGroup_Toggle_Car != null)
        {
            _vsGroup_User_CurrentTran = _vsGroup_Toggle_Car;
        }
        
		// The drift control hints have their own `UITransition` on the object named exactly
		// `DriftControlHint`. The two hint handles are set only when that component is found.
		UITransition controlHints = 
				EB.Util.FindComponent<UITransition>(EB.Util.GetObjectExactMatch(gameObject, "DriftControlHint"));
		if(controlHints != null)
		{
            _driftHintLeft  = controlHints.GetTransition("DragLeftHint");
            _driftHintRight = controlHints.GetTransition("DragRightHint");
		}
    }

    /// <summary>
    /// Looks up each HUD anchor panel by exact object name and stores its `UIPanel`. Many later
    /// setup methods look for children under these panels, so this must run before them.
    /// </summary>
    void SetupUIPanels()
    {
        _bottomLeftPanel    = EB.Util.FindComponent<UIPanel>(EB.Util.GetObjectExactMatch(gameObject, "Bottom_Left"));
        _bottomCenterPanel  = EB.Util.FindComponent<UIPanel>(EB.Util.GetObjectExactMatch(gameObject, "Bottom_Center"));
        _bottomRightPanel   = EB.Util.FindComponent<UIPanel>(EB.Util.GetObjectExactMatch(gameObject, "Bottom_Right"));
        _centerPanel        = EB.Util.FindComponent<UIPanel>(EB.Util.GetObjectExactMatch(gameObject, "Center"));
        _topLeftPanel       = EB.Util.FindComponent<UIPanel>(EB.Util.GetObjectExactMatch(gameObject, "Top_Left"));
        // The static panel is looked for under the top-left panel, so this line needs `Top_Left`
        // to have been found on the line above.
        _topLeftStaticPanel = EB.Util.FindComponent<UIPanel>(EB.Util.GetObjectExactMatch(_topLeftPanel.gameObject, "StaticPanel"));
        if(_topLeftStaticPanel != null)
        {
            // When the static panel exists, it is wrapped in a `HudObject` and starts disabled.
            _topLeftStaticPanelHudObject = new HudObject(_topLeftStaticPanel.gameObject);
            _topLeftStaticPanelHudObject.SetEnabled(false);
        }
        _topCenterPanel     = EB.Util.FindComponent<UIPanel>(EB.Util.GetObjectExactMatch(gameObject, "Top_Center"));
        _topRightPanel      = EB.Util.FindComponent<UIPanel>(EB.Util.GetObjectExactMatch(gameObject, "Top_Right"));
        _speedPanel         = EB.Util.FindComponent<UIPanel>(EB.Util.GetObjectExactMatch(gameObject, "SpeedPanel"));
        _cachedLabelsPanel  = EB.Util.FindComponent<UIPanel>(EB.Util.GetObjectExactMatch(gameObject, "CachedLabels"));
        _rightPanel         = EB.Util.FindComponent<UIPanel>(EB.Util.GetObjectExactMatch(gameObject, "Right"));
    }
    
    /// <summary>
    /// Works out the HUD's span from the anchor panels' local positions, so it needs
    /// `SetupUIPanels` first. For example, bottom-right x 640 and bottom-left x −640 give a width
    /// of 1280. Top-left y 360 and bottom-left y −360 give a height of 720.
    /// </summary>
    void SetupScreenDimensions()
    {
        _screenWidth    = _bottomRightPanel.transform.localPosition.x   - _bottomLeftPanel.transform.localPosition.x;
        _screenHeight   = _topLeftPanel.transform.localPosition.y       - _bottomLeftPanel.transform.localPosition.y;
    }

    /// <summary>
    /// Wraps the on-screen controls in `HudObject`s. The gas pedal is found under the bottom-right
    /// panel, and its pressed sprite under the pedal's container, so panels must be set up first
    /// and the pedal before its sprite.
    /// </summary>
    void SetupButtons()
    {
        _shifter                = new HudObject(EB.Util.GetObjectExactMatch(gameObject, "Shifter"));
        _gasPedal               = new HudObject(EB.Util.GetObjectExactMatch(_bottomRightPanel.gameObject, "Paddle"));
        _gasPedalPressed        = EB.Util.FindComponent<UISprite>(EB.Util.GetObjectExactMatch(_gasPedal.container, "paddle_pressed"));
        _launchButton           = new HudObject(EB.Util.GetObjectExactMatch(gameObject, "Launch_Button"));
        _pauseButton            = new HudObject(EB.Util.GetObjectExactMatch(gameObject, "Pause_Button"));

        // The `PauseButton` script is fetched only when the pause button object was found.
        // Otherwise `_pauseButtonScript` keeps its previous value.
        if (_pauseButton.container != null)
        {
            _pauseButtonScript = _pauseButton.container.GetComponent<PauseButton>();
        }
    }

    /// <summary>
    /// The tachometer wrapper is made only when the `Tachometer` component is found. `_tachSmall`
    /// is always assigned, and `SetupLabels` reads its container, so this runs first.
    /// </summary>
    void SetupTachometer()
    {
        _tachometer = EB.Util.FindComponent<Tachometer>(EB.Util.GetObjectExactMatch(gameObject, "Tachometer"));
        if(_tachometer != null)
        {
            _tachometerHudObject    = new HudObject(_tachometer.gameObject);
        }
        _tachSmall                  = new HudObject(EB.Util.GetObjectExactMatch(gameObject, "TachSmall"));
    }

    /// <summary>
    /// The position readout's number and suffix labels are found under its container, and the whole
    /// readout starts hidden.
    /// </summary>
    void SetupPosition()
    {
        _position               = new HudObject(EB.Util.GetObjectExactMatch(gameObject, "Position"));
        _positionNumberLabel    = EB.Util.FindComponent<UILabel>(EB.Util.GetObjectExactMatch(_position.container, "PositionNumber"));
        _positionSuffixLabel    = EB.Util.FindComponent<UILabel>(EB.Util.GetObjectExactMatch(_position.container, "PositionSuffix"));
        _position.SetEnabled(false);
    }

    /// <summary>
    /// Prepares the circular drift feedback widget. If the `DriftSteerFeedback` object is absent it
    /// returns early and every child field stays as it was. Otherwise it enables the widget, clears
    /// its label and fills, and records its resting position.
    /// </summary>
    void SetupFeedback()
    {
        _circularFeedback                   = new HudObject(EB.Util.GetObjectExactMatch(gameObject, "DriftSteerFeedback"));
        if(_circularFeedback.container == null)
        {
            return;
        }
        _circularFeedbackFill               = EB.Util.FindComponent<UISprite>      (EB.Util.GetObjectExactMatch(_circularFeedback.container, "Fill"));
        _circularFeedbackFillGlow           = EB.Util.FindComponent<UISprite>      (EB.Util.GetObjectExactMatch(_circularFeedback.container, "FillGlow"));
        _circularFeedbackGlow               = EB.Util.FindComponent<UISprite>      (EB.Util.GetObjectExactMatch(_circularFeedback.container, "Icon_BGGlow"));
        _circularFeedbackLabel              = EB.Util.FindComponent<UILabel>       (EB.Util.GetObjectExactMatch(_circularFeedback.container, "Feedback_Label"));
        _circularFeedbackIcon               = EB.Util.FindComponent<UITextureRef>  (EB.Util.GetObjectExactMatch(_circularFeedback.container, "Icon"));

        _circularFeedback.SetEnabled(true);
        
        _circularFeedbackLabel.text         = string.Empty;
        _circularFeedbackFill.fillAmount    = 0.0f;
        _circularFeedbackFillGlow.fillAmount= 0.0f;

        // In any race type other than drift, the widget is moved to (0, 128, 0) in local space
        // before its resting position is stored.
        if (RaceManager.Instance.RaceData.RaceType != RaceDB.RACE_TYPE.DRIFT)
            _circularFeedback.container.transform.localPosition = new Vector3(0, 128, 0);

        // Recorded after the optional move, so the stored original position matches the race type.
        _circularFeedbackOriginalPosition   = _circularFeedback.container.transform.localPosition;
    }

    /// <summary>
    /// The reset button is wrapped only, with no enabled state set here.
    /// </summary>
    void SetupDebugButtons()
    {
        _resetCarButton                 = new HudObject(EB.Util.GetObjectExactMatch(gameObject, "Reset_Button"));
    }

    void SetupStartRaceButton()
    {
        var startRaceGO					= EB.Util.GetObjectExactMatch(gameObject, "Start_Button");
        _startButton                    = new HudObject(startRaceGO);
		// The blink component is looked for on the start button object itself, not on a child.
		_startButton_LabelBlink			= EB.Util.FindComponent<UIBlink>(startRaceGO); 
    }

    /// <summary>
    /// Finds the speed, countdown, gear, timer, prompt, progression and tap-to-start labels. Speed
    /// labels are found under `_tachSmall` and timer/progression under `_topLeftPanel`, so
    /// `SetupTachometer` and `SetupUIPanels` must run first.
    /// </summary>
    void SetupLabels()
    {        
        _currentSpeedLabel                       = EB.Util.FindComponent<UILabel>(EB.Util.GetObjectExactMatch(_tachSmall.container, "SpeedLabel"));
        _speedUnitsLabel                         = EB.Util.FindComponent<UILabel>(EB.Util.GetObjectExactMatch(_tachSmall.container, "SpeedUnits"));

        // Called only after both speed labels are assigned.
        SetUnits();

        _countdownNumber                         = EB.Util.FindComponent<UILabel>(EB.Util.GetObjectExactMatch(gameObject, "Countdown_Num"));
        _countdownNumberFaded                    = EB.Util.FindComponent<UILabel>(EB.Util.GetObjectExactMatch(gameObject, "Countdown_Num_Ani"));
        // The countdown labels get the starting text "3" only when the `UpdateHUDLabels` debug
        // setting reads true.
        if((bool)DebugSettings.UpdateHUDLabels)
        {
            _countdownNumber.text                    = "3";
            _countdownNumberFaded.text               = "3";
        }
        _gearLabel                               = EB.Util.FindComponent<UILabel>(EB.Util.GetObjectExactMatch(gameObject               , "Gear_Label"));
        _timer                                   = new HudObject(EB.Util.GetObjectExactMatch(_topLeftPanel.gameObject                        , "Timer"));
        // Timer labels are looked up only when the `Timer` object exists. Otherwise both label
        // fields keep their previous values.
        if(_timer.container != null)
        {
            _timeLabel                           = EB.Util.FindComponent<UILabel>(EB.Util.GetObjectExactMatch(_timer.container               , "Time_Label"));
            _targetTimeLabel                     = EB.Util.FindComponent<UILabel>(EB.Util.GetObjectExactMatch(_timer.container               , "Target_Time_Label"));
        }
        _prompt_Label                            = EB.Util.FindComponent<UILabel>(EB.Util.GetObjectExactMatch(gameObject               , "Prompt_Label"));
        _progression                             = new HudObject(EB.Util.GetObjectExactMatch(_topLeftPanel.gameObject                        , "Progression"));
        // When it exists, the progression group gets its two labels and starts hidden.
        if(_progression.container != null)
        {
            _progressLabel                           = EB.Util.FindComponent<UILabel>(EB.Util.GetObjectExactMatch(_progression.container         , "Progress_Label"));
            _progressPercentage                      = EB.Util.FindComponent<UILabel>(EB.Util.GetObjectExactMatch(_progression.container         , "Percentage_Label"));
            
            _progression.SetEnabled(false);
        }
        
        _tapToStartLabel                         = EB.Util.FindComponent<UILabel>(EB.Util.GetObjectExactMatch(gameObject                             , "PreRaceTapToContinue"));
    }

    /// <summary>
    /// Prepares the opponent marker. If `OpponentIcon` is missing it returns at once. Otherwise it
    /// stores the icon's starting scale and world position and hides its drift line. It then resets
    /// the collapse transition, shows the health bar only in takedown races, fills in the name
    /// label and sets the default picture. It reads transition handles, so it needs
    /// `SetupTransitions` first, and the drift line is under `_bottomCenterPanel`.
    /// </summary>
    void SetupOpponentIcon()
    {
        _opponentCarIcon                         = new HudObject(EB.Util.GetObjectExactMatch(gameObject                                     , "OpponentIcon"));
        if(_opponentCarIcon.container == null)
        {
            return;
        }
        // Local scale is stored so later code has the icon's authored scale to go back to.
        _originalOpponentIconScale               = _opponentCarIcon.container.transform.localScale;

        _opponentCarIconDriftLine 			     = EB.Util.FindComponent<UISprite>(EB.Util.GetObjectExactMatch(_bottomCenterPanel.gameObject             , "DriftLine"));
        _opponentCarIconDriftLine.isRendering    = false;
        // Takedown races use the takedown collapse transition when one exists. Any other case,
        // including a takedown race without that handle, falls back to the general collapse
        // transition if present. `JumpToStart` puts the chosen transition at its start.
        if (RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.TAKEDOWN &&  _opponentIcon_Collapse_Takedown != null)
        {
            _opponentIcon_Collapse_Takedown.JumpToStart();
        }
        else if (_opponentIcon_Collapse != null)
        {
            _opponentIcon_Collapse.JumpToStart();
        }
        
        _healthBarFill                            = EB.Util.FindComponent<UISprite>(EB.Util.GetObjectExactMatch(_opponentCarIcon.container                  , "HealthFill"));
        // The health fill starts empty. Its object is active only in takedown races, and in every
        // other race type it is deactivated.
        if (_healthBarFill != null)
        {
            _healthBarFill.fillAmount = 0f;

            if (RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.TAKEDOWN)
            {
                _healthBarFill.enabled = true;
                _healthBarFill.gameObject.SetActive(true);
            }
            else
            {
                _healthBarFill.gameObject.SetActive(false);
            }
        }

        _opponentCarCircle                       = EB.Util.FindComponent<UISprite>     (EB.Util.GetObjectExactMatch(_opponentCarIcon.container                  , "HighlightCircle"));
        _opponentCarTriangle                     = EB.Util.FindComponent<UISprite>     (EB.Util.GetObjectExactMatch(_opponentCarIcon.container                  , "Tail"));
        _opponentPicture                         = EB.Util.FindComponent<UITextureRef> (EB.Util.GetObjectExactMatch(_opponentCarIcon.container                  , "ProfilePicTexture"));
        _opponentCarNameLabel                    = EB.Util.FindComponent<UILabel>      (EB.Util.GetObjectExactMatch(_opponentCarIcon.container                  , "Player_Label"));

		// In PVP and crew battle races the name shown is the short name of the ranked opponent.
		// Other races, and those without a ranked opponent, use the opponent name stored in the
		// race data.
		string name = 
			(RaceManager.Instance.RaceData.RaceCategory == RaceDB.RACE_CATEGORY.PVP || RaceManager.Instance.RaceData.RaceCategory == RaceDB.RACE_CATEGORY.CREW_BATTLE) && RankedRacesManager.Instance.Opponent != null
			? EB.Sparx.Hub.Instance.LoginManager.GetShortName(RankedRacesManager.Instance.Opponent.name) 
			: RaceManager.Instance.RaceData.OpponentName;

        _opponentCarNameLabel.text               = name;

        _lollipop                                = EB.Util.GetObjectExactMatch(_opponentCarIcon.container                  , "Lollipop");
        // The picture starts from the texture path `OpponentTexture` returns for "default".
        _opponentPicture.baseTexturePath         = OpponentTexture("default");
        _opponentCarDistanceLabel                = EB.Util.FindComponent<UILabel>      (EB.Util.GetObjectExactMatch(_opponentCarIcon.container                  , "Distance_Label"));
        // World position is stored here (`transform.position`), while the scale above was local.
        _opponentCarIconOrigPos                  = _opponentCarIcon.container.transform.position;
    }

    /// <summary>
    /// Only wraps the EMP bar object. `SetupEMPFill` reads its container, so this call comes first.
    /// </summary>
    void SetupEMPBar()
    {
        _beChasedEMP                             = new HudObject(EB.Util.GetObjectExactMatch(gameObject                                     , "Be_Chased_EMP"));
    }

    void SetupEMPFill()
    {
        _beChasedEMPFill                         = EB.Util.FindComponent<UISprite>(EB.Util.GetObjectExactMatch(_beChasedEMP.container            , "Fill"));
        _beChasedEMPLabel                        = EB.Util.FindComponent<UILabel> (EB.Util.GetObjectExactMatch(_beChasedEMP.container            , "Label"));

        // The bar starts at y −1000 in local space, away from its authored spot, until other code
        // places it.
        _beChasedEMP.container.transform.localPosition = new Vector3(0.0f,-1000.0f,0.0f);
    }

    /// <summary>
    /// Finds the left and right drift arrows and glows under the center panel. It also sets up the
    /// balance meter and old steering wheel widgets (children only when their containers exist) and
    /// the three corner direction sprites.
    /// </summary>
    void SetupDriftUI()
    {
        _driftLeft                               = EB.Util.GetObjectExactMatch(_centerPanel.gameObject                                      , "DriftLeft");
        _driftArrowLeft                          = EB.Util.FindComponent<UISprite>(EB.Util.GetObjectExactMatch(_driftLeft        , "Icon"));
        _driftArrowLeftGlow                      = EB.Util.FindComponent<UISprite>(EB.Util.GetObjectExactMatch(_driftLeft        , "IconGlow"));
        _driftRight                              = EB.Util.GetObjectExactMatch(_centerPanel.gameObject                                      , "DriftRight");
        _driftArrowRight                         = EB.Util.FindComponent<UISprite>(EB.Util.GetObjectExactMatch(_driftRight       , "Icon"));
        _driftArrowRightGlow                     = EB.Util.FindComponent<UISprite>(EB.Util.GetObjectExactMatch(_driftRight       , "IconGlow"));

        _driftBalanceMeter                       = new HudObject(EB.Util.GetObjectExactMatch(gameObject                                     , "DriftBalanceMeter"));
        if(_driftBalanceMeter.container != null)
        {
            _driftBalanceMeterPointer                = EB.Util.GetObjectExactMatch(_driftBalanceMeter.container                  , "Control_Pointer");
            _driftBalanceMeterFill                   = EB.Util.FindComponent<UISprite>(EB.Util.GetObjectExactMatch(_driftBalanceMeter.container  , "Fill"));
        }

        _driftSteeringWheelNew                   = EB.Util.FindComponent<UISprite>(EB.Util.GetObjectExactMatch(_bottomRightPanel.gameObject , "WheelSprite"));
        // The new steering wheel sprite is found under the bottom-right panel and starts not
        // rendering.
        _driftSteeringWheelNew.isRendering       = false;
        _driftSteeringWheel                      = new HudObject(EB.Util.GetObjectExactMatch(gameObject              , "DriftSteeringWheel"));
        if(_driftSteeringWheel.container != null)
        {
            _driftSteeringWheelPointer               = EB.Util.GetObjectExactMatch(_driftSteeringWheel.container                 , "Control_Pointer_Parent");
            _driftSteeringWheelFill                  = EB.Util.FindComponent<UISprite>(EB.Util.GetObjectExactMatch(_driftSteeringWheel.container , "Fill"));
        }

        // Fixed order, relied on by index: 0 is the 90° arrow, 1 the 180° arrow and 2 the 270°
        // arrow.
        _driftCornerDirectionArrows              = new UISprite[3];
        _driftCornerDirectionArrows[0]           = EB.Util.FindComponent<UISprite>(EB.Util.GetObjectExactMatch(_centerPanel.gameObject    , "90Degree"));
        _driftCornerDirectionArrows[1]           = EB.Util.FindComponent<UISprite>(EB.Util.GetObjectExactMatch(_centerPanel.gameObject    , "180Degree"));
        _driftCornerDirectionArrows[2]           = EB.Util.FindComponent<UISprite>(EB.Util.GetObjectExactMatch(_centerPanel.gameObject    , "270Degree"));
    }

    /// <summary>
    /// Both win and lose labels start fully transparent when found, so neither shows until later
    /// code raises its alpha.
    /// </summary>
    void SetupPreResults()
    {
        _preResults                              = EB.Util.GetObjectExactMatch(gameObject                                                   , "PreResults");
        _preResultsWinLabel                      = EB.Util.FindComponent<UILabel>(EB.Util.GetObjectExactMatch(_preResults    , "WinLabel"));
        _preResultsLoseLabel                     = EB.Util.FindComponent<UILabel>(EB.Util.GetObjectExactMatch(_preResults    , "LoseLabel"));

        if(_preResultsWinLabel != null)
        {
            _preResultsWinLabel.alpha                = 0.0f;
        }
        if(_preResultsLoseLabel != null)
        {
            _preResultsLoseLabel.alpha               = 0.0f;
        }
    }
}
